/*
 * Stores text records made of "=TAG  ..." lines in a SQLite file. Each record's full text goes
 * into MARC_DB, and each subfield goes into one of the tables T0xx to T9xx, chosen by the first
 * digit of its tag. Search finds matching ids through those tables or the raw text, then GetRecord
 * rebuilds each record and appends a 901 line carrying its id. UpdateRecord uses that id: it
 * deletes the id's field rows and calls CreateNewRecord to insert them again and rewrite the
 * MARC_DB text. Search, DeleteFromTables and CreateNewRecord share gconn: each builds it from
 * Database_Host when it is null, opens it, and closes, disposes and nulls it before returning, so
 * these calls must run one after another. CreateDatabase, SearchSQL and UpdateSQL instead open
 * their own connection from a path argument.
 */
using System;
using System.IO;
using System.Data;
using System.Collections;
using Mono.Data.Sqlite;

namespace local_api
{
	///<summary>
	/// Class Bib_Actions<br></br>
	///This class provides functions to perform operations against the local bib-1.
	///</summary>
	public class Bib_Actions
	{
		//-------------------------------------
		// private constants
		//-------------------------------------
		private string perror_message = string.Empty;
		private string pusername = string.Empty;
		private string ppassword = string.Empty;
		private string p_host = string.Empty;
		private string papikey = string.Empty;
		/// <summary>
		/// Path handed to MakeConnection whenever gconn is rebuilt for searching, deleting or
		/// inserting.
		/// </summary>
		private string pdatabase_host = string.Empty;
		/// <summary>
		/// Format is a three-character tag, '$', then a subfield code. Search takes the first
		/// character to pick the table and the character at index 4 as the subfield, so "245$a"
		/// searches T2xx for subfield "a".
		/// </summary>
		private string ptitle_field = "245$a";
		/// <summary>
		/// Only '1' and 'a' are used in searches; the "xx" is never compared with the field column,
		/// so any 1xx tag with subfield a matches.
		/// </summary>
		private string pauthor_field = "1xx$a";
		private string pisbn_field = "020$a";
		private bool pssl = false;
		private object pdatabase_path = string.Empty;
		/// <summary>
		/// Shared connection; null between calls. Each user creates it if null and tears it down at
		/// the end.
		/// </summary>
		private SqliteConnection gconn;
		
		//-------------------------------------
		// constructors
		//-------------------------------------

		/// <summary>
		/// Constructor
		/// </summary>
		public Bib_Actions()
		{
		}
		
		//-------------------------------------
		// instance methods
		//-------------------------------------
		/// <summary>
		/// Error_Message Property
		/// </summary> 
		///<remarks>
		///If any method in this class fails, you can get error information here.
		///</remarks>	
		public string Error_Message
		{
			get{ return perror_message;}
			set{ perror_message = value;}
		}
		/// <summary>
		/// Ignore_SSL_Errors Property
		/// </summary> 
		public bool Ignore_SSL_Errors
		{
			get { return pssl; }
			set { pssl = value; }
		}//end method Ignore_SSL_Errors
		/// <summary>
		/// Debug_Info Property
		/// </summary> 
		///<remarks>
		///Always returns an empty string.
		///</remarks>
		// ReSharper disable once UnusedMember.Global
		public string Debug_Info
		{
			get {   return string.Empty; }
		}
		/// <summary>
		/// Title_Field Property
		/// </summary>
		///<remarks>
		///The MFHD or BIB defined xxx tag that contains the title.
		///</remarks> 
		public string Title_Field
		{
			get {return ptitle_field;}
			set {ptitle_field = value;}
		}//end method Title_Field
		/// <summary>
		/// Author_Field Property
		/// </summary>
		///<remarks>
		///The MFHD or BIB defined xxx tag that contains the author.
		///</remarks> 
		public string Author_Field
		{
			get {return pauthor_field; }
			set {pauthor_field = value;}
		}//end method Author_Field
		/// <summary>
		/// Isbn_Field Property
		/// </summary>
		///<remarks>
		///The MFHD or BIB defined xxx tag that contains the isbn.
		///</remarks> 
		// ReSharper disable once InconsistentNaming
		// ReSharper disable once MemberCanBePrivate.Global
		public string Isbn_Field
		{
			get {return pisbn_field;}
			set {pisbn_field = value;}
		}//end method Isbn_Field
		/// <summary>
		/// Host Property
		/// </summary> 
		///<remarks>
		///The host to execute the actions against.
		///</remarks>	
		public String Host
		{
			get {   return p_host;  }
			set {   p_host = value; }
		}
		public string API_KEY
		{
			get { return papikey; }
			set { papikey = value; }
		}
		public string Database_Host
		{
			get { return pdatabase_host; }
			set { pdatabase_host = value; }
		}
		/// <summary>
		/// Database_Path Property
		/// </summary> 
		///<remarks>
		///The local physical path to the sqlite database file.
		///</remarks>	
		public object Database_Path
		{
			get { return pdatabase_path; }
			set { pdatabase_path = value; }
		}

		public SqliteConnection MakeConnection(string host)
		{
			// The connection comes back unopened; every caller opens it itself.
			return new Mono.Data.Sqlite.SqliteConnection("uri=file:" + host);
		}
		/// <summary>
		/// Returns false on any exception, for example when the default table already exists,
		/// because the CREATE statement has no IF NOT EXISTS; Error_Message is not set here.
		/// </summary>
		public bool CreateDatabase(string host, string sql = "")
		{
			try
			{
				if(File.Exists(host)==false)
				{
					// Close releases the file handle that File.Create keeps open, so SQLite can
					// open the empty file.
					File.Create(host).Close();
				}
				SqliteConnection sqlConnection1 = new Mono.Data.Sqlite.SqliteConnection("uri=file:" + host);
				sqlConnection1.Open();
				SqliteCommand cmd = sqlConnection1.CreateCommand();
				cmd.CommandText = "PRAGMA synchronous = OFF";
				cmd.ExecuteNonQuery();
				// SQLite applies page_size and encoding only before the database's first table
				// exists, which is why they run ahead of the CREATE statement.
				cmd.CommandText = "PRAGMA page_size = 4096";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "PRAGMA cache_size = 10000";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "PRAGMA encoding=\"UTF-8\"";
				cmd.ExecuteNonQuery();
				// An empty sql argument selects the built-in Authority_db schema.
				if(sql != string.Empty)
					cmd.CommandText = sql;
				else
					cmd.CommandText = "CREATE TABLE Authority_db ( id INTEGER PRIMARY KEY, vocab_index TEXT, display_text TEXT, normalized_text TEXT, uris TEXT)";
				cmd.ExecuteNonQuery();
				sqlConnection1.Close();
				return true;
			}
			catch
			{
			}
			return false;
		}
		/// <summary>
		/// Runs any query and returns at most the first row, with columns 0, 1 and 2 under the keys
		/// display, normalized and uri. The query must select at least three columns, and no rows
		/// gives an empty Hashtable.
		/// </summary>
		public Hashtable SearchSQL(string host, string sSQL)
		{
			Hashtable h = new Hashtable();
			SqliteConnection sqlConnection1 = new Mono.Data.Sqlite.SqliteConnection("uri=file:" + host);
			SqliteCommand cmd = sqlConnection1.CreateCommand();
			cmd.CommandText = sSQL;
			sqlConnection1.Open();
			SqliteDataReader reader = cmd.ExecuteReader();
			if (reader.HasRows == true)
			{
				// ReSharper disable once TooWideLocalVariableScope
				int fieldcount = -1;
				fieldcount = reader.FieldCount;
				while (reader.Read())
				{
					h.Add("display", reader.GetValue(0));
					h.Add("normalized", reader.GetValue(1));
					h.Add("uri", reader.GetValue(2));
					// Leaving after the first row also keeps Hashtable.Add from throwing on the
					// duplicate keys a second row would add.
					break;
				}
			}
			reader.Close();
			sqlConnection1.Close();
			return h;
		}
		public bool UpdateSQL(string host, string sSQL, Hashtable parameters)
		{
			// ReSharper disable once UnusedVariable
			Hashtable h = new Hashtable();
			SqliteConnection sqlConnection1 = new Mono.Data.Sqlite.SqliteConnection("uri=file:" + host);
			SqliteCommand cmd = sqlConnection1.CreateCommand();
			cmd.CommandText = sSQL;
			if (parameters != null)
			{
				foreach (DictionaryEntry entry in parameters)
					cmd.Parameters.AddWithValue(entry.Key.ToString(), entry.Value);
			}
			sqlConnection1.Open();
			cmd.ExecuteNonQuery();
			sqlConnection1.Close();
			return true;
		}
		public bool Authorize(string host, string apikey)
		{
			return true;
		}
		/// <summary>
		/// Uses a connection the caller has already opened, as Search does with gconn, and neither
		/// opens nor closes it. Returns an empty string when no MARC_DB row has this id.
		/// </summary>
		public string GetRecord(object con, string id)
		{
			SqliteConnection sqlConnection1 = (SqliteConnection)con;
			SqliteCommand cmd = sqlConnection1.CreateCommand();
			cmd.CommandText = "select marc from MARC_DB where id=@id";
			cmd.Parameters.AddWithValue("@id", id);
			SqliteDataReader reader = cmd.ExecuteReader();
			string record = string.Empty;
			if (reader.HasRows == true)
			{
				while (reader.Read())
				{
					record = reader.GetValue(0).ToString();
					// Trailing newlines are removed first so the 901 line follows the last field
					// directly.
					record = record.TrimEnd("\n".ToCharArray());
					// Appends a line like "=901  \\$ame7" for id "7". UpdateRecord later reads the
					// id back from the "$ame" marker.
					record = record + "\n=901  \\\\$ame" + id;
					// On Windows every "\n" becomes "\r\n"; elsewhere the text is unchanged.
					record = record.Replace("\n", Environment.NewLine);
					break;
				}
				reader.Close();
				return record;
			}
			return String.Empty;
		}
		/// <summary>
		/// itype chooses the search: 0 title, 1 author, 2 ISBN (each through the configured field
		/// spec), 3 the whole stored text, 4 the 001 control field. Returns full record texts from
		/// GetRecord.
		/// </summary>
		public ArrayList Search(string search, int itype=0)
		{

			// Any leftover connection is disposed, so each search starts on a freshly built and
			// opened connection.
			if (gconn != null)
			{
				gconn.Dispose();
				gconn = null;
			}

			if (gconn == null)
				gconn = MakeConnection(Database_Host);
			gconn.Open();
			var results = new ArrayList();
			try
			{
				// Wraps the term in wildcards so LIKE matches it anywhere, e.g. "smith" becomes
				// "%smith%". SQLite's LIKE ignores ASCII case by default.
				search = "%" + search.Replace("%", "\\%") + "%";
				SqliteCommand cmd = gconn.CreateCommand();
				switch (itype)
				{
					case 0:
						cmd = new SqliteCommand("SELECT cid from " + FieldTable(Title_Field) + " where subfield=@subfield and field_data like @search group by cid", gconn);
						// Substring(4,1) needs a spec of at least five characters; a shorter one
						// throws, and the catch below reports it through Error_Message.
						cmd.Parameters.AddWithValue("@subfield", Title_Field.Substring(4,1));
						break;
					case 1:
						cmd = new SqliteCommand("SELECT cid from " + FieldTable(Author_Field) + " where subfield=@subfield and field_data like @search group by cid", gconn);
						cmd.Parameters.AddWithValue("@subfield", Author_Field.Substring(4,1));
						break;
					case 2:
						cmd = new SqliteCommand("SELECT cid from " + FieldTable(Isbn_Field) + " where subfield=@subfield and field_data like @search group by cid", gconn);
						cmd.Parameters.AddWithValue("@subfield", Isbn_Field.Substring(4,1));
						break;
					case 3:
						// Searches the stored record text itself and returns MARC_DB ids directly.
						cmd = new SqliteCommand("SELECT id from MARC_DB where marc like @search group by id", gconn);
						break;
					case 4:
						// UpdateRecord relies on this case to find an existing record by its
						// control number.
						cmd = new SqliteCommand("SELECT cid from T0xx where field = '001' and field_data like @search group by cid", gconn);
						break;
				}
				// @search is added after the switch because every case uses it.
				cmd.Parameters.AddWithValue("@search", search);
				SqliteDataReader reader = cmd.ExecuteReader();
				results = new ArrayList();
				if (reader.HasRows == true)
				{
					while (reader.Read())
					{
						API_KEY = API_KEY + reader.GetValue(0) + "\n";
						string record = GetRecord(gconn, reader.GetValue(0).ToString());
						if (record.Trim().Length > 0)
							results.Add(record);
					}
				}

				reader.Close();
				reader.Dispose();

				gconn.Close();
				gconn.Dispose();
				gconn = null;
			}
			catch (Exception ex)
			{
				// On failure the exception text is kept, and any records collected before the
				// error are still returned.
				Error_Message = ex.ToString();
				gconn.Close();
				gconn.Dispose();
				gconn = null;
			}
			if (gconn != null)
				gconn.Dispose();
			API_KEY = API_KEY + "TARRAY COUNT: " + results.Count;
			if (results.Count > 0)
				return results;

			return results;
		}
		public bool CreateRecord(String rec)
		{
			// With an empty id and, through the overload below, an empty control number,
			// UpdateRecord takes its insert branch.
			return UpdateRecord(rec, string.Empty);
		}
		// ReSharper disable once RedundantOverload.Global
		public bool UpdateRecord(String rec, string id)
		{
			return UpdateRecord(rec, id, false, string.Empty);
		}

		/// <summary>
		/// Three paths. With no id and no control number, it inserts a new record. With only a
		/// control number, it finds a record whose 001 contains it, recovers that record's id from
		/// the 901 line and calls itself with the id. Otherwise it replaces the id's field rows.
		/// Any exception is stored in Error_Message and gives false.
		/// </summary>
		public bool UpdateRecord(string rec, string id, bool holdings=false, string soclcnum="")
		{
			try
			{
				if (id == string.Empty && soclcnum == string.Empty)
				{
					CreateNewRecord(rec, string.Empty);
				}
				else if (id.Trim() == string.Empty && soclcnum.Trim() != string.Empty)
				{
					// Only the first returned record is examined.
					var results = Search(soclcnum, 4);
					if (results.Count > 0)
					{
						if (String.IsNullOrEmpty((string)results[0]) == false)
						{
							string[] sLines = ((string)results[0]).Split("\n".ToCharArray());
							string sRecordId = string.Empty;
							foreach (string s in sLines)
							{
								if (s.StartsWith("=901") && s.IndexOf("$ame") > -1)
								{
									// For "=901  \\$ame7", splitting on '$' gives "ame7" at index
									// 1, and Substring(3) removes "ame" to leave "7".
									sRecordId = s.Split("$".ToCharArray())[1].Substring(3);
									return UpdateRecord(rec, sRecordId);
								}
							}
							// A match without a 901 marker is stored as a new record.
							return UpdateRecord(rec, string.Empty);
						}
						return UpdateRecord(rec, string.Empty);
					}
				}
				else
				{
					// MARC_DB itself is not deleted, so CreateNewRecord keeps the same row and id
					// and overwrites its text with UPDATE. A non-numeric id fails in
					// CreateNewRecord's Convert.ToInt32, and this method then returns false.
					DeleteFromTables(id);
					CreateNewRecord(rec, id);
				}
				return true;
			}
			catch(Exception ex)
			{
				Error_Message = ex.ToString();
				return false;
			}
		}

		private void DeleteFromTables(string id)
		{
			if (gconn == null)
				gconn = MakeConnection(Database_Host);
			try
			{
				gconn.Open();
			}
			catch
			{
				throw;
			}

			SqliteCommand cmdc = gconn.CreateCommand();
			cmdc.Parameters.AddWithValue("@cid", id);
			cmdc.CommandText = "delete from T0xx  where cid = @cid";
			cmdc.ExecuteNonQuery();
			cmdc.CommandText = "delete from T1xx where cid = @cid";
			cmdc.ExecuteNonQuery();
			cmdc.CommandText = "delete from T2xx where cid = @cid";
			cmdc.ExecuteNonQuery();
			cmdc.CommandText = "delete from T3xx where cid = @cid";
			cmdc.ExecuteNonQuery();
			cmdc.CommandText = "delete from T4xx where cid = @cid";
			cmdc.ExecuteNonQuery();
			cmdc.CommandText = "delete from T5xx where cid = @cid";
			cmdc.ExecuteNonQuery();
			cmdc.CommandText = "delete from T6xx where cid = @cid";
			cmdc.ExecuteNonQuery();
			cmdc.CommandText = "delete from T7xx where cid = @cid";
			cmdc.ExecuteNonQuery();
			cmdc.CommandText = "delete from T8xx where cid = @cid";
			cmdc.ExecuteNonQuery();
			cmdc.CommandText = "delete from T9xx where cid = @cid";
			cmdc.ExecuteNonQuery();
			gconn.Close();
			gconn.Dispose();
			gconn = null;
		}
		/// <summary>
		/// Parses the text line by line. An "=ldr" line starts a record. Each later line becomes
		/// one field: its tag is characters 1 to 3, its indicators are characters 6 and 7, and each
		/// '$' subfield is inserted as a row. A blank line ends the record and writes its text and
		/// title to MARC_DB. Everything runs in one transaction; any failure rolls it back and
		/// rethrows, and gconn is always torn down.
		/// </summary>
		private void CreateNewRecord(string rec, string id = "")
		{
			int rid = 0;
			int findex = 0;
			string srec = string.Empty;
			string[] sSubfields;
			string sfinalRec = string.Empty;
			string title = string.Empty;
			string field = Title_Field;
			if (gconn == null)
				gconn = MakeConnection(Database_Host);
			try
			{
				gconn.Open();
			}
			catch
			{
				throw;
			}
			// All inserts and updates from here on commit or roll back together.
			SqliteTransaction sqlTransaction1 = gconn.BeginTransaction();
			try
			{
			SqliteCommand cmd0xx = gconn.CreateCommand();
			SqliteCommand cmdv0 = gconn.CreateCommand();
			cmdv0.CommandText = "INSERT INTO T0xx ( cid, fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			// Parameters are set later by position, not name, so these seven must stay in the
			// order cid, fid, field, ind1, ind2, subfield, field_data to match
			// createFieldCommand's indexes.
			cmdv0.Prepare();
			cmdv0.Parameters.AddWithValue("@cid", 0);
			cmdv0.Parameters.AddWithValue("@fid", 0);
			cmdv0.Parameters.AddWithValue("@field", string.Empty);
			cmdv0.Parameters.AddWithValue("@ind1", string.Empty);
			cmdv0.Parameters.AddWithValue("@ind2", string.Empty);
			cmdv0.Parameters.AddWithValue("@subfield", string.Empty);
			cmdv0.Parameters.AddWithValue("@field_data", string.Empty);
			
			SqliteCommand cmdv1 = gconn.CreateCommand();
			cmdv1.CommandText = "INSERT INTO T1xx ( cid, fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			cmdv1.Prepare();
			cmdv1.Parameters.AddWithValue("@cid", 0);
			cmdv1.Parameters.AddWithValue("@fid", 0);
			cmdv1.Parameters.AddWithValue("@field", string.Empty);
			cmdv1.Parameters.AddWithValue("@ind1", string.Empty);
			cmdv1.Parameters.AddWithValue("@ind2", string.Empty);
			cmdv1.Parameters.AddWithValue("@subfield", string.Empty);
			cmdv1.Parameters.AddWithValue("@field_data", string.Empty);
			
			SqliteCommand cmdv2 = gconn.CreateCommand();
			cmdv2.CommandText = "INSERT INTO T2xx ( cid, fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			cmdv2.Prepare();
			cmdv2.Parameters.AddWithValue("@cid", 0);
			cmdv2.Parameters.AddWithValue("@fid", 0);
			cmdv2.Parameters.AddWithValue("@field", string.Empty);
			cmdv2.Parameters.AddWithValue("@ind1", string.Empty);
			cmdv2.Parameters.AddWithValue("@ind2", string.Empty);
			cmdv2.Parameters.AddWithValue("@subfield", string.Empty);
			cmdv2.Parameters.AddWithValue("@field_data", string.Empty);
			SqliteCommand cmdv3 = gconn.CreateCommand();
			cmdv3.CommandText = "INSERT INTO T3xx ( cid, fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			cmdv3.Prepare();
			cmdv3.Parameters.AddWithValue("@cid", 0);
			cmdv3.Parameters.AddWithValue("@fid", 0);
			cmdv3.Parameters.AddWithValue("@field", string.Empty);
			cmdv3.Parameters.AddWithValue("@ind1", string.Empty);
			cmdv3.Parameters.AddWithValue("@ind2", string.Empty);
			cmdv3.Parameters.AddWithValue("@subfield", string.Empty);
			cmdv3.Parameters.AddWithValue("@field_data", string.Empty);
			SqliteCommand cmdv4 = gconn.CreateCommand();
			cmdv4.CommandText = "INSERT INTO T4xx ( cid, fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			cmdv4.Prepare();
			cmdv4.Parameters.AddWithValue("@cid", 0);
			cmdv4.Parameters.AddWithValue("@fid", 0);
			cmdv4.Parameters.AddWithValue("@field", string.Empty);
			cmdv4.Parameters.AddWithValue("@ind1", string.Empty);
			cmdv4.Parameters.AddWithValue("@ind2", string.Empty);
			cmdv4.Parameters.AddWithValue("@subfield", string.Empty);
			cmdv4.Parameters.AddWithValue("@field_data", string.Empty);
			SqliteCommand cmdv5 = gconn.CreateCommand();
			cmdv5.CommandText = "INSERT INTO T5xx ( cid,fid,  field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			cmdv5.Prepare();
			cmdv5.Parameters.AddWithValue("@cid", 0);
			cmdv5.Parameters.AddWithValue("@fid", 0);
			cmdv5.Parameters.AddWithValue("@field", string.Empty);
			cmdv5.Parameters.AddWithValue("@ind1", string.Empty);
			cmdv5.Parameters.AddWithValue("@ind2", string.Empty);
			cmdv5.Parameters.AddWithValue("@subfield", string.Empty);
			cmdv5.Parameters.AddWithValue("@field_data", string.Empty);
			SqliteCommand cmdv6 = gconn.CreateCommand();
			cmdv6.CommandText = "INSERT INTO T6xx ( cid, fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			cmdv6.Prepare();
			cmdv6.Parameters.AddWithValue("@cid", 0);
			cmdv6.Parameters.AddWithValue("@fid", 0);
			cmdv6.Parameters.AddWithValue("@field", string.Empty);
			cmdv6.Parameters.AddWithValue("@ind1", string.Empty);
			cmdv6.Parameters.AddWithValue("@ind2", string.Empty);
			cmdv6.Parameters.AddWithValue("@subfield", string.Empty);
			cmdv6.Parameters.AddWithValue("@field_data", string.Empty);
			SqliteCommand cmdv7 = gconn.CreateCommand();
			cmdv7.CommandText = "INSERT INTO T7xx ( cid,fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			cmdv7.Prepare();
			cmdv7.Parameters.AddWithValue("@cid", 0);
			cmdv7.Parameters.AddWithValue("@fid", 0);
			cmdv7.Parameters.AddWithValue("@field", string.Empty);
			cmdv7.Parameters.AddWithValue("@ind1", string.Empty);
			cmdv7.Parameters.AddWithValue("@ind2", string.Empty);
			cmdv7.Parameters.AddWithValue("@subfield", string.Empty);
			cmdv7.Parameters.AddWithValue("@field_data", string.Empty);
			SqliteCommand cmdv8 = gconn.CreateCommand();
			cmdv8.CommandText = "INSERT INTO T8xx ( cid,fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			cmdv8.Prepare();
			cmdv8.Parameters.AddWithValue("@cid", 0);
			cmdv8.Parameters.AddWithValue("@fid", 0);
			cmdv8.Parameters.AddWithValue("@field", string.Empty);
			cmdv8.Parameters.AddWithValue("@ind1", string.Empty);
			cmdv8.Parameters.AddWithValue("@ind2", string.Empty);
			cmdv8.Parameters.AddWithValue("@subfield", string.Empty);
			cmdv8.Parameters.AddWithValue("@field_data", string.Empty);

			SqliteCommand cmdv9 = gconn.CreateCommand();
			cmdv9.CommandText = "INSERT INTO T9xx ( cid,fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			cmdv9.Prepare();
			cmdv9.Parameters.AddWithValue("@cid", 0);
			cmdv9.Parameters.AddWithValue("@fid", 0);
			cmdv9.Parameters.AddWithValue("@field", string.Empty);
			cmdv9.Parameters.AddWithValue("@ind1", string.Empty);
			cmdv9.Parameters.AddWithValue("@ind2", string.Empty);
			cmdv9.Parameters.AddWithValue("@subfield", string.Empty);
			cmdv9.Parameters.AddWithValue("@field_data", string.Empty);
			
			var cmdmarc = gconn.CreateCommand();
			// This command has only title and marc parameters, which is why createControlCommand
			// is called with index -1, its two-parameter branch.
			cmdmarc.CommandText = "INSERT INTO MARC_DB (title, marc) VALUES (@title, @marc)";
			cmdmarc.Prepare();
			cmdmarc.Parameters.AddWithValue("@title", string.Empty);
			cmdmarc.Parameters.AddWithValue("@marc", string.Empty);
			
			SqliteCommand cmdmarcu = gconn.CreateCommand();
			// Parameter order title, marc, id matches the positions updateControlCommand fills.
			cmdmarcu.CommandText = "UPDATE MARC_DB SET title=@title, marc=@marc where id=@id";
			cmdmarcu.Prepare();
			cmdmarcu.Parameters.AddWithValue("@title", string.Empty);
			cmdmarcu.Parameters.AddWithValue("@marc", string.Empty);
			cmdmarcu.Parameters.AddWithValue("@id", 0);
			// Splits on "\n" only; a line holding just "\r" from CRLF input still counts as blank,
			// because Trim removes it.
			string[] sSplit = rec.Split("\n".ToCharArray());
			foreach (string t in sSplit)
			{
				srec = t;

				if (srec.Trim().Length > 0)
				{
					if (srec.ToLower().StartsWith("=ldr"))
					{
						// The leader becomes field 0, and each following line gets the next
						// number.
						findex = 0;
						if (id == string.Empty)
						{
							// Inserts an empty row only to obtain a new id; its title and text are
							// filled by the UPDATE when the record ends.
							cmdmarc = createControlCommand(cmdmarc, "MARC_DB", -1, string.Empty, string.Empty);
							cmdmarc.ExecuteNonQuery();
						  
							// last_insert_rowid is tied to the connection, so it returns the id of
							// the insert just made.
							cmd0xx.CommandText = "SELECT last_insert_rowid()";
							SqliteDataReader reader1 = cmd0xx.ExecuteReader();
							if (reader1.HasRows)
							{
								reader1.Read();
								rid = Convert.ToInt32(reader1.GetValue(0).ToString());
							}
							reader1.Close();
						}
						else
						{
							rid = Convert.ToInt32(id);
						}
						// Stores the leader in T0xx under field "ldr" with the data from character
						// 6, e.g. "=LDR  00000nam" gives "00000nam".
						cmdv0 = createFieldCommand(cmdv0, "T0xx", rid, findex, "ldr", string.Empty, string.Empty,string.Empty, srec.Substring(6));
						cmdv0.ExecuteNonQuery();
					}
					else
					{
						findex++;
						string stag = string.Empty;
						// Captures the title from the line whose tag matches Title_Field, keeping
						// everything after the first '$' and its code. For example, "=245  10$aMy
						// book$cby X" gives "My book$cby X". Without a usable '$' the whole line
						// is used.
						if (srec.StartsWith("=" + field.Substring(0, 3)))
						{
							if (srec.IndexOf("$") > -1 && srec.IndexOf("$") + 2 < srec.Length)
							{
								title = srec.Substring(srec.IndexOf("$") + 2);
							}
							else
							{
								title = srec;
							}
								
						}
						// A non-blank line of four or fewer characters leaves stag empty, so the
						// Substring in the switch throws and the transaction rolls back.
						if (srec.Length > 4)
							stag = srec.Substring(1, 3);
							
						string table=string.Empty;
						string ind1 = string.Empty;
						string ind2 = string.Empty;
						// Tags 001 to 009 carry no indicators. Other lines longer than 8 take them
						// from positions 6 and 7, e.g. "=245  10$a..." gives "1" and "0".
						if (IsNumeric(stag) && Convert.ToInt32(stag) < 10)
						{
							ind1 = string.Empty;
							ind2 = string.Empty;
						}
						else if (srec.Length > 8)
						{
							ind1 = srec.Substring(6, 1);
							ind2 = srec.Substring(7, 1);
						}
						SqliteCommand cmdv = gconn.CreateCommand();
												
						// Any first character other than 0 to 8, including letters, sends the
						// field to T9xx.
						switch (stag.Substring(0, 1))
						{
							case "0":
								table = "T0xx";
								cmdv = cmdv0;
								break;
							case "1":
								table = "T1xx";
								cmdv = cmdv1;
								break;
							case "2":
								table = "T2xx";
								cmdv = cmdv2;
								break;
							case "3":
								table = "T3xx";
								cmdv = cmdv3;
								break;
							case "4":
								table = "T4xx";
								cmdv = cmdv4;
								break;
							case "5":
								table = "T5xx";
								cmdv = cmdv5;
								break;
							case "6":
								table = "T6xx";
								cmdv = cmdv6;
								break;
							case "7":
								table = "T7xx";
								cmdv = cmdv7;
								break;
							case "8":
								table = "T8xx";
								cmdv = cmdv8;
								break;
							default:
								table = "T9xx";
								cmdv = cmdv9;
								break;
						}
						
						if (srec.IndexOf("$") > -1)
						{
							// Element 0 (tag and indicators) is skipped. For "=245
							// 10$aTitle$bSub" the rows are ("a","Title") and ("b","Sub").
							sSubfields = srec.Split("$".ToCharArray());
							for (int j = 1; j < sSubfields.Length; j++)
							{
								if (sSubfields[j].Length < 1)
								{
									// An empty piece from "$$" is replaced so that its code and
									// its data are both "$".
									sSubfields[j] = "$$";
								}
								cmdv = createFieldCommand(cmdv, table, rid, findex, stag, ind1, ind2, sSubfields[j].Substring(0,1) , sSubfields[j].Substring(1));
								cmdv.ExecuteNonQuery();
							}
						}
						else
						{
							if (srec.Length < 7)
							{
								// A line shorter than 7 characters cannot reach Substring(6), so
								// it is replaced. The replacement also goes into the saved text.
								srec = "=EEE  Data Error";
							}
							// A line without '$', such as "=001  ocm123", becomes a single row
							// with an empty subfield and data "ocm123".
							cmdv = createFieldCommand(cmdv, table, rid, findex, stag, ind1, ind2, string.Empty, srec.Substring(6));
							cmdv.ExecuteNonQuery();
						}
					}
					// Builds the text that MARC_DB stores and GetRecord returns, one field per
					// line.
					sfinalRec = sfinalRec + srec + "\n";
				}
				else
				{

					if (sfinalRec.Trim().Length > 0)
					{
						// A blank line closes the current record and writes its gathered text and
						// title to row rid.
						cmdmarcu = updateControlCommand(cmdmarcu, "MARC_DB", rid, title, sfinalRec);
						cmdmarcu.ExecuteNonQuery();
					}
					sfinalRec = string.Empty;
				}
			}
			if (sfinalRec.Trim().Length > 0)
			{
				// Saves the last record when the input does not end with a blank line.
				cmdmarcu = updateControlCommand(cmdmarcu, "MARC_DB", rid, title, sfinalRec);
				cmdmarcu.ExecuteNonQuery();
			}
			sqlTransaction1.Commit();
			}
			catch
			{
				// Undoes all inserts from this call, then rethrows so UpdateRecord can report the
				// error.
				sqlTransaction1.Rollback();
				throw;
			}
			finally
			{
				// Runs after commit or rollback alike, so the next caller always rebuilds gconn.
				gconn.Close();
				gconn.Dispose();
				gconn = null;
			}
		}

		/// <summary>
		/// Maps a field spec to its table by first character, e.g. "245$a" to "T2xx". A non-digit
		/// throws ArgumentException, which Search catches.
		/// </summary>
		private string FieldTable(string field)
		{
			char c = field[0];
			if (c < '0' || c > '9')
				throw new ArgumentException("Invalid field tag: " + field);
			return "T" + c + "xx";
		}

		/// <summary>
		/// True when every character is numeric or appears in allowed; null or empty gives false.
		/// "24a" is false, but with allowed "a" it is true.
		/// </summary>
		private bool IsNumeric(string s, string allowed="")
		{
			if (string.IsNullOrEmpty(s)) return false;
			for (var i = 0; i < s.Length; i++)
			{
				if (char.IsNumber(s[i]) == false)
				{
					if (allowed.Trim().Length != 0)
					{
						if (allowed.IndexOf(s[i]) == -1)
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
			}
			return true;
		}
		public string GetRecordId(string xml, string field, string subfield)
		{
			return string.Empty;
		}

		/// <summary>
		/// Fills title, marc and id by position, matching the order they were added to the UPDATE
		/// command.
		/// </summary>
		private SqliteCommand updateControlCommand(SqliteCommand command, string table, int index, string title, string MARC)
		{
			command.Parameters[0].Value = title;
			command.Parameters[1].Value = MARC;
			command.Parameters[2].Value = index;
			return command;
		}

		/// <summary>
		/// With index -1 it fills the two parameters (title, marc); any other index expects three,
		/// in the order index, title, marc.
		/// </summary>
		private SqliteCommand createControlCommand(SqliteCommand command, string table, int index, string title, string MARC)
		{
			if (index != -1)
			{
				command.Parameters[0].Value = index;
				command.Parameters[1].Value = title;
				command.Parameters[2].Value = MARC;
			}
			else
			{
				command.Parameters[0].Value = title;
				command.Parameters[1].Value = MARC;
			}
			return command;
		}
		private SqliteCommand createFieldCommand(SqliteCommand command, string table, int index, string field, string subfield, string field_data)
		{
			command.Parameters[0].Value = index;
			command.Parameters[1].Value = field;
			command.Parameters[2].Value = subfield;
			command.Parameters[3].Value = field_data;
			return command;
		}

		/// <summary>
		/// Fills all seven INSERT parameters by position, in the order CreateNewRecord added them.
		/// </summary>
		private SqliteCommand createFieldCommand(SqliteCommand command, string table, int index, int findex, string field, string ind1, string ind2, string subfield, string field_data)
		{
			command.Parameters[0].Value = index;
			command.Parameters[1].Value = findex;
			command.Parameters[2].Value = field;
			command.Parameters[3].Value = ind1;
			command.Parameters[4].Value = ind2;
			command.Parameters[5].Value = subfield;
			command.Parameters[6].Value = field_data;
			return command;
		}
	}
}

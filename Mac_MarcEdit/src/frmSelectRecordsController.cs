/*
 * Loads a record file into a table with one row per record and lets the user select rows, then
 * writes the selected records out or writes every unselected record to a new file. Import reads
 * mnemonic text line by line, where a blank line ends a record. A MARC source is first converted
 * to mnemonic in a temp file kept in gTempFile, and later passes read that file instead of
 * txtSource. Each row's index column holds the record's 0-based position in the file, and
 * whole-file searches, export and delete re-read the same file counting leader lines so that this
 * position lines up with the table row. Import must therefore run before any search, export or
 * delete.
 */
using System;
using System.Text.RegularExpressions;
using System.Text;
using Foundation;
using AppKit;
using System.Collections;
using System.IO;

namespace Mac_MarcEdit
{
	[Register("frmSelectRecordsController")]
	public partial class frmSelectRecordsController : NSWindowController
	{
		#region Constructors		
		// Called when created from unmanaged code
		public frmSelectRecordsController (IntPtr handle) : base (handle)
		{
			// Note: this .ctor should not contain any initialization logic.
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmSelectRecordsController (NSCoder coder) : base (coder)
		{
			// Note: this .ctor should not contain any initialization logic.
		}
		
		// Call to load from the XIB/NIB file
		public frmSelectRecordsController () : base ("frmSelectRecords")
		{
			// Note: this .ctor should not contain any initialization logic.
		}
		#endregion
		/// <summary>
		/// Wraps tableRecordList; column 0 holds the record number as a string and column 1 holds
		/// the display text built by import.
		/// </summary>
		TableController tableController;
		/// <summary>
		/// displayField and field are both 1, so both names read the display-text column.
		/// </summary>
		enum columns
		{
			index = 0,
			displayField = 1,
			field = 1
		}
		/// <summary>
		/// Import adds an entry on every blank line it reads, including consecutive blanks; export
		/// treats an empty list as "nothing imported yet".
		/// </summary>
		ArrayList myRecords = new ArrayList();  //Used to store file offsets for use when extracting records...

		/// <summary>
		/// Set to true just before export hands off to the delete routine; nothing in this class
		/// reads it.
		/// </summary>
		private bool bool_Delete;
		/// <summary>
		/// Empty means the source is read straight from txtSource. Import sets it to a mnemonic
		/// temp file when the source is MARC, and delete overwrites that file with the remaining
		/// records.
		/// </summary>
		private string gTempFile = "";

		/// <summary>
		/// Hooks every button to its handler once the XIB outlets exist; tableController has to be
		/// built here because tableRecordList is null before this point.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib ();
			tableController = new TableController(tableRecordList);

			cmdClose.Activated += CmdClose_Activated; 
			cmdOpen.Activated += CmdOpen_Activated;
			cmdImport.Activated += CmdImport_Activated;
			rdDoesNotMatch.Activated += RdDoesNotMatch_Activated;
			rdInvertSelections.Activated += RdInvertSelections_Activated;
			cmdSearch.Activated += CmdSearch_Activated;
			cmdExportRandom.Activated += CmdExportRandom_Activated;
			cmdExportSelected.Activated += CmdExportSelected_Activated;
			cmdDelete.Activated += CmdDelete_Activated;
			cmbSpecials.Activated += CmbSpecials_Activated;
			cmdOpenBatchFile.Activated += CmdOpenBatchFile_Activated;
			ckExactMatch.Activated += CkExactMatch_Activated;
			ckUseRegularExpressions.Activated += CkUseRegularExpressions_Activated;

			helpers h = new helpers();
			h.SizeLabels(this.Window, null);

		}

		private void CmdOpenBatchFile_Activated(object sender, EventArgs e)
		{
			helpers gen_Helper = new helpers();
			// Prefixes the chosen path with FILE#: so that CmdSearch routes the text to the
			// batch-file search.
			txtSearch.StringValue = "FILE#:" + gen_Helper.OpenDialog(this.Window, "Open Batch Search File", "", new string[] { "txt" }, true);
		}

		/// <summary>
		/// Fills txtSearch with the prefix that CmdSearch recognises for the chosen special search.
		/// The batch-file button is shown only for "file", and any other entry hides it.
		/// </summary>
		private void CmbSpecials_Activated(object sender, EventArgs e)
		{
			bool hideButton = true;
			switch (cmbSpecials.StringValue.ToLower())
			{
				case "size": //Search by size;
					txtSearch.StringValue = "SIZE#:";
					break;
				case "file": //Search by file
					txtSearch.StringValue = "FILE#:";
					hideButton = false;
					break;
				case "range":
					txtSearch.StringValue = "R#:";
					break;
			}

			cmdOpenBatchFile.Hidden = hideButton;
		}


		private void CmdDelete_Activated(object sender, EventArgs e)
		{

			helpers gen_Helper = new helpers();
			if (tableRecordList.SelectedRowCount <= 0)
			{
				gen_Helper.MessageBox(this, "No records have been selected for deletion.", "User Input Error", false, false);
				return;
			}
			// Snapshot of each row's record number, so that a record number's position in this
			// list equals its table row index.
			ArrayList dontDelete = new ArrayList((int)tableController.GetRowCount(this.tableRecordList));

			string dest_file = "";
			string source_file = txtSource.StringValue;
			string outFile;
			string temp = "";
			string outData = "";
			int recordCount = 0;


			//Get a list of the records that have been selected...
			for (int i = 0; i < tableController.GetRowCount(tableRecordList); i++)
			{
				dontDelete.Add(tableController.GetItem(i, (int)columns.index));
				gen_Helper.DoEvents();
			}

			// The last save folder is read from the settings file and written back after a path is
			// chosen, so the next dialog opens in the same place.
			cxmlini.GetSettings(gen_Helper.XMLPath(), "settings", "save", gen_Helper.UserDataPath(), ref dest_file);
			outFile = gen_Helper.SaveDialog(this.Window, "Remaining Records", dest_file, new string[] { "mrk", "mrk8" });
			if (outFile.Trim().Length != 0)
			{
				// Keeps only the folder part of the chosen path, e.g. "/a/b/out.mrk" becomes
				// "/a/b".
				cxmlini.SaveSettings(gen_Helper.XMLPath(), "settings", "save", outFile.Substring(0, outFile.LastIndexOf(Path.DirectorySeparatorChar.ToString())));
				gen_Helper.DoEvents();
			}
			else
				return;

			UTF8Encoding utf8 = new UTF8Encoding(false);
			FileStream strmSource1;

			// Reads the converted temp file when import made one, because the raw MARC source is
			// not line based.
			if (!(gTempFile.Trim().Length > 0))
				strmSource1 = new FileStream(source_file, System.IO.FileMode.Open, FileAccess.Read);
			else
				strmSource1 = new FileStream(gTempFile, System.IO.FileMode.Open, FileAccess.Read);
			
			var strmSource = new StreamReader(strmSource1, utf8);
			var strmOut = new StreamWriter(new FileStream(outFile, System.IO.FileMode.Create, FileAccess.Write), utf8);

			lbStatus.StringValue = "Processing File...Please wait.";
			gen_Helper.DoEvents();

			// The first =LDR line raises this to 0, so it matches row 0's index value.
			recordCount = -1;

			while (strmSource.Peek() > -1 || temp.Trim().Length > 0)
			{
				temp = strmSource.ReadLine() ?? "";
				if (temp.Trim().Length == 0)
				{
					// A record is written or dropped when a blank line follows it; after a last
					// line that is not blank the loop runs once more with an empty line.
					// recordCount starts at -1 so the first "=LDR" line makes it 0, matching the
					// first table row's index value.
					if ((outData.Length != 0) & ((int)tableController.GetRowCount(this.tableRecordList) > recordCount))
					{
						// Maps the record number back to a table row through the snapshot list;
						// IsRowSelected needs the row, not the number.
						int match = dontDelete.IndexOf(recordCount.ToString());
						if (match > -1)
						{
							//If the item is currently selected, delete it...otherwise, write it out.
							//The records in dontDelete match the list, so I can use the index from 
							//IndexOf to correctly select the selected record...
							if (!this.tableRecordList.IsRowSelected((nint)match)) 
							{
								strmOut.WriteLine(outData);
								outData = "";
							}
							else
								outData = "";
						}
					}
				}
				else
				{
					// A line starting with =LDR opens a new record and advances the counter; every
					// non-blank line is appended to the record buffer.
					if (temp.ToLower().Substring(0, 4) == "=ldr")
						recordCount++;
					
					outData = outData + temp + System.Environment.NewLine;
				}

				// Updates the status label at each multiple of 100, starting at record 0. Because
				// it is checked per line, it repeats for every line while the counter stays on
				// that value.
				if (recordCount % 100 == 0)
				{

					lbStatus.StringValue = "Processing record number " + recordCount.ToString();
					gen_Helper.DoEvents();
				}

			}

			strmOut.Close();
			strmSource.Close();
			strmSource1.Close();
			// Copies the remaining records over the temp file, so later searches and exports in
			// this window read the reduced file.
			if (gTempFile.Trim().Length > 0)
				File.Copy(outFile, gTempFile, true);

			// With a temp file, the remaining mnemonic records in it are converted back to MARC
			// into outFile. Otherwise outFile is converted into a fresh temp file, which is then
			// copied over it and deleted.
			if (outFile.EndsWith("mrc"))
			{
				//at this point, if anything there, convert
				int errorCode = 0;
				mengine60.mengine60 ToMARC = new mengine60.mengine60();
				ToMARC.UTFNormalization = clsGlobal.UTF8Normalization;
				ToMARC.IsMARC21 = clsGlobal.IsMARC21;
				if (this.gTempFile.Trim().Length > 0)
				{
					ToMARC.ReadMnemonic(ref gTempFile, ref outFile, out errorCode);
				}
				else
				{
					string tempfile = gen_Helper.GenerateTempFile();
					ToMARC.ReadMnemonic(ref outFile, ref tempfile, out errorCode);
					if (File.Exists(tempfile))
					{
						try
						{
							File.Copy(tempfile, outFile, true);
							File.Delete(tempfile);
						}
						catch
						{ }
					}
				}
			}
			gen_Helper.MessageBox(this, "Selected records have been deleted.", "Deletion Completed", false, false);
			// The table is emptied because its record numbers no longer match the rewritten file;
			// the user has to import again.
			tableController.ClearItems();
			myRecords.Clear();
		}

		/// <summary>
		/// Regular-expression and exact-match modes exclude each other, so switching one on
		/// switches the other off.
		/// </summary>
		private void CkUseRegularExpressions_Activated(object sender, EventArgs e)
		{
			if (ckUseRegularExpressions.State == NSCellStateValue.On)
				ckExactMatch.State = NSCellStateValue.Off;
		}

		private void CkExactMatch_Activated(object sender, EventArgs e)
		{
			if (ckExactMatch.State == NSCellStateValue.On)
				ckUseRegularExpressions.State = NSCellStateValue.Off;
		}

		private void CmdExportSelected_Activated(object sender, EventArgs e)
		{
			helpers gen_Helper = new helpers();
			ArrayList arrRecords = new ArrayList((int)tableController.GetRowCount(this.tableRecordList));
			ArrayList removeRecords = new ArrayList();
			String tempXML = "";
			string source_file = txtSource.StringValue;
			string dest_file = "";
			string objData = "";
			string temp = "";
			string statusMessage;
			//For deletion...
			bool removeItems = false;

			// Record numbers in table order; a record's position in this list is its table row.
			for (int i = 0; i < tableController.GetRowCount(tableRecordList); i++)
			{
				arrRecords.Add(tableController.GetItem(i, (int)columns.index));
				gen_Helper.DoEvents();
			}

			// The delete question is asked first; the check for an imported file comes after it.
			if (gen_Helper.MessageBox(this, "Would you like to delete the extracted records from the source file?", "Delete Extracted Records?", true, true)) 
				removeItems = true;
			if (myRecords.Count == 0)
			{
				gen_Helper.MessageBox(this, "Source/Input file cannot be left undefined.", "Processing Error", false, false); 
				return;
			}

			cxmlini.GetSettings(gen_Helper.XMLPath(), "settings", "save", gen_Helper.UserDataPath(), ref tempXML);
			dest_file = gen_Helper.SaveDialog(this.Window, "Save File", tempXML, new string[] { "mrk", "mrk8" });
			if (dest_file.Trim().Length != 0)
			{
				cxmlini.SaveSettings(gen_Helper.XMLPath(), "settings", "save", dest_file.Substring(0, dest_file.LastIndexOf(Path.DirectorySeparatorChar.ToString())));
				gen_Helper.DoEvents();
			}
			else
				return;

			statusMessage = "Processing Record {record_number}";

			lbStatus.StringValue = statusMessage.Replace("{record_number}","... Please wait.");
			gen_Helper.DoEvents();
			
			UTF8Encoding utf8 = new UTF8Encoding(false);
			FileStream strmSource1;
			if (!(gTempFile.Trim().Length > 0))
			strmSource1 = new FileStream(source_file, System.IO.FileMode.Open, FileAccess.Read);
			else
			strmSource1 = new FileStream(gTempFile, System.IO.FileMode.Open, FileAccess.Read);

			StreamReader strmSource = new StreamReader(strmSource1, utf8);
			FileStream fileStream = new FileStream(dest_file, System.IO.FileMode.Create, FileAccess.Write);
			
			StreamWriter strmOut = new StreamWriter(fileStream, utf8);
			
			// The first =LDR line makes this 0, matching the index column of the first table row.
			int record_number = -1;
			int fileIndex = -1;
			bool recordSelected = false;
			
			// The last record ends on a blank line or on the one extra empty pass the loop makes
			// when the file does not end blank.
			while (strmSource.Peek() > -1 || temp.Trim().Length > 0)
			{
				
				temp = strmSource.ReadLine() ?? "";
				if (temp.Trim().Length == 0)
				{
					if (objData.Length != 0)
					{
						if (fileIndex > -1)
						{
							//If record selected, write out
							if (recordSelected)
								strmOut.WriteLine(objData);
							objData = "";
							recordSelected = false;
						}
						else
						{
							objData = "";
							recordSelected = false;
						}
					}
				}
				else
				{
					if (temp.ToLower().Substring(0, 4) == "=ldr")
					{
						record_number++;
						// Looks the record up among the table rows; -1 means the record has no
						// row, and then none of its lines are kept.
						fileIndex = arrRecords.IndexOf(record_number.ToString());
						if (fileIndex > -1)
						{
							//We want the display order index because the original file number will change
							//if records are deleted
							if (this.tableRecordList.IsRowSelected((nint)fileIndex))
								recordSelected = true;
							else
								recordSelected = false;

							if (recordSelected)
							{
								removeRecords.Add(record_number.ToString());
							}
						}
					}
					
					// Lines of unselected records are never buffered, so at the blank line only a
					// selected record's text is written.
					if (fileIndex > -1 & recordSelected)
						objData = objData + temp + System.Environment.NewLine;
				}

				// The status label is refreshed on each line read while record_number is a
				// multiple of 100.
				if (record_number % 100 == 0)
				{
					lbStatus.StringValue = statusMessage.Replace("{record_number}", record_number.ToString());
					gen_Helper.DoEvents();
				}
			}
			strmOut.Close();
			strmSource.Close();
			strmSource1.Close();
			
			temp = "Selected Records have been extracted.";
			if (removeItems)
            {
				temp += " Starting record deletion process.";
            }

			gen_Helper.MessageBox(this, temp, "Selection Results", false, false);

			// Hands off to the delete routine with the same selection still in place, so the
			// records just exported are the ones dropped. That routine asks for its own output
			// path and clears the table.
			if (removeItems)
			{
				this.bool_Delete = true;
				CmdDelete_Activated(sender, new EventArgs());
			}

			//mnemonic to MARC if required...
			if (dest_file.EndsWith(".mrc"))
			{
				int errorCode = 0;
				try
				{
					string tempFile = gen_Helper.GenerateTempFile();
					mengine60.mengine60 ToMARC = new mengine60.mengine60();
					if (ToMARC.ReadMnemonic(ref dest_file, ref tempFile, out errorCode) > 0)
					{
						File.Copy(tempFile, dest_file, true);
						try
						{
							File.Delete(tempFile);
						}
						catch
						{ }
					}
				}
				catch
				{
					gen_Helper.MessageBox(this, "Unable to convert data from mnemonic file to MARC.  Error code returned: " + errorCode.ToString(), "Error Processing Request", false, false);
				}
			}
		}

		private void CmdExportRandom_Activated(object sender, EventArgs e)
		{
			
			helpers gen_Helper = new helpers();
			int exported = 0;
			int recordCount;
			int remain;
			string exported_str = "";
			
			// Asks for a percentage, which Calculate_Percent turns into a step. Every step-th row
			// is selected and every other row is deselected.
			exported_str = gen_Helper.InputBox(this.Window,"Random Export", "What percentage of the file would you like extracted." + Environment.NewLine + "Please enter a number. (Example: 10)", "");

			if (gen_Helper.IsNumeric(exported_str, ""))
			{
				exported = System.Convert.ToInt32(exported_str);
				recordCount = (int)tableController.GetRowCount(this.tableRecordList);
				// Example: 200 rows at 10 percent gives a step of 10.
				exported = Calculate_Percent(recordCount, exported);
				// remain counts up from 1 and a row is picked when it reaches the step. With a
				// step of 10, rows 9, 19, 29 and so on are selected, which is 20 of the 200 rows.
				remain = 1;
				//And now we select random records...
				for (int i = 0; i < recordCount; i++)
				{
					if (remain == exported)
					{
						tableRecordList.SelectRow((nint)i, true);
						remain = 0;
					}
					else
					{
						tableRecordList.DeselectRow((nint)i);
					}
					remain += 1;
				}
			}
		}

		private void CmdSearch_Activated(object sender, EventArgs e)
		{
			helpers gen_Helper = new helpers();
			string searchstr = txtSearch.StringValue; 
			int found = 0;
			// Unless Retain is checked, earlier selections are cleared first, even when the search
			// text then turns out to be empty.
			if (ckRetainItems.State == NSCellStateValue.Off)
				tableRecordList.DeselectAll(sender as NSObject);
			
			if (searchstr.Length == 0)
				return;

			// The order of these tests sets precedence. A FILE#: prefix wins first, then the regex
			// and exact-match checkboxes, which still treat R#: or SIZE#: text as a plain pattern.
			// Only after those come the R#: and SIZE#: prefixes and then a plain substring search.
			if (searchstr.Length > 6 && searchstr.Substring(0,6) == "FILE#:")
			{
				found = Record_Field_Search(searchstr.Substring(6), true);
			}
			else
			{
				if (ckUseRegularExpressions.State == NSCellStateValue.On)
				{
					found = Regular_Expression_Search(searchstr, ckSearchAll.State);
				}
				else if (ckExactMatch.State == NSCellStateValue.On)
				{
					// Exact match escapes the text and wraps it in word boundaries, so "cat"
					// matches "a cat." but not "catalog".
					found = Regular_Expression_Search(@"\b" + System.Text.RegularExpressions.Regex.Escape(searchstr) + @"\b", ckSearchAll.State);
				}
				else if (searchstr.Length >= 3 && searchstr.Substring(0, 3) == "R#:")
				{
					searchstr = searchstr.Substring(3);
					found = Record_Number_Search(searchstr);
				}
				else if (searchstr.StartsWith("SIZE#:"))
				{
					// Any ">" in the text means larger than; otherwise smaller than. The prefix,
					// spaces and angle brackets are trimmed away, e.g. "SIZE#: >5000" becomes 5000
					// with direction 1.
					if (searchstr.IndexOf(">") > -1)
					{
						found = Generic_Search(searchstr.Substring("SIZE#:".Length).Trim(" <>".ToCharArray()), NSCellStateValue.On, 1);
					}
					else
					{
						found = Generic_Search(searchstr.Substring("SIZE#:".Length).Trim(" <>".ToCharArray()), NSCellStateValue.On, -1);
					}
				}
				else
				{
					found = Generic_Search(searchstr, ckSearchAll.State);
				}
				
			}
			string message = found.ToString() + " records have been selected.";
			gen_Helper.MessageBox(this, message, "Records Selected", false, false);
		}

		private int Generic_Search(string str_Find) 
		{
			return Generic_Search(str_Find, NSCellStateValue.Off);
		} 
		/// <summary>
		/// With bState Off, the display column is matched as a case-insensitive substring.
		/// Otherwise the whole file is scanned. bySize is 0 for a text search, -1 to select records
		/// whose leader length is below the value and 1 for above.
		/// </summary>
		private int Generic_Search(string str_Find, NSCellStateValue bState, int bySize = 0)
		{
			helpers gen_Helper = new helpers();
			//First...find out if we're searching all...
			int recordsFound = 0;
			int i;
			if (bState == NSCellStateValue.Off)
			{
				//Search the table...
				recordsFound = 0;
				for (i = 0; i < tableController.GetRowCount(tableRecordList); i++)
				{
					if (tableController.GetItem(i, (int)columns.displayField).ToLower().IndexOf(str_Find.ToLower()) > -1)
					{
						tableRecordList.SelectRow((nint)i, true);
						recordsFound++;
					}
				}
				return recordsFound;
			}

			//If here, it means we're searching the complete file for each record
			string fileoutput = "";
			// Each =LDR or =000 line advances this, so it equals the table row of the record being
			// read; it starts at -1 so the first leader gives row 0.
			int recIndex = -1;
			int foundRecords = 0;

			string tempFile = gen_Helper.GenerateTempFile();

			FileStream fs;
			if (this.gTempFile.Length > 0 && File.Exists(gTempFile))
			{
				fs = new FileStream(this.gTempFile, System.IO.FileMode.Open, FileAccess.Read);
			}
			else
			{
				fs = new FileStream(txtSource.StringValue, System.IO.FileMode.Open, FileAccess.Read);
			}

			StreamReader tr = new StreamReader(fs, System.Text.Encoding.UTF8);

			UTF8Encoding utf8 = new UTF8Encoding(false);
			StreamWriter tw = new StreamWriter(new FileStream(tempFile, System.IO.FileMode.OpenOrCreate, FileAccess.Write), utf8);
			bool wroteOut = false;

			while (tr.Peek() > -1)
			{

				fileoutput = tr.ReadLine();
				if (fileoutput.Trim().Length > 0)
				{

					if ((fileoutput.Substring(0, 4).ToLower() == "=ldr") 
						|| (fileoutput.Substring(0, 4) == "=000"))
					{
						recIndex++;
						// wroteOut is reset for each new record and set once the record is
						// counted, so a record matching on several lines is counted once.
						wroteOut = false;
						//Check bySize...
						if (bySize != 0)
						{
							// In a mnemonic leader line ("=LDR  " followed by the leader),
							// positions 6 to 10 hold the five-digit record length.
							string temprecSize = fileoutput.Substring(6, 5);
							// A leader whose length field or search value is not numeric is
							// skipped without selection.
							if (gen_Helper.IsNumeric(temprecSize, "") && gen_Helper.IsNumeric(str_Find, ""))
							{
								if (bySize == -1)
								{
									if (Convert.ToInt32(temprecSize) < Convert.ToInt32(str_Find))
									{
										tableRecordList.SelectRow((nint)recIndex, true);
										foundRecords++;
										wroteOut = true;
									}
								}
								else if (bySize == 1)
								{
									if (Convert.ToInt32(temprecSize) > Convert.ToInt32(str_Find))
									{
										tableRecordList.SelectRow((nint)recIndex, true);
										foundRecords++;
										wroteOut = true;
									}
								}

							}
						}




					}

					if (!wroteOut && bySize == 0)
					{

						// The match starts after the four-character "=tag", so tag text itself is
						// not searched.
						if (fileoutput.Substring(4).ToLower().IndexOf(str_Find.ToLower()) > -1)
						{
							tableRecordList.SelectRow((nint)recIndex, true);
							foundRecords++;
							wroteOut = true;
						}
					}

				}
			}

			tr.Close();
			tw.Close();
			fs.Close();

			return foundRecords;
		}

		private int Record_Field_Search(string str_Find) 
		{
			return Record_Field_Search(str_Find, false);
		}
		/// <summary>
		/// With file true, str_Find is a path to a batch file. Each non-blank line of that file is
		/// one term, tried against every row's display text as a regex when that checkbox is on and
		/// otherwise as a case-insensitive substring. A row matched by several terms is counted
		/// once per term, so the total can exceed the number of selected rows. With file false,
		/// nothing is searched and -1 is returned.
		/// </summary>
		private int Record_Field_Search(string str_Find, bool file)
		{
			helpers gen_Helper = new helpers();
			string data = "";
			int recordCount = -1;
			if (file)
			{
				recordCount = 0;
				StreamReader tr = new StreamReader(str_Find, System.Text.Encoding.UTF8);
				while (tr.Peek() > -1)
				{
					data = tr.ReadLine();
					if (data.Trim().Length > 0)
					{
						for (int i = 0; i < (int)tableController.GetRowCount(this.tableRecordList); i++)
						{
							if (ckUseRegularExpressions.State == NSCellStateValue.On)
							{
								if (Regex.IsMatch(tableController.GetItem(i, (int)columns.field),
									data, RegexOptions.Singleline | RegexOptions.CultureInvariant))
								{
									tableRecordList.SelectRow((nint)i, true);
									recordCount += 1;
								}

							}
							else if (tableController.GetItem(i, (int)columns.field).ToLower().IndexOf(data.ToLower()) > -1)
							{
								tableRecordList.SelectRow((nint)i, true);
								recordCount += 1;
							}
						}
					}
				}
				tr.Close();
				return recordCount;
			}

			return recordCount;	
		}

		private int Regular_Expression_Search(string str_Find, NSCellStateValue bState)
		{

			helpers gen_Helper = new helpers();
			int found;

			// With bState Off, the display column is searched. An invalid pattern shows its
			// message, and the count reached so far is returned.
			if (bState == NSCellStateValue.Off)
			{
				//Search the table...
				found = 0;
				try
				{
					Regex reg_Exp = new Regex(str_Find, RegexOptions.Singleline);
					for (int i = 0; i < tableController.GetRowCount(tableRecordList); i++)
					{
						if (reg_Exp.Matches(tableController.GetItem(i, (int)columns.displayField)).Count > 0)
						{
							tableRecordList.SelectRow((nint)i, true);
							found += 1;
						}
					}
				}
				catch (Exception e)
				{
					gen_Helper.MessageBox(this, e.Message, "Search Error", false, false);
				}
				return found;
			}

			//If here, it means we're searching the complete file for each record
			int recordsFound = 0;
			try
			{
				string fileoutput = "";
				int recIndex = -1;
				string tempFile = gen_Helper.GenerateTempFile();
				// Whole-file mode reads the temp file when one exists, as Generic_Search does.
				StreamReader tr = new StreamReader( (gTempFile.Length > 0 && File.Exists(gTempFile) ? 
					new FileStream(gTempFile, FileMode.Open, FileAccess.Read) : 
					new FileStream(txtSource.StringValue, FileMode.Open, FileAccess.Read)), System.Text.Encoding.UTF8);
				UTF8Encoding utf8 = new UTF8Encoding(false);
				StreamWriter tw = new StreamWriter(new FileStream(tempFile, System.IO.FileMode.OpenOrCreate, FileAccess.Write), utf8);
				bool wroteOut = false;

				while (tr.Peek() > -1)
				{
					fileoutput = tr.ReadLine();
					if (fileoutput.Trim().Length > 0)
					{
						if (fileoutput.Substring(0, 4).ToLower() == "=ldr" || fileoutput.Substring(0, 4) == "=000")
						{
							recIndex++;
							wroteOut = false;

						}

						// The pattern is rebuilt for each line not yet matched. Matching starts at
						// index 4 so that the "=tag" prefix is skipped, and one hit selects the
						// record's row.
						if (!wroteOut)
						{
							Regex reg_Exp = new Regex(str_Find, RegexOptions.Singleline);
							if (reg_Exp.Matches(fileoutput, 4).Count > 0)
							{
								tableRecordList.SelectRow((nint)recIndex, true);
								recordsFound += 1;
								wroteOut = true;

							}
						}
					}
				}
				tr.Close();
				tw.Close();
				return recordsFound;
			}
			catch (Exception e)
			{
				gen_Helper.MessageBox(this, e.Message, "Search Error", false, false);
			}


			return recordsFound;
		}

		/// <summary>
		/// Accepts a comma-separated list of row numbers or inclusive dash ranges, matched against
		/// 0-based table rows. For example, "1,4-6" selects rows 1, 4, 5 and 6 and returns 4. Text
		/// that Convert.ToInt32 cannot parse makes it throw.
		/// </summary>
		private int Record_Number_Search(string str_Find)
			{
				string[] arrRecords;
				int dashLoc = 0;
				int found = 0;
				if (str_Find.IndexOf(",") > -1)
				{
					arrRecords = str_Find.Split(",".ToCharArray());
					for (int i = 0; i < arrRecords.Length; i++)
					{
						dashLoc = arrRecords[i].IndexOf("-");
						if (dashLoc < 0)
						{
							tableRecordList.SelectRow((nint)Convert.ToInt32(arrRecords[i]), true);
							found += 1;
						}
						else
						{
							for (int x = Convert.ToInt32(arrRecords[i].Substring(0, dashLoc)); 
								x <= Convert.ToInt32(arrRecords[i].Substring(dashLoc+1)); 
								x++)
							{
								tableRecordList.SelectRow((nint)x, true);
								found += 1;
							}
						}
					}
				}
				else
				{
					dashLoc = str_Find.IndexOf("-");
					if (dashLoc < 0)
					{
						tableRecordList.SelectRow((nint)Convert.ToInt32(str_Find), true);
						found +=1;
					}
					else
					{
						for (int x = Convert.ToInt32(str_Find.Substring(0, dashLoc)); 
							x <= Convert.ToInt32(str_Find.Substring(dashLoc + 1)); 
							x++)
						{
							tableRecordList.SelectRow((nint)x, true);
							found +=1;
						}
					}
				}
				return found;
			}

		/// <summary>
		/// Flips each row's selection, then switches the radio back off so it works like a push
		/// button.
		/// </summary>
		private void RdInvertSelections_Activated(object sender, EventArgs e)
		{
			for (int i = 0; i < tableController.GetRowCount(this.tableRecordList); i++)
			{
				if (tableRecordList.IsRowSelected((nint)i))
					tableRecordList.DeselectRow((nint)i);
				else
					tableRecordList.SelectRow((nint)i, true);
			}
			rdInvertSelections.State = NSCellStateValue.Off;
		}

		private void RdDoesNotMatch_Activated(object sender, EventArgs e)
		{
			if (rdDoesNotMatch.State == NSCellStateValue.On)
			{
				// Finds rows showing the placeholder text that import writes when a record has no
				// value for the display field.
				int foundItems = Generic_Search("Display field not found");
				helpers gen_Helper = new helpers();
				gen_Helper.MessageBox(this, foundItems.ToString() + " records have been selected", "Missing Field Selection", false, false);
				rdDoesNotMatch.State = NSCellStateValue.Off;
			}
		}

		private void CmdImport_Activated(object sender, EventArgs e)
		{
			helpers gen_Helper = new helpers();
			// The table is cleared before the source is checked, so a failed open leaves it empty.
			this.tableController.ClearItems();
			if  (string.IsNullOrEmpty(txtSource.StringValue) || !File.Exists(txtSource.StringValue))
			{
				CmdOpen_Activated(sender, new EventArgs());
				if (string.IsNullOrEmpty(txtSource.StringValue) || !File.Exists(txtSource.StringValue))
				{
					gen_Helper.MessageBox(this, "Unable to process the defined input file.", "User Input Error", false, false);
					return;
				}
			}
			string sourceFile = txtSource.StringValue;
			string displayField = txtDisplayField.StringValue;
			string data = "";
			string[] subs;
			string tempFile = "";
			string field = "";
			string output = "";
			string objOutput = "";
			string displaySetting = "";

			bool processed = false;
			bool recOutput = false;

			// The configured title tag, default 245$a, decides below whether nonfiling indicator
			// characters are skipped.
			cxmlini.GetSettings(gen_Helper.XMLPath(), "settings", "title_tag", "245$a", ref displaySetting);

			StreamReader tr;
			FileStream fs;
			RecordOffsets offsets;

			this.myRecords.Clear();
			offsets = new RecordOffsets();
			int recordCount = 0;

			if (displayField.Trim().Length == 0)
				displayField = "245$a";

			// An * or x in the tag part becomes a regex dot, e.g. "6xx$a" becomes "6..$a". The tag
			// is matched as a pattern later on.
			if ((displayField.Substring(0, 3).IndexOf("*") > -1) || 
				(displayField.Substring(0, 3).ToLower().IndexOf("x") > -1) )
			{
				displayField = displayField.Substring(0,3).ToLower().Replace("*", ".").Replace("x", ".") + displayField.Substring(3);
			}

			field = "Display Field (" + displayField + ")";
			// The column header shows the field being displayed.
			tableRecordList.TableColumns()[1].HeaderCell = new NSCell(field);
			lbStatus.StringValue	= "Processing file...please wait.";
			gen_Helper.DoEvents();

				// Reset so that a mnemonic source is read directly and not through an older temp
				// file.
				gTempFile = "";
				if (gen_Helper.IsMARC(sourceFile))
				{
					int errorNum = 0;
					mengine60.mengine60 FromMARC = new mengine60.mengine60();
					FromMARC.UTFNormalization = clsGlobal.UTF8Normalization;
					FromMARC.IsMARC21 = clsGlobal.IsMARC21;
					tempFile = gen_Helper.GenerateTempFile();
					gTempFile = tempFile;
					if (FromMARC.ReadMarc(ref sourceFile, ref tempFile, out errorNum) <= 0)
					{
						gen_Helper.MessageBox(this, "Undefined processing error.  Please make certain that this file is structurally valid MARC.", "Processing Error", false, false);
						return;
					}
					sourceFile = tempFile;  //Drop down to the compiled source file...
				}


				fs = new FileStream(sourceFile, System.IO.FileMode.Open, FileAccess.Read);
				tr = new StreamReader(fs, System.Text.Encoding.UTF8);

				while (tr.Peek() > -1 || data.Trim().Length > 0)
				{
					data = tr.ReadLine() ?? "";
					// After a last line that is not blank the loop runs once more with an empty
					// line, which ends the last record. The end offset is the stream position,
					// which includes the reader's buffered read-ahead rather than the exact end
					// of the line.
					if (data.Trim().Length == 0)
					{
						// The offset recorded here is approximate; see the note above the loop.
						offsets.eOffset = fs.Position - offsets.sOffset;
						this.myRecords.Add(offsets);

						//Need to decide whether or not to output the message..

						if (!processed & recOutput)
						{
							this.tableController.Add(new TObject(recordCount.ToString(), "Display field not found", "", "", "", "", "", "", "", ""));
							recordCount += 1;
						}
						else if (processed & recOutput)
						{
							// Values are joined with "|end|". Only the trailing marker is removed
							// and then any trailing semicolons are trimmed, e.g. "A;|end|B;|end|"
							// becomes "A;|end|B".
							if (output.EndsWith("|end|"))
							{
								output = output.Substring(0, output.Length - "|end|".Length);
							}

							objOutput = output.TrimEnd(";".ToCharArray());

							this.tableController.Add(new TObject(recordCount.ToString(), objOutput, "", "", "", "", "", "", "", ""));
							recordCount += 1;
						}

						// The status label is refreshed every 10 records below 1000 and every 25
						// after that.
						if (recordCount < 1000)
						{
							if (recordCount % 10 == 0)
							{
								objOutput = "Processing Record " + recordCount.ToString();
								lbStatus.StringValue = objOutput;
								gen_Helper.DoEvents();
							}
						}
						else
						{
							if (recordCount % 25 == 0)
							{
								objOutput = "Processing Record " + recordCount.ToString();
								lbStatus.StringValue = objOutput;
								gen_Helper.DoEvents();
							}
						}

						output = "";
						recOutput = false;

						processed = false;
					}
					else
					{
						// Characters 1 to 3 of a mnemonic line are the tag; an LDR or 000 tag
						// marks where a record starts.
						if (data.Substring(1, 3).ToLower() == "ldr" ||
							data.Substring(1, 3).ToLower() == "000")
						{
							//Need to calculate beginning and end of record...
							offsets.sOffset = tr.BaseStream.Position - data.Length;
							recOutput = true;
						}

						// The three-character tag pattern, which may hold dots from the wildcard
						// step, is tested against this line's tag.
						if (Regex.IsMatch(data.Substring(1, 3), displayField.Substring(0, 3)))
						{
							int strIncrement = 1;
							// For the configured title field, the digit at position 7 (the second
							// indicator) counts nonfiling characters to skip. For example, "=245
							// 14$aThe title" gives an increment of 5, so "aThe title" becomes
							// "title".
							if (displayField == displaySetting && gen_Helper.IsNumeric(data.Substring(7, 1), ""))
							{
								strIncrement += Convert.ToInt32(data.Substring(7, 1));
							}

							// A five-character field such as "245$a" takes the first subfield with
							// that code on the line, then stops. A field without a subfield code
							// takes the line from position 6 on, which covers the indicators and
							// all subfields.
							if (displayField.Length == 5)
							{
								subs = data.Split("$".ToCharArray());
								for (int j = 1; j < subs.Length; j++)
								{
									if (subs[j].Substring(0,1) == displayField.Substring(4, 1))
									{
										if (subs[j].Length > strIncrement)
										{
											output = output + subs[j].Substring(strIncrement) + "|end|";
										}
										else
										{
											// When the subfield is no longer than the skip count,
											// only its code letter is dropped.
											output = output + subs[j].Substring(1) + "|end|";
										}
										processed = true;

										break;
									}

								}
							}
							else
							{
								processed = true;
								if (gen_Helper.IsNumeric(data.Substring(1, 3), ""))
								{
										if (Convert.ToInt32(data.Substring(1, 3)) < 10)
										{
											output = output + data.Substring(6) + "|end|";
										}
										else
										{
											output = output + data.Substring(6) + "|end|";
										}
								}
								else
								{
									output = output + data.Substring(6) + "|end|";
								}
							    
							}
						}
					}
				}


				tr.Close();
				fs.Close();

				lbStatus.StringValue = "";
				gen_Helper.DoEvents();
				// Searching is enabled only after a successful import.
				txtSearch.Enabled = true;
		}

		private void CmdOpen_Activated(object sender, EventArgs e)
		{
			helpers gen_Helper = new helpers();
			txtSource.StringValue = gen_Helper.OpenDialog(this.Window, "Open File", "", new string[] { "mrc", "mrk", "txt" }, true);
		}

		private void CmdClose_Activated(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Returns the row step for random export. The record count cancels out, so the result is
		/// 100 divided by the percentage and truncated. For example, 30 percent gives 3.33, so
		/// every third row is picked, about 33 percent.
		/// </summary>
		private int Calculate_Percent(int lng_records, int lng_percent)
		{
			double percent = 0;
			double selectedCount = 0;
			try
			{
				percent = System.Convert.ToDouble(lng_percent) / 100;
				selectedCount = lng_records * percent;
				return (int)(lng_records / selectedCount);
			}
			catch
			{
				return 0;
			}
		}

        /// <summary>
        /// Gives the controller's window as its frmSelectRecords type.
        /// </summary>
        public frmSelectRecords Window
        {
            get { return (frmSelectRecords)base.Window; }
        }
	}
}

/*
 * Runs a search window that queries either a Z39.50 server, through the Zoom.Net connection
 * classes, or an SRU service, through sru.sru, using one database configuration loaded from an XML
 * list. AwakeFromNib loads the current database into _DB and wires the controls.
 * CmdSearch_Activated then calls SingleSearch or SRUSingleSearch depending on _DB.Type. Both fill
 * the shared _record array and the results table, so table row i and _record[i] describe the same
 * record. The view, download and holdings handlers read the selected rows back from _record or the
 * SRU record set and send them to an attached MARC editor window, a results window or a file,
 * using the mengine60 engine to convert between mnemonic MARC, MARC and MARCXML.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using AppKit;
using Foundation;
using ObjCRuntime;

using _Zoom = Zoom.Net;
namespace Mac_MarcEdit
{
	public partial class frmZ3950Controller : AppKit.NSWindowController
	{
	    /// <summary>
	    /// Reads the ILS host, password and SSL setting from the settings XML under keys starting
	    /// with "ils_", builds an alma_api.Bib_Actions for that host and authorizes it with the
	    /// stored password. When Authorize fails it shows the object's error message and returns
	    /// null, so callers must test for null before use.
	    /// </summary>
	    private alma_api.Bib_Actions ConfigureAlmaObject(string ils_prefix)
	    {
	        helpers objHelpers = new helpers();
            string host = "";
	        string username = "";
	        string password = "";
	        string ignoressl = "-1";
	        ils_prefix = "ils_";
	        cxmlini.GetSettings(objHelpers.XMLPath(),"settings", ils_prefix + "hostname", "", ref host);
	        cxmlini.GetSettings(objHelpers.XMLPath(),"settings", ils_prefix + "username", "", ref username);
	        cxmlini.GetSettings(objHelpers.XMLPath(),"settings", ils_prefix + "password", "", ref password);
	        cxmlini.GetSettings(objHelpers.XMLPath(),"settings", ils_prefix + "ignore_ssl", "-1", ref ignoressl);
	    
	        alma_api.Bib_Actions almaObj = new alma_api.Bib_Actions();
	        almaObj.Host = host;
	        // The setting defaults to "-1"; only the exact text "1" turns Ignore_SSL_Errors on,
	        // and any other stored value leaves it off.
	        if (ignoressl == "1")
	        {
	            almaObj.Ignore_SSL_Errors = true;
	        }
	        else
	        {
	            almaObj.Ignore_SSL_Errors = false;
	        }
	    
	        if (!almaObj.Authorize(almaObj.Host, password))
	        {
	            objHelpers.MessageBox(this,"Unable to authorize via provided username/password info.\nError Message: " + almaObj.Error_Message);
	            return null;
	        }

	        return almaObj;
	    }
	
		/// <summary>
		/// The IntPtr and NSCoder constructors let the Objective-C runtime create the controller
		/// from an existing native object or an archive; the parameterless one below loads the nib
		/// named "frmZ3950".
		/// </summary>
		public frmZ3950Controller(IntPtr handle) : base(handle)
		{
		}

		[Export ("initWithCoder:")]
		public frmZ3950Controller(NSCoder coder) : base(coder)
		{
		}

		public frmZ3950Controller() : base("frmZ3950")
		{
		}

		/// <summary>
		/// Runs once the nib's outlets are connected. It loads the stored default database first,
		/// so _DB and the database label are set before any search handler can run. It then creates
		/// the table controller over tableResults, wires the button and menu handlers, fills both
		/// combo boxes, and sets the defaults of 25 records and title tag 245.
		/// </summary>
		public override void AwakeFromNib()
		{
		    base.AwakeFromNib();
		    LoadDefault("current_id");
            tableController = new TableController(this.tableResults);
		    cmdBatchSave.Activated += CmdBatchSave_Activated;
		    cmdOpenBatchFile.Activated += CmdOpenBatchFile_Activated;
		    cmdDownloadRecords.Activated += CmdDownloadRecords_Activated;
		    cmdSearch.Activated += CmdSearch_Activated;
		    cmdViewRecords.Activated += CmdViewRecords_Activated;
		    ckUnicode.Activated += CkUnicode_Activated;
		    cmdClose.Activated += CmdClose_Activated;
            ckBatchSearch.Activated += CkBatchSearch_Activated;
		    this.cmdDownloadHoldings.Activated += CmdDownloadHoldings_Activated;
		    this.mnuSettingsEditCurrentDatabase.Activated += MnuSettingsEditCurrentDatabase_Activated;
		    this.mnuSettingsModifyDatabase.Activated += MnuSettingsModifyDatabase_Activated;
		    this.mnuSettingsSelectDatabase.Activated += MnuSettingsSelectDatabase_Activated;
		    // The items and values the nib held.
		    foreach (string sItem in new string[] { "Title", "Author", "Subject", "ISBN", "ISSN", "Record Number", "Keyword", "Raw (Adv.)" })
		        list_query_type.Add(NSObject.FromObject(sItem));
		    // SingleSearch maps "MARC8" and "UTF8" to fixed markers and reads the leading code
		    // page from the third entry, so any entry added here should be a bare number or a
		    // number followed by " (" and a label.
		    foreach (string sItem in new string[] { "MARC8", "UTF8", "28591 (Latin 1)" })
		        list_CharacterSet.Add(NSObject.FromObject(sItem));
		    // Title becomes the starting query type; SingleSearch uses the selected index, not the
		    // text, to pick a position in the database's structure string.
		    list_query_type.SelectItem(0);
		    txtRecordLimit.StringValue = "25";
		    txtTitleField.StringValue = "245";
		    helpers h = new helpers();
		    h.SizeLabels(this.Window);
		    
		}

	    /// <summary>
	    /// When checked, the batch-file button is shown for every database. The output path, batch
	    /// log and text view replace the results table only when isILS is false, because ILS batch
	    /// searches keep adding rows to the table instead. Unchecking restores table mode in both
	    /// cases.
	    /// </summary>
	    void CkBatchSearch_Activated(object sender, EventArgs e)
	    {
	        if (this.ckBatchSearch.State == NSCellStateValue.On)
	        {
	            cmdOpenBatchFile.Hidden = false;
	            if (isILS == false)
	            {
	                cmdBatchSave.Hidden = false;
	                txtBatchSearchPath.Hidden = false;
	                txtBatchResults.Hidden = false;
	                tableResults.Hidden = true;
	                txtView.Hidden = false;
	                tableView.Hidden = true;
	                
	            }
	        }
	        else
	        {
	            cmdOpenBatchFile.Hidden = true;
	            cmdBatchSave.Hidden = true;
	            txtBatchSearchPath.Hidden = true;
	            txtBatchResults.Hidden = true;
	            tableResults.Hidden = false;
	            tableView.Hidden = false;
	            txtView.Hidden = true;
	        }
	    }

	    /// <summary>
	    /// The chosen .txt path goes into txtQuery, which CmdSearch_Activated opens as a list of
	    /// queries, one per line, while batch search is on.
	    /// </summary>
	    void CmdOpenBatchFile_Activated(object sender, EventArgs e)
	    {
	        helpers h = new helpers();
	        string FilePath = h.OpenDialog(this.Window, "Open File", "", new string[]{"txt"}, true);
	        this.txtQuery.StringValue = FilePath;
	         
	    }

	    void CmdClose_Activated(object sender, EventArgs e)
	    {
	        this.Close();
	    }

	    /// <summary>
	    /// Opens the database list with its editing buttons hidden and passes this controller as
	    /// pHost; the modify handler below opens the same list with buttons shown and without
	    /// setting pHost.
	    /// </summary>
	    void MnuSettingsSelectDatabase_Activated(object sender, EventArgs e)
	    {
	        helpers h = new helpers();
	        frmZ3950ManageDatabasesController m = new frmZ3950ManageDatabasesController()
	        {
	            pPath = h.ConfigPath() + DATABASE_LIST, pHost = this, HideButtons = true
	        };
            m.Window.Center();
            m.ShowWindow(this);
	        
	    }

	    void MnuSettingsModifyDatabase_Activated(object sender, EventArgs e)
	    {
	        helpers h = new helpers();
	        frmZ3950ManageDatabasesController m = new frmZ3950ManageDatabasesController()
	        {
	            pPath = h.ConfigPath() + DATABASE_LIST, HideButtons = false
	        };
            m.Window.Center();
            m.ShowWindow(this);
	    }

	    /// <summary>
	    /// Opens the property editor that matches _DB.Type. An exact "sru" opens the SRU dialog and
	    /// hides the batch checkbox, since CmdSearch_Activated ignores batch mode for SRU
	    /// databases. Any other type opens the Z39.50 dialog, which needs _DB.id to convert to an
	    /// integer, or Convert.ToInt32 throws.
	    /// </summary>
	    void MnuSettingsEditCurrentDatabase_Activated(object sender, EventArgs e)
	    {
	        helpers h = new helpers();
	        if (this._DB.Type == "sru")
	        {
	            var SRUProperties = new frmSRUPropertiesController();
	            SRUProperties.Window.Center();
	            SRUProperties.pHostController = this;
                SRUProperties.ShowWindow(this);
	            SRUProperties.LoadRecord(this._DB.id);
                this.ckBatchSearch.Hidden = true;
	        }
	        else
	        {
	            frmZ3950DatabasePropertiesController m = new frmZ3950DatabasePropertiesController();
	            m.Window.Center();
	            m.pHostController = this;
	            m.ShowWindow(this);
	            m.LoadDatabaseProperites(h.ConfigPath() + DATABASE_LIST, Convert.ToInt32(this._DB.id));
	            this.ckBatchSearch.Hidden = false;
	        }
	    }

	    /// <summary>
	    /// The server character set list and its label are visible only while Unicode is checked,
	    /// since SingleSearch uses the selected code page only on its Unicode branches for MARC
	    /// records.
	    /// </summary>
	    void CkUnicode_Activated(object sender, EventArgs e)
	    {
	        
	        bool hidden = false;
	        if (ckUnicode.State == NSCellStateValue.Off)
	        {
	            hidden = true;
	        }

            this.lbServerChar.Hidden = hidden;
	        this.list_CharacterSet.Hidden = hidden;
	    }
	    
	    /// <summary>
	    /// For each selected row of an SRU database, converts the stored MARCXML record to text
	    /// with ProcessSRUText. When IsAlma is set, it then looks up that record's holdings through
	    /// the ILS API and appends them to the attached editor. The question about creating
	    /// holdings is asked at most once per click and the answer is reused for later rows.
	    /// </summary>
	    void CmdDownloadHoldings_Activated(object sender, EventArgs e)
	    {
	        helpers h = new helpers();
	        bool? createNewHolding = null;
	        string data = "";
	        string worknumber = "";
            mengine60.mengine60 m60 = h.CreateMARCEngine();
	        if (tableResults.SelectedRowCount > 0)
	        {
	            for (int i = 0; i < tableController.GetRowCount(tableResults); i++)
	            {
                    if (tableResults.IsRowSelected(i))
                    {
                        if (this._DB.Type.ToLower() == "z39.50")
                        {
                            int err = 0;
                            string record = _record[i];
                            string mrc = m60.MarcBreak(record, 1, out err);
                            if (string.IsNullOrEmpty(mrc) == true || m60.RecognizeUTF8(mrc.ToCharArray()) != 1)
                            {
                                break;
                            }
                            
                            mrc = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.GetEncoding(1252).GetBytes(mrc));
                            data = mrc;
                            return;
                        }
                        else
                        {
                            // SRU rows take the record XML from objSRU.RecordSet at the same index
                            // as the table row.
                            data = ProcessSRUText((string) this.objSRU.RecordSet[i]);
                        }

                        if (this.IsAlma == true && string.IsNullOrEmpty(data) == false)
                        {
                            // createNewHolding is a nullable bool, so null means "not asked yet";
                            // after the first answer every later selected row reuses it.
                            if (createNewHolding == null)
                            {
                                createNewHolding = h.MessageBox(this, "Do you want to create new holdings records if one isn't present?",
                                    "Download Holdings Data",true,true);
                            }
                            
                            // A new API object is configured and authorized for every selected
                            // row; a null result shows a message and ends the whole handler.
                            alma_api.Bib_Actions obj = ConfigureAlmaObject(ils_profile);
                            if (obj == null)
                            {
                                h.MessageBox(this,"unable to configure object");
                                return;
                            }
                    
                            // The value returned by Extract001Mnemonic is the key for both the
                            // holdings ID lookup and any new holdings template.
                            worknumber = obj.Extract001Mnemonic(data);
                            string IDList = obj.GetHoldingsListFromBib(worknumber);
                            // Holdings are fetched when the bib already lists holdings IDs or the
                            // user agreed to create them; with no IDs and a No answer, the row
                            // adds nothing.
                            if (IDList.Trim().Length > 0 || createNewHolding == true)
                            {
                                string Holdings = obj.GetHoldingsRecords(IDList, worknumber);
                                if (Holdings.Trim().Length > 0)
                                {
                                    int intError = 0;
                                    string xslt = "";
                                    // The XSLT path comes from the "xslt"/"marcxml" setting and
                                    // falls back to MARC21slim2Mnemonic.xsl in the helpers' XSLT
                                    // folder; the engine applies it to the holdings MARCXML and
                                    // the result is appended to the editor.
                                    cxmlini.GetSettings(h.XMLPath(),"xslt", "marcxml", h.XSLTPath() + "MARC21slim2Mnemonic.xsl", ref xslt);
                                    string mnemonicMarc = m60.ReadMARCXMLStreamtoMnemonic(Holdings, xslt, false, out intError, 4);
                                    this.MarcEditor_Window.EditForm.Value += mnemonicMarc + Environment.NewLine;
                        
                                }
                                else
                                {
                                    // An empty holdings response with createNewHolding true
                                    // appends a new holdings template built from the bib number
                                    // instead.
                                    if (createNewHolding == true)
                                    {
                                        this.MarcEditor_Window.EditForm.Value += obj.CreateNewHoldingsRecordTemplate(worknumber) + Environment.NewLine;    
                                    }
                                
                                }
                            }
                        }
                    }      
	            }    
	        }
	        
	    }
	    
	    /// <summary>
	    /// For a Z39.50 database, only the first selected row is shown: its raw record is broken
	    /// into mnemonic text, re-read as UTF-8 when the engine recognises UTF-8, and opened in one
	    /// results window before the method returns. For SRU, every selected row opens its own
	    /// results window with the record XML at that index.
	    /// </summary>
	    void CmdViewRecords_Activated(object sender, EventArgs e)
	    {
	        
	        helpers h = new helpers();
	        if (this.tableResults.SelectedRowCount > 0)
	        {
	            for (int i = 0; i < tableController.GetRowCount(tableResults); i++)
	            {
                    if (tableResults.IsRowSelected(i))
                    {
                        if (this._DB.Type.ToLower() == "z39.50")
                        {
	                        mengine60.mengine60 objMarc = new mengine60.mengine60();
	                        int intError = 0;
	                        string record = this._record[i];
	                        string mrc = objMarc.MarcBreak(record, 1, out intError);
	                        if (string.IsNullOrEmpty(mrc) == true)
	                        {
	                            break;
	                        }
	                        
	                        // The stored text holds one char per byte (decoded with code page
	                        // 1252), so encoding it back to 1252 and decoding the bytes as UTF-8
	                        // joins multi-byte sequences; for example, the two chars "Ã©" (bytes
	                        // C3 A9) become one "é".
	                        if (objMarc.RecognizeUTF8(mrc.ToCharArray()) == 1)
	                        {
	                            mrc = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.GetEncoding(1252).GetBytes(mrc));
	                        }
                            
                            var results = new frmResultsController();
                            results.Window.Center();
                            results.ShowWindow(this);
	                        results.LoadResultsScreen(mrc, frmResultsController.LOAD_TYPE.message_type);
                            return;
                            
	                    }
	    
	                    string xml = (string) this.objSRU.RecordSet[i];
                        var inner_results = new frmResultsController();
                        inner_results.Window.Center();
                        inner_results.ShowWindow(this);
                        inner_results.LoadResultsScreen(xml, frmResultsController.LOAD_TYPE.message_type);
                    }
                }
            }
        }
	    
	    /// <summary>
	    /// With an editor window attached, selected records are appended to its text and this
	    /// window closes: Z39.50 records as mnemonic MARC, SRU records through ProcessSRUText.
	    /// Without an editor, selected records go to a file chosen once and then kept in
	    /// master_output_path. Raw Z39.50 records are written as they are; SRU records go through
	    /// WriteXMLRecord, in the wrapper chosen by _DB.Syntax, or converted to MARC when the path
	    /// ends in ".mrc".
	    /// </summary>
	    void CmdDownloadRecords_Activated(object sender, EventArgs e)
	    {
	        helpers h = new helpers();
	        if (this.MarcEditor_Window != null)
	        {
	            // With an editor attached but no row selected, nothing is added and the window
	            // stays open.
	            if (tableResults.SelectedRowCount > 0)
	            {
	                for (int i = 0; i < tableController.GetRowCount(tableResults); i++)
	                {
                        if (tableResults.IsRowSelected(i))
                        {
                            if (this._DB.Type.ToLower() == "z39.50")
                            {
	                            mengine60.mengine60 objMarc = new mengine60.mengine60();
	                            int intError = 0;
	                            string record = this._record[i];
	                            string mrc = objMarc.MarcBreak(record, 1, out intError);
	                            if (string.IsNullOrEmpty(mrc) == false)
	                            {
	                                if (objMarc.RecognizeUTF8(mrc.ToCharArray()) == 1)
	                                {
	                                    mrc = Encoding.UTF8.GetString(Encoding.GetEncoding(1252).GetBytes(mrc));
	                                }
	                                this.MarcEditor_Window.EditForm.Value += mrc; 
	                            }
	
	                            
	                        }
	                        else
	                        {
	                            string recordData = ProcessSRUText(this._record[i]);
	                            this.MarcEditor_Window.EditForm.Value += recordData + Environment.NewLine;
	                        }
                        }
	                    
	                }
	                // The window closes only after every selected row was added, so the editor
	                // receives them all in table order.
	                this.Close();
	                return;
	            }
	        }
	        else
	        {
	            if (this._DB.Type.ToLower() == "z39.50")
	            {
	                // master_output_path lives as long as this controller, so the save dialog
	                // appears only at the first download. Later downloads go to the same file and
	                // ask again about appending whenever it exists.
	                if (string.IsNullOrEmpty(this.master_output_path))
	                {
	                    this.master_output_path = h.SaveDialog(this.Window, "Save Downloaded Records to:", Environment.GetFolderPath(Environment.SpecialFolder.Personal), new string[] {"mrc"});
	                }
	
	                if (string.IsNullOrEmpty(this.master_output_path) == false)
	                {
	                    bool bAppend = false;
	                    if (File.Exists(master_output_path))
	                    {
	                        bAppend = h.MessageBox(this,
	                            master_output_path +
	                            " exists...do you want to append to the existing file (selecting No will overwrite the file)",
	                            "Existing File Warning", true,true);
	                    }
	
	                    // The Yes answer to the append question becomes StreamWriter's append
	                    // flag. Records are written with code page 1252, the same one used to turn
	                    // server bytes into the strings held in _record.
	                    StreamWriter sw = new StreamWriter(this.master_output_path, bAppend,System.Text.Encoding.GetEncoding(1252));
	                        for (int i = 0; i < tableController.GetRowCount(tableResults); i++)
	                        {
	                            if (tableResults.IsRowSelected(i))
	                            {
	                                sw.Write(_record[i]);  
	                            }
                            
	                        }
	
	                    sw.Close();
	                    h.MessageBox(this,"Records downloaded to" + master_output_path, "Records Downloaded", false, false);
	                }
	            }
	            else
	            {
	                XMLTYPES xType = frmZ3950Controller.XMLTYPES.none;
	                string[] filters;
                    bool bWriteAsMARC = false;
	                // Syntax picks both the XML wrapper and the save-dialog filter. Only "marcxml"
	                // offers ".mrc", which WriteXMLRecord treats as a request to convert to MARC;
	                // unknown syntaxes get XMLTYPES.none and are written with no wrapper.
	                switch (this._DB.Syntax.ToLower())
	                {
	                    case "dc":
	                        xType = frmZ3950Controller.XMLTYPES.dc;
	                        filters = new string[] {"xml"};
	                        break;
	                    case "marcxml":
	                        xType = XMLTYPES.marc21xml;
	                        filters = new string[] {"xml", "mrc"};
	                        break;
	                    case "mods":
	                    case "mods3":
	                        xType = XMLTYPES.mods3;
	                        filters = new string[] {"xml"};
	                        break;
	                    default:
	                        xType = XMLTYPES.none;
	                        filters = new string[]{"xml"};
	                        break;
	                }

	                if (string.IsNullOrEmpty(master_output_path))
	                {
	                    master_output_path = h.SaveDialog(this.Window, "Save Downloaded Records to:", Environment.GetFolderPath(Environment.SpecialFolder.Personal), filters);    
	                }

	                if (string.IsNullOrEmpty(this.master_output_path) == false)
	                {
                        if (this.master_output_path.ToLower().EndsWith(".mrc") == true)
	                    {
	                        bWriteAsMARC = true;
	                    }
	
	                    // Overwrite is the inverse of the append answer and applies only to the
	                    // first record written; it is cleared after that record, so later rows go
	                    // into the file just written. For example, three selected rows and the
	                    // answer No give one fresh file holding all three, while Yes adds all
	                    // three before the existing closing tag.
	                    bool Overwrite  = false;
                        if (File.Exists(master_output_path))
	                    {
	                        Overwrite = !h.MessageBox(this, this.master_output_path +
	                                                       " exists...do you want to append to the existing file (selecting No will overwrite the file)",
	                            "Existing File Warning", true,true);
	                    }
	                    for (int i = 0; i < tableController.GetRowCount(tableResults); i++)
	                    {
	                        if (tableResults.IsRowSelected(i))
	                        {
	                            WriteXMLRecord(this.master_output_path, xType, _record[i], Overwrite, bWriteAsMARC );
	                            Overwrite = false;
	                        }
	                    }
	
	                    h.MessageBox(this,"Records downloaded to" + master_output_path, "Records Downloaded", false,false);
	                }
	            }
	        }
	    }

	    /// <summary>
	    /// Each search clears the table and _record, then branches on _DB.Type. For Z39.50, an
	    /// unchecked batch box runs one SingleSearch from position 0, and a checked one reads the
	    /// query file named in txtQuery. SRU databases ignore the batch box and run SRUSingleSearch
	    /// from position 1, the first position in SRU numbering.
	    /// </summary>
	    void CmdSearch_Activated(object sender, EventArgs e)
	    {
	        tableController.ClearItems();
	        _record = null;
	        if (this._DB.Type.ToLower() == "z39.50")
	        {
	            if (ckUnicode.State == NSCellStateValue.On)
	            {
	                this.pResultsEncoding = System.Text.Encoding.UTF8;
	            }
	            else
	            {
	                this.pResultsEncoding = System.Text.Encoding.GetEncoding(1252);
	            }
	
	            if (this.ckBatchSearch.State == NSCellStateValue.Off)
	            {
                    this.SingleSearch(0, this.txtQuery.StringValue, false);
                    // _record stays null when SingleSearch returns before allocating it (no
                    // database, bad attribute or a Zoom error), which ends the handler with the
                    // download buttons unchanged.
                    if (this._record == null)
                    {
                        return;
                    }

                    if (this._record.Length != 0)
	                {
	                    this.cmdDownloadRecords.Enabled = true;
                        this.cmdDownloadRecords.Hidden = false;
	                    this.cmdViewRecords.Enabled = true;
                        this.cmdViewRecords.Hidden = false;
	                    if (this.IsAlma == true)
	                    {
	                        this.cmdDownloadHoldings.Enabled = true;
                            this.cmdDownloadHoldings.Hidden = false;
	                    }
	                }

	            }
	            else
	            {
	                // Only non-ILS batch searches open an output file, and they open it for
	                // overwrite at txtBatchSearchPath; for ILS searches sw stays null and is
	                // closed only if it was opened.
	                StreamWriter sw = null;
	                if (this.isILS == false)
	                {
	                    sw = new StreamWriter(this.txtBatchSearchPath.StringValue,false,System.Text.Encoding.GetEncoding(1252));
	                }
	                StreamReader sr = new StreamReader(this.txtQuery.StringValue,System.Text.Encoding.UTF8);
	                string sLine = "";
	                while (sr.Peek() > -1)
	                {
	                    sLine = sr.ReadLine();
	                    if (string.IsNullOrEmpty(sLine) == false)
	                    {
                            // ILS lines run SingleSearch in batch mode, which keeps the table and
                            // grows _record, so results from every line collect in one table for
                            // later download. Other lines clear the table, search in single mode,
                            // log the hit count to txtBatchResults and write that line's records
                            // to the file. Unfilled slots of _record are null, and StreamWriter
                            // writes nothing for null.
                            if (this.isILS == true)
                            {
	                            SingleSearch(0, sLine, true);
                            }
                            else
                            {
                                tableController.ClearItems();
                                SingleSearch(0, sLine, false);
                                if (_record != null && _record.Length != 0)
                                {
                                    this.txtBatchResults.Value += "Query: " + sLine + Environment.NewLine 
                                                                        + "Results: " + _record.Length + " records returned." + Environment.NewLine 
                                                                        + "***********************************************" + Environment.NewLine;
                                                            
	                                for (int recCount = 0;recCount < this._record.Length; recCount++)
	                                {
	                                   sw.Write(this._record[recCount]);
	                                }
                                }

                            }
	                    }
	
	                }

	                if (sw != null)
	                {
	                    sw.Close();
	                }
                
	                sr.Close();
                    // For ILS batch searches the download and view buttons are enabled once at the
                    // end, provided any line added records.
                    if (this.isILS == true && _record != null && _record.Length != 0)
                    {
                        this.cmdDownloadRecords.Enabled = true;
                        this.cmdDownloadRecords.Hidden = false;
                        this.cmdViewRecords.Enabled = true;
                        this.cmdViewRecords.Hidden = false;
                        if (this.IsAlma == true)
                        {
                            this.cmdDownloadHoldings.Enabled = true;
                            this.cmdDownloadHoldings.Hidden = false;
                        }
                    }
	            }
	        }
	        else
	        {
	            int start = 1;
	            try
	            {
	                start = 1;
	            }
	            catch
	            {
	                start = 1;
	            }

                this.SRUSingleSearch(start);
	            // With no rows, the download and view buttons are hidden again, since ClearItems
	            // removed the rows of any earlier search.
	            if (tableController.GetRowCount() > 0)
	            {
	                cmdDownloadRecords.Enabled = true;
                    cmdDownloadRecords.Hidden = false;
                    cmdViewRecords.Hidden = false;
                    cmdViewRecords.Enabled = true;
                    if (IsAlma == true)
                    {
                        this.cmdDownloadHoldings.Enabled = true;
                        this.cmdDownloadHoldings.Hidden = false;
                    }
	            }
	            else
	            {
                    this.cmdDownloadRecords.Hidden = true;
                    this.cmdViewRecords.Hidden = true;
	            }
	        }
	    }

	    /// <summary>
	    /// The chosen path becomes the file that a non-ILS batch search opens without append, so an
	    /// existing file there is replaced at the next batch run.
	    /// </summary>
	    void CmdBatchSave_Activated(object sender, EventArgs e)
	    {
	        helpers h = new helpers();
	        string Outputfile = h.SaveDialog(this.Window, "Save File",  "", new string[]{"mrc"});
	        this.txtBatchSearchPath.StringValue = Outputfile;
	    }
	    #region Database Code
		/// <summary>
		/// File name, joined to the helpers' config folder, of the XML list holding the "config"
		/// node with the current id and one "service" element per database.
		/// </summary>
		private const string DATABASE_LIST = "mebatch_db.xml";
		private bool _stop = false;
		private bool _paused = false;
		/// <summary>
		/// Settings of one configured database, all read as strings from its service element except
		/// the four yes/no flags. As a struct it is copied on assignment, so each entry added to
		/// _DBArray is a separate snapshot of _DB at the time it was added.
		/// </summary>
		internal struct Current_DB
		{
			public string id;
			public string Name;
			public string Host;
			public string Port;
			public string Database;
			public string Syntax;
			public string Username;
			public string Password;
			public string Type;
			public bool Persistant;
			public bool Threaded;
			public bool Pause;
			public bool Show;
			public string Structure;
			public string ElementSet;
			public string Search_Structure;
			public string Timeout;
			public string AddParams;
		}
		/// <summary>
		/// The active database. After LoadDefault it holds the last id in the list, and the search
		/// and download handlers read its Type, Syntax, Host and Structure.
		/// </summary>
		private Current_DB _DB;
		/// <summary>
		/// Results of the last search, with index i matching row i of the results table. For Z39.50
		/// each string holds one char per server byte; for SRU each holds the record XML. Null
		/// until a search allocates it.
		/// </summary>
		private string[] _record;
		private ArrayList _DBArray = new ArrayList();
		private ArrayList _recordlist = new ArrayList();
		private bool _select_db = false;
		/// <summary>
		/// When true, the Zoom error handlers in SingleSearch show no message and leave the status
		/// label unchanged.
		/// </summary>
		private bool gsuppress = false;
		/// <summary>
		/// Start position for a following page, set by SingleSearch to start plus the record limit.
		/// </summary>
		private int _jumpto = 1;
		
		#region DB Code
		/// <summary>
		/// Loads database settings into _DB and _DBArray. With sNode set, it reads that node of the
		/// "config" element (default "0") to get the id string; otherwise it uses cid. The string
		/// may list several ids separated by ";": for example, "3;7" loads service 3 and then 7,
		/// leaving _DB on 7 and the label showing both names joined by ";". Type defaults to
		/// "z39.50" and search_syntax to "dublin core".
		/// </summary>
		internal void LoadDefault(string sNode,string cid = "")
		{
			helpers objHelp = new helpers();
			this.lbSelectedDatabase.StringValue = "";
			string sDefault = "";
		    	string sId = "";

            if (string.IsNullOrEmpty(sNode) == false)
            {
                cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST, "config", sNode, "0", ref sDefault);
                sId = sDefault;
            }
            else
            {
                sId = cid;
            }

			string[] dbs;
			
			// Emptying the list first means repeated calls replace the loaded databases instead of
			// adding to them.
			this._DBArray.Clear();

			// An id string without ";" becomes a one-element array, so the loop below handles
			// single and multiple ids the same way.
			if (sId.IndexOf(";") > -1)
			{
				dbs = sId.Split(";".ToCharArray());
			}
			else
			{
				dbs = new string[1];
				dbs[0] = sId;	
			}
			
			for (int a = 0; a < dbs.Length;a++)
			{
				sId = dbs[a];
				this._DB.id = sId;
				
				cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST,"service[@id='" + sId + "']","name","",ref this._DB.Name);
				cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST,"service[@id='" + sId + "']","host","",ref this._DB.Host);
				cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST,"service[@id='" + sId + "']","port","",ref this._DB.Port);
				cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST,"service[@id='" + sId + "']","database","",ref this._DB.Database);
				cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST,"service[@id='" + sId + "']","syntax","",ref this._DB.Syntax);
				cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST,"service[@id='" + sId + "']","username","",ref this._DB.Username);
				cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST,"service[@id='" + sId + "']","password","",ref this._DB.Password);
				// persistant is read into sDefault and tested only after the other string
				// settings; sDefault is reused the same way for show, threaded and search_pause,
				// each compared case-insensitively with "yes".
				cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST,"service[@id='" + sId + "']","persistant","",ref sDefault);
				cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST,"service[@id='" + sId + "']","type","z39.50",ref this._DB.Type);
                cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST,"service[@id='" + sId + "']","search_syntax","dublin core",ref this._DB.Search_Structure);
				cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST,"service[@id='" + sId + "']","timeout","",ref this._DB.Timeout);
				cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST,"service[@id='" + sId + "']","addedparams","",ref this._DB.AddParams);
		
				
				if (sDefault.ToLower() == "yes"){this._DB.Persistant = true;}
				else{this._DB.Persistant = false;}
		
				cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST,"service[@id='" + sId + "']","show","",ref sDefault);
		
				if (sDefault.ToLower() == "yes"){this._DB.Show = true;}
				else{this._DB.Show = false;}
		
				cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST,"service[@id='" + sId + "']","threaded","",ref sDefault);
		
				if (sDefault.ToLower() == "yes"){this._DB.Threaded = true;}
				else {this._DB.Threaded = false;}
		
				cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST,"service[@id='" + sId + "']","search_pause","",ref sDefault);
		
				if (sDefault.ToLower() == "yes"){this._DB.Pause = true;}
				else{this._DB.Pause = false;}
		
				cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST,"service[@id='" + sId + "']","structure","",ref this._DB.Structure);
				cxmlini.BatchGetSettings(objHelp.ConfigPath() + DATABASE_LIST,"service[@id='" + sId + "']","elementset","",ref this._DB.ElementSet);
				
				this.lbSelectedDatabase.StringValue += _DB.Name + ";";
				
				if (_DB.Type == null)
				{
					_DB.Type = "z39.50";	
				}
				this._DBArray.Add(_DB);
				
				// At most 251 ids are loaded: after index 250 the method returns at once, which
				// also skips trimming the trailing ";" from the label.
				if (a >= 250)
				{
					return;	
				}
			}
			// Removes the ";" added after the last name, so "A;B;" shows as "A;B".
			this.lbSelectedDatabase.StringValue = this.lbSelectedDatabase.StringValue.TrimEnd(new char[] {';',' '});
			
		}


		#region ZOOM handling code
		/// <summary>
		/// Running total of hits reported by the server across non-batch searches that start at
		/// position 0.
		/// </summary>
		private int pfound = 0;
		private bool pbappend = false;
		private frmMarcEditorController pCaller;
		/// <summary>
		/// Editor window that the download and holdings handlers append to; when it is null,
		/// downloads go to a file instead.
		/// </summary>
		public frmMarcEditorController MarcEditor_Window
		{
			get
			{
				return pCaller;
			}
			set
			{
				pCaller = value;
			}
		}

	
		/// <summary>
		/// Runs one Z39.50 search and fills _record and the table. It builds a Bib-1 prefix query
		/// from the selected type and query_string, opens a Zoom connection configured from _DB,
		/// and reads records from position start up to the record limit. Each record's bytes become
		/// a string, a title is taken from the MARC tag in txtTitleField or from an XML title
		/// element, and a row is added. With b_batch true, _record is extended instead of replaced,
		/// so several queries share one table.
		/// </summary>
		private void SingleSearch(int start,string query_string, bool b_batch = false)
		{
		    helpers objHelp = new helpers();
			string sMARC = System.String.Empty;
			string sCharacterSet = this.list_CharacterSet.StringValue;
			// Entries other than "marc8" and "utf8" are either a bare code page number or a label
			// like "28591 (Latin 1)". For the label form, the text before " (" is kept; a name
			// with no "(" is left as entered.
			if (sCharacterSet != "" && sCharacterSet.ToLower() != "marc8" && sCharacterSet.ToLower() != "utf8")
			{
				if (objHelp.IsNumeric(sCharacterSet,"") == false && sCharacterSet.IndexOf("(") > 0)
				{
					// For "28591 (Latin 1)", IndexOf("(") is 6, so Substring(0, 5) yields "28591".
					sCharacterSet = sCharacterSet.Substring(0,sCharacterSet.IndexOf("(") - 1).Trim();
				}
			}
			else if (sCharacterSet.ToLower() == "marc8")
			{
				// MARC8 becomes the marker "0"; everything else, including an empty selection,
				// becomes "65001", the UTF-8 code page.
				sCharacterSet = "0";
			}
			else
			{
				sCharacterSet = "65001";
			}
			
		    	// An empty name or host stops the search with a message before any connection is
		    	// made.
		    	if(_DB.Name == "" || _DB.Host == "")
			{
				objHelp.MessageBox(this,"No database is currently selected.", "Z39.50 Error");
				return;
			}
		
	
		    	// GetAttribute1 returns "none" for any query type text outside its list, so text
		    	// typed into the combo box that matches no entry is rejected here.
		    	if (this.GetAttribute1(this.list_query_type.StringValue).Trim().ToLower() == "none")
		    	{
				objHelp.MessageBox(this,"------------------ is not a valid search attribute.", "Z39.50 Error");
				return;
		    	}
		
			this.lbSearchStatus.StringValue = "";
			
			// The record limit must parse as an unsigned integer. This conversion runs before the
			// try below, so a format error here is not handled by the Zoom error handlers.
			uint RRSLimit = Convert.ToUInt32(this.txtRecordLimit.StringValue); // # of records to return
			if (this.list_query_type.StringValue.Trim().Length > 0)
			{
			    try
			    {
						
				Zoom.Net.YazSharp.Connection zConnection = new Zoom.Net.YazSharp.Connection(this._DB.Host,Convert.ToInt32(this._DB.Port));
				zConnection.Username = this._DB.Username;
				zConnection.Password = this._DB.Password;
				
				zConnection.DatabaseName = this._DB.Database;
				string sTitleField = this.txtTitleField.StringValue;
				
				// Requests UTF-8 from the server through the charset option; the fallback around
				// the Search call clears this option.
				if (this.ckUnicode.State == NSCellStateValue.On)
				{
					zConnection.Options["charset"] = "utf-8";
				}
				
				//Why is there this duplication?  Apparently there are some database types that yaz doesn't know about...
				//the chart here is obvious, but there may be a need to add some preferredSyntax values that didn't work in
				//the recordsyntax object
				if (this._DB.Syntax.ToLower() == "usmarc")
				{
					zConnection.Syntax = Zoom.Net.RecordSyntax.USMARC;
				}
				else if (this._DB.Syntax.ToLower() == "ukmarc")
				{
					zConnection.Syntax = Zoom.Net.RecordSyntax.UKMARC;
				}
				else if (this._DB.Syntax.ToLower() == "xml")
				{
					zConnection.Syntax = Zoom.Net.RecordSyntax.XML;
				}
				else if (this._DB.Syntax.ToLower() == "opac")
				{
					zConnection.Options["preferredRecordSyntax"] = "OPAC";
				}
				else if (this._DB.Syntax.ToLower() == "sutrs")
				{
					zConnection.Options["preferredRecordSyntax"] = "SUTRS";
				}
				else if (this._DB.Syntax.ToLower() == "unimarc")
				{
					zConnection.Options["preferredRecordSyntax"] = "1.2.840.10003.5.1";
				}
				else
				{
					// Any other syntax name is sent to the server, lower-cased, as the preferred
					// record syntax.
					zConnection.Options["preferredRecordSyntax"] = this._DB.Syntax.ToLower();
				}
				
				System.Text.StringBuilder sb = new StringBuilder();
				
				sb.Append(GetAttribute1(this.list_query_type.StringValue) + " ");
				string sQuery = query_string;
				
				// The query text becomes UTF-8 bytes read back as code page 1252, one char per
				// byte, so non-ASCII input reaches the query as its UTF-8 byte sequence; for
				// example, "é" becomes the two chars "Ã©".
				byte[] utf8bytes = System.Text.Encoding.UTF8.GetBytes(sQuery);
				sQuery = System.Text.Encoding.GetEncoding(1252).GetString(utf8bytes);
		    
				if (this.list_query_type.StringValue.ToLower() == "raw (adv.)")
				{
					sb = new StringBuilder();
					sb.Append(sQuery);
				}
				else
				{
					// For non-raw types the query is the attribute, a placeholder and the quoted
					// term: Title and cats give "@attr 1=4 {relation1} \"cats\"". The placeholder
					// is later replaced by a structure attribute or removed. Raw (Adv.) drops the
					// attribute and sends the text unchanged.
					sb.Append("{relation1} \"" + sQuery + "\"");
				}
				
				// Structure holds "|"-separated Bib-1 structure (type 4) attribute values, chosen
				// by the selected index: Title uses entry 1, Author entry 0, Subject entry 2, ISBN
				// and ISSN entry 3, and other types none. For example, "1|2|3|4" with Title gives
				// " @attr 4=2". The ISBN and ISSN cases need at least four entries.
				if (this._DB.Structure.Length > 0)
				{
					string[] structarray = this._DB.Structure.Split("|".ToCharArray());
		
		    	switch ((uint)this.list_query_type.SelectedIndex)
		    	        {
		    	        	case 0:
		    	        		
		    	        		if (structarray[1].Length != 0)
								{
									sb.Replace("{relation1}"," @attr 4=" + structarray[1]);
								}
								break;
							case 1:
		    	        		
								if (structarray[0].Length != 0)
								{
									sb.Replace("{relation1}"," @attr 4=" + structarray[0]);
								}
		    	        		break;
							case 2:
								if (structarray[2].Length != 0)
								{
									sb.Replace("{relation1}"," @attr 4=" + structarray[2]);
								}
								break;
							case 3:
							case 4:
								if (structarray[3].Length != 0)
								{
									sb.Replace("{relation1}", " @attr 4=" + structarray[3]);
								}
								break;
							
		    	        }
				}

		    	// When no structure value applied, the result is, for example, "@attr 1=4
		    	// \"cats\"" with a double space where the placeholder was.
		    	sb.Replace("{relation1}",""); //Just to clean up the code...
		    	this.lbSearchStatus.StringValue = "Querying database -- please wait";
                objHelp.DoEvents();
                Zoom.Net.IPrefixQuery query = new Zoom.Net.YazSharp.PrefixQuery(sb.ToString());
				

		    	this.lbSearchStatus.StringValue = "Querying Database...please wait.";
                objHelp.DoEvents();

		    	Zoom.Net.IResultSet rset = null;
				// If the search throws anything, it is tried once more with the charset option
				// cleared; a second failure goes to the handlers at the end.
				try
				{
					rset = zConnection.Search(query);
				}
				catch
				{
					zConnection.Options["charset"] = "";
					rset = zConnection.Search(query);
				}
				
		
		    	// elementSetName is set on the result set after the search and before any record
		    	// is read from it.
		    	if (this._DB.ElementSet.Length != 0)
				{
					rset.Options["elementSetName"] = this._DB.ElementSet;
				}
		    	
		    	
		    	
		    	// pages is the exclusive end position of the retrieval loop and pCount the
		    	// server's hit count. In a non-batch search, more hits than the limit cap pages at
		    	// start plus the limit; for example, 100 hits, limit 25 and start 0 give pages 25,
		    	// so positions 0 to 24 are read.
		    	uint pages = rset.Size;
				uint pCount = pages;
				
				if(!b_batch && pages > RRSLimit)
				{
					if(start > 0)
					{
						pages = Convert.ToUInt32(start)+RRSLimit;
					}
					else
					{
						pages = RRSLimit;
					}
				}
		
				int err = 0;
				string sTitle = "";
				mengine60.mengine60 clsEngine = new mengine60.mengine60();
				string marcEncoding = "";
				// utfnotation defaults to "kd"; any other stored value gives the engine
				// NormalizationForm.FormC.
				cxmlini.GetSettings(objHelp.XMLPath(),"settings","utfnotation","kd",ref marcEncoding);
				if (marcEncoding == "kd")
				{
					clsEngine.UTFNormalization = System.Text.NormalizationForm.FormKD;
				}
				else
				{
					clsEngine.UTFNormalization = System.Text.NormalizationForm.FormC;
				}

				// The retrieved figure shown is pages, which includes start; with start 0 it
				// equals the number of records read.
				if (pCount > RRSLimit)
				{
					this.lbSearchStatus.StringValue = pCount.ToString() + " records were located -- " + pages.ToString() + " were retrieved.";

				}
				else
				{
					this.lbSearchStatus.StringValue = pCount.ToString() + " records were located -- " + pCount.ToString() + " were retrieved.";
				}
				objHelp.DoEvents();

				// A non-batch search from 0 sizes _record to the full hit count, not the limit, so
				// slots past the records read stay null. A batch search caps pages at the limit
				// and appends that many slots: two queries with 40 and 10 hits and a limit of 25
				// give 25 and then 35 slots.
				if(!b_batch)
				{
					if (start == 0)
					{
						_record = new string[rset.Size];
							this.pfound +=(int) rset.Size;
					}
				}
				else
				{
					if (pages > RRSLimit)
					{
						pages = RRSLimit;
					}

					if (this._record == null)
					{
						this._record = new string[pages];
					}
					else
					{
						Array.Resize(ref this._record,_record.Length + (int)pages);
					}
				}
				
							


		    	// _row starts one before the table's current row count and is advanced at the top
		    	// of each pass, so each record lands at the index of the row added for it; in
		    	// batch mode this continues after the rows earlier queries left.
		    	int _row = (int)this.tableController.GetRowCount(this.tableResults) -1;
		    	
				for(uint x = Convert.ToUInt32(start);x < pages;x++)
				{
					_row +=1;
					// Leaves the method as soon as the loop passes the hit count. For example,
					// start 10, limit 25 and 30 hits give pages 35, so position 30 returns without
					// reaching the _jumpto update and Dispose below.
					if (x >= pCount)
					{
						return;
					}
				
					if (this._stop == true)
					{
						break; //User canceled...
					}
				
					//Get the record bytes
		    		byte[] byteRecord = rset[x].Content;
		    		bool utf8 = false;
					string _utf8 = "";
					
					// Records the engine recognises as UTF-8 keep two forms: _utf8 holds the
					// decoded text used for MARC parsing, and _record holds the one-char-per-byte
					// 1252 form used for saving and display.
					if (clsEngine.RecognizeUTF8(byteRecord) == 1)
					{
						_utf8 = System.Text.Encoding.UTF8.GetString(byteRecord);
						_record[_row] = System.Text.Encoding.GetEncoding(1252).GetString(byteRecord);
						utf8 = true;
					}
					else if (this._DB.Syntax.ToLower().IndexOf("marc") > -1 || objHelp.IsMARCString(System.Text.Encoding.GetEncoding(1252).GetString(byteRecord)) == true)
					{
						//Syntax is any flavor of MARC
			    		if(this.ckUnicode.State == NSCellStateValue.On)
						{
							// For MARC-8 (marker "0"), the 1252 text goes straight through
							// MarcBreak with mode 4. Other code pages decode the bytes with that
							// page, break them with mode 1 and convert them. Both results are
							// rebuilt by ReadMnemonicString and stored as UTF-8 bytes in
							// one-char-per-byte form. A code page the runtime cannot load shows
							// the exception and stops the search.
							int err2 = 0;
							string _test = "";
							if(sCharacterSet == "0")
							{
			    				    _test = clsEngine.MarcBreak(System.Text.Encoding.GetEncoding(1252).GetString(byteRecord),4,out err2);
							}
							else
							{
			    				    int _scv = 0;
									string _marc = "";
				    		        try
									{
				    					_marc = clsEngine.MarcBreak(System.Text.Encoding.GetEncoding(Convert.ToInt32(sCharacterSet)).GetString(byteRecord),1,out _scv);
									}
									catch (Exception ex)
									{
										objHelp.MessageBox(this,"Error Processing returned record...stopping.\nException: \n" + ex.ToString(),"Z39.50 Error");
										return;
									}
									byte[] byte1;
									byte1 = System.Text.Encoding.GetEncoding(Convert.ToInt32(sCharacterSet)).GetBytes(_marc);
									byte[] byte2 = System.Text.Encoding.Convert(System.Text.Encoding.GetEncoding(Convert.ToInt32(sCharacterSet)),System.Text.Encoding.UTF8,byte1);
	
									_test = System.Text.Encoding.GetEncoding(Convert.ToInt32(sCharacterSet)).GetString(byte2);
									
			    	        }
			    	        _test = clsEngine.ReadMnemonicString(_test,out err,2);
			    	        byteRecord = System.Text.Encoding.UTF8.GetBytes(_test);
			    	        _utf8 = System.Text.Encoding.UTF8.GetString(byteRecord);
			    	        _record[_row] = System.Text.Encoding.GetEncoding(1252).GetString(byteRecord);
							utf8 = true;
						}
						else
						{
							//Not UTF8...otherwise, same as above
							_record[_row] = System.Text.Encoding.GetEncoding(1252).GetString(byteRecord);
							_utf8 = _record[_row];
						}	
					}
					else
					{
						// Non-MARC records with Unicode on are read as 1252 and re-encoded to
						// UTF-8 bytes, so _utf8 is the UTF-8 decoding of those bytes and _record
						// holds them one char per byte.
						if (this.ckUnicode.State == NSCellStateValue.On)
						{
							string _test = "";
							_test = System.Text.Encoding.GetEncoding(1252).GetString(byteRecord);
							
							byte[] byte1;
							byte1 = System.Text.Encoding.GetEncoding(1252).GetBytes(_test);
							byte[] byte2 = System.Text.Encoding.Convert(System.Text.Encoding.GetEncoding(1252),System.Text.Encoding.UTF8,byte1);
			    	        _utf8 = System.Text.Encoding.UTF8.GetString(byte2);
							_record[_row] = System.Text.Encoding.GetEncoding(1252).GetString(byte2);
							
							utf8 = true;
						}
						else
						{
							_record[_row] = System.Text.Encoding.GetEncoding(1252).GetString(byteRecord);
							_utf8 = _record[_row];
						}
					}
					// A record is treated as MARC when the database syntax contains "marc" or the
					// helpers recognise its text as MARC; an empty record adds no table row in
					// this branch.
					if(this._DB.Syntax.ToLower().IndexOf("marc") > -1 || objHelp.IsMARCString(_utf8) == true)
					{
		    			//Load the main record object...
						if (this._record[_row].Length > 0)
						{
		    				try
							{

							    // diacritics defaults to "1". UTF-8 records always use MarcBreak
							    // mode 2; others use mode 1 when the setting is "1" and mode 2
							    // otherwise.
							    string diacriticsVariable = "1";
                                cxmlini.GetSettings(objHelp.XMLPath(),"settings","diacritics", "1", ref diacriticsVariable);
							    if (utf8 == true)
								{
									sTitle = clsEngine.MarcBreak(_utf8,2,out err);
								}
							    else if (diacriticsVariable == "1")
								{
									sTitle = clsEngine.MarcBreak(_utf8,1,out err);
								}
								else
								{
                                    sTitle = clsEngine.MarcBreak(_utf8,2,out err);

                                }
								sMARC = sTitle;
								sTitle = this.ExtractTitle(sTitle,sTitleField);
								// When the title tag is missing, the row shows up to the first 255
								// characters of the raw record.
								if (sTitle == "")
								{
									if (this._record[_row].Length > 255)
									{
										sTitle = this._record[_row].Substring(0,255);
									}
									else
									{
										sTitle = this._record[_row];	
									}
										
									
								}
								// For Alma, the third column shows "CZ" when the mnemonic text
								// contains "$a(EXLCZ)" and "IZ" otherwise; other databases show
								// the database name there.
								if (this.IsAlma == false)
								{
									this.tableController.Add(new TObject(this.tableController.GetRowCount(this.tableResults).ToString(),sTitle, this._DB.Name, "","","","","","",""));
								}
								else if (sMARC.IndexOf("$a(EXLCZ)") > -1)
								{
									this.tableController.Add(new TObject(this.tableController.GetRowCount(this.tableResults).ToString(),sTitle, "CZ", "","","","","","",""));
								}
								else
								{
									this.tableController.Add(new TObject(this.tableController.GetRowCount(this.tableResults).ToString(),sTitle, "IZ", "","","","","","",""));
								}
		    			
							}
		    				catch
							{
								// If parsing throws, the row falls back to the raw text cut to 255
								// characters, or to a "No record provided" note for an empty
								// record; Alma rows use whatever title was set before the failure.
								if (this._record[_row].Length > 255)
								{
									if (this.IsAlma == false)
									{
										this.tableController.Add(new TObject(this.tableController.GetRowCount(this.tableResults).ToString(),this._record[_row].Substring(0,255), this._DB.Name, "","","","","","",""));
									}
									else if (sMARC.IndexOf("$a(EXLCZ)") > -1)
									{
										this.tableController.Add(new TObject(this.tableController.GetRowCount(this.tableResults).ToString(),sTitle, "CZ", "","","","","","",""));
									}
									else
									{
										this.tableController.Add(new TObject(this.tableController.GetRowCount(this.tableResults).ToString(),sTitle, "IZ", "","","","","","",""));
									}
			    				}
								else
								{
									if (this._record[_row].Length == 0)
									{
										this.tableController.Add(new TObject(this.tableController.GetRowCount(this.tableResults).ToString(),"No record provided for this format by the server.",  this._DB.Name, "","","","","","",""));
									}
									else if (this.IsAlma == false)
									{
										this.tableController.Add(new TObject(this.tableController.GetRowCount(this.tableResults).ToString(),this._record[_row], this._DB.Name, "","","","","","",""));
									}
									else if (sMARC.IndexOf("$a(EXLCZ)") > -1)
									{
										this.tableController.Add(new TObject(this.tableController.GetRowCount(this.tableResults).ToString(),sTitle, "CZ", "","","","","","",""));
									}
									else
									{
										this.tableController.Add(new TObject(this.tableController.GetRowCount(this.tableResults).ToString(),sTitle, "IZ", "","","","","","",""));
									}
								}
								
							}
						}
					}
					else
					{
						//If the database isn't marc based...message here
						System.Text.RegularExpressions.Regex rx = null;
						string sTitleExtract = "";
						// Records containing an XML declaration take their title from group 2 of
						// the first match of the title pattern; without a match, up to 255
						// characters of the record are shown, as for other text.
						if (this._record[_row].IndexOf("<?xml") > -1)
						{
							//XML encoding...something to parse out the title...
							rx = new System.Text.RegularExpressions.Regex("(\\<*.:?title\\>)(.*)(\\<\\/*.:?title\\>)");
							if (rx.Match(this._record[_row]).Length> 0)
							{
								sTitleExtract = rx.Matches(this._record[_row])[0].Groups[2].Value;
							}
							if (sTitleExtract != "")
							{
								this.tableController.Add(new TObject(this.tableController.GetRowCount(this.tableResults).ToString(),sTitleExtract, this._DB.Name, "","","","","","",""));
							}
							else if (this._record[_row].Length > 255)
							{
								this.tableController.Add(new TObject(this.tableController.GetRowCount(this.tableResults).ToString(),this._record[_row].Substring(0,255), this._DB.Name, "","","","","","",""));
							}
							else
							{
								this.tableController.Add(new TObject(this.tableController.GetRowCount(this.tableResults).ToString(),this._record[_row], this._DB.Name, "","","","","","",""));
							}
						}
						else
						{
							if (this._record[_row].Length > 255)
							{
								this.tableController.Add(new TObject(this.tableController.GetRowCount(this.tableResults).ToString(),this._record[_row].Substring(0,255), this._DB.Name,"","","","","","",""));
							}
							else
							{
								if (this._record[_row].Length == 0)
								{
									this.tableController.Add(new TObject(this.tableController.GetRowCount(this.tableResults).ToString(),"No record provided for this format by the server.", this._DB.Name, "","","","","","",""));
								}
								else
								{
									this.tableController.Add(new TObject(this.tableController.GetRowCount(this.tableResults).ToString(),this._record[_row], this._DB.Name, "","","","","","",""));
								}	
							}
						}
						
					}

		    	
				}
				
				// Marks where a following page would begin; for example, start 0 and limit 25 give
				// 25.
				this._jumpto = start + Convert.ToInt32(RRSLimit);
				zConnection.Dispose();
			        }
			    catch(_Zoom.Bib1Exception Bib1E)
			    {
			    	// Each Zoom error type is handled the same way: a message box and a status
			    	// text, both skipped when gsuppress is set.
			    	if (gsuppress == false)
					{
						objHelp.MessageBox(this, "Search Failed on Server: " + Bib1E.Message, "Z39.50 Error");
						this.lbSearchStatus.StringValue = "Search Failed: + " + Bib1E.Message;
					}
			    }
			    catch(_Zoom.ConnectionTimeoutException ct)
			    {
			   		if (gsuppress == false)
					{
						objHelp.MessageBox(this, "Connection has timed out: \n" + ct.Message, "Z39.50 Error");
						this.lbSearchStatus.StringValue = "Connection has timed out";
					}
			    }
			    catch(_Zoom.ConnectionUnavailableException cu)
			    {
			    	if (gsuppress == false)
					{
						objHelp.MessageBox(this, "Connection is currently unavailable: \n" + cu.Message, "Z39.50 Error");
						this.lbSearchStatus.StringValue = "Connection is currently unavailable";
					}
			    }
			    catch(_Zoom.InitRejectedException init)
			    {
			    	if (gsuppress == false)
					{
						objHelp.MessageBox(this, "Init Request Rejected: \n" + init.Message, "Z39.50 Error");
						this.lbSearchStatus.StringValue = "Init Request Rejected";
					}
			    }
			    catch (_Zoom.InvalidQueryException invalidQueryException)
			    {
			    	if (gsuppress == false)
					{
						objHelp.MessageBox(this, "Invalid Query Exception: \n" + invalidQueryException.Message, "Z39.50 Error");
			    		this.lbSelectedDatabase.StringValue = "Invalid Query Exception.";
					}
			    }
			    catch (_Zoom.QueryException queryException)
			    {
			    	if (gsuppress == false)
					{
						objHelp.MessageBox(this, "Query Exception (likely an invalid query):\n " + queryException.Message, "Z39.50 Error");
			    		this.lbSelectedDatabase.StringValue = "Query Exception (likely an invalid query)";
					}
			    }
			    catch (_Zoom.ZoomImplementationException zoomImplementationException)
			    {
			    	if (gsuppress == false)
					{
						objHelp.MessageBox(this, "Zoom Implementation exception: \n" + zoomImplementationException.Message, "Z39.50 Error");
			    		this.lbSearchStatus.StringValue = "Zoom Implementation exception";
					}
			    }
			}
		}

		/// <summary>
		/// Scans mnemonic MARC text line by line for the first line whose characters 1 to 3 equal
		/// sField, and returns that line from index 10 on. For example, "=245  10$aMoby Dick" with
		/// "245" returns "Moby Dick". Lines of 10 characters or fewer are skipped, and no match
		/// returns "".
		/// </summary>
		private string ExtractTitle(string sMARC,string sField)
		{
			
			sMARC = sMARC.Replace("\r","");
			string[] fld = sMARC.Split("\n".ToCharArray());
			for (int f=0;f < fld.Length;f++)
			{
				if (fld[f].Length > 10 && fld[f].Substring(1,3) == sField)
				{
					return fld[f].Substring(10);		
				}
			}
			return "";
		}

		/// <summary>
		/// Maps the query type text, case-insensitively, to a Bib-1 use attribute (type 1) clause
		/// in prefix query syntax. "Raw (Adv.)" returns an empty string because the user writes the
		/// whole query. Anything else returns "none", which both search methods reject;
		/// SRUSingleSearch calls this only for that check.
		/// </summary>
		private string GetAttribute1(string sQueryType)
		{

			switch (sQueryType.ToLower())
			{
				case "title":
					return "@attr 1=4";
				case "author":
					return "@attr 1=1003";
				case "subject":
					return "@attr 1=21";
				case "isbn":
					return "@attr 1=7";
				case "issn":
					return "@attr 1=8";
				case "record number":
					return "@attr 1=12";
				case "keyword":
					return "@attr 1=1016";
				case "raw (adv.)":
					return "";
				default:
					return "none";
			}

		}
		
		#endregion
		#region SRU Code
		//SRU Handler Code
		private sru.sru objSRU;

		/// <summary>
		/// Wraps tableResults; its row numbers are the indices the handlers use into _record and
		/// objSRU.RecordSet.
		/// </summary>
		private TableController tableController;

		/// <summary>
		/// Searches from position 1, the first SRU record position.
		/// </summary>
		private void SRUSingleSearch()
		{
			this.SRUSingleSearch(1);
		}
		/// <summary>
		/// Builds a CQL query from the selected type, the query text and _DB.Search_Structure, then
		/// asks sru.sru for up to the record limit of records from position start. Results arrive
		/// in objSRU.RecordSet and objSRU.title. Each becomes a table row numbered by its index,
		/// with a copy in _record at the same index.
		/// </summary>
		private void SRUSingleSearch(int start)
		{
			helpers objHelp = new helpers();
			if(_DB.Name == "" || _DB.Host == "")
			{
				objHelp.MessageBox(this, "No database is currently selected.");
				return;
			}
		
	
		    	if (this.GetAttribute1(this.list_query_type.StringValue).Trim().ToLower() == "none")
		    	{
				objHelp.MessageBox(this,"------------------ is not a valid search attribute.", "Z39.50 Error");
				return;
		    	}
		
			this.lbSearchStatus.StringValue = "";
			
			string num = this.txtRecordLimit.StringValue;
			string q = ""; //Query String
			int pages = 0;
			
			
			if (num.Trim().Length > 0)
			{
				try
				{
					// A limit that is empty, non-numeric or 0 falls back to the "limit" setting in
					// the MEBatch config, which defaults to 10.
					pages = Convert.ToInt32(num);
				}
				catch
				{
					pages = 0;
				}
			}
			
		
			if (pages == 0)
			{
				cxmlini.BatchGetSettings(objHelp.MEBatchPath(), "config", "limit", "10", ref num);
		
				pages = Convert.ToInt32(num);
			}
		
		
		    	if (this.GetAttribute1(this.list_query_type.StringValue).Trim().ToLower() == "none")
		    	{
				return;
		    	}
		    	
		    	
		    	
		    	
		    	string ss = this.txtQuery.StringValue;
		    	
		    	//REQUIRED! ALma doesn't always return a record if the query doesn't leverage "
		    	//the query is still vaid without the ", but records are missing from the download request.
		    	if (ss.EndsWith("\"") == false || ss.StartsWith("\"") == false)
		    	{
		    		 // For example, cats becomes "cats", while a term that starts but does not end
		    		 // with a quote gets a second quote added at the front.
		    		 ss = "\"" + ss + "\"";
		    	}
		    	
		    	if (this.list_query_type.StringValue == "Record Number" ||this.list_query_type.StringValue == "Keyword")
				{
					//if record number or keyword - both options are handled the same because the sru search terminology
					//doesn't match what MarcEdit uses for h2/z-base communication
					if (this._DB.Search_Structure == "bath")
					{
						// bath maps these types to bath.any, srw maps them to srw.kw, and any
						// other structure falls back to a title search.
						q = "bath.any=" + ss;
					}
					else if (this._DB.Search_Structure == "srw")
					{
						q = "srw.kw=" + ss;
					}
					else
					{
						q = "title=" + ss;
					}
				}
				else if (this.list_query_type.StringValue == "Raw (Adv.)")
				{
					q = ss;
				}
				else
				{
					if (this._DB.Search_Structure == "bath")
					{
						// The index comes from the lower-cased type, so Author with cats gives
						// bath.author="cats".
						q = "bath." + this.list_query_type.StringValue.ToLower() + "=" + ss;
					}
					else if (this._DB.Search_Structure == "srw")
					{
						switch (this.list_query_type.StringValue.ToLower())
						{
							case "title":
								q = "srw.ti=" + ss;
								break;
							case "author":
								q = "srw.au=" + ss;
								break;
							case "subject":
								q = "srw.su=" + ss;
								break;
							case "record number":
								q = "srw.no=" + ss;
								break;
							default:
								q = "srw.ti=" + ss;
								break;
							
						}
					}
					else if (this._DB.Search_Structure.IndexOf(";") > -1) //Field Mapping
					{
						// A mapping such as "title=dc.title;author=dc.creator" is split on ";",
						// and each entry that starts with the lower-cased type supplies the index
						// after "=": Title with cats gives dc.title="cats". The last matching
						// entry wins, with no match q stays empty, and matching entries need an
						// "=".
						string[] maps = this._DB.Search_Structure.Split(";".ToCharArray());
						foreach(string _in in maps)
						{
							if (_in.StartsWith(this.list_query_type.StringValue.ToLower()))
							{
								q = _in.Split("=".ToCharArray())[1] + "=" + ss;
							}
						}
					}
					else
					{
						// Plain index names: Author is sent as creator, and unlisted types search
						// title.
						switch(this.list_query_type.StringValue.ToLower())
						{
							case "title":
								q = "title=" + ss;
								break;
							case "author":
								q = "creator=" + ss;
								break;
							case "subject":
								q = "subject=" + ss;
								break;
							case "record number":
								q = "identifier=" + ss;
								break;
							default:
								q = "title=" + ss;
								break;
						}
					}
					
				}

			// A fresh sru.sru is created for each search, so RecordSet holds only this search's
			// records, which the view and holdings handlers read by table row.
			objSRU = new sru.sru();
			objSRU.RecordSet.Clear();
				       
			this.lbSearchStatus.StringValue = "Querying database -- Please wait";
            objHelp.DoEvents();
			objSRU.baseURL = this._DB.Host;
			// The database's Structure field is used here as the SRU version, and AddParams as
			// extra URL parameters.
			objSRU.Version = this._DB.Structure;
			objSRU.addedHTMLParams = this._DB.AddParams;
		   
			string proxy = "";
			string proxyhost = "";
			cxmlini.BatchGetSettings(objHelp.MEBatchPath(), "config", "proxy", "", ref proxyhost);
			cxmlini.BatchGetSettings(objHelp.MEBatchPath(), "config", "auto_detect", "0", ref proxy);
		   
			bool bResult = objSRU.sruQuery(q,start,pages,this._DB.Syntax);
			if(bResult)
			{
				// _record is sized to RetrievedRecords only for a search from position 1; each
				// RecordSet entry is then stored at its own index.
				if (start == 1)
				{
					this._record = new string[Convert.ToInt32(objSRU.RetrievedRecords)];
				}
				
				for(int x = 0; x < objSRU.RecordSet.Count; x++)
				{
					TObject items = new TObject("","","","","","","","","","");
					items.column1 = x.ToString();
					items.column2 = (string)objSRU.title[x];
					if (this.IsAlma == true)
					{
						if (((string)objSRU.RecordSet[x]).IndexOf("(EXLCZ)") > -1)
						{
							items.column3 = "CZ";
						}
						else
						{
							items.column3 = "IZ";
						}
					}
					
						this.tableController.Add(items);
						this._record[x] = (string)objSRU.RecordSet[x];
				}
				this.lbSearchStatus.StringValue = objSRU.RecordSet.Count.ToString() + " records of " + objSRU.RetrievedRecords + " have been downloaded.";
			}
			else
			{
				objHelp.MessageBox(this,"Query Error");
			}
		}	
			
		/// <summary>
		/// Converts one MARCXML record to MARC text through two temp files. The record is wrapped
		/// in a marc:collection element and written as UTF-8 without a BOM, converted to MARC in
		/// the second file, then converted back to text by ReadMarc into the first file, which is
		/// read. If either conversion fails the result is "". Both temp files are deleted, and
		/// delete errors are ignored.
		/// </summary>
		private string ProcessSRUText(string sRecordXml)
		{
			helpers objHelp = new helpers();
			string x = objHelp.GenerateTempFile();
			string y = objHelp.GenerateTempFile();
			string xo = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n" +
				    "<marc:collection xmlns:marc=\"http://www.loc.gov/MARC21/slim\" " +
					"xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
				    "xsi:schemaLocation=\"http://www.loc.gov/MARC21/slim http://www.loc.gov/standards/marcxml/schema/MARC21slim.xsd\">";
			string xc = "</marc:collection>";
			string res = "";
			StreamWriter sw = new StreamWriter(x,false,new System.Text.UTF8Encoding(false));
			sw.Write(xo + sRecordXml + xc);
			sw.Flush();
			sw.Close();
			mengine60.mengine60 objMARC = objHelp.CreateMARCEngine();
			int err = 0;
			// The first conversion counts as success at 0 or above, the second only above 0.
			if (objMARC.ReadMARCXMLtoMARC(ref x,ref y,out err) > -1)
			{
				if (objMARC.ReadMarc(ref y,ref x,out err) > 0)
				{
					res = System.IO.File.ReadAllText(x,new System.Text.UTF8Encoding(false));
				}
			}
			
			if(System.IO.File.Exists(x))
			{
				try
				{
					System.IO.File.Delete(x);
				}
				catch {}
			}
			
			if (System.IO.File.Exists(y))
			{
				try
				{
					System.IO.File.Delete(y);
				}
				catch {}
			}
			return res;
		}
		
		/// <summary>
		/// Writes one record to sfilename. In XML mode the record is wrapped in the header and
		/// closing tag for xtype or, when appending to an existing file, inserted just before that
		/// file's closing tag. In MARC mode it is wrapped as MARCXML, converted to MARC through
		/// temp files and written in code page 1252. Returns false when an existing file ends with
		/// none of the known closing tags or the MARC conversion fails.
		/// </summary>
		private bool WriteXMLRecord(string sfilename,XMLTYPES xtype, string sXML, bool Overwrite, bool bWriteAsMARC = false)
		{
			
			helpers objHelp = new helpers();
			string xo = ""; //XML Open
			string xc = ""; //XML Closed
            var util = new mengine60.mengine60();
			if (!bWriteAsMARC)
			{
			    switch (xtype)
			    {
			        case XMLTYPES.dc:
			            xo = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n" +
			                 "<dc xmlns:dc=\"http://purl.org/dc/elements/1.1\">";
			            xc = "</dc>";
			            break;
			        case XMLTYPES.marc21xml:
			            xo = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n" +
			                 "<marc:collection xmlns:marc=\"http://www.loc.gov/MARC21/slim\" " +
			                 "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
			                 "xsi:schemaLocation=\"http://www.loc.gov/MARC21/slim http://www.loc.gov/standards/marcxml/schema/MARC21slim.xsd\">";
			            xc = "</marc:collection>";
			            break;
			        case XMLTYPES.mods3:
			            xo =
			                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<modsCollection xsi:schemaLocation=\"http://www.loc.gov/mods/v3 http://www.loc.gov/standards/mods/v3/mods-3-0.xsd\" xmlns=\"http://www.loc.gov/mods/v3\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">";
			            xc = "</modsCollection>";
			            break;
			    }
			
			    
			    string sData = "";
			    int locateEnd = 0;
			    StreamWriter swWrite;
			    // Only the last 30 bytes are read, so the closing tag must lie within them and the
			    // file must hold at least 30 bytes; with an ASCII tail, char offsets equal byte
			    // offsets. For example, a 1000-byte file whose tail has "</marc:collection>" at
			    // offset 11 is written from position 1000 - (30 - 11) = 981, so the new record
			    // plus a fresh closing tag replace the old tag.
			    if (Overwrite == false && File.Exists(sfilename))
			    {
			        //We need to perform some searising to know where to insert the XML data...essentially
			        //find the lowest of either <modsCollection or <collection and insert the data just prior
			
			        StreamReader srRead = new StreamReader(sfilename, System.Text.Encoding.UTF8);
			        srRead.BaseStream.Seek(srRead.BaseStream.Length - 30,SeekOrigin.Begin);
			        sData = srRead.ReadToEnd();
			        srRead.Close();
			        if (sData.IndexOf("</marc:collection>") > -1)
			        {
			            locateEnd = sData.IndexOf("</marc:collection>");
			        }
			        else if (sData.IndexOf("</modsCollection>") > -1)
			        {
			            locateEnd = sData.IndexOf("</modsCollection>");
			        }
			        else if (sData.IndexOf("</dc>") > -1)
			        {
			            locateEnd = sData.IndexOf("</dc>");
			        }
			        else
			        {
			            // If the tail matches none of the three closing tags, nothing is written,
			            // and the caller's loop goes on to the next row.
			            objHelp.MessageBox(this, "Source file doesn't appear to match data type...stopping");
			            return false;
			        }
			
			        FileStream objStream = new FileStream(sfilename,FileMode.Open,FileAccess.ReadWrite,FileShare.ReadWrite);
			        objStream.Seek(objStream.Length - (30 - locateEnd),SeekOrigin.Begin);
			        swWrite = new StreamWriter(objStream,System.Text.Encoding.UTF8);
			        swWrite.Write(sXML + xc);
			        swWrite.Close();
			        objStream.Close();
			    }
			    else
			    {
			        //File doesn't exist...so create a new file...
			        swWrite = new StreamWriter(sfilename, false, System.Text.Encoding.UTF8);
			        swWrite.Write(xo + sXML + xc);
			    }
			
			    swWrite.Close();
			    return true;
			}
            else
            {
                // MARC mode always wraps the record as MARCXML, whatever xtype is, because
                // ReadMARCXMLtoMARC below reads MARCXML.
                xo =
                    "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n<marc:collection xmlns:marc=\"http://www.loc.gov/MARC21/slim\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.loc.gov/MARC21/slim http://www.loc.gov/standards/marcxml/schema/MARC21slim.xsd\">";
                xc = "</marc:collection>";
                bool bAppend = false;

                // bAppend is used as the StreamWriter append flag for the MARC output.
                if (Overwrite) 
                {
                   bAppend = false;
                }
                else
                {
                    bAppend = true;
                }

                // The converted result in sTempResult is read in code page 1252 and copied to
                // sfilename, replacing the file when Overwrite is true and appending otherwise.
                string sTempRecord = System.IO.Path.GetTempFileName();
                string sTempResult = System.IO.Path.GetTempFileName();

                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding(false);
                StreamWriter sw = new StreamWriter(sTempRecord, false, encoding);
                sw.WriteLine(xo + sXML + xc);
                sw.Close();
                int err = 0;

                // Here a result of 0 from ReadMARCXMLtoMARC counts as failure, and the method
                // returns false.
                if (util.ReadMARCXMLtoMARC(ref sTempRecord, ref sTempResult, out err) > 0)
                {
                    string sBuffer = "";
                    StreamReader sData = new StreamReader(sTempResult, System.Text.Encoding.GetEncoding(1252));
                    sBuffer = sData.ReadToEnd();
                    sData.Close();

                    StreamWriter sWrite = new StreamWriter(sfilename, bAppend, System.Text.Encoding.GetEncoding(1252));
                    sWrite.Write(sBuffer);
                    sWrite.Close();
                    return true;
                }
            }

		    return false;
		}
		#endregion
	#endregion
	/// <summary>
	/// Selects the wrapper WriteXMLRecord puts around XML output; none writes records with no
	/// header or closing tag.
	/// </summary>
	public enum XMLTYPES
	{
		none = 0,
		mods3 = 1,
		dc = 2,
		marc21xml = 3
	}

        #endregion
        #region Code to handle processing logic
        		/// <summary>
        		/// Output file chosen at the first file download and reused by later downloads from
        		/// this window.
        		/// </summary>
        		private string master_output_path = string.Empty;
		/// <summary>
		/// Set to UTF-8 or code page 1252 from the Unicode box at each Z39.50 search.
		/// </summary>
		private Encoding pResultsEncoding = Encoding.GetEncoding(1252);
        /// <summary>
        /// Passed to ConfigureAlmaObject when holdings are fetched.
        /// </summary>
        public string ils_profile = "";
        /// <summary>
        /// IsAlma shows the holdings button after searches, fills the CZ/IZ column and enables
        /// holdings lookups; isILS makes batch search collect results in the table instead of
        /// writing a file.
        /// </summary>
        internal bool IsAlma = false;
        internal bool isILS = false;
        #endregion

        /// <summary>
        /// Returns base.Window cast to frmZ3950.
        /// </summary>
        public frmZ3950 Window
		{
			get { return (frmZ3950)base.Window; }
		}
	}
}

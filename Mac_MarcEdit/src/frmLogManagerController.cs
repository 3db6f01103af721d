/*
 * Serves two sets of tasks in one window: opening, displaying, browsing and deleting a single log
 * file named in txtLogFile, and running a log against a record file through the meedit60 engine to
 * enhance the log, extract changed records, or both. The caller passes the editor through
 * Editor_Window or MarcEditor_Window, which share one field, and can prefill paths with LoadValues
 * or SetString. During processing, the engine's UpdateStatus events are counted to choose the
 * status text. When the window closes, the editor's ReSetHandle receives current_log_file if both
 * are set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Foundation;
using AppKit;
using ObjCRuntime;

using local_api;


namespace Mac_MarcEdit
{
	public partial class frmLogManagerController : NSWindowController
	{
		#region In Variables
		/// <summary>
		/// The one field behind both Editor_Window and MarcEditor_Window, so setting either changes
		/// both.
		/// </summary>
		private frmMarcEditorController pCaller;
		internal frmMarcEditorController Editor_Window
		{
			set{pCaller = value;}
			get{return pCaller;}
		}
        /// <summary>
        /// Set to 0 at the start of each processing run and increased once per UpdateStatus event;
        /// its value selects the status message.
        /// </summary>
        private int event_count = 0;
        public frmMarcEditorController MarcEditor_Window
        {
            get { return pCaller; }
            set { pCaller = value; }
        }

        /// <summary>
        /// Path used in place of the record file when the record field holds "[Current File]".
        /// </summary>
        internal string masked_file;
        internal string current_log_file;
        private void Window_WillClose(object sender, EventArgs e)
        {

            helpers globalib = new helpers();
            // ReSetHandle is called only when an editor is attached and a log path has been
            // recorded.
            if (MarcEditor_Window != null && !String.IsNullOrEmpty(current_log_file))
            {
                MarcEditor_Window.ReSetHandle(current_log_file);
            }
        }
		#endregion
		#region Methods


		private void cmdOpenFile_Activated(object sender, EventArgs e)
		{
			helpers help= new helpers();
			txtLogFile.StringValue = help.OpenDialog(sender, "Open File", "", new string[] { "mlog" }, true);
		}

		private void cmdClose_Activated(object sender, EventArgs e)
		{
			this.Close();
		}

		private void cmdDisplay_Activated(object sender, EventArgs e)
		{
			// Display and Delete run the same two checks: an empty path or a missing file shows a
			// message and stops.
			if (txtLogFile.StringValue.Length == 0){
				helpers help = new helpers();
				help.MessageBox(this, "You must enter a log file.");
				return;
			}
			else if (!System.IO.File.Exists(txtLogFile.StringValue)) {
				helpers help = new helpers();
				help.MessageBox(this, "Log file was not found.");
				return;
			}

			frmResultsController oResults = new frmResultsController();
			oResults.Window.Center();
			oResults.LoadResultsScreen(txtLogFile.StringValue, frmResultsController.LOAD_TYPE.file_type);
			oResults.ShowWindow(this);
		}

		private void cmdDelete_Activated(object sender, EventArgs e)
		{
			if (txtLogFile.StringValue.Length == 0){
				helpers help = new helpers();
				help.MessageBox(this, "You must enter a log file.");
				return;
			}
			else if (!System.IO.File.Exists(txtLogFile.StringValue)) {
				helpers help = new helpers();
				help.MessageBox(this, "Log file was not found.");
				return;
			}

			// Any exception from Delete is ignored, and the confirmation message and window close
			// follow in either case.
			try {
				System.IO.File.Delete(txtLogFile.StringValue);
			}
			catch {
			}

			helpers h_methods = new helpers();
			h_methods.MessageBox(this, "Log file has been deleted.");
			this.Close();
		}

		private void cmdBrowse_Activated(object sender, EventArgs e)
		{
			helpers help = new helpers();
			// A new editor controller is created when none was passed in, so the browse calls
			// below always have one.
			if (Editor_Window == null)
				Editor_Window = new frmMarcEditorController();
			// A directory path is loaded into the editor's browse window; a file path goes to a
			// database browser instead.
			if (help.IsDirectory(txtLogFile.StringValue))
			{
				Editor_Window.LoadBrowseWindow(txtLogFile.StringValue);
				Editor_Window.ShowBrowseWindow();
				this.Close();
			}
			else {
				IList<string> sDBFiles = Editor_Window.GetAnyDatabaseBrowserWindowOpen();
				// With no database browser open, a new BrowseWindow is shown only when
				// LogManagerRecordURL accepts the log path; this window is closed before the new
				// one appears.
				if (sDBFiles.Count == 0){				
					// If there are no browsers open...
					BrowseWindow f_BrsDb = new BrowseWindow();
					if (f_BrsDb.LogManagerRecordURL(txtLogFile.StringValue) == true)
					{
						f_BrsDb.Window.Center();
						this.Window.Close();
						f_BrsDb.ShowWindow(this);
						Editor_Window.ShowBrowseWindow();
					}
				}
				else {
					// If there are browsers open...
					fmrBrowseDatabaseSelectorController opt = new fmrBrowseDatabaseSelectorController();
					opt.Window.Center();
					opt.DatabaseList = sDBFiles;
					opt.RecordLog = txtLogFile.StringValue;
					opt.ShowWindow(this);
				}
			}          
		}

        void CmdOpenLogFile_Activated(object sender, EventArgs e)
        {
            helpers objHelper = new helpers();

            string data_path = "";
            // The dialog starts in the folder saved under the "open" setting, which defaults to
            // the user data path.
            cxmlini.GetSettings(objHelper.XMLPath(),
                              "settings", "open", objHelper.UserDataPath(),
                              ref data_path);
            string[] sExtension = { "log", "txt", "*.*" };

            string fPath = objHelper.OpenDialog(this, "Open Log File",
                                            data_path, sExtension, true);

            this.txtSelectLogFile.StringValue = fPath;
            // After a pick the chosen folder is saved with a trailing separator so the next dialog
            // starts there; a cancelled dialog clears the text field but leaves the setting
            // unchanged.
            if (!String.IsNullOrEmpty(fPath))
            {
                cxmlini.SaveSettings(objHelper.XMLPath(), "settings",
                                "open", Path.GetDirectoryName(fPath) +
                                Path.DirectorySeparatorChar.ToString());
            }
        }

        internal void LoadValues(string logfile = "",
                                string recordfile = "")
        {
            
            txtRecordFile.StringValue = recordfile;
            txtSelectLogFile.StringValue = logfile;
            // The "[current file]" check ignores case; when it matches, the record field and both
            // open buttons are disabled so the user cannot replace the current file.
            if(!String.IsNullOrEmpty(recordfile) &&
                            recordfile.ToLower() == "[current file]")
            {
                txtRecordFile.Enabled = false;
                cmdOpenRecordFile.Enabled = false;
                cmdOpenLogFile.Enabled = false;
            }
        }

        void CmdProcess_Activated(object sender, EventArgs e)
        {
            helpers objHelper = new helpers();
            
            string sLogFile = txtSelectLogFile.StringValue;
            string sRecordFile = txtRecordFile.StringValue;
            string sEnhanced = "";
            string sChangedRecords = "";

            event_count = 0;
            // At least one of the two options must be checked, or processing stops with a message.
            if (ckEnhanceLogs.State == NSCellStateValue.Off &&
                ckExtractRecordsFromLogs.State == NSCellStateValue.Off)
            {
                objHelper.MessageBox(this,
                       "You must select a processing option.", "",
                       false, false);
                return;
            }
            // This comparison is an exact, case-sensitive match with "[Current File]".
            if (sRecordFile == "[Current File]")
            {
                sRecordFile = masked_file;
            }

            meedit60.meedit60 objE = new meedit60.meedit60();
            if (ckExtractRecordsFromLogs.State == NSCellStateValue.On)
            {
                string data_path = "";
                cxmlini.GetSettings(objHelper.XMLPath(),
                              "settings", "save", objHelper.UserDataPath(),
                              ref data_path);
                string[] sExtension = { "mrk", "txt", "*.*" };

                // Cancelling the save dialog returns before the engine runs; the folder is saved
                // without a trailing separator, so "/data/out.mrk" stores "/data".
                string fPath = objHelper.SaveDialog(this.Window, "Save File: Changed Records",
                                            data_path, sExtension);
                if (String.IsNullOrEmpty(fPath))
                    return;

                sChangedRecords = fPath; ;
                cxmlini.SaveSettings(objHelper.XMLPath(), "settings",
                                "save", fPath.Substring(0, fPath.LastIndexOf(
                                Path.DirectorySeparatorChar)));
            }

            // The field list is passed only when enhancement is checked; otherwise sEnhanced stays
            // an empty string, as sChangedRecords does when extraction is off.
            if (ckEnhanceLogs.State == NSCellStateValue.On)
            {
                sEnhanced = txtEnhancedLogsFields.StringValue;
            }

            // A new engine object is created on each run, so this subscription does not pile up
            // across runs.
            objE.UpdateStatus += ObjE_UpdateStatus1;
            objE.ProcessLog(ref sLogFile,
                           ref sRecordFile,
                           ref sChangedRecords,
                           ref sEnhanced);
            // The completion message follows the return of ProcessLog, after which the status
            // label is cleared.
            objHelper.MessageBox(this,
                            "Log Management Process has completed.", "",
                            false, false);
            lbStatus.StringValue = "";
            objHelper.DoEvents();
        }

        /// <summary>
        /// Maps the nth status event to a message: the first reports pre-processing, the second
        /// depends on the enhancement checkbox, the third reports enhancements, and any later event
        /// clears the label. With extraction only, two events show "Pre-Processing
        /// Completed...Processing Log." then "Changed Records Extracted."
        /// </summary>
        private void ObjE_UpdateStatus1(object sender, EventArgs e)
        {
            helpers fHelper = new helpers();
            event_count++;
            switch (event_count)
            {
                case 1:
                    lbStatus.StringValue = "Pre-Processing Completed...Processing Log.";
                    break;
                case 2:
                    if (ckEnhanceLogs.State == NSCellStateValue.On)
                    {
                        lbStatus.StringValue = "Log Processing Completed...Wrapping up Log Enhancement.";
                    }else {

                        lbStatus.StringValue = "Changed Records Extracted.";
                    }
                    break;
                case 3:
                    lbStatus.StringValue = "Log Enhancements Completed.";
                    break;
                default:
                    lbStatus.StringValue = "";
                    break;
            }
            fHelper.DoEvents();
        }

        /// <summary>
        /// Works like the log file picker but offers mrk and txt files and fills the record field;
        /// it reads and writes the same "open" setting.
        /// </summary>
        void CmdOpenRecordFile_Activated(object sender, EventArgs e)
        {
            helpers objHelper = new helpers();

            string data_path = "";
            cxmlini.GetSettings(objHelper.XMLPath(),
                              "settings", "open", objHelper.UserDataPath(),
                              ref data_path);
            string[] sExtension = { "mrk", "txt", "*.*" };

            string fPath = objHelper.OpenDialog(this, "Open Log File",
                                            data_path, sExtension, true);

            txtRecordFile.StringValue = fPath;
            if (!String.IsNullOrEmpty(fPath))
            {
                cxmlini.SaveSettings(objHelper.XMLPath(), "settings",
                                "open", Path.GetDirectoryName(fPath) +
                                Path.DirectorySeparatorChar.ToString());
            }
        }

        /// <summary>
        /// Fills both path fields like LoadValues, but never disables any control.
        /// </summary>
        public void SetString(string logfile = "",
                                string recordfile = "")
        {
            this.txtSelectLogFile.StringValue = logfile;
            this.txtRecordFile.StringValue = recordfile;

        }
		#endregion
		#region Constructors
		// Called when created from unmanaged code
		public frmLogManagerController(IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmLogManagerController(NSCoder coder) : base (coder)
		{
		}
		
		// Call to load from the XIB/NIB file
		public frmLogManagerController() : base("frmLogManager")
		{
		}
		

		#endregion
		
		//strongly typed window accessor
		public new frmLogManager Window {
			get {
				return (frmLogManager)base.Window;
			}
		}

		/// <summary>
		/// Attaches all button handlers and the WillClose hook that passes the log path back to the
		/// editor.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			cmdBrowse.Activated += new EventHandler(cmdBrowse_Activated);
			cmdClose.Activated += new EventHandler(cmdClose_Activated);
			cmdDelete.Activated += new EventHandler(cmdDelete_Activated);
			cmdDisplay.Activated += new EventHandler(cmdDisplay_Activated);
			cmdOpenFile.Activated += new EventHandler(cmdOpenFile_Activated);

            // cmdOpen Activated
            cmdOpenLogFile.Activated += CmdOpenLogFile_Activated;

            // cmdOpenRecords activated
            cmdOpenRecordFile.Activated += CmdOpenRecordFile_Activated;

            // cmdProcess Activated
            cmdProcess.Activated += CmdProcess_Activated;

            //helpers
            Window.WillClose += Window_WillClose;

			helpers help = new helpers();
			help.SizeLabels(this.Window, null);
		}
	}
}

using System;

using Foundation;
using AppKit;
using System.IO;

namespace Mac_MarcEdit
{
	public partial class frmLogManagerController : NSWindowController
	{
        private frmMarcEditorController pCaller;
        private int event_count = 0;
        public frmMarcEditorController MarcEditor_Window
        {
            get { return pCaller; }
            set { pCaller = value; }
        }

        internal string masked_file;
        internal string current_log_file;
        private void Window_WillClose(object sender, EventArgs e)
        {

            helpers globalib = new helpers();
            if (MarcEditor_Window != null && !String.IsNullOrEmpty(current_log_file))
            {
                MarcEditor_Window.ReSetHandle(current_log_file);
            }
        }

        #region Constructors
		
		// Called when created from unmanaged code
		public frmLogManagerController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmLogManagerController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Call to load from the XIB/NIB file
		public frmLogManagerController () : base ("frmLogManager")
		{
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion
		
		//strongly typed window accessor
		public new frmLogManager Window {
			get {
				return (frmLogManager)base.Window;
			}
		}

        
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // cmdOpen Activated
            cmdOpenLogFile.Activated += CmdOpenLogFile_Activated;

            // cmdOpenRecords activated
            cmdOpenRecordFile.Activated += CmdOpenRecordFile_Activated;

            // cmdProcess Activated
            cmdProcess.Activated += CmdProcess_Activated;

            // cmdClose
            cmdClose.Activated += CmdClose_Activated;

            //helpers
            Window.WillClose += Window_WillClose;

            helpers fHelper = new helpers();
            fHelper.SizeLabels(this.Window, null);
        }

        void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        void CmdOpenLogFile_Activated(object sender, EventArgs e)
        {
            helpers objHelper = new helpers();

            string data_path = "";
            cxmlini.GetSettings(objHelper.XMLPath(),
                              "settings", "open", objHelper.UserDataPath(),
                              ref data_path);
            string[] sExtension = { "log", "txt", "*.*" };

            string fPath = objHelper.OpenDialog(this, "Open Log File",
                                            data_path, sExtension, true);

            this.txtSelectLogFile.StringValue = fPath;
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
            if (ckEnhanceLogs.State == NSCellStateValue.Off &&
                ckExtractRecordsFromLogs.State == NSCellStateValue.Off)
            {
                objHelper.MessageBox(this,
                       "You must select a processing option.", "",
                       false, false);
                return;
            }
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

                string fPath = objHelper.SaveDialog(this.Window, "Save File: Changed Records",
                                            data_path, sExtension);

                sChangedRecords = fPath; ;
                cxmlini.SaveSettings(objHelper.XMLPath(), "settings",
                                "save", fPath.Substring(0, fPath.LastIndexOf(
                                Path.DirectorySeparatorChar)));
            }

            if (ckEnhanceLogs.State == NSCellStateValue.On)
            {
                sEnhanced = txtEnhancedLogsFields.StringValue;
            }

            objE.UpdateStatus += ObjE_UpdateStatus1;
            objE.ProcessLog(ref sLogFile,
                           ref sRecordFile,
                           ref sChangedRecords,
                           ref sEnhanced);
            objHelper.MessageBox(this,
                            "Log Management Process has completed.", "",
                            false, false);
            lbStatus.StringValue = "";
            objHelper.DoEvents();
        }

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

        public void SetString(string logfile = "",
                                string recordfile = "")
        {
            this.txtSelectLogFile.StringValue = logfile;
            this.txtRecordFile.StringValue = recordfile;

        }
		
	}
}

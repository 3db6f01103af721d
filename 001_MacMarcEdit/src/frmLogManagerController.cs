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
		/// The editor that opened this window; the browse action depends on it.
		/// </summary>
		private frmMarcEditorController pCaller;
		internal frmMarcEditorController Editor_Window
		{
			set{pCaller = value;}
			get{return pCaller;}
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

		/// <summary>
		/// A failed delete is ignored, so the success message appears even when the file still
		/// exists.
		/// </summary>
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

			try {
				System.IO.File.Delete(txtLogFile.StringValue);
			}
			catch {
			}

			helpers h_methods = new helpers();
			h_methods.MessageBox(this, "Log file has been deleted.");
			this.Close();
		}

		/// <summary>
		/// A directory is loaded into the editor's browse window; a file opens a new browser when
		/// none are open, otherwise the user picks from the open ones.
		/// </summary>
		private void cmdBrowse_Activated(object sender, EventArgs e)
		{
			helpers help = new helpers();
			if (help.IsDirectory(txtLogFile.StringValue))
			{
				Editor_Window.LoadBrowseWindow(txtLogFile.StringValue);
				Editor_Window.ShowBrowseWindow();
				this.Close();
			}
			else {
				IList<string> sDBFiles = Editor_Window.GetAnyDatabaseBrowserWindowOpen();
				if (sDBFiles.Count == 0){				
					// If there are no browsers open...
					BrowseWindow f_BrsDb = new BrowseWindow();
					if (f_BrsDb.LogManagerRecordURL(txtLogFile.StringValue) == true)
					{
						f_BrsDb.Window.Center();
						// This window is closed before the browser is shown, so the browser is not
						// tied to this window's lifetime.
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

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			cmdBrowse.Activated += new EventHandler(cmdBrowse_Activated);
			cmdClose.Activated += new EventHandler(cmdClose_Activated);
			cmdDelete.Activated += new EventHandler(cmdDelete_Activated);
			cmdDisplay.Activated += new EventHandler(cmdDisplay_Activated);
			cmdOpenFile.Activated += new EventHandler(cmdOpenFile_Activated);

			helpers help = new helpers();
			help.SizeLabels(this.Window, null);
		}
	}
}

/*
 * Lists open record browsers by name and opens a record log in the chosen one. The caller sets
 * DatabaseList, which fills the table, and RecordLog. On Open, the selected row indexes
 * DatabaseList, the open BrowseWindow whose RecordLog equals that name is found, and it is asked
 * to load RecordLog.
 */
using System;
using System.Collections.Generic;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class fmrBrowseDatabaseSelectorController : NSWindowController
	{
		private IList<string> pDatabaseList;
		private string pRecordLog = "";

		/// <summary>
		/// Setting refills the table in list order, so a row number indexes the list;
		/// tableController is made in AwakeFromNib, so the window must be loaded first.
		/// </summary>
		public IList<string> DatabaseList
		{
			get { return pDatabaseList; }
			set
			{
				pDatabaseList = value;
				tableController.ClearItems();
				foreach (string sDatabase in pDatabaseList)
					tableController.Add(new TObject(sDatabase));
			}
		}

		public string RecordLog
		{
			get { return pRecordLog; }
			set { pRecordLog = value; }
		}

		#region Constructors
		// Called when created from unmanaged code
		public fmrBrowseDatabaseSelectorController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public fmrBrowseDatabaseSelectorController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public fmrBrowseDatabaseSelectorController () : base ("fmrBrowseDatabaseSelector")
		{
		}
		#endregion

		//strongly typed window accessor
		public new fmrBrowseDatabaseSelector Window
		{
			get { return (fmrBrowseDatabaseSelector)base.Window; }
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			cmdClose.Activated += CmdClose_Activated;
			cmdOpen.Activated += CmdOpen_Activated;
			tableController = new TableController(tblDatabases);

			helpers h = new helpers();
			h.SizeLabels(this.Window, null);
		}

		TableController tableController;

		/// <summary>
		/// Opens the record log in the browser chosen in the list.
		/// </summary>
		private void CmdOpen_Activated (object sender, EventArgs e)
		{
			helpers objHelper = new helpers();
			if (tblDatabases.SelectedRow < 0)
			{
				objHelper.MessageBox(this, "Select a browser.");
				return;
			}
			string sDatabase = pDatabaseList[(int)tblDatabases.SelectedRow];
			BrowseWindow objBrowser = BrowseWindow.OpenBrowsers.Find(b => b.RecordLog == sDatabase);
			// If no open browser has that name, or it finds no records and shows its own message,
			// this selector stays open.
			if (objBrowser != null && objBrowser.LogManagerRecordURL(pRecordLog))
			{
				objBrowser.ShowWindow(this);
				this.Close();
			}
		}

		private void CmdClose_Activated (object sender, EventArgs e)
		{
			this.Close ();
		}
	}
}

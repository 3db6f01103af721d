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

		public IList<string> DatabaseList
		{
			get { return pDatabaseList; }
			set { pDatabaseList = value; }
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

			helpers h = new helpers();
			h.SizeLabels(this.Window, null);
		}

		private void CmdClose_Activated (object sender, EventArgs e)
		{
			this.Close ();
		}
	}
}

using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class BrowseWindow : NSWindowController
	{
		/// <summary>
		/// Opens the browser on the records that the log (or record file) at path names; false
		/// when there is nothing to show.
		/// </summary>
		public bool LogManagerRecordURL(string path)
		{
			throw new NotImplementedException();
		}

		#region Constructors
		// Called when created from unmanaged code
		public BrowseWindow (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public BrowseWindow (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public BrowseWindow () : base ("frmBrowse")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmBrowse Window
		{
			get { return (frmBrowse)base.Window; }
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

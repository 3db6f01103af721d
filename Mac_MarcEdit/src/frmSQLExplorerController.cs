using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmSQLExplorerController : NSWindowController
	{
		#region Constructors
		// Called when created from unmanaged code
		public frmSQLExplorerController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmSQLExplorerController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmSQLExplorerController () : base ("frmSQLExplorer")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmSQLExplorer Window
		{
			get { return (frmSQLExplorer)base.Window; }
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

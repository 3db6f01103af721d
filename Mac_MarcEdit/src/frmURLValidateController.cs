using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmURLValidateController : NSWindowController
	{
		#region Constructors
		// Called when created from unmanaged code
		public frmURLValidateController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmURLValidateController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmURLValidateController () : base ("frmURLValidate")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmURLValidate Window
		{
			get { return (frmURLValidate)base.Window; }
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

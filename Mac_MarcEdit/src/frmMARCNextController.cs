using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmMARCNextController : NSWindowController
	{
		#region Constructors
		// Called when created from unmanaged code
		public frmMARCNextController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmMARCNextController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmMARCNextController () : base ("frmMARCNext")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmMARCNext Window
		{
			get { return (frmMARCNext)base.Window; }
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

using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmCharacterDetectionController : NSWindowController
	{
		#region Constructors
		// Called when created from unmanaged code
		public frmCharacterDetectionController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmCharacterDetectionController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmCharacterDetectionController () : base ("frmCharacterDetection")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmCharacterDetection Window
		{
			get { return (frmCharacterDetection)base.Window; }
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

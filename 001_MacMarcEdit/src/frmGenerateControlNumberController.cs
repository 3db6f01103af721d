using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmGenerateControlNumberController : NSWindowController
	{
		private frmMarcEditorController pCaller;

		public frmMarcEditorController MarcEditor_Window
		{
			get { return pCaller; }
			set { pCaller = value; }
		}

		#region Constructors
		// Called when created from unmanaged code
		public frmGenerateControlNumberController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmGenerateControlNumberController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmGenerateControlNumberController () : base ("frmGenerateControlNumber")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmGenerateControlNumber Window
		{
			get { return (frmGenerateControlNumber)base.Window; }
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

using System;
using System.Collections;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmJumpListController : NSWindowController
	{
		private frmMarcEditorController pCaller;
		private ArrayList penums;

		public frmMarcEditorController MarcEditor_Window
		{
			get { return pCaller; }
			set { pCaller = value; }
		}

		public ArrayList enums
		{
			get { return penums; }
			set { penums = value; }
		}

		#region Constructors
		// Called when created from unmanaged code
		public frmJumpListController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmJumpListController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmJumpListController () : base ("frmJumpList")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmJumpList Window
		{
			get { return (frmJumpList)base.Window; }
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

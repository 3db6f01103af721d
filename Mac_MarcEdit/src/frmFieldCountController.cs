using System;
using System.Collections;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmFieldCountController : NSWindowController
	{
		private frmMarcEditorController pCaller;
		private ArrayList pFieldCount;

		public frmMarcEditorController MarcEditor_Window
		{
			get { return pCaller; }
			set { pCaller = value; }
		}

		public ArrayList FieldCount
		{
			get { return pFieldCount; }
			set { pFieldCount = value; }
		}

		#region Constructors
		// Called when created from unmanaged code
		public frmFieldCountController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmFieldCountController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmFieldCountController () : base ("frmFieldCount")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmFieldCount Window
		{
			get { return (frmFieldCount)base.Window; }
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			cmdClose.Activated += CmdClose_Activated;
			// The report lines are given before the window is first used.
			if (pFieldCount != null)
			{
				txtFieldCount.Value = String.Join("\n", (string[])pFieldCount.ToArray(typeof(string)));
			}

			helpers h = new helpers();
			h.SizeLabels(this.Window, null);
		}

		private void CmdClose_Activated (object sender, EventArgs e)
		{
			this.Close ();
		}
	}
}

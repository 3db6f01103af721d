using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmGenerateCuttersController : NSWindowController
	{
		public enum Cutter_Type
		{
			lc,
			sanborn
		}

		private frmMarcEditorController pCaller;
		private Cutter_Type pCutter = Cutter_Type.lc;

		public frmMarcEditorController MarcEditor_Window
		{
			get { return pCaller; }
			set { pCaller = value; }
		}

		public Cutter_Type myCutter
		{
			get { return pCutter; }
			set { pCutter = value; }
		}

		#region Constructors
		// Called when created from unmanaged code
		public frmGenerateCuttersController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmGenerateCuttersController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmGenerateCuttersController () : base ("frmGenerateCutters")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmGenerateCutters Window
		{
			get { return (frmGenerateCutters)base.Window; }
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

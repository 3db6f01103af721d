using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmOpenRefineController : NSWindowController
	{
		/// <summary>
		/// Chooses between import and export.
		/// </summary>
		public void SetRadioValue(NSCellStateValue importState, NSCellStateValue exportState)
		{
			rdImport.State = importState;
			rdExport.State = exportState;
		}

		#region Constructors
		// Called when created from unmanaged code
		public frmOpenRefineController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmOpenRefineController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmOpenRefineController () : base ("frmOpenRefine")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmOpenRefine Window
		{
			get { return (frmOpenRefine)base.Window; }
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

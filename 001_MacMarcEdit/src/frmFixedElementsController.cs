using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmFixedElementsController : NSWindowController
	{
		public enum ActionItems
		{
			Book,
			Sound,
			Visual,
			Score,
			Serial,
			ER,
			Map,
			Mixed,
			Edit
		}

		private frmMarcEditorController pCaller;
		private string pField = "";

		public frmMarcEditorController MarcEditor_Window
		{
			get { return pCaller; }
			set { pCaller = value; }
		}

		public string gfield
		{
			get { return pField; }
			set { pField = value; }
		}

		/// <summary>
		/// Fills the window with the fixed-length data of fieldLine, or with the blank template of
		/// the material type when fieldLine is empty; ldr is the record's leader.
		/// </summary>
		public void LoadData(string fieldLine, ActionItems type, string ldr)
		{
			throw new NotImplementedException();
		}

		#region Constructors
		// Called when created from unmanaged code
		public frmFixedElementsController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmFixedElementsController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmFixedElementsController () : base ("frmFixedElements")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmFixedElements Window
		{
			get { return (frmFixedElements)base.Window; }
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

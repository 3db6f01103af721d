using System;
using System.Collections;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmBuildNewFieldController : NSWindowController
	{
		private frmMarcEditorController pCaller;
		private frmTaskEditorController pTEditor;
		private int pTaskIndex = -1;
		private bool pSuppressMessages = false;

		public frmMarcEditorController MarcEditor_Window
		{
			get { return pCaller; }
			set { pCaller = value; }
		}

		public frmTaskEditorController TaskEditor_Window
		{
			get { return pTEditor; }
			set { pTEditor = value; }
		}

		public int TaskIndex
		{
			get { return pTaskIndex; }
			set { pTaskIndex = value; }
		}

		public bool SuppressMessages
		{
			get { return pSuppressMessages; }
			set { pSuppressMessages = value; }
		}

		/// <summary>
		/// Fills the window from a BUILDNEWFIELD task (PATTERN, ESCAPEDATA, REPLACEDATA and, when
		/// present, ADDIFNOTPRESENT and ALWAYSADD); brun runs it on MarcEditor_Window at once.
		/// </summary>
		public void PopulateBuildNewFieldTask(Hashtable perms, bool brun)
		{
			throw new NotImplementedException();
		}

		#region Constructors
		// Called when created from unmanaged code
		public frmBuildNewFieldController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmBuildNewFieldController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmBuildNewFieldController () : base ("frmBuildNewField")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmBuildNewField Window
		{
			get { return (frmBuildNewField)base.Window; }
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

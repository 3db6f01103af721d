using System;
using System.IO;

using Foundation;
using AppKit;

namespace Mac_MarcEdit {
	public partial class frmResultsController : NSWindowController {

		/// <summary>
		/// Chooses whether LoadResultsScreen treats its argument as a file path or as the text
		/// itself.
		/// </summary>
		public enum LOAD_TYPE {
			file_type = 0,
			message_type = 1
		}

		// Called when created from unmanaged code
		public frmResultsController (IntPtr handle) : base (handle) {}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmResultsController (NSCoder coder) : base (coder) {}

		// Called when created directly from a XIB file
		public frmResultsController () : base ("frmResults") {}

		

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			this.txtResultsView.Value = "Loading Results...";

			//event handler
			cmdClose.Activated += new EventHandler(CmdClose_Activated);

			helpers xoHelper = new helpers ();
			xoHelper.SizeLabels (this.Window);
		}

		void CmdClose_Activated (object sender, EventArgs e)
		{
			this.Close ();
		}

		public void LoadResultsScreen (String sSource, LOAD_TYPE ltype)
		{
			if (ltype == LOAD_TYPE.file_type) {
				// File contents are read as UTF-8.
				StreamReader oRead = new StreamReader (sSource, System.Text.Encoding.UTF8);
				this.txtResultsView.Value = oRead.ReadToEnd ();
				oRead.Close ();
			} else {
				this.txtResultsView.Value = sSource;
			}
		}

		public void AppendText (String sText)
		{
			// Rebuilds the whole text each call, so appending costs grow with the content shown.
			this.txtResultsView.Value = this.txtResultsView.Value + sText;
		}

		public string StringValue ()
		{
			return this.txtResultsView.Value;
		}

		public void SetStringValue (String s)
		{
			this.txtResultsView.Value = s;
		}


		//strongly typed window accessor
		public new frmResults Window {
			get { return (frmResults)base.Window; }
		}
	}

	[Register ("frmResults")]
	public class frmResults : NSWindow {

		// Called when created from unmanaged code
		public frmResults (IntPtr handle) : base (handle) {}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmResults (NSCoder coder) : base (coder) {}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}

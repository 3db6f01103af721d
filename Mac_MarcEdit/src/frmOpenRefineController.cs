/*
 * Drives a window that converts between a MARC mnemonic file and OpenRefine data, in either
 * direction. AwakeFromNib connects each button to its handler. The two radio buttons are kept
 * exclusive by hand through SetRadioValue. The source, destination and process handlers then read
 * rdImport's state to choose the file extensions and the direction of conversion. The chosen paths
 * exist only in the two text fields, so CmdProcess reads them back, checks them and passes them to
 * FormatHandler.OpenRefine. It then reports either objError or success in a message box.
 */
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
			// Both states are set together so that at most one button shows as on. Every handler
			// tests only rdImport, so a window with both buttons off behaves as export.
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
			// The cast assumes the window loaded from the nib is a frmOpenRefine; any other window
			// class makes this getter throw InvalidCastException.
			get { return (frmOpenRefine)base.Window; }
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			// Handlers are attached here rather than in a constructor because outlets are
			// connected only once the nib has been loaded.
			cmdClose.Activated += CmdClose_Activated;
			rdImport.Activated += RdImport_Activated;
			rdExport.Activated += RdExport_Activated;
			cmdSource.Activated += CmdSource_Activated;
			cmdDestination.Activated += CmdDestination_Activated;
			cmdProcess.Activated += CmdProcess_Activated;

			helpers h = new helpers();
			h.SizeLabels(this.Window, null);
		}

		private void CmdClose_Activated (object sender, EventArgs e)
		{
			this.Close ();
		}

		private void RdImport_Activated (object sender, EventArgs e)
		{
			SetRadioValue(NSCellStateValue.On, NSCellStateValue.Off);
		}

		private void RdExport_Activated (object sender, EventArgs e)
		{
			SetRadioValue(NSCellStateValue.Off, NSCellStateValue.On);
		}

		// Import reads an OpenRefine TSV file; export reads a MARC mnemonic file.
		private void CmdSource_Activated (object sender, EventArgs e)
		{
			helpers objHelper = new helpers();
			// Export is the default, so when rdImport is not on the dialog offers the mnemonic
			// list.
			string[] extensions = new string[3] { "mrk", "txt", "." };
			if (rdImport.State == NSCellStateValue.On)
			{
				extensions = new string[3] { "tsv", "txt", "." };
			}

			string sPath = objHelper.OpenDialog(this, "Open File", "", extensions, true);
			// A blank path leaves the field's earlier value in place.
			if (sPath.Trim().Length > 0)
			{
				txtSource.StringValue = sPath;
			}
		}

		// Import writes a MARC mnemonic file; export writes JSON, or TSV when the name ends in .tsv.
		private void CmdDestination_Activated (object sender, EventArgs e)
		{
			helpers objHelper = new helpers();
			string[] extensions = new string[3] { "json", "tsv", "." };
			if (rdImport.State == NSCellStateValue.On)
			{
				extensions = new string[2] { "mrk", "." };
			}

			string sPath = objHelper.SaveDialog(this.Window, "Save File", "", extensions);
			if (sPath.Trim().Length > 0)
			{
				txtDestination.StringValue = sPath;
			}
		}

		private void CmdProcess_Activated (object sender, EventArgs e)
		{
			helpers objHelper = new helpers();
			string sSource = txtSource.StringValue.Trim();
			string sDest = txtDestination.StringValue.Trim();

			// The source must exist on disk, but the destination is only checked for being
			// non-blank.
			if (!System.IO.File.Exists(sSource))
			{
				objHelper.MessageBox(this, "Please select a source file.", "OpenRefine", false, false);
				return;
			}

			if (sDest.Length == 0)
			{
				objHelper.MessageBox(this, "Please select a destination file.", "OpenRefine", false, false);
				return;
			}

			FormatHandler.OpenRefine objF = new FormatHandler.OpenRefine();
			Exception objError = null;
			try
			{
			if (rdImport.State == NSCellStateValue.On)
			{
				objF.ImportData(sSource, sDest, ref objError);
			}
			else
			{
				FormatHandler.OpenRefine.ExportFormats type = FormatHandler.OpenRefine.ExportFormats.JSON;
				// The test ignores case and looks only at the last extension, so "out.TSV" selects
				// TSV while "out.tsv.json" selects JSON.
				if (sDest.ToLower().EndsWith(".tsv"))
					type = FormatHandler.OpenRefine.ExportFormats.TSV;
				objF.ExportData(sSource, sDest, ref objError, type);
			}
			}
			catch
			{
				// ImportData and ExportData set objError before they throw; it is shown below.
			}

			// The success message appears whenever objError is still null after the call.
			if (objError != null)
			{
				objHelper.MessageBox(this, "The process did not complete: " + objError.Message, "OpenRefine", false, false);
			}
			else
			{
				objHelper.MessageBox(this, "Process has completed.  Results saved to: " + sDest, "OpenRefine", false, false);
			}
		}
	}
}

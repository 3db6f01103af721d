/*
 * Runs a two-panel deduplication window. AwakeFromNib wires the handlers and fills the preset
 * combos, and those combos copy their presets into the text fields that CmdProcess_Activated
 * actually reads. The Next button shows Panel2 only after an output path and at least one source
 * exist. Processing gathers all sources into one temp file, reverses it when the last duplicate
 * should be kept, runs meedit60 DedupRecords with the control field, tie-break and confidence, and
 * then writes the result either as .mrc or as a plain copy.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;

using Foundation;
using AppKit;

namespace Mac_MarcEdit {
	public partial class frmDuplicateController : NSWindowController {

		// Called when created from unmanaged code
		public frmDuplicateController (IntPtr handle) : base (handle) {}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmDuplicateController (NSCoder coder) : base (coder) {}

		// Called when created directly from a XIB file
		public frmDuplicateController () : base ("frmDuplicate") {}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			// The handlers are attached here, after base.AwakeFromNib, because the outlets are
			// bound only once the nib has loaded.
			cmdNext.Activated += new EventHandler(CmdNext_Activated);
			cmdCancel.Activated += new EventHandler(CmdCancel_Activated);
			cmdClose.Activated += new EventHandler(CmdClose_Activated);
			cmdProcess.Activated += new EventHandler(CmdProcess_Activated);
			cmdOpenFiles.Activated += new EventHandler(CmdOpenFiles_Activated);
			cmdSaveFile.Activated += new EventHandler(CmdSaveFile_Activated);
			cmbControlField.Activated += new EventHandler(CmbControlField_Activated);
			cmbDedupField.Activated += new EventHandler(CmbDedupField_Activated);
			ckSaveDedups.Activated += new EventHandler(CkSaveDedups_Activated);

			// The items the nib held.
			foreach (string sItem in new string[] { "Custom", "001", "020$a", "022$a", "245$a" })
				cmbControlField.Add (NSObject.FromObject (sItem));
			// Item order must stay in step with the index switch in CmbDedupField_Activated: index
			// 2, "Newest (005)", becomes the text "005".
			foreach (string sItem in new string[] { "First record", "Last record", "Newest (005)" })
				cmbDedupField.Add (NSObject.FromObject (sItem));
			// Index 0..6 maps to 95..65 in the confidence switch of CmdProcess_Activated, so
			// reordering these items changes the level that is sent.
			foreach (string sItem in new string[] { "95%", "90%", "85%", "80%", "75%", "70%", "65%" })
				cmbConfidenceLevel.Add (NSObject.FromObject (sItem));

			helpers xoHelper = new helpers();
			xoHelper.SizeLabels (this.Window);
		}

		void CkSaveDedups_Activated (object sender, EventArgs e)
		{
			// Unchecking clears the path, and the text is still passed to DedupRecords, so an
			// empty string is what goes through then.
			if (ckSaveDedups.State == NSCellStateValue.On) {
				txtSaveDedups.Enabled = true;
				cmdSaveDedup.Enabled = true;
			} else {
				txtSaveDedups.Enabled = false;
				txtSaveDedups.StringValue = "";
				cmdSaveDedup.Enabled = false;
			}

		}

		void CmdProcess_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			string tmpSourceFile = oHelper.GenerateTempFile();
			string tmpOutputFile = oHelper.GenerateTempFile();
			string tmpMergeFile = String.Empty;
			string field = String.Empty;
			string dedup_fields = String.Empty;

			ArrayList distinctScreenFields = new ArrayList();
			ArrayList screenFields = new ArrayList();

			if (!String.IsNullOrEmpty (txtControlField.StringValue))
				field = txtControlField.StringValue;

			// The "=" prefix is needed for the "=last" and "=first" comparisons further down;
			// typing "005" sends "=005".
			if (!String.IsNullOrEmpty (txtDedupField.StringValue))
				dedup_fields = "=" + txtDedupField.StringValue;

			if (String.IsNullOrEmpty (txtControlField.StringValue)) {
				oHelper.MessageBox (sender, "Control field value cannot be left blank.", "Dedup Criteria Undefined");
				return;
			}

			if (cmbSourceFile.Count > 0) {
				// Only the first source decides the mode for all of them: with "a.mrc" and "b.mrk"
				// both files are joined as binary MARC.
				if (cmbSourceFile.GetItem ((nint)0).ToString ().EndsWith (".mrc")) {
					int del_rec = 0;
					string outputFile = oHelper.GenerateTempFile ();
					mengine60.mengine60 oEngine = oHelper.CreateMARCEngine ();
					string infiles = String.Empty;
					for (int i = 0; i < cmbSourceFile.Count; i++) {
						infiles += cmbSourceFile.GetItem ((nint)i).ToString () + "|";
					}
					// The paths are joined with "|" and the trailing one is trimmed, so
					// "a.mrc|b.mrc|" becomes "a.mrc|b.mrc".
					infiles = infiles.TrimEnd ("|".ToCharArray ());

					oEngine.Join_MARCFile (ref infiles, ref outputFile);
					// ReadMarc turns the joined binary file into tmpSourceFile, which is the input
					// for DedupRecords.
					oEngine.ReadMarc (ref outputFile, ref tmpSourceFile, out del_rec);
				} else {
					for (int i = 0; i < cmbSourceFile.Count; i++) {
						// Each text source is appended to the same temp file in combo order, so
						// earlier sources come first.
						CopyStream (tmpSourceFile, cmbSourceFile.GetItem ((nint)i).ToString ());
					}
				}
			}

			int rec_count = 0;
			string outFile = String.Empty;
			meedit60.meedit60 oEdit = new meedit60.meedit60 ();
			// This starting value is always overwritten by the checkbox test below.
			meedit60.meedit60.DedupOptions joiner = meedit60.meedit60.DedupOptions.SaveDuplicates;

			//Joiner?
			if (ckSaveDedups.State == NSCellStateValue.On) {
				joiner = meedit60.meedit60.DedupOptions.SaveDuplicates;
			} else {
				joiner = meedit60.meedit60.DedupOptions.NoDuplicatesFile;
			}

			bool fuzzy_match = false;
			if (ckFuzzyMatch.State == NSCellStateValue.On) {
				fuzzy_match = true;
			}


			bool reverse = false;
			// To keep the last record, the input is reversed so that the dedup keeps the first one
			// it meets, which is the original last. The pre-reverse temp file is deleted, and the
			// tie-break is cleared so DedupRecords gets an empty string.
			if (dedup_fields.ToLower () == "=last") {
				string sInput = tmpSourceFile;
				tmpSourceFile = oEdit.ReverseOrder (ref tmpSourceFile, true);
				reverse = true;
				dedup_fields = "";
				try {
					System.IO.File.Delete (sInput);
				} catch {}
			} else if (dedup_fields.ToLower () == "=first") {
				dedup_fields = "";
			}

			int cLevel = 0;

			#region Confidencelevel
			// When nothing is selected the index is -1, which falls to default and sends level 0.
			switch((int)cmbConfidenceLevel.SelectedIndex) {
			case 0:
				cLevel = 95;
				break;
			case 1:
				cLevel = 90;
				break;
			case 2:
				cLevel = 85;
				break;
			case 3:
				cLevel = 80;
				break;
			case 4:
				cLevel = 75;
				break;
			case 5:
				cLevel = 70;
				break;
			case 6:
				cLevel = 65;
				break;
			default:
				cLevel = 0;
				break;
			}
			#endregion Confidencelevel

			// DedupRecords returns the path of its output and sets rec_count through the ref.
			outFile = oEdit.DedupRecords (tmpSourceFile, this.txtSaveDedups.StringValue, field, dedup_fields, joiner, ref rec_count, fuzzy_match, cLevel);

			// The order is reversed back only when records came out, which restores the original
			// order; the intermediate file is then deleted.
			if (rec_count > 0 & reverse) {
				string sInput = outFile;
				outFile = oEdit.ReverseOrder (ref outFile, true);
				try {
					System.IO.File.Delete (sInput);
				} catch {}
			}

			if (cmbSourceFile.Count > 0) {
				// A .mrc target is converted from mnemonic output by ReadMnemonic; any other name
				// gets a byte copy that overwrites an existing file.
				if (this.txtSaveFile.StringValue.EndsWith (".mrc")) {
					mengine60.mengine60 oEngine = oHelper.CreateMARCEngine ();
					int del_rec = 0;
					string output = this.txtSaveFile.StringValue;
					oEngine.ReadMnemonic (ref outFile, ref output, out del_rec);
				} else {
					File.Copy (outFile, this.txtSaveFile.StringValue, true);
				}

				oHelper.MessageBox (sender, "Files have been processed.", "Record Deduplication Complete.");
			}
		}

		/// <summary>
		/// The destination comes first. The whole source is appended plus a newline, read and
		/// written as code page 1252.
		/// </summary>
		private void CopyStream (string sdestination, String ssource)
		{
			StreamReader xoReader = new StreamReader (ssource, Encoding.GetEncoding (1252));
			StreamWriter xoWriter = new StreamWriter (sdestination, true, Encoding.GetEncoding (1252));
			xoWriter.WriteLine (xoReader.ReadToEnd ());
			xoWriter.Flush ();
			xoReader.Close ();
			xoWriter.Close ();
		}

		void CmbDedupField_Activated (object sender, EventArgs e)
		{
			// The uint cast turns -1 into a huge value, so no selection lands in default and
			// clears the field.
			switch((uint)this.cmbDedupField.SelectedIndex) {
			case 0:
				txtDedupField.StringValue = "first";
				break;
			case 1:
				txtDedupField.StringValue = "last";
				break;
			case 2:
				txtDedupField.StringValue = "005";
				break;
			default:
				txtDedupField.StringValue = "";
				break;
			}
		}

		void CmbControlField_Activated (object sender, EventArgs e)
		{
			switch((uint)this.cmbControlField.SelectedIndex) {
			case 0:
				txtControlField.StringValue = "";
				break;
			case 1:
				// The "001" preset also matches 019$a; fields are separated by "|".
				txtControlField.StringValue = "001|019$a";
				break;
			case 2:
				txtControlField.StringValue = "020$a";
				break;
			case 3:
				txtControlField.StringValue = "022$a";
				break;
			case 4:
				txtControlField.StringValue = "245$a";
				break;
			default:
				txtControlField.StringValue = "";
				break;
			}
		}

		void CmdSaveFile_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers ();
			string output = String.Empty;
			string[] extensions = null;

			extensions = new string[] {"mrc", "mrk"};
			output = oHelper.SaveDialog (this.Window, "Save File", "", extensions);

			txtSaveFile.StringValue = output;
		}

		void CmdOpenFiles_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers ();
			string input = String.Empty;
			string[] extensions = null;

			extensions = new string[] { "mrc", "mrk", "txt" };
			input = oHelper.OpenDialog (sender, "Open File", "", extensions, true);

			// A cancelled dialog returns empty and adds nothing, so repeated picks build the
			// source list one file at a time.
			if (!String.IsNullOrEmpty (input))
				cmbSourceFile.Add (NSObject.FromObject (input));
		}

		void CmdClose_Activated (object sender, EventArgs e)
		{
			this.Close ();
		}

		void CmdCancel_Activated (object sender, EventArgs e)
		{
			this.Close ();
		}

		void CmdNext_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers ();

			// Both an output path and at least one source are required before Panel2 is shown.
			if (String.IsNullOrEmpty (this.txtSaveFile.StringValue) || cmbSourceFile.Count <= 0) {
				oHelper.MessageBox (this, "Merge and Source files must be defined.", "Merge/Source File Undefined");
				return;
			}

			Panel1.Hidden = true;
			Panel2.Hidden = false;
		}

		#region WindowStuff
		// This new declaration is used in place of the overriden
		// Window property from the base call. It prevents the hiding
		// warning (CS0108).
		public new frmDuplicate Window {
			get { return (frmDuplicate) base.Window; }
		}
		#endregion
	}
}

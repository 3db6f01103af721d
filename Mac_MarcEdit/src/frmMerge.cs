/*
 * Runs a merge window. Users pick .mrk source, merge and save files, a match method, fields to
 * ignore, and options. CmdProcess_Activated sets match flags in private_merge_options, chooses the
 * field names, sets the encoding on the shared meedit60 instance, and calls Merge_MARC21_Records,
 * reporting the outcome in lbStatusMessage. During a merge the engine raises UpdateStatus, and
 * each event bumps rec_count, which is reset before every run. SetInitialValues sets the flag
 * defaults once in AwakeFromNib.
 */
using System;
using System.IO;
using System.Text;

using Foundation;
using AppKit;

using meedit60;

namespace Mac_MarcEdit {
	public partial class frmMergeController : NSWindowController {

		#region Constructors
		// Called when created from unmanaged code
		public frmMergeController (IntPtr handle) : base (handle) {}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmMergeController (NSCoder coder) : base (coder) {}

		// Called when created directly from a XIB file
		public frmMergeController () : base ("frmMerge") {}
		#endregion

		private meedit60.meedit60.Merge_Options private_merge_options;
		private int rec_count;
		private meedit60.meedit60 objEdit = new meedit60.meedit60();
		/// <summary>
		/// This value stays -1 in this class and is passed as the position argument of every merge.
		/// </summary>
		private int g_merge_positon = -1;

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			SetInitialValues ();

			cmdProcess.Activated += new EventHandler(CmdProcess_Activated);
			cmdSource.Activated += new EventHandler(CmdSource_Activated);
			cmdMerge.Activated += new EventHandler (CmdMerge_Activated);
			cmdSave.Activated += new EventHandler (CmdSave_Activated);
			cmdClose.Activated += new EventHandler (CmdClose_Activated);

			// The items the nib held.
			foreach (string sItem in new string[] { "marc21", "001", "020$a", "022$a", "035$a" })
				cmbMergeMethod.Add (NSObject.FromObject (sItem));
			
			// The subscription is made once, so each record the engine reports increments the
			// counter shown in the status label.
			objEdit.UpdateStatus += new ProcessedRecord (ObjEdit_UpdateStatus);

			helpers xoHelper = new helpers ();
			xoHelper.SizeLabels (this.Window);
		}

		void CmdClose_Activated (object sender, EventArgs e)
		{
			this.Close ();	
		}

		void CmdSave_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers ();

			txtSave.StringValue = oHelper.SaveDialog (this.Window, "Save File", "", new string[] {"mrk"});
		}

		void CmdMerge_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers ();
			txtMerge.StringValue = oHelper.OpenDialog (sender, "Select File", "", new string[] { "mrk" }, true);
		}

		void CmdSource_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers ();
			txtSource.StringValue = oHelper.OpenDialog (sender, "Select File", "", new string[] { "mrk" }, true);
		}

		void CmdProcess_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers ();
			this.lbStatusMessage.StringValue = "Preprocessing Records...Please wait.";
			string sFieldNames = null;
			// The comparison ignores case. Any method other than marc21 first clears every flag,
			// and the switch then sets only the ones it matches. The flags stay cleared for later
			// runs in the same window, because the defaults are set only in AwakeFromNib.
			if (this.cmbMergeMethod.StringValue.ToLower () != "marc21") {
				private_merge_options.b_ldr6 = false;
				private_merge_options.b_ldr7 = false;
				private_merge_options.f008_dates = false;
				private_merge_options.f008_lang = false;
				private_merge_options.f008_form = false;
				private_merge_options.f1xx = false;
				private_merge_options.f245_a = false;
				private_merge_options.f245_b = false;
				private_merge_options.f245_c = false;
				private_merge_options.f245_h = false;
				private_merge_options.f245_n = false;
				private_merge_options.f245_p = false;
				private_merge_options.f250_a = false;
				private_merge_options.f260_b = false;
				private_merge_options.f300_a = false;
				private_merge_options.f776_w = false;
				private_merge_options.f001 = false;
				private_merge_options.f010_a = false;
				private_merge_options.f019_a = false;
				private_merge_options.f020_a = false;
				private_merge_options.f022_a = false;
				private_merge_options.f035_a = false;
				private_merge_options.f035_z = false;
				private_merge_options.f856_u = false;
				private_merge_options.f086_a = false;
			}

			// marc21 leaves sFieldNames null. Unknown or typed text is passed through verbatim as
			// the field list, for example "245$a|100$a".
			switch (this.cmbMergeMethod.StringValue.ToLower ()) {
			case "marc21":
				break;
			case "001":
				private_merge_options.f001 = true;
				private_merge_options.f019_a = true;
				sFieldNames = "001|019$a";
				break;
			case "020$a":
				private_merge_options.f020_a = true;
				sFieldNames = "020$a";
				break;
			case "022$a":
				private_merge_options.f022_a = true;
				sFieldNames = "022$a";
				break;
			case "035$a":
				private_merge_options.f035_a = true;
				sFieldNames = "035$a";
				break;
			default:
				sFieldNames = this.cmbMergeMethod.StringValue;
				break;
			}

			rec_count = 0;
			string ignore_fields = "";
			// Each line of the edit view becomes one comma-separated entry: "500\n650" becomes
			// "500,650".
			ignore_fields = this.txtEditView.Value.Replace (System.Environment.NewLine, ",");

			bool unique = false;
					
			if (this.ckMergeUnique.State == NSCellStateValue.On)
				unique = true;

			// Unicode output uses UTF-8 without a byte-order mark; otherwise code page 1252 is
			// used.
			if (this.ckUnicode.State == NSCellStateValue.On) {
				objEdit.FileEncoding = new UTF8Encoding (false);
			} else {
				objEdit.FileEncoding = Encoding.GetEncoding (1252);
			}
			
			// Non-numeric or empty input keeps the 0.7 default; "0.85" gives 0.85.
			double confidence = .7;
			if (oHelper.IsNumeric (this.txt_confidence.StringValue, "."))
				confidence = Convert.ToDouble (this.txt_confidence.StringValue);

			bool overlayExisting = false;

			if (ck_overlayExisting.State == NSCellStateValue.On)
				overlayExisting = true;

			// A negative return counts as failure. "=marc21" is always sent, while the chosen
			// method travels in sFieldNames.
			if (objEdit.Merge_MARC21_Records (this.txtSource.StringValue,
			                                  this.txtSave.StringValue,
			                                  this.txtMerge.StringValue,
			                                  "=marc21", this.g_merge_positon, 
			                                  ignore_fields, unique, sFieldNames, 
			                                  confidence, overlayExisting) < 0) {
				this.lbStatusMessage.StringValue = "There was an undefined error while attempting to merge data.";
				return;
			}
			this.lbStatusMessage.StringValue = "Merge has completed!.  You can find your merged data at: " + this.txtSave.StringValue;
		}

		void ObjEdit_UpdateStatus (object sender, EventArgs e)
		{
			helpers oHelper = new helpers ();
			rec_count += 1;
			this.lbStatusMessage.StringValue = "Processing Record " + rec_count.ToString () + ".  Please wait.";
		}

		/// <summary>
		/// Every flag defaults to true except f035_z.
		/// </summary>
		private void SetInitialValues ()
		{
			#region inital values
			//South logic
			private_merge_options.b_ldr6 = true;
			private_merge_options.b_ldr7 = true;
			private_merge_options.f008_dates = true;
			private_merge_options.f008_lang = true;
			private_merge_options.f008_form = true;
			private_merge_options.f1xx = true;
			private_merge_options.f245_a = true;
			private_merge_options.f245_b = true;
			private_merge_options.f245_c = true;
			private_merge_options.f245_h = true;
			private_merge_options.f245_n = true;
			private_merge_options.f245_p = true;
			private_merge_options.f250_a = true;
			private_merge_options.f260_b = true;
			private_merge_options.f300_a = true;
			private_merge_options.f776_w = true;
			//East logic
			private_merge_options.f001 = true;
			private_merge_options.f010_a = true;
			private_merge_options.f019_a = true;
			private_merge_options.f020_a = true;
			private_merge_options.f022_a = true;
			private_merge_options.f035_a = true;
			private_merge_options.f035_z = false;
			private_merge_options.f856_u = true;
			private_merge_options.f086_a = true;
			#endregion
		}

		//strongly typed window accessor
		public new frmMerge Window {
			get { return (frmMerge)base.Window; }
		}
	}

	/// <summary>
	/// This is the window class that the "frmMerge" nib instantiates and that the controller's
	/// Window property casts to.
	/// </summary>
	[Register ("frmMerge")]
	public class frmMerge : NSWindow {

		// Called when created from unmanaged code
		public frmMerge (IntPtr handle) : base (handle) {}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmMerge (NSCoder coder) : base (coder) {}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}

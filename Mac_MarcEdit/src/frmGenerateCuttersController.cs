// Sanborn cutters are the plain core, not the printed Cutter-Sanborn three-figure table: the
// initial letter, then three figures (111 to 999) that grow with the alphabetical place of the
// letters after it. LC cutters come from meedit60.cutter.
using System;
using System.Text;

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
			cmdGenerate.Activated += CmdGenerate_Activated;
			if (pCutter == Cutter_Type.sanborn)
				this.Window.Title = "Generate Cutters: Sanborn";
			else
				this.Window.Title = "Generate Cutters: LC";

			helpers h = new helpers();
			h.SizeLabels(this.Window, null);
		}

		private void CmdGenerate_Activated (object sender, EventArgs e)
		{
			string sEntry = txtEntry.StringValue.Trim();
			if (sEntry.Length == 0)
			{
				helpers objHelper = new helpers();
				objHelper.MessageBox(this, "Enter a name or title to cutter.", "Generate Cutters", false, false);
				return;
			}
			if (pCutter == Cutter_Type.sanborn)
			{
				txtCutter.StringValue = SanbornCutter(sEntry);
			}
			else
			{
				meedit60.meedit60 objEdit = new meedit60.meedit60();
				txtCutter.StringValue = objEdit.cutter(sEntry);
			}
		}

		/// <summary>
		/// "Smith, John" -> "S532": the letters after the initial, read as a fraction of the
		/// alphabet (a = 0 ... z = 25, three letters deep), spread over 111 to 999. Initial articles
		/// are skipped as for LC.
		/// </summary>
		private string SanbornCutter(string sEntry)
		{
			string sText = System.Text.RegularExpressions.Regex.Replace(sEntry, @"^(the|an|a)\s+", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			StringBuilder sbLetters = new StringBuilder();
			foreach (char c in sText.Normalize(NormalizationForm.FormD))
			{
				if (c < 128 && char.IsLetter(c))
					sbLetters.Append(char.ToLowerInvariant(c));
				else if (sbLetters.Length > 0 && (c == ' ' || c == ',' || c == '.'))
					break;
			}
			string sLetters = sbLetters.ToString();
			if (sLetters.Length == 0)
				return "";
			double dPlace = 0;
			double dScale = 1;
			for (int i = 1; i < sLetters.Length && i < 4; i++)
			{
				dScale = dScale / 26;
				dPlace += (sLetters[i] - 'a') * dScale;
			}
			int iNumber = 111 + (int)(dPlace * 889);
			return char.ToUpperInvariant(sLetters[0]) + iNumber.ToString();
		}

		private void CmdClose_Activated (object sender, EventArgs e)
		{
			this.Close ();
		}
	}
}

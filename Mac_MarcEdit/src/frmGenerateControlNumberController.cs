/*
 * Gives each record in the MARC editor a control number in its 001 field. The editor is set
 * through MarcEditor_Window before Generate is pressed. Generate saves the editor text to one temp
 * file and rewrites it line by line into a second. Both file paths and the record count then go to
 * the helper's special undo.
 */
using System;
using System.IO;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmGenerateControlNumberController : NSWindowController
	{
		/// <summary>
		/// The editor whose records are numbered; the Generate handler uses it without a null
		/// check.
		/// </summary>
		private frmMarcEditorController pCaller;

		public frmMarcEditorController MarcEditor_Window
		{
			get { return pCaller; }
			set { pCaller = value; }
		}

		#region Constructors
		// Called when created from unmanaged code
		public frmGenerateControlNumberController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmGenerateControlNumberController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmGenerateControlNumberController () : base ("frmGenerateControlNumber")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmGenerateControlNumber Window
		{
			get { return (frmGenerateControlNumber)base.Window; }
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			cmdClose.Activated += CmdClose_Activated;
			cmdGenerate.Activated += CmdGenerate_Activated;

			helpers h = new helpers();
			h.SizeLabels(this.Window, null);
		}

		/// <summary>
		/// Each record of the editor gets an 001 of the prefix and the next number (as wide as the
		/// start number was typed): an 001 there is replaced, else one is added after the leader.
		/// </summary>
		private void CmdGenerate_Activated (object sender, EventArgs e)
		{
			helpers objHelper = new helpers();
			string sPrefix = txtPrefix.StringValue;
			string sStart = txtStartNumber.StringValue.Trim();
			// A start number that is not numeric stops here, before any temp file is made.
			if (objHelper.IsNumeric(sStart, "") == false)
			{
				objHelper.MessageBox(this, "The start number must be a number.", "Generate Control Numbers", false, false);
				return;
			}
			long lNumber = Convert.ToInt64(sStart);
			string sSource = objHelper.GenerateTempFile();
			string sDest = objHelper.GenerateTempFile();
			// The saved file is read instead of the view, so each record is seen as lines.
			pCaller.SaveFile(sSource, false, false, true);

			int iCount = 0;
			string sControl = "";
			bool bPending = false;
			string sLine = "";
			using (StreamReader objReader = new StreamReader(sSource, pCaller.EditorEncoding))
			{
				using (StreamWriter objWriter = new StreamWriter(sDest, false, pCaller.EditorEncoding))
				{
					while ((sLine = objReader.ReadLine()) != null)
					{
						// The tag is taken as upper case, so "=ldr" matches too; a line under four
						// characters gets an empty tag.
						string sTag = sLine.Length >= 4 ? sLine.Substring(0, 4).ToUpper() : "";
						if (sTag == "=LDR" || sTag == "=000")
						{
							objWriter.WriteLine(sLine);
							// The width comes from the start number as typed: prefix "oc" with
							// start "0050" gives oc0050, then oc0051.
							sControl = sPrefix + lNumber.ToString().PadLeft(sStart.Length, '0');
							lNumber++;
							iCount++;
							bPending = true;
							continue;
						}
						// An existing 001 keeps its tag, but its data is replaced.
						if (sTag == "=001" && sControl.Length > 0)
						{
							objWriter.WriteLine("=001  " + sControl);
							bPending = false;
							continue;
						}
						// Ordinal order puts "=245" after "=001", so a new 001 goes before the
						// first higher tag, or before the blank line that ends the record.
						if (bPending && (sLine.Trim().Length == 0 || (sTag.StartsWith("=") && string.CompareOrdinal(sTag, "=001") > 0)))
						{
							objWriter.WriteLine("=001  " + sControl);
							bPending = false;
						}
						objWriter.WriteLine(sLine);
					}
					// This covers a last record that has no blank line after it.
					if (bPending)
						objWriter.WriteLine("=001  " + sControl);
				}
			}
			objHelper.SetSpecialUndo(pCaller, iCount, sSource, sDest);
			objHelper.MessageBox(this, iCount.ToString() + " control numbers generated.", "Generate Control Numbers", false, false);
			this.Close();
		}

		private void CmdClose_Activated (object sender, EventArgs e)
		{
			this.Close ();
		}
	}
}

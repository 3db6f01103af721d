/*
 * Runs a MARCXML-to-BibFrame conversion through an XSLT stylesheet executed by the MARC engine.
 * AwakeFromNib restores the base URI and id field from the settings file, wires the buttons and
 * fills the type combo and filehash from a tab-separated formats file. It also points the rules
 * field at the bundled marc2bibframe2.xsl. The Open and Save buttons fill the source and
 * destination fields and remember each chosen folder. Process writes the two inputs back to
 * settings and calls ProcessBibFrame2, which turns non-MARCXML input into a temporary file before
 * running the final transform.
 */
using System;
using System.Collections;
using Foundation;
using AppKit;
using System.Text;
using System.IO;

namespace Mac_MarcEdit
{
	public partial class frmBibFrameController : AppKit.NSWindowController
	{
		/// <summary>
		/// Maps each type name from the formats file to its rules file path; filled only by
		/// LoadFileTypes and read when a non-MARC, non-MARCXML type is processed.
		/// </summary>
		private Hashtable filehash = new Hashtable();
		public frmBibFrameController(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public frmBibFrameController(NSCoder coder) : base(coder)
		{
		}

		public frmBibFrameController() : base("frmBibFrame")
		{
		}

		public override void AwakeFromNib()
		{
			helpers ohelpers = new helpers();
			base.AwakeFromNib();

			//Load data input values
			string outval = "";
			// The same outval is reused for both reads; each GetSettings call overwrites it, with
			// the literal as the fallback when the key is absent.
			cxmlini.GetSettings(ohelpers.XMLPath(), "settings", "bibframe_baseuri", "http://www.example.com", ref outval);
			txtBaseURI.StringValue = outval;
			cxmlini.GetSettings(ohelpers.XMLPath(), "settings", "bibframe_idfield", "001", ref outval);
			txtIdField.StringValue = outval;

			cmdOpen.Activated += CmdOpen_Activated;
			cmdSave.Activated += CmdSave_Activated;
			cmdClose.Activated += CmdClose_Activated;
			cmdProcess.Activated += CmdProcess_Activated;

			// The type combo must be filled before CmdOpen_Activated selects items by index, since
			// those indices refer to this list.
			LoadFileTypes(ohelpers.ConfigPath() + "bibframeknownformats.txt");
			string RulesFilePath = ohelpers.XSLTPath() + "bibframe2" + System.IO.Path.DirectorySeparatorChar.ToString() + "marc2bibframe2.xsl";
			txtRules.StringValue = RulesFilePath;
			ohelpers.SizeLabels(Window);
			ohelpers = null;
		}

		private void CmdSave_Activated(object sender, EventArgs e)
		{
			helpers ohelpers = new helpers();

			string outval = "";
			cxmlini.GetSettings(ohelpers.XMLPath(), "settings", "save", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), ref outval);

			// The Save-dialog filter offers four extensions, but the serialization actually
			// written comes from cmbSerialization, not from the file name.
			string sPath = ohelpers.SaveDialog(Window, "Save File", outval, new string[] { "xml", "json", "rdf", "txt" });
			if (!string.IsNullOrEmpty(sPath))
			{
				txtSave.StringValue = sPath;
				// Stores the folder with a trailing separator so the next dialog opens there.
				cxmlini.SaveSettings(ohelpers.XMLPath(), "settings", "save", System.IO.Path.GetDirectoryName(sPath) + System.IO.Path.DirectorySeparatorChar.ToString());
			}
		}
		private void CmdOpen_Activated(object sender, EventArgs e)
		{
			helpers ohelpers = new helpers();

			string outval = "";
			cxmlini.GetSettings(ohelpers.XMLPath(), "settings", "open", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), ref outval);

			string sPath = ohelpers.OpenDialog(this, "Select file to process", outval, new string[] { "mrc", "xml" });
			if (!string.IsNullOrEmpty(sPath))
			{
				// Index 0 and 1 depend on the order of entries in the formats file; a path ending
				// in neither extension leaves the type selection unchanged.
				if (sPath.ToLower().EndsWith("mrc"))
				{
					cmbType.SelectItem(0);
				}
				else if (sPath.ToLower().EndsWith("xml")) {
					cmbType.SelectItem(1);
				}
				txtSource.StringValue = sPath;
				cxmlini.SaveSettings(ohelpers.XMLPath(), "settings", "open", Path.GetDirectoryName(sPath) + System.IO.Path.DirectorySeparatorChar.ToString());
			}
		}
		private void CmdProcess_Activated(object sender, EventArgs e)
		{
			helpers ohelpers = new helpers();
			// Settings are saved before validation in ProcessBibFrame2, so they persist even when
			// processing is refused.
			cxmlini.SaveSettings(ohelpers.XMLPath(), "settings", "bibframe_baseuri", txtBaseURI.StringValue);
			cxmlini.SaveSettings(ohelpers.XMLPath(), "settings", "bibframe_idfield", txtIdField.StringValue);
			ProcessBibFrame2();
		}
		private void CmdClose_Activated(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Validates the three paths, converts the source into an intermediate file when needed,
		/// then runs the stylesheet with a parameter table. Results are reported only through
		/// lbStatus or a message box.
		/// </summary>
		private void ProcessBibFrame2()
		{
			helpers ohelpers = new helpers();
			mengine60.mengine60 oMARC = ohelpers.CreateMARCEngine();
			Hashtable ht = new Hashtable();
			string inputFile = txtSource.StringValue;
			string outputFile = txtSave.StringValue;
			string baseuri = txtBaseURI.StringValue;
			string stylesheet = txtRules.StringValue;

			if (string.IsNullOrEmpty(inputFile) || !File.Exists(inputFile))
			{
				ohelpers.MessageBox(this, "Source file must be a valid file.");
				return;
			}
			if (string.IsNullOrEmpty(outputFile))
			{
				ohelpers.MessageBox(this, "Destination file cannot be left blank.");
				return;
			}

			if (string.IsNullOrEmpty(stylesheet) || !File.Exists(stylesheet))
			{
				ohelpers.MessageBox(this, "Rules file must be present.");
				return;
			}

			//First, we need to perform the conversion to MARCXML
			int iresult = 0;
			if (cmbType.StringValue.ToLower() == "marc")
			{
				string tempfile = ohelpers.GenerateTempFile();
				int result = 0;

				// Only a positive return swaps in the temporary file; otherwise the original path
				// goes on to the final transform.
				if (oMARC.ReadMARCXML(ref inputFile, ref tempfile, true, out result) > 0)
				{
					inputFile = tempfile;
				}
			}
			else if (cmbType.StringValue.ToLower() != "marcxml")
			{
				// A relative entry from the formats file is resolved against the XSLT folder; a
				// path that already exists is used as is.
				string rulesFile = (string)filehash[cmbType.StringValue];
				if (!File.Exists(rulesFile))
				{
					rulesFile = ohelpers.XSLTPath() + rulesFile;
				}

				string tempfile = ohelpers.GenerateTempFile();
				int result = 0;

				// Here success is any return above -1, unlike the positive check used for
				// ReadMARCXML.
				if (oMARC.ReadXMLtoXML(ref inputFile, ref tempfile, ref rulesFile, out result, null) > -1)
				{
					inputFile = tempfile;
				}
			}

			// These three values travel to the final transform in ht alongside the stylesheet;
			// serialization is lower-cased so combo text like "RDF" arrives as "rdf".
			ht["baseuri"] = txtBaseURI.StringValue;
			ht["serialization"] = cmbSerialization.StringValue.ToLower();
			ht["idfield"] = txtIdField.StringValue;

			lbStatus.StringValue = "Processing file...please wait.";
			// Lets the status text repaint before the transform blocks this thread.
			ohelpers.DoEvents();
			iresult = 0;
			if (oMARC.ReadXMLtoXML(ref inputFile, ref outputFile, ref stylesheet, false, out iresult, ht, null) > -1)
			{
				lbStatus.StringValue = "File has been processed.";
			}
			else {
				lbStatus.StringValue = "Transformation Error: " + oMARC.XSLTError;
			}
		}

		/// <summary>
		/// Reads the formats file as code page 1252, one tab-separated entry per line: display name
		/// first, rules path second. Blank lines are skipped. Each non-blank line needs a tab,
		/// because the second column is read unconditionally. A repeated name is added to the combo
		/// again, but filehash keeps the first path.
		/// </summary>
		private void LoadFileTypes(string sPath)
		{
			StreamReader oRead = new StreamReader(sPath, Encoding.GetEncoding(1252), false);
			string s = "";
			while (oRead.Peek() > -1)
			{
				s = oRead.ReadLine();
				if (s.Trim().Length > 0)
				{
					string[] hVals = s.Split("\t".ToCharArray());
					cmbType.Add(NSObject.FromObject(hVals[0]));
					if (!filehash.ContainsKey(hVals[0]))
						filehash.Add(hVals[0], hVals[1]);
				}
			}
			oRead.Close();
		}

        /// <summary>
        /// Hides the base Window property so callers get the typed frmBibFrame without casting.
        /// </summary>
        new public frmBibFrame Window
        {
            get { return (frmBibFrame)base.Window; }
        }
	}
}

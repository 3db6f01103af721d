/*
 * Drives a window that reads a text file of record numbers, one per line, fetches each record from
 * the WorldCat bib data service and writes the converted MARC output to a chosen save file. The
 * download handler first loads the API credentials, institution, holdings and schema settings from
 * the XML settings file. It then loops over the source lines: each line is normalized, requested,
 * stripped to the inner XML of its response element, and converted by the MARC engine. Button
 * handlers are attached in AwakeFromNib, so the outlets must be connected before any handler can
 * run.
 */
using System;
using System.Collections;

using Foundation;
using AppKit;
using ObjCRuntime;

using mengine60;
using oclc_api;


namespace Mac_MarcEdit
{
	public partial class OCLCBulkDownloadController : NSWindowController
	{
		#region Methods
		/// <summary>
		/// Both the source and save paths must be filled in before any setting is read or any file
		/// is opened; otherwise a message is shown and nothing else happens.
		/// </summary>
		private void CmdDownload_Activated(Object sender, EventArgs e)
		{
			helpers help = new helpers();

			if (string.IsNullOrEmpty(txtSource.StringValue) || string.IsNullOrEmpty(txtSave.StringValue))
			{
				help.MessageBox(this, "Please select a source file and a save file.");
				return;
			}

			string sTemp = "";
			string sMetaKey = "", sSecretKey = "", sPrincipalID = "", sPrincipalNS = "", strInst = "", strHolding = "", strSchema = "";

			// Get the metadata key
			cxmlini.GetSettings(help.XMLPath(), "oclcapi", "metadatakey", "", ref sTemp);
			// The four credential settings are stored encrypted and decrypted with the same key
			// string, while the institution and holdings codes are read as plain text; sTemp is
			// reused by ref for every read.
			sMetaKey = help.Decrypt(sTemp, "ENCRYPTION_KEY_PLACEHOLDER");

			// Get the secret key
			cxmlini.GetSettings(help.XMLPath(), "oclcapi", "secretkey", "", ref sTemp);
			sSecretKey = help.Decrypt(sTemp, "ENCRYPTION_KEY_PLACEHOLDER");

			// Get the PrincipalID
			cxmlini.GetSettings(help.XMLPath(), "oclcapi", "principalID", "", ref sTemp);
			sPrincipalID = help.Decrypt(sTemp, "ENCRYPTION_KEY_PLACEHOLDER");

			// Get principal ns
			cxmlini.GetSettings(help.XMLPath(), "oclcapi", "principalIDNS", "", ref sTemp);
			sPrincipalNS = help.Decrypt(sTemp, "ENCRYPTION_KEY_PLACEHOLDER");

			// Get the institution code;
			cxmlini.GetSettings(help.XMLPath(), "oclcapi", "instcode", "", ref sTemp);
			strInst = sTemp;

			// Get the holdings code;
			cxmlini.GetSettings(help.XMLPath(), "oclcapi", "holdingscode", "", ref sTemp);
			strHolding = sTemp;

			// Get the ClassificationScheme
			cxmlini.GetSettings(help.XMLPath(), "oclcapi", "schema", "Library Of Congress", ref sTemp);
			// Joins the schema name into one word by uppercasing each letter that follows a space
			// and dropping that space: "Library Of Congress" becomes "LibraryOfCongress", and
			// "dewey decimal" becomes "deweyDecimal" because the first letter is left as it is.
			strSchema = System.Text.RegularExpressions.Regex.Replace(sTemp, " ([a-zA-Z])", m => m.ToString().ToUpper().TrimStart());

			oclc_api_metadata oclc = new oclc_api_metadata(sMetaKey, sSecretKey, sPrincipalID, sPrincipalNS);
			mengine60.mengine60 me = help.CreateMARCEngine();
			string sXsltFile = "";
			// The MARCXML stylesheet path from settings is used for every conversion, and is an
			// empty string when the setting is absent.
			cxmlini.GetSettings(help.XMLPath(), "xslt", "marcxml", "", ref sXsltFile);

			System.IO.StreamReader sr = new System.IO.StreamReader(txtSource.StringValue);
			// The save file is overwritten rather than appended, and is written as UTF-8 without a
			// byte-order mark.
			System.IO.StreamWriter sw = new System.IO.StreamWriter(txtSave.StringValue, false, new System.Text.UTF8Encoding(false));

			string sValue = "", sResult = "", sOriginal="", sOCLCNumber="";
			int iRecordCount = 0, iRecEngRecordCount = 0;

			while (sr.Peek() > -1) {
				sValue = sr.ReadLine();
				// Blank and whitespace-only lines are skipped and do not advance the record count
				// shown in the status label.
				if (sValue.Trim().Length > 0) {
					sOCLCNumber = NormalizeOCLCNum(sValue);
					oclc.WorldCat_Service_URI = "https://worldcat.org/bib/data";
					oclc.WorldCatGetRecord(strSchema, strInst, strHolding, sOCLCNumber, out sResult);
					// If the record was returned properly, engine
					// time
					sOriginal = sResult;
					// If ParseAtom finds no response element or cannot parse the reply, both files
					// are closed, the raw reply is shown, and the run ends; records converted
					// earlier remain in the save file.
					sResult = ParseAtom(sResult);
					if (sResult.Trim().Length == 0)
					{
						sw.Close();
						sr.Close();
						help.MessageBox(this, sOriginal);
						return;
					}

					sResult = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + sResult;
					// Each conversion is written straight after the previous one, so the save file
					// holds the records in the same order as the source lines.
					string sConversion = me.ReadMARCXMLStreamtoMARC(sResult, sXsltFile, false, out iRecEngRecordCount, 2);
					iRecordCount++;
					sw.Write(sConversion);
					lbStatus.StringValue = "Downloading Record #" + iRecordCount.ToString();
					// The loop runs inside the button handler, so DoEvents is what lets the status
					// label repaint between requests.
					help.DoEvents();
				}
			}

			sw.Close();
			sr.Close();
			help.MessageBox(this, "Process has completed.");
		}

		/// <summary>
		/// Reads the whole document and returns the inner XML of the last element whose qualified
		/// name contains "response", because each later match overwrites sResult; any parse error
		/// is swallowed and whatever was captured so far, possibly an empty string, is returned.
		/// </summary>
		private string ParseAtom(string xml) {
			System.Collections.ArrayList al = new ArrayList();
			System.Xml.XmlTextReader xmlReader = null;
			System.Xml.XmlNamespaceManager nsManager = new System.Xml.XmlNamespaceManager(new System.Xml.XmlDocument { XmlResolver = null }.NameTable);

			string sResult = "";

			try
			{
				xmlReader = new System.Xml.XmlTextReader(xml, System.Xml.XmlNodeType.Document, null);
				xmlReader.XmlResolver = null;
				while (xmlReader.Read())
				{

					if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name.IndexOf("response") > -1)
					{
						sResult = xmlReader.ReadInnerXml();
					}
				}
				xmlReader.Close();
			}
			catch { }

			return sResult;
		}

		/// <summary>
		/// Strips any run of the characters o, c, m, n, backslash and slash from both ends, then
		/// whitespace, and drops leading zeros from numeric results: "ocm00012345" becomes
		/// "00012345", then "12345".
		/// </summary>
		private string NormalizeOCLCNum(string line)
		{
			helpers help = new helpers();
			line = line.Trim("ocmn\\/".ToCharArray()).Trim();
			if ((help.IsNumeric(line, "")))
				line = Convert.ToInt32(line).ToString();
			return line;
		}

		private void CmdClose_Activated (object sender, EventArgs e)
		{
			Close();
		}

		private void CmdSave_Activated (object sender, EventArgs e)
		{
			helpers help = new helpers();

			// Save Dialog
			txtSave.StringValue = help.SaveDialog(this.Window, "Save File", "", new string[] { "mrc" });
		}

		private void CmdOpen_Activated (object sender, EventArgs e)
		{
			helpers help = new helpers();

			// Opendialog
			txtSource.StringValue = help.OpenDialog(sender, "Open File", "", new string[] { "txt" }, true);
		}
		#endregion
		#region Constructors

		// Called when created from unmanaged code
		public OCLCBulkDownloadController(IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public OCLCBulkDownloadController(NSCoder coder) : base (coder)
		{
		}
		
		// Call to load from the XIB/NIB file
		public OCLCBulkDownloadController() : base ("OCLCBulkDownload")
		{
		}

		#endregion
		
		//strongly typed window accessor
		public new OCLCBulkDownload Window {
			get {
				return (OCLCBulkDownload)base.Window;
			}
		}

		/// <summary>
		/// Attaches every button handler and sizes the labels once the outlets from the nib are
		/// available.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			cmdOpen.Activated += new EventHandler(CmdOpen_Activated);
			cmdSave.Activated += new EventHandler(CmdSave_Activated);
			cmdClose.Activated += new EventHandler(CmdClose_Activated);
			cmdDownload.Activated += new EventHandler(CmdDownload_Activated);

			helpers h_methods = new helpers();
			h_methods.SizeLabels(this.Window, null);
		}

	}
}

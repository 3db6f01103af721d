/*
 * Adds or deletes WorldCat holdings for a list of record numbers. CmdProcess checks the
 * institution and schema, maps the schema name to its service form, and turns the source into a
 * plain list of numbers: a MARC file is broken into mnemonic text by the MARC engine and then
 * scanned, a mnemonic file is scanned directly, and any other file is read as the list itself.
 * Each number is sent to the holdings service as an add or a delete depending on rdHoldings.
 * Failures, and every response when debugging is on, go to a temporary log shown in the results
 * window.
 */
using System;

using Foundation;
using AppKit;
using ObjCRuntime;

using oclc_api;

namespace Mac_MarcEdit
{
	public partial class frmOCLCUpdateHoldingsController : NSWindowController
	{

		void CmdProcess_Activated (object sender, EventArgs e)
		{
			helpers h_methods = new helpers();

			int iCount = 0;

			// Just some checks to ensure everything is set properly.
			if (txtInst.StringValue.Trim().Length == 0) {
				h_methods.MessageBox(this, "Institution code must be set.");
				return;
			}

			if (cmbSchema.StringValue.Trim().Length == 0) {
				h_methods.MessageBox(this, "You must select a Classification Schema");
				return;
			}

			string schema = cmbSchema.StringValue;
			string inst = txtInst.StringValue;

			// The comparison is made in lowercase, so "Dewey Decimal" becomes "DeweyDecimal"; any
			// unrecognised value falls back to "LibraryOfCongress".
			switch (schema.ToLower()) {
				case ("library of congress"):
					schema = "LibraryOfCongress";
					break;
				case ("dewey decimal"):
					schema = "DeweyDecimal";
					break;
				case ("national library of medicine"):
					schema = "NationalLibraryOfMedicine";
					break;
				case ("national agricultural library"):
					schema = "NationalAgriculturalLibrary";
					break;
				case ("government document"):
					schema = "GovernmentDocument";
					break;
				case ("universal decimal"):
					schema = "UniversalDecimal";
					break;
				case ("canadian national library"):
					schema = "CanadianNationalLibrary";
					break;
				default:
					schema = "LibraryOfCongress";
					break;
			}

			String sFile = txtSource.StringValue;
			string sReturn_Value = "";

			// With an empty source path the handler does nothing and the window stays open without
			// a message.
			if (sFile.Trim().Length > 0) {
				if (h_methods.IsMARC(sFile))
				{
					sReturn_Value = this.ProcessMARCFile(sFile);
				}
				else if (h_methods.IsMnemonicFile(sFile))
				{
					sReturn_Value = this.ProcessMnemonicFile(sFile);
				}
				else {sReturn_Value = sFile;}

				// Both scan helpers return an empty string when they find no numbers, which stops
				// the run here.
				if (sReturn_Value.Trim().Length == 0) {
					h_methods.MessageBox(this, "No record numbers were found to process.");
					return;
				}

				string sMetaKey = "", sSecretKey = "", sPrincipalID = "", sPrincipalNS = "", sTemp="";

				// Get the metadata key
				cxmlini.GetSettings(h_methods.XMLPath(), "oclcapi", "metadatakey", "", ref sTemp);
				sMetaKey = h_methods.Decrypt(sTemp, "ENCRYPTION_KEY_PLACEHOLDER");

				// Get the secret key
				cxmlini.GetSettings(h_methods.XMLPath(), "oclcapi", "secretkey", "", ref sTemp);
				sSecretKey = h_methods.Decrypt(sTemp, "ENCRYPTION_KEY_PLACEHOLDER");

				// Get the PrincipalID
				cxmlini.GetSettings(h_methods.XMLPath(), "oclcapi", "principalID", "", ref sTemp);
				sPrincipalID = h_methods.Decrypt(sTemp, "ENCRYPTION_KEY_PLACEHOLDER");

				// Get principal ns
				cxmlini.GetSettings(h_methods.XMLPath(), "oclcapi", "principalIDNS", "", ref sTemp);
				sPrincipalNS = h_methods.Decrypt(sTemp, "ENCRYPTION_KEY_PLACEHOLDER");

				// Open the file to read the record numbers
				System.IO.StreamReader oFileReader = new System.IO.StreamReader(sReturn_Value, System.Text.Encoding.GetEncoding(1252));

				// Create a OCLC Object
				oclc_api_metadata oclc = new oclc_api_metadata(sMetaKey, sSecretKey, sPrincipalID, sPrincipalNS);
				// The holdings endpoint differs from the bib data endpoint used for record
				// downloads.
				oclc.WorldCat_Service_URI = "https://worldcat.org/ih/data";


				string sValue = "";

				bool bError = false;
				string sLogFile = h_methods.GenerateTempFile();
				System.IO.StreamWriter oLogFile = new System.IO.StreamWriter(sLogFile, false, System.Text.Encoding.GetEncoding(1252));
				lbStatus.StringValue = "Starting Process...";
				h_methods.DoEvents();
				while (oFileReader.Peek() > -1) {
					sValue = oFileReader.ReadLine();
					if (sValue.Trim().Length > 0) {
						// Every "ocn" and "ocm" is removed, not just a prefix, and leading zeros
						// are kept: "ocm00012345" becomes "00012345"; a line left empty is skipped
						// and not counted.
						sValue = sValue.Replace("ocn", "").Replace("ocm","").Trim();

						if (sValue.Trim().Length > 0){
							iCount++;
							lbStatus.StringValue = "Processing Record #" + iCount.ToString();
							h_methods.DoEvents();
							// Only an on rdHoldings adds holdings; every other state, including
							// neither radio on, takes the delete path.
							if (rdHoldings.State == NSCellStateValue.On){
								if (!oclc.WorldCatAddHolding(schema, inst, sValue)){
									oLogFile.WriteLine(oclc.LastResponseCode);
									if (ckDebugging.State == NSCellStateValue.On)
										oLogFile.WriteLine("Debugging Info: \n" + oclc.Debug_Info);
									bError = true;
								}
								else if (ckDebugging.State == NSCellStateValue.On){
									oLogFile.WriteLine(oclc.LastResponseCode);
									oLogFile.WriteLine("Debugging Info: \n" + oclc.Debug_Info);
								}
							}
							else {
								if (!oclc.WorldCatDeleteHolding(schema, inst, sValue)){
									oLogFile.WriteLine(oclc.LastResponseCode);
									if (ckDebugging.State == NSCellStateValue.On)
										oLogFile.WriteLine("Debugging Info: \n" + oclc.Debug_Info);
									bError = true;
								}
								else if (ckDebugging.State == NSCellStateValue.On){
									oLogFile.WriteLine(oclc.LastResponseCode);
									oLogFile.WriteLine("Debugging Info: \n" + oclc.Debug_Info);
								}
							}
						}
					}
					h_methods.DoEvents();
				}
				lbStatus.StringValue = "";
				oLogFile.Close();
				oFileReader.Close();

				// On any failure the log is shown without the completion message; otherwise the
				// log is shown only when debugging is on, and in both cases the window then
				// closes.
				if (bError){
					frmResultsController oResults = new frmResultsController();
					oResults.Window.Center();
					oResults.LoadResultsScreen(sLogFile, frmResultsController.LOAD_TYPE.file_type);
					oResults.ShowWindow(this);

				}
				else{
					if (ckDebugging.State == NSCellStateValue.On && System.IO.File.Exists(sLogFile)){
						frmResultsController oResults = new frmResultsController();
						oResults.Window.Center();
						oResults.LoadResultsScreen(sLogFile, frmResultsController.LOAD_TYPE.file_type);
						oResults.ShowWindow(this);
					}
					h_methods.MessageBox(this, "Holdings data has been processed.");
				}
				this.Close();
			}
				

		}

		/// <summary>
		/// Scans mnemonic text and writes one number per matching line to a temporary file,
		/// returning that path, or an empty string when nothing was found. Substring(6) skips
		/// "=001" and the two spaces after it, so "=001  ocm00012345" yields "00012345". An 035
		/// containing "(OCoLC)" is used only while no number has been taken for the current record;
		/// the flag is cleared at each "=LDR" or "=000" line, and "=035  \\$a(OCoLC)12345" yields
		/// "12345".
		/// </summary>
		private string ProcessMnemonicFile(string sSource)
		{
			helpers h_methods = new helpers();
			string sReturn_Value = h_methods.GenerateTempFile();
			string sTempFile2 = h_methods.GenerateTempFile();
			string sTemp="", sValue="";
			bool bOCLC = false;
			int iCount = 0;


			System.IO.StreamReader oReader = new System.IO.StreamReader(sSource, System.Text.Encoding.GetEncoding(1252));
			System.IO.StreamWriter oWriter = new System.IO.StreamWriter(sTempFile2, false, System.Text.Encoding.GetEncoding(1252));

			while (oReader.Peek() > -1) {
				sTemp = oReader.ReadLine();
				if (sTemp.Trim().Length > 0) {
					if (sTemp.ToLower().StartsWith("=ldr") || sTemp.StartsWith("=000"))
						bOCLC = false;

					if (sTemp.StartsWith("=001")) {
						sValue = sTemp.Substring(6);
						if (sValue.StartsWith("ocn") || sValue.StartsWith("ocm"))
						{
							sValue = sValue.Replace("ocn", "").Replace("ocm", "");
							oWriter.WriteLine(sValue);
							iCount++;
							bOCLC = true;
						}
					}
						
					if (sTemp.StartsWith("=035") && !bOCLC) {
						if (sTemp.IndexOf("(OCoLC)") > -1)
						{
							sValue = sTemp.Substring(sTemp.IndexOf("(OCoLC)"));
							sValue = sValue.Replace("(OCoLC)", "");
							sValue = sValue.Trim();
							oWriter.WriteLine(sValue);
							iCount++;
							bOCLC = true;
						}
					}
				}
			}

			oWriter.Close();
			oReader.Close();

			if (iCount == 0)
				return "";
			else
				return sTempFile2;
		}

		/// <summary>
		/// Has the MARC engine write the binary file out as mnemonic text, scans that text, then
		/// deletes the intermediate file, ignoring delete errors; it returns an empty string when
		/// ReadMarc does not return a positive value.
		/// </summary>
		private string ProcessMARCFile(string sSource)
		{
			helpers h_methods = new helpers();
			string sReturn_Value = h_methods.GenerateTempFile();
			string sTempFile2 = "";
			int iCount = 0;

			mengine60.mengine60 me = h_methods.CreateMARCEngine();
			if (me.ReadMarc( ref sSource, ref sReturn_Value, out iCount) > 0) {
				sTempFile2 = this.ProcessMnemonicFile(sReturn_Value);
				try
				{
					System.IO.File.Delete(sReturn_Value);
				}
				catch{}
				return sTempFile2;
			}
			return "";
		}

		private void CmdOpen_Activated (object sender, EventArgs e)
		{
			helpers h_methods = new helpers();

			// Opendialog
			string sOpen = h_methods.OpenDialog(sender, "Open File", "", new string[] { "mrc" }, true);
			txtSource.StringValue = sOpen;
		}

		private void CmdCancel_Activated (object sender, EventArgs e)
		{
			this.Close();
		}
		public frmOCLCUpdateHoldingsController (IntPtr handle) : base (handle)
		{

		}

		[Export ("initWithCoder:")]
		public frmOCLCUpdateHoldingsController (NSCoder coder) : base (coder)
		{
		}
		
		public frmOCLCUpdateHoldingsController() : base("frmOCLCUpdateHoldings")
		{
		}
		/// <summary>
		/// Attaches all button and radio handlers once the nib outlets are connected.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			cmdCancel.Activated += new EventHandler(CmdCancel_Activated);
			cmdOpen.Activated += new EventHandler(CmdOpen_Activated);
			rdHoldings.Activated += new EventHandler(RdHoldings_Activated);
			rdDeleteHoldings.Activated += new EventHandler(RdDeleteHoldings_Activated);
			cmdProcess.Activated += new EventHandler(CmdProcess_Activated);

			helpers h_methods = new helpers();
			h_methods.SizeLabels(this.Window, null);
		}
		//strongly typed window accessor
		public new frmOCLCUpdateHoldings Window {
			get {
				return (frmOCLCUpdateHoldings)base.Window;
			}
		}
		void RdDeleteHoldings_Activated (object sender, EventArgs e)
		{
			// Turning delete on turns add off; turning a radio off leaves the other one unchanged.
			if (rdDeleteHoldings.State == NSCellStateValue.On) {
				rdHoldings.State = NSCellStateValue.Off;
			}
		}

		void RdHoldings_Activated (object sender, EventArgs e)
		{
			// Turning add on turns delete off, so at most one of the two is on after either
			// handler runs.
			if (rdHoldings.State == NSCellStateValue.On) {
				rdDeleteHoldings.State = NSCellStateValue.Off;
			}
		}
	}
}

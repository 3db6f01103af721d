/*
 * Harvests records from an OAI-PMH server in a Cocoa window, converts them to MARC and hands the
 * result file to the calling editor window. AwakeFromNib wires the buttons, fills the format list
 * and loads saved queries from harvester.txt into both the server combo box and gQueries. These
 * two must stay in the same order, because CmdServer_Activated looks entries up by combo index.
 * CmdProcess_Activated rewrites that history and fetches a first response, then follows resumption
 * tokens page by page. Each page goes from raw XML through the crosswalk XSLT and MARCXML-to-MARC,
 * and is appended to one accumulating temp file. The harvest runs inside the click handler, with
 * retries that sleep between attempts, and ends by loading the file into pCaller and showing a
 * summary window.
 */
using System;

using Foundation;
using CoreGraphics;
using AppKit;
using System.Collections;
using System.Threading;
using System.Net;
using System.Text;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Registered under this name so the nib can create it. Between handlers it keeps only the
    /// saved-query list and the last record count; a harvest starts and finishes inside a single
    /// Process click.
    /// </summary>
    [Register("frmOAIHarvesterController")]
    public class frmOAIHarvesterController : NSWindowController
    {
        /// <summary>
        /// Must be set by whoever opens this window. A successful harvest ends by calling LoadFile
        /// on it, and that call sits inside a catch-all, so a missing caller shows the exception
        /// in place of the result.
        /// </summary>
        public frmMarcEditorController pCaller;
        /// <summary>
        /// Saved queries, one string[] per tab-split line of harvester.txt: server, set, format
        /// (list index or typed text), crosswalk path, then start and end dates when present. Entry
        /// n matches item n of the server combo box, because LoadSearches adds to both in the same
        /// step.
        /// </summary>
        ArrayList gQueries = new ArrayList();
        /// <summary>
        /// Running record total for the current harvest, reset to zero at the start of each Process
        /// click and shown in the status label after every page.
        /// </summary>
        private int pRecs;
        /// <summary>
        /// Holds the most recent retry notice set in the resumption loop; each retry attempt
        /// overwrites it.
        /// </summary>
        private String pError = "";

        #region Constructors

		// Called when created from unmanaged code
		public frmOAIHarvesterController(IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmOAIHarvesterController(NSCoder coder) : base(coder)
        {
        }

		// Call to load from the XIB/NIB file
		public frmOAIHarvesterController() : base("frmOAIHarvester")
		{
		}

		#endregion
		//strongly typed window accessor
		public new frmOAIHarvester Window
		{
			// Casts the base window, so the nib's window object must be a frmOAIHarvester or this
			// getter throws InvalidCastException.
			get {
                return (frmOAIHarvester)base.Window;
			}
		}
        /// <summary>
        /// Runs once the nib has loaded and the outlets are bound, which is why handlers, list
        /// items and the default crosswalk are set here rather than in a constructor.
        /// </summary>
        public override void AwakeFromNib()
        {
            helpers h = new helpers();
            base.AwakeFromNib();

            this.cmdClose.Activated += CmdClose_Activated;
            this.cmbMetadataPrefix.Activated += CmbMetadataPrefix_Activated;
            this.cmdServer.Activated += CmdServer_Activated;
            this.cmdProcess.Activated += CmdProcess_Activated;
            this.cmdDebugURL.Activated += CmdDebugURL_Activated;
            // The items the nib held.
            foreach (string sItem in new string[] { "Dublin Core", "OAI MARC", "MODS", "MARC21XML" })
                this.cmbMetadataPrefix.Add(NSObject.FromObject(sItem));
            // The default crosswalk matches the Dublin Core entry; CmbMetadataPrefix_Activated
            // replaces it when another listed format is picked.
            this.txtCrossWalkPath.StringValue = h.XSLTPath() + "OAIDCtoMARCXML.xsl";

            // Fills the server combo box and gQueries from the saved history; if the file is
            // missing LoadSearches creates it empty, so the list starts blank.
            this.LoadSearches(h.ConfigPath() + "harvester.txt");
            h.SizeLabels(this.Window, null);
        }

        /// <summary>
        /// Adds the whole text of sSource to the end of sDest, creating sDest when it does not
        /// exist yet; the writer uses UTF-8 without a byte order mark.
        /// </summary>
        void AppendFile(String sSource, String sDest)
        {
            UTF8Encoding encoding = new UTF8Encoding(false);
            System.IO.StreamReader reader = new System.IO.StreamReader(
                                                        sSource,
                                                        encoding);


            System.IO.StreamWriter writer = new System.IO.StreamWriter(
                                                    sDest,
                                                    true,
                                                    encoding);

            // Reads the full source into memory before writing, so memory use grows with the size
            // of one converted page, not with the accumulated file.
            writer.Write(reader.ReadToEnd());
            reader.Close();
            writer.Close();
        }

        /// <summary>
        /// Shows and copies the ListRecords URL built from the server, format, start and end
        /// fields. It adds no set, identifier or resumption token parameter.
        /// </summary>
        void CmdDebugURL_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();

            String sURL = this.cmdServer.StringValue + "?verb=ListRecords&metadataPrefix=";
            String sMetadataPrefix = "";
            // Maps the four list labels to OAI metadataPrefix values; any other text is sent as
            // typed. The text is lowercased but not trimmed here, so a label with a trailing space
            // falls to the default, while CmdProcess_Activated trims before matching.
            switch (this.cmbMetadataPrefix.StringValue.ToLower())
            {
                case "dublin core":
                    sMetadataPrefix = "oai_dc";
                    break;
                case "oai marc":
                    sMetadataPrefix = "oai_marc";
                    break;
                case "mods":
                    sMetadataPrefix = "mods";
                    break;
                case "marc21xml":
                    sMetadataPrefix = "marc21";
                    break;
                default:
                    sMetadataPrefix = this.cmbMetadataPrefix.StringValue;
                    break;
            }
            sURL += sMetadataPrefix;
            
            // A blank-looking field is skipped, but a non-blank value is appended untrimmed.
            // Example: server S, Dublin Core and a start value X give
            // S?verb=ListRecords&metadataPrefix=oai_dc&from=X.
            if (this.txtStart.StringValue.Trim().Length > 0)
            {

                sURL += "&from=" + this.txtStart.StringValue;
            }
            
            if (this.txtEnd.StringValue.Trim().Length > 0)
            {
                sURL += "&until=" + this.txtEnd.StringValue;
            }
            
            h.MessageBox(this, "The URL Queried is: \n" + sURL + "\nThis URL has been copied to the clipboard if you wish to try navigating to the resource.", "", false, false);
            h.SetClipboardText(sURL);
        }

        /// <summary>
        /// Runs the whole harvest synchronously. The order is: check the crosswalk, rewrite the
        /// query history, fetch the first response, convert it, follow resumption tokens, then run
        /// the final MARC step, load the result into pCaller and show a summary. Any early return
        /// after the history is written leaves the history saved but nothing loaded.
        /// </summary>
        void CmdProcess_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            int rLen = 0, iToken = 0;
            string sLastToken = "", sErrorMessage = "";
            this.pRecs = 0;
            // Checked before anything is written, so a missing crosswalk changes neither the
            // history file nor any temp file.
            if (!System.IO.File.Exists(this.txtCrossWalkPath.StringValue))
            {
                h.MessageBox(this, "The defined crosswalk does not appear to exist.  Please verify that this file exists.", "", false, false);
                return;
            }

            int i = 0;
            string[] sSearches;

            //Write out harvester data
            System.IO.StreamWriter file = new System.IO.StreamWriter(h.ConfigPath() + "harvester.txt", false, Encoding.UTF8);
            // The writer above has already truncated harvester.txt, so when the server field is
            // empty the history ends up empty and no harvest runs.
            if (this.cmdServer.StringValue != "")
            {
                // A format typed by hand has no selected index and is stored as text; a listed one
                // is stored as its index, which CmdServer_Activated later tells apart with
                // IsNumeric.
                if (this.cmbMetadataPrefix.SelectedIndex < 0)
                {
                    file.WriteLine(this.cmdServer.StringValue + "\t" +
                                    this.txtSetName.StringValue + "\t" + this.cmbMetadataPrefix.StringValue + "\t" +
                                    this.txtCrossWalkPath.StringValue + "\t" +
                                    this.txtStart.StringValue + "\t" +
                                    this.txtEnd.StringValue);
                }
                else
                {
                    file.WriteLine(this.cmdServer.StringValue + "\t" + this.txtSetName.StringValue + "\t" + this.cmbMetadataPrefix.SelectedIndex + "\t" + this.txtCrossWalkPath.StringValue + "\t" + this.txtStart.StringValue + "\t" + this.txtEnd.StringValue);
                }

                // Keeps at most four older entries below the new one, so the file holds up to five
                // lines. Example: with seven saved queries i becomes 4 and entries 0 to 3 are
                // considered; with three, all three are.
                if (gQueries.Count >= 5)
                {
                    i = 4;
                }
                else
                {
                    i = gQueries.Count;
                }
                for (int j = 0; j < i; j++)
                {
                    sSearches = (string[])gQueries[j];
                    // Older entries for the same server are dropped so that server appears once.
                    // Only the first four fields of the other entries are written back, so their
                    // start and end dates are not carried over.
                    if (sSearches[0] != this.cmdServer.StringValue)
                    {
                        file.WriteLine(sSearches[0] + "\t" + sSearches[1] + "\t" + sSearches[2] + "\t" + sSearches[3]);
                    }
                }
            }
            file.Close();


            //Set some initial variables
            i = 0;
            // The rewritten history is not read back into gQueries or the server list here; they
            // still hold what AwakeFromNib loaded.
            if (this.cmdServer.StringValue != "")
            {
                //Create local temporary files
                String sSource, sPPC, sMetadataPrefix;
                // Temp file roles: slot 0 holds the raw XML of the current response, slot 1 the
                // crosswalk output, slot 2 that page converted to MARC, and slot 3 every page
                // appended together. Slot 4 is filled in the final step.
                string[] sFiles = new string[5];
                sFiles[0] = h.GenerateTempFile();
                sFiles[1] = h.GenerateTempFile();
                sFiles[2] = h.GenerateTempFile();
                sFiles[3] = h.GenerateTempFile();

                // UTF-8 without a byte order mark, used each time the raw-XML temp file is
                // rewritten.
                var oDefEncoding = new System.Text.UTF8Encoding(false);

                //Set various variables
                switch (this.cmbMetadataPrefix.StringValue.ToLower().Trim())
                {
                    // Same label-to-prefix mapping as the debug URL, except that the text is
                    // trimmed before matching.
                    case "dublin core":
                        sMetadataPrefix = "oai_dc";
                        break;
                    case "oai marc":
                        sMetadataPrefix = "oai_marc";
                        break;
                    case "mods":
                        sMetadataPrefix = "mods";
                        break;
                    case "marc21xml":
                        sMetadataPrefix = "marc21";
                        break;
                    default:
                        sMetadataPrefix = this.cmbMetadataPrefix.StringValue;
                        break;
                }

                //Process input



                int iRecCount = 0;
                // One engine does every conversion in this harvest: the first page, each
                // resumption page and the final step.
                mengine60.mengine60 oEngine = h.CreateMARCEngine();

                // Opened before the request so the first response can be written straight into
                // slot 0.
                file = new System.IO.StreamWriter(sFiles[0], false, oDefEncoding);

                oai2.ListMetadataFormats oListMetadataFormats = new oai2.ListMetadataFormats();
                oai2.OAI oOAIQuery = new oai2.OAI(this.cmdServer.StringValue);
                oai2.ListRecord oList = null;
                oai2.Record oRecord = new oai2.Record();
                // Set only on this first query object; the objects created per resumption page in
                // the loop below keep whatever default oai2.OAI has.
                oOAIQuery.Timeout = 100000;

                //Determine search behavior
                if (this.txtGetRecordNumber.StringValue.Length > 0)
                {
                    //Get Single Record
                    oList = null;
                    // A record identifier takes precedence over a typed resumption token, and a
                    // token over a list query. In this branch oList stays null, so the resumption
                    // loop is skipped and the record counts as one.
                    oRecord = oOAIQuery.GetRecord(this.txtGetRecordNumber.StringValue, sMetadataPrefix);
                }
                else if (this.txtResumptionToken.StringValue.Length > 0)
                {
                    oai2.ResumptionToken tmpToken = new oai2.ResumptionToken();
                    tmpToken.resumptionToken = this.txtResumptionToken.StringValue;
                    // Resumes from a token typed by the user; the prefix, set and dates in the
                    // form are not sent with it.
                    oList = oOAIQuery.ListRecords(tmpToken);
                }
                else
                {
                    //List Records
                    oList = oOAIQuery.ListRecords(sMetadataPrefix,
                                                    this.txtSetName.StringValue,
                                                    this.txtStart.StringValue,
                                                    this.txtEnd.StringValue);
                }

                //Evaluate output
                if (oOAIQuery.RawXML == null)
                {
                    // A null or blank RawXML means there is no usable response, so the harvest
                    // stops here before any conversion. The history has already been saved by this
                    // point.
                    lbStatus.StringValue = "";
                    h.MessageBox(this, "No records were returned from " + this.cmdServer.StringValue, "", false, false);
                    return;
                }
                else if (oOAIQuery.RawXML.Trim().Length == 0)
                {
                    lbStatus.StringValue = "";
                    h.MessageBox(this, "No records were returned from " + this.cmdServer.StringValue, "", false, false);
                    return;
                }
                    
                // An OAI error element in the response stops the harvest with its name and
                // description, even when RawXML has content.
                if (oOAIQuery.error.errorName != null)
                {
                    h.MessageBox(this, "Error generated by the OAI request.\nError Name: " + oOAIQuery.error.errorName + "\nError Description (if available): " + oOAIQuery.error.errorDescription, "", false, false);
                    return;
                }

                //Update record counter
                if (oList != null)
                {
                    // The count() of the first page seeds the total; a single GetRecord counts as
                    // one.
                    iRecCount += oList.count();
                }
                else if (oRecord != null)
                {
                    iRecCount += 1;
                }

                //Load status panel
                this.pRecs = iRecCount;
                // The total is shown and DoEvents is called before the slower write and conversion
                // steps start.
                lbStatus.StringValue = this.pRecs.ToString() + " records processed...please wait.";
                h.DoEvents();


                //Write the recent results to disk and process with the crosswalks
                //into a file variable which can then be read back by MarcEdit
                file.WriteLine(oOAIQuery.RawXML);
                // Closed before conversion so the engine reads a complete file from slot 0.
                file.Close();

                sSource = this.txtCrossWalkPath.StringValue;
                sPPC = "";
                // Reads the stored MARCXML-to-MARC stylesheet path into sPPC. If that file is
                // missing and MARC21slim2Mnemonic.xsl exists in the XSLT folder, that path is
                // saved as the setting and read back below.
                cxmlini.GetSettings(h.XMLPath(), "xslt", "marcxml", "", ref sPPC);

                //If the path is not there, use the MARCXML conversion
                //We do not use the path provided for MARC21XML harvests
                if (!System.IO.File.Exists(sPPC))
                {
                    if (System.IO.File.Exists(h.XSLTPath() + "MARC21slim2Mnemonic.xsl"))
                    {
                        cxmlini.SaveSettings(h.XMLPath(), "xslt", "marcxml", h.XSLTPath() + "MARC21slim2Mnemonic.xsl");
                    }
                }

                cxmlini.GetSettings(h.XMLPath(), "xslt", "marcxml", "", ref sPPC);
                string sSax = "";
                cxmlini.GetSettings(h.XMLPath(), "settings", "marcxml_sax", "1", ref sSax);
                // When marcxml_sax reads "1" (the value passed as its default), or no stylesheet
                // file exists, sPPC becomes null and ReadMARCXMLtoMARC gets no stylesheet path.
                // Only a sax value other than "1" with an existing file passes the path on.
                if (sSax == "1" || !System.IO.File.Exists(sPPC))
                {
                    sPPC = null;
                }

                //MARCXML to MARC translation
                if (oEngine.ReadXMLtoXML(ref sFiles[0],
                                        ref sFiles[1],
                                        ref sSource,
                                        out rLen) < 0 || rLen != 0)
                {
                    // Step one: ReadXMLtoXML applies the chosen crosswalk (sSource) to slot 0 and
                    // writes slot 1. A negative return or a non-zero rLen counts as failure and
                    // ends the harvest before anything is appended.
                    h.MessageBox(this, "An Error has occurred while attempting to process the following file: " + sFiles[0] +
                        ".  \nDefined XSLT Error: \n"+oEngine.XSLTError+"\nProcess will stop.", "", false, false);
                    return;

                }

                //MARC21/MARC8 to UTF8
                if (oEngine.ReadMARCXMLtoMARC(ref sFiles[1],
                                                ref sFiles[2],
                                                ref sPPC,
                                                out rLen) >= 0 && rLen == 0)
                {
                    //process plus write it out
                    AppendFile(sFiles[2], sFiles[3]);
                }
                else
                {
                    // Step two: ReadMARCXMLtoMARC turns slot 1 into MARC in slot 2, and on success
                    // AppendFile adds slot 2 to the end of slot 3. Failure here ends the harvest
                    // with nothing loaded, as in step one.
                    h.MessageBox(this, "An Error has occurred while attempting to process the following file: " + sFiles[1] + ".  Process will stop.", "", false, false);
                    return;

                }

                //Update counter
                if (oList != null)
                {
                    rLen = oList.count();
                }

                h.DoEvents();

                // Retry counter for the current page. It is raised on each failed request and
                // reset to zero when a ListRecords call returns a page, so each page gets its own
                // three retries.
                int r = 0;

                if (oList != null)
                {
                    // Follows resumption tokens until one is missing or blank, or until the inner
                    // block leaves bNextToken false.
                    while (oList.token.resumptionToken != null)
                    {
                        if (oList.token.resumptionToken.Trim().Length == 0)
                        {
                            break;
                        }

                        //Update status
                        h.DoEvents();
                        // Counts tokens attempted, including one whose request later fails.
                        iToken++;

                        //Escape resumption string if needed
                        if (oList.token.resumptionToken != null)
                        {
                            if (oList.token.resumptionToken.Length > 0)
                            {
                                // Unescaped copy kept for the summary text only; the request below
                                // sends oList.token itself.
                                sLastToken = h.UnEscapeString(oList.token.resumptionToken);
                            }
                        }

                        // Kept so a failed attempt can put oList back and resend the same token,
                        // since oList is replaced by the ListRecords result before the outcome is
                        // known.
                        oai2.ListRecord oLastList = oList;
                        bool bRetry = true;
                        // Set only when a page has been converted and appended and carries a
                        // further non-blank token; every other outcome leaves it false and ends
                        // the outer loop.
                        bool bNextToken = false;
                        while (bRetry)
                        {
                            bRetry = false;
                            try
                            {
                                // Reopening with append off truncates slot 0, so it only ever
                                // holds the current page's XML.
                                file = new System.IO.StreamWriter(sFiles[0], false, oDefEncoding);

                                // A new OAI object is made for each attempt, so RawXML and error
                                // describe this request alone.
                                oOAIQuery = new oai2.OAI(this.cmdServer.StringValue);
                                oList = oOAIQuery.ListRecords(oList.token);
                                if (oList != null)
                                {
                                    // A returned page, even an empty one, resets the retry count
                                    // and is added to the running total before its contents are
                                    // checked.
                                    r = 0;
                                    iRecCount += oList.count();
                                    this.pRecs = iRecCount;
                                    lbStatus.StringValue = this.pRecs.ToString() + " records processed...please wait.";
                                    h.DoEvents();

                                    // Only pages with at least one record and non-empty RawXML are
                                    // converted. A page with records but no RawXML is closed and
                                    // dropped with no message, and this also ends the harvest
                                    // because bNextToken stays false.
                                    if (oList.count() > 0)
                                    {
                                        if (oOAIQuery.RawXML != null)
                                        {
                                            if (oOAIQuery.RawXML.Length > 0)
                                            {
                                                // Slot 0 is rewritten and goes through the same two
                                                // conversions as the first page; either failure
                                                // returns without loading the pages already
                                                // appended.
                                                file.WriteLine(oOAIQuery.RawXML);
                                                file.Close();

                                                //MARCXML to MARC translation
                                                if (oEngine.ReadXMLtoXML(ref sFiles[0],
                                                                        ref sFiles[1],
                                                                        ref sSource,
                                                                        out rLen) < 0 || rLen != 0)
                                                {
                                                    h.MessageBox(this, "An Error has occurred while attempting to process the following file: " + sFiles[0] +
                                                                                ".  Process will stop.", "", false, false);
                                                    return;
                                                }

                                                //MARC21/MARC8 to UTF8
                                                if (oEngine.ReadMARCXMLtoMARC(ref sFiles[1],
                                                                                ref sFiles[2],
                                                                                ref sPPC,
                                                                                out rLen) >= 0 && rLen == 0)
                                                {
                                                    //process plus write it out
                                                    AppendFile(sFiles[2], sFiles[3]);
                                                }
                                                else
                                                {
                                                    h.MessageBox(this, "An Error has occurred while attempting to process the following file: " + sFiles[1] + ".  Process will stop.", "", false, false);
                                                    return;
                                                }

                                                //Update counter
                                                rLen = oList.count();

                                                //Continue only while another resumption token is present
                                                if (oList != null &&
                                                    oList.token.resumptionToken != null &&
                                                    oList.token.resumptionToken.Trim().Length != 0)
                                                {
                                                    // A page whose own token is blank or missing leaves
                                                    // bNextToken false, which is the normal end of a
                                                    // harvest.
                                                    bNextToken = true;
                                                }
                                            }
                                            else
                                            {
                                                //closes open file
                                                file.Close();
                                            }
                                        }
                                        else
                                        {
                                            //closes open file
                                            file.Close();
                                        }
                                    }
                                    else
                                    {
                                        //closes open file early
                                        file.Close();

                                        //No resumptionToken present and no records, however, there are ResumptionTokens -- stop
                                        if (oList.token.resumptionToken != null)
                                        {
                                            // An empty page ends the harvest with this note in the
                                            // summary; pages appended so far are still loaded by
                                            // the final step.
                                            sErrorMessage = "ResumptionTokens still present, though no record data is present.  Stopping the harvest to prevent an infinite harvesting loop.";
                                        }
                                        else
                                        {
                                            sErrorMessage =
                                                "Harvesting has been interrupted.  No data was returned by the server.  Stopping the harvest to prevent an infinite harvesting loop.";
                                        }
                                    }
                                }
                                else
                                {
                                    // ListRecords returned null, so the attempt counts as a
                                    // failure and may be retried.
                                    file.Close();

                                    //error is returned -- retry until timeout is met
                                    r++;
                                    // Retries only when the last good page had a token to resend.
                                    if (oLastList.token != null)
                                    {
                                        // Because r is raised before this test, r values 1, 2 and
                                        // 3 retry after a 3 second wait, and the fourth failure in
                                        // a row gives up. The three branches differ only in the
                                        // notice text.
                                        if (r < 4)
                                        {
                                            if (r == 1)
                                            {
                                                this.pError = "OAI Error: resending request(1)";
                                                Thread.Sleep(3000);
                                            }
                                            else if (r == 2)
                                            {
                                                this.pError = "OAI Error: resending request(2)";
                                                Thread.Sleep(3000);
                                            }
                                            else if (r == 3)
                                            {
                                                this.pError = "OAI Error: resending request(3)";
                                                Thread.Sleep(3000);
                                            }
                                            // Restores the previous page so the next attempt
                                            // resends its token; otherwise oList would be null at
                                            // the next ListRecords call.
                                            oList = oLastList;
                                            bRetry = true;
                                        }
                                        else
                                        {
                                            // When the retries run out, bRetry and bNextToken stay
                                            // false, so the harvest ends here. The final step
                                            // still loads what was appended, and the summary
                                            // carries the OAI error name when one was reported.
                                            if (oOAIQuery.error.errorName != null)
                                            {
                                                sErrorMessage = "Generated OAI Error: " + oOAIQuery.error.errorName + "\n";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (oOAIQuery.error.errorName != null)
                                        {
                                            sErrorMessage = "Generated OAI Error: " + oOAIQuery.error.errorName + "\n";
                                        }
                                    }
                                }
                            }
                            catch (TimeoutException ex)
                            {
                                // A timeout uses the same retry count and 3 second waits as a null
                                // response. The continue re-tests bRetry, which is now true, so
                                // the attempt is repeated.
                                file.Close();
                                r++;
                                if (oLastList.token != null)
                                {
                                    if (r < 4)
                                    {
                                        if (r == 1)
                                        {
                                            this.pError = "Connection Error: resending request(1)";
                                            Thread.Sleep(3000);
                                        }
                                        else if (r == 2)
                                        {
                                            this.pError = "Connection Error: resending request(2)";
                                            Thread.Sleep(3000);
                                        }
                                        else if (r == 3)
                                        {
                                            this.pError = "Connection Error: resending request(3)";
                                            Thread.Sleep(3000);
                                        }
                                        oList = oLastList;
                                        bRetry = true;
                                        continue;
                                    }
                                }
                                // Once the retries are used up, a timeout shows the exception,
                                // opens the summary, closes this window and returns. This skips
                                // the final step, so pages appended so far are not loaded into the
                                // editor.
                                h.MessageBox(this, ex.ToString(), "", false, false);

                                frmResultsController newResults = new frmResultsController();
                                newResults.Window.Center();
                                newResults.ShowWindow(this);
                                if (oOAIQuery.error.errorName != null)
                                {
                                    sErrorMessage = "Generated OAI Error (1): " + oOAIQuery.error.errorName;
                                }
                                newResults.LoadResultsScreen(
                                                "Total Records Processed: " + iRecCount.ToString() + "\n" +
                                                "ResumptionToken's Processed: " + iToken.ToString() + "\n" +
                                                "Last ResumptionToken Processed: " + sLastToken + "\n" +
                                                sErrorMessage, frmResultsController.LOAD_TYPE.message_type);
                                this.Close();
                                //Need to close the form
                                return;
                            }
                            catch (WebException webEx)
                            {
                                //Connection error
                                int retryDelay = 3000;
                                // The default wait is 3 seconds. A 503 response whose Retry-After
                                // header passes IsNumeric replaces it with that many seconds; for
                                // example, Retry-After 120 gives a 120000 ms wait before this
                                // retry.
                                file.Close();

                                if (webEx.Status == WebExceptionStatus.ProtocolError)
                                {
                                    var response = webEx.Response as HttpWebResponse;
                                    if (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable)
                                    {
                                        string retryAfter = response.Headers["Retry-After"];
                                        if (retryAfter != null && h.IsNumeric(retryAfter, ""))
                                        {
                                            retryDelay = System.Convert.ToInt32(retryAfter) * 1000;
                                        }
                                    }
                                }

                                r++;

                                // Same three-retry rule as the other failures, but waiting
                                // retryDelay instead of a fixed 3 seconds.
                                if (oLastList.token != null)
                                {
                                    if (r < 4)
                                    {
                                        if (r == 1)
                                        {
                                            this.pError = "Connection Error: resending request(1)";
                                            Thread.Sleep(retryDelay);
                                        }
                                        else if (r == 2)
                                        {
                                            this.pError = "Connection Error: resending request(2)";
                                            Thread.Sleep(retryDelay);
                                        }
                                        else if (r == 3)
                                        {
                                            this.pError = "Connection Error: resending request(3)";
                                            Thread.Sleep(retryDelay);
                                        }
                                        oList = oLastList;
                                        bRetry = true;
                                        continue;
                                    }
                                }
                                // Once the retries are used up, this behaves as a timeout does:
                                // the summary is shown, this window closes and the method returns
                                // before the final step.
                                h.MessageBox(this, webEx.ToString(), "", false, false);

                                frmResultsController newResults = new frmResultsController();
                                newResults.Window.Center();
                                newResults.ShowWindow(this);
                                if (oOAIQuery.error.errorName != null)
                                {
                                    sErrorMessage = "Generated OAI Error (1): " + oOAIQuery.error.errorName;
                                }
                                newResults.LoadResultsScreen(
                                                "Total Records Processed: " + iRecCount.ToString() + "\n" +
                                                "ResumptionToken's Processed: " + iToken.ToString() + "\n" +
                                                "Last ResumptionToken Processed: " + sLastToken + "\n" +
                                                sErrorMessage, frmResultsController.LOAD_TYPE.message_type);

                                this.Close();
                                //Need to close the form
                                return;
                            }
                            catch (Exception ex)
                            {
                                //any error is going to cause the process to stop.
                                file.Close();

                                // Any other exception is not retried. bRetry and bNextToken stay
                                // false, so the loop ends and the final step loads what was
                                // gathered, with the exception text added to the summary message.
                                r++;
                                if (oOAIQuery.error.errorName != null)
                                {
                                    sErrorMessage = "Generated OAI Error (2): " + oOAIQuery.error.errorName;
                                }
                                sErrorMessage += "Inner Error: " + ex.ToString();
                            }
                        }

                        // Leaves the token loop on any outcome other than a converted page that
                        // carries a further token.
                        if (!bNextToken)
                        {
                            break;
                        }
                    }
                }

                // The final step runs the accumulated slot 3 through ReadMarc, and in both
                // branches the result ends up named by sFiles[3], which is what LoadFile receives.
                // With the MARC8 box ticked, CharacterConversion with mode 1 first writes slot 4,
                // then ReadMarc writes from slot 4 back to slot 3.
                try
                {
                    if (this.ckTranslateMARC8.State == NSCellStateValue.On)
                    {
                        sFiles[4] = h.GenerateTempFile();
                        oEngine.CharacterConversion(sFiles[3], sFiles[4], 1);
                        oEngine.ReadMarc(ref sFiles[4], ref sFiles[3], out rLen);
                    }
                    else
                    {
                        sFiles[4] = h.GenerateTempFile();
                        oEngine.ReadMarc(ref sFiles[3], ref sFiles[4], out rLen);
                        // Points slot 3 at ReadMarc's output so that the load and cleanup below
                        // treat it as the result.
                        sFiles[3] = sFiles[4];
                    }

                    //Pass here
                    this.pCaller.LoadFile(sFiles[3], false, true, true);
                    // The bound of Length - 1 limits the loop to indices 0 to 3, and 3 is skipped,
                    // so only slots 0, 1 and 2 are deleted; the loaded file and slot 4 remain.
                    // Each deletion error is ignored on its own.
                    for (int iTemp = 0; iTemp < sFiles.Length -1; iTemp++)
                    {
                        try
                        {
                            if (iTemp != 3)
                            {
                                if (System.IO.File.Exists(sFiles[iTemp]))
                                {
                                    System.IO.File.Delete(sFiles[iTemp]);
                                }
                            }
                        }
                        catch { }
                    }
                    // Reached only after LoadFile returned; an exception anywhere before this
                    // Close goes to the catch below and leaves the harvester open.
                    this.Close();
                    frmResultsController newResults2 = new frmResultsController();
                    newResults2.Window.Center();
                    newResults2.ShowWindow(this);
                    newResults2.LoadResultsScreen(
                                            "Total Records Processed: " + iRecCount.ToString() + "\n" +
                                            "ResumptionToken's Processed: " + iToken.ToString() + "\n" +
                                            "Last ResumptionToken Processed: " + sLastToken + "\n" +
                                            sErrorMessage, frmResultsController.LOAD_TYPE.message_type);
                }
                catch (Exception ex) { h.MessageBox(this, ex.ToString(), "", false, false); }

            }

        }

        /// <summary>
        /// Fills the form from the saved query whose index matches the chosen server item, which
        /// relies on gQueries and the combo list sharing order. The range check skips the case
        /// where no listed item is selected.
        /// </summary>
        void CmdServer_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();

            if ((this.cmdServer.SelectedIndex >= 0) && (gQueries.Count > this.cmdServer.SelectedIndex))
            {
                string[] sSearches = (string[])gQueries[(int)this.cmdServer.SelectedIndex];
                this.cmdServer.StringValue = sSearches[0];
                this.txtSetName.StringValue = sSearches[1];

                // A numeric format field is the index saved from the list and selects that item;
                // anything else is text typed by hand and becomes the combo text.
                if (!h.IsNumeric(sSearches[2], ""))
                {
                    this.cmbMetadataPrefix.StringValue = sSearches[2];
                }
                else
                {
                    this.cmbMetadataPrefix.SelectItem(Convert.ToInt32(sSearches[2]));
                }
                this.txtCrossWalkPath.StringValue = sSearches[3];
                // Entries written back with four fields clear both dates. If a line had exactly
                // five fields, reading index 5 throws, and the catch clears both dates, including
                // the start value already set.
                if (sSearches.Length > 4)
                {
                    try
                    {
                        this.txtStart.StringValue = sSearches[4];
                        this.txtEnd.StringValue = sSearches[5];
                    }
                    catch
                    {
                        this.txtStart.StringValue = "";
                        this.txtEnd.StringValue = "";
                    }
                }
                else
                {
                    this.txtStart.StringValue = "";
                    this.txtEnd.StringValue = "";
                }
            }

        }

        /// <summary>
        /// Reads the file line by line, split on tabs, into the server combo box and gQueries. A
        /// line whose combo add throws is skipped for both, which keeps their indexes aligned. A
        /// missing file is created empty, and any error while creating it is ignored.
        /// </summary>
        private void LoadSearches(String sSource)
        {
            helpers h = new helpers();
            if (System.IO.File.Exists(sSource))
            {
                System.IO.StreamReader file = new System.IO.StreamReader(sSource, System.Text.Encoding.UTF8);

                string[] sArr;
                while (file.Peek() > -1)
                {
                    // An empty line splits into one empty field, so it still adds a blank server
                    // item and a one-field entry.
                    sArr = file.ReadLine().Split("\t".ToCharArray());
                    try
                    {
                        this.cmdServer.Add(NSObject.FromObject(sArr[0]));
                        gQueries.Add(sArr);
                    }
                    catch { }
                }
                file.Close();
            }
            else
            {
                try { System.IO.File.Create(sSource).Close(); }
                catch { }
            }
        }

        /// <summary>
        /// Picks the bundled crosswalk for a listed format. For a typed format no case matches and
        /// the current path is kept. As in the debug URL, labels are lowercased but not trimmed.
        /// </summary>
        void CmbMetadataPrefix_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            switch (this.cmbMetadataPrefix.StringValue.ToLower())
            {
                case "dublin core":
                    this.txtCrossWalkPath.StringValue = h.XSLTPath() + "OAIDCtoMARCXML.xsl";
                    break;
                case "mods":
                    this.txtCrossWalkPath.StringValue = h.XSLTPath() + "OAIMODS2MARC21slim.xsl";
                    break;
                case "oai marc":
                    this.txtCrossWalkPath.StringValue = h.XSLTPath() + "OAIMARC2MARC21slim.xsl";
                    break;
                case "marc21xml":
                    this.txtCrossWalkPath.StringValue = h.XSLTPath() + "OAIMARC21XML.xsl";
                    break;
            }
        }

        void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        #region Designer generated code

        /// <summary>
        /// Outlet properties filled by name from the nib when it loads; each is null before
        /// AwakeFromNib.
        /// </summary>
        [Outlet]
        AppKit.NSButton ckTranslateMARC8 { get; set; }

        [Outlet]
        AppKit.NSComboBox cmbMetadataPrefix { get; set; }

        [Outlet]
        AppKit.NSButton cmdClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdDebugURL { get; set; }

        [Outlet]
        AppKit.NSButton cmdOpen { get; set; }

        [Outlet]
        AppKit.NSButton cmdProcess { get; set; }

        [Outlet]
        AppKit.NSComboBox cmdServer { get; set; }

        [Outlet]
        AppKit.NSTextField lbStatus { get; set; }

        [Outlet]
        AppKit.NSTextField txtCrossWalkPath { get; set; }

        [Outlet]
        AppKit.NSTextField txtEnd { get; set; }

        [Outlet]
        AppKit.NSTextField txtGetRecordNumber { get; set; }

        [Outlet]
        AppKit.NSTextField txtResumptionToken { get; set; }

        [Outlet]
        AppKit.NSTextField txtSetName { get; set; }

        [Outlet]
        AppKit.NSTextField txtStart { get; set; }

        /// <summary>
        /// Disposes each outlet that is set and nulls its property, so a second call does nothing.
        /// </summary>
        void ReleaseDesignerOutlets ()
        {
            if (ckTranslateMARC8 != null) {
                ckTranslateMARC8.Dispose ();
                ckTranslateMARC8 = null;
            }

            if (cmbMetadataPrefix != null) {
                cmbMetadataPrefix.Dispose ();
                cmbMetadataPrefix = null;
            }

            if (cmdClose != null) {
                cmdClose.Dispose ();
                cmdClose = null;
            }

            if (cmdOpen != null) {
                cmdOpen.Dispose ();
                cmdOpen = null;
            }

            if (cmdProcess != null) {
                cmdProcess.Dispose ();
                cmdProcess = null;
            }

            if (cmdServer != null) {
                cmdServer.Dispose ();
                cmdServer = null;
            }

            if (lbStatus != null) {
                lbStatus.Dispose ();
                lbStatus = null;
            }

            if (txtCrossWalkPath != null) {
                txtCrossWalkPath.Dispose ();
                txtCrossWalkPath = null;
            }

            if (txtEnd != null) {
                txtEnd.Dispose ();
                txtEnd = null;
            }

            if (txtGetRecordNumber != null) {
                txtGetRecordNumber.Dispose ();
                txtGetRecordNumber = null;
            }

            if (txtResumptionToken != null) {
                txtResumptionToken.Dispose ();
                txtResumptionToken = null;
            }

            if (txtSetName != null) {
                txtSetName.Dispose ();
                txtSetName = null;
            }

            if (txtStart != null) {
                txtStart.Dispose ();
                txtStart = null;
            }

            if (cmdDebugURL != null) {
                cmdDebugURL.Dispose ();
                cmdDebugURL = null;
            }
        }
        #endregion
    }
}

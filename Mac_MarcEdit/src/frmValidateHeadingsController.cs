/*
 * Checks the name and subject headings of a mnemonic MARC file, or of the file open in a linked
 * editor window, against linked-data vocabularies and reports what it finds. CmdProcess_Activated
 * reads the records line by line and resolves each eligible heading through one resolve_element
 * instance. It counts found, missing and variant headings, and can rewrite headings to the
 * preferred form, append $0 URIs, save downloaded authority records and write brief authority
 * records. The flagged record numbers it leaves in RecordIndex are what CmdExtract_Activated
 * copies into a new editor window, so processing must run before extraction. Rewritten output goes
 * to a temporary file that either becomes an undo step in the editor or replaces the source file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using AppKit;
using Foundation;

using marcedit = meedit60;
using Mac_MarcEdit;
using mengine = mengine60;


namespace Mac_MarcEdit
{
    [Register("frmValidateHeadingsController")]
    public class frmValidateHeadingsController : AppKit.NSWindowController
    {
        /// <summary>
        /// Editor window the dialog is tied to. It stays null unless LoadForm or the
        /// MarcEditor_Window setter assigns it, and both the "[MarcEditor]" source and the undo
        /// step at the end of processing read it.
        /// </summary>
        frmMarcEditorController pCaller = null;
        public frmMarcEditorController MarcEditor_Window
        {
            get
            {
                return pCaller;
            }
            set
            {
                pCaller = value;
            }
        }
        private Dictionary<string, string> cache_index = new Dictionary<string, string>(100000);
        private Dictionary<string, string> uri_index = new Dictionary<string, string>(100000);
        /// <summary>
        /// Record numbers of the records flagged during the last processing run. Each is the
        /// zero-based count of leader lines seen so far, the same numbering CmdExtract_Activated
        /// rebuilds when it walks the file again.
        /// </summary>
        private ArrayList RecordIndex = new ArrayList();
        /// <summary>
        /// Tab-delimited summary built during processing: one line per flagged record, holding its
        /// number and the colon-terminated 1xx, 6xx and 7xx heading lists.
        /// </summary>
        private string sTabbed = "";
        /// <summary>
        /// Set from each leader line: false when leader position 9 is "a", true otherwise. It keeps
        /// its value until the next leader, and it picks both the flag passed to ReadXML and the
        /// character placed in generated authority leaders.
        /// </summary>
        private bool isMARC8 = true;

        #region Constructors

        // Called when created from unmanaged code
        public frmValidateHeadingsController(IntPtr handle) : base(handle)
        {
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmValidateHeadingsController(NSCoder coder) : base(coder)
        {
        }
        // Call to load from the XIB/NIB file
        public frmValidateHeadingsController() : base("frmValidateHeadings")
        {
        }

        #endregion

        #region Windows Calls

        //strongly typed window accessor
        public new frmValidateHeadings Window
        {
            get
            {
                return (frmValidateHeadings)base.Window;
            }
        }


        /// <summary>
        /// Runs once the window's outlets are connected: it hides the cache checkbox, wires each
        /// button to its handler and resizes the window's labels.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            ckDeleteLocalCache.Hidden = true;
            cmdClose.Activated += CmdClose_Activated;
            cmdOpen.Activated += CmdOpen_Activated;
            cmdProcess.Activated += CmdProcess_Activated;
            cmdExtract.Activated += CmdExtract_Activated;
            cmdSaveDelimited.Activated += CmdSaveDelimited_Activated;
            ckGenerateBriefAuthorities.Activated += CkGenerateBriefAuthorities_Activated;
            helpers h = new helpers();
            h.SizeLabels(this.Window);
        }


        /// <summary>
        /// /Handle the generate brief authorities checkbox activation event
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void CkGenerateBriefAuthorities_Activated(object sender, EventArgs e)
        {
            bool bHidden = false;
            //Hide the field2
            if (ckGenerateBriefAuthorities.State == NSCellStateValue.On)
            {
                bHidden = false;
            }
            else
            {
                bHidden = true;
            }
            // Label, path field and save button share one visibility and are shown only while the
            // checkbox is on; the path field is the file CmdProcess_Activated opens for brief
            // authority output.
            lbAuthorities.Hidden = bHidden;
            txtAuthorities.Hidden = bHidden;
            cmdAuthoritiesSave.Hidden = bHidden;
        }

        private void CmdSaveDelimited_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Copies the records flagged by the last processing run into a new mnemonic file and opens
        /// that file in a new editor window. With no prior run, or when nothing was flagged,
        /// RecordIndex is empty and only a message is shown.
        /// </summary>
        private void CmdExtract_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            mengine.mengine60 xEngine = h.CreateMARCEngine();
            string sTempFile = "";
            if (RecordIndex.Count > 0)
            {
                // Sorting puts the record numbers in ascending order; membership is tested with
                // Contains, so the order does not change which records are copied.
                RecordIndex.Sort();
                string sSourceFile = txtSource.StringValue;
                // The "[MarcEditor]" placeholder set by LoadForm means the editor's current
                // content is saved to a temp file and read from there.
                if (sSourceFile.ToLower() == "[marceditor]")
                {
                    sTempFile = h.GenerateTempFile();
                    MarcEditor_Window.SaveFile(sTempFile,false,false,false);
                    sSourceFile = sTempFile;
                }
                else if (h.IsMARC(sSourceFile))
                {
                    // Binary MARC is first converted to mnemonic text in a temp file, because the
                    // loop below splits records on blank lines.
                    string sTemp = h.GenerateTempFile();
                    int nFlag = 0;
                    xEngine.ReadMarc(ref sSourceFile, ref sTemp, out nFlag);
                    sSourceFile = sTemp;
                }


                string tempFile = h.GenerateTempFile() + ".mrk";

                // Reader and writer both use code page 1252, so the text is decoded and encoded
                // again with the same table.
                System.IO.StreamReader streamreader = new System.IO.StreamReader(sSourceFile, Encoding.GetEncoding(1252), false);
                System.IO.StreamWriter streamwriter = new System.IO.StreamWriter(tempFile, false, Encoding.GetEncoding(1252));

                int nRecordCount = 0;
                string readLine = "";
                string sData = "";

                // The loop keeps going for one extra pass after the last line so that a final
                // record with no blank line after it is still closed. nRecordCount counts only
                // non-empty records, starting at zero, so it matches the nLine values stored by
                // processing when each record holds exactly one leader line.
                while (streamreader.Peek() > -1 || readLine.Trim().Length > 0)
                {
                    readLine = streamreader.ReadLine() ?? "";
                    //Split records
                    if (readLine.Trim().Length == 0)
                    {
                        //write data
                        if (sData.Length > 0)
                        {
                            // Example: RecordIndex {0, 2} copies the first and third records and
                            // skips the second.
                            if (RecordIndex.Contains(nRecordCount))
                            {
                                // sData already ends with a newline, so WriteLine leaves a blank
                                // line between copied records.
                                streamwriter.WriteLine(sData);
                            }
                            sData = "";
                            nRecordCount++;
                        }
                    }
                    else
                    {
                        // Each non-blank line is appended with a newline, so a record is kept line
                        // for line.
                        sData = sData + readLine + Environment.NewLine;
                    }
                }
                streamreader.Close();
                streamwriter.Close();

              
                //Load the New File as a MarcEditor Window....
                frmMarcEditorController oMar = new frmMarcEditorController();
                // The extracted file opens in a new editor window, separate from any linked one,
                // and is centered and shown before the confirmation message.
                oMar.LoadWindow();
                oMar.LoadFile(tempFile,true,true,false);
                
                oMar.Window.Center();
                oMar.ShowWindow(this);
                h.MessageBox(this, "Files have been extracted","Record Extractions",false, false);
            }
            else
            {
                h.MessageBox(this, "No records are tagged to be extracted.","Record Extractions", false, false);
                
            }
        }

        /// <summary>
        /// Runs the whole validation in one pass over the source. Per-record state (sData,
        /// sNotFound, sCData, the three invalid-heading lists and FLAG) is cleared at each blank
        /// line, while counters, LCCache, CacheQuery, sDisplay, RecordIndex and sTabbed last for
        /// the whole run. Output files are opened before the loop and closed after it, and the
        /// summary is built only once every record has been read.
        /// </summary>
        private void CmdProcess_Activated(object sender, EventArgs e)
        {
            //Open file processor
            helpers h = new helpers();
            // Lookup cache for this run only, keyed by vocabulary service; each value is a
            // Hashtable from normalized heading to the resolver's result table. A heading already
            // seen under the same service skips the resolver call and also skips the authority
            // download.
            Hashtable LCCache = new Hashtable();
            RecordIndex = new ArrayList();
            // Headings already queued for a brief authority in this run, so that each heading gets
            // at most one generated record; a later repeat is counted as invalid instead.
            Hashtable CacheQuery = new Hashtable();
            // Bib lines whose headings were queued for brief authorities in the current record;
            // they are written out and cleared at the record's end.
            ArrayList AuthorityList = new ArrayList();
            //Initialize all indexes
            string sData = "";
            string sNotFound = "";
            string sHeading = "";
            string sDisplay = "";
            string sT_Inv600 = "";
            string sT_Inv1xx = "";
            string s7xxInv = "";
            sTabbed = "";
            // Sum of lookup times in seconds over nLookups lookups, cache hits included; the
            // summary divides it to print the average.
            double AverageTime = 0;
            int nLookups = 0;
            int nCount1xx = 0;
            int nCount60x = 0;
            int nCount7xx = 0;
            int nCount1xxInv = 0;
            int nCount600Inv = 0;
            int n7xxInv = 0;
            int nFixed1xx = 0;
            int nFixed6xx = 0;
            int nFixed7xx = 0;
            int nRecordGood = 0;
            int nRecordBad = 0;
            int nRecordCount = 0;
            string sRecordTitle = "";
            // Set when the current record holds a heading that counts as invalid; at the record's
            // end it decides whether the record is counted good or bad and whether it goes into
            // RecordIndex.
            bool FLAG = false;
            DateTime dBegin = DateTime.Now;
            DateTime dBeginT, dEndT;
            Hashtable propertyBag = new Hashtable();
            string sProfile = "";            
            marcedit.meedit60 oEdit = new marcedit.meedit60();
            oEdit.MARCEDIT_VERSION = clsGlobal.VERSION_NUMBER;
            //Check to see if a profile is available
            if (File.Exists(h.ConfigPath() + "linked_data_profile.xml"))
            {                
                sProfile = h.ConfigPath() + "linked_data_profile.xml";
            }

            // Falls back to the internal rules when no profile path was set.
            if (!File.Exists(sProfile))
            {
                //Load defaults
                string sRules = oEdit.ReturnInternalRulesFile();
                oEdit.LoadRules(sRules, ref propertyBag);
            }
            else{
                StreamReader sr2 = new StreamReader(sProfile, Encoding.UTF8);
                string sXML = sr2.ReadToEnd();
                sr2.Close();
                oEdit.LoadRules(sXML, ref propertyBag);
            }

            string File_Location = txtSource.StringValue;
            StreamWriter sw = null;
            string sUndoFile = "";
            StreamWriter tWrite = null;
            string sSaveFile = "";
            StreamWriter sWrite = null;

            // Downloaded authority records go to a file the user picks. If the dialog gives back
            // an empty path, sWrite stays null and every download below is skipped even though the
            // checkbox is on.
            if (ck_downloadLC.State == NSCellStateValue.On)
            {
                sSaveFile = h.SaveDialog(Window,"Save LC Authorities to File", 
                                         Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), 
                                         new string[] {"mrc", "txt"});

                if (sSaveFile.Trim().Length > 0)
                {
                    sWrite = new StreamWriter(sSaveFile, false, new UTF8Encoding(false));
                }
            }

            // Brief authority output is written only when the checkbox is on and a path was
            // entered; otherwise sw stays null and queued headings produce no file.
            if (ckGenerateBriefAuthorities.State == NSCellStateValue.On && txtAuthorities.StringValue.Length > 0)
            {
                //Open it
                sw = new StreamWriter(txtAuthorities.StringValue, false, new UTF8Encoding(false));
            }

            // The editor's content is saved to a temp file, and File_Location then points at that
            // copy, which is also the path handed to the undo step at the end.
            if (File_Location.ToLower() == "[marceditor]")
            {
                //Save this to temp file and open
                string sFile = h.GenerateTempFile();

                MarcEditor_Window.SaveFile(sFile, false, false, false);
                File_Location = sFile;
                
            }

            // The rewritten copy of the file is collected in a temp file only when headings may
            // change; the same two checkboxes guard every later use of tWrite, so it is never used
            // while null.
            if (ckCorrectVariants.State == NSCellStateValue.On || ckAddUris.State == NSCellStateValue.On)
            {
                sUndoFile = h.GenerateTempFile();

                tWrite = new StreamWriter(sUndoFile, false, new UTF8Encoding(false));
            }
            // One resolver instance handles normalization, lookups and reading authority records
            // for the whole run.
            melinked_data.resolve_element oResolver = new melinked_data.resolve_element();
            oResolver.MARCEDIT_VERSION = clsGlobal.VERSION_NUMBER;
            h.CreateMARCEngine();
            // Input is read as UTF-8 with byte-order-mark detection turned off; the rewritten file
            // is written as UTF-8 without a BOM.
            System.IO.StreamReader srFile = new System.IO.StreamReader(File_Location, System.Text.Encoding.UTF8, false);
            string sResult = "";
            string sCData = "";
            // Zero-based number of the current record, raised on each leader line; it starts at -1
            // so that the first leader gives 0.
            int nLine = -1;
            string sTemp = "";

            while (srFile.Peek() > -1 || sResult.Trim().Length > 0)
            {
                sResult = srFile.ReadLine() ?? "";
                // A record ends at a blank line. After a last line that is not blank the loop runs
                // once more with an empty line, so that line is parsed and copied into sCData
                // before the record is closed.
                if (sResult.Trim().Length == 0)
                {
                    //Okay...write data!
                    if (sData.Trim().Length > 0 || sNotFound.Length > 0)
                    {
                        // nLine is still the number of the record just closed here, since it only
                        // changes at the next leader.
                        sDisplay += "Record #" + nLine.ToString() + System.Environment.NewLine + sData + sNotFound + System.Environment.NewLine;
                    }
                    // Raised on every blank line, so consecutive blank lines each add to the total
                    // and to nRecordGood.
                    nRecordCount++;

                    if (!FLAG)
                    {
                        nRecordGood++;
                    }
                    else if (FLAG)
                    {
                        // Example: record 4 with one invalid 100 and two invalid 650s adds "4", a
                        // tab, "<name>:", a tab, "<subject1>:<subject2>:", a tab and a newline.
                        sTabbed += nLine.ToString() + "\t" + sT_Inv1xx + "\t" + sT_Inv600 + "\t" + s7xxInv + System.Environment.NewLine;
                        RecordIndex.Add(nLine);
                        nRecordBad++;
                    }


                    //Really, if only fixing...I don't need to do any sort of output...as the update array now carries all information to write.
                    if (ckCorrectVariants.State == NSCellStateValue.On || ckAddUris.State == NSCellStateValue.On)
                    {
                        // sCData ends with a newline, so WriteLine adds the blank line that
                        // separates records in the rewritten file.
                        tWrite.WriteLine(sCData);
                    }

                    // Queued headings become brief authority records only at the record's end,
                    // when the 245 title of this record has been read whatever the field order.
                    if (AuthorityList.Count > 0)
                    {
                        //Process
                        foreach (object Heading in AuthorityList)
                        {
                            string cIndicator = " ";
                            // The character for the generated leader follows the bib record: a
                            // space when isMARC8 is true, "a" otherwise.
                            if (!isMARC8) cIndicator = "a";
                            string sOutput = BuildAuthority(Heading.ToString(), sRecordTitle, cIndicator);
                            if (!String.IsNullOrEmpty(sOutput) && sw != null) sw.WriteLine(sOutput);
                        }
                        // Cleared so that a record's queued headings are written only once.
                        AuthorityList.Clear();
                    }

                    //Reset
                    sT_Inv600 = "";
                    // Per-record state is cleared here; isMARC8 and sRecordTitle are not, and they
                    // keep their values until the next leader or 245 line.
                    sT_Inv1xx = "";
                    s7xxInv = "";
                    sNotFound = "";
                    sData = "";
                    sCData = "";
                    FLAG = false;

                }
                else
                {
                    #region Block Selection
                    // Dispatch on the "=TAG" prefix of the mnemonic line. Lines look like "=TAG",
                    // two spaces, two indicators, then data, so offset 7 is the second indicator
                    // and the data starts at offset 8.
                    switch (sResult.Substring(0, 4))
                    {
                        case "=245":
                            // Kept across records until the next 245 line, with subfield codes
                            // removed; BuildAuthority uses it as the $b of the 670 it writes.
                            sRecordTitle = sResult.Substring(8);
                            sRecordTitle = NormalizeMARC(sRecordTitle);
                            break;                                                                      
                        case "=LDR":
                        case "=ldr":
                        case "=000":
                            // Offset 15 is leader position 9, because the line starts with "=LDR"
                            // and two spaces.
                            if (sResult.Substring(15, 1) == "a")
                                isMARC8 = false;
                            else
                                isMARC8 = true;

                            // When correcting variants, the leader starts the new sCData and
                            // sResult is blanked so the compose step does not add it a second
                            // time. When only adding URIs, sCData is reset here and the compose
                            // step adds the leader itself.
                            if (ckCorrectVariants.State == NSCellStateValue.On)
                            {
                                sCData = sResult + System.Environment.NewLine;
                                sResult = "";
                            }
                            else
                            {
                                sCData = "";
                            }

                            // Each leader starts a new record number and refreshes the status
                            // label.
                            nLine++;
                            lbStatus.StringValue = "Processing Record #" + nLine.ToString() + "...Please wait.";
                            h.DoEvents();
                            break;
                        case "=100":
                        case "=110":
                        case "=111":
                        case "=130":
                        case "=600":
                        case "=610":
                        case "=611":
                        case "=700":
                        case "=710":
                        case "=711":
                        case "=730":
                            if (ckAuthorize1xx.State == NSCellStateValue.On)
                            {
                                // 6xx names are looked up only when the second indicator is 0,
                                // while 1xx and 7xx lines pass regardless. Example: "=600  10..."
                                // passes and "=600  17..." is skipped.
                                if (((sResult.Substring(0, 2) != "=6") || (sResult.Substring(7, 1) == "0")) == true)
                                {
                                    // Tags with no rule in the loaded rules are not looked up.
                                    if (propertyBag.ContainsKey(sResult.Substring(1, 3)))
                                    {
                                        marcedit.BibFrameTools.FIELD_RULE rule = (marcedit.BibFrameTools.FIELD_RULE)propertyBag[sResult.Substring(1, 3)];

                                        // Only the personal-name tags 100, 600 and 700 pass true
                                        // as the last argument of NormalizeNameEx; 110, 111, 130
                                        // and their 6xx and 7xx forms pass false.
                                        if (sResult.Substring(0,3) == "=10"
                                            || sResult.Substring(0,3) == "=60"
                                            || sResult.Substring(0,3) == "=70")
                                        {
                                            sHeading = oResolver.NormalizeNameEx(sResult.Substring(8), rule.subfield, true);
                                        }
                                        else
                                        {
                                             sHeading = oResolver.NormalizeNameEx(sResult.Substring(8), rule.subfield, false);
                                        }
                                        // Headings containing "{" go through ConvertToUTF8 before
                                        // lookup; that method returns its input when conversion
                                        // throws.
                                        if (sHeading.IndexOf("{") > -1) sHeading = ConvertToUTF8(sHeading);
                                            
                                        Hashtable ht = new Hashtable();
                                        dBeginT = DateTime.Now;

                                        // The vocabulary starts as DEFAULT, and an entry "0" in
                                        // the rule's second-indicator table can name another
                                        // service through GetVocabService.
                                        melinked_data.resolve_element.LinkResolverService vocab = melinked_data.resolve_element.LinkResolverService.DEFAULT;
                                        //Check vocabularies
                                        if (rule.ind2 != null && rule.ind2.ContainsKey("0"))
                                        {
                                            //Need to set a vocabulary.
                                            vocab = oEdit.GetVocabService(rule.ind2["0"].ToString());
                                        }

                                        // FAST_AUTO forces the FAST service. All three branches
                                        // below follow one cache pattern: the first use of a
                                        // service creates its table, a cached heading reuses its
                                        // result table and URI, and any other heading is resolved
                                        // and added. Only resolver calls trigger an authority
                                        // download into sWrite, never cache hits.
                                        if (rule.special_instructions 
                                                           == marcedit.BibFrameTools.processing_instructions.FAST_AUTO)
                                        {
                                            vocab = melinked_data.resolve_element.LinkResolverService.FAST;
                                            if (!LCCache.ContainsKey(vocab))
                                            {
                                                // The empty table added here is replaced by subHT
                                                // once the first lookup for this service is done.
                                                LCCache.Add(vocab, new Hashtable());
                                                sTemp = oResolver.ResolveTerm(sHeading, vocab, string.Empty, ref ht, "", "");
                                                Hashtable subHT = new Hashtable();
                                                subHT.Add(sHeading, ht);
                                                LCCache[vocab] = subHT;
                                                if (ck_downloadLC.State == NSCellStateValue.On)
                                                {
                                                    // A download needs both a URI from the lookup and an
                                                    // open save file.
                                                    if (ht["X-URI"] != null && sWrite != null)
                                                        sWrite.Write(h.DownloadLCCN(ht["X-URI"].ToString()));
                                                }
                                            }
                                            else if (((Hashtable)LCCache[vocab]).ContainsKey(sHeading))
                                            {
                                                // Cache hit: the stored result table is reused, and
                                                // its URI becomes the lookup result without calling
                                                // the resolver.
                                                ht = (Hashtable)((Hashtable)LCCache[vocab])[sHeading];
                                                sTemp = (string)ht["X-URI"];
                                            }
                                            else
                                            {
                                                //Look it up
                                                sTemp = oResolver.ResolveTerm(sHeading, vocab, string.Empty, ref ht, "", "");
                                                // nht is the same table object already stored in
                                                // LCCache, so adding the heading updates the cache
                                                // directly; the key is new because the branch above
                                                // already tested for it.
                                                Hashtable nht = (Hashtable)LCCache[vocab];
                                                nht.Add(sHeading, ht);
                                                LCCache[vocab] = nht;
                                                if (ck_downloadLC.State == NSCellStateValue.On)
                                                {
                                                    if (ht["X-URI"] != null && sWrite != null)
                                                        sWrite.Write(h.DownloadLCCN(ht["X-URI"].ToString()));
                                                }
                                            }
                                        }
                                        else if ((rule.special_instructions 
                                                  == marcedit.BibFrameTools.processing_instructions.FASTLCSH
                                                  || rule.special_instructions
                                                  == marcedit.BibFrameTools.processing_instructions.BIBFRAME_LC)
                                                 && vocab == melinked_data.resolve_element.LinkResolverService.DEFAULT)
                                        {
                                            // FASTLCSH and BIBFRAME_LC use the LC service only
                                            // when the rule named no vocabulary; otherwise the
                                            // final branch uses the vocabulary already chosen.
                                            vocab = melinked_data.resolve_element.LinkResolverService.LC;
                                            if (!LCCache.ContainsKey(vocab))
                                            {
                                                LCCache.Add(vocab, new Hashtable());
                                                sTemp = oResolver.ResolveTerm(sHeading,
                                                                           vocab, string.Empty, ref ht, "","");

                                                Hashtable subHT = new Hashtable();
                                                subHT.Add(sHeading, ht);
                                                LCCache[vocab] = subHT;
                                                if (ck_downloadLC.State == NSCellStateValue.On)
                                                {
                                                    if (ht["X-URI"] != null && sWrite != null)
                                                        sWrite.Write(h.DownloadLCCN(ht["X-URI"].ToString()));
                                                }
                                            }
                                            else if (((Hashtable)LCCache[vocab]).ContainsKey(sHeading))
                                            {
                                                ht = (Hashtable)((Hashtable)LCCache[vocab])[sHeading];
                                                sTemp = (string)ht["X-URI"];
                                            }
                                            else
                                            {
                                                //Look it up
                                                sTemp = oResolver.ResolveTerm(sHeading,
                                                                           vocab, string.Empty, ref ht, "","");
                                                Hashtable nht = (Hashtable)LCCache[vocab];
                                                nht.Add(sHeading, ht);
                                                LCCache[vocab] = nht;
                                                if (ck_downloadLC.State == NSCellStateValue.On)
                                                {
                                                    if (ht["X-URI"] != null && sWrite != null)
                                                        sWrite.Write(h.DownloadLCCN(ht["X-URI"].ToString()));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Any other rule resolves against the vocabulary
                                            // chosen above, DEFAULT included, and each service
                                            // keeps its own cache table.
                                            if (!LCCache.ContainsKey(vocab))
                                            {
                                                LCCache.Add(vocab, new Hashtable());
                                                sTemp = oResolver.ResolveTerm(sHeading, 
                                                                          vocab, "", ref ht, "","");

                                                Hashtable subHT = new Hashtable();
                                                subHT.Add(sHeading, ht);
                                                LCCache[vocab] = subHT;
                                                if (ck_downloadLC.State == NSCellStateValue.On)
                                                {
                                                    if (ht["X-URI"] != null && sWrite != null)
                                                        sWrite.Write(h.DownloadLCCN(ht["X-URI"].ToString()));
                                                }
                                            }
                                            else if (((Hashtable)LCCache[vocab]).ContainsKey(sHeading))
                                            {
                                                ht = (Hashtable)((Hashtable)LCCache[vocab])[sHeading];
                                                sTemp = (string)ht["X-URI"];
                                            }
                                            else
                                            {
                                                //Look it up
                                                sTemp = oResolver.ResolveTerm(sHeading, 
                                                                          vocab,  string.Empty, ref ht, "","");
                                                Hashtable nht = (Hashtable)LCCache[vocab];
                                                nht.Add(sHeading, ht);
                                                LCCache[vocab] = nht;
                                                if (ck_downloadLC.State == NSCellStateValue.On)
                                                {
                                                    if (ht["X-URI"] != null && sWrite != null)
                                                        sWrite.Write(h.DownloadLCCN(ht["X-URI"].ToString()));
                                                }
                                            }
                                        }
                                        dEndT = DateTime.Now;
                                        // The timed span includes the cache check, so cache hits
                                        // lower the average.
                                        AverageTime = AverageTime + (dEndT - dBeginT).TotalSeconds;
                                        nLookups++;
                                        

                                        // A URI in the result table overrides the resolver's
                                        // return value; on a cache hit the two are already the
                                        // same.
                                        if (ht["X-URI"] != null)
                                            sTemp = (string)ht["X-URI"];

                                        string Term = (string)ht["X-PrefLabel"];
                                        string UriTerm = (string)ht["X-URI"];
                                        
                                        // Three outcomes follow. A URI not yet in the line means
                                        // the heading is compared with the preferred label, a URI
                                        // already in the line counts as found without comparison,
                                        // and no URI counts as not found.
                                        if ((sTemp.Trim().Length) > 0 && ((sResult.IndexOf(sTemp) < 0)))
                                        {
                                            if (sResult.Substring(1, 1) == "1")
                                            {
                                                // The comparison ignores case, surrounding spaces
                                                // and Unicode normalization form. Example: "smith,
                                                // john" against "Smith, John" matches and only
                                                // raises nCount1xx, while "Smith, J." against
                                                // "Smith, John" is a variant.
                                                if (Term.Trim().Length > 0 && ((sHeading.ToLowerInvariant().Trim().Normalize()) != ((Term).ToLowerInvariant().Trim().Normalize())))
                                                {
                                                    //Headings don't match...
                                                    //Variant correction
                                                    sData = sData + "Term in Record: " + sHeading.Normalize() + System.Environment.NewLine + "LC Preferred Term: " + Term.Normalize() + System.Environment.NewLine + "URL: " + sTemp + System.Environment.NewLine + System.Environment.NewLine;
                                                    //Code to edit
                                                    nFixed1xx++;
                                                    // With correction off, a 1xx variant is reported and
                                                    // counted but does not flag the record.
                                                    if (ckCorrectVariants.State == NSCellStateValue.On)
                                                    {
                                                        // ReadXML gets 1 for records read as UTF-8 and 3 for
                                                        // MARC-8 records; any flag other than 1 also makes
                                                        // ReadXML pass its result through ConvertUTF8String.
                                                        int nFlag = 1;
                                                        if (isMARC8)
                                                            nFlag = 3;
                                                        // The text from ReadUri is encoded to code-page-1252
                                                        // bytes and those bytes are decoded as UTF-8 before
                                                        // parsing.
                                                        string nText = Encoding.UTF8.GetString(Encoding.GetEncoding(1252).GetBytes(oResolver.ReadUri(sTemp + ".marcxml.xml")));

                                                        // The field with this line's own tag in the fetched
                                                        // authority record supplies the new data.
                                                        string sReplace = ReadXML(nText,sResult.Substring(1,3), nFlag);
                                                      
                                                        if (sReplace.Trim().Length > 0)
                                                        {
                                                            // The first 8 characters (tag, spaces and
                                                            // indicators) are kept, and only the data after them
                                                            // is replaced.
                                                            sResult = sResult.Substring(0, 8) + sReplace;
                                                        }
                                                        else
                                                        {
                                                            //if it was a Heading -> Variant and not possible to precisely turn it around...its just a bad match.
                                                            sT_Inv1xx = sT_Inv1xx + sHeading + ":";
                                                            // An empty replacement leaves the line unchanged,
                                                            // lists the heading in the 1xx invalid list and
                                                            // flags the record, without raising nCount1xxInv.
                                                            FLAG = true;
                                                        }
                                                    }
                                                }
                                                else if ((Term.Trim().Length == 0))
                                                {
                                                    //Keep invalid...
                                                    sNotFound = sNotFound + "Heading not found for: " + sHeading + System.Environment.NewLine;
                                                    // Only 100 lines (tag starting "10") can be queued
                                                    // for a brief authority here; for 110, 111 and 130
                                                    // the two characters are "11" or "13".
                                                    if ((ckGenerateBriefAuthorities.State == NSCellStateValue.On) && (sResult.Substring(1, 2) == "10"))
                                                    {
                                                        // The first not-found occurrence of a heading in the
                                                        // run is queued and leaves the record unflagged;
                                                        // later occurrences are counted as invalid and flag
                                                        // it.
                                                        if (!CacheQuery.ContainsKey(sHeading))
                                                        {
                                                            sNotFound = sNotFound + "Heading automatically generate for: " + sHeading + System.Environment.NewLine;
                                                            // CacheQuery only marks the heading as taken, while
                                                            // AuthorityList holds the full bib line that
                                                            // BuildAuthority will read at the record's end.
                                                            CacheQuery.Add(sHeading, sResult);
                                                            AuthorityList.Add(sResult);
                                                        }
                                                        else
                                                        {
                                                            sT_Inv1xx = sT_Inv1xx + sHeading + ":";
                                                            nCount1xxInv++;
                                                            FLAG = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        sT_Inv1xx = sT_Inv1xx + sHeading + ":";
                                                        nCount1xxInv++;
                                                        FLAG = true;
                                                    }
                                                }
                                                else
                                                {
                                                    // A non-empty preferred label equal to the heading
                                                    // after normalization counts as a found heading.
                                                    nCount1xx += 1;
                                                }
                                            }
                                            else if (sResult.Substring(1, 1) == "7")
                                            {
                                                // 7xx lines follow the 1xx logic with a different
                                                // flagging rule: a variant flags the record only
                                                // when correction is off.
                                                if (Term.Trim().Length > 0 && ((sHeading.ToLowerInvariant().Trim().Normalize()) != ((Term).ToLowerInvariant().Trim().Normalize())))
                                                {
                                                    sData = sData + "Term in Record: " + sHeading.Normalize() + System.Environment.NewLine + "LC Preferred Term: " + Term.Normalize() + System.Environment.NewLine + "URL: " + sTemp + System.Environment.NewLine;

                                                    nFixed7xx++;
                                                    //Code to edit
                                                    if (ckCorrectVariants.State == NSCellStateValue.On)
                                                    {
                                                        int nFlag = 1;
                                                        if (isMARC8)
                                                            nFlag = 3;
                                                        string nText = Encoding.UTF8.GetString(Encoding.GetEncoding(1252).GetBytes(oResolver.ReadUri(sTemp + ".marcxml.xml")));
                                                        // The 7xx tag is mapped to its 1xx form for the
                                                        // search. Example: "=710" gives "1" + "10 " = "110
                                                        // ", so FindField matches lines starting "=110 ".
                                                        string sReplace = ReadXML(nText, "1" + sResult.Substring(2, 3), nFlag);
                                                        if (sReplace.Trim().Length > 0)
                                                        {
                                                            // When no matching field is found, the line stays as
                                                            // it was and the record is not flagged.
                                                            sResult = sResult.Substring(0, 8) + sReplace;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // With correction off, the variant goes into the 7xx
                                                        // invalid list and flags the record.
                                                        s7xxInv = s7xxInv + sHeading + ":";
                                                        FLAG = true;
                                                    }
                                                }
                                                else if ((Term.Trim().Length == 0))
                                                {
                                                    //keep invalid
                                                    s7xxInv = s7xxInv + sHeading + ":";
                                                    // The heading goes into the 7xx list before the
                                                    // brief-authority check, so it is listed even when
                                                    // it ends up queued.
                                                    sNotFound = sNotFound + "Heading not found for: " + sHeading + System.Environment.NewLine;
                                                    // Only 700 lines (tag starting "70") can be queued
                                                    // here.
                                                    if ((ckGenerateBriefAuthorities.State == NSCellStateValue.On) && (sResult.Substring(1, 2) == "70"))
                                                    {
                                                        if (!CacheQuery.ContainsKey(sHeading))
                                                        {
                                                            sNotFound = sNotFound + "Heading automatically generate for: " + sHeading + System.Environment.NewLine;
                                                            AuthorityList.Add(sResult);
                                                            CacheQuery.Add(sHeading, sResult);

                                                        }
                                                        else
                                                        {
                                                            n7xxInv++;
                                                            FLAG = true;
                                                        }

                                                    }
                                                    else
                                                    {
                                                        n7xxInv++;
                                                        FLAG = true;
                                                    }

                                                }
                                                else
                                                {
                                                    nCount7xx += 1;
                                                }
                                            }
                                            else if (sResult.Substring(1, 1) == "6")
                                            {
                                                // 6xx lines never get replacement data. A variant or
                                                // missing heading always flags the record, and
                                                // nCount60x rises in every case of this branch,
                                                // including matches.
                                                if (Term.Trim().Length > 0 && ((sHeading.ToLowerInvariant().Trim().Normalize()) != (Term.ToLowerInvariant().Trim().Normalize())))
                                                {
                                                    sData = sData + "Term in Record: " + sHeading.Normalize() + System.Environment.NewLine + "LC Preferred Term: " + Term.Normalize() + System.Environment.NewLine + "URL: " + sTemp + System.Environment.NewLine;

                                                    //Code to edit
                                                    nFixed6xx++;
                                                    sT_Inv600 = sT_Inv600 + sHeading + ":";
                                                    FLAG = true;

                                                }
                                                else if ((Term.Trim().Length == 0))
                                                {
                                                    //keep invalid
                                                    sNotFound = sNotFound + "Heading not found for: " + sHeading + System.Environment.NewLine;
                                                    sT_Inv600 = sT_Inv600 + sHeading + ":";
                                                    nCount600Inv++;
                                                    FLAG = true;
                                                }
                                                nCount60x++;
                                            }
                                        }
                                        else if ((sTemp.Trim().Length > 0) && sResult.IndexOf(sTemp) > -1)
                                        {
                                            // The URI is already in the line, so the heading is
                                            // counted as found without comparing labels.
                                            if (sResult.Substring(1, 1) == "1")
                                            {
                                                nCount1xx += 1;
                                            }
                                            else if (sResult.Substring(1, 1) == "7")
                                            {
                                                nCount7xx += 1;
                                            }
                                            else if (sResult.Substring(1, 1) == "6")
                                            {
                                                nCount60x += 1;
                                            }
                                        }
                                        else
                                        {
                                            // No URI came back. The heading is reported as not
                                            // found, and the record is flagged after the counting
                                            // below, even when the heading was queued for a brief
                                            // authority.
                                            sNotFound = sNotFound + "Heading not found for: " + sHeading + System.Environment.NewLine;
                                            if (sResult.Substring(1, 1) == "1")
                                            {
                                                // Only 100 headings can be queued; a repeat of a
                                                // queued heading, or any other 1xx, goes into the
                                                // invalid list.
                                                if ((ckGenerateBriefAuthorities.State == NSCellStateValue.On && (sResult.Substring(1, 2) == "10")))
                                                {
                                                    if (!CacheQuery.ContainsKey(sHeading))
                                                    {
                                                        sNotFound = sNotFound + "Heading automatically generate for: " + sHeading + System.Environment.NewLine;
                                                        AuthorityList.Add(sResult);
                                                        CacheQuery.Add(sHeading, sResult);

                                                    }
                                                    else
                                                    {
                                                        sT_Inv1xx = sT_Inv1xx + sHeading + ":";
                                                        nCount1xxInv++;
                                                    }
                                                }
                                                else
                                                {
                                                    sT_Inv1xx = sT_Inv1xx + sHeading + ":";
                                                    nCount1xxInv++;
                                                }
                                            }
                                            else if (sResult.Substring(1, 1) == "6")
                                            {
                                                // 6xx headings are never queued here; they are only
                                                // listed and counted as invalid.
                                                sT_Inv600 = sT_Inv600 + sHeading + ":";

                                                nCount600Inv++;
                                            }
                                            else
                                            {
                                                // Remaining lines are 7xx. A 700 heading not queued
                                                // before is queued, and anything else, 710 and 711
                                                // included, is listed as invalid.
                                                if ((ckGenerateBriefAuthorities.State == NSCellStateValue.On && (sResult.Substring(1, 2) == "70")) && !CacheQuery.ContainsKey(sHeading))
                                                {
                                                    sNotFound = sNotFound + "Heading automatically generate for: " + sHeading + System.Environment.NewLine;
                                                    AuthorityList.Add(sResult);
                                                    CacheQuery.Add(sHeading, sResult);
                                                }
                                                else
                                                {
                                                    s7xxInv = s7xxInv + sHeading + ":";
                                                    n7xxInv++;
                                                }

                                            }

                                            FLAG = true;

                                        }

                                        // A $0 is appended only when the line has none, so an
                                        // existing identifier is not doubled. The check runs after
                                        // all three outcomes, so a variant that was left unchanged
                                        // also receives the URI.
                                        if (((UriTerm != "") && ((sResult.IndexOf("$0")) < 0)) && ((ckAddUris.State) == NSCellStateValue.On))
                                        {
                                            sResult += "$0" + UriTerm;
                                        }

                                    }
                                    
                                }

                            }
                            break;                        
                        case "=150":
                        case "=151":
                        case "=630":
                        case "=648":
                        case "=650":
                        case "=651":
                            // Subject and geographic tags use their own checkbox; the whole
                            // heading is normalized unless only subfield a is requested.
                            if (ckAuthorize6xx.State == NSCellStateValue.On)
                            {
                                if (((sResult.Substring(0, 2) != "=6") || (sResult.Substring(7, 1) == "0")) == true)
                                {
                                    if (propertyBag.ContainsKey(sResult.Substring(1, 3)))
                                    {
                                        marcedit.BibFrameTools.FIELD_RULE rule = (marcedit.BibFrameTools.FIELD_RULE)propertyBag[sResult.Substring(1, 3)];
                                        if (ckAuthorizeOnlySubfieldA.State == NSCellStateValue.On)
                                        {
                                            // With only subfield a requested, the rule's subfield
                                            // list is not used.
                                            sHeading = oResolver.NormalizeSubjectEx(sResult.Substring(8), "a",true);
                                        }
                                        else
                                        {
                                            sHeading = oResolver.NormalizeSubjectEx(sResult.Substring(8), rule.subfield, false);
                                        }

                                        if (sHeading.IndexOf("{") > -1) sHeading = ConvertToUTF8(sHeading);

                                        // A lookup also needs second indicator 0 for 150 and 151,
                                        // which pass the 6xx test above for any indicator.
                                        if (sResult.Substring(7, 1) == "0")
                                        {
                                            Hashtable ht = new Hashtable();
                                            dBeginT = DateTime.Now;

                                            melinked_data.resolve_element.LinkResolverService vocab = melinked_data.resolve_element.LinkResolverService.DEFAULT;
                                            //Check vocabularies
                                            if (rule.ind2 != null && rule.ind2.ContainsKey("0"))
                                            {
                                                //Need to set a vocabulary.
                                                vocab = oEdit.GetVocabService(rule.ind2["0"].ToString());
                                            }

                                            // FAST is used for FAST_AUTO, or for FASTLCSH_OR_OTHER
                                            // when the rule named no vocabulary. Every other case
                                            // uses the chosen vocabulary in the else branch, with
                                            // the same cache pattern as the name fields.
                                            if (rule.special_instructions 
                                                                == marcedit.BibFrameTools.processing_instructions.FAST_AUTO 
                                                || (rule.special_instructions 
                                                                == marcedit.BibFrameTools.processing_instructions.FASTLCSH_OR_OTHER
                                                    && vocab == melinked_data.resolve_element.LinkResolverService.DEFAULT))
                                            {
                                                vocab = melinked_data.resolve_element.LinkResolverService.FAST;

                                                //If FAST is in Cache...use it....otherwise, do the cached look up

                                                if (!LCCache.ContainsKey(vocab))
                                                {
                                                    LCCache.Add(vocab, new Hashtable());
                                                    sTemp = oResolver.ResolveTerm(sHeading,
                                                                               vocab, string.Empty,
                                                                               ref ht, "", "");
                                                    Hashtable subHT = new Hashtable();
                                                    subHT.Add(sHeading, ht);
                                                    LCCache[vocab] = subHT;
                                                    if (ck_downloadLC.State == NSCellStateValue.On)
                                                    {
                                                        if (ht["X-URI"] != null && sWrite != null)
                                                            sWrite.Write(h.DownloadLCCN(ht["X-URI"].ToString()));
                                                    }
                                                }

                                                else if (((Hashtable)LCCache[vocab]).ContainsKey(sHeading))
                                                {
                                                    ht = (Hashtable)((Hashtable)LCCache[vocab])[sHeading];
                                                    sTemp = (string)ht["X-URI"];
                                                }
                                                else
                                                {
                                                    //Look it up
                                                    sTemp = oResolver.ResolveTerm(sHeading,
                                                                               vocab, 
                                                                                string.Empty,
                                                                               ref ht,
                                                                               "","");
                                                    Hashtable nht = (Hashtable)LCCache[vocab];
                                                    nht.Add(sHeading, ht);
                                                    LCCache[vocab] = nht;
                                                    if (ck_downloadLC.State == NSCellStateValue.On)
                                                    {
                                                        if (ht["X-URI"] != null && sWrite != null)
                                                            sWrite.Write(h.DownloadLCCN(ht["X-URI"].ToString()));
                                                    }
                                                }
                                            }else{
                                                if (!LCCache.ContainsKey(vocab))
                                                {
                                                    LCCache.Add(vocab, new Hashtable());
                                                    sTemp = oResolver.ResolveTerm(sHeading, 
                                                                                vocab,
                                                                                string.Empty, 
                                                                                ref ht,
                                                                                "","");
                                                    Hashtable subHT = new Hashtable();
                                                    subHT.Add(sHeading, ht);
                                                    LCCache[vocab] = subHT;
                                                    if (ck_downloadLC.State == NSCellStateValue.On)
                                                    {
                                                        if (ht["X-URI"] != null && sWrite != null)
                                                            sWrite.Write(h.DownloadLCCN(ht["X-URI"].ToString()));
                                                    }
                                                }
                                                else if (((Hashtable)LCCache[vocab]).ContainsKey(sHeading))
                                                {
                                                    ht = (Hashtable)((Hashtable)LCCache[vocab])[sHeading];
                                                    sTemp = (string)ht["X-URI"];
                                                }
                                                else
                                                {
                                                    //Look it up
                                                    sTemp = oResolver.ResolveTerm(sHeading,
                                                                                vocab, string.Empty, ref ht, "","");
                                                    Hashtable nht = (Hashtable)LCCache[vocab];
                                                    nht.Add(sHeading, ht);
                                                    LCCache[vocab] = nht;
                                                    if (ck_downloadLC.State == NSCellStateValue.On)
                                                    {
                                                        if (ht["X-URI"] != null && sWrite != null)
                                                            sWrite.Write(h.DownloadLCCN(ht["X-URI"].ToString()));
                                                    }
                                                }
                                            }
                                            // As with names, the timing covers cache hits as well
                                            // as resolver calls.
                                            dEndT = DateTime.Now;
                                            AverageTime = AverageTime + (dEndT - dBeginT).TotalSeconds;

                                            nLookups++;
                                           

                                            // Label and URI come from the result table, whichever
                                            // path above produced it.
                                            string Term = (string)ht["X-PrefLabel"];
                                            string UriTerm = (string)ht["X-URI"];

                                            

                                            // Unlike names, subject variants are reported with the
                                            // record's heading lower-cased, and nothing is
                                            // replaced; variants and missing headings both flag
                                            // the record.
                                            if (sTemp.Trim().Length > 0 && ((sResult.IndexOf(sTemp) < 0)))
                                            {
                                                if (Term.Trim().Length > 0 && ((sHeading.ToLowerInvariant().Trim().Normalize()) != (Term.ToLowerInvariant().Trim().Normalize())))
                                                {
                                                    //Headings don't match...
                                                    //Variant correction
                                                    sData = sData + "Term in Record: " + sHeading.ToLower().Trim().Normalize() + System.Environment.NewLine + "LC Preferred Term: " + Term.Trim().Normalize() + System.Environment.NewLine + "URL: " + sTemp + System.Environment.NewLine;
                                                    nFixed6xx++;                                                                                                        
                                                    sT_Inv600 = sT_Inv600 + sHeading + ":";
                                                    FLAG = true;
                                                }
                                                else if ((Term.Trim().Length == 0))
                                                {
                                                    sT_Inv600 = sT_Inv600 + sHeading + ":";
                                                    sNotFound = sNotFound + "Heading not found for:  " + sHeading + System.Environment.NewLine;
                                                    nCount600Inv++;
                                                    FLAG = true;
                                                }
                                                // nCount60x rises whether the subject matched, was a
                                                // variant or was missing, as long as a URI came back
                                                // that is not yet in the line.
                                                nCount60x++;
                                            }
                                            else if ((sTemp.Trim().Length > 0) && sResult.IndexOf(sTemp) > -1)
                                            {
                                                // 150 and 151 lines can reach this point too but are
                                                // not counted, since only a tag starting with "6"
                                                // raises nCount60x.
                                                if (sResult.Substring(1, 1) == "6")
                                                {
                                                    nCount60x += 1;
                                                }
                                            }
                                            else
                                            {
                                                // No URI came back, so the subject is listed as
                                                // missing and the record is flagged.
                                                sT_Inv600 = sT_Inv600 + sHeading + ":";
                                                sNotFound = sNotFound + "Heading not found for: " + sHeading + System.Environment.NewLine;
                                                nCount600Inv++;
                                                FLAG = true;
                                            }

                                            // Same $0 rule as for names: appended only once and
                                            // after any outcome.
                                            if ((UriTerm != "") && ((sResult.IndexOf("$0")) < 0) && ((ckAddUris.State) == NSCellStateValue.On))
                                            {
                                                sResult += "$0" + UriTerm;
                                            }
                                            
                                        }
                                    }
                                }
                            }
                            break;

                    }
                    #endregion

                    #region Compose output
                    // Every non-blank line of the record, changed or not, is copied into sCData
                    // while the rewritten file is being built; a leader blanked above is already
                    // at its start.
                    if (ckCorrectVariants.State == NSCellStateValue.On || ckAddUris.State == NSCellStateValue.On)
                    {
                        if (sResult.Trim().Length > 0)
                            sCData += sResult + Environment.NewLine;
                    }
                    #endregion
                }
            }

            // Writers are closed after the loop; then a brief authority file that stayed empty is
            // deleted, and a failed delete is ignored.
            srFile.Close();            
            if (sWrite != null)
            {
                sWrite.Flush();
                sWrite.Close();
            }

            if (tWrite != null)
                tWrite.Close();

            if (sw != null)
            {
                sw.Close();
                FileInfo fi = new FileInfo(txtAuthorities.StringValue);

                // Zero length means nothing was written, for example when no heading was queued,
                // so the empty file is removed.
                if (fi.Length == 0)
                {
                    try{
                        File.Delete(txtAuthorities.StringValue);
                    }catch {}
                    
                }
            }

            DateTime dEnd = DateTime.Now;
            lbStatus.StringValue = "";
            // The summary is placed in front of the per-record report. With no lookups AverageTime
            // / nLookups is 0.0 divided by 0, a double division that gives NaN.
            sDisplay = "Validation Results:" + System.Environment.NewLine + "Process completed in: " + (dEnd - dBegin).TotalMinutes.ToString() + " minutes. " + System.Environment.NewLine + "Average Response Time from LC: " + (AverageTime / nLookups).ToString() + System.Environment.NewLine + "Total Records: " + nRecordCount + System.Environment.NewLine + "Records with Invalid Headings: " + nRecordBad + System.Environment.NewLine + "**************************************************************" + System.Environment.NewLine + "1xx Headings Found: " + nCount1xx + System.Environment.NewLine + "6xx Headings Found: " + nCount60x + System.Environment.NewLine + "7xx Headings Found: " + nCount7xx + System.Environment.NewLine + "**************************************************************" + System.Environment.NewLine + "1xx Headings Not Found: " + nCount1xxInv + System.Environment.NewLine + "6xx Headings Not Found: " + nCount600Inv + System.Environment.NewLine + "7xx Headings Not Found: " + n7xxInv + System.Environment.NewLine + "**************************************************************" + System.Environment.NewLine + "1xx Variants Found: " + nFixed1xx + System.Environment.NewLine + "6xx Variants Found: " + nFixed6xx + System.Environment.NewLine + "7xx Variants Found: " + nFixed7xx + System.Environment.NewLine + "***************************************************************" + System.Environment.NewLine + System.Environment.NewLine + sDisplay;

            // Extraction and the delimited save become available only when at least one record was
            // flagged.
            if (nRecordBad > 0)
            {
                cmdExtract.Enabled = true;
                cmdSaveDelimited.Hidden = false;
            }

            // The rewritten file is applied when correction found at least one variant, counted
            // when found rather than when replaced, or whenever URIs were requested.
            if ((ckCorrectVariants.State == NSCellStateValue.On && ((nFixed1xx + nFixed6xx + nFixed7xx) > 0)) || ckAddUris.State == NSCellStateValue.On)
            {
                // With a linked editor, the temp copy of its content and the rewritten file become
                // a special undo step; without one, the rewritten file overwrites the source file
                // on disk.
                if (MarcEditor_Window != null) {
                    h.SetSpecialUndo(MarcEditor_Window, 1, File_Location,sUndoFile);
                } else {
                    File.Copy(sUndoFile,File_Location,true);
                }
            }


            // Results appear in a separate window as message text.
            frmResultsController frmR = new frmResultsController();
            frmR.Window.Center();
            frmR.ShowWindow(this);
            frmR.LoadResultsScreen(sDisplay, frmResultsController.LOAD_TYPE.message_type);
        }
        #endregion

        #region Utility Functions
        /// <summary>
        /// field is a full mnemonic bib field line, "=TAG  II" + data. Only its data is used. The
        /// result is always tagged 100 with indicators 10, even when the source was 110 or 710.
        /// encoding fills leader position 9.
        /// </summary>
        private string BuildAuthority(string field, string record_Title, string encoding)
        {
            string sAuth = "=LDR  00000nz " + encoding + "2200000o 4500" + System.Environment.NewLine;
            sAuth = sAuth + "=008  151016n|\\acannaabn\\\\\\\\\\\\\\\\\\\\|n\\a|d\\\\\\\\||" + System.Environment.NewLine;
            // The source line's own tag and indicators are replaced; the data from offset 8 on is
            // kept with its subfield codes. Example: "=700  10$aDoe, Jane." gives "=100  10$aDoe,
            // Jane.".
            sAuth = sAuth + "=100  10" + field.Substring(8) + System.Environment.NewLine;
            // Example: data "$aDoe, Jane." loses its subfield codes and trailing periods and
            // spaces, becoming "Doe, Jane"; one period is put back and the line ends "$aDoe, Jane.
            // $b" followed by the record title.
            sAuth = sAuth + "=670  \\\\$a" + NormalizeMARC(field.Substring(8)).TrimEnd(". ".ToCharArray()) + ". $b" + record_Title + System.Environment.NewLine;
            return sAuth;
        }

        

        /// <summary>
        /// Removes each "$" followed by a lowercase letter or a digit. Example: "$aSmith,
        /// John,$d1950-" becomes "Smith, John,1950-"; an uppercase code such as "$A" stays in
        /// place.
        /// </summary>
        private string NormalizeMARC(string text)
        {
            Regex subfieldCode = new Regex("\\$[a-z0-9]", RegexOptions.Singleline);
            text = subfieldCode.Replace(text, "");
            return text;
        }

        /// <summary>
        /// Turns a MARCXML string into mnemonic text with an XSLT file and returns the data of the
        /// first line whose tag matches field. Any exception, or no match, gives an empty string,
        /// which callers treat as no replacement.
        /// </summary>
        string ReadXML(string preferred_term_xml, string field, int iFlag)
        {
            helpers helper = new helpers();            
            mengine.mengine60 oEngine = new mengine.mengine60();
            try
            {
                string sXsltFile = "";
                // The XSLT path comes from the marcxml entry of the xslt section in the settings
                // file; an empty path, or one naming no file, falls back to the stylesheet under
                // the user data folder.
                cxmlini.GetSettings(helper.XMLPath(), "xslt", "marcxml", "", ref sXsltFile);
                if (sXsltFile.Trim() == "" || !File.Exists(sXsltFile))
                {
                    sXsltFile = helper.UserDataPath() + "xslt/MARC21slim2Mnemonic.xsl";
                }
                        
            
                int nFlag = 0;
                // iFlag is passed to the conversion as well as used below.
                string sData = oEngine.ReadMARCXMLStreamtoMnemonic(preferred_term_xml, sXsltFile, false, out nFlag, iFlag);                

                if (sData.Trim().Length > 0)
                {
                    sData = FindField(sData, field);

                    // Flag 1 means a UTF-8 record and the found data is returned as it is; other
                    // flags, 3 for MARC-8 records, send it through ConvertUTF8String first.
                    if (iFlag  != 1)
                    {
                        sData = oEngine.ConvertUTF8String(sData);
                    }
                }
                return sData;

            }
            catch (Exception e)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the data after offset 8 of the first line that starts with "=" plus field,
        /// trimmed at the end. The trim also removes a "\r" left over from splitting on "\n".
        /// Example: field "100" and line "=100  1 $aDoe, Jane.\r" give "$aDoe, Jane.".
        /// </summary>
        string FindField(string data, string field)
        {
            string[] lines = data.Split('\n');
            foreach (string sLine in lines)
            {
                if (sLine.StartsWith("=" + field))
                {
                    return sLine.Substring(8).TrimEnd();
                }
            }
            return "";
        }

        #endregion

        /// <summary>
        /// Ties the dialog to an editor window and fixes the source to the "[MarcEditor]"
        /// placeholder, disabling the path field and the open button so no file can be picked
        /// instead. When win is null, an editor assigned earlier is kept.
        /// </summary>
        public void LoadForm(frmMarcEditorController win = null)
        {
            if (win != null)
                MarcEditor_Window = win;
            txtSource.StringValue = "[MarcEditor]";
            txtSource.Enabled = false;
            cmdOpen.Enabled = false;            
        }

        /// <summary>
        /// Stores the chosen path in the source field; processing and extraction read whatever text
        /// that field holds.
        /// </summary>
        private void CmdOpen_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string sFile = h.OpenDialog(sender, "Select File", "",new string[] {"mrk"}, true);
            txtSource.StringValue = sFile;
        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }     

        /// <summary>
        /// Runs Replace_Diacritics with 1 and then ConvertMARC8String on the result. On any
        /// exception it returns the text as it stood at that point, which is the
        /// diacritics-replaced text when only the second call fails.
        /// </summary>
        private string ConvertToUTF8(string smarc8)
        {
            helpers h = new helpers();
            try
            {
                mengine.mengine60 nEngine = h.CreateMARCEngine();
                smarc8 = nEngine.Replace_Diacritics(smarc8,1);
                return nEngine.ConvertMARC8String(smarc8);
            }
            catch {
                return smarc8;
            }
        }

        #region Outlets

        /// <summary>
        /// Outlets connected from the nib; each one is disposed and cleared in
        /// ReleaseDesignerOutlets.
        /// </summary>
        [Outlet]
        AppKit.NSButton ck_downloadLC { get; set; }

        [Outlet]
        AppKit.NSButton ckAddUris { get; set; }

        [Outlet]
        AppKit.NSButton ckAuthorize1xx { get; set; }

        [Outlet]
        AppKit.NSButton ckAuthorize6xx { get; set; }

        [Outlet]
        AppKit.NSButton ckAuthorizeOnlySubfieldA { get; set; }

        [Outlet]
        AppKit.NSButton ckCorrectVariants { get; set; }

        [Outlet]
        AppKit.NSButton ckDeleteLocalCache { get; set; }

        [Outlet]
        AppKit.NSButton ckGenerateBriefAuthorities { get; set; }

        [Outlet]
        AppKit.NSButton cmdAuthoritiesSave { get; set; }

        [Outlet]
        AppKit.NSButton cmdClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdExtract { get; set; }

        [Outlet]
        AppKit.NSButton cmdOpen { get; set; }

        [Outlet]
        AppKit.NSButton cmdProcess { get; set; }

        [Outlet]
        AppKit.NSButton cmdSaveDelimited { get; set; }

        [Outlet]
        AppKit.NSTextField lbAuthorities { get; set; }

        [Outlet]
        AppKit.NSTextField lbStatus { get; set; }

        [Outlet]
        AppKit.NSTextField txtAuthorities { get; set; }

        [Outlet]
        AppKit.NSTextField txtSource { get; set; }

        /// <summary>
        /// Disposes each outlet that is still set and clears its property, so a second call finds
        /// them null and does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ckAddUris != null)
            {
                ckAddUris.Dispose();
                ckAddUris = null;
            }

            if (ckAuthorize1xx != null)
            {
                ckAuthorize1xx.Dispose();
                ckAuthorize1xx = null;
            }

            if (ckAuthorize6xx != null)
            {
                ckAuthorize6xx.Dispose();
                ckAuthorize6xx = null;
            }

            if (ckAuthorizeOnlySubfieldA != null)
            {
                ckAuthorizeOnlySubfieldA.Dispose();
                ckAuthorizeOnlySubfieldA = null;
            }

            if (ckCorrectVariants != null)
            {
                ckCorrectVariants.Dispose();
                ckCorrectVariants = null;
            }

            if (ckDeleteLocalCache != null)
            {
                ckDeleteLocalCache.Dispose();
                ckDeleteLocalCache = null;
            }

            if (ckGenerateBriefAuthorities != null)
            {
                ckGenerateBriefAuthorities.Dispose();
                ckGenerateBriefAuthorities = null;
            }

            if (cmdAuthoritiesSave != null)
            {
                cmdAuthoritiesSave.Dispose();
                cmdAuthoritiesSave = null;
            }

            if (cmdClose != null)
            {
                cmdClose.Dispose();
                cmdClose = null;
            }

            if (cmdExtract != null)
            {
                cmdExtract.Dispose();
                cmdExtract = null;
            }

            if (cmdOpen != null)
            {
                cmdOpen.Dispose();
                cmdOpen = null;
            }

            if (cmdProcess != null)
            {
                cmdProcess.Dispose();
                cmdProcess = null;
            }

            if (cmdSaveDelimited != null)
            {
                cmdSaveDelimited.Dispose();
                cmdSaveDelimited = null;
            }

            if (lbAuthorities != null)
            {
                lbAuthorities.Dispose();
                lbAuthorities = null;
            }

            if (lbStatus != null)
            {
                lbStatus.Dispose();
                lbStatus = null;
            }

            if (txtAuthorities != null)
            {
                txtAuthorities.Dispose();
                txtAuthorities = null;
            }

            if (txtSource != null)
            {
                txtSource.Dispose();
                txtSource = null;
            }

            if (ck_downloadLC != null)
            {
                ck_downloadLC.Dispose();
                ck_downloadLC = null;
            }
        }

        #endregion

    }
}

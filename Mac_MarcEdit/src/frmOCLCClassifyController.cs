/*
 * Runs a batch classification pass over MARC mnemonic records. For each record it gathers control
 * and standard numbers, queries the OCLC Classify service through oclc_api_classify until a lookup
 * returns a class number, and writes the record back with a new call number line and, if chosen, a
 * Cutter, a date and FAST subject headings. CmdClassify_Activated drives the run. It reads either
 * the attached editor's saved text or a file the user picks, converting binary MARC to mnemonic
 * first, splits the stream into records at blank lines, and calls GetMatType, GetClassification
 * and AddFASTSubjects for each record. GetClassification pulls subfields with GetNumber and
 * GetString and shares the CONST_URL template field across calls. The output file is then handed
 * to the editor's undo support, recompiled to MARC, or deleted when nothing was inserted.
 */
using System;
using System.IO;
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using oclc_api;
using mengine60;
using System.Collections;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Window controller registered with the Objective-C runtime under its own name. The
    /// parameterless constructor loads the window from the "frmOCLCClassify" nib, and the outlets
    /// declared at the end of the class are bound to its controls.
    /// </summary>
    [Register ("frmOCLCClassifyController")]
    public class frmOCLCClassifyController : NSWindowController
    {
        /// <summary>
        /// Count of records that received a call number line in the current run; it is reset at the
        /// start of each Classify click and shown in the final message.
        /// </summary>
        int inserted = 0;
        /// <summary>
        /// Count of records read in the current run, reset with inserted and shown in the status
        /// label as each record is finished.
        /// </summary>
        int processed = 0;
        /// <summary>
        /// Editor that opened this window, if any. When it is set, the run works on the editor's
        /// content through temporary files, and no open or save dialogs are shown.
        /// </summary>
        frmMarcEditorController pCaller= null;
        NSTextView prEdit;
        /// <summary>
        /// Lookup address template whose {type}, {number} and {summary} placeholders
        /// GetClassification replaces. The {summary} placeholder is replaced in the field itself,
        /// so once it is filled the field keeps that value for the rest of this controller's life.
        /// </summary>
        string CONST_URL = "http://classify.oclc.org/classify2/Classify?{type}={number}&summary={summary}";

        public frmMarcEditorController MarcEditor_Window {
            get {
                return pCaller;
            }

            set {
                pCaller = value;
            }
        }

        public NSTextView MarcEditor_TextView {
            get {
                return prEdit;
            }

            set {
                prEdit = value;
            }
        }

        /// <summary>
        /// Used by the runtime when it wraps an existing native object for this class.
        /// </summary>
        public frmOCLCClassifyController (IntPtr handle) : base (handle)
        {
        }

        /// <summary>
        /// Used when the controller is unarchived from a nib.
        /// </summary>
        [Export ("initWithCoder:")]
        public frmOCLCClassifyController (NSCoder coder) : base (coder)
        {
        }

        public frmOCLCClassifyController () : base ("frmOCLCClassify")
        {
        }
        
        /// <summary>
        /// Wires each button's Activated event to its handler once the nib outlets are connected,
        /// then lets helpers size the window's labels.
        /// </summary>
        public override void AwakeFromNib() {
            base.AwakeFromNib();

            this.ckDateExceptions.Activated += CkDateExceptions_Activated;
            this.cmdClose.Activated += CmdClose_Activated;
            this.cmdClassify.Activated += CmdClassify_Activated;
            this.cmdAboutOCLCService.Activated += CmdAboutOCLCService_Activated;

            helpers objHelpers = new helpers();
            objHelpers.SizeLabels(this.Window, null);
        }

        /// <summary>
        /// Passes the service's information page to helpers.ShellOpen.
        /// </summary>
        void CmdAboutOCLCService_Activated (object sender, EventArgs e)
        {
            helpers.ShellOpen("http://oclc.org/developer/services/classify");
        }

        /// <summary>
        /// Handler for the Classify button. It reads the options, picks the input and output files,
        /// then streams records one at a time. Lines are gathered until a blank line. The record is
        /// classified, a call number line is inserted ahead of the first tag at or above the target
        /// tag, and the record is written out. A service error stops the whole run at the record
        /// where it happened.
        /// </summary>
        void CmdClassify_Activated (object sender, EventArgs e)
        {
            helpers hh = new helpers();
            oclc_api_classify objAPI = new oclc_api_classify();
          
            objAPI.SetProxy = null;
            
            // Stays at the enum's zero value unless the Dewey option is on.
            oclc_api_classify.Class_Type ct = 0;
    
            string sINSERT = "";
            string sKEY001 = "";
            string sKEYLCCN = "";
            string sKEYISBN = "";
            string sKEYISSN = "";
            string sKEYUPC = "";
            string sKEY776w = "";
            string sClass = "";
            
            int int_callnumber = 0;
          
            // When set, GetClassification runs a second round of lookups on $z numbers and 776
            // linking numbers after the main identifiers fail.
            bool bundZ = false;

            // Target tag typed by the user. int_callnumber starts equal to it and is restored to
            // it after every record.
            int iTypedTag = 0;

            string sFASTSubjects = string.Empty;
            string tFilename = string.Empty;
            string sFilename = string.Empty;
            
            string tmpSubfield = this.txtCutterSubfield.StringValue;
            if (this.ckUseSubfieldZforMatching.State == NSCellStateValue.On) bundZ = true; 
            
            // An empty Cutter subfield box falls back to subfield b.
            if (string.IsNullOrEmpty(tmpSubfield)) tmpSubfield = "b";
            try {
                // The call number field must parse as an integer, for example "050" gives 50. Any
                // other text shows a message and ends the handler before any file is touched.
                iTypedTag = System.Convert.ToInt32(this.txtCallNumberField.StringValue);
                int_callnumber = iTypedTag;
            }
            catch {
                hh.MessageBox(this, "Program assumes that the classification should be in a numeric field.  If this assumption isn't correct, please contact the author for an enhancement request.", "Classify Input Error", false, false);
                return;
            }

            // Pads the indicators to two characters with backslashes, the mnemonic blank. For
            // example "0" becomes "0\" and an empty box becomes "\\". The padded text is also
            // written back into the box.
            this.txtCallNumberIndicators.StringValue = this.txtCallNumberIndicators.StringValue.PadRight(2, '\\');

            string[] CNums = null;
            inserted = 0;
            processed = 0;
            
            // Filter tags are separated by semicolons, for example "050;090". Entries are used as
            // typed, without trimming. Records that already have any of these tags are left
            // without a new call number.
            if (this.txtFilterCallNumbers.StringValue.Trim().Length > 0) {
                CNums = this.txtFilterCallNumbers.StringValue.Split(";".ToCharArray());
                    
            }


            if (this.rdDewey.State == NSCellStateValue.On) {
                ct = oclc_api_classify.Class_Type.Dewey;
                // For Dewey the target tag becomes 82 whatever was typed in the field box, and
                // 'iTypedTag' becomes 82 too, since the threshold is reset to it after each
                // record.
                int_callnumber = iTypedTag = 82;
            }

           
            this.lbStatus.StringValue = "Starting Process...Initializing Services and Preparing to Start....Please Wait.";

            // Standalone use asks for a mnemonic input file. The save dialog appears only when an
            // input file was chosen, so cancelling the first dialog leaves tFilename empty.
            if (this.MarcEditor_Window == null) {
                string[] ext = {"mrk", "mrk8", "txt"};
                sFilename = hh.OpenDialog(sender, "Open File for processing", "", ext, true);
                if (sFilename.Trim().Length > 0) {
                    ext = new string[] {"mrc", "mrk"};
                    tFilename = hh.SaveDialog(this.Window, "Save File", "", ext);
                                        
                    
                }
                

            }
            
            string tempFilename = string.Empty;
            string tempinFilename = string.Empty;
            bool saveAsMARC = false;
            // In editor mode the editor's current text is saved to one temporary file, which is
            // read as input, and the result goes to a second temporary file.
            if (this.MarcEditor_Window != null) {
                tempFilename = hh.GenerateTempFile();
                tempinFilename = hh.GenerateTempFile();
                sINSERT = "";
                
                this.MarcEditor_Window.SaveFile(tempinFilename, false, false, false);
            }else{
                // An empty name from either dialog cancels the run with a status message, before
                // any stream is opened.
                tempinFilename = sFilename;
                if (tempinFilename == "") {
                    this.lbStatus.StringValue = "Cancelled...no file was identified for processing";
                    return;
                }
                tempFilename = tFilename;
                if (tempFilename == "") {
                    this.lbStatus.StringValue = "Cancelled...no save file defined";
                    return;
                }
                // A save name ending in "mrc" means the mnemonic output is compiled back to binary
                // MARC after the run.
                if (tempFilename.EndsWith("mrc")) saveAsMARC = true;
                string tmpConvertFilename = hh.GenerateTempFile();
                int recs = 0;
                // Binary MARC input is first converted to mnemonic text in a temporary file. When
                // ReadMarc reports zero records, the original file is read as it stands.
                if (hh.IsMARC(tempinFilename)) {
                    if (hh.CreateMARCEngine().ReadMarc(ref tempinFilename, ref tmpConvertFilename, out recs) > 0) {
                        tempinFilename = tmpConvertFilename;
                    }
                }
                sINSERT = "";

            }
            // Input and output both use code page 1252, so characters outside that code page do
            // not pass through unchanged.
            StreamReader sr = new StreamReader(tempinFilename, System.Text.Encoding.GetEncoding(1252));
            StreamWriter sw = new StreamWriter(tempFilename, false, System.Text.Encoding.GetEncoding(1252));
            
            string tmp = "";
            sClass = "";

            // tmp holds the previous line, so a non-blank last line keeps the loop going one extra
            // time once the reader is empty; ReadLine then yields null, which is turned into "".
            while (sr.Peek() > -1 || tmp.Trim().Length > 0) {
                tmp = sr.ReadLine() ?? "";
                
                // A record ends at a blank line. After a last line that is not blank the loop runs
                // once more with an empty line, so the last record is closed with all its lines.
                if (tmp.Trim().Length == 0) {
                    if (sINSERT.Trim().Length > 0) {

                        // Lines were gathered with "\n", so splitting leaves an empty last entry.
                        // It later marks the end of the record for AddFASTSubjects.
                        string[] recLines = sINSERT.Split("\n".ToCharArray());
                        // matType ends up kept only when its matching omit box is on, and it is
                        // cleared in every other case. So the date is left off only for serials
                        // ('s') or integrating resources ('i') whose box is checked.
                        string matType = GetMatType(recLines);
                        if (this.ckOmitforIntegResources.State == NSCellStateValue.Off && matType == "i") matType = "";
                        
                        if (this.ckOmitforSerials.State == NSCellStateValue.Off && matType == "s") matType = "";

                        if (this.ckOmitforSerials.State == NSCellStateValue.Off && this.ckOmitforIntegResources.State == NSCellStateValue.Off) matType = "";

                        
                        // FastVal asks for FAST headings. AlwaysFastVal adds them even when the
                        // record already has 650 or 651 fields, while the other option adds them
                        // only where such fields are missing.
                        bool FastVal = false;
                        bool AlwaysFastVal = false;
                        if (this.ckAlwaysFast.State == NSCellStateValue.On || this.ckFastWhenNoSubject.State == NSCellStateValue.On)
                        {
                            FastVal = true;
                            if (this.ckAlwaysFast.State == NSCellStateValue.On) AlwaysFastVal = true;
                            else AlwaysFastVal = false;
                        }

                        string dt = "";
                        string ccutter = "";
                   
                      
                        // The sKEY arguments are all empty here; GetClassification fills its own
                        // identifier lists from recLines. dt, ccutter and sFASTSubjects come back
                        // through out parameters.
                        sClass = GetClassification(recLines, CNums, sKEY001, sKEYISBN, sKEYISSN, sKEYLCCN, sKEYUPC, sKEY776w, objAPI,ct, bundZ, FastVal, AlwaysFastVal, out dt, out ccutter, out sFASTSubjects);
                      
                        // LastError is checked after every record, so a failed lookup on any
                        // record ends the run right there.
                        if (objAPI.LastError != "") {
                            this.lbStatus.StringValue = "The following Error occurred: " + objAPI.LastError + "Stopping...";
                            hh.MessageBox(this, "The following Error occurred: \n" + objAPI.LastError + "\nStopping...", "Processing Error", false, false);
                            return;
                        }
                           sINSERT = "";
                           // Records with no class number skip both the Cutter and the FAST
                           // headings and go to the else branch, which writes them out unchanged.
                           if (sClass != "") {

                               // Builds the Cutter part in the chosen subfield. For example, with
                               // subfield b, Cutter "S65" and date "2010", class "QA76" becomes
                               // "QA76$b.S65 2010" and class "QA76.73" becomes "QA76.73$bS65
                               // 2010". The date is added only when it is numeric and the record
                               // is not an omitted serial or integrating resource.
                               if (this.ckCalcCutters.State == NSCellStateValue.On && ccutter != "")
                               {
                                 
                                   if (hh.IsNumeric(dt, "") && matType != "i" && matType != "s")
                                   {
                                       if (this.ckAppendDate.State == NSCellStateValue.On)
                                       {
                                           dt += this.txtDateAppend.StringValue;
                                       }
                                       if (sClass.IndexOf(".") > -1)
                                           sClass = sClass + "$" + tmpSubfield + ccutter + " " + dt;
                                       else
                                           sClass = sClass + "$" + tmpSubfield + "." + ccutter.TrimStart(".".ToCharArray()) + " " + dt;
                                   }

                                   else if (sClass.IndexOf(".") > -1)
                                       sClass = sClass + "$" + tmpSubfield + ccutter;
                                   else
                                       sClass = sClass + "$" + tmpSubfield + "." + ccutter.TrimStart(".".ToCharArray());
                                   
                                   sClass = sClass.Trim();
                               }

                            // FAST headings are merged in before the insertion loop, so they are
                            // written out with the record and can also be the first tag at or
                            // above the target.
                            if (sFASTSubjects.Trim().Length > 0) {
                                recLines = AddFASTSubjects(recLines, sFASTSubjects);
                            }


                            // Inserts the call number line before the first line whose tag is at
                            // or above the target. For example, with target 50 and lines =LDR,
                            // =020, =100, the =LDR line is skipped as non-numeric, 20 is below 50,
                            // and the line goes in before =100. A record with no tag at or above
                            // the target gets no line and is not counted.
                            foreach (string r in recLines) {
                               
                                // Lines of three characters or fewer, including the empty end
                                // marker, are copied as they are, and Substring(1, 3) is never
                                // reached for them.
                                if (r.Length > 3) {
                                    if (hh.IsNumeric(r.Substring(1, 3), "")) {
                                        if (System.Convert.ToInt32(r.Substring(1, 3)) >= int_callnumber) {

                                            // The call number line is built as "=" plus the tag
                                            // number in three digits, so 82 becomes "=082" and 949
                                            // stays "=949".
                                            sINSERT = sINSERT + "=" + int_callnumber.ToString("000") + "  " + this.txtCallNumberIndicators.StringValue + "$" + this.txtCallNumberSubfield.StringValue + sClass + System.Environment.NewLine + r + System.Environment.NewLine;
                                            // 99999 is above every three-digit tag, so at most one
                                            // call number line is inserted in each record.
                                            int_callnumber = 99999;
                                            inserted++;
                                        } else {
                                            sINSERT = sINSERT + r + System.Environment.NewLine;
                                        }
                                    } else {
                                        sINSERT = sINSERT + r + System.Environment.NewLine;
                                    }
                                } else {
                                    sINSERT = sINSERT + r + System.Environment.NewLine;
                                }
                            }
                            sw.WriteLine(sINSERT);
                            sINSERT = "";
                            // The threshold is put back to the target tag for the next record,
                            // since the insert above raised it to 99999.
                            int_callnumber = iTypedTag;
                        } else {
                            // With no class number, the original lines are written back joined by
                            // the platform newline.
                            sINSERT = string.Join(System.Environment.NewLine, recLines);
                            sw.WriteLine(sINSERT);
                            sINSERT = "";
                            int_callnumber = iTypedTag;
                        }
                        // DoEvents lets the status label repaint during a long run. continue skips
                        // the line append below, so the blank separator is not carried into the
                        // next record.
                        processed++;
                        this.lbStatus.StringValue = "Records Processed: " + processed.ToString();
                        hh.DoEvents();
                        continue;
                    }
                }

                if (tmp.Trim().Length > 0) sINSERT = sINSERT + tmp + "\n";
            }

            sr.Close();
            sw.Close();
            

            this.lbStatus.StringValue = "Finished Processing...wrapping up services.";
            // Output is kept only when at least one call number was inserted. Otherwise the output
            // file is deleted, and in standalone mode that is the file the user named in the save
            // dialog.
            if (inserted > 0 && tempFilename.Length > 0) {
                if (this.MarcEditor_Window != null)
                {
                    // Hands the editor the temporary input and output files and the insert count
                    // through helpers.SetSpecialUndo.
                    hh.SetSpecialUndo(this.MarcEditor_Window, inserted, tempinFilename, tempFilename);
                }
                else if (saveAsMARC){
                    mengine60.mengine60 objEngine = hh.CreateMARCEngine();
                    int records = 0;
                    string tmpFilename = hh.GenerateTempFile();
                    // Compiles the mnemonic output into a temporary MARC file, then replaces the
                    // output with it. When ReadMnemonic returns zero, the mnemonic output stays in
                    // place. A failed delete or move shows a message and ends the handler without
                    // the final summary.
                    if (objEngine.ReadMnemonic(ref tempFilename, ref tmpFilename, out records) > 0)
                    {
                        try
                        {
                            File.Delete(tempFilename);
                            File.Move(tmpFilename, tempFilename);
                        }
                        catch {
                            hh.MessageBox(this, "Unable to recompile data back to MARC.  Examine the source files to determine if there are problems.", "MARC Processing Error", false, false);
                            return;
                        }
                        
                    }

                }


                
            } else {
                if (File.Exists(tempFilename)) {
                    try {
                        File.Delete(tempFilename);
                    } catch {

                    }
                }
            }
            // The summary is shown and the window closed whenever the handler gets this far,
            // whatever the insert count.
            hh.MessageBox(this, "Call numbers found and inserted: " + inserted.ToString(), "Classify Process: Complete", false, false);
            this.Close();
        }
        

        /// <summary>
        /// Merges the tab-separated FAST headings into the record lines, placing each heading ahead
        /// of the first line with a higher tag, so headings stay in tag order. Headings whose tag
        /// is higher than every line's tag go before the blank line that ends the record.
        /// </summary>
        string[] AddFASTSubjects(string[] lines, string fast_subjects) {
            helpers obj = new helpers();
            // The trailing tab is trimmed so the split yields no empty last heading. For example,
            // "=650 ...\t=651 ...\t" gives two entries.
            string[] subSplit = fast_subjects.TrimEnd("\t".ToCharArray()).Split("\t".ToCharArray());
            ArrayList subColl = new ArrayList();
            subColl.AddRange(subSplit);
            ArrayList returnValue = new ArrayList();
            foreach (string r in lines) {
                if (r.Trim().Length > 0) {
                    // Every non-blank line must have at least four characters, since Substring(1,
                    // 3) reads its tag. Lines with non-numeric tags, such as =LDR, are copied
                    // without being compared.
                    if (obj.IsNumeric(r.Substring(1, 3), "") && subColl.Count > 0) {
                        if (System.Convert.ToInt32(r.Substring(1, 3)) > System.Convert.ToInt32(subColl[0].ToString().Substring(1, 3))) {
                            int cmpVal = System.Convert.ToInt32(subColl[0].ToString().Substring(1, 3));    
                            int stVal = System.Convert.ToInt32(r.Substring(1, 3));

                            while (subColl.Count > 0 && cmpVal < stVal) {
                                returnValue.Add(subColl[0].ToString());
                                subColl.RemoveAt(0);
                                if (subColl.Count > 0) {
                                    cmpVal = System.Convert.ToInt32(subColl[0].ToString().Substring(1, 3));
                                } else {
                                    // 9999 is above any three-digit tag and ends the while loop
                                    // once all headings have been placed.
                                    cmpVal = 9999;
                                }
                            }
                            returnValue.Add(r);
                        } else {
                            returnValue.Add(r);
                        }
                    } else {
                        returnValue.Add(r);
                    }
                } else {
                    // Blank lines are kept as empty entries so the line count and separation of
                    // the record stay the same; headings still left are added ahead of them.
                    returnValue.AddRange(subColl);
                    subColl.Clear();
                    returnValue.Add("");
                }

            }
            // Copies the merged list into a new string array in the same order.
            string[] val = new string[returnValue.Count];
            returnValue.CopyTo(val);
            return val;
        }

        /// <summary>
        /// Returns the character after the 6-character "=LDR  " prefix plus seven more, which is
        /// Leader position 07, the bibliographic level. The tag test ignores case. It returns ""
        /// when there is no leader line, and also when the line is too short, since the exception
        /// is caught.
        /// </summary>
        string GetMatType(string[] rec) {
            try {
                foreach (string r in rec) {
                    if (r.ToLower().StartsWith("=ldr") || r.ToLower().StartsWith("=000")) {
                        return r.Substring(6).Substring(7, 1);
                    }
                }
            } catch { }
            return "";
        }

        /// <summary>
        /// Collects identifiers from the record lines and tries them against the classify service
        /// in a fixed order, stopping at the first non-empty result. It also sets the date from 008
        /// or 260/264, the Cutter from the main entry or title, and FAST headings built from the
        /// records the search returned. It returns "" at once when the record has a tag listed in
        /// cnums.
        /// </summary>
        string GetClassification(string[] lines, string[] cnums, string oclc, string isbn, string issn, string lccn, string upc, string s776w, oclc_api_classify objClassify, oclc_api_classify.Class_Type ctype, bool useZ, bool bFAST, bool bFastAlways, out string date, out string cuttering, out string fast_subjects) {
            date = "";
            cuttering = "";
            string retval = "";
            string sRecord = "";
            string sOclc = "";
            string sIsbn = "";
            string sIssn = "";
            string sLccn = "";
            string sUpc = "";
            string sStandard = "";
            string sOCLCz = "";
            // The incoming s776w value is discarded, and the list is rebuilt from this record's
            // 776 fields.
            s776w = "";
            string zIsbn = "";
            string zIssn = "";
            bool bSummary = true;
            bool bHas650 = false;
            bool bHas651 = false;
            helpers hh = null;
            fast_subjects = "";
            // bSummary follows bFAST on every call and is passed to each DoSearch.
            if (bFAST) {
                CONST_URL = CONST_URL.Replace("{summary}", "false");
                bSummary = false;
            }
            else {
                CONST_URL = CONST_URL.Replace("{summary}", "true");
                bSummary = true;
            }
            
            
            
            
            
            // Each line feeds at most one bucket, because the tag tests form a single else-if
            // chain. All bucket values are collected as semicolon-terminated lists.
            foreach (string f in lines) {
                if (cnums != null) {
                   
                    foreach (string cn in cnums) {
                        // The filter check runs on each line before that line's tag is examined. A
                        // match returns before any lookup, so fast_subjects stays empty and date
                        // may hold whatever earlier lines set.
                        if (f.StartsWith("=" + cn)) {
                            return "";
                        }
                    }
                }

                if (f.StartsWith("=001")) {
                    // Strips known OCLC prefixes and backslashes from the 001 value after the
                    // 6-character "=001  " prefix. For example, "=001  ocm12345" adds "12345;".
                    if (f.IndexOf("ocn") > -1 || f.IndexOf("ocm") > -1 || f.IndexOf("oca") > -1 || f.IndexOf("oc") > -1) {
                        sOclc = sOclc + f.Substring(6).Replace("ocm", "").Replace("ocn", "").Replace("oca", "").Replace("\\", "").Replace("oc", "") + ";";
                    }
                } else if (f.StartsWith("=008")) {
                    // Takes Date1 at 008 positions 07-10, after the 6-character prefix. For
                    // example, data "850101s1985" gives "1985". A later 008 line overwrites it.
                    date = f.Substring(13, 4);
                } else if (f.StartsWith("=260")) {
                    // 260 or 264 $c is used only when no date has been found yet, and only its
                    // last four characters are kept. For example, "$cc1999." gives "c1999" from
                    // GetNumber, and then "1999".
                    if (date == "") {
                        date = GetNumber(f, "c");
                        if (date.Length > 4) {
                            date = date.Substring(date.Length - 4, 4);
                        }
                    }
                } else if (f.StartsWith("=264")) {
                    if (date == "") {
                        date = GetNumber(f, "c");
                        if (date.Length > 4) {
                            date = date.Substring(date.Length - 4, 4);
                        }
                    }
                } else if (f.StartsWith("=035  \\\\$a(OCoLC)")) {
                    // Substring(17) skips the 17-character prefix "=035  \\$a(OCoLC)" and keeps
                    // the rest of the line as an OCLC number. Only 035 lines with blank indicators
                    // and that exact prefix match.
                    sOclc = sOclc + f.Substring(17) + ";";
                } else if (f.StartsWith("=020")) {
                    // Each field adds an entry even when the subfield is missing, leaving empty
                    // entries that the search loops skip.
                    sIsbn = sIsbn + GetNumber(f, "a") + ";";
                    zIsbn = zIsbn + GetNumber(f, "z") + ";";
                } else if (f.StartsWith("=022")) {
                    sIssn = sIssn + GetNumber(f, "a") + ";";
                    zIssn = zIssn + GetNumber(f, "z") + ";";
                } else if (f.StartsWith("=010")) {
                    sLccn = sLccn + GetNumber(f, "a") + ";";
                    // 010 $z values are added to sOCLCz, which the second round searches with the
                    // oclc type.
                    sOCLCz = sOCLCz + GetNumber(f, "z") + ";";
                } else if (f.StartsWith("=024")) {
                    sUpc = sUpc + GetNumber(f, "a") + ";";
                } else if (f.StartsWith("=100")) {
                    // A name main entry (100, 110 or 130 $a) always replaces sRecord. 245, 240 and
                    // 243 $a are used only while sRecord is still empty, so a later name line
                    // still takes over.
                    sRecord = GetString(f, "a");
                } else if (f.StartsWith("=110")) {
                    sRecord = GetString(f, "a");
                } else if (f.StartsWith("=130")) {
                    sRecord = GetString(f, "a");
                } else if (sRecord == "" && f.StartsWith("=245")) {
                    sRecord = GetString(f, "a");
                } else if (sRecord == "" && f.StartsWith("=240")) {
                    sRecord = GetString(f, "a");
                } else if (sRecord == "" && f.StartsWith("=243")) {
                    sRecord = GetString(f, "a");
                } else if (f.StartsWith("=650")) {
                    bHas650 = true;
                } else if (f.StartsWith("=651")) {
                    bHas651 = true;
                }else if (f.StartsWith("=776")) {
                    
                    // Routes each 776 $w, $x or $z by the agency text it contains, matched without
                    // case. "ocolc" does not contain "oclc", so both are tested. For example,
                    // "$w(OCoLC)12345" adds "12345" to sOclc, and a number with no known agency
                    // goes to s776w.
                    string[] fFld = f.Split("$".ToCharArray());
                    foreach (string sfld in fFld) {
                        if (sfld.StartsWith("w")) {
                            if (sfld.ToLower().IndexOf("oclc") > -1 ) {
                                sOclc = sOclc + GetNumber(sfld, "w") + ";";
                            } else if (sfld.ToLower().IndexOf("ocolc") > -1 ) {
                                sOclc = sOclc + GetNumber(sfld, "w") + ";";
                            } else if (sfld.ToLower().IndexOf("dlc") > -1) {
                                sLccn = sLccn + GetNumber(sfld, "w") + ";";
                            } else if (sfld.ToLower().IndexOf("isbn") > -1) {
                                sIsbn = sIsbn + GetNumber(sfld, "w") + ";";
                            } else if (sfld.ToLower().IndexOf("issn") > -1) {
                                sIssn = sIssn + GetNumber(sfld, "w") + ";";
                            } else {
                                s776w = s776w + GetNumber(sfld, "w") + ";";
                            }
                        } else if (sfld.StartsWith("x")) {
                            if (sfld.ToLower().IndexOf("oclc") > -1) {
                                sOclc = sOclc + GetNumber(sfld, "x") + ";";
                            }
                            else if (sfld.ToLower().IndexOf("ocolc") > -1)
                            {
                                sOclc = sOclc + GetNumber(sfld, "x") + ";";
                            }
                            else if (sfld.ToLower().IndexOf("dlc") > -1) {
                                sLccn = sLccn + GetNumber(sfld, "x") + ";";
                            } else if (sfld.ToLower().IndexOf("isbn") > -1) {
                                sIsbn = sIsbn + GetNumber(sfld, "x") + ";";
                            } else if (sfld.ToLower().IndexOf("issn") > -1) {
                                sIssn = sIssn + GetNumber(sfld, "x") + ";";
                            } else {
                                s776w = s776w + GetNumber(sfld, "x") + ";";
                            }
                            
                        } else if (sfld.StartsWith("z")) {
                            if (sfld.ToLower().IndexOf("oclc") > -1 ) {
                                sOCLCz = sOCLCz + GetNumber(sfld, "z") + ";";
                            } else if (sfld.ToLower().IndexOf("ocolc") > -1 ) {
                                sOCLCz = sOCLCz + GetNumber(sfld, "z") + ";";
                            } else if (sfld.ToLower().IndexOf("dlc") > -1) {
                                sLccn = sLccn + GetNumber(sfld, "z") + ";";
                            } else if (sfld.ToLower().IndexOf("isbn") > -1) {
                                zIsbn = zIsbn + GetNumber(sfld, "z") + ";";
                            } else if (sfld.ToLower().IndexOf("issn") > -1) {
                                zIssn = zIssn + GetNumber(sfld, "z") + ";";
                            } else {
                                s776w = s776w + GetNumber(sfld, "z") + ";";
                            }
                        }
                    }
                }
            }



            // Trims leading and trailing semicolons and spaces so an empty group compares equal to
            // "". Inner empty entries remain.
            sOclc = sOclc.Trim("; ".ToCharArray());
            sUpc = sUpc.Trim("; ".ToCharArray());
            sLccn = sLccn.Trim("; ".ToCharArray());
            sIsbn = sIsbn.Trim("; ".ToCharArray());
            sIssn = sIssn.Trim("; ".ToCharArray());
            zIsbn = zIsbn.Trim("; ".ToCharArray());
            zIssn = zIssn.Trim("; ".ToCharArray());
            sOCLCz = sOCLCz.Trim("; ".ToCharArray());
            s776w = s776w.Trim("; ".ToCharArray());
            // The standard number list joins the OCLC, ISBN and ISSN values; empty groups leave
            // empty entries, which the search below skips.
            sStandard = sStandard + sOclc + ";" + sIsbn + ";" + sIssn;
            sStandard = sStandard.Trim("; ".ToCharArray());
      
            string[] fastRecords = null;
            // First round of lookups, in this order: OCLC numbers, UPC/024 values as standard
            // numbers, LCCNs, ISBNs, ISSNs, then the combined standard list. Each loop stops at
            // its first non-empty result, and each later group runs only while retval is still "".
            // fastRecords is passed by reference to every call.
            if (sOclc != "") {
                foreach (string o in sOclc.Split(";".ToCharArray())) {
                    if (o.Trim().Length > 0) {
                        retval = objClassify.DoSearch(CONST_URL.Replace("{type}", "oclc").Replace("{number}", o), ctype, bSummary, ref fastRecords);
                        if (retval.Trim().Length > 0) break;
                    }
                }
            }
            if (retval == "" && sUpc != "") {
                foreach (string u in sUpc.Split(";".ToCharArray())) {
                    if (u.Trim().Length > 0) {
                        retval = objClassify.DoSearch(CONST_URL.Replace("{type}", "stdnbr").Replace("{number}", u), ctype, bSummary, ref fastRecords);
                        if (retval.Trim().Length > 0) break;
                    }
                }
            }
            if (retval == "" && sLccn != "") {
                foreach (string l in sLccn.Split(";".ToCharArray())) {
                    if (l.Trim().Length > 0) {
                        retval = objClassify.DoSearch(CONST_URL.Replace("{type}", "lccn").Replace("{number}", l), ctype, bSummary, ref fastRecords);
                        if (retval.Trim().Length > 0) break;
                    }
                }
            }
            if (retval == "" && sIsbn != "") {
                foreach (string i in sIsbn.Split(";".ToCharArray())) {
                    if (i.Trim().Length > 0) {
                        retval = objClassify.DoSearch(CONST_URL.Replace("{type}", "isbn").Replace("{number}", i), ctype, bSummary, ref fastRecords);
                        if (retval.Trim().Length > 0) break;
                    }
                }
            }
            if (retval == "" && sIssn != "") {
                foreach (string i in sIssn.Split(";".ToCharArray())) {
                    if (i.Trim().Length > 0) {
                        retval = objClassify.DoSearch(CONST_URL.Replace("{type}", "issn").Replace("{number}", i), ctype, bSummary, ref fastRecords);
                        if (retval.Trim().Length > 0) break;
                    }
                }
            }
            if (retval == "" && sStandard != "") {
                foreach (string std in sStandard.Split(";".ToCharArray())) {
                    if (std.Trim().Length > 0) {
                        retval = objClassify.DoSearch(CONST_URL.Replace("{type}", "stdnbr").Replace("{number}", std), ctype, bSummary, ref fastRecords);
                        if (retval.Trim().Length > 0) break;
                    }
                }
            }

            // Second round, run only when the subfield z option is on and nothing has matched yet.
            // It tries sOCLCz as OCLC numbers, then 776 numbers with no known agency, LCCNs again,
            // then ISBN and ISSN $z values.
            if (useZ) {
                if (retval == "" && sOCLCz != "") {
                    foreach (string z in sOCLCz.Split(";".ToCharArray())) {
                        if (z.Trim().Length > 0) {
                            retval = objClassify.DoSearch(CONST_URL.Replace("{type}", "oclc").Replace("{number}", z), ctype, bSummary, ref fastRecords);
                            if (retval.Trim().Length > 0) break;
                        }
                    }
                }

                if (retval == "" && s776w != "") {
                    foreach (string z in s776w.Split(";".ToCharArray())) {
                        if (z.Trim().Length > 0) {
                            if (hh == null)
                            {
                                hh = new helpers();
                            }
                            // A numeric 776 value is searched as an OCLC number, and any other
                            // value as a standard number.
                            if (hh.IsNumeric(z, "")) retval = objClassify.DoSearch(CONST_URL.Replace("{type}", "oclc").Replace("{number}", z), ctype, bSummary, ref fastRecords);
                            else retval = objClassify.DoSearch(CONST_URL.Replace("{type}", "stdnbr").Replace("{number}", z), ctype, bSummary, ref fastRecords);
                            if (retval.Trim().Length > 0) break;
                        }
                    }
                }

                if (retval == "" && sLccn != "") {
                    foreach (string l in sLccn.Split(";".ToCharArray())) {
                        if (l.Trim().Length > 0) {
                            retval = objClassify.DoSearch(CONST_URL.Replace("{type}", "lccn").Replace("{number}", l), ctype, bSummary, ref fastRecords);
                            if (retval.Trim().Length > 0) break;
                        }
                    }
                }

                if (retval == "" && zIsbn != "") {
                    foreach (string z in zIsbn.Split(";".ToCharArray())) {
                        if (z.Trim().Length > 0) {
                            retval = objClassify.DoSearch(CONST_URL.Replace("{type}", "isbn").Replace("{number}", z), ctype, bSummary, ref fastRecords);
                            if (retval.Trim().Length > 0) break;
                        }
                    }
                }

                if (retval == "" && zIssn != "") {
                    foreach (string z in zIssn.Split(";".ToCharArray())) {
                        if (z.Trim().Length > 0) {
                            retval = objClassify.DoSearch(CONST_URL.Replace("{type}", "issn").Replace("{number}", z), ctype, bSummary, ref fastRecords);
                            if (retval.Trim().Length > 0) break;
                        }
                    }
                }
            }

            // The Cutter is computed from sRecord by meedit60's cutter, and stays "" when no main
            // entry or title $a was found.
            if (sRecord != "") {
                meedit60.meedit60 meedit = new meedit60.meedit60();
                cuttering = meedit.cutter(sRecord);
            }

            // When the searches leave fastRecords set, each id in it is fetched as MARCXML, and
            // its 150 and 151 subfields become 650 and 651 lines. The lines are collected as a
            // tab-separated list.
            if (fastRecords == null) {
                fast_subjects = "";
            } else {
                string sFAST = "";
                string sFASTUrl = "http://id.worldcat.org/fast/{id}/MARC21.xml";
                oclc_api_fast ofast = new oclc_api_fast();
                ofast.SetProxy = null;


                foreach (string x in fastRecords) {

                    string frecord = ofast.GetFastRecord(sFASTUrl.Replace("{id}", x));
                    if (frecord.Trim().Length > 0) {
                        

                        System.Xml.XmlDocument xmlOut = new System.Xml.XmlDocument();
                        // A null resolver keeps XmlDocument from loading external resources named
                        // in the fetched document.
                        xmlOut.XmlResolver = null;
                        xmlOut.LoadXml(frecord);
                        System.Xml.XmlNamespaceManager ns = new System.Xml.XmlNamespaceManager(xmlOut.NameTable);
                        ns.AddNamespace("mx", "http://www.loc.gov/MARC21/slim");
                        // With bFastAlways, a 650 heading is built whenever the FAST record has a
                        // 150. Otherwise one is built only when the record has no 650 of its own.
                        if (bFastAlways) {
                            System.Xml.XmlNodeList listALF = xmlOut.SelectNodes("/mx:record/mx:datafield[@tag='150']/mx:subfield", ns);
                            try {
                                string sSubs = "";
                                if (listALF != null && listALF.Count > 0) {
                                    foreach (System.Xml.XmlNode n in listALF) {
                                        // Each subfield becomes "$" plus its code attribute plus
                                        // its text. For example, code a with "Cats" gives
                                        // "$aCats". A subfield without a code attribute throws,
                                        // and the catch drops the heading for this id.
                                        sSubs = sSubs + "$" + n.Attributes["code"].InnerText + n.InnerText;
                                    }
                                    // The second indicator 7 means the source is given in $2, here
                                    // "fast", and $0 carries the FAST id. A result looks like
                                    // "=650  \7$aCats$0(OCoLC)123$2fast".
                                    sFAST = sFAST + "=650  \\7" + sSubs + "$0(OCoLC)" + x + "$2fast" + "\t";
                                }
                            } catch { }
                        } else {
                            if (!bFastAlways && !bHas650) {
                                System.Xml.XmlNodeList listALF = xmlOut.SelectNodes("/mx:record/mx:datafield[@tag='150']/mx:subfield", ns);
                                try
                                {
                                    string sSubs = "";
                                    if (listALF != null && listALF.Count > 0)
                                    {
                                        foreach (System.Xml.XmlNode n in listALF)
                                        {
                                            sSubs = sSubs + "$" + n.Attributes["code"].InnerText + n.InnerText;
                                        }
                                        sFAST = sFAST + "=650  \\7" + sSubs + "$0(OCoLC)" + x + "$2fast" + "\t";
                                    }
                                }
                                catch { }
                            }
                        }
                        // Same rule as for 650: 151 geographic headings become 651 lines, always
                        // or only when the record lacks a 651.
                        if (bFastAlways) {
                            System.Xml.XmlNodeList listALF = xmlOut.SelectNodes("/mx:record/mx:datafield[@tag='151']/mx:subfield", ns);
                            try {
                                string sSubs = "";
                                if (listALF != null && listALF.Count > 0) {
                                    foreach (System.Xml.XmlNode n in listALF) {
                                        sSubs = sSubs + "$" + n.Attributes["code"].InnerText + n.InnerText;
                                    }
                                    sFAST = sFAST + "=651  \\7" + sSubs + "$0(OCoLC)" + x + "$2fast" + "\t";

                                }
                            } catch { }
                        } else {
                            if (!bFastAlways && !bHas651) {
                                System.Xml.XmlNodeList listALF = xmlOut.SelectNodes("/mx:record/mx:datafield[@tag='151']/mx:subfield", ns);
                                try
                                {
                                    string sSubs = "";
                                    if (listALF != null && listALF.Count > 0)
                                    {
                                        foreach (System.Xml.XmlNode n in listALF)
                                        {
                                            sSubs = sSubs + "$" + n.Attributes["code"].InnerText + n.InnerText;
                                        }
                                        sFAST = sFAST + "=651  \\7" + sSubs + "$0(OCoLC)" + x + "$2fast" + "\t";

                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }

                // The list keeps its trailing tab, which AddFASTSubjects trims.
                fast_subjects = sFAST;
            }
            return retval;
        }
        /// <summary>
        /// Returns the first subfield whose text after "$" starts with sub, without its code. Any
        /// text from the first "(" to the last ")" is removed, then brackets, punctuation and
        /// whitespace are trimmed from both ends. For example, "=020  \\$a0123456789 (pbk.)" with
        /// "a" gives "0123456789". It returns "" when no subfield matches.
        /// </summary>
        string GetNumber(string n, string sub) {
            string[] a = n.Split("$".ToCharArray());
            string RetVal = "";
            foreach (string b in a) {
                if (b.StartsWith(sub)) {
                    RetVal = b.Substring(1);
                    RetVal = System.Text.RegularExpressions.Regex.Replace(RetVal, @"\(.*\)", "");
                    RetVal = RetVal.Trim("[].:_;,\t\n\r ".ToCharArray());
                    break;
                }
            }
            return RetVal;
        }

        /// <summary>
        /// Like GetNumber, but it trims only whitespace and keeps parentheses and punctuation. This
        /// keeps the name or title text intact for the Cutter.
        /// </summary>
        string GetString(string n, string sub) {
            string[] a = n.Split("$".ToCharArray());
            string RetVal = "";
            foreach (string b in a) {
                if (b.StartsWith(sub)) {
                    RetVal = b.Substring(1);
                    RetVal = RetVal.Trim();
                    break;
                }
            }
            return RetVal;
        }

        void CmdClose_Activated (object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The omit boxes for serials and integrating resources can be changed only while the date
        /// exceptions box is checked. Their states are still read during a run either way.
        /// </summary>
        void CkDateExceptions_Activated (object sender, EventArgs e)
        {
            bool bChecked = false;
            if (this.ckDateExceptions.State == NSCellStateValue.On) bChecked = true;
            this.ckOmitforSerials.Enabled = bChecked;
            this.ckOmitforIntegResources.Enabled = bChecked;
        }

        /// <summary>
        /// Typed view of the base window, cast to frmOCLCClassify.
        /// </summary>
        public new frmOCLCClassify Window {
            get { return (frmOCLCClassify)base.Window; }
        }

        [Outlet]
        AppKit.NSButton ckAlwaysFast { get; set; }

        [Outlet]
        AppKit.NSButton ckAppendDate { get; set; }

        [Outlet]
        AppKit.NSButton ckCalcCutters { get; set; }

        [Outlet]
        AppKit.NSButton ckDateExceptions { get; set; }

        [Outlet]
        AppKit.NSButton ckFastWhenNoSubject { get; set; }

        [Outlet]
        AppKit.NSButton ckOmitforIntegResources { get; set; }

        [Outlet]
        AppKit.NSButton ckOmitforSerials { get; set; }

        [Outlet]
        AppKit.NSButton ckUseSubfieldZforMatching { get; set; }

        [Outlet]
        AppKit.NSButton cmdAboutOCLCService { get; set; }

        [Outlet]
        AppKit.NSButton cmdClassify { get; set; }

        [Outlet]
        AppKit.NSButton cmdClose { get; set; }

        [Outlet]
        AppKit.NSTextField lbStatus { get; set; }

        [Outlet]
        AppKit.NSMatrix matrixClassification { get; set; }

        [Outlet]
        AppKit.NSButtonCell rdDewey { get; set; }

        [Outlet]
        AppKit.NSButtonCell rdLibraryofCongress { get; set; }

        [Outlet]
        AppKit.NSTextField txtCallNumberField { get; set; }

        [Outlet]
        AppKit.NSTextField txtCallNumberIndicators { get; set; }

        [Outlet]
        AppKit.NSTextField txtCallNumberSubfield { get; set; }

        [Outlet]
        AppKit.NSTextField txtCutterSubfield { get; set; }

        [Outlet]
        AppKit.NSTextField txtDateAppend { get; set; }

        [Outlet]
        AppKit.NSTextField txtFilterCallNumbers { get; set; }

        /// <summary>
        /// Disposes each connected outlet and sets it to null, skipping any that are already null.
        /// </summary>
        void ReleaseDesignerOutlets ()
        {
            if (ckAlwaysFast != null) {
                ckAlwaysFast.Dispose ();
                ckAlwaysFast = null;
            }

            if (ckAppendDate != null) {
                ckAppendDate.Dispose ();
                ckAppendDate = null;
            }

            if (ckCalcCutters != null) {
                ckCalcCutters.Dispose ();
                ckCalcCutters = null;
            }

            if (ckDateExceptions != null) {
                ckDateExceptions.Dispose ();
                ckDateExceptions = null;
            }

            if (ckFastWhenNoSubject != null) {
                ckFastWhenNoSubject.Dispose ();
                ckFastWhenNoSubject = null;
            }

            if (ckOmitforIntegResources != null) {
                ckOmitforIntegResources.Dispose ();
                ckOmitforIntegResources = null;
            }

            if (ckOmitforSerials != null) {
                ckOmitforSerials.Dispose ();
                ckOmitforSerials = null;
            }

            if (ckUseSubfieldZforMatching != null) {
                ckUseSubfieldZforMatching.Dispose ();
                ckUseSubfieldZforMatching = null;
            }

            if (cmdAboutOCLCService != null) {
                cmdAboutOCLCService.Dispose ();
                cmdAboutOCLCService = null;
            }

            if (cmdClassify != null) {
                cmdClassify.Dispose ();
                cmdClassify = null;
            }

            if (cmdClose != null) {
                cmdClose.Dispose ();
                cmdClose = null;
            }

            if (lbStatus != null) {
                lbStatus.Dispose ();
                lbStatus = null;
            }

            if (matrixClassification != null) {
                matrixClassification.Dispose ();
                matrixClassification = null;
            }

            if (rdDewey != null) {
                rdDewey.Dispose ();
                rdDewey = null;
            }

            if (rdLibraryofCongress != null) {
                rdLibraryofCongress.Dispose ();
                rdLibraryofCongress = null;
            }

            if (txtCallNumberField != null) {
                txtCallNumberField.Dispose ();
                txtCallNumberField = null;
            }

            if (txtCallNumberIndicators != null) {
                txtCallNumberIndicators.Dispose ();
                txtCallNumberIndicators = null;
            }

            if (txtCallNumberSubfield != null) {
                txtCallNumberSubfield.Dispose ();
                txtCallNumberSubfield = null;
            }

            if (txtCutterSubfield != null) {
                txtCutterSubfield.Dispose ();
                txtCutterSubfield = null;
            }

            if (txtFilterCallNumbers != null) {
                txtFilterCallNumbers.Dispose ();
                txtFilterCallNumbers = null;
            }

            if (txtDateAppend != null) {
                txtDateAppend.Dispose ();
                txtDateAppend = null;
            }
        }
    }
}

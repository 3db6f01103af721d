/*
 * Menu handlers for the MARC editor window: ISBN and field-count reports, batch-edit and tool
 * dialogs, finding records that lack a field, capping how often a field repeats, case conversion,
 * clipboard charset conversion, compiling to binary MARC, special undo, and page and record
 * navigation. Most handlers first write the editor text to a temporary file with SaveFile and then
 * read it back line by line. In that text a line starting "=LDR" or "=000" opens a record, and
 * blank lines separate records. Editing commands pass a source file and a changed file to
 * SetSpecialUndo, and MnuEditSpecialUndo_Activated later reloads gTempSpecial. Each case menu
 * either runs its Process* method now or, when bTask is set, stores a tab-separated task string on
 * pTEditor and closes. JumpToRecord works out the page and calls JumpToPage, which loads that page
 * from Page_Table or reloads the file.
 */
using System;

using Foundation;
using AppKit;
using System.IO;
using ObjCRuntime;
using mengine60;
using meedit60;
using check_url;
using System.Collections;
using System.Collections.Generic;
using Interfaces;
using System.Text;
using System.Text.RegularExpressions;
namespace Mac_MarcEdit
{
    public partial class frmMarcEditorController : NSWindowController, IHost
    {
        #region Specialized MarcEditor Functions
        /// <summary>
        /// Asks for a tag such as "020" or a tag/subfield such as "776$a", then checks the ISBN
        /// candidates in every matching line with isbn.TryValidate. Failures are stored in a
        /// Hashtable keyed by the zero-padded record number, so sorting the keys puts records in
        /// file order. Each key collects one tab-indented line per failing value. If nothing fails,
        /// a message box is shown instead of the results window.
        /// </summary>
        private void MnuReportsValidateISBNs_Activated(object sender, EventArgs e)
        {
            helpers loHelpers = new helpers();
            Hashtable ht = new Hashtable();
            string lcValue = loHelpers.InputBox(this.Window, "ISBN Field Selection", "Enter ISBN field (example: 020) or a Field and Subfield combination (example: 776$a)");
            // A null or empty answer from the input box ends the command with no scan.
            if (String.IsNullOrEmpty(lcValue))
            {
                return;
            }

            // Starts at 0 and is raised on each leader line, so the first record is reported as
            // record 1.
            int lnRecordNumber = 0;
            string lcFile = "";
            string lcLine1 = "";
            string lcIndicator = "";

            //0.0.9.9. Bugfix - preflight file. 
            if (lcValue.IndexOf("$") > -1)
            {
                // For input like "776\$a", the subfield code sits after the "$" at index 4 and the
                // tag is the first three characters.
                lcIndicator = lcValue.Substring(4);
                lcValue = lcValue.Substring(0, 3);
            }

            // The scan reads a saved copy of the editor text, not the live view.
            lcFile = loHelpers.GenerateTempFile();
            SaveFile(lcFile, false, false, true);

            

            // The file is read with the editor's own encoding, pEncoding.
            StreamReader sr = new StreamReader(lcFile, this.pEncoding);
            //0.0.5.0 - Bugfix - improved performance with ISBN validation
            while (sr.Peek() > -1)
            {
                lcLine1 = sr.ReadLine();
                // Blank lines only separate records and carry no field data.
                if (lcLine1.Trim().Length == 0)
                    continue;

                //0.0.5.0 - Bugfix
                if (lcLine1.Substring(0, 4).ToLower() == "=ldr" ||
                    lcLine1.Substring(0, 4).ToLower() == "=000")
                {
                    lnRecordNumber++;
                }
                else
                {
                    // The tag is compared case-sensitively against the first four characters, for
                    // example "=020".
                    if (lcLine1.Substring(0, 4) == "=" + lcValue)
                    {
                        // For a line shaped like "=020  \\$a0306406152 (pbk.)$c12.00", this skips
                        // the tag, two spaces, two indicators and the first "$". Splitting on "$"
                        // then gives pieces such as "a0306406152 (pbk.)" and "c12.00", and each
                        // piece starts with its subfield code.
                        string[] lmValue = lcLine1.Substring(("=" + lcValue).Length + 5).Split("$".ToCharArray());
                        foreach (string value in lmValue)
                        {
                            //Selected Indicator from preflight check...
                            if (lcIndicator.Length > 0)
                            {
                                // With "776$a" typed, lcIndicator is "a", so only pieces beginning
                                // with that subfield code are examined.
                                if (!value.StartsWith(lcIndicator))
                                    continue;
                                // Drops the subfield code and cuts at the first space, so
                                // "a0306406152 (pbk.)" is tested as "0306406152".
                                string match = value.Substring(1).Trim();
                                if (match.IndexOf(" ") > -1)
                                {
                                    match = match.Substring(0, match.IndexOf(" "));
                                }
                                // Only the first piece of the chosen subfield is examined per
                                // field line, because both the valid and the invalid branch break
                                // out of the loop.
                                if (isbn.TryValidate(match))
                                    break;
                                else
                                {
                                    // A record with several failing fields keeps one key, and each
                                    // new value is added on its own tab-indented line.
                                    if (ht.ContainsKey("Record #" + lnRecordNumber.ToString().PadLeft(7, '0')))
                                    {
                                        ht["Record #" + lnRecordNumber.ToString().PadLeft(7, '0')] = ht["Record #" + lnRecordNumber.ToString().PadLeft(7, '0')].ToString() + Environment.NewLine + "\t" + match;
                                    }
                                    else
                                    {
                                        ht.Add("Record #" + lnRecordNumber.ToString().PadLeft(7, '0'), "\t" + match);
                                    }
                                    break;
                                }
                            }
                            else if (value.StartsWith("a") || value.StartsWith("z"))
                            {
                                // The same trimming as the subfield branch: drop the code letter,
                                // then keep text only up to the first space.
                                string match = value.Substring(1).Trim();
                                if (match.IndexOf(" ") > -1)
                                {
                                    match = match.Substring(0, match.IndexOf(" "));
                                }
                                if (isbn.TryValidate(match))
                                    break;
                                else
                                {
                                    if (ht.ContainsKey("Record #" + lnRecordNumber.ToString().PadLeft(7, '0')))
                                    {
                                        ht["Record #" + lnRecordNumber.ToString().PadLeft(7, '0')] = ht["Record #" + lnRecordNumber.ToString().PadLeft(7, '0')].ToString() + Environment.NewLine + "\t" + match;
                                    }
                                    else
                                    {
                                        ht.Add("Record #" + lnRecordNumber.ToString().PadLeft(7, '0'), "\t" + match);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            //End 0.0.5.0 - Bugfix
            sr.Close();
            // An empty table means no candidate failed, including the case where no matching field
            // was found at all.
            if (ht.Count > 0)
            {
                frmResultsController loResults = new frmResultsController();
                string lcFailed = "ISBNs failing Validation:" + Environment.NewLine + Environment.NewLine;
                // The keys are copied to an array and sorted. The zero padding makes string order
                // equal numeric order, so "Record #0000009" sorts before "Record #0000010".
                object[] array = new object[ht.Count];
                ht.Keys.CopyTo(array, 0);
                Array.Sort(array);
                foreach (object o in array)
                {
                    // "#0+" removes the padding for display: "Record #0000012" is shown as "Record
                    // # 12", followed by its failing values and a blank line.
                    lcFailed += Regex.Replace(o.ToString(), "#0+", "# ") + Environment.NewLine + ht[o.ToString()] + Environment.NewLine + Environment.NewLine;
                }
                loResults.Window.Center();
                loResults.ShowWindow(this);
                loResults.LoadResultsScreen(lcFailed, frmResultsController.LOAD_TYPE.message_type);
            }
            else
            {
                loHelpers.MessageBox(this, "All ISBN data validates.", "Validation Process Completed");
            }
        }
        //0.0.9.5. Cleanup
        private void MnuReportsMarcValidator_Activated(object sender, EventArgs e)
        {
            // The validator report simply runs the Tools menu's record validator handler.
            MnuToolsValidateRecords_Activated(sender, new EventArgs());
        }
        #region 0.0.3.6
        /// <summary>
        /// Counts fields with two tallies. ht counts every occurrence of each tag in the file, and
        /// field_count counts tags within the current record only. At each record end, every tag in
        /// field_count adds 1 to holding, so holding ends up as the number of records that contain
        /// the tag. For example, two records that each have two 650 fields give 4 occurrences,
        /// found in 2 records.
        /// </summary>
        private void MnuReportsFieldCount_Activated(object sender, EventArgs e)
        {
            helpers loHelpers = new helpers();
            string lcValue = "";
            Hashtable ht = new Hashtable();
            Hashtable holding = new Hashtable();
            Hashtable field_count = new Hashtable();
            ArrayList report = new ArrayList();

            int lnIndex = -1;
            string lcFile = "";
            string lcLine = "";

            lcFile = loHelpers.GenerateTempFile();
            SaveFile(lcFile, false, false, true);
            // The count reads the temporary file as UTF-8.
            StreamReader lsr = new StreamReader(lcFile, Encoding.UTF8);
            while (lsr.Peek() > -1)
            {
                lcLine = lsr.ReadLine();
                // In effect this admits only non-blank lines; the second clause can only be true
                // when the first already is.
                if (lcLine.Trim().Length > 0 || (lcLine.Trim().Length > 0 && lsr.Peek() == -1))
                {
                    if (lcLine.Substring(0, 4).ToLower() == "=ldr" || lcLine.Substring(0, 4).ToLower() == "=000")
                    {
                        // Leader lines are rewritten to "=000" so that "=LDR" and "=000" records
                        // tally under the single key "000".
                        lcLine = "=000" + lcLine.Substring(4);
                    }
                    // A Hashtable indexer returns null for a missing key, which here means the tag
                    // has not been seen anywhere yet.
                    if (ht[lcLine.Substring(1, 3)] == null)
                    {
                        ht.Add(lcLine.Substring(1, 3), 1);
                        field_count.Add(lcLine.Substring(1, 3), 1);
                    }
                    else
                    {
                        ht[lcLine.Substring(1, 3)] = (int)ht[lcLine.Substring(1, 3)] + 1;
                        // The tag was seen in an earlier record but not yet in this one, so its
                        // per-record count starts at 1.
                        if (field_count[lcLine.Substring(1, 3)] == null)
                        {
                            field_count.Add(lcLine.Substring(1, 3), 1);
                        }
                        else
                        {
                            field_count[lcLine.Substring(1, 3)] = (int)field_count[lcLine.Substring(1, 3)] + 1;

                        }
                    }
                }

                // A record ends at a blank line, or after the last line has been counted when Peek
                // reports end of stream. This way a final record with no trailing blank line is
                // still added to holding.
                if ((lcLine.Trim().Length == 0 && field_count.Count > 0) || (lsr.Peek() == -1 && field_count.Count > 0))
                {
                    foreach (DictionaryEntry ide in field_count)
                    {
                        if (ide.Value != null && (int)ide.Value > 0)
                        {
                            if (holding[ide.Key.ToString()] == null)
                            {
                                holding.Add(ide.Key.ToString(), 1);
                            }
                            else
                            {
                                holding[ide.Key.ToString()] = System.Convert.ToInt32(
                                    holding[ide.Key.ToString()]) + 1;



                            }
                        }
                    }
                    // The per-record tally is cleared so the next record starts empty.
                    field_count.Clear();
                    lnIndex++;
                }
            }
            // Builds one line per tag, such as "Field 245: 3 occurrences.  Found in 3 records.",
            // adding the record count only when holding has the tag.
            foreach (DictionaryEntry ide in ht)
            {
                if (ide.Value != null && (int)ide.Value > 0)
                {
                    lcValue = "Field {field_num}: {record_number} occurrences.";
                    lcValue = lcValue.Replace("{field_num}", ide.Key.ToString()).Replace("{record_number}", ide.Value.ToString());
                    if (holding[ide.Key.ToString()] != null)
                    {
                        lcValue = lcValue + "  Found in " + holding[ide.Key.ToString()].ToString() + " records.";
                    }
                    lcLine = lcValue;
                    report.Add(lcLine);
                }
            }
            lsr.Close();
            // The temporary copy is deleted once the counts are built.
            File.Delete(lcFile);
            // ArrayList.Sort orders the lines as strings. Every line starts with "Field " and a
            // three-character tag, so "Field 008" comes before "Field 245".
            report.Sort();

            // The sorted lines and this editor are given to the field count window through its
            // properties.
            var fc = new frmFieldCountController()
            {
                MarcEditor_Window = this,
                FieldCount = report
            };
            fc.Window.Center();
            fc.ShowWindow(this);
        }
        #endregion
        #endregion 

        #region Tools Execution
        /// <summary>
        /// Each batch-edit command opens the same frmMarcEditorBatchEditsController on a different
        /// tab page and passes this editor as MarcEditor_Window before showing it.
        /// </summary>
        private void MnuToolsSwapFields_Activated(object sender, EventArgs e)
        {
            var swap = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.swap_fields);
            swap.Window.Center();
            swap.MarcEditor_Window = this;
            swap.ShowWindow(this);
        }

        private void MnuToolsEditSubfields_Activated(object sender, EventArgs e)
        {
            var subfields = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.edit_subfields);
            subfields.Window.Center();
            subfields.MarcEditor_Window = this;
            subfields.ShowWindow(this);

        }

        private void MnuToolsEditFields_Activated(object sender, EventArgs e)
        {
            var fields = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.edit_field);
            fields.Window.Center();
            fields.MarcEditor_Window = this;
            fields.ShowWindow(this);

        }

        /// <summary>
        /// Opens the record validator window, with this editor as MarcEditor_Window.
        /// </summary>
        private void MnuToolsValidateRecords_Activated(object sender, EventArgs e)
        {
            var validator = new frmValidatorController();
            validator.MarcEditor_Window = this;
            validator.Window.Center();
            validator.ShowWindow(this);
        }

        private void MnuToolsCopyField_Activated(object sender, EventArgs e)
        {
            var copy = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.copy_field);
            copy.Window.Center();
            copy.MarcEditor_Window = this;
            copy.ShowWindow(this);

        }

        private void MnuToolsAddDeleteField_Activated(object sender, EventArgs e)
        {
            var add_delete = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.add_delete);
            add_delete.Window.Center();
            add_delete.MarcEditor_Window = this;
            add_delete.ShowWindow(this);

        }

        /// <summary>
        /// Opens an external cataloging calculator web page through helpers.ShellOpen and uses no
        /// editor data.
        /// </summary>
        private void MnuToolsCatalogingCalculator_Activated(object sender, EventArgs e)
        {
            helpers.ShellOpen("http://calculate.alptown.com/");
        }

        /// <summary>
        /// Opens the cutter generator with its Cutter_Type preset to lc.
        /// </summary>
        private void MnuToolsGenerateCutters_Activated(object sender, EventArgs e)
        {
            var cutters = new frmGenerateCuttersController();
            cutters.MarcEditor_Window = this;
            cutters.myCutter = frmGenerateCuttersController.Cutter_Type.lc;
            cutters.Window.Center();
            cutters.ShowWindow(this);
        }
        #endregion

        #region Special Edits
        /// <summary>
        /// Lists records that lack a field, or that have a field but lack one of its subfields. Per
        /// record it tracks whether any line starts with the tag (bIndicatorFound), whether such a
        /// line contains "$" plus the subfield (b245Found), the configured title line and the
        /// leader line. When a record ends, a hit is a Find_Enum holding the title line (or the
        /// leader when there is no title line) and the record number. All hits are shown in a jump
        /// list.
        /// </summary>
        private void MnuEditFieldEditsFindRecords_Activated(object sender, EventArgs e)
        {
            helpers loHelper = new helpers();
            
            string lcValue = loHelper.InputBox(this.Window, "Find Records Missing Fields", "Find Records Missing Field or Field/Subfield Combination: e.g. 245$h");
            if (lcValue.Trim().Length == 0)
            {
                loHelper.MessageBox(this, "Field data cannot be left blank", "User Input Error");
                return;
            }

            string lcField = "";
            string lcIndicator = "";

            //Need to break the lcValue into the field and the indicator if it exists
            string[] lmValue = lcValue.Split("$".ToCharArray());
            if (lmValue.Length > 1)
            {
                lcField = lmValue[0];
                lcIndicator = lmValue[1];
            }
            else
            {
                lcField = lmValue[0];
                lcIndicator = "";
            }

            bool halt = false;
            if (lcValue.IndexOf("$") > -1)
            {
                // Answering yes sets halt. Then only records that have the field but no line with
                // the subfield are hits, and records without the field are not listed. Answering
                // no makes the subfield irrelevant: only records missing the field entirely are
                // hits.
                if (loHelper.MessageBox(this, "Should this operation limit the results to just records that have a field: " + lcField + " but are missing a subfield: " + lcIndicator, "Find Missing Field Limiter", true, true))
                {
                    halt = true;
                }
            }

            bool bIndicatorFound = false;
            //Which field to set as the title?
            cxmlini.GetSettings(loHelper.XMLPath(), "settings", "title_tag", "245$a", ref lcValue);
            string mytitle = lcValue;
            // Only the tag part of the setting is kept. A value shorter than three characters,
            // such as "$a", makes Substring throw and falls back to "245".
            if (mytitle.IndexOf("$") > -1)
            {
                try
                {
                    mytitle = mytitle.Substring(0, 3);
                }
                catch
                {
                    mytitle = "245";
                }
            }
            string lcSource = loHelper.GenerateTempFile();
            string lcTarget = loHelper.GenerateTempFile();


            SaveFile(lcSource, false, false, false);

            StreamReader lsrSource = new StreamReader(lcSource, this.pEncoding, false);
            StreamWriter lswTarget = new StreamWriter(lcTarget, false, this.pEncoding);
            
            string lcLine = "";
            string lcTitleLine = "";
            string lcPrevIDLine = "";
            int lnRecordNumber = 0;
            bool b245Found = false;
            bool bHit = false;

            ArrayList Offset_List = new ArrayList();

            // The loop goes on until ReadLine returns null. That final null still passes through
            // the record-end branch, so the last record is judged even without a trailing blank
            // line.
            while (lcLine != null)
            {
                lcLine = lsrSource.ReadLine();

                // A blank line or the end of the file closes the current record.
                if (lcLine == null || lcLine.Length == 0)
                {
                    // An empty lcPrevIDLine means no record has opened since the last boundary, so
                    // runs of blank lines add nothing.
                    if (lcPrevIDLine.Length > 0)
                    {
                        // The tag never appeared in this record. It counts as a hit only when the
                        // halt limiter is off.
                        if (bIndicatorFound == false)
                        {
                            if (lcTitleLine.Length == 0)
                                lcTitleLine = lcPrevIDLine;

                            if (halt == false)
                            {
                                meedit60.meedit60.Find_Enum em;
                                em = new meedit60.meedit60.Find_Enum();
                                em.found_line = lcTitleLine;
                                em.record_number = lnRecordNumber;
                                Offset_List.Add(em);
                                bHit = true;
                            }
                        }
                        else if ((bIndicatorFound == true) && (halt == true) && (b245Found == false))
                        {
                            if (lcTitleLine.Length == 0)
                                lcTitleLine = lcPrevIDLine;

                            meedit60.meedit60.Find_Enum em;
                            em = new meedit60.meedit60.Find_Enum();
                            em.found_line = lcTitleLine;
                            em.record_number = lnRecordNumber;
                            Offset_List.Add(em);
                            bHit = true;
                        }

                        // Per-record state is reset after each record, so flags never carry over
                        // into the next record.
                        lcPrevIDLine = "";
                        bIndicatorFound = false;
                        b245Found = false;
                        lcTitleLine = "";
                    }
                    continue;
                }

                // A leader line opens a record. The record number here follows the same rule as
                // the jump list, with the first record numbered 1.
                if ((lcLine.ToLower().StartsWith("=ldr")) || (lcLine.StartsWith("=000")))
                {
                    lcPrevIDLine = lcLine;
                    lnRecordNumber += 1;
                }
                // The title line is the last line in the record that starts with "=" and the title
                // tag.
                if (lcLine.StartsWith("=" + mytitle))
                {
                    lcTitleLine = lcLine;
                }

                // This is a prefix match on the line start, so the text typed is compared against
                // the first characters after "=".
                if (lcLine.StartsWith("=" + lcField))
                {
                    if (lcIndicator != "")
                    {
                        bIndicatorFound = true;
                        // The subfield is searched for anywhere in the line. One line of the tag
                        // with the subfield is enough to mark the whole record as having it.
                        if (lcLine.IndexOf("$" + lcIndicator) > -1)
                        {
                            //This means that halt is set to true and that there was a match...
                            b245Found = true;
                        }
                    }
                    else
                    {
                        bIndicatorFound = true;
                    }
                }

            }
            lsrSource.Close();
            lswTarget.Close();
            // bHit is set exactly when an entry was added to Offset_List.
            if (bHit == true)
            {
                frmJumpListController loJump = new frmJumpListController();
                loJump.MarcEditor_Window = this;
                loJump.enums = Offset_List;
                loJump.Window.Center();
                loJump.ShowWindow(this);
            }
            else
            {
                loHelper.MessageBox(this, "No items found.", "Search Result");
            }

        }
        /// <summary>
        /// Converts the clipboard text from MARC-8 to UTF-8 and puts the result back on the
        /// clipboard. It does two engine passes, first Replace_Diacritics with mode 1 and then
        /// ConvertMARC8String. An empty clipboard is left untouched.
        /// </summary>
        private void MnuEditConvertClipboard2UTF8_Activated(object sender, EventArgs e)
        {
            helpers loHelpers = new helpers();
            string lcValue = loHelpers.GetClipboardText();
            //0.0.2.6
            string lcReturnValue = "";
            
            if (!String.IsNullOrEmpty(lcValue))
            {
                mengine60.mengine60 oMarcEngine = loHelpers.CreateMARCEngine();
                //Replace_Diacritics is a poorly named function - it only converts the actual MARC-8 extended
                //character set into real UTF-8 entities.  It does not affect the base diacritic set.
                lcReturnValue = oMarcEngine.Replace_Diacritics(lcValue, 1);
                lcValue = oMarcEngine.ConvertMARC8String(lcReturnValue);
                loHelpers.SetClipboardText(lcValue);
            }
        }

        /// <summary>
        /// Converts clipboard text from UTF-8 with ConvertUTF8String, then turns characters into
        /// mnemonics with getMnemonics. Finally it changes the "{dollar}" mnemonic back into a
        /// literal "$" before writing the text back to the clipboard.
        /// </summary>
        private void MnuEditConvertClipboard2Marc8_Activated(object sender, EventArgs e)
        {
            helpers loHelpers = new helpers();
            string lcResult = "";

            string lcValue = loHelpers.GetClipboardText();
            if (!String.IsNullOrEmpty(lcValue))
            {
                mengine60.mengine60 oMarcEngine = loHelpers.CreateMARCEngine();
                //0.0.2.6
                lcResult = oMarcEngine.ConvertUTF8String(lcValue);
                lcResult = oMarcEngine.getMnemonics(lcResult);
                lcResult = lcResult.Replace("{dollar}", "$");

                loHelpers.SetClipboardText(lcResult);
            }
        }

        /// <summary>
        /// Keeps only the first N occurrences of a tag in each record. Each record is buffered in
        /// lcOut and written when a blank line or end of file is reached. For example, "945=2" on a
        /// record with three 945 lines keeps the first two, because the counts 0 and 1 are below 2.
        /// The third line, at count 2, is blanked and lnDeleted becomes 1. A limit of 0 removes
        /// every occurrence.
        /// </summary>
        private void MnuEditFieldEditsLimitFieldNumber_Activated(object sender, EventArgs e)
        {
            helpers loHelpers = new helpers();
            
            string lcValue = loHelpers.InputBox(this.Window, "Set maximum field per record", "Set the maximum number of a field per record: e.g. 945=100");
            if (lcValue.Trim().Length == 0)
            {
                loHelpers.MessageBox(this, "Field/limit data cannot be left blank", "User Input Error");
                return;
            }

            string lcField = "";
            int lnMaxField = 0;

            //Need to break the lcValue into the field and the limit
            string[] lmValue = lcValue.Split("=".ToCharArray());
            // "945=100" splits into field "945" and limit "100".
            lcField = lmValue[0];
            // Input must look like "945=100"; a missing "=" or a limit that is not a number is
            // reported and nothing is changed.
            if (lmValue.Length < 2 || !Int32.TryParse(lmValue[1], out lnMaxField))
            {
                loHelpers.MessageBox(this, "Field/limit data must be a field and a number: e.g. 945=100", "User Input Error");
                return;
            }

            //Source and Target File
            string lcSource = loHelpers.GenerateTempFile();
            string lcTarget = loHelpers.GenerateTempFile();


            SaveFile(lcSource, true, false, false);

            StreamReader lsrSource = new StreamReader(lcSource, this.pEncoding, false);
            StreamWriter lswTarget = new StreamWriter(lcTarget, false, this.pEncoding);
            
            string lcLine = "";
            string lcOut = "";

            int lnFieldCount = 0;
            int lnDeleted = 0;

            while (lcLine != null)
            {
                lcLine = lsrSource.ReadLine();

                // A blank line or end of file flushes the buffered record and resets the
                // per-record count.
                if (lcLine == null || lcLine.Length == 0)
                {
                    // lcOut already ends with a newline, so WriteLine adds the blank line that
                    // separates records in the target file.
                    if (lcOut.Length > 0)
                    {
                        lswTarget.WriteLine(lcOut);
                        lcOut = "";
                        lnFieldCount = 0;
                    }
                    continue;
                }


                //Actual Work is done here
                if (lcLine.StartsWith("=" + lcField))
                {
                    // The count is raised after the check, so it holds the number of occurrences
                    // seen before this line.
                    if (lnFieldCount >= lnMaxField)
                    {
                        lcLine = "";
                        lnDeleted++;
                    }
                    lnFieldCount++;
                }

                // Blanked lines, and lines that are only whitespace, are left out of the buffered
                // record.
                if (lcLine.Trim().Length > 0)
                {
                    lcOut += lcLine + Environment.NewLine;
                }
            }

            lsrSource.Close();
            lswTarget.Close();
            // The number of deleted fields is given to SetSpecialUndo along with the untouched
            // source file and the rewritten target file.
            loHelpers.SetSpecialUndo(this, lnDeleted, lcSource, lcTarget);
        }


        /// <summary>
        /// Like the other case menus, this prompts for field$subfield. Outside task mode it runs
        /// the conversion now. In task mode it stores a task such as "INITIALCHARACTERCASE\t245$a"
        /// at pTaskIndex on pTEditor and closes this window without editing.
        /// </summary>
        internal void MnuEditChangeCaseCapitalizeInitial_Activated(object sender, EventArgs e)
        {
            helpers loHelpers = new helpers();
            string lcValue = loHelpers.InputBox(this.Window, "Capitalize the initial characters (perform no other conversions)", "Field/Subfield to process: e.g. 245$a");
            if (lcValue.Trim().Length == 0)
            {
                loHelpers.MessageBox(this, "Field/Subfield cannot be left blank", "User Input Error");
                return;
            }

            if (this.bTask == false)
            {
                this.ProcessCapitalInitialCase(lcValue);
            }
            else
            {
                string tv = "INITIALCHARACTERCASE\t" + lcValue;
                this.pTEditor.SetTask(tv, this.pTaskIndex);
                this.Close();
            }
        }

        //0.0.9.5 Global MarcEditor Functionality Standardization
        private bool ProcessCapitalInitialCase(string sValue, bool IsTask = false, bool bSilent = false)
        {
            // Splits "245$a" into field "245" and subfield "a". Input without "$" returns false,
            // with a message box only when IsTask is false. The pattern "(^.)(.)" captures the
            // first two characters; the first is kept and the second is wrapped in the ucase
            // marker. SetCase passes that replacement through fixRegEx before Edit_Subfield
            // applies it.
            helpers loHelpers = new helpers();
            string lcField = "";
            string lcIndicator = "";


            //Need to break the lcValue into the field and the indicator if it exists
            string[] lmValue = sValue.Split("$".ToCharArray());
            if (lmValue.Length > 1)
            {
                lcField = lmValue[0];
                lcIndicator = lmValue[1];
            }
            else
            {
                if (IsTask == false)
                {
                    loHelpers.MessageBox(this, "Function requires a field/subfield pair.", "User Input Error");
                }
                return false;
            }

            string lcRegEx = "(^.)(.)";
            string lcReplace = "$1ucase($2)";

            SetCase(lcRegEx, lcReplace, lcField, lcIndicator);
            return true;
        }

        /// <summary>
        /// Same prompt and task flow as the other case menus, storing the task under the name
        /// "TITLECASE".
        /// </summary>
        internal void MnuEditChangeCaseTitle_Activated(object sender, EventArgs e)
        {
            helpers loHelpers = new helpers();
            string lcValue = loHelpers.InputBox(this.Window, "Convert data to Sentence Case", "Field/Subfield to process: e.g. 245$a");
            if (lcValue.Trim().Length == 0)
            {
                loHelpers.MessageBox(this, "Field/Subfield cannot be left blank", "User Input Error");
                return;
            }

            if (this.bTask == false)
            {
                this.ProcessTitleCase(lcValue);
            }
            else
            {
                string tv = "TITLECASE\t" + lcValue;
                this.pTEditor.SetTask(tv, this.pTaskIndex);
                this.Close();
            }
        }

        private bool ProcessTitleCase(string sValue, bool IsTask = false, bool bSilent = false)
        {
            // Same field$subfield split and false return as the other case methods. Here "(.)(.*)"
            // keeps the first character and wraps the rest in the titlecase marker.
            helpers loHelpers = new helpers();
            string lcField = "";
            string lcIndicator = "";


            //Need to break the lcValue into the field and the indicator if it exists
            string[] lmValue = sValue.Split("$".ToCharArray());
            if (lmValue.Length > 1)
            {
                lcField = lmValue[0];
                lcIndicator = lmValue[1];
            }
            else
            {
                if (IsTask == false)
                {
                    loHelpers.MessageBox(this, "Function requires a field/subfield pair.", "User Input Error");
                }
                return false;
            }
            string lcRegEx = "(.)(.*)";
            string lcReplace = "$1titlecase($2)";

            SetCase(lcRegEx, lcReplace, lcField, lcIndicator);
            return true;
        }

        /// <summary>
        /// Compiles the editor text to a binary .mrc file with CompileFile's default charset
        /// choice.
        /// </summary>
        private void MnuFileCompile_Activated(object sender, EventArgs e)
        {
            CompileFile();
        }

        /// <summary>
        /// Compiles mnemonic text to binary MARC. With no loaded file, the editor text goes to a
        /// temporary file that is deleted after a successful run. With a loaded non-XML file,
        /// SaveFile writes the editor text over that file, which is then compiled. XML files are
        /// written to a temporary file instead. The output charset comes from settings: the
        /// always-UTF-8 flag gives 3, otherwise the always-MARC-8 flag gives 2. A non-zero cOptions
        /// replaces that choice. The record count and elapsed seconds are shown in lbStatus, for
        /// example "250 records processed in 0.412345 seconds."
        /// </summary>
        private void CompileFile(int cOptions = 0)
        {
            helpers loHelpers = new helpers();
            string xFile = "";
            string lcValue = "";
            string lcOuput = "";
            string lcMessage = "";

            //In the mac application - there isn't a need for the form to have a text control...
            //I can just save the saved text file.
            if (this.Loaded_File.Length == 0)
            {
                cxmlini.GetSettings(loHelpers.XMLPath(), "settings", "save", loHelpers.UserDataPath(), ref lcValue);
                lcValue = loHelpers.GenerateTempFile();
                if (lcValue.Length == 0)
                    return;
                SaveFile(lcValue, false, false, false);
                this.txt_change = true;

                //0.0.4.9
                int lnCharset = 0;
                cxmlini.GetSettings(loHelpers.XMLPath(), "settings", "marceditoralwayssaveutf8", "0", ref lcOuput);
                if (lcOuput == "1")
                    lnCharset = 3;
                else
                {
                    cxmlini.GetSettings(loHelpers.XMLPath(), "settings", "marceditoralwayssavemarc8", "0", ref lcOuput);
                    if (lcOuput == "1")
                        lnCharset = 2;
                }


                // xFile is empty, so the save dialog opens with no suggested name. An empty return
                // means the user cancelled.
                lcOuput = loHelpers.SaveDialog(this.Window, "Save File", xFile, new string[] { "mrc" });

                //0.0.4.9
                if (cOptions != 0)
                    lnCharset = cOptions;

                if (lcOuput.Length == 0)
                    return;


                mengine60.mengine60 oMarcEngine = loHelpers.CreateMARCEngine();
                int lnRecords = 0, lnErrorFlag = 0;

                //0.0.4.9
                DateTime ldStart;
                DateTime ldEnd;
                TimeSpan elapsed;
                            
                ldStart = DateTime.Now;
                // The engine's mode numbers are swapped relative to lnCharset: lnCharset 2 (MARC-8) passes
                // 3, and lnCharset 3 (UTF-8) passes 2.
                switch (lnCharset)
                {
                    case 0:
                    case 1:
                        //UTF-8
                        lnRecords = oMarcEngine.ReadMnemonic(ref lcValue, ref lcOuput, out lnErrorFlag);
                        break;
                    case 2:
                        //force MARC-8 
                        lnRecords = oMarcEngine.ReadMnemonic(ref lcValue, ref lcOuput, out lnErrorFlag, 3);
                        break;
                    case 3:
                        //Force UTF-8
                        lnRecords = oMarcEngine.ReadMnemonic(ref lcValue, ref lcOuput, out lnErrorFlag, 2);
                        break;
                    default:
                        lnRecords = oMarcEngine.ReadMnemonic(ref lcValue, ref lcOuput, out lnErrorFlag);
                        break;

                }



                // Any positive engine error code is shown as "Error Number: n", and the status
                // line is not updated.
                if (lnErrorFlag > 0)
                {
                    lcMessage = "Error Number: " + lnErrorFlag.ToString();
                    loHelpers.MessageBox(this, lcMessage, "Processing Error");
                    return;
                }

                ldEnd = DateTime.Now;
                elapsed = ldEnd.Subtract(ldStart);
                
                lcMessage = lnRecords.ToString() + " records processed in " + elapsed.TotalSeconds.ToString("0.000000") + " seconds.";
                this.lbStatus.StringValue = lcMessage;

                // The temporary mnemonic copy is removed after a successful compile.
                if (System.IO.File.Exists(lcValue))
                    System.IO.File.Delete(lcValue);
            }
            else
            {
                string lcSource;
                // Loaded XML files keep their contents, because the editor text is saved to a
                // temporary file for compiling.
                if (this.Loaded_File.ToLower().EndsWith("xml"))
                {
                    lcSource = loHelpers.GenerateTempFile();
                }
                else
                    lcSource = this.Loaded_File;

                SaveFile(lcSource, false, false, false);

                //0.0.4.9
                int lnCharset = 0;
                cxmlini.GetSettings(loHelpers.XMLPath(), "settings", "marceditoralwayssaveutf8", "0", ref lcOuput);
                if (lcOuput == "1")
                    lnCharset = 3;
                else
                {
                    cxmlini.GetSettings(loHelpers.XMLPath(), "settings", "marceditoralwayssavemarc8", "0", ref lcOuput);
                    if (lcOuput == "1")
                        lnCharset = 2;
                }


                lcOuput = loHelpers.SaveDialog(this.Window, "Save File", xFile, new string[] { "mrc" });
                if (lcOuput.Length == 0)
                    return;

                //0.0.4.9
                if (cOptions != 0)
                    lnCharset = cOptions;

                mengine60.mengine60 oMarcEngine = loHelpers.CreateMARCEngine();
                int lnRecords = 0, lnErrorFlag = 0;

                DateTime ldStart;
                DateTime ldEnd;
                TimeSpan elapsed;
                ldStart = DateTime.Now;
                // Same mapping as the other branch: charset 2 sends engine mode 3, charset 3 sends
                // mode 2, and 0, 1 or any other value uses the engine default.
                switch (lnCharset)
                {
                    case 0:
                    case 1:
                        //UTF-8
                        lnRecords = oMarcEngine.ReadMnemonic(ref lcSource, ref lcOuput, out lnErrorFlag);
                        break;
                    case 2:
                        lnRecords = oMarcEngine.ReadMnemonic(ref lcSource, ref lcOuput, out lnErrorFlag, 3);
                        break;
                    case 3:
                        //Force UTF-8
                        lnRecords = oMarcEngine.ReadMnemonic(ref lcSource, ref lcOuput, out lnErrorFlag, 2);
                        break;
                    default:
                        lnRecords = oMarcEngine.ReadMnemonic(ref lcSource, ref lcOuput, out lnErrorFlag);
                        break;

                }

                if (lnErrorFlag > 0)
                {
                    lcMessage = "Error Number: " + lnErrorFlag.ToString();
                    loHelpers.MessageBox(this, lcMessage, "Processing Error");
                    return;
                }

                ldEnd = DateTime.Now;
                elapsed = ldEnd.Subtract(ldStart);

                lcMessage = lnRecords.ToString() + " records processed in " + elapsed.TotalSeconds.ToString("0.000000") + " seconds.";
                this.lbStatus.StringValue = lcMessage;
            }
        }

        /// <summary>
        /// Same prompt and task flow as the other case menus, storing the task under the name
        /// "UPPERCASE".
        /// </summary>
        internal void MnuEditChangeCasetoUpper_Activated(object sender, EventArgs e)
        {
            helpers loHelpers = new helpers();
            string lcValue = loHelpers.InputBox(this.Window, "Convert data to UPPER CASE", "Field/Subfield to process: e.g. 245$a");
            if (lcValue.Trim().Length == 0)
            {
                loHelpers.MessageBox(this, "Field/Subfield cannot be left blank", "User Input Error");
                return;
            }

            if (this.bTask == false)
            {
                this.ProcessUpperCase(lcValue);
            }
            else
            {
                string tv = "UPPERCASE\t" + lcValue;
                this.pTEditor.SetTask(tv, this.pTaskIndex);
                this.Close();
            }
        }

        private bool ProcessUpperCase(string sValue, bool IsTask = false, bool bSilent = false)
        {
            // "(.)(.*)" keeps the first character. In .NET, "$+" refers to the last captured
            // group, here group 2, so the rest of the text is wrapped in the ucase marker.
            helpers loHelpers = new helpers();
            string lcField = "";
            string lcIndicator = "";

            string[] lmValue = sValue.Split("$".ToCharArray());
            if (lmValue.Length > 1)
            {
                lcField = lmValue[0];
                lcIndicator = lmValue[1];
            }
            else
            {
                if (IsTask == false)
                {
                    loHelpers.MessageBox(this, "Function requires a field/subfield pair.", "User Input Error");
                }
                return false;
            }
            string lcRegEx = "(.)(.*)";
            string lcReplace = "$1ucase($+)";
            SetCase(lcRegEx, lcReplace, lcField, lcIndicator);
            return true;
        }

        /// <summary>
        /// Same prompt and task flow as the other case menus, storing the task under the name
        /// "INITIALCASE".
        /// </summary>
        internal void MnuEditChangeCaseInitial_Activated(object sender, EventArgs e)
        {
            helpers loHelpers = new helpers();
            string lcValue = loHelpers.InputBox(this.Window, "Convert data to Initial case", "Field/Subfield to process: e.g. 245$a");
            if (lcValue.Trim().Length == 0)
            {
                loHelpers.MessageBox(this, "Field/Subfield cannot be left blank", "User Input Error");
                return;
            }

            if (this.bTask == false)
            {
                this.ProcessInitialCase(lcValue);
            }
            else
            {
                string tv = "INITIALCASE\t" + lcValue;
                this.pTEditor.SetTask(tv, this.pTaskIndex);
                this.Close();
            }
        }

        private bool ProcessInitialCase(string sValue, bool IsTask = false, bool bSilent = false)
        {
            // "(.)(.)(.*)" keeps the first character, wraps the second in ucase and the rest in
            // lcase, giving one capital followed by lower case.
            helpers loHelpers = new helpers();
            string lcField = "";
            string lcIndicator = "";
            string[] lmValue = sValue.Split("$".ToCharArray());
            if (lmValue.Length > 1)
            {
                lcField = lmValue[0];
                lcIndicator = lmValue[1];
            }
            else
            {
                if (IsTask == false)
                {
                    loHelpers.MessageBox(this, "Function requires a field/subfield pair.", "User Input Error");
                }
                return false;
            }
            string lcregEx = "(.)(.)(.*)";
            string lcReplace = "$1ucase($2)lcase($3)";
            SetCase(lcregEx, lcReplace, lcField, lcIndicator);
            return true;
        }

        /// <summary>
        /// Same prompt and task flow as the other case menus, storing the task under the name
        /// "LOWERCASE".
        /// </summary>
        internal void MnuEditChangeCasetoLower_Activated(object sender, EventArgs e)
        {
            helpers loHelpers = new helpers();
            string lcValue = loHelpers.InputBox(this.Window, "Convert data to lower case", "Field/Subfield to process: e.g. 245$a");
            if (lcValue.Trim().Length == 0)
            {
                loHelpers.MessageBox(this, "Field/Subfield cannot be left blank", "User Input Error");
                return;
            }


            if (this.bTask == false)
            {
                this.ProcessLowerCase(lcValue);
            }
            else
            {
                string tv = "LOWERCASE\t" + lcValue;
                this.pTEditor.SetTask(tv, this.pTaskIndex);
                this.Close();
            }
        }

        private bool ProcessLowerCase(string sValue, bool IsTask = false, bool bSilent = false)
        {
            // Like ProcessUpperCase, but the rest of the text after the first character is wrapped
            // in the lcase marker through "$+".
            helpers loHelpers = new helpers();
            string lcField = "";
            string lcIndicator = "";

            string[] lmValue = sValue.Split("$".ToCharArray());
            if (lmValue.Length > 1)
            {
                lcField = lmValue[0];
                lcIndicator = lmValue[1];
            }
            else
            {
                if (IsTask == false)
                {
                    loHelpers.MessageBox(this, "Function requires a field/subfield pair.", "User Input Error");
                }
                return false;
            }
            string lcregEx = "(.)(.*)";
            string lcreplace = "$1lcase($+)";
            SetCase(lcregEx, lcreplace, lcField, lcIndicator);
            return true;
        }

        /// <summary>
        /// Runs one regex edit over every subfield of a field with meedit60.Edit_Subfield, using a
        /// saved copy of the editor text. The string array holds "=" plus the tag, the subfield
        /// code, the pattern and the replacement after fixRegEx. The int array holds a start of 0
        /// and the TextCompare.Binary value. The result file and hit count come back by reference.
        /// Only when there are hits is the edit given to SetSpecialUndo, so a conversion that
        /// matches nothing leaves the editor as it was.
        /// </summary>
        private void SetCase(string regex, string replace, string field, string subfield)
        {
            helpers loHelpers = new helpers();
            //Initialize the MarcEngine Object
            meedit60.meedit60 oMarcEditor = new meedit60.meedit60();
            oMarcEditor.FileEncoding = this.pEncoding;

            string lcFile = loHelpers.GenerateTempFile();
            string lcReturn = "";

            SaveFile(lcFile, false, false, false);

            string[] lmArrayVal = new string[4];
            lmArrayVal[0] = "=" + field;
            lmArrayVal[1] = subfield;
            lmArrayVal[2] = regex;
            lmArrayVal[3] = oMarcEditor.fixRegEx(replace);

            //In this sub, range should always equal "" and
            //flag should always be Case Insensitive = 2
            
            int[] lnArrayVal = new int[2];
            int lnHits = 0;
            lnArrayVal[0] = 0;  //Start = ""
            lnArrayVal[1] = (int)meedit60.meedit60.TextCompare.Binary;
                
            lcReturn = oMarcEditor.Edit_Subfield(ref lcFile, ref lmArrayVal, ref lnArrayVal, ref lnHits);
            if (lnHits > 0)
            {
                loHelpers.SetSpecialUndo(this, lnHits, lcFile, lcReturn);
            }
        }

        //0.0.3.4
        private void MnuEditSpecialUndo_Activated(object sender, EventArgs e)
        {
            // Reloads the file saved in gTempSpecial into the editor. Clearing txt_change first
            // keeps the reload from counting as a user change. When gModFile exists, it is deleted
            // and gTempSpecial becomes the new gModFile; otherwise gTempSpecial is deleted. Both
            // deletes come after LoadFile has been called with that path. Clearing gTempSpecial at
            // the end makes a second undo do nothing until a new special edit sets it.
            helpers loHelpers = new helpers();
            this.txt_change = false;
            if (this.gTempSpecial.Length > 0 && File.Exists(this.gTempSpecial))
            {
                //Need to delete positions...
                try
                {
                    File_Positions.Clear();
                    Page_Table.Clear();
                }
                catch
                {
                    //This catch might hit because File_Positions and Page_Table 
                    //may not be initialized - all OK.
                }

                // Record and page counters are zeroed together with the position tables before the
                // reload.
                TotalRecords = 0;
                MaxPage = 0;
                CurrentPage = 0;
                LoadFile(this.gTempSpecial, false, false, true);
                if (this.gModFile.Length > 0 && File.Exists(this.gModFile))
                {                    
                    File.Delete(this.gModFile);
                    this.gModFile = this.gTempSpecial;
                }
                else
                {
                    File.Delete(this.gTempSpecial);
                }

                this.gTempSpecial = "";
                loHelpers.LogString(this.logfilehandler, "-1", "", "", "Special Undo");
            }
        }

        #endregion

        #region Editor Edit Menu items
        //Find and Replace - CmdReplaceText2_Click
        private void MnuEditReplace_Activated(object sender, EventArgs e)
        {
            // The find/replace window is built with 1 here for replace; MnuEditFind_Activated
            // builds it with 0.
            var replace = new frmFindReplaceController(1);
            replace.Window.Center();
            replace.MarcEditor_Window = this;
            replace.ShowWindow(this);
        }

        //Find and Replace - CmdFindText2_Click
        private void MnuEditFind_Activated(object sender, EventArgs e)
        {
            // The same find/replace window as the replace command, built with 0.
            var find = new frmFindReplaceController(0);
            find.Window.Center();
            find.MarcEditor_Window = this;
            find.ShowWindow(this);
        }

        
        private void MnuEditJump2Record_Activated(object sender, EventArgs e)
        {
            // Empty or non-numeric input is ignored silently; a number goes to JumpToRecord.
            helpers loHelpers = new helpers();
            string lcTitle = "Jump to Record:";
            string lcWindowTitle = "Jump to Record Number...";

            string lcRecordPerPage = clsGlobal.RECORDS_PER_PAGE;
            string lcValue = loHelpers.InputBox(this.Window, lcWindowTitle, lcTitle);

            if (!(String.IsNullOrEmpty(lcValue)))
            {
                if (loHelpers.IsNumeric(lcValue))
                {
                    JumpToRecord(Convert.ToInt32(lcValue));
                }
            }
        }



        private void MnuEditJump2Page_Activated(object sender, EventArgs e)
        {
            // A page number is taken only if IsNumeric accepts it. Conversion errors, such as a
            // value too large for int, and errors from JumpToPage are shown with the full
            // exception text.
            helpers loHelpers = new helpers();
            string lcValue = loHelpers.InputBox(this.Window, "Enter Page Number", "Jump to Page...");
            if (!(String.IsNullOrEmpty(lcValue)))
            {
                if (loHelpers.IsNumeric(lcValue))
                {
                    try
                    {
                        int lnPage = Convert.ToInt32(lcValue);
                        JumpToPage(lnPage);
                    }
                    catch (Exception ex)
                    {
                        loHelpers.MessageBox(this, ex.ToString(), "Jump Error");
                    }
                }
            }
        }

        //0.0.3.0 - Added Jump to Record functionality
        public void JumpToRecord(int recordnum)
        {
            //MainEditor
            string lcPage = clsGlobal.RECORDS_PER_PAGE;
            // Finds the page by rounding up: with 100 records per page, record 250 gives 250 / 100
            // = 2 with remainder 50, so page 3. CurrentPage is zero-based, so it is compared
            // against page minus 1 and the page is loaded only when different. The text is then
            // scanned for leader markers until the one at the record's index is reached and
            // scrolled into view. Any exception, such as a non-numeric or zero RECORDS_PER_PAGE,
            // is swallowed and the view does not move.
            try
            {
                int lnPage;
                int lnRecord = recordnum;  //the value for the jump.
                string lcText;
                int lnStart = 0;
                int lnIndex = 0;

                //Find Page - rules are simple... RecordID % RecordsPerPage = StartPage
                //If Remainer > 0 Then StartPage = StartPage + 1
                lnPage = lnRecord / Convert.ToInt32(lcPage);
                if ((lnRecord % Convert.ToInt32(lcPage)) != 0)
                    lnPage++;

                if (lnPage != CurrentPage + 1)
                {
                    JumpToPage(lnPage);
                }
                // The record becomes a zero-based index within the page, so 250 becomes 49.
                lnRecord = (lnRecord - 1) % Convert.ToInt32(lcPage);


                //First Record
                lcText = rEdit.Value;

                do
                {
                    // The next "=LDR" is preferred; "=000" is searched for only when no "=LDR"
                    // follows lnStart.
                    if (lcText.IndexOf("=LDR", lnStart) > -1 || (lcText.IndexOf("=000", lnStart) > -1))
                    {
                        int lnMarker = lcText.IndexOf("=LDR", lnStart);
                        if (lnMarker == -1)
                            lnMarker = lcText.IndexOf("=000", lnStart);

                        // The next search starts one character past this marker, so the same
                        // marker is not found twice. The scrolled range also starts there.
                        lnStart = lnMarker + 1;
                        if ((lnRecord == lnIndex))
                        {
                            //if we are here - then we should scroll to the term in question...
                            rEdit.ScrollRangeToVisible(new Foundation.NSRange(lnStart, 1));
                            break;
                        }
                        lnIndex++;
                    }
                    else
                    {
                        // When no marker is left, the loop ends without scrolling.
                        lnStart = -1;
                    }
                }
                while (lnStart > -1);
            }
            catch
            {
            }
        }

        public void JumpToPage(int page)
        {
            // Saves the change flag, runs CheckChanges, then loads the page from a modified
            // working file when gModFile exists, or else from Loaded_File.
            bool existing_hold = this.txt_change;
            this.CheckChanges();
            string tFile = this.Loaded_File;

            if (this.gModFile != "" && File.Exists(this.gModFile))
            {
                tFile = this.gModFile;
            }

            // Nothing happens when File_Positions is empty.
            if (this.File_Positions.Count > 0)
            {
                // Page numbers from callers start at 1 while CurrentPage starts at 0, so page 1
                // uses Page_Table key "0".
                this.CurrentPage = page - 1;
                if (this.Page_Table[this.CurrentPage.ToString()] != null)
                {
                    // The change flag is cleared during the load so page text does not count as an
                    // edit, then set back to its earlier value.
                    this.txt_change = false;
                    this.LoadPage((string)this.Page_Table[this.CurrentPage.ToString()]);
                    this.txt_change = existing_hold;

                }
                else
                {
                    // With no cached text for this page, the whole file is reloaded, also with the
                    // change flag held off and then restored.
                    this.txt_change = false;
                    this.LoadFile(tFile, false, false, false);
                    this.txt_change = existing_hold;

                }
            }
        
        }
        #endregion 
        #region  File Menu items

        //Cmdnew
        private void MnuFileNew_Activated(object sender, EventArgs e)
        {
            // Opens a separate editor controller, with the global main window passed as sender to
            // ShowWindow.
            var editor = new frmMarcEditorController();
            editor.ShowWindow(clsGlobal.global_main_window_object);
        }

        //cmd back to editor
        private void MnuFileReturn2Main_Activated(object sender, EventArgs e)
        {
            // Brings the main window forward and then closes this editor window.
            clsGlobal.global_main_window_object.ShowWindow(this);
            this.Window.Close();
        }

        #endregion
    }
}

/*
 * Adds the MARC editor window's commands for cleaning and reshaping records, finding repeated
 * tags, OpenRefine export and import, and sending records to or searching an ILS. Most editing
 * commands first call SaveFile to write the editor text to a temp file. A library call or a
 * line-by-line loop then writes a changed copy, and helpers.SetSpecialUndo receives the before and
 * after paths so the change can be undone. When the window records a task (bTask), several
 * handlers store a task string with pTEditor.SetTask and close the window instead of running the
 * command. The ILS commands read their host, credentials and control field through cxmlini and
 * then handle the saved records one at a time.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using meedit60;
using Foundation;
using AppKit;
using Interfaces;
using ICSharpCode.SharpZipLib.Zip;

using local_api;
using alma_api;
using koha_api;
using melinked_data;
using oclc_api;

namespace Mac_MarcEdit
{
    public partial class frmMarcEditorController : NSWindowController , IHost
    {
        #region <IHost Functions>


        /// <summary>
        /// Loads a replacement table from the config file named by sValue and runs meedit60's
        /// CleanSmartCharaters over a saved copy of the editor text. Undo is recorded only when the
        /// library reports a change and returns an output path. In every other case the temp files
        /// it made are deleted. The method always returns true; the flags it is given are not read.
        /// </summary>
        internal bool ProcessCleanSmartCharacters(string sValue, bool IsTask = false, bool bSilent = false)
        {
            helpers objHelpers = new helpers();
            // Keys are the find strings, with "#regex_" in front of them when they come from a
            // regex section. Values are the replacements.
            System.Collections.Hashtable ht = new System.Collections.Hashtable();
            
            //Load the file...	
            System.IO.StreamReader sr;	
            sr = new System.IO.StreamReader(objHelpers.ConfigPath() + sValue, System.Text.Encoding.UTF8, false);
            string sLine = "";
            // Starts as "" so lines before any section header count as basic entries.
            string header_type = "";

            while (sr.Peek() > -1)
            {
                sLine = sr.ReadLine();
                if (sLine.Trim().Length > 0)
                {
                    // A header line switches the section for all lines after it until the next
                    // header. A "#" line that mentions neither word keeps the current section.
                    if (sLine.StartsWith("#") && sLine.ToLower().IndexOf(@"basic") > -1)
                        header_type =  "";
                    else
                        if (sLine.StartsWith("#") && sLine.ToLower().IndexOf(@"regex") > -1)
                            header_type = "#regex_";


                    // Only lines with a tab become entries. With "abc\tdef" the key is "abc" in a
                    // basic section or "#regex_abc" in a regex section, and the value is "def".
                    // Text after a second tab is ignored.
                    if (sLine.IndexOf("\t") > -1)
                    {
                        string[] tlist =sLine.Split("\t".ToCharArray());
                        // When a key repeats, the first definition wins and later ones are
                        // skipped.
                        if (!ht.ContainsKey(header_type + tlist[0]))
                            ht.Add(header_type + tlist[0], tlist[1]);
                    }
                }
            }
            sr.Close();

            System.String sTempPath = "";
            sTempPath = objHelpers.GenerateTempFile();

            // The clean runs on a file, so the current editor contents must be saved before the
            // library call.
            SaveFile(sTempPath, false, false, false);

            meedit60.meedit60 objMarc = new meedit60.meedit60();
            objMarc.FileEncoding = this.pEncoding;
            string sRetVal = "";
            int count = 0;
            bool bFlag = false;

			sRetVal = objMarc.CleanSmartCharaters(sTempPath, ht, ref bFlag, ref count);

            // bFlag and count come back by reference: bFlag says whether anything changed, and
            // count is the number of characters replaced for the message below.
            if (bFlag && sRetVal.Length > 0)
            {
                objHelpers.SetSpecialUndo(this, (int)helpers.mnemonic_master_control.special_value, sRetVal, sTempPath);
            }
            else
            {
                // With no change there is nothing to undo, so the output file, if one was made,
                // and the saved copy are both removed.
                if (sRetVal.Length > 0)
                {
                    System.IO.File.Delete(sRetVal);
                    System.IO.File.Delete(sTempPath);
                }
                else
                    System.IO.File.Delete(sTempPath);
            }

            if (bFlag)
            {
                objHelpers.MessageBox(this, "Defined special characters have been cleaned. Characters Changed: " + count.ToString(), "", false, false);
            }
            else
            {
                objHelpers.MessageBox(this, "No special characters were identified in the file.", "", false, false);
            }
            return true;
        }

        /// <summary>
        /// Opens the OAI harvester with this editor set as its caller.
        /// </summary>
        void MnuToolsHarvestOAI_Activated (object sender, EventArgs e)
        {
            frmOAIHarvesterController cnt = new frmOAIHarvesterController();
            cnt.pCaller = this;
            cnt.Window.Center();
            cnt.ShowWindow(this);
        }

        /// <summary>
        /// In task-recording mode the command is stored as "REMOVEBLANKLINES" at pTaskIndex and the
        /// window closes. Otherwise the blank lines are removed right away.
        /// </summary>
        internal void MnuToolsRemoveBlankLines_Activated(object sender, System.EventArgs e)
        {
            if (!bTask)
                ProcessRemoveBlankLine();
            else
            {
                String sTask = "REMOVEBLANKLINES";
                pTEditor.SetTask(sTask, pTaskIndex);
                this.Close();
            }
        }

        /// <summary>
        /// Opens the Z39.50 client bound to this editor, with IsAlma turned off.
        /// </summary>
        void MnuToolsZ3950Client_Activated (object sender, EventArgs e)
        {
            frmZ3950Controller cnt = new frmZ3950Controller();
			cnt.MarcEditor_Window = this;
			cnt.IsAlma = false;
			cnt.Window.Center();
            cnt.ShowWindow(this);
        }

        /// <summary>
        /// Saves the editor text, calls meedit60's RemoveBlankLines on it, and records undo only
        /// when at least one line was removed and an output path came back. Deletes done during
        /// cleanup ignore their own errors. Any other exception makes the method return false. The
        /// completion message is skipped when the method runs as a task.
        /// </summary>
        internal bool ProcessRemoveBlankLine(bool bIsTask = false)
        {
            try
            {
                helpers objHelpers = new helpers();
                
                System.String sTempPath = "";
				sTempPath = objHelpers.GenerateTempFile();

                SaveFile(sTempPath, false, false, false);

				meedit60.meedit60 objMarc = new meedit60.meedit60();
                objMarc.FileEncoding = this.pEncoding;
                string sRetVal = "";
                int count = 0;

				// sTempPath is passed by reference, so the path used for undo below is whatever
				// the library leaves in it.
				sRetVal = objMarc.RemoveBlankLines(ref sTempPath, ref count);

                if (count > 0 && sRetVal.Length > 0)
                {
                    objHelpers.SetSpecialUndo(this, (int)helpers.mnemonic_master_control.special_value, sTempPath, sRetVal);
                }
                else
                {
                    if (sRetVal.Length > 0)
                    {
                        try
                        {
                            System.IO.File.Delete(sRetVal);
                            System.IO.File.Delete(sTempPath);
                        }
                        catch { }
                    }
                    else
                    {
                        try { System.IO.File.Delete(sTempPath); }
                        catch { }
                    }
                }

                if (!bIsTask)
                    objHelpers.MessageBox(this, "Remove Blank Lines has completed.", "", false, false);
                return true;
            }
            catch { return false; }
        }

		/// <summary>
		/// Opens the list of autosaved files for this editor.
		/// </summary>
		void CmdShowAutoSave_Activated(object sender, EventArgs e)
		{
			frmListAutoSaveController cnt = new frmListAutoSaveController();
			cnt.Editor_Window = this;
			cnt.Window.Center();
			cnt.ShowWindow(this);
		}

        #endregion

        #region <Edit Shortcut - ConvertDecimal>

        /// <summary>
        /// Asks for a spec such as "034:d:e:f:g", meaning a tag and then four subfield codes. A
        /// cancelled or empty answer does nothing. A whitespace-only answer clears the task slot in
        /// task mode. Any other answer runs at once, or is stored as "CONVERTTODECIMAL" plus a tab
        /// plus the spec.
        /// </summary>
        internal void MnuEditEditShortCutsMathToDecimalDegrees_Activated(object sender, System.EventArgs e)
        {
            helpers objHelpers = new helpers();
            string sValue = objHelpers.InputBox(this.Window, "Degrees/Minutes/Seconds to Degree Conversion", "Format: field number:east long:west long:north lat:south lat: e.g. 034:d:e:f:g", "034:d:e:f:g");
            if (!String.IsNullOrEmpty(sValue))
            {
                if (sValue.Trim().Length == 0)
                {
                    if (bTask)
                        pTEditor.SetTask("", pTaskIndex);
                    return;
                }

                if (!bTask)
                    ProcessConvertToDecimalDegrees(sValue);
                else
                {
                    String sTask = "CONVERTTODECIMAL\t" + sValue;
                    pTEditor.SetTask(sTask, pTaskIndex);
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Rewrites every line of the chosen tag so that each subfield whose code is one of the
        /// four given becomes a signed decimal-degree value. The saved copy is read record by
        /// record and written to a second temp file. Undo is set only when at least one line
        /// changed, and it receives the change count with the before and after paths.
        /// </summary>
        private bool ProcessConvertToDecimalDegrees(String sValue, Boolean IsTask = false, Boolean bSilent = false)
        {
            //Process strings...
            helpers objHelpers = new helpers();
            String sTag = "";
            String[] sCodes = new String[4];
            String[] sParts = sValue.Split(":".ToCharArray());
            // At least five colon-separated parts are needed. With "034:d:e:f:g" the tag is "034"
            // and the codes are d, e, f and g. Parts after the fifth are ignored.
            if (sParts.Length > 4)
            {
                sTag = sParts[0];
                sCodes[0] = sParts[1];
                sCodes[1] = sParts[2];
                sCodes[2] = sParts[3];
                sCodes[3] = sParts[4];
            }
            else
            {
                if (!IsTask)
                    objHelpers.MessageBox(this, "Function requires the definition of a field and four coordinates.", "", false, false);
                return false;
            }

            String sFileName = objHelpers.GenerateTempFile();
            String sTempPath = objHelpers.GenerateTempFile();
            
			SaveFile(sFileName, false, false, false);
            System.IO.StreamReader sr = new System.IO.StreamReader(sFileName, pEncoding, false);
            System.IO.StreamWriter saveFile = new System.IO.StreamWriter(sTempPath, false, pEncoding);

            string sData = "";
            int iCount = 0;
            string sTemp = "";
            while (sData != null)
            {
                sData = sr.ReadLine();

                // A blank line or the end of the file ends a record and the buffered lines are
                // written.
                if (sData == null || sData.Length == 0)
                {
                    if (sTemp.Length != 0)
                    {
                        // sTemp already ends with a newline, so WriteLine adds a second one and
                        // records stay separated by a blank line in the output.
                        saveFile.WriteLine(sTemp);
                        sTemp = "";
                    }
                }
                else
                {
                    string[] sFields;

                    // The match is by prefix, so a tag "03" would also match "=034" lines.
                    if (sData.StartsWith("=" + sTag))
                    {
                        try
                        {
                            // Splitting on "$" leaves the tag and indicators in piece 0. Every
                            // later piece starts with its subfield code, which is compared with
                            // the four codes, and the rest of the piece is converted.
                            sFields = sData.Split("$".ToCharArray());
                            for (int x = 0; x < sFields.Length; x++)
                            {
                                if (Array.IndexOf(sCodes, sFields[x].Substring(0, 1)) > -1)
                                    sFields[x] = sFields[x].Substring(0, 1) + Convert2Decimals(sFields[x].Substring(1));
                            }
                            
                            // iCount rises once for each tag line converted without an exception.
                            // An exception, such as an empty piece from "$$" or a coordinate too
                            // short to parse, leaves sData as it was read, so the line is written
                            // unchanged and not counted.
                            iCount += 1;
                            sData = String.Join("$", sFields);
                        }
                        catch { }
                    }
                    sTemp += sData + Environment.NewLine;
                }
            }
            sr.Close();
            saveFile.Close();

            if (iCount > 0)
                objHelpers.SetSpecialUndo(this, iCount, sFileName, sTempPath);

            if (!IsTask)
                objHelpers.MessageBox(this, iCount.ToString() + " records have been processed.", "Conversion Complete", false, false);

            return true;
        }

        /// <summary>
        /// Turns a hemisphere-letter coordinate of the form letter + degrees + MMSS into
        /// "+DDD.FFFF" or "-DDD.FFFF". The first character is always dropped; "w" or "s" in either
        /// case makes the sign negative, and any other letter gives "+".
        /// </summary>
        private string Convert2Decimals(string sCoordinate)
        {
            string sPrefix = "+";
            if (sCoordinate.ToLower().StartsWith("w") || sCoordinate.ToLower().StartsWith("s"))
            {
                sCoordinate = sCoordinate.Substring(1);
                sPrefix = "-";
            }
            else
                sCoordinate = sCoordinate.Substring(1);

            // The last four characters are taken as minutes and seconds, and everything before
            // them as degrees. For example, "W0730036" gives sLast "0036" and sFirst "073", which
            // becomes "-073.0100". Input with fewer than four characters after the letter throws,
            // and the caller catches it.
            string sLast = sCoordinate.Substring(sCoordinate.Length - 4);
            string sFirst = sCoordinate.Substring(0, sCoordinate.Length - sLast.Length);

            decimal pRetVal = 0;
            // Minutes and seconds become one fraction of a degree, (MM * 60 + SS) / 3600, so
            // "3000" gives 0.5 and "0036" gives 0.01.
            pRetVal = (Convert.ToDecimal(sLast.Substring(0, 2)) * 60 + Convert.ToDecimal(sLast.Substring(2))) / 3600;
            // Parsing and printing the degrees drops leading zeros, so "073" becomes "73". PadLeft
            // restores three digits in the result.
            sFirst = Convert.ToDecimal(sFirst).ToString();

            string sSwap = pRetVal.ToString();

            // Digits after "0." are kept and then cut or padded to exactly four; a value of 1 or
            // more, such as 60 minutes, loses its integer part here.
            if (sSwap.Length > 2)
                sSwap = sSwap.Substring(2);
            if (sSwap.Length > 4)
                sSwap = sSwap.Substring(0, 4);
            else
                sSwap = sSwap.PadRight(4, '0');

            // Output is sign + three-digit degrees + "." + four digits of the fraction, e.g.
            // "+045.5000" for 45°30'00"; the first two characters of the fraction string are
            // skipped, which assumes a "0." prefix.
            return sPrefix + sFirst.PadLeft(3, '0') + "." + sSwap;
        }

        #endregion

        #region <Shortcuts - Find Duplicate Tags>

        /// <summary>
        /// Asks for a tag such as "245" or a tag plus subfield such as "245$a" and finds the
        /// records where it occurs more than once. Each match is listed in the jump list by its
        /// title line, or by its leader line when no title line was seen. Only the number of
        /// occurrences is checked, not the field contents. Blank input is refused before any file
        /// work.
        /// </summary>
        private void MnuEditEditShortcutsFindDuplicateTags_Activated(object sender, System.EventArgs e)
        {
            helpers objHelper = new helpers();
            string sTemp = objHelper.InputBox(Window, "Find Duplicate Tags", "Find records that contain duplicate field/field+subfield (evaluation is just of the field/field+subfield value, not the field/field+subfield data): e.g. 245 or 245$a", "");
            if (sTemp.Trim().Length == 0)
            {
                objHelper.MessageBox(this, "Field data cannot be left blank", "User Input Error", false, false);
                return;
            }

            string sField = "";
            string sSubField = "";
            // Only the first character sequence after "$" is used as the subfield code. Pieces
            // after a second "$" are ignored.
            string[] sDatafields = sTemp.Split("$".ToCharArray());
            if (sDatafields.Length > 1)
            {
                sField = sDatafields[0];
                sSubField = sDatafields[1];
            }
            else
            {
                sField = sDatafields[0];
                sSubField = "";
            }

			// sTemp is reused to hold the configured title tag, which defaults to "245$a". Only
			// its first three characters are kept when it names a subfield, and "245" is used when
			// it is too short to cut.
			cxmlini.GetSettings(objHelper.XMLPath(), "settings", "title_tag", "245$a", ref sTemp);

            string sTitleTag = sTemp;
            if (sTitleTag.IndexOf("$") > -1)
            {
                try
                {
                    sTitleTag = sTitleTag.Substring(0, 3);
                }
                catch
                {
                    sTitleTag = "245";
                }
            }

            string sFilePath = objHelper.GenerateTempFile();
            string sTempPath = objHelper.GenerateTempFile();

            SaveFile(sFilePath, true, false);
            StreamReader sr = new StreamReader(sFilePath, pEncoding, false);
            StreamWriter saveFile = new StreamWriter(sTempPath, false, pEncoding);

            string sData = "";
            string sTitleLine = "";
            string sLDR = "";
            int countRecord = 0;
            bool tagFound = false;
            bool found = false;
            bool pushRecordNumber = false;
            ArrayList enums = new ArrayList();
            // The extra test on sData lets one more pass run after the end of the file, because
            // ReadLine's null becomes "" and flushes the last record even when the file has no
            // trailing blank line.
            while (sr.Peek() > -1 || sData.Length > 0)
            {
                sData = sr.ReadLine() ?? "";

                if (sData.Length == 0)
                {
                    // A record is only closed if a leader line started it. Blank lines outside a
                    // record just pass through.
                    if (sLDR.Length > 0)
                    {
                        // tagFound marks the first occurrence and pushRecordNumber the second, so
                        // a record is added once however many repeats it has.
                        if (tagFound && pushRecordNumber)
                        {
                            if (sTitleLine.Length == 0)
                                sTitleLine = sLDR;
							meedit60.meedit60.Find_Enum enumTemp = new meedit60.meedit60.Find_Enum();
                            enumTemp.found_line = sTitleLine;
                            enumTemp.record_number = countRecord;
                            enums.Add(enumTemp);
                            found = true;
                        }
                        pushRecordNumber = false;
                        sLDR = "";
                        tagFound = false;
                        sTitleLine = "";
                    }
                }
                else
                {
                    // Either a "=LDR" line (in any case) or a "=000" line starts a record and
                    // advances the 1-based record number passed to the jump list.
                    if (sData.ToLower().StartsWith("=ldr") || sData.StartsWith("=000"))
                    {
                        sLDR = sData;
                        countRecord++;
                    }

                    if (sData.StartsWith("=" + sTitleTag))
                        sTitleLine = sData;

                    if (sData.StartsWith("=" + sField))
                    {
                        if (sSubField != "")
                        {
                            // With a subfield given, a line counts only when it contains "$" plus
                            // that code. For example, "=245  10$aTitle" matches "245$a", but a 245
                            // line without $a is not counted.
                            if (sData.IndexOf("$" + sSubField) > -1)
                            {
                                if (tagFound)
                                    pushRecordNumber = true;
                                tagFound = true;
                            }
                        }
                        else
                        {
                            if (tagFound)
                                pushRecordNumber = true;
                            tagFound = true;
                        }
                    }
                }
            }
            sr.Close();
            saveFile.Close();

            if (found == true)
            {
                //Launch the dialog...
                frmJumpListController cnt = new frmJumpListController();
                cnt.MarcEditor_Window = this;
                
                cnt.enums = enums;

                cnt.Window.Center();
                cnt.ShowWindow(this);
            }
            else
                objHelper.MessageBox(this, "No items found.", "Search Result", false, false);
        }

        #endregion

        #region <OpenRefine>

        /// <summary>
        /// Exports a saved copy of the editor text to OpenRefine. A path ending in ".tsv" selects
        /// the TSV format and any other path selects JSON. The status label shows progress through
        /// ObjF_UpdateStatus and is put back to its earlier text when the export ends or fails.
        /// </summary>
        private void MnuFileExportOpenRefine_Activated(object sender, System.EventArgs e)
        {
            helpers objHelper = new helpers();
            string sPath = string.Empty;
            string sNewPath = string.Empty;
            helpers objFiles = new helpers();
            string[] extensions = null;

            extensions = new string[3] {"json", "tsv", "."};
            sNewPath = objFiles.SaveDialog(this.Window, "Save File", "", extensions);

            if (sNewPath.Trim().Length == 0)
                return;

            string sEditTempFile = objHelper.GenerateTempFile();
            SaveFile(sEditTempFile, false, false);

            // export_count is shared with ObjF_UpdateStatus and must be reset before each run, or
            // the record numbers would carry on from the last export or import.
            export_count = 0;
            string sCurrentValue = lbStatus.StringValue;
            try
            {
                //Create the object, call the ExportData function...
                FormatHandler.OpenRefine objF = new FormatHandler.OpenRefine();
                objF.UpdateStatus += new FormatHandler.OpenRefine.ProcessedRecord(ObjF_UpdateStatus);
                Exception objA = null;

                lbStatus.StringValue = "Prepping for Export";
                objHelper.DoEvents();

                FormatHandler.OpenRefine.ExportFormats type = FormatHandler.OpenRefine.ExportFormats.JSON;
                if (sNewPath.EndsWith(".tsv"))
                    type = FormatHandler.OpenRefine.ExportFormats.TSV;
                
                objF.ExportData(sEditTempFile, sNewPath, ref objA, type);
                lbStatus.StringValue = sCurrentValue;
                objHelper.MessageBox(this, "Export has completed.", "OpenRefine Export Has Completed", false, false);
            }
            catch
            {
                lbStatus.StringValue = sCurrentValue;
                objHelper.MessageBox(this, "Error has occurred on export", "OpenRefine Export Incomplete", false, false);
            }
        }

        /// <summary>
        /// Handles the OpenRefine UpdateStatus event for both export and import. It counts the
        /// events in export_count and pumps events so the label repaints during the long call.
        /// </summary>
        void ObjF_UpdateStatus(object sender, EventArgs e)
        {
            helpers objHelper = new helpers();

            export_count++;
            lbStatus.StringValue = "Processing Record #: " + export_count.ToString();
            objHelper.DoEvents();
        }

        /// <summary>
        /// Imports a TSV or text file through OpenRefine into a temp file and loads the result into
        /// the editor. Before that, the current editor text is saved so it can serve as the undo
        /// copy. A failure clears the status label and leaves the editor contents as they were.
        /// </summary>
        private void MnuFileImportOpenRefine_Activated(object sender, System.EventArgs e)
        {
            string sPath = string.Empty;
            string sEditTempFile = string.Empty;
            helpers objFiles = new helpers();
            string[] extensions = null;

            extensions = new string[3] { "tsv", "txt", "."};
            sPath = objFiles.OpenDialog(sender, "Open File", "", extensions, true);

            if (sPath.Trim().Length == 0)
                return;

            helpers objHelper = new helpers();
            Exception objResult;

            sEditTempFile = objHelper.GenerateTempFile();
            string sUndoFile = objHelper.GenerateTempFile();
            SaveFile(sUndoFile, false, false, false);

            export_count = 0;
            string sCurrentValue = lbStatus.StringValue;

            try
            {
                //Perform the import
                FormatHandler.OpenRefine objTest = new FormatHandler.OpenRefine();
                objTest.UpdateStatus += new FormatHandler.OpenRefine.ProcessedRecord(ObjF_UpdateStatus);
                objResult = null;

                lbStatus.StringValue = "Prepping for Import";
                objHelper.DoEvents();

                objTest.ImportData(sPath, sEditTempFile, ref objResult);

                objHelper.MessageBox(this, "Records have been Imported.", "OpenRefine Import Has Completed", false, false);

                // The imported file is loaded first, then undo is recorded with a copy of the
                // editor text from before the import and the imported file.
                LoadFile(sEditTempFile, false, false, true);
                objHelper.SetSpecialUndo(this, 1, sUndoFile, sEditTempFile);
            }
            catch
            {
                lbStatus.StringValue = "";
                objHelper.MessageBox(this, "Records were unable to be imported.", "OpenRefine Import Failed", false, false);
            }
        }

        #endregion

        #region <UpDate ILS>

        /// <summary>
        /// Opens the cutter generator set to the Sanborn table for this editor.
        /// </summary>
        private void MnuToolsCuttersSanborn3_Activated(object sender, EventArgs e)
        {
            frmGenerateCuttersController cnt = new frmGenerateCuttersController();
            cnt.MarcEditor_Window = this;
            cnt.myCutter = frmGenerateCuttersController.Cutter_Type.sanborn;
            cnt.Window.Center();
            cnt.ShowWindow(this);
        }


		/// <summary>
		/// Sends the editor's records to the ILS named by the "ils_name" setting: "local", "alma"
		/// or "koha", in any case. Other values do nothing. For Koha with no control field stored,
		/// the user either accepts 999$d or enters a field/subfield, and the choice is saved before
		/// the settings are read again. The local and Alma branches replace the stored control
		/// field with fixed values of their own.
		/// </summary>
		private void MnuILSUpdate_Activated(object sender, EventArgs e)
		{
			string host = "";
			string sControlField = "";
			string sControlSubfield = "";
			helpers objHelper = new helpers();

			cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_name", "", ref host);

			if (host.ToLower() == "koha")
			{
				cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_control_field", "", ref sControlField);
				if (string.IsNullOrEmpty(sControlField))
				{
					if (objHelper.MessageBox(this, "Default Koha bibliographic control number field/subfield set to 999$d.  Do you want to use the default settings?", "MarcEdit ILS Integration", true, true) == false)
					{
						sControlField = objHelper.InputBox(Window, "MarcEdit ILS Integration: Control Field/Subfield", "Enter the control field/subfield combination.", "");
						if (string.IsNullOrEmpty(sControlField))
						{
							objHelper.MessageBox(this, "Control field data must be defined.  Exiting...", "MarcEdit ILS Integration", false, false);
							return;
						}

						string sTemp1 = "";
						string sTemp2 = "";

						// Input such as "035$a" is stored as field "035" and subfield "a". An
						// answer without "$" stores an empty subfield.
						string[] sVariables = sControlField.Split("$".ToCharArray());
						sTemp1 = sVariables[0];
						if (sVariables.Length > 1)
							sTemp2 = sVariables[1];

						cxmlini.SaveSettings(objHelper.XMLPath(), "settings", "ils_control_field", sTemp1);
						cxmlini.SaveSettings(objHelper.XMLPath(), "settings", "ils_control_field_subfield", sTemp2);
					}
					else
					{
						cxmlini.SaveSettings(objHelper.XMLPath(), "settings", "ils_control_field", "999");
						cxmlini.SaveSettings(objHelper.XMLPath(), "settings", "ils_control_field_subfield", "d");
					}
				}
			}

			// Both values are re-read here so that the Koha prompt above and any earlier saved
			// setting end up in the same variables.
			sControlField = "";
			sControlSubfield = "";
			cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_control_field", "", ref sControlField);
			cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_control_field_subfield", "", ref sControlSubfield);

			host = host.ToLower();
			switch (host)
			{
				case "local":
					{
						//update
						lbStatus.StringValue = "Pepping for upload...";
						objHelper.DoEvents();
						// The local store always keys records by 901$a, whatever the settings
						// hold.
						sControlField = "901";
						sControlSubfield = "a";

						local_api.Bib_Actions objAction = new local_api.Bib_Actions();
						System.String sTempPath = "";
						sTempPath = objHelper.GenerateTempFile();

						SaveFile(sTempPath, false, false, false);

						StreamReader sr = new StreamReader(sTempPath, this.pEncoding, false);

						string sData = "";
						string sTemp = "";
						string sRecordId = "";
						int count = 0;
						while (sData != null)
						{
							sData = sr.ReadLine();
							// A record is sent when a blank line or the end of the file follows it.
							if (sData == null || sData.Trim().Length == 0)
							{
								if (sTemp.Trim().Length > 0)
								{
									string sHost = "";
									cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_hostname", "", ref sHost);
									objAction.Database_Host = sHost;
									// The database named by ils_hostname is created from the
									// local_ils.sql script when its file is missing or empty. The
									// check runs before each record is sent.
									if (System.IO.File.Exists(sHost) == false || new System.IO.FileInfo(sHost).Length == 0)
										objAction.CreateDatabase(sHost, System.IO.File.ReadAllText(objHelper.ConfigPath() + "local_ils.sql"));
									objAction.UpdateRecord(sTemp, sRecordId);
									lbStatus.StringValue = "Updating record #: " + count.ToString();
									count++;
									objHelper.DoEvents();
									sTemp = "";
									sRecordId = "";
								}
							}
							else if (sData.StartsWith("=901"))
							{
								// The record id is the second "$"-separated piece of the 901 line
								// from its fourth character on. The 901 line itself is not added
								// to the record text sent to the store.
								sRecordId = sData.Split("$".ToCharArray())[1].Substring(3);
							}
							else
								sTemp += (sData + "\n");
						}
						sr.Close();

						try
						{
							System.IO.File.Delete(sTempPath);
						}
						catch { }
						objHelper.MessageBox(this, "Records have been updated.", "", false, false);
						break;
					}
				// The Alma branch always matches existing records on 001. It converts the saved
				// mnemonic text with ReadMnemonic. A non-positive return or a nonzero iReturn
				// stops the run after deleting both temp files.
				case "alma":
					{
						sControlField = "001";
						sControlSubfield = "";
                        string sBiblionumber = "";
                        
                        //create new file... 
						string sFilePath = objHelper.GenerateTempFile();
						SaveFile(sFilePath, false, false);
						string sTempPath = objHelper.GenerateTempFile();

						//Convert to marcxml
						mengine60.mengine60 objMarc = objHelper.CreateMARCEngine();
						int iReturn = 0;

						if (objMarc.ReadMnemonic(ref sFilePath, ref sTempPath, out iReturn) <= 0 || iReturn != 0)
						{
							objHelper.MessageBox(this, "While processing this data to MARCXML, some of the data reported as invalid.  Validate these records and try again.", "", false, false);
							try
							{
								if (System.IO.File.Exists(sFilePath))
									System.IO.File.Delete(sFilePath);
								if (System.IO.File.Exists(sTempPath))
									System.IO.File.Delete(sTempPath);
							}
							catch
							{ }
							return;
						}

						string username = "";
						string password = "";
						string hostname = "";
                        string ignore_status = "-1";

						cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_hostname", "", ref hostname);
						cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_username", "", ref username);
						cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_password", "", ref password);
                        // Only the stored value "1" turns off SSL certificate errors. The default
                        // "-1" and every other value keep them on.
                        cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_ignore_ssl", "-1", ref ignore_status);

                        bool bIgnore_Errors = false;
						alma_api.Bib_Actions objA = new alma_api.Bib_Actions();
						objA.Host = hostname;

                        if (ignore_status == "1")
                            objA.Ignore_SSL_Errors = true;
                        else
                            objA.Ignore_SSL_Errors = false;

						// A failed authorization ends the command before any record is read, and
						// the temp files from the conversion are left in place.
						if (objA.Authorize(objA.Host, password) == false)
						{
							objHelper.MessageBox(this, "Unable to authorize via provided username/password info.\nError Message: " + objA.Error_Message, "", false, false);
							lbStatus.StringValue = "";
							return;
						}

						string sTemp = objHelper.GenerateTempFile();
                        string sTemp2 = objHelper.GenerateTempFile();
						Stream input = new FileStream(sTempPath, FileMode.Open, FileAccess.Read);
						StreamReader sr = new StreamReader(input, System.Text.Encoding.GetEncoding(1252));
						StringBuilder builderA = new StringBuilder(3500);

						char[] FileOutput = new char[CHUNK_SIZE];
						string sData = "";
						int i = 1;
						int iRead = 0;
						int x = 0;

						frmStatusController objStatus = new frmStatusController();
						objStatus.Window.Center();
						objStatus.ShowWindow(this);
						objStatus.SetStatus("Starting data processing");
						objHelper.DoEvents();
                        string sRecord = "";
						// The converted file is read in CHUNK_SIZE blocks, and the builder keeps
						// the text not yet split. Each 0x1D character ends one record, so a record
						// cut by a block boundary waits until the next block brings its end.
						while (sr.Peek() > -1)
						{
							iRead = sr.Read(FileOutput, 0, CHUNK_SIZE);
							builderA.Append(FileOutput, 0, iRead);
							x = builderA.ToString().IndexOf('\u001D');
							while (x > -1)
							{
								sData = builderA.ToString().Substring(0, x + 1);
                                // Each CR LF becomes two spaces, so the record keeps its length.
                                // The TrimEnd does not pass the trailing 0x1D, so Remove below
                                // drops exactly the characters just handled.
                                sData = sData.Replace("\r\n", "  ");
								sData = sData.TrimEnd(new char[] { '\0', ' ', '\r', '\n' });
								StreamWriter sw = new StreamWriter(sTemp, false, System.Text.Encoding.GetEncoding(1252));
                                sw.Write(sData);
								sw.Close();

								objStatus.SetStatus("Processing Record #: " + i.ToString());
								objHelper.DoEvents();

								// Each record is written alone to sTemp, overwriting the last one,
								// and converted into sTemp2. A record whose conversion sets
								// iReturn is skipped without a message, but it still counts in i.
								objMarc.ReadMARCXML(ref sTemp, ref sTemp2, true, out iReturn);
								if (iReturn == 0)
								{
									StreamReader sr2 = new StreamReader(sTemp2, System.Text.Encoding.UTF8, false);
									sRecord = sr2.ReadToEnd();
									sr2.Close();

                                    // Text containing "ALMA_BIB_NUMBER" goes to the holdings
                                    // update. Other records are created when GetRecordId finds no
                                    // id and updated when it does, and each successful
                                    // Alma_Response is added to the list copied to the clipboard.
                                    if (sRecord.IndexOf("ALMA_BIB_NUMBER") == -1)
                                    {
                                        string sTrackingInfo = objA.GetRecordId(sRecord, sControlField, sControlSubfield);
                                        if (sTrackingInfo.Trim() == "")
                                        {
                                            if (objA.CreateRecord(sRecord) == false)
                                            {
                                                objHelper.MessageBox(this, "Failed Upload: \n" + objA.Error_Message, "", false, false);
                                            }
                                            else
                                            {
                                                sBiblionumber += objA.Alma_Response + "\n";
                                            }
                                        }
                                        else if (objA.UpdateRecord(sRecord, sTrackingInfo, bIgnore_Errors) == false)
                                        {
                                            objHelper.MessageBox(this, "False: \n" + objA.Error_Message, "", false, false);
                                        }
                                        else
                                        {
                                            sBiblionumber += objA.Alma_Response + "\n";
                                        }
                                    }
                                    else
                                    {
                                        if (objA.UpdateHoldingsRecord(sRecord) == false)
                                        {
                                            objHelper.MessageBox(this, "False: \n" + objA.Error_Message, "", false, false);
                                            // A failed holdings update ends the whole command at
                                            // this point. The remaining records are not sent and
                                            // the status window stays open.
                                            return;
                                        }
                                        else
                                        {
                                            sBiblionumber += objA.Alma_Response + "\n";
                                        }
                                    }
								}
								builderA.Remove(0, sData.Length);
								x = builderA.ToString().IndexOf('\u001D');
                                i++;
							}
						}
						sr.Close();
						input.Close();
						objStatus.Close();
                        objHelper.DeleteFile(sTempPath, true);
                        objHelper.DeleteFile(sTemp2, true);
                        objHelper.DeleteFile(sFilePath, true);
                        objHelper.DeleteFile(sTemp, true);

						// i starts at 1 and rises for every terminator found, so i - 1 is the
						// number of records read, converted or not.
						objHelper.MessageBox(this, "Records Processed: " + (i - 1).ToString(), "", false, false);
                        try
                        {
                            objHelper.SetClipboardText(sBiblionumber);
                        }
                        catch { }
						break;
					}
				// The Koha branch uses the control field and subfield read from the settings above
				// to find existing records. It follows the same conversion and chunked record loop
				// as Alma, with progress shown in the status label instead of a separate window.
				case "koha":
					{
						string sFilePath = objHelper.GenerateTempFile();
						SaveFile(sFilePath, false, false);
						string sTempPath = objHelper.GenerateTempFile();

						//Convert to marcxml
						mengine60.mengine60 objMarc = objHelper.CreateMARCEngine();
						int iReturn = 0;

						if (objMarc.ReadMnemonic(ref sFilePath, ref sTempPath, out iReturn) <= 0 || iReturn != 0)
						{
							objHelper.MessageBox(this, "An error occurred while preprocessing this data to MARCXML.  Validate these records and try again.", "File Processing Error", false, false);
							try
							{
								if (System.IO.File.Exists(sFilePath))
									System.IO.File.Delete(sFilePath);
							}
							catch
							{ }
							try
							{
								if (System.IO.File.Exists(sTempPath))
									System.IO.File.Delete(sTempPath);
							}
							catch
							{ }
							return;
						}
						//Load
						//Send
						string username = "";
						string password = "";
						string hostname = "";
                        string ignore_status = "-1";

						cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_hostname", "", ref hostname);
						cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_username", "", ref username);
						cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_password", "", ref password);
                        cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_ignore_ssl", "-1", ref ignore_status);

						// The yes/no answer is passed to each UpdateRecord call and decides
						// whether item data in a record is updated.
						bool bUpdateItemData = objHelper.MessageBox(this, "Should any item data be updated if present within the records?", "MarcEdit ILS Integration: Update Items?", true, true);

						koha_api.Bib_Actions objA = new koha_api.Bib_Actions();
						objA.Host = hostname;
                        if (ignore_status == "1")
                            objA.Ignore_SSL_Errors = true;
                        else
                            objA.Ignore_SSL_Errors = false;

						if (objA.Authorize(username, password) == false)
						{
							objHelper.MessageBox(this, "Unable to authorize the username/password pair.\nError Message: " + objA.Error_Message, "MarcEdit ILS Integration Error", false, false);
							return;
						}

						string sTemp = objHelper.GenerateTempFile();
						string sTemp2 = objHelper.GenerateTempFile();
						StreamReader sr = new StreamReader(sTempPath, System.Text.Encoding.GetEncoding(1252));
						StringBuilder builderA = new StringBuilder(4000);

						char[] FileOutput = new char[CHUNK_SIZE];
						string sData = "";
						int i = 1;
						int iRead = 0;
						int x = 0;

						lbStatus.StringValue = "Starting data processing";
						objHelper.DoEvents();
						while (sr.Peek() > -1)
						{
							iRead = sr.Read(FileOutput, 0, CHUNK_SIZE);
							builderA.Append(FileOutput, 0, iRead);
							x = builderA.ToString().IndexOf('\u001D');
							while (x > -1)
							{
								sData = builderA.ToString().Substring(0, x + 1);
								sData = sData.Replace("\r\n", "  ");
								sData = sData.TrimEnd(new char[] { '\0', ' ', '\r', '\n' });
								StreamWriter sw = new StreamWriter(sTemp, false, System.Text.Encoding.GetEncoding(1252));
								sw.Write(sData);
								sw.Close();

								lbStatus.StringValue = "Processing Record #: " + i.ToString();
								objHelper.DoEvents();

								objMarc.ReadMARCXML(ref sTemp, ref sTemp2, true, out iReturn);
								if (iReturn == 0)
								{
									StreamReader sr2 = new StreamReader(sTemp2, System.Text.Encoding.UTF8);
									string sRecord = sr2.ReadToEnd();
									sr2.Close();

									string sTrackingInfo = objA.GetRecordId(sRecord, sControlField, sControlSubfield);
									// A refused create or update is shown with Koha's answer;
									// the processed total counts the records read.
									if (sTrackingInfo.Trim() == "")
									{
										if (objA.CreateRecord(sRecord) == false)
											objHelper.MessageBox(this, "Failed Upload: \n" + objA.Error_Message, "MarcEdit ILS Integration Error", false, false);
									}
									else
									{
										if (objA.UpdateRecord(sRecord, sTrackingInfo, bUpdateItemData) == false)
											objHelper.MessageBox(this, "Failed Upload: \n" + objA.Error_Message, "MarcEdit ILS Integration Error", false, false);
									}
								}
								builderA.Remove(0, sData.Length);
								x = builderA.ToString().IndexOf('\u001D');
								i += 1;
							}
						}
						sr.Close();
						try
						{
							if (System.IO.File.Exists(sTempPath))
								System.IO.File.Delete(sTempPath);
						}
						catch
						{ }
						try
						{
							if (System.IO.File.Exists(sTemp2))
								System.IO.File.Delete(sTemp2);
						}
						catch
						{ }

						try
						{
							if (System.IO.File.Exists(sFilePath))
								System.IO.File.Delete(sFilePath);
						}
						catch
						{ }

						try
						{
							if (System.IO.File.Exists(sTemp))
								System.IO.File.Delete(sTemp);
						}
						catch
						{ }
						lbStatus.StringValue = "Records Processed: " + (i - 1).ToString();
						objHelper.MessageBox(this, "Records Processed: " + (i - 1).ToString(), "MarcEdit ILS Integration: Process Complete", false, false);
						break;
					}

			}
		}

		/// <summary>
		/// Opens the search for the configured ILS. Local uses the generic search window with the
		/// stored host name. Koha and Alma open the Z39.50 client in ILS mode with the stored
		/// profile, where the default "e" means no profile was set.
		/// </summary>
		private void MnuILSSearch_Activated (object sender, EventArgs e)
		{
			helpers objHelper = new helpers();
			string sID = "";
			string host = "";

			cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_name", "", ref host);
			switch (host.ToLower())
			{
				case "local":
					{
						frmSearchILSGenericController cnt = new frmSearchILSGenericController();
						cnt.SearchObject = null;
						string sHostName = "";
						cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_hostname", "", ref sHostName);
						cnt.HostName = sHostName;
						cnt.TypeOfObject = "local";
						cnt.pCaller = this;
						cnt.Window.Center();
						cnt.ShowWindow(this);
						break;
					}
				case "koha":
					cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_z3950_id", "e", ref sID);
					if (sID == "e")
					{
						objHelper.MessageBox(this, "Koha database not set", "ILS Integration Error", false, false);
						return;
					}

					frmZ3950Controller cnt2 = new frmZ3950Controller();
					cnt2.isILS = true;
					cnt2.MarcEditor_Window = this;
					cnt2.Window.Center();
					cnt2.ShowWindow(this);
					// LoadDefault runs after ShowWindow, so the profile is applied once the window
					// is on screen.
					cnt2.LoadDefault(null, sID);
					break;
				case "alma":
					cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_z3950_id", "e", ref sID);
					if (sID == "e")
					{
						objHelper.MessageBox(this, "Alma database not set", "ILS Integration Error", false, false);
						return;
					}

					frmZ3950Controller cnt3 = new frmZ3950Controller();
					cnt3.ils_profile = sID;
					cnt3.isILS = true;
					cnt3.IsAlma = true;
					cnt3.MarcEditor_Window = this;
					cnt3.Window.Center();
					cnt3.ShowWindow(this);
					cnt3.LoadDefault(null, sID);
					break;
			}
		}
        
        #endregion

		/// <summary>
		/// Opens the fixed-field editor for an 006 or 008 field. type picks the material layout,
		/// and unknown names fall back to Book. With bEdit false the user types a field number and
		/// the form starts empty. With bEdit true the field is read from the line at the editor
		/// cursor together with the leader. Exceptions are shown in a message box.
		/// </summary>
		private void EditControlField(string type, bool bEdit = false)
		{
			helpers objHelpers = new helpers();
			frmFixedElementsController.ActionItems myType = frmFixedElementsController.ActionItems.Book;
			switch (type.ToLower())
			{
				case "book":
					myType = frmFixedElementsController.ActionItems.Book;
					break;
				case "sr":
					myType = frmFixedElementsController.ActionItems.Sound;
					break;
				case "vm":
					myType = frmFixedElementsController.ActionItems.Visual;
					break;
				case "score":
					myType = frmFixedElementsController.ActionItems.Score;
					break;
				case "cr":
					myType = frmFixedElementsController.ActionItems.Serial;
					break;
				case "er":
					myType = frmFixedElementsController.ActionItems.ER;
					break;
				case "cartor":
					myType = frmFixedElementsController.ActionItems.Map;
					break;
				case "mm":
					myType = frmFixedElementsController.ActionItems.Mixed;
					break;
				case "edit":
					myType = frmFixedElementsController.ActionItems.Edit;
					break;
				default:
					myType = frmFixedElementsController.ActionItems.Book;
					break;
			}


			try
			{
				if (bEdit == false)
				{
					frmFixedElementsController cnt = new frmFixedElementsController();
					cnt.MarcEditor_Window = this;
					string sTemp = objHelpers.InputBox(Window, "Input 006 or 008", "Enter the field number you wish to insert (i.e. 008)", "");
					// Only a numeric check is made, so any number passes even though the prompt
					// asks for 006 or 008.
					if (objHelpers.IsNumeric(sTemp, ""))
						cnt.gfield = sTemp;
					else
					{
						objHelpers.MessageBox(this, "The insert field must be an 006 or 008 field.  Entered field label is invalid.", "User input error", false, false);
						return;
					}
					cnt.Window.Center();
					cnt.ShowWindow(this);
					cnt.LoadData("", myType, "");
				}
				else
				{
					frmFixedElementsController cnt = new frmFixedElementsController();
					cnt.MarcEditor_Window = this;
					string sLine = "", sLDR = "";
					GetTextFromEditor(ref sLine, ref sLDR, rEdit);
					string sField = "";
					if (string.IsNullOrEmpty(sLine) == false)
						sField = sLine.Substring(1, 3);

					if (objHelpers.IsNumeric(sField, ""))
					{
						cnt.gfield = sField;
						cnt.Window.Center();
						cnt.ShowWindow(this);
						cnt.LoadData(sLine, frmFixedElementsController.ActionItems.Edit, sLDR);
					}
					else
						objHelpers.MessageBox(this, "Field doesn't appear to be an 006/008 field.", "Fixed Field Edit Error", false, false);
				}
			}
			catch (Exception ex){
				objHelpers.MessageBox(this, ex.Message, "Error", false, false);
			}
		}

    }  
}

/*
 * Drives the MARC editor through scripted command text given to ProgramRunner.Run. Each script is
 * a series of lines such as click, set, select and print followed by a control name, ending in
 * quit. Each test checks the printed transcript, the files the program wrote and the config it
 * keeps. Records and FiveRecords are the shared inputs. Setting changes one config key before the
 * run that needs it, and a later Run on the same runner sees what earlier runs left behind, such
 * as the recent-files list.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace MacMarcEdit.Tests
{
    /// <summary>
    /// The MARC editor window: files, pages, autosave, clipboard conversions, the small windows it
    /// opens (006/008, cutters, control numbers, field count), the ISBN/ISSN reports and logs.
    /// </summary>
    public class EditorTests
    {
        /// <summary>
        /// Two mnemonic records. Record 1 has an 008, a 020 whose first subfield is $q, a 022 with
        /// $a and $y, and a MARC-8 mnemonic {acute} in its 245. Record 2 has no 008, and its 022
        /// holds an ISBN-shaped value. The verbatim pieces keep backslashes literal, which is why
        /// "\n" is appended outside them. The trailing empty line ends each record.
        /// </summary>
        const string Records =
            "=LDR  00000nam  2200000 a 4500\n" +
            "=001  rec1\n" +
            @"=008  200101s2020\\\\xxu\\\\\\\\\\\\000\0\eng\d" + "\n" +
            @"=020  \\$q(pbk.)$a0306406152" + "\n" +
            @"=022  0\$a0378-5955$y0378-5956" + "\n" +
            "=245  10$aCaf{acute}e /$cby someone.\n" +
            "\n" +
            "=LDR  00000nam  2200000 a 4500\n" +
            "=001  rec2\n" +
            @"=020  \\$a0306406153" + "\n" +
            @"=022  0\$a0306406152" + "\n" +
            "=245  10$aSecond title.\n" +
            "\n";

        // Five short records, for paging.
        static string FiveRecords()
        {
            // Builds records r1 to r5, each an LDR, a 001 "rN" and a 245 "Title N.", each followed
            // by an empty line. With two records per page they fall on three pages: {r1,r2},
            // {r3,r4}, {r5}.
            StringBuilder sb = new StringBuilder();
            for (int i = 1; i <= 5; i++)
            {
                sb.Append("=LDR  00000nam  2200000 a 4500\n=001  r" + i + "\n=245  10$aTitle " + i + ".\n\n");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes one key into the program's config file. If the config does not exist yet, a run
        /// that only quits is made first to create it. An existing element has its text replaced;
        /// otherwise the element is inserted just before &lt;recordsperpage&gt;, so that tag must
        /// be in the file. For example, Setting(run, "autosave", "1") on a config without autosave
        /// writes &lt;autosave&gt;1&lt;/autosave&gt;&lt;recordsperpage&gt;.
        /// </summary>
        static void Setting(ProgramRunner run, string sKey, string sValue)
        {
            if (!File.Exists(run.Config))
            {
                run.Run("quit\n");
            }
            string sText = File.ReadAllText(run.Config);
            if (sText.Contains("<" + sKey + ">"))
            {
                // The pattern stops at the first '<' after the opening tag, which is the closing
                // tag, and writes that '<' back. The old value is dropped, and the new value must
                // not contain '<'.
                sText = System.Text.RegularExpressions.Regex.Replace(sText, "<" + sKey + ">[^<]*<", "<" + sKey + ">" + sValue + "<");
            }
            else
            {
                sText = sText.Replace("<recordsperpage>", "<" + sKey + ">" + sValue + "</" + sKey + "><recordsperpage>");
            }
            File.WriteAllText(run.Config, sText);
        }

        [Fact]
        public void FileMenuOpensSavesCompilesAndCloses()
        {
            using (var run = new ProgramRunner())
            {
                string sMrk = run.TempFile("a.mrk", Records);
                // h is the runner's home folder. The script opens a.mrk, uses Save As with four
                // extensions to pick mnemonic, binary, MARCXML and .mrk8 output, compiles three
                // ways, and reopens the binary and XML copies to print them. In set lines, the C#
                // "\\n" reaches the script as backslash-n and becomes a line break in the value,
                // while "\n" ends a command. The empty line after the second Close and after Exit
                // answers the Save As panel with no name.
                string h = run.Home + "/";
                string output = run.Run(
                    "click MarcEditorButton\nclick mnuFileOpen\n" + sMrk + "\nclick mnuFileSaveAs\n" + h + "x.mrk\n" +
                    "click mnuFileSaveAs\n" + h + "b.mrc\nclick mnuFileSaveAs\n" + h + "b.xml\nclick mnuFileSaveAs\n" + h + "c.mrk8\n" +
                    "click mnuFileCompile\n" + h + "asis.mrc\nclick mnuFileCompileToMARC8\n" + h + "m8.mrc\nclick mnuFileCompileToUTF8\n" + h + "u8.mrc\n" +
                    "click mnuFileOpen\n" + h + "b.mrc\nprint rEdit\n" +
                    "click mnuFileOpen\n" + h + "b.xml\nprint rEdit\n" +
                    "click mnuFileOpen\n" + h + "c.mrk8\nset rEdit =LDR  00000nam  2200000 a 4500\\n=245  10$aSaved.\\n\nclick mnuFileSave\n" +
                    "set rEdit =LDR  00000nam  2200000 a 4500\\n=245  10$aClosed.\\n\nclick mnuFileClose\nprint rEdit\n" +
                    "click mnuFileNew\nset rEdit =LDR  00000nam  2200000 a 4500\\n=245  10$aKept.\\n\nclick mnuFileClose\n\nprint rEdit\nclick mnuFileExit\n\nprint rEdit\n" +
                    "click mnuFileReturn2Main\nquit\n");
                // Binary and MARCXML open as mnemonic text (lines the engine wrote end in CR LF).
                output = output.Replace("\r\n", "\n");
                // The reopened .mrc shows a computed leader, length 00206 and base address 00085,
                // with blanks printed as backslashes. The 245 keeps {acute} because no character
                // conversion was asked for.
                Assert.Contains("=LDR  00206nam\\\\2200085\\a\\4500\n=001  rec1\n", output);
                Assert.Contains("=245  10$aCaf{acute}e /$cby someone.\n", output);
                // The reopened MARCXML shows leader/09 "a", a length one higher (00207) and the
                // accent decoded to é.
                Assert.Contains("=LDR  00207nam\\a2200085\\a\\4500\n=001  rec1\n", output);
                Assert.Contains("=245  10$aCafé /$cby someone.\n", output);
                // Saving as .mrk writes the opened text back unchanged.
                Assert.Equal(Records, File.ReadAllText(h + "x.mrk"));
                Assert.Contains("<subfield code=\"a\">0306406153</subfield>", File.ReadAllText(h + "b.xml"));
                // As is and MARC-8 keep the ANSEL acute (0xE2) before the e; UTF-8 gives leader/09 "a".
                Assert.Contains("Caf\u00e2e", File.ReadAllText(h + "m8.mrc", Encoding.GetEncoding(28591)));
                // For this input, the as-is and MARC-8 compiles produce the same bytes.
                Assert.Equal(File.ReadAllBytes(h + "asis.mrc"), File.ReadAllBytes(h + "m8.mrc"));
                // Index 9 of the file is leader/09.
                Assert.Equal('a', File.ReadAllText(h + "u8.mrc")[9]);
                Assert.Contains("Cafe\u0301", File.ReadAllText(h + "u8.mrc"));
                // Save wrote the open file; Close asked first and saved (the alert's first button).
                Assert.Contains("alert: There is unsaved content in the MarcEditor. [Save|Cancel|Close]", output);
                // c.mrk8 holds the "Closed." text rather than "Saved." because Save on Close ran
                // after the earlier Save and overwrote it.
                Assert.Equal("=LDR  00000nam  2200000 a 4500\n=245  10$aClosed.\n", File.ReadAllText(h + "c.mrk8"));
                // In a new editor, Close > Save with the Save As panel cancelled keeps the text; closing the window so keeps it open.
                Assert.Contains("window: frmMarcEditor\nalert: There is unsaved content in the MarcEditor. [Save|Cancel|Close]\npanel: Save File\n" +
                    "=LDR  00000nam  2200000 a 4500\n=245  10$aKept.\n\nalert: There is unsaved content in the MarcEditor. [Save|Cancel|Close]\npanel: Save File\n" +
                    "=LDR  00000nam  2200000 a 4500\n=245  10$aKept.\n\nwindow: MainWindow\nclosed: frmMarcEditor", output);

                // The next start lists the files opened, newest first.
                output = run.Run("click MarcEditorButton\nprint OpenRecentItem1\nclick OpenRecentItem2\nprint rEdit\nquit\n");
                Assert.Contains("c.mrk8\n", output);
                // This transcript is not normalised, so the reopened XML line still ends in CR LF.
                Assert.Contains("=245  10$aCafé /$cby someone.\r\n", output);

                // A previewed .mrc whose record is too long to compile: Save reports the engine's error and leaves the file as it was.
                byte[] bMrc = File.ReadAllBytes(h + "b.mrc");
                // 100000 x's make one field longer than a MARC record can be, since the record
                // length must fit in five digits.
                output = run.Run("click MarcEditorButton\nclick mnuFileOpen\n" + h + "b.mrc\nset rEdit =LDR  00000nam  2200000 a 4500\\n=500  \\\\$a" +
                    new string('x', 100000) + "\\n\nclick mnuFileSave\nquit\n");
                Assert.Contains("alert: Error Number: -7", output);
                Assert.Equal(bMrc, File.ReadAllBytes(h + "b.mrc"));

                // Save drops only the marks the load added; the direction marks the file held are kept.
                string sRtl = "=LDR  00000nam  2200000 a 4500\n=245  10$a\u05e9\u05dc\u05d5\u05dd\u200F$b\u05d0\u200E$c\u200Eb.\n";
                // The file passed as Run's second argument is the one the editor has open, so the
                // script only saves.
                run.Run("click mnuFileSave\nquit\n", run.TempFile("r.mrk", sRtl));
                Assert.Equal(sRtl, File.ReadAllText(h + "r.mrk"));
            }
        }

        [Fact]
        public void PagesNavigateAndJump()
        {
            using (var run = new ProgramRunner())
            {
                // Two records per page gives three pages for five records.
                Setting(run, "recordsperpage", "2");
                string sFile = run.TempFile("p.mrk", FiveRecords());
                string output = run.Run(
                    "print txtLastPage\nclick cmdNext\nprint rEdit\nclick cmdLast\nprint rEdit\nclick cmdPrevious\nprint txtFirstPage\n" +
                    "click cmdFirst\nprint rEdit\nclick mnuEditJump2Page\nset txtInput 3\nclick cmdOK\nprint txtFirstPage\n" +
                    "click mnuEditJump2Record\nset txtInput 4\nclick cmdOK\nprint txtFirstPage\nquit\n", sFile);
                // txtLastPage prints 3.
                Assert.Contains("\n3\n", output);
                // Next shows page 2, r3 then r4.
                Assert.Contains("=001  r3\n=245  10$aTitle 3.\n\n=LDR  00000nam  2200000 a 4500\n=001  r4\n", output);
                // Last shows r5 alone. Previous then moves to page 2, which txtFirstPage reports.
                Assert.Contains("=001  r5\n=245  10$aTitle 5.\n\n\n2\n", output);
                Assert.Contains("=001  r2\n=245  10$aTitle 2.\n\n\nwindow: Enter Page Number\nclosed: Enter Page Number\n3\n", output);
                // Record 4 is on page 2 (records 3 and 4), so jumping to record 4 shows page 2.
                Assert.EndsWith("closed: Jump to Record Number...\n2\n", output);
            }
        }

        [Fact]
        public void AnEditOnOnePageIsSavedWithEveryPage()
        {
            using (var run = new ProgramRunner())
            {
                Setting(run, "recordsperpage", "2");
                string sFile = run.TempFile("p.mrk", FiveRecords());
                // The new text for page 2 changes only r3's title. Moving on to page 3 before
                // saving means the page 2 edit must be kept when that page is left.
                run.Run("click cmdNext\nset rEdit =LDR  00000nam  2200000 a 4500\\n=001  r3\\n=245  10$aEdited.\\n\\n=LDR  00000nam  2200000 a 4500\\n=001  r4\\n=245  10$aTitle 4.\\n\\n\n" +
                    "click cmdNext\nclick mnuFileSave\nquit\n", sFile);
                // All five records are written, with only that one title changed.
                Assert.Equal(FiveRecords().Replace("Title 3.", "Edited."), File.ReadAllText(sFile));
            }
        }

        [Fact]
        public void AutosaveBackupIsListedRestoredAndRemoved()
        {
            using (var run = new ProgramRunner())
            {
                Setting(run, "autosave", "1");
                // A backup left by an editor that did not close (what the 5-minute timer writes).
                Directory.CreateDirectory(run.UserData + "configs/autosave");
                // The backup's name is a new GUID, and its full path is what the list is expected
                // to print.
                string sBackup = run.UserData + "configs/autosave/" + Guid.NewGuid().ToString();
                File.WriteAllText(sBackup, "=LDR  00000nam  2200000 a 4500\n=245  10$aUnsaved work.\n");
                // Row 0 of the list is the backup written above. cmdLoad loads it into the editor.
                string output = run.Run("click MarcEditorButton\nclick cmdShowAutoSave\nprint tableFileList\nselect tableFileList 0\nclick cmdLoad\nprint rEdit\nquit\n");
                Assert.Contains("window: frmListAutoSave\n" + sBackup + "\n", output);
                Assert.Contains("=245  10$aUnsaved work.\n", output);
                // Loading a backup deletes its file.
                Assert.False(File.Exists(sBackup));
            }
        }

        [Fact]
        public void TemporaryCopiesLeaveTheDocumentTheUsersFile()
        {
            using (var run = new ProgramRunner())
            {
                Setting(run, "logging_editor", "true");
                string sFile = run.TempFile("a.mrk", Records);
                // The log manager works on a snapshot of the editor; Save still writes the file opened.
                string output = run.Run("click mnuReportsAdvancedLogManagement\nclick cmdClose\n" +
                    "set rEdit =LDR  00000nam  2200000 a 4500\\n=245  10$aAfter.\\n\nclick mnuFileSave\nprint lbStatus\nquit\n", sFile);
                // The status line names a.mrk, the file the user opened, and the file on disk
                // holds the new text.
                Assert.Contains("a.mrk saved in", output);
                Assert.Equal("=LDR  00000nam  2200000 a 4500\n=245  10$aAfter.\n", File.ReadAllText(sFile));
            }
        }

        [Fact]
        public void ModsFileOpensAsMnemonic()
        {
            using (var run = new ProgramRunner())
            {
                // A small XSLT that maps each MODS title to a MARCXML 245 with indicators 0 and 0.
                // The config registers it under xslt/translations/mods/tomarc.
                string sXsl = run.TempFile("mods2marc.xsl",
                    "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" xmlns:m=\"http://www.loc.gov/mods/v3\" xmlns=\"http://www.loc.gov/MARC21/slim\">" +
                    "<xsl:template match=\"/\"><collection><xsl:for-each select=\"//m:mods\"><record><leader>00000nam a2200000 a 4500</leader>" +
                    "<datafield tag=\"245\" ind1=\"0\" ind2=\"0\"><subfield code=\"a\"><xsl:value-of select=\"m:titleInfo/m:title\"/></subfield></datafield>" +
                    "</record></xsl:for-each></collection></xsl:template></xsl:stylesheet>");
                string sMods = run.TempFile("m.xml", "<?xml version=\"1.0\"?><modsCollection xmlns=\"http://www.loc.gov/mods/v3\"><mods><titleInfo><title>Mods title</title></titleInfo></mods></modsCollection>");
                string sNotes = run.TempFile("n.xml", "<notes><n>one</n></notes>");
                // This first run creates the config so EditConfig has a file to change.
                run.Run("quit\n");
                run.EditConfig("<xslt>", "<xslt><translations><mods><tomarc>" + sXsl + "</tomarc></mods></translations>");
                string output = run.Run("click MarcEditorButton\nclick mnuFileOpen\n" + sMods + "\nprint rEdit\nclick mnuFilePackage4Debugging\n" +
                    "click mnuFileOpen\n" + sNotes + "\nset rEdit <notes><n>two</n></notes>\nclick mnuFileSave\nquit\n");
                // The 00 indicators come from the stylesheet's ind1 and ind2.
                Assert.Contains("=245  00$aMods title", output);
                // Of the conversion's temporary files only the loaded mnemonic copy is left (the debugging package holds them all).
                using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(run.Home + "/Desktop/debugging.zip"))
                {
                    Assert.Equal(1, zip.Count);
                }
                // Other XML opens as its text, and Save writes the edited text back.
                Assert.Equal("<notes><n>two</n></notes>", File.ReadAllText(sNotes));
            }
        }

        [Fact]
        public void ClipboardConvertsToMarc8AndBackToUtf8()
        {
            using (var run = new ProgramRunner())
            {
                string output = run.Run("click MarcEditorButton\nset GeneralPasteboard =245  10$aCafé Ørsted$c© 2020\n" +
                    "click mnuEditConvertClipboard2Marc8\nprint GeneralPasteboard\nclick mnuEditConvertClipboard2UTF8\nprint GeneralPasteboard\nquit\n");
                // é becomes {acute}e (the mark before the letter), Ø becomes {Ostrok} and ©
                // becomes {copy}. Converting back restores the original line exactly.
                Assert.Contains("=245  10$aCaf{acute}e {Ostrok}rsted$c{copy} 2020\n=245  10$aCafé Ørsted$c© 2020\n", output);
            }
        }

        [Fact]
        public void FixedFieldIsInsertedIntoTheRecordAndEditedInPlace()
        {
            using (var run = new ProgramRunner())
            {
                string sFile = run.TempFile("a.mrk", Records);
                // Selecting at a text offset sets the caret. iSecond lands on record 2's 001 line,
                // and i008 + 3 lands inside record 1's 008 line, which tells each dialog which
                // record and field to use.
                int iSecond = Records.IndexOf("=001  rec2");
                int i008 = Records.IndexOf("=008");
                // Three steps: insert a Score 006 into record 2, edit record 1's 008, then ask for
                // a Book 006 with the tag "abc", which is refused.
                string output = run.Run(
                    "select rEdit " + iSecond + "\nclick mnuEdit006Score\nset txtInput 006\nclick cmdOK\nprint lbField\nprint txtFixedData\nclick cmdSave\n" +
                    "select rEdit " + (i008 + 3) + "\nclick mnuEdit006Edit\nprint lbField\nprint txtFixedData\nset txtFixedData 991231s1999    xxu\nclick cmdSave\n" +
                    "click mnuEdit006Book\nset txtInput abc\nclick cmdOK\nprint rEdit\nquit\n", sFile);
                // A new Score 006 is "c" followed by 17 blanks, 18 characters in all.
                Assert.Contains("006 (Score)\nc" + new string('\\', 17) + "\n", output);
                Assert.Contains("008 (Book)\n200101s2020\\\\\\\\xxu", output);
                // The edited 008 replaces its line (padded to 40); the 006 goes before the first higher tag.
                Assert.Contains("=001  rec1\n=008  991231s1999\\\\\\\\xxu" + new string('\\', 22) + "\n=020", output);
                // In record 2 the 006 lands after 001 and before 020, the first higher tag.
                Assert.Contains("=001  rec2\n=006  c" + new string('\\', 17) + "\n=020", output);
                Assert.Contains("alert: The insert field must be an 006 or 008 field.  Entered field label is invalid.", output);
                // An 008 line shorter than the leader line still gets the whole leader (type from leader/06-07).
                output = run.Run("select rEdit 35\nclick mnuEdit006Edit\nprint lbField\nquit\n", run.TempFile("s.mrk", "=LDR  00000nam  2200000 a 4500\n=008  200101\n"));
                Assert.Contains("\n008 (Book)\n", output);
            }
        }

        [Fact]
        public void CuttersForLcAndSanborn()
        {
            using (var run = new ProgramRunner())
            {
                string output = run.Run("click MarcEditorButton\nclick mnuToolsGenerateCutters\nset txtEntry The Mason family\nclick cmdGenerate\nprint txtCutter\nclick cmdClose\n" +
                    "click mnuToolsCuttersSanborn3\nset txtEntry Smith, John\nclick cmdGenerate\nprint txtCutter\nset txtEntry Adams\nclick cmdGenerate\nprint txtCutter\nquit\n");
                // The LC cutter for "The Mason family" is built from "Mason", not from "The".
                Assert.Contains("window: Generate Cutters: LC\n.M37\n", output);
                // One Sanborn window generates twice, and each entry gets its own cutter.
                Assert.Contains("window: Generate Cutters: Sanborn\nS532\nA214\n", output);
            }
        }

        [Fact]
        public void ControlNumbersAreAddedOrReplaced()
        {
            using (var run = new ProgramRunner())
            {
                // Removing record 2's 001 means one record has its 001 replaced and the other gets
                // a new one.
                string sFile = run.TempFile("a.mrk", Records.Replace("=001  rec2\n", ""));
                // The start number 0098 keeps its leading zeros, so record 1 gets ocm0098 and
                // record 2 ocm0099. The second pass, with "x1", must be refused.
                string output = run.Run("click mnuToolsGenerateControlNumbers\nset txtPrefix ocm\nset txtStartNumber 0098\nclick cmdGenerate\nprint rEdit\n" +
                    "click mnuToolsGenerateControlNumbers\nset txtStartNumber x1\nclick cmdGenerate\nquit\n", sFile);
                Assert.Contains("alert: 2 control numbers generated.", output);
                Assert.Contains("=LDR  00000nam  2200000 a 4500\n=001  ocm0098\n=008", output);
                // Record 2's new 001 goes after the leader and before its 020.
                Assert.Contains("=LDR  00000nam  2200000 a 4500\n=001  ocm0099\n=020", output);
                Assert.Contains("alert: The start number must be a number.", output);
            }
        }

        [Fact]
        public void FieldCountReport()
        {
            using (var run = new ProgramRunner())
            {
                string sFile = run.TempFile("a.mrk", Records);
                string output = run.Run("click mnuReportsFieldCount\nprint txtFieldCount\nquit\n", sFile);
                Assert.Contains("window: frmFieldCount\n", output);
                // The 008 is only in record 1. The 020 is once in each record, giving 2
                // occurrences in 2 records.
                Assert.Contains("Field 008: 1 occurrences.  Found in 1 records.\nField 020: 2 occurrences.  Found in 2 records.\n", output);
            }
        }

        [Fact]
        public void IsbnAndIssnReportsCheckTheNamedSubfield()
        {
            using (var run = new ProgramRunner())
            {
                string sFile = run.TempFile("a.mrk", Records);
                // Each report is told which tag and subfield to read. The ISSN report runs twice,
                // once on 022$a and once on 022$y.
                string output = run.Run(
                    "click mnuReportsValidateISBNs\nset txtInput 020$a\nclick cmdOK\nprint txtResultsView\nclick cmdClose\n" +
                    "click mnuReportsValidateISSN\nset txtInput 022$a\nclick cmdOK\nprint txtResultsView\nclick cmdClose\n" +
                    "click mnuReportsValidateISSN\nset txtInput 022$y\nclick cmdOK\nprint txtResultsView\nquit\n", sFile);
                // 020$q "(pbk.)" is not read as the number; the valid ISBN 0306406152 in 022$a is no ISSN.
                Assert.Contains("ISBNs failing Validation:\n\nRecord # 2\n\t0306406153\n\n\n", output);
                Assert.Contains("ISSNs failing Validation:\n\nRecord # 2\n\t0306406152\n\n\n", output);
                // Record 1's 022$a passes, so only its $y value is listed when $y is checked.
                Assert.Contains("ISSNs failing Validation:\n\nRecord # 1\n\t0378-5956\n\n\n", output);
            }
        }

        [Fact]
        public void LogsViewDeleteAndDebugPackage()
        {
            using (var run = new ProgramRunner())
            {
                Setting(run, "logging_editor", "true");
                string sFile = run.TempFile("a.mrk", Records);
                string opened = run.RecordOpener();
                string output = run.Run("click mnuReportsLogViewCurrent\nprint txtResultsView\nclick cmdClose\nclick mnuReportsLogsViewAll\nclick mnuReportsDeleteLogs\nclick mnuFilePackage4Debugging\nquit\n", sFile);
                // Logs View All opens the logs folder, which is the first line the opener
                // recorded.
                Assert.Equal(run.UserData + "configs/logs/", ProgramRunner.OpenedLines(opened, 1)[0]);
                Assert.Matches("window: Log File: [^\n]*\\.log\n", output);
                Assert.Contains("alert: Log files not in use at: " + run.UserData + "configs/logs/ have been deleted.", output);
                Assert.Contains("alert: Debug file created at: " + run.Home + "/Desktop/debugging.zip", output);
                Assert.True(File.Exists(run.Home + "/Desktop/debugging.zip"));
            }
        }
    }
}

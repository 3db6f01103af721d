/*
 * Tests of the MARC editor that drive the program through ProgramRunner with scripts of click,
 * set, check, select and print lines. Each test writes mnemonic record text to a temporary .mrk
 * file through Edit, runs the script on it, and matches substrings of the captured output. In that
 * output, "window:", "closed:" and "alert:" lines report forms and messages, and print lines dump
 * a control's text. Some tests also read the saved file back. Most scripts start from the shared
 * Records text and assert the exact lines an edit should produce. The MARCXML test serves its page
 * from a short-lived local HttpListener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace MacMarcEdit.Tests
{
    /// <summary>
    /// Record editing in the MARC editor: Find/Replace, the batch edit tools, the Edit and Tools
    /// menu edits, the reports shown as jump lists, and Special Undo.
    /// </summary>
    public class RecordEditingTests
    {
        /// <summary>
        /// Two records, each followed by a blank line; the verbatim parts keep single backslashes
        /// as blank indicators and fill characters. Record 1 has a 100, a 245 with indicators 10
        /// and two 650s (Cats, Dogs). Record 2 has leader type "cem", French in its 008, a 245 with
        /// indicators 00 and a 500. Several tests use Records.TrimEnd('\n') so that the text does
        /// not end in a blank line.
        /// </summary>
        const string Records =
            "=LDR  00000nam  2200000   4500\n" +
            "=001  rec1\n" +
            @"=008  200101s2020\\\\nyu\\\\\\\\\\\\000\0eng\d" + "\n" +
            @"=100  1\$aSmith, John." + "\n" +
            "=245  10$aThe first title /$cJohn Smith.\n" +
            @"=650  \0$aCats$vFiction." + "\n" +
            @"=650  \0$aDogs$xHistory." + "\n" +
            "\n" +
            "=LDR  00000cem  2200000   4500\n" +
            "=001  rec2\n" +
            @"=008  200101s2020\\\\nyu\\\\\\\\\\\\000\0fre\d" + "\n" +
            "=245  00$aSecond book :$bsubtitle.\n" +
            @"=500  \\$aA note." + "\n" +
            "\n";

        // Runs the script in the editor opened on a .mrk holding the text.
        static string Edit(ProgramRunner run, string script, string text = Records)
        {
            // The name is always records.mrk, so a test that saves can find the file again under
            // that name.
            string sFile = run.TempFile("records.mrk", text);
            // Appending quit makes the program exit once the script is done, so Run can return the
            // collected output.
            return run.Run(script + "quit\n", sFile);
        }

        /// <summary>
        /// Find All lists every hit in a jump list, and choosing an item loads that record's page.
        /// </summary>
        [Fact]
        public void FindAllListsHitsAndJumpsToTheChosenRecord()
        {
            using (var run = new ProgramRunner())
            {
                // A first start with only quit writes the settings, so EditConfig has a file to
                // change.
                run.Run("quit\n");
                // With one record per page, a jump to record 2 has to load a new page; at 100
                // records per page both records would already be shown.
                run.EditConfig("<recordsperpage>100<", "<recordsperpage>1<");
                // The search is not case-sensitive: "TITLE" hits "title" in record 1 and
                // "subtitle" in record 2. Selecting item 1 then picks the second row, which is
                // record 2. "Zebra" hits nothing.
                string output = Edit(run,
                    "click mnuEditFind\nset txtFindFindText TITLE\nclick cmdFindAll\nprint lstJumpList\n" +
                    "select lstJumpList 1\nclick lstJumpList\nprint rEdit\n" +
                    "click mnuEditFind\nset txtFindFindText Zebra\nclick cmdFindAll\n");
                Assert.Contains("window: frmJumpList", output);
                // Each jump-list row is the record number, a tab, then the line that matched.
                Assert.Contains("1\t=245  10$aThe first title /$cJohn Smith.\n2\t=245  00$aSecond book :$bsubtitle.\n", output);
                // One record a page: the jump loads the page of record 2.
                Assert.Contains("=001  rec2\n", output);
                // This alert comes from the Zebra search.
                Assert.Contains("alert: Text not found.", output);
            }
        }

        /// <summary>
        /// Replace All with Match case, regular expressions with case functions, a regex record
        /// condition, and find/replace list files.
        /// </summary>
        [Fact]
        public void ReplaceAllWithMatchCaseRegexConditionAndListFiles()
        {
            using (var run = new ProgramRunner())
            {
                // The two list files are paired line by line: "first" becomes "FIRST" and "book"
                // becomes "volume".
                string finds = run.TempFile("finds.txt", "first\nbook\n");
                string replaces = run.TempFile("replaces.txt", "FIRST\nvolume\n");
                // The steps run in order on the same text. Lowercase "the" with Match case on hits
                // nothing, since the records only hold "The". "The" then becomes "A" in record 1.
                // The regex swaps "$cJohn Smith." to "$cSMITH, John." through ucase($2). With the
                // condition, only record 2 is changed. Last come the list files and a missing list
                // file.
                string output = Edit(run,
                    "click mnuEditReplace\ncheck ckReplaceMatchCase\nset txtReplaceFind the\nset txtReplaceReplace A\nclick cmdReplaceAll\n" +
                    "set txtReplaceFind The\nclick cmdReplaceAll\nuncheck ckReplaceMatchCase\n" +
                    "check ckReplaceUseRegularExpressions\nclick ckReplaceUseRegularExpressions\n" +
                    "set txtReplaceFind \\$c(\\w+) (\\w+)\nset txtReplaceReplace $cucase($2), $1\nclick cmdReplaceAll\n" +
                    "check ckPerformConditional\nclick ckPerformConditional\nset cmbConditionalType REGEX\nset txtConditionalText ^=001  rec2\n" +
                    "set txtReplaceFind (note|Dogs)\nset txtReplaceReplace lcase(X)ucase($1)\nclick cmdReplaceAll\n" +
                    "uncheck ckPerformConditional\nclick ckPerformConditional\nuncheck ckReplaceUseRegularExpressions\nclick ckReplaceUseRegularExpressions\n" +
                    "check ckFile\nclick ckFile\nset txtReplaceFind " + finds + "\nset txtReplaceReplace " + replaces + "\nclick cmdReplaceAll\n" +
                    "print rEdit\nset txtReplaceFind " + run.TempFile("missing.txt") + "\nclick cmdReplaceAll\n");
                // A list file that cannot be read is reported, not left to escape the button.
                Assert.Contains("alert: System.IO.FileNotFoundException", output);
                // The 0 comes from the case-sensitive "the" search.
                Assert.Contains("alert: 0 modifications were made. [OK]", output);
                // This count of 1 is given by the "The", regex and conditional runs.
                Assert.Contains("alert: 1 modifications were made.", output);
                // This count of 2 comes from the list files, one change in each record.
                Assert.Contains("alert: 2 modifications were made.", output);
                // Three runs meet in this line: "A" from the case-sensitive replace, "FIRST" from
                // the list files and "SMITH, John" from the regex.
                Assert.Contains("=245  10$aA FIRST title /$cSMITH, John.\n", output);
                // The condition kept the 650 of record 1 as it was.
                Assert.Contains(@"=650  \0$aDogs$xHistory." + "\n", output);
                // lcase(X) gives "x" and ucase($1) gives "NOTE". Only record 2 matched the
                // condition ^=001  rec2, so only its 500 changed.
                Assert.Contains(@"=500  \\$aA xNOTE." + "\n", output);
                // "book" became "volume" through the second pair of list lines.
                Assert.Contains("=245  00$aSecond volume :$bsubtitle.\n", output);
            }
        }

        /// <summary>
        /// Each batch tool is run once on both records, then the result is printed and saved.
        /// </summary>
        [Fact]
        public void BatchEditToolsDoTheirEditAndReportTheCount()
        {
            using (var run = new ProgramRunner())
            {
                string output = Edit(run,
                    "click mnuToolsAddDeleteField\nset cmdAddDeleteField 590\nset txtAddDeleteFieldData \\\\$aLocal.\n" +
                    "check ckAddFieldIfPresent\nclick ckAddFieldIfPresent\nset txtAddDeleteIfPresent cats\nclick cmdAddDelete_AddField\n" +
                    "uncheck ckAddFieldIfPresent\nclick ckAddFieldIfPresent\nset cmdAddDeleteField 500\nset txtAddDeleteFieldData \nclick cmdAddDelete_DeleteField\n" +
                    "click mnuToolsCopyField\nset txtCopySource 100\nset txtCopyDestination 700\nclick cmdCopyProcess\n" +
                    "click mnuToolsEditFields\nset txtEditFieldField 008\nset txtEditFieldPosition 35:3\nset txtEditFieldFind fre\nset txtEditFieldReplace ger\nclick cmdEditFieldProcess\n" +
                    "click mnuToolsEditIndicators\nset txtEditIndicatorsField 245\nset txtEditIndicatorsIndicator 00\nset txtEditIndicatorsReplaceIndicators 10\nclick cmdEditIndicatorsProcess\n" +
                    "click mnuToolsEditSubfields\nset txtEditSubfieldField 650\nset txtEditSubfieldSubfield v\nset txtEditSubfieldFieldData Fiction\nset txtEditSubfieldReplaceWith Juvenile fiction\nclick cmdEditSubfieldsReplaceText\n" +
                    "check ckEditSubfieldsAddSubfieldIfNotPresent\nset txtEditSubfieldField 245\nset txtEditSubfieldSubfield h\nset txtEditSubfieldFieldData \nset txtEditSubfieldReplaceWith [text]\nclick cmdEditSubfieldsReplaceText\n" +
                    // a tag pattern turns \n of a regex replacement into a new line, as a plain tag does
                    "check ckEditSubfieldsUseRegularExpressions\nset txtEditSubfieldField 6xx\nset txtEditSubfieldSubfield 2\nset txtEditSubfieldFieldData Dogs\nset txtEditSubfieldReplaceWith ucase(local)\\n=690  \\\\$aPets.\nclick cmdEditSubfieldsReplaceText\nset txtEditSubfieldFieldData \n" +
                    // with regex on, case functions also apply to an empty find and to the leader
                    "uncheck ckEditSubfieldsAddSubfieldIfNotPresent\nset txtEditSubfieldField 245\nset txtEditSubfieldSubfield h\nset txtEditSubfieldReplaceWith hucase([text])\nclick cmdEditSubfieldsReplaceText\n" +
                    "set txtEditSubfieldField ldr\nset txtEditSubfieldSubfield 6\nset txtEditSubfieldFieldData e\nset txtEditSubfieldReplaceWith lcase(A)\nclick cmdEditSubfieldsReplaceText\nuncheck ckEditSubfieldsUseRegularExpressions\n" +
                    "set txtEditSubfieldFieldData \ncheck ckEditSubfieldMoveSubfieldData\nset txtEditSubfieldField 650\nset txtEditSubfieldSubfield x\nset txtEditSubfieldReplaceWith y\nclick cmdEditSubfieldsReplaceText\n" +
                    "uncheck ckEditSubfieldMoveSubfieldData\ncheck ckEditSubfieldsDeleteSubfield\nset txtEditSubfieldField 245\nset txtEditSubfieldSubfield c\nclick cmdEditSubfieldsRemoveText\n" +
                    "click mnuToolsSwapFields\nset txtSwapFieldsOrigField 650\nset txtSwapFieldsOrigSubfields v\nset txtSwapFieldsModField 655\nset txtSwapFieldsModIndicators \\7\nset txtSwapFieldsModSubfields a\nclick cmdSwapFieldsProcess\n" +
                    "print rEdit\nclick mnuFileSave\n");
                // Only record 1 has "Cats", and the if-present test matches it without regard to
                // case, so one 590 is added.
                Assert.Contains("alert: 1 fields were added.", output);
                // The empty data deletes every 500, and only record 2 has one.
                Assert.Contains("alert: 1 fields were deleted.", output);
                Assert.Contains("alert: 1 fields were copied.", output);
                // This message from Edit Fields, the 008 change at 35:3 from "fre" to "ger",
                // spells "where", so it is not among the counted "were" alerts.
                Assert.Contains("alert: 1 modifications where made.", output);
                // Adding the missing $h [text] to both 245s gives this count of 2.
                Assert.Contains("alert: 2 modifications were made.", output);
                // A Split length of 10 means exactly nine "modifications were made." alerts, one
                // per edit that reports in that form.
                Assert.Equal(10, output.Split(new[] { "modifications were made." }, StringSplitOptions.None).Length);
                // In record 2 the leader changed "cem" to "cam": position 6 of the leader held
                // "e", and lcase(A) gave "a". Record 1's $v went to a new 655 through Swap, its $x
                // became $y through Move, and its $c was removed.
                string edited = "=LDR  00000nam  2200000   4500\n=001  rec1\n" +
                    @"=008  200101s2020\\\\nyu\\\\\\\\\\\\000\0eng\d" + "\n" +
                    @"=100  1\$aSmith, John." + "\n" +
                    "=245  10$aThe first title /$h[TEXT]\n" +
                    @"=590  \\$aLocal." + "\n" +
                    @"=650  \0$aCats" + "\n" +
                    @"=650  \0$aDogs$yHistory.$2LOCAL" + "\n" +
                    @"=655  \7$aJuvenile fiction." + "\n" +
                    @"=690  \\$aPets." + "\n" +
                    @"=700  1\$aSmith, John." + "\n\n" +
                    "=LDR  00000cam  2200000   4500\n=001  rec2\n" +
                    @"=008  200101s2020\\\\nyu\\\\\\\\\\\\000\0ger\d" + "\n" +
                    "=245  10$aSecond book :$bsubtitle.$h[TEXT]\n\n";
                // The printed editor text must hold every edit at once.
                Assert.Contains(edited, output);
                // Save writes the edits to the user's file, with no save panel.
                Assert.DoesNotContain("panel:", output);
                // The file on disk must hold the same text after Save.
                Assert.Contains(edited, File.ReadAllText(run.TempFile("records.mrk")));
            }
        }

        /// <summary>
        /// Options of Add/Delete Field: add if not present, add if not a duplicate, insert before,
        /// insert last, add if a regex is present, batch delete from a list, delete if the data
        /// does not match, and a missing list file.
        /// </summary>
        [Fact]
        public void AddAndDeleteFieldOptions()
        {
            using (var run = new ProgramRunner())
            {
                // Each line of this file is a value: a 6xx field holding any of them is deleted.
                string list = run.TempFile("delete.txt", "Dogs\nCats\n");
                // Counts traced: the 500 "Added." goes to record 1, the only record without a 500,
                // so 1. The not-duplicate run adds to record 2 only, so 1. The 650 Birds and the
                // 035 go to both records, so 2 and 2. The regex ^=001  rec2 puts 590 into record 2
                // only, so 1.
                string output = Edit(run,
                    "click mnuToolsAddDeleteField\nset cmdAddDeleteField 500\nset txtAddDeleteFieldData \\\\$aAdded.\n" +
                    "check ckAddDeleteAddIfNotPresent\nclick cmdAddDelete_AddField\nuncheck ckAddDeleteAddIfNotPresent\n" +
                    "check ck_A_addifnotduplicate\nclick cmdAddDelete_AddField\nuncheck ck_A_addifnotduplicate\n" +
                    "check ckAddDeleteInsertBefore\nset cmdAddDeleteField 650\nset txtAddDeleteFieldData \\0$aBirds.\nclick cmdAddDelete_AddField\nuncheck ckAddDeleteInsertBefore\n" +
                    "check ckAddDeleteInsertLast\nset cmdAddDeleteField 035\nset txtAddDeleteFieldData \\\\$a(x)1\nclick cmdAddDelete_AddField\nuncheck ckAddDeleteInsertLast\n" +
                    "check ckAddFieldIfPresent\nclick ckAddFieldIfPresent\ncheck ckAddDeleteUseRegularExpressions\nset txtAddDeleteIfPresent ^=001  rec2\nset cmdAddDeleteField 590\nset txtAddDeleteFieldData \\\\$aTwo.\nclick cmdAddDelete_AddField\n" +
                    // a second run keeps the regex as typed, not wrapped in slashes again
                    "set cmdAddDeleteField 020\nclick cmdAddDelete_AddField\n" +
                    "uncheck ckAddFieldIfPresent\nclick ckAddFieldIfPresent\nuncheck ckAddDeleteUseRegularExpressions\n" +
                    "check ckbatchdelete\nclick ckbatchdelete\nset cmdAddDeleteField 6xx\nset txtAddDeleteFieldData " + list + "\nclick cmdAddDelete_DeleteField\nuncheck ckbatchdelete\n" +
                    "check ckAddDeleteRemoveIfDataDoesNotMatch\nset cmdAddDeleteField 500\nset txtAddDeleteFieldData Added\nclick cmdAddDelete_DeleteField\n" +
                    "check ckbatchdelete\nset txtAddDeleteFieldData " + run.TempFile("missing.txt") + "\nclick cmdAddDelete_DeleteField\nprint rEdit\n");
                // 101 adds to record 1 only, 108 to record 2 only, 100 and 105 to both, 106 to record 2.
                Assert.Contains("alert: 1 fields were added. [OK]\nalert: 1 fields were added. [OK]\nalert: 2 fields were added. [OK]\nalert: 2 fields were added. [OK]\nalert: 1 fields were added. [OK]\n", output);
                // The batch delete removes record 1's Cats and Dogs 650s, so 2. "Remove if data
                // does not match" removes only record 2's "A note.", so 1.
                Assert.Contains("alert: 2 fields were deleted. [OK]\nalert: 1 fields were deleted. [OK]\n", output);
                // The Birds 650 was inserted before the first 650, so it outlived the batch delete
                // that took Cats and Dogs.
                Assert.Contains("=245  10$aThe first title /$cJohn Smith.\n" + @"=500  \\$aAdded." + "\n" + @"=650  \0$aBirds." + "\n" + @"=035  \\$a(x)1" + "\n\n", output);
                Assert.Contains("=245  00$aSecond book :$bsubtitle.\n" + @"=500  \\$aAdded." + "\n" + @"=650  \0$aBirds." + "\n" + @"=035  \\$a(x)1" + "\n" + @"=590  \\$aTwo." + "\n\n", output);
                // The 020 run kept the same condition, so it went into record 2 only, with the
                // 590's data "Two.".
                Assert.Contains(@"fre\d" + "\n" + @"=020  \\$aTwo." + "\n=245  00", output);
                // A list file that cannot be read is reported, not left to escape the button.
                Assert.Contains("alert: System.IO.FileNotFoundException", output);
            }
        }

        /// <summary>
        /// Case menu items take a field$subfield pair from txtInput. A tag with no subfield is
        /// refused with an alert.
        /// </summary>
        [Fact]
        public void ChangeCaseOfAFieldSubfield()
        {
            using (var run = new ProgramRunner())
            {
                string output = Edit(run,
                    "click mnuEditChangeCasetoUpper\nset txtInput 245$a\nclick cmdOK\nprint rEdit\n" +
                    "click mnuEditChangeCaseInitial\nset txtInput 245$a\nclick cmdOK\nprint rEdit\n" +
                    "click mnuEditChangeCaseTitle\nset txtInput 245$a\nclick cmdOK\nprint rEdit\n" +
                    "click mnuEditChangeCasetoLower\nset txtInput 650$a\nclick cmdOK\n" +
                    "print rEdit\nclick mnuEditChangeCaseCapitalizeInitial\nset txtInput 650$a\nclick cmdOK\nprint rEdit\n" +
                    "click mnuEditChangeCasetoLower\nset txtInput 650\nclick cmdOK\n");
                // Upper case covers all of 245$a and leaves $c alone.
                Assert.Contains("=245  10$aTHE FIRST TITLE /$cJohn Smith.\n", output);
                // Initial case lowers all but the first letter, which brings the title back.
                Assert.Contains("=245  10$aThe first title /$cJohn Smith.\n", output);
                // Title case capitalizes each word of $a in both records.
                Assert.Contains("=245  10$aThe First Title /$cJohn Smith.\n", output);
                Assert.Contains("=245  00$aSecond Book :$bsubtitle.\n", output);
                // Lower case changes $a of every 650.
                Assert.Contains(@"=650  \0$acats$vFiction." + "\n" + @"=650  \0$adogs$xHistory." + "\n", output);
                // Capitalize Initial brings "cats" and "dogs" back to "Cats" and "Dogs". The text
                // then equals Records apart from the title-case words, and the "window:" line
                // comes from the next menu item opening.
                Assert.Contains(Records.Replace("The first title", "The First Title").Replace("Second book", "Second Book") + "\nwindow: Convert data to lower case", output);
                Assert.Contains("alert: Function requires a field/subfield pair.", output);
            }
        }

        /// <summary>
        /// A file written in code page 1252 and opened with that encoding must be upper-cased as
        /// text, not as raw bytes.
        /// </summary>
        [Fact]
        public void ChangeCaseKeepsTheEditorsEncoding()
        {
            using (var run = new ProgramRunner())
            {
                string sFile = run.TempFile("latin.mrk");
                // Here é is one byte in code page 1252. The upper-cased É can only appear if the
                // editor decoded the file with that code page.
                File.WriteAllText(sFile, "=LDR  00000nam  2200000   4500\n=245  10$acaf\u00e9 society.\n\n", Encoding.GetEncoding(1252));
                // MarcTools opens the editor on the file with the chosen encoding, in place of
                // Edit.
                string output = run.Run("click MarcToolsButton\nset txtSave " + sFile + "\nset cmb_file_encoding 1252\nclick cmdEditRecords\n" +
                    "click mnuEditChangeCasetoUpper\nset txtInput 245$a\nclick cmdOK\nprint rEdit\nquit\n");
                Assert.Contains("=245  10$aCAF\u00c9 SOCIETY.\n", output);
            }
        }

        /// <summary>
        /// Smart-character cleanup, blank-line removal and removal of empty fields and subfields.
        /// </summary>
        [Fact]
        public void CleanupToolsFixTheText()
        {
            using (var run = new ProgramRunner())
            {
                string output = Edit(run,
                    "click mnuEditShortCutsClearSmartCharacters\nclick mnuToolsRemoveBlankLines\nprint rEdit\nclick mnuToolsRemoveEmptyFields_Subfields\nprint rEdit\n",
                    "=LDR  00000nam  2200000   4500\n\n=245  10$a\u201cQuoted\u201d title\u00a0\u2014 part /$cJohn\u2019s.\n" +
                    @"=500  \\$a" + "\n" + @"=504  \\$aIndex.$b" + "\n\n\n");
                // Five characters are changed: the two curly double quotes, the no-break space,
                // the em dash and the curly apostrophe.
                Assert.Contains("alert: Defined special characters have been cleaned. Characters Changed: 5", output);
                // The no-break space becomes a space and the em dash becomes "--", giving "title
                // -- part".
                Assert.Contains("=245  10$a\"Quoted\" title -- part /$cJohn's.\n", output);
                // The two removals are the empty 500 and the empty $b at the end of the 504.
                Assert.Contains("alert: Process identified 2 removals.", output);
                Assert.Contains("alert: Remove Blank Lines has completed.", output);
                // The blank line between the LDR and the 245 is gone, and so are the 500 and the
                // empty $b.
                Assert.Contains("=LDR  00000nam  2200000   4500\n=245  10$a\"Quoted\" title -- part /$cJohn's.\n" + @"=504  \\$aIndex." + "\n\n", output);
            }
        }

        /// <summary>
        /// Both normalize tools turn other line formats into mnemonic "=tag  " lines.
        /// </summary>
        [Fact]
        public void NormalizeLCAndMicrolifMakeMnemonicLines()
        {
            using (var run = new ProgramRunner())
            {
                // LC form: tag 000 becomes LDR, "|a " marks a subfield, and a space as indicator
                // becomes "\".
                string output = Edit(run, "click mnuToolsNormalizeLC\nprint rEdit\n",
                    "000 01142cam  2200301 a 4500\n001 12345\n245 10 |a The first title / |c John Smith.\n650  0 |a Cats |v Fiction.\n");
                Assert.Contains("=LDR  01142cam  2200301 a 4500\n=001  12345\n=245  10$aThe first title /$cJohn Smith.\n" + @"=650  \0$aCats$vFiction." + "\n", output);
                // MicroLIF form: the tag and indicators run together, "_" marks a subfield, "`" is
                // a blank indicator and "^" ends the field.
                output = Edit(run, "click mnuToolsNormalizeMicrolif\nprint rEdit\n",
                    "24510_aThe first title /_cJohn Smith.^\n650`0_aCats_vFiction.^\n`\n");
                Assert.Contains("=245  10$aThe first title /$cJohn Smith.\n" + @"=650  \0$aCats$vFiction." + "\n", output);
            }
        }

        /// <summary>
        /// Convert to decimal degrees, Limit Field Number and Mark Records, on text with a 034
        /// added to record 1 and no blank line at its end.
        /// </summary>
        [Fact]
        public void ShortcutEditsConvertMarkAndLimit()
        {
            using (var run = new ProgramRunner())
            {
                string output = Edit(run,
                    "click mnuEditEditShortCutsMathToDecimalDegrees\nclick cmdOK\n" +
                    "click mnuEditFieldEditsLimitFieldNumber\nset txtInput 650=1\nclick cmdOK\n" +
                    "click mnuEditShortcutsMarkRecords\nprint rEdit\nclick mnuFileSave\n",
                    Records.Replace("=100", @"=034  1\$aa$dW0453000$eW0443000$fN0394530$gS0050036" + "\n=100").TrimEnd('\n'));
                // Only record 1 has a 034, so one record is processed.
                Assert.Contains("alert: 1 records have been processed.", output);
                Assert.Contains("# Record Number: 1\n\n=LDR  00000nam  2200000   4500\n=001  rec1\n", output);
                Assert.Contains("# Record Number: 2\n\n=LDR  00000cem", output);
                // Worked example: W0453000 is 45°30′00″ = 45.5 and west is negative, so -045.5000.
                // N0394530 is 39 + 45/60 + 30/3600 = 39.7583. S0050036 is 5 + 36/3600 = 5.01, so
                // -005.0100.
                Assert.Contains(@"=034  1\$aa$d-045.5000$e-044.5000$f+039.7583$g-005.0100" + "\n", output);
                // 650=1 keeps only the first 650 of each record, so Dogs is gone.
                Assert.Contains(@"=650  \0$aCats$vFiction." + "\n\n", output);
                Assert.DoesNotContain("Dogs", output);
                // The text does not end in a blank line: its last line is kept (by Convert here, by
                // Limit alone below), and Save writes the file opened.
                Assert.Contains(@"=500  \\$aA note." + "\n", output);
                // The saved file keeps the limited 650s.
                Assert.Contains(@"=650  \0$aCats$vFiction." + "\n\n", File.ReadAllText(run.Home + "/records.mrk"));
                output = Edit(run, "click mnuEditFieldEditsLimitFieldNumber\nset txtInput 650=1\nclick cmdOK\nprint rEdit\n", Records.TrimEnd('\n'));
                Assert.Contains(@"=500  \\$aA note." + "\n", output);
                // A limit without "=" or with no number is reported, not thrown.
                output = Edit(run, "click mnuEditFieldEditsLimitFieldNumber\nset txtInput 650\nclick cmdOK\nclick mnuEditFieldEditsLimitFieldNumber\nset txtInput 650=x\nclick cmdOK\n");
                // No "error:" line means no exception escaped the menu item.
                Assert.DoesNotContain("error:", output);
                Assert.Contains("alert: Field/limit data must be a field and a number: e.g. 945=100", output);
                // Mark Records keeps and marks the last record of a text with no blank line at its end.
                output = Edit(run, "click mnuEditShortcutsMarkRecords\nprint rEdit\n", Records.TrimEnd('\n'));
                Assert.Contains("# Record Number: 2\n\n=LDR  00000cem  2200000   4500\n=001  rec2\n", output);
                Assert.Contains(@"=500  \\$aA note." + "\n", output);
            }
        }

        /// <summary>
        /// Reports whose results open in a jump list, on text with no blank line at its end.
        /// </summary>
        [Fact]
        public void ReportsListRecordsInJumpLists()
        {
            using (var run = new ProgramRunner())
            {
                // Find Records lists the records that lack the tag. Material Types Maps lists the
                // "cem" record by its leader. Scores finds nothing.
                string output = Edit(run,
                    "click mnuEditFieldEditsFindRecords\nset txtInput 100\nclick cmdOK\nprint lstJumpList\nclick cmdClose\n" +
                    "click mnuEditFieldEditsFindRecords\nset txtInput 500\nclick cmdOK\nprint lstJumpList\nclick cmdClose\n" +
                    "click mnuEditEditShortcutsFindDuplicateTags\nset txtInput 650\nclick cmdOK\nprint lstJumpList\nclick cmdClose\n" +
                    "click mnuReportsMaterialTypesMaps\nprint lstJumpList\nclick cmdClose\n" +
                    "click mnuReportsMaterialTypesScores\n", Records.TrimEnd('\n'));
                // Only record 2 lacks a 100.
                Assert.Contains("window: frmJumpList\n2\t=245  00$aSecond book :$bsubtitle.\nclosed: frmJumpList\n", output);
                // 500 is missing from record 1 only (record 2's last line, with no blank line after it).
                Assert.Equal(2, ProgramRunner.Count(output, "window: frmJumpList\n1\t=245  10$aThe first title /$cJohn Smith.\nclosed: frmJumpList\n"));
                Assert.Contains("window: frmJumpList\n2\t=LDR  00000cem  2200000   4500\nclosed: frmJumpList\n", output);
                Assert.Contains("alert: No items found.", output);
                // Record 2's repeated 650 is its last line, with no blank line after it.
                output = Edit(run, "click mnuEditEditShortcutsFindDuplicateTags\nset txtInput 650\nclick cmdOK\nprint lstJumpList\n",
                    Records.Replace(@"=500  \\$aA note.", @"=650  \0$aBirds." + "\n" + @"=650  \0$aFish.").TrimEnd('\n'));
                // With Birds and Fish in record 2, both records now have a repeated 650.
                Assert.Contains("window: frmJumpList\n1\t=245  10$aThe first title /$cJohn Smith.\n2\t=245  00$aSecond book :$bsubtitle.\n", output);
            }
        }

        /// <summary>
        /// Generate MARC from URL reads a MARCXML page served on the loopback address.
        /// </summary>
        [Fact]
        public void GenerateMarcFromAMarcXmlPage()
        {
            string page = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><collection xmlns=\"http://www.loc.gov/MARC21/slim\"><record>" +
                "<leader>00000nam  2200000   4500</leader><controlfield tag=\"001\">web1</controlfield>" +
                "<datafield tag=\"245\" ind1=\"1\" ind2=\"0\"><subfield code=\"a\">A page t\u00edtle /</subfield><subfield code=\"c\">Web author.</subfield></datafield>" +
                "</record></collection>";
            // Binding port 0 makes the system pick a free port, which is read back.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            // The port is freed again so HttpListener can take it.
            free.Stop();
            using (HttpListener listener = new HttpListener())
            using (var run = new ProgramRunner())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // The thread answers exactly one request and then ends. As a background thread it
                // cannot keep the test process alive.
                new Thread(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(page);
                    // No charset named: the page is read as UTF-8.
                    context.Response.ContentType = "application/xml";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }) { IsBackground = true }.Start();
                string output = Edit(run, "click mnuToolsGenerateMARCfromURL\nset txtInput http://127.0.0.1:" + port + "/record.xml\nclick cmdOK\nprint rEdit\n");
                Assert.Contains("alert: Record has been generated.", output);
                // The existing records are still in the editor after the new one is generated.
                Assert.Contains(@"=500  \\$aA note." + "\n\n", output);
                // The í survives only if the body is decoded as UTF-8.
                Assert.Contains("=001  web1\n=245  10$aA page t\u00edtle /$cWeb author.\n", output);
            }
        }

        /// <summary>
        /// Special Undo goes back one edit, to the text before the latest tool was run.
        /// </summary>
        [Fact]
        public void SpecialUndoBringsBackTheTextBeforeTheLastEdit()
        {
            using (var run = new ProgramRunner())
            {
                // The Edit Indicators step sets 17 on every 650, since no old indicator is given
                // to match. Undo then restores the Mice text. After Mark Records, Undo removes the
                // marks again.
                string output = Edit(run,
                    "click mnuEditReplace\nset txtReplaceFind Cats\nset txtReplaceReplace Mice\nclick cmdReplaceAll\n" +
                    "click mnuToolsEditIndicators\nset txtEditIndicatorsField 650\nset txtEditIndicatorsReplaceIndicators 17\nclick cmdEditIndicatorsProcess\nprint rEdit\n" +
                    "click mnuEditSpecialUndo\nprint rEdit\n" +
                    "click mnuEditShortcutsMarkRecords\nclick mnuEditSpecialUndo\nprint rEdit\n");
                // The replace and the indicator edit both show before the first undo.
                Assert.Contains("=650  17$aMice$vFiction.\n", output);
                // The first undo keeps "Mice", because it only takes back the indicator edit; the
                // next output line is the Mark alert.
                Assert.Contains(Records.Replace("Cats", "Mice") + "\nalert: Records have been marked.", output);
                // The output ends with the unmarked text printed after the second undo.
                Assert.EndsWith(Records.Replace("Cats", "Mice") + "\n", output);
            }
        }
    }
}

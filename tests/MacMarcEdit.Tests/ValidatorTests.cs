/*
 * Runs the Validator, the RDA Helper and OpenRefine export and import through command scripts, as
 * a user would. Each test writes mnemonic records, or binary ones built with ProgramRunner.Marc,
 * into the runner's home folder and checks the printed result views and the written files. Several
 * tests run the program a second time with a file on the command line, so the same tool is checked
 * from the editor on the records it holds. Special Undo is checked to see which editor text it
 * brings back.
 */
using System.IO;
using System.Text;
using Xunit;

namespace MacMarcEdit.Tests
{
    /// <summary>
    /// MARC Validator, RDA Helper and OpenRefine export/import, run as a user runs them.
    /// </summary>
    public class ValidatorTests
    {
        /// <summary>
        /// One record written in AACR2 style: a 245$h general material designation, [S.l.] and
        /// [s.n.] in 260, abbreviations such as p., ill. and v. p., and an 020 qualifier in
        /// parentheses. It is the input that the RDA conversions are checked against.
        /// </summary>
        const string Aacr2 =
            "=LDR  00000nam  2200000 a 4500\n=001  1\n=008  200101s2020\\\\\\\\xxu\\\\\\\\\\\\\\\\\\\\\\\\000\\0\\eng\\d\n" +
            "=020  \\\\$a0306406152 (pbk.)\n=040  \\\\$aDLC$cDLC\n=245  10$aA book$h[electronic resource] /$cby X.\n" +
            "=260  \\\\$a[S.l.] :$b[s.n.],$c2020.\n=300  \\\\$a200 p. :$bill. ;$c24 cm.\n=500  \\\\$aIssued in parts; v. p.\n\n";

        [Fact]
        public void ValidatorChecksRulesAndStructureAndRemovesInvalidRecords()
        {
            using (var run = new ProgramRunner())
            {
                // Record 2 has no 008, a $z in 245 and a second 245, which should give the three
                // errors checked at 487.
                string rules = run.TempFile("rules.mrk",
                    "=LDR  00000nam  2200000 a 4500\n=001  1\n=008  200101s2020\n=245  10$aGood.\n\n" +
                    "=LDR  00000nam  2200000 a 4500\n=001  2\n=245  13$aBad.$zx\n=245  10$aSecond.\n\n");
                string valid = run.TempFile("valid.mrk", "=LDR  00000nam  2200000 a 4500\n=001  1\n=008  200101s2020\n=245  10$aGood.\n\n");
                // The second record's leader is only eight characters and its 245 has a single
                // indicator.
                string broken = run.TempFile("broken.mrk", "=LDR  00000nam  2200000 a 4500\n=001  1\n=245  10$aGood.\n\n=LDR  00000nam\n=001  2\n=245  1$aBroken.\n\n");
                string good = ProgramRunner.Marc(new[] { "001", "1", "245", "10\u001FaGood." });
                string bad = ProgramRunner.Marc(new[] { "001", "2", "245", "10\u001FaBad." });
                // Replaces the five-digit leader length with 00099. The record is really 61
                // characters: 49 for leader and directory, 11 for data, 1 for the terminator.
                bad = "00099" + bad.Substring(5);
                // Every character is ASCII, so byte counts equal string lengths, which the length
                // comparison at 493 relies on.
                File.WriteAllText(run.Home + "/in.mrc", good + bad + good, Encoding.ASCII);
                // Runs in order: rules validation of rules.mrk and then valid.mrk,
                // identify-invalid on broken.mrk and then in.mrc, and finally remove-invalid on
                // in.mrc. Printing txtRules first shows the rules file path.
                string output = run.Run("click ValidatorButton\nprint txtRules\n" +
                    "set txtSource " + rules + "\ncheck rdValidate\nclick cmdProcess\nprint txtResultsView\n" +
                    "set txtSource " + valid + "\nclick cmdProcess\nprint txtResultsView\nuncheck rdValidate\n" +
                    "set txtSource " + broken + "\ncheck rdIdentifyInvalid\nclick cmdProcess\nprint txtResultsView\n" +
                    "set txtSource " + run.Home + "/in.mrc\nclick cmdProcess\nuncheck rdIdentifyInvalid\n" +
                    "set txtSource " + run.Home + "/in.mrc\ncheck rdRemoveInvalidate\nclick cmdProcess\nprint txtResultsView\nquit\n");
                Assert.Contains("\n" + run.UserData + "configs/marcrules.txt\n", output);
                Assert.Contains("Record #2 (001: 2)\n\t008: Required field is missing\n\t245: Invalid subfield $z\n\t245: Field is not repeatable (2 found)", output);
                // Record 1 of rules.mrk passes, so no "Record #1" should appear before valid.mrk's
                // all-valid message.
                Assert.DoesNotContain("Record #1", output.Substring(0, output.IndexOf("All Records Validated")));
                Assert.Contains("All Records Validated According to the Rules File.", output);
                Assert.Contains("Record #2\n\tLeader is 8 characters long, not 24\n\t245: Field must have two indicators followed by a subfield ($)", output);
                Assert.DoesNotContain("alert: No invalid records found.", output);    // the results of in.mrc are shown
                Assert.Contains("Invalid records have been removed and saved to: " + run.Home + "/in.mrc_errors_rev.mrc", output);
                Assert.Contains("Record Number: 2\nError: Record length in the leader (99) doesn't match the record (" + bad.Length + ")", output);
                // The clean and error file names add _clean_rev.mrc and _errors_rev.mrc to the
                // full source name, extension included.
                Assert.Equal(good + good, File.ReadAllText(run.Home + "/in.mrc_clean_rev.mrc"));
                Assert.Equal(bad, File.ReadAllText(run.Home + "/in.mrc_errors_rev.mrc"));

                // From the editor, on the records it holds.
                output = run.Run("click mnuReportsMarcValidator\nprint txtSource\ncheck rdValidate\nclick cmdProcess\nprint txtResultsView\nquit\n", rules);
                Assert.Contains("\n[Current File]\n", output);
                Assert.Contains("Records with errors: 1\n\nRecord #2 (001: 2)", output);
            }
        }

        [Fact]
        public void RdaHelperOnMnemonicAndBinaryFilesAndInTheEditor()
        {
            using (var run = new ProgramRunner())
            {
                string source = run.TempFile("in.mrk", Aacr2);
                // A binary record with a [videorecording] designation and a 260 with blank
                // indicators. The second RDA run enables only ck260264 and ck336, so 531 expects
                // the designation kept.
                File.WriteAllText(run.Home + "/in.mrc", ProgramRunner.Marc(new[] { "001", "7", "245", "10\u001FaA film\u001Fh[videorecording] /\u001Fcby Y.", "260", "  \u001FaNew York :\u001FbFox,\u001Fc1999." }));
                // The second record's 300 mixes singular and plural abbreviations, to check "1 v."
                // becoming "1 volume" and "11 v." becoming "11 volumes".
                string two = run.TempFile("two.mrk", Aacr2 + "=LDR  00000nam  2200000 a 4500\n=001  2\n=300  \\\\$a1 v. (v. p.), 1 p., 11 v., 21 p.\n\n");
                string output = run.Run("click RDAButton\nset txtSource " + two + "\nset txtSave " + run.Home + "/out.mrk\n" +
                    "check ck040\ncheck ckQualifyingData\ncheck ckDeleteGMD\ncheck ckAbbrev\ncheck ck260264\ncheck ck336\ncheck ck337338\nclick cmdProcess\n" +
                    "click RDAButton\nset txtSource " + run.Home + "/in.mrc\nset txtSave " + run.Home + "/out.mrc\ncheck ck260264\ncheck ck336\nclick cmdProcess\nquit\n");
                Assert.Contains("alert: Process has completed.", output);
                string rda = File.ReadAllText(run.Home + "/out.mrk");
                // The leader's cataloguing-form character is expected to change from a to i.
                Assert.Contains("=LDR  00000nam  2200000 i 4500", rda);
                Assert.Contains("=020  \\\\$a0306406152$qpbk.", rda);
                Assert.Contains("=040  \\\\$aDLC$cDLC$erda", rda);
                Assert.Contains("=245  10$aA book /$cby X.", rda);
                Assert.Contains("=264  \\1$a[Place of publication not identified] :$b[publisher not identified],$c2020.", rda);
                Assert.Contains("=300  \\\\$a200 pages :$billustrations ;$c24 cm", rda);
                // Carriage returns are removed so the check holds whatever line ending the program
                // writes.
                Assert.Contains("=500  \\\\$aIssued in parts; various pagings\n", rda.Replace("\r", ""));
                Assert.Contains("=300  \\\\$a1 volume (various pagings), 1 page, 11 volumes, 21 pages\n", rda.Replace("\r", ""));
                Assert.Contains("=336  \\\\$atext$btxt$2rdacontent", rda);
                Assert.Contains("=337  \\\\$acomputer$bc$2rdamedia", rda);
                Assert.DoesNotContain("=260", rda);
                string mrc = File.ReadAllText(run.Home + "/out.mrc");
                // A field terminator, blank and 1 indicators, then the old 260 subfields: the 260
                // is expected to become a 264 with content unchanged.
                Assert.Contains("\u001E 1\u001FaNew York :\u001FbFox,\u001Fc1999.\u001E", mrc);
                Assert.Contains("\u001Fatext\u001Fbtxt\u001F2rdacontent", mrc);
                Assert.Contains("\u001Fh[videorecording] /", mrc);

                // In the editor, then Special Undo brings the records back.
                output = run.Run("click mnuToolsRDAHelper\ncheck ck336\ncheck ckDeleteGMD\nclick cmdProcess\nprint rEdit\nclick mnuEditSpecialUndo\nprint rEdit\nquit\n", source);
                // The first "=LDR" after the first "=336" starts the second print, after the undo.
                // Text before it is the converted record and text after it is the restored one.
                int undo = output.IndexOf("=LDR", output.IndexOf("=336"));
                Assert.Contains("=245  10$aA book /$cby X.", output.Substring(0, undo));
                Assert.Contains("=245  10$aA book$h[electronic resource] /$cby X.", output.Substring(undo));
                Assert.DoesNotContain("=336", output.Substring(undo));
            }
        }

        [Fact]
        public void OpenRefineExportAndImportInTheEditor()
        {
            using (var run = new ProgramRunner())
            {
                string source = run.TempFile("in.mrk", Aacr2);
                // Each export menu click is answered with a save path; the extension decides JSON
                // or TSV.
                string output = run.Run("click mnuFileExportOpenRefine\n" + run.Home + "/out.json\nclick mnuFileExportOpenRefine\n" + run.Home + "/out.tsv\nquit\n", source);
                Assert.Contains("alert: Export has completed.", output);
                Assert.Contains("\"245$a\": \"A book\", \"245$h\": \"[electronic resource] /\"", File.ReadAllText(run.Home + "/out.json"));
                string[] tsv = File.ReadAllLines(run.Home + "/out.tsv");
                // One header row and one row for the single record.
                Assert.Equal(2, tsv.Length);
                Assert.StartsWith("LDR\t001\t008\t020\t020$a\t", tsv[0]);
                // Only the 245$a cell changes, so the import can be compared with Aacr2 with that
                // one substitution.
                File.WriteAllText(run.Home + "/edited.tsv", tsv[0] + "\n" + tsv[1].Replace("\tA book\t", "\tA changed book\t") + "\n");

                // The import goes into an empty editor, then Special Undo runs before the save.
                output = run.Run("click MarcEditorButton\nclick mnuFileImportOpenRefine\n" + run.Home + "/edited.tsv\nprint rEdit\n" +
                    "click mnuEditSpecialUndo\nclick mnuFileSave\n" + run.Home + "/undone.mrk\nquit\n");
                Assert.Contains("alert: Records have been Imported.", output);
                Assert.Contains(Aacr2.Replace("$aA book$h", "$aA changed book$h"), output);
                // Undo gives back the editor's text before the import; the TSV is left alone.
                Assert.Equal("", File.ReadAllText(run.Home + "/undone.mrk"));
                // The TSV file is still on disk after the import and the undo.
                Assert.True(File.Exists(run.Home + "/edited.tsv"));
            }
        }
    }
}

/*
 * Drives the record-set tools through ProgramRunner: each test writes input into a fresh home
 * folder, sends a command script on standard input, then checks the alerts the program printed and
 * the files it wrote. The shared Records text holds four records, with 001 values 100 to 103,
 * different 005 dates and one key field each, chosen so that every tool picks out a known subset.
 * Ids reads back the 001 values of an output file, so most assertions compare the kept records as
 * a space-separated list in file order.
 */
using System.IO;
using System.Text;
using Xunit;

namespace MacMarcEdit.Tests
{
    /// <summary>
    /// Tools > Deduplicate, Merge, Extract/Delete selected and the log manager, run as a user runs them.
    /// </summary>
    public class RecordSetTests
    {
        /// <summary>
        /// Records 100 and 101 carry the same ISBN written in two forms (hyphenated, and bare with
        /// a "(pbk.)" qualifier); the dedup test expects these to count as one key. Records 102 and
        /// 103 have titles that differ by a single letter, for the fuzzy match.
        /// </summary>
        const string Records =
            "=LDR  00000nam  2200000 a 4500\n=001  100\n=005  20200101000000.0\n=020  \\\\$a0-306-40615-2\n=245  10$aFirst book.\n\n" +
            "=LDR  00000nam  2200000 a 4500\n=001  101\n=005  20230101000000.0\n=020  \\\\$a0306406152 (pbk.)\n=245  10$aFirst book again.\n\n" +
            "=LDR  00000nam  2200000 a 4500\n=001  102\n=005  20210101000000.0\n=022  \\\\$a1234-5679\n=245  10$aA history of cats.\n\n" +
            "=LDR  00000nam  2200000 a 4500\n=001  103\n=005  20220101000000.0\n=035  \\\\$a(OCoLC)555\n=245  10$aA history of bats.\n\n";

        /// <summary>
        /// Returns "" for a file with no 001 lines; a missing file makes File.ReadAllLines throw,
        /// which fails the test.
        /// </summary>
        static string Ids(string file)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.StartsWith("=001  "))
                {
                    // "=001  " is six characters (equals sign, tag, two spaces), so Substring(6)
                    // leaves just the control number.
                    sb.Append(line.Substring(6)).Append(' ');
                }
            }
            return sb.ToString().Trim();
        }

        [Fact]
        public void DeduplicateOnKeysKeepingFirstLastOrNewest()
        {
            using (var run = new ProgramRunner())
            {
                string source = run.TempFile("in.mrk", Records);
                // The first cmdOpenFiles is answered with an empty line (dialog cancelled) and the
                // second with the source path. Each cmdProcess uses the settings in place at that
                // moment, so every later step sets only what differs from the run before it.
                string output = run.Run("click mnuToolsDuplicationRecords\nclick cmdOpenFiles\n\nclick cmdOpenFiles\n" + source + "\n" +
                    "set txtSaveFile " + run.Home + "/isbn.mrk\nclick cmdNext\n" +
                    // ISBN, newest 005 kept, duplicates to their own file
                    "select cmbControlField 2\nselect cmbDedupField 2\ncheck ckSaveDedups\nclick ckSaveDedups\nset txtSaveDedups " + run.Home + "/dups.mrk\nclick cmdProcess\n" +
                    // title, fuzzy at 95%, last kept, no duplicates file
                    "set txtSaveFile " + run.Home + "/fuzzy.mrk\nselect cmbControlField 4\nselect cmbDedupField 1\ncheck ckFuzzyMatch\nselect cmbConfidenceLevel 0\nuncheck ckSaveDedups\nclick ckSaveDedups\nclick cmdProcess\n" +
                    // typed key, exact, first kept: the titles differ, nothing removed; compiled to .mrc
                    "set txtSaveFile " + run.Home + "/exact.mrc\nset txtControlField 245$a\nselect cmbDedupField 0\nuncheck ckFuzzyMatch\nclick cmdProcess\nquit\n");
                Assert.Contains("alert: Files have been processed.", output);
                // ISBN key, newest 005 kept: 100 (2020) and 101 (2023) share the ISBN, so 101
                // stays. 102 and 103 have no 020 and are left alone.
                Assert.Equal("101 102 103", Ids(run.Home + "/isbn.mrk"));
                // The record dropped by the ISBN run goes to the duplicates file.
                Assert.Equal("100", Ids(run.Home + "/dups.mrk"));
                // Fuzzy title key, last kept: "A history of cats." and "A history of bats." match,
                // so 103 stays and 102 goes. "First book." and "First book again." are not
                // expected to match.
                Assert.Equal("100 101 103", Ids(run.Home + "/fuzzy.mrk"));
                // Exact 245$a key: all four titles differ, so all four records remain. The .mrc
                // name gives a binary file, counted by its record terminators.
                Assert.Equal(4, ProgramRunner.MarcRecords(run.Home + "/exact.mrc"));
            }
        }

        [Fact]
        public void MergeOnEachKeyTheWindowOffers()
        {
            using (var run = new ProgramRunner())
            {
                string source = run.TempFile("in.mrk", Records);
                // Each merge record should match a source record on one key only: 900 by ISBN
                // (100/101), 101 by 001, 901 by ISSN (102), 902 by the 035 number that 103 has as
                // "(OCoLC)555". Its 500 note names that key.
                string merge = run.TempFile("merge.mrk",
                    "=LDR  00000nam  2200000 a 4500\n=001  900\n=020  \\\\$a0306406152\n=245  10$aFirst book.\n=500  \\\\$aFrom ISBN.\n\n" +
                    "=LDR  00000nam  2200000 a 4500\n=001  101\n=245  10$aOther.\n=500  \\\\$aFrom 001.\n\n" +
                    "=LDR  00000nam  2200000 a 4500\n=001  901\n=022  \\\\$a1234-5679\n=500  \\\\$aFrom ISSN.\n\n" +
                    "=LDR  00000nam  2200000 a 4500\n=001  902\n=035  \\\\$a555\n=500  \\\\$aFrom 035.\n\n");
                StringBuilder script = new StringBuilder("click mnuToolsMerge\nset txtSource " + source + "\nset txtMerge " + merge + "\n");
                // Listed in the order of the cmbMergeMethod items 0 to 4. Each output file is
                // named after its key with "$" dropped, for example 020$a.mrk becomes 020a.mrk,
                // which the checks below rely on.
                string[] keys = { "marc21", "001", "020$a", "022$a", "035$a" };
                for (int i = 0; i < keys.Length; i++)
                {
                    script.Append("select cmbMergeMethod " + i + "\nset txtSave " + run.Home + "/" + keys[i].Replace("$", "") + ".mrk\nclick cmdProcess\n");
                }
                // "set" types 245$a into the combo box text instead of choosing an item. Printing
                // lbStatusMessage puts the completion text into the output for the next assertion.
                script.Append("set cmbMergeMethod 245$a\nset txtSave " + run.Home + "/custom.mrk\nclick cmdProcess\nprint lbStatusMessage\nquit\n");
                string output = run.Run(script.ToString());
                Assert.Contains("Merge has completed!.  You can find your merged data at: " + run.Home + "/custom.mrk", output);
                string[] notes = { "From ISBN", "From 001", "From ISSN", "From 035" };
                foreach (string key in new string[] { "001", "020a", "022a", "035a" })
                {
                    string text = File.ReadAllText(run.Home + "/" + key + ".mrk");
                    foreach (string note in notes)
                    {
                        // True only for the note that names the key used for this file.
                        bool expected = (key == "001" && note == "From 001") || (key == "020a" && note == "From ISBN") ||
                                        (key == "022a" && note == "From ISSN") || (key == "035a" && note == "From 035");
                        // Comparing with equality checks both sides: the key's own note must
                        // appear and the other three must not. On failure the message carries the
                        // whole file.
                        Assert.True(expected == text.Contains(note), key + " / " + note + "\n" + text);
                    }
                }
                string all = File.ReadAllText(run.Home + "/marc21.mrk");
                foreach (string note in notes)
                {
                    // The marc21 method (item 0) is expected to bring in every merge record.
                    Assert.Contains(note, all);
                }
                string custom = File.ReadAllText(run.Home + "/custom.mrk");
                Assert.Contains("From ISBN", custom);
                // The custom 245$a key matches "First book." (the ISBN record) but not "Other.".
                Assert.DoesNotContain("From 001", custom);
            }
        }

        [Fact]
        public void ExtractAndDeleteSelectedRecords()
        {
            using (var run = new ProgramRunner())
            {
                // With no blank line after the last record, the last record ends the file.
                // remaining2.mrk and selected.mrk below check that it is still read and written in
                // full.
                string source = run.TempFile("in.mrk", Records.TrimEnd('\n'));    // no blank line after the last record
                // One search term per line, read through the FILE#: prefix: "again" matches 101,
                // "bats" matches 103.
                string terms = run.TempFile("terms.txt", "again\nbats\n");
                // Searches in order: "history" selects 102 and 103; the regular expression selects
                // only 100's title; the FILE#: terms select 101 and 103; R#:1-2 selects rows 1 and
                // 2, inverted to rows 0 and 3. Each export asks for two paths: selected records
                // first, then the rest.
                string output = run.Run("click mnuToolsExtractDeleteSelected\nset txtSource " + source + "\nclick cmdImport\nprint tableRecordList\n" +
                    "set txtSearch history\nclick cmdSearch\n" +
                    "check ckUseRegularExpressions\nclick ckUseRegularExpressions\nset txtSearch ^First book\\.$\nclick cmdSearch\nuncheck ckUseRegularExpressions\n" +
                    "set txtSearch FILE#:" + terms + "\nclick cmdSearch\n" +
                    "set txtSearch R#:1-2\nclick cmdSearch\nclick rdInvertSelections\n" +
                    "click cmdExportSelected\n" + run.Home + "/selected.mrk\n" + run.Home + "/rest.mrk\n" +
                    "click cmdImport\nclick cmdExportRandom\nset txtInput 50\nclick cmdOK\nclick cmdDelete\n" + run.Home + "/remaining.mrk\n" +
                    "click cmdImport\nset txtSearch R#:1\nclick cmdSearch\nclick cmdDelete\n" + run.Home + "/remaining2.mrk\nquit\n");
                // tableRecordList prints a row index counted from 0, a tab and the title, so R#:
                // ranges refer to these indexes.
                Assert.Contains("0\tFirst book.\n1\tFirst book again.\n2\tA history of cats.\n3\tA history of bats.", output);
                Assert.Contains("alert: 2 records have been selected.", output);   // text, FILE#:, R#:
                Assert.Contains("alert: 1 records have been selected.", output);   // regular expression
                Assert.Equal("100 103", Ids(run.Home + "/selected.mrk"));
                Assert.Equal("101 102", Ids(run.Home + "/rest.mrk"));
                // Random 50% deletion of four rows is expected to remove rows 1 and 3 (101 and
                // 103).
                Assert.Equal("100 102", Ids(run.Home + "/remaining.mrk"));    // 50%: every 2nd row deleted
                Assert.Equal("100 102 103", Ids(run.Home + "/remaining2.mrk"));    // R#:1 deleted, the last record kept
                // The output ends with a blank line after the last record even though the input
                // did not.
                Assert.EndsWith("=245  10$aA history of bats.\n\n", File.ReadAllText(run.Home + "/selected.mrk"));

                // A binary file: sizes from the leader.
                File.WriteAllBytes(run.Home + "/in.mrc", Encoding.UTF8.GetBytes(ProgramRunner.Marc(
                    new[] { "001", "1", "245", "10\u001FaShort." },
                    new[] { "001", "2", "245", "10\u001FaA much longer title that makes this record the larger one." })));
                // Leader lengths from ProgramRunner.Marc: record 1 has a 24-character directory,
                // base 24+24+1=49, data 2+11=13, length 49+13+1=63. Record 2's 245 body is 63
                // characters, so data 65 and length 115. The threshold 80 lies between them.
                output = run.Run("click mnuToolsExtractDeleteSelected\nset txtSource " + run.Home + "/in.mrc\nclick cmdImport\nprint tableRecordList\n" +
                    "set txtSearch SIZE#:>80\nclick cmdSearch\nclick cmdExportSelected\n" + run.Home + "/big.mrk\n" + run.Home + "/small.mrk\n" +
                    "click cmdImport\nset txtSearch SIZE#:<80\nclick cmdSearch\nclick cmdExportSelected\n" + run.Home + "/small2.mrk\n" + run.Home + "/big2.mrk\nquit\n");
                // Row 1 of the table is the longer record.
                Assert.Contains("1\tA much longer title", output);
                Assert.Equal("2", Ids(run.Home + "/big.mrk"));
                Assert.Equal("1", Ids(run.Home + "/small.mrk"));
                Assert.Equal("1", Ids(run.Home + "/small2.mrk"));
                // In the second export, the SIZE#:<80 selection is asked for first, so small2 gets
                // record 1 and big2 gets record 2.
                Assert.Equal("2", Ids(run.Home + "/big2.mrk"));
            }
        }

        [Fact]
        public void LogManagerProcessesDisplaysBrowsesAndDeletesLogs()
        {
            using (var run = new ProgramRunner())
            {
                string records = run.TempFile("in.mrk", Records);
                // Log lines hold record number (counted from 1), action, old field and new field,
                // tab-separated. Records 1 and 3 are 100 and 102.
                string log = run.TempFile("edits.log", "1\tReplace\t=245  10$aFirst book.\t=245  10$aFirst Book.\n3\tAdd field\t\t=500  \\\\$aNote.\n");
                string other = run.TempFile("other.log", "4\tDelete field\t=500  \\\\$aOld.\t\n");
                // The first cmdProcess gets an empty line, so its save dialog is cancelled and
                // only the second run completes, as the count at 295 checks. The enhanced run asks
                // for one save path and writes edits_enhanced.log beside the log.
                string output = run.Run("click mnuAdvancedLogManagement\nset txtSelectLogFile " + log + "\nset txtRecordFile " + records + "\n" +
                    "check ckExtractRecordsFromLogs\nclick cmdProcess\n\n" +               // save dialog cancelled: nothing done
                    "check ckEnhanceLogs\nset txtEnhancedLogsFields 001,245$a\nclick cmdProcess\n" + run.Home + "/changed.mrk\n" +
                    "set txtLogFile " + log + "\nclick cmdDisplay\nprint txtResultsView\n" +
                    "click MarcEditorButton\nclick mnuReportsAdvancedLogManagement\nset txtLogFile " + log + "\nclick cmdBrowse\nprint tblRecords\n" +
                    "click mnuReportsAdvancedLogManagement\nset txtLogFile " + other + "\nclick cmdBrowse\nprint tblDatabases\nselect tblDatabases 0\nclick cmdOpen\nprint tblRecords\n" +
                    "click mnuReportsAdvancedLogManagement\nset txtLogFile " + other + "\nclick cmdDelete\nquit\n");
                Assert.Equal(1, ProgramRunner.Count(output, "Log Management Process has completed"));
                Assert.Equal("100 102", Ids(run.Home + "/changed.mrk"));
                Assert.Contains("3\tAdd field\t\t=500  \\\\$aNote.\t001: 102\t245$a: A history of cats.", File.ReadAllText(run.Home + "/edits_enhanced.log"));
                Assert.Contains("window: frmResults", output);
                // Browsing a log lists its lines with the log's file name added as a last column.
                Assert.Contains("window: Browse: edits.log\n1\tReplace\t=245  10$aFirst book.\t=245  10$aFirst Book.\tedits.log\n3\tAdd field", output);
                // The browse that goes through the database selector is expected to list the
                // earlier log's path first.
                Assert.Contains("window: fmrBrowseDatabaseSelector\n" + log + "\n", output);
                Assert.Contains("window: Browse: other.log", output);
                Assert.Contains("4\tDelete field\t=500  \\\\$aOld.\t\tother.log", output);
                Assert.Contains("alert: Log file has been deleted.", output);
                // cmdDelete removes the chosen log file from disk.
                Assert.False(File.Exists(other));
            }
        }
    }
}

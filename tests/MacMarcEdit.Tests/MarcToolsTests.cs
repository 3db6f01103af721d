/*
 * Drives the application as a user would, through ProgramRunner scripts of click, set, select,
 * check and print commands ended by quit, and then checks both the printed output and the files
 * written under the run's HOME folder. Most tests start from the same two records, compiled to
 * binary MARC-8 by the engine through MarcFile, so each tool reads identical input. Text fields
 * and list choices set in a script stay in place for later steps of the same run, so a step may
 * change only its destination. Printed lines such as "window:", "alert:" and "closed:" show which
 * windows opened or closed and which messages were shown.
 */
using System.IO;
using System.Text;
using Xunit;

namespace MacMarcEdit.Tests
{
    /// <summary>
    /// MARC Tools, XML Functions, MARC Utilities, UNIMARC and the console switches, run as a user
    /// runs them.
    /// </summary>
    public class MarcToolsTests
    {
        // Two MARC-8 records: a combining acute, blank indicators and a '$' in the data.
        const string Records =
            "=LDR  00000nam  2200000 a 4500\n=001  ocm1\n=245  10$aCaf{acute}e /$cA. Writer.\n=650  \\0$aCoffee.\n\n" +
            "=LDR  00000nam  2200000 a 4500\n=001  ocm2\n=245  00$aPrice {dollar}5.\n\n";

        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        /// <summary>The records compiled to binary MARC-8 by the engine, in the run's HOME folder.</summary>
        static string MarcFile(ProgramRunner run, string name)
        {
            string mrk = run.TempFile("records.mrk", Records);
            string mrc = run.TempFile(name);
            int lError;
            // ReadMnemonic returns the number of records compiled, so 2 confirms both mnemonic
            // records became binary. Each call rewrites records.mrk, which is why tests that need
            // two inputs can call MarcFile twice with different output names.
            Assert.Equal(2, new mengine60.mengine60().ReadMnemonic(ref mrk, ref mrc, out lError));
            return mrc;
        }

        [Fact]
        public void MarcToolsRunsTheSixBuiltInConversions()
        {
            using (var run = new ProgramRunner())
            {
                string mrk = run.TempFile("in.mrk", Records);
                // The trailing separator lets output file names be appended directly inside the
                // script text.
                string h = run.Home + "/";
                // The first cmdExecute runs with no source set and produces the blank-source
                // alert. The other steps form a round trip: 1 compiles mnemonic to MARC, 0 breaks
                // it back, 2 and 4 write MARCXML and JSON from out.mrc still held in txtSource,
                // and 3 and 5 read those back into MARC.
                string output = run.Run("click MarcToolsButton\nclick cmdExecute\n" +
                    "select cmbFunctionList 1\nset txtSource " + mrk + "\nset txtSave " + h + "out.mrc\nclick cmdExecute\nprint txtResults\n" +
                    "select cmbFunctionList 0\nset txtSource " + h + "out.mrc\nset txtSave " + h + "out.mrk\nclick cmdExecute\nprint txtResults\n" +
                    "select cmbFunctionList 2\nset txtSave " + h + "out.xml\nclick cmdExecute\nprint txtResults\n" +
                    "select cmbFunctionList 4\nset txtSave " + h + "out.json\nclick cmdExecute\nprint txtResults\n" +
                    "select cmbFunctionList 3\nset txtSource " + h + "out.xml\nset txtSave " + h + "xml.mrc\nclick cmdExecute\nprint txtResults\n" +
                    "select cmbFunctionList 5\nset txtSource " + h + "out.json\nset txtSave " + h + "json.mrc\nclick cmdExecute\nprint txtResults\nquit\n");

                Assert.Contains("alert: Source file cannot be left blank.", output);
                // Of the six conversions, five print the "2 processed in" count and one prints the
                // general "Records have been processed" line checked next.
                Assert.Equal(5, ProgramRunner.Count(output, "\n2 processed in "));
                Assert.Contains("\nRecords have been processed in ", output);
                Assert.Contains("nam  22", Latin1.GetString(File.ReadAllBytes(h + "out.mrc")));
                // The compiled file stays MARC-8, so é is still the combining byte placed before
                // its letter, and the indicators 10 come right after the field terminator.
                Assert.Contains("\u001E10\u001FaCaf\u00E2e /\u001FcA. Writer.\u001E", Latin1.GetString(File.ReadAllBytes(h + "out.mrc")));
                string broken = File.ReadAllText(h + "out.mrk");
                Assert.Contains("=245  10$aCaf{acute}e /$cA. Writer.\r\n=650  \\0$aCoffee.\r\n", broken);
                Assert.Contains("=245  00$aPrice {dollar}5.\r\n", broken);
                string xml = File.ReadAllText(h + "out.xml").Normalize();
                Assert.Contains("<datafield tag=\"245\" ind1=\"1\" ind2=\"0\">", xml);
                Assert.Contains("<subfield code=\"a\">Caf\u00E9 /</subfield>", xml);
                // In JSON the {dollar} mnemonic becomes a literal '$', and each subfield is an
                // object with a single key.
                Assert.Contains("\"subfields\":[{\"a\":\"Price $5.\"}]", File.ReadAllText(h + "out.json"));
                // MARCXML and JSON come back as the same UTF-8 records
                string back = Encoding.UTF8.GetString(File.ReadAllBytes(h + "xml.mrc"));
                // Leader/09 'a' marks these records as UTF-8. The byte comparison after it shows
                // the MARCXML route and the JSON route produce identical files.
                Assert.Equal('a', back[9]);
                Assert.Contains("\u001E10\u001FaCaf\u00E9 /", back.Normalize());
                Assert.Equal(File.ReadAllBytes(h + "xml.mrc"), File.ReadAllBytes(h + "json.mrc"));
            }
        }

        [Fact]
        public void MarcToolsRunsAFunctionListStylesheet()
        {
            using (var run = new ProgramRunner())
            {
                string mrc = MarcFile(run, "in.mrc");
                string h = run.Home + "/";
                // Functions are chosen here by their visible text rather than by index; these
                // entries run stylesheets instead of the engine's built-in conversions.
                string output = run.Run("click MarcToolsButton\n" +
                    "select cmbFunctionList MARC21 to Dublin Core (OAI-DC)\nset txtSource " + mrc + "\nset txtSave " + h + "dc.xml\nclick cmdExecute\nprint txtResults\n" +
                    "select cmbFunctionList Dublin Core (OAI-DC) to MARC21\nset txtSource " + h + "dc.xml\nset txtSave " + h + "dc.mrc\nclick cmdExecute\nprint txtResults\nquit\n");

                // Both stylesheet steps report the general "Records have been processed" line
                // instead of a record count.
                Assert.Equal(2, ProgramRunner.Count(output, "\nRecords have been processed in "));
                string dc = File.ReadAllText(h + "dc.xml").Normalize();
                // The Dublin Core values lose the ISBD punctuation: the title has no " /" and the
                // subject has no final period.
                Assert.Contains("<dc:title>Caf\u00E9</dc:title>", dc);
                Assert.Contains("<dc:subject>Coffee</dc:subject>", dc);
                string back = Encoding.UTF8.GetString(File.ReadAllBytes(h + "dc.mrc")).Normalize();
                Assert.Contains("\u001FaCaf\u00E9", back);
                Assert.Contains("\u001FaPrice $5", back);
                // On the way back from Dublin Core, the subject value ends at the field terminator
                // with no period restored.
                Assert.Contains("\u001FaCoffee\u001E", back);
            }
        }

        [Fact]
        public void MarcToolsEditRecordsOpensTheOutputInTheEditor()
        {
            using (var run = new ProgramRunner())
            {
                string mrc = MarcFile(run, "in.mrc");
                // cmdEditRecords is printed before the conversion runs, and is then clicked after
                // the conversion has written out.mrk.
                string output = run.Run("click MarcToolsButton\nprint cmdEditRecords\nset txtSource " + mrc + "\nset txtSave " + run.Home + "/out.mrk\nclick cmdExecute\n" +
                    "click cmdEditRecords\nprint EditForm\nquit\n");

                Assert.Contains("window: MarcEditor: out.mrk", output);
                Assert.Contains("closed: MarcTools", output);
                // Asserting only on the text after MarcTools closes keeps matches in the script's
                // earlier output from passing for the editor's contents.
                string editor = output.Substring(output.IndexOf("closed: MarcTools"));
                Assert.Contains("=245  10$aCaf{acute}e /$cA. Writer.", editor);
                Assert.Contains("=001  ocm2", editor);
            }
        }

        [Fact]
        public void XmlFunctionsListsAddsModifiesAndDeletesEntries()
        {
            using (var run = new ProgramRunner())
            {
                // a short line after a full one: its missing columns take the defaults
                run.Run("quit\n");
                // The earlier run that only quits leaves a function_list.dat in place to append
                // to. Long has all seven tab-separated columns, while Short has only the first
                // four.
                File.AppendAllText(run.UserData + "configs/function_list.dat", "Long\t/x/long.xsl\t2\t0\tyes\tyes\t1\nShort\t/x/short.xsl\t2\t0\n");
                // Mine is added with origin 1, final 2 and engine 1. Row 0 is then renamed, after
                // its old alias is printed, and row 1 is deleted. Selecting Mine in
                // cmbFunctionList after closing checks that the new entry reaches MARC Tools'
                // list.
                string output = run.Run("click MarcToolsButton\nclick mnuToolsEditXMLFunctions\nprint lstTable\n" +
                    "click cmdADd\nset txtAlias Mine\nset txtXSLT /x/mine.xsl\nselect rdOrigin 1\nselect rdFinal 2\nselect rdEngine 1\nclick cmdSave\n" +
                    "select lstTable 0\nclick cmdModify\nprint txtAlias\nset txtAlias First renamed\nclick cmdSave\n" +
                    "select lstTable 1\nclick cmdDelete\nprint lstTable\nclick cmdClose\nselect cmbFunctionList Mine\nquit\n");

                Assert.Contains("window: frmXMLFunctions\nMARC21 to MARCXML (engine)\nMARCXML to MARC21 (engine)\n", output);
                // The alias printed after cmdModify is row 0's name before the rename, which shows
                // the edit window loads the selected row.
                Assert.Contains("window: frmEditXMLFunctions\nMARC21 to MARCXML (engine)\n", output);
                Assert.DoesNotContain("error", output);
                string[] lines = File.ReadAllLines(run.UserData + "configs/function_list.dat");
                // Seven lines remain: four of the five starting entries after the deletion, then
                // Long, Short and Mine in the order they were appended.
                Assert.Equal(7, lines.Length);
                Assert.StartsWith("First renamed\t", lines[0]);
                Assert.DoesNotContain(lines, l => l.StartsWith("MARCXML to MARC21 (engine)"));
                // On save, Short's missing columns are written out: blanks in columns five and six
                // and 0 in the seventh.
                Assert.Equal("Short\t/x/short.xsl\t2\t0\t\t\t0", lines[5]);
                // The radio choices are stored as their indexes, and the two unset options are
                // written as "no".
                Assert.Equal("Mine\t/x/mine.xsl\t1\t2\tno\tno\t1", lines[6]);
                // The list printed after the deletion ends with the appended aliases, and cmdClose
                // then closes frmXMLFunctions.
                Assert.EndsWith("MARCXML to Dublin Core (OAI-DC)\nLong\nShort\nMine\nclosed: frmXMLFunctions\n", output.Replace("\r", ""));
            }
        }

        [Fact]
        public void MarcUtilitiesBatchConvertsAFolderWithEachFunction()
        {
            using (var run = new ProgramRunner())
            {
                string dir = Path.Combine(run.Home, "batch");
                Directory.CreateDirectory(dir);
                MarcFile(run, "batch/a.mrc");
                run.TempFile("batch/b.mrk", Records);
                // The three passes over one folder map index 0 to MARC→mnemonic on .mrc files,
                // index 1 to mnemonic→MARC on .mrk files, and index 2 to MARC→MARCXML. Each result
                // lands in processed_files under the source's base name with the new extension.
                string output = run.Run("click MarcToolsButton\nclick mnuToolsBatch\nset txtBatchSourceDir " + dir + "\n" +
                    "set txtBatchFileTypes .mrc\nselect cmbBatchFunction 0\nclick cmdBatchProcess\nprint txtBatchResults\n" +
                    "set txtBatchFileTypes .mrk\nselect cmbBatchFunction 1\nclick cmdBatchProcess\n" +
                    "set txtBatchFileTypes .mrc\nselect cmbBatchFunction 2\nclick cmdBatchProcess\n" +
                    "quit\n");
                Assert.Contains("Process has completed.", output);
                string done = dir + "/processed_files/";
                Assert.Contains("=245  10$aCaf{acute}e /$cA. Writer.", File.ReadAllText(done + "a.mrk"));
                // b.mrk holds the same text the engine compiled into a.mrc, so the batch compile
                // must match the engine's bytes exactly.
                Assert.Equal(File.ReadAllBytes(dir + "/a.mrc"), File.ReadAllBytes(done + "b.mrc"));
                Assert.Contains("<controlfield tag=\"001\">ocm2</controlfield>", File.ReadAllText(done + "a.xml"));

                // MARCXML => MARC over a folder that holds the XML
                Directory.CreateDirectory(run.Home + "/xml");
                // The XML is copied to a folder of its own, so the .xml pass reads only this file.
                File.Copy(done + "a.xml", run.Home + "/xml/a.xml");
                run.Run("click MarcToolsButton\nclick mnuToolsBatch\nset txtBatchSourceDir " + run.Home + "/xml\nset txtBatchFileTypes .xml\nselect cmbBatchFunction 3\nclick cmdBatchProcess\nquit\n");
                string back = Encoding.UTF8.GetString(File.ReadAllBytes(run.Home + "/xml/processed_files/a.mrc"));
                Assert.Contains("\u001Eocm2\u001E", back);
                // Each record ends with 0x1D, so two terminators mean both records came back from
                // the MARCXML.
                Assert.Equal(2, ProgramRunner.Count(back, "\u001D"));

                // A function list entry of four columns after one marked MARC-8: it writes UTF-8.
                File.AppendAllText(run.UserData + "configs/function_list.dat", "Long\t{XSLT}/OAIDCtoMARCXML.xsl\t2\t0\tyes\tno\t0\nShort\t{XSLT}/OAIDCtoMARCXML.xsl\t2\t0\n");
                Directory.CreateDirectory(run.Home + "/dc");
                // A one-title OAI Dublin Core document for the {XSLT} stylesheet entries to
                // convert.
                run.TempFile("dc/a.xml", "<oai_dc:dc xmlns:oai_dc=\"http://www.openarchives.org/OAI/2.0/oai_dc/\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:title>Caf\u00E9</dc:title></oai_dc:dc>");
                // Short is chosen by its alias, so the settings it runs with are its own four
                // columns rather than those of Long, the line before it.
                output = run.Run("click MarcToolsButton\nclick mnuToolsBatch\nset txtBatchSourceDir " + run.Home + "/dc\nset txtBatchFileTypes .xml\nselect cmbBatchFunction Short\nclick cmdBatchProcess\nprint txtBatchResults\nquit\n");
                // Byte 9 of the leader is 'a', the UTF-8 flag.
                Assert.Equal((byte)'a', File.ReadAllBytes(run.Home + "/dc/processed_files/a.mrc")[9]);
                Assert.Contains("Process has completed.", output);
            }
        }

        [Fact]
        public void MarcUtilitiesConvertsCharacterSets()
        {
            using (var run = new ProgramRunner())
            {
                string mrc = MarcFile(run, "in.mrc");
                string h = run.Home + "/";
                // The first conversion keeps the lists at their starting choices, which the result
                // line shows as MARC8 to UTF8. The second reverses it with origin 1 and final 0.
                // The third picks the 1252 target by its visible text.
                string output = run.Run("click MarcToolsButton\nclick mnuToolsCharacterConversions\n" +
                    "set txtCharConversionSource " + mrc + "\nset txtCharConversionSave " + h + "utf8.mrc\nclick cmdCharConversionProcess\nprint txtCharConversionResultsText\n" +
                    "select cmbCharConversionOrigEncoding 1\nselect cmbCharConversionFinalEncoding 0\n" +
                    "set txtCharConversionSource " + h + "utf8.mrc\nset txtCharConversionSave " + h + "marc8.mrc\nclick cmdCharConversionProcess\n" +
                    "select cmbCharConversionOrigEncoding 0\nselect cmbCharConversionFinalEncoding 1252 (Windows Latin 1)\n" +
                    "set txtCharConversionSource " + mrc + "\nset txtCharConversionSave " + h + "cp1252.mrc\nclick cmdCharConversionProcess\nprint txtCharConversionResultsText\nquit\n");

                Assert.Contains(mrc + " has been converted from MARC8 to UTF8 and output to file " + h + "utf8.mrc", output);
                Assert.Contains("has been converted from MARC8 to 1252 and output to file " + h + "cp1252.mrc", output);
                string utf8 = Encoding.UTF8.GetString(File.ReadAllBytes(h + "utf8.mrc"));
                // Leader/09 set to 'a' marks the converted record as UTF-8.
                Assert.Equal('a', utf8[9]);
                Assert.Contains("\u001FaCaf\u00E9 /", utf8.Normalize());
                // UTF-8 back to MARC-8 restores the engine's original file byte for byte, leader
                // flag and combining-mark order included.
                Assert.Equal(File.ReadAllBytes(mrc), File.ReadAllBytes(h + "marc8.mrc"));
                string cp = Latin1.GetString(File.ReadAllBytes(h + "cp1252.mrc"));
                Assert.Contains("\u001FaCaf\u00E9 /", cp);
                // the record length counts one byte for the é
                Assert.Equal('\u001D', cp[int.Parse(cp.Substring(0, 5)) - 1]);
            }
        }

        [Fact]
        public void MarcUtilitiesJoinsAndSplitsFiles()
        {
            using (var run = new ProgramRunner())
            {
                string one = MarcFile(run, "one.mrc");
                string two = MarcFile(run, "two.mrc");
                string h = run.Home + "/";
                // The two source paths are joined with '|' in one field. The joined file's four
                // records are then split at three per file.
                string output = run.Run("click MarcToolsButton\nclick mnuToolsMARCJoin\ncheck ckJoinIndividualFiles\n" +
                    "set txtJoinFiles2Join " + one + "|" + two + "\nset txtJoinSave " + h + "joined.mrc\nclick cmdJoinProcess\nprint txtJoinResults\n" +
                    "set txtSplitSource " + h + "joined.mrc\nset txtSplitSaveFolder " + h + "split\nset txtSplitRecsPerFile 3\nclick cmdSplitProcess\nprint txtSplitResultsText\nquit\n");

                Assert.Contains("Files have been joined to: " + h + "joined.mrc", output);
                byte[] joined = File.ReadAllBytes(h + "joined.mrc");
                // Both inputs come from the same records, so the joined file is exactly twice the
                // size of either one.
                Assert.Equal(2 * File.ReadAllBytes(one).Length, joined.Length);
                Assert.Contains("2 files have been generated.", output);
                Assert.Equal(3, ProgramRunner.MarcRecords(h + "split/msplit00000000.mrc"));
                // Split files are numbered from zero with eight digits, so four records at three
                // per file give one full file of 3 and a last file of 1.
                Assert.Equal(1, ProgramRunner.MarcRecords(h + "split/msplit00000001.mrc"));
            }
        }

        [Fact]
        public void MarcUtilitiesExportsDelimitedTextFromAFileAndAFolder()
        {
            using (var run = new ProgramRunner())
            {
                string mrc = MarcFile(run, "in.mrc");
                string dir = Path.Combine(run.Home, "folder");
                Directory.CreateDirectory(dir);
                File.Copy(mrc, dir + "/x.mrc");
                File.Copy(run.Home + "/records.mrk", dir + "/a.mrk");
                File.Copy(run.Home + "/records.mrk", dir + "/z.mrk");
                // Three columns are defined: 001, 245$a and leader position 06, with tab chosen as
                // the delimiter by its text. Batch mode then exports every .mrc file in the folder
                // to the same folder.
                string output = run.Run("click MarcToolsButton\nclick mnuToolsMARCJoin\nselect tbMARCUtilities 4\n" +
                    "set txtDelimitedSource " + mrc + "\nset txtDelimitedSave " + run.Home + "/export.txt\n" +
                    "set txtFieldDelimited 001\nclick cmdAddFieldDelimited\nset txtFieldDelimited 245\nset txtSubfieldDelimited a\nclick cmdAddFieldDelimited\n" +
                    "set txtFieldDelimited LDR/06\nclick cmdAddFieldDelimited\nset cmbDelimitedDelimiter tab\nselect cmdExportSettings Load Settings\n\nclick cmdDelimitedProcess\n" +
                    "check ckExportBatch\nset txtDelimitedSource " + dir + "\nset txtDelimitedSave " + dir + "\nset txtExportExtension .mrc\nclick cmdDelimitedProcess\n" +
                    // a blank extension takes every file, each read as what it is
                    "set txtExportExtension\nclick cmdDelimitedProcess\nquit\n");

                Assert.Contains("alert: Items have been exported to " + run.Home + "/export.txt", output);
                // The header shows LDR written as 000. The {dollar} mnemonic comes out as '$', and
                // the é is compared in form C after Normalize.
                string expected = "001\t245$a\t000/06\r\nocm1\tCaf\u00E9 /\ta\r\nocm2\tPrice $5.\ta\r\n";
                Assert.Equal(expected, File.ReadAllText(run.Home + "/export.txt").Normalize());
                // A batch export names each output after its source, adding "_export.txt" to the
                // base name.
                Assert.Equal(expected, File.ReadAllText(dir + "/x_export.txt").Normalize());
                Assert.Equal(expected, File.ReadAllText(dir + "/a_export.txt").Normalize());
                // With the extension blank, the mnemonic files are read as text records and give
                // the same rows as the binary file.
                Assert.Equal(expected, File.ReadAllText(dir + "/z_export.txt").Normalize());
            }
        }

        [Fact]
        public void UnimarcConvertsMarc21AndBack()
        {
            using (var run = new ProgramRunner())
            {
                string mrc = MarcFile(run, "in.mrc");
                string h = run.Home + "/";
                // rdMARC21 converts MARC 21 to UNIMARC, and rdUnimarc converts UNIMARC back, with
                // the first step's output as the second step's input.
                string output = run.Run("click MarcToolsButton\nclick mnuToolsUnimarc\n" +
                    "set txtSource " + mrc + "\nset txtDest " + h + "uni.mrc\ncheck rdMARC21\nclick cmdProcess\n" +
                    "set txtSource " + h + "uni.mrc\nset txtDest " + h + "back.mrc\ncheck rdUnimarc\nclick cmdProcess\nquit\n");

                Assert.Equal(2, ProgramRunner.Count(output, "alert: 2 records have been processed."));
                string uni = Encoding.UTF8.GetString(File.ReadAllBytes(h + "uni.mrc")).Normalize();
                // Leader positions 20-23 of the UNIMARC record read "450 " rather than MARC 21's
                // "4500".
                Assert.Equal("450 ", uni.Substring(20, 4));
                // The title field keeps the first indicator 1 with a blank second. The statement
                // of responsibility moves to $f, and the " /" and the final period are dropped.
                Assert.Contains("\u001E1 \u001FaCaf\u00E9\u001FfA. Writer\u001E", uni);
                string back = Encoding.UTF8.GetString(File.ReadAllBytes(h + "back.mrc")).Normalize();
                // Characters 24-59 are the first three directory entries, so 245 must be among the
                // first three tags after the return trip.
                Assert.Contains("245", back.Substring(24, 36));
                Assert.Contains("\u001FaPrice $5", back);
            }
        }

        [Fact]
        public void ConsoleConvertsBothWaysAndPrintsUsage()
        {
            using (var run = new ProgramRunner())
            {
                string mrk = run.TempFile("in.mrk", Records);
                string h = run.Home + "/";
                // An empty script with -s and -d runs the console mode. The same two switches
                // compile the mnemonic file and then break the binary one back, each printing a
                // count line.
                string made = run.Run("", "-s", mrk, "-d", h + "out.mrc");
                string broken = run.Run("", "-s", h + "out.mrc", "-d", h + "out.mrk");
                string usage = run.Run("", "-h");

                Assert.Equal("2 records processed.", made.Trim());
                Assert.Equal("2 records processed.", broken.Trim());
                Assert.Contains("\u001E10\u001FaCaf\u00E2e /", Latin1.GetString(File.ReadAllBytes(h + "out.mrc")));
                Assert.Contains("=245  00$aPrice {dollar}5.\r\n", File.ReadAllText(h + "out.mrk"));
                Assert.Contains("Usage: MacMarcEdit.exe -s SOURCE -d DEST", usage);
            }
        }
    }
}

/*
 * Runs the program through ProgramRunner against the ServiceRunner services and checks the linked
 * data features by the files and printed output they leave. Nearly every test first calls Local so
 * the user folder and a matching profile exist; the OCLC test instead starts once and edits the
 * settings. Each test then drives the windows with a script of click, set, check, select and print
 * lines. Expected URIs are built from svc.BaseUrl, so they follow whatever address the services
 * listen on.
 */
using System.IO;
using System.Text;
using Xunit;

namespace MacMarcEdit.Tests
{
    /// <summary>
    /// Linked data against the id.loc.gov/FAST/VIAF stand-in of stubs/Services: Build Links (files,
    /// the editor, a task step), Validate Headings and the service check, run as a user runs them.
    /// </summary>
    public class LinkedDataTests
    {
        /// <summary>
        /// Two mnemonic records separated by a blank line, where a backslash is a blank indicator.
        /// rec1 holds one subject in both its LC form (ind2 0) and its FAST form (ind2 7, $2fast).
        /// rec2 holds one heading as both a 651 and a 710, and Dragons, which must come back
        /// without a URI.
        /// </summary>
        const string Records =
            "=LDR  00000nam  2200000 a 4500\n=001  rec1\n=100  1\\$aClemens, Samuel Langhorne,$d1835-1910.\n=245  14$aThe innocents abroad /$cMark Twain.\n" +
            "=650  \\0$aWhales.\n=650  \\7$aWhales.$2fast\n=700  1\\$aMelville, Herman,$d1819-1891.\n\n" +
            "=LDR  00000nam  2200000 a 4500\n=001  rec2\n=110  2\\$aHarper & Brothers.\n=245  10$aNobody /$cNobody.\n" +
            "=651  \\0$aUnited States$xHistory$yCivil War, 1861-1865.\n=650  \\0$aDragons.\n=651  \\0$aNantucket Island (Mass.)\n=710  1\\$aNantucket Island (Mass.)\n\n";

        // The settings of a first start, then a profile whose collections are the stand-in's (and a
        // collection nobody answers). It is padded to the length of the shipped one, as Build Links
        // replaces a profile of another length with the shipped copy.
        static string Local(ProgramRunner run, ServiceRunner svc)
        {
            // A script of quit alone starts and closes the program so the first-start settings
            // exist; without the shipped profile, FileInfo below would throw when its length is
            // read.
            run.Run("quit\n");
            string sProfile = run.UserData + "configs/linked_data_profile.xml";
            // Each entry is name, label and URI, in the order the service check prints them; the
            // last points at port 1 on the loopback address, which the service check test expects
            // to be reported unavailable.
            string[][] collections = {
                new[] { "LC names", "lcnaf", svc.BaseUrl + "authorities/names/" }, new[] { "LC subjects", "lcsh", svc.BaseUrl + "authorities/subjects/" },
                new[] { "FAST", "fast", svc.BaseUrl + "fast/" }, new[] { "VIAF", "viaf", svc.BaseUrl + "viaf/" }, new[] { "Gone", "gone", "http://127.0.0.1:1/gone/" } };
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<marcedit_linked_data_profile><collections>\n");
            foreach (string[] c in collections)
            {
                sb.Append("<collection><name>" + c[0] + "</name><label>" + c[1] + "</label><uri>" + c[2] + "</uri></collection>\n");
            }
            sb.Append("</collections></marcedit_linked_data_profile>\n");
            // The built profile may not be longer than the shipped file, and PadRight adds
            // trailing spaces up to that length: a 900-character profile against a 1000-byte file
            // gets 100 spaces after the closing tag, and its ASCII text keeps chars and bytes
            // equal.
            int iLength = (int)new FileInfo(sProfile).Length;
            Assert.True(sb.Length <= iLength);
            File.WriteAllText(sProfile, sb.ToString().PadRight(iLength));
            // The Validate Headings and service check tests call Local only for its profile and
            // ignore the returned path.
            return run.TempFile("in.mrk", Records);
        }

        [Fact]
        public void BuildLinksAddsUrisToAFileAndToTheEditorWithSpecialUndo()
        {
            using (var svc = ServiceRunner.Services())
            using (var run = new ProgramRunner())
            {
                string records = Local(run, svc);
                // Only ckLCID is checked, yet the FAST heading below still gains a URI; the run
                // must end with the Finished Processing alert.
                string output = run.Run("click mnuToolsBuildLinks\nset txtSource " + records + "\nset txtSave " + run.Home + "/out.mrk\ncheck ckLCID\nclick cmdProcess\nquit\n");
                Assert.Contains("alert: Finished Processing", output);
                string names = svc.BaseUrl + "authorities/names/", subjects = svc.BaseUrl + "authorities/subjects/";
                // Carriage returns are dropped so the expectations can use bare newlines whatever
                // line ending the program writes.
                string result = File.ReadAllText(run.Home + "/out.mrk").Replace("\r", "");
                // A variant name finds its authority; LC subjects by ind2 0, FAST by ind2 7.
                Assert.Contains("=100  1\\$aClemens, Samuel Langhorne,$d1835-1910.$0" + names + "n79021164\n", result);
                Assert.Contains("=650  \\0$aWhales.$0" + subjects + "sh85146352\n=650  \\7$aWhales.$2fast$0" + svc.BaseUrl + "fast/fst01170012\n", result);
                Assert.Contains("=700  1\\$aMelville, Herman,$d1819-1891.$0" + names + "n79006936\n", result);
                Assert.Contains("=110  2\\$aHarper & Brothers.$0" + names + "n79081556\n", result);
                Assert.Contains("=651  \\0$aUnited States$xHistory$yCivil War, 1861-1865.$0" + subjects + "sh85140201\n", result);
                Assert.Contains("=650  \\0$aDragons.\n", result);
                // A heading that is both a name and a subject: a subject's URI for the 651, a name's for the 710.
                Assert.Contains("=651  \\0$aNantucket Island (Mass.)$0" + subjects + "sh85089994\n=710  1\\$aNantucket Island (Mass.)$0" + names + "n79038447\n", result);

                // A second run with the records path as an argument and no save path: the links go
                // into the open editor, as the following print of rEdit shows, and Special Undo is
                // then printed to show the text restored.
                output = run.Run("click mnuToolsBuildLinks\nprint txtSource\ncheck ckLCID\nclick cmdProcess\nprint rEdit\nclick mnuEditSpecialUndo\nprint rEdit\nquit\n", records);
                // Splitting on the window's close message separates what was printed before Build
                // Links closed (parts[0]) from the editor prints after it (parts[1]), which hold
                // the linked text followed by the undone text.
                string[] parts = output.Split(new[] { "closed: frmBuildLinks" }, System.StringSplitOptions.None);
                Assert.Contains("[MarcEditor]\n", parts[0]);
                Assert.Contains("=110  2\\$aHarper & Brothers.$0" + names + "n79081556\n", parts[1]);
                // Dragons lies in the last record, so the first =LDR after it starts the undone
                // print; blank lines are collapsed on both sides so the comparison ignores how the
                // print separates records.
                int iUndo = parts[1].IndexOf("=LDR", parts[1].IndexOf("=650  \\0$aDragons."));
                Assert.Contains(Records.Replace("\n\n", "\n"), parts[1].Substring(iUndo).Replace("\n\n", "\n"));
            }
        }

        [Fact]
        public void BuildLinksOptionsChooseTheLookups()
        {
            using (var svc = ServiceRunner.Services())
            using (var run = new ProgramRunner())
            {
                string records = Local(run, svc);
                // The rules file names the looked-up fields: 100 by $a and $d, 370 by $c, and 650
                // by $a with ind2 0 mapped to lcsh, leaving other 650 indicators to
                // auto-detection.
                string rules = run.TempFile("rules.xml", "<marcedit_linked_data_profile><rules><field tag=\"100\" subfields=\"ad\"/><field tag=\"370\" subfields=\"c\"/>" +
                    "<field tag=\"650\" subfields=\"a\"><ind2 value=\"0\">lcsh</ind2></field></rules></marcedit_linked_data_profile>");
                // One record with a name, a 370, a 650 whose ind2 4 no rule names, and a 650 with
                // ind2 0.
                string options = run.TempFile("options.mrk", "=LDR  00000nam  2200000 a 4500\n=001  o1\n=100  1\\$aMelville, Herman,$d1819-1891.\n=370  \\\\$cUnited States.\n" +
                    "=650  \\4$aWhaling.\n=650  \\0$aWhales.\n\n");
                // An empty script with -s and -d converts the mnemonic Records into the MARC file
                // the third run reads.
                run.Run("", "-s", records, "-d", run.Home + "/in.mrc");
                // Opens Build Links and sets the rules and source; the first two runs share it and
                // add their own save path and options.
                string open = "click mnuToolsBuildLinks\nset txtRules " + rules + "\nset txtSource " + options + "\n";
                // Three runs in one session: VIAF alone; LC ids with VIAF restricted to LC (NACO),
                // 3xx fields and subject detection; and the MARC file with ckLimit on and entry 1
                // of cmbLimitIDs chosen.
                run.Run(open + "set txtSave " + run.Home + "/viaf.mrk\ncheck ckdVIAF\nclick cmdProcess\n" +
                    open + "set txtSave " + run.Home + "/lc.mrk\ncheck ckLCID\ncheck ckdVIAF\nset cmbViafID LC (NACO)\ncheck ckProcess3xx\ncheck ckAutoDetect\nclick cmdProcess\n" +
                    "click mnuToolsBuildLinks\nset txtSource " + run.Home + "/in.mrc\nset txtSave " + run.Home + "/out.mrc\ncheck ckLCID\ncheck ckLimit\nselect cmbLimitIDs 1\nclick cmdProcess\nquit\n");
                // VIAF alone (all sources): the name's cluster, no LC ids, 3xx and unnamed ind2 left alone.
                Assert.Equal("=LDR  00000nam  2200000 a 4500\n=001  o1\n=100  1\\$aMelville, Herman,$d1819-1891.$0" + svc.BaseUrl + "viaf/27068555\n=370  \\\\$cUnited States.\n" +
                    "=650  \\4$aWhaling.\n=650  \\0$aWhales.\n\n", File.ReadAllText(run.Home + "/viaf.mrk"));
                // LC ids, 3xx and subject detection on; VIAF from LC (NACO) only, which has no such cluster.
                Assert.Equal("=LDR  00000nam  2200000 a 4500\n=001  o1\n=100  1\\$aMelville, Herman,$d1819-1891.$0" + svc.BaseUrl + "authorities/names/n79006936\n" +
                    "=370  \\\\$cUnited States.$0" + svc.BaseUrl + "authorities/names/n78095330\n=650  \\4$aWhaling.$0" + svc.BaseUrl + "authorities/subjects/sh85146375\n" +
                    "=650  \\0$aWhales.$0" + svc.BaseUrl + "authorities/subjects/sh85146352\n\n", File.ReadAllText(run.Home + "/lc.mrk"));
                // MARC in and out, limited to LC subjects: neither LC names nor FAST is asked.
                run.Run("", "-s", run.Home + "/out.mrc", "-d", run.Home + "/out.mrk");
                // Converting back lets the MARC output be checked as mnemonic text.
                string result = File.ReadAllText(run.Home + "/out.mrk").Replace("\r", "");
                Assert.Contains("=100  1\\$aClemens, Samuel Langhorne,$d1835-1910.\n", result);
                Assert.Contains("=650  \\0$aWhales.$0" + svc.BaseUrl + "authorities/subjects/sh85146352\n=650  \\7$aWhales.$2fast\n", result);
                Assert.Contains("=651  \\0$aUnited States$xHistory$yCivil War, 1861-1865.$0" + svc.BaseUrl + "authorities/subjects/sh85140201\n", result);
            }
        }

        [Fact]
        public void BuildLinksAddsTheOclcWorkIdOfAKnownNumber()
        {
            using (var svc = ServiceRunner.Services())
            using (var run = new ProgramRunner())
            {
                // A bare start creates the settings that EditConfig changes next.
                run.Run("quit\n");
                // The IsValidate element is kept and classify_host is added after it, pointing at
                // the services without the trailing slash of BaseUrl.
                run.EditConfig("<IsValidate>0</IsValidate>", "<IsValidate>0</IsValidate><classify_host>" + svc.BaseUrl.TrimEnd('/') + "</classify_host>");
                // The 758 the program is expected to write, missing only the work number that ends
                // its $1.
                string work = "=758  \\\\$4http://rdaregistry.info/Elements/m/P30135$aHas work manifested$1http://worldcat.org/entity/work/id/";
                // w1's number carries an ocm prefix that the expected 758 drops (12345), w2 has a
                // number with no known work, and w3 already has its 758.
                string source = run.TempFile("w.mrk", "=LDR  00000nam  2200000 a 4500\n=001  w1\n=035  \\\\$a(OCoLC)ocm12345\n=245  10$aKnown.\n=830  \\0$aSeries.\n\n" +
                    "=LDR  00000nam  2200000 a 4500\n=001  w2\n=035  \\\\$a(OCoLC)999\n=245  10$aUnknown.\n\n" +
                    "=LDR  00000nam  2200000 a 4500\n=001  w3\n=035  \\\\$a(OCoLC)823520553\n" + work + "823520553\n\n");
                // txtOCLCNumb names where the OCLC number is read, the 035 field's $a.
                run.Run("click mnuToolsBuildLinks\nset txtSource " + source + "\nset txtSave " + run.Home + "/w.out.mrk\ncheck ckOCLCWorkID\nset txtOCLCNumb 035$a\nclick cmdProcess\nquit\n");
                // Known: the work URI before the 8xx; unknown: nothing; already there: not again.
                Assert.Equal("=LDR  00000nam  2200000 a 4500\n=001  w1\n=035  \\\\$a(OCoLC)ocm12345\n=245  10$aKnown.\n" + work + "12345\n=830  \\0$aSeries.\n\n" +
                    "=LDR  00000nam  2200000 a 4500\n=001  w2\n=035  \\\\$a(OCoLC)999\n=245  10$aUnknown.\n\n" +
                    "=LDR  00000nam  2200000 a 4500\n=001  w3\n=035  \\\\$a(OCoLC)823520553\n" + work + "823520553\n\n", File.ReadAllText(run.Home + "/w.out.mrk").Replace("\r", ""));
            }
        }

        [Fact]
        public void LinkedDataTaskStepIsBuiltInTheTaskEditorAndRun()
        {
            using (var svc = ServiceRunner.Services())
            using (var run = new ProgramRunner())
            {
                string records = Local(run, svc);
                // The task list holds one task, Linked, whose steps are in task0.txt, separated by
                // a tab.
                File.WriteAllText(run.UserData + "macros/_tasks.txt", "Linked\ttask0.txt\t\n");
                // The task file holds only its description line, so the Linked Data step must come
                // from the script.
                File.WriteAllText(run.UserData + "macros/task0.txt", "#DESCRIPTION#links\n");
                // Opens Manage Tasks, edits task 0 and picks entry 11 of the command list, which
                // the window title check shows is the Linked Data step. It checks LC ids, saves,
                // then runs the task from the task menu on the editor's records.
                string output = run.Run("click mnuToolsManageTasks\nselect TaskListTableView 0\nclick rdEditSelectedTask\nselect cmbTaskCommand 11\nclick cmdTaskAdd\n" +
                    "check ckLCID\nclick cmdProcess\nclick cmdSave\nselect mnuTaskMenu 0\nprint txtResultsView\nprint rEdit\nquit\n", records);
                Assert.Contains("window: Task Edit: Linked Data Task", output);
                // The step is appended as one tab-separated LINKEDDATA line after the description,
                // which is kept as written.
                Assert.Equal("#DESCRIPTION#links\nLINKEDDATA\t1\t0\t0\t0\t001\t0\n", File.ReadAllText(run.UserData + "macros/task0.txt"));
                Assert.Contains("Linked Data Task has been completed.", output);
                Assert.Contains("=100  1\\$aClemens, Samuel Langhorne,$d1835-1910.$0" + svc.BaseUrl + "authorities/names/n79021164\n", output);
                Assert.Contains("=651  \\0$aUnited States$xHistory$yCivil War, 1861-1865.$0" + svc.BaseUrl + "authorities/subjects/sh85140201\n", output);
            }
        }

        [Fact]
        public void ValidateHeadingsReportsCorrectsAddsUrisWritesAuthoritiesAndExtracts()
        {
            using (var svc = ServiceRunner.Services())
            using (var run = new ProgramRunner())
            {
                // Local is called for its profile alone; the records come from vh.mrk below.
                Local(run, svc);
                // v2's last field has no newline after it, which the second run below relies on.
                string source = run.TempFile("vh.mrk", "=LDR  00000nam a2200000 a 4500\n=001  v1\n=100  1\\$aBell, Currer,$d1816-1855.\n=245  10$aJane Eyre.\n=650  \\0$aWhales.\n" +
                    "=700  1\\$aMelville, Herman,$d1819-1891.\n\n" +
                    "=LDR  00000nam a2200000 a 4500\n=001  v2\n=100  1\\$aNobody, Jane.\n=245  10$aNo such book.\n=650  \\0$aDragons.\n=500  \\\\$aA note.");
                // Authorizes 1xx and 6xx, corrects variants, adds URIs and writes brief
                // authorities to auth.mrk. It then prints the report, closes it, prints the
                // corrected editor and extracts the flagged records.
                string output = run.Run("click mnuReportsValidateHeadings\ncheck ckAuthorize1xx\ncheck ckAuthorize6xx\ncheck ckCorrectVariants\ncheck ckAddUris\n" +
                    "check ckGenerateBriefAuthorities\nset txtAuthorities " + run.Home + "/auth.mrk\nclick cmdProcess\nprint txtResultsView\nclick cmdClose\nprint rEdit\n" +
                    "click cmdExtract\nprint rEdit\nquit\n", source);
                string names = svc.BaseUrl + "authorities/names/";
                // The one invalid record is v2, holding both unfound headings, as the extract
                // check below confirms; v1's variant is counted separately.
                Assert.Contains("Total Records: 2\nRecords with Invalid Headings: 1\n", output);
                Assert.Contains("1xx Variants Found: 1\n", output);
                Assert.Contains("Term in Record: Bell, Currer, 1816-1855\nLC Preferred Term: Brontë, Charlotte, 1816-1855\nURL: " + names + "n80126288\n", output);
                // Nobody, Jane is a 1xx, so it is not only reported but given a brief authority;
                // Dragons, a 6xx, is only reported.
                Assert.Contains("Heading not found for: Nobody, Jane\nHeading automatically generate for: Nobody, Jane\nHeading not found for: Dragons\n", output);
                // The editor's records: the variant corrected from the authority, URIs added.
                string result = output.Substring(output.IndexOf("closed: frmResults"));
                // The corrected heading takes the authority's form, so the record's closing period
                // after the dates is gone.
                Assert.Contains("=100  1\\$aBrontë, Charlotte,$d1816-1855$0" + names + "n80126288\n", result);
                Assert.Contains("=650  \\0$aWhales.$0" + svc.BaseUrl + "authorities/subjects/sh85146352\n=700  1\\$aMelville, Herman,$d1819-1891.$0" + names + "n79006936\n", result);
                Assert.Contains("=650  \\0$aDragons.\n", result);
                // The brief authority has indicators 1 and 0 and a 670 citing the heading with the
                // record's title in $b.
                Assert.Contains("=100  10$aNobody, Jane.\n=670  \\\\$aNobody, Jane. $bNo such book.\n", File.ReadAllText(run.Home + "/auth.mrk"));
                // Extract: the flagged record alone, in a new editor.
                string extracted = output.Substring(output.LastIndexOf("window: MarcEditor"));
                Assert.Contains("=001  v2\n", extracted);
                Assert.DoesNotContain("=001  v1", extracted);
                Assert.Contains("alert: Files have been extracted", extracted);
                // From the main window, on the file as given (no corrections, so not rewritten): the last
                // record's last line, with no blank line after it, is extracted too.
                output = run.Run("click mnuToolsValidateHeadings\nset txtSource " + source + "\ncheck ckAuthorize6xx\nclick cmdProcess\nclick cmdExtract\nprint rEdit\nquit\n");
                Assert.Contains("=650  \\0$aDragons.\n=500  \\\\$aA note.\n", output.Substring(output.LastIndexOf("window: MarcEditor")));
            }
        }

        [Fact]
        public void VariantsAreCorrectedThroughTheStylesheetOfTheSettings()
        {
            using (var svc = ServiceRunner.Services())
            using (var run = new ProgramRunner())
            {
                Local(run, svc);
                // A text-output stylesheet that writes each 110 as a mnemonic line of its first
                // subfield followed by (mine) and a newline, so a correction made through it can
                // be recognised.
                string xsl = run.TempFile("mine.xsl", "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" xmlns:marc=\"http://www.loc.gov/MARC21/slim\">" +
                    "<xsl:output method=\"text\"/><xsl:template match=\"/\"><xsl:for-each select=\"//marc:datafield[@tag='110']\">=110  2\\$a<xsl:value-of select=\"marc:subfield\"/> (mine)&#10;</xsl:for-each></xsl:template></xsl:stylesheet>");
                // The settings' path to the mnemonic stylesheet is swapped for this file's path.
                run.EditConfig("{XSLT}/MARC21slimMnemonic.xsl", xsl);
                // Harper and Brothers is a variant of the authorized Harper & Brothers that the
                // first test links.
                string source = run.TempFile("vh.mrk", "=LDR  00000nam  2200000 a 4500\n=001  v1\n=110  2\\$aHarper and Brothers.\n=245  10$aA title.\n\n");
                run.Run("click mnuToolsValidateHeadings\nset txtSource " + source + "\ncheck ckAuthorize1xx\ncheck ckCorrectVariants\nclick cmdProcess\nquit\n");
                // The source file itself is rewritten: the authorized form, without its period
                // since the stylesheet copies the subfield text, plus the stylesheet's marker.
                Assert.Contains("=110  2\\$aHarper & Brothers (mine)\n", File.ReadAllText(source));
            }
        }

        [Fact]
        public void CheckLinkedDataServicesReportsEachCollection()
        {
            using (var svc = ServiceRunner.Services())
            using (var run = new ProgramRunner())
            {
                Local(run, svc);
                // The service check, from the shared menu, pings each collection of the profile
                // written by Local.
                string output = run.Run("click mnuSharedLinkedDataService\nprint txtResultsView\nquit\n");
                Assert.Contains("alert: Service Pings have been completed.", output);
                // Lines follow the profile's order, each name followed by five dots and its
                // status; Gone is the one unavailable.
                Assert.Contains("LC names.....online.\nLC subjects.....online.\nFAST.....online.\nVIAF.....online.\nGone.....appears unavailable.\n", output);
            }
        }
    }
}

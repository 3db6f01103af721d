/*
 * Runs the OCLC windows and Preferences against ServiceRunner.Services. Settings must come first
 * in each test: its first run creates the config, EditConfig then points the metadata, classify,
 * FAST and search hosts at the service, and with keys it saves them through Preferences. The
 * windows are then driven by scripts, and the results are checked in the printed output, the
 * config, the written MARC files or, through IsHeld, by asking the service directly for a
 * holding's state.
 */
using System;
using System.IO;
using System.Net;
using Xunit;

namespace MacMarcEdit.Tests
{
    /// <summary>The OCLC windows against stubs/Services' WorldCat Metadata, Search, Classify and FAST.</summary>
    public class OclcTests
    {
        /// <summary>
        /// Opens Preferences and fills the key fields without pressing OK, so callers can either
        /// save or go on with other buttons.
        /// </summary>
        const string Keys = "click cmdPreferences\nset txtOCLCSearchKey skey\nset txtOCLCMetadataKey mkey\nset txtOCLCSecretKey secret\n" +
            "set txtPrincipalID pid\nset txtPrincipalDNS pidns\nset txtOCLCInstitutionalCode 128807\n";

        // Points the OCLC clients at the stand-in; with keys, saves them through Preferences.
        static void Settings(ProgramRunner run, ServiceRunner svc, bool keys)
        {
            run.Run("quit\n");
            // The trailing slash is trimmed so that joined paths such as the search URL do not get
            // a double slash.
            string host = svc.BaseUrl.TrimEnd('/');
            // Replaces the IsValidate element with itself followed by the host elements, which
            // inserts them without removing anything from the config.
            run.EditConfig("<IsValidate>0</IsValidate>", "<IsValidate>0</IsValidate><metadata_host>" + host +
                "</metadata_host><classify_host>" + host + "</classify_host><fast_host>" + host + "</fast_host><search_url>" + host +
                "/webservices/catalog/search/worldcat/sru</search_url>");
            if (keys)
            {
                run.Run(Keys + "click cmdOk\nquit\n");
            }
        }

        static bool IsHeld(ServiceRunner svc, string number)
        {
            using (WebClient client = new WebClient())
            {
                // This header names clientId mkey, the same metadata key that Keys enters.
                client.Headers["Authorization"] = "http://www.worldcat.org/wskey/v2/hmac/v1 clientId=\"mkey\"";
                // True only when the response text contains "isHoldingSet":true; an error status
                // from the service makes DownloadString throw and fails the test.
                return client.DownloadString(svc.BaseUrl + "ih/checkholdings?inst=128807&oclcNumber=" + number).Contains("\"isHoldingSet\":true");
            }
        }

        [Fact]
        public void PreferencesValidateTheKeysAndGetTheHoldingCodes()
        {
            using (var svc = ServiceRunner.Services())
            using (var run = new ProgramRunner())
            {
                // No keys are saved, so the OCLC menu starts disabled.
                Settings(run, svc, false);
                // After the disabled click, keys are entered and codes fetched for 128807 before
                // validating and saving; a second Preferences run then asks for institution 999.
                string output = run.Run("click mnuOCLC\n" + Keys + "click cmdOCLCGetCodes\nprint txtOCLCHoldingsCode\nclick cmdOCLCValidateKeys\nclick cmdOk\n" +
                    "click cmdPreferences\nset txtOCLCInstitutionalCode 999\nclick cmdOCLCGetCodes\nquit\n");
                Assert.Contains("error: mnuOCLC is disabled", output);
                // MAIN is the holdings code printed for institution 128807.
                Assert.Contains("\nMAIN\n", output.Replace("\r", ""));
                Assert.Contains("alert: Congratulations!  Your OCLC Search API Key was validated.", output);
                Assert.Contains("alert: Congratulations!  Your OCLC Metadata API Key was validated.", output);
                Assert.Contains("alert: An error has occurred: \nThe remote server returned an error: (404) Not Found.", output.Replace("\r", ""));
                Assert.Contains("Institution 999 not found", output);
                string config = File.ReadAllText(run.Config);
                // Validating the keys and pressing OK stores IsValidate 1 and the holdings code.
                Assert.Contains("<IsValidate>1</IsValidate>", config);
                Assert.Contains("<holdingscode>MAIN</holdingscode>", config);
                // A fresh start with validated keys leaves the menu enabled.
                Assert.DoesNotContain("disabled", run.Run("click mnuOCLC\nquit\n"));
            }
        }

        [Fact]
        public void BulkDownloadWritesTheRecordsAndReportsAMissingNumber()
        {
            using (var svc = ServiceRunner.Services())
            using (var run = new ProgramRunner())
            {
                Settings(run, svc, true);
                // The blank line between the two numbers is skipped, so two numbers give two
                // records.
                string list = run.TempFile("numbers.txt", "ocm12345\n\n823520553\n");
                // Of the three numbers, 999 is reported as not found and only one record is
                // written.
                string missing = run.TempFile("missing.txt", "ocm12345\n999\n823520553\n");
                string mrc = run.TempFile("out.mrc");
                string mrc2 = run.TempFile("out2.mrc");
                string output = run.Run("click mnuOCLCDownloader\nset txtSource " + list + "\nset txtSave " + mrc + "\nclick cmdDownload\n" +
                    "click mnuOCLCDownloader\nset txtSource " + missing + "\nset txtSave " + mrc2 + "\nclick cmdDownload\nquit\n");
                Assert.Contains("alert: Process has completed.", output);
                Assert.Equal(2, ProgramRunner.MarcRecords(mrc));
                Assert.Contains("Keeping digital collections /", File.ReadAllText(mrc));
                Assert.Contains("American studies quarterly.", File.ReadAllText(mrc));
                Assert.Contains("Record not found", output);
                Assert.Equal(1, ProgramRunner.MarcRecords(mrc2));
            }
        }

        [Fact]
        public void UpdateHoldingsSetsAndDeletesFromMarcMnemonicAndList()
        {
            using (var svc = ServiceRunner.Services())
            using (var run = new ProgramRunner())
            {
                Settings(run, svc, true);
                string mrc = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "testdata", "oclc", "holdings.mrc");
                string mrk = run.TempFile("again.mrk", "=LDR  00000nam  2200000 a 4500\n=001  ocm12345\n=245  10$aBuilding.\n\n");
                string list = run.TempFile("list.txt", "ocm12345\nocn54321\n");
                string none = run.TempFile("none.mrk", "=LDR  00000nam  2200000 a 4500\n=245  10$aNo number.\n\n");
                // Opens the holdings window with the institution and schema, shared by every run
                // below.
                const string open = "click mnuOCLCRecordsHoldings\nset txtInst 128807\nset cmbSchema Library of Congress\n";
                string output = run.Run(open + "check rdHoldings\nset txtSource " + mrc + "\nclick cmdProcess\nquit\n");
                Assert.Contains("alert: Holdings data has been processed.", output);
                // Both numbers from holdings.mrc are now held, as the service reports.
                Assert.True(IsHeld(svc, "12345") && IsHeld(svc, "54321"));
                // Setting a holding again is refused, and the log is shown.
                output = run.Run(open + "check rdHoldings\nset txtSource " + mrk + "\nclick cmdProcess\nprint txtResultsView\nquit\n");
                Assert.Contains("window: frmResults", output);
                Assert.Contains("409", output);
                Assert.Contains("Trying to set hold while holding already exists", output);
                // The list deletes both holdings; none.mrk has no 001, so the second process finds
                // no numbers.
                output = run.Run(open + "check rdDeleteHoldings\nset txtSource " + list + "\nclick cmdProcess\n" + open + "set txtSource " + none + "\nclick cmdProcess\nquit\n");
                Assert.Contains("alert: Holdings data has been processed.", output);
                Assert.Contains("alert: No record numbers were found to process.", output);
                Assert.False(IsHeld(svc, "12345") || IsHeld(svc, "54321"));
            }
        }

        [Fact]
        public void ClassifyAddsCallNumbersCuttersAndFastHeadingsInTheEditor()
        {
            using (var svc = ServiceRunner.Services())
            using (var run = new ProgramRunner())
            {
                // No keys are needed for classification, only the hosts.
                Settings(run, svc, false);
                // Found by OCLC number, by ISBN (two works: the first is taken), ISSN, the second of two UPCs, LCCN (with a
                // 776's after it), the second of two 010 $z (subfield z matching) and standard number (after an unknown OCLC
                // number); no blank line ends the last.
                string mrk = run.TempFile("c.mrk",
                    "=LDR  00000nam  2200000 a 4500\n=001  ocm12345\n=008  050412s2005    nyu           001 0 eng  \n=100  1\\$aMarlowe, Edith.\n=245  10$aKeeping digital collections.\n=700  1\\$aSomeone.\n\n" +
                    "=LDR  00000nam  2200000 a 4500\n=008  050412s1999    nyu           001 0 eng  \n=020  \\\\$a9780000000002\n=245  10$aSongs of the sea.\n\n" +
                    "=LDR  00000cas  2200000 a 4500\n=022  \\\\$a1234-5679\n=245  00$aAmerican studies quarterly.\n=650  \\0$aHistory.\n\n" +
                    "=LDR  00000njm  2200000 a 4500\n=024  1\\$a011111111110\n=024  1\\$a012345678905\n=245  00$aSea songs.\n\n" +
                    "=LDR  00000nam  2200000 a 4500\n=010  \\\\$a2005012345\n=245  00$aBy LCCN.\n=776  08$w(DLC)99999999\n\n" +
                    "=LDR  00000nam  2200000 a 4500\n=020  \\\\$a9999999999\n=245  00$aUnknown.\n\n" +
                    "=LDR  00000nam  2200000 a 4500\n=010  \\\\$z99999\n=010  \\\\$z12345\n=245  00$aCancelled numbers.\n\n" +
                    "=LDR  00000nam  2200000 a 4500\n=001  ocm99999\n=020  \\\\$a012345678905\n=245  00$aTunes.\n=500  \\\\$aLast line.\n=999  \\\\$aLocal.");
                // First run: field 50 with indicators 00, then Special Undo. Second: field 949
                // with no indicators set. Third: Dewey with indicators 04, FAST only when there is
                // no subject. Each result is printed from rEdit.
                string output = run.Run("click mnuToolsGenerateCallNumbers\nset txtCallNumberField 50\nset txtCallNumberIndicators 00\nset txtCallNumberSubfield a\n" +
                    "check ckCalcCutters\ncheck ckAlwaysFast\ncheck ckUseSubfieldZforMatching\nclick cmdClassify\nprint rEdit\nclick mnuEditSpecialUndo\nprint rEdit\n" +
                    "click mnuToolsGenerateCallNumbers\nset txtCallNumberField 949\nset txtCallNumberSubfield a\nclick cmdClassify\nprint rEdit\n" +
                    "click mnuToolsGenerateCallNumbers\nset txtCallNumberField 50\nset txtCallNumberIndicators 04\nset txtCallNumberSubfield a\ncheck rdDewey\ncheck ckFastWhenNoSubject\n" +
                    "click cmdClassify\nprint rEdit\nquit\n", mrk).Replace("\r", "");
                // Seven of the eight records get a 050, one each in the asserts below; the record
                // titled Unknown gets none. A field typed as 50 is written as 050.
                Assert.Contains("alert: Call numbers found and inserted: 7", output);
                // The first record's Cutter is followed by 2005, its 008 date; ckAlwaysFast adds
                // the FAST 650 even though a 700 is present, and the 700 is gone from this
                // printout.
                Assert.Contains("=050  00$aZA4080$b.M37 2005\n=100  1\\$aMarlowe, Edith.\n=245  10$aKeeping digital collections.\n=650  \\7$aDigital libraries$0(OCoLC)893542$2fast\n", output);
                Assert.Contains("=050  00$aM1630.18$b.S66 1999\n", output);
                // The serial keeps its own 650 and also gains a FAST 651.
                Assert.Contains("=050  00$aE169.1$b.A44\n=245  00$aAmerican studies quarterly.\n=650  \\0$aHistory.\n=651  \\7$aUnited States$0(OCoLC)1204155$2fast\n", output);
                Assert.Contains("=050  00$aM1630.18$b.S43\n", output);
                Assert.Contains("=050  00$aZA4080$b.B9\n", output);
                Assert.Contains("=050  00$aZA4080$b.C36\n=245  00$aCancelled numbers.\n", output);
                Assert.Contains("=050  00$aM1630.18$b.T86\n=245  00$aTunes.\n=500  \\\\$aLast line.\n", output);
                // Special Undo brings back the text as it was; Dewey (082 in every record, whatever field is typed), FAST only where no subject is present.
                Assert.Contains("=245  10$aKeeping digital collections.\n=700  1\\$aSomeone.\n", output);
                // Only the part after the last Classify window is searched, so the count is the
                // Dewey run's.
                Assert.Contains("alert: Call numbers found and inserted: 6", output.Substring(output.LastIndexOf("window: frmOCLCClassify")));
                Assert.Contains("=082  04$a025.00285\n", output);
                Assert.Contains("=082  04$a973.05\n", output);
                // A local tag of 100 or more keeps its three digits.
                Assert.Contains("=949  \\\\$aM1630.18\n=999  \\\\$aLocal.", output);
            }
        }
    }
}

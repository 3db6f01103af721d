/*
 * Exercises the editor's ILS menu against three back ends chosen by ils_name in the config: a
 * local catalogue database file, and two web services reached at svc.BaseUrl. Settings enables the
 * menu with the settings each test needs. Each test runs scripted uploads (mnuILSUpdate) and
 * searches. For the web services, Get then reads records back from the service to confirm what the
 * program sent.
 */
using System.IO;
using System.Net;
using Xunit;

namespace MacMarcEdit.Tests
{
    /// <summary>The editor's ILS menu: the local SQLite catalogue, Koha and Alma (stubs/Services).</summary>
    public class IlsTests
    {
        // Turns the ILS menu on with the given settings (after a first run has extracted config.xml).
        static void Settings(ProgramRunner run, string settings)
        {
            // The config must exist before EditConfig can put ils_enabled and the given settings
            // just ahead of <mac_version>.
            run.Run("quit\n");
            run.EditConfig("<mac_version>", "<ils_enabled>1</ils_enabled>" + settings + "<mac_version>");
        }

        /// <summary>
        /// Fetches a URL as text with a fixed apikey Authorization header, adding a Cookie header
        /// when one is given.
        /// </summary>
        static string Get(string url, string cookie = null)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers["Authorization"] = "apikey test";
                if (cookie != null)
                {
                    client.Headers[HttpRequestHeader.Cookie] = cookie;
                }
                return client.DownloadString(url);
            }
        }

        [Fact]
        public void LocalUpdateCreatesTheCatalogueAndSearchDownloadsIntoTheEditor()
        {
            using (var run = new ProgramRunner())
            {
                // db is the path the local back end reads from ils_hostname.
                string db = run.TempFile("catalogue.db");
                Settings(run, "<ils_name>local</ils_name><ils_hostname>" + db + "</ils_hostname>");
                // The last record has no blank line after it and is uploaded all the same.
                string mrk = run.TempFile("new.mrk", "=LDR  00000nam  2200000 a 4500\n=100  1\\$aSmith, John.\n=245  10$aA history of cats /$cJohn Smith.\n=020  \\\\$a9780000000001\n\n" +
                    "=LDR  00000nam  2200000 a 4500\n=100  1\\$aJones, Mary.\n=245  10$aDogs and more /$cMary Jones.\n");
                // A search before the first upload leaves an empty database file; the upload makes its tables all the same.
                run.Run("click MarcEditorButton\nclick mnuILSSearch\nset txtIndex author\nset txtSearch Jones\nclick cmdSearch\nquit\n");
                Assert.Equal(0, new FileInfo(db).Length);
                // The update uploads the records of the file the editor opens.
                Assert.Contains("alert: Records have been updated.", run.Run("click mnuILSUpdate\nquit\n", mrk));
                Assert.True(File.Exists(db));
                // A record carrying its 901 id replaces the stored one.
                string edited = run.TempFile("edited.mrk", "=LDR  00000nam  2200000 a 4500\n=100  1\\$aSmith, John.\n=245  10$aA history of lions /$cJohn Smith.\n=020  \\\\$a9780000000001\n=901  \\\\$ame1\n\n");
                run.Run("click mnuILSUpdate\nquit\n", edited);
                // Searches run by author, ISBN, keyword (which finds nothing) and title. The title
                // hit is downloaded into the editor.
                string output = run.Run("click MarcEditorButton\nclick mnuILSSearch\n" +
                    "set txtIndex author\nset txtSearch Jones\nclick cmdSearch\nprint lbFound\nprint tableResults\n" +
                    "set txtIndex isbn\nset txtSearch 9780000000001\nclick cmdSearch\nprint tableResults\n" +
                    "set txtIndex keyword\nset txtSearch zebra\nclick cmdSearch\n" +
                    "set txtIndex title\nset txtSearch lions\nclick cmdSearch\nprint lbFound\nselect tableResults 0\nclick cmdDownloadSelected\nprint rEdit\nquit\n");
                // Result rows print the id, a tab, then the 245 text. The Jones record has id 2.
                Assert.Contains("2\tDogs and more /$cMary Jones.", output);
                Assert.Contains("1\tA history of lions /$cJohn Smith.", output);
                // The old title is gone, so the edit replaced the record rather than adding a
                // second one.
                Assert.DoesNotContain("history of cats", output);
                Assert.Contains("alert: This search returned no results", output);
                // No result row ends in an empty column.
                Assert.DoesNotContain("\t\n", output.Replace("\r", ""));
                // The downloaded record keeps its 901 id.
                Assert.Contains("=245  10$aA history of lions /$cJohn Smith.\n=020  \\\\$a9780000000001\n=901  \\\\$ame1", output.Replace("\r", ""));
            }
        }

        [Fact]
        public void KohaUpdateCreatesAndUpdatesByTheControlField()
        {
            using (var svc = ServiceRunner.Services())
            using (var run = new ProgramRunner())
            {
                // ils_username and ils_password are the login used for the upload.
                Settings(run, "<ils_name>koha</ils_name><ils_hostname>" + svc.BaseUrl + "</ils_hostname><ils_username>cat</ils_username><ils_password>secret</ils_password>");
                string mrk = run.TempFile("koha.mrk", "=LDR  00000nam  2200000 a 4500\n=100  1\\$aTwain, Mark.\n=245  10$aTom Sawyer /$cMark Twain.\n\n" +
                    "=LDR  00000nam  2200000 a 4500\n=100  1\\$aAusten, Jane.\n=245  10$aPride and prejudice, revised /$cJane Austen.\n=999  \\\\$c1$d1\n\n" +
                    "=LDR  00000nam  2200000 a 4500\n=245  10$aGone.\n=999  \\\\$c99$d99\n\n");
                string output = run.Run("click mnuILSUpdate\nquit\n", mrk);
                // Koha has no biblionumber 99: the refused update is reported.
                Assert.Contains("alert: Failed Upload: \n404 <response><status>failed</status><error>Bibliographic record not found", output.Replace("\r", ""));
                // All three records count as processed, including the refused one.
                Assert.Contains("alert: Records Processed: 3", output);
                string config = File.ReadAllText(run.Config);
                // After the run the config holds 999 $d as the control field. The second record's
                // $d1 is what updated bib 1.
                Assert.Contains("<ils_control_field>999</ils_control_field>", config);
                Assert.Contains("<ils_control_field_subfield>d</ils_control_field_subfield>", config);
                string cookie;
                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    // Logging in with the same credentials gives a session cookie. Only its
                    // name=value part, before the first ';', is sent back.
                    client.UploadString(svc.BaseUrl + "cgi-bin/koha/svc/authentication", "userid=cat&password=secret");
                    cookie = client.ResponseHeaders[HttpResponseHeader.SetCookie].Split(';')[0];
                }
                Assert.Contains("Pride and prejudice, revised /", Get(svc.BaseUrl + "cgi-bin/koha/svc/bib/1", cookie));
                // The stand-in starts with biblionumbers 1 and 2: the new record is 3.
                Assert.Contains("Tom Sawyer /", Get(svc.BaseUrl + "cgi-bin/koha/svc/bib/3", cookie));
            }
        }

        [Fact]
        public void AlmaUpdatesBibsAndHoldingsAndDownloadsHoldings()
        {
            using (var svc = ServiceRunner.Services())
            using (var run = new ProgramRunner())
            {
                // For this back end ils_password holds the API key, and ils_z3950_id 3 points at
                // the search service added below.
                Settings(run, "<ils_name>alma</ils_name><ils_hostname>" + svc.BaseUrl + "</ils_hostname><ils_password>key1</ils_password><ils_z3950_id>3</ils_z3950_id>");
                string db = run.UserData + "configs/mebatch_db.xml";
                // Adds service 3 to mebatch_db.xml as an SRU source on the test base URL, so the
                // ILS search has a target.
                File.WriteAllText(db, File.ReadAllText(db).Replace("</mebatch_db>", "<service id=\"3\"><name>Alma SRU</name><host>" + svc.BaseUrl +
                    "view/sru/TEST</host><type>sru</type><structure>1.2</structure><show>yes</show><syntax>marcxml</syntax></service></mebatch_db>"));
                // Three records: a new bib with no 001, a bib with 001 9910002 to be updated, and
                // a holdings record (leader/06 "x") whose 999 gives bib 9910001 in $b and holding
                // 2210001 in $c.
                string mrk = run.TempFile("alma.mrk", "=LDR  00000nam  2200000 a 4500\n=100  1\\$aTwain, Mark.\n=245  10$aTom Sawyer /$cMark Twain.\n\n" +
                    "=LDR  00000nam  2200000 a 4500\n=001  9910002\n=100  1\\$aCarson, Rachel.\n=245  10$aSilent spring, again /$cRachel Carson.\n\n" +
                    "=LDR  00000nx  a2200000zn 4500\n=852  0\\$bMAIN$cREFERENCE$hQH365 .O2\n=999  \\\\$aALMA_BIB_NUMBER$b9910001$c2210001\n\n");
                // The answers are collected on the clipboard.
                string update = run.Run("click mnuILSUpdate\nprint GeneralPasteboard\nquit\n", mrk);
                Assert.Contains("alert: Records Processed: 3", update);
                // The new bib was given MMS id 990000000000001.
                Assert.Contains("<mms_id>990000000000001</mms_id>", update);
                Assert.Contains("<holding_id>2210001</holding_id>", update);
                // The record carrying 001 9910002 updated that bib.
                Assert.Contains("<title>Silent spring, again /</title>", Get(svc.BaseUrl + "almaws/v1/bibs/9910002"));
                // The new bib is found through Alma's SRU; it has no holdings, so it gets the template.
                string output = run.Run("click MarcEditorButton\nclick mnuILSSearch\nset txtQuery origin\nclick cmdSearch\nselect tableResults 0\nclick cmdDownloadHoldings\n" +
                    "set txtQuery sawyer\nclick cmdSearch\nprint tableResults\nselect tableResults 0\nclick cmdDownloadHoldings\nprint rEdit\nquit\n").Replace("\r", "");
                Assert.Contains("Tom Sawyer /", output);
                // The holdings of the first search's result come back as uploaded.
                Assert.Contains("=852  0\\$bMAIN$cREFERENCE$hQH365 .O2\n=999  \\\\$aALMA_BIB_NUMBER$b9910001$c2210001", output);
                // The template's 999 carries the new bib's MMS id in $b and has no holding id.
                Assert.Contains("=999  \\\\$aALMA_BIB_NUMBER$b990000000000001\n", output);
            }
        }

        [Fact]
        public void KohaAndAlmaRefuseAMissingLoginOrKey()
        {
            using (var svc = ServiceRunner.Services())
            using (var run = new ProgramRunner())
            {
                string mrk = run.TempFile("one.mrk", "=LDR  00000nam  2200000 a 4500\n=245  10$aTom Sawyer.\n\n");
                // No ils_password is set, so the login is refused.
                Settings(run, "<ils_name>koha</ils_name><ils_hostname>" + svc.BaseUrl + "</ils_hostname><ils_username>cat</ils_username><ils_control_field>999</ils_control_field>");
                Assert.Contains("alert: Unable to authorize the username/password pair.", run.Run("click mnuILSUpdate\nquit\n", mrk));
                // Switching ils_name reuses the same settings, and with no key the upload reports
                // that the API key is missing.
                run.EditConfig("<ils_name>koha<", "<ils_name>alma<");
                Assert.Contains("API-key not defined", run.Run("click mnuILSUpdate\nquit\n", mrk));
            }
        }
    }
}

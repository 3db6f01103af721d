/*
 * These tests run the program from a script of window commands passed to ProgramRunner.Run. The
 * script clicks, sets, selects and prints controls, and a file path on the line after a click
 * answers that click's file prompt. Each test then checks the printed output, the downloaded MARC
 * or MARCXML file, or the saved server list in mebatch_db.xml. Tests that search first start
 * yaz-ztest through ServiceRunner and call Settings, so the saved servers point at that instance's
 * port. The using blocks dispose the server and the runner when each test ends.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace MacMarcEdit.Tests
{
    /// <summary>The Z39.50/SRU window and its server profiles, run against yaz-ztest.</summary>
    public class Z3950Tests
    {
        // The shipped mebatch_db.xml names yaz-ztest on port 9999: point it at the test's port.
        static string Settings(ProgramRunner run, ServiceRunner yaz)
        {
            // A run that only quits comes first, because the method then reads mebatch_db.xml from
            // the user data folder and rewrites it.
            run.Run("quit\n");
            string db = run.UserData + "configs/mebatch_db.xml";
            // Both forms of the port are replaced: inside addresses and as bare element text. With
            // Port 4321, ":9999/Default" becomes ":4321/Default" and ">9999<" becomes ">4321<".
            File.WriteAllText(db, File.ReadAllText(db).Replace(":9999/", ":" + yaz.Port + "/").Replace(">9999<", ">" + yaz.Port + "<"));
            return db;
        }

        [Fact]
        public void Z3950SearchViewAndDownloadToFile()
        {
            using (var yaz = ServiceRunner.YazZtest())
            using (var run = new ProgramRunner())
            {
                Settings(run, yaz);
                string mrc = run.TempFile("out.mrc");
                // Rows 0 and 1 go to the new file out.mrc. The later download of row 2 names no
                // path, and it is this second download that brings up the append question checked
                // below.
                string output = run.Run("click mnuToolsZ3950Client\nselect list_query_type 1\nset txtQuery Jack Collins\nclick cmdSearch\n" +
                    "print lbSearchStatus\nprint tableResults\nselect tableResults 0\nclick cmdViewRecords\nprint txtResultsView\nclick cmdClose\n" +
                    "select tableResults 0,1\nclick cmdDownloadRecords\n" + mrc + "\nselect tableResults 2\nclick cmdDownloadRecords\nquit\n");
                Assert.Contains("records were located -- ", output);
                Assert.Contains("0\tHow to program a computer\tLocal Z39.50 server (yaz-ztest)", output);
                Assert.Contains("=100  10$aJack Collins", output);
                Assert.Contains("exists...do you want to append", output);
                // The first download writes two records and the second adds one, so the file holds
                // 2 + 1 = 3.
                Assert.Equal(3, ProgramRunner.MarcRecords(mrc));
            }
        }

        [Fact]
        public void Z3950BatchSearchWritesEveryQueryIntoOneFile()
        {
            using (var yaz = ServiceRunner.YazZtest())
            using (var run = new ProgramRunner())
            {
                Settings(run, yaz);
                string queries = run.TempFile("queries.txt", "computer\n\nJack Collins\n");
                string mrc = run.TempFile("batch.mrc");
                // The box is checked and then clicked. The queries path answers the open prompt
                // and the mrc path answers the save prompt, so every query writes into batch.mrc.
                string output = run.Run("click mnuToolsZ3950Client\ncheck ckBatchSearch\nclick ckBatchSearch\nclick cmdOpenBatchFile\n" + queries +
                    "\nclick cmdBatchSave\n" + mrc + "\nclick cmdSearch\nprint txtBatchResults\nquit\n");
                Assert.Contains("Query: computer", output);
                Assert.Contains("Query: Jack Collins", output);
                // 23 and 21 hits (under the limit of 25): the second query's records follow the first's.
                Assert.Contains("Results: 23 records returned.", output);
                Assert.Contains("Results: 21 records returned.", output);
                // 23 + 21 = 44 records from the two queries.
                Assert.Equal(44, ProgramRunner.MarcRecords(mrc));
            }
        }

        [Fact]
        public void Z3950AndSruDownloadFromTheEditorGoIntoTheEditor()
        {
            using (var yaz = ServiceRunner.YazZtest())
            using (var run = new ProgramRunner())
            {
                Settings(run, yaz);
                // Opening the client from the editor sends downloads into rEdit instead of asking
                // for a file. The first search uses the current server. After that, row 1 of the
                // database list is picked and a second search runs, and both downloaded records
                // are then printed from rEdit.
                string output = run.Run("click MarcEditorButton\nclick mnuToolsZ3950Client\nset txtQuery computer\nclick cmdSearch\nselect tableResults 3\nclick cmdDownloadRecords\n" +
                    "click mnuToolsZ3950Client\nclick mnuSettingsSelectDatabase\nselect tableDatabaseList 1\nclick tableDatabaseList\nset txtQuery computer\nclick cmdSearch\n" +
                    "select tableResults 4\nclick cmdDownloadRecords\nprint rEdit\nquit\n");
                Assert.Contains("=245  04$aThe Computer Bible /$cJ. Arthur Baird", output);
                Assert.Contains("=245  14$aThe Puget Sound Region :$ba portfolio of thematic computer maps", output);
            }
        }

        [Fact]
        public void SruSearchViewAndDownloadAppendsToTheFile()
        {
            using (var yaz = ServiceRunner.YazZtest())
            using (var run = new ProgramRunner())
            {
                string db = Settings(run, yaz);
                // A wrong SRU address, mended through Edit current database: the search window takes the saved name and address.
                File.WriteAllText(db, File.ReadAllText(db).Replace("<current_id>1<", "<current_id>2<").Replace(":" + yaz.Port + "/", ":1/"));
                string xml = run.TempFile("sru.xml");
                string output = run.Run("click mnuToolsZ3950Client\nclick mnuSettingsEditCurrentDatabase\nset txtName Edited SRU\nset txtURL http://127.0.0.1:" + yaz.Port +
                    "/Default\nclick cmdSave\nprint lbSelectedDatabase\nset txtQuery computer\nclick cmdSearch\nprint lbSearchStatus\nprint tableResults\n" +
                    "select tableResults 3\nclick cmdViewRecords\nprint txtResultsView\nclick cmdClose\n" +
                    "select tableResults 0,1\nclick cmdDownloadRecords\n" + xml + "\nselect tableResults 3\nclick cmdDownloadRecords\nquit\n");
                Assert.Contains("Edited SRU", output);
                // This status line ends with the hit count reported by the server, which is 18 for
                // "computer" here.
                Assert.Contains("records of 18 have been downloaded.", output);
                Assert.Contains("3\tThe Computer Bible /", output);
                Assert.Contains("<subfield code=\"a\">The Computer Bible /</subfield>", output);
                // Answering "append" keeps the first two records and adds the third to the collection.
                XmlDocument doc = new XmlDocument();
                doc.Load(xml);
                // The lookup uses the MARC21 slim namespace, so only record elements in that
                // namespace are counted.
                XmlNodeList records = doc.GetElementsByTagName("record", "http://www.loc.gov/MARC21/slim");
                Assert.Equal(3, records.Count);
                // Index 2 is the third record, the one added by the second download.
                Assert.Contains("The Computer Bible", records[2].InnerText);
            }
        }

        [Fact]
        public void ProfilesAreAddedModifiedDeletedAndSelected()
        {
            using (var run = new ProgramRunner())
            {
                // No yaz server is started, because this test only edits profiles. The first run
                // just leaves the config file in the user data folder.
                run.Run("quit\n");
                // The script adds one Z39.50 and one SRU profile, renames list row 2, and deletes
                // rows 0 and 1. It then selects row 1 of what is left and adds an ILS profile from
                // the preferences window.
                string output = run.Run("click mnuToolsZ3950Client\nclick mnuSettingsModifyDatabase\n" +
                    "click mnuZ3950\nset txtDatabaseName Another Z\nset txtDatabaseHost 127.0.0.1\nset txtDatabasePort 210\nset txtDatabase Default\nset list_syntax usmarc\nclick cmdSave\n" +
                    "click mnuSRU\nset txtName Another SRU\nset txtURL http://127.0.0.1:210/Default\nselect cmbSchema 0\nselect cmbProfile 2\nclick cmdSave\nprint tableDatabaseList\n" +
                    "click cmdClose\nclick mnuSettingsModifyDatabase\nselect tableDatabaseList 2\nclick cmdModify\nset txtDatabaseName Another Z changed\nclick cmdSave\n" +
                    "select tableDatabaseList 0,1\nclick cmdDelete\nprint tableDatabaseList\nclick cmdClose\n" +
                    "click mnuSettingsSelectDatabase\nselect tableDatabaseList 1\nclick tableDatabaseList\nprint lbSelectedDatabase\nclick cmdClose\n" +
                    "click cmdPreferences\nclick cmdILSNewProfile\nset txtDatabaseName ILS server\nset txtDatabaseHost 127.0.0.1\nclick cmdSave\nprint cmbISLSelectZ3950Profile\nquit\n");
                // The open list shows the new SRU server as soon as it is saved; the deleted servers only there.
                Assert.Contains("1\tLocal Z39.50 server (yaz-ztest)\tz39.50\n2\tLocal SRU server (yaz-ztest)\tsru\n3\tAnother Z\tz39.50\n4\tAnother SRU\tsru\n", output.Replace("\r", ""));
                Assert.Contains("\n3\tAnother Z changed\tz39.50\n4\tAnother SRU\tsru\n", output.Replace("\r", ""));
                // A count of 1 means each original server appears in the first printed list only,
                // so the deletion removed it from the later one.
                Assert.Equal(1, ProgramRunner.Count(output, "\tLocal Z39.50 server (yaz-ztest)\tz39.50"));
                Assert.Equal(1, ProgramRunner.Count(output, "\tLocal SRU server (yaz-ztest)\tsru"));
                XmlDocument doc = new XmlDocument();
                doc.Load(run.UserData + "configs/mebatch_db.xml");
                // With four services plus the ILS profile, the highest id is 5, and config/id
                // holds that value.
                Assert.Equal("5", doc.SelectSingleNode("/mebatch_db/config/id").InnerText);
                // Once rows 0 and 1 are deleted, row 1 of the remaining list is service 4, so
                // selecting it stores 4.
                Assert.Equal("4", doc.SelectSingleNode("/mebatch_db/config/current_id").InnerText);
                // These are the values saved for the SRU profile added through cmbSchema and
                // cmbProfile.
                Assert.Equal("srw", doc.SelectSingleNode("/mebatch_db/service[@id='4']/search_syntax").InnerText);
                Assert.Equal("marcxml", doc.SelectSingleNode("/mebatch_db/service[@id='4']/syntax").InnerText);
                Assert.Equal("ILS server", doc.SelectSingleNode("/mebatch_db/service[@id='5']/name").InnerText);
                // A list without its config block: picking a server creates it.
                doc.DocumentElement.RemoveChild(doc.SelectSingleNode("/mebatch_db/config"));
                doc.Save(run.UserData + "configs/mebatch_db.xml");
                // The list now starts at service 3, so row 0 is the renamed Z39.50 profile.
                run.Run("click mnuToolsZ3950Client\nclick mnuSettingsSelectDatabase\nselect tableDatabaseList 0\nclick tableDatabaseList\nquit\n");
                doc.Load(run.UserData + "configs/mebatch_db.xml");
                // The ?. makes a missing config block fail this assertion instead of throwing a
                // NullReferenceException.
                Assert.Equal("3", doc.SelectSingleNode("/mebatch_db/config/current_id")?.InnerText);
            }
        }

        [Fact]
        public void MissingProfileSettingsTakeTheirDefaults()
        {
            using (var yaz = ServiceRunner.YazZtest())
            using (var run = new ProgramRunner())
            {
                string db = Settings(run, yaz);
                // No type: a Z39.50 server (and not listed for selection, so the SRU server is row 0).
                // No limit anywhere: SRU pages of 10.
                File.WriteAllText(db, File.ReadAllText(db).Replace("<type>z39.50</type>", "").Replace("<limit>10</limit>", ""));
                // The first search uses the Z39.50 server that now has no type. Then row 0, the
                // SRU server, is picked, and txtRecordLimit is cleared so that no limit is set in
                // the window either.
                string output = run.Run("click mnuToolsZ3950Client\nset txtQuery computer\nclick cmdSearch\nprint lbSearchStatus\n" +
                    "click mnuSettingsSelectDatabase\nselect tableDatabaseList 0\nclick tableDatabaseList\nset txtRecordLimit \nset txtQuery computer\nclick cmdSearch\nprint lbSearchStatus\nquit\n");
                Assert.Contains("records were located -- ", output);
                // With no limit, the SRU search brings back a page of 10 out of the 18 hits.
                Assert.Contains("10 records of 18 have been downloaded.", output);
            }
        }
    }
}

/*
 * Runs the OAI-PMH harvester window against the stub repository started by ServiceRunner and
 * checks the mnemonic records it prints into rEdit. The tests cover ListRecords for four metadata
 * prefixes with resumption tokens followed, GetRecord, a typed resumption token, a date range,
 * each kind of error answer, and server settings loaded from harvester.txt. Printed output is cut
 * apart at crosswalk names or window titles, so each group of asserts looks at a single harvest.
 */
using System.IO;
using Xunit;

namespace MacMarcEdit.Tests
{
    /// <summary>The OAI-PMH harvester against the repository of stubs/Services (two records a page).</summary>
    public class OaiTests
    {
        [Fact]
        public void HarvestSetWithDublinCoreAndMarc21FollowingTokens()
        {
            using (var svc = ServiceRunner.Services())
            using (var run = new ProgramRunner())
            {
                // Prefix 0 is Dublin Core and 3 is MARC21XML. Printing txtCrossWalkPath after each
                // choice puts the matching stylesheet path into the output. The last harvest has
                // no set name, so it covers the whole repository.
                string output = run.Run("click mnuToolsHarvestOAI\nset cmdServer " + svc.BaseUrl + "oai\nset txtSetName books\nselect cmbMetadataPrefix 0\nclick cmdProcess\n" +
                    "print txtResultsView\nprint rEdit\nclick cmdClose\n" +
                    "click mnuToolsHarvestOAI\nset cmdServer " + svc.BaseUrl + "oai\nset txtSetName books\nselect cmbMetadataPrefix 3\nprint txtCrossWalkPath\nclick cmdProcess\nprint rEdit\nclick cmdClose\n" +
                    "click mnuToolsHarvestOAI\nset cmdServer " + svc.BaseUrl + "oai\nset txtSetName books\nselect cmbMetadataPrefix 1\nprint txtCrossWalkPath\nclick cmdProcess\nprint rEdit\nclick cmdClose\n" +
                    "click mnuToolsHarvestOAI\nset cmdServer " + svc.BaseUrl + "oai\nselect cmbMetadataPrefix 2\nprint txtCrossWalkPath\nclick cmdProcess\nprint rEdit\nquit\n");
                // Each stylesheet name is printed once, so splitting on the three names gives four
                // parts, one for each harvest in script order.
                string[] parts = output.Split(new[] { "OAIMARC21XML.xsl", "OAIMARC2MARC21slim.xsl", "OAIMODS2MARC21slim.xsl" }, System.StringSplitOptions.None);
                Assert.Equal(4, parts.Length);
                // Dublin Core crosswalked to MARC: five records over three pages.
                Assert.Contains("Total Records Processed: 5\nResumptionToken's Processed: 2\n", parts[0].Replace("\r", ""));
                // Each record printed into rEdit starts with its =LDR line, so counting these
                // counts the harvested records.
                Assert.Equal(5, ProgramRunner.Count(parts[0], "=LDR  "));
                Assert.Contains("=245  10$aMoby Dick, or, The whale", parts[0]);
                // Dublin Core subjects become 653 uncontrolled terms, with blank indicators
                // printed as backslashes.
                Assert.Contains("=653  \\\\$aAmerican poetry", parts[0]);
                // MARC21XML through its own crosswalk: the repository's MARC records as they are.
                Assert.Equal(5, ProgramRunner.Count(parts[1], "=LDR  "));
                Assert.Contains("=001  local5", parts[1]);
                Assert.Contains("=650  \\0$aSolitude", parts[1]);
                // OAI MARC: the same records, from the items' fixfields and varfields.
                Assert.Equal(5, ProgramRunner.Count(parts[2], "=LDR  "));
                // Blanks in the leader are printed as backslashes, as they are in mnemonic fields.
                Assert.Contains("cam\\a22", parts[2]);
                Assert.Contains("=001  local5", parts[2]);
                Assert.Contains("=008  210101s1855", parts[2]);
                Assert.Contains("=650  \\0$aSolitude", parts[2]);
                // MODS, every set: the items' titles, names, origin info, subjects, identifiers and URLs.
                Assert.Equal(7, ProgramRunner.Count(parts[3], "=LDR  "));
                Assert.Contains("nem\\a22", parts[3]);
                Assert.Contains("=008  000000s1876", parts[3]);
                // The local identifier goes to 024 with first indicator 8.
                Assert.Contains("=024  8\\$alocal3", parts[3]);
                Assert.Contains("=110  2\\$aSampson, Davenport & Co.", parts[3]);
                Assert.Contains("=245  14$aThe adventures of Tom Sawyer", parts[3]);
                Assert.Contains("=260  \\\\$bAmerican Publishing Company$c1876", parts[3]);
                Assert.Contains("=651  \\0$aPuget Sound (Wash.)$vMaps", parts[3]);
                Assert.Contains("=856  40$uhttp://127.0.0.1/items/7", parts[3]);
                // Name dates $d, a corporate name's later parts $b, title parts $n/$p, alternative titles 246, LCCN 010, URI 856, another authority's subjects _7 with $2.
                Assert.Contains("=100  1\\$aMelville, Herman$d1819-1891", parts[3]);
                Assert.Contains("=710  2\\$aGeological Survey (U.S.)$bTopographic Branch", parts[3]);
                Assert.Contains("=245  10$aLeaves of grass$nPart 1$pInscriptions", parts[3]);
                Assert.Contains("=246  3\\$aWhale", parts[3]);
                Assert.Contains("=010  \\\\$a12345678", parts[3]);
                Assert.Contains("=856  40$uhttp://127.0.0.1/mods/2", parts[3]);
                Assert.Contains("=650  \\7$aPoetry$2fast", parts[3]);
            }
        }

        [Fact]
        public void GetRecordResumptionTokenAndDateRange()
        {
            using (var svc = ServiceRunner.Services())
            using (var run = new ProgramRunner())
            {
                string harvest = "click mnuToolsHarvestOAI\nset cmdServer " + svc.BaseUrl + "oai\n";
                // Each harvest opens frmOAIHarvester, so splitting on its title gives four parts,
                // with parts[0] holding only the text before the first window. The resumption
                // token is sent as typed, without a set name.
                string output = run.Run(harvest + "select cmbMetadataPrefix 3\nset txtGetRecordNumber oai:local.test:3\nclick cmdProcess\nprint rEdit\nclick cmdClose\n" +
                    harvest + "select cmbMetadataPrefix 0\nset txtResumptionToken oai_dc!books!!!2\nclick cmdProcess\nprint txtResultsView\nprint rEdit\nclick cmdClose\n" +
                    harvest + "select cmbMetadataPrefix 0\nset txtStart 2021-02-01\nset txtEnd 2021-04-30\nclick cmdProcess\nprint rEdit\nquit\n");
                string[] parts = output.Split(new[] { "window: frmOAIHarvester" }, System.StringSplitOptions.None);
                Assert.Equal(4, parts.Length);
                Assert.Equal(1, ProgramRunner.Count(parts[1], "=LDR  "));
                Assert.Contains("=245  10$aThe adventures of Tom Sawyer", parts[1]);
                // From the token on: records 3 to 5, the last page reached through one more token.
                Assert.Contains("Total Records Processed: 3\nResumptionToken's Processed: 1\n", parts[2].Replace("\r", ""));
                Assert.Equal(3, ProgramRunner.Count(parts[2], "=LDR  "));
                Assert.Contains("$aLeaves of grass", parts[2]);
                // February to April, any set: records 2 to 4.
                Assert.Equal(3, ProgramRunner.Count(parts[3], "=LDR  "));
                // The range is given in YYYY-MM-DD form, the form the error test shows the
                // repository accepts.
                Assert.Contains("$aPride and prejudice", parts[3]);
                Assert.Contains("$aWalden, or, Life in the woods", parts[3]);
            }
        }

        [Fact]
        public void ErrorAnswersAreReported()
        {
            using (var svc = ServiceRunner.Services())
            using (var run = new ProgramRunner())
            {
                // Each step clears the previous field before setting the next, so each request
                // carries one fault: an empty set, a slash-separated date, an unknown identifier,
                // a port with no listener, a 404 path and a non-URL server.
                string output = run.Run("click mnuToolsHarvestOAI\nset cmdServer " + svc.BaseUrl + "oai\nselect cmbMetadataPrefix 0\nset txtSetName nothing\nclick cmdProcess\n" +
                    "set txtSetName \nset txtStart 2021/01/01\nclick cmdProcess\nset txtStart \nset txtGetRecordNumber oai:local.test:99\nclick cmdProcess\n" +
                    "set txtGetRecordNumber \nset cmdServer http://127.0.0.1:1/oai\nclick cmdProcess\nset cmdServer " + svc.BaseUrl + "nothing\nclick cmdProcess\nset cmdServer not a url\nclick cmdProcess\nquit\n");
                Assert.Contains("alert: Error generated by the OAI request.\nError Name: noRecordsMatch\n", output.Replace("\r", ""));
                Assert.Contains("Error Name: badArgument\n", output.Replace("\r", ""));
                Assert.Contains("Error Name: idDoesNotExist\nError Description (if available): No item has the identifier oai:local.test:99", output.Replace("\r", ""));
                // None of the error answers opens the results window.
                Assert.DoesNotContain("window: frmResults", output);
                // No answer, a 404 and an address that is not a URL: the window's message, no escaped exception.
                Assert.Contains("alert: No records were returned from http://127.0.0.1:1/oai", output);
                Assert.Contains("alert: No records were returned from " + svc.BaseUrl + "nothing", output);
                Assert.Contains("alert: No records were returned from not a url", output);
                Assert.DoesNotContain("error: ", output);
            }
        }

        [Fact]
        public void DebugUrlAndSavedServers()
        {
            using (var run = new ProgramRunner())
            {
                // Running once and quitting sets up the user data folders, which harvester.txt is
                // then written into.
                run.Run("quit\n");
                string xslt = run.UserData + "xslt/";
                // Each line holds server, set, prefix index and crosswalk path, followed by
                // optional from and until dates. The second line stops after the crosswalk.
                File.WriteAllText(run.UserData + "configs/harvester.txt",
                    "http://127.0.0.1:1/oai\tbooks\t0\t" + xslt + "OAIDCtoMARCXML.xsl\t2021-01-01\t2021-12-31\n" +
                    "http://127.0.0.1:2/oai\tmaps\t3\t" + xslt + "OAIMARC21XML.xsl\n");
                string output = run.Run("click mnuToolsHarvestOAI\nselect cmdServer 1\nprint txtSetName\nprint cmbMetadataPrefix\nprint txtCrossWalkPath\nprint txtStart\n" +
                    "select cmdServer 0\nprint cmbMetadataPrefix\nprint txtStart\nclick cmdDebugURL\nquit\n");
                // Choosing the second server fills set, prefix and crosswalk from its line, and
                // the empty printed line shows txtStart left blank.
                Assert.Contains("maps\nMARC21XML\n" + xslt + "OAIMARC21XML.xsl\n\n", output.Replace("\r", ""));
                Assert.Contains("Dublin Core\n2021-01-01\n", output.Replace("\r", ""));
                // The debug URL is built as a ListRecords request from the first server's fields:
                // oai_dc for prefix 0, and both dates as from and until.
                Assert.Contains("http://127.0.0.1:1/oai?verb=ListRecords&metadataPrefix=oai_dc&from=2021-01-01&until=2021-12-31", output);
            }
        }
    }
}

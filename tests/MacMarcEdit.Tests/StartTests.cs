using System.IO;
using Xunit;

namespace MacMarcEdit.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartExtractsSettingsAndOpensMarcTools()
        {
            using (var run = new ProgramRunner())
            {
                string output = run.Run("click MarcToolsButton\nquit\n");
                Assert.True(File.Exists(run.UserData + "configs/config.xml"), output);
                Assert.Contains("<mac_version>2.5.26</mac_version>", File.ReadAllText(run.UserData + "configs/config.xml"));
                Assert.Contains("window: MainWindow", output);
                Assert.Contains("window: MarcTools", output);
            }
        }

        [Fact]
        public void MarcFileNamedOnTheCommandLineOpensInMarcTools()
        {
            using (var run = new ProgramRunner())
            {
                string sFile = run.TempFile("records.mrc", "");
                string output = run.Run("print txtSource\nprint txtSave\nquit\n", sFile);
                Assert.Contains("window: MarcTools", output);
                Assert.Contains(sFile, output);
                Assert.Contains(run.TempFile("records.mrk"), output);
            }
        }

        [Fact]
        public void VersionStampDecidesWhetherSettingsAreExtractedAgain()
        {
            using (var run = new ProgramRunner())
            {
                run.Run("quit\n");
                string config = run.UserData + "configs/config.xml";
                // An equal stamp keeps what the user changed.
                File.WriteAllText(config, File.ReadAllText(config).Replace("<recordsperpage>100<", "<recordsperpage>7<"));
                run.Run("quit\n");
                Assert.Contains("<recordsperpage>7<", File.ReadAllText(config));
                // An older stamp extracts the shipped files again and stamps the running version.
                string linked = run.UserData + "configs/linked_data_profile.xml";
                File.WriteAllText(linked, "changed");
                File.WriteAllText(config, File.ReadAllText(config).Replace("<mac_version>2.5.26<", "<mac_version>2.4.0<"));
                run.Run("quit\n");
                Assert.Contains("<collections>", File.ReadAllText(linked));
                Assert.Contains("<mac_version>2.5.26<", File.ReadAllText(config));
            }
        }
    }
}

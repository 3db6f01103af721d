/*
 * Checks start-up in an empty home: the first run writes config.xml carrying a mac_version stamp,
 * a file named on the command line opens MarcTools with that file as source and a .mrk save path,
 * and comparing the stamp decides whether the shipped settings files are written again.
 */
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
                // Passing the output as the message shows what the program printed if the config
                // is missing.
                Assert.True(File.Exists(run.Config), output);
                Assert.Contains("<mac_version>2.5.26</mac_version>", File.ReadAllText(run.Config));
                Assert.Contains("window: MainWindow", output);
                Assert.Contains("window: MarcTools", output);
            }
        }

        [Fact]
        public void MarcFileNamedOnTheCommandLineOpensInMarcTools()
        {
            using (var run = new ProgramRunner())
            {
                // Given text, even empty, TempFile creates the file and returns its path.
                string sFile = run.TempFile("records.mrc", "");
                string output = run.Run("print txtSource\nprint txtSave\nquit\n", sFile);
                Assert.Contains("window: MarcTools", output);
                Assert.Contains(sFile, output);
                // The save path is expected to be the source path with .mrk in place of .mrc.
                // TempFile without text only builds that path.
                Assert.Contains(run.TempFile("records.mrk"), output);
            }
        }

        [Fact]
        public void VersionStampDecidesWhetherSettingsAreExtractedAgain()
        {
            using (var run = new ProgramRunner())
            {
                // The first run creates config.xml, which EditConfig then changes.
                run.Run("quit\n");
                // An equal stamp keeps what the user changed.
                run.EditConfig("<recordsperpage>100<", "<recordsperpage>7<");
                run.Run("quit\n");
                Assert.Contains("<recordsperpage>7<", File.ReadAllText(run.Config));
                // An older stamp extracts the shipped files again and stamps the running version.
                string linked = run.UserData + "configs/linked_data_profile.xml";
                File.WriteAllText(linked, "changed");
                run.EditConfig("<mac_version>2.5.26<", "<mac_version>2.4.0<");
                run.Run("quit\n");
                // The placeholder text written to linked_data_profile.xml is expected to be
                // replaced by the shipped profile.
                Assert.Contains("<collections>", File.ReadAllText(linked));
                Assert.Contains("<mac_version>2.5.26<", File.ReadAllText(run.Config));
            }
        }
    }
}

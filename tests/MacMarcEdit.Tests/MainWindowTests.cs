/*
 * Drives the whole application through ProgramRunner. Each test feeds a script of commands (click,
 * set, check, uncheck, select, print, wait, quit) to the program, then checks the printed lines
 * ("window:", "alert:", "closed:", "panel:"), the saved config and the files on disk. Most tests
 * first run the program with "quit" alone, so that the user data and config exist before
 * EditConfig or file setup changes them; later runs then start from that state. Tests that need
 * the network set http_proxy to a ServiceRunner's base URL. BuildPlugin compiles small plug-in
 * assemblies during the test with CodeDom, against the Interfaces.dll in the test's base
 * directory.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using Xunit;

namespace MacMarcEdit.Tests
{
    /// <summary>
    /// The main window and the application menu: Preferences, settings export/import, plug-ins, logs,
    /// About, the update check, the windows the main window opens, OpenRefine import/export and the
    /// Z39.50 dependency check. The update site is stubs/Services, reached through http_proxy.
    /// </summary>
    public class MainWindowTests
    {
        /// <summary>
        /// Two mnemonic records with 001 rec1 and rec2, each ended by a blank line; the page-size
        /// and export checks tell them apart by their 001 or 245.
        /// </summary>
        const string Records =
            "=LDR  00000nam a2200000 a 4500\n=001  rec1\n=245  10$aFirst title$cAuthor.\n\n" +
            "=LDR  00000nam a2200000 a 4500\n=001  rec2\n=245  10$aSecond title\n\n";

        // A plug-in as the program loads them: <name>.Connection with parent_window and Startup.
        static string BuildPlugin(string folder, string name, string title, string startup)
        {
            // Creates the folder first so the compiler can write the assembly into it; an existing
            // folder is left as it is.
            Directory.CreateDirectory(folder);
            // The source is built by plain concatenation, so title must be valid inside a string
            // literal, name must be a valid namespace, and startup must be one or more complete
            // member declarations.
            string source =
                "using System.IO;\nusing System.Reflection;\n" +
                "[assembly: AssemblyTitle(\"" + title + "\")]\n[assembly: AssemblyVersion(\"1.0.0.0\")]\n" +
                "namespace " + name + "\n{\n    public class Connection\n    {\n" +
                "        public object parent_window { get; set; }\n" + startup + "\n    }\n}\n";
            // System.dll and Interfaces.dll are referenced so that a Startup taking
            // Interfaces.IHost compiles; the output file is folder/<name>.dll.
            CompilerParameters parameters = new CompilerParameters(new string[] { "System.dll",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Interfaces.dll") }, Path.Combine(folder, name + ".dll"));
            using (CodeDomProvider provider = CodeDomProvider.CreateProvider("CSharp"))
            {
                CompilerResults results = provider.CompileAssemblyFromSource(parameters, source);
                // Any compile error fails the test, with the compiler's output lines joined as the
                // message.
                Assert.False(results.Errors.HasErrors, string.Join("\n", results.Output.Cast<string>()));
            }
            // Returns the assembly path so a caller can delete it later, as the plug-in test does
            // with PlugEd.
            return Path.Combine(folder, name + ".dll");
        }

        [Fact]
        public void PreferencesShowAndSaveSettingsAndTaskFolder()
        {
            using (var run = new ProgramRunner())
            {
                // The first run creates the config and user data, so EditConfig and the task files
                // below have something to change.
                run.Run("quit\n");
                // A page size of 7 rather than the default 100 shows that the Preferences window
                // reads the saved config.
                run.EditConfig("<recordsperpage>100<", "<recordsperpage>7<");
                // _tasks.txt lines are a task name, a tab and the task file path; here the path
                // points into the local macros folder, so copying to the shared folder can be
                // checked.
                File.WriteAllText(run.UserData + "macros/_tasks.txt", "Local task\t" + run.UserData + "macros/tasksfile-1.txt\n");
                File.WriteAllText(run.UserData + "macros/tasksfile-1.txt", "task");
                string shared = Path.Combine(run.Home, "shared");
                Directory.CreateDirectory(shared);
                string mrk = run.TempFile("records.mrk", Records);

                // The line after cmdLocationTaskFolderOpen and after mnuFileOpen answers that
                // dialog with a path. cmdCopyLocalFiles copies the local tasks before cmdOk saves,
                // and the editor is then opened to see whether the new page size is applied.
                string output = run.Run("click cmdPreferences\nprint txtMarcEditorRecordsPerPage\nprint rdKD\n" +
                    "set txtMarcEditorRecordsPerPage 1\nuncheck rdKD\ncheck rdCForm\nset cmbEditorFontName Courier\n" +
                    "set cmb_file_encoding 1252\nuncheck ckMARC21\nset txtMARCXML " + run.UserData + "xslt/MARC21slim2Mnemonic.xsl\n" +
                    "check ckILSEnable\nset cmbILSProfile local\nset txtILSHostName " + run.Home + "/catalogue.db\n" +
                    "click cmdLocationTaskFolderOpen\n" + shared + "\nprint txtLocationsTaskFolder\n" +
                    "click cmdCopyLocalFiles\nclick cmdOk\nclick MarcEditorButton\nclick mnuFileOpen\n" + mrk + "\nprint EditForm\nquit\n");

                // Carriage returns are dropped so that the printed page size 7 and rdKD "On",
                // shown before any change, match on any line ending.
                Assert.Contains("window: frmPreferences\n7\nOn\n", output.Replace("\r", ""));
                // The chosen folder is printed with a trailing slash, as it is also stored in
                // task_folder.
                Assert.Contains(shared + "/\n", output);
                Assert.Contains("alert: Files have been copied.", output);
                string config = File.ReadAllText(run.Config);
                Assert.Contains("<recordsperpage>1<", config);
                // The editor takes the new page size at once (MainClass.LoadOptions): one record a page.
                string page = output.Substring(output.IndexOf("panel: Open File"));
                Assert.Contains("=001  rec1", page);
                Assert.DoesNotContain("=001  rec2", page);
                Assert.Contains("<utfnotation>c<", config);
                Assert.Contains("<marc21_format>0<", config);
                Assert.Contains("<defaultencoding>1252<", config);
                Assert.Contains("<name>Courier</name>", config);
                Assert.Contains("<marcxml>" + run.UserData + "xslt/MARC21slim2Mnemonic.xsl<", config);
                Assert.Contains("<ils_enabled>1<", config);
                Assert.Contains("<ils_name>local<", config);
                Assert.Contains("<ils_hostname>" + run.Home + "/catalogue.db<", config);
                Assert.Contains("<task_folder>" + shared + "/</task_folder>", config);
                // The task list is made inside the chosen folder, and the local tasks go there.
                Assert.Contains("Local task\t", File.ReadAllText(Path.Combine(shared, "_tasks.txt")));
                Assert.Equal("task", File.ReadAllText(Path.Combine(shared, "tasksfile-1.txt")));
                // The copy leaves a .bak beside the local task file and a copy under
                // macros/.network.
                Assert.True(File.Exists(run.UserData + "macros/tasksfile-1.txt.bak"));
                Assert.True(File.Exists(run.UserData + "macros/.network/tasksfile-1.txt"));
                Assert.Contains("closed: frmPreferences", output);
            }
        }

        [Fact]
        public void SettingsExportAndImportRewritePaths()
        {
            using (var source = new ProgramRunner())
            using (var target = new ProgramRunner())
            {
                // Each runner gets its own TMPDIR inside its home and a first run, so both configs
                // exist and neither shares temporary files.
                foreach (var run in new[] { source, target })
                {
                    Directory.CreateDirectory(Path.Combine(run.Home, "tmp"));
                    run.Environment["TMPDIR"] = Path.Combine(run.Home, "tmp");
                    run.Run("quit\n");
                }
                // The source config points at paths of another machine; the import must carry
                // recordsperpage over unchanged, move marcxml into the target's xslt folder and
                // drop the open path.
                source.EditConfig("<recordsperpage>100<", "<recordsperpage>42<");
                source.EditConfig("<marcxml>{XSLT}MARC21slimMnemonic.xsl<", "<marcxml>/old/machine/xslt/MARC21slimMnemonic.xsl<");
                source.EditConfig("<open></open>", "<open>/old/machine/records</open>");
                // The task path uses the other machine's macros folder; after import it must point
                // to the target's macros folder.
                File.WriteAllText(source.UserData + "macros/_tasks.txt", "Task\t/old/machine/macros/t1.txt\n");
                Directory.CreateDirectory(source.UserData + "template");
                File.WriteAllText(source.UserData + "template/book.mrk", "=LDR  template");
                string export = source.TempFile("mine.export");

                // The checkboxes choose which parts go into the export; the line after cmdExport
                // answers the save dialog.
                string output = source.Run("click mnuShareMainExport\ncheck ckConfig\ncheck ckXSLT\ncheck ckTasks\ncheck ckTemplates\n" +
                    "click cmdExport\n" + export + "\nquit\n");
                Assert.Contains("alert: Files have been generated", output);
                Assert.True(File.Exists(export), output);

                // The import menu reads the export file's path from the next script line.
                output = target.Run("click mnuSharedMainImportSettings\n" + export + "\nquit\n");
                Assert.Contains("alert: Your settings have been imported.", output);
                string config = File.ReadAllText(target.Config);
                Assert.Contains("<recordsperpage>42<", config);
                Assert.Contains("<marcxml>" + target.UserData + "xslt/MARC21slimMnemonic.xsl<", config);
                Assert.DoesNotContain("/old/machine/records", config);
                Assert.Equal("=LDR  template", File.ReadAllText(target.UserData + "template/book.mrk"));
                // The shipped (empty) macros list is read first.
                Assert.DoesNotContain("FileNotFoundException", output);
                Assert.Contains("Task\t" + target.UserData + "macros/t1.txt", File.ReadAllText(target.UserData + "macros/_tasks.txt"));
            }
        }

        [Fact]
        public void PluginsRunFromMenusAndManagerQueuesInstallAndRemoval()
        {
            using (var run = new ProgramRunner())
            using (var svc = ServiceRunner.Services(Path.Combine(run.Home, "site")))
            {
                // The plug-in list and downloads come from the stand-in, also for the update check at start.
                run.Environment["http_proxy"] = svc.BaseUrl;
                // The first run, already through the proxy, creates the plugins folder under user
                // data.
                run.Run("quit\n");
                string plugins = run.UserData + "plugins";
                string outA = Path.Combine(run.Home, "a.txt");
                string outB = Path.Combine(run.Home, "b.txt");
                string outEd = Path.Combine(run.Home, "ed.txt");
                string site = Path.Combine(run.Home, "site/updates/plugins");
                string zipped = Path.Combine(run.Home, "zipped");
                BuildPlugin(zipped, "PlugB", "Plug B", "        public void Startup() { File.WriteAllText(@\"" + outB + "\", \"B\"); }");
                Directory.CreateDirectory(site);
                // PlugB is compiled into a separate folder and zipped into the served site, so it
                // can reach the plugins folder only through the manager's download.
                new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(Path.Combine(site, "PlugB.zip"), zipped, false, "");
                File.WriteAllText(Path.Combine(site, "mac_plugins.txt"),
                    "Plug B\thttp://marcedit.example/software/plugins/PlugB.zip\tSays B\t1.0.0\n");

                // From the editor, a plug-in's Startup gets the editor as IHost.
                string ed = BuildPlugin(plugins, "PlugEd", "Editor Plug", "        public void Startup(Interfaces.IHost host) { File.WriteAllText(@\"" + outEd + "\", host.GetText); }");
                string mrk = run.TempFile("records.mrk", Records);
                // The record file passed to Run is opened at start, and the editor's plug-in menu
                // item 0 runs PlugEd.
                string output = run.Run("select mnuPluginsMain 0\nquit\n", mrk);
                Assert.True(File.Exists(outEd), output);
                Assert.Contains("=245  10$aFirst title$cAuthor.", File.ReadAllText(outEd));
                // The editor plug-in is deleted so that only PlugA and PlugC are installed for the
                // main-window checks that follow.
                File.Delete(ed);

                // From the main window: Startup().
                foreach (string name in new[] { "A", "C" })
                    BuildPlugin(plugins, "Plug" + name, "Plug " + name, "        public void Startup() { File.WriteAllText(@\"" + outA + "\", parent_window.GetType().Name); }");
                // Runs menu item 0, then in the manager downloads the first available plug-in and
                // removes the first installed one twice, PlugA and then PlugC.
                output = run.Run("select mnuPlugins 0\nclick mnuPluginOpenPluginManager\nprint tbInstalledPlugins\nprint tbAvailablePlugins\n" +
                    "select tbAvailablePlugins 0\nclick cmdDownload\nselect tbInstalledPlugins 0\nclick cmdRemove\nselect tbInstalledPlugins 0\nclick cmdRemove\nquit\n");
                Assert.Equal("MainWindowController", File.ReadAllText(outA));
                // Installed rows are printed as title, name and version with tabs.
                Assert.Contains("Plug A\tPlugA\t1.0.0", output);
                Assert.Contains("Plug B\thttp://marcedit.example/software/plugins/PlugB.zip\tSays B\t1.0.0", output);
                Assert.Contains("alert: This plugin will be installed when MarcEdit restarts.", output);
                // The download is held in plugins/tmp instead of being installed at once.
                Assert.True(File.Exists(plugins + "/tmp/PlugB.zip"));
                // Each removal is added to the queue.
                Assert.Contains("PlugA\t" + plugins + "/PlugA.dll", File.ReadAllText(plugins + "/_remove.txt"));
                Assert.Contains("PlugC\t" + plugins + "/PlugC.dll", File.ReadAllText(plugins + "/_remove.txt"));

                // The next start removes PlugA and installs PlugB, whose menu item then runs it; files that are no plug-in are removed.
                foreach (string name in new[] { "Old1", "Old2", "Old3" })
                    File.WriteAllText(plugins + "/" + name + ".dll", "not a plug-in");
                // This start handles both queues before the plug-in menu is used, so menu item 0
                // is now PlugB.
                output = run.Run("select mnuPlugins 0\nquit\n");
                Assert.False(File.Exists(plugins + "/PlugA.dll") || File.Exists(plugins + "/PlugC.dll"));
                Assert.True(File.Exists(plugins + "/PlugB.dll"));
                Assert.Equal("B", File.ReadAllText(outB));
                Assert.Empty(Directory.GetFiles(plugins, "Old*"));
                Assert.Contains("alert: Some of the plug-ins need to be updated to load.", output);
            }
        }

        [Fact]
        public void LogsAreDeletedAndLogManagerOpens()
        {
            using (var run = new ProgramRunner())
            {
                // The first run creates user data; the logs folder is then made and filled before
                // the next start.
                run.Run("quit\n");
                string logs = run.UserData + "configs/logs/";
                Directory.CreateDirectory(logs);
                File.WriteAllText(logs + "session1.log", "log");
                File.WriteAllText(logs + "session2.log", "log");

                // Deletes the logs first, then opens the log manager.
                string output = run.Run("click mnuDeleteLogFiles\nclick mnuAdvancedLogManagement\nquit\n");

                Assert.Contains("alert: Log files not in use at: " + logs + " have been deleted.", output);
                // Both session logs are gone, so neither counted as in use by this run.
                Assert.Empty(Directory.GetFiles(logs));
                Assert.Contains("window: frmLogManager", output);
            }
        }

        [Fact]
        public void HelpAndFolderItemsHandTheirAddressToTheSystem()
        {
            using (var run = new ProgramRunner())
            {
                // RecordOpener gives the file that OpenedLines reads back; it must be set before
                // the run.
                string opened = run.RecordOpener();
                run.Run("click mnuSharedHelpMarcEditHelp\nclick mnuHelpButton\nclick mnuSharedHelpApplicationData\nclick mnuSharedXSLTData\nclick mnuViewAllLogFiles\nclick mnuSharedEditLinkedDataRules\nquit\n");
                string[] expected = { "http://appsite.example/help", "http://app-home.example/help", run.UserData, run.UserData + "xslt/",
                    run.UserData + "configs/logs/", run.UserData + "configs/linked_data_profile.xml" };
                // Both sides are sorted so that the order in which the six addresses are handed
                // over does not matter.
                Assert.Equal(expected.OrderBy(s => s), ProgramRunner.OpenedLines(opened, 6).OrderBy(s => s));
            }
        }

        [Fact]
        public void AboutShowsVersionFromInfoPlist()
        {
            using (var run = new ProgramRunner())
            {
                string output = run.Run("click mnuSharedAboutMarcEdit\nprint lbVersion\nquit\n");
                Assert.Contains("window: frmAbout", output);
                Assert.Contains("Version : 2.5.26.1", output);
            }
        }

        [Fact]
        public void UpdateCheckShowsNewerVersionText()
        {
            using (var run = new ProgramRunner())
            {
                run.Run("quit\n");
                // autoupdate is turned on so that the next start checks the update site.
                run.EditConfig("<autoupdate>0<", "<autoupdate>1<");
                string opened = run.RecordOpener();
                string site = Path.Combine(run.Home, "site");
                Directory.CreateDirectory(Path.Combine(site, "updates"));
                // mac.txt holds the offered version on its first line and its notes after it.
                File.WriteAllText(Path.Combine(site, "updates/mac.txt"), "2.5.27.4\nJoins are faster.\n");
                using (var svc = ServiceRunner.Services(site))
                {
                    run.Environment["http_proxy"] = svc.BaseUrl;
                    // wait holds the script until txtTextEditor exists, since the notification
                    // comes from the check at start and not from a command.
                    string output = run.Run("wait txtTextEditor\nprint txtTextEditor\nquit\n");
                    Assert.Contains("window: frmUpdateNotification", output);
                    Assert.Contains("Build #2.5.27.4", output);
                    Assert.Contains("Joins are faster.", output);
                    // A second start shows the notice again; cmdDownload hands the download
                    // address over, and it is the first line recorded.
                    run.Run("wait txtTextEditor\nclick cmdDownload\nquit\n");
                    Assert.Equal("http://downloads.example/software/MarcEdit.dmg", ProgramRunner.OpenedLines(opened, 1)[0]);
                }
            }
        }

        [Fact]
        public void EachButtonAndMenuItemOpensItsWindow()
        {
            // Items whose names the editor or MARC Tools also have go first, while only the main window has them.
            string[][] items =
            {
                new[] { "mnuToolsBuildLinks", "frmBuildLinks" }, new[] { "mnuToolsZ3950Client", "frmZ3950" },
                new[] { "mnuToolsMerge", "frmMerge" }, new[] { "mnuToolsHarvestOAI", "frmOAIHarvester" },
                new[] { "MARCSplitButton", "frmMARCUtilities" }, new[] { "MARCJoinButton", "frmMARCUtilities" },
                new[] { "mnuToolsBatchProcess", "frmMARCUtilities" }, new[] { "mnuToolsExportDelimited", "frmMARCUtilities" },
                new[] { "ValidatorButton", "frmValidator" }, new[] { "RDAButton", "frmRDAHelper" },
                new[] { "cmdPreferences", "frmPreferences" }, new[] { "cmdZ3950", "frmZ3950" },
                new[] { "MARCNextButton", "frmMARCNext" }, new[] { "mnuToolsCharacterset", "frmCharacterDetection" },
                new[] { "mnuToolsOpenRefineImport", "frmOpenRefine" }, new[] { "mnuToolsOpenRefineExport", "frmOpenRefine" },
                new[] { "mnuToolsVerifyURLs", "frmURLValidate" }, new[] { "mnuToolsExtractDeleteSelected", "frmSelectRecords" },
                new[] { "mnuToolsValidateHeadings", "frmValidateHeadings" }, new[] { "mnuToolsDelimitedTextTranslator", "frmDelimitedText" },
                new[] { "mnuToolsDuplicationRecords", "frmDuplicate" }, new[] { "mnuOCLCRecordsHoldings", "frmOCLCUpdateHoldings" },
                new[] { "mnuOCLCDownloader", "OCLCBulkDownload" }, new[] { "mnuToolsUnimarcTools", "frmUnimarc" },
                new[] { "mnuToolsMARCSQLExplorer", "frmSQLExplorer" }, new[] { "mnuPluginOpenPluginManager", "frmPluginManager" },
                new[] { "MarcToolsButton", "MarcTools" }, new[] { "MarcEditorButton", "frmMarcEditor" },
            };
            using (var run = new ProgramRunner())
            using (var svc = ServiceRunner.Services(run.Home))
            {
                run.Environment["http_proxy"] = svc.BaseUrl;
                // One click line per item, in the list's order, then quit.
                string output = run.Run(string.Concat(items.Select(i => "click " + i[0] + "\n")) + "quit\n");
                // The search starts after the previous match, so the windows must appear in the
                // list's order. Since at is found + 1, the four successive frmMARCUtilities items
                // each need their own "window: frmMARCUtilities" line.
                int at = 0;
                foreach (string[] item in items)
                {
                    int found = output.IndexOf("window: " + item[1] + "\n", at);
                    Assert.True(found >= 0, item[0] + " did not open " + item[1] + ":\n" + output.Substring(at));
                    at = found + 1;
                }
            }
        }

        [Fact]
        public void OpenRefineWindowExportsAndImports()
        {
            using (var run = new ProgramRunner())
            {
                string mrk = run.TempFile("records.mrk", Records);
                string tsv = run.TempFile("records.tsv");
                string back = run.TempFile("back.mrk");
                // An empty file, used below for the missing header row case.
                string empty = run.TempFile("empty.tsv", "");

                // The first cmdProcess runs with no source chosen. The same window is later reused
                // for the import, with the source changed to the empty file while the destination
                // stays back.mrk.
                string output = run.Run("click mnuToolsOpenRefineExport\nprint rdExport\nclick cmdProcess\n" +
                    "click cmdSource\n" + mrk + "\nclick cmdDestination\n" + tsv + "\nclick cmdProcess\n" +
                    "click mnuToolsOpenRefineImport\nprint rdImport\nclick cmdSource\n" + tsv + "\nclick cmdDestination\n" + back + "\nclick cmdProcess\n" +
                    "click cmdSource\n" + empty + "\nclick cmdProcess\nquit\n");

                Assert.Contains("alert: Please select a source file.", output);
                // Opening from the export menu item leaves rdExport printed as On.
                Assert.Contains("window: frmOpenRefine\nOn\n", output);
                Assert.Contains("alert: Process has completed.  Results saved to: " + tsv, output);
                string table = File.ReadAllText(tsv);
                Assert.Contains("245$a", table);
                Assert.Contains("Second title", table);
                Assert.Contains("alert: Process has completed.  Results saved to: " + back, output);
                string records = File.ReadAllText(back);
                Assert.Contains("=245  10$aFirst title$cAuthor.", records);
                Assert.Contains("=001  rec2", records);
                // A TSV without a header row is reported by the window.
                Assert.Contains("alert: The process did not complete: The file has no header row.", output);
                // Every failure in this run was reported as an alert, with no "error: " line.
                Assert.DoesNotContain("error: ", output);
            }
        }

        [Fact]
        public void Z3950DependencyCheckIsDisabledInConfig()
        {
            using (var run = new ProgramRunner())
            {
                run.Run("quit\n");
                // yes turns the check on, so the next click on cmdZ3950 warns before opening.
                run.EditConfig("<dependency_check>no<", "<dependency_check>yes<");

                string output = run.Run("click cmdZ3950\nclick cmdZ3950\nquit\n");

                // The first click warns and stores "no"; the second opens the window without asking.
                Assert.Single(output.Split(new[] { "alert: Potential Z39.50 Dependency Error" }, StringSplitOptions.None).Skip(1));
                // Both clicks still open the window, the first one after its warning.
                Assert.Equal(2, ProgramRunner.Count(output, "window: frmZ3950\n"));
                Assert.Contains("<dependency_check>no<", File.ReadAllText(run.Config));
            }
        }
    }
}

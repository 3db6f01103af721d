/*
 * Tests of tasks: saved step lists with one tab-separated step per line, listed with their file
 * names in macros/_tasks.txt. SetUpTasks writes that index and the task files directly after a
 * first start. The tests then drive the Task Manager and Task Editor by script and compare the
 * saved files line by line. They also run tasks from the Task menu and over folders, and read
 * exported and backup archives with SharpZipLib.
 */
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace MacMarcEdit.Tests
{
    /// <summary>
    /// Tasks: the Task Manager, the Task Editor, running a task from the MARC editor's Task menu and
    /// over a folder from MARC Utilities, and the Build New Field step, run as a user runs them.
    /// </summary>
    public class TaskTests
    {
        /// <summary>
        /// Two records with "\\" giving a single backslash: record 1 has a 100 and a 650 Cats.
        /// Record 2 has no 100, and has a 500 "Old note." and a 650 Dogs.
        /// </summary>
        const string Records =
            "=LDR  00000nam  2200000 a 4500\n=001  rec1\n=100  1\\$aSmith.\n=245  10$aFirst title /$cSmith.\n=650  \\0$aCats.\n\n" +
            "=LDR  00000nam  2200000 a 4500\n=001  rec2\n=245  10$aSecond title /$cJones.\n=500  \\\\$aOld note.\n=650  \\0$aDogs.\n\n";

        // Settings extracted by a first start, then the task index and the task files written.
        static void SetUpTasks(ProgramRunner run, params string[] nameAndLines)
        {
            // The first start creates the user data folder with its macros folder, which the
            // writes below need.
            run.Run("quit\n");
            string index = "";
            // Arguments come in name/content pairs. Each file is named after the name's even
            // index, so a second task is task2.txt and a third is task4.txt.
            for (int i = 0; i < nameAndLines.Length; i += 2)
            {
                string file = "task" + i + ".txt";
                // An index line is the task name, a tab, the file name and a trailing tab.
                index += nameAndLines[i] + "\t" + file + "\t\n";
                File.WriteAllText(run.UserData + "macros/" + file, nameAndLines[i + 1]);
            }
            // The index is written whole after the loop, replacing any index the first start left.
            File.WriteAllText(run.UserData + "macros/_tasks.txt", index);
        }

        /// <summary>
        /// Returns the entry names of a zip file.
        /// </summary>
        static string[] Entries(string zip)
        {
            using (ZipFile z = new ZipFile(zip))
            {
                return z.Cast<ZipEntry>().Select(e => e.Name).ToArray();
            }
        }

        [Fact]
        public void TaskManagerCreatesClonesRenamesDeletesExportsImportsRelinksAndBacksUp()
        {
            using (var run = new ProgramRunner())
            {
                string records = run.TempFile("in.mrk", Records);
                run.Run("quit\n");
                File.WriteAllText(run.UserData + "macros/loose1.txt", "#DESCRIPTION#one\n");
                File.WriteAllText(run.UserData + "macros/loose2.txt", "#DESCRIPTION#two\n");
                // A bare path line after the export, import, relink or backup click gives that
                // click its file path. Relink takes several paths joined by ";". Row 1 after the
                // clone is the clone, so "Renamed" is the cloned task.
                string output = run.Run("click mnuToolsManageTasks\n" +
                    "check rdCreateNewTask\nset txtInput My Task\nclick cmdOK\n" +
                    "select TaskListTableView 0\nclick rdCloneTask\nset txtInput Clone\nclick cmdOK\n" +
                    "select TaskListTableView 1\nclick rdRenameTask\nset txtInput Renamed\nclick cmdOK\nprint TaskListTableView\n" +
                    "select TaskListTableView 0,1\nclick rdExportTasks\n" + run.Home + "/out.task\n" +
                    "select TaskListTableView 1\nclick rdDeleteSelected\n" +
                    "click rdImportTask\n" + run.Home + "/out.task\nprint TaskListTableView\n" +
                    "click rdRelinkTasks\n" + run.UserData + "macros/loose1.txt;" + run.UserData + "macros/loose2.txt\n" +
                    "click rdBackupTasks\n" + run.Home + "/backup.zip\nclick cmdClose\nquit\n", records);

                Assert.Contains("alert: Files have been generated", output);
                Assert.Contains("alert: Back has been saved successfully.", output);
                string[] exported = Entries(run.Home + "/out.task");
                // Rows 0 and 1 are exported, giving two entries.
                Assert.Equal(2, exported.Length);
                // Exported entries are named after the task, then ".-", then its task file name.
                Assert.Contains(exported, e => e.StartsWith("My Task.-tasksfile-"));
                Assert.Contains(exported, e => e.StartsWith("Renamed.-tasksfile-"));

                string[] index = File.ReadAllLines(run.UserData + "macros/_tasks.txt");
                string[] names = index.Select(l => l.Split('\t')[0]).ToArray();
                // After deleting "Renamed" and importing both back there are two "My Task" rows.
                // The two relinked files are listed under their file names.
                Assert.Equal(new[] { "My Task", "My Task", "Renamed", "loose1.txt", "loose2.txt" }, names.OrderBy(n => n, System.StringComparer.Ordinal).ToArray());
                // Relinked entries use the file name as the task name, and the last one linked is
                // last in the index.
                Assert.Equal("loose2.txt\tloose2.txt\t", index.Last());
                // Deleted with its row: the clone's file; imported ones get new file names.
                string[] files = Directory.GetFiles(run.UserData + "macros", "tasksfile-*.txt");
                // Three task files remain: the first "My Task" and the two imported ones. The
                // clone's file went with its row.
                Assert.Equal(3, files.Length);
                // The first three index lines are the task-file rows, each pointing at a file that
                // exists.
                foreach (string line in index.Take(3))
                {
                    Assert.True(File.Exists(run.UserData + "macros/" + line.Split('\t')[1]), line);
                }
                string[] backup = Entries(run.Home + "/backup.zip");
                Assert.Contains("_tasks.txt", backup);
                Assert.Contains("loose1.txt", backup);
                // The backup holds the index, the loose files and the three task files.
                Assert.Equal(3, backup.Count(e => e.StartsWith("tasksfile-")));

                // A rename after a relink keeps the relinked entry in the index; a plain task file
                // imported alone keeps its task list references.
                File.WriteAllText(run.UserData + "macros/loose3.txt", "\n");
                File.WriteAllText(run.Home + "/plain.txt", "TASK_LIST\tOther\ttasksfile-other.txt\t\n");
                run.Run("click mnuToolsManageTasks\nclick rdRelinkTasks\n" + run.UserData + "macros/loose3.txt\n" +
                    "select TaskListTableView 0\nclick rdRenameTask\nset txtInput Again\nclick cmdOK\nclick rdImportTask\n" + run.Home + "/plain.txt\nquit\n", records);
                // The relinked loose3.txt line is still in the index after the rename.
                Assert.Contains("loose3.txt\tloose3.txt\t", File.ReadAllText(run.UserData + "macros/_tasks.txt"));
                Assert.Contains(Directory.GetFiles(run.UserData + "macros", "tasksfile-*.txt").Select(File.ReadAllText), t => t.StartsWith("TASK_LIST\tOther\ttasksfile-other.txt\t"));
            }
        }

        /// <summary>
        /// Adds one step of each command offered, edits, moves, deletes, saves and reopens the
        /// task.
        /// </summary>
        [Fact]
        public void TaskEditorAddsEachKindOfStepEditsMovesDeletesAndSaves()
        {
            using (var run = new ProgramRunner())
            {
                string records = run.TempFile("in.mrk", Records);
                // Main is the second pair, so it is saved to task2.txt, and Inner is task0.txt.
                SetUpTasks(run, "Inner", "#DESCRIPTION#nested\n", "Main", "");
                // {0} is the index of the step kind in cmbTaskCommand. Indexes 10 and 11 are never
                // added.
                string add = "select cmbTaskCommand {0}\nclick cmdTaskAdd\n";
                string caseStep = "set txtInput 245$a\nclick cmdOK\n";
                // Steps are added at 0–21: nine steps, the nested task, Build New Field, five case
                // steps, 18, 19, the comment and 21, giving 20 rows. Deleting row 19, the last,
                // drops step 21's line, leaving 19.
                string output = run.Run("click mnuToolsManageTasks\nselect TaskListTableView 1\nclick rdEditSelectedTask\n" +
                    "set txtDescription All kinds\n" +
                    string.Format(add, 0) + "set txtReplaceFind Cats\nset txtReplaceReplace Felines\nclick cmdReplaceAll\n" +
                    string.Format(add, 1) + "set cmdAddDeleteField 500\nset txtAddDeleteFieldData \\\\$aNote.\nuncheck ckAddDeleteInsertBefore\nclick cmdAddDelete_AddField\n" +
                    string.Format(add, 2) + "set cmdAddDeleteField 650\nset txtAddDeleteFieldData Dogs\nclick cmdAddDelete_DeleteField\n" +
                    string.Format(add, 3) + "set txtEditFieldField 245\nset txtEditFieldFind title\nset txtEditFieldReplace Title\ncheck ckEditFieldMatchCase\nclick cmdEditFieldProcess\n" +
                    string.Format(add, 4) + "set txtEditIndicatorsField 245\nset txtEditIndicatorsIndicator 10\nset txtEditIndicatorsReplaceIndicators 04\nclick cmdEditIndicatorsProcess\n" +
                    string.Format(add, 5) + "set txtSwapFieldsOrigField 245\nset txtSwapFieldsOrigSubfields c\nset txtSwapFieldsModField 100\nset txtSwapFieldsModSubfields a\ncheck ckSwapMatchAll\nclick cmdSwapFieldsProcess\n" +
                    string.Format(add, 6) + "set txtCopySource 001\nset txtCopyDestination 035\nclick cmdCopyProcess\n" +
                    string.Format(add, 7) + "set txtEditSubfieldField 245\nset txtEditSubfieldSubfield c\nclick cmdEditSubfieldsRemoveText\n" +
                    string.Format(add, 8) + "set txtEditSubfieldField 650\nset txtEditSubfieldSubfield a\nset txtEditSubfieldFieldData Felines\nset txtEditSubfieldReplaceWith Cats\nclick cmdEditSubfieldsReplaceText\n" +
                    // nested with a row selected: inserted below it
                    "select TaskTable 8\n" + string.Format(add, 9) + "select cmbSelectTaskList 0\nclick cmdSelectTask\nselect TaskTable\n" +
                    string.Format(add, 12) + "set txtPattern =099  \\\\$a{001}\nclick cmdProcess\n" +
                    string.Format(add, 13) + caseStep + string.Format(add, 14) + caseStep + string.Format(add, 15) + caseStep +
                    string.Format(add, 16) + caseStep + string.Format(add, 17) + caseStep +
                    string.Format(add, 18) + string.Format(add, 19) + "click cmdOK\n" +
                    string.Format(add, 20) + "set txtInput a comment\nclick cmdOK\n" + string.Format(add, 21) +
                    // edit the first step and save; move the second up, then delete the last, each time Close asks to save
                    "select TaskTable 0\nclick cmdEdit\nset txtReplaceReplace Kittens\nclick cmdReplaceAll\nclick cmdSave\n" +
                    "select TaskListTableView 1\nclick rdEditSelectedTask\nselect TaskTable 1\nclick cmdMoveUP\nclick cmdClose\n" +
                    "select TaskListTableView 1\nclick rdEditSelectedTask\nselect TaskTable 19\nclick cmdDelete\nclick cmdClose\n" +
                    "select TaskListTableView 1\nclick rdEditSelectedTask\nprint txtDescription\nprint TaskTable\nquit\n", records);

                // The saved lines in order. ADD comes first because the second step was moved up,
                // and REPLACE holds the "Kittens" from editing step 0.
                string[] expected = {
                    "ADD\t500\t\\\\$aNote.\t0\t",
                    "REPLACE\tCats\tKittens\t0\t\t1",
                    "DELETE\t650\tDogs\t1\tfalse\tfalse\tfalse",
                    "EDITFIELD\t245\ttitle\t0\tTitle\t",
                    "INDICATOR\t245\t10\t\t04",
                    "SWAP\t245\t\tc\t\t100\t\ta\t0\t0\t1\t\t0\t0\t0",
                    "COPY\t001\t035\tfalse\t\t\tfalse",
                    "SUBFIELD_REMOVE\t245\tc\t\t0|0",
                    "SUBFIELD_EDIT\t650\ta\tFelines\tCats\t0|0",
                    "TASK_LIST\tInner\ttask0.txt\t",
                    "BUILDNEWFIELD\t=099  \\\\$a{001}\tfalse\tfalse\tfalse\tfalse",
                    "LOWERCASE\t245$a", "UPPERCASE\t245$a", "TITLECASE\t245$a", "INITIALCASE\t245$a", "INITIALCHARACTERCASE\t245$a",
                    "CLEANSMARTCHARACTERS\tsmartlist.txt",
                    "CONVERTTODECIMAL\t034:d:e:f:g",
                    "#a comment" };
                // Main's file is task2.txt, as SetUpTasks numbers it.
                string[] saved = File.ReadAllLines(run.UserData + "macros/task2.txt");
                Assert.Equal(new[] { "#DESCRIPTION#All kinds" }.Concat(expected).ToArray(), saved);
                // Each of the two Close clicks after a change asks to save.
                Assert.Equal(2, ProgramRunner.Count(output, "alert: Task has changed...would you like to save?"));
                // Opened again, the editor shows the same steps (a nested task with its full path).
                string shown = output.Substring(output.LastIndexOf("window: frmTaskEditor"));
                // The editor shows the nested task's file as a full path under macros/, where the
                // file holds only its name.
                Assert.Contains("All kinds\n" + string.Join("\n", expected).Replace("\ttask0.txt", "\t" + run.UserData + "macros/task0.txt"), shown);
            }
        }

        /// <summary>
        /// Reopening each saved step and pressing its button without changes must write back the
        /// same line, and running the task must follow those options.
        /// </summary>
        [Fact]
        public void StepsEditedAgainKeepTheOptionsTheyWereSavedWith()
        {
            using (var run = new ProgramRunner())
            {
                string records = run.TempFile("in.mrk", Records);
                string list = run.TempFile("delete.txt", "Dogs\n");
                string[] lines = {
                    "#DESCRIPTION#options",
                    "EDITFIELD\t245\tFIRST\t0\tLast\t",            // 0 = match case
                    "EDITFIELD\t245\tSECOND\t1\tOther\t",          // 1 = any case
                    "SWAP\t245\t\tbc\t\t100\t\t\t0\t0\t0\t\t0\t0\t0", // last 0 = every listed subfield
                    "ADD\t500\t\\\\$aNew note.\t0\t",              // 0 = nothing ticked
                    "REPLACE\tCa(ts)/m\tFelines\t2\t\t1",         // 2 = regex; "/m" = multiline
                    "ADD\t590\t\\\\$aTwo.\t106\t/^=001  rec2/",     // if present, a regular expression
                    "DELETE\t650\t" + list + "\t1\tfalse\tfalse\ttrue", // last true = batch delete from a list
                    "REPLACE\t^(=245  .*)\\n(=500  )/m\t$1\\n=246  3\\$aucase(v)ariant\\tone.\\n$2\t2\t\t1" }; // "\n", "\t" kept as typed
                SetUpTasks(run, "Options", string.Join("\n", lines) + "\n");
                run.Run("click mnuToolsManageTasks\nselect TaskListTableView 0\nclick rdEditSelectedTask\n" +
                    "select TaskTable 0\nclick cmdEdit\nclick cmdEditFieldProcess\n" +
                    "select TaskTable 1\nclick cmdEdit\nclick cmdEditFieldProcess\n" +
                    "select TaskTable 2\nclick cmdEdit\nclick cmdSwapFieldsProcess\n" +
                    "select TaskTable 3\nclick cmdEdit\nclick cmdAddDelete_AddField\n" +
                    "select TaskTable 4\nclick cmdEdit\ncheck ckReplaceUseRegularExpressions\ncheck ckReplaceMultiline\nclick cmdReplaceAll\n" +
                    "select TaskTable 5\nclick cmdEdit\nclick cmdAddDelete_AddField\n" +
                    "select TaskTable 6\nclick cmdEdit\nclick cmdAddDelete_DeleteField\n" +
                    "select TaskTable 7\nclick cmdEdit\ncheck ckReplaceUseRegularExpressions\ncheck ckReplaceMultiline\nclick cmdReplaceAll\nclick cmdSave\nquit\n", records);
                // The file must be unchanged, line for line.
                Assert.Equal(lines, File.ReadAllLines(run.UserData + "macros/task0.txt"));

                // Run, each step does what its saved option says.
                string output = run.Run("select mnuTaskMenu 0\nprint rEdit\nquit\n", records);
                // "FIRST" with match case does not hit "First", so record 1's title stays.
                Assert.Contains("=245  10$aFirst title /$cSmith.\n", output);
                // "SECOND" with any case hits "Second", giving "Other".
                Assert.Contains("=245  10$aOther title /$cJones.\n", output);
                // Record 2 gets the new 500 after the old one and the 590, and its 650 Dogs is
                // deleted by the list file, so the record ends there.
                Assert.Contains("=500  \\\\$aOld note.\n=500  \\\\$aNew note.\n=590  \\\\$aTwo.\n\n", output);
                // The regex Ca(ts) turns "Cats." into "Felines.".
                Assert.Contains("=650  \\0$aFelines.\n", output);
                // The multiline regex puts a 246 between 245 and 500. ucase(v) gives "V" and the
                // typed \t becomes a real tab.
                Assert.Contains("=245  10$aOther title /$cJones.\n=246  3\\$aVariant\tone.\n=500  ", output);
            }
        }

        [Fact]
        public void TaskMenuRunsASavedTaskOnTheOpenRecords()
        {
            using (var run = new ProgramRunner())
            {
                string records = run.TempFile("in.mrk", Records);
                // Main replaces, skips its comment line, deletes the Dogs 650, builds 099 from
                // 001, then runs Nested, which upper-cases 650$a.
                SetUpTasks(run,
                    "Nested", "#DESCRIPTION#inner\nUPPERCASE\t650$a\n",
                    "Main", "#DESCRIPTION#main\nREPLACE\tCats\tFelines\t0\t\t1\n#a comment\nDELETE\t650\tDogs\t1\tfalse\tfalse\tfalse\n" +
                            "BUILDNEWFIELD\t=099  \\\\$a{001}\tfalse\tfalse\tfalse\tfalse\nTASK_LIST\tNested\ttask0.txt\t\n",
                    "Quiet", "#DESCRIPTION#nothing to report\n#only a comment\n");
                // Menu item 1 is Main and item 2 is Quiet, which holds only comments.
                string output = run.Run("select mnuTaskMenu 1\nprint txtResultsView\nprint rEdit\nclick cmdClose\nselect mnuTaskMenu 2\nquit\n", records);
                Assert.Contains("Your Task has completed.", output);
                Assert.Contains("Replace Results:", output);
                Assert.Contains("Build New Field Results:", output);
                Assert.Contains("Upper Case Successfully Processed", output);
                // Felines was upper-cased by the nested task, so the nested step ran after the
                // replace.
                Assert.Contains("=LDR  00000nam  2200000 a 4500\n=001  rec1\n=099  \\\\$arec1\n=100  1\\$aSmith.\n=245  10$aFirst title /$cSmith.\n=650  \\0$aFELINES.\n\n", output);
                // Record 2 lost its 650 Dogs and gained the 099.
                Assert.Contains("=001  rec2\n=099  \\\\$arec2\n=245  10$aSecond title /$cJones.\n=500  \\\\$aOld note.\n\n", output);
                Assert.Contains("alert: Task has completed.", output);
            }
        }

        /// <summary>
        /// Batch processing applies a task to each matching file of a folder and writes the results
        /// to processed_files.
        /// </summary>
        [Fact]
        public void BatchRunsATaskOverEveryFileOfAFolder()
        {
            using (var run = new ProgramRunner())
            {
                SetUpTasks(run, "Main", "#DESCRIPTION#main\nREPLACE\tCats\tFelines\t0\t\t1\nADD\t590\t\\\\$aDone.\t0\t\n");
                Directory.CreateDirectory(run.Home + "/in");
                File.WriteAllText(run.Home + "/in/a.mrk", Records);
                File.WriteAllText(run.Home + "/in/b.mrk", Records.Replace("Cats", "Birds"));
                // This file does not match the .mrk file type, so it is not processed, and the
                // count stays at 2.
                File.WriteAllText(run.Home + "/in/skip.txt", "not a record");
                Directory.CreateDirectory(run.Home + "/in2/sub");
                File.WriteAllText(run.Home + "/in2/sub/c.mrk", Records);
                // A symbolic link to a missing file gives a subfolder entry that cannot be read.
                // The ln command makes this a Unix-only test.
                System.Diagnostics.Process.Start("ln", "-s " + run.Home + "/nowhere.mrk " + run.Home + "/in2/sub/d.mrk").WaitForExit();
                string output = run.Run("click mnuToolsBatchProcess\nset txtBatchSourceDir " + run.Home + "/in\nset txtBatchFileTypes .mrk\n" +
                    "check ckLoadTasks\nselect cmbBatchFunction Main\nclick cmdBatchProcess\nprint txtBatchResults\n" +
                    // files of subfolders go to the top processed_files too
                    "set txtBatchSourceDir " + run.Home + "/in2\ncheck ckBatchProcessIncludeSubfolders\nclick cmdBatchProcess\nprint txtBatchResults\nquit\n");
                Assert.Contains("2 files were successfully processed.", output);
                Assert.Equal(new[] { "a.mrk", "b.mrk" }, Directory.GetFiles(run.Home + "/in/processed_files").Select(Path.GetFileName).OrderBy(f => f).ToArray());
                string a = File.ReadAllText(run.Home + "/in/processed_files/a.mrk");
                Assert.Contains("=650  \\0$aFelines.", a);
                // Two 590s, one per record of a.mrk.
                Assert.Equal(2, ProgramRunner.Count(a, "=590  \\\\$aDone."));
                // b.mrk has no Cats, so Birds stays.
                Assert.Contains("=650  \\0$aBirds.", File.ReadAllText(run.Home + "/in/processed_files/b.mrk"));
                // The file from in2/sub was written to in2/processed_files.
                Assert.Contains("=650  \\0$aFelines.", File.ReadAllText(run.Home + "/in2/processed_files/c.mrk"));
                // a file of a subfolder that cannot be read is reported
                Assert.Contains("Error Processing Files:\n" + run.Home + "/in2/sub/d.mrk\n", output);
            }
        }

        /// <summary>
        /// Build New Field makes a field from a pattern with {tag} and {tag$code} placeholders,
        /// under several options.
        /// </summary>
        [Fact]
        public void BuildNewFieldAddsAFieldMadeFromOtherFields()
        {
            using (var run = new ProgramRunner())
            {
                string records = run.TempFile("in.mrk", Records);
                string output = run.Run("click mnuToolsBuildNewField\n" +
                    // data of two fields, ending punctuation dropped
                    "set txtPattern =099  \\\\$a{001} {245$a}\ncheck ckEscapeData\nclick cmdProcess\n" +
                    // a record without 100 is left out
                    "set txtPattern =590  \\\\$a{100$a}\nuncheck ckEscapeData\nclick cmdProcess\n" +
                    // always added, but only where no 590 is present
                    "set txtPattern =590  \\\\$aBy {100$a}\ncheck ckAlwaysAdd\ncheck ckAddIfNotPresent\nclick cmdProcess\n" +
                    // the new 500 takes the place of the old
                    "set txtPattern =500  \\\\$aNew {001}\nuncheck ckAlwaysAdd\nuncheck ckAddIfNotPresent\ncheck ckReplaceData\nclick cmdProcess\n" +
                    "print rEdit\nquit\n", records);
                // Counts in order: 099 in both records, so 2; 590 only where a 100 exists, so 1;
                // "By" only in record 2, which has no 590, so 1; 500 in both, so 2.
                Assert.Equal(new[] { "alert: 2 fields were added. [OK]", "alert: 1 fields were added. [OK]", "alert: 1 fields were added. [OK]", "alert: 2 fields were added. [OK]" },
                    output.Split('\n').Where(l => l.StartsWith("alert:")).ToArray());
                // With escape on, "First title /" loses its ending punctuation. The 590 "Smith."
                // keeps its period because escape was off.
                Assert.Contains("=001  rec1\n=099  \\\\$arec1 First title\n=100  1\\$aSmith.\n=245  10$aFirst title /$cSmith.\n=500  \\\\$aNew rec1\n=590  \\\\$aSmith.\n=650", output);
                // Record 2 has no 100, so "By " is left with nothing after it, and its old 500 was
                // replaced by "New rec2".
                Assert.Contains("=001  rec2\n=099  \\\\$arec2 Second title\n=245  10$aSecond title /$cJones.\n=500  \\\\$aNew rec2\n=590  \\\\$aBy \n=650", output);
            }
        }
    }
}

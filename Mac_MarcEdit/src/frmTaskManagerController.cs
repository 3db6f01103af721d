/*
 * Manages the task list window, where a tab-separated index, _tasks.txt under the task data path,
 * pairs each task name with its task file, and the table shows one row per indexed file that
 * exists. LoadMacros rebuilds the table from that index, restoring _tasks.bak when the index is
 * missing or empty. SaveMacros writes the table back, optionally appending one new entry, while
 * holding a _tasks.lock file, and refreshes the backup. Most handlers that change tasks call
 * SaveMacros and then LoadMacros so the table matches the file on disk. Export and import pass
 * task files through a shared task_temp folder and a zip archive, carrying each task's name before
 * a '.-' separator in the file name.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Foundation;
using AppKit;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Text;
using System.Collections;

//multithreading stuff
using System.Threading;


namespace Mac_MarcEdit
{
	[Register ("frmTaskManagerController")]
	public partial class frmTaskManagerController : NSWindowController
	{
		/// <summary>
		/// Backs TaskListTableView; column 0 holds the task name, column 1 the full task file path
		/// and column 2 the description, as filled by LoadMacros.
		/// </summary>
		TableController tableController;
		/// <summary>
		/// Editor window that owns this manager; CmdClose_Activated calls ReloadTasks on it, so it
		/// must be set before the Close button is used.
		/// </summary>
		frmMarcEditorController pCaller = null;


		#region Constructors

		// Called when creating the view controller from a XIB file
		public frmTaskManagerController (IntPtr handle) : base (handle)
		{ }
		
		// Called when creating the view controller from a serialized object
		[Export ("initWithCoder:")]
		public frmTaskManagerController (NSCoder coder) : base (coder)
		{ }
		
		public frmMarcEditorController MarcEditor_Window{
			set { pCaller = value; }
			get { return pCaller; }
		}

		// Call to load from the XIB/NIB file
		public frmTaskManagerController () : base ("frmTaskManager")
		{
		}
		
		#endregion
		
		// Strongly typed window accessor
		public new frmTaskManager Window {
			get { return (frmTaskManager)base.Window; }
		}

		#region "Events"
		/// <summary>
		/// Outlets are connected only once the nib has loaded, so the table controller and handlers
		/// are wired here; LoadMacros runs last because it fills tableController.
		/// </summary>
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			this.tableController = new TableController (TaskListTableView);
			cmdClose.Activated += CmdClose_Activated;
			rdCreateNewTask.Activated += RdCreateNewTask_Activated;
			rdCloneTask.Activated += RdCloneTask_Activated;
			rdDeleteSelected.Activated += RdDeleteSelected_Activated;
			rdRenameTask.Activated += RdRenameTask_Activated;
			rdExportTasks.Activated += RdExportTasks_Activated;
			rdImportTask.Activated += RdImportTask_Activated;
			rdEditSelectedTask.Activated += RdEditSelectedTask_Activated;
			rdRelinkTasks.Activated += RdRelinkTasks_Activated;
			rdBackupTasks.Activated += RdBackupTasks_Activated;
			helpers h = new helpers();
			h.SizeLabels(this.Window);
			LoadMacros();
		}

		/// <summary>
		/// Copies each selected task file into a fresh task_temp folder as sanitized task name +
		/// '.-' + original file name, zips that folder to a temp file, then moves the zip onto the
		/// chosen path. Example: task 'A/B' with file tasksfile-1.txt is archived as
		/// 'AB.-tasksfile-1.txt', since '/' is not allowed in a file name.
		/// </summary>
		private void RdExportTasks_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();

			if (TaskListTableView.SelectedRow < 0)
			{
				h.MessageBox(this, "You must select a task(s) to export", "User Input Error");
				return;
			}

			string tmp_export_file = h.SaveDialog(this.Window, "Save File", System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop), new string[] { "task" });
			// The save dialog returns an empty string when cancelled, so nothing is exported.
			if (tmp_export_file.Trim().Length == 0)
			{
				//user hit the cancel button...
				return;
			}

			FastZip zip = new FastZip();

			string temp = System.IO.Path.GetTempPath();
			if (!temp.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
				temp += System.IO.Path.DirectorySeparatorChar.ToString();
			try
			{
				// Import uses the same folder name, so it is wiped first to keep files from an
				// earlier export or import out of this archive.
				temp += "task_temp" + System.IO.Path.DirectorySeparatorChar;
				if (!System.IO.Directory.Exists(temp))
				{
					System.IO.Directory.CreateDirectory(temp);
				}
				else
				{
					System.IO.Directory.Delete(temp, true);
					System.IO.Directory.CreateDirectory(temp);
				}

				char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();

				for (int i = 0; i < tableController.GetRowCount(TaskListTableView); i++)
				{
					if (TaskListTableView.IsRowSelected(i))
					{
						// The import side splits at the first '.-' to recover the name, so a task
						// name containing '.-' comes back cut at that point.
						string filename = string.Concat(tableController.GetItem(i, 0).Where(y => !invalidChars.Contains(y)).ToArray());
						System.IO.File.Copy(tableController.GetItem(i, 1), temp + filename + ".-" + System.IO.Path.GetFileName(tableController.GetItem(i, 1)), true);
					}
				}

				string temp_filename = h.GenerateTempFile();
				// Recursive zip of the whole folder with an empty filter, so every copied file
				// goes in.
				zip.CreateZip(temp_filename, temp, true, "");

				try
				{
					// File.Move fails when the destination exists, so an existing file at the
					// chosen path is removed first.
					if (System.IO.File.Exists(tmp_export_file))
					{
						System.IO.File.Delete(tmp_export_file);
					}

					System.IO.File.Move(temp_filename, tmp_export_file);
					h.MessageBox(this, "Files have been generated", "Export Tasks");
				}
				catch (Exception x)
				{
					h.MessageBox(this, x.ToString(), "Export Error");
				}
			}
			catch (Exception x)
			{
				h.MessageBox(this, x.ToString(), "Export Error");
			}
		}

		/// <summary>
		/// A '&lt;path&gt;.lock' file beside a task marks it as being edited, and its presence
		/// refuses a second edit. The lock is created before ShowWindow and removed as soon as
		/// ShowWindow returns.
		/// </summary>
		private void RdEditSelectedTask_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string path = string.Empty;

			if (TaskListTableView.SelectedRow > -1)
			{
				path = tableController.GetItem((int)TaskListTableView.SelectedRow, 1);
				if (System.IO.File.Exists(path + ".lock"))
				{
					h.MessageBox(this, "File is currently locked for edit.", "");
					return;
				}

				frmTaskEditorController window = new frmTaskEditorController();
				window.TaskName = tableController.GetItem((int)TaskListTableView.SelectedRow, 0);
				window.TaskPath = path;
				CreateLockFile(path + ".lock");
				window.Window.Center();
				window.ShowWindow(this);
				RemoveLockFile(path + ".lock");
			}
		}

		/// <summary>
		/// Unpacks a .task or .zip archive, or copies any other chosen file as is, into task_temp,
		/// then stores each file as a new tasksfile-&lt;guid&gt;.txt in the task data path and
		/// registers it through SaveMacros. htable maps each file's original name, the part after
		/// '.-', to its new path, so a second pass can point TASK_LIST references inside imported
		/// tasks at the new files via FixPaths.
		/// </summary>
		private void RdImportTask_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			Hashtable htable = new Hashtable();
			string import_filename = h.OpenDialog(this, "Import Task Export File", System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop), new string[] { "task", "zip", "txt" }, true);

			if (import_filename != "")
			{
				FastZip zip = new FastZip();

				string temp = System.IO.Path.GetTempPath();
				if (!temp.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
					temp += System.IO.Path.DirectorySeparatorChar.ToString();
				try
				{
					temp += "task_temp" + System.IO.Path.DirectorySeparatorChar;
					if (!System.IO.Directory.Exists(temp))
					{
						System.IO.Directory.CreateDirectory(temp);
					}
					else
					{
						System.IO.Directory.Delete(temp, true);
						System.IO.Directory.CreateDirectory(temp);
					}
				}
				catch { }

				// The extension test is case-insensitive; archives are extracted, anything else is
				// copied unchanged.
				if (import_filename.ToLower().EndsWith(".task") || import_filename.ToLower().EndsWith(".zip"))
				{
					try
					{
						zip.ExtractZip(import_filename, temp, "");
					}
					catch
					{
						h.MessageBox(this, "Unable to import export file.  Please ensure that this file is in the correct format.", "Import Task Error");
						return;
					}
				}
				else
				{
					try
					{
						System.IO.File.Copy(import_filename, System.IO.Path.Combine(temp, System.IO.Path.GetFileName(import_filename)), true);
					}
					catch
					{
						h.MessageBox(this, "Unable to import task file.");
						return;
					}
				}
				//get the task list file...

				string[] files = System.IO.Directory.GetFiles(temp);
				string current_path = h.TaskDataPath(false);
				foreach (string file in files)
				{
					string filename = System.IO.Path.GetFileName(file);
					string original_name = "";
					// Example: 'My Task.-tasksfile-1.txt' gives task name 'My Task' and
					// original_name 'tasksfile-1.txt'; without '.-' the whole file name becomes
					// the task name and original_name stays empty.
					if (filename.IndexOf(".-") > -1)
					{
						filename = filename.Substring(0, filename.IndexOf(".-"));
						original_name = System.IO.Path.GetFileName(file).Substring((filename.Length + 2));
					}

					// The 'N' GUID format is 32 hex digits without dashes, giving a fresh file
					// name on each pass.
					string tmp_filename = h.TaskDataPath(false) + "tasksfile-" + System.Guid.NewGuid().ToString("N") + ".txt";

					// Two files with the same original name, such as two plain files that both
					// have the empty key, cannot both be mapped; the user is warned and the later
					// file is imported without a path mapping.
					if (!htable.ContainsKey(original_name))
					{
						htable.Add(original_name, tmp_filename);
					}
					else
					{
						h.MessageBox(this, "All paths to your task lists may not have imported correctly...the tool has run into a problem.  Sorry.  Please check your task list and edit appropriately", "Import Task Error");
					}

					if (System.IO.File.Exists(tmp_filename))
					{
						if (!h.MessageBox(this, "Importing these files will overwrite existing data.  Would you like to continue?", "Import Task: Overwrite File", true))
						{
							h.MessageBox(this, "Process has been terminated.", "Import Process Complete");
							return;
						}
					}

					System.IO.File.Create(tmp_filename).Close();
					// Contents are copied as UTF-8 without a byte order mark.
					System.IO.StreamReader sr = new System.IO.StreamReader(file, new System.Text.UTF8Encoding(false));
					string input = sr.ReadToEnd();
					sr.Close();
					System.IO.StreamWriter sw = new System.IO.StreamWriter(tmp_filename, false, new System.Text.UTF8Encoding(false));
					sw.Write(input);
					sw.Close();

					// LoadMacros must follow each SaveMacros, because SaveMacros rewrites the
					// index from the table rows plus one new entry; without the reload the next
					// pass would drop the entry just added.
					SaveMacros(filename, tmp_filename, "");
					LoadMacros();
				}

				foreach (string filename in htable.Keys)
				{
					System.IO.StreamReader sr = new System.IO.StreamReader(htable[filename].ToString(), new System.Text.UTF8Encoding(false));
					string input = sr.ReadToEnd();
					sr.Close();
					// Only task files that reference other task lists need their paths rewritten.
					if (input.IndexOf("TASK_LIST") > -1)
					{
						input = FixPaths(input, htable);
					}

					System.IO.StreamWriter sw = new System.IO.StreamWriter(htable[filename].ToString(), false, new System.Text.UTF8Encoding(false));
					sw.Write(input);
					sw.Close();
				}

				try
				{
					// Removes the extracted files so the next export or import starts from an
					// empty folder.
					System.IO.Directory.Delete(temp, true);
				}
				catch (Exception x)
				{
					h.MessageBox(this, x.ToString(), "Import Task Error");
				}
			}
		}

		/// <summary>
		/// Normalizes line endings to \n, then in each line starting with TASK_LIST replaces the
		/// third tab field with the new path of the first original name it contains, in Hashtable
		/// key order. Example: 'TASK_LIST\tx\told/tasksfile-1.txt' with key 'tasksfile-1.txt'
		/// mapped to '/data/tasksfile-ab.txt' becomes 'TASK_LIST\tx\t/data/tasksfile-ab.txt'. Lines
		/// are rejoined with Environment.NewLine.
		/// </summary>
		string FixPaths(string tmp_contents, Hashtable htable)
		{
			//standardize newlines
			if (tmp_contents.IndexOf("\r\n") > -1)
				tmp_contents = tmp_contents.Replace("\r\n", "\n");
			else if (tmp_contents.IndexOf("\r") > -1)
				tmp_contents = tmp_contents.Replace("\r", "\n");

			string[] lines = tmp_contents.Split("\n".ToCharArray());
			for (int i = 0; i < lines.Length; i++)
			{
				if (lines[i].StartsWith("TASK_LIST"))
				{
					string[] data = lines[i].Split("\t".ToCharArray());
					foreach (string key in htable.Keys)
					{
						// This assumes every TASK_LIST line has at least three tab-separated
						// fields; a shorter line throws here. The empty key of a plain file,
						// which has no original name, matches nothing.
						if (key.Length > 0 && data[2].IndexOf(key) > -1)
						{
							data[2] = htable[key].ToString();
							break;
						}
					}
					lines[i] = string.Join("\t", data);
				}
			}
			tmp_contents = string.Join(System.Environment.NewLine, lines);
			return tmp_contents;
		}

		/// <summary>
		/// Switches only delete, clone, edit and create; rename, import, export, relink and backup
		/// stay active. The red background and title mark the locked state.
		/// </summary>
		private void EditTasks(bool bEnabled)
		{
			rdDeleteSelected.Enabled = bEnabled;
			rdCloneTask.Enabled = bEnabled;
			rdEditSelectedTask.Enabled = bEnabled;
			rdCreateNewTask.Enabled = bEnabled;
			if (bEnabled)
			{
				this.Window.Title = "Task Manager";
				TaskListTableView.BackgroundColor = NSColor.White;
			}
			else
			{
				this.Window.Title = "Task Manager: EDITING LOCKED...USING LOCAL NETWORKED TASKS";
				TaskListTableView.BackgroundColor = NSColor.Red;
			}


		}
		    
		/// <summary>
		/// Rebuilds the table from _tasks.txt: each nonblank line is split on tabs, field 1 is
		/// resolved against the task data path, keeping only its file name when rooted, and a row
		/// is added only when that file exists. Example: 'Fix 245\t/old/tasksfile-1.txt' resolves
		/// to TaskDataPath + 'tasksfile-1.txt'. A missing index is created empty, with its folder
		/// when that is absent too.
		/// </summary>
		private void LoadMacros()
		{
			helpers h = new helpers();
			StreamReader sr = null;
			tableController.ClearItems();
			// A task data path containing '.network' puts the window into its locked, networked
			// mode.
			if (h.TaskDataPath(false).IndexOf(".network") > -1)
			{
				EditTasks(false);
			}
			else
			{
				EditTasks(true);
			}

			//check to see if the file exists...if not check to see if a bak exists...if yes, copy the bak into place and
			//use it...

			if (!System.IO.File.Exists(h.TaskDataPath(false) + "_tasks.txt") && System.IO.File.Exists(h.TaskDataPath(false) + "_tasks.bak"))
			{
				try
				{
					// Overwrite is off here because the index is known to be absent.
					System.IO.File.Copy(h.TaskDataPath(false) + "_tasks.bak", h.TaskDataPath(false) + "_tasks.txt", false);
				}
				catch { }
			}
			else if (System.IO.File.Exists(h.TaskDataPath(false) + "_tasks.txt") && System.IO.File.Exists(h.TaskDataPath(false) + "_tasks.bak"))
			{
				FileInfo currentFile = new FileInfo(h.TaskDataPath(false) + "_tasks.txt");
				// A zero-length index is treated as lost and replaced from the backup.
				if (currentFile.Length == 0)
				{
					//file is blank...copy over the old...
					try
					{
						System.IO.File.Copy(h.TaskDataPath(false) + "_tasks.bak", h.TaskDataPath(false) + "_tasks.txt", true);
					}
					catch { }
				}
			}

			try
			{
				if (System.IO.File.Exists(h.TaskDataPath(false) + "_tasks.txt"))
				{
					sr = new StreamReader(h.TaskDataPath(false) + "_tasks.txt", System.Text.Encoding.UTF8);
					string line = "";
					while (sr.Peek() > -1)
					{
						line = sr.ReadLine();
						if (line.Trim().Length > 0)
						{
							string[] arrLine = line.Split("\t".ToCharArray());
							// A nonblank line without a tab throws here; the catch below reports
							// it and the lines after it are not loaded.
							string filetmp = arrLine[1];
							if (System.IO.Path.IsPathRooted(filetmp))
							{
								filetmp = h.TaskDataPath(false) + System.IO.Path.GetFileName(filetmp);
							}
							else
							{
								filetmp = h.TaskDataPath(false) + filetmp;
							}
							if (System.IO.File.Exists(filetmp))
							{
								tableController.Add(new TObject(arrLine[0], filetmp, GetDescription(filetmp), "", "", "", "", "", "", ""));
							}

						}

					}
					sr.Close();
				}
				else
				{
					if (!System.IO.Directory.Exists(h.TaskDataPath(false)))
					{
						System.IO.Directory.CreateDirectory(h.TaskDataPath(false));
						System.IO.File.Create(h.TaskDataPath(false) + "_tasks.txt").Close();
					}
					else
					{
						System.IO.File.Create(h.TaskDataPath(false) + "_tasks.txt").Close();
					}

				}
			}
			catch (Exception x)
			{
				h.MessageBox(this, "The following Exception occurred while trying to load your task list: \n" + x.ToString());
				if (sr != null)
				{
					sr.Close();
				}
			}

			if (sr != null)
			{
				sr.Close();
			}
		}

		private void RdRenameTask_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			if (TaskListTableView.SelectedRow > -1)
			{
				// An empty or cancelled input leaves the task name and index unchanged.
				string Name = h.InputBox(this.Window, "Rename Selected Task", "Rename task: " + tableController.GetItem((int)TaskListTableView.SelectedRow, 0), "");
				if (!String.IsNullOrEmpty(Name))
				{
					// Only the table cell changes here; SaveMacros then writes the table out and
					// LoadMacros rereads it.
					tableController.SetItem(Name, (int)TaskListTableView.SelectedRow, 0);
					SaveMacros();
					LoadMacros();
				}
			}
		}

		/// <summary>
		/// Zips the whole task data folder, with subfolders, into the chosen archive file; any
		/// exception from zipping is reported with its message and skips the success notice.
		/// </summary>
		private void RdBackupTasks_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string ArchiveFile = h.SaveDialog(this.Window, "Archive File", h.ConfigPath(), new string[] { "zip", "*.*" });
			try
			{

				if (System.IO.Directory.Exists(h.TaskDataPath(false)) == true)
				{
					FastZip MarcEditZip = new FastZip();
					MarcEditZip.CreateZip(ArchiveFile, h.TaskDataPath(false), true, null);
				}

			}
			catch (Exception x)
			{
				h.MessageBox(this, "Back up wasn't able to save.\nException Message: \n" + x.Message, "");
				return;
			}
			h.MessageBox(this, "Back has been saved successfully.", "");
		}

		/// <summary>
		/// Rows are walked from last to first so removing one does not shift the indexes still to
		/// be visited. Confirmation is asked once, at the first selected row, and answering no
		/// returns before anything is removed. Each removed row's task file is deleted from disk,
		/// and the index is rewritten only after the loop.
		/// </summary>
		private void RdDeleteSelected_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			bool? bResult = null;

			if (TaskListTableView.SelectedRowCount > 0)
			{
				for (int i = (int)(TaskListTableView.RowCount)-1; i >-1; i--)
				{
					if (TaskListTableView.IsRowSelected(i))
					{
						if (bResult == null)
							bResult = h.MessageBox(this, "Are you sure you want to delete this task?", "Delete Task", true);
						if (bResult == false)
							return;


						string path = tableController.GetItem(i, 1);
						tableController.DeleteItem(i);
						if (System.IO.File.Exists(path))
						{
							System.IO.File.Delete(path);
						}
					}

				}

				SaveMacros();
				LoadMacros();
			}
			else
			{
				h.MessageBox(this, "You must select an item to delete.", "Task Management Error");
			}
		}

		private void RdRelinkTasks_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			// The dialog returns the chosen paths joined by '|'.
			string selected_files = h.OpenDialogMultipleFiles(this, "Link Files", h.TaskDataPath(false), new string[] { "txt" }, true);
			if (selected_files.Length > 0)
			{
				string taskcontents = System.IO.File.ReadAllText(h.TaskDataPath(false) + "_tasks.txt", Encoding.UTF8);
				// Ensures the first appended entry starts on its own line.
				if (!taskcontents.EndsWith(Environment.NewLine))
				{
					taskcontents += Environment.NewLine;
				}

				foreach (string line in selected_files.Split("|".ToCharArray()))
				{
					// Each file name serves as both task name and file field. Example:
					// '/a/x.txt|/b/y.txt' appends 'x.txt\tx.txt\t' and 'y.txt\ty.txt\t';
					// LoadMacros then shows those whose file exists in the task data path.
					taskcontents += System.IO.Path.GetFileName(line) + "\t" + System.IO.Path.GetFileName(line) + "\t" + Environment.NewLine;
				}
				System.IO.File.WriteAllText(h.TaskDataPath(false) + "_tasks.txt", taskcontents, Encoding.UTF8);
				LoadMacros();
				h.MessageBox(this, "Selected files have been added to the current task index at: \nFile: " + h.TaskDataPath(false) + "_tasks.txt", "");

			}
		}

		/// <summary>
		/// Copies the first selected task's file to a new time-stamped file and registers it under
		/// the entered name.
		/// </summary>
		private void RdCloneTask_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			if (TaskListTableView.SelectedRowCount == 0)
			{
				h.MessageBox(this, "You must select the task you wish to clone.", "User Input Error");
				return;
			}
			string taskname = "";
			DateTime now = DateTime.Now;
			taskname = h.InputBox(this.Window, "Clone a Task", "Enter a Task Name", "");
			if (!String.IsNullOrEmpty(taskname))
			{
				// File name pattern is tasksfile-YYYY_MM_DD_HHmmss followed by the milliseconds
				// without padding, so it varies in length.
				string filePath = h.TaskDataPath(false) + "tasksfile-" + now.Year.ToString("0000") + "_" + now.Month.ToString("00") + "_" + now.Day.ToString("00") + "_" + now.Hour.ToString("00") + now.Minute.ToString("00") + now.Second.ToString("00") + now.Millisecond.ToString() + ".txt";
				System.IO.File.Copy(tableController.GetItem((int)TaskListTableView.SelectedRow, 1), filePath, true);

				SaveMacros(taskname, filePath, "");
				LoadMacros();
			}
		}

		/// <summary>
		/// Acts only when the radio cell is on; creates an empty time-stamped task file, in the
		/// same pattern as a clone, and registers it under the entered name.
		/// </summary>
		private void RdCreateNewTask_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			if (rdCreateNewTask.State == AppKit.NSCellStateValue.On)
			{
				string taskname = "";
				DateTime now = DateTime.Now;
				taskname = h.InputBox(this.Window, "Enter Task Name", "Enter Task Name", "");
				if (!String.IsNullOrEmpty(taskname))
				{
					string filePath = h.TaskDataPath(false) + "tasksfile-" + now.Year.ToString("0000") + "_" + now.Month.ToString("00") + "_" + now.Day.ToString("00") + "_" + now.Hour.ToString("00") + now.Minute.ToString("00") + now.Second.ToString("00") + now.Millisecond.ToString() + ".txt";
					System.IO.FileStream fs = System.IO.File.Create(filePath);
					fs.Flush();
					fs.Close();
					SaveMacros(taskname, filePath, "");
					LoadMacros();
				}
			}
		}

		private void CmdClose_Activated(object sender, EventArgs e)
		{
			// ReloadTasks runs before closing so the editor picks up any changes made here.
			MarcEditor_Window.ReloadTasks();
			this.Close();
		}

		#endregion

		#region "Support Functions"
		/// <summary>
		/// The first line of a task file may hold its description after a '#DESCRIPTION#' or '#'
		/// prefix. Example: '#DESCRIPTION#Fix 245' yields 'Fix 245'. Any other first line yields
		/// '', and so do an empty file, where ReadLine returns null and StartsWith throws, and any
		/// read error.
		/// </summary>
		private string GetDescription(string task_file)
		{
			try
			{
				StreamReader sr = new StreamReader(task_file);
				string line = sr.ReadLine();
				sr.Close();
				if (line.StartsWith("#DESCRIPTION#"))
				{
					return line.Substring("#DESCRIPTION#".Length);
				}
				else if (line.StartsWith("#"))
				{
					return line.Substring("#".Length);
				}
				else
					return "";
			}
			catch
			{
				return "";
			}
		}



		/// <summary>
		/// Checks up to three times, sleeping 500 ms after each hit, for another writer's
		/// _tasks.lock to disappear, then holds its own lock while rewriting _tasks.txt from the
		/// table plus the optional new entry. The old index is copied to _tasks.bak before the
		/// write and the new one after it, so the backup LoadMacros restores from matches the last
		/// save.
		/// </summary>
		private void SaveMacros(string newMacroName = "", string newMacroPath = "", string newMacroShort = "")
		{
			helpers h = new helpers();

			for (int i = 0; i < 3; i++)
			{
				//Check to see if the file is in use...
				if (System.IO.File.Exists(h.TaskDataPath(false) + "_tasks.lock"))
				{
					Thread.Sleep(500);
					if (i == 2)
					{
						if (System.IO.File.Exists(h.TaskDataPath(false) + "_tasks.lock"))
						{
							h.MessageBox(this, "Task file is in use...Unable to perform save operation at this time.");
							return;
						}
					}
				}
				else
				{
					break;
				}
			}


			StreamWriter sw = null;
			try
			{
				CreateLockFile(h.TaskDataPath(false) + "_tasks.lock");

				if (System.IO.File.Exists(h.TaskDataPath(false) + "_tasks.txt"))
				{
					try
					{
						System.IO.File.Copy(h.TaskDataPath(false) + "_tasks.txt", h.TaskDataPath(false) + "_tasks.bak", true);
					}
					catch { }
				}

				sw = new StreamWriter(h.TaskDataPath(false) + "_tasks.txt", false, Encoding.UTF8);
				string newLine = "";
				for (int i = 0; i < tableController.GetRowCount(TaskListTableView); i++)
				{
					//makes the file portable...
					newLine = tableController.GetItem(i, 0) + "\t" + System.IO.Path.GetFileName(tableController.GetItem(i, 1)) + "\t" + tableController.GetItem(i, 2);
					// Trim also strips tabs, so a row whose three fields are all empty is not
					// written.
					if (newLine.Trim().Length > 0)
					{
						sw.WriteLine(newLine);
					}
				}
				if (newMacroName.Trim().Length > 0)
				{
					// A rooted path is reduced to its file name so the index stays portable; a
					// relative one is stored as given.
					if (System.IO.Path.IsPathRooted(newMacroPath))
					{
						newLine = newMacroName + "\t" + System.IO.Path.GetFileName(newMacroPath) + "\t" + newMacroShort;
					}
					else
					{
						newLine = newMacroName + "\t" + newMacroPath + "\t" + newMacroShort;
					}
					sw.WriteLine(newLine);
				}
			}
			catch (Exception x)
			{
				h.MessageBox(this, "An error occurred while writing your task list:\n" + x.ToString());
				if (sw != null)
				{
					sw.Close();
				}
			}
			if (sw != null)
			{
				sw.Close();
			}

			// The catch above does not rethrow, so the lock is removed even after a failed write.
			RemoveLockFile(h.TaskDataPath(false) + "_tasks.lock");

			if (System.IO.File.Exists(h.TaskDataPath(false) + "_tasks.txt"))
			{
				try
				{
					System.IO.File.Copy(h.TaskDataPath(false) + "_tasks.txt", h.TaskDataPath(false) + "_tasks.bak", true);
				}
				catch { }
			}
		}

		/// <summary>
		/// Returns false when the file cannot be created; callers here do not check the result.
		/// </summary>
		bool CreateLockFile(string path)
		{
			try
			{
				System.IO.File.Create(path).Close();
				return true;
			}
			catch { }
			return false;
		}

		/// <summary>
		/// File.Delete does not throw for a file that is absent, so that case also returns true.
		/// </summary>
		bool RemoveLockFile(string path)
		{
			try
			{
				System.IO.File.Delete(path);
				return true;
			}
			catch { }
			return false;
		}

		#endregion





	}
}

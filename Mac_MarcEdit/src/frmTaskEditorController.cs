/*
 * Edits a task file held as a table of tab-delimited step lines, where the first field of each
 * line names the step type. AwakeFromNib wires the buttons, fills the step-kind list and loads
 * TaskPath into the table. It also fills the task-list picker from _tasks.txt in the task data
 * folder. Adding or editing a step goes through BuildTask, which opens the matching editor with
 * this window and a row index. SetTask places the finished line into the table, and SetTask,
 * delete and the move buttons raise IsChanged. On close, IsChanged decides whether to offer
 * SaveMacro, which writes the table back to TaskPath.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    [Register ("frmTaskEditorController")]
	public class frmTaskEditorController : NSWindowController
	{
		public frmTaskEditorController (IntPtr handle) : base (handle) {}

		[Export ("initWithCoder:")]
		public frmTaskEditorController (NSCoder coder) : base (coder) {}

		/// <summary>
		/// Loads the frmTaskEditor nib by name. Set TaskPath and TaskName before the window loads,
		/// because AwakeFromNib and LoadTask read them.
		/// </summary>
		public frmTaskEditorController () : base ("frmTaskEditor") {}

		/// <summary>
		/// Path of the task file. If it is empty, AwakeFromNib loads nothing, and SaveMacro always
		/// writes to this path.
		/// </summary>
		private string pTaskPath = string.Empty;
		public string TaskPath
		{
			get { return pTaskPath; }
			set { pTaskPath = value; }
		}

		/// <summary>
		/// Only shown in lbTaskName by LoadTask. It is shown even when the file turns out to be
		/// missing.
		/// </summary>
		private string pTaskName = string.Empty;
		public string TaskName
		{
			get { return pTaskName; }
			set { pTaskName = value; }
		}

		/// <summary>
		/// Raised by SetTask, delete and both move buttons, and never cleared here.
		/// CmdClose_Activated reads it to decide whether to ask about saving.
		/// </summary>
		private bool pIsChanged = false;
		private bool IsChanged
		{
			get { return pIsChanged; }
			set { pIsChanged = value; }
		}



		public override void AwakeFromNib()
		{
			helpers h = new helpers();
			base.AwakeFromNib();
			// The table controller must exist before LoadTask below adds rows to it, and before
			// any button handler runs.
			tableController = new TableController(TaskTable);
			cmdClose.Activated += CmdClose_Activated;
			cmdMoveUP.Activated += CmdMoveUP_Activated;
			cmdMoveDown.Activated += CmdMoveDown_Activated;
			cmdTaskAdd.Activated += CmdTaskAdd_Activated;
			cmdEdit.Activated += CmdEdit_Activated;
			cmdSave.Activated += CmdSave_Activated;
			cmdSelectTask.Activated += CmdSelectTask_Activated;
			cmdDelete.Activated += CmdDelete_Activated;

			h.SizeLabels(Window, null);

			// The step kinds of the nib's list, in the order CmdTaskAdd_Activated reads them.
			cmbTaskCommand.RemoveAll();
			// Index 9, Task List, is the one entry that opens no editor; CmdTaskAdd_Activated only
			// reveals the task-list picker for it.
			foreach (string sItem in new string[] { "Replace Text", "Add Field", "Delete Field", "Edit Field Data", "Edit Indicators", "Swap Field Data", "Copy Field Data", "Remove Subfield", "Edit Subfield Data", "Task List", "RDA Helper", "Linked Data", "Build New Field", "Lower Case", "Upper Case", "Title Case", "Initial Case", "Initial Character Case", "Clean Smart Characters", "Convert to Decimal Degrees", "Comment", "Remove Blank Lines" })
				cmbTaskCommand.Add(NSObject.FromObject(sItem));


			// Runs after the step list is filled and the table controller exists. An empty
			// TaskPath leaves the table empty for a new task.
			if (!string.IsNullOrEmpty(TaskPath))
			{
				LoadTask(TaskPath);
			}

			// _tasks.txt lists the other tasks one per line, read as UTF-8, and blank or all-space
			// lines are skipped. If the file is missing, the picker keeps whatever items the nib
			// gave it.
			if (File.Exists(h.TaskDataPath(false) + "_tasks.txt") == true)
			{
				StreamReader sr = new StreamReader(h.TaskDataPath(false) + "_tasks.txt", Encoding.UTF8);
				string sLine = "";
				cmbSelectTaskList.RemoveAll();

				// Peek returns -1 only at end of stream, so every line is read, including a last
				// line with no line break.
				while (sr.Peek() > -1)
				{
					sLine = sr.ReadLine();
					if (sLine.Trim().Length > 0)
						cmbSelectTaskList.Add(NSObject.FromObject(sLine));
				}
				sr.Close();
				sr = null;
			}
		}

        /// <summary>
        /// With no selection, SelectedRow is -1, so nothing is removed and IsChanged keeps its
        /// value.
        /// </summary>
        void CmdDelete_Activated(object sender, EventArgs e)
        {
            if (TaskTable.SelectedRow > -1)
            {
                tableController.DeleteItem((int)TaskTable.SelectedRow);
                IsChanged = true;
            }
        }

        /// <summary>
        /// Second half of adding a Task List step: the picker shown for index 9 stores the line
        /// TASK_LIST, a tab and the chosen name. The picker is then hidden again, and with nothing
        /// chosen the picker stays visible.
        /// </summary>
        void CmdSelectTask_Activated(object sender, EventArgs e)
        {
			if (cmbSelectTaskList.SelectedIndex > -1)
			{
				// Index -1: SetTask inserts the step below the selected row, or appends it with no
				// selection.
				SetTask("TASK_LIST\t" + cmbSelectTaskList.SelectedValue,
						-1);

				cmbSelectTaskList.Hidden = true;
				cmdSelectTask.Hidden = true;
			}
        }

        #region SaveChangesor Close Window
        /// <summary>
        /// Saves without checking IsChanged and then closes, so the close prompt in
        /// CmdClose_Activated is not involved.
        /// </summary>
        void CmdSave_Activated(object sender, EventArgs e)
        {
            SaveMacro();
            this.Close();
        }

        /// <summary>
        /// Column 0 holds the whole saved line. Its first field, lowercased, picks the BuildTask
        /// branch. The full line goes in as args, so BuildTask sees non-empty args and treats this
        /// as an edit of the selected row.
        /// </summary>
        void CmdEdit_Activated(object sender, EventArgs e)
        {
            if (TaskTable.SelectedRow > -1)
            {        
				string stask = tableController.GetItem((int)TaskTable.SelectedRow, 0);
				BuildTask(stask.Split("\t".ToCharArray())[0].ToLower(), stask);
            }
        }
        #endregion



        /// <summary>
        /// Maps the position in cmbTaskCommand to the type key BuildTask checks, with empty args
        /// meaning a new step. Index 9 only shows the task-list picker, and no selection (-1) falls
        /// to default and does nothing.
        /// </summary>
        void CmdTaskAdd_Activated(object sender, EventArgs e)
        {
            switch (cmbTaskCommand.SelectedIndex)
			{
				case 0:
					BuildTask("replace", "");
					break;
				case 1:
					BuildTask("add", "");
					break;
				case 2:
					BuildTask("delete", "");
					break;
				case 3:
					BuildTask("editfield", "");
					break;
				case 4:
					BuildTask("indicator", "");
					break;
				case 5:
					BuildTask("swap", "");
					break;
				case 6:
					BuildTask("copy", "");
					break;
				case 7:
					BuildTask("subfield_remove", "");
					break;
				case 8:
					BuildTask("subfield_edit", "");
					break;
				case 9:
					if (cmbTaskCommand.SelectedIndex == 9)
					{
						cmbSelectTaskList.Hidden = false;
						cmdSelectTask.Hidden = false;
					}
					break;
				case 10:
					BuildTask("rdahelper", "");
					break;
                case 11:
                    BuildTask("linkeddata", "");
                    break;
                case 12:
                    BuildTask("buildnewfield", "");
                    break;
				case 13:
					BuildTask("lowercase", "");break;
				case 14:
					BuildTask("uppercase", "");break;
				case 15:
					BuildTask("titlecase", "");break;
				case 16:
					BuildTask("initialcase", "");break;
				case 17:
					BuildTask("initialcharactercase", "");break;
				case 18:
					BuildTask("cleansmartcharacters", "");break;
				case 19:
					BuildTask("converttodecimal", "");break;
				case 20:
					BuildTask("comment", "");break;
				case 21:
					BuildTask("removeblanklines", "");break;
				default:
                    break;
            }
        }

        /// <summary>
        /// Swaps the selected row with the one below through GetRow and SetItem. For example, with
        /// 3 rows and row 1 selected, rows 1 and 2 swap. With row 2 selected, 2 + 1 is not below 3,
        /// so the error message shows and IsChanged is unchanged.
        /// </summary>
        void CmdMoveDown_Activated(object sender, EventArgs e)
        {
            cmdMoveDown.State = NSCellStateValue.Off;
            helpers h = new helpers();
            if (TaskTable.SelectedRow > -1)
            {
                int iRow = (int)TaskTable.SelectedRow; TObject obj;
                if (iRow + 1 < tableController.GetRowCount(TaskTable))
                {
                    //Gets the row and increments its value (e.g. move down).
                    obj = tableController.GetRow(iRow + 1);
                    //moves the item at the off-set upwards
                    tableController.SetItem(tableController.GetRow(iRow), iRow + 1);
                    //sets the real row to the old above row
                    tableController.SetItem(obj, iRow);
                    obj = null;
                    IsChanged = true;
                }
                else
                {
                    h.MessageBox(this, "Cannot move the item any lower.", "Move Action Error", false, false);
                }
            }
        }

        /// <summary>
        /// Mirror of CmdMoveDown_Activated that swaps with the row above. Row 0 cannot move and
        /// shows a message instead.
        /// </summary>
        void CmdMoveUP_Activated(object sender, EventArgs e)
        {
            cmdMoveUP.State = NSCellStateValue.On;
            helpers h = new helpers();
            if (TaskTable.SelectedRow > -1)
            {
                int iRow = (int)TaskTable.SelectedRow;
                if (iRow > 0)
                {
                    TObject obj = tableController.GetRow(iRow - 1);
                    tableController.SetItem(tableController.GetRow(iRow), iRow - 1);
                    tableController.SetItem(obj, iRow);
                    obj = null;
                    IsChanged = true;
                }
                else
                {
                    h.MessageBox(this, "Cannot move the item any higher.", "Move Action Error", false, false);
                }
            }
        }

        /// <summary>
        /// The save prompt appears only when a step was set, deleted or moved (IsChanged).
        /// </summary>
        void CmdClose_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            if (IsChanged == true)
            {
                // A true result from MessageBox writes the file through SaveMacro. Either way the
                // window then closes, and unsaved changes are dropped when the prompt is declined.
                if (h.MessageBox(this, "Task has changed...would you like to save?", "Save Task?", true, true))
                    SaveMacro();
            }
            this.Close();
        }
        
        #region Task Stuff

        /// <summary>
        /// Reads the task file into the table, one row per non-blank line. Nothing is cleared
        /// first, so rows are added after any rows already present.
        /// </summary>
        private void LoadTask(string filename)
        {
            helpers h = new helpers();
            lbTaskName.StringValue = TaskName;
            if (File.Exists(filename) == false)
            {
                h.MessageBox(this, "Task file cannot be found/loaded.", "Task Loading Error", false, false);
                return;
            }

            //Next, load the Tasks

            int icount = 0;
            string sLine = String.Empty;
            StreamReader sr = new StreamReader(filename);
            while (sr.Peek() > -1)
            {
                icount++;
                sLine = sr.ReadLine();
                // A #DESCRIPTION# line anywhere fills the description and is not kept as a step.
                // If there are several such lines, the last one wins.
                if (sLine.StartsWith("#DESCRIPTION#"))
                {
                    txtDescription.StringValue = sLine.Substring("#DESCRIPTION#".Length);
                    continue;
                }
                else if (icount == 1 && sLine.StartsWith("#"))
                {
                    txtDescription.StringValue = sLine.Substring("#".Length);
                    continue;
                }
                if (sLine.Trim().Length > 0)
                {
                    // The first field is the step type. TASK_LIST lines must have at least three
                    // fields, since _Tasks[2] is read for them.
                    string[] _Tasks = sLine.Split("\t".ToCharArray());
                    if (_Tasks[0].ToLower() == "task_list")
                    {
                        //Check to see if the data path is passed in the file  
                        if (System.IO.Path.IsPathRooted(_Tasks[2]) == true)
                            _Tasks[2] = System.IO.Path.GetFileName(_Tasks[2]);
                        // Rebases the task-list file onto the local task data folder. For example,
                        // /old/dir/foo.txt becomes TaskDataPath(false) followed by foo.txt;
                        // SaveMacro strips it back to the file name.
                        _Tasks[2] = h.TaskDataPath(false) + _Tasks[2];
                        sLine = string.Join("\t", _Tasks);
                    }
                    // Only the first of the row's ten columns carries data; the step line is
                    // stored whole and split again when read.
                    tableController.Add(new TObject(sLine, "", "", "", "", "", "", "", "",""));
                }
            }
            sr.Close();
            sr = null;
        }

        /// <summary>
        /// Overwrites TaskPath (append is false), writing a #DESCRIPTION# header first and then
        /// each row's column 0 in table order. TASK_LIST steps with a rooted path are written with
        /// the file name only, so the saved file does not hold this machine's data folder.
        /// </summary>
        private void SaveMacro()
        {
            StreamWriter sw = new StreamWriter(this.TaskPath, false);
            sw.WriteLine("#DESCRIPTION#" + txtDescription.StringValue);
            for (int i = 0; i < tableController.GetRowCount(TaskTable); i++)
            {
                string task = tableController.GetItem(i, 0);
                string[] tasks = task.Split("\t".ToCharArray());
                if (tasks[0].ToLower() == "task_list" && System.IO.Path.IsPathRooted(tasks[2]) == true)
                {
                    tasks[2] = System.IO.Path.GetFileName(tasks[2]);
                    task = string.Join("\t", tasks);
                }
                sw.WriteLine(task);
            }
            sw.Close();
            sw = null;
        }

        /// <summary>
        /// A non-empty line with index 0 or more replaces that row, which is the edit path.
        /// Otherwise the line is inserted just below the selected row, or appended with no
        /// selection. For example, index -1 with row 2 selected inserts at row 3. Every call raises
        /// IsChanged.
        /// </summary>
        internal void SetTask(string stask, int index)
        {
            //Set Task
            if (!String.IsNullOrEmpty(stask) && index > -1)
            {
                TObject obj = new TObject(stask, "", "", "", "", "", "", "", "", "");
                tableController.SetItem(obj, index);
            }
            else if (TaskTable.SelectedRow > -1)
            {
                int iIndex = (int)TaskTable.SelectedRow;
                TObject obj = new TObject(stask, "", "", "", "", "", "", "", "", "");
                tableController.Insert(obj, iIndex + 1);
            }
            else
            {
                TObject obj = new TObject(stask, "", "", "", "", "", "", "", "", "");
                tableController.Add(obj);
            }
            this.IsChanged = true;
        }

        /// <summary>
        /// Opens the editor for one step type. Non-empty args is the full saved line and marks an
        /// edit, so iIndex takes the selected row and the editor's result can replace it through
        /// SetTask. With empty args, iIndex stays -1 and the result is inserted or appended. Each
        /// branch splits args on tabs, with field 0 being the type, and uses defaults for optional
        /// fields the line lacks.
        /// </summary>
        private void BuildTask(string stype, string args)
        {
            helpers h = new helpers();

            int iIndex = -1;
            if (!string.IsNullOrEmpty(args))
            {
                //This is a call to edit an existing task
                iIndex = (int)TaskTable.SelectedRow;
            }

            // Comment steps are stored as # plus the text. An empty or all-space entry stores
            // nothing, and the method returns either way without opening any other editor.
            string sComment = "";
            if (stype.ToLower() == "comment")
            {
                if (args != "")
                    sComment = args;

                sComment = h.InputBox(this.Window, "User Comment", "Enter User Comment", sComment);
                if (sComment.Trim().Length > 0)
                {
                    SetTask("#" + sComment, iIndex);
                }
                return;
            }

            if (stype.ToLower() == "replace")
            {
                // The find/replace window gets this editor and the row index. New steps pass empty
                // text, flags 0 and special flags -1.
                frmFindReplaceController FindReplace = new frmFindReplaceController
                {
                    TaskEditor_Window = this,
                    TaskIndex = iIndex
                };
                FindReplace.LoadWindow();

                string sFind = "", sReplace = "", sField = string.Empty;
                int iFlags = 0, iSpecFlags = -1;

                //If this is an edit, populate the form
                if (args != "")
                {                    
					// Fields: 1 find, 2 replace, 3 numeric flags, then optionally 4 field and 5
					// special flags. A line with exactly five fields sets sField, but reading
					// perms[5] throws into the empty catch. sField then stays set while iSpecFlags
					// stays -1.
					string[] perms = args.Split("\t".ToCharArray());
					sFind = perms[1];
					sReplace = perms[2];
                    sField = string.Empty;
					iSpecFlags = -1;
					iFlags = Convert.ToInt32(perms[3]);
					if (perms.Length > 4)
					{
						try
						{
							sField = perms[4];
							iSpecFlags = Convert.ToInt32(perms[5]);
						}
						catch {}
					}

                    FindReplace.PopulateReplaceTask(sFind, sReplace, iFlags, sField, iSpecFlags, false);
                }
                    
                else
                {
                    FindReplace.PopulateReplaceTask(sFind, sReplace, iFlags, sField, iSpecFlags, false);
                }
                
                return;
            }
            
            #region Add Delete

            if (stype.ToLower() == "delete" || stype.ToLower() == "add")
            {
				frmMarcEditorBatchEditsController AddDel = new frmMarcEditorBatchEditsController
				{
				    TaskEditor_Window = this,
				    TaskIndex = iIndex
				};
                AddDel.LoadWindow(); 

                string sField = "", sData = "", sDup = "", sRemove = "", sBatch = "";
                int iOption = -1;

                //Populate if this is an edit...
                if (args != "")
                {
					// Fields 1 to 3 are required: field, data and a numeric option. stype is
					// passed on so the shared batch-edits window knows whether this is add or
					// delete.
					string[] perms = args.Split("\t".ToCharArray());

                    sField = perms[1];
					sData = perms[2];
					iOption = Convert.ToInt32(perms[3]);
					// The duplicate, remove and batch values are optional trailing fields, read
					// only when present.
					if (perms.Length >= 5)
						sDup = perms[4];
					if (perms.Length >= 6)
						sRemove = perms[5];
					if (perms.Length >= 7)
						sBatch = perms[6];

                    AddDel.PopulateAddDelete(sField, sData, iOption, stype, sDup, sRemove, sBatch, false);
                }
                else
                {
                    AddDel.PopulateAddDelete(sField, sData, iOption, stype, sDup, sRemove, sBatch, false);
                }
				return;
            }
            #endregion

          

            #region EditField
            //Edit Field
            if (stype.ToLower() == "editfield")
            {
                frmMarcEditorBatchEditsController EDF = new frmMarcEditorBatchEditsController
                {
                    TaskEditor_Window = this,
                    TaskIndex = iIndex
                };
                EDF.LoadWindow();

                string sField = "", sFind = "", sReplace = "", sPosition = "";
                int iFlags = 1;

                //Populate if this is an edit...
                if (args != "")
                {
                    // Fields: 1 field, 2 find, 3 numeric flags. Replace and position are read only
                    // when both exist (six or more fields), so a five-field line leaves both
                    // empty. New steps start with flags 1.
                    string[] perms = args.Split("\t".ToCharArray());
                    sField = perms[1];
                    sFind = perms[2];
                    iFlags = Convert.ToInt32( perms[3]);
                    if (perms.Length > 5)
                    {
                        sReplace = perms[4];
                        sPosition = perms[5];
                    }
                }

                EDF.PopulateEditField(sField, sFind, sReplace, sPosition, iFlags, false);
                return;

            }
            #endregion

            #region Subfield Swap or Edit
            //Subfield -- or --Swap Edit Information
            if (stype.ToLower() == "subfield_remove" || stype.ToLower() == "subfield_edit")
            {
                frmMarcEditorBatchEditsController EDF = new frmMarcEditorBatchEditsController();
                EDF.TaskEditor_Window = this;
				EDF.TaskIndex = iIndex;
				EDF.LoadWindow();

                string sField = "", sSubfield = "", sFind = "", sReplace = "";
                string[] sFlags = new string[] { "0", "0" };
                //Populate if this is an edit...
                if (args != "")
                {                    
                    string[] perms = args.Split("\t".ToCharArray());

                    // Fields: 1 field, 2 subfield, 3 find, and field 4 is required for both kinds.
                    sField = perms[1];
                    sSubfield = perms[2];
                    sFind = perms[3];
                    sReplace = perms[4];

                    // For remove, field 4 is the |-separated flag pair, so replace is blanked. For
                    // edit, field 4 is replace and field 5 holds the flags. The flag text must
                    // contain a |, since sFlags[1] is read next.
                    if (stype.ToLower() == "subfield_remove")
                    {
                        sReplace = "";
                        sFlags = perms[4].Split("|".ToCharArray());
                    }
                    else
                        sFlags = perms[5].Split("|".ToCharArray());

                    // Empty flag parts become 0 before Convert.ToInt32 runs; for example, |1 gives
                    // flags 0 and 1.
                    if (sFlags[0] == "")
                        sFlags[0] = "0";
                    if (sFlags[1] == "")
                        sFlags[1] = "0";

                }

                if (stype.ToLower() == "subfield_edit")
                {
                    EDF.PopulateSubfieldReplace(sField, sSubfield, sFind, sReplace, Convert.ToInt32(sFlags[0]), 
						                        Convert.ToInt32(sFlags[1]), false);
                }
                else
                {
                    EDF.PopulateSubfieldRemove(sField, sSubfield, sFind, 
						Convert.ToInt32(sFlags[0]), Convert.ToInt32(sFlags[1]), false);
                }
                return;

            }
            #endregion

            #region Indicator
            //Indicator
            if (stype.ToLower() == "indicator")
            {
                // Fields: 1 field, 2 indicator, 3 find, 4 replace. New steps pass all four empty.
                frmMarcEditorBatchEditsController EDF = new frmMarcEditorBatchEditsController
				{
				    TaskEditor_Window = this,
				    TaskIndex = iIndex
				};
                EDF.LoadWindow();

                string sField = "", sFind = "", sInd = "", sReplace = "";

                //Populate if this is an edit...
                if (args != "")
                {
                    string[] perms = args.Split("\t".ToCharArray());
                    sField = perms[1];
					// The indicator is the third field and the find text the fourth, the order the
					// populate call takes them in.
					sFind = perms[3];
					sInd = perms[2];
					sReplace = perms[4];
                }
                
                EDF.PopulateIndicator(sField, sInd, sFind, sReplace, false);
                return;
            }
            #endregion

            #region SwapFieldData -- or --Copy
            //Swap
            if (stype.ToLower() == "swap")
            {
                frmMarcEditorBatchEditsController EDF = new frmMarcEditorBatchEditsController
                {
                    TaskEditor_Window = this,
                    TaskIndex = iIndex
                };
                EDF.LoadWindow();

                EDF.SuppressMessages = true;

                string sOrigField = "";
                string sOrigInd = "";
                string sOrigSubfields = "";
                string sOrigFind = "";
                string sModField = "";
                string sModInd = "";
                string sModSubfields = "";
                int iCopySource = 0;
                int iAddToExisting = 0;
                int iSortModField = 1;
                int iOnePerSwap = 0;
                int iRegEx = 0;
                string sModFind = "";
                bool bMatchAll = false;


                //Populate if this is an edit...
                if (args != "")
                {
                    // Fields 1 to 9 are required: original field, indicators, subfields and find,
                    // then the new field, indicators and subfields, the copy-source flag and the
                    // add-to-existing flag.
                    string[] perms = args.Split("\t".ToCharArray());
                    sOrigField = perms[1];
                    sOrigInd = perms[2];
                    sOrigSubfields = perms[3];
                    sOrigFind = perms[4];
                    sModField = perms[5];
                    sModInd = perms[6];
                    sModSubfields = perms[7];
                    iCopySource = Convert.ToInt32(perms[8]);
                    iAddToExisting = Convert.ToInt32(perms[9]);

                    iSortModField = 1;
                    iOnePerSwap = 0;
                    iRegEx = 0;
                    // Fields 10 to 14 are optional and keep their defaults when absent: sort 1,
                    // find empty, one-per-swap 0, regex 0 and match-all false. For example, an
                    // 11-field line sets only the sort flag.
                    if (perms.Length >= 11)
                    {
                        iSortModField = Convert.ToInt32(perms[10]);
                    }
                    if (perms.Length >= 12)
                    {
                        sModFind = perms[11];
                    }
                    if (perms.Length >= 13)
                    {
                        iOnePerSwap = Convert.ToInt32(perms[12]);
                    }
                    if (perms.Length >= 14)
                    {
                        iRegEx = Convert.ToInt32(perms[13]);
                    }
                    if (perms.Length >= 15)
                    {
                        // The last field is stored as 0 (match all) or 1.
                        bMatchAll = Convert.ToInt32(perms[14]) == 0;
                    }
                    
                }
                EDF.PopulateSwapField(sOrigField, sOrigInd, sOrigSubfields, sOrigFind, sModField, sModInd, sModSubfields, sModFind, iCopySource, 
                                      iAddToExisting, iSortModField, iOnePerSwap, iRegEx, false, bMatchAll);
                return;
            }
            #endregion

            #region Copy to Field

            if (stype.ToLower() == "copy")
            {
                frmMarcEditorBatchEditsController EDF = new frmMarcEditorBatchEditsController();
                EDF.TaskEditor_Window = this;
				EDF.TaskIndex = iIndex;
				EDF.LoadWindow();
				EDF.SuppressMessages = true;

                string sSrcField = "";
                string sDestField = "";
                string sDeleteSource = "";
                string sFind = "";
                string sRegexText = "";
                string sUseRegex = "false";

                //Populate if this is an edit...
                if (args != "")
                {
                    // Fields: 1 source field, 2 destination field, 3 delete-source value as text.
                    // Fields 4 to 6 are optional: find, regex text, and use-regex, which defaults
                    // to the string false.
                    string[] perms = args.Split("\t".ToCharArray());
                    sSrcField = perms[1];
                    sDestField = perms[2];
                    sDeleteSource = perms[3];
                    sFind = "";
                    sRegexText = "";
                    sUseRegex = "false";
                    if (perms.Length >= 5 && perms[4] != null)
                        sFind = perms[4];
                    if (perms.Length >= 6 && perms[5] != null)
                        sRegexText = perms[5];
                    if (perms.Length >= 7 && perms[6] != null)
                        sUseRegex = perms[6];
                }

                EDF.PopulateCopy(sSrcField, sDestField, sDeleteSource, sFind, sRegexText, sUseRegex, false);
                return;

            }
            #endregion


            #region TaskList
            //TaskList - Has Its Own Interface
            if (stype.ToLower() == "task")
            {
                // Uses the picker instead of a window. With a row selected, SetTask replaces that
                // row; with none, the index is -1 and the line is appended.
                if (cmbSelectTaskList.SelectedIndex >= 0)
                {
                    SetTask("TASK_LIST\t" + cmbSelectTaskList.SelectedValue, (int)TaskTable.SelectedRow);
                }
                return;
            }
            #endregion

            #region RDAHelper

            //RDAHelper
            if (stype.ToLower() == "rdahelper")
            {
                frmRDAHelperController RDA = new frmRDAHelperController
                {
                    TaskEditor_Window = this,
                    TaskIndex = iIndex
                };
                RDA.LoadWindow();

                RDA.SuppressMessages = true;

                string perms = "";

                if (args != "")
                {
                    // Only field 1 of the saved line goes to the RDA helper, as one string. New
                    // steps pass an empty string.
                    perms = args.Split("\t".ToCharArray())[1];
                }

                RDA.PopulateRDAHelper(perms, false);
                return;
            }
            #endregion

            #region Linked Data Task
            //Linked Data 
            if (stype.ToLower() == "linkeddata")
            {
                frmBuildLinksController lTask = new frmBuildLinksController
                {
                    TaskEditor_Window = this,
                    TaskIndex = iIndex
                };
                lTask.LoadWindow();

                lTask.SuppressMessages = true;
                Hashtable perms = new Hashtable();
                if (args != "")
                {
                    // Saved field order: 1 LCID, 2 AUTOSUBJECT, 3 VIAF, then optional OCLC work
                    // id, OCLC field and F3xx, defaulting to 0, 001 and 0. VIAFINDEX is fixed to
                    // LC (NACO) on edit. A new step passes an empty table.
                    string[] sperms = args.Split("\t".ToCharArray());
                   perms["VIAF"] = sperms[3];
                   perms["VIAFINDEX"] = "LC (NACO)";
                   perms["LCID"] = sperms[1];
                   perms["AUTOSUBJECT"] = sperms[2];
                   perms["OCLCWORKID"] = "0";
                   perms["OCLCFIELD"] = "001";
                   perms["F3xx"] = "0";

                   if (sperms.Length > 4)
                        perms["OCLCWORKID"] = sperms[4];

                   if (sperms.Length > 5)
                        perms["OCLCFIELD"] = sperms[5];

                   if (sperms.Length > 6)
                        perms["F3xx"] = sperms[6];
                }
               
                lTask.PopulateLinkedTask(perms, false);
                return;
            }
            #endregion

            #region Build New Field

            //Build New Field
            if (stype.ToLower() == "buildnewfield")
            {
                frmBuildNewFieldController BF = new frmBuildNewFieldController
                {
                    TaskEditor_Window = this,
                    TaskIndex = iIndex
                };
                BF.LoadWindow();

                BF.SuppressMessages = true;
                Hashtable perms = new Hashtable();

                if (args != "")
                {
                    // Fields 1 to 3 fill PATTERN, ESCAPEDATA and REPLACEDATA. ADDIFNOTPRESENT and
                    // ALWAYSADD are added only when fields 4 and 5 exist; otherwise those keys are
                    // absent, not defaulted.
                    string[] sperms = args.Split("\t".ToCharArray());
                  
                    perms["PATTERN"] = sperms[1];
                    perms["ESCAPEDATA"] = sperms[2];
                    perms["REPLACEDATA"] = sperms[3];

                    if (sperms.Length > 4)
                        perms["ADDIFNOTPRESENT"] = sperms[4];

                    if (sperms.Length > 5)
                        perms["ALWAYSADD"] = sperms[5];
                }
                BF.PopulateBuildNewFieldTask(perms, false);
                return;
            }
            #endregion

            #region Formatting Tasks

            // These steps have no window of their own. A frmMarcEditorController is put in task
            // mode with bTask, pTEditor and pTaskIndex, its case menu handler is called directly,
            // and then it is closed.
            if (stype.ToLower() == "lowercase" || stype.ToLower() == "uppercase" || 
                stype.ToLower() == "initialcase" || stype.ToLower() == "titlecase" || 
                stype.ToLower() == "initialcharactercase")
            {
                frmMarcEditorController editor = new frmMarcEditorController();
                editor.pTEditor = this;
                editor.bTask = true;
                editor.pTaskIndex = iIndex;

                // Switches on stype as given, so it must already be lower case. Both callers
                // ensure this: CmdTaskAdd_Activated passes literals and CmdEdit_Activated
                // lowercases.
                switch (stype)
                {
                    case "lowercase":
                        editor.MnuEditChangeCasetoLower_Activated(this, new EventArgs());
                        break;

                    case "uppercase":
                        editor.MnuEditChangeCasetoUpper_Activated(this, new EventArgs());
                        break;

                    case "initialcase":
                        editor.MnuEditChangeCaseInitial_Activated(this, new EventArgs());
                        break;

                    case "titlecase":
                        editor.MnuEditChangeCaseTitle_Activated(this, new EventArgs());
                        break;

                    case "initialcharactercase":
                        editor.MnuEditChangeCaseCapitalizeInitial_Activated(this, new EventArgs());
                        break;
                }

                editor.Close();
                return;
            }

            // Same task-mode pattern as the case steps, calling the decimal degrees handler.
            if (stype.ToLower() == "converttodecimal")
            {
                frmMarcEditorController editor = new frmMarcEditorController();
                editor.pTEditor = this;
                editor.bTask = true;
                editor.pTaskIndex = iIndex;

                editor.MnuEditEditShortCutsMathToDecimalDegrees_Activated(this, new EventArgs());

                editor.Close();
                return;
            }

            // Same task-mode pattern, calling the smart character handler.
            if (stype.ToLower() == "cleansmartcharacters")
            {
                frmMarcEditorController editor = new frmMarcEditorController();
                editor.pTEditor = this;
                editor.bTask = true;
                editor.pTaskIndex = iIndex;

                editor.MnuEditShortCutsClearSmartCharacters_Activated(this, new EventArgs());

                editor.Close();
                return;
            }

            // Same task-mode pattern, calling the blank line handler.
            if (stype.ToLower() == "removeblanklines")
            {
                frmMarcEditorController editor = new frmMarcEditorController();
                editor.pTEditor = this;
                editor.bTask = true;
                editor.pTaskIndex = iIndex;

                editor.MnuToolsRemoveBlankLines_Activated(this, new EventArgs());

                editor.Close();
                return;

            }
            #endregion

        }

        #endregion

        #region Outlets
        /// <summary>
        /// Casts base.Window to frmTaskEditor. The cast throws if the nib's window is of another
        /// class.
        /// </summary>
        public new frmTaskEditor Window
		{
			get { return (frmTaskEditor)base.Window; }
		}

        /// <summary>
        /// Created in AwakeFromNib. All row reads and changes go through it, with row numbers taken
        /// from TaskTable.SelectedRow.
        /// </summary>
        TableController tableController;

		[Outlet]
		AppKit.NSComboBox cmbSelectTaskList { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbTaskCommand { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdCopy { get; set; }

		[Outlet]
		AppKit.NSButton cmdDelete { get; set; }

		[Outlet]
		AppKit.NSButton cmdEdit { get; set; }

		[Outlet]
		AppKit.NSButton cmdMoveDown { get; set; }

		[Outlet]
		AppKit.NSButton cmdMoveUP { get; set; }

		[Outlet]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet]
		AppKit.NSButton cmdSelectTask { get; set; }

		[Outlet]
		AppKit.NSButton cmdTaskAdd { get; set; }

		[Outlet]
		AppKit.NSTextField lbTaskName { get; set; }

		[Outlet]
		AppKit.NSScrollView TableContainer { get; set; }

		[Outlet]
		AppKit.NSTableView TaskTable { get; set; }

		[Outlet]
		AppKit.NSTextField txtDescription { get; set; }

		/// <summary>
		/// Disposes each nib outlet that is set and clears the reference, so a second call finds
		/// them null and disposes nothing again.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (cmdSelectTask != null) {
				cmdSelectTask.Dispose ();
				cmdSelectTask = null;
			}

			if (cmbSelectTaskList != null) {
				cmbSelectTaskList.Dispose ();
				cmbSelectTaskList = null;
			}

			if (cmbTaskCommand != null) {
				cmbTaskCommand.Dispose ();
				cmbTaskCommand = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdCopy != null) {
				cmdCopy.Dispose ();
				cmdCopy = null;
			}

			if (cmdDelete != null) {
				cmdDelete.Dispose ();
				cmdDelete = null;
			}

			if (cmdEdit != null) {
				cmdEdit.Dispose ();
				cmdEdit = null;
			}

			if (cmdMoveDown != null) {
				cmdMoveDown.Dispose ();
				cmdMoveDown = null;
			}

			if (cmdMoveUP != null) {
				cmdMoveUP.Dispose ();
				cmdMoveUP = null;
			}

			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (cmdTaskAdd != null) {
				cmdTaskAdd.Dispose ();
				cmdTaskAdd = null;
			}

			if (lbTaskName != null) {
				lbTaskName.Dispose ();
				lbTaskName = null;
			}

			if (TableContainer != null) {
				TableContainer.Dispose ();
				TableContainer = null;
			}

			if (TaskTable != null) {
				TaskTable.Dispose ();
				TaskTable = null;
			}

			if (txtDescription != null) {
				txtDescription.Dispose ();
				txtDescription = null;
			}
		}
        #endregion
	}
}

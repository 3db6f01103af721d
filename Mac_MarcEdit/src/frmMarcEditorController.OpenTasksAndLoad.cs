/*
 * Opens files into the MARC editor window and runs saved task files against its text. The Open
 * menu handler picks a file, remembers its folder and hands it to LoadFile. LoadFile turns binary
 * MARC and MARCXML into mnemonic text through temporary files and the MARC engine, then loads the
 * result into the shared text view rEdit. RunTask snapshots the editor through CaptureMods, reads
 * a task file line by line, fills in placeholders, and sends each tab-separated line to a
 * batch-edit controller or a case-conversion routine. Task lists can nest, and tasks_in_process
 * keeps one list from being re-entered while it is already running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Foundation;
using AppKit;
using mengine60;
using Interfaces;
using System.Text;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace Mac_MarcEdit
{
  public partial class frmMarcEditorController : NSWindowController, IHost
  {
    #region Events   
    /// <summary>
    /// Handles File &gt; Open. When the editor already holds text and the new_window setting is
    /// "1", the open is handed to a fresh editor window and this window is left untouched.
    /// Otherwise the chosen file replaces the current content.
    /// </summary>
    public void MnuFileOpen_Activated(object sender, EventArgs e)
    {
      string lbuffer;      
      string tempstr;
      helpers h = new helpers();

      if (rEdit.Value.Length > 0)
      {
        string lnewwindow = "";
        cxmlini.GetSettings(h.XMLPath(), "settings", "new_window", "0", ref lnewwindow);
        if (lnewwindow == "1")
        {
          // The new window runs this same handler. Its own editor is empty, so it goes straight to
          // the file dialog instead of spawning yet another window.
          frmMarcEditorController newEditor = new frmMarcEditorController();
          newEditor.Window.Center();
          newEditor.AwakeFromNib();
          newEditor.MnuFileOpen_Activated(sender, new EventArgs());
          newEditor.ShowWindow(clsGlobal.global_main_window_object);
          // Set after the window is shown so the new editor starts in the unchanged state.
          newEditor.txt_change = false;
          return;
        }
      }

      lbuffer = "";
      tempstr = "";

      // Each open starts again from the first page and clears any preview override left by an
      // earlier load.
      CurrentPage = 0;
      LoadOverride = false;
      // The dialog starts in the last folder used for opening, or in the user data folder when no
      // folder has been saved.
      cxmlini.GetSettings(h.XMLPath(), "settings", "open", h.UserDataPath(), ref lbuffer);
      tempstr = h.OpenDialog(this, "Open File", lbuffer, new string[] { "mrk", "mrk8", "mrc", "xml" }, true);

      if (tempstr.Length > 0)
      {
        try
        {
          // Only the folder is stored, so the next dialog opens beside this file. Errors from
          // saving the setting or loading the file are shown in a message box rather than thrown.
          cxmlini.SaveSettings(h.XMLPath(), "settings", "open", Path.GetDirectoryName(tempstr));
          LoadFile(tempstr);
        }
        catch(Exception fx)
        {
          h.MessageBox(this, fx.ToString(), "Error Message");
        }
      }
      // Called whether or not a file was picked; a cancelled dialog passes an empty string.
      SaveOpenRecent(tempstr);
    }
    #endregion

    #region Private Functions

    /// <summary>
    /// Ensures tmp_task_special_file holds a snapshot before a task runs. If a special or modified
    /// file is already known, it is copied into a new temp file, and only when the current temp
    /// file is gone. Otherwise the current editor text is saved into a new temp file. Copy failures
    /// are ignored.
    /// </summary>
    private void CaptureMods()
    {
      helpers h = new helpers();

      if (this.gTempSpecial != "" || this.gModFile != "")
      {
        if (File.Exists(tmp_task_special_file) == false)
        {
          tmp_task_special_file = h.GenerateTempFile();
          if (this.gTempSpecial != "" || this.gModFile != "")
          {
            try
            {
              File.Copy(this.gModFile, tmp_task_special_file);
            }
            catch { }
          }
        }
      }
      else
      {
        tmp_task_special_file = h.GenerateTempFile();
        //Write to the file...
        SaveFile(tmp_task_special_file, false, false, false);
      }
    }

    /// <summary>
    /// Runs a task file. A line's first tab-separated column names the action and the remaining
    /// columns are its arguments. Nested task lists call back in with suppress set to true. In that
    /// mode the status message is not reset, errors are swallowed, and no completion dialog
    /// appears, so only the outermost call reports results.
    /// </summary>
    internal void RunTask(string lpath, bool suppress = false)
    {
      helpers h = new helpers();
      try
      {
        h.LogString(logfilehandler, "-1", "", "", "Run Task: Start");
        this.CaptureMods();

        if (suppress == false)
          this.TaskStatusMessage = "";

        string lbuffer = "";
        ArrayList a = new ArrayList();

        // Task files always resolve inside the task data folder. A rooted path keeps only its file
        // name, so "/some/dir/a.txt" becomes TaskDataPath + "a.txt". A relative name is appended
        // to that folder unchanged.
        if (Path.IsPathRooted(lpath))
          lpath = h.TaskDataPath(false) + Path.GetFileName(lpath);
        else
          lpath = h.TaskDataPath(false) + lpath;

        // Blank and whitespace-only lines are dropped here, so every entry in a is a real task
        // line.
        StreamReader sr = new StreamReader(lpath);

        while (sr.Peek() > -1)
        {
          lbuffer = sr.ReadLine();
          if (lbuffer.Trim().Length > 0)
          {
            a.Add(lbuffer);
          }
        }
        sr.Close();

        for (int i = 0; i < a.Count; i++)
        {
          string firstarg = "";
          string tempbuff = (string)a[i];
          // Each {inputbox_name} token prompts the user, showing name as the label, and the token
          // is replaced with the answer. A cancelled or blank answer empties the whole line, which
          // ends this loop. An empty first column then matches no case, so that line is skipped.
          while (System.Text.RegularExpressions.Regex.IsMatch(tempbuff, @"\{inputbox_[^}]*"))
          {
            string replacement = System.Text.RegularExpressions.Regex.Match(tempbuff, @"\{inputbox_[^}]*\}").ToString();
            string replacement_val = "";

            replacement_val = h.InputBox(this.Window, "User Data", "Enter data for " + replacement.Replace("{inputbox_", "").Replace("}", ""), "");
            if (replacement_val == null || replacement_val.Trim().Length == 0)
            {
              tempbuff = "";
              continue;
            }
            else
              tempbuff = tempbuff.Replace(replacement, replacement_val);
          }

          while (tempbuff.IndexOf("{current_file}") > -1)
            tempbuff = tempbuff.Replace("{current_file}", this.Loaded_File);

          // If GetFileName throws, the finally block still strips the token, so the loop always
          // ends.
          while (tempbuff.IndexOf("{current_filename}") > -1)
          {
            try
            {
              tempbuff = tempbuff.Replace("{current_filename}", Path.GetFileName(this.Loaded_File));
            }
            catch { }
            finally
            {
              tempbuff = tempbuff.Replace("{current_filename}", "");
            }
          }

          // Columns are split on tabs. The command is trimmed and lower-cased, so "Replace" and "
          // replace" both match. Commands with no matching case are ignored.
          string[] largs = System.Text.RegularExpressions.Regex.Split(tempbuff, "\t");
          firstarg = largs[0].ToLower().Trim();

          switch (firstarg)
          {
            // Column 1 is the display name and column 2 the nested task file, which is resolved
            // into the task data folder like the outer path. A list already recorded in
            // tasks_in_process is refused with a message, which stops a list from running itself.
            case "task_list":
              string tasklist = largs[2];
              if (Path.IsPathRooted(tasklist))
                tasklist = Path.GetFileName(tasklist);

              tasklist = h.TaskDataPath(false) + tasklist;


              if (this.tasks_in_process.ContainsKey(tasklist) == true)
              {
                h.MessageBox(this, "You are attempting to run a task that is already running.\nTask: " + largs[1] + "\nThis task will not be run.  Click OK to continue.", "Task Error");
                continue;
              }
              // Recorded before the existence check, so a missing list file is still marked as in
              // process.
              this.tasks_in_process.Add(tasklist, largs[0]);

              if (File.Exists(tasklist) == true)
              {
                h.LogString(logfilehandler, "-1", "", "", "Run Task: TaskList Start");
                // Runs nested with suppress set, so its messages add to the outer run's
                // TaskStatusMessage.
                RunTask(tasklist, true);
                h.LogString(logfilehandler, "-1", "", "", "Run Task: TaskList End");
              }
              break;

            // Columns: 1 find, 2 replace, 3 an integer flag, then optionally 4 field and 5 range.
            // With exactly five columns, reading column 5 throws and is caught. lfield keeps
            // column 4 and lrange stays -1.
            case "replace":
              frmFindReplaceController tmpFind = new frmFindReplaceController(false);
              tmpFind.MarcEditor_Window = this;
              tmpFind.SuppressMessages = true;

              tmpFind.LoadWindow();

              string lfind, lreplace, lfield;
              int lflag;
              int lrange;
              lfind = largs[1];
              lreplace = largs[2];
              lfield = string.Empty;
              lrange = -1;
              lflag = Convert.ToInt32(largs[3]);
              if (largs.Length > 4)
              {
                try
                {
                  lfield = largs[4];
                  lrange = Convert.ToInt32(largs[5]);
                }
                catch { }
              }

              tmpFind.PopulateReplaceTask(lfind, lreplace, lflag, lfield, lrange, true);
              break;

            // Both commands share this parsing, and firstarg tells PopulateAddDelete which one to
            // run. Columns 1 to 3 (field, subfield, integer range) are required. Text, the multi
            // flag and the indicator are read only when their column is present.
            case "add":
            case "delete":

              frmMarcEditorBatchEditsController tmpGBE = new frmMarcEditorBatchEditsController(false);
              tmpGBE.MarcEditor_Window = this;
              tmpGBE.SuppressMessages = true;
              tmpGBE.LoadWindow();
              string lfield_add_del, lsubfield_add_del, ltext_add_del, lind1_add_del, lboolMulti_add_del;
              int range;

              lfield_add_del = "";
              lsubfield_add_del = "";
              ltext_add_del = "";
              lind1_add_del = "";
              lboolMulti_add_del = "";
              range = -1;

              lfield_add_del = largs[1];
              lsubfield_add_del = largs[2];
              range = Convert.ToInt32(largs[3]);

              if (largs.Length >= 5)
                ltext_add_del = largs[4];

              if (largs.Length >= 6)
                lboolMulti_add_del = largs[5];

              if (largs.Length >= 7)
                lind1_add_del = largs[6];

              tmpGBE.PopulateAddDelete(lfield_add_del, lsubfield_add_del, range, firstarg, ltext_add_del, lboolMulti_add_del, lind1_add_del, true);
              break;
            // Replacement text and indicator are read only as a pair, when at least six columns
            // exist. With five columns both stay empty.
            case "editfield":
              frmMarcEditorBatchEditsController tmpGBE1 = new frmMarcEditorBatchEditsController(false);
              tmpGBE1.MarcEditor_Window = this;
              tmpGBE1.SuppressMessages = true;
              tmpGBE1.LoadWindow();
              string lfield_edit, lfind_edit, lreplace_edit, lind1_edit;
              int range_edit;

              lfield_edit = "";
              lfind_edit = "";
              lreplace_edit = "";
              lind1_edit = "";
              range_edit = 0;

              lfield_edit = largs[1];
              lfind_edit = largs[2];
              range_edit = Convert.ToInt32(largs[3]);
              if (largs.Length > 5)
              {
                lreplace_edit = largs[4];
                lind1_edit = largs[5];
              }

              tmpGBE1.PopulateEditField(lfield_edit, lfind_edit, lreplace_edit, lind1_edit, range_edit, true);
              break;
            // Both commands read columns 1 to 4. The range then comes from column 4 for removal
            // and column 5 for editing, written as "start|end". Removal ignores the replacement
            // text.
            case "subfield_remove":
            case "subfield_edit":
              frmMarcEditorBatchEditsController tmpGBE2 = new frmMarcEditorBatchEditsController(false);
              tmpGBE2.MarcEditor_Window = this;
              tmpGBE2.SuppressMessages = true;
              tmpGBE2.LoadWindow();

              string subfield, field, fromind, replace_data;
              string[] lrange_dispose = new string[2] { "0", "0" };

              subfield = largs[1];
              field = largs[2];
              fromind = largs[3];
              replace_data = largs[4];

              if (firstarg.ToLower() == "subfield_remove")
              {
                replace_data = "";
                lrange_dispose = largs[4].Split('|');
              }
              else
                lrange_dispose = largs[5].Split('|');

              // An empty side defaults to 0, so "|5" becomes start 0, end 5. A value without '|'
              // splits into one element, and reading index 1 throws into the outer handler, which
              // ends the whole run.
              if (lrange_dispose[0] == "")
                lrange_dispose[0] = "0";

              if (lrange_dispose[1] == "")
                lrange_dispose[1] = "0";

              if (firstarg.ToLower() == "subfield_edit")
                tmpGBE2.PopulateSubfieldReplace(subfield, field, fromind, replace_data, Convert.ToInt32(lrange_dispose[0]), Convert.ToInt32(lrange_dispose[1]), true);
              else
                tmpGBE2.PopulateSubfieldRemove(subfield, field, fromind, Convert.ToInt32(lrange_dispose[0]), Convert.ToInt32(lrange_dispose[1]), true);

              break;
            // Columns: 1 field, 2 from-indicator, 3 to-indicator, 4 indicator number. All four are
            // required.
            case "indicator":
              frmMarcEditorBatchEditsController tmpGBE3 = new frmMarcEditorBatchEditsController(false);
              tmpGBE3.MarcEditor_Window = this;
              tmpGBE3.SuppressMessages = true;
              tmpGBE3.LoadWindow();

              string field_ind, from_ind, to_ind, ind_num;
              field_ind = largs[1];
              to_ind = largs[3];
              from_ind = largs[2];
              ind_num = largs[4];

              tmpGBE3.PopulateIndicator(field_ind, from_ind, to_ind, ind_num, true);
              break;
            // Columns 1 to 9 are required: source and target field and subfield, from and to
            // indicators, a regex, and integer instance and range values. When a column is absent,
            // defaults apply: delimiter 1, empty template, zero offsets, regex_clear false.
            case "swap":
              frmMarcEditorBatchEditsController TMP_GBE_SWAP = new frmMarcEditorBatchEditsController(false);
              TMP_GBE_SWAP.MarcEditor_Window = this;
              TMP_GBE_SWAP.LoadWindow();
              TMP_GBE_SWAP.SuppressMessages = true;

              string field_source, field_target, subfield_source, subfield_target, from_ind1, to_ind1, regex1;
              int lsfinstance1, lrange1, offsetstart1, offset1;
              int sel_delim = 1;
              bool regex_clear = false;
              string lxtmpl1 = "";

              field_source = largs[1];
              subfield_source = largs[2];
              field_target = largs[3];
              subfield_target = largs[4];
              from_ind1 = largs[5];
              to_ind1 = largs[6];
              regex1 = largs[7];
              lsfinstance1 = Convert.ToInt32(largs[8]);
              lrange1 = Convert.ToInt32(largs[9]);
              sel_delim = 1;
              offset1 = 0;
              offsetstart1 = 0;
              // Columns 10 to 14 are optional and added in order, so a later one is read only when
              // all earlier ones are present. Column 14 is an integer where 0 means match all.
              if (largs.Length >= 11)
                sel_delim = Convert.ToInt32(largs[10]);

              if (largs.Length >= 12)
                lxtmpl1 = largs[11];

              if (largs.Length >= 13)
                offset1 = Convert.ToInt32(largs[12]);

              if (largs.Length >= 14)
                offsetstart1 = Convert.ToInt32(largs[13]);

              if (largs.Length >= 15)
                regex_clear = Convert.ToInt32(largs[14]) == 0;

              TMP_GBE_SWAP.PopulateSwapField(field_source, subfield_source, field_target, subfield_target, from_ind1, to_ind1, regex1, lxtmpl1, lsfinstance1, lrange1, sel_delim, offset1, offsetstart1, true, regex_clear);
              break;
            // Columns 1 to 3 (from field, to field, regex) are required. Indicators and the
            // regex-clear flag are optional, and the flag is passed on as text, defaulting to
            // "false".
            case "copy":
              frmMarcEditorBatchEditsController TMP_GBE_COPY = new frmMarcEditorBatchEditsController(false);
              TMP_GBE_COPY.MarcEditor_Window = this;

              TMP_GBE_COPY.LoadWindow();
              TMP_GBE_COPY.SuppressMessages = true;

              string field_from, field_to, regex_match;
              string field_from_ind, field_to_ind;
              string tmp_bool_regex_clear = "false";

              field_from = largs[1];
              field_to = largs[2];
              regex_match = largs[3];
              field_from_ind = "";
              field_to_ind = "";
              tmp_bool_regex_clear = "false";

              if (largs.Length >= 5 && largs[4] != null)
                field_from_ind = largs[4];

              if (largs.Length >= 6 && largs[5] != null)
                field_to_ind = largs[5];

              if (largs.Length >= 7 && largs[6] != null)
                tmp_bool_regex_clear = largs[6];

              TMP_GBE_COPY.PopulateCopy(field_from, field_to, regex_match, field_from_ind, field_to_ind, tmp_bool_regex_clear, true);
              break;
            case "rdahelper":
              frmRDAHelperController TMP_RDA = new frmRDAHelperController(false);
              TMP_RDA.MarcEditor_Window = this;
              TMP_RDA.LoadWindow();
              TMP_RDA.SuppressMessages = true;
              string fields;

              fields = "";
              fields = largs[1];

              TMP_RDA.PopulateRDAHelper(fields, true);
              break;
            // Column 1 fills LCID, column 2 AUTOSUBJECT and column 3 VIAF. The VIAF index is fixed
            // to "LC (NACO)". Optional columns 4 to 6 override the defaults "0", "001" and "0".
            case "linkeddata":
              frmBuildLinksController TMP_LNKDATA = new frmBuildLinksController();
              TMP_LNKDATA.MarcEditor_Window = this;
              TMP_LNKDATA.LoadWindow();
              TMP_LNKDATA.SuppressMessages = true;

              Hashtable LNKDATA_DATA = new Hashtable();
              LNKDATA_DATA["VIAF"] = largs[3];
              LNKDATA_DATA["VIAFINDEX"] = "LC (NACO)";
              LNKDATA_DATA["LCID"] = largs[1];
              LNKDATA_DATA["AUTOSUBJECT"] = largs[2];
              LNKDATA_DATA["OCLCWORKID"] = "0";
              LNKDATA_DATA["OCLCFIELD"] = "001";
              LNKDATA_DATA["F3xx"] = "0";

              if (largs.Length > 4)
                LNKDATA_DATA["OCLCWORKID"] = largs[4];

              if (largs.Length > 5)
                LNKDATA_DATA["OCLCFIELD"] = largs[5];

              if (largs.Length > 6)
                LNKDATA_DATA["F3xx"] = largs[6];

              TMP_LNKDATA.PopulateLinkedTask(LNKDATA_DATA, true);

              break;
            // Columns 1 to 3 are required. Keys for the optional columns 4 and 5 are added to the
            // table only when present, so they are missing rather than empty otherwise.
            case "buildnewfield":
              frmBuildNewFieldController TMP_BNFIELD = new frmBuildNewFieldController();
              TMP_BNFIELD.MarcEditor_Window = this;
              TMP_BNFIELD.LoadWindow();
              TMP_BNFIELD.SuppressMessages = true;

              Hashtable BNFIELD_DATA = new Hashtable();
              BNFIELD_DATA["PATTERN"] = largs[1];
              BNFIELD_DATA["ESCAPEDATA"] = largs[2];
              BNFIELD_DATA["REPLACEDATA"] = largs[3];
              if (largs.Length > 4)
                BNFIELD_DATA["ADDIFNOTPRESENT"] = largs[4];

              if (largs.Length > 5)
                BNFIELD_DATA["ALWAYSADD"] = largs[5];

              TMP_BNFIELD.PopulateBuildNewFieldTask(BNFIELD_DATA, true);
              break;
            // The case and cleanup commands below run directly on this editor with column 1 as
            // their argument. Each appends a success or failure line to pTaskMessage instead of
            // opening a dialog.
            case "lowercase":
              if (this.ProcessLowerCase(largs[1], true, true))
                pTaskMessage += "Lower Case Successfully Processed\n";
              else
                pTaskMessage += "Lower Case Could Not Be Completed\n";
              break;
            case "uppercase":
              if (this.ProcessUpperCase(largs[1], true, true))
                pTaskMessage += "Upper Case Successfully Processed\n";
              else
                pTaskMessage += "Upper Case Could Not Be Completed\n";
              break;
            case "initialcase":
              if (this.ProcessInitialCase(largs[1], true, true))
                pTaskMessage += "Initial Case Successfully Processed\n";
              else
                pTaskMessage += "Initial Case Could Not Be Completed\n";
              break;
            case "titlecase":
              if (this.ProcessTitleCase(largs[1], true, true))
                pTaskMessage += "Title Case Successfully Processed\n";
              else
                pTaskMessage += "Title Case Could Not Be Completed\n";
              break;
            case "initialcharactercase":
              if (this.ProcessCapitalInitialCase(largs[1], true, true))
                pTaskMessage += "Capital Initial Character Case Successfully Processed\n";
              else
                pTaskMessage += "Capital Initial Character Case Could Not Be Completed\n";
              break;
            case "converttodecimal":
              if (this.ProcessConvertToDecimalDegrees(largs[1], true, true))
                pTaskMessage += "Convert Degrees To Decimals Successfully Processed\n";
              else
                pTaskMessage += "Convert Degrees To Decimals Could Not Be Completed\n";
              break;
            case "cleansmartcharacters":
              if (this.ProcessCleanSmartCharacters(largs[1], true, true))
                pTaskMessage += "Clean Smart Characters Successfully Processed\n";
              else
                pTaskMessage += "Clean Smart Characters Could Not Be Completed\n";
              break;
            case "removeblanklines":
              if (this.ProcessRemoveBlankLine(true))
                pTaskMessage += "Remove Blank Line Process Completed\n";
              else
                pTaskMessage += "Remove Blank Line Process Could Not Be Completed\n";
              break;
          }
        }
        // Reached only when every line ran without throwing. The snapshot taken by CaptureMods
        // then becomes the editor's special temp file.
        this.gTempSpecial = tmp_task_special_file;
      }
      catch (Exception fx)
      {
        // Only the outermost run reports the error and deletes the snapshot. A nested failure is
        // swallowed and control returns to the calling list.
        if (suppress == false)
        {
          h.MessageBox(this, fx.ToString(), "Task Processing Error");
          try
          {
            if (File.Exists(tmp_task_special_file) == true)
              File.Delete(tmp_task_special_file);
          }
          catch { }
        }
      }
      // Runs after success or failure, so the entry is cleared either way.
      this.tasks_in_process.Remove(lpath);
      h.LogString(logfilehandler, "-1", "", "", "Run Task: End");

      if (suppress == false)
      {
        // Accumulated messages from this run and any nested lists are shown in a results window.
        // Without messages, a plain completion box appears.
        if (this.TaskStatusMessage.Length > 0)
        {
          TaskStatusMessage = "Your Task has completed.  Information about changes from the task are as follows:\n\n" + TaskStatusMessage;
          frmResultsController resultsController = new frmResultsController(); //Instantiate the results display windows
          resultsController.Window.Center();
          resultsController.ShowWindow(this);
          resultsController.LoadResultsScreen(this.TaskStatusMessage, frmResultsController.LOAD_TYPE.message_type);
        }
        else
          h.MessageBox(this, "Task has completed.", "Task Process");
      }
    }

    private void MnuFileExit_Activated(object sender, EventArgs e)
    {
			// Take down the Editor window
			Window.PerformClose (this);
    }



    #endregion
        
    #region Public Functions

    #region Getters/Setters
    /// <summary>
    /// Hides the base Window property and casts it to frmMarcEditor. The cast throws if the window
    /// is of another type.
    /// </summary>
    public new frmMarcEditor Window
    {
      get { return (frmMarcEditor)base.Window; }
    }
    /// <summary>
    /// The editor's text view. MarcEditor and GetText also go through this property.
    /// </summary>
    public NSTextView EditForm
    {
      get
      {
        return rEdit;
      }
    }
    public Encoding EditorEncoding
    {
      get { return pEncoding; }
    }
    /// <summary>
    /// Records the kind of text loaded. LoadFile sets mrk for mnemonic and converted files and txt
    /// for other files.
    /// </summary>
    public file_types edit_stream
    {
      get
      {
        return pedit_stream;
      }
      set
      {
        this.pedit_stream = value;
      }
    }
    /// <summary>
    /// Unsaved-change flag. LoadFile sets it to the caller's btext_changed value.
    /// </summary>
    public bool txt_change
    {
      get { return ptxt_change; }
      set
      {
        ptxt_change = value;
      }
    }
    /// <summary>
    /// Path of the text now in the editor. After a .mrc or MARCXML load this is the converted temp
    /// file, not the file the user chose.
    /// </summary>
    public string Loaded_File
    {
      get
      {
        return pLoaded_File;
      }
      set
      {
        pLoaded_File = value;
      }
    }
    public long CurrentPage
    {
      get
      {
        return pcurrentpage;
      }
      set
      {
        pcurrentpage = value;
      }
    }
    public long MaxPage
    {
      get
      {
        return pMaxPage;
      }
      set
      {
        pMaxPage = value;
      }
    }
    public long TotalRecords
    {
      get
      {
        return ptotalrecords;
      }
      set
      {
        ptotalrecords = value;
      }
    }
    public NSTextView MarcEditor
    {
      get
      {
        return this.EditForm;
      }
    }
    public string ModFile
    {
      get
      {
        return this.gModFile;
      }
      set
      {
        this.gModFile = value;
      }
    }
    /// <summary>
    /// Reads or replaces the whole editor text. SetText is a write-only form of the same setter.
    /// </summary>
    public string GetText
    {
      get
      {
        return this.EditForm.Value;
      }
      set
      {
        this.EditForm.Value = value;
      }
    }
    public string SetText
    {
      set
      {
        this.EditForm.Value = value;
      }
    }

    #endregion
    #region Methods

    /// <summary>
    /// Page count is the ceiling of length over recsperpage. For example, 250 records at 100 per
    /// page gives 2, and the remainder 50 adds one for 3. A recsperpage of zero throws
    /// DivideByZeroException. Both branches show the one-based current page and the page count.
    /// </summary>
    private void SetMaxPage(long recsperpage, long length)
    {
			// Setting the max page, and then the page fields... 
      MaxPage = Convert.ToInt32(length / recsperpage);
      if ((length % recsperpage) != 0)
        MaxPage += 1;

      if (CurrentPage == 0)
      {
        txtFirstPage.StringValue = (CurrentPage + 1).ToString();
        txtLastPage.StringValue = (MaxPage).ToString();
      }
      else
      {
        txtFirstPage.StringValue = (CurrentPage + 1).ToString();
        txtLastPage.StringValue = (MaxPage).ToString();
      }
    }

    /// <summary>
    /// Returns true unconditionally, so the check in LoadFile never stops a load.
    /// </summary>
    internal bool IsChanged(object sender)
    {
      return true;
    }

    /// <summary>
    /// Reads the whole file in the editor's encoding into the text view. It then recomputes the
    /// page fields from TotalRecords and the global records-per-page value.
    /// </summary>
    private void LoadPage(string sfilename)
    {
      helpers help = new helpers();

      FileStream fr = new FileStream(sfilename, FileMode.Open, FileAccess.Read);
      StreamReader sr = new StreamReader(fr, this.pEncoding);

      rEdit.Value = sr.ReadToEnd();

      SetMaxPage(Convert.ToInt32(clsGlobal.RECORDS_PER_PAGE), this.TotalRecords);

      sr.Close();
      fr.Close();
    }

    /// <summary>
    /// Loads a file into the editor, choosing the path by extension. .mrk and .mrk8 load as is.
    /// .mrc and recognised MARCXML or MODS go through the MARC engine into temp mnemonic files.
    /// Anything else loads as plain text. Afterwards it sets the window title, the change flag and
    /// the edit or preview state of the controls.
    /// </summary>
    public void LoadFile(string sfilename, bool showstatus = true, bool setFileName = true, bool btext_changed = false)
    {
      helpers h = new helpers();
      // Cleared first so no record index from the previous file outlives the new text.
      this.records_keys = null;
      string status_msg = "";

      if (this.IsChanged(this) == false)
        return;

      if (File.Exists(sfilename) == false)
      {
        h.MessageBox(this, sfilename + " cannot be found.", "File Not Found");
        return;
      }

      // Cleared only when the loaded name will be kept. A .mrc load below sets it again to the
      // original binary file.
      if (setFileName)
        previewed_mrc_file_name = "";
      // Emptied before branching, so a conversion error that returns early leaves the editor
      // blank.
      rEdit.Value = ""; //Clear the text view

      if (sfilename.EndsWith(".mrk") == true || sfilename.EndsWith(".mrk8") == true)
      {
        DateTime start_time = DateTime.Now;
        ReadRichTextStream(rEdit, sfilename); //Load the text file into the text view
        TimeSpan elapsed = DateTime.Now.Subtract(start_time);
        if (showstatus)
        {
          status_msg = Path.GetFileName(sfilename) + " loaded in " + elapsed.TotalSeconds.ToString("0.00000") + " seconds.";
          lbStatus.StringValue = status_msg;
        }
        edit_stream = file_types.mrk;
      }
      else if (sfilename.EndsWith(".mrc") == true)
      {
        //This means we've got a *.mrc file
        int err_code, errorLine;
        string tempfile;
        tempfile = h.GenerateTempFile();
        mengine60.mengine60 me = h.CreateMARCEngine();
        DateTime start_time = DateTime.Now;

        if (File.Exists(sfilename) == true)
        {
          previewed_mrc_file_name = sfilename;
          string detectMARC8 = "";
          cxmlini.GetSettings(h.XMLPath(), "settings", "diacritics", "1", ref detectMARC8);

          // The diacritics setting defaults to "1". Only "0" passes the extra argument 2 to
          // ReadMarc.
          if (detectMARC8 == "0")
            err_code = me.ReadMarc(ref sfilename, ref tempfile, out errorLine, 2);
          else
            err_code = me.ReadMarc(ref sfilename, ref tempfile, out errorLine);

          // A result of zero or below counts as failure, and the load stops with the editor left
          // empty.
          if (err_code <= 0)
          {
            status_msg = "Undefined error.  Please make certain that this file is valid MARC.";
            h.MessageBox(this, status_msg, "Undefined Error");
            return;
          }

          ReadRichTextStream(rEdit, tempfile); //Load the text file into the text view
          TimeSpan elapsed = DateTime.Now.Subtract(start_time);
          // From here on the temp mnemonic file stands in for the binary one. setFileName is
          // forced on, so Loaded_File and the title point at the temp file, even if the caller
          // asked not to change them.
          sfilename = tempfile;
          if (showstatus)
          {
            status_msg = Path.GetFileName(sfilename) + " loaded in " + elapsed.TotalSeconds.ToString("0.000000") + " seconds.";
            lbStatus.StringValue = status_msg;
          }
          edit_stream = file_types.mrk;
          setFileName = true;
        }
      }
      else if (sfilename.EndsWith(".xml") == true)
      {
        //This means we've got a possible MARCXML file
        mengine60.mengine60 me = h.CreateMARCEngine();
        string tempfile, tempfile1, tempfile2;
        tempfile = "";
        tempfile1 = "";
        tempfile2 = "";
        string xslt_header = "";
        cxmlini.GetSettings(h.XMLPath(), "xslt", "marcxml", "", ref xslt_header);
        int errline = 0;
        DateTime start_time = DateTime.Now;

        // Detects which XML flavour the file holds. Only marc21xml and mods3 are converted; any
        // other XML is shown as raw text.
        g_enumXML = GetXMLTypes(sfilename);
        string force_sax_load = "";
        cxmlini.GetSettings(h.XMLPath(), "settings", "marcxml_sax", "1", ref force_sax_load);
        // With marcxml_sax at "1" (the default), the stylesheet is set to null, so the engine gets
        // no stylesheet for MARCXML.
        if (force_sax_load == "1")
          xslt_header = null;

        if (g_enumXML == helpers.XMLTYPES.marc21xml)
        {
          tempfile = h.GenerateTempFile();
          // Two steps: MARCXML to binary MARC in tempfile, then binary MARC to mnemonic text in
          // tempfile2. A non-zero error line at either step stops the load.
          me.ReadMARCXMLtoMARC(ref sfilename, ref tempfile, ref xslt_header, out errline);
          if (errline != 0)
          {
            status_msg = "Error Number: " + errline.ToString();
            h.MessageBox(this, status_msg, "Processing Error");
            return;
          }

          tempfile2 = h.GenerateTempFile();
          errline = 0;
          me.ReadMarc(ref tempfile, ref tempfile2, out errline);

          if (errline != 0)
          {
            status_msg = "Error Number: " + errline.ToString();
            h.MessageBox(this, status_msg, "Processing Error");
            return;
          }
          this.g_enumXML = helpers.XMLTYPES.none;
          // tempfile1 is still empty on this path, so tempfile2 is the file loaded and kept as
          // Loaded_File.
          if (tempfile1.Length != 0)
          {
            sfilename = tempfile1;
            ReadRichTextStream(rEdit, tempfile1);
          }
          else
          {
            sfilename = tempfile2;
            ReadRichTextStream(rEdit, tempfile2);
          }

          TimeSpan elapsed = DateTime.Now.Subtract(start_time);
          if (showstatus)
          {
            status_msg = Path.GetFileName(sfilename) + " loaded in " + elapsed.TotalSeconds.ToString("0.000000") + " seconds.";
            lbStatus.StringValue = status_msg;
          }

          if (File.Exists(tempfile) == true)
            File.Delete(tempfile);

          if (File.Exists(tempfile1) == true)
            File.Delete(tempfile1);
          gboolIsXML = true;
        }
        else if (g_enumXML == helpers.XMLTYPES.mods3)
        {
          string mods_xslt = "";
          cxmlini.GetSettings(h.XMLPath(), "xslt", "translations/mods/tomarc", "", ref mods_xslt);
          tempfile = h.GenerateTempFile();
          tempfile2 = h.GenerateTempFile();
          me.ReadXMLtoXML(ref sfilename, ref tempfile, ref mods_xslt, out errline, null);
          if (errline != 0)
          {
            status_msg = "Error Number: " + errline.ToString();
            h.MessageBox(this, status_msg, "Processing Error");
            return;
          }

          me.ReadMARCXMLtoMARC(ref tempfile, ref tempfile2, ref xslt_header, out errline);
          if (errline != 0)
          {
            status_msg = "Error Number: " + errline.ToString();
            h.MessageBox(this, status_msg, "Processing Error");
            return;
          }

          tempfile1 = h.GenerateTempFile();
          errline = 0;
          me.ReadMarc(ref tempfile2, ref tempfile1, out errline);
          if (errline != 0)
          {
            status_msg = "Error Number: " + errline.ToString();
            h.MessageBox(this, status_msg, "Processing Error");
            return;
          }
          sfilename = tempfile1;
          ReadRichTextStream(rEdit, tempfile1);

          if (File.Exists(tempfile) == true)
            File.Delete(tempfile);

          if (File.Exists(tempfile2) == true)
            File.Delete(tempfile2);
        }
        else
        {
          // Unrecognised XML is loaded as raw text. The temp-file names are still empty on this
          // path, so the deletes below find nothing.
          g_enumXML = helpers.XMLTYPES.none;
          ReadRichTextStream(rEdit, sfilename);

          TimeSpan elapsed = DateTime.Now.Subtract(start_time);
          if (showstatus)
          {
            status_msg = Path.GetFileName(sfilename) + " loaded in " + elapsed.TotalSeconds.ToString("0.000000") + " seconds.";
            lbStatus.StringValue = status_msg;
          }

          if (File.Exists(tempfile) == true)
            File.Delete(tempfile);

          if (File.Exists(tempfile2) == true)
            File.Delete(tempfile2);

          if (File.Exists(tempfile1) == true)
            File.Delete(tempfile1);
          gboolIsXML = true;
        }
      }
      else
      {
        // Any other extension loads as raw text and is flagged as txt.
        DateTime start_time = DateTime.Now;
        ReadRichTextStream(rEdit, sfilename); //Load the text file into the text view
        TimeSpan elapsed = DateTime.Now.Subtract(start_time);
        if (showstatus)
        {
          status_msg = Path.GetFileName(sfilename) + " loaded in " + elapsed.TotalSeconds.ToString("0.000000") + " seconds.";
          lbStatus.StringValue = status_msg;
        }

        edit_stream = file_types.txt;
      }

      if (setFileName)
      {
        Loaded_File = sfilename; //Save the file name to the public property
        Window.Title = "MarcEditor: " + Path.GetFileName(sfilename);
      }
      txt_change = btext_changed;
      // Editing and page navigation are enabled unless the window is in preview mode without an
      // override. Preview mode makes the text read-only and disables Find and the page buttons.
      if (this.IsPreview == false || this.LoadOverride == true)
      {
        rEdit.Editable = true;
        mnuEditFind.Enabled = true;
        cmdLast.Enabled = true;
        cmdNext.Enabled = true;
        cmdPrevious.Enabled = true;
        cmdFirst.Enabled = true;
      }
      else
      {
        rEdit.Editable = false;
        // Removing any existing prefix before adding it keeps repeated loads from stacking the
        // label.
        Window.Title = "Preview Mode Enabled: " + Window.Title.Replace("Preview Mode Enabled:", "");
        mnuEditFind.Enabled = false;
        cmdLast.Enabled = false;
        cmdNext.Enabled = false;
        cmdPrevious.Enabled = false;
        cmdFirst.Enabled = false;
      }
      // Putting the caret at the start also leaves no text selected.
      rEdit.SetSelectedRange(new NSRange(0, 0)); //Move the caret to the front of the data
      // Set again after the selection change, so the flag ends equal to btext_changed.
      txt_change = btext_changed;
      // Forces a full collection after a load, which may have built large strings for the text
      // view.
      System.GC.Collect();
    }

    #endregion
    #endregion
  }
}

/*
 * Runs find and replace over the text of a MARC editor window, on a tab view whose index 1 is the
 * replace tab. Find All and Replace All first save the editor text to a temporary file and hand it
 * to a meedit60 object. Find_Special's hits go to a jump list window, while Replace_Special's
 * output and change count go to an undo record and to a message or the editor's task status text.
 * In task mode, Replace All builds a tab-separated REPLACE line for the task editor instead of
 * changing text. PopulateReplaceTask loads such a line back, then runs it hidden or shows it for
 * editing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using AppKit;
using System.Collections;

using System.IO;

namespace Mac_MarcEdit
{
  [Register("frmFindReplaceController")]
  public partial class frmFindReplaceController : NSWindowController
  {
    #region Member Variables

    /// <summary>
    /// Tab index selected in AwakeFromNib; only the int constructor sets it, so the other
    /// constructors open on tab 0.
    /// </summary>
    private int p_itab;
    /// <summary>
    /// Editor behind MarcEditor_Window; Find All and Replace All call SaveFile on it inside their
    /// try blocks, so a null value surfaces as the exception those catch blocks show or rethrow.
    /// </summary>
    private frmMarcEditorController pCaller;
    private NSTextView prEdit;
    /// <summary>
    /// When true, ReplaceAll adds its results to the editor's TaskStatusMessage and rethrows errors
    /// instead of showing message boxes; PopulateReplaceTask turns it on.
    /// </summary>
    private bool pSuppressMessages = false;
    /// <summary>
    /// Read in AwakeFromNib to disable ckFile, and passed by the Replace All button to ReplaceAll,
    /// where true means building a task line rather than editing text.
    /// </summary>
    private bool pIsTask = false;
    /// <summary>
    /// Slot in the task editor that SetTask receives along with the built task line; it stays -1
    /// until a caller sets it.
    /// </summary>
    private int pTaskIndex = -1;

    /// <summary>
    /// Task editor that receives the REPLACE line; it must be set whenever ReplaceAll runs with
    /// bTask true.
    /// </summary>
    private frmTaskEditorController pTEditor = null;

    #endregion Member Variables

    #region Accessors

    public bool SuppressMessages
    {
      get
      {
        return pSuppressMessages;
      }
      set
      {
        pSuppressMessages = value;
      }
    }

    public frmMarcEditorController MarcEditor_Window
    {
      get { return pCaller; }
      set { pCaller = value; }
    }

    public NSTextView MarcEditor_TextView
    {
      get { return prEdit; }
      set { prEdit = value; }
    }

    public frmTaskEditorController TaskEditor_Window
    {
      get { return pTEditor; }
      set { pTEditor = value; }
    }
    public int TaskIndex
    {
      get { return pTaskIndex; }
      set { pTaskIndex = value; }
    }

    /// <summary>
    /// Identifies whether or not the find and replace window 
    /// is being invoked from the Task Editor
    /// </summary>
    public bool IsTask
    {
      get { return pIsTask; }
      set { pIsTask = value; }
    }
    #endregion Accessors

    #region Constructors

    /// <summary>
    /// The index is stored before anything touches Window, so the nib, and with it AwakeFromNib,
    /// loads later and selects this tab.
    /// </summary>
    public frmFindReplaceController(int itab) : base("frmFindReplace")
    {
      this.p_itab = itab;
    }
    // Called when created from unmanaged code
    public frmFindReplaceController (IntPtr handle) : base (handle)
    {
    }
        
    // Called when created directly from a XIB file
    [Export("initWithCoder:")]
    public frmFindReplaceController (NSCoder coder) : base (coder)
    {
    }

    // Call to load from the XIB/NIB file
    public frmFindReplaceController (bool IsVisible = true) : base ("frmFindReplace")
    {
      // Reading Window loads the nib here, so AwakeFromNib runs inside this constructor while
      // p_itab is 0 and IsTask is still false.
      this.Window.IsVisible = IsVisible;
    }

    // Call to load from the XIB/NIB file
    public frmFindReplaceController () : base ("frmFindReplace")
    {
    }
        
    #endregion Constructors

    #region Public methods
      /// <summary>
      /// Main load event for Window. This event is trigger upon <see cref="frmFindReplaceController"/>'s 
      /// initialization.
      /// </summary>
    public override void AwakeFromNib()
    {
      base.AwakeFromNib();
      // PopulateReplaceTask treats index 1 as the replace tab, so passing 1 to the int constructor
      // opens the window on replace.
      this.tabContainer.SelectAt(p_itab);

      //events
      this.cmdReplaceClose.Activated += CmdReplaceClose_Activated;
      this.cmdReplaceAll.Activated += CmdReplaceAll_Activated;
      this.cmdFindClose.Activated += CmdFindClose_Activated;
      this.cmdFindAll.Activated += CmdFindAll_Activated;

      this.ckPerformConditional.Activated += CkPerformConditional_Activated;

      // The match case, regular expression and exact match boxes get handlers that switch off a
      // conflicting box when one is turned on.
      this.ckReplaceMatchCase.Activated += CkReplaceMatchCase_Activated;
      this.ckReplaceUseRegularExpressions.Activated += CkReplaceUseRegularExpressions_Activated;
      this.ckFindMatchCase.Activated += CkFindMatchCase_Activated;
      this.ckFindUseRegularExpressions.Activated += CkFindUseRegularExpressions_Activated;
      this.ckFile.Activated += CkFile_Activated;

      this.cmdROpen.Activated += CmdROpen_Activated;
      this.cmdRReplaceOpen.Activated += CmdRReplaceOpen_Activated;
      this.cmdRConditionalOpen.Activated += CmdRConditionalOpen_Activated;
      this.ckExactMatch.Activated += CkExactMatch_Activated;

      // IsTask is consulted only here at nib load, so it must be set before the window loads to
      // disable ckFile; setting it later, as PopulateReplaceTask does, leaves the box enabled.
      if (this.IsTask == true)
      {
        this.ckFile.Enabled = false;
      }

      helpers h = new helpers();
      h.SizeLabels(this.Window, null);
    }

    /// <summary>
    /// Replace with a file. Open file.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CmdRConditionalOpen_Activated(object sender, EventArgs e)
    {
      helpers h = new helpers();
      string sPath = "";
      // sPath receives the "open" entry of the settings file, or the shared documents folder when
      // none is stored, and is then passed to OpenDialog.
      cxmlini.GetSettings(h.XMLPath(),
                  "settings",
                  "open",
                  Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                  ref sPath);


      string[] sFE = new string[3];
      sFE[0] = "Text File";
      sFE[1] = "txt";
      sFE[2] = "*.*";
      // The returned string replaces txtConditionalText, which ReplaceAll opens as a per-line
      // condition list when From file and the conditional are both on.
      txtConditionalText.StringValue = h.OpenDialog(this, "Open File", sPath, sFE, true);
    }

    /// <summary>
    /// Replace with a file. Open file.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CmdRReplaceOpen_Activated(object sender, EventArgs e)
    {
      helpers h = new helpers();
      string sPath = "";
      cxmlini.GetSettings(h.XMLPath(),
                  "settings",
                  "open",
                  Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                  ref sPath);


      string[] sFE = new string[3];
      sFE[0] = "Text File";
      sFE[1] = "txt";
      sFE[2] = "*.*";
      // The chosen path replaces the replace text, which ReplaceAll reads line by line as the
      // replacement list when From file is on.
      txtReplaceReplace.StringValue = h.OpenDialog(this, "Open File", sPath, sFE, true);
    }

    /// <summary>
    /// Replace with a file. Open Find File
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CmdROpen_Activated(object sender, EventArgs e)
    {
      helpers h = new helpers();
      string sPath = "";
      cxmlini.GetSettings(h.XMLPath(),
                  "settings",
                  "open",
                  Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                  ref sPath);


      string[] sFE = new string[3];
      sFE[0] = "Text File";
      sFE[1] = "txt";
      sFE[2] = "*.*";
      // The chosen path replaces the find text; in file mode each line of that file is one search
      // term, paired with the same line of the replace file.
      txtReplaceFind.StringValue = h.OpenDialog(this, "Open File", sPath, sFE, true);
    }

    /// <summary>
    /// "From file" toggled. Shows or hides the open file buttons.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CkFile_Activated(object sender, EventArgs e)
    {
      bool disable = false;
      // Only the Off state hides the three buttons; any other state shows them.
      if (this.ckFile.State == NSCellStateValue.Off)
        disable = true;

      cmdROpen.Hidden = disable;
      cmdRReplaceOpen.Hidden = disable;
      cmdRConditionalOpen.Hidden = disable;
    }

    private void CkFindUseRegularExpressions_Activated(object sender, EventArgs e)
    {
      // Regular expressions and match case on the find tab exclude each other: turning either on
      // clears the other.
      if(ckFindUseRegularExpressions.State == NSCellStateValue.On)
      {
        ckFindMatchCase.State = NSCellStateValue.Off;
      }
    }

    private void CkExactMatch_Activated(object sender, EventArgs e)
    {
      if(ckExactMatch.State == NSCellStateValue.On)
      {
        // Turning exact match on clears replace regular expressions but leaves match case as it
        // is.
        ckReplaceUseRegularExpressions.State = NSCellStateValue.Off;
      }
    }

    private void CkFindMatchCase_Activated(object sender, EventArgs e)
    {
      if(ckFindMatchCase.State == NSCellStateValue.On)
      {
        ckFindUseRegularExpressions.State = NSCellStateValue.Off;
      }
    }

    private void CkReplaceUseRegularExpressions_Activated(object sender, EventArgs e)
    {
      if (ckReplaceUseRegularExpressions.State == NSCellStateValue.On)
      {
        ckReplaceMatchCase.State = NSCellStateValue.Off;
      }

      // Multiline is enabled only while replace regular expressions is on; ReplaceAll also checks
      // Enabled, so a ticked but disabled multiline box adds no "/m".
      if(ckReplaceUseRegularExpressions.State == NSCellStateValue.On)
      {
        ckExactMatch.State = NSCellStateValue.Off;
        ckReplaceMultiline.Enabled = true;
      }
      else
      {
        ckReplaceMultiline.Enabled = false;
      }
    }

    private void CmdFindAll_Activated(object sender, EventArgs e)
    {
      meedit60.meedit60 Edit = new meedit60.meedit60();
      helpers h = new helpers();
      string sMainText = this.txtFindFindText.StringValue;
      string sTempFile = h.GenerateTempFile();
      int iOption = 0;
      int iResults = 0;

      // An empty search stops here with a message, before the editor is saved.
      if (sMainText.Length == 0)
      {
        h.MessageBox(this, "Field data cannot be left undefined.", "User Input Error", false, false);
        return;
      }

      try
      {
        MarcEditor_Window.SaveFile(sTempFile, false, false, true);
        // The branches are tested in order: match case on gives Exact whatever the regex box says,
        // both off gives InsensitiveMatch, and regex on with match case off gives Regex.
        if (this.ckFindMatchCase.State == NSCellStateValue.On)
        {
          iOption = Convert.ToInt32(meedit60.meedit60.TextCompare.Exact);
        }
        else if (this.ckFindMatchCase.State == NSCellStateValue.Off 
          && this.ckFindUseRegularExpressions.State == NSCellStateValue.Off)
        {
          iOption = Convert.ToInt32(meedit60.meedit60.TextCompare.InsensitiveMatch);
        }
        else if (this.ckFindUseRegularExpressions.State == NSCellStateValue.On)
        {
          iOption = Convert.ToInt32(meedit60.meedit60.TextCompare.Regex);
        }

        Edit.FileEncoding  = pCaller.pEncoding;
        // Find_Special fills iResults with the hit count through its ref parameter and returns the
        // hits, which the jump list receives as enums.
        ArrayList ar = Edit.Find_Special(ref sTempFile,
                                         ref sMainText,
                                         iOption,
                                         ref iResults);
        // With hits, a jump list opens for the same editor and this window closes; with none, the
        // window stays open behind a message.
        if (iResults > 0)
        {
          var j = new frmJumpListController { MarcEditor_Window = this.MarcEditor_Window, enums = ar };
          j.Window.Center();
          j.ShowWindow(this.MarcEditor_Window);
          this.Close();
        }
        else
        {
          h.MessageBox(this, "Text not found.", "Search Results", false, false);
        }
        try
        {
          // The temporary copy is removed after either outcome, and a failed delete is ignored so
          // it does not replace the result with an error.
          System.IO.File.Delete(sTempFile);
        }
        catch { }
      }
      catch (Exception ex)
      {
        h.MessageBox(this, ex.ToString(), "Processing Error", false, false);
      }
    }

    /// <summary>
    /// Find Close
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CmdFindClose_Activated(object sender, EventArgs e)
    {
      this.Close();
    }

    private void CkReplaceMatchCase_Activated(object sender, EventArgs e)
    {
      if (ckReplaceMatchCase.State == NSCellStateValue.On)
      {
        ckReplaceUseRegularExpressions.State = NSCellStateValue.Off;
      }
    }

    private void CmdReplaceAll_Activated(object sender, EventArgs e)
    {
      // Passing IsTask makes this button store a task line while the window edits a task, and
      // change the editor text otherwise.
      ReplaceAll(this.IsTask);
    }

    /// <summary>
    /// PerformConditional as a target of replace. 
    /// This will hide the field and the conditional type comboBox
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CkPerformConditional_Activated(object sender, EventArgs e)
    {
      bool hide = false;
      // Only Off hides the If label, the condition text and the type box; PopulateReplaceTask
      // shows them itself, because setting State from code does not send this action.
      if (ckPerformConditional.State == NSCellStateValue.Off)
      {
        hide = true;
      }
      
      this.lbIf.Hidden = hide;
      this.txtConditionalText.Hidden = hide;
      this.cmbConditionalType.Hidden = hide;
    }

    /// <summary>
    /// Default close
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CmdReplaceClose_Activated(object sender, EventArgs e)
    {
      this.Close();
    }

    //strongly typed window accessor
    public new frmFindReplace Window
    {
      get
      {
        // The cast holds only while the nib's window is a frmFindReplace.
        return (frmFindReplace)base.Window;
      }
    }

    /// <summary>
    /// Replaces all values on the editor
    /// </summary>
    /// <param name="bTask"></param>
    public void ReplaceAll (bool bTask=false)
    {
      helpers h = new helpers();
      meedit60.meedit60 Edit = new meedit60.meedit60();

      string sTempFile = h.GenerateTempFile();
      string sTemp = "";

      string sMainText = this.txtReplaceFind.StringValue;
      string sReplaceText = this.txtReplaceReplace.StringValue;
      string sConditionalText = string.Empty;

      // iOption stays 0 if no branch below matches; CompareOption governs the conditional text and
      // keeps InsensitiveMatch unless the type box says regex.
      int iOption = 0;
      int ireplace = 0;
      int CompareOption = Convert.ToInt32(meedit60.meedit60.TextCompare.InsensitiveMatch);

      // check for compare options
      if (ckReplaceMatchCase.State == NSCellStateValue.On)
      {
        iOption = Convert.ToInt32(meedit60.meedit60.TextCompare.Exact);
      }
      else if (ckReplaceMatchCase.State == NSCellStateValue.Off && ckReplaceUseRegularExpressions.State == NSCellStateValue.Off)
      {
        iOption = Convert.ToInt32(meedit60.meedit60.TextCompare.InsensitiveMatch);
      }
      else if (ckReplaceUseRegularExpressions.State == NSCellStateValue.On)
      {
        // Appends the "/m" multiline marker only when the text does not already end with it.
        if (this.ckReplaceMultiline.Enabled && this.ckReplaceMultiline.State == NSCellStateValue.On 
          && !sMainText.EndsWith("/m"))
          sMainText += "/m";

        iOption = Convert.ToInt32(meedit60.meedit60.TextCompare.Regex);
        // Regex replacement text is passed through fixRegEx only when typed; with file lists each
        // line read from the file gets this treatment in the loop. A task step keeps the text as
        // typed, so its line stays one line; it is prepared when the task runs.
        if (this.ckFile.State == NSCellStateValue.Off && !bTask)
        {
          sReplaceText = Edit.fixRegEx(sReplaceText);
        }
      }
      else if (this.ckExactMatch.State == NSCellStateValue.On)
      {
        iOption = Convert.ToInt32(meedit60.meedit60.TextCompare.ExactMatch);
      }

      //Conditional replace process
      if (this.ckPerformConditional.State == NSCellStateValue.On)
      {
        sConditionalText = this.txtConditionalText.StringValue;
        // The type is compared in lower case, so "REGEX" as stored by PopulateReplaceTask and
        // "regex" both select Regex, while "HAS" or any other text keeps InsensitiveMatch.
        sTemp = this.cmbConditionalType.StringValue.ToLower();
        if (sTemp == "regex")
        {
          CompareOption = Convert.ToInt32(meedit60.meedit60.TextCompare.Regex);
          if (this.ckFile.State == NSCellStateValue.Off && !bTask)
          {
            sConditionalText = Edit.fixRegEx(sConditionalText);
          }
        }
      }

      //RETURN TASK STRING IF IT IS A TASK
      if (bTask == true)
      {
        //REPLACE <tab> findtext <tab> replacetext <tab> option <tab> [optional
        // conditional text] <tab> [optional conditional text option]
        string sTask = "REPLACE" + '\t' +
          sMainText + '\t' +
          sReplaceText + '\t' +
          iOption.ToString() + '\t' +
          sConditionalText + '\t' +
          CompareOption.ToString();

        // Example: find "=650", replace "=651" and no condition give REPLACE, =650, =651, the
        // option number, an empty field and the compare number joined by tabs, so an unused
        // condition shows as two adjacent tabs. Task mode returns before the empty-find check
        // below, so an empty find text is still stored.
        this.TaskEditor_Window.SetTask(sTask, this.TaskIndex);
        this.Close();
        return;
      }

      // The log handle is taken only when an editor is attached.
      if (pCaller != null)
      {
        Edit.LogFileHandle = pCaller.logfilehandler;
      }

      if (sMainText.Length == 0)
      {
        h.MessageBox(this, "Field data cannot be left undefined.", "User Input Required", false, false);
        return;
      }

      try
      {
        MarcEditor_Window.SaveFile(sTempFile, false, false, false);
        // The list files below are opened with this same EditorEncoding.
        Edit.FileEncoding = MarcEditor_Window.EditorEncoding;

        //Batch replace process
        if (this.ckFile.State == NSCellStateValue.On)
        {
          // sFile_1 keeps the saved temp path so it can be restored for the undo record after the
          // chain of passes.
          string sFile_1 = sTempFile;
          int counter = 0;

          lb_R_Status.Hidden = false;
          this.lb_R_Status.StringValue = "Prepping for batch processing";
          h.DoEvents();
          // In file mode the text fields hold file paths: line n of the find file is paired with
          // line n of the replace file and, when present, of the condition file.
          System.IO.StreamReader aFinds = new System.IO.StreamReader(sMainText, MarcEditor_Window.EditorEncoding, false);
          System.IO.StreamReader aReplace = new System.IO.StreamReader(sReplaceText, MarcEditor_Window.EditorEncoding, false);
          System.IO.StreamReader aConditional = null;
          // Without a condition file, every pass uses an empty condition.
          if (this.ckPerformConditional.State == NSCellStateValue.On
                        && !String.IsNullOrEmpty(this.txtConditionalText.StringValue))
          {
            aConditional = new System.IO.StreamReader(sConditionalText, MarcEditor_Window.EditorEncoding, false);
          }
          // The find file alone decides how many passes run.
          while (aFinds.Peek() > -1)
          {
            // The label is set before this pass reads its line, so it shows the find file path on
            // the first pass and the previous find term after that.
            lb_R_Status.StringValue = "Processing argument: " + sMainText;
            h.DoEvents();
            sMainText = aFinds.ReadLine();
            sReplaceText = aReplace.ReadLine();
            // fixRegEx runs here for each line because the typed-text call above is skipped in
            // file mode.
            if (this.ckReplaceUseRegularExpressions.State == NSCellStateValue.On)
            {
              sReplaceText = Edit.fixRegEx(sReplaceText);
            }

            if (aConditional != null)
            {
              sConditionalText = aConditional.ReadLine();

              sTemp = cmbConditionalType.StringValue.ToLower();
              // The type box is read again on each pass, and once CompareOption becomes Regex it
              // stays so.
              if (sTemp == "regex")
              {
                CompareOption = Convert.ToInt32(meedit60.meedit60.TextCompare.Regex);
                sConditionalText = Edit.fixRegEx(sConditionalText);
              }
            }
            else { sConditionalText = ""; }

            // Each pass reads sTempFile and returns the path of its output in sTemp.
            sTemp = Edit.Replace_Special(ref sTempFile,
                                         ref sMainText,
                                         ref sReplaceText,
                                         iOption,
                                         ref sConditionalText, CompareOption, ref ireplace);
            // ireplace holds only the last pass's count, so counter sums them: passes that report
            // 3, 0 and 5 give 8.
            counter += ireplace;
            // Only a pass with more lines after it feeds its output forward. With three find
            // lines, pass 1 turns the saved file into out1, pass 2 turns out1 into out2 and pass 3
            // turns out2 into out3; sTempFile is then reset to the saved file, and sTemp stays
            // out3.
            if (aFinds.Peek() > -1)
            {
              sTempFile = sTemp;
            }
          }

          aFinds.Close();
          aReplace.Close();
          if (aConditional != null)
          { aConditional.Close(); }
          ireplace = counter;
          lb_R_Status.Hidden = true;
          this.lb_R_Status.StringValue = string.Empty;
          sTempFile = sFile_1;
        }
        else
        {
          sTemp = Edit.Replace_Special(ref sTempFile,
                                       ref sMainText,
                                       ref sReplaceText,
                                       iOption,
                                       ref sConditionalText, CompareOption, ref ireplace);
        }

        // The undo record gets the total count, the file saved from the editor and the final
        // output path.
        h.SetSpecialUndo(MarcEditor_Window, ireplace, sTempFile, sTemp);
        if (SuppressMessages == false)
        {
          sTemp = ireplace.ToString() + " modifications were made.";
          h.MessageBox(this, sTemp, "Operation Completed", false, false);
        }
        else
        {
          // In file mode, sMainText and sReplaceText here are the last lines read, not the file
          // paths.
          MarcEditor_Window.TaskStatusMessage = MarcEditor_Window.TaskStatusMessage +
          "Replace Results:\nFind: " +
          sMainText + "\nReplace: " +
          sReplaceText + "\nResults: " +
          ireplace.ToString() + " modifications were made.\n\n";
        }

      }
      catch (Exception er)
      {
        // A task run passes the error on to the task runner; from the button it is shown.
        // Rethrowing with throw er resets the stack trace to this line.
        if (SuppressMessages)
          throw er;
        h.MessageBox(this, er.ToString(), "Processing Error", false, false);
      }

    }

    /// <summary>
    /// Fills the replace tab from a stored replace task and either runs it 
    /// or shows it for editing
    /// </summary>
    /// <param name="sFind"></param>
    /// <param name="sReplace"></param>
    /// <param name="lOption"></param>
    /// <param name="sCon"></param>
    /// <param name="loption2"></param>
    /// <param name="brun"></param>
    internal void PopulateReplaceTask(string sFind, string sReplace, int lOption, string sCon = "", int loption2 = -1, bool brun = false)
    {
      // Messages stay suppressed for the rest of this controller's life, whether the task runs or
      // is edited.
      this.txtReplaceFind.StringValue = sFind;
      this.txtReplaceReplace.StringValue = sReplace;
      this.SuppressMessages = true;
      // lOption is matched against the TextCompare values; an unknown value turns match case on
      // and leaves the other boxes unchanged.
      if (lOption == Convert.ToInt32(meedit60.meedit60.TextCompare.Exact))
      {
        this.ckReplaceMatchCase.State = NSCellStateValue.On;
        this.ckReplaceUseRegularExpressions.State = NSCellStateValue.Off;
      }
      else if (lOption == Convert.ToInt32(meedit60.meedit60.TextCompare.InsensitiveMatch))
      {
        this.ckReplaceMatchCase.State = NSCellStateValue.Off;
        this.ckReplaceUseRegularExpressions.State = NSCellStateValue.Off;
      }
      else if (lOption == Convert.ToInt32(meedit60.meedit60.TextCompare.Regex))
      {
        this.ckReplaceMatchCase.State = NSCellStateValue.Off;
        this.ckReplaceUseRegularExpressions.State = NSCellStateValue.On;
        this.ckExactMatch.State = NSCellStateValue.Off;
      }
      else if (lOption == Convert.ToInt32(meedit60.meedit60.TextCompare.ExactMatch))
      {
        this.ckReplaceUseRegularExpressions.State = NSCellStateValue.Off;
        this.ckReplaceMatchCase.State = NSCellStateValue.Off;
        this.ckExactMatch.State = NSCellStateValue.On;
      }
      else
      {
        this.ckReplaceMatchCase.State = NSCellStateValue.On;
      }

      if (!String.IsNullOrEmpty(sCon))
      {
        // Setting State does not trigger CkPerformConditional_Activated, so the hidden conditional
        // controls are shown directly.
        this.ckPerformConditional.State = NSCellStateValue.On;
				this.lbIf.Hidden = false;
				this.txtConditionalText.Hidden = false;
				this.cmbConditionalType.Hidden = false;
        this.txtConditionalText.StringValue = sCon;

        // Any compare option other than Regex is shown as "HAS"; ReplaceAll lower-cases the box,
        // so "REGEX" restores the Regex compare on the next run.
        if (loption2 == Convert.ToInt32(meedit60.meedit60.TextCompare.Regex))
        {
          this.cmbConditionalType.StringValue = "REGEX";
        }
        else
        {
          this.cmbConditionalType.StringValue = "HAS";
        }
      }

      if (brun)
      {
        this.tabContainer.SelectAt(1);
        // With the replace tab selected, removing item 0 drops the find tab so only replace
        // remains.
        this.tabContainer.Remove(this.tabContainer.Item(0));
        // The window is hidden before the run; with SuppressMessages on, results go to the
        // editor's TaskStatusMessage and an error propagates to the caller of this method.
        this.Window.IsVisible = false;
        // The handler passes IsTask, which is false on this path unless the caller set it, so the
        // replace edits the editor text.
        this.CmdReplaceAll_Activated(this, new EventArgs());
        this.Close();
      }
      else
		  {
        // IsTask makes the Replace All button hand a new task line to the task editor instead of
        // running it; ckFile keeps its loaded state, since AwakeFromNib has already run.
        this.IsTask = true;
        this.tabContainer.SelectAt(1);
        this.tabContainer.Remove(this.tabContainer.Item(0));
        this.Window.Title = "Task Edit: Replace All Task";
        this.Window.Center();
        this.Window.IsVisible = true;
      }
    }
    #endregion Public methods
  }
}

/*
 * Runs MARC validation from a window. The user picks a source file and a rules file and chooses
 * one of three modes with radio cells; CmdProcess_Activated then sends the work to
 * marcvalidator.Validator to validate tags, identify invalid records, or split invalid records
 * into separate files. When an editor window is attached, the source field shows a placeholder,
 * and each run first saves the editor's content to a temp file whose path is kept in CurrentFile
 * for CheckFile. Mnemonic input (.mrk files or editor content) goes through ReadMnemonicFile, and
 * other files go through CheckFile. Each Validator's UpdateStatus event drives the status label
 * through a counter that is reset at the start of every run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;

using System.Text;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
	[Register("frmValidatorController")]
	public class frmValidatorController : AppKit.NSWindowController
	{
	    private const  int CHUNK_SIZE = 8256;
	    private const  int MAX_RECORD_SIZE = 99999;
	    private const  int MAKE_BUFFER = 9999;
	    private const  int FIELD_BUFFER = 15688;

	    /// <summary>
	    /// Placeholder written to txtSource when an editor is attached; CmdProcess_Activated and
	    /// CheckFile compare the field text with it to decide whether to use the editor's saved
	    /// temp file instead of a typed path.
	    /// </summary>
	    public const string CONST_SOURCE = "[Current File]";
        /// <summary>
        /// Editor window that owns this validator, or null when it runs alone; AwakeFromNib reads
        /// it, so it only sets the placeholder and disables the remove option if it was assigned
        /// before that call.
        /// </summary>
        private frmMarcEditorController pCaller;
        /// <summary>
        /// Number of UpdateStatus events in the current run; CmdProcess_Activated resets it to zero
        /// at the start of each click.
        /// </summary>
        private long update_count = 0;
        public frmMarcEditorController MarcEditor_Window
        {
            get { return pCaller; }
            set { pCaller = value; }
        }
        /// <summary>
        /// Temp file path the editor's content was saved to in the latest run; CheckFile uses it
        /// whenever the source field still holds the placeholder.
        /// </summary>
        private string CurrentFile = "";
	    #region Constructors

	    // Called when created from unmanaged code
	    public frmValidatorController (nint handle) : base (handle)
	    {
	    }
	    
	    // Called when created directly from a XIB file
	    [Export ("initWithCoder:")]
	    public frmValidatorController (NSCoder coder) : base (coder)
	    {
	    }
	    
	    // Call to load from the XIB/NIB file
	    public frmValidatorController () : base ("frmValidator")
	    {
	    }
	
	    #endregion

        //strongly typed window accessor
        public new frmValidator Window
        {
            get
            {
                // Casts the base window to frmValidator; this throws InvalidCastException for a
                // window of another class and yields null if no window is loaded.
                return (frmValidator)base.Window;
            }
        }

        [Outlet]
        private AppKit.NSButton cmdClose { get; set; }

        [Outlet]
        private AppKit.NSButton cmdOpen { get; set; }

        [Outlet]
        private AppKit.NSButton cmdProcess { get; set; }

        [Outlet]
        private AppKit.NSButton cmdSave { get; set; }

        [Outlet]
        private AppKit.NSTextField lbStatus { get; set; }

        [Outlet]
        private AppKit.NSMatrix matrixOptions { get; set; }

        [Outlet]
        private AppKit.NSButtonCell rdIdentifyInvalid { get; set; }

        [Outlet]
        private AppKit.NSButtonCell rdRemoveInvalidate { get; set; }

        [Outlet]
        private AppKit.NSButtonCell rdValidate { get; set; }

        [Outlet]
        private AppKit.NSTextField txtRules { get; set; }

        [Outlet]
        private AppKit.NSTextField txtSource { get; set; }

        /// <summary>
        /// Disposes each native outlet wrapper and sets its property to null, so a repeat call
        /// skips every branch and the handlers can no longer use the outlets.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (lbStatus != null)
            {
                lbStatus.Dispose();
                lbStatus = null;
            }

            if (cmdClose != null)
            {
                cmdClose.Dispose();
                cmdClose = null;
            }

            if (cmdOpen != null)
            {
                cmdOpen.Dispose();
                cmdOpen = null;
            }

            if (cmdProcess != null)
            {
                cmdProcess.Dispose();
                cmdProcess = null;
            }

            if (cmdSave != null)
            {
                cmdSave.Dispose();
                cmdSave = null;
            }

            if (matrixOptions != null)
            {
                matrixOptions.Dispose();
                matrixOptions = null;
            }

            if (rdIdentifyInvalid != null)
            {
                rdIdentifyInvalid.Dispose();
                rdIdentifyInvalid = null;
            }

            if (rdRemoveInvalidate != null)
            {
                rdRemoveInvalidate.Dispose();
                rdRemoveInvalidate = null;
            }

            if (rdValidate != null)
            {
                rdValidate.Dispose();
                rdValidate = null;
            }

            if (txtRules != null)
            {
                txtRules.Dispose();
                txtRules = null;
            }

            if (txtSource != null)
            {
                txtSource.Dispose();
                txtSource = null;
            }
        }

        //Custom Method
        public override void AwakeFromNib()
        {
            helpers h = new helpers();
            base.AwakeFromNib();
            
            string sRules = String.Empty;

            // Reads the rules path stored under MARCValidator/Rules in the settings XML; the empty
            // string is the default argument.
            cxmlini.GetSettings(h.XMLPath(), "MARCValidator", "Rules", "", ref sRules);
            // Replaces a stored {CONFIGS} token together with its following directory separator by
            // the config path, adding no separator back; for example, {CONFIGS}/rules.txt becomes
            // ConfigPath() directly followed by rules.txt.
            txtRules.StringValue = sRules.Replace("{CONFIGS}" + Path.DirectorySeparatorChar.ToString(), h.ConfigPath());

            // Wires all four buttons; the Save button actually picks the rules file (see
            // CmdSave_Activated).
            cmdClose.Activated += new EventHandler(CmdClose_Activated);
            cmdProcess.Activated += new EventHandler(CmdProcess_Activated);
            cmdOpen.Activated += new EventHandler(CmdOpen_Activated);
            cmdSave.Activated += new EventHandler(CmdSave_Activated);

            // With an editor attached, the source is the editor's content, so the placeholder
            // replaces any path and the remove-invalid mode cannot be selected.
            if (MarcEditor_Window != null)
            {
                txtSource.StringValue = frmValidatorController.CONST_SOURCE;
                rdRemoveInvalidate.Enabled = false;
            }

            h.SizeLabels(this.Window, null);
  
        }
        
        //Control Events
       
        private void CmdSave_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            // Opens a file dialog filtered to .txt and puts the chosen path into the rules field,
            // which Validate_Tags reads in validate mode.
            string sSource = h.OpenDialog(sender, "Select your Rules File", "", new string[]{"txt"}, true);
            txtRules.StringValue = sSource;
        }

        private void CmdOpen_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            // Picks a .mrc source; once a real path replaces the placeholder, later runs read that
            // file instead of the editor content.
            string sSource = h.OpenDialog(sender, "Select File", "", new string[]{"mrc"}, true);
            txtSource.StringValue = sSource;
        }

        private void CmdProcess_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string sSource = txtSource.StringValue;
            // Always true here; its only use is as the Nonstop argument to Validate_Tags.
            bool Nonstop = true;
            update_count = 0;
            lbStatus.StringValue = "Beginning Validate Process...";
            h.DoEvents();
            
            // Editor content is saved to a fresh temp file so every mode can work from a path;
            // CurrentFile stores that path because CheckFile reads the source field again and
            // still finds the placeholder there.
            if (sSource == frmValidatorController.CONST_SOURCE)
            {
                sSource = h.GenerateTempFile();
                this.MarcEditor_Window.SaveFile(sSource, false);
                CurrentFile = sSource;
            }

            // Any path that does not exist, including a blank field, ends the run here and clears
            // the status.
            if (!File.Exists(sSource))
            {
                h.MessageBox(this, "Source File Cannot Be Left Blank.", "Source Error");
                lbStatus.StringValue = "";
                h.DoEvents();
                return;
            }
            // The mode is the first radio cell found On, checked in the order validate, identify
            // invalid, then remove invalid.
            if (rdValidate.State == NSCellStateValue.On)
            {
                marcvalidator.Validator objV = new marcvalidator.Validator();
                objV.UpdateStatus += new marcvalidator.ProcessedRecord(this.ObjV_UpdateStatus);
                string sLog = string.Empty;
                int totalRecords = 0;
                // A non-blank return is shown in the results window as file_type content; a blank
                // or whitespace-only return shows the all-validated message instead. totalRecords
                // is filled by reference.
                sLog = objV.Validate_Tags(txtRules.StringValue, sSource, Nonstop, ref totalRecords);
                frmResultsController rEdit = new frmResultsController();
                rEdit.Window.Center();
                rEdit.ShowWindow(this);

                if (sLog.Trim().Length > 0)
                    rEdit.LoadResultsScreen(sLog, frmResultsController.LOAD_TYPE.file_type);
                else
                    rEdit.LoadResultsScreen("All Records Validated According to the Rules File.", frmResultsController.LOAD_TYPE.message_type);
                lbStatus.StringValue = "";
                h.DoEvents();

            }
            else if (rdIdentifyInvalid.State == NSCellStateValue.On)
            {
                string sReport = string.Empty;
                frmResultsController rEdit = new frmResultsController();

                // Editor content and .mrk files go through ReadMnemonicFile; every other source
                // goes through CheckFile.
                if (MarcEditor_Window != null || sSource.EndsWith(".mrk")) //it's opened from within marcedit: can only validate the mnemonic... probably
                {
                    // Close is disabled while the check runs and enabled again only after the call
                    // returns normally.
                    this.cmdClose.Enabled = false;
                    h.DoEvents();
                    sReport = this.ReadMnemonicFile(sSource, rEdit);
                    this.cmdClose.Enabled = true;
                    h.DoEvents();
                    // ReadMnemonicFile returns an empty string when the source is missing, after
                    // showing its own message, or when the validator's log file is empty.
                    if (sReport.Length > 0)
                    {
                        rEdit.Window.Center();
                        rEdit.ShowWindow(this);
                        rEdit.LoadResultsScreen(sReport, frmResultsController.LOAD_TYPE.message_type);
                        lbStatus.StringValue = "";
                        h.DoEvents();
                    }
                    else
                    {
                        h.MessageBox(this, "No invalid records found.", "");
                        lbStatus.StringValue = "";
                        h.DoEvents();
                    }
                }
                else
                {
                    this.cmdClose.Enabled = false;
                    h.DoEvents();
                    // ReadFile returns only the first path from CheckFile. CheckFile opens the
                    // results window itself whenever the validator's report has text, which is why
                    // a visible results window also counts as having found something.
                    sReport = this.ReadFile(false, rEdit);
                    this.cmdClose.Enabled = true;
                    h.DoEvents();
                    if (sReport.Length > 0 || rEdit.Window.IsVisible)
                    {
                        lbStatus.StringValue = "";
                        h.DoEvents();
                    }
                    else
                    {
                        h.MessageBox(this, "No invalid records found.", "");
                        lbStatus.StringValue = "";
                        h.DoEvents();
                    }
                }


             }
            else //clean file
            {
                string sReport = String.Empty, sCleanReport = string.Empty;
                frmResultsController rEdit = new frmResultsController();
                string[] sFiles = null;
                if (MarcEditor_Window != null || sSource.EndsWith(".mrk"))
                {
                    this.cmdClose.Enabled = false;
                    h.DoEvents();
                    // Passing true makes ReadMnemonicFile ask the validator to clean the file; the
                    // returned report then begins with the clean and error file names.
                    sReport = this.ReadMnemonicFile(sSource, rEdit, true);
                    this.cmdClose.Enabled = true;
                    if (sReport.Length > 0)
                    {
                        rEdit.Window.Center();
                        rEdit.ShowWindow(this);
                        rEdit.LoadResultsScreen(sReport, frmResultsController.LOAD_TYPE.message_type);
                        lbStatus.StringValue = "";
                        h.DoEvents();
                        
                    }
                    else
                    {
                        h.MessageBox(this, "No invalid records found.", "");
                        lbStatus.StringValue = "";
                        // Closes the results window that was created for this branch but never
                        // shown.
                        rEdit.Close();
                        h.DoEvents();
                    }
                }
                else
                {
                    this.cmdClose.Enabled = false;
                    h.DoEvents();
                    // In remove mode, CheckFile returns the two output paths from the validator,
                    // or empty strings when the validator does not return three entries.
                    sFiles = this.ReadFileArray(true, rEdit);
                    this.cmdClose.Enabled = true;
                    h.DoEvents();
                    rEdit.Window.Center();
                    rEdit.ShowWindow(this);
                    // The report shown is whatever CheckFile already loaded into the results
                    // window, followed by the two output paths and a separator line.
                    sReport = rEdit.StringValue() 
                        + Environment.NewLine 
                        + "Invalid records have been removed and saved to: " 
                        + sFiles[0] 
                        + Environment.NewLine 
                        + "Cleaned records have been saved to: " 
                        + sFiles[1] 
                        + Environment.NewLine + Environment.NewLine 
                        + "******************************************" 
                        + Environment.NewLine 
                        + sReport;
                    rEdit.SetStringValue(sReport);
                    lbStatus.StringValue = "";
                    h.DoEvents();



                }
            }
            // Clears the status once more, whichever mode ran.
            lbStatus.StringValue = "";
            h.DoEvents();
        }

        /// <summary>
        /// Runs the Validator on a mnemonic source and returns the text to display. Log files of up
        /// to 10260 bytes are read in full with code page 1252; larger logs are moved to the user
        /// data path, and only their size and location are returned. When bprint is true, the text
        /// starts with the clean and error file names, built by appending _clean_rev.mrk and
        /// _errors_rev.mrk to the source path.
        /// </summary>
        private string ReadMnemonicFile(string sSource, frmResultsController rEdit, bool bprint = false)
        {
            helpers h = new helpers();
            string sResult = "";
            if (!File.Exists(sSource))
            {
                h.MessageBox(this, "Unable to check file.", "");
                return "";
            }
            string sReport = "";
            marcvalidator.Validator objV = new marcvalidator.Validator();
            objV.UpdateStatus += new marcvalidator.ProcessedRecord(this.ObjV_UpdateStatus);
            // The return value is a path to the log file the validator wrote, not the log text;
            // its size is read through FileInfo below.
            sReport = objV.ValidateMnemonic(sSource, bprint);
            string sPrint = "";
            if (bprint)
            {
                sPrint = "File has been cleaned." + Environment.NewLine
                    + "Cleaned File: " + sSource + "_clean_rev.mrk" + Environment.NewLine
                    + "Error File: " + sSource + "_errors_rev.mrk" + Environment.NewLine + Environment.NewLine;
            }
            FileInfo fi = new FileInfo(sReport);
            // For example, a 20000-byte log is moved and reported by path, while a 5000-byte log
            // is returned as text.
            if (fi.Length > 10260)
            {
                // The name ends with the current millisecond (0 to 999), so it can match an
                // earlier log; File.Move fails when the target exists, so that case deletes the
                // old file first.
                string strCustomPath = h.UserDataPath() + "valiatorlog" + DateTime.Now.Millisecond.ToString() + ".log";

                if (File.Exists(strCustomPath))
                {
                    // If the delete or move throws, the message points to the log at its original
                    // path instead.
                    try
                    {
                        File.Delete(strCustomPath);
                        File.Move(sReport, strCustomPath);
                        sResult = sPrint + "Log file generated is " + fi.Length.ToString() 
                            + "\nLog file can be found at: " + strCustomPath;
                    }
                    catch { sResult = sPrint + "Log file generated is " + fi.Length.ToString() 
                        + "\nLog file can be found at: " + sReport; }
                }
                else
                {
                    try
                    {
                        File.Move(sReport, strCustomPath);
                        sResult = sPrint + "Log file generated is " + fi.Length.ToString() 
                            + "\nLog file can be found at: " + strCustomPath;
                    }
                    catch { sResult = sPrint + "Log file generated is " + fi.Length.ToString() 
                        + "\nLog file can be found at: " + sReport; }

                }
            }
            else
                sResult = sPrint + File.ReadAllText(sReport, System.Text.Encoding.GetEncoding(1252));
            return sResult;

        }
        /// <summary>
        /// Returns the first of CheckFile's two results: the validator's second returned path, or
        /// an empty string.
        /// </summary>
        private string ReadFile(bool print, frmResultsController rEdit)
        {
            return CheckFile(print, rEdit)[0];
        }

        private string[] ReadFileArray(bool print, frmResultsController rEdit)
        {
            return CheckFile(print, rEdit);
        }

        /// <summary>
        /// Checks the source with the Validator, loads any non-blank report into the results window
        /// and shows it, and returns the validator's two output paths. The return is a one-element
        /// array holding an empty string when the source is missing, and two empty strings when the
        /// validator returns a different count.
        /// </summary>
        private string[] CheckFile(bool print, frmResultsController rEdit)
        {
            helpers h = new helpers();
            h.CreateMARCEngine();
            
            string sSource = txtSource.StringValue;
            // Replaces the placeholder with the temp file saved by CmdProcess_Activated, since the
            // field still shows the placeholder.
            if (sSource == frmValidatorController.CONST_SOURCE)
            {
                sSource = CurrentFile;
            }
            


           
            if (!File.Exists(sSource))
            {
                h.MessageBox(this, "Source/Input file does not appear to exist.", "");
                return new string[]{""};
            }

            marcvalidator.Validator objV = new marcvalidator.Validator();
            objV.UpdateStatus += new marcvalidator.ProcessedRecord(this.ObjV_UpdateStatus);
            // The validator returns paths: the first is its report file, and when there are three
            // entries, the other two are handed back to the caller.
            string[] sReport = objV.CheckFile(sSource, print);
            // The report is read only if a first entry exists and that file is present, so an
            // empty result or a missing report leaves the results window unshown.
            if (sReport.Length >= 1 && File.Exists(sReport[0]))
            {
                string validation_report = File.ReadAllText(sReport[0], System.Text.Encoding.GetEncoding(1252));
                if (validation_report.Trim().Length > 0)
                {
                    rEdit.Window.Center();
                    rEdit.ShowWindow(this);
                    rEdit.LoadResultsScreen(validation_report, frmResultsController.LOAD_TYPE.message_type);
                }
            }
            // Exactly three entries are needed to return the two output paths; any other count
            // gives two empty strings.
            if (sReport.Length == 3)
                return new string[]{ sReport[1], sReport[2] };
            else
                return new string[]{"","" };
        }

        private bool ValidateFields(string s, bool print, out string sResults, int cCount)
        {

            sResults = String.Empty;
            string cDirectory = "";
            string[] recData = s.Substring(24).Split((char)30);
            if (recData.Length > 1)
            {
                cDirectory = recData[0];
                int count = 1;
                while (cDirectory.Length > 0)
                {
                    string fTag = cDirectory.Substring(0, 3);
                    cDirectory = cDirectory.Remove(0, 3);

                    string fLen = cDirectory.Substring(0, 4);
                    cDirectory = cDirectory.Remove(0, 4);

                    string fStart = cDirectory.Substring(0, 5);
                    cDirectory = cDirectory.Remove(0, 5);
                    try
                    {
                        if (recData[count].Length + 1 != Convert.ToInt32(fLen))
                        {
                            if (!print)
                                sResults += "Record Number: " + cCount + "\n" + "Error: Field Length doesn't match the recorded lengths\nRecord Text: \n" + s + "\n----------------------------------------\n";
                            return false;
                        }

                    }
                    catch
                    {
                        return false;
                    }
                    count++;
                }

            }
            return true;
        }
        
        /// <summary>
        /// Counts processed-record events and shows the count. Below 10000, every event updates the
        /// label; from 10001 on, only multiples of 1000 do, so 10500 is skipped and 11000 is shown,
        /// which cuts label updates on large files.
        /// </summary>
        private void ObjV_UpdateStatus(object sender, EventArgs e)
        {
            helpers h = new helpers();
            update_count++;
            if (update_count < 10000)
            {
                lbStatus.StringValue = "Approximate record number: " + update_count.ToString() + " has been processed.";
                h.DoEvents();
            }
            else if (update_count > 10000 && ((update_count % 1000) == 0))
            {
                lbStatus.StringValue = "Approximate record number: " + update_count.ToString() + " has been processed.";
                h.DoEvents();
            }
        }
        private void CmdClose_Activated(object sender, EventArgs e)
        {
            // Closing the window controller closes its window; the handler does nothing else.
            this.Close();
        }
        
	}
}

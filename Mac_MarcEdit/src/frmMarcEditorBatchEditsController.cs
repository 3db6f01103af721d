/*
 * Runs one tabbed window for batch edits on the records open in a MARC editor window. The six
 * panels are add/delete field, copy field, edit field, edit indicators, edit subfields and swap
 * fields. Each Process handler checks its text boxes and turns checkboxes into numeric or
 * "true"/"false" codes. In task mode it writes those values as a tab-separated task line to the
 * task editor and closes. Otherwise it has the editor save into a temp file, runs a meedit60
 * method on that path, registers a special undo when something changed, and reports the count in a
 * message box or in the editor's TaskStatusMessage. The Populate methods go the other way: they
 * load stored task values into the controls, then either run the matching handler hidden and close
 * (brun), or strip the other tabs and show the window for editing. MarcEditor_Window must be set
 * before any handler edits records; TaskEditor_Window and TaskIndex are needed only in task mode.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using meedit60;
using AppKit;
using CoreGraphics;
using Foundation;
using System.Diagnostics;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Binds this class to the Objective-C name the XIB uses, so the nib's outlets and the window
	/// controller connect to this type.
	/// </summary>
	[Register ("frmMarcEditorBatchEditsController")]
	public class frmMarcEditorBatchEditsController : NSWindowController
	{
		/// <summary>
		/// Editor the handlers edit: they save its content to a temp file, read its encoding and
		/// log handle, and hand it undo data and status text. It is null until MarcEditor_Window is
		/// set, so a non-task process run before that fails.
		/// </summary>
		private frmMarcEditorController pCaller;
		/// <summary>
		/// When true, results are appended to the editor's TaskStatusMessage instead of being shown
		/// in a message box. Every Populate method sets it to true, so task runs collect their
		/// results as text.
		/// </summary>
		private bool pSuppressMessages = false;
        /// <summary>
        /// Tab position chosen by the tabpages constructor. It is applied only in AwakeFromNib, so
        /// it takes effect once the nib's outlets exist.
        /// </summary>
        private nint ptab = 0;
        /// <summary>
        /// Slot in the task editor's list that SetTask overwrites; -1 until a caller sets
        /// TaskIndex. This class never interprets it.
        /// </summary>
        private int pTaskIndex = -1;
        public bool SuppressMessages
        {
            get{ return pSuppressMessages;}
            set{ pSuppressMessages = value;}
        }

        /// <summary>
        /// Switches every Process handler from editing records to writing a task line. The non-run
        /// branch of each Populate method turns it on.
        /// </summary>
        private bool pIsTask = false;

        /// <summary>
        /// Values are used directly as tab view positions by SelectAt and RemoveTabs, so each
        /// number is the position of that panel in the window's tab order.
        /// </summary>
        public enum tabpages
        {
            add_delete = 0,
            copy_field = 1,
            edit_field = 2,
            edit_indicators = 3,
            edit_subfields = 4,
            swap_fields = 5
        }

        /// <summary>
        /// Editor window the batch edits apply to; it is backed by pCaller, which some handlers
        /// read directly.
        /// </summary>
        public frmMarcEditorController MarcEditor_Window
        {
            get { return pCaller; }
            set { pCaller = value; }
        }   

        private frmTaskEditorController pTEditor = null;
        /// <summary>
        /// Receiver of SetTask calls in task mode; only handlers running with IsTask true use it.
        /// </summary>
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

        public bool IsTask
        {
            get { return pIsTask; }
            set { pIsTask = value; }
        }


        /// <summary>
        /// Opens the window on a chosen panel. The panel index is stored here and applied in
        /// AwakeFromNib, because tbEditTools is not connected until the nib loads.
        /// </summary>
        public frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages lPanel) : base("frmMarcEditorBatchEdits")
        {
            // An enum needs an explicit conversion to int before it can become nint, hence the
            // double cast.
            this.TabPage = (nint)(int)lPanel; 
        }
        private nint TabPage
        {
            get { return ptab; }
            set { ptab = value; }
        }

		#region Constructors

		// Called when created from unmanaged code
		public frmMarcEditorBatchEditsController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmMarcEditorBatchEditsController (NSCoder coder) : base (coder)
		{
		}
		
		// Call to load from the XIB/NIB file
		public frmMarcEditorBatchEditsController() : base ("frmMarcEditorBatchEdits")
		{
		}

        // Call to load from the XIB/NIB file
        public frmMarcEditorBatchEditsController(bool IsVisible = true) : base("frmMarcEditorBatchEdits")
        {
            // Reading Window makes the NSWindowController load its nib, so AwakeFromNib runs here.
            // TabPage is still 0 on this path, so the add/delete panel opens.
            this.Window.IsVisible = IsVisible;
        }
		/// <summary>
		/// Wiring the handlers here attaches each one once, for each nib load. Handlers are looked
		/// up by outlet, so a control missing from the XIB fails at this point.
		/// </summary>
		public override void AwakeFromNib ()
		{
            base.AwakeFromNib();

			// Selects the panel stored by the constructor; with the parameterless or bool
			// constructors this is position 0 (add/delete).
			this.tbEditTools.SelectAt(this.TabPage);

            /*We now need to set the events*/
            /*Add fields*/
            cmdAddDelete_DeleteField.Activated += CmdAddDelete_DeleteField_Activated;
            // The add/delete checkboxes below each clear conflicting options when switched on; see
            // their handlers for which ones.
            cmdAddDelete_AddField.Activated += CmdAddDelete_AddField_Activated;
            cmdAddDelete_Close.Activated += CmdAddDelete_Close_Activated;
            cmdOpenbatch.Activated += CmdOpenbatch_Activated;
            ckAddDeleteInsertBefore.Activated += CkAddDeleteInsertBefore_Activated;
            ckAddDeleteInsertLast.Activated += CkAddDeleteInsertLast_Activated;
            ckAddDeleteAddIfNotPresent.Activated += CkAddDeleteAddIfNotPresent_Activated;
            ckAddFieldIfPresent.Activated += CkAddFieldIfPresent_Activated;
            ckAddDeleteUseRegularExpressions.Activated += CkAddDeleteUseRegularExpressions_Activated;
            ckAddDeleteRemoveDuplicateData.Activated += CkAddDeleteRemoveDuplicateData_Activated;
            ckAddDeleteRemoveIfDataDoesNotMatch.Activated += CkAddDeleteRemoveIfDataDoesNotMatch_Activated;
            ck_A_addifnotduplicate.Activated += Ck_A_addifnotduplicate_Activated;
            // The batch-delete checkbox only toggles the file-picker button; the actual batch path
            // is chosen inside the delete handler.
            ckbatchdelete.Activated += Ckbatchdelete_Activated;
            /*Copy Fields*/
            cmdCopyClose.Activated += CmdCopyClose_Activated;
            cmdCopyProcess.Activated += CmdCopyProcess_Activated;
            ckCopyUseRegularExpressions.Activated += CkCopyUseRegularExpressions_Activated;
            /*Edit fields*/
            cmdEditFieldClose.Activated += CmdEditFieldClose_Activated;
            cmdEditFieldProcess.Activated += CmdEditFieldProcess_Activated;
            ckEditFieldUseRegularExpression.Activated += CkEditFieldUseRegularExpression_Activated;
            ckEditFieldMatchCase.Activated += CkEditFieldMatchCase_Activated;
            /*Edit Indicators*/
            cmdEditIndicatorsClose.Activated += CmdEditIndicatorsClose_Activated;
            cmdEditIndicatorsProcess.Activated += CmdEditIndicatorsProcess_Activated;
            /*Edit Subfields*/
            cmdEditSubfieldsClose.Activated += CmdEditSubfieldsClose_Activated;
            // Pressing Enter in the subfield box relabels it as "Position:" or "Subfield:" from
            // the field tag typed next to it.
            txtEditSubfieldSubfield.Activated += TxtEditSubfieldSubfield_Activated;
            cmdEditSubfieldsReplaceText.Activated += CmdEditSubfieldsReplaceText_Activated;
            cmdEditSubfieldsRemoveText.Activated += CmdEditSubfieldsRemoveText_Activated;
            /*Swap fields*/
            cmdSwapFieldsClose.Activated += CmdSwapFieldsClose_Activated;
            cmdSwapFieldsProcess.Activated += CmdSwapFieldsProcess_Activated;

            // Label sizing runs last, after the panel selection and wiring above.
            helpers h = new helpers();
            h.SizeLabels(this.Window);
		}

        /// <summary>
        /// Shows the Open button only while batch delete is checked. That button fills
        /// txtAddDeleteFieldData with a file path, which DeleteFieldBatch then receives in place of
        /// match text.
        /// </summary>
        private void Ckbatchdelete_Activated(object sender, EventArgs e)
        {
            if (ckbatchdelete.State == NSCellStateValue.On)
            {
                cmdOpenbatch.Hidden = false;
            }
            else { cmdOpenbatch.Hidden = true; }
        }
        /// <summary>
        /// Builds two five-slot field descriptors and a four-slot option array from the swap panel.
        /// It then serializes them as a SWAP task line or passes them by ref to Swap_Fields on a
        /// temp copy of the editor's records.
        /// </summary>
        void CmdSwapFieldsProcess_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			meedit60.meedit60 ME60 = new meedit60.meedit60();
			var sTempFile = h.GenerateTempFile();
			var sResults = "";
			// Slots in both descriptors: 0 tag, 1 indicators, 2 subfields, 3 find text. Slot 4
			// holds the match-all code for field_one and the regex flag for field_two.
			string[] field_one = new string[5];
			string[] field_two = new string[5];
			int[] options = new int[4];
			int lChangeHistory = 0;
            /*Allows us to support task editing*/

            if (txtSwapFieldsOrigField.StringValue.Length == 0 || txtSwapFieldsModField.StringValue.Length == 0){
				h.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
				return;
			}
				
			field_one[0] = txtSwapFieldsOrigField.StringValue;
			field_one[1] = txtSwapFieldsOrigIndicators.StringValue;
			field_one[2] = txtSwapFieldsOrigSubfields.StringValue;
			field_one[3] = txtSwapFieldOrigFind.StringValue;
			// A checked match-all box is encoded as "0" and an unchecked one as "1". The matchAll
			// value in the task line below uses the same mapping.
			if (ckSwapMatchAll.State == NSCellStateValue.On) {
				field_one [4] = "0"; //Meanings: Match All
			} else {
				field_one [4] = "1";
			}

			// An empty source-indicator box becomes "**" for the run only. The task line takes the
			// raw box text, so a stored task keeps the empty value and gets "**" again each time
			// it runs.
			if (field_one[1].Length == 0){
				field_one[1] = "**";
			}
			
			field_two[0] = txtSwapFieldsModField.StringValue;
			field_two[1] = txtSwapFieldsModIndicators.StringValue;
			field_two[2] = txtSwapFieldsModSubfields.StringValue;
			field_two[3] = txtSwapFieldsModFind.StringValue;
			
			// The same checkbox also sets bRegEx below. That value goes only into the task line,
			// while the run reads this string.
			if (ckSwapFieldsModTreatAsRegEx.State == NSCellStateValue.On){
				field_two[4] = "true";
			}else{field_two[4] = "false";}

			options[0] = 0;
			options[1] = 0;
			options[2] = 0;
			options[3] = 0;

			//This is the copy source into destination options
			if (ckSwapFieldsCopySource.State == NSCellStateValue.On){
				options[0] = 1;
			}else {options[0] = 0;}

			//This option is to allow the user to copy into an existing field without overwriting what is already there
			if (ckSwapFieldsAdd2ExistingField.State == NSCellStateValue.On){
				options[1] = 1;
			}else if (ckSwapFieldsAdd2ECNew.State == NSCellStateValue.On){
				options[1] = 2;
			}else{options[1] = 0;}

			//This option will sort the data in the modified field - in effect alphabetizing it.
			if (ckSwapFieldsSortModField.State == NSCellStateValue.On){
				options[2] = 1;
			}else{options[2] = 0;}

			//This options will preform only one update on the fields - more efficient if there is not more than one field to populate
			if (ckSwapFieldsPOnePerSwap.State == NSCellStateValue.On){
				options[3] = 1;
			}else{options[3] = 0;}

			// bRegEx and matchAll are only written into the task line; the direct run uses
			// field_two[4] and field_one[4] for the same settings.
			int bRegEx = 0;
			if (ckSwapFieldsModTreatAsRegEx.State == NSCellStateValue.On){bRegEx = 1;}else{bRegEx = 0;}

            int matchAll = 0;
            if (ckSwapMatchAll.State == NSCellStateValue.On) { matchAll = 0; } else { matchAll = 1; }


            // 15 tab-separated values: SWAP, the four source values, the modified field's tag,
            // indicators and subfields, options 0 to 2, the modified find text, option 3, the
            // regex flag and the match-all code. The order differs from PopulateSwapField's
            // parameters, where the modified find text comes before all options.
            if (this.IsTask){
                string task = "SWAP\t" + txtSwapFieldsOrigField.StringValue + "\t" + txtSwapFieldsOrigIndicators.StringValue + 
                    "\t" + txtSwapFieldsOrigSubfields.StringValue + "\t" + txtSwapFieldOrigFind.StringValue + "\t" + 
                    txtSwapFieldsModField.StringValue + "\t" + txtSwapFieldsModIndicators.StringValue + "\t" + txtSwapFieldsModSubfields.StringValue + 
                    "\t" + options[0].ToString() + "\t" + options[1].ToString() + "\t" + options[2].ToString() + "\t" + txtSwapFieldsModFind.StringValue + "\t" + options[3].ToString() + "\t" + bRegEx.ToString() + "\t" + matchAll.ToString();
                this.TaskEditor_Window.SetTask(task, this.TaskIndex);
                this.Close();
                return;
            }

			// Encoding and log handle are set before the swap runs. The temp path given to
			// SaveFile is then passed by ref, so Swap_Fields may replace it and the later undo
			// call gets the updated value.
			ME60.FileEncoding = this.MarcEditor_Window.EditorEncoding;
            ME60.LogFileHandle = this.MarcEditor_Window.logfilehandler;
            this.MarcEditor_Window.SaveFile(sTempFile, true, false);
			// lChangeHistory is filled with the number of modifications; sResults is kept for the
			// undo call.
			sResults = ME60.Swap_Fields(ref sTempFile,ref field_one, ref field_two, ref options, ref lChangeHistory);

			// Undo is registered only when something changed and a result string came back;
			// otherwise the editor is left as it was.
			if (lChangeHistory > 0 && sResults.Length > 0){
				h.SetSpecialUndo(this.MarcEditor_Window, lChangeHistory, sTempFile, sResults);
			}

			// In suppressed mode each result ends with a blank line, so results from several task
			// steps stay apart in TaskStatusMessage.
			if (!this.SuppressMessages){
				var sMsg = lChangeHistory.ToString() + " modifications were made.";
				h.MessageBox(this, sMsg, "Global Batch Process Complete");
			}else{
				this.MarcEditor_Window.TaskStatusMessage += "Swap Field Results: " + lChangeHistory.ToString() + " modifications were made.\n\n";
			}
		}

		/// <summary>
		/// Switching "add if not duplicate" on clears the other add modes, match case, regex and
		/// duplicate removal. Switching it off changes nothing else.
		/// </summary>
		private void Ck_A_addifnotduplicate_Activated (object sender, EventArgs e)
		{
			if (this.ck_A_addifnotduplicate.State == NSCellStateValue.On){
				this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
				this.ckAddDeleteMatchCase.State = NSCellStateValue.Off;
				this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
				this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
				this.ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
				this.ckAddFieldIfPresent.State = NSCellStateValue.Off;
				this.ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
			}
		}

		/// <summary>
		/// Picks a .txt file for batch delete, starting in the last folder saved under
		/// settings/open, or on the desktop when none is stored.
		/// </summary>
		private void CmdOpenbatch_Activated (object sender, EventArgs e)
		{
            helpers h = new helpers();
            string sCurDir = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "open", System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), ref sCurDir);

            string sTaskFile = h.OpenDialog(this, "Select file to process", sCurDir,new string[] { "txt"}, true);

            // A cancelled dialog returns an empty value, so the box and the stored folder stay
            // unchanged.
            if (!String.IsNullOrEmpty(sTaskFile))
            {
                this.txtAddDeleteFieldData.StringValue = sTaskFile;
                // The folder is stored with a trailing separator: choosing "/tmp/list.txt" saves
                // "/tmp/".
                cxmlini.SaveSettings(h.XMLPath(), "settings", "open", System.IO.Path.GetDirectoryName(sTaskFile) + System.IO.Path.DirectorySeparatorChar);
            }
		}

		private void CmdAddDelete_Close_Activated (object sender, EventArgs e)
		{
			this.Close();
		}
        void CmdSwapFieldsClose_Activated (object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Removes subfields or subfield text. TY[0] decides which meedit60 method runs, and
		/// option_y is the code written to a SUBFIELD_REMOVE task line.
		/// </summary>
		private void CmdEditSubfieldsRemoveText_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			meedit60.meedit60 ME60 = new meedit60.meedit60();
			string sMessage = "";
			string sTempFile = "";
			// field[3] keeps the two spaces set below, since nothing later assigns it; field[1] is
			// overwritten by the subfield box at once.
			string[] field = new string[4];
			
			// TY slots as filled below: 0 action code (107 or 0), 1 comparison type, 2
			// duplicate-subfield flag (1 or 0).
			int[] TY = new int[3];
			int i =0;
			
			if (txtEditSubfieldField.StringValue.Length == 0){
				h.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
				return;
			}
			
			if (txtEditSubfieldSubfield.StringValue.Length == 0){
				h.MessageBox(this, "Subfield cannot be left undefined.", "User Input Error");
				return;
			}

            field[1] = "".PadRight(2);
            field[3] = "".PadRight(2);

			// Tags are sent with a leading "=", as in the other handlers, so "650" goes out as
			// "=650".
			field[0] = "=" + txtEditSubfieldField.StringValue;
			field[1] = txtEditSubfieldSubfield.StringValue;
			field[2] = txtEditSubfieldFieldData.StringValue;

			if (ckEditSubfieldsDeleteSubfield.State == NSCellStateValue.On){
				TY[0] = 107;//Delete subfield
			}else{TY[0] = 0;}


			// option_y copies the delete code before the duplicate check. Delete only gives 107,
			// duplicates checked gives 9 whatever the delete box says, and neither gives 0.
			var option_y = TY[0];

			if (ckDeleteDuplicateSubfields.State == NSCellStateValue.On){
				TY[2] = 1;
				// Duplicate removal forces TY[0] to 107, so it always goes through Remove_Subfield
				// rather than Remove_Subfield_Text.
				TY[0] = 107;
				option_y = 9;
			}else{
				TY[2] = 0;
			}

			// Match case is checked before regex here, so with both boxes on, a binary comparison
			// is used.
			if (ckEditSubfieldsMatchCase.State == NSCellStateValue.On){
				TY[1] = (int)meedit60.meedit60.TextCompare.vbBinaryCompare;
			}else if (ckEditSubfieldsUseRegularExpressions.State == NSCellStateValue.On){
				TY[1] = (int)meedit60.meedit60.TextCompare.vbRegExCompare;
			}else{
				TY[1] = (int)meedit60.meedit60.TextCompare.vbTextCompare;
			}

            // Format: SUBFIELD_REMOVE, tag, subfield and data, then option_y and the compare type
            // joined by "|". With delete-subfield checked, the last value starts "107|".
            // PopulateSubfieldRemove understands 107 and 9 as codes.
            if (this.IsTask){
                string task = "SUBFIELD_REMOVE\t" + this.txtEditSubfieldField.StringValue + "\t" + txtEditSubfieldSubfield.StringValue + "\t" +
                    txtEditSubfieldFieldData.StringValue + "\t" + option_y.ToString() + "|" + TY[1].ToString();
                this.TaskEditor_Window.SetTask(task, this.TaskIndex);
                this.Close();
                return;
            }

			sTempFile = h.GenerateTempFile();
			this.MarcEditor_Window.SaveFile(sTempFile, true, false);
            ME60.LogFileHandle = this.pCaller.logfilehandler;
			ME60.FileEncoding = this.MarcEditor_Window.EditorEncoding;

			// 107 removes whole subfields (and duplicates when TY[2] is 1). Any other code removes
			// only matching text inside subfields.
			if (TY[0] == 107){
				sMessage = ME60.Remove_Subfield(ref sTempFile, ref field, ref TY, ref i);
			}else{
				sMessage = ME60.Remove_Subfield_Text(ref sTempFile, ref field, ref TY, ref i);
			}
			
			// i is the modification count filled by the call; undo needs both a count and a result
			// string.
			if (i > 0 && sMessage.Length > 0){
				h.SetSpecialUndo(this.MarcEditor_Window, i, sTempFile, sMessage);
			}
			
			if (!SuppressMessages){
				var sMsg =  i.ToString() + " modifications were made.";
				h.MessageBox(this, sMsg, "Global Batch Process Complete");
			}else{
				this.MarcEditor_Window.TaskStatusMessage += "Subfield Deletion Results: " + i.ToString() + " modifications were made.\n\n";
			}

		}

		/// <summary>
		/// Replaces subfield text, or control-field text for the leader and tags below 10. The tag
		/// decides which meedit60 method runs, and the special-mode checkboxes decide TY[0].
		/// </summary>
		private void CmdEditSubfieldsReplaceText_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			meedit60.meedit60 ME60 = new meedit60.meedit60();
			int i = 0;
			// TY slots: 0 special-mode code (0, 101, 102 or 103), 1 comparison type.
			int[] TY = new int[2];
			
			if (ckEditSubfieldsUseRegularExpressions.State == NSCellStateValue.On){
				// Regex is checked before match case here, the reverse of the remove handler. The
				// return value of this call is not stored; each branch below converts its copy of
				// the replacement text again.
				ME60.fixRegEx(this.txtEditSubfieldReplaceWith.StringValue);
				TY[1] = (int)meedit60.meedit60.TextCompare.vbRegExCompare;
			}else if (ckEditSubfieldsMatchCase.State == NSCellStateValue.On){
				TY[1] = (int)meedit60.meedit60.TextCompare.vbBinaryCompare; 
			}else{
				TY[1] = (int)meedit60.meedit60.TextCompare.vbTextCompare;}

            // This branch returns before the empty-field checks below, so a task line can be
            // stored with an empty tag or subfield.
            if (this.IsTask){
                // Priority: new-subfield-only 102, then add-if-not-present 101, then move 103,
                // otherwise 0. PopulateSubfieldReplace maps the same three codes back to the
                // checkboxes.
                int li_option1 = 0;
                if (this.ckEditSubfieldsNewSubfieldOnly.State == NSCellStateValue.On){
                    li_option1 = 102;
                }else if (ckEditSubfieldsAddSubfieldIfNotPresent.State == NSCellStateValue.On){
                    li_option1 = 101;
                }else if (ckEditSubfieldMoveSubfieldData.State == NSCellStateValue.On){
                    li_option1 = 103;
                }

                // Format: SUBFIELD_EDIT, tag, subfield, find text, replacement, then the mode code
                // and the compare type joined by "|".
                string task = "SUBFIELD_EDIT\t" + txtEditSubfieldField.StringValue + "\t" + txtEditSubfieldSubfield.StringValue + "\t" + 
                    txtEditSubfieldFieldData.StringValue + "\t" + txtEditSubfieldReplaceWith.StringValue + "\t" + li_option1.ToString() + "|" + TY[1].ToString();
                this.TaskEditor_Window.SetTask(task, this.TaskIndex);
                this.Close();
                return;
            }

			ME60.FileEncoding = this.MarcEditor_Window.EditorEncoding;
            ME60.LogFileHandle = this.MarcEditor_Window.logfilehandler;
			if (this.txtEditSubfieldField.StringValue.Trim().Length == 0){
				h.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
				return;
			}
			
			if (this.txtEditSubfieldSubfield.StringValue.Trim().Length == 0){
				h.MessageBox(this, "Subfield cannot be left blank.", "User Input Error");
				return;		
			}

			// Control-field path for "ldr" in any case or a numeric tag below 10. "ldr" is tested
			// first, so Convert.ToInt32 never sees it. "008" gives 8 and takes this path, while
			// "245" falls through to the subfield path.
			if (h.IsNumeric(this.txtEditSubfieldField.StringValue, "") || this.txtEditSubfieldField.StringValue.ToLower() == "ldr"){
				if (this.txtEditSubfieldField.StringValue.ToLower() == "ldr" || Convert.ToInt32(this.txtEditSubfieldField.StringValue) < 10){
					var sMessageldr = "";
					string sTempFileldr = h.GenerateTempFile();
					var fieldldr = new string[4];
					
					this.MarcEditor_Window.SaveFile(sTempFileldr, true, false);
					
					// For control fields the subfield box holds a position (the label reads
					// "Position:"), and it is sent unchanged in slot 1.
					fieldldr[0] = "=" + this.txtEditSubfieldField.StringValue;
					fieldldr[1] = this.txtEditSubfieldSubfield.StringValue;
					fieldldr[2] = this.txtEditSubfieldFieldData.StringValue;
					fieldldr[3] = this.txtEditSubfieldReplaceWith.StringValue;
					if (this.ckEditSubfieldsUseRegularExpressions.State == NSCellStateValue.On){
						fieldldr[3] = ME60.fixRegEx(fieldldr[3]);
					}
					// Move uses Advanced_Edit with code 103. Otherwise Edit_ControlField runs, and
					// it takes no TY, so the new-only and add-if-absent boxes have no effect on
					// control fields.
					if (this.ckEditSubfieldMoveSubfieldData.State == NSCellStateValue.On){
						TY[0] = 103;
						sMessageldr = ME60.Advanced_Edit(ref sTempFileldr, ref fieldldr, ref TY, ref i);
					}else{
						sMessageldr = ME60.Edit_ControlField(ref sTempFileldr, ref fieldldr, ref i);
					}
					
					
					if (i > 0 && sMessageldr.Length > 0){
						h.SetSpecialUndo(this.MarcEditor_Window, i, sTempFileldr, sMessageldr);
					}
					
					if (!this.SuppressMessages){
						var sMsgldr =  i.ToString() + " modifications were made.";
						h.MessageBox(this, sMsgldr, "Global Batch Process Complete");
					}else{
						this.MarcEditor_Window.TaskStatusMessage += "Subfield Edit Results: " + i.ToString() + " modifications were made.\n\n";
					}
					
					// Ends the handler so the subfield path below does not run again on the same
					// records.
					return;
				}
				
				// When the find text starts with "^c" in any case, the 102 and 101 modes are
				// dropped to 0; with no find text they apply as checked. Find text "^Cabc" with
				// new-subfield-only checked gives 0.
				if (this.txtEditSubfieldFieldData.StringValue.Length > 0){
					if (this.ckEditSubfieldsNewSubfieldOnly.State == NSCellStateValue.On && !this.txtEditSubfieldFieldData.StringValue.ToLower().StartsWith("^c")){
						TY[0] = 102;
					}else if (this.ckEditSubfieldsAddSubfieldIfNotPresent.State == NSCellStateValue.On && !this.txtEditSubfieldFieldData.StringValue.ToLower().StartsWith("^c")){
						TY[0] = 101;
					}else{
						TY[0] = 0;
					}
				}else if (this.ckEditSubfieldsNewSubfieldOnly.State == NSCellStateValue.On){
					TY[0] = 102;
				}else if (this.ckEditSubfieldsAddSubfieldIfNotPresent.State == NSCellStateValue.On){
					TY[0] = 101;
				}else{
					TY[0] = 0;
				}
				
				
				// Strips every "$" from the subfield box and writes the result back to the
				// control, so "$a" is sent, and shown afterwards, as "a".
				if (this.txtEditSubfieldSubfield.StringValue.IndexOf("$") != -1){this.txtEditSubfieldSubfield.StringValue = this.txtEditSubfieldSubfield.StringValue.Replace("$","");}
				
				string[] fieldnl = new string[4];
				fieldnl[0] = "=" + this.txtEditSubfieldField.StringValue;
				fieldnl[1] = this.txtEditSubfieldSubfield.StringValue;
				fieldnl[2] = this.txtEditSubfieldFieldData.StringValue;
				fieldnl[3] = this.txtEditSubfieldReplaceWith.StringValue;
				if (this.ckEditSubfieldsUseRegularExpressions.State == NSCellStateValue.On){
					fieldnl[3] = ME60.fixRegEx(fieldnl[3]);
				}
				
				var sMessagenl = "";
				var sTempFilenl = "";
				
				sTempFilenl = h.GenerateTempFile();
				this.MarcEditor_Window.SaveFile(sTempFilenl, true, false);
				// Move overrides whatever mode was chosen above and sends 103 to Advanced_Edit.
				if (this.ckEditSubfieldMoveSubfieldData.State == NSCellStateValue.On){
					TY[0] = 103;
					sMessagenl = ME60.Advanced_Edit(ref sTempFilenl, ref fieldnl, ref TY, ref i);
				}else{
					sMessagenl = ME60.Edit_Subfield(ref sTempFilenl, ref fieldnl, ref TY, ref i);
				}
				
				
				// Same rule as elsewhere: undo only when there is a result string and at least one
				// change.
				if (sMessagenl.Length > 0 && i > 0){
					h.SetSpecialUndo(this.MarcEditor_Window, i, sTempFilenl, sMessagenl);
				}
				
				if (!this.SuppressMessages){
					var smsgbcnl = i.ToString() + " modifications were made.";
					h.MessageBox(this, smsgbcnl, "Global Batch Process Complete");
				}else{
					this.MarcEditor_Window.TaskStatusMessage += "Subfield Edit Results: " + i.ToString() + " modifications were made.\n\n";
				}
				
				// Returns so that numeric tags of 10 and above never reach the non-numeric path.
				return;
			}
			
			// This path serves non-numeric tags other than "ldr". The selection logic repeats the
			// numeric branch.
			if (this.txtEditSubfieldFieldData.StringValue.Length > 0){
				if (this.ckEditSubfieldsNewSubfieldOnly.State == NSCellStateValue.On && !this.txtEditSubfieldFieldData.StringValue.ToLower().StartsWith("^c")){
					TY[0] = 102;
				}else if (this.ckEditSubfieldsAddSubfieldIfNotPresent.State == NSCellStateValue.On && !this.txtEditSubfieldFieldData.StringValue.ToLower().StartsWith("^c")){
					TY[0] = 101;
				}else{
					TY[0] = 0;
				}
			}else if (this.ckEditSubfieldsNewSubfieldOnly.State == NSCellStateValue.On){
				TY[0] = 102;
			}else if (this.ckEditSubfieldsAddSubfieldIfNotPresent.State == NSCellStateValue.On){
				TY[0] = 101;
			}else{
				TY[0] = 0;
			}
			
			
			// Same "$" stripping as in the numeric path, also visible in the box afterwards.
			if (this.txtEditSubfieldSubfield.StringValue.IndexOf("$") != -1){this.txtEditSubfieldSubfield.StringValue = this.txtEditSubfieldSubfield.StringValue.Replace("$","");}
			
			string[] field = new string[4];
			field[0] = "=" + this.txtEditSubfieldField.StringValue;
			field[1] = this.txtEditSubfieldSubfield.StringValue;
			field[2] = this.txtEditSubfieldFieldData.StringValue;
			field[3] = this.txtEditSubfieldReplaceWith.StringValue;
			if (this.ckEditSubfieldsUseRegularExpressions.State == NSCellStateValue.On){
				field[3] = ME60.fixRegEx(field[3]);
			}
			
			var sMessage = "";
			var sTempFile = "";
			
			sTempFile = h.GenerateTempFile();
			this.MarcEditor_Window.SaveFile(sTempFile, true, false);
			// Move again overrides the mode chosen above and goes to Advanced_Edit.
			if (this.ckEditSubfieldMoveSubfieldData.State == NSCellStateValue.On){
				TY[0] = 103;
				sMessage = ME60.Advanced_Edit(ref sTempFile, ref field, ref TY, ref i);
			}else{
				sMessage = ME60.Edit_Subfield(ref sTempFile, ref field, ref TY, ref i);
			}
			
			
			if (sMessage.Length > 0 && i > 0){
				h.SetSpecialUndo(this.MarcEditor_Window, i, sTempFile, sMessage);
			}
			
			if (!this.SuppressMessages){
				var smsgbc = i.ToString() + " modifications were made.";
				h.MessageBox(this, smsgbc, "Global Batch Process Complete");
			}else{
				this.MarcEditor_Window.TaskStatusMessage += "Subfield Edit Results: " + i.ToString() + " modifications were made.\n\n";
			}
		}

		/// <summary>
		/// Relabels the subfield box from the tag next to it: "008" or "LDR" give "Position:",
		/// "245" or "abc" give "Subfield:". Non-numeric tags never reach Convert.ToInt32.
		/// </summary>
		private void TxtEditSubfieldSubfield_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			
			if (h.IsNumeric(this.txtEditSubfieldField.StringValue,"")){
				if (Convert.ToInt32(this.txtEditSubfieldField.StringValue) < 10){
					this.lbEditSubfieldSubfield.StringValue = "Position:";
				}else{this.lbEditSubfieldSubfield.StringValue = "Subfield:";}
			}else{
				if (this.txtEditSubfieldField.StringValue.ToLower() == "ldr"){
					this.lbEditSubfieldSubfield.StringValue = "Position:";
				}else{this.lbEditSubfieldSubfield.StringValue = "Subfield:";}
			}
		}

		private void CmdEditSubfieldsClose_Activated (object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Changes indicators in matching fields; slot 1 of field1 holds the indicators to match
		/// and slot 3 their replacement.
		/// </summary>
		private void CmdEditIndicatorsProcess_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			meedit60.meedit60 ME60 = new meedit60.meedit60();
			string sTempFile = "";
			string sMsg = "";
			int i = 0;
			string []field1 = new string[4];
			

			if (this.txtEditIndicatorsField.StringValue.Trim().Length == 0){
				h.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
				return;
			}
			// Both paddings are overwritten a few lines below, so every slot ends up holding box
			// text.
			field1[1] = "".PadRight(2);
			field1[3] = "".PadRight(2);
			
			field1[0] = "=" + this.txtEditIndicatorsField.StringValue;
			field1[1] = this.txtEditIndicatorsIndicator.StringValue;
			field1[2] = this.txtEditIndicatorsFieldData.StringValue;
			field1[3] = this.txtEditIndicatorsReplaceIndicators.StringValue;

            if (this.IsTask)
            {
                // Five values: INDICATOR, tag, indicator to match, field data, replacement
                // indicators. This is the same order as PopulateIndicator's parameters.
                string task = "INDICATOR\t" + this.txtEditIndicatorsField.StringValue + "\t" + this.txtEditIndicatorsIndicator.StringValue +
                    "\t" + this.txtEditIndicatorsFieldData.StringValue + "\t" + this.txtEditIndicatorsReplaceIndicators.StringValue;
                this.TaskEditor_Window.SetTask(task, this.TaskIndex);
                this.Close();
                return;
            }

			sTempFile = h.GenerateTempFile();
			this.MarcEditor_Window.SaveFile(sTempFile, true, false);
            ME60.LogFileHandle = this.pCaller.logfilehandler;
			ME60.FileEncoding = this.MarcEditor_Window.EditorEncoding;
			sMsg = ME60.Change_Indicators(ref sTempFile, ref field1, ref i);
			
			if (i > 0 && sMsg.Length > 0){
				h.SetSpecialUndo(this.MarcEditor_Window, i, sTempFile, sMsg);
			}
			
			// Unlike the other handlers, a run with no changes reports "No modifications were
			// made" instead of a zero count.
			if (i > 0){
				if (!this.SuppressMessages){
					var sTotalMsg = i.ToString() + " modifications were made.";
					h.MessageBox(this, sTotalMsg, "Global Edit Process Complete");
				}else{
					this.MarcEditor_Window.TaskStatusMessage += "Edit Indicator Results: " + i.ToString()  + " modifications were made.\n\n";
				}
			}else{
				if (!this.SuppressMessages){
					h.MessageBox(this,"No modifications were made.", "Global Edit Process Complete");
				}else{
					this.MarcEditor_Window.TaskStatusMessage += "Edit Indicator Results: No modifications were made.\n\n";
				}
			}
		}

		private void CmdEditIndicatorsClose_Activated (object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Match case and regex exclude each other here: checking this box clears regex, and the
		/// regex handler does the reverse.
		/// </summary>
		private void CkEditFieldMatchCase_Activated (object sender, EventArgs e)
		{
			if (this.ckEditFieldMatchCase.State == NSCellStateValue.On){
				this.ckEditFieldUseRegularExpression.State = NSCellStateValue.Off;
			}
		}

		/// <summary>
		/// Find and replace across a whole field. For control fields and the leader, an optional
		/// byte range is appended to the tag before Edit_Field runs.
		/// </summary>
		private void CmdEditFieldProcess_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			string sTempFile = "";
			string sMsg = "";
			string sField = "";
			int i = 0;
			int CompareType = 0;
			
			meedit60.meedit60 ME60 = new meedit60.meedit60();
			
			if (this.txtEditFieldField.StringValue.Length == 0){
				h.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
				return;
			}
			
			// An empty position is allowed. A non-empty one must contain ":" (start:count, e.g.
			// "1:4"); no other part of the format is checked.
			if (this.txtEditFieldPosition.StringValue.Trim().Length > 0){
				if (this.txtEditFieldPosition.StringValue.IndexOf(":") == -1){
					h.MessageBox(this, "Position Format is incorrect.  Must be: startPosition:#ofBytes.  \nExample: 1:4", "User Input Error");
					return;
				}
			}
			
			// CompareType 0 is match case, 1 is neither and 2 is regex; regex overrides match
			// case. PopulateEditField reads the same three codes back.
			if (this.ckEditFieldMatchCase.State == NSCellStateValue.On){
				CompareType = 0;
			}else{
				CompareType = 1;
			}
			
			if (this.ckEditFieldUseRegularExpression.State == NSCellStateValue.On){
				CompareType = 2;
			}
			
			sField = this.txtEditFieldField.StringValue;

            if (this.IsTask){
                // Six values: EDITFIELD, tag, find, compare type, replacement, position.
                string task = "EDITFIELD\t" + this.txtEditFieldField.StringValue + "\t" + this.txtEditFieldFind.StringValue + "\t" + 
                    CompareType.ToString() + "\t" + this.txtEditFieldReplace.StringValue + "\t" + this.txtEditFieldPosition.StringValue;
                this.TaskEditor_Window.SetTask(task, this.TaskIndex);
                this.Close();
                return;
            }




			string sFind =  this.txtEditFieldFind.StringValue;
			string sReplace =  this.txtEditFieldReplace.StringValue;
			
			sTempFile = h.GenerateTempFile();
			this.pCaller.SaveFile(sTempFile, true, false);
			ME60.FileEncoding = this.pCaller.pEncoding;
            ME60.LogFileHandle = this.pCaller.logfilehandler;
			
			// Tag "008" with position "1:4" becomes "008|1:4". An empty position still appends the
			// bar ("008|"), and "245" is left as it is.
			if ((h.IsNumeric(sField, "") && Convert.ToInt32(sField) < 10) || sField.ToLower() == "ldr"){
				sField +=  "|" + this.txtEditFieldPosition.StringValue;
			}
			
			sMsg = ME60.Edit_Field(ref sTempFile, ref sField, ref sFind, ref sReplace, CompareType, ref i);
			
			// With changes, both paths go to the undo record. With none, the result path in sMsg
			// and the temp copy are deleted, so no files are left from an empty run.
			if (i > 0 && sMsg.Length > 0){
				h.SetSpecialUndo(this.MarcEditor_Window, i, sTempFile, sMsg);
			}else if (sMsg.Length > 0){
				File.Delete(sMsg);
				File.Delete(sTempFile);
			}else{
				File.Delete(sTempFile);
			}
			
			if (!this.SuppressMessages){
				var Message = i.ToString() + " modifications where made.";
				h.MessageBox(this, Message, "Global Batch Process Complete");
			}else{
                this.MarcEditor_Window.TaskStatusMessage += "Edit Field Results:\n" +
                    "Field: " + this.txtEditFieldField.StringValue + "\n" +
                    "Find: " + this.txtEditFieldFind.StringValue + "\n" + 
                    "Replace: " + this.txtEditFieldReplace.StringValue + "\n" +
                    "Results: " + i.ToString() + " modifications where made.\n\n";
			}
		}

		private void CmdEditFieldClose_Activated (object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Checking regex clears match case, keeping CompareType unambiguous.
		/// </summary>
		private void CkEditFieldUseRegularExpression_Activated (object sender, EventArgs e)
		{
			if (this.ckEditFieldUseRegularExpression.State == NSCellStateValue.On){
				this.ckEditFieldMatchCase.State = NSCellStateValue.Off;
			}
		}

		/// <summary>
		/// The pattern box is shown only with regex on. Turning regex off also empties it, so a
		/// later COPY task line, which reads the box directly, stores an empty pattern.
		/// </summary>
		private void CkCopyUseRegularExpressions_Activated (object sender, EventArgs e)
		{
			if (this.ckCopyUseRegularExpressions.State == NSCellStateValue.On){
				this.lbCopyFieldFieldData.Hidden = false;
				this.txtCopyFieldData.Hidden = false;
			}else{
				this.lbCopyFieldFieldData.Hidden = true;
				this.txtCopyFieldData.Hidden = true;
                this.txtCopyFieldData.StringValue = "";
			}
		}

		/// <summary>
		/// Copies the source field into the destination field, optionally deleting the source and
		/// limiting the copy with find text or a regex pattern.
		/// </summary>
		private void CmdCopyProcess_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			string sTempFile = "";
			string sMsg = "";
			string sFindWhat = "";
			// Slots: 0 "="+source, 1 "="+destination, 2 delete-source flag, 3 regex flag, 4
			// pattern (empty without regex).
			string []Copy_Fields = new string[5];
			int i = 0;
			meedit60.meedit60 ME60 = new meedit60.meedit60();
			
			if (this.txtCopySource.StringValue == "" || this.txtCopyDestination.StringValue == ""){
				h.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
				return;
			}
			
			Copy_Fields[0] = "=" + this.txtCopySource.StringValue;
			Copy_Fields[1] = "=" + this.txtCopyDestination.StringValue;
			if (this.ckCopyDeleteSource.State == NSCellStateValue.On){
				Copy_Fields[2] = "true";
			}else{Copy_Fields[2] = "false";}
			
			if (this.ckCopyUseRegularExpressions.State == NSCellStateValue.On){
				Copy_Fields[3] = "true";
				Copy_Fields[4] = this.txtCopyFieldData.StringValue;
			}else{
				Copy_Fields[3] = "false";
				Copy_Fields[4] = "";
			}
			
			sFindWhat = this.txtCopyFindInField.StringValue;

            if (this.IsTask)
            {
                // Seven values: COPY, source, destination, delete flag, find text, pattern box,
                // regex flag. This is the same order as PopulateCopy's parameters.
                string task = "COPY\t" + this.txtCopySource.StringValue + "\t" + this.txtCopyDestination.StringValue + "\t" + Copy_Fields[2] +
                    "\t" + this.txtCopyFindInField.StringValue + "\t" + this.txtCopyFieldData.StringValue + "\t" + Copy_Fields[3];
                this.TaskEditor_Window.SetTask(task, this.TaskIndex);
                this.Close();
                return;
            }


			
			sTempFile =  h.GenerateTempFile();

			this.MarcEditor_Window.SaveFile(sTempFile, true, false);
            ME60.LogFileHandle = this.pCaller.logfilehandler;
			ME60.FileEncoding = this.MarcEditor_Window.EditorEncoding;
			// sFindWhat is passed by ref separately from the array, and i receives the number of
			// fields copied.
			sMsg = ME60.Copy_Fields(ref sTempFile, ref Copy_Fields, ref sFindWhat, ref i);
			
			if (i > 0 && sMsg.Length > 0){
				h.SetSpecialUndo(this.MarcEditor_Window, i, sTempFile, sMsg);
			}
			
			if (!this.SuppressMessages){
				var Message = i.ToString() + " fields were copied.";
				h.MessageBox(this, Message, "Batch Process Completed");
			}else{
                this.MarcEditor_Window.TaskStatusMessage += "Copy Field Results:\n" +
                    "Results: " + i.ToString() + " fields were modified.\n\n";
			}
		}

		private void CmdCopyClose_Activated (object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Turning "remove if data does not match" on clears all the add modes and duplicate
		/// removal. Off leaves the others as they are.
		/// </summary>
		private void CkAddDeleteRemoveIfDataDoesNotMatch_Activated (object sender, EventArgs e)
		{
			if (this.ckAddDeleteRemoveIfDataDoesNotMatch.State == NSCellStateValue.On){
				this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
				this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
				this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
				this.ckAddFieldIfPresent.State = NSCellStateValue.Off;
				this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
				this.ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
			}
		}

		/// <summary>
		/// Turning duplicate removal on clears the add modes and the non-match removal, since they
		/// describe different operations.
		/// </summary>
		private void CkAddDeleteRemoveDuplicateData_Activated (object sender, EventArgs e)
		{
			if (this.ckAddDeleteRemoveDuplicateData.State == NSCellStateValue.On){
				this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
				this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
				this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
				this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
				this.ckAddFieldIfPresent.State = NSCellStateValue.Off;
				this.ckAddDeleteRemoveIfDataDoesNotMatch.State = NSCellStateValue.Off;
				
			}
		}

		/// <summary>
		/// Turning regex on clears match case and the add modes that conflict with a pattern match;
		/// "add if present" stays allowed, since its text can be a regex.
		/// </summary>
		private void CkAddDeleteUseRegularExpressions_Activated (object sender, EventArgs e)
		{
			if (this.ckAddDeleteUseRegularExpressions.State == NSCellStateValue.On){
				this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
				this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
				this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
				this.ckAddDeleteMatchCase.State = NSCellStateValue.Off;
				this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
				
			}
		}

		/// <summary>
		/// Shows the if-present text box only while this mode is on. Turning it off empties the
		/// box, so AddField falls back to the overload without extra text.
		/// </summary>
		private void CkAddFieldIfPresent_Activated (object sender, EventArgs e)
		{
			if (this.ckAddFieldIfPresent.State == NSCellStateValue.On){
				this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
				this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
				this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
				this.ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
				this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
				this.ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
				this.lbAddDeleteFindWhat.Hidden = false;
				this.txtAddDeleteIfPresent.Hidden = false;
			}else{
				this.lbAddDeleteFindWhat.Hidden = true;
				this.txtAddDeleteIfPresent.Hidden = true;
                this.txtAddDeleteIfPresent.StringValue = "";
			}
		}

		/// <summary>
		/// Turning "add if not present" on clears every other add mode, match case and regex.
		/// </summary>
		private void CkAddDeleteAddIfNotPresent_Activated (object sender, EventArgs e)
		{
			if (this.ckAddDeleteAddIfNotPresent.State == NSCellStateValue.On){
				this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
				this.ckAddDeleteMatchCase.State = NSCellStateValue.Off;
				this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
				this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
				this.ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
				this.ckAddFieldIfPresent.State = NSCellStateValue.Off;
				this.ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
			}
		}

		/// <summary>
		/// Insert-last and insert-before exclude each other, along with the other add modes that
		/// pick a position or condition.
		/// </summary>
		private void CkAddDeleteInsertLast_Activated (object sender, EventArgs e)
		{
			if (this.ckAddDeleteInsertLast.State == NSCellStateValue.On){
				this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
				this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
				this.ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
				this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
				this.ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
			}
		}

		/// <summary>
		/// Mirror of the insert-last handler; together they keep at most one position option
		/// checked.
		/// </summary>
		private void CkAddDeleteInsertBefore_Activated (object sender, EventArgs e)
		{
			if (this.ckAddDeleteInsertBefore.State == NSCellStateValue.On){
				this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
				this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
				this.ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
				this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
				this.ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
			}
		}

		/// <summary>
		/// Adds a field to every record. The first checked mode picks iOption, and the if-present
		/// text, when given, selects the AddField overload that takes extra text.
		/// </summary>
		private void CmdAddDelete_AddField_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			string sTempFile = "";
			string sMsg = "";
			string sMessage = "";
			string sIfPresent = this.txtAddDeleteIfPresent.StringValue;
			int i = 0;
			int iOption = 0;
			meedit60.meedit60 ME60 = new meedit60.meedit60();
			
			// cmdAddDeleteField is a text field holding the tag, despite its prefix (see its
			// outlet type).
			if (this.cmdAddDeleteField.StringValue.Trim().Length == 0){
				h.MessageBox(this, "Field cannot be left undefined", "User Input Error");
				return;
			}
			
			if (this.txtAddDeleteFieldData.StringValue.Trim().Length == 0){
				h.MessageBox(this, "Field data cannot be left undefined..", "User Input Error");
				return;
			}
			
			// First match wins: insert-before 100, add-if-not-present 101, not-duplicate 108,
			// insert-last 105, if-present 106, otherwise 0. These are the codes PopulateAddDelete
			// maps back.
			if (this.ckAddDeleteInsertBefore.State == NSCellStateValue.On){
				iOption = 100;
			}else if (this.ckAddDeleteAddIfNotPresent.State == NSCellStateValue.On){
				iOption = 101;
			}else if (this.ck_A_addifnotduplicate.State == NSCellStateValue.On){
				iOption = 108;
			}else if (this.ckAddDeleteInsertLast.State == NSCellStateValue.On){
				iOption = 105;
			}else if (this.ckAddFieldIfPresent.State == NSCellStateValue.On){
				iOption = 106;
				// Wraps the if-present text in slashes, so PopulateAddDelete can recognise a
				// regex from the "/.../" form. The box keeps the text as typed, so running the
				// method twice does not wrap it twice.
				if (this.ckAddDeleteUseRegularExpressions.State == NSCellStateValue.On){
					sIfPresent = "/" + sIfPresent + "/";
				}
			}
			
			// Builds the full field line: tag "500" and data "$aText" give "=500  $aText" (two
			// spaces after the tag).
			sMsg = "=" + this.cmdAddDeleteField.StringValue + "  " + this.txtAddDeleteFieldData.StringValue;

            if (this.IsTask){
                // Five values: ADD, tag, data, option code, if-present text. The if-present text
                // is slash-wrapped when regex is on; PopulateAddDelete receives it as bDup for
                // option 106.
                string task = "ADD\t" + this.cmdAddDeleteField.StringValue + "\t" + this.txtAddDeleteFieldData.StringValue + "\t" + iOption.ToString() + "\t" + sIfPresent;
                this.TaskEditor_Window.SetTask(task, this.TaskIndex);
                this.Close();
                return;
            }

			sTempFile = h.GenerateTempFile();
			this.MarcEditor_Window.SaveFile(sTempFile, true, false);
            ME60.LogFileHandle = this.pCaller.logfilehandler;
			ME60.FileEncoding = this.pCaller.pEncoding;
			// If the if-present box has any non-blank text, the overload that takes extra text is
			// called with the if-present text.
			if (this.txtAddDeleteIfPresent.StringValue.Trim().Length > 0){
				string sDupIfPresent = sIfPresent;
				sMessage = ME60.AddField(ref sTempFile, ref sMsg, iOption, sDupIfPresent, ref i);
			}else{
				sMessage = ME60.AddField(ref sTempFile, ref sMsg, iOption, ref i);
			}
			
			// Same cleanup as the edit-field handler: undo record on changes, otherwise the result
			// file and the temp copy are deleted.
			if (i > 0 && sMessage.Length > 0){
				h.SetSpecialUndo(this.MarcEditor_Window, i, sTempFile, sMessage);
			}else if (sMessage.Length > 0){
				File.Delete(sMessage);
				File.Delete(sTempFile);
			}else{
				File.Delete(sTempFile);
			}
			
			if (!this.SuppressMessages){
				var Message = i.ToString() + " fields were added.";
				h.MessageBox(this, Message, "Batch Process Completed");
			}else{
                this.MarcEditor_Window.TaskStatusMessage += "Add Field Results:\n" +
                    "Field: " + this.cmdAddDeleteField.StringValue + "\n" +
                    "Field Data: " + this.txtAddDeleteFieldData.StringValue + "\n" +
                    "Results: " + i.ToString() + " fields were added.\n\n";
			}
		}

		/// <summary>
		/// Deletes fields matching a tag and optional data. With batch delete on, the data box
		/// holds a file path from the Open button and DeleteFieldBatch is used instead.
		/// </summary>
		private void CmdAddDelete_DeleteField_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			string sTempFile = "";
			string sMessage = "";
			string sMsg = "";
			string sField = "";
			int i = 0;
			int CompareType = 0;
			meedit60.meedit60 ME60 = new meedit60.meedit60();
			
			if (this.cmdAddDeleteField.StringValue.Length == 0){
				h.MessageBox(this, "Field cannot be left undefined", "User Input Error");
				return;
			}
			
			// Match case is checked before regex, so with both boxes on the comparison is binary.
			if (this.ckAddDeleteMatchCase.State == NSCellStateValue.On){
				CompareType = (int)meedit60.meedit60.TextCompare.vbBinaryCompare;
			}else if (this.ckAddDeleteUseRegularExpressions.State == NSCellStateValue.On){
				CompareType = (int)meedit60.meedit60.TextCompare.vbRegExCompare;
			}else{
				CompareType = (int)meedit60.meedit60.TextCompare.vbTextCompare;
			}
			
			// Here sMsg is only the data to match, or the batch file path, not a full field line
			// as in the add handler.
			sMsg = this.txtAddDeleteFieldData.StringValue;
			sField = "=" + this.cmdAddDeleteField.StringValue;
			
			// String copies of the two flags for the task line; booleans are built again below for
			// the direct call.
			string sDup = "false";
			string sRemove = "false";
			
			if (this.ckAddDeleteRemoveDuplicateData.State == NSCellStateValue.On){
				sDup = "true";
			}
			if (this.ckAddDeleteRemoveIfDataDoesNotMatch.State == NSCellStateValue.On){
				sRemove = "true";
			}

            if (this.IsTask){
                // The last value in the DELETE task line is the batch-delete state, "true" or "false".
                string task = "DELETE\t" + this.cmdAddDeleteField.StringValue + "\t" + sMsg + "\t" + CompareType.ToString() + "\t" +
                    sDup + "\t" + sRemove + "\t" + (this.ckbatchdelete.State == NSCellStateValue.On ? "true" : "false");
                this.TaskEditor_Window.SetTask(task, this.TaskIndex);
                this.Close();
                return;
            }
			
			sTempFile = h.GenerateTempFile();
			this.MarcEditor_Window.SaveFile(sTempFile, true, false);
            ME60.LogFileHandle = this.pCaller.logfilehandler;
			ME60.FileEncoding = this.pCaller.pEncoding;
			
			//Convert these checkbox values into booleans for the method calls below...
			
			bool bDup = false;
			bool bRemove = false;
			
			if (this.ckAddDeleteRemoveDuplicateData.State == NSCellStateValue.On){
				bDup = true;
			}
			
			if (this.ckAddDeleteRemoveIfDataDoesNotMatch.State == NSCellStateValue.On){
				bRemove = true;
			}
			
			// The duplicate and non-match flags are sent only to DeleteField; the batch call takes
			// just the tag, data, compare type and count.
			if (this.ckbatchdelete.State == NSCellStateValue.Off){
				sMessage = ME60.DeleteField(ref sTempFile, ref sField, ref sMsg, CompareType, bDup, bRemove, ref i);
			}else{
				try{
					sMessage = ME60.DeleteFieldBatch(ref sTempFile, ref sField, ref sMsg, CompareType, ref i);
				}catch (Exception ex){
					h.MessageBox(this, ex.ToString(), "Processing Error");
					return;
				}
			}
			
			if (i > 0 && sMessage.Length > 0){
				h.SetSpecialUndo(this.MarcEditor_Window, i, sTempFile, sMessage);
			}else if (sMessage.Length > 0){
				File.Delete(sMessage);
				File.Delete(sTempFile);
			}else{
				File.Delete(sTempFile);
			}
			
			if (!this.SuppressMessages){
				var Message = i.ToString() + " fields were deleted.";
				h.MessageBox(this, Message, "Batch Process Complete");
			}else{
                this.MarcEditor_Window.TaskStatusMessage += "Delete Field Results:\n" +
                    "Field: " + this.cmdAddDeleteField.StringValue + "\n" +
                    "Field Data: " + this.txtAddDeleteFieldData.StringValue + "\n" +
                    "Results: " + i.ToString() + " fields were deleted.\n\n";
			}
		}

		/// <summary>
		/// Loads an ADD or DELETE task into the add/delete panel. SuppressMessages is set first, so
		/// runs report to TaskStatusMessage. "add" is compared in any case, "delete" only in lower
		/// case, and any exception inside is swallowed, leaving the window as far as it got.
		/// </summary>
		internal void PopulateAddDelete(string sField, string sField_Data, int lOption, string type, string bDup = "", string bRemove= "", string bBatch = "", bool brun = false)
		{
			helpers h = new helpers();
            try
            {
                SuppressMessages = true;

                if (type.ToLower() == "add")
                {
                    cmdAddDeleteField.StringValue = sField;
                    txtAddDeleteFieldData.StringValue = sField_Data;

                    // lOption is the add-mode code written by the add handler.
                    if (100 == lOption)
                    {
                        ckAddDeleteInsertBefore.State = NSCellStateValue.On;
                        ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                        ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                        ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                    }
                    else if (101 == lOption)
                    {
                        ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                        ckAddDeleteAddIfNotPresent.State = NSCellStateValue.On;
                        ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                        ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                    }
                    else if (105 == lOption)
                    {
                        ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                        ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                        ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                        ckAddDeleteInsertLast.State = NSCellStateValue.On;
                    }
                    else if (106 == lOption)
                    {
                        ckAddFieldIfPresent.State = NSCellStateValue.On;
                        ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                        ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                        ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                        ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                        // For option 106, bDup carries the if-present text rather than a flag. A
                        // value wrapped in slashes turns regex back on and is unwrapped, since the
                        // add handler wraps it again.
                        if (bDup.Length > 1 && bDup.StartsWith("/") && bDup.EndsWith("/"))
                        {
                            ckAddDeleteUseRegularExpressions.State = NSCellStateValue.On;
                            bDup = bDup.Substring(1, bDup.Length - 2);
                        }
                        txtAddDeleteIfPresent.StringValue = bDup;
                    }
                    else if (108 == lOption)
                    {
                        ckAddFieldIfPresent.State = NSCellStateValue.Off;
                        ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                        ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                        ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                        ck_A_addifnotduplicate.State = NSCellStateValue.On;
                    }
                    else
                    {
                        // Fallback: 0 clears insert-before, and any unlisted code turns it on. A
                        // stored 7 is therefore saved or run as 100.
                        ckAddDeleteInsertBefore.State = (lOption == 0 ? NSCellStateValue.Off : NSCellStateValue.On);
                        ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                        ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                        ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                    }


                    // Run mode hides the window, selects the panel, calls the add handler directly
                    // and closes. The handler sees IsTask as it was before this call.
                    if (brun == true)
                    {
                        this.Window.IsVisible = false;
                        tbEditTools.SelectAt((nint)(int)frmMarcEditorBatchEditsController.tabpages.add_delete);
                        CmdAddDelete_AddField_Activated(this, new EventArgs());
                        this.Close();
                    }
                    else
                    {
                        // Edit mode: IsTask makes Add write a task line, the other panels are
                        // removed, and Delete is disabled so the task cannot change type.
                        this.IsTask = true;
                        this.tbEditTools.SelectAt((nint)(int)frmMarcEditorBatchEditsController.tabpages.add_delete);
                        RemoveTabs((int)frmMarcEditorBatchEditsController.tabpages.add_delete);
                        this.cmdAddDelete_DeleteField.Enabled = false;
                        this.Window.Title = "Task Edit: Add Field Task";
                        this.Window.Center();
                        this.Window.IsVisible = true;
                    }
                }
                else if (type == "delete")
                {
                    this.cmdAddDeleteField.StringValue = sField;
                    this.txtAddDeleteFieldData.StringValue = sField_Data;

                    // For delete tasks, lOption is the compare type stored by the delete handler;
                    // any other value means a plain text comparison.
                    if ((int)meedit60.meedit60.TextCompare.vbBinaryCompare == lOption)
                    {
                        this.ckAddDeleteMatchCase.State = NSCellStateValue.On;
                        this.ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
                    }
                    else if ((int)meedit60.meedit60.TextCompare.vbRegExCompare == lOption)
                    {
                        this.ckAddDeleteMatchCase.State = NSCellStateValue.Off;
                        this.ckAddDeleteUseRegularExpressions.State = NSCellStateValue.On;
                    }
                    else
                    {
                        this.ckAddDeleteMatchCase.State = NSCellStateValue.Off;
                        this.ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
                    }

                    // The three string flags only turn checkboxes on; "false" or "" leaves them as
                    // they were.
                    if (bDup.ToLower() == "true")
                    {
                        this.ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.On;
                    }

                    if (bRemove.ToLower() == "true")
                    {
                        this.ckAddDeleteRemoveIfDataDoesNotMatch.State = NSCellStateValue.On;
                    }

                    if (bBatch.ToLower() == "true")
                    {
                        this.ckbatchdelete.State = NSCellStateValue.On;
                        // Setting State in code raises no Activated event, so the Open button is
                        // shown here by hand, as Ckbatchdelete_Activated would do.
                        this.cmdOpenbatch.Hidden = false;
                    }

                    if (brun == true)
                    {
                        this.Window.IsVisible = false;
                        tbEditTools.SelectAt((nint)(int)frmMarcEditorBatchEditsController.tabpages.add_delete);
                        CmdAddDelete_DeleteField_Activated(this, new EventArgs());
                        this.Close();
                    }
                    else
                    {
                        // Edit mode for delete: Add is disabled so saving always writes a DELETE
                        // line.
                        this.IsTask = true;
                        this.tbEditTools.SelectAt((nint)(int)frmMarcEditorBatchEditsController.tabpages.add_delete);
                        RemoveTabs((int)frmMarcEditorBatchEditsController.tabpages.add_delete);
                        this.cmdAddDelete_AddField.Enabled = false;
                        this.Window.Title = "Task Edit: Delete Field Task";
                        this.Window.Center();
                        this.Window.IsVisible = true;
                    }

                }
            }
            catch (Exception) { }
		}


		/// <summary>
		/// lOption selects the checkboxes as the task line stores it: 0 for match case, 2 for regex,
		/// 1 for neither. Any other value leaves them unchanged.
		/// </summary>
		internal void PopulateEditField(string sField, string sFind, string sReplace, string sPosition, int lOption, bool brun)
		{
			helpers h = new helpers();
			
			this.txtEditFieldField.StringValue = sField;
			this.txtEditFieldFind.StringValue = sFind;
			this.txtEditFieldPosition.StringValue = sPosition;
			this.txtEditFieldReplace.StringValue = sReplace;
			
			// Any lOption other than 0, 1 or 2 leaves both checkboxes as they were.
			if (lOption == 1){
				this.ckEditFieldMatchCase.State = NSCellStateValue.Off;
				this.ckEditFieldUseRegularExpression.State = NSCellStateValue.Off;
			}else if (lOption == 0){
				this.ckEditFieldMatchCase.State = NSCellStateValue.On;
				this.ckEditFieldUseRegularExpression.State = NSCellStateValue.Off;
			}else if (lOption == 2){
				this.ckEditFieldMatchCase.State = NSCellStateValue.Off;
				this.ckEditFieldUseRegularExpression.State = NSCellStateValue.On;
			}
			
			// The run path sets SuppressMessages only here and does not select the tab. The
			// handler reads the outlets directly, so the visible panel does not affect the result.
			if (brun == true){
                this.Window.IsVisible = false;
				this.SuppressMessages = true;
				this.CmdEditFieldProcess_Activated(this, new EventArgs());
				Close();
			}else{
                // Edit mode: only the edit-field panel stays and Process writes an EDITFIELD line.
                this.IsTask = true;
				this.tbEditTools.SelectAt((nint)(int)frmMarcEditorBatchEditsController.tabpages.edit_field);
				RemoveTabs((int)frmMarcEditorBatchEditsController.tabpages.edit_field);
				
				this.Window.Title = "Task Edit: Edit Field Task";
				this.Window.Center();
				this.Window.IsVisible = true;
            }
		}

		/// <summary>
		/// Loads a SUBFIELD_REMOVE task. iSpecial uses the codes the remove handler writes (107
		/// delete subfield, 9 delete duplicates); other values leave the mode checkboxes unchanged.
		/// </summary>
		internal void PopulateSubfieldRemove(string sField, string sSubfield, string sFind, int iSpecial, int lOption, bool brun)
		{
			this.txtEditSubfieldField.StringValue = sField;
			this.txtEditSubfieldSubfield.StringValue = sSubfield;
			this.txtEditSubfieldFieldData.StringValue = sFind;
			this.SuppressMessages = true;
			
			if (107 == iSpecial){
				this.ckEditSubfieldsNewSubfieldOnly.State = NSCellStateValue.Off;
				this.ckEditSubfieldsAddSubfieldIfNotPresent.State = NSCellStateValue.Off;
				this.ckEditSubfieldMoveSubfieldData.State = NSCellStateValue.Off;
				this.ckEditSubfieldsDeleteSubfield.State = NSCellStateValue.On;
				this.ckDeleteDuplicateSubfields.State = NSCellStateValue.Off;
			}else if (iSpecial == 9){
				this.ckEditSubfieldsNewSubfieldOnly.State = NSCellStateValue.Off;
				this.ckEditSubfieldsAddSubfieldIfNotPresent.State = NSCellStateValue.Off;
				this.ckEditSubfieldMoveSubfieldData.State = NSCellStateValue.Off;
				this.ckEditSubfieldsDeleteSubfield.State = NSCellStateValue.Off;
				this.ckDeleteDuplicateSubfields.State = NSCellStateValue.On;
			}
			
			// lOption is the compare type from the part after "|" in the task line; unknown values
			// mean plain text.
			if ((int)meedit60.meedit60.TextCompare.vbRegExCompare == lOption){
				this.ckEditSubfieldsMatchCase.State = NSCellStateValue.Off;
				this.ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.On;
			}else if ((int)meedit60.meedit60.TextCompare.vbBinaryCompare == lOption){
				this.ckEditSubfieldsMatchCase.State = NSCellStateValue.On;
				this.ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.Off;
			}else{
				this.ckEditSubfieldsMatchCase.State = NSCellStateValue.Off;
				this.ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.Off;
			}
			
			if (brun == true){
                this.Window.IsVisible = false;
				this.tbEditTools.SelectAt((nint)(int)frmMarcEditorBatchEditsController.tabpages.edit_subfields);
				CmdEditSubfieldsRemoveText_Activated(this, new EventArgs());
				this.Close();
			}else{
                this.IsTask = true;
				// Disabling Replace keeps the saved line a SUBFIELD_REMOVE task.
				this.cmdEditSubfieldsReplaceText.Enabled = false;
				this.tbEditTools.SelectAt((nint)(int)frmMarcEditorBatchEditsController.tabpages.edit_subfields);
				RemoveTabs((int)frmMarcEditorBatchEditsController.tabpages.edit_subfields);
				
				this.Window.Title = "Task Edit: Edit Subfields Task";
				this.Window.Center();
				this.Window.IsVisible = true;
			}
		}

		/// <summary>
		/// Loads a SUBFIELD_EDIT task. iSpecial uses the same 102/101/103 codes the replace handler
		/// writes.
		/// </summary>
		internal void PopulateSubfieldReplace(string sField, string sSubfield, string sFind, string sReplace, int iSpecial, int lOption, bool brun)
		{
			this.txtEditSubfieldField.StringValue = sField;
			this.txtEditSubfieldSubfield.StringValue = sSubfield;
			this.txtEditSubfieldFieldData.StringValue = sFind;
			this.txtEditSubfieldReplaceWith.StringValue = sReplace;
			this.SuppressMessages = true;
			if ((int)meedit60.meedit60.TextCompare.vbRegExCompare == lOption){
				this.ckEditSubfieldsMatchCase.State = NSCellStateValue.Off;
				this.ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.On;
			}else if ((int)meedit60.meedit60.TextCompare.vbBinaryCompare == lOption){
				this.ckEditSubfieldsMatchCase.State = NSCellStateValue.On;
				this.ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.Off;
			}else{
				this.ckEditSubfieldsMatchCase.State = NSCellStateValue.Off;
				this.ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.Off;
			}
			
			// Code 0 or any unlisted value leaves the mode checkboxes as the window loaded them.
			if (102 == iSpecial){
				this.ckEditSubfieldsNewSubfieldOnly.State = NSCellStateValue.On;
				this.ckEditSubfieldsAddSubfieldIfNotPresent.State = NSCellStateValue.Off;
				this.ckEditSubfieldMoveSubfieldData.State = NSCellStateValue.Off;
				this.ckEditSubfieldsDeleteSubfield.State = NSCellStateValue.Off;
			}else if (101 == iSpecial){
				this.ckEditSubfieldsNewSubfieldOnly.State = NSCellStateValue.Off;
				this.ckEditSubfieldsAddSubfieldIfNotPresent.State = NSCellStateValue.On;
				this.ckEditSubfieldMoveSubfieldData.State = NSCellStateValue.Off;
				this.ckEditSubfieldsDeleteSubfield.State = NSCellStateValue.Off;
			}else if (103 == iSpecial){
				this.ckEditSubfieldsNewSubfieldOnly.State = NSCellStateValue.Off;
				this.ckEditSubfieldsAddSubfieldIfNotPresent.State = NSCellStateValue.Off;
				this.ckEditSubfieldMoveSubfieldData.State = NSCellStateValue.On;
				this.ckEditSubfieldsDeleteSubfield.State = NSCellStateValue.Off;
			}
			
			if (brun == true){
                this.Window.IsVisible = false;
				this.tbEditTools.SelectAt((nint)(int)frmMarcEditorBatchEditsController.tabpages.edit_subfields);
				CmdEditSubfieldsReplaceText_Activated(this, new EventArgs());
				Close();
			}else{
                this.IsTask = true;
				// Disabling Remove keeps the saved line a SUBFIELD_EDIT task.
				this.cmdEditSubfieldsRemoveText.Enabled = false;
				this.tbEditTools.SelectAt((nint)(int)frmMarcEditorBatchEditsController.tabpages.edit_subfields);
				RemoveTabs((int)frmMarcEditorBatchEditsController.tabpages.edit_subfields);
				
				this.Window.Title = "Task Edit: Edit Subfields Task";
				this.Window.Center();
				this.Window.IsVisible = true;
			}
		}

		/// <summary>
		/// Loads an INDICATOR task; Ind1 is the indicator text to match and Ind2 its replacement.
		/// </summary>
		internal void PopulateIndicator(string sField, string Ind1, string sFind, string Ind2, bool brun)
		{
			this.SuppressMessages = true;
			this.txtEditIndicatorsField.StringValue = sField;
			this.txtEditIndicatorsIndicator.StringValue = Ind1;
			this.txtEditIndicatorsFieldData.StringValue = sFind;
			this.txtEditIndicatorsReplaceIndicators.StringValue = Ind2;
			
			if (brun == true){
				this.Window.IsVisible = false;
				this.tbEditTools.SelectAt((nint)(int)frmMarcEditorBatchEditsController.tabpages.edit_indicators);
				// Run mode calls the process handler with SuppressMessages already on, so results
				// go to TaskStatusMessage.
				this.CmdEditIndicatorsProcess_Activated(this, new EventArgs());
				Close();
			}else{
                this.IsTask = true;
				this.tbEditTools.SelectAt((nint)(int)frmMarcEditorBatchEditsController.tabpages.edit_indicators);
				RemoveTabs((int)frmMarcEditorBatchEditsController.tabpages.edit_indicators);
				
				this.Window.Title = "Task Edit: Edit Indicators Task";
				this.Window.Center();
				this.Window.IsVisible = true;
			}
			
		}

		/// <summary>
		/// Loads a SWAP task. Opt1, Opt3, Opt4 and ck_m_expression turn their boxes on for any
		/// nonzero value, and Opt2 picks between the two add boxes with 1 or 2. bMatchAll true
		/// checks the match-all box, whereas the SWAP line stores 0 for a checked box, so whoever
		/// reads that line decides how its last value maps to this bool.
		/// </summary>
		internal void PopulateSwapField(string sOField, string sOInd, string sOSubfield, string sOFind, string sMField, string sMInd, string sMSubfield, string sMFind, int Opt1, int Opt2, int Opt3, int Opt4, int ck_m_expression, bool brun, bool bMatchAll = false)
		{
			this.SuppressMessages = true;
			this.txtSwapFieldsOrigField.StringValue = sOField;
			this.txtSwapFieldsOrigIndicators.StringValue = sOInd;
			this.txtSwapFieldsOrigSubfields.StringValue = sOSubfield;
			this.txtSwapFieldOrigFind.StringValue = sOFind;
			if (!bMatchAll){
				this.ckSwapMatchAll.State = NSCellStateValue.Off;
			}else{
				this.ckSwapMatchAll.State = NSCellStateValue.On;
			}
			this.txtSwapFieldsModField.StringValue = sMField;
			this.txtSwapFieldsModIndicators.StringValue = sMInd;
			this.txtSwapFieldsModSubfields.StringValue = sMSubfield;
			this.txtSwapFieldsModFind.StringValue = sMFind;
			
			if (Opt1 == 0){
				this.ckSwapFieldsCopySource.State = NSCellStateValue.Off;
			}else{
				this.ckSwapFieldsCopySource.State = NSCellStateValue.On;
			}
			
			// Opt2 values other than 0, 1 or 2 leave both add boxes unchanged.
			if (Opt2 == 0){
				this.ckSwapFieldsAdd2ExistingField.State = NSCellStateValue.Off;
				this.ckSwapFieldsAdd2ECNew.State = NSCellStateValue.Off;
			}else if (Opt2 == 1){
				this.ckSwapFieldsAdd2ExistingField.State = NSCellStateValue.On;
				this.ckSwapFieldsAdd2ECNew.State = NSCellStateValue.Off;
			}else if (Opt2 == 2){
				this.ckSwapFieldsAdd2ExistingField.State = NSCellStateValue.Off;
				this.ckSwapFieldsAdd2ECNew.State = NSCellStateValue.On;
			}
			
			if (Opt3 == 0){
				this.ckSwapFieldsSortModField.State = NSCellStateValue.Off;
			}else{
				this.ckSwapFieldsSortModField.State = NSCellStateValue.On;
			}
			
			if (Opt4 == 0){
				this.ckSwapFieldsPOnePerSwap.State = NSCellStateValue.Off;
			}else{
				this.ckSwapFieldsPOnePerSwap.State = NSCellStateValue.On;
			}
			
			if (ck_m_expression == 0){
				this.ckSwapFieldsModTreatAsRegEx.State = NSCellStateValue.Off;
			}else{
				this.ckSwapFieldsModTreatAsRegEx.State = NSCellStateValue.On;
			}
			
			if (brun == true){
                this.Window.IsVisible = false;
				this.tbEditTools.SelectAt((nint)(int)frmMarcEditorBatchEditsController.tabpages.swap_fields);
				this.CmdSwapFieldsProcess_Activated(this, new EventArgs());
				Close();
			}else{
                this.IsTask = true;
				this.tbEditTools.SelectAt((nint)(int)frmMarcEditorBatchEditsController.tabpages.swap_fields);
				RemoveTabs((int)frmMarcEditorBatchEditsController.tabpages.swap_fields);
				
				this.Window.Title = "Task Edit: Swap Task";
				this.Window.Center();
				this.Window.IsVisible = true;
			}
		}

		/// <summary>
		/// Loads a COPY task; the string flags are compared in any case against "true".
		/// </summary>
		internal void PopulateCopy(string sField, string sDest, string ck_delete, string sFind, string reg_match, string ck_regex, bool brun)
		{
			this.SuppressMessages = true;
			this.txtCopySource.StringValue = sField;
			
			// A destination such as "650$a" is split into "650" and "a", and the data box is
			// shown. With "650$a$b" only "650" and "a" are used. The data box text is replaced
			// below by reg_match.
			if (sDest.IndexOf("$") > -1){
				this.txtCopyFieldData.StringValue = sDest.Split("$".ToCharArray())[1];
				sDest = sDest.Split("$".ToCharArray())[0];
				this.lbCopyFieldFieldData.Hidden = false;
				this.txtCopyFieldData.Hidden = false;
			}
			
			
			this.txtCopyDestination.StringValue = sDest;
			if (ck_delete.ToLower() == "true"){
				this.ckCopyDeleteSource.State =NSCellStateValue.On;
			}else{
				this.ckCopyDeleteSource.State = NSCellStateValue.Off;
			}
			
			if (ck_regex.ToLower() == "true"){
				this.ckCopyUseRegularExpressions.State = NSCellStateValue.On;
			}else{
				this.ckCopyUseRegularExpressions.State = NSCellStateValue.Off;
			}
			
			// reg_match always replaces the data box, including any value taken from the
			// destination above.
			this.txtCopyFieldData.StringValue = reg_match;
			
			this.txtCopyFindInField.StringValue = sFind;
			
			if (brun == true){
				this.Window.IsVisible = false;
				this.tbEditTools.SelectAt((nint)(int)frmMarcEditorBatchEditsController.tabpages.copy_field);
				CmdCopyProcess_Activated(this, new EventArgs());
				Close();
			}else{
                this.IsTask = true;
				this.tbEditTools.SelectAt((nint)(int)frmMarcEditorBatchEditsController.tabpages.copy_field);
				RemoveTabs((int)frmMarcEditorBatchEditsController.tabpages.copy_field);
				
				this.Window.Title = "Task Edit: Copy Field Task";
				this.Window.Center();
				this.Window.IsVisible = true;
			}
		}
        
		/// <summary>
		/// Removes every tab except the one at position toKeep. colTabs is read once before the
		/// loop and indexed by original positions, so toKeep 2 removes positions 0, 1, 3, 4 and 5
		/// of the six panels.
		/// </summary>
		private void RemoveTabs(int toKeep){
			var colTabs = this.tbEditTools.Items;
			for (int i=0; i < colTabs.Length; i++){
				if (i != toKeep){
					this.tbEditTools.Remove(colTabs[i]);
				}
			}
		}
		#endregion

		//strongly typed window accessor
		public new frmMarcEditorBatchEdits Window {
			get {
				return (frmMarcEditorBatchEdits)base.Window;
			}
		}

		/// <summary>
		/// Outlets connected from the XIB. The handlers read their State and StringValue, so
		/// renaming one here also requires renaming it in the XIB.
		/// </summary>
		[Outlet]
		AppKit.NSButton ck_A_addifnotduplicate { get; set; }

		[Outlet]
		AppKit.NSButton ckAddDeleteAddIfNotPresent { get; set; }

		[Outlet]
		AppKit.NSButton ckAddDeleteInsertBefore { get; set; }

		[Outlet]
		AppKit.NSButton ckAddDeleteInsertLast { get; set; }

		[Outlet]
		AppKit.NSButton ckAddDeleteMatchCase { get; set; }

		[Outlet]
		AppKit.NSButton ckAddDeleteRemoveDuplicateData { get; set; }

		[Outlet]
		AppKit.NSButton ckAddDeleteRemoveIfDataDoesNotMatch { get; set; }

		[Outlet]
		AppKit.NSButton ckAddDeleteUseRegularExpressions { get; set; }

		[Outlet]
		AppKit.NSButton ckAddFieldIfPresent { get; set; }

		[Outlet]
		AppKit.NSButton ckbatchdelete { get; set; }

		[Outlet]
		AppKit.NSButton ckCopyDeleteSource { get; set; }

		[Outlet]
		AppKit.NSButton ckCopyUseRegularExpressions { get; set; }

		[Outlet]
		AppKit.NSButton ckDeleteDuplicateSubfields { get; set; }

		[Outlet]
		AppKit.NSButton ckEditFieldMatchCase { get; set; }

		[Outlet]
		AppKit.NSButton ckEditFieldUseRegularExpression { get; set; }

		[Outlet]
		AppKit.NSButton ckEditSubfieldMoveSubfieldData { get; set; }

		[Outlet]
		AppKit.NSButton ckEditSubfieldsAddSubfieldIfNotPresent { get; set; }

		[Outlet]
		AppKit.NSButton ckEditSubfieldsDeleteSubfield { get; set; }

		[Outlet]
		AppKit.NSButton ckEditSubfieldsMatchCase { get; set; }

		[Outlet]
		AppKit.NSButton ckEditSubfieldsNewSubfieldOnly { get; set; }

		[Outlet]
		AppKit.NSButton ckEditSubfieldsUseRegularExpressions { get; set; }

		[Outlet]
		AppKit.NSButton ckSwapFieldsAdd2ECNew { get; set; }

		[Outlet]
		AppKit.NSButton ckSwapFieldsAdd2ExistingField { get; set; }

		[Outlet]
		AppKit.NSButton ckSwapFieldsCopySource { get; set; }

		[Outlet]
		AppKit.NSButton ckSwapFieldsModTreatAsRegEx { get; set; }

		[Outlet]
		AppKit.NSButton ckSwapFieldsPOnePerSwap { get; set; }

		[Outlet]
		AppKit.NSButton ckSwapFieldsSortModField { get; set; }

		[Outlet]
		AppKit.NSButton ckSwapMatchAll { get; set; }

		[Outlet]
		AppKit.NSButton cmdAddDelete_AddField { get; set; }

		[Outlet]
		AppKit.NSButton cmdAddDelete_Close { get; set; }

		[Outlet]
		AppKit.NSButton cmdAddDelete_DeleteField { get; set; }

		/// <summary>
		/// Text field holding the add/delete tag, despite its command-style name.
		/// </summary>
		[Outlet]
		AppKit.NSTextField cmdAddDeleteField { get; set; }

		[Outlet]
		AppKit.NSButton cmdCopyClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdCopyProcess { get; set; }

		[Outlet]
		AppKit.NSButton cmdEditFieldClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdEditFieldProcess { get; set; }

		[Outlet]
		AppKit.NSButton cmdEditIndicatorsClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdEditIndicatorsProcess { get; set; }

		[Outlet]
		AppKit.NSButton cmdEditSubfieldsClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdEditSubfieldsRemoveText { get; set; }

		[Outlet]
		AppKit.NSButton cmdEditSubfieldsReplaceText { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpenbatch { get; set; }

		[Outlet]
		AppKit.NSButton cmdSwapFieldsClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdSwapFieldsProcess { get; set; }

		[Outlet]
		AppKit.NSTextField lbAddDeleteFindWhat { get; set; }

		[Outlet]
		AppKit.NSTextField lbCopyFieldFieldData { get; set; }

		[Outlet]
		AppKit.NSTextField lbEditFieldPosition { get; set; }

		[Outlet]
		AppKit.NSTextField lbEditSubfieldSubfield { get; set; }

		/// <summary>
		/// Tab view whose positions match the tabpages values; RemoveTabs changes its contents in
		/// task-edit mode.
		/// </summary>
		[Outlet]
		AppKit.NSTabView tbEditTools { get; set; }

		[Outlet]
		AppKit.NSTextField txtAddDeleteFieldData { get; set; }

		[Outlet]
		AppKit.NSTextField txtAddDeleteIfPresent { get; set; }

		[Outlet]
		AppKit.NSTextField txtCopyDestination { get; set; }

		[Outlet]
		AppKit.NSTextField txtCopyFieldData { get; set; }

		[Outlet]
		AppKit.NSTextField txtCopyFindInField { get; set; }

		[Outlet]
		AppKit.NSTextField txtCopySource { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditFieldField { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditFieldFind { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditFieldPosition { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditFieldReplace { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditIndicatorsField { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditIndicatorsFieldData { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditIndicatorsIndicator { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditIndicatorsReplaceIndicators { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditSubfieldField { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditSubfieldFieldData { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditSubfieldReplaceWith { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditSubfieldSubfield { get; set; }

		[Outlet]
		AppKit.NSTextField txtSwapFieldOrigFind { get; set; }

		[Outlet]
		AppKit.NSTextField txtSwapFieldsModField { get; set; }

		[Outlet]
		AppKit.NSTextField txtSwapFieldsModFind { get; set; }

		[Outlet]
		AppKit.NSTextField txtSwapFieldsModIndicators { get; set; }

		[Outlet]
		AppKit.NSTextField txtSwapFieldsModSubfields { get; set; }

		[Outlet]
		AppKit.NSTextField txtSwapFieldsOrigField { get; set; }

		[Outlet]
		AppKit.NSTextField txtSwapFieldsOrigIndicators { get; set; }

		[Outlet]
		AppKit.NSTextField txtSwapFieldsOrigSubfields { get; set; }

		/// <summary>
		/// Disposes each connected outlet and sets it to null; any handler that runs afterwards and
		/// touches an outlet meets a null reference.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (ck_A_addifnotduplicate != null) {
				ck_A_addifnotduplicate.Dispose ();
				ck_A_addifnotduplicate = null;
			}

			if (ckAddDeleteAddIfNotPresent != null) {
				ckAddDeleteAddIfNotPresent.Dispose ();
				ckAddDeleteAddIfNotPresent = null;
			}

			if (ckAddDeleteInsertBefore != null) {
				ckAddDeleteInsertBefore.Dispose ();
				ckAddDeleteInsertBefore = null;
			}

			if (ckAddDeleteInsertLast != null) {
				ckAddDeleteInsertLast.Dispose ();
				ckAddDeleteInsertLast = null;
			}

			if (ckAddDeleteMatchCase != null) {
				ckAddDeleteMatchCase.Dispose ();
				ckAddDeleteMatchCase = null;
			}

			if (ckAddDeleteRemoveDuplicateData != null) {
				ckAddDeleteRemoveDuplicateData.Dispose ();
				ckAddDeleteRemoveDuplicateData = null;
			}

			if (ckAddDeleteRemoveIfDataDoesNotMatch != null) {
				ckAddDeleteRemoveIfDataDoesNotMatch.Dispose ();
				ckAddDeleteRemoveIfDataDoesNotMatch = null;
			}

			if (ckAddDeleteUseRegularExpressions != null) {
				ckAddDeleteUseRegularExpressions.Dispose ();
				ckAddDeleteUseRegularExpressions = null;
			}

			if (ckAddFieldIfPresent != null) {
				ckAddFieldIfPresent.Dispose ();
				ckAddFieldIfPresent = null;
			}

			if (ckbatchdelete != null) {
				ckbatchdelete.Dispose ();
				ckbatchdelete = null;
			}

			if (ckCopyDeleteSource != null) {
				ckCopyDeleteSource.Dispose ();
				ckCopyDeleteSource = null;
			}

			if (ckCopyUseRegularExpressions != null) {
				ckCopyUseRegularExpressions.Dispose ();
				ckCopyUseRegularExpressions = null;
			}

			if (ckEditFieldMatchCase != null) {
				ckEditFieldMatchCase.Dispose ();
				ckEditFieldMatchCase = null;
			}

			if (ckEditFieldUseRegularExpression != null) {
				ckEditFieldUseRegularExpression.Dispose ();
				ckEditFieldUseRegularExpression = null;
			}

			if (ckDeleteDuplicateSubfields != null) {
				ckDeleteDuplicateSubfields.Dispose ();
				ckDeleteDuplicateSubfields = null;
			}

			if (ckEditSubfieldMoveSubfieldData != null) {
				ckEditSubfieldMoveSubfieldData.Dispose ();
				ckEditSubfieldMoveSubfieldData = null;
			}

			if (ckEditSubfieldsAddSubfieldIfNotPresent != null) {
				ckEditSubfieldsAddSubfieldIfNotPresent.Dispose ();
				ckEditSubfieldsAddSubfieldIfNotPresent = null;
			}

			if (ckEditSubfieldsDeleteSubfield != null) {
				ckEditSubfieldsDeleteSubfield.Dispose ();
				ckEditSubfieldsDeleteSubfield = null;
			}

			if (ckEditSubfieldsMatchCase != null) {
				ckEditSubfieldsMatchCase.Dispose ();
				ckEditSubfieldsMatchCase = null;
			}

			if (ckEditSubfieldsNewSubfieldOnly != null) {
				ckEditSubfieldsNewSubfieldOnly.Dispose ();
				ckEditSubfieldsNewSubfieldOnly = null;
			}

			if (ckEditSubfieldsUseRegularExpressions != null) {
				ckEditSubfieldsUseRegularExpressions.Dispose ();
				ckEditSubfieldsUseRegularExpressions = null;
			}

			if (ckSwapFieldsAdd2ECNew != null) {
				ckSwapFieldsAdd2ECNew.Dispose ();
				ckSwapFieldsAdd2ECNew = null;
			}

			if (ckSwapFieldsAdd2ExistingField != null) {
				ckSwapFieldsAdd2ExistingField.Dispose ();
				ckSwapFieldsAdd2ExistingField = null;
			}

			if (ckSwapFieldsCopySource != null) {
				ckSwapFieldsCopySource.Dispose ();
				ckSwapFieldsCopySource = null;
			}

			if (ckSwapFieldsModTreatAsRegEx != null) {
				ckSwapFieldsModTreatAsRegEx.Dispose ();
				ckSwapFieldsModTreatAsRegEx = null;
			}

			if (ckSwapFieldsPOnePerSwap != null) {
				ckSwapFieldsPOnePerSwap.Dispose ();
				ckSwapFieldsPOnePerSwap = null;
			}

			if (ckSwapFieldsSortModField != null) {
				ckSwapFieldsSortModField.Dispose ();
				ckSwapFieldsSortModField = null;
			}

			if (ckSwapMatchAll != null) {
				ckSwapMatchAll.Dispose ();
				ckSwapMatchAll = null;
			}

			if (cmdAddDelete_AddField != null) {
				cmdAddDelete_AddField.Dispose ();
				cmdAddDelete_AddField = null;
			}

			if (cmdAddDelete_Close != null) {
				cmdAddDelete_Close.Dispose ();
				cmdAddDelete_Close = null;
			}

			if (cmdAddDelete_DeleteField != null) {
				cmdAddDelete_DeleteField.Dispose ();
				cmdAddDelete_DeleteField = null;
			}

			if (cmdAddDeleteField != null) {
				cmdAddDeleteField.Dispose ();
				cmdAddDeleteField = null;
			}

			if (cmdCopyClose != null) {
				cmdCopyClose.Dispose ();
				cmdCopyClose = null;
			}

			if (cmdCopyProcess != null) {
				cmdCopyProcess.Dispose ();
				cmdCopyProcess = null;
			}

			if (cmdEditFieldClose != null) {
				cmdEditFieldClose.Dispose ();
				cmdEditFieldClose = null;
			}

			if (cmdEditFieldProcess != null) {
				cmdEditFieldProcess.Dispose ();
				cmdEditFieldProcess = null;
			}

			if (cmdEditIndicatorsClose != null) {
				cmdEditIndicatorsClose.Dispose ();
				cmdEditIndicatorsClose = null;
			}

			if (cmdEditIndicatorsProcess != null) {
				cmdEditIndicatorsProcess.Dispose ();
				cmdEditIndicatorsProcess = null;
			}

			if (cmdEditSubfieldsClose != null) {
				cmdEditSubfieldsClose.Dispose ();
				cmdEditSubfieldsClose = null;
			}

			if (cmdEditSubfieldsRemoveText != null) {
				cmdEditSubfieldsRemoveText.Dispose ();
				cmdEditSubfieldsRemoveText = null;
			}

			if (cmdEditSubfieldsReplaceText != null) {
				cmdEditSubfieldsReplaceText.Dispose ();
				cmdEditSubfieldsReplaceText = null;
			}

			if (cmdOpenbatch != null) {
				cmdOpenbatch.Dispose ();
				cmdOpenbatch = null;
			}

			if (cmdSwapFieldsClose != null) {
				cmdSwapFieldsClose.Dispose ();
				cmdSwapFieldsClose = null;
			}

			if (cmdSwapFieldsProcess != null) {
				cmdSwapFieldsProcess.Dispose ();
				cmdSwapFieldsProcess = null;
			}

			if (lbAddDeleteFindWhat != null) {
				lbAddDeleteFindWhat.Dispose ();
				lbAddDeleteFindWhat = null;
			}

			if (lbCopyFieldFieldData != null) {
				lbCopyFieldFieldData.Dispose ();
				lbCopyFieldFieldData = null;
			}

			if (lbEditFieldPosition != null) {
				lbEditFieldPosition.Dispose ();
				lbEditFieldPosition = null;
			}

			if (lbEditSubfieldSubfield != null) {
				lbEditSubfieldSubfield.Dispose ();
				lbEditSubfieldSubfield = null;
			}

			if (tbEditTools != null) {
				tbEditTools.Dispose ();
				tbEditTools = null;
			}

			if (txtAddDeleteFieldData != null) {
				txtAddDeleteFieldData.Dispose ();
				txtAddDeleteFieldData = null;
			}

			if (txtAddDeleteIfPresent != null) {
				txtAddDeleteIfPresent.Dispose ();
				txtAddDeleteIfPresent = null;
			}

			if (txtCopyDestination != null) {
				txtCopyDestination.Dispose ();
				txtCopyDestination = null;
			}

			if (txtCopyFieldData != null) {
				txtCopyFieldData.Dispose ();
				txtCopyFieldData = null;
			}

			if (txtCopyFindInField != null) {
				txtCopyFindInField.Dispose ();
				txtCopyFindInField = null;
			}

			if (txtCopySource != null) {
				txtCopySource.Dispose ();
				txtCopySource = null;
			}

			if (txtEditFieldField != null) {
				txtEditFieldField.Dispose ();
				txtEditFieldField = null;
			}

			if (txtEditFieldFind != null) {
				txtEditFieldFind.Dispose ();
				txtEditFieldFind = null;
			}

			if (txtEditFieldPosition != null) {
				txtEditFieldPosition.Dispose ();
				txtEditFieldPosition = null;
			}

			if (txtEditFieldReplace != null) {
				txtEditFieldReplace.Dispose ();
				txtEditFieldReplace = null;
			}

			if (txtEditIndicatorsField != null) {
				txtEditIndicatorsField.Dispose ();
				txtEditIndicatorsField = null;
			}

			if (txtEditIndicatorsFieldData != null) {
				txtEditIndicatorsFieldData.Dispose ();
				txtEditIndicatorsFieldData = null;
			}

			if (txtEditIndicatorsIndicator != null) {
				txtEditIndicatorsIndicator.Dispose ();
				txtEditIndicatorsIndicator = null;
			}

			if (txtEditIndicatorsReplaceIndicators != null) {
				txtEditIndicatorsReplaceIndicators.Dispose ();
				txtEditIndicatorsReplaceIndicators = null;
			}

			if (txtEditSubfieldField != null) {
				txtEditSubfieldField.Dispose ();
				txtEditSubfieldField = null;
			}

			if (txtEditSubfieldFieldData != null) {
				txtEditSubfieldFieldData.Dispose ();
				txtEditSubfieldFieldData = null;
			}

			if (txtEditSubfieldReplaceWith != null) {
				txtEditSubfieldReplaceWith.Dispose ();
				txtEditSubfieldReplaceWith = null;
			}

			if (txtEditSubfieldSubfield != null) {
				txtEditSubfieldSubfield.Dispose ();
				txtEditSubfieldSubfield = null;
			}

			if (txtSwapFieldOrigFind != null) {
				txtSwapFieldOrigFind.Dispose ();
				txtSwapFieldOrigFind = null;
			}

			if (txtSwapFieldsModField != null) {
				txtSwapFieldsModField.Dispose ();
				txtSwapFieldsModField = null;
			}

			if (txtSwapFieldsModFind != null) {
				txtSwapFieldsModFind.Dispose ();
				txtSwapFieldsModFind = null;
			}

			if (txtSwapFieldsModIndicators != null) {
				txtSwapFieldsModIndicators.Dispose ();
				txtSwapFieldsModIndicators = null;
			}

			if (txtSwapFieldsModSubfields != null) {
				txtSwapFieldsModSubfields.Dispose ();
				txtSwapFieldsModSubfields = null;
			}

			if (txtSwapFieldsOrigField != null) {
				txtSwapFieldsOrigField.Dispose ();
				txtSwapFieldsOrigField = null;
			}

			if (txtSwapFieldsOrigIndicators != null) {
				txtSwapFieldsOrigIndicators.Dispose ();
				txtSwapFieldsOrigIndicators = null;
			}

			if (txtSwapFieldsOrigSubfields != null) {
				txtSwapFieldsOrigSubfields.Dispose ();
				txtSwapFieldsOrigSubfields = null;
			}
		}
	}
}

/*
 * Collects RDA conversion options from checkboxes into a meedit60.RDAFields object, then either
 * runs the AACR2TwoRDA conversion or saves the options as a task string. It works in three modes.
 * In standalone mode it converts a source file chosen by the user into a destination file. In
 * editor mode, when MarcEditor_Window is set, it converts the editor's saved content and hands the
 * result to SetSpecialUndo. In task mode, PopulateRDAHelper restores the checkboxes from a
 * pipe-delimited string and then either processes silently or lets the user edit the string and
 * send it back through TaskEditor_Window.SetTask. AwakeFromNib reads MarcEditor_Window once, so
 * that property must be set before the window first loads for the file controls to be hidden.
 */
using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmRDAHelperController : AppKit.NSWindowController
	{
		#region Private variables...
		/// <summary>
		/// When non-null, processing saves this editor's content to a temp file instead of reading
		/// txtSource and txtSave, and AwakeFromNib hides the file controls.
		/// </summary>
		private frmMarcEditorController pCaller;
		/// <summary>
		/// When true, results are appended to the editor's TaskStatusMessage instead of being shown
		/// in message boxes.
		/// </summary>
		private bool pSuppressMessages = false;
		/// <summary>
		/// Passed back with the serialized option string to SetTask; stays -1 unless a caller sets
		/// it.
		/// </summary>
		private int pTaskIndex = -1;
		/// <summary>
		/// When true, the Process button serializes the options instead of converting anything.
		/// </summary>
		private bool pIsTask = false;
		private frmTaskEditorController pTEditor;
		#endregion
		#region Public Properties...
		public bool SuppressMessages {
			get { return pSuppressMessages; }
			set { pSuppressMessages = value; }
		}

		public frmMarcEditorController MarcEditor_Window {
			get { return pCaller; }
			set { pCaller = value; }
		}

		public frmTaskEditorController TaskEditor_Window {
			get { return pTEditor; }
			set { pTEditor = value; }
		}

		public int TaskIndex
		{
			get{return pTaskIndex;}
			set{pTaskIndex = value;}
		}

		public bool IsTask
		{
			get{return pIsTask;}
			set{pIsTask = value;}
		}
		#endregion 
		#region Constructors...
		// Called when created from unmanaged code
		public frmRDAHelperController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmRDAHelperController (NSCoder coder) : base (coder)
		{
		}
		
		// Call to load from the XIB/NIB file
		public frmRDAHelperController (bool IsVisible = true) : base ("frmRDAHelper")
		{
			// Reading Window makes the controller load its nib, so AwakeFromNib has already run by
			// the time this line sets visibility.
			this.Window.IsVisible = IsVisible;
		}
		
		// Shared initialization code
		public frmRDAHelperController (): base ("frmRDAHelper")
		{
		}

		#endregion

		#region "Overrides..."
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			this.cmdClose.Activated += CmdClose_Activated;
			this.cmdOpen.Activated += CmdOpen_Activated;
			this.cmdSave.Activated +=CmdSave_Activated;
			this.cmdProcess.Activated += CmdProcess_Activated;
			this.ckDeleteGMD.Activated += CkDeleteGMD_Activated;
			this.ckCreateGMD.Activated += CkCreateGMD_Activated;
			this.rdEditList.Activated += RdEditList_Activated;
			this.rdEditFields.Activated += RdEditFields_Activated;

			// Editor mode takes its input from the editor, so the source and destination controls
			// would have no effect and are hidden.
			if (this.MarcEditor_Window != null)
			{
					this.lbSource.Hidden = true;
					this.lbSave.Hidden = true;
					this.txtSource.Hidden = true;
					this.txtSave.Hidden = true;
					this.cmdOpen.Hidden = true;
					this.cmdSave.Hidden = true;
			}

			helpers h = new helpers();
			h.SizeLabels(this.Window, null);
		}
		#endregion 
		#region "General Methods..."
		/// <summary>
		/// Turning either GMD box off also turns the other off. Turning one on leaves the other
		/// unchanged.
		/// </summary>
		private void CkDeleteGMD_Activated(object sender, System.EventArgs e)
		{
			if (this.ckDeleteGMD.State == NSCellStateValue.Off)
				this.ckCreateGMD.State = NSCellStateValue.Off;
		}

		private void CkCreateGMD_Activated(object sender, System.EventArgs e)
		{
			if (this.ckCreateGMD.State == NSCellStateValue.Off)
				this.ckDeleteGMD.State = NSCellStateValue.Off;
		}

		/// <summary>
		/// Creates rda_fields.txt under the config path if it is missing, so the shell open has a
		/// file to show.
		/// </summary>
		private void RdEditFields_Activated(object sender, System.EventArgs e)
		{
			helpers h = new helpers();
			string strPath = h.ConfigPath() + "rda_fields.txt";
			if(System.IO.File.Exists(strPath) == false)
			{
				System.IO.File.Create(@strPath);
			}

			helpers.ShellOpen(@strPath);		
		}

		/// <summary>
		/// Unlike the fields file, rda_abbrev.txt is opened without first checking that it exists.
		/// </summary>
		private void RdEditList_Activated(object sender, System.EventArgs e)
		{
			helpers h = new helpers();
			helpers.ShellOpen(h.ConfigPath() + "rda_abbrev.txt");		
		}

        /// <summary>
        /// This is a field, so the count carries over between Process runs on the same window;
        /// CmdProcess_Activated does not reset it.
        /// </summary>
        int rec_count = 0;
        void ObjE_UpdateStatus(object sender, System.EventArgs e)
        {
            helpers h = new helpers();

            rec_count++;

      	    // The label updates on every record below 100, and after that only on multiples of 10.
      	    // For example, records 100 and 110 are shown, while record 105 leaves the label at
      	    // 100. DoEvents runs on every call, so the window keeps repainting.
      	    if (rec_count < 100)
           {
                this.lbStatus.StringValue = "Processing record: " + rec_count.ToString();
           }
            else
            {
                if (rec_count % 10 == 0)
                {
                    this.lbStatus.StringValue = "Processing record: " + rec_count.ToString();
                }
            }
            h.DoEvents();
        }
		private void CmdProcess_Activated(object sender, System.EventArgs e)
		{
			helpers h = new helpers();
			this.lbStatus.StringValue = "";

            
			// UpdateStatus events from this converter drive the record counter label while
			// AACR2TwoRDA runs.
			meedit60.meedit60 objE = new meedit60.meedit60();

            objE.UpdateStatus += ObjE_UpdateStatus;

			meedit60.meedit60.RDAFields objFields = new meedit60.meedit60.RDAFields();

			if (ck040.State == NSCellStateValue.On) objFields.f040 = true;
			if (ckQualifyingData.State == NSCellStateValue.On) objFields.fQualified_Info = true;
			if (ckDeleteGMD.State == NSCellStateValue.On) objFields.dGMD = true;
			if (ckCreateGMD.State == NSCellStateValue.On) objFields.fGMD = true;
			if (ckAbbrev.State == NSCellStateValue.On) objFields.fAbbrev = true;
			if (ck260264.State == NSCellStateValue.On) objFields.f260 = true;

			if (ck336.State == NSCellStateValue.On) objFields.f336 = true;
			if (ck337338.State == NSCellStateValue.On) objFields.f337_338 = true;
			if (ck344.State == NSCellStateValue.On) objFields.f344 = true;
			if (ck345.State == NSCellStateValue.On) objFields.f345 = true;
			if (ck346.State == NSCellStateValue.On) objFields.f346 = true;
			if (ck347.State == NSCellStateValue.On) objFields.f347 = true;
			if (ck380.State == NSCellStateValue.On) objFields.f380 = true;
			if (ck381.State == NSCellStateValue.On) objFields.f381 = true;
			// The ckalwaysUTF box feeds the f264_sign flag.
			if (ckalwaysUTF.State == NSCellStateValue.On) objFields.f264_sign = true;

			if (this.IsTask == true)
			{
				// Writes 15 flags as 0 or 1 after the tab, in the same order as the case indices
				// in PopulateRDAHelper. For example, with only 336 and 040 checked the result is
				// "RDAHELPER\t1|0|0|0|0|0|0|0|0|1|0|0|0|0|0".
				string strVal = "RDAHELPER\t" +
				            Convert.ToInt32(objFields.f336) + "|" +
				            Convert.ToInt32(objFields.f337_338) + "|" +
				            Convert.ToInt32(objFields.f344) + "|" +
				            Convert.ToInt32(objFields.f345) + "|" +
				            Convert.ToInt32(objFields.f346) + "|" +
				            Convert.ToInt32(objFields.f347) + "|" +
				            Convert.ToInt32(objFields.f380) + "|" +
				            Convert.ToInt32(objFields.f381) + "|" +
				            Convert.ToInt32(objFields.fQualified_Info) + "|" +
				            Convert.ToInt32(objFields.f040) + "|" +
				            Convert.ToInt32(objFields.f260) + "|" +
				            Convert.ToInt32(objFields.dGMD) + "|" +
				            Convert.ToInt32(objFields.fGMD) + "|" +
				            Convert.ToInt32(objFields.fAbbrev) + "|" +
				            Convert.ToInt32(objFields.f264_sign);

				// The task editor stores the string at TaskIndex, and the window closes without
				// converting any records.
				this.TaskEditor_Window.SetTask(strVal, this.TaskIndex);
				this.Close();
			}
			else
			{
				this.lbStatus.StringValue = "Processing Records...Please wait.";
				string AbbrevFile = h.ConfigPath() + "rda_abbrev.txt";
				string FieldFile = h.ConfigPath() + "rda_fields.txt";
				if (this.MarcEditor_Window == null)
				{
					// Trim('"') removes every leading and trailing quote, so a pasted
					// "\"/a/b.mrk\"" becomes /a/b.mrk before the existence check.
					if (this.txtSource.StringValue.StartsWith("\"") == true && this.txtSource.StringValue.EndsWith("\"") == true)
					{
						this.txtSource.StringValue = this.txtSource.StringValue.Trim('"');
						}
					if (System.IO.File.Exists(this.txtSource.StringValue) == false)
					{
						this.lbStatus.StringValue = "";
                        h.MessageBox(this, "Source file does not appear to exist.", "RDA Processing Error", false, false);
						return;
					}
					if (this.txtSave.StringValue.StartsWith("\"") == true && this.txtSave.StringValue.EndsWith("\"") == true)
					{
						this.txtSave.StringValue = this.txtSave.StringValue.Trim('"');
					}
					// The destination is only checked for being non-blank. Its folder and any
					// existing file are not checked.
					if (this.txtSave.StringValue.Trim().Length <= 0)
					{
						this.lbStatus.StringValue = "";
                        h.MessageBox(this, "Destination file cannot be left blank.", "RDA Processing Error", false, false);
						return;
					}
					int Failed = 0;
					// A source that is not in mnemonic form is first turned into mnemonic text in
					// a temp file by ReadMarc, and that temp file is what AACR2TwoRDA converts.
					if (h.IsMnemonicFile(this.txtSource.StringValue) == false)
					{
						string strFile = h.GenerateTempFile();
						string strTemp = h.GenerateTempFile();
						string strSource = this.txtSource.StringValue;
						string strSave = this.txtSave.StringValue;
                        mengine60.mengine60 objMDLL = h.CreateMARCEngine();
						int xErrors = 0;
						// A ReadMarc result above zero is treated as success; zero or less clears
						// the status and stops with an error box.
						if (objMDLL.ReadMarc(ref strSource, ref strFile, out xErrors) > 0)
						{
							// For a destination ending in "mrc", the converted mnemonic text goes
							// to a second temp file and ReadMnemonic then writes it to the
							// destination in binary form. Otherwise the converter writes straight
							// to the destination. The check is case-sensitive, so "out.MRC" takes
							// the direct path.
							if (strSave.EndsWith("mrc") == true)
							{
								objE.AACR2TwoRDA(strFile, strTemp, objFields, AbbrevFile, FieldFile, ref Failed);
								objMDLL.ReadMnemonic(ref strTemp, ref strSave, out xErrors);
							}
							else
								objE.AACR2TwoRDA(strFile, this.txtSave.StringValue, objFields, AbbrevFile, FieldFile, ref Failed);

							// Failures while deleting the temp files are ignored.
							try
							{
								if (System.IO.File.Exists(strFile)) System.IO.File.Delete(strFile);
								if (System.IO.File.Exists(strTemp)) System.IO.File.Delete(strTemp);
							}
							catch{}
						}
						else
						{
                            this.lbStatus.StringValue = "";
                            h.MessageBox(this, "Error occurred while processing MARC file.", "RDA Processing Error", false, false);
							return;
						}

					}
					else
						objE.AACR2TwoRDA(this.txtSource.StringValue, this.txtSave.StringValue, objFields, AbbrevFile, FieldFile, ref Failed);
				}
				else
				{
					// The editor's content is saved to one temp file and converted into another.
					// The original file path and AACR2TwoRDA's return value then go to
					// SetSpecialUndo.
					int Failed = 0;
					string strFile = h.GenerateTempFile();
                    this.MarcEditor_Window.SaveFile(strFile, false, false, false);
					string strSave = h.GenerateTempFile();
					string ReturnValue = objE.AACR2TwoRDA(strFile, strSave, objFields, AbbrevFile, FieldFile, ref Failed);
					h.SetSpecialUndo(this.MarcEditor_Window, 1, strFile, ReturnValue);
				}
				// A converter error message is shown before the completion message, and the window
				// closes in both branches.
				if (this.SuppressMessages == false)
				{
					if (objE.RDAFillProcessErr == true)
					{
						h.MessageBox(this, objE.RDAFillProcessErrorMessage, "RDA Processing Error", false, false);
					}
					this.lbStatus.StringValue = "Process has completed.";
					h.MessageBox(this, "Process has completed.", "RDA Process", false, false);
					this.Close();
				}
                else
                {
                    // Each message is followed by two newlines so that several task results stay
                    // separated in TaskStatusMessage.
                    if (objE.RDAFillProcessErr == true)
                        this.MarcEditor_Window.TaskStatusMessage += objE.RDAFillProcessErrorMessage + System.Environment.NewLine + System.Environment.NewLine;
                    this.MarcEditor_Window.TaskStatusMessage += "RDA Process has completed." + System.Environment.NewLine + System.Environment.NewLine;
                    this.Close();
                }

			}
		}

		/// <summary>
		/// The starting folder is the saved "save" setting, which falls back to the shared
		/// documents folder. The chosen path replaces the text in txtSave.
		/// </summary>
		private void CmdSave_Activated(object sender, System.EventArgs e)
		{
			helpers h = new helpers();
			string UserDefined = "";
			cxmlini.GetSettings(h.XMLPath(), "settings", "save", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref UserDefined);
			string strMARCPath = h.SaveDialog(this.Window, "Save File", UserDefined, new string[] {"mrk", "mrc", "*.*"});
			this.txtSave.StringValue = strMARCPath;
		}

		/// <summary>
		/// Same pattern as the save button, using the "open" setting and filling txtSource.
		/// </summary>
		private void CmdOpen_Activated(object sender, System.EventArgs e)
		{
			helpers h = new helpers();
			string UserDefined = "";
			cxmlini.GetSettings(h.XMLPath(), "settings", "open", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref UserDefined);
			string strMARCPath = h.OpenDialog(this, "Open File", UserDefined, new string[] {"mrk", "mrc", "*.*"}, true);
			this.txtSource.StringValue = strMARCPath;
		}

		private void CmdClose_Activated(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Items are mapped by position to the same checkbox order that CmdProcess_Activated
		/// writes. Items past index 14 are ignored, and if there are fewer items the remaining
		/// boxes keep their state. Without a '|' no box changes at all. A non-numeric item,
		/// including one still carrying the "RDAHELPER\t" prefix, throws, which ends the loop with
		/// the earlier boxes already set.
		/// </summary>
		internal void PopulateRDAHelper(string str, bool brun)
		{
			helpers h = new helpers();
			try
			{
				if (str.IndexOf("|") > -1)
				{
					string[] itms = str.Split('|');
					for (int i = 0; i < itms.Length; i++)
					{
						// Any nonzero number counts as checked, so "2" turns its box on just as
						// "1" does.
						bool bVal = System.Convert.ToBoolean(System.Convert.ToInt32(itms[i]));
						switch (i)
						{
							case 0:
								if (bVal == true)
									ck336.State = NSCellStateValue.On;
								else
									ck336.State = NSCellStateValue.Off;
								break;
							case 1:
								if (bVal == true)
									ck337338.State = NSCellStateValue.On;
								else
									ck337338.State = NSCellStateValue.Off;
								break;
							case 2:
								if (bVal == true)
									ck344.State = NSCellStateValue.On;
								else
									ck344.State = NSCellStateValue.Off;
								break;
							case 3:
								if (bVal == true)
									ck345.State = NSCellStateValue.On;
								else
									ck345.State = NSCellStateValue.Off;
								break;
							case 4:
								if (bVal == true)
									ck346.State = NSCellStateValue.On;
								else
									ck346.State = NSCellStateValue.Off;
								break;
							case 5:
								if (bVal == true)
									ck347.State = NSCellStateValue.On;
								else
									ck347.State = NSCellStateValue.Off;
								break;
							case 6:
								if (bVal == true)
									ck380.State = NSCellStateValue.On;
								else
									ck380.State = NSCellStateValue.Off;
								break;
							case 7:
								if (bVal == true)
									ck381.State = NSCellStateValue.On;
								else
									ck381.State = NSCellStateValue.Off;
								break;
							case 8:
								if (bVal == true)
									ckQualifyingData.State = NSCellStateValue.On;
								else
									ckQualifyingData.State = NSCellStateValue.Off;
								break;
							case 9:
								if (bVal == true)
									ck040.State = NSCellStateValue.On;
								else
									ck040.State = NSCellStateValue.Off;
								break;
							case 10:
								if (bVal == true)
									ck260264.State = NSCellStateValue.On;
								else
									ck260264.State = NSCellStateValue.Off;
								break;
							case 11:
								if (bVal == true)
									ckDeleteGMD.State = NSCellStateValue.On;
								else
									ckDeleteGMD.State = NSCellStateValue.Off;
								break;
							case 12:
								if (bVal == true)
									ckCreateGMD.State = NSCellStateValue.On;
								else
									ckCreateGMD.State = NSCellStateValue.Off;
								break;
							case 13:
								if (bVal == true)
									ckAbbrev.State = NSCellStateValue.On;
								else
									ckAbbrev.State = NSCellStateValue.Off;
								break;
							case 14:
								if (bVal == true)
									ckalwaysUTF.State = NSCellStateValue.On;
								else
									ckalwaysUTF.State = NSCellStateValue.Off;
								break;
						}
					}
				}
				// In run mode the window is hidden and messages go to the editor's status text,
				// and processing happens at once.
				if (brun)
				{
					this.Window.IsVisible = false;
					this.SuppressMessages = true;
					this.CmdProcess_Activated(this, new EventArgs());
					this.Close();
				}
				else
				{
					// In edit mode IsTask is set so that pressing Process sends the edited string
					// back instead of converting records.
					this.IsTask = true;
					this.Window.Title = "Task Edit: RDA Helper";
					this.Window.Center();
					this.Window.IsVisible = true;
				}
			}
			catch (System.Exception err)
			{
				// This also catches exceptions thrown by CmdProcess_Activated in run mode and
				// shows the full exception text.
				h.MessageBox(this, err.ToString(), "RDA Task Process Error", false, false);
			}

		}
		#endregion 
		#region Shared...
		//strongly typed window accessor
		public new frmRDAHelper Window {
			get {
				// The nib's window object must be an frmRDAHelper, or this cast throws.
				return (frmRDAHelper)base.Window;
			}
		}
		#endregion
	}
}

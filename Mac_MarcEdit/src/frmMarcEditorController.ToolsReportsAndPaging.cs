/*
 * Menu and button handlers for the MARC editor window: text tools, material and ISSN reports,
 * closing the file, paging and the task menu. Most tools save the editor text to a temporary file
 * with SaveFile, hand that file to a meedit60 engine call that rewrites it and returns undo data,
 * and register the result with SetSpecialUndo. Reports read the saved text line by line, treat
 * lines starting with =LDR or =000 as the start of a new record, and classify records from fixed
 * character positions. Their results go to a results window or a jump list. Closing clears the
 * editor text, the page state and the record count, then starts a new log session; the paging
 * buttons read page numbers from txtFirstPage and txtLastPage and call JumpToPage.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Foundation;
using AppKit;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;

using Interfaces;


using meedit60;
using mengine60;
using check_url;

namespace Mac_MarcEdit
{
	public partial class frmMarcEditorController : NSWindowController, IHost
	{
 
		#region OnClickEvents
		// Handles all of the pass through commands from the editor window

		private void GetTextFromEditor(ref string sLine, ref string sLDR, NSTextView txtEdit)
		{
			// Both outputs are reset first, so with no selection they come back empty.
			sLine = "";
			sLDR = "";
			helpers clsH = new helpers();
			NSArray arr = txtEdit.SelectedRanges;
			NSString str = (NSString)txtEdit.Value;
			string Test = str.ToString();
			NSRange lineRange;
			lineRange = new NSRange(0, 0);
			string buffer = "";

			if (arr.Count > 0)
			{
				NSRange selectedRange;
				selectedRange = arr.GetItem<NSValue>(0).RangeValue;
				// The line is taken from the end of the first selection (location plus length), so
				// a selection spanning several lines returns its last line, including that line's
				// terminator.
				lineRange = str.LineRangeForRange(new NSRange(selectedRange.Location + selectedRange.Length, 0));
				buffer = str.ToString().Substring((int)lineRange.Location, (int)lineRange.Length);
				sLine = buffer;
				var CurRange = lineRange;
				// Walks backwards one line at a time, from the line before the caret's, until a
				// leader line is found (the first line of the text is the last one tested).
				while (CurRange.Location - 1 > 0)
				{
					CurRange = str.LineRangeForRange(new NSRange(CurRange.Location - 1, 0));
					string sLineTest = str.ToString().Substring((int)CurRange.Location, (int)CurRange.Length);
					if (sLineTest.StartsWith("=LDR") || sLineTest.StartsWith("=000"))
					{
						// Substring(6) drops the first six characters of the leader line, so sLDR
						// holds only the leader data that follows the tag.
						sLDR = sLineTest.Substring(6);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Each of these menu handlers passes a different mode keyword to EditControlField; only
		/// the edit entry passes true as the second argument.
		/// </summary>
		private void MnuEdit006Edit_Activated(object sender, EventArgs e)
		{
			EditControlField("edit", true);
		}

		private void MnuEdit006SR_Activated(object sender, EventArgs e)
		{
			EditControlField("sr");
		}

		private void MnuEdit006VM_Activated(object sender, EventArgs e)
		{
			EditControlField("vm");
		}

		private void MnuEdit006MM_Activated(object sender, EventArgs e)
		{
			EditControlField("mm");
		}

		private void MnuEdit006Score_Activated(object sender, EventArgs e)
		{
			EditControlField("score");
		}

		private void MnuEdit006ER_Activated(object sender, EventArgs e)
		{
			EditControlField("er");
		}

		private void MnuEdit006CartoR_Activated(object sender, EventArgs e)
		{
			EditControlField("cartor");
		}

		private void MnuEdit006CR_Activated(object sender, EventArgs e)
		{
			EditControlField("cr");
		}

		private void MnuEdit006Book_Activated(object sender, EventArgs e)
		{
			EditControlField("book");
		}

		//normalize microlif
		private void MnuToolsNormalizeMicrolif_Activated(object sender, EventArgs e)
		{
			// The editor text is saved to a fresh temp file, and the engine works on that file.
			// The path is passed by ref, and whatever it holds afterward goes to SetSpecialUndo
			// together with the returned undo data.
			helpers clsH = new helpers();
			string MyTempFile = "";
			MyTempFile = clsH.GenerateTempFile();

			//save file
			SaveFile(MyTempFile, true, false);

			//func
			meedit60.meedit60 clsMeEdit = new meedit60.meedit60();
			clsMeEdit.FileEncoding = pEncoding;
			string strUndoData = "";
			strUndoData = clsMeEdit.NormalizeMicrolif(ref MyTempFile);

			// An empty or whitespace-only return means there is nothing to undo, so no undo entry
			// is made; the message is shown either way.
			if (strUndoData.Trim().Length > 0)
			{
				clsH.SetSpecialUndo(this, 1, strUndoData, MyTempFile);
			}

			//undo
			//display results
			clsH.MessageBox(this, "Data File has been Normalized.", "Fix Mnemonic Structure");
		}

		private void MnuToolsRemoveEmptyFields_Subfields_Activated(object sender, EventArgs e)
		{
			helpers clsH = new helpers();
			string MyTempFile = "";
			MyTempFile = clsH.GenerateTempFile();

			//save file
			SaveFile(MyTempFile, true, false);

			//func
			meedit60.meedit60 clsMeEdit = new meedit60.meedit60();
			clsMeEdit.FileEncoding = pEncoding;
			string strUndoData = "";
			int recordsCount = 0;
			// recordsCount comes back through ref with the number of removals. It serves as both
			// the undo count and the figure in the message.
			strUndoData = clsMeEdit.RemoveEmptyField_Subfield(ref MyTempFile,ref recordsCount);
			// Undo is registered only when the count is positive and the undo data is nonblank.
			if (recordsCount > 0 && strUndoData.Trim().Length > 0)
			{
				clsH.SetSpecialUndo(this, recordsCount, strUndoData, MyTempFile);
			}

			//display results
			clsH.MessageBox(this, "Process identified " + recordsCount.ToString() + " removals.", "Fix Mnemonic Structure");

		}
		//normalize lc
		private void MnuToolsNormalizeLC_Activated(object sender, EventArgs e)
		{
			helpers clsH = new helpers();
			string MyTempFile = "";
			MyTempFile = clsH.GenerateTempFile();

			//save file
			SaveFile(MyTempFile, true, false);
			//func
			meedit60.meedit60 clsMeEdit = new meedit60.meedit60();
			clsMeEdit.FileEncoding = pEncoding;
			string strUndoData = "";
			strUndoData = clsMeEdit.NormalizeLC(ref MyTempFile);

			//undo
			if (strUndoData.Trim().Length > 0)
			{
				// As in the microlif normalization, the undo count is fixed at 1.
				clsH.SetSpecialUndo(this, 1, strUndoData, MyTempFile);
			}

			//display results
			clsH.MessageBox(this, "Data File has been Normalized.", "Fix Mnemonic Structure");
		}

		//validate headings
		private void MnuReportsValidateHeadings_Activated(object sender, EventArgs e)
		{
			// Unlike the other dialog openers here, this one loads its window and calls LoadForm
			// with this editor before centering and showing it.
			var cvh = new frmValidateHeadingsController();
			cvh.LoadWindow();
			cvh.LoadForm(this);
			cvh.Window.Center();
			cvh.ShowWindow(this);
			
		}

		//compile file
		private void MnuFileCompileToUTF8_Activated(object sender, EventArgs e)
		{
			// The two compile handlers differ only in the code they pass to CompileFile: 3 from
			// the UTF-8 item and 2 from the MARC-8 item.
			CompileFile(3);
		}

		private void MnuFileCompileToMARC8_Activated(object sender, EventArgs e)
		{
			CompileFile(2);
		}
		//build a new field
		private void MnuToolsBuildNewField_Activated(object sender, EventArgs e)
		{
			// The dialog is given a reference back to this editor through MarcEditor_Window.
			var cnf = new frmBuildNewFieldController();
			cnf.MarcEditor_Window = this;
			cnf.Window.Center();
			cnf.ShowWindow(this);
		}
		private void MnuEditShortcutsMarkRecords_Activated(object sender, EventArgs e)
		{
			MarkRecords();
		}
		private void MarkRecords()
		{
			// The saved text is copied line by line into OutputFile with a numbered comment line
			// before each leader, and OutputFile then becomes the editor content through the
			// special undo.
			helpers clsHelpers = new helpers();
			string MyTempFile = clsHelpers.GenerateTempFile();
			string OutputFile = clsHelpers.GenerateTempFile();

			SaveFile(MyTempFile, true, false);

			// Both streams use EditorEncoding, and encoding detection is turned off, so the bytes
			// are read exactly as SaveFile wrote them.
			StreamReader input = new StreamReader(MyTempFile, EditorEncoding, false);
			StreamWriter writer = new StreamWriter(OutputFile, false, EditorEncoding);

			int intRecordCount = 0;
			string Rec = "";
			string TestLine = "";
			bool bMarked = false;
			// The loop keeps going after the last line if that line was nonblank. On that extra
			// pass ReadLine returns null, which becomes "", so the else branch runs and flushes
			// the final record.
			while (input.Peek() > -1 || TestLine.Trim().Length > 0)
			{
				TestLine = input.ReadLine() ?? "";

				if (TestLine.Trim().Length > 0)
				{
					if (TestLine.StartsWith("=LDR"))
					{
						intRecordCount++;
						// Each leader gets a comment line and a blank line in front of it; for
						// example, the second leader is written as "# Record Number: 2", a blank
						// line, then the =LDR line.
						TestLine = "# Record Number: " + intRecordCount.ToString() + Environment.NewLine + Environment.NewLine + TestLine;
						bMarked = true;
					}
					Rec = Rec + TestLine + Environment.NewLine;
				}
				else if (TestLine.Trim().Length == 0 || input.Peek() == -1)
				{
					// Rec already ends in a newline, so WriteLine leaves a blank line after each
					// record; every further blank input line writes one more empty line.
					writer.WriteLine(Rec);
					Rec = "";
				}
			}
			input.Close();
			writer.Close();

			// Undo is registered only when at least one leader was seen; otherwise the output file
			// is left unused. MyTempFile is the undo copy.
			if (bMarked)
			{
				clsHelpers.SetSpecialUndo(this, 1, MyTempFile, OutputFile);
			}
			clsHelpers.MessageBox(this, "Records have been marked.  Marked data has been created as comments and will not be present when compiling records back to MARC.", "Mark Records");
		}

		//generate control numbers
		private void MnuToolsGenerateControlNumbers_Activated(object sender, EventArgs e)
		{
			var fr = new frmGenerateControlNumberController();
			fr.MarcEditor_Window = this;
			fr.Window.Center();
			fr.ShowWindow(this);
		}
		
		//close a file
		private void MnuFileClose_Activated(object sender, EventArgs e)
		{
			helpers clsHelpers = new helpers();
			// txt_change marks unsaved edits; when it is false, the editor is cleared without
			// asking.
			if (txt_change)
			{
				NSAlert nsNew = new NSAlert();
				nsNew.AlertStyle = NSAlertStyle.Informational;

				
				nsNew.MessageText = "There is unsaved content in the MarcEditor.";
				
				nsNew.AddButton("Save");
				nsNew.AddButton("Cancel");
				nsNew.AddButton("Close");

				long intVal = nsNew.RunSheetModal(this.Window);
				// RunSheetModal returns 1000 for the first button added, so subtracting 1000 maps
				// Save, Cancel and Close to 0, 1 and 2.
				long nextVal = intVal - 1000;

				// Any other response is treated like Cancel, and nothing is changed.
				if ((nextVal) > 2)
					return;
				switch (nextVal)
				{
					case 0:
						// Clearing follows only a save that completed; a cancelled Save As
						// leaves the text unsaved, and it is kept.
						MnuFileSave_Activated(this, new EventArgs());
						if (this.txt_change)
							return;
						this.EditForm.Value = "";
						this.txt_change = false;
						this.MaxPage = 0;
						this.TotalRecords = 0;
						this.Page_Table.Clear();
						CreateNewLogSession();
						break;
					case 1:
						return;
					case 2:
						// Close throws away the edits and performs the same reset as after a
						// successful save, without saving first.
						this.EditForm.Value = "";
						this.MaxPage = 0;
						this.TotalRecords = 0;
						this.Page_Table.Clear();
						this.txt_change = false;
						CreateNewLogSession();
						break;
				}
			}
			else
			{
				// Every path that closes performs the same reset: it clears the text, the change
				// flag, MaxPage, TotalRecords and Page_Table, then starts a new log session.
				this.EditForm.Value = "";
				this.txt_change = false;
				this.MaxPage = 0;
				this.TotalRecords = 0;
				this.Page_Table.Clear();
				CreateNewLogSession();
			}
		}

		private void CreateNewLogSession()
		{
			// The method does anything only when bRunLogging is set. Any exception is swallowed,
			// so a failure partway leaves logging in whatever state it had reached.
			helpers _h = new helpers();
			try
			{
                if (this.bRunLogging)
                {
                    if (this.logfilehandler != null)
                    {
                        // The file name is read from the writer's underlying FileStream before
                        // Close, because the size check after closing needs it.
                        string filename = ((FileStream)this.logfilehandler.BaseStream).Name;
                        this.logfilehandler.Close();
                        // A log that received no bytes is deleted rather than kept.
                        if (new FileInfo(filename).Length == 0)
                            File.Delete(filename);
                        string logPath = "";
                        // GetSettings fills logPath by ref from the logging_editor_path setting,
                        // with LogDataPath as the fallback; GenerateLogFile then picks a new file
                        // in that folder, which is opened for writing with pEncoding.
                        cxmlini.GetSettings(_h.XMLPath(), "settings", "logging_editor_path", _h.LogDataPath(), ref logPath);
                        string _newFileName = _h.GenerateLogFile(logPath);
                        this.logfilehandler = new StreamWriter(_newFileName, false, this.pEncoding);
                    }
                    else
                    {
                        string logPath = "";
                        cxmlini.GetSettings(_h.XMLPath(), "settings", "logging_editor_path", _h.LogDataPath(), ref logPath);
                        string sNewFile = _h.GenerateLogFile(logPath);
                        this.logfilehandler = new StreamWriter(sNewFile, false, this.pEncoding);
                    }
                }
			}
			catch
			{ }
		 }

		private void MnuToolsGenerateCallNumbers_Activated(object sender, EventArgs e)
		{
 			var cls = new frmOCLCClassifyController();
			cls.MarcEditor_Window = this;
			cls.Window.Center();
			cls.ShowWindow(this);
		}

		private void MnuToolsBuildLinks_Activated(object sender, EventArgs e)
		{
            var cls = new frmBuildLinksController();
			cls.MarcEditor_Window = this;
			cls.Window.Center();
			cls.ShowWindow(this);
		}

		private void MnuReportsValidateISSN_Activated(object sender, EventArgs e)
		{
			// Failures are collected per record in htFailed, keyed "Record #" plus the record
			// number padded to seven digits; each value holds the failing strings, one per
			// tab-indented line.
			helpers clsH = new helpers();
			Hashtable htFailed = new Hashtable();
			string sField = clsH.InputBox(this.Window, "ISSN Field Selection", "Enter ISSN field (example: 022) or a Field and Subfield combination (example: 022$a)", "");
			if (string.IsNullOrEmpty(sField))
				return;
			int intRecordCount = 0;
			string sMytemp = "";
			string sData = "";
			string sSFlds = "";
			// For "022$a", Substring(4) gives "a" and the tag becomes "022". Input without "$"
			// keeps the whole entry as the tag and tests subfields a and z.
			if (sField.IndexOf("$") > -1)
			{
				sSFlds = sField.Substring(4);
				sField = sField.Substring(0, 3);
			}
			sMytemp = clsH.GenerateTempFile();
			SaveFile(sMytemp, false, false, true);
			StreamReader iinput = new StreamReader(sMytemp, pEncoding);
			while (iinput.Peek() > -1)
			{
				sData = iinput.ReadLine();
				if (sData.Trim().Length != 0)
				{
					// A leader line raises the record counter, so each field line belongs to the
					// most recent leader; a field line before any leader is filed under record 0.
					if (sData.Substring(0, 4).ToLower() == "=ldr" || sData.Substring(0, 4).ToLower() == "=000")
					{
						intRecordCount += 1;
					}
					else if (sData.Substring(0, 4) == "=" + sField)
					{
						// The skip is the length of "=" plus the tag, plus five; for a
						// three-character tag the data starts at index 9. Each piece produced by
						// splitting on "$" then begins with its subfield code.
						string[] sFlds = sData.Substring(("=" + sField).Length + 5).Split("$".ToCharArray());
						foreach (string sFld in sFlds)
						{
							// When a subfield was entered, only that subfield is tested. Each
							// branch breaks after the first tested value, so at most one value per
							// field line is checked.
							if (sSFlds.Length > 0)
							{
								if (!sFld.StartsWith(sSFlds))
									continue;
								// Substring(1) drops the subfield code, and only the text before
								// the first space is tested; for example, "a1234-5678 (print)"
								// gives "1234-5678".
								string sString = sFld.Substring(1).Trim();
								if (sString.IndexOf(" ") > -1)
								{
									sString = sString.Substring(0, sString.IndexOf(" "));
								}
								// An ISSN has eight characters; longer numbers are ISBNs.
								if (sString.Replace("-", "").Length == 8 && check_url.isbn.TryValidate(sString))
								{
									break;
								}
								else
								{
									// A second failure in the same record is appended on a new
									// tab-indented line under the existing key.
									if (htFailed.ContainsKey("Record #" + intRecordCount.ToString().PadLeft(7, '0')))
									{
										htFailed["Record #" + intRecordCount.ToString().PadLeft(7, '0')] = htFailed["Record #" + intRecordCount.ToString().PadLeft(7, '0')] + Environment.NewLine + "\t" + sString;
										break;
									}
									htFailed.Add("Record #" + intRecordCount.ToString().PadLeft(7, '0'), "\t" + sString);
									break;
								}
							}
							else if (sFld.StartsWith("a") || sFld.StartsWith("z"))
							{
								string sString = sFld.Substring(1).Trim();
								if (sString.IndexOf(" ") > -1)
								{
									sString = sString.Substring(0, sString.IndexOf(" "));
								}
								// An ISSN has eight characters; longer numbers are ISBNs.
								if (sString.Replace("-", "").Length == 8 && check_url.isbn.TryValidate(sString))
								{
									break;
								}
								else
								{
									if (htFailed.ContainsKey("Record #" + intRecordCount.ToString().PadLeft(7, '0')))
									{
										htFailed["Record #" + intRecordCount.ToString().PadLeft(7, '0')] = htFailed["Record #" + intRecordCount.ToString().PadLeft(7, '0')] + Environment.NewLine + "\t" + sString;
										break;
									}
									htFailed.Add("Record #" + intRecordCount.ToString().PadLeft(7, '0'), "\t" + sString);
									break;
								}
							}
						}
					}
				}
			}
			iinput.Close();
			if (htFailed.Count > 0)
			{
				frmResultsController frmNew = new frmResultsController();
				string sReport = "ISSNs failing Validation:" + Environment.NewLine + Environment.NewLine;
		        object[] keys = new object[htFailed.Count];
                htFailed.Keys.CopyTo(keys, 0);
                Array.Sort(keys);
                foreach (object k in keys)
				{
                    // The regex turns the zero padding into a space, for example "Record #0000012"
                    // becomes "Record # 12". The padding lets the plain string sort put records in
                    // numeric order.
                    sReport += System.Text.RegularExpressions.Regex.Replace(k.ToString(), "#0+", "# ") + Environment.NewLine + htFailed[k.ToString()] + Environment.NewLine + Environment.NewLine;
				}
                
				frmNew.Window.Center();
				frmNew.ShowWindow(this);
				frmNew.LoadResultsScreen(sReport, frmResultsController.LOAD_TYPE.message_type);
				
			}
			else
			{
				clsH.MessageBox(this, "All ISSN data validates.", "Validation Process Completed");
			}
		}

		private void CmdPrevious_Activated(object sender, EventArgs e)
		{
			// txtFirstPage holds the current page number, and Previous does nothing on page 1.
			if (System.Convert.ToInt32(this.txtFirstPage.StringValue) > 1)
			{
				this.JumpToPage(System.Convert.ToInt32(this.txtFirstPage.StringValue) - 1);
			}
		}

		private void MnuToolsGenerateMARCfromURL_Activated(object sender, EventArgs e)
		{
			// Each URL is harvested and the result is appended to the current editor text rather
			// than replacing it.
			helpers clsH = new helpers();
			string sFile = "";
			string sPrompt = "Enter URL to website.";
			string sTitle = "Process URL";
			string sXSLTFile = "";
			cxmlini.GetSettings(clsH.XMLPath(), "xslt", "marcxml", "", ref sXSLTFile);
			// The marcxml XSLT from the settings is used only when it is set and the file exists;
			// otherwise MARC21slim2Mnemonic.xsl in XSLTPath is used.
			if (sXSLTFile.Trim() == "" || !System.IO.File.Exists(sXSLTFile))
			{
				sXSLTFile = clsH.XSLTPath() + "MARC21slim2Mnemonic.xsl";
			}
			sFile = clsH.InputBox(this.Window, sTitle, sPrompt, "");
			if (!string.IsNullOrEmpty(sFile))
			{
				// If the entry names an existing file, each nonblank line of that file is
				// harvested as its own URL.
				if (!System.IO.File.Exists(sFile))
				{
					meedit60.meedit60 MEEngine = new meedit60.meedit60();
					MEEngine.FileEncoding = pEncoding;
					sFile = MEEngine.HarvestfURL(sFile);
                    // Harvested text containing the MARC21 slim namespace is converted to mnemonic
                    // text through the XSLT; any other text is appended exactly as returned.
                    if(IsMARCXML(sFile))
					{
						int intCount = 0;
                        var m = new mengine60.mengine60();
                        sFile = m.ReadMARCXMLStreamtoMnemonic(sFile, sXSLTFile, false, out intCount, 1);
					}
					this.EditForm.Value = this.EditForm.Value + sFile;
					this.txt_change = true;	
				}
				else
				{
					StreamReader sFileInput = new StreamReader(sFile);
					string sData = "";
					while (sFileInput.Peek() > -1)
					{
						sData = sFileInput.ReadLine();
						if (sData.Trim().Length > 0)
						{
							meedit60.meedit60 MEEngine = new meedit60.meedit60();
                            MEEngine.FileEncoding = pEncoding;
							sFile = MEEngine.HarvestfURL(sData);
                            if(IsMARCXML(sFile))
							{
                                mengine60.mengine60 mketxt = clsH.CreateMARCEngine();
								int intCount = 0;
                                sFile = mketxt.ReadMARCXMLStreamtoMnemonic(sFile, sXSLTFile, false, out intCount, 1);
							}
							this.EditForm.Value = this.EditForm.Value + sFile;
							this.txt_change = true;
						}
					}
					sFileInput.Close();
				}

				// The message is shown whenever an entry was given, even if nothing was appended.
				clsH.MessageBox(this, "Record has been generated.", "Generate MARC");
			}
		}
		private bool IsMARCXML(string s)
		{
			// This is a plain substring test for the namespace URI anywhere in the text; the text
			// is not parsed as XML.
			if (s.IndexOf("http://www.loc.gov/MARC21/slim") > -1)
			{
				return true;
			}
			return false;
		}
		private void MnuToolsRDAHelper_Activated(object sender, EventArgs e)
		{
			var cls = new frmRDAHelperController();
			cls.MarcEditor_Window = this;
			cls.Window.Center();
			cls.ShowWindow(this);
		}

		private void CmdNext_Activated(object sender, EventArgs e)
		{
			// Next compares the two page fields as strings and stops once the current page equals
			// the last page.
			if (this.txtFirstPage.StringValue != this.txtLastPage.StringValue)
			{
				this.JumpToPage(System.Convert.ToInt32(this.txtFirstPage.StringValue) + 1);
			}
		}

		internal void ReloadTasks()
		{
			// Rebuilds the task menu from the tasks file.
			this.LoadTaskMenu();
		}

		private void CmdLast_Activated(object sender, EventArgs e)
		{
			this.JumpToPage(System.Convert.ToInt32(this.txtLastPage.StringValue));
		}

		private void CmdFirst_Activated(object sender, EventArgs e)
		{
			this.JumpToPage(1);
		}
		private void LoadTaskMenu()
		{
			// mnuTaskMenu is emptied and rebuilt from _tasks.txt in the task data folder. Each
			// tab-separated line gives a display name in column 0 and a task file in column 1.
			helpers clsH = new helpers();
			mnuTaskMenu.RemoveAllItems();
			if (File.Exists(clsH.TaskDataPath(false) + "_tasks.txt"))
			{
				// Any exception stops reading silently, and items already added stay in the menu.
				try
				{
					StreamReader oRead = new StreamReader(clsH.TaskDataPath(false) + "_tasks.txt", System.Text.Encoding.UTF8);
					string sLine = "";
					string[] Tasks;
					string FilePath = "";

					while (oRead.Peek() > -1)
					{
						sLine = oRead.ReadLine();
						if (sLine.Trim().Length > 0)
						{
							Tasks = sLine.Split("\t".ToCharArray());
							// When a line has more than 15 tab-separated columns, the label is the
							// first 12 characters of column 0 followed by "..."; otherwise column
							// 0 is used as is.
							if (Tasks.Length > 15)
							{
								sLine = Tasks[0].Substring(0, 12) + "...";
							}
							else
							{
								sLine = Tasks[0];
							}
							FilePath = Tasks[1];

							// For a rooted path, only the file name is kept and joined to the task
							// data folder. A relative path is appended to that folder as given.
							if (System.IO.Path.IsPathRooted(FilePath))
							{
								FilePath = clsH.TaskDataPath(false) + System.IO.Path.GetFileName(FilePath);
							}
							else
							{
								FilePath = clsH.TaskDataPath(false) + FilePath;
							}

							// An entry whose task file is missing gets no menu item.
							if (File.Exists(FilePath))
							{
								NSMenuItem menuItem = new NSMenuItem(sLine);
								// The tooltip stores the raw column 1 value, and
								// TaskMenu_Activated later passes it to RunTask.
								menuItem.ToolTip = Tasks[1];
								menuItem.Activated += TaskMenu_Activated;
								mnuTaskMenu.AddItem(menuItem);
							}
						}
					}
					oRead.Close();
				}
				catch
				{ }
			}
		}

		private void TaskMenu_Activated(object sender, EventArgs e)
		{
			helpers clsH = new helpers();
			// The task path is read back from the clicked item's tooltip, and the editor is marked
			// as changed after RunTask returns.
			string TaskFile = ((NSMenuItem)sender).ToolTip;
			RunTask(TaskFile);
			txt_change = true;	
		}

		private void MnuToolsManageTasks_Activated(object sender, EventArgs e)
		{
			var frm = new frmTaskManagerController();
			frm.MarcEditor_Window = this;
			frm.Window.Center();
			frm.ShowWindow(this);

		}

		private void MnuReportsMaterialTypeComputerFiles_Activated(object sender, EventArgs e)
		{
			FindMaterial("Computers");
		}

		private void MnuReportsMaterialTypesVisualMaterials_Activated(object sender, EventArgs e)
		{
			FindMaterial("Visual");
		}

		private void MnuReportsMaterialTypesSoundRecordings_Activated(object sender, EventArgs e)
		{
			FindMaterial("Sound");
		}
		private void MnuReportsMaterialTypesScores_Activated(object sender, EventArgs e)
		{
			FindMaterial("Scores");
		}
		private void MnuReportsMaterialTypesMixMaterials_Activated(object sender, EventArgs e)
		{
			FindMaterial("Mixed");
		}
		private void MnuReportsMaterialTypesMaps_Activated(object sender, EventArgs e)
		{
			FindMaterial("Maps");
		}
		private void MnuReportsMaterialTypeContinuingResources_Activated(object sender, EventArgs e)
		{
			FindMaterial("Continuing");
		}
		
		private void FindMaterial(string sMaterialType)
		{
			// Each record is counted through its leader. When the leader's type code maps to the
			// requested category, a Find_Enum with the leader line and the record number is added
			// for the jump list.
			helpers clsH = new helpers();
			string MyTempFile = clsH.GenerateTempFile();
			string OutputFile = clsH.GenerateTempFile();
			SaveFile(MyTempFile, true, false);
			StreamReader input = new StreamReader(MyTempFile, pEncoding, false);
			StreamWriter writer = new StreamWriter(OutputFile, false, pEncoding);

			string TestLine = "";
			int intRecordLn = 0;
			string strBibLevel = "";

			frmJumpListController frmNew = new frmJumpListController();
			System.Collections.ArrayList sLines = new System.Collections.ArrayList();
			while (input.Peek() > -1)
			{
				TestLine = input.ReadLine();
				if (TestLine.Trim().Length != 0)
				{
					if (TestLine.Substring(0, 4).ToLower() == "=ldr" || TestLine.Substring(0, 4).ToLower() == "=000")
					{
						intRecordLn += 1;
						// Indexes 12 and 13 of the line are leader positions 06 and 07 (type of
						// record and bibliographic level), because the line starts with a
						// six-character prefix.
						string MatType = TestLine.Substring(12, 1);
						strBibLevel = TestLine.Substring(13, 1);
						switch (MatType.ToLower())
						{
							case "a":
							case "t":
								// For type codes a and t, bibliographic level a, c, d or m counts
								// as Books, and any other level counts as Continuing.
								Regex r = new Regex("[acdm]");
								if (r.IsMatch(strBibLevel))
								{
									// sMaterialType is compared in lowercase, so "Books" from the
									// menu matches "books".
									if (sMaterialType.ToLower() == "books")
									{
										meedit60.meedit60.Find_Enum fe = new meedit60.meedit60.Find_Enum();
										fe.found_line = TestLine;
										fe.record_number = intRecordLn;
										sLines.Add(fe);
									}
								}
								else
								{
									if (sMaterialType.ToLower() == "continuing")
									{
										meedit60.meedit60.Find_Enum fe = new meedit60.meedit60.Find_Enum();
										fe.found_line = TestLine;
										fe.record_number = intRecordLn;
										sLines.Add(fe);
									}
								}
								break;
							case "g":
							case "k":
							case "o":
							case "r":
								if (sMaterialType.ToLower() == "visual")
								{
									meedit60.meedit60.Find_Enum fe = new meedit60.meedit60.Find_Enum();
									fe.found_line = TestLine;
									fe.record_number = intRecordLn;
									sLines.Add(fe);
								}
								break;
							case "p":
								if (sMaterialType.ToLower() == "mixed")
								{
									meedit60.meedit60.Find_Enum fe = new meedit60.meedit60.Find_Enum();
									fe.found_line = TestLine;
									fe.record_number = intRecordLn;
									sLines.Add(fe);
								}
								break;
							case "e":
							case "f":
								if (sMaterialType.ToLower() == "maps")
								{
									meedit60.meedit60.Find_Enum fe = new meedit60.meedit60.Find_Enum();
									fe.found_line = TestLine;
									fe.record_number = intRecordLn;
									sLines.Add(fe);
								}
								break;
							case "c":
							case "d":
								if (sMaterialType.ToLower() == "scores")
								{
									meedit60.meedit60.Find_Enum fe = new meedit60.meedit60.Find_Enum();
									fe.found_line = TestLine;
									fe.record_number = intRecordLn;
									sLines.Add(fe);
								}
								break;
							case "i":
							case "j":
								if (sMaterialType.ToLower() == "sound")
								{
									meedit60.meedit60.Find_Enum fe = new meedit60.meedit60.Find_Enum();
									fe.found_line = TestLine;
									fe.record_number = intRecordLn;
									sLines.Add(fe);
								}
								break;
							case "m":
								if (sMaterialType.ToLower() == "computers")
								{
									meedit60.meedit60.Find_Enum fe = new meedit60.meedit60.Find_Enum();
									fe.found_line = TestLine;
									fe.record_number = intRecordLn;
									sLines.Add(fe);
								}
								break;
						}						
					}
				}
			}
			input.Close();
			writer.Close();
			// With no match, only a message is shown; otherwise the collected list is handed to
			// the jump list window.
			if (sLines.Count > 0)
			{
				frmNew.MarcEditor_Window = this;
				frmNew.enums = sLines;
				frmNew.Window.Center();
				frmNew.ShowWindow(this);

			}
			else
			{
				clsH.MessageBox(this, "No items found.", "Material Report Generation");
			}			
		}

		private void MnuToolsEditIndicators_Activated(object sender, EventArgs e)
		{
			var frm = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.edit_indicators);
			frm.Window.Center();
			frm.MarcEditor_Window = this;
			frm.ShowWindow(this);
		}

		private void MnuReportsMaterialTypeBooks_Activated(object sender, EventArgs e)
		{
			FindMaterial("Books");
		}

		private void MnuReportsMaterialTypesGenerateReport_Activated(object sender, EventArgs e)
		{
			// Records are counted per category using the same leader mapping as FindMaterial. A
			// form-of-item breakdown is tallied per category in htMedia, keyed as the category
			// name, an underscore and the form name.
			helpers clsH = new helpers();
			System.Collections.Hashtable htCounts = new Hashtable();
			System.Collections.Hashtable htMedia = new Hashtable();

			htCounts.Add("Books", 0);
			htCounts.Add("Continuing Resources", 0);
			htCounts.Add("Visual Materials", 0);
			htCounts.Add("Mixed Materials", 0);
			htCounts.Add("Maps", 0);
			htCounts.Add("Scores", 0);
			htCounts.Add("Sound Recordings", 0);
			htCounts.Add("Computer Files", 0);
			string MyTempFile = "";
			string TestLine = "";
			string MatType = "";
			string strBibLevel = "";
			bool bFound = false;

			MyTempFile = clsH.GenerateTempFile();
			SaveFile(MyTempFile, false, false, true);
			StreamReader input = new StreamReader(MyTempFile, pEncoding);

			while (input.Peek() > -1)
			{
				TestLine = input.ReadLine();
				if (TestLine.Trim().Length != 0)
				{
					if (TestLine.Substring(0, 4).ToLower() == "=ldr" || TestLine.Substring(0, 4).ToLower() == "=000")
					{
						// MatType is overwritten with the category label for the next lines of the
						// same record; an unmapped type code leaves it as the raw letter.
						MatType = TestLine.Substring(12, 1);
						strBibLevel = TestLine.Substring(13, 1);
						// bFound is reset for each record, so a 245 $h is used only when the
						// record's 008 gave no recognized form code.
						bFound = false;

						switch (MatType.ToLower())
						{
							case "a":
							case "t":
								Regex r = new Regex("[acdm]");
								if (r.IsMatch(strBibLevel))
								{
									htCounts["Books"] = (int)htCounts["Books"] + 1;
									MatType = "Books";
								}
								else
								{
									htCounts["Continuing Resources"] = (int)htCounts["Continuing Resources"] + 1;
									MatType = "Continuing Resources";
								}
								break;
							case "g":
							case "k":
							case "o":
							case "r":
								htCounts["Visual Materials"] = (int)htCounts["Visual Materials"] + 1;
								MatType = "Visual Materials";
								break;
							case "p":
								htCounts["Mixed Materials"] = (int)htCounts["Mixed Materials"] + 1;
								MatType = "Mixed Materials";
								break;
							case "e":
							case "f":
								htCounts["Maps"] = (int)htCounts["Maps"] + 1;
								MatType = "Maps";
								break;
							case "c":
							case "d":
								htCounts["Scores"] = (int)htCounts["Scores"] + 1;
								MatType = "Scores";
								break;
							case "i":
							case "j":
								htCounts["Sound Recordings"] = (int)htCounts["Sound Recordings"] + 1;
								MatType = "Sound Recordings";
								break;
							case "m":
								htCounts["Computer Files"] = (int)htCounts["Computer Files"] + 1;
								MatType = "Computer Files";
								break;
						}
					}
					else
					{
						if (TestLine.Substring(0, 4) == "=008")
						{
							string sMedia = "";
							// The form of item is at 008 position 23 (index 29 in the line) for
							// most types and at position 29 (index 35) for maps and visual
							// materials.
							if (MatType == "Maps" || MatType == "Visual Materials")
							{
								sMedia = TestLine.Substring(35, 1);
							}
							else
							{
								sMedia = TestLine.Substring(29, 1);
							}

							switch (sMedia.ToLower())
							{
								case "a":
									sMedia = "Microfilm";
									break;
								case "b":
									sMedia = "Microform";
									break;
								case "c":
									sMedia = "Microopaque";
									break;
								case "d":
									sMedia = "Large Print";
									break;
								case "f":
									sMedia = "Brailie";
									break;
								case "o":
									sMedia = "Online";
									break;
								case "q":
									sMedia = "Direct Electronic";
									break;
								case "r":
									sMedia = "Regular Print Reproduction";
									break;
								case "s":
									sMedia = "Electronic";
									break;
								default:
									sMedia = "";
									break;
							}

							// An unrecognized code adds no tally and leaves bFound false, so the
							// record's 245 $h can still be used.
							if (sMedia != "")
							{
								bFound = true;
								if (!htMedia.ContainsKey(MatType + "_" + sMedia))
								{
									htMedia.Add(MatType + "_" + sMedia, 1);
								}
								else
								{
									htMedia[MatType + "_" + sMedia] = (int)htMedia[MatType + "_" + sMedia] + 1;
								}
							}
						}
						else if (TestLine.Substring(0, 4) == "=245")
						{
							string sMedia = "";
							if (!bFound)
							{
								if (TestLine.IndexOf("$h") > -1)
								{
									foreach (string s in TestLine.Split("$".ToCharArray()))
									{
										if (s.StartsWith("h"))
										{
											// Brackets are removed and trailing spaces, slashes,
											// periods, colons and semicolons are trimmed before
											// the first letter is capitalized; for example,
											// "[electronic resource] /" becomes "Electronic
											// resource".
											sMedia = s.Substring(1).Replace("[", "").Replace("]", "").TrimEnd(" /.:;".ToCharArray());
											sMedia = sMedia.Substring(0, 1).ToUpper() + sMedia.Substring(1);
											break;
										}
									}
									// This tally is made whenever the line contains "$h", keyed by
									// the current category.
									if (!htMedia.ContainsKey(MatType + "_" + sMedia))
									{
										htMedia.Add(MatType + "_" + sMedia, 1);
									}
									else
									{
										htMedia[MatType + "_" + sMedia] = (int)htMedia[MatType + "_" + sMedia] + 1;
									}
								}
							}
						}
					}

				}
			}
			input.Close();

			frmResultsController frmR = new frmResultsController();
			string sDisplay = "Material Type Report Results" + Environment.NewLine + Environment.NewLine;
			string[] keysH = new string[htCounts.Count];
			string[] keysM = new string[htMedia.Count];
			htCounts.Keys.CopyTo(keysH, 0);
			htMedia.Keys.CopyTo(keysM, 0);
			// Both key lists are sorted alphabetically, so categories and their forms appear in
			// name order.
			Array.Sort(keysM);
			Array.Sort(keysH);
			foreach (string k in keysH)
			{
				// Categories with a zero count are left out of the report.
				if ((int)htCounts[k] > 0)
				{
					sDisplay = sDisplay + k + ": " + Convert.ToString((int)htCounts[k]) + Environment.NewLine;
					foreach (string m in keysM)
					{
						// A media key is listed under a category when it starts with the category
						// name; the name and underscore are cut off for display, so "Maps_Online"
						// with 3 prints as a tab, then "Online: 3".
						if (m.StartsWith(k))
						{
							sDisplay = sDisplay + "\t" + m.Substring(k.Length + 1) + ": " + Convert.ToString((int)htMedia[m]) + Environment.NewLine;
						}
					}
				}
			}
			frmR.Window.Center();
			frmR.ShowWindow(this);
			frmR.LoadResultsScreen(sDisplay, frmResultsController.LOAD_TYPE.message_type);
			

		}
		#endregion //end onclick events region

	}
}

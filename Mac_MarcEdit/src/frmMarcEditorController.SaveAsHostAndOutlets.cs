/*
 * Saves the editor's MARC records to disk and supplies the host-side file helpers of
 * Interfaces.IHost. The Save As menu handler brackets SaveAsLogic between StopTimer/StartTimer and
 * deletes the auto-backup afterwards. SaveAsLogic picks the target path. For .mrc and .xml targets
 * it first writes mnemonic text to a temp file, then converts that file with the MARC engine. When
 * the document is paged (File_Positions non-empty), the full file is rebuilt from Loaded_File or
 * gModFile through Consolidate_TempFiles; otherwise SaveFile writes the editor text. Both methods
 * share and reset the paging counters, txt_change, gModFile and Loaded_File. The remaining members
 * are thin stream wrappers and the Interface Builder outlets.
 */
using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmMarcEditorController : NSWindowController, Interfaces.IHost
	{

#region Events
        
        // Mac_MarcEditor menu items

		private void MnuFileSaveAs_Activated(object sender, System.EventArgs e)
		{
			// Stopping the timer first and restarting it last brackets both the save and the
			// auto-backup deletion; DeleteAutoBackup runs whether SaveAsLogic returns true or
			// false.
			StopTimer();
			SaveAsLogic();
			DeleteAutoBackup();
			StartTimer();
		}


		/// <summary>
		/// Returns false only when a MARC engine conversion reports a nonzero status. It returns
		/// true in every other case, including an empty path from the dialog, where nothing is
		/// written. A null or empty user_filename means the user is asked for a path.
		/// </summary>
		private bool SaveAsLogic(string user_filename = null)
		{
			
			helpers objResourceManager = new helpers();
			string sDefaultPath = "";
			string sSaveFile = "";
            string file_to_move = "";
			// Extensions offered by the save dialog; the chosen extension later selects the output
			// conversion.
			string[] sFilters = new string[4] {"mrk", "mrk8", "mrc", "xml"};

		    if (user_filename == null)
		    {
		        user_filename = "";
		    }

			array_Extract = null;

		    if (user_filename != "")
		    {
		        sSaveFile = user_filename;
		    }
		    else
		    {
		        // The dialog's starting folder comes from the "settings/save" entry, with
		        // UserDataPath as the fallback; a successful save stores a new folder back into
		        // the same entry.
		        cxmlini.GetSettings(objResourceManager.XMLPath(), "settings", "save", objResourceManager.UserDataPath(),
					ref sDefaultPath);
		        sSaveFile = objResourceManager.SaveDialog(Window, "Save File", sDefaultPath, sFilters);
		    }

            // file_to_move keeps the user's real destination, while sSaveFile may be redirected to
            // a temp file holding mnemonic text for the conversion step.
            file_to_move = sSaveFile;
			if (sSaveFile.Length > 0)
			{
				// Lower-casing makes the test case-insensitive, so "Out.MRC" is caught too. For
				// binary or XML targets, the text is saved to a temp file first and converted into
				// file_to_move afterwards.
				if (sSaveFile.ToLower().EndsWith("xml") | sSaveFile.ToLower().EndsWith("mrc"))
				{
					sSaveFile = objResourceManager.GenerateTempFile();
				}
				
				// A non-empty File_Positions means only one page is in the editor, so the whole
				// file must be rebuilt from the source file rather than from the visible text.
				if (File_Positions.Count > 0)
				{
					// CheckChanges runs only when the editor is flagged as changed, and must run
					// before consolidation reads the source.
					if (txt_change)
					{
						CheckChanges();
					}
					
					// RECORDS_PER_PAGE is held as a string; Convert.ToInt32 throws FormatException
					// if it is not numeric.
					string temp_record_preference = clsGlobal.RECORDS_PER_PAGE;
					// The source is gModFile when it is set and names an existing file, otherwise
					// Loaded_File. With & both operands are evaluated, and File.Exists("") is
					// false.
					string prior_file = Loaded_File;
					if (gModFile != "" & System.IO.File.Exists(gModFile))
					{
						prior_file = gModFile;
					}
					// Consolidating straight into the file being read would overwrite the source
					// mid-read. So the output goes to a temp file and is then copied over the
					// destination. Example: with Loaded_File "/a/x.mrk" and Save As "/a/x.mrk",
					// the pages go to a temp file, which is then copied to "/a/x.mrk".
					if (prior_file == sSaveFile)
					{
						sSaveFile = objResourceManager.GenerateTempFile();
						Consolidate_TempFiles(prior_file, sSaveFile, Convert.ToInt32(temp_record_preference));
                        System.IO.File.Copy(sSaveFile, file_to_move, true);
						sSaveFile = file_to_move;
					}
					else
					{
						Consolidate_TempFiles(prior_file, sSaveFile, Convert.ToInt32(temp_record_preference));
					}

					// After consolidation the saved file holds gModFile's content, so the working
					// file is deleted and the reference is cleared.
					if (gModFile != "" & System.IO.File.Exists(gModFile))
					{
						System.IO.File.Delete(gModFile);
						gModFile = "";
					}
					txt_change = false;
				
					// Paging state is zeroed here; this includes the pback_ counters that SaveFile
					// would otherwise have filled.
					Page_Table.Clear();
					MaxPage = 0;
					TotalRecords = 0;
					CurrentPage = 0;
					gTempSpecial = "";
					pback_totalrecords = 0;
					pback_maxpage = 0;
					pback_currentpage = 0;
				}
				else
				{
					// Unpaged documents go through SaveFile with the default setFileName, so
					// Loaded_File becomes sSaveFile, which is the temp path for .mrc and .xml
					// targets.
					SaveFile(sSaveFile, false);
					Page_Table.Clear();
					gTempSpecial = "";
					txt_change = false;
					pback_totalrecords = 0;
					pback_maxpage = 0;
					pback_currentpage = 0;
				}

				if (file_to_move.ToLower().EndsWith("mrc"))
				{
					// .mrc target: the engine reads the mnemonic temp file and writes the binary
					// record file to file_to_move.
					mengine60.mengine60 objMarcEngine = objResourceManager.CreateMARCEngine();
					int output_code = 0;
					objMarcEngine.ReadMnemonic(ref sSaveFile, ref file_to_move, out output_code);
				}
				else if (file_to_move.ToLower().EndsWith("xml"))
				{
				    // .xml target: a two-step chain. Mnemonic goes into temp2 as MARC, then temp2
				    // goes into MARCXML at file_to_move. The engine works on a copy in temp1.
				    string str_output = "";

                    string temp1 = objResourceManager.GenerateTempFile();
                    System.IO.File.Copy(sSaveFile, temp1, true);
				    string temp2 = objResourceManager.GenerateTempFile();
					string temp3 = objResourceManager.GenerateTempFile();
					
					string xsl_string = "";
					int status = 0;
					mengine60.mengine60 objMarcEngine = objResourceManager.CreateMARCEngine();
					DateTime dStart = System.DateTime.Now;
					objMarcEngine.ReadMnemonic(ref temp1, ref temp2, out status);
					
					// On a nonzero status the user sees the number and the method returns false.
					// The title, status label and saved-folder setting are then left as they were,
					// though the paging state above has already been reset.
					if (status != 0)
					{
						str_output = "Error Number: " + status.ToString();
						objResourceManager.MessageBox(this, str_output, "Processing Error", false);
						return false;
					}
					
					status = 0;
					cxmlini.GetSettings(objResourceManager.XMLPath(), "xslt", "marcxml", "", ref xsl_string);
					objMarcEngine.ReadMARCXML(ref temp2, ref file_to_move, true, out status);
					
					if (status != 0)
					{
						str_output = "Error Number: " + status.ToString();
						objResourceManager.MessageBox(this, str_output, "Processing Error", false);
						return false;
					}
				}
				else
				{
					// For mnemonic targets the saved file is reloaded into the editor.
					LoadFile(sSaveFile, false, false);
				}

			    if (!file_to_move.ToLower().EndsWith("xml") || !file_to_move.ToLower().EndsWith("mrc"))
			    {
			        // The window title and status label show only the file name, not the full
			        // path.
			        Window.Title = "MarcEditor: " + System.IO.Path.GetFileName(file_to_move);
			        lbStatus.StringValue = System.IO.Path.GetFileName(file_to_move) + " has been saved.";
			    }

			    txt_change = false;
				// Stores the folder of sSaveFile as the default for the next save dialog.
				cxmlini.SaveSettings(objResourceManager.XMLPath(), "settings", "save",
					System.IO.Path.GetDirectoryName(sSaveFile));
			}

			return true;
		}



        /// <summary>
        /// Dispatches on the file extension with a case-sensitive EndsWith. So "Rec.MRK" falls
        /// through to the last branch and sets edit_stream to txt. showstatus reports elapsed
        /// seconds. setFileName updates Loaded_File and clears txt_change. bSetPages is consulted
        /// only in the last branch.
        /// </summary>
        public void SaveFile(string sfilename, bool showstatus = true, bool setFileName = true, bool bSetPages = false)
		{
			string str = "";
			string temp_record_preference = clsGlobal.RECORDS_PER_PAGE;
			helpers objResourceManager = new helpers();
			if (sfilename.EndsWith(".mrk") | sfilename.EndsWith(".mrk8"))
			{
				DateTime d1;
				d1 = System.DateTime.Now;
				DateTime d2;
				System.TimeSpan olength;
				// When paged, the full file is rebuilt from gModFile if it exists, else from
				// Loaded_File. The initial value sfilename is always replaced.
				if (File_Positions.Count > 0)
				{
					//save temp file, and concatentate
					string file_to_save = sfilename;
					if (gModFile != "" & System.IO.File.Exists(gModFile))
					{
						file_to_save = gModFile;
					}
					else
					{
						file_to_save = Loaded_File;
					}

					if (txt_change)
					{
						CheckChanges();
					}

					// The pback_ fields keep the page counts from before the save. MaxPage and
					// TotalRecords are zeroed, but CurrentPage is left unchanged.
					Consolidate_TempFiles(file_to_save, sfilename, Convert.ToInt32(temp_record_preference));
					pback_maxpage = MaxPage;
					pback_currentpage = CurrentPage;
					pback_totalrecords = TotalRecords;
					MaxPage = 0;
					TotalRecords = 0;
				}
				else
				{
                    // Unpaged: the text view's contents are written directly to the target.
                    WriteRichTextStream(rEdit, sfilename);
				}
				
				d2 = System.DateTime.Now;
				olength = d2.Subtract(d1);
				if (showstatus == true)
				{
					// Elapsed time uses six decimals, so 0.25 seconds shows as "saved in 0.250000
					// seconds."
					str = System.IO.Path.GetFileName(sfilename) + " saved in " + olength.TotalSeconds.ToString("0.000000") +
					      " seconds.";
					lbStatus.StringValue = str;
				}
				
				edit_stream = file_types.mrk;
			}
			else if (sfilename.EndsWith(".xml"))
			{
				// The XML branch ignores File_Positions and always starts from the editor text. It
				// leaves edit_stream unchanged.
				string temp1 = objResourceManager.GenerateTempFile();
				string temp2 = objResourceManager.GenerateTempFile();
				string temp3 = objResourceManager.GenerateTempFile();
				string xsl_string = "";
				int status = 0;
				mengine60.mengine60 objMarcEngine = objResourceManager.CreateMARCEngine();
				// dStart is reset in each XML branch.
				DateTime dStart = default(DateTime);
				DateTime dEnd;
				System.TimeSpan olength;
				// The classification is kept in g_enumXML and selects one of three conversion
				// chains below.
				g_enumXML = GetXMLTypes(sfilename);
				if (g_enumXML == helpers.XMLTYPES.marc21xml)
				{
					// MARCXML: editor text goes to temp1, then temp1 goes to MARC in temp2, then
					// temp2 goes to MARCXML written straight to sfilename.
					dStart = System.DateTime.Now;
					WriteRichTextStream(rEdit, temp1);
					objMarcEngine.ReadMnemonic(ref temp1, ref temp2, out status);
					if (status != 0)
					{
						str = "Error Number: " + status.ToString();
						objResourceManager.MessageBox(this, str, "Processing Error", false);
						return;
					}
					status = 0;
					cxmlini.GetSettings(objResourceManager.XMLPath(), "xslt", "marcxml", "", ref xsl_string);
					objMarcEngine.ReadMARCXML(ref temp2, ref sfilename, true, out status);
					if (status != 0)
					{
						str = "Error Number: " + status.ToString();
						objResourceManager.MessageBox(this, str, "Processing Error", false);
						return;
					}
				}
				else if (g_enumXML == helpers.XMLTYPES.mods3)
				{
					// MODS: the same first two steps, but the MARCXML lands in temp3. An XSLT path
					// from the "translations/mods/toxml" setting then transforms temp3 into
					// sfilename.
					dStart = System.DateTime.Now;
					WriteRichTextStream(rEdit, temp1);
					objMarcEngine.ReadMnemonic(ref temp1, ref temp2, out status);
					if (status != 0)
					{
						str = "Error Number: " + status.ToString();
						objResourceManager.MessageBox(this, str, "Processing Error", false);
						return;
					}
					status = 0;
					cxmlini.GetSettings(objResourceManager.XMLPath(), "xslt", "marcxml", "", ref xsl_string);
					objMarcEngine.ReadMARCXML(ref temp2, ref temp3, true, out status);
					if (status != 0)
					{
						str = "Error Number: " + status.ToString();
						objResourceManager.MessageBox(this, str, "Processing Error", false);
						return;
					}
					string xslt_path = "";
					cxmlini.GetSettings(objResourceManager.XMLPath(), "xslt", "translations/mods/toxml", "", ref xslt_path);
					objMarcEngine.ReadXMLtoXML(ref temp3, ref sfilename, ref xslt_path, out status);
					if (status != 0)
					{
						str = "Error Number: " + status.ToString();
						objResourceManager.MessageBox(this, str, "Processing Error", false);
						return;
					}
				}
				else
				{
					// Any other XML type is written verbatim from the editor, with no engine step.
					dStart = System.DateTime.Now;
					
					WriteRichTextStream(rEdit, sfilename);
				
				}
				// Each temp file is removed if present; the error returns above leave this step
				// out.
				if (System.IO.File.Exists(temp1))
				{
					System.IO.File.Delete(temp1);
				}
				if (System.IO.File.Exists(temp2))
				{
					System.IO.File.Delete(temp2);
				}
				if (System.IO.File.Exists(temp3))
				{
					System.IO.File.Delete(temp3);
				}
				dEnd = System.DateTime.Now;
				olength = dEnd.Subtract(dStart);
				if (showstatus == true)
				{
					str = System.IO.Path.GetFileName(sfilename) + " saved in " + olength.TotalSeconds.ToString("0.000000") +
					      " seconds.";
					lbStatus.StringValue = str;
				}
			}
			else
			{ //save mnemonic file
				DateTime d1;
				d1 = System.DateTime.Now;
				DateTime d2;
				System.TimeSpan olength;
				if (File_Positions.Count > 0)
				{
					//save temp file, and concatentate
					string file_to_save = sfilename;
					if (gModFile != "" & System.IO.File.Exists(gModFile))
					{
						file_to_save = gModFile;
					}
					else
					{
						file_to_save = Loaded_File;
					}

					if (txt_change)
					{
						CheckChanges();
					}

					Consolidate_TempFiles(file_to_save, sfilename, Convert.ToInt32(temp_record_preference));
					// bSetPages true keeps the current page counters, so paging continues from
					// where it was.
					if (bSetPages == false)
					{
						pback_maxpage = MaxPage;
						pback_currentpage = CurrentPage;
						pback_totalrecords = TotalRecords;
						MaxPage = 0;
						TotalRecords = 0;
					}
				}
				else
				{
                    WriteRichTextStream(rEdit, sfilename);
				}
				
				d2 = System.DateTime.Now;
				olength = d2.Subtract(d1);
				if (showstatus == true)
				{
					str = System.IO.Path.GetFileName(sfilename) + " saved in " + olength.TotalSeconds.ToString("0.000000") +
					      " seconds.";
					lbStatus.StringValue = str;
				}
				
				edit_stream = file_types.txt;
			}
			
			// When setFileName is false, Loaded_File and the change flag are left as they were;
			// this lets a save to a side file leave the editor bound to its original file.
			if (setFileName)
			{
				Loaded_File = sfilename;
			}
			if (setFileName)
			{
				txt_change = false;
			}
			// Forces a garbage collection after the save, once large page buffers and strings are
			// no longer referenced.
			GC.Collect();
		}


		/// <summary>
		/// Exposes helpers.GenerateTempFile to host callers; each call creates a new helpers
		/// instance.
		/// </summary>
		public string GetTempFile()
		{
			helpers objResourceManager = new helpers();
			return objResourceManager.GenerateTempFile();
		}


		/// <summary>
		/// A missing file is a no-op. Any failure during deletion is rethrown as a bare IOException
		/// that carries no original message.
		/// </summary>
		public void DeleteFile(string sfilename)
		{
			if (System.IO.File.Exists(sfilename))
			{
				try
				{
					System.IO.File.Delete(sfilename);
				}
				catch
				{
					throw (new System.IO.IOException());
				}
			}
		}

		/// <summary>
		/// Opens the file read-only, and the encoding name is matched case-insensitively. "utf8"
		/// and "ansi" map to fixed encodings; any other numeric string is used as a code page
		/// number. A non-numeric name, or a code page GetEncoding rejects, yields null, so callers
		/// must check the result.
		/// </summary>
		public System.IO.StreamReader ReadFile(string sfilename, string encoding = "utf8")
		{
			helpers objResourceManager = new helpers();

			// FileMode.Open requires the file to exist; otherwise the constructor throws
			// FileNotFoundException.
			System.IO.FileStream fs = new System.IO.FileStream(sfilename, System.IO.FileMode.Open,
				System.IO.FileAccess.Read);
			System.IO.StreamReader sr;
            var c = encoding.ToLower();
            switch(c) {
              case "utf8":
                // A StreamReader built this way still detects a byte-order mark in the input; the
                // false flag only matters when writing.
                System.Text.UTF8Encoding utf8 = new System.Text.UTF8Encoding(false);
                sr = new System.IO.StreamReader(fs, utf8);
                break;
              case "ansi":
				sr = new System.IO.StreamReader(fs, System.Text.Encoding.GetEncoding(1252));
                break;
              default:
                if (objResourceManager.IsNumeric(encoding)) {
                    try
                    {
                        sr = new System.IO.StreamReader(fs, System.Text.Encoding.GetEncoding(Convert.ToInt32(encoding)));
                    }
                    catch
                    {
                        sr = null; 
                    }
                } else {
                    sr = null;
                }
                break;
            }

			return sr;
		}


		/// <summary>
		/// FileMode.Create creates the file or truncates an existing one before the encoding is
		/// checked. It follows the same null-return rule as ReadFile for unknown or rejected
		/// encodings.
		/// </summary>
		public System.IO.StreamWriter WriteFile(string sfilename, string encoding = "utf8")
		{
			helpers objResourceManager = new helpers();

			var fs = new System.IO.FileStream(sfilename, System.IO.FileMode.Create, System.IO.FileAccess.Write);
			System.IO.StreamWriter sw;
	        var c = encoding.ToLower();
            switch(c) {
              case "utf8":
                // UTF8Encoding(false) writes no byte-order mark at the start of the file.
                System.Text.UTF8Encoding utf8 = new System.Text.UTF8Encoding(false);
                sw = new System.IO.StreamWriter(fs, utf8);
                break;
              case "ansi":
				sw = new System.IO.StreamWriter(fs, System.Text.Encoding.GetEncoding(1252));
                break;
              default:
                if (objResourceManager.IsNumeric(encoding)) {
                    try
                    {
                        sw = new System.IO.StreamWriter(fs, System.Text.Encoding.GetEncoding(Convert.ToInt32(encoding)));
                    }
                    catch
                    {
                        sw = null; 
                    }
                } else {
                    sw = null;
                }
                break;
            }

			return sw;
		}

		/// <summary>
		/// Thin wrappers let plug-ins using IHost read, write and close streams without touching
		/// System.IO directly; a null reader or writer throws NullReferenceException here.
		/// </summary>
		public string ReadLine(System.IO.StreamReader reader)
		{
			return reader.ReadLine();
		}

		public void WriteLine(System.IO.StreamWriter writer, string s)
		{
			writer.WriteLine(s);
		}

		public void CloseFile(System.IO.StreamReader reader)
		{
			// Closing the reader also closes the FileStream opened by ReadFile.
			reader.Close();
		}

		public void CloseFile(System.IO.StreamWriter writer)
		{
			// Closing the writer flushes buffered text and closes the underlying FileStream opened
			// by WriteFile.
			writer.Close();
		}
#endregion

        #region generated stuff
        #pragma warning disable 169
        /// <summary>
        /// Each [Outlet] property is connected to its control when the window's interface file
        /// loads, and is null before that.
        /// </summary>
        [Outlet]
        AppKit.NSButton cmdFirst {
            get;
            set;
        }

        [Outlet]
        AppKit.NSButton cmdLast {
            get;
            set;
        }

        [Outlet]
        AppKit.NSButton cmdNext {
            get;
            set;
        }

        [Outlet]
        AppKit.NSButton cmdPrevious {
            get;
            set;
        }

        [Outlet]
        AppKit.NSButton cmdShowAutoSave {
            get;
            set;
        }

        /// <summary>
        /// Save paths write their "has been saved" and timing messages to this label.
        /// </summary>
        [Outlet]
        AppKit.NSTextField lbStatus {
            get;
            set;
        }

        [Outlet]
        AppKit.NSTextField lbTotalPages {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEdit006Book {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEdit006CartoR {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEdit006CR {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEdit006Edit {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEdit006ER {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEdit006MM {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEdit006Score {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEdit006SR {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEdit006VM {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditChangeCaseCapitalizeInitial {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditChangeCaseInitial {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditChangeCaseTitle {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditChangeCasetoLower {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditChangeCasetoUpper {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditConvertClipboard2Marc8 {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditConvertClipboard2UTF8 {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditEditShortcutsFindDuplicateTags {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditEditShortCutsMathToDecimalDegrees {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditFieldEditsFindRecords {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditFieldEditsLimitFieldNumber {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditFind {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditJump2Page {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditJump2Record {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditReplace {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditShortCutsClearSmartCharacters {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditShortcutsMarkRecords {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuEditSpecialUndo {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuFileClose {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuFileCompile {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuFileCompileToMARC8 {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuFileCompileToUTF8 {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuFileExit {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuFileExportOpenRefine {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuFileImportOpenRefine {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuFileNew {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuFileOpen {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuFilePackage4Debugging {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuFileReturn2Main {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuFileSave {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuFileSaveAs {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuILSMenu {
            get;
            set;
        }

        /// <summary>
        /// The ILS menu is reachable through both the pop-up button and its cell.
        /// </summary>
        [Outlet]
        AppKit.NSPopUpButtonCell mnuILSParent {
            get;
            set;
        }

        [Outlet]
        AppKit.NSPopUpButton mnuILSParentButton {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuILSSearch {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuILSUpdate {
            get;
            set;
        }

        [Outlet]
        AppKit.NSPopUpButton mnuPluginButtonHost {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuPluginPluginManager {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenu mnuPluginsMain {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsAdvancedLogManagement {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsDeleteLogs {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsFieldCount {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsLogsViewAll {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsLogViewCurrent {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsMarcValidator {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsMaterialTypeBooks {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsMaterialTypeComputerFiles {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsMaterialTypeContinuingResources {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsMaterialTypesGenerateReport {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsMaterialTypesMaps {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsMaterialTypesMixMaterials {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsMaterialTypesScores {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsMaterialTypesSoundRecordings {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsMaterialTypesVisualMaterials {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsValidateHeadings {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsValidateISBNs {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuReportsValidateISSN {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenu mnuTaskMenu {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsAddDeleteField {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsBuildLinks {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsBuildNewField {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsCatalogingCalculator {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsCopyField {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsCuttersSanborn3 {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsEditFields {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsEditIndicators {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsEditSubfields {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsGenerateCallNumbers {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsGenerateControlNumbers {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsGenerateCutters {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsGenerateMARCfromURL {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsHarvestOAI {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsManageTasks {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsNormalizeLC {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsNormalizeMicrolif {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsRDAHelper {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsRemoveBlankLines {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsRemoveEmptyFields_Subfields {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsSwapFields {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsValidateRecords {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem mnuToolsZ3950Client {
            get;
            set;
        }

        [Outlet]
        AppKit.NSToolbar objToolBar {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem OpenRecentItem1 {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem OpenRecentItem2 {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem OpenRecentItem3 {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem OpenRecentItem4 {
            get;
            set;
        }

        [Outlet]
        AppKit.NSMenuItem OpenRecentItem5 {
            get;
            set;
        }

        /// <summary>
        /// The editor text view: WriteRichTextStream saves its contents whenever the document is
        /// unpaged or the target is XML.
        /// </summary>
        [Outlet]
        AppKit.NSTextView rEdit {
            get;
            set;
        }
      
        /// <summary>
        /// The scroll view that hosts rEdit.
        /// </summary>
        [Outlet]
        AppKit.NSScrollView rEditContainer {
            get;
            set;
        }
        
        [Outlet]
		AppKit.NSTextField txtFirstPage {
			get;
			set;
		}

		[Outlet]
		AppKit.NSTextField txtLastPage {
			get;
			set;
		}

		
        #pragma warning restore 169
		#endregion

	}
}

/*
 * Runs the MARC editor window. When the nib loads, AwakeFromNib attaches the menu and navigation
 * handlers and reads settings for the ILS menu, editor encoding, font, logging and autosave, then
 * builds the recent-file and plug-in menus. Several pieces of state are shared across methods.
 * pEncoding is used when reading and reopening the session log. logfilehandler is closed by the
 * log manager and by CleanupSessionLog, and ReSetHandle reopens it. pAutoSaveFile names the one
 * backup file that AutoBackup rewrites, DeleteAutoBackup removes and the debug package copies. In
 * task mode (bTask) an action hands a task line to the task editor and closes the window instead
 * of running.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Timers;
using AppKit;
using Foundation;
using Interfaces;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Mac_MarcEdit
{
	[Register ("frmMarcEditorController")]
	public partial class frmMarcEditorController : NSWindowController, Interfaces.IHost
	{
		private const int CHUNK_SIZE = 8256;
		/// <summary>
		/// Code page number for UTF-8. When a setting names it, a UTF8Encoding without a byte order
		/// mark is built instead of calling GetEncoding, so saved text never gains a BOM.
		/// </summary>
		private const int CP_UTF8 = 65001;

		bool ptxt_change = false;
		string pLoaded_File = "";
		string select_source_file = "";
		Hashtable records_keys;
		Hashtable tasks_in_process = new Hashtable();
		string tmp_task_special_file = "";

		long pcurrentpage = 0;
		long pMaxPage = 0;
		long ptotalrecords = 0;
		long pback_currentpage = 0;
		long pback_maxpage = 0;
		long pback_totalrecords = 0;
		private file_types pedit_stream = file_types.needs_location;

		internal helpers.XMLTYPES g_enumXML = new helpers.XMLTYPES();
		internal string gTempSpecial = "";
		internal Encoding pEncoding;
		internal bool IsPreview = false;
		internal bool LoadOverride = false;
		internal string gModFile = "";
		internal bool gboolIsXML;
		internal long start_position;
		internal long old_start_position;
		internal ArrayList File_Positions = new ArrayList();
		internal Hashtable Page_Table = new Hashtable();
		internal ArrayList array_Extract;
		internal string array_DestFile = "";
		private int export_count = 0;
		/// <summary>
		/// Static, so one timer is shared by every editor window; each window loaded with autosave
		/// enabled replaces it with a new one.
		/// </summary>
		internal static System.Timers.Timer timer;

		private string pTaskMessage = "";

		#region Task Handling
		/// <summary>
		/// When true, actions such as smart-character cleanup do not edit the text. They pass a
		/// task line to pTEditor at slot pTaskIndex and close this window.
		/// </summary>
		internal bool bTask = false;
		public string TaskStatusMessage
		{
			get 
			{
				return pTaskMessage;
			}
			set
			{
				pTaskMessage = value;
			}
		}

		/// <summary>
		/// Set in AwakeFromNib to the autosave folder plus a fresh GUID, so each editor window
		/// writes its own backup file.
		/// </summary>
		internal string pAutoSaveFile = "";

		internal frmTaskEditorController pTEditor;
		internal int pTaskIndex = -1;
		#endregion

		internal bool bRunLogging = false;
		internal StreamWriter logfilehandler;
		/// <summary>
		/// Maps the Handle string of each visible Open Recent menu item to that item's full file
		/// path; OpenRecentItem_Activated reads it.
		/// </summary>
		private Hashtable objRecentList = new Hashtable();
		private bool pbHasRight2Left = false;
		private string previewed_mrc_file_name = "";


		public frmMarcEditorController (IntPtr handle) : base (handle)
		{ }

		[Export ("initWithCoder:")]
		public frmMarcEditorController (NSCoder coder) : base (coder)
		{ }

		public frmMarcEditorController (): base ("frmMarcEditor")
		{}

		public override void Close()
		{
			base.Close();
		}

		/// <summary>
		/// Returns the shared static timer, which stays null until some editor window has loaded
		/// with autosave set to "1".
		/// </summary>
		internal System.Timers.Timer MyTimer
		{
			get
			{
					return timer;
			}
		}

		/// <summary>
		/// The autosave button and the status label share one spot, so exactly one of them is
		/// visible after this call or ShowAutoSave.
		/// </summary>
		internal void HideAutoSave()
		{
			cmdShowAutoSave.Hidden = true;
			lbStatus.Hidden = false;
		}

		internal void ShowAutoSave()
		{
			cmdShowAutoSave.Hidden = false;
			lbStatus.Hidden = true;
		}


		/// <summary>
		/// Picks pEncoding from a setting string; showToolbar has no effect here. A value such as
		/// "1252 (Western)" has the character before "(" dropped and is trimmed to "1252", giving
		/// code page 1252. "utf8" in any case, "65001" and any value that fails to parse give UTF-8
		/// without a BOM. An empty value or "ansel" gives 1252. The default "marc8" is not numeric,
		/// so Convert throws and the result is UTF-8.
		/// </summary>
		public void SetEncoding(string val = "marc8", bool showToolbar = true)
		{
			Encoding tmpEncoding = null;
			if (val != "" && val.ToLower() != "ansel" && val.ToLower() != "utf8")
			{
				try 
				{
					if (val.IndexOf("(") > -1)
					{
						// Cuts at one position before "(", which assumes a space separates the
						// code page from its label.
						val = val.Substring(0, val.IndexOf("(") - 1).Trim();
					}
					else
					{
						val = val.Trim();
					}
					int intCP = 0;
					intCP = Convert.ToInt32(val);
					if (intCP == CP_UTF8)
					{
						tmpEncoding = new UTF8Encoding(false);
					}
					else
					{
						tmpEncoding = Encoding.GetEncoding(intCP);
					}
				}
				catch 
				{ 
					tmpEncoding = new UTF8Encoding(false);
				}
			}
			else if (val.ToLower() == "utf8")
			{
				tmpEncoding = new UTF8Encoding(false);
			}
			else
			{
				tmpEncoding = Encoding.GetEncoding(1252);
			}
			pEncoding = tmpEncoding;
		}

		public override void AwakeFromNib()
		{
			helpers objHelper = new helpers();
			// The GUID makes the backup name unique per window, so two open editors never
			// overwrite each other's autosave file.
			pAutoSaveFile = objHelper.AutoSavePath() + String.Format("{0}", Guid.NewGuid());

			string sXmlSetting = "";
			base.AwakeFromNib();
			mnuFileExit.Activated += MnuFileExit_Activated;
			mnuFileNew.Activated += MnuFileNew_Activated;
			mnuFileOpen.Activated += MnuFileOpen_Activated;
			mnuFileSave.Activated += MnuFileSave_Activated;
			mnuFileSaveAs.Activated += MnuFileSaveAs_Activated;
			mnuFileReturn2Main.Activated += MnuFileReturn2Main_Activated;
			mnuFileCompile.Activated += MnuFileCompile_Activated;
			mnuFileCompileToMARC8.Activated += MnuFileCompileToMARC8_Activated;
			mnuFileCompileToUTF8.Activated += MnuFileCompileToUTF8_Activated;
			mnuFileClose.Activated += MnuFileClose_Activated;
			mnuFileExportOpenRefine.Activated += MnuFileExportOpenRefine_Activated;
			mnuFileImportOpenRefine.Activated += MnuFileImportOpenRefine_Activated;
			mnuFilePackage4Debugging.Activated += MnuFilePackage4Debugging_Activated;
			mnuEditJump2Page.Activated += MnuEditJump2Page_Activated;
			mnuEditJump2Record.Activated += MnuEditJump2Record_Activated;
			mnuEditFind.Activated += MnuEditFind_Activated;
			mnuEditReplace.Activated += MnuEditReplace_Activated;
			mnuEditSpecialUndo.Activated += MnuEditSpecialUndo_Activated;
			mnuEditConvertClipboard2Marc8.Activated += MnuEditConvertClipboard2Marc8_Activated;
			mnuEditConvertClipboard2UTF8.Activated += MnuEditConvertClipboard2UTF8_Activated;
			mnuEdit006Book.Activated += MnuEdit006Book_Activated;
			mnuEdit006CartoR.Activated += MnuEdit006CartoR_Activated;
			mnuEdit006CR.Activated += MnuEdit006CR_Activated;
			mnuEdit006ER.Activated += MnuEdit006ER_Activated;
			mnuEdit006MM.Activated += MnuEdit006MM_Activated;
			mnuEdit006Score.Activated += MnuEdit006Score_Activated;
			mnuEdit006SR.Activated += MnuEdit006SR_Activated;
			mnuEdit006VM.Activated += MnuEdit006VM_Activated;
			mnuEdit006Edit.Activated += MnuEdit006Edit_Activated;
			mnuEditChangeCasetoLower.Activated += MnuEditChangeCasetoLower_Activated;
			mnuEditChangeCaseInitial.Activated += MnuEditChangeCaseInitial_Activated;
			mnuEditChangeCasetoUpper.Activated += MnuEditChangeCasetoUpper_Activated;
			mnuEditChangeCaseTitle.Activated += MnuEditChangeCaseTitle_Activated;
			mnuEditChangeCaseCapitalizeInitial.Activated += MnuEditChangeCaseCapitalizeInitial_Activated;
			mnuEditFieldEditsFindRecords.Activated += MnuEditFieldEditsFindRecords_Activated;
			mnuEditFieldEditsLimitFieldNumber.Activated += MnuEditFieldEditsLimitFieldNumber_Activated;
			mnuEditShortcutsMarkRecords.Activated += MnuEditShortcutsMarkRecords_Activated;
			mnuEditEditShortcutsFindDuplicateTags.Activated += MnuEditEditShortcutsFindDuplicateTags_Activated;
			mnuEditEditShortCutsMathToDecimalDegrees.Activated += MnuEditEditShortCutsMathToDecimalDegrees_Activated;
			mnuEditShortCutsClearSmartCharacters.Activated += MnuEditShortCutsClearSmartCharacters_Activated;
			mnuToolsCatalogingCalculator.Activated += MnuToolsCatalogingCalculator_Activated;
			mnuToolsGenerateCutters.Activated += MnuToolsGenerateCutters_Activated;
			mnuToolsCuttersSanborn3.Activated += MnuToolsCuttersSanborn3_Activated;
			mnuToolsValidateRecords.Activated += MnuToolsValidateRecords_Activated;
			mnuToolsAddDeleteField.Activated += MnuToolsAddDeleteField_Activated;
			mnuToolsCopyField.Activated += MnuToolsCopyField_Activated;
			mnuToolsEditFields.Activated += MnuToolsEditFields_Activated;
			mnuToolsEditIndicators.Activated += MnuToolsEditIndicators_Activated;
			mnuToolsEditSubfields.Activated += MnuToolsEditSubfields_Activated;
			mnuToolsSwapFields.Activated += MnuToolsSwapFields_Activated;
			mnuToolsManageTasks.Activated += MnuToolsManageTasks_Activated;
			mnuToolsRDAHelper.Activated += MnuToolsRDAHelper_Activated;
			mnuToolsGenerateMARCfromURL.Activated += MnuToolsGenerateMARCfromURL_Activated;
			mnuToolsBuildLinks.Activated += MnuToolsBuildLinks_Activated;
			mnuToolsGenerateCallNumbers.Activated += MnuToolsGenerateCallNumbers_Activated;
			mnuToolsGenerateControlNumbers.Activated += MnuToolsGenerateControlNumbers_Activated;
			mnuToolsBuildNewField.Activated += MnuToolsBuildNewField_Activated;
			mnuToolsRemoveEmptyFields_Subfields.Activated += MnuToolsRemoveEmptyFields_Subfields_Activated;
			mnuToolsNormalizeLC.Activated += MnuToolsNormalizeLC_Activated;
			mnuToolsNormalizeMicrolif.Activated += MnuToolsNormalizeMicrolif_Activated;
			mnuToolsHarvestOAI.Activated += MnuToolsHarvestOAI_Activated;
			mnuToolsRemoveBlankLines.Activated += MnuToolsRemoveBlankLines_Activated;
			mnuToolsZ3950Client.Activated += MnuToolsZ3950Client_Activated;
			mnuReportsFieldCount.Activated += MnuReportsFieldCount_Activated;
			mnuReportsMarcValidator.Activated += MnuReportsMarcValidator_Activated;
			mnuReportsValidateHeadings.Activated += MnuReportsValidateHeadings_Activated;
			mnuReportsValidateISBNs.Activated += MnuReportsValidateISBNs_Activated;
			mnuReportsValidateISSN.Activated += MnuReportsValidateISSN_Activated;
			mnuReportsMaterialTypesGenerateReport.Activated += MnuReportsMaterialTypesGenerateReport_Activated;
			mnuReportsMaterialTypeBooks.Activated += MnuReportsMaterialTypeBooks_Activated;
			mnuReportsMaterialTypeComputerFiles.Activated += MnuReportsMaterialTypeComputerFiles_Activated;
			mnuReportsMaterialTypeContinuingResources.Activated += MnuReportsMaterialTypeContinuingResources_Activated;
			mnuReportsMaterialTypesMaps.Activated += MnuReportsMaterialTypesMaps_Activated;
			mnuReportsMaterialTypesMixMaterials.Activated += MnuReportsMaterialTypesMixMaterials_Activated;
			mnuReportsMaterialTypesScores.Activated += MnuReportsMaterialTypesScores_Activated;
			mnuReportsMaterialTypesSoundRecordings.Activated += MnuReportsMaterialTypesSoundRecordings_Activated;
			mnuReportsMaterialTypesVisualMaterials.Activated += MnuReportsMaterialTypesVisualMaterials_Activated;
			mnuReportsDeleteLogs.Activated += MnuReportsDeleteLogs_Activated;
			mnuReportsLogsViewAll.Activated += MnuReportsLogsViewAll_Activated;
			mnuReportsLogViewCurrent.Activated += MnuReportsLogViewCurrent_Activated;
			mnuReportsAdvancedLogManagement.Activated += MnuReportsAdvancedLogManagement_Activated;
			mnuPluginPluginManager.Activated += MnuPluginPluginManager_Activated;
			mnuILSSearch.Activated += MnuILSSearch_Activated;
			mnuILSUpdate.Activated += MnuILSUpdate_Activated;

			// sXmlSetting is reused for each lookup below. The ILS menu only gets a title and is
			// shown when ils_enabled is exactly "1".
			cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_enabled", "0", ref sXmlSetting);
			if (sXmlSetting == "1")
			{
				cxmlini.GetSettings(objHelper.XMLPath(), "settings", "ils_name", "", ref sXmlSetting);
				mnuILSParent.Title = sXmlSetting;
				mnuILSParentButton.Hidden = false;
			}

			ProcessOpenRecent();

			rEdit.Delegate = new TextViewDelegate(this);

			// Turns off Cocoa's automatic dash, quote, link and spelling changes so that typed
			// record text stays exactly as entered.
			rEdit.AutomaticDashSubstitutionEnabled = false;
			rEdit.AutomaticLinkDetectionEnabled = false;
			rEdit.AutomaticDataDetectionEnabled = false;
			rEdit.AutomaticQuoteSubstitutionEnabled = false;
			rEdit.AutomaticSpellingCorrectionEnabled = false;
			rEdit.AutomaticTextReplacementEnabled = false;

			cmdFirst.Activated += CmdFirst_Activated;
			cmdLast.Activated += CmdLast_Activated;
			cmdNext.Activated += CmdNext_Activated;
			cmdPrevious.Activated += CmdPrevious_Activated;

			// Parses editor_encoding with the same rules as SetEncoding. The default "UTF8" gives
			// UTF-8 without a BOM, and "ansel" or an empty value gives code page 1252.
			Encoding etmpEncoding = new UTF8Encoding(false);
			cxmlini.GetSettings(objHelper.XMLPath(), "settings", "editor_encoding", "UTF8", ref sXmlSetting);
			if (sXmlSetting != "" && sXmlSetting.ToLower() != "ansel" && sXmlSetting.ToLower() != "utf8")
			{
				try 
				{
					if (sXmlSetting.IndexOf("(") >-1)
					{
						sXmlSetting = sXmlSetting.Substring(0, sXmlSetting.IndexOf("(")- 1).Trim();
					} 
					else
					{
						sXmlSetting = sXmlSetting.Trim();
					}
					int cp = 0;
					cp = Convert.ToInt32(sXmlSetting);
					if (cp == CP_UTF8)
					{
						etmpEncoding = new UTF8Encoding(false);
					}
					else
					{
						etmpEncoding = Encoding.GetEncoding(cp);
					}
				}
				catch {etmpEncoding = new UTF8Encoding(false);}
			}
			else if (sXmlSetting.ToLower() == "utf8")
			{
				etmpEncoding = new UTF8Encoding(false);
			}
			else
			{
				etmpEncoding = Encoding.GetEncoding(1252);
			}
			pEncoding = etmpEncoding;

			NSFont o_font;
			o_font = rEdit.Font;

			string nssfontName = "";
			string nsFontSize = "";

			cxmlini.GetSettings(objHelper.XMLPath(), "font", "name", "Arial Unicode MS", ref nssfontName);
			cxmlini.GetSettings(objHelper.XMLPath(), "font", "size", "13", ref nsFontSize);

			// If the stored size is not a number, or the font cannot be set, the editor keeps the
			// font it had before.
			try
			{
				rEdit.Font = NSFont.FromFontName(nssfontName, Convert.ToInt32(nsFontSize));
			}
			catch
            {
				rEdit.Font = o_font;
            }

			string s_xmlSetting = "";

			// Only the string "false", in any case, turns logging off; any other stored value,
			// even an empty one, turns it on. A failure to open the log session is ignored, so the
			// window still loads.
			cxmlini.GetSettings(objHelper.XMLPath(), "settings", "logging_editor", "false", ref s_xmlSetting);
			if (s_xmlSetting.ToLower() == "false")
				bRunLogging = false;
			else
				bRunLogging = true;
			if (bRunLogging)
			{
				try
				{
					CreateNewLogSession();
				}
				catch {}
			}

			Window.Delegate = new MarcEditorDelegate(this);

			// Autosave runs only when the setting is exactly "1". The timer then fires every
			// 300000 ms (5 minutes) and repeats because AutoReset is true.
			string xmlAutoSaveSetting = "-1";
			cxmlini.GetSettings(objHelper.XMLPath(), "settings", "autosave", "-1", ref xmlAutoSaveSetting);
			if (xmlAutoSaveSetting == "1")
			{
				timer = new System.Timers.Timer();
				timer.Interval = 300000;
				timer.AutoReset = true;
				timer.Elapsed += Timer_Elapsed;
				timer.Start();
				// Leftover backups signal an earlier session that did not clean up. The first
				// non-empty file whose name does not start with "." shows the restore button, and
				// the break keeps the click handler from being attached more than once.
				if (Directory.Exists(objHelper.AutoSavePath()))
				{
					string[] source_files = Directory.GetFiles(objHelper.AutoSavePath());
					if (source_files.Length > 0)
					{
						foreach (string file in source_files)
						{
							FileInfo fi = new FileInfo(file);
							if (fi.Length > 0 && !Path.GetFileName(file).StartsWith("."))
							{
								cmdShowAutoSave.Activated += CmdShowAutoSave_Activated;
								ShowAutoSave();
								break;
							}
						}
					}
				}
			}

			#region Plugin loading
			// The keys are copied to an array before the loop starts. Item_Activated later looks a
			// plug-in up by the menu item's ToolTip, so this relies on obj_name matching the
			// plug-in's key in helpers.domains. An exception stops adding the remaining items and
			// is shown in a message box.
			if (helpers.domains.Count > 0)
			{
				String[] obj = new String[helpers.domains.Count];
				helpers.domains.Keys.CopyTo(obj, 0);
				try 
				{
					foreach(String d in obj)
                    {
						helpers.plugin_funct pfunct = (helpers.plugin_funct)helpers.domains[d];
						NSMenuItem mnuItem = new NSMenuItem();
						mnuItem.Title = pfunct.name;
						mnuItem.ToolTip = pfunct.obj_name;
						mnuItem.Activated += Item_Activated;
						mnuPluginsMain.AddItem(mnuItem);
                    }
				} 
				catch(Exception v) {
					objHelper.MessageBox(this, v.ToString());
				}
			}
			#endregion

			LoadTaskMenu();
		}

		/// <summary>
		/// Finds the plug-in assembly through the clicked item's ToolTip and runs it with this
		/// window as both arguments. If the cast or lookup fails, the error is shown and nothing
		/// runs.
		/// </summary>
		private void Item_Activated(object sender, EventArgs e)
		{
			helpers objHelper = new helpers();
			System.Reflection.Assembly tmpAssembly = null;

			try
			{
				NSMenuItem tmp = (NSMenuItem)sender;
				tmpAssembly = ((helpers.plugin_funct)helpers.domains[tmp.ToolTip]).assembly;
			}
			catch (Exception t)
			{
				objHelper.MessageBox(this, "Unable to load the plug-in.  Error message to follow:\n" + t.Message);
				return;
			}
			objHelper.RunPlugin(tmpAssembly, this, this);
		}

		private void MnuPluginPluginManager_Activated(object sender, EventArgs e)
		{
			frmPluginManagerController plugInManager = new frmPluginManagerController();
			plugInManager.Window.Center();
			plugInManager.ShowWindow(this);
		}

		/// <summary>
		/// Writes openrecent.txt with the new path first, followed by lines from the old list,
		/// skipping that same path. The counter also counts the skipped line and stops after four
		/// lines are read. For example, old [A,B,C,D,E] and opening C gives [C,A,B,D], while
		/// opening F gives [F,A,B,C,D]. An existing but empty file is left unchanged, and all read
		/// or write errors are swallowed.
		/// </summary>
		private void SaveOpenRecent(string sfilename)
		{
			helpers objHelper = new helpers();
			if (File.Exists(objHelper.ConfigPath() + "openrecent.txt"))
			{
				try
				{
					string[] tmpfiles = File.ReadAllLines(objHelper.ConfigPath() + "openrecent.txt");
					if (tmpfiles.Length > 0)
					{
						ArrayList buildfiles = new ArrayList ();
						buildfiles.Add(sfilename);
						int i = 0;
						foreach (string sfile in tmpfiles)
						{
							if (sfile != sfilename)
								buildfiles.Add(sfile);
							i += 1;
							if (i == 4)
								break;
						}
						try
						{
							File.WriteAllLines(objHelper.ConfigPath() + "openrecent.txt", (string[])buildfiles.ToArray(typeof(string)));
						}
						catch {}
					}
				}
				catch {}
			} 
			else
			{
				// With no list yet, the file is created holding only this path; an error here is
				// not caught.
				File.WriteAllLines(objHelper.ConfigPath() + "openrecent.txt", new string[] {sfilename});
			}
		}

		/// <summary>
		/// Fills the five Open Recent menu items in file order. i only advances for lines that are
		/// non-blank and still exist on disk, so deleted files leave no gaps, and paths past the
		/// fifth valid one are ignored. Any error ends the loop quietly, leaving the items filled
		/// so far.
		/// </summary>
		private void ProcessOpenRecent()
		{
			helpers objHelper = new helpers();
			if (File.Exists(objHelper.ConfigPath() + "openrecent.txt"))
			{
				try
				{
					string[] recentfiles = File.ReadAllLines(objHelper.ConfigPath() + "openrecent.txt");
					if (recentfiles.Length > 0)
					{
						int i = 1;
						foreach (string recentfile in recentfiles)
						{
							if (recentfile.Trim().Length > 0 && File.Exists(recentfile))
							{
								switch (i)
								{
									case 1:
										objRecentList.Add(OpenRecentItem1.Handle.ToString(), recentfile);
										OpenRecentItem1.Title = Path.GetFileName(recentfile);
										OpenRecentItem1.Hidden = false;
										OpenRecentItem1.Activated += OpenRecentItem_Activated;
										break;
									case 2:
										objRecentList.Add(OpenRecentItem2.Handle.ToString(), recentfile);
										OpenRecentItem2.Title = Path.GetFileName(recentfile);
										OpenRecentItem2.Hidden = false;
										OpenRecentItem2.Activated += OpenRecentItem_Activated;
										break;
									case 3:
										objRecentList.Add(OpenRecentItem3.Handle.ToString(), recentfile);
										OpenRecentItem3.Title = Path.GetFileName(recentfile);
										OpenRecentItem3.Hidden = false;
										OpenRecentItem3.Activated += OpenRecentItem_Activated;
										break;
									case 4:
										objRecentList.Add(OpenRecentItem4.Handle.ToString(), recentfile);
										OpenRecentItem4.Title = Path.GetFileName(recentfile);
										OpenRecentItem4.Hidden = false;
										OpenRecentItem4.Activated += OpenRecentItem_Activated;
										break;
									case 5:
										objRecentList.Add(OpenRecentItem5.Handle.ToString(), recentfile);
										OpenRecentItem5.Title = Path.GetFileName(recentfile);
										OpenRecentItem5.Hidden = false;
										OpenRecentItem5.Activated += OpenRecentItem_Activated;
										break;
								}
								i += 1;
							}
						}
					}
				}
				catch {}
			}
		}

		/// <summary>
		/// Closes the current log writer so the log manager can work on the file, and passes it
		/// that file's path. It then saves the editor text to a new temp file with the same
		/// SaveFile flags that AutoBackup uses, and hands that file over as masked_file. The writer
		/// stays closed until ReSetHandle opens a new one.
		/// </summary>
		private void MnuReportsAdvancedLogManagement_Activated(object sender, EventArgs e)
		{
			frmLogManagerController log_manager = new frmLogManagerController();
			string current_session_file = "";
			log_manager.MarcEditor_Window = this;

			helpers objHelper = new helpers();

			if (logfilehandler != null)
			{
				current_session_file = ((System.IO.FileStream)logfilehandler.BaseStream).Name;
				log_manager.current_log_file = current_session_file;
				logfilehandler.Close();
			}

			log_manager.Window.Center();
			log_manager.LoadWindow();
			log_manager.LoadValues(current_session_file, "[Current File]");

			string data_file = objHelper.GenerateTempFile();
			SaveFile(data_file, false, false, true);
			log_manager.masked_file = data_file;
			log_manager.ShowWindow(this);
		}

		/// <summary>
		/// Builds debugging.zip on the desktop. It first empties or creates debug_data under the
		/// temp path, then copies the working file, the special temp file, every file in
		/// helpers.TmpColl and this window's autosave file. Any older zip is removed before the
		/// folder is zipped recursively, and the folder is emptied again afterwards. Failing to
		/// prepare the folder stops with a message; other failures report the exception and still
		/// clear the folder.
		/// </summary>
		private void MnuFilePackage4Debugging_Activated(object sender, EventArgs e)
		{
			helpers objHelper = new helpers();
			if (!objHelper.MessageBox(this, "This function will package all application temporary files and save files.  If you are working with large data files, this could take a while.  Would you like to proceed?", "Generate Debug Package", true, true))
				return;

			string tmpPath = objHelper.GetTempPath();
			tmpPath += "debug_data" + Path.DirectorySeparatorChar;
			if (Directory.Exists(tmpPath))
			{
				try
				{
					Directory.Delete(tmpPath, true);
					Directory.CreateDirectory(tmpPath);
				}
				catch
				{
					objHelper.MessageBox(this, "Unable to generate the debugging package");
					return;
				}
			} 
			else
			{
				try
				{
					Directory.CreateDirectory(tmpPath);
				}
				catch
				{
					objHelper.MessageBox(this, "Unable to generate the debugging package");
					return;
				}
			}

			try
			{
				if (File.Exists(gModFile))
					Copy2DebugPackage(gModFile, tmpPath + new FileInfo(gModFile).Name);

				if (File.Exists(gTempSpecial))
					Copy2DebugPackage(gTempSpecial, tmpPath + new FileInfo(gTempSpecial).Name);

				foreach (String file in helpers.TmpColl)
				{
					if (File.Exists(file))
						Copy2DebugPackage(file, tmpPath + new FileInfo(file).Name);
				}

				if (File.Exists(pAutoSaveFile))
					Copy2DebugPackage(pAutoSaveFile, tmpPath + new FileInfo(pAutoSaveFile).Name);

				if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "debugging.zip")))
				{
					try
					{
						File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "debugging.zip"));
					}
					catch { }
				}

				// A home folder without a desktop folder (not made on every system) gets one.
				Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
				ICSharpCode.SharpZipLib.Zip.FastZip fz = new ICSharpCode.SharpZipLib.Zip.FastZip();
				// The empty filter string passed to FastZip adds every file in the folder, and
				// true includes subfolders.
				fz.CreateZip(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "debugging.zip"), tmpPath, true, "");

				try
				{
					Directory.Delete(tmpPath, true);
					Directory.CreateDirectory(tmpPath);
				}
				catch
				{
				 //do nothing
				}
				objHelper.MessageBox(this, "Debug file created at: " + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "debugging.zip"));
			}
			catch (Exception err)
			{
				objHelper.MessageBox(this, "Unable to generate the debugging package\n\n" + err.ToString());
				try
				{
					Directory.Delete(tmpPath, true);
					Directory.CreateDirectory(tmpPath);
				}
				catch
				{
				 //do nothing
				}
			}
		}

		/// <summary>
		/// Skips the copy when the destination already exists, so among several source files with
		/// the same name, the first one copied wins. Copy errors are ignored, so one unreadable
		/// file does not stop the package.
		/// </summary>
		private void Copy2DebugPackage(string source, string dest)
		{
			try
			{
				if (File.Exists(source) && !File.Exists(dest))
					File.Copy(source, dest);
			}
			catch 
			{
				//do nothing
			}
		}

		/// <summary>
		/// Opens the log in append mode, so earlier entries in that file are kept, and writes with
		/// the current editor encoding.
		/// </summary>
		internal void ReSetHandle(string tmpf)
		{
            logfilehandler = new StreamWriter(tmpf, true, pEncoding);
		}

		/// <summary>
		/// Flush puts buffered entries on disk before the file is read. FileShare.ReadWrite is
		/// needed because the writer still holds the file open. If the writer was already closed,
		/// for example by the log manager, the flush or the path lookup throws and the lost-handle
		/// message is shown.
		/// </summary>
		private void MnuReportsLogViewCurrent_Activated(object sender, EventArgs e)
		{
			helpers objHelper = new helpers();
			if (logfilehandler != null)
			{
				try
				{
					logfilehandler.Flush();
					string buf_logfile_name = ((System.IO.FileStream)logfilehandler.BaseStream).Name;
					if (File.Exists(buf_logfile_name))
					{
						frmResultsController results = new frmResultsController();
						results.Window.Center();
						string tmpRecord = "";
						using (FileStream fs_stream = File.Open (buf_logfile_name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) 
						{
							using (StreamReader sReader = new StreamReader (fs_stream, pEncoding)) 
							{
								tmpRecord = sReader.ReadToEnd ();
								results.Window.Title = "Log File: " + Path.GetFileName(buf_logfile_name);
								results.ShowWindow (this);
								results.LoadResultsScreen (tmpRecord, frmResultsController.LOAD_TYPE.message_type);
							}
						}
					}  else
						objHelper.MessageBox(this, "Log file not located.");
				}
				catch 
				{
					objHelper.MessageBox(this, "Logging stream handle has been lost.  You can access the log file via the log folder.");
				}
			}
		}

		private void MnuReportsLogsViewAll_Activated(object sender, EventArgs e)
		{
			helpers objHelper = new helpers();
			helpers.ShellOpen(objHelper.LogDataPath());
		}

		/// <summary>
		/// Tries to delete every file in the log folder. A file that cannot be deleted is skipped
		/// without error, and the same message is shown either way.
		/// </summary>
		private void MnuReportsDeleteLogs_Activated(object sender, EventArgs e)
		{
			helpers objHelper = new helpers();
			foreach (string s in Directory.GetFiles(objHelper.LogDataPath()))
			{
				if (File.Exists(s))
				{
					try {File.Delete(s);}
					catch {}
				}
			}
			objHelper.MessageBox(this, "Log files not in use at: " + objHelper.LogDataPath() + " have been deleted.");
		}

        /// <summary>
        /// Clicked items are matched by their Handle string, as stored by ProcessOpenRecent; an
        /// item not in the table does nothing.
        /// </summary>
        private void OpenRecentItem_Activated(object sender, EventArgs e)
		{
			helpers objHelper = new helpers();
			string recentPath = "";
			if (objRecentList.ContainsKey(((NSMenuItem)sender).Handle.ToString()))
				recentPath = objRecentList[((NSMenuItem)sender).Handle.ToString()].ToString();
			if (recentPath != "")
				LoadFile(recentPath);
		}

		/// <summary>
		/// Uses the same main-thread marshaling as Timer_Elapsed, but with the System.Threading
		/// timer callback signature.
		/// </summary>
		private void HandleTimerCallback(object state)
		{
			new Thread (() =>
			{
				InvokeOnMainThread(() =>
				{
					AutoBackup();
				});
			}).Start();
		}

		/// <summary>
		/// System.Timers raises Elapsed on a pool thread. AutoBackup saves the editor's contents,
		/// so the work is sent to the main thread through InvokeOnMainThread.
		/// </summary>
		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			new Thread (() =>
			{
				InvokeOnMainThread(() =>
				{
					AutoBackup();
				});
			}).Start();
		}

		/// <summary>
		/// Creates the autosave folder first, because SaveFile writes into it. Each tick overwrites
		/// the same per-window file rather than adding a new one, and any error is shown in a
		/// message box.
		/// </summary>
		internal void AutoBackup()
		{
			try
			{
				helpers objHelper = new helpers();
				if (!Directory.Exists(objHelper.AutoSavePath()))
				{
					Directory.CreateDirectory(objHelper.AutoSavePath());
				}
				SaveFile(pAutoSaveFile, false, false, true);
			}
			catch(Exception objErr)
			{
				helpers objHelper = new helpers();
				objHelper.MessageBox(this, objErr.Message, "error");
			}
		}

		/// <summary>
		/// Closes the session log and deletes it when nothing was written, so empty logs do not
		/// pile up. It does nothing when logging is off. If the writer is already closed, the path
		/// lookup throws and the error is swallowed.
		/// </summary>
		internal void CleanupSessionLog()
		{
			if (bRunLogging)
			{
				try
				{
					if (logfilehandler != null)
					{
						string tmpSessionLog = ((System.IO.FileStream)logfilehandler.BaseStream).Name;
						logfilehandler.Close();
						if (new FileInfo(tmpSessionLog).Length == 0)
						{
							File.Delete(tmpSessionLog);	
						}
					}
				} 
				catch {}
			}
		}

		/// <summary>
		/// Removes this window's backup file so it is not offered for restore later; a delete
		/// failure is ignored.
		/// </summary>
		internal void DeleteAutoBackup()
		{
			if (File.Exists(pAutoSaveFile))
			{
				try
				{
					File.Delete(pAutoSaveFile);
				}
				catch{}
			}
		} 

		/// <summary>
		/// Makes sure smartlist.txt exists, extracting the embedded copy if needed. The user may
		/// then edit it in the default app; execution waits until that process exits, so edits are
		/// in place before processing. The method stops if the list is still missing.
		/// </summary>
		internal void MnuEditShortCutsClearSmartCharacters_Activated(object sender, EventArgs e)
		{
			helpers objHelper = new helpers();
			try 
			{
				if (File.Exists(objHelper.ConfigPath() + "smartlist.txt") == false)
				{
					try {objHelper.ExtractEmbeddedResource(objHelper.ConfigPath(), "Mac_MarcEdit",new string[] {"smartlist.txt"});} 
					catch {};
				}
			} 
			catch 
			{
				//do nothing
			}
			if (objHelper.MessageBox(this, "Would you like to Update the Character List before Processing?", "Character Clean-up", true, true))
			{
				Process prc = new Process();
				prc.StartInfo.FileName = objHelper.ConfigPath() + "smartlist.txt";
				// Where no program is set to open a text file, the list is used as it is.
				try
				{
					prc.Start();
					prc.WaitForExit();
				}
				catch (System.ComponentModel.Win32Exception) { }
			}

			if (File.Exists(objHelper.ConfigPath() + "smartlist.txt") == false)
			{
				objHelper.MessageBox(this, "Config file: " + objHelper.ConfigPath() + "smartlist.txt" + "\nwas not found...stopping");
				return;
			} 

			if (!bTask)
			{
				ProcessCleanSmartCharacters("smartlist.txt");
			}
			else
			{
				// In task mode the action is stored as a tab-separated line of the action name and
				// list file, and the window closes without changing any text.
				string tmpTask = "CLEANSMARTCHARACTERS\tsmartlist.txt";
				pTEditor.SetTask(tmpTask, pTaskIndex);
				Close();
			}
		}
	}
}

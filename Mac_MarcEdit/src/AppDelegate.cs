/*
 * Acts as the application delegate. On launch it creates and shows the main window controller,
 * publishes it through clsGlobal as the owner for child windows, and attaches a handler to each of
 * the fifteen menu outlets. Most handlers open a URL or a local folder through helpers.ShellOpen,
 * or open a centered child window. Some work on files under the config, XSLT, user data and task
 * folders that helpers supplies. Settings import unpacks a zip into a temp folder and copies known
 * subfolders into place. It then rewrites the stored paths so they point at this machine's
 * folders. Files opened on the app are routed by extension to a tools window or an editor window.
 */
using System;
using AppKit;
using ICSharpCode.SharpZipLib.Zip;
using Foundation;

namespace Mac_MarcEdit {
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate {
        /// <summary>
        /// Set once in DidFinishLaunching, and the same controller is stored in
        /// clsGlobal.global_main_window_object, so both references name one window.
        /// </summary>
        MainWindowController mainWindowController;

        #region Help Menu actions
        /// <summary>
        /// Downloads the linked data rules file and replaces the local copy when the two differ,
        /// keeping the previous copy as linked_data_profile.bak.
        /// </summary>
        private void MnuSharedUpdateLinkedDataRulesFile_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            string rstring = oHelper.GetURL("https://appsite.example/software/linked_data_profile.xml");
            System.IO.FileInfo oFile = new System.IO.FileInfo(oHelper.ConfigPath() + "linked_data_profile.xml");
            // A download result starting with "error", in any case, is skipped. Otherwise the
            // write happens only when the download's character count differs from the local file's
            // byte size: a 5000-byte file and a 5000-character download count as equal, and no
            // message is shown at all.
            if (!rstring.ToLower().StartsWith("error") && oFile.Length != rstring.Length)
            {
                try
                {
                    // The backup is taken before the overwrite so the previous rules stay
                    // recoverable; passing true lets it replace an older .bak.
                    System.IO.File.Copy(oHelper.ConfigPath() + "linked_data_profile.xml", oHelper.ConfigPath() + "linked_data_profile.bak", true);
                    // UTF8Encoding(false) writes no byte-order mark, and append=false truncates
                    // the old content before writing.
                    System.IO.StreamWriter oWriter = new System.IO.StreamWriter(oHelper.ConfigPath() + "linked_data_profile.xml", false, new System.Text.UTF8Encoding(false));
                    oWriter.Write(rstring);
                    oWriter.Close();
                    oHelper.MessageBox(clsGlobal.global_main_window_object, "Linked Data Rules file has been updated.", "", false, false);
                }

                catch
                {
                    // Any exception from the backup, the writer or the write lands here and shows
                    // the same message as an unchanged file.
                    oHelper.MessageBox(clsGlobal.global_main_window_object, "Linked Data Rules file appears to be up to date.", "", false, false);
                }
                
                
            }
        }

        /// <summary>
        /// Opens the plugin manager centered, with the main window controller as owner.
        /// </summary>
        private void MnuSharedPluginManager_Activated(object sender, EventArgs e)
        {
            helpers oHelp = new helpers();
            frmPluginManagerController fPlugin = new frmPluginManagerController();
            fPlugin.Window.Center();
            fPlugin.ShowWindow(clsGlobal.global_main_window_object);

        }

        /// <summary>
        /// Opens the online guide for editing the rules file in the default browser.
        /// </summary>
        private void MnuSharedAddNewEndpoints_Activated(object sender, EventArgs e)
        {
            helpers.ShellOpen("http://appsite.example/editing-marcedits-linked-data-rules-file");
        }

        /// <summary>
        /// Opens the local rules XML with the system's default handler; if ShellOpen throws, the
        /// dialog is shown instead.
        /// </summary>
        private void MnuSharedEditLinkedDataRules_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            try
            {
                helpers.ShellOpen(oHelper.ConfigPath() + "linked_data_profile.xml");
            }
            catch
            {
                oHelper.MessageBox(clsGlobal.global_main_window_object, "The Operating System is unable to determine the default program for working with XML data.  The path to the linked data rules file has been copied to the clipboard.  Please find your default application for editing XML data files, and navigate to the path.", "", false, false);
            }
        }

        #endregion

        /// <summary>
        /// The main window cast from the controller in DidFinishLaunching; the start-menu and
        /// reopen handlers toggle its visibility, so it is null until launch completes.
        /// </summary>
        public MainWindow MarcEdit_Global { get; set; }
		public AppDelegate ()
		{
		}

		/// <summary>
		/// AppKit calls this after launch. The controller is published to clsGlobal before any
		/// handler is attached, because the handlers pass it as the owner of the windows they open.
		/// </summary>
		public override void DidFinishLaunching (NSNotification notification)
		{
            mainWindowController = new MainWindowController();
            clsGlobal.global_main_window_object = mainWindowController;
            mainWindowController.Window.MakeKeyAndOrderFront(this);
            // Throws InvalidCastException if the controller's window is not a MainWindow.
            MarcEdit_Global = (MainWindow)mainWindowController.Window;
            //Start program actions
            mnuSharedStartMarcEdit.Activated += MnuSharedStartMarcEdit_Activated;
            mnuSharedAboutMarcEdit.Activated += MnuSharedAboutMarcEdit_Activated;
            mnuSharedStartPreferences.Activated += MnuSharedStartPreferences_Activated;

            mnuSharedAboutTerry.Activated += MnuSharedAboutTerry_Activated;
            mnuSharedHelpReportError.Activated += MnuSharedHelpReportError_Activated;
            mnuSharedHelpMarcEditHelp.Activated += MnuSharedHelpMarcEditHelp_Activated;
            mnuSharedHelpApplicationData.Activated += MnuSharedHelpApplicationData_Activated;
            mnuSharedXSLTData.Activated += MnuSharedXSLTData_Activated;
            // These three rule-file items and the update item all work on linked_data_profile.xml
            // under ConfigPath.
            mnuSharedEditLinkedDataRules.Activated += MnuSharedEditLinkedDataRules_Activated;
            mnuSharedAddNewEndpoints.Activated += MnuSharedAddNewEndpoints_Activated;
            mnuSharedUpdateLinkedDataRulesFile.Activated += MnuSharedUpdateLinkedDataRulesFile_Activated;
            mnuSharedLinkedDataService.Activated += MnuSharedLinkedDataService_Activated;
            mnuSharedPluginManager.Activated += MnuSharedPluginManager_Activated;
            mnuShareMainExport.Activated += MnuShareMainExport_Activated;
            mnuSharedMainImportSettings.Activated += MnuSharedMainImportSettings_Activated;
		}

        void MnuSharedLinkedDataService_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            oHelper.PingLinkedDataServers(MarcEdit_Global);
            
        }

        /// <summary>
        /// Opens the XSLT folder with the system's default handler.
        /// </summary>
        void MnuSharedXSLTData_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            helpers.ShellOpen(oHelper.XSLTPath());
        }

        /// <summary>
        /// Opens the user data folder with the system's default handler.
        /// </summary>
        void MnuSharedHelpApplicationData_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            helpers.ShellOpen(oHelper.UserDataPath());
        }

        void MnuSharedHelpMarcEditHelp_Activated(object sender, EventArgs e)
        {
            helpers.ShellOpen("http://appsite.example/help");
        }

        void MnuSharedHelpReportError_Activated(object sender, EventArgs e)
        {
            helpers.ShellOpen("http://appsite.example/bug-report");
        }

        void MnuSharedAboutTerry_Activated(object sender, EventArgs e)
        {
            helpers.ShellOpen("http://appsite.example/about-the-author");
        }

        /// <summary>
        /// Opens the export settings window centered, owned by the main window controller.
        /// </summary>
        void MnuShareMainExport_Activated(object sender, EventArgs e)
        {
            helpers oHelp = new helpers();
            frmExportSettingsController fExportSettings = new frmExportSettingsController();
            fExportSettings.Window.Center();
            fExportSettings.ShowWindow(clsGlobal.global_main_window_object);
        }

        /// <summary>
        /// Imports a settings archive chosen by the user, then repairs the paths inside the
        /// imported files.
        /// </summary>
        void MnuSharedMainImportSettings_Activated(object sender, EventArgs e)
        {
            helpers oHelp = new helpers();
            string rstring = oHelp.OpenDialog(clsGlobal.global_main_window_object, "Open Export File", "", new[] { "export", "*.*" }, true);
            // An empty result from OpenDialog is treated as no file chosen, and the import stops.
            if (rstring != "")
            {
                FastZip oZip = new FastZip();
                string tString = System.IO.Path.GetTempPath();
                // A separator is added only when missing, so the folder name appended next does
                // not merge with the last temp path segment.
                if (!tString.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    tString = tString + System.IO.Path.DirectorySeparatorChar.ToString();
                try
                {
                    // The folder name is fixed, so each import first deletes leftovers from an
                    // earlier run; any failure while creating or clearing it is ignored here.
                    tString = tString + "meconfig_export_temp" + System.IO.Path.DirectorySeparatorChar.ToString();
                    if (!System.IO.Directory.Exists(tString))
                    {
                        System.IO.Directory.CreateDirectory(tString);
                    }
                    else
                    {
                        System.IO.Directory.Delete(tString, true);
                        System.IO.Directory.CreateDirectory(tString);
                    }
                }
                catch
                {
                }
                try
                {
                    // A corrupt or non-zip file shows the format message and returns before
                    // anything is copied, leaving the temp folder in place.
                    oZip.ExtractZip(rstring, tString, "");
                }
                catch
                {
                    oHelp.MessageBox(clsGlobal.global_main_window_object, "Unable to import export file.  Please ensure that this file is in the correct format.", "", false, false);
                    return;
                }
                // Only top-level folders are examined, and names compare case-sensitively:
                // "Configs" or any folder other than the four listed is skipped.
                foreach (string fPath in System.IO.Directory.GetDirectories(tString))
                {
                    System.IO.DirectoryInfo dInfo = new System.IO.DirectoryInfo(fPath);
                    if (dInfo.Name == "configs")
                    {
                        oHelp.CopyFolder(fPath, oHelp.ConfigPath(), true);
                    }
                    else if (dInfo.Name == "xslt")
                    {
                        try
                        {
                            // XSLT copy errors are ignored so they do not stop the template and
                            // macros folders from being copied.
                            oHelp.CopyFolder(fPath, oHelp.XSLTPath(), true);
                        }
                        catch
                        {
                        }
                    }
                    else if (dInfo.Name == "template")
                    {
                        // No separator is inserted, so the target is UserDataPath followed
                        // directly by "template".
                        oHelp.CopyFolder(fPath, oHelp.UserDataPath() + dInfo.Name, true);
                    }
                    else if (dInfo.Name == "macros")
                    {
                        // This is the same folder from which FixMacrosPaths reads _macros.txt and
                        // _tasks.txt.
                        oHelp.CopyFolder(fPath, oHelp.TaskDataPath(false), true);
                    }
                    
                
                }
                try
                {
                    // A cleanup failure is reported but does not stop the path fixes.
                    System.IO.Directory.Delete(tString, true);
                }
                catch (Exception error)
                {
                    oHelp.MessageBox(clsGlobal.global_main_window_object, error.ToString(), "", false, false);
                }
                // The fixes must run after the copy because they rewrite the files just imported,
                // which still hold the exporting machine's paths.
                FixConfigPaths();
                FixMacrosPaths();
                oHelp.MessageBox(clsGlobal.global_main_window_object, "Your settings have been imported.", "", false, false);

                    
            }
        }




        /// <summary>
        /// Rewrites file paths in the XML settings so they point into this machine's folders, and
        /// empties per-machine values such as the open, save and recent lists and the window
        /// metrics.
        /// </summary>
        private void FixConfigPaths()
        {
            helpers oHelper = new helpers();
            string tString = "";
            string fName = "";
            // Starts with the local separator. If the stored browser path lacks it, the "/" or
            // "\\" found in that value is used for every later split. For example, a Windows value
            // "C:\\data\\x.dat" makes later names split on backslash.
            string tSlash = System.IO.Path.DirectorySeparatorChar.ToString();

            cxmlini.GetSettings(oHelper.XMLPath(), "mebrowser", "local", "", ref tString);
            if (tString.IndexOf(tSlash) == -1)
            {
                if (tString.IndexOf("/") > -1)
                {
                    tSlash = "/";
                }
                else if (tString.IndexOf("\\") > -1)
                {
                    tSlash = "\\";
                }
            }


            try
            {
                fName = tString.Substring(tString.LastIndexOf(tSlash) + 1);
                // The browser setting is always set to c_tut.dat under the configs folder,
                // whatever it held before.
                cxmlini.SaveSettings(oHelper.XMLPath(), "mebrowser", "local", oHelper.UserDataPath() + "configs" + System.IO.Path.DirectorySeparatorChar.ToString() + "c_tut.dat");
             
                cxmlini.SaveSettings(oHelper.XMLPath(), "settings", "open", "");
                cxmlini.SaveSettings(oHelper.XMLPath(), "settings", "save", "");

                cxmlini.GetSettings(oHelper.XMLPath(), "settings", "template", "", ref tString);
                // LastIndexOf gives -1 when no separator is present, so +1 yields 0 and the whole
                // value is kept. For example, "C:\\data\\template\\t.mrk" with "\\" gives "t.mrk",
                // which is saved as UserDataPath + "template" + separator + "t.mrk". An empty
                // value gives an empty name, so the path ends at the folder.
                fName = tString.Substring(tString.LastIndexOf(tSlash) + 1);
                cxmlini.SaveSettings(oHelper.XMLPath(), "settings", "template", oHelper.UserDataPath() + "template" + System.IO.Path.DirectorySeparatorChar.ToString() + fName);
                cxmlini.SaveSettings(oHelper.XMLPath(), "settings", "recentlist", "");

                cxmlini.GetSettings(oHelper.XMLPath(), "xslt", "marcxml", "", ref tString);
                fName = tString.Substring(tString.LastIndexOf(tSlash) + 1);
                // XSLT entries keep only their file name and are re-rooted at XSLTPath; whether
                // the file exists is not checked.
                cxmlini.SaveSettings(oHelper.XMLPath(), "xslt", "marcxml", oHelper.XSLTPath() + fName);

                cxmlini.GetSettings(oHelper.XMLPath(), "xslt", "translations/mods/tomarc", "", ref tString);
                fName = tString.Substring(tString.LastIndexOf(tSlash) + 1);
                cxmlini.SaveSettings(oHelper.XMLPath(), "xslt", "translations/mods/tomarc", oHelper.XSLTPath() + fName);

                cxmlini.GetSettings(oHelper.XMLPath(), "xslt", "translations/mods/toxml", "", ref tString);
                fName = tString.Substring(tString.LastIndexOf(tSlash) + 1);
                cxmlini.SaveSettings(oHelper.XMLPath(), "xslt", "translations/mods/toxml", oHelper.XSLTPath() + fName);


                cxmlini.GetSettings(oHelper.XMLPath(), "MARCValidator", "Rules", "", ref tString);
                fName = tString.Substring(tString.LastIndexOf(tSlash) + 1);
                // Validator rules are re-rooted at ConfigPath.
                cxmlini.SaveSettings(oHelper.XMLPath(), "MARCValidator", "Rules", oHelper.ConfigPath() + fName);

                // Emptying the metrics drops the other screen's window sizes and positions.
                cxmlini.SaveSettings(oHelper.XMLPath(), "windowmetrics", "height", "");
                cxmlini.SaveSettings(oHelper.XMLPath(), "windowmetrics", "width", "");
                cxmlini.SaveSettings(oHelper.XMLPath(), "windowmetrics", "x", "");
                cxmlini.SaveSettings(oHelper.XMLPath(), "windowmetrics", "y", "");

                cxmlini.SaveSettings(oHelper.XMLPath(), "toolwindowmetrics", "toolheight", "");
                cxmlini.SaveSettings(oHelper.XMLPath(), "toolwindowmetrics", "toolwidth", "");
                cxmlini.SaveSettings(oHelper.XMLPath(), "toolwindowmetrics", "x", "");
                cxmlini.SaveSettings(oHelper.XMLPath(), "toolwindowmetrics", "y", "");



            }
            catch (Exception fixError)
            {
                // Any exception stops the remaining updates, while the settings already saved stay
                // changed.
                oHelper.MessageBox(clsGlobal.global_main_window_object, fixError.ToString(), "", false, false);
            }
        }

        private void FixXSLTPaths() {
            helpers oHelper = new helpers();
            try
            {
                string rs = "";
                string[] tMarker;
                string fName = "";
                string tLine = "";
                string tSlash = System.IO.Path.DirectorySeparatorChar.ToString();
                System.IO.StreamReader sr = new System.IO.StreamReader(oHelper.ConfigPath() + "function_list.dat");
                while (sr.Peek() > -1)
                {
                    rs = sr.ReadLine();
                    if (rs.Trim().Length > 0)
                    {
                        tMarker = rs.Split("\t".ToCharArray());
                        if (tMarker[1].IndexOf(tSlash) == -1)
                        {
                            if (tMarker[1].IndexOf("/") > -1)
                            {
                                tSlash = "/";
                            }
                            else if (tMarker[1].IndexOf("\\") > -1)
                            {
                                tSlash = "\\";
                            }
                        }

                        fName = tMarker[1].Substring(tMarker[1].LastIndexOf(tSlash) + 1);
                        if (System.IO.File.Exists(oHelper.XSLTPath() + fName)) {
                            tMarker[1] = oHelper.XSLTPath() + fName;
                        }
                        
                    
                       
                        
                        tLine += (String.Join("\t", tMarker) + System.Environment.NewLine);
                    }

                }
                sr.Close();
                
                
                System.IO.StreamWriter sw = new System.IO.StreamWriter(oHelper.ConfigPath() + "function_list.dat", false);
                sw.Write(tLine);
                sw.Close();
                
            }
            catch (Exception fixError)
            {
                oHelper.MessageBox(clsGlobal.global_main_window_object, fixError.ToString(), "", false, false);
            }
        }

        private void FixHarvesterPaths()
        {
            helpers oHelper = new helpers();
            try
            {
                string rs = "";
                string[] tMarker;
                string fName = "";
                string tLine = "";
                string tSlash = System.IO.Path.DirectorySeparatorChar.ToString();
                System.IO.StreamReader sr = new System.IO.StreamReader(oHelper.ConfigPath() + "harvester.txt");
                while (sr.Peek() > -1)
                {
                    rs = sr.ReadLine();
                    if (rs.Trim().Length > 0)
                    {
                        tMarker = rs.Split("\t".ToCharArray());
                        if (tMarker[2].IndexOf(tSlash) == -1)
                        {
                            if (tMarker[2].IndexOf("/") > -1)
                            {
                                tSlash = "/";
                            }
                            else if (tMarker[2].IndexOf("\\") > -1)
                            {
                                tSlash = "\\";
                            }
                        }

                        fName = tMarker[2].Substring(tMarker[2].LastIndexOf(tSlash) + 1);
                        if (System.IO.File.Exists(oHelper.XSLTPath() + fName))
                        {
                            tMarker[2] = oHelper.XSLTPath() + fName;
                        }



                        tLine += (String.Join("\t", tMarker) + System.Environment.NewLine);
                    }

                }
                sr.Close();


                System.IO.StreamWriter sw = new System.IO.StreamWriter(oHelper.ConfigPath() + "harvester.txt", false);
                sw.Write(tLine);
                sw.Close();

            }
            catch (Exception fixError)
            {
                oHelper.MessageBox(clsGlobal.global_main_window_object, fixError.ToString(), "", false, false);
            }
        }


        /// <summary>
        /// Rewrites the second tab-separated field of each line in _macros.txt, then in _tasks.txt,
        /// so it points into the task folder. Blank lines are dropped, and each kept line is
        /// written back with Environment.NewLine.
        /// </summary>
        private void FixMacrosPaths()
        {
            helpers oHelper = new helpers();
            try
            {
                string rs = "";
                string[] tMarker;
                string fName = "";
                string tLine = "";
                // tSlash is switched by the first path lacking the local separator and carries
                // over to later lines and to the tasks file.
                string tSlash = System.IO.Path.DirectorySeparatorChar.ToString();
                System.IO.StreamReader sr = new System.IO.StreamReader(oHelper.TaskDataPath(false) + "_macros.txt");
                while (sr.Peek() > -1)
                {
                    rs = sr.ReadLine();
                    if (rs.Trim().Length > 0)
                    {
                        // A non-blank line without a tab has no tMarker[1]; the resulting
                        // exception jumps to the catch before this file is rewritten.
                        tMarker = rs.Split("\t".ToCharArray());
                        if (tMarker[1].IndexOf(tSlash) == -1)
                        {
                            if (tMarker[1].IndexOf("/") > -1)
                            {
                                tSlash = "/";
                            }
                            else if (tMarker[1].IndexOf("\\") > -1)
                            {
                                tSlash = "\\";
                            }
                        }

                        
                        fName = tMarker[1].Substring(tMarker[1].LastIndexOf(tSlash) + 1);
                        // The file name is re-rooted whether or not that file exists. For example,
                        // "Fix\tC:\\tasks\\a.txt" becomes "Fix\t" + TaskDataPath(false) + "a.txt".
                        tMarker[1] = oHelper.TaskDataPath(false) + fName;
                        tLine += String.Join("\t", tMarker) + System.Environment.NewLine;
                    }
                }
                sr.Close();
                // The whole file is rebuilt in memory and overwritten only after the reader is
                // closed.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(oHelper.TaskDataPath(false) + "_macros.txt", false);
                sw.Write(tLine);
                sw.Close();


                

                // Reset so the tasks file does not inherit the macros lines.
                tLine = "";

                //Now items in the tasks file
                sr = new System.IO.StreamReader(oHelper.TaskDataPath(false) + "_tasks.txt");
                while (sr.Peek() > -1)
                {
                    rs = sr.ReadLine();
                    if (rs.Trim().Length > 0)
                    {
                        tMarker = rs.Split("\t".ToCharArray());
                        if (tMarker[1].IndexOf(tSlash) == -1)
                        {
                            if (tMarker[1].IndexOf("/") > -1)
                            {
                                tSlash = "/";
                            }
                            else if (tMarker[1].IndexOf("\\") > -1)
                            {
                                tSlash = "\\";
                            }
                        }


                        // Same rewrite as for _macros.txt, applied to _tasks.txt.
                        fName = tMarker[1].Substring(tMarker[1].LastIndexOf(tSlash) + 1);
                        tMarker[1] = oHelper.TaskDataPath(false) + fName;
                        tLine += String.Join("\t", tMarker) + System.Environment.NewLine;
                    }
                }
                sr.Close();
                 sw = new System.IO.StreamWriter(oHelper.TaskDataPath(false) + "_tasks.txt", false);
                sw.Write(tLine);
                sw.Close();

            }
            catch (Exception fixError)
            {
                oHelper.MessageBox(clsGlobal.global_main_window_object, fixError.ToString(), "", false, false);
            }
        }

        /// <summary>
        /// AppKit calls this for files opened on the app. Suffix matching is case-sensitive:
        /// "a.mrc" opens the tools window with the file set, and "a.mrk" or "a.mrk8" opens the
        /// editor. "a.MRC" or any other name opens no window, and the method still returns true.
        /// </summary>
        public override bool OpenFile(NSApplication sender, string filename)
        {
            helpers oHelper = new helpers();
      
            if (filename.EndsWith("mrc"))
            {
                MarcToolsController oMarcTools = new MarcToolsController();
                oMarcTools.Window.Center();
                oMarcTools.LoadWindow();
                oMarcTools.SetDocument(filename);
                oMarcTools.ShowWindow(clsGlobal.global_main_window_object);
            
                return true;

            }
            else if (filename.EndsWith("mrk") || filename.EndsWith("mrk8"))
            {
                // "mrk8" needs its own test because it does not end in "mrk".
                frmMarcEditorController oEditor = new frmMarcEditorController();
                oEditor.LoadWindow();
                oEditor.LoadFile(filename, true, true, false);
                oEditor.Window.Center();
                oEditor.ShowWindow(clsGlobal.global_main_window_object);
                return true;
            }
            
            return true;

        }


        /// <summary>
        /// The preferences and about windows use mainWindowController as owner, the same object
        /// stored in clsGlobal.
        /// </summary>
        void MnuSharedStartPreferences_Activated(object sender, EventArgs e)
        {
            frmPreferencesController preferences = new frmPreferencesController();
            preferences.Window.Center();
            preferences.ShowWindow(mainWindowController);
            
        }

        void MnuSharedAboutMarcEdit_Activated(object sender, EventArgs e)
        {
            frmAboutController fAbout = new frmAboutController();
            fAbout.Window.Center();
            fAbout.ShowWindow(mainWindowController);
        }

        /// <summary>
        /// Shows the main window again if it was hidden, and does nothing when it is visible.
        /// </summary>
        void MnuSharedStartMarcEdit_Activated(object sender, EventArgs e)
        {
            if (!this.MarcEdit_Global.IsVisible) {
                MarcEdit_Global.IsVisible = true;
            }
        }

        /// <summary>
        /// AppKit calls this when the app is reopened, such as by a click on its dock icon. When
        /// the main window is hidden, it is shown and true lets AppKit continue its normal reopen
        /// handling. When the window is already visible, false tells AppKit to do nothing more.
        /// </summary>
        public override bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
        {
            if (!this.MarcEdit_Global.IsVisible)
            {
                MarcEdit_Global.IsVisible = true;
                return true;
            }
            else
            {
               
                return false;
            }
        }

        /// <summary>
        /// Connected from the nib; each of the fifteen outlets is given a handler in
        /// DidFinishLaunching.
        /// </summary>
        [Outlet]
        NSMenuItem mnuSharedAboutMarcEdit { get; set; }

        [Outlet]
        NSMenuItem mnuSharedAboutTerry { get; set; }

        [Outlet]
        NSMenuItem mnuSharedAddNewEndpoints { get; set; }

        [Outlet]
        NSMenuItem mnuSharedEditLinkedDataRules { get; set; }

        [Outlet]
        NSMenuItem mnuSharedHelpApplicationData { get; set; }

        [Outlet]
        NSMenuItem mnuSharedHelpMarcEditHelp { get; set; }

        [Outlet]
        NSMenuItem mnuSharedHelpReportError { get; set; }

        [Outlet]
        NSMenuItem mnuSharedLinkedDataService { get; set; }

        [Outlet]
        NSMenuItem mnuSharedMainImportSettings { get; set; }

        [Outlet]
        NSMenuItem mnuSharedPluginManager { get; set; }

        [Outlet]
        NSMenuItem mnuSharedStartMarcEdit { get; set; }

        [Outlet]
        NSMenuItem mnuSharedStartPreferences { get; set; }

        [Outlet]
        NSMenuItem mnuSharedUpdateLinkedDataRulesFile { get; set; }

        [Outlet]
        NSMenuItem mnuSharedXSLTData { get; set; }

        [Outlet]
        NSMenuItem mnuShareMainExport { get; set; }

        /// <summary>
        /// Disposes each menu outlet and clears it; the null checks make a second call do nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (mnuSharedAboutMarcEdit != null)
            {
                mnuSharedAboutMarcEdit.Dispose();
                mnuSharedAboutMarcEdit = null;
            }

            if (mnuSharedAboutTerry != null)
            {
                mnuSharedAboutTerry.Dispose();
                mnuSharedAboutTerry = null;
            }

            if (mnuSharedAddNewEndpoints != null)
            {
                mnuSharedAddNewEndpoints.Dispose();
                mnuSharedAddNewEndpoints = null;
            }

            if (mnuSharedEditLinkedDataRules != null)
            {
                mnuSharedEditLinkedDataRules.Dispose();
                mnuSharedEditLinkedDataRules = null;
            }

            if (mnuSharedHelpApplicationData != null)
            {
                mnuSharedHelpApplicationData.Dispose();
                mnuSharedHelpApplicationData = null;
            }

            if (mnuSharedHelpMarcEditHelp != null)
            {
                mnuSharedHelpMarcEditHelp.Dispose();
                mnuSharedHelpMarcEditHelp = null;
            }

            if (mnuSharedHelpReportError != null)
            {
                mnuSharedHelpReportError.Dispose();
                mnuSharedHelpReportError = null;
            }

            if (mnuSharedLinkedDataService != null)
            {
                mnuSharedLinkedDataService.Dispose();
                mnuSharedLinkedDataService = null;
            }

            if (mnuSharedPluginManager != null)
            {
                mnuSharedPluginManager.Dispose();
                mnuSharedPluginManager = null;
            }

            if (mnuSharedStartMarcEdit != null)
            {
                mnuSharedStartMarcEdit.Dispose();
                mnuSharedStartMarcEdit = null;
            }

            if (mnuSharedStartPreferences != null)
            {
                mnuSharedStartPreferences.Dispose();
                mnuSharedStartPreferences = null;
            }

            if (mnuSharedUpdateLinkedDataRulesFile != null)
            {
                mnuSharedUpdateLinkedDataRulesFile.Dispose();
                mnuSharedUpdateLinkedDataRulesFile = null;
            }

            if (mnuSharedXSLTData != null)
            {
                mnuSharedXSLTData.Dispose();
                mnuSharedXSLTData = null;
            }

            if (mnuShareMainExport != null)
            {
                mnuShareMainExport.Dispose();
                mnuShareMainExport = null;
            }

            if (mnuSharedMainImportSettings != null)
            {
                mnuSharedMainImportSettings.Dispose();
                mnuSharedMainImportSettings = null;
            }
        }
	}
}

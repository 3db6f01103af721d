/*
 * Drives the start window. Once the nib has loaded, it wires the tool menu items and toolbar
 * buttons to handlers, most of which open a centred child window. It also reads stored settings,
 * builds the plugin menu, and starts background threads that look for a newer build, prune old log
 * files and look for newer plugin versions. Plugin menu items are built from the shared
 * helpers.domains table, and each item's tooltip is later the key used to find that plugin's
 * assembly when the item is clicked. Background work hands its dialogs to the main thread with
 * InvokeOnMainThread or BeginInvokeOnMainThread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Foundation;
using AppKit;
using System.Diagnostics;
using System.Reflection;
using ICSharpCode.SharpZipLib.Zip;
using static Mac_MarcEdit.clsGlobal;

namespace Mac_MarcEdit
{
	[Register ("MainWindowController")]
	public partial class MainWindowController : NSWindowController
	{
		public MainWindowController (IntPtr handle) : base (handle)
		{

		}

		[Export ("initWithCoder:")]
		public MainWindowController (NSCoder coder) : base (coder)
		{

		}

		public MainWindowController() : base("MainWindow")
		{

		}
        /// <summary>
        /// Install roots that Check4Z3950 probes for the yaz library. When both exist, YAZ_CELLAR
        /// is the one examined.
        /// </summary>
        const string YAZ_CELLAR = "/usr/local/Cellar/yaz";
        const string YAZ_CELLAR_UNIVERSAL_TAP = "/usr/local/Cellar/yaz_universal";

        /// <summary>
        /// Runs once after the nib is loaded, so every outlet used below is already connected.
        /// Handlers are attached here rather than in the constructors for that reason.
        /// </summary>
        public override void AwakeFromNib ()
		{
            var h = new helpers();

			this.Window.BackgroundColor = NSColor.White;
			this.Window.Center();

			base.AwakeFromNib ();
            mnuToolsBatchProcess.Activated += MnuToolsBatchProcess_Activated;
            mnuToolsJoin.Activated += MnuToolsJoin_Activated;
            mnuToolsSplit.Activated += MnuToolsSplit_Activated;
            mnuToolsDuplicationRecords.Activated += MnuToolsDuplicationRecords_Activated;
            mnuToolsMerge.Activated += MnuToolsMerge_Activated;
            mnuToolsMARCValidator.Activated += MnuToolsMARCValidator_Activated;
            mnuToolsBuildLinks.Activated += MnuToolsBuildLinks_Activated;
            mnuToolsDelimitedTextTranslator.Activated += MnuToolsDelimitedTextTranslator_Activated;
            mnuToolsExportDelimited.Activated += MnuToolsExportDelimited_Activated;
            mnuToolsValidateHeadings.Activated += MnuToolsValidateHeadings_Activated;
            mnuToolsZ3950Client.Activated += MnuToolsZ3950Client_Activated;
            mnuToolsExtractDeleteSelected.Activated += MnuToolsExtractDeleteSelected_Activated;
            mnuToolsVerifyURLs.Activated += MnuToolsVerifyURLs_Activated;
            mnuToolsOpenRefineExport.Activated += MnuToolsOpenRefineExport_Activated;
            mnuToolsOpenRefineImport.Activated += MnuToolsOpenRefineImport_Activated;
            mnuToolsCharacterset.Activated += MnuToolsCharacterset_Activated;
            mnuToolsUnimarcTools.Activated += MnuToolsUnimarcTools_Activated;
            mnuToolsMARCSQLExplorer.Activated += MnuToolsMARCSQLExplorer_Activated;
            mnuToolsHarvestOAI.Activated += MnuToolsHarvestOAI_Activated;
            mnuDeleteLogFiles.Activated += MnuDeleteLogFiles_Activated;
            mnuViewAllLogFiles.Activated += MnuViewAllLogFiles_Activated;
            mnuAdvancedLogManagement.Activated += MnuAdvancedLogManagement_Activated;

            (this.MarcToolsButton as NSControl).Activated += MarcToolsButton_Activated;
            (MarcEditorButton as NSControl).Activated += MarcEditorButton_Activated;
            (MARCSplitButton as NSControl).Activated += MARCSplitButton_Activated;
            (MARCJoinButton as NSControl).Activated += MARCJoinButton_Activated;
            (ValidatorButton as NSControl).Activated += ValidatorButton_Activated;
            (RDAButton as NSControl).Activated += RDAButton_Activated;
            (GoHome as NSControl).Activated += GoHome_Activated;
            (cmdPreferences as NSControl).Activated += CmdPreferences_Activated;
            (mnuHelpButton as NSActionCell).Activated += MnuHelpButton_Activated;
            (cmdZ3950 as NSControl).Activated += CmdZ3950_Activated;
            (MARCNextButton as NSControl).Activated += MARCNextButton_Activated;
            mnuOCLCDownloader.Activated += MnuOCLCDownloader_Activated;
            mnuOCLCRecordsHoldings.Activated += MnuOCLCRecordsHoldings_Activated;

            mnuPluginOpenPluginManager.Activated += MnuPluginOpenPluginManager_Activated;

			// The autoupdate setting defaults to "1", so the update check runs unless a different
			// value has been stored.
			string sValue = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "autoupdate", "1",ref sValue);

            if(sValue == "1")
			{
				try
				{
                    // CheckUpdate does a web request, so it runs off the UI thread to keep
                    // start-up responsive. It marshals its own notification back to the main
                    // thread.
                    Thread T = new Thread(() => CheckUpdate());
					T.Start();
				}
				catch
				{
					//Do nothing
				}
			}

            try
            {
                // Log pruning runs on every launch, with no setting to turn it off.
                Thread T = new Thread(() => CleanLogs());
                T.Start();
            }
            catch
            {
					//Do nothing
            }

			// mnuOCLC is enabled only when the stored IsValidate value is exactly "1". The default
			// "0", or any other value, leaves it disabled.
			string sVal1 = "0";
            cxmlini.GetSettings(h.XMLPath(), "oclcapi", "IsValidate", "0", ref sVal1);
			if(sVal1 == "1")
			{
				mnuOCLC.Enabled = true;
			}
			else
			{
				mnuOCLC.Enabled = false;
			}

            //Load the plugins
            h.LoadPlugins();
            // LoadPlugins fills helpers.domains. With no entries, neither menu building nor the
            // plugin update check happens.
            if (helpers.domains.Count > 0)
            {
                //Add the plugins to the Tools menu...

                string[] sKeys = new string[helpers.domains.Count];

                // The keys are copied into an array so the loop below works on a snapshot rather
                // than enumerating the Hashtable itself.
                helpers.domains.Keys.CopyTo(sKeys, 0);

                try
                {
                    foreach (string sKey in sKeys)
                    {
                        helpers.plugin_funct f = (helpers.plugin_funct)helpers.domains[sKey];

                        AppKit.NSMenuItem msItem = new AppKit.NSMenuItem();
                        msItem.Title = f.name;
                        // The tooltip doubles as the lookup key in Item_Activated. A click only
                        // finds its plugin if obj_name equals the key the plugin is stored under
                        // in helpers.domains.
                        msItem.ToolTip = f.obj_name;
                        msItem.Activated += Item_Activated;

                        this.mnuPlugins.Menu.AddItem(msItem);
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the loop, so later plugins get no menu item, while items
                    // already added stay in the menu.
                    h.MessageBox(this, ex.ToString(), "");
                }
            }


            //Check for plugin updates
            if (helpers.domains.Count > 0)
            {
                try
                {
                    // Compares the installed plugins against the published list on a worker
                    // thread. Any prompt is posted back to the UI thread by CheckPlugins.
                    Thread T = new Thread(() => this.CheckPlugins());
                    T.Start();
                }
                catch
                {
                }
            }


            h.SizeLabels(Window, null);
        }

        /// <summary>
        /// Builds a name-to-entry table from the available-plugin list, then compares each
        /// installed plugin's version with the listed one. If any listed version is newer, it asks
        /// on the main thread whether to update, then downloads or opens each update path. Every
        /// exception is swallowed, so a failed check is silent.
        /// </summary>
        void CheckPlugins()
        {
            try
            {
                var objH = new helpers();
                Hashtable update_urls = new Hashtable();

                Hashtable loaded = new Hashtable();
                //Load in the available plugin list
                foreach (string s in objH.GetAvailablePlugins().Split("\n".ToCharArray()))
                {
                    // Blank lines, including the empty piece left after a trailing newline, are
                    // skipped.
                    if (s.Trim().Length > 0)
                    {
                        // Each line is tab separated: field 0 is the name, field 1 the download
                        // path and field 3 the version. A non-blank line with no tab has no field
                        // 1; the resulting exception reaches the outer catch and ends the whole
                        // check.
                        string[] region = s.Split("\t".ToCharArray());
                        var plugin_object = new helpers.plugin_funct();
                        plugin_object.name = region[0];
                        string key = plugin_object.name;
                        // When a name appears more than once, only its first line is kept.
                        if (!loaded.ContainsKey(key))
                        {
                            // A line with no usable fourth field keeps version 0.0.0. That version
                            // is never greater than an installed one, so it never triggers an
                            // update.
                            plugin_object.version = "0.0.0";
                            plugin_object.path = region[1];
                            if (region.Length > 3 && region[3].Trim().Length > 0)
                            {
                                plugin_object.version = region[3].Trim();
                            }
                            loaded.Add(key, plugin_object);
                        }
                    }
                }

                //Load in the plugin list
                string[] sKeys = new string[helpers.domains.Count];

                helpers.domains.Keys.CopyTo(sKeys, 0);

                string updateList = "";
                try
                {
                    foreach (string sKey in sKeys)
                    {
                        helpers.plugin_funct f = (helpers.plugin_funct)helpers.domains[sKey];
                        // Version compares numerically per component. For example, installed
                        // "1.2.0" against listed "1.10.0" gives 2 < 10, so an update is queued. A
                        // version string Version.Parse rejects throws into the empty catch, which
                        // stops the loop; updates found before that point are still offered.
                        if (loaded.ContainsKey(f.name) && !String.IsNullOrEmpty(((helpers.plugin_funct)loaded[f.name]).version) && Version.Parse(f.version) < Version.Parse(((helpers.plugin_funct)loaded[f.name]).version))
                        {
                            update_urls.Add(f.name, ((helpers.plugin_funct)loaded[f.name]).path);
                            updateList += f.name + ";";
                        }
                    }

                }
                catch
                { }

                if (update_urls.Count > 0)
                {
                    // Drops the trailing separator, for example "A;B;" becomes "A;B".
                    updateList = updateList.TrimEnd(";".ToCharArray());
                    // The message box must run on the UI thread, so the prompt and the install
                    // steps are posted there.
                    this.BeginInvokeOnMainThread(() =>
                    {
                        if (objH.MessageBox(this, "The following plugins have been updated: " + updateList + ".\nWould you like to update these plugins?", "Plugin Updates Available", true, true))
                        {
                            // The loop walks the table's values, which are download paths, not
                            // plugin names.
                            foreach (string key in update_urls.Values)
                            {
                                // Paths on the application's home site go through the helper's
                                // plugin download. Any other path is handed to the system to open.
                                if(key.IndexOf("app-home.example") > -1)
                                {
                                    //Install plugin
                                    objH.DownloadPluginFile(key);
                                }
                                else
                                { 
                                    helpers.ShellOpen(key);
                                }
                            }
                            objH.MessageBox(this, "These plugins will be updated when MarcEdit restarts.");
                        }
                    });
                }
            }
            catch
            { }
        }

        private void MnuPluginOpenPluginManager_Activated(object sender, EventArgs e)
        {
            frmPluginManagerController f = new frmPluginManagerController();
            f.Window.Center();
            f.ShowWindow(this);
        }

        /// <summary>
        /// Runs on a background thread. It deletes top-level files in the log folder whose last
        /// write is more than 14 days old. For example, a file last written 14.5 days ago is
        /// deleted, while one written exactly 14 days ago is kept. Per-file failures are ignored,
        /// and so is a failure to list the folder.
        /// </summary>
        private void CleanLogs()
        {
            try
            {
                var h = new helpers();
                var log_files = Directory.GetFiles(h.LogDataPath());
                foreach (var fi in log_files)
                {
                    // Re-checks that the file exists, since another process may have removed it
                    // after the listing.
                    if (File.Exists(fi))
                    {
                        try
                        {
                            FileInfo f = new FileInfo(fi);
                            if ((DateTime.Now - f.LastWriteTime).TotalDays > 14)
                            {
                                File.Delete(fi);
                            }
                        }
                        catch
                        {
                            //Do nothing here at the moment
                        }
                    }
                }
            }
            catch { }
        }

        private void MnuAdvancedLogManagement_Activated(object sender, EventArgs e)
        {
            frmLogManagerController f = new frmLogManagerController();
            var objH = new helpers();
            f.Window.Center();
            // The window is loaded before LoadValues so the controller's fields exist when the
            // empty values are set.
            f.LoadWindow();
            f.LoadValues("", "");
            f.ShowWindow(this);
        }

        private void MnuViewAllLogFiles_Activated(object sender, EventArgs e)
        {
            var h = new helpers();
            helpers.ShellOpen(h.LogDataPath());
        }

        /// <summary>
        /// Tries to delete every file in the log folder and silently skips any that fail, for
        /// example files still open. The closing message therefore speaks only of files not in use.
        /// </summary>
        private void MnuDeleteLogFiles_Activated(object sender, EventArgs e)
        {
            var h = new helpers();
            var log_files = Directory.GetFiles(h.LogDataPath());
            foreach (var fi in log_files)
            {
                if (File.Exists(fi))
                {
                    try
                    {
                        File.Delete(fi);
                    }
                    catch { }
                }
            }
            h.MessageBox(this, "Log files not in use at: " + h.LogDataPath() + " have been deleted.");
        }

        private void MnuToolsHarvestOAI_Activated(object sender, EventArgs e)
        {
            frmMarcEditorController f = new frmMarcEditorController();
            frmOAIHarvesterController oai = new frmOAIHarvesterController();
            f.Window.Center();
            // The harvester gets the editor as its caller. The editor is shown first so the
            // harvester can be attached to the editor's window.
            oai.pCaller = f;
            oai.Window.Center();

            f.ShowWindow(this);
            oai.ShowWindow(f.Window);
        }

        private void MnuToolsMARCSQLExplorer_Activated(object sender, EventArgs e)
        {
            frmSQLExplorerController f = new frmSQLExplorerController();
            f.Window.Center();
            f.ShowWindow(this);
        }

        private void MnuToolsUnimarcTools_Activated(object sender, EventArgs e)
        {
            frmUnimarcController f = new frmUnimarcController();
            f.Window.Center();
            f.ShowWindow(this);
        }

        enum YAZ_STATUS : int
        {
            installed,
            missing,
            not_universal
        };

        void MARCNextButton_Activated(object sender, EventArgs e)
        {
            frmMARCNextController f = new frmMARCNextController();
            f.Window.Center();
            f.ShowWindow(this);
        }

        void MnuToolsCharacterset_Activated(object sender, EventArgs e)
        {
            frmCharacterDetectionController f = new frmCharacterDetectionController();
            f.Window.Center();
            f.ShowWindow(this);
        }

        private void MnuToolsOpenRefineImport_Activated(object sender, EventArgs e)
        {
            frmOpenRefineController f = new frmOpenRefineController();
            f.Window.Center();
            f.ShowWindow(this);
            // Import and export share one controller. Only the pair of radio states tells them
            // apart: the first is On for import, the second On for export.
            f.SetRadioValue(NSCellStateValue.On, NSCellStateValue.Off);
        }

        private void MnuToolsOpenRefineExport_Activated(object sender, EventArgs e)
        {
            frmOpenRefineController f = new frmOpenRefineController();
            f.Window.Center();
            f.ShowWindow(this);
            f.SetRadioValue(NSCellStateValue.Off, NSCellStateValue.On);
        }

        void MnuToolsVerifyURLs_Activated(object sender, EventArgs e)
        {
            frmURLValidateController f = new frmURLValidateController();
            f.Window.Center();
            f.ShowWindow(this);
        }

        /// <summary>
        /// Returns missing only when neither install root exists. In every other case the result is
        /// installed.
        /// </summary>
        YAZ_STATUS Check4Z3950()
        {
            if (!Directory.Exists(YAZ_CELLAR) && !Directory.Exists(YAZ_CELLAR_UNIVERSAL_TAP))
            {
                return YAZ_STATUS.missing;
            }
            string path_root = YAZ_CELLAR;

            // Falls back to the universal root when only that one exists.
            if (!Directory.Exists(YAZ_CELLAR))
                path_root = YAZ_CELLAR_UNIVERSAL_TAP;

            //Look for subfolders - this will serve as yaz's version.
            string[] folders = Directory.GetDirectories(path_root);
            // Subfolders of the root are version folders, and only the first one listed is
            // examined.
            if (folders.Length > 0)
            {
                string path = Path.Combine(path_root, folders[0]);
                string lib_path = "lib";
                lib_path += Path.DirectorySeparatorChar + "libyaz.dylib";

                if (File.Exists(Path.Combine(path, lib_path)))
                {
                    string test_path = Path.Combine(path_root, folders[0]);
                    string test_lib_path = "lib";
                    test_lib_path += Path.DirectorySeparatorChar + "libyaz.dylib";
                    var x = new FileInfo(Path.Combine(test_path, test_lib_path));
                    if (x.Length > 0)
                    {
                    }
                }
            }

            return YAZ_STATUS.installed;
        }

        void MnuToolsExtractDeleteSelected_Activated(object sender, EventArgs e)
        {
            frmSelectRecordsController f = new frmSelectRecordsController();
            f.Window.Center();
            f.ShowWindow(this);
        }

        /// <summary>
        /// Runs the yaz dependency check only while the dependency_check setting, compared
        /// case-insensitively, is "yes". Whatever the check finds, the Z39.50 client window is
        /// opened at the end.
        /// </summary>
        void CmdZ3950_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string sDepCheck = "";
            cxmlini.GetSettings(h.XMLPath(), "z3950", "dependency_check", "yes", ref sDepCheck);

            if (sDepCheck.ToLower() == "yes")
            {
                YAZ_STATUS status =  Check4Z3950();
                if (status == YAZ_STATUS.missing)
                {
                    h.MessageBox(this, "Potential Z39.50 Dependency Error!!!!\n\nIt appears that yaz has not been installed.  Z39.50 is only officially supported when installing via HomeBrew using the following commands: \nbrew update \nbrew install yaz --without-icu4c\n\n",  "Z39.50 Dependency Error");
                    // Answering yes stores "no", so later presses skip the check entirely.
                    bool blnMessage = h.MessageBox(this, "Have you installed Yaz via another method (manual compile or MacPorts)? \nIf yes, MarcEdit will disable this dependency check.  Please be aware however, the preference is for the library to be compiled as the universal (preferred) or 64-bit binary and must be able to be found as: libyaz.dylib", "Z39.50 Dependency Error", true, true);
                    if(blnMessage == true)
                    {
                        cxmlini.SaveSettings(h.XMLPath(), "z3950", "dependency_check", "no");
                    }
                }
                else if (status == YAZ_STATUS.not_universal)
                {
                    h.MessageBox(this, "Potential Z39.50 Dependency Error!!!!\n\nIt appears that yaz has been installed but not as a universal install.  Z39.50 is only officially supported when installing via HomeBrew as a universal image.  Reinstall yaz using the following commands: \nbrew uninstall yaz \nbrew update \nbrew install --universal yaz --without-icu4c", "Z39.50 Dependency Error");
                }
            }

            MnuToolsZ3950Client_Activated(sender, new EventArgs());
        }

        void MnuToolsZ3950Client_Activated(object sender, EventArgs e)
        {
            frmZ3950Controller f = new frmZ3950Controller();
            f.Window.Center();
            f.ShowWindow(this);
        }

        void MnuToolsValidateHeadings_Activated(object sender, EventArgs e)
        {
            frmValidateHeadingsController f = new frmValidateHeadingsController();
            f.Window.Center();
            f.ShowWindow(this);
        }

        void MnuToolsExportDelimited_Activated(object sender, EventArgs e)
        {
            // Opens the shared utilities controller on its tabbed page; Split, Join and Batch
            // Process use the same controller with other pages.
            frmMARCUtilitiesController f = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.tabbed);
            f.Window.Center();
            f.ShowWindow(this);
        }

        void MnuToolsDelimitedTextTranslator_Activated(object sender, EventArgs e)
        {
            frmDelimitedTextController f = new frmDelimitedTextController();
            f.Window.Center();
            f.ShowWindow(this);
        }

        void MnuHelpButton_Activated(object sender, EventArgs e)
        {
            helpers.ShellOpen("http://app-home.example/help");
        }

        void MnuToolsBuildLinks_Activated(object sender, EventArgs e)
        {
            frmBuildLinksController f = new frmBuildLinksController();
            f.Window.Center();
            f.ShowWindow(this);
        }

        void MainWindowController_OnUpdateStatus(object sender, string sMessage, EventArgs e)
        {
            // Shows the update notification window carrying the supplied message text.
            frmUpdateNotificationController f = new frmUpdateNotificationController();
            f.Window.Center();
            f.ShowWindow(this);
            f.LoadMessage(sMessage);
        }

        /// <summary>
        /// Fetches the notice text and treats its first line as the newest version. It builds the
        /// running version as short version plus "." plus build number, for example "7.0" and "100"
        /// give "7.0.100". A first line of "7.0.101" is greater, so the notice is shown. Unparsable
        /// versions or network failures end in the empty catch with no notice.
        /// </summary>
        void CheckUpdate()
        {
            try
            {
                helpers h = new helpers();
                string data = h.GetWebContent(clsGlobal.MacNotificationURI);
                // Splitting on the newline characters means the first piece is the first line,
                // whether lines end in "\n" or "\r\n".
                string sversion = data.Split(Environment.NewLine.ToCharArray())[0].Trim();

                if (!String.IsNullOrEmpty(data))
                {
                    NSObject buildkey = NSBundle.MainBundle.InfoDictionary["CFBundleVersion"];
                    NSObject versionkey = NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"];
                    Version version1 = new Version(sversion);
                    Version version2 = new Version(versionkey + "." + buildkey);

                    if (version1 > version2)
                    {
                        // The window is created on the main thread, since this method runs on a
                        // worker thread.
                        this.InvokeOnMainThread(() =>
                        {
                            frmUpdateNotificationController f = new frmUpdateNotificationController();
                            f.Window.Center();
                            f.ShowWindow(this);
                            // The notice shows the build number, a blank line, then the whole
                            // fetched text, including the version line.
                            f.LoadMessage("Build #" + sversion + Environment.NewLine + Environment.NewLine + data);
                        });

                    }
                }
            }
            catch
            { }
        }

        void CmdPreferences_Activated(object sender, EventArgs e)
        {
            frmPreferencesController f = new frmPreferencesController();
            f.Window.Center();
            f.ShowWindow(this);
        }

        void GoHome_Activated(object sender, EventArgs e)
        {
            helpers.ShellOpen("http://app-home.example");
        }

        void RDAButton_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            frmRDAHelperController f = new frmRDAHelperController();
            f.Window.Center();
            f.ShowWindow(this);
        }

        void ValidatorButton_Activated(object sender, EventArgs e)
        {
            // The toolbar button reuses the menu handler, so both open the same window the same
            // way.
            MnuToolsMARCValidator_Activated(this, new EventArgs());
        }

        void MARCJoinButton_Activated(object sender, EventArgs e)
        {
             MnuToolsJoin_Activated(this, new EventArgs());
        }

        void MARCSplitButton_Activated(object sender, EventArgs e)
        {
            MnuToolsSplit_Activated(this, new EventArgs());
        }

        void MarcEditorButton_Activated(object sender, EventArgs e)
        {
            frmMarcEditorController f = new frmMarcEditorController();
            f.Window.Center();
            f.ShowWindow(this);
        }

        void MnuToolsMARCValidator_Activated(object sender, EventArgs e)
        {
            frmValidatorController f = new frmValidatorController();
            f.Window.Center();
            f.ShowWindow(this);
        }

        void MnuToolsMerge_Activated(object sender, EventArgs e)
        {
            frmMergeController f = new frmMergeController();
            f.Window.Center();
            f.ShowWindow(this);
        }

        void MnuToolsDuplicationRecords_Activated(object sender, EventArgs e)
        {
            frmDuplicateController f = new frmDuplicateController();
            f.Window.Center();
            f.ShowWindow(this);
        }

		void MarcToolsButton_Activated (object sender, EventArgs e)
		{
			MarcToolsController f = new MarcToolsController ();
			f.Window.Center();
			// Gives the tools window a reference back to this controller before it is shown.
			f.gMain = this;
			f.ShowWindow(this);
		}

        void MnuToolsSplit_Activated(object sender, EventArgs e)
        {
            frmMARCUtilitiesController f = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.split);
            f.Window.Center();
            f.ShowWindow(this);
        }

        void MnuToolsJoin_Activated(object sender, EventArgs e)
        {
            frmMARCUtilitiesController f = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.join);
            f.Window.Center();
            f.ShowWindow(this);
        }

        void MnuToolsBatchProcess_Activated(object sender, EventArgs e)
        {
            frmMARCUtilitiesController f = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.batch);
            f.Window.Center();
            f.ShowWindow(this);
        }

        void MnuOCLCRecordsHoldings_Activated(object sender, EventArgs e)
        {
            frmOCLCUpdateHoldingsController f = new frmOCLCUpdateHoldingsController();
            f.Window.Center();
            f.ShowWindow(this);
        }

        void MnuOCLCDownloader_Activated(object sender, EventArgs e)
        {
            OCLCBulkDownloadController f = new OCLCBulkDownloadController();
            f.Window.Center();
            f.ShowWindow(this);
        }

        /// <summary>
        /// Finds the clicked item's plugin by its tooltip key and runs that plugin's assembly
        /// against this controller.
        /// </summary>
        void Item_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            Assembly assembly = null;
            try
            {
                AppKit.NSMenuItem m = (AppKit.NSMenuItem)sender;
                // A key missing from helpers.domains makes the unboxing or field access throw,
                // which lands in the catch below.
                assembly = ((helpers.plugin_funct)helpers.domains[m.ToolTip]).assembly;
            }
            catch (Exception ex)
            {
                // On failure it returns here, so RunPlugin is never called with a null assembly.
                h.MessageBox(this, "Unable to load the plug-in.  Error message to follow:\n" + ex.Message);
                return;
            }

            h.RunPlugin(assembly, this);
        }
	}
}

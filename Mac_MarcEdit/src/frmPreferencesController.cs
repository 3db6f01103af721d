/*
 * Drives a preferences window: AwakeFromNib attaches the button and combo-box handlers, fills both
 * font combos from the system font list, then loads the Z39.50 profile list from mebatch_db.xml
 * before reading the saved settings into the controls. Values travel as strings:
 * cxmlini.GetSettings reads them by section and key on load, and cxmlini.SaveSettings or
 * DeleteSettings writes them on Apply. Checkboxes map to fixed strings such as "1"/"0" or
 * "yes"/"no", and load and save must keep using the same strings. The pzids list is shared state
 * that is filled in step with the profile combo, so a combo index also indexes an id. The other
 * handlers pick folders and files, move task files into a chosen folder, fetch OCLC holdings codes
 * and test OCLC API keys.
 */
using System;
using Foundation;
using AppKit;
using System.IO;
using oclc_api;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under this name, so the nib can create it
    /// by that name; the string must match the class name the interface file uses.
    /// </summary>
    [Register("frmPreferencesController")]
    public class frmPreferencesController : NSWindowController
    {
        /// <summary>
        /// Z39.50 profile ids read from mebatch_db.xml, stored as strings in the same order their
        /// names were added to cmbISLSelectZ3950Profile. Because the two are filled together, a
        /// combo index is also a valid index into this list, which SelectILSProfile and
        /// CmdApply_Activated rely on.
        /// </summary>
        ArrayList pzids = new ArrayList();

        #region constructors
        /// <summary>
        /// Used when the runtime wraps an existing native object; nothing is set up here, and all
        /// setup happens in AwakeFromNib.
        /// </summary>
        public frmPreferencesController(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Called when the controller is unarchived from a nib; the Export name binds it to the
        /// Objective-C initializer of that name.
        /// </summary>
        [Export("initWithCoder:")]
        public frmPreferencesController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Creates the controller and loads its window from the nib named frmPreferences.
        /// </summary>
        public frmPreferencesController() : base("frmPreferences")
        {
        }
        #endregion

        //strongly typed window accessor
        public new frmPreferences Window
        {
            get
            {
                // The cast throws InvalidCastException if the nib's window is not a
                // frmPreferences.
                return (frmPreferences)base.Window;
            }
        }

        /// <summary>
        /// Runs once the nib's outlets are connected, so the controls can be used here.
        /// LoadILSProfile must run before LoadPreferences, because LoadPreferences calls
        /// SelectILSProfile, which looks ids up in the pzids list that LoadILSProfile fills.
        /// </summary>
        public override void AwakeFromNib()
        {
            helpers h = new helpers();
            // Lets the base class finish its own nib handling before handlers are attached.
            base.AwakeFromNib();
            this.cmdClose.Activated += CmdClose_Activated;
            this.cmdApply.Activated += CmdApply_Activated;
            this.cmdOk.Activated += CmdOk_Activated;
            this.ckILSEnable.Activated += CkILSEnable_Activated;
            this.cmdILSNewProfile.Activated += CmdILSNewProfile_Activated;

            // Names that begin with a dot are skipped. The two font combos receive the same
            // remaining names in the same order.
            foreach (string f in new NSFontManager().AvailableFonts)
            {
                if (!f.StartsWith("."))
                {
                    // NSObject.FromObject wraps the .NET string as an NSObject, which the combo's
                    // Add requires.
                    cmbEditorFontName.Add(NSObject.FromObject(f));
                    cmb_ApplicationFont.Add(NSObject.FromObject(f));
                }
            }

            this.cmdILSOpen.Activated += CmdILSOpen_Activated;
            this.cmbILSProfile.Activated += CmbILSProfile_Activated;
            this.cmdOCLCValidateKeys.Activated += CmdOCLCValidateKeys_Activated;
            this.cmdOCLCGetCodes.Activated += CmdOCLCGetCodes_Activated;
            this.cmbRequestKey.Activated += CmbRequestKey_Activated;
            this.cmdOpenMARCXML.Activated += CmdOpenMARCXML_Activated;
            this.cmdLocationTaskFolderOpen.Activated += CmdLocationTaskFolderOpen_Activated;
            this.cmdLocationTempPathOpen.Activated += CmdLocationTempPathOpen_Activated;
            this.cmdLocationTaskFolderReset.Activated += CmdLocationTaskFolderReset_Activated;
            this.cmdCopyLocalFiles.Activated += CmdCopyLocalFiles_Activated;
            this.cmdOpenLogging.Activated += CmdOpenLogging_Activated;
            this.ckEnableLogging.Activated += CkEnableLogging_Activated;

            // Runs after every handler is attached and before any saved value is placed in a
            // control.
            h.SizeLabels(this.Window,null);
            LoadILSProfile();
            // Runs last, so saved values replace whatever the nib put in the controls. Keys that
            // are missing fall back to the defaults written inside LoadPreferences.
            LoadPreferences();
        }

        /// <summary>
        /// Only the Off state disables the logging path field and its browse button; On and Mixed
        /// both enable them. This matches CmdApply_Activated, which treats every state except Off
        /// as logging enabled.
        /// </summary>
        private void CkEnableLogging_Activated(object sender, EventArgs e)
        {
            bool enabled = false;
            if (this.ckEnableLogging.State == NSCellStateValue.Off)
            {
                enabled = false;
            } else
            {
                enabled = true;
            }

            this.txtLoggingPath.Enabled = enabled;
            this.cmdOpenLogging.Enabled = enabled;
        }

        /// <summary>
        /// The folder dialog starts at the user data path. A null or empty result leaves the
        /// current logging path unchanged.
        /// </summary>
        private void CmdOpenLogging_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string directory = h.SelectFolder(this, "Select Logging Folder", h.UserDataPath());

            if (!string.IsNullOrEmpty(directory))
            {
                this.txtLoggingPath.StringValue = directory;
            }
        }

        /// <summary>
        /// Shows the file-open button only when the profile text equals "local" after ToLower, so
        /// "Local" or "LOCAL" also shows it. Any exception, such as a null string value, is
        /// swallowed and leaves the button as it was.
        /// </summary>
        private void CmbILSProfile_Activated(object sender, EventArgs e)
        {
            try
            {
                if (this.cmbILSProfile.StringValue.ToLower() == "local")
                {
                    this.cmdILSOpen.Hidden = false;
                } else
                {
                    this.cmdILSOpen.Hidden = true;
                }
            } catch {}
        }

        /// <summary>
        /// Lets the user pick the task folder, gives it a trailing separator, and shows the copy
        /// button when helpers.IsNetworkDrive reports a network drive. This method only ever shows
        /// that button, so choosing a local folder after a network one leaves it visible.
        /// </summary>
        private void CmdLocationTaskFolderOpen_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string preferencesDir = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "open", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ref preferencesDir);
            string dir = h.SelectFolder(this, "Select the network folder path", h.UserDataPath());

            // An empty or whitespace-only result leaves the field and the button as they were.
            if (dir.Trim().Length > 0)
            {
                // For example, "/Volumes/share/tasks" becomes "/Volumes/share/tasks/" before it is
                // shown.
                if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    dir += Path.DirectorySeparatorChar;
                txtLocationsTaskFolder.StringValue = dir;
                if (h.IsNetworkDrive(dir))
                {
                    cmdCopyLocalFiles.Hidden = false;
                }

                // dir ends with a separator (added above), so the list is made inside the folder.
                // Failure to create the file is ignored.
                if (!File.Exists(dir + "_tasks.txt"))
                {
                    try
                    {
                        File.Create(dir + "_tasks.txt").Close();
                    }
                    catch { }
                }
            }
        } 
        
        /// <summary>
        /// Resets the field to the macros subfolder of the user data path, with a trailing
        /// separator. Nothing is written until Apply, which is also where an empty _tasks.txt gets
        /// created in that folder.
        /// </summary>
        private void CmdLocationTaskFolderReset_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            txtLocationsTaskFolder.StringValue = h.UserDataPath() + "macros" + System.IO.Path.DirectorySeparatorChar;
        }


        /// <summary>
        /// Opens a file dialog in the folder saved under settings/open, with the shared documents
        /// folder given to GetSettings as the default.
        /// </summary>
        private void CmdOpenMARCXML_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string preferencesDir = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "open", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ref preferencesDir);

            string filename = h.OpenDialog(this, "Open File", preferencesDir, new string[] { "xml", "*.*" },true);

            // The path is only shown here. Apply saves it under xslt/marcxml and also sets
            // clsGlobal.MARCXMLPath.
            if (filename.Trim().Length > 0)
            {
                txtMARCXML.StringValue = filename;
            }
        }

        /// <summary>
        /// Moves the local _tasks.txt and tasksfile* files into the folder typed in
        /// txtLocationsTaskFolder, then copies that folder into the .network subfolder of the local
        /// task path. There are two paths. A folder that does not exist yet is created and receives
        /// copies of the files. An existing folder keeps its own _tasks.txt, and the local list is
        /// appended to it. Each local original handled successfully is renamed to name.bak.
        /// Per-file failures are collected and shown together at the end, so one failure does not
        /// stop the loop.
        /// </summary>
        private void CmdCopyLocalFiles_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string errors = "";

            // Used exactly as typed. Path.Combine below inserts a separator when needed, so a
            // trailing one is not required here.
            String working_dir = this.txtLocationsTaskFolder.StringValue;

            if (!Directory.Exists(working_dir))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(working_dir);

                // GetFiles returns only the top-level files of the local task folder
                // (TaskDataPath(true)); subfolders are not walked.
                string[] files = Directory.GetFiles(h.TaskDataPath(true));
                if (files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        try
                        {
                            // Matches any name that contains _tasks.txt or starts with tasksfile.
                            // For example, both "_tasks.txt" and "tasksfile1.txt" match, and so
                            // does "_tasks.txt.bak".
                            if (System.IO.Path.GetFileName(file).IndexOf("_tasks.txt") > -1 || System.IO.Path.GetFileName(file).StartsWith("tasksfile"))
                            {
                                // Overwrite is false, so a file of the same name in the target
                                // throws IOException. Because Copy comes before Move, that local
                                // file then keeps its name and is not renamed to .bak.
                                File.Copy(file, Path.Combine(working_dir, Path.GetFileName(file)), false);
                                // The original is renamed rather than deleted, so it stays in the
                                // local folder as name.bak.
                                File.Move(file, file + ".bak");
                            }
                        }
                        catch (System.IO.IOException)
                        {
                            // IOException covers the file-already-exists case from Copy or Move.
                            // Any other exception falls through to the general catch below, which
                            // must stay after this one.
                            errors += "File Exists...not overwritten: " + file + "\n";
                        }
                        catch (Exception)
                        {
                            errors += "File can't copy: " + file + "\n";
                        }
                    }
                    // Runs only when the local folder had at least one file, even if none of those
                    // files matched. The whole target folder is copied to TaskDataPath(true) +
                    // ".network" plus a separator, with true passed as the third argument.
                    h.CopyFolder(working_dir, h.TaskDataPath(true) + ".network"+ Path.DirectorySeparatorChar.ToString() , true);
                }
            }
            else
            {
                // Reads the local list before the loop renames it to .bak. If the local _tasks.txt
                // does not exist, ReadAllLines throws here, before anything is copied or renamed.
                string[] s = File.ReadAllLines(h.TaskDataPath(true) + "_tasks.txt");
                // Creates an empty list in the target when none exists, so the append after the
                // loop has a file to extend. If creation fails, a message is shown and the method
                // returns before any local file has been touched.
                if (!File.Exists(Path.Combine(working_dir, "_tasks.txt")))
                {
                    try
                    {
                        File.Create(Path.Combine(working_dir, "_tasks.txt")).Close();
                    }
                    catch
                    {
                        h.MessageBox(this, "Unable to save to the network space...Stopping process.", "", false, false);
                        return;
                    }
                }

                // Same top-level listing of the local task folder as in the new-folder path.
                string[] files = Directory.GetFiles(h.TaskDataPath(true));
                if (files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        try
                        {
                            if (System.IO.Path.GetFileName(file).IndexOf("_tasks.txt") > -1 || System.IO.Path.GetFileName(file).StartsWith("tasksfile"))
                            {
                                // The local _tasks.txt is only renamed, not copied, because its
                                // lines were read into s earlier and are appended to the target
                                // list after the loop. Copying it would hit the target's existing
                                // _tasks.txt and fail.
                                if (Path.GetFileName(file).IndexOf("_tasks.txt") > -1)
                                {
                                    File.Move(file, file + ".bak");
                                } else
                                {
                                    // Copy runs before Move, so a failed copy leaves the local
                                    // file under its original name.
                                    File.Copy(file, Path.Combine(working_dir, Path.GetFileName(file)), false);
                                    File.Move(file, file + ".bak");
                                }
                            }
                        }
                        catch (System.IO.IOException)
                        {
                            errors += "File Exists...not overwritten: " + file + "\n";
                        }
                        catch (Exception)
                        {
                            errors += "File can't copy: " + file + "\n";
                        }
                    }

                    // Adds the saved local lines after the target's existing lines, and duplicates
                    // are kept. For example, a target with 2 lines and a local list of 3 ends with
                    // 5 lines. This runs only when the local folder had files.
                    File.AppendAllLines(Path.Combine(working_dir, "_tasks.txt"), s);
                    // Same copy into the .network subfolder as in the new-folder path, so it
                    // reflects the merged list.
                    h.CopyFolder(working_dir, h.TaskDataPath(true) + ".network" + Path.DirectorySeparatorChar.ToString(), true);
                }
            }

            // Any recorded failure shows the collected list; otherwise a success message is shown.
            // The success message also appears when no local file matched and nothing was copied.
            if (errors.Trim().Length > 0)
            {
                h.MessageBox(this, "Process has completed with errors. \n" + errors, "", false, false);
            } else
            {
                h.MessageBox(this, "Files have been copied.", "", false, false);
            }
        }

        /// <summary>
        /// Picks the temporary-file folder, starting from helpers.GetTempPath(). No trailing
        /// separator is added here, but LoadPreferences adds one when it reads the saved value
        /// back.
        /// </summary>
        private void CmdLocationTempPathOpen_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string preferencesDir = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "open", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ref preferencesDir);
            string dir = h.SelectFolder(this, "Select Temporary File Folder",h.GetTempPath());

            if (dir.Trim().Length > 0)
            {
                txtLocationsTempPath.StringValue = dir;
            }
        }

        /// <summary>
        /// Puts the chosen mrk or mrc file path into the host name field; this button is only made
        /// visible when the profile is "local". Whatever OpenDialog returns, including an empty
        /// string, replaces the field's text.
        /// </summary>
        private void CmdILSOpen_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string preferencesDir = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "open", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ref preferencesDir);

            txtILSHostName.StringValue = h.OpenDialog(this, "Open File", preferencesDir, new string[] { "mrk", "mrc", "*.*" }, true);
        }

        /// <summary>
        /// Reserves a new database id by reading config/id from mebatch_db.xml, adding one and
        /// saving the result, then opens the properties window for that id. For example, a stored
        /// "7" gives id 8, and "8" is saved before the window is shown.
        /// </summary>
        private void CmdILSNewProfile_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string new_id = "";
            string batchpath = h.ConfigPath() + "mebatch_db.xml";
            cxmlini.BatchGetSettings(batchpath, "config", "id", "-100", ref new_id);
            // -100 is the default passed to BatchGetSettings, and getting it back is treated as
            // failure. A stored id that is not numeric makes Convert.ToInt32 throw
            // FormatException.
            if (Convert.ToInt32(new_id) == -100)
            {
                h.MessageBox(this, "Unable to create new databases.", "Database Creation Error", false, false);
                return;
            }

            int id = Convert.ToInt32(new_id) + 1;
            cxmlini.BatchSaveSettings(batchpath, "config", "id", id.ToString());

            frmZ3950DatabasePropertiesController fZ = new frmZ3950DatabasePropertiesController();
            fZ.Window.Center();
            // Hands this controller to the properties window through pPreferences before the
            // database data is loaded and the window is shown.
            fZ.pPreferences = this;
            fZ.LoadDatabaseProperites(batchpath, id);
            fZ.ShowWindow(this);
        }

        /// <summary>
        /// Rebuilds the Z39.50 profile combo from the service elements under mebatch_db in
        /// mebatch_db.xml. Each service's name goes into the combo and its id attribute goes into
        /// pzids in the same step, which keeps the two lists index-aligned.
        /// </summary>
        internal void LoadILSProfile()
        {
            helpers h = new helpers();
            // Only the combo is cleared here; pzids is not cleared.
            this.cmbISLSelectZ3950Profile.RemoveAll();
            XmlDocument xmldoc = new XmlDocument();
            XmlNodeList nodelist;
            String batchpath = h.ConfigPath() + "mebatch_db.xml";

            // Load is outside the try, so a missing or malformed file throws out of this method.
            // When called from AwakeFromNib, that also stops LoadPreferences from running.
            xmldoc.Load(batchpath);
            nodelist = xmldoc.SelectNodes("mebatch_db/service");
            if (nodelist != null)
            {
                int i = 0;
                foreach (XmlNode node in nodelist)
                {
                    try
                    {
                        // Both values are read before anything is added. A service missing its id
                        // or name makes SelectSingleNode return null and InnerText throw, so that
                        // entry is skipped in both lists and their alignment holds.
                        string id = node.SelectSingleNode("@id").InnerText;
                        string name = node.SelectSingleNode("name").InnerText;
                        this.cmbISLSelectZ3950Profile.Add(NSObject.FromObject(name));
                        this.pzids.Add(id);
                        i++;
                    } catch {}
                }
            }
        }

        /// <summary>
        /// Selects the combo entry whose position in pzids holds the given id, using string
        /// equality; the first match wins. For example, with pzids ["3","7"] and id "7", item 1 is
        /// selected. An id that is not found, such as the default "-1", leaves the selection
        /// unchanged.
        /// </summary>
        private void SelectILSProfile(NSComboBox box, string id)
        {
            helpers h = new helpers();

            for (int i = 0; i < pzids.Count; i++)
            {
                if ((string)pzids[i] == id)
                {
                    box.SelectItem(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Only the On state enables the eight ILS controls; Off and Mixed disable them. The
        /// file-open button's visibility is not changed here.
        /// </summary>
        private void CkILSEnable_Activated(object sender, EventArgs e)
        {
            bool enabled = false;
            if (this.ckILSEnable.State == NSCellStateValue.On)
            {
                enabled = true;
            }

            this.ckILSUseZ3950.Enabled = enabled;
            this.ckILSIgnoreSSL.Enabled = enabled;
            this.cmbILSProfile.Enabled = enabled;
            this.cmbISLSelectZ3950Profile.Enabled = enabled;
            this.txtILSHostName.Enabled = enabled;
            this.txtILSUsername.Enabled = enabled;
            this.txtILSPassword.Enabled = enabled;
            this.cmdILSNewProfile.Enabled = enabled;
        }

        /// <summary>
        /// Reads each setting with a default written inline and puts it into its control. One local
        /// string s carries each result in turn. Checkbox settings are compared against one exact
        /// string, and any other value counts as the opposite state. Those strings must match what
        /// CmdApply_Activated writes.
        /// </summary>
        private void LoadPreferences()
        {
            helpers h = new helpers();
            string s = string.Empty;
            // An empty result leaves the combo's nib value in place. This matches Apply, which
            // deletes the key when the combo is blank or contains "<".
            cxmlini.GetSettings(h.XMLPath(), "settings", "mac_font_name", @"", ref s);
            if (!string.IsNullOrEmpty(s)) { this.cmb_ApplicationFont.StringValue = s; }
            cxmlini.GetSettings(h.XMLPath(), "settings", "mac_font_size", @"", ref s);
            if (!string.IsNullOrEmpty(s)) { this.cmb_Application_Font_Size.StringValue = s; }

            cxmlini.GetSettings(h.XMLPath(), "settings", "network_folder_timeout", "300", ref s);
            txtNetworkTimeout.StringValue = s;

            cxmlini.GetSettings(h.XMLPath(), "font", "name", "Arial Unicode MS", ref s);
            cmbEditorFontName.StringValue = s;

            cxmlini.GetSettings(h.XMLPath(), "font", "size", "13", ref s);
            txtMarcEditorFontSize.StringValue = s;

            // A value that is not numeric is coerced to "1"; any numeric value other than "1"
            // turns the box off. For example, "0" gives Off and "abc" gives On.
            cxmlini.GetSettings(h.XMLPath(), "sorting", "f880sort", "1", ref s);
            if (!h.IsNumeric(s, "")) { s = "1"; }
            if (s == "1") { ckOther880Linking.State = NSCellStateValue.On; } else { ckOther880Linking.State = NSCellStateValue.Off; }

            cxmlini.GetSettings(h.XMLPath(), "settings", "defaultencoding", "marc8", ref s);
            cmb_file_encoding.StringValue = s;

            // Autosave uses "-1" for off, so any other stored value, not just "1", checks the box.
            cxmlini.GetSettings(h.XMLPath(), "settings", "autosave", "-1", ref s);
            if (s == "-1") { ck_enable_autosave.State = NSCellStateValue.Off; } else { ck_enable_autosave.State = NSCellStateValue.On; }

            cxmlini.GetSettings(h.XMLPath(), "sorting", "f880sortinfile", "1", ref s);
            if (s == "1") { ckOther880Infile.State = NSCellStateValue.On; } else { ckOther880Infile.State = NSCellStateValue.Off; }
            
            // Only "false", in any case, counts as off. Both branches still load the logging path,
            // with the log data path as the default, so the field shows a path even while it is
            // disabled.
            cxmlini.GetSettings(h.XMLPath(), "settings", "logging_editor", "false", ref s);
            if (s.ToLower() == "false")
            {
                this.ckEnableLogging.State = NSCellStateValue.Off;
                txtLoggingPath.Enabled = false;
                cmdOpenLogging.Enabled = false;
                cxmlini.GetSettings(h.XMLPath(), "settings", "logging_editor_path", h.LogDataPath(), ref s);
                txtLoggingPath.StringValue = s;
            } else
            {
                this.ckEnableLogging.State = NSCellStateValue.On;
                txtLoggingPath.Enabled = true;
                cmdOpenLogging.Enabled = true;
                cxmlini.GetSettings(h.XMLPath(), "settings", "logging_editor_path", h.LogDataPath(), ref s);
                txtLoggingPath.StringValue = s;
            }

            // The saved task folder is shown only if it exists on disk now; otherwise
            // TaskDataPath(false) is shown instead. The saved value itself stays unchanged until
            // Apply writes the field back.
            cxmlini.GetSettings(h.XMLPath(), "network", "task_folder", h.TaskDataPath(false), ref s);
            if (Directory.Exists(s))
            {
                txtLocationsTaskFolder.StringValue = s;
            } else
            {
                txtLocationsTaskFolder.StringValue = h.TaskDataPath(false);
            }

            // A trailing separator is added when missing. For example, a saved "/tmp" is shown as
            // "/tmp/".
            cxmlini.GetSettings(h.XMLPath(), "settings", "TempPath", Path.GetTempPath(), ref s);
            if (!s.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                s = s + System.IO.Path.DirectorySeparatorChar.ToString();
            }

            txtLocationsTempPath.StringValue = s;

            // ILS values are read only when ils_enabled is exactly "1". In the else branch only
            // the checkbox is set, so the ILS fields keep their nib text and enabled state.
            cxmlini.GetSettings(h.XMLPath(), "settings", "ils_enabled", "0", ref s);
            if (s == "1")
            {
                ckILSEnable.State = NSCellStateValue.On;
                cmbILSProfile.Enabled = true;
                txtILSHostName.Enabled = true;
                txtILSUsername.Enabled = true;
                txtILSPassword.Enabled = true;
                ckILSUseZ3950.Enabled = true;
                ckILSIgnoreSSL.Enabled = true;
                cmbISLSelectZ3950Profile.Enabled = true;
                cmdILSNewProfile.Enabled = true;

                cxmlini.GetSettings(h.XMLPath(), "settings", "ils_name", "", ref s);
                cmbILSProfile.StringValue = s;
                // The same case-insensitive "local" test as CmbILSProfile_Activated; here the
                // button can only be shown, never hidden.
                if (s.ToLower() == "local")
                {
                    cmdILSOpen.Hidden = false;
                }

                cxmlini.GetSettings(h.XMLPath(), "settings", "ils_hostname", "", ref s);
                txtILSHostName.StringValue = s;

                cxmlini.GetSettings(h.XMLPath(), "settings", "ils_username", "", ref s);
                txtILSUsername.StringValue = s;

                cxmlini.GetSettings(h.XMLPath(), "settings", "ils_password", "", ref s);
                txtILSPassword.StringValue = s;

                cxmlini.GetSettings(h.XMLPath(), "settings", "ils_ignore_ssl", "-1", ref s);
                if (s == "1") { ckILSIgnoreSSL.State = NSCellStateValue.On; } else { ckILSIgnoreSSL.State = NSCellStateValue.Off; }

                // The stored profile id is looked up only when ils_z3950 is "1". SelectILSProfile
                // needs pzids, which LoadILSProfile filled earlier in AwakeFromNib.
                cxmlini.GetSettings(h.XMLPath(), "settings", "ils_z3950", "", ref s);
                if (s == "1")
                {
                    ckILSUseZ3950.State = NSCellStateValue.On;
                    cxmlini.GetSettings(h.XMLPath(), "settings", "ils_z3950_id", "-1", ref s);
                    SelectILSProfile(cmbISLSelectZ3950Profile, s);
                }
            }            else
            {
                ckILSEnable.State = NSCellStateValue.Off;
            }

            // These two boxes are only ever switched on here; a stored "0" leaves the state set in
            // the nib.
            cxmlini.GetSettings(h.XMLPath(), "settings", "marceditoralwayssaveutf8", "0", ref s);
            if (s == "1") { ckCompileAsUTF8.State = NSCellStateValue.On; }

            cxmlini.GetSettings(h.XMLPath(), "settings", "marceditoralwayssavemarc8", "0", ref s);
            if (s == "1") { ckCompileAsMARC8.State = NSCellStateValue.On; }

            cxmlini.GetSettings(h.XMLPath(), "settings", "editor_encoding", "UTF8", ref s);
            cmbEditorDefaultEncoding.StringValue = s;

            cxmlini.GetSettings(h.XMLPath(), "settings", "control_tag", "001", ref s);
            txtOtherControlNumberTag.StringValue = s;

            cxmlini.GetSettings(h.XMLPath(), "settings", "call_tag", "090$a", ref s);
            txtOtherCallNumberTag.StringValue = s;

            cxmlini.GetSettings(h.XMLPath(), "settings", "title_tag", "245$a", ref s);
            txtOtherTitleTag.StringValue = s;

            cxmlini.GetSettings(h.XMLPath(), "settings", "author_tag", "1xx$a", ref s);
            txtOtherAuthorTag.StringValue = s;


            cxmlini.GetSettings(h.XMLPath(), "settings", "usePreview", "no", ref s);
            if (s == "yes")
            {
                ckPreviewMode.State = NSCellStateValue.On;
            }
            else
            {
                ckPreviewMode.State = NSCellStateValue.Off;
            }

            // The default is clsGlobal.PREVIEW_BUFFER_SIZE converted to text.
            cxmlini.GetSettings(h.XMLPath(), "settings", "usePreviewSize", clsGlobal.PREVIEW_BUFFER_SIZE.ToString(), ref s);
            txtPreviewSize.StringValue = s;

            cxmlini.GetSettings(h.XMLPath(), "settings", "recordsperpage", "100", ref s);
            txtMarcEditorRecordsPerPage.StringValue = s;


            // Only "kd" selects rdKD. Any other value, including the "c" that Apply writes,
            // selects rdCForm, and only that one cell is set.
            cxmlini.GetSettings(h.XMLPath(), "settings", "utfnotation", "kd", ref s);
            if (s == "kd")
            {
                rdKD.State = NSCellStateValue.On;
            }
            else
            {
                rdCForm.State = NSCellStateValue.On;
            }

            cxmlini.GetSettings(h.XMLPath(), "settings", "diacritics", "1", ref s);
            if (s == "1")
            {
                ckDiacritics.State = NSCellStateValue.On;
            }
            else
            {
                ckDiacritics.State = NSCellStateValue.Off;
            }

            cxmlini.GetSettings(h.XMLPath(), "settings", "marc21_format", "1", ref s);
            if (s == "1")
            {
                ckMARC21.State = NSCellStateValue.On;
            }
            else
            {
                ckMARC21.State = NSCellStateValue.Off;
            }

            // A leading {XSLT}/ token is replaced with the XSLT folder path; for example,
            // "{XSLT}/a.xsl" becomes XSLTPath() + "a.xsl". If the result is not an existing file,
            // MARC21slimMnemonic.xsl in that folder is used when it exists. Otherwise the field
            // keeps its nib value.
            cxmlini.GetSettings(h.XMLPath(), "xslt", "marcxml", "", ref s);
            s = s.Replace("{XSLT}/", h.XSLTPath());
            if (!File.Exists(s))
            {
                if (File.Exists(h.XSLTPath() + "MARC21slimMnemonic.xsl"))
                {
                    txtMARCXML.StringValue = h.XSLTPath() + "MARC21slimMnemonic.xsl";
                }
            }
            else
            {
                txtMARCXML.StringValue = s;
            }

            cxmlini.GetSettings(h.XMLPath(), "settings", "marcxml_sax", "1", ref s);
            if (s == "1")
            {
                ckNativeOption.State = NSCellStateValue.On;
            }
            else
            {
                ckNativeOption.State = NSCellStateValue.Off;
            }

            // This is the inverse test: only "0" turns the box off, and any other value turns it
            // on.
            cxmlini.GetSettings(h.XMLPath(), "xslt", "namespace", "0", ref s);
            if (s == "0")
            {
                ckUseNamespace.State = NSCellStateValue.Off;
            }
            else
            {
                ckUseNamespace.State = NSCellStateValue.On;
            }

            // Both radio cells are set explicitly. "msxml" picks MSXML, and every other value
            // picks Saxon.
            cxmlini.GetSettings(h.XMLPath(), "settings", "xslt_engine", "msxml", ref s);
            if (s == "msxml")
            {
                rdMSXML.State = NSCellStateValue.On;
                rdSaxon.State = NSCellStateValue.Off;
            }
            else
            {
                rdSaxon.State = NSCellStateValue.On;
                rdMSXML.State = NSCellStateValue.Off;
            }

            cxmlini.GetSettings(h.XMLPath(), "settings", "autoupdate", "1", ref s);
            if (s == "1")
            {
                ckAutoUpdate.State = NSCellStateValue.On;
            }
            else
            {
                ckAutoUpdate.State = NSCellStateValue.Off;
            }

            // A separate variable carries the OCLC values. The first five go through Decrypt with
            // the same key string that CmdApply_Activated passes to Encrypt, and the two strings
            // must stay identical for saved values to read back.
            string key = "";
            cxmlini.GetSettings(h.XMLPath(), "oclcapi", "searchkey", "", ref key);
            txtOCLCSearchKey.StringValue = h.Decrypt(key, "ENCRYPTION_KEY_PLACEHOLDER");

            cxmlini.GetSettings(h.XMLPath(), "oclcapi", "metadatakey", "", ref key);
            txtOCLCMetadataKey.StringValue = h.Decrypt(key, "ENCRYPTION_KEY_PLACEHOLDER");

            cxmlini.GetSettings(h.XMLPath(), "oclcapi", "secretkey", "", ref key);
            txtOCLCSecretKey.StringValue = h.Decrypt(key, "ENCRYPTION_KEY_PLACEHOLDER");

            cxmlini.GetSettings(h.XMLPath(), "oclcapi", "principalID", "", ref key);
            txtPrincipalID.StringValue = h.Decrypt(key, "ENCRYPTION_KEY_PLACEHOLDER");

            cxmlini.GetSettings(h.XMLPath(), "oclcapi", "principalIDNS", "", ref key);
            txtPrincipalDNS.StringValue = h.Decrypt(key, "ENCRYPTION_KEY_PLACEHOLDER");

            // The institution code, holdings code and schema are stored as plain text, matching
            // Apply.
            cxmlini.GetSettings(h.XMLPath(), "oclcapi", "instcode", "", ref key);
            txtOCLCInstitutionalCode.StringValue = key;

            cxmlini.GetSettings(h.XMLPath(), "oclcapi", "holdingscode", "", ref key);
            txtOCLCHoldingsCode.StringValue = key;

            cxmlini.GetSettings(h.XMLPath(), "oclcapi", "schema", "Library Of Congress", ref key);
            cmbSchema.StringValue = key;
        }

        /// <summary>
        /// Calls the Apply handler directly with a new EventArgs. Close runs only if Apply returns
        /// without throwing.
        /// </summary>
        private void CmdOk_Activated(object sender, EventArgs e)
        {
            CmdApply_Activated(sender, new EventArgs());
            this.Close();
        }

        /// <summary>
        /// Writes each control back to the settings file. Several options are also pushed into
        /// clsGlobal at once, so running code sees them immediately. MainClass.LoadOptions runs
        /// last, after every key has been written. Checkbox states are saved as the exact strings
        /// that LoadPreferences tests for.
        /// </summary>
        private void CmdApply_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            // Blank text, or text containing "<", deletes the key instead of saving it.
            // LoadPreferences then leaves the combo's nib value in place.
            if (this.cmb_ApplicationFont.StringValue.Trim().Length > 0 && this.cmb_ApplicationFont.StringValue.IndexOf("<") == -1)
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "mac_font_name", this.cmb_ApplicationFont.StringValue);
            }
            else
            {
                cxmlini.DeleteSettings(h.XMLPath(), "settings", "mac_font_name");
            }

            if (this.cmb_Application_Font_Size.StringValue.Trim().Length > 0 && this.cmb_Application_Font_Size.StringValue.IndexOf("<") == -1)
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "mac_font_size", this.cmb_Application_Font_Size.StringValue);
            }
            else
            {
                cxmlini.DeleteSettings(h.XMLPath(), "settings", "mac_font_size");
            }

            // The editor font, font size and network timeout are saved as typed, with no numeric
            // check.
            cxmlini.SaveSettings(h.XMLPath(), "font", "name", this.cmbEditorFontName.StringValue);
            cxmlini.SaveSettings(h.XMLPath(), "font", "size", this.txtMarcEditorFontSize.StringValue);
            cxmlini.SaveSettings(h.XMLPath(), "settings", "network_folder_timeout", this.txtNetworkTimeout.StringValue);

            if (ck_enable_autosave.State == NSCellStateValue.On)
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "autosave", "1");
            }
            else
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "autosave", "-1");
            }

            // The path is written only when logging is on. Turning logging off leaves the
            // previously saved path in place.
            if (ckEnableLogging.State == NSCellStateValue.Off)
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "logging_editor", "false");
            } else
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "logging_editor", "true");
                cxmlini.SaveSettings(h.XMLPath(), "settings", "logging_editor_path", txtLoggingPath.StringValue);
            }

            // Saves "kd" or "c" and sets clsGlobal.UTF8Normalization to the matching
            // NormalizationForm, so the change takes effect in this session.
            if (this.rdKD.State == NSCellStateValue.On)
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "utfnotation", "kd");
                clsGlobal.UTF8Normalization = System.Text.NormalizationForm.FormKD;
            }
            else
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "utfnotation", "c");
                clsGlobal.UTF8Normalization = System.Text.NormalizationForm.FormC;
            }

            // Like normalization, the flag goes to clsGlobal.UseDiacritics as well as to the file.
            if (ckDiacritics.State == NSCellStateValue.On)
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "diacritics", "1");
                clsGlobal.UseDiacritics = true;
            }
            else
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "diacritics", "0");
                clsGlobal.UseDiacritics = false;
            }

            // Blank text, "marc8" and "utf8" (in any case) are saved lowercased, and a numeric
            // code page is saved as is. Any other text is cut before its first "(". The test is
            // IndexOf("(") > 0, so a "(" at position 0 leaves the text whole.
            string filesave = this.cmb_file_encoding.StringValue;
            if (filesave != "" && filesave.ToLower() != "marc8" && filesave.ToLower() != "utf8")
            {
                if (h.IsNumeric(filesave, ""))
                {
                    cxmlini.SaveSettings(h.XMLPath(), "settings", "defaultencoding", filesave);
                }
                else
                {
                    if (filesave.IndexOf("(") > 0)
                    {
                        // The cut drops the character just before "(" and then trims. For example,
                        // in "Latin1 (ISO-8859-1)" the "(" is at index 7, so Substring(0, 6) gives
                        // "Latin1".
                        filesave = filesave.Substring(0, filesave.IndexOf("(") - 1).Trim();
                    }
                    cxmlini.SaveSettings(h.XMLPath(), "settings", "defaultencoding", filesave);
                }
            }
            else
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "defaultencoding", filesave.ToLower());
            }

            // Like the settings above, the MARC21 flag is pushed to clsGlobal.IsMARC21
            // immediately.
            if (ckMARC21.State == NSCellStateValue.On)
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "marc21_format", "1");
                clsGlobal.IsMARC21 = true;
            }
            else
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "marc21_format", "0");
                clsGlobal.IsMARC21 = false;
            }

            cxmlini.SaveSettings(h.XMLPath(), "xslt", "marcxml", txtMARCXML.StringValue);
            clsGlobal.MARCXMLPath = txtMARCXML.StringValue;

            if (ckNativeOption.State == NSCellStateValue.On)
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "marcxml_sax", "1");
            }
            else
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "marcxml_sax", "0");
            }

            if (ckUseNamespace.State == NSCellStateValue.On)
            {
                cxmlini.SaveSettings(h.XMLPath(), "xslt", "namespace", "1");
                clsGlobal.UseNamespace = true;
            }
            else
            {
                cxmlini.SaveSettings(h.XMLPath(), "xslt", "namespace", "0");
                clsGlobal.UseNamespace = false;
            }

            // "saxon" is saved for every rdMSXML state except On.
            if (rdMSXML.State == NSCellStateValue.On)
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "xslt_engine", "msxml");
            }
            else
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "xslt_engine", "saxon");
            }

            if (ckAutoUpdate.State == NSCellStateValue.On)
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "autoupdate", "1");
                clsGlobal.AutoUpdate = true;
            }
            else
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "autoupdate", "0");
                clsGlobal.AutoUpdate = false;
            }

            if (ckOther880Linking.State == NSCellStateValue.On)
            {
                cxmlini.SaveSettings(h.XMLPath(), "sorting", "f880sort", "1");
            }
            else
            {
                cxmlini.SaveSettings(h.XMLPath(), "sorting", "f880sort", "0");
            }

            if (ckOther880Infile.State == NSCellStateValue.On)
            {
                cxmlini.SaveSettings(h.XMLPath(), "sorting", "f880sortinfile", "1");
            }
            else
            {
                cxmlini.SaveSettings(h.XMLPath(), "sorting", "f880sortinfile", "0");
            }

            // Saved as typed. LoadPreferences shows it again only if the folder exists at that
            // time.
            cxmlini.SaveSettings(h.XMLPath(), "network", "task_folder", txtLocationsTaskFolder.StringValue);


            try
            {
                // The path and file name are joined by concatenation, so the field needs a
                // trailing separator for the list to land inside the folder. The browse and reset
                // handlers add one, but typed text may not have it. Any failure, such as a missing
                // folder, is ignored.
                if (!System.IO.File.Exists(txtLocationsTaskFolder.StringValue + "_tasks.txt"))
                {
                    System.IO.File.Create(txtLocationsTaskFolder.StringValue + "_tasks.txt").Close();
                }
            } catch {}


            // Saved without the trailing-separator step that LoadPreferences applies when reading
            // the value back.
            cxmlini.SaveSettings(h.XMLPath(), "settings", "TempPath", this.txtLocationsTempPath.StringValue);

            if (ckILSEnable.State == NSCellStateValue.On)
            {

                // If ILS is enabled but no profile name is given, a message is shown, ILS is saved
                // as disabled, and the host, user, password and name are cleared. In this case and
                // in the disabled case below, ils_ignore_ssl, ils_z3950 and ils_z3950_id keep
                // their old values.
                if (cmbILSProfile.StringValue.Trim().Length == 0)
                {
                    h.MessageBox(this, "No ILS Profile has been selected.  No ILS options will be saved.", "ILS Integration Profile", false, false);
                    cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_enabled", "0");
                    cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_hostname", "");
                    cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_username", "");
                    cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_password", "");
                    cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_name", "");

                } else
                { 
                    cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_enabled", "1");
                    cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_hostname", txtILSHostName.StringValue);
                    cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_username", txtILSUsername.StringValue);
                    cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_password", txtILSPassword.StringValue);
                    cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_name", cmbILSProfile.StringValue);

                    if (ckILSIgnoreSSL.State == NSCellStateValue.On)
                    {
                        cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_ignore_ssl", "1");
                    } else
                    {
                        cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_ignore_ssl", "0");
                    }

                    if (ckILSUseZ3950.State == NSCellStateValue.On)
                    {
                        // The id is saved only when a profile is selected; with none selected,
                        // ils_z3950 is still set to "1" and the previously stored id stays. The
                        // index is valid for pzids because both lists were filled together.
                        if (cmbISLSelectZ3950Profile.SelectedIndex >= 0)
                        {
                            cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_z3950_id", (string)pzids[(int)cmbISLSelectZ3950Profile.SelectedIndex]);
                        }
                        cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_z3950", "1");
                    } else
                    {
                        cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_z3950", "0");
                    }
                }
            }
            else
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_enabled", "0");
                cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_hostname", "");
                cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_username", "");
                cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_password", "");
                cxmlini.SaveSettings(h.XMLPath(), "settings", "ils_name", "");
            }

            // Only one of the two compile options can be stored as on. If both boxes are on, the
            // MARC-8 block runs second and wins, leaving utf8 "0" and marc8 "1".
            if (this.ckCompileAsUTF8.State == NSCellStateValue.On)
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "marceditoralwayssaveutf8", "1");
                cxmlini.SaveSettings(h.XMLPath(), "settings", "marceditoralwayssavemarc8", "0");
            }
            else
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "marceditoralwayssaveutf8", "0");
            }

            if (this.ckCompileAsMARC8.State == NSCellStateValue.On)
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "marceditoralwayssaveutf8", "0");
                cxmlini.SaveSettings(h.XMLPath(), "settings", "marceditoralwayssavemarc8", "1");
            }
            else
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "marceditoralwayssavemarc8", "0");
            }

            cxmlini.SaveSettings(h.XMLPath(), "settings", "editor_encoding", this.cmbEditorDefaultEncoding.StringValue);
            cxmlini.SaveSettings(h.XMLPath(), "settings", "recordsperpage", this.txtMarcEditorRecordsPerPage.StringValue);


            if (ckPreviewMode.State == NSCellStateValue.On)
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "usePreview", "yes");
            }
            else
            {
                cxmlini.SaveSettings(h.XMLPath(), "settings", "usePreview", "no");
            }
            // The preview size and records per page are saved as text, with no numeric check.
            cxmlini.SaveSettings(h.XMLPath(), "settings", "usePreviewSize", this.txtPreviewSize.StringValue);


            // The tag fields, whose defaults include 001 and 245$a, are saved as typed, with no
            // format check.
            cxmlini.SaveSettings(h.XMLPath(), "settings", "control_tag", this.txtOtherControlNumberTag.StringValue);
            cxmlini.SaveSettings(h.XMLPath(), "settings", "call_tag", this.txtOtherCallNumberTag.StringValue);
            cxmlini.SaveSettings(h.XMLPath(), "settings", "title_tag", this.txtOtherTitleTag.StringValue);
            cxmlini.SaveSettings(h.XMLPath(), "settings", "author_tag", this.txtOtherAuthorTag.StringValue);

            // The five credential fields are encrypted with the same key string that
            // LoadPreferences uses to decrypt them.
            cxmlini.SaveSettings(h.XMLPath(), "oclcapi", "searchkey", h.Encrypt(txtOCLCSearchKey.StringValue, "ENCRYPTION_KEY_PLACEHOLDER"));
            cxmlini.SaveSettings(h.XMLPath(), "oclcapi", "metadatakey", h.Encrypt(txtOCLCMetadataKey.StringValue, "ENCRYPTION_KEY_PLACEHOLDER"));
            cxmlini.SaveSettings(h.XMLPath(), "oclcapi", "secretkey", h.Encrypt(txtOCLCSecretKey.StringValue, "ENCRYPTION_KEY_PLACEHOLDER"));
            cxmlini.SaveSettings(h.XMLPath(), "oclcapi", "principalID", h.Encrypt(txtPrincipalID.StringValue, "ENCRYPTION_KEY_PLACEHOLDER"));
            cxmlini.SaveSettings(h.XMLPath(), "oclcapi", "principalIDNS", h.Encrypt(txtPrincipalDNS.StringValue, "ENCRYPTION_KEY_PLACEHOLDER"));
            cxmlini.SaveSettings(h.XMLPath(), "oclcapi", "instcode", txtOCLCInstitutionalCode.StringValue);
            cxmlini.SaveSettings(h.XMLPath(), "oclcapi", "holdingscode", txtOCLCHoldingsCode.StringValue);
            cxmlini.SaveSettings(h.XMLPath(), "oclcapi", "schema", this.cmbSchema.StringValue);

            // Called after every write, so the options reloaded here include the values from this
            // Apply.
            MainClass.LoadOptions();
        }

        /// <summary>
        /// Closes without writing anything, so edits made since the last Apply are not saved.
        /// </summary>
        private void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Hands the key-request page address to helpers.ShellOpen.
        /// </summary>
        private void CmbRequestKey_Activated(object sender, EventArgs e)
        {
            helpers.ShellOpen("https://www.worldcat.org/config");
        }

        /// <summary>
        /// Fetches holdings codes for the institution code, using the metadata key, secret and
        /// principal values currently typed in the form rather than the saved ones. Five fields are
        /// checked for blank text in a fixed order, and the first blank one stops the method with
        /// its own message.
        /// </summary>
        private void CmdOCLCGetCodes_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();

            if (this.txtOCLCInstitutionalCode.StringValue.Trim().Length == 0)
            {
                h.MessageBox(this, "The Institution Code must be present for MarcEdit to retrieve your available holding codes", "", false, false);
                return;
            }

            if (this.txtOCLCMetadataKey.StringValue.Trim().Length == 0)
            {
                h.MessageBox(this, "Metadata API Key must be defined.", "", false, false);
                return;
            }

            if (this.txtOCLCSecretKey.StringValue.Trim().Length == 0)
            {
                h.MessageBox(this, "The secret key value must be defined.", "", false, false);
                return;
            }

            if (this.txtPrincipalID.StringValue.Trim().Length == 0)
            {
                h.MessageBox(this, "PrincipleID must be defined.", "", false, false);
                return;
            }
            if (this.txtPrincipalDNS.StringValue.Trim().Length == 0)
            {
                h.MessageBox(this, "PrincipleDNS must be defined.", "", false, false);
                return;
            }

            // Configured through properties here, while CmdOCLCValidateKeys_Activated passes the
            // same four values to the constructor.
            oclc_api.oclc_api_metadata o = new oclc_api.oclc_api_metadata();
            o.WorldCat_Service_URI = "https://worldcat.org/bib/holdinglibraries";
            o.PrincipleID = txtPrincipalID.StringValue;
            o.PrincipleIDNS = txtPrincipalDNS.StringValue;
            o.Wskey = txtOCLCMetadataKey.StringValue;
            o.Secret_Key = txtOCLCSecretKey.StringValue;
            string[] codes = o.WorldCatRetrieveHoldingCodes(txtOCLCInstitutionalCode.StringValue);

            // RemoveAll empties only the list, not the current text. A failed lookup therefore
            // leaves an empty list with the old text still shown.
            txtOCLCHoldingsCode.RemoveAll();
            if (codes != null)
            {
                foreach (string code in codes)
                {
                    txtOCLCHoldingsCode.Add(NSObject.FromObject(code));
                    // Sets the text only while it is blank, so the first returned code fills an
                    // empty field and later codes only join the list.
                    if (txtOCLCHoldingsCode.StringValue.Trim().Length == 0)
                    {
                        txtOCLCHoldingsCode.StringValue = code;
                    }
                }
            } else
            {
                // A null result means failure, and o.LastError supplies the message text.
                h.MessageBox(this, "An error has occurred: \n" + o.LastError, "", false, false);
            }
        }

        /// <summary>
        /// Tests the search key and then the metadata credentials, each only when its field is
        /// non-empty, coloring the fields green or red. The outcome is saved under
        /// oclcapi/IsValidate. A failed search key returns at once, so the metadata test is skipped
        /// and IsValidate is not written. With both fields empty, nothing is tested and "0" is
        /// saved.
        /// </summary>
        private void CmdOCLCValidateKeys_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            bool validated = false;

            if (txtOCLCSearchKey.StringValue.Length > 0)
            {
                oclc_api_search s = new oclc_api_search(txtOCLCSearchKey.StringValue);
                // Runs a fixed keyword search. The key counts as good when the response text
                // contains "searchRetrieveResponse" anywhere.
                string results = s.SearchWorldCat("building digital libraries", oclc_api_search.Query_Type.keyword);
                if (results.IndexOf("searchRetrieveResponse") > -1)
                {
                    // KEY GOOD!
                    txtOCLCSearchKey.BackgroundColor = NSColor.Green;
                    h.MessageBox(this, "Congratulations!  Your OCLC Search API Key was validated.", "", false, false);
                    validated = true;
                }
                else
                {
                    // KEY BAD!
                    txtOCLCSearchKey.BackgroundColor = NSColor.Red;
                    h.MessageBox(this, "An error occurred during the request.  Please double check that the Search key is valid and run the validation again.", "", false, false);
                    validated = false;
                    return;
                }
            }

            if (txtOCLCMetadataKey.StringValue.Length > 0)
            {
                string id = txtOCLCInstitutionalCode.StringValue;
                string hid = txtOCLCHoldingsCode.StringValue;
                // Requests a fixed record number using the typed institution and holdings codes
                // and the LibraryOfCongress schema.
                string testid = "823520553";
                string schema = "LibraryOfCongress";
                string response = "";

                oclc_api.oclc_api_metadata m = new oclc_api.oclc_api_metadata(txtOCLCMetadataKey.StringValue, txtOCLCSecretKey.StringValue, txtPrincipalID.StringValue, txtPrincipalDNS.StringValue);

                m.WorldCat_Service_URI = "https://worldcat.org/bib/data";
                m.WorldCatGetRecord(schema, id, hid, testid, out response);

                // The credentials count as good when the response contains no "<html" in any case.
                if (response.ToLower().IndexOf("<html") == -1 )
                { 

                    // KEY GOOD!
                    txtOCLCMetadataKey.BackgroundColor = NSColor.Green;
                    txtOCLCSecretKey.BackgroundColor = NSColor.Green;
                    txtPrincipalID.BackgroundColor = NSColor.Green;
                    txtPrincipalDNS.BackgroundColor = NSColor.Green;
                    h.MessageBox(this, "Congratulations!  Your OCLC Metadata API Key was validated.", "", false, false);
                    validated = true;
                } else
                {
                    // KEY BAD!
                    txtOCLCMetadataKey.BackgroundColor = NSColor.Red;
                    txtOCLCSecretKey.BackgroundColor = NSColor.Red;
                    txtPrincipalID.BackgroundColor = NSColor.Red;
                    txtPrincipalDNS.BackgroundColor = NSColor.Red;
                    // The message shows m.LastResponseCode, not the response text, with tags
                    // removed by StripHTML.
                    h.MessageBox(this, "Could not validate your Metadata API keys.  The system returned the following response:\n\n" + StripHTML(m.LastResponseCode), "", false, false);
                    validated = false;
                }
            }

            // validated holds the result of the last test that ran, so a passing search key
            // followed by a failing metadata test saves "0".
            if (validated)
            {
                cxmlini.SaveSettings(h.XMLPath(), "oclcapi", "IsValidate", "1");
            }
            else
            {
                cxmlini.SaveSettings(h.XMLPath(), "oclcapi", "IsValidate", "0");
            }
        }

        /// <summary>
        /// Removes each match of the lazy pattern &lt;.*?&gt;, from a "&lt;" to the nearest "&gt;".
        /// For example, "&lt;b&gt;401&lt;/b&gt; Unauthorized" becomes "401 Unauthorized". By
        /// default "." does not match a newline, so a tag split across lines is left in place. A
        /// null input makes Regex.Replace throw ArgumentNullException.
        /// </summary>
        private string StripHTML(string inputString)
        {
            string pattern = "<.*?>";
            return Regex.Replace(inputString, pattern, string.Empty);
        }

        /// <summary>
        /// Outlet properties are filled by the runtime when the nib loads; each property name must
        /// match its outlet name in the interface file.
        /// </summary>
        [Outlet]
        NSButton ck_enable_autosave { get; set; }

        [Outlet]
        NSButton ckAutoUpdate { get; set; }

        [Outlet]
        NSButton ckCompileAsMARC8 { get; set; }

        [Outlet]
        NSButton ckCompileAsUTF8 { get; set; }

        [Outlet]
        NSButton ckDiacritics { get; set; }

        [Outlet]
        NSButton ckEnableLogging { get; set; }

        [Outlet]
        NSButton ckILSEnable { get; set; }

        [Outlet]
        NSButton ckILSIgnoreSSL { get; set; }

        [Outlet]
        NSButton ckILSUseZ3950 { get; set; }

        [Outlet]
        NSButton ckMARC21 { get; set; }

        [Outlet]
        NSButton ckNativeOption { get; set; }

        [Outlet]
        NSButton ckOther880Infile { get; set; }

        [Outlet]
        NSButton ckOther880Linking { get; set; }

        [Outlet]
        NSButton ckPreviewMode { get; set; }

        [Outlet]
        NSButton ckUseNamespace { get; set; }

        [Outlet]
        NSComboBox cmb_Application_Font_Size { get; set; }

        [Outlet]
        NSComboBox cmb_ApplicationFont { get; set; }

        [Outlet]
        NSComboBox cmb_file_encoding { get; set; }

        [Outlet]
        NSComboBox cmbEditorDefaultEncoding { get; set; }

        [Outlet]
        NSComboBox cmbEditorFontName { get; set; }

        [Outlet]
        NSComboBox cmbILSProfile { get; set; }

        [Outlet]
        NSComboBox cmbISLSelectZ3950Profile { get; set; }

        /// <summary>
        /// An NSButton despite the cmb prefix; its Activated event opens the key-request page.
        /// </summary>
        [Outlet]
        NSButton cmbRequestKey { get; set; }

        [Outlet]
        NSComboBox cmbSchema { get; set; }

        [Outlet]
        NSButton cmdApply { get; set; }

        [Outlet]
        NSButton cmdClose { get; set; }

        [Outlet]
        NSButton cmdCopyLocalFiles { get; set; }

        [Outlet]
        NSButton cmdILSNewProfile { get; set; }

        [Outlet]
        NSButton cmdILSOpen { get; set; }

        [Outlet]
        NSButton cmdLocationTaskFolderOpen { get; set; }

        [Outlet]
        NSButton cmdLocationTaskFolderReset { get; set; }

        [Outlet]
        NSButton cmdLocationTempPathOpen { get; set; }

        [Outlet]
        NSButton cmdOCLCGetCodes { get; set; }

        [Outlet]
        NSButton cmdOCLCValidateKeys { get; set; }

        [Outlet]
        NSButton cmdOk { get; set; }

        [Outlet]
        NSButton cmdOpenLogging { get; set; }

        [Outlet]
        NSButton cmdOpenMARCXML { get; set; }

        [Outlet]
        NSMatrix matrixEngine { get; set; }

        [Outlet]
        NSMatrix matrixNormalization { get; set; }

        /// <summary>
        /// Apply tests only rdKD, so any rdKD state other than On saves form C.
        /// </summary>
        [Outlet]
        NSButtonCell rdCForm { get; set; }

        [Outlet]
        NSButtonCell rdKD { get; set; }

        /// <summary>
        /// Apply tests only rdMSXML, so any rdMSXML state other than On saves "saxon".
        /// </summary>
        [Outlet]
        NSButtonCell rdMSXML { get; set; }

        [Outlet]
        NSButtonCell rdSaxon { get; set; }

        [Outlet]
        NSTextField txtILSHostName { get; set; }

        /// <summary>
        /// A secure text field, so the password is masked on screen; its text is still read and
        /// written through StringValue.
        /// </summary>
        [Outlet]
        NSSecureTextField txtILSPassword { get; set; }

        [Outlet]
        NSTextField txtILSUsername { get; set; }

        [Outlet]
        NSTextField txtLocationsTaskFolder { get; set; }

        [Outlet]
        NSTextField txtLocationsTempPath { get; set; }

        [Outlet]
        NSTextField txtLoggingPath { get; set; }

        /// <summary>
        /// A combo box despite the txt prefix; its value is read and saved through StringValue like
        /// the text fields.
        /// </summary>
        [Outlet]
        NSComboBox txtMarcEditorFontSize { get; set; }

        [Outlet]
        NSTextField txtMarcEditorRecordsPerPage { get; set; }

        [Outlet]
        NSTextField txtMARCXML { get; set; }

        [Outlet]
        NSTextField txtNetworkTimeout { get; set; }

        /// <summary>
        /// Also a combo box. CmdOCLCGetCodes_Activated fills its list, and its current text is the
        /// holdings code that Apply saves.
        /// </summary>
        [Outlet]
        NSComboBox txtOCLCHoldingsCode { get; set; }

        [Outlet]
        NSTextField txtOCLCInstitutionalCode { get; set; }

        [Outlet]
        NSTextField txtOCLCMetadataKey { get; set; }

        [Outlet]
        NSTextField txtOCLCSearchKey { get; set; }

        [Outlet]
        NSTextField txtOCLCSecretKey { get; set; }

        [Outlet]
        NSTextField txtOtherAuthorTag { get; set; }

        [Outlet]
        NSTextField txtOtherCallNumberTag { get; set; }

        [Outlet]
        NSTextField txtOtherControlNumberTag { get; set; }

        [Outlet]
        NSTextField txtOtherTitleTag { get; set; }

        [Outlet]
        NSTextField txtPreviewSize { get; set; }

        [Outlet]
        NSTextField txtPrincipalDNS { get; set; }

        [Outlet]
        NSTextField txtPrincipalID { get; set; }

        /// <summary>
        /// Disposes each connected outlet and sets its property to null. The null checks skip
        /// outlets that are already released, so the method can run more than once. After it runs,
        /// any handler that touches these properties would meet null.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ck_enable_autosave != null)
            {
                ck_enable_autosave.Dispose();
                ck_enable_autosave = null;
            }

            if (ckAutoUpdate != null)
            {
                ckAutoUpdate.Dispose();
                ckAutoUpdate = null;
            }

            if (ckCompileAsMARC8 != null)
            {
                ckCompileAsMARC8.Dispose();
                ckCompileAsMARC8 = null;
            }

            if (ckCompileAsUTF8 != null)
            {
                ckCompileAsUTF8.Dispose();
                ckCompileAsUTF8 = null;
            }

            if (ckDiacritics != null)
            {
                ckDiacritics.Dispose();
                ckDiacritics = null;
            }

            if (ckEnableLogging != null)
            {
                ckEnableLogging.Dispose();
                ckEnableLogging = null;
            }

            if (ckILSEnable != null)
            {
                ckILSEnable.Dispose();
                ckILSEnable = null;
            }

            if (ckILSIgnoreSSL != null)
            {
                ckILSIgnoreSSL.Dispose();
                ckILSIgnoreSSL = null;
            }

            if (ckILSUseZ3950 != null)
            {
                ckILSUseZ3950.Dispose();
                ckILSUseZ3950 = null;
            }

            if (ckMARC21 != null)
            {
                ckMARC21.Dispose();
                ckMARC21 = null;
            }

            if (ckNativeOption != null)
            {
                ckNativeOption.Dispose();
                ckNativeOption = null;
            }

            if (ckOther880Infile != null)
            {
                ckOther880Infile.Dispose();
                ckOther880Infile = null;
            }

            if (ckOther880Linking != null)
            {
                ckOther880Linking.Dispose();
                ckOther880Linking = null;
            }

            if (ckPreviewMode != null)
            {
                ckPreviewMode.Dispose();
                ckPreviewMode = null;
            }

            if (ckUseNamespace != null)
            {
                ckUseNamespace.Dispose();
                ckUseNamespace = null;
            }

            if (cmb_Application_Font_Size != null)
            {
                cmb_Application_Font_Size.Dispose();
                cmb_Application_Font_Size = null;
            }

            if (cmb_ApplicationFont != null)
            {
                cmb_ApplicationFont.Dispose();
                cmb_ApplicationFont = null;
            }

            if (cmb_file_encoding != null)
            {
                cmb_file_encoding.Dispose();
                cmb_file_encoding = null;
            }

            if (cmbEditorDefaultEncoding != null)
            {
                cmbEditorDefaultEncoding.Dispose();
                cmbEditorDefaultEncoding = null;
            }

            if (cmbEditorFontName != null)
            {
                cmbEditorFontName.Dispose();
                cmbEditorFontName = null;
            }

            if (cmbILSProfile != null)
            {
                cmbILSProfile.Dispose();
                cmbILSProfile = null;
            }

            if (cmbISLSelectZ3950Profile != null)
            {
                cmbISLSelectZ3950Profile.Dispose();
                cmbISLSelectZ3950Profile = null;
            }

            if (cmbRequestKey != null)
            {
                cmbRequestKey.Dispose();
                cmbRequestKey = null;
            }

            if (cmbSchema != null)
            {
                cmbSchema.Dispose();
                cmbSchema = null;
            }

            if (cmdApply != null)
            {
                cmdApply.Dispose();
                cmdApply = null;
            }

            if (cmdClose != null)
            {
                cmdClose.Dispose();
                cmdClose = null;
            }

            if (cmdCopyLocalFiles != null)
            {
                cmdCopyLocalFiles.Dispose();
                cmdCopyLocalFiles = null;
            }

            if (cmdILSNewProfile != null)
            {
                cmdILSNewProfile.Dispose();
                cmdILSNewProfile = null;
            }

            if (cmdILSOpen != null)
            {
                cmdILSOpen.Dispose();
                cmdILSOpen = null;
            }

            if (cmdLocationTaskFolderOpen != null)
            {
                cmdLocationTaskFolderOpen.Dispose();
                cmdLocationTaskFolderOpen = null;
            }

            if (cmdLocationTaskFolderReset != null)
            {
                cmdLocationTaskFolderReset.Dispose();
                cmdLocationTaskFolderReset = null;
            }

            if (cmdLocationTempPathOpen != null)
            {
                cmdLocationTempPathOpen.Dispose();
                cmdLocationTempPathOpen = null;
            }

            if (cmdOCLCGetCodes != null)
            {
                cmdOCLCGetCodes.Dispose();
                cmdOCLCGetCodes = null;
            }

            if (cmdOCLCValidateKeys != null)
            {
                cmdOCLCValidateKeys.Dispose();
                cmdOCLCValidateKeys = null;
            }

            if (cmdOk != null)
            {
                cmdOk.Dispose();
                cmdOk = null;
            }

            if (cmdOpenLogging != null)
            {
                cmdOpenLogging.Dispose();
                cmdOpenLogging = null;
            }

            if (cmdOpenMARCXML != null)
            {
                cmdOpenMARCXML.Dispose();
                cmdOpenMARCXML = null;
            }

            if (matrixEngine != null)
            {
                matrixEngine.Dispose();
                matrixEngine = null;
            }

            if (matrixNormalization != null)
            {
                matrixNormalization.Dispose();
                matrixNormalization = null;
            }

            // Each block touches only its own property, so the order of the blocks does not
            // matter.
            if (txtILSPassword != null)
            {
                txtILSPassword.Dispose();
                txtILSPassword = null;
            }

            if (rdCForm != null)
            {
                rdCForm.Dispose();
                rdCForm = null;
            }

            if (rdKD != null)
            {
                rdKD.Dispose();
                rdKD = null;
            }

            if (rdMSXML != null)
            {
                rdMSXML.Dispose();
                rdMSXML = null;
            }

            if (rdSaxon != null)
            {
                rdSaxon.Dispose();
                rdSaxon = null;
            }

            if (txtILSHostName != null)
            {
                txtILSHostName.Dispose();
                txtILSHostName = null;
            }

            if (txtILSUsername != null)
            {
                txtILSUsername.Dispose();
                txtILSUsername = null;
            }

            if (txtLocationsTaskFolder != null)
            {
                txtLocationsTaskFolder.Dispose();
                txtLocationsTaskFolder = null;
            }

            if (txtLocationsTempPath != null)
            {
                txtLocationsTempPath.Dispose();
                txtLocationsTempPath = null;
            }

            if (txtLoggingPath != null)
            {
                txtLoggingPath.Dispose();
                txtLoggingPath = null;
            }

            if (txtMarcEditorFontSize != null)
            {
                txtMarcEditorFontSize.Dispose();
                txtMarcEditorFontSize = null;
            }

            if (txtMarcEditorRecordsPerPage != null)
            {
                txtMarcEditorRecordsPerPage.Dispose();
                txtMarcEditorRecordsPerPage = null;
            }

            if (txtMARCXML != null)
            {
                txtMARCXML.Dispose();
                txtMARCXML = null;
            }

            if (txtNetworkTimeout != null)
            {
                txtNetworkTimeout.Dispose();
                txtNetworkTimeout = null;
            }

            if (txtOCLCHoldingsCode != null)
            {
                txtOCLCHoldingsCode.Dispose();
                txtOCLCHoldingsCode = null;
            }

            if (txtOCLCInstitutionalCode != null)
            {
                txtOCLCInstitutionalCode.Dispose();
                txtOCLCInstitutionalCode = null;
            }

            if (txtOCLCMetadataKey != null)
            {
                txtOCLCMetadataKey.Dispose();
                txtOCLCMetadataKey = null;
            }

            if (txtOCLCSearchKey != null)
            {
                txtOCLCSearchKey.Dispose();
                txtOCLCSearchKey = null;
            }

            if (txtOCLCSecretKey != null)
            {
                txtOCLCSecretKey.Dispose();
                txtOCLCSecretKey = null;
            }

            if (txtOtherAuthorTag != null)
            {
                txtOtherAuthorTag.Dispose();
                txtOtherAuthorTag = null;
            }

            if (txtOtherCallNumberTag != null)
            {
                txtOtherCallNumberTag.Dispose();
                txtOtherCallNumberTag = null;
            }

            if (txtOtherControlNumberTag != null)
            {
                txtOtherControlNumberTag.Dispose();
                txtOtherControlNumberTag = null;
            }

            if (txtOtherTitleTag != null)
            {
                txtOtherTitleTag.Dispose();
                txtOtherTitleTag = null;
            }

            if (txtPreviewSize != null)
            {
                txtPreviewSize.Dispose();
                txtPreviewSize = null;
            }

            if (txtPrincipalDNS != null)
            {
                txtPrincipalDNS.Dispose();
                txtPrincipalDNS = null;
            }

            if (txtPrincipalID != null)
            {
                txtPrincipalID.Dispose();
                txtPrincipalID = null;
            }
        }

    }
}

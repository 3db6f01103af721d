/*
 * Fills the plugin manager window's two tables and handles its buttons. The available list comes
 * from tab-separated text returned by the helper. The installed list comes from the dll files in
 * the user-data plugins folder, minus any assembly named in _remove.txt. Remove appends the
 * selected plugins to _remove.txt and drops their rows. Download either opens the plugin's web
 * page or fetches the file through the helper. The static helpers.domains table links each
 * assembly name to its plugin_funct record: LoadInstalledPlugins fills it and CmdRemove_Activated
 * reads it.
 */
using System;

using Foundation;
using AppKit;
using System.Collections;
using System.IO;
using System.Reflection;

namespace Mac_MarcEdit
{
	public partial class frmPluginManagerController : NSWindowController
	{
        /// <summary>
        /// Wraps tbAvailablePlugins; column 2 of each row holds the plugin's URL, which
        /// CmdDownload_Activated reads.
        /// </summary>
        private TableController tableAvailablePluginsController;
        /// <summary>
        /// Wraps tbInstalledPlugins; column 2 of each row holds the assembly name used as the key
        /// into helpers.domains.
        /// </summary>
        private TableController tableInstalledPluginsController;
		#region Constructors

		// Called when created from unmanaged code
		public frmPluginManagerController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmPluginManagerController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Call to load from the XIB/NIB file
		public frmPluginManagerController () : base ("frmPluginManager")
		{
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion
		
		//strongly typed window accessor
		public new frmPluginManager Window {
			// Casts the base window to the concrete type that the XIB named in the parameterless
			// constructor produces.
			get {
				return (frmPluginManager)base.Window;
			}
		}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            //helper constructor
            helpers objHelper = new helpers();
            objHelper.SizeLabels(this.Window, null);

            //create table controllers
            tableAvailablePluginsController = new TableController(tbAvailablePlugins);
            // Both table controllers must exist before the load calls below, because those methods
            // clear and fill them.
            tableInstalledPluginsController = new TableController(tbInstalledPlugins);


            //Connect Events
            cmdClose.Activated += CmdClose_Activated;
            cmdRemove.Activated += CmdRemove_Activated;
            cmdDownload.Activated += CmdDownload_Activated;
            
            //Load plugin Information
            LoadAvailablePlugins();
            LoadInstalledPlugins();
        }

        void LoadAvailablePlugins()
        {

            helpers objHelper = new helpers();
            tableAvailablePluginsController.ClearItems();

            try
            {
                // Each non-blank line is one plugin, split on tabs into its columns.
                foreach (string line in objHelper.GetAvailablePlugins().Split("\n".ToCharArray()))
                {
                    if (line.Trim().Length > 0)
                    {
                        string[] split = line.Split("\t".ToCharArray());


                        TObject objTObject = new TObject("", "", "", "",
                                     "", "", "",
                                     "", "", "");
                        // A line needs at least three tab fields; a shorter line throws, and the
                        // catch below reports it and stops reading the remaining lines.
                        objTObject.column1 = split[0];
                        objTObject.column2 = split[1];
                        objTObject.column3 = split[2];
                        // The fourth field is optional, so column4 stays empty when it is absent.
                        if (split.Length > 3)
                        {
                            objTObject.column4 = split[3];
                        }

                        tableAvailablePluginsController.Add(objTObject);
                    }
                }
            }
            catch (Exception error)
            {
                objHelper.MessageBox(this, error.ToString(), "", false, false);
            }
        }

        void LoadInstalledPlugins()
        {
            helpers objHelper = new helpers();
            // Maps the assembly name in the first field of each _remove.txt line to the path in
            // the second field.
            Hashtable plugins_to_remove = new Hashtable();
            tableInstalledPluginsController.ClearItems();
            if (File.Exists(objHelper.UserDataPath() + "plugins" +
                            Path.DirectorySeparatorChar.ToString() +
                            "_remove.txt"))
            {
                StreamReader objRemove =
                    new StreamReader(objHelper.UserDataPath() + "plugins" +
                            Path.DirectorySeparatorChar.ToString() +
                            "_remove.txt");
                while (objRemove.Peek() > -1)
                {
                    string lineIn = objRemove.ReadLine();
                    // Every non-blank line must contain a tab; otherwise line[1] is out of range.
                    if (lineIn.Trim().Length > 0)
                    {
                        string[] line = lineIn.Split("\t".ToCharArray());
                        // Repeated entries for the same assembly are ignored, so the first path
                        // listed wins.
                        if (!plugins_to_remove.ContainsKey(line[0]))
                        {
                            plugins_to_remove.Add(line[0], line[1]);
                        }
                    }
                }
                objRemove.Close();
            }

            string plugin_dir = objHelper.UserDataPath() + "plugins" +
                            Path.DirectorySeparatorChar.ToString();

            try
            {
                if (!Directory.Exists(plugin_dir))
                {
                    // Any failure to create the folder is swallowed here and left for the GetFiles
                    // call below.
                    Directory.CreateDirectory(plugin_dir);
                }
            }
            catch { 

                //no-op
            }
            string[] installed_plugins = Directory.GetFiles(plugin_dir);
            tableInstalledPluginsController.ClearItems();
            Assembly[] currentAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (string s in installed_plugins)
            {
                // The suffix test is case-sensitive and does not require a preceding dot.
                if (s.EndsWith("dll"))
                {

                    try
                    {

                        // Reads the file's assembly name without loading it for execution. A file
                        // that is not a .NET assembly raises BadImageFormatException and is
                        // skipped below.
                        Assembly t = Assembly.ReflectionOnlyLoadFrom(s);
                        Assembly iCurrentAssembly = null;
                        FileInfo objFI = new FileInfo(s);
                        TObject objTObject = new TObject("", "", "", "", "", "", "", "", "", "");

                        // An assembly already in helpers.domains reuses its recorded Assembly
                        // object, so LoadFile is not called again for it.
                        if (helpers.domains.ContainsKey(t.GetName().Name))
                        {
                            iCurrentAssembly = ((helpers.plugin_funct)helpers.domains[t.GetName().Name]).assembly;
                        }
                        else
                        {
                            iCurrentAssembly = Assembly.LoadFile(s);
                        }

                        helpers.plugin_funct po = new helpers.plugin_funct();
                        string friendlyName = "";
                        foreach (object cA in iCurrentAssembly.GetCustomAttributes(false))
                        {

                            // Compares exact runtime types, so only an AssemblyTitleAttribute sets
                            // the display name; friendlyName stays empty when the attribute is
                            // missing.
                            if (cA.GetType() == Type.GetType("System.Reflection.AssemblyTitleAttribute"))
                            {

                                friendlyName = ((AssemblyTitleAttribute)cA).Title;
                            }
                        }

                        // Plugins pending removal are left out of the table and are not added to
                        // helpers.domains, even though LoadFile has already run for them.
                        if (plugins_to_remove.ContainsKey(iCurrentAssembly.GetName().Name))
                        {
                            continue;
                        }
                        objTObject.column1 = friendlyName;
                        objTObject.column2 = iCurrentAssembly.GetName().Name;
                        objTObject.column3 = (iCurrentAssembly.GetName().Version.Major).ToString() +
                                                                    "." +
                                                                    (iCurrentAssembly.GetName().Version.Minor).ToString() +
                                                                    "." +
                                                                    (iCurrentAssembly.GetName().Version.Build).ToString();
                        tableInstalledPluginsController.Add(objTObject);
                        po.name = friendlyName;
                        po.obj_name = iCurrentAssembly.GetName().Name;
                        po.path = s;
                        po.assembly = iCurrentAssembly;
                        // Every row added above ends up with a domains entry under its column-2
                        // name, which the remove handler relies on.
                        if (!helpers.domains.ContainsKey(iCurrentAssembly.GetName().Name))
                        {
                            helpers.domains.Add(iCurrentAssembly.GetName().Name, po);
                        }
                        
                    }
                    catch (BadImageFormatException)
                    {
                        continue;
                    }
                    catch (Exception er)
                    {
                        objHelper.MessageBox(this, er.ToString(), "", false, false);
                    }
                }
            }
        }

        void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        void CmdRemove_Activated(object sender, EventArgs e)
        {
            helpers objHelper = new helpers();
            // Opens the file in append mode with UTF-8 and no byte-order mark, so earlier pending
            // removals are kept.
            StreamWriter objRemove = new
                            StreamWriter(objHelper.UserDataPath() + "plugins" +
                            Path.DirectorySeparatorChar.ToString() +
                            "_remove.txt", true, new System.Text.UTF8Encoding(false));

             ArrayList objAL = new ArrayList();

            for (int i = 0; i < tableInstalledPluginsController.GetRowCount(); i++)
            {
                if (tableInstalledPluginsController.IsSelected(i))
                {
                    // Looks up the plugin record by the assembly name in column 2 and writes its
                    // name and path, tab-separated, which is the format LoadInstalledPlugins
                    // parses.
                    helpers.plugin_funct po = (helpers.plugin_funct)helpers.domains[tableInstalledPluginsController.GetItem(i, 1)];
                    objRemove.WriteLine(po.obj_name + "\t" + po.path);

                    objAL.Add(i);
                }
            }
            objRemove.Flush();
            if (objAL.Count > 0)
            {

                // Deletes rows from the highest selected index down. With rows 1 and 3 selected,
                // deleting row 1 first would shift row 3 to index 2.
                for (int j = objAL.Count - 1; j >= 0; j--)
                {
                    objHelper.MessageBox(this, j.ToString(), "", false,false);
                    tableInstalledPluginsController.DeleteItem((int)objAL[j]);
                }
            }
            objRemove.Close();
            // The assembly stays loaded; removal takes effect only after a restart.
            objHelper.MessageBox(this, "These plugins will be removed the next time your restart MarcEdit", "", false, false);
        }

        void CmdDownload_Activated(object sender, EventArgs e)
        {

            helpers objHelper = new helpers();
            for (int i = 0; i < tableAvailablePluginsController.GetRowCount(); i++)
            {
                if (tableAvailablePluginsController.IsSelected(i))
                {
                    string sURL = tableAvailablePluginsController.GetItem(i, 1);
                    // URLs that do not contain this host substring open in the browser, but only
                    // if they parse as absolute http or https addresses. Other strings are
                    // ignored.
                    if (sURL.IndexOf("marcedit.example") == -1)
                    {
                        Uri objUri;
                        if (Uri.TryCreate(sURL, UriKind.Absolute, out objUri) &&
                            (objUri.Scheme == Uri.UriSchemeHttp || objUri.Scheme == Uri.UriSchemeHttps))
                        {
                            helpers.ShellOpen(objUri.AbsoluteUri);
                        }
                    }
                    else
                    {
                        // URLs that contain the substring are downloaded through the helper, and
                        // installation waits until the next restart.
                        objHelper.DownloadPluginFile(sURL);
                        objHelper.MessageBox(this, "This plugin will be installed when MarcEdit restarts.", "", false, false);
                    }
                }
            }
        }
    }
}

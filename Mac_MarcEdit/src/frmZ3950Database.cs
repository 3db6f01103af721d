/*
 * Edits one Z39.50 service entry in an XML settings file through a form window. A caller loads the
 * window, then calls LoadDatabaseProperites with the file path and a numeric service id. That call
 * fills every field from the service[@id='N'] element and remembers the path and id. Save writes
 * each field back under the same selector, adds fixed type and threaded values, refreshes
 * whichever opener was assigned and closes. The window class itself adds nothing to NSWindow
 * beyond registration.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;


namespace Mac_MarcEdit
{
    [Register("frmZ3950DatabaseProperties")]
    public class frmZ3950DatabaseProperties : NSWindow
    {
        public frmZ3950DatabaseProperties(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public frmZ3950DatabaseProperties(NSCoder coder) : base(coder) { }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
    [Register("frmZ3950DatabasePropertiesController")]
    public class frmZ3950DatabasePropertiesController : NSWindowController
    {
        /// <summary>
        /// Openers that Save notifies after writing; only the first non-null one, in the order
        /// declared here, is refreshed, so a caller normally assigns just one.
        /// </summary>
        internal frmZ3950Controller pHostController = null;
        internal frmZ3950ManageDatabasesController pManageHost = null;
        internal frmPreferencesController pPreferences = null;

        #region Properties
        [Outlet]
        NSTextField txtDatabasePort { get; set; }
        [Outlet]
        NSTextField txtDatabaseName { get; set; }
        [Outlet]
        NSTextField txtDatabaseHost { get; set; }
        [Outlet]
        NSTextField txtDatabase { get; set; }
        [Outlet]
        NSComboBox list_syntax { get; set; }
        [Outlet]
        NSTextField txtDatabaseUsername { get; set; }
        [Outlet]
        NSSecureTextField txtDatabasePassword { get; set; }
        [Outlet]
        NSButton ckOverride { get; set; }
        [Outlet]
        NSButton cmdSave { get; set; }
        [Outlet]
        NSButton cmdClose { get; set; }
        internal int pid = -99;
        internal string ppath = "";
        #endregion
        #region Constructors
        // Called when created from unmanaged code
        public frmZ3950DatabasePropertiesController(IntPtr handle) : base(handle) { }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmZ3950DatabasePropertiesController(NSCoder coder) : base(coder) { }

        // Call to load from the XIB/NIB file
        public frmZ3950DatabasePropertiesController() : base("frmZ3950DatabaseProperties") { }
        #endregion

        #region Overrides
        /// <summary>
        /// Buttons are wired here because outlets are only connected once the nib has loaded; the
        /// window is then handed to helpers.SizeLabels.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            cmdClose.Activated += CmdClose_Activated;
            cmdSave.Activated += CmdSave_Activated;


            helpers hfunc = new helpers();
            hfunc.SizeLabels(this.Window, null);
        }



        #endregion
        #region TriggeredActions
        private void CmdSave_Activated(object sender, EventArgs e)
        {
            helpers hfunc = new helpers();
            cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "name", txtDatabaseName.StringValue);

            cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "host", txtDatabaseHost.StringValue);
            cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "port", txtDatabasePort.StringValue);
            cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "database", txtDatabase.StringValue);
            cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "syntax", list_syntax.StringValue);
            cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "username", txtDatabaseUsername.StringValue);
            cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "password", txtDatabasePassword.StringValue);
            cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "type", "z39.50");
            cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "threaded", "yes");

            // The checkbox maps to the search_pause key as the text yes when on and no otherwise,
            // which matches the case-insensitive yes test used when loading.
            if (ckOverride.State == NSCellStateValue.On)
                cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "search_pause", "yes");
            else
                cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "search_pause", "no");
            
            // Refreshes the opener so it shows the saved values: the search controller reloads its
            // current_id default, the manager rebuilds its list, or the preferences window reloads
            // its profile.
            if (this.pHostController != null)
                this.pHostController.LoadDefault("current_id", "");
            else if (this.pManageHost != null)
                this.pManageHost.Reload();
            else if (this.pPreferences != null)
                this.pPreferences.LoadILSProfile();

            this.Close();
        }



        /// <summary>
        /// Discards edits: nothing reaches the file until Save, so closing here leaves the service
        /// element as it was.
        /// </summary>
        private void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion
        #region Methods

        /// <summary>
        /// The window must already be loaded, because this writes straight into the outlets;
        /// LoadWindow or reading Window does that. Path and id are stored so a later Save targets
        /// the same element.
        /// </summary>
        internal void LoadDatabaseProperites(String path, int id)
        {
            pid = id;
            ppath = path;
            
            helpers hfunc = new helpers();
            String sid = Convert.ToString(id);

            // One buffer is shared by every read, so each field is copied out right after its own
            // call, before the next call reuses the buffer.
            string sTemp = "";
            cxmlini.BatchGetSettings(path, "service[@id='" + sid + "']", "name", "", ref sTemp);
            txtDatabaseName.StringValue = sTemp;
            cxmlini.BatchGetSettings(path, "service[@id='" + sid + "']", "host", "", ref sTemp);
            txtDatabaseHost.StringValue = sTemp;
            cxmlini.BatchGetSettings(path, "service[@id='" + sid + "']", "port", "", ref sTemp);
            txtDatabasePort.StringValue = sTemp;
            cxmlini.BatchGetSettings(path, "service[@id='" + sid + "']", "database", "", ref sTemp);
            txtDatabase.StringValue = sTemp;
            cxmlini.BatchGetSettings(path, "service[@id='" + sid + "']", "syntax", "", ref sTemp);
            list_syntax.StringValue = sTemp;
            cxmlini.BatchGetSettings(path, "service[@id='" + sid + "']", "username", "", ref sTemp);
            txtDatabaseUsername.StringValue = sTemp;
            cxmlini.BatchGetSettings(path, "service[@id='" + sid + "']", "password", "", ref sTemp);
            txtDatabasePassword.StringValue = sTemp;
            // Reads from ppath, which holds the same path assigned at the top of this method.
            cxmlini.BatchGetSettings(ppath, "service[@id='" + sid + "']", "search_pause", "", ref sTemp);

            // Any stored text other than yes, ignoring case, leaves the checkbox off, and so does
            // an empty value; for example YES turns it on, while no or a blank value turns it off.
            if (sTemp.ToLower() == "yes")
                ckOverride.State = NSCellStateValue.On;
            else
                ckOverride.State = NSCellStateValue.Off;

        }
        #endregion
        /// <summary>
        /// Hides the base property to return the window typed as the registered window class; the
        /// cast throws if the nib's window is of another class.
        /// </summary>
        new public frmZ3950DatabaseProperties Window
        {
            get { return (frmZ3950DatabaseProperties)base.Window; }
        }

        /// <summary>
        /// Disposes each connected outlet and sets it to null so the native controls are released;
        /// each one is checked first because an outlet may never have been connected.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (txtDatabasePort != null)
            {
                txtDatabasePort.Dispose();
                txtDatabasePort = null;
            }
            if (txtDatabaseName != null)
            {
                txtDatabaseName.Dispose();
                txtDatabaseName = null;
            }
            if (txtDatabaseHost != null)
            {
                txtDatabaseHost.Dispose();
                txtDatabaseHost = null;
            }
            if (txtDatabase != null)
            {
                txtDatabase.Dispose();
                txtDatabase = null;
            }
            if (list_syntax != null)
            {
                list_syntax.Dispose();
                list_syntax = null;
            }
            if (txtDatabaseUsername != null)
            {
                txtDatabaseUsername.Dispose();
                txtDatabaseUsername = null;
            }
            if (txtDatabasePassword != null)
            {
                txtDatabasePassword.Dispose();
                txtDatabasePassword = null;
            }
            if (ckOverride != null)
            {
                ckOverride.Dispose();
                ckOverride = null;
            }
            if (cmdSave != null)
            {
                cmdSave.Dispose();
                cmdSave = null;
            }
            if (cmdClose != null)
            {
                cmdClose.Dispose();
                cmdClose = null;
            }
        }
    }
}

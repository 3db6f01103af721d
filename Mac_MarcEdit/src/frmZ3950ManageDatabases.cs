/*
 * Lists the services stored in an XML settings file in a table and lets the user add, modify,
 * delete or pick one. Rows come from mebatch_db/service elements, and each row gives id, name and
 * type. Add reserves a new id by incrementing the config id counter, then opens a Z39.50 or SRU
 * properties window. Modify opens the matching window for each selected row, and both properties
 * windows call Reload. With HideButtons set, activating a row stores its id as current_id and
 * tells the host to reload.
 */
using System;
using System.Xml;
using Foundation;
using AppKit;
using CoreGraphics;


namespace Mac_MarcEdit
{
    [Register("frmZ3950ManageDatabases")]
    public class frmZ3950ManageDatabases : NSWindow
    {
        public frmZ3950ManageDatabases(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public frmZ3950ManageDatabases(NSCoder coder) : base(coder) { }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }


    [Register("frmZ3950ManageDatabasesController")]
    public class frmZ3950ManageDatabasesController : NSWindowController
    {

        #region Variables
        /// <summary>
        /// Holds the table's rows; column 0 holds the service id and column 2 its type, and the
        /// handlers below read both back.
        /// </summary>
        TableController tableController;
        #endregion
        #region Properties
        [Outlet]
        NSButton cmdClose { get; set; }
        [Outlet]
        NSButton cmdDelete { get; set; }
        [Outlet]
        NSButton cmdModify { get; set; }
        [Outlet]
        NSTableView tableDatabaseList { get; set; }
        [Outlet]
        NSMenuItem mnuZ3950 { get; set; }
        [Outlet]
        NSMenuItem mnuSRU { get; set; }
        [Outlet]
        NSPopUpButton cmdAdd { get; set; }

        //Hide Buttons
        bool pbModify = false;
        /// <summary>
        /// Must be set before the window loads, since AwakeFromNib reads it once to hide the
        /// editing buttons; it also switches row activation into pick mode.
        /// </summary>
        public bool HideButtons
        {
            get { return pbModify; }
            set { pbModify = value; }
        }

        //path
        internal String pPath = "";

        //for returning the database being used.
        internal frmZ3950Controller pHost = null;

        #endregion

        #region Constructors
        // Called when created from unmanaged code
        public frmZ3950ManageDatabasesController(IntPtr handle) : base(handle) { }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmZ3950ManageDatabasesController(NSCoder coder) : base(coder) { }

        // Call to load from the XIB/NIB file
        public frmZ3950ManageDatabasesController() : base("frmZ3950ManageDatabases") { }
        #endregion

        #region Overrides
        /// <summary>
        /// The table controller is created before ReadDbs runs because ReadDbs clears and fills it;
        /// pPath therefore has to be assigned before the nib loads, or loading the XML fails.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            cmdClose.Activated += CmdClose_Activated;
            tableController = new TableController(tableDatabaseList);
            mnuZ3950.Activated += MnuZ3950_Activated;
            mnuSRU.Activated += MnuSRU_Activated;
            cmdDelete.Activated += CmdDelete_Activated;
            cmdModify.Activated += CmdModify_Activated;
            tableDatabaseList.Activated += TableDatabaseList_Activated;
            ReadDbs(pPath);
            SetButtons(HideButtons);
            
            helpers hfunc = new helpers();
            hfunc.SizeLabels(this.Window, null);
        }



        /// <summary>
        /// Acts only in pick mode: the first selected row's id is saved as current_id in the config
        /// element, and the loop stops there even if more rows are selected. Without a host the id
        /// is still saved, but the window stays open.
        /// </summary>
        private void TableDatabaseList_Activated(object sender, EventArgs e)
        {
            if (HideButtons == true && tableDatabaseList.SelectedRowCount > 0)
            {
                for (int index = 0; index < tableController.GetRowCount(tableDatabaseList); index++)
                {
                    if (tableDatabaseList.IsRowSelected(index))
                    {
                        String ID = tableController.GetItem(index, 0);
                        cxmlini.BatchSaveSettings(pPath, "config", "current_id", ID);
                        if (pHost != null)
                        {
                            pHost.LoadDefault("current_id", "");
                            this.Close();
                        }
                        break;
                    }

                }
            }
        }

        #endregion
        #region Triggers
        private void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens one properties window per selected row. A type column of sru, in any case, opens
        /// the SRU dialog with the id as text; any other type opens the Z39.50 dialog, which needs
        /// the id as an integer, so a non-numeric id throws here.
        /// </summary>
        private void CmdModify_Activated(object sender, EventArgs e)
        {
            helpers hnote = new helpers();
            if (tableDatabaseList.SelectedRowCount > 0)
            {
                for (int index = 0; index < tableController.GetRowCount(tableDatabaseList); index++)
                {
                    if (tableDatabaseList.IsRowSelected(index))
                    {
                        String ID = tableController.GetItem(index, 0);

                        if (tableController.GetItem(index, 2).ToLower() != "sru")
                        {
                            var frmZ = new frmZ3950DatabasePropertiesController();
                            // Loads the nib before the setters below, because
                            // LoadDatabaseProperites writes into outlets that exist only after
                            // loading.
                            frmZ.LoadWindow();
                            frmZ.pManageHost = this;
                            frmZ.ppath = this.pPath;
                            frmZ.LoadDatabaseProperites(pPath, Convert.ToInt32(ID));
                            frmZ.Window.Center();
                            frmZ.ShowWindow(this);
                        }
                        else
                        {
                            var frmSru = new frmSRUPropertiesController();
                            frmSru.LoadWindow();
                            frmSru.pManageHost = this;
                            frmSru.LoadRecord(ID);
                            frmSru.Window.Center();
                            frmSru.ShowWindow(this);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Removes the whole service element for each selected row, matched by the id in column 0,
        /// with no confirmation step.
        /// </summary>
        private void CmdDelete_Activated(object sender, EventArgs e)
        {
            helpers hfunc = new helpers();
            if (tableDatabaseList.SelectedRowCount > 0)
            {
                for (int index = 0; index < tableController.GetRowCount(tableDatabaseList); index++)
                {
                    if (tableDatabaseList.IsRowSelected(index))
                    {
                        String ID = tableController.GetItem(index, 0);
                        // The table is reloaded once, after every selected row is deleted.
                        cxmlini.BatchDeleteSettings(pPath, "service[@id='" + ID + "']", null);
                    }

                }
                Reload();
            }
        }

        /// <summary>
        /// Reserves the next service id from the counter stored under config: a stored 7 saves 8
        /// and opens the SRU dialog for record 8. The read uses -100 as its default, and when that
        /// value comes back nothing is created; a non-numeric counter makes Convert.ToInt32 throw.
        /// </summary>
        private void MnuSRU_Activated(object sender, EventArgs e)
        {
            helpers hfunc = new helpers();
            String sTemp = "";
            cxmlini.BatchGetSettings(pPath, "config", "id", "-100", ref sTemp);
            if (Convert.ToInt32(sTemp) == -100)
            {
                hfunc.MessageBox(this, "Unable to create new databases.", "Database Creation Error", false, false);
                return;
            }
            int i = Convert.ToInt32(sTemp) + 1;
            // The counter is saved before the dialog opens, so closing that dialog without saving
            // still uses up the id.
            cxmlini.BatchSaveSettings(pPath, "config", "id", i.ToString());

            var frmSru = new frmSRUPropertiesController();
            // Reading Window loads the nib, so the outlets exist before LoadRecord runs.
            frmSru.Window.Center();
            frmSru.pManageHost = this;
            frmSru.LoadRecord(i.ToString());
            frmSru.ShowWindow(this);
        }

        /// <summary>
        /// Same id reservation as the SRU item, but this opens the Z39.50 dialog and passes the new
        /// id to it as an integer.
        /// </summary>
        private void MnuZ3950_Activated(object sender, EventArgs e)
        {
            helpers hfunc = new helpers();
            String sTemp = "";
            cxmlini.BatchGetSettings(pPath, "config", "id", "-100", ref sTemp);
            if (Convert.ToInt32(sTemp) == -100)
            {
                hfunc.MessageBox(this, "Unable to create new databases.", "Database Creation Error", false, false);
                return;
            }
            int i = Convert.ToInt32(sTemp) + 1;
            cxmlini.BatchSaveSettings(pPath, "config", "id", i.ToString());

            var frmZ = new frmZ3950DatabasePropertiesController();
            frmZ.Window.Center();
            frmZ.pManageHost = this;
            frmZ.LoadDatabaseProperites(pPath, i);
            frmZ.ShowWindow(this);
        }

        /// <summary>
        /// Passing true hides the add, delete and modify controls, leaving only the table and
        /// Close; false shows them.
        /// </summary>
        private void SetButtons(bool bset)
        {
            cmdAdd.Hidden = bset;
            cmdDelete.Hidden = bset;
            cmdModify.Hidden = bset;

        }


        #endregion

        #region Methods
        /// <summary>
        /// Entry point for the properties windows, which call it after saving so that new or
        /// changed services appear.
        /// </summary>
        internal void Reload()
        {
            ReadDbs(pPath);
        }

        /// <summary>
        /// Clears the table, then refills it from the file; a missing or malformed file throws out
        /// of here. Each service needs an id attribute and name and type children; otherwise
        /// SelectSingleNode yields null, InnerText throws, and the empty catch skips that service.
        /// </summary>
        private void ReadDbs(String sPath)
        {
            tableController.ClearItems();

            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(sPath);
            XmlNodeList xList = xDoc.SelectNodes("mebatch_db/service");
            if (xList != null)
            {
                Int32 iCount = 0;
                foreach (XmlNode xNode in xList)
                {
                    try
                    {
                        // The seven trailing empty strings fill the remaining TObject columns,
                        // which this list leaves blank.
                        tableController.Add(new TObject(xNode.SelectSingleNode("@id").InnerText, xNode.SelectSingleNode("name").InnerText, xNode.SelectSingleNode("type").InnerText, "", "", "", "", "", "", ""));
                        iCount++;
                    }
                    catch { }
                }
            }
        }
        #endregion
        /// <summary>
        /// Returns the window typed as the registered window class; the cast throws if the nib
        /// holds another class.
        /// </summary>
        new public frmZ3950ManageDatabases Window
        {
            get { return (frmZ3950ManageDatabases)base.Window; }
        }

        /// <summary>
        /// Disposes each connected outlet and sets it to null, skipping any outlet that was never
        /// connected.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (cmdClose != null)
            {
                cmdClose.Dispose();
                cmdClose = null;
            }
            if (cmdDelete != null)
            {
                cmdDelete.Dispose();
                cmdDelete = null;
            }
            if (cmdModify != null)
            {
                cmdModify.Dispose();
                cmdModify = null;
            }
            if (tableDatabaseList != null)
            {
                tableDatabaseList.Dispose();
                tableDatabaseList = null;
            }
            if (mnuZ3950 != null)
            {
                mnuZ3950.Dispose();
                mnuZ3950 = null;
            }
            if (mnuSRU != null)
            {
                mnuSRU.Dispose();
                mnuSRU = null;
            }
            if (cmdAdd != null)
            {
                cmdAdd.Dispose();
                cmdAdd = null;
            }
        }
    }
}

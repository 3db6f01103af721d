/*
 * Drives the About window. Once its nib is loaded, AwakeFromNib fills the table outlet with a
 * fixed list of names and hooks up the Close button. It then writes the bundle's version numbers
 * into the version label and passes the window to the shared label-sizing helper. The rows are
 * held by a TableController stored in a field. The outlets are connected by the nib loader, so the
 * setup that touches them waits until AwakeFromNib.
 */
using System;

using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmAboutController")]
    public class frmAboutController : AppKit.NSWindowController
    {
        /// <summary>
        /// Created in BuildList from the table outlet and kept in a field rather than a local, so
        /// the controller that received the rows stays referenced after BuildList returns.
        /// </summary>
        private TableController tableController;

        [Outlet]
        private AppKit.NSButton cmdClose { get; set; }

        [Outlet]
        private AppKit.NSImageView imgURL { get; set; }

        [Outlet]
        private AppKit.NSTextField lbVersion { get; set; }

        [Outlet]
        private AppKit.NSTableView lsttable { get; set; }

        /// <summary>
        /// Disposes each native outlet wrapper and sets its property to null, so a repeat call
        /// skips every branch; after this runs, none of the outlets can be used by AwakeFromNib or
        /// the Close handler.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (cmdClose != null)
            {
                cmdClose.Dispose();
                cmdClose = null;
            }

            if (imgURL != null)
            {
                imgURL.Dispose();
                imgURL = null;
            }

            if (lsttable != null)
            {
                lsttable.Dispose();
                lsttable = null;
            }

            if (lbVersion != null)
            {
                lbVersion.Dispose();
                lbVersion = null;
            }
        }

        #region Constructors

        // Called when created from unmanaged code
        public frmAboutController(nint handle) : base(handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmAboutController(NSCoder coder) : base(coder)
        {
        }
        
        // Call to load from the XIB/NIB file
        public frmAboutController() : base("frmAbout")
        {
        }

        #endregion

        //strongly typed window accessor
        public new frmAbout Window
        {
            get
            {
                // Casts the base window to frmAbout; this throws InvalidCastException if the nib
                // supplies a window of another class, and yields null if no window is loaded.
                return (frmAbout)base.Window;
            }
        }
        //Custom Method
        public override void AwakeFromNib()
        {
            // The base call runs first; BuildList relies on the lsttable outlet, which the nib
            // loader has connected by the time AwakeFromNib is called.
            base.AwakeFromNib();
            BuildList();

            // Clicking Close runs CmdClose_Activated, which closes the window through this
            // controller.
            cmdClose.Activated += new EventHandler(CmdClose_Activated);

            // CFBundleVersion and CFBundleShortVersionString are standard Info.plist keys;
            // ToString is called on both results below with no null check, so both keys are needed
            // in the bundle's Info.plist.
            NSObject buildversion = NSBundle.MainBundle.InfoDictionary["CFBundleVersion"];
            NSObject version = NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"];

            // The short version comes first, then a dot, then the build value; for example, a
            // short version of 7.0 and a build of 215 give "Version : 7.0.215".
            lbVersion.StringValue = "Version : " + version.ToString() + "." + buildversion.ToString();


            helpers h = new helpers();
            // Runs after the version text is set, so the helper sees the label's final text.
            h.SizeLabels(this.Window, null);
        }

        //Control Events
         
        private void CmdClose_Activated(object sender, EventArgs e)
        {
            // Closing the window controller closes its window; the handler does nothing else.
            this.Close();
        }

        private void BuildList()
        {
            // Each call binds a new TableController to the table and replaces the one held in the
            // field.
            tableController = new TableController(lsttable);
            // Removes any existing rows before the adds, so the table holds only the list below.
            tableController.ClearItems();
            // Each row passes one name as the first of TObject's ten string arguments and leaves
            // the other nine empty.
            tableController.Add(new TObject("Ada Quillon", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Bram Ostrove", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Cora Lindqvist", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Dara Pellworth", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Elmo Tanshaw", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Fern Hollick", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Gale Ormsby", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Hugo Brannick", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Ines Varrow", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Juno Kettering", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Kip Arden Voss", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Lena Strathby", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Milo Fenwright", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Nora Ashgrove", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Otto Renwick", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Pia Castellane", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Quinn Harrowby", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Rhea Tolliver", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Saul Wenbury", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Tess Moravian", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Ugo Penhallow", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Vera Lockridge", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Wren Caddick", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Xena Thornbury", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Yara Blenkin", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Zeke Ambrose", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Alba Drummore", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Bo Ferrand", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Cyra Wexley", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Dane Holloway", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Elsa Trevane", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Finn Gaskell", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Gwen Ashby", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Hal Rookwood", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Ivo Sandell", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Jade Merrow", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Kai Brightmoor", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Lars Quenby", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Maeve Dorrington", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Nils Oakhurst", "", "", "", "", "", "", "", "", ""));
            tableController.Add(new TObject("Opal Farringdon", "", "", "", "", "", "", "", "", ""));
            
        }
    }
}

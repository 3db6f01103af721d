/*
 * Lets the user search a local bibliographic database and load the chosen records into a calling
 * MARC editor. AwakeFromNib connects the buttons and wraps the results table. A search fills
 * found_recs and the table rows in the same order, so row i always stands for found_recs[i].
 * Download writes the selected rows' records to a temporary file in the caller's encoding and
 * passes it to pCaller.LoadFile. HostName and TypeOfObject must be set before a search, and
 * pCaller before a download.
 */
using System;
using AppKit;
using Foundation;
using System.IO;
using System.Collections.Generic;
using System.Collections;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Window class registered under its nib name; it only passes construction and nib wake-up to
	/// NSWindow.
	/// </summary>
	[Register("frmSearchILSGeneric")]
	public class frmSearchILSGeneric : NSWindow
	{
		public frmSearchILSGeneric(IntPtr handle) : base (handle)
		{
		}

		[Export("initWithCoder:")]
		public frmSearchILSGeneric(NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib() 
		{
			base.AwakeFromNib();
		}
	}

	[Register("frmSearchILSGenericController")]
	public class frmSearchILSGenericController : NSWindowController
	{
        /// <summary>
        /// Passed as Database_Host to the local search.
        /// </summary>
        public string HostName
        {
            get
            {
                return phostname;
            }
            set
            {
                phostname = value;
            }
        }

        /// <summary>
        /// A search runs only when this equals "local", ignoring case; any other value just clears
        /// the previous results.
        /// </summary>
        public string TypeOfObject
        {
            get
            {
                return ptypeofobject;
            }
            set
            {
                ptypeofobject = value;
            }
        }

        public object SearchObject;
        /// <summary>
        /// Editor that receives downloaded records; its pEncoding is used for the temporary file,
        /// so it must be set before a download with a selection.
        /// </summary>
        public frmMarcEditorController pCaller;
        private string ptypeofobject = "";
        /// <summary>
        /// Raw record text from the last search, kept in the same order as the table rows.
        /// </summary>
        private ArrayList found_recs = new ArrayList();
        private string phostname = "";
        private TableController tbResults;

        [Outlet]
        private NSButton cmdClose { get; set; }

        [Outlet]
        private NSButton cmdDownloadSelected { get; set; }

        [Outlet]
        private NSButton cmdSearch { get; set; }

        [Outlet]
        private NSButton cmdSelectAll { get; set; }

        [Outlet]
        private NSButton cmdSelectNone { get; set; }

        [Outlet]
        private NSTextField lbFound { get; set; }

        [Outlet]
        private NSTableView tableResults { get; set; }

        [Outlet]
        private NSComboBox txtIndex { get; set; }

        [Outlet]
        private NSTextField txtSearch { get; set; }
        

        public frmSearchILSGenericController(IntPtr handle) : base (handle)
        {

        }
        [Export("initWithCoder:")]
        public frmSearchILSGenericController(NSCoder coder) : base (coder)
        {
            
        }
        /// <summary>
        /// Loads the window from the nib named "frmSearchILSGeneric".
        /// </summary>
        public frmSearchILSGenericController() : base ("frmSearchILSGeneric")
        {

        }

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
            // Handlers are attached here because the outlets are connected only once the nib has
            // loaded.
            cmdClose.Activated += CmdClose_Activated;
            cmdSearch.Activated += CmdSearch_Activated;

            // Must exist before any search, because the search handler clears it first.
            tbResults = new TableController(tableResults);
            cmdSelectAll.Activated += CmdSelectAll_Activated;
            cmdSelectNone.Activated += CmdSelectNone_Activated;
            cmdDownloadSelected.Activated += CmdDownloadSelected_Activated;
            helpers h = new helpers();
            h.SizeLabels(this.Window, null);
		}

        /// <summary>
        /// Walks every table row and writes found_recs[i] for each selected row, relying on the
        /// shared ordering. The window closes even when nothing is selected.
        /// </summary>
        void CmdDownloadSelected_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            if (tableResults.SelectedRowCount > 0)
            {

                string tmpFile = h.GenerateTempFile();
                StreamWriter file = new StreamWriter(tmpFile, false, this.pCaller.pEncoding);
                for (int i = 0; i < tbResults.GetRowCount(this.tableResults); i++)
                {
                    if (tableResults.IsRowSelected(i))
                    {
                        // Adding NewLine before WriteLine puts an empty line after each record, so
                        // two selected records come out as record, blank line, record, blank line.
                        string line = (string)found_recs[i] + System.Environment.NewLine;
                        file.WriteLine(line);
                    }
                }
                // The writer is closed before LoadFile so the file is complete when the editor
                // reads it.
                file.Close();
                this.pCaller.LoadFile(tmpFile, true, true, false);
            }
            this.Close();
        }

        void CmdSelectNone_Activated(object sender, EventArgs e)
        {
            this.tableResults.DeselectAll(this);
        }

        
        void CmdSelectAll_Activated(object sender, EventArgs e)
        {
            this.tableResults.SelectAll(this);
        }

        void CmdSearch_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            // Old results are dropped first so found_recs and the table cannot fall out of step.
            this.found_recs.Clear();
            this.tbResults.ClearItems();
            if (this.TypeOfObject.ToLower() == "local")
            {
                int searchIndex = 0;
                try
                {
                    bool has_loaded = false;
                    local_api.Bib_Actions b = new local_api.Bib_Actions();
                    b.Database_Host = this.HostName;
                    // Exact, case-sensitive match on the combo text: "author"→1, "title"→0,
                    // "keyword"→3, "isbn" or "issn"→2. Anything else, such as "Author", falls back
                    // to 0.
                    switch (this.txtIndex.StringValue)
                    {
                        case "author": //Author
                            searchIndex = 1;
                            break;
                        case "title": //Title
                            searchIndex = 0;
                            break;
                        case "keyword": //Keyword
                            searchIndex = 3;
                            break;
                        case "isbn": //ISBN
                        case "issn": //ISSN
                            searchIndex = 2;
                            break;
                        default:  //Title is default.
                            searchIndex = 0;
                            break;
                    }

                    string title, isbn, author;
                    title = isbn = author = "";
                    // Field tags come from the settings XML, with defaults 020$a, 245$a and 1xx$a.
                    // The title tag also picks the display line further down.
                    cxmlini.GetSettings(h.XMLPath(), "settings", "isbn_tag", "020$a", ref isbn);
                    b.Isbn_Field = isbn;
                    cxmlini.GetSettings(h.XMLPath(), "settings", "title_tag", "245$a", ref title);
                    b.Title_Field = title;
                    cxmlini.GetSettings(h.XMLPath(), "settings", "author_tag", "1xx$a", ref author);
                    b.Author_Field = author;
                    ArrayList found = b.Search(this.txtSearch.StringValue, searchIndex);
                    has_loaded = true;
                    string error_message = b.Error_Message;
                    string ApiKey = b.API_KEY;
                    // An error message from the search stops here; found_recs and the table are
                    // left empty.
                    if (error_message.Length > 0)
                    {
                        // The API key is shown ahead of the error text.
                        h.MessageBox(this, ApiKey + "\nError Message: \n" + error_message);
                        return;
                    }
                    // Copying into a string array makes every hit a string; a non-string element
                    // would throw and end in the catch below.
                    string[] results = new string[found.Count];
                    found.CopyTo(results);
                    this.found_recs.AddRange(results);
                    if (results.Length > 0)
                    {
                        this.lbFound.StringValue = results.Length.ToString() + " records were found....loading";
                        h.DoEvents();

                        this.tbResults.ClearItems();

                        foreach (string rec in results)
                        {
                            // Each record is split into its field lines, one per "\n".
                            string[] lines = rec.Split("\n".ToCharArray());
                            string title_display = "";
                            string isbn_display = "";
                            foreach (string tline in lines)
                            {
                                // Only the first three characters of the title tag are matched, so
                                // "245$a" looks for lines starting "=245". Substring(10) drops the
                                // fixed prefix: "=245  10$aMy title" gives "My title". A matching
                                // line shorter than ten characters throws into the catch.
                                if (tline.StartsWith("=" + title.Substring(0, 3)))
                                {
                                    title_display = tline.Substring(10);
                                }
                                else if (tline.StartsWith("=901") && tline.IndexOf("$ame") > - 1)
                                {
                                    isbn_display = tline.Split("$".ToCharArray())[1].Substring(3);
                                }
                            }

                            // Rows are added in found_recs order, which the download handler
                            // depends on.
                            this.tbResults.Add(new TObject(isbn_display, title_display));
                            h.DoEvents();
                        }
                        h.DoEvents();
                    } else {
                        h.MessageBox(this, "This search returned no results");
                    }
                    if (!has_loaded)
                        h.MessageBox(this, "Unabled to load dependency files...stopping.");
                }
                catch
                {
                    // Any exception during the search or while building the display rows ends up
                    // here.
                    h.MessageBox(this, "Unabled to load dependency files...stopping.");
                }
            }
        }

        void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }
		/// <summary>
		/// Gives typed access to the window by casting the base NSWindow.
		/// </summary>
		public new frmSearchILSGeneric Window {
			get { return (frmSearchILSGeneric)base.Window; }
		}

        /// <summary>
        /// Disposes each outlet that is still set and clears it, so a second call does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (cmdClose != null)
            {
                cmdClose.Dispose();
                cmdClose = null;
            }
            if (cmdDownloadSelected != null)
            {
                cmdDownloadSelected.Dispose();
                cmdDownloadSelected = null;
            }
            if (cmdSearch != null)
            {
                cmdSearch.Dispose();
                cmdSearch = null;
            }
            if (cmdSelectAll != null)
            {
                cmdSelectAll.Dispose();
                cmdSelectAll = null;
            }
            if (cmdSelectNone != null)
            {
                cmdSelectNone.Dispose();
                cmdSelectNone = null;
            }
            if (tableResults != null)
            {
                tableResults.Dispose();
                tableResults = null;
            }
            if (txtIndex != null)
            {
                txtIndex.Dispose();
                txtIndex = null;
            }
            if (txtSearch != null)
            {
                txtSearch.Dispose();
                txtSearch = null;
            }
            if (lbFound != null)
            {
                lbFound.Dispose();
                lbFound = null;
            }
        }
	}
}

/*
 * Converts a file of MARC records between MARC21 and UNIMARC, one record at a time. Open and Save
 * fill the source and destination fields from file dialogs, and the two direction buttons are kept
 * exclusive by hand. Process has the engine write the source as MARCXML to a temp file, then walks
 * its record elements. Each record is wrapped in its own marc:collection, transformed by the XSLT
 * stylesheet the direction buttons select, turned back into MARC through two more temp files, and
 * appended to the destination. A status label counts the records as they go.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using AppKit;
using Foundation;
using mengine60;

namespace Mac_MarcEdit
{
    public partial class frmUnimarcController : AppKit.NSWindowController
    {
        #region Constructors

        // Called when created from unmanaged code
        public frmUnimarcController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmUnimarcController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public frmUnimarcController() : base("frmUnimarc")
        {
        }
        #endregion

        //strongly typed window accessor
        public new frmUnimarc Window
        {
            // The cast needs the window loaded from the XIB to be a frmUnimarc; any other window
            // class makes it throw.
            get { return (frmUnimarc)base.Window; }
        }



        #region form functions
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            //Events
            cmdClose.Activated += CmdClose_Activated;
            cmdProcess.Activated += CmdProcess_Activated;
            cmdOpen.Activated += CmdOpen_Activated;
            cmdSave.Activated += CmdSave_Activated;
            // The direction buttons are handled in code rather than grouped, so each handler
            // switches the other button off.
            rdMARC21.Activated += RdMARC21_Activated;
            rdUnimarc.Activated += RdUnimarc_Activated;

            helpers h = new helpers();
            h.SizeLabels(this.Window, null);

        }

        /// <summary>
        /// Switching UNIMARC on turns MARC21 off. Switching it off leaves both off, and Process
        /// then treats that as UNIMARC to MARC21.
        /// </summary>
        private void RdUnimarc_Activated(object sender, EventArgs e)
        {
            if(rdUnimarc.State == NSCellStateValue.On)
            {
                rdMARC21.State = NSCellStateValue.Off;
            }
        }

        private void RdMARC21_Activated(object sender, EventArgs e)
        {
            if (rdMARC21.State == NSCellStateValue.On)
            {
                rdUnimarc.State = NSCellStateValue.Off;
            }
        }

        private void CmdSave_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string path = "";
            // The dialog opens at the saved "save" folder, or at the shared Documents folder when
            // none is stored.
            cxmlini.GetSettings(h.XMLPath(), "settings", "save", System.Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ref path);
            this.txtDest.StringValue = h.SaveDialog(Window, "Save File", path, new string[]{ "mrc", "*.*" });
        }

        private void CmdOpen_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string path = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "open", System.Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ref path);
            // The chosen source path replaces the field's text; the last argument is passed to the
            // helper unchanged.
            this.txtSource.StringValue = h.OpenDialog(this, "Open File", path, new string[] { "mrc", "*.*" }, true);
        }

        /// <summary>
        /// Runs the conversion on the UI thread, and uses DoEvents so the status label updates
        /// between records.
        /// </summary>
        private void CmdProcess_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            mengine60.mengine60 marcEngine = h.CreateMARCEngine();

            int iErrorID = 0;
            int reccount = 0;
            string source = this.txtSource.StringValue;
            string dest = this.txtDest.StringValue;
            string sTemp = h.GenerateTempFile();

            this.lbStatus.Hidden = false;

            if (!System.IO.File.Exists(source))
            {
                h.MessageBox(this, "Source File doesn't exists", "", false, false);
                return;
            }
            // Only a positive return from ReadMARCXML starts the record loop. Otherwise the method
            // goes straight to reporting zero records.
            int iRet = marcEngine.ReadMARCXML(ref source, ref sTemp, true, out iErrorID);

            if (iRet > 0)
            {
                // The destination is opened for overwrite as UTF-8 without a byte order mark, and
                // each converted record is appended to it in turn.
                StreamWriter sout = new StreamWriter(dest, false, new UTF8Encoding(false));
                XmlTextReader xtr;
                try
                {
                    xtr = new XmlTextReader(sTemp);
                }
                catch(Exception err)
                {
                    h.MessageBox(this, err.ToString(), "", false, false);
                    return;
                }
                try
                {
                    while (!xtr.EOF)
                    {
                        if (xtr.NodeType == XmlNodeType.Element && xtr.LocalName == "record")
                        {
                            // ReadOuterXml moves the reader past the record onto the next node,
                            // so the loop makes no further Read after it.
                            string record = xtr.ReadOuterXml();
                            // The namespace declaration is removed from the record and put once on
                            // the wrapper, so each record becomes a standalone MARCXML document
                            // with a single declaration.
                            record = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><marc:collection xmlns:marc=\"http://www.loc.gov/MARC21/slim\">" + record.Replace("xmlns:marc=\"http://www.loc.gov/MARC21/slim\"", "") + "</marc:collection>";
                            string srecord = "";
                            // MARC21 on selects the MARC21-to-UNIMARC stylesheet; in every other
                            // state, the reverse stylesheet is used.
                            if (rdMARC21.State == NSCellStateValue.On)
                            {
                                srecord = marcEngine.ReadMARCXMLStreamtoMnemonic(record, h.XSLTPath() + "marc21xml2unimarc.xsl", false, out iErrorID, 2);
                            }
                            else
                            {
                                srecord = marcEngine.ReadMARCXMLStreamtoMnemonic(record, h.XSLTPath() + "UNIMARC2MARC21.xsl", false, out iErrorID, 2);
                            }
                            // The transformed XML goes to a temp file because ReadMARCXMLtoMARC
                            // takes file paths, and its MARC output comes back through a second
                            // temp file.
                            string srecordfile = h.GenerateTempFile();
                            StreamWriter t = new StreamWriter(srecordfile, false, new UTF8Encoding(false));
                            t.Write(srecord);
                            t.Close();
                            string rec = h.GenerateTempFile();
                            int irec = marcEngine.ReadMARCXMLtoMARC(ref srecordfile, ref rec, out iErrorID);
                            StreamReader sr = new StreamReader(rec, new UTF8Encoding(false), false);
                            string sline = sr.ReadToEnd();
                            sr.Close();
                            try
                            {
                                System.IO.File.Delete(srecordfile);
                            }
                            catch { }
                            // Both per-record temp files are deleted, and delete errors are
                            // ignored so one locked file does not stop the run.
                            try
                            {
                                System.IO.File.Delete(rec);
                            }
                            catch { }
                            sout.Write(sline);
                            reccount++;
                            // The counter counts records written to the destination, and it is the
                            // total reported at the end.
                            this.lbStatus.StringValue = "Processing Record #" + reccount.ToString();
                            h.DoEvents();
                        }
                        else
                        {
                            // Only nodes that are not record elements are stepped past here, so
                            // elements outside records never reach the transform.
                            xtr.Read();
                        }
                    }
                    sout.Close();
                }
                catch
                {
                    // An error partway through is reported once, and the records written before it
                    // stay counted.
                    h.MessageBox(this, "Undefined Error occurred during the process.", "", false, false);
                }
            }
            // The completion message shows the count even after an error or when no records were
            // read, and afterwards the status label is hidden and cleared.
            this.lbStatus.StringValue = "Finished";
            h.MessageBox(this, reccount.ToString() + " records have been processed.", "", false, false);
            this.lbStatus.Hidden = true;
            this.lbStatus.StringValue = "";
        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}

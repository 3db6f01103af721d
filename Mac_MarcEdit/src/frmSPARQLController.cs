/*
 * Runs a SPARQL query typed by the user against an endpoint and shows the raw reply, with a way to
 * save it. AwakeFromNib wires the Search, Save and Close buttons. Search checks the endpoint and
 * query, appends the URI-escaped query to the endpoint text, and fetches the result through
 * ReadUri, which first changes the http and https URI parsers by reflection. The reply goes
 * through a temp file into the results view, and the Save button is shown only when that view
 * holds text.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using AppKit;
using Foundation;
using mengine60;

namespace Mac_MarcEdit
{
    public partial class frmSPARQLController : AppKit.NSWindowController
    {
        #region Constructors

        // Called when created from unmanaged code
        public frmSPARQLController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmSPARQLController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public frmSPARQLController() : base("frmSPARQL")
        {
        }
        #endregion

        //strongly typed window accessor
        public new frmSPARQL Window
        {
            // The cast needs the window loaded from the XIB to be a frmSPARQL; any other window
            // class makes it throw.
            get { return (frmSPARQL)base.Window; }
        }



        #region form functions
        /// <summary>
        /// Outlets are connected by the time this runs, so the button handlers are attached here
        /// rather than in the constructors.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            //Events
            cmdClose.Activated += CmdClose_Activated;
            cmdSearch.Activated += CmdSearch_Activated;
            cmdSave.Activated += CmdSave_Activated;

            helpers h = new helpers();
            h.SizeLabels(this.Window, null);

        }

        /// <summary>
        /// Writes whatever the results view holds to a file picked in a save dialog offering xml,
        /// json and ttl extensions.
        /// </summary>
        private void CmdSave_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string FilePath = "";
            string tPath = "";
            // The dialog's starting folder is read from the "save" key of the "settings" section
            // in the XML settings file, with an empty default.
            cxmlini.GetSettings(h.XMLPath(), "settings", "save", "", ref tPath);
            string[] ext = new string[3];
            ext[0] = "xml";
            ext[1] = "json";
            ext[2] = "ttl";
            FilePath = h.SaveDialog(Window, "Save File", tPath, ext);
            // A blank path from the dialog writes nothing.
            if (FilePath.Trim().Length > 0)
            {
                // The file is overwritten, since append is false, and any IO error is swallowed,
                // so a failed save shows the user no message.
                try
                {
                    StreamWriter f = new StreamWriter(FilePath, false);
                    f.Write(this.txtResults.Value);
                    f.Close();
                }
                catch 
                {
                }
            }
        }

        /// <summary>
        /// Checks the inputs, sends the query, and fills the results view. Each failed check shows
        /// a message and returns before any request is made.
        /// </summary>
        private void CmdSearch_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            if(txtEndpoint.StringValue.Trim().Length == 0 )
            {
                h.MessageBox(this, "You must define a valid SPARQL Endpoint.  Quitting.", "", false, false);
                return;
            }
            if(txtQuery.Value.Trim().Length == 0)
            {
                h.MessageBox(this, "You must define a valid SPARQL Query. Quitting.", "", false, false);
                return;
            }
            // A malformed endpoint is reported before any request is sent, so the text must be an
            // absolute URI.
            Uri tt;
            if (!Uri.TryCreate(txtEndpoint.StringValue, UriKind.Absolute, out tt))
            {
                h.MessageBox(this, "You must define a valid SPARQL Endpoint.  Quitting.", "", false, false);
                return;
            }
            // The results view is cleared before the request, so an earlier answer never stays on
            // screen beside a failed search.
            string sQuery = this.txtQuery.Value;
            this.txtResults.Value = "";
            // The whole query becomes one escaped value; for example, "SELECT ?s" becomes
            // "SELECT%20%3Fs".
            sQuery = System.Uri.EscapeDataString(sQuery);

            // The escaped query is appended to the endpoint text with nothing added between them,
            // so the endpoint text must already end with the query parameter it expects.
            string sResponse = ReadUri(txtEndpoint.StringValue + sQuery);
            // ReadUri returns an empty string on any exception as well as on an empty reply, so
            // network errors also end here.
            if (sResponse.Trim().Length == 0)
            {
                h.MessageBox(this, "No results returned.", "", false, false);
                return;
            }
            if (sResponse.Trim().Length == 0)
            {
                h.MessageBox(this, "No results returned from the specified query.", "", false, false);
                return;
            }
            string tempfile = h.GenerateTempFile();
            // The returned data is written to the temp file for every output choice.
            StreamWriter f = new StreamWriter(tempfile, false, new UTF8Encoding(false));
            f.Write(sResponse);
            f.Close();
            if (System.IO.File.Exists(tempfile))
            {
                StreamReader t = new StreamReader(tempfile);
                this.txtResults.Value = t.ReadToEnd();
                t.Close();
            }
            try
            {
                System.IO.File.Delete(tempfile);
            }
            catch { }

            // Save is shown only when the results view holds text, so an empty result cannot be
            // saved.
            if (this.txtResults.Value.Length > 0)
            {
                cmdSave.Hidden = false;
            }
            else
            {
                cmdSave.Hidden = true;
            }
        }

        /// <summary>
        /// Changes the runtime's private UriParser state for the http and https schemes through
        /// reflection. If a member it needs is not found, it returns without changing anything.
        /// </summary>
        private void LeaveDotsAndSlashesEscaped()
        {
            var getSyntaxMethod =
                typeof(UriParser).GetMethod("GetSyntax", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            // Returns quietly when the runtime has no private static GetSyntax, so parsing stays
            // as it is.
            if (getSyntaxMethod == null)
            {
                return;
            }

            var getSyntaxMethod2 = typeof(UriParser).GetMethod("GetSyntax", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            var flagsField = typeof(UriParser).GetField
                ("m_Flags", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            if (getSyntaxMethod2 != null && flagsField != null)
            {
                // The same flag bit is checked on the parser of each scheme in turn.
                foreach (string scheme in new[] { "http", "https" })
                {
                    UriParser parser = (UriParser)getSyntaxMethod2.Invoke(null, new object[] { scheme });
                    if (parser != null)
                    {
                        int flagsValue = (int)flagsField.GetValue(parser);
                        // The bit is cleared only when it is set, and every other bit of m_Flags
                        // is kept.
                        if ((flagsValue & 0x1000000) != 0)
                        {
                            flagsField.SetValue(parser, flagsValue & ~0x1000000);
                        }
                    }
                }
            }

            // A second step on the http parser alone calls its private SetUpdatableFlags with
            // zero, if that method exists.
            object uriParser = getSyntaxMethod.Invoke(null, new object[] { "http" });
            var setUpdatableFlagsMethod =
                uriParser.GetType().GetMethod("SetUpdatableFlags", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (setUpdatableFlagsMethod == null)
            {
                return;
            }
            setUpdatableFlagsMethod.Invoke(uriParser, new object[] { 0 });
        }

        /// <summary>
        /// Simple function to read an Uri
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        private string ReadUri(string uri)
        {
            // Any exception, including one from the reflection step, a bad URI, or a timeout, is
            // turned into an empty string for the caller.
            try
            {
                LeaveDotsAndSlashesEscaped();
                // Both the default proxy and this request's proxy are set to null, so the request
                // goes out directly with no proxy.
                WebRequest.DefaultWebProxy = null;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.Proxy = null;
                request.UserAgent = "MarcEdit 6.2 Headings Retrieval (caching)";
                request.Proxy = null;
                request.Accept = "*/*";
                // 30000 milliseconds gives the server 30 seconds before GetResponse throws and the
                // catch returns an empty string.
                request.Timeout = 30000;
                System.Net.WebResponse Response = request.GetResponse();
                // The reply is read as UTF-8 whatever the server declares.
                StreamReader data = new StreamReader(Response.GetResponseStream(), Encoding.UTF8);
                // The reply is trimmed here, so a reply made only of whitespace reaches the caller
                // as empty.
                string content = data.ReadToEnd().Trim();
                data.Close();
                Response.Close();
                return content;
            }
            catch
            {
                return "";
            }
        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}

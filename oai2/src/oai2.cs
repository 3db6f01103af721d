/*
 * Harvests records from an OAI-PMH 2.0 repository over HTTP GET and turns the XML answers into
 * plain record objects. Each public call builds a query string and passes it to Request, which
 * resets and then fills the shared RawXML and error state, and the parsed document goes on to
 * ParseList or ParseRecord. A caller checks both the null return and error.errorName after every
 * call, since the next request overwrites them. A full harvest is a chain: ListRecords with the
 * selection arguments first, then ListRecords with each returned token until it gives null.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace oai2
{
    public class ResumptionToken
    {
        /// <summary>
        /// Null when the page had no resumptionToken element and "" when it had an empty one;
        /// either value ends paging in ListRecords(ResumptionToken).
        /// </summary>
        public string resumptionToken { get; set; }
    }

    public class OAIError
    {
        public string errorName { get; set; }
        public string errorDescription { get; set; }
    }

    public class Record
    {
        public string identifier { get; set; }
        public bool deleted { get; set; }
        public string metadata { get; set; }
    }

    public class ListRecord
    {
        /// <summary>
        /// Holds Record objects in response order; the token object itself is never null, only its
        /// text may be.
        /// </summary>
        public ArrayList record = new ArrayList();
        public ResumptionToken token = new ResumptionToken();

        public int count()
        {
            return record.Count;
        }
    }

    public class ListMetadataFormats
    {
    }

    /// <summary>
    /// OAI-PMH 2.0 client: each verb is one HTTP GET on the base URL; RawXML keeps the last
    /// response and error its OAI error (errorName null when there is none).
    /// </summary>
    public class OAI
    {
        private const string OAI_NS = "http://www.openarchives.org/OAI/2.0/";
        private string sBaseURL;

        public int Timeout { get; set; }
        public string RawXML { get; set; }
        /// <summary>
        /// Request replaces this object at the start of every call, so read it after the call
        /// instead of keeping an earlier reference.
        /// </summary>
        public OAIError error = new OAIError();

        public OAI(string sBaseURL)
        {
            // A null address becomes "" so that later string work does not throw; any '?' already
            // in it decides how arguments are joined.
            this.sBaseURL = sBaseURL == null ? "" : sBaseURL.Trim();
            // Milliseconds, used for both the connection and the read/write timeouts; 100000 is
            // 100 seconds.
            Timeout = 100000;
        }

        public Record GetRecord(string sIdentifier, string sMetadataPrefix)
        {
            // Both arguments must be non-null, since Uri.EscapeDataString throws on null; null
            // comes back on a transport failure, an OAI error or an answer with no
            // GetRecord/record element.
            XmlDocument objDoc = Request("verb=GetRecord&identifier=" + Uri.EscapeDataString(sIdentifier) +
                                         "&metadataPrefix=" + Uri.EscapeDataString(sMetadataPrefix));
            if (objDoc == null || error.errorName != null)
            {
                return null;
            }
            XmlNode n = objDoc.SelectSingleNode("//*[local-name()='GetRecord']/*[local-name()='record']");
            if (n == null)
            {
                return null;
            }
            return ParseRecord(n);
        }

        public ListRecord ListRecords(string sMetadataPrefix, string sSet, string sFrom, string sUntil)
        {
            string sArgs = "verb=ListRecords&metadataPrefix=" + Uri.EscapeDataString(sMetadataPrefix);
            // An optional argument is sent only when it holds more than white space, and then
            // trimmed: sSet "  math " sends set=math, while "  " sends nothing.
            if (!string.IsNullOrEmpty(sSet) && sSet.Trim().Length > 0)
            {
                sArgs += "&set=" + Uri.EscapeDataString(sSet.Trim());
            }
            if (!string.IsNullOrEmpty(sFrom) && sFrom.Trim().Length > 0)
            {
                sArgs += "&from=" + Uri.EscapeDataString(sFrom.Trim());
            }
            if (!string.IsNullOrEmpty(sUntil) && sUntil.Trim().Length > 0)
            {
                sArgs += "&until=" + Uri.EscapeDataString(sUntil.Trim());
            }
            return ParseList(Request(sArgs));
        }

        public ListRecord ListRecords(ResumptionToken objToken)
        {
            // No request is made without token text, so the empty token of a last page ends a
            // harvest loop with null.
            if (objToken == null || string.IsNullOrEmpty(objToken.resumptionToken))
            {
                return null;
            }
            return ParseList(Request("verb=ListRecords&resumptionToken=" + Uri.EscapeDataString(objToken.resumptionToken)));
        }

        private ListRecord ParseList(XmlDocument objDoc)
        {
            // An OAI error gives null rather than an empty list, so callers can tell a failure
            // from a page with no records.
            if (objDoc == null || error.errorName != null)
            {
                return null;
            }
            ListRecord objList = new ListRecord();
            XmlNode objListNode = objDoc.SelectSingleNode("//*[local-name()='ListRecords']");
            if (objListNode == null)
            {
                // An answer with no ListRecords element and no OAI error gives an empty list whose
                // token text is null.
                return objList;
            }
            foreach (XmlNode n in objListNode.ChildNodes)
            {
                if (n.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                if (n.LocalName == "record")
                {
                    objList.record.Add(ParseRecord(n));
                }
                else if (n.LocalName == "resumptionToken")
                {
                    objList.token.resumptionToken = n.InnerText.Trim();
                }
            }
            return objList;
        }

        private Record ParseRecord(XmlNode n)
        {
            Record objRecord = new Record();
            foreach (XmlNode c in n.ChildNodes)
            {
                // Children are matched by local name, so any namespace prefix works; text nodes
                // are named #text and never match.
                if (c.LocalName == "header")
                {
                    objRecord.identifier = Child(c, "identifier");
                    // Only an exact, case-sensitive status value of "deleted" marks the record
                    // deleted.
                    objRecord.deleted = c.Attributes["status"] != null && c.Attributes["status"].Value == "deleted";
                }
                else if (c.LocalName == "metadata")
                {
                    // The first element child is stored whole, skipping surrounding whitespace;
                    // later elements are ignored and metadata stays null when there is none.
                    foreach (XmlNode m in c.ChildNodes)
                    {
                        if (m.NodeType == XmlNodeType.Element)
                        {
                            objRecord.metadata = m.OuterXml;
                            break;
                        }
                    }
                }
            }
            return objRecord;
        }

        private string Child(XmlNode n, string sName)
        {
            foreach (XmlNode c in n.ChildNodes)
            {
                if (c.LocalName == sName)
                {
                    return c.InnerText.Trim();
                }
            }
            return null;
        }

        /// <summary>
        /// GETs base?args, keeps the text in RawXML and the OAI error in error. An HTTP error whose
        /// body is an OAI answer is read like any answer; a timeout (TimeoutException) and a 503 with
        /// Retry-After (WebException) are thrown; any other failure, an address that is not a URL
        /// among them, leaves RawXML null and returns null.
        /// </summary>
        private XmlDocument Request(string sArgs)
        {
            // State is reset before anything can fail, so a null return never shows the previous
            // request's RawXML or error.
            error = new OAIError();
            RawXML = null;
            // A base address that already has a query gets '&' instead of '?' before the
            // arguments.
            string sURL = sBaseURL + (sBaseURL.IndexOf("?") > -1 ? "&" : "?") + sArgs;
            string sResponse = "";
            try
            {
                HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(sURL);
                objRequest.Timeout = Timeout;
                objRequest.ReadWriteTimeout = Timeout;
                objRequest.UserAgent = "MARC record editor OAI harvester";
                using (HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse())
                {
                    sResponse = ReadBody(objResponse);
                }
            }
            catch (WebException ex)
            {
                // A timeout leaves as TimeoutException, with the original exception kept as its
                // inner exception.
                if (ex.Status == WebExceptionStatus.Timeout)
                {
                    throw new TimeoutException(ex.Message, ex);
                }
                HttpWebResponse objResponse = ex.Response as HttpWebResponse;
                // A 503 with Retry-After is rethrown unchanged, so the caller can read the header
                // from the exception's Response.
                if (objResponse != null && objResponse.StatusCode == HttpStatusCode.ServiceUnavailable && objResponse.Headers["Retry-After"] != null)
                {
                    throw;
                }
                if (objResponse == null)
                {
                    return null;
                }
                sResponse = ReadBody(objResponse);
                // An error body counts as a protocol answer only if it contains OAI-PMH; otherwise
                // the call returns null.
                if (sResponse.IndexOf("OAI-PMH") == -1)
                {
                    return null;
                }
            }
            catch (UriFormatException)
            {
                return null;
            }
            catch (NotSupportedException)
            {
                return null;
            }

            // RawXML is set before parsing, so malformed text can still be inspected after a
            // badXML error.
            RawXML = sResponse;
            XmlDocument objDoc = new XmlDocument();
            try
            {
                objDoc.LoadXml(sResponse);
            }
            catch (XmlException ex)
            {
                error.errorName = "badXML";
                error.errorDescription = ex.Message;
                return null;
            }
            // Only an error element directly under the root counts; the document is still returned
            // and callers tell failure by error.errorName.
            XmlNode objError = objDoc.SelectSingleNode("/*/*[local-name()='error']");
            if (objError != null)
            {
                // Without a code attribute the name falls back to "error", so errorName is never
                // null once an error element is found.
                error.errorName = objError.Attributes["code"] != null ? objError.Attributes["code"].Value : "error";
                error.errorDescription = objError.InnerText.Trim();
            }
            return objDoc;
        }

        private string ReadBody(HttpWebResponse objResponse)
        {
            // The body is decoded as UTF-8 whatever charset the response declares.
            using (StreamReader sr = new StreamReader(objResponse.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}

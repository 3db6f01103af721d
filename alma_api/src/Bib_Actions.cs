/*
 * Talks to a library system's REST API for bibliographic and holdings records, and sends the API
 * key in a header on every request. Authorize stores the host and key that every later request
 * reads, so it has to run first. Every request goes through Send, which builds the URL from Base
 * and returns the HTTP status, leaving any failure text in Error_Message. Outgoing records are
 * loaded with LoadRecord, rebuilt by PlainRecord as a bare record element with no namespace, and
 * wrapped in a bib or holding element. GetHoldingsRecords adds a 999 ALMA_BIB_NUMBER field to each
 * holding it fetches. UpdateHoldingsRecord reads that field back to find the target, then strips
 * it before sending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace alma_api
{
    /// <summary>
    /// Alma REST API client (bibs and holdings, authorised with an API key):
    /// {Host}/almaws/v1/bibs, /bibs/{mms_id}, /bibs/{mms_id}/holdings[/{holding_id}].
    /// Holdings records carry, while they are edited, a field
    /// 999 $a ALMA_BIB_NUMBER $b {mms_id} $c {holding_id} that says where they go back to.
    /// </summary>
    public class Bib_Actions
    {
        private const string MARC_NS = "http://www.loc.gov/MARC21/slim";
        /// <summary>
        /// Set only through Authorize and sent by Send on every request.
        /// </summary>
        private string sApiKey = "";

        public string Host { get; set; }
        public bool Ignore_SSL_Errors { get; set; }
        /// <summary>
        /// Only Authorize clears this; other calls overwrite it when they fail, so read it only
        /// after a call has returned false or "".
        /// </summary>
        public string Error_Message { get; set; }
        public string Alma_Response { get; set; }

        public Bib_Actions()
        {
            Host = "";
            Error_Message = "";
            Alma_Response = "";
        }

        private string Base()
        {
            string sHost = (Host ?? "").Trim().TrimEnd('/');
            if (sHost.IndexOf("://") == -1)
            {
                sHost = "https://" + sHost;
            }
            if (sHost.EndsWith("/almaws/v1"))
            {
                return sHost;
            }
            return sHost + "/almaws/v1";
        }

        /// <summary>
        /// Returns the HTTP status, or 0 when no HTTP answer arrived at all. A null body means a
        /// request without content; any other body is sent as UTF-8 XML.
        /// </summary>
        private int Send(string sMethod, string sPath, string sBody, out string sResponse)
        {
            sResponse = "";
            try
            {
                HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(Base() + sPath);
                objRequest.Method = sMethod;
                objRequest.Timeout = 60000;
                objRequest.Accept = "application/xml";
                objRequest.UserAgent = "MARC record editor Alma client";
                objRequest.Headers["Authorization"] = "apikey " + sApiKey;
                if (Ignore_SSL_Errors)
                {
                    objRequest.ServerCertificateValidationCallback = delegate { return true; };
                }
                if (sBody != null)
                {
                    byte[] bData = Encoding.UTF8.GetBytes(sBody);
                    objRequest.ContentType = "application/xml";
                    // The length is the encoded byte count, not the character count, so a
                    // character such as "é" counts as two bytes.
                    objRequest.ContentLength = bData.Length;
                    using (Stream s = objRequest.GetRequestStream())
                    {
                        s.Write(bData, 0, bData.Length);
                    }
                }
                // GetResponse throws WebException for 4xx and 5xx statuses, so those answers are
                // handled in the catch below rather than here.
                using (HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse())
                {
                    sResponse = Read(objResponse);
                    return (int)objResponse.StatusCode;
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse objResponse = ex.Response as HttpWebResponse;
                Error_Message = ex.Message;
                if (objResponse != null)
                {
                    // The error body is read so that ErrorText can extract the server's message; a
                    // 400 answer, for example, gives "400 " followed by that message.
                    sResponse = Read(objResponse);
                    Error_Message = ((int)objResponse.StatusCode).ToString() + " " + ErrorText(sResponse);
                    int iStatus = (int)objResponse.StatusCode;
                    objResponse.Close();
                    return iStatus;
                }
                // A WebException without an HTTP response, such as a timeout or a failed name
                // lookup, yields 0, which Ok treats as failure.
                return 0;
            }
            catch (Exception ex)
            {
                Error_Message = ex.Message;
                return 0;
            }
        }

        private string Read(HttpWebResponse objResponse)
        {
            using (StreamReader sr = new StreamReader(objResponse.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>The errorMessage of an Alma error answer, or the answer itself.</summary>
        private string ErrorText(string sResponse)
        {
            try
            {
                XmlDocument objDoc = new XmlDocument();
                objDoc.LoadXml(sResponse);
                // Matching on local-name() ignores namespaces. If the answer is not XML or has no
                // such element, the raw text is returned instead.
                XmlNode n = objDoc.SelectSingleNode("//*[local-name()='errorMessage']");
                if (n != null)
                {
                    return n.InnerText;
                }
            }
            catch
            {
            }
            return sResponse;
        }

        private bool Ok(int iStatus)
        {
            return iStatus >= 200 && iStatus < 300;
        }

        /// <summary>Keeps the host and key and checks them with GET bibs/test.</summary>
        public bool Authorize(string sHost, string sApiKey)
        {
            // The host and key are stored before the check, so they stay in effect even when the
            // test request fails.
            Host = sHost;
            this.sApiKey = sApiKey ?? "";
            Error_Message = "";
            string sResponse;
            int iStatus = Send("GET", "/bibs/test", null, out sResponse);
            // Covers a non-2xx status that came back without an exception, a case in which Send
            // leaves Error_Message empty.
            if (!Ok(iStatus) && Error_Message.Length == 0)
            {
                Error_Message = iStatus.ToString() + " " + ErrorText(sResponse);
            }
            return Ok(iStatus);
        }

        /// <summary>
        /// The record's id from the control field (001 when none is named) or field/subfield of
        /// a MARCXML record; "" when it has none.
        /// </summary>
        public string GetRecordId(string sMARCXML, string sField, string sSubfield)
        {
            XmlElement objRecord = LoadRecord(sMARCXML);
            if (objRecord == null)
            {
                return "";
            }
            if (string.IsNullOrEmpty(sField))
            {
                sField = "001";
            }
            // Only direct children of the first record are searched, and the subfield defaults to
            // "a" when none is given. A matching datafield that lacks the subfield does not end
            // the search, so later fields with the same tag are still tried. For example, "035"
            // with a null subfield returns the first 035 $a found.
            foreach (XmlNode n in objRecord.ChildNodes)
            {
                if (n.Attributes == null || n.Attributes["tag"] == null || n.Attributes["tag"].Value != sField)
                {
                    continue;
                }
                if (n.LocalName == "controlfield")
                {
                    return n.InnerText.Trim();
                }
                foreach (XmlNode s in n.ChildNodes)
                {
                    if (s.Attributes != null && s.Attributes["code"] != null && s.Attributes["code"].Value == (sSubfield ?? "a"))
                    {
                        return s.InnerText.Trim();
                    }
                }
            }
            return "";
        }

        /// <summary>The first record element of a MARCXML text (record or collection).</summary>
        private XmlElement LoadRecord(string sMARCXML)
        {
            try
            {
                XmlDocument objDoc = new XmlDocument();
                objDoc.LoadXml(sMARCXML);
                // Returns the document element when it is itself a record, otherwise the first
                // record anywhere below it. Returns null on a parse error (keeping the message) or
                // when there is no record.
                if (objDoc.DocumentElement.LocalName == "record")
                {
                    return objDoc.DocumentElement;
                }
                foreach (XmlNode n in objDoc.DocumentElement.SelectNodes("//*[local-name()='record']"))
                {
                    return (XmlElement)n;
                }
            }
            catch (Exception ex)
            {
                Error_Message = ex.Message;
            }
            return null;
        }

        /// <summary>The record as Alma takes it: a plain record element, no namespace.</summary>
        private string PlainRecord(XmlElement objRecord, bool bDropMarker)
        {
            // The text is rebuilt by hand, so namespaces, comments and any attributes other than
            // tag, ind1, ind2 and code are not carried over.
            StringBuilder sb = new StringBuilder("<record>");
            foreach (XmlNode n in objRecord.ChildNodes)
            {
                if (n.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                if (n.LocalName == "leader")
                {
                    sb.Append("<leader>" + Escape(n.InnerText) + "</leader>");
                }
                else if (n.LocalName == "controlfield")
                {
                    sb.Append("<controlfield tag=\"" + n.Attributes["tag"].Value + "\">" + Escape(n.InnerText) + "</controlfield>");
                }
                else if (n.LocalName == "datafield")
                {
                    // InnerText joins all subfields, so the marker is found whichever subfield
                    // holds it, and the whole field is left out.
                    if (bDropMarker && n.InnerText.IndexOf("ALMA_BIB_NUMBER") > -1)
                    {
                        continue;
                    }
                    sb.Append("<datafield tag=\"" + n.Attributes["tag"].Value + "\" ind1=\"" + Attr(n, "ind1") + "\" ind2=\"" + Attr(n, "ind2") + "\">");
                    foreach (XmlNode s in n.ChildNodes)
                    {
                        if (s.NodeType == XmlNodeType.Element)
                        {
                            sb.Append("<subfield code=\"" + Attr(s, "code") + "\">" + Escape(s.InnerText) + "</subfield>");
                        }
                    }
                    sb.Append("</datafield>");
                }
            }
            return sb.Append("</record>").ToString();
        }

        private string Attr(XmlNode n, string sName)
        {
            // A missing indicator or code becomes a single space, the MARC blank, so a datafield
            // without ind2 is written with ind2=" ".
            return (n.Attributes == null || n.Attributes[sName] == null) ? " " : Escape(n.Attributes[sName].Value);
        }

        private string Escape(string s)
        {
            // The ampersand is replaced first so that the entities added by the later replacements
            // are not escaped a second time; "a<b" becomes "a&lt;b".
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>POSTs a new bibliographic record; Alma_Response holds the answer.</summary>
        public bool CreateRecord(string sMARCXML)
        {
            XmlElement objRecord = LoadRecord(sMARCXML);
            if (objRecord == null)
            {
                return false;
            }
            string sResponse;
            // A new record is sent without an mms_id, and the raw answer is kept in Alma_Response
            // for the caller.
            int iStatus = Send("POST", "/bibs", "<bib>" + PlainRecord(objRecord, false) + "</bib>", out sResponse);
            Alma_Response = sResponse;
            return Ok(iStatus);
        }

        /// <summary>PUTs the record over bib sId; with bIgnoreErrors warnings are overridden.</summary>
        public bool UpdateRecord(string sMARCXML, string sId, bool bIgnoreErrors)
        {
            XmlElement objRecord = LoadRecord(sMARCXML);
            if (objRecord == null)
            {
                return false;
            }
            string sResponse;
            // The trimmed id is escaped for the path and also placed in the body's mms_id element.
            // bIgnoreErrors only adds the query string.
            string sPath = "/bibs/" + Uri.EscapeDataString(sId.Trim()) + (bIgnoreErrors ? "?validate=false&override_warning=true" : "");
            int iStatus = Send("PUT", sPath, "<bib><mms_id>" + Escape(sId.Trim()) + "</mms_id>" + PlainRecord(objRecord, false) + "</bib>", out sResponse);
            Alma_Response = sResponse;
            return Ok(iStatus);
        }

        /// <summary>
        /// Sends a holdings record back through its 999 ALMA_BIB_NUMBER field: PUT over the
        /// holding $c, or POST a new holding of bib $b when $c is empty.
        /// </summary>
        public bool UpdateHoldingsRecord(string sMARCXML)
        {
            XmlElement objRecord = LoadRecord(sMARCXML);
            if (objRecord == null)
            {
                return false;
            }
            string sMMS = "", sHolding = "";
            // If several fields carry the marker, a later field's $b or $c overwrites an earlier
            // one's. For example, 999 $aALMA_BIB_NUMBER $b991 $c22 gives a PUT to
            // /bibs/991/holdings/22.
            foreach (XmlNode n in objRecord.ChildNodes)
            {
                if (n.LocalName != "datafield" || n.InnerText.IndexOf("ALMA_BIB_NUMBER") == -1)
                {
                    continue;
                }
                foreach (XmlNode s in n.ChildNodes)
                {
                    if (s.Attributes == null || s.Attributes["code"] == null) continue;
                    if (s.Attributes["code"].Value == "b") sMMS = s.InnerText.Trim();
                    if (s.Attributes["code"].Value == "c") sHolding = s.InnerText.Trim();
                }
            }
            if (sMMS.Length == 0)
            {
                Error_Message = "The holdings record has no ALMA_BIB_NUMBER field with the bib's MMS id ($b).";
                return false;
            }
            // holding_id is written only when updating. PlainRecord is called with true, so the
            // marker field itself is not sent to the server.
            string sBody = "<holding>" + (sHolding.Length > 0 ? "<holding_id>" + Escape(sHolding) + "</holding_id>" : "") + PlainRecord(objRecord, true) + "</holding>";
            string sResponse;
            int iStatus;
            if (sHolding.Length > 0)
            {
                iStatus = Send("PUT", "/bibs/" + Uri.EscapeDataString(sMMS) + "/holdings/" + Uri.EscapeDataString(sHolding), sBody, out sResponse);
            }
            else
            {
                iStatus = Send("POST", "/bibs/" + Uri.EscapeDataString(sMMS) + "/holdings", sBody, out sResponse);
            }
            Alma_Response = sResponse;
            return Ok(iStatus);
        }

        /// <summary>The 001 (MMS id) of a mnemonic record.</summary>
        public string Extract001Mnemonic(string sRecord)
        {
            if (sRecord == null)
            {
                return "";
            }
            // Lines are split on '\n' and a trailing '\r' is trimmed, so both line-ending styles
            // work. Substring(6) skips "=001" and its two spaces, turning "=001  99123" into
            // "99123". Only the first 001 is used.
            foreach (string sLine in sRecord.Split('\n'))
            {
                string s = sLine.TrimEnd('\r');
                if (s.StartsWith("=001  "))
                {
                    return s.Substring(6).Trim();
                }
            }
            return "";
        }

        /// <summary>The ids of a bib's holdings, comma separated ("" when none).</summary>
        public string GetHoldingsListFromBib(string sMMSId)
        {
            if (string.IsNullOrEmpty(sMMSId))
            {
                return "";
            }
            string sResponse;
            // Alma_Response is kept even when the request fails, and a failed status gives "".
            int iStatus = Send("GET", "/bibs/" + Uri.EscapeDataString(sMMSId.Trim()) + "/holdings", null, out sResponse);
            Alma_Response = sResponse;
            if (!Ok(iStatus))
            {
                return "";
            }
            List<string> objIds = new List<string>();
            try
            {
                XmlDocument objDoc = new XmlDocument();
                objDoc.LoadXml(sResponse);
                // Only holding_id elements directly under holding elements are collected, so the
                // result reads like "221,222". A parse error leaves the list empty and sets
                // Error_Message.
                foreach (XmlNode n in objDoc.SelectNodes("//*[local-name()='holding']/*[local-name()='holding_id']"))
                {
                    objIds.Add(n.InnerText.Trim());
                }
            }
            catch (Exception ex)
            {
                Error_Message = ex.Message;
            }
            return string.Join(",", objIds.ToArray());
        }

        /// <summary>
        /// The holdings records of the listed ids as one MARCXML collection, each with its
        /// 999 ALMA_BIB_NUMBER field; "" when none could be read.
        /// </summary>
        public string GetHoldingsRecords(string sIdList, string sMMSId)
        {
            StringBuilder sb = new StringBuilder();
            // Ids may be separated by commas, semicolons or spaces, and empty entries are dropped,
            // so "1, 2;3" gives three ids. A holding that fails to load is skipped, and only
            // Send's Error_Message records the failure.
            foreach (string sId in (sIdList ?? "").Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string sResponse;
                int iStatus = Send("GET", "/bibs/" + Uri.EscapeDataString(sMMSId.Trim()) + "/holdings/" + Uri.EscapeDataString(sId), null, out sResponse);
                if (!Ok(iStatus))
                {
                    continue;
                }
                XmlElement objRecord = LoadRecord(sResponse);
                if (objRecord == null)
                {
                    continue;
                }
                // LoadRecord finds the record inside the holding answer. Passing true drops any
                // marker already there, so each record ends up with exactly one.
                string sRecord = PlainRecord(objRecord, true);
                // Escape leaves no literal "<record>" or "</record>" inside the field text, so
                // each Replace hits only the outer tags. The namespace goes on the opening tag,
                // and the marker field goes just before the closing tag.
                sRecord = sRecord.Replace("<record>", "<record xmlns=\"" + MARC_NS + "\">").Replace("</record>",
                    "<datafield tag=\"999\" ind1=\" \" ind2=\" \"><subfield code=\"a\">ALMA_BIB_NUMBER</subfield><subfield code=\"b\">" +
                    Escape(sMMSId.Trim()) + "</subfield><subfield code=\"c\">" + Escape(sId) + "</subfield></datafield></record>");
                sb.Append(sRecord);
            }
            // Empty when the list held no ids or every fetch failed.
            if (sb.Length == 0)
            {
                return "";
            }
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><collection xmlns=\"" + MARC_NS + "\">" + sb.ToString() + "</collection>";
        }

        /// <summary>A new holdings record for the bib, in mnemonic form, to be filled in.</summary>
        public string CreateNewHoldingsRecordTemplate(string sMMSId)
        {
            // 008 of a holdings record: receipt status, acquisition, retention, completeness,
            // copies, lending, reproduction, language, composite, date of report.
            string s008 = DateTime.Now.ToString("yyMMdd") + "0u\\\\\\\\8\\\\\\4001uueng0000000";
            // Backslashes stand for blanks in mnemonic text, and each C# "\\" yields one. The 008
            // starts with today's date as yyMMdd. The 999 has a $b but no $c, so
            // UpdateHoldingsRecord later sends this record as a new holding with POST.
            return "=LDR  00000nx\\\\a2200000zn\\4500" + Environment.NewLine +
                   "=008  " + s008 + Environment.NewLine +
                   "=852  0\\$bLIBRARY$cLOCATION$hCALL NUMBER" + Environment.NewLine +
                   "=999  \\\\$aALMA_BIB_NUMBER$b" + (sMMSId ?? "").Trim() + Environment.NewLine;
        }
    }
}

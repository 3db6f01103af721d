/*
 * Runs one SRU searchRetrieve against baseURL and keeps the answer as parallel lists. sruQuery
 * clears earlier results, builds the GET URL from Version, the query, paging, schema and any extra
 * parameters, parses the response and walks the records under the root with ChildrenNamed. Each
 * usable record's XML string goes to RecordSet and its title from GetTitle to title, so entries at
 * equal indexes belong together; RetrievedRecords holds the server's total hit count as text.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace sru
{
    /// <summary>
    /// SRU client: one searchRetrieve request over HTTP GET, its records kept as XML strings.
    /// </summary>
    public class sru
    {
        public ArrayList RecordSet = new ArrayList();
        public ArrayList title = new ArrayList();
        public string baseURL { get; set; }
        public string Version { get; set; }
        public string addedHTMLParams { get; set; }
        public string RetrievedRecords { get; set; }

        public sru()
        {
            baseURL = "";
            Version = "1.1";
            addedHTMLParams = "";
            // Kept as text because numberOfRecords is copied from the response as it stands.
            RetrievedRecords = "0";
        }

        /// <summary>
        /// Sends searchRetrieve for the CQL query and fills RecordSet (each record's XML), title
        /// (each record's title) and RetrievedRecords (numberOfRecords). False when the request
        /// fails or the server answers only with diagnostics.
        /// </summary>
        public bool sruQuery(string sQuery, int iStart, int iMaximumRecords, string sRecordSchema)
        {
            // Results are cleared first, so a false return leaves them empty rather than showing
            // an earlier search.
            RecordSet.Clear();
            title.Clear();
            RetrievedRecords = "0";

            // A null, empty or blank Version falls back to 1.1.
            string sVersion = string.IsNullOrEmpty(Version) ? "1.1" : Version.Trim();
            if (sVersion.Length == 0)
            {
                sVersion = "1.1";
            }
            string sURL = baseURL.Trim();
            if (sURL.IndexOf("://") == -1)
            {
                sURL = "http://" + sURL;
            }
            sURL += (sURL.IndexOf("?") > -1) ? "&" : "?";
            // A startRecord below 1 is raised to 1, so 0 sends startRecord=1; maximumRecords is
            // sent as given.
            sURL += "version=" + Uri.EscapeDataString(sVersion) +
                    "&operation=searchRetrieve" +
                    "&query=" + Uri.EscapeDataString(sQuery) +
                    "&startRecord=" + (iStart < 1 ? 1 : iStart).ToString() +
                    "&maximumRecords=" + iMaximumRecords.ToString();
            if (!string.IsNullOrEmpty(sRecordSchema))
            {
                sURL += "&recordSchema=" + Uri.EscapeDataString(sRecordSchema);
            }
            // Version 2 servers take the packing choice as recordXMLEscaping and earlier ones as
            // recordPacking; both ask for records as embedded XML.
            if (sVersion.StartsWith("2"))
            {
                sURL += "&recordXMLEscaping=xml";
            }
            else
            {
                sURL += "&recordPacking=xml";
            }
            if (!string.IsNullOrEmpty(addedHTMLParams) && addedHTMLParams.Trim().Length > 0)
            {
                string sAdded = addedHTMLParams.Trim();
                // Extra parameters are appended unescaped, with a leading '&' added when missing,
                // so a=b becomes &a=b.
                if (!sAdded.StartsWith("&"))
                {
                    sAdded = "&" + sAdded;
                }
                sURL += sAdded;
            }

            string sResponse = "";
            try
            {
                HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(sURL);
                objRequest.UserAgent = "MARC record editor SRU client";
                using (HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(objResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        sResponse = sr.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                // Any transport failure, an HTTP error status included, gives false with nothing
                // parsed.
                return false;
            }

            XmlDocument objDoc = new XmlDocument();
            try
            {
                objDoc.LoadXml(sResponse);
            }
            catch (Exception)
            {
                return false;
            }

            foreach (XmlNode objNode in objDoc.GetElementsByTagName("*"))
            {
                // Only a numberOfRecords directly under the root counts, so same-named elements
                // inside record data cannot change the total.
                if (objNode.LocalName == "numberOfRecords" && objNode.ParentNode == objDoc.DocumentElement)
                {
                    RetrievedRecords = objNode.InnerText.Trim();
                }
            }

            bool bDiagnostics = false;
            foreach (XmlNode objRecord in ChildrenNamed(objDoc.DocumentElement, "records"))
            {
                foreach (XmlNode objItem in ChildrenNamed(objRecord, "record"))
                {
                    string sSchema = "";
                    XmlNode objData = null;
                    foreach (XmlNode n in objItem.ChildNodes)
                    {
                        if (n.LocalName == "recordSchema")
                        {
                            sSchema = n.InnerText;
                        }
                        else if (n.LocalName == "recordData")
                        {
                            objData = n;
                        }
                    }
                    // A record with no recordData, or whose schema names a diagnostic, is skipped
                    // and marks the answer as holding diagnostics.
                    if (objData == null || sSchema.IndexOf("diagnostic") > -1)
                    {
                        bDiagnostics = true;
                        continue;
                    }
                    string sXml = "";
                    XmlNode objFirst = null;
                    foreach (XmlNode n in objData.ChildNodes)
                    {
                        if (n.NodeType == XmlNodeType.Element)
                        {
                            objFirst = n;
                            break;
                        }
                    }
                    if (objFirst != null)
                    {
                        // Embedded XML is kept from its first element, leaving out surrounding
                        // whitespace.
                        sXml = objFirst.OuterXml;
                    }
                    else
                    {
                        // String packing: the record arrives as escaped text.
                        sXml = objData.InnerText.Trim();
                        if (sXml.StartsWith("<?xml"))
                        {
                            // A leading XML declaration is cut, so the stored string starts at the
                            // record element as in the embedded case.
                            sXml = sXml.Substring(sXml.IndexOf("?>") + 2).Trim();
                        }
                    }
                    RecordSet.Add(sXml);
                    title.Add(GetTitle(sXml));
                }
            }

            // Diagnostics directly under the root count as well.
            foreach (XmlNode objNode in ChildrenNamed(objDoc.DocumentElement, "diagnostics"))
            {
                bDiagnostics = true;
            }

            // False only when no record was kept and a diagnostic was seen; no records and no
            // diagnostics is an empty result and gives true.
            if (RecordSet.Count == 0 && bDiagnostics)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only direct element children match, by local name in any namespace; a null parent gives
        /// an empty list.
        /// </summary>
        private ArrayList ChildrenNamed(XmlNode objParent, string sName)
        {
            ArrayList objList = new ArrayList();
            if (objParent == null)
            {
                return objList;
            }
            foreach (XmlNode n in objParent.ChildNodes)
            {
                if (n.NodeType == XmlNodeType.Element && n.LocalName == sName)
                {
                    objList.Add(n);
                }
            }
            return objList;
        }

        /// <summary>
        /// The title of one record: 245 $a $b for MARCXML, otherwise the first title element
        /// (Dublin Core title, MODS titleInfo/title).
        /// </summary>
        private string GetTitle(string sXml)
        {
            try
            {
                XmlDocument objDoc = new XmlDocument();
                objDoc.LoadXml(sXml);
                // A 245 field anywhere in the record takes precedence over any title element.
                XmlNode objField = objDoc.SelectSingleNode("//*[local-name()='datafield'][@tag='245']");
                if (objField != null)
                {
                    string sTitle = "";
                    foreach (XmlNode n in objField.ChildNodes)
                    {
                        // Text nodes have null Attributes, hence the check; $a and $b join in
                        // document order with one space, so "Moby Dick :" and "or, the whale."
                        // give "Moby Dick : or, the whale.", and a 245 with neither gives "".
                        if (n.Attributes != null && n.Attributes["code"] != null &&
                            (n.Attributes["code"].Value == "a" || n.Attributes["code"].Value == "b"))
                        {
                            sTitle += n.InnerText + " ";
                        }
                    }
                    return sTitle.Trim();
                }
                XmlNode objTitle = objDoc.SelectSingleNode("//*[local-name()='title']");
                if (objTitle != null)
                {
                    return objTitle.InnerText.Trim();
                }
            }
            catch
            {
            }
            // Record text that does not parse, or holds no title, gives "".
            return "";
        }
    }
}

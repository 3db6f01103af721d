// A stand-in for two library systems' cataloguing APIs: Koha (the intranet svc scripts under
// /cgi-bin/koha/svc/: authentication, new_bib, bib/{id}) and Alma (REST under /almaws/v1/: bibs,
// bibs/{mms_id}, bibs/{mms_id}/holdings[/{holding_id}], with an "Authorization: apikey" header, and
// its SRU search at /view/sru/{institution}). Records are kept in memory, starting from the MARCXML
// collections data/koha/bibs.xml, data/alma/bibs.xml and data/alma/holdings.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Services
{
    public class Ils : IEndpoint
    {
        const string MARC_NS = "http://www.loc.gov/MARC21/slim";

        readonly object objLock = new object();
        // Koha: biblionumber -> MARCXML record; the session ids handed out at login.
        SortedDictionary<int, string> kohaBibs;
        readonly HashSet<string> kohaSessions = new HashSet<string>();
        // Alma: mms id -> record; holding id -> (mms id, record).
        SortedDictionary<string, string> almaBibs;
        SortedDictionary<string, KeyValuePair<string, string>> almaHoldings;
        long lNextId = 990000000000001;

        public bool Handle(HttpListenerContext context, string dataPath)
        {
            string sPath = context.Request.Url.AbsolutePath;
            if (sPath.StartsWith("/cgi-bin/koha/svc/"))
            {
                lock (objLock)
                {
                    Load(dataPath);
                    Koha(context, sPath.Substring("/cgi-bin/koha/svc/".Length));
                }
                return true;
            }
            if (sPath.StartsWith("/almaws/v1/") || sPath.StartsWith("/view/sru/"))
            {
                lock (objLock)
                {
                    Load(dataPath);
                    // Every path under /view/sru/ gets the same Alma bibs, since the institution
                    // part of the path is ignored here, whereas Alma's SRU searches the
                    // institution named in the path.
                    if (sPath.StartsWith("/view/sru/"))
                    {
                        Sru(context);
                    }
                    else
                    {
                        Alma(context, sPath.Substring("/almaws/v1/".Length).Trim('/').Split('/'));
                    }
                }
                return true;
            }
            return false;
        }

        void Load(string dataPath)
        {
            if (kohaBibs != null)
            {
                return;
            }
            kohaBibs = new SortedDictionary<int, string>();
            foreach (XmlElement r in Records(Path.Combine(dataPath, "koha", "bibs.xml")))
            {
                kohaBibs[int.Parse(Subfield(r, "999", "c"))] = r.OuterXml;
            }
            almaBibs = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (XmlElement r in Records(Path.Combine(dataPath, "alma", "bibs.xml")))
            {
                almaBibs[Control(r, "001")] = r.OuterXml;
            }
            almaHoldings = new SortedDictionary<string, KeyValuePair<string, string>>(StringComparer.Ordinal);
            foreach (XmlElement r in Records(Path.Combine(dataPath, "alma", "holdings.xml")))
            {
                almaHoldings[Control(r, "001")] = new KeyValuePair<string, string>(Control(r, "004"), r.OuterXml);
            }
        }

        public static List<XmlElement> Records(string sFile)
        {
            List<XmlElement> objList = new List<XmlElement>();
            if (File.Exists(sFile))
            {
                XmlDocument objDoc = new XmlDocument();
                objDoc.Load(sFile);
                foreach (XmlNode n in objDoc.GetElementsByTagName("record", MARC_NS))
                {
                    objList.Add((XmlElement)n);
                }
            }
            return objList;
        }

        /// <summary>The record element of an XML text (a record, or a wrapper holding one), in the MARC namespace.</summary>
        public static XmlElement Record(string sXml)
        {
            XmlDocument objDoc = new XmlDocument();
            objDoc.LoadXml(sXml);
            XmlElement r = objDoc.DocumentElement.LocalName == "record" ? objDoc.DocumentElement :
                objDoc.DocumentElement.SelectSingleNode("//*[local-name()='record']") as XmlElement;
            if (r == null)
            {
                throw new FormatException("no record element");
            }
            // Alma sends and takes records without a namespace: keep every record in MARC's.
            XmlDocument objRecord = new XmlDocument();
            objRecord.LoadXml(Regex.Replace(r.OuterXml, "^<record[^>]*>", "<record xmlns=\"" + MARC_NS + "\">").Replace(" xmlns=\"\"", ""));
            return objRecord.DocumentElement;
        }

        public static string Control(XmlElement r, string sTag)
        {
            XmlNode n = r.SelectSingleNode("*[local-name()='controlfield'][@tag='" + sTag + "']");
            return n == null ? "" : n.InnerText.Trim();
        }

        public static string Subfield(XmlElement r, string sTag, string sCode)
        {
            XmlNode n = r.SelectSingleNode("*[local-name()='datafield'][@tag='" + sTag + "']/*[@code='" + sCode + "']");
            return n == null ? "" : n.InnerText.Trim();
        }

        /// <summary>Sets (replacing) a control field, or a data field of the given subfields.</summary>
        static void SetField(XmlElement r, string sTag, params string[] objSubfields)
        {
            foreach (XmlNode old in r.SelectNodes("*[@tag='" + sTag + "']"))
            {
                r.RemoveChild(old);
            }
            XmlElement f;
            if (objSubfields.Length == 1)
            {
                f = r.OwnerDocument.CreateElement("controlfield", MARC_NS);
                f.InnerText = objSubfields[0];
            }
            else
            {
                f = r.OwnerDocument.CreateElement("datafield", MARC_NS);
                f.SetAttribute("ind1", " ");
                f.SetAttribute("ind2", " ");
                for (int i = 0; i + 1 < objSubfields.Length; i += 2)
                {
                    XmlElement s = r.OwnerDocument.CreateElement("subfield", MARC_NS);
                    s.SetAttribute("code", objSubfields[i]);
                    s.InnerText = objSubfields[i + 1];
                    f.AppendChild(s);
                }
            }
            f.SetAttribute("tag", sTag);
            // Fields stay in tag order.
            XmlNode before = r.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.Attributes != null && n.Attributes["tag"] != null &&
                string.CompareOrdinal(n.Attributes["tag"].Value, sTag) > 0);
            r.InsertBefore(f, before);
        }

        // ---------------------------------------------------------------- Koha

        void Koha(HttpListenerContext context, string sScript)
        {
            if (sScript == "authentication")
            {
                string sForm = context.Request.HttpMethod == "POST" ? Program.Body(context) : context.Request.Url.Query.TrimStart('?');
                Dictionary<string, string> objForm = sForm.Split('&').Where(p => p.Contains("="))
                    .ToDictionary(p => Uri.UnescapeDataString(p.Substring(0, p.IndexOf('=')).Replace('+', ' ')), p => Uri.UnescapeDataString(p.Substring(p.IndexOf('=') + 1).Replace('+', ' ')));
                string sUser, sPassword;
                // Any non-empty userid and password gets a session in this stub, whereas Koha
                // checks them against its own user accounts and answers failed for wrong ones.
                if (!objForm.TryGetValue("userid", out sUser) || !objForm.TryGetValue("password", out sPassword) || sUser.Length == 0 || sPassword.Length == 0)
                {
                    Program.Reply(context, 200, "text/xml", "<response><status>failed</status></response>");
                    return;
                }
                string sSession = Guid.NewGuid().ToString("N");
                kohaSessions.Add(sSession);
                context.Response.AppendHeader("Set-Cookie", "CGISESSID=" + sSession + "; path=/");
                Program.Reply(context, 200, "text/xml", "<response><status>ok</status></response>");
                return;
            }
            Cookie objCookie = context.Request.Cookies["CGISESSID"];
            if (objCookie == null || !kohaSessions.Contains(objCookie.Value))
            {
                Program.Reply(context, 403, "text/xml", "<response><status>authentication_failure</status></response>");
                return;
            }
            int iId = 0;
            if (sScript == "new_bib" && context.Request.HttpMethod == "POST")
            {
                iId = kohaBibs.Count == 0 ? 1 : kohaBibs.Keys.Max() + 1;
            }
            else if (!sScript.StartsWith("bib/") || !int.TryParse(sScript.Substring(4), out iId))
            {
                Program.Reply(context, 404, "text/plain", "not found");
                return;
            }
            else if (!kohaBibs.ContainsKey(iId))
            {
                Program.Reply(context, 404, "text/xml", "<response><status>failed</status><error>Bibliographic record not found</error></response>");
                return;
            }
            if (context.Request.HttpMethod == "GET")
            {
                Program.Reply(context, 200, "text/xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + kohaBibs[iId]);
                return;
            }
            XmlElement r;
            try
            {
                r = Record(Program.Body(context));
            }
            catch (Exception ex)
            {
                Program.Reply(context, 400, "text/xml", "<response><status>failed</status><error>" + SecurityElement.Escape(ex.Message) + "</error></response>");
                return;
            }
            // Koha keeps its own numbers in 999 $c (biblionumber) and $d (biblioitemnumber).
            SetField(r, "999", "c", iId.ToString(), "d", iId.ToString());
            kohaBibs[iId] = r.OuterXml;
            Program.Reply(context, 200, "text/xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<response><status>ok</status><biblionumber>" + iId +
                "</biblionumber><marcxml>" + r.OuterXml + "</marcxml></response>");
        }

        // ---------------------------------------------------------------- Alma

        static string AlmaError(string sCode, string sMessage)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><web_service_result xmlns=\"http://com/exlibris/urm/general/xmlbeans\"><errorsExist>true</errorsExist>" +
                   "<errorList><error><errorCode>" + sCode + "</errorCode><errorMessage>" + SecurityElement.Escape(sMessage) + "</errorMessage></error></errorList></web_service_result>";
        }

        /// <summary>A record as Alma answers it: no namespace.</summary>
        static string Plain(string sRecord)
        {
            return sRecord.Replace(" xmlns=\"" + MARC_NS + "\"", "");
        }

        void Alma(HttpListenerContext context, string[] objPath)
        {
            string sAuth = context.Request.Headers["Authorization"] ?? "";
            string sKey = sAuth.StartsWith("apikey ") ? sAuth.Substring(7).Trim() : (context.Request.QueryString["apikey"] ?? "");
            // Any non-empty key passes here, from the header or the apikey query parameter,
            // whereas Alma rejects keys it does not know or that lack rights for the API.
            if (sKey.Length == 0)
            {
                Program.Reply(context, 401, "application/xml", AlmaError("UNAUTHORIZED", "API-key not defined or not configured to allow this API."));
                return;
            }
            string sMethod = context.Request.HttpMethod;
            if (objPath[0] != "bibs")
            {
                Program.Reply(context, 404, "application/xml", AlmaError("404", "Unknown API"));
                return;
            }
            if (objPath.Length == 2 && objPath[1] == "test" && sMethod == "GET")
            {
                Program.Reply(context, 200, "application/xml", "<test>GET - ok</test>");
                return;
            }
            string sMMS = objPath.Length > 1 ? Uri.UnescapeDataString(objPath[1]) : "";
            if (sMMS.Length > 0 && !almaBibs.ContainsKey(sMMS))
            {
                Program.Reply(context, 400, "application/xml", AlmaError("402203", "Input parameters mmsId " + sMMS + " is not valid."));
                return;
            }
            try
            {
                if (objPath.Length == 1 && sMethod == "POST")
                {
                    XmlElement r = Record(Program.Body(context));
                    sMMS = (lNextId++).ToString();
                    while (almaBibs.ContainsKey(sMMS))
                    {
                        sMMS = (lNextId++).ToString();
                    }
                    StoreBib(r, sMMS);
                    Program.Reply(context, 200, "application/xml", Bib(sMMS));
                }
                else if (objPath.Length == 2 && (sMethod == "GET" || sMethod == "PUT"))
                {
                    if (sMethod == "PUT")
                    {
                        StoreBib(Record(Program.Body(context)), sMMS);
                    }
                    Program.Reply(context, 200, "application/xml", Bib(sMMS));
                }
                else if (objPath.Length == 3 && objPath[2] == "holdings" && sMethod == "GET")
                {
                    var objIds = almaHoldings.Where(h => h.Value.Key == sMMS).Select(h => h.Key).ToList();
                    Program.Reply(context, 200, "application/xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><holdings total_record_count=\"" + objIds.Count + "\">" +
                        string.Concat(objIds.Select(s => "<holding link=\"/almaws/v1/bibs/" + sMMS + "/holdings/" + s + "\"><holding_id>" + s + "</holding_id></holding>")) + "</holdings>");
                }
                else if (objPath.Length == 3 && objPath[2] == "holdings" && sMethod == "POST")
                {
                    XmlElement r = Record(Program.Body(context));
                    string sHolding = "22" + (lNextId++).ToString().Substring(2);
                    StoreHolding(r, sHolding, sMMS);
                    Program.Reply(context, 200, "application/xml", Holding(sHolding));
                }
                else if (objPath.Length == 4 && objPath[2] == "holdings" && (sMethod == "GET" || sMethod == "PUT"))
                {
                    string sHolding = Uri.UnescapeDataString(objPath[3]);
                    if (!almaHoldings.ContainsKey(sHolding) || almaHoldings[sHolding].Key != sMMS)
                    {
                        Program.Reply(context, 400, "application/xml", AlmaError("402210", "Input parameters holdingId " + sHolding + " is not valid."));
                        return;
                    }
                    if (sMethod == "PUT")
                    {
                        StoreHolding(Record(Program.Body(context)), sHolding, sMMS);
                    }
                    Program.Reply(context, 200, "application/xml", Holding(sHolding));
                }
                else
                {
                    // Every other request gets this 400 in the stub, DELETE of a bib or holding
                    // included, which Alma itself supports.
                    Program.Reply(context, 400, "application/xml", AlmaError("400", "Unsupported request " + sMethod + " " + string.Join("/", objPath)));
                }
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException)
            {
                Program.Reply(context, 400, "application/xml", AlmaError("400", "Invalid record: " + ex.Message));
            }
        }

        /// <summary>Keeps a bib record under its mms id (its 001).</summary>
        void StoreBib(XmlElement r, string sMMS)
        {
            SetField(r, "001", sMMS);
            almaBibs[sMMS] = r.OuterXml;
        }

        /// <summary>Keeps a holding record under its id (its 001), with the bib it belongs to (its 004).</summary>
        void StoreHolding(XmlElement r, string sHolding, string sMMS)
        {
            SetField(r, "001", sHolding);
            SetField(r, "004", sMMS);
            almaHoldings[sHolding] = new KeyValuePair<string, string>(sMMS, r.OuterXml);
        }

        string Bib(string sMMS)
        {
            XmlElement r = Record(almaBibs[sMMS]);
            // The bib answer carries only mms_id, title and the record, far fewer elements than
            // Alma's bib object.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><bib><mms_id>" + sMMS + "</mms_id><title>" + SecurityElement.Escape(Subfield(r, "245", "a")) +
                   "</title>" + Plain(almaBibs[sMMS]) + "</bib>";
        }

        string Holding(string sHolding)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><holding><holding_id>" + sHolding + "</holding_id>" + Plain(almaHoldings[sHolding].Value) + "</holding>";
        }

        void Sru(HttpListenerContext context)
        {
            Program.Reply(context, 200, "text/xml", SruAnswer(context, almaBibs.Values));
        }

        /// <summary>
        /// An SRU searchRetrieve answer over MARCXML records: every word of the query's terms (index
        /// names, relations and boolean words left out) must occur in the record.
        /// </summary>
        public static string SruAnswer(HttpListenerContext context, IEnumerable<string> objRecords)
        {
            string sQuery = context.Request.QueryString["query"] ?? "";
            int iStart, iMax;
            if (!int.TryParse(context.Request.QueryString["startRecord"], out iStart) || iStart < 1) iStart = 1;
            if (!int.TryParse(context.Request.QueryString["maximumRecords"], out iMax)) iMax = 10;
            // Index names and relations are stripped, so each word is matched as a substring
            // anywhere in the record's text, whereas Alma's SRU searches the named index with the
            // given relation.
            string sTerms = Regex.Replace(sQuery, "[\\w.]+\\s*(==|=|<>|\\b(all|any|exact|adj)\\b)\\s*", " ", RegexOptions.IgnoreCase);
            string[] objWords = Regex.Split(sTerms.Replace("\"", " ").ToLowerInvariant(), "\\s+")
                .Where(w => w.Length > 0 && w != "and" && w != "or" && w != "not").ToArray();
            var objHits = objRecords.Where(r =>
            {
                string sText = Record(r).InnerText.ToLowerInvariant();
                return objWords.All(w => sText.Contains(w));
            }).ToList();
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><searchRetrieveResponse xmlns=\"http://www.loc.gov/zing/srw/\"><version>1.2</version><numberOfRecords>" +
                objHits.Count + "</numberOfRecords><records>");
            for (int i = iStart - 1; i < objHits.Count && i < iStart - 1 + iMax; i++)
            {
                sb.Append("<record><recordSchema>marcxml</recordSchema><recordPacking>xml</recordPacking><recordData>" + Record(objHits[i]).OuterXml +
                          "</recordData><recordPosition>" + (i + 1) + "</recordPosition></record>");
            }
            return sb.Append("</records></searchRetrieveResponse>").ToString();
        }
    }
}

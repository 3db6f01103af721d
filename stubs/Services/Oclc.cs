// A stand-in for OCLC's services: the WorldCat Metadata API (GET bib/data/{ocn} as an Atom entry,
// holdings set and unset with POST/DELETE ih/data and kept per institution in memory,
// GET ih/checkholdings, GET bib/holdinglibraries), the WorldCat Search API (SRU at
// /webservices/catalog/search/worldcat/sru), Classify (/classify2/Classify by oclc, isbn, issn,
// lccn, stdnbr or wi) and FAST (/fast/{id}/MARC21.xml). It works over data/oclc/records.xml
// (WorldCat's records), fast.xml (FAST headings) and institutions.xml (holding library codes).
// A key must be present (the Metadata API's Authorization clientId, the Search API's wskey); its
// signature is not checked.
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
    public class Oclc : IEndpoint
    {
        readonly object objLock = new object();
        // institution -> OCLC numbers it holds.
        readonly Dictionary<string, HashSet<string>> objHoldings = new Dictionary<string, HashSet<string>>();

        public bool Handle(HttpListenerContext context, string dataPath)
        {
            string sPath = context.Request.Url.AbsolutePath;
            string sData = Path.Combine(dataPath, "oclc");
            if (sPath.StartsWith("/bib/") || sPath.StartsWith("/ih/"))
            {
                lock (objLock)
                {
                    Metadata(context, sPath, sData);
                }
                return true;
            }
            if (sPath == "/webservices/catalog/search/worldcat/sru")
            {
                if ((context.Request.QueryString["wskey"] ?? "").Trim().Length == 0)
                {
                    Program.Reply(context, 401, "text/plain", "Invalid or missing wskey.");
                }
                else
                {
                    Program.Reply(context, 200, "text/xml", Ils.SruAnswer(context, Ils.Records(Path.Combine(sData, "records.xml")).Select(r => r.OuterXml)));
                }
                return true;
            }
            if (sPath == "/classify2/Classify")
            {
                Classify(context, sData);
                return true;
            }
            Match m = Regex.Match(sPath, "^/fast/(\\d+)/MARC21.xml$");
            if (m.Success)
            {
                XmlElement r = Ils.Records(Path.Combine(sData, "fast.xml")).FirstOrDefault(f => Ils.Control(f, "001").TrimStart('f', 's', 't', '0') == m.Groups[1].Value.TrimStart('0'));
                if (r == null)
                {
                    Program.Reply(context, 404, "text/plain", "FAST heading " + m.Groups[1].Value + " not found");
                }
                else
                {
                    Program.Reply(context, 200, "application/xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + r.OuterXml);
                }
                return true;
            }
            return false;
        }

        /// <summary>An OCLC number without its prefix (ocm, ocn, on).</summary>
        static string Number(string sOclc)
        {
            return Regex.Replace(sOclc ?? "", "^(ocm|ocn|on)", "");
        }

        static XmlElement Find(string sData, string sOclc)
        {
            string sNumber = Number(sOclc).TrimStart('0');
            return Ils.Records(Path.Combine(sData, "records.xml")).FirstOrDefault(r => Number(Ils.Control(r, "001")).TrimStart('0') == sNumber);
        }

        static string ErrorPage(int iStatus, string sMessage)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><error xmlns=\"http://worldcat.org/xmlschemas/response\"><code type=\"http\">" + iStatus +
                   "</code><message>" + SecurityElement.Escape(sMessage) + "</message></error>";
        }

        void Metadata(HttpListenerContext context, string sPath, string sData)
        {
            // Any non-empty clientId is taken, whereas the Metadata API itself refuses a request
            // whose key is not signed or whose token is not valid.
            Match objKey = Regex.Match(context.Request.Headers["Authorization"] ?? "", "clientId=\"([^\"]*)\"");
            if (!objKey.Success || objKey.Groups[1].Value.Trim().Length == 0)
            {
                Program.Reply(context, 401, "application/xml", ErrorPage(401, "WSKey is missing or invalid"));
                return;
            }
            string sInst = context.Request.QueryString["inst"] ?? "";
            string sMethod = context.Request.HttpMethod;
            if (sPath == "/bib/holdinglibraries" && sMethod == "GET")
            {
                XmlDocument objDoc = new XmlDocument();
                objDoc.Load(Path.Combine(sData, "institutions.xml"));
                XmlNodeList objCodes = objDoc.SelectNodes("/institutions/institution[@id='" + sInst.Replace("'", "") + "']/holdingLibraryCode");
                if (objCodes.Count == 0)
                {
                    Program.Reply(context, 404, "application/xml", ErrorPage(404, "Institution " + sInst + " not found"));
                    return;
                }
                Program.Reply(context, 200, "application/json", "{\"entries\":[" + string.Join(",", objCodes.Cast<XmlNode>().Select(n =>
                    "{\"content\":{\"holdingLibraryCode\":\"" + n.InnerText.Trim() + "\"}}")) + "]}");
                return;
            }
            if (sPath.StartsWith("/bib/data/") && sMethod == "GET")
            {
                XmlElement r = Find(sData, Uri.UnescapeDataString(sPath.Substring("/bib/data/".Length)));
                if (r == null)
                {
                    Program.Reply(context, 404, "application/xml", ErrorPage(404, "Record not found"));
                    return;
                }
                Program.Reply(context, 200, "application/atom+xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><entry xmlns=\"http://www.w3.org/2005/Atom\"><id>http://worldcat.org/oclc/" +
                    Ils.Control(r, "001") + "</id><content type=\"application/xml\"><response xmlns=\"http://worldcat.org/rb\" mimeType=\"application/vnd.oclc.marc21+xml\">" +
                    r.OuterXml + "</response></content></entry>");
                return;
            }
            string sOclc = context.Request.QueryString["oclcNumber"] ?? "";
            if (sPath == "/ih/data" || sPath == "/ih/checkholdings")
            {
                XmlElement r = Find(sData, sOclc);
                if (r == null || sInst.Length == 0)
                {
                    Program.Reply(context, r == null ? 404 : 400, "application/xml", ErrorPage(r == null ? 404 : 400, r == null ? "Record " + sOclc + " not found" : "inst is required"));
                    return;
                }
                string sNumber = Number(Ils.Control(r, "001"));
                // An institution's holdings start empty here and last only as long as this object,
                // unlike WorldCat, where they are kept across sessions.
                if (!objHoldings.ContainsKey(sInst))
                {
                    objHoldings[sInst] = new HashSet<string>();
                }
                HashSet<string> objSet = objHoldings[sInst];
                if (sPath == "/ih/checkholdings" && sMethod == "GET")
                {
                    Program.Reply(context, 200, "application/json", "{\"content\":{\"requestedOclcNumber\":\"" + sNumber + "\",\"isHoldingSet\":" + (objSet.Contains(sNumber) ? "true" : "false") + "}}");
                }
                else if (sMethod == "POST")
                {
                    if (objSet.Add(sNumber))
                    {
                        Program.Reply(context, 201, "application/atom+xml", "");
                    }
                    else
                    {
                        Program.Reply(context, 409, "application/xml", ErrorPage(409, "Trying to set hold while holding already exists"));
                    }
                }
                else if (sMethod == "DELETE")
                {
                    if (objSet.Remove(sNumber))
                    {
                        Program.Reply(context, 200, "application/atom+xml", "");
                    }
                    else
                    {
                        Program.Reply(context, 409, "application/xml", ErrorPage(409, "Trying to unset hold while holding does not exist"));
                    }
                }
                else
                {
                    Program.Reply(context, 405, "application/xml", ErrorPage(405, "Method not allowed"));
                }
                return;
            }
            Program.Reply(context, 404, "application/xml", ErrorPage(404, "Unknown request"));
        }

        /// <summary>
        /// Classify: the works matching the number; one work gives its class numbers (the records'
        /// 050 and 082 $a) and its FAST headings (the $0 of its 6xx fields from FAST), several give
        /// the list of works (each by its OCLC number as wi).
        /// </summary>
        void Classify(HttpListenerContext context, string sData)
        {
            string[] objTypes = { "oclc", "wi", "isbn", "issn", "lccn", "stdnbr" };
            string sType = objTypes.FirstOrDefault(t => (context.Request.QueryString[t] ?? "").Trim().Length > 0);
            string sOut = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><classify xmlns=\"http://classify.oclc.org\">";
            if (sType == null)
            {
                Program.Reply(context, 200, "application/xml", sOut + "<response code=\"100\"/></classify>");
                return;
            }
            string sValue = context.Request.QueryString[sType].Trim();
            // A malformed number is cut down to its digits and X instead of being refused, so it
            // ends in 102 or a match; Classify itself answers invalid input with code 101.
            string sNorm = Regex.Replace(sValue, "[^0-9Xx]", "").ToUpperInvariant();
            List<XmlElement> objHits = Ils.Records(Path.Combine(sData, "records.xml")).Where(r =>
            {
                string s001 = Number(Ils.Control(r, "001")).TrimStart('0');
                Func<string, bool> objHas = t => r.SelectNodes("*[local-name()='datafield'][@tag='" + t + "']/*[@code='a']").Cast<XmlNode>()
                    .Any(n => Regex.Replace(n.InnerText.Split(' ')[0], "[^0-9Xx]", "").ToUpperInvariant() == sNorm);
                switch (sType)
                {
                    case "oclc":
                    case "wi": return s001 == sNorm.TrimStart('0');
                    case "isbn": return objHas("020");
                    case "issn": return objHas("022");
                    case "lccn": return objHas("010");
                    default: return s001 == sNorm.TrimStart('0') || objHas("020") || objHas("022") || objHas("024");
                }
            }).ToList();
            if (objHits.Count == 0)
            {
                Program.Reply(context, 200, "application/xml", sOut + "<response code=\"102\"/></classify>");
                return;
            }
            if (objHits.Count > 1)
            {
                sOut += "<response code=\"4\"/><works>" + string.Concat(objHits.Select(r => "<work wi=\"" + Number(Ils.Control(r, "001")) +
                    "\" title=\"" + SecurityElement.Escape(Ils.Subfield(r, "245", "a")) + "\"/>")) + "</works></classify>";
                Program.Reply(context, 200, "application/xml", sOut);
                return;
            }
            XmlElement w = objHits[0];
            bool bSummary = (context.Request.QueryString["summary"] ?? "true") != "false";
            sOut += "<response code=\"" + (bSummary ? "0" : "2") + "\"/><work owi=\"" + Number(Ils.Control(w, "001")) + "\" title=\"" +
                SecurityElement.Escape(Ils.Subfield(w, "245", "a")) + "\"/><recommendations>";
            string sLcc = Ils.Subfield(w, "050", "a");
            string sDdc = Ils.Subfield(w, "082", "a");
            if (sLcc.Length > 0)
            {
                sOut += "<lcc><mostPopular holdings=\"1\" nsfa=\"" + SecurityElement.Escape(sLcc) + "\" sfa=\"" + SecurityElement.Escape(sLcc) + "\"/></lcc>";
            }
            if (sDdc.Length > 0)
            {
                sOut += "<ddc><mostPopular holdings=\"1\" nsfa=\"" + SecurityElement.Escape(sDdc) + "\" sfa=\"" + SecurityElement.Escape(sDdc) + "\"/></ddc>";
            }
            // A summary leaves out the FAST headings, as the full answer alone carries them.
            sOut += "<fast><headings>";
            foreach (XmlNode n in w.SelectNodes(bSummary ? "*[false()]" : "*[local-name()='datafield'][starts-with(@tag,'6')][*[@code='2']='fast']"))
            {
                XmlNode objId = n.SelectSingleNode("*[@code='0']");
                XmlNode objA = n.SelectSingleNode("*[@code='a']");
                if (objId != null)
                {
                    sOut += "<heading heldby=\"1\" ident=\"" + Regex.Replace(objId.InnerText, "^\\(OCoLC\\)fst0*", "") + "\" src=\"fast\">" +
                        SecurityElement.Escape(objA == null ? "" : objA.InnerText) + "</heading>";
                }
            }
            sOut += "</headings></fast></recommendations></classify>";
            Program.Reply(context, 200, "application/xml", sOut);
        }
    }
}

// A stand-in for the linked-data services id.loc.gov (LC names and subjects), FAST and VIAF over the
// authority records of data/linked/<collection>/<id>.marcxml.xml: GET /authorities/names/,
// /authorities/subjects/, /fast/ and /viaf/ list the collection; .../label/<heading> finds the record whose
// 1xx heading (or a 4xx variant) is the heading and answers 302 with X-Uri and X-PrefLabel (404 when
// none); .../<id>.marcxml.xml answers the record. GET /viaf/AutoSuggest?query=<name> answers the
// VIAF clusters of data/linked/viaf/ (7xx: a source's heading, $0 "(SOURCE)id") with a heading whose
// words begin with the name's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Services
{
    public class LinkedData : IEndpoint
    {
        private static readonly Regex objPath = new Regex("^/(authorities/(names|subjects)|fast|viaf)/(.*)$");

        public bool Handle(HttpListenerContext context, string dataPath)
        {
            Match m = objPath.Match(context.Request.Url.AbsolutePath);
            if (context.Request.HttpMethod != "GET" || !m.Success)
            {
                return false;
            }
            string sCollection = m.Groups[2].Success && m.Groups[2].Value.Length > 0 ? m.Groups[2].Value : m.Groups[1].Value;
            string sFolder = Path.Combine(Path.Combine(dataPath, "linked"), sCollection);
            string sBase = "http://" + context.Request.Url.Authority + "/" + m.Groups[1].Value + "/";
            string sRest = Uri.UnescapeDataString(m.Groups[3].Value);
            if (sCollection == "viaf" && sRest == "AutoSuggest")
            {
                Program.Reply(context, 200, "application/json", AutoSuggest(sFolder, context.Request.QueryString["query"] ?? ""));
                return true;
            }
            if (sRest.Length == 0)
            {
                StringBuilder sb = new StringBuilder("<html><head><title>" + sCollection + "</title></head><body><ul>\n");
                foreach (string sFile in Records(sFolder))
                {
                    string sId = Id(sFile);
                    sb.Append("<li><a href=\"" + sBase + sId + "\">" + System.Security.SecurityElement.Escape(Headings(sFile, "147")[0]) + "</a></li>\n");
                }
                Program.Reply(context, 200, "text/html", sb.Append("</ul></body></html>\n").ToString());
                return true;
            }
            if (sRest.StartsWith("label/") && sCollection != "viaf")
            {
                string sWanted = Key(sRest.Substring("label/".Length));
                foreach (string sFile in Records(sFolder))
                {
                    List<string> headings = Headings(sFile);
                    if (headings.Exists(h => Key(h) == sWanted))
                    {
                        string sUri = sBase + Id(sFile);
                        context.Response.RedirectLocation = sUri;
                        context.Response.AddHeader("X-Uri", sUri);
                        context.Response.AddHeader("X-PrefLabel", Encoding.GetEncoding(28591).GetString(Encoding.UTF8.GetBytes(headings[0])));
                        context.Response.AddHeader("X-PrefLabel-Encoded", Uri.EscapeDataString(headings[0]));
                        Program.Reply(context, 302, "text/plain", sUri);
                        return true;
                    }
                }
                Program.Reply(context, 404, "text/plain", "No label matches " + sRest.Substring("label/".Length));
                return true;
            }
            if (sRest.EndsWith(".marcxml.xml") && sRest.IndexOfAny(new char[] { '/', '\\' }) == -1)
            {
                string sFile = Path.Combine(sFolder, sRest);
                if (File.Exists(sFile))
                {
                    Program.Reply(context, 200, "application/xml", File.ReadAllText(sFile, Encoding.UTF8));
                    return true;
                }
            }
            return false;
        }

        private static string[] Records(string sFolder)
        {
            if (!Directory.Exists(sFolder))
            {
                return new string[0];
            }
            string[] files = Directory.GetFiles(sFolder, "*.marcxml.xml");
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        private static string Id(string sFile)
        {
            string sName = Path.GetFileName(sFile);
            return sName.Substring(0, sName.Length - ".marcxml.xml".Length);
        }

        /// <summary>An authority record, with ns naming MARC's namespace "marc".</summary>
        private static XmlDocument Load(string sFile, out XmlNamespaceManager ns)
        {
            XmlDocument objDoc = new XmlDocument();
            objDoc.Load(sFile);
            ns = new XmlNamespaceManager(objDoc.NameTable);
            ns.AddNamespace("marc", "http://www.loc.gov/MARC21/slim");
            return objDoc;
        }

        /// <summary>The 1xx heading of the record first, then its 4xx variants (and 7xx, when asked), as labels.</summary>
        private static List<string> Headings(string sFile, string sTags = "14")
        {
            List<string> objHeadings = new List<string>();
            XmlNamespaceManager ns;
            XmlDocument objDoc = Load(sFile, out ns);
            foreach (char cTag in sTags)
            {
                foreach (XmlNode field in objDoc.SelectNodes("//marc:datafield[starts-with(@tag,'" + cTag + "')]", ns))
                {
                    objHeadings.Add(Label(field, ns));
                }
            }
            return objHeadings;
        }

        /// <summary>
        /// A heading as the label service writes it: its subfields joined with spaces, subdivisions
        /// ($v $x $y $z) with "--", without closing punctuation; $0-$9 and $w are not part of it.
        /// </summary>
        private static string Label(XmlNode field, XmlNamespaceManager ns)
        {
            string sLabel = "";
            foreach (XmlNode sub in field.SelectNodes("marc:subfield", ns))
            {
                string sCode = sub.Attributes["code"].Value;
                if (char.IsDigit(sCode[0]) || sCode == "w")
                {
                    continue;
                }
                if (sLabel.Length > 0)
                {
                    sLabel = "vxyz".Contains(sCode) ? sLabel.TrimEnd('.', ',', ';', ':', ' ') + "--" : sLabel + " ";
                }
                sLabel += sub.InnerText.Trim();
            }
            return sLabel.TrimEnd('.', ',', ';', ':', ' ');
        }

        private static string Key(string s)
        {
            return s.Trim().TrimEnd('.', ',', ';', ':', ' ').Normalize(NormalizationForm.FormC).ToLowerInvariant();
        }

        /// <summary>
        /// VIAF's AutoSuggest answer: each cluster with a heading that is the query (or starts with
        /// it), with its VIAF id and, per source, the source's record id ("lc": "n79021164").
        /// </summary>
        private static string AutoSuggest(string sFolder, string sQuery)
        {
            string sWanted = Loose(sQuery);
            StringBuilder sb = new StringBuilder("{\"query\":\"" + Json(sQuery) + "\",\"result\":[");
            bool bFirst = true;
            foreach (string sFile in Records(sFolder))
            {
                XmlNamespaceManager ns;
                XmlDocument objDoc = Load(sFile, out ns);
                string sTerm = null;
                StringBuilder sources = new StringBuilder();
                foreach (XmlNode field in objDoc.SelectNodes("//marc:datafield[starts-with(@tag,'7')]", ns))
                {
                    string sLabel = Label(field, ns);
                    if (sTerm == null && sWanted.Length > 0 && Loose(sLabel).StartsWith(sWanted))
                    {
                        sTerm = sLabel;
                    }
                    XmlNode source = field.SelectSingleNode("marc:subfield[@code='0']", ns);
                    Match m = source == null ? Match.Empty : Regex.Match(source.InnerText, @"^\(([^)]+)\)(.+)$");
                    if (m.Success)
                    {
                        sources.Append(",\"" + Json(m.Groups[1].Value.ToLowerInvariant()) + "\":\"" + Json(m.Groups[2].Value) + "\"");
                    }
                }
                if (sTerm == null)
                {
                    continue;
                }
                sb.Append(bFirst ? "" : ",");
                bFirst = false;
                sb.Append("{\"term\":\"" + Json(sTerm.ToLowerInvariant()) + "\",\"displayForm\":\"" + Json(sTerm) + "\",\"recordID\":\"" + Id(sFile) + "\",\"viafid\":\"" + Id(sFile) + "\"" + sources + "}");
            }
            return sb.Append("]}").ToString();
        }

        /// <summary>AutoSuggest matches words, whatever the punctuation between them.</summary>
        private static string Loose(string s)
        {
            return Regex.Replace(Regex.Replace(Key(s), @"[^\w\s]", " "), @"\s+", " ").Trim();
        }

        private static string Json(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}

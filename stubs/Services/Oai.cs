// A stand-in for an OAI-PMH 2.0 repository: GET /oai answers GetRecord, ListRecords (set, from, until,
// resumption tokens, two records a page) over the items in data/oai/*.xml
// (each an <item> with its OAI header and one <metadata> per format: oai_dc, marc21, oai_marc and mods), with the
// protocol's errors (badVerb, badArgument, badResumptionToken, cannotDisseminateFormat,
// idDoesNotExist, noRecordsMatch).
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
    public class Oai : IEndpoint
    {
        private const int PAGE_SIZE = 2;
        private static readonly Dictionary<string, string[]> objFormats = new Dictionary<string, string[]>
        {
            { "oai_dc", new string[] { "http://www.openarchives.org/OAI/2.0/oai_dc/", "http://www.openarchives.org/OAI/2.0/oai_dc.xsd" } },
            { "marc21", new string[] { "http://www.loc.gov/MARC21/slim", "http://www.loc.gov/standards/marcxml/schema/MARC21slim.xsd" } },
            { "oai_marc", new string[] { "http://www.openarchives.org/OAI/1.1/oai_marc", "http://www.openarchives.org/OAI/1.1/oai_marc.xsd" } },
            { "mods", new string[] { "http://www.loc.gov/mods/v3", "http://www.loc.gov/standards/mods/v3/mods-3-7.xsd" } },
        };

        public bool Handle(HttpListenerContext context, string dataPath)
        {
            // Only GET is served here, while an OAI-PMH repository must accept the same requests
            // by POST as well.
            if (context.Request.HttpMethod != "GET" || context.Request.Url.AbsolutePath.TrimEnd('/') != "/oai")
            {
                return false;
            }
            var args = context.Request.QueryString;
            string sVerb = args["verb"];
            string sBody;
            // Only two of the six verbs are served: Identify, ListIdentifiers, ListSets and
            // ListMetadataFormats get badVerb from this stub, where a repository must answer all
            // of them.
            switch (sVerb)
            {
                case "GetRecord":
                    sBody = GetRecord(args, dataPath);
                    break;
                case "ListRecords":
                    sBody = ListRecords(args, dataPath);
                    break;
                default:
                    sBody = Error("badVerb", "Illegal or missing verb");
                    break;
            }
            string sRequest = "<request" + string.Concat(args.AllKeys.Where(k => k != null && !sBody.StartsWith("<error code=\"badVerb\"") && !sBody.StartsWith("<error code=\"badArgument\"")).Select(k => " " + k + "=\"" + SecurityElement.Escape(args[k]) + "\"")) + ">" +
                              SecurityElement.Escape(context.Request.Url.GetLeftPart(UriPartial.Path)) + "</request>";
            Program.Reply(context, 200, "text/xml",
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                "<OAI-PMH xmlns=\"http://www.openarchives.org/OAI/2.0/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                "xsi:schemaLocation=\"http://www.openarchives.org/OAI/2.0/ http://www.openarchives.org/OAI/2.0/OAI-PMH.xsd\">\n" +
                "<responseDate>" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "</responseDate>\n" + sRequest + "\n" + sBody + "\n</OAI-PMH>\n");
            return true;
        }

        /// <summary>An error answer; its text is escaped.</summary>
        private string Error(string sCode, string sMessage)
        {
            return "<error code=\"" + sCode + "\">" + SecurityElement.Escape(sMessage) + "</error>";
        }

        /// <summary>True when every argument is one of the allowed ones (or verb) and none is repeated.</summary>
        private bool OnlyArgs(System.Collections.Specialized.NameValueCollection args, params string[] allowed)
        {
            return args.AllKeys.All(k => k == "verb" || allowed.Contains(k)) && args.AllKeys.All(k => k != null && args.GetValues(k).Length == 1);
        }

        private string GetRecord(System.Collections.Specialized.NameValueCollection args, string dataPath)
        {
            if (!OnlyArgs(args, "identifier", "metadataPrefix") || args["identifier"] == null || args["metadataPrefix"] == null)
            {
                return Error("badArgument", "GetRecord needs identifier and metadataPrefix and nothing else");
            }
            if (!objFormats.ContainsKey(args["metadataPrefix"]))
            {
                return Error("cannotDisseminateFormat", "The metadata format " + args["metadataPrefix"] + " is not supported");
            }
            XmlDocument objItem = Items(dataPath).FirstOrDefault(d => Header(d, "identifier") == args["identifier"]);
            if (objItem == null)
            {
                return Error("idDoesNotExist", "No item has the identifier " + args["identifier"]);
            }
            string sRecord = Record(objItem, args["metadataPrefix"]);
            if (sRecord == null)
            {
                return Error("cannotDisseminateFormat", "The item is not available as " + args["metadataPrefix"]);
            }
            return "<GetRecord>" + sRecord + "</GetRecord>";
        }

        /// <summary>
        /// The first page, or the page a token names. A token carries the whole request and the
        /// position of the page: prefix!set!from!until!offset.
        /// </summary>
        private string ListRecords(System.Collections.Specialized.NameValueCollection args, string dataPath)
        {
            string sPrefix, sSet, sFrom, sUntil;
            int iOffset = 0;
            if (args["resumptionToken"] != null)
            {
                if (!OnlyArgs(args, "resumptionToken"))
                {
                    return Error("badArgument", "resumptionToken is an exclusive argument");
                }
                string[] parts = args["resumptionToken"].Split('!');
                if (parts.Length != 5 || !int.TryParse(parts[4], out iOffset) || iOffset < 0)
                {
                    return Error("badResumptionToken", "The resumption token is not valid");
                }
                sPrefix = parts[0];
                sSet = parts[1];
                sFrom = parts[2];
                sUntil = parts[3];
            }
            else
            {
                if (!OnlyArgs(args, "metadataPrefix", "set", "from", "until") || args["metadataPrefix"] == null)
                {
                    return Error("badArgument", "ListRecords needs metadataPrefix and takes only set, from and until besides");
                }
                sPrefix = args["metadataPrefix"];
                sSet = args["set"] ?? "";
                sFrom = args["from"] ?? "";
                sUntil = args["until"] ?? "";
                Regex rxDate = new Regex("^\\d{4}-\\d{2}-\\d{2}$");
                // Only the shape of the dates is checked. A date such as 2021-02-30, or a from
                // later than until, passes here; the protocol answers both with badArgument.
                if ((sFrom.Length > 0 && !rxDate.IsMatch(sFrom)) || (sUntil.Length > 0 && !rxDate.IsMatch(sUntil)))
                {
                    return Error("badArgument", "from and until are dates as YYYY-MM-DD");
                }
            }
            if (!objFormats.ContainsKey(sPrefix))
            {
                return Error("cannotDisseminateFormat", "The metadata format " + sPrefix + " is not supported");
            }

            List<string> objRecords = new List<string>();
            foreach (XmlDocument objItem in Items(dataPath))
            {
                string sStamp = Header(objItem, "datestamp");
                if (sSet.Length > 0 && !objItem.SelectNodes("/item/header/setSpec").Cast<XmlNode>().Any(n => n.InnerText == sSet || n.InnerText.StartsWith(sSet + ":")))
                {
                    continue;
                }
                if ((sFrom.Length > 0 && string.CompareOrdinal(sStamp, sFrom) < 0) || (sUntil.Length > 0 && string.CompareOrdinal(sStamp, sUntil) > 0))
                {
                    continue;
                }
                string sRecord = Record(objItem, sPrefix);
                if (sRecord != null)
                {
                    objRecords.Add(sRecord);
                }
            }
            if (objRecords.Count == 0)
            {
                return Error("noRecordsMatch", "No records match the request");
            }
            if (iOffset >= objRecords.Count)
            {
                return Error("badResumptionToken", "The resumption token is past the end of the list");
            }

            StringBuilder sb = new StringBuilder("<ListRecords>");
            foreach (string sRecord in objRecords.Skip(iOffset).Take(PAGE_SIZE))
            {
                sb.Append(sRecord);
            }
            // Every page of a list split over several answers has a token; the last one is empty.
            if (iOffset + PAGE_SIZE < objRecords.Count)
            {
                sb.Append("<resumptionToken completeListSize=\"" + objRecords.Count + "\" cursor=\"" + iOffset + "\">" +
                          SecurityElement.Escape(sPrefix + "!" + sSet + "!" + sFrom + "!" + sUntil + "!" + (iOffset + PAGE_SIZE)) + "</resumptionToken>");
            }
            else if (iOffset > 0)
            {
                sb.Append("<resumptionToken completeListSize=\"" + objRecords.Count + "\" cursor=\"" + iOffset + "\"/>");
            }
            return sb.Append("</ListRecords>").ToString();
        }

        /// <summary>The items, in identifier order (data/oai/item1.xml ...).</summary>
        private IEnumerable<XmlDocument> Items(string dataPath)
        {
            foreach (string sFile in Directory.GetFiles(Path.Combine(dataPath, "oai"), "*.xml").OrderBy(f => f.Length).ThenBy(f => f, StringComparer.Ordinal))
            {
                XmlDocument objDoc = new XmlDocument();
                objDoc.Load(sFile);
                yield return objDoc;
            }
        }

        private string Header(XmlDocument objItem, string sName)
        {
            XmlNode n = objItem.SelectSingleNode("/item/header/" + sName);
            return n == null ? "" : n.InnerText.Trim();
        }

        /// <summary>The OAI record (header and metadata) in the prefix's format, or null when the item lacks it.</summary>
        private string Record(XmlDocument objItem, string sPrefix)
        {
            string sNamespace = objFormats[sPrefix][0];
            foreach (XmlNode objMetadata in objItem.SelectNodes("/item/metadata"))
            {
                XmlNode objData = objMetadata.ChildNodes.Cast<XmlNode>().FirstOrDefault(c => c.NodeType == XmlNodeType.Element);
                if (objData != null && objData.NamespaceURI == sNamespace)
                {
                    StringBuilder sb = new StringBuilder("<record><header>");
                    sb.Append("<identifier>" + SecurityElement.Escape(Header(objItem, "identifier")) + "</identifier>");
                    sb.Append("<datestamp>" + SecurityElement.Escape(Header(objItem, "datestamp")) + "</datestamp>");
                    foreach (XmlNode objSet in objItem.SelectNodes("/item/header/setSpec"))
                    {
                        sb.Append("<setSpec>" + SecurityElement.Escape(objSet.InnerText.Trim()) + "</setSpec>");
                    }
                    return sb.Append("</header><metadata>" + objData.OuterXml + "</metadata></record>").ToString();
                }
            }
            return null;
        }
    }
}

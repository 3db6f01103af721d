using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace melinked_data
{
    /// <summary>
    /// Resolves headings to linked-data URIs through the label service of the collections named
    /// in the linked-data profile (configs/linked_data_profile.xml of the settings folder):
    /// GET {collection uri}label/{heading} answers with the headers X-Uri and X-PrefLabel, as
    /// id.loc.gov does. LC and DEFAULT try the id.loc.gov collections of the profile in order,
    /// FAST the collections whose label or name says FAST.
    /// </summary>
    public class resolve_element
    {
        public enum LinkResolverService
        {
            DEFAULT,
            FAST,
            LC
        }

        private const string DEFAULT_NAMES = "http://id.loc.gov/authorities/names/";
        private const string DEFAULT_SUBJECTS = "http://id.loc.gov/authorities/subjects/";
        private const string DEFAULT_FAST = "http://id.worldcat.org/fast/";
        private const string DEFAULT_VIAF = "http://viaf.org/viaf/";

        /// <summary>The linked-data profile: configs/linked_data_profile.xml of the settings folder.</summary>
        private static string ProfilePath()
        {
            return Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "marcedit"), "configs"), "linked_data_profile.xml");
        }

        public string MARCEDIT_VERSION { get; set; }
        public int Timeout { get; set; }

        public resolve_element()
        {
            MARCEDIT_VERSION = "";
            Timeout = 30000;
        }

        /// <summary>
        /// The heading of a name field for lookup: the chosen subfields of "$a...$d..." joined
        /// with spaces, without the closing punctuation of the field.
        /// </summary>
        public string NormalizeNameEx(string sField, string sSubfields, bool bPersonal)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<char, string> kv in Subfields(sField, sSubfields))
            {
                string sValue = kv.Value.Trim();
                if (sValue.Length == 0)
                {
                    continue;
                }
                if (sb.Length > 0)
                {
                    sb.Append(" ");
                }
                sb.Append(sValue);
            }
            string sHeading = TrimPunctuation(sb.ToString());
            if (bPersonal)
            {
                // A personal name keeps the period of a final initial ("Smith, J.").
                if (sHeading.Length > 1 && char.IsUpper(sHeading[sHeading.Length - 1]) &&
                    sHeading[sHeading.Length - 2] == ' ')
                {
                    sHeading += ".";
                }
            }
            return sHeading;
        }

        /// <summary>
        /// The heading of a subject field for lookup: $a (and the other main subfields) joined
        /// with spaces, the subdivisions $v $x $y $z with "--", as LC labels are written.
        /// </summary>
        public string NormalizeSubjectEx(string sField, string sSubfields, bool bOnlyA)
        {
            if (bOnlyA)
            {
                sSubfields = "a";
            }
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<char, string> kv in Subfields(sField, sSubfields))
            {
                string sValue = kv.Value.Trim();
                if (sValue.Length == 0)
                {
                    continue;
                }
                if (sb.Length > 0)
                {
                    if ("vxyz".IndexOf(kv.Key) > -1)
                    {
                        sb = new StringBuilder(TrimPunctuation(sb.ToString()));
                        sb.Append("--");
                    }
                    else
                    {
                        sb.Append(" ");
                    }
                }
                sb.Append(sValue);
            }
            return TrimPunctuation(sb.ToString());
        }

        private List<KeyValuePair<char, string>> Subfields(string sField, string sSubfields)
        {
            List<KeyValuePair<char, string>> objList = new List<KeyValuePair<char, string>>();
            if (string.IsNullOrEmpty(sField))
            {
                return objList;
            }
            if (string.IsNullOrEmpty(sSubfields))
            {
                sSubfields = "a";
            }
            string[] parts = sField.Split('$');
            for (int i = 1; i < parts.Length; i++)
            {
                if (parts[i].Length == 0 || sSubfields.IndexOf(parts[i][0]) == -1)
                {
                    continue;
                }
                objList.Add(new KeyValuePair<char, string>(parts[i][0], parts[i].Substring(1).Replace("{dollar}", "$")));
            }
            return objList;
        }

        private string TrimPunctuation(string s)
        {
            s = s.Trim();
            while (s.Length > 0 && ".,:;/ ".IndexOf(s[s.Length - 1]) > -1)
            {
                // The closing punctuation of the field goes; the hyphen of an open date
                // ("1950-") is not punctuation here and stays.
                s = s.Substring(0, s.Length - 1).Trim();
            }
            return s;
        }

        /// <summary>
        /// Looks the heading up in the vocabulary's collections, first the one labelled sExtra (a
        /// rule's vocabulary, "lcsh" or "lcnaf") when given. Returns the URI ("" when not
        /// found) and fills X-URI and X-PrefLabel of objResults (both "" on a miss).
        /// </summary>
        public string ResolveTerm(string sTerm, LinkResolverService objService, string sIndex, ref Hashtable objResults, string sUser, string sExtra)
        {
            if (objResults == null)
            {
                objResults = new Hashtable();
            }
            objResults["X-URI"] = "";
            objResults["X-PrefLabel"] = "";
            if (string.IsNullOrEmpty(sTerm) || sTerm.Trim().Length == 0)
            {
                return "";
            }
            foreach (string sCollection in Collections(objService, sIndex, sExtra))
            {
                string sUrl = sCollection + (sCollection.EndsWith("/") ? "" : "/") + "label/" + Uri.EscapeDataString(sTerm.Trim());
                try
                {
                    HttpWebRequest objRequest = NewRequest(sUrl);
                    objRequest.AllowAutoRedirect = false;
                    objRequest.Method = "GET";
                    using (HttpWebResponse objResponse = GetResponse(objRequest))
                    {
                        if (objResponse == null)
                        {
                            continue;
                        }
                        string sUri = objResponse.Headers["X-Uri"];
                        if (string.IsNullOrEmpty(sUri) && (int)objResponse.StatusCode >= 300 && (int)objResponse.StatusCode < 400)
                        {
                            sUri = objResponse.Headers["Location"];
                        }
                        if (string.IsNullOrEmpty(sUri))
                        {
                            continue;
                        }
                        string sLabel = objResponse.Headers["X-PrefLabel-Encoded"];
                        if (!string.IsNullOrEmpty(sLabel))
                        {
                            sLabel = Uri.UnescapeDataString(sLabel);
                        }
                        else
                        {
                            sLabel = objResponse.Headers["X-PrefLabel"] ?? "";
                            // Header text arrives as ISO-8859-1; a UTF-8 label is restored.
                            try
                            {
                                sLabel = Encoding.UTF8.GetString(Encoding.GetEncoding(28591).GetBytes(sLabel));
                            }
                            catch
                            {
                            }
                        }
                        if (sUri.EndsWith(".html"))
                        {
                            sUri = sUri.Substring(0, sUri.Length - 5);
                        }
                        objResults["X-URI"] = sUri;
                        objResults["X-PrefLabel"] = sLabel;
                        return sUri;
                    }
                }
                catch
                {
                }
            }
            return "";
        }

        /// <summary>
        /// GETs a URL (an authority's .marcxml.xml) and returns its body as code page 1252 text,
        /// one char per byte, or "" on any failure.
        /// </summary>
        public string ReadUri(string sUri)
        {
            try
            {
                HttpWebRequest objRequest = NewRequest(sUri);
                using (HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(objResponse.GetResponseStream(), Encoding.GetEncoding(1252)))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            catch
            {
                return "";
            }
        }

        private HttpWebRequest NewRequest(string sUrl)
        {
            HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(sUrl);
            objRequest.Timeout = Timeout;
            objRequest.UserAgent = "MARC record editor " + MARCEDIT_VERSION;
            return objRequest;
        }

        private HttpWebResponse GetResponse(HttpWebRequest objRequest)
        {
            try
            {
                return (HttpWebResponse)objRequest.GetResponse();
            }
            catch (WebException ex)
            {
                HttpWebResponse objResponse = ex.Response as HttpWebResponse;
                if (objResponse != null && (int)objResponse.StatusCode >= 300 && (int)objResponse.StatusCode < 400)
                {
                    return objResponse;
                }
                if (objResponse != null)
                {
                    objResponse.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// The collection base URIs for a service, from the profile (id.loc.gov ones for LC and
        /// DEFAULT, FAST ones for FAST), or the public services when the profile has none.
        /// sIndex, when given, keeps only the collection of that label; sVocab, when given, puts
        /// the LC collection of that label first.
        /// </summary>
        private List<string> Collections(LinkResolverService objService, string sIndex, string sVocab)
        {
            List<string> objLC = new List<string>();
            List<string> objFast = new List<string>();
            string sProfile = ProfilePath();
            try
            {
                if (File.Exists(sProfile))
                {
                    XmlDocument objDoc = new XmlDocument();
                    objDoc.Load(sProfile);
                    foreach (XmlNode n in objDoc.SelectNodes("//collection"))
                    {
                        string sLabel = Text(n, "label").ToLower();
                        string sName = Text(n, "name").ToLower();
                        string sUri = Text(n, "uri");
                        if (sUri.Length == 0)
                        {
                            continue;
                        }
                        if (!string.IsNullOrEmpty(sIndex) && sLabel != sIndex.ToLower())
                        {
                            continue;
                        }
                        if (sLabel.IndexOf("fast") > -1 || sName.IndexOf("fast") > -1)
                        {
                            objFast.Add(sUri);
                        }
                        else if (sUri.IndexOf("/authorities/") > -1 || sLabel.StartsWith("lc") || sLabel == "naf" || sName.IndexOf("lc ") > -1 || sName.StartsWith("lc"))
                        {
                            objLC.Insert(!string.IsNullOrEmpty(sVocab) && sLabel == sVocab.ToLower() ? 0 : objLC.Count, sUri);
                        }
                    }
                }
            }
            catch
            {
            }
            if (!string.IsNullOrEmpty(sIndex))
            {
                // Limited to one collection: no other is asked.
                return objService == LinkResolverService.FAST ? objFast : objLC;
            }
            if (objService == LinkResolverService.FAST)
            {
                if (objFast.Count == 0)
                {
                    objFast.Add(DEFAULT_FAST);
                }
                return objFast;
            }
            if (objLC.Count == 0)
            {
                objLC.Add(DEFAULT_NAMES);
                objLC.Add(DEFAULT_SUBJECTS);
            }
            return objLC;
        }

        /// <summary>
        /// Looks a name up in VIAF (the profile's collection labelled or named VIAF, else the public
        /// service): GET {uri}AutoSuggest?query={name}, and the first cluster whose heading it is
        /// and, when sIndex (a VIAF source code, e.g. "LC") is given, that holds a record of that
        /// source. Returns the cluster URI {uri}{viafid}, or "" when none.
        /// </summary>
        public string ResolveVIAF(string sTerm, string sIndex)
        {
            if (string.IsNullOrEmpty(sTerm) || sTerm.Trim().Length == 0)
            {
                return "";
            }
            string sBase = DEFAULT_VIAF;
            string sProfile = ProfilePath();
            try
            {
                XmlDocument objDoc = new XmlDocument();
                objDoc.Load(sProfile);
                foreach (XmlNode n in objDoc.SelectNodes("//collection"))
                {
                    if ((Text(n, "label") + " " + Text(n, "name")).ToLower().IndexOf("viaf") > -1 && Text(n, "uri").Length > 0)
                    {
                        sBase = Text(n, "uri");
                        break;
                    }
                }
            }
            catch
            {
            }
            if (!sBase.EndsWith("/"))
            {
                sBase += "/";
            }
            string sJson = "";
            try
            {
                HttpWebRequest objRequest = NewRequest(sBase + "AutoSuggest?query=" + Uri.EscapeDataString(sTerm.Trim()));
                using (HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(objResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        sJson = sr.ReadToEnd();
                    }
                }
            }
            catch
            {
                return "";
            }
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(sJson, "\\{[^{}]*\\}"))
            {
                if (!string.IsNullOrEmpty(sIndex) && m.Value.ToLower().IndexOf("\"" + sIndex.ToLower() + "\":") == -1)
                {
                    continue;
                }
                System.Text.RegularExpressions.Match id = System.Text.RegularExpressions.Regex.Match(m.Value, "\"viafid\"\\s*:\\s*\"([^\"]+)\"");
                if (id.Success)
                {
                    return sBase + id.Groups[1].Value;
                }
            }
            return "";
        }

        private string Text(XmlNode n, string sName)
        {
            XmlNode c = n.SelectSingleNode(sName);
            return c == null ? "" : c.InnerText.Trim();
        }
    }
}

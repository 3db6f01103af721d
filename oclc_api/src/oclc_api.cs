/*
 * Clients for four WorldCat web services, all sending through Http.Send. oclc_api_metadata builds
 * a URL from WorldCat_Service_URI and escaped query pairs, rebases and signs it in Call, and
 * leaves LastResponseCode, LastError and Debug_Info describing that last call. oclc_api_search
 * builds a CQL query for an SRU address read from settings. oclc_api_classify reads a class number
 * and FAST ids from Classify XML, taking one extra step from a multiple-works answer to its first
 * work, and oclc_api_fast fetches a heading record; both rebase their address first.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace oclc_api
{
    /// <summary>
    /// WorldCat Metadata API: records (bib/data), holdings (ih/data) and holding codes
    /// (bib/holdinglibraries), each request signed with the key and secret (WSKey HMAC).
    /// </summary>
    public class oclc_api_metadata
    {
        /// <summary>
        /// Every string property starts as "" so that signing and string building never meet null;
        /// the service address defaults to the bib/data path of the public host.
        /// </summary>
        public oclc_api_metadata()
        {
            WorldCat_Service_URI = Settings.METADATA_HOST + "/bib/data";
            PrincipleID = "";
            PrincipleIDNS = "";
            Wskey = "";
            Secret_Key = "";
            LastError = "";
            LastResponseCode = "";
            Debug_Info = "";
        }

        public oclc_api_metadata(string sWskey, string sSecret, string sPrincipleID, string sPrincipleIDNS) : this()
        {
            Wskey = sWskey;
            Secret_Key = sSecret;
            PrincipleID = sPrincipleID;
            PrincipleIDNS = sPrincipleIDNS;
        }

        public string WorldCat_Service_URI { get; set; }
        public string PrincipleID { get; set; }
        public string PrincipleIDNS { get; set; }
        public string Wskey { get; set; }
        public string Secret_Key { get; set; }
        public string LastError { get; set; }
        public string LastResponseCode { get; set; }
        public string Debug_Info { get; set; }

        /// <summary>
        /// The Authorization header of the WSKey HMAC scheme: the signature is the Base64
        /// HMAC-SHA256, keyed by the secret, of key, timestamp, nonce, body hash (empty), method,
        /// "www.oclc.org", "443", "/wskey" and the sorted query parameters, one a line.
        /// </summary>
        private string Sign(string sMethod, string sUrl)
        {
            // Seconds since the Unix epoch, taken from UTC; a 16-hex-digit nonce cut from a new
            // GUID makes each header different.
            string sTimestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            string sNonce = Guid.NewGuid().ToString("N").Substring(0, 16);
            StringBuilder sb = new StringBuilder();
            // The empty line stands for the body hash; the host, port and path lines are fixed
            // text and do not come from sUrl.
            sb.Append(Wskey + "\n" + sTimestamp + "\n" + sNonce + "\n\n" + sMethod + "\nwww.oclc.org\n443\n/wskey\n");
            List<string> objParams = new List<string>();
            // Only the query of sUrl enters the signature, in its escaped form; for
            // ?inst=5&classificationScheme=X the ordinal sort gives classificationScheme=X then
            // inst=5.
            int iQuery = sUrl.IndexOf('?');
            if (iQuery > -1)
            {
                foreach (string sPair in sUrl.Substring(iQuery + 1).Split('&'))
                {
                    if (sPair.Length > 0)
                    {
                        objParams.Add(sPair);
                    }
                }
            }
            objParams.Sort(string.CompareOrdinal);
            foreach (string sPair in objParams)
            {
                sb.Append(sPair + "\n");
            }
            string sSignature;
            // A null secret is used as an empty key rather than throwing.
            using (HMACSHA256 objHmac = new HMACSHA256(Encoding.UTF8.GetBytes(Secret_Key ?? "")))
            {
                sSignature = Convert.ToBase64String(objHmac.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString())));
            }
            return "http://www.worldcat.org/wskey/v2/hmac/v1 clientId=\"" + Wskey + "\", timestamp=\"" + sTimestamp +
                   "\", nonce=\"" + sNonce + "\", signature=\"" + sSignature + "\", principalID=\"" + PrincipleID +
                   "\", principalIDNS=\"" + PrincipleIDNS + "\"";
        }

        private string Query(params string[] objPairs)
        {
            StringBuilder sb = new StringBuilder();
            // Pairs are read two at a time; a trailing name without a value is ignored and a pair
            // with a null or empty value is left out, so Query("a", "", "b", "x y") gives
            // ?b=x%20y.
            for (int i = 0; i + 1 < objPairs.Length; i += 2)
            {
                if (string.IsNullOrEmpty(objPairs[i + 1]))
                {
                    continue;
                }
                sb.Append(sb.Length == 0 ? "?" : "&");
                sb.Append(objPairs[i] + "=" + Uri.EscapeDataString(objPairs[i + 1]));
            }
            return sb.ToString();
        }

        private HttpResult Call(string sMethod, string sUrl, string sAccept)
        {
            // The URL is rebased before signing, so the signature covers the query that is
            // actually sent.
            sUrl = Settings.Rebase(sUrl, "metadata_host", Settings.METADATA_HOST);
            string sAuthorization = Sign(sMethod, sUrl);
            HttpResult objResult = Http.Send(sMethod, sUrl, sAuthorization, sAccept, null, null, null);
            LastResponseCode = objResult.Status.ToString() + " " + objResult.Body;
            // LastError is "" for any 2xx status; otherwise it holds the exception message and
            // body, which may both be empty.
            LastError = objResult.Status >= 200 && objResult.Status < 300 ? "" : (objResult.Error + " " + objResult.Body).Trim();
            Debug_Info = sMethod + " " + sUrl + "\nAuthorization: " + sAuthorization + "\nStatus: " + objResult.Status.ToString() +
                         "\n" + objResult.Error + "\n" + objResult.Body;
            return objResult;
        }

        private string ServiceUri()
        {
            // A null address becomes "" and trailing slashes are removed so the "/" added before a
            // number is not doubled.
            return (WorldCat_Service_URI ?? "").TrimEnd('/');
        }

        /// <summary>
        /// GETs one record (an Atom entry holding its MARCXML). On failure the response is the
        /// service's error, as an HTML page, so that callers can tell it from a record.
        /// </summary>
        public bool WorldCatGetRecord(string sSchema, string sInstitution, string sHoldingCode, string sOCLCNumber, out string sResponse)
        {
            // The OCLC number is trimmed and escaped as one path segment; optional arguments with
            // empty values are left out by Query.
            string sUrl = ServiceUri() + "/" + Uri.EscapeDataString((sOCLCNumber ?? "").Trim()) +
                          Query("classificationScheme", sSchema, "holdingLibraryCode", sHoldingCode, "inst", sInstitution);
            HttpResult objResult = Call("GET", sUrl, "application/atom+xml");
            if (objResult.Status >= 200 && objResult.Status < 300)
            {
                sResponse = objResult.Body;
                return true;
            }
            // A body containing <html in any case is passed through; otherwise status and error
            // text are wrapped, so status 404 with message M and body B gives
            // <html><body><h1>404</h1><p>M B</p></body></html>, and a failure with no response
            // shows 0.
            sResponse = objResult.Body.ToLower().IndexOf("<html") > -1 ? objResult.Body :
                "<html><body><h1>" + objResult.Status.ToString() + "</h1><p>" + (objResult.Error + " " + objResult.Body).Trim() + "</p></body></html>";
            return false;
        }

        /// <summary>Sets the institution's holding on a record (POST ih/data).</summary>
        public bool WorldCatAddHolding(string sSchema, string sInstitution, string sOCLCNumber)
        {
            // The holding is addressed by query arguments on WorldCat_Service_URI as set at call
            // time; only the 2xx test is returned, and details stay in LastError.
            string sUrl = ServiceUri() + Query("classificationScheme", sSchema, "oclcNumber", (sOCLCNumber ?? "").Trim(), "inst", sInstitution);
            HttpResult objResult = Call("POST", sUrl, "application/atom+xml");
            return objResult.Status >= 200 && objResult.Status < 300;
        }

        /// <summary>Unsets the institution's holding on a record (DELETE ih/data).</summary>
        public bool WorldCatDeleteHolding(string sSchema, string sInstitution, string sOCLCNumber)
        {
            // The delete differs from the add only in its method and the added cascade=1 argument.
            string sUrl = ServiceUri() + Query("classificationScheme", sSchema, "oclcNumber", (sOCLCNumber ?? "").Trim(), "cascade", "1", "inst", sInstitution);
            HttpResult objResult = Call("DELETE", sUrl, "application/atom+xml");
            return objResult.Status >= 200 && objResult.Status < 300;
        }

        /// <summary>
        /// The holding library codes of an institution (bib/holdinglibraries), or null when the
        /// request fails (LastError tells why).
        /// </summary>
        public string[] WorldCatRetrieveHoldingCodes(string sInstitution)
        {
            string sUrl = ServiceUri() + Query("inst", sInstitution);
            // JSON and XML are both accepted, and the pattern below reads either form.
            HttpResult objResult = Call("GET", sUrl, "application/json, application/xml");
            if (objResult.Status < 200 || objResult.Status >= 300)
            {
                // The status is reported when the error text is empty, so LastError is never empty
                // on a null return.
                if (LastError.Length == 0)
                {
                    LastError = "HTTP " + objResult.Status.ToString();
                }
                return null;
            }
            List<string> objCodes = new List<string>();
            // Group 1 takes a JSON string value of holdingLibraryCode and group 2 the text of a
            // holdingLibraryCode element with any prefix; codes keep first-seen order with empty
            // ones and duplicates dropped, and no matches give an empty array, not null.
            foreach (Match m in Regex.Matches(objResult.Body, "\"holdingLibraryCode\"\\s*:\\s*\"([^\"]*)\"|<(?:\\w+:)?holdingLibraryCode>([^<]*)<"))
            {
                string sCode = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
                if (sCode.Length > 0 && !objCodes.Contains(sCode))
                {
                    objCodes.Add(sCode);
                }
            }
            return objCodes.ToArray();
        }
    }

    /// <summary>WorldCat Search API: an SRU searchRetrieve with the key.</summary>
    public class oclc_api_search
    {
        public enum Query_Type
        {
            keyword,
            title,
            author,
            subject,
            isbn,
            issn,
            oclc
        }

        private string sKey;

        public oclc_api_search(string sWskey)
        {
            sKey = sWskey;
        }

        /// <summary>The SRU response text for the query, or the error text.</summary>
        public string SearchWorldCat(string sQuery, Query_Type qType)
        {
            // keyword, and any value outside the enum, map to the keyword index.
            string sIndex;
            switch (qType)
            {
                case Query_Type.title: sIndex = "srw.ti"; break;
                case Query_Type.author: sIndex = "srw.au"; break;
                case Query_Type.subject: sIndex = "srw.su"; break;
                case Query_Type.isbn: sIndex = "srw.bn"; break;
                case Query_Type.issn: sIndex = "srw.in"; break;
                case Query_Type.oclc: sIndex = "srw.no"; break;
                default: sIndex = "srw.kw"; break;
            }
            // sQuery must not be null; its double quotes are removed so it stays one quoted CQL
            // term, e.g. a title search for war "and" peace becomes srw.ti all "war and peace".
            string sCql = sIndex + " all \"" + sQuery.Replace("\"", "") + "\"";
            // The address is read from settings on each call; the key travels as a query argument
            // rather than a signed header, and records are asked for as MARCXML.
            string sUrl = Settings.Get("search_url", Settings.SEARCH_URL) + "?query=" + Uri.EscapeDataString(sCql) +
                          "&wskey=" + Uri.EscapeDataString(sKey ?? "") + "&recordSchema=" + Uri.EscapeDataString("info:srw/schema/1/marcxml");
            HttpResult objResult = Http.Send("GET", sUrl, null, "application/xml", null, null, null);
            // Any body is returned, error status or not; only an empty body gives the exception
            // message, which is "" after a successful empty answer.
            if (objResult.Body.Length > 0)
            {
                return objResult.Body;
            }
            return objResult.Error;
        }
    }

    /// <summary>
    /// Classify: the most popular LC or Dewey class number of a work, with its FAST headings.
    /// </summary>
    public class oclc_api_classify
    {
        public enum Class_Type
        {
            LC = 0,
            Dewey = 1
        }

        /// <summary>
        /// Used for every request; null leaves the request's default proxy in place.
        /// </summary>
        public IWebProxy SetProxy { get; set; }
        public string LastError { get; set; }

        public oclc_api_classify()
        {
            LastError = "";
        }

        /// <summary>
        /// GETs the Classify address and returns the class number ("" when the work is not
        /// found). A multiple-works answer is followed to its first work. sFast gets the FAST ids.
        /// </summary>
        public string DoSearch(string sUrl, Class_Type cType, bool bSummary, ref string[] sFast)
        {
            // Cleared so it describes only this search; it stays "" when a lookup simply finds
            // nothing.
            LastError = "";
            sUrl = Settings.Rebase(sUrl, "classify_host", Settings.CLASSIFY_HOST);
            // At most two requests: the second happens only after a code 4 answer, and a second
            // code 4 ends the loop with "".
            for (int iTry = 0; iTry < 2; iTry++)
            {
                HttpResult objResult = Http.Send("GET", sUrl, null, "application/xml", null, null, SetProxy);
                // Only status 200 counts; any other, even another 2xx, returns "" with the error
                // text.
                if (objResult.Status != 200)
                {
                    LastError = (objResult.Error + " " + objResult.Body).Trim();
                    return "";
                }
                XmlDocument objDoc = new XmlDocument();
                try
                {
                    objDoc.LoadXml(objResult.Body);
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                    return "";
                }
                XmlNode objCode = objDoc.SelectSingleNode("//*[local-name()='response']/@code");
                string sCode = objCode == null ? "" : objCode.Value;
                // sFast is assigned only on codes 0 and 2, so on every other path the caller's
                // array is left as it was.
                if (sCode == "0" || sCode == "2")
                {
                    List<string> objFast = new List<string>();
                    foreach (XmlNode n in objDoc.SelectNodes("//*[local-name()='fast']//*[local-name()='heading']"))
                    {
                        XmlAttribute a = n.Attributes["ident"];
                        if (a != null && a.Value.Length > 0)
                        {
                            objFast.Add(a.Value);
                        }
                    }
                    sFast = objFast.ToArray();
                    string sScheme = cType == Class_Type.Dewey ? "ddc" : "lcc";
                    // The scheme element follows cType, with LC used for any value other than
                    // Dewey.
                    XmlNode objPopular = objDoc.SelectSingleNode("//*[local-name()='recommendations']/*[local-name()='" + sScheme + "']/*[local-name()='mostPopular']");
                    if (objPopular == null)
                    {
                        return "";
                    }
                    // The sfa attribute is preferred and nsfa is the fallback; with neither the
                    // result is "".
                    XmlAttribute objValue = objPopular.Attributes["sfa"] ?? objPopular.Attributes["nsfa"];
                    return objValue == null ? "" : objValue.Value;
                }
                if (sCode == "4")
                {
                    XmlNode objWork = objDoc.SelectSingleNode("//*[local-name()='works']/*[local-name()='work']");
                    if (objWork == null || objWork.Attributes["wi"] == null)
                    {
                        return "";
                    }
                    // The address is kept through its '?', so the follow-up drops the original
                    // arguments and asks by wi and summary only; bSummary matters only for this
                    // follow-up.
                    string sBase = sUrl.Substring(0, sUrl.IndexOf('?') + 1);
                    sUrl = sBase + "wi=" + Uri.EscapeDataString(objWork.Attributes["wi"].Value) + "&summary=" + (bSummary ? "true" : "false");
                    continue;
                }
                // Codes 100, 101 and 102 give "" without error text, unlike any other code, which
                // fills LastError below.
                if (sCode == "100" || sCode == "101" || sCode == "102")
                {
                    return "";
                }
                LastError = "Classify response code " + sCode;
                return "";
            }
            return "";
        }
    }

    /// <summary>FAST: a heading's authority record.</summary>
    public class oclc_api_fast
    {
        public IWebProxy SetProxy { get; set; }

        /// <summary>GETs the FAST record (MARCXML) at the address, "" on failure.</summary>
        public string GetFastRecord(string sUrl)
        {
            // Only status 200 gives a body; any failure returns "" and keeps no error text.
            sUrl = Settings.Rebase(sUrl, "fast_host", Settings.FAST_HOST);
            HttpResult objResult = Http.Send("GET", sUrl, null, "application/xml", null, null, SetProxy);
            return objResult.Status == 200 ? objResult.Body : "";
        }
    }
}

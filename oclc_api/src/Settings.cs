/*
 * Supplies service addresses and a small HTTP sender for the WorldCat clients. Settings.Get reads
 * one value from the user's config.xml on each call, and Rebase uses it to swap a public host at
 * the start of a URL for a configured one. Http.Send makes a single request and returns its
 * status, body and any caught exception message together in an HttpResult instead of throwing for
 * HTTP errors.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace oclc_api
{
    /// <summary>
    /// The service addresses: the public OCLC hosts, unless config.xml of the settings folder
    /// names others under /appsettings/oclcapi: metadata_host (for https://worldcat.org),
    /// classify_host (for http://classify.oclc.org), fast_host (for http://id.worldcat.org) and
    /// search_url (the WorldCat Search SRU address).
    /// </summary>
    internal static class Settings
    {
        public const string METADATA_HOST = "https://worldcat.org";
        public const string CLASSIFY_HOST = "http://classify.oclc.org";
        public const string FAST_HOST = "http://id.worldcat.org";
        public const string SEARCH_URL = "http://www.worldcat.org/webservices/catalog/search/worldcat/sru";

        public static string Get(string sKey, string sDefault)
        {
            try
            {
                // The file is found and read anew on every call, so edits apply to the next
                // request; a missing file, unreadable XML, or an absent or blank element all give
                // sDefault.
                string sPath = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "marcedit"), "configs"), "config.xml");
                if (File.Exists(sPath))
                {
                    XmlDocument objDoc = new XmlDocument();
                    objDoc.Load(sPath);
                    // sKey goes straight into the path, so it must be a plain element name such as
                    // metadata_host.
                    XmlNode n = objDoc.SelectSingleNode("/appsettings/oclcapi/" + sKey);
                    if (n != null && n.InnerText.Trim().Length > 0)
                    {
                        return n.InnerText.Trim();
                    }
                }
            }
            catch
            {
            }
            return sDefault;
        }

        /// <summary>A URL on a public host moved to the configured host, if one is set.</summary>
        public static string Rebase(string sUrl, string sKey, string sPublicHost)
        {
            if (sUrl == null)
            {
                return "";
            }
            // With nothing configured, Get returns sPublicHost itself, so a matching URL is
            // rebuilt on that same host.
            string sHost = Get(sKey, sPublicHost).TrimEnd('/');
            // The prefix test ignores case; for the metadata host the first 20 characters are
            // replaced and the path and query after them are kept.
            if (sUrl.StartsWith(sPublicHost, StringComparison.OrdinalIgnoreCase))
            {
                return sHost + sUrl.Substring(sPublicHost.Length);
            }
            string sWww = sPublicHost.Replace("://", "://www.");
            if (sUrl.StartsWith(sWww, StringComparison.OrdinalIgnoreCase))
            {
                return sHost + sUrl.Substring(sWww.Length);
            }
            // A URL on any other host passes through untouched.
            return sUrl;
        }
    }

    internal class HttpResult
    {
        /// <summary>
        /// Stays 0 when no HTTP response was received, such as on a connection failure or a
        /// malformed address.
        /// </summary>
        public int Status;
        public string Body = "";
        /// <summary>
        /// Set on every caught exception, HTTP error statuses included, so Status rather than Error
        /// tells success.
        /// </summary>
        public string Error = "";
    }

    internal static class Http
    {
        /// <summary>Sends one request; an HTTP error status still returns its body.</summary>
        public static HttpResult Send(string sMethod, string sUrl, string sAuthorization, string sAccept, string sBody, string sContentType, IWebProxy objProxy)
        {
            HttpResult objResult = new HttpResult();
            try
            {
                HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(sUrl);
                objRequest.Method = sMethod;
                // 60 seconds, fixed for every caller.
                objRequest.Timeout = 60000;
                objRequest.UserAgent = "MARC record editor OCLC client";
                if (objProxy != null)
                {
                    objRequest.Proxy = objProxy;
                }
                if (!string.IsNullOrEmpty(sAuthorization))
                {
                    objRequest.Headers["Authorization"] = sAuthorization;
                }
                if (!string.IsNullOrEmpty(sAccept))
                {
                    objRequest.Accept = sAccept;
                }
                // ContentType and ContentLength are set before GetRequestStream, because
                // HttpWebRequest does not allow changing them once the stream is open.
                if (sBody != null)
                {
                    byte[] bData = Encoding.UTF8.GetBytes(sBody);
                    objRequest.ContentType = sContentType;
                    objRequest.ContentLength = bData.Length;
                    using (Stream s = objRequest.GetRequestStream())
                    {
                        s.Write(bData, 0, bData.Length);
                    }
                }
                else if (sMethod == "POST" || sMethod == "PUT")
                {
                    // A POST or PUT with no body is sent with an explicit zero length.
                    objRequest.ContentLength = 0;
                }
                using (HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse())
                {
                    objResult.Status = (int)objResponse.StatusCode;
                    objResult.Body = Read(objResponse);
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse objResponse = ex.Response as HttpWebResponse;
                objResult.Error = ex.Message;
                // An error status still carries a response; its status and body are copied so
                // callers can read the service's message, and the response is closed here.
                if (objResponse != null)
                {
                    objResult.Status = (int)objResponse.StatusCode;
                    objResult.Body = Read(objResponse);
                    objResponse.Close();
                }
            }
            catch (Exception ex)
            {
                objResult.Error = ex.Message;
            }
            return objResult;
        }

        private static string Read(HttpWebResponse objResponse)
        {
            using (StreamReader sr = new StreamReader(objResponse.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}

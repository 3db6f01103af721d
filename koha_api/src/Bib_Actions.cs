/*
 * Sends MARCXML records to a library system's cataloguing service scripts over HTTP, and every
 * request is a POST. Authorize logs in with a user name and password. The session cookie that
 * comes back is kept in objCookies, which every later Send reuses, so Authorize has to succeed on
 * the same instance before CreateRecord or UpdateRecord. Both write calls send the record text
 * unchanged. Saved then decides success, and it requires status 200 and a status element reading
 * "ok".
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace koha_api
{
    /// <summary>
    /// Koha's HTTP API for cataloguing (the intranet svc scripts): log in at
    /// {Host}/cgi-bin/koha/svc/authentication (session cookie), new records POSTed to
    /// svc/new_bib, existing ones to svc/bib/{biblionumber} (?items=1 to update items too).
    /// </summary>
    public class Bib_Actions
    {
        /// <summary>
        /// The cookie container lasts as long as this object; a new Bib_Actions instance starts
        /// without a session.
        /// </summary>
        private CookieContainer objCookies = new CookieContainer();

        public string Host { get; set; }
        public bool Ignore_SSL_Errors { get; set; }
        public string Error_Message { get; set; }

        public Bib_Actions()
        {
            Host = "";
            Error_Message = "";
        }

        private string Base()
        {
            string sHost = (Host ?? "").Trim().TrimEnd('/');
            if (sHost.IndexOf("://") == -1)
            {
                sHost = "http://" + sHost;
            }
            return sHost + "/cgi-bin/koha/svc/";
        }

        /// <summary>
        /// Returns the HTTP status, or 0 when no HTTP answer arrived, in which case Error_Message
        /// holds the exception text.
        /// </summary>
        private int Send(string sPath, string sBody, string sContentType, out string sResponse)
        {
            sResponse = "";
            try
            {
                HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(Base() + sPath);
                objRequest.Method = "POST";
                objRequest.Timeout = 60000;
                objRequest.UserAgent = "MARC record editor Koha client";
                objRequest.CookieContainer = objCookies;
                if (Ignore_SSL_Errors)
                {
                    objRequest.ServerCertificateValidationCallback = delegate { return true; };
                }
                byte[] bData = Encoding.UTF8.GetBytes(sBody);
                objRequest.ContentType = sContentType;
                objRequest.ContentLength = bData.Length;
                using (Stream s = objRequest.GetRequestStream())
                {
                    s.Write(bData, 0, bData.Length);
                }
                using (HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse())
                {
                    sResponse = Read(objResponse);
                    return (int)objResponse.StatusCode;
                }
            }
            catch (WebException ex)
            {
                Error_Message = ex.Message;
                HttpWebResponse objResponse = ex.Response as HttpWebResponse;
                if (objResponse != null)
                {
                    sResponse = Read(objResponse);
                    int iStatus = (int)objResponse.StatusCode;
                    // The error body is appended as it came back, without being parsed.
                    Error_Message = iStatus.ToString() + " " + sResponse;
                    objResponse.Close();
                    return iStatus;
                }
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

        /// <summary>The text of the answer's status element ("ok" on success).</summary>
        private string Status(string sResponse)
        {
            try
            {
                XmlDocument objDoc = new XmlDocument();
                objDoc.LoadXml(sResponse);
                // "//status" matches only status elements without a namespace. An answer that is
                // not XML gives "", which never equals "ok".
                XmlNode n = objDoc.SelectSingleNode("//status");
                return n == null ? "" : n.InnerText.Trim();
            }
            catch
            {
                return "";
            }
        }

        public bool Authorize(string sUser, string sPassword)
        {
            Error_Message = "";
            string sResponse;
            // Both fields are URL-escaped so that an "&" or "=" inside a password cannot split the
            // form data.
            int iStatus = Send("authentication", "userid=" + Uri.EscapeDataString(sUser ?? "") + "&password=" + Uri.EscapeDataString(sPassword ?? ""),
                               "application/x-www-form-urlencoded", out sResponse);
            if (iStatus == 200 && Status(sResponse) == "ok")
            {
                return true;
            }
            // A non-200 status keeps Send's message. A 200 answer whose status is not "ok" reports
            // that text, which may be empty.
            if (iStatus == 200)
            {
                Error_Message = "Login refused: " + Status(sResponse);
            }
            return false;
        }

        /// <summary>
        /// The biblionumber in the record's control field/subfield (999 $c when none is named),
        /// "" when the record has none.
        /// </summary>
        public string GetRecordId(string sMARCXML, string sField, string sSubfield)
        {
            // When no field is named, the subfield is forced to "c" even if one was passed, so a
            // call with field "" and subfield "a" still reads 999 $c.
            if (string.IsNullOrEmpty(sField))
            {
                sField = "999";
                sSubfield = "c";
            }
            try
            {
                XmlDocument objDoc = new XmlDocument();
                objDoc.LoadXml(sMARCXML);
                // Matches any element with that tag anywhere in the document, across every record
                // of a collection, and the first hit in document order wins.
                foreach (XmlNode n in objDoc.SelectNodes("//*[@tag='" + sField + "']"))
                {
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
            }
            catch (Exception ex)
            {
                Error_Message = ex.Message;
            }
            return "";
        }

        public bool CreateRecord(string sMARCXML)
        {
            string sResponse;
            int iStatus = Send("new_bib", sMARCXML, "text/xml", out sResponse);
            return Saved(iStatus, sResponse);
        }

        public bool UpdateRecord(string sMARCXML, string sId, bool bUpdateItems)
        {
            string sResponse;
            // The id is trimmed and URL-escaped before it goes into the path.
            int iStatus = Send("bib/" + Uri.EscapeDataString(sId.Trim()) + (bUpdateItems ? "?items=1" : ""), sMARCXML, "text/xml", out sResponse);
            return Saved(iStatus, sResponse);
        }

        /// <summary>
        /// Whether Koha stored the record; an answer other than "ok" is kept in Error_Message.
        /// </summary>
        private bool Saved(int iStatus, string sResponse)
        {
            if (iStatus == 200 && Status(sResponse) == "ok")
            {
                return true;
            }
            if (iStatus == 200)
            {
                // On a 200 without "ok" the whole answer is kept. For any other status, Send has
                // already filled Error_Message.
                Error_Message = sResponse;
            }
            return false;
        }
    }
}

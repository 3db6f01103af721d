using System;

namespace koha_api
{
    public class Bib_Actions
    {
        public string Host { get; set; }
        public bool Ignore_SSL_Errors { get; set; }
        public string Error_Message { get; set; }

        public bool Authorize(string sUser, string sPassword)
        {
            throw new NotImplementedException();
        }

        public string GetRecordId(string sMARCXML, string sField, string sSubfield)
        {
            throw new NotImplementedException();
        }

        public bool CreateRecord(string sMARCXML)
        {
            throw new NotImplementedException();
        }

        public bool UpdateRecord(string sMARCXML, string sId, bool bUpdateItems)
        {
            throw new NotImplementedException();
        }
    }
}

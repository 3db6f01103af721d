using System;

namespace alma_api
{
    public class Bib_Actions
    {
        public string Host { get; set; }
        public bool Ignore_SSL_Errors { get; set; }
        public string Error_Message { get; set; }
        public string Alma_Response { get; set; }

        public bool Authorize(string sHost, string sApiKey)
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

        public bool UpdateRecord(string sMARCXML, string sId, bool bIgnoreErrors)
        {
            throw new NotImplementedException();
        }

        public bool UpdateHoldingsRecord(string sMARCXML)
        {
            throw new NotImplementedException();
        }

        public string Extract001Mnemonic(string sRecord)
        {
            throw new NotImplementedException();
        }

        public string GetHoldingsListFromBib(string sMMSId)
        {
            throw new NotImplementedException();
        }

        public string GetHoldingsRecords(string sIdList, string sMMSId)
        {
            throw new NotImplementedException();
        }

        public string CreateNewHoldingsRecordTemplate(string sMMSId)
        {
            throw new NotImplementedException();
        }
    }
}

// Stand-in for Zoom.Net's YazSharp classes: connection, prefix query, result set and record over libyaz's ZOOM C API.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Zoom.Net.YazSharp
{
    /// <summary>
    /// Carries a prefix query through libyaz. Connection sets every gathered option on its native
    /// handle before each search, and an unset or empty value goes as a null pointer. Search wraps
    /// the result handle in a ResultSet, or destroys that handle if the connection reports an
    /// error. ResultSet keeps the connection's handle for its error checks and also sets each
    /// option assigned through its indexer on the native result set. It copies a record's raw bytes
    /// out, giving an empty array when there is no record or no data.
    /// </summary>
    public class PrefixQuery : IPrefixQuery
    {
        private string sQuery;

        public PrefixQuery(string query)
        {
            sQuery = query;
        }

        public string Query
        {
            get { return sQuery; }
        }
    }

    /// <summary>
    /// A Z39.50 connection. Options are gathered first and the native connection is made on the
    /// first Search, as ZOOM applies user, password and database at connect time.
    /// </summary>
    public class Connection : IDisposable
    {
        private string sHost;
        private int iPort;
        private IntPtr pConnection = IntPtr.Zero;
        private Dictionary<string, string> objOptions = new Dictionary<string, string>();
        private RecordSyntax objSyntax = RecordSyntax.USMARC;

        public Connection(string host, int port)
        {
            sHost = host;
            iPort = port;
        }

        public string Username
        {
            get { return Get("user"); }
            set { objOptions["user"] = value; }
        }

        public string Password
        {
            get { return Get("password"); }
            set { objOptions["password"] = value; }
        }

        public string DatabaseName
        {
            get { return Get("databaseName"); }
            set { objOptions["databaseName"] = value; }
        }

        public RecordSyntax Syntax
        {
            get { return objSyntax; }
            set
            {
                objSyntax = value;
                objOptions["preferredRecordSyntax"] = value.ToString().ToLower();
            }
        }

        public IDictionary<string, string> Options
        {
            get { return objOptions; }
        }

        private string Get(string sKey)
        {
            string sValue;
            if (objOptions.TryGetValue(sKey, out sValue))
            {
                return sValue;
            }
            return null;
        }

        private void ApplyOptions()
        {
            foreach (KeyValuePair<string, string> kv in objOptions)
            {
                if (string.IsNullOrEmpty(kv.Value))
                {
                    Native.ZOOM_connection_option_set(pConnection, Native.CString(kv.Key), null);
                }
                else
                {
                    Native.ZOOM_connection_option_set(pConnection, Native.CString(kv.Key), Native.CString(kv.Value));
                }
            }
        }

        public IResultSet Search(IPrefixQuery query)
        {
            if (pConnection == IntPtr.Zero)
            {
                pConnection = Native.ZOOM_connection_create(IntPtr.Zero);
                ApplyOptions();
                Native.ZOOM_connection_connect(pConnection, Native.CString(sHost), iPort);
                try
                {
                    Native.CheckError(pConnection);
                }
                catch
                {
                    // A failed connection is dropped, so that the next Search connects afresh.
                    Dispose();
                    throw;
                }
            }
            else
            {
                ApplyOptions();
            }
            IntPtr pResults = Native.ZOOM_connection_search_pqf(pConnection, Native.CString(query.Query));
            try
            {
                Native.CheckError(pConnection);
            }
            catch
            {
                if (pResults != IntPtr.Zero)
                {
                    Native.ZOOM_resultset_destroy(pResults);
                }
                throw;
            }
            return new ResultSet(pResults, this.pConnection);
        }

        public void Dispose()
        {
            if (pConnection != IntPtr.Zero)
            {
                Native.ZOOM_connection_destroy(pConnection);
                pConnection = IntPtr.Zero;
            }
        }
    }

    internal class ResultOptions : Dictionary<string, string>, IDictionary<string, string>
    {
        private IntPtr pResults;

        public ResultOptions(IntPtr results)
        {
            pResults = results;
        }

        public new string this[string key]
        {
            get { return base[key]; }
            set
            {
                base[key] = value;
                Native.ZOOM_resultset_option_set(pResults, Native.CString(key), Native.CString(value));
            }
        }

        string IDictionary<string, string>.this[string key]
        {
            get { return this[key]; }
            set { this[key] = value; }
        }
    }

    public class ResultSet : IResultSet
    {
        private IntPtr pResults;
        private IntPtr pConnection;
        private ResultOptions objOptions;

        internal ResultSet(IntPtr results, IntPtr connection)
        {
            pResults = results;
            pConnection = connection;
            objOptions = new ResultOptions(results);
        }

        public IDictionary<string, string> Options
        {
            get { return objOptions; }
        }

        public uint Size
        {
            get { return (uint)Native.ZOOM_resultset_size(pResults).ToUInt64(); }
        }

        public IRecord this[uint index]
        {
            get
            {
                IntPtr pRecord = Native.ZOOM_resultset_record(pResults, new UIntPtr(index));
                Native.CheckError(pConnection);
                byte[] bData = new byte[0];
                if (pRecord != IntPtr.Zero)
                {
                    int iLen = 0;
                    IntPtr pData = Native.ZOOM_record_get(pRecord, Native.CString("raw"), out iLen);
                    if (pData != IntPtr.Zero && iLen > 0)
                    {
                        bData = new byte[iLen];
                        Marshal.Copy(pData, bData, 0, iLen);
                    }
                }
                return new Record(bData);
            }
        }

        public void Dispose()
        {
            if (pResults != IntPtr.Zero)
            {
                Native.ZOOM_resultset_destroy(pResults);
                pResults = IntPtr.Zero;
            }
        }
    }

    public class Record : IRecord
    {
        private byte[] bContent;

        internal Record(byte[] content)
        {
            bContent = content;
        }

        public byte[] Content
        {
            get { return bContent; }
        }
    }
}

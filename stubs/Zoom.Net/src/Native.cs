// Stand-in for Zoom.Net: the ZOOM C functions of Debian's libyaz (package libyaz5), called through P/Invoke.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Zoom.Net
{
    /// <summary>
    /// Binds the ZOOM calls of libyaz.so.5 through P/Invoke and converts strings both ways. CString
    /// gives a NUL-terminated byte array through code page 1252, with null treated as empty. FromC
    /// reads bytes up to the first zero as UTF-8, and a null pointer gives an empty string.
    /// CheckError reads the connection's last error and throws an exception chosen by diagnostic
    /// set and code.
    /// </summary>
    internal static class Native
    {
        private const string YAZ = "libyaz.so.5";

        [DllImport(YAZ)]
        public static extern IntPtr ZOOM_connection_create(IntPtr options);

        [DllImport(YAZ)]
        public static extern void ZOOM_connection_connect(IntPtr c, byte[] host, int portnum);

        [DllImport(YAZ)]
        public static extern void ZOOM_connection_destroy(IntPtr c);

        [DllImport(YAZ)]
        public static extern void ZOOM_connection_option_set(IntPtr c, byte[] key, byte[] val);

        [DllImport(YAZ)]
        public static extern int ZOOM_connection_error_x(IntPtr c, out IntPtr cp, out IntPtr addinfo, out IntPtr diagset);

        [DllImport(YAZ)]
        public static extern IntPtr ZOOM_connection_search_pqf(IntPtr c, byte[] q);

        [DllImport(YAZ)]
        public static extern void ZOOM_resultset_destroy(IntPtr r);

        [DllImport(YAZ)]
        public static extern void ZOOM_resultset_option_set(IntPtr r, byte[] key, byte[] val);

        [DllImport(YAZ)]
        public static extern UIntPtr ZOOM_resultset_size(IntPtr r);

        [DllImport(YAZ)]
        public static extern IntPtr ZOOM_resultset_record(IntPtr r, UIntPtr pos);

        [DllImport(YAZ)]
        public static extern IntPtr ZOOM_record_get(IntPtr rec, byte[] type, out int len);

        /// <summary>
        /// A C string from a .NET string. Each char below 256 becomes one byte, so a query that
        /// carries UTF-8 bytes as code page 1252 characters reaches the server as those bytes.
        /// </summary>
        public static byte[] CString(string s)
        {
            if (s == null)
            {
                s = "";
            }
            Encoding oEncoding = Encoding.GetEncoding(1252);
            byte[] bData = oEncoding.GetBytes(s);
            byte[] bOut = new byte[bData.Length + 1];
            Array.Copy(bData, bOut, bData.Length);
            return bOut;
        }

        public static string FromC(IntPtr p)
        {
            if (p == IntPtr.Zero)
            {
                return "";
            }
            int iLen = 0;
            while (Marshal.ReadByte(p, iLen) != 0)
            {
                iLen++;
            }
            byte[] bData = new byte[iLen];
            Marshal.Copy(p, bData, 0, iLen);
            return Encoding.UTF8.GetString(bData);
        }

        /// <summary>
        /// Throws the exception that matches the connection's last ZOOM error, if there is one.
        /// </summary>
        public static void CheckError(IntPtr c)
        {
            IntPtr cp, addinfo, diagset;
            int iCode = ZOOM_connection_error_x(c, out cp, out addinfo, out diagset);
            if (iCode == 0)
            {
                return;
            }
            string sMessage = FromC(cp);
            string sAdd = FromC(addinfo);
            string sSet = FromC(diagset);
            if (sAdd.Length > 0)
            {
                sMessage += " (" + sAdd + ")";
            }
            sMessage += " [" + sSet + " " + iCode.ToString() + "]";

            if (sSet != "ZOOM")
            {
                throw new Bib1Exception(sMessage);
            }
            switch (iCode)
            {
                case 10000:
                case 10004:
                    throw new ConnectionUnavailableException(sMessage);
                case 10007:
                    throw new ConnectionTimeoutException(sMessage);
                case 10005:
                    throw new InitRejectedException(sMessage);
                case 10009:
                case 10010:
                    throw new InvalidQueryException(sMessage);
                case 10011:
                case 10012:
                case 10013:
                case 10014:
                    throw new QueryException(sMessage);
                default:
                    throw new ZoomImplementationException(sMessage);
            }
        }
    }
}

using System;
using System.Collections;
using System.IO;
using System.Text;

namespace meedit60
{
    /// <summary>
    /// Raised by the long-running jobs of meedit60 (merge, log processing, RDA, links) as they go.
    /// </summary>
    public delegate void ProcessedRecord(object sender, EventArgs e);

    /// <summary>
    /// The record-editing engine. Every job works on a mnemonic (.mrk) file: one field a line
    /// ("=LDR  ", "=001  ", "=245  10$aTitle"), a blank line between records.
    /// </summary>
    public partial class meedit60
    {
        /// <summary>
        /// Compare modes. The int values are what stored task lines keep: the VB-style codes of
        /// the batch edit tools (0 match case, 1 ignore case, 2 regular expression) and the codes
        /// of Find/Replace (Exact, InsensitiveMatch, Regex, ExactMatch = whole-field match).
        /// Binary is the mode SetCase passes with its regular expressions ("Case Insensitive = 2"),
        /// so it shares the regular-expression code.
        /// </summary>
        public enum TextCompare
        {
            vbBinaryCompare = 0,
            vbTextCompare = 1,
            vbRegExCompare = 2,
            Exact = 0,
            InsensitiveMatch = 1,
            Regex = 2,
            ExactMatch = 3,
            Binary = 2
        }

        /// <summary>
        /// One hit of a search: the line shown in the jump list and the record it is in (1-based).
        /// </summary>
        public class Find_Enum
        {
            public string found_line = "";
            public int record_number = 0;
        }

        public event ProcessedRecord UpdateStatus;

        private Encoding pEncoding = new UTF8Encoding(false);
        private StreamWriter pLogFile = null;
        private string pVersion = "";

        public meedit60()
        {
        }

        /// <summary>
        /// Encoding of the mnemonic files read and written.
        /// </summary>
        public Encoding FileEncoding
        {
            get { return pEncoding; }
            set
            {
                if (value != null)
                {
                    pEncoding = value;
                }
            }
        }

        /// <summary>
        /// When set, one change-log line is written per change, in the editor's log format:
        /// record number, tab, message, tab, original, tab, change.
        /// </summary>
        public StreamWriter LogFileHandle
        {
            get { return pLogFile; }
            set { pLogFile = value; }
        }

        /// <summary>
        /// The program's version, used in the user agent of web requests.
        /// </summary>
        public string MARCEDIT_VERSION
        {
            get { return pVersion; }
            set { pVersion = value; }
        }

        protected void RaiseUpdateStatus()
        {
            ProcessedRecord handler = UpdateStatus;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}

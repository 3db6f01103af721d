using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace meedit60
{
    /// <summary>
    /// The editor's change logs (one line a change: record number, tab, message, tab, original,
    /// tab, change) read back against the record file they were made on.
    /// </summary>
    public partial class meedit60
    {
        /// <summary>
        /// Reads the log and the record file. With sChangedRecordsFile, writes there the records
        /// the log names. With sEnhanceFields (tags, "," or space between, "245$a" for one
        /// subfield), writes an enhanced log beside the log (name_enhanced.ext) whose every line
        /// ends with those fields of its record. UpdateStatus is raised after the files are read,
        /// after the log is processed and the records written, and after the enhancement.
        /// </summary>
        public void ProcessLog(ref string sLogFile, ref string sRecordFile, ref string sChangedRecordsFile, ref string sEnhanceFields)
        {
            List<string> logLines = ReadLines(sLogFile);
            List<List<string>> records = new List<List<string>>();
            if (!string.IsNullOrEmpty(sRecordFile) && File.Exists(sRecordFile))
            {
                records = ReadRecords(sRecordFile);
            }
            RaiseUpdateStatus();

            // The record numbers the log names, in the order first named.
            List<int> changed = new List<int>();
            foreach (string sLine in logLines)
            {
                int iRecord = LogRecordNumber(sLine);
                if (iRecord > 0 && !changed.Contains(iRecord))
                {
                    changed.Add(iRecord);
                }
            }
            changed.Sort();
            if (!string.IsNullOrEmpty(sChangedRecordsFile))
            {
                List<List<string>> output = new List<List<string>>();
                foreach (int iRecord in changed)
                {
                    if (iRecord <= records.Count)
                    {
                        output.Add(records[iRecord - 1]);
                    }
                }
                WriteRecords(sChangedRecordsFile, output);
            }
            RaiseUpdateStatus();

            if (!string.IsNullOrEmpty(sEnhanceFields))
            {
                string[] points = sEnhanceFields.Split(new char[] { ',', ';', ' ', '|' }, StringSplitOptions.RemoveEmptyEntries);
                string sOut = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(sLogFile)),
                    Path.GetFileNameWithoutExtension(sLogFile) + "_enhanced" + Path.GetExtension(sLogFile));
                using (StreamWriter writer = new StreamWriter(sOut, false, pEncoding))
                {
                    foreach (string sLine in logLines)
                    {
                        int iRecord = LogRecordNumber(sLine);
                        StringBuilder sb = new StringBuilder(sLine);
                        if (iRecord > 0 && iRecord <= records.Count)
                        {
                            foreach (string sPoint in points)
                            {
                                List<string> values = FieldValues(records[iRecord - 1], sPoint);
                                sb.Append('\t').Append(sPoint).Append(": ").Append(string.Join("; ", values.ToArray()));
                            }
                        }
                        writer.WriteLine(sb.ToString());
                    }
                }
                RaiseUpdateStatus();
            }
        }

        private static int LogRecordNumber(string sLine)
        {
            int iTab = sLine.IndexOf('\t');
            string sNumber = iTab > -1 ? sLine.Substring(0, iTab) : sLine;
            int iRecord;
            if (int.TryParse(sNumber.Trim(), out iRecord))
            {
                return iRecord;
            }
            return -1;
        }
    }
}

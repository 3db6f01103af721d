/*
 * Converts MARC mnemonic text files to a flat table for OpenRefine and back. ExportData reads the
 * file through ReadMnemonic into per-record line lists. It gathers each record's values into cells
 * keyed by column and occurrence with AddCell, joins them into one row of strings, then sorts the
 * union of columns with CompareColumns and writes TSV or JSON, quoting through JsonString.
 * ImportData reads a TSV table with that header, regroups each row's columns by tag in
 * CompareColumns order and rebuilds field lines, splitting joined values with Split. Both raise
 * UpdateStatus once per record handled and store any exception in objError before rethrowing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace FormatHandler
{
    /// <summary>
    /// MARC mnemonic records to and from OpenRefine data: one row per record, one column per
    /// control field, per data field (its indicators) and per field/subfield ("245$a").
    /// A repeated field's occurrences are joined with "||" in each of its columns (the k-th part
    /// of every column of a tag belongs to its k-th occurrence); a subfield repeated within one
    /// occurrence is joined with "|". Fields come back in tag order, and the subfields of a field
    /// in the order of the columns.
    /// </summary>
    public class OpenRefine
    {
        public delegate void ProcessedRecord(object sender, EventArgs e);
        public event ProcessedRecord UpdateStatus;

        public enum ExportFormats
        {
            JSON,
            TSV
        }

        private const string FIELD_SEP = "||";
        private const string SUB_SEP = "|";

        /// <summary>
        /// Raises UpdateStatus with empty EventArgs when any handler is attached; it carries no
        /// count, so a listener must count calls itself.
        /// </summary>
        private void Status()
        {
            if (UpdateStatus != null)
            {
                UpdateStatus(this, new EventArgs());
            }
        }

        /// <summary>
        /// Splits the file into records, each a list of its field lines. A record ends at a blank
        /// line, or when an =LDR or =000 line arrives while lines are already collected, so files
        /// without blank separators still split. Only lines starting with "=" and at least four
        /// characters long are kept, which guarantees the tag Substring(1, 3) in ExportData.
        /// </summary>
        private List<List<string>> ReadMnemonic(string sSource)
        {
            List<List<string>> objRecords = new List<List<string>>();
            List<string> objLines = new List<string>();
            foreach (string sLine in File.ReadAllLines(sSource, Encoding.UTF8))
            {
                if (sLine.Trim().Length == 0 || ((sLine.StartsWith("=LDR") || sLine.StartsWith("=000")) && objLines.Count > 0))
                {
                    if (objLines.Count > 0)
                    {
                        objRecords.Add(objLines);
                        objLines = new List<string>();
                    }
                    // A blank line is consumed here; an LDR or 000 line falls through and becomes
                    // the first line of the new record.
                    if (sLine.Trim().Length == 0)
                    {
                        continue;
                    }
                }
                if (sLine.StartsWith("=") && sLine.Length >= 4)
                {
                    objLines.Add(sLine);
                }
            }
            // A last record with no blank line after it is added here.
            if (objLines.Count > 0)
            {
                objRecords.Add(objLines);
            }
            return objRecords;
        }

        /// <summary>
        /// Orders column names by their three-character tag, with LDR compared as "000" so the
        /// leader comes first. Within one tag the bare tag column (indicators or control data)
        /// precedes its subfield columns, and subfield columns keep their position in objOrder, so
        /// a "245$b" first seen before "245$a" stays before it.
        /// </summary>
        private static int CompareColumns(string a, string b, List<string> objOrder)
        {
            string ta = a.Substring(0, 3) == "LDR" ? "000" : a.Substring(0, 3);
            string tb = b.Substring(0, 3) == "LDR" ? "000" : b.Substring(0, 3);
            int c = string.CompareOrdinal(ta, tb);
            if (c != 0)
            {
                return c;
            }
            if (a.Length == 3) return -1;
            if (b.Length == 3) return 1;
            return objOrder.IndexOf(a).CompareTo(objOrder.IndexOf(b));
        }

        /// <summary>
        /// Writes the mnemonic file sSource as OpenRefine JSON (an array of row objects) or TSV
        /// (a header row of column names, then one row per record).
        /// </summary>
        public void ExportData(string sSource, string sDest, ref Exception objError, ExportFormats objFormat)
        {
            try
            {
                // objColumns is the union of columns over all records in first-seen order; objRows
                // holds one column-to-value map per record.
                List<string> objColumns = new List<string>();
                List<Dictionary<string, string>> objRows = new List<Dictionary<string, string>>();
                foreach (List<string> objLines in ReadMnemonic(sSource))
                {
                    // objCells maps a column to a list indexed by occurrence, each entry holding
                    // the values that occurrence gave the column; objOccurrences holds the last
                    // occurrence index seen per tag.
                    Dictionary<string, List<List<string>>> objCells = new Dictionary<string, List<List<string>>>();
                    Dictionary<string, int> objOccurrences = new Dictionary<string, int>();
                    Dictionary<string, string> objRow = new Dictionary<string, string>();
                    foreach (string sLine in objLines)
                    {
                        string sTag = sLine.Substring(1, 3);
                        // Mnemonic lines are "=" plus tag plus two spaces, so data starts at index
                        // 6; a shorter line gives empty data.
                        string sData = sLine.Length > 6 ? sLine.Substring(6) : "";
                        if (sTag == "000")
                        {
                            sTag = "LDR";
                        }
                        // The first field of a tag gets 0 and its repeats 1, 2 and so on; every
                        // column of the tag uses this index, which keeps the k-th parts aligned.
                        int iOcc = objOccurrences.ContainsKey(sTag) ? objOccurrences[sTag] + 1 : 0;
                        objOccurrences[sTag] = iOcc;
                        if (!objColumns.Contains(sTag))
                        {
                            objColumns.Add(sTag);
                        }
                        // The leader, 00x control fields and data without any "$" go whole into
                        // the bare tag column.
                        if (sTag == "LDR" || sTag.StartsWith("00") || sData.IndexOf('$') == -1)
                        {
                            AddCell(objCells, sTag, iOcc, sData);
                            continue;
                        }
                        // Text before the first "$", at most two characters, is stored as the
                        // indicators. Example: "=245  10$aTitle$bsub" gives "10" in 245, "Title"
                        // in 245$a and "sub" in 245$b.
                        AddCell(objCells, sTag, iOcc, sData.Substring(0, Math.Min(2, sData.IndexOf('$'))));
                        // The first character of each part is the subfield code; empty parts, as
                        // from "$$", are skipped.
                        string[] parts = sData.Substring(sData.IndexOf('$') + 1).Split('$');
                        foreach (string sPart in parts)
                        {
                            if (sPart.Length == 0)
                            {
                                continue;
                            }
                            string sColumn = sTag + "$" + sPart[0];
                            if (!objColumns.Contains(sColumn))
                            {
                                objColumns.Add(sColumn);
                            }
                            // "{dollar}" stands for a literal dollar sign in mnemonic data;
                            // ImportData turns "$" back into it.
                            AddCell(objCells, sColumn, iOcc, sPart.Substring(1).Replace("{dollar}", "$"));
                        }
                    }
                    foreach (KeyValuePair<string, List<List<string>>> kv in objCells)
                    {
                        // Parts are padded to the tag's occurrence count so positions line up: two
                        // 650 fields where only the first has $x "x1" give "x1||". A missing
                        // occurrence becomes "", and two $a in one occurrence become "A|B".
                        int iCount = objOccurrences[kv.Key.Substring(0, 3)] + 1;
                        List<string> objParts = new List<string>();
                        for (int i = 0; i < iCount; i++)
                        {
                            objParts.Add(i < kv.Value.Count && kv.Value[i] != null ? string.Join(SUB_SEP, kv.Value[i].ToArray()) : "");
                        }
                        objRow[kv.Key] = string.Join(FIELD_SEP, objParts.ToArray());
                    }
                    objRows.Add(objRow);
                    Status();
                }

                // Sort reads positions from this copy, since IndexOf on the list being sorted
                // would see it partly reordered.
                List<string> objOrder = new List<string>(objColumns);
                objColumns.Sort(delegate (string a, string b) { return CompareColumns(a, b, objOrder); });

                // Writes UTF-8 without a byte order mark, replacing any existing file.
                using (StreamWriter sw = new StreamWriter(sDest, false, new UTF8Encoding(false)))
                {
                    // TSV writes every column for every row, empty where a record lacks it; tabs
                    // and line breaks in values become spaces so each record stays one line of
                    // cells.
                    if (objFormat == ExportFormats.TSV)
                    {
                        sw.WriteLine(string.Join("\t", objColumns.ToArray()));
                        foreach (Dictionary<string, string> objRow in objRows)
                        {
                            List<string> objValues = new List<string>();
                            foreach (string sColumn in objColumns)
                            {
                                string sValue = objRow.ContainsKey(sColumn) ? objRow[sColumn] : "";
                                objValues.Add(sValue.Replace("\t", " ").Replace("\r", " ").Replace("\n", " "));
                            }
                            sw.WriteLine(string.Join("\t", objValues.ToArray()));
                        }
                    }
                    else
                    {
                        // JSON writes only the columns a record has, in sorted column order, one
                        // object per line with commas between objects.
                        sw.WriteLine("[");
                        for (int r = 0; r < objRows.Count; r++)
                        {
                            List<string> objPairs = new List<string>();
                            foreach (string sColumn in objColumns)
                            {
                                if (objRows[r].ContainsKey(sColumn))
                                {
                                    objPairs.Add(JsonString(sColumn) + ": " + JsonString(objRows[r][sColumn]));
                                }
                            }
                            sw.WriteLine("  {" + string.Join(", ", objPairs.ToArray()) + "}" + (r < objRows.Count - 1 ? "," : ""));
                        }
                        sw.WriteLine("]");
                    }
                }
            }
            catch (Exception ex)
            {
                objError = ex;
                throw;
            }
        }

        /// <summary>
        /// Pads the occurrence list with nulls up to iOcc, so a column first met on a later
        /// occurrence leaves earlier positions null (written as empty parts), then appends the
        /// value to that occurrence's list.
        /// </summary>
        private void AddCell(Dictionary<string, List<List<string>>> objCells, string sColumn, int iOcc, string sValue)
        {
            if (!objCells.ContainsKey(sColumn))
            {
                objCells[sColumn] = new List<List<string>>();
            }
            List<List<string>> objList = objCells[sColumn];
            while (objList.Count <= iOcc)
            {
                objList.Add(null);
            }
            if (objList[iOcc] == null)
            {
                objList[iOcc] = new List<string>();
            }
            objList[iOcc].Add(sValue);
        }

        private string JsonString(string s)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20)
                        {
                            sb.Append("\\u" + ((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.Append("\"").ToString();
        }

        /// <summary>
        /// Reads an OpenRefine TSV export (header row of column names as ExportData writes them)
        /// and writes one mnemonic record per row to sDest.
        /// </summary>
        public void ImportData(string sSource, string sDest, ref Exception objError)
        {
            try
            {
                string[] objLines = File.ReadAllLines(sSource, Encoding.UTF8);
                if (objLines.Length == 0)
                {
                    throw new InvalidDataException("The file has no header row.");
                }
                string[] objColumns = objLines[0].Split('\t');
                for (int i = 0; i < objColumns.Length; i++)
                {
                    // Header names are trimmed and stripped of surrounding double quotes; data
                    // cells are not.
                    objColumns[i] = objColumns[i].Trim().Trim('"');
                }
                using (StreamWriter sw = new StreamWriter(sDest, false, new UTF8Encoding(false)))
                {
                    for (int r = 1; r < objLines.Length; r++)
                    {
                        if (objLines[r].Trim().Length == 0)
                        {
                            continue;
                        }
                        string[] objValues = objLines[r].Split('\t');
                        Dictionary<string, string> objRow = new Dictionary<string, string>();
                        List<string> objTags = new List<string>();
                        // Cells beyond the header or past a short row are ignored, and column
                        // names under three characters carry no tag and are dropped.
                        for (int c = 0; c < objColumns.Length && c < objValues.Length; c++)
                        {
                            if (objColumns[c].Length < 3)
                            {
                                continue;
                            }
                            objRow[objColumns[c]] = objValues[c];
                            string sTag = objColumns[c].Substring(0, 3);
                            if (!objTags.Contains(sTag))
                            {
                                objTags.Add(sTag);
                            }
                        }
                        List<string> objOrder = new List<string>(objTags);
                        // With only three-character names here, this orders tags ordinally with
                        // LDR first.
                        objTags.Sort(delegate (string a, string b) { return CompareColumns(a, b, objOrder); });

                        StringBuilder sb = new StringBuilder();
                        foreach (string sTag in objTags)
                        {
                            List<string> objSubColumns = new List<string>();
                            foreach (string sColumn in objColumns)
                            {
                                // Only five-character names such as "245$a" count as subfield
                                // columns, taken in header order, which sets subfield order in the
                                // rebuilt field.
                                if (sColumn.Length == 5 && sColumn.StartsWith(sTag + "$") && objRow.ContainsKey(sColumn))
                                {
                                    objSubColumns.Add(sColumn);
                                }
                            }
                            string sHead = objRow.ContainsKey(sTag) ? objRow[sTag] : "";
                            // The leader and 00x tags without subfield columns become one line per
                            // nonempty "||" part.
                            if (sTag == "LDR" || (sTag.StartsWith("00") && objSubColumns.Count == 0))
                            {
                                foreach (string sValue in Split(sHead, FIELD_SEP))
                                {
                                    if (sValue.Length > 0)
                                    {
                                        sb.Append("=" + sTag + "  " + sValue + Environment.NewLine);
                                    }
                                }
                                continue;
                            }
                            // The occurrence count is the most "||" parts in the tag column or any
                            // of its subfield columns, so a field is rebuilt even when the
                            // indicator column has fewer parts.
                            string[] objInds = Split(sHead, FIELD_SEP);
                            int iCount = objInds.Length;
                            foreach (string sColumn in objSubColumns)
                            {
                                iCount = Math.Max(iCount, Split(objRow[sColumn], FIELD_SEP).Length);
                            }
                            for (int k = 0; k < iCount; k++)
                            {
                                StringBuilder sbField = new StringBuilder();
                                foreach (string sColumn in objSubColumns)
                                {
                                    // Occurrences are split on "||" before values are split on
                                    // "|", so the two separators stay apart.
                                    string[] objOcc = Split(objRow[sColumn], FIELD_SEP);
                                    if (k >= objOcc.Length || objOcc[k].Length == 0)
                                    {
                                        continue;
                                    }
                                    foreach (string sValue in Split(objOcc[k], SUB_SEP))
                                    {
                                        // Each value becomes "$", the code, then the value, with
                                        // any "$" inside it written as "{dollar}".
                                        sbField.Append("$" + sColumn[4] + sValue.Replace("$", "{dollar}"));
                                    }
                                }
                                // An occurrence with no subfield data is dropped even if it has
                                // indicators.
                                if (sbField.Length == 0)
                                {
                                    continue;
                                }
                                string sInd = k < objInds.Length ? objInds[k] : "";
                                // Indicators are padded with backslashes to two characters and
                                // spaces become backslashes: "1" gives "1\", "" gives "\\", "10"
                                // stays.
                                sInd = (sInd + "\\\\").Substring(0, 2).Replace(' ', '\\');
                                sb.Append("=" + sTag + "  " + sInd + sbField.ToString() + Environment.NewLine);
                            }
                        }
                        // WriteLine after the record's last line break leaves a blank line, which
                        // separates records as ReadMnemonic expects.
                        sw.WriteLine(sb.ToString());
                        Status();
                    }
                }
            }
            catch (Exception ex)
            {
                objError = ex;
                throw;
            }
        }

        /// <summary>
        /// StringSplitOptions.None keeps empty parts, so "a||" gives "a" and "" and occurrence
        /// positions hold.
        /// </summary>
        private string[] Split(string s, string sSep)
        {
            return s.Split(new string[] { sSep }, StringSplitOptions.None);
        }
    }
}

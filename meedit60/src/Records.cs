using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
    /// <summary>
    /// Reading and writing mnemonic files, and the small pieces of a field line that every edit
    /// needs: "=TAG  " then the data; for a data field the data is two indicators and then
    /// "$a..." subfields.
    /// </summary>
    public partial class meedit60
    {
        /// <summary>
        /// The records of a mnemonic file, each a list of its field lines. A record starts at its
        /// leader ("=LDR"); in a file without leaders, blank lines separate the records. Blank
        /// lines inside a record are dropped; a line that does not start with "=" is kept with the
        /// record it is in.
        /// </summary>
        internal List<List<string>> ReadRecords(string sFile)
        {
            List<string> lines = ReadLines(sFile);
            return SplitRecords(lines, !lines.Exists(delegate (string sLine) { return sLine.StartsWith("=LDR"); }));
        }

        /// <summary>
        /// Lines made into records: a leader ("=LDR") starts one, and with bBlankEnds a blank
        /// line ends one. Other blank lines are dropped.
        /// </summary>
        internal static List<List<string>> SplitRecords(List<string> lines, bool bBlankEnds)
        {
            List<List<string>> records = new List<List<string>>();
            List<string> current = new List<string>();
            foreach (string sLine in lines)
            {
                if (sLine.Trim().Length == 0)
                {
                    if (bBlankEnds && current.Count > 0)
                    {
                        records.Add(current);
                        current = new List<string>();
                    }
                    continue;
                }
                if (sLine.StartsWith("=LDR") && current.Count > 0)
                {
                    records.Add(current);
                    current = new List<string>();
                }
                current.Add(sLine);
            }
            if (current.Count > 0)
            {
                records.Add(current);
            }
            return records;
        }

        /// <summary>
        /// The lines of a text file in the file encoding (a byte order mark decides over it).
        /// </summary>
        internal List<string> ReadLines(string sFile)
        {
            List<string> lines = new List<string>();
            using (StreamReader reader = new StreamReader(sFile, pEncoding, true))
            {
                string sLine;
                while ((sLine = reader.ReadLine()) != null)
                {
                    lines.Add(sLine);
                }
            }
            return lines;
        }

        internal void WriteRecords(string sFile, List<List<string>> records)
        {
            using (StreamWriter writer = new StreamWriter(sFile, false, pEncoding))
            {
                foreach (List<string> record in records)
                {
                    if (record.Count == 0)
                    {
                        continue;
                    }
                    foreach (string sLine in record)
                    {
                        writer.WriteLine(sLine);
                    }
                    writer.WriteLine();
                }
            }
        }

        /// <summary>
        /// A new, empty work file in the temp folder.
        /// </summary>
        internal string NewWorkFile()
        {
            return Path.Combine(Path.GetTempPath(), "meedit_" + Guid.NewGuid().ToString("N") + ".mrk");
        }

        /// <summary>
        /// Writes the records to a new work file and returns its path.
        /// </summary>
        internal string WriteResult(List<List<string>> records)
        {
            string sOut = NewWorkFile();
            WriteRecords(sOut, records);
            return sOut;
        }

        /// <summary>
        /// Copies the file as it is now (the undo copy of an in-place edit) and returns the copy.
        /// </summary>
        internal string UndoCopy(string sFile)
        {
            string sOut = NewWorkFile();
            File.Copy(sFile, sOut, true);
            return sOut;
        }

        /// <summary>
        /// One change-log line (record number, message, original, change) when a log is set.
        /// </summary>
        internal void LogChange(int iRecord, string sOriginal, string sChange, string sMessage)
        {
            if (pLogFile == null)
            {
                return;
            }
            try
            {
                pLogFile.WriteLine(iRecord.ToString() + "\t" + sMessage + "\t" + sOriginal + "\t" + sChange);
                pLogFile.Flush();
            }
            catch
            {
            }
        }

        internal static string GetTag(string sLine)
        {
            if (sLine.Length >= 4 && sLine[0] == '=')
            {
                return sLine.Substring(1, 3);
            }
            return "";
        }

        /// <summary>
        /// The data of a field line: everything after "=TAG  ".
        /// </summary>
        internal static string GetData(string sLine)
        {
            if (sLine.Length > 6)
            {
                return sLine.Substring(6);
            }
            return "";
        }

        internal static string MakeLine(string sTag, string sData)
        {
            return "=" + sTag + "  " + sData;
        }

        /// <summary>
        /// How a blank is written in the data of a control field: "\" in the mnemonic format; a
        /// leader written with spaces keeps spaces.
        /// </summary>
        internal static char BlankChar(string sTag, string sData)
        {
            if (sTag.ToUpper() == "LDR" && sData.IndexOf('\\') == -1)
            {
                return ' ';
            }
            return '\\';
        }

        internal static bool IsControlTag(string sTag)
        {
            return sTag.ToUpper() == "LDR" || sTag.StartsWith("00");
        }

        /// <summary>
        /// The tag as the user wrote it: "=245", "245", "ldr"; "x", "X" or "*" stand for any digit.
        /// </summary>
        internal static string CleanTag(string sTag)
        {
            if (sTag == null)
            {
                return "";
            }
            sTag = sTag.Trim();
            if (sTag.StartsWith("="))
            {
                sTag = sTag.Substring(1);
            }
            if (sTag.Length > 3)
            {
                sTag = sTag.Substring(0, 3);
            }
            return sTag;
        }

        /// <summary>Item i of a field description, "" when it is missing.</summary>
        internal static string Item(string[] sItems, int i)
        {
            return sItems.Length > i && sItems[i] != null ? sItems[i] : "";
        }

        /// <summary>Does the subfield code belong to the code list ("" or "*": any code)?</summary>
        internal static bool CodeMatches(string sCodes, char cCode)
        {
            return sCodes.Length == 0 || sCodes == "*" || sCodes.IndexOf(cCode) > -1;
        }

        internal static bool TagMatches(string sPattern, string sTag)
        {
            sPattern = CleanTag(sPattern);
            if (sPattern.Length != 3 || sTag.Length != 3)
            {
                return false;
            }
            for (int i = 0; i < 3; i++)
            {
                char p = sPattern[i];
                if (p == 'x' || p == 'X' || p == '*' || p == '?')
                {
                    continue;
                }
                if (char.ToUpperInvariant(p) != char.ToUpperInvariant(sTag[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A data field split into its indicators and subfields (code, value), in order.
        /// </summary>
        internal class DataField
        {
            public string Tag = "";
            public string Indicators = "\\\\";
            public List<KeyValuePair<char, string>> Subfields = new List<KeyValuePair<char, string>>();

            public static DataField Parse(string sLine)
            {
                DataField field = new DataField();
                field.Tag = GetTag(sLine);
                string sData = GetData(sLine);
                int iStart = sData.IndexOf('$');
                if (iStart == -1)
                {
                    field.Indicators = sData.PadRight(2, '\\').Substring(0, 2);
                    return field;
                }
                field.Indicators = sData.Substring(0, iStart).PadRight(2, '\\');
                if (field.Indicators.Length > 2)
                {
                    field.Indicators = field.Indicators.Substring(0, 2);
                }
                string[] parts = sData.Substring(iStart + 1).Split('$');
                foreach (string sPart in parts)
                {
                    if (sPart.Length == 0)
                    {
                        continue;
                    }
                    field.Subfields.Add(new KeyValuePair<char, string>(sPart[0], sPart.Substring(1)));
                }
                return field;
            }

            public string SubfieldText()
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<char, string> sf in Subfields)
                {
                    sb.Append('$').Append(sf.Key).Append(sf.Value);
                }
                return sb.ToString();
            }

            public string ToLine()
            {
                return MakeLine(Tag, Indicators + SubfieldText());
            }

            public string First(char code)
            {
                foreach (KeyValuePair<char, string> sf in Subfields)
                {
                    if (sf.Key == code)
                    {
                        return sf.Value;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Does sText hold sFind under the compare mode: 0 match case, 1 ignore case,
        /// 2 regular expression, 3 whole word. An empty find matches everything.
        /// </summary>
        internal static bool TextMatches(string sText, string sFind, int iCompare)
        {
            if (string.IsNullOrEmpty(sFind))
            {
                return true;
            }
            if (sText == null)
            {
                return false;
            }
            switch (iCompare)
            {
                case 0:
                    return sText.IndexOf(sFind, StringComparison.Ordinal) > -1;
                case 2:
                    return Regex.IsMatch(sText, sFind);
                case 3:
                    return Regex.IsMatch(sText, WholeWord(sFind));
                default:
                    return sText.IndexOf(sFind, StringComparison.OrdinalIgnoreCase) > -1;
            }
        }

        /// <summary>
        /// sFind as a whole word: no letter or digit right before it (a subfield code "$a" does
        /// not count) or right after it.
        /// </summary>
        internal static string WholeWord(string sFind)
        {
            string sPattern = Regex.Escape(sFind);
            if (sFind.Length > 0 && char.IsLetterOrDigit(sFind[0]))
            {
                sPattern = @"(?:(?<=\$[a-z0-9])|(?<![\p{L}\p{N}]))" + sPattern;
            }
            if (sFind.Length > 0 && char.IsLetterOrDigit(sFind[sFind.Length - 1]))
            {
                sPattern = sPattern + @"(?![\p{L}\p{N}])";
            }
            return sPattern;
        }

        /// <summary>
        /// Replaces every sFind in sText under the compare mode (0 match case, 1 ignore case,
        /// 2 regular expression with the ucase/lcase/titlecase functions, 3 whole word) and
        /// counts the replacements. An empty find replaces the whole text.
        /// </summary>
        internal string ReplaceText(string sText, string sFind, string sReplace, int iCompare, ref int iHits)
        {
            if (sReplace == null)
            {
                sReplace = "";
            }
            if (string.IsNullOrEmpty(sFind))
            {
                if (iCompare == 2)
                {
                    sReplace = ExpandText(sReplace);
                }
                if (sText != sReplace)
                {
                    iHits++;
                }
                return sReplace;
            }
            int iLocal = 0;
            string sResult;
            switch (iCompare)
            {
                case 0:
                    sResult = Regex.Replace(sText, Regex.Escape(sFind), delegate (Match m) { iLocal++; return sReplace; });
                    break;
                case 2:
                    string sPattern = fixRegEx(sReplace);
                    sResult = Regex.Replace(sText, sFind, delegate (Match m) { iLocal++; return ExpandReplacement(m, sPattern); });
                    break;
                case 3:
                    sResult = Regex.Replace(sText, WholeWord(sFind), delegate (Match m) { iLocal++; return sReplace; });
                    break;
                default:
                    sResult = Regex.Replace(sText, Regex.Escape(sFind), delegate (Match m) { iLocal++; return sReplace; }, RegexOptions.IgnoreCase);
                    break;
            }
            iHits += iLocal;
            return sResult;
        }

        internal static string RecordText(List<string> record)
        {
            return string.Join("\n", record.ToArray());
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
    /// <summary>
    /// The editor's clean-up tools: smart characters, blank lines, empty fields and subfields,
    /// text copied from LC's or a Microlif display made into mnemonic lines, and fetching a page.
    /// </summary>
    public partial class meedit60
    {
        /// <summary>
        /// Replaces the characters of the map (smartlist.txt: a plain key is the text to replace;
        /// a key "#regex_" + pattern is a regular expression) in the file, in place. Returns the
        /// path of a copy of the file as it was (the undo copy). bChanged tells whether anything
        /// changed; iCount is the number of replacements.
        /// </summary>
        public string CleanSmartCharaters(string sFile, Hashtable htMap, ref bool bChanged, ref int iCount)
        {
            bChanged = false;
            iCount = 0;
            string sText;
            using (StreamReader reader = new StreamReader(sFile, pEncoding, true))
            {
                sText = reader.ReadToEnd();
            }
            string sUndo = UndoCopy(sFile);
            if (htMap == null)
            {
                return sUndo;
            }
            int iHits = 0;
            foreach (DictionaryEntry entry in htMap)
            {
                string sKey = entry.Key.ToString();
                string sValue = entry.Value == null ? "" : entry.Value.ToString();
                if (sKey.Length == 0)
                {
                    continue;
                }
                if (sKey.StartsWith("#regex_"))
                {
                    string sPattern = sKey.Substring(7);
                    if (sPattern.Length == 0)
                    {
                        continue;
                    }
                    string sPrepared = fixRegEx(sValue);
                    sText = Regex.Replace(sText, sPattern, delegate (Match m)
                    {
                        iHits++;
                        return ExpandReplacement(m, sPrepared);
                    }, RegexOptions.Multiline);
                }
                else
                {
                    int iPos = sText.IndexOf(sKey, StringComparison.Ordinal);
                    if (iPos == -1)
                    {
                        continue;
                    }
                    StringBuilder sb = new StringBuilder();
                    int iLast = 0;
                    while (iPos > -1)
                    {
                        sb.Append(sText, iLast, iPos - iLast).Append(sValue);
                        iHits++;
                        iLast = iPos + sKey.Length;
                        iPos = sText.IndexOf(sKey, iLast, StringComparison.Ordinal);
                    }
                    sb.Append(sText, iLast, sText.Length - iLast);
                    sText = sb.ToString();
                }
            }
            if (iHits > 0)
            {
                bChanged = true;
                iCount = iHits;
                using (StreamWriter writer = new StreamWriter(sFile, false, pEncoding))
                {
                    writer.Write(sText);
                }
                LogChange(-1, "", iHits.ToString(), "Clean Smart Characters");
            }
            return sUndo;
        }

        /// <summary>
        /// Drops the blank lines inside records and the extra ones between them, keeping one
        /// blank line after each record. Returns the path of the new file; iCount is the number
        /// of lines dropped.
        /// </summary>
        public string RemoveBlankLines(ref string sFile, ref int iCount)
        {
            iCount = 0;
            string sOut = NewWorkFile();
            using (StreamReader reader = new StreamReader(sFile, pEncoding, true))
            using (StreamWriter writer = new StreamWriter(sOut, false, pEncoding))
            {
                string sLine;
                bool bInRecord = false;
                int iBlank = 0;
                while ((sLine = reader.ReadLine()) != null)
                {
                    if (sLine.Trim().Length == 0)
                    {
                        iBlank++;
                        continue;
                    }
                    if (sLine.StartsWith("=LDR") && bInRecord)
                    {
                        // One blank line ends the record before; the others go.
                        writer.WriteLine();
                        iCount += Math.Max(0, iBlank - 1);
                    }
                    else
                    {
                        iCount += iBlank;
                    }
                    iBlank = 0;
                    writer.WriteLine(sLine);
                    bInRecord = true;
                }
                if (bInRecord)
                {
                    writer.WriteLine();
                    iCount += Math.Max(0, iBlank - 1);
                }
            }
            return sOut;
        }

        /// <summary>
        /// Deletes, in place, the subfields with no data and the fields left with no data
        /// ("=500  \\", "=500  \\$a", "=001  "). Returns the undo copy; iCount is the number of
        /// removals.
        /// </summary>
        public string RemoveEmptyField_Subfield(ref string sFile, ref int iCount)
        {
            iCount = 0;
            string sUndo = UndoCopy(sFile);
            List<List<string>> records = ReadRecords(sFile);
            for (int r = 0; r < records.Count; r++)
            {
                List<string> record = records[r];
                for (int i = 0; i < record.Count; i++)
                {
                    string sLine = record[i];
                    string sTag = GetTag(sLine);
                    if (sTag.Length != 3 || sTag == "LDR")
                    {
                        continue;
                    }
                    if (IsControlTag(sTag))
                    {
                        if (GetData(sLine).Trim().Length == 0)
                        {
                            LogChange(r + 1, sLine, "", "Remove Empty Field");
                            record.RemoveAt(i);
                            i--;
                            iCount++;
                        }
                        continue;
                    }
                    DataField objField = DataField.Parse(sLine);
                    int iBefore = objField.Subfields.Count;
                    objField.Subfields.RemoveAll(delegate (KeyValuePair<char, string> sf) { return sf.Value.Trim().Length == 0; });
                    int iRemoved = iBefore - objField.Subfields.Count;
                    if (objField.Subfields.Count == 0)
                    {
                        LogChange(r + 1, sLine, "", "Remove Empty Field");
                        record.RemoveAt(i);
                        i--;
                        iCount++;
                    }
                    else if (iRemoved > 0)
                    {
                        string sNewLine = objField.ToLine();
                        LogChange(r + 1, sLine, sNewLine, "Remove Empty Subfield");
                        record[i] = sNewLine;
                        iCount += iRemoved;
                    }
                }
            }
            if (iCount > 0)
            {
                WriteRecords(sFile, records);
                return sUndo;
            }
            File.Delete(sUndo);
            return "";
        }

        /// <summary>
        /// Makes text copied from LC's MARC display into mnemonic lines, in place: "245 10 |a Title
        /// : |b sub / |c author." becomes "=245  10$aTitle :$bsub /$cauthor."; "000"/"LDR"
        /// lines become the leader; lines that do not start with a tag continue the field before.
        /// Lines already in mnemonic form are kept. Returns the undo copy, "" when nothing changed.
        /// </summary>
        public string NormalizeLC(ref string sFile)
        {
            return NormalizeDisplay(sFile, '|');
        }

        /// <summary>
        /// Makes Microlif text into mnemonic lines, in place: a tag, the indicators and the data
        /// with "_" as the subfield delimiter, "^" ending a field, "`" standing for a blank; records
        /// end at a line holding only "`" or a blank line. Returns the undo copy, "" when nothing
        /// changed.
        /// </summary>
        public string NormalizeMicrolif(ref string sFile)
        {
            string sText;
            using (StreamReader reader = new StreamReader(sFile, pEncoding, true))
            {
                sText = reader.ReadToEnd();
            }
            if (sText.IndexOf('^') == -1 && sText.IndexOf('_') == -1)
            {
                return NormalizeDisplay(sFile, '|');
            }
            List<string> lines = new List<string>();
            // A field ends with "^"; a line break may fall inside a field.
            StringBuilder current = new StringBuilder();
            foreach (string sRaw in sText.Replace("\r\n", "\n").Split('\n'))
            {
                string sLine = sRaw.TrimEnd();
                if (sLine.Trim().Length == 0 || sLine.Trim() == "`")
                {
                    if (current.Length > 0)
                    {
                        lines.Add(current.ToString());
                        current.Length = 0;
                    }
                    lines.Add("");
                    continue;
                }
                if (sLine.StartsWith("="))
                {
                    if (current.Length > 0)
                    {
                        lines.Add(current.ToString());
                        current.Length = 0;
                    }
                    lines.Add(sLine);
                    continue;
                }
                current.Append(sLine);
                string sSoFar = current.ToString();
                while (sSoFar.IndexOf('^') > -1)
                {
                    int iEnd = sSoFar.IndexOf('^');
                    lines.Add(sSoFar.Substring(0, iEnd));
                    sSoFar = sSoFar.Substring(iEnd + 1);
                }
                current.Length = 0;
                current.Append(sSoFar);
            }
            if (current.Length > 0)
            {
                lines.Add(current.ToString());
            }

            List<string> output = new List<string>();
            bool bChanged = false;
            foreach (string sField in lines)
            {
                if (sField.Length == 0 || sField.StartsWith("="))
                {
                    output.Add(sField);
                    continue;
                }
                string sLine = sField.Trim();
                if (sLine.Length < 3)
                {
                    continue;
                }
                string sTag = sLine.Substring(0, 3);
                string sRest = sLine.Substring(3);
                string sNew;
                if (sTag == "000" || sTag.ToUpper() == "LDR")
                {
                    sNew = MakeLine("LDR", sRest.TrimStart().Replace('`', ' '));
                }
                else if (IsControlTag(sTag))
                {
                    sNew = MakeLine(sTag, sRest.TrimStart().Replace('`', '\\'));
                }
                else
                {
                    int iSub = sRest.IndexOf('_');
                    string sInd = iSub > -1 ? sRest.Substring(0, iSub) : sRest;
                    sInd = sInd.Trim().Replace('`', '\\').Replace(' ', '\\').PadRight(2, '\\');
                    if (sInd.Length > 2)
                    {
                        sInd = sInd.Substring(0, 2);
                    }
                    string sSubs = iSub > -1 ? sRest.Substring(iSub).Replace("$", "{dollar}").Replace('_', '$') : "";
                    sNew = MakeLine(sTag, sInd + sSubs);
                }
                output.Add(sNew);
                bChanged = true;
            }
            return WriteBack(sFile, output, bChanged);
        }

        /// <summary>
        /// Text from a catalogue's MARC display ("TAG IND data" with cDelimiter or "$" before each
        /// subfield code) made into mnemonic lines.
        /// </summary>
        private string NormalizeDisplay(string sFile, char cDelimiter)
        {
            List<string> lines = ReadLines(sFile);
            Regex objTagLine = new Regex(@"^\s*(LDR|[0-9]{3})(?: |\t|$)(.*)$", RegexOptions.IgnoreCase);
            List<string> output = new List<string>();
            bool bChanged = false;
            foreach (string sRaw in lines)
            {
                string sLine = sRaw.TrimEnd();
                if (sLine.Trim().Length == 0 || sLine.StartsWith("="))
                {
                    output.Add(sLine);
                    continue;
                }
                Match m = objTagLine.Match(sLine);
                if (!m.Success)
                {
                    // A continued field: its text goes on the line before.
                    if (output.Count > 0 && output[output.Count - 1].StartsWith("="))
                    {
                        output[output.Count - 1] = output[output.Count - 1] + " " + sLine.Trim();
                        bChanged = true;
                    }
                    continue;
                }
                string sTag = m.Groups[1].Value.ToUpper();
                string sRest = m.Groups[2].Value;
                string sNew;
                if (sTag == "000" || sTag == "LDR")
                {
                    sNew = MakeLine("LDR", sRest);
                }
                else if (IsControlTag(sTag))
                {
                    sNew = MakeLine(sTag, sRest.Trim().Replace(' ', '\\'));
                }
                else
                {
                    int iSub = sRest.IndexOf(cDelimiter);
                    if (iSub == -1)
                    {
                        iSub = sRest.IndexOf('$');
                    }
                    // "10 |a", " 0 |a": the two characters before the delimiter's space.
                    string sInd = iSub > -1 ? sRest.Substring(0, iSub) : "";
                    if (sInd.TrimEnd().Length > 2)
                    {
                        sInd = sInd.Trim();
                    }
                    sInd = sInd.PadRight(2).Substring(0, 2).Replace(' ', '\\').Replace('_', '\\').Replace('#', '\\');
                    string sSubs = iSub > -1 ? sRest.Substring(iSub) : "";
                    // " |a Title : |b sub" -> "$aTitle :$bsub"
                    sSubs = Regex.Replace(sSubs, @"\s*[" + Regex.Escape(cDelimiter.ToString()) + @"$]([a-z0-9])\s?", "\u0003$1");
                    sSubs = sSubs.Replace("$", "{dollar}").Replace('\u0003', '$').Trim();
                    sNew = MakeLine(sTag, sInd + sSubs);
                }
                output.Add(sNew);
                bChanged = true;
            }
            return WriteBack(sFile, output, bChanged);
        }

        /// <summary>
        /// When bChanged, writes the mnemonic lines over the file, one blank line between records
        /// (a new leader also starts one), and returns the undo copy; "" when nothing changed.
        /// </summary>
        private string WriteBack(string sFile, List<string> lines, bool bChanged)
        {
            if (!bChanged)
            {
                return "";
            }
            string sUndo = UndoCopy(sFile);
            WriteRecords(sFile, SplitRecords(lines, true));
            return sUndo;
        }

        /// <summary>
        /// The text of the page at sURL (HTTP GET), or "" when it cannot be had.
        /// </summary>
        public string HarvestfURL(string sURL)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sURL);
                request.UserAgent = "MARC record editor " + pVersion;
                request.Timeout = 60000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    Encoding objEncoding = Encoding.UTF8;
                    if (response.ContentType != null && response.ContentType.ToLower().Contains("charset="))
                    {
                        try
                        {
                            objEncoding = Encoding.GetEncoding(response.CharacterSet);
                        }
                        catch
                        {
                            objEncoding = Encoding.UTF8;
                        }
                    }
                    using (StreamReader reader = new StreamReader(stream, objEncoding, true))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch
            {
                return "";
            }
        }
    }
}

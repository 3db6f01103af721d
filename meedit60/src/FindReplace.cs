using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
    /// <summary>
    /// Edit > Find and Edit > Replace over a mnemonic file, and the replacement syntax of the
    /// regular-expression modes.
    /// </summary>
    public partial class meedit60
    {
        // Markers that fixRegEx puts around the text of a case function; MARC data never holds them.
        private const char FN_START = '\u0001';
        private const char FN_END = '\u0002';

        /// <summary>
        /// Every line holding sFind (iOption: TextCompare Exact, InsensitiveMatch, Regex or
        /// ExactMatch), as jump-list entries; iResults is the number of lines found.
        /// </summary>
        public ArrayList Find_Special(ref string sFile, ref string sFind, int iOption, ref int iResults)
        {
            ArrayList hits = new ArrayList();
            iResults = 0;
            List<List<string>> records = ReadRecords(sFile);
            Regex objRegex = null;
            if (iOption == (int)TextCompare.Regex)
            {
                objRegex = new Regex(sFind);
            }
            for (int r = 0; r < records.Count; r++)
            {
                foreach (string sLine in records[r])
                {
                    bool bFound;
                    if (objRegex != null)
                    {
                        bFound = objRegex.IsMatch(sLine);
                    }
                    else
                    {
                        bFound = TextMatches(sLine, sFind, iOption);
                    }
                    if (bFound)
                    {
                        Find_Enum objEnum = new Find_Enum();
                        objEnum.found_line = sLine;
                        objEnum.record_number = r + 1;
                        hits.Add(objEnum);
                        iResults++;
                    }
                }
            }
            return hits;
        }

        /// <summary>
        /// Replaces sFind with sReplace in every line (iOption: Exact, InsensitiveMatch, Regex,
        /// ExactMatch = whole words only). A regular expression ending in "/m" works on the whole
        /// record text, lines joined by newlines, in multiline mode. With a condition, only records
        /// holding it (iConditionOption Regex: a regular expression; otherwise text, any case) are
        /// changed. The source file is left as it is (the undo copy); the result is a new file whose
        /// path is returned; iCount is the number of replacements.
        /// </summary>
        public string Replace_Special(ref string sFile, ref string sFind, ref string sReplace, int iOption, ref string sCondition, int iConditionOption, ref int iCount)
        {
            iCount = 0;
            List<List<string>> records = ReadRecords(sFile);
            string sPattern = sFind == null ? "" : sFind;
            bool bMultiline = false;
            if (iOption == (int)TextCompare.Regex && sPattern.EndsWith("/m"))
            {
                sPattern = sPattern.Substring(0, sPattern.Length - 2);
                bMultiline = true;
            }

            for (int r = 0; r < records.Count; r++)
            {
                List<string> record = records[r];
                if (!string.IsNullOrEmpty(sCondition))
                {
                    string sRecordText = RecordText(record);
                    bool bHas;
                    if (iConditionOption == (int)TextCompare.Regex)
                    {
                        bHas = Regex.IsMatch(sRecordText, sCondition, RegexOptions.Multiline);
                    }
                    else
                    {
                        bHas = sRecordText.IndexOf(sCondition, StringComparison.OrdinalIgnoreCase) > -1;
                    }
                    if (!bHas)
                    {
                        continue;
                    }
                }

                if (bMultiline)
                {
                    string sText = RecordText(record);
                    int iHits = 0;
                    string sPrepared = fixRegEx(sReplace ?? "");
                    string sNew = Regex.Replace(sText, sPattern, delegate (Match m)
                    {
                        iHits++;
                        return ExpandReplacement(m, sPrepared);
                    }, RegexOptions.Multiline);
                    if (iHits > 0)
                    {
                        iCount += iHits;
                        LogChange(r + 1, sText.Replace("\n", " "), sNew.Replace("\n", " "), "Replace");
                        List<string> newRecord = new List<string>();
                        foreach (string sLine in sNew.Replace("\r\n", "\n").Split('\n'))
                        {
                            if (sLine.Trim().Length > 0)
                            {
                                newRecord.Add(sLine);
                            }
                        }
                        records[r] = newRecord;
                    }
                    continue;
                }

                for (int i = 0; i < record.Count; i++)
                {
                    int iHits = 0;
                    string sNew = ReplaceText(record[i], sPattern, sReplace, iOption, ref iHits);
                    if (iHits > 0 && sNew != record[i])
                    {
                        iCount += iHits;
                        LogChange(r + 1, record[i], sNew, "Replace");
                        record[i] = sNew;
                    }
                    else if (iHits > 0)
                    {
                        iCount += iHits;
                    }
                }
                // A replacement may have emptied a line or split it in two.
                List<string> cleaned = new List<string>();
                foreach (string sLine in record)
                {
                    foreach (string sPart in sLine.Replace("\r\n", "\n").Split('\n'))
                    {
                        if (sPart.Trim().Length > 0)
                        {
                            cleaned.Add(sPart);
                        }
                    }
                }
                records[r] = cleaned;
            }
            return WriteResult(records);
        }

        /// <summary>
        /// Prepares the replacement text of a regular expression: the functions ucase(...),
        /// lcase(...) and titlecase(...) around group references ("$1ucase($2)") are marked so that
        /// the text they produce is changed in case after the groups are filled in; "\n" and "\t"
        /// become a newline and a tab. Text already prepared passes unchanged.
        /// </summary>
        public string fixRegEx(string sReplace)
        {
            if (string.IsNullOrEmpty(sReplace))
            {
                return sReplace;
            }
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < sReplace.Length)
            {
                char cKind = '\0';
                int iSkip = 0;
                if (string.Compare(sReplace, i, "titlecase(", 0, 10, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    cKind = 'T';
                    iSkip = 10;
                }
                else if (string.Compare(sReplace, i, "ucase(", 0, 6, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    cKind = 'U';
                    iSkip = 6;
                }
                else if (string.Compare(sReplace, i, "lcase(", 0, 6, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    cKind = 'L';
                    iSkip = 6;
                }

                if (cKind != '\0')
                {
                    // The matching closing parenthesis.
                    int iDepth = 1;
                    int j = i + iSkip;
                    while (j < sReplace.Length && iDepth > 0)
                    {
                        if (sReplace[j] == '(')
                        {
                            iDepth++;
                        }
                        else if (sReplace[j] == ')')
                        {
                            iDepth--;
                        }
                        if (iDepth > 0)
                        {
                            j++;
                        }
                    }
                    if (iDepth == 0)
                    {
                        string sInner = sReplace.Substring(i + iSkip, j - (i + iSkip));
                        sb.Append(FN_START).Append(cKind).Append(fixRegEx(sInner)).Append(FN_END);
                        i = j + 1;
                        continue;
                    }
                }

                if (sReplace[i] == '\\' && i + 1 < sReplace.Length && (sReplace[i + 1] == 'n' || sReplace[i + 1] == 't'))
                {
                    sb.Append(sReplace[i + 1] == 'n' ? '\n' : '\t');
                    i += 2;
                    continue;
                }
                sb.Append(sReplace[i]);
                i++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fills in the group references of a prepared replacement and applies its case functions.
        /// </summary>
        internal static string ExpandReplacement(Match m, string sPrepared)
        {
            return ApplyCaseFunctions(m.Result(sPrepared));
        }

        /// <summary>
        /// A replacement written into a record as it is, with no groups to fill in: its case
        /// functions applied.
        /// </summary>
        internal string ExpandText(string sReplace)
        {
            return ApplyCaseFunctions(fixRegEx(sReplace));
        }

        internal static string ApplyCaseFunctions(string sText)
        {
            int iEnd = sText.IndexOf(FN_END);
            while (iEnd > -1)
            {
                int iStart = sText.LastIndexOf(FN_START, iEnd);
                if (iStart == -1 || iStart + 1 >= iEnd)
                {
                    sText = sText.Remove(iEnd, 1);
                }
                else
                {
                    char cKind = sText[iStart + 1];
                    string sInner = sText.Substring(iStart + 2, iEnd - iStart - 2);
                    string sNew;
                    switch (cKind)
                    {
                        case 'U':
                            sNew = sInner.ToUpper();
                            break;
                        case 'L':
                            sNew = sInner.ToLower();
                            break;
                        default:
                            sNew = TitleCase(sInner);
                            break;
                    }
                    sText = sText.Substring(0, iStart) + sNew + sText.Substring(iEnd + 1);
                }
                iEnd = sText.IndexOf(FN_END);
            }
            return sText.Replace(FN_START.ToString(), "");
        }

        /// <summary>
        /// The first letter of every word in capitals, the rest in small letters.
        /// </summary>
        internal static string TitleCase(string sText)
        {
            StringBuilder sb = new StringBuilder(sText.Length);
            bool bStart = true;
            foreach (char c in sText)
            {
                if (char.IsLetter(c))
                {
                    sb.Append(bStart ? char.ToUpper(c) : char.ToLower(c));
                    bStart = false;
                }
                else
                {
                    sb.Append(c);
                    bStart = char.IsWhiteSpace(c) || c == '-' || c == '(' || c == '"';
                }
            }
            return sb.ToString();
        }
    }
}

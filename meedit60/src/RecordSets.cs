using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
    /// <summary>
    /// Jobs over whole record sets: reverse the order, remove duplicates, merge two files.
    /// </summary>
    public partial class meedit60
    {
        /// <summary>
        /// 0: write the duplicates to their own file; 1: drop them.
        /// </summary>
        public enum DedupOptions
        {
            SaveDuplicates = 0,
            NoDuplicatesFile = 1
        }

        /// <summary>
        /// The match points of a MARC21 merge.
        /// </summary>
        public struct Merge_Options
        {
            public bool b_ldr6;
            public bool b_ldr7;
            public bool f008_dates;
            public bool f008_lang;
            public bool f008_form;
            public bool f1xx;
            public bool f245_a;
            public bool f245_b;
            public bool f245_c;
            public bool f245_h;
            public bool f245_n;
            public bool f245_p;
            public bool f250_a;
            public bool f260_b;
            public bool f300_a;
            public bool f776_w;
            public bool f001;
            public bool f010_a;
            public bool f019_a;
            public bool f020_a;
            public bool f022_a;
            public bool f035_a;
            public bool f035_z;
            public bool f856_u;
            public bool f086_a;
        }

        /// <summary>
        /// Writes the records of a mnemonic file in reverse order to a new file and returns its
        /// path. bMnemonic: the file is mnemonic text (the only kind read here).
        /// </summary>
        public string ReverseOrder(ref string sFile, bool bMnemonic)
        {
            List<List<string>> records = ReadRecords(sFile);
            records.Reverse();
            return WriteResult(records);
        }

        /// <summary>
        /// Removes duplicate records. sFields lists the match points, "|" between them
        /// ("001|019$a", "020$a", "245$a"): two records are duplicates when they share a value of
        /// any of them (ISBNs and ISSNs compared on their digits, text in small letters without
        /// punctuation; with bFuzzy, text that is iConfidence percent alike). Of a group the first
        /// record is kept, or with sKeepRule "=TAG" the one whose TAG sorts last (the newest 005).
        /// The duplicates go to sDupFile when opt is SaveDuplicates and a path is given. Returns
        /// the path of the file of kept records; iRecCount is how many it holds.
        /// </summary>
        public string DedupRecords(string sSource, string sDupFile, string sFields, string sKeepRule, DedupOptions opt, ref int iRecCount, bool bFuzzy, int iConfidence)
        {
            iRecCount = 0;
            List<List<string>> records = ReadRecords(sSource);
            string[] points = (sFields ?? "").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            string sKeepTag = CleanTag(sKeepRule ?? "");

            // group[i]: the index of the record that heads the group record i belongs to.
            int[] group = new int[records.Count];
            Dictionary<string, int> exact = new Dictionary<string, int>();
            List<KeyValuePair<string, int>> fuzzyKeys = new List<KeyValuePair<string, int>>();
            for (int r = 0; r < records.Count; r++)
            {
                group[r] = r;
                List<string> keys = new List<string>();
                foreach (string sPoint in points)
                {
                    foreach (string sValue in FieldValues(records[r], sPoint))
                    {
                        string sKey = MatchKey(sPoint, sValue);
                        if (sKey.Length > 0)
                        {
                            keys.Add(sKey);
                        }
                    }
                }
                int iFound = -1;
                foreach (string sKey in keys)
                {
                    int iOther;
                    if (exact.TryGetValue(sKey, out iOther))
                    {
                        iFound = iOther;
                        break;
                    }
                }
                if (iFound == -1 && bFuzzy && iConfidence > 0)
                {
                    foreach (string sKey in keys)
                    {
                        foreach (KeyValuePair<string, int> kv in fuzzyKeys)
                        {
                            if (Similarity(sKey, kv.Key) * 100 >= iConfidence)
                            {
                                iFound = kv.Value;
                                break;
                            }
                        }
                        if (iFound > -1)
                        {
                            break;
                        }
                    }
                }
                if (iFound > -1)
                {
                    group[r] = iFound;
                }
                foreach (string sKey in keys)
                {
                    if (!exact.ContainsKey(sKey))
                    {
                        exact.Add(sKey, group[r]);
                        fuzzyKeys.Add(new KeyValuePair<string, int>(sKey, group[r]));
                    }
                }
            }

            // The record kept for each group.
            Dictionary<int, int> keep = new Dictionary<int, int>();
            for (int r = 0; r < records.Count; r++)
            {
                int g = group[r];
                if (!keep.ContainsKey(g))
                {
                    keep.Add(g, r);
                }
                else if (sKeepTag.Length == 3)
                {
                    string sMine = FirstValue(records[r], sKeepTag);
                    string sKept = FirstValue(records[keep[g]], sKeepTag);
                    if (string.CompareOrdinal(sMine, sKept) > 0)
                    {
                        keep[g] = r;
                    }
                }
            }

            List<List<string>> kept = new List<List<string>>();
            List<List<string>> dups = new List<List<string>>();
            for (int r = 0; r < records.Count; r++)
            {
                if (keep[group[r]] == r)
                {
                    kept.Add(records[r]);
                }
                else
                {
                    dups.Add(records[r]);
                    LogChange(r + 1, "", "", "Duplicate record removed");
                }
                RaiseUpdateStatus();
            }
            if (opt == DedupOptions.SaveDuplicates && !string.IsNullOrEmpty(sDupFile))
            {
                WriteRecords(sDupFile, dups);
            }
            iRecCount = kept.Count;
            return WriteResult(kept);
        }

        /// <summary>
        /// The values of a match point in a record: "001" the control field, "020$a" the
        /// subfields, "245" the field's subfield text.
        /// </summary>
        internal static List<string> FieldValues(List<string> record, string sPoint)
        {
            List<string> values = new List<string>();
            sPoint = sPoint.Trim();
            if (sPoint.StartsWith("="))
            {
                sPoint = sPoint.Substring(1);
            }
            if (sPoint.Length < 3)
            {
                return values;
            }
            string sTag = sPoint.Substring(0, 3);
            string sCodes = CodeList(sPoint.Substring(3));
            foreach (string sLine in record)
            {
                string sLineTag = GetTag(sLine);
                if (!TagMatches(sTag, sLineTag))
                {
                    continue;
                }
                if (IsControlTag(sLineTag))
                {
                    values.Add(GetData(sLine));
                    continue;
                }
                DataField objField = DataField.Parse(sLine);
                if (sCodes.Length == 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (KeyValuePair<char, string> sf in objField.Subfields)
                    {
                        sb.Append(sf.Value).Append(' ');
                    }
                    values.Add(sb.ToString().Trim());
                    continue;
                }
                foreach (KeyValuePair<char, string> sf in objField.Subfields)
                {
                    if (sCodes.IndexOf(sf.Key) > -1)
                    {
                        values.Add(sf.Value);
                    }
                }
            }
            return values;
        }

        internal static string FirstValue(List<string> record, string sPoint)
        {
            List<string> values = FieldValues(record, sPoint);
            return values.Count > 0 ? values[0] : "";
        }

        /// <summary>
        /// A value made comparable: ISBN/ISSN (020, 022) their digits and X; control numbers
        /// (001, 019, 035) without prefix spaces; other text in small letters, letters and digits
        /// only, single spaces.
        /// </summary>
        internal static string MatchKey(string sPoint, string sValue)
        {
            string sTag = CleanTag(sPoint);
            if (sTag == "020" || sTag == "022")
            {
                Match m = Regex.Match(sValue, @"[0-9][0-9\-]*[0-9Xx]");
                return m.Success ? sTag + ":" + m.Value.Replace("-", "").ToUpper() : "";
            }
            if (sTag == "001" || sTag == "019" || sTag == "035" || sTag == "010")
            {
                string sKey = Regex.Replace(sValue, @"\s+", "").ToLower();
                // "(OCoLC)ocm12345" and "12345" are the same OCLC number; 001 and 019 share keys.
                sKey = Regex.Replace(sKey, @"^\(ocolc\)(ocm|ocn|on)?", "");
                sKey = Regex.Replace(sKey, @"^(ocm|ocn|on)", "");
                return sKey.Length > 0 ? "cn:" + sKey : "";
            }
            string sText = NormalizeText(sValue);
            return sText.Length > 0 ? sTag + ":" + sText : "";
        }

        internal static string NormalizeText(string sValue)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in sValue.ToLowerInvariant())
            {
                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                }
                else if (sb.Length > 0 && sb[sb.Length - 1] != ' ')
                {
                    sb.Append(' ');
                }
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// How alike two strings are, 0 to 1 (1 - edit distance / longer length).
        /// </summary>
        internal static double Similarity(string a, string b)
        {
            if (a == b)
            {
                return 1;
            }
            if (a.Length == 0 || b.Length == 0)
            {
                return 0;
            }
            int[] prev = new int[b.Length + 1];
            int[] cur = new int[b.Length + 1];
            for (int j = 0; j <= b.Length; j++)
            {
                prev[j] = j;
            }
            for (int i = 1; i <= a.Length; i++)
            {
                cur[0] = i;
                for (int j = 1; j <= b.Length; j++)
                {
                    int iCost = a[i - 1] == b[j - 1] ? 0 : 1;
                    cur[j] = Math.Min(Math.Min(cur[j - 1] + 1, prev[j] + 1), prev[j - 1] + iCost);
                }
                int[] t = prev;
                prev = cur;
                cur = t;
            }
            return 1.0 - (double)prev[b.Length] / Math.Max(a.Length, b.Length);
        }

        /// <summary>
        /// Merges the records of sMergeFile into the matching records of sSource and writes the
        /// result to sOutput. sMethod "=marc21": records match on a shared control number (001,
        /// 019$a, 035$a), LCCN (010$a), ISBN (020$a) or ISSN (022$a), or on a title (245$a$b$n$p)
        /// at least dConfidence alike with the same 008 date; sFieldNames (when given, e.g.
        /// "020$a" or "001|035$a") replaces those match points. A matched record gets the fields
        /// of the merge record that it lacks (with bUnique, a field is skipped when the record
        /// already has the same one; without, only the tags it does not have are added); tags in
        /// sIgnoreFields (comma list) are never merged; with bOverlayExisting the merge record's
        /// fields replace those of the same tag. Records are kept in source order; unmatched merge
        /// records are not added. Raises UpdateStatus once per source record. Returns the number
        /// of records merged, -1 on failure.
        /// </summary>
        public int Merge_MARC21_Records(string sSource, string sOutput, string sMergeFile, string sMethod, int iPosition, string sIgnoreFields, bool bUnique, string sFieldNames, double dConfidence, bool bOverlayExisting)
        {
            try
            {
                List<List<string>> source = ReadRecords(sSource);
                List<List<string>> merge = ReadRecords(sMergeFile);
                List<string> ignore = new List<string>();
                foreach (string s in (sIgnoreFields ?? "").Split(new char[] { ',', ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (s.Trim().Length > 0)
                    {
                        ignore.Add(CleanTag(s.Trim()));
                    }
                }
                if (dConfidence > 1)
                {
                    dConfidence = dConfidence / 100.0;
                }

                string[] points;
                bool bTitles = false;
                if (!string.IsNullOrEmpty(sFieldNames))
                {
                    points = sFieldNames.Split(new char[] { '|', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    points = new string[] { "001", "019$a", "035$a", "010$a", "020$a", "022$a" };
                    bTitles = (sMethod ?? "=marc21").ToLower().IndexOf("marc21") > -1;
                }

                // Index of the merge records by their keys.
                Dictionary<string, int> index = new Dictionary<string, int>();
                for (int m = 0; m < merge.Count; m++)
                {
                    foreach (string sPoint in points)
                    {
                        foreach (string sValue in FieldValues(merge[m], sPoint.Trim()))
                        {
                            string sKey = MatchKey(sPoint, sValue);
                            if (sKey.Length > 0 && !index.ContainsKey(sKey))
                            {
                                index.Add(sKey, m);
                            }
                        }
                    }
                }

                int iMerged = 0;
                for (int r = 0; r < source.Count; r++)
                {
                    List<string> record = source[r];
                    int iMatch = -1;
                    foreach (string sPoint in points)
                    {
                        foreach (string sValue in FieldValues(record, sPoint.Trim()))
                        {
                            string sKey = MatchKey(sPoint, sValue);
                            if (sKey.Length > 0 && index.TryGetValue(sKey, out iMatch))
                            {
                                break;
                            }
                            iMatch = -1;
                        }
                        if (iMatch > -1)
                        {
                            break;
                        }
                    }
                    if (iMatch == -1 && bTitles)
                    {
                        iMatch = TitleMatch(record, merge, dConfidence);
                    }
                    if (iMatch > -1)
                    {
                        if (MergeInto(record, merge[iMatch], ignore, bUnique, bOverlayExisting, r + 1))
                        {
                            iMerged++;
                        }
                    }
                    RaiseUpdateStatus();
                }
                WriteRecords(sOutput, source);
                return iMerged;
            }
            catch
            {
                return -1;
            }
        }

        private static string TitleKey(List<string> record)
        {
            foreach (string sLine in record)
            {
                if (GetTag(sLine) == "245")
                {
                    DataField objField = DataField.Parse(sLine);
                    StringBuilder sb = new StringBuilder();
                    foreach (KeyValuePair<char, string> sf in objField.Subfields)
                    {
                        if ("abnp".IndexOf(sf.Key) > -1)
                        {
                            sb.Append(sf.Value).Append(' ');
                        }
                    }
                    return NormalizeText(sb.ToString());
                }
            }
            return "";
        }

        private static string DateKey(List<string> record)
        {
            string s008 = FirstValue(record, "008");
            return s008.Length >= 11 ? s008.Substring(7, 4) : "";
        }

        private static int TitleMatch(List<string> record, List<List<string>> merge, double dConfidence)
        {
            string sTitle = TitleKey(record);
            if (sTitle.Length == 0)
            {
                return -1;
            }
            string sDate = DateKey(record);
            for (int m = 0; m < merge.Count; m++)
            {
                string sOther = TitleKey(merge[m]);
                if (sOther.Length == 0)
                {
                    continue;
                }
                string sOtherDate = DateKey(merge[m]);
                if (sDate.Length > 0 && sOtherDate.Length > 0 && sDate != sOtherDate)
                {
                    continue;
                }
                if (Similarity(sTitle, sOther) >= dConfidence)
                {
                    return m;
                }
            }
            return -1;
        }

        private bool MergeInto(List<string> record, List<string> from, List<string> ignore, bool bUnique, bool bOverlay, int iRecord)
        {
            bool bChanged = false;
            List<string> ownTags = new List<string>();
            foreach (string sLine in record)
            {
                ownTags.Add(GetTag(sLine));
            }
            List<string> overlaid = new List<string>();
            foreach (string sLine in from)
            {
                string sTag = GetTag(sLine);
                if (sTag.Length != 3 || sTag == "LDR" || sTag == "001" || sTag == "005" || ignore.Contains(sTag))
                {
                    continue;
                }
                if (bOverlay && ownTags.Contains(sTag))
                {
                    if (!overlaid.Contains(sTag))
                    {
                        overlaid.Add(sTag);
                        record.RemoveAll(delegate (string s) { return GetTag(s) == sTag; });
                    }
                }
                else if (record.Contains(sLine))
                {
                    continue;
                }
                else if (!bUnique && ownTags.Contains(sTag))
                {
                    continue;
                }
                record.Insert(InsertPosition(record, sTag, false), sLine);
                LogChange(iRecord, "", sLine, "Merge");
                bChanged = true;
            }
            return bChanged;
        }
    }
}

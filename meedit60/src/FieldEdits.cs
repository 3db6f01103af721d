using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
    /// <summary>
    /// Whole-field edits of the batch edit tools: add, delete, copy, edit field data, edit
    /// indicators and swap subfield data between fields. Each reads the mnemonic file, leaves it
    /// as it is (the undo copy) and returns the path of a new file with the change made.
    /// </summary>
    public partial class meedit60
    {
        /// <summary>
        /// Adds a field ("=500  \\$aNote") to every record. iOption: 0 in tag order after the
        /// fields of the same tag; 100 before the fields of the same tag; 101 only if the record has
        /// no field of that tag; 105 last in the record; 106 only if the record holds sCondition
        /// (a regular expression when written "/.../", otherwise text in any case); 108 only if
        /// the record has no identical field.
        /// </summary>
        public string AddField(ref string sFile, ref string sField, int iOption, string sCondition, ref int iCount)
        {
            iCount = 0;
            string sNewLine = sField.TrimEnd('\r', '\n');
            string sTag = GetTag(sNewLine);
            if (sTag.Length != 3)
            {
                return "";
            }
            List<List<string>> records = ReadRecords(sFile);
            for (int r = 0; r < records.Count; r++)
            {
                List<string> record = records[r];
                bool bHasTag = false;
                bool bHasSame = false;
                foreach (string sLine in record)
                {
                    if (GetTag(sLine) == sTag)
                    {
                        bHasTag = true;
                        if (sLine == sNewLine)
                        {
                            bHasSame = true;
                        }
                    }
                }

                if (iOption == 101 && bHasTag)
                {
                    continue;
                }
                if (iOption == 108 && bHasSame)
                {
                    continue;
                }
                if (iOption == 106)
                {
                    if (!RecordHas(record, sCondition))
                    {
                        continue;
                    }
                }

                int iPos = record.Count;
                if (iOption != 105)
                {
                    iPos = InsertPosition(record, sTag, iOption == 100);
                }
                record.Insert(iPos, sNewLine);
                iCount++;
                LogChange(r + 1, "", sNewLine, "Add Field");
            }
            return WriteResult(records);
        }

        public string AddField(ref string sFile, ref string sField, int iOption, ref int iCount)
        {
            return AddField(ref sFile, ref sField, iOption, "", ref iCount);
        }

        private static bool RecordHas(List<string> record, string sCondition)
        {
            if (string.IsNullOrEmpty(sCondition))
            {
                return true;
            }
            string sText = RecordText(record);
            if (sCondition.Length > 1 && sCondition.StartsWith("/") && sCondition.EndsWith("/"))
            {
                return Regex.IsMatch(sText, sCondition.Substring(1, sCondition.Length - 2), RegexOptions.Multiline);
            }
            return sText.IndexOf(sCondition, StringComparison.OrdinalIgnoreCase) > -1;
        }

        /// <summary>
        /// Where a field of sTag goes in tag order: after the last field whose tag sorts at or
        /// before it, or with bBefore before the first field of the same or a later tag. The
        /// leader always stays first.
        /// </summary>
        private static int InsertPosition(List<string> record, string sTag, bool bBefore)
        {
            string sKey = SortKey(sTag);
            int iPos = 0;
            for (int i = 0; i < record.Count; i++)
            {
                string sLineTag = GetTag(record[i]);
                if (sLineTag.Length != 3)
                {
                    continue;
                }
                int iCmp = string.CompareOrdinal(SortKey(sLineTag), sKey);
                if (sLineTag == "LDR" || iCmp < 0 || (iCmp == 0 && !bBefore))
                {
                    iPos = i + 1;
                }
                else if (bBefore)
                {
                    break;
                }
            }
            return iPos;
        }

        private static string SortKey(string sTag)
        {
            if (sTag.ToUpper() == "LDR")
            {
                return "000";
            }
            return sTag.ToUpper();
        }

        /// <summary>
        /// Deletes the fields of a tag. With sData, only the fields whose data holds it (iCompare
        /// 0 match case, 1 any case, 2 regular expression); with bRemoveIfNoMatch, only those that
        /// do not; with bRemoveDuplicates, the repeats of a field already in the record. iCount is
        /// the number of fields deleted.
        /// </summary>
        public string DeleteField(ref string sFile, ref string sField, ref string sData, int iCompare, bool bRemoveDuplicates, bool bRemoveIfNoMatch, ref int iCount)
        {
            iCount = 0;
            List<List<string>> records = ReadRecords(sFile);
            for (int r = 0; r < records.Count; r++)
            {
                List<string> record = records[r];
                List<string> kept = new List<string>();
                List<string> seen = new List<string>();
                foreach (string sLine in record)
                {
                    string sTag = GetTag(sLine);
                    bool bDelete = false;
                    if (TagMatches(sField, sTag))
                    {
                        string sLineData = GetData(sLine);
                        if (bRemoveDuplicates)
                        {
                            bDelete = seen.Contains(sLine) && TextMatches(sLineData, sData, iCompare);
                            seen.Add(sLine);
                        }
                        else if (bRemoveIfNoMatch)
                        {
                            bDelete = !TextMatches(sLineData, sData, iCompare);
                        }
                        else
                        {
                            bDelete = TextMatches(sLineData, sData, iCompare);
                        }
                    }
                    if (bDelete)
                    {
                        iCount++;
                        LogChange(r + 1, sLine, "", "Delete Field");
                    }
                    else
                    {
                        kept.Add(sLine);
                    }
                }
                records[r] = kept;
            }
            return WriteResult(records);
        }

        /// <summary>
        /// Deletes the fields of a tag whose data holds any of the values listed one a line in
        /// sListFile.
        /// </summary>
        public string DeleteFieldBatch(ref string sFile, ref string sField, ref string sListFile, int iCompare, ref int iCount)
        {
            iCount = 0;
            List<string> values = ReadLines(sListFile).FindAll(delegate (string sLine) { return sLine.Trim().Length > 0; });
            List<List<string>> records = ReadRecords(sFile);
            if (values.Count == 0)
            {
                return WriteResult(records);
            }
            for (int r = 0; r < records.Count; r++)
            {
                List<string> kept = new List<string>();
                foreach (string sLine in records[r])
                {
                    bool bDelete = false;
                    if (TagMatches(sField, GetTag(sLine)))
                    {
                        foreach (string sValue in values)
                        {
                            if (TextMatches(GetData(sLine), sValue, iCompare))
                            {
                                bDelete = true;
                                break;
                            }
                        }
                    }
                    if (bDelete)
                    {
                        iCount++;
                        LogChange(r + 1, sLine, "", "Delete Field");
                    }
                    else
                    {
                        kept.Add(sLine);
                    }
                }
                records[r] = kept;
            }
            return WriteResult(records);
        }

        /// <summary>
        /// Copies each field of the source tag into a new field of the destination tag (same
        /// indicators and data), put in tag order. sCopyFields: "=src", "=dest", "true" to delete
        /// the source, "true" when sCopyFields[4] is a regular expression the source data must
        /// match. With sFindWhat, only fields holding that text (any case) are copied. iCount is
        /// the number of fields copied.
        /// </summary>
        public string Copy_Fields(ref string sFile, ref string[] sCopyFields, ref string sFindWhat, ref int iCount)
        {
            iCount = 0;
            string sSource = CleanTag(sCopyFields[0]);
            string sDest = CleanTag(sCopyFields[1]);
            bool bDelete = sCopyFields.Length > 2 && string.Equals(sCopyFields[2], "true", StringComparison.OrdinalIgnoreCase);
            bool bRegex = sCopyFields.Length > 3 && string.Equals(sCopyFields[3], "true", StringComparison.OrdinalIgnoreCase);
            string sRegex = sCopyFields.Length > 4 ? sCopyFields[4] : "";
            List<List<string>> records = ReadRecords(sFile);
            for (int r = 0; r < records.Count; r++)
            {
                List<string> record = records[r];
                List<string> copies = new List<string>();
                List<string> kept = new List<string>();
                foreach (string sLine in record)
                {
                    string sTag = GetTag(sLine);
                    if (TagMatches(sSource, sTag))
                    {
                        string sData = GetData(sLine);
                        bool bCopy = TextMatches(sData, sFindWhat, 1);
                        if (bCopy && bRegex && !string.IsNullOrEmpty(sRegex))
                        {
                            bCopy = Regex.IsMatch(sData, sRegex);
                        }
                        if (bCopy)
                        {
                            string sNewData = sData;
                            // A control field copied into a data field becomes its $a.
                            if (IsControlTag(sTag) && !IsControlTag(sDest))
                            {
                                sNewData = "\\\\$a" + sData;
                            }
                            else if (!IsControlTag(sTag) && IsControlTag(sDest))
                            {
                                DataField objField = DataField.Parse(sLine);
                                StringBuilder sb = new StringBuilder();
                                foreach (KeyValuePair<char, string> sf in objField.Subfields)
                                {
                                    sb.Append(sf.Value);
                                }
                                sNewData = sb.ToString();
                            }
                            copies.Add(MakeLine(sDest, sNewData));
                            if (bDelete)
                            {
                                LogChange(r + 1, sLine, "", "Copy Field: source deleted");
                                continue;
                            }
                        }
                    }
                    kept.Add(sLine);
                }
                foreach (string sCopy in copies)
                {
                    kept.Insert(InsertPosition(kept, sDest, false), sCopy);
                    iCount++;
                    LogChange(r + 1, "", sCopy, "Copy Field");
                }
                records[r] = kept;
            }
            return WriteResult(records);
        }

        /// <summary>
        /// Find and replace in the data of one field. sField is the tag ("245"), or for the leader
        /// and control fields the tag and a position, "008|7:2" (start:length, 0-based): then only
        /// those characters are compared and replaced. iCompare: 0 match case, 1 any case,
        /// 2 regular expression. Returns the new file, or "" when nothing could be read.
        /// </summary>
        public string Edit_Field(ref string sFile, ref string sField, ref string sFind, ref string sReplace, int iCompare, ref int iCount)
        {
            iCount = 0;
            string sTagPart = sField;
            int iStart = -1;
            int iLength = 0;
            int iBar = sField.IndexOf('|');
            if (iBar > -1)
            {
                sTagPart = sField.Substring(0, iBar);
                if (!ParsePosition(sField.Substring(iBar + 1), out iStart, out iLength))
                {
                    iStart = -1;
                }
            }
            if (!File.Exists(sFile))
            {
                return "";
            }
            List<List<string>> records = ReadRecords(sFile);
            for (int r = 0; r < records.Count; r++)
            {
                List<string> record = records[r];
                for (int i = 0; i < record.Count; i++)
                {
                    string sLine = record[i];
                    string sTag = GetTag(sLine);
                    if (!TagMatches(sTagPart, sTag))
                    {
                        continue;
                    }
                    string sData = GetData(sLine);
                    string sNewData;
                    int iHits = 0;
                    if (iStart > -1)
                    {
                        string sPadded = sData.Length < iStart + iLength ? sData.PadRight(iStart + iLength, BlankChar(sTag, sData)) : sData;
                        string sSpan = sPadded.Substring(iStart, iLength);
                        string sNewSpan;
                        if (string.IsNullOrEmpty(sFind))
                        {
                            sNewSpan = sReplace;
                            if (sNewSpan != sSpan)
                            {
                                iHits++;
                            }
                        }
                        else
                        {
                            sNewSpan = ReplaceText(sSpan, sFind, sReplace, iCompare, ref iHits);
                        }
                        sNewData = sPadded.Substring(0, iStart) + sNewSpan + sPadded.Substring(iStart + iLength);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(sFind))
                        {
                            continue;
                        }
                        sNewData = ReplaceText(sData, sFind, sReplace, iCompare, ref iHits);
                    }
                    if (iHits > 0 && sNewData != sData)
                    {
                        string sNewLine = MakeLine(sTag, sNewData);
                        LogChange(r + 1, sLine, sNewLine, "Edit Field");
                        record[i] = sNewLine;
                        iCount++;
                    }
                }
            }
            return WriteResult(records);
        }

        /// <summary>
        /// "7:2" (start and length), "6-7" (first and last) or "6" (one character), 0-based.
        /// </summary>
        internal static bool ParsePosition(string sPosition, out int iStart, out int iLength)
        {
            iStart = -1;
            iLength = 0;
            if (sPosition == null)
            {
                return false;
            }
            sPosition = sPosition.Trim();
            int a, b;
            if (sPosition.IndexOf(':') > -1)
            {
                string[] parts = sPosition.Split(':');
                if (int.TryParse(parts[0], out a) && int.TryParse(parts[1], out b) && a >= 0 && b > 0)
                {
                    iStart = a;
                    iLength = b;
                    return true;
                }
                return false;
            }
            if (sPosition.IndexOf('-') > 0)
            {
                string[] parts = sPosition.Split('-');
                if (int.TryParse(parts[0], out a) && int.TryParse(parts[1], out b) && a >= 0 && b >= a)
                {
                    iStart = a;
                    iLength = b - a + 1;
                    return true;
                }
                return false;
            }
            if (int.TryParse(sPosition, out a) && a >= 0)
            {
                iStart = a;
                iLength = 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the indicators of the fields of a tag. sField: "=tag", the indicators to match
        /// ("" or "*" any; "*" or "?" in one place any; "\" or a space a blank), text the field
        /// must hold (any case; "" any), the new indicators ("*" in one place keeps it).
        /// </summary>
        public string Change_Indicators(ref string sFile, ref string[] sField, ref int iCount)
        {
            iCount = 0;
            string sTag = sField[0];
            string sMatch = Item(sField, 1);
            string sFindData = Item(sField, 2);
            string sNew = Item(sField, 3);
            sNew = sNew.Replace(' ', '\\').PadRight(2, '*').Substring(0, 2);
            List<List<string>> records = ReadRecords(sFile);
            for (int r = 0; r < records.Count; r++)
            {
                List<string> record = records[r];
                for (int i = 0; i < record.Count; i++)
                {
                    string sLine = record[i];
                    string sLineTag = GetTag(sLine);
                    if (!TagMatches(sTag, sLineTag) || IsControlTag(sLineTag))
                    {
                        continue;
                    }
                    string sData = GetData(sLine).PadRight(2, '\\');
                    string sInd = sData.Substring(0, 2);
                    if (!IndicatorsMatch(sMatch, sInd))
                    {
                        continue;
                    }
                    if (!TextMatches(sData.Substring(2), sFindData, 1))
                    {
                        continue;
                    }
                    char[] newInd = sInd.ToCharArray();
                    for (int k = 0; k < 2; k++)
                    {
                        if (sNew[k] != '*' && sNew[k] != '?')
                        {
                            newInd[k] = sNew[k];
                        }
                    }
                    string sNewInd = new string(newInd);
                    if (sNewInd != sInd)
                    {
                        string sNewLine = MakeLine(sLineTag, sNewInd + sData.Substring(2));
                        LogChange(r + 1, sLine, sNewLine, "Edit Indicators");
                        record[i] = sNewLine;
                        iCount++;
                    }
                }
            }
            return WriteResult(records);
        }

        internal static bool IndicatorsMatch(string sPattern, string sInd)
        {
            if (string.IsNullOrEmpty(sPattern) || sPattern == "*" || sPattern == "**")
            {
                return true;
            }
            sPattern = sPattern.Replace(' ', '\\').PadRight(2, '*');
            for (int k = 0; k < 2; k++)
            {
                char p = sPattern[k];
                if (p == '*' || p == '?')
                {
                    continue;
                }
                if (p != sInd[k])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Moves (or copies) subfields from the fields of one tag into the fields of another.
        /// sFieldOne: tag, indicators to match ("**" any), subfield codes to take ("" all), text the
        /// field must hold, "0" when every listed subfield must be present ("1": any of them).
        /// sFieldTwo: tag, indicators of a new field ("" the source's), subfield codes the taken
        /// subfields get in turn ("" keep theirs), text the taken data must hold, "true" when that
        /// text is a regular expression. iOptions: [0] 1 copy (leave the source), [1] 0 new field,
        /// 1 add to the existing field, 2 add to the existing field or make a new one, [2] 1 sort
        /// the subfields of the changed field, [3] 1 only the first source field per record.
        /// iCount is the number of swaps.
        /// </summary>
        public string Swap_Fields(ref string sFile, ref string[] sFieldOne, ref string[] sFieldTwo, ref int[] iOptions, ref int iCount)
        {
            iCount = 0;
            string sTagOne = CleanTag(sFieldOne[0]);
            string sIndOne = sFieldOne.Length > 1 && sFieldOne[1] != null ? sFieldOne[1] : "**";
            string sCodesOne = CodeList(sFieldOne.Length > 2 ? sFieldOne[2] : "");
            string sFindOne = sFieldOne.Length > 3 ? sFieldOne[3] : "";
            bool bMatchAll = sFieldOne.Length > 4 && sFieldOne[4] == "0";

            string sTagTwo = CleanTag(sFieldTwo[0]);
            string sIndTwo = Item(sFieldTwo, 1);
            string sCodesTwo = CodeList(sFieldTwo.Length > 2 ? sFieldTwo[2] : "");
            string sFindTwo = sFieldTwo.Length > 3 ? sFieldTwo[3] : "";
            bool bRegexTwo = sFieldTwo.Length > 4 && string.Equals(sFieldTwo[4], "true", StringComparison.OrdinalIgnoreCase);

            bool bCopy = iOptions.Length > 0 && iOptions[0] == 1;
            int iAddMode = iOptions.Length > 1 ? iOptions[1] : 0;
            bool bSort = iOptions.Length > 2 && iOptions[2] == 1;
            bool bOnce = iOptions.Length > 3 && iOptions[3] == 1;

            List<List<string>> records = ReadRecords(sFile);
            for (int r = 0; r < records.Count; r++)
            {
                List<string> record = records[r];
                List<string> newFields = new List<string>();
                for (int i = 0; i < record.Count; i++)
                {
                    string sLine = record[i];
                    if (GetTag(sLine) != sTagOne || IsControlTag(sTagOne))
                    {
                        continue;
                    }
                    DataField objField = DataField.Parse(sLine);
                    if (!IndicatorsMatch(sIndOne, objField.Indicators))
                    {
                        continue;
                    }
                    if (!TextMatches(objField.SubfieldText(), sFindOne, 1))
                    {
                        continue;
                    }
                    if (bMatchAll && sCodesOne.Length > 0)
                    {
                        bool bAll = true;
                        foreach (char c in sCodesOne)
                        {
                            if (objField.First(c) == null)
                            {
                                bAll = false;
                            }
                        }
                        if (!bAll)
                        {
                            continue;
                        }
                    }

                    List<KeyValuePair<char, string>> taken = new List<KeyValuePair<char, string>>();
                    List<KeyValuePair<char, string>> left = new List<KeyValuePair<char, string>>();
                    foreach (KeyValuePair<char, string> sf in objField.Subfields)
                    {
                        bool bTake = sCodesOne.Length == 0 || sCodesOne.IndexOf(sf.Key) > -1;
                        if (bTake && !string.IsNullOrEmpty(sFindTwo))
                        {
                            bTake = bRegexTwo ? Regex.IsMatch(sf.Value, sFindTwo) : sf.Value.IndexOf(sFindTwo, StringComparison.OrdinalIgnoreCase) > -1;
                        }
                        if (bTake)
                        {
                            taken.Add(sf);
                        }
                        else
                        {
                            left.Add(sf);
                        }
                    }
                    if (taken.Count == 0)
                    {
                        continue;
                    }
                    // The codes the data gets in the destination.
                    for (int k = 0; k < taken.Count && sCodesTwo.Length > 0; k++)
                    {
                        char cCode = sCodesTwo[Math.Min(k, sCodesTwo.Length - 1)];
                        taken[k] = new KeyValuePair<char, string>(cCode, taken[k].Value);
                    }

                    bool bDone = false;
                    if (iAddMode == 1 || iAddMode == 2)
                    {
                        for (int j = 0; j < record.Count; j++)
                        {
                            if (j != i && GetTag(record[j]) == sTagTwo)
                            {
                                DataField objDest = DataField.Parse(record[j]);
                                objDest.Subfields.AddRange(taken);
                                if (bSort)
                                {
                                    SortSubfields(objDest.Subfields);
                                }
                                LogChange(r + 1, record[j], objDest.ToLine(), "Swap Field");
                                record[j] = objDest.ToLine();
                                bDone = true;
                                break;
                            }
                        }
                    }
                    if (!bDone && iAddMode != 1)
                    {
                        DataField objNew = new DataField();
                        objNew.Tag = sTagTwo;
                        objNew.Indicators = sIndTwo.Trim().Length == 0 ? objField.Indicators : sIndTwo.Replace(' ', '\\').PadRight(2, '\\').Substring(0, 2);
                        objNew.Subfields.AddRange(taken);
                        if (bSort)
                        {
                            SortSubfields(objNew.Subfields);
                        }
                        newFields.Add(objNew.ToLine());
                        LogChange(r + 1, "", objNew.ToLine(), "Swap Field");
                        bDone = true;
                    }
                    if (!bDone)
                    {
                        continue;
                    }
                    iCount++;
                    if (!bCopy)
                    {
                        if (left.Count == 0)
                        {
                            LogChange(r + 1, sLine, "", "Swap Field: source removed");
                            record.RemoveAt(i);
                            i--;
                        }
                        else
                        {
                            objField.Subfields = left;
                            record[i] = objField.ToLine();
                        }
                    }
                    if (bOnce)
                    {
                        break;
                    }
                }
                foreach (string sNew in newFields)
                {
                    record.Insert(InsertPosition(record, sTagTwo, false), sNew);
                }
            }
            return WriteResult(records);
        }

        /// <summary>
        /// Subfield codes as the user writes them: "a", "abc", "a,b", "$a$b".
        /// </summary>
        internal static string CodeList(string sCodes)
        {
            if (sCodes == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            foreach (char c in sCodes)
            {
                if (c != '$' && c != ',' && c != ';' && c != ' ' && c != '|')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        internal static void SortSubfields(List<KeyValuePair<char, string>> subfields)
        {
            // Stable: subfields with the same code keep their order.
            List<KeyValuePair<char, string>> sorted = new List<KeyValuePair<char, string>>(System.Linq.Enumerable.OrderBy(subfields, delegate (KeyValuePair<char, string> kv) { return kv.Key; }));
            subfields.Clear();
            subfields.AddRange(sorted);
        }
    }
}

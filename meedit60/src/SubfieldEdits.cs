/*
 * Runs batch edits on the subfields of data fields and on leader or control-field character
 * positions. Each public method resets iCount, reads every record of sFile with ReadRecords and
 * checks each line's tag with TagMatches. For a data field it parses the line with
 * DataField.Parse, changes the subfield list and rebuilds the line with ToLine. Each changed line
 * is logged through LogChange with a 1-based record number and replaced in its record. Every
 * return path writes the whole record set with WriteResult and returns that new file's path, so
 * sFile itself is only read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
    /// <summary>
    /// Subfield edits of the batch edit tools (and the editor's change-case commands): replace,
    /// add, move and remove subfield data; the leader and control fields by position. Each leaves
    /// the file it reads as it is (the undo copy) and returns the path of a new file.
    /// </summary>
    public partial class meedit60
    {
        /// <summary>
        /// sField: "=tag", subfield code(s) ("*" any), find, replace. iType[0]: 0 replace the find
        /// text in the subfield (the whole subfield when find is empty); 101 add "$code" + replace
        /// to the fields that lack the subfield; 102 add it to every field; for 101 and 102 a find
        /// text is a condition the field must hold. iType[1]: 0 match case, 1 any case,
        /// 2 regular expression, run on the code and the data together ("aTitle"), as the
        /// change-case patterns "(.)(.*)" -> "$1ucase($+)" expect. iCount is the number of changes.
        /// </summary>
        public string Edit_Subfield(ref string sFile, ref string[] sField, ref int[] iType, ref int iCount)
        {
            // Reset first so the caller gets only this run's count, which is one per changed field
            // line, not one per replacement.
            iCount = 0;
            string sTag = sField[0];
            string sCodes = CodeList(sField[1]);
            string sFind = Item(sField, 2);
            string sReplace = Item(sField, 3);
            // A missing mode means replace (0), and a missing compare mode means any case (1).
            int iMode = iType.Length > 0 ? iType[0] : 0;
            int iCompare = iType.Length > 1 ? iType[1] : 1;

            List<List<string>> records = ReadRecords(sFile);
            for (int r = 0; r < records.Count; r++)
            {
                List<string> record = records[r];
                for (int i = 0; i < record.Count; i++)
                {
                    string sLine = record[i];
                    string sLineTag = GetTag(sLine);
                    // Control fields have no subfields, so they are skipped even when the pattern
                    // matches them: "0xx" matches "008" through the wildcards, but IsControlTag
                    // then excludes it.
                    if (!TagMatches(sTag, sLineTag) || IsControlTag(sLineTag))
                    {
                        continue;
                    }
                    DataField objField = DataField.Parse(sLine);
                    bool bChanged = false;
                    if (iMode == 101 || iMode == 102)
                    {
                        // For adds, an empty code list skips every field. The condition is tested
                        // on the whole subfield text, for example "$aTitle$bSub". Mode 2 keeps the
                        // regular expression and every other mode, match case included, is tested
                        // ignoring case. An empty find passes every field.
                        if (sCodes.Length == 0 || !TextMatches(objField.SubfieldText(), sFind, iCompare == 2 ? 2 : 1))
                        {
                            continue;
                        }
                        // Only the first listed code is added; any further codes in the list are
                        // ignored for adds.
                        char cCode = sCodes[0];
                        // Mode 101 looks for the code anywhere in the field, so a field holding it
                        // at any position is left alone.
                        if (iMode == 101 && objField.First(cCode) != null)
                        {
                            continue;
                        }
                        // The new subfield always goes at the end of the field. In regex mode the
                        // replace text is first passed through ExpandText.
                        objField.Subfields.Add(new KeyValuePair<char, string>(cCode, iCompare == 2 ? ExpandText(sReplace) : sReplace));
                        bChanged = true;
                    }
                    else
                    {
                        for (int k = 0; k < objField.Subfields.Count; k++)
                        {
                            KeyValuePair<char, string> sf = objField.Subfields[k];
                            if (!CodeMatches(sCodes, sf.Key))
                            {
                                continue;
                            }
                            int iHits = 0;
                            if (iCompare == 2)
                            {
                                // In regex mode the pattern sees the code and data together, for
                                // example "aTitle". The first character of the result becomes the
                                // code and the rest the value, so a replacement can also change
                                // the code.
                                string sWhole = sf.Key.ToString() + sf.Value;
                                string sNew = ReplaceText(sWhole, sFind, sReplace, 2, ref iHits);
                                // An empty result would leave no code to keep, so the subfield is
                                // then left unchanged.
                                if (iHits > 0 && sNew != sWhole && sNew.Length > 0)
                                {
                                    objField.Subfields[k] = new KeyValuePair<char, string>(sNew[0], sNew.Substring(1));
                                    bChanged = true;
                                }
                            }
                            else
                            {
                                string sNew = ReplaceText(sf.Value, sFind, sReplace, iCompare, ref iHits);
                                // A hit that writes back the same text, such as replacing "a" with
                                // "a", does not count as a change.
                                if (iHits > 0 && sNew != sf.Value)
                                {
                                    objField.Subfields[k] = new KeyValuePair<char, string>(sf.Key, sNew);
                                    bChanged = true;
                                }
                            }
                        }
                    }
                    // One count and one log line per changed field, whatever the number of
                    // subfields changed in it.
                    if (bChanged)
                    {
                        string sNewLine = objField.ToLine();
                        LogChange(r + 1, sLine, sNewLine, "Edit Subfield");
                        record[i] = sNewLine;
                        iCount++;
                    }
                }
            }
            return WriteResult(records);
        }

        /// <summary>
        /// The leader or a control field by position. sField: "=LDR" or "=008", the position
        /// ("6", "6-7" or "7:2", 0-based), the text those characters must be ("" any; a regular
        /// expression when written "/.../"), the new characters.
        /// </summary>
        public string Edit_ControlField(ref string sFile, ref string[] sField, ref int iCount)
        {
            iCount = 0;
            string sTag = sField[0];
            int iStart, iLength;
            List<List<string>> records = ReadRecords(sFile);
            // An unreadable position gives an unchanged copy of the records and a count of 0.
            if (!ParsePosition(sField[1], out iStart, out iLength))
            {
                return WriteResult(records);
            }
            string sFind = Item(sField, 2);
            string sReplace = Item(sField, 3);
            for (int r = 0; r < records.Count; r++)
            {
                List<string> record = records[r];
                for (int i = 0; i < record.Count; i++)
                {
                    string sLine = record[i];
                    string sLineTag = GetTag(sLine);
                    // There is no control-tag check here, so any line whose tag matches is edited
                    // by character position in its data.
                    if (!TagMatches(sTag, sLineTag))
                    {
                        continue;
                    }
                    string sData = GetData(sLine);
                    // Short data is padded so the span exists: with iStart 35 and iLength 3, a
                    // 30-character 008 is padded to 38 with the field's blank character.
                    if (sData.Length < iStart + iLength)
                    {
                        sData = sData.PadRight(iStart + iLength, BlankChar(sLineTag, sData));
                    }
                    string sSpan = sData.Substring(iStart, iLength);
                    bool bMatch;
                    if (sFind.Length == 0)
                    {
                        bMatch = true;
                    }
                    else if (sFind.Length > 1 && sFind.StartsWith("/") && sFind.EndsWith("/"))
                    {
                        bMatch = Regex.IsMatch(sSpan, sFind.Substring(1, sFind.Length - 2));
                    }
                    else
                    {
                        // A plain find is compared with "\" turned into spaces and also as
                        // written. This way "\\" matches two blanks in a leader that uses either
                        // spaces or backslashes.
                        bMatch = sSpan == sFind.Replace('\\', ' ') || sSpan == sFind;
                    }
                    if (!bMatch)
                    {
                        continue;
                    }
                    // The replacement is spliced in at its own length. Replacing a 1-character
                    // span with "ab" therefore shifts every later position by one.
                    string sNewData = sData.Substring(0, iStart) + ApplyCaseFunctions(sReplace) + sData.Substring(iStart + iLength);
                    // The comparison is with the unpadded data, so a line that only gained padding
                    // also counts as changed.
                    if (sNewData != GetData(sLine))
                    {
                        string sNewLine = MakeLine(sLineTag, sNewData);
                        LogChange(r + 1, sLine, sNewLine, "Edit Control Field");
                        record[i] = sNewLine;
                        iCount++;
                    }
                }
            }
            return WriteResult(records);
        }

        /// <summary>
        /// Moves subfield data (iType[0] 103). For a data field, sField: "=tag", the subfield to
        /// take from, the text to move (iType[1]: 0 match case, 1 any case, 2 regular expression;
        /// "" the whole subfield), the code of the subfield that receives it, put right after
        /// the one it came from ("$b" or "b"). For the leader or a control field, sField[1] is the
        /// position to take from and sField[3] the position to move to; the old place gets blanks.
        /// </summary>
        public string Advanced_Edit(ref string sFile, ref string[] sField, ref int[] iType, ref int iCount)
        {
            iCount = 0;
            // The tag is cleaned here, not just in TagMatches, so IsControlTag sees "LDR" or "008"
            // without the "=".
            string sTag = CleanTag(sField[0]);
            string sFrom = sField[1] == null ? "" : sField[1];
            string sFind = Item(sField, 2);
            string sTo = Item(sField, 3);
            int iCompare = iType.Length > 1 ? iType[1] : 1;
            List<List<string>> records = ReadRecords(sFile);

            if (IsControlTag(sTag))
            {
                int iStart, iLength, iDest, iDestLength;
                // Both positions must parse. The destination's own length is not used: the source
                // length sets how many characters land at iDest.
                if (!ParsePosition(sFrom, out iStart, out iLength) || !ParsePosition(sTo, out iDest, out iDestLength))
                {
                    return WriteResult(records);
                }
                for (int r = 0; r < records.Count; r++)
                {
                    List<string> record = records[r];
                    for (int i = 0; i < record.Count; i++)
                    {
                        if (!TagMatches(sTag, GetTag(record[i])))
                        {
                            continue;
                        }
                        string sData = GetData(record[i]);
                        // The padding covers both ranges. With iStart 5, iLength 2 and iDest 20,
                        // the data is padded to 22.
                        int iNeed = Math.Max(iStart + iLength, iDest + iLength);
                        if (sData.Length < iNeed)
                        {
                            sData = sData.PadRight(iNeed, BlankChar(GetTag(record[i]), sData));
                        }
                        string sSpan = sData.Substring(iStart, iLength);
                        // In positional moves the find is an exact, case-sensitive comparison with
                        // the span. No compare mode, regular expression or blank translation
                        // applies.
                        if (sFind.Length > 0 && sSpan != sFind)
                        {
                            continue;
                        }
                        char[] chars = sData.ToCharArray();
                        // The source is blanked before the copy, so where the ranges overlap the
                        // moved characters win. Moving positions 5-6 to 6 leaves position 5 blank
                        // and puts the span at 6-7.
                        for (int k = 0; k < iLength; k++)
                        {
                            chars[iStart + k] = BlankChar(GetTag(record[i]), sData);
                        }
                        for (int k = 0; k < iLength; k++)
                        {
                            chars[iDest + k] = sSpan[k];
                        }
                        string sNewData = new string(chars);
                        if (sNewData != GetData(record[i]))
                        {
                            string sNewLine = MakeLine(GetTag(record[i]), sNewData);
                            LogChange(r + 1, record[i], sNewLine, "Move Data");
                            record[i] = sNewLine;
                            iCount++;
                        }
                    }
                }
                return WriteResult(records);
            }

            // For data fields, both the taking and the receiving code lists must be non-empty, or
            // the records are written unchanged.
            string sFromCodes = CodeList(sFrom);
            string sToCodes = CodeList(sTo);
            if (sFromCodes.Length == 0 || sToCodes.Length == 0)
            {
                return WriteResult(records);
            }
            // Only the first receiving code is used.
            char cTo = sToCodes[0];
            for (int r = 0; r < records.Count; r++)
            {
                List<string> record = records[r];
                for (int i = 0; i < record.Count; i++)
                {
                    string sLine = record[i];
                    if (!TagMatches(sTag, GetTag(sLine)))
                    {
                        continue;
                    }
                    DataField objField = DataField.Parse(sLine);
                    bool bChanged = false;
                    for (int k = 0; k < objField.Subfields.Count; k++)
                    {
                        KeyValuePair<char, string> sf = objField.Subfields[k];
                        if (sFromCodes.IndexOf(sf.Key) == -1)
                        {
                            continue;
                        }
                        string sMoved;
                        string sLeft;
                        // An empty find moves the whole value, which then always falls into the
                        // rename branch below.
                        if (sFind.Length == 0)
                        {
                            sMoved = sf.Value;
                            sLeft = "";
                        }
                        else
                        {
                            Match m;
                            if (iCompare == 2)
                            {
                                m = Regex.Match(sf.Value, sFind);
                            }
                            else if (iCompare == 0)
                            {
                                // Outside regex mode the find is escaped, so it is matched as
                                // literal text. Only the first match in the subfield is moved.
                                m = Regex.Match(sf.Value, Regex.Escape(sFind));
                            }
                            else
                            {
                                m = Regex.Match(sf.Value, Regex.Escape(sFind), RegexOptions.IgnoreCase);
                            }
                            // A zero-length regex match would move nothing, so that subfield is
                            // skipped.
                            if (!m.Success || m.Length == 0)
                            {
                                continue;
                            }
                            sMoved = m.Value;
                            sLeft = sf.Value.Remove(m.Index, m.Length);
                        }
                        // If only blanks remain, the subfield is renamed in place to the receiving
                        // code and keeps the moved text untrimmed. No subfield is added.
                        if (sLeft.Trim().Length == 0)
                        {
                            objField.Subfields[k] = new KeyValuePair<char, string>(cTo, sMoved);
                        }
                        else
                        {
                            // Otherwise the source keeps its left text trimmed at the end, and the
                            // moved text, trimmed, follows it as a new subfield. For example,
                            // regex "/.*" on "$aMain title / statement" gives "$aMain title$c/
                            // statement".
                            objField.Subfields[k] = new KeyValuePair<char, string>(sf.Key, sLeft.TrimEnd());
                            objField.Subfields.Insert(k + 1, new KeyValuePair<char, string>(cTo, sMoved.Trim()));
                            // Stepping past the inserted subfield keeps it from being visited and
                            // moved again when its code is also a taking code.
                            k++;
                        }
                        bChanged = true;
                    }
                    if (bChanged)
                    {
                        string sNewLine = objField.ToLine();
                        LogChange(r + 1, sLine, sNewLine, "Move Subfield Data");
                        record[i] = sNewLine;
                        iCount++;
                    }
                }
            }
            return WriteResult(records);
        }

        /// <summary>
        /// Deletes subfields. sField: "=tag", the code(s) ("*" any), data the subfield must hold
        /// ("" any). iType: [0] 107, [1] 0 match case, 1 any case, 2 regular expression, [2] 1 to
        /// delete only the repeats of a subfield (same code and data) already in the field. A field
        /// left without subfields is deleted. iCount is the number of subfields deleted.
        /// </summary>
        public string Remove_Subfield(ref string sFile, ref string[] sField, ref int[] iType, ref int iCount)
        {
            iCount = 0;
            string sTag = sField[0];
            string sCodes = CodeList(sField[1]);
            string sData = Item(sField, 2);
            int iCompare = iType.Length > 1 ? iType[1] : 1;
            // Duplicate mode is on only when the third type value is exactly 1.
            bool bDuplicates = iType.Length > 2 && iType[2] == 1;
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
                    DataField objField = DataField.Parse(sLine);
                    List<KeyValuePair<char, string>> kept = new List<KeyValuePair<char, string>>();
                    int iRemoved = 0;
                    foreach (KeyValuePair<char, string> sf in objField.Subfields)
                    {
                        bool bCode = CodeMatches(sCodes, sf.Key);
                        bool bRemove;
                        if (bDuplicates)
                        {
                            // KeyValuePair equality compares both code and data, so only a later
                            // exact repeat goes and the first one stays: "$aX$bY$aX" becomes
                            // "$aX$bY".
                            bRemove = bCode && kept.Contains(sf);
                        }
                        else
                        {
                            // An empty data text matches every subfield, so "$a" with "" removes
                            // every $a whose code is listed.
                            bRemove = bCode && TextMatches(sf.Value, sData, iCompare);
                        }
                        if (bRemove)
                        {
                            iRemoved++;
                        }
                        else
                        {
                            kept.Add(sf);
                        }
                    }
                    if (iRemoved == 0)
                    {
                        continue;
                    }
                    // The count is of removed subfields, so one field can add several.
                    iCount += iRemoved;
                    // A field with no subfields left is removed from the record and logged with an
                    // empty change. Stepping i back keeps the line that moves into this index from
                    // being skipped.
                    if (kept.Count == 0)
                    {
                        LogChange(r + 1, sLine, "", "Remove Subfield");
                        record.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        // The indicators stay as they were parsed; only the subfield list is
                        // replaced.
                        objField.Subfields = kept;
                        string sNewLine = objField.ToLine();
                        LogChange(r + 1, sLine, sNewLine, "Remove Subfield");
                        record[i] = sNewLine;
                    }
                }
            }
            return WriteResult(records);
        }

        /// <summary>
        /// Deletes the text sField[2] from the subfield(s) sField[1] of the tag sField[0]
        /// (iType[1]: 0 match case, 1 any case, 2 regular expression). iCount is the number of
        /// subfields changed.
        /// </summary>
        public string Remove_Subfield_Text(ref string sFile, ref string[] sField, ref int[] iType, ref int iCount)
        {
            iCount = 0;
            string sTag = sField[0];
            string sCodes = CodeList(sField[1]);
            string sData = Item(sField, 2);
            int iCompare = iType.Length > 1 ? iType[1] : 1;
            List<List<string>> records = ReadRecords(sFile);
            // An empty text has nothing to delete, so an unchanged copy is written and the count
            // stays 0.
            if (sData.Length == 0)
            {
                return WriteResult(records);
            }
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
                    DataField objField = DataField.Parse(sLine);
                    bool bChanged = false;
                    for (int k = 0; k < objField.Subfields.Count; k++)
                    {
                        KeyValuePair<char, string> sf = objField.Subfields[k];
                        if (!CodeMatches(sCodes, sf.Key))
                        {
                            continue;
                        }
                        int iHits = 0;
                        string sNew;
                        if (iCompare == 2)
                        {
                            // Regex mode deletes each match directly with an empty replacement and
                            // counts every match.
                            sNew = Regex.Replace(sf.Value, sData, delegate (Match m) { iHits++; return ""; });
                        }
                        else
                        {
                            // The other modes, whole word (3) included, go through ReplaceText
                            // with an empty replacement.
                            sNew = ReplaceText(sf.Value, sData, "", iCompare, ref iHits);
                        }
                        // The count is per changed subfield, not per deletion. A subfield whose
                        // text is all deleted stays as a bare code, such as "$a".
                        if (iHits > 0 && sNew != sf.Value)
                        {
                            objField.Subfields[k] = new KeyValuePair<char, string>(sf.Key, sNew);
                            bChanged = true;
                            iCount++;
                        }
                    }
                    if (bChanged)
                    {
                        string sNewLine = objField.ToLine();
                        LogChange(r + 1, sLine, sNewLine, "Remove Subfield Text");
                        record[i] = sNewLine;
                    }
                }
            }
            return WriteResult(records);
        }
    }
}

/*
 * Turns a MARC file into MarcRecord objects, in either mnemonic text form or binary ISO 2709 form.
 * Read looks at the first non-blank line to choose a reader, so the file is opened once to decide
 * and again to read. Both readers are lazy iterators that yield one record at a time.
 * MnemonicBlocks or RawRecords cut the file into records, and ParseMnemonic or ParseBinary build
 * each record's fields and subfields. A binary record that fails to parse is still yielded,
 * carrying only its Error text, so enumeration goes on past it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace marcvalidator
{
    internal class MarcSubfield
    {
        public char Code;
        public string Value;
    }

    /// <summary>
    /// A control field keeps all its text in Data. A data field splits its text into two
    /// indicators, Data (the rest) and the Subfields parsed from Data.
    /// </summary>
    internal class MarcField
    {
        public string Tag;
        public char Ind1 = ' ';
        public char Ind2 = ' ';
        public string Data = "";
        public List<MarcSubfield> Subfields = new List<MarcSubfield>();

        /// <summary>
        /// Three-character tags starting "00" ("001", "008") are control fields. "LDR" is not, and
        /// a null Tag throws here.
        /// </summary>
        public bool IsControl
        {
            get { return Tag.Length == 3 && Tag.StartsWith("00"); }
        }
    }

    internal class MarcRecord
    {
        public string Leader = "";
        public List<MarcField> Fields = new List<MarcField>();
        /// <summary>
        /// Text is set only by ParseMnemonic, and Error only by ReadBinary when parsing fails.
        /// </summary>
        public string Text = "";
        public string Error = "";

        /// <summary>
        /// The trimmed data of the first 001 field, or "" when the record has none.
        /// </summary>
        public string ControlNumber
        {
            get
            {
                foreach (MarcField f in Fields)
                {
                    if (f.Tag == "001")
                    {
                        return f.Data.Trim();
                    }
                }
                return "";
            }
        }
    }

    /// <summary>
    /// Reads the records of a mnemonic (.mrk) file or a binary MARC (ISO 2709) file.
    /// </summary>
    internal static class MarcReader
    {
        /// <summary>
        /// A file whose first non-blank line starts with "=" is mnemonic. An empty or all-blank
        /// file returns false and goes to the binary reader.
        /// </summary>
        public static bool IsMnemonic(string sFile)
        {
            using (StreamReader sr = new StreamReader(sFile, Encoding.UTF8, true))
            {
                while (sr.Peek() > -1)
                {
                    string sLine = sr.ReadLine();
                    if (sLine.Trim().Length == 0)
                    {
                        continue;
                    }
                    return sLine.StartsWith("=");
                }
            }
            return false;
        }

        public static IEnumerable<MarcRecord> Read(string sFile)
        {
            if (IsMnemonic(sFile))
            {
                return ReadMnemonic(sFile);
            }
            return ReadBinary(sFile);
        }

        /// <summary>Mnemonic records: a block of "=TAG  data" lines ended by a blank line.</summary>
        public static IEnumerable<MarcRecord> ReadMnemonic(string sFile)
        {
            foreach (List<string> objLines in MnemonicBlocks(sFile))
            {
                yield return ParseMnemonic(objLines);
            }
        }

        /// <summary>
        /// A block ends at a blank line, or at an "=LDR"/"=000" line when lines are already
        /// gathered, so records with no blank line between them still split apart.
        /// </summary>
        public static IEnumerable<List<string>> MnemonicBlocks(string sFile)
        {
            List<string> objLines = new List<string>();
            using (StreamReader sr = new StreamReader(sFile, Encoding.UTF8, true))
            {
                while (sr.Peek() > -1)
                {
                    string sLine = sr.ReadLine();
                    if (sLine.Trim().Length == 0)
                    {
                        if (objLines.Count > 0)
                        {
                            yield return objLines;
                            // A new list rather than Clear, because the list just yielded belongs
                            // to the caller and must keep its lines.
                            objLines = new List<string>();
                        }
                        continue;
                    }
                    if ((sLine.StartsWith("=LDR") || sLine.StartsWith("=000")) && objLines.Count > 0)
                    {
                        yield return objLines;
                        objLines = new List<string>();
                    }
                    objLines.Add(sLine);
                }
            }
            // The last record needs no blank line after it.
            if (objLines.Count > 0)
            {
                yield return objLines;
            }
        }

        /// <summary>
        /// Lines look like "=245  10$aTitle": the tag is in columns 1–3 and the data starts at
        /// column 6. Other lines are skipped but still kept in Text.
        /// </summary>
        public static MarcRecord ParseMnemonic(List<string> objLines)
        {
            MarcRecord objRecord = new MarcRecord();
            objRecord.Text = string.Join(Environment.NewLine, objLines.ToArray());
            foreach (string sLine in objLines)
            {
                if (sLine.Length < 4 || sLine[0] != '=')
                {
                    continue;
                }
                string sTag = sLine.Substring(1, 3);
                string sData = sLine.Length > 6 ? sLine.Substring(6) : "";
                if (sTag == "LDR" || sTag == "000")
                {
                    // A backslash stands for a blank. If a block has several leader lines, the
                    // last one wins.
                    objRecord.Leader = sData.Replace('\\', ' ');
                    continue;
                }
                MarcField f = new MarcField();
                f.Tag = sTag;
                if (f.IsControl)
                {
                    f.Data = sData.Replace('\\', ' ');
                }
                else
                {
                    if (sData.Length > 0) f.Ind1 = sData[0] == '\\' ? ' ' : sData[0];
                    if (sData.Length > 1) f.Ind2 = sData[1] == '\\' ? ' ' : sData[1];
                    // For "=245  10$aTitle :$bsub", Ind1 is '1' and Ind2 is '0', and the subfields
                    // are a = "Title :" and b = "sub". Each piece after a '$' takes its first
                    // character as the code.
                    f.Data = sData.Length > 2 ? sData.Substring(2) : "";
                    foreach (string sPart in f.Data.Split('$'))
                    {
                        if (sPart.Length == 0)
                        {
                            continue;
                        }
                        MarcSubfield s = new MarcSubfield();
                        s.Code = sPart[0];
                        // "{dollar}" brings back a literal '$' inside a value.
                        s.Value = sPart.Substring(1).Replace("{dollar}", "$");
                        f.Subfields.Add(s);
                    }
                }
                objRecord.Fields.Add(f);
            }
            return objRecord;
        }

        /// <summary>Raw records of a binary file, one char per byte (ISO-8859-1), split on 0x1D.</summary>
        public static IEnumerable<string> RawRecords(string sFile)
        {
            // ISO-8859-1 maps each byte to one char, so leader and directory byte counts can index
            // the string directly.
            string sAll = File.ReadAllText(sFile, Encoding.GetEncoding(28591));
            int iStart = 0;
            while (iStart < sAll.Length)
            {
                int iEnd = sAll.IndexOf('\u001D', iStart);
                // Each record keeps its 0x1D terminator. A last piece with no terminator is
                // returned as it stands.
                string sRecord = iEnd == -1 ? sAll.Substring(iStart) : sAll.Substring(iStart, iEnd - iStart + 1);
                iStart = iEnd == -1 ? sAll.Length : iEnd + 1;
                // Line breaks, spaces or NULs between records are dropped, and pieces made only of
                // them are not yielded.
                sRecord = sRecord.TrimStart('\r', '\n', ' ', '\0');
                if (sRecord.Trim('\r', '\n', ' ', '\0').Length > 0)
                {
                    yield return sRecord;
                }
            }
        }

        /// <summary>
        /// Any exception from ParseBinary becomes a record with an empty leader and no fields,
        /// whose Error gives the reason.
        /// </summary>
        public static IEnumerable<MarcRecord> ReadBinary(string sFile)
        {
            foreach (string sRaw in RawRecords(sFile))
            {
                MarcRecord objRecord;
                try
                {
                    objRecord = ParseBinary(sRaw);
                }
                catch (Exception ex)
                {
                    objRecord = new MarcRecord();
                    objRecord.Error = "Record structure is invalid: " + ex.Message;
                }
                yield return objRecord;
            }
        }

        /// <summary>
        /// Parses one raw record through its directory. Throws when the structure is broken
        /// (CheckRecord tells what is wrong).
        /// </summary>
        public static MarcRecord ParseBinary(string sRaw)
        {
            MarcRecord objRecord = new MarcRecord();
            objRecord.Leader = sRaw.Substring(0, 24);
            // Leader position 9 set to 'a' marks the data as UTF-8.
            bool bUTF8 = objRecord.Leader[9] == 'a';
            int iBase = Convert.ToInt32(objRecord.Leader.Substring(12, 5));
            // The directory runs from position 24 to the field terminator just before the base
            // address. With a base of 49, it is 24 chars, which is two entries.
            string sDirectory = sRaw.Substring(24, iBase - 25);
            // Each 12-char entry is a tag (3), a field length (4) and a start offset from the base
            // (5). A trailing partial entry is ignored.
            for (int i = 0; i + 12 <= sDirectory.Length; i += 12)
            {
                MarcField f = new MarcField();
                f.Tag = sDirectory.Substring(i, 3);
                int iLen = Convert.ToInt32(sDirectory.Substring(i + 3, 4));
                int iPos = Convert.ToInt32(sDirectory.Substring(i + 7, 5));
                // The length counts the field's 0x1E terminator, which is trimmed off.
                string sData = sRaw.Substring(iBase + iPos, iLen).TrimEnd('\u001E');
                if (bUTF8)
                {
                    // Turning the chars back into their original bytes and decoding those as UTF-8
                    // happens after slicing, because the offsets count bytes, not characters.
                    sData = Encoding.UTF8.GetString(Encoding.GetEncoding(28591).GetBytes(sData));
                }
                if (f.IsControl)
                {
                    f.Data = sData;
                }
                else
                {
                    // Binary indicators are kept as they are. Only the mnemonic form uses a
                    // backslash for a blank.
                    if (sData.Length > 0) f.Ind1 = sData[0];
                    if (sData.Length > 1) f.Ind2 = sData[1];
                    f.Data = sData.Length > 2 ? sData.Substring(2) : "";
                    foreach (string sPart in f.Data.Split('\u001F'))
                    {
                        if (sPart.Length == 0)
                        {
                            continue;
                        }
                        MarcSubfield s = new MarcSubfield();
                        s.Code = sPart[0];
                        s.Value = sPart.Substring(1);
                        f.Subfields.Add(s);
                    }
                }
                objRecord.Fields.Add(f);
            }
            return objRecord;
        }
    }
}

/*
 * Runs three checks over MARC files and raises UpdateStatus once for each record read.
 * Validate_Tags loads a rules file and, for each record from MarcReader.Read, counts the fields
 * each rule matches and checks their indicators and subfield codes. It writes the problems to a
 * log only when some record fails. ValidateMnemonic checks mnemonic line syntax, and CheckFile
 * checks ISO 2709 structure, one record at a time. Both always write a report to a temp file and
 * can also split the source into well-formed and broken files next to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace marcvalidator
{
    /// <summary>
    /// Carries no record data. It is raised once for each record read, before that record is
    /// checked.
    /// </summary>
    public delegate void ProcessedRecord(object sender, EventArgs e);

    /// <summary>
    /// MARC validator: records checked against a rules file (Validate_Tags), mnemonic files and
    /// binary MARC files checked for broken structure (ValidateMnemonic, CheckFile).
    ///
    /// Rules file: one line a field, '#' starts a comment, columns separated by blanks:
    ///   TAG REPEAT REQUIRED IND1 IND2 SUBFIELDS
    ///   245 NR     Y        01   0-9  abcfghknps68
    /// REPEAT is R or NR; REQUIRED is Y or N; IND1/IND2 list the valid values ('b' is blank,
    /// '0-9' a range, '*' any); SUBFIELDS lists the valid codes ('*' any), and a code followed by
    /// '!' may not repeat. TAG may use X as a wildcard (6XX). Fields that no line names are not
    /// checked.
    /// </summary>
    public class Validator
    {
        public event ProcessedRecord UpdateStatus;

        /// <summary>
        /// The defaults make a missing column accept anything. Ind1 and Ind2 hold the expanded list
        /// of valid characters, with blank as ' '.
        /// </summary>
        private class Rule
        {
            public string Tag;
            public bool Repeatable = true;
            public bool Required = false;
            public string Ind1 = "*";
            public string Ind2 = "*";
            public string Subfields = "*";
            public string NonRepeatSubfields = "";
        }

        /// <summary>
        /// With no subscriber, nothing is raised.
        /// </summary>
        private void Status()
        {
            if (UpdateStatus != null)
            {
                UpdateStatus(this, new EventArgs());
            }
        }

        /// <summary>
        /// Columns are taken in order, and columns missing from the end of a line keep the Rule
        /// defaults. Tags are uppercased, so a pattern written "6xx" works as "6XX".
        /// </summary>
        private List<Rule> LoadRules(string sRulesFile)
        {
            List<Rule> objRules = new List<Rule>();
            foreach (string sRaw in File.ReadAllLines(sRulesFile, Encoding.UTF8))
            {
                string sLine = sRaw;
                if (sLine.IndexOf('#') > -1)
                {
                    sLine = sLine.Substring(0, sLine.IndexOf('#'));
                }
                string[] parts = sLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                {
                    continue;
                }
                Rule r = new Rule();
                r.Tag = parts[0].ToUpper();
                // Anything other than "NR" counts as repeatable.
                if (parts.Length > 1) r.Repeatable = parts[1].ToUpper() != "NR";
                // Both "Y" and "R" mark the field as required.
                if (parts.Length > 2) r.Required = parts[2].ToUpper() == "Y" || parts[2].ToUpper() == "R";
                if (parts.Length > 3) r.Ind1 = Expand(parts[3]);
                if (parts.Length > 4) r.Ind2 = Expand(parts[4]);
                // For "abc!d", Subfields becomes "abcd" and NonRepeatSubfields becomes "c".
                if (parts.Length > 5)
                {
                    StringBuilder sb = new StringBuilder();
                    string s = parts[5];
                    for (int i = 0; i < s.Length; i++)
                    {
                        if (s[i] == '!')
                        {
                            continue;
                        }
                        sb.Append(s[i]);
                        if (i + 1 < s.Length && s[i + 1] == '!')
                        {
                            r.NonRepeatSubfields += s[i];
                        }
                    }
                    r.Subfields = sb.ToString();
                }
                objRules.Add(r);
            }
            return objRules;
        }

        /// <summary>Indicator list: 'b' is blank, "0-9" a range, "*" any value.</summary>
        private string Expand(string s)
        {
            if (s == "*")
            {
                return s;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                // A range needs a character after the '-': "0-9" adds all ten digits, and i then
                // skips past the range's end.
                if (i + 2 < s.Length && s[i + 1] == '-')
                {
                    for (char c = s[i]; c <= s[i + 2]; c++)
                    {
                        sb.Append(c);
                    }
                    i += 2;
                }
                else if (s[i] == 'b' || s[i] == '\\' || s[i] == '_')
                {
                    sb.Append(' ');
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// An 'X' in the pattern matches any character. Tag characters are uppercased, so letters
        /// match case-insensitively. Anything not exactly three long never matches.
        /// </summary>
        private bool TagMatches(string sPattern, string sTag)
        {
            if (sPattern.Length != 3 || sTag.Length != 3)
            {
                return false;
            }
            for (int i = 0; i < 3; i++)
            {
                if (sPattern[i] != 'X' && sPattern[i] != char.ToUpper(sTag[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private string Show(char c)
        {
            return c == ' ' ? "blank" : "\"" + c + "\"";
        }

        /// <summary>
        /// Checks every record against the rules. Returns the path of a UTF-8 log of each rule a
        /// record breaks, or "" when every record is valid. With bNonstop false the run stops at
        /// the first invalid record.
        /// </summary>
        public string Validate_Tags(string sRulesFile, string sSource, bool bNonstop, ref int iTotalRecords)
        {
            List<Rule> objRules = LoadRules(sRulesFile);
            StringBuilder sbLog = new StringBuilder();
            // The count is reset here and counts every record read. When the run stops early, it
            // includes the record that stopped it.
            iTotalRecords = 0;
            int iInvalid = 0;

            foreach (MarcRecord objRecord in MarcReader.Read(sSource))
            {
                iTotalRecords++;
                Status();
                List<string> objErrors = new List<string>();
                // A structure-error record has no fields, so required-field rules also report it.
                if (objRecord.Error.Length > 0)
                {
                    objErrors.Add(objRecord.Error);
                }
                // Each rule scans every field. A field that two rules match, such as "2XX" and
                // "245", is checked by both.
                foreach (Rule r in objRules)
                {
                    int iCount = 0;
                    foreach (MarcField f in objRecord.Fields)
                    {
                        if (!TagMatches(r.Tag, f.Tag))
                        {
                            continue;
                        }
                        iCount++;
                        // Control fields count toward the repeat and required checks but have no
                        // indicators or subfields to check.
                        if (f.IsControl)
                        {
                            continue;
                        }
                        if (r.Ind1 != "*" && r.Ind1.IndexOf(f.Ind1) == -1)
                        {
                            objErrors.Add(f.Tag + ": Invalid first indicator " + Show(f.Ind1));
                        }
                        if (r.Ind2 != "*" && r.Ind2.IndexOf(f.Ind2) == -1)
                        {
                            objErrors.Add(f.Tag + ": Invalid second indicator " + Show(f.Ind2));
                        }
                        // Codes are counted per field, so a non-repeatable subfield is checked
                        // within a single occurrence of the field only.
                        Dictionary<char, int> objSeen = new Dictionary<char, int>();
                        foreach (MarcSubfield s in f.Subfields)
                        {
                            if (r.Subfields != "*" && r.Subfields.IndexOf(s.Code) == -1)
                            {
                                objErrors.Add(f.Tag + ": Invalid subfield $" + s.Code);
                            }
                            objSeen[s.Code] = objSeen.ContainsKey(s.Code) ? objSeen[s.Code] + 1 : 1;
                        }
                        foreach (char c in r.NonRepeatSubfields)
                        {
                            // One message per code per field, however many times the code repeats.
                            if (objSeen.ContainsKey(c) && objSeen[c] > 1)
                            {
                                objErrors.Add(f.Tag + ": Subfield $" + c + " is not repeatable");
                            }
                        }
                    }
                    if (r.Required && iCount == 0)
                    {
                        // The message shows the rule's tag, which may be a pattern such as "6XX".
                        objErrors.Add(r.Tag + ": Required field is missing");
                    }
                    if (!r.Repeatable && iCount > 1)
                    {
                        // With "245 NR", two 245 fields give "245: Field is not repeatable (2
                        // found)".
                        objErrors.Add(r.Tag + ": Field is not repeatable (" + iCount.ToString() + " found)");
                    }
                }

                if (objErrors.Count > 0)
                {
                    iInvalid++;
                    // Record numbers are 1-based, in reading order.
                    sbLog.Append("Record #" + iTotalRecords.ToString());
                    if (objRecord.ControlNumber.Length > 0)
                    {
                        sbLog.Append(" (001: " + objRecord.ControlNumber + ")");
                    }
                    sbLog.Append(Environment.NewLine);
                    foreach (string s in objErrors)
                    {
                        sbLog.Append("\t" + s + Environment.NewLine);
                    }
                    sbLog.Append(Environment.NewLine);
                    // The first invalid record's messages are logged before the run stops.
                    if (!bNonstop)
                    {
                        break;
                    }
                }
            }

            if (iInvalid == 0)
            {
                return "";
            }
            // The log begins with the record count and the count of records with errors. It is
            // written as UTF-8 without a BOM.
            string sLog = Path.GetTempFileName();
            File.WriteAllText(sLog, "Records validated: " + iTotalRecords.ToString() + Environment.NewLine +
                                    "Records with errors: " + iInvalid.ToString() + Environment.NewLine + Environment.NewLine +
                                    sbLog.ToString(), new UTF8Encoding(false));
            return sLog;
        }

        /// <summary>
        /// Checks the structure of each mnemonic record. Returns the path of a cp1252 log (empty
        /// when every record is well formed). With bSplit it writes the well-formed records to
        /// sSource + "_clean_rev.mrk" and the others to sSource + "_errors_rev.mrk".
        /// </summary>
        public string ValidateMnemonic(string sSource, bool bSplit)
        {
            // The log file is created and returned even when every record is well formed.
            string sLog = Path.GetTempFileName();
            StreamWriter swLog = new StreamWriter(sLog, false, Encoding.GetEncoding(1252));
            StreamWriter swClean = null;
            StreamWriter swErrors = null;
            if (bSplit)
            {
                // Existing split files are overwritten. Each record is followed by one blank line.
                swClean = new StreamWriter(sSource + "_clean_rev.mrk", false, new UTF8Encoding(false));
                swErrors = new StreamWriter(sSource + "_errors_rev.mrk", false, new UTF8Encoding(false));
            }
            int iRecord = 0;
            // Uses the same block splitting as the mnemonic reader, so record numbers match
            // Validate_Tags on the same file.
            foreach (List<string> objLines in MarcReader.MnemonicBlocks(sSource))
            {
                iRecord++;
                Status();
                List<string> objErrors = CheckMnemonic(objLines);
                // Lines are joined with Environment.NewLine, so the split files use the platform's
                // line endings.
                string sText = string.Join(Environment.NewLine, objLines.ToArray());
                if (objErrors.Count > 0)
                {
                    swLog.WriteLine("Record #" + iRecord.ToString());
                    foreach (string s in objErrors)
                    {
                        swLog.WriteLine("\t" + s);
                    }
                    swLog.WriteLine();
                    if (swErrors != null)
                    {
                        swErrors.WriteLine(sText);
                        swErrors.WriteLine();
                    }
                }
                else if (swClean != null)
                {
                    swClean.WriteLine(sText);
                    swClean.WriteLine();
                }
            }
            swLog.Close();
            if (swClean != null) swClean.Close();
            if (swErrors != null) swErrors.Close();
            return sLog;
        }

        /// <summary>
        /// Each block from MnemonicBlocks has at least one line, so objLines[0] exists.
        /// </summary>
        private List<string> CheckMnemonic(List<string> objLines)
        {
            List<string> objErrors = new List<string>();
            // The leader must be the first line, followed by two spaces.
            if (!(objLines[0].StartsWith("=LDR  ") || objLines[0].StartsWith("=000  ")))
            {
                objErrors.Add("Record does not begin with a leader (=LDR)");
            }
            foreach (string sLine in objLines)
            {
                // Lines starting '#' are skipped, but one placed first still fails the leader
                // check above.
                if (sLine.StartsWith("#"))
                {
                    continue;
                }
                // Every other line needs '=', a three-char tag and two spaces, so at least 6
                // chars.
                if (sLine.Length < 6 || sLine[0] != '=' || sLine.Substring(4, 2) != "  ")
                {
                    objErrors.Add("Malformed line: " + sLine);
                    continue;
                }
                string sTag = sLine.Substring(1, 3);
                string sData = sLine.Substring(6);
                if (sTag == "LDR" || sTag == "000")
                {
                    if (sData.Length != 24)
                    {
                        objErrors.Add("Leader is " + sData.Length.ToString() + " characters long, not 24");
                    }
                    continue;
                }
                // Only one message per tag, however many characters in it are bad.
                foreach (char c in sTag)
                {
                    if (!char.IsLetterOrDigit(c))
                    {
                        objErrors.Add("Invalid tag: " + sTag);
                        break;
                    }
                }
                if (sTag.StartsWith("00"))
                {
                    continue;
                }
                // "10$a" is the shortest acceptable data field: two indicators, '$' and a code.
                if (sData.Length < 4 || sData[2] != '$')
                {
                    objErrors.Add(sTag + ": Field must have two indicators followed by a subfield ($)");
                    continue;
                }
                for (int i = 0; i < 2; i++)
                {
                    char c = sData[i];
                    // An indicator may be a backslash, a space, a digit or a lowercase letter.
                    if (!(c == '\\' || c == ' ' || char.IsDigit(c) || (c >= 'a' && c <= 'z')))
                    {
                        objErrors.Add(sTag + ": Invalid indicator " + Show(c));
                    }
                }
                // parts[0] is empty because position 2 holds '$'. A "$$" or a trailing '$' leaves
                // an empty piece and is reported.
                string[] parts = sData.Substring(2).Split('$');
                for (int i = 1; i < parts.Length; i++)
                {
                    if (parts[i].Length == 0 || !char.IsLetterOrDigit(parts[i][0]))
                    {
                        objErrors.Add(sTag + ": Empty or invalid subfield code");
                    }
                }
            }
            return objErrors;
        }

        /// <summary>
        /// Checks the ISO 2709 structure of each record of a binary MARC file. Returns
        /// { report } or, with bSplit, { report, invalid-records file, clean-records file }; the
        /// report is cp1252 text, empty when every record is well formed.
        /// </summary>
        public string[] CheckFile(string sSource, bool bSplit)
        {
            // Writing through ISO-8859-1 turns each char back into its original byte, so the split
            // files hold the records exactly as read.
            Encoding objLatin1 = Encoding.GetEncoding(28591);
            string sReport = Path.GetTempFileName();
            // These names are built every time but are returned only when bSplit is set.
            string sInvalid = sSource + "_errors_rev.mrc";
            string sClean = sSource + "_clean_rev.mrc";
            StreamWriter swReport = new StreamWriter(sReport, false, Encoding.GetEncoding(1252));
            StreamWriter swInvalid = null;
            StreamWriter swClean = null;
            if (bSplit)
            {
                swInvalid = new StreamWriter(sInvalid, false, objLatin1);
                swClean = new StreamWriter(sClean, false, objLatin1);
            }
            int iRecord = 0;
            foreach (string sRaw in MarcReader.RawRecords(sSource))
            {
                iRecord++;
                Status();
                string sError = CheckRecord(sRaw);
                if (sError.Length > 0)
                {
                    swReport.WriteLine("Record Number: " + iRecord.ToString());
                    swReport.WriteLine("Error: " + sError);
                    swReport.WriteLine("Record Text: ");
                    // Field terminators show as '^', subfield delimiters as '$', and the record
                    // terminator as a blank, so the record prints on one line.
                    swReport.WriteLine(sRaw.Replace('\u001E', '^').Replace('\u001F', '$').Replace('\u001D', ' '));
                    swReport.WriteLine("----------------------------------------");
                    // Write rather than WriteLine, so records follow each other directly, as ISO
                    // 2709 stores them.
                    if (swInvalid != null) swInvalid.Write(sRaw);
                }
                else if (swClean != null)
                {
                    swClean.Write(sRaw);
                }
            }
            swReport.Close();
            if (bSplit)
            {
                swInvalid.Close();
                swClean.Close();
                return new string[] { sReport, sInvalid, sClean };
            }
            return new string[] { sReport };
        }

        /// <summary>
        /// Returns the first problem found, or "". Each check relies on the ones before it to keep
        /// the later indexing in range.
        /// </summary>
        private string CheckRecord(string sRaw)
        {
            // A record needs 24 leader chars plus at least its terminator.
            if (sRaw.Length < 25)
            {
                return "Record is shorter than a leader";
            }
            int iLength, iBase;
            if (!int.TryParse(sRaw.Substring(0, 5), out iLength))
            {
                return "Record length in the leader is not numeric";
            }
            // Chars equal bytes here, because RawRecords reads ISO-8859-1.
            if (iLength != sRaw.Length)
            {
                return "Record length in the leader (" + iLength.ToString() + ") doesn't match the record (" + sRaw.Length.ToString() + ")";
            }
            if (sRaw[sRaw.Length - 1] != '\u001D')
            {
                return "Record doesn't end with a record terminator";
            }
            // A base below 25 leaves no room for the leader and the directory's terminator.
            if (!int.TryParse(sRaw.Substring(12, 5), out iBase) || iBase < 25 || iBase > sRaw.Length)
            {
                return "Base address of data in the leader is not valid";
            }
            // The char just before the base must be the directory's field terminator.
            if (sRaw[iBase - 1] != '\u001E')
            {
                return "Directory doesn't end with a field terminator";
            }
            string sDirectory = sRaw.Substring(24, iBase - 25);
            // With a base of 49, the 24-char directory holds two entries, while a base of 50 would
            // leave 25 chars and fail here.
            if (sDirectory.Length % 12 != 0)
            {
                return "Directory length is not a multiple of 12";
            }
            for (int i = 0; i < sDirectory.Length; i += 12)
            {
                string sTag = sDirectory.Substring(i, 3);
                int iLen, iPos;
                if (!int.TryParse(sDirectory.Substring(i + 3, 4), out iLen) || !int.TryParse(sDirectory.Substring(i + 7, 5), out iPos))
                {
                    return "Directory entry for " + sTag + " is not numeric";
                }
                // The field must end before the record terminator. With base 49, offset 0 and
                // length 10, 59 must not exceed Length − 1.
                if (iLen < 1 || iBase + iPos + iLen > sRaw.Length - 1)
                {
                    return "Field " + sTag + " lies outside the record";
                }
                string sData = sRaw.Substring(iBase + iPos, iLen);
                // A length that is off by one lands on some other char, not the field's 0x1E.
                if (sData[sData.Length - 1] != '\u001E')
                {
                    return "Field Length doesn't match the recorded lengths (" + sTag + ")";
                }
                // A data field needs two indicators, a 0x1F at index 2 and at least one more char.
                if (!sTag.StartsWith("00") && (sData.Length < 4 || sData[2] != '\u001F'))
                {
                    return "Field " + sTag + " has no indicators and subfields";
                }
            }
            return "";
        }
    }
}

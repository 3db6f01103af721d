// AACR2 to RDA: the plain core. Each option of the RDA Helper window has one working rule
// (below, at each option); the whole body of RDA conversion rules is not attempted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
    public partial class meedit60
    {
        /// <summary>
        /// The AACR2 to RDA options of the RDA Helper window.
        /// </summary>
        public class RDAFields
        {
            public bool f040 = false;
            public bool fQualified_Info = false;
            public bool dGMD = false;
            public bool fGMD = false;
            public bool fAbbrev = false;
            public bool f260 = false;
            public bool f336 = false;
            public bool f337_338 = false;
            public bool f344 = false;
            public bool f345 = false;
            public bool f346 = false;
            public bool f347 = false;
            public bool f380 = false;
            public bool f381 = false;
            public bool f264_sign = false;
        }

        private bool pRDAErr = false;
        private string pRDAErrMessage = "";

        public bool RDAFillProcessErr
        {
            get { return pRDAErr; }
        }

        public string RDAFillProcessErrorMessage
        {
            get { return pRDAErrMessage; }
        }

        /// <summary>
        /// Abbreviations written out when no abbreviation file is given (abbreviation, tab, full
        /// form is the file's format too).
        /// </summary>
        private static readonly string[] DEFAULT_ABBREVIATIONS = new string[]
        {
            "[S.l.]\t[Place of publication not identified]",
            "[s.n.]\t[publisher not identified]",
            "p.\tpages",
            "v.\tvolumes",
            "ill.\tillustrations",
            "col.\tcolor",
            "ed.\tedition",
            "rev.\trevised",
            "cm.\tcm",
            "ca.\tapproximately",
            "facsims.\tfacsimiles",
            "ports.\tportraits",
            "diagrs.\tdiagrams",
            "sd.\tsound",
            "min.\tminutes"
        };

        /// <summary>
        /// Converts the AACR2 records of the mnemonic file sSource to RDA and writes them to
        /// sDest. sAbbrevFile: "abbreviation<tab>full form" lines; sFieldFile: the tags whose
        /// abbreviations are written out (one a line, or "," between); missing files mean the
        /// built-in lists. iFailed is the number of records that could not be converted (they are
        /// written as they were). Raises UpdateStatus per record. Returns sDest.
        /// </summary>
        public string AACR2TwoRDA(string sSource, string sDest, RDAFields objFields, string sAbbrevFile, string sFieldFile, ref int iFailed)
        {
            // The error state is cleared at the start of every call, so the flag and message
            // describe only this run and not an earlier one.
            pRDAErr = false;
            pRDAErrMessage = "";
            iFailed = 0;
            // Without options every rule is off, so each record is read, passed through RDARecord
            // unchanged and written back.
            if (objFields == null)
            {
                objFields = new RDAFields();
            }
            List<List<string>> records;
            // If the source cannot be read, nothing is written, "" is returned, and iFailed stays
            // 0; only RDAFillProcessErr and the message report the failure.
            try
            {
                records = ReadRecords(sSource);
            }
            catch (Exception ex)
            {
                pRDAErr = true;
                pRDAErrMessage = ex.Message;
                return "";
            }

            // Both lists are loaded once and shared by every record in the loop.
            List<KeyValuePair<string, string>> abbrevs = LoadAbbreviations(sAbbrevFile);
            List<string> abbrevTags = LoadAbbreviationTags(sFieldFile);

            for (int r = 0; r < records.Count; r++)
            {
                try
                {
                    // RDARecord works on a copy, so when it throws, records[r] keeps the record as
                    // read and that is what is written; LogChange calls made before the throw stay
                    // made.
                    records[r] = RDARecord(records[r], objFields, abbrevs, abbrevTags, r + 1);
                }
                catch (Exception ex)
                {
                    iFailed++;
                    pRDAErr = true;
                    // Messages accumulate, one line per failed record, numbered from 1 like the
                    // log.
                    pRDAErrMessage += "Record " + (r + 1).ToString() + ": " + ex.Message + Environment.NewLine;
                }
                RaiseUpdateStatus();
            }
            // All records are written at once after the loop; an exception from WriteRecords is
            // not caught here.
            WriteRecords(sDest, records);
            return sDest;
        }

        /// <summary>
        /// A given file replaces the built-in list entirely rather than adding to it; the pairs are
        /// applied in file order, so an earlier replacement's output can be matched by a later
        /// abbreviation.
        /// </summary>
        private List<KeyValuePair<string, string>> LoadAbbreviations(string sFile)
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            IEnumerable<string> lines = DEFAULT_ABBREVIATIONS;
            if (!string.IsNullOrEmpty(sFile) && File.Exists(sFile))
            {
                lines = File.ReadAllLines(sFile, Encoding.UTF8);
            }
            foreach (string sLine in lines)
            {
                // Comment lines and lines without a tab are skipped; on a line with several tabs
                // only the first two columns are used.
                if (sLine.StartsWith("#") || sLine.IndexOf('\t') == -1)
                {
                    continue;
                }
                string[] parts = sLine.Split('\t');
                // An empty abbreviation is dropped, which lets RDARecord index kv.Key[0] without
                // checking the length.
                if (parts[0].Length > 0)
                {
                    list.Add(new KeyValuePair<string, string>(parts[0], parts[1]));
                }
            }
            return list;
        }

        /// <summary>
        /// Tags from the file may be split by commas, tabs or spaces in any mix; if none are found,
        /// including when no file is given, the six built-in tags are used.
        /// </summary>
        private List<string> LoadAbbreviationTags(string sFile)
        {
            List<string> tags = new List<string>();
            if (!string.IsNullOrEmpty(sFile) && File.Exists(sFile))
            {
                foreach (string sLine in File.ReadAllLines(sFile, Encoding.UTF8))
                {
                    if (sLine.StartsWith("#"))
                    {
                        continue;
                    }
                    foreach (string sTag in sLine.Split(new char[] { ',', '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        tags.Add(CleanTag(sTag));
                    }
                }
            }
            if (tags.Count == 0)
            {
                tags.AddRange(new string[] { "250", "260", "264", "300", "500", "504" });
            }
            return tags;
        }

        /// <summary>
        /// Works on a copy of the record, so the caller's list is untouched until the result is
        /// assigned back. The leader type, the 007 and the GMD are read once, before any rule runs;
        /// later edits to the leader or the 245 do not change cType, c007 or sGMD.
        /// </summary>
        private List<string> RDARecord(List<string> record, RDAFields o, List<KeyValuePair<string, string>> abbrevs, List<string> abbrevTags, int iRecord)
        {
            List<string> rec = new List<string>(record);
            string sLeader = FirstLineData(rec, "LDR");
            // With no leader, or one too short for position 6, the type defaults to 'a', which
            // yields text, unmediated and volume in the 336/337/338 rules.
            char cType = sLeader.Length > 6 ? sLeader[6] : 'a';
            string s007 = FirstLineData(rec, "007");
            char c007 = s007.Length > 0 ? s007[0] : ' ';
            string sGMD = "";

            // 040: "$erda" added (a new 040 when there is none); leader/18 set to "i" (ISBD).
            if (o.f040)
            {
                // Only the first 040 is looked at and extended.
                int i040 = FindTag(rec, "040");
                if (i040 == -1)
                {
                    // The two backslashes in the mnemonic line are the two blank indicators.
                    Put(rec, "=040  \\\\$erda", iRecord);
                }
                else if (rec[i040].IndexOf("$erda") == -1)
                {
                    Change(rec, i040, rec[i040] + "$erda", iRecord);
                }
                int iLdr = FindTag(rec, "LDR");
                // Position 18 of the leader is replaced only when it is 'a'; for example "...a..."
                // at index 18 becomes "...i...", and every other character is kept.
                if (iLdr > -1 && sLeader.Length > 18 && sLeader[18] == 'a')
                {
                    Change(rec, iLdr, MakeLine("LDR", sLeader.Substring(0, 18) + "i" + sLeader.Substring(19)), iRecord);
                }
            }

            // Qualifying information: "0123456789 (pbk.)" in 020$a becomes $a0123456789$qpbk.
            if (o.fQualified_Info)
            {
                // ISBN (020) and ISSN (022) fields are both handled.
                for (int i = 0; i < rec.Count; i++)
                {
                    if (GetTag(rec[i]) != "020" && GetTag(rec[i]) != "022")
                    {
                        continue;
                    }
                    DataField f = DataField.Parse(rec[i]);
                    bool bChanged = false;
                    for (int k = 0; k < f.Subfields.Count; k++)
                    {
                        if (f.Subfields[k].Key != 'a')
                        {
                            continue;
                        }
                        // Example: "0123456789 (pbk.) :" gives group 1 "0123456789" and group 2
                        // "pbk.", and the trailing ":" is dropped. A value with no parenthesis
                        // does not match and is left alone.
                        Match m = Regex.Match(f.Subfields[k].Value, @"^\s*(\S+)\s*\((.+)\)\s*[.:;]?\s*$");
                        if (m.Success)
                        {
                            f.Subfields[k] = new KeyValuePair<char, string>('a', m.Groups[1].Value);
                            // The new $q is inserted right after $a; the loop then reaches it at
                            // k+1 and skips it because its key is not 'a'.
                            f.Subfields.Insert(k + 1, new KeyValuePair<char, string>('q', m.Groups[2].Value.Trim()));
                            bChanged = true;
                        }
                    }
                    if (bChanged)
                    {
                        Change(rec, i, f.ToLine(), iRecord);
                    }
                }
            }

            // GMD: deleted from 245$h (the punctuation before it moves to the subfield before).
            int i245 = FindTag(rec, "245");
            if (i245 > -1)
            {
                DataField f245 = DataField.Parse(rec[i245]);
                string sH = f245.First('h');
                if (sH != null)
                {
                    // The square bracket and everything from "]" on are stripped, so
                    // "[videorecording] /" gives "videorecording"; this bare term feeds MediaType
                    // for 337.
                    sGMD = Regex.Replace(sH, @"^\s*\[|\].*$", "").Trim();
                }
                if (o.dGMD && sH != null)
                {
                    for (int k = 0; k < f245.Subfields.Count; k++)
                    {
                        if (f245.Subfields[k].Key == 'h')
                        {
                            // The text after "]" is the ISBD punctuation that followed the GMD;
                            // for "[sound recording] :" the tail is ":".
                            Match m = Regex.Match(f245.Subfields[k].Value, @"\]\s*(.*)$");
                            string sTail = m.Success ? m.Groups[1].Value.Trim() : "";
                            f245.Subfields.RemoveAt(k);
                            // The tail goes onto the end of the subfield before, so "$aTitle"
                            // becomes "$aTitle :". When $h is the first subfield, the tail is
                            // dropped.
                            if (k > 0 && sTail.Length > 0)
                            {
                                f245.Subfields[k - 1] = new KeyValuePair<char, string>(f245.Subfields[k - 1].Key, f245.Subfields[k - 1].Value.TrimEnd() + " " + sTail);
                            }
                            // Stepping back after the removal makes the loop look again at the
                            // same index, so every $h is removed, not only the first.
                            k--;
                        }
                    }
                    Change(rec, i245, f245.ToLine(), iRecord);
                }
                // Create GMD: a record without one gets 245$h from its type.
                else if (o.fGMD && sH == null)
                {
                    string sNewGMD = GMDFor(cType, c007);
                    if (sNewGMD.Length > 0)
                    {
                        // The new $h goes after the last $a, $n or $p. For "$aTitle$nPart 1$bsub"
                        // iAfter is 2, so it lands before $b; with none of those codes it goes
                        // first.
                        int iAfter = 0;
                        for (int k = 0; k < f245.Subfields.Count; k++)
                        {
                            if ("anp".IndexOf(f245.Subfields[k].Key) > -1)
                            {
                                iAfter = k + 1;
                            }
                        }
                        // Only the brackets are added; no punctuation around the new $h is
                        // changed.
                        f245.Subfields.Insert(iAfter, new KeyValuePair<char, string>('h', "[" + sNewGMD + "]"));
                        Change(rec, i245, f245.ToLine(), iRecord);
                    }
                }
            }

            // 260 becomes 264 \1 (publication); a copyright date "c1999" goes to its own 264 \4.
            if (o.f260)
            {
                int i260 = FindTag(rec, "260");
                // The conversion is skipped when the record already has a 264, and only the first
                // 260 is converted.
                if (i260 > -1 && FindTag(rec, "264") == -1)
                {
                    DataField f260 = DataField.Parse(rec[i260]);
                    DataField f264 = new DataField();
                    f264.Tag = "264";
                    f264.Indicators = "\\1";
                    string sCopyright = "";
                    foreach (KeyValuePair<char, string> sf in f260.Subfields)
                    {
                        if (sf.Key == 'c')
                        {
                            Match m = Regex.Match(sf.Value, @"^(.*?)\s*,?\s*(?:c|\{copy\}|©)\s*([0-9]{4})(.*)$");
                            if (m.Success && m.Groups[1].Value.Trim().Length > 0)
                            {
                                f264.Subfields.Add(new KeyValuePair<char, string>('c', m.Groups[1].Value.Trim() + m.Groups[3].Value));
                                sCopyright = m.Groups[2].Value;
                            }
                            else if (m.Success)
                            {
                                f264.Subfields.Add(new KeyValuePair<char, string>('c', "[" + m.Groups[2].Value + "]" + m.Groups[3].Value));
                                sCopyright = m.Groups[2].Value;
                            }
                            else
                            {
                                f264.Subfields.Add(sf);
                            }
                        }
                        else
                        {
                            f264.Subfields.Add(sf);
                        }
                    }
                    // The removal is logged as one change with an empty replacement; Put below
                    // logs the new 264 separately.
                    LogChange(iRecord, rec[i260], "", "RDA: 260 to 264");
                    // The 260 is removed before Put, so InsertPosition places the 264 in a record
                    // that no longer has the 260.
                    rec.RemoveAt(i260);
                    Put(rec, f264.ToLine(), iRecord);
                    if (sCopyright.Length > 0)
                    {
                        string sSign = o.f264_sign ? "\u00a9" : "{copy}";
                        Put(rec, "=264  \\4$c" + sSign + sCopyright, iRecord);
                    }
                }
            }

            // Abbreviations written out in the listed fields.
            if (o.fAbbrev)
            {
                for (int i = 0; i < rec.Count; i++)
                {
                    string sTag = GetTag(rec[i]);
                    // Control fields are skipped even when listed, since they have no subfields to
                    // parse.
                    if (!abbrevTags.Contains(sTag) || IsControlTag(sTag))
                    {
                        continue;
                    }
                    DataField f = DataField.Parse(rec[i]);
                    bool bChanged = false;
                    for (int k = 0; k < f.Subfields.Count; k++)
                    {
                        string sValue = f.Subfields[k].Value;
                        string sNew = sValue;
                        // After the number 1 alone, the singular: "1 v." is "1 volume", "1 p." is "1 page".
                        sNew = Regex.Replace(sNew, @"(?<!\S)1 v\.", "1 volume");
                        sNew = Regex.Replace(sNew, @"(?<!\S)1 p\.", "1 page");
                        foreach (KeyValuePair<string, string> kv in abbrevs)
                        {
                            // A word abbreviation only where a word starts: "p." but not the end
                            // of "Group.".
                            string sPattern = Regex.Escape(kv.Key);
                            // Only abbreviations that begin with a letter or digit get the guard;
                            // bracketed ones such as "[S.l.]" match anywhere in the value.
                            if (char.IsLetterOrDigit(kv.Key[0]))
                            {
                                sPattern = @"(?<![A-Za-z])" + sPattern;
                            }
                            // A "$" in the replacement would be read as a group reference by
                            // Regex.Replace, so it is doubled to stay a literal "$".
                            sNew = Regex.Replace(sNew, sPattern, kv.Value.Replace("$", "$$"));
                        }
                        if (sNew != sValue)
                        {
                            f.Subfields[k] = new KeyValuePair<char, string>(f.Subfields[k].Key, sNew);
                            bChanged = true;
                        }
                    }
                    if (bChanged)
                    {
                        Change(rec, i, f.ToLine(), iRecord);
                    }
                }
            }

            // 336/337/338 from the leader type and the 007.
            if (o.f336 && FindTag(rec, "336") == -1)
            {
                // The first element is the term for $a and the second the code for $b.
                string[] c = ContentType(cType);
                Put(rec, "=336  \\\\$a" + c[0] + "$b" + c[1] + "$2rdacontent", iRecord);
            }
            if (o.f337_338)
            {
                // A resource counts as online when it has any 856 or when 007/01 is 'r'.
                bool bOnline = FindTag(rec, "856") > -1 || (s007.Length > 1 && s007[1] == 'r');
                // sGMD was taken from 245$h before any deletion, so a GMD removed by the dGMD
                // option still informs the media type.
                string[] m = MediaType(cType, c007, sGMD);
                if (FindTag(rec, "337") == -1)
                {
                    Put(rec, "=337  \\\\$a" + m[0] + "$b" + m[1] + "$2rdamedia", iRecord);
                }
                if (FindTag(rec, "338") == -1)
                {
                    // The carrier is chosen from the media code just computed, so the 337 and 338
                    // stay consistent.
                    string[] c = CarrierType(m[1], bOnline);
                    Put(rec, "=338  \\\\$a" + c[0] + "$b" + c[1] + "$2rdacarrier", iRecord);
                }
            }
            // 344 sound: sound recordings, digital when the 007 speed is 1.4 m/s (compact disc).
            if (o.f344 && FindTag(rec, "344") == -1 && (cType == 'i' || cType == 'j' || c007 == 's'))
            {
                // A record typed 'i' or 'j' with no sound 007 still gets a 344, and it is marked
                // analog.
                bool bDigital = s007.Length > 3 && s007[0] == 's' && s007[3] == 'f';
                Put(rec, "=344  \\\\$a" + (bDigital ? "digital" : "analog") + "$2rdatr", iRecord);
            }
            // 345 projection: motion pictures (007 "m").
            if (o.f345 && FindTag(rec, "345") == -1 && c007 == 'm')
            {
                // The same fixed value is written for every motion picture.
                Put(rec, "=345  \\\\$aStandard sound aperture", iRecord);
            }
            // 346 video: the format of 007/04 of a videorecording.
            if (o.f346 && FindTag(rec, "346") == -1 && c007 == 'v' && s007.Length > 4)
            {
                // Codes VideoFormat does not know give "", and then no 346 is added.
                string sFormat = VideoFormat(s007[4]);
                if (sFormat.Length > 0)
                {
                    Put(rec, "=346  \\\\$a" + sFormat + "$2rdavf", iRecord);
                }
            }
            // 347 digital file: the file type of electronic resources.
            if (o.f347 && FindTag(rec, "347") == -1 && (cType == 'm' || c007 == 'c'))
            {
                // An electronic resource whose leader type is not in FileType's list, for example
                // 'a' with a 007 'c', gets "text file".
                Put(rec, "=347  \\\\$a" + FileType(cType) + "$2rdaft", iRecord);
            }
            // 380 form of work: the first genre heading.
            if (o.f380 && FindTag(rec, "380") == -1)
            {
                // Only the first 655 is used, with trailing periods and spaces trimmed from its
                // $a.
                int i655 = FindTag(rec, "655");
                if (i655 > -1)
                {
                    string sForm = DataField.Parse(rec[i655]).First('a');
                    if (!string.IsNullOrEmpty(sForm))
                    {
                        Put(rec, "=380  \\\\$a" + sForm.TrimEnd('.', ' '), iRecord);
                    }
                }
            }
            // 381 other distinguishing characteristic: the version ($s) of the uniform title.
            if (o.f381 && FindTag(rec, "381") == -1)
            {
                // 130 is checked before 240, and the first $s found ends the search, so at most
                // one 381 is added.
                foreach (string sTag in new string[] { "130", "240" })
                {
                    int iUT = FindTag(rec, sTag);
                    if (iUT > -1)
                    {
                        string sVersion = DataField.Parse(rec[iUT]).First('s');
                        if (!string.IsNullOrEmpty(sVersion))
                        {
                            Put(rec, "=381  \\\\$a" + sVersion.TrimEnd('.', ' '), iRecord);
                            break;
                        }
                    }
                }
            }
            return rec;
        }

        /// <summary>
        /// A missing tag gives "", so callers can test Length instead of checking for null.
        /// </summary>
        private static string FirstLineData(List<string> rec, string sTag)
        {
            int i = FindTag(rec, sTag);
            return i > -1 ? GetData(rec[i]) : "";
        }

        /// <summary>
        /// A linear scan that returns the first line with the tag, or -1; the rules above act only
        /// on that first occurrence.
        /// </summary>
        private static int FindTag(List<string> rec, string sTag)
        {
            for (int i = 0; i < rec.Count; i++)
            {
                if (GetTag(rec[i]) == sTag)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The line is placed by InsertPosition for its tag rather than appended, and it is logged
        /// with an empty original.
        /// </summary>
        private void Put(List<string> rec, string sLine, int iRecord)
        {
            rec.Insert(InsertPosition(rec, GetTag(sLine), false), sLine);
            LogChange(iRecord, "", sLine, "RDA");
        }

        /// <summary>
        /// The change is logged before the assignment so that the log still gets the old line.
        /// </summary>
        private void Change(List<string> rec, int i, string sLine, int iRecord)
        {
            LogChange(iRecord, rec[i], sLine, "RDA");
            rec[i] = sLine;
        }

        /// <summary>
        /// Leader/06 codes not listed, such as 'a' and 't', fall to text; each result is term, then
        /// code.
        /// </summary>
        private static string[] ContentType(char cType)
        {
            switch (cType)
            {
                case 'c':
                case 'd':
                    return new string[] { "notated music", "ntm" };
                case 'e':
                case 'f':
                    return new string[] { "cartographic image", "cri" };
                case 'g':
                    return new string[] { "two-dimensional moving image", "tdi" };
                case 'i':
                    return new string[] { "spoken word", "spw" };
                case 'j':
                    return new string[] { "performed music", "prm" };
                case 'k':
                    return new string[] { "still image", "sti" };
                case 'm':
                    return new string[] { "computer program", "cop" };
                case 'r':
                    return new string[] { "three-dimensional form", "tdf" };
                case 'o':
                case 'p':
                    return new string[] { "other", "xxx" };
                default:
                    return new string[] { "text", "txt" };
            }
        }

        /// <summary>
        /// The tests run in priority order, so the first match wins: a music record ('j') whose GMD
        /// says "electronic resource" is computer, not audio. When nothing matches, the result is
        /// unmediated.
        /// </summary>
        private static string[] MediaType(char cType, char c007, string sGMD)
        {
            string sG = sGMD.ToLower();
            if (c007 == 'c' || cType == 'm' || sG.IndexOf("electronic") > -1)
            {
                return new string[] { "computer", "c" };
            }
            if (c007 == 's' || cType == 'i' || cType == 'j' || sG.IndexOf("sound") > -1)
            {
                return new string[] { "audio", "s" };
            }
            if (c007 == 'v' || cType == 'g' || sG.IndexOf("video") > -1)
            {
                return new string[] { "video", "v" };
            }
            if (c007 == 'h' || sG.IndexOf("micro") > -1)
            {
                return new string[] { "microform", "h" };
            }
            if (c007 == 'g' || c007 == 'm')
            {
                return new string[] { "projected", "g" };
            }
            return new string[] { "unmediated", "n" };
        }

        /// <summary>
        /// Only the computer media type distinguishes online from disc; the other media codes each
        /// map to one fixed carrier, and any other code gives volume.
        /// </summary>
        private static string[] CarrierType(string sMedia, bool bOnline)
        {
            switch (sMedia)
            {
                case "c":
                    return bOnline ? new string[] { "online resource", "cr" } : new string[] { "computer disc", "cd" };
                case "s":
                    return new string[] { "audio disc", "sd" };
                case "v":
                    return new string[] { "videodisc", "vd" };
                case "h":
                    return new string[] { "microfiche", "he" };
                case "g":
                    return new string[] { "film reel", "mr" };
                default:
                    return new string[] { "volume", "nc" };
            }
        }

        /// <summary>
        /// The tests run in priority order; "" is returned for text and other unlisted types, and
        /// then no 245$h is created.
        /// </summary>
        private static string GMDFor(char cType, char c007)
        {
            if (cType == 'm' || c007 == 'c')
            {
                return "electronic resource";
            }
            if (cType == 'i' || cType == 'j')
            {
                return "sound recording";
            }
            if (cType == 'g')
            {
                return c007 == 'm' ? "motion picture" : "videorecording";
            }
            if (cType == 'e' || cType == 'f')
            {
                return "cartographic material";
            }
            if (cType == 'c' || cType == 'd')
            {
                return "music";
            }
            if (c007 == 'h')
            {
                return "microform";
            }
            return "";
        }

        /// <summary>
        /// Only these five 007/04 codes are known; any other code gives "".
        /// </summary>
        private static string VideoFormat(char c)
        {
            switch (c)
            {
                case 'a':
                    return "Beta";
                case 'b':
                    return "VHS";
                case 'v':
                    return "DVD video";
                case 's':
                    return "Blu-ray";
                case 'g':
                    return "Laser optical";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Leader types not listed, including 'a', give "text file".
        /// </summary>
        private static string FileType(char cType)
        {
            switch (cType)
            {
                case 'i':
                case 'j':
                    return "audio file";
                case 'g':
                    return "video file";
                case 'k':
                    return "image file";
                case 'e':
                case 'f':
                    return "data file";
                case 'm':
                    return "program file";
                default:
                    return "text file";
            }
        }
    }
}

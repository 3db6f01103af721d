/*
 * Provides batch conversion of a folder of files, splitting and joining of MARC files, delimited
 * text export, and character-set re-encoding of mnemonic and binary record files. BatchProcess
 * walks the folder and filters names with MatchesExtension. It sends each file to one conversion
 * method and mirrors subfolders under processed_files. Split_MARCFile and Join_MARCFile use
 * IsBinaryMarc to tell binary records from blank-line-separated mnemonic text. Delimited_Output
 * loads records through LoadRecords and builds each cell with ColumnValue and TrimPunctuation,
 * while the encoding conversions chain ReadMnemonicAs into WriteMnemonicAs. BatchProcess and
 * Split_MARCFile stop early when the shared b_CancelEvent flag is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace mengine60
{
    /// <summary>Batch processing, split, join, delimited export and character-set conversion of files.</summary>
    public partial class mengine60
    {
        // ------------------------------------------------------------------ batch

        internal static bool MatchesExtension(string sFile, string[] exts)
        {
            // Tracks whether any non-blank extension was given. For example, an empty sExtensions
            // splits to a single "" entry, so nothing sets this and every file matches.
            bool any = false;
            foreach (string e in exts)
            {
                // Drops a leading wildcard so "*.mrc" and ".mrc" both become ".mrc". A bare "*"
                // becomes empty and is skipped like a blank entry.
                string x = e.Trim().TrimStart('*');
                if (x.Length == 0) continue;
                any = true;
                // The match is a case-insensitive suffix test on the whole path, so "a.MRC"
                // matches ".mrc".
                if (sFile.EndsWith(x, StringComparison.OrdinalIgnoreCase)) return true;
            }
            // Reached only when no extension matched. The file passes only if the list held no
            // usable extension at all.
            return !any;
        }

        /// <summary>
        /// Overload for callers without a stylesheet. It passes an empty XSLT, which the full
        /// overload hands on for MarcXML-to-MARC conversion.
        /// </summary>
        public int BatchProcess(ref string sDir, ref string sExtensions, BATCH_FUNCTIONS fn, out int lError, bool bSubfolders)
        {
            // A local copy is needed because the full overload takes the stylesheet by ref.
            string xslt = string.Empty;
            return BatchProcess(ref sDir, ref sExtensions, ref xslt, fn, out lError, bSubfolders);
        }

        /// <summary>
        /// Runs one conversion over every file of the folder whose name ends with one of the
        /// ";"-separated extensions (all files when none), optionally in subfolders too; the
        /// results go to &lt;dir&gt;/processed_files (.mrk, .mrc or .xml). sXSLT is the MARCXML
        /// stylesheet for MarcXMLToMarc ("" = the engine's own reader). UpdateStatus is raised
        /// for each file and b_CancelEvent stops the run. Returns the number of files converted;
        /// lError is the number of files that failed, or a negative error (-8 folder not valid,
        /// -9 cannot create the output folder).
        /// </summary>
        public int BatchProcess(ref string sDir, ref string sExtensions, ref string sXSLT, BATCH_FUNCTIONS fn, out int lError, bool bSubfolders)
        {
            lError = 0;
            // A folder problem is reported both as the return value and through lError.
            if (string.IsNullOrEmpty(sDir) || !Directory.Exists(sDir))
            {
                lError = ERR_DIRECTORY;
                return lError;
            }
            // Normalises the root to end with exactly one separator: "C:\data" and "C:\data\" both
            // give "C:\data\". The relative-path arithmetic below depends on this.
            string root = Path.GetFullPath(sDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string outRoot = root + "processed_files";
            try
            {
                // CreateDirectory does nothing when the folder already exists, so repeated runs
                // reuse it.
                Directory.CreateDirectory(outRoot);
            }
            catch
            {
                lError = -9;
                return lError;
            }
            string[] exts = (sExtensions ?? string.Empty).Split(';');
            // The list is taken before any output is written. Outputs made during the run
            // therefore do not enter it, and earlier outputs are filtered out below.
            string[] files = Directory.GetFiles(root, "*", bSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            // Ordinal sorting gives a fixed processing order, so status events and results come in
            // the same sequence on every run.
            Array.Sort(files, StringComparer.Ordinal);
            string ext;
            // The output extension follows the conversion: breaking gives text ".mrk", MARC-to-XML
            // gives ".xml", and the rest give binary ".mrc".
            switch (fn)
            {
                case BATCH_FUNCTIONS.MarcBreaker: ext = ".mrk"; break;
                case BATCH_FUNCTIONS.MarcToMarcXML: ext = ".xml"; break;
                default: ext = ".mrc"; break;
            }
            int done = 0;
            int failed = 0;
            foreach (string file in files)
            {
                // Cancellation is checked once per file. A file already being converted finishes
                // before the loop stops.
                if (b_CancelEvent) break;
                string full = Path.GetFullPath(file);
                // Skips files inside processed_files so results of a previous run are not fed back
                // in as sources.
                if (full.StartsWith(outRoot + Path.DirectorySeparatorChar)) continue;
                if (!MatchesExtension(full, exts)) continue;
                // Computes the subfolder path relative to the root. With root "/d/" (length 3), a
                // file in "/d/sub" gives Substring(2) = "/sub", trimmed to "sub". A file directly
                // in "/d" has a directory length of 2, not above 2, so it gets "".
                string rel = Path.GetDirectoryName(full).Length > root.Length - 1 ? Path.GetDirectoryName(full).Substring(root.Length - 1).TrimStart(Path.DirectorySeparatorChar) : string.Empty;
                string destDir = rel.Length > 0 ? Path.Combine(outRoot, rel) : outRoot;
                Directory.CreateDirectory(destDir);
                string src = full;
                // Only the extension changes, so "x.dat" and "x.mrc" in the same folder both
                // target "x.mrc" for a binary conversion.
                string dest = Path.Combine(destDir, Path.GetFileNameWithoutExtension(full) + ext);
                int err;
                int ret;
                switch (fn)
                {
                    case BATCH_FUNCTIONS.MarcBreaker:
                        ret = ReadMarc(ref src, ref dest, out err);
                        break;
                    case BATCH_FUNCTIONS.MarcMaker:
                        ret = ReadMnemonic(ref src, ref dest, out err);
                        break;
                    case BATCH_FUNCTIONS.MarcToMarcXML:
                        ret = ReadMARCXML(ref src, ref dest, true, out err);
                        break;
                    default:
                        // The default branch covers every other function value and sends it to
                        // MarcXML-to-MARC with the caller's stylesheet.
                        ret = MarcXmlToMarc(src, dest, sXSLT, false, 1, out err);
                        break;
                }
                RaiseStatus();
                // A file counts as failed when either the return value or the error output is
                // negative. Failures do not stop the run.
                if (err < 0 || ret < 0)
                    failed++;
                else
                    done++;
            }
            // On a completed run, lError carries the failure count rather than an error code.
            lError = failed;
            return done;
        }

        // ------------------------------------------------------------------ split / join

        internal static bool IsBinaryMarc(byte[] data)
        {
            // Skips leading line breaks, spaces and UTF-8 byte-order-mark bytes before examining
            // the record.
            int p = 0;
            while (p < data.Length && (data[p] == 0x0A || data[p] == 0x0D || data[p] == 0x20 || data[p] == 0xEF || data[p] == 0xBB || data[p] == 0xBF)) p++;
            // Binary MARC starts with a 24-byte leader whose first five characters are the decimal
            // record length. Anything shorter, or not starting with five digits, is treated as
            // text.
            if (data.Length - p < 24) return false;
            for (int i = 0; i < 5; i++)
                if (data[p + i] < (byte)'0' || data[p + i] > (byte)'9') return false;
            return true;
        }

        /// <summary>
        /// Splits a MARC file (binary, or mnemonic text) into files of iRecords records,
        /// &lt;dest&gt;/msplit00000000.mrc, msplit00000001.mrc ... (sName replaces "msplit" when
        /// given; iStart is the first number). At most iMaxFiles files when it is above 0. Returns
        /// the zero-based index of the last file written, negative on error.
        /// </summary>
        public int Split_MARCFile(ref string sSource, ref string sDestFolder, int iRecords, int iMaxFiles, string sName, int iStart)
        {
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource)) return ERR_NOT_FOUND;
            if (string.IsNullOrEmpty(sDestFolder)) return ERR_DIRECTORY;
            try
            {
                Directory.CreateDirectory(sDestFolder);
            }
            catch
            {
                return -9;
            }
            // A record count below 1 falls back to 1000 records per file.
            if (iRecords < 1) iRecords = 1000;
            if (string.IsNullOrEmpty(sName)) sName = "msplit";
            // The whole source is read into memory, and the split records are held as byte arrays
            // before writing.
            byte[] data = File.ReadAllBytes(sSource);
            List<byte[]> chunks = new List<byte[]>();
            string ext;
            // Binary input is split by the record class, while text input is split on blank lines
            // below.
            if (IsBinaryMarc(data))
            {
                chunks = MarcRecord.SplitRecords(data);
                ext = ".mrc";
            }
            else
            {
                bool bUnicode;
                string text = ReadMnemonicText(sSource, out bUnicode);
                Encoding enc = bUnicode ? UTF8NoBom : Latin1;
                // Line endings are first unified to "\n" so one "\n\n" separator finds blank lines
                // in both CRLF and LF files.
                foreach (string rec in text.Replace("\r\n", "\n").Split(new string[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (rec.Trim().Length == 0) continue;
                    // Each record is written back with CRLF line endings and one trailing blank
                    // line, in the same encoding it was read in. That keeps a split file readable
                    // as mnemonic text on its own.
                    chunks.Add(enc.GetBytes(rec.Trim('\n').Replace("\n", "\r\n") + "\r\n\r\n"));
                }
                // Text parts keep the source's own extension, falling back to ".mrk" when it has
                // none.
                ext = Path.GetExtension(sSource);
                if (string.IsNullOrEmpty(ext)) ext = ".mrk";
            }
            // Starts at -1 so the first record opens file 0. With no records at all, -1 is
            // returned.
            int fileIndex = -1;
            FileStream fs = null;
            try
            {
                for (int i = 0; i < chunks.Count; i++)
                {
                    if (b_CancelEvent) break;
                    // Opens a new file every iRecords records. With iRecords 2 and 5 records,
                    // files open at records 0, 2 and 4, giving indexes 0 to 2 and a return of 2.
                    if (i % iRecords == 0)
                    {
                        if (fs != null) fs.Close();
                        fs = null;
                        // Checked before opening the next file. With iMaxFiles 2 in that example,
                        // record 4 stops the run, and 1 is returned after two full files.
                        if (iMaxFiles > 0 && fileIndex + 1 >= iMaxFiles) break;
                        fileIndex++;
                        // The number is iStart plus the file index, padded to eight digits. With
                        // iStart 5 the first file is "msplit00000005.mrc".
                        string name = Path.Combine(sDestFolder, sName + (iStart + fileIndex).ToString("D8") + ext);
                        fs = new FileStream(name, FileMode.Create, FileAccess.Write);
                        RaiseStatus();
                    }
                    fs.Write(chunks[i], 0, chunks[i].Length);
                }
            }
            catch
            {
                // Any write or create failure is reported as a permission error. The finally block
                // still closes the open file.
                return ERR_PERMISSION;
            }
            finally
            {
                if (fs != null) fs.Close();
            }
            return fileIndex;
        }

        /// <summary>
        /// Joins the "|"-separated files into sDest, appended after what sDest already holds;
        /// mnemonic files are kept apart by a blank line. Returns the number of files joined.
        /// </summary>
        public int Join_MARCFile(ref string sFiles, ref string sDest)
        {
            if (string.IsNullOrEmpty(sFiles) || string.IsNullOrEmpty(sDest)) return ERR_NOT_FOUND;
            int n = 0;
            try
            {
                // Append mode creates sDest when missing and otherwise keeps its current contents
                // ahead of the joined data.
                using (FileStream fs = new FileStream(sDest, FileMode.Append, FileAccess.Write))
                {
                    foreach (string f in sFiles.Split('|'))
                    {
                        string file = f.Trim();
                        if (file.Length == 0 || !File.Exists(file)) continue;
                        // Skips sDest itself, since reading the file being appended to would copy
                        // it into itself.
                        if (Path.GetFullPath(file) == Path.GetFullPath(sDest)) continue;
                        byte[] data = File.ReadAllBytes(file);
                        if (data.Length == 0) continue;
                        if (!IsBinaryMarc(data))
                        {
                            // text records: make sure the last record ends with a blank line
                            string tail = Latin1.GetString(data, Math.Max(0, data.Length - 4), Math.Min(4, data.Length)).Replace("\r", "");
                            fs.Write(data, 0, data.Length);
                            // Pads only what is missing. A file ending in one line break gets one
                            // more "\r\n", a file ending in a blank line gets nothing, and
                            // otherwise "\r\n\r\n" is added.
                            string pad = tail.EndsWith("\n\n") ? "" : (tail.EndsWith("\n") ? "\r\n" : "\r\n\r\n");
                            byte[] pb = Encoding.ASCII.GetBytes(pad);
                            fs.Write(pb, 0, pb.Length);
                        }
                        else
                        {
                            // Binary records carry their own terminators, so they are appended as
                            // they are.
                            fs.Write(data, 0, data.Length);
                        }
                        n++;
                    }
                }
            }
            catch
            {
                return ERR_PERMISSION;
            }
            return n;
        }

        // ------------------------------------------------------------------ delimited export

        /// <summary>Records of a binary (bIsMARC) or mnemonic file, in Unicode.</summary>
        internal List<MarcRecord> LoadRecords(string sSource, bool bIsMARC)
        {
            byte[] data = File.ReadAllBytes(sSource);
            // The caller's flag forces binary reading. Otherwise the content test decides, and
            // text goes through the MARC-8 mnemonic path with automatic UTF-8 detection.
            if (bIsMARC || IsBinaryMarc(data))
                return ReadUnicodeRecords(data);
            return ReadMnemonicAs(sSource, 0);
        }

        internal static string TrimPunctuation(string s)
        {
            s = s.Trim();
            while (s.Length > 0 && " /:;,=".IndexOf(s[s.Length - 1]) >= 0) s = s.Substring(0, s.Length - 1).TrimEnd();
            // Removes a single final period unless it is part of ".." or follows an initial.
            // "Smith, J." keeps its period because the third character from the end is a space,
            // while "History." becomes "History" and "A." becomes "A".
            if (s.EndsWith(".") && !s.EndsWith("..") && (s.Length < 3 || s[s.Length - 3] != ' ' && s[s.Length - 3] != '.')) s = s.Substring(0, s.Length - 1);
            return s;
        }

        /// <summary>The value of one column spec ("000/06", "008/35-37", "245$a", "245$ab", "245", "880$6245$a") for a record.</summary>
        internal static string ColumnValue(MarcRecord r, string spec, string sRepeat, string sSubDelim, bool bNormalize)
        {
            spec = spec.Trim();
            // A spec needs at least a three-character tag; anything shorter yields an empty cell.
            if (spec.Length < 3) return string.Empty;
            string tag = spec.Substring(0, 3).ToUpper();
            string rest = spec.Substring(3);
            string link = null;
            // "880$6245$a" selects 880 fields whose $6 starts with "245" and then takes $a. The
            // link is the three characters after "$6", and the rest of the spec is read as usual.
            if (tag == "880" && rest.StartsWith("$6") && rest.Length >= 5)
            {
                link = rest.Substring(2, 3);
                rest = rest.Substring(5);
            }
            List<string> values = new List<string>();
            if (rest.StartsWith("/"))
            {
                string pos = rest.Substring(1);
                int a, b;
                string[] ab = pos.Split('-');
                // A position that is not a number yields an empty cell. A single position such as
                // "000/06" reads one character because the end equals the start.
                if (!int.TryParse(ab[0], out a)) return string.Empty;
                b = a;
                if (ab.Length > 1) int.TryParse(ab[1], out b);
                List<string> sources = new List<string>();
                if (tag == "000" || tag == "LDR") sources.Add(r.Leader);
                else foreach (MarcField f in r.Fields) if (f.Tag == tag) sources.Add(f.Data);
                foreach (string src in sources)
                {
                    // Clamps the end to the data: "008/35-37" on 36-character data yields only the
                    // character at 35. Sources shorter than the start position contribute nothing.
                    if (a < src.Length) values.Add(src.Substring(a, Math.Min(b, src.Length - 1) - a + 1));
                }
            }
            else
            {
                // "$ab" and "$a$b" both give the code set "ab". A bare tag gives an empty set,
                // meaning all subfields.
                string codes = rest.StartsWith("$") ? rest.Substring(1).Replace("$", "") : string.Empty;
                if (tag == "000" || tag == "LDR") values.Add(r.Leader);
                foreach (MarcField f in r.Fields)
                {
                    if (f.Tag != tag) continue;
                    // Control fields have no subfields, so their whole data is taken whatever
                    // subfield codes were asked for.
                    if (f.IsControl)
                    {
                        values.Add(f.Data);
                        continue;
                    }
                    List<KeyValuePair<string, string>> subs = f.Subfields;
                    if (link != null)
                    {
                        bool found = false;
                        foreach (KeyValuePair<string, string> kv in subs)
                            if (kv.Key == "6" && kv.Value.StartsWith(link)) found = true;
                        if (!found) continue;
                    }
                    List<string> parts = new List<string>();
                    foreach (KeyValuePair<string, string> kv in subs)
                    {
                        // With no codes listed, every subfield is taken, except that $6 is left
                        // out when a link is given. With codes listed, only those codes are taken,
                        // in the order they appear in the field.
                        if (codes.Length == 0 ? kv.Key != "6" || link == null : codes.IndexOf(kv.Key) >= 0)
                            parts.Add(bNormalize ? TrimPunctuation(kv.Value) : kv.Value);
                    }
                    // Fields without a matching subfield add no entry, so they do not leave empty
                    // repeats in the cell.
                    if (parts.Count > 0) values.Add(string.Join(sSubDelim, parts.ToArray()));
                }
            }
            if (bNormalize)
                for (int i = 0; i < values.Count; i++) values[i] = TrimPunctuation(values[i]);
            return string.Join(sRepeat, values.ToArray());
        }

        /// <summary>
        /// Writes one line a record with the listed fields (comma-separated specs) separated by
        /// sParams[0]; sParams[1] "True" trims ending punctuation; sParams[2] joins repeated
        /// fields (default ";"); sParams[3] joins several subfields of one field (default " ").
        /// The first line names the columns. The file is UTF-8. Returns the record count.
        /// </summary>
        public int Delimited_Output(ref string sSource, ref string sDest, ref string sFields, bool bIsMARC, ref string[] sParams)
        {
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource)) return ERR_NOT_FOUND;
            // Missing or empty parameters fall back to a tab delimiter, no trimming, ";" between
            // repeats and a space between subfields.
            string delim = sParams != null && sParams.Length > 0 && !string.IsNullOrEmpty(sParams[0]) ? sParams[0] : "\t";
            bool normalize = sParams != null && sParams.Length > 1 && string.Equals(sParams[1], "true", StringComparison.OrdinalIgnoreCase);
            string repeat = sParams != null && sParams.Length > 2 && !string.IsNullOrEmpty(sParams[2]) ? sParams[2] : ";";
            string subDelim = sParams != null && sParams.Length > 3 && !string.IsNullOrEmpty(sParams[3]) ? sParams[3] : " ";
            string[] specs = (sFields ?? string.Empty).Split(',');
            List<MarcRecord> recs;
            try
            {
                // Any failure while loading is reported as a format error before the output file
                // is created.
                recs = LoadRecords(sSource, bIsMARC);
            }
            catch
            {
                return ERR_FORMAT;
            }
            try
            {
                using (StreamWriter sw = new StreamWriter(sDest, false, UTF8NoBom))
                {
                    // The header repeats the specs exactly as given, including any spaces around
                    // the commas.
                    sw.Write(string.Join(delim, specs) + "\r\n");
                    foreach (MarcRecord r in recs)
                    {
                        List<string> cols = new List<string>();
                        foreach (string spec in specs)
                            cols.Add(ColumnValue(r, spec, repeat, subDelim, normalize).Replace(delim, " "));
                        sw.Write(string.Join(delim, cols.ToArray()) + "\r\n");
                        RaiseStatus();
                    }
                }
            }
            catch
            {
                return ERR_PERMISSION;
            }
            return recs.Count;
        }

        // ------------------------------------------------------------------ character sets

        /// <summary>A mnemonic file's records in Unicode, its text read as code 0 MARC-8 (with mnemonics), 1 UTF-8, or a code page number.</summary>
        internal List<MarcRecord> ReadMnemonicAs(string sFile, int iFrom)
        {
            List<MarcRecord> list = new List<MarcRecord>();
            // For codes 0 and 1, the UTF-8 detection of ReadMnemonicText chooses the decoding, not
            // iFrom itself.
            if (iFrom == 0 || iFrom == 1)
            {
                bool bUnicode;
                string text = ReadMnemonicText(sFile, out bUnicode);
                foreach (MarcRecord r in MarcRecord.ParseMnemonic(text))
                {
                    if (bUnicode)
                        list.Add(r.Convert(Marc8.MnemonicsToUnicode));
                    else
                        list.Add(r.Convert(s => Marc8.Decode(Marc8.FromMnemonics(s))));
                }
            }
            else
            {
                // Other codes are treated as a code page. Any mnemonics that remain in the decoded
                // text are then resolved to Unicode.
                string text = Encoding.GetEncoding(iFrom).GetString(File.ReadAllBytes(sFile));
                foreach (MarcRecord r in MarcRecord.ParseMnemonic(text))
                    list.Add(r.Convert(Marc8.MnemonicsToUnicode));
            }
            return list;
        }

        /// <summary>Writes Unicode records as a mnemonic file: code 0 MARC-8 mnemonics, 1 UTF-8 (leader/09 'a'), else that code page.</summary>
        internal void WriteMnemonicAs(List<MarcRecord> recs, string sFile, int iTo)
        {
            using (FileStream fs = new FileStream(sFile, FileMode.Create, FileAccess.Write))
            {
                foreach (MarcRecord r in recs)
                {
                    byte[] b;
                    if (iTo == 0)
                    {
                        // MARC-8 output encodes each value to MARC-8, blanks the coding flag, and
                        // writes it as mnemonics in single-byte Latin-1. This way every byte value
                        // survives.
                        MarcRecord m = r.Convert(Marc8.Encode);
                        m.SetCoding(' ');
                        b = Latin1.GetBytes(m.ToMnemonic(s => Marc8.ToMnemonics(s, true)));
                    }
                    else if (iTo == 1)
                    {
                        // UTF-8 output normalises each value, marks the record as Unicode with
                        // 'a', and escapes dollar signs in the text.
                        MarcRecord u = r.Convert(Normalize);
                        u.SetCoding('a');
                        b = Encoding.UTF8.GetBytes(u.ToMnemonic(EscapeDollar));
                    }
                    else
                    {
                        // Code-page output composes characters to form C first so accented letters
                        // map to single code-page characters where possible.
                        MarcRecord c = r.Convert(s => s.Normalize(NormalizationForm.FormC));
                        c.SetCoding(' ');
                        b = Encoding.GetEncoding(iTo).GetBytes(c.ToMnemonic(EscapeDollar));
                    }
                    fs.Write(b, 0, b.Length);
                }
            }
        }

        /// <summary>Re-encodes a mnemonic file (UTF-8 or MARC-8 mnemonics) into the code page; returns the new temp file.</summary>
        public string ConvertCustomEncoding(ref string sFile, int iCodePage)
        {
            bool bUnicode;
            // The text is read only to learn whether the file is UTF-8, which picks the source
            // code 1 or 0.
            ReadMnemonicText(sFile, out bUnicode);
            return ConvertCustomEncodingEx(ref sFile, bUnicode ? 1 : 0, iCodePage);
        }

        /// <summary>Re-encodes a mnemonic file from one character set to another (0 MARC-8, 1 UTF-8, else a code page); returns the new temp file.</summary>
        public string ConvertCustomEncodingEx(ref string sFile, int iFrom, int iTo)
        {
            string temp = TempFile(".mrk");
            // The source is left unchanged; the caller receives the path of a new ".mrk" file
            // holding the converted records.
            WriteMnemonicAs(ReadMnemonicAs(sFile, iFrom), temp, iTo);
            return temp;
        }

        /// <summary>Converts a binary MARC file's characters: mode 1 to UTF-8, otherwise to MARC-8. Returns the record count.</summary>
        public int CharacterConversion(string sSource, string sDest, int mode)
        {
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource)) return ERR_NOT_FOUND;
            // The error-handler flag is cleared before reading so it reflects only this
            // conversion.
            UsedErrorHander = false;
            List<MarcRecord> recs = ReadUnicodeRecords(File.ReadAllBytes(sSource));
            int err;
            // Mode 1 writes UTF-8 and every other mode writes MARC-8. The write error output is
            // discarded, and only the return value reaches the caller.
            return WriteRecords(recs, sDest, mode != 1, out err);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace mengine60
{
    public delegate void ProcessedRecord(object sender, EventArgs e);

    /// <summary>
    /// The MARC engine: binary MARC (ISO 2709), mnemonic (.mrk / .mrk8), MARCXML, MARC-JSON,
    /// XSLT, MARC-8 / UTF-8 / code page conversion and the file utilities. Methods that work on
    /// files return the number of records (&gt;= 0) and set the out error to 0; on failure both
    /// are a negative error number (-4 file not found, -2 cannot write, -6 XSLT error,
    /// -7 record too large, -8 directory not valid, -10 stylesheet not defined, -11 invalid format).
    /// </summary>
    public partial class mengine60
    {
        public enum XSLT_ENGINE
        {
            SAXON,
            NETXSLT,
            Saxon,
            MSXML
        }

        public enum BATCH_FUNCTIONS
        {
            MarcBreaker,
            MarcMaker,
            MarcToMarcXML,
            MarcXMLToMarc
        }

        internal const int ERR_GENERIC = -500;
        internal const int ERR_PERMISSION = -2;
        internal const int ERR_NOT_FOUND = -4;
        internal const int ERR_XSLT = -6;
        internal const int ERR_TOO_LARGE = -7;
        internal const int ERR_DIRECTORY = -8;
        internal const int ERR_NO_XSLT = -10;
        internal const int ERR_FORMAT = -11;

        public event ProcessedRecord UpdateStatus;

        public NormalizationForm UTFNormalization { get; set; } = NormalizationForm.FormC;
        public bool IsMARC21 { get; set; } = true;
        /// <summary>The code page of records that are neither MARC-8 nor UTF-8.</summary>
        public Encoding UserDefined_Encoding { get; set; }
        /// <summary>Every choice runs System.Xml.Xsl.XslCompiledTransform.</summary>
        public XSLT_ENGINE Set_XSLT_Engine { get; set; } = XSLT_ENGINE.MSXML;
        public string local_TempPath { get; set; } = string.Empty;
        public bool b_CancelEvent { get; set; }
        public string XSLTError { get; private set; } = string.Empty;
        /// <summary>True when the last run met records that had to be read with the loose algorithm.</summary>
        public bool UsedErrorHander { get; private set; }

        internal static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        internal static readonly Encoding UTF8NoBom = new UTF8Encoding(false);

        public mengine60()
        {
        }

        internal void RaiseStatus()
        {
            if (UpdateStatus != null) UpdateStatus(this, EventArgs.Empty);
        }

        internal string TempFile(string sExt)
        {
            string dir = local_TempPath;
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) dir = Path.GetTempPath();
            return Path.Combine(dir, "me60_" + Guid.NewGuid().ToString("N") + sExt);
        }

        internal string Normalize(string s)
        {
            try
            {
                return s.Normalize(UTFNormalization);
            }
            catch
            {
                return s;
            }
        }

        // ------------------------------------------------------------------ characters

        /// <summary>Field bytes seen as one char per byte (the "raw" view).</summary>
        internal static string RawText(byte[] b, int off, int len)
        {
            return Latin1.GetString(b, off, len);
        }

        internal static string RawToUTF8(string raw)
        {
            return Encoding.UTF8.GetString(Latin1.GetBytes(raw));
        }

        internal static string UTF8ToRaw(string s)
        {
            return Latin1.GetString(Encoding.UTF8.GetBytes(s));
        }

        internal static bool IsValidUTF8(byte[] data, out bool bMultiByte)
        {
            bMultiByte = false;
            int i = 0;
            while (i < data.Length)
            {
                byte b = data[i];
                int n;
                if (b < 0x80) { i++; continue; }
                else if ((b & 0xE0) == 0xC0 && b >= 0xC2) n = 1;
                else if ((b & 0xF0) == 0xE0) n = 2;
                else if ((b & 0xF8) == 0xF0 && b <= 0xF4) n = 3;
                else return false;
                for (int k = 1; k <= n; k++)
                {
                    if (i + k >= data.Length || (data[i + k] & 0xC0) != 0x80) return false;
                }
                bMultiByte = true;
                i += n + 1;
            }
            return true;
        }

        /// <summary>The record's text in Unicode: UTF-8 when leader/09 is 'a', else the user's code page when one is set and bUseCodePage, else MARC-8.</summary>
        internal MarcRecord ToUnicode(MarcRecord raw, bool bUseCodePage)
        {
            MarcRecord r;
            if (raw.IsUTF8)
                r = raw.Convert(RawToUTF8);
            else if (bUseCodePage && UserDefined_Encoding != null)
                r = raw.Convert(s => UserDefined_Encoding.GetString(Latin1.GetBytes(s)));
            else
                r = raw.Convert(Marc8.Decode);
            return r.Convert(Normalize);
        }

        internal static string EscapeDollar(string s)
        {
            return s.Replace("$", "{dollar}");
        }

        /// <summary>The mnemonic lines of one raw record (bytes as chars) for a breaking mode; the result is again bytes as chars.</summary>
        internal string BreakRecord(MarcRecord raw, int mode)
        {
            switch (mode)
            {
                case 2:
                    // no character conversion: bytes are written as they are
                    return raw.ToMnemonic(EscapeDollar);
                case 4:
                    {
                        MarcRecord u = ToUnicode(raw, true);
                        u.SetCoding('a');
                        return UTF8ToRaw(u.ToMnemonic(EscapeDollar));
                    }
                case 5:
                    {
                        MarcRecord u = ToUnicode(raw, true);
                        MarcRecord m = u.Convert(Marc8.Encode);
                        m.SetCoding(' ');
                        return m.ToMnemonic(s => Marc8.ToMnemonics(s, true));
                    }
                default:
                    if (raw.IsUTF8)
                    {
                        MarcRecord u = raw.Convert(RawToUTF8).Convert(Normalize);
                        return UTF8ToRaw(u.ToMnemonic(EscapeDollar));
                    }
                    return raw.ToMnemonic(s => Marc8.ToMnemonics(s, true));
            }
        }

        /// <summary>Compiles one mnemonic record (field text as read from the file) into ISO 2709 bytes.</summary>
        internal byte[] MakeRecord(MarcRecord mnem, bool bUnicodeText, int mode)
        {
            MarcRecord outRec;
            Encoding enc = Latin1;
            if (mode == 2)
            {
                MarcRecord u = bUnicodeText ? mnem.Convert(Marc8.MnemonicsToUnicode) : mnem.Convert(s => Marc8.Decode(Marc8.FromMnemonics(s)));
                outRec = u.Convert(Normalize);
                outRec.SetCoding('a');
                enc = Encoding.UTF8;
            }
            else if (mode == 3)
            {
                if (bUnicodeText)
                    outRec = mnem.Convert(s => Marc8.Encode(Marc8.MnemonicsToUnicode(s)));
                else
                    outRec = mnem.Convert(Marc8.FromMnemonics);
                outRec.SetCoding(' ');
            }
            else
            {
                if (mnem.IsUTF8)
                {
                    if (bUnicodeText)
                    {
                        outRec = mnem.Convert(Marc8.MnemonicsToUnicode).Convert(Normalize);
                        enc = Encoding.UTF8;
                    }
                    else
                    {
                        outRec = mnem.Convert(s => Marc8.AsciiMnemonicsOnly(s));
                    }
                }
                else if (bUnicodeText)
                {
                    outRec = mnem.Convert(s => Marc8.Encode(Marc8.MnemonicsToUnicode(s)));
                }
                else
                {
                    outRec = mnem.Convert(Marc8.FromMnemonics);
                }
            }
            outRec.Leader = MarcRecord.FixLeader(outRec.Leader);
            return outRec.ToBinary(enc);
        }

        /// <summary>Reads a mnemonic file: UTF-8 text when its bytes are valid UTF-8, else one char per byte.</summary>
        internal static string ReadMnemonicText(string sPath, out bool bUnicodeText)
        {
            byte[] data = File.ReadAllBytes(sPath);
            bool multi;
            if (IsValidUTF8(data, out multi))
            {
                bUnicodeText = true;
                string s = Encoding.UTF8.GetString(data);
                if (s.Length > 0 && s[0] == '\uFEFF') s = s.Substring(1);
                return s;
            }
            bUnicodeText = false;
            return Latin1.GetString(data);
        }

        // ------------------------------------------------------------------ MARC <-> mnemonic files

        public int ReadMarc(ref string sSource, ref string sDest, out int lError)
        {
            return ReadMarc(ref sSource, ref sDest, out lError, 1);
        }

        /// <summary>
        /// Breaks a binary MARC file into a mnemonic file. Modes: 1 (default) MARC-8 records as
        /// {name} mnemonics and UTF-8 records (leader/09 'a') as UTF-8 text; 2 no character
        /// conversion; 4 everything to UTF-8 (code page records through UserDefined_Encoding);
        /// 5 everything to MARC-8 mnemonics. Returns the record count.
        /// </summary>
        public int ReadMarc(ref string sSource, ref string sDest, out int lError, int mode)
        {
            lError = 0;
            UsedErrorHander = false;
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource))
            {
                lError = ERR_NOT_FOUND;
                return lError;
            }
            byte[] data;
            try
            {
                data = File.ReadAllBytes(sSource);
            }
            catch
            {
                lError = ERR_PERMISSION;
                return lError;
            }
            int count = 0;
            List<byte[]> recs = MarcRecord.SplitRecords(data);
            try
            {
                using (FileStream fs = new FileStream(sDest, FileMode.Create, FileAccess.Write))
                {
                    foreach (byte[] b in recs)
                    {
                        MarcRecord raw = MarcRecord.FromBinary(b, RawText);
                        if (raw == null)
                        {
                            UsedErrorHander = true;
                            continue;
                        }
                        if (raw.Loose) UsedErrorHander = true;
                        byte[] outBytes = Latin1.GetBytes(BreakRecord(raw, mode));
                        fs.Write(outBytes, 0, outBytes.Length);
                        count++;
                    }
                }
            }
            catch (Exception)
            {
                lError = ERR_PERMISSION;
                return lError;
            }
            if (count == 0 && recs.Count > 0)
            {
                lError = ERR_FORMAT;
                return lError;
            }
            return count;
        }

        public int ReadMnemonic(ref string sSource, ref string sDest, out int lError)
        {
            return ReadMnemonic(ref sSource, ref sDest, out lError, 1);
        }

        /// <summary>
        /// Compiles a mnemonic file into binary MARC. Modes: 1 (default) the characters as the
        /// leader says (UTF-8 for leader/09 'a', else MARC-8; a file that is not UTF-8 keeps its
        /// bytes); 2 to UTF-8; 3 to MARC-8. Returns the record count.
        /// </summary>
        public int ReadMnemonic(ref string sSource, ref string sDest, out int lError, int mode)
        {
            lError = 0;
            UsedErrorHander = false;
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource))
            {
                lError = ERR_NOT_FOUND;
                return lError;
            }
            bool bUnicode;
            string text;
            try
            {
                text = ReadMnemonicText(sSource, out bUnicode);
            }
            catch
            {
                lError = ERR_PERMISSION;
                return lError;
            }
            List<MarcRecord> recs = MarcRecord.ParseMnemonic(text);
            int count = 0;
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    foreach (MarcRecord r in recs)
                    {
                        byte[] b = MakeRecord(r, bUnicode, mode);
                        if (b == null)
                        {
                            lError = ERR_TOO_LARGE;
                            return lError;
                        }
                        ms.Write(b, 0, b.Length);
                        count++;
                    }
                    File.WriteAllBytes(sDest, ms.ToArray());
                }
            }
            catch (Exception)
            {
                lError = ERR_PERMISSION;
                return lError;
            }
            return count;
        }

        // ------------------------------------------------------------------ strings

        /// <summary>The string's bytes: code page 1252 when it is a one-char-per-byte view, else UTF-8.</summary>
        internal static byte[] ViewBytes(string s, out bool bByteView)
        {
            bByteView = true;
            foreach (char c in s)
            {
                if (c > 0xFF)
                {
                    try
                    {
                        return Encoding.GetEncoding(1252, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback).GetBytes(s);
                    }
                    catch
                    {
                        bByteView = false;
                        return Encoding.UTF8.GetBytes(s);
                    }
                }
            }
            return Latin1.GetBytes(s);
        }

        /// <summary>
        /// Breaks one raw record held as a string (one char per byte, as code page 1252 reads it)
        /// into mnemonic text; modes as ReadMarc (1 mnemonics, 2 no conversion, 4 to UTF-8). The
        /// text keeps the string's view: bytes as chars for modes 1 and 2, Unicode for mode 4.
        /// </summary>
        public string MarcBreak(string sRecord, int mode, out int lError)
        {
            lError = 0;
            if (string.IsNullOrEmpty(sRecord))
            {
                lError = ERR_FORMAT;
                return string.Empty;
            }
            bool bByteView;
            byte[] data = ViewBytes(sRecord, out bByteView);
            Encoding cp1252 = Encoding.GetEncoding(1252);
            StringBuilder sb = new StringBuilder();
            foreach (byte[] b in MarcRecord.SplitRecords(data))
            {
                MarcRecord raw = MarcRecord.FromBinary(b, RawText);
                if (raw == null) continue;
                byte[] tb = Latin1.GetBytes(BreakRecord(raw, mode));
                if (mode == 4 || !bByteView)
                    sb.Append(Encoding.UTF8.GetString(tb));
                else
                    sb.Append(cp1252.GetString(tb));
            }
            if (sb.Length == 0) lError = ERR_FORMAT;
            return sb.ToString();
        }

        /// <summary>
        /// Compiles mnemonic text into a MARC record string. Mode 2: UTF-8, the result is the
        /// record as Unicode text (its UTF-8 bytes are the record); mode 3: MARC-8, one char per byte.
        /// </summary>
        public string ReadMnemonicString(string sRecord, out int lError, int mode)
        {
            lError = 0;
            if (string.IsNullOrEmpty(sRecord)) return string.Empty;
            string text = sRecord;
            bool multi;
            byte[] view;
            try
            {
                view = Encoding.GetEncoding(1252, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback).GetBytes(sRecord);
            }
            catch
            {
                view = null;
            }
            if (view != null && IsValidUTF8(view, out multi) && multi)
                text = Encoding.UTF8.GetString(view);
            StringBuilder sb = new StringBuilder();
            foreach (MarcRecord r in MarcRecord.ParseMnemonic(text))
            {
                byte[] b = MakeRecord(r, true, mode == 3 ? 3 : 2);
                if (b == null)
                {
                    lError = ERR_TOO_LARGE;
                    continue;
                }
                if (mode == 3)
                    sb.Append(Latin1.GetString(b));
                else
                    sb.Append(Encoding.UTF8.GetString(b));
            }
            return sb.ToString();
        }

        /// <summary>1 when the data (chars as bytes) is UTF-8 with at least one multi-byte character, else 0.</summary>
        public int RecognizeUTF8(char[] data)
        {
            if (data == null) return 0;
            bool bByteView;
            byte[] b = ViewBytes(new string(data), out bByteView);
            if (!bByteView) return 1;
            return RecognizeUTF8(b);
        }

        /// <summary>1 when the bytes are UTF-8 with at least one multi-byte character (or a valid UTF-8 MARC record whose leader/09 is 'a'), else 0.</summary>
        public int RecognizeUTF8(byte[] data)
        {
            if (data == null || data.Length == 0) return 0;
            bool multi;
            if (!IsValidUTF8(data, out multi)) return 0;
            if (multi) return 1;
            if (data.Length > 24 && char.IsDigit((char)data[0]) && data[9] == (byte)'a') return 1;
            return 0;
        }

        /// <summary>UTF-8 (Unicode) text to MARC-8, one char per byte.</summary>
        public string ConvertUTF8String(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return Marc8.Encode(s);
        }

        /// <summary>MARC-8 text (one char per byte) to Unicode.</summary>
        public string ConvertMARC8String(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return Normalize(Marc8.Decode(s));
        }

        /// <summary>{name} mnemonics of the MARC-8 character set to their MARC-8 bytes (one char per byte); mode 1.</summary>
        public string Replace_Diacritics(string s, int mode)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return Marc8.FromMnemonics(s, false);
        }

        /// <summary>MARC-8 text (one char per byte) to mnemonic form; '$' comes out as {dollar}.</summary>
        public string getMnemonics(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return Marc8.ToMnemonics(s, true);
        }
    }
}

// MARC-8 in its plain core only: ASCII (G0) and the ANSEL extended Latin set (G1) with its
// combining marks. The other MARC-8 repertoires (Greek, Cyrillic, Hebrew, Arabic, CJK), reached
// through escape sequences, are not mapped: an escape sequence is skipped, and a character that
// has no MARC-8 form is written as a numeric character reference (&#xXXXX;).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace mengine60
{
    /// <summary>
    /// Converts among Unicode, MARC-8 byte strings held as chars 0-255, and mnemonic text. Decode
    /// and Encode go between Unicode and bytes, ToMnemonics and FromMnemonics between bytes and
    /// {name} text, and MnemonicsToUnicode goes straight from mnemonics to Unicode. All of them
    /// read the four dictionaries that the static constructor fills once from the ansel table.
    /// </summary>
    internal static class Marc8
    {
        // byte, Unicode character, mnemonic name
        private static readonly object[,] ansel = new object[,]
        {
            { 0x8D, '\u200D', "joiner" },
            { 0x8E, '\u200C', "nonjoin" },
            { 0xA1, '\u0141', "Lstrok" },
            { 0xA2, '\u00D8', "Ostrok" },
            { 0xA3, '\u0110', "Dstrok" },
            { 0xA4, '\u00DE', "THORN" },
            { 0xA5, '\u00C6', "AElig" },
            { 0xA6, '\u0152', "OElig" },
            { 0xA7, '\u02B9', "softsign" },
            { 0xA8, '\u00B7', "middot" },
            { 0xA9, '\u266D', "flat" },
            { 0xAA, '\u00AE', "reg" },
            { 0xAB, '\u00B1', "plusmn" },
            { 0xAC, '\u01A0', "Ohorn" },
            { 0xAD, '\u01AF', "Uhorn" },
            { 0xAE, '\u02BC', "mlrhring" },
            { 0xB0, '\u02BB', "mllhring" },
            { 0xB1, '\u0142', "lstrok" },
            { 0xB2, '\u00F8', "ostrok" },
            { 0xB3, '\u0111', "dstrok" },
            { 0xB4, '\u00FE', "thorn" },
            { 0xB5, '\u00E6', "aelig" },
            { 0xB6, '\u0153', "oelig" },
            { 0xB7, '\u02BA', "hardsign" },
            { 0xB8, '\u0131', "inodot" },
            { 0xB9, '\u00A3', "pound" },
            { 0xBA, '\u00F0', "eth" },
            { 0xBC, '\u01A1', "ohorn" },
            { 0xBD, '\u01B0', "uhorn" },
            { 0xC0, '\u00B0', "deg" },
            { 0xC1, '\u2113', "scriptl" },
            { 0xC2, '\u2117', "phono" },
            { 0xC3, '\u00A9', "copy" },
            { 0xC4, '\u266F', "sharp" },
            { 0xC5, '\u00BF', "iquest" },
            { 0xC6, '\u00A1', "iexcl" },
            { 0xC7, '\u00DF', "eszett" },
            { 0xC8, '\u20AC', "euro" },
            // combining marks (written before the base letter in MARC-8)
            { 0xE0, '\u0309', "hooka" },
            { 0xE1, '\u0300', "grave" },
            { 0xE2, '\u0301', "acute" },
            { 0xE3, '\u0302', "circ" },
            { 0xE4, '\u0303', "tilde" },
            { 0xE5, '\u0304', "macr" },
            { 0xE6, '\u0306', "breve" },
            { 0xE7, '\u0307', "dot" },
            { 0xE8, '\u0308', "uml" },
            { 0xE9, '\u030C', "caron" },
            { 0xEA, '\u030A', "ring" },
            { 0xEB, '\uFE20', "llig" },
            { 0xEC, '\uFE21', "rlig" },
            { 0xED, '\u0315', "rcommaa" },
            { 0xEE, '\u030B', "dblac" },
            { 0xEF, '\u0310', "candra" },
            { 0xF0, '\u0327', "cedil" },
            { 0xF1, '\u0328', "ogon" },
            { 0xF2, '\u0323', "dotb" },
            { 0xF3, '\u0324', "dbldotb" },
            { 0xF4, '\u0325', "ringb" },
            { 0xF5, '\u0333', "dblunder" },
            { 0xF6, '\u0332', "under" },
            { 0xF7, '\u0326', "commab" },
            { 0xF8, '\u031C', "rcedil" },
            { 0xF9, '\u032E', "breveb" },
            { 0xFA, '\uFE22', "ldbltil" },
            { 0xFB, '\uFE23', "rdbltil" },
            { 0xFE, '\u0313', "commaa" }
        };

        /// <summary>
        /// byteToChar and charToByte start as inverses of the table, but charToByte later gains
        /// extra keys, so several characters can encode to one byte while decoding that byte gives
        /// back only the table's character.
        /// </summary>
        private static readonly Dictionary<int, char> byteToChar = new Dictionary<int, char>();
        private static readonly Dictionary<char, int> charToByte = new Dictionary<char, int>();
        /// <summary>
        /// byteToName keeps one name per byte, the one ToMnemonics writes; nameToByte also takes
        /// the alias spellings, so "{alif}" and "{mlrhring}" both read as 0xAE, but 0xAE is written
        /// back as "{mlrhring}".
        /// </summary>
        private static readonly Dictionary<int, string> byteToName = new Dictionary<int, string>();
        private static readonly Dictionary<string, int> nameToByte = new Dictionary<string, int>();

        /// <summary>
        /// Runs once before the first member is used; each table row fills all four maps, and the
        /// entries added after the loop only add new keys without replacing any row's own mapping.
        /// </summary>
        static Marc8()
        {
            for (int i = 0; i < ansel.GetLength(0); i++)
            {
                int b = (int)ansel[i, 0];
                char c = (char)ansel[i, 1];
                string name = (string)ansel[i, 2];
                byteToChar[b] = c;
                charToByte[c] = b;
                byteToName[b] = name;
                nameToByte[name] = b;
            }
            // other spellings of the same characters met in mnemonic files
            nameToByte["alif"] = 0xAE;
            nameToByte["ayn"] = 0xB0;
            nameToByte["prime"] = 0xA7;
            nameToByte["dprime"] = 0xB7;
            nameToByte["Aelig"] = 0xA5;
            nameToByte["Oelig"] = 0xA6;
            nameToByte["Thorn"] = 0xA4;
            nameToByte["umlaut"] = 0xE8;
            nameToByte["cedilla"] = 0xF0;
            nameToByte["macron"] = 0xE5;
            nameToByte["dotabove"] = 0xE7;
            nameToByte["ogonek"] = 0xF1;
            // Unicode forms that map onto the same MARC-8 byte
            charToByte['\u02BE'] = 0xAE;
            charToByte['\u02BF'] = 0xB0;
            charToByte['\u0360'] = 0xFA;
            charToByte['\u0361'] = 0xEB;
        }

        internal static bool IsCombiningByte(int b)
        {
            // The test is by range alone, so Decode also treats bytes in this range that the table
            // lacks, such as 0xFC, as marks.
            return b >= 0xE0 && b <= 0xFE;
        }

        /// <summary>Mnemonics that stand for ASCII characters the mnemonic format reserves.</summary>
        internal static string AsciiMnemonic(string name)
        {
            // Any other name gives null, which callers read as "not an ASCII mnemonic"; "esc"
            // gives the byte 0x1B, the one ToMnemonics writes as "{esc}".
            switch (name)
            {
                case "dollar": return "$";
                case "lcub": return "{";
                case "rcub": return "}";
                case "bsol": return "\\";
                case "esc": return "\u001B";
                case "quot": return "\"";
                case "amp": return "&";
                case "apos": return "'";
                case "lt": return "<";
                case "gt": return ">";
                case "commat": return "@";
                case "verbar": return "|";
                case "lsqb": return "[";
                case "rsqb": return "]";
                case "sp": return " ";
                case "ndash": return "-";
            }
            return null;
        }

        /// <summary>MARC-8 bytes (as chars 0-255) to Unicode; combining marks are moved after their base.</summary>
        internal static string Decode(string s)
        {
            // pending holds the combining marks read since the last base character; MARC-8 puts a
            // mark before its letter, so each mark waits until the next base is appended and then
            // follows it. Example: bytes 0xE2 'e' put U+0301 in pending, then give "e" plus
            // U+0301, which FormC turns into "é".
            StringBuilder sb = new StringBuilder(s.Length);
            StringBuilder pending = new StringBuilder();
            int i = 0;
            while (i < s.Length)
            {
                int b = s[i];
                // The whole escape sequence is dropped, and the bytes after it are decoded by the
                // same ASCII and ANSEL tables.
                if (b == 0x1B)
                {
                    // escape sequence: ESC, intermediate bytes 0x20-0x2F, one final byte
                    i++;
                    while (i < s.Length && s[i] >= 0x20 && s[i] <= 0x2F) i++;
                    // The final byte is consumed only if there is one; a sequence cut off at the
                    // end of the string just ends the loop.
                    if (i < s.Length) i++;
                    continue;
                }
                // A reference "&#xHHHH;" such as Encode writes becomes its character again; the
                // checks ask for one to eight hex digits before the first ';', otherwise the '&'
                // is read as plain text.
                if (b == '&' && i + 3 < s.Length && s[i + 1] == '#' && (s[i + 2] == 'x' || s[i + 2] == 'X'))
                {
                    int end = s.IndexOf(';', i);
                    int code;
                    if (end > i + 3 && end - i < 12 && int.TryParse(s.Substring(i + 3, end - i - 3), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                    {
                        sb.Append(char.ConvertFromUtf32(code));
                        // The character from a reference counts as a base, so marks waiting before
                        // it follow it.
                        if (pending.Length > 0) { sb.Append(pending.ToString()); pending.Length = 0; }
                        i = end + 1;
                        continue;
                    }
                }
                char c;
                // A char above 0xFF is already Unicode and is kept, so text that mixes bytes and
                // Unicode still decodes.
                if (b > 0xFF)
                {
                    c = (char)b;
                }
                else if (b >= 0x80)
                {
                    // A high byte that is missing from the table keeps its own value as the code
                    // point, e.g. 0xBB becomes U+00BB.
                    if (!byteToChar.TryGetValue(b, out c))
                    {
                        c = (char)b;
                    }
                    if (IsCombiningByte(b))
                    {
                        pending.Append(c);
                        i++;
                        continue;
                    }
                }
                else
                {
                    c = (char)b;
                }
                sb.Append(c);
                // Marks are not released after the subfield delimiter 0x1F or the field terminator
                // 0x1E, so they attach to the next letter: 0xE2, 0x1F, 'a' gives 0x1F, 'a',
                // U+0301.
                if (pending.Length > 0 && b != 0x1F && b != 0x1E)
                {
                    sb.Append(pending.ToString());
                    pending.Length = 0;
                }
                i++;
            }
            // Marks with no base after them are kept at the end rather than lost.
            sb.Append(pending.ToString());
            // FormC joins a base and its mark into one precomposed character where Unicode has
            // one; otherwise they stay two chars.
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>Unicode to MARC-8 bytes (as chars 0-255); combining marks go before their base.</summary>
        internal static string Encode(string s)
        {
            // FormD splits precomposed letters so each mark can be looked up on its own: "é"
            // becomes 'e' plus U+0301 and is written as 0xE2 'e'.
            string d = s.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder(d.Length + 8);
            int i = 0;
            while (i < d.Length)
            {
                char c = d[i];
                int next = i + 1;
                // A surrogate pair counts as one base, so marks are collected after the low
                // surrogate.
                if (char.IsHighSurrogate(c) && next < d.Length)
                {
                    next++;
                }
                // collect the combining marks that follow this base
                StringBuilder marks = new StringBuilder();
                // Marks after the base are gathered first and written before it, in MARC-8 order;
                // a mark with no byte becomes a reference of its UTF-16 value.
                while (next < d.Length && IsCombining(d[next]))
                {
                    int mb;
                    if (charToByte.TryGetValue(d[next], out mb))
                        marks.Append((char)mb);
                    else
                        marks.Append("&#x" + ((int)d[next]).ToString("X4") + ";");
                    next++;
                }
                sb.Append(marks.ToString());
                // Reached only for a mark with no base before it, as at the start of the string,
                // since marks after a base are taken by the loop above.
                if (IsCombining(c))
                {
                    int cb;
                    if (charToByte.TryGetValue(c, out cb))
                        sb.Append((char)cb);
                    else
                        sb.Append("&#x" + ((int)c).ToString("X4") + ";");
                }
                else if (c < 0x80)
                {
                    sb.Append(c);
                }
                else
                {
                    int cb;
                    if (charToByte.TryGetValue(c, out cb))
                        sb.Append((char)cb);
                    else
                        sb.Append("&#x" + char.ConvertToUtf32(d, i).ToString("X4") + ";");
                }
                i = next;
            }
            return sb.ToString();
        }

        private static bool IsCombining(char c)
        {
            // Only Mn and Me count as marks; spacing marks (Mc) are treated as bases and keep
            // their place.
            UnicodeCategory cat = CharUnicodeInfo.GetUnicodeCategory(c);
            return cat == UnicodeCategory.NonSpacingMark || cat == UnicodeCategory.EnclosingMark;
        }

        /// <summary>MARC-8 bytes (as chars) to mnemonic text: {name} for the ANSEL set, {dollar} for '$'.</summary>
        internal static string ToMnemonics(string s, bool bEscapeDollar)
        {
            // Bytes 0x80-0xFF become their table name or two hex digits, e.g. 0xE2 gives "{acute}"
            // and 0xFC gives "{FC}"; chars above 0xFF pass unchanged. '$' becomes {dollar} only on
            // request, since a bare '$' starts a subfield in mnemonic text.
            StringBuilder sb = new StringBuilder(s.Length + 16);
            foreach (char c in s)
            {
                if (c == '$' && bEscapeDollar)
                {
                    sb.Append("{dollar}");
                }
                else if (c >= 0x80 && c <= 0xFF)
                {
                    string name;
                    if (byteToName.TryGetValue(c, out name))
                        sb.Append("{" + name + "}");
                    else
                        sb.Append("{" + ((int)c).ToString("X2") + "}");
                }
                else if (c == 0x1B)
                {
                    sb.Append("{esc}");
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Mnemonics to MARC-8 bytes (as chars); other text is left as it is. {dollar} becomes '$'.
        /// </summary>
        internal static string FromMnemonics(string s)
        {
            return FromMnemonics(s, true);
        }

        /// <summary>As FromMnemonics; with bAscii false the ASCII mnemonics ({dollar}, {lcub}...) stay as they are.</summary>
        internal static string FromMnemonics(string s, bool bAscii)
        {
            // Names are tried in this order: ASCII mnemonic (only with bAscii), table name or
            // alias, two hex digits, then a "U+" code. A "U+" code becomes a numeric reference
            // because a byte string cannot hold it: "{U+0416}" gives "&#x0416;", which Decode
            // reads back. Names match case-sensitively, so "{AElig}" and "{aelig}" give different
            // bytes.
            return ResolveMnemonics(s, delegate (string name)
            {
                string ascii = AsciiMnemonic(name);
                int b;
                if (ascii != null && bAscii)
                {
                    return ascii;
                }
                if (nameToByte.TryGetValue(name, out b))
                {
                    return ((char)b).ToString();
                }
                // This is how "{FC}" written by ToMnemonics reads back as byte 0xFC.
                if (name.Length == 2 && int.TryParse(name, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b))
                {
                    return ((char)b).ToString();
                }
                if (name.StartsWith("U+") && int.TryParse(name.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b))
                {
                    return "&#x" + b.ToString("X4") + ";";
                }
                return null;
            });
        }

        /// <summary>Resolves only the ASCII mnemonics ({dollar}, {lcub}, ...).</summary>
        internal static string AsciiMnemonicsOnly(string s)
        {
            return ResolveMnemonics(s, AsciiMnemonic);
        }

        /// <summary>Each {name} that resolve gives text for is replaced by it; the rest stays as it is.</summary>
        private static string ResolveMnemonics(string s, Func<string, string> resolve)
        {
            // Text with no '{' is returned as the same string, without copying.
            if (s.IndexOf('{') < 0) return s;
            StringBuilder sb = new StringBuilder(s.Length);
            int i = 0;
            while (i < s.Length)
            {
                if (s[i] == '{')
                {
                    // A '{' with no closing '}', or whose name the resolver rejects, is copied
                    // alone and scanning goes on at the next char, so "{x{acute}" still resolves
                    // its second mnemonic; "{}" passes an empty name, which no resolver here
                    // accepts.
                    int end = s.IndexOf('}', i + 1);
                    if (end > i)
                    {
                        string piece = resolve(s.Substring(i + 1, end - i - 1));
                        if (piece != null)
                        {
                            sb.Append(piece);
                            i = end + 1;
                            continue;
                        }
                    }
                }
                sb.Append(s[i]);
                i++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Mnemonic text whose other characters are Unicode to plain Unicode: each mnemonic is
        /// resolved and a combining mark is moved after the letter it precedes.
        /// </summary>
        internal static string MnemonicsToUnicode(string s)
        {
            // Unlike FromMnemonics, this method has no two-hex-digit form, so "{FC}" is left as
            // text.
            if (s.IndexOf('{') < 0 && s.IndexOf("&#x") < 0) return s;
            StringBuilder sb = new StringBuilder(s.Length);
            StringBuilder pending = new StringBuilder();
            int i = 0;
            while (i < s.Length)
            {
                string piece = null;
                bool combining = false;
                if (s[i] == '{')
                {
                    int end = s.IndexOf('}', i + 1);
                    if (end > i)
                    {
                        string name = s.Substring(i + 1, end - i - 1);
                        string ascii = AsciiMnemonic(name);
                        int b;
                        if (ascii != null)
                        {
                            piece = ascii;
                        }
                        else if (nameToByte.TryGetValue(name, out b))
                        {
                            // A named byte maps straight to the table's Unicode char, and a
                            // combining name sets the flag that holds it back: "{acute}e" gives
                            // "é" after FormC.
                            piece = byteToChar[b].ToString();
                            combining = IsCombiningByte(b);
                        }
                        else if (name.StartsWith("U+") && int.TryParse(name.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b))
                        {
                            // A "U+" name gives the character itself here, not a reference.
                            piece = char.ConvertFromUtf32(b);
                        }
                        // The index moves past the '}' only on success; otherwise the fallback
                        // below copies the '{'.
                        if (piece != null) i = end + 1;
                    }
                }
                else if (s[i] == '&' && i + 3 < s.Length && s[i + 1] == '#' && (s[i + 2] == 'x' || s[i + 2] == 'X'))
                {
                    int end = s.IndexOf(';', i);
                    int code;
                    if (end > i + 3 && end - i < 12 && int.TryParse(s.Substring(i + 3, end - i - 3), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                    {
                        piece = char.ConvertFromUtf32(code);
                        i = end + 1;
                    }
                }
                if (piece == null)
                {
                    piece = s[i].ToString();
                    i++;
                }
                if (combining)
                {
                    pending.Append(piece);
                    continue;
                }
                sb.Append(piece);
                // As in Decode, waiting marks pass over a delimiter, here U+001F or '$' (also a
                // '$' written as {dollar}), and follow the next character.
                if (pending.Length > 0 && piece != "\u001F" && piece != "$")
                {
                    sb.Append(pending.ToString());
                    pending.Length = 0;
                }
            }
            sb.Append(pending.ToString());
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace mengine60
{
    /// <summary>One field: the tag and its content without the field terminator. A data field's
    /// content is the two indicators followed by the subfields, each starting with 0x1F.</summary>
    internal class MarcField
    {
        internal string Tag;
        internal string Data;

        internal MarcField(string sTag, string sData)
        {
            Tag = sTag;
            Data = sData;
        }

        internal bool IsControl
        {
            get { return IsControlTag(Tag); }
        }

        internal static bool IsControlTag(string sTag)
        {
            return sTag.Length == 3 && sTag.StartsWith("00") && char.IsDigit(sTag[2]);
        }

        internal char Ind1
        {
            get { return Data.Length > 0 ? Data[0] : ' '; }
        }

        internal char Ind2
        {
            get { return Data.Length > 1 ? Data[1] : ' '; }
        }

        /// <summary>Subfields as code + value pairs.</summary>
        internal List<KeyValuePair<string, string>> Subfields
        {
            get
            {
                List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
                int start = Data.IndexOf(MarcRecord.SUBFIELD);
                if (start < 0) return list;
                string[] parts = Data.Substring(start + 1).Split(MarcRecord.SUBFIELD);
                foreach (string p in parts)
                {
                    if (p.Length == 0) continue;
                    list.Add(new KeyValuePair<string, string>(p.Substring(0, 1), p.Substring(1)));
                }
                return list;
            }
        }

        internal static string BuildData(char ind1, char ind2, List<KeyValuePair<string, string>> subfields)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ind1);
            sb.Append(ind2);
            foreach (KeyValuePair<string, string> kv in subfields)
            {
                sb.Append(MarcRecord.SUBFIELD);
                sb.Append(kv.Key);
                sb.Append(kv.Value);
            }
            return sb.ToString();
        }
    }

    /// <summary>One MARC record held as text: a 24-character leader and its fields.</summary>
    internal class MarcRecord
    {
        internal const char SUBFIELD = '\u001F';
        internal const char FIELD_END = '\u001E';
        internal const char RECORD_END = '\u001D';
        internal const int MAX_RECORD = 99999;

        internal string Leader = "00000nam a2200000 a 4500";
        internal List<MarcField> Fields = new List<MarcField>();
        /// <summary>True when the record had to be read with the loose algorithm (bad lengths or directory).</summary>
        internal bool Loose;

        internal bool IsUTF8
        {
            get { return Leader.Length > 9 && Leader[9] == 'a'; }
        }

        internal void SetCoding(char c)
        {
            Leader = FixLeader(Leader);
            Leader = Leader.Substring(0, 9) + c + Leader.Substring(10);
        }

        internal static string FixLeader(string sLeader)
        {
            if (sLeader == null) sLeader = string.Empty;
            if (sLeader.Length < 24) sLeader = sLeader.PadRight(24, ' ');
            if (sLeader.Length > 24) sLeader = sLeader.Substring(0, 24);
            return sLeader;
        }

        internal MarcRecord Convert(Func<string, string> fn)
        {
            MarcRecord r = new MarcRecord();
            r.Leader = Leader;
            r.Loose = Loose;
            foreach (MarcField f in Fields)
                r.Fields.Add(new MarcField(f.Tag, fn(f.Data)));
            return r;
        }

        // ------------------------------------------------------------------ ISO 2709

        /// <summary>
        /// Builds the ISO 2709 form: leader, 12-byte directory entries (tag, length, start), the
        /// fields each closed by 0x1E, and 0x1D. Record length and base address are computed.
        /// Returns null when the record or a field is larger than the format allows.
        /// </summary>
        internal byte[] ToBinary(Encoding enc)
        {
            List<byte[]> data = new List<byte[]>();
            foreach (MarcField f in Fields)
                data.Add(enc.GetBytes(f.Data + FIELD_END));

            int baseAddress = 24 + 12 * Fields.Count + 1;
            int total = baseAddress;
            foreach (byte[] b in data) total += b.Length;
            total += 1;
            if (total > MAX_RECORD) return null;

            MemoryStream ms = new MemoryStream(total);
            string leader = FixLeader(Leader);
            string map = leader.Substring(20, 3) == "450" ? leader.Substring(20, 4) : "4500";
            leader = total.ToString("D5") + leader.Substring(5, 5) + "22" + baseAddress.ToString("D5") + leader.Substring(17, 3) + map;
            byte[] lb = Encoding.ASCII.GetBytes(leader);
            ms.Write(lb, 0, lb.Length);
            int pos = 0;
            for (int i = 0; i < Fields.Count; i++)
            {
                if (data[i].Length > 9999) return null;
                string tag = (Fields[i].Tag + "   ").Substring(0, 3);
                byte[] eb = Encoding.ASCII.GetBytes(tag + data[i].Length.ToString("D4") + pos.ToString("D5"));
                ms.Write(eb, 0, eb.Length);
                pos += data[i].Length;
            }
            ms.WriteByte(0x1E);
            foreach (byte[] b in data) ms.Write(b, 0, b.Length);
            ms.WriteByte(0x1D);
            return ms.ToArray();
        }

        /// <summary>
        /// Reads one record (bytes up to and including 0x1D) with the field bytes decoded by fn.
        /// When the leader length, base address or directory do not agree with the bytes, the
        /// fields are taken in order from the field terminators (loose reading) and Loose is set.
        /// Returns null when the data is not a MARC record at all.
        /// </summary>
        internal static MarcRecord FromBinary(byte[] rec, Func<byte[], int, int, string> fn)
        {
            if (rec.Length < 25) return null;
            MarcRecord r = new MarcRecord();
            r.Leader = Encoding.ASCII.GetString(rec, 0, 24);
            int length, baseAddress;
            bool ok = int.TryParse(r.Leader.Substring(0, 5), out length) & int.TryParse(r.Leader.Substring(12, 5), out baseAddress);
            int dirEnd = Array.IndexOf(rec, (byte)0x1E, 24);
            if (dirEnd < 0) return null;
            int entries = (dirEnd - 24) / 12;
            if (ok && (length != rec.Length || baseAddress != dirEnd + 1 || (dirEnd - 24) % 12 != 0)) ok = false;

            List<string> tags = new List<string>();
            List<int> lens = new List<int>();
            List<int> starts = new List<int>();
            for (int i = 0; i < entries; i++)
            {
                string entry = Encoding.ASCII.GetString(rec, 24 + i * 12, 12);
                tags.Add(entry.Substring(0, 3));
                int l, s;
                if (!int.TryParse(entry.Substring(3, 4), out l) || !int.TryParse(entry.Substring(7, 5), out s))
                {
                    ok = false;
                    l = 0; s = 0;
                }
                lens.Add(l);
                starts.Add(s);
            }
            if (ok)
            {
                for (int i = 0; i < entries; i++)
                {
                    int st = dirEnd + 1 + starts[i];
                    if (lens[i] < 1 || st + lens[i] > rec.Length - 1 || rec[st + lens[i] - 1] != 0x1E)
                    {
                        ok = false;
                        break;
                    }
                }
            }

            if (ok)
            {
                for (int i = 0; i < entries; i++)
                {
                    int st = dirEnd + 1 + starts[i];
                    r.Fields.Add(new MarcField(tags[i], fn(rec, st, lens[i] - 1)));
                }
            }
            else
            {
                // loose reading: fields follow the directory in order, each ends with 0x1E
                r.Loose = true;
                int p = dirEnd + 1;
                int n = 0;
                while (p < rec.Length)
                {
                    int e = Array.IndexOf(rec, (byte)0x1E, p);
                    int stop = e < 0 ? rec.Length : e;
                    if (stop > p && rec[stop - 1] == 0x1D) stop--;
                    if (stop <= p && e < 0) break;
                    string tag = n < tags.Count ? tags[n] : "999";
                    if (stop > p || e >= 0) r.Fields.Add(new MarcField(tag, fn(rec, p, stop - p)));
                    n++;
                    if (e < 0) break;
                    p = e + 1;
                    if (p < rec.Length && rec[p] == 0x1D) break;
                }
            }
            return r;
        }

        /// <summary>Splits the bytes of a MARC file into records at each 0x1D; line breaks between records are skipped.</summary>
        internal static List<byte[]> SplitRecords(byte[] data)
        {
            List<byte[]> list = new List<byte[]>();
            int p = 0;
            while (p < data.Length)
            {
                while (p < data.Length && (data[p] == 0x0A || data[p] == 0x0D || data[p] == 0x20 || data[p] == 0x1A)) p++;
                if (p >= data.Length) break;
                int e = Array.IndexOf(data, (byte)0x1D, p);
                int stop = e < 0 ? data.Length : e + 1;
                byte[] rec = new byte[stop - p];
                Buffer.BlockCopy(data, p, rec, 0, rec.Length);
                list.Add(rec);
                p = stop;
            }
            return list;
        }

        // ------------------------------------------------------------------ mnemonic

        /// <summary>
        /// The record in mnemonic form: "=LDR  leader", "=001  data", "=245  10$a...". Blanks in
        /// the leader, control fields and indicators are written '\'; '$' in data as {dollar}.
        /// fnText turns field text (with 0x1F delimiters) into what is written.
        /// </summary>
        internal string ToMnemonic(Func<string, string> fnText)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("=LDR  " + FixLeader(Leader).Replace(' ', '\\') + "\r\n");
            foreach (MarcField f in Fields)
            {
                sb.Append("=" + f.Tag + "  ");
                if (f.IsControl)
                {
                    sb.Append(fnText(f.Data).Replace(' ', '\\'));
                }
                else
                {
                    string ind = f.Data.Length >= 2 ? f.Data.Substring(0, 2) : f.Data.PadRight(2);
                    sb.Append(ind.Replace(' ', '\\'));
                    string rest = f.Data.Length > 2 ? f.Data.Substring(2) : string.Empty;
                    sb.Append(fnText(rest).Replace(SUBFIELD, '$'));
                }
                sb.Append("\r\n");
            }
            sb.Append("\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Reads mnemonic text into records. Field text keeps its mnemonics ({acute}, {dollar});
        /// '$' becomes the subfield delimiter 0x1F and '\' in the leader, control fields and
        /// indicators becomes a blank. A record starts at =LDR (or =000) or after a blank line.
        /// </summary>
        internal static List<MarcRecord> ParseMnemonic(string text)
        {
            List<MarcRecord> list = new List<MarcRecord>();
            if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
            string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            MarcRecord cur = null;
            MarcField last = null;
            foreach (string raw in lines)
            {
                string line = raw;
                if (line.Trim().Length == 0)
                {
                    if (cur != null) list.Add(cur);
                    cur = null;
                    last = null;
                    continue;
                }
                if (!line.StartsWith("="))
                {
                    // a wrapped line continues the field before it
                    if (last != null) last.Data += line;
                    continue;
                }
                string tag = line.Length >= 4 ? line.Substring(1, 3) : line.Substring(1);
                string body = line.Length > 6 ? line.Substring(6) : string.Empty;
                if (line.Length > 4 && line.Length <= 6) body = string.Empty;
                if (tag.ToUpper() == "LDR" || tag == "000")
                {
                    if (cur != null) list.Add(cur);
                    cur = new MarcRecord();
                    cur.Leader = FixLeader(body.Replace('\\', ' '));
                    last = null;
                    continue;
                }
                if (cur == null) cur = new MarcRecord();
                MarcField f;
                if (MarcField.IsControlTag(tag))
                {
                    f = new MarcField(tag, body.Replace('\\', ' '));
                }
                else
                {
                    string ind = body.Length >= 2 ? body.Substring(0, 2) : body.PadRight(2);
                    string rest = body.Length > 2 ? body.Substring(2) : string.Empty;
                    f = new MarcField(tag, ind.Replace('\\', ' ') + rest.Replace('$', SUBFIELD));
                }
                cur.Fields.Add(f);
                last = f;
            }
            if (cur != null) list.Add(cur);
            return list;
        }
    }
}

/*
 * Converts MARC records between binary ISO 2709, MARCXML, mnemonic text and MARC-JSON, and runs
 * XSLT stylesheets over XML files and strings. Binary input goes through SplitRecords, FromBinary
 * and ReadUnicodeRecords into MarcRecord lists, which WriteCollection or RecordToJson serialise.
 * In the other direction, ParseMarcXml, RecordsFromText or JsonReader build the records, and
 * EncodeRecords turns them into bytes that WriteRecords saves. Stylesheets are loaded through
 * LoadXslt, which keeps compiled transforms in a per-instance dictionary keyed by the stylesheet
 * string. The public entry points put an error code in lError (or lCount) and return that same
 * value on failure, and return a record count or 0 on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

namespace mengine60
{
    /// <summary>MARCXML (http://www.loc.gov/MARC21/slim), MARC-JSON and XSLT.</summary>
    public partial class mengine60
    {
        /// <summary>
        /// Every MARCXML element written here goes into this namespace. ParseMarcXml compares local
        /// names only, so it still reads input in another namespace or in none.
        /// </summary>
        internal const string MARCXML_NS = "http://www.loc.gov/MARC21/slim";

        // ------------------------------------------------------------------ MARCXML

        internal static string XmlSafe(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (c == '\t' || c == '\n' || c == '\r' || (c >= 0x20 && c != 0xFFFE && c != 0xFFFF))
                    sb.Append(c);
            }
            return sb.ToString();
        }

        internal static void WriteRecordXml(XmlWriter xw, MarcRecord r)
        {
            // Writes one record element. The leader is padded or cut to 24 characters, control
            // fields become text, and each data field gets ind1 and ind2 attributes plus one
            // subfield element per 0x1F-delimited piece. Text and attribute values pass through
            // XmlSafe first.
            xw.WriteStartElement("record", MARCXML_NS);
            xw.WriteElementString("leader", MARCXML_NS, XmlSafe(MarcRecord.FixLeader(r.Leader)));
            foreach (MarcField f in r.Fields)
            {
                // The branch is chosen from the tag alone ("00" plus a digit). A field with such a
                // tag is written as text, including any characters that would otherwise count as
                // indicators.
                if (f.IsControl)
                {
                    xw.WriteStartElement("controlfield", MARCXML_NS);
                    xw.WriteAttributeString("tag", f.Tag);
                    xw.WriteString(XmlSafe(f.Data));
                    xw.WriteEndElement();
                }
                else
                {
                    xw.WriteStartElement("datafield", MARCXML_NS);
                    xw.WriteAttributeString("tag", f.Tag);
                    xw.WriteAttributeString("ind1", XmlSafe(f.Ind1.ToString()));
                    xw.WriteAttributeString("ind2", XmlSafe(f.Ind2.ToString()));
                    // Subfields is rebuilt from Data on each access. It starts at the first 0x1F,
                    // so any text between the indicators and the first delimiter is not written.
                    foreach (KeyValuePair<string, string> sf in f.Subfields)
                    {
                        xw.WriteStartElement("subfield", MARCXML_NS);
                        xw.WriteAttributeString("code", XmlSafe(sf.Key));
                        xw.WriteString(XmlSafe(sf.Value));
                        xw.WriteEndElement();
                    }
                    xw.WriteEndElement();
                }
            }
            xw.WriteEndElement();
        }

        /// <summary>The records of a MARC file in Unicode (leader/09 set to 'a').</summary>
        internal List<MarcRecord> ReadUnicodeRecords(byte[] data)
        {
            // Each chunk cut at 0x1D is parsed with RawText as the field decoder. Chunks that are
            // not MARC at all are skipped, so the list can be shorter than the number of chunks.
            // Those chunks set UsedErrorHander, as do records read loosely. Every record that is
            // kept goes through ToUnicode and has leader/09 set to 'a'.
            List<MarcRecord> list = new List<MarcRecord>();
            foreach (byte[] b in MarcRecord.SplitRecords(data))
            {
                MarcRecord raw = MarcRecord.FromBinary(b, RawText);
                if (raw == null)
                {
                    UsedErrorHander = true;
                    continue;
                }
                if (raw.Loose) UsedErrorHander = true;
                MarcRecord u = ToUnicode(raw, true);
                // SetCoding first pads or cuts the leader to 24 characters, so a short leader
                // still gets a position 9 to write.
                u.SetCoding('a');
                list.Add(u);
            }
            return list;
        }

        internal static XmlWriterSettings MarcXmlWriterSettings()
        {
            // Output is indented and uses UTF8NoBom as the encoding declared and written.
            XmlWriterSettings ws = new XmlWriterSettings();
            ws.Indent = true;
            ws.Encoding = UTF8NoBom;
            return ws;
        }

        internal static void WriteCollection(XmlWriter xw, List<MarcRecord> recs)
        {
            // The document, the collection element, each record, then the closing tags, in that
            // order. An empty list still gives an empty collection element.
            xw.WriteStartDocument();
            xw.WriteStartElement("collection", MARCXML_NS);
            foreach (MarcRecord r in recs) WriteRecordXml(xw, r);
            xw.WriteEndElement();
            xw.WriteEndDocument();
        }

        /// <summary>Binary MARC file to a MARCXML file (UTF-8). Returns the record count.</summary>
        public int ReadMARCXML(ref string sSource, ref string sDest, bool bFlag, out int lError)
        {
            lError = 0;
            // Reset here so that, after the call, the flag reflects only the records of this file.
            UsedErrorHander = false;
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource))
            {
                lError = ERR_NOT_FOUND;
                return lError;
            }
            try
            {
                // The whole file is read and parsed before the writer opens the destination. An
                // unreadable source therefore leaves the destination untouched.
                List<MarcRecord> recs = ReadUnicodeRecords(File.ReadAllBytes(sSource));
                using (XmlWriter xw = XmlWriter.Create(sDest, MarcXmlWriterSettings()))
                {
                    WriteCollection(xw, recs);
                }
                return recs.Count;
            }
            catch (Exception)
            {
                // Every exception, whatever its cause (reading, parsing or writing), is reported
                // as ERR_PERMISSION.
                lError = ERR_PERMISSION;
                return lError;
            }
        }

        internal static XmlReaderSettings ReaderSettings()
        {
            // Settings shared by every XML read here. DTDs are ignored rather than processed, and
            // the null resolver means no external entity or DTD is fetched. Comments are skipped,
            // so they never reach the parser's switch.
            XmlReaderSettings rs = new XmlReaderSettings();
            rs.DtdProcessing = DtdProcessing.Ignore;
            rs.XmlResolver = null;
            rs.IgnoreComments = true;
            return rs;
        }

        /// <summary>Reads every record element (leader, controlfield, datafield, subfield) of MARCXML text; any namespace or wrapper is accepted.</summary>
        internal static List<MarcRecord> ParseMarcXml(XmlReader xr)
        {
            // A streaming state machine. cur is the open record and field the open data field;
            // subs, ind1 and ind2 collect that field's parts until its end tag.
            List<MarcRecord> list = new List<MarcRecord>();
            MarcRecord cur = null;
            MarcField field = null;
            List<KeyValuePair<string, string>> subs = null;
            char ind1 = ' ', ind2 = ' ';
            // ReadElementContentAsString leaves the reader on the node after the element, which
            // must be looked at before reading on.
            bool bOnNext = false;
            // When a ReadElementContentAsString call has already moved the reader onto the next
            // node, bOnNext makes the loop examine that node instead of calling Read again.
            while (bOnNext || xr.Read())
            {
                bOnNext = false;
                if (xr.NodeType == XmlNodeType.Element)
                {
                    string name = xr.LocalName;
                    if (name == "record")
                    {
                        // A record start replaces any record still open, and the earlier one is
                        // not added. Self-closing record elements are added at once, because they
                        // produce no EndElement node.
                        cur = new MarcRecord();
                        if (xr.IsEmptyElement)
                        {
                            list.Add(cur);
                            cur = null;
                        }
                    }
                    else if (cur == null)
                    {
                        // Elements outside a record (a collection wrapper or anything else) are
                        // passed over. This lets any enclosing structure hold the records.
                        continue;
                    }
                    else if (name == "leader")
                    {
                        bool bEmpty = xr.IsEmptyElement;
                        cur.Leader = MarcRecord.FixLeader(xr.ReadElementContentAsString());
                        bOnNext = !bEmpty;
                    }
                    else if (name == "controlfield")
                    {
                        // A controlfield without a tag attribute gets "000", which IsControlTag
                        // treats as a control tag. A datafield without one gets "999".
                        string tag = xr.GetAttribute("tag") ?? "000";
                        bool bEmpty = xr.IsEmptyElement;
                        cur.Fields.Add(new MarcField(tag, bEmpty ? string.Empty : xr.ReadElementContentAsString()));
                        bOnNext = !bEmpty;
                    }
                    else if (name == "datafield")
                    {
                        string tag = xr.GetAttribute("tag") ?? "999";
                        string a1 = xr.GetAttribute("ind1");
                        string a2 = xr.GetAttribute("ind2");
                        // Only the first character of each indicator attribute is kept. A missing
                        // or empty attribute becomes a blank.
                        ind1 = string.IsNullOrEmpty(a1) ? ' ' : a1[0];
                        ind2 = string.IsNullOrEmpty(a2) ? ' ' : a2[0];
                        field = new MarcField(tag, string.Empty);
                        subs = new List<KeyValuePair<string, string>>();
                        // A self-closing datafield has no EndElement, so it is finished here with
                        // just its two indicators.
                        if (xr.IsEmptyElement)
                        {
                            field.Data = MarcField.BuildData(ind1, ind2, subs);
                            cur.Fields.Add(field);
                            field = null;
                        }
                    }
                    else if (name == "subfield" && field != null)
                    {
                        // A missing or empty code becomes a blank, and only the first character of
                        // a longer code is kept. Subfields outside an open datafield are ignored
                        // by the condition above.
                        string code = xr.GetAttribute("code") ?? " ";
                        if (code.Length == 0) code = " ";
                        bool bEmpty = xr.IsEmptyElement;
                        string value = bEmpty ? string.Empty : xr.ReadElementContentAsString();
                        bOnNext = !bEmpty;
                        subs.Add(new KeyValuePair<string, string>(code.Substring(0, 1), value));
                    }
                }
                else if (xr.NodeType == XmlNodeType.EndElement)
                {
                    // The field's Data is built only when its end tag arrives, from the indicators
                    // taken at the start tag and the subfields gathered since.
                    if (xr.LocalName == "datafield" && field != null && cur != null)
                    {
                        field.Data = MarcField.BuildData(ind1, ind2, subs);
                        cur.Fields.Add(field);
                        field = null;
                    }
                    else if (xr.LocalName == "record" && cur != null)
                    {
                        // Only records whose end tag is reached are returned. A record still open
                        // when the document ends is dropped.
                        list.Add(cur);
                        cur = null;
                    }
                }
            }
            return list;
        }

        /// <summary>Unicode records to ISO 2709 bytes: UTF-8 (leader/09 'a'), or MARC-8 when bMarc8.</summary>
        internal byte[] EncodeRecords(List<MarcRecord> recs, bool bMarc8, out int lError)
        {
            // Each record is converted into a copy and the copy is encoded, so the caller's list
            // is not changed. For MARC-8, Marc8.Encode is applied, leader/09 is set to blank and
            // the text is written with Latin1 at one byte per character. Otherwise Normalize and
            // UTF-8 with leader/09 'a' are used. The encoded records are then concatenated in
            // order. Example: two fields of 10 and 20 bytes give a base address of 24+24+1=49 and
            // a total of 49+30+1=80.
            lError = 0;
            MemoryStream ms = new MemoryStream();
            foreach (MarcRecord r in recs)
            {
                byte[] b;
                if (bMarc8)
                {
                    MarcRecord m = r.Convert(Marc8.Encode);
                    m.SetCoding(' ');
                    b = m.ToBinary(Latin1);
                }
                else
                {
                    MarcRecord u = r.Convert(Normalize);
                    u.SetCoding('a');
                    b = u.ToBinary(Encoding.UTF8);
                }
                // ToBinary returns null for a record over 99999 bytes or a field over 9999. One
                // such record aborts the whole batch, and nothing is returned.
                if (b == null)
                {
                    lError = ERR_TOO_LARGE;
                    return null;
                }
                ms.Write(b, 0, b.Length);
            }
            return ms.ToArray();
        }

        internal int WriteRecords(List<MarcRecord> recs, string sDest, bool bMarc8, out int lError)
        {
            byte[] data = EncodeRecords(recs, bMarc8, out lError);
            // On an encoding failure the destination is never opened, so no partial file is
            // written.
            if (data == null) return lError;
            try
            {
                File.WriteAllBytes(sDest, data);
            }
            catch
            {
                lError = ERR_PERMISSION;
                return lError;
            }
            return recs.Count;
        }

        /// <summary>Records from text that is either MARCXML or mnemonic (what a MARCXML-to-mnemonic stylesheet gives).</summary>
        internal List<MarcRecord> RecordsFromText(string text)
        {
            // A leading BOM and whitespace are trimmed. Text starting with '<' is parsed as
            // MARCXML; anything else is taken as mnemonic text, whose fields then go through
            // MnemonicsToUnicode. For example "=245  10$aTitle" becomes tag 245 with data "10",
            // 0x1F, "aTitle".
            string t = text.TrimStart('\uFEFF', ' ', '\r', '\n', '\t');
            if (t.StartsWith("<"))
            {
                using (XmlReader xr = XmlReader.Create(new StringReader(t), ReaderSettings()))
                {
                    return ParseMarcXml(xr);
                }
            }
            List<MarcRecord> list = new List<MarcRecord>();
            foreach (MarcRecord r in MarcRecord.ParseMnemonic(t))
            {
                list.Add(r.Convert(Marc8.MnemonicsToUnicode));
            }
            return list;
        }

        public int ReadMARCXMLtoMARC(ref string sSource, ref string sDest, out int lError)
        {
            // Mode 1 selects UTF-8 output.
            return ReadMARCXMLtoMARC(ref sSource, ref sDest, out lError, 1);
        }

        /// <summary>MARCXML file to binary MARC with the engine's own reader; mode 3 writes MARC-8, else UTF-8. Returns the record count.</summary>
        public int ReadMARCXMLtoMARC(ref string sSource, ref string sDest, out int lError, int mode)
        {
            lError = 0;
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource))
            {
                lError = ERR_NOT_FOUND;
                return lError;
            }
            List<MarcRecord> recs;
            try
            {
                // The whole document is parsed before anything is written. A malformed XML
                // exception is reported as ERR_FORMAT, and the destination is left untouched.
                using (XmlReader xr = XmlReader.Create(sSource, ReaderSettings()))
                {
                    recs = ParseMarcXml(xr);
                }
            }
            catch (Exception)
            {
                lError = ERR_FORMAT;
                return lError;
            }
            // Modes 3 and 5 produce MARC-8; every other mode produces UTF-8.
            return WriteRecords(recs, sDest, mode == 3 || mode == 5, out lError);
        }

        /// <summary>
        /// MARCXML file to binary MARC through a MARCXML-to-mnemonic stylesheet; a null, empty or
        /// missing stylesheet means the engine's own reader. Returns the record count.
        /// </summary>
        public int ReadMARCXMLtoMARC(ref string sSource, ref string sDest, ref string sXSLT, out int lError)
        {
            return MarcXmlToMarc(sSource, sDest, sXSLT, false, 1, out lError);
        }

        internal int MarcXmlToMarc(string sSource, string sDest, string sXSLT, bool bRemote, int mode, out int lError)
        {
            lError = 0;
            // A stylesheet that is empty, or that is neither an existing file nor an http(s) URL,
            // falls back to the built-in reader. That path does its own source check, which is why
            // the source is checked only after this test.
            if (string.IsNullOrEmpty(sXSLT) || !(File.Exists(sXSLT) || IsUrl(sXSLT)))
            {
                return ReadMARCXMLtoMARC(ref sSource, ref sDest, out lError, mode);
            }
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource))
            {
                lError = ERR_NOT_FOUND;
                return lError;
            }
            string text;
            try
            {
                using (XmlReader xr = XmlReader.Create(sSource, ReaderSettings()))
                {
                    // The stylesheet output is parsed by RecordsFromText, so it may be either
                    // MARCXML or mnemonic text.
                    text = TransformToString(xr, sXSLT, bRemote, null);
                }
            }
            catch (Exception ex)
            {
                // Load and transform failures keep their message in XSLTError and return ERR_XSLT.
                // Parse failures of the output are reported separately as ERR_FORMAT.
                XSLTError = ex.Message;
                lError = ERR_XSLT;
                return lError;
            }
            List<MarcRecord> recs;
            try
            {
                recs = RecordsFromText(text);
            }
            catch (Exception)
            {
                lError = ERR_FORMAT;
                return lError;
            }
            return WriteRecords(recs, sDest, mode == 3 || mode == 5, out lError);
        }

        // ------------------------------------------------------------------ XSLT

        internal static bool IsUrl(string s)
        {
            // A case-insensitive prefix test for http and https only. Other schemes such as file:
            // count as plain paths and must exist on disk.
            return s != null && (s.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || s.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Keyed by the exact stylesheet string, so two spellings of the same path compile
        /// separately. An entry is replaced only when a remote load runs.
        /// </summary>
        private Dictionary<string, XslCompiledTransform> xsltCache = new Dictionary<string, XslCompiledTransform>();

        /// <summary>Loads a stylesheet (a file or, for remote entries, a URL) with XslCompiledTransform, whatever engine was chosen.</summary>
        internal XslCompiledTransform LoadXslt(string sXSLT, bool bRemote)
        {
            XslCompiledTransform xsl;
            // With bRemote the cache lookup is skipped and the stylesheet is fetched and compiled
            // again. The result still overwrites the cached entry, so later non-remote calls use
            // the newer copy.
            if (!bRemote && xsltCache.TryGetValue(sXSLT, out xsl)) return xsl;
            xsl = new XslCompiledTransform();
            // XsltSettings(true, false) enables the document() function and disables embedded
            // script. XmlUrlResolver resolves includes, imports and document() relative to the
            // stylesheet's location, URLs included.
            xsl.Load(sXSLT, new XsltSettings(true, false), new XmlUrlResolver());
            xsltCache[sXSLT] = xsl;
            return xsl;
        }

        internal static XsltArgumentList ToArgs(Hashtable htParams)
        {
            // Each Hashtable entry becomes a parameter with an empty namespace URI. Null keys are
            // skipped, null values become empty strings, and other values are passed as their
            // ToString text. Two keys with equal ToString text make AddParam throw.
            XsltArgumentList args = new XsltArgumentList();
            if (htParams != null)
            {
                foreach (DictionaryEntry de in htParams)
                {
                    if (de.Key == null) continue;
                    args.AddParam(de.Key.ToString(), string.Empty, de.Value == null ? string.Empty : de.Value.ToString());
                }
            }
            return args;
        }

        internal string TransformToString(XmlReader xr, string sXSLT, bool bRemote, Hashtable htParams)
        {
            // The compiled stylesheet's own output settings are cloned, with the encoding forced
            // to UTF-8 without BOM. Auto conformance lets text output or fragments through.
            // Utf8StringWriter makes any XML declaration say utf-8, matching how the string is
            // later saved or parsed.
            XslCompiledTransform xsl = LoadXslt(sXSLT, bRemote);
            StringWriter sw = new Utf8StringWriter();
            XmlWriterSettings ws = xsl.OutputSettings.Clone();
            ws.Encoding = UTF8NoBom;
            ws.ConformanceLevel = ConformanceLevel.Auto;
            using (XmlWriter xw = XmlWriter.Create(sw, ws))
            {
                xsl.Transform(xr, ToArgs(htParams), xw);
            }
            return sw.ToString();
        }

        /// <summary>Applies the stylesheet to an XML file and writes the result; 0 on success, -6 (XSLTError set) on failure.</summary>
        internal int TransformFile(string sSource, string sDest, string sXSLT, bool bRemote, Hashtable htParams)
        {
            // The checks run in this order: an empty stylesheet gives ERR_NO_XSLT with an empty
            // message; a missing file that is not a URL gives ERR_NO_XSLT with a message; a
            // missing source gives ERR_NOT_FOUND. Only then is anything loaded.
            XSLTError = string.Empty;
            if (string.IsNullOrEmpty(sXSLT)) return ERR_NO_XSLT;
            if (!File.Exists(sXSLT) && !IsUrl(sXSLT))
            {
                XSLTError = "The stylesheet " + sXSLT + " cannot be found.";
                return ERR_NO_XSLT;
            }
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource)) return ERR_NOT_FOUND;
            try
            {
                XslCompiledTransform xsl = LoadXslt(sXSLT, bRemote);
                XmlWriterSettings ws = xsl.OutputSettings.Clone();
                // Only a UTF-8 output encoding is swapped for the BOM-less form. Other encodings
                // the stylesheet declares are kept.
                if (ws.Encoding is UTF8Encoding) ws.Encoding = UTF8NoBom;
                ws.ConformanceLevel = ConformanceLevel.Auto;
                // FileMode.Create truncates or creates the destination before the transform
                // starts. A transform that fails partway can therefore leave a partial file
                // behind.
                using (XmlReader xr = XmlReader.Create(sSource, ReaderSettings()))
                using (FileStream fs = new FileStream(sDest, FileMode.Create, FileAccess.Write))
                using (XmlWriter xw = XmlWriter.Create(fs, ws))
                {
                    xsl.Transform(xr, ToArgs(htParams), xw);
                }
                return 0;
            }
            catch (Exception ex)
            {
                XSLTError = ex.Message;
                return ERR_XSLT;
            }
        }

        /// <summary>XSLT from one XML file to another; 0 on success, negative on failure (XSLTError holds the message).</summary>
        public int ReadXMLtoXML(ref string sSource, ref string sDest, ref string sXSLT, out int lError, object oExtra = null)
        {
            // The return value and lError are the same code. bRemote is false, so a cached
            // compiled stylesheet is reused.
            lError = TransformFile(sSource, sDest, sXSLT, false, null);
            return lError;
        }

        /// <summary>XSLT from one XML file to another with stylesheet parameters (name = value).</summary>
        public int ReadXMLtoXML(ref string sSource, ref string sDest, ref string sXSLT, bool bRemote, out int lError, Hashtable htParams, object oExtra)
        {
            lError = TransformFile(sSource, sDest, sXSLT, bRemote, htParams);
            return lError;
        }

        /// <summary>Binary MARC to MARCXML, then the stylesheet to the destination. Returns the record count.</summary>
        public int ReadMARCtoXML(ref string sSource, ref string sDest, ref string sXSLT, bool bRemote, out int lError)
        {
            lError = 0;
            XSLTError = string.Empty;
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource))
            {
                lError = ERR_NOT_FOUND;
                return lError;
            }
            if (string.IsNullOrEmpty(sXSLT))
            {
                lError = ERR_NO_XSLT;
                return lError;
            }
            // The MARCXML made from the binary file lives only in this temporary file, which the
            // finally block removes whatever the outcome.
            string temp = TempFile(".xml");
            try
            {
                // On failure ReadMARCXML returns its error code and sets lError. The lError test
                // therefore catches failures, while success leaves lError at 0 and count holds the
                // records.
                int count = ReadMARCXML(ref sSource, ref temp, true, out lError);
                if (lError < 0) return lError;
                // The count returned comes from the MARC-to-MARCXML step; the stylesheet's output
                // is not counted.
                lError = TransformFile(temp, sDest, sXSLT, bRemote, null);
                if (lError < 0) return lError;
                return count;
            }
            finally
            {
                // Delete failures are swallowed so they cannot replace the conversion's own
                // result.
                try { File.Delete(temp); } catch { }
            }
        }

        /// <summary>
        /// Any XML to binary MARC: the stylesheet turns it into MARCXML, which is then read with the
        /// MARCXML stylesheet (or the engine's own reader when none). Mode 3 or 5 writes MARC-8.
        /// Returns the record count.
        /// </summary>
        public int ReadXMLtoMARC(ref string sSource, ref string sDest, ref string sXSLT, ref string sMARCXML_XSLT, bool bRemote, out int lError, int mode, object oExtra)
        {
            lError = 0;
            XSLTError = string.Empty;
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource))
            {
                lError = ERR_NOT_FOUND;
                return lError;
            }
            string temp = TempFile(".xml");
            try
            {
                // The first stylesheet may load remotely; the second one, in MarcXmlToMarc, is
                // always loaded with bRemote false and may come from the cache.
                lError = TransformFile(sSource, temp, sXSLT, bRemote, null);
                if (lError < 0) return lError;
                return MarcXmlToMarc(temp, sDest, sMARCXML_XSLT, false, mode, out lError);
            }
            finally
            {
                try { File.Delete(temp); } catch { }
            }
        }

        /// <summary>
        /// MARCXML text to binary MARC text (UTF-8 records as Unicode, mode 3 MARC-8 one char per
        /// byte). A stylesheet, when given and found, first turns the XML into mnemonic text or
        /// MARCXML. lCount is the record count.
        /// </summary>
        public string ReadMARCXMLStreamtoMARC(string sXML, string sXSLT, bool bFlag, out int lCount, int mode)
        {
            // lCount carries the record count on success and the error code on failure. An empty
            // input returns an empty string with lCount 0.
            lCount = 0;
            if (string.IsNullOrEmpty(sXML)) return string.Empty;
            string text = sXML;
            // Without a stylesheet that can be found, the raw XML goes straight to
            // RecordsFromText.
            if (!string.IsNullOrEmpty(sXSLT) && (File.Exists(sXSLT) || IsUrl(sXSLT)))
            {
                try
                {
                    using (XmlReader xr = XmlReader.Create(new StringReader(sXML.TrimStart('\uFEFF')), ReaderSettings()))
                    {
                        text = TransformToString(xr, sXSLT, false, null);
                    }
                }
                catch (Exception ex)
                {
                    XSLTError = ex.Message;
                    lCount = ERR_XSLT;
                    return string.Empty;
                }
            }
            List<MarcRecord> recs;
            try
            {
                recs = RecordsFromText(text);
            }
            catch (Exception)
            {
                lCount = ERR_FORMAT;
                return string.Empty;
            }
            int err;
            // Only mode 3 selects MARC-8 here. Modes 1, 2 and 5 all give UTF-8.
            byte[] data = EncodeRecords(recs, mode == 3, out err);
            if (data == null)
            {
                lCount = err;
                return string.Empty;
            }
            lCount = recs.Count;
            // Latin1 maps each byte to one character, so the MARC-8 bytes come back intact when
            // re-encoded with Latin1. With UTF-8, the directory lengths count bytes, not
            // characters, so the text must be re-encoded as UTF-8 for the offsets to match.
            return mode == 3 ? Latin1.GetString(data) : Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Applies the stylesheet to MARCXML text and returns what it produces (mnemonic text for
        /// a MARCXML-to-mnemonic stylesheet; mode 2 returns the output as it is, e.g. MARCXML).
        /// With no stylesheet found, the engine writes the mnemonic text itself (UTF-8 text; mode 3 MARC-8 mnemonics).
        /// </summary>
        public string ReadMARCXMLStreamtoMnemonic(string sXML, string sXSLT, bool bFlag, out int lError, int mode)
        {
            // With a usable stylesheet, its output is returned as it is, whatever the mode.
            // Without one, the records are parsed and written as mnemonic text, one block per
            // record with a blank line after each.
            lError = 0;
            if (string.IsNullOrEmpty(sXML)) return string.Empty;
            string xml = sXML.TrimStart('\uFEFF');
            if (!string.IsNullOrEmpty(sXSLT) && (File.Exists(sXSLT) || IsUrl(sXSLT)))
            {
                try
                {
                    using (XmlReader xr = XmlReader.Create(new StringReader(xml), ReaderSettings()))
                    {
                        return TransformToString(xr, sXSLT, false, null);
                    }
                }
                catch (Exception ex)
                {
                    XSLTError = ex.Message;
                    lError = ERR_XSLT;
                    return string.Empty;
                }
            }
            List<MarcRecord> recs;
            try
            {
                using (XmlReader xr = XmlReader.Create(new StringReader(xml), ReaderSettings()))
                {
                    recs = ParseMarcXml(xr);
                }
            }
            catch (Exception)
            {
                lError = ERR_FORMAT;
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            foreach (MarcRecord r in recs)
            {
                // Mode 3 encodes to MARC-8 and writes its characters as mnemonics with a blank
                // leader/09. Every other mode writes normalised Unicode with leader/09 'a',
                // escaping '$' through EscapeDollar so it is not read back as a delimiter.
                if (mode == 3)
                {
                    MarcRecord m = r.Convert(Marc8.Encode);
                    m.SetCoding(' ');
                    sb.Append(m.ToMnemonic(s => Marc8.ToMnemonics(s, true)));
                }
                else
                {
                    MarcRecord u = r.Convert(Normalize);
                    u.SetCoding('a');
                    sb.Append(u.ToMnemonic(EscapeDollar));
                }
            }
            return sb.ToString();
        }

        // ------------------------------------------------------------------ MARC-JSON

        internal static string JsonString(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length + 2);
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u" + ((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Follows the marc-in-json layout. Each field is an object with one key, the tag. For
        /// example data "10", 0x1F, "aTitle" under tag 245 gives
        /// {"245":{"ind1":"1","ind2":"0","subfields":[{"a":"Title"}]}}.
        /// </summary>
        internal static string RecordToJson(MarcRecord r)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"leader\":" + JsonString(MarcRecord.FixLeader(r.Leader)) + ",\"fields\":[");
            for (int i = 0; i < r.Fields.Count; i++)
            {
                MarcField f = r.Fields[i];
                if (i > 0) sb.Append(',');
                if (f.IsControl)
                {
                    sb.Append("{" + JsonString(f.Tag) + ":" + JsonString(f.Data) + "}");
                }
                else
                {
                    sb.Append("{" + JsonString(f.Tag) + ":{\"ind1\":" + JsonString(f.Ind1.ToString()) + ",\"ind2\":" + JsonString(f.Ind2.ToString()) + ",\"subfields\":[");
                    List<KeyValuePair<string, string>> subs = f.Subfields;
                    for (int k = 0; k < subs.Count; k++)
                    {
                        if (k > 0) sb.Append(',');
                        sb.Append("{" + JsonString(subs[k].Key) + ":" + JsonString(subs[k].Value) + "}");
                    }
                    sb.Append("]}}");
                }
            }
            sb.Append("]}");
            return sb.ToString();
        }

        /// <summary>Binary MARC to MARC-JSON (marc-in-json), an array with one record object a line. Returns the record count.</summary>
        public int ReadMARCtoJSON(ref string sSource, ref string sDest, out int lError)
        {
            lError = 0;
            UsedErrorHander = false;
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource))
            {
                lError = ERR_NOT_FOUND;
                return lError;
            }
            try
            {
                List<MarcRecord> recs = ReadUnicodeRecords(File.ReadAllBytes(sSource));
                // The UTF-8 writer has no BOM. An empty source file gives "[\n]\n".
                using (StreamWriter sw = new StreamWriter(sDest, false, UTF8NoBom))
                {
                    sw.Write("[");
                    for (int i = 0; i < recs.Count; i++)
                    {
                        // The first record follows "[" and a newline, and later ones follow ",\n".
                        // Each record object therefore sits on its own line, and the text stays a
                        // single JSON array.
                        sw.Write(i == 0 ? "\n" : ",\n");
                        sw.Write(RecordToJson(recs[i]));
                    }
                    sw.Write("\n]\n");
                }
                return recs.Count;
            }
            catch (Exception)
            {
                lError = ERR_PERMISSION;
                return lError;
            }
        }

        /// <summary>MARC-JSON (one record object, an array of them, or one object a line) to binary MARC (UTF-8). Returns the record count.</summary>
        public int ReadJSONtoMARC(ref string sSource, ref string sDest, out int lError)
        {
            lError = 0;
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource))
            {
                lError = ERR_NOT_FOUND;
                return lError;
            }
            List<MarcRecord> recs = new List<MarcRecord>();
            try
            {
                // The whole file is parsed before anything is written. Any JSON error becomes
                // ERR_FORMAT, and the destination is left untouched.
                string text = File.ReadAllText(sSource, Encoding.UTF8);
                JsonReader jr = new JsonReader(text);
                while (true)
                {
                    // ReadNext returns null only at the end of the text. A top-level JSON null
                    // comes back as an empty string, so it does not stop the loop, and
                    // AddJsonRecords ignores it.
                    object o = jr.ReadNext();
                    if (o == null) break;
                    AddJsonRecords(o, recs);
                }
            }
            catch (Exception)
            {
                lError = ERR_FORMAT;
                return lError;
            }
            return WriteRecords(recs, sDest, false, out lError);
        }

        private static void AddJsonRecords(object o, List<MarcRecord> recs)
        {
            // Arrays are walked recursively, so nested arrays are flattened into one record list.
            // Values that are neither arrays nor objects add nothing.
            List<object> arr = o as List<object>;
            if (arr != null)
            {
                foreach (object item in arr) AddJsonRecords(item, recs);
                return;
            }
            List<KeyValuePair<string, object>> obj = o as List<KeyValuePair<string, object>>;
            if (obj == null) return;
            // Each object becomes exactly one record, even with no usable keys. An object without
            // "leader" keeps MarcRecord's default leader.
            MarcRecord r = new MarcRecord();
            foreach (KeyValuePair<string, object> kv in obj)
            {
                if (kv.Key == "leader")
                {
                    // A leader that is not a string turns into null here, which FixLeader makes
                    // into 24 blanks.
                    r.Leader = MarcRecord.FixLeader(kv.Value as string);
                }
                else if (kv.Key == "fields" && kv.Value is List<object>)
                {
                    foreach (object fo in (List<object>)kv.Value)
                    {
                        List<KeyValuePair<string, object>> fobj = fo as List<KeyValuePair<string, object>>;
                        if (fobj == null) continue;
                        foreach (KeyValuePair<string, object> fkv in fobj)
                        {
                            if (fkv.Value is string)
                            {
                                // A string value becomes the field's Data as it is, whatever the
                                // tag. A data-field tag given a string value therefore keeps no
                                // separate indicators.
                                r.Fields.Add(new MarcField(fkv.Key, (string)fkv.Value));
                            }
                            else if (fkv.Value is List<KeyValuePair<string, object>>)
                            {
                                char i1 = ' ', i2 = ' ';
                                List<KeyValuePair<string, string>> subs = new List<KeyValuePair<string, string>>();
                                foreach (KeyValuePair<string, object> dkv in (List<KeyValuePair<string, object>>)fkv.Value)
                                {
                                    string sv = dkv.Value as string;
                                    // Only the first character of a non-empty indicator is used. A
                                    // missing or empty one stays blank.
                                    if (dkv.Key == "ind1" && !string.IsNullOrEmpty(sv)) i1 = sv[0];
                                    else if (dkv.Key == "ind2" && !string.IsNullOrEmpty(sv)) i2 = sv[0];
                                    else if (dkv.Key == "subfields" && dkv.Value is List<object>)
                                    {
                                        foreach (object so in (List<object>)dkv.Value)
                                        {
                                            List<KeyValuePair<string, object>> sobj = so as List<KeyValuePair<string, object>>;
                                            if (sobj == null) continue;
                                            foreach (KeyValuePair<string, object> skv in sobj)
                                                subs.Add(new KeyValuePair<string, string>(skv.Key.Length > 0 ? skv.Key.Substring(0, 1) : " ", skv.Value == null ? string.Empty : skv.Value.ToString()));
                                        }
                                    }
                                }
                                // Fields of any other value type (numbers, arrays, null) are
                                // skipped without an error.
                                r.Fields.Add(new MarcField(fkv.Key, MarcField.BuildData(i1, i2, subs)));
                            }
                        }
                    }
                }
            }
            recs.Add(r);
        }
    }

    /// <summary>A string writer whose XML declaration says UTF-8, the encoding the text is saved in.</summary>
    internal class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding
        {
            // StringWriter reports UTF-16 by default, and XmlWriter copies that into the XML
            // declaration. Reporting UTF-8 here keeps the declaration in line with how the text is
            // written out.
            get { return new UTF8Encoding(false); }
        }
    }

    /// <summary>A plain JSON reader: objects as ordered key/value lists, arrays as lists, strings, numbers as double, true/false, null.</summary>
    internal class JsonReader
    {
        private readonly string s;
        /// <summary>
        /// Cursor into s. Every reading method moves it past what it consumed.
        /// </summary>
        private int p;
        /// <summary>
        /// A marker for a JSON null. It lets Value tell a parsed null apart from a missing value;
        /// containers store it as real null.
        /// </summary>
        private static readonly object NullValue = new object();

        internal JsonReader(string text)
        {
            s = text;
            p = 0;
        }

        /// <summary>The next top-level value, or null at the end of the text.</summary>
        internal object ReadNext()
        {
            Skip();
            // One comma between top-level values is skipped. This lets comma-separated objects,
            // newline-delimited objects and a single array all be read by repeated calls.
            if (p < s.Length && s[p] == ',') { p++; Skip(); }
            if (p >= s.Length) return null;
            object o = Value();
            // A top-level null is returned as an empty string, because a null return means the end
            // of the text.
            return o == NullValue ? string.Empty : o;
        }

        private void Skip()
        {
            while (p < s.Length && (char.IsWhiteSpace(s[p]) || s[p] == '\uFEFF')) p++;
        }

        /// <summary>
        /// Chooses the value type from the first character. Object keys keep their order, and
        /// duplicates stay as separate pairs.
        /// </summary>
        private object Value()
        {
            Skip();
            if (p >= s.Length) throw new FormatException("Unexpected end of JSON");
            char c = s[p];
            if (c == '{')
            {
                p++;
                List<KeyValuePair<string, object>> obj = new List<KeyValuePair<string, object>>();
                Skip();
                if (s[p] == '}') { p++; return obj; }
                while (true)
                {
                    Skip();
                    string key = Str();
                    Skip();
                    if (s[p] != ':') throw new FormatException("':' expected");
                    p++;
                    object v = Value();
                    obj.Add(new KeyValuePair<string, object>(key, v == NullValue ? null : v));
                    Skip();
                    if (s[p] == ',') { p++; continue; }
                    if (s[p] == '}') { p++; return obj; }
                    throw new FormatException("',' or '}' expected");
                }
            }
            if (c == '[')
            {
                p++;
                List<object> arr = new List<object>();
                Skip();
                if (s[p] == ']') { p++; return arr; }
                while (true)
                {
                    object v = Value();
                    arr.Add(v == NullValue ? null : v);
                    Skip();
                    if (s[p] == ',') { p++; continue; }
                    if (s[p] == ']') { p++; return arr; }
                    throw new FormatException("',' or ']' expected");
                }
            }
            if (c == '"') return Str();
            // The literals are matched by prefix only; the character after them is not checked.
            if (s.Substring(p).StartsWith("true")) { p += 4; return true; }
            if (s.Substring(p).StartsWith("false")) { p += 5; return false; }
            if (s.Substring(p).StartsWith("null")) { p += 4; return NullValue; }
            int start = p;
            while (p < s.Length && "+-0123456789.eE".IndexOf(s[p]) >= 0) p++;
            if (p == start) throw new FormatException("Unexpected character in JSON");
            return double.Parse(s.Substring(start, p - start), CultureInfo.InvariantCulture);
        }

        private string Str()
        {
            if (s[p] != '"') throw new FormatException("String expected");
            p++;
            StringBuilder sb = new StringBuilder();
            while (p < s.Length && s[p] != '"')
            {
                char c = s[p++];
                if (c == '\\')
                {
                    char e = s[p++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            sb.Append((char)int.Parse(s.Substring(p, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            p += 4;
                            break;
                        default: sb.Append(e); break;
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }
            p++;
            return sb.ToString();
        }
    }
}

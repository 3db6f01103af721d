// Linked data: the rules of which fields are linked to which vocabulary, and BuildLinks, which
// adds the $0 URIs that melinked_data.resolve_element finds for each heading (LC/FAST ids, VIAF).
// With OCLCWORKID, the OCLC work URI of each record's OCLC number, asked of OCLC Classify, is added as a 758.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace meedit60
{
    /// <summary>
    /// Rules of the linked-data profile: which fields get which vocabulary.
    /// </summary>
    public class BibFrameTools
    {
        /// <summary>
        /// Values are matched by name, ignoring case, against the special attribute of a rules
        /// field in LoadRules.
        /// </summary>
        public enum processing_instructions
        {
            /// <summary>
            /// Used when a field has no special attribute, or one that names none of these values.
            /// </summary>
            NONE,
            FAST_AUTO,
            FASTLCSH,
            BIBFRAME_LC,
            FASTLCSH_OR_OTHER
        }

        /// <summary>
        /// The rule of one tag: the subfields that make the heading, the vocabulary name per
        /// second indicator ("0" -> "lcsh"), and any special handling.
        /// </summary>
        public class FIELD_RULE
        {
            /// <summary>
            /// Three-character tag such as "650"; LoadRules only keeps rules whose tag has exactly
            /// three characters.
            /// </summary>
            public string field = "";
            /// <summary>
            /// Subfield codes run together, e.g. "abvxyz", passed to the resolver's normalizers to
            /// pick which subfields make up the heading.
            /// </summary>
            public string subfield = "";
            /// <summary>
            /// Keys are second-indicator strings such as "0" or "7"; values are vocabulary names
            /// that GetVocabService turns into a service.
            /// </summary>
            public Hashtable ind2 = new Hashtable();
            public processing_instructions special_instructions = processing_instructions.NONE;
        }
    }

    public partial class meedit60
    {
        /// <summary>
        /// The built-in rules, in the form LoadRules reads (and a profile may hold):
        /// &lt;rules&gt;&lt;field tag="650" subfields="abvxyz" special="FASTLCSH"&gt;
        /// &lt;ind2 value="0"&gt;lcsh&lt;/ind2&gt;&lt;/field&gt;...&lt;/rules&gt;
        /// </summary>
        public string ReturnInternalRulesFile()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.AppendLine("<marcedit_linked_data_profile>");
            sb.AppendLine("  <rules>");
            // Name and title tags with their heading subfields; each gets BIBFRAME_LC and maps
            // only indicator "0" to lcnaf.
            string[][] names = new string[][]
            {
                new string[] { "100", "abcdq" }, new string[] { "110", "abcdn" }, new string[] { "111", "acdenq" },
                new string[] { "130", "adfklmnoprs" }, new string[] { "700", "abcdq" }, new string[] { "710", "abcdn" },
                new string[] { "711", "acdenq" }, new string[] { "730", "adfklmnoprs" }, new string[] { "800", "abcdq" },
                new string[] { "810", "abcdn" }, new string[] { "811", "acdenq" }, new string[] { "830", "adfklmnoprs" }
            };
            foreach (string[] n in names)
            {
                sb.AppendLine("    <field tag=\"" + n[0] + "\" subfields=\"" + n[1] + "\" special=\"BIBFRAME_LC\"><ind2 value=\"0\">lcnaf</ind2></field>");
            }
            // Subject tags map indicator "0" to lcsh and "7" to fast, so one rule covers both
            // vocabularies.
            string[][] subjects = new string[][]
            {
                new string[] { "600", "abcdqtvxyz" }, new string[] { "610", "abcdntvxyz" }, new string[] { "611", "acdenqtvxyz" },
                new string[] { "630", "adfklmnoprsvxyz" }, new string[] { "650", "abvxyz" }, new string[] { "651", "avxyz" }
            };
            foreach (string[] s in subjects)
            {
                sb.AppendLine("    <field tag=\"" + s[0] + "\" subfields=\"" + s[1] + "\" special=\"FASTLCSH\"><ind2 value=\"0\">lcsh</ind2><ind2 value=\"7\">fast</ind2></field>");
            }
            // Genre/form 655 has the same indicator mapping as the subjects but its own special
            // value. In all there are 12 name rules, 6 subject rules and this one.
            sb.AppendLine("    <field tag=\"655\" subfields=\"avxyz\" special=\"FASTLCSH_OR_OTHER\"><ind2 value=\"0\">lcsh</ind2><ind2 value=\"7\">fast</ind2></field>");
            sb.AppendLine("  </rules>");
            sb.AppendLine("</marcedit_linked_data_profile>");
            return sb.ToString();
        }

        /// <summary>
        /// Fills propertyBag with one BibFrameTools.FIELD_RULE per tag from the rules XML (a
        /// profile or ReturnInternalRulesFile). XML with no field rules (or that does not parse)
        /// gives the built-in rules.
        /// </summary>
        public void LoadRules(string sRules, ref Hashtable propertyBag)
        {
            // A null bag is created; a bag passed in keeps its entries, and a tag read here
            // replaces any earlier rule for it.
            if (propertyBag == null)
            {
                propertyBag = new Hashtable();
            }
            XmlDocument objDoc = new XmlDocument();
            XmlNodeList fields = null;
            // Empty or malformed XML makes LoadXml throw. Because BuildLinks passes "" when there
            // is no RULESFILE, that case lands on the built-in rules.
            try
            {
                objDoc.LoadXml(sRules);
                fields = objDoc.SelectNodes("//rules/field");
            }
            catch
            {
                fields = null;
            }
            // Well-formed XML with no //rules/field nodes also falls back, so the bag is never
            // left without rules from this call.
            if (fields == null || fields.Count == 0)
            {
                objDoc.LoadXml(ReturnInternalRulesFile());
                fields = objDoc.SelectNodes("//rules/field");
            }
            foreach (XmlNode node in fields)
            {
                BibFrameTools.FIELD_RULE rule = new BibFrameTools.FIELD_RULE();
                rule.field = Attr(node, "tag");
                rule.subfield = Attr(node, "subfields");
                string sSpecial = Attr(node, "special");
                if (sSpecial.Length > 0)
                {
                    try
                    {
                        // An unknown special name throws inside Enum.Parse and is caught below,
                        // giving NONE rather than failing the whole load.
                        rule.special_instructions = (BibFrameTools.processing_instructions)Enum.Parse(typeof(BibFrameTools.processing_instructions), sSpecial, true);
                    }
                    catch
                    {
                        rule.special_instructions = BibFrameTools.processing_instructions.NONE;
                    }
                }
                foreach (XmlNode ind in node.SelectNodes("ind2"))
                {
                    string sValue = Attr(ind, "value");
                    // If one field lists the same indicator value twice, the first entry is kept.
                    if (!rule.ind2.ContainsKey(sValue))
                    {
                        rule.ind2.Add(sValue, ind.InnerText.Trim());
                    }
                }
                // A field with no tag attribute gets "" from Attr and is dropped here. Among
                // duplicate tags, the last one in the XML wins.
                if (rule.field.Length == 3)
                {
                    propertyBag[rule.field] = rule;
                }
            }
        }

        private static string Attr(XmlNode node, string sName)
        {
            // A missing attribute, or a node with no attribute collection, reads as "" so callers
            // can test Length without null checks.
            XmlAttribute a = node.Attributes == null ? null : node.Attributes[sName];
            return a == null ? "" : a.Value;
        }

        /// <summary>
        /// The service of a vocabulary name of the rules: LC names and subjects ("lcnaf", "naf",
        /// "lcsh", "lc", "id.loc.gov"), FAST ("fast"); anything else DEFAULT.
        /// </summary>
        public melinked_data.resolve_element.LinkResolverService GetVocabService(string sName)
        {
            // Trimmed and lower-cased first, so " LCSH " and "lcsh" give the same service; null is
            // treated as "".
            string s = (sName ?? "").Trim().ToLower();
            switch (s)
            {
                case "fast":
                case "fst":
                    return melinked_data.resolve_element.LinkResolverService.FAST;
                case "lc":
                case "lcsh":
                case "lcnaf":
                case "naf":
                case "lcgft":
                case "id.loc.gov":
                    return melinked_data.resolve_element.LinkResolverService.LC;
                default:
                    return melinked_data.resolve_element.LinkResolverService.DEFAULT;
            }
        }

        /// <summary>
        /// Adds to each field that has a rule the $0 URI of its heading, unless the field already
        /// has a $0. Options: LCID (id.loc.gov or FAST by the rule's vocabulary), VIAF with
        /// VIAFINDEX (the VIAF cluster of a name, from that source only when given), RULESFILE (a
        /// profile path), AUTOSUBJECT (subjects with a second indicator the rules do not name are
        /// tried against LC), F3xx (3xx fields are left alone unless set), LIMITCOLLECTION (only
        /// the profile's collection of that label is asked), OCLCWORKID with OCLCFIELD (the OCLC work
        /// URI as a 758, see AddWorkId). Raises UpdateStatus per record.
        /// Writes sDest and returns it, "" on failure.
        /// </summary>
        public string BuildLinks(string sSource, string sDest, Hashtable htOptions)
        {
            // Any exception while reading, resolving or writing ends in the catch below, which
            // returns "" and writes nothing further.
            try
            {
                if (htOptions == null)
                {
                    htOptions = new Hashtable();
                }
                Hashtable rules = new Hashtable();
                string sRules = "";
                // A RULESFILE path that does not exist is ignored silently and the built-in rules
                // are used instead.
                if (htOptions["RULESFILE"] != null && File.Exists(htOptions["RULESFILE"].ToString()))
                {
                    sRules = File.ReadAllText(htOptions["RULESFILE"].ToString(), Encoding.UTF8);
                }
                LoadRules(sRules, ref rules);
                bool bAutoSubject = OptionOn(htOptions, "AUTOSUBJECT");
                bool bLCID = OptionOn(htOptions, "LCID");
                bool bVIAF = OptionOn(htOptions, "VIAF");
                bool b3xx = OptionOn(htOptions, "F3xx");
                string sLimit = htOptions["LIMITCOLLECTION"] == null ? "" : htOptions["LIMITCOLLECTION"].ToString();
                string sViafIndex = htOptions["VIAFINDEX"] == null ? "" : htOptions["VIAFINDEX"].ToString();
                bool bWorkID = OptionOn(htOptions, "OCLCWORKID");
                // With no OCLCFIELD, or a blank one, the OCLC number is read from the 001 control
                // field.
                string sOclcField = htOptions["OCLCFIELD"] == null || htOptions["OCLCFIELD"].ToString().Trim().Length == 0 ? "001" : htOptions["OCLCFIELD"].ToString().Trim();

                melinked_data.resolve_element objResolve = new melinked_data.resolve_element();
                objResolve.MARCEDIT_VERSION = pVersion;
                // Shared by every record of the run. Keys are "service|vocabulary|heading" for
                // term lookups, "VIAF|heading" and "OWI|number", so a repeated heading or number
                // is asked of the services only once.
                Hashtable cache = new Hashtable();

                List<List<string>> records = ReadRecords(sSource);
                for (int r = 0; r < records.Count; r++)
                {
                    List<string> record = records[r];
                    for (int i = 0; i < record.Count; i++)
                    {
                        string sLine = record[i];
                        string sTag = GetTag(sLine);
                        // The "$0" test looks at the whole line, so a field with any $0 is left
                        // untouched. 3xx fields go through only with F3xx, and then only if the
                        // rules name a 3xx tag.
                        if (!rules.ContainsKey(sTag) || sLine.IndexOf("$0") > -1 || (sTag.StartsWith("3") && !b3xx))
                        {
                            continue;
                        }
                        BibFrameTools.FIELD_RULE rule = (BibFrameTools.FIELD_RULE)rules[sTag];
                        string sData = GetData(sLine);
                        // The second character of the field data is taken as the second indicator;
                        // data shorter than two characters counts as a blank indicator "\".
                        string sInd2 = sData.Length > 1 ? sData.Substring(1, 1) : "\\";
                        melinked_data.resolve_element.LinkResolverService vocab = melinked_data.resolve_element.LinkResolverService.DEFAULT;
                        string sVocab = "";
                        if (rule.ind2.ContainsKey(sInd2))
                        {
                            sVocab = rule.ind2[sInd2].ToString();
                            vocab = GetVocabService(sVocab);
                        }
                        else if (sTag.StartsWith("6") && !bAutoSubject)
                        {
                            continue;
                        }
                        // Covers both an unnamed indicator and a vocabulary name that
                        // GetVocabService does not know, e.g. "rvm" on a 650 with indicator 7
                        // would be asked of LC.
                        if (vocab == melinked_data.resolve_element.LinkResolverService.DEFAULT)
                        {
                            vocab = melinked_data.resolve_element.LinkResolverService.LC;
                        }
                        // Everything after the two indicator characters, i.e. the subfield string
                        // handed to the normalizers.
                        string sSubfields = sData.Length > 2 ? sData.Substring(2) : "";
                        // Tags ending in 00 (100, 600, 700, 800) are treated as personal names by
                        // NormalizeNameEx.
                        bool bPersonal = sTag.EndsWith("00");
                        string sHeading = sTag.StartsWith("6") ? objResolve.NormalizeSubjectEx(sSubfields, rule.subfield, false) : objResolve.NormalizeNameEx(sSubfields, rule.subfield, bPersonal);
                        if (string.IsNullOrEmpty(sHeading))
                        {
                            continue;
                        }
                        // E.g. a 650 with indicator 0 gives "LC|lcsh|" plus the heading, so the
                        // same heading under fast or lcnaf is cached apart.
                        string sKey = vocab.ToString() + "|" + sVocab + "|" + sHeading;
                        string sUri = "";
                        // Without LCID no term lookup is made and sUri stays "", so only a VIAF
                        // link can be added.
                        if (bLCID && cache.ContainsKey(sKey))
                        {
                            sUri = (string)cache[sKey];
                        }
                        else if (bLCID)
                        {
                            Hashtable ht = new Hashtable();
                            sUri = objResolve.ResolveTerm(sHeading, vocab, sLimit, ref ht, "", sVocab);
                            // When ResolveTerm returns nothing, the X-URI value it may leave in
                            // the hashtable is used instead.
                            if (string.IsNullOrEmpty(sUri) && ht["X-URI"] != null)
                            {
                                sUri = ht["X-URI"].ToString();
                            }
                            // Empty results are cached as well, so a heading that found nothing is
                            // not asked again in later records.
                            cache[sKey] = sUri ?? "";
                        }
                        string sViaf = "";
                        // VIAF is asked only for tags ending 00, 10 or 11, and only when
                        // LIMITCOLLECTION is empty or contains "viaf" in any case.
                        if (bVIAF && (sLimit.Length == 0 || sLimit.ToLower().IndexOf("viaf") > -1) && (sTag.EndsWith("00") || sTag.EndsWith("10") || sTag.EndsWith("11")))
                        {
                            if (!cache.ContainsKey("VIAF|" + sHeading))
                            {
                                cache["VIAF|" + sHeading] = objResolve.ResolveVIAF(sHeading, sViafIndex);
                            }
                            sViaf = (string)cache["VIAF|" + sHeading];
                        }
                        if (!string.IsNullOrEmpty(sUri) || sViaf.Length > 0)
                        {
                            // Both links are appended at the end of the field, id first:
                            // "...$0<uri>$0<viaf>". Either one may be left out when it is empty.
                            string sNewLine = sLine + (string.IsNullOrEmpty(sUri) ? "" : "$0" + sUri) + (sViaf.Length > 0 ? "$0" + sViaf : "");
                            LogChange(r + 1, sLine, sNewLine, "Build Links");
                            record[i] = sNewLine;
                        }
                    }
                    // Runs after the field loop, so the added 758 is never itself a candidate for
                    // $0 links.
                    if (bWorkID)
                    {
                        AddWorkId(record, r + 1, sOclcField, objResolve, cache);
                    }
                    RaiseUpdateStatus();
                }
                // The whole file is held in memory and written only after every record is done; a
                // failure midway leaves sDest unwritten by this call.
                WriteRecords(sDest, records);
                return sDest;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Adds to the record a 758 with the OCLC work URI of its OCLC number, taken from sField (a
        /// control field such as 001, or TAG$s such as 035$a where the value carries "(OCoLC)"),
        /// unless the record has that URI already. A number Classify does not know adds nothing.
        /// </summary>
        private void AddWorkId(List<string> record, int iRecord, string sField, melinked_data.resolve_element objResolve, Hashtable cache)
        {
            // "035$a" gives tag "035" and code "a"; "001" gives tag "001" and no code.
            string sTag = sField.Length > 3 ? sField.Substring(0, 3) : sField;
            // A code is read only when the fourth character is "$"; any other form is read as a
            // control field.
            string sCode = sField.Length > 4 && sField[3] == '$' ? sField.Substring(4, 1) : "";
            string sNumber = "";
            foreach (string sLine in record)
            {
                if (GetTag(sLine) != sTag)
                {
                    continue;
                }
                // A control field is wrapped so that the loop, which starts at index 1, sees its
                // whole data. Split data drops index 0, the indicators before the first "$".
                string[] parts = sCode.Length == 0 ? new string[] { "", GetData(sLine) } : GetData(sLine).Split('$');
                // Inside one field the loop stops at the first subfield taken, even if that value
                // later fails the digits test.
                for (int p = 1; p < parts.Length && sNumber.Length == 0; p++)
                {
                    // With a subfield code the value must contain "(OCoLC)"; a control field value
                    // is taken as it is.
                    if (parts[p].StartsWith(sCode) && (sCode.Length == 0 || parts[p].IndexOf("(OCoLC)") > -1))
                    {
                        // E.g. "a(OCoLC)ocm12345" loses the code "a", then "(OCoLC)", then the
                        // "ocm" prefix, leaving "12345".
                        sNumber = Regex.Replace(parts[p].Substring(sCode.Length).Replace("(OCoLC)", "").Trim(), "^(ocm|ocn|on)", "").Trim();
                    }
                }
                // Only an all-digit value is accepted; anything else is cleared and the next field
                // with the same tag is tried.
                if (Regex.IsMatch(sNumber, "^[0-9]+$"))
                {
                    break;
                }
                sNumber = "";
            }
            if (sNumber.Length == 0)
            {
                return;
            }
            if (!cache.ContainsKey("OWI|" + sNumber))
            {
                // The result is cached even when it is "", so an unknown number is looked up once
                // per run.
                cache["OWI|" + sNumber] = ClassifyWorkId(objResolve, sNumber);
            }
            string sOwi = (string)cache["OWI|" + sNumber];
            if (sOwi.Length == 0)
            {
                return;
            }
            string sUri = "http://worldcat.org/entity/work/id/" + sOwi;
            // The URI must be followed by "$" or the end of the line, so a longer work id that
            // begins with the same digits does not count as present.
            if (record.Exists(delegate (string s) { return Regex.IsMatch(s, Regex.Escape(sUri) + "(\\$|$)"); }))
            {
                return;
            }
            string sNewLine = "=758  \\\\$4http://rdaregistry.info/Elements/m/P30135$aHas work manifested$1" + sUri;
            // The new field goes before the first tag that sorts after 758, skipping LDR. E.g.
            // with 650, 776 and 856 it lands before 776; with none such it is appended.
            int iAt = record.FindIndex(delegate (string s) { string t = GetTag(s); return t != "LDR" && string.CompareOrdinal(t, "758") > 0; });
            record.Insert(iAt < 0 ? record.Count : iAt, sNewLine);
            // The old text is logged as "", marking an added field rather than a changed one.
            LogChange(iRecord, "", sNewLine, "Build Links");
        }

        /// <summary>
        /// The work id (owi) that OCLC Classify gives for an OCLC number, "" when it gives none. The
        /// address is /appsettings/oclcapi/classify_host of config.xml, else the public one.
        /// </summary>
        private static string ClassifyWorkId(melinked_data.resolve_element objResolve, string sNumber)
        {
            // Used unless config.xml supplies a non-empty classify_host; a missing or unreadable
            // config keeps this value.
            string sHost = "http://classify.oclc.org";
            try
            {
                // The config is looked for under the user's Personal folder in marcedit/configs.
                string sConfig = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "marcedit"), "configs"), "config.xml");
                XmlDocument objConfig = new XmlDocument();
                objConfig.Load(sConfig);
                XmlNode n = objConfig.SelectSingleNode("/appsettings/oclcapi/classify_host");
                if (n != null && n.InnerText.Trim().Length > 0)
                {
                    sHost = n.InnerText.Trim();
                }
            }
            catch
            {
            }
            try
            {
                XmlDocument objDoc = new XmlDocument();
                // TrimEnd('/') keeps a host written with a trailing slash from giving
                // "//classify2".
                objDoc.LoadXml(objResolve.ReadUri(sHost.TrimEnd('/') + "/classify2/Classify?oclc=" + Uri.EscapeDataString(sNumber) + "&summary=true"));
                // local-name() matches the work element whatever namespace the response uses. A
                // response with no owi attribute gives "", as do network or parse failures.
                XmlNode objOwi = objDoc.SelectSingleNode("//*[local-name()='work']/@owi");
                return objOwi == null ? "" : objOwi.Value.Trim();
            }
            catch
            {
                return "";
            }
        }

        private static bool OptionOn(Hashtable ht, string sKey)
        {
            // Accepts either a bool or any value whose text is "true" in any case; a missing key
            // or any other value is off.
            if (ht[sKey] == null)
            {
                return false;
            }
            if (ht[sKey] is bool)
            {
                return (bool)ht[sKey];
            }
            return string.Equals(ht[sKey].ToString(), "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The Cutter number of a name or title by the LC Cutter table, e.g. "Mason" -> ".M37".
        /// Initial articles ("The", "A", "An") are skipped.
        /// </summary>
        public string cutter(string sMainEntry)
        {
            if (string.IsNullOrEmpty(sMainEntry))
            {
                return "";
            }
            StringBuilder letters = new StringBuilder();
            // One leading article and the spaces after it are removed, in any case: "The Mason"
            // becomes "Mason".
            string sText = System.Text.RegularExpressions.Regex.Replace(sMainEntry.Trim(), @"^(the|an|a)\s+", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // FormD splits accented letters into a base letter and a combining mark. The mark is
            // above 127 and skipped, so "É" counts as "e".
            foreach (char c in sText.Normalize(NormalizationForm.FormD))
            {
                if (c < 128 && char.IsLetter(c))
                {
                    letters.Append(char.ToLowerInvariant(c));
                }
                else if (letters.Length > 0 && (c == ' ' || c == ',' || c == '.'))
                {
                    break;
                }
            }
            string s = letters.ToString();
            if (s.Length == 0)
            {
                // Text with no ASCII letters gives "" rather than a lone period.
                return "";
            }
            StringBuilder sb = new StringBuilder();
            sb.Append('.').Append(char.ToUpperInvariant(s[0]));
            int iNext = 1;
            char c0 = s[0];
            // Initial vowel: the second letter takes VowelDigit. "Adams" gives ".A3", then
            // ExpansionDigit('a') = '3', so ".A33".
            if ("aeiou".IndexOf(c0) > -1)
            {
                if (s.Length > 1)
                {
                    sb.Append(VowelDigit(s[1]));
                    iNext = 2;
                }
            }
            else if (c0 == 's')
            {
                if (s.Length > 1)
                {
                    // "sch" takes 3 and moves the expansion to the fourth letter: "Schmidt" gives
                    // ".S3", then 'm' gives '6', so ".S36".
                    if (s[1] == 'c' && s.Length > 2 && s[2] == 'h')
                    {
                        sb.Append('3');
                        iNext = 3;
                    }
                    else
                    {
                        sb.Append(SDigit(s[1]));
                        iNext = 2;
                    }
                }
            }
            else if (c0 == 'q')
            {
                if (s.Length > 1 && s[1] == 'u')
                {
                    // "qu" uses the third letter: "Quinn" gives QuDigit('i') = '5', then
                    // ExpansionDigit('n') = '6', so ".Q56". A bare "Qu" gets no digit here.
                    if (s.Length > 2)
                    {
                        sb.Append(QuDigit(s[2]));
                        iNext = 3;
                    }
                }
                else if (s.Length > 1)
                {
                    // Q without u takes 2 and leaves iNext at 1, so the second letter becomes the
                    // expansion digit: "Qatar" gives ".Q23".
                    sb.Append('2');
                    iNext = 1;
                }
            }
            else if (s.Length > 1)
            {
                // Other consonants: "Mason" gives ConsonantDigit('a') = '3', then
                // ExpansionDigit('s') = '7', so ".M37". A one-letter entry such as "X" gives just
                // ".X".
                sb.Append(ConsonantDigit(s[1]));
                iNext = 2;
            }
            // At most one expansion digit is added, so a result has at most two digits after the
            // letter.
            if (iNext < s.Length)
            {
                sb.Append(ExpansionDigit(s[iNext]));
            }
            return sb.ToString();
        }

        private static char VowelDigit(char c)
        {
            if (c == 'b') return '2';
            if (c == 'd') return '3';
            if (c == 'l' || c == 'm') return '4';
            if (c == 'n') return '5';
            if (c == 'p') return '6';
            if (c == 'r') return '7';
            if (c == 's' || c == 't') return '8';
            if (c >= 'u') return '9';
            // Letters not listed above fall into ranges: below d gives 2, d to k gives 3, l to q
            // gives 6, r to t gives 7.
            return c < 'd' ? '2' : (c < 'l' ? '3' : (c < 'r' ? '6' : '7'));
        }

        private static char SDigit(char c)
        {
            if (c == 'a') return '2';
            if (c == 'c') return '3';
            if (c == 'e') return '4';
            if (c == 'h' || c == 'i') return '5';
            if (c >= 'm' && c <= 'p') return '6';
            if (c == 't') return '7';
            if (c == 'u') return '8';
            if (c >= 'w') return '9';
            // Unlisted letters fall into ranges: below e gives 3, e to l gives 5, m to v gives 7.
            return c < 'e' ? '3' : (c < 'm' ? '5' : '7');
        }

        private static char QuDigit(char c)
        {
            if (c == 'a') return '3';
            if (c == 'e') return '4';
            if (c == 'i') return '5';
            if (c == 'o') return '6';
            if (c == 'r') return '7';
            if (c == 't') return '8';
            if (c == 'y') return '9';
            // Unlisted letters take the digit of the next listed letter below them, e.g. 'b' gives
            // 3 and 'p' gives 6.
            return c < 'e' ? '3' : (c < 'i' ? '4' : (c < 'o' ? '5' : (c < 'r' ? '6' : (c < 't' ? '7' : (c < 'y' ? '8' : '9')))));
        }

        private static char ConsonantDigit(char c)
        {
            if (c == 'a') return '3';
            if (c == 'e') return '4';
            if (c == 'i') return '5';
            if (c == 'o') return '6';
            if (c == 'r') return '7';
            if (c == 'u') return '8';
            if (c == 'y') return '9';
            // Unlisted consonants take the digit of the next listed vowel below them, e.g. 'h'
            // gives 4 and 'l' gives 5.
            return c < 'e' ? '3' : (c < 'i' ? '4' : (c < 'o' ? '5' : (c < 'r' ? '6' : (c < 'u' ? '7' : (c < 'y' ? '8' : '9')))));
        }

        private static char ExpansionDigit(char c)
        {
            // Ranges are inclusive: a–d 3, e–h 4, i–l 5, m–o 6, p–s 7, t–v 8, w–z 9.
            if (c <= 'd') return '3';
            if (c <= 'h') return '4';
            if (c <= 'l') return '5';
            if (c <= 'o') return '6';
            if (c <= 's') return '7';
            if (c <= 'v') return '8';
            return '9';
        }
    }
}

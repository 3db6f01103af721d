/*
 * Holds VIAF source codes as public static strings, one for each contributing file, named by the
 * body or country whose file it is. Such a code is what resolve_element.ResolveVIAF takes as
 * sIndex: it lowercases the code and keeps only suggestion clusters that hold a key of that name.
 * The fields are static but neither const nor readonly, so an assignment changes the value for
 * every later reader in the process.
 */
using System;

namespace melinked_data
{
    /// <summary>
    /// VIAF source codes: the prefix a VIAF cluster gives each contributing file.
    /// </summary>
    public static class KnownValues
    {
        public static string VIAF_INDEX_HUNGARY = "NSZL";
        public static string VIAF_INDEX_ISNI = "ISNI";
        public static string VIAF_INDEX_JAPAN_NDL = "NDL";
        public static string VIAF_INDEX_ISRAEL = "NLI";
        public static string VIAF_INDEX_ITALY = "ICCU";
        public static string VIAF_INDEX_LATVIA = "LNB";
        public static string VIAF_INDEX_LEBANNON = "LNL";
        /// <summary>
        /// ResolveVIAF compares lowercased text, so "LC" also matches a cluster key written "lc".
        /// </summary>
        public static string VIAF_INDEX_LC_NACO = "LC";
        public static string VIAF_INDEX_NETHERLANDS = "NTA";
        public static string VIAF_INDEX_NORWAY = "BIBSYS";
        public static string VIAF_INDEX_PERSEUS = "PERSEUS";
        public static string VIAF_INDEX_POLAND_NATIONAL_LIBRARY = "PLWABN";
        public static string VIAF_INDEX_POLAND_NUKAT = "NUKAT";
        public static string VIAF_INDEX_PORTUGAL = "PTBNP";
        public static string VIAF_INDEX_SINGAPORE = "NLB";
        public static string VIAF_INDEX_SPAIN = "BNE";
        public static string VIAF_INDEX_SWEDEN = "SELIBR";
        public static string VIAF_INDEX_SWISS_NATIONAL_LIBRARY = "SWNL";
        public static string VIAF_INDEX_SYRIAC = "SRP";
        public static string VIAF_INDEX_SWISS_RERO = "RERO";
        public static string VIAF_INDEX_RUSSIA = "RSL";
        public static string VIAF_INDEX_VATICAN = "BAV";
        public static string VIAF_INDEX_WIKIPEDIA = "WKP";
        public static string VIAF_INDEX_XA = "XA";
        public static string VIAF_INDEX_XR = "XR";
    }
}

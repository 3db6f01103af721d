/*
 * Holds application-wide settings as public static fields with default values. Any code can read
 * or reassign them at runtime, so a change in one place is seen everywhere.
 */
using System.Text;
using AppKit;
using CoreGraphics;
using Foundation;
using System.Security.Cryptography;

namespace Mac_MarcEdit
{
    public static class clsGlobal
    {
        public static bool IsMARC21 = true;
        /// <summary>
        /// FormKD is Unicode compatibility decomposition, which splits precomposed characters into
        /// base letters plus combining marks.
        /// </summary>
        public static NormalizationForm UTF8Normalization = NormalizationForm.FormKD;
        public static bool UseDiacritics = true;
        public static bool UseNativeMARCXML = true;
        public static string MARCXMLPath = string.Empty;
        public static bool UseNamespace = true;        
        public static bool AutoUpdate = true;
        public static string XSLTENGINE = "msxml";
        public static string MacDownloadURI = "http://downloads.example/software/MarcEdit.dmg";
        public static string MacNotificationURI = "http://downloads.example/software/mac.txt";
        public static int PREVIEW_BUFFER_SIZE = 500000;
        public static int BUFFER_SIZE = 8192;
        /// <summary>
        /// Stays null until some code assigns the main window controller.
        /// </summary>
        public static MainWindowController global_main_window_object = null;
        /// <summary>
        /// Stored as text, not a number, so callers must parse it before using it as a count.
        /// </summary>
        public static string RECORDS_PER_PAGE = "100";
        public static string VERSION_NUMBER = "2.5.26";
    }
}

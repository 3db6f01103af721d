/*
 * Starts the process. Before AppKit runs, it installs a last-chance error dialog and creates or
 * upgrades the user settings folder. It then loads global options from the XML settings into
 * clsGlobal and applies pending plugin removals and installs. Finally it either hands the
 * arguments to the console entry point cmarcedit.Main or starts the AppKit event loop. LoadOptions
 * runs after extraction because it reads the settings file that extraction may just have written.
 */
using System;
using System.Text;
using AppKit;
using ICSharpCode.SharpZipLib.Zip;
using Foundation;
namespace Mac_MarcEdit
{
    static class MainClass
    {
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        static void Main(string[] args)
        {
            // The handler shows a dialog only once clsGlobal.global_main_window_object is set in
            // DidFinishLaunching; failures before that show nothing.
            System.AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(AppDomain_CurrentDomain_UnhandledException);

            //Auto run the XML update
            helpers oHelper = new helpers();
            // When the user data folder is missing, the settings are extracted and the current
            // version is recorded.
            if (!System.IO.Directory.Exists(oHelper.UserDataPath()))
			{
                oHelper.ExtractProgramSettings(false);
				cxmlini.SaveSettings(oHelper.XMLPath(), "settings", "mac_version", clsGlobal.VERSION_NUMBER);

			} else {
				string v = "";
				cxmlini.GetSettings(oHelper.XMLPath(), "settings", "mac_version", "0.0.0", ref v);
				// The stored version defaults to "0.0.0" when absent, so any real version forces a
				// reset. For example, "7.0.1" < "7.1.0" re-extracts with true. A stored value that
				// is not a dotted number makes Version.Parse throw.
				if (Version.Parse(v) < Version.Parse(clsGlobal.VERSION_NUMBER))
					{
					//We need to update the config files...force reset
					oHelper.ExtractProgramSettings(true);
					cxmlini.SaveSettings(oHelper.XMLPath(), "settings", "mac_version", clsGlobal.VERSION_NUMBER);
				}
			}

			LoadOptions();
            // The presence of _remove.txt triggers UnInstallPlugins, and any file in plugins/tmp
            // triggers InstallPlugins, both before AppKit is initialized.
            if (System.IO.File.Exists(oHelper.UserDataPath() + "plugins" + System.IO.Path.DirectorySeparatorChar + "_remove.txt"))
            {
                oHelper.UnInstallPlugins();
            }

            if (System.IO.Directory.Exists(oHelper.UserDataPath() + "plugins" + System.IO.Path.DirectorySeparatorChar + "tmp" + System.IO.Path.DirectorySeparatorChar))
            {
                if (System.IO.Directory.GetFiles(oHelper.UserDataPath() + "plugins" + System.IO.Path.DirectorySeparatorChar + "tmp" + System.IO.Path.DirectorySeparatorChar).Length > 0)
                {
                    oHelper.InstallPlugins();
                }
            }
            
            NSApplication.Init();
            if (args.Length> 0)
            {
                string[] arg = new string[args.Length];
                args.CopyTo(arg, 0);
                //Looking for command-line parameter
                foreach (var arg2 in args)
                {

                    // Matching is whole-argument and case-insensitive: "-S" or "-Console" runs
                    // console mode and the GUI never starts, while "--help" does not match.
                    if (arg2.ToLower() == "-s" || arg2.ToLower() == "-d" || arg2.ToLower() == "-h" || arg2.ToLower() == "-help" || arg2.ToLower() == "-console")
                    {
                        cmarcedit.Main(arg);
                        return;
                    }
                }
                NSApplication.Main(arg);
                
            }
            
            else NSApplication.Main(args);
        }

        static void AppDomain_CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            helpers oHelper = new helpers();
            if (clsGlobal.global_main_window_object != null)
            {
                oHelper.MessageBox(clsGlobal.global_main_window_object, Convert.ToString(e.ExceptionObject), "Unhandled Error -- Closing", false, false);
            }
        }

        /// <summary>
        /// Copies settings into clsGlobal. Each boolean is true only for the exact value "1",
        /// except namespace, which is false only for "0".
        /// </summary>
        internal static void LoadOptions()
        {

            helpers oHelper = new helpers();
            string strOut = string.Empty;

            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "utfnotation", "kd", ref strOut);
            // "kd" is the default; any other value, such as "kc", selects FormC.
            if (strOut == "kd")
            {
                clsGlobal.UTF8Normalization = NormalizationForm.FormKD;
            }
            else
            {
                clsGlobal.UTF8Normalization = NormalizationForm.FormC;
            }

            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "diacritics", "1", ref strOut);
            if (strOut == "1")
            {
                clsGlobal.UseDiacritics = true;
            }
            else
            {
                clsGlobal.UseDiacritics = false;
            }

            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "marc21_format", "1", ref strOut);
            if (strOut == "1")
            {
                clsGlobal.IsMARC21 = true;
            }
            else
            {
                clsGlobal.IsMARC21 = false;
            }


            cxmlini.GetSettings(oHelper.XMLPath(), "xslt", "marcxml", "", ref strOut);
            // "{XSLT}" stands for the XSLT folder. If the result does not exist,
            // MARC21slimMnemonic.xsl in that folder is used when present; otherwise the unresolved
            // path is kept.
            strOut = strOut.Replace("{XSLT}", oHelper.XSLTPath());
            if (!System.IO.File.Exists(strOut) && System.IO.File.Exists(oHelper.XSLTPath() + "MARC21slimMnemonic.xsl"))
            {
                strOut = oHelper.XSLTPath() + "MARC21slimMnemonic.xsl";
            }

            clsGlobal.MARCXMLPath = strOut;

            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "marcxml_sax", "1", ref strOut);
            if (strOut == "1")
            {
                clsGlobal.UseNativeMARCXML = true;
            }
            else
            {
                clsGlobal.UseNativeMARCXML = false;
            }

            cxmlini.GetSettings(oHelper.XMLPath(), "xslt", "namespace", "0", ref strOut);
            if (strOut == "0")
            {
                clsGlobal.UseNamespace = false;
            }
            else {
                clsGlobal.UseNamespace = true;
            }


            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "xslt_engine", "msxml", ref strOut);
            clsGlobal.XSLTENGINE = strOut;

            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "autoupdate", "1", ref strOut);
            if (strOut == "1")
            {
                clsGlobal.AutoUpdate = true;
            }
            else
            {
                clsGlobal.AutoUpdate = false;
            }

            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "recordsperpage", "100", ref strOut);
            // Kept as a string; no numeric check is made here.
            clsGlobal.RECORDS_PER_PAGE = strOut;

        }
    }
}

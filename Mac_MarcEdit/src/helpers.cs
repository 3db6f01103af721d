/*
 * Gathers the shared helpers of a macOS MARC editor: file and folder paths, settings-backed AppKit
 * dialogs, temp and log files, password-based encryption, web fetches, file-type sniffing, font
 * scaling and the plug-in lifecycle. Nearly every path is built on UserDataPath, and settings
 * calls go through XMLPath, which is ConfigPath plus config.xml. The dialogs remember their last
 * folder through the "open" and "save" settings. Temp files are registered in the static TmpColl,
 * and loaded plug-ins are recorded in the static domains table. Plug-ins move from
 * DownloadPluginFile to InstallPlugins, then LoadPlugins, then RunPlugin.
 */
using AppKit;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Has instance methods with almost no per-instance state, so callers such as CreateMARCEngine
    /// simply make a new helpers object when they need one.
    /// </summary>
    public class helpers
    {
        /// <summary>
        /// Holds every file made by GenerateTempFile, added with keepFile false, so disposing or
        /// deleting the collection removes them. It is static and shared by all helpers instances.
        /// </summary>
        public static TempFileCollection TmpColl = new TempFileCollection();
        
        //string constants
        internal const string PASSWORD_CIPHER = "PASSWORD_CIPHER_PLACEHOLDER";


        /// <summary>
        /// Generates a non-colliding filename.  If the path doesn't
        /// exist, it is returned unchanged; otherwise a number in
        /// parentheses is inserted before the extension to create
        /// the first filename that isn't in use.
        /// </summary>
        public string NextAvailableFilename(string path)
        {
            // A free path is returned as is, so the numbering only starts when the name is already
            // taken.
            if (!File.Exists(path))
                return path;

            // Places the placeholder before the last occurrence of the extension, so "report.txt"
            // becomes "report ({0}).txt". A name with no extension gets the placeholder on the
            // end, as in "report ({0})".
            if (Path.HasExtension(path))
                return GetNextFilename(path.Insert(path.LastIndexOf(Path.GetExtension(path)), numberPattern));

            return GetNextFilename(path + numberPattern);
        }
        
        /// <summary>
        /// Composite-format pattern that GetNextFilename fills with an index; the {0} is required,
        /// since GetNextFilename rejects a pattern that formats to itself.
        /// </summary>
        private string numberPattern = " ({0})";

        /// <summary>
        /// Finds a free index with a doubling search and then a binary search, so it checks a
        /// number of names logarithmic in the count of existing files. It assumes the numbered
        /// files form an unbroken run starting at 1.
        /// </summary>
        private string GetNextFilename(string pattern)
        {
            string tmp = string.Format(pattern, 1);
            
            // A pattern with no {0} formats to itself, which would make every probe test the same
            // name, so it is refused.
            if (tmp == pattern)
                throw new ArgumentException
                    ("The pattern must include an index place-holder", "pattern");

            if (!File.Exists(tmp))
                return tmp; // short-circut if no matches

            // Worked example with "a (1)", "a (2)" and "a (3)" on disk: the doubling ends at min 2
            // and max 4, pivot 3 exists so min becomes 3, and the loop stops with "a (4)"
            // returned.
            int min = 1, max = 2; // min is inclusive, max is exclusive/untested
            
            // Doubles max until it names a free file. Each existing index becomes the new
            // inclusive lower bound.
            while (File.Exists(string.Format(pattern, max)))
            {
                min = max;
                max *= 2;
            }
            
            // Narrows the range until min is the last taken index and max is the first free one
            // next to it.
            while (max != min + 1)
            {
                int pivot = (max + min) / 2;
                if (File.Exists(string.Format(pattern, pivot)))
                    min = pivot;
                else
                    max = pivot;
            }

            // max is always a tested free index at this point, because min starts as a known taken
            // index and max as a known free one.
            return string.Format(pattern, max);
        }

        /// <summary>
        /// Encrypts the data based on a key and a initialization vector
        /// </summary>
        /// <param name="clearData">The data in clear text</param>
        /// <param name="Key">The key used for encryption</param>
        /// <param name="IV">The initilization vector</param>
        /// <returns>Encrypted data</returns>
        public byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        // Encrypt the specified data with the specified key and initialization vector
        {
            // Create the encryption engine.
            MemoryStream ms = new MemoryStream();
            // Rijndael.Create defaults to CBC mode with PKCS7 padding. Decrypt uses the same
            // defaults, so both sides agree as long as the key and IV match.
            Rijndael alg = Rijndael.Create();


            // Set the key and the initialization vector.
            alg.Key = Key;
            // The key must be a valid Rijndael size (16, 24 or 32 bytes) and the IV must be 16
            // bytes, or these setters throw CryptographicException.
            alg.IV = IV;

            // Write the data to a stream.
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);

            // Write all the data and flush it from the buffer.
            cs.Write(clearData, 0, clearData.Length);
            // Closing the CryptoStream flushes the final padded block into ms; reading ms before
            // this would miss the last block.
            cs.Close();

            // Get the encrypted data from the stream.
            return ms.ToArray();
        }

        /// <summary>
        /// Wraps the byte overload: the text becomes UTF-16 bytes, a key and IV are derived from
        /// the password, and the result is returned as Base64 text.
        /// </summary>
        public string Encrypt(string clearText, string Password)
        // Encrypt the supplied string using the supplied password
        {
            // Blank or whitespace-only text gives an empty string rather than ciphertext, and
            // Decrypt(string, string) maps blank input back to "" too. A null clearText throws
            // here.
            if (clearText.Trim().Length == 0)
                return "";

            // Because we are working with text, convert the string to a byte array using the Unicode character set.
            byte[] clearData = Encoding.Unicode.GetBytes(clearText);

            // Create a password based encryption engine using the specifed password and the standard salt.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));

            // Set the key and the initialization vector.
            // The Rijndael encryption algorithm is expecting 256 bit key and a 128 bit initialization vector.
            return Convert.ToBase64String(Encrypt(clearData, pdb.GetBytes(32), pdb.GetBytes(16)));
        }

        /// <summary>
        /// Same derivation as the string overload, but returns raw cipher bytes without Base64.
        /// </summary>
        public byte[] Encrypt(byte[] clearData, string Password)
        // Encrypt the supplied byte[] using the supplied password
        {
            // Create a password based encryption engine using the specifed password and the standard salt.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));

            // Set the key and the initialization vector.
            return Encrypt(clearData, pdb.GetBytes(32), pdb.GetBytes(16));
        }

        /// <summary>
        /// Mirrors the byte Encrypt, but writes through a decryptor. A wrong key or IV usually
        /// fails when the final block's padding is checked during Close.
        /// </summary>
        public byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        // Decrypt the specified data with the specified key and initialization vector
        {
            // Create the encryption engine.
            MemoryStream ms = new MemoryStream();
            // Uses the same default mode and padding as Encrypt, which is what makes round trips
            // work.
            Rijndael alg = Rijndael.Create();

            // Set the key and the initialization vector.
            alg.Key = Key;
            // Key and IV must be the exact bytes used for encryption. The password overloads
            // reproduce them by requesting the same lengths in the same order.
            alg.IV = IV;

            // Write the data to a stream.
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);

            // Write all the data and flush it from the buffer.
            cs.Write(cipherData, 0, cipherData.Length);
            // Close runs the final-block transform, which strips the padding before ms.ToArray is
            // read.
            cs.Close();

            // Get the decrypted data from the stream.
            return ms.ToArray();
        }

        /// <summary>
        /// Reverses Encrypt(string, string): decodes the Base64 text, derives the same 32-byte key
        /// and 16-byte IV from the password and salt, decrypts, and reads the bytes as UTF-16.
        /// </summary>
        public string Decrypt(string cipherText, string Password)
        // Decrypt the supplied string using the supplied password
        {
            // Blank input short-circuits to "" to match Encrypt's handling of blank text.
            // Non-Base64 text throws FormatException at the next step.
            if (cipherText.Trim().Length == 0)
                return "";
            // Convert the Base64 string to a byte array.
            byte[] cipherData = Convert.FromBase64String(cipherText);

            // Create a password based encryption engine using the specifed password and the standard salt.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));

            // Decrypt the encrypted data.
            byte[] clearData = Decrypt(cipherData, pdb.GetBytes(32), pdb.GetBytes(16));

            // Convert the decrypted byte array to a string and return.
            return Encoding.Unicode.GetString(clearData);
        }

        /// <summary>
        /// Byte-array counterpart of Decrypt(string, string). The two GetBytes calls must run in
        /// this order, since each continues the same derived byte stream.
        /// </summary>
        public byte[] Decrypt(byte[] cipherData, string Password)
        // Decrypt the supplied byte[] using the supplied password
        {
            // Create a password based encryption engine using the specifed password and the standard salt.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));

            // Decrypt the encrypted data.
            return Decrypt(cipherData, pdb.GetBytes(32), pdb.GetBytes(16));
        }

        /// <summary>
        /// Given a URL, read the web resource
        /// </summary>
        /// <param name="url">The URL</param>
        /// <returns></returns>
        public string GetURL(string url)
        {
            
            // Never throws: any failure, such as a bad URL or a network error, becomes the text
            // "Error Reading " followed by the URL, a prefix that PingLinkedDataServers checks
            // for.
            try
            {
                // The response body is decoded as code page 1252 whatever charset the server
                // declares.
                StreamReader sr = new StreamReader(WebRequest.Create(url).GetResponse().GetResponseStream(),System.Text.Encoding.GetEncoding(1252));

                string s = sr.ReadToEnd();

                sr.Close();
                return s;
            }
            catch
            {
                // Callers tell failure from content only by this prefix, so it must stay in step
                // with the check in PingLinkedDataServers.
                return "Error Reading " + url;
            }
            
        }

        /// <summary>
        /// Takes an identifier or a URL ending in one, downloads its MARCXML record and converts it
        /// through the MARC engine into the engine's text output, returning "" if the conversion
        /// throws.
        /// </summary>
        public string DownloadLCCN(string xurl)
        {
            // Keeps only the text after the last "/"; with no slash, LastIndexOf gives -1, so the
            // whole string is used.
            string url = "https://lccn.loc.gov/" + xurl.Substring(xurl.LastIndexOf("/") + 1) + "/marcxml";

            // GetURL does not throw, so on a network failure the error text itself goes on to the
            // engine call below.
            string result = GetURL(url);

            mengine60.mengine60 meEngine = CreateMARCEngine();
            
            int type = 0;
            string xslt = "";

            
            // A stylesheet configured under section "xslt", key "marcxml" takes priority over the
            // bundled one.
            cxmlini.GetSettings(XMLPath(), "xslt", "marcxml", "", ref xslt);
            
            // An empty setting or a path to a file that no longer exists falls back to the
            // MARC21slim2Mnemonic.xsl stylesheet in the user xslt folder.
            if (xslt.Trim() == "" || !File.Exists(xslt))
            {
                xslt = XSLTPath() + "MARC21slim2Mnemonic.xsl";
            }

            try{
            // The engine reports the detected type through the out parameter, which this method
            // discards.
            return meEngine.ReadMARCXMLStreamtoMARC(result, xslt, false, out type, 2);
            }
            catch
            {
                return "";;
            }
        }

        /// <summary>
        /// This returns the Temp Path for MarcEdit.  If the path doesn't exist,
        /// the OS temp path is returned.
        /// </summary>
        /// <returns>String...the temp path</returns>
        public string GetTempPath()
        {
            // Returns the OS temp folder, always ending in a directory separator so callers can
            // append file names directly.
            string tPath = Path.GetTempPath();;
            if (!tPath.EndsWith("" + Path.DirectorySeparatorChar))
                tPath += Path.DirectorySeparatorChar;
            return tPath;
        }

        /// <summary>
        /// Generates a temporary file
        /// </summary>
        /// <returns>File path</returns>
        public string GenerateTempFile()
        {
            // tPath and dPath both start from Path.GetTempPath here, so they normally compare
            // equal and the final else branch builds the name.
            string tPath = GetTempPath();
            string dPath = System.IO.Path.GetTempPath();
            string sResult = String.Empty;

            if (!tPath.EndsWith("" + Path.DirectorySeparatorChar))
                tPath += Path.DirectorySeparatorChar;

            if (!dPath.EndsWith("" + Path.DirectorySeparatorChar))
                dPath += Path.DirectorySeparatorChar;

            if (tPath != dPath)
            {
                if (!Directory.Exists(tPath))
                {
                    // Names are the temp folder, a random file name, "marc", a 32-digit hex GUID
                    // and ".tmp", so two calls practically never collide.
                    sResult = dPath + Path.GetRandomFileName() + "marc" + Guid.NewGuid().ToString("N") +
                              ".tmp";
                    tPath = "";
                }
                else
                {
                    sResult = tPath + Path.GetRandomFileName() + "marc" + Guid.NewGuid().ToString("N") +
                              ".tmp";
                }
            }
            else
            {
                sResult = dPath + Path.GetRandomFileName() + "marc" + Guid.NewGuid().ToString("N") +
                          ".tmp";
            }
            // Creates the empty file at once so the name is reserved on disk before it is handed
            // out.
            if (!File.Exists(sResult))
                File.Create(sResult).Close();

            try
            {
                // Registering with keepFile false puts the file under TmpColl's cleanup. AddFile
                // throws when the same name is already registered, which leads to the retry below.
                TmpColl.AddFile(sResult, false);
            }
            catch
            {
                // Fallback path: re-create the file, and if even that fails, build a fresh name
                // under tPath, create it and register it. A failure in this last step propagates
                // to the caller.
                try
                {
                    File.Create(sResult).Close();
                }
                catch
                {
                    sResult = tPath + Path.GetRandomFileName() + "marc" + Guid.NewGuid().ToString("N") +
                              ".tmp";
                    if (!File.Exists(sResult))
                        File.Create(sResult).Close();

                    TmpColl.AddFile(sResult, false);
                }
            }
            return sResult;
        }

        /// <summary>
        /// Path to MarcEdit's XML configuration file.
        /// </summary>
        /// <returns>String ... Path to Config file</returns>
        public string XMLPath()
        {
            // Every settings read and write in this class goes through this path, which is inside
            // ConfigPath.
            return ConfigPath() + "config.xml";
        }
        
         /// <summary>
        /// Task Directory
        /// </summary>
        /// <returns>String - task directory</returns>
        public string TaskDataPath(bool bforce_local=false)
        {
            // Decides where task (macro) files are read from: a forced local folder, a configured
            // folder, or a local mirror of a network folder.
            string path = "";

            // UpdateNetworkTasks uses the forced form to find the local mirror, whatever folder is
            // configured.
            if( bforce_local == true)
            {
                return UserDataPath() + "macros" + Path.DirectorySeparatorChar;
            }

            // Reads section "network", key "task_folder", with the local macros folder as the
            // default.
            cxmlini.GetSettings(XMLPath(), "network", "task_folder", UserDataPath() + "macros" + Path.DirectorySeparatorChar, ref path);
            // For a network folder, reachability is tested with a timeout first, so an unreachable
            // share falls back to the ".network" mirror instead of blocking.
            if(IsNetworkDrive(path) == true)
            {
                string local_path = UserDataPath() + "macros" + Path.DirectorySeparatorChar
                                + ".network" + Path.DirectorySeparatorChar;

                if(IsReady(path) == false)
                {
                    return local_path;
                }
                else
                {
                    // Reachable but missing: prefer the mirror if it exists, otherwise the plain
                    // local macros folder.
                    if(Directory.Exists(path))
                    {
                        return path;
                    }
                    else
                    {
                        if(Directory.Exists(local_path))
                        {
                            return local_path;
                        }
                        else
                        {
                            return UserDataPath() + "macros" + Path.DirectorySeparatorChar;
                        }
                    }
                }
            }
            else
            {
                // Local or non-network paths skip the timeout check; a configured folder that does
                // not exist falls back to the local macros folder.
                if (Directory.Exists(path))
                    return path;
                else
                    return UserDataPath() + "macros" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// Checks that a path answers within the "network_folder_timeout" setting, in milliseconds,
        /// defaulting to 300. Any exception, such as a path that cannot form a Uri, counts as not
        /// ready.
        /// </summary>
        internal bool IsReady(string sPath)
        {
            try
            {
                string timeout = "";

                cxmlini.GetSettings(XMLPath(), "settings", "network_folder_timeout", 
                                        "300", ref timeout);
                // IsNumeric rejects an empty value, signs and decimal points, so only a plain
                // digit string is accepted as a timeout.
                if(IsNumeric(timeout, "") == false)
                    timeout = "300";

                return VerifyDirectoryExists(new System.Uri(sPath), Convert.ToInt32(timeout));            
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Classifies a path by the drive type of its root. Any failure to build DriveInfo is
        /// treated as a local path.
        /// </summary>
        internal bool IsNetworkDrive(string sPath)
        {
            try
            {
                DriveInfo di = new DriveInfo(Path.GetPathRoot(sPath));
                if (di.DriveType == DriveType.Network)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch
            {
                return false;
            }
        }
        

        /// <summary>
        /// Runs the existence check on a worker task so a stalled mount cannot block the caller
        /// longer than the timeout in milliseconds.
        /// </summary>
        private bool VerifyFileExists(System.Uri uri, int timeout)
        {
            var task = new Task<bool>(() => new FileInfo(uri.LocalPath).Exists);

            task.Start();
            // Wait returns false on timeout, and && then skips Result, which would block. The
            // timed-out task keeps running in the background, and its result is ignored.
            return task.Wait(timeout) && task.Result;
        }

        /// <summary>
        /// Directory counterpart of VerifyFileExists; IsReady uses it to probe network task
        /// folders.
        /// </summary>
        private bool VerifyDirectoryExists(Uri     uri,
                                       int     timeout)
        {
            var task = new Task<bool>(() => new DirectoryInfo(uri.LocalPath).Exists);

            task.Start();
            return task.Wait(timeout) && task.Result;
        }

        /// <summary>
        /// Refreshes the local ".network" mirror from whatever folder TaskDataPath(false) resolves
        /// to. Existing mirror files are overwritten, and any failure is ignored.
        /// </summary>
        internal void UpdateNetworkTasks()
        {
            try
            {
                string network = TaskDataPath(false);
                string local = TaskDataPath(true);

                // The copy is top-level only (see CopyFolder), so subfolders of the task folder
                // are not mirrored.
                CopyFolder(network,
                           local + ".network" + Path.DirectorySeparatorChar, true);

            }
            catch
            {
            }
        }

        /// <summary>
        /// XSLT path for MarcEdit
        /// </summary>
        /// <returns>String ... Path to XSLT Share Directory</returns>
        public string XSLTPath()
        {
            // Folder of the bundled stylesheets, such as the fallback that DownloadLCCN uses.
            return UserDataPath() + "xslt" + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Path to the MarcEdit user data directory
        /// </summary>
        /// <returns>String ... Path to the user's data directory</returns>
        public string UserDataPath()
        {
            // Base folder for configs, macros, xslt, shadow and plugins. Every other path helper
            // here builds on this value.
            string sPath = String.Empty;

            sPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            if (!sPath.EndsWith("" + Path.DirectorySeparatorChar))
                sPath = sPath + Path.DirectorySeparatorChar + "marcedit" + Path.DirectorySeparatorChar;
            return sPath;
        }

        /// <summary>
        /// Generates a log file for MarcEdit.
        /// </summary>
        /// <param name="tmpPath">String ... Path where the log file will be saved</param>
        /// <returns>String... Path of log file</returns>
        public string GenerateLogFile(string tmpPath)
        {
            // Makes a unique log file name in tmpPath, trying to create the folder first. A failed
            // create is ignored, and the log file itself is not created.
            if (!Directory.Exists(tmpPath))
                try
                {
                    Directory.CreateDirectory(tmpPath);
                }
                catch
                {
                }
            // Uses the same random-name-plus-GUID scheme as GenerateTempFile, but with a ".log"
            // extension.
            return Path.Combine(tmpPath, Path.GetRandomFileName() + "marc" + Guid.NewGuid().ToString("N") +
                                          ".log");
        }


        /// <summary>
        /// Path to MarcEdit Log Files
        /// </summary>
        /// <returns>String ... Path to MarcEdit log directory</returns>
        public string LogDataPath()
        {
            // Log folder is configs/logs/, created on first use. A failed create still returns the
            // path.
            string logpath = ConfigPath() + "logs" + Path.DirectorySeparatorChar;
            if (!Directory.Exists(logpath))
                try
                {
                    Directory.CreateDirectory(logpath);
                }
                catch
                {
                }
            return logpath;
        }

        /// <summary>
        /// Path to MarcEdit's AutoSave Directory
        /// </summary>
        /// <returns>String ... Path to autosave directory</returns>
        public string AutoSavePath()
        {
            // Sits inside the configs folder, unlike ShadowPath, which is directly under the user
            // data folder.
            return ConfigPath() + "autosave" + Path.DirectorySeparatorChar;
        }

        public string ShadowPath()
        {
            return UserDataPath() + "shadow" + Path.DirectorySeparatorChar;
        }
        

        /// <summary>
        /// Path to MEBatch Database
        /// </summary>
        /// <returns>String ... Path to MEBatch Database</returns>
        public string MEBatchPath()
        {
            // mebatch_db.xml is one of the files MoveWithReplace never overwrites during settings
            // extraction.
            return ConfigPath() + "mebatch_db.xml";
        }

        /// <summary>
        /// Path to configuration directory
        /// </summary>
        /// <returns>String... Path to config directory</returns>
        public string ConfigPath()
        {
            // Parent of config.xml, the logs and autosave folders, and mebatch_db.xml.
            return UserDataPath() + "configs" + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Logs a String into the log file
        /// </summary>
        /// <param name="loghandler">StreamHandler ... Handler for the log file</param>
        /// <param name="rec_Num">String ... Record number that changed</param>
        /// <param name="original">String ... The string being changed</param>
        /// <param name="change">String ... What the string changed to</param>
        /// <param name="sMessage">String ... Messages that display in the log</param>
        public void LogString(StreamWriter loghandler, string rec_num, string original, string change, string sMessage)
        {
            // With a null writer nothing is logged, so callers may pass null to turn logging off.
            if (loghandler != null)
                try
                {
                    // Writes tab-separated columns: record number, message, original, change. A
                    // blank original still leaves an empty column, so the change stays in the
                    // fourth column. A null original throws inside the try and nothing is written.
                    if (original.Trim().Length > 0)
                        loghandler.WriteLine(rec_num + "\t" + sMessage + "\t" + original + "\t" + change);
                    else
                        loghandler.WriteLine(rec_num + "\t" + sMessage + "\t\t" + change);
                }
                catch
                {
                }
        }

        /// <summary>
        /// Shows an informational alert sheet and returns true only when the first button (OK or
        /// Yes) is pressed. breturn adds a second button, Cancel or No.
        /// </summary>
        public bool MessageBox(Object sender, string sMessage, string Title = "", bool breturn = false, bool bYesNo = false)
        {
            var window = new NSAlert();
            window.AlertStyle = NSAlertStyle.Informational;
            window.MessageText = sMessage;
            window.Window.Title = Title;
            
            // Buttons are added in order, so OK or Yes is always the first button, whose AppKit
            // response code is 1000.
            if (bYesNo == false)
            {
                window.AddButton("OK");
                if (breturn == true)
                    window.AddButton("Cancel");
            }
            else
            {
                window.AddButton("Yes");
                if (breturn == true)
                    window.AddButton("No");
            }
            // sender is cast with as, so anything that is not an NSWindow is passed on as null.
            return window.RunSheetModal(sender as NSWindow) == 1000;
        }

   

        /// <summary>
        /// Shows an open panel and returns the chosen file path, or "" on cancel. The chosen folder
        /// is stored as the "open" setting for next time.
        /// </summary>
        public string OpenDialog(object sender, string sTitle, string sPath, string[] sfilter, bool bAllowAll=true)
        {
            // With no start folder given, the folder remembered from the last open is used, with a
            // trailing separator.
            if(String.IsNullOrEmpty(sPath))
            {
                cxmlini.GetSettings(XMLPath(), "settings", "open", "", ref sPath);
                if(!String.IsNullOrEmpty(sPath))
                {
                    if(!sPath.EndsWith("" + Path.DirectorySeparatorChar))
                        sPath += Path.DirectorySeparatorChar;
                }
            }
            
            //Work around to deal with case considerations
            string[] files = new string[sfilter.Length];
            // Works on a copy so the caller's filter array is never handed to the panel.
            sfilter.CopyTo(files, 0);
            string sResult = String.Empty;

            try
            {
                NSUrl myUrl = new NSUrl(sPath);
                var dlg = new NSOpenPanel();
                dlg.Title = sTitle;
                // Filters apply only when bAllowAll is false. Even then AllowsOtherFileTypes lets
                // the user pick other types.
                if (!bAllowAll)
                    dlg.AllowedFileTypes = files;
                dlg.AllowsOtherFileTypes = true;
                dlg.CanChooseFiles = true;
                dlg.DirectoryUrl = myUrl;

                // RunModal returns 1 for the OK button; any other value leaves sResult empty.
                if (dlg.RunModal() == 1)
                {
                    if (dlg.Url != null)
                        sResult = dlg.Url.Path;

                    if(dlg.Url != null)
                        cxmlini.SaveSettings(XMLPath(), "settings", "open", Path.GetDirectoryName(sResult));
                    
                }
            }
            catch
            {
                // If anything in the first attempt throws, such as an invalid start path for
                // NSUrl, the panel is shown again from the shared documents folder under a fixed
                // title.
                NSUrl myUrl = new NSUrl(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
                var dlg = new NSOpenPanel();
                dlg.Title = "Open File";
                if (!bAllowAll)
                    dlg.AllowedFileTypes = files;
                dlg.AllowsOtherFileTypes = true;
                dlg.CanChooseFiles = true;
                dlg.DirectoryUrl = myUrl;

                if (dlg.RunModal() == 1)
                {
                    if (dlg.Url != null)
                        sResult = dlg.Url.Path;

                    if(dlg.Url != null)
                        cxmlini.SaveSettings(XMLPath(), "settings", "open", Path.GetDirectoryName(sResult));
                    
                }
            }

            return sResult;
        }

        /// <summary>
        /// Multi-select version of OpenDialog. Chosen paths are joined with "|" and "" is returned
        /// on cancel or error. sfilter needs at least one entry, because its last entry is
        /// overwritten.
        /// </summary>
        public string OpenDialogMultipleFiles(object sender, string sTitle, string sPath, string[] sfilter,bool bSelectAll=true)
        {
            if(String.IsNullOrEmpty(sPath))
            {
                cxmlini.GetSettings(XMLPath(), "settings", "open", "", ref sPath);
                if(!String.IsNullOrEmpty(sPath))
                {
                    if(!sPath.EndsWith("" + Path.DirectorySeparatorChar))
                        sPath += Path.DirectorySeparatorChar;
                }
            }
            
            //Work around to deal with case considerations
            string[] files = new string[sfilter.Length];
            sfilter.CopyTo(files, 0);
            // The copy's last filter becomes "*.*"; with an empty sfilter this index is -1 and
            // throws before the try.
            files[files.Length - 1] = "*.*";
            
            NSUrl myUrl = null;

            try
            {
                // An unusable start path falls back to the shared documents folder instead of
                // failing.
                myUrl = new NSUrl(sPath);
            }
            catch
            {
                myUrl = new NSUrl(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
            }
                       
            var dlg = new NSOpenPanel();
            
            try{
            dlg.Title = sTitle;
            if(!bSelectAll)
              dlg.AllowedFileTypes = files;
            dlg.AllowsOtherFileTypes = true;
            dlg.DirectoryUrl = myUrl;
            dlg.CanChooseFiles = true;
            dlg.AllowsMultipleSelection = true;
            string fileNames = string.Empty;

            if (dlg.RunModal() == 1)
            {
                if(dlg.Urls.Length > 0)
                {   
                    // Example: picking /a/x.mrc and /a/y.mrc builds "/a/x.mrc|/a/y.mrc|", and the
                    // trailing "|" is trimmed before returning.
                    foreach(NSUrl files_url in dlg.Urls )
                        fileNames = fileNames + files_url.Path + "|";
                }
                
                // Only the first selection's folder is remembered as the "open" setting.
                if(dlg.Urls.Length > 0)
                    if(dlg.Urls[0] != null)
                    {
                        string t = dlg.Urls[0].Path;
                        t = Path.GetDirectoryName(t);
                        cxmlini.SaveSettings(XMLPath(), "settings", "open", t);
                    }
                    
            }

             fileNames = fileNames.TrimEnd("|".ToCharArray());
             return fileNames;
            }
            catch
            {
                return "";
            }
        }
        
        
        /// <summary>
        /// Lets the user pick a folder and returns its path, or "" on cancel or error. The folder
        /// above the chosen one is stored as the "open" setting.
        /// </summary>
        public string SelectFolder(object sender, string sTitle, string sPath)
        {
            if(String.IsNullOrEmpty(sPath))
            {
                cxmlini.GetSettings(XMLPath(), "settings", "open", "", ref sPath);
                if(!String.IsNullOrEmpty(sPath))
                {
                    if(!sPath.EndsWith("" + Path.DirectorySeparatorChar))
                        sPath += Path.DirectorySeparatorChar;
                }
            }
            
            NSUrl myUrl = null;
            
            try
            {
                myUrl = new NSUrl(sPath);
            }
            catch
            {
                myUrl = new NSUrl(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
            }
            
            try{
            var dlg = new NSOpenPanel();
            dlg.Title = sTitle;
            dlg.DirectoryUrl = myUrl;
            dlg.CanChooseDirectories = true;

            string fileNames = string.Empty;

            if (dlg.RunModal() == 1)
                if (dlg.Url != null)
                {
                    fileNames = dlg.Url.Path;
                    string t = dlg.Url.Path;
                    // Stores the parent of the chosen folder, so the next panel opens one level
                    // above it.
                    t = Path.GetDirectoryName(t);
                    cxmlini.SaveSettings(XMLPath(), "settings", "open", t);

                }
                
            return fileNames;
            }
            catch
            {
                return "";
            }

        }

        /// <summary>
        /// Shows a save panel starting from the remembered "save" folder, kept apart from the
        /// "open" one, and returns the chosen path or "".
        /// </summary>
        public string SaveDialog(NSWindow sender, string sTitle, string sPath, string[] sfilter)
        {
            if(String.IsNullOrEmpty(sPath))
            {
                cxmlini.GetSettings(XMLPath(), "settings", "save", "", ref sPath);
                if(!String.IsNullOrEmpty(sPath))
                {
                    if(!sPath.EndsWith("" + Path.DirectorySeparatorChar))
                        sPath += Path.DirectorySeparatorChar;
                }
            }
                       
            var dlg = new NSSavePanel();
            NSUrl myUrl = null;
            
            try
            {
                myUrl = new NSUrl(sPath);
            }
            catch
            {
                myUrl = new NSUrl(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
            }
            
            try{
            dlg.Title = sTitle;
            // Unlike the open dialogs, no other file types are allowed here, so the panel keeps
            // the name within the sfilter types.
            dlg.AllowedFileTypes = sfilter;
            dlg.DirectoryUrl = myUrl;
            dlg.ExtensionHidden = false;
            dlg.NameFieldStringValue = "";
            string fileName = "";


            if (dlg.RunModal() == 1)
            {
                if(dlg.Url != null)
                    fileName = dlg.Url.Path;
            }
                                        
            // The folder is remembered only when a name was actually chosen, so cancelling keeps
            // the previous "save" setting.
            if(!String.IsNullOrEmpty(fileName))
            {
                string t = dlg.Url.Path;
                t = Path.GetDirectoryName(t);
                cxmlini.SaveSettings(XMLPath(), "settings", "save", t);
            }
            
            return fileName;
            }
            catch
            {
                return "";
            }
        }
        
        public bool IsDirectory(string sPath)
        {
            return Directory.Exists(sPath);
        }

        /// <summary>
        /// True when every character is a Unicode number or appears in allowed. Example: "12.5"
        /// with allowed "." is true, but without allowed it is false. Null or empty input is false.
        /// </summary>
        public bool IsNumeric(string s, string allowed = "")
        {
            if (string.IsNullOrEmpty(s)) return false;
            for (int i = 0; i < s.Length; i++)
                if (!Char.IsNumber(s[i]))
                {
                    // An allowed string of only whitespace counts as no extras at all.
                    if (allowed.Trim().Length != 0)
                    {
                        if (allowed.IndexOf(s[i]) == -1)
                            return false;
                    }
                    else
                    {
                        return false;
                    }
                }

            return true;
        }

        /// <summary>
        /// A simple methond to determine if it was likely a MARC Record
        /// </summary>
        /// <param name="s">The string</param>
        /// <returns>True or False</returns>
        public bool IsMARCString(string s)
        {
            // Checks only the first five characters, which in a MARC record hold the record length
            // as digits.
            if (string.IsNullOrEmpty(s) || s.Length < 5) return false;
            for (int i = 0; i < 5; i++)
            {
                if (!Char.IsNumber(s[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Applies the same five-digit test to the start of a file read as code page 1252. A file
        /// shorter than five characters leaves '\0' in the buffer, which fails the test.
        /// </summary>
        public bool IsMARC(string sSource)
        {
            char[] buff = new char[1024];
            StreamReader objReader;


            // Throws if the file cannot be opened; there is no try here.
            objReader = new StreamReader(sSource, Encoding.GetEncoding(1252));
            objReader.Read(buff, 0, 1024);
            objReader.Close();

            for (int i = 0; i < 5; i++)
            {
                if (!Char.IsNumber(buff[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Looks for a mnemonic leader tag ("=LDR ", "=000 " or "=ldr ") within the first 4096
        /// characters of the file.
        /// </summary>
        public bool IsMnemonicFile(string sSource)
        {
            char[] buff = new char[4096];
            StreamReader objReader;
            string field = String.Empty;

            objReader = new StreamReader(sSource, Encoding.GetEncoding(1252));
            objReader.Read(buff, 0, 4096);
            objReader.Close();
            field = new String(buff);
            // A match anywhere in the sampled text counts, not only at the start.
            if (field.IndexOf("=LDR ") > -1 || field.IndexOf("=000 ") > -1 || field.IndexOf("=ldr ") > -1)
                return true;
            else if (field.Trim().Length > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Reads the linked-data profile, pings each collection's uri in turn and reports online or
        /// unavailable in a results window, then shows a completion alert.
        /// </summary>
        public void PingLinkedDataServers(NSWindow parent=null)
        {
            string s = "";
            
            // Section "settings", key "xmlrulesfile" names the profile, defaulting to
            // linked_data_profile.xml in the config folder.
            cxmlini.GetSettings(XMLPath(),"settings", "xmlrulesfile", ConfigPath() + "linked_data_profile.xml", ref s);

            if(File.Exists(s))
            {
                string xml = File.ReadAllText(s, Encoding.UTF8);

                XmlDocument doc = new XmlDocument();

                doc.LoadXml(xml);

                // Only collection elements under /marcedit_linked_data_profile/collections are
                // checked.
                XmlNodeList nodes = doc.SelectNodes("/marcedit_linked_data_profile/collections/collection");

                frmResultsController frmResults = new frmResultsController();

                frmResults.Window.Center();
                frmResults.ShowWindow(parent);

                frmResults.AppendText("Service Checking beginning...sending pings...." + Environment.NewLine);

                foreach(XmlNode n in nodes)
                {
                    XmlNode name = n.SelectSingleNode("name");
                    XmlNodeList lbl = n.SelectNodes("label");
                    XmlNode path = n.SelectSingleNode("path");
                    XmlNode pattern = n.SelectSingleNode("pattern");
                    XmlNode uri = n.SelectSingleNode("uri");

                    // Collections with no uri element are skipped without a line in the results
                    // window.
                    if(uri != null)
                    {
                        string url_to_check = uri.InnerText;

                        // The name element is read without a null check, so each collection with a
                        // uri also needs a name.
                        frmResults.AppendText(name.InnerText + ".....");

                        // The fetch runs on its own task so a slow server can be given up on after
                        // a fixed wait.
                        var task = new Task<bool>(() =>{
                            string response = GetURL(url_to_check);
                            if(!string.IsNullOrEmpty(response) && !response.StartsWith("Error Reading "))
                                return true;
                            else return false;
                        });

                        task.Start();

                        // Wait returns true when the task finished within 10 seconds, so the
                        // variable holds true on completion, not on timeout.
                        bool timedOut = task.Wait(10000);
                        bool result = timedOut && task.Result;

                        if(timedOut && result)
                            frmResults.AppendText("online." + Environment.NewLine);
                        else
                            frmResults.AppendText("appears unavailable." + Environment.NewLine);
                        
                        // Lets the run loop repaint the results window between pings, since this
                        // method runs on the UI thread.
                        DoEvents();
                    }
                }
            }

            // Shown whether or not the profile file existed.
            MessageBox(parent, "Service Pings have been completed.");
        }


        /// <summary>
        /// Treats text as MARCXML if it contains a "marc:" prefix, the MARC 21 slim schema location
        /// or the MARC 21 slim namespace, anywhere in the string.
        /// </summary>
        public bool IsMARCXML(string s)
        {
            if(s.IndexOf("marc:") > -1)
                return true;
            if(s.IndexOf("http://www.loc.gov/standards/marcxml/schema/MARC21slim.xsd") > -1)
                return true;
            if(s.IndexOf("http://www.loc.gov/MARC21/slim") > -1)
                return true;
            
            return false;
        }

        /// <summary>
        /// Text version of IsMnemonicFile. The tags are matched without the trailing space, and an
        /// empty or whitespace-only string counts as mnemonic.
        /// </summary>
        public bool IsMnemonicStream(string sSource)
        {
            string field = sSource;
            
            if (field.IndexOf("=LDR") > -1 || field.IndexOf("=000") > -1 || field.IndexOf("=ldr") > -1)
                return true;
            else if (field.Trim().Length > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Starts the mono runtime with s as its entire argument string. Close releases the process
        /// handle without waiting for or stopping the program.
        /// </summary>
        public void ExecuteExternalProgram(string s)
        {
            Process objprocess = new Process();
            objprocess.StartInfo.Arguments = s;
            objprocess.StartInfo.FileName = "mono";
            objprocess.Start();
            objprocess.Close();
        }
        
        /// <summary>
        /// Convenience overload that never overwrites existing target files.
        /// </summary>
        public bool CopyFolder(string spath, string starget)
        {
            return CopyFolder(spath, starget, false);
        }
        /// <summary>
        /// Copies only the top-level files of spath into starget, creating starget first.
        /// Subfolders are not copied. A missing source still returns true, and any exception
        /// returns false, possibly after some files were copied.
        /// </summary>
        public bool CopyFolder(string spath, string starget, bool overwrite)
        {
            try
            {
                string filename = String.Empty;
                string destFile = String.Empty;

                if (!Directory.Exists(starget))
                {
                    Directory.CreateDirectory(starget);
                }


                if (Directory.Exists(spath))
                {
                    foreach (string f in Directory.GetFiles(spath))
                    {
                        filename = Path.GetFileName(f);
                        destFile = Path.Combine(starget, filename);
                        // Without overwrite, existing target files are kept untouched, so user
                        // edits survive a refresh.
                        if (overwrite == false)
                        {
                            if (!File.Exists(destFile))
                                File.Copy(f, destFile, overwrite);
                        }
                        else File.Copy(f, destFile, overwrite);

                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes each named manifest resource, looked up as resourceLocation + "." + file name, to
        /// outputDir, replacing any file of the same name.
        /// </summary>
        public void ExtractEmbeddedResource(string outputDir, string resourceLocation, string[] files)
        {
            foreach (string f in files)
            {
                // GetManifestResourceStream returns null for a name not in the assembly, and the
                // loop below then throws.
                using (System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceLocation + "." + f))
                {

                    using (FileStream fileStream = new FileStream(Path.Combine(outputDir, f), FileMode.Create))
                    {
                        // Copies one byte at a time, bounded by the resource length.
                        for (int i = 0; i < stream.Length; i++)
                        {
                            fileStream.WriteByte((byte)stream.ReadByte());
                        }
                        fileStream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Unpacks the embedded marcedit.zip of default settings into the user data folder, then
        /// moves each extracted file to its place. Existing files are kept unless boverwrite is
        /// true, and even then MoveWithReplace protects key user files.
        /// </summary>
        public void ExtractProgramSettings(bool boverwrite = false)
        {
            // The zip is written to the user's personal folder and deleted at the end, whether or
            // not extraction worked.
            string output = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            
            if (!output.EndsWith("" + Path.DirectorySeparatorChar))
                output = output + Path.DirectorySeparatorChar;

            ExtractEmbeddedResource(output,
                                    "Mac_MarcEdit",
                                    new string[] { "marcedit.zip" });

            if (File.Exists(output + "marcedit.zip"))
            { 
                ICSharpCode.SharpZipLib.Zip.FastZip ext = new ICSharpCode.SharpZipLib.Zip.FastZip();
                ext.RestoreAttributesOnExtract = true;
                
                // Extraction fills UserDataPath; the loop below then only looks at files at its
                // top level.
                ext.ExtractZip(output + "marcedit.zip", UserDataPath(), "");
                
                foreach (string f in Directory.GetFiles(UserDataPath()))
                {

                    try
                    {
                    // A file name holding backslashes is split into a folder part and a name part.
                    // Example: "configs\config.xml" gives sPath "configs\", which becomes
                    // "configs/" once separators are swapped, and sFileName "config.xml".
                    string sPath = Path.GetFileName(f).Substring(0, Path.GetFileName(f).LastIndexOf("\\") + 1);
                    string sFileName = Path.GetFileName(f).Replace(sPath, "");
                    sPath = sPath.Replace("\\", "" + Path.DirectorySeparatorChar);
                    // In the non-overwrite branch, a target that already exists stays in place and
                    // the extracted copy is left where it was.
                    if (!boverwrite)
                    {
                        if (!Directory.Exists(output + sPath))
                            Directory.CreateDirectory(output + sPath);
                        if (!File.Exists(output + sPath + sFileName))
                            File.Move(f, output + sPath + sFileName);

                    }
                    else
                    {
                        if (!Directory.Exists(output + sPath))
                            Directory.CreateDirectory(output + sPath);

                        // In overwrite mode, a file on MoveWithReplace's protected list is
                        // deleted, not moved.
                        MoveWithReplace(f, output + sPath + sFileName);
                    }
                    }
                    catch
                    {
                    }
                }
                
            }
            try
            {
                File.Delete(output + "marcedit.zip");
            }
            catch
            {
            }
            return;

        }

        /// <summary>
        /// Moves a file over an existing target, except for the listed user-data files (config,
        /// databases and lists), which are never replaced: the incoming source is deleted instead.
        /// </summary>
        public void MoveWithReplace(string sourceFileName, string destFileName)
        {
            // The match is on the lower-cased file name only, so these names are protected in any
            // folder.
            if (Array.IndexOf(new string[] { "mebatch_db.xml", "harvester.txt", "function_list.dat",
                "rda_abbrev.txt", "rda_fields.txt", "smartlist.txt", "config.xml" },
            Path.GetFileName(destFileName).ToLower()) > -1)
            {
                try
                {
                    File.Delete(sourceFileName);
                }
                catch { }
                return;
            }
            else if (File.Exists(destFileName))
            {
                // File.Move does not overwrite, so the old target is deleted first.
                File.Delete(destFileName);
                File.Move(sourceFileName, destFileName);
            }
            else File.Move(sourceFileName, destFileName);
        }
        

        /// <summary>
        /// Generalized Method for deleting a file.
        /// </summary>
        /// <param name="s">File path</param>
        public bool DeleteFile(string s, bool bSuppress = false)
        {
            // A missing file counts as deleted and returns true. Other errors are rethrown unless
            // bSuppress is set, in which case the result is false.
            try
            {
                if (File.Exists(s))
                    File.Delete(s);
            }
            catch (Exception e)
            {
                if (bSuppress == false)
                    throw e;
                else return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the current run loop for about 20 ms so pending UI events and redraws are handled
        /// during long work on the main thread.
        /// </summary>
        public void DoEvents()
        {
            NSRunLoop.Current.RunUntil(NSDate.Now.AddSeconds(0.02));
        }

        /// <summary>
        /// Decodes only these ten escapes, and only with upper-case hex; "%2f" or any other escape
        /// is left as is.
        /// </summary>
        public string UnEscapeString(string s)
        {
            s = s.Replace("%25", "%");
            s = s.Replace("%2F", "/");
            s = s.Replace("%3F", "?");
            s = s.Replace("%23", "#");
            s = s.Replace("%3D", "=");
            s = s.Replace("%26", "&");
            s = s.Replace("%3A", ":");
            s = s.Replace("%3B", ";");
            s = s.Replace("%20", " ");
            s = s.Replace("%2B", "+");
            return s;
        }

        /// <summary>
        /// Builds a MARC engine set up from global flags and the settings file: the XSLT engine
        /// choice and, when one is configured, a user-defined encoding.
        /// </summary>
        public mengine60.mengine60 CreateMARCEngine()
        {
            helpers objHelper = new helpers();

            mengine60.mengine60 meEngine = new mengine60.mengine60();
            meEngine.UTFNormalization = clsGlobal.UTF8Normalization;
            meEngine.IsMARC21 = clsGlobal.IsMARC21;
            
            string path = "";
            cxmlini.GetSettings(objHelper.XMLPath(), "settings", "xslt_engine", "msxml", ref path);



            // The comparison is case-insensitive; any value other than "saxon", including the
            // default, selects MSXML.
            path = path.ToLower();

            if(path == "saxon")
                meEngine.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.SAXON;
            else
                meEngine.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.MSXML;

            //Set the various processing settings
            string diacritics = "";
            string encoding = "";
            cxmlini.GetSettings(objHelper.XMLPath(), "settings", "diacritics", "1", ref diacritics);
            cxmlini.GetSettings(objHelper.XMLPath(), "settings", "defaultencoding", "marc8", ref encoding);


            // "marc8" and "utf8" leave the engine's encoding unset. Anything else is taken as a
            // code page, either bare digits or digits followed by " (" and a label.
            if (encoding != "marc8" && encoding != "utf8")
            {
                try
                {
                    // Example: "1252 (label)" has "(" at index 5, so Substring(0, 4) keeps "1252".
                    // A value that cannot be parsed is ignored by the catch.
                    if (objHelper.IsNumeric(encoding, "") == false)
                        encoding = encoding.Substring(0, encoding.IndexOf("(") - 1).Trim();
                    meEngine.UserDefined_Encoding = Encoding.GetEncoding(Convert.ToInt32(encoding));
                }
                catch { }
            }

            return meEngine;
        }

        /// <summary>
        /// Unlike GetURL, this reads the body as UTF-8 and lets any request or network exception
        /// reach the caller.
        /// </summary>
        public string GetWebContent(string uri)
        {
            HttpWebRequest wl = (HttpWebRequest)WebRequest.Create(new Uri(uri));
            HttpWebResponse response = (HttpWebResponse)wl.GetResponse();
            StreamReader sr = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8);
            string str = sr.ReadToEnd();
            sr.Close();
            response.Close();
            return str;
        }
        
        /// <summary>
        /// Drops the first three bytes of file s, the length of a UTF-8 byte-order mark, by copying
        /// the rest to a temp file and copying it back over s. It does not check that those bytes
        /// are a BOM, so callers must only use it on files that start with one.
        /// </summary>
        public bool FilterBom(string s)
        {
            string str;

            str = GenerateTempFile();
            
            //Create two filestream writers
            FileStream fs = new FileStream(s, FileMode.Open);
            FileStream fw = new FileStream(str, FileMode.Create);
            
            fs.Seek(3, SeekOrigin.Begin);
            int blen = 0;
            
            
            byte[] buff = new byte[4096];
            
            blen = fs.Read(buff, 0, buff.Length);
            fw.Write(buff, 0, blen);

            // A full 4096-byte read means more data may follow; the loop ends on the first shorter
            // read.
            while (blen == 4096)
            {
                blen = fs.Read(buff, 0, buff.Length);
                fw.Write(buff,0,blen);
            }

            fs.Close();
            fw.Close();
            
            // The temp copy stays registered in TmpColl, so it is removed with the other temp
            // files.
            File.Copy(str, s, true);


            return true;
        }

        /// <summary>
        /// Shows the input form modally and returns whatever its UserInput holds once the modal
        /// session ends.
        /// </summary>
        public string InputBox(NSWindow parent, string sTitle="", string sMessage="", string sDefaultValue="")
        {
            frmInputboxController frm = new frmInputboxController();
            frm.WindowTitle = sTitle;
            frm.WindowMessage = sMessage;
            frm.DefaultValue = sDefaultValue;
            // Blocks until the form stops the modal session, so UserInput is read only after the
            // user has finished.
            NSApplication.SharedApplication.RunModalForWindow(frm.Window);
            string sResult = frm.UserInput;
            frm.Dispose();
            return sResult;
        }
        
        /// <summary>
        /// When a batch step changed records (lCount above zero) and produced an output file, loads
        /// that file into the editor and makes it the current working file. tmp_filename is kept as
        /// gTempSpecial, which the editor's special undo uses.
        /// </summary>
        public void SetSpecialUndo(frmMarcEditorController MarcEditor_Window, int lCount, string tmp_filename, string tmp_returnfile)
        {
            if(lCount > 0 && tmp_returnfile.Length > 0)
            {
                MarcEditor_Window.txt_change = true;
                
                MarcEditor_Window.LoadFile(tmp_returnfile, false, false, true);
                MarcEditor_Window.gTempSpecial = tmp_filename;
                if(MarcEditor_Window.IsPreview == false || MarcEditor_Window.LoadOverride == true)
                {
                    // The previous working file is deleted before the new one replaces it, so only
                    // one stays on disk.
                    if(MarcEditor_Window.gModFile != "" && File.Exists(MarcEditor_Window.gModFile))
                       File.Delete(MarcEditor_Window.gModFile);
                    MarcEditor_Window.gModFile = tmp_returnfile;
                }
                else
                {
                    if(MarcEditor_Window.gModFile != "" && File.Exists(MarcEditor_Window.gModFile))
                        File.Delete(MarcEditor_Window.gModFile);
                    MarcEditor_Window.gModFile = tmp_returnfile;
                 }

            }

        }

        
        private void AppendText(NSTextView objT, string s)
        {
           objT.Value += s;
        }

        /// <summary>
        /// The legacy string pasteboard type is used for both writing and reading.
        /// </summary>
        static string[] pboardTypes = new string[] { "NSStringPboardType" };

        public void SetClipboardText(string text)
        {
            // DeclareTypes clears the general pasteboard and claims the string type before the
            // text is set.
            NSPasteboard.GeneralPasteboard.DeclareTypes(pboardTypes, null);
            NSPasteboard.GeneralPasteboard.SetStringForType(text, pboardTypes[0]);
        }

        public string GetClipboardText()
        {
            return NSPasteboard.GeneralPasteboard.GetStringForType(pboardTypes[0]);
        }

        /// <summary>
        /// Hands a file, folder or address to the system to open. Mono on Linux cannot
        /// shell-execute one (it never runs the desktop's opener), so there xdg-open is asked.
        /// </summary>
        internal static void ShellOpen(string sTarget)
        {
            // Win32Exception is what Process.Start raises when no default handler is found; other
            // exceptions reach the caller.
            try
            {
                Process.Start(sTarget);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // The target is wrapped in double quotes so a path with spaces is passed as one
                // argument.
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + sTarget + "\"") { UseShellExecute = false });
            }
        }

        public void OpenHelp()
        {
            helpers.ShellOpen("http://marcedit.example");
        }

        /// <summary>
        /// Applies the font set by mac_font_name and mac_font_size to a window's labels, buttons
        /// and boxes, growing the window to match. With no control it handles the whole window;
        /// with a control it handles only that control's subtree.
        /// </summary>
        public void SizeLabels(NSWindow objW, NSControl custom_control = null)
        {
            //This method dynamically resizes form fonts based on
            //a mac font setting, stored in the config.xml

            string t = "THIS IS MY TEST STRING";
            string str = String.Empty;
            string fontName = "";
            string fontSize = "";

            var stringAttributes = new NSStringAttributes();
            cxmlini.GetSettings(XMLPath(), "settings", "mac_font_name", "", ref fontName);
            cxmlini.GetSettings(XMLPath(), "settings", "mac_font_size", "", ref fontSize);
            // If neither setting is present nothing changes. A size alone uses the system user
            // font, and a name alone uses size 13.
            if (!String.IsNullOrEmpty(fontName) || !String.IsNullOrEmpty(fontSize))
            {

 
                NSFont labelFont = null;

                if (String.IsNullOrEmpty(fontName))
                {
                    labelFont = NSFont.UserFontOfSize(Convert.ToInt32(fontSize));
                }
                else if (String.IsNullOrEmpty(fontSize))
                {
                    fontSize = "13";
                    labelFont = NSFont.FromFontName(fontName, Convert.ToInt32(fontSize));
                }
                else
                {
                    labelFont = NSFont.FromFontName(fontName, Convert.ToInt32(fontSize));
                }


                // Top-level call: measure a sample string in the default and the chosen font, and
                // scale the window by the same ratio.
                if ((object)custom_control == null)
                {
                    // cg is measured before the font is set, so it reflects the default
                    // attributes, and cg_custom reflects the chosen font.
                    CGSize cg = NSStringDrawing.StringSize(t, stringAttributes);
                    stringAttributes.Font = labelFont;

                    CGSize cg_custom = NSStringDrawing.StringSize(t, stringAttributes);
                    CGRect ca = objW.Frame;
                    ca.Size = ResizeWindow(cg, cg_custom, ca.Size);
                    // The scaled size also becomes the minimum size, so the window cannot be
                    // shrunk below the enlarged layout.
                    objW.MinSize = ca.Size;
                    objW.SetFrame(ca, true);
                    objW.ContentView.UpdateConstraints();

                    foreach (NSView n in objW.ContentView.Subviews)
                    {
                        if (n.IsKindOfClass(new Class("NSControl")))
                        {
                            NSControl u = (NSControl)n;

                            var comp = u.GetType().ToString();

                            // Matches exact runtime type names, so subclasses of these controls
                            // are not restyled here.
                            if (comp == "AppKit.NSTextField" || comp == "AppKit.NSButtonCell" ||
                                comp == "AppKit.NSBox" || comp == "AppKit.NSButton")
                            {
                                // Buttons showing an image keep their font, so only text buttons
                                // are restyled.
                                if(!(u.GetType().ToString() == "AppKit.NSButton" && ((NSButton)u).Image != null))
                                {
                                  u.Font = labelFont;
                                  u.UpdateConstraints();
                                }
                            }

                            if (u.Subviews.Length > 0)
                            {
                                SizeLabels(objW, u);
                            }
                        }
                        else if (n.IsKindOfClass(new Class("NSTabView")))
                        {
                            // Tab views are not controls, so each tab's subviews are walked and
                            // any control among them is handled through a recursive call.
                            foreach (NSTabViewItem tb in ((NSTabView)n).Items)
                            {
                                foreach (NSView v in tb.View.Subviews)
                                {
                                    if (v.IsKindOfClass(new Class("NSControl")))
                                    {
                                        SizeLabels(objW, (NSControl)v);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    //Control controls
                    if (custom_control.Subviews.Length == 0)
                    {
                        // A control with no subviews gets the font unless it is an image button,
                        // and then the recursion stops.
                        if ((custom_control.GetType().ToString() != "AppKit.NSButton") ||
                            (custom_control.GetType().ToString() == "AppKit.NSButton" && ((NSButton)custom_control).Image == null))
                        {
                            custom_control.Font = labelFont;
                            custom_control.UpdateConstraints();
                        }

                        return;
                    }
                    else
                    {
                        // A listed control type gets the font; any other child with subviews of
                        // its own is recursed into.
                        foreach (NSControl u in custom_control.Subviews)
                        {
                            var comp = u.GetType().ToString();

                            if (comp == "AppKit.NSTextField" || comp == "AppKit.NSButtonCell" ||
                                comp == "AppKit.NSBox" || comp == "AppKit.NSButton")
                            {
                                if(!(u.GetType().ToString() == "AppKit.NSButton" && ((NSButton)u).Image != null))
                                {
                                  u.Font = labelFont;
                                  u.UpdateConstraints();
                                }
                            }
                            else if (u.Subviews.Length > 0)
                            {
                                SizeLabels(objW, u);
                            }
                        }
                    }
                }
            }
             
        }
        
        /// <summary>
        /// Scales the window by the change in text size. Example: sample text 100×20 in the default
        /// font and 130×20 in the chosen one gives w 0.3 and h 0, so a 400×300 window becomes
        /// 520×300.
        /// </summary>
        CGSize ResizeWindow(CGSize orig, CGSize new_size, CGSize window_size)
        {
            nfloat xpercent = 0;
            nfloat ypercent = 0;

            // The trailing * orig.Width / orig.Width cancels out, so w is the relative change (new
            // − orig) / orig; h is computed the same way.
            nfloat w = (new_size.Width - orig.Width) / orig.Width * orig.Width / orig.Width;
            nfloat h = (new_size.Height - orig.Height) / orig.Height * orig.Height / orig.Height;

            CGSize final = new CGSize();

            final.Height = window_size.Height * h + window_size.Height; 
            final.Width = window_size.Width * w + window_size.Width;

            return final;
        }
   
        /// <summary>
        /// Describes one loaded plug-in: its display title, assembly simple name, file path, loaded
        /// assembly and version. LoadPlugins stores one of these in domains for each plug-in.
        /// </summary>
        public struct plugin_funct
        {
            public string name;
            public string obj_name;
            public string path;
            public Assembly assembly;
            public string version;

            internal plugin_funct(string pname, string pobj_name, string ppath, Assembly passembly, string pversion="")
            {
                name = pname;
                obj_name = pobj_name;
                path = ppath;
                assembly = passembly;
                version = pversion;
            }
        }

        /// <summary>
        /// Registry of loaded plug-ins keyed by assembly simple name. It is static, so every
        /// helpers instance sees the same set, and LoadPlugins checks it to avoid loading an
        /// assembly twice.
        /// </summary>
        public static Hashtable domains = new Hashtable();

        /// <summary>
        /// Starts a plug-in with no editor host, so its Startup method is called with no arguments.
        /// </summary>
        public bool RunPlugin(Assembly a, NSWindowController parent_window)
        {
            return RunPlugin(a, null, parent_window);
        }

        /// <summary>
        /// Starts a plug-in by convention: the assembly must contain a type named "&lt;assembly
        /// name&gt;.Connection" with a settable parent_window property and a public Startup method.
        /// Startup takes no arguments when editor is null and the editor otherwise. Errors are
        /// shown in an alert and give false.
        /// </summary>
        public bool RunPlugin(Assembly a, Interfaces.IHost editor, NSWindowController parent_window)
        {
            try
            {
                string sObj = a.GetName().Name;
                Type t = a.GetType(sObj + ".Connection");
                
                //Create an instance of the type in the assembly
                object result = Activator.CreateInstance(t);
                
                //Set the Parent window - will be needed to properly dispose of windows later.
                t.GetProperty("parent_window").SetValue(result, parent_window, null);

                
                MethodInfo method = t.GetMethod("Startup");

                if(editor == null)
                {
                  // Exceptions thrown inside Startup arrive wrapped in TargetInvocationException,
                  // which the general catch below reports.
                  method.Invoke(result, BindingFlags.InvokeMethod, null, null, null);
                }
                else
                {
                  method.Invoke(result, BindingFlags.InvokeMethod, null, new object[] { editor }, null);
                }

                return true;
                
            }
            catch(FileLoadException efl)
            {
                  // A FileLoadException most likely means the plug-in was built against an older
                  // interfaces library, so the user is told to update the plug-in.
                  MessageBox(clsGlobal.global_main_window_object, "The MacroInterfaces library found in MarcEdit has been updated.  You will need to update this plug-in for it to function correctly.\nError Message:\n" + efl.Message);
                  return false;

            }
            catch (Exception e)
            {
                MessageBox(clsGlobal.global_main_window_object, e.ToString());
                return false;
            }

        }

        /// <summary>
        /// Deletes each plug-in file listed in plugins/_remove.txt, then deletes the list itself.
        /// </summary>
        public void UnInstallPlugins()
        {
            string s = "";

            if(File.Exists(UserDataPath() + "plugins" + Path.DirectorySeparatorChar + "_remove.txt"))
            {
                try
                {
                
                    StreamReader objReader = new StreamReader(UserDataPath() + "plugins" + Path.DirectorySeparatorChar + "_remove.txt");
                    
                    while(objReader.Peek() > -1)
                    {
                        s = objReader.ReadLine();
                        if(s.Trim().Length > 0)
                        {
                            // Each non-blank line must hold a tab with the path to delete in the
                            // second column. A line without one throws, the remaining lines are
                            // skipped, and the list file is kept.
                            File.Delete(s.Split("\t".ToCharArray())[1]);    
                        }
                    }

                    objReader.Close();
                    File.Delete(UserDataPath() + "plugins" + Path.DirectorySeparatorChar + "_remove.txt");   
                }
                catch
                {
                }
            }          
        }

        /// <summary>
        /// Downloads the plug-in catalog and normalizes all line endings to "\n" so callers can
        /// split on one character. Network errors reach the caller.
        /// </summary>
        public string GetAvailablePlugins()
        {
            string path = "http://marcedit.example/software/plugins/mac_plugins.txt";
            string fileNames = "";
             HttpWebRequest wrResponse = (HttpWebRequest)WebRequest.Create(path);

                StreamReader gbReader = new StreamReader(wrResponse.GetResponse().GetResponseStream());
                fileNames = gbReader.ReadToEnd();
                gbReader.Close();
                fileNames = fileNames.Replace("\r\n","\n").Replace("\r","\n");
                return fileNames;
        }

        /// <summary>
        /// Unzips every .zip in plugins/tmp into the plugins folder and deletes each archive after
        /// it is extracted. A missing tmp folder makes GetFiles throw.
        /// </summary>
        public void InstallPlugins()
        {
            foreach(string f in Directory.GetFiles(UserDataPath() + "plugins" + Path.DirectorySeparatorChar + "tmp" + Path.DirectorySeparatorChar))
            {
                if(f != "" && f.ToLower().EndsWith(".zip"))
                {
                    ICSharpCode.SharpZipLib.Zip.FastZip fz = new ICSharpCode.SharpZipLib.Zip.FastZip();
                    fz.ExtractZip(f, UserDataPath() + "plugins" + Path.DirectorySeparatorChar, "");
                    File.Delete(f);
                }    
            }
        }

        /// <summary>
        /// Downloads a plug-in archive into plugins/tmp, named after the last URL segment, and
        /// returns its path. On failure it shows the error and returns "".
        /// </summary>
        public string DownloadPluginFile(string s)
        {
            try
            {
            HttpWebRequest wrDownload = (HttpWebRequest)WebRequest.Create(s);
            wrDownload.UserAgent = "MarcEdit Downloader";
            // The body is read as text in code page 1252 and written back with the same encoding
            // below.
            StreamReader gbReader = new StreamReader(wrDownload.GetResponse().GetResponseStream(),System.Text.Encoding.GetEncoding(1252));
            
            string objResult = gbReader.ReadToEnd();
            gbReader.Close();
            if (!Directory.Exists(UserDataPath() + "plugins" + Path.DirectorySeparatorChar
                                   + "tmp" + Path.DirectorySeparatorChar))
            {
                Directory.CreateDirectory(UserDataPath() + "plugins" + Path.DirectorySeparatorChar
                                   + "tmp" + Path.DirectorySeparatorChar);
            }
            
            // The saved file takes its name from the text after the URL's last "/".
            s = s.Substring(s.LastIndexOf("/") + 1);
            //Write the file
            string newPath = UserDataPath() + "plugins" + Path.DirectorySeparatorChar +
                                 "tmp" + Path.DirectorySeparatorChar + s;
            StreamWriter objWriter = new StreamWriter(newPath, false, System.Text.Encoding.GetEncoding(1252));
            objWriter.Write(objResult);
            objWriter.Close();
            return newPath;
            }
            catch(Exception e)
            {
                MessageBox(clsGlobal.global_main_window_object, e.ToString());
                return "";
            }
        }

        /// <summary>
        /// Describes one XML conversion entry: its name, stylesheet path, start and end formats,
        /// two option strings and an engine number.
        /// </summary>
        public struct xml_funct
        {
            public string sname;
            public string spath;
            public xml_type start;
            public xml_type end;
            public string toMarc8;
            public string getRemote;
            public int lEngine;

            internal xml_funct(string pname, string ppath, xml_type pstart, xml_type pend, string ptoMarc8, string pgetRemote, 
                                int pEngine)
            {
                sname = pname;
                spath = ppath;
                start = pstart;
                end = pend;
                toMarc8 = ptoMarc8;
                getRemote = pgetRemote;
                lEngine = pEngine;
            }
        }

        /// <summary>
        /// marc gets the implicit value 0 and mnemonic is set to 0, so the two compare equal.
        /// xmlmarc follows as 1 and other as 2.
        /// </summary>
        public enum xml_type : int
        {
            marc,
            mnemonic = 0,
            xmlmarc,
            other
        }

        /// <summary>
        /// Values are explicit and not in declaration order: marc21xml is 3 and notdefined is 4.
        /// </summary>
        public enum XMLTYPES : int
        {
            none = 0,
            mods3 = 1,
            dc = 2,
            notdefined = 4,
            marc21xml = 3
        }

        public enum mnemonic_master_control : int
        {
            special_value = 1
        }

        /// <summary>
        /// Loads each .dll in the plugins folder once, registers its types with the Objective-C
        /// runtime and records it in domains. Outdated images are deleted, and one summary alert is
        /// shown at the end.
        /// </summary>
        public void LoadPlugins()
        {
            string sResult = "";
            string s = UserDataPath() + "plugins" + Path.DirectorySeparatorChar;
            
            //This process actually loads the plug-ins into the class
            try
            {
                string[] f = Directory.GetFiles(s);
                AppDomain dm2 = AppDomain.CurrentDomain;
                Assembly a = null;
                Assembly b = null;
                foreach (string st in f)
                {

                    // The suffix test is case-sensitive and has no dot, so a file named, for
                    // example, "xdll" also passes.
                    if (st.EndsWith("dll"))
                    {
                        try
                        {
                            b = null;
                            // A reflection-only load reads the assembly name without running it,
                            // so an already registered plug-in is reused rather than loaded again.
                            a = Assembly.ReflectionOnlyLoadFrom(st);
                            if(domains.ContainsKey(a.GetName().Name) == true)
                            {
                                b = ((plugin_funct)domains[a.GetName().Name]).assembly;
                            }
                            else
                            {
                                b = Assembly.LoadFile(st);
                                // Registering the assembly lets the Objective-C runtime see its
                                // types, which its windows need.
                                Runtime.RegisterAssembly(b);
                            }
                            
                            plugin_funct pf = new plugin_funct();
                            string title = "";
                            // Only the title attribute is taken; the version stored in the record
                            // comes from the assembly name.
                            foreach (object attrib in b.GetCustomAttributes(false))
                            {
                                if (attrib.GetType() == Type.GetType("System.Reflection.AssemblyTitleAttribute"))
                                {
                                    title = ((AssemblyTitleAttribute)attrib).Title;
                                }
                                else if (attrib.GetType() == Type.GetType("System.Reflection.AssemblyVersionAttribute"))
                                {
                                    string sValue = ((AssemblyVersionAttribute)attrib).Version;
                                }
                            }

                            pf.name = title;
                            pf.obj_name = b.GetName().Name;
                            pf.path = st;
                            pf.assembly = b;
                            pf.version = b.GetName().Version.ToString();    
                            
                            // The first load of each name wins, so a later file with the same
                            // assembly name is ignored.
                            if(domains.ContainsKey(b.GetName().Name) == false)
                            {
                                domains.Add(b.GetName().Name, pf);
                            }
                                       
                        }
                        catch(BadImageFormatException) 
                        {
                            if(b != null)
                            {
                                AppDomain.Unload(AppDomain.CurrentDomain);
                                b = null;
                            }
                            
                            // An image that cannot be loaded is deleted so it does not fail on
                            // every start. The message tells the user to download new copies.
                            sResult = "Some of the plug-ins need to be updated to load.  These plug-ins have been automatically removed.  Please use the plug-in manager to download " +
                            "new copies of the plug-ins.";
                            
                            try
                            {
                                File.Delete(st);
                            }
                            catch(Exception)
                            {
                                // If the delete also fails, this message replaces the earlier one.
                                // Only the last summary is shown after the loop.
                                sResult = "Some of the plug-ins need to be updated to load, however, they could not be automatically removed. Open the Plug-in Manager and remove the files from there.";
                            }
                        }

                        catch (Exception e2)
                        {
                            // Other load errors are shown at once, one alert for each failing
                            // file.
                            MessageBox(clsGlobal.global_main_window_object, "An error occurred loading your plug-ins: \n" + e2.ToString());
                        }
                    }
                }
            }
            catch
            {
            }

            // At most one summary alert is shown, after every file has been tried.
            if (sResult != "")
            {
                MessageBox(clsGlobal.global_main_window_object, sResult);
            }
        }
    }
}

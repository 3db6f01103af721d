using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace MacMarcEdit.Tests
{
    /// <summary>
    /// Starts the built program under mono with a fresh HOME and a command script on standard input,
    /// as a user (or a script) drives it.
    /// </summary>
    public sealed class ProgramRunner : IDisposable
    {
        public string Home { get; }

        public ProgramRunner()
        {
            Home = Path.Combine(Path.GetTempPath(), "mehome" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
        }

        public string UserData => Path.Combine(Home, "marcedit") + Path.DirectorySeparatorChar;

        /// <summary>The program's settings, ~/marcedit/configs/config.xml (there after a first run).</summary>
        public string Config => UserData + "configs/config.xml";

        /// <summary>Replaces text in config.xml.</summary>
        public void EditConfig(string from, string to)
        {
            File.WriteAllText(Config, File.ReadAllText(Config).Replace(from, to));
        }

        /// <summary>Extra environment variables for the program (e.g. http_proxy, PATH).</summary>
        public System.Collections.Generic.Dictionary<string, string> Environment { get; } = new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>
        /// Puts a desktop opener (xdg-open) first on the program's PATH that writes what it is handed,
        /// one line each, to the file it returns.
        /// </summary>
        public string RecordOpener()
        {
            string sBin = Path.Combine(Home, "bin");
            Directory.CreateDirectory(sBin);
            string sLog = Path.Combine(Home, "opened.txt");
            File.WriteAllText(Path.Combine(sBin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> \"" + sLog + "\"\n");
            Process.Start("chmod", "+x \"" + Path.Combine(sBin, "xdg-open") + "\"").WaitForExit();
            Environment["PATH"] = sBin + ":" + System.Environment.GetEnvironmentVariable("PATH");
            return sLog;
        }

        /// <summary>
        /// The lines the recording opener wrote, once there are count of them (at most 10 s): the
        /// openers run on their own and may end after the program, in any order.
        /// </summary>
        public static string[] OpenedLines(string log, int count)
        {
            for (int i = 0; i < 50 && (!File.Exists(log) || File.ReadAllLines(log).Length < count); i++)
            {
                System.Threading.Thread.Sleep(200);
            }
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        public string TempFile(string name, string text = null)
        {
            string sPath = Path.Combine(Home, name);
            if (text != null)
            {
                File.WriteAllText(sPath, text);
            }
            return sPath;
        }

        public string Run(string script, params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MacMarcEdit.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Home,
            };
            info.EnvironmentVariables["HOME"] = Home;
            foreach (var variable in Environment)
            {
                info.EnvironmentVariables[variable.Key] = variable.Value;
            }
            using (Process p = Process.Start(info))
            {
                var err = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEndAsync();
                p.StandardInput.Write(script);
                p.StandardInput.Close();
                if (!p.WaitForExit(120000))
                {
                    p.Kill();
                    throw new TimeoutException("program did not end: " + output.Result);
                }
                return output.Result + err.Result;
            }
        }

        /// <summary>Binary MARC of records each given as tag, data pairs.</summary>
        public static string Marc(params string[][] records)
        {
            StringBuilder file = new StringBuilder();
            foreach (string[] fields in records)
            {
                StringBuilder dir = new StringBuilder();
                StringBuilder data = new StringBuilder();
                for (int i = 0; i < fields.Length; i += 2)
                {
                    string body = fields[i + 1] + "\u001E";
                    dir.Append(fields[i]).Append(body.Length.ToString("D4")).Append(data.Length.ToString("D5"));
                    data.Append(body);
                }
                int baseAddress = 24 + dir.Length + 1;
                int length = baseAddress + data.Length + 1;
                file.Append(length.ToString("D5") + "nam a22" + baseAddress.ToString("D5") + " a 4500" + dir + "\u001E" + data + "\u001D");
            }
            return file.ToString();
        }

        /// <summary>How many times part stands in text.</summary>
        public static int Count(string text, string part)
        {
            return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
        }

        /// <summary>The number of records in a binary MARC file (its record terminators).</summary>
        public static int MarcRecords(string path)
        {
            return File.ReadAllBytes(path).Count(b => b == 0x1d);
        }

        public void Dispose()
        {
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}

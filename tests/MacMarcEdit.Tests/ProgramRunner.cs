using System;
using System.Diagnostics;
using System.IO;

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

        /// <summary>Extra environment variables for the program (e.g. http_proxy, PATH).</summary>
        public System.Collections.Generic.Dictionary<string, string> Environment { get; } = new System.Collections.Generic.Dictionary<string, string>();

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

        public void Dispose()
        {
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}

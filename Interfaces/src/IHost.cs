using System;
using System.IO;

namespace Interfaces
{
    /// <summary>
    /// What a plug-in may ask of the editor window that starts it (helpers.RunPlugin hands the
    /// editor to the plug-in's Startup(IHost)): temp files, reading and writing files in a named
    /// encoding ("utf8", "ansi" or a code page number), the editor's text and its work file.
    /// </summary>
    public interface IHost
    {
        string GetTempFile();
        void DeleteFile(string sfilename);
        StreamReader ReadFile(string sfilename, string encoding = "utf8");
        StreamWriter WriteFile(string sfilename, string encoding = "utf8");
        string ReadLine(StreamReader reader);
        void WriteLine(StreamWriter writer, string s);
        void CloseFile(StreamReader reader);
        void CloseFile(StreamWriter writer);
        string GetText { get; set; }
        string SetText { set; }
        string ModFile { get; set; }
    }
}

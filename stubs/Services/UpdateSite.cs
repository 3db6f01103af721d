// A stand-in for the program's update site (update notice mac.txt, the plug-in list mac_plugins.txt and
// the plug-in downloads), reached through http_proxy: GET /software/<path> answers the file
// data/updates/<path>.
using System;
using System.IO;
using System.Net;

namespace Services
{
    public class UpdateSite : IEndpoint
    {
        public bool Handle(HttpListenerContext context, string dataPath)
        {
            string sPath = context.Request.Url.AbsolutePath;
            if (context.Request.HttpMethod != "GET" || !sPath.StartsWith("/software/"))
            {
                return false;
            }
            string sRoot = Path.GetFullPath(Path.Combine(dataPath, "updates"));
            string sFile = Path.GetFullPath(Path.Combine(sRoot, Uri.UnescapeDataString(sPath.Substring("/software/".Length))));
            if (!sFile.StartsWith(sRoot + Path.DirectorySeparatorChar) || !File.Exists(sFile))
            {
                return false;
            }
            Program.Reply(context, 200, sFile.EndsWith(".txt") ? "text/plain; charset=utf-8" : "application/octet-stream", File.ReadAllBytes(sFile));
            return true;
        }
    }
}

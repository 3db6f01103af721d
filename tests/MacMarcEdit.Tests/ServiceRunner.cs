/*
 * Starts a helper server process on a loopback port chosen beforehand and blocks until a TCP
 * connection to that port succeeds, so a test can use Port or BaseUrl as soon as a factory
 * returns. Services and YazZtest each take a port from FreePort and pass the program, its
 * arguments and a name for messages to the private constructor. Dispose kills the process if it is
 * still running, waits for it and releases it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace MacMarcEdit.Tests
{
    /// <summary>
    /// Starts a server on a free 127.0.0.1 port for one test: stubs/Services (the replaced web services)
    /// or Debian's yaz-ztest (Z39.50 and SRU), and stops it afterwards.
    /// </summary>
    public sealed class ServiceRunner : IDisposable
    {
        /// <summary>
        /// Owned by this runner and released only in Dispose.
        /// </summary>
        readonly Process process;

        public int Port { get; }

        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        ServiceRunner(string program, string arguments, int port, string ready)
        {
            Port = port;
            process = Process.Start(new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // Polls for up to 30 seconds. A refused connection throws SocketException and is
            // retried after 100 ms; the first successful connection is closed at once and ends the
            // wait.
            DateTime until = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < until)
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            // ready is used only to name the server in this message.
            throw new TimeoutException(ready + " did not start");
        }

        /// <summary>stubs/Services over the given data folder (default: its own data/).</summary>
        public static ServiceRunner Services(string dataPath = null)
        {
            int port = FreePort();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Services.exe");
            // A null dataPath falls back to the data folder beside the test assembly.
            string data = dataPath ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            return new ServiceRunner("mono", "\"" + exe + "\" " + port + " \"" + data + "\"", port, "Services");
        }

        /// <summary>yaz-ztest, which answers Z39.50 and SRU on one port.</summary>
        public static ServiceRunner YazZtest()
        {
            int port = FreePort();
            return new ServiceRunner("yaz-ztest", "-S tcp:127.0.0.1:" + port, port, "yaz-ztest");
        }

        static int FreePort()
        {
            // Binding to port 0 lets the system pick an unused port. The listener is stopped so
            // the server can bind that port itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Checking HasExited first avoids calling Kill on a process that has already ended.
            // WaitForExit then makes sure it is gone before Dispose.
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
            process.Dispose();
        }
    }
}

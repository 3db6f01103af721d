// A stand-in for the web services that cannot be had here: one HttpListener on 127.0.0.1 that hands
// each request to the first endpoint (an IEndpoint class of this assembly) that takes it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Services
{
    /// <summary>One replaced service; Handle returns false when the request is not its own.</summary>
    public interface IEndpoint
    {
        bool Handle(HttpListenerContext context, string dataPath);
    }

    public static class Program
    {
        // Usage: Services.exe PORT [DATA_FOLDER]; it answers until its standard input ends or reads "quit".
        public static void Main(string[] args)
        {
            string sData = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            IEndpoint[] endpoints = typeof(Program).Assembly.GetTypes()
                .Where(t => typeof(IEndpoint).IsAssignableFrom(t) && !t.IsInterface)
                .Select(t => (IEndpoint)Activator.CreateInstance(t)).ToArray();
            HttpListener listener = new HttpListener();
            // Any host name: the server is also the HTTP proxy (http_proxy) for the fixed addresses in the code.
            listener.Prefixes.Add("http://*:" + args[0] + "/");
            listener.Start();
            listener.BeginGetContext(OnRequest, Tuple.Create(listener, endpoints, sData));
            Console.WriteLine("listening");
            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
            }
            listener.Stop();
        }

        static void OnRequest(IAsyncResult ar)
        {
            var state = (Tuple<HttpListener, IEndpoint[], string>)ar.AsyncState;
            HttpListenerContext context;
            try
            {
                context = state.Item1.EndGetContext(ar);
                state.Item1.BeginGetContext(OnRequest, state);
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                if (!state.Item2.Any(e => e.Handle(context, state.Item3)))
                {
                    Reply(context, 404, "text/plain", "not found");
                }
            }
            catch (Exception ex)
            {
                Reply(context, 500, "text/plain", ex.Message);
            }
        }

        /// <summary>Writes a whole answer and closes the response.</summary>
        public static void Reply(HttpListenerContext context, int status, string contentType, string body)
        {
            Reply(context, status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(body));
        }

        /// <summary>Writes a whole answer of bytes (contentType as it is) and closes the response.</summary>
        public static void Reply(HttpListenerContext context, int status, string contentType, byte[] data)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.OutputStream.Close();
        }

        /// <summary>The request body as text.</summary>
        public static string Body(HttpListenerContext context)
        {
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

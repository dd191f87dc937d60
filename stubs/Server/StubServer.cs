// Stand-in for the remote servers the parts talk to: answers HTTP on 127.0.0.1 at the port given on the command line.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace StubServer
{
    /// <summary>
    /// One listener for every remote service. Each area (Feedback.cs, Chat.cs, Upgrade.cs) is a partial
    /// Handle... method that answers the requests it knows and returns false for the rest.
    /// What clients send is kept under DataDir, where a test can read it.
    /// </summary>
    public partial class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public int Port { get; }
        public string DataDir { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port;

        public Server(int port, string dataDir)
        {
            Port = port;
            DataDir = dataDir;
            Directory.CreateDirectory(dataDir);
            listener.Prefixes.Add(BaseUrl + "/");
        }

        /// <summary>Port 0 picks a free loopback port.</summary>
        public static Server Start(int port = 0, string dataDir = null)
        {
            if (port == 0)
            {
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var server = new Server(port, dataDir ?? Path.Combine(Path.GetTempPath(), "stubserver-" + port));
            server.listener.Start();
            new Thread(server.Loop) { IsBackground = true }.Start();
            return server;
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                var path = context.Request.Url.AbsolutePath;
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
                if (!(HandleFeedback(context, path) || HandleChat(context, path) || HandleUpgrade(context, path)))
                {
                    Reply(context, 404, "text/plain", "not found");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                try { Reply(context, 500, "text/plain", ex.Message); } catch (Exception) { }
            }
        }

        public static string ReadBody(HttpListenerContext context)
        {
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public static void Reply(HttpListenerContext context, int status, string contentType, string body)
        {
            Reply(context, status, contentType, Encoding.UTF8.GetBytes(body));
        }

        public static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.OutputStream.Close();
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }

        /// <summary>StubServer.exe PORT [DATADIR]: serves until Enter or the end of input.</summary>
        public static void Main(string[] args)
        {
            var server = Start(args.Length > 0 ? int.Parse(args[0]) : 0, args.Length > 1 ? args[1] : null);
            Console.WriteLine("listening on " + server.BaseUrl + ", data in " + server.DataDir);
            if (Console.In.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            server.Dispose();
        }
    }
}

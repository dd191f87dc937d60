// Stand-in for the install service "Syromex InstallAssist": starts the programs it is asked to start and answers their process ids.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace InstallAssist
{
    /// <summary>
    /// Listens on 127.0.0.1 at a free port and writes the port to the file "port" under portPath, where the
    /// upgrade library looks. Each request is two lines, the program's path and its arguments; the answer is
    /// one line, the started process's id, or 0 and the reason.
    /// </summary>
    public class Service : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public string PortFile { get; }
        public int Port { get; }

        private Service(string portPath)
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Directory.CreateDirectory(portPath);
            PortFile = Path.Combine(portPath, "port");
            File.WriteAllText(PortFile, Port.ToString());
        }

        public static Service Start(string portPath)
        {
            var service = new Service(portPath);
            new Thread(service.Loop) { IsBackground = true }.Start();
            return service;
        }

        private void Loop()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
            {
                string path = reader.ReadLine();
                string arguments = reader.ReadLine();
                string answer;
                try
                {
                    var process = Process.Start(new ProcessStartInfo(path, arguments ?? "") { UseShellExecute = false });
                    answer = process.Id.ToString();
                }
                catch (Exception ex)
                {
                    answer = "0 " + ex.Message;
                }
                Console.WriteLine("start " + path + " " + arguments + " -> " + answer);
                writer.Write(answer + "\n");
            }
        }

        public void Dispose()
        {
            listener.Stop();
            try { File.Delete(PortFile); } catch (Exception) { }
        }

        /// <summary>InstallAssist.exe PORTPATH: serves until Enter or the end of input.</summary>
        public static void Main(string[] args)
        {
            string portPath = args.Length > 0 ? args[0] : Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Syromex"), "ModuleUpgrade");
            using (var service = Start(portPath))
            {
                Console.WriteLine("listening on 127.0.0.1:" + service.Port + ", port written to " + service.PortFile);
                if (Console.In.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
        }
    }
}

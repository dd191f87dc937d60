using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Syromex.UpgradeWrap.Helpers
{
	/// <summary>
	/// Asks the install service (Syromex InstallAssist) to start a program. The service listens on 127.0.0.1 at the port written in the file "port" under portPath.
	/// </summary>
	internal static class ClientSocket
	{
		public const string PortFileName = "port";

		/// <summary>
		/// Sends the program's path and arguments, one line each, and returns the process id the service answers. Throws when the service cannot be reached or starts nothing.
		/// </summary>
		public static int RequestService(string path, string arguments, string portPath)
		{
			int port = int.Parse(File.ReadAllText(Path.Combine(portPath, PortFileName)).Trim());
			using (var client = new TcpClient())
			{
				client.ReceiveTimeout = 30000;
				client.Connect(IPAddress.Loopback, port);
				using (NetworkStream stream = client.GetStream())
				using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
				using (var reader = new StreamReader(stream, Encoding.UTF8))
				{
					writer.Write(path + "\n" + (arguments ?? "") + "\n");
					writer.Flush();
					string answer = reader.ReadLine();
					int processId;
					if (!int.TryParse(answer, out processId) || processId <= 0)
					{
						throw new InvalidOperationException("install service: " + answer);
					}
					return processId;
				}
			}
		}
	}
}

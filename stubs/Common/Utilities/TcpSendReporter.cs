// Stand-in for the Utilities diagnostics reporter (TcpSendReporter): writes a Trace line per report instead of sending it.
using System.Diagnostics;

namespace Utilities
{
    public class TcpSendReporter
    {
        public static TcpSendReporter Instance { get; } = new TcpSendReporter();

        public void Send(string name, string data)
        {
            Trace.WriteLine(string.Format("Report {0}: {1}", name, data));
        }
    }
}

// Stand-in server, Upgrade area: see StubServer.cs.
using System.Net;

namespace StubServer
{
    public partial class Server
    {
        private bool HandleUpgrade(HttpListenerContext context, string path)
        {
            return false;
        }
    }
}

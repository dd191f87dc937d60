// Stand-in server, Chat area: see StubServer.cs.
using System.Net;

namespace StubServer
{
    public partial class Server
    {
        private bool HandleChat(HttpListenerContext context, string path)
        {
            return false;
        }
    }
}

// Stand-in server, Feedback area: see StubServer.cs.
using System.Net;

namespace StubServer
{
    public partial class Server
    {
        private bool HandleFeedback(HttpListenerContext context, string path)
        {
            return false;
        }
    }
}

// Stand-in server, Chat area: the chat page that 003_FeedbackOnline hosts (see StubServer.cs).
using System.IO;
using System.Net;

namespace StubServer
{
    public partial class Server
    {
        /// <summary>
        /// GET /crm-chatbot/?botkey=...&amp;user_name=...&amp;langId=...: the chat page, greeting the user with the
        /// values it was opened with. A request without botkey is refused (403). Each query is appended to
        /// DataDir/chat.txt. The page's calls into the app are played by a test or by hand: the stand-in browser runs no script.
        /// </summary>
        private bool HandleChat(HttpListenerContext context, string path)
        {
            if (path != "/crm-chatbot/")
            {
                return false;
            }
            var q = context.Request.QueryString;
            lock (this)
            {
                File.AppendAllText(Path.Combine(DataDir, "chat.txt"), context.Request.Url.Query + "\n");
            }
            if (string.IsNullOrEmpty(q["botkey"]))
            {
                Reply(context, 403, "text/plain", "unknown bot");
                return true;
            }
            var e = (System.Func<string, string>)(k => WebUtility.HtmlEncode(q[k] ?? ""));
            Reply(context, 200, "text/html; charset=utf-8",
                "<html><head><title>Chat</title></head><body class=\"" + e("theme") + "\"><h3>Customer Service</h3>"
                + "<p>Hello " + e("user_name") + " (" + e("email") + "), how can we help?</p>"
                + "<p>langId " + e("langId") + ", uid " + e("uid") + ", pid " + e("pid") + ", version " + e("pver") + ", theme " + e("theme") + "</p></body></html>");
            return true;
        }
    }
}

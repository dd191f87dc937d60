// Stand-in server, Feedback area: see StubServer.cs. The feedback API (token, storage credentials, dynamic form, tickets,
// upload credentials, log relate) and the feedback page with the record it submits.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public partial class Server
    {
        /// <summary>
        /// Known client keys: app key to app secret (token requests, -appkey/-secrect) and access key
        /// id to secret (signed requests, -aki/-aks).
        /// </summary>
        public static readonly Dictionary<string, string> FeedbackKeys = new Dictionary<string, string>
        {
            ["demo-app-key"] = "demo-app-secret",
            ["demo-key-id"] = "demo-key-secret",
        };

        private readonly ConcurrentDictionary<string, DateTime> feedbackTokens = new ConcurrentDictionary<string, DateTime>();

        private bool HandleFeedback(HttpListenerContext context, string path)
        {
            var query = context.Request.QueryString;
            switch (path)
            {
                case "/v3/user/client/token":
                    var form = HttpUtility.ParseQueryString(ReadBody(context));
                    string appKey = context.Request.Headers["X-App-Key"] ?? "";
                    if (form["grant_type"] != "client_credentials" || !FeedbackKeys.TryGetValue(appKey, out string secret) || secret != form["app_secret"])
                    {
                        FeedbackReply(context, 401, "invalid client", null);
                        return true;
                    }
                    string token = Guid.NewGuid().ToString("N");
                    feedbackTokens[token] = DateTime.UtcNow.AddHours(2);
                    FeedbackReply(context, 0, "success", new { access_token = token, expires_in = 7200, scope = "support", token_type = "Bearer" });
                    return true;
                case "/v1/support/oss/credential":
                    if (BearerValid(context))
                    {
                        FeedbackReply(context, 0, "success", new { bucket = "support-attachments", region = "oss-us-west-1", upload_dir = "tickets/" + DateTime.UtcNow.ToString("yyyyMMdd"), access_key_id = "STS." + NewId(), access_key_secret = NewId(), security_token = NewId() });
                    }
                    return true;
                case "/v1/support/forms/dynamic":
                    if (BearerValid(context))
                    {
                        var options = new[] { new { id = 11, name = "Data recovery", value = "recovery", @default = true }, new { id = 12, name = "Phone transfer", value = "transfer", @default = false } };
                        FeedbackReply(context, 0, "success", new
                        {
                            ticket_form_id = 100 + int.Parse(query["product_id"] ?? "0"),
                            custom_fields = new object[]
                            {
                                new { id = 1, type = "select", title = "Problem type", position = 1, required = true, visible = true, options },
                                new { id = 2, type = "textarea", title = "Description (" + query["lang"] + ")", position = 2, required = true, visible = true },
                            }
                        });
                    }
                    return true;
                case "/v1/support/tickets":
                    if (BearerValid(context))
                    {
                        JObject ticket = JObject.Parse(ReadBody(context));
                        if (string.IsNullOrEmpty((string)ticket["content"]) || !((string)ticket["email"] ?? "").Contains("@"))
                        {
                            FeedbackReply(context, 422, "content and email are required", null);
                            return true;
                        }
                        string id = NewId();
                        SaveFeedbackData("tickets", id, ticket.ToString());
                        FeedbackReply(context, 0, "success", new { id });
                    }
                    return true;
                case "/api/v1/prodweb/feedback/sts":
                    if (SignedBody(context) != null)
                    {
                        FeedbackReply(context, 0, "success", new { RootDir = "feedback/" + DateTime.UtcNow.ToString("yyyyMMdd"), BucketName = "feedback-logs", EndPoint = "oss-us-west-1.aliyuncs.com", AccessKeyId = "STS." + NewId(), AccessKeySecret = NewId(), Expiration = DateTime.UtcNow.AddHours(1).ToString("o"), SecurityToken = NewId() });
                    }
                    return true;
                case "/api/v1/prodweb/feedback/log/relate":
                    JObject relate = SignedBody(context);
                    if (relate != null)
                    {
                        string relateId = (string)relate["relate_id"] ?? "";
                        if (relateId.Any(c => !char.IsLetterOrDigit(c)) || !File.Exists(Path.Combine(DataDir, "feedback", relateId + ".json")) || string.IsNullOrEmpty((string)relate["log_url"]))
                        {
                            FeedbackReply(context, 404, "no such feedback record", null);
                            return true;
                        }
                        SaveFeedbackData("relate", relateId, relate.ToString());
                        FeedbackReply(context, 0, "success", null);
                    }
                    return true;
                case "/feedback/submit":
                    // The feedback page's own submit: keeps the record and gives its relate_id.
                    string relateNew = NewId();
                    SaveFeedbackData("feedback", relateNew, JObject.Parse(ReadBody(context)).ToString());
                    FeedbackReply(context, 0, "success", new { relate_id = relateNew });
                    return true;
                case "/feedback/":
                    Reply(context, 200, "text/html; charset=utf-8", FeedbackPage.Replace("{lang}", HttpUtility.HtmlEncode(query["lang"])).Replace("{theme}", HttpUtility.HtmlEncode(query["theme"])));
                    return true;
            }
            return false;
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        private void SaveFeedbackData(string kind, string id, string json)
        {
            Directory.CreateDirectory(Path.Combine(DataDir, kind));
            File.WriteAllText(Path.Combine(DataDir, kind, id + ".json"), json);
        }

        private static void FeedbackReply(HttpListenerContext context, int code, string msg, object data)
        {
            Reply(context, code == 0 ? 200 : code, "application/json", JsonConvert.SerializeObject(new { code, msg, data }));
        }

        /// <summary>True for a bearer token this server issued and that has not expired; else answers 401.</summary>
        private bool BearerValid(HttpListenerContext context)
        {
            string auth = context.Request.Headers["Authorization"] ?? "";
            if (auth.StartsWith("Bearer ") && feedbackTokens.TryGetValue(auth.Substring(7), out DateTime expires) && expires > DateTime.UtcNow)
            {
                return true;
            }
            FeedbackReply(context, 401, "invalid token", null);
            return false;
        }

        /// <summary>
        /// The JSON body when its sign is right: MD5 (lower-case hex) of the other fields sorted by name as
        /// "name=value" joined by "&amp;", then "&amp;key=" and the secret of access_key_id, with a
        /// timestamp within five minutes. Else answers 403 and gives null.
        /// </summary>
        private static JObject SignedBody(HttpListenerContext context)
        {
            JObject body = JObject.Parse(ReadBody(context));
            string sign = (string)body["sign"];
            string fields = string.Join("&", body.Properties().Where(p => p.Name != "sign").OrderBy(p => p.Name, StringComparer.Ordinal).Select(p => p.Name + "=" + p.Value));
            long age = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - ((long?)body["timestamp"] ?? 0);
            if (FeedbackKeys.TryGetValue((string)body["access_key_id"] ?? "", out string secret) && Math.Abs(age) < 300)
            {
                using (var md5 = MD5.Create())
                {
                    string expected = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(fields + "&key=" + secret)).Select(b => b.ToString("x2")));
                    if (expected == sign)
                    {
                        return body;
                    }
                }
            }
            FeedbackReply(context, 403, "invalid signature", null);
            return null;
        }

        private const string FeedbackPage = @"<!DOCTYPE html>
<html lang=""{lang}"" class=""{theme}""><head><meta charset=""utf-8""><title>Feedback</title></head>
<body>
<h1>Feedback</h1>
<p>Tell us what went wrong. Your logs are attached when you submit.</p>
<form id=""fb""><textarea name=""content"" placeholder=""Describe the problem""></textarea>
<input name=""email"" placeholder=""Email""><button>Submit</button></form>
<button onclick=""call('WS_APP_CLOSE_WINDOW')"">Close</button>
<script>
var source = JSON.parse(new URLSearchParams(location.search).get('source') || '{}');
function call(action, params) {
  window.external.WSClientFunction(JSON.stringify({ action: action, session_id: String(Date.now()), operationName: action, params: params || {} }), source.did || '');
}
window.WSAppInvoke = function (reply) { console.log(reply); };
document.getElementById('fb').onsubmit = function (e) {
  e.preventDefault();
  var data = Object.fromEntries(new FormData(this));
  data.fid = new URLSearchParams(location.search).get('fid'); data.source = source;
  fetch('submit', { method: 'POST', body: JSON.stringify(data) }).then(function (r) { return r.json(); })
    .then(function (r) { call('WS_APP_SUBMIT', { relate_id: r.data.relate_id }); });
};
call('WS_APP_GET_VERSION'); call('WS_APP_READY');
</script>
</body></html>";
    }
}

/*
 * Runs the SymeLio feedback app in-process for end-to-end tests. A local server, started once for
 * all tests, answers the feedback page, token, credential, ticket and log-link calls, and
 * OssClient stores uploads under its data folder. Each test starts Program.Main on its own STA
 * thread and waits for the FeedbackForm to show. It then plays the page by calling the scripting
 * object's WSClientFunction on the UI thread and reads private fields by reflection. A trace
 * listener keeps every trace line. It can also block one log-link step until a test releases it,
 * which fixes the order in which concurrent submits finish.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Aliyun.OSS;
using WUL.Ctrls;
using WUL.Forms;
using Xunit;

namespace SymeLio.Tests
{
    /// <summary>A host window of the main application: keeps the messages it is sent.</summary>
    class Host : NativeWindow
    {
        /// <summary>
        /// Concurrent because the UI thread adds messages while the test thread reads them.
        /// </summary>
        public readonly ConcurrentQueue<Message> Got = new ConcurrentQueue<Message>();

        /// <summary>
        /// CreateHandle gives a real window handle that the app can send messages to.
        /// </summary>
        public Host() { CreateHandle(new CreateParams { Caption = "" }); }

        protected override void WndProc(ref Message m)
        {
            Got.Enqueue(m);
            base.WndProc(ref m);
        }
    }

    /// <summary>Runs SymeLio from Program.Main on its own UI thread against the stand-in server, and plays the page.</summary>
    public class SymeLioTests : IDisposable
    {
        /// <summary>
        /// Static, so the server and the trace listener are set up once, before the first test
        /// touches the app.
        /// </summary>
        static readonly StubServer.Server server = StartServer();
        static readonly ConcurrentQueue<string> trace = new ConcurrentQueue<string>();
        static readonly string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Syromex", "dr.fone", "log", "feedback.log");
        /// <summary>
        /// Starts unset and nothing resets it: the upload blocked on it stays blocked until a test
        /// calls Set.
        /// </summary>
        static readonly ManualResetEvent held = new ManualResetEvent(false);
        static string holdFor;
        /// <summary>
        /// Start splits the whole argument string on single spaces, so no value here may contain a
        /// space.
        /// </summary>
        const string Keys = "-secrect demo-app-secret -appkey demo-app-key -aki demo-key-id -aks demo-key-secret";
        Thread ui;
        FeedbackForm form;
        Host host;

        /// <summary>Keeps the trace; the log upload of the relate_id in holdFor waits for held before linking it.</summary>
        class Lines : TraceListener
        {
            /// <summary>
            /// Thread-safe, and the global lock is off, so a writer blocked on held does not stop
            /// other threads from tracing.
            /// </summary>
            public override bool IsThreadSafe => true;
            public override void Write(string s) { }
            public override void WriteLine(string s)
            {
                trace.Enqueue(s);
                // Blocks the thread writing this trace line, the upload worker, not the test
                // thread.
                if (holdFor != null && s.Contains("Feedback_RelatePostData") && s.Contains(holdFor)) held.WaitOne();
            }
        }

        static StubServer.Server StartServer()
        {
            var s = StubServer.Server.Start();
            // The app's server address must point at the local server before any app code reads
            // it.
            CommonFunction.CommonFunction.FeedbackServer = s.BaseUrl;
            OssClient.LocalRoot = Path.Combine(s.DataDir, "oss");
            Trace.UseGlobalLock = false;
            Trace.Listeners.Add(new Lines());
            // Reading Opener.Urls runs its static setup before any test opens a URL.
            _ = Opener.Urls;
            return s;
        }

        /// <summary>
        /// Polls every 50 ms; the assertion fails the test once ms has passed, 10 seconds by
        /// default.
        /// </summary>
        static void Wait(Func<bool> done, int ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(sw.ElapsedMilliseconds < ms, "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Reads a private instance field by name; it throws if the field is missing.
        /// </summary>
        static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>Program.Main with these arguments; withHost first makes a host window and passes it as -hWnd.</summary>
        void Start(string args, bool withHost = false, bool waitPage = true)
        {
            ui = new Thread(() =>
            {
                // Splitting on single spaces means a double space would produce an empty argument.
                var list = args.Split(' ').ToList();
                if (withHost)
                {
                    host = new Host();
                    // The host window is made on the same thread before Main runs, so its handle
                    // exists when Main reads -hWnd.
                    list.AddRange(new[] { "-hWnd", host.Handle.ToString() });
                }
                // Main is private and static, so reflection finds and invokes it; the thread ends
                // when Main returns, which Ended treats as the app ending.
                typeof(FeedbackForm).Assembly.GetType("SymeLio.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { list.ToArray() });
            });
            // WinForms and the web browser control need a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Waits until a FeedbackForm exists and is visible; form is set as a side effect of
            // the check.
            Wait(() => (form = Application.OpenForms.OfType<FeedbackForm>().FirstOrDefault()) != null && form.Visible);
            // waitPage false lets a test whose page load is meant to fail skip waiting for a Url.
            if (waitPage) Wait(() => Web.Url != null);
        }

        GMBWebBrowser Web => Get<GMBWebBrowser>(form, "webView");

        /// <summary>
        /// Invoke runs the action on the form's UI thread and waits for it, as WinForms controls
        /// require.
        /// </summary>
        void Ui(Action a) => form.Invoke((MethodInvoker)(() => a()));

        T OnUi<T>(Func<T> f) => (T)form.Invoke(f);

        /// <summary>The page calls window.external.WSClientFunction.</summary>
        void Page(string action, object param = null) =>
            Ui(() => ((JsCallManager)Web.ObjectForScripting).WSClientFunction(JsonConvert.SerializeObject(new { action, session_id = "s1", operationName = "op", @params = param }), "DEV"));

        /// <summary>The page's own submit: the server keeps the record and gives its relate_id.</summary>
        static string NewRecord()
        {
            using (var web = new WebClient())
            {
                // Posts straight to the server's submit endpoint and takes data.relate_id from the
                // JSON reply.
                return (string)JObject.Parse(web.UploadString(server.BaseUrl + "/feedback/submit", "{\"content\":\"crash\"}"))["data"]["relate_id"];
            }
        }

        /// <summary>
        /// True once the UI thread has finished within ms milliseconds; Ended(0) checks without
        /// waiting.
        /// </summary>
        bool Ended(int ms) => ui.Join(ms);

        static string[] TempCopies()
        {
            // The zip* folders under the app's Temp directory; comparing the list before and after
            // shows whether an upload left one behind.
            string temp = Path.Combine(CommonFunction.CommonFunction.CommonAppDataFolder(Program.AppDataPath), "Temp");
            return Directory.Exists(temp) ? Directory.GetDirectories(temp, "zip*") : new string[0];
        }

        public void Dispose()
        {
            // Closes a still-running app on its own thread and gives it 5 seconds to end.
            if (ui != null && ui.IsAlive)
            {
                Ui(() => Application.Exit());
                ui.Join(5000);
            }
            // Closes and removes any file trace listeners added during the test so their files are
            // released before the next test.
            foreach (var log in Trace.Listeners.OfType<TextWriterTraceListener>().ToList())
            {
                Trace.Listeners.Remove(log);
                log.Close();
            }
        }

        [Fact]
        public void Start_ReadsArgsLogsMaskedAndOpensThePageCentred()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(logFile));
            // An 11 MB log already in place; the later size check under 1 MB shows startup cut or
            // replaced it.
            File.WriteAllBytes(logFile, new byte[11 * 1024 * 1024]);
            // -y abc is not a number and -usertype x is not a known type; the checks below show y
            // becomes 0, ut becomes 0 and the source carries an empty token despite -token.
            Start("-langid JPN -fid F1 -theme dark -x 700 -y abc -usertype x -token TOK -cs DEV -pid 42 " + Keys);

            // JPN gives lang=ja; source is URL-encoded JSON.
            Assert.StartsWith(server.BaseUrl + "/feedback/?fid=F1&embed=desktop&lang=ja&theme=dark&source=", Web.Url);
            // Takes everything after source= and drops the trailing &loading=0 before decoding.
            var source = JObject.Parse(WebUtility.UrlDecode(Web.Url.Split(new[] { "source=" }, 0)[1].Replace("&loading=0", "")));
            Assert.Equal(("", "0", 42, "DEV"), ((string)source["token"], (string)source["ut"], (int)source["pid"], (string)source["did"]));
            Assert.EndsWith("&loading=0", Web.Url);
            Assert.Contains("Feedback", Web.Text);
            // -x is treated as the window's centre, so the left edge is 700 minus half the width.
            Assert.Equal(new Point(700 - form.Width / 2, 0), form.Location);
            string log = File.ReadAllText(logFile);
            Assert.True(log.Length < 1024 * 1024);
            // Argument names reach the log but secret and token values do not.
            Assert.Contains("-aks", log);
            Assert.DoesNotContain("demo-key-secret", log);
            Assert.DoesNotContain("TOK", log);
        }

        [Fact]
        public void PageLoad_FailureShowsTheErrorPanelAndReloadShowsThePage()
        {
            string good = FeedBackConst.apiFeedbackHtml5URL;
            // Nothing listens on loopback port 1, so the page load fails; the finally restores the
            // setting right after startup so later tests get the working address.
            FeedBackConst.apiFeedbackHtml5URL = "http://127.0.0.1:1/feedback/";
            try { Start("-langid ITA -fid F2", waitPage: false); }
            finally { FeedBackConst.apiFeedbackHtml5URL = good; }
            var error = Get<GPanel>(form, "pnlError");
            Wait(() => error.Visible);
            Assert.False(OnUi(() => Web.Visible || Get<GPanel>(form, "pnlLoading").Visible));
            // ITA gives the Italian reload label.
            Assert.Equal("Ricarica", Get<GButton>(form, "btnReload").Text);

            // The form keeps its own copy of the base URL, so that copy is corrected before
            // clicking reload.
            Ui(() => { Get<FeedbackParams>(form, "m_FeedbackParams").baseUrl = good; Get<GButton>(form, "btnReload").PerformClick(); });
            Wait(() => Web.Visible);
            Assert.False(OnUi(() => error.Visible));
            Assert.Contains("Feedback", Web.Text);
        }

        [Fact]
        public void PageCalls_AreAnsweredAndActedOn()
        {
            Start("-langid ENG -fid F3 -version 9.1 " + Keys);
            Page("WS_APP_GET_VERSION");
            // Replies reach the page through Document.Invoked; the last entry answers this call.
            var call = Web.Document.Invoked.Last();
            Assert.Equal("WSAppInvoke", call.Key);
            var reply = JObject.Parse((string)call.Value[0]);
            // The reply echoes session_id and operationName; version comes from -version and
            // client_sign from the second argument of WSClientFunction.
            Assert.Equal(("s1", "op", "win", "9.1", "DEV"), ((string)reply["session_id"], (string)reply["operationName"], (string)reply["result"]["platform"], (string)reply["result"]["version"], (string)reply["result"]["client_sign"]));

            // The loading panel stays up until the page reports WS_APP_READY.
            Assert.True(Get<GPanel>(form, "pnlLoading").Visible);
            Page("WS_APP_READY");
            Assert.False(Get<GPanel>(form, "pnlLoading").Visible);
            Page("WS_APP_OPEN_URL", new { url = "http://example.org/help" });
            // The opened URL is written to Opener.Urls followed by a newline.
            Wait(() => File.Exists(Opener.Urls) && File.ReadAllText(Opener.Urls) == "http://example.org/help\n");
            // GET_VERSION, READY and OPEN_URL each got one reply.
            Assert.Equal(3, Web.Document.Invoked.Count);
            int opens = trace.Count(l => l.Contains("OpenUrl"));
            // OPEN_URL without a url is still answered, making four replies, but opens nothing and
            // writes no new OpenUrl trace line.
            Page("WS_APP_OPEN_URL");
            Assert.Equal(4, Web.Document.Invoked.Count);
            Assert.Equal(opens, trace.Count(l => l.Contains("OpenUrl")));

            Page("WS_APP_CLOSE_WINDOW");
            Assert.True(Ended(3000));
        }

        [Fact]
        public void Submit_UploadsTheLogsAndLinksThem_ClosingMeanwhileOnlyHides()
        {
            Start("-langid ENG -fid F4 -pid 42 -version 9.1 " + Keys);
            var copies = TempCopies();
            string relateId = NewRecord();
            // Submit and close in one UI turn, so the close arrives while the upload is running.
            Ui(() => { Page("WS_APP_SUBMIT", new { relate_id = relateId }); form.Close(); });
            // A close during an upload only hides the window; the app keeps running until the
            // upload ends, within 15 seconds.
            Assert.False(form.Visible);
            Assert.False(Ended(0));
            Assert.True(Ended(15000));

            // The server keeps one JSON file per relate_id under relate, holding the linked
            // log_url.
            var relate = JObject.Parse(File.ReadAllText(Path.Combine(server.DataDir, "relate", relateId + ".json")));
            string logUrl = (string)relate["log_url"];
            Assert.StartsWith("https://feedback-logs.oss-us-west-1.aliyuncs.com/feedback/", logUrl);
            // Maps the log URL back to local storage: bucket folder feedback-logs, then the object
            // key from feedback/ on.
            string zip = Path.Combine(OssClient.LocalRoot, "feedback-logs", logUrl.Substring(logUrl.IndexOf("/feedback/") + 1));
            using (var archive = ZipFile.OpenRead(zip))
            {
                Assert.Contains(archive.Entries, e => e.Name == "feedback.log");
            }
            // The temporary copy made for zipping is gone afterwards.
            Assert.Equal(copies, TempCopies());
        }

        [Fact]
        public void LogUpload_WithoutItsFolderFailsAndLeavesNoCopy()
        {
            // Sets the signing secret directly, since no Program.Main runs in this test.
            Program.access_secret = "demo-key-secret";
            var copies = TempCopies();
            var missing = new FeedbackLogUploaderParams { access_key_id = "demo-key-id", pid = 42, pver = "9.1", relate_id = "r1", attachmentPath = Path.Combine(server.DataDir, "missing") };
            // A missing attachment folder makes Call return false without throwing.
            Assert.False(new FeedbackLogUploader().Call(missing));
            Assert.Equal(copies, TempCopies());
        }

        [Fact]
        public void ExitRules_FinishedUploadWaitsForCloseOrBackground_BackgroundWithNothingSubmittedEndsAtOnce()
        {
            Start("-langid ENG -fid F5 " + Keys);
            string relateId = NewRecord();
            Page("WS_APP_SUBMIT", new { relate_id = relateId });
            Wait(() => File.Exists(Path.Combine(server.DataDir, "relate", relateId + ".json")));
            // After one finished upload the app does not end or hide by itself.
            Assert.False(Ended(2500));
            Assert.True(form.Visible);
            // Two more submits: the one that finishes first leaves the app waiting for the held one.
            string second = NewRecord(), third = NewRecord();
            // The upload for third blocks on held at its link step, so second finishes first.
            holdFor = third;
            Page("WS_APP_SUBMIT", new { relate_id = third });
            Page("WS_APP_SUBMIT", new { relate_id = second });
            // Three submits still leave the form subscribed to SubmitCompleted exactly once.
            var handlers = ((Delegate)typeof(FeedBackMgr).GetField("SubmitCompleted", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(FeedBackMgr.Instance)).GetInvocationList();
            Assert.Single(handlers, h => h.Target == form);
            Wait(() => File.Exists(Path.Combine(server.DataDir, "relate", second + ".json")));
            // Message 3024 while third is still held leaves the app running; it ends only after
            // held is released and that upload completes.
            Ui(() => Win32NativeMethods.SendMessage(new HandleRef(null, form.Handle), 3024, IntPtr.Zero, IntPtr.Zero));
            Assert.False(Ended(2500));
            held.Set();
            Assert.True(Ended(3000));

            // A fresh run with nothing submitted ends straight away on message 3024.
            Start("-langid ENG -fid F6");
            Ui(() => Win32NativeMethods.SendMessage(new HandleRef(null, form.Handle), 3024, IntPtr.Zero, IntPtr.Zero));
            Assert.True(Ended(2000));
        }

        [Fact]
        public void HostWindow_GetsTheHandleOnLoad()
        {
            Start("-langid ENG -fid F7", withHost: true);
            // On load the form sends message 2036 to the -hWnd window with its own handle as
            // WParam.
            Assert.Contains(host.Got, m => m.Msg == 2036 && m.WParam == form.Handle);
        }

        [Fact]
        public void FeedBackMgr_InitLoadsFormAndCredentials_TicketGoesUpWithItsAttachmentOrWithoutLogs_NoTokenFails()
        {
            // Sets Program's statics directly, since Main does not run here.
            Program.lang = "JPN"; Program.pid = 42; Program.version = "9.1"; Program.clientSign = "DEV";
            Program.appKey = "demo-app-key"; Program.secrect = "demo-app-secret";
            var mgr = FeedBackMgr.Instance;
            DynamicForm dynamic = null;
            var got = new ManualResetEvent(false);
            // Init answers through the callback; the event bounds the wait to 10 seconds.
            mgr.Init((s, e) => { dynamic = ((DynamicFormEventArgs)e).DynamicFormData; got.Set(); });
            Assert.True(got.WaitOne(10000));
            // The form id and the language-specific field title come from the local server's
            // reply.
            Assert.Equal(142, dynamic.data.ticket_form_id);
            Assert.Equal("Description (jp)", dynamic.data.custom_fields[1].title);
            // Init also obtained a valid access token.
            Assert.True(mgr.ChekAccessTockenValid());

            AliSTSInfo sts = null;
            got.Reset();
            mgr.GetAliCredentialInfo("rw", (s, e) => { sts = ((AliSTSEventArgs)e).STSInfo; got.Set(); });
            Assert.True(got.WaitOne(10000));
            Assert.Equal("support-attachments", sts.data.bucket);

            string logs = Path.Combine(server.DataDir, "userlogs");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "app.log"), "trace");
            // With Attachment on, the folder's logs are uploaded; the ticket's first attachment
            // key names the stored object.
            mgr.Attachment = true;
            mgr.AttachmentPath = logs;
            bool ok = false;
            got.Reset();
            mgr.SubmitTicketData(mgr.CreateTicket("Crash", "It crashes", "a@b.c"), (s, e) => { ok = ((SubmitTicketEventArgs)e).Success; got.Set(); });
            Assert.True(got.WaitOne(10000));
            Assert.True(ok);
            // The newest file under tickets is the ticket just submitted.
            var ticket = JObject.Parse(File.ReadAllText(Directory.GetFiles(Path.Combine(server.DataDir, "tickets")).OrderBy(File.GetLastWriteTimeUtc).Last()));
            Assert.Equal(("Crash", 42, "9.1"), ((string)ticket["title"], (int)ticket["product_id"], (string)ticket["product_version"]));
            Assert.True(File.Exists(Path.Combine(OssClient.LocalRoot, "support-attachments", (string)ticket["attachments"][0]["key"])));
            // The source log stays in place after upload.
            Assert.True(File.Exists(Path.Combine(logs, "app.log")));

            // An empty log folder gives a ticket with no attachments that still submits.
            mgr.AttachmentPath = Directory.CreateDirectory(Path.Combine(server.DataDir, "nologs")).FullName;
            got.Reset();
            mgr.SubmitTicketData(mgr.CreateTicket("Crash", "No logs", "a@b.c"), (s, e) => { ok = ((SubmitTicketEventArgs)e).Success; got.Set(); });
            Assert.True(got.WaitOne(10000));
            Assert.True(ok);
            ticket = JObject.Parse(File.ReadAllText(Directory.GetFiles(Path.Combine(server.DataDir, "tickets")).OrderBy(File.GetLastWriteTimeUtc).Last()));
            Assert.Equal(("No logs", 0), ((string)ticket["content"], ticket["attachments"].Count()));

            // A refused first token request leaves no valid token and no ticket; the refresh timer gets one.
            var fresh = (FeedBackMgr)Activator.CreateInstance(typeof(FeedBackMgr), true);
            // The private constructor gives an instance apart from the shared one; the wrong
            // secret makes its token request fail.
            Program.secrect = "wrong";
            got.Reset();
            fresh.GetUserAccessToken("", (s, e) => got.Set());
            Assert.True(got.WaitOne(10000));
            Assert.False(fresh.ChekAccessTockenValid());
            got.Reset();
            fresh.SubmitTicketData(fresh.CreateTicket("Crash", "No token", "a@b.c"), (s, e) => { ok = ((SubmitTicketEventArgs)e).Success; got.Set(); });
            Assert.True(got.WaitOne(10000));
            // Without a token the submit reports failure through the callback instead of throwing.
            Assert.False(ok);
            var field = typeof(FeedBackMgr).GetField("userTokenInfo", BindingFlags.NonPublic | BindingFlags.Instance);
            // A 401 reply with null data also counts as no valid token.
            field.SetValue(fresh, JsonConvert.DeserializeObject<UserTokenInfo>("{\"code\":401,\"msg\":\"invalid client\",\"data\":null}"));
            Assert.False(fresh.ChekAccessTockenValid());
            // With the right secret back, firing the refresh timer at once, due time 0, brings a
            // valid token.
            Program.secrect = "demo-app-secret";
            ((System.Threading.Timer)typeof(FeedBackMgr).GetField("refreshTocken", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fresh)).Change(0, Timeout.Infinite);
            Wait(() => fresh.ChekAccessTockenValid());

            // A token time 7201 seconds ago, just past two hours, makes the token invalid.
            typeof(FeedBackMgr).GetField("GetAccess_tokenTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mgr, (long)Environment.TickCount - 7201 * 1000L);
            Assert.False(mgr.ChekAccessTockenValid());
        }

        [Fact]
        public void TokenTask_GetsATokenForTheRightSecretOnly()
        {
            Program.appKey = "demo-app-key";
            Program.secrect = "demo-app-secret";
            var task = new TokenTask("42", "DEV");
            // The assertion right after shows the token is there once Start(true) returns.
            task.Start(true);
            // 32 characters is the token length the local server issues.
            Assert.Equal(32, task.Token.data.access_token.Length);

            Program.secrect = "wrong";
            task = new TokenTask("42", "DEV");
            task.Start(true);
            // A refused secret leaves Token null.
            Assert.Null(task.Token);
        }

        [Fact]
        public void Signature_ServerTakesTheSignedRequestAndRefusesAChangedOne()
        {
            Program.access_secret = "demo-key-secret";
            var request = new GetSTSParams { access_key_id = "demo-key-id", pid = 42, pver = "9.1" };
            // ToString gives the signed JSON body.
            var body = JObject.Parse(request.ToString());
            string url = FeedBackConst.apiGetFeedbackAliCredentialURL;
            using (var web = new WebClient())
            {
                Assert.Equal(0, (int)JObject.Parse(web.UploadString(url, body.ToString()))["code"]);
                // Changing pid after signing makes the server answer 403 Forbidden, so the
                // signature covers pid.
                body["pid"] = 43;
                var refused = Assert.Throws<WebException>(() => web.UploadString(url, body.ToString()));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
            }
        }

        [Fact]
        public void LanguageMapping_ThreeLetterIdsGivePageCodes_UnknownGivesEn()
        {
            var p = new FeedbackParams { baseUrl = "http://h/f/", fid = "1", theme = "t" };
            // Three-letter ids map to page codes, and an unknown id falls back to en.
            foreach (var (id, code) in new[] { ("JPN", "ja"), ("CHT", "zh-TW"), ("BAR", "br"), ("XYZ", "en") })
            {
                Program.lang = id;
                Assert.StartsWith("http://h/f/?fid=1&embed=desktop&lang=" + code + "&theme=t&source=", p.BuildFeedbackURL());
            }
        }
    }
}

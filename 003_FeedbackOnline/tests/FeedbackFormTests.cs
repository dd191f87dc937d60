/*
 * Runs the FeedbackOnline chat window as its Main would, on a dedicated STA thread. A hidden
 * main-app window's handle is passed as /msgHanle, so the form can report itself and receive
 * control messages. A class fixture starts one local server for the class, which logs every
 * chat-page request to chat.txt; the tests read that log to see the query the form sent. Before
 * each start the chat URL is written into the configuration already held in memory. The tests then
 * drive the form through page actions, window messages and private fields.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using FeedbackOnline;
using SymeLio.Tests;
using WUL.Ctrls;
using WUL.Engine;
using WUL.Forms;
using Xunit;

namespace FeedbackOnline.Tests
{
    /// <summary>The main application's window: keeps the chat window's handle that message 2024 brings.</summary>
    class MainApp : NativeWindow
    {
        /// <summary>
        /// Zero until the form sends Fb_Window_Handle; Start polls it from the test thread.
        /// </summary>
        public IntPtr Chat;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == FeedbackConst.Fb_Window_Handle) Chat = m.WParam;
            base.WndProc(ref m);
        }
    }

    /// <summary>The stand-in chat page on a free loopback port, stopped after the tests.</summary>
    public class ChatServer : IDisposable
    {
        public readonly StubServer.Server Server = StubServer.Server.Start();

        public void Dispose() => Server.Dispose();
    }

    /// <summary>Runs FeedbackForm as Program.Main does, on its own UI thread, against the stand-in chat page.</summary>
    public class FeedbackFormTests : IDisposable, IClassFixture<ChatServer>
    {
        /// <summary>
        /// Static and added once in the static constructor, so test instances do not stack
        /// listeners; its last lines appear when a wait times out.
        /// </summary>
        static readonly Lines trace = new Lines();
        readonly StubServer.Server server;
        readonly string chatLog;
        FeedbackForm form;
        MainApp app;
        Thread ui;

        class Lines : TraceListener
        {
            public readonly System.Collections.Concurrent.ConcurrentQueue<string> All = new System.Collections.Concurrent.ConcurrentQueue<string>();
            public override void Write(string s) { }
            public override void WriteLine(string s) { All.Enqueue(s); }
        }

        static FeedbackFormTests()
        {
            Trace.Listeners.Add(trace);
            _ = Opener.Urls;
        }

        public FeedbackFormTests(ChatServer chat)
        {
            server = chat.Server;
            chatLog = Path.Combine(server.DataDir, "chat.txt");
        }

        /// <summary>The test host's configuration gets the program's setting. Mono reads it once and keeps it (its
        /// RefreshSection does nothing), so the kept copy is changed.</summary>
        static void SetChatUrl(string url)
        {
            // Reaches the private configSystem and its Configuration to change AppSettings in
            // memory; nothing is saved to disk.
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var config = (System.Configuration.Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            config.AppSettings.Settings.Remove("chatUrl");
            config.AppSettings.Settings.Add("chatUrl", url);
        }

        void Start(params string[] args)
        {
            // botkey=t is a query the server accepts; a later test swaps in nokey=1 to make a load
            // fail.
            SetChatUrl(server.BaseUrl + "/crm-chatbot/?botkey=t");
            Exception error = null;
            ui = new Thread(() =>
            {
                try
                {
                    app = new MainApp();
                    app.CreateHandle(new CreateParams { Caption = "main app" });
                    SkinEngine.ChangeSkin("Light");
                    // The main window's handle is always appended as /msgHanle.
                    form = new FeedbackForm(args.Concat(new[] { "/msgHanle", app.Handle.ToString() }).ToArray());
                    // Returns when the form closes; the main window is then destroyed on the
                    // thread that made it.
                    Application.Run(form);
                    app.DestroyHandle();
                }
                catch (Exception e)
                {
                    // Keeps the error so the test thread can report it instead of timing out.
                    error = e;
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Shown: the window has sent its handle to the main application.
            Until(() => error != null || app?.Chat != null && app.Chat != IntPtr.Zero);
            Assert.Null(error);
        }

        public void Dispose()
        {
            // BeginInvoke because Dispose runs off the UI thread; Join then gives that thread 10
            // seconds.
            if (form != null && !form.IsDisposed) form.BeginInvoke((MethodInvoker)form.Close);
            ui?.Join(10000);
        }

        T Field<T>(string name) => (T)typeof(FeedbackForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        GMBWebBrowser Web => Field<GMBWebBrowser>("webView");

        /// <summary>
        /// These page calls pass only the JSON, with no second argument.
        /// </summary>
        void Page(string action) => ((JsCallManager)Web.ObjectForScripting).WSClientFunction("{\"action\":\"" + action + "\",\"session_id\":\"s1\"}");

        /// <summary>
        /// SendMessage waits until the form has handled the message, so its effects can be checked
        /// right after.
        /// </summary>
        void Send(int msg, int wParam = 0) => Win32NativeMethods.SendMessage(new HandleRef(null, app.Chat), msg, new IntPtr(wParam), IntPtr.Zero);

        string[] Requests() => File.Exists(chatLog) ? File.ReadAllLines(chatLog) : new string[0];

        static void Until(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                // On timeout the message carries the last 12 trace lines.
                Assert.True(watch.ElapsedMilliseconds < 8000, "timed out: " + string.Join("\n", trace.All.Skip(trace.All.Count - 12)));
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void Start_NoArgumentsNoWindow_ElseLowerRightRegisteredAndNavigated()
        {
            // Main with no arguments opens no window at all.
            typeof(FeedbackForm).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            Assert.Empty(Application.OpenForms.Cast<Form>());

            Start("/userName", "Ann & Bo", "/uid", "u1", "/pid", "7");
            Assert.Equal(form.Handle, app.Chat);
            var area = Screen.GetWorkingArea(form);
            // The window sits in the lower-right corner of its screen's working area.
            Assert.Equal(new Point(area.Right, area.Bottom), new Point(form.Right, form.Bottom));
            // The name is URL-encoded, + for space and %26 for &, and langId defaults to 1.
            Until(() => Requests().Any(r => r.Contains("user_name=Ann+%26+Bo&") && r.Contains("uid=u1") && r.EndsWith("langId=1")));
        }

        [Fact]
        public void PageLoad_OverlayUntilInit_FailedNavigationShowsErrorText()
        {
            Start("/uid", "u2", "/errString", "No network");
            var loading = Field<GPanel>("pnlLoading");
            Until(() => Web.Url != null);
            // The loading overlay stays until the page sends init.
            Assert.True(loading.Visible);
            Page("init");
            Until(() => !loading.Visible);
            Assert.False(Field<GPanel>("pnlError").Visible);

            // nokey=1 makes the server reject the page, so the reload on the show message fails.
            typeof(FeedbackForm).GetField("baseUrl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, server.BaseUrl + "/crm-chatbot/?nokey=1");
            Send(FeedbackConst.Fb_Show_Feedback_Handle);
            Until(() => Field<GPanel>("pnlError").Visible);
            Assert.False(Web.Visible);
            // The error label shows the /errString text.
            Assert.Equal("No network", Field<GLabel>("lbInfo").Text);

            typeof(FeedbackForm).GetField("baseUrl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, server.BaseUrl + "/crm-chatbot/?botkey=t");
            Send(FeedbackConst.Fb_Show_Feedback_Handle);
            Until(() => Web.Visible && !Field<GPanel>("pnlError").Visible);
        }

        [Fact]
        public void PageCalls_AnsweredThroughWSAppInvoke_HideAndClose()
        {
            Start("/clientSign", "sig7");
            Page("WS_APP_GET_VERSION");
            var reply = Web.Document.Invoked.Last();
            Assert.Equal("WSAppInvoke", reply.Key);
            Assert.Contains("\"result\":{\"platform\":\"win\",\"version\":\"" + Application.ProductVersion + "\",\"client_sign\":\"sig7\"}", (string)reply.Value[0]);
            Page("hide");
            Until(() => !form.Visible);
            Assert.Contains("\"action\":\"hide\"", (string)Web.Document.Invoked.Last().Value[0]);
            Page("close");
            Until(() => form.IsDisposed);
        }

        [Fact]
        public void MainAppMessages_HideShowResetClose()
        {
            Start("/uid", "u4", "/theme", "light");
            Until(() => Requests().Any(r => r.Contains("uid=u4")));
            Send(FeedbackConst.Fb_Hide_Feedback_Handle);
            Until(() => !form.Visible);
            int before = Requests().Length;
            Send(FeedbackConst.Fb_Show_Feedback_Handle);
            // Showing again reloads the page exactly once.
            Until(() => form.Visible && Requests().Length == before + 1);
            Assert.Equal(new Point(SystemInformation.WorkingArea.Right, SystemInformation.WorkingArea.Bottom), new Point(form.Right, form.Bottom));
            var cfg = Path.Combine(Path.GetTempPath(), "4242.cfg");
            // The reset message's wParam names a temp file, 4242.cfg here, with new arguments;
            // deleting it once SendMessage returns is fine because the form has read it.
            File.WriteAllText(cfg, "/userName Bo /email bo@example.org /clientSign s9 /uid u5 /pid 9 /theme dark");
            Send(FeedbackConst.Fb_Reset_Feedback_Handle, 4242);
            File.Delete(cfg);
            // pver is empty since none was given, and clientSign is sent as did.
            Until(() => Requests().Last().Contains("user_name=Bo&email=bo%40example.org&pver=&did=s9&pid=9&theme=dark&uid=u5&langId=1"));
            Send(FeedbackConst.Fb_Close_Feedback_Handle);
            Until(() => form.IsDisposed);
        }

        [Fact]
        public void MainProcessWatch_ClosesSoonAfterProcessEnds()
        {
            // As in real use, the main application is no child of this process: a shell starts and reaps it.
            var shell = Process.Start(new ProcessStartInfo("sh", "-c \"sleep 30 >/dev/null & echo $!; wait\"") { RedirectStandardOutput = true, UseShellExecute = false });
            // The shell printed the pid of a background sleep; kill ends it while the shell waits.
            string main = shell.StandardOutput.ReadLine();
            Start("/procId", main);
            // The form stays open while the process lives.
            Thread.Sleep(1500);
            Assert.False(form.IsDisposed);
            Process.Start("kill", main).WaitForExit();
            shell.WaitForExit();
            var watch = Stopwatch.StartNew();
            Until(() => form.IsDisposed);
            // The form must close within 2.5 seconds of the process ending.
            Assert.True(watch.ElapsedMilliseconds < 2500);
        }

        [Fact]
        public void NewWindow_CancelledAndOpenedOutside()
        {
            Start();
            var request = new WebBrowserNewWindow2EventArgs("example.org/help");
            Web.OnNewWindow2(request);
            Assert.True(request.Cancel);
            Until(() => Opener.Got("http://example.org/help"));
        }

        [Fact]
        public void RegionMonitor_TrueOnNonWhite_FalseAfterTimeOut()
        {
            Start();
            var results = new System.Collections.Concurrent.BlockingCollection<bool>();
            // The loading overlay (grey) covers the window until the page says init.
            new WindowRegionMonitor(form.Handle, new Rectangle(150, 150, 40, 40), 100, 5000, results.Add).Start();
            // Checks a 40-pixel square at 150,150 every 100 ms for up to 5 seconds; the callback
            // gets true once a non-white pixel shows.
            Assert.True(results.TryTake(out bool found, 8000) && found);
            Page("init");
            Until(() => !Field<GPanel>("pnlLoading").Visible);
            // The page's text stays near the top: the rest of the browser is white.
            new WindowRegionMonitor(form.Handle, new Rectangle(150, 450, 40, 40), 100, 600, results.Add).Start();
            // With a 600 ms limit over white, the callback gets false.
            Assert.True(results.TryTake(out found, 8000) && !found);
            // Ticks that overlap a slow callback report once.
            new WindowRegionMonitor(form.Handle, new Rectangle(150, 450, 40, 40), 10, 50, r => { results.Add(r); Thread.Sleep(300); }).Start();
            // A 10 ms interval with a 300 ms callback still yields a single result.
            Thread.Sleep(1500);
            Assert.Single(results);
        }

        [Fact]
        public void Reset_NoFileNoChange_ThemeDarkIsDefaultElseLight()
        {
            var skin = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Skin");
            // Remembers whether the Skin folder is created here, so finally removes only that one.
            bool made = !Directory.Exists(skin);
            Directory.CreateDirectory(skin);
            try
            {
                Start("/uid", "u8");
                Until(() => Requests().Any(r => r.Contains("uid=u8")));
                int before = Requests().Length;
                // No 4243.cfg exists, so the reset sends no new request.
                Send(FeedbackConst.Fb_Reset_Feedback_Handle, 4243);
                Thread.Sleep(500);
                Assert.Equal(before, Requests().Length);
                foreach (var theme in new[] { "dark", "Dark", "" })
                {
                    var cfg = Path.Combine(Path.GetTempPath(), "4243.cfg");
                    File.WriteAllText(cfg, "/theme " + theme);
                    Send(FeedbackConst.Fb_Reset_Feedback_Handle, 4243);
                    File.Delete(cfg);
                    // Only lower-case dark selects Default; Dark and empty both select Light.
                    Assert.Equal(Path.Combine(skin, theme == "dark" ? "Default" : "Light"), SkinEngine.SkinPath);
                }
            }
            finally
            {
                if (made) Directory.Delete(skin, true);
            }
        }

        [Fact]
        public void OpenUrl_EmptyIsFalse_SchemeAddedOnlyWhenMissing()
        {
            Assert.False(FeedbackForm.OpenUrl(""));
            Assert.True(FeedbackForm.OpenUrl("ftp://example.org/a"));
            Assert.True(FeedbackForm.OpenUrl("example.org/b"));
            Until(() => Opener.Got("ftp://example.org/a") && Opener.Got("http://example.org/b"));
        }
    }
}

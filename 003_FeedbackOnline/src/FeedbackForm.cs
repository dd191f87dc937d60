/*
 * Hosts a web chat page in a borderless browser form that another process drives through window
 * messages. The constructor reads command-line flags into fields, starts a one-second timer that
 * closes the form once the process given by /procId is gone, and navigates to the chat URL that
 * GetParam builds. After the form is shown, it sends its own handle to the host window from
 * /msgHanle. From then on, WndProc reacts to show, hide, close and reset messages. The page calls
 * back through JsCallManager events, and replies go back to it through CallJsInvoke.
 */
namespace FeedbackOnline
{
    using System;
    using System.Windows.Forms;
    using WUL.Ctrls;
    using WUL.Forms;
    using System.Drawing;
    using WMM.Common;
    using WUL.Engine;
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Timers;
    using System.Diagnostics;
    using System.Reflection;
    using Newtonsoft.Json;
    using System.Web;
    using System.Net;

    public partial class FeedbackForm : GHostForm
    {
        public const int HWND_TOP = 0;         //将窗体置于Z序的顶部。

        public const int HWND_BOTTOM = 1;      //将窗体置于Z序的底部。

        public const int HWND_TOPMOST = -1;    //将窗体置于所有非顶层窗体的上面；即使该窗体是非活动窗体，窗体也将保持顶级位置。

        public const int HWND_NOTOPMOST = -2;  //将窗体置于所有非顶层窗体(即在任何顶层窗口的后面)的顶部；如果该窗体已经是非顶层窗体则该标志不起作用。

        #region windows api

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        public static extern IntPtr SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint wFlags);


        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        public static extern bool GetWindowRect(IntPtr hWnd, out WindowRect lpRect); 
        #endregion

        private IntPtr msgHanle;

        private bool isClose = false;

        private System.Timers.Timer checkProcTimer;

        private int procId = 0;

        private GPanel pnlLoading;

        private string lang = "1";

        internal static string clientSign;

        /// <summary>
        /// Default chat address, replaced by the "chatUrl" app setting when that is set. It already
        /// carries a query string, so GetParam appends its fields with "&amp;".
        /// </summary>
        private string baseUrl = "https://chatbot.example/crm-chatbot/?botkey=<BOT_KEY>&bubble=false&embed=app&showHeader=false";

        /// <summary>
        /// Script object the page reaches through window.external; its events tell the form which
        /// actions the page has finished or wants answered.
        /// </summary>
        private JsCallManager jsCallMgr;

        /// <summary>
        /// Creates the loading overlay on first use and only shows or hides it after that. The
        /// spinner is centred once, from the panel size at creation; a 398×600 panel puts the 72×72
        /// image at (163, 264).
        /// </summary>
        private void ShowLoadingUI(bool doShow)
        {
            if(pnlLoading == null)
            {
                pnlLoading = new GPanel();
                pnlLoading.Parent = this;
                pnlLoading.Dock = DockStyle.Fill;

                GImage img = new GImage();
                img.Parent = pnlLoading;
                img.SkinName = "WebViewLoading";
                img.Size = new Size(72, 72);
                img.Location = new Point((pnlLoading.Width - img.Width) / 2, (pnlLoading.Height - img.Height) / 2);
            }

            if (doShow)
            {
                pnlLoading.Show();
            }
            else
            {
                pnlLoading.Hide();
            }
        }

        public FeedbackForm()
        {
            this.InitializeComponent();
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            // App.config "chatUrl" points the chat page elsewhere; empty keeps the address above.
            var chatUrl = System.Configuration.ConfigurationManager.AppSettings["chatUrl"];
            if (!string.IsNullOrEmpty(chatUrl))
            {
                baseUrl = chatUrl;
            }
        }

        /// <summary>
        /// Each flag takes the token after it as its value, and a later repeat of a flag overwrites
        /// the earlier one. Unknown tokens, including the values themselves, are ignored. A flag
        /// given as the last token has no value: the flags wrapped in try log the index error, and
        /// the others let it escape the constructor.
        /// </summary>
        public FeedbackForm(string[] args):this()
        {
            this.pnlError.Visible = false;
            for(int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                switch (arg)
                {
                    case "/userName":
                        try
                        {
                            this.userName = args[i + 1];
                            Loger.WriteLine("userName " + this.userName);
                        }
                        catch (Exception ex)
                        {
                            Loger.WriteLine("Get userName error " + ex.Message);
                        }
                        break;
                    case "/lang":
                        try
                        {
                            this.lang = args[i + 1];
                            Loger.WriteLine("lang " + lang);
                        }
                        catch (Exception ex)
                        {
                            Loger.WriteLine("Get userName error " + ex.Message);
                        }
                        break;
                    case "/title":
                        try
                        {
                            this.Text = args[i + 1];
                            Loger.WriteLine("title " + this.userName);
                        }
                        catch (Exception ex)
                        {
                            Loger.WriteLine("Get title error " + ex.Message);
                        }
                        break;
                    case "/email":
                        try
                        {
                            this.email = args[i + 1];
                            Loger.WriteLine("email " + this.email);
                        }
                        catch (Exception ex)
                        {
                            Loger.WriteLine("Get email error " + ex.Message);
                        }
                        break;
                    case "/clientSign":
                        try
                        {
                            clientSign = args[i + 1];
                            Loger.WriteLine("clientSign " + clientSign);
                        }
                        catch (Exception ex)
                        {
                            Loger.WriteLine("Get clientSign error " + ex.Message);
                        }
                        break;
                    case "/msgHanle":
                        string sHandle = args[i + 1];
                        try
                        {
                            msgHanle = new IntPtr(int.Parse(sHandle));
                        }
                        catch (Exception)
                        {
                            msgHanle = IntPtr.Zero;
                        }
                        Loger.WriteLine("msgHandle " + msgHanle);
                        break;
                    case "/procId":
                        // A missing or non-numeric id leaves procId at 0, which turns the timer
                        // check below into a no-op, so the form then stays open on its own.
                        int.TryParse(args[i + 1], out procId);
                        Loger.WriteLine("MainForm Process Id " + procId);
                        break;
                    case "/pver":
                        pver = args[i + 1];
                        Loger.WriteLine("pver ：" + pver);
                        break;
                    case "/uid":
                        uid = args[i + 1];
                        Loger.WriteLine("uid " + uid);
                        break;
                    case "/pid":
                        pid = args[i + 1];
                        Loger.WriteLine("pid " + pid);
                        break;
                    case "/theme":
                        theme = args[i + 1];
                        Loger.WriteLine("theme " + theme);
                        break;
                    case "/errString":
                        errString = args[i + 1];
                        Loger.WriteLine("errString " + errString);
                        break;
                    default:
                        break;
                }
            }


            checkProcTimer = new System.Timers.Timer(1000);
            // Elapsed runs on a thread-pool thread, so the close is marshalled to the UI thread.
            // GetProcessById throws once no process has the id; the timer is stopped first so only
            // one close is queued.
            checkProcTimer.Elapsed += (s, e) => {
                if (procId == 0) return;
                try
                {
                    Process proc = Process.GetProcessById(procId);
                    // An open handle lets the next look-up find the process even after it exits.
                    proc.Dispose();
                }
                catch
                {
                    this.checkProcTimer.Enabled = false;
                    SafeBeginInvoke(new MethodInvoker(() =>
                    {
                        isClose = true;
                        Loger.WriteLine("release feedback form ");
                        Close();
                    }));
                }
            };
            checkProcTimer.Start();

            // The error panel's label shows the /errString text, or stays empty if none was
            // passed.
            this.lbInfo.Text = errString;

            this.Init();
        }

        protected override void OnLoadLanguage(EventArgs e)
        {
            base.OnLoadLanguage(e);
        }


        private WUL.Ctrls.GPanel pnlError;
        private WUL.Ctrls.GImage gImage1;
        private WUL.Ctrls.GLabel lbInfo;
        private string email;
        private string userName;
        private string errString;
        private string pver;
        private string pid;
        private string uid;
        private string theme;
        private bool isLoaded;

        /// <summary>
        /// Browser features are set before the first Navigate, and the script object and event
        /// handlers are wired before it too, so the page can call back from its first script.
        /// </summary>
        private void Init()
        {
            this.ShowInTaskbar = false;

            WebBrowserHelper.SetWebBrowserFeatures(WebBrowserHelper.GetBrowserVersion());

            string url = GetParam();
            Loger.WriteLine("feedback online url : " + url);
            jsCallMgr = new JsCallManager();
            jsCallMgr.DoneJsCall += new StepChanged(jsCallMgr_DoneJsCall);
            jsCallMgr.ResponseJsCall += new StepChanged(jsCallMgr_ResponseJsCall);
            webView.ObjectForScripting = jsCallMgr;
            webView.ScriptErrorsSuppressed = true;

            webView.IsWebBrowserContextMenuEnabled = false;
            webView.WebBrowserShortcutsEnabled = false;

            webView.NavigateError += new WebBrowserNavigateErrorEventHandler(WebView_NavigateError);
            webView.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webView_DocumentCompleted);
            webView.Navigated += new WebBrowserNavigatedEventHandler(webView_Navigated);


            // 设置后续 Js 函数调用的前缀
            webView.ObjectForScriptingPrefix = "external";

            webView.Navigate(url);
        }

        private void webView_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            Loger.WriteLine("Navigated ");
        }

        /// <summary>
        /// Any navigation failure swaps the web view for the error panel. A later show or reset
        /// switches it back before it navigates again.
        /// </summary>
        private void WebView_NavigateError(object sender, WebBrowserNavigateErrorEventArgs e)
        {
            Loger.WriteLine($"error: {e.StatusCode},{e.Reason}");
            webView.Visible = false;
            this.pnlError.Visible = true;
            this.ShowLoadingUI(false);

        }

        private void webView_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            Loger.WriteLine("DocumentCompleted");

        }

        /// <summary>
        /// Places the form at the lower-right of the work area of its monitor, offset by the far
        /// edges of the rectangle ClientToWindow returns. The overlay shows until the page reports
        /// "init". isLoaded is set here already, so CallJsInvoke can run before the page has
        /// signalled.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            Font = new Font(Font.FontFamily, 9);
            isLoaded = true;

            var bd = ClientToWindow(ClientRectangle);

            var moniterWorkArea = Screen.GetWorkingArea(this);

            var xx = moniterWorkArea.Right - bd.Right;
            var yy = moniterWorkArea.Bottom - bd.Bottom;
            Location = new Point(xx, yy);

            this.ShowLoadingUI(true);
        }

        /// <summary>
        /// The host learns this form's window handle from the WParam of the Fb_Window_Handle
        /// message. It needs that handle to send the show, hide, close and reset messages handled
        /// in WndProc. SendMessage blocks until the host has processed the message.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            Trace.WriteLine(string.Format("send message to handle: {0}, msg: {1}, myHandle: {2}", msgHanle, FeedbackConst.Fb_Window_Handle, this.Handle));

            Win32NativeMethods.SendMessage(
                new System.Runtime.InteropServices.HandleRef(null, msgHanle),
                FeedbackConst.Fb_Window_Handle, this.Handle, IntPtr.Zero);

            this.TopMost = true;

        }

        /// <summary>
        /// Default processing runs first, then the custom messages. Show, hide and close are queued
        /// through SafeBeginInvoke, while reset runs inline. Any exception is logged and swallowed,
        /// so a bad message never stops the message loop.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            try
            {
                base.WndProc(ref m);

                switch (m.Msg)
                {
                    case FeedbackConst.Fb_Show_Feedback_Handle:
                        // Each show reloads the page with the current field values and moves the
                        // form back to the lower-right corner, even if it was already visible.
                        SafeBeginInvoke(new MethodInvoker(() =>
                        {
                            Loger.WriteLine("Feedback Form show");
                            string url = GetParam();
                            webView.Visible = true;
                            this.pnlError.Visible = false;
                            webView.Navigate(url);
                            // Lower-right corner of the work area of the monitor this form is on.
                            var workArea = Screen.GetWorkingArea(this);
                            Location = new Point(workArea.Right - Width, workArea.Bottom - Height);
                            if (this.WindowState == FormWindowState.Minimized)
                            {
                                this.WindowState = FormWindowState.Normal;
                            }
                            Show();
                            BringToFront();
                        }));
                        break;
                    case FeedbackConst.Fb_Hide_Feedback_Handle:
                        SafeBeginInvoke(new MethodInvoker(() =>
                        {
                            Loger.WriteLine("Feedback Form hide");
                            Hide();
                        }));
                        break;
                    case FeedbackConst.Fb_Close_Feedback_Handle:
                        SafeBeginInvoke(new MethodInvoker(() =>
                        {
                            Loger.WriteLine("Feedback Form close");
                            Close();
                        }));
                        break;
                    // The WParam number names a file in the temp folder; WParam 1234 reads
                    // "%TEMP%\1234.cfg". Tokens are split on single spaces, so a value containing
                    // a space keeps only its first word. Only userName, email, clientSign, uid,
                    // pid and theme can change here, and the page reloads only when the file
                    // exists.
                    case FeedbackConst.Fb_Reset_Feedback_Handle:
                        Loger.WriteLine("reset feedback info");
                        var cfgFilePath = Path.Combine(Path.GetTempPath(), m.WParam.ToString() + ".cfg");
                        if (File.Exists(cfgFilePath))
                        {
                            string str_Cmd = File.ReadAllText(cfgFilePath);
                            var cfgArgs = str_Cmd.Split(' ');
                            for (int i = 0; i < cfgArgs.Length; ++i)
                            {
                                string arg = cfgArgs[i];
                                switch (arg)
                                {
                                    case "/userName":
                                        try
                                        {
                                            userName = cfgArgs[i + 1];
                                            Loger.WriteLine("reset userName " + userName);
                                        }
                                        catch (Exception ex)
                                        {
                                            Loger.WriteLine("reset userName error " + ex.Message);
                                        }
                                        break;
                                    case "/email":
                                        try
                                        {
                                            email = cfgArgs[i + 1];
                                            Loger.WriteLine("reset email " + email);
                                        }
                                        catch (Exception ex)
                                        {
                                            Loger.WriteLine("reset email error " + ex.Message);
                                        }
                                        break;
                                    case "/clientSign":
                                        try
                                        {
                                            clientSign = cfgArgs[i + 1];
                                            Loger.WriteLine("reset clientSign " + clientSign);
                                        }
                                        catch (Exception ex)
                                        {
                                            Loger.WriteLine("reset clientSign error " + ex.Message);
                                        }
                                        break;
                                    case "/uid":
                                        try
                                        {
                                            uid = cfgArgs[i + 1];
                                            Loger.WriteLine("uid " + uid);
                                        }
                                        catch (Exception ex)
                                        {
                                            Loger.WriteLine("reset uid error " + ex.Message);
                                        }
                                        break;
                                    case "/pid":
                                        try
                                        {
                                            pid = cfgArgs[i + 1];
                                            Loger.WriteLine("pid " + pid);
                                        }
                                        catch (Exception ex)
                                        {
                                            Loger.WriteLine("reset pid error " + ex.Message);
                                        }
                                        break;
                                    case "/theme":
                                        try
                                        {
                                            theme = cfgArgs[i + 1];
                                            // Only "dark" selects the "Default" skin folder; any
                                            // other theme, or none, selects "Light".
                                            string skinText = "Light";
                                            if (!string.IsNullOrEmpty(theme))
                                            {
                                                if (theme == "dark")
                                                {
                                                    skinText = "Default";
                                                }
                                            }
                                            this.ChangeSkin(skinText);
                                            Loger.WriteLine("theme " + theme);
                                        }
                                        catch (Exception ex)
                                        {
                                            Loger.WriteLine("reset theme error " + ex.Message);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            string url = GetParam();
                            webView.Visible = true;
                            this.pnlError.Visible = false;
                            webView.Navigate(url);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Does nothing if the Skin folder next to the executable is missing. Otherwise it loads
        /// every skin from the chosen subfolder while window drawing is locked. The finally block
        /// unlocks drawing and puts back the size from before, even when loading throws.
        /// </summary>
        private void ChangeSkin(string skinText)
        {
            var backupSize = this.Size;
            var skinPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Skin");
            if (!Directory.Exists(skinPath))
            {
                return;
            }

            skinPath = Path.Combine(skinPath, skinText);
            Win32NativeMethods.LockWindowUpdate(new HandleRef(null, Handle));

            SuspendLayout();
            try
            {
                SkinEngine.SkinPath = skinPath;
                SkinEngine.LoadAllSkin();
                this.OnSkinChanged();
            }
            finally
            {
                ResumeLayout();
                Win32NativeMethods.LockWindowUpdate(new HandleRef(null, IntPtr.Zero));
                this.Size = backupSize;
            }
        }

        /// <summary>
        /// "init" means the page is ready and removes the loading overlay. "hide" and "close" act
        /// on the form through SafeBeginInvoke; only "close" sets isClose. Other actions are only
        /// logged.
        /// </summary>
        private void jsCallMgr_DoneJsCall(object sender, BaseEventArgs e)
        {
            Loger.WriteLine(e.Action);
            switch (e.Action)
            {
                case "init":
                    {
                        this.isLoaded = true;
                        SafeBeginInvoke(new MethodInvoker(() =>
                        {
                            ShowLoadingUI(false);
                        }));
                    }
                    break;
                case "hide":
                    {
                        SafeBeginInvoke(new MethodInvoker(() =>
                        {
                            Hide();
                        }));
                    }
                    break;
                case "close":
                    {
                        SafeBeginInvoke(new MethodInvoker(() =>
                        {
                            isClose = true;
                            Close();
                        }));
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only ActionEventArgs with a non-empty action are answered; their Json is passed to the
        /// page's WSAppInvoke function.
        /// </summary>
        private void jsCallMgr_ResponseJsCall(object sender, BaseEventArgs e)
        {
            ActionEventArgs args = e as ActionEventArgs;
            if (string.IsNullOrEmpty(e.Action) || args == null)
                return;

            CallJsInvoke("WSAppInvoke", args.Json);
        }
        /// <summary>
        /// Does nothing until isLoaded is true. Otherwise it calls the named page function with
        /// json as its single argument.
        /// </summary>
        public void CallJsInvoke(string action, object json)
        {
            if (this.isLoaded)
            {
                Loger.WriteLine(string.Format("run: {0} - {1}", action, json));
                webView.Document.InvokeScript(action, new object[] { json });
            }
        }

        /// <summary>
        /// Values are URL-encoded, so a space, &amp; or # in a name or email stays in its value. A
        /// null field becomes an empty string.
        /// </summary>
        private string GetParam()
        {
            // Field order is fixed, and clientSign travels as "did". With userName "Ann Lee", the
            // URL ends in "&user_name=Ann+Lee&email=...".
            return this.baseUrl + string.Format("&user_name={0}&email={1}&pver={2}&did={3}&pid={4}&theme={5}&uid={6}&langId={7}",
                WebUtility.UrlEncode(this.userName),
                WebUtility.UrlEncode(this.email),
                WebUtility.UrlEncode(this.pver),
                WebUtility.UrlEncode(clientSign),
                WebUtility.UrlEncode(this.pid),
                WebUtility.UrlEncode(this.theme),
                WebUtility.UrlEncode(this.uid),
                WebUtility.UrlEncode(this.lang));
        }



        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
        }


        /// <summary>
        /// Pop-ups never open inside the control; their URL is handed to OpenUrl instead.
        /// </summary>
        private void webView_NewWindow2(object sender, WebBrowserNewWindow2EventArgs e)
        {
            e.Cancel = true;
            this.SafeBeginInvoke(new MethodInvoker(() =>
            {
                OpenUrl(e.Url.ToString(), false);
            }));
        }

        public static bool OpenUrl(string url, bool openInNewWindow = false)
        {
            if (string.IsNullOrEmpty(url)) return false;

            if (!url.Contains("://"))
            {
                url = "http://" + url;
            }

            return FileUtils.OpenUrl(url, openInNewWindow);
        }
    }
}

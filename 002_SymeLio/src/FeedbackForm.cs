/*
 * Hosts the web feedback page in an embedded browser and keeps the process alive until a log
 * upload started from that page has finished. The page talks to the form through JsCallManager:
 * DoneJsCall events drive closing, link opening, removal of the loading overlay and submission,
 * while ResponseJsCall sends JSON back into the page. A submission builds upload parameters and
 * hands them to the shared FeedBackMgr, whose completion callbacks set submitState. A one-second
 * timer reads submitState, backgroundProcess and userClickClose to decide when to hide the window
 * and call Application.Exit, and OnFormClosing reads the same fields.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using System.Threading;
using System.Diagnostics;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Utilities;
using WMM.Common;
using WUL.Forms;
using WUL.Ctrls;

namespace SymeLio
{
    public class FeedbackForm : WUL.Ctrls.GHostForm
    {
		[DllImport("User32.dll",EntryPoint="SendMessage")]
		private static extern int SendMessage(
            int hWnd,      // handle to destination window
            int Msg,       // message
            int wParam,    // first message parameter
            string lParam  // second message parameter
        );

        /// <summary>
        /// Moves from None to Submitting when the page submits, then to SubmitSuccess or
        /// SubmitFailed once the count of running uploads reaches zero.
        /// </summary>
        public enum SubmitState
        {
            None,
            Submitting,
            SubmitSuccess,
            SubmitFailed
        }
        
        public enum WindowAction
        {
            TopMost,
            NoTopMost,
            Minimize,
            Restore
        }

        /// <summary>
        /// Same field order as the Win32 COPYDATASTRUCT, so the lParam of a WM_COPYDATA message can
        /// be marshalled into it.
        /// </summary>
        public struct CopyDataStruct
        {
            /// <summary>
            /// 用户定义数据
            /// </summary>
            public System.IntPtr dwData;
            /// <summary>
            /// 字符串长度
            /// </summary>
            public int cbData;
            /// <summary>
            /// 被传向目标窗口的字符串
            /// </summary>
            public System.IntPtr lpdata;
        }

        /// <summary>
        /// Standard Win32 WM_COPYDATA id; WM_AUTO_EXIT is received in WndProc, and CHILD_HANDLE is
        /// written as the dwData tag in OnLoad.
        /// </summary>
        private const uint WM_COPYDATA = 0x4A;
        private const int WM_User = 1024;
        private const int CHILD_HANDLE = 2029;
        private const int WM_AUTO_EXIT = 3024;

        JsCallManager jsCallMgr;

        FeedbackParams m_FeedbackParams;
        /// <summary>
        /// Screen point the form is centred on in OnShowWindow.
        /// </summary>
        System.Drawing.Point parentFormPosition;
        /// <summary>
        /// Helper window whose messages go to MsgWindowPro; OnLoad reads its handle, so it must
        /// exist before the form loads.
        /// </summary>
        MsgTranslateWindow msgHandleWindow;
        SubmitState submitState;
        /// <summary>
        /// Uploads started by WS_APP_SUBMIT whose completion has not yet arrived. It is changed
        /// only through Interlocked, so increments and decrements stay consistent even if a
        /// completion runs on another thread.
        /// </summary>
        int uploadsRunning;

        private WUL.Ctrls.GPanel pnlLoading;
        System.Windows.Forms.Timer exitAppTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Set when WM_AUTO_EXIT arrives. From then on the timer hides the form, and it exits as
        /// soon as no upload is pending.
        /// </summary>
        bool backgroundProcess;
        /// <summary>
        /// Set at the start of every OnFormClosing. After any close attempt, a finished submission
        /// therefore lets the timer exit.
        /// </summary>
        bool userClickClose;
        /// <summary>
        /// Set by WebView_NavigateError and cleared by BtnReload_Click; WebView_Navigated reads it
        /// to choose between the page and the error panel.
        /// </summary>
        bool happenedError;

        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private WUL.Ctrls.GMBWebBrowser webView;
        private GPanel pnlError;
        private GImage imgError;
        private GLabel lbInfo;
        private GPanel gPanel1;
        private GLabel lbInfo2;
        private GButton btnReload;

        public FeedbackForm(FeedbackParams aParams, System.Drawing.Point pt)
        {
            InitializeComponent();
           
            m_FeedbackParams = aParams;
            parentFormPosition = pt;
            Init();
            CollectDownload_Enter();
            if (msgHandleWindow == null)
            {
                msgHandleWindow = new MsgTranslateWindow(new MsgTranslateWinPro(MsgWindowPro));
            }
            this.ShowInTaskbar = false;
            this.Shown += (s, e) =>
            {
                this.Show();
            };

            // Polls instead of reacting to state changes, so an exit can lag the change by up to a
            // second. When not in background mode and nothing has been submitted, a tick does
            // nothing and the form behaves normally.
            this.exitAppTimer.Interval = 1000;
            this.exitAppTimer.Tick += (s, e) =>
            {
                try
                {
                    // The form is hidden on every tick in background mode, so showing it again
                    // from elsewhere lasts at most one second.
                    if (backgroundProcess && this.Visible)
                    {
                        this.Hide();
                    }

                    // Background mode with nothing submitted leaves nothing to wait for, so the
                    // process exits at once.
                    if (backgroundProcess && submitState == SubmitState.None)
                    {
                        Trace.WriteLine(string.Format("Auto exit triggered, submitState: {0}, userClose: {1}, backgroud: {2}", submitState, userClickClose, backgroundProcess));
                        exitAppTimer.Stop();
                        Application.Exit();
                    }
                    else if (submitState == SubmitState.Submitting)
                    {
                        // An upload is still running; the process is kept alive and checked again
                        // on the next tick.
                        return;
                    }
                    else if (submitState == SubmitState.SubmitSuccess || submitState == SubmitState.SubmitFailed)
                    {
                        // A finished submission exits only after a close attempt or a background
                        // request; otherwise the visible form stays open.
                        if (userClickClose || backgroundProcess)
                        {
                            Trace.WriteLine(string.Format("Auto exit triggered, submitState: {0}, userClose: {1}, backgroud: {2}", submitState, userClickClose, backgroundProcess));
                            exitAppTimer.Stop();
                            Application.Exit();
                        }
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // A failing tick is only logged and the timer keeps running, so the next tick
                    // tries again.
                    Trace.WriteLine("Auto exit error: " + ex.Message);
                }
            };
            this.exitAppTimer.Start();
        }

        protected override void OnLanguageChanged( EventArgs args)
        {
            base.OnLanguageChanged(args);

            // The IND and ITA strings are fixed in code; every other language passes a key with an
            // English default to GetText.
            if (Program.lang == "IND")
            {
                this.Text = "Umpan balik";
                lbInfo.Text = "Terjadi kesalahan jaringan. Pastikan jaringan terhubung dengan benar.";
                lbInfo2.Text = "Gagal tersambung. Coba lagi.";
                btnReload.Text = "Muat ulang";
            }
            else if (Program.lang == "ITA")
            {
                this.Text = "Feedback";
                lbInfo.Text = "Errore di rete. Assicurarsi che la rete sia collegata correttamente.";
                lbInfo2.Text = "Connessione fallita. Riprova.";
                btnReload.Text = "Ricarica";
            }
            else
            {
                this.Text = WUL.Localization.ML.GetText("INF_Feedback", "Feedback");
                lbInfo.Text = WUL.Localization.ML.GetText("INF_NetErrorText", "Network connection error");
                lbInfo2.Text = WUL.Localization.ML.GetText("INFS_Device_Connect_Failed_Tip", "Failed to connect. Try again.");
                btnReload.Text = WUL.Localization.ML.GetText("INF_iCloud_ReLoad", "Reload");
            }
        }

        protected override void OnShowWindow(WUL.Forms.ShowWindowEventArgs args)
        {
            // Centres the form on parentFormPosition and clamps the top-left corner at 0. For
            // example, a point (200, 250) with a 500×600 form gives (-50, -50), which is clamped
            // to (0, 0); the right and bottom edges are not clamped.
            int x = this.parentFormPosition.X - this.Width / 2;
            int y = this.parentFormPosition.Y - this.Height / 2;

            if (x < 0) { x = 0; }
            if (y < 0) { y = 0; }

            this.Location = new System.Drawing.Point(x, y);

            base.OnShowWindow(args);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // The TopMost set at the end of OnLoad lasts only until the first activation. After
            // that the form is brought to the front but no longer stays above other windows.
            if(this.TopMost)
                this.TopMost = false;
            this.BringToFront();
        }

        void Init()
        {
            // Starts with the browser shown and the error panel hidden; NavigateError flips both,
            // and Reload hides both until Navigated shows the page.
            this.pnlError.Visible = false;
            this.webView.Visible = !this.pnlError.Visible;

            WebBrowserHelper.SetWebBrowserFeatures(WebBrowserHelper.GetBrowserVersion());
            // Only this first load appends loading=0; BtnReload_Click navigates to
            // BuildFeedbackURL without it.
            string url = m_FeedbackParams.BuildFeedbackURL() + "&loading=0";
            WMM.Common.Loger.WriteLine("feedback online url : " + url, LogLevel.Info);

            this.jsCallMgr = new JsCallManager();
            jsCallMgr.DoneJsCall += new StepChanged(jsCallMgr_DoneJsCall);
            jsCallMgr.ResponseJsCall += new StepChanged(jsCallMgr_ResponseJsCall);
            // Page script reaches the form only through jsCallMgr. Its events and the navigation
            // handlers are wired before Navigate, so the first load's calls and outcome are
            // observed.
            webView.ObjectForScripting = jsCallMgr;
            webView.ScriptErrorsSuppressed = true;
            webView.WebBrowserShortcutsEnabled = false;

            this.webView.NavigateError += new WUL.Ctrls.WebBrowserNavigateErrorEventHandler(this.WebView_NavigateError);
            this.webView.Navigated += new WebBrowserNavigatedEventHandler(this.WebView_Navigated);

            this.webView.Navigate(url, false);
            this.btnReload.Click += new EventHandler(this.BtnReload_Click);
        }

        private void ShowLoadingUI(bool doShow)
        {
            GImage imgLoading;

            // The overlay is built on first use and then reused. The spinner is centred on the
            // panel's size at creation and is not recentred later.
            if( null == this.pnlLoading)
            {
                this.pnlLoading = new GPanel();
                this.pnlLoading.Parent = this;
                this.pnlLoading.Dock = DockStyle.Fill;

                imgLoading = new GImage();
                imgLoading.Parent = this.pnlLoading;
                imgLoading.SkinName = "WebViewLoading";
                imgLoading.Size = new System.Drawing.Size(72, 72);
                imgLoading.Location = new System.Drawing.Point((this.pnlLoading.Width - imgLoading.Width) / 2, (this.pnlLoading.Height - imgLoading.Height) / 2);
            }

            if (doShow)
            {
                this.pnlLoading.Show();
            }
            else
            {
                this.pnlLoading.Hide();
            }
        }

        private void WebView_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Reports failed when a NavigateError has been seen since the last reload. After an
            // error the error panel stays up; otherwise the page is shown and the panel hidden.
            CollectVCU_feedback_page_load(happenedError ? "failed" : "success");
            if(!happenedError)
            {
                this.webView.Visible = true;
                this.pnlError.Visible = false;
               
            }
        }

        private void BtnReload_Click(object sender, EventArgs e)
        {
            // Clearing the flag here means that only the outcome of this navigation decides what
            // WebView_Navigated shows.
            this.pnlError.Visible = false;
            this.webView.Visible = false;
            happenedError = false;
            this.webView.Navigate(m_FeedbackParams.BuildFeedbackURL(), false);
        }

        private void WebView_NavigateError(object sender, WebBrowserNavigateErrorEventArgs e)
        {
            WMM.Common.Loger.WriteLine(string.Format("error: {0},{1}", e.StatusCode, e.Reason), LogLevel.Error);
            // Also removes the loading overlay, which is otherwise removed only when the page
            // sends WS_APP_READY.
            this.pnlError.Visible = true;
            this.webView.Visible = !this.pnlError.Visible;
            happenedError = true;

            this.ShowLoadingUI(false);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.lbInfo.ForeColor = System.Drawing.Color.FromArgb(139, 0, 0);
            this.lbInfo2.ForeColor = System.Drawing.Color.Black;

            // The overlay stays until the page sends WS_APP_READY or navigation fails.
            this.ShowLoadingUI(true);

            try
            {
                // Only when Program.Win32Window is set, this sends that window message 2036 with
                // this form's handle as wParam. Any exception is logged, and the form still
                // becomes topmost.
                if(Program.Win32Window != null)
                {
                    IntPtr intPtrHandle = msgHandleWindow.Handle;
                    Win32NativeMethods.COPYDATASTRUCT copyData = new Win32NativeMethods.COPYDATASTRUCT();
                    copyData.dwData = (System.IntPtr)CHILD_HANDLE;
                    copyData.cbData = IntPtr.Size;
                    copyData.lpData = intPtrHandle;
                    Win32NativeMethods.SendMessage(
                    new HandleRef(null, Program.Win32Window.Handle), 2036, Handle, IntPtr.Zero);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("try to top the window but failed." + ex.Message);
            }

            this.TopMost = true;
        }

        protected override void WndProc(ref Message m)
        {
            // Default processing runs first; WM_AUTO_EXIT only sets backgroundProcess, and the
            // exit timer acts on it within a second.
            base.WndProc(ref m);
            if (m.Msg == WM_AUTO_EXIT)
            {
                Trace.WriteLine("background Process...");
                this.backgroundProcess = true;
            }
        }

        private void MsgWindowPro(ref Message m)
        {
            switch (m.Msg)
            {
                case (int)WM_COPYDATA:
                    // The lParam points to a COPYDATASTRUCT, and HandlerReveivedMessage reads its
                    // lpdata as a WindowAction.
                    CopyDataStruct copyData = (CopyDataStruct)m.GetLParam(typeof(CopyDataStruct));
                    HandlerReveivedMessage(copyData);
                    break;
            }
        }

        private void HandlerReveivedMessage(CopyDataStruct copyData)
        {
            WindowAction cmd = (WindowAction)System.Runtime.InteropServices.Marshal.PtrToStructure(copyData.lpdata, typeof(WindowAction));
            switch (cmd)
            {
                case WindowAction.TopMost:
                    break;
                case WindowAction.NoTopMost:
                    break;
                case WindowAction.Minimize:
                    break;
                case WindowAction.Restore:
                    break;
            }
        }

        #region jscallManager

        void OpenURL(BaseEventArgs e)
        {
            ActionEventArgs actionArgs = e as ActionEventArgs;
            // Expects a JSON object whose params member holds url; a missing or null params does
            // nothing.
            JObject serverObj = JObject.Parse(actionArgs.Json);
            JToken serverParams = serverObj["params"];
            if (serverParams != null && serverParams.Type != JTokenType.Null)
            {
                string url = serverParams["url"].ToString();
                CommonFunction.CommonFunction.OpenUrl(url, false);
            }
        }

        void WS_APP_SUBMIT(BaseEventArgs e)
        {
            // The state changes before the JSON is parsed, so from here on the exit timer and
            // OnFormClosing wait for the upload.
            this.submitState = SubmitState.Submitting;

            ActionEventArgs actionArgs = e as ActionEventArgs;
            JObject serverObj = JObject.Parse(actionArgs.Json);
            JToken serverParams = serverObj["params"];
            if (serverParams != null && serverParams.Type != JTokenType.Null)
            {
                string relateId = serverParams["relate_id"].ToString();

                CollectVCU_feedback_receive_submit_info(relateId);

                // Product version, id and token come from the FeedbackParams the form was opened
                // with; relate_id comes unchanged from the page, and the key id comes from
                // Program.
                FeedbackLogUploaderParams param = new FeedbackLogUploaderParams()
                {
                    pver = this.m_FeedbackParams.Source.pv,
                    pid = this.m_FeedbackParams.Source.pid,
                    relate_id = relateId,
                    access_token = this.m_FeedbackParams.Source.token,
                    attachmentPath = m_FeedbackParams.attachmentPath,
                    access_key_id = Program.access_key_id
                };

                // The form is subscribed once to the shared FeedBackMgr instance, however often the
                // page submits. The last upload to finish decides submitState.
                Interlocked.Increment(ref uploadsRunning);
                FeedBackMgr.Instance.SubmitCompleted -= FeedBackMgr_SubmitCompleted;
                FeedBackMgr.Instance.SubmitCompleted += FeedBackMgr_SubmitCompleted;

                FeedBackMgr.Instance.UploadLogs(param);
            }
        }

        void FeedBackMgr_SubmitCompleted(bool success, string message)
        {
            // Only the completion that brings the count to zero sets the state, using that call's
            // result. For example, two submits raise the count to 2; the first completion leaves 1
            // and changes nothing, and the second decides success or failure.
            if (Interlocked.Decrement(ref uploadsRunning) == 0)
            {
                this.submitState = success ? SubmitState.SubmitSuccess : SubmitState.SubmitFailed;
            }
        }

        void jsCallMgr_DoneJsCall(object sender, BaseEventArgs e)
        {
            // Dispatches on the action name sent by the page; names not listed are ignored.
            switch (e.Action)
            {
                case "WS_APP_RESIZE_WINDOW":
                    break;

                case "WS_APP_COLLECT_LOG":
                    {
                        break;
                    }

                case "WS_APP_CLOSE_WINDOW":
                    {
                        this.CollectVCU_feedback_receive_close_popup();
                        // Goes through OnFormClosing, which cancels the close and hides the form
                        // instead while an upload is running.
                        Close();
                        break;
                    }

                case "WS_APP_GOTO_SUPPORT":
                    {
                        break;
                    }
                case "WS_APP_READY":
                    {
                        this.ShowLoadingUI(false);
                        break;
                    }
                case "WS_APP_OPEN_URL":
                    {
                        this.OpenURL(e);
                        break;
                    }
                case "WS_APP_OPEN_FEEDBACK":
                    {
                        break;
                    }
                case "WS_APP_SUBMIT":
                    {
                        WS_APP_SUBMIT(e);
                        break;
                    }
            }
        }

        void jsCallMgr_ResponseJsCall(object sender, BaseEventArgs e)
        {
            ActionEventArgs actionArgs = e as ActionEventArgs;

            // Forwards only when there is an action name and the args carry JSON; that JSON goes
            // unchanged to the page function WSAppInvoke.
            if (!(string.IsNullOrEmpty(e.Action) || actionArgs == null))
            {
                this.CallJsInvoke("WSAppInvoke", actionArgs.Json);
            }
        }

        public void CallJsInvoke(string action, object json)
        {
            // Calls a global script function of the loaded document with a single argument, so
            // webView.Document must already be loaded.
            webView.Document.InvokeScript(action, new object[] { json });
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Every close attempt is recorded here, whether it comes from the user or the page,
            // which lets the exit timer end the process once a submission finishes.
            userClickClose = true;

            // With nothing submitted, the close goes ahead in both normal and background mode.
            if (!backgroundProcess && submitState == SubmitState.None)
            {
                e.Cancel = false;
            }
            else if (backgroundProcess && submitState == SubmitState.None)
            {
                e.Cancel = false;
            }
            else if (submitState == SubmitState.SubmitSuccess || submitState == SubmitState.SubmitFailed)
            {
                if (userClickClose)
                {
                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                }
            }
            else if (submitState == SubmitState.Submitting)
            {
                // While an upload runs, the close is cancelled and the form hidden. Because
                // userClickClose is now set, the exit timer ends the process after the last upload
                // completes.
                e.Cancel = true;
                this.Hide();
            }
            else
            {
                e.Cancel = true;
            }

            base.OnFormClosing(e);
        }

        #endregion

        private void webView_NewWindow2(object sender, WUL.Ctrls.WebBrowserNewWindow2EventArgs e)
        {
            // New windows never open inside the form; their URL goes to OpenUrl instead, queued
            // through SafeBeginInvoke.
            e.Cancel = true;
            this.SafeBeginInvoke((MethodInvoker)(() =>
            {
                CommonFunction.CommonFunction.OpenUrl(e.Url.ToString(), false);
            }));
        }

        private void CollectDownload_Enter()
        {
        }

        private void CollectVCU_feedback_page_load(string loadState)
        {
        }

        private void CollectVCU_feedback_receive_submit_info(string record_id)
        {
        }

        private void CollectVCU_feedback_receive_close_popup()
        {
        }

        #region 释放资源

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Without this, the shared FeedBackMgr would keep a reference to this form and call
            // its handler after disposal.
            FeedBackMgr.Instance.SubmitCompleted -= FeedBackMgr_SubmitCompleted;
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.webView = new WUL.Ctrls.GMBWebBrowser();
            this.pnlError = new WUL.Ctrls.GPanel();
            this.gPanel1 = new WUL.Ctrls.GPanel();
            this.imgError = new WUL.Ctrls.GImage();
            this.lbInfo = new WUL.Ctrls.GLabel();
            this.lbInfo2 = new WUL.Ctrls.GLabel();
            this.btnReload = new WUL.Ctrls.GButton();
            this.pnlError.SuspendLayout();
            this.gPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgError)).BeginInit();
            this.SuspendLayout();
            // 
            // webView
            // 
            this.webView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webView.Location = new System.Drawing.Point(1, 0);
            this.webView.Name = "webView";
            this.webView.Size = new System.Drawing.Size(467, 582);
            this.webView.TabStop = true;
            this.webView.NewWindow2 += new WUL.Ctrls.WebBrowserNewWindow2EventHandler(this.webView_NewWindow2);
            // 
            // pnlError
            // 
            this.pnlError.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlError.GControls.Add(this.gPanel1);
            this.pnlError.Location = new System.Drawing.Point(1, 0);
            this.pnlError.Name = "pnlError";
            this.pnlError.Size = new System.Drawing.Size(467, 582);
            this.pnlError.Visible = false;
            // 
            // gPanel1
            // 
            this.gPanel1.AutoSize = true;
            this.gPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.gPanel1.GControls.Add(this.imgError);
            this.gPanel1.GControls.Add(this.lbInfo);
            this.gPanel1.GControls.Add(this.lbInfo2);
            this.gPanel1.GControls.Add(this.btnReload);
            this.gPanel1.Location = new System.Drawing.Point(0, 0);
            this.gPanel1.Name = "gPanel1";
            this.gPanel1.Size = new System.Drawing.Size(467, 184);
            // 
            // imgError
            // 
            this.imgError.Dock = System.Windows.Forms.DockStyle.Top;
            this.imgError.Location = new System.Drawing.Point(0, 0);
            this.imgError.MaximumSize = new System.Drawing.Size(120, 0);
            this.imgError.MinimumSize = new System.Drawing.Size(0, 64);
            this.imgError.Name = "imgError";
            this.imgError.Size = new System.Drawing.Size(120, 64);
            this.imgError.SkinName = "v16iconOther(ImageNetworkError)";
            // 
            // lbInfo
            // 
            this.lbInfo.AutoSize = true;
            this.lbInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbInfo.DockWithMargin = true;
            this.lbInfo.Font = new System.Drawing.Font("Tahoma", 10.5F, System.Drawing.FontStyle.Bold);
            this.lbInfo.Location = new System.Drawing.Point(0, 72);
            this.lbInfo.Margin = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.lbInfo.MinimumSize = new System.Drawing.Size(0, 18);
            this.lbInfo.Name = "lbInfo";
            this.lbInfo.Size = new System.Drawing.Size(467, 18);
            this.lbInfo.Text = "Network connection error";
            this.lbInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lbInfo2
            // 
            this.lbInfo2.AutoSize = true;
            this.lbInfo2.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbInfo2.DockWithMargin = true;
            this.lbInfo2.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lbInfo2.Location = new System.Drawing.Point(0, 94);
            this.lbInfo2.Margin = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.lbInfo2.MinimumSize = new System.Drawing.Size(0, 16);
            this.lbInfo2.Name = "lbInfo2";
            this.lbInfo2.Size = new System.Drawing.Size(467, 16);
            this.lbInfo2.TabIndex = 1;
            this.lbInfo2.Text = "Please try reloading the page.";
            this.lbInfo2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnReload
            // 
            this.btnReload.AutoSize = true;
            this.btnReload.BackgroundSkin = "v16_button40(button40_feedback_reload)";
            this.btnReload.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnReload.DockWithMargin = true;
            this.btnReload.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnReload.Location = new System.Drawing.Point(0, 144);
            this.btnReload.Margin = new System.Windows.Forms.Padding(0, 34, 0, 0);
            this.btnReload.MaximumSize = new System.Drawing.Size(160, 40);
            this.btnReload.MinimumSize = new System.Drawing.Size(160, 40);
            this.btnReload.Name = "btnReload";
            this.btnReload.Size = new System.Drawing.Size(160, 40);
            this.btnReload.Text = "Reload";
            // 
            // FeedbackForm
            // 
			this.AppearTransition.AnimateType = WUL.Forms.WindowAnimateType.None;

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(469, 600);
            this.Font = new System.Drawing.Font("Tahoma", 10.5F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.FullSkin = true;
            this.GControls.Add(this.webView);
            this.GControls.Add(this.pnlError);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(485, 598);
            this.Name = "FeedbackForm";
            this.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            this.SkinName = "SkinForm";
            this.SmoothScroll = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Customer Service";
            this.pnlError.ResumeLayout(false);
            this.pnlError.PerformLayout();
            this.gPanel1.ResumeLayout(false);
            this.gPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgError)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }



}

// Stand-in for the WUL embedded browser (WUL.Ctrls.GMBWebBrowser): fetches the page with an HTTP GET, shows its text, runs no script.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace WUL.Ctrls
{
    public delegate void WebBrowserNavigateErrorEventHandler(object sender, WebBrowserNavigateErrorEventArgs e);

    public delegate void WebBrowserNewWindow2EventHandler(object sender, WebBrowserNewWindow2EventArgs e);

    public class WebBrowserNavigateErrorEventArgs : CancelEventArgs
    {
        public WebBrowserNavigateErrorEventArgs(string url, int statusCode, string reason)
        {
            Url = url;
            StatusCode = statusCode;
            Reason = reason;
        }

        public string Url { get; }

        /// <summary>The HTTP status, or 0 when no server answered.</summary>
        public int StatusCode { get; }

        public string Reason { get; }
    }

    public class WebBrowserNewWindow2EventArgs : CancelEventArgs
    {
        public WebBrowserNewWindow2EventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }

    /// <summary>The page's script side: records every call made into the page.</summary>
    public class GMBDocument
    {
        private readonly List<KeyValuePair<string, object[]>> invoked = new List<KeyValuePair<string, object[]>>();

        /// <summary>A copy of the calls so far: script name and arguments.</summary>
        public List<KeyValuePair<string, object[]>> Invoked
        {
            get { lock (invoked) { return new List<KeyValuePair<string, object[]>>(invoked); } }
        }

        /// <summary>
        /// In this stub the call is only recorded and null is returned; a real browser control runs
        /// the named page script and hands back its result.
        /// </summary>
        public object InvokeScript(string scriptName, object[] args)
        {
            lock (invoked)
            {
                invoked.Add(new KeyValuePair<string, object[]>(scriptName, args));
            }
            Trace.WriteLine(string.Format("InvokeScript: {0}({1})", scriptName, string.Join(", ", args ?? new object[0])));
            return null;
        }
    }

    public class GMBWebBrowser : Control
    {
        private string pendingUrl;
        private bool waitShown;
        private bool shownHooked;

        public object ObjectForScripting { get; set; }

        public string ObjectForScriptingPrefix { get; set; }

        public bool ScriptErrorsSuppressed { get; set; }

        public bool WebBrowserShortcutsEnabled { get; set; }

        public bool IsWebBrowserContextMenuEnabled { get; set; }

        public string Url { get; private set; }

        public GMBDocument Document { get; } = new GMBDocument();

        public event WebBrowserNavigateErrorEventHandler NavigateError;

        public event WebBrowserNavigatedEventHandler Navigated;

        public event WebBrowserDocumentCompletedEventHandler DocumentCompleted;

        public event WebBrowserNewWindow2EventHandler NewWindow2;

        public GMBWebBrowser()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.White;
            // A page is drawn in its own colours, not the host window's.
            ForeColor = Color.Black;
        }

        public void Navigate(string url)
        {
            Navigate(url, false);
        }

        /// <summary>Loads the URL off the UI thread once the control's window exists and has been shown.</summary>
        public void Navigate(string url, bool newWindow)
        {
            pendingUrl = url;
            if (IsHandleCreated && !waitShown)
            {
                Fetch();
            }
        }

        /// <summary>Raised by whoever plays the page when it asks for a new window.</summary>
        public void OnNewWindow2(WebBrowserNewWindow2EventArgs e)
        {
            NewWindow2?.Invoke(this, e);
        }

        /// <summary>The first page loads once the window holding the browser has been shown.</summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Form form = FindForm();
            if (form != null && !shownHooked)
            {
                shownHooked = waitShown = true;
                form.Shown += (s, a) =>
                {
                    waitShown = false;
                    if (pendingUrl != null)
                    {
                        Fetch();
                    }
                };
            }
        }

        private void Fetch()
        {
            string url = pendingUrl;
            pendingUrl = null;
            Trace.WriteLine("Navigate: " + url);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                string page = null, reason = null;
                int status = 200;
                try
                {
                    using (var client = new WebClient { Encoding = Encoding.UTF8 })
                    {
                        page = client.DownloadString(url);
                    }
                }
                catch (Exception ex)
                {
                    var response = (ex as WebException)?.Response as HttpWebResponse;
                    status = response != null ? (int)response.StatusCode : 0;
                    reason = ex.Message;
                }
                try
                {
                    BeginInvoke((MethodInvoker)(() => Loaded(url, status, page, reason)));
                }
                catch (InvalidOperationException)
                {
                }
            });
        }

        private void Loaded(string url, int status, string page, string reason)
        {
            if (page == null)
            {
                Text = reason;
                Url = url;
                Invalidate();
                NavigateError?.Invoke(this, new WebBrowserNavigateErrorEventArgs(url, status, reason));
                return;
            }
            // This stub shows only the tag-stripped text and runs no script, unlike a real browser
            // control, which renders the page and runs its scripts.
            Text = Regex.Replace(Regex.Replace(page, "<(script|style)[^>]*>.*?</\\1>|<[^>]*>", " ", RegexOptions.Singleline), "[ \\t]*\\n\\s*", "\n").Trim();
            Url = url;
            Invalidate();
            Uri uri = new Uri(url);
            Navigated?.Invoke(this, new WebBrowserNavigatedEventArgs(uri));
            DocumentCompleted?.Invoke(this, new WebBrowserDocumentCompletedEventArgs(uri));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle area = Rectangle.Inflate(ClientRectangle, -12, -12);
            TextRenderer.DrawText(e.Graphics, Text, Font, area, ForeColor, TextFormatFlags.WordBreak);
        }
    }
}

/*
 * Launches a feedback window from command-line settings and supplies the types it depends on. Main
 * reads flag/value pairs into Program's static fields, starts a timestamped trace log, logs the
 * arguments with secret values masked, and loads language resources. Run then packs those fields
 * into FeedbackParams and opens a FeedbackForm at the given point. FeedbackParams turns its values
 * into a query-string URL that carries a URL-encoded JSON source block. JsCallManager answers JSON
 * requests from a COM caller through two events, and TokenTask posts client credentials in the
 * background to obtain a Token; both read Program's statics, so Main's parsing must run first.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using WMM.Common;
using WMM.Configuration;
using WUL.Localization;
using WUL.Ctrls;
using Syromex.UpgradeWrap.Tasks;
using Utilities;
using WUL.Engine;
using System.Drawing;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using Aliyun.OSS;
using Aliyun.OSS.Common;

namespace SymeLio
{
    /// <summary>
    /// Marked COM-visible so a COM client can call WSClientFunction and read WSClientLabel on an
    /// instance handed to it. Results go back only through events: WSClientFunction returns
    /// nothing, so the host must subscribe to ResponseJsCall to receive the reply JSON.
    /// </summary>
    [ComVisible(true)]
    [Obfuscation]
    public class JsCallManager
    {
        /// <summary>
        /// Raised first, with the request's action and the request serialized back to JSON, before
        /// any reply is built.
        /// </summary>
        public event StepChanged DoneJsCall;
        /// <summary>
        /// Raised last, with the reply's action and the reply JSON that the host forwards to the
        /// caller.
        /// </summary>
        public event StepChanged ResponseJsCall;
        [System.Reflection.Obfuscation]
        public void WSClientFunction(string json, string ClientSign)
        {
            // The incoming JSON maps onto Request by field name, except the "params" key, which
            // fills param.
            Request req = JsonConvert.DeserializeObject<Request>(json);
            OnJsCallChanged(this, new ActionEventArgs(req.action, req.ToString()));

            Response rep;
            // The comparison is ordinal and case-sensitive, so "ws_app_get_version" falls to the
            // empty-result branch.
            if(req.action.Equals("WS_APP_GET_VERSION"))
            {
                // Example: if Program.version is "1.2" and ClientSign is "S", the reply result is
                // {"platform":"win","version":"1.2","client_sign":"S"}.
                var dic = new Dictionary<string, string>();
                dic.Add("platform", "win");
                dic.Add("version", Program.version);
                dic.Add("client_sign", ClientSign);
                rep = new Response(200, req.action, req.session_id, req.operationName, "", dic);
            }
            else
            {
                // Any other action is still answered with status 200 and an empty result, echoing
                // the caller's action, session_id and operationName so it can match reply to
                // request.
                rep = new Response(200, req.action, req.session_id, req.operationName, "", new Dictionary<string, string>());
            }
            ResponseJsCallChanged(this, new ActionEventArgs(rep.action, rep.ToString()));
        }

        /// <summary>
        /// These raise-helpers copy nothing: they read the event twice, so removing the last handler
        /// between the null check and the call makes the call throw.
        /// </summary>
        private void OnJsCallChanged(object sender, BaseEventArgs e)
        {
            if(DoneJsCall != null)
            {
                DoneJsCall(this, e);
            }
        }

        private void ResponseJsCallChanged(object sender, BaseEventArgs e)
        {
            if (ResponseJsCall != null)
            {
                ResponseJsCall(this, e);
            }
        }

        /// <summary>
        /// A constant the COM caller can read to confirm it is talking to this object.
        /// </summary>
        public bool WSClientLabel { get { return true; } }
    }

    [Obfuscation]
    public class Request
    {
        public string action;
        public string mode;
        public string session_id;
        public string version;
        public string operationName;

        /// <summary>
        /// The JSON key is "params", which is a C# keyword, so the field carries a different name
        /// and the attribute restores the key for both reading and writing.
        /// </summary>
        [JsonProperty(PropertyName = "params")]
        public Dictionary<string, string> param;

        /// <summary>
        /// Re-serializes the parsed request, so the event receives normalized JSON rather than the
        /// caller's original text.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    [Obfuscation]
    public class Response
    {
        public int status;
        public string action;
        public string session_id;
        public string msg;
        public string operationName;
        public Dictionary<string, string> result;

        /// <summary>
        /// msg and operationName arrive in the opposite order from their fields; callers pass
        /// operationName fifth and msg sixth-to-last as shown in WSClientFunction.
        /// </summary>
        public Response(int status, string action, string session_id, string operationName, string msg, Dictionary<string, string> result)
        {
            this.status = status;
            this.action = action;
            this.session_id = session_id;
            this.msg = msg;
            this.result = result;
            this.operationName = operationName;
        }

        public override string ToString()
        {
            // Formatting.None keeps the reply on one line; field names appear exactly as declared,
            // such as session_id and result.
            return JsonConvert.SerializeObject(this, Formatting.None);
        }
    }

    /// <summary>
    /// Shared signature for the JsCallManager events; handlers cast e to ActionEventArgs to reach
    /// the JSON.
    /// </summary>
    public delegate void StepChanged(object sender, BaseEventArgs e);

    public delegate void MsgTranslateWinPro(ref Message messge);

    public enum SendType
    {
        None = 0,
        All = 1,
        Log = 2,
        Snapshot = 3,
    }
    
    public class BaseEventArgs : EventArgs
    {
        private string action;
        public BaseEventArgs(string action)
        {
            this.action = action;
        }

        public string Action { get { return this.action; } }
    }

    /// <summary>
    /// Carries both the action name and the full JSON text of the request or reply.
    /// </summary>
    public class ActionEventArgs : BaseEventArgs
    {
        private string json;
        public ActionEventArgs(string action, string json) : base(action)
        {
            this.json = json;
        }

        public string Json { get { return this.json; } }
    }

    public class SizeEventArgs : BaseEventArgs
    {
        private int width;
        private int height;
        public SizeEventArgs(string action, int width, int height) : base(action)
        {
            this.width = width;
            this.height = height;
        }

        public int Width { get { return this.width; } }

        public int Height { get { return this.height; } }
    }

    public class FeedbackConst
    {
        public const int Fb_Window_Handle = 0x07E8;
        public const int Fb_Show_Feedback_Handle = 0x07E9;
        public const int Fb_Hide_Feedback_Handle = 0x07EA;
        public const int Fb_Close_Feedback_Handle = 0x07EB;
        public const int Fb_Reset_Feedback_Handle = 0x07EC;
    }

    [Serializable]
    [Obfuscation]
    public class FeedbackSource
    {
        public string token;
        public string uid;
        public string ut;
        public int pid;
        public string did;
        public string pv;
    }

    [Serializable]
    [Obfuscation]
    public class FeedbackParams
    {
        public string theme;
        /// <summary>
        /// Initialized so Source is never null when BuildFeedbackURL serializes it, even if an
        /// object initializer leaves it unset.
        /// </summary>
        public FeedbackSource Source = new FeedbackSource();
        public string clientSign;
        public string lang = "en";
        public string fid;
        public string baseUrl;
        public string attachmentPath;
        private string ParamLang()
        {
            try
            {
                Dictionary<string, string> dictLang = new Dictionary<string, string>
                {
                    {"en", "en"},
                    {"zh-cn", "zh-cn"},
                    {"zh-tw", "zh-TW"},
                    {"id", "id"},
                    {"de", "de"},
                    {"fr", "fr"},
                    {"jp", "ja"},
                    {"es", "es-ES"},
                    {"br", "pt"},
                    {"ko", "ko"},
                    {"it", "it"},
                    {"ru", "ru"},
                    {"ar", "ar-AE"},
                    {"nl", "nl-NL"}
                };
                if (dictLang.ContainsKey(lang))
                {
                    return dictLang[lang];
                }
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
            }
            return "en";
        }
        /// <summary>
        /// Maps Program.lang, a three-letter code from -langid, to the code the feedback page
        /// expects; example: "CHT" gives "zh-TW" and "XYZ" gives "en".
        /// </summary>
        public string GetLangID()
        {
            Dictionary<string, string> langIDs = new Dictionary<string, string>
            {
                {"ENG", "en"},
                {"DEU", "de"},
                {"ESP", "es"},
                {"FRA", "fr"},
                {"ITA", "it"},
                {"NLD", "nl"},
                {"PTG", "pt"},
                {"BAR", "br"},
                {"JPN", "ja"},
                {"RUS", "ru"},
                {"CHS", "zh-cn"},
                {"CHT", "zh-TW"},
                {"ARA", "ar"},
                {"KOR", "ko"},
                {"IND", "id"},
            };
            string ret = "en";
            // TryGetValue sets ret to null on a miss, so the fallback must be reassigned here;
            // Program.lang must not be null, which Main guarantees by defaulting it to "ENG".
            if (!langIDs.TryGetValue(Program.lang, out ret))
            {
                ret = "en";
            }
            return ret;
        }
        /// <summary>
        /// Example: baseUrl "B", fid "7", language "de" and theme "dark" give
        /// "B?fid=7&amp;embed=desktop&amp;lang=de&amp;theme=dark&amp;source=" plus the encoded JSON
        /// of Source.
        /// </summary>
        public string BuildFeedbackURL()
        {
            // Overwrites whatever lang Run stored, so the field ends up holding the mapped page
            // code instead of the three-letter id.
            lang = GetLangID();
            // The source JSON is URL-encoded as UTF-8 so its braces, quotes and colons survive as
            // one query value; fid and theme are inserted as given.
            string jsonSource = CommonFunction.CommonFunction.UrlEncode(JsonConvert.SerializeObject(this.Source), Encoding.UTF8);
            var fbparams = String.Format("fid={0}&embed=desktop&lang={1}&theme={2}&source={3}", fid, GetLangID(), theme, jsonSource);
            return String.Format("{0}?{1}", baseUrl, fbparams);
        }
    }

    static class Program
    {
        public static string productName = "Dr.Fone";
        public static int pid = 0;
        public static string appDataFolderName = "dr.fone";
        /// <summary>
        /// Resolved on each read, so a later -adfolder value changes the result.
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.CompanyName, appDataFolderName);
            }
        }
        /// <summary>
        /// Window handle of the owning process, passed as a decimal number; 0 means no owner.
        /// </summary>
        public static long hWnd = 0;
        public static string clientSign;
        public static string theme;
        public static string uid;
        public static string username;
        public static string email;
        public static string lang;
        public static string version;
        public static int userType;
        public static string tokenWithoutBearer;
        public static string secrect;
        public static string appKey;
        public static string fid;

        private static string logPath;
        private static string LogFileName;
        /// <summary>
        /// Wraps hWnd as an IWin32Window so a form can be shown with it as owner; returns null
        /// while hWnd is 0.
        /// </summary>
        public static IWin32Window Win32Window
        {
            get
            {
                if (hWnd != 0)
                {
                    IntPtr ptr = new IntPtr(hWnd);
                    return new HandleWrapper(ptr);
                }
                return null;
            }
        }

        public static string access_key_id = "YOUR_ACCESS_KEY_ID";
        public static string access_secret = "YOUR_ACCESS_KEY_SECRET";

        public static int X;
        public static int Y;

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            ML.LoadDefaultLanguages("*.dat");
            SkinEngine.ChangeSkin("Default");

            // Each flag reads the argument that follows it, and a flag in last position is ignored
            // for lack of a value; a later repeat of the same flag overwrites the earlier value.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-pname" && i + 1 < args.Length)
                {
                    Program.productName = args[i + 1];
                    continue;
                }
                else if (args[i] == "-pid" && i + 1 < args.Length)
                {
                    string strPid = args[i + 1];
                    // TryParse writes 0 when the text is not a number, so "-pid abc" leaves pid at
                    // 0.
                    Int32.TryParse(strPid, out pid);
                    continue;
                }
                else if (args[i] == "-cs" && i + 1 < args.Length)
                {
                    clientSign = args[i + 1];
                }
                else if (args[i] == "-theme" && i + 1 < args.Length)
                {
                    theme = args[i + 1];
                }
                else if (args[i] == "-uid" && i + 1 < args.Length)
                {
                    uid = args[i + 1];
                }
                else if (args[i] == "-username" && i + 1 < args.Length)
                {
                    username = args[i + 1];
                }
                else if (args[i] == "-email" && i + 1 < args.Length)
                {
                    email = args[i + 1];
                }
                else if (args[i] == "-langid" && i + 1 < args.Length)
                {
                    lang = args[i + 1];
                }
                else if (args[i] == "-version" && i + 1 < args.Length)
                {
                    version = args[i + 1];
                }
                else if (args[i] == "-usertype" && i+1 < args.Length)
                {
                    var userTypeStr = args[i + 1];
                    Int32.TryParse(userTypeStr, out userType);
                }
                else if (args[i]== "-token" && i+1 < args.Length)
                {
                    tokenWithoutBearer = args[i + 1];
                }
                else if (args[i] == "-adfolder" && i + 1 < args.Length)
                {
                    appDataFolderName = args[i + 1];
                }
                else if(args[i] == "-hWnd" && i+1 < args.Length)
                {
                    // Uses Parse rather than TryParse, so a non-numeric value throws here, before
                    // InitLog runs.
                    hWnd = Int64.Parse(args[i + 1]);
                }
                else if (args[i] == "-secrect" && i + 1 < args.Length)
                {
                    secrect = args[i + 1];
                }
                else if (args[i] == "-appkey" && i + 1 < args.Length)
                {
                    appKey = args[i + 1];
                }
                else if (args[i] == "-fid" && i + 1 < args.Length)
                {
                    fid = args[i + 1];
                } else if (args[i] == "-aki" && i+1 < args.Length)
                {
                    access_key_id = args[i + 1];
                } else if (args[i] == "-aks" && i + 1 < args.Length)
                {
                    access_secret = args[i + 1];
                } else if (args[i] == "-x" && i + 1 < args.Length)
                {
                    var x = args[i + 1];
                    Int32.TryParse(x, out X);
                } else if (args[i] == "-y" && i + 1 < args.Length)
                {
                    var y = args[i + 1];
                    Int32.TryParse(y, out Y);
                }
            }

            // Logging starts only after parsing, because the argument dump below goes to the file
            // listener that InitLog adds.
            InitLog();

            Trace.WriteLine("args:");
            // The flag on each pass decides whether the next item is printed; example: "-token abc
            // -uid 5" logs "-token", "***", "-uid", "5".
            bool hideNext = false;
            foreach (var item in args)
            {
                Trace.WriteLine(hideNext ? "***" : item);
                hideNext = item == "-token" || item == "-secrect" || item == "-aks";
            }

            // Defaulting here keeps GetLangID from a null lookup and gives the language loader an
            // id.
            if (String.IsNullOrEmpty(lang))
            {
                lang = "ENG";
            }

            ML.LoadLangResById(lang);
            GML.LoadFormsLangRes();

            Run();
        }

        private static void Run()
        {
            // A userType of 0 blanks uid and token, so only signed-in user types pass identity to
            // the feedback page; pid, client sign, version and type are always sent.
            FeedbackParams fparams = new FeedbackParams
            {
                baseUrl = FeedBackConst.apiFeedbackHtml5URL,
                fid = fid,
                theme = theme,
                Source = new FeedbackSource
                {
                    uid = (userType == 0) ? "" : uid,
                    token = (userType == 0) ? "" : tokenWithoutBearer,
                    pid = pid,
                    did = clientSign,
                    pv = version,
                    ut = userType.ToString()
                },
                lang = lang,
                attachmentPath = logPath
            };
            Point pos = new Point(X, Y);
            Application.Run(new FeedbackForm(fparams, pos));
        }

        private static void InitLog()
        {
            // Logs go under the machine-wide application data folder, not the per-user
            // AppDataPath.
            string app_logfolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);


            string folderName = Path.Combine(app_logfolder, "Syromex", "dr.fone", "log");
            logPath = folderName;
            if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }

            LogFileName = Path.Combine(folderName, "feedback.log");
            // Removes feedback.log once it exceeds 10 * 1024 * 1024 = 10,485,760 bytes, before the
            // listener opens it, so a fresh file starts instead of growing without bound.
            DeleteLogFile(LogFileName, 10 * 1024 * 1024);

            WMM.Configuration.BaseConfig.Instance.Connect.ProductName = "DrFoneToolKit_Win";
            WMM.Configuration.BaseConfig.Instance.Connect.LogFilePath = LogFileName;
            TextWriterTraceListener tr2 = new TimeTextWriterTraceListener(LogFileName);
            // Turning on DateTime is what makes TimeTextWriterTraceListener prefix each line with
            // a time.
            tr2.TraceOutputOptions |= TraceOptions.DateTime;
            Trace.Listeners.Add(tr2);
            Trace.WriteLine("");
            Trace.WriteLine("===============================================");
            Loger.Trace(String.Format("Program.Start Product={0}, Version={1}", productName, version));
            string strProcess = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Feedback\\SymeLio.exe");
            Loger.Trace(String.Format("Process: {0}", strProcess));

            // Set last, so every later Trace line is written to the file at once rather than held
            // in a buffer.
            Trace.AutoFlush = true;
        }

        /// <summary>
        /// Only WriteLine is overridden, so plain Write calls get no timestamp; the invariant
        /// culture gives the same month/day/year and 24-hour time layout on any system locale.
        /// </summary>
        internal class TimeTextWriterTraceListener : TextWriterTraceListener
        {
            public TimeTextWriterTraceListener(string fileName) : base(fileName)
            {
            }

            public override void WriteLine(string message)
            {
                if ((TraceOutputOptions & TraceOptions.DateTime) == TraceOptions.DateTime)
                {
                    Write(DateTime.Now.ToString(CultureInfo.InvariantCulture));
                    Write(" ");
                }

                base.WriteLine(message);
            }
        }

        /// <summary>
        /// Any failure while reading the size or deleting, such as the file being open elsewhere,
        /// is swallowed and the old file is kept.
        /// </summary>
        static void DeleteLogFile(string fileName, long fileSize)
        {
            if (fileName.Length > 0 && File.Exists(fileName))
            {
                try
                {
                    FileInfo info = new FileInfo(fileName);
                    long len = info.Length;
                    if (len > fileSize)
                    {
                        File.Delete(fileName);
                    }
                }
                catch
                {

                }
            }
        }
    }

    /// <summary>
    /// Adapts a raw window handle from another process to the IWin32Window that WinForms owner
    /// parameters expect.
    /// </summary>
    public class HandleWrapper : IWin32Window
    {
        public HandleWrapper(IntPtr handle)
        {
            _handle = handle;
        }

        public IntPtr Handle
        {
            get { return _handle; }
        }

        private readonly IntPtr _handle;
    }

    public class TokenTask : AsyncTask
    {
        public Token token;

        private string TokenUrl = "https://api.service-host.example/v3/user/client/token";

        /// <summary>
        /// Both credentials are copied from Program when the task is constructed, so Main must have
        /// parsed -secrect and -appkey before any TokenTask is created.
        /// </summary>
        private string AppSecret = Program.secrect;

        private string AppKey = Program.appKey;

        private string pid;
        private string clientSign;

        public TokenTask(string pid, string clientSign)
        {
            this.pid = pid;
            this.clientSign = clientSign;
        }

        protected override bool OnWork(object workUserState)
        {
            // Sent as a form-encoded body with the client-credentials grant type; the app key and
            // client details go in headers instead.
            var nvc = new System.Collections.Specialized.NameValueCollection
            {
                { "grant_type", "client_credentials" },
                { "app_secret", AppSecret }
            };

            try
            {
                using (var _webclient = new WebClient())
                {
                    _webclient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                    _webclient.Headers.Add("X-App-Key", AppKey);
                    _webclient.Headers.Add("X-Client-Type", "1");
                    _webclient.Headers.Add("X-Client-Sn", clientSign);
                    _webclient.Headers.Add("X-Prod-Id", pid);
                    _webclient.Headers.Add("X-Prod-Ver", Application.ProductVersion);
                    // The final URL comes from this helper and is stored back into the field, so a
                    // later run of the same task starts from the returned value.
                    TokenUrl = CommonFunction.CommonFunction.GetEffectiveFeedbackUrl(TokenUrl);
                    byte[] responseArray = _webclient.UploadValues(TokenUrl, nvc);
                    using (var reader = new StreamReader(new MemoryStream(responseArray), Encoding.UTF8))
                    {
                        var json = reader.ReadToEnd();
                        Loger.WriteLine(String.Format("Token response received, {0} bytes", responseArray.Length), LogLevel.Debug);
                        // The body is decoded as UTF-8 before JSON parsing; only its length is
                        // logged, not its content.
                        token = JsonConvert.DeserializeObject<Token>(json);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any network or parse failure is logged by message only, and token keeps its
                // previous value, which is null on a first run.
                Loger.WriteLine(ex.Message, LogLevel.Error);
            }

            // The base result is returned whether or not the request succeeded, so callers must
            // check Token for null.
            return base.OnWork(workUserState);
        }

        public Token Token
        {
            get { return this.token; }
        }
    }
}

/*
 * Runs the client side of the feedback service through one shared instance. Init reads the
 * product, version and language, then requests an access token. When that request ends, the first
 * usable token starts a download of the feedback form description and, if none is held yet, of
 * upload credentials. CreateTicket builds tickets and SubmitTicketData posts them, first zipping
 * the log folder and handing it to a helper process for upload when attachments are on. A timer
 * renews a lapsed token. Each network call runs on an AsyncTask and reports through an optional
 * callback. Results stay in fields that later calls read, so SubmitTicketData needs a token to
 * have been fetched first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CommonFunction;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utilities;
using WMM.Common;
using Syromex.UpgradeWrap.Tasks;
using SymeLio.Utils;

namespace SymeLio
{
    public class FeedBackMgr
    {
        /// <summary>
        /// The first Init copies these from Program; until then they are 0 and null, and token
        /// request headers and tickets carry those values.
        /// </summary>
        private int productID;
        private string prodcutVersion;

        /// <summary>
        /// Default source folder for the attachment zip; AttachmentPath can replace it before a
        /// submit.
        /// </summary>
        private string attachmentPath = Path.Combine(Application.StartupPath, "log");

        private UserTokenInfo userTokenInfo;//Token相关信息
        /// <summary>
        /// Stored as a long but only ever set from the int TickCount; the validity check casts it
        /// back to int so the subtraction wraps the same way the counter does.
        /// </summary>
        private long GetAccess_tokenTime;//获得AccessToken的时间，用于计算有效期
        private AliSTSInfo aliCredentialInfo;//用于上传日志文件
        private string lang;//反馈内容界面的字段多语言

        private System.Threading.Timer refreshTocken;//每隔30min刷新一次Token

        /// <summary>
        /// Comes from the first Init and fires only when a token reply leads to a form download;
        /// later Init calls get the cached form directly.
        /// </summary>
        private EventHandler getDynimicCompleteCallBack;

        /// <summary>
        /// Stays null until a form reply parses, and while it is null every token completion that
        /// has a token retries the download.
        /// </summary>
        private DynamicForm dynamicForm;//反馈界面的动态字段数据

        /// <summary>
        /// Set at the start of the first Init, before any request, so a second call never starts
        /// another token request, even if the first one failed.
        /// </summary>
        private bool inited;//是否已经初始化
        public delegate void SubmitCompletedHandler(bool success, string message);
        /// <summary>
        /// The message is the uploader's log address, which is null when the credentials request
        /// failed before an address was built.
        /// </summary>
        public event SubmitCompletedHandler SubmitCompleted;


        /// <summary>
        /// Private, so Instance is the only way to build it. The timer's first tick comes 30
        /// minutes after creation and then repeats every 30 minutes (30 * 60 * 1000 = 1,800,000
        /// ms), on a thread-pool thread.
        /// </summary>
        private FeedBackMgr()
        {
            refreshTocken = new System.Threading.Timer((sender) =>
            {
                //if true is valid 
                if (ChekAccessTockenValid())
                {
                    // A still valid token is left alone; the next tick checks again.
                    return;
                }
                // With no token yet, or an error reply without data, a new token is requested
                // without a refresh token.
                GetUserAccessToken(userTokenInfo?.data?.access_token);

            }, null, 30 * 60 * 1000, 30 * 60 * 1000);
        }

        private static FeedBackMgr instance;
        /// <summary>
        /// Creates the instance on first read and returns the same one afterwards; creating it also
        /// starts the renewal timer.
        /// </summary>
        public static FeedBackMgr Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FeedBackMgr();
                }
                return instance;
            }
        }

        /// <summary>
        /// Maps the three-letter Program.lang code to the language value sent with the form
        /// request. For example, "JPN" gives "jp"; "PTG" and "BAR" both give "br"; any code not in
        /// the table gives "en".
        /// </summary>
        private string GetLangID()
        {
            Dictionary<string, string> map = new Dictionary<string, string>()
            {
                ["ENG"] = "en",
                ["DEU"] = "de",
                ["ESP"] = "es",
                ["FRA"] = "fr",
                ["ITA"] = "it",
                ["NLD"] = "nl",
                ["PTG"] = "br",
                ["BAR"] = "br",
                ["JPN"] = "jp",
                ["RUS"] = "ru",
                ["CHS"] = "zh-cn",
                ["CHT"] = "zh-tw",
                ["ARA"] = "ar",
                ["KOR"] = "ko",
                ["IDN"] = "id",
            };

            string resId = "en";
            // TryGetValue sets resId to null on a miss, so the default is assigned again inside
            // the branch.
            if (!map.TryGetValue(Program.lang, out resId))
            {
                resId = "en";
            }
            return resId;
        }

        /// <summary>
        /// 初始化FeedBack
        /// </summary>
        public void Init(EventHandler getDynimicCompleteCallBack = null)
        {

            try 
            {
                // Only the first call sets up state and starts the token request, and the callback
                // passed then fires after the form download. Later calls invoke their callback at
                // once, synchronously, with the cached form, which is null if the download has not
                // finished or has failed.
                if (!inited)
                {
                    inited = true;
                    productID = Program.pid;
                    prodcutVersion = Program.version;
                    lang = GetLangID();

                    this.getDynimicCompleteCallBack = getDynimicCompleteCallBack;

                    // Called without a refresh token, so the request asks for a fresh token.
                    GetUserAccessToken();
                }
                else if (getDynimicCompleteCallBack != null)
                {
                    getDynimicCompleteCallBack(null, new DynamicFormEventArgs(dynamicForm));
                }
            }
            catch (Exception err)
            {
                // Exceptions are logged, not rethrown; inited is already true, so later calls do
                // not repeat a failed first setup.
                Loger.Write(err);
            }
        }

        /// <summary>
        /// Runs the upload on a background task and raises SubmitCompleted from the completion
        /// callback, passing the result and the uploaded log address.
        /// </summary>
        public void UploadLogs(FeedbackLogUploaderParams aParams)
        {
            // Both lambdas capture these: the worker sets them and the completion callback reports
            // them.
            bool bResult = false;
            string log_address = "";
            AsyncTask task = new AsyncTask((AsyncTask Sender, object obj) =>
            {
                // A new uploader per call; it gets its own credentials from the parameters and
                // does not use this class's token or aliCredentialInfo.
                FeedbackLogUploader uploader = new FeedbackLogUploader();
                bResult = uploader.Call(aParams);
                log_address = uploader.log_url;
                return false;
            },
            null,
            (object Sender, AsyncTaskCompletedEventArgs e) =>
            {
                if (bResult)
                {
                    Loger.WriteLine("UploadLogs success!", LogLevel.Debug);
                }
                else
                {
                    Loger.WriteLine("UploadLogs fail!", LogLevel.Debug);
                }

                if (SubmitCompleted != null)
                {
                    SubmitCompleted(bResult, log_address);
                }
            },
            null);
            task.Start();
        }

        /// <summary>
        /// 获取UserAccessToken
        /// </summary>
        /// <param name="refresh_token">刷新Token时传入的值</param>
        public void GetUserAccessToken(string refresh_token = "", EventHandler completeCallBack = null)
        {
            AsyncTask task = new AsyncTask((AsyncTask Sender, object obj) =>
            {
                //进行中相关逻辑
                string secretKey = Program.secrect;
                string appKey = Program.appKey;

                NameValueCollection parameters = new NameValueCollection();
                // Always a client_credentials grant; a refresh token, when given, is sent as an
                // extra field.
                parameters.Add("grant_type", "client_credentials");
                parameters.Add("app_secret", secretKey);
                // An empty or null value leaves the field out.
                if (!string.IsNullOrEmpty(refresh_token))
                {
                    parameters.Add("refresh_token", refresh_token);
                }

                // UploadValues posts the collection as form fields.
                using (WebClient client = new WebClient())
                {
                    client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                    client.Headers.Add("X-App-Key", appKey);
                    client.Headers.Add("X-Client-Type", "1");
                    client.Headers.Add("X-Client-Sn", Program.clientSign);
                    client.Headers.Add("X-Prod-Id", productID.ToString());
                    client.Headers.Add("X-Prod-Ver", prodcutVersion);

                    try
                    {
                        byte[] binResponse = client.UploadValues(WSIDConst.apiGetAccessTokenURL, parameters);
                        using (StreamReader reader = new StreamReader(new MemoryStream(binResponse), Encoding.UTF8))
                        {
                            // The parsed reply replaces userTokenInfo and restarts the clock, even
                            // when it carries an error code and no data. On a network or parse
                            // error, both keep their old values.
                            string jsonResponse = reader.ReadToEnd();
                            // Only the reply's length is logged, not its content.
                            Loger.WriteLine(string.Format("AccessToken response length: {0}", jsonResponse.Length), LogLevel.Information);
                            //用json反序列化工具进行反序列化
                            userTokenInfo = JsonConvert.DeserializeObject<UserTokenInfo>(jsonResponse);
                            //记录Token开始的时间
                            GetAccess_tokenTime = Environment.TickCount;
                        }
                    }
                    catch (WebException err)
                    {
                        // Errors are only logged; the completion callback still runs.
                        Loger.Write(err);
                    }
                    catch (Exception err)
                    {
                        Loger.Write(err);
                    }
                }
                return false;
            }, null,
            (object Sender, AsyncTaskCompletedEventArgs e) =>
            {
                //完成后相关逻辑
                if (completeCallBack != null)
                {
                    // The callback always runs with whatever userTokenInfo holds after this
                    // attempt, which may be the previous reply or null.
                    completeCallBack(null, new UserTokenEventArgs(userTokenInfo));
                }

                //首次获取反馈窗体数据
                if (dynamicForm == null && userTokenInfo != null && userTokenInfo.data != null && !string.IsNullOrEmpty(userTokenInfo.data.access_token))
                {
                    // Runs after every token reply that has a token until a form has parsed, so
                    // the next renewal retries a failed download.
                    GetDynamicFormData(userTokenInfo.data.access_token, productID, lang, getDynimicCompleteCallBack);
                }

                //获取上传信息
                if (aliCredentialInfo == null)
                {
                    // Requested after each token reply until credentials are held;
                    // GetAliCredentialInfo returns at once while userTokenInfo is still null.
                    GetAliCredentialInfo("rw");
                }
            },
            null);
            task.Start();
        }

        /// <summary>
        /// 检验Token是否有效
        /// </summary>
        /// <returns>true : false</returns>
        public bool ChekAccessTockenValid()
        {
            // No reply, or a reply without data, counts as invalid.
            if (userTokenInfo == null || userTokenInfo.data == null)
            {
                return false;
            }
            //今获取的Token有效时间不能仅仅微秒，可能还要减去一个获取Token的时间，统一的算了
            if(unchecked(System.Environment.TickCount - (int)GetAccess_tokenTime) > (userTokenInfo.data.expires_in*1000))
            {
                return false;
            }
            return true;

        }
        /// <summary>
        /// 获取需要上传文件的相关信息
        /// </summary>
        /// <param name="op">上传信息的用途，rw代表可以上传文件和下载文件</param>
        public void GetAliCredentialInfo(string op = "rw", EventHandler completeCallBack = null)
        {
            // Without any token reply, nothing is requested and completeCallBack is never called.
            if (userTokenInfo == null)
            {
                return;
            }
            AsyncTask task = new AsyncTask((AsyncTask Sender, object obj) =>
            {
                using (WebClient client = new WebClient())
                {
                    try
                    {
                        client.Headers.Add("Content-Type", "application/json");
                        // A token reply without data throws here; the catch below logs it and
                        // aliCredentialInfo keeps its old value.
                        client.Headers.Add("Authorization", string.Format("Bearer {0}", userTokenInfo.data.access_token));
                        // op goes into the URL template; the call from GetUserAccessToken passes
                        // "rw".
                        string apiURL = string.Format(WSIDConst.apiGetAliCredentialURL, op);
                        byte[] binResponse = client.DownloadData(apiURL);
                        using (StreamReader reader = new StreamReader(new MemoryStream(binResponse), Encoding.UTF8))
                        {
                            string jsonResponse = reader.ReadToEnd();
                            Loger.WriteLine(string.Format("AliCredential response length: {0}", jsonResponse.Length), LogLevel.Information);
                            // Replaced even by an error reply; SubmitTicketData checks data before
                            // using it.
                            aliCredentialInfo = JsonConvert.DeserializeObject<AliSTSInfo>(jsonResponse);
                        }
                    }
                    catch (WebException err)
                    {
                        Loger.Write(err);
                    }
                    catch (Exception err)
                    {
                        Loger.Write(err);
                    }
                }
                return false;
            }, null,
            (object Sender, AsyncTaskCompletedEventArgs e) =>
            {
                if (completeCallBack != null)
                {
                    // The callback gets aliCredentialInfo as it stands after this attempt,
                    // possibly the previous value or null.
                    completeCallBack(null, new AliSTSEventArgs(aliCredentialInfo));
                }
            },
            null);
            task.Start();
        }

        /// <summary>
        /// 传入Ticket的相关信息，制作一个Ticket对象
        /// </summary>
        public Ticket CreateTicket(string title, string content, string email)
        {
            // The fourth argument is an empty string. Product ID and version come from Init, so a
            // ticket made before Init carries 0 and null.
            return new Ticket(title, content, email, "", this.productID, this.prodcutVersion);
        }


        /// <summary>
        /// 提交Ticket数据
        /// </summary>
        /// <param name="ticket">制作好的Ticket对象</param>
        public void SubmitTicketData(Ticket ticket, EventHandler completeCallBack = null)
        {

            // A null ticket returns without starting a task or calling the callback.
            if (ticket == null)
            {
                return;
            }
            bool bResult = false;
            AsyncTask task = new AsyncTask((AsyncTask Sender, object obj) =>
            {
                //one request
                string AccessToken = this.userTokenInfo.data.access_token;
                // Without upload credentials or a written zip the ticket goes without attachment.
                string zipPath = this.Attachment && aliCredentialInfo != null && aliCredentialInfo.data != null ? CreateZipFile() : "";
                // CreateZipFile can return an empty string, or a path it never wrote when no
                // matching files were found; File.Exists filters out both.
                if (File.Exists(zipPath))
                {
                    //含附件
                    // The attachment metadata is added to the ticket before the upload and does
                    // not depend on whether the upload succeeds.
                    string skey = aliCredentialInfo.data.upload_dir.TrimEnd('/') + "/" + Path.GetFileName(zipPath);
                    FileInfo fileInfo = new FileInfo(zipPath);
                    // The object key is upload_dir without trailing slashes plus the zip name, so
                    // "feedback/" and "a.zip" give "feedback/a.zip". The ticket entry and the
                    // upload use the same key.
                    ticket.AddAttachment(skey, Path.GetFileName(zipPath), fileInfo.Length, "zip", "",
                        aliCredentialInfo.data.region, aliCredentialInfo.data.bucket);

                    // The upload runs in a separate helper process created through remoting; if no
                    // helper is created, the ticket is still posted with its attachment entry.
                    RemoteFeedBackHelper helper = RemoteFeedBackHelper.CreateInstance();
                    if (helper != null)
                    {
                        // After a put that does not throw, the helper deletes the folder holding
                        // the zip.
                        helper.UploadAttachment(zipPath, aliCredentialInfo.data.bucket, aliCredentialInfo.data.access_key_id,
                            aliCredentialInfo.data.access_key_secret, aliCredentialInfo.data.security_token, skey);
                    }
                }

                using (WebClient client = new WebClient())
                {
                    try
                    {
                        client.Headers.Add("Content-Type", "application/json");
                        client.Headers.Add("Authorization", string.Format("Bearer {0}", AccessToken));
                        string content = ticket.ToString();
                        Loger.WriteLine(content, LogLevel.Information);
                        // Posts the ticket's string form with the token read at the start of this
                        // task; a token that lapsed in the meantime is not renewed here.
                        string response = client.UploadString(WSIDConst.ApiTicketBaseUrl, "Post", ticket.ToString());
                        Loger.WriteLine(response, LogLevel.Debug);
                        JObject jresult = JObject.Parse(response);
                        if (jresult != null)
                        {
                            // Success only when the reply's code renders as "0"; a reply without a
                            // code throws, is logged below, and counts as failure.
                            bResult = jresult["code"].ToString() == "0";
                            return bResult;
                        }

                    }
                    catch (WebException err)
                    {
                        Loger.Write(err);
                    }
                    catch (Exception err)
                    {
                        Loger.Write(err);
                    }
                }
                bResult = false;
                return false;
            }, null,
            (object Sender, AsyncTaskCompletedEventArgs e) =>
            {
                if (completeCallBack != null)
                {
                    // bResult is false on every path that does not see code 0.
                    completeCallBack(null, new SubmitTicketEventArgs(bResult));
                }
            },
            null);
            task.Start();
        }
        /// <summary>
        /// 获取反馈窗体上的动态数据
        /// </summary>
        /// <param name="bearerToken">当前请求Token</param>
        /// <param name="product_id">请求产权的产品ID</param>
        /// <param name="lang">动态表单数据的语言</param>
        /// <param name="completeCallBack">返回的动态数据</param>
        public void GetDynamicFormData(string bearerToken, int product_id, string lang = "en", EventHandler completeCallBack = null)
        {
            AsyncTask task = new AsyncTask((AsyncTask Sender, object obj) =>
            {
                using (WebClient client = new WebClient())
                {
                    try
                    {
                        client.Headers.Add("Content-Type", "application/json");
                        client.Headers.Add("Authorization", string.Format("Bearer {0}", bearerToken));

                        // A "zh" language is sent as an empty value.
                        if (lang == "zh")
                        {
                            lang = "";
                        }
                        // The URL template takes the product ID first and the language second.
                        string apiURL = string.Format(WSIDConst.ApiDynamicBaseUrl, product_id, lang);
                        //获取反馈窗体上需要客户填写的输入数据及格式
                        byte[] binResponse = client.DownloadData(apiURL);
                        using (StreamReader reader = new StreamReader(new MemoryStream(binResponse), Encoding.UTF8))
                        {
                            string jsonResponse = reader.ReadToEnd();
                            // Replaces the cached form even when the reply has a non-zero code; on
                            // an error the old form stays.
                            dynamicForm = JsonConvert.DeserializeObject<DynamicForm>(jsonResponse);
                        }
                    }
                    catch (WebException err)
                    {
                        Loger.Write(err);
                    }
                    catch (Exception err)
                    {
                        Loger.Write(err);
                    }
                }
                return false;
            }, null,
           (object Sender, AsyncTaskCompletedEventArgs e) =>
           {
               if (completeCallBack != null)
               {
                   // The callback gets the cached form, which is null if no form has ever parsed.
                   completeCallBack(null, new DynamicFormEventArgs(dynamicForm));
               }
           },
           null);
            task.Start();
        }

        /// <summary>
        /// Null until a form reply has been parsed.
        /// </summary>
        public DynamicForm DynamicFormData
        {
            get { return this.dynamicForm; }
        }

        /// <summary>
        /// SubmitTicketData tries a zip attachment only when this is true; it starts false.
        /// </summary>
        public bool Attachment
        {
            get;
            set;
        }

        /// <summary>
        /// CreateZipFile reads this at submit time, so a change applies to the next submit.
        /// </summary>
        public string AttachmentPath
        {
            get { return attachmentPath; }
            set { attachmentPath = value; }
        }

        /// <summary>
        /// Copies the log folder into its own "zip" subfolder and zips only the .png, .log and .txt
        /// files found there. The match is case-sensitive. The zip is written into that copy, which
        /// the upload helper deletes as a whole, so the logs themselves stay.
        /// </summary>
        private string CreateZipFile()
        {
            //收集本地日志文件，生成一个压缩包
            string logPath = string.Empty;
            string zipPath = string.Empty;
            // An empty path yields an empty result and no attachment.
            if (!string.IsNullOrEmpty(attachmentPath))
            {
                logPath = Path.Combine(attachmentPath, "zip");
                bool bCpy = CommonFunction.CommonFunction.CopyDirIntoDestDirectory(attachmentPath, logPath, true);
                // If the copy fails, zipPath stays empty.
                if (bCpy)
                {
                    string[] files = Directory.GetFiles(logPath, "*.*", SearchOption.AllDirectories);
                    // A new GUID per call keeps the zip name unique inside the copy folder.
                    zipPath = Path.Combine(logPath, string.Format("{0}.zip", Guid.NewGuid().ToString()));

                    List<string> Paths = new List<string>();
                    foreach (string file in files)
                    {
                        if (file.EndsWith(".png") || file.EndsWith(".log") || file.EndsWith(".txt"))
                        {
                            Paths.Add(file);
                        }
                    }

                    // With no matching files, nothing is written but the path is still returned;
                    // SubmitTicketData's File.Exists check then drops the attachment.
                    if (Paths.Count > 0)
                    {
                        ZipHelper.ZipFileList(Paths.ToArray(), zipPath);
                    }
                }
            }

            return zipPath;
        }
    }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class OSS
    {
        public int code;
        public string msg;
        [JsonProperty(PropertyName = "data")]
        public OSSData data;
    }
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class OSSData
    {
        public string bucket;
        public string region;
        public string upload_dir;
        public string access_key_id;
        public string access_key_secret;
        public string security_token;
    }
    /// <summary>
    /// ChekAccessTockenValid and the first-form check in GetUserAccessToken treat a reply with null
    /// data as having no token.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class UserTokenInfo
    {
        public long code;
        public string msg;
        public TokenData data;
    }
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class Token
    {
        public int code;
        [JsonProperty(PropertyName = "data")]
        public TokenData data;
        public string msg;
    }
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class TokenData
    {
        public string access_token;
        /// <summary>
        /// Seconds; ChekAccessTockenValid multiplies it by 1000 to compare it with TickCount
        /// milliseconds.
        /// </summary>
        public long expires_in;
        public string scope;
        public string token_type;
    }

    /// <summary>
    /// Carries the userTokenInfo held when a token request finished, possibly null.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class UserTokenEventArgs : EventArgs
    {
        public UserTokenEventArgs(UserTokenInfo tokenData)
        {
            this.tokenData = tokenData;
        }

        private UserTokenInfo tokenData;

        public UserTokenInfo UserTokenData
        {
            get
            {
                return this.tokenData;
            }
        }
    }

    /// <summary>
    /// Carries the credentials held when a credentials request finished, possibly null.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class AliSTSEventArgs : EventArgs
    {
        public AliSTSEventArgs(AliSTSInfo aliSTSInfo)
        {
            this.aliSTSInfo = aliSTSInfo;
        }

        private AliSTSInfo aliSTSInfo;

        public AliSTSInfo STSInfo
        {
            get
            {
                return this.aliSTSInfo;
            }
        }
    }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class AliSTSInfo
    {
        public long code;
        public string msg;
        /// <summary>
        /// SubmitTicketData attaches a zip only when this is non-null, and reads the upload folder,
        /// region, bucket and the three key values from it.
        /// </summary>
        public AliSTSData data;
    }
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class AliSTSData
    {
        public string bucket;
        public string region;
        public string upload_dir;
        public string access_key_id;
        public string access_key_secret;
        public string security_token;
    }

}

/*
 * Uploads a zipped copy of the log folder for one feedback record in three steps. Call runs them
 * in order and stops at the first failure. GetSTS posts the caller's key, product and version to
 * get upload credentials into sts. UploadLogs zips a temporary copy of the folder and puts it in
 * the bucket under sts.data.RootDir, setting log_url. RelateFeedBackID posts that file's https
 * address together with the record's relate_id. Each step reads fields filled by the earlier ones,
 * so they depend on Call having set m_params first. Network and file errors are logged and turned
 * into a false result.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using CommonFunction;
using Newtonsoft.Json;
using Utilities;
using Aliyun.OSS.Common;
using WMM.Common;
using SymeLio.Utils;
using Aliyun.OSS;

namespace SymeLio 
{
    internal class FeedbackLogUploader
    {
        /// <summary>
        /// Object key of the uploaded zip, RootDir plus file name, not a full URL; stays null when
        /// GetSTS fails, and callers read it after Call.
        /// </summary>
        public string log_url;
        FeedbackLogUploaderParams m_params = null;
        APIResult<FeedbackAliSTSData> sts = null;
        /// <summary>
        /// Temporary copy folder made by CreateLogZipFile; the finally block in UploadLogs deletes
        /// it.
        /// </summary>
        string m_copyDirPath = null;

        public bool Call(FeedbackLogUploaderParams aParams)
        {
            Loger.WriteLine("FeedbackLogUploader Begin", LogLevel.Debug);

            m_params = aParams;

            Loger.WriteLine("GetSTS", LogLevel.Trace);
            // Without credentials nothing is uploaded, and the failure is logged only at debug
            // level.
            if (GetSTS() != true)
            {
                Loger.WriteLine("Feedback logs upload failed", LogLevel.Debug);
                return false;
            }
            Loger.WriteLine("UploadLogs", LogLevel.Trace);
            if (UploadLogs() != true)
            {
                CollectVCU_feedback_upload_log(aParams.relate_id, log_url, "failed");
                Loger.WriteError("Feedback logs upload failed");
                return false;
            }

            CollectVCU_feedback_upload_log(aParams.relate_id, log_url, "success");

            Loger.WriteLine("RelateFeedBackID", LogLevel.Trace);
            if(RelateFeedBackID() != true)
            {
                CollectVCU_feedback_submit_log_info(aParams.relate_id, log_url, "failed");
                Loger.WriteError("Feedback logs relate failed");
                return false;
            }

            CollectVCU_feedback_submit_log_info(aParams.relate_id, log_url, "success");

            Loger.WriteLine("FeedbackLogUploader success", LogLevel.Debug);
            return true;
        }

        private bool GetSTS()
        {
            using (var tc = new TimeoutWebClient(3000, 3))
            {
                try
                {
                    tc.Headers.Add("Content-Type", "application/json");
                    GetSTSParams aParams = new GetSTSParams();
                    aParams.access_key_id = m_params.access_key_id;
                    aParams.pid = m_params.pid;
                    aParams.pver = m_params.pver;
                    string response = tc.UploadString(FeedBackConst.apiGetFeedbackAliCredentialURL, "Post", aParams.ToString());
                    Loger.WriteLine(string.Format("GetSTS response length: {0}", response.Length), LogLevel.Debug);
                    sts = JsonConvert.DeserializeObject<APIResult<FeedbackAliSTSData>>(response);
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

            // Only a parsed reply sets sts, so a failed request and a reply with a non-zero code
            // both give false.
            return sts != null && sts.code == 0;
        }


        /// <summary>
        /// Tries up to MaxErrorRetry puts of the local file and returns true on the first HTTP 200.
        /// After each failed try, including the last, it sleeps ConnectionTimeout ms. UploadLogs
        /// passes 20000 and 5, so a file that never uploads costs five tries and 100 s of sleep.
        /// The same values also go into the client configuration, whose own retries come on top of
        /// this loop.
        /// </summary>
        public bool UploadFileToOssWithRetry(string LocalFileName, string ossFileName, FeedbackAliSTSData data, int ConnectionTimeout = 10000, int MaxErrorRetry = 3)
        {
            ClientConfiguration conf = new ClientConfiguration();
            conf.ConnectionTimeout = ConnectionTimeout;
            conf.MaxErrorRetry = MaxErrorRetry;
            string EndPoint = data.EndPoint;

            if (EndPoint.IndexOf("https://") == -1)
            {
                EndPoint = "https://" + EndPoint;
            }

            OssClient client = new OssClient(EndPoint, data.AccessKeyId, data.AccessKeySecret, data.SecurityToken, conf);
            if (client != null)
            {
                // Empty metadata, reused for every try.
                ObjectMetadata objectMetadata = new ObjectMetadata();

                for (int i = 0; i < MaxErrorRetry; i++)
                {
                    Loger.WriteLine(string.Format("try UploadFileToOssWithRetry {0} MaxErrorRetry:{1}", i, MaxErrorRetry)
                        + string.Format(" srcSubtitleFilename: {0} ossFileName: {1} ConnectionTimeout: {2}", LocalFileName, ossFileName, ConnectionTimeout), LogLevel.Debug);
                    var result = default(Aliyun.OSS.PutObjectResult);

                    try
                    {
                        result = client.PutObject(data.BucketName, ossFileName, LocalFileName, objectMetadata);
                        // A non-200 result is not an exception, so it falls through to the sleep
                        // and the next try.
                        if (result.HttpStatusCode == System.Net.HttpStatusCode.OK)
                        {
                            Loger.WriteLine("UploadFileToOssWithRetry Success", LogLevel.Debug);
                            return true;
                        }
                    }
                    catch (WebException err)
                    {
                        Loger.WriteLine(string.Format("{0}/{1} WebException", EndPoint, ossFileName), LogLevel.Error);
                        Loger.Write(err);
                    }
                    catch (Exception err)
                    {
                        Loger.WriteLine(string.Format("{0}/{1} Exception", EndPoint, ossFileName), LogLevel.Error);
                        Loger.Write(err);
                    }

                    Thread.Sleep(ConnectionTimeout);
                }
            }

            return false;
        }


        /// <summary>
        /// Always deletes the temporary zip and the copied log folder afterwards, whether the
        /// upload worked or not.
        /// </summary>
        private bool UploadLogs()
        {
            // zipPath can be empty or name a file that was never written; the upload then fails
            // and the method returns false.
            string zipPath = CreateLogZipFile();
            try
            {
                // With RootDir "r" and zip "x.zip", log_url is "r/x.zip". It is set before the
                // upload, so a failed upload still leaves an address for the failure report.
                log_url = string.Format("{0}/{1}", sts.data.RootDir, Path.GetFileName(zipPath));
                FeedbackAliSTSData data = sts.data;
                if (UploadFileToOssWithRetry(zipPath, log_url, data, 20000, 5))
                {
                    return true;
                }

                try
                {
                    // The size is only logged; a missing file throws and the error is ignored.
                    long fileSize = new FileInfo(zipPath).Length;
                    Loger.WriteLine("Feedback zip file size: " + fileSize, LogLevel.Debug);
                }
                catch
                {
                    
                }

                return false;
            }
            finally
            {
                // Both deletions run on every path, including exceptions.
                CommonFunction.CommonFunction.DeleteFile(zipPath, "");
                CommonFunction.CommonFunction.DeleteDirectory(m_copyDirPath);
            }


        }

        private bool RelateFeedBackID()
        {
            using (var tc = new TimeoutWebClient(3000, 3))
            {
                try
                {
                    tc.Headers.Add("Content-Type", "application/json");
                    string url = FeedBackConst.apiGetFeedbackLogRelateURL;
                    Loger.WriteLine(string.Format("RelateFeedBack url: {0}", url), LogLevel.Debug);
                    FeedbackAliSTSData data = sts.data;
                    string https = string.Format("https://{0}.{1}/{2}", data.BucketName, data.EndPoint, log_url);
                    FeedbackRelateParams aParams = new FeedbackRelateParams();
                    aParams.access_key_id = m_params.access_key_id;
                    aParams.pid = m_params.pid;
                    aParams.pver = m_params.pver;
                    aParams.relate_id = m_params.relate_id;
                    aParams.log_url = https;

                    string postData = aParams.ToString();


                    // The post data, and later the reply, are also sent through TcpSendReporter
                    // under these two names.
                    TcpSendReporter.Instance.Send("Feedback_RelatePostData", postData);
                    Loger.WriteLine(string.Format("RelateFeedBack post data: {0}", postData), LogLevel.Debug);
                    string response = tc.UploadString(url, "Post", postData);
                    Loger.WriteLine(string.Format("RelateFeedBack post result: {0}", response), LogLevel.Debug);
                    TcpSendReporter.Instance.Send("Feedback_RelateResultData", response);
                    Loger.WriteLine(response, LogLevel.Debug);
                    APIResult<object> apiResult = JsonConvert.DeserializeObject<APIResult<object>>(response);
                    // Only code 0 counts as related.
                    return apiResult.code == 0;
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
        }

        private string CreateLogZipFile()
        {
            string zipPath = string.Empty;
            string attachmentPath = m_params.attachmentPath;
            // An empty attachmentPath returns an empty path and leaves m_copyDirPath null.
            if (!string.IsNullOrEmpty(m_params.attachmentPath))
            {
                //使用路径下的Temp路径
                string tempPath = Path.Combine(CommonFunction.CommonFunction.CommonAppDataFolder(Program.AppDataPath), "Temp");
                if (!System.IO.Directory.Exists(tempPath))
                {
                    CommonFunction.CommonFunction.CreateDir(tempPath);
                }

                // Next(10000, 99999) gives five digits from 10000 to 99998, as in "zip12345". An
                // existing folder of that name is deleted first, so the copy starts empty.
                string destDirPath = Path.Combine(tempPath, $"zip{new Random().Next(10000, 99999)}");
                // Recorded before the copy, so UploadLogs deletes the folder even if later steps
                // fail.
                m_copyDirPath = destDirPath;
                if (Directory.Exists(destDirPath))
                {
                    CommonFunction.CommonFunction.DeleteDirectory(destDirPath);
                }
                Directory.CreateDirectory(destDirPath);
                bool bCp = CommonFunction.CommonFunction.CopyDirIntoDestDirectory(attachmentPath, destDirPath, true);
                if (!bCp)
                {
                    Loger.WriteLine("CopyDirIntoDestDirectory failed.", LogLevel.Debug);
                    // The caller receives the empty string and deletes the copy folder.
                    return zipPath;
                }

                // The zip sits in Temp beside the copy folder, not inside it, so UploadLogs
                // deletes it separately.
                zipPath = Path.Combine(tempPath, $"{Guid.NewGuid().ToString()}.zip");
                try
                {
                    string zipExePath = Path.Combine(Application.StartupPath, "zip.exe");
                    // The zip.exe in the startup folder is tried first, and only a false return
                    // falls back to ZipHelper. An exception from either is logged, and the path is
                    // returned even though no file was written.
                    bool bZ = ZipExHelper.CompressDirectory(zipExePath, destDirPath, zipPath);
                    if (!bZ)
                    {
                        Loger.WriteLine("CompressDirectory failed: ", LogLevel.Debug);
                        ZipHelper.ZipDirectory(destDirPath, zipPath);
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("ZipDirectory failed: " + ex.Message, LogLevel.Debug);
                }
            }

            return zipPath;
        }

        private void CollectVCU_feedback_upload_log(string record_id, string log_address, string upload_state)
        {
        }

        private void CollectVCU_feedback_submit_log_info(string record_id, string log_address, string upload_state)
        {
        }

    }
}

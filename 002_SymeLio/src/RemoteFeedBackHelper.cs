/*
 * Uploads a feedback zip from a separate process. CreateInstance asks the remoting layer for a
 * single-use instance hosted in FeedBackHelper.exe, and RegisterFactory registers this type as
 * that class factory. UploadAttachment then puts the file into the bucket with temporary
 * credentials and removes its folder.
 */
using Aliyun.OSS;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Syromex.Forms;
using Syromex.Remoting;

namespace SymeLio
{
    public class RemoteFeedBackHelper : RemotingObject
    {
        private RegistrationConnectionType connectionType;

        public RemoteFeedBackHelper()
        { }


        public static RemoteFeedBackHelper CreateInstance()
        {
            return CreateInstance(RegistrationConnectionType.SingleUse);
        }

        public static RemoteFeedBackHelper CreateInstance(RegistrationConnectionType connectionType)
        {
            return (RemoteFeedBackHelper)RemotingHelper.CreateRemotingInstance("FeedBackHelper.exe", typeof(RemoteFeedBackHelper), connectionType);
        }

        public static bool RegisterFactory()
        {
            return RemotingObject.RegisterClassFactory(typeof(RemoteFeedBackHelper), RegistrationConnectionType.SingleUse);
        }

        /// <summary>
        /// Every error is swallowed, and SimpleApplication.Exit runs at the end whether or not the
        /// put worked.
        /// </summary>
        public void UploadAttachment(string zipPath, string BucketName, string id, string secret, string token, string skey, bool bDownload = false)
        {
            Aliyun.OSS.Common.ClientConfiguration conf = new Aliyun.OSS.Common.ClientConfiguration();
            string endPoint = "https://oss-us-west-1.aliyuncs.com";
            OssClient client = new OssClient(endPoint, id, secret, token, conf);
            if (client != null)
            {
                try
                {
                    Trace.WriteLine(string.Format("upload file sucess, id:{0}", id));
                    Trace.WriteLine(string.Format("upload file sucess, BucketName:{0} dir:{1}, fileName: {2}", BucketName, skey, zipPath));
                    client.PutObject(BucketName, skey, zipPath);
                    Trace.WriteLine("upload success");
                    // Deletes the whole folder holding the zip, and only after a put that did not
                    // throw.
                    ClearTempDirectory(Path.GetDirectoryName(zipPath));
                    if (bDownload)
                    {
                        // With bDownload, the object is read back into a new GUID-named zip in the
                        // system temp folder.
                        OssObject obj = client.GetObject(BucketName, skey);
                        using (Stream content = obj.Content)
                        using (FileStream stream = new FileStream(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".zip"), FileMode.CreateNew))
                        {
                            StreamHelper.CopyTo(content, stream);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            SimpleApplication.Exit();
        }

        private static void ClearTempDirectory(string dir)
        {
            try
            {
                // Recursive delete; any error, such as a locked file, is ignored.
                System.IO.Directory.Delete(dir, true);
            }
            catch (Exception)
            {

            }
        }
    }
}

// Stand-in for the Aliyun OSS client (Aliyun.OSS): stores and reads objects in a local folder, one subfolder per bucket.
using System;
using System.IO;
using System.Net;
using Aliyun.OSS.Common;

namespace Aliyun.OSS.Common
{
    public class ClientConfiguration
    {
        public int ConnectionTimeout { get; set; } = -1;

        public int MaxErrorRetry { get; set; } = 3;
    }
}

namespace Aliyun.OSS
{
    public class ObjectMetadata
    {
    }

    public class PutObjectResult
    {
        public HttpStatusCode HttpStatusCode { get; internal set; }
    }

    public class OssObject
    {
        public string BucketName { get; internal set; }

        public string Key { get; internal set; }

        public Stream Content { get; internal set; }
    }

    public class OssClient
    {
        /// <summary>Folder holding the buckets: OSS_LOCAL_ROOT, else "oss" in the temp folder.</summary>
        public static string LocalRoot { get; set; } = Environment.GetEnvironmentVariable("OSS_LOCAL_ROOT") ?? Path.Combine(Path.GetTempPath(), "oss");

        private readonly string endpoint;

        /// <summary>
        /// The security token and configuration are ignored in this stub; the Aliyun client uses
        /// the configuration's timeout and retry settings for its requests.
        /// </summary>
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret, string securityToken, ClientConfiguration configuration)
        {
            if (string.IsNullOrEmpty(accessKeyId) || string.IsNullOrEmpty(accessKeySecret))
            {
                throw new ArgumentException("access key id and secret are required");
            }
            this.endpoint = endpoint;
        }

        public PutObjectResult PutObject(string bucketName, string key, string fileToUpload)
        {
            return PutObject(bucketName, key, fileToUpload, new ObjectMetadata());
        }

        /// <summary>
        /// In this stub the metadata is ignored and the file is copied into a local folder, whereas
        /// the Aliyun client uploads it to the bucket with the metadata as headers.
        /// </summary>
        public PutObjectResult PutObject(string bucketName, string key, string fileToUpload, ObjectMetadata metadata)
        {
            string target = ObjectPath(bucketName, key);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(fileToUpload, target, true);
            System.Diagnostics.Trace.WriteLine(string.Format("OSS put {0}/{1} at {2}", bucketName, key, endpoint));
            return new PutObjectResult { HttpStatusCode = HttpStatusCode.OK };
        }

        public OssObject GetObject(string bucketName, string key)
        {
            return new OssObject { BucketName = bucketName, Key = key, Content = File.OpenRead(ObjectPath(bucketName, key)) };
        }

        private static string ObjectPath(string bucketName, string key)
        {
            if (string.IsNullOrEmpty(bucketName) || string.IsNullOrEmpty(key) || key.Contains(".."))
            {
                throw new ArgumentException("invalid bucket or key");
            }
            return Path.Combine(LocalRoot, bucketName, key.Replace('\\', '/').TrimStart('/'));
        }
    }
}

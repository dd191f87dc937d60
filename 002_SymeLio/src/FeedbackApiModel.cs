/*
 * Request and response shapes for the feedback service. Each request derives from
 * GetFeedBackParamsBase, whose constructor stamps a fresh GUID nonce and a Unix timestamp, and
 * whose sign is recomputed from the current field values whenever it is read. ToString turns a
 * request into its JSON body. Responses arrive in the APIResult envelope, with FeedbackAliSTSData
 * as the payload for temporary storage credentials.
 */
using Newtonsoft.Json;
using System;

namespace SymeLio
{
    #region Feedback 获取sts 相关
    [System.Reflection.Obfuscation]
    public class GetFeedBackParamsBase
    {
        public GetFeedBackParamsBase()
        {
            this.nonce_str = System.Guid.NewGuid().ToString();
            // Whole seconds since 1970-01-01 UTC, truncated by the int cast; for example 1.9
            // seconds after the epoch gives 1.
            this.timestamp = (int)DateTime.Now.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
        }
        public int pid;
        public string pver;
        public int timestamp;      
        public string nonce_str;
        public string access_key_id;
        /// <summary>
        /// Nothing is cached, so fields changed after construction still change the signature.
        /// </summary>
        public string sign
        {
            get
            {
                return CommonFunction.CommonFunction.SignFeedbackParam(this, Program.access_secret);
            }
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings
            {
                StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
            });
        }
    }

    [System.Reflection.Obfuscation]
    public class GetSTSParams: GetFeedBackParamsBase
    { }

    [System.Reflection.Obfuscation]
    public class FeedbackRelateParams : GetFeedBackParamsBase
    { 
        public string relate_id;

        public string log_url;
    }

    [System.Reflection.Obfuscation]
    public class APIResult<T>
    {
        public long code;
        public string msg;
        public T data;
    }

    [System.Reflection.Obfuscation]
    public class FeedbackAliSTSData
    {
        public string RootDir;
        public string BucketName;
        public string EndPoint;
        public string AccessKeyId;
        public string AccessKeySecret;
        public string Expiration;
        public string SecurityToken;
    }

    #endregion
}

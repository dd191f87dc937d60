/*
 * Holds the parameters of a feedback page and turns them into its URL. BuildFeedbackURL serialises
 * Source to JSON, encodes it, and adds fid, a language tag from ParamLang and theme to baseUrl.
 * fid and theme are inserted as they are; only the source JSON is encoded.
 */
namespace FeedbackOnline
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    [Serializable]
    [System.Reflection.Obfuscation]
    public class FeedbackSource
    {
        public string token;

        public string uid;

        public string ut;

        public int pid;

        //设备code  did
        public string did;

        /// 产品安装版本号 pver
        public string pv;
    }

    [Serializable]
    [System.Reflection.Obfuscation]
    public class FeedbackParams
    {
        //main
        public string lang = "en";
        public string theme;

        public string clientSign;

        //item
        public string fid;

        public FeedbackSource Source = new FeedbackSource();


        public string baseUrl;

        public string attachmentPath;

        /// <summary>
        /// Maps the short lang code to the page's locale tag, so "jp" gives "ja". Lookup is
        /// case-sensitive, so "ZH-CN" and any unlisted code fall back to "en".
        /// </summary>
        private string ParamLang()
        {
            try
            {
                var LangReplace = new Dictionary<string, string>
                {
                    { "en", "en"},
                    { "zh-cn", "zh-cn" },
                    { "zh-tw", "zh-TW" },
                    { "id", "id" },
                    { "de", "de" },
                    { "fr", "fr" },
                    { "jp", "ja" },
                    { "es", "es-ES" },
                    { "br", "pt" },
                    { "ko", "ko" },
                    { "it", "it" },
                    { "ru", "ru" },
                    { "ar", "ar-AE" },
                    { "nl", "nl-NL" }
                };
                if (LangReplace.ContainsKey(this.lang))
                {
                    return LangReplace[this.lang];
                }
            }
            catch (Exception ex)
            {
                WMM.Common.Loger.Write(ex);
            }
            return "en";
        }

        public string BuildFeedbackURL()
        {

            var sourceStr = UrlEncode2(JsonConvert.SerializeObject(Source), Encoding.UTF8);

            var queryStr = string.Format("fid={0}&embed=desktop&lang={1}&theme={2}&source={3}", fid, ParamLang(), theme, sourceStr);

            return string.Format("{0}?{1}", baseUrl, queryStr);
        }

        /// <summary>
        /// Returns empty for null. If HttpUtility fails it falls back to Uri.EscapeDataString, and
        /// returns the input unencoded if both fail.
        /// </summary>
        public static string UrlEncode2(string str, Encoding e)
        {
            if (str == null)
                return string.Empty;

            try
            {
                return System.Web.HttpUtility.UrlEncode(str, e);
            }
            catch (Exception)
            {
                try
                {
                    return Uri.EscapeDataString(str);
                }
                catch (Exception)
                {
                }
            }

            return str;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using WMM.Common;

namespace CommonFunction
{
    /// <summary>
    /// Shared helpers: URL handling, request signing and file operations.
    /// </summary>
    public class CommonFunction
    {
        /// <summary>
        /// scheme://host[:port] that replaces the host of every feedback address, from the
        /// "feedbackServer" setting. Empty keeps the built-in addresses.
        /// </summary>
        public static string FeedbackServer = ConfigurationManager.AppSettings["feedbackServer"];

        public static string UrlEncode(string text, Encoding encoding)
        {
            return HttpUtility.UrlEncode(text, encoding);
        }

        /// <summary>
        /// The address with its scheme and host replaced by FeedbackServer, or unchanged when that
        /// setting is empty. For example "https://host/a?b={0}" becomes "http://127.0.0.1:8090/a?b={0}".
        /// </summary>
        public static string GetEffectiveFeedbackUrl(string url)
        {
            int hostStart = url.IndexOf("://", StringComparison.Ordinal);
            if (string.IsNullOrEmpty(FeedbackServer) || hostStart < 0)
            {
                return url;
            }
            int pathStart = url.IndexOf('/', hostStart + 3);
            return FeedbackServer.TrimEnd('/') + (pathStart < 0 ? "/" : url.Substring(pathStart));
        }

        public static bool OpenUrl(string url, bool openInNewWindow)
        {
            return FileUtils.OpenUrl(url, openInNewWindow);
        }

        /// <summary>
        /// Signs a request: its public fields, sorted by name, as "name=value" joined by "&amp;",
        /// then "&amp;key=" and the secret; the MD5 of that in lower-case hex.
        /// </summary>
        public static string SignFeedbackParam(object request, string secret)
        {
            var fields = request.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .OrderBy(f => f.Name, StringComparer.Ordinal)
                .Select(f => f.Name + "=" + Convert.ToString(f.GetValue(request), CultureInfo.InvariantCulture));
            return Md5(string.Join("&", fields) + "&key=" + secret);
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Copies every file and folder of srcDir into destDir, which is made even for an empty
        /// source. The source is listed before the copy, and destDir itself is skipped, so destDir
        /// may lie inside srcDir.
        /// </summary>
        public static bool CopyDirIntoDestDirectory(string srcDir, string destDir, bool overwrite)
        {
            try
            {
                string src = Path.GetFullPath(srcDir).TrimEnd(Path.DirectorySeparatorChar);
                string dest = Path.GetFullPath(destDir).TrimEnd(Path.DirectorySeparatorChar);
                List<string> files = Directory.GetFiles(src, "*", SearchOption.AllDirectories)
                    .Where(f => !f.StartsWith(dest + Path.DirectorySeparatorChar, StringComparison.Ordinal)).ToList();
                Directory.CreateDirectory(dest);
                foreach (string file in files)
                {
                    string target = dest + file.Substring(src.Length);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, overwrite);
                }
                return true;
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
                return false;
            }
        }

        /// <summary>Deletes the file; a failure is logged with the reason given.</summary>
        public static bool DeleteFile(string fileName, string reason)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("DeleteFile {0} failed {1}: {2}", fileName, reason, ex.Message), LogLevel.Error);
                return false;
            }
        }

        public static bool DeleteDirectory(string dir)
        {
            try
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("DeleteDirectory {0} failed: {1}", dir, ex.Message), LogLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// The folder for a per-user application data folder under the common application data
        /// folder, e.g. "AppData/Company/dr.fone" gives "CommonAppData/Company/dr.fone".
        /// </summary>
        public static string CommonAppDataFolder(string appDataPath)
        {
            string userRoot = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string relative = appDataPath.StartsWith(userRoot, StringComparison.Ordinal)
                ? appDataPath.Substring(userRoot.Length).TrimStart(Path.DirectorySeparatorChar)
                : Path.GetFileName(appDataPath);
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), relative);
        }

        public static bool CreateDir(string dir)
        {
            try
            {
                Directory.CreateDirectory(dir);
                return true;
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
                return false;
            }
        }
    }
}

// Stand-in for the WMM file helpers (WMM.Common.FileUtils): hands a URL to the system's opener.
using System;
using System.Diagnostics;

namespace WMM.Common
{
    public static class FileUtils
    {
        /// <summary>Opens the URL with the system's opener; false when it cannot be started.</summary>
        public static bool OpenUrl(string url, bool openInNewWindow = false)
        {
            Loger.WriteLine("OpenUrl: " + url);
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    Process.Start(new ProcessStartInfo("xdg-open", "\"" + url + "\"") { UseShellExecute = false });
                else
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("OpenUrl failed: " + ex.Message, LogLevel.Error);
                return false;
            }
        }
    }
}

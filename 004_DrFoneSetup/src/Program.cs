/*
 * Runs as a command-line helper whose first argument picks the job. One job tells the Windows
 * shell to refresh after a two-second wait. Another kills the processes named in the second
 * argument. With no recognized argument, it stops a named Windows service and kills every running
 * process whose name is on a list. That list comes from the killNames app setting when it is set,
 * otherwise from a built-in set, and it gains one more name when a data file under the common
 * application data folder is missing or blank. Process names are read through NameOf, so processes
 * that exit during a scan are skipped.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;

namespace DrFone.Setup
{
    static class Program
    {
        /// <summary>
        /// Declares the shell32 change-notification call; Main passes only an event id, with zero
        /// flags and no item pointers.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
        public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // A null or empty argument list, or a first argument containing neither "link" nor
            // "kill", falls through to the default kill pass below.
            if (args != null && args.Length > 0)
            {
                // Contains is used rather than equality, so any first argument with "link" in it,
                // such as "/link", takes this branch; it is checked before "kill", so an argument
                // containing both acts as link.
                if (args[0].Contains("link"))
                {
                    Trace.WriteLine("Plan A, 2s");
                    // The two-second pause runs before the notification is sent, and the method
                    // then returns without touching any process.
                    System.Threading.Thread.Sleep(2000);
                    Trace.WriteLine("Plan A, start...");
                    SHChangeNotify(0x08000000, 0, IntPtr.Zero, IntPtr.Zero);
                    return;
                }

                if (args[0].Contains("kill"))
                {
                    Trace.WriteLine("Plan A, kill");

                    // Without a second argument there is no name list, so nothing is killed.
                    if (args.Length < 2)
                    {
                        return;
                    }

                    // The names are lowered once here and each process name is lowered before
                    // comparing, so the match ignores case; an empty entry from a doubled or
                    // trailing ';' matches nothing, since empty process names are skipped.
                    var names = args[1].ToLower().Split(';');
                    var processes = Process.GetProcesses();
                    foreach (var process in processes)
                    {
                        string pname = NameOf(process);
                        // This matches when the process name is one of the ';'-separated names in
                        // args[1], ignoring case. For example, "drfonebackup;adb" matches the
                        // processes "adb" and "drfonebackup", but not a shorter piece such as
                        // "backup".
                        if (!string.IsNullOrEmpty(pname) && Array.IndexOf(names, pname.ToLower()) >= 0)
                        {
                            // A failed kill, such as access denied or an already-exited process,
                            // is traced and the scan moves on to the next process.
                            try
                            {
                                process.Kill();
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine("Plan A error " + ex);
                            }
                        }
                    }
                    return;
                }
            }

            Trace.WriteLine("Plan B");
            // Stopping the service is best effort: a missing service, lack of rights or any other
            // failure is swallowed so the kill pass still runs. Stop is only requested here and is
            // not waited on.
            try
            {
                var kSvc = new ServiceController();
                kSvc.ServiceName = "WsDrvInst";
                kSvc.MachineName = ".";
                if (kSvc.Status == ServiceControllerStatus.Running)
                {
                    kSvc.Stop();
                }
            }
            catch
            {

            }

            // A non-empty killNames setting replaces the built-in list entirely; its entries are
            // compared with lowered process names and are not trimmed, so they must be lowercase
            // and free of spaces to match.
            var killNames = ConfigurationManager.AppSettings["killNames"];
            var klist = new System.Collections.Generic.List<string>();
            if (!string.IsNullOrEmpty(killNames))
            {
                klist.AddRange(killNames.Split(new char[] { ';' }));
            }
            else
            {
                klist.AddRange(new string[] {
                    "drfoneclone",
                    "adb",
                    "applemobileservice",
                    "test_whatsappand2ios",
                    "drfonebackup",
                    "drfoneeraser",
                    "drfonerecovery",
                    "drfonerepair",
                    "drfonesocialapp",
                    "drfonetransfer",
                    "drfoneunlock",
                    "wirelessbackupservice",
                    "wsidservice",

                    "drfonetoolkit",
                    "wsconverter",
                    "wsmediainfo",

                    "driverinstall",

                    "drfonepasswordmanager"
                });
            }
            try
            {
                // The extra name is added when this file is absent or holds only line breaks and
                // whitespace; a file with any other text leaves it off, and a failure while
                // reading the file also leaves it off.
                var datafile = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Syromex"), @"VirtualLocation"), @"installPath.txt");
                if (File.Exists(datafile))
                {
                    if (File.ReadAllText(datafile).Replace(Environment.NewLine, "").Trim().Length <= 0)
                    {
                        klist.Add("drfonevirtuallocation");
                    }
                }
                else
                {
                    klist.Add("drfonevirtuallocation");
                }
            }
            catch (Exception)
            {
            }
            try
            {
                var processes = Process.GetProcesses();
                foreach (var process in processes)
                {
                    string pname = NameOf(process);
                    if (!string.IsNullOrEmpty(pname))
                    {
                        Console.WriteLine("find current sys process name:" + pname);
                        // List.Contains is an exact, case-sensitive lookup, which is why the name
                        // is lowered first; a name listed twice still kills its process once,
                        // since each process is visited once.
                        if (klist.Contains(pname.ToLower()))
                        {
                            try
                            {
                                Console.WriteLine("------------- will kill process name:" + pname + " -------------");
                                process.Kill();
                            }
                            catch (Exception exception)
                            {

                                Console.WriteLine("process.Kill Exception:" + exception.ToString());
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads one INI value through GetPrivateProfileString into a buffer of MaxValueSize
        /// characters; an empty result, whether from a missing key or a value that is present but
        /// empty, yields defaultValue.
        /// </summary>
        private static string ReadValue(string section, string key, string defaultValue,
           string fileName)
        {
            var retVal = new StringBuilder(MaxValueSize);
            NativeMethods.GetPrivateProfileString(section, key, defaultValue, retVal, MaxValueSize, fileName);
            return retVal.Length > 0 ? retVal.ToString() : defaultValue;
        }

        private static void ConvertToUnicode(string fileName)
        {
            if (File.Exists(fileName))
            {
                // The file is opened for reading and writing while others may only read, so the
                // rewrite happens in place on this one stream.
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                {
                    var sr = new StreamReader(fs, true);
                    // Peek makes the reader consume the start of the file, so CurrentEncoding
                    // reflects any byte order mark it detected rather than its initial guess.
                    sr.Peek();
                    var encoding = sr.CurrentEncoding;
                    // Only files detected as single-byte, UTF-8 or the system default encoding are
                    // rewritten; a file detected as UTF-16 or UTF-32 is left as it is.
                    if (encoding.IsSingleByte || encoding == Encoding.UTF8
                       || encoding == Encoding.Default)
                    {
                        string content;
                        // Extract the whole file contents.
                        content = sr.ReadToEnd();
                        // Truncate the file manually.
                        fs.Position = 0;
                        // Truncating after the read and before the write means the UTF-16 text,
                        // with its byte order mark, replaces the old bytes instead of overlaying
                        // them.
                        fs.SetLength(0);
                        // Write in the modified content manually.
                        var sw = new StreamWriter(fs, Encoding.Unicode);
                        sw.Write(content);
                        // The buffered text reaches the file only through this Flush, since the
                        // using block disposes the stream but not the writer.
                        sw.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// This is the buffer size in characters handed to GetPrivateProfileString; longer values
        /// come back cut short.
        /// </summary>
        private const int MaxValueSize = 16384;

        // Mono reads a process's name only when it is asked for, and throws once that process has
        // exited; a process gone since the list was taken gets no name and is passed over.
        private static string NameOf(Process process)
        {
            try
            {
                return process.ProcessName;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Kills at most one process and then stops the scan. That process is the first one whose
        /// main module path contains path, ignoring case, and whose name does not contain
        /// "elevationservice". An empty path matches every module path.
        /// </summary>
        private static void KillProcessByPath(string path)
        {
            try
            {
                var processes = Process.GetProcesses();
                foreach (var process in processes)
                {
                    // A process whose name or module can't be read, such as a protected one, is
                    // passed over.
                    try
                    {
                        string pname = process.ProcessName;
                        if (!string.IsNullOrEmpty(pname) && !pname.ToLower().Contains("elevationservice") && process.MainModule.FileName.ToLower().Contains(path.ToLower()))
                        {
                            process.Kill();
                            break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }
    }

    static class NativeMethods
    {
        /// <summary>
        /// CharSet.Auto binds to the wide-character form on current Windows, so the StringBuilder
        /// receives UTF-16 text; the returned count of copied characters is not used by ReadValue.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetPrivateProfileString(string section, string key, string defaultvalue,
           StringBuilder retVal, int size, string filePath);
    }
}

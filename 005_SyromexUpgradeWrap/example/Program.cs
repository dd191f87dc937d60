using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Syromex.UpgradeWrap;

namespace Example
{
    /// <summary>
    /// Plays the host product of the upgrade library: publishes two module versions on the stand-in server, starts the
    /// install service stand-in, then initializes, queries, runs the forced update and a background install, and shows
    /// the update form. "Example.exe install FILE WORDS" plays the modules' installer: it notes WORDS in FILE.
    /// </summary>
    static class Program
    {
        const string AppId = "example-app";
        const string Backup = "com.syromex.drfonewin.backup";
        const string Repair = "com.syromex.drfonewin.repair";

        static int Main(string[] args)
        {
            if (args.Length >= 2 && args[0] == "install")
            {
                File.AppendAllText(args[1], "installed " + string.Join(" ", args.Skip(2)) + Environment.NewLine);
                return 0;
            }
            return Run();
        }

        /// <summary>
        /// Kept out of Main, so that the installer role loads none of the host's assemblies.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static int Run()
        {
            string exe = typeof(Program).Assembly.Location;
            string dataDir = Path.Combine(Path.GetTempPath(), "upgrade-example-" + Process.GetCurrentProcess().Id);
            string installed = Path.Combine(dataDir, "installed.txt");
            string upgradeFolder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Syromex"), "ModuleUpgrade");

            using (var server = StubServer.Server.Start(new Uri(ConfigurationManager.AppSettings["UpgradeQueryUrl"]).Port, dataDir))
            using (var service = InstallAssist.Service.Start(upgradeFolder))
            {
                server.PublishModule(Backup, "2.1.0", 0, exe);
                server.PublishModule(Repair, "3.0.0", 1, exe);

                UpgradeInterface.OnInitialize(AppId, "ENU", "full", "UA-EXAMPLE", "Example", "user-1");
                UpgradeInterface.ModuleId2Name = new Dictionary<string, string> { { Backup, "Backup" }, { Repair, "Repair" } };
                bool queried = UpgradeInterface.OnQueryUpgrade(new Dictionary<string, string> { { Backup, "2.0.0.5" }, { Repair, "2.9.1.0" }, { "com.syromex.drfonewin.unlock", "1.0.0.0" } });
                Console.WriteLine("query: " + queried + ", language " + UpgradeInterface.ActiveLanguage);

                var forced = UpgradeInterface.ForcedUpdate(Repair, "install \"" + installed + "\" repair");
                Console.WriteLine("forced update of " + Repair + ": " + (forced != null && forced.WaitComplete()));
                Console.WriteLine("forced update offered again: " + (UpgradeInterface.ForcedUpdate(Repair, "") != null));

                var task = UpgradeInterface.DownloadInstall(Backup, "install \"" + installed + "\" backup");
                Console.WriteLine("download and install of " + Backup + ": " + task.WaitComplete() + " " + task.ErrorText);
                Console.Write(File.Exists(installed) ? File.ReadAllText(installed) : "nothing installed\n");

                int pid = UpgradeInterface.AdminStartProgram(exe, "install \"" + installed + "\" admin-start");
                Console.WriteLine("admin start: process " + pid);

                string log = Path.Combine(Path.Combine(Path.Combine(Path.Combine(upgradeFolder, AppId), "Client"), "1.0.0.23"), "SharpUpgrade.log");
                File.Delete(log);
                bool shown = UpgradeInterface.ShowUpdateForm(IntPtr.Zero, new Dictionary<string, string> { { Backup, "/S" }, { Repair, "/S" } });
                Console.WriteLine("update form: " + shown);
                for (int i = 0; i < 100 && !File.Exists(log); i++)
                {
                    Thread.Sleep(200);
                }
                Thread.Sleep(500);
                string[] lines = File.Exists(log) ? File.ReadAllLines(log) : new[] { "no updater log" };
                foreach (string line in lines)
                {
                    Console.WriteLine("  updater: " + line);
                }
                if (lines[0].StartsWith("pid="))
                {
                    Thread.Sleep(2000);
                    Process.GetProcessById(int.Parse(lines[0].Substring(4))).Kill();
                }
                Console.Write(File.ReadAllText(installed));
            }
            return 0;
        }
    }
}

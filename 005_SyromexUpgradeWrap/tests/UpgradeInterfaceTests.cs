/*
 * Drives UpgradeInterface's static calls end to end against a local upgrade server and an install
 * service. The server listens on the port of the UpgradeQueryUrl setting, and the service is
 * rooted in the shared ModuleUpgrade folder. Each test object gets its own app id, so its records
 * live under Root/appId and Dispose removes them. Tests run one at a time because UpgradeInterface
 * keeps static state and the folders are shared. Every package is Example.exe, so what was
 * installed is read back from the marker file that its install command writes. Updater windows are
 * checked through the log the started updater writes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Syromex.UpgradeWrap;
using Syromex.UpgradeWrap.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyromexUpgradeWrap.Tests
{
    /// <summary>
    /// The host's calls, against the stand-in upgrade server and install service. The package is the example
    /// program, whose "install FILE WORDS" role notes WORDS in FILE.
    /// </summary>
    public class UpgradeInterfaceTests : IDisposable
    {
        /// <summary>
        /// InitAndQuery publishes Backup as a normal update and Repair as a forced one.
        /// </summary>
        const string Backup = "com.syromex.drfonewin.backup", Repair = "com.syromex.drfonewin.repair";
        static readonly string Root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Syromex", "ModuleUpgrade");
        static readonly string Package = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe");
        readonly StubServer.Server server;
        readonly InstallAssist.Service service;
        /// <summary>
        /// Eight hex digits from a new GUID keep each test's folders apart.
        /// </summary>
        readonly string appId = "test-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly string marker = Path.GetTempFileName();

        public UpgradeInterfaceTests()
        {
            server = StubServer.Server.Start(new Uri(ConfigurationManager.AppSettings["UpgradeQueryUrl"]).Port, Path.Combine(Path.GetTempPath(), appId));
            service = InstallAssist.Service.Start(Root);
            // GetTempFileName creates the file, so it is deleted at once; an absent marker is what
            // Installed reads as nothing installed.
            File.Delete(marker);
        }

        public void Dispose()
        {
            service.Dispose();
            // FailedQuery_IsPassedToTheUpdater disposes the server early, so a second Dispose may
            // throw ObjectDisposedException, which is ignored here.
            try { server.Dispose(); } catch (ObjectDisposedException) { }
            Directory.Delete(server.DataDir, true);
            File.Delete(marker);
            if (Directory.Exists(AppPath))
            {
                Directory.Delete(AppPath, true);
            }
        }

        string AppPath => Path.Combine(Root, appId);
        string Installed => File.Exists(marker) ? File.ReadAllText(marker) : "";
        /// <summary>
        /// E.g. Install("backup") gives install "&lt;marker&gt;" backup, after which the marker
        /// holds the line "installed backup".
        /// </summary>
        string Install(string word) => "install \"" + marker + "\" " + word;

        bool InitAndQuery(string backupVersion = "2.0.0.7")
        {
            UpgradeInterface.OnInitialize(appId, "ENU", "full", "UA-T", "Tests", "u1");
            server.PublishModule(Backup, "2.1.0", 0, Package);
            server.PublishModule(Repair, "3.0.0", 1, Package);
            return UpgradeInterface.OnQueryUpgrade(new Dictionary<string, string> { { Backup, backupVersion }, { Repair, "2.9.1" } });
        }

        /// <summary>Runs a show call and returns what the started updater listed (null when none started), then closes it.</summary>
        string[] Updater(Action show, int tries = 75)
        {
            string log = Path.Combine(AppPath, "Client", "1.0.0.23", "SharpUpgrade.log");
            // Removing an old log first makes sure only an updater started by show can be seen.
            File.Delete(log);
            show();
            // Polls every 200 ms: the default 75 tries wait about 15 s, while the 10 tries used
            // where no updater is expected wait about 2 s.
            for (int i = 0; i < tries && !File.Exists(log); i++)
            {
                Thread.Sleep(200);
            }
            if (!File.Exists(log))
            {
                return null;
            }
            // Gives the updater time to finish writing before the lines are read.
            Thread.Sleep(300);
            string[] lines = File.ReadAllLines(log);
            // The first line carries the updater's process id after a four-character prefix; the
            // kill failing because the process has already exited is ignored.
            try { Process.GetProcessById(int.Parse(lines[0].Substring(4))).Kill(); } catch (Exception) { }
            return lines;
        }

        [Fact]
        public void OnInitialize_UnpacksUpdaterCopiesNpsClearsRecordsAndMapsLanguage()
        {
            Directory.CreateDirectory(AppPath);
            // A forced-update record left from an earlier run, which OnInitialize must remove.
            File.WriteAllText(Path.Combine(AppPath, "ModuleForceUpdated.json"), "{\"" + Repair + "\":\"3.0.0\"}");
            string nps = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NPS");
            Directory.CreateDirectory(Path.Combine(nps, "sub"));
            File.WriteAllText(Path.Combine(nps, "sub", "a.txt"), "nps");
            // NPS content is expected to move from beside the test binaries into this per-test
            // data folder.
            Syromex.DrFone.Common.Const.dataFolder = Path.Combine(Path.GetTempPath(), appId);

            UpgradeInterface.OnInitialize(appId, "ENU", "full", "UA-T", "Tests", "u1");

            Assert.Equal("en-US", UpgradeInterface.ActiveLanguage);
            string client = Path.Combine(AppPath, "Client", "1.0.0.23");
            // "MZ" is the header of a Windows executable, so the updater was really unpacked.
            Assert.Equal("MZ", File.ReadAllText(Path.Combine(client, "SharpUpgrade.exe")).Substring(0, 2));
            Assert.True(File.Exists(Path.Combine(client, "Languages", "en-US.json")));
            Assert.False(File.Exists(Path.Combine(AppPath, "ModuleForceUpdated.json")));
            Assert.Equal("nps", File.ReadAllText(Path.Combine(Syromex.DrFone.Common.Const.dataFolder, "NPS", "sub", "a.txt")));
            Assert.False(Directory.Exists(nps));
        }

        [Fact]
        public void PublicCalls_BeforeOnInitialize_Throw()
        {
            // The private static isInit is set to false through reflection to mimic a host that
            // never initialised, and restored in finally so later tests keep their state.
            FieldInfo isInit = typeof(UpgradeInterface).GetField("isInit", BindingFlags.NonPublic | BindingFlags.Static);
            object was = isInit.GetValue(null);
            isInit.SetValue(null, false);
            try
            {
                var none = new Dictionary<string, string>();
                Assert.Throws<NullReferenceException>(() => UpgradeInterface.OnQueryUpgrade(none));
                Assert.Throws<NullReferenceException>(() => UpgradeInterface.DownloadInstall(Backup, ""));
                Assert.Throws<NullReferenceException>(() => UpgradeInterface.ForcedUpdate(Repair, ""));
                Assert.Throws<NullReferenceException>(() => UpgradeInterface.ShowUpdateForm(IntPtr.Zero, none));
                Assert.Throws<NullReferenceException>(() => UpgradeInterface.ShowAutoUpdateForm(IntPtr.Zero, none));
            }
            finally
            {
                isInit.SetValue(null, was);
            }
        }

        [Fact]
        public void OnQueryUpgrade_SendsThreePartVersionsAndKeepsOnlyNewerModules()
        {
            Assert.True(InitAndQuery());

            string sent = File.ReadAllText(Directory.GetFiles(Path.Combine(server.DataDir, "upgrade", "queries")).Single());
            Assert.Contains("\"" + Backup + "\":\"2.0.0\"", sent);
            string record = File.ReadAllText(Path.Combine(AppPath, "WebModuleUpdatedInfo.json"));
            Assert.Contains(Backup, record);
            Assert.Contains(Repair, record);

            Assert.True(UpgradeInterface.OnQueryUpgrade(new Dictionary<string, string> { { Backup, "2.1.0.0" }, { Repair, "10.0.0" } }));
            Assert.False(UpgradeInterface.DownloadInstall(Backup, "").WaitComplete());
            Assert.Null(UpgradeInterface.ForcedUpdate(Repair, ""));
        }

        [Fact]
        public void FailedQuery_IsPassedToTheUpdater()
        {
            UpgradeInterface.OnInitialize(appId, "ENU", "full", "UA-T", "Tests", "u1");
            // Without a server the query fails, and that failure must reach the updater as
            // bQueryUpgradeError=True.
            server.Dispose();

            Assert.False(UpgradeInterface.OnQueryUpgrade(new Dictionary<string, string> { { Backup, "2.0.0" } }));
            Assert.Contains("bQueryUpgradeError=True", Updater(() => UpgradeInterface.ShowUpdateForm(IntPtr.Zero, new Dictionary<string, string>())));
        }

        [Fact]
        public void DownloadInstall_DownloadsChecksAndInstalls_SeveralAtOnce()
        {
            const string Transfer = "com.syromex.drfonewin.transfer";
            InitAndQuery();
            server.PublishModule(Transfer, "1.1.0", 0, Package);
            // Querying again puts all three modules into the record that the download tasks read.
            Assert.True(UpgradeInterface.OnQueryUpgrade(new Dictionary<string, string> { { Backup, "2.0.0" }, { Repair, "2.9.1" }, { Transfer, "1.0.0" } }));

            // All three start together: downloads overlap, while the lock in DownloadInstallTask
            // lets only one install run at a time.
            var tasks = new[] { Backup, Repair, Transfer }.Select(m => UpgradeInterface.DownloadInstall(m, Install(m))).ToList();

            foreach (var task in tasks)
            {
                Assert.True(task.WaitComplete(), task.ErrorText);
                Assert.Equal(TaskCompletedStatus.Success, task.CompletedStatus);
            }
            // Install order is not fixed, so the module ids are sorted after the "installed "
            // prefix is stripped.
            Assert.Equal(new[] { Backup, Repair, Transfer }, File.ReadAllLines(marker).Select(l => l.Substring("installed ".Length)).OrderBy(l => l));
            // The parameter file keeps the field name LocadPath as spelled in DownloadParams.
            Assert.Contains("\"LocadPath\"", File.ReadAllText(Path.Combine(AppPath, "UpgradeParams.cfg")));
        }

        [Fact]
        public void DownloadInstall_Md5Mismatch_FailsWithoutInstalling()
        {
            InitAndQuery();
            // Appending to the served package changes its bytes, so its MD5 no longer matches the
            // published one.
            File.AppendAllText(Directory.GetFiles(Path.Combine(server.DataDir, "upgrade", "packages"), Backup + "*").Single(), "tampered");

            IDownloadInstallTask task = UpgradeInterface.DownloadInstall(Backup, Install("backup"));

            Assert.False(task.WaitComplete());
            Assert.Equal(TaskCompletedStatus.Failed, task.CompletedStatus);
            Assert.Contains("md5", task.ErrorText);
            Assert.Equal("", Installed);
        }

        [Fact]
        public void ForcedUpdate_OnlyForForcedModules_AndNotOfferedTwice()
        {
            InitAndQuery();
            // Backup is published with forced 0, so no forced task is given.
            Assert.Null(UpgradeInterface.ForcedUpdate(Backup, Install("backup")));

            IDownloadInstallTask task = UpgradeInterface.ForcedUpdate(Repair, Install("repair"));
            // While the forced update is under way, ShowUpdateForm returns false.
            Assert.False(UpgradeInterface.ShowUpdateForm(IntPtr.Zero, new Dictionary<string, string>()));

            Assert.True(task.WaitComplete(), task.ErrorText);
            Assert.Equal("installed repair", Installed.Trim());
            // The forced record written after the install is what stops a second offer until
            // OnInitialize clears it.
            Assert.Contains(Repair, File.ReadAllText(Path.Combine(AppPath, "ModuleForceUpdated.json")));
            Assert.Null(UpgradeInterface.ForcedUpdate(Repair, Install("again")));
            Assert.False(UpgradeInterface.ShowForcedUpdateForm(Repair, ""));
        }

        [Fact]
        public void ShowUpdateForm_StartsTheUpdaterWithModulesAndSettings()
        {
            UpgradeInterface.ModuleId2Name = new Dictionary<string, string> { { Backup, "Backup tool" } };
            UpgradeInterface.FailJmpUrl = "http://fail.example/";
            // These static settings are set before the updater starts and must appear in its log.
            UpgradeInterface.UpdateAutoLaunch(Backup, "/opt/app", "-x");
            InitAndQuery();

            string[] lines = Updater(() => UpgradeInterface.ShowUpdateForm(IntPtr.Zero, new Dictionary<string, string> { { Backup, "/S" } }));

            // The second log line joins app id, the two names passed to OnInitialize, sku and the
            // mapped language with "~".
            Assert.Equal("args=" + appId + "~Tests~u1~full~en-US", lines[1]);
            Assert.Contains("module " + Backup + " \"Backup tool\" 2.0.0 -> 2.1.0 forced=0 args=/S", lines);
            Assert.Contains("failJmpUrl=http://fail.example/", lines);
            Assert.Contains("launchAppPath=/opt/app", lines);
            Assert.Contains("forced=False", lines);
            Assert.Contains("forced=True", Updater(() => UpgradeInterface.ShowForcedUpdateForm(Repair, "/S")));
        }

        [Fact]
        public void ShowAutoUpdateForm_OnceADayAndOnlyWithAnUpdate()
        {
            var args = new Dictionary<string, string> { { Backup, "" } };
            // With Backup already at 2.1.0 there is no update, so no updater starts within 10
            // tries.
            InitAndQuery("2.1.0");
            Assert.Null(Updater(() => UpgradeInterface.ShowAutoUpdateForm(IntPtr.Zero, args), 10));

            InitAndQuery();
            Assert.NotNull(Updater(() => UpgradeInterface.ShowAutoUpdateForm(IntPtr.Zero, args)));
            // A second auto form on the same day is not shown.
            Assert.Null(Updater(() => UpgradeInterface.ShowAutoUpdateForm(IntPtr.Zero, args), 10));
        }

        [Fact]
        public void AdminStartProgram_ThroughTheServiceElseDirectly()
        {
            int viaService = UpgradeInterface.AdminStartProgram(Package, Install("service"));
            Assert.True(viaService > 0);
            Process.GetProcessById(viaService).WaitForExit();
            service.Dispose();
            // With the service gone, the program is started directly; both starts must have
            // written their lines in order.
            int direct = UpgradeInterface.AdminStartProgram(Package, Install("direct"));

            Process.GetProcessById(direct).WaitForExit();
            Thread.Sleep(300);
            Assert.Equal(new[] { "installed service", "installed direct" }, File.ReadAllLines(marker));
        }

        [Fact]
        public void SecurityControllFolder_GrantsEveryone()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), appId)).FullName;
            // chmod and stat are used to set and read the folder mode, which
            // SecurityControllFolder must turn from 700 into 777.
            Process.Start("chmod", "700 " + dir).WaitForExit();

            UpgradeInterface.SecurityControllFolder(dir);

            var stat = Process.Start(new ProcessStartInfo("stat", "-c %a " + dir) { RedirectStandardOutput = true, UseShellExecute = false });
            Assert.Equal("777", stat.StandardOutput.ReadToEnd().Trim());
        }

        [Fact]
        public void ActiveLanguage_MapsCodesAndFallsBack()
        {
            // Three-letter product codes map to culture names, and an unknown value falls back to
            // en-US.
            UpgradeInterface.ActiveLanguage = "chs";
            Assert.Equal("zh-CN", UpgradeInterface.ActiveLanguage);
            UpgradeInterface.ActiveLanguage = "xx-nowhere";
            Assert.Equal("en-US", UpgradeInterface.ActiveLanguage);
        }
    }
}

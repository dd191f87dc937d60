using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DrFone.Setup.Tests
{
    // Runs DrFoneSetup.exe under mono as its users do; only throw-away copies of sleep that the test starts are ended.
    public class DrFoneSetupTests : IDisposable
    {
        static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        readonly string tmp = Path.Combine(Path.GetTempPath(), "zq" + Process.GetCurrentProcess().Id + Guid.NewGuid().ToString("N").Substring(0, 6));
        readonly string a, b, c;
        Process pa, pb, pc;
        // Short-lived processes come and go during every run, as on a busy machine.
        readonly Process churn = Process.Start(new ProcessStartInfo("sh", "-c \"while :; do sleep 0.02; done\"") { UseShellExecute = false });

        public DrFoneSetupTests()
        {
            Directory.CreateDirectory(tmp);
            var id = Process.GetCurrentProcess().Id;
            a = "zq" + id + "a"; b = "zq" + id + "b"; c = "zq" + id + "c";
        }

        public void Dispose()
        {
            foreach (var p in new[] { pa, pb, pc, churn })
                if (p != null && !p.HasExited) p.Kill();
            Directory.Delete(tmp, true);
        }

        Process Victim(string name)
        {
            var path = Path.Combine(tmp, name);
            File.Copy("/bin/sleep", path, true);
            return Process.Start(new ProcessStartInfo(path, "300") { UseShellExecute = false });
        }

        static string Run(string dir, string args)
        {
            var p = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "DrFoneSetup.exe") + "\" " + args)
            { UseShellExecute = false, RedirectStandardOutput = true });
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return output;
        }

        [Fact]
        public void Link_WaitsTwoSecondsThenTellsTheShell()
        {
            var watch = Stopwatch.StartNew();
            var output = Run(Dir, "link");
            Assert.Contains("SHChangeNotify: shell told to refresh", output);
            Assert.True(watch.Elapsed.TotalSeconds >= 1.9);
        }

        [Fact]
        public void Kill_EndsExactlyTheNamedProcesses_AndNothingWithoutNames()
        {
            pa = Victim(a); pb = Victim(b); pc = Victim(a.Substring(0, a.Length - 1));
            Run(Dir, "kill \"" + a.ToUpper() + ";" + b + "\"");
            Assert.True(pa.WaitForExit(5000));
            Assert.True(pb.WaitForExit(5000));
            // A name that is only a piece of the argument is not one of its names.
            Assert.False(pc.WaitForExit(500));
            Run(Dir, "kill");
            Assert.False(pc.WaitForExit(500));
        }

        [Fact]
        public void NoArgument_EndsTheProcessesOfTheKillNamesSetting()
        {
            foreach (var f in new[] { "DrFoneSetup.exe", "DrFoneSetup.exe.config" })
                File.Copy(Path.Combine(Dir, f), Path.Combine(tmp, f));
            var config = Path.Combine(tmp, "DrFoneSetup.exe.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("key=\"killNames\" value=\"\"", "key=\"killNames\" value=\"" + a + "\""));
            pa = Victim(a); pc = Victim(c);
            var output = Run(tmp, "");
            Assert.Contains("will kill process name:" + a, output);
            Assert.True(pa.WaitForExit(5000));
            Assert.False(pc.WaitForExit(500));
        }
    }
}

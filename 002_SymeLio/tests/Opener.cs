using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SymeLio.Tests
{
    /// <summary>Puts first on PATH, when <see cref="Urls"/> is first read, an xdg-open that notes there each URL it is
    /// handed, a line each. The FeedbackOnline tests compile it too.</summary>
    static class Opener
    {
        public static readonly string Urls = Start();

        static string Start()
        {
            string script = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName, "xdg-open");
            File.WriteAllText(script, "#!/bin/sh\necho \"$1\" >> \"$0.urls\"\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(script) + ":" + Environment.GetEnvironmentVariable("PATH"));
            return script + ".urls";
        }

        public static bool Got(string url) => File.Exists(Urls) && File.ReadAllLines(Urls).Contains(url);
    }
}

// Stand-in for the updater UI SharpUpgrade.exe: lists the modules and parameters it is given, in a plain window and on stdout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace Syromex.SharpUpgrade
{
    /// <summary>
    /// Started as "SharpUpgrade.exe app~project~user~sku~language" from the client folder APPID/Client/VERSION.
    /// Reads APPID/DisplayParameters.json and the module list file it names, writes what it shows to
    /// SharpUpgrade.log beside itself (first line: its process id), prints it, then shows it in a window.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string appIdPath = Path.GetFullPath(Path.Combine(dir, Path.Combine("..", "..")));
            var json = new JavaScriptSerializer();
            var lines = new List<string> { "pid=" + Process.GetCurrentProcess().Id, "args=" + string.Join(" ", args) };
            string title = "Updates";
            try
            {
                var parameters = json.Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(appIdPath, "DisplayParameters.json")));
                foreach (var item in parameters)
                {
                    lines.Add(item.Key + "=" + item.Value);
                }
                var modules = json.Deserialize<Dictionary<string, Dictionary<string, object>>>(File.ReadAllText((string)parameters["upgradeInfoPath"]));
                foreach (var module in modules.Values)
                {
                    lines.Add(string.Format("module {0} \"{1}\" {2} -> {3} forced={4} args={5}", module["module_id"], module["module_name"], module["current_version"], module["module_version_name"], module["force_upgrade"], module["installArguments"]));
                }
                string language = Path.Combine(Path.Combine(dir, "Languages"), parameters["language"] + ".json");
                if (File.Exists(language))
                {
                    title = (string)json.Deserialize<Dictionary<string, object>>(File.ReadAllText(language))["title"];
                }
            }
            catch (Exception ex)
            {
                lines.Add("error " + ex.Message);
            }
            File.WriteAllLines(Path.Combine(dir, "SharpUpgrade.log"), lines);
            lines.ForEach(Console.WriteLine);
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")) && Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return 0;
            }
            var form = new Form { Text = title, Width = 640, Height = 360 };
            var list = new ListBox { Dock = DockStyle.Fill };
            list.Items.AddRange(lines.ToArray());
            form.Controls.Add(list);
            Application.Run(form);
            return 0;
        }
    }
}

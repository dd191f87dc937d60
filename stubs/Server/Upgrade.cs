// Stand-in server, Upgrade area: the upgrade query API and the module packages (see StubServer.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public partial class Server
    {
        // DataDir/upgrade/modules.json: {"is_auto_upgrade":1,"modules":[{module_id, version, force_upgrade, file, pid, description}]};
        // the packages lie in DataDir/upgrade/packages; each query is kept as DataDir/upgrade/queries/N.json.
        private string UpgradeDir => Path.Combine(DataDir, "upgrade");
        private string ModulesFile => Path.Combine(UpgradeDir, "modules.json");
        private static readonly object upgradeLock = new object();

        /// <summary>Publishes a module version: copies its package and notes it in modules.json.</summary>
        public void PublishModule(string moduleId, string version, int forceUpgrade, string packagePath, bool autoUpgrade = true)
        {
            lock (upgradeLock)
            {
                Directory.CreateDirectory(Path.Combine(UpgradeDir, "packages"));
                string file = moduleId + "-" + version + Path.GetExtension(packagePath);
                File.Copy(packagePath, Path.Combine(UpgradeDir, "packages", file), true);
                JObject data = File.Exists(ModulesFile) ? JObject.Parse(File.ReadAllText(ModulesFile)) : new JObject { ["modules"] = new JArray() };
                data["is_auto_upgrade"] = autoUpgrade ? 1 : 0;
                var modules = (JArray)data["modules"];
                foreach (var old in modules.Where(m => (string)m["module_id"] == moduleId).ToList())
                {
                    old.Remove();
                }
                modules.Add(new JObject { ["module_id"] = moduleId, ["version"] = version, ["force_upgrade"] = forceUpgrade, ["file"] = file, ["pid"] = "1", ["description"] = moduleId + " " + version });
                File.WriteAllText(ModulesFile, data.ToString());
            }
        }

        private bool HandleUpgrade(HttpListenerContext context, string path)
        {
            if (path == "/v1/upgrade/query" && context.Request.HttpMethod == "POST")
            {
                string body = ReadBody(context);
                Directory.CreateDirectory(Path.Combine(UpgradeDir, "queries"));
                File.WriteAllText(Path.Combine(UpgradeDir, "queries", DateTime.Now.Ticks + ".json"), body);
                Reply(context, 200, "application/json", JsonConvert.SerializeObject(Query(JObject.Parse(body))));
                return true;
            }
            if (path.StartsWith("/upgrade/packages/"))
            {
                string file = Path.Combine(UpgradeDir, "packages", Path.GetFileName(path));
                if (!File.Exists(file))
                {
                    return false;
                }
                Reply(context, 200, "application/octet-stream", File.ReadAllBytes(file));
                return true;
            }
            return false;
        }

        /// <summary>Every asked module whose published version is newer than the one the client has.</summary>
        private object Query(JObject request)
        {
            var asked = request["modules"] as JObject;
            if (string.IsNullOrEmpty((string)request["app_id"]) || asked == null)
            {
                return new { code = 400, msg = "app_id and modules are required" };
            }
            JObject data;
            lock (upgradeLock)
            {
                data = File.Exists(ModulesFile) ? JObject.Parse(File.ReadAllText(ModulesFile)) : new JObject { ["modules"] = new JArray() };
            }
            var answer = new List<object>();
            foreach (JObject module in data["modules"])
            {
                string id = (string)module["module_id"];
                Version have, published = new Version((string)module["version"]);
                if (asked[id] == null || !Version.TryParse((string)asked[id], out have) || published <= have)
                {
                    continue;
                }
                string file = Path.Combine(UpgradeDir, "packages", (string)module["file"]);
                string md5;
                using (var md5Hash = MD5.Create())
                using (var stream = File.OpenRead(file))
                {
                    md5 = BitConverter.ToString(md5Hash.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                }
                answer.Add(new
                {
                    module_id = id,
                    module_version_name = (string)module["version"],
                    force_upgrade = (bool?)request["check_force"] == false ? 0 : (int)module["force_upgrade"],
                    download_url = BaseUrl + "/upgrade/packages/" + Uri.EscapeDataString((string)module["file"]),
                    md5,
                    size = new FileInfo(file).Length,
                    pid = (string)module["pid"],
                    description = (string)module["description"]
                });
            }
            return new { code = 0, msg = "ok", is_auto_upgrade = (int?)data["is_auto_upgrade"] ?? 0, modules = answer };
        }
    }
}

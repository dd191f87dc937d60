using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Syromex.DrFone.Common.SensorsTracker;

namespace Syromex.UpgradeWrap.Helpers
{
	/// <summary>
	/// The install parameter files, and the upgrade analytics: common values sent with every event.
	/// </summary>
	internal static class UpgradeWasHelpers
	{
		/// <summary>module_id to its download, as UpgradeParams.cfg holds it.</summary>
		public static Dictionary<string, DownloadParams> DownloadParamsDict = new Dictionary<string, DownloadParams>();

		static readonly Dictionary<string, object> upgradeValues = new Dictionary<string, object>();

		public static void ReadUpgradeParamsJson(string path)
		{
			if (!File.Exists(path))
			{
				return;
			}
			var dict = JsonConvert.DeserializeObject<Dictionary<string, DownloadParams>>(File.ReadAllText(path));
			foreach (var item in dict)
			{
				DownloadParamsDict[item.Key] = item.Value;
			}
		}

		public static void WriteUpgradeParamsJson(string path)
		{
			File.WriteAllText(path, JsonConvert.SerializeObject(DownloadParamsDict, Formatting.Indented));
		}

		public static CheckUpgradeFile ReadCheckUpgradeFileToJson(string path)
		{
			return JsonConvert.DeserializeObject<CheckUpgradeFile>(File.ReadAllText(path));
		}

		public static void WriteCheckUpgradeFile(string path, CheckUpgradeFile checkUpgradeFile)
		{
			File.WriteAllText(path, JsonConvert.SerializeObject(checkUpgradeFile, Formatting.Indented));
		}

		/// <summary>
		/// The folder under Addins that a module installs into: the last part of its id.
		/// </summary>
		public static string InstallLoadPath(string module_id)
		{
			return module_id.Substring(module_id.LastIndexOf('.') + 1);
		}

		public static void InitSensorsData(string projectName, string trackID, string userId, string sku, string language)
		{
			lock (upgradeValues)
			{
				upgradeValues.Clear();
				upgradeValues["project_name"] = projectName;
				upgradeValues["track_id"] = trackID;
				upgradeValues["user_id"] = userId;
				upgradeValues["sku"] = sku;
				upgradeValues["language"] = language;
			}
		}

		public static void UpdateUpgradeValues(Dictionary<string, object> values)
		{
			lock (upgradeValues)
			{
				foreach (var item in values)
				{
					upgradeValues[item.Key] = item.Value;
				}
			}
		}

		public static void SensorsTrace(string eventName, Dictionary<string, object> properties)
		{
			Dictionary<string, object> all;
			lock (upgradeValues)
			{
				all = new Dictionary<string, object>(upgradeValues);
			}
			foreach (var item in properties)
			{
				all[item.Key] = item.Value;
			}
			SensorsEvent.Track(eventName, all);
		}

		public static void DataReport(ReportParams reportParams)
		{
			SensorsTrace("upgrader_data_report", JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(reportParams)));
		}

		public static void ExitUpgradeSdk()
		{
			SensorsTrace("upgrader_exit", new Dictionary<string, object>());
		}
	}
}

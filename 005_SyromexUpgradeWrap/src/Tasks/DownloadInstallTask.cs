/*
 * Installs one module in two steps. It looks up the module's entry in the record saved by the last
 * upgrade query, downloads the package into a folder for that module, and drops the package when
 * its MD5 differs from the recorded one. It then writes CheckUpgrade.json beside the package and
 * merges this module's entry into the shared UpgradeParams.cfg. While still holding the lock on
 * the shared parameter dictionary, it runs an InstallTask as a child task. OnInstalled records the
 * installed version, and subclasses can replace it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Syromex.UpgradeWrap.Helpers;

namespace Syromex.UpgradeWrap.Tasks
{
	/// <summary>
	/// Downloads a module's package, checks its MD5, writes the parameter files InstallTask reads and runs InstallTask.
	/// </summary>
	class DownloadInstallTask : AsyncTask, IDownloadInstallTask
	{
		protected readonly string moduleId;
		protected readonly string installArguments;
		protected readonly string portPath;
		protected readonly int requestTimeOutSec;
		protected readonly int downloadTimeOutSec;
		/// <summary>
		/// Filled from the query record on first run unless a subclass has already set it.
		/// </summary>
		protected ModuleUpgradeInfo info;

		public DownloadInstallTask(string appId, string language, string sku, string moduleId, string installArguments, string portPath, int requestTimeOutSec, int downloadTimeOutSec, bool debug)
		{
			this.moduleId = moduleId;
			this.installArguments = installArguments;
			this.portPath = portPath;
			this.requestTimeOutSec = requestTimeOutSec;
			this.downloadTimeOutSec = downloadTimeOutSec;
		}

		public bool WaitComplete()
		{
			return WaitDone();
		}

		protected override bool OnWork(object workUserState)
		{
			if (info == null)
			{
				// The record maps module id to info as written by WASNewUpgradeTask; a module
				// missing from it leaves info null and the task fails below.
				RecordFileHelper.ReadWebModuleUpdatedInfo().TryGetValue(moduleId, out info);
			}
			if (info == null)
			{
				ErrorText = moduleId + " has no upgrade, please call OnQueryUpgrade";
				return false;
			}
			info.installArguments = installArguments;
			// Download plus MD5 check is the first step, so IncStep below moves progress to half.
			StepCount = 2;

			string packageDir = Path.Combine(RecordFileHelper.PackagesPath, info.module_id);
			string packagePath = Path.Combine(packageDir, Path.GetFileName(new Uri(info.download_url).LocalPath));
			Download(info.download_url, packagePath);
			string md5 = HashHelper.ComputeFileMD5(packagePath);
			// Case is ignored so an upper-case hex digest from the server still matches.
			if (!string.Equals(md5, info.md5, StringComparison.OrdinalIgnoreCase))
			{
				File.Delete(packagePath);
				ErrorText = info.module_id + " md5 mismatch: " + md5;
				return false;
			}
			IncStep();

			string checkPath = Path.Combine(packageDir, "CheckUpgrade.json");
			UpgradeWasHelpers.WriteCheckUpgradeFile(checkPath, new CheckUpgradeFile
			{
				module_id = info.module_id,
				pid = info.pid,
				version = info.module_version_name,
				is_force = info.force_upgrade != 0 ? "1" : "0"
			});
			string cfgPath = Path.Combine(RecordFileHelper.AppIdPath, "UpgradeParams.cfg");
			lock (UpgradeWasHelpers.DownloadParamsDict)
			{
				// Clearing and rereading the file keeps entries that other modules' tasks wrote
				// since, instead of overwriting them with a stale copy.
				UpgradeWasHelpers.DownloadParamsDict.Clear();
				UpgradeWasHelpers.ReadUpgradeParamsJson(cfgPath);
				UpgradeWasHelpers.DownloadParamsDict[info.module_id] = new DownloadParams { Version = info.current_version, Path = checkPath, LocadPath = packagePath };
				UpgradeWasHelpers.WriteUpgradeParamsJson(cfgPath);

				// Downloads run side by side; installs, which read the shared files, one at a time.
				var install = new InstallTask(portPath, packageDir, new Dictionary<string, ModuleUpgradeInfo> { { info.module_id, info } });
				// A failed install fails this task too, and OnInstalled is then skipped.
				if (!ExecuteTask(install))
				{
					return false;
				}
				OnInstalled();
			}
			return base.OnWork(workUserState);
		}

		/// <summary>
		/// A module installed here counts as installed until the next start.
		/// </summary>
		protected virtual void OnInstalled()
		{
			RecordFileHelper.WriteModuleUpdated(info.module_id, info.module_version_name);
		}

		void Download(string url, string path)
		{
			HttpWebRequest web = (HttpWebRequest)WebRequest.Create(url);
			web.Timeout = requestTimeOutSec * 1000;
			if (downloadTimeOutSec > 0)
			{
				// Multiplying as long avoids int overflow before the clamp, e.g. 3,000,000 s gives
				// 3,000,000,000 ms, cut to int.MaxValue; with 0 or less the request keeps its
				// default read/write timeout.
				web.ReadWriteTimeout = (int)Math.Min(int.MaxValue, downloadTimeOutSec * 1000L);
			}
			using (var response = (HttpWebResponse)web.GetResponse())
			using (Stream stream = response.GetResponseStream())
			{
				StreamHelper.CopyTo(stream, path);
			}
			RecordFileHelper.AddSecurityControll2File(path);
		}
	}
}

namespace Syromex.UpgradeWrap.Tasks
{
	/// <summary>
	/// The forced update of one module: the same download and install as DownloadInstallTask, for the module the query marked forced.
	/// </summary>
	class AppUpgradeTask : DownloadInstallTask
	{
		public AppUpgradeTask(string appId, ModuleUpgradeInfo info, string installArguments, string portPath, int requestTimeOutSec, bool debug)
			: base(appId, null, null, info.module_id, installArguments, portPath, requestTimeOutSec, 0, debug)
		{
			this.info = info;
		}

		public string ModuleId
		{
			get { return info.module_id; }
		}

		public string ModuleVersion
		{
			get { return info.module_version_name; }
		}

		/// <summary>
		/// UpgradeInterface records a forced update itself when the task has succeeded.
		/// </summary>
		protected override void OnInstalled()
		{
		}
	}
}

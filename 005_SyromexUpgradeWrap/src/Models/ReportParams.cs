using Newtonsoft.Json;

namespace Syromex.UpgradeWrap
{
	/// <summary>
	/// The install data report of one module.
	/// </summary>
	public class ReportParams
	{
		public string module_id;
		public string pid;
		public string version;
		public string installStart;
		public string installEnd;
		public string install_params;

		public void SetParams(CheckUpgradeFile checkUpgradeFile)
		{
			module_id = checkUpgradeFile.module_id;
			pid = checkUpgradeFile.pid;
			version = checkUpgradeFile.version;
		}
	}

	/// <summary>
	/// What an install was started with; reported as its text.
	/// </summary>
	public class startUpdateParams
	{
		public string CurrentVersion;
		public string NewVersion;
		public string CfgPath;
		public string Lang;
		public string InstallPath;
		public string ProductName;

		public string toString()
		{
			return JsonConvert.SerializeObject(this);
		}
	}
}

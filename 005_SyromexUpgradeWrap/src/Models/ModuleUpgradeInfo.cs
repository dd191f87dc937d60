namespace Syromex.UpgradeWrap
{
	/// <summary>
	/// One module with a newer version, as the upgrade server answers it; kept in the module record.
	/// </summary>
	public class ModuleUpgradeInfo
	{
		public string module_id;
		public string module_name;
		/// <summary>The version the host has now.</summary>
		public string current_version;
		public string module_version_name;
		public int force_upgrade;
		public string download_url;
		public string md5;
		public long size;
		public string pid;
		public string installArguments;
		public bool isInstalled;
	}
}

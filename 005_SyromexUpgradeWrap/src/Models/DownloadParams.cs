namespace Syromex.UpgradeWrap
{
	/// <summary>
	/// One entry of UpgradeParams.cfg: where a downloaded package and its upgrade file lie.
	/// </summary>
	public class DownloadParams
	{
		/// <summary>The module's version before the upgrade.</summary>
		public string Version;
		/// <summary>Path of the module's CheckUpgradeFile.</summary>
		public string Path;
		/// <summary>Path of the downloaded package.</summary>
		public string LocadPath;
	}
}

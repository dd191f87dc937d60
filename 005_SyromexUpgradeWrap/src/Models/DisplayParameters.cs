namespace Syromex.SharpUpgrade
{
	/// <summary>
	/// What the updater UI (SharpUpgrade.exe) is started with; written to a file it reads at startup.
	/// </summary>
	public class DisplayParameters
	{
		public int hwnd;
		public string appid;
		public string language;
		public string upgradeInfoPath;
		public string portPath;
		public bool forced;
		public string launchModuleId;
		public string launchAppPath;
		public string launchArguments;
		public bool bQueryUpgradeError;
		public int downloadTimeOutSec;
		public bool bDebug;
		public string failJmpUrl;
		public string googleTrackingID;
		public string killAppPath;
	}
}

namespace Syromex.UpgradeWrap
{
	/// <summary>
	/// The server's answer for one module, written beside its package before the install.
	/// </summary>
	public class CheckUpgradeFile
	{
		public string module_id;
		public string pid;
		public string version;
		public string is_force;
	}
}

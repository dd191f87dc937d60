using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Syromex.UpgradeWrap.Helpers
{
	internal static class OSHelper
	{
		public static bool IsAdministrator()
		{
			try
			{
				WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
				return principal.IsInRole(WindowsBuiltInRole.Administrator);
			}
			catch (Exception)
			{
				return false;
			}
		}

		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);
	}
}

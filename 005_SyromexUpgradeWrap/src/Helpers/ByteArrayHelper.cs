using System.Text;

namespace Syromex.UpgradeWrap.Helpers
{
	internal static class ByteArrayHelper
	{
		public static string ToHexString(byte[] bytes)
		{
			var sb = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes)
			{
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}
	}
}

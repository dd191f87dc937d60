using System.IO;

namespace Syromex.UpgradeWrap.Helpers
{
	internal static class StreamHelper
	{
		/// <summary>
		/// Writes the rest of the stream to a file, creating its folder.
		/// </summary>
		public static void CopyTo(Stream stream, string path)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var file = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				stream.CopyTo(file);
			}
		}
	}
}

// Stand-in for Syromex.DrFone.Common's Const: the product's shared data folder.
using System;
using System.IO;

namespace Syromex.DrFone.Common
{
	public static class Const
	{
		public static string dataFolder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Syromex"), "DrFone");
	}
}

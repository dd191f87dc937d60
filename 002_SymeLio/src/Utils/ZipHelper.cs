using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace SymeLio.Utils
{
    public static class ZipHelper
    {
        /// <summary>Zips the files, each under its own file name.</summary>
        public static void ZipFileList(string[] files, string zipPath)
        {
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (string file in files)
                {
                    zip.CreateEntryFromFile(file, Path.GetFileName(file));
                }
            }
        }

        /// <summary>Zips the folder's content, keeping its subfolders.</summary>
        public static void ZipDirectory(string dir, string zipPath)
        {
            ZipFile.CreateFromDirectory(dir, zipPath);
        }
    }

    public static class ZipExHelper
    {
        /// <summary>
        /// Zips the folder's content with the zip program zipExe ("zip -r -q ZIP ." in the folder).
        /// False when the program is missing, fails, or writes no zip.
        /// </summary>
        public static bool CompressDirectory(string zipExe, string dir, string zipPath)
        {
            if (!File.Exists(zipExe))
            {
                return false;
            }
            var info = new ProcessStartInfo(zipExe, string.Format("-r -q \"{0}\" .", zipPath)) { WorkingDirectory = dir, UseShellExecute = false, CreateNoWindow = true };
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode == 0 && File.Exists(zipPath);
            }
        }
    }
}

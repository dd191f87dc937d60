// Stand-in for the Syromex forms helpers (Syromex.Forms): the helper host's exit ends no window here, and a stream copy.
using System.Diagnostics;
using System.IO;

namespace Syromex.Forms
{
    public static class SimpleApplication
    {
        /// <summary>The helper host would end here; in this process it ends no one else's window.</summary>
        public static void Exit()
        {
            Trace.WriteLine("SimpleApplication.Exit");
        }
    }

    public static class StreamHelper
    {
        public static void CopyTo(Stream source, Stream destination)
        {
            source.CopyTo(destination);
        }
    }
}

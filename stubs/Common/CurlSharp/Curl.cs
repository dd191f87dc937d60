// Stand-in for CurlSharp (the libcurl binding): global init and cleanup only; transfers use System.Net.
using System;
using System.Diagnostics;

namespace CurlSharp
{
	[Flags]
	public enum CurlInitFlag
	{
		Nothing = 0,
		Ssl = 1,
		Win32 = 2,
		All = 3
	}

	public static class Curl
	{
		static int initCount;

		public static CurlInitFlag InitFlags { get; private set; }

		public static void GlobalInit(CurlInitFlag flags)
		{
			initCount++;
			InitFlags = flags;
			Trace.WriteLine("GlobalInit " + flags, "CurlSharp");
		}

		public static void GlobalCleanup()
		{
			if (initCount > 0)
			{
				initCount--;
			}
			Trace.WriteLine("GlobalCleanup", "CurlSharp");
		}
	}
}

// Stand-in for Syromex.DrFone.Common's SensorsTracker analytics: one Trace line per event.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Syromex.DrFone.Common.SensorsTracker
{
	public static class SensorsEvent
	{
		static int pending;

		public static void Track(string eventName, IDictionary<string, object> properties)
		{
			pending++;
			Trace.WriteLine(eventName + " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)), "SensorsTracker");
		}

		public static void Flush()
		{
			Trace.WriteLine("Flush " + pending + " events", "SensorsTracker");
			pending = 0;
		}
	}
}

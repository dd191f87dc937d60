using System.Diagnostics;

namespace Syromex.UpgradeWrap.Helpers
{
	/// <summary>
	/// Upgrade analytics events (a plain stand-in for the analytics service: one Trace line per event).
	/// </summary>
	internal class UpgradeGATracker
	{
		public static UpgradeGATracker Instance { get; private set; } = new UpgradeGATracker(string.Empty, string.Empty);

		readonly string trackingId;
		readonly string clientId;

		UpgradeGATracker(string trackingId, string clientId)
		{
			this.trackingId = trackingId;
			this.clientId = clientId;
		}

		public static void Init(string trackingId, string clientId)
		{
			Instance = new UpgradeGATracker(trackingId, clientId);
		}

		public void TrackEvent(string category, string action, string label, string value)
		{
			Trace.WriteLine(string.Format("tid={0} cid={1} {2}/{3}/{4}/{5}", trackingId, clientId, category, action, label, value), "UpgradeGATracker");
		}
	}
}

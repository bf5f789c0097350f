// Stand-in for Firebase.Analytics.FirebaseAnalytics: an analytics service that sends nothing anywhere. While
// collection is enabled it keeps the names of the logged events in HostLoggedEvents, for the host and tests.
using System.Collections.Generic;

namespace Firebase.Analytics
{
	public sealed class FirebaseAnalytics : Java.Lang.Object
	{
		private static readonly FirebaseAnalytics smInstance = new FirebaseAnalytics();
		private bool mEnabled = true;

		/// <summary>
		/// Host hook: the names of the events logged while collection was enabled, oldest first.
		/// </summary>
		public static readonly List<string> HostLoggedEvents = new List<string>();

		public static FirebaseAnalytics GetInstance(Android.Content.Context aContext)
		{
			return smInstance;
		}

		public void SetAnalyticsCollectionEnabled(bool aEnabled)
		{
			mEnabled = aEnabled;
		}

		public void LogEvent(string aName, Android.OS.Bundle aParameters)
		{
			if (mEnabled)
			{
				lock (HostLoggedEvents)
				{
					HostLoggedEvents.Add(aName);
				}
			}
		}
	}
}

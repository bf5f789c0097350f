// Stand-in for Firebase.Analytics.FirebaseAnalytics: an analytics service that sends and keeps nothing.
namespace Firebase.Analytics
{
	public sealed class FirebaseAnalytics : Java.Lang.Object
	{
		private static readonly FirebaseAnalytics sInstance = new FirebaseAnalytics();

		public static FirebaseAnalytics GetInstance(Android.Content.Context aContext)
		{
			return sInstance;
		}

		public void SetAnalyticsCollectionEnabled(bool aEnabled)
		{
		}

		public void LogEvent(string aName, Android.OS.Bundle aParameters)
		{
		}
	}
}

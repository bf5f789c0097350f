// Stand-in for Android.Locations.LocationManager: the phone's location service. The host program plays the
// GNSS receiver through HostReportLocation and HostReportNmea; listeners are called on the thread that calls
// those hooks (the host calls them on the UI thread, as Android would). Both providers stay enabled.
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.Locations
{
	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		public const string NetworkProvider = "network";

		// What FromContext gives.
		internal static readonly LocationManager Instance = new LocationManager();
		private static readonly string[] sProviders = { GpsProvider, NetworkProvider };
		private readonly List<KeyValuePair<ILocationListener, string>> mListeners = new List<KeyValuePair<ILocationListener, string>>();
		private readonly List<IOnNmeaMessageListener> mNmeaListeners = new List<IOnNmeaMessageListener>();

		public static LocationManager FromContext(Context aContext)
		{
			return Instance;
		}

		public IList<string> GetProviders(bool aEnabledOnly)
		{
			return new List<string>(sProviders);
		}

		public bool IsProviderEnabled(string aProvider)
		{
			return System.Array.IndexOf(sProviders, aProvider) >= 0;
		}

		public void RequestLocationUpdates(string aProvider, long aMinTimeMs, float aMinDistanceM, ILocationListener aListener)
		{
			if (!IsProviderEnabled(aProvider))
			{
				throw new System.ArgumentException("unknown provider " + aProvider);
			}
			lock (mListeners)
			{
				mListeners.Add(new KeyValuePair<ILocationListener, string>(aListener, aProvider));
			}
		}

		public void RemoveUpdates(ILocationListener aListener)
		{
			lock (mListeners)
			{
				mListeners.RemoveAll(l => l.Key == aListener);
			}
		}

		public bool AddNmeaListener(IOnNmeaMessageListener aListener, Handler aHandler)
		{
			lock (mNmeaListeners)
			{
				if (!mNmeaListeners.Contains(aListener))
				{
					mNmeaListeners.Add(aListener);
				}
			}
			return true;
		}

		public void RemoveNmeaListener(IOnNmeaMessageListener aListener)
		{
			lock (mNmeaListeners)
			{
				mNmeaListeners.Remove(aListener);
			}
		}

		private List<ILocationListener> ListenersFor(string aProvider)
		{
			lock (mListeners)
			{
				return mListeners.FindAll(l => l.Value == aProvider).ConvertAll(l => l.Key);
			}
		}

		/// <summary>
		/// Host hook: the GPS receiver reports a fix (NaN altitude or accuracy = not known).
		/// </summary>
		public static void HostReportLocation(double aLatitude, double aLongitude, double aAltitude = double.NaN, float aAccuracy = float.NaN)
		{
			if (!Instance.IsProviderEnabled(GpsProvider))
			{
				return;
			}
			Location lLocation = new Location { Latitude = aLatitude, Longitude = aLongitude, Time = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
			if (!double.IsNaN(aAltitude))
			{
				lLocation.Altitude = aAltitude;
			}
			if (!float.IsNaN(aAccuracy))
			{
				lLocation.Accuracy = aAccuracy;
			}
			foreach (ILocationListener lListener in Instance.ListenersFor(GpsProvider))
			{
				lListener.OnLocationChanged(lLocation);
			}
		}

		/// <summary>
		/// Host hook: the GPS receiver outputs one NMEA sentence.
		/// </summary>
		public static void HostReportNmea(string aSentence)
		{
			List<IOnNmeaMessageListener> lListeners;
			lock (Instance.mNmeaListeners)
			{
				lListeners = new List<IOnNmeaMessageListener>(Instance.mNmeaListeners);
			}
			long lTime = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			foreach (IOnNmeaMessageListener lListener in lListeners)
			{
				// As on Android, each message is one sentence with its CR LF line end.
				lListener.OnNmeaMessage(aSentence.TrimEnd() + "\r\n", lTime);
			}
		}
	}
}

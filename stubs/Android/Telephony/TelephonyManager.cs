// Stand-in for Android.Telephony.TelephonyManager. The app only imports the namespace Android.Telephony (no type of it is used), so this type only
// makes the namespace exist.
namespace Android.Telephony
{
	public sealed class TelephonyManager
	{
		private TelephonyManager() { }
	}
}

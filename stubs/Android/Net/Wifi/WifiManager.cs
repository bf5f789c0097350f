// Stand-in for Android.Net.Wifi.WifiManager. The app only imports the namespace Android.Net.Wifi (no type of it is used), so this type only
// makes the namespace exist.
namespace Android.Net.Wifi
{
	public sealed class WifiManager
	{
		private WifiManager() { }
	}
}

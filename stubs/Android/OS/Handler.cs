// Stand-in for Android.OS.Handler: only named as a parameter type (LocationManager.AddNmeaListener, to
// which the app passes null); nothing creates one.
namespace Android.OS
{
	public class Handler : Java.Lang.Object
	{
	}
}

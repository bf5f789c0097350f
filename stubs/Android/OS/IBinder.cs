// Stand-in for Android.OS.IBinder: the token of a window (View.WindowToken).
namespace Android.OS
{
	public interface IBinder
	{
	}
}

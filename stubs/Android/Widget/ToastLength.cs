// Stand-in for Android.Widget.ToastLength: how long a toast stays.
namespace Android.Widget
{
	public enum ToastLength
	{
		Short = 0,
		Long = 1
	}
}

// Stand-in for Android.Views.Window: an activity's window; keeps the flags the app sets (e.g. keep the screen on).
namespace Android.Views
{
	public class Window : Java.Lang.Object
	{
		public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

		public void AddFlags(WindowManagerFlags aFlags)
		{
			Attributes.Flags |= aFlags;
		}

		public void ClearFlags(WindowManagerFlags aFlags)
		{
			Attributes.Flags &= ~aFlags;
		}
	}

	[System.Flags]
	public enum WindowManagerFlags
	{
		KeepScreenOn = 0x80
	}
}

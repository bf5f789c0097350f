// Stand-in for Android.Hardware.Display.DisplayManager. The app only imports the namespace Android.Hardware.Display (no type of it is used), so this type only
// makes the namespace exist.
namespace Android.Hardware.Display
{
	public sealed class DisplayManager
	{
		private DisplayManager() { }
	}
}

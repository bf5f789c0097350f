// Stand-in for Android.Content.PM.ScreenOrientation: the orientations an activity may ask for.
namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1
	}
}

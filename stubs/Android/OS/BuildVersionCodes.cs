// Stand-in for Android.OS.BuildVersionCodes: Android API levels.
namespace Android.OS
{
	public enum BuildVersionCodes
	{
		M = 23,
		Q = 29
	}
}

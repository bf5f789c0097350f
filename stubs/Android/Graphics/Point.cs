// Stand-in for Android.Graphics.Point: an integer x/y pair on Android; here only named by a using alias
// in the app (GpsLocationViewOverlay.cs), so it has no members.
namespace Android.Graphics
{
	public class Point : Java.Lang.Object
	{
	}
}

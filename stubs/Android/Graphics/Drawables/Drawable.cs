// Stand-in for Android.Graphics.Drawables.Drawable: the base of things a view can show as its background.
namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
	}
}

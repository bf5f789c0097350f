// Stand-in for Android.Graphics.ColorFilter: the type of ImageView.SetColorFilter(null) (clears the filter).
namespace Android.Graphics
{
	public class ColorFilter : Java.Lang.Object
	{
	}
}

// Stand-in for Android.Graphics.Drawables.GradientDrawable: a filled shape with rounded corners. The
// stand-in draws no view backgrounds, so it keeps neither.
namespace Android.Graphics.Drawables
{
	public class GradientDrawable : Drawable
	{
		public void SetColor(Color aColor) { }
		public void SetCornerRadius(float aRadius) { }
	}
}

// Stand-in for Android.Graphics.Drawables.GradientDrawable: a filled shape with rounded corners.
namespace Android.Graphics.Drawables
{
	public class GradientDrawable : Drawable
	{
		internal Color mColor;
		internal float mCornerRadius;

		public void SetColor(Color aColor) { mColor = aColor; }
		public void SetCornerRadius(float aRadius) { mCornerRadius = aRadius; }
	}
}

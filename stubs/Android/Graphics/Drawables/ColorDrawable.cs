// Stand-in for Android.Graphics.Drawables.ColorDrawable: a plain colour. The stand-in draws no view
// backgrounds or list dividers, so it keeps nothing.
namespace Android.Graphics.Drawables
{
	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color aColor)
		{
		}
	}
}

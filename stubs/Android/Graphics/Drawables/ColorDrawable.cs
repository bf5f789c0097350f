// Stand-in for Android.Graphics.Drawables.ColorDrawable: a plain colour. The stand-in draws no view
// backgrounds or list dividers; the colour is kept for whoever reads a view's background.
namespace Android.Graphics.Drawables
{
	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color aColor)
		{
			Color = aColor;
		}

		public Color Color { get; }
	}
}

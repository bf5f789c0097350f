// Stand-in for Android.Graphics.Drawables.ColorDrawable: a plain colour.
namespace Android.Graphics.Drawables
{
	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color aColor)
		{
			Color = aColor;
		}

		public Color Color { get; set; }
	}
}

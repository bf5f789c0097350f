// Stand-in for Android.Graphics.RectF: a float rectangle (left, top, right, bottom).
namespace Android.Graphics
{
	public class RectF : Java.Lang.Object
	{
		public RectF(float aLeft, float aTop, float aRight, float aBottom)
		{
			Left = aLeft;
			Top = aTop;
			Right = aRight;
			Bottom = aBottom;
		}

		public float Left { get; set; }
		public float Top { get; set; }
		public float Right { get; set; }
		public float Bottom { get; set; }

		internal SkiaSharp.SKRect ToSk() { return new SkiaSharp.SKRect(Left, Top, Right, Bottom); }
	}
}

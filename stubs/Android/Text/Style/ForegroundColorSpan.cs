// Stand-in for Android.Text.Style.ForegroundColorSpan: a text colour over a span.
using Android.Graphics;

namespace Android.Text.Style
{
	public class ForegroundColorSpan : Java.Lang.Object
	{
		public ForegroundColorSpan(Color aColor)
		{
			ForegroundColor = aColor.ToArgb();
		}

		public int ForegroundColor { get; }
	}
}

// Stand-in for Android.Text.Style.ForegroundColorSpan: a text colour over a span (the colour is not kept).
using Android.Graphics;

namespace Android.Text.Style
{
	public class ForegroundColorSpan : Java.Lang.Object
	{
		public ForegroundColorSpan(Color aColor)
		{
		}
	}
}

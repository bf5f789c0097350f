// Stand-in for Android.Widget.ImageButton: a button showing an image.
using Android.Content;
using Android.Util;

namespace Android.Widget
{
	public class ImageButton : ImageView
	{
		public ImageButton(Context aContext) : base(aContext) { }
		public ImageButton(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}
}

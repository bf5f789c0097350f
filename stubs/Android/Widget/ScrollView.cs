// Stand-in for Android.Widget.ScrollView: a scrolling frame (nothing scrolls here).
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class ScrollView : FrameLayout
	{
		public ScrollView(Context aContext) : base(aContext) { }
		public ScrollView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}
}

// Stand-in for Android.Widget.FrameLayout: a group that stacks its children.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context aContext) : base(aContext) { }
		public FrameLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}
}

// Stand-in for Android.Widget.AbsoluteLayout: a group of children at fixed positions.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class AbsoluteLayout : ViewGroup
	{
		public AbsoluteLayout(Context aContext) : base(aContext) { }
		public AbsoluteLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}
}

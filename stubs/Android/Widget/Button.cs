// Stand-in for Android.Widget.Button: a push button.
using Android.Content;
using Android.Util;

namespace Android.Widget
{
	public class Button : TextView
	{
		public Button(Context aContext) : base(aContext) { }
		public Button(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}
}

// Stand-in for Android.Widget.CheckedTextView: a text view with a check mark.
using Android.Content;
using Android.Util;

namespace Android.Widget
{
	public class CheckedTextView : TextView
	{
		public CheckedTextView(Context aContext) : base(aContext) { }
		public CheckedTextView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		public bool Checked { get; set; }
	}
}

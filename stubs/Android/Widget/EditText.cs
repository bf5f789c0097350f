// Stand-in for Android.Widget.EditText: an editable text field (the host types into Text).
using Android.Content;
using Android.Util;

namespace Android.Widget
{
	public class EditText : TextView
	{
		public EditText(Context aContext) : base(aContext) { }
		public EditText(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}
}

// Stand-in for Android.Widget.AbsListView: a scrolling list of rows.
using Android.Content;
using Android.Util;

namespace Android.Widget
{
	public abstract class AbsListView : AdapterView
	{
		protected AbsListView(Context aContext) : base(aContext) { }
		protected AbsListView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		public void SmoothScrollToPosition(int aPosition)
		{
		}
	}
}

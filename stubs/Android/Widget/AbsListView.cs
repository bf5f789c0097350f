// Stand-in for Android.Widget.AbsListView: a scrolling list of rows.
using Android.Content;
using Android.Util;

namespace Android.Widget
{
	public abstract class AbsListView : AdapterView
	{
		protected AbsListView(Context aContext) : base(aContext) { }
		protected AbsListView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		public int FirstVisiblePosition { get; private set; }

		public void SmoothScrollToPosition(int aPosition)
		{
			FirstVisiblePosition = aPosition;
		}
	}
}

// Stand-in for Android.Widget.ListView: a vertical list of its adapter's rows, one under the other.
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class ListView : AbsListView
	{
		public ListView(Context aContext) : base(aContext) { }
		public ListView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		public ListView(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs) { }

		public Drawable Divider { get; set; }
		public int DividerHeight { get; set; }

		protected override void OnLayout(bool aChanged, int aLeft, int aTop, int aRight, int aBottom)
		{
			int lTop = 0;
			foreach (View lRow in Children)
			{
				int lHeight = lRow.SizeIn(aBottom - aTop, false);
				lRow.Layout(0, lTop, aRight - aLeft, lTop + lHeight);
				lTop += lHeight + DividerHeight;
			}
		}

		// wrap_content: the rows one under the other, with the dividers between them.
		internal override int ContentHeight(int aAvailable)
		{
			return System.Math.Min(aAvailable, ChildExtent(aAvailable, false, true) + DividerHeight * System.Math.Max(0, ChildCount - 1));
		}
	}
}

// Stand-in for Android.Widget.LinearLayout: a group that lines its children up one after another
// (each in the size its layout params ask for).
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class LinearLayout : ViewGroup
	{
		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int aWidth, int aHeight) : base(aWidth, aHeight) { }
		}

		public LinearLayout(Context aContext) : base(aContext) { }
		public LinearLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		public Orientation Orientation { get; set; }

		protected override void OnLayout(bool aChanged, int aLeft, int aTop, int aRight, int aBottom)
		{
			int lPos = 0;
			foreach (View lChild in Children)
			{
				if (lChild.Visibility == ViewStates.Gone)
					continue;
				bool lVertical = Orientation == Orientation.Vertical;
				int lWidth = lChild.SizeIn(aRight - aLeft - (lVertical ? 0 : lPos), true);
				int lHeight = lChild.SizeIn(aBottom - aTop - (lVertical ? lPos : 0), false);
				if (lVertical)
					lChild.Layout(0, lPos, lWidth, lPos + lHeight);
				else
					lChild.Layout(lPos, 0, lPos + lWidth, lHeight);
				lPos += lVertical ? lHeight : lWidth;
			}
		}

		// wrap_content: the children one after another in the orientation, the biggest across it.
		internal override int ContentWidth(int aAvailable) { return ChildExtent(aAvailable, true, Orientation == Orientation.Horizontal); }
		internal override int ContentHeight(int aAvailable) { return ChildExtent(aAvailable, false, Orientation == Orientation.Vertical); }

		internal override void ApplyAttribute(string aName, string aValue)
		{
			base.ApplyAttribute(aName, aValue);
			if (aName == "orientation")
				Orientation = aValue == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
		}
	}
}

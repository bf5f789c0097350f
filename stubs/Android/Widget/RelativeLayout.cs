// Stand-in for Android.Widget.RelativeLayout: a group whose children sit at its origin, or centred with
// the CenterInParent rule (android:layout_centerInParent in a layout).
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class RelativeLayout : ViewGroup
	{
		public new class LayoutParams : MarginLayoutParams
		{
			internal readonly HashSet<LayoutRules> mRules = new HashSet<LayoutRules>();

			public LayoutParams(ViewGroup.LayoutParams aSource) : base(aSource) { }

			public void AddRule(LayoutRules aVerb)
			{
				mRules.Add(aVerb);
			}
		}

		public RelativeLayout(Context aContext) : base(aContext) { }
		public RelativeLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		internal override void ChildPosition(View aChild, int aWidth, int aHeight, int aChildWidth, int aChildHeight, ref int aX, ref int aY)
		{
			if (aChild.LayoutParameters is LayoutParams lParams && lParams.mRules.Contains(LayoutRules.CenterInParent))
			{
				aX = (aWidth - aChildWidth) / 2;
				aY = (aHeight - aChildHeight) / 2;
			}
		}
	}
}

// Stand-in for Android.Views.ViewGroup: a view holding child views. Children are laid out at the
// group's origin in the size their layout params ask for (no layout engine).
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
	public class ViewGroup : View
	{
		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int aWidth, int aHeight)
			{
				Width = aWidth;
				Height = aHeight;
			}

			public LayoutParams(LayoutParams aSource) : this(aSource.Width, aSource.Height)
			{
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int aWidth, int aHeight) : base(aWidth, aHeight) { }
			public MarginLayoutParams(LayoutParams aSource) : base(aSource) { }

			public int LeftMargin { get; set; }
			public int RightMargin { get; set; }
		}

		readonly List<View> mChildren = new List<View>();
		View mTouchTarget;

		public ViewGroup(Context aContext) : base(aContext) { }
		public ViewGroup(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		// Lets an AdapterView build its rows before the children are read.
		internal virtual void UpdateChildren() { }

		internal List<View> Children
		{
			get
			{
				UpdateChildren();
				return mChildren;
			}
		}

		public int ChildCount { get { return Children.Count; } }

		public View GetChildAt(int aIndex)
		{
			return aIndex >= 0 && aIndex < Children.Count ? Children[aIndex] : null;
		}

		public void AddView(View aChild)
		{
			if (aChild.LayoutParameters == null)
				aChild.LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
			AddChild(aChild);
			RequestLayout();
		}

		internal void AddChild(View aChild)
		{
			aChild.mParent?.mChildren.Remove(aChild);
			mChildren.Add(aChild);
			aChild.mParent = this;
		}

		public void RemoveAllViews()
		{
			ClearChildren();
			RequestLayout();
		}

		// RemoveAllViews without a new layout (an AdapterView rebuilding its rows while laid out).
		internal void ClearChildren()
		{
			foreach (View lChild in mChildren)
				lChild.mParent = null;
			mChildren.Clear();
		}

		internal override View FindViewTraversal(int aId)
		{
			if (aId == Id)
				return this;
			foreach (View lChild in Children)
			{
				View lFound = lChild.FindViewTraversal(aId);
				if (lFound != null)
					return lFound;
			}
			return null;
		}

		protected override void OnLayout(bool aChanged, int aLeft, int aTop, int aRight, int aBottom)
		{
			foreach (View lChild in Children)
			{
				int lWidth = lChild.SizeIn(aRight - aLeft, true);
				int lHeight = lChild.SizeIn(aBottom - aTop, false);
				int lX = 0, lY = 0;
				ChildPosition(lChild, aRight - aLeft, aBottom - aTop, lWidth, lHeight, ref lX, ref lY);
				lChild.Layout(lX, lY, lX + lWidth, lY + lHeight);
			}
		}

		// wrap_content: as big as the biggest child.
		internal override int ContentWidth(int aAvailable) { return ChildExtent(aAvailable, true, false); }
		internal override int ContentHeight(int aAvailable) { return ChildExtent(aAvailable, false, false); }

		internal int ChildExtent(int aAvailable, bool aHorizontal, bool aSum)
		{
			int lExtent = 0;
			foreach (View lChild in Children)
			{
				if (lChild.Visibility == ViewStates.Gone)
					continue;
				int lSize = lChild.SizeIn(aAvailable, aHorizontal);
				lExtent = aSum ? lExtent + lSize : System.Math.Max(lExtent, lSize);
			}
			return System.Math.Min(aAvailable, lExtent);
		}

		// Where a child of the given size goes in the group (its origin unless a layout says otherwise).
		internal virtual void ChildPosition(View aChild, int aWidth, int aHeight, int aChildWidth, int aChildHeight, ref int aX, ref int aY)
		{
		}

		public override void Draw(Canvas aCanvas)
		{
			if (Visibility != ViewStates.Visible)
				return;
			base.Draw(aCanvas);
			foreach (View lChild in Children.ToArray())
			{
				aCanvas.Save();
				aCanvas.Translate(lChild.GetX(), lChild.GetY());
				lChild.Draw(aCanvas);
				aCanvas.Restore();
			}
		}

		// A touch goes to the topmost visible child under the Down (in the child's coordinates), which then
		// gets the rest of the gesture; otherwise to the group itself.
		public override bool DispatchTouchEvent(MotionEvent aEvent)
		{
			MotionEventActions lAction = aEvent.Action & MotionEventActions.Mask;
			if (lAction == MotionEventActions.Down)
			{
				mTouchTarget = null;
				List<View> lChildren = Children;
				for (int i = lChildren.Count - 1; i >= 0 && mTouchTarget == null; i--)
				{
					View lChild = lChildren[i];
					float lX = aEvent.GetX() - lChild.GetX(), lY = aEvent.GetY() - lChild.GetY();
					if (lChild.Visibility == ViewStates.Visible && lX >= 0 && lY >= 0 && lX < lChild.Width && lY < lChild.Height && DispatchTo(lChild, aEvent))
						mTouchTarget = lChild;
				}
				if (mTouchTarget != null)
					return true;
			}
			else if (mTouchTarget != null)
			{
				View lTarget = mTouchTarget;
				if (lAction == MotionEventActions.Up || lAction == MotionEventActions.Cancel)
					mTouchTarget = null;
				return DispatchTo(lTarget, aEvent);
			}
			return base.DispatchTouchEvent(aEvent);
		}

		static bool DispatchTo(View aChild, MotionEvent aEvent)
		{
			aEvent.OffsetLocation(-aChild.GetX(), -aChild.GetY());
			bool lHandled = aChild.DispatchTouchEvent(aEvent);
			aEvent.OffsetLocation(aChild.GetX(), aChild.GetY());
			return lHandled;
		}
	}
}

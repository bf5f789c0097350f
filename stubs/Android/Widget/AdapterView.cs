// Stand-in for Android.Widget.AdapterView: a group whose children are its adapter's rows (GetView for
// every position, built again when they are next read after the adapter's data changed).
// PerformItemClick raises ItemClick.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public abstract class AdapterView : ViewGroup
	{
		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView aParent, View aView, int aPosition, long aId)
			{
				Parent = aParent;
				View = aView;
				Position = aPosition;
				Id = aId;
			}

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		IListAdapter mAdapter;
		bool mRowsStale;
		bool mUpdating;

		protected AdapterView(Context aContext) : base(aContext) { }
		protected AdapterView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		public event EventHandler<ItemClickEventArgs> ItemClick;

		public IListAdapter Adapter
		{
			get { return mAdapter; }
			set
			{
				if (mAdapter is BaseAdapter lOld)
					lOld.DataSetChanged -= OnDataSetChanged;
				mAdapter = value;
				if (mAdapter is BaseAdapter lNew)
					lNew.DataSetChanged += OnDataSetChanged;
				RemoveAllViews();
				OnDataSetChanged();
			}
		}

		void OnDataSetChanged()
		{
			mRowsStale = true;
			RequestLayout();
		}

		internal override void UpdateChildren()
		{
			if (!mRowsStale || mUpdating)
				return;
			mUpdating = true;
			try
			{
				mRowsStale = false;
				ClearChildren();
				for (int i = 0; mAdapter != null && i < mAdapter.Count; i++)
				{
					View lRow = mAdapter.GetView(i, null, this);
					if (lRow == null)
						continue;
					if (lRow.LayoutParameters == null)
						lRow.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
					AddChild(lRow);
				}
			}
			finally
			{
				mUpdating = false;
			}
		}

		public void SetSelection(int aPosition)
		{
		}

		// The user taps row aPosition: ItemClick when the adapter says the row is enabled.
		public bool PerformItemClick(View aView, int aPosition, long aId)
		{
			if (ItemClick == null || mAdapter == null || !mAdapter.IsEnabled(aPosition))
				return false;
			ItemClick(this, new ItemClickEventArgs(this, aView, aPosition, aId));
			return true;
		}
	}
}

// Stand-in for Android.Widget.BaseAdapter: an adapter that tells its list views when its data changed.
using System;
using Android.Views;

namespace Android.Widget
{
	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		internal event Action DataSetChanged;

		public abstract int Count { get; }
		public virtual int ViewTypeCount { get { return 1; } }
		public abstract long GetItemId(int aPosition);
		public virtual int GetItemViewType(int aPosition) { return 0; }
		public abstract View GetView(int aPosition, View aConvertView, ViewGroup aParent);
		public virtual bool IsEnabled(int aPosition) { return true; }

		public void NotifyDataSetChanged()
		{
			DataSetChanged?.Invoke();
		}
	}
}

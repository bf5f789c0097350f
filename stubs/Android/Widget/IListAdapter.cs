// Stand-in for Android.Widget.IListAdapter: what a ListView takes its rows from.
using Android.Views;

namespace Android.Widget
{
	public interface IListAdapter
	{
		int Count { get; }
		int ViewTypeCount { get; }
		long GetItemId(int aPosition);
		int GetItemViewType(int aPosition);
		View GetView(int aPosition, View aConvertView, ViewGroup aParent);
		bool IsEnabled(int aPosition);
	}
}

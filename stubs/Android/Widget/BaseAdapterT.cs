// Stand-in for Android.Widget.BaseAdapter<T>: an adapter with typed items.
namespace Android.Widget
{
	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int aPosition] { get; }
	}
}

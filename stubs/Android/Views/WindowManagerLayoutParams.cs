// Stand-in for Android.Views.WindowManagerLayoutParams: the layout params of a window (its size constants).
namespace Android.Views
{
	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
		{
		}

		public WindowManagerFlags Flags;
	}
}

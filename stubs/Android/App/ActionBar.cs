// Stand-in for Android.App.ActionBar: the app reads only its LayoutParams size constants.
using Android.Views;

namespace Android.App
{
	public abstract class ActionBar : Java.Lang.Object
	{
		public class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int aWidth, int aHeight) : base(aWidth, aHeight)
			{
			}
		}
	}
}

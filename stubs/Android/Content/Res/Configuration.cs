// Stand-in for Android.Content.Res.Configuration: the orientation follows the window's shape.
using Android.Util;

namespace Android.Content.Res
{
	public class Configuration : Java.Lang.Object
	{
		readonly DisplayMetrics mMetrics;

		internal Configuration(DisplayMetrics aMetrics)
		{
			mMetrics = aMetrics;
		}

		public Orientation Orientation
		{
			get { return mMetrics.HeightPixels >= mMetrics.WidthPixels ? Orientation.Portrait : Orientation.Landscape; }
		}
	}
}

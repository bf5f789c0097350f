// Stand-in for Android.Views.InputMethods.InputMethodManager: the soft keyboard; its requests do nothing
// (the host types text straight into views).
using Android.OS;

namespace Android.Views.InputMethods
{
	public sealed class InputMethodManager : Java.Lang.Object
	{
		internal InputMethodManager()
		{
		}

		public bool HideSoftInputFromWindow(IBinder aWindowToken, HideSoftInputFlags aFlags)
		{
			return true;
		}

		public bool ShowSoftInput(View aView, ShowFlags aFlags)
		{
			return true;
		}

		public void ToggleSoftInput(ShowFlags aShowFlags, HideSoftInputFlags aHideFlags)
		{
		}
	}
}

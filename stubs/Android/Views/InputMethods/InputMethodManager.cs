// Stand-in for Android.Views.InputMethods.InputMethodManager: the soft keyboard; it only keeps whether it
// is shown (the host types text straight into views).
using Android.OS;

namespace Android.Views.InputMethods
{
	public sealed class InputMethodManager : Java.Lang.Object
	{
		internal InputMethodManager()
		{
		}

		public bool IsAcceptingText { get; private set; }

		public bool HideSoftInputFromWindow(IBinder aWindowToken, HideSoftInputFlags aFlags)
		{
			bool lWasShown = IsAcceptingText;
			IsAcceptingText = false;
			return lWasShown;
		}

		public bool HideSoftInputFromWindow(IBinder aWindowToken, int aFlags)
		{
			return HideSoftInputFromWindow(aWindowToken, (HideSoftInputFlags)aFlags);
		}

		public bool ShowSoftInput(View aView, ShowFlags aFlags)
		{
			IsAcceptingText = true;
			return true;
		}

		public void ToggleSoftInput(ShowFlags aShowFlags, HideSoftInputFlags aHideFlags)
		{
			IsAcceptingText = !IsAcceptingText;
		}

		public void ToggleSoftInput(ShowFlags aShowFlags, int aHideFlags)
		{
			ToggleSoftInput(aShowFlags, (HideSoftInputFlags)aHideFlags);
		}
	}
}

// Stand-in for Android.Widget.Toast: a short message shown as a window (listed by Host.Windows) for
// 2 s (Short) or 3.5 s (Long) of looper time.
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
	public class Toast : Java.Lang.Object, IHostWindow
	{
		readonly TextView mView;
		readonly ToastLength mDuration;
		GravityFlags mGravity = GravityFlags.Bottom | GravityFlags.CenterHorizontal;
		int mXOffset, mYOffset;

		Toast(Context aContext, string aText, ToastLength aDuration)
		{
			mView = new TextView(aContext) { Text = aText };
			mDuration = aDuration;
		}

		public static Toast MakeText(Context aContext, string aText, ToastLength aDuration)
		{
			return new Toast(aContext, aText, aDuration);
		}

		public void SetGravity(GravityFlags aGravity, int aXOffset, int aYOffset)
		{
			mGravity = aGravity;
			mXOffset = aXOffset;
			mYOffset = aYOffset;
		}

		public void Show()
		{
			Host.AddWindow(this);
			PopupWindow.AttachAt(mView, mGravity, mXOffset, mYOffset, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			Looper.MainLooper.Post(() =>
			{
				Host.RemoveWindow(this);
				mView.Detach();
			}, mDuration == ToastLength.Short ? 2000 : 3500);
		}

		View IHostWindow.WindowView { get { return mView; } }
		bool IHostWindow.OnBack() { return false; }
		bool IHostWindow.DispatchTouch(MotionEvent aEvent) { return false; }
	}
}

// Stand-in for Android.App.Dialog: a window shown over the activity, covering the whole display from its top left.
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public class Dialog : Java.Lang.Object, IHostWindow
	{
		internal readonly LinearLayout mRoot;
		bool mCancelable = true;

		public Dialog(Context aContext)
		{
			mRoot = new LinearLayout(aContext);
			mRoot.Orientation = Orientation.Vertical;
		}

		public void SetCancelable(bool aFlag)
		{
			mCancelable = aFlag;
		}

		public void Show()
		{
			DisplayMetrics lMetrics = mRoot.Resources.DisplayMetrics;
			Host.AddWindow(this);
			// Always covers the whole display from the top left; Android centers a dialog by
			// default.
			mRoot.Attach(0, 0, lMetrics.WidthPixels, lMetrics.HeightPixels);
		}

		public void Dismiss()
		{
			Host.RemoveWindow(this);
			mRoot.Detach();
		}

		View IHostWindow.WindowView { get { return mRoot; } }

		bool IHostWindow.OnBack()
		{
			if (mCancelable)
				Dismiss();
			return true;
		}

		bool IHostWindow.DispatchTouch(MotionEvent aEvent)
		{
			return mRoot.DispatchTouchEvent(aEvent);
		}
	}
}

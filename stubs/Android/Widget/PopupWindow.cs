// Stand-in for Android.Widget.PopupWindow: a window holding ContentView at a place on the screen (listed
// by Host.Windows while shown). Back closes it when it is focusable; its touch interceptor sees touches first.
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class PopupWindow : Java.Lang.Object, IHostWindow
	{
		View mShownView;
		View.IOnTouchListener mTouchInterceptor;
		GravityFlags mGravity;

		public PopupWindow()
		{
		}

		public PopupWindow(Context aContext)
		{
		}

		public View ContentView { get; set; }
		public bool Focusable { get; set; }
		public int Width { get; set; } = ViewGroup.LayoutParams.WrapContent;
		public int Height { get; set; } = ViewGroup.LayoutParams.WrapContent;

		public void SetBackgroundDrawable(Drawable aBackground)
		{
		}

		public void SetTouchInterceptor(View.IOnTouchListener aListener)
		{
			mTouchInterceptor = aListener;
		}

		public virtual void ShowAtLocation(View aParent, GravityFlags aGravity, int aX, int aY)
		{
			if (mShownView != null || ContentView == null)
				return;
			mShownView = ContentView;
			mGravity = aGravity;
			Host.AddWindow(this);
			AttachAt(mShownView, aGravity, aX, aY, Width, Height);
		}

		// Moves/resizes the shown window; -1 keeps a size.
		public virtual void Update(int aX, int aY, int aWidth, int aHeight)
		{
			if (mShownView == null)
				return;
			if (aWidth >= 0)
				Width = aWidth;
			if (aHeight >= 0)
				Height = aHeight;
			AttachAt(mShownView, mGravity, aX, aY, Width, Height);
		}

		public virtual void Dismiss()
		{
			if (mShownView == null)
				return;
			Host.RemoveWindow(this);
			mShownView.Detach();
			mShownView = null;
		}

		// Places a window root by gravity and offsets (NoGravity = from the top left), sized by aWidth/aHeight
		// (match_parent: the display; wrap_content: what the root's layout params ask for).
		internal static void AttachAt(View aRoot, GravityFlags aGravity, int aX, int aY, int aWidth, int aHeight)
		{
			DisplayMetrics lMetrics = aRoot.Resources.DisplayMetrics;
			int lWidth = aWidth >= 0 ? aWidth : aWidth == ViewGroup.LayoutParams.MatchParent ? lMetrics.WidthPixels : aRoot.SizeIn(lMetrics.WidthPixels, true);
			int lHeight = aHeight >= 0 ? aHeight : aHeight == ViewGroup.LayoutParams.MatchParent ? lMetrics.HeightPixels : aRoot.SizeIn(lMetrics.HeightPixels, false);
			int lX = aX, lY = aY;
			int lHorizontal = (int)aGravity & 0x07, lVertical = (int)aGravity & 0x70;
			if (lHorizontal == (int)GravityFlags.CenterHorizontal)
				lX = (lMetrics.WidthPixels - lWidth) / 2 + aX;
			else if (lHorizontal == (int)GravityFlags.Right)
				lX = lMetrics.WidthPixels - lWidth - aX;
			if (lVertical == (int)GravityFlags.CenterVertical)
				lY = (lMetrics.HeightPixels - lHeight) / 2 + aY;
			else if (lVertical == (int)GravityFlags.Bottom)
				lY = lMetrics.HeightPixels - lHeight - aY;
			aRoot.Attach(lX, lY, lWidth, lHeight);
		}

		View IHostWindow.WindowView { get { return mShownView; } }

		bool IHostWindow.OnBack()
		{
			if (!Focusable)
				return false;
			Dismiss();
			return true;
		}

		bool IHostWindow.DispatchTouch(MotionEvent aEvent)
		{
			if (mTouchInterceptor != null && mTouchInterceptor.OnTouch(mShownView, aEvent))
				return true;
			return mShownView.DispatchTouchEvent(aEvent);
		}
	}
}

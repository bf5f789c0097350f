// Stand-in for Android.Views.View: a plain object in a tree of views with an id, visibility, enabled state,
// layout params, a frame (no layout engine: sizes are what the code sets, or the parent's/window's size),
// listeners and the C# events that PerformClick/DispatchTouchEvent raise.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;

namespace Android.Views
{
	public class View : Java.Lang.Object
	{
		public interface IOnTouchListener
		{
			bool OnTouch(View aView, MotionEvent aEvent);
		}

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool aHandled) { Handled = aHandled; }
			public bool Handled { get; set; }
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool aHandled, MotionEvent aEvent) { Handled = aHandled; Event = aEvent; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		sealed class WindowBinder : Java.Lang.Object, IBinder
		{
		}

		internal ViewGroup mParent;
		internal IBinder mWindowToken;		// set on the root of a shown window
		internal int mWindowX, mWindowY;		// screen position of a window root
		int mLeft, mTop, mWidth, mHeight;
		float mTranslationX, mTranslationY;
		ViewTreeObserver mObserver;
		bool mDrawPending;
		Bitmap mFrame;

		public View(Context aContext)
		{
			Context = aContext;
		}

		public View(Context aContext, IAttributeSet aAttrs) : this(aContext)
		{
		}

		public View(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : this(aContext)
		{
		}

		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;
		public event EventHandler<TouchEventArgs> Touch;

		public Context Context { get; }
		public int Id { get; set; } = -1;
		public Drawable Background { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Focusable { get; set; }
		public ViewStates Visibility { get; set; } = ViewStates.Visible;
		public float ScaleY { get; set; } = 1f;
		public int Left { get { return mLeft; } }
		public int Top { get { return mTop; } }
		public int Right { get { return mLeft + mWidth; } }
		public int Bottom { get { return mTop + mHeight; } }
		public int Width { get { return mWidth; } }
		public int Height { get { return mHeight; } }
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		public Resources Resources { get { return Context != null ? Context.Resources : Resources.System; } }
		public IBinder WindowToken { get { return RootView.mWindowToken; } }

		public ViewGroup.LayoutParams LayoutParameters { get; set; }

		public View RootView
		{
			get
			{
				View lView = this;
				while (lView.mParent != null)
					lView = lView.mParent;
				return lView;
			}
		}

		public ViewTreeObserver ViewTreeObserver
		{
			get
			{
				View lRoot = RootView;
				return lRoot.mObserver ?? (lRoot.mObserver = new ViewTreeObserver());
			}
		}

		// One android: attribute of the view's layout element (LayoutInflater); subclasses add their own.
		internal virtual void ApplyAttribute(string aName, string aValue)
		{
			if (aName == "id")
				Id = ResourceTable.ParseReference(aValue);
		}

		public void SetBackgroundColor(Color aColor)
		{
			Background = new ColorDrawable(aColor);
		}

		public void SetPadding(int aLeft, int aTop, int aRight, int aBottom)
		{
		}

		public float GetX() { return mLeft + mTranslationX; }
		public float GetY() { return mTop + mTranslationY; }
		public void SetX(float aX) { mTranslationX = aX - mLeft; }
		public void SetY(float aY) { mTranslationY = aY - mTop; }

		public void GetLocationOnScreen(int[] aLocation)
		{
			float lX = 0, lY = 0;
			View lView = this;
			for (; lView.mParent != null; lView = lView.mParent)
			{
				lX += lView.GetX();
				lY += lView.GetY();
			}
			aLocation[0] = (int)lX + lView.mWindowX;
			aLocation[1] = (int)lY + lView.mWindowY;
		}

		public void GetWindowVisibleDisplayFrame(Rect aRect)
		{
			DisplayMetrics lMetrics = Resources.DisplayMetrics;
			aRect.Left = 0;
			aRect.Top = 0;
			aRect.Right = lMetrics.WidthPixels;
			aRect.Bottom = lMetrics.HeightPixels;
		}

		public View FindViewById(int aId)
		{
			return FindViewTraversal(aId);
		}

		public T FindViewById<T>(int aId) where T : View
		{
			return (T)FindViewTraversal(aId);
		}

		internal virtual View FindViewTraversal(int aId)
		{
			return aId == Id ? this : null;
		}

		// The size the view asks for when its layout params say wrap_content (the parent's size unless
		// the view knows better, e.g. an ImageView its bitmap).
		internal virtual int ContentWidth(int aAvailable) { return aAvailable; }
		internal virtual int ContentHeight(int aAvailable) { return aAvailable; }

		internal int SizeIn(int aAvailable, bool aHorizontal)
		{
			int lWant = LayoutParameters == null ? ViewGroup.LayoutParams.MatchParent : aHorizontal ? LayoutParameters.Width : LayoutParameters.Height;
			if (lWant >= 0)
				return lWant;
			if (lWant == ViewGroup.LayoutParams.WrapContent)
				return aHorizontal ? ContentWidth(aAvailable) : ContentHeight(aAvailable);
			return aAvailable;
		}

		public void Measure(int aWidthMeasureSpec, int aHeightMeasureSpec)
		{
			DisplayMetrics lMetrics = Resources.DisplayMetrics;
			MeasuredWidth = SizeIn(mWidth > 0 ? mWidth : lMetrics.WidthPixels, true);
			MeasuredHeight = SizeIn(mHeight > 0 ? mHeight : lMetrics.HeightPixels, false);
		}

		public void Layout(int aLeft, int aTop, int aRight, int aBottom)
		{
			bool lChanged = aLeft != mLeft || aTop != mTop || aRight - aLeft != mWidth || aBottom - aTop != mHeight;
			mLeft = aLeft;
			mTop = aTop;
			mWidth = aRight - aLeft;
			mHeight = aBottom - aTop;
			MeasuredWidth = mWidth;
			MeasuredHeight = mHeight;
			OnLayout(lChanged, aLeft, aTop, aRight, aBottom);
		}

		protected virtual void OnLayout(bool aChanged, int aLeft, int aTop, int aRight, int aBottom)
		{
		}

		// Lays the window out again (on the UI thread), then tells the GlobalLayout listeners.
		public void RequestLayout()
		{
			View lRoot = RootView;
			if (lRoot.mWindowToken != null)
				Looper.MainLooper.Post(() => lRoot.LayoutWindow(lRoot.mWidth, lRoot.mHeight), 0);
		}

		internal void LayoutWindow(int aWidth, int aHeight)
		{
			Layout(0, 0, aWidth, aHeight);
			mObserver?.DispatchGlobalLayout();
			Invalidate();
		}

		// A root view becomes (or stops being) a shown window at a screen position.
		internal void Attach(int aX, int aY, int aWidth, int aHeight)
		{
			mWindowToken = mWindowToken ?? new WindowBinder();
			mWindowX = aX;
			mWindowY = aY;
			LayoutWindow(aWidth, aHeight);
		}

		internal void Detach()
		{
			mWindowToken = null;
		}

		public bool RequestFocus()
		{
			return Visibility == ViewStates.Visible && Enabled;
		}

		// Asks for a draw pass of the window on the UI thread, as Android does; the frame it draws is
		// kept off screen (the host's "shot" draws its own).
		public void Invalidate()
		{
			View lRoot = RootView;
			if (lRoot.mWindowToken == null || lRoot.mDrawPending)
				return;
			lRoot.mDrawPending = true;
			Looper.MainLooper.Post(() =>
			{
				lRoot.mDrawPending = false;
				if (lRoot.mWindowToken == null || lRoot.mWidth <= 0 || lRoot.mHeight <= 0)
					return;
				if (lRoot.mFrame == null || lRoot.mFrame.Width != lRoot.mWidth || lRoot.mFrame.Height != lRoot.mHeight)
					lRoot.mFrame = Bitmap.CreateBitmap(lRoot.mWidth, lRoot.mHeight, Bitmap.Config.Argb8888);
				lRoot.Draw(new Canvas(lRoot.mFrame));
			}, 16); // at the next frame, as Android's vsync does: a view invalidated while it draws draws again later, not at once
		}

		// Draws the view and its children (each at its position) onto aCanvas.
		public virtual void Draw(Canvas aCanvas)
		{
			if (Visibility == ViewStates.Visible)
				OnDraw(aCanvas);
		}

		protected virtual void OnDraw(Canvas aCanvas)
		{
		}

		// A disabled view does nothing, as on a phone.
		public bool PerformClick()
		{
			if (Click == null || !Enabled)
				return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		// Touch listeners first, then OnTouchEvent, as Android delivers a touch to a view.
		public virtual bool DispatchTouchEvent(MotionEvent aEvent)
		{
			if (Touch != null && Enabled)
			{
				TouchEventArgs lArgs = new TouchEventArgs(true, aEvent);
				Touch(this, lArgs);
				if (lArgs.Handled)
					return true;
			}
			return OnTouchEvent(aEvent);
		}

		// A view with click listeners takes the whole gesture and clicks at the Up (when enabled).
		public virtual bool OnTouchEvent(MotionEvent aEvent)
		{
			if (Click == null && LongClick == null)
				return false;
			if (Enabled && (aEvent.Action & MotionEventActions.Mask) == MotionEventActions.Up)
				PerformClick();
			return true;
		}
	}
}

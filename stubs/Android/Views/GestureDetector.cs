// Stand-in for Android.Views.GestureDetector: turns touch events into taps, double taps, long presses,
// scrolls and flings, with Android's timings (show press 100 ms, long press 500 ms, double tap 300 ms)
// run on the UI looper.
using System;
using Android.Content;
using Android.OS;

namespace Android.Views
{
	public class GestureDetector : Java.Lang.Object
	{
		public interface IOnGestureListener
		{
			bool OnDown(MotionEvent aEvent);
			void OnShowPress(MotionEvent aEvent);
			bool OnSingleTapUp(MotionEvent aEvent);
			bool OnScroll(MotionEvent aEvent1, MotionEvent aEvent2, float aDistanceX, float aDistanceY);
			void OnLongPress(MotionEvent aEvent);
			bool OnFling(MotionEvent aEvent1, MotionEvent aEvent2, float aVelocityX, float aVelocityY);
		}

		public interface IOnDoubleTapListener
		{
			bool OnSingleTapConfirmed(MotionEvent aEvent);
			bool OnDoubleTap(MotionEvent aEvent);
			bool OnDoubleTapEvent(MotionEvent aEvent);
		}

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
		{
			public virtual bool OnDown(MotionEvent aEvent) { return false; }
			public virtual void OnShowPress(MotionEvent aEvent) { }
			public virtual bool OnSingleTapUp(MotionEvent aEvent) { return false; }
			public virtual bool OnScroll(MotionEvent aEvent1, MotionEvent aEvent2, float aDistanceX, float aDistanceY) { return false; }
			public virtual void OnLongPress(MotionEvent aEvent) { }
			public virtual bool OnFling(MotionEvent aEvent1, MotionEvent aEvent2, float aVelocityX, float aVelocityY) { return false; }
			public virtual bool OnSingleTapConfirmed(MotionEvent aEvent) { return false; }
			public virtual bool OnDoubleTap(MotionEvent aEvent) { return false; }
			public virtual bool OnDoubleTapEvent(MotionEvent aEvent) { return false; }
		}

		const int cShowPressMs = 100, cLongPressMs = 500, cDoubleTapMs = 300;

		readonly IOnGestureListener mListener;
		readonly IOnDoubleTapListener mDoubleTapListener;
		readonly float mTouchSlop, mDoubleTapSlop, mMinFlingVelocity;
		readonly object mShowPressToken = new object(), mLongPressToken = new object(), mTapToken = new object();
		MotionEvent mCurrentDown, mPreviousUp, mLastMove;
		float mLastX, mLastY, mVelocityX, mVelocityY;
		bool mStillDown, mInLongPress, mAlwaysInTapRegion, mIsDoubleTapping, mDeferConfirmSingleTap, mTapPending;

		public GestureDetector(Context aContext, IOnGestureListener aListener)
		{
			mListener = aListener;
			mDoubleTapListener = aListener as IOnDoubleTapListener;
			float lDensity = (aContext != null ? aContext.Resources : Content.Res.Resources.System).DisplayMetrics.Density;
			mTouchSlop = 8 * lDensity;
			mDoubleTapSlop = 100 * lDensity;
			mMinFlingVelocity = 50 * lDensity;
		}

		public bool OnTouchEvent(MotionEvent aEvent)
		{
			bool lHandled = false;
			Looper lLooper = Looper.MainLooper;
			// Only these four actions are handled. Android's detector also reacts to a second
			// finger (PointerDown, PointerUp) by averaging the pointers and cancelling taps and
			// long press; here such events are ignored.
			switch (aEvent.Action & MotionEventActions.Mask)
			{
				case MotionEventActions.Down:
					if (mDoubleTapListener != null)
					{
						bool lHadTap = mTapPending;
						lLooper.Remove(mTapToken);
						mTapPending = false;
						// Here there is no lower bound on the gap. Android also rejects a second
						// Down that comes less than 40 ms after the first Up.
						if (lHadTap && mPreviousUp != null && aEvent.EventTime - mPreviousUp.EventTime <= cDoubleTapMs && Near(mCurrentDown, aEvent, mDoubleTapSlop))
						{
							mIsDoubleTapping = true;
							lHandled |= mDoubleTapListener.OnDoubleTap(mCurrentDown);
							lHandled |= mDoubleTapListener.OnDoubleTapEvent(aEvent);
						}
						else
						{
							mTapPending = true;
							lLooper.Post(OnTapTimeout, cDoubleTapMs, mTapToken);
						}
					}
					mCurrentDown = aEvent.Copy();
					mLastX = aEvent.GetX();
					mLastY = aEvent.GetY();
					mLastMove = mCurrentDown;
					mVelocityX = mVelocityY = 0;
					mAlwaysInTapRegion = true;
					mStillDown = true;
					mInLongPress = false;
					mDeferConfirmSingleTap = false;
					MotionEvent lDown = mCurrentDown;
					lLooper.Post(() => mListener.OnShowPress(lDown), cShowPressMs, mShowPressToken);
					lLooper.Post(() => { mDeferConfirmSingleTap = false; mInLongPress = true; mListener.OnLongPress(lDown); }, cLongPressMs, mLongPressToken);
					lHandled |= mListener.OnDown(aEvent);
					break;

				case MotionEventActions.Move:
					if (mInLongPress || mCurrentDown == null)
						break;
					float lDx = mLastX - aEvent.GetX(), lDy = mLastY - aEvent.GetY();
					if (aEvent.EventTime > mLastMove.EventTime)
					{
						// Velocity comes from the last two events only. Android fits a
						// VelocityTracker over recent moves, so here one uneven final move can
						// decide the fling.
						mVelocityX = -lDx * 1000f / (aEvent.EventTime - mLastMove.EventTime);
						mVelocityY = -lDy * 1000f / (aEvent.EventTime - mLastMove.EventTime);
					}
					mLastMove = aEvent.Copy();
					if (mIsDoubleTapping)
						lHandled |= mDoubleTapListener.OnDoubleTapEvent(aEvent);
					else if (mAlwaysInTapRegion)
					{
						if (!Near(mCurrentDown, aEvent, mTouchSlop))
						{
							lHandled = mListener.OnScroll(mCurrentDown, aEvent, lDx, lDy);
							mLastX = aEvent.GetX();
							mLastY = aEvent.GetY();
							mAlwaysInTapRegion = false;
							mTapPending = false;
							lLooper.Remove(mTapToken);
							lLooper.Remove(mShowPressToken);
							lLooper.Remove(mLongPressToken);
						}
					}
					else if (Math.Abs(lDx) >= 1 || Math.Abs(lDy) >= 1)
					{
						lHandled = mListener.OnScroll(mCurrentDown, aEvent, lDx, lDy);
						mLastX = aEvent.GetX();
						mLastY = aEvent.GetY();
					}
					break;

				case MotionEventActions.Up:
					mStillDown = false;
					if (mIsDoubleTapping)
						lHandled |= mDoubleTapListener.OnDoubleTapEvent(aEvent);
					else if (mInLongPress)
					{
						lLooper.Remove(mTapToken);
						mTapPending = false;
						mInLongPress = false;
					}
					else if (mAlwaysInTapRegion)
					{
						lHandled = mListener.OnSingleTapUp(aEvent);
						if (mDeferConfirmSingleTap && mDoubleTapListener != null)
							mDoubleTapListener.OnSingleTapConfirmed(aEvent);
					}
					else if (mCurrentDown != null && (Math.Abs(mVelocityX) > mMinFlingVelocity || Math.Abs(mVelocityY) > mMinFlingVelocity))
						lHandled = mListener.OnFling(mCurrentDown, aEvent, mVelocityX, mVelocityY);
					mPreviousUp = aEvent.Copy();
					mIsDoubleTapping = false;
					mDeferConfirmSingleTap = false;
					lLooper.Remove(mShowPressToken);
					lLooper.Remove(mLongPressToken);
					break;

				case MotionEventActions.Cancel:
					lLooper.Remove(mShowPressToken);
					lLooper.Remove(mLongPressToken);
					lLooper.Remove(mTapToken);
					mTapPending = mStillDown = mIsDoubleTapping = mInLongPress = mDeferConfirmSingleTap = false;
					break;
			}
			return lHandled;
		}

		// The double-tap wait is over: a single tap is confirmed now, or at the Up if the finger is still down.
		void OnTapTimeout()
		{
			mTapPending = false;
			if (mStillDown)
				mDeferConfirmSingleTap = true;
			else
				mDoubleTapListener.OnSingleTapConfirmed(mCurrentDown);
		}

		static bool Near(MotionEvent aFirst, MotionEvent aSecond, float aDistance)
		{
			float lDx = aFirst.GetX() - aSecond.GetX(), lDy = aFirst.GetY() - aSecond.GetY();
			return lDx * lDx + lDy * lDy <= aDistance * aDistance;
		}
	}
}

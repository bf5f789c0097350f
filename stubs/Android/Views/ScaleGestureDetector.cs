// Stand-in for Android.Views.ScaleGestureDetector: follows the span between two or more pointers and
// reports the focus point and the scale factor since the previous event.
using System;
using Android.Content;

namespace Android.Views
{
	public class ScaleGestureDetector : Java.Lang.Object
	{
		public interface IOnScaleGestureListener
		{
			bool OnScale(ScaleGestureDetector aDetector);
			bool OnScaleBegin(ScaleGestureDetector aDetector);
			void OnScaleEnd(ScaleGestureDetector aDetector);
		}

		public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
		{
			public virtual bool OnScale(ScaleGestureDetector aDetector) { return false; }
			public virtual bool OnScaleBegin(ScaleGestureDetector aDetector) { return true; }
			public virtual void OnScaleEnd(ScaleGestureDetector aDetector) { }
		}

		readonly IOnScaleGestureListener mListener;
		bool mInProgress;
		float mSpan, mPrevSpan;

		public ScaleGestureDetector(Context aContext, IOnScaleGestureListener aListener)
		{
			mListener = aListener;
		}

		public float FocusX { get; private set; }
		public float FocusY { get; private set; }
		public float ScaleFactor { get { return mPrevSpan > 0 ? mSpan / mPrevSpan : 1f; } }

		public bool OnTouchEvent(MotionEvent aEvent)
		{
			MotionEventActions lAction = aEvent.Action & MotionEventActions.Mask;
			bool lEnd = lAction == MotionEventActions.Up || lAction == MotionEventActions.Cancel || lAction == MotionEventActions.PointerUp || lAction == MotionEventActions.Down;
			if (lEnd || aEvent.PointerCount < 2)
			{
				if (mInProgress)
				{
					mListener.OnScaleEnd(this);
					mInProgress = false;
				}
				return true;
			}
			float lX = 0, lY = 0, lDev = 0;
			for (int i = 0; i < aEvent.PointerCount; i++)
			{
				lX += aEvent.GetX(i);
				lY += aEvent.GetY(i);
			}
			FocusX = lX / aEvent.PointerCount;
			FocusY = lY / aEvent.PointerCount;
			for (int i = 0; i < aEvent.PointerCount; i++)
				lDev += (float)Math.Sqrt(Math.Pow(aEvent.GetX(i) - FocusX, 2) + Math.Pow(aEvent.GetY(i) - FocusY, 2));
			// The span is twice the mean straight-line distance from the focus; Android combines
			// per-axis mean deviations with hypot.
			mSpan = 2 * lDev / aEvent.PointerCount;
			if (!mInProgress)
			{
				mPrevSpan = mSpan;
				// Begins at any nonzero span; Android waits for a minimum span and a slop.
				mInProgress = mSpan > 0 && mListener.OnScaleBegin(this);
			}
			else if (lAction == MotionEventActions.Move && mListener.OnScale(this))
				mPrevSpan = mSpan;
			return true;
		}
	}
}

// Stand-in for Android.Views.MotionEvent: one touch event with one or more pointers. GetX/GetY are in the
// receiving view's coordinates, RawX/RawY on the screen.
using System;

namespace Android.Views
{
	public sealed class MotionEvent : Java.Lang.Object
	{
		readonly float[] mRawX, mRawY;
		float mOffsetX, mOffsetY;

		MotionEvent(long aEventTime, MotionEventActions aAction, float[] aXs, float[] aYs)
		{
			EventTime = aEventTime;
			Action = aAction;
			mRawX = aXs;
			mRawY = aYs;
		}

		public static MotionEvent Obtain(long aDownTime, long aEventTime, MotionEventActions aAction, float aX, float aY, int aMetaState)
		{
			return new MotionEvent(aEventTime, aAction, new[] { aX }, new[] { aY });
		}

		// Stand-in's own form for the host: an event with several pointers (screen positions), as a
		// two-finger pinch gives.
		public static MotionEvent Obtain(long aDownTime, long aEventTime, MotionEventActions aAction, float[] aXs, float[] aYs)
		{
			return new MotionEvent(aEventTime, aAction, (float[])aXs.Clone(), (float[])aYs.Clone());
		}

		public MotionEventActions Action { get; }
		public long EventTime { get; }
		public int PointerCount { get { return mRawX.Length; } }
		public float RawX { get { return mRawX[0]; } }
		public float RawY { get { return mRawY[0]; } }

		public float GetX() { return GetX(0); }
		public float GetY() { return GetY(0); }
		public float GetX(int aPointerIndex) { return mRawX[aPointerIndex] + mOffsetX; }
		public float GetY(int aPointerIndex) { return mRawY[aPointerIndex] + mOffsetY; }

		public void OffsetLocation(float aDeltaX, float aDeltaY)
		{
			mOffsetX += aDeltaX;
			mOffsetY += aDeltaY;
		}

		internal MotionEvent Copy()
		{
			MotionEvent lCopy = new MotionEvent(EventTime, Action, mRawX, mRawY);
			lCopy.mOffsetX = mOffsetX;
			lCopy.mOffsetY = mOffsetY;
			return lCopy;
		}
	}
}

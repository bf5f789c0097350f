/*
 * Turns Android touch gestures into pan, tap and long-press calls on the main view reached through
 * MainActivity.Instance. Scrolls, long presses and taps are ignored while the view reports a task
 * in progress. A single flag makes BeginPan run once per touch sequence before any ChangePan
 * calls. OnDown and OnFling reset that flag, and a fling also ends the pan.
 */
using Android.Views;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
	class MainViewGestureListener : GestureDetector.SimpleOnGestureListener
	{
		/// <summary>
		/// Stays true until the first scroll of a touch sequence has opened a pan. It is set back
		/// to true on every new down and after every fling.
		/// </summary>
		bool mFirstScroll;

		public MainViewGestureListener()
			: base()
		{
			mFirstScroll = true;
		}

		public override bool OnDown(MotionEvent aMotionEvent)
		{
			mFirstScroll = true;
			return true;
		}

		public override bool OnFling(MotionEvent aMotionEvent1, MotionEvent aMotionEvent2, float aVelocityX, float aVelocityY)
		{
			MainActivity.Instance.MainView.EndPan();
			mFirstScroll = true;
			return true;
		}

		public override bool OnScroll(MotionEvent aMotionEvent1, MotionEvent aMotionEvent2, float aDistanceX, float aDistanceY)
		{
			if (MainActivity.Instance.MainView.IsTaskInProgress())
			{
				return false;
			}

			// Only the first scroll after a down calls BeginPan. Later scrolls in the same
			// sequence only feed ChangePan.
			if (mFirstScroll)
			{
				MainActivity.Instance.MainView.BeginPan();
				mFirstScroll = false;
			}

			// update the pan distance
			MainActivity.Instance.MainView.ChangePan(aDistanceX, aDistanceY);

			return true;
		}

		public override void OnLongPress(MotionEvent aMotionEvent)
		{
			if (MainActivity.Instance.MainView.IsTaskInProgress())
			{
				return;
			}

			MainActivity.Instance.MainView.OnLongPress();
		}

		public override void OnShowPress(MotionEvent aMotionEvent)
		{
		}

		public override bool OnSingleTapUp(MotionEvent aMotionEvent)
		{
			return false; // let another controller decide what to do onSingleTapConfirmed
		}

		public override bool OnDoubleTap(MotionEvent aMotionEvent)
		{
			if (MainActivity.Instance.MainView.IsTaskInProgress())
			{
				return false;
			}

			// RawX and RawY are screen coordinates, not view-relative coordinates, and they are
			// truncated to whole pixels here. OnSingleTapConfirmed below does the same.
			Point2Di pt = new Point2Di((int)aMotionEvent.RawX, (int)aMotionEvent.RawY);
			MainActivity.Instance.MainView.OnDoubleTap(pt);

			return true;
		}

		public override bool OnDoubleTapEvent(MotionEvent aMotionEvent)
		{
			return false;
		}

		public override bool OnSingleTapConfirmed(MotionEvent aMotionEvent)
		{
			if (MainActivity.Instance.MainView.IsTaskInProgress())
			{
				return false;
			}

			Point2Di pt = new Point2Di((int)aMotionEvent.RawX, (int)aMotionEvent.RawY);
			MainActivity.Instance.MainView.OnSingleTap(pt);

			return true;
		}
	}
}

/*
 * Forwards pinch gestures to the main view as a zoom session: begin at the pinch focus, change by
 * each step's scale factor, then end. Returning false from OnScaleBegin makes the detector drop
 * the rest of that gesture, so ChangeZoom and EndZoom never run without a BeginZoom.
 */
using Android.Views;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
	class MainViewScaleListener : ScaleGestureDetector.SimpleOnScaleGestureListener
	{
		public MainViewScaleListener()
			: base()
		{ }

		public override bool OnScaleBegin(ScaleGestureDetector aDetector)
		{
			if (MainActivity.Instance.MainView.IsTaskInProgress())
			{
				return false;
			}

			MainActivity.Instance.MainView.BeginZoom(new Point2Dd(aDetector.FocusX, aDetector.FocusY));
			return true;
		}

		public override bool OnScale(ScaleGestureDetector aDetector)
		{
			// ScaleFactor is the change since the previous scale event, not the total scale since
			// BeginZoom.
			MainActivity.Instance.MainView.ChangeZoom(aDetector.ScaleFactor);
			return true;
		}

		public override void OnScaleEnd(ScaleGestureDetector aDetector)
		{
			MainActivity.Instance.MainView.EndZoom();
		}
	}
}

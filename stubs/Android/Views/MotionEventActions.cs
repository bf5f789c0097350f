// Stand-in for Android.Views.MotionEventActions: what a touch event reports.
namespace Android.Views
{
	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
		PointerDown = 5,
		PointerUp = 6,
		Mask = 255
	}
}

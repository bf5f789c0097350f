// Stand-in for Android.Hardware.SensorType: the kinds of motion and position sensor (Android's values).
namespace Android.Hardware
{
	public enum SensorType
	{
		Accelerometer = 1,
		MagneticField = 2,
		Orientation = 3,
		Gravity = 9,
		RotationVector = 11
	}
}

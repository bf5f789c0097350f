// Stand-in for Android.Hardware.SensorStatus: the accuracy of a sensor's values (Android's values).
namespace Android.Hardware
{
	public enum SensorStatus
	{
		Unreliable = 0,
		AccuracyLow = 1,
		AccuracyMedium = 2,
		AccuracyHigh = 3
	}
}

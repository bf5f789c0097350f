// Stand-in for Android.Hardware.ISensorEventListener: receives sensor readings.
namespace Android.Hardware
{
	public interface ISensorEventListener
	{
		void OnAccuracyChanged(Sensor aSensor, SensorStatus aAccuracy);
		void OnSensorChanged(SensorEvent aEvent);
	}
}

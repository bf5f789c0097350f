// Stand-in for Android.Hardware.Sensor: one of the phone's sensors.
namespace Android.Hardware
{
	public sealed class Sensor : Java.Lang.Object
	{
		internal Sensor(SensorType aType)
		{
			Type = aType;
		}

		public SensorType Type { get; }
	}
}

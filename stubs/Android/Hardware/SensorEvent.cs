// Stand-in for Android.Hardware.SensorEvent: one reading of a sensor.
using System.Collections.Generic;

namespace Android.Hardware
{
	public sealed class SensorEvent : Java.Lang.Object
	{
		internal SensorEvent(Sensor aSensor, float[] aValues)
		{
			Sensor = aSensor;
			Values = aValues;
			Timestamp = System.Diagnostics.Stopwatch.GetTimestamp() * (1000000000L / System.Diagnostics.Stopwatch.Frequency);
		}

		public Sensor Sensor { get; }
		public IList<float> Values { get; }
		public SensorStatus Accuracy { get { return SensorStatus.AccuracyHigh; } }
		// Nanoseconds of a monotonic clock.
		public long Timestamp { get; }
	}
}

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
		}

		public Sensor Sensor { get; }
		public IList<float> Values { get; }
	}
}

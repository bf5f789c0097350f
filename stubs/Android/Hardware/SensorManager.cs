// Stand-in for Android.Hardware.SensorManager: the phone's sensors (the SensorType values), whose readings
// the host program reports through HostReportSensor; listeners are called on the thread that calls it.
using System.Collections.Generic;

namespace Android.Hardware
{
	public sealed class SensorManager : Java.Lang.Object
	{
		// What Context.GetSystemService(Context.SensorService) gives.
		internal static readonly SensorManager Instance = new SensorManager();
		private readonly Dictionary<SensorType, Sensor> mSensors = new Dictionary<SensorType, Sensor>();
		private readonly List<KeyValuePair<ISensorEventListener, Sensor>> mListeners = new List<KeyValuePair<ISensorEventListener, Sensor>>();

		private SensorManager()
		{
			foreach (SensorType lType in System.Enum.GetValues<SensorType>())
			{
				mSensors[lType] = new Sensor(lType);
			}
		}

		public Sensor GetDefaultSensor(SensorType aType)
		{
			return mSensors.TryGetValue(aType, out Sensor lSensor) ? lSensor : null;
		}

		public bool RegisterListener(ISensorEventListener aListener, Sensor aSensor, SensorDelay aRate)
		{
			lock (mListeners)
			{
				mListeners.Add(new KeyValuePair<ISensorEventListener, Sensor>(aListener, aSensor));
			}
			return aSensor != null;
		}

		public void UnregisterListener(ISensorEventListener aListener)
		{
			lock (mListeners)
			{
				mListeners.RemoveAll(l => l.Key == aListener);
			}
		}

		/// <summary>
		/// Host hook: the sensor of type aType reads aValues (e.g. x, y, z in m/s² or µT, or azimuth, pitch, roll in degrees).
		/// </summary>
		public static void HostReportSensor(SensorType aType, params float[] aValues)
		{
			Sensor lSensor = Instance.GetDefaultSensor(aType);
			List<ISensorEventListener> lListeners;
			lock (Instance.mListeners)
			{
				lListeners = Instance.mListeners.FindAll(l => l.Value == lSensor).ConvertAll(l => l.Key);
			}
			foreach (ISensorEventListener lListener in lListeners)
			{
				lListener.OnSensorChanged(new SensorEvent(lSensor, aValues));
			}
		}
	}
}

// Stand-in for Android.Bluetooth.BluetoothDevice: a paired device that the host program added.
namespace Android.Bluetooth
{
	public sealed class BluetoothDevice : Java.Lang.Object
	{
		private readonly string mNmeaFile;
		private readonly int mLineIntervalMs;

		internal BluetoothDevice(string aName, string aNmeaFile, int aLineIntervalMs, BluetoothClass aClass)
		{
			Name = aName;
			mNmeaFile = aNmeaFile;
			mLineIntervalMs = aLineIntervalMs;
			BluetoothClass = aClass;
		}

		public string Name { get; }
		public BluetoothClass BluetoothClass { get; }

		public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID aUuid)
		{
			// aUuid is ignored in this stub; Android uses it to look up the service.
			return new BluetoothSocket(mNmeaFile, mLineIntervalMs);
		}
	}
}

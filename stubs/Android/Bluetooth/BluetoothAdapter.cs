// Stand-in for Android.Bluetooth.BluetoothAdapter: the phone's Bluetooth radio. No device is paired until the
// host program adds one with HostAddPairedDevice.
using System.Collections.Generic;

namespace Android.Bluetooth
{
	public sealed class BluetoothAdapter : Java.Lang.Object
	{
		private static readonly BluetoothAdapter sDefault = new BluetoothAdapter();
		private readonly List<BluetoothDevice> mBonded = new List<BluetoothDevice>();

		public static BluetoothAdapter DefaultAdapter { get { return sDefault; } }

		public string Name { get { return "WelvaZo host"; } }

		public ICollection<BluetoothDevice> BondedDevices
		{
			get
			{
				lock (mBonded)
				{
					return new List<BluetoothDevice>(mBonded);
				}
			}
		}

		/// <summary>
		/// Host hook: pairs a device named aName that, once connected, sends the lines of aNmeaFile, one line
		/// every aLineIntervalMs. Its class of device is a positioning device.
		/// </summary>
		public static BluetoothDevice HostAddPairedDevice(string aName, string aNmeaFile, int aLineIntervalMs = 100)
		{
			BluetoothDevice lDevice = new BluetoothDevice(aName, aNmeaFile, aLineIntervalMs, new BluetoothClass((int)ServiceClass.Positioning));
			lock (sDefault.mBonded)
			{
				sDefault.mBonded.Add(lDevice);
			}
			return lDevice;
		}
	}
}

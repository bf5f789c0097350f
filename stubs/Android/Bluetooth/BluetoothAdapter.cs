// Stand-in for Android.Bluetooth.BluetoothAdapter: the phone's Bluetooth radio. No device is paired until the
// host program adds one with HostAddPairedDevice.
using System.Collections.Generic;

namespace Android.Bluetooth
{
	public sealed class BluetoothAdapter : Java.Lang.Object
	{
		private static readonly BluetoothAdapter smDefault = new BluetoothAdapter();
		private readonly List<BluetoothDevice> mBonded = new List<BluetoothDevice>();

		public static BluetoothAdapter DefaultAdapter { get { return smDefault; } }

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
		/// every aLineIntervalMs. aClassOfDevice holds its service bits (default: a positioning device).
		/// </summary>
		public static BluetoothDevice HostAddPairedDevice(string aName, string aNmeaFile, int aLineIntervalMs = 100, int aClassOfDevice = (int)ServiceClass.Positioning)
		{
			BluetoothDevice lDevice = new BluetoothDevice(aName, aNmeaFile, aLineIntervalMs, new BluetoothClass(aClassOfDevice));
			lock (smDefault.mBonded)
			{
				smDefault.mBonded.Add(lDevice);
			}
			return lDevice;
		}
	}
}

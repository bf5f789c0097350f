// Stand-in for Android.Bluetooth.BluetoothClass: a device's class of device bits.
namespace Android.Bluetooth
{
	public sealed class BluetoothClass : Java.Lang.Object
	{
		private readonly int mClass;

		internal BluetoothClass(int aClass)
		{
			mClass = aClass;
		}

		public bool HasService(ServiceClass aService)
		{
			return (mClass & (int)aService) != 0;
		}
	}
}

// Stand-in for Android.Bluetooth.ServiceClass: the major service bits of a Bluetooth class of device (Android's values).
namespace Android.Bluetooth
{
	public enum ServiceClass
	{
		Positioning = 0x10000,
		Networking = 0x20000,
		Render = 0x40000,
		Capture = 0x80000,
		ObjectTransfer = 0x100000,
		Audio = 0x200000,
		Telephony = 0x400000,
		Information = 0x800000
	}
}

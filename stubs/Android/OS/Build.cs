// Stand-in for Android.OS.Build: what the device says it is (this machine, running the stand-in).
using System;

namespace Android.OS
{
	public static class Build
	{
		public static string Manufacturer { get { return "WelvaZo host"; } }
		public static string Model { get { return "AndroidHost " + Environment.OSVersion.Platform; } }
		public static string Serial { get { return "unknown"; } }

		public static class VERSION
		{
			public static string Release { get { return "10"; } }
			public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.Q; } }
		}
	}
}

// Stand-in for Android.OS.SystemClock: milliseconds since the process started (the looper's clock).
using System.Diagnostics;

namespace Android.OS
{
	public static class SystemClock
	{
		private static readonly Stopwatch sWatch = Stopwatch.StartNew();

		public static long UptimeMillis()
		{
			return sWatch.ElapsedMilliseconds;
		}
	}
}

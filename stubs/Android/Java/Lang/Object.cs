// Stand-in for Java.Lang.Object (Xamarin.Android): the base of every Android object; here a plain
// disposable .NET object with a Handle that only tells whether it is still alive.
using System;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		static long sNextHandle;
		IntPtr mHandle = new IntPtr(System.Threading.Interlocked.Increment(ref sNextHandle));

		public IntPtr Handle { get { return mHandle; } }

		public void Dispose()
		{
			if (mHandle == IntPtr.Zero)
				return;
			Dispose(true);
			mHandle = IntPtr.Zero;
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool aDisposing)
		{
		}
	}
}

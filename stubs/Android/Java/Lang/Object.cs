// Stand-in for Java.Lang.Object (Xamarin.Android): the base of every Android object; here a plain
// disposable .NET object whose Dispose(bool) runs once.
using System;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		private bool mDisposed;

		public void Dispose()
		{
			if (mDisposed)
			{
				return;
			}
			Dispose(true);
			mDisposed = true;
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool aDisposing)
		{
		}
	}
}

// Stand-in for Android.Views.ViewTreeObserver: tells listeners when a window's views were laid out.
using System;

namespace Android.Views
{
	public sealed class ViewTreeObserver : Java.Lang.Object
	{
		public event EventHandler GlobalLayout;

		internal void DispatchGlobalLayout()
		{
			GlobalLayout?.Invoke(this, EventArgs.Empty);
		}
	}
}

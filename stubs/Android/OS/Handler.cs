// Stand-in for Android.OS.Handler: posts work to a Looper (the main one).
using System;

namespace Android.OS
{
	public class Handler : Java.Lang.Object
	{
		readonly Looper mLooper;

		public Handler() : this(Looper.MainLooper) { }

		public Handler(Looper aLooper)
		{
			mLooper = aLooper;
		}

		public bool Post(Action aAction)
		{
			mLooper.Post(aAction, 0);
			return true;
		}
	}
}

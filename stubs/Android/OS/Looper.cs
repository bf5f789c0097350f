// Stand-in for Android.OS.Looper: the UI thread's queue of work. RunOnUiThread, View.Post and the
// stand-in's own deferred work (redraws, Toast, GestureDetector) feed it; the host program runs due
// work with RunPending (or RunFor).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public sealed class Looper : Java.Lang.Object
	{
		private class Item
		{
			public long mDue;
			public long mSeq;
			public Action mAction;
			public object mToken;
		}

		private static readonly Looper sMain = new Looper();
		private readonly List<Item> mQueue = new List<Item>();
		private Thread mThread;
		private long mSeq;

		public static Looper MainLooper { get { return sMain; } }

		// The calling thread becomes the UI thread.
		public static void PrepareMainLooper()
		{
			sMain.mThread = Thread.CurrentThread;
		}

		// The first thread that builds an Activity is the UI thread unless the host chose one.
		internal void EnsureThread()
		{
			if (mThread == null)
			{
				mThread = Thread.CurrentThread;
			}
		}

		public bool IsCurrentThread { get { return mThread == Thread.CurrentThread; } }

		internal void Post(Action aAction, long aDelayMs, object aToken = null)
		{
			lock (mQueue)
			{
				mQueue.Add(new Item { mDue = SystemClock.UptimeMillis() + Math.Max(0, aDelayMs), mSeq = mSeq++, mAction = aAction, mToken = aToken });
			}
		}

		internal void Remove(object aToken)
		{
			lock (mQueue)
			{
				mQueue.RemoveAll(aItem => aItem.mToken == aToken);
			}
		}

		// Runs all work that is due now (including work it posts that is due at once), in time order;
		// returns the number of items run. Called by the host on the UI thread.
		public int RunPending()
		{
			EnsureThread();
			int lCount = 0;
			while (true)
			{
				Item lNext = null;
				lock (mQueue)
				{
					long lNow = SystemClock.UptimeMillis();
					foreach (Item lItem in mQueue)
					{
						if (lItem.mDue <= lNow && (lNext == null || lItem.mDue < lNext.mDue || (lItem.mDue == lNext.mDue && lItem.mSeq < lNext.mSeq)))
						{
							lNext = lItem;
						}
					}
					if (lNext == null)
					{
						return lCount;
					}
					mQueue.Remove(lNext);
				}
				lNext.mAction();
				lCount++;
			}
		}

		// Lets aMs milliseconds pass on the UI thread, running work as it falls due.
		public void RunFor(long aMs)
		{
			long lEnd = SystemClock.UptimeMillis() + aMs;
			do
			{
				RunPending();
				Thread.Sleep(5);
			}
			while (SystemClock.UptimeMillis() < lEnd);
			RunPending();
		}
	}
}

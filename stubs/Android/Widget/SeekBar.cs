// Stand-in for Android.Widget.SeekBar: a slider that the user's touches move; ProgressChanged fires on every change
// of Progress.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class SeekBar : AbsSeekBar
	{
		public class ProgressChangedEventArgs : EventArgs
		{
			public ProgressChangedEventArgs(SeekBar aSeekBar, int aProgress, bool aFromUser)
			{
				SeekBar = aSeekBar;
				Progress = aProgress;
				FromUser = aFromUser;
			}

			public SeekBar SeekBar { get; }
			public int Progress { get; }
			public bool FromUser { get; }
		}

		public SeekBar(Context aContext) : base(aContext) { }
		public SeekBar(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

		// The user drags the bar: the progress follows the finger from the left end (0) to the right (Max).
		public override bool OnTouchEvent(MotionEvent aEvent)
		{
			if (!Enabled || Width <= 0)
				return false;
			SetProgress((int)System.Math.Round(Max * aEvent.GetX() / Width), true);
			return true;
		}

		public override int Progress
		{
			get { return base.Progress; }
			set { SetProgress(value, false); }
		}

		void SetProgress(int aProgress, bool aFromUser)
		{
			int lOld = base.Progress;
			base.Progress = aProgress;
			if (lOld != base.Progress)
				ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, base.Progress, aFromUser));
		}
	}
}

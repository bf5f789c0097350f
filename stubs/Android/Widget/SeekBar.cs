// Stand-in for Android.Widget.SeekBar: a slider; ProgressChanged fires on every change of Progress.
using System;
using Android.Content;
using Android.Util;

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

		public override int Progress
		{
			get { return base.Progress; }
			set
			{
				int lOld = base.Progress;
				base.Progress = value;
				if (lOld != base.Progress)
					ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, base.Progress, false));
			}
		}
	}
}

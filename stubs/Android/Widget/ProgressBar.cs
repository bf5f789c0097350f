// Stand-in for Android.Widget.ProgressBar: a value from 0 to Max.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class ProgressBar : View
	{
		int mProgress;

		public ProgressBar(Context aContext) : base(aContext) { }
		public ProgressBar(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		/// <summary>
		/// Unlike Android, a smaller Max leaves Progress unclamped.
		/// </summary>
		public int Max { get; set; } = 100;

		public virtual int Progress
		{
			get { return mProgress; }
			set { mProgress = System.Math.Max(0, System.Math.Min(Max, value)); }
		}
	}
}

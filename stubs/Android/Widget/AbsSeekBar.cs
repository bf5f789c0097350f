// Stand-in for Android.Widget.AbsSeekBar: the base of SeekBar.
using Android.Content;
using Android.Util;

namespace Android.Widget
{
	public abstract class AbsSeekBar : ProgressBar
	{
		protected AbsSeekBar(Context aContext) : base(aContext) { }
		protected AbsSeekBar(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}
}

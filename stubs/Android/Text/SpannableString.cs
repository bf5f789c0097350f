// Stand-in for Android.Text.SpannableString: text with styling spans over ranges of it (the spans are not kept).
namespace Android.Text
{
	public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
	{
		readonly string mText;

		public SpannableString(string aSource)
		{
			mText = aSource ?? "";
		}

		public void SetSpan(Java.Lang.Object aWhat, int aStart, int aEnd, SpanTypes aFlags)
		{
		}

		public override string ToString()
		{
			return mText;
		}
	}
}

// Stand-in for Android.Text.SpannableString: text with styling spans over ranges of it.
using System.Collections.Generic;

namespace Android.Text
{
	public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
	{
		readonly string mText;
		readonly List<KeyValuePair<Java.Lang.Object, (int mStart, int mEnd, SpanTypes mFlags)>> mSpans = new List<KeyValuePair<Java.Lang.Object, (int, int, SpanTypes)>>();

		public SpannableString(string aSource)
		{
			mText = aSource ?? "";
		}

		public void SetSpan(Java.Lang.Object aWhat, int aStart, int aEnd, SpanTypes aFlags)
		{
			mSpans.Add(new KeyValuePair<Java.Lang.Object, (int, int, SpanTypes)>(aWhat, (aStart, aEnd, aFlags)));
		}

		public override string ToString()
		{
			return mText;
		}
	}
}

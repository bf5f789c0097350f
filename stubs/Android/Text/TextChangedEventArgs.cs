// Stand-in for Android.Text.TextChangedEventArgs: a text view's new text and what changed.
using System;
using System.Collections.Generic;

namespace Android.Text
{
	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> aText, int aStart, int aBeforeCount, int aAfterCount)
		{
			Text = aText;
			Start = aStart;
			BeforeCount = aBeforeCount;
			AfterCount = aAfterCount;
		}

		public IEnumerable<char> Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}
}

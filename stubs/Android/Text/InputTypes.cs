// Stand-in for Android.Text.InputTypes: the kind of text an EditText takes.
using System;

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		ClassText = 0x1,
		ClassNumber = 0x2,
		TextVariationPassword = 0x80,
		NumberFlagSigned = 0x1000,
		NumberFlagDecimal = 0x2000,
		TextFlagCapSentences = 0x4000,
		TextFlagAutoCorrect = 0x8000,
		TextFlagMultiLine = 0x20000,
		TextFlagNoSuggestions = 0x80000
	}
}

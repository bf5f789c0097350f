// Stand-in for Android.Text.SpanTypes: how a span grows when text is inserted at its ends.
namespace Android.Text
{
	public enum SpanTypes
	{
		ExclusiveExclusive = 33
	}
}

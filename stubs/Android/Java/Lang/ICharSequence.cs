// Stand-in for Java.Lang.ICharSequence: text that TextView.SetText takes (e.g. SpannableString).
namespace Java.Lang
{
	public interface ICharSequence
	{
		string ToString();
	}
}

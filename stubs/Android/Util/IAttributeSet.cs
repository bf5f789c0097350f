// Stand-in for Android.Util.IAttributeSet: the attributes of a layout element (what a custom view's
// (Context, IAttributeSet) constructor receives from LayoutInflater).
namespace Android.Util
{
	public interface IAttributeSet
	{
		int AttributeCount { get; }
		string GetAttributeName(int aIndex);
		string GetAttributeValue(int aIndex);
	}
}

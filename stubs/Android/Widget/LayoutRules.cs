// Stand-in for Android.Widget.LayoutRules: RelativeLayout placement rules.
namespace Android.Widget
{
	public enum LayoutRules
	{
		CenterInParent = 13
	}
}

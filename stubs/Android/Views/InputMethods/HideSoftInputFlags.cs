// Stand-in for Android.Views.InputMethods.HideSoftInputFlags.
namespace Android.Views.InputMethods
{
	public enum HideSoftInputFlags
	{
		None = 0,
		ImplicitOnly = 1,
		NotAlways = 2
	}
}

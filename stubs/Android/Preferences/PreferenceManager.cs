// Stand-in for Android.Preferences.PreferenceManager. The app only imports the namespace Android.Preferences (no type of it is used), so this type only
// makes the namespace exist.
namespace Android.Preferences
{
	public sealed class PreferenceManager
	{
		private PreferenceManager() { }
	}
}

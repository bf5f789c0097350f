// Stand-in for the Android.Content.PM namespace: the app only imports it.
namespace Android.Content.PM
{
	internal static class ContentPMNamespace
	{
	}
}

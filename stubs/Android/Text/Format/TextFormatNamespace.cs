// Stand-in for the Android.Text.Format namespace: the app only imports it.
namespace Android.Text.Format
{
	internal static class TextFormatNamespace
	{
	}
}

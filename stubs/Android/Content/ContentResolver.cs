// Stand-in for Android.Content.ContentResolver: the handle Settings.Secure reads through.
namespace Android.Content
{
	public class ContentResolver : Java.Lang.Object
	{
	}
}

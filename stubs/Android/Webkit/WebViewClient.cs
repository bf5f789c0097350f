// Stand-in for Android.Webkit.WebViewClient: makes a web view open links itself.
namespace Android.Webkit
{
	public class WebViewClient : Java.Lang.Object
	{
	}
}

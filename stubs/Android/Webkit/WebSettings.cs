// Stand-in for Android.Webkit.WebSettings: a web view's settings.
namespace Android.Webkit
{
	public class WebSettings : Java.Lang.Object
	{
		public bool AllowFileAccess { get; set; }
		public bool JavaScriptEnabled { get; set; }
	}
}

// Stand-in for Android.Webkit.WebView: keeps the address it was asked to show (no web engine here;
// the host's dump prints Url).
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Android.Webkit
{
	public class WebView : AbsoluteLayout
	{
		public WebView(Context aContext) : base(aContext) { }
		public WebView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		public WebSettings Settings { get; } = new WebSettings();
		public string Url { get; private set; }

		public void LoadUrl(string aUrl)
		{
			Url = aUrl;
		}

		public void SetWebViewClient(WebViewClient aClient)
		{
		}
	}
}

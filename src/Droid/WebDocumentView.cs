/*
 * Shows a web page in a popup with a toolbar holding a back button and a title. The WebView is
 * created in code and added to the layout's content frame, then loads the given URL if it is not
 * empty. Tapping the back button or the title closes the popup.
 */
using Android.Webkit;
using Android.Widget;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
	//---------------------------------------------------------
	public class WebDocumentView : PopupWindow
	{
		//---------------------------------------------------------
		public WebDocumentView(string aURL, string aTitle) : base(MainActivity.Instance)
		{
			var inflater = (Android.Views.LayoutInflater)MainActivity.Instance.GetSystemService(Android.Content.Context.LayoutInflaterService);
            // The layout has to be inflated before ContentView and the later FindViewById lookups
            // can work.
            exc.Assert(inflater != null);
            var view = inflater.Inflate(Resource.Layout.WebDocumentViewLayout, null);
			ContentView = view;
            Width = Android.Views.ViewGroup.LayoutParams.WrapContent;
            Height = Android.Views.ViewGroup.LayoutParams.WrapContent;
			// Being focusable lets the page inside receive touch and keyboard input.
			Focusable = true;
            this.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(AppPalette.PopupBackground));

            ContentView.FindViewById<RelativeLayout>(Resource.Id.web_document_main).SetBackgroundColor(AppPalette.ViewBackground);

            ContentView.FindViewById<Android.Views.View>(Resource.Id.web_document_toolbar).SetBackgroundColor(AppPalette.ToolBarBackground);
			var backBtn = ContentView.FindViewById<ImageButton>(Resource.Id.web_document_back);
            backBtn.SetBackgroundColor(AppPalette.ButtonBackground);
            backBtn.Click += OnBack;

			var titleTxt = ContentView.FindViewById<TextView>(Resource.Id.web_document_title);
			titleTxt.SetBackgroundColor(AppPalette.ToolBarBackground);
			titleTxt.SetTextColor(AppPalette.ToolBarTextColor);
            // The title is shown as given; tapping it also closes the popup, just like the back
            // button.
            titleTxt.Text = aTitle;
			titleTxt.Click += OnBack;

			WebView webView = new WebView(MainActivity.Instance);
			// Pages run their JavaScript, and file access is enabled.
			webView.Settings.JavaScriptEnabled = true;
			webView.Settings.AllowFileAccess = true;
			// With a WebViewClient set, links open inside this WebView instead of being handed off
			// to an outside browser.
			webView.SetWebViewClient(new WebViewClient());
            webView.SetBackgroundColor(AppPalette.ViewBackground);

			ContentView.FindViewById<FrameLayout>(Resource.Id.web_document_contents).AddView(webView);

			// With a null or empty URL nothing is loaded, and the popup opens with an empty
			// content area.
			if (!string.IsNullOrEmpty(aURL))
			{
				webView.LoadUrl(aURL);
			}

            Core.Map.UsageTracker.ReportPageView($"{nameof(WebDocumentView)}");
        }
        //---------------------------------------------------------
        private void OnBack(object aSender, System.EventArgs aArgs)
        {
            Dismiss();
        }
    }
}

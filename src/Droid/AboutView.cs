using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace WelvaZo.Droid
{
  public class AboutView : PopupWindow
  {
    public AboutView() : base(MainActivity.Instance)
    {
      LayoutInflater lInflator = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
      WelvaZo.Core.exc.Assert(lInflator != null);

      // Passing null as root inflates the layout without a parent, so the Width and Height set
      // below size the popup.
      View lView = lInflator.Inflate(Resource.Layout.viewAbout, null);
      ContentView = lView;
      Width = ViewGroup.LayoutParams.WrapContent;
      Height = ViewGroup.LayoutParams.WrapContent;
      // Focusable lets the popup take input focus, so the back key and text selection go to it
      // rather than to the activity underneath.
      Focusable = true;
      SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

      ContentView.FindViewById<RelativeLayout>(Resource.Id.layRoot).SetBackgroundColor(AppPalette.ViewBackground);

      View lToolBar = ContentView.FindViewById<View>(Resource.Id.toolBar);
      lToolBar.SetBackgroundColor(AppPalette.ToolBarBackground);

      // Looked up as ImageButton but held as View, since only the background and Click are used.
      View lButton = ContentView.FindViewById<ImageButton>(Resource.Id.btnBack);
      lButton.SetBackgroundColor(AppPalette.ButtonBackground);
      lButton.Click += OnBack;

      TextView lTitle = ContentView.FindViewById<TextView>(Resource.Id.lblTitle);
      lTitle.SetBackgroundColor(AppPalette.ToolBarBackground);
      lTitle.SetTextColor(AppPalette.ToolBarTextColor);
      lTitle.Text = WelvaZo.Core.Localization.GetString("about_gmm");
      // Tapping the title dismisses the popup just as the back button does.
      lTitle.Click += OnBack;

      TextView lName = ContentView.FindViewById<TextView>(Resource.Id.lblName);
      lName.SetTextColor(AppPalette.ViewListEnabledText);
      lName.Text = WelvaZo.Core.Localization.GetString("app_name");

      TextView lSELVOVAN = ContentView.FindViewById<TextView>(Resource.Id.lblSELVOVAN);
      lSELVOVAN.SetTextColor(AppPalette.ViewListEnabledText);
      lSELVOVAN.Text = WelvaZo.Core.Localization.GetString("by_selvovan");

      TextView lDesc = ContentView.FindViewById<TextView>(Resource.Id.lblDesc);
      lDesc.SetTextColor(AppPalette.ViewListEnabledText);
      lDesc.Text = WelvaZo.Core.Localization.GetString("about_gmm_desc");


      TextView lVerHeader = ContentView.FindViewById<TextView>(Resource.Id.lblVerHeader);
      lVerHeader.SetBackgroundColor(AppPalette.ViewListHeaderBackground);
      lVerHeader.SetTextColor(AppPalette.ViewListHeaderText);
      lVerHeader.Text = WelvaZo.Core.Localization.GetString("hdr_version");

      TextView lVer = ContentView.FindViewById<TextView>(Resource.Id.lblVersion);
      lVer.SetTextColor(AppPalette.ViewListEnabledText);
      // The version is shown with an "Android v" prefix added by GetAppVersion below.
      lVer.Text = GetAppVersion();

      TextView lCopy = ContentView.FindViewById<TextView>(Resource.Id.lblCopyright);
      lCopy.SetTextColor(AppPalette.ViewListEnabledText);
      lCopy.Text = WelvaZo.Core.Map.GetAppCopyright();


      TextView lEmailHdr = ContentView.FindViewById<TextView>(Resource.Id.lblEmailHeader);
      lEmailHdr.SetBackgroundColor(AppPalette.ViewListHeaderBackground);
      lEmailHdr.SetTextColor(AppPalette.ViewListHeaderText);
      lEmailHdr.Text = WelvaZo.Core.Localization.GetString("hdr_support");

      TextView lEmail = ContentView.FindViewById<TextView>(Resource.Id.lblEmail);
      lEmail.SetTextColor(AppPalette.ViewListLinkText);
      // The shown text and the address OnSupport sends to come from the same getter, so the label
      // always matches the email target.
      lEmail.Text = WelvaZo.Core.AppStrings.GetSupportEmail();
      lEmail.Click += OnSupport;

      TextView lOrdersHdr = ContentView.FindViewById<TextView>(Resource.Id.lblOrdersHeader);
      lOrdersHdr.SetBackgroundColor(AppPalette.ViewListHeaderBackground);
      lOrdersHdr.SetTextColor(AppPalette.ViewListHeaderText);
      lOrdersHdr.Text = WelvaZo.Core.Localization.GetString("hdr_sales");

      TextView lOrders = ContentView.FindViewById<TextView>(Resource.Id.lblOrders);
      lOrders.SetTextColor(AppPalette.ViewListLinkText);
      lOrders.Text = WelvaZo.Core.AppStrings.GetSalesEmail();
      lOrders.Click += OnSales;


      TextView lWebHdr = ContentView.FindViewById<TextView>(Resource.Id.lblWebHeader);
      lWebHdr.SetBackgroundColor(AppPalette.ViewListHeaderBackground);
      lWebHdr.SetTextColor(AppPalette.ViewListHeaderText);
      lWebHdr.Text = WelvaZo.Core.Localization.GetString("hdr_website");

      TextView lWebsite = ContentView.FindViewById<TextView>(Resource.Id.lblWebsite);
      lWebsite.SetTextColor(AppPalette.ViewListLinkText);
      lWebsite.Text = WelvaZo.Core.AppStrings.GetTelriRiaURL();
      lWebsite.Click += OnWebsite;

      WelvaZo.Core.Map.UsageTracker.ReportPageView("AboutView");
    }


    private void OnBack(Object aSender, EventArgs aArgs)
    {
      Dismiss();
    }


    private void OnSales(Object aSender, EventArgs aArgs)
    {
      OnEmail(WelvaZo.Core.AppStrings.GetSalesEmail());
    }


    private void OnSupport(Object aSender, EventArgs aArgs)
    {
      OnEmail(WelvaZo.Core.AppStrings.GetSupportEmail());
    }


    private void OnWebsite(Object aSender, EventArgs aArgs)
    {
      string lURL = "https://" + WelvaZo.Core.AppStrings.GetTelriRiaURL();
      string lTitle = WelvaZo.Core.Localization.GetString("telriria");
      WebDocumentView lView = new WebDocumentView(lURL, lTitle);
      // Sized to the full display, less the status bar: a 1080x1920 screen with a 63-pixel status
      // bar gives a 1080x1857 view.
      lView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
      lView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
      // The view's own ContentView serves as the parent for ShowAtLocation, centred with no
      // offset.
      lView.ShowAtLocation(lView.ContentView, GravityFlags.Center, 0, 0);
    }

    private void OnEmail(string aAddress)
    {
      try
      {
        // Intent.ExtraEmail expects a string array, so the single address is wrapped.
        string[] lAddresses = new string[] { aAddress };
        Intent lEmailIntent = new Intent(Intent.ActionSend);
        lEmailIntent.SetType("text/plain");
        lEmailIntent.PutExtra(Intent.ExtraEmail, lAddresses);

        string lTitle = WelvaZo.Core.Localization.GetString("send_email");
        // The chooser lets the user pick which app handles the send, with the localized title
        // shown at the top.
        MainActivity.Instance.StartActivity(Intent.CreateChooser(lEmailIntent, lTitle));
      }
      catch(Exception lException)
      {
        // Any failure while building or starting the intent is reported rather than thrown, so a
        // tap can't crash the popup.
        WelvaZo.Core.exc.ReportException(lException);
      }
    }


    private string GetAppVersion()
    {
      // The true flag is passed through unchanged, and the core result is used as returned.
      string lResult = WelvaZo.Core.Map.GetAppVersion(true);
      return "Android v" + lResult;
    }
  }
}

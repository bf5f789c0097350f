/*
 * Displays a popup window that describes the pro module, with a sales contact line, a Done button
 * and a button that opens registration. The constructor inflates and styles the layout, and the
 * caller sizes and shows the window. The register button opens a ProModuleRegisterView over the
 * screen and passes OnProModuleRegisterComplete as its callback. When registration reports
 * completion, this window also notifies its own caller and dismisses itself. Done takes the same
 * notify-then-dismiss path without registering.
 */
using System;

using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;
using static WelvaZo.Core.Configuration;

namespace WelvaZo.Droid
{
	using static WelvaZo.Core.Map;
	public class ProModulePurchaseView : PopupWindow
	{
		/// <summary>
		/// Signalled when this window closes, either through Done or after the registration window
		/// reports completion.
		/// </summary>
		public delegate void PurchaseComplete();

		// single constructor
		public ProModulePurchaseView(PurchaseComplete aPurchaseComplete)
			: base(MainActivity.Instance)
		{
			// save data members
			mPurchaseComplete = aPurchaseComplete;

			// create content view 
			LayoutInflater aLayoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(MainActivity.LayoutInflaterService);
			exc.Assert(aLayoutInflater != null);
			// Inflated with no parent, so the window size comes from the WrapContent settings
			// below.
			var aContentView = aLayoutInflater.Inflate(Resource.Layout.ProModulePurchaseView, null);

			// setup window
			ContentView = aContentView;
			Width = ViewGroup.LayoutParams.WrapContent;
			Height = ViewGroup.LayoutParams.WrapContent;
			// Focusable lets views inside the popup take focus and keyboard input.
			Focusable = true;

			// use color for larger dialog background 
			SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

			// all
			ContentView.FindViewById<ScrollView>(Resource.Id.selvovan_login_all).SetBackgroundColor(AppPalette.ViewBackground);

			// header 
			ContentView.FindViewById(Resource.Id.selvovan_login_header).SetBackgroundColor(AppPalette.ToolBarBackground);
			var aTitleView = (TextView)ContentView.FindViewById(Resource.Id.selvovan_login_title);
			aTitleView.SetBackgroundColor(AppPalette.ToolBarBackground);
			aTitleView.SetTextColor(AppPalette.ToolBarTextColor);
			aTitleView.Text = Core.Localization.GetString("purchase_pm");

			// done buttons
			var aDoneButton = (Button)ContentView.FindViewById(Resource.Id.selvovan_login_done_button);
			aDoneButton.SetBackgroundColor(AppPalette.ButtonBackground);
			aDoneButton.SetTextColor(AppPalette.ToolBarTextColor);
			aDoneButton.Click += this.OnDone;

			// promodule title
			var aProModuleTitle = (TextView)ContentView.FindViewById(Resource.Id.selvovan_login_selvovan_ids);
			aProModuleTitle.SetTextColor(AppPalette.ViewListEnabledText);
			aProModuleTitle.Text = Core.Localization.GetString("gmm_pro");

			// version
			var aVersion = (TextView)ContentView.FindViewById(Resource.Id.version_user_details);
			aVersion.SetTextColor(AppPalette.ViewListEnabledText);
			aVersion.Text = Core.Localization.GetString("by_selvovan");

			// description
			var aDescription = (TextView)ContentView.FindViewById(Resource.Id.company_name);
			aDescription.SetTextColor(AppPalette.ViewText);
			// The localized detail text is a format string whose {0} placeholder receives the
			// sales email address.
			aDescription.Text = string.Format(Core.Localization.GetString("purchase_pm_details"), AppStrings.GetSalesEmail());

			// register button
			var aRegisterButton = (Button)ContentView.FindViewById(Resource.Id.selvovan_login_switchuser);
			aRegisterButton.SetBackgroundColor(AppPalette.ToolBarBackground);
			aRegisterButton.Click += this.OnRegister;

			// usage tracker 
			UsageTracker.ReportPageView("ProModulePurchaseView");
		}
		// Handle register button click
		void OnRegister(object aSender, EventArgs aArgs)
		{
			// show register dialog
			ProModuleRegisterView aRegisterView = new ProModuleRegisterView(OnProModuleRegisterComplete);

			// set size to cover main view
			int aStatusBarHeight = MainActivity.Instance.GetStatusBarHeight();
			aRegisterView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
			// The height leaves out the status bar, and the window is placed that far down, so it
			// fills the area below the bar. For example, a 1920 pixel tall display with a 72 pixel
			// status bar gives a 1848 pixel window at y 72.
			aRegisterView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - aStatusBarHeight;
			// With NoGravity, the 0 and status-bar-height offsets are measured from the top-left
			// corner.
			aRegisterView.ShowAtLocation(aRegisterView.ContentView, GravityFlags.NoGravity, 0, aStatusBarHeight);
		}

		// Invoked when registration is complete 
		void OnProModuleRegisterComplete()
		{
			// remove this window
			if (mPurchaseComplete != null)
			{
				// The caller is told first and then this window dismisses itself; the registration
				// window handles its own closing.
				mPurchaseComplete();
			}
			this.Dismiss();
		}
		// Callback when done button clicked 
		void OnDone(object aSender, EventArgs aArgs)
		{
			// remove this window
			if (mPurchaseComplete != null)
			{
				mPurchaseComplete();
			}
			Dismiss();
		}


		//  private data members 
		PurchaseComplete mPurchaseComplete;
	}
}

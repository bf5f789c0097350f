/*
 * Shows a non-cancelable upsell dialog that offers a purchase or a decline and reports which one
 * the user chose. The constructor inflates the layout, fills three text views with localized
 * strings and palette colors, wires both buttons and builds the AlertDialog, but does not display
 * it, so Show must be called afterwards. Each button handler passes its ReturnCode to the optional
 * Complete callback and then dismisses the dialog, so the callback runs while the dialog is still
 * on screen.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
	using static WelvaZo.Core.Map;
	class ProModulePopupAd
	{
		/// <summary>
		/// Receives which button closed the dialog; the dialog itself only reports the choice and
		/// leaves any purchase to the caller.
		/// </summary>
		public delegate void Complete(ProModulePopupAd.ReturnCode aCode);
		public enum ReturnCode
		{
			Purchase = 0,
			/// <summary>
			/// NotNow takes the implicit value 1.
			/// </summary>
			NotNow
		};
		// only one constructor
		public ProModulePopupAd(Complete aComplete = null)
		{
			// May be null; both button handlers check it before invoking.
			mComplete = aComplete;

			// get dialog view 
			View aDialogView = MainActivity.Instance.LayoutInflater.Inflate(Resource.Layout.ProModulePopupAd, null);
			aDialogView.Background = MainActivity.Instance.Resources.GetDrawable(Resource.Drawable.border, null);

			// header
			var aHeaderText = Core.Localization.GetString("new_in_gmm_pro");
			TextView aHeaderTextView = aDialogView.FindViewById<TextView>(Resource.Id.pro_module_ad_header_text);
			aHeaderTextView.Text = aHeaderText;
			aHeaderTextView.SetBackgroundColor(AppPalette.PopupBackground);
			aHeaderTextView.SetTextColor(AppPalette.PopupHeaderText);

			// features 
			var aFeaturesText = Core.Localization.GetString("gmm_pro_features");
			TextView aFeaturesTextView = aDialogView.FindViewById<TextView>(Resource.Id.pro_module_ad_feature_text);
			aFeaturesTextView.Text = aFeaturesText;
			aFeaturesTextView.SetBackgroundColor(AppPalette.PopupBackground);
			aFeaturesTextView.SetTextColor(AppPalette.PopupHeaderText);

			// upgrade 
			var aUpgradeText = Core.Localization.GetString("upgrade_to_gmm_pro");
			TextView aUpgradeTextView = aDialogView.FindViewById<TextView>(Resource.Id.pro_module_ad_upgrade_text);
			aUpgradeTextView.Text = aUpgradeText;
			aUpgradeTextView.SetBackgroundColor(AppPalette.PopupBackground);
			aUpgradeTextView.SetTextColor(AppPalette.PopupHeaderText);

			// purchase button. 
			View aPurchaseButtonView = aDialogView.FindViewById<Button>(Resource.Id.pro_module_ad_purchase_button);
			aPurchaseButtonView.Background = MainActivity.Instance.Resources.GetDrawable(Resource.Drawable.border, null);
			// Handlers are attached per instance, so each new popup wires its own buttons to its
			// own callback and dialog.
			aPurchaseButtonView.Click += this.OnPurchase;

			// not now button. 
			View aNotNowButtonView = aDialogView.FindViewById<Button>(Resource.Id.pro_module_ad_not_now_button);
			aNotNowButtonView.Background = MainActivity.Instance.Resources.GetDrawable(Resource.Drawable.border, null);
			aNotNowButtonView.Click += this.OnNotNow;

			// build dialog view 
			AlertDialog.Builder alertDialog = new AlertDialog.Builder(MainActivity.Instance);
			exc.Assert(alertDialog != null);

			mDialog = alertDialog.Create();
			// With cancel disabled, back presses and outside touches do not close the dialog, so a
			// displayed dialog closes here only through the two buttons, and each of them reports
			// a code.
			mDialog.SetCancelable(false);
			mDialog.SetView(aDialogView);

			// usage tracker 
			UsageTracker.ReportPageView("ProModulePopupAd");
		}
		// Invoke to show dialog
		public void Show()
		{
			// make sure everything is init'd.
			if (mDialog != null)
			{
				// Show dialog 
				mDialog.Show();
			}
		}

		// Handle purchase request
		private void OnPurchase(object aSender, EventArgs aArgs)
		{
			// complete
			if (mComplete != null)
			{
				// The callback is invoked before Dismiss, so any window it opens appears while
				// this dialog is still showing.
				mComplete(ReturnCode.Purchase);
			}

			// un-show modal
			mDialog.Dismiss();
		}

		// Handle not now request
		private void OnNotNow(object aSender, EventArgs aArgs)
		{
			// complete
			if (mComplete != null)
			{
				mComplete(ReturnCode.NotNow);
			}

			// un-show modal
			mDialog.Dismiss();
		}


		// private data members 
		private Complete mComplete;
		private AlertDialog mDialog;
	}

}

/*
 * Builds the transparent start-screen popup: a logo above a column of image buttons. The images
 * come from one of three pre-drawn size sets, scaled to fit the screen. GetGraphicsScale computes
 * how much a set must be scaled to fill three quarters of the usable width and height, and
 * GetBestGraphics compares the sets by that scale. RefreshGraphics loads the chosen images and
 * hides the purchase button once a licence is valid. The button handlers open full-screen popups
 * or load the startup file, most of them first checking BlockOnExpiredVersion.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;
using static WelvaZo.Core.Map;
using Bitmap = Android.Graphics.Bitmap;

namespace WelvaZo.Droid
{
	internal class StartViewOverlay : PopupWindow
	{
		public StartViewOverlay()
			: base(MainActivity.Instance)
		{
			LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
			exc.Assert(inflater != null);

			View contentView = inflater.Inflate(Resource.Layout.start_view_overlay_layout, null);

			ContentView = contentView;
			SetBackgroundDrawable(null);

			contentView.SetBackgroundColor(global::Android.Graphics.Color.Transparent);

			GetBestGraphics();
			// RefreshGraphics chooses the size set again each time it runs, so a later call also
			// picks up a licence change.
			RefreshGraphics();

			// set up button delegates

			ContentView.FindViewById<ImageButton>(Resource.Id.OpenMapButton).Click += OnOpenMap;
			ContentView.FindViewById<ImageButton>(Resource.Id.OnlineSources).Click += OnOnlineSources;
			ContentView.FindViewById<ImageButton>(Resource.Id.ConfigurationButton).Click += OnConfiguration;
			ContentView.FindViewById<ImageButton>(Resource.Id.LoadDefaultDataButton).Click += OnLoadDefaultDataButton;
			ContentView.FindViewById<ImageButton>(Resource.Id.PurchaseProButton).Click += OnPurchaseProButton;
		}

		public void RefreshGraphics()
		{
			LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
			exc.Assert(inflater != null);

			GraphicsSet selectedGraphics = GetBestGraphics();

			// Every image in the set is scaled by this same factor, so the logo and buttons keep
			// their relative sizes.
			float scale = GetGraphicsScale(selectedGraphics);
			bool packInt16 = true;

			int logo_img = 0;
			int open_img = 0;
			int online_img = 0;
			int config_img = 0;
			int default_img = 0;
			int purchase_img = 0;

			switch (selectedGraphics)
			{
				case GraphicsSet.Small:
					// Only the logo has a pro variant, chosen by the current licence state. The
					// button images are the same whether or not the licence is valid.
					logo_img = ProModule.IsLicenseValid() ? Resource.Drawable.start_logo_small_pro : Resource.Drawable.start_logo_small;
					open_img = Resource.Drawable.start_open_map_button_small;
					online_img = Resource.Drawable.start_online_sources_button_small;
					config_img = Resource.Drawable.start_config_button_small;
					default_img = Resource.Drawable.start_load_default_button_small;
					purchase_img = Resource.Drawable.start_purchase_pro_button_small;
					break;

				case GraphicsSet.Medium:
					logo_img = ProModule.IsLicenseValid() ? Resource.Drawable.start_logo_medium_pro : Resource.Drawable.start_logo_medium;
					open_img = Resource.Drawable.start_open_map_button_medium;
					online_img = Resource.Drawable.start_online_sources_button_medium;
					config_img = Resource.Drawable.start_config_button_medium;
					default_img = Resource.Drawable.start_load_default_button_medium;
					purchase_img = Resource.Drawable.start_purchase_pro_button_medium;
					break;

				case GraphicsSet.Large:
					logo_img = ProModule.IsLicenseValid() ? Resource.Drawable.start_logo_large_pro : Resource.Drawable.start_logo_large;
					open_img = Resource.Drawable.start_open_map_button_large;
					online_img = Resource.Drawable.start_online_sources_button_large;
					config_img = Resource.Drawable.start_config_button_large;
					default_img = Resource.Drawable.start_load_default_button_large;
					purchase_img = Resource.Drawable.start_purchase_pro_button_large;
					break;
			}

			ImageView iv = ContentView.FindViewById<ImageView>(Resource.Id.MainImage);
			iv.SetBackgroundColor(AppPalette.ViewBackground);
			Bitmap bm = ImageUtils.LoadScaledImage(logo_img, scale, packInt16);
			iv.SetImageBitmap(bm);

			ImageButton ib = ContentView.FindViewById<ImageButton>(Resource.Id.OpenMapButton);
			ib.SetBackgroundColor(AppPalette.ViewBackground);
			bm = ImageUtils.LoadScaledImage(open_img, scale, packInt16);
			ib.SetImageBitmap(bm);

			ib = ContentView.FindViewById<ImageButton>(Resource.Id.OnlineSources);
			ib.SetBackgroundColor(AppPalette.ViewBackground);
			bm = ImageUtils.LoadScaledImage(online_img, scale, packInt16);
			ib.SetImageBitmap(bm);

			ib = ContentView.FindViewById<ImageButton>(Resource.Id.ConfigurationButton);
			ib.SetBackgroundColor(AppPalette.ViewBackground);
			bm = ImageUtils.LoadScaledImage(config_img, scale, packInt16);
			ib.SetImageBitmap(bm);

			ib = ContentView.FindViewById<ImageButton>(Resource.Id.LoadDefaultDataButton);
			ib.SetBackgroundColor(AppPalette.ViewBackground);
			bm = ImageUtils.LoadScaledImage(default_img, scale, packInt16);
			ib.SetImageBitmap(bm);

			ib = ContentView.FindViewById<ImageButton>(Resource.Id.PurchaseProButton);
			ib.SetBackgroundColor(AppPalette.ViewBackground);
			bm = ImageUtils.LoadScaledImage(purchase_img, scale, packInt16);
			ib.SetImageBitmap(bm);
			// Invisible, unlike Gone, keeps the button's space in the layout, so the column does
			// not shift when the licence becomes valid.
			ib.Visibility = ProModule.IsLicenseValid() ? ViewStates.Invisible : ViewStates.Visible;
		}

		private enum GraphicsSet
		{
			Small,
			Medium,
			Large
		}

		/// <summary>
		/// Starts with Large. Medium and then Small replace the current pick only if their scale is
		/// below 1.1 and closer to 1.0 than the current pick's scale. Example: scales Large 0.6,
		/// Medium 1.05, Small 1.6. Medium wins over Large because 0.05 is less than 0.4, and Small
		/// is rejected because 1.6 is not below 1.1, so Medium is returned. Large is kept whatever
		/// its scale if neither smaller set qualifies.
		/// </summary>
		private GraphicsSet GetBestGraphics()
		{
			// pick whichever graphics set that will scale best
			GraphicsSet selectedSet = GraphicsSet.Large;
			float scale = GetGraphicsScale(selectedSet);
			GraphicsSet setToUse = selectedSet;
			// Despite its name, this holds the scale of the current pick, not a distance. The
			// tests below take its distance from 1.0 themselves.
			float distToIntegerScale = scale;

			selectedSet = GraphicsSet.Medium;
			scale = GetGraphicsScale(selectedSet);
			// The 1.1 limit lets a smaller set be enlarged by less than 10 percent at most. A
			// smaller set needing more enlargement loses even when it would be closer to 1.0.
			if (scale < 1.1f && (System.Math.Abs(scale - 1.0f) < System.Math.Abs(distToIntegerScale - 1.0f)))
			{
				setToUse = selectedSet;
				distToIntegerScale = scale;
			}

			selectedSet = GraphicsSet.Small;
			scale = GetGraphicsScale(selectedSet);
			if (scale < 1.1f && (System.Math.Abs(scale - 1.0f) < System.Math.Abs(distToIntegerScale - 1.0f)))
			{
				setToUse = selectedSet;
				distToIntegerScale = scale;
			}

			return setToUse;
		}

		/// <summary>
		/// Returns the factor by which the set's logo-plus-buttons column, in density-scaled
		/// pixels, must be multiplied to fit within 75 percent of the screen width and 75 percent
		/// of the usable height. Taking the smaller of the two factors makes both dimensions fit.
		/// </summary>
		private float GetGraphicsScale(GraphicsSet aSet)
		{
			int graphicsWidth = 0;
			int graphicsHeight = 0;
			// One button fewer is counted when the licence is valid. Every button is taken to be
			// as tall as the open-map button image of the same set.
			int numButtons = ProModule.IsLicenseValid() ? 4 : 5;

			switch (aSet)
			{
				case GraphicsSet.Small:
					graphicsWidth = ImageUtils.GetImageWidth(ProModule.IsLicenseValid() ? Resource.Drawable.start_logo_small_pro : Resource.Drawable.start_logo_small);
					graphicsHeight = ImageUtils.GetImageHeight(ProModule.IsLicenseValid() ? Resource.Drawable.start_logo_small_pro : Resource.Drawable.start_logo_small);
					graphicsHeight += numButtons * ImageUtils.GetImageHeight(Resource.Drawable.start_open_map_button_small);
					break;

				case GraphicsSet.Medium:
					graphicsWidth = ImageUtils.GetImageWidth(ProModule.IsLicenseValid() ? Resource.Drawable.start_logo_medium_pro : Resource.Drawable.start_logo_medium);
					graphicsHeight = ImageUtils.GetImageHeight(ProModule.IsLicenseValid() ? Resource.Drawable.start_logo_medium_pro : Resource.Drawable.start_logo_medium);
					graphicsHeight += numButtons * ImageUtils.GetImageHeight(Resource.Drawable.start_open_map_button_medium);
					break;

				case GraphicsSet.Large:
					graphicsWidth = ImageUtils.GetImageWidth(ProModule.IsLicenseValid() ? Resource.Drawable.start_logo_large_pro : Resource.Drawable.start_logo_large);
					graphicsHeight = ImageUtils.GetImageHeight(ProModule.IsLicenseValid() ? Resource.Drawable.start_logo_large_pro : Resource.Drawable.start_logo_large);
					graphicsHeight += numButtons * ImageUtils.GetImageHeight(Resource.Drawable.start_open_map_button_large);
					break;
			}

			int toolbarHeight = MainActivity.Instance.GetBottomToolbarHeight();
			int statusbarHeight = MainActivity.Instance.GetStatusBarHeight();
			// This value is multiplied by the density below, so it is given in density-independent
			// units rather than pixels.
			int actionbarHeight = 20;

			int totalWidth = 0;
			int totalHeight = 0;
			// The width and height metrics are swapped in landscape so that the column is measured
			// against portrait proportions in either orientation.
			if (MainActivity.Instance.Resources.Configuration.Orientation == global::Android.Content.Res.Orientation.Portrait)
			{
				totalWidth = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
				totalHeight = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels;
			}
			else
			{
				totalWidth = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels;
				totalHeight = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
			}

			float scaleRatioToUse = MainActivity.Instance.Resources.DisplayMetrics.Density;

			float actionBarAdjusted = actionbarHeight * scaleRatioToUse;

			// Worked example: a screen 1080 px wide at density 3 with a 240 px logo gives 0.75 ×
			// 1080 / (240 × 3) = 810 / 720 = 1.125.
			float widthScale = (0.75f * (float)totalWidth) / ((float)graphicsWidth * scaleRatioToUse);
			// Worked example: height 1920 px, status bar 60, toolbar 150, action bar 20 × 3 = 60,
			// so the usable height is 1920 − 60 − 60 − 300 = 1500. With a 400 px column, 0.75 ×
			// 1500 / (400 × 3) = 0.9375, which is smaller than the width factor, so 0.9375 is
			// returned. The toolbar height is subtracted twice.
			float heightScale = (0.75f * ((float)totalHeight - actionBarAdjusted - statusbarHeight - 2 * toolbarHeight)) / ((float)graphicsHeight * scaleRatioToUse);

			return System.Math.Min(widthScale, heightScale);
		}

		private void OnOpenMap(System.Object aSender, System.EventArgs aArgs)
		{
			// An expired version stops the handler before any popup is built. The online-sources
			// and default-data handlers make the same check.
			if (MainActivity.Instance.MainView.BlockOnExpiredVersion())
				return;

			MapMenuView someView = new MapMenuView(false);
			someView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
			// The popup fills the screen apart from the status bar.
			someView.Height = (MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight());

			// This popup is anchored to MainView, while the other handlers pass the new popup's
			// own ContentView as the anchor.
			someView.ShowAtLocation(MainActivity.Instance.MainView, GravityFlags.NoGravity, 0, 0);
		}

		private void OnOnlineSources(System.Object aSender, System.EventArgs aArgs)
		{
			if (MainActivity.Instance.MainView.BlockOnExpiredVersion())
				return;

			OnlineDataView someView = new OnlineDataView();
			someView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
			someView.Height = (MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight());

			someView.ShowAtLocation(someView.ContentView, GravityFlags.NoGravity, 0, 0);
		}

		private void OnConfiguration(System.Object aSender, System.EventArgs aArgs)
		{
			// Configuration opens without the expiry check that guards the map, online-sources and
			// default-data buttons.
			ConfigurationView config = new ConfigurationView();

			// set up to occupy the whole screen
			config.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
			config.Height = (MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight());

			config.ShowAtLocation(config.ContentView, GravityFlags.NoGravity, 0, 0); // show it like a dialog, not a tooltip
		}

		private void OnLoadDefaultDataButton(System.Object aSender, System.EventArgs aArgs)
		{
			if (MainActivity.Instance.MainView.BlockOnExpiredVersion())
				return;

			// load the default data into the view
			string filename = FileSysUtils.GetStartupFilename();
			// The startup file path is passed straight to MainView.LoadFile, which loads it into
			// the main view.
			MainActivity.Instance.MainView.LoadFile(filename);
		}

		private void OnPurchaseProButton(System.Object aSender, System.EventArgs aArgs)
		{
			ProModulePurchaseView prodelete = new ProModulePurchaseView(new ProModulePurchaseView.PurchaseComplete(OnPurchaseProComplete));

			int statusbar_height = MainActivity.Instance.GetStatusBarHeight();
			prodelete.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
			prodelete.Height = (MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - statusbar_height);

			// The y offset equals the status-bar height, placing the popup just below the status
			// bar. Its height already excludes that bar.
			prodelete.ShowAtLocation(prodelete.ContentView, GravityFlags.NoGravity, 0, statusbar_height);
		}

		/// <summary>
		/// Runs as the purchase view's completion delegate. If the licence is still not valid, the
		/// images and the purchase button are left as they were.
		/// </summary>
		private void OnPurchaseProComplete()
		{
			// refresh graphics to update pro/free image
			if (ProModule.IsLicenseValid())
				this.RefreshGraphics();
		}
	}
}

/*
 * Shows a popup with a top toolbar, a three-button tab bar and one content area that holds three
 * GPS detail pages (location, satellites and NMEA) stacked on top of each other. The constructor
 * inflates and colours the layout, wires the buttons, adds every page's layout to the shared
 * content layout, and then calls ShowView with the requested tab. ShowView is the only place that
 * switches pages: it sets the title, highlights the chosen tab and makes just that page visible.
 * NMEA lines from outside reach the NMEA page through AddNmeaMessage. Done saves the NMEA log
 * first and hands over a callback, so Close, which tells the pages, notifies the main activity and
 * then dismisses, runs only from that callback.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Interop;
using Android.Graphics.Drawables;
using WelvaZo.Core;
using Color = Android.Graphics.Color;

namespace WelvaZo.Droid
{
    using static WelvaZo.Core.Map;
    /// <summary>
    /// The AdvancedGpsInfoView shows the advanced GPS location information dialog
    /// </summary>
	public class AdvancedGpsInfoView : PopupWindow
    {
        /// <summary>
        /// Held as a core colour and converted to an Android Color in the constructor; the root
        /// layout uses this fixed white instead of a palette colour.
        /// </summary>
        private static Core.Color ColorViewBackground = new Core.Color(255, 255, 255);   //White
        private TextView mTopToolbarTitle;
        private Button mTabbarLocation;
        private Button mTabbarSatellites;
        private Button mTabbarNMEA;
        private RelativeLayout mContentLayout;
        private AdvancedGpsInfoLocationView mLocationView;
        private AdvancedGpsInfoSatelliteView mSatelliteView;
        private AdvancedGpsInfoNmeaView mNmeaView;

        /// <summary>
        /// Chosen by the caller for the first page and by the tab buttons afterwards; ShowView has
        /// one branch per value.
        /// </summary>
        public enum Tab
        {
            Location,
            Satellites,
            NMEA
        };

        /// <summary>
        /// The order here matters: the title, the tab buttons and all three pages must exist before
        /// ShowView runs at the end, because every ShowView branch touches all of them.
        /// </summary>
        public AdvancedGpsInfoView(Tab aDefaultView) : base(MainActivity.Instance)
        {
            LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(layoutInflater != null);
            View layout = layoutInflater.Inflate(Resource.Layout.advanced_gps_info_layout, null);
            ContentView = layout;
            Width = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent; 

            // Focusable lets the popup take input focus, so its buttons and key input go to the
            // popup rather than the window underneath.
            Focusable = true;
            // This drawable is the popup window's own background; the root layout inside it gets
            // its colour separately below.
            SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            // Main view
            Color colorViewBackground = Color.Rgb(
                ColorViewBackground.R,
                ColorViewBackground.G,
                ColorViewBackground.B);

            ContentView.FindViewById<LinearLayout>(Resource.Id.agil_root).SetBackgroundColor(colorViewBackground);
            ContentView.FindViewById<RelativeLayout>(Resource.Id.agil_topToolbar).SetBackgroundColor(AppPalette.ToolBarBackground);

            mTopToolbarTitle = ContentView.FindViewById<TextView>(Resource.Id.agil_topToolBarTitle);
            mTopToolbarTitle.SetBackgroundColor(AppPalette.ToolBarBackground);
            mTopToolbarTitle.SetTextColor(AppPalette.ToolBarTextColor);

            Button done = ContentView.FindViewById<Button>(Resource.Id.agil_done);
            done.SetBackgroundColor(AppPalette.ButtonBackground);
            done.SetTextColor(AppPalette.ToolBarTextColor);
            done.Click += OnDone;

            ContentView.FindViewById<LinearLayout>(Resource.Id.agil_bottomToolbar).SetBackgroundColor(AppPalette.ToolBarBackground);

            mTabbarLocation = ContentView.FindViewById<Button>(Resource.Id.agile_tabbar_location);
            mTabbarLocation.SetBackgroundColor(AppPalette.ButtonBackground);
            mTabbarLocation.Click += OnTabLocation;

            mTabbarSatellites = ContentView.FindViewById<Button>(Resource.Id.agil_tabbar_satellites);
            mTabbarSatellites.SetBackgroundColor(AppPalette.ButtonBackground);
            mTabbarSatellites.Click += OnTabSatellites;

            mTabbarNMEA = ContentView.FindViewById<Button>(Resource.Id.agil_tabbar_nmea);
            mTabbarNMEA.SetBackgroundColor(AppPalette.ButtonBackground);
            mTabbarNMEA.Click += OnTabNMEA;

            mContentLayout = ContentView.FindViewById<RelativeLayout>(Resource.Id.agil_contentLayout);
            // All three page layouts go into the same RelativeLayout and overlap there; ShowView
            // sets each one to Visible or Invisible, and Invisible pages still keep their place in
            // the layout.
            mLocationView = new AdvancedGpsInfoLocationView(mContentLayout);
            mContentLayout.AddView(mLocationView.GetLayout());

            mSatelliteView = new AdvancedGpsInfoSatelliteView(mContentLayout);
            mContentLayout.AddView(mSatelliteView.GetLayout());

            mNmeaView = new AdvancedGpsInfoNmeaView(mContentLayout);
            mContentLayout.AddView(mNmeaView.GetLayout());

            // Fill with data
            ShowView(aDefaultView);
        }

        /// <summary>
        /// The message goes to the NMEA page whichever tab is showing, so that page keeps
        /// collecting messages while it is hidden.
        /// </summary>
        public void AddNmeaMessage(string aMessage)
        {
            mNmeaView.AddMessage(aMessage);
        }

        /// <summary>
        /// Done does not dismiss by itself; it passes the main activity's logger setting and
        /// OnSaveNmeaLogComplete to SaveNmeaLog, and dismissal waits for that callback.
        /// </summary>
        private void OnDone(object aSender, EventArgs aArgs)
        {
            // Save and dismiss
            AdvancedGpsInfoNmeaView.SaveNmeaLog(MainActivity.Instance.IsNmeaLoggerEnabled(), new AdvancedGpsInfoNmeaView.SaveNmeaLogComplete(OnSaveNmeaLogComplete));
        }

        private void OnTabLocation(object aSender, EventArgs aArgs)
        {
            ShowView(Tab.Location);
        }

        private void OnTabSatellites(object aSender, EventArgs aArgs)
        {
            ShowView(Tab.Satellites);
        }

        private void OnTabNMEA(object aSender, EventArgs aArgs)
        {
            ShowView(Tab.NMEA);
        }

        /// <summary>
        /// Every branch sets the same four things together: the localized title, normal text colour
        /// on the chosen tab and the disabled colour on the other two, visibility of the three
        /// pages, and a page-view report under a per-tab name. A value outside the enum reaches the
        /// default branch, which changes no view.
        /// </summary>
        private void ShowView(Tab aView)
        {
            switch (aView)
            {
                case Tab.Location:
                    mTopToolbarTitle.Text = Localization.GetString("location_info");
                    mTabbarLocation.SetTextColor(AppPalette.ToolBarTextColor);
                    mTabbarSatellites.SetTextColor(AppPalette.ToolBarTextColorDisabled);
                    mTabbarNMEA.SetTextColor(AppPalette.ToolBarTextColorDisabled);

                    mLocationView.GetLayout().Visibility = ViewStates.Visible;
                    mSatelliteView.GetLayout().Visibility = ViewStates.Invisible;
                    mNmeaView.GetLayout().Visibility = ViewStates.Invisible;

                    UsageTracker.ReportPageView("AdvancedGpsLocationInfoView");
                    break;
                case Tab.Satellites:
                    mTopToolbarTitle.Text = Localization.GetString("satellite_info");
                    mTabbarLocation.SetTextColor(AppPalette.ToolBarTextColorDisabled);
                    mTabbarSatellites.SetTextColor(AppPalette.ToolBarTextColor);
                    mTabbarNMEA.SetTextColor(AppPalette.ToolBarTextColorDisabled);

                    mLocationView.GetLayout().Visibility = ViewStates.Invisible;
                    mSatelliteView.GetLayout().Visibility = ViewStates.Visible;
                    mNmeaView.GetLayout().Visibility = ViewStates.Invisible;

                    UsageTracker.ReportPageView("AdvancedGpsSatelliteInfoView");
                    break;
                case Tab.NMEA:
                    mTopToolbarTitle.Text = Localization.GetString("nmea_stream");
                    mTabbarLocation.SetTextColor(AppPalette.ToolBarTextColorDisabled);
                    mTabbarSatellites.SetTextColor(AppPalette.ToolBarTextColorDisabled);
                    mTabbarNMEA.SetTextColor(AppPalette.ToolBarTextColor);

                    mLocationView.GetLayout().Visibility = ViewStates.Invisible;
                    mSatelliteView.GetLayout().Visibility = ViewStates.Invisible;
                    mNmeaView.GetLayout().Visibility = ViewStates.Visible;

                    UsageTracker.ReportPageView("NmeaStreamView");
                    break;
                default:
                    exc.Assert(false);
                    break;
            }
        }

        /// <summary>
        /// Bridges the save callback to Close, so the popup closes only after the NMEA log save has
        /// completed.
        /// </summary>
        private void OnSaveNmeaLogComplete()
        {
            Close();
        }

        /// <summary>
        /// Each page gets WillClose while the popup is still on screen; only after the main
        /// activity has been notified is the window dismissed.
        /// </summary>
        private void Close()
        {
            mLocationView.WillClose();
            mSatelliteView.WillClose();
            mNmeaView.WillClose();

            // Notify the main view that we closed
            MainActivity.Instance.OnAdvancedGpsInfoViewClose();

            Dismiss();  // Close the dialog
        }
    }
}

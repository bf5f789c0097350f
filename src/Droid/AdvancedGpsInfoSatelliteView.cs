/*
 * Builds a satellite screen with three parts: a polar sky plot of satellite positions, a list of
 * signal strength per satellite, and a row of toggle buttons, one per satellite system. The
 * constructor inflates the layout and links the nested SkyView and SnrView back to this object.
 * Each child reports its first layout, and once both have reported, updates start: one refresh
 * right away, then one every 5 seconds from a timer, run on the UI thread. Each refresh fetches
 * satellite info from the main view, updates the button counts, redraws the sky bitmap and
 * rebuilds the list rows. Both children read the five show flags through IsSystemShowing.
 * WillClose stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Timers;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

using Color = WelvaZo.Core.Color;

using WelvaZo.Core;
using Bitmap = Android.Graphics.Bitmap;

namespace WelvaZo.Droid
{
	/// <summary>
	/// The class derives from View, but what appears on screen is the inflated mLayout returned by
	/// GetLayout, which the caller must add to its own hierarchy.
	/// </summary>
	public class AdvancedGpsInfoSatelliteView : View
	{
		// Public

		public AdvancedGpsInfoSatelliteView (ViewGroup aParentView) : base (MainActivity.Instance)
		{
			// Inflate activity description layout

			LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService (Context.LayoutInflaterService);
			// The inflater is fetched from the activity, because this object is built with
			// MainActivity.Instance as its context.
			exc.Assert (inflater != null);
			// Passing false for attach means the parent is used only for layout parameters, so the
			// caller is still responsible for adding the result from GetLayout.
			mLayout = inflater.Inflate (Resource.Layout.advn_gps_satellite_layout, aParentView, false);

			// Setup button panel

			float button_text_size = 10;

			// Core colors are converted to Android colors channel by channel, leaving out alpha,
			// so Rgb gives an opaque color.
			Android.Graphics.Color panel_color = Android.Graphics.Color.Rgb (ColorViewBackground.R, ColorViewBackground.G, ColorViewBackground.B);
			mLayout.FindViewById<LinearLayout> (Resource.Id.advn_gps_satellite_layout_button_panel).SetBackgroundColor (panel_color);

			// Setup view of satellite layout

			mSkyView = mLayout.FindViewById<SkyView> (Resource.Id.advn_gps_satellite_sky_view);
			// The back-reference must be set before the sky view's first OnLayout, which asserts
			// it and calls SkyViewLayoutComplete through it.
			mSkyView.SetInfoView (this);

			// Setup button panel

			mLayout.FindViewById<LinearLayout> (Resource.Id.advn_gps_satellite_button_layout).SetBackgroundColor (panel_color);

			// Each of the five buttons toggles one system's show flag and, through UpdateButtons,
			// shows that system's satellite count.
			mGpsButton = mLayout.FindViewById<Button> (Resource.Id.advn_gps_satellite_button_gps);
			mGpsButton.TextSize = button_text_size;
			mGpsButton.Click += OnGPS;

			mGlonassButton = mLayout.FindViewById<Button> (Resource.Id.advn_gps_satellite_button_glonass);
			mGlonassButton.TextSize = button_text_size;
			mGlonassButton.Click += OnGLONASS;

			mBeidouButton = mLayout.FindViewById<Button> (Resource.Id.advn_gps_satellite_button_beidou);
			mBeidouButton.TextSize = button_text_size;
			mBeidouButton.Click += OnBeiDou;

			mGalileoButton = mLayout.FindViewById<Button> (Resource.Id.advn_gps_satellite_button_galileo);
			mGalileoButton.TextSize = button_text_size;
			mGalileoButton.Click += OnGalileo;

			mQzssButton = mLayout.FindViewById<Button> (Resource.Id.advn_gps_satellite_button_qzss);
			mQzssButton.TextSize = button_text_size;
			mQzssButton.Click += OnQZSS;

			// Setup view of signal strengths:

			mSnrView = mLayout.FindViewById<SnrView> (Resource.Id.advn_gps_satellite_snr_view);
			// Like the sky view, the list needs this link before layout so it can report
			// completion and so its adapter can ask IsSystemShowing.
			mSnrView.SetInfoView (this);

			// Both flags must turn true before EnableViewUpdates starts drawing, so that neither
			// child renders with an unknown size.
			mIsSkyViewLayoutComplete = false;
			mIsSnrViewLayoutComplete = false;

			// Initialize 

			mShowGPS = true;
			// All systems start visible, which gives every button the enabled coloring on the
			// first UpdateButtons.
			mShowGLONASS = true;
			mShowBeiDou = true;
			mShowGalileo = true;
			mShowQZSS = true;

			// Counts stay zero until the first refresh, so the buttons first read like "GPS (0)".
			mNumGPS = 0;
			mNumGLONASS = 0;
			mNumBeiDou = 0;
			mNumGalileo = 0;
			mNumQZSS = 0;

			// The timer is created but not enabled here. It starts only in EnableViewUpdates, once
			// both child views have laid out.
			mViewUpdatesEnabled = false;
			mViewUpdateInProgress = false;
			mViewUpdateTimer = new System.Timers.Timer ();
			// Timers.Timer raises Elapsed on a worker thread, so the handler hands the work to the
			// UI thread.
			mViewUpdateTimer.Elapsed += OnViewUpdateTimer;
			// The interval is in milliseconds, so the views refresh every 5 seconds.
			mViewUpdateTimer.Interval = 5000;

			// Called here so the buttons show their colors and zero counts before any satellite
			// data has arrived.
			UpdateButtons ();
		}
		/// <summary>
		/// Returns the inflated layout that holds the buttons, the sky view and the list.
		/// </summary>
		public View GetLayout ()
		{
			return (mLayout);
		}
		/// <summary>
		/// Stopping the timer ends the periodic refreshes. Any callback already posted to the UI
		/// thread may still run once.
		/// </summary>
		public void WillClose ()
		{
			mViewUpdateTimer.Enabled = false;
		}

		// Internal

		private void SkyViewLayoutComplete ()
		{
			// OnLayout can run many times, but only the first call counts, so updates are enabled
			// once per child.
			if (!mIsSkyViewLayoutComplete) {
				mIsSkyViewLayoutComplete = true;
				EnableViewUpdates ();
			}
		}
		/// <summary>
		/// This mirrors SkyViewLayoutComplete for the list view. Whichever of the two finishes
		/// second triggers EnableViewUpdates.
		/// </summary>
		private void SnrViewLayoutComplete ()
		{
			if (!mIsSnrViewLayoutComplete) {
				mIsSnrViewLayoutComplete = true;
				EnableViewUpdates ();
			}
		}
		/// <summary>
		/// Maps a system ID to its show flag. The sky view and the list adapter both call it while
		/// drawing. An ID outside the five known systems asserts and counts as hidden.
		/// </summary>
		private bool IsSystemShowing (SatelliteData.SatelliteSystemID aSystemID)
		{
			bool is_showing = false;

			switch (aSystemID) {
			case SatelliteData.SatelliteSystemID.BeiDou:
				is_showing = mShowBeiDou;
				break;
			case SatelliteData.SatelliteSystemID.Galileo:
				is_showing = mShowGalileo;
				break;
			case SatelliteData.SatelliteSystemID.GLONASS:
				is_showing = mShowGLONASS;
				break;
			case SatelliteData.SatelliteSystemID.GPS:
				is_showing = mShowGPS;
				break;
			case SatelliteData.SatelliteSystemID.QZSS:
				is_showing = mShowQZSS;
				break;
			default:
				exc.Assert (false);
				break;
			}
			return (is_showing);
		}

		// Button handlers

		private void OnGPS (object aSender, EventArgs aArgs)
		{
			// Each handler flips one flag, recolors the buttons and redraws. Before updates are
			// enabled, UpdateViews does nothing, so only the buttons change.
			mShowGPS = !mShowGPS;
			UpdateButtons ();
			UpdateViews ();
		}
		private void OnGLONASS (object aSender, EventArgs aArgs)
		{
			mShowGLONASS = !mShowGLONASS;
			UpdateButtons ();
			UpdateViews ();
		}
		private void OnBeiDou (object aSender, EventArgs aArgs)
		{
			mShowBeiDou = !mShowBeiDou;
			UpdateButtons ();
			UpdateViews ();
		}
		private void OnGalileo (object aSender, EventArgs aArgs)
		{
			mShowGalileo = !mShowGalileo;
			UpdateButtons ();
			UpdateViews ();
		}
		private void OnQZSS (object aSender, EventArgs aArgs)
		{
			mShowQZSS = !mShowQZSS;
			UpdateButtons ();
			UpdateViews ();
		}

		/// <summary>
		/// The counts come from a fresh GetAdvancedGpsSatelliteInfo call, and the size of each
		/// system's satellite map becomes the number on that system's button.
		/// </summary>
		private void Update (SatelliteData.SatelliteInfo aSatInfo)
		{
			// Count satellites of each system:

			SatelliteData.SatelliteInfo sat_info = MainActivity.Instance.MainView.GetAdvancedGpsSatelliteInfo ();

			// The counts are taken for every system, shown or hidden, so a hidden system's button
			// still reports how many satellites it has.
			mNumGPS = sat_info.GetSatelliteSystem (SatelliteData.SatelliteSystemID.GPS).mSatelliteMap.Count;
			mNumGLONASS = sat_info.GetSatelliteSystem (SatelliteData.SatelliteSystemID.GLONASS).mSatelliteMap.Count;
			mNumBeiDou = sat_info.GetSatelliteSystem (SatelliteData.SatelliteSystemID.BeiDou).mSatelliteMap.Count;
			mNumGalileo = sat_info.GetSatelliteSystem (SatelliteData.SatelliteSystemID.Galileo).mSatelliteMap.Count;
			mNumQZSS = sat_info.GetSatelliteSystem (SatelliteData.SatelliteSystemID.QZSS).mSatelliteMap.Count;

			UpdateButtons ();
		}

		/// <summary>
		/// Refreshes the color and label of all five buttons from the current show flags and
		/// counts.
		/// </summary>
		private void UpdateButtons ()
		{
			UpdateButton (mGpsButton, mShowGPS, ColorGPS, "GPS", mNumGPS);
			UpdateButton (mGlonassButton, mShowGLONASS, ColorGLONASS, "GLONASS", mNumGLONASS);
			UpdateButton (mBeidouButton, mShowBeiDou, ColorBeiDou, "BeiDou", mNumBeiDou);
			UpdateButton (mGalileoButton, mShowGalileo, ColorGalileo, "Galileo", mNumGalileo);
			UpdateButton (mQzssButton, mShowQZSS, ColorQZSS, "QZSS", mNumQZSS);
		}
		private void UpdateButton (Button aButton, bool aIsShowing, Color aSystemColor, string aSystemName, int aNumSatellites)
		{
			// A shown system gets its own color as the button background; a hidden one gets the
			// shared grey.
			Color bg_color = aIsShowing ? aSystemColor : ColorButtonDisabled;
			aButton.SetBackgroundColor (Android.Graphics.Color.Rgb (bg_color.R, bg_color.G, bg_color.B));

			Color text_color = aIsShowing ? ColorButtonEnabledText : ColorButtonDisabledText;
			aButton.SetTextColor (Android.Graphics.Color.Rgb (text_color.R, text_color.G, text_color.B));

			// The system name is concatenated into the format string, so for example "GLONASS"
			// with 7 satellites becomes "GLONASS (7)".
			aButton.Text = String.Format (aSystemName + " ({0})", aNumSatellites);
		}

		// View updates

		private void EnableViewUpdates ()
		{
			// Runs only when both layouts are done and updates are not yet enabled, so the first
			// draw and the timer start happen exactly once.
			if (mIsSkyViewLayoutComplete && mIsSnrViewLayoutComplete && !mViewUpdatesEnabled) {
				mViewUpdatesEnabled = true;
				// Draws once right away, so the screen does not wait a full timer interval for its
				// first content.
				UpdateViews ();
				mViewUpdateTimer.Enabled = true;
			}
		}
		private void UpdateViews ()
		{
			// Nothing is drawn before both child views know their size. The in-progress flag also
			// makes a nested call return without doing anything while a refresh is running.
			if (mViewUpdatesEnabled && !mViewUpdateInProgress) {
				mViewUpdateInProgress = true;

				// A single snapshot feeds all three updates, so the buttons, sky plot and list
				// reflect the same data.
				SatelliteData.SatelliteInfo sat_info = MainActivity.Instance.MainView.GetAdvancedGpsSatelliteInfo ();
				Update (sat_info);
				mSkyView.Update (sat_info);
				mSnrView.Update (sat_info);

				mViewUpdateInProgress = false;
			}
		}
		/// <summary>
		/// Runs on a timer thread. UpdateViews touches views, so it is posted to the UI thread
		/// rather than called here.
		/// </summary>
		private void OnViewUpdateTimer (object aSource, ElapsedEventArgs aArgs)
		{
			// Calls posted this way run one after another on the UI thread, so timer refreshes
			// never overlap with each other or with button clicks.
			MainActivity.Instance.RunOnUiThread (() => {
				UpdateViews ();
			});
		}

		// Sky View

		private class SkyView : ImageView
		{
			// Public

			public SkyView (Context aContext) : base (aContext)
			{
				// All three Android constructors share Init, so the view works whether it is
				// created from code or inflated from XML.
				Init ();
			}
			public SkyView (Context aContext, IAttributeSet aAttrs) : base (aContext, aAttrs)
			{
				Init ();
			}
			public SkyView (Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base (aContext, aAttrs, aDefStyleAttr)
			{
				Init ();
			}
			public void SetInfoView (AdvancedGpsInfoSatelliteView aInfoView)
			{
				mInfoView = aInfoView;
			}

			/// <summary>
			/// Each layout records the view size and recomputes the plot geometry used by the
			/// drawing methods, then reports to the info view.
			/// </summary>
			protected override void OnLayout (bool aChanged, int aLeft, int aTop, int aRight, int aBottom)
			{
				base.OnLayout (aChanged, aLeft, aTop, aRight, aBottom);

				mViewWidth = Width;
				mViewHeight = Height;

				// Integer division puts the center at half the size, rounded down.
				int center_x = mViewWidth / 2;
				int center_y = mViewHeight / 2;

				mGridCenter = new Point2Di (center_x, center_y);
				// The plot fills 75% of the smaller half-dimension, leaving a margin for labels.
				// For an 800x600 view the center is (400,300) and the radius is 0.75*300 = 225.
				mGridRadius = 0.75f * Math.Min (center_x, center_y);

				exc.Assert (mInfoView != null);
				if (mInfoView != null) {
					mInfoView.SkyViewLayoutComplete ();
				}
			}

			/// <summary>
			/// Renders into a new off-screen bitmap the size of the view, in order: grid, legend,
			/// then satellites on top.
			/// </summary>
			public void Update (SatelliteData.SatelliteInfo aSatInfo)
			{
				GraphicsContextAndroid gc = new GraphicsContextAndroid (mViewWidth, mViewHeight);

				DrawGrid (gc);
				DrawLegend (gc);
				DrawSatellites (gc, aSatInfo);

				Android.Graphics.Bitmap s_bmp = gc.ToAndroidGraphicsBitmap ();
				gc.Dispose ();

				// The new bitmap is shown before the old one is recycled, so the view never draws
				// a recycled bitmap.
				SetImageBitmap (s_bmp);

				// The previous frame's bitmap is released so that each 5-second redraw does not
				// keep its old image in memory.
				if (mSatellitesImage != null) {
					mSatellitesImage.Recycle ();
					mSatellitesImage.Dispose ();
					mSatellitesImage = null;
				}
				mSatellitesImage = s_bmp;
			}

			// Internal

			private void DrawGrid (GraphicsContextAndroid aGC)
			{
				// Fill to background color:

				aGC.SelectPen (new IGraphicsContext.Pen (IGraphicsContext.Pen.PenStyle.PS_NULL, 1, ColorSkyGridBackground));
				// A null pen with a solid brush fills the disc in the background color without
				// drawing an outline.
				aGC.SelectBrush (new IGraphicsContext.Brush (IGraphicsContext.Brush.BrushStyle.BS_SOLID, ColorSkyGridBackground));

				aGC.Circle (mGridCenter, (int)mGridRadius);

				// Draw grid lines:

				aGC.SelectPen (new IGraphicsContext.Pen (IGraphicsContext.Pen.PenStyle.PS_SOLID, 1, ColorSkyGridLine));
				// From here on, a null brush means shapes are outlined only, so the rings do not
				// cover the background fill.
				aGC.SelectBrush (new IGraphicsContext.Brush (IGraphicsContext.Brush.BrushStyle.BS_NULL, ColorSkyGridLine));

				// Outer ring
				float ring_radius = mGridRadius;
				aGC.Circle (mGridCenter, (int)ring_radius);

				// 75% elevation ring
				ring_radius = 0.75f * mGridRadius;
				// Elevation maps linearly to radius, with 90 degrees at the center, so this ring
				// lies at 22.5 degrees elevation, the 0.5 ring at 45 and the 0.25 ring at 67.5.
				aGC.Circle (mGridCenter, (int)ring_radius);

				// 50% elevation ring
				ring_radius = 0.5f * mGridRadius;
				aGC.Circle (mGridCenter, (int)ring_radius);

				// 25% elevation ring
				ring_radius = 0.25f * mGridRadius;
				aGC.Circle (mGridCenter, (int)ring_radius);

				// N/S
				aGC.MoveTo (mGridCenter.X, mGridCenter.Y - (int)mGridRadius);
				// The vertical line marks north at the top and south at the bottom, matching the
				// azimuth projection in DrawSatellites.
				aGC.LineTo (mGridCenter.X, mGridCenter.Y + (int)mGridRadius);

				// E/W
				aGC.MoveTo (mGridCenter.X - (int)mGridRadius, mGridCenter.Y);
				aGC.LineTo (mGridCenter.X + (int)mGridRadius, mGridCenter.Y);

			}

			/// <summary>
			/// Draws one filled and one hollow sample symbol in the lower-left corner, each labeled
			/// with a localized string.
			/// </summary>
			private void DrawLegend (GraphicsContextAndroid aGC)
			{
				// Compute base legend location near the lower left corner of the view

				int x_pos = mViewWidth / 20;

				// The margin is one twentieth of the width: in an 800-pixel-wide view, the base
				// point sits 40 pixels in from the left and bottom edges.
				Point2Di base_pos = new Point2Di (x_pos, mViewHeight - x_pos);

				Color fix_color = GetSatSystemColor (SatelliteData.SatelliteSystemID.GPS);

				// Draw fixed SV symbol

				Point2Di pt1 = new Point2Di (base_pos.X + 15 + 4, base_pos.Y - 45 - 8);
				// The fixed sample sits 34 pixels above the unfixed one. The 15 and 4 offsets give
				// room for the symbol's 14-pixel cross arms.
				DrawSatellite (aGC, pt1, true, fix_color, ColorViewBackground, "");

				// Draw unfixed SV symbol

				Point2Di pt2 = new Point2Di (base_pos.X + 4 + 15, base_pos.Y - 4 - 15);
				DrawSatellite (aGC, pt2, false, fix_color, ColorViewBackground, "");

				// Write text labels:

				string fixed_text = Localization.GetString ("fix");
				string unfixed_text = Localization.GetString ("no_fix");
				// Both labels are offset by half the height of the "no_fix" text, which lines each
				// one up with its symbol.
				Size2Di unfixed_tx_ext = aGC.GetTextExtent (unfixed_text);

				// Text color:

				aGC.SelectPen (new IGraphicsContext.Pen (IGraphicsContext.Pen.PenStyle.PS_SOLID, 1, ColorSkyGridLabel));
				aGC.SelectBrush (new IGraphicsContext.Brush (IGraphicsContext.Brush.BrushStyle.BS_NULL, ColorSkyGridLabel));

				// Text strings:

				aGC.TextOut (pt1.X + 15 + 4, pt1.Y + unfixed_tx_ext.Height / 2, fixed_text, 0);
				// Each label starts 19 pixels to the right of its symbol center, just past the
				// cross arm.
				aGC.TextOut (pt2.X + 15 + 4, pt2.Y + unfixed_tx_ext.Height / 2, unfixed_text, 0);
			}

			/// <summary>
			/// Maps each visible satellite from elevation and azimuth to a pixel, then draws it in
			/// its system's color.
			/// </summary>
			private void DrawSatellites (GraphicsContextAndroid aGC, SatelliteData.SatelliteInfo aSatInfo)
			{
				// Pixels per elevation degree:

				double ppd = mGridRadius / 90.0;

				// Systems are drawn in a fixed order, so where symbols overlap, later systems such
				// as QZSS are drawn over earlier ones.
				foreach (SatelliteData.SatelliteSystemID system_id in new SatelliteData.SatelliteSystemID[] {
					SatelliteData.SatelliteSystemID.GPS,
					SatelliteData.SatelliteSystemID.GLONASS,
					SatelliteData.SatelliteSystemID.BeiDou,
					SatelliteData.SatelliteSystemID.Galileo,
					SatelliteData.SatelliteSystemID.QZSS
				}) {
					if (!mInfoView.IsSystemShowing (system_id)) {
						continue;
					}

					SatelliteData.SatelliteSystem system = aSatInfo.GetSatelliteSystem (system_id);
					Core.Color sat_color = GetSatSystemColor (system_id);

					// Plot satellites:

					foreach (int svid in system.mSatelliteMap.Keys) {
						SatelliteData.Satellite satellite = system.mSatelliteMap[svid];

						// Zenith maps to the center and the horizon to the outer ring. With radius
						// 225, ppd is 2.5, and a satellite at 30 degrees elevation lands 2.5*60 =
						// 150 pixels out.
						double elev_radius = ppd * (90.0 - satellite.mElevation);
						double azim_dir = MathUtils.DegToRad (satellite.mAzimuth);

						// Sine drives x and cosine drives y, subtracted because screen y grows
						// downward. So azimuth 0 points up, azimuth 90 points right, and 180
						// points down.
						Point2Di sat_pos = new Point2Di (mGridCenter.X + (int)(elev_radius * Math.Sin (azim_dir)),
													     mGridCenter.Y - (int)(elev_radius * Math.Cos (azim_dir)));

						// A satellite counts as fixed when it has an SNR value; NaN means it is
						// drawn hollow.
						bool is_fixed = !Single.IsNaN (satellite.mSNR);

						// The inner disc of an unfixed symbol uses the grid background color, so
						// it looks like a ring against the plot.
						DrawSatellite (aGC, sat_pos, is_fixed, sat_color, ColorSkyGridBackground, svid.ToString ());
					}
				}
			}

			private void DrawSatellite (GraphicsContextAndroid aGC, Point2Di aPos, bool aIsFixed, Core.Color aSatColor, Core.Color aBgColor, string aLabel)
			{
				// Satellite positions in the sky view are specified by pixel
				// coordinates drawn from its top-left corner. From there:

				aGC.SelectPen (new IGraphicsContext.Pen (IGraphicsContext.Pen.PenStyle.PS_NULL, 2, aSatColor));
				aGC.SelectBrush (new IGraphicsContext.Brush (IGraphicsContext.Brush.BrushStyle.BS_SOLID, aSatColor));

				// Draw pip

				aGC.MoveTo (aPos.X, aPos.Y - 14);
				aGC.LineTo (aPos.X, aPos.Y + 14);
				aGC.MoveTo (aPos.X - 14, aPos.Y);
				aGC.LineTo (aPos.X + 14, aPos.Y);
				// A cross with 14-pixel arms under a filled 10-pixel disc forms the symbol, all in
				// the system color.
				aGC.Circle (aPos, 10);

				// Satellite is not fixed:

				if (!aIsFixed) {
					// An unfixed satellite gets its center cut out with the given background
					// color, which leaves a 4-pixel-wide ring.
					aGC.SelectPen (new IGraphicsContext.Pen (IGraphicsContext.Pen.PenStyle.PS_NULL, 1, aBgColor));
					aGC.SelectBrush (new IGraphicsContext.Brush (IGraphicsContext.Brush.BrushStyle.BS_SOLID, aBgColor));
					aGC.Circle (aPos, 6);
				}
				// Satellite label

				if (!String.IsNullOrEmpty (aLabel)) {
					aGC.SelectPen (new IGraphicsContext.Pen (IGraphicsContext.Pen.PenStyle.PS_SOLID, 1, ColorSkyGridLabel));
					aGC.SelectBrush (new IGraphicsContext.Brush (IGraphicsContext.Brush.BrushStyle.BS_NULL, ColorSkyGridLabel));
					aGC.TextOut (aPos.X + 10, aPos.Y - 10, aLabel, 0);
				}
			}

			/// <summary>
			/// Gives the same per-system colors the buttons use, so plot symbols match their
			/// toggles. An unknown ID asserts and falls back to the GPS color.
			/// </summary>
			private Core.Color GetSatSystemColor (SatelliteData.SatelliteSystemID aSystemID)
			{
				switch (aSystemID) {
				case SatelliteData.SatelliteSystemID.BeiDou:
					return (ColorBeiDou);
				case SatelliteData.SatelliteSystemID.Galileo:
					return (ColorGalileo);
				case SatelliteData.SatelliteSystemID.GLONASS:
					return (ColorGLONASS);
				case SatelliteData.SatelliteSystemID.GPS:
					return (ColorGPS);
				case SatelliteData.SatelliteSystemID.QZSS:
					return (ColorQZSS);
				}
				exc.Assert (false);
				return (ColorGPS);
			}

			private void Init ()
			{
				mInfoView = null;
				mSatellitesImage = null;

				// The view starts filled with the background color until the first bitmap is set.
				SetBackgroundColor (Android.Graphics.Color.Rgb (ColorViewBackground.R, ColorViewBackground.G, ColorViewBackground.B));
			}

			// Member Data

			private AdvancedGpsInfoSatelliteView mInfoView;

			/// <summary>
			/// Holds the bitmap currently shown, so the next Update can release it after replacing
			/// it.
			/// </summary>
			private Bitmap mSatellitesImage;

			/// <summary>
			/// These cached sizes come from OnLayout, and Update uses them to size its drawing
			/// surface.
			/// </summary>
			private int mViewWidth;
			private int mViewHeight;

			private Point2Di mGridCenter;
			private float mGridRadius;

		} // end Skyview

		// Signal strength view

		private class SnrView : ListView
		{
			// Public

			public SnrView (Context aContext) : base (aContext)
			{
				// Every constructor runs Init, which creates the adapter that SetInfoView later
				// uses.
				Init ();
			}
			public SnrView (Context aContext, IAttributeSet aAttrs) : base (aContext, aAttrs)
			{
				Init ();
			}
			public SnrView (Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base (aContext, aAttrs, aDefStyleAttr)
			{
				Init ();
			}
			/// <summary>
			/// The adapter gets the same back-reference, because RefreshList calls IsSystemShowing
			/// through it.
			/// </summary>
			public void SetInfoView (AdvancedGpsInfoSatelliteView aInfoView)
			{
				mInfoView = aInfoView;
				mSnrAdapter.SetInfoView (aInfoView);
			}

			/// <summary>
			/// Reports each layout; the info view acts only on the first one.
			/// </summary>
			protected override void OnLayout (bool aChanged, int aLeft, int aTop, int aRight, int aBottom)
			{
				base.OnLayout (aChanged, aLeft, aTop, aRight, aBottom);

				exc.Assert (mInfoView != null);
				if (mInfoView != null) {
					mInfoView.SnrViewLayoutComplete ();
				}
			}

			/// <summary>
			/// Forwards new data to the adapter, which stores it and rebuilds its rows.
			/// </summary>
			public void Update (SatelliteData.SatelliteInfo aSatInfo)
			{
				mSnrAdapter.Update (aSatInfo);
			}

			// Internal

			private void Init ()
			{
				SetBackgroundColor (Android.Graphics.Color.Rgb (ColorViewBackground.R, ColorViewBackground.G, ColorViewBackground.B));

				// The divider color and height come from the shared app palette, so this list
				// matches other list views.
				Divider = new ColorDrawable (AppPalette.ViewListDivider);
				DividerHeight = AppPalette.ListViewDividerHeight;

				mInfoView = null;
				mSnrAdapter = new SnrAdapter ();
				// The adapter is created and attached here, so it exists before SetInfoView
				// forwards the back-reference.
				Adapter = mSnrAdapter;
			}
			/// <summary>
			/// Model of one list row. The row kind decides which fields matter: mSNR is used only
			/// by satellite rows and is 0 for headers and messages.
			/// </summary>
			private struct ItemData
			{
				public ItemData (string aLabel, int aSNR, SatelliteData.SatelliteSystemID aSystemID, RowContent aRowContent)
				{
					mLabel = aLabel;
					mSNR = aSNR;
					mSystemID = aSystemID;
					mRowContent = aRowContent;
				}

				public string mLabel;
				public int mSNR;
				public SatelliteData.SatelliteSystemID mSystemID;
				public RowContent mRowContent;
			}
			private class ItemDataList : List<ItemData>
			{
				public ItemDataList () : base ()
				{ }

				public ItemDataList (int aCapacity) : base (aCapacity)
				{ }
			}
			/// <summary>
			/// Maps each system to true when its list section is collapsed, showing only the header
			/// row.
			/// </summary>
			private class SystemCollapseStateMap : Dictionary<SatelliteData.SatelliteSystemID, bool>
			{
				public SystemCollapseStateMap () : base ()
				{ }
			}

			// Bar Image

			private class BarImage : ImageView
			{
				// Public

				public BarImage (Context aContext) : base (aContext)
				{
					Init ();
				}
				public BarImage (Context aContext, IAttributeSet aAttrs) : base (aContext, aAttrs)
				{
					Init ();
				}
				public BarImage (Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base (aContext, aAttrs, aDefStyleAttr)
				{
					Init ();
				}
				private void Init ()
				{
					mValue = 0;
					mIsValueValid = false;
					mBarImage = null;
					// Blue shows until a value has been set and a layout has drawn the bar over
					// it.
					SetBackgroundColor (Android.Graphics.Color.Blue);
				}
				/// <summary>
				/// On explicit disposal the bar bitmap is released too, before the base class
				/// disposes the view.
				/// </summary>
				protected override void Dispose (bool aDisposing)
				{
					if (aDisposing) {
						DisposeImage ();
					}
					base.Dispose (aDisposing);
				}
				/// <summary>
				/// Can be called on its own, as GetView does for discarded rows, and is harmless to
				/// call twice because the field is cleared.
				/// </summary>
				public void DisposeImage ()
				{
					if (mBarImage != null) {
						mBarImage.Recycle ();
						mBarImage.Dispose ();
						mBarImage = null;
					}
				}
				protected override void OnLayout (bool changed, int left, int top, int right, int bottom)
				{
					base.OnLayout (changed, left, top, right, bottom);

					// A layout that runs before SetValue skips drawing, because there is no value
					// to show yet.
					if (mIsValueValid) {
						mBarImage = CreateBarImage (Width, Height, mValue);
						SetImageBitmap (mBarImage);
					}
				}

				/// <summary>
				/// Only stores the value and requests a layout. The bitmap is built in OnLayout,
				/// once the size is known.
				/// </summary>
				public void SetValue (int aValue)
				{
					mValue = aValue;
					mIsValueValid = true;
					RequestLayout ();
				}

				// Internal

				private Bitmap CreateBarImage (int aWidth, int aHeight, int aValue)
				{
					const int cBarThickness = 2;
					// The width covers 0 to 100: in a 300-pixel view, SNR 42 gives a bar 3.0*42 =
					// 126 pixels long. Values above 100 run past the width.
					float bar_per_val = (float)aWidth / 100.0f;

					int bar_width = 2;
					int bar_length = (int)(bar_per_val * aValue);
					// The bar is placed near the bottom edge, 4 pixels up from it.
					int bar_offset = aHeight - 2 * cBarThickness;

					GraphicsContextAndroid gc = new GraphicsContextAndroid (aWidth, aHeight);

					gc.SetBkColor (ColorViewBackground);

					gc.SelectPen (new IGraphicsContext.Pen (IGraphicsContext.Pen.PenStyle.PS_NULL, 1, ColorSnrBar));
					gc.SelectBrush (new IGraphicsContext.Brush (IGraphicsContext.Brush.BrushStyle.BS_SOLID, ColorSnrBar));
					gc.Rectangle (new Rectangle2Di (0, bar_offset, bar_length, bar_width));

					Bitmap t_bmp = gc.ToAndroidGraphicsBitmap ();
					gc.Dispose ();

					return (t_bmp);
				}

				// Member Data

				private int mValue;
				private bool mIsValueValid;
				private Bitmap mBarImage;
			} // end BarImage

			// List Adapter

			private class SnrAdapter : BaseAdapter<ItemData>
			{
				// Public

				public SnrAdapter () : base ()
				{
					mInfoView = null;
					mSatInfo = null;
					mSatInfoLock = new object ();
					mItems = new ItemDataList ();
					mSystemCollapseStateMap = new SystemCollapseStateMap ();

					// Every system starts expanded. Keys for all five systems are added here, so
					// indexing by a known system ID in RefreshList and GetView always finds an
					// entry.
					mSystemCollapseStateMap.Add (SatelliteData.SatelliteSystemID.GPS, false);
					mSystemCollapseStateMap.Add (SatelliteData.SatelliteSystemID.GLONASS, false);
					mSystemCollapseStateMap.Add (SatelliteData.SatelliteSystemID.BeiDou, false);
					mSystemCollapseStateMap.Add (SatelliteData.SatelliteSystemID.Galileo, false);
					mSystemCollapseStateMap.Add (SatelliteData.SatelliteSystemID.QZSS, false);

					// Load expand/collapse card images
					mIconCollapse = BitmapFactory.DecodeResource (MainActivity.Instance.Resources, Resource.Drawable.icon_collapse, null);
					mIconExpand = BitmapFactory.DecodeResource (MainActivity.Instance.Resources, Resource.Drawable.icon_expand, null);
				}
				public void SetInfoView (AdvancedGpsInfoSatelliteView aInfoView)
				{
					mInfoView = aInfoView;
				}

				public override long GetItemId (int aPosition)
				{
					// The row's position serves as its ID, since rows are rebuilt on every
					// refresh.
					return aPosition;
				}
				public override ItemData this [int aPosition] {
					get { return (mItems[aPosition]); }
				}
				public override int Count {
					get { return (mItems.Count); }
				}
				/// <summary>
				/// Builds a new row view for every call, even when Android passes one to reuse.
				/// Before that, the old view's bar bitmap and the view itself are disposed.
				/// </summary>
				public override View GetView (int aPosition, View aConvertView, ViewGroup aParent)
				{
					ItemData item = mItems[aPosition];

					if (aConvertView != null) {
						BarImage bi = aConvertView.FindViewById<BarImage> (Resource.Id.advn_gps_satellite_snr_row_bar);
						if (bi != null) {
							bi.DisposeImage ();
						}
						aConvertView.Dispose ();
					}

					LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService (Context.LayoutInflaterService);
					exc.Assert (inflater != null);
					View vi = null;

					switch (item.mRowContent) {
					case RowContent.SatelliteSystemHeader:
						{
							// Header rows get a collapse or expand button whose icon reflects the
							// stored state: a collapsed section shows the expand icon.
							vi = inflater.Inflate (Resource.Layout.advn_gps_satellite_snr_header_row, null);
							vi.SetBackgroundColor (AppPalette.ViewListHeaderBackground);

							TextView tv_header = vi.FindViewById<TextView> (Resource.Id.advn_gps_satellite_snr_header_row_text);
							tv_header.Text = item.mLabel;
							tv_header.SetBackgroundColor (AppPalette.ViewListHeaderBackground);
							tv_header.SetTextColor (AppPalette.ViewListHeaderText);

							ImageButton ib = vi.FindViewById<ImageButton> (Resource.Id.advn_gps_satellite_snr_header_row_button);
							ib.SetBackgroundColor (AppPalette.ViewListHeaderBackground);
							ib.SetImageBitmap ((mSystemCollapseStateMap[item.mSystemID]) ? mIconExpand : mIconCollapse);
							// Keeps the button from taking focus away from the list row.
							ib.Focusable = false;
							// The lambda captures this row's system ID, so a click toggles the
							// section the header belongs to.
							ib.Click += delegate (object aSender, EventArgs aArgs)
							{
								OnCollapseExpand (aSender, aArgs, item.mSystemID);
							};
						}
						break;

					case RowContent.SatelliteInfo:
						{
							vi = inflater.Inflate (Resource.Layout.advn_gps_satellite_snr_row, null);

							TextView sv_text = vi.FindViewById<TextView> (Resource.Id.advn_gps_satellite_snr_row_sv_text);
							sv_text.SetBackgroundColor (AppPalette.ViewListItem);
							sv_text.SetTextColor (AppPalette.ViewListEnabledText);
							sv_text.Text = item.mLabel;

							BarImage bi = vi.FindViewById<BarImage> (Resource.Id.advn_gps_satellite_snr_row_bar);
							// The SNR was already turned into an int, with NaN mapped to 0, when
							// the list was built.
							bi.SetValue (item.mSNR);

							TextView snr_text = vi.FindViewById<TextView> (Resource.Id.advn_gps_satellite_snr_row_snr_text);
							snr_text.SetBackgroundColor (AppPalette.ViewListItem);
							snr_text.SetTextColor (AppPalette.ViewListEnabledText);
							snr_text.Text = String.Format ("{0}", item.mSNR);
						}
						break;

					case RowContent.NoSatellites:
						{
							// The message row uses the header-text ID to find its TextView inside
							// its own layout.
							vi = inflater.Inflate (Resource.Layout.exr_gps_satellite_snr_text_row, null);

							TextView tv_message = vi.FindViewById<TextView> (Resource.Id.advn_gps_satellite_snr_header_row_text);
							tv_message.Text = item.mLabel;
							tv_message.SetBackgroundColor (AppPalette.ViewListItem);
							tv_message.SetTextColor (AppPalette.ViewListEnabledText);
						}
						break;

					default:
						{
							exc.Assert(false);
						}
						break;
					}

					return (vi);
				}

				/// <summary>
				/// Stores a new SatelliteInfo built from the argument under the lock, then rebuilds
				/// the rows from it.
				/// </summary>
				public void Update (SatelliteData.SatelliteInfo aSatInfo)
				{
					lock (mSatInfoLock) {
						mSatInfo = new SatelliteData.SatelliteInfo (aSatInfo);
					}
					RefreshList ();
				}

				// Internal

				private void RefreshList ()
				{
					// The lock covers reading the snapshot and rebuilding the items.
					// NotifyDataSetChanged comes after it is released.
					lock (mSatInfoLock) {
						mItems.Clear ();

						// Items will be added for each system in the following order

						foreach (SatelliteData.SatelliteSystemID system_id in new SatelliteData.SatelliteSystemID[] {
							SatelliteData.SatelliteSystemID.GPS,
							SatelliteData.SatelliteSystemID.GLONASS,
							SatelliteData.SatelliteSystemID.BeiDou,
							SatelliteData.SatelliteSystemID.Galileo,
							SatelliteData.SatelliteSystemID.QZSS
						}) {
							// Get system object:

							SatelliteData.SatelliteSystem sat_system = mSatInfo.GetSatelliteSystem (system_id);

							// System is not being shown:
							
							if (!mInfoView.IsSystemShowing (system_id)) {
								// Hidden systems add no rows at all, not even a header.
								continue;
							}

							// System is being shown. Create sorted list of satellite information structures to show:

							SatelliteData.SatelliteList sat_list = new SatelliteData.SatelliteList (sat_system.mSatelliteMap);
							// Satellites are sorted so each section lists them in the order
							// defined by SatelliteList.
							sat_list.Sort ();

							// Add system header

							string system_name = system_id.ToString ();
							// The header text is the enum name fed to a localized format, so
							// sections read like the names on the buttons.
							mItems.Add (new ItemData (String.Format (Localization.GetString ("fmt_satellite_snr"), system_name), 0, system_id, RowContent.SatelliteSystemHeader));

							// Collapse header?

							if (mSystemCollapseStateMap[system_id]) {
								// A collapsed section adds only its header. For example, GPS
								// expanded with 3 satellites adds 4 rows, and BeiDou collapsed
								// adds 1.
								continue;
							}

							// No satellites in view:

							if (sat_list.IsEmpty ()) {
								// A shown, expanded system with no satellites adds one message
								// row, so the section is not left empty.
								mItems.Add (new ItemData (String.Format (Localization.GetString ("fmt_no_satellites_in_view"), system_name), 0, system_id, RowContent.NoSatellites));
								continue;
							}

							// Satellites are in view

							foreach (SatelliteData.Satellite satellite in sat_list) {
								// The label is the satellite ID, and a missing SNR shows as 0 with
								// an empty bar.
								mItems.Add (new ItemData (String.Format ("{0}", satellite.mID),
														(Single.IsNaN (satellite.mSNR) ? 0 : (int)satellite.mSNR),
														system_id, RowContent.SatelliteInfo));
							}
						}
					}
					// Tells the ListView to ask again for Count and rows, which makes GetView
					// build fresh views.
					NotifyDataSetChanged ();
				}
				/// <summary>
				/// Flips the system's collapsed flag (true means collapsed) and rebuilds rows from
				/// the stored snapshot, without waiting for the next timer refresh.
				/// </summary>
				private void OnCollapseExpand (object aSender, EventArgs aArgs, SatelliteData.SatelliteSystemID aSystemID)
				{
					bool expand_state = mSystemCollapseStateMap[aSystemID];
					mSystemCollapseStateMap[aSystemID] = !expand_state;
					RefreshList ();
				}

				// Member Data

				private AdvancedGpsInfoSatelliteView mInfoView;

				// Satellite Info

				private SatelliteData.SatelliteInfo mSatInfo;
				/// <summary>
				/// Guards mSatInfo and mItems while the snapshot is replaced and the rows are
				/// rebuilt.
				/// </summary>
				private object mSatInfoLock;

				// Items

				private ItemDataList mItems;
				private SystemCollapseStateMap mSystemCollapseStateMap;

				// Icons

				private Bitmap mIconCollapse;
				private Bitmap mIconExpand;
			} // end SnrAdapter

			/// <summary>
			/// Selects which row layout GetView inflates and which ItemData fields it reads.
			/// </summary>
			private enum RowContent
			{
				SatelliteSystemHeader,
				SatelliteInfo,
				NoSatellites
			}

			// Member Data

			private AdvancedGpsInfoSatelliteView mInfoView;

			/// <summary>
			/// Created in Init and attached as the list's adapter. Update and SetInfoView both go
			/// through it.
			/// </summary>
			private SnrAdapter mSnrAdapter;
		} // end SnrView

		// Member Data

		private View mLayout;
		private SkyView mSkyView;
		private SnrView mSnrView;

		// Buttons

		private Button mGpsButton;
		private Button mGlonassButton;
		private Button mBeidouButton;
		private Button mGalileoButton;
		private Button mQzssButton;

		// Layout state

		private bool mIsSkyViewLayoutComplete;
		private bool mIsSnrViewLayoutComplete;

		// Systems shown

		private bool mShowGPS;
		private bool mShowGLONASS;
		private bool mShowBeiDou;
		private bool mShowGalileo;
		private bool mShowQZSS;

		// Satellite counts

		private int mNumGPS;
		private int mNumGLONASS;
		private int mNumBeiDou;
		private int mNumGalileo;
		private int mNumQZSS;

		// View updates

		private bool mViewUpdatesEnabled;
		private bool mViewUpdateInProgress;
		private System.Timers.Timer mViewUpdateTimer;

		// Colors

		private static Color ColorViewBackground = new Color (255, 255, 255);
		private static Color ColorButtonDisabled = new Color (200, 200, 200);
		private static Color ColorButtonEnabledText = new Color (207, 211, 214);
		private static Color ColorButtonDisabledText = new Color (0, 0, 0);
		private static Color ColorSkyGridBackground = new Color (207, 211, 214);
		private static Color ColorSkyGridLine = new Color (0, 0, 0);
		private static Color ColorSkyGridLabel = new Color (0, 0, 0);
		private static Color ColorSnrBar = new Color (0, 0, 255);
		private static Color ColorGalileo = new Color (67, 20, 100);
		private static Color ColorBeiDou = new Color (163, 97, 10);
		private static Color ColorGLONASS = new Color (120, 0, 40);
		private static Color ColorGPS = new Color (17, 108, 139);
		private static Color ColorQZSS = new Color (0, 123, 128);
	}
}

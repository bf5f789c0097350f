/*
 * Draws the current GPS fix over the map as a small overlay made of three stacked images: an
 * accuracy circle, a rotated heading arrow and a location symbol, all centered in the overlay.
 * UpdateLocation and UpdateHeading store the latest values and call Update. Update projects the
 * position into viewport pixels, refreshes each image as needed, and moves the overlay so its
 * center lands on that pixel. Nothing is drawn while the overlay is hidden, and Show draws the
 * values stored in the meantime. The symbol pair comes from the configured symbol filename,
 * matched against the static mSymbolTypes table, with a default entry as fallback.
 */
using System;

using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Graphics;
using Android.OS;

using WelvaZo.Core;
using static WelvaZo.Core.CoordinateTransforms;

using Point = Android.Graphics.Point;
using Color = WelvaZo.Core.Color;
using Bitmap = Android.Graphics.Bitmap;

namespace WelvaZo.Droid
{
	using static WelvaZo.Core.Map;
	/// <summary>
	/// Since RelativeLayouts in Android by default overlay each other in the order they were added,
	/// this custom relative layout adds the children so that the accuracy circle is behind the
	/// heading indicator and the heading indicator is behind the location symbol.
	/// </summary>
	public class GpsLocationViewOverlay : RelativeLayout
	{
       /// <summary>
       /// Pairs a location symbol image with the heading image of the same color, naming each both
       /// by filename, as kept in configuration, and by drawable resource ID, as used for decoding.
       /// </summary>
       public struct SymbolType
        {
            public string mLocationFilename;
            public string mHeadingFilename;
            public string mDisplayName;
            public int		mLocationResID;
            public int		mHeadingResID;

            public SymbolType(string aLocationFilename, string aHeadingFilename, string aDisplayName,
                                int aLocationResID, int aHeadingResID)
            {////////////////////////////////////////

                mLocationFilename = aLocationFilename;
                mHeadingFilename = aHeadingFilename;
                mDisplayName = aDisplayName;
                mLocationResID = aLocationResID;
                mHeadingResID = aHeadingResID;
            }
        } // SymbolType
        /// <summary>
        /// The disk and ring entries of one color share the same heading image, so only the
        /// location symbol differs between them.
        /// </summary>
        public static SymbolType[] mSymbolTypes = new SymbolType[]
        {
				new SymbolType("GpsLocationDiskBlack.png",		"GpsHeadingBlack.png",		Localization.GetString("gps_loc_sym_black_disk"),	Resource.Drawable.GpsLocationDiskBlack,		Resource.Drawable.GpsHeadingBlack),
				new SymbolType("GpsLocationDiskBlue.png",		"GpsHeadingBlue.png",		Localization.GetString("gps_loc_sym_blue_disk"),	Resource.Drawable.GpsLocationDiskBlue,		Resource.Drawable.GpsHeadingBlue),
				new SymbolType("GpsLocationDiskGray.png",		"GpsHeadingGray.png",		Localization.GetString("gps_loc_sym_gray_disk"),	Resource.Drawable.GpsLocationDiskGray,		Resource.Drawable.GpsHeadingGray),
				new SymbolType("GpsLocationDiskGreen.png",		"GpsHeadingGreen.png",		Localization.GetString("gps_loc_sym_green_disk"),	Resource.Drawable.GpsLocationDiskGreen,		Resource.Drawable.GpsHeadingGreen),
				new SymbolType("GpsLocationDiskOrange.png",		"GpsHeadingOrange.png",		Localization.GetString("gps_loc_sym_orange_disk"),	Resource.Drawable.GpsLocationDiskOrange,	Resource.Drawable.GpsHeadingOrange),
				new SymbolType("GpsLocationDiskRed.png",		"GpsHeadingRed.png",		Localization.GetString("gps_loc_sym_red_disk"),		Resource.Drawable.GpsLocationDiskRed,		Resource.Drawable.GpsHeadingRed),
				new SymbolType("GpsLocationDiskYellow.png",		"GpsHeadingYellow.png",		Localization.GetString("gps_loc_sym_yellow_disk"),	Resource.Drawable.GpsLocationDiskYellow,	Resource.Drawable.GpsHeadingYellow),
				new SymbolType("GpsLocationRingBlack.png",		"GpsHeadingBlack.png",		Localization.GetString("gps_loc_sym_black_ring"),	Resource.Drawable.GpsLocationRingBlack,		Resource.Drawable.GpsHeadingBlack),
				new SymbolType("GpsLocationRingBlue.png",		"GpsHeadingBlue.png",		Localization.GetString("gps_loc_sym_blue_ring"),	Resource.Drawable.GpsLocationRingBlue,		Resource.Drawable.GpsHeadingBlue),
				new SymbolType("GpsLocationRingGray.png",		"GpsHeadingGray.png",		Localization.GetString("gps_loc_sym_gray_ring"),	Resource.Drawable.GpsLocationRingGray,		Resource.Drawable.GpsHeadingGray),
				new SymbolType("GpsLocationRingGreen.png",		"GpsHeadingGreen.png",		Localization.GetString("gps_loc_sym_green_ring"),	Resource.Drawable.GpsLocationRingGreen,		Resource.Drawable.GpsHeadingGreen),
				new SymbolType("GpsLocationRingOrange.png",		"GpsHeadingOrange.png",		Localization.GetString("gps_loc_sym_orange_ring"),	Resource.Drawable.GpsLocationRingOrange,	Resource.Drawable.GpsHeadingOrange),
				new SymbolType("GpsLocationRingRed.png",		"GpsHeadingRed.png",		Localization.GetString("gps_loc_sym_red_ring"),		Resource.Drawable.GpsLocationRingRed,		Resource.Drawable.GpsHeadingRed),
				new SymbolType("GpsLocationRingYellow.png",		"GpsHeadingYellow.png",		Localization.GetString("gps_loc_sym_yellow_ring"),	Resource.Drawable.GpsLocationRingYellow,	Resource.Drawable.GpsHeadingYellow),
		};
		/// <summary>
		/// Index into mSymbolTypes; 1 selects the second entry, the blue disk with the blue heading
		/// image.
		/// </summary>
		public static int mDefSymbolType = 1; // used if filename specified in map configuration isn't in our list or no filename was specified

        private ImageView		mAccuracyView;
		private ImageView		mHeadingView;
		private ImageView		mLocationView;

		private double			mLongitude;
		private double			mLatitude;
		private double			mHorzAccuracy;
		private double			mHeading;
		/// <summary>
		/// Radius in pixels of the accuracy bitmap now shown, used to skip redrawing the circle
		/// when the truncated radius has not changed.
		/// </summary>
		private int				mAccuracyImageRadius;
		private bool			mShowHeading;
		/// <summary>
		/// Index of the symbol whose location bitmap is now shown; it starts at -1, so the first
		/// visible Update always decodes one.
		/// </summary>
		private int				mCurSymbolTypeIdx;

		/// <summary>
		/// Finds the display name for a stored filename with an exact, case-sensitive match. Null,
		/// empty or unknown names fall back to the default entry's display name. GetSymbolTypeIdx,
		/// by contrast, matches ignoring case.
		/// </summary>
		public static string GetSymbolDisplayName( string aLocationFilename )
		{////////////////////////////////////////////////////
			if ( !string.IsNullOrEmpty(aLocationFilename) )
			{
				for ( int i = 0; i < mSymbolTypes.Length; i++ )
				{
					if ( aLocationFilename.CompareTo(mSymbolTypes[i].mLocationFilename) == 0 )
						return mSymbolTypes[i].mDisplayName;
				}
			}
			return mSymbolTypes[mDefSymbolType].mDisplayName;
		} // GetSymbolDisplayName

		/// <summary>
		/// Returns the filename unchanged when it exactly matches a table entry, otherwise the
		/// default entry's filename, so the value returned is always one the table contains.
		/// </summary>
		public static string ValidateLocationFilename( string aLocationFilename )
		{////////////////////////////////////////////////////
			if ( !string.IsNullOrEmpty(aLocationFilename) )
			{
				for ( int i = 0; i < mSymbolTypes.Length; i++ )
				{
					if ( aLocationFilename.CompareTo(mSymbolTypes[i].mLocationFilename) == 0 )
						return aLocationFilename;
				}
			}
			return mSymbolTypes[mDefSymbolType].mLocationFilename;
		} // ValidateLocationFilename

		public GpsLocationViewOverlay()
            : base(MainActivity.Instance)
        {////////////////////////////
            // Starts hidden; Update does nothing until Show makes the overlay visible.
            Visibility = ViewStates.Invisible;
			mCurSymbolTypeIdx = -1;

			mAccuracyView = new ImageView(MainActivity.Instance);
			AddView(mAccuracyView);

			mHeadingView = new ImageView(MainActivity.Instance);
			AddView(mHeadingView);

			mLocationView = new ImageView(MainActivity.Instance);
			AddView(mLocationView);

			RelativeLayout.LayoutParams layoutParams;
			
			// Each child's params are rebuilt from those AddView assigned and given
			// CenterInParent, so all three images share one center point whatever their sizes.
			// Update relies on this when it positions the overlay by its own center.
			layoutParams = new RelativeLayout.LayoutParams(mAccuracyView.LayoutParameters);
			layoutParams.AddRule(LayoutRules.CenterInParent);
			mAccuracyView.LayoutParameters = layoutParams;

			layoutParams = new RelativeLayout.LayoutParams(mHeadingView.LayoutParameters);
			layoutParams.AddRule(LayoutRules.CenterInParent);
			mHeadingView.LayoutParameters = layoutParams;

			layoutParams = new RelativeLayout.LayoutParams(mLocationView.LayoutParameters);
			layoutParams.AddRule(LayoutRules.CenterInParent);
			mLocationView.LayoutParameters = layoutParams;

			mLongitude = 0;
			mLatitude = 0;
			mHorzAccuracy = 0;
			mHeading = 0;
			mAccuracyImageRadius = 0;
			mShowHeading = true;
		} // GpsLocationViewOverlay

        public bool IsShowing()
        {////////////////////
            return Visibility == ViewStates.Visible;
        } // IsShowing

        /// <summary>
        /// Only a hidden-to-visible change calls Update, because Update ignores calls while hidden;
        /// a location or heading received in the meantime is already stored and is drawn now.
        /// </summary>
        public void Show()
        {/////////////
            if (!IsShowing())
            {
                Visibility = ViewStates.Visible;
                Update();
            }
        } // Show

        public void Hide()
        {/////////////
            Visibility = ViewStates.Invisible;
        } // Hide

        /// <summary>
        /// Redraws only when the setting actually changes.
        /// </summary>
        public void ShowHeading(bool aShow)
        {///////////////////////////////////
            if (mShowHeading != aShow)
            {
                mShowHeading = aShow;
                Update();
            }
        } // ShowHeading

		/// <summary>
		/// Only longitude, latitude and horizontal accuracy are taken from the fix; heading arrives
		/// separately through UpdateHeading.
		/// </summary>
		public void UpdateLocation( GpsLocation aLocation )
        {/////////////////
            mLongitude		= aLocation.mLongitude;
            mLatitude		= aLocation.mLatitude;
            mHorzAccuracy	= aLocation.mHorzAccuracy;
            
			Update();
        } // UpdateLocation

        public void UpdateHeading(double aHeading)
        {///////////////////////////////////////////
            mHeading = aHeading;
            this.Update();
        } // UpdateHeading

		public void Update()
        {////////////////
			if (IsShowing())
			{
				Point2Dd mapPos = new Point2Dd(mLongitude, mLatitude);

                // If the global projection cannot place the point, all three images are hidden and
                // the overlay is not moved, while the overlay itself stays visible.
                if (!GlobalProjection.ProjectPointFromLatLon(ref mapPos.X, ref mapPos.Y))
                {
                    mLocationView.Visibility = ViewStates.Invisible;
                    mAccuracyView.Visibility = ViewStates.Invisible;
                    mHeadingView.Visibility = ViewStates.Invisible;
                    return;
                } // else location projected okay

				// Converts the projected map coordinates into viewport pixels in place.
				CoordinateMapper.MapToViewport(ref mapPos);

				int symbolTypeIdx = GetSymbolTypeIdx();

                mLocationView.Visibility = ViewStates.Visible;

                // The location bitmap is decoded only when the configured symbol differs from the
                // one last drawn, which the initial -1 guarantees on the first pass.
                if (mCurSymbolTypeIdx != symbolTypeIdx)
				{
                    Bitmap bmp = BitmapFactory.DecodeResource(MainActivity.Instance.Resources, mSymbolTypes[symbolTypeIdx].mLocationResID);
                    mLocationView.SetImageBitmap(bmp);
					mCurSymbolTypeIdx = symbolTypeIdx;
				} // if we need to update the displayed location symbol

				if ( Map.Configuration.ShowGpsAccuracy )
				{
                    mAccuracyView.Visibility = ViewStates.Visible;
					double imageRadius = GetAccuracyRadiusPixels(); // this could be super small at low zooms

                    // The radius is capped at the larger of the viewport's width and the absolute
                    // value of its height. For example, in a 1080 by 1920 viewport any radius
                    // above 1920 becomes 1920, which bounds the size of the bitmap built below.
                    double maxRadius = Math.Max(CoordinateMapper.GetViewportBounds().Width(), Math.Abs(CoordinateMapper.GetViewportBounds().Height()));
                    if (imageRadius > maxRadius)
                        imageRadius = maxRadius;

					// The cast truncates toward zero, so a radius under one pixel becomes 0 and
					// the circle image is then not rebuilt.
					int intImageRadius = (int)imageRadius;

					if ( (mAccuracyImageRadius != intImageRadius) &&
						 (intImageRadius > 0) )
					{
						// The bitmap is twice the radius on each side, with the circle centered in
						// it. For example, a 25 pixel radius gives a 50 by 50 image centered at
						// (25, 25). The null pen leaves the filled disk without an outline.
						GraphicsContextAndroid aimg = new GraphicsContextAndroid(2 * intImageRadius, 2 * intImageRadius);

						aimg.SelectPen(new IGraphicsContext.Pen(IGraphicsContext.Pen.PenStyle.PS_NULL, 1, new Color(0, 0, 0, 0)));
						aimg.SelectBrush(new IGraphicsContext.Brush(IGraphicsContext.Brush.BrushStyle.BS_SOLID, new Color(100, 100, 100, (byte)75)));
						aimg.Circle(new Point2Di(intImageRadius, intImageRadius), intImageRadius);

						var buff = aimg.ToAndroidGraphicsBitmap();

						mAccuracyView.SetImageBitmap(buff);

						// Remembering the radius means the bitmap is not rebuilt on every location
						// update while zoom and accuracy give the same pixel size.
						mAccuracyImageRadius = intImageRadius;
					} // if we need to update the accuracy view's image

				} // if we are to show accuracy
				else
                    mAccuracyView.Visibility = ViewStates.Invisible;

				if ( mShowHeading )
				{
                    mHeadingView.Visibility = ViewStates.Visible;

                    // The heading image is decoded again on every pass, then rotated by the
                    // heading in degrees, the unit Matrix.PostRotate takes. CreateBitmap returns a
                    // new, filtered bitmap fitted to the rotated bounds; because the view is
                    // centered, the arrow stays centered on the fix.
                    Bitmap bmp = BitmapFactory.DecodeResource(MainActivity.Instance.Resources, mSymbolTypes[symbolTypeIdx].mHeadingResID);

					// GetDeviceOrientationHeadingCorrection returns 0, so the angle equals the
					// stored heading.
					float headingAng = (float)(mHeading + GetDeviceOrientationHeadingCorrection());

					Matrix matrix = new Matrix();

					matrix.PostRotate(headingAng);

					bmp = Bitmap.CreateBitmap(bmp, 0, 0, bmp.Width, bmp.Height, matrix, true);

					mHeadingView.SetImageBitmap(bmp);
				} // if we need to update the heading view
				else
                    mHeadingView.Visibility = ViewStates.Invisible;

                // Measuring with 0 for both specs, which is MeasureSpec UNSPECIFIED, lets the
                // layout report the size its children ask for; that size is needed before the
                // overlay can be centered.
                Measure(0, 0);

                int measuredWidth = MeasuredWidth;
                int measuredHeight = MeasuredHeight;

                // Offsetting the top-left corner by half the measured size puts the overlay's
                // center, and so the centered images, on the projected point. For example, a point
                // at (300, 500) with a 40 by 40 overlay gives X 280 and Y 480. The halves use
                // integer division, so an odd size rounds down.
                float locViewX = (float)mapPos.X - measuredWidth / 2;
                float locViewY = (float)mapPos.Y - measuredHeight / 2;

                SetX(locViewX);
                SetY(locViewY);
			} // if we are being shown
		} // Update

		/// <summary>
		/// Converts the horizontal accuracy in meters to pixels by dividing by the current meters
		/// per pixel; for example, 50 meters at 2 meters per pixel gives 25. Empty world or
		/// viewport bounds, or a scale that is not positive, give 0, which Update treats as nothing
		/// to redraw.
		/// </summary>
		private double GetAccuracyRadiusPixels()
        {////////////////////////////////////////
			Rectangle2Dd worldBounds = CoordinateMapper.GetWorldBounds();
			Rectangle2Dd mapRect     = CoordinateMapper.GetViewportBounds();

            if (!worldBounds.IsEmpty() && !mapRect.IsEmpty())
            {////////////////////////////////////////////////
                double metersPerPixel = MeasureUtils.GetMetersPerPixel(worldBounds, mapRect.Width(), Math.Abs(mapRect.Height()));

                if (metersPerPixel > 0)
                    return mHorzAccuracy / metersPerPixel;
            } // if world bounds valid

            return 0;
		} // GetAccuracyRadiusPixels

		/// <summary>
		/// Returns 0, so heading angles are used with no adjustment for device orientation.
		/// </summary>
		private double GetDeviceOrientationHeadingCorrection()
        {////////////////////////////////////////////////
            return 0;
		} // GetDeviceOrientationHeadingCorrection

		/// <summary>
		/// Matches the configured filename against the table ignoring case and returns the first
		/// matching index; an empty setting or no match gives mDefSymbolType.
		/// </summary>
		private int GetSymbolTypeIdx()
		{/////////////////////////////
			int symbolTypeIdx = GpsLocationViewOverlay.mDefSymbolType;
			string filename = Map.Configuration.GpsLocationSymbolFilename;

			if (!string.IsNullOrEmpty(filename) )
			{
				for ( int i = 0; i < mSymbolTypes.Length; i++ )
				{
					if ( string.Compare(filename, mSymbolTypes[i].mLocationFilename, true) == 0 )
					{
						symbolTypeIdx = i;
						break;
					}
				}
			} // if we have a configured symbol type filename

			return symbolTypeIdx;
		} // GetSymbolTypeIdx

	} // class GpsLocationViewOverlay

} // namespace WelvaZo.Droid

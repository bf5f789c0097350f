/*
 * Renders a map scale bar into a bitmap shown by an image view with a rounded background, and pins
 * that view to one of six top or bottom positions in the main layout. Update takes the ground
 * width of one screen pixel in meters. It picks a bar length of 1, 2 or 5 times a power of ten, in
 * meters or in feet and miles as configured, then draws the label and bar and positions the view.
 * The last pixel width is kept so SetLocation and SetVertOffset can redraw without a new value.
 * Update does nothing while hidden, so a caller that shows the view must call Update afterwards.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using WelvaZo.Core;
using static WelvaZo.Core.Configuration;
using Bitmap = Android.Graphics.Bitmap;

namespace WelvaZo.Droid
{
	using static WelvaZo.Core.Map;
	public class ScaleViewOverlay : ImageView
	{
		public enum Location
		{
			TopLeft,
			TopCenter,
			TopRight,
			BottomLeft,
			BottomCenter,
			BottomRight
		}

		/// <summary>
		/// Top or bottom position the bar is pinned to; read by the final switch in Update.
		/// </summary>
		private ViewLocation mLocation;
		/// <summary>
		/// Extra pixels away from the pinned top or bottom edge; reset to zero whenever the
		/// location changes.
		/// </summary>
		private int mVertOffset;

		/// <summary>
		/// Last positive pixel width passed to Update; -1 until then, which makes the redraws from
		/// SetLocation and SetVertOffset return early.
		/// </summary>
		private double mCurrentPixelWidthMeters;

		/// <summary>
		/// Gap in pixels between the view and the side edges, and between the view and the toolbar.
		/// </summary>
		private readonly float mLabelMargin = 10f;

		public ScaleViewOverlay(ViewLocation aLocation) : base(MainActivity.Instance)
		{
			mLocation = aLocation;
			mVertOffset = 0;
			mCurrentPixelWidthMeters = -1;

			Visibility = ViewStates.Invisible;

            GradientDrawable lDrawable = new GradientDrawable();
			lDrawable.SetCornerRadius(16);
			lDrawable.SetColor( AppPalette.ViewOverlayBackground );

			Background = lDrawable;
        }

		public ViewLocation GetLocation()
		{
			return mLocation;
		}

		public void SetLocation(ViewLocation aLocation)
		{
			if (aLocation != mLocation)
			{
				mLocation = aLocation;
				mVertOffset = 0;
				Update(mCurrentPixelWidthMeters);
			}
		}

		public void SetVertOffset(int aOffset)
		{
			if (aOffset != mVertOffset)
			{
				mVertOffset = aOffset;
				Update(mCurrentPixelWidthMeters);
			}
		}

		public bool IsShowing()
		{
			return Visibility == ViewStates.Visible;
		}

		public void Show()
		{
			if (!IsShowing())
			{
				Visibility = ViewStates.Visible;
			}
		}

		public void Hide()
		{
			Visibility = ViewStates.Invisible;
		}

		public void Update(double aPixelWidthMeters)
		{
			if (IsShowing())
			{
				// Zero or negative widths leave the previous bitmap, position and stored width
				// unchanged.
				if (aPixelWidthMeters <= 0)
                    return;

				mCurrentPixelWidthMeters = aPixelWidthMeters;

				Rectangle2Dd lViewportBoundsMap = CoordinateMapper.GetViewportBounds();

				// Aims for a bar about a quarter of the viewport width, e.g. a width of 1000 gives
				// 250 pixels before rounding.
				int lTargetWidthPixels = (int)(0.25 * lViewportBoundsMap.Width());

				string lText = "???";

				if (Core.Map.Configuration.MapViewLinearUnits == LinearUnits.Feet)
				{
					double lTargetWidthInFeet = MeasureUtils.ConvertDistanceFromMeters(aPixelWidthMeters * lTargetWidthPixels, DistUnit.Feet);

					bool lUseMiles = false;

					// Above one mile the value is converted to miles, e.g. 8000 ft becomes about
					// 1.52 mi, which then rounds down to 1 mi.
					if (lTargetWidthInFeet > 5280.0)
                    {
						lTargetWidthInFeet /= 5280.0;

						lUseMiles = true;
					}

					double lTargetWidthLog = Math.Log10(lTargetWidthInFeet);

					int lTargetWidthLogWhole = (int)lTargetWidthLog;

					// The int cast truncates toward zero, so negative logs are stepped down one to
					// get the floor: 0.3 has log -0.52, cast 0, giving -1 and a decade of 0.1.
					if (lTargetWidthLog < 0)
                    {
                        lTargetWidthLogWhole -= 1;
                    }

					// Leading digit of the value within its decade; the branches below round it
					// down to 1, 2 or 5.
					int lCoef = (int)(lTargetWidthInFeet / Math.Pow(10, lTargetWidthLogWhole));

					if (lCoef >= 5)
					{
						lTargetWidthInFeet = 5 * Math.Pow(10, lTargetWidthLogWhole);
					}
					else if (lCoef >= 2)
                    {
                        lTargetWidthInFeet = 2 * Math.Pow(10, lTargetWidthLogWhole);
                    }
                    else
                    {
                        lTargetWidthInFeet = Math.Pow(10, lTargetWidthLogWhole);
                    }

					// Pixel width in the same unit the rounded length now uses, so the division
					// gives the bar length in pixels.
					double lRealWidth = MeasureUtils.ConvertDistanceFromMeters(aPixelWidthMeters, lUseMiles ? DistUnit.Miles : DistUnit.Feet);
					
					lTargetWidthPixels = (int)(lTargetWidthInFeet / lRealWidth);

					lText = string.Format("{0} {1}", lTargetWidthInFeet, lUseMiles ? "mi" : "ft");
                }
                else
                {
                    // With 0.5 m per pixel and 250 target pixels this is 125 m; log 2.10 gives
                    // decade 100 and coefficient 1, so the bar becomes 100 m drawn over 200
                    // pixels.
                    double lTargetWidthMeters = aPixelWidthMeters * lTargetWidthPixels;

                    double lTargetWidthLog = Math.Log10(lTargetWidthMeters);

                    int lTargetWidthLogWhole = (int)lTargetWidthLog;

                    if (lTargetWidthLog < 0)
                        lTargetWidthLogWhole -= 1;

					int lCoef = (int)(lTargetWidthMeters / Math.Pow(10, lTargetWidthLogWhole));

					if (lCoef >= 5)
					{
						lTargetWidthMeters = 5 * Math.Pow(10, lTargetWidthLogWhole);
					}
					else if (lCoef >= 2)
					{
						lTargetWidthMeters = 2 * Math.Pow(10, lTargetWidthLogWhole);
					}
					else
					{
						lTargetWidthMeters = Math.Pow(10, lTargetWidthLogWhole);
					}

					lTargetWidthPixels = (int)(lTargetWidthMeters / aPixelWidthMeters);

					if (lTargetWidthMeters > 0)
                    {
                        // Lengths of 1000 m or more are shown in kilometers, e.g. 2000 becomes "2
                        // km".
                        lText = string.Format(lTargetWidthMeters < 1000 ? "{0} m" : "{0} km", lTargetWidthMeters < 1000 ? lTargetWidthMeters : lTargetWidthMeters / 1000);
                    }
					
                }

				// Scratch context used only to measure the label.
				GraphicsContextAndroid lContext = new GraphicsContextAndroid(32, 32);

				Size2Di lTextSize = lContext.GetTextExtent(lText);

				const int lBarHeightInset = 10;

				// Text.

				int lTopPad = 10;
				const int lTextBarPad = 5;
				int lLeftPad = 10;
				int lLeftBarPad = 10;
				const int lBottomBarPad = 5;
				int lRightBarPad = 10;
				int lRightPad = 10;
				const int lBottomPad = 10;

				int lTextWidth = lTextSize.Width;
				int lTextHeight = lTextSize.Height;

				int lLeftWidth = lTargetWidthPixels;

				// The bitmap is as wide as the wider of the padded label and the padded bar; the
				// pads are then recomputed so both are centered, with any odd pixel going to the
				// right.
				int lWidth = Math.Max(lLeftPad + lTextWidth + lRightPad, lLeftBarPad + lLeftWidth + lRightBarPad);
				int lHeight = lTopPad + lTextHeight + lTextBarPad + lBottomBarPad + lBarHeightInset + lBottomPad;

				lLeftPad = (lWidth - lTextWidth) / 2;
				lRightPad = lWidth - lTextWidth - lLeftPad;

				lLeftBarPad = (lWidth - lLeftWidth) / 2;
				lRightBarPad = lWidth - lLeftWidth - lLeftBarPad;

				{
					GraphicsContextAndroid clContext = new GraphicsContextAndroid(lWidth, lHeight);  // Context.

					clContext.SelectPen(new IGraphicsContext.Pen(IGraphicsContext.Pen.PenStyle.PS_SOLID, 1, new Core.Color(0, 0, 0)));

					clContext.TextOut(lLeftPad, lTextHeight + lTopPad, lText, 0);

					int lRectLeft = lLeftBarPad;
					int lRectRight = lLeftBarPad + lLeftWidth;

					int lRectTop = lTopPad + lTextHeight + lTextBarPad + lBottomBarPad;
					int lRectBottom = lTopPad + lTextHeight + lTextBarPad + lBottomBarPad + lBarHeightInset;

					// The bar is a horizontal line with end ticks dropping lBarHeightInset pixels
					// below it.
					clContext.MoveTo(lRectLeft, lRectTop);
					clContext.LineTo(lRectRight, lRectTop);

					clContext.MoveTo(lRectLeft, lRectTop);
					clContext.LineTo(lRectLeft, lRectBottom);

					clContext.MoveTo(lRectRight, lRectTop);
					clContext.LineTo(lRectRight, lRectBottom);

					Bitmap lMapBitmap = clContext.ToAndroidGraphicsBitmap();

					SetImageBitmap(lMapBitmap);
				}

				// Figure out a screen location for the bitmap.

				RelativeLayout lDisplayView = (RelativeLayout)MainActivity.Instance.FindViewById(Resource.Id.layout_container);
				int lViewWidth = lDisplayView.Width;
				int lViewHeight = lDisplayView.Height;

				int lToolbarHeight = MainActivity.Instance.FindViewById(Resource.Id.toolbar).Height;

				// A MeasureSpec of 0 is UNSPECIFIED, so the view reports its natural size for the
				// new bitmap and background.
				Measure(0, 0);

				int lThisWidth = MeasuredWidth;
				int lThisHeight = MeasuredHeight;
				
				switch (mLocation)
				{
					case ViewLocation.TopLeft:
						SetX(mLabelMargin);
						// Top positions start below the toolbar, and mVertOffset moves the view
						// further down.
						SetY(lToolbarHeight + mLabelMargin + mVertOffset);
						break;
					case ViewLocation.TopCenter:
						SetX((lViewWidth - lThisWidth) / 2);
						SetY(lToolbarHeight + mLabelMargin + mVertOffset);
						break;
					case ViewLocation.TopRight:
						SetX(lViewWidth - lThisWidth - mLabelMargin);
						SetY(lToolbarHeight + mLabelMargin + mVertOffset);
						break;
					case ViewLocation.BottomLeft:
						SetX(mLabelMargin);
						// Bottom positions also subtract the toolbar height, and mVertOffset moves
						// the view further up.
						SetY(lViewHeight - lThisHeight - lToolbarHeight - mLabelMargin - mVertOffset);
						break;
					case ViewLocation.BottomCenter:
						SetX((lViewWidth - lThisWidth) / 2);
						SetY(lViewHeight - lThisHeight - lToolbarHeight - mLabelMargin - mVertOffset);
						break;
					case ViewLocation.BottomRight:
						SetX(lViewWidth - lThisWidth - mLabelMargin);
						SetY(lViewHeight - lThisHeight - lToolbarHeight - mLabelMargin - mVertOffset);
						break;
					default:
						exc.Assert(false);
						break;
				}
			}
		}

	}
}

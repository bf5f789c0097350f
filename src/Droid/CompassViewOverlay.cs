/*
 * Shows a compass needle over the map area, rotated against the device heading and pinned to one
 * of six positions along its top or bottom edge. It starts hidden. Show makes it visible and calls
 * Update. While it is visible, each Update places the view again, but it only rebuilds the rotated
 * bitmap when the heading has moved at least 5 degrees since the last rebuild.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Hardware.Display;

using WelvaZo.Core;
using static WelvaZo.Core.Configuration;
using Math = System.Math;
using Bitmap = Android.Graphics.Bitmap;

namespace WelvaZo.Droid
{
    public class CompassViewOverlay : ImageView
    {
        public CompassViewOverlay(ViewLocation aLocation)
            : base(MainActivity.Instance)
        {
            //    Hide by default
            this.Visibility = ViewStates.Invisible;

            mLocation = aLocation;
            mLastHeadingDeg = 0;

            Bitmap originalImage = BitmapFactory.DecodeResource(MainActivity.Instance.Resources, Resource.Drawable.compass_needle);

            // The half-size copy is the unrotated base for every rotation, so repeated updates
            // never rotate an already rotated image.
            mImage = Bitmap.CreateScaledBitmap (originalImage, originalImage.Width / 2, originalImage.Height / 2, false);
            SetImageBitmap(mImage);
        }

        public ViewLocation GetLocation()
        {
            return mLocation;
        }

        /// <summary>
        /// Update gets the last heading, so the threshold check fails and only the placement
        /// changes.
        /// </summary>
        public void SetLocation(ViewLocation aLocation)
        {
            if (aLocation != mLocation)
            {
                mLocation = aLocation;

                Update(mLastHeadingDeg);
            }
        }

        public bool IsShowing()
        {
            return (this.Visibility == ViewStates.Visible);
        }

        /// <summary>
        /// Update(0.0) rebuilds the needle at heading 0 only if the last heading differs from 0 by
        /// at least 5; either way it places the view.
        /// </summary>
        public void Show()
        {
            if (!IsShowing())
            {
                this.Visibility = ViewStates.Visible;

                //    Position correctly if necessary
                Update(0.0);
            }
        }

        public void Hide()
        {
            this.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// While hidden, nothing happens, and mLastHeadingDeg is not updated either.
        /// </summary>
        public void Update(double aHeadingDeg)
        {
            if (IsShowing())
            {
                const int MIN_HEADING_CHANGE = 5;
                // Headings are truncated to int and not wrapped, e.g. last 10 and new 14.9 differ
                // by 4, so nothing is rebuilt, while 359 against 2 differs by 357 and triggers a
                // rebuild.
                if (Math.Abs(((int)aHeadingDeg) - mLastHeadingDeg) >= MIN_HEADING_CHANGE)
                {
                    //    Correct the heading so that it is correct relative 
                    //    to the angle the device is being held
                    float correctedHeadingDeg = (float)(aHeadingDeg + GetDeviceOrientationHeadingCorrection());

                    //    Create a new bitmap with the appropriate rotated heading
                    float rotationDeg = 360.0f - correctedHeadingDeg; //    rotate opposite heading
                    // A rotation by a non-right angle makes CreateBitmap return a larger bounding
                    // bitmap, which changes the measured size used below.
                    Matrix m = new Matrix();
                    m.PostRotate (rotationDeg);

                    Bitmap newImage = Bitmap.CreateBitmap(mImage, 0, 0, mImage.Width, mImage.Height, m, true);
                    SetImageBitmap(newImage);

                    // Stores the uncorrected heading, which is the value the next threshold check
                    // compares against.
                    mLastHeadingDeg = (int)aHeadingDeg;
                }

                //    Find where we need to position our image view. Base on confinenment to the map view
                View mapFrame = MainActivity.Instance.FindViewById<RelativeLayout>(Resource.Id.main_map_area);
                int parentWidth = mapFrame.Width;
                int parentHeight = mapFrame.Height;

                // Measuring with zero specs gives the natural size of the currently shown,
                // possibly rotated, bitmap.
                Measure(0, 0);
                int imageWidth = MeasuredWidth;
                int imageHeight = MeasuredHeight;

                //    Need to compensate for the rotation because the needle image doesn't always
                //    fill the image view width/height
                int imageRotationOffsetX = (mImage.Width - imageWidth) / 2;
                // These offsets are negative when the rotated bitmap is larger, e.g. base 100 and
                // rotated size 141 give -20, which cancels the 20 margin so the needle itself
                // stays near the margin.
                int imageRotationOffsetY = (mImage.Height - imageHeight) / 2;

                switch (mLocation)
                {
                    case ViewLocation.TopLeft:

                        SetX(mMargin + imageRotationOffsetX);
                        SetY(mMargin + imageRotationOffsetY);
                        break;

                    case ViewLocation.TopCenter:

                        // Centered positions ignore the X offset and use integer halving.
                        SetX((float)((parentWidth - imageWidth) / 2));
                        SetY(mMargin + imageRotationOffsetY);
                        break;

                    case ViewLocation.TopRight:

                        SetX(parentWidth - imageWidth - mMargin - imageRotationOffsetX);
                        SetY(mMargin + imageRotationOffsetY);
                        break;

                    case ViewLocation.BottomLeft:

                        SetX(mMargin + imageRotationOffsetX);
                        SetY(parentHeight - imageHeight - mMargin - imageRotationOffsetY);
                        break;

                    case ViewLocation.BottomCenter:

                        SetX((float)((parentWidth - imageWidth) / 2));
                        SetY(parentHeight - imageHeight - mMargin - imageRotationOffsetY);
                        break;

                    case ViewLocation.BottomRight:

                        SetX(parentWidth - imageWidth - mMargin - imageRotationOffsetX);
                        SetY(parentHeight - imageHeight - mMargin - imageRotationOffsetY);
                        break;

                    // Any other ViewLocation trips the assert and leaves the position unchanged.
                    default:

                        exc.Assert(false);
                        break;
                }
            }
        }

        //    Get how much we need to correct for the current orientation of the device
        double GetDeviceOrientationHeadingCorrection()
        {
            // Returns zero, so the corrected heading equals the raw heading.
            return 0.0;
        }

        ViewLocation mLocation;
        Bitmap mImage;
        /// <summary>
        /// Truncated heading of the last rebuilt bitmap, compared against by the 5-degree
        /// threshold.
        /// </summary>
        int mLastHeadingDeg;
        /// <summary>
        /// Distance in pixels from the map area's edges for non-centered axes.
        /// </summary>
        readonly float mMargin = 20.0f;
    }
}

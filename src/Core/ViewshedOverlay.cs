using System;
using System.Drawing;
using System.Linq;
using System.Text;

namespace WelvaZo.Core
{
    /// <summary>
    /// Raster layer of 256 by 256 pixels with one bit per pixel, marking terrain seen from a center
    /// point within a radius and an angular sweep.
    /// </summary>
    public class ViewshedOverlay : RasterOverlay
    {
        /// <summary>
        /// Angles are in radians with a default sweep of a full circle, and the radius uses the
        /// same units as the great circle distance.
        /// </summary>
        public class Parameters
        {
            public Parameters()
            {
                mCenterPoint = new Point2Dd(0.0, 0.0);
                mRadius = 0.0;
                mStartAngle = 0.0;
                mSweepAngle = MathUtils.DegToRad(360.0);
                mTransmitterHeight = 0;
                mShowHiddenPoints = false;
                mColor = Color.Red;
            }

            public Point2Dd mCenterPoint;
            public double mRadius;
            public double mStartAngle;
            public double mSweepAngle;
            public float mTransmitterHeight;
            public float mReceiverHeight;
            public bool mShowHiddenPoints;
            public Color mColor;
        }

        private readonly RasterOverlayList mVerticalLayers;
        private readonly Parameters mParams;
        private readonly SmartBitMask mBitMask;
        private int mImageWidth;
        private int mImageHeight;
        private bool mIsLoadCanceled;

        public ViewshedOverlay(RasterOverlayList aVerticalLayers, Parameters aParams) : base("")
        {
            mVerticalLayers = aVerticalLayers;
            mParams = aParams;
            mBitMask = new SmartBitMask();
            mImageWidth = 0;
            mImageHeight = 0;
            mIsLoadCanceled = false;
        }

        public override bool IsEmpty()
        {
            if (GetImageWidth() > 0 && GetImageHeight() > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Retrieve the width of the overlay in pixels
        /// </summary>
        /// <returns>width in pixels</returns>
        public override int GetImageWidth()
        {
            return mImageWidth;
        }

        /// <summary>
        /// Retrieve the height of the overly in pixels
        /// </summary>
        /// <returns>height in pixels</returns>
        public override int GetImageHeight()
        {
            return mImageHeight;
        }

        /// <summary>
        /// The projection must be set before CalculateBoundingRect, which expands the center by the
        /// radius in that projection.
        /// </summary>
        public override bool Load()
        {
            bool retVal = false;
            Projection projGlobal = CoordinateTransforms.GlobalProjection;

            SetNativeProjection(projGlobal);

            CalculateBoundingRect();

            String sViewshedDesc = GetUniqueDescription();
            SetDescription(sViewshedDesc);

            // Determing end angle by adding start and sweep angles.
            // Wrap it so it stays within 0 -> 2*PI.
            double sweepEnd = mParams.mStartAngle + mParams.mSweepAngle;

            if (sweepEnd > 2 * Math.PI)
            {
                sweepEnd -= 2 * Math.PI;
            }

            // Add viewshed mimage to overylay
            mImageWidth = 256;
            mImageHeight = 256;
            mBitMask.Allocate(mImageHeight, mImageWidth);

                Rectangle2Dd boundsRect = this.GetNativeBoundingRect();

                double pixelWidth = boundsRect.Width() / (double)mImageWidth;
                double pixelHeight = boundsRect.Height() / (double)mImageHeight;

                double centerLatDeg = mParams.mCenterPoint.Y;
                double centerLonDeg = mParams.mCenterPoint.X;

                if (!projGlobal.ProjectPointToLatLon(ref centerLonDeg, ref centerLatDeg))
                {
                    exc.LogMessage(Configuration.LogLevel.Error, "Could not project center point to Lat/Lon", "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\ViewshedOverlay.cs", "Load", 126);
                    return false;
                }

                // The viewshed can take a while to calculate,
                // so create a progress meter.

                IProgressReporter progressMeter = Map.Instance.CreateProgressReporter();

                progressMeter.SetTitle(Localization.GetString("core_calculating_viewshed"));
                progressMeter.SetRange(0, mImageHeight);

                try
                {
                    // Starts half a pixel above the top edge, so the first decrement lands on the
                    // center of row 0.
                    double southMostPosNat = boundsRect.Top + pixelHeight / 2;

                    for (int rowIdx = 0; rowIdx < mImageHeight; rowIdx++)
                    {
                        southMostPosNat -= pixelHeight;

                        if (progressMeter.IsCancelRequested())
                        {
                            throw (new Core.GmmCanceledEvent());
                        }
                        progressMeter.SetProgress(rowIdx);

                        // Starts half a pixel left of the left edge, so the first increment lands
                        // on the center of column 0.
                        double westMostPosNat = boundsRect.Left - pixelWidth / 2;

                        for (int colIdx = 0; colIdx < mImageWidth; colIdx++)
                        {
                            westMostPosNat += pixelWidth;

                            double latDeg = southMostPosNat;
                            double lonDeg = westMostPosNat;
                            if (projGlobal.ProjectPointToLatLon(ref lonDeg, ref latDeg))
                            {
                                // Check to see that the azimuth of the translation between the center point
                                // and the point we're processing falls into the given angle range

                                if (mParams.mSweepAngle < 2 * Math.PI)
                                {
                                    // The sweep doesn't go around every angle, so check
                                    // to see if this angle is in the given range.

                                    Point2Dd ptCenter = mParams.mCenterPoint;
                                    Point2Dd ptNext = new Point2Dd(westMostPosNat, southMostPosNat);

                                    double testBearing = CoordinateTransforms.CalculateBearing(ptCenter, ptNext, projGlobal,
                                                                                        CoordinateTransforms.BearingSense.Default);

                                    // A wrapped arc excludes only the bearings strictly between
                                    // its end and its start.
                                    if (sweepEnd < mParams.mStartAngle)
                                    {
                                        // The sweep goes from some angle in the quadrant
                                        // 3 to 4 through 0 (in the 1 or 2 quadrant).

                                        if (testBearing < mParams.mStartAngle && testBearing > sweepEnd)
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (testBearing < mParams.mStartAngle || testBearing > sweepEnd)
                                        {
                                            continue;
                                        }
                                    }
                                }

                                double distFromCenter = CoordinateTransforms.CalculateGreatCircleDistance(centerLatDeg, centerLonDeg,
                                                                                                          latDeg, lonDeg, false, true);

                                // Check to see that thismpoint falls within our radius

                                if (distFromCenter <= mParams.mRadius)
                                {
                                    // See if this point is visible from our vantage.
                                    bool isVisible = IsPixelVisible(rowIdx, colIdx, distFromCenter);

                                    // Sets the bit for visible pixels normally, or for hidden
                                    // pixels when mShowHiddenPoints is on.
                                    if (isVisible && !mParams.mShowHiddenPoints ||
                                        !isVisible && mParams.mShowHiddenPoints)
                                    {
                                        mBitMask.SetMaskBit(rowIdx, colIdx, true);
                                    }
                                }
                            }
                        }
                    }
                    // A cancel skips CompleteLoad, so retVal stays false and CreateViewshedLayer
                    // unloads the layer.
                    retVal = CompleteLoad();
                }
                catch (GmmCanceledEvent)
                {
                    // The load was canceled, so clean up everything and return with an error

                    mIsLoadCanceled = true;
                }
                catch (Exception ex)
                {
                    exc.ReportException(ex, "", "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\ViewshedOverlay.cs", "Load", 232);
                }
                progressMeter.Close();
            return retVal;
        }

        public override void Unload()
        {
            // free the memory

            mBitMask.Free();
            mImageWidth = 0;
            mImageHeight = 0;

            base.Unload();
        }

        /// <summary>
        /// Fetch the drawing color of the pixel located at a given row and column position
        /// </summary>
        /// <param name="aRow">vertical position of the pixel: may by floating point</param>
        /// <param name="aCol">horizontal position of the pixel: may by floating point</param>
        /// <returns>Requested color</returns>
        public override Color GetRowColColor(int aRow, int aCol)
        {
            exc.Assert(false, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\ViewshedOverlay.cs", "GetRowColColor", 255);
            return Color.Black;
        }

        /// <summary>
        /// Out-of-range or unallocated pixels return false. Pixels inside the image return true,
        /// transparent unless their bit is set.
        /// </summary>
        public override bool GetRowColColor(int aRow, int aCol, out Color aColor)
        {
            aColor = Color.Transparent;

            if (!mBitMask.IsAllocated())
            {
                return false;
            }

            if (aRow < 0 || aRow >= mImageHeight)
            {
                return false;
            }

            if (aCol < 0 || aCol >= mImageWidth)
            {
                return false;
            }

            if (mBitMask.IsMaskBitSet(aRow, aCol))
            {
                aColor = mParams.mColor;
            }
            return true;
        }

        /// <summary>
        /// Bounds that are already set are kept; only empty bounds are rebuilt from the center and
        /// radius.
        /// </summary>
        public override void CalculateBoundingRect()
        {
            Rectangle2Dd boundsRect = GetNativeBoundingRect();

            if (!boundsRect.IsEmpty())
            {
                return;
            }

            boundsRect.SetPoints(mParams.mCenterPoint, mParams.mCenterPoint);

            // Expand by the radius

            boundsRect = MeasureUtils.ExpandRectangle(boundsRect, mParams.mRadius, GetNativeProjection(), true);
            SetNativeBoundingRect(boundsRect);
        }

        // Static methods

        public static ViewshedOverlay CreateViewshedLayer(RasterOverlayList aVerticalLayers, Parameters aParams, ref bool aIsCanceled)
        {
            aIsCanceled = false;
            ViewshedOverlay viewshedOverlay = new ViewshedOverlay(aVerticalLayers, aParams);
            if (viewshedOverlay.Load())
            {
                viewshedOverlay.SetTranslucency(256);
                return viewshedOverlay;
            }

            // Abnormal termination

            aIsCanceled = viewshedOverlay.mIsLoadCanceled;        // see if cancel button was pressed
            viewshedOverlay.Unload();       // delete the viewshed layer e.g. free memory in bit mask and image info
            viewshedOverlay = null;        // delete the overlay
            return null;
        }

        /// <summary>
        /// Determine whether a pixel can be seen from the center point
        /// </summary>
        /// <param name="aRow">current row number of the point to be tested</param>
        /// <param name="aCol">current column number of the pixel to be tested</param>
        /// <param name="aDistFromCenter">the radial distance between the viewpoint and the pixel being tested; uses great circle</param>
        /// <returns>true if the pixel is visible</returns>
        private bool IsPixelVisible(int aRow, int aCol, double aDistFromCenter)
        {
            int dy = aRow - mImageHeight / 2;
            // The two extra steps keep steps minus one at least 1, so the divisions below never
            // divide by zero.
            int steps = MeasureUtils.FastHypotenuse(aCol - mImageWidth / 2, dy) + 2;

            // check for viewing to our own point

            if (steps < 2)
            {
                return true;
            }

            // calc the step size for each increment step along each axis

            double xStepNat = ((double)mImageWidth / 2 - aCol) / (double)(steps - 1);
            double yStepNat = ((double)mImageHeight / 2 - aRow) / (double)(steps - 1);

            // Adds steps until neither axis moves more than one pixel per step, so no pixel along
            // the path is skipped.
            while (Math.Abs(xStepNat) > 1 || Math.Abs(yStepNat) > 1)
            {
                steps++;
                xStepNat = ((double)mImageWidth / 2 - aCol) / (double)(steps - 1);
                yStepNat = ((double)mImageHeight / 2 - aRow) / (double)(steps - 1);
            }

            float elevAtCenter = 0;
            if (!ExportUtils.GetElevation(this.mVerticalLayers, mParams.mCenterPoint.X, mParams.mCenterPoint.Y, ref elevAtCenter))
            {
                return false;
            }

            float transHeight = mParams.mTransmitterHeight + elevAtCenter;

            float selectedPointElev = 0;
            if (!GetInterpolatedElevation((double)aRow, (double)aCol, ref selectedPointElev))
            {
                return false;
            }

            float recHeight = mParams.mReceiverHeight + selectedPointElev;
            float deltaHeight = transHeight - recHeight;

            double distFromCenterStep = aDistFromCenter / (steps - 1);

            // Go along the path toward the center point, and check elevation (max) along the way

            double incRow = aRow;
            double incCol = aCol;
            double distFromCenter = 0.0;
            uint failedLookups = 0;

            for (int stepIdx = 0; stepIdx < steps; stepIdx++)
            {
                incRow += yStepNat;
                incCol += xStepNat;
                distFromCenter += distFromCenterStep;

                if (stepIdx + 1 == steps)
                {
                    // Don't trust last position

                    incRow = (double)mImageHeight / 2;
                    incCol = (double)mImageWidth / 2;
                    distFromCenter = aDistFromCenter;
                }

                // Just in case we're slightly off
                distFromCenter = Math.Min(distFromCenter, aDistFromCenter);

                // Sight-line height goes linearly from recHeight at the pixel toward transHeight at
                // the center, matching the sampled position. For example with 11 steps, step 4 sits halfway.
                float expectedTestElev = recHeight + deltaHeight * Math.Min(stepIdx + 1, steps - 1) / (steps - 1);

                float testPointElev = 0;
                if (GetInterpolatedElevation(incRow, incCol, ref testPointElev))
                {
                    if (testPointElev > expectedTestElev)
                    {
                        // This pixel is definitely not visible

                        return false;
                    }
                }
                else
                {
                    failedLookups++;
                }

            }

            // Failed lookups up to a tenth of the steps are tolerated. With 30 steps, integer
            // division allows 3, and a fourth marks the pixel hidden.
            if (failedLookups > steps / 10)
            {
                return false;
            }
            return true;
        }

        /// <param name="aRow">current row number of the point to be tested</param>
        /// <param name="aCol">current column number of the pixel to be tested</param>
        /// <param name="aElev">the interpolated elevation at the position</param>
        /// <returns>true if an elevation was found</returns>
        private bool GetInterpolatedElevation(double aRow, double aCol, ref float aElev)
        {
            // row column to global projection

            double globalX = aCol;
            double globalY = aRow;

            RowColToNativeProjection(ref globalX, ref globalY);

            if (!ProjectNativeToGlobal(ref globalX, ref globalY, false))
            {
                return false;
            }

            if ( !ExportUtils.GetElevation(this.mVerticalLayers, globalX, globalY, ref aElev))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gives "Viewshed", then "Viewshed(2)", "Viewshed(3)" and so on until the name is not used
        /// by another overlay.
        /// </summary>
        private String GetUniqueDescription()
        {
            String sViewshedDesc = "Viewshed";

            String sAppendedViewshedDesc = sViewshedDesc;

            UInt32 iAnnotateNumber = 1;
            Map map = Map.Instance;

            while (map.HasOverlayDescription(sAppendedViewshedDesc))
            {
                sAppendedViewshedDesc = String.Format("{0}({1})", sViewshedDesc, ++iAnnotateNumber);
            }
            return sAppendedViewshedDesc;
        }
    }
}

using System;

namespace WelvaZo.Core
{
    /// <summary>
    /// CoordinateMapper represents a two-dimensional coordinate transform layer.  You use it to
    /// transform coordinates from your data's stored coordinate space to and from
    /// the current view on the map.  In mathematical terms, it maps from world to view and vice-versa.
    ///
    /// Set the world bounds to the bounding rectangle of your data and then use MapToViewport to map from the world
    /// to the current view on the map including panning and zooming.  Use MapToWorld to perform the
    /// reverse mapping from viewport coordinates to world coordinates, such as for editing (e.g. digitizing).
    /// </summary>
    public class CoordinateMapper
    {
        /// <summary>
        /// Constructors, notice that we set the maintain aspect ratio
        /// to true by default, this is important so you can simply just set your
        /// bounds and then transform points without needing to worry about maintaining
        /// the aspect ratio.
        /// </summary>
        public CoordinateMapper()
        {
            // Reset does not touch the aspect flag, so the constructor sets it here.
            Reset();
            mMaintainAspectRatio = true;
        }

        /// <summary>
        /// Reset the coordinate mapper, clears bounds and resets transform.
        /// Bounds must be then set before calling any mapping functions.
        /// </summary>
        public void Reset()
        {
            // Zero-sized bounds make Recalculate return early, so the transform stays all zero
            // until both sets of bounds are set.
            mWorldBounds = new Rectangle2Dd(0, 0, 0, 0);
            mViewportBounds = new Rectangle2Dd(0, 0, 0, 0);

            // reset transform
            mA = 0;
            mB = 0;
            mC = 0;
            mD = 0;
        }

        /// <summary>
        /// Set rectangular world bounds that will be visible in current view
        /// automatically maintaining aspect ratio and recalculating transform.
        /// </summary>
        /// <param name="aBounds">New rectangular boundary for display</param>
        public void SetWorldBounds(Rectangle2Dd aBounds)
        {
            mWorldBounds = aBounds;

            // Setting world bounds with aspect kept can widen or heighten the stored bounds, so
            // GetWorldBounds may not return what was passed in.
            Recalculate();
        }

        /// <summary>
        /// Get user specified rectangular world bounds displayed.
        /// </summary>
        /// <returns>Rectangular boundary for world bounds</returns>
        public Rectangle2Dd GetWorldBounds()
        {
            return mWorldBounds;
        }

        /// <summary>
        /// Set user specified rectangular viewport bounds (view area)
        /// automatically maintaining aspect ratio and recalculating transform.
        /// </summary>
        /// <param name="aBounds">New rectangular boundary for display area</param>
        public void SetViewportBounds(Rectangle2Dd aBounds)
        {
            mViewportBounds = aBounds;

            Recalculate();
        }

        /// <summary>
        /// Get user specified rectangular viewport bounds displayed.
        /// </summary>
        /// <returns>Rectangular boundary for viewport bounds</returns>
        public Rectangle2Dd GetViewportBounds()
        {
            return mViewportBounds;
        }

        /// <summary>
        /// Set user specified boolean flag if aspect ratio is to be maintained during
        /// zoom processing.
        /// </summary>
        ///
        /// <param name="aMaintainAspect">user specified flag for maintaining aspect ratio(true/false)</param>
        public void SetMaintainAspectRatio(bool aMaintainAspect)
        {
            mMaintainAspectRatio = aMaintainAspect;

            Recalculate();
        }

        /// <summary>
        /// Get user specified boolean flag if aspect ratio is to be maintained during
        /// zoom processing.
        ///
        /// </summary>
        ///
        /// <returns>user specified flag for maintaining aspect ratio(true/false)</returns>
        public bool GetMaintainAspectRatio()
        {
            return mMaintainAspectRatio;
        }

        /// <summary>
        /// Convert user point in world bounds (feature coords) to screen
        /// bounds (screen pixel coords).  Conversion is performed on
        /// passed in parameter.
        /// </summary>
        ///
        /// <param name="aPoint">User point in world (or feature) coordinates to be converted</param>
        public void MapToViewport(ref Point2Dd aPoint)
        {
            // The X and Y scales are separate; mA and mC come from Recalculate. Until bounds are
            // set, every point maps to 0,0.
            aPoint.X = mA * aPoint.X + mC;
            aPoint.Y = mB * aPoint.Y + mD;
        }

        /// <summary>
        /// Convert user coordinates in world bounds (feature coords) to screen
        /// bounds (screen pixel coords).  Conversion is performed on
        /// passed in parameter.
        /// </summary>
        ///
        /// <param name="aX">User's x coord in world coordinates to be converted</param>
        /// <param name="aY">User's y coord in world coordinates to be converted</param>
        public void MapToViewport(ref double aX, ref double aY)
        {
            aX = mA * aX + mC;
            aY = mB * aY + mD;
        }

        /// <summary>
        /// Convert user rect in world bounds (feature coords) to screen
        /// bounds (screen pixel coords).  Conversion is performed on
        /// passed in parameter.
        /// </summary>
        ///
        /// <param name="aRect">User points in world coordinates to be converted into rect in viewport.</param>
        public void MapToViewport(ref Rectangle2Dd aRect)
        {
            // The rectangle's corners are mapped on their own, so a negative scale would leave
            // LowerLeft above or to the right of UpperRight.
            Point2Dd aTopLeft = aRect.LowerLeft;
            Point2Dd aBottomRight = aRect.UpperRight;

            MapToViewport(ref aTopLeft);
            MapToViewport(ref aBottomRight);

            aRect.LowerLeft = aTopLeft;
            aRect.UpperRight = aBottomRight;
        }

        /// <summary>
        /// Convert user points in world bounds (feature coords) to screen
        /// bounds (screen pixel coords).  Conversion is performed on
        /// passed in parameter.
        /// </summary>
        ///
        /// <param name="aPoints">List of user points in world coordinates to be converted.</param>
        /// <param name="aViewportPoints">List receiving the converted points in viewport coordinates.</param>
        public void MapToViewport(PolyPoint aPoints, PointList2Di aViewportPoints)
        {
            foreach (Point2Dd pt in aPoints)
            {
                double dAppendX = pt.X, dAppendY = pt.Y;

                MapToViewport(ref dAppendX, ref dAppendY);
                // Truncation toward zero, matching GetScreenPoints in MeasureController.
                Point2Di appendPt = new Point2Di((int)dAppendX, (int)dAppendY);

                aViewportPoints.Add(appendPt);
            }
        }

        /// <summary>
        /// Convert user point in screen bounds (screen pixel coords) to
        /// world bounds (feature coords).  Conversion is performed on
        /// passed in parameter.
        /// </summary>
        ///
        /// <param name="aPoint">User point in viewport coords to be converted into world coordinates.</param>
        public void MapToWorld(ref Point2Dd aPoint)
        {
            // This does not use mA to mD but recomputes from the bounds, so it inverts
            // MapToViewport only while the bounds are unchanged since Recalculate.
            double vw = mViewportBounds.Width();        //width of viewport on screen in device coordinates
            double vh = mViewportBounds.Height();       //height of viewport on screen in device coordinates
            double vl = mViewportBounds.Left;           //left edge of viewport in device coordinates
            double vb = mViewportBounds.Bottom;         //bottom edge of viewport in device coordinates
            double wl = mWorldBounds.Left;              //left edge of world bounds coordinate space
            double wb = mWorldBounds.Bottom;            //bottom edge of world bounds cooridnate space

            double x;

            // A zero-width viewport would divide by zero, so X falls back to the world centre.
            if (vw != 0.0)
            {
                //compute translation of the x coords
                x = (aPoint.X - vl) * (mWorldBounds.Width() / vw) + wl;
            }
            else
            {
                // The same fallback is used for a zero-height viewport below.
                x = mWorldBounds.Center().X;
            }

            double y;

            if (vh != 0.0)
            {
                //compute translation of the y coords
                y = (aPoint.Y - vb) * (mWorldBounds.Height() / vh) + wb;
            }
            else
            {
                y = mWorldBounds.Center().Y;
            }

            aPoint.SetXY(x, y);
        }

        /// <summary>
        /// Convert user rect in screen bounds (screen pixel coords) to
        /// world bounds (feature coords).  Conversion is performed on
        /// passed in parameter.
        /// </summary>
        ///
        /// <param name="aRect">User rect in viewport coords to be converted into world coordinates.</param>
        public void MapToWorld(ref Rectangle2Dd aRect)
        {
            Point2Dd aTopLeft = aRect.LowerLeft;
            Point2Dd aBottomRight = aRect.UpperRight;

            MapToWorld(ref aTopLeft);
            MapToWorld(ref aBottomRight);

            aRect.LowerLeft = aTopLeft;
            aRect.UpperRight = aBottomRight;
        }

        /// <summary>
        /// Zoom centered relative to current viewport center by specified zoom
        /// factor.
        /// </summary>
        ///
        /// <param name="aFactor">Specified zoom factor, if zoom factor is 1, the scale of the world bounds is not changed.</param>
        public void ZoomBy(double aFactor)
        {
            // A factor of 0 would mean an infinite scale, so the bounds stay as they are; above 1
            // shrinks the world bounds, which zooms in. For example 2 halves the width.
            if (aFactor != 0)
            {
                mWorldBounds.Scale(1.0 / aFactor, 1.0 / aFactor);
            }

            Recalculate();
        }

        /// <summary>
        /// Zoom centered on the specified world coordinates by specified zoom
        /// factor.
        /// </summary>
        ///
        /// <param name="aFactor">Specified zoom factor, if zoom factor is 1, the scale of the world bounds is not changed.</param>
        /// <param name="aNewCenter"> specified new center point of the world bounds</param>
        public void ZoomTo(double aFactor, Point2Dd aNewCenter)
        {
            // Zooming first and then panning puts the zoomed bounds exactly on aNewCenter.
            ZoomBy(aFactor);

            Pan(aNewCenter);
        }

        /// <summary>
        /// Pan the center of the world bounds to the point specified.
        /// </summary>
        ///
        /// <param name="aNewCenter"> specified new center of the world bounds</param>
        public void Pan(Point2Dd aNewCenter)
        {
            // Only the bounds move; their size stays the same, so the zoom level is kept.
            Point2Dd currentCenter = mWorldBounds.Center();

            //translate the world bounds by the difference betwen currentCenter and aNewCenter
            mWorldBounds.Translate(aNewCenter.X - currentCenter.X, aNewCenter.Y - currentCenter.Y);

            Recalculate();
        }

        /// <summary>
        /// Recalculate transform anytime bounds is changed
        /// </summary>
        private void Recalculate()
        {
            //get width and height of the world
            double w = mWorldBounds.Width();
            double h = mWorldBounds.Height();

            //get width and height of the viewport
            double vw = mViewportBounds.Width();
            double vh = mViewportBounds.Height();

            // check if the world  and viewports height or width are 0 (unset), if so, return
            if (w == 0 || h == 0 || vw == 0 || vh == 0)
            {
                // The early return leaves the previous mA to mD in place.
                return;
            }

            // maintain the world bounds aspect ratio
            if (mMaintainAspectRatio)
            {
                // Abs keeps the comparison valid for bounds with a negative width or height.
                double viewAspect = Math.Abs(vw / vh);
                double worldAspect = Math.Abs(w / h);

                // The world bounds are only ever inflated, never shrunk, to match the view shape,
                // so all requested data stays visible. For example a 100x100 world in a 200x100
                // view grows to 200x100.
                if (viewAspect > worldAspect)
                {
                    double newWidth = h * viewAspect;
                    //inflate rect in X direction only
                    mWorldBounds.InflateRect((newWidth - w) / 2, 0);
                    // w and h are read again because the scale below must use the inflated bounds.
                    w = mWorldBounds.Width();
                }
                else
                {
                    double newHeight = w / viewAspect;
                    //inflate rect in Y direction ony
                    mWorldBounds.InflateRect(0, (newHeight - h) / 2);
                    h = mWorldBounds.Height();
                }
            }

            //these values are used when converting to/from screen coords
            mA = vw / w;
            mB = vh / h;
            mC = (-mWorldBounds.Left * vw / w + mViewportBounds.Left);
            // The Y scale is anchored at the Bottom edges, matching the inverse in MapToWorld.
            mD = (-mWorldBounds.Bottom * vh / h + mViewportBounds.Bottom);
        }

        // transform values used for translating world bounds to viewport bounds and vice versa

        private Rectangle2Dd mWorldBounds;

        private Rectangle2Dd mViewportBounds;

        private bool mMaintainAspectRatio;

        private double mA;
        private double mB;
        private double mC;
        private double mD;
    }
}

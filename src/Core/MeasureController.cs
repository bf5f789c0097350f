namespace WelvaZo.Core
{
    /// <summary>
    /// The MeasureController class manages measurement of features in the Map.
    /// The controller lets you tap each vertex of a polygon or polyline to create
    /// a multi-point measurement, and calculates the total measurement.  The tool currently
    /// only calculates distances/lengths.
    /// 
    /// This demonstrates how to have total control over the user interaction and how to draw
    /// temporary feedback, but doesn't properly handle projections or units, and also doesn't
    /// actually add the measured object to the map, which are the things you'll usually want
    /// to do in a real measure tool and would have to add manually as additional logic is needed.
    /// </summary>
    public class MeasureController : Controller
    {
        /// <summary>
        /// mPoints must be allocated before StartMeasurement runs, since StartMeasurement clears it.
        /// </summary>
        public MeasureController()
        {
            mPoints = new PolyPoint();
            StartMeasurement();
        }

        /// <summary>
        /// Gets the length of the last segment measured by the controller in meters
        /// </summary>
        public double GetSegmentLength()
        {
            return mSegmentLength;
        }

        /// <summary>
        /// Gets the total length of all the vertices measured by the controller in meters
        /// </summary>
        public double GetTotalLength()
        {
            return mTotalLength;
        }

        /// <summary>
        /// Gets the number of vertices currently being measured
        /// </summary>
        public int GetNumberVertices()
        {
            // A stopped measurement reports zero vertices even though its points stay in mPoints
            // until the next tap restarts it.
            return mState == State.Measuring ? mPoints.Count : 0;
        }

        /// <summary>
        /// Called to finish the current measurement and stop making more measurements
        /// </summary>
        public void CompleteMeasurement()
        {
            // Only the state changes here; the points and lengths are kept, so PostDraw still
            // draws the finished line until a new tap clears it.
            StopMeasurement();
        }

        /// <summary>
        /// Called to remove the last vertex added to the measurement
        /// </summary>
        public void UndoVertex()
        {
            // Does nothing when there are no vertices, and undo works whether or not the
            // measurement has been stopped.
            RemoveVertex();
        }

        /// <summary>
        /// Called when this controller is attached to the Map in use
        /// <para/>
        /// Override Activate() and Deactivate() to manage any resources
        /// this controller  must manage while it is attached
        /// </summary>
        public override void Activate()
        {
            // Each activation begins with an empty measurement in the Measuring state.
            StartMeasurement();

            base.Activate();
        }

        /// <summary>
        /// Called when this controller is detached from the Map.  This can occur when
        /// you call Map.PopController() if this is the current controller, or when another
        /// controller is set current through Map.PushController().
        /// <para/>
        /// Override Activate() and Deactivate() to manage any resources
        /// this controller  must manage while it is attached
        /// </summary>
        public override void Deactivate()
        {
            // Deactivation also clears the points and lengths, so nothing from this session is
            // drawn or reported after the controller is detached.
            StartMeasurement();

            base.Deactivate();
        }

        /// <summary>
        /// Called if user taps once on map, this is normally used to select or draw a
        /// feature by setting it as selected or dragging it to a new location.  Override
        /// the method to handle this event based on the controller's use.  Note that this
        /// coordinate is in viewport coordinates, you may need to convert to world
        /// coordinates and to feature coordinates for making changes to features
        /// through the Map's CoordinateMapper.
        /// </summary>
        /// <param name="aScreenPos">The screen x/y coordinates in pixels of the
        /// center of the clicked area.  Generally a coordinate will be provided for the
        /// center of a rectangle slightly larger than the exact number of pixels
        /// clicked on.</param>
        public override void OnSingleTap(Point2Di aScreenPos)
        {
            // make sure our measurment is started
            if (mState == State.Stopped)
                StartMeasurement();

            // add the new point at the end of the measurement
            AddVertex(aScreenPos);
        }

        /// <summary>
        /// Called if user double-taps on map, this is normally used to complete a selection or
        /// drawing a feature.  Override the method to handle this event based on the
        /// controller's use.  Note that this
        /// coordinate is in viewport coordinates, you may need to convert to world
        /// coordinates and to feature coordinates for making changes to features
        /// through the Map's CoordinateMapper.
        /// </summary>
        /// <param name="aScreenPos">The screen x/y coordinates in pixels of the
        /// center of the clicked area.  Generally a coordinate will be provided for the
        /// center of a rectangle slightly larger than the exact number of pixels
        /// clicked on.</param>
        public override void OnDoubleTap(Point2Di aScreenPos)
        {
            // for ending the current measurement
            CompleteMeasurement();
        }

        /// <summary>
        /// Called automatically after views on the map have been rendered (or generally after the map
        /// has been drawn completely).  Override this method to draw additional user-specific
        /// indicators on the map with the supplied IGraphicsContext.  Typically this method is
        /// used to draw feedback
        /// on a selection rectangle, or to draw dragging feedback on a feature.  This method is
        /// fairly low-level, but the UI system can be used to simplify drawing operations.  Remember that
        /// the view will not update to match drawing sizes or position until the map
        /// is refreshed again.
        /// </summary>
        /// <param name="aGC">The IGraphicsContext which is used to draw</param>
        public override void PostDraw(IGraphicsContext aGC)
        {
            DrawPendingLine(aGC);
        }

        // Start the current measurment
        private void StartMeasurement()
        {
            mState = State.Measuring;
            mPoints.Clear();

            // initialize the lengths to 0
            mSegmentLength = 0;
            mTotalLength = 0;
        }


        // Stop measuring and finish this measurment, any future taps will continue a new measurment
        private void StopMeasurement()
        {
            mState = State.Stopped;
        }

        // add a new vertex to the current measurement at the given screen position
        private void AddVertex(Point2Di aScreenPos)
        {
            // convert the passed point in screen coordinates to world coordinates
            Point2Dd aPoint = new Point2Dd(aScreenPos.X, aScreenPos.Y);
            // Points are stored in world coordinates so the measured line stays on the same map
            // location after the view pans or zooms.
            Map.CoordinateMapper.MapToWorld(ref aPoint);

            // add the new point to our list
            mPoints.Add(aPoint);

            // make sure to update the total measurement
            UpdateMeasurement();
        }

        // remove the last vertex from the current measurement
        private void RemoveVertex()
        {
            // Guards against RemoveAt(-1) on an empty list.
            if (!mPoints.IsEmpty())
            {
                mPoints.RemoveAt(mPoints.Count - 1);
                UpdateMeasurement();
            }
        }

        /// <summary>
        /// Rebuilds both lengths from scratch, so adding or removing a vertex can never leave a
        /// running total out of step with mPoints.
        /// </summary>
        private void UpdateMeasurement()
        {
            // just recalcuate the entire measurment
            double aSegmentLength = 0;
            double aTotalLength = 0;
            // The loop starts at 1 because each segment needs a previous point; with 0 or 1 points
            // both lengths stay 0.
            for (int i = 1; i < mPoints.Count; i++)
            {
                // calculate the length from the previous to the current point
                aSegmentLength = MeasureUtils.CalcDistance(mPoints[i - 1],
                    mPoints[i], /* do not use the user-specified projection */ false);
                // A failed distance of -1 is left out of the total, but it can still end up in
                // mSegmentLength if the failed segment is the last one.
                if (aSegmentLength != -1) // handle failure to calculate
                    aTotalLength += aSegmentLength;
            }

            // store measurment of the last segment for showing
            // in the UI - as the distance to travel from the last point to
            // the user's last touch
            mSegmentLength = aSegmentLength;

            // store the measurement overall in meters
            mTotalLength = aTotalLength;
        }

        // a convenience function to draw the polyline being measured with markers on each vertex
        private void DrawPendingLine(IGraphicsContext aGC)
        {
            // get the points to draw on-screen in viewport coords
            PointList2Di aPolyLine = GetScreenPoints();
            // A single vertex has no line yet, so it is drawn as a marker; an empty list draws
            // nothing.
            if (aPolyLine.Count == 1) // just draw a big dot for a single point
            {
                IconFactory.DrawSymbol(aGC, aPolyLine[0], PointSymbolType.DotYellow);
            }
            else if (aPolyLine.Count > 1)
            {
                // Draw the polyline twice, once as a thicker yellow line and once as a thinner black
                // one
                UIFactory.Pen aPen =
                    new UIFactory.Pen(UIFactory.Pen.PenStyle.SolidLine, 3, Color.Yellow);
                // The wide yellow pass goes first so the thin black pass lands on top of it, which
                // gives an outlined line.
                aGC.SelectPen(aPen);
                // false leaves the polyline open, so the last vertex is not joined back to the
                // first.
                aGC.PolyLine(aPolyLine, false);

                aPen = new UIFactory.Pen(UIFactory.Pen.PenStyle.SolidLine, 1, Color.Black);
                aGC.SelectPen(aPen);
                aGC.PolyLine(aPolyLine, false);
            }
        }

        // a convenience function to convert the world (or user projection) points in
        // mPoints to viewport (screen) coords, as we need to draw them as viewport coords
        private PointList2Di GetScreenPoints()
        {
            // make room for the end result
            PointList2Di aPolyLine = new PointList2Di();
            // Screen points are rebuilt on every draw from world coordinates, so they follow the
            // current pan and zoom.
            for (int i = 0; i < mPoints.Count; i++)
            {
                Point2Dd aPoint = new Point2Dd(mPoints[i].X, mPoints[i].Y);
                Map.CoordinateMapper.MapToViewport(ref aPoint);
                // The cast truncates toward zero; for example 12.9 becomes 12, not 13.
                Point2Di aScreenPoint = new Point2Di((int)aPoint.X, (int)aPoint.Y);
                aPolyLine.Add(aScreenPoint);
            }

            return aPolyLine;
        }

        /**********************************
         * Private Fields and Enumerations
         **********************************/

        private enum State
        {
            Measuring, // currently measuring, the next tap will add a vertex
            Stopped    // finished with the current measurment, so the next tap will start a new one
        }

        /// <summary>
        /// This default is overwritten straight away, because the constructor calls
        /// StartMeasurement.
        /// </summary>
        private State mState = State.Measuring; // the current measurment state
        private PolyPoint mPoints;              // the list of measured points in world coords

        // values measured so far
        private double mSegmentLength; // length in meters from last point to last touch
        /// <summary>
        /// Because UpdateMeasurement sums every segment, this total includes the last segment.
        /// </summary>
        private double mTotalLength;   // total measurement in meters, including mSegmentLength
    }
}

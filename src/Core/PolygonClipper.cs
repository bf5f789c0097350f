using System;
using System.Collections.Generic;

namespace WelvaZo.Core
{
    /// <summary>
    /// Clips polylines against one polygon with optional islands. Only the first ring of the clip
    /// polygon feeds the PolyBoolean area; every later ring becomes its own child PolygonClipper,
    /// and a point counts as inside only when it is inside the outer ring and outside every island.
    /// </summary>
    public class PolygonClipper
    {
        #region Constants
        // any intersection point with an OK value that is more than this
        // percentage of the way down the line means that the line has
        // a meaningful section inside the clip polygon
        const double MinOkThreshold = 0.3;

        // tolerance when finding intersection of nearly parallel lines
        const double CollinearEpsilon = 5.0;

        // contour flag marking an exterior (outer) ring
        const uint ExteriorFlag = 256;
        #endregion

        #region Private Members
        private AreaVertices mClippingPolygonAreaVertices;
        private Rectangle2Dd mClippingPolygonBounds;
        private PolyBoolean.POLYAREA mClippingPolygonPolyArea;
        private RectangleList2Dd mBoundingBoxes;
        private RectangleList2Dd mInscribedRects;
        private PolygonClipperList mIslandClippers;
        #endregion

        #region Nested Classes and Enums
        public class ClippedLine
        {
            public double mMuStart;
            public double mMuEnd;
            public PolyPoint mLine;
            public ElevList mElevList;

            public ClippedLine()
            {
                mMuStart = 0.0;
                mMuEnd = 1.0;
                mLine = new PolyPoint();
                mElevList = new ElevList();
            }
        };

        public class ClippedLineList : ListEx<ClippedLine>
        {
            #region --- Constructor(s) / Destructor ---
            public ClippedLineList()
            { }

            public ClippedLineList(int aCapacity) : base(aCapacity)
            { }
            #endregion
        };
		
        private class PolygonClipperList : ListEx<PolygonClipper>
        {
            #region --- Constructor(s) / Destructor ---
            public PolygonClipperList()
            { }

            public PolygonClipperList(int aCapacity) : base(aCapacity)
            { }
            #endregion
        };

        public enum ClipPolyReturnCode
        {
            NoIntersection,
            InvalidClipPolygon,
            InvalidPolygon,
            ClippingError,
            Enclosed,
            OK
        };

        private struct ClippedLineSegment
        { 
            public double mMuStart;
            public double mMuEnd;
            public Point2Dd mPosStart;
            public Point2Dd mPosEnd;
            public double mElevStart;
            public double mElevEnd;
        };

        private class LinePos
        {
            public double X;
            public double Y;
            public double Z;
            public double mu;

            public LinePos()
            {
                X = 0.0;
                Y = 0.0;
                Z = 0.0;
                mu = 0.0;
            }

            public static bool operator <(LinePos aLeft, LinePos aRight)
            {
                return aLeft.mu < aRight.mu;
            }

            public static bool operator >(LinePos aLeft, LinePos aRight)
            {
                return aLeft.mu > aRight.mu;
            }

            public Point2Dd MakeCPosition()
            {
                return new Point2Dd(X, Y);
            }
        };

        private class LinePosList : ListEx<LinePos>
        {
            #region --- Constructor(s) / Destructor ---
            public LinePosList()
            { }

            public LinePosList(int aCapacity) : base(aCapacity)
            { }
            #endregion
        };

        private class ClippedLineSegmentList : ListEx<ClippedLineSegment>
        {
            #region --- Constructor(s) / Destructor ---
            public ClippedLineSegmentList()
            { }

            public ClippedLineSegmentList(int aCapacity) : base(aCapacity)
            { }
            #endregion
        };

        private enum IntersectionReturnCode
        {
            OK,
            Coincident,
            NoIntersection
        };
        #endregion

        #region --- Constructor(s) / Destructor ---
        public PolygonClipper()
        {
            mClippingPolygonAreaVertices = new AreaVertices();
            mClippingPolygonBounds = new Rectangle2Dd();
            mClippingPolygonPolyArea = null;
            mBoundingBoxes = new RectangleList2Dd();
            mInscribedRects = new RectangleList2Dd();
            mIslandClippers = new PolygonClipperList();
        }
        #endregion

        public bool SetClippingPolygon(AreaVertices aClipPoly)
        {
            Reset();	// Reset the object to start from scratch
			
            // create an AreaVertices of just the outer vertex list so that we don't continue into subsequent intervior islands
            mClippingPolygonAreaVertices.Clear();
            // Duplicate vertices and empty islands are dropped and a closing vertex equal to the
            // first is removed, so ring 0 is the outer boundary and indices 1 and up are islands.
            RemoveDuplicates(aClipPoly, ref mClippingPolygonAreaVertices, true); // will remove empty island entries
			
            AreaVertices areaVerticesOuter = new AreaVertices();
            if (!mClippingPolygonAreaVertices.IsEmpty())
            {
                // Only the outer ring goes to BuildPolygon, so the PolyBoolean area always holds
                // one contour; ClipLine asserts this and islands are handled through
                // mIslandClippers instead.
                areaVerticesOuter.Add(mClippingPolygonAreaVertices.First());
                mClippingPolygonBounds = mClippingPolygonAreaVertices.First().CalculateBoundingRect();
            }
			
            // build the polygon union
            mClippingPolygonPolyArea = BuildPolygon(areaVerticesOuter);

            // A null area means the outer ring was empty, had fewer than three points or collapsed
            // in PolyBoolean; IsClippingPolygonSet then reports false and no island clippers are
            // built.
            if (mClippingPolygonPolyArea == null)
                return false;  // failure
			
            exc.Assert(mIslandClippers.IsEmpty());
            for (int islandPartIndex=1; islandPartIndex<mClippingPolygonAreaVertices.Count; ++islandPartIndex)
            {
                PolygonClipper islandClipper = new PolygonClipper();
                // Each island gets a full clipper of its own, so PointInPoly on it runs the same
                // bounds and contour tests. An island that collapses is left out, and the area it
                // covered then counts as inside.
                islandClipper.SetClippingPolygon(mClippingPolygonAreaVertices[islandPartIndex]);
				
                if (islandClipper.IsClippingPolygonSet())
                    mIslandClippers.Add(islandClipper);
			}
			
            // determine whether clipping polygon is rectangular
            bool  lRectangular = false;
            Rectangle2Dd polyBox = mClippingPolygonAreaVertices.First().CalculateBoundingRect();
            // The inscribed-rect shortcut is used only for a hole-free outer ring that is
            // rectangular and contains its own bounding box as a polygon, so the box and the
            // polygon cover the same area.
            if (mIslandClippers.IsEmpty() && mClippingPolygonAreaVertices.First().GetPointList().IsRectangular(null, 0)
                && mClippingPolygonAreaVertices.First().GetPointList().ContainsPolygon(new PolyPoint(polyBox, false)))
            {
                lRectangular = true;
            }
			
            if (mClippingPolygonPolyArea != null)
            {
                // calculate the bounding box list
                if (lRectangular)
                {
                    // the inscribed rect is simpler than most, so handle it more quickly with less processing overhead
                    mInscribedRects.Add(polyBox);
                    // Adding the box to both lists lets IsBoxInClipPoly return Enclosed for a line
                    // whose bounds lie inside it and lets PointInPoly return true without the
                    // contour test.
                    mBoundingBoxes.Add(polyBox);
                }
                else
                {
                    mBoundingBoxes.Add(polyBox);
                }
            }

            return true;  // return success
        }
	
        public static bool FindInteriorPoint(FeatureArea aArea, ref Point2Dd aPos, bool aUseGlobalCoords = false)
        {
            // Pulls the area's rings, in global or local coordinates, and searches them for a
            // point inside the area.
            return FindInteriorPoint(aArea.GetAreaVertices(aUseGlobalCoords, true, false, true, true), ref aPos);
        }
	
        /// <summary>
        /// Tries a horizontal and then a vertical line through the centre of the outer ring's
        /// bounding box and returns the midpoint of the longest clipped piece. Returns false when
        /// the area is empty, the polygon cannot be built or neither line crosses it.
        /// </summary>
        public static bool FindInteriorPoint(AreaVertices aAreaVertices, ref Point2Dd aPos)
        {
            if (aAreaVertices.IsEmpty() || aAreaVertices.First().Count() < 3)
            {
                // for a single point, just return the first point's center
                //   for a line or degenerate polygon just return the center of the bounding box
                if (!aAreaVertices.IsEmpty() && !aAreaVertices.First().IsEmpty())
                {
                    // With fewer than three outer points there is no area, so the centre of the
                    // bounding box is used. For a single point that is the point itself; for two
                    // points it is their midpoint.
                    aPos = aAreaVertices.First().CalculateBoundingRect().Center();
                    return true;
                }
                return false;
            }
			
            // use brute force to try to find a good interior point
            // we simplify by using a horizontal and a vertical line
            // through the polygon center and finding the longest segment
            // that stays within the polygon
		
            // build the polygon
            PolygonClipper lPolyClipper = new PolygonClipper();
            lPolyClipper.SetClippingPolygon(aAreaVertices);
            
            // if the polygon is degenerate there is no interior point
            if (!lPolyClipper.IsClippingPolygonSet())
            {
                lPolyClipper.Reset();
                return false;
            }
		
            Rectangle2Dd polyBounds = aAreaVertices.First().CalculateBoundingRect();
		
            // create the horizontal line
            PolyPoint horizLine = new PolyPoint();
            double polyCenterY = (polyBounds.Bottom+polyBounds.Top) / 2.0;
            // The lines reach one unit past the bounding box on each side, so the ends start
            // outside the polygon and a polygon edge on the box border still yields a crossing.
            Point2Dd horizLineStart = new Point2Dd(polyBounds.Left-1.0, polyCenterY);
            Point2Dd horizLineEnd = new Point2Dd(polyBounds.Right+1.0, polyCenterY);
            horizLine.Add(horizLineStart);
            horizLine.Add(horizLineEnd);
		
            // create the vertical line
            PolyPoint vertLine = new PolyPoint();
            double polyCenterX = (polyBounds.Left+polyBounds.Right) / 2.0;
            Point2Dd vertLineStart = new Point2Dd(polyCenterX, polyBounds.Bottom-1.0);
            Point2Dd vertLineEnd = new Point2Dd(polyCenterX, polyBounds.Top+1.0);
            vertLine.Add(vertLineStart);
            vertLine.Add(vertLineEnd);
		
            // build the clip line list from these two lines
            PolyPointList clipLineList = new PolyPointList();
            clipLineList.Add(horizLine);
            clipLineList.Add(vertLine);
		
            double maxFracInPoly = 0.0;
            double curFracInPoly = 0.0;
            PolyPoint clippedLine = new PolyPoint();
		
            // clip the lines and see how much of the line is in the polygon
            for (int clipLineInd = 0; clipLineInd < clipLineList.Count && maxFracInPoly < MinOkThreshold; ++clipLineInd)
            {
                ClippedLineList clippedLines = new ClippedLineList();
                ClipPolyReturnCode ret = lPolyClipper.ClipLine(clipLineList[clipLineInd], ref clippedLines);
			
                // check whether this line is inside the polygon at all
                if (ret == ClipPolyReturnCode.OK || ret == ClipPolyReturnCode.Enclosed)
                {
                    // see how much of the clip line is in the clip polygon
                    for (int clippedLineInd = 0; clippedLineInd < clippedLines.Count; ++clippedLineInd)
                    {
                        // mu runs from 0 to 1 along the whole line, so the mu span is the fraction
                        // of the line inside the polygon. mMuStart 0.2 and mMuEnd 0.7 gives 0.5,
                        // which beats the 0.3 threshold.
                        curFracInPoly = clippedLines[clippedLineInd].mMuEnd - clippedLines[clippedLineInd].mMuStart;
                     
                        if (curFracInPoly > maxFracInPoly)
                        {
                            // if more than a certain fraction of the line is in the polygon
                            // keep it and stop searching
                            maxFracInPoly = curFracInPoly;
                            clippedLine = clippedLines[clippedLineInd].mLine;
						
                            if (maxFracInPoly > MinOkThreshold)
                                break;
                        }
                    }
                }
            }
		
            lPolyClipper.Reset();
            if (maxFracInPoly > 0.0)
            {
                // return the center of the leg with the greatest length inside the polygon
                aPos.Y = (clippedLine.First().Y+clippedLine.Last().Y) / 2.0;
                aPos.X = (clippedLine.First().X+clippedLine.Last().X) / 2.0;
                return true;
            }
		
            return false;
        }

        public bool SetClippingPolygon(VertexList aClipPoly)
        {
            return SetClippingPolygon(aClipPoly.GetPointList());
        }

        public bool SetClippingPolygon(PolyPoint aClipPoly)
        {
            Reset();

            if (!aClipPoly.IsValidAreaGeometry(null, false))
                return false;

            AreaVertices areaVertices = new AreaVertices();
            VertexList verts = new VertexList(aClipPoly);
            areaVertices.Add(verts);
            return SetClippingPolygon(areaVertices);
        }
	
        public bool IsClippingPolygonSet()
        {
            return mClippingPolygonPolyArea != null;
        }

        /// <summary>
        /// Adds the parts of aLine inside the polygon to aClippedLines as ClippedLine entries, each
        /// with its mu range along the whole line. Returns Enclosed when one part spans mu 0 to 1
        /// and NoIntersection when nothing is inside. The line needs at least two points.
        /// </summary>
        public ClipPolyReturnCode ClipLine(PolyPoint aLine, ref ClippedLineList aClippedLines)
        {
            exc.Assert(aLine.Count >= 2);
            if (mClippingPolygonPolyArea == null)
            {
                return ClipPolyReturnCode.InvalidClipPolygon;
            }

            exc.Assert(mClippingPolygonPolyArea.contours.next == null);   // only allow one contour for the clip poly

            // check line bounds against bounding boxes and interior rects
            Rectangle2Dd lineBnds = aLine.CalculateBoundingRect();
            // The bounding box test is cheap. Enclosed means the line's box lies inside an
            // inscribed rectangle, so the whole line is returned unchanged. NoIntersection means
            // the box misses every bounding box, so the line cannot touch the polygon.
            ClipPolyReturnCode ret = IsBoxInClipPoly(lineBnds);

            if (ret == ClipPolyReturnCode.Enclosed)
            {
                ClippedLine lClippedLine = new ClippedLine();
                lClippedLine.mMuStart = 0.0;
                lClippedLine.mMuEnd = 1.0;
                // Here the caller's own line object is stored in the result rather than a copy.
                lClippedLine.mLine = aLine;
                aClippedLines.Add(lClippedLine);
                return ClipPolyReturnCode.Enclosed;
            }
            else if (ret == ClipPolyReturnCode.NoIntersection)
            {
                return ClipPolyReturnCode.NoIntersection;
            }
        
            // determine the positions of the points on the path as a fraction of the length of the entire line.  This defines a
            //   "mu" axis for the subsequent intersection operations.
            LinePosList segmentPositions = new LinePosList();
            // Each vertex gets a mu of 0 to 1 along the line. The per-segment mu values found
            // below are local to one segment (0 at its start, 1 at its end) and are mapped back
            // onto this axis through Mu1 and Mu2.
            FindSegmentPositions(aLine, segmentPositions);

            // create a stack for segmentPolygons
            ClippedLineSegmentList segmentPolygons = new ClippedLineSegmentList();
            for (int i = 1; i < segmentPositions.Count; ++i)
            {
                // clip line segments to polygon

                // Get current line segment
                double X1 = segmentPositions[i - 1].X,
                        Y1 = segmentPositions[i - 1].Y,
                        Z1 = segmentPositions[i - 1].Z,
                        X2 = segmentPositions[i].X,
                        Y2 = segmentPositions[i].Y,
                        Z2 = segmentPositions[i].Z,
                        Mu1 = segmentPositions[i - 1].mu,
                        Mu2 = segmentPositions[i].mu,
                        diffX = X2 - X1,
                        diffY = Y2 - Y1,
                        diffZ = Z2 - Z1;
                // A zero-length segment is skipped; it would have nothing to intersect and would
                // divide by zero in FindIntersection.
                if (diffX == 0.0 && diffY == 0.0)
                    continue;

                LinePosList intersectionPositions = new LinePosList();

                // search for all intersections of this line segment with poly perimeter
                for (int sortPass = 0; sortPass < mClippingPolygonAreaVertices.Count; ++sortPass)
                {
                    // If inner poly, use it as the clip polygon
                    PolyPoint vertices = mClippingPolygonAreaVertices[sortPass].GetPointList();

                    // sanity
                    if (vertices.Count < 3)
                    {
                        // Only an island can be degenerate, because BuildPolygon rejects an outer
                        // ring with fewer than three points.
                        exc.Assert(sortPass != 0);
                        continue;
                    }

                    // Starting at the last vertex makes the first edge tested the closing edge
                    // from the last vertex back to the first, so the rings are treated as closed
                    // even though the repeated endpoint was removed.
                    double lastX = vertices.Last().X,
                            lastY = vertices.Last().Y,
                            curX = 0.0,
                            curY = 0.0;
                    IntersectionReturnCode iReturn = IntersectionReturnCode.NoIntersection;
                    double intX = 0.0,
                            intY = 0.0,
                            intMu = 0.0;

                    for (int line = 0; line < vertices.Count; line++)
                    {
                        // Get line from inner poly
                        vertices[line].GetXY(ref curX, ref curY);

                        // Find intersections with poly perimeter
                        LinePos pos = new LinePos();
                        // Passing 0.0 as the angle tolerance turns off the near-parallel test, so
                        // only exactly collinear edges with a zero denominator come back as
                        // Coincident.
                        iReturn = FindIntersection(X1, Y1, X2, Y2, lastX, lastY, curX, curY,
                            ref pos.X, ref pos.Y, ref pos.mu, ref intX, ref intY, ref intMu, 0.0);

                        if (iReturn != IntersectionReturnCode.NoIntersection)
                        {
                            // calculate elevation assuming linear relationship in 2d and no change or discontinuities in elevation
                            // a better way would be to find intersections and elevations separately then project the elevation onto the
                            // "mu" axis separately, then join that with the projection of the 2-d intersections
                            pos.Z = Z1 + pos.mu * diffZ;
                            intersectionPositions.Add(pos);
                            if (iReturn == IntersectionReturnCode.Coincident)
                            {
                                // A collinear overlap adds both ends of the shared stretch, so the
                                // piece of segment lying along the edge is bounded on both sides
                                // and its midpoint can be tested.
                                LinePos endPos = new LinePos();
                                endPos.X = intX;
                                endPos.Y = intY;
                                endPos.mu = intMu;
                                endPos.Z = Z1 + endPos.mu * diffZ;
                                intersectionPositions.Add(endPos);
                            }
                        }

                        // next loop
                        lastX = curX;
                        lastY = curY;
                    }
                }

                {
                    // Add the end of the accurate line to the end if the list of intersections so the whole line will be processed
                    LinePos start = new LinePos();
                    // The segment's own ends are added at mu 0 and 1, so the pieces before the
                    // first crossing and after the last are also tested.
                    start.X = X1;
                    start.Y = Y1;
                    start.Z = Z1;
                    start.mu = 0.0;
                    intersectionPositions.Add(start);
                    LinePos end = new LinePos();
                    end.X = X2;
                    end.Y = Y2;
                    end.Z = Z2;
                    end.mu = 1.0;
                    intersectionPositions.Add(end);
                }

                // Now, sort the intersection list becuase intersections could cross
                intersectionPositions.Sort((x, y) => x.mu.CompareTo(y.mu));

                ClippedLineSegment segmentPoly = new ClippedLineSegment();
                for (int line=1; line<intersectionPositions.Count; ++line)
                {
                    LinePos lastLinePos = intersectionPositions[line-1];
                    LinePos linePos = intersectionPositions[line];

                    // Equal mu values come from a crossing at a vertex shared by two edges or from
                    // a crossing at a segment end; the interval would have zero length.
                    if (lastLinePos.mu == linePos.mu)
                        continue;

                    LinePos centerPos = new LinePos();
                    centerPos.X = (lastLinePos.X+linePos.X)/2.0;
                    centerPos.Y = (lastLinePos.Y+linePos.Y)/2.0;
                    centerPos.Z = (lastLinePos.Z+linePos.Z)/2.0;
                    centerPos.mu = (lastLinePos.mu+linePos.mu)/2.0;

                    // Each interval between neighbouring crossings is wholly inside or wholly
                    // outside, so testing its midpoint decides the whole interval. Points on the
                    // boundary count as inside.
                    if (PointInPoly(centerPos.X, centerPos.Y, true))
                    {
                        // determine mu for the start of this section
                        segmentPoly.mMuStart = Mu1 + lastLinePos.mu*(Mu2-Mu1);

                        // determine mu for the end of this section
                        if (linePos.mu < 1.0)
                            segmentPoly.mMuEnd = Mu1 + linePos.mu*(Mu2-Mu1);
                        else
                            segmentPoly.mMuEnd = Mu2;

                        segmentPoly.mPosStart = lastLinePos.MakeCPosition();
                        segmentPoly.mPosEnd = linePos.MakeCPosition();

                        // compute the elevation at these points
                        segmentPoly.mElevStart = lastLinePos.Z;
                        segmentPoly.mElevEnd = linePos.Z;

                        // since we are using an unbounded line repeatedly we need to check the endpoints
                        // when they lie exactly on a polygon perimeter, to ensure that they are properly
                        // put in/out of the polygon.

                        bool insertSegment = true;
                        // The midpoint equals an end only when the interval is too short to move
                        // it in floating point. Then the midpoint test tells nothing and both ends
                        // must also test as inside.
                        if (((centerPos.X == lastLinePos.X) && (centerPos.Y == lastLinePos.Y)) ||
                            ((centerPos.X == linePos.X) && (centerPos.Y == linePos.Y)))
                        {
                            if (!PointInPoly(lastLinePos.X, lastLinePos.Y, true))
                            {
                                insertSegment = false;
                            }
                            else if (!PointInPoly(linePos.X, linePos.Y, true))
                            {
                                insertSegment = false;
                            }
                        }

                        if (insertSegment)
                            segmentPolygons.Add(segmentPoly);
                    }
                }
            }

            // Every interval tested outside the polygon, so nothing is added to aClippedLines.
            if (segmentPolygons.Count == 0)
            {
                return ClipPolyReturnCode.NoIntersection;
            }

            // merge the clipped parts into ClippedLine's if they are
            // joined end to end.
            ClippedLine cline = new ClippedLine();
            // Pieces arrive in order along the line. A piece whose start mu exactly equals the
            // previous end mu is joined to it; any gap starts a new ClippedLine.
            foreach (ClippedLineSegment it in segmentPolygons)
            {
                if (cline.mLine.Count == 0)
                {
                    cline.mMuStart = it.mMuStart;
                    cline.mMuEnd = it.mMuEnd;
                    cline.mLine.Add(it.mPosStart);
                    cline.mLine.Add(it.mPosEnd);
                }
                else if (cline.mMuEnd == it.mMuStart)
                {
                    cline.mMuEnd = it.mMuEnd;
                    cline.mLine.Add(it.mPosEnd);
                }
                else
                {
                    aClippedLines.Add(cline);
                    cline = new ClippedLine();
                    cline.mMuStart = it.mMuStart;
                    cline.mMuEnd = it.mMuEnd;
                    cline.mLine.Add(it.mPosStart);
                    cline.mLine.Add(it.mPosEnd);
                }
            }

            // When the last piece ends on the line's last point its end mu is set to exactly 1, so
            // a fully enclosed line is recognised even if the mu values summed to slightly under
            // 1.
            if (cline.mLine.Last().Equals(aLine.Last()))
            {
                cline.mMuEnd = 1.0;
            }

            aClippedLines.Add(cline);

            // Check to see if entire line is enclosed
            bool enc = false;

            // Enclosed needs exactly one part spanning mu 0 to 1. A line that dips outside and
            // returns gives more parts and is reported as OK.
            if (aClippedLines.Count == 1)
            {
                if (aClippedLines.First().mMuStart == 0.0 &&
                    aClippedLines.First().mMuEnd == 1.0)
                {
                    enc = true;
                }
            }

            if (!enc)
            {
                return ClipPolyReturnCode.OK;
            }

            return ClipPolyReturnCode.Enclosed;
        }

        /// <summary>
        /// Frees the PolyBoolean area and clears the island clippers and rectangle lists, so
        /// SetClippingPolygon can be called again.
        /// </summary>
        public void Reset()
        {
            mIslandClippers.Clear();
        
            if (mClippingPolygonPolyArea != null)
            {
                // delete any existing polygon
                PolyBoolean.poly_Free(mClippingPolygonPolyArea);
                mClippingPolygonPolyArea = null;
                // The stored rings are cleared only along with a built area; if building failed
                // they stay in place until the next SetClippingPolygon clears them.
                mClippingPolygonAreaVertices.Clear();
            }
		
            mBoundingBoxes.Clear();
            mInscribedRects.Clear();
        }

        /// <summary>
        /// Quick classification of a rectangle: Enclosed if an inscribed rectangle contains it,
        /// NoIntersection if it misses every non-empty bounding box, OK if the exact test is still
        /// needed.
        /// </summary>
        public ClipPolyReturnCode IsBoxInClipPoly(Rectangle2Dd aRect)
        {
            // determine whether the supplied Rect falls inside any of the inscribed rectangles or outside all the bounding boxes
            // if all different versions of bounds intersections are consistent this will quickly return whether the line is
            //   touches the polygon - this is a few simple comparisons compared to the potentially expensive forward Area search
		
            // see if the request rect is enclosed by any of the inscribed rects
            for (int boxIndex=0; boxIndex<mInscribedRects.Count; ++boxIndex)
            {
                if (mInscribedRects[boxIndex].Contains(aRect))
                    return ClipPolyReturnCode.Enclosed;	// if one completely encloses the whole rect
                                                        // then it is a degenerate polygon
                                                        // so don't clip
            }
		
            // if not already enclosed see whether the  is inside any of the polygon bounding box regions, if outside them all we can simply return
            for (int boxIndex=0; boxIndex<mBoundingBoxes.Count; ++boxIndex)
            {
                if (mBoundingBoxes[boxIndex].Intersects(aRect))
                    return ClipPolyReturnCode.OK;		// one or more bounding boxes intersects the polygon, so the Rect could be enclosed, so can't just return
            }
		
            if (!mBoundingBoxes.IsEmpty())
            {
                return ClipPolyReturnCode.NoIntersection;
            }

            // With no bounding boxes the quick test cannot decide, so OK sends the caller on to
            // the exact test.
            return ClipPolyReturnCode.OK;
        }
	
        /// <summary>
        /// Gives each vertex a mu from 0 at the first point to 1 at the last. The weights are
        /// segment lengths. For vertices (0,0), (3,4), (3,5) the
        /// lengths are 5 and 1, so the mu values are 0, 5/6 and 1.
        /// </summary>
        private static void FindSegmentPositions(PolyPoint aLine, LinePosList aSegmentPositions)
        {
            int point = 0;
            aSegmentPositions.Clear();
            // Capacity is set to the point count so the list does not grow while being filled.
            aSegmentPositions.Capacity = aLine.Count;

            // Fill in masterList with length of the line between the passed points.
            for (point = 0; point < aLine.Count; point++)
            {
                LinePos pos = new LinePos();
                aLine[point].GetXY(ref pos.X, ref pos.Y);
                pos.mu = 0.0;
                aSegmentPositions.Add(pos);
            }

            // Create temp list to store distance between a pair of points
            // Keep track of total distance in dist
            double dist = 0.0, diffX = 0.0, diffY = 0.0;

            for (point = 1; point < aSegmentPositions.Count; point++)
            {
                // Find distance between points..
                diffX = aSegmentPositions[point].X - aSegmentPositions[point - 1].X;
                diffY = aSegmentPositions[point].Y - aSegmentPositions[point - 1].Y;
                // ... and store it in the list
                aSegmentPositions[point].mu = Math.Sqrt((diffX * diffX) + (diffY * diffY));
                dist += aSegmentPositions[point].mu;
            }

            // Now loop assigning the additive percentage of the total distance to
            // every point, recursing off the previou point..
            for (point = 1; point < aSegmentPositions.Count; point++)
            {
                if (0.0 != dist)
                    aSegmentPositions[point].mu = aSegmentPositions[point].mu / dist;
                else
                    aSegmentPositions[point].mu = 0.0;
                aSegmentPositions[point].mu += aSegmentPositions[point - 1].mu;
            }

            // ..snag the end here
            if (aSegmentPositions.Last().mu < 1.0)
                aSegmentPositions.Last().mu = 1.0;
        }

        /// <summary>
        /// Tests against the outer ring and then against every island. Quick rejects come first:
        /// the outer bounds, then inscribed rectangles for an early true, then the bounding box
        /// list.
        /// </summary>
        private bool PointInPoly(double aX, double aY, bool aCheckPointOnPoly)
        {
            exc.Assert(mClippingPolygonPolyArea != null);

            // make sure the point is within the overall polygon bounds
            if (!mClippingPolygonBounds.IsPointInRect(aX, aY))
                return false;

            // see if fully enclosed by a precalculated inscribing rectangle
            for (int rectIndex=0; rectIndex<mInscribedRects.Count; ++rectIndex)
            {
                if (mInscribedRects[rectIndex].IsPointInRect(aX, aY))
                    return true;
            }
		
            // See if inside any one at least one bounding box
            bool inPolyBounds=false;
            for (int boxIndex=0; boxIndex<mBoundingBoxes.Count && !inPolyBounds; ++boxIndex)
            {
                if (mBoundingBoxes[boxIndex].IsPointInRect(aX, aY))
                    inPolyBounds = true;
            }
             
            // if point not within one of the bounding boxes don't need to do any expensive calculations
            if (!inPolyBounds)
            {
                return false;
            }

            // The bounds check is passed as false because the point has already been tested
            // against the bounding boxes above.
            if (PointInPoly(aX, aY, mClippingPolygonPolyArea.contours, aCheckPointOnPoly, false))
            {
                // if it's inside the outer polygon, make sure it's not inside an island
                for (int islandIndex=0; islandIndex<mIslandClippers.Count; ++islandIndex)
                {
                    // Islands use their own aCheckPointOnPoly setting, so with it true a point on
                    // an island's edge counts as inside the island and is therefore outside the
                    // polygon.
                    if (mIslandClippers[islandIndex].PointInPoly(aX, aY, aCheckPointOnPoly))
                    {
                        // it's inside the island so it's not inside the polygon
                        return false;
                    }
                }

                // if we got here then it's not inside any islands so it is within the polygon
                return true;
            }

            return false;
        }

        #region Private Static Methods
        /// <summary>
        /// Builds a copy of aPoly in aNewPoly; the caller's rings are never changed.
        /// aRemoveDupEndpts drops a closing vertex equal to the first one, since PolyBoolean
        /// contours close themselves.
        /// </summary>
        private static void RemoveDuplicates(AreaVertices aPoly, ref AreaVertices aNewPoly, bool aRemoveDupEndpts=false)
	    {
            // PolyBoolean deals with self-intersections, but not intersections of multiple rings
            // features can have multiple rings 
            aNewPoly = new AreaVertices(aPoly);

            aNewPoly.RemoveDuplicateVertices(0.0);
            aNewPoly.RemoveEmptyIslands(false);
		
           if (aRemoveDupEndpts)
           {
                // this feature is mainly used by implicit segments to close up the polygonal circuit; so we don't duplicate endpoints in these cases
                foreach (VertexList islandPlist in aNewPoly)
                {
                    if (!islandPlist.IsEmpty())
                    {
                        if (islandPlist.First().Equals(islandPlist.Last()))
                            islandPlist.Remove(islandPlist.Count() - 1, 1); 
                    }
                }
            }
	    }

        /// <summary>
        /// Turns the rings into a PolyBoolean area. Ring 0 is the exterior and the rest are holes.
        /// Returns null if a ring has fewer than three vertices or the exterior collapses.
        /// </summary>
        private static PolyBoolean.POLYAREA BuildPolygon(AreaVertices aPolygon)
        {
            PolyBoolean.POLYAREA polygon = PolyBoolean.poly_Create();

            if (polygon == null)
                return null;  // failure

            // convert the TelriRia polygon into a PLINE
            PolyBoolean.PLINE contour = null;

            for (int plistIndex=0; plistIndex< aPolygon.Count; ++plistIndex)
            {
                // A ring here with fewer than three points makes the whole polygon fail, including
                // an island; only an island that shrinks during contour building is allowed to
                // drop out.
                if (aPolygon[plistIndex].Count() < 3)
                {
                    PolyBoolean.poly_Clear(polygon);
                    return null;
                }

                contour = SimplePolyToContour(aPolygon[plistIndex].GetPointList(), (plistIndex==0));

                if (contour != null && contour.Count < (uint)3)
                {
                    PolyBoolean.poly_DelContour(contour);
                    contour = null;

                    // allow island to become degenerate, but polygon exterior can't be degenerate
                    if (plistIndex <= 0)
                    {
                        PolyBoolean.poly_Free(polygon);
                        return null;
                    }
                }
                else
                {
                    PolyBoolean.poly_InclContour(polygon, contour);
                    contour = null;
                }
            }

            PolyBoolean.POLYAREA list = null;

            // to be robust, we call this routine
            PolyBoolean.poly_M_Incl(ref list, polygon);
            return list;
        }

        /// <summary>
        /// Builds a PLINE from the points and sets its orientation: the parent (exterior) must have
        /// ExteriorFlag set after poly_PreContour, islands must not, and contours with the wrong
        /// flag are inverted. An empty point list leaves contour null.
        /// </summary>
        private static PolyBoolean.PLINE SimplePolyToContour(PolyPoint aPoly, bool aParent)
        {
            PolyBoolean.PLINE contour = null;
            PolyBoolean.Vector v = new PolyBoolean.Vector();

            for (int point = 0; point < aPoly.Count; ++point)
            {
                PolyBoolean.vect_init(v, aPoly[point].X, aPoly[point].Y);

                if (contour == null)
                {
                    contour = PolyBoolean.poly_NewContour(v);

                    if (contour == null)
                        return null;  // fail
                }
                else
                {
                    // make sure contour is not still null
                    exc.Assert(contour != null);

                    PolyBoolean.poly_InclVertex(contour.head.prev, PolyBoolean.poly_CreateNode(v));
                }
            }

            PolyBoolean.poly_PreContour(contour, true);

            UInt32 flags = contour.Flags & ExteriorFlag;

            if ((aParent && flags == (uint)0) || (!aParent && flags == ExteriorFlag))
            {
                PolyBoolean.poly_InvContour(contour);

                // inversion doesn't guarantee it changes 
                // orientation so we flag it here
                contour.bReverse = true;
            }

            return contour;
        }

        /// <summary>
        /// Intersects segment 1 (aX1,aY1)-(aX2,aY2) with segment 2 (aX3,aY3)-(aX4,aY4). Every mu
        /// output is measured along segment 1, from 0 to 1. OK fills the first point. Coincident
        /// also fills the second point and mu for the ends of an overlap. aMaxAngleDelta in degrees
        /// turns on near-parallel handling when above zero.
        /// </summary>
        private static IntersectionReturnCode FindIntersection(double aX1, double aY1, double aX2, double aY2,
            double aX3, double aY3, double aX4, double aY4,
            ref double aIntX, ref double aIntY, ref double aIntMu,
            ref double aIntX2, ref double aIntY2, ref double aIntMu2, double aMaxAngleDelta)
        {
            // quick rejection using the X extents of both segments
            double minX1 = 0.0;
            double maxX1 = 0.0;
            double diffX1 = aX2 - aX1;
            double diffX2 = aX4 - aX3;
            if (diffX1 < 0.0)
            {
                minX1 = aX2;
                maxX1 = aX1;
            }
            else
            {
                minX1 = aX1;
                maxX1 = aX2;
            }

            if (diffX2 < 0.0)
            {
                if (maxX1 < aX4 || aX3 < minX1)
                    return IntersectionReturnCode.NoIntersection;
            }
            else if (maxX1 < aX3 || aX4 < minX1)
            {
                return IntersectionReturnCode.NoIntersection;
            }

            // quick rejection using the Y extents of both segments
            double diffY1 = aY2 - aY1;
            double diffY2 = aY4 - aY3;
            double minY1 = 0.0;
            double maxY1 = 0.0;
            if (diffY1 < 0.0)
            {
                minY1 = aY2;
                maxY1 = aY1;
            }
            else
            {
                minY1 = aY1;
                maxY1 = aY2;
            }

            if (diffY2 < 0.0)
            {
                if (maxY1 < aY4 || aY3 < minY1)
                    return IntersectionReturnCode.NoIntersection;
            }
            else if (maxY1 < aY3 || aY4 < minY1)
            {
                return IntersectionReturnCode.NoIntersection;
            }

            // degenerate segments can't intersect
            if ((aX1 == aX2 && aY1 == aY2) || (aX3 == aX4 && aY3 == aY4))
                return IntersectionReturnCode.NoIntersection;

            double numerA = 0.0;
            double denom = 0.0;
            double offsetX = aX1 - aX3;
            double offsetY = aY1 - aY3;
            // These are the usual parametric terms: numerA/denom is the position on segment 1 and
            // numerB/denom the position on segment 2. A zero denom means the segments are
            // parallel.
            numerA = diffX2 * offsetY - diffY2 * offsetX;
            denom = diffY2 * diffX1 - diffX2 * diffY1;

            // check whether the lines are nearly parallel
            bool nearlyParallel = false;
            if (aMaxAngleDelta > 0.0)
            {
                double angle1 = MathUtils.RadToDeg(Math.Atan2(diffY1, diffX1));
                double angle2 = MathUtils.RadToDeg(Math.Atan2(diffY2, diffX2));
                if (angle1 < 0.0)
                    angle1 += 360.0;
                if (angle2 < 0.0)
                    angle2 += 360.0;
                if (angle2 < angle1)
                {
                    double temp = angle1;
                    angle1 = angle2;
                    angle2 = temp;
                }

                double angleDiff = angle2 - angle1;
                exc.Assert(angleDiff >= 0.0);
                if (angleDiff < aMaxAngleDelta || Math.Abs(180.0 - angleDiff) < aMaxAngleDelta || Math.Abs(360.0 - angleDiff) < aMaxAngleDelta)
                    nearlyParallel = true;
            }

            // check whether the intersection lies within both segments
            bool withinSegments = true;
            // Both positions must lie in 0 to 1 without dividing. The sign of denom sets which
            // side numer must fall on, so the test works for either orientation.
            if (denom > 0.0)
            {
                if (numerA < 0.0 || numerA > denom)
                    withinSegments = false;
            }
            else if (numerA > 0.0 || numerA < denom)
            {
                withinSegments = false;
            }

            double numerB = diffX1 * offsetY - diffY1 * offsetX;
            if (denom > 0.0)
            {
                if (numerB < 0.0 || numerB > denom)
                    withinSegments = false;
            }
            else if (numerB > 0.0 || numerB < denom)
            {
                withinSegments = false;
            }

            if (nearlyParallel || 0.0 == aMaxAngleDelta)
            {
                // A zero denom and zero numerA mean the segments lie on one line. The overlap of
                // their bounding boxes gives the shared stretch.
                if (0.0 == numerA && 0.0 == denom)
                {
                    // the lines are coincident, so find the overlapping section
                    Rectangle2Dd rect1 = new Rectangle2Dd(aX1, aY1, aX2, aY2);
                    Rectangle2Dd rect2 = new Rectangle2Dd(aX3, aY3, aX4, aY4);
                    rect1.Normalize();
                    rect2.Normalize();
                    Rectangle2Dd overlap = new Rectangle2Dd();
                    if (!overlap.IntersectRect(rect1, rect2))
                        return IntersectionReturnCode.NoIntersection;

                    double startX = 0.0;
                    double endX = 0.0;
                    double startY = 0.0;
                    double endY = 0.0;
                    overlap.GetPoints(ref startX, ref startY, ref endX, ref endY);

                    // for lines going in opposite X/Y directions swap the Y values
                    if (diffX1 * diffY1 < 0.0)
                    {
                        double temp = startY;
                        startY = endY;
                        endY = temp;
                    }

                    double startMu = 0.0;
                    double endMu = 0.0;
                    // For a vertical segment X cannot measure position, so mu comes from Y.
                    if (diffX1 == 0.0)
                    {
                        exc.Assert(!(0.0 == diffY1));
                        startMu = (startY - aY1) / diffY1;
                        endMu = (endY - aY1) / diffY1;
                    }
                    else
                    {
                        startMu = (startX - aX1) / diffX1;
                        endMu = (endX - aX1) / diffX1;
                    }

                    aIntX = startX;
                    aIntY = startY;
                    aIntMu = startMu;
                    aIntX2 = endX;
                    aIntY2 = endY;
                    aIntMu2 = endMu;
                    exc.Assert(aIntMu >= 0.0 && aIntMu <= 1.0);
                    exc.Assert(aIntMu2 >= 0.0 && aIntMu2 <= 1.0);
                    return IntersectionReturnCode.Coincident;
                }

                // Only reached when aMaxAngleDelta is above zero. Up to two endpoints within
                // CollinearEpsilon of the other segment are collected to get the overlap ends, and
                // an endpoint already found is not counted twice.
                if (nearlyParallel)
                {
                    // count the endpoints that lie on the other line
                    uint pointsOnLine = 0;
                    if (PointOnLine(aX1, aY1, aX3, aY3, aX4, aY4, CollinearEpsilon))
                    {
                        pointsOnLine++;
                        aIntX = aX1;
                        aIntY = aY1;
                    }

                    if (PointOnLine(aX2, aY2, aX3, aY3, aX4, aY4, CollinearEpsilon))
                    {
                        pointsOnLine++;
                        if (pointsOnLine == 1)
                        {
                            aIntX = aX2;
                            aIntY = aY2;
                        }
                        else
                        {
                            aIntX2 = aX2;
                            aIntY2 = aY2;
                        }
                    }

                    if (pointsOnLine < 2 && PointOnLine(aX3, aY3, aX1, aY1, aX2, aY2, CollinearEpsilon))
                    {
                        pointsOnLine++;
                        if (pointsOnLine == 1)
                        {
                            aIntX = aX3;
                            aIntY = aY3;
                        }
                        else if (aX3 != aIntX || aY3 != aIntY)
                        {
                            aIntX2 = aX3;
                            aIntY2 = aY3;
                        }
                        else
                        {
                            pointsOnLine--;
                        }
                    }

                    if (pointsOnLine < 2 && PointOnLine(aX4, aY4, aX1, aY1, aX2, aY2, CollinearEpsilon))
                    {
                        pointsOnLine++;
                        if (pointsOnLine == 1)
                        {
                            aIntX = aX4;
                            aIntY = aY4;
                        }
                        else
                        {
                            aIntX2 = aX4;
                            aIntY2 = aY4;
                        }
                    }

                    if (pointsOnLine == 2)
                    {
                        if (0.0 == diffX1)
                        {
                            exc.Assert(!(0.0 == diffY1));
                            aIntMu = (aIntY - aY1) / diffY1;
                            aIntMu2 = (aIntY2 - aY1) / diffY1;
                        }
                        else
                        {
                            aIntMu = (aIntX - aX1) / diffX1;
                            aIntMu2 = (aIntX2 - aX1) / diffX1;
                        }

                        // Clamping keeps mu in 0 to 1 and moves the point to the matching end of
                        // segment 1.
                        if (aIntMu < 0.0)
                        {
                            aIntX = aX1;
                            aIntY = aY1;
                            aIntMu = 0.0;
                        }
                        else if (aIntMu > 1.0)
                        {
                            aIntX = aX2;
                            aIntY = aY2;
                            aIntMu = 1.0;
                        }

                        if (aIntMu2 < 0.0)
                        {
                            aIntX2 = aX1;
                            aIntY2 = aY1;
                            aIntMu2 = 0.0;
                        }
                        else if (aIntMu2 > 1.0)
                        {
                            aIntX2 = aX2;
                            aIntY2 = aY2;
                            aIntMu2 = 1.0;
                        }

                        if (aIntMu != aIntMu2)
                            return IntersectionReturnCode.Coincident;

                        return IntersectionReturnCode.OK;
                    }

                    if (pointsOnLine == 1)
                    {
                        if (diffX1 == 0.0)
                        {
                            exc.Assert(!(0.0 == diffY1));
                            aIntMu = (aIntY - aY1) / diffY1;
                        }
                        else
                        {
                            aIntMu = (aIntX - aX1) / diffX1;
                        }

                        if (aIntMu < 0.0)
                        {
                            aIntX = aX1;
                            aIntY = aY1;
                            aIntMu = 0.0;
                        }
                        else if (aIntMu > 1.0)
                        {
                            aIntX = aX2;
                            aIntY = aY2;
                            aIntMu = 1.0;
                        }

                        return IntersectionReturnCode.OK;
                    }
                }
            }

            if (!withinSegments)
                return IntersectionReturnCode.NoIntersection;

            // compute the intersection point along the first segment
            aIntMu = numerA / denom;
            aIntX = aX1 + aIntMu * diffX1;
            aIntY = aY1 + aIntMu * diffY1;

            // Clamping guards against rounding pushing mu just past an end of the segment.
            if (aIntMu < 0.0)
            {
                aIntX = aX1;
                aIntY = aY1;
                aIntMu = 0.0;
            }
            else if (aIntMu > 1.0)
            {
                aIntX = aX2;
                aIntY = aY2;
                aIntMu = 1.0;
            }

            return IntersectionReturnCode.OK;
        }

        /// <summary>
        /// Interior test against one contour; with aCheckPointOnPoly true, a point exactly on an
        /// edge, with zero tolerance, also counts as inside.
        /// </summary>
        private static bool PointInPoly(double aX, double aY, PolyBoolean.PLINE aPolygon, bool aCheckPointOnPoly, bool aCheckBounds = true)
        {
            exc.Assert(aPolygon != null);

            PolyBoolean.Vector pt = new PolyBoolean.Vector();
            PolyBoolean.vect_init(pt, aX, aY);

            if (PolyBoolean.poly_InsideContour(aPolygon, pt, aCheckBounds))
                return true;

            // optionally treat points on the perimeter as inside
            return aCheckPointOnPoly && PointOnPoly(aX, aY, aPolygon, 0.0);
        }

        private static bool PointOnPoly(double aX, double aY, PolyBoolean.PLINE aPolygon, double aEpsilon = 0.0)
        {
            exc.Assert(aPolygon != null);

            // Walks the circular vertex list from the node after head around to head itself, so
            // the first edge tested runs from head to head.next and every edge, including the
            // closing one, is checked once.
            PolyBoolean.VNODE firstNode = aPolygon.head.next;
            PolyBoolean.VNODE node = firstNode;
            double lastX = aPolygon.head.point[0];
            double lastY = aPolygon.head.point[1];

            // walk each edge of the contour
            do
            {
                if (PointOnLine(aX, aY, lastX, lastY, node.point[0], node.point[1], aEpsilon))
                    return true;

                lastX = node.point[0];
                lastY = node.point[1];
                node = node.next;
            } while (!ReferenceEquals(node, firstNode));

            return false;
        }

        /// <summary>
        /// True when the point lies within aEpsilon of the segment: first the extents grown by
        /// aEpsilon, then the Y distance from the line at the point's X. aEpsilon must not be
        /// negative.
        /// </summary>
        private static bool PointOnLine(double aX, double aY, double aStartX, double aStartY, double aEndX, double aEndY, double aEpsilon = 0.0)
        {
            exc.Assert(aEpsilon >= 0.0);

            // reject points outside the segment extents
            if (aX < Math.Min(aStartX, aEndX) - aEpsilon || aX > Math.Max(aStartX, aEndX) + aEpsilon)
                return false;

            if (aY < Math.Min(aStartY, aEndY) - aEpsilon || aY > Math.Max(aStartY, aEndY) + aEpsilon)
                return false;

            if (aStartX != aEndX)
            {
                double lineDiffX = aEndX - aStartX;
                // The X tolerance becomes a mu tolerance. On a segment 10 units wide, an epsilon
                // of 5 allows mu from -0.5 to 1.5.
                double muEpsilon = aEpsilon / lineDiffX;
                if (muEpsilon < 0.0)
                    muEpsilon = -muEpsilon;

                double mu = (aX - aStartX) / lineDiffX;
                if (mu >= -muEpsilon && mu <= 1.0 + muEpsilon)
                {
                    double lineY = aStartY + mu * (aEndY - aStartY);
                    return aY >= lineY - aEpsilon && aY <= lineY + aEpsilon;
                }
            }
            else if (Math.Abs(aX - aStartX) <= aEpsilon)
            {
                // vertical line
                double minY = 0.0;
                double maxY = 0.0;
                if (aEndY < aStartY)
                {
                    minY = aEndY;
                    maxY = aStartY;
                }
                else
                {
                    minY = aStartY;
                    maxY = aEndY;
                }

                return aY >= minY - aEpsilon && aY <= maxY + aEpsilon;
            }

            // Reached for a vertical segment when the point's X differs from it, even if it is
            // within aEpsilon, so the tolerance is not applied across a vertical segment.
            return false;
        }
        #endregion
	}
}

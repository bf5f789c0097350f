namespace WelvaZo.Core
{

	/// <summary>
	/// Base for shapes built from a vertex list; bounds are kept in native and global projection
	/// and must be recalculated whenever points change.
	/// </summary>
	public abstract class FeaturePolyPoint : Feature
	{

		protected VertexList mVertexList = new VertexList();

		// constructors

		public FeaturePolyPoint(VectorOverlay aParent) : base(aParent)
		{
		}

		/// <summary>
		/// Bounds are computed right after the points are set so both bound rectangles match the
		/// vertices.
		/// </summary>
		public FeaturePolyPoint(VectorOverlay aParent, PolyPoint aPoints, AttrValueIdxList aAttrValIdxList)
			: base(aParent, aAttrValIdxList)
		{
			mVertexList.SetPointList(aPoints);
			CalculateBounds();
		}

		// methods

		public VertexList GetVertexList()
		{
			return mVertexList;
		}

		public PolyPoint GetPointsNative()
		{
			return mVertexList.GetPointList();
		}

		/// <summary>
		/// Points that fail to project are dropped, so the result can be shorter than the native
		/// list and indexes need not line up.
		/// </summary>
		public PolyPoint GetPointsGlobal()
		{
			PolyPoint ptsN = GetPointsNative();
			PolyPoint ptsG = new PolyPoint(ptsN.Count);	// init global point list capcity to number of native points
			Projection nativeProj = GetParent().GetNativeProjection();
			Projection globalProj = CoordinateTransforms.GlobalProjection;

			// iterate over all points
			for (int i = 0; i < ptsN.Count; i++)
			{
				Point2Dd curPt = ptsN[i];

				if (CoordinateTransforms.ProjectPoint(ref curPt, nativeProj, globalProj))
				{
					ptsG.Add(curPt);
				}
			}
			return ptsG;
		}

		/// <summary>
		/// Setting points always recalculates bounds; setting elevations, times or look-at lists
		/// does not.
		/// </summary>
		public void SetPoints(PolyPoint aPointsNative)
		{
			mVertexList.SetPointList(aPointsNative);
			CalculateBounds();
		}

		public ElevList GetVertexElevations()
		{
			return mVertexList.GetElevList();
		}

		public void SetVertexElevations(ElevList aVertexElev, ElevUnits aElevUnits = ElevUnits.Unknown)
		{
			mVertexList.SetElevList(aVertexElev);
		}
		
		public void SetVertexTimes(TimeList aTimeList)
		{
			mVertexList.SetTimeList(aTimeList);
		}

		public void SetVertexLookAtList(LookAtList aLookAtList)
		{
			mVertexList.SetLookAtList(aLookAtList);
		}

		/// <summary>
		/// Returns a squared viewport distance, so compare it against a squared tolerance.
		/// </summary>
		public uint GetDistFromLine(Point2Di aPt)
		{
			PolyPoint ptsN = GetPointsNative();
			PointList2Di ptsD = new PointList2Di(ptsN.Count);

			ProjectNativeToViewport(ptsN, ptsD);

			// call static version
			return GetDistFromLine(aPt, ptsD, IsClosed());
		}

		private static uint GetDistFromLine(Point2Di aPt, PointList2Di aPtList, bool aIsClosed)
		{
			int numPts = aPtList.Count;

			// A single point has no segment, so the squared distance to that point is returned
			// directly.
			if (1 == numPts)
			{
				// calc square dist between single point (used for single-point polylines)
				int dX = aPtList[0].X - aPt.X;
				int dY = aPtList[0].Y - aPt.Y;
				return (uint)(dX * dX + dY * dY);
			}

			// Starts at 0xFFFF, so any true distance above that is reported as 0xFFFF; with no
			// points at all the result is 0xFFFF squared.
			uint minDist = 0xFFFF;	// max 16-bit

			// iterate over all line segments. if closed, we need to also include final to first segment
			for (int i = aIsClosed ? 0 : 1; i < numPts; i++)
			{
				int startPtIdx = (i == 0) ? (numPts - 1) : i - 1;

				uint curDist = FastDistFromSegment(aPtList[startPtIdx].X, aPtList[startPtIdx].Y, aPtList[i].X, aPtList[i].Y, aPt.X, aPt.Y);
				minDist = System.Math.Min(minDist, curDist);
			}

			// should not exceed max for 16 bit coordinates
			exc.Assert(minDist <= 0xFFFF);

			// Squared to match the single-point branch; 0xFFFF squared still fits in a uint.
			return minDist * minDist;
		}

		/// <summary>
		/// Epsilon widens both the bounding-box test and the tolerance on the interpolated y.
		/// </summary>
		public static bool IsPointOnLine(double aX, double aY, double aXStart, double aYStart, double aXEnd, double aYEnd, double aEpsilon)
		{
			exc.Assert(aEpsilon >= 0.0);

			// check x in range. no epsilon in coeff
			if (aX < System.Math.Min(aXStart, aXEnd) - aEpsilon || aX > System.Math.Max(aXStart, aXEnd) + aEpsilon)
			{
				return false;
			}

			// check y in range  no epsilon in coeff
			if (aY < System.Math.Min(aYStart, aYEnd) - aEpsilon || aY > System.Math.Max(aYStart, aYEnd) + aEpsilon)
			{
				return false;
			}

			// For non-vertical segments, t is the fraction along x, and y is checked against the
			// line at that t.
			if (aXStart != aXEnd)
			{
				double dX = aXEnd - aXStart;
				double t = (aX - aXStart) / dX;

				// t is in [-aEpsilon/len, 1+aEpsilon/len] so, abs(realCoeff - t) <= aEpsilon
				if (t >= -aEpsilon && t <= 1.0 + aEpsilon)
				{
					double yProj = aYStart + t * (aYEnd - aYStart);
					// (yProj - aY) <= aEpsilon
					return aY >= yProj - aEpsilon && aY <= yProj + aEpsilon;
				}
			}
			else if (System.Math.Abs(aX - aXStart) <= aEpsilon)
			{
				// vertical line
				double yMin = 0.0;
				double yMax = 0.0;

				if (aYEnd < aYStart)
				{
					yMin = aYEnd;
					yMax = aYStart;
				}
				else
				{
					yMin = aYStart;
					yMax = aYEnd;
				}
				// aY should be in [yMin-aEpsilon, (yMax+)aEpsilon]
				return (aY >= yMin - aEpsilon && aY <= yMax + aEpsilon);
			}

			return false;
		}

		public virtual bool IsClosed()
		{
			// base implementation
			return false;
		}

		// checks if feature is 3d, i.e, has vertex heights or is extruded
		public override bool Is3D()
		{
			// if we have vertex elevs then we are 3d
			if (mVertexList.HasElevList())
			{
				return true;
			}

			// see if we have elevation attribute
			return StringUtils.IsValidNumber(GetAttributeValue("ELEVATION"));
		}

		/// <summary>
		/// An empty vertex list leaves default native bounds, which are still projected to global.
		/// </summary>
		public override void CalculateBounds()
		{
			// iterate over all points and collect a bounding rect around them
			mBoundsNative = new Rectangle2Dd();

			bool firstPt = true;
			foreach (Point2Dd curPt in mVertexList.GetPointList())
			{
				// set bounds to first point
				if (firstPt)
				{
					mBoundsNative.Left = curPt.X;
					mBoundsNative.Right = curPt.X;
					mBoundsNative.Top = curPt.Y;
					mBoundsNative.Bottom = curPt.Y;
					firstPt = false;
				}
				else
				{
					// expand bounds to include new point
					mBoundsNative.UnionWith(curPt);
				}
			}

			// bounds have now been calculated in native projection
			mBoundsGlobal = ProjectNativeToGlobal(mBoundsNative);
		}

		/// <summary>
		/// Requires at least one viewport point; halos and vertices that fall outside the viewport
		/// are not drawn.
		/// </summary>
		protected void RenderVertices(IGraphicsContext aGC, PointList2Di aViewportPoints, int aVertexRadius, bool aEndPointsOnly = false)
		{
			exc.Assert(aViewportPoints.Count > 0);
			int numPts = aViewportPoints.Count;

			aGC.SelectPen(new UIFactory.Pen(UIFactory.Pen.PenStyle.Solid, 1, Color.LightGray));
			aGC.SelectBrush(new UIFactory.Brush(UIFactory.Brush.BrushStyle.Solid, Color.LightGray));

			// draw light "halo" around point
			for (int i = 0; i < numPts; i++)
			{
				// Halos are drawn first at radius plus one, so each vertex circle drawn next sits
				// inside a grey ring.
				if (!aEndPointsOnly || i == 0 || i == numPts - 1)
				{
					if (Map.CoordinateMapper.GetViewportBounds().IsPointInRect(aViewportPoints[i].X, aViewportPoints[i].Y))
					{
						aGC.Circle(aViewportPoints[i], aVertexRadius + 1);
					}
				}
			}

			// init vertex color to black
			aGC.SelectPen(new UIFactory.Pen(UIFactory.Pen.PenStyle.Solid, 1, Color.Black));

			aGC.SelectBrush(new UIFactory.Brush(UIFactory.Brush.BrushStyle.Solid, new Color(81, 81, 255)));
			for (int i = 0; i < numPts; i++)
			{
				// in 'end vertices only' mode draw vertices at each pans start and end only

				if (!aEndPointsOnly || i == 0 || i == numPts - 1)
				{
					int newVertexRadius = aVertexRadius;

					// if feature is selected, draw start/end points in green/red
					if (IsSelected())
					{
						if (i == 0) // start
						{
							aGC.SelectBrush(new UIFactory.Brush(UIFactory.Brush.BrushStyle.Solid, Color.Green));

							// for fully closed lines i.e, first pt == last pt, draw the startpt as bigger radius circle with green outline
							if (aViewportPoints[0].Equals(aViewportPoints[numPts - 1]) && numPts > 1)
							{
								newVertexRadius += 2;
							}
						}
						else if (i == numPts - 1) // end
						{
							aGC.SelectBrush(new UIFactory.Brush(UIFactory.Brush.BrushStyle.Solid, Color.Red));
						}
						else // other pts
						{
							aGC.SelectBrush(new UIFactory.Brush(UIFactory.Brush.BrushStyle.Solid, new Color(81, 81, 255)));
						}
					}

					// draw point
					aGC.Circle(aViewportPoints[i], newVertexRadius);
				}
			}
		}

		/// <summary>
		/// Returns an approximate integer distance from the point to the segment, in the same units
		/// as the input.
		/// </summary>
		protected static uint FastDistFromSegment(int aStartX, int aStartY, int aEndX, int aEndY, int aPointX, int aPointY)
		{
			int dX = aEndX - aStartX;
			int dY = aEndY - aStartY;  // segment vector
			uint segLen = FastHypotenuse(dX, dY);  // fast hypotenuse estimate

			// approximation is not ideal for large numbers, so compute exact length there
			if (segLen > 200)
			{
				segLen = (uint)MathUtils.Hypot(dX, dY);
			}
			// A zero-length segment is given length 1 so the division below cannot divide by zero.
			if (segLen == 0)
			{
				// points are equal
				segLen = 1;
			}

			int ptDX = aPointX - aStartX;
			int ptDY = aPointY - aStartY;  // vector, starting from segment start to point

			// scalar composition - dX*ptDX + dY*ptDY - means |vec1||vec2|cos(angle); now, all lengths are the same
			// => it is monotonic on this (and only this) segment, so there is a critical function point, but it is obvioulsy a minimum
			long dec = (long)ptDX * dX + (long)ptDY * dY;

			// dec (pt*Seg) <= 0 means segStarPt is the nearest point
			if (dec <= 0)
			{
				return FastHypotenuse(ptDX, ptDY);
			}

			// dec >= segLen*segLen means that segEndPt is the closest
			if (dec >= (long)((ulong)segLen * segLen))
			{
				return FastHypotenuse(aPointX - aEndX, aPointY - aEndY);
			}

			// means that the projection lies inside the segment - |ptVector residual to segment| or, equivalently, abs(sin(angle)) * fullLenProd
			// (i.e., distance to a line)
			return (uint)System.Math.Abs(((long)ptDY * dX - (long)ptDX * dY) / segLen);
		}

		/// <summary>
		/// Fast hypotenuse estimate 
		/// </summary>
		/// <param name="aDX"> vector x length</param>
		/// <param name="aDY">vector y length</param>
		protected static uint FastHypotenuse(int aDX, int aDY)
		{
			uint max = 0;
			uint min = 0;

			// we could use regular math but abs() is faster then multiplication
			aDX = System.Math.Abs(aDX);
			aDY = System.Math.Abs(aDY);

			// for a right triangle, this algo actually gives an underestimate.
			// However, it overestimates for a more sparse cases (45-60 degrees)
			// thus, the length seems to be always within some acceptable margin

			max = System.Math.Max((uint)aDX, (uint)aDY);
			min = System.Math.Min((uint)aDX, (uint)aDY);

			// here we at least get >= the larger one
			return System.Math.Max(((((max << 3) - max) >> 2) + min) >> 1, max);
		}
	} // end of classFeaturePolyPoint
} // end of namespace WelvaZo

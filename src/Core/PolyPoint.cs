using System;

namespace WelvaZo.Core
{
	/// <summary>
	/// List of points making up a line or a polygon ring.
	/// </summary>
	public class PolyPoint : ListEx<Point2Dd>
	{
		public PolyPoint() : base()
		{
		}

		public PolyPoint(int aCapacity) : base(aCapacity)
		{
		}

		public PolyPoint(PolyPoint aOther) : base(aOther.Count)
		{
			AddRange(aOther);
		}

		// ring of the rectangle corners, counter-clockwise from the lower left; aClose repeats
		// the first corner at the end
		public PolyPoint(Rectangle2Dd aRect, bool aClose) : base(5)
		{
			Add(aRect.LowerLeft);
			Add(aRect.LowerRight);
			Add(aRect.UpperRight);
			Add(aRect.UpperLeft);
			if (aClose)
			{
				Add(aRect.LowerLeft);
			}
		}

		public Rectangle2Dd CalculateBoundingRect()
		{
			if (Count == 0)
			{
				return new Rectangle2Dd();
			}
			Rectangle2Dd lRect = new Rectangle2Dd(this[0].X, this[0].Y, this[0].X, this[0].Y);
			for (int i = 1; i < Count; i++)
			{
				lRect.UnionWith(this[i]);
			}
			return lRect;
		}

		// an area needs 3 or more points spanning X and Y (and Z from aElevs when aForce3D)
		public bool IsValidAreaGeometry(ElevList aElevs, bool aForce3D)
		{
			if (Count < 3)
			{
				return false;
			}
			if (CalculateBoundingRect().IsEmpty())
			{
				return false;
			}
			if (aForce3D)
			{
				if (aElevs == null || aElevs.Count != Count)
				{
					return false;
				}
				float lMin = aElevs[0];
				float lMax = aElevs[0];
				foreach (float lElev in aElevs)
				{
					lMin = Math.Min(lMin, lElev);
					lMax = Math.Max(lMax, lElev);
				}
				return lMax > lMin;
			}
			return true;
		}

		// even-odd test; with aOnEdgeIsInside, points within aTolerance of an edge are inside
		public bool IsPointInPoly(Point2Dd aPt, bool aOnEdgeIsInside = false, double aTolerance = 0.0)
		{
			if (Count < 3)
			{
				return false;
			}
			bool lInside = false;
			for (int i = 0, j = Count - 1; i < Count; j = i++)
			{
				Point2Dd lA = this[j];
				Point2Dd lB = this[i];
				if (aOnEdgeIsInside && DistanceToSegment(aPt, lA, lB) <= aTolerance)
				{
					return true;
				}
				if ((lB.Y > aPt.Y) != (lA.Y > aPt.Y)
					&& aPt.X < (lA.X - lB.X) * (aPt.Y - lB.Y) / (lA.Y - lB.Y) + lB.X)
				{
					lInside = !lInside;
				}
			}
			return lInside;
		}

		// true when every point of aOther is inside this polygon or on its edge
		public bool ContainsPolygon(PolyPoint aOther)
		{
			foreach (Point2Dd lPt in aOther)
			{
				if (!IsPointInPoly(lPt, true, 0.0))
				{
					return false;
				}
			}
			return aOther.Count > 0;
		}

		// true for a ring of 4 corners (plus an optional closing point) with right angles;
		// aTolerance is the allowed cosine of each corner angle. aCorners, when given, receives
		// the corners.
		public bool IsRectangular(PolyPoint aCorners, double aTolerance)
		{
			int lNum = Count;
			if (lNum == 5 && this[0].Equals(this[4]))
			{
				lNum = 4;
			}
			if (lNum != 4)
			{
				return false;
			}
			for (int i = 0; i < 4; i++)
			{
				Point2Dd lPrev = this[(i + 3) % 4];
				Point2Dd lCur = this[i];
				Point2Dd lNext = this[(i + 1) % 4];
				double lX1 = lPrev.X - lCur.X, lY1 = lPrev.Y - lCur.Y;
				double lX2 = lNext.X - lCur.X, lY2 = lNext.Y - lCur.Y;
				double lLen = Math.Sqrt((lX1 * lX1 + lY1 * lY1) * (lX2 * lX2 + lY2 * lY2));
				if (lLen <= 0.0 || Math.Abs(lX1 * lX2 + lY1 * lY2) > aTolerance * lLen)
				{
					return false;
				}
			}
			if (aCorners != null)
			{
				aCorners.Clear();
				aCorners.AddRange(GetRange(0, 4));
			}
			return true;
		}

		private static double DistanceToSegment(Point2Dd aPt, Point2Dd aA, Point2Dd aB)
		{
			double lDX = aB.X - aA.X;
			double lDY = aB.Y - aA.Y;
			double lLenSq = lDX * lDX + lDY * lDY;
			double lT = (lLenSq > 0.0) ? ((aPt.X - aA.X) * lDX + (aPt.Y - aA.Y) * lDY) / lLenSq : 0.0;
			lT = Math.Max(0.0, Math.Min(1.0, lT));
			double lX = aA.X + lT * lDX - aPt.X;
			double lY = aA.Y + lT * lDY - aPt.Y;
			return Math.Sqrt(lX * lX + lY * lY);
		}
	}
}

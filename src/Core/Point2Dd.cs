/*
 * Defines a mutable double-precision point with exact equality, a lexicographic ordering and a
 * per-axis tolerance test, plus list types holding such points or lists of them. PointList2Dd can
 * be built from a PointList2Di, converting each element through the Point2Di constructor.
 */
using System;

namespace WelvaZo.Core
{
	/// <summary>
	/// 2D point struct with double precision X/Y coords
	/// </summary>
	public struct Point2Dd
	{
		#region Constructor

		public Point2Dd(double aX, double aY)
		{
			X = aX;
			Y = aY;
		}

		public Point2Dd(Point2Dd aPt)
		{
			X = aPt.X;
			Y = aPt.Y;
		}

		public Point2Dd(Point2Di aPt)
		{
			X = aPt.X;
			Y = aPt.Y;
		}

		#endregion

		#region Public methods

		public void GetXY(ref double aX, ref double aY)
		{
			aX = X;
			aY = Y;
		}

		public void SetXY(double aX, double aY)
		{
			X = aX;
			Y = aY;
		}

		public bool Equals(Point2Dd aPt)
		{
			return (X == aPt.X && Y == aPt.Y);
		}

		/// <summary>
		/// Orders by X first and uses Y only to break ties, so (1, 9) &lt; (2, 0) and (1, 2) &lt;
		/// (1, 3); points equal on both axes are neither less nor greater.
		/// </summary>
		public static bool operator <(Point2Dd aLeft, Point2Dd aRight)
		{
			if (aLeft.X != aRight.X)
				return aLeft.X < aRight.X;

			return aLeft.Y < aRight.Y;
		}

		public static bool operator >(Point2Dd aLeft, Point2Dd aRight)
		{
			if (aLeft.X != aRight.X)
				return aLeft.X > aRight.X;

			return aLeft.Y > aRight.Y;
		}

		/// <summary>
		/// Each axis is tested separately against the same tolerance, giving a square box rather
		/// than a distance. With aMaxDelta 0.5, (0, 0) is close to (0.5, 0.5) even though the
		/// distance is about 0.71.
		/// </summary>
		public bool IsCloseTo(Point2Dd aPoint, double aMaxDelta)
		{
			var dX = Math.Abs(X - aPoint.X);
			var dY = Math.Abs(Y - aPoint.Y);

			return (dX <= aMaxDelta && dY <= aMaxDelta);
		}

		#endregion

		#region Public fields

		public double X;
		public double Y;

		#endregion
	}

	/// <summary>
	/// List of 2D double precision floatin point coordinates
	/// </summary>
	public class PointList2Dd : ListEx<Point2Dd>
	{
		#region Constructor

		public PointList2Dd() : base() { }
		public PointList2Dd(int aCapacity) : base(aCapacity) { }

		public PointList2Dd(PointList2Di aList) : base(aList.Count)
		{
			foreach (var p in aList)
			{
				Add(new Point2Dd(p));
			}
		}

		#endregion
	}

	/// <summary>
	/// List of lists of 2D double precision coordinates
	/// </summary>
	public class PointListList2Dd : ListEx<PointList2Dd>
	{
		#region Public members

		public PointListList2Dd() : base() { }
		public PointListList2Dd(int aCapacity) : base(aCapacity) { }

		#endregion
	}
}

using System;

namespace WelvaZo.Core
{
	/// <summary>
	/// 2D rectangle struct with double precision edges. Normalized means Left &lt;= Right and
	/// Bottom &lt;= Top (y grows upwards); Width and Height are signed.
	/// </summary>
	public struct Rectangle2Dd
	{
		public double Left;
		public double Top;
		public double Right;
		public double Bottom;

		#region Constructor

		// the edges in the order west, south, east, north; a screen rectangle passed as (0, height,
		// width, 0) keeps Top 0 and Bottom the height, so its Height() is negative
		public Rectangle2Dd(double aLeft, double aBottom, double aRight, double aTop)
		{
			Left = aLeft;
			Bottom = aBottom;
			Right = aRight;
			Top = aTop;
		}

		public Rectangle2Dd(Rectangle2Dd aRect)
			: this(aRect.Left, aRect.Bottom, aRect.Right, aRect.Top)
		{
		}

		// rectangle spanned by two corner points
		public Rectangle2Dd(Point2Dd aPt1, Point2Dd aPt2)
			: this(aPt1.X, aPt1.Y, aPt2.X, aPt2.Y)
		{
			Normalize();
		}

		#endregion

		#region Corners

		public Point2Dd LowerLeft
		{
			get { return new Point2Dd(Left, Bottom); }
			set { Left = value.X; Bottom = value.Y; }
		}

		public Point2Dd UpperRight
		{
			get { return new Point2Dd(Right, Top); }
			set { Right = value.X; Top = value.Y; }
		}

		public Point2Dd UpperLeft { get { return new Point2Dd(Left, Top); } }
		public Point2Dd LowerRight { get { return new Point2Dd(Right, Bottom); } }
		public Point2Dd CenterTop { get { return new Point2Dd((Left + Right) / 2.0, Top); } }
		public Point2Dd CenterBottom { get { return new Point2Dd((Left + Right) / 2.0, Bottom); } }
		public Point2Dd CenterLeft { get { return new Point2Dd(Left, (Top + Bottom) / 2.0); } }
		public Point2Dd CenterRight { get { return new Point2Dd(Right, (Top + Bottom) / 2.0); } }

		#endregion

		#region Public methods

		public double Width()
		{
			return Right - Left;
		}

		public double Height()
		{
			return Top - Bottom;
		}

		public Point2Dd Center()
		{
			return new Point2Dd((Left + Right) / 2.0, (Top + Bottom) / 2.0);
		}

		// empty when it has no area
		public bool IsEmpty()
		{
			return Width() <= 0.0 || Height() <= 0.0;
		}

		// null when all edges are zero
		public bool IsNull()
		{
			return Left == 0.0 && Top == 0.0 && Right == 0.0 && Bottom == 0.0;
		}

		public bool IsNormalized()
		{
			return Left <= Right && Bottom <= Top;
		}

		public void Normalize()
		{
			if (Left > Right)
			{
				double lTmp = Left; Left = Right; Right = lTmp;
			}
			if (Bottom > Top)
			{
				double lTmp = Bottom; Bottom = Top; Top = lTmp;
			}
		}

		public void SetPoints(double aLeft, double aBottom, double aRight, double aTop)
		{
			this = new Rectangle2Dd(aLeft, aBottom, aRight, aTop);
		}

		// rectangle spanned by two corner points
		public void SetPoints(Point2Dd aPt1, Point2Dd aPt2)
		{
			this = new Rectangle2Dd(aPt1, aPt2);
		}

		public void GetPoints(ref double aLeft, ref double aBottom, ref double aRight, ref double aTop)
		{
			aLeft = Left;
			aBottom = Bottom;
			aRight = Right;
			aTop = Top;
		}

		public void SetRect(Rectangle2Dd aRect)
		{
			SetPoints(aRect.Left, aRect.Bottom, aRect.Right, aRect.Top);
		}

		// inclusive test; works whichever way the rectangle is oriented
		public bool IsPointInRect(double aX, double aY)
		{
			return aX >= Math.Min(Left, Right) && aX <= Math.Max(Left, Right)
				&& aY >= Math.Min(Top, Bottom) && aY <= Math.Max(Top, Bottom);
		}

		public bool IsPointInRect(Point2Dd aPt)
		{
			return IsPointInRect(aPt.X, aPt.Y);
		}

		// grow each side outwards by the given amounts (negative shrinks)
		public void InflateRect(double aDX, double aDY)
		{
			double lSignX = (Left <= Right) ? 1.0 : -1.0;
			double lSignY = (Bottom <= Top) ? 1.0 : -1.0;
			Left -= lSignX * aDX;
			Right += lSignX * aDX;
			Bottom -= lSignY * aDY;
			Top += lSignY * aDY;
		}

		// grow to include the other normalized rectangle
		public void UnionWith(Rectangle2Dd aRect)
		{
			Left = Math.Min(Left, aRect.Left);
			Right = Math.Max(Right, aRect.Right);
			Bottom = Math.Min(Bottom, aRect.Bottom);
			Top = Math.Max(Top, aRect.Top);
		}

		public void UnionWith(Point2Dd aPt)
		{
			UnionWith(new Rectangle2Dd(aPt.X, aPt.Y, aPt.X, aPt.Y));
		}

		// set to the overlap of two normalized rectangles; false when they do not overlap
		public bool IntersectRect(Rectangle2Dd aRect1, Rectangle2Dd aRect2)
		{
			SetPoints(Math.Max(aRect1.Left, aRect2.Left), Math.Max(aRect1.Bottom, aRect2.Bottom),
				Math.Min(aRect1.Right, aRect2.Right), Math.Min(aRect1.Top, aRect2.Top));
			if (Left > Right || Bottom > Top)
			{
				SetPoints(0.0, 0.0, 0.0, 0.0);
				return false;
			}
			return true;
		}

		public bool Intersects(Rectangle2Dd aRect)
		{
			return Left <= aRect.Right && aRect.Left <= Right && Bottom <= aRect.Top && aRect.Bottom <= Top;
		}

		public bool Contains(Rectangle2Dd aRect)
		{
			return aRect.Left >= Left && aRect.Right <= Right && aRect.Bottom >= Bottom && aRect.Top <= Top;
		}

		// about the centre, as CoordinateMapper.ZoomBy expects
		public void Scale(double aScaleX, double aScaleY)
		{
			Point2Dd lCenter = Center();
			Left = lCenter.X + (Left - lCenter.X) * aScaleX;
			Right = lCenter.X + (Right - lCenter.X) * aScaleX;
			Top = lCenter.Y + (Top - lCenter.Y) * aScaleY;
			Bottom = lCenter.Y + (Bottom - lCenter.Y) * aScaleY;
		}

		public void Translate(double aDX, double aDY)
		{
			Left += aDX;
			Right += aDX;
			Top += aDY;
			Bottom += aDY;
		}

		public bool IsEqual(Rectangle2Dd aRect)
		{
			return Left == aRect.Left && Top == aRect.Top && Right == aRect.Right && Bottom == aRect.Bottom;
		}

		public bool Equals(Rectangle2Dd aRect)
		{
			return IsEqual(aRect);
		}

		#endregion
	}
}

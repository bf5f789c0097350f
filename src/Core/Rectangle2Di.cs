using System;

namespace WelvaZo.Core
{
	/// <summary>
	/// 2D rectangle struct with integer edges in pixels: y grows downwards, so normalized means
	/// Left &lt;= Right and Top &lt;= Bottom, as callers (clipping, labels, image buffers) use it.
	/// </summary>
	public struct Rectangle2Di
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		// callers pass the edges in screen order or in map order: either way the rectangle is normalized
		public Rectangle2Di(int aLeft, int aTop, int aRight, int aBottom)
		{
			Left = aLeft;
			Top = aTop;
			Right = aRight;
			Bottom = aBottom;
			Normalize();
		}

		public Rectangle2Di(Rectangle2Di aRect)
			: this(aRect.Left, aRect.Top, aRect.Right, aRect.Bottom)
		{
		}

		public int Width()
		{
			return Right - Left;
		}

		public int Height()
		{
			return Bottom - Top;
		}

		public Point2Di Center()
		{
			return new Point2Di((Left + Right) / 2, (Top + Bottom) / 2);
		}

		public void Normalize()
		{
			if (Left > Right)
			{
				int lTmp = Left; Left = Right; Right = lTmp;
			}
			if (Top > Bottom)
			{
				int lTmp = Bottom; Bottom = Top; Top = lTmp;
			}
		}

		// inclusive test; works whichever way the rectangle is oriented
		public bool IsPointInRect(Point2Di aPt)
		{
			return aPt.X >= Math.Min(Left, Right) && aPt.X <= Math.Max(Left, Right)
				&& aPt.Y >= Math.Min(Top, Bottom) && aPt.Y <= Math.Max(Top, Bottom);
		}

		public bool Intersects(Rectangle2Di aRect)
		{
			return Left <= aRect.Right && aRect.Left <= Right && Top <= aRect.Bottom && aRect.Top <= Bottom;
		}

		public bool Contains(Rectangle2Di aRect)
		{
			return aRect.Left >= Left && aRect.Right <= Right && aRect.Top >= Top && aRect.Bottom <= Bottom;
		}
	}
}

namespace WelvaZo.Core
{
	/// <summary>
	/// 2-D point transforms in a Y-up frame. Positive angles turn counterclockwise.
	/// </summary>
	public static class Transforms
	{
		/// <summary>
		/// Rotates (aX, aY) about the origin by the angle whose sine and cosine are given.
		/// </summary>
		public static void Rotate(ref double aX, ref double aY, double aSin, double aCos)
		{
			double lX = aX * aCos - aY * aSin;
			aY = aX * aSin + aY * aCos;
			aX = lX;
		}

		/// <summary>
		/// Rotates (aX, aY) about the centre (aCenX, aCenY).
		/// </summary>
		public static void Rotate(ref double aX, ref double aY, double aSin, double aCos, double aCenX, double aCenY)
		{
			double lX = aX - aCenX;
			double lY = aY - aCenY;
			Rotate(ref lX, ref lY, aSin, aCos);
			aX = lX + aCenX;
			aY = lY + aCenY;
		}

		/// <summary>
		/// Rotates aPt by aAngleRad radians about aCenter.
		/// </summary>
		public static void Rotate(ref Point2Dd aPt, double aAngleRad, Point2Dd aCenter)
		{
			Rotate(ref aPt.X, ref aPt.Y, System.Math.Sin(aAngleRad), System.Math.Cos(aAngleRad), aCenter.X, aCenter.Y);
		}

		public static void Scale(ref Point2Dd aPt, double aScaleX, double aScaleY, Point2Dd aCenter)
		{
			aPt.X = aCenter.X + (aPt.X - aCenter.X) * aScaleX;
			aPt.Y = aCenter.Y + (aPt.Y - aCenter.Y) * aScaleY;
		}

		public static void Translate(ref Point2Dd aPt, Point2Dd aOffset)
		{
			aPt.X += aOffset.X;
			aPt.Y += aOffset.Y;
		}
	}
}

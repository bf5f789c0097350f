using System;

namespace WelvaZo.Core
{
	/// <summary>
	/// Small numeric helpers: angle conversion, rounding and range tests.
	/// </summary>
	public static class MathUtils
	{
		public const double kPi = Math.PI;
		public const double kTwoPi = 2.0 * Math.PI;

		public static double DegToRad(double aDeg)
		{
			return aDeg * (kPi / 180.0);
		}

		public static double RadToDeg(double aRad)
		{
			return aRad * (180.0 / kPi);
		}

		/// <summary>
		/// Rounds half away from zero, so 2.5 gives 3 and -2.5 gives -3.
		/// </summary>
		public static int Round32(double aVal)
		{
			return (int)Math.Round(aVal, MidpointRounding.AwayFromZero);
		}

		public static long Round64(double aVal)
		{
			return (long)Math.Round(aVal, MidpointRounding.AwayFromZero);
		}

		public static double Hypot(double aX, double aY)
		{
			return Math.Sqrt(aX * aX + aY * aY);
		}

		/// <summary>
		/// True when aMin &lt;= aVal &lt;= aMax (both ends included).
		/// </summary>
		public static bool IsValueInRange<T>(T aVal, T aMin, T aMax) where T : IComparable<T>
		{
			return aVal.CompareTo(aMin) >= 0 && aVal.CompareTo(aMax) <= 0;
		}

		public static T ClampToRange<T>(T aVal, T aMin, T aMax) where T : IComparable<T>
		{
			if (aVal.CompareTo(aMin) < 0)
				return aMin;
			if (aVal.CompareTo(aMax) > 0)
				return aMax;
			return aVal;
		}

		/// <summary>
		/// True when 0 &lt;= aVal &lt; aN, the valid indexes of an array of aN items.
		/// </summary>
		public static bool InHalfClosedInterval0ToN(int aVal, int aN)
		{
			return aVal >= 0 && aVal < aN;
		}
	}
}

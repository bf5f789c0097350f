/*
 * Computes magnetic declination from a time-dependent spherical-harmonic field model.
 * GetMagneticVariation turns the current UTC date into years since kEpoch. GetDeclination places
 * the point on the ellipsoid in geocentric terms, builds Legendre tables up to degree kMaxN, and
 * sums the time-adjusted coefficients into radial, colatitude and east field components. It then
 * rotates them to geodetic north and takes the angle. Nothing is shared between calls; each call
 * allocates its own tables.
 */
using System;

namespace WelvaZo.Core
{
	/// <summary>
	/// Magnetic declination from the World Magnetic Model (WMM2025, NOAA/NGA, epoch 2025.0,
	/// valid to 2030.0), evaluated at the ellipsoid surface for the current date.
	/// </summary>
	public static class MagneticVariation
	{
		/// <summary>
		/// Highest degree summed; mCoefs must hold one group of four values for every n from 1 to
		/// this and every m from 0 to n, 90 groups in all.
		/// </summary>
		private const int kMaxN = 12;
		private const double kEpoch = 2025.0;

		// For each n = 1..12 and m = 0..n: g, h (nT) and their yearly changes gt, ht (nT/yr).
		private static readonly double[] mCoefs = new double[]
		{
			-29351.8, 0, 12, 0,  -1410.8, 4545.4, 9.7, -21.5,
			-2556.6, 0, -11.6, 0,  2951.1, -3133.6, -5.2, -27.7,  1649.3, -815.1, -8, -12.1,
			1361, 0, -1.3, 0,  -2404.1, -56.6, -4.2, 4,  1243.8, 237.5, 0.4, -0.3,  453.6, -549.5, -15.6, -4.1,
			895, 0, -1.6, 0,  799.5, 278.6, -2.4, -1.1,  55.7, -133.9, -6, 4.1,  -281.1, 212, 5.6, 1.6,  12.1, -375.6, -7, -4.4,
			-233.2, 0, 0.6, 0,  368.9, 45.4, 1.4, -0.5,  187.2, 220.2, 0, 2.2,  -138.7, -122.9, 0.6, 0.4,  -142, 43, 2.2, 1.7,  20.9, 106.1, 0.9, 1.9,
			64.4, 0, -0.2, 0,  63.8, -18.4, -0.4, 0.3,  76.9, 16.8, 0.9, -1.6,  -115.7, 48.8, 1.2, -0.4,  -40.9, -59.8, -0.9, 0.9,  14.9, 10.9, 0.3, 0.7,  -60.7, 72.7, 0.9, 0.9,
			79.5, 0, 0, 0,  -77, -48.9, -0.1, 0.6,  -8.8, -14.4, -0.1, 0.5,  59.3, -1, 0.5, -0.8,  15.8, 23.4, -0.1, 0,  2.5, -7.4, -0.8, -1,  -11.1, -25.1, -0.8, 0.6,  14.2, -2.3, 0.8, -0.2,
			23.2, 0, -0.1, 0,  10.8, 7.1, 0.2, -0.2,  -17.5, -12.6, 0, 0.5,  2, 11.4, 0.5, -0.4,  -21.7, -9.7, -0.1, 0.4,  16.9, 12.7, 0.3, -0.5,  15, 0.7, 0.2, -0.6,  -16.8, -5.2, 0, 0.3,  0.9, 3.9, 0.2, 0.2,
			4.6, 0, 0, 0,  7.8, -24.8, -0.1, -0.3,  3, 12.2, 0.1, 0.3,  -0.2, 8.3, 0.3, -0.3,  -2.5, -3.3, -0.3, 0.3,  -13.1, -5.2, 0, 0.2,  2.4, 7.2, 0.3, -0.1,  8.6, -0.6, -0.1, -0.2,  -8.7, 0.8, 0.1, 0.4,  -12.9, 10, -0.1, 0.1,
			-1.3, 0, 0.1, 0,  -6.4, 3.3, 0, 0,  0.2, 0, 0.1, 0,  2, 2.4, 0.1, -0.2,  -1, 5.3, 0, 0.1,  -0.6, -9.1, -0.3, -0.1,  -0.9, 0.4, 0, 0.1,  1.5, -4.2, -0.1, 0,  0.9, -3.8, -0.1, -0.1,  -2.7, 0.9, 0, 0.2,  -3.9, -9.1, 0, 0,
			2.9, 0, 0, 0,  -1.5, 0, 0, 0,  -2.5, 2.9, 0, 0.1,  2.4, -0.6, 0, 0,  -0.6, 0.2, 0, 0.1,  -0.1, 0.5, -0.1, 0,  -0.6, -0.3, 0, 0,  -0.1, -1.2, 0, 0.1,  1.1, -1.7, -0.1, 0,  -1, -2.9, -0.1, 0,  -0.2, -1.8, -0.1, 0,  2.6, -2.3, -0.1, 0,
			-2, 0, 0, 0,  -0.2, -1.3, 0, 0,  0.3, 0.7, 0, 0,  1.2, 1, 0, -0.1,  -1.3, -1.4, 0, 0.1,  0.6, 0, 0, 0,  0.6, 0.6, 0.1, 0,  0.5, -0.1, 0, 0,  -0.1, 0.8, 0, 0,  -0.4, 0.1, 0, 0,  -0.2, -1, -0.1, 0,  -1.3, 0.1, 0, 0,  -0.7, 0.2, -0.1, -0.1,
		};

		/// <summary>
		/// Returns the declination in radians, positive east, for a position given in radians
		/// with X = longitude and Y = latitude.
		/// </summary>
		public static double GetMagneticVariation(Point2Dd aLatLonRad)
		{
			DateTime lNow = DateTime.UtcNow;
			// Fractional years since kEpoch, counted from the start of today; for example day 183
			// of a non-leap year two years after the epoch gives 2 + 182/365, about 2.50.
			double lYearFrac = lNow.Year + (lNow.DayOfYear - 1) / (DateTime.IsLeapYear(lNow.Year) ? 366.0 : 365.0) - kEpoch;
			return GetDeclination(aLatLonRad.Y, aLatLonRad.X, lYearFrac);
		}

		private static double GetDeclination(double aLat, double aLon, double aYearFrac)
		{
			// a and b serve as the ellipsoid's equatorial and polar radii and r0 as the reference
			// radius, all in km, so lR below comes out in km too.
			const double a = 6378.137, b = 6356.7523142, r0 = 6371.2;
			double lSinLat = Math.Sin(aLat), lCosLat = Math.Cos(aLat);
			// geocentric colatitude and radius of the point on the ellipsoid
			double lTheta = Math.Atan2(lCosLat * a * a, lSinLat * b * b);
			double lR = Math.Sqrt((Math.Pow(a, 4) - (Math.Pow(a, 4) - Math.Pow(b, 4)) * lSinLat * lSinLat) /
				(a * a - (a * a - b * b) * lSinLat * lSinLat));
			double c = Math.Cos(lTheta), s = Math.Sin(lTheta);
			// At a pole s is 0; using 1e-8 there keeps the east component's division finite.
			double lInvS = 1.0 / (s == 0 ? 1e-8 : s);

			// Schmidt semi-normalised associated Legendre functions and their derivatives
			double[,] P = new double[kMaxN + 1, kMaxN + 1];
			double[,] DP = new double[kMaxN + 1, kMaxN + 1];
			P[0, 0] = 1.0; P[1, 0] = c; P[1, 1] = s;
			DP[1, 0] = -s; DP[1, 1] = c;
			for (int n = 2; n <= kMaxN; n++)
			{
				double lRoot = Math.Sqrt((2.0 * n - 1) / (2.0 * n));
				P[n, n] = P[n - 1, n - 1] * s * lRoot;
				DP[n, n] = (DP[n - 1, n - 1] * s + P[n - 1, n - 1] * c) * lRoot;
			}
			for (int m = 0; m <= kMaxN; m++)
			{
				// Off-diagonal terms use the three-term recurrence in n. For m of 1 or more, the
				// first step reads P[m-1,m], which is still 0 from array creation, with lR0 also
				// 0, so that term drops out.
				for (int n = Math.Max(m + 1, 2); n <= kMaxN; n++)
				{
					double lR0 = Math.Sqrt((n - 1) * (n - 1) - m * m);
					double lR1 = 1.0 / Math.Sqrt(n * n - m * m);
					P[n, m] = (P[n - 1, m] * c * (2 * n - 1) - P[n - 2, m] * lR0) * lR1;
					DP[n, m] = ((DP[n - 1, m] * c - P[n - 1, m] * s) * (2 * n - 1) - DP[n - 2, m] * lR0) * lR1;
				}
			}

			double lBR = 0, lBTheta = 0, lBPhi = 0;
			double lFn0 = r0 / lR;
			// lFn starts as (r0/lR)^2 and gains one factor per degree, so at degree n it is
			// (r0/lR)^(n+2).
			double lFn = lFn0 * lFn0;
			int lIdx = 0;
			for (int n = 1; n <= kMaxN; n++)
			{
				double c1 = 0, c2 = 0, c3 = 0;
				// mCoefs is read strictly in order, four values per (n, m), and lIdx is never
				// reset: for n = 1, indices 0–3 are m = 0 and 4–7 are m = 1.
				for (int m = 0; m <= n; m++, lIdx += 4)
				{
					double g = mCoefs[lIdx] + aYearFrac * mCoefs[lIdx + 2];
					double h = mCoefs[lIdx + 1] + aYearFrac * mCoefs[lIdx + 3];
					double lCm = Math.Cos(m * aLon), lSm = Math.Sin(m * aLon);
					double lTmp = g * lCm + h * lSm;
					c1 += lTmp * P[n, m];
					c2 += lTmp * DP[n, m];
					c3 += m * (g * lSm - h * lCm) * P[n, m];
				}
				lFn *= lFn0;
				lBR += (n + 1) * c1 * lFn;
				lBTheta -= c2 * lFn;
				lBPhi += c3 * lFn * lInvS;
			}

			// rotate from geocentric to geodetic north
			double lPsi = lTheta - (Math.PI / 2 - aLat);
			// lPsi is the angle between geocentric and geodetic vertical; rotating by it gives the
			// geodetic northward component, while the east component is unchanged.
			double x = -lBTheta * Math.Cos(lPsi) - lBR * Math.Sin(lPsi);
			double y = lBPhi;
			// atan2 of east over north gives a signed angle, positive east; when both components
			// are exactly 0 the result is set to 0.
			return (x != 0.0 || y != 0.0) ? Math.Atan2(y, x) : 0.0;
		}
	}
}

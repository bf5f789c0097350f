using System;

namespace WelvaZo.Core
{
	/// <summary>
	/// Conversion factors between the Unit values.
	/// </summary>
	public static class UnitUtils
	{
		// Size of each unit, indexed by Unit: meters for linear units, radians (negated, to mark
		// them as angular) for angular units.
		private static readonly double[] mUnitSizes = new double[]
		{
			-1.0,                       // RADIANS
			1200.0 / 3937.0,            // US_FEET
			1.0,                        // METERS
			-Math.PI / 648000.0,        // ARC_SECONDS
			-Math.PI / 180.0,           // ARC_DEGREES
			0.3048,                     // INTERNATIONAL_FEET
			1852.0,                     // NAUTICAL_MILES
			3600.0 / 3937.0,            // YARDS (US survey)
			-Math.PI / 200.0,           // GRADES
			0.9143985307444408,         // INDIAN_YARD
			0.3047972654,               // CLARKE_FEET
			100.0 / 3937.0,             // INCHES (US survey)
			792.0 / 3937.0,             // LINKS (US survey)
			0.201166195164,             // CLARKE_LINKS
			0.3047972615,               // CAPE_FEET
			0.01,                       // CENTIMETERS
			0.001,                      // MILLIMETERS
			1000.0,                     // KILOMETERS
			20.116782494375872,         // CHAINS_BENOIT
			20.116765121552632,         // CHAINS_SEARS
			20.116756,                  // BRITISH_CHAIN_SEARS_1922_TRUNC
			0.9143917962,               // CLARKE_YARD
			1.0000135965,               // GERMAN_LEGAL_METER
			0.3047997101815088,         // GOLD_COAST_FEET
			0.9143984146160287,         // SEARS_YARD
			0.30479947153867626,        // SEARS_FEET
			1609.344,                   // MILES
			0.0254                      // INTERNATIONAL_INCHES
		};

		/// <summary>
		/// Sets aFactor so that a value in aFrom times aFactor is the value in aTo. Linear and
		/// angular units cannot be mixed; then, and for unknown units, aFactor is 0.
		/// </summary>
		public static void GetUnitConversionFactor(Unit aFrom, Unit aTo, ref double aFactor)
		{
			aFactor = 0.0;
			int lFrom = (int)aFrom;
			int lTo = (int)aTo;
			if (lFrom < 0 || lTo < 0 || lFrom >= mUnitSizes.Length || lTo >= mUnitSizes.Length)
				return;
			double lFromSize = mUnitSizes[lFrom];
			double lToSize = mUnitSizes[lTo];
			if ((lFromSize < 0) == (lToSize < 0))
				aFactor = (aFrom == aTo) ? 1.0 : lFromSize / lToSize;
		}
	}
}

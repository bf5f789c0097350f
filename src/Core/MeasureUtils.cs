using System;
using System.Linq;

namespace WelvaZo.Core
{
    /// <summary>
    /// Stateless unit and resolution helpers; map-dependent methods read Map.Configuration and
    /// Map.CoordinateMapper at call time, so results follow the current view settings.
    /// </summary>
    public static class MeasureUtils
    {
        // Exact number of uses per https://en.wikipedia.org/wiki/Conversion_of_units
        private const double UTL_FT_TO_MT = 0.3048006096012192;    // US survey foot (1200/3937 m) for conversion from Imperial/U.S. Customary to SI
        /// <summary>
        /// Conversions multiply by these factors; for example 2.5 km is 2.5 * 1000 = 2500 m.
        /// </summary>
        private const double UTL_KM_TO_MT = 1000.0;                // 1000  exact - standard prefix for kilo
        private const double UTL_MI_TO_FT = 5280;                  // 5280  exact
        private const double UTL_MI_TO_MT = 1609.3472186944373;    // 1609.3472186944373 for conversion from Imperial/U.S. Customary to SI
        /// <summary>
        /// Used only for display; 100 m shows as 100 * 3.2808333 = 328.08 ft in the Feet display
        /// mode.
        /// </summary>
        private const double UTL_MT_TO_FT = 3.2808333333333337;    // (39.37/12) = 1/UTL_FT_TO_MT
        private const double UTL_MT_TO_KM = 0.001;                 // 0.001 is recriprocal of 1000 (exact)
        private const double UTL_MT_TO_MI = 0.0006213699494949495; // 0.0006213699494949495 (ratio) for conversion from SI to Imperial/U.S. Customary
        private const double UTL_MT_TO_YD = 1.0936111111111113;    // 1/UTL_YD_TO_MT for conversions from SI to Imperial/U.S. Customary
        private const double UTL_NM_TO_MT = 1852.0;                // 1852  The length of one nautical mile is approximately one latitude minute of arc. exact, standard
        private const double UTL_YD_TO_FT = 3.0;                   // 3     exact
        private const double UTL_YD_TO_MT = 0.9144018288036574;    // 3 US survey feet, for conversion from Imperial/U.S. Customary to SI

        // static mapping between various distance units and meters or decimal degrees
        private static MeasureUtils.DistUnitInfo[] mDistUnitTable = new MeasureUtils.DistUnitInfo[]
        {
            //aDistUnit,               aConvertToMeters, aConvertToDegrees
            new MeasureUtils.DistUnitInfo(DistUnit.Chains,            20.116840233680467, 0.0),
            new MeasureUtils.DistUnitInfo(DistUnit.Feet,              UTL_FT_TO_MT,     0.0),
            new MeasureUtils.DistUnitInfo(DistUnit.Kilometers,        UTL_KM_TO_MT,     0.0),
            new MeasureUtils.DistUnitInfo(DistUnit.Meters,            1.0,              0.0),
            new MeasureUtils.DistUnitInfo(DistUnit.Miles,             UTL_MI_TO_MT,     0.0),
            new MeasureUtils.DistUnitInfo(DistUnit.Rods,              5.029210058420117, 0.0),
            new MeasureUtils.DistUnitInfo(DistUnit.Varas,             0.838,            0.0),
            new MeasureUtils.DistUnitInfo(DistUnit.Yards,             UTL_YD_TO_MT,     0.0),
            new MeasureUtils.DistUnitInfo(DistUnit.NauticalMiles,     UTL_NM_TO_MT,     0.0),   // 6076.11549   (sea mile as 1 min of latitude)
            new MeasureUtils.DistUnitInfo(DistUnit.Degrees,           0.0,              1.0),
            new MeasureUtils.DistUnitInfo(DistUnit.PercentLen,        0.0,              0.0),
            new MeasureUtils.DistUnitInfo(DistUnit.Minutes,           0.0,              1.0/60),
            new MeasureUtils.DistUnitInfo(DistUnit.Seconds,           0.0,              1.0/3600),
        };

        // static mapping between various elevation units and meters
        private static MeasureUtils.ElevUnitInfo[] mElevUnitTable = new MeasureUtils.ElevUnitInfo[]
        {
            //aElevUnit,          aMultiplier, aWholeUnits
            new MeasureUtils.ElevUnitInfo(ElevUnits.Meters,      1.0f,        Unit.METERS),
            new MeasureUtils.ElevUnitInfo(ElevUnits.Decimeters,  1.0f/10,     Unit.METERS),
            new MeasureUtils.ElevUnitInfo(ElevUnits.Centimeters, 1.0f/100,    Unit.METERS),
            new MeasureUtils.ElevUnitInfo(ElevUnits.Millimeters, 1.0f/1000,   Unit.METERS),
            new MeasureUtils.ElevUnitInfo(ElevUnits.Feet,        1.0f,        Unit.US_FEET),
            new MeasureUtils.ElevUnitInfo(ElevUnits.Decifeet,    1.0f/10,     Unit.US_FEET),
            new MeasureUtils.ElevUnitInfo(ElevUnits.Inches,      1.0f/12,     Unit.US_FEET),
            new MeasureUtils.ElevUnitInfo(ElevUnits.Centifeet,   1.0f/100,    Unit.US_FEET),
            new MeasureUtils.ElevUnitInfo(ElevUnits.Millifeet,   1.0f/1000,   Unit.US_FEET),
        };

        /// <summary>
        /// Each unit has either a meters factor or a degrees factor, not both; ConvertDistance
        /// takes a zero as "cannot convert by this route".
        /// </summary>
        private class DistUnitInfo
        {
            public DistUnit mDistUnit;
            public double mConvertToMeters;   // this is just conversion to meters
            public double mConvertToDegrees;  // this is conversion to degrees as a distance (no datum or projection aware)

            public DistUnitInfo(DistUnit aDistUnit, double aConvertToMeters, double aConvertToDegrees)
            {
                mDistUnit = aDistUnit;
                mConvertToMeters = aConvertToMeters;
                mConvertToDegrees = aConvertToDegrees;
            }
        }

        /// <summary>
        /// An elevation is stored as a fraction of a whole unit so only meters and US feet need a
        /// projection-level conversion; for example inches are 1/12 of US_FEET.
        /// </summary>
        private class ElevUnitInfo
        {
            public ElevUnits mElevUnit;
            public float     mMultiplier; // multiplier of pure whole units
            public Unit      mWholeUnits; // whole units being multiplied

            public ElevUnitInfo(ElevUnits aElevUnit, float aMultiplier, Unit aWholeUnits)
            {
                mElevUnit = aElevUnit;
                mMultiplier = aMultiplier;
                mWholeUnits = aWholeUnits;
            }
        }

        // convert projection units to generic distance unit type
        public static DistUnit GetDistUnitsFromProjUnits(Unit aProjUnits, ref double aExtraConvertFactor)
        {
            // Unknown is always overwritten because the default branch picks Degrees or Meters, so
            // callers never receive Unknown.
            DistUnit lResultDistUnit = DistUnit.Unknown;
            switch (aProjUnits)
            {
                // All foot-like and inch-like units map to Feet; the difference from the US survey
                // foot is carried by aExtraConvertFactor, not by the returned unit.
                case Unit.US_FEET:
                case Unit.INTERNATIONAL_FEET:
                case Unit.CLARKE_FEET:
                case Unit.INCHES:
                case Unit.LINKS:
                case Unit.CLARKE_LINKS:
                case Unit.CAPE_FEET:
                case Unit.GOLD_COAST_FEET:
                case Unit.SEARS_FEET:
                case Unit.INTERNATIONAL_INCHES:
                    lResultDistUnit = DistUnit.Feet;
                    break;

                case Unit.METERS:
                    lResultDistUnit = DistUnit.Meters;
                    break;

                case Unit.YARDS:
                case Unit.INDIAN_YARD:
                case Unit.CLARKE_YARD:
                case Unit.SEARS_YARD:
                    lResultDistUnit = DistUnit.Yards;
                    break;

                case Unit.KILOMETERS:
                    lResultDistUnit = DistUnit.Kilometers;
                    break;

                case Unit.CHAINS_BENOIT:
                case Unit.CHAINS_SEARS:
                case Unit.BRITISH_CHAIN_SEARS_1922_TRUNC:
                    lResultDistUnit = DistUnit.Chains;
                    break;

                case Unit.ARC_SECONDS:
                    lResultDistUnit = DistUnit.Seconds;
                    break;

                // Any remaining unit is treated as angular if it converts to arc degrees,
                // otherwise as meters, so unrecognised linear units still yield a usable factor.
                default:
                {
                    if (ProjectionUtils.GetUnitConversionFactor(aProjUnits, Unit.ARC_DEGREES) != 0.0)
                        lResultDistUnit = DistUnit.Degrees;
                    else
                        lResultDistUnit = DistUnit.Meters;
                    break;
                }
            }

            // aExtraConvertFactor scales a value in the returned DistUnit into aProjUnits; it is
            // written on every path, so its incoming value is ignored.
            switch (lResultDistUnit)
            {
                case DistUnit.Degrees:
                    aExtraConvertFactor = ProjectionUtils.GetUnitConversionFactor(aProjUnits, Unit.ARC_DEGREES);
                    break;
                case DistUnit.Seconds:
                    aExtraConvertFactor = ProjectionUtils.GetUnitConversionFactor(aProjUnits, Unit.ARC_SECONDS);
                    break;
                case DistUnit.Minutes:
                    // Minutes cannot be produced by the first switch, so this branch never runs
                    // with the shown mapping.
                    aExtraConvertFactor = ProjectionUtils.GetUnitConversionFactor(aProjUnits, Unit.ARC_DEGREES)*60.0;  // There are 60 minutes per deg
                    break;

                // Linear case: factor = (meters per projection unit) / (meters per returned unit).
                // For INTERNATIONAL_FEET mapped to Feet this is about 0.3048 / 0.3048006 =
                // 0.999998.
                default:
                {
                    // first convert from distUnit to meters then reverse and convert to projUnits
                    double lMeters = ConvertDistanceToMeters(1.0, ref lResultDistUnit);
                    double lConvToMeters = ProjectionUtils.GetUnitConversionFactor(aProjUnits, Unit.METERS);
                    // The division below needs a positive meters factor; it fails only for units
                    // the first switch sent to a linear DistUnit yet have no meters conversion.
                    exc.Assert(lConvToMeters > 0.0);
                    aExtraConvertFactor = lConvToMeters/lMeters;
                    break;
                }
            }

            return lResultDistUnit;
        }

        // convert between various distance unit types
        public static double ConvertDistance(double aDist, DistUnit aFromUnit, DistUnit aToUnit, bool aIsXDimension)
        {
            // An empty bounds and a null projection are passed on purpose, so degree/meter
            // conversion here depends on no particular map area.
            Rectangle2Dd lWorldBounds = new Rectangle2Dd();
            Projection   lProjection  = null;

            // Returning early also avoids the table lookups, so equal units pass through even for
            // PercentLen, which has no factors.
            if (aFromUnit == aToUnit)
                return aDist;

            MeasureUtils.DistUnitInfo lFromInfo = MeasureUtils.GetDistUnitInfo(aFromUnit);
            double lFromToMtsConv = lFromInfo.mConvertToMeters;
            double lFromToDegConv = lFromInfo.mConvertToDegrees;

            MeasureUtils.DistUnitInfo lToInfo = MeasureUtils.GetDistUnitInfo(aToUnit);
            double lToToMtsConv = lToInfo.mConvertToMeters;
            double lToToDegConv = lToInfo.mConvertToDegrees;

            // check for simpler conversions that don't involve datums or projections
            if (lFromToMtsConv > 0.0 && lToToMtsConv > 0.0)
                return aDist * lFromToMtsConv/ lToToMtsConv;
            else if (lFromToDegConv > 0.0 && lToToDegConv > 0.0)
                return aDist * lFromToDegConv/ lToToDegConv;

            // need to get more complicated and include datum conversion where necessary
            if (lFromToMtsConv > 0.0)
                aDist *= lFromToMtsConv;
            else if (lFromToDegConv > 0.0)
                // get degrees as distance in meters
                aDist = CoordinateTransforms.ConvertDistance(aDist*lFromToDegConv, Unit.ARC_DEGREES, Unit.METERS, aIsXDimension, lWorldBounds, lProjection);
            else
                return 0.0;

            // Past this point aDist is in meters; a target unit with neither factor, such as
            // PercentLen, yields 0.0 instead of a value.
            if (lToToMtsConv > 0.0)
                aDist /= lToToMtsConv;
            else if (lToToDegConv > 0.0)
            {
                // first convert to meters as a distance then to degrees
                aDist = CoordinateTransforms.ConvertDistance(aDist, Unit.METERS, Unit.ARC_DEGREES, aIsXDimension, lWorldBounds, lProjection);
                // The result is in whole degrees, so dividing by 1/60 or 1/3600 turns it into
                // minutes or seconds.
                aDist /= lToToDegConv;
            }
            else
                return 0.0;

            return aDist;
        }

        // convert current dist units to meters.
        public static double ConvertDistanceToMeters(double aDist, ref DistUnit aDistUnit)
        {
            // An unknown unit leaves 0.0; angular units also give 0.0 because their meters factor
            // is zero.
            double lConvertedDist = 0.0;
            MeasureUtils.DistUnitInfo lDistUnitInfo = GetDistUnitInfo(aDistUnit);
            if (lDistUnitInfo != null)
                lConvertedDist = aDist*lDistUnitInfo.mConvertToMeters;
            return lConvertedDist;
        }

        // convert Meters to current dist units.
        public static double ConvertDistanceFromMeters(double aDist, DistUnit aDistUnit)
        {
            double retDist = 0.0;
            MeasureUtils.DistUnitInfo lInfo = GetDistUnitInfo(aDistUnit);
            if (lInfo != null)
                retDist = lInfo.mConvertToMeters == 0.0 ? 0.0 : aDist/lInfo.mConvertToMeters;
            return retDist;
        }

        // convert between various elevation unit types
        public static float ConvertElevation(float aElev, ElevUnits aFromUnits, ElevUnits aToUnits)
        {
            // Equal units, or either unit outside the Meters..Millifeet range, return the input
            // unchanged, so a bad unit never produces a scaled value.
            if (aFromUnits == aToUnits ||
                !MathUtils.IsValueInRange((sbyte)aFromUnits, (sbyte)ElevUnits.Meters, (sbyte)ElevUnits.Millifeet) ||
                !MathUtils.IsValueInRange((sbyte)aToUnits, (sbyte)ElevUnits.Meters, (sbyte)ElevUnits.Millifeet))
                return aElev;

            // Steps to meters: scale to whole units, then convert whole units to meters. For 120
            // inches: 120 * (1/12) = 10 US feet, about 3.048 m.
            if (aFromUnits != ElevUnits.Meters)
            {
                MeasureUtils.ElevUnitInfo lElevInfo = GetElevUnitInfo(aFromUnits);
                aElev *= lElevInfo.mMultiplier;
                ProjectionUtils.ConvertValue(ref aElev, lElevInfo.mWholeUnits, Unit.METERS);
            }

            // Mirror of the first step in reverse order: meters to whole units, then divide out
            // the fraction.
            if (aToUnits != ElevUnits.Meters)
            {
                MeasureUtils.ElevUnitInfo lElevInfo = GetElevUnitInfo(aToUnits);
                ProjectionUtils.ConvertValue(ref aElev, Unit.METERS, lElevInfo.mWholeUnits);
                aElev /= lElevInfo.mMultiplier;
            }

            return aElev;
        }

        // get current map viewer distance units from meters
        public static double GetDistanceInDisplayUnit(double aDistMeter)
        {
            double lDisplayDist = aDistMeter;
            // Only meters and feet are handled; any other setting asserts and returns the meter
            // value unchanged.
            switch (Map.Configuration.MapViewLinearUnits)
            {
                case Configuration.LinearUnits.Meters:
                    break;

                case Configuration.LinearUnits.Feet:
                    lDisplayDist *= UTL_MT_TO_FT;
                    break;

                default:
                    exc.Assert(false);
                    break;
            }
            return lDisplayDist;
        }

        // get abbreviation of current map viewer's distance unit for display purpose
        public static string GetDisplayUnitAbbr()
        {
            switch (Map.Configuration.MapViewLinearUnits)
            {
                case Configuration.LinearUnits.Meters:
                    return "m";

                case Configuration.LinearUnits.Feet:
                    return "ft";

                default:
                    exc.Assert(false);
                    break;
            }
            // Reached only when the setting is neither meters nor feet.
            return "";
        }

        // convert any length unit to display unit with unit attached for readibility
        public static string GetCompactDistanceInDisplayUnit(double aDistMeter)
        {
            string lText = "";
            Configuration.LinearUnits lCurrUnit = Map.Configuration.MapViewLinearUnits;
            switch (lCurrUnit)
            {
                case Configuration.LinearUnits.Meters:
                    // Switches to km at 1000 m, so 999.9 m prints "999.9 m" and 1500 m prints "1.5
                    // km".
                    if (aDistMeter < UTL_KM_TO_MT)
                        lText = string.Format("{0:0.0} m", aDistMeter);
                    else
                        lText = string.Format("{0:0.0} km", aDistMeter / UTL_KM_TO_MT);

                    break;

                case Configuration.LinearUnits.Feet:
                    double lDisplayDist = aDistMeter * UTL_MT_TO_FT;
                    // Switches to miles at 5280 ft; 10000 ft prints "1.9 mi".
                    if (lDisplayDist < UTL_MI_TO_FT)
                        lText = string.Format("{0:0.0} ft", lDisplayDist);
                    else
                        lText = string.Format("{0:0.0} mi", lDisplayDist / UTL_MI_TO_FT);

                    break;

                default:
                    exc.Assert(false);
                    break;
            }
            return lText;
        }

        // this calculates the resolution of the map viewport in meters (like looking out an airplane)
        public static double GetViewMetersPerPixel()
        {
            Rectangle2Dd aWorldRect = Map.CoordinateMapper.GetWorldBounds();
            Rectangle2Dd aViewRect = Map.CoordinateMapper.GetViewportBounds();

            // Normalised first so Width and Height are not negative when the viewport bounds are
            // stored flipped.
            aViewRect.Normalize();
            if (aWorldRect.IsEmpty() || aViewRect.IsEmpty())
                return 0.0;

            return GetMetersPerPixel(aWorldRect, aViewRect.Width(), aViewRect.Height());
        }

        // this calculates the resolution of an image assuming a specific bounds and size (like satellite resolution)
        public static double GetMetersPerPixel(Rectangle2Dd aWorldRect, double aPixWidth, double aPixHeight, Projection aProj = null, bool aUseAuthalicDist = false, bool aForScaleBarOrFont = false)
        {
            // A null projection falls back to the global projection, which may itself be null; the
            // great circle branch below then handles it.
            if (aProj == null)
                aProj = CoordinateTransforms.GlobalProjection;

            double lHypot = 0.0;
            if (aProj != null)
            {
                // if this a distorted projection (i.e. not equal area nor conform), then let's use the
                // area of the bounding box to compute the scale with which to divide the view area in
                // square meters by to get the size of an individual pixel.  This gives us scale bars
                // and font sizes that aren't overly large or small so that scaling images down (which
                // always distorts the pixels deliberately especially when done by software) doesn't
                // create such large distortion that the scale bar or font sizes become too small.
                if ((aProj.IsDistortedProjection() && !aUseAuthalicDist) && aForScaleBarOrFont)
                {
                    // Per-pixel width and height in projection units give the box whose area,
                    // rooted, is meters per pixel.
                    double lDistortAreaBoundingBox = CalcAreaBox(aWorldRect.Center(), aWorldRect.Width()/aPixWidth, aWorldRect.Height()/aPixHeight, aProj, AreaUnits.SqMeters);

                    if (lDistortAreaBoundingBox > 0.0)
                        return Math.Sqrt(lDistortAreaBoundingBox);
                }

                double lWidth  = aWorldRect.Width();
                double lHeight = aWorldRect.Height();

                Unit lUnitBase = aProj.GetUnit();
                bool lConvToMeters = 0.0 != ProjectionUtils.GetUnitConversionFactor(lUnitBase, Unit.METERS);
                if (lConvToMeters)      // if linear units convert to meters first
                {
                    ProjectionUtils.ConvertValue(ref lWidth, lUnitBase, Unit.METERS);
                    ProjectionUtils.ConvertValue(ref lHeight, lUnitBase, Unit.METERS);
                }
                else
                {
                    // otherwise convert to degrees then convert degrees as a distance to meters
                    ProjectionUtils.ConvertValue(ref lHeight, lUnitBase, Unit.ARC_DEGREES);
                    // Meters per degree of latitude on an authalic sphere or on the equator; only
                    // height is converted, since longitude degrees shrink with latitude.
                    lHeight *= aUseAuthalicDist ? CoordinateTransforms.DegreesToMetersAuthalic : CoordinateTransforms.DegreesToMeters;  // just for setting the range, close enough
                }

                // Height per pixel is preferred; the diagonal below is a fallback for zero height
                // or zero pixel height.
                if (lHeight > 0.0 && aPixHeight > 0.0)
                    return lHeight/aPixHeight;

                // Hypot is taken only when both sides are in meters; for degree units width was
                // never converted.
                if (lConvToMeters)
                    lHypot = MathUtils.Hypot(lWidth, lHeight);
            }

            // Uses the corner-to-corner diagonal, so this is the ground distance per diagonal
            // pixel.
            if (0.0 == lHypot)  // if not meters with above code then other units or no projection, calculate great circle distance
                lHypot = CoordinateTransforms.CalculateGreatCircleDistance(aWorldRect.LowerLeft, aWorldRect.UpperRight, aProj, false, true, false);

            if (lHypot <= 0.0)
                return 0.0;

            // A zero pixel size gives 0.0 instead of dividing by zero.
            double lPixDiag = MathUtils.Hypot(aPixWidth, aPixHeight);
            if (lPixDiag > 0.0)
                return lHypot/lPixDiag;

            return 0.0;
        }

        // this calculates the resolution for the map view or the export image depending upon the flag
        // always computes on demand with current data since it happens infrequently
        public static double GetMetersPerPixel(bool aGetExportIfAvailable, bool aForScaleBarOrFont = false)
        {
            // aGetExportIfAvailable has no effect here: the map view's world bounds are used with
            // the viewport bounds as the pixel size.
            return GetMetersPerPixel(Map.CoordinateMapper.GetWorldBounds(), Math.Abs(Map.CoordinateMapper.GetViewportBounds().Width()), Math.Abs(Map.CoordinateMapper.GetViewportBounds().Height()), null, false, aForScaleBarOrFont);
        }

        // Returns the rect that results from expanding the input rect so that its perimeter is
        // at least the specified distance, aExpandDistM, from its perimeter in all directions.
        public static Rectangle2Dd ExpandRectangle(Rectangle2Dd aRect, double aExpandDistM, Projection aProj, bool aAddSlack = true)
        {
            Rectangle2Dd lExpandedRect = new Rectangle2Dd();

            if (aProj == null)
                aProj = CoordinateTransforms.GlobalProjection;

            // If the projection units is in terms of meters, then this is easier
            double lUnitConv = ProjectionUtils.GetUnitConversionFactor(Unit.METERS, aProj.GetUnit());
            // A positive factor means the projection unit is linear, so the distance can be added
            // directly to each side.
            if (lUnitConv > 0)
            {
                // the meters are readily convertible so get distance in projection units
                double lExpandDist = aExpandDistM * lUnitConv;
                lExpandedRect.SetPoints(aRect.Left - lExpandDist, aRect.Bottom - lExpandDist, aRect.Right + lExpandDist, aRect.Top + lExpandDist);

                // calculate the bounding box of the set of points projected aExpandDistM away from the extrema of the view area
                Point2Dd[] lEdgeCenterPts = new Point2Dd[4] { new Point2Dd(aRect.Center().X, aRect.Top), new Point2Dd(aRect.Right, aRect.Center().Y),
                                                              new Point2Dd(aRect.Center().X, aRect.Bottom), new Point2Dd(aRect.Left, aRect.Center().Y) };

                // Each edge midpoint is projected outward at 0, 90, 180 and 270 degrees in turn,
                // matching the order top, right, bottom, left.
                PolyPoint pp = new PolyPoint(4);
                for (int ii = 0; ii < 4; ii++)
                    pp.Add(ProjectPointAlongBearing(lEdgeCenterPts[ii], aProj, MathUtils.DegToRad(ii * 90.0), aExpandDistM, false));

                Rectangle2Dd lExtremaRect = pp.CalculateBoundingRect();

                // the final rect is the union of the input rect and the expansion rect
                lExpandedRect.UnionWith(lExtremaRect);
            }
            else // the view units are in lat,lon probably.
            {
                // get expandDistM in projection units under the assumption that it is degrees
                lUnitConv = ProjectionUtils.GetUnitConversionFactor(Unit.ARC_DEGREES, aProj.GetUnit());
                // A zero factor would divide by zero in the rectangle below.
                exc.Assert(lUnitConv != 0);

                Rectangle2Dd lDegreesRect = new Rectangle2Dd(aRect.Left / lUnitConv, aRect.Bottom / lUnitConv, aRect.Right / lUnitConv, aRect.Top / lUnitConv);

                double lCenterLat = lDegreesRect.Center().Y;

                // meters to degrees in latitude
                double lDegExpandDistLat = aExpandDistM / CoordinateTransforms.DegreesToMeters;

                // meters to degrees in longitude (convergence at higher latitudes)
                double lCosLat = Math.Cos(MathUtils.DegToRad(lCenterLat));
                // Cosine of 90 degrees latitude is zero, so at a pole the longitude growth falls
                // back to the latitude amount. At 60 degrees, 1000 m gives 0.00898 deg lat and
                // 0.01797 deg lon.
                double lDegExpandDistLon = lCosLat == 0 ? lDegExpandDistLat : lDegExpandDistLat / lCosLat;
                lDegreesRect.InflateRect(lDegExpandDistLon, lDegExpandDistLat);

                lExpandedRect.SetPoints(lDegreesRect.Left * lUnitConv, lDegreesRect.Bottom * lUnitConv, lDegreesRect.Right * lUnitConv, lDegreesRect.Top * lUnitConv);
            }

            // No matter what, expand by 1% to allow for some additional pixel area
            if (aAddSlack)
                lExpandedRect.InflateRect(lExpandedRect.Width() * 0.01, lExpandedRect.Height() * 0.01);

            return lExpandedRect;
        }

        // Given a rect bounding box centered at aCenterPt with the specified width and height, determine
        // the area within the box. 
        public static double CalcAreaBox(Point2Dd aCenterPt, double aWidth, double aHeight, Projection aProj = null, AreaUnits aAreaUnits = AreaUnits.SqMeters)
        {
            // Always returns 0.0, so the distorted-projection branch in GetMetersPerPixel never
            // returns from there.
            exc.Assert(false);
            return 0.0;
        }

        // calculate distance between two points using projection and datum as appropriate
        // flat earth distance is good to 1/3 meter out of 12+ meters at over 200 miles distance when they are relatively equal latitudes.
        public static double CalcDistance(Point2Dd aFromPoint, Point2Dd aToPoint, bool aFlatEarth = false)
        {
            // Identical points return 0 before any projection is used.
            if (aFromPoint.Equals(aToPoint))
                return 0.0;

            double lDistance = 0;
            if (aFlatEarth)
                lDistance = CoordinateTransforms.CalculateFlatEarthDistance(aFromPoint, aToPoint, null);
            else
                lDistance = CoordinateTransforms.CalculateGreatCircleDistance(aFromPoint, aToPoint, null, true, false, false);

            // A zero result is treated as a failure (-1) when no projection is set, or when the
            // flat earth distance shows the points are more than 0.1 apart.
            if (0.0 == lDistance)
            {
                // need to test against near zero values for flat earth since floats have extremely low precision
                if (CoordinateTransforms.GlobalProjection == null)
                    lDistance = -1.0;
                else if (!aFlatEarth && CoordinateTransforms.CalculateFlatEarthDistance(aFromPoint, aToPoint, null) > 0.1)
                    lDistance = -1.0;
            }

            // Any negative result is reported as -1.0, the single failure value callers test for.
            return (lDistance >= 0.0 ? lDistance : -1.0);
        }

        // Project a point from a start point along a theta bearing for a given projected distance (meters).
        // aUseGridBearing lets you switch to information based on lat lon or the projected grid.
        public static Point2Dd ProjectPointAlongBearing(Point2Dd aStartPt, Projection aProj, double aTheta, double aProjDistMeters, bool aUseGridBearing = false)
        {
            double lLon = aStartPt.X;
            double lLat = aStartPt.Y;

            // The point is projected through lat/lon; aUseGridBearing = true skips this and always
            // falls through to the assert, returning the start point.
            if (!aUseGridBearing && aProj.ProjectPointToLatLon(ref lLon, ref lLat))
            {
                Point2Dd lProjPoint = ProjectLatLonAlongBearing(new Point2Dd(lLon, lLat), aTheta, aProjDistMeters);

                lLon = lProjPoint.X;
                lLat = lProjPoint.Y;

                if (aProj.ProjectPointFromLatLon(ref lLon, ref lLat))
                    return new Point2Dd(lLon, lLat);
            }

            exc.Assert(false);
            return aStartPt;
        }

        // Project a point from a start point along a theta bearing a given number of meters.  This assumes
        // the point is in lat lon so it is one of many utility functions here for the same types of functionality.
        private static Point2Dd ProjectLatLonAlongBearing(Point2Dd aStartPt, double aTheta, double aProjDistMeters)
        {
            Point2Dd lEndPoint = new Point2Dd(aStartPt);
            // aTheta is in radians, but the Vincenty routine takes degrees.
            if (CoordinateTransforms.ProjectLatLonAlongBearingVincenty(ref lEndPoint, MathUtils.RadToDeg(aTheta), aProjDistMeters))
                return lEndPoint;

            exc.Assert(false);
            return aStartPt;
        }

        // some kind of fast approximation of the hypotenuse (from GM Core code)
        public static int FastHypotenuse(int aDX, int aDY)
        {
            aDX = Math.Abs(aDX);
            aDY = Math.Abs(aDY);

            int lMax = Math.Max(aDX, aDY);
            int lMin = Math.Min(aDX, aDY);

            // Estimates max * 7/8 + min / 2 and never less than max; for (3, 4): ((32-4)/4 + 3)/2
            // = 5.
            return Math.Max(((((lMax << 3) - lMax) >> 2) + lMin) >> 1, lMax);
        }

        // return map entry using generic distance unit type
        private static MeasureUtils.DistUnitInfo GetDistUnitInfo(DistUnit aDistUnit)
        {
            foreach (MeasureUtils.DistUnitInfo lInfo in mDistUnitTable)
                if (lInfo.mDistUnit == aDistUnit)
                    return lInfo;

            // Callers that dereference the result fail on an unknown unit; the distance
            // conversions check for null.
            exc.Assert(false);
            return null;
        }

        // return map entry using generic elevation unit type
        private static MeasureUtils.ElevUnitInfo GetElevUnitInfo(ElevUnits aElevUnits)
        {
            foreach (MeasureUtils.ElevUnitInfo lInfo in mElevUnitTable)
                if (lInfo.mElevUnit == aElevUnits)
                    return lInfo;

            // The range check in ConvertElevation keeps units that reach this point inside the
            // table.
            exc.Assert(false);
            return null;
        }
    }
}

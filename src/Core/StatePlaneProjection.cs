/*
 * Maps coordinates between latitude/longitude and a State Plane zone by building a Transverse
 * Mercator or Lambert Conformal Conic projection from zone parameters. On top of that projection
 * it can apply a scale about a chosen center point and an extra false easting and northing. The
 * datum decides whether the NAD83 or the NAD27 parameter set is used. A zone can be given as a
 * FIPS code or as a BLM code, which is translated to FIPS. The built projection is cached in
 * mSourceProj and rebuilt when the zone or a State Plane attribute changes; before each point
 * conversion the current datum and unit are pushed into it.
 */
using System;

namespace WelvaZo.Core
{
    /// <summary>
    /// Adds the zone lookup, the extra scale and offsets, and the cached source projection to the
    /// zone, datum and unit that ZonedProjection keeps.
    /// </summary>
    public class StatePlaneProjection : ZonedProjection
    {
        /// <summary>
        /// Starts at zone 0 with NAD83 and feet, clears the State Plane adjustments, and then calls
        /// SetDefaults, so whatever SetDefaults sets wins over these values.
        /// </summary>
        public StatePlaneProjection()
            : base(0, Datum.NAD83, Unit.FEET)
        {
            mExtraFalseEasting = 0;
            mExtraFalseNorthing = 0;
            mScaleCenterEasting = 0;
            mScaleCenterNorthing = 0;
            mScaleFactor = 1;
            mSourceProj = null;
            SetDefaults();
        }

        /// <summary>
        /// Clears all adjustments and leaves mSourceProj null after the base constructor has run,
        /// so point conversions return false until SetZone or a changed State Plane attribute
        /// builds the source projection.
        /// </summary>
        public StatePlaneProjection(int aZone, Datum aDatum, Unit aUnit)
            : base(aZone, aDatum, aUnit)
        {
            mExtraFalseEasting = 0;
            mExtraFalseNorthing = 0;
            mScaleCenterEasting = 0;
            mScaleCenterNorthing = 0;
            mScaleFactor = 1;
            mSourceProj = null;
        }

        /// <summary>
        /// Copies the adjustments and gives the copy its own clone of the cached projection, so the
        /// datum and unit that conversions push into one instance never reach the other's cache.
        /// </summary>
        public StatePlaneProjection(StatePlaneProjection aProj)
            : base(aProj)
        {
            mExtraFalseEasting = aProj.mExtraFalseEasting;
            mExtraFalseNorthing = aProj.mExtraFalseNorthing;
            mScaleCenterEasting = aProj.mScaleCenterEasting;
            mScaleCenterNorthing = aProj.mScaleCenterNorthing;
            mScaleFactor = aProj.mScaleFactor;
            // When the source has no cached projection the copy keeps the default null and must be
            // rebuilt before it can convert points.
            if (aProj.mSourceProj != null)
                mSourceProj = aProj.mSourceProj.Clone();
        }

        /// <summary>
        /// Accepts a code found in either zone table, or else a BLM code translated to FIPS, and
        /// stores 0 for anything else. The current datum plays no part in this check, so a code
        /// listed only for the other datum is still accepted.
        /// </summary>
        public override void SetZone(int aZone)
        {
            bool found = false;
            // The NAD83 table is searched first and then the NAD27 table, so a code listed in
            // either one is taken as a FIPS code as it stands.
            foreach (ZoneInfo info in mNAD83ZoneInfoList)
            {
                if (aZone == info.mZone)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                foreach (ZoneInfo info in mNAD27ZoneInfoList)
                {
                    if (aZone == info.mZone)
                    {
                        found = true;
                        break;
                    }
                }
            }

            // BLM codes are tried only after both FIPS searches fail. A BLM code that is also a
            // FIPS code never gets translated: 3101 stays New York East and is never mapped to
            // Alabama East (101), and 4801 stays Wisconsin North. A BLM code such as 6126 matches
            // no FIPS entry and becomes 5002.
            if (!found)
            {
                // check if this was given by old BLM numbers
                foreach (BLMtoFIPSMapping map in mBLMtoFIPSMapping)
                {
                    if (aZone == map.mBLMZone)
                    {
                        aZone = map.mFIPSZone;
                        found = true;
                        break;
                    }
                }
            }
            // An unrecognised code becomes zone 0 instead of raising an error, and the rebuild
            // below then gets whatever GetParams returns for zone 0.
            if (!found)
                aZone = 0;

            // The base zone must be set first because GetSourceProjection reads GetZone(). The
            // cache is rebuilt from the new zone together with the current datum, unit and
            // rotation.
            base.SetZone(aZone);
            mSourceProj = GetSourceProjection();
        }

        /// <summary>
        /// Returns a newly built projection on each call instead of the cached one, so the caller
        /// can change it freely. It carries none of the scale or extra false offsets.
        /// </summary>
        public override Projection GetBaseProjection()
        {
            return GetSourceProjection();
        }

        /// <summary>
        /// Compares in one of two ways. Against another SPCS projection, the zone, scale settings
        /// and extra offsets must match and the base comparison must agree. Against any other
        /// projection system, the comparison is handed to the equivalent source projection, and
        /// only when this instance adds no scale or offset.
        /// </summary>
        public override bool Equals(Projection aProj)
        {
            // A projection that reports SPCS but is not a StatePlaneProjection makes the cast
            // below yield null, and the method returns false.
            if (aProj.GetProjectionSystem() == ProjSys.SPCS)
            {
                StatePlaneProjection nad27Proj = aProj as StatePlaneProjection;
                // Offsets and scale centers are compared within 0.001 and the scale factor within
                // 1e-10. The scale factor needs the much tighter tolerance because it multiplies
                // whole coordinates.
                if (nad27Proj != null && GetZone() == nad27Proj.GetZone()
                    && AreValuesClose(mScaleCenterEasting, nad27Proj.mScaleCenterEasting, 0.001, false)
                    && AreValuesClose(mScaleCenterNorthing, nad27Proj.mScaleCenterNorthing, 0.001, false)
                    && AreValuesClose(mScaleFactor, nad27Proj.mScaleFactor, 1e-10, false)
                    && AreValuesClose(mScaleCenterEasting, nad27Proj.mScaleCenterEasting, 0.001, false)
                    && AreValuesClose(mExtraFalseEasting, nad27Proj.mExtraFalseEasting, 0.001, false)
                    && AreValuesClose(mExtraFalseNorthing, nad27Proj.mExtraFalseNorthing, 0.001, false))
                {
                    // The base class comparison still decides whatever it holds, such as datum and
                    // unit, once the State Plane values have matched.
                    return base.Equals(nad27Proj);
                }
            }
            else if (GetDatum() == aProj.GetDatum() && mScaleFactor == 1
                && mExtraFalseEasting == 0 && mExtraFalseNorthing == 0)
            {
                // How likely is it that you would switch from a different projection to NAD 27 SPCS
                //  with this datum, non-scaled, and there not be any other values that match?
                Projection equivProj = GetSourceProjection();
                // GetSourceProjection returns null for a zone with no parameters or an unhandled
                // zone type, and the comparison then ends in false.
                if (equivProj != null)
                    return equivProj.Equals(aProj);
            }
            // Reached for unequal SPCS values, for scaled or offset instances compared against
            // other systems, and for a different datum.
            return false;
        }

        /// <summary>
        /// A deep copy made through the copy constructor, which includes a separate clone of the
        /// cached source projection.
        /// </summary>
        public override Projection Clone()
        {
            return new StatePlaneProjection(this);
        }

        public override ProjSys GetProjectionSystem()
        {
            return ProjSys.SPCS;
        }

        public override String GetWktString()
        {
            return "";
        }

        /// <summary>
        /// Runs the source projection first. It then scales the result about the scale center and
        /// finally adds the extra false offsets. The order matters because the extra offsets must
        /// not be scaled.
        /// </summary>
        public override bool ProjectPointFromLatLon(ref double aX, ref double aY)
        {
            // With no cached projection, which is the state after the zone constructor or after a
            // failed rebuild, the point is left as it is and false is returned.
            if (mSourceProj != null)
            {
                // Datum and unit are pushed into the cached source projection on every call, so a
                // change made through the base class since the cache was built still reaches the
                // projection. A datum change that selects the other zone parameter set rebuilds it.
                if (UseNAD83(mSourceProj.GetDatum()) != UseNAD83(GetDatum()))
                    mSourceProj = GetSourceProjection();
                // If the datum-triggered rebuild fails, the cache stays null and every later call
                // returns false until SetZone or a changed attribute builds it again.
                if (mSourceProj == null)
                    return false;
                mSourceProj.SetDatum(GetDatum());
                mSourceProj.SetUnit(GetUnit());

                // The source projection works in the unit just pushed into it, so aX and aY come
                // back in this projection's unit.
                if (!mSourceProj.ProjectPointFromLatLon(ref aX, ref aY))
                    return false;

                // The offsets and scale center are multiplied by the meters-to-unit factor, so
                // they are held in meters whatever output unit is chosen.
                double unitConversionFactor = ProjectionUtils.GetUnitConversionFactor(Unit.METERS, GetUnit());
                // A factor of 1 or 0 means no extra scaling. Skipping 0 keeps every point from
                // collapsing onto the center here and keeps the inverse from dividing by zero. For
                // example, in meters with center easting 200 and factor 0.5, a source easting of
                // 1000 becomes (1000 - 200) * 0.5 + 200 = 600.
                if (mScaleFactor != 1 && mScaleFactor != 0)
                {
                    aX = aX - mScaleCenterEasting * unitConversionFactor;
                    aY = aY - mScaleCenterNorthing * unitConversionFactor;
                    
                    aX = aX * mScaleFactor;
                    aY = aY * mScaleFactor;

                    aX = aX + mScaleCenterEasting * unitConversionFactor;
                    aY = aY + mScaleCenterNorthing * unitConversionFactor;
                }

                // These offsets are added after scaling and are never scaled. Continuing the
                // example, an extra false easting of 50 turns 600 into 650.
                aX = aX + mExtraFalseEasting * unitConversionFactor;
                aY = aY + mExtraFalseNorthing * unitConversionFactor;
                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Undoes the forward steps in reverse order. It removes the extra offsets, then reverses
        /// the scale about its center, and then runs the source projection's inverse. From the
        /// forward example, 650 - 50 = 600, (600 - 200) / 0.5 + 200 = 1000, and 1000 goes to the
        /// source projection.
        /// </summary>
        public override bool ProjectPointToLatLon(ref double aX, ref double aY)
        {
            if (mSourceProj != null)
            {
                // Rebuilds the cache when the datum now selects the other parameter set, as the
                // forward conversion does, and pushes the same datum and unit before any
                // arithmetic.
                if (UseNAD83(mSourceProj.GetDatum()) != UseNAD83(GetDatum()))
                    mSourceProj = GetSourceProjection();
                // This early return happens before aX and aY are changed. After this point the
                // inputs are overwritten even if the source projection's inverse then fails.
                if (mSourceProj == null)
                    return false;
                mSourceProj.SetDatum(GetDatum());
                mSourceProj.SetUnit(GetUnit());
                double unitConversionFactor = ProjectionUtils.GetUnitConversionFactor(Unit.METERS, GetUnit());

                // The extra offsets are removed first because the forward conversion added them
                // last, after scaling.
                aX = aX - mExtraFalseEasting * unitConversionFactor;
                aY = aY - mExtraFalseNorthing * unitConversionFactor;

                // The same 1-or-0 test as the forward conversion keeps the two directions paired.
                // A factor of 0 therefore never reaches the division below.
                if (mScaleFactor != 1 && mScaleFactor != 0)
                {
                    aX = aX - mScaleCenterEasting * unitConversionFactor;
                    aY = aY - mScaleCenterNorthing * unitConversionFactor;

                    aX = aX / mScaleFactor;
                    aY = aY / mScaleFactor;

                    aX = aX + mScaleCenterEasting * unitConversionFactor;
                    aY = aY + mScaleCenterNorthing * unitConversionFactor;
                }

                // The result, and whether the conversion succeeded, come entirely from the source
                // projection once the State Plane adjustments are removed.
                return mSourceProj.ProjectPointToLatLon(ref aX, ref aY);
            }
            return false;
        }

        /// <summary>
        /// Applies the base range check first, then also rejects latitudes beyond 89 degrees north
        /// or south. For example, 89.0 passes and 89.5 fails.
        /// </summary>
        public override bool CheckCoordinateRange(double aLatitude, double aLongitude)
        {
           if (!base.CheckCoordinateRange(aLatitude,aLongitude))
              return false;

           return (aLatitude <= 89.0 && aLatitude >= -89.0);
        }

        /// <summary>
        /// Answers the five State Plane adjustments and the zone here and passes every other
        /// attribute to the base class. The adjustments are reported in the meters they are stored
        /// in.
        /// </summary>
        public override bool GetAttributeValue(ProjAttr aAttr, ref double aVal)
        {
            switch (aAttr)
            {
                case ProjAttr.STATE_PLANE_EXTRA_FALSE_EASTING:
                    aVal = mExtraFalseEasting;
                    return true;
                case ProjAttr.STATE_PLANE_EXTRA_FALSE_NORTHING:
                    aVal = mExtraFalseNorthing;
                    return true;
                case ProjAttr.STATE_PLANE_SCALE_CENTER_EASTING:
                    aVal = mScaleCenterEasting;
                    return true;
                case ProjAttr.STATE_PLANE_SCALE_CENTER_NORTHING:
                    aVal = mScaleCenterNorthing;
                    return true;
                case ProjAttr.STATE_PLANE_SCALE_FACTOR:
                    aVal = mScaleFactor;
                    return true;
                // The integer zone is returned widened to double, so it is the already-normalised
                // zone, for example 101 after a BLM code 3101 has been given for a NAD27-only
                // setup.
                case ProjAttr.ZONE:
                    aVal = GetZone();
                    return true;
                default:
                    return base.GetAttributeValue(aAttr, ref aVal);
            }
        }

        /// <summary>
        /// Each State Plane adjustment is stored and the cache is rebuilt only when the new value
        /// differs exactly from the old one. Every handled case returns true, even for a zone code
        /// that SetZone turns into 0.
        /// </summary>
        public override bool SetAttributeValue(ProjAttr aAttr, double aVal)
        {
            switch (aAttr)
            {
                case ProjAttr.STATE_PLANE_EXTRA_FALSE_EASTING:
                    // A rebuild builds a fresh projection from the current zone, datum, unit and
                    // rotation, so it also discards any datum and unit pushed into the old cache.
                    if (mExtraFalseEasting != aVal)
                    {
                        mExtraFalseEasting = aVal;
                        mSourceProj = GetSourceProjection();
                    }
                    return true;
                case ProjAttr.STATE_PLANE_EXTRA_FALSE_NORTHING:
                    if (mExtraFalseNorthing != aVal)
                    {
                        mExtraFalseNorthing = aVal;
                        mSourceProj = GetSourceProjection();
                    }
                    return true;
                case ProjAttr.STATE_PLANE_SCALE_CENTER_EASTING:
                    if (mScaleCenterEasting != aVal)
                    {
                        mScaleCenterEasting = aVal;
                        mSourceProj = GetSourceProjection();
                    }
                    return true;
                case ProjAttr.STATE_PLANE_SCALE_CENTER_NORTHING:
                    if (mScaleCenterNorthing != aVal)
                    {
                        mScaleCenterNorthing = aVal;
                        mSourceProj = GetSourceProjection();
                    }
                    return true;
                // This value has no range check here. Storing 0 or 1 turns the extra scaling off
                // in both conversion directions.
                case ProjAttr.STATE_PLANE_SCALE_FACTOR:
                    if (mScaleFactor != aVal)
                    {
                        mScaleFactor = aVal;
                        mSourceProj = GetSourceProjection();
                    }
                    return true;
                case ProjAttr.ZONE:
                    // The double is truncated toward zero by the cast, so 101.9 is treated as 101,
                    // and it then goes through the same lookup and BLM translation as any other
                    // zone code.
                    SetZone((int)aVal);
                    return true;
                default:
                    return base.SetAttributeValue(aAttr, aVal);
            }
        }

        /// <summary>
        /// Empties the caller's list and fills it with one entry per NAD27 table row, in table
        /// order, with names such as "Alabama - East (FIPS 101)". Codes listed twice in the table,
        /// such as 1900 and 5201, appear twice in the result.
        /// </summary>
        public static void GetNAD27ZoneInfoList(ZoneInfoList aInfoList)
        {
            aInfoList.Clear();
            foreach (ZoneInfo info in mNAD27ZoneInfoList)
            {
                aInfoList.Add(new ZoneInfo(info.mZone, GetFullZoneName(info)));
            }
        }

        /// <summary>
        /// Fills the caller's list in the same way from the NAD83 table, after clearing it.
        /// </summary>
        public static void GetNAD83ZoneInfoList(ZoneInfoList aInfoList)
        {
            aInfoList.Clear();
            foreach (ZoneInfo info in mNAD83ZoneInfoList)
            {
                aInfoList.Add(new ZoneInfo(info.mZone, GetFullZoneName(info)));
            }
        }

        /// <summary>
        /// Asks StatePlaneUtils for the zone's parameters and zone type, using flag 1 for the NAD83
        /// set and 0 for the NAD27 set. It then builds the matching projection with this instance's
        /// datum, unit and rotation angle.
        /// </summary>
        public Projection GetSourceProjection()
        {
            // Nine slots are allocated because GetParams fills the array in place. The entries
            // read below are at indices 2 through 8.
            double[] zoneParams = new double[9];
            int aType = -1;
            // The datum decides the parameter set, so the same FIPS code can give different
            // parameters under NAD27 and NAD83.
            bool useNAD83 = UseNAD83(GetDatum());
            int retVal = StatePlaneUtils.GetParams(GetZone(), useNAD83 ? 1 : 0, ref aType, zoneParams);
            // GetParams reports failure with -1, for example for a code it has no parameters for.
            // The method then returns null, and the point conversions return false.
            if (retVal == -1)
                return null;

            Projection result = null;
            // aType starts at -1, so a type that GetParams does not set, and any type other than 1
            // or 2, leaves result null.
            switch (aType)
            {
                // For type 1 a Transverse Mercator projection is built. Indices 2 and 6 are
                // converted with AltToStdPackedDMS, while 3, 7 and 8 are passed as they are.
                case 1:
                    result = new TransverseMercatorProjection(zoneParams[3], 0.0, 0.0,
                        StatePlaneUtils.AltToStdPackedDMS(zoneParams[2]), 
                        StatePlaneUtils.AltToStdPackedDMS(zoneParams[6]),
                        zoneParams[7], zoneParams[8], GetDatum(), GetUnit());
                    break;
                // For type 2 a Lambert Conformal Conic projection is built. Indices 2, 4, 5 and 6
                // are converted with AltToStdPackedDMS, 7 and 8 are passed as they are, and the
                // scale argument is fixed at 1.0.
                case 2:
                    result = new LambertConformalConicProjection(StatePlaneUtils.AltToStdPackedDMS(zoneParams[5]),
                        StatePlaneUtils.AltToStdPackedDMS(zoneParams[4]),
                        0.0, 0.0, StatePlaneUtils.AltToStdPackedDMS(zoneParams[2]),
                        StatePlaneUtils.AltToStdPackedDMS(zoneParams[6]),
                        1.0, zoneParams[7], zoneParams[8], GetDatum(), GetUnit());
                    break;
                // Types 3 and 4 build no projection here, so they get the same null result as an
                // unknown zone.
                case 3:
                    break;
                case 4:
                    break;
            }

            // The rotation is copied in at build time, so a rotation changed later only reaches
            // the cached projection when something triggers a rebuild.
            if (result != null)
                result.SetRotationAngle(GetRotationAngle());

            return result;
        }

        /// <summary>
        /// Wraps one point in the array form that DotSpatial's ReprojectPoints expects: x holds the
        /// easting and northing, z holds one height of 0, and the offset and count select that
        /// single point. The results are copied back into the ref arguments.
        /// </summary>
        private static void ProjectPoint(ref double aX, ref double aY, DotSpatial.Projections.ProjectionInfo aSrc, DotSpatial.Projections.ProjectionInfo aDst)
        {
            double[] x = new double[2];
            double[] z = new double[1];
            x[0] = aX;
            x[1] = aY;
            z[0] = 0.0;

            DotSpatial.Projections.Reproject.ReprojectPoints(x, z, aSrc, aDst, 0, 1);
            aX = x[0];
            aY = x[1];
        }

        /// <summary>
        /// Builds the display name used by both zone list getters, in the form "Name (FIPS code)".
        /// </summary>
        private static String GetFullZoneName(ZoneInfo aInfo)
        {
            return String.Format("{0} (FIPS {1})", aInfo.mName, aInfo.mZone);
        }

        /// <summary>
        /// Reduces the datum to its parent datum. NAD83, WGS 84 and NAD83 (ITRF96) select the NAD83
        /// zone parameters, and any other parent datum selects the NAD27 ones.
        /// </summary>
        private static Boolean UseNAD83(Datum aDatum)
        {
            Datum parentDatum = DatumConvertor.GetParentDatum(aDatum, false);
            switch (parentDatum)
            {
                case Datum.NAD83:
                case Datum.WGS_84:
                case Datum.NAD83_ITRF96:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Added after scaling, in meters. The conversions convert it to the current unit on each
        /// call.
        /// </summary>
        private double mExtraFalseEasting;
        private double mExtraFalseNorthing;
        /// <summary>
        /// The point about which mScaleFactor is applied, in meters. It has no effect while the
        /// scale factor is 0 or 1.
        /// </summary>
        private double mScaleCenterEasting;
        private double mScaleCenterNorthing;
        /// <summary>
        /// A value of 1, the default, or 0 disables the extra scaling in both directions.
        /// </summary>
        private double mScaleFactor;
        /// <summary>
        /// Owned by this instance and cloned by the copy constructor. The conversions change its
        /// datum and unit in place, so it must not be shared with another projection.
        /// </summary>
        private Projection mSourceProj;

        /// <summary>
        /// Zone codes accepted for NAD27 setups and listed by GetNAD27ZoneInfoList. The table
        /// includes the Michigan TM zones 2101–2103 and California 407, and it lists 1900 and 5201
        /// twice under different names.
        /// </summary>
        private static readonly ZoneInfo[] mNAD27ZoneInfoList =
        new ZoneInfo[] 
        {
            new ZoneInfo(101, "Alabama - East"),
            new ZoneInfo(102, "Alabama - West"),
            new ZoneInfo(5001, "Alaska Zone  1"),
            new ZoneInfo(5002, "Alaska Zone  2"),
            new ZoneInfo(5003, "Alaska Zone  3"),
            new ZoneInfo(5004, "Alaska Zone  4"),
            new ZoneInfo(5005, "Alaska Zone  5"),
            new ZoneInfo(5006, "Alaska Zone  6"),
            new ZoneInfo(5007, "Alaska Zone  7"),
            new ZoneInfo(5008, "Alaska Zone  8"),
            new ZoneInfo(5009, "Alaska Zone  9"),
            new ZoneInfo(5010, "Alaska Zone 10"),
            new ZoneInfo(201, "Arizona East"),
            new ZoneInfo(202, "Arizona Central"),
            new ZoneInfo(203, "Arizona West"),
            new ZoneInfo(301, "Arkansas North"),
            new ZoneInfo(302, "Arkansas South"),
            new ZoneInfo(401, "California Zone 1"),
            new ZoneInfo(402, "California Zone 2"),
            new ZoneInfo(403, "California Zone 3"),
            new ZoneInfo(404, "California Zone 4"),
            new ZoneInfo(405, "California Zone 5"),
            new ZoneInfo(406, "California Zone 6"),
            new ZoneInfo(407, "California Zone 7"),
            new ZoneInfo(501, "Colorado North"),
            new ZoneInfo(502, "Colorado Central"),
            new ZoneInfo(503, "Colorado South"),
            new ZoneInfo(600, "Connecticut"),
            new ZoneInfo(700, "Delaware"),
            new ZoneInfo(1900, "District of Columbia/Maryland"),
            new ZoneInfo(901, "Florida East"),
            new ZoneInfo(902, "Florida West"),
            new ZoneInfo(903, "Florida North"),
            new ZoneInfo(1001, "Georgia East"),
            new ZoneInfo(1002, "Georgia West"),
            new ZoneInfo(5101, "Hawaii Zone 1"),
            new ZoneInfo(5102, "Hawaii Zone 2"),
            new ZoneInfo(5103, "Hawaii Zone 3"),
            new ZoneInfo(5104, "Hawaii Zone 4"),
            new ZoneInfo(5105, "Hawaii Zone 5"),
            new ZoneInfo(1101, "Idaho East"),
            new ZoneInfo(1102, "Idaho Central"),
            new ZoneInfo(1103, "Idaho West"),
            new ZoneInfo(1201, "Illinois East"),
            new ZoneInfo(1202, "Illinois West"),
            new ZoneInfo(1301, "Indiana East"),
            new ZoneInfo(1302, "Indiana West"),
            new ZoneInfo(1401, "Iowa North"),
            new ZoneInfo(1402, "Iowa South"),
            new ZoneInfo(1501, "Kansas North"),
            new ZoneInfo(1502, "Kansas South"),
            new ZoneInfo(1601, "Kentucky North"),
            new ZoneInfo(1602, "Kentucky South"),
            new ZoneInfo(1701, "Louisiana North"),
            new ZoneInfo(1702, "Louisiana South"),
            new ZoneInfo(1703, "Louisiana Offshore"),
            new ZoneInfo(1801, "Maine East"),
            new ZoneInfo(1802, "Maine West"),
            new ZoneInfo(1900, "Maryland/District of Columbia"),
            new ZoneInfo(2001, "Massachusetts Mainland"),
            new ZoneInfo(2002, "Massachusetts Island"),
            new ZoneInfo(2101, "Michigan East (TM)"),
            new ZoneInfo(2102, "Michigan Central (TM)"),
            new ZoneInfo(2103, "Michigan West (TM)"),
            new ZoneInfo(2111, "Michigan North (Lam)"),
            new ZoneInfo(2112, "Michigan Central (Lam)"),
            new ZoneInfo(2113, "Michigan South (Lam)"),
            new ZoneInfo(2201, "Minnesota North"),
            new ZoneInfo(2202, "Minnesota Central"),
            new ZoneInfo(2203, "Minnesota South"),
            new ZoneInfo(2301, "Mississippi East"),
            new ZoneInfo(2302, "Mississippi West"),
            new ZoneInfo(2401, "Missouri East"),
            new ZoneInfo(2402, "Missouri Central"),
            new ZoneInfo(2403, "Missouri West"),
            new ZoneInfo(2501, "Montana North"),
            new ZoneInfo(2502, "Montana Central"),
            new ZoneInfo(2503, "Montana South"),
            new ZoneInfo(2601, "Nebraska North"),
            new ZoneInfo(2602, "Nebraska South"),
            new ZoneInfo(2701, "Nevada East"),
            new ZoneInfo(2702, "Nevada Central"),
            new ZoneInfo(2703, "Nevada West"),
            new ZoneInfo(2800, "New Hampshire"),
            new ZoneInfo(2900, "New Jersey"),
            new ZoneInfo(3001, "New Mexico East"),
            new ZoneInfo(3002, "New Mexico Central"),
            new ZoneInfo(3003, "New Mexico West"),
            new ZoneInfo(3101, "New York East"),
            new ZoneInfo(3102, "New York Central"),
            new ZoneInfo(3103, "New York West"),
            new ZoneInfo(3104, "New York - Long Island"),
            new ZoneInfo(3200, "North Carolina"),
            new ZoneInfo(3301, "North Dakota North"),
            new ZoneInfo(3302, "North Dakota South"),
            new ZoneInfo(3401, "Ohio North"),
            new ZoneInfo(3402, "Ohio South"),
            new ZoneInfo(3501, "Oklahoma North"),
            new ZoneInfo(3502, "Oklahoma South"),
            new ZoneInfo(3601, "Oregon North"),
            new ZoneInfo(3602, "Oregon South"),
            new ZoneInfo(3701, "Pennsylvania North"),
            new ZoneInfo(3702, "Pennsylvania South"),
            new ZoneInfo(3800, "Rhode Island"),
            new ZoneInfo(3901, "South Carolina North"),
            new ZoneInfo(3902, "South Carolina South"),
            new ZoneInfo(4001, "South Dakota North"),
            new ZoneInfo(4002, "South Dakota South"),
            new ZoneInfo(4100, "Tennessee"),
            new ZoneInfo(4201, "Texas North"),
            new ZoneInfo(4202, "Texas North Central"),
            new ZoneInfo(4203, "Texas Central"),
            new ZoneInfo(4204, "Texas South Central"),
            new ZoneInfo(4205, "Texas South"),
            new ZoneInfo(4301, "Utah North"),
            new ZoneInfo(4302, "Utah Central"),
            new ZoneInfo(4303, "Utah South"),
            new ZoneInfo(4400, "Vermont"),
            new ZoneInfo(4501, "Virginia North"),
            new ZoneInfo(4502, "Virginia South"),
            new ZoneInfo(4601, "Washington North"),
            new ZoneInfo(4602, "Washington South"),
            new ZoneInfo(4701, "West Virginia North"),
            new ZoneInfo(4702, "West Virginia South"),
            new ZoneInfo(4801, "Wisconsin North"),
            new ZoneInfo(4802, "Wisconsin Central"),
            new ZoneInfo(4803, "Wisconsin South"),
            new ZoneInfo(4901, "Wyoming East"),
            new ZoneInfo(4902, "Wyoming East Central"),
            new ZoneInfo(4903, "Wyoming West Central"),
            new ZoneInfo(4904, "Wyoming West"),
            new ZoneInfo(5201, "Puerto Rico"),
            new ZoneInfo(5201, "St. John, St. Thomas"),
            new ZoneInfo(5202, "St. Croix"),
            new ZoneInfo(5300, "American Samoa"),
            new ZoneInfo(5400, "Guam"),
        };

        /// <summary>
        /// Zone codes searched first by SetZone and listed by GetNAD83ZoneInfoList. This table has
        /// single-zone codes such as 1600, 2500, 2600 and 3900, the three Maine CS2000 zones, and
        /// 5200 for Puerto Rico and the Virgin Islands.
        /// </summary>
        private static readonly ZoneInfo[] mNAD83ZoneInfoList =
        new ZoneInfo[] 
        {
            new ZoneInfo(101, "Alabama - East"),
            new ZoneInfo(102, "Alabama - West"),
            new ZoneInfo(5001, "Alaska Zone  1"),
            new ZoneInfo(5002, "Alaska Zone  2"),
            new ZoneInfo(5003, "Alaska Zone  3"),
            new ZoneInfo(5004, "Alaska Zone  4"),
            new ZoneInfo(5005, "Alaska Zone  5"),
            new ZoneInfo(5006, "Alaska Zone  6"),
            new ZoneInfo(5007, "Alaska Zone  7"),
            new ZoneInfo(5008, "Alaska Zone  8"),
            new ZoneInfo(5009, "Alaska Zone  9"),
            new ZoneInfo(5010, "Alaska Zone 10"),
            new ZoneInfo(201, "Arizona East"),
            new ZoneInfo(202, "Arizona Central"),
            new ZoneInfo(203, "Arizona West"),
            new ZoneInfo(301, "Arkansas North"),
            new ZoneInfo(302, "Arkansas South"),
            new ZoneInfo(401, "California Zone 1"),
            new ZoneInfo(402, "California Zone 2"),
            new ZoneInfo(403, "California Zone 3"),
            new ZoneInfo(404, "California Zone 4"),
            new ZoneInfo(405, "California Zone 5"),
            new ZoneInfo(406, "California Zone 6"),
            new ZoneInfo(501, "Colorado North"),
            new ZoneInfo(502, "Colorado Central"),
            new ZoneInfo(503, "Colorado South"),
            new ZoneInfo(600, "Connecticut"),
            new ZoneInfo(700, "Delaware"),
            new ZoneInfo(1900, "District of Columbia/Maryland"),
            new ZoneInfo(901, "Florida East"),
            new ZoneInfo(902, "Florida West"),
            new ZoneInfo(903, "Florida North"),
            new ZoneInfo(1001, "Georgia East"),
            new ZoneInfo(1002, "Georgia West"),
            new ZoneInfo(5101, "Hawaii Zone 1"),
            new ZoneInfo(5102, "Hawaii Zone 2"),
            new ZoneInfo(5103, "Hawaii Zone 3"),
            new ZoneInfo(5104, "Hawaii Zone 4"),
            new ZoneInfo(5105, "Hawaii Zone 5"),
            new ZoneInfo(1101, "Idaho East"),
            new ZoneInfo(1102, "Idaho Central"),
            new ZoneInfo(1103, "Idaho West"),
            new ZoneInfo(1201, "Illinois East"),
            new ZoneInfo(1202, "Illinois West"),
            new ZoneInfo(1301, "Indiana East"),
            new ZoneInfo(1302, "Indiana West"),
            new ZoneInfo(1401, "Iowa North"),
            new ZoneInfo(1402, "Iowa South"),
            new ZoneInfo(1501, "Kansas North"),
            new ZoneInfo(1502, "Kansas South"),
            new ZoneInfo(1600, "Kentucky"),
            new ZoneInfo(1601, "Kentucky North"),
            new ZoneInfo(1602, "Kentucky South"),
            new ZoneInfo(1701, "Louisiana North"),
            new ZoneInfo(1702, "Louisiana South"),
            new ZoneInfo(1703, "Louisiana Offshore"),
            new ZoneInfo(1801, "Maine East"),
            new ZoneInfo(1802, "Maine West"),
            new ZoneInfo(1803, "Maine CS2000 East"),
            new ZoneInfo(1804, "Maine CS2000 Central"),
            new ZoneInfo(1805, "Maine CS2000 West"),
            new ZoneInfo(1900, "Maryland/District of Columbia"),
            new ZoneInfo(2001, "Massachusetts Mainland"),
            new ZoneInfo(2002, "Massachusetts Island"),
            new ZoneInfo(2111, "Michigan North"),
            new ZoneInfo(2112, "Michigan Central"),
            new ZoneInfo(2113, "Michigan South"),
            new ZoneInfo(2201, "Minnesota North"),
            new ZoneInfo(2202, "Minnesota Central"),
            new ZoneInfo(2203, "Minnesota South"),
            new ZoneInfo(2301, "Mississippi East"),
            new ZoneInfo(2302, "Mississippi West"),
            new ZoneInfo(2401, "Missouri East"),
            new ZoneInfo(2402, "Missouri Central"),
            new ZoneInfo(2403, "Missouri West"),
            new ZoneInfo(2500, "Montana"),
            new ZoneInfo(2600, "Nebraska"),
            new ZoneInfo(2701, "Nevada East"),
            new ZoneInfo(2702, "Nevada Central"),
            new ZoneInfo(2703, "Nevada West"),
            new ZoneInfo(2800, "New Hampshire"),
            new ZoneInfo(2900, "New Jersey"),
            new ZoneInfo(3001, "New Mexico East"),
            new ZoneInfo(3002, "New Mexico Central"),
            new ZoneInfo(3003, "New Mexico West"),
            new ZoneInfo(3101, "New York East"),
            new ZoneInfo(3102, "New York Central"),
            new ZoneInfo(3103, "New York West"),
            new ZoneInfo(3104, "New York - Long Island"),
            new ZoneInfo(3200, "North Carolina"),
            new ZoneInfo(3301, "North Dakota North"),
            new ZoneInfo(3302, "North Dakota South"),
            new ZoneInfo(3401, "Ohio North"),
            new ZoneInfo(3402, "Ohio South"),
            new ZoneInfo(3501, "Oklahoma North"),
            new ZoneInfo(3502, "Oklahoma South"),
            new ZoneInfo(3601, "Oregon North"),
            new ZoneInfo(3602, "Oregon South"),
            new ZoneInfo(3701, "Pennsylvania North"),
            new ZoneInfo(3702, "Pennsylvania South"),
            new ZoneInfo(3800, "Rhode Island"),
            new ZoneInfo(3900, "South Carolina"),
            new ZoneInfo(4001, "South Dakota North"),
            new ZoneInfo(4002, "South Dakota South"),
            new ZoneInfo(4100, "Tennessee"),
            new ZoneInfo(4201, "Texas North"),
            new ZoneInfo(4202, "Texas North Central"),
            new ZoneInfo(4203, "Texas Central"),
            new ZoneInfo(4204, "Texas South Central"),
            new ZoneInfo(4205, "Texas South"),
            new ZoneInfo(4301, "Utah North"),
            new ZoneInfo(4302, "Utah Central"),
            new ZoneInfo(4303, "Utah South"),
            new ZoneInfo(4400, "Vermont"),
            new ZoneInfo(4501, "Virginia North"),
            new ZoneInfo(4502, "Virginia South"),
            new ZoneInfo(4601, "Washington North"),
            new ZoneInfo(4602, "Washington South"),
            new ZoneInfo(4701, "West Virginia North"),
            new ZoneInfo(4702, "West Virginia South"),
            new ZoneInfo(4801, "Wisconsin North"),
            new ZoneInfo(4802, "Wisconsin Central"),
            new ZoneInfo(4803, "Wisconsin South"),
            new ZoneInfo(4901, "Wyoming East"),
            new ZoneInfo(4902, "Wyoming East Central"),
            new ZoneInfo(4903, "Wyoming West Central"),
            new ZoneInfo(4904, "Wyoming West"),
            new ZoneInfo(5200, "Puerto Rico, Virgin Islands"),
        };

        /// <summary>
        /// One BLM-to-FIPS pair. SetZone reads it only after both FIPS tables have failed to match
        /// a code.
        /// </summary>
        private struct BLMtoFIPSMapping
        {
            public int mBLMZone;
            public int mFIPSZone;
            public BLMtoFIPSMapping(int aBLMZone, int aFIPSZone)
            {
                mBLMZone = aBLMZone;
                mFIPSZone = aFIPSZone;
            }
        }
        /// <summary>
        /// SetZone searches this table in order and takes the first BLM match. Entries whose BLM
        /// code is also a FIPS code in either table, such as 3101, 4801, 5001 and 5201, are never
        /// reached.
        /// </summary>
        private static readonly BLMtoFIPSMapping[] mBLMtoFIPSMapping =
        new BLMtoFIPSMapping[]
        {
           new BLMtoFIPSMapping(3101,101), /*Alabama East*/
           new BLMtoFIPSMapping(3126,102), /*Alabama West*/
           new BLMtoFIPSMapping(6101,5001), /*Alaska-1*/
           new BLMtoFIPSMapping(6126,5002), /*Alaska-2*/
           new BLMtoFIPSMapping(6151,5003), /*Alaska-3*/
           new BLMtoFIPSMapping(6176,5004), /*Alaska-4*/
           new BLMtoFIPSMapping(6201,5005), /*Alaska-5*/
           new BLMtoFIPSMapping(6226,5006), /*Alaska-6*/
           new BLMtoFIPSMapping(6251,5007), /*Alaska-7*/
           new BLMtoFIPSMapping(6276,5008), /*Alaska-8*/
           new BLMtoFIPSMapping(6301,5009), /*Alaska-9*/
           new BLMtoFIPSMapping(6326,5010), /*Alaska-10*/
           new BLMtoFIPSMapping(3151,201), /*Arizona East*/
           new BLMtoFIPSMapping(3176,202), /*Arizona Central*/
           new BLMtoFIPSMapping(3201,203), /*Arizona West*/
           new BLMtoFIPSMapping(3226,301), /*Arkansas North*/
           new BLMtoFIPSMapping(3251,302), /*Arkansas South*/
           new BLMtoFIPSMapping(3276,401), /*California I*/
           new BLMtoFIPSMapping(3301,402), /*California II*/
           new BLMtoFIPSMapping(3326,403), /*California III*/
           new BLMtoFIPSMapping(3351,404), /*California IV*/
           new BLMtoFIPSMapping(3376,405), /*California V*/
           new BLMtoFIPSMapping(3401,406), /*California VI*/
           new BLMtoFIPSMapping(3426,407), /*California VII*/
           new BLMtoFIPSMapping(3451,501), /*Colorado North*/
           new BLMtoFIPSMapping(3476,502), /*Colorado Central*/
           new BLMtoFIPSMapping(3501,503), /*Colorado South*/
           new BLMtoFIPSMapping(3526,600), /*Connecticut*/
           new BLMtoFIPSMapping(3551,700), /*Delaware*/
           new BLMtoFIPSMapping(3576,903), /*Florida North*/
           new BLMtoFIPSMapping(3601,901), /*Florida East*/
           new BLMtoFIPSMapping(3626,902), /*Florida West*/
           new BLMtoFIPSMapping(3651,1001), /*Georgia East*/
           new BLMtoFIPSMapping(3676,1002), /*Georgia West*/
           new BLMtoFIPSMapping(5876,5101), /*Hawaii-1*/
           new BLMtoFIPSMapping(5901,5102), /*Hawaii-2*/
           new BLMtoFIPSMapping(5926,5103), /*Hawaii-3*/
           new BLMtoFIPSMapping(5951,5104), /*Hawaii-4*/
           new BLMtoFIPSMapping(5976,5105), /*Hawaii-5*/
           new BLMtoFIPSMapping(3701,1101), /*Idaho East*/
           new BLMtoFIPSMapping(3726,1102), /*Idaho Central*/
           new BLMtoFIPSMapping(3751,1103), /*Idaho West*/
           new BLMtoFIPSMapping(3776,1201), /*Illinois East*/
           new BLMtoFIPSMapping(3801,1202), /*Illinois West*/
           new BLMtoFIPSMapping(3826,1301), /*Indiana East*/
           new BLMtoFIPSMapping(3851,1302), /*Indiana West*/
           new BLMtoFIPSMapping(3876,1401), /*Iowa North*/
           new BLMtoFIPSMapping(3901,1402), /*Iowa South*/
           new BLMtoFIPSMapping(3926,1501), /*Kansas North*/
           new BLMtoFIPSMapping(3951,1502), /*Kansas South*/
           new BLMtoFIPSMapping(3976,1601), /*Kentucky North*/
           new BLMtoFIPSMapping(4001,1602), /*Kentucky South*/
           new BLMtoFIPSMapping(4026,1701), /*Louisiana North*/
           new BLMtoFIPSMapping(4051,1702), /*Louisiana South*/
           new BLMtoFIPSMapping(6426,1703), /*Louisiana Offshore*/
           new BLMtoFIPSMapping(4076,1801), /*Maine East*/
           new BLMtoFIPSMapping(4101,1802), /*Maine West*/
           new BLMtoFIPSMapping(4126,1900), /*Maryland*/
           new BLMtoFIPSMapping(4151,2001), /*Massachusetts Mainland*/
           new BLMtoFIPSMapping(4176,2002), /*Massachusetts Island*/
           new BLMtoFIPSMapping(4201,2101), /*Michigan East*/
           new BLMtoFIPSMapping(4226,2102), /*Michigan Central*/
           new BLMtoFIPSMapping(4251,2103), /*Michigan West*/
           new BLMtoFIPSMapping(6351,2111), /*Michigan North*/
           new BLMtoFIPSMapping(6376,2112), /*Michigan Central*/
           new BLMtoFIPSMapping(6401,2113), /*Michigan South*/
           new BLMtoFIPSMapping(4276,2201), /*Minnesota North*/
           new BLMtoFIPSMapping(4301,2202), /*Minnesota Central*/
           new BLMtoFIPSMapping(4326,2203), /*Minnesota South*/
           new BLMtoFIPSMapping(4351,2301), /*Mississippi East*/
           new BLMtoFIPSMapping(4376,2302), /*Mississippi West*/
           new BLMtoFIPSMapping(4401,2401), /*Missouri East*/
           new BLMtoFIPSMapping(4426,2402), /*Missouri Central*/
           new BLMtoFIPSMapping(4451,2403), /*Missouri West*/
           new BLMtoFIPSMapping(4476,2501), /*Montana North*/
           new BLMtoFIPSMapping(4501,2502), /*Montana Central*/
           new BLMtoFIPSMapping(4526,2503), /*Montana South*/
           new BLMtoFIPSMapping(4551,2601), /*Nebraska North*/
           new BLMtoFIPSMapping(4576,2602), /*Nebraska South*/
           new BLMtoFIPSMapping(4601,2701), /*Nevada East*/
           new BLMtoFIPSMapping(4626,2702), /*Nevada Central*/
           new BLMtoFIPSMapping(4651,2703), /*Nevada West*/
           new BLMtoFIPSMapping(4676,2800), /*New Hampshire*/
           new BLMtoFIPSMapping(4701,2900), /*New Jersey*/
           new BLMtoFIPSMapping(4726,3001), /*New Mexico East*/
           new BLMtoFIPSMapping(4751,3002), /*New Mexico Central*/
           new BLMtoFIPSMapping(4776,3003), /*New Mexico West*/
           new BLMtoFIPSMapping(4801,3101), /*New York East*/
           new BLMtoFIPSMapping(4826,3102), /*New York Central*/
           new BLMtoFIPSMapping(4851,3103), /*New York West*/
           new BLMtoFIPSMapping(4876,3104), /*New York - Long Island*/
           new BLMtoFIPSMapping(4901,3200), /*North Carolina*/
           new BLMtoFIPSMapping(4926,3301), /*North Dakota North*/
           new BLMtoFIPSMapping(4951,3302), /*North Dakota South*/
           new BLMtoFIPSMapping(4976,3401), /*Ohio North*/
           new BLMtoFIPSMapping(5001,3402), /*Ohio South*/
           new BLMtoFIPSMapping(5026,3501), /*Oklahoma North*/
           new BLMtoFIPSMapping(5051,3502), /*Oklahoma South*/
           new BLMtoFIPSMapping(5076,3601), /*Oregon North*/
           new BLMtoFIPSMapping(5101,3602), /*Oregon South*/
           new BLMtoFIPSMapping(5126,3701), /*Pennsylvania North*/
           new BLMtoFIPSMapping(5151,3702), /*Pennsylvania South*/
           new BLMtoFIPSMapping(5176,3800), /*Rhode Island*/
           new BLMtoFIPSMapping(5201,3901), /*South Carolina North*/
           new BLMtoFIPSMapping(5226,3902), /*South Carolina South*/
           new BLMtoFIPSMapping(5251,4001), /*South Dakota North*/
           new BLMtoFIPSMapping(5276,4002), /*South Dakota South*/
           new BLMtoFIPSMapping(5301,4100), /*Tennessee*/
           new BLMtoFIPSMapping(5326,4201), /*Texas North*/
           new BLMtoFIPSMapping(5351,4202), /*Texas North Central */
           new BLMtoFIPSMapping(5376,4203), /*Texas Central */
           new BLMtoFIPSMapping(5401,4204), /*Texas South Central*/
           new BLMtoFIPSMapping(5426,4205), /*Texas South*/
           new BLMtoFIPSMapping(5451,4301), /*Utah North*/
           new BLMtoFIPSMapping(5476,4302), /*Utah Central*/
           new BLMtoFIPSMapping(5501,4303), /*Utah South*/
           new BLMtoFIPSMapping(5526,4400), /*Vermont*/
           new BLMtoFIPSMapping(5551,4501), /*Virginia North*/
           new BLMtoFIPSMapping(5576,4502), /*Virginia South*/
           new BLMtoFIPSMapping(5601,4601), /*Washington North*/
           new BLMtoFIPSMapping(5626,4602), /*Washington South*/
           new BLMtoFIPSMapping(5651,4701), /*West Virginia North*/
           new BLMtoFIPSMapping(5676,4702), /*West Virginia South*/
           new BLMtoFIPSMapping(5701,4801), /*Wisconsin North*/
           new BLMtoFIPSMapping(5726,4802), /*Wisconsin Central*/
           new BLMtoFIPSMapping(5751,4803), /*Wisconsin South*/
           new BLMtoFIPSMapping(5776,4901), /*Wyoming East*/
           new BLMtoFIPSMapping(5801,4902), /*Wyoming East Central*/
           new BLMtoFIPSMapping(5826,4903), /*Wyoming West Central*/
           new BLMtoFIPSMapping(5851,4904), /*Wyoming West*/
           new BLMtoFIPSMapping(6001,5201), /*Puerto Rico - Virgin Islands*/
           new BLMtoFIPSMapping(6051,5202), /*St. Croix*/
        };
    }
}

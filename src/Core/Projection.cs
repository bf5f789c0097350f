using System;
using System.Collections.Generic;
using System.Linq;
using DotSpatial.Projections;
using WelvaZo.Core;

namespace WelvaZo.Core
{
    /// <summary>
    /// Base class for projections
    /// </summary>
    /// <remarks>Defines the interface for all projections</remarks>
    /// <see cref="Datum"/><seealso cref="Unit"/>
    public abstract class Projection
    {
        /// <summary>
        /// Information about projection attributes
        /// </summary>
        public class ProjAttrInfoType
        {
            // attribute name
            public String mName;

            // attribute unit
            public Unit mUnit;

            // minimum allowable value for the attribute
            public double mMinVal;

            // maximum allowable value for the attribute
            public double mMaxVal;

            // default value for the attribute
            public double mDefVal;

            public ProjAttrInfoType(String aName, Unit aUnit, double aMinVal, double aMaxVal, double aDefVal)
            {
                mName = aName;
                mUnit = aUnit;
                mMinVal = aMinVal;
                mMaxVal = aMaxVal;
                mDefVal = aDefVal;
            }
        }

        /// <summary>
        /// List of projection attributes
        /// </summary>
        public class ProjAttrList : ListEx<ProjAttr>
        {
            public ProjAttrList()
            {
            }

            public ProjAttrList(int aCapacity) : base(aCapacity)
            {
            }
        }

        /// <summary>
        /// A projection attribute together with its value
        /// </summary>
        public class ProjAttrValueType
        {
            // the attribute
            public ProjAttr mProjAttr;

            // the value for the attribute
            public double mValue;

            public ProjAttrValueType(ProjAttr aAttr = ProjAttr.NUM_PROJ_ATTR_TYPES, double aVal = 0.0)
            {
                mProjAttr = aAttr;
                mValue = aVal;
            }
        }

        /// <summary>
        /// List of projection attributes with their values
        /// </summary>
        public class ProjAttrValList : ListEx<ProjAttrValueType>
        {
            public ProjAttrValList()
            {
            }

            public ProjAttrValList(int aCapacity) : base(aCapacity)
            {
            }
        }

        /// <summary>
        /// Each entry's position must match the integer value of its ProjAttr member, because
        /// GetAttributeInfo indexes this array by casting the enum to int. Inserting, removing or
        /// reordering an entry shifts every later attribute onto the wrong name, limits and
        /// default. The minimum and maximum are bounds, and mDefVal is what SetDefaults applies.
        /// </summary>
        private static ProjAttrInfoType[] mProjAttrInfo = new ProjAttrInfoType[]
                                                                        { new ProjAttrInfoType("FIRST STANDARD PARALLEL", Unit.ARC_DEGREES, -90.0, 90.0, 30.0),
                                                                        new ProjAttrInfoType("SECOND STANDARD PARALLEL", Unit.ARC_DEGREES, -90.0, 90.0, 50.0), 
                                                                        new ProjAttrInfoType("CENTRAL LATITUDE", Unit.ARC_DEGREES, -90.0, 90.0, 0.0),
                                                                        new ProjAttrInfoType("CENTRAL LONGITUDE", Unit.ARC_DEGREES, -180.0, 180.0, 0.0),
                                                                        new ProjAttrInfoType("FALSE EASTING (m)", Unit.METERS, -Double.MaxValue, Double.MaxValue, 0.0),
                                                                        new ProjAttrInfoType("FALSE NORTHING (m)", Unit.METERS, -Double.MaxValue, Double.MaxValue, 0.0),
                                                                        new ProjAttrInfoType("SPHERE RADIUS (m)", Unit.METERS, 100000.0, 99000000.0, 6370997.0),
                                                                        new ProjAttrInfoType("ORIGIN LATITUDE", Unit.ARC_DEGREES, -90.0, 90.0, 0.0),
                                                                        new ProjAttrInfoType("SEMI_MAJOR_AXIS (m)", Unit.METERS, 6000000.0, 7000000.0, 6367000.0),
                                                                        new ProjAttrInfoType("SEMI_MINOR_AXIS (m)", Unit.METERS, -Double.MaxValue, 7000000.0, 6346000.0),
                                                                        new ProjAttrInfoType("CENTRAL MERIDIAN", Unit.ARC_DEGREES, -180.0, 180.0, 0.0),
                                                                        new ProjAttrInfoType("STANDARD PARALLEL", Unit.ARC_DEGREES, -90.0, 90.0, 40.0),
                                                                        new ProjAttrInfoType("TRUE SCALE LATITUDE", Unit.ARC_DEGREES, -90.0, 90.0, 0.0),
                                                                        new ProjAttrInfoType("AZIMUTH ANGLE", Unit.ARC_DEGREES, -360.0, 360.0, 0.0),
                                                                        new ProjAttrInfoType("AZIMUTH PT (CENTRAL LONGITUDE)", Unit.ARC_DEGREES, -180.0, 180.0, 0.0),
                                                                        new ProjAttrInfoType("LATITUDE 1", Unit.ARC_DEGREES, -90.0, 90.0, -20.0),
                                                                        new ProjAttrInfoType("LATITUDE 2", Unit.ARC_DEGREES, -90.0, 90.0, 20.0),
                                                                        new ProjAttrInfoType("LONGITUDE 1", Unit.ARC_DEGREES, -180.0, 180.0, -120.0),
                                                                        new ProjAttrInfoType("LONGITUDE 2", Unit.ARC_DEGREES, -180.0, 180.0, -60.0),
                                                                        new ProjAttrInfoType("PROJECTION CENTER SCALE FACTOR", Unit.UNKNOWN, -10.0, 10.0, 1.0),
                                                                        new ProjAttrInfoType("LONGITUDE POLE", Unit.ARC_DEGREES, -180.0, 180.0, 0.0),
                                                                        new ProjAttrInfoType("CENTRAL MERIDIAN SCALE FACTOR", Unit.UNKNOWN, -10.0, 10.0, 1.0),
                                                                        new ProjAttrInfoType("HEIGHT OF PERSPECTIVE POINT", Unit.METERS, -8000.0, Double.MaxValue, 1000000.0),
                                                                        new ProjAttrInfoType("SKEW GRID OR INCLINATION ANGLE", Unit.ARC_DEGREES, 0.0, 360.0, 90.0),
                                                                        new ProjAttrInfoType("ASCENTION LONGITUDE", Unit.ARC_DEGREES, -180.0, 180.0, 0.0),
                                                                        new ProjAttrInfoType("REVOLUTION PERIOD (MINUTES)", Unit.UNKNOWN, 1.0, Double.MaxValue, 120.0),
                                                                        new ProjAttrInfoType("LANDSAT END OF PATH FLAG", Unit.UNKNOWN, 0.0, 1.0, 0.0),
                                                                        new ProjAttrInfoType("LANDSAT SATELLITE NUMBER", Unit.UNKNOWN, 1.0, 6.0, 1.0),
                                                                        new ProjAttrInfoType("SHAPE PARAMETER M", Unit.UNKNOWN, 0.0, 2.0, 1.0),
                                                                        new ProjAttrInfoType("SHAPE PARAMETER N", Unit.UNKNOWN, 0.0, 2.0, 1.0),
                                                                        new ProjAttrInfoType("OVAL ROTATION ANGLE", Unit.ARC_DEGREES, 0.0, 360.0, 0.0),
                                                                        new ProjAttrInfoType("ZONE", Unit.UNKNOWN, -60.0, 10000.0, 0.0),
                                                                        new ProjAttrInfoType("STATE PLANE SCALE FACTOR", Unit.UNKNOWN, -2.0, 2.0, 1.0),
                                                                        new ProjAttrInfoType("HORIZONTAL OFFSET", Unit.UNKNOWN, -180.0, 180.0, 0.0),
                                                                        new ProjAttrInfoType("HORIZONTAL OFFSET TYPE", Unit.UNKNOWN, 0.0, 2.0, 0.0),
                                                                        new ProjAttrInfoType("HORIZONTAL OFFSET VALUE TYPE", Unit.UNKNOWN, 0.0, 2.0, 0.0),
                                                                        new ProjAttrInfoType("VERTICAL OFFSET", Unit.UNKNOWN, -100.0, 100.0, 0.0),
                                                                        new ProjAttrInfoType("VERTICAL OFFSET TYPE", Unit.UNKNOWN, 0.0, 2.0, 0.0),
                                                                        new ProjAttrInfoType("VERTICAL OFFSET VALUE TYPE", Unit.UNKNOWN, 0.0, 2.0, 0.0),
                                                                        new ProjAttrInfoType("SIZE VALUE", Unit.UNKNOWN, 0.0, 1000.0, 100.0),
                                                                        new ProjAttrInfoType("SIZE VALUE TYPE", Unit.UNKNOWN, 0.0, 2.0, 0.0),
                                                                        new ProjAttrInfoType("ALWAYS ON TOP", Unit.UNKNOWN, 0.0, 1.0, 1.0),
                                                                        new ProjAttrInfoType("SHRINK TO FIT", Unit.UNKNOWN, 0.0, 1.0, 0.0),
                                                                        new ProjAttrInfoType("EXTRA FALSE EASTING (m)", Unit.METERS, -Double.MaxValue, Double.MaxValue, 0.0),
                                                                        new ProjAttrInfoType("EXTRA FALSE NORTHING (m)", Unit.METERS, -Double.MaxValue, Double.MaxValue, 0.0),
                                                                        new ProjAttrInfoType("EXTRA SCALE CENTER EASTING (m)", Unit.METERS, -Double.MaxValue, Double.MaxValue, 0.0),
                                                                        new ProjAttrInfoType("EXTRA SCALE CENTER NORTHING (m)", Unit.METERS, -Double.MaxValue, Double.MaxValue, 0.0),
                                                                        new ProjAttrInfoType("ROTATION ANGLE (ABOUT ORIGIN)", Unit.ARC_DEGREES, -360.0, 360.0, 0.0),
                                                                        new ProjAttrInfoType("AUXILIARY SPHERE TYPE (0 or 1)", Unit.UNKNOWN, 0.0, 3.0, 0.0) };

        // this is used to limit projection only so that one can go +/- 1 degree more 
        // than the valid range for geographic (which is +/-90,+/-180)
        private const double MAX_LAT_CLAMP_VAL = 91.0;
        /// <summary>
        /// With these bounds, a latitude of 90.7 is pulled back to 90, while 91.5 is left as it is
        /// and then fails CheckCoordinateRange.
        /// </summary>
        private const double MIN_LAT_CLAMP_VAL = -91.0;
        /// <summary>
        /// With these bounds, a longitude of 180.5 is wrapped to -179.5, while 181.5 is left as it
        /// is and then fails the range check.
        /// </summary>
        private const double MAX_LON_CLAMP_VAL = 181.0;
        private const double MIN_LON_CLAMP_VAL = -181.0;

        /// <summary>
        /// The datum the projection is on
        /// </summary>
        /// <see cref="Datum"/>
        private Datum mDatum;

        /// <summary>
        /// The horizontal units used for the projection
        /// </summary>
        /// <see cref="Unit"/>
        private Unit mUnit;

        /// <summary>
        /// Flag saying whether the projection is incompletely specified
        /// </summary>
        private bool mIsQuestionable;


        /// <summary>
        /// The coordinate grid to map grid rotation angle
        /// </summary>
        /// <remarks>The angle is in degrees</remarks>
        private double mRotationAngle;

        /// <summary>
        /// Used to save calculations concerning grid roation angle
        /// </summary>
        private double mRotationAngleCos;
        /// <summary>
        /// This field and mRotationAngleCos are only meaningful together with mRotationAngle. Both
        /// are set in SetRotationAngle, and the constructors seed them with the values for 0
        /// degrees (sin 0, cos 1).
        /// </summary>
        private double mRotationAngleSin;

        /// <summary>
        /// Critical section for this projection for use in projection code
        /// </summary>
        private object mCS;
        #region GetCriticalSection

        /// <summary>
        /// Get this projection's critical section object
        /// </summary>
        /// <returns></returns>
        public object GetCriticalSection()
        {
            // Callers lock on this object around projection code when AreProjectionsThreadSafe
            // returns false. Every instance gets its own object, including copies made by the copy
            // constructor.
            return mCS;
        }

        #endregion

        /// <summary>
        /// Used to store sets of valid attributes
        /// </summary>
        private class AttrSet : HashSet<ProjAttr>
        {
        };

        /// <summary>
        /// Gets valid attributes for projection system
        /// </summary>
        /// <param name="aProjSys">The projection system</param>
        /// <param name="aAttrs">The ProjAttrList which holds the valid attributes</param>
        /// <param name="aIncludeZone">True if zone is permitted, false if it's not</param>
        /// <see cref="ProjSys"/><seealso cref="ProjAttr"/>
        public static void GetValidAttributes(ProjSys aProjSys, ProjAttrList aAttrs, bool aIncludeZone = true)
        {
            // The list is cleared first, so a caller can reuse one list across calls. An unlisted
            // projection system therefore returns an empty list, not the previous contents.
            aAttrs.Clear();

            // CreateProjection and SetDefaults rely on this table. An attribute missing here is
            // never set from input and never defaulted for that projection system.
            switch (aProjSys)
            {
                case ProjSys.GEO:
                case ProjSys.GEO_ITALIA:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_LONGITUDE);
                        break;
                    }

                case ProjSys.ALBERS:
                case ProjSys.EQUIDC_B:
                    {
                        aAttrs.Add(ProjAttr.FIRST_STANDARD_PARALLEL);
                        aAttrs.Add(ProjAttr.SECOND_STANDARD_PARALLEL);
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN);
                        aAttrs.Add(ProjAttr.ORIGIN_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }

                case ProjSys.LAMCC:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN_SCALE_FACT);
                        aAttrs.Add(ProjAttr.FIRST_STANDARD_PARALLEL);
                        aAttrs.Add(ProjAttr.SECOND_STANDARD_PARALLEL);
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN);
                        aAttrs.Add(ProjAttr.ORIGIN_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }

                case ProjSys.MERCAT:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN_SCALE_FACT);
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN);
                        aAttrs.Add(ProjAttr.ORIGIN_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);

                        break;
                    }

                case ProjSys.PS:
                    {
                        aAttrs.Add(ProjAttr.LON_POLE);
                        aAttrs.Add(ProjAttr.TRUE_SCALE_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }

                case ProjSys.POLYC:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN);
                        aAttrs.Add(ProjAttr.ORIGIN_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        aAttrs.Add(ProjAttr.ROTATION_ANGLE);
                        break;
                    }

                case ProjSys.EQUIDC_A:
                    {
                        aAttrs.Add(ProjAttr.STANDARD_PARALLEL);
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN);
                        aAttrs.Add(ProjAttr.ORIGIN_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }

                case ProjSys.TM:
                case ProjSys.TM_SOUTH_ORIENTATED:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN_SCALE_FACT);
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN);
                        aAttrs.Add(ProjAttr.ORIGIN_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        aAttrs.Add(ProjAttr.ROTATION_ANGLE);
                        break;
                    }

                case ProjSys.OB_STEREO:
                case ProjSys.DOUBLE_STEREOGRAPHIC:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN_SCALE_FACT);
                        aAttrs.Add(ProjAttr.CENTRAL_LONGITUDE);
                        aAttrs.Add(ProjAttr.CENTRAL_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }

                case ProjSys.STEREO:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN_SCALE_FACT);
                        aAttrs.Add(ProjAttr.CENTRAL_LONGITUDE);
                        aAttrs.Add(ProjAttr.CENTRAL_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }

                case ProjSys.LAMAZ:
                case ProjSys.AZMEQD:
                case ProjSys.GNOMON:
                case ProjSys.ORTHO:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_LONGITUDE);
                        aAttrs.Add(ProjAttr.CENTRAL_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        aAttrs.Add(ProjAttr.ROTATION_ANGLE);
                        break;
                    }

                case ProjSys.HAMMER:
                case ProjSys.WAGVII:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_LONGITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }

                case ProjSys.GVNSP:
                    {
                        aAttrs.Add(ProjAttr.HEIGHT);
                        aAttrs.Add(ProjAttr.CENTRAL_LONGITUDE);
                        aAttrs.Add(ProjAttr.CENTRAL_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }

                case ProjSys.SNSOID:
                case ProjSys.MILLER:
                case ProjSys.ROBIN:
                case ProjSys.MOLL:
                case ProjSys.INT_SINUSOIDAL:
                case ProjSys.NATURAL_EARTH:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }

                case ProjSys.EQRECT:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN);
                        aAttrs.Add(ProjAttr.TRUE_SCALE_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }

                case ProjSys.VGRINT:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN);
                        aAttrs.Add(ProjAttr.ORIGIN_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }

                case ProjSys.HOM_A:
                    {
                        aAttrs.Add(ProjAttr.PROJ_CEN_SCALE_FACT);
                        aAttrs.Add(ProjAttr.ORIGIN_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        aAttrs.Add(ProjAttr.LATITUDE1);
                        aAttrs.Add(ProjAttr.LATITUDE2);
                        aAttrs.Add(ProjAttr.LONGITUDE1);
                        aAttrs.Add(ProjAttr.LONGITUDE2);
                        break;
                    }

                case ProjSys.HOM_B:
                    {
                        aAttrs.Add(ProjAttr.PROJ_CEN_SCALE_FACT);
                        aAttrs.Add(ProjAttr.AZIMUTH);
                        aAttrs.Add(ProjAttr.AZIMUTH_CENTRAL_LONGITUDE);
                        aAttrs.Add(ProjAttr.ORIGIN_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }

                case ProjSys.SOM_A:
                    {
                        aAttrs.Add(ProjAttr.SKEW_OR_INCLINATION);
                        aAttrs.Add(ProjAttr.ASCENSION_LONGITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        aAttrs.Add(ProjAttr.REVOLUTION_PERIOD);
                        aAttrs.Add(ProjAttr.ASC_NODE_OR_EOP);
                        break;
                    }

                case ProjSys.SOM_B:
                    {
                        aAttrs.Add(ProjAttr.SATELLITE_NUM);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }

                case ProjSys.ALASKA:
                    {
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }

                case ProjSys.GOOD:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_LONGITUDE);
                        break;
                    }

                case ProjSys.WAGIV:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }

                case ProjSys.OBLEQA:
                    {
                        aAttrs.Add(ProjAttr.SHAPE_PARM_M);
                        aAttrs.Add(ProjAttr.SHAPE_PARM_N);
                        aAttrs.Add(ProjAttr.CENTRAL_LONGITUDE);
                        aAttrs.Add(ProjAttr.CENTRAL_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        aAttrs.Add(ProjAttr.OVAL_ROTATION_ANGLE);
                        break;
                    }

                case ProjSys.SPCS:
                    {
                        // Callers that manage the zone separately pass false, so only the scale
                        // and extra offsets are listed.
                        if (aIncludeZone)
                        {
                            aAttrs.Add(ProjAttr.ZONE);
                        }

                        aAttrs.Add(ProjAttr.SPCS_SCALE);
                        aAttrs.Add(ProjAttr.EXTRA_FALSE_EASTING);
                        aAttrs.Add(ProjAttr.EXTRA_FALSE_NORTHING);
                        aAttrs.Add(ProjAttr.EXTRA_SCALE_CENTER_EASTING);
                        aAttrs.Add(ProjAttr.EXTRA_SCALE_CENTER_NORTHING);
                        break;
                    }

                // These grids take their parameters from the zone alone. With aIncludeZone false,
                // they accept no attributes at all.
                case ProjSys.UTM:
                case ProjSys.LAMBERT_93:
                case ProjSys.GAUSS_KRUEGER:
                case ProjSys.GAUSS_KRUEGER_GERMANY:
                case ProjSys.AUSTRIAN_GRID:
                case ProjSys.GAUSS_BOAGA:
                case ProjSys.GAUSS_KRUEGER_ARGENTINA:
                case ProjSys.QUEBEC_MTM:
                case ProjSys.CASSINI_MALAYSIA:
                case ProjSys.KOREAN_GRID:  
                case ProjSys.INDIA_GRID:
                case ProjSys.MGA:
                case ProjSys.WISCONSIN_COUNTY:
                case ProjSys.ITALIAN_CADASTRAL:
                case ProjSys.UTM_ITALY:
                case ProjSys.SWEDISH_GRID_SWEREF99:
                case ProjSys.TEN_TM:
                case ProjSys.CASSINI_ITALIA_BAS:
                case ProjSys.CASSINI_ITALIA_PUG:
                case ProjSys.MINNESOTA_COUNTY:
                case ProjSys.THREE_TM:
                case ProjSys.GAUSS_KRUEGER_CROATIA:
                case ProjSys.CASSINI_ITALIA_CAM:
                case ProjSys.CASSINI_ITALIA_VDA:
                case ProjSys.NORWEGIAN_TM:
                case ProjSys.POLAND_2000:
                case ProjSys.CASSINI_ITALIA_VEN:
                case ProjSys.AMG:
                    {
                        if (aIncludeZone)
                        {
                            aAttrs.Add(ProjAttr.ZONE);
                        }
                        break;
                    }


                case ProjSys.GALL:
                case ProjSys.ECKERT_IV:
                case ProjSys.AITOFF_WAGNER:
                case ProjSys.TIMES:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN);
                        break;
                    }

                case ProjSys.BONNE:
                case ProjSys.CASSINI_SOLDNER:
                case ProjSys.CASSINI_SOLDNER_ITALIA:
                    {
                        // No SO rotation angle is used here
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN);
                        aAttrs.Add(ProjAttr.CENTRAL_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }

                case ProjSys.TWO_PT_EQUIDISTANT:
                    {
                        aAttrs.Add(ProjAttr.LATITUDE1);
                        aAttrs.Add(ProjAttr.LATITUDE2);
                        aAttrs.Add(ProjAttr.LONGITUDE1);
                        aAttrs.Add(ProjAttr.LONGITUDE2);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }


                case ProjSys.FIXED_SCREEN_POS:
                    {
                        aAttrs.Add(ProjAttr.HORIZ_OFFSET);
                        aAttrs.Add(ProjAttr.HORIZ_OFFSET_TYPE);
                        aAttrs.Add(ProjAttr.HORIZ_OFFSET_VALUE_TYPE);
                        aAttrs.Add(ProjAttr.VERT_OFFSET);
                        aAttrs.Add(ProjAttr.VERT_OFFSET_TYPE);
                        aAttrs.Add(ProjAttr.VERT_OFFSET_VALUE_TYPE);
                        aAttrs.Add(ProjAttr.SIZE_VALUE);
                        aAttrs.Add(ProjAttr.SIZE_VALUE_TYPE);
                        aAttrs.Add(ProjAttr.ALWAYS_ON_TOP);
                        aAttrs.Add(ProjAttr.SHRINK_TO_FIT);

                        break;
                    }

                case ProjSys.LAMBERT_CYL_EQ_AREA:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN);
                        aAttrs.Add(ProjAttr.TRUE_SCALE_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }


                case ProjSys.LAMBERT_NOAA:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN);
                        aAttrs.Add(ProjAttr.CENTRAL_LATITUDE);
                        break;
                    }

                case ProjSys.LAMBERT_MARTA:
                case ProjSys.MARTA_SATELLITE:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_MERIDIAN);
                        break;
                    }

                case ProjSys.WINKEL_I:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_LONGITUDE);
                        aAttrs.Add(ProjAttr.TRUE_SCALE_LATITUDE);
                        break;
                    }

                case ProjSys.POLYCONIC_INT_MAP:
                    {
                        aAttrs.Add(ProjAttr.LATITUDE1);
                        aAttrs.Add(ProjAttr.LATITUDE2);
                        aAttrs.Add(ProjAttr.CENTRAL_LONGITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING);
                        break;
                    }

                case ProjSys.WINKEL_TRIPEL:
                    {
                        aAttrs.Add(ProjAttr.CENTRAL_LONGITUDE);
                        aAttrs.Add(ProjAttr.TRUE_SCALE_LATITUDE);
                        break;
                    }
                case ProjSys.RSO:
                case ProjSys.HOM_AZI_NAT_ORIG:
                    {
                        aAttrs.Add(ProjAttr.PROJ_CEN_SCALE_FACT);
                        aAttrs.Add(ProjAttr.AZIMUTH);
                        aAttrs.Add(ProjAttr.AZIMUTH_CENTRAL_LONGITUDE);
                        aAttrs.Add(ProjAttr.ORIGIN_LATITUDE);
                        aAttrs.Add(ProjAttr.FALSE_EASTING);
                        aAttrs.Add(ProjAttr.FALSE_NORTHING); 
                        break;
                    }

                case ProjSys.SYSTEM_1965:
                case ProjSys.PHILIPPINES_GRID:
                case ProjSys.JAPANESE_GRID:
                    {
                        if (aIncludeZone)
                        {
                            aAttrs.Add(ProjAttr.ZONE);
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Gets info about an attribute
        /// </summary>
        /// <param name="aAttr">The attribute</param>
        /// <returns>A ProjAttrInfoType structure with info about the attribute</returns>
        /// <see cref="ProjAttr"/><seealso cref="ProjAttrInfoType"/>
        public static ProjAttrInfoType GetAttributeInfo(ProjAttr aAttr)
        {
            // There is no bounds check. NUM_PROJ_ATTR_TYPES, or any value past the table, throws
            // IndexOutOfRangeException.
            return mProjAttrInfo[(int)aAttr];
        }

        /// <summary>
        /// Checks for support of specific projection
        /// </summary>
        /// <param name="aProjSys">The projection system to check</param>
        /// <param name="aDatum">The datum to check</param>
        /// <param name="aUnit">The unit to check</param>
        /// <returns>True if supportd, false if not</returns>
        /// <see cref="ProjSys"/><seealso cref="Datum"/>
        public static bool IsSupportedProjection(ProjSys aProjSys, Datum aDatum, Unit aUnit)
        {
            bool aRetVal = false;

            // Support is an explicit whitelist. Any projection system not named here, or any datum
            // and unit pairing not matched below, yields false.
            switch (aProjSys)
            {
                case ProjSys.GEO:
                    {
                        if ((aDatum == Datum.WGS_84) && (aUnit == Unit.ARC_DEGREES))
                        {
                            aRetVal = true;
                        }
                        break;
                    }

                case ProjSys.MERCAT:
                    {
                        // Web-style Mercator is accepted on the GOOGLE_MAPS datum as well as on
                        // WGS 84, but only in meters.
                        if ((aDatum == Datum.WGS_84) || (aDatum == Datum.GOOGLE_MAPS))
                        {
                            if (aUnit == Unit.METERS)
                            {
                                aRetVal = true;
                            }
                        }
                        break;
                    }

                case ProjSys.UTM:
                case ProjSys.LAMCC:
                case ProjSys.TM:
                    {
                        if ((aDatum == Datum.WGS_84) && (aUnit == Unit.METERS))
                        {
                            aRetVal = true;
                        }
                        break;
                    }

                case ProjSys.SPCS:
                    {
                        if ((aDatum == Datum.NAD83) || (aDatum == Datum.WGS_84))
                        {
                            if (aUnit == Unit.METERS)
                            {
                                aRetVal = true;
                            }
                        }
                        break;
                    }
            }

            return aRetVal;
        }

        /// <summary>
        /// Checks for support of specific projection
        /// </summary>
        /// <param name="aProj">The projection (projection system, datum, and unit are checked)</param>
        /// <returns>True is the projection if supported, false if not</returns>
        public static bool IsSupportedProjection(Projection aProj)
        {
            bool aRetVal = false;

            // A null projection is reported as unsupported instead of throwing.
            if (aProj != null)
            {
                ProjSys aProjSys = aProj.GetProjectionSystem();
                Datum aDatum = aProj.GetDatum();
                Unit aUnit = aProj.GetUnit();

                aRetVal = IsSupportedProjection(aProjSys, aDatum, aUnit);
            }

            return aRetVal;
        }

        /// <summary>
        /// Factory method to create a projection
        /// </summary>
        /// <param name="aProjSys">The projection system</param>
        /// <param name="aDatum">The datum</param>
        /// <param name="aUnit">The unit</param>
        /// <param name="aAttrs">The attributes</param>
        /// <returns>The projection that was created; null if the projection couldn't be created (isn't supported)</returns>
        /// <see cref="ProjSys"/><seealso cref="Datum"/><seealso cref="Unit"/><seealso cref="ProjAttrValList"/>
        public static Projection CreateProjection(ProjSys aProjSys, Datum aDatum, Unit aUnit, ProjAttrValList aAttrs)
        {
            // see if it's supported
            if (!IsSupportedProjection(aProjSys, aDatum, aUnit))
            {
                // Returning here means the switch below only ever sees the systems accepted by
                // IsSupportedProjection. Adding a case there without widening the whitelist has no
                // effect.
                return null;
            }

            // create the Projection object for the projection system
            Projection aRetVal = null;

            // create the class instance for the projection
            switch (aProjSys)
            {
                // geographic projection
                case ProjSys.GEO:
                    {
                        aRetVal = new GeographicProjection();
                        break;
                    }

                // Lambert conformal conic projection
                case ProjSys.LAMCC:
                    {
                        aRetVal = new LambertConformalConicProjection();
                        break;
                    }

                // Mercator projection
                case ProjSys.MERCAT:
                    {
                        aRetVal = new MercatorProjection();
                        break;
                    }

                // State Plane projection
                case ProjSys.SPCS:
                    {
                        aRetVal = new StatePlaneProjection();
                        break;
                    }

                // transverse Mercator projection
                case ProjSys.TM:
                    {
                        aRetVal = new TransverseMercatorProjection();
                        break;
                    }

                // universal transveral Mercator projection
                case ProjSys.UTM:
                    {
                        aRetVal = new UTMProjection();
                        break;
                    }
            }

            // set the datum and unit
            if (aRetVal != null)
            {
                // UNKNOWN keeps whatever datum and unit the subclass constructor chose, instead of
                // overwriting them.
                if (Datum.UNKNOWN != aDatum)
                {
                    aRetVal.SetDatum(aDatum);
                }

                if (Unit.UNKNOWN != aUnit)
                {
                    aRetVal.SetUnit(aUnit);
                }

                // get all the attributes that can be used with the projection system
                ProjAttrList aAllAttrs = new ProjAttrList();
                // The permitted set comes from the created object's own projection system, which
                // may differ from aProjSys if a subclass reports another one.
                GetValidAttributes(aRetVal.GetProjectionSystem(), aAllAttrs);

                // add all the permitted attributes to a Set
                AttrSet aProjSysAttrSet = new AttrSet();

                foreach (ProjAttr pAttr in aAllAttrs)
                {
                    aProjSysAttrSet.Add(pAttr);
                }

                // build up a dictionary of provided attributes
                Dictionary<ProjAttr, double> aProvAttrDict = new Dictionary<ProjAttr, double>();

                // If an attribute appears more than once in the input, the first occurrence wins
                // and later duplicates are ignored.
                foreach (ProjAttrValueType pAttrVal in aAttrs)
                {
                    if (!aProvAttrDict.ContainsKey(pAttrVal.mProjAttr))
                    {
                        aProvAttrDict.Add(pAttrVal.mProjAttr, pAttrVal.mValue);
                    }
                }

                // create attribute alias lists (lists that can be used interchangeably) 
                // (in this case there are four groups that have two or more alaises)
                AttrSet aLonAttrSet = new AttrSet();
                aLonAttrSet.Add(ProjAttr.CENTRAL_LONGITUDE);
                aLonAttrSet.Add(ProjAttr.CENTRAL_MERIDIAN);
                // TRUE_SCALE_LATITUDE is in both the latitude and standard-parallel groups. Alias
                // resolution uses the first group whose intersection with the permitted set has
                // exactly one member.
                aLonAttrSet.Add(ProjAttr.AZIMUTH_CENTRAL_LONGITUDE);
                aLonAttrSet.Add(ProjAttr.LON_POLE);

                AttrSet aLatAttrSet = new AttrSet();
                aLatAttrSet.Add(ProjAttr.CENTRAL_LATITUDE);
                aLatAttrSet.Add(ProjAttr.ORIGIN_LATITUDE);
                aLatAttrSet.Add(ProjAttr.TRUE_SCALE_LATITUDE);

                AttrSet aStdPAttrSet = new AttrSet();
                aStdPAttrSet.Add(ProjAttr.TRUE_SCALE_LATITUDE);
                aStdPAttrSet.Add(ProjAttr.FIRST_STANDARD_PARALLEL);
                aStdPAttrSet.Add(ProjAttr.STANDARD_PARALLEL);

                AttrSet aScaleAttrSet = new AttrSet();
                aScaleAttrSet.Add(ProjAttr.PROJ_CEN_SCALE_FACT);
                aScaleAttrSet.Add(ProjAttr.CENTRAL_MERIDIAN_SCALE_FACT);


                AttrSet[] aAttrAliasList = new AttrSet[] { aLonAttrSet, aLatAttrSet, aStdPAttrSet, aScaleAttrSet };

                // Special case for legacy LCC formatting. If a scale factor is given 
                // but one or more standard parallels is missing, then assume the missing value is the same as one of the 
                // other standard parallels
                if (ProjSys.LAMCC == aProjSys)
                {
                    // Both parallels are overwritten with one value: the first standard parallel
                    // if it was given, else the origin latitude, else 0. For example, a scale
                    // factor with FIRST_STANDARD_PARALLEL 33 and no second parallel gives 33 and
                    // 33. A supplied second parallel without a first is replaced, not kept.
                    if (aProvAttrDict.ContainsKey(ProjAttr.CENTRAL_MERIDIAN_SCALE_FACT) ||
                        aProvAttrDict.ContainsKey(ProjAttr.PROJ_CEN_SCALE_FACT))
                    {
                        if (!aProvAttrDict.ContainsKey(ProjAttr.FIRST_STANDARD_PARALLEL) ||
                            !aProvAttrDict.ContainsKey(ProjAttr.SECOND_STANDARD_PARALLEL))
                        {
                            double aOriginLatVal = 0.0;

                            if (aProvAttrDict.ContainsKey(ProjAttr.FIRST_STANDARD_PARALLEL))
                            {
                                aOriginLatVal = aProvAttrDict[ProjAttr.FIRST_STANDARD_PARALLEL];
                            }
                            else if (aProvAttrDict.ContainsKey(ProjAttr.ORIGIN_LATITUDE))
                            {
                                aOriginLatVal = aProvAttrDict[ProjAttr.ORIGIN_LATITUDE];
                            }

                            aProvAttrDict[ProjAttr.FIRST_STANDARD_PARALLEL] = aOriginLatVal;
                            aProvAttrDict[ProjAttr.SECOND_STANDARD_PARALLEL] = aOriginLatVal;
                        }
                    }
                }






                // get initial attribute values from the provided attribute list
                foreach (KeyValuePair<ProjAttr, double> pAttrVal in aProvAttrDict)
                {
                    ProjAttr pAttr = pAttrVal.Key;
                    double pVal = pAttrVal.Value;

                    // if the attribute isn't permitted
                    if (!aProjSysAttrSet.Contains(pAttr))
                    {
                        // check to see if it is because of the attribute being an alias for another attribute
                        foreach (AttrSet pAttrAliasSet in aAttrAliasList)
                        {
                            // if there's an alias, see if it and the current attribute only have the current attribute in common
                            if (pAttrAliasSet.Contains(pAttr))
                            {
                                AttrSet pSetIntersection = new AttrSet();
                                pSetIntersection.UnionWith(pAttrAliasSet);
                                pSetIntersection.IntersectWith(aProjSysAttrSet);

                                // With two or more permitted aliases the target is ambiguous, so
                                // nothing is mapped and the value is dropped.
                                if (1 == pSetIntersection.Count)
                                {
                                    // and if the alias isn't specified, then use the alias (so the alias will be retrieved)
                                    if (!aProvAttrDict.ContainsKey(pSetIntersection.First()))
                                    {
                                        pAttr = pSetIntersection.First();
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // if the attribute isn't permitted, don't set the value
                    if (aProjSysAttrSet.Contains(pAttr))
                    {
                        // Attributes that are still not permitted after alias lookup are silently
                        // ignored, not reported.
                        aRetVal.SetAttributeValue(pAttr, pVal);
                    }
                }
            }

            return aRetVal;
        }

        /// <summary>
        /// Get the projection from a projection definition structure
        /// </summary>
        /// <param name="aProjDef">The projection definition</param>
        /// <returns>The projection</returns>
        /// <see cref="ProjectionDef"/>
        public static Projection GetProjectionFromDef(ProjectionDef aProjDef)
        {
            Projection aRetVal = null;

            // Checking here avoids building the attribute list for unsupported definitions.
            // CreateProjection repeats the same check.
            if (IsSupportedProjection(aProjDef.mProjSys, aProjDef.mDatum, aProjDef.mUnit))
            {
                ProjAttrValList aAttrList = new ProjAttrValList(aProjDef.mNumAttrs);

                // Only the first mNumAttrs entries of mAttrList are read, so mNumAttrs must not
                // exceed its length.
                for (int i = 0; i < aProjDef.mNumAttrs; i++)
                {
                    ProjAttrValueType aPAVT = new ProjAttrValueType(aProjDef.mAttrList[i].mAttr, aProjDef.mAttrList[i].mValue);
                    aAttrList.Add(aPAVT);
                }

                aRetVal = Projection.CreateProjection(aProjDef.mProjSys, aProjDef.mDatum, aProjDef.mUnit, aAttrList);
            }

            return aRetVal;
        }
        
        /// <summary>
        /// Get the projection from a WKT string
        /// </summary>
        /// <param name="aWKT">The WKT string</param>
        /// <returns>The projection; or null if the WKT can't be parsed or defines an unsupported projection</returns>
        public static Projection GetProjectionFromWKT(String aWKT)
        {
            Projection aRetVal = null;

            try
            {
                // create a projection object with wkt parameter
                // the wkt is in esri version of projection document 
                DotSpatial.Projections.ProjectionInfo aProjInfo = DotSpatial.Projections.ProjectionInfo.FromEsriString(aWKT);

                ProjSys aProjSys = ProjSys.UNKNOWN;
                Datum aDatum = Datum.UNKNOWN;
                bool aDatumFound = false;

                // we examine the projection type and datum to determine the projection system and datum for the 
                // projection object we'll be using
                List<string> aPhrases = StringUtils.ParseDelimitedString(aProjInfo.ToProj4String(), '+', false, true, false, true);

                foreach (String aPhrase in aPhrases)
                {
                    // look for an equals sign
                    int aIdx = aPhrase.IndexOf("=");

                    if (aIdx > -1)
                    {
                        // get the keyword
                        String aKeyStr = aPhrase.Substring(0, aIdx);
                        aKeyStr = aKeyStr.ToUpper();

                        // get the value
                        String aValStr = aPhrase.Substring(aIdx + 1);
                        aValStr = aValStr.ToUpper();

                        // set the projection system based on the primary keyword and the 
                        // datum based on the parameters
                        if (aKeyStr == "PROJ")
                        {
                            if (aValStr == "LONGLAT")
                            {
                                aProjSys = ProjSys.GEO;
                            }
                            else if (aValStr == "LCC")
                            {
                                aProjSys = ProjSys.LAMCC;
                            }
                            else if (aValStr == "MERC")
                            {
                                aProjSys = ProjSys.MERCAT;
                            }
                            else if (aValStr == "WEBMERC")
                            {
                                aProjSys = ProjSys.MERCAT;
                            }
                            else if (aValStr == "TMERC")
                            {
                                aProjSys = ProjSys.TM;

                                // legacy GMM default has always been GOOGLE_MAPS datum
                                aDatum = Datum.GOOGLE_MAPS;
                            }
                        }
                        else if (aKeyStr == "DATUM" || aKeyStr == "ELLPS")
                        {
                            aDatumFound = true;

                            // Any other datum or ellipsoid name leaves the datum unchanged. Unless
                            // TMERC set it first, it stays UNKNOWN and the method returns null
                            // below.
                            if (aValStr == "WGS84")
                            {
                                aDatum = Datum.WGS_84;
                            }
                        }
                    }
                } // foreach

                // if there isn't a projection system, return null
                if (ProjSys.UNKNOWN == aProjSys)
                {
                    return null;
                }
                else
                {
                    // if the datum wasn't found, then set it to WGS84
                    if (!aDatumFound)
                    {
                        aDatum = Datum.WGS_84;
                    }
                }

                // if we don't know the datum or projection system at this point,
                // don't try to create the projection
                if ((Datum.UNKNOWN == aDatum) || (ProjSys.UNKNOWN == aProjSys))
                {
                    return null;
                }

                // determine the horizontal units
                Unit aUnit = Unit.UNKNOWN;

                aProjInfo.GetUnitText(0.0);

                // Only degrees for lat/lon systems and meters for projected ones are mapped. Any
                // other unit name returns null.
                if (aProjInfo.IsLatLon)
                {
                    if (String.Compare(aProjInfo.GeographicInfo.Unit.Name, "degree", true) == 0)
                    {
                        aUnit = Unit.ARC_DEGREES;
                    }
                }
                else
                {
                    if (String.Compare(aProjInfo.Unit.Name, "Meter", true) == 0)
                    {
                        aUnit = Unit.METERS;
                    }
                }

                if (Unit.UNKNOWN == aUnit)
                {
                    return null;
                }

                // add the global projection parameters (there could be more that are added later)
                // the provided nullable doubles will be used only if they're not null
                ProjAttrValList aAttrs = new ProjAttrValList();

                // Only parameters that DotSpatial actually parsed (non-null) are passed on.
                // CreateProjection then drops any that the projection system does not accept.
                switch (aProjSys)
                {
                    case ProjSys.GEO:
                        {
                            if (aProjInfo.LongitudeOfCenter != null)
                            {
                                aAttrs.Add(new ProjAttrValueType(ProjAttr.CENTRAL_LONGITUDE, (double)aProjInfo.LongitudeOfCenter));
                            }
                            break;
                        }

                    case ProjSys.MERCAT:
                    case ProjSys.TM:
                        {
                            if (aProjInfo.CentralMeridian != null)
                            {
                                aAttrs.Add(new ProjAttrValueType(ProjAttr.CENTRAL_MERIDIAN, (double)aProjInfo.CentralMeridian));
                            }

                            if (aProjInfo.LatitudeOfOrigin != null)
                            {
                                aAttrs.Add(new ProjAttrValueType(ProjAttr.ORIGIN_LATITUDE, (double)aProjInfo.LatitudeOfOrigin));
                            }

                            // TM keeps its scale factor (UTM-style 0.9996); it was dropped, reading back as 1
                            if (ProjSys.TM == aProjSys && aProjInfo.ScaleFactor != null)
                                aAttrs.Add(new ProjAttrValueType(ProjAttr.CENTRAL_MERIDIAN_SCALE_FACTOR, (double)aProjInfo.ScaleFactor));

                            if (aProjInfo.FalseEasting != null)
                            {
                                aAttrs.Add(new ProjAttrValueType(ProjAttr.FALSE_EASTING, (double)aProjInfo.FalseEasting));
                            }

                            if (aProjInfo.FalseNorthing != null)
                            {
                                aAttrs.Add(new ProjAttrValueType(ProjAttr.FALSE_NORTHING, (double)aProjInfo.FalseNorthing));
                            }
                            break;
                        }

                    case ProjSys.LAMCC:
                        {
                            if (aProjInfo.CentralMeridian != null)
                            {
                                aAttrs.Add(new ProjAttrValueType(ProjAttr.CENTRAL_MERIDIAN, (double)aProjInfo.CentralMeridian));
                            }

                            if (aProjInfo.StandardParallel1 != null)
                            {
                                aAttrs.Add(new ProjAttrValueType(ProjAttr.FIRST_STANDARD_PARALLEL, (double)aProjInfo.StandardParallel1));
                            }

                            if (aProjInfo.StandardParallel2 != null)
                            {
                                aAttrs.Add(new ProjAttrValueType(ProjAttr.SECOND_STANDARD_PARALLEL, (double)aProjInfo.StandardParallel2));
                            }

                            if (aProjInfo.LatitudeOfOrigin != null)
                            {
                                aAttrs.Add(new ProjAttrValueType(ProjAttr.ORIGIN_LATITUDE, (double)aProjInfo.LatitudeOfOrigin));
                            }

                            if (aProjInfo.FalseEasting != null)
                            {
                                aAttrs.Add(new ProjAttrValueType(ProjAttr.FALSE_EASTING, (double)aProjInfo.FalseEasting));
                            }

                            if (aProjInfo.FalseNorthing != null)
                            {
                                aAttrs.Add(new ProjAttrValueType(ProjAttr.FALSE_NORTHING, (double)aProjInfo.FalseNorthing));
                            }
                            break;
                        }

                    // Only GEO, MERCAT, TM and LAMCC can be assigned above, so this branch is not
                    // expected to run.
                    default:
                        {
                            exc.Assert(false);
                            break;
                        }
                } // switch

                // create the projection object
                if ((ProjSys.UNKNOWN != aProjSys) && (Datum.UNKNOWN != aDatum))
                {
                    aRetVal = Projection.CreateProjection(aProjSys, aDatum, aUnit, aAttrs);
                }
            }
            catch (Exception aExcp)
            {
                // Any parse or conversion exception is reported and the method returns null, not
                // an exception.
                exc.ReportException(aExcp);
            }

            return aRetVal;
        }

        /// <summary>
        /// Projection class constructor
        /// </summary>
        /// <see cref="Datum"/><seealso cref="Unit"/>
        public Projection()
        {
            mDatum = Datum.WGS_84;
            mUnit = Unit.METERS;
            mIsQuestionable = false;
            mRotationAngle = 0.0;
            mRotationAngleCos = 1.0;
            mRotationAngleSin = 0.0;
            mCS = new Object();
        }

        /// <summary>
        /// Projection class constructor
        /// </summary>
        /// <param name="aDatum">The projection's datum</param>
        /// <param name="aUnit">The projection's horizontal units</param>
        public Projection(Datum aDatum, Unit aUnit)
        {
            mDatum = aDatum;
            mUnit = aUnit;
            mIsQuestionable = false;
            mRotationAngle = 0.0;
            mRotationAngleCos = 1.0;
            mRotationAngleSin = 0.0;
            mCS = new Object();
        }

        /// <summary>
        /// Projection class constructor
        /// </summary>
        /// <param name="aProj">The Projection to base this projection on</param>
        public Projection(Projection aProj)
        {
            mDatum = aProj.mDatum;
            mUnit = aProj.mUnit;
            // The copy takes the datum, unit and rotation, but always starts as not questionable
            // and gets its own lock object.
            mIsQuestionable = false;
            mRotationAngle = aProj.mRotationAngle;
            mRotationAngleCos = aProj.mRotationAngleCos;
            mRotationAngleSin = aProj.mRotationAngleSin;
            mCS = new Object();
        }

        /// <summary>
        /// Clone the projection
        /// </summary>
        /// <returns>The clone</returns>
        public abstract Projection Clone();

        /// <summary>
        /// Get the projection system
        /// </summary>
        /// <returns>The projection system</returns>
        public abstract ProjSys GetProjectionSystem();

        /// <summary>
        /// Determines if this projection is the same as another one
        /// </summary>
        /// <param name="aProj">The projection to check against this one</param>
        /// <returns>True if the projections are the same; false if they're not</returns>
        public virtual bool Equals(Projection aProj)
        {
            // must be on the same datum
            if (GetDatum() != aProj.GetDatum())
            {
                return false;
            }

            // must be in the same units
            if (GetUnit() != aProj.GetUnit())
            {
                return false;
            }

            // must be the same projection system
            if (GetProjectionSystem() != aProj.GetProjectionSystem())
            {
                return false;
            }

            // must have the same rotation angle
            if (GetRotationAngle() != aProj.GetRotationAngle())
            {
                return false;
            }

            // the projections are the same
            return true;
        }

        #region GetDatum

        /// <summary>
        /// Gets the datum that the projection is on
        /// </summary>
        /// <returns>The datum that the projection is on</returns>
        /// <see cref="Datum"/>
        public Datum GetDatum()
        {
            return mDatum;
        }
        #endregion

        /// <summary>
        /// Gets the projection's EPSG Code. 
        /// </summary>
        /// <remarks>The value returned is either the standard EPSG Code, the Esri Code, or 
        /// the Trimble Technical Ref Manual code (for projections not included in the EPSG lists)</remarks>
        /// <returns>Teh projection's EPSG Code</returns>
        public virtual uint GetEPSGCode()
        {
            return EpsgCodeMapper.GetEpsgCodeFromProj(this, EpsgCodeMapper.StandardType.Epsg, true);
        }

        public virtual string GetWktString()
        {
            // The base class exports no WKT. Subclasses that can be exported override this.
            return "";  // normally you don't want to export an easting/northing projection with no lat/lon projection
        }

        #region GetUnit

        /// <summary>
        /// Gets the horizontal units that the projection uses
        /// </summary>
        /// <returns>The horizontal units that the projection is on</returns>
        /// <see cref="Unit"/>
        public Unit GetUnit()
        {
            return mUnit;
        }
        #endregion

        #region IsQuestionable

        /// <summary>
        /// Checks to see if the projection has been marked as questionable
        /// </summary>
        /// <returns>True if the projection has been marked as questionable; false if it hasn't</returns>
        public bool IsQuestionable()
        {
            return mIsQuestionable;
        }
        #endregion

        #region SetIsQuestionable

        /// <summary>
        /// Marks the projection as questionable or not
        /// </summary>
        /// <param name="aIsQuestionable">Flag with the projection's questionable status</param>
        public void SetIsQuestionable(bool aIsQuestionable = true)
        {
            mIsQuestionable = aIsQuestionable;
        }
        #endregion

        /// <summary>
        /// Applies the grid rotation to screen coordinates for this projection
        /// </summary>
        /// <param name="aX">The x-coordinate to apply grid rotation to</param>
        /// <param name="aY">The y-coordinate to apply grid rotation to</param>
        /// <param name="aForward">True to rotate in the normal direction, false to undo a rotation</param>
        protected void ApplyRotationToCoords(ref double aX, ref double aY, bool aForward)
        {
            // A zero angle skips the work entirely. The rotation centre is the false
            // easting/northing, which is stored in meters and converted to this projection's unit
            // before use.
            if (0.0 != mRotationAngle)
            {
                double aXCen = 0.0;
                double aYCen = 0.0;

                GetAttributeValue(ProjAttr.FALSE_EASTING, ref aXCen);
                GetAttributeValue(ProjAttr.FALSE_NORTHING, ref aYCen);
                
                // adjust the center point to match the unit of coordinate
                ProjectionUtils.ConvertValue(ref aXCen, Unit.METERS, GetUnit());
                ProjectionUtils.ConvertValue(ref aYCen, Unit.METERS, GetUnit());

                Transforms.Rotate(
                    ref aX, 
                    ref aY, 
                    aForward ? mRotationAngleSin : -mRotationAngleSin, 
                    mRotationAngleCos, 
                    aXCen, 
                    aYCen
                    );
            }
        }

        #region GetRotationAngle

        /// <summary>
        /// Gets the grid rotation angle for this projection
        /// </summary>
        /// <returns>The grid rotation angle for this projection</returns>
        public double GetRotationAngle()
        {
            return mRotationAngle;
        }
        #endregion

        #region SetRotationAngle

        /// <summary>
        /// Sets the grid rotation angle for this projection
        /// </summary>
        /// <param name="aRotationAngle">The grid rotation angle for this projection</param>
        public void SetRotationAngle(double aRotationAngle)
        {
            mRotationAngle = aRotationAngle;

            // save calculations for more efficient future transformations
            mRotationAngleSin = Math.Sin(MathUtils.DegToRad(mRotationAngle));
            mRotationAngleCos = Math.Cos(MathUtils.DegToRad(mRotationAngle));
        }
        #endregion

        #region ConvertDatum

        /// <summary>
        /// Convert from one datum to another
        /// </summary>
        /// <param name="aLatitude">The latitude to convert (in decimal degrees)</param>
        /// <param name="aLongitude">The longitude to convert (in decimal degrees)</param>
        /// <param name="aFrom">The originating datum</param>
        /// <param name="aTo">The destination datum</param>
        /// <param name="aKeepInGreenwichMeridian">True if the longitude is to be returned relative to the Greenwich Meridian; false if it should be returned relative to the Prime Meridianof the destination datum</param>
        /// <param name="aIsGeoToGeo">True if the conversion is from a geographic system to another geographic system</param>
        /// <returns>True if conversion was carried out correctly; false if it could not be performed</returns>
        /// <see cref="Datum"/>
        protected bool ConvertDatum(ref double aLatitude, ref double aLongitude, Datum aFrom, Datum aTo, bool aKeepInGreenwichMeridian, bool aIsGeoToGeo = false)
        {
            // adjust the latitude and longitude to pass them to the conversion function
            AdjustLatLon(ref aLatitude, ref aLongitude);

            // check for valid coordinates
            bool aRetVal = true;

            // This is an assignment, not a comparison. An out-of-range input makes the method
            // return false without attempting any conversion.
            if (aRetVal = CheckCoordinateRange(aLatitude, aLongitude))
            {
                // if the datums are different, then do the conversion
                if (aFrom != aTo)
                {
                    // For geo-to-geo conversions, both prime-meridian flags are forced to false.
                    // Otherwise, exactly one of the two flags is set, depending on
                    // aKeepInGreenwichMeridian.
                    aRetVal = DatumConvertor.ConvertDatum(ref aLatitude, ref aLongitude, aFrom, aTo, ((!aIsGeoToGeo) && (!aKeepInGreenwichMeridian)), (aIsGeoToGeo ? false : aKeepInGreenwichMeridian));
                }
                else if (!aIsGeoToGeo)
                {
                    // With the same datum, only the prime-meridian shift applies. A datum without
                    // parameters leaves the longitude unchanged.
                    DatumConvertor.DatumParameters aDParm = DatumConvertor.GetDatumParameters(aFrom);

                    if (aDParm != null)
                    {
                        if (aKeepInGreenwichMeridian)
                        {
                            aLongitude += aDParm.mPrimeMeridian;
                        }
                        else
                        {
                            aLongitude -= aDParm.mPrimeMeridian;
                        }

                        // The shifted longitude is wrapped back into -180..180. For example, 179
                        // plus a prime meridian of 2.3 gives 181.3, which becomes -178.7.
                        if (aLongitude < -180.0)
                        {
                            aLongitude += 360.0;
                        }
                        else if (aLongitude > 180.0)
                        {
                            aLongitude -= 360.0;
                        }
                    }
                }

                if (aRetVal)
                {
                    // readjust the lat and lon
                    AdjustLatLon(ref aLatitude, ref aLongitude);

                    aRetVal = CheckCoordinateRange(aLatitude, aLongitude);
                }
            }

            return aRetVal;
        }
        #endregion

        #region CheckCoordinateRange

        /// <summary>
        /// Checks to see if coordinates are within the legal range for a geographic coordinate
        /// </summary>
        /// <param name="aLatitude">The latitude (-90 to +90)</param>
        /// <param name="aLongitude">The longitude (-180 to +180)</param>
        /// <returns>True if valid, false if invalid</returns>
        public virtual bool CheckCoordinateRange(double aLatitude, double aLongitude)
        {
            // The bounds are inclusive, so exactly ±90 and ±180 pass.
            return ((aLatitude <= 90.0) && (aLatitude >= -90.0) && (aLongitude <= 180.0) && (aLongitude >= -180.0));
        }

 
        #endregion

        /// <summary>
        /// Clamps a lat/lon bounding box to the legal range
        /// </summary>
        /// <remarks>The base projection leaves the box unchanged</remarks>
        /// <param name="aWest">The western edge</param>
        /// <param name="aSouth">The southern edge</param>
        /// <param name="aEast">The eastern edge</param>
        /// <param name="aNorth">The northern edge</param>
        public virtual void ClampLatLonBox(ref double aWest, ref double aSouth, ref double aEast, ref double aNorth)
        {
        }

        /// <summary>
        /// Gets the short name for this projection
        /// </summary>
        /// <returns>The short name for this projection</returns>
        public virtual String GetShortName()
        {
            String aProjSysStr = GetProjSysName();
            String aDatumStr = DatumConvertor.GetDatumAbbr(GetDatum());
            String aUnitStr = GetUnitName();

            return (aProjSysStr + " / " + aDatumStr + " / " + aUnitStr);
        }

        /// <summary>
        /// Gets the projection's projection system name
        /// </summary>
        /// <returns>The projection system which is the name of the projection</returns>
        public virtual String GetProjSysName()
        {
            return ProjectionUtils.GetProjectionName(GetProjectionSystem());
        }

        /// <summary>
        /// Gets the projection's datum name
        /// </summary>
        /// <returns>The name of the projection's datum</returns>
        public virtual String GetDatumName()
        {
            return DatumConvertor.GetDatumName(GetDatum());
        }

        /// <summary>
        /// Gets the projection's horizontal unit name
        /// </summary>
        /// <returns>The name of the projection's horizontal unit</returns>
        public virtual String GetUnitName()
        {
            return ProjectionUtils.UnitToString(GetUnit(), false);
        }

        /// <summary>
        /// Gets the valid min and max values for the projection
        /// </summary>
        /// <param name="aMinX">The minimum legal x-value</param>
        /// <param name="aMinY">The minimum legal y-value</param>
        /// <param name="aMaxX">The maximum legal x-value</param>
        /// <param name="aMaxY">The maximum legal y-value</param>
        /// <returns>True if valid min and max values are available, false if not</returns>
        public virtual bool GetValidBounds(ref double aMinX, ref double aMinY, ref double aMaxX, ref double aMaxY)
        {
            bool aRetVal = false;

            // Only geographic projections report bounds. The X range is centred on the central
            // longitude. For example, a central longitude of 10 in degrees gives X from -170 to
            // 190, and Y from -90 to 90.
            if (IsGeographic())
            {
                double aCentLon = 0.0;

                if (GetAttributeValue(ProjAttr.CENTRAL_LONGITUDE, ref aCentLon))
                {
                    double aConvFact = ProjectionUtils.GetUnitConversionFactor(Unit.ARC_DEGREES, GetUnit());

                    aMinX = (aCentLon - 180) * aConvFact;
                    aMaxX = (aCentLon + 180) * aConvFact;
                    aMinY = -90.0 * aConvFact;
                    aMaxY = 90.0 * aConvFact;

                    aRetVal = true;
                }
            }

            return aRetVal;
        }

        /// <summary>
        /// Determine if this is a distorted projection
        /// </summary>
        /// <returns>True if the projection is distorted, false if it's not</returns>
        public virtual bool IsDistortedProjection()
        {
            return false;
        }

        /// <summary>
        /// Determine if this is a geographic projection (which is one that isn't distorted
        /// </summary>
        /// <returns>True if the projection is geographic, false if it isn't</returns>
        public virtual bool IsGeographic()
        {
            // A conversion factor of zero to meters is taken to mean an angular unit, such as
            // degrees.
            return ((0.0) == ProjectionUtils.GetUnitConversionFactor(GetUnit(), Unit.METERS));
        }

        /// <summary>
        /// Determines if this is a mesh based projection or not
        /// </summary>
        /// <returns>True if the projection is a mesh based projection, false if not</returns>
        public virtual bool IsMeshBasedProjection()
        {
            return false;
        }

        /// <summary>
        /// Determines if this projection can be used in a thread safe manner on its own (without calling locking its CS)
        /// </summary>
        /// <returns>Whether projections in a projection type are thread safe</returns>
        public virtual bool AreProjectionsThreadSafe()
        {
            // The default is false, so callers must lock GetCriticalSection before projecting,
            // unless a subclass says otherwise.
            return false;
        }

        /// <summary>
        /// Sets the projection to a datum
        /// </summary>
        /// <param name="aDatum">The datum to use</param>
        /// <see cref="Datum"/>
        public virtual void SetDatum(Datum aDatum)
        {
            mDatum = aDatum;
        }

        /// <summary>
        /// Sets the projection's horizontal unit
        /// </summary>
        /// <param name="aUnit"></param>
        /// <see cref="Unit"/>
        public virtual void SetUnit(Unit aUnit)
        {
            mUnit = aUnit;
        }

        /// <summary>
        /// Gets a valid value for a projection attribute
        /// </summary>
        /// <param name="aAttr">The attribute</param>
        /// <param name="aVal">The value for the attribute</param>
        /// <returns>True if the attribute was found, false if not</returns>
        /// <see cref="ProjAttr"/>
        public virtual bool GetAttributeValue(ProjAttr aAttr, ref double aVal)
        {
            // The base class stores only the rotation angle. Subclasses handle their own
            // attributes and fall back to this for ROTATION_ANGLE.
            if (ProjAttr.ROTATION_ANGLE == aAttr)
            {
                aVal = mRotationAngle;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the value of a projection attribute
        /// </summary>
        /// <param name="aAttr">The attribute to set the value of</param>
        /// <param name="aVal">The value for the attribute</param>
        /// <returns>True if the value was successfully set, false if not</returns>
        /// <see cref="ProjAttr"/>
        public virtual bool SetAttributeValue(ProjAttr aAttr, double aVal)
        {
            if (ProjAttr.ROTATION_ANGLE == aAttr)
            {
                SetRotationAngle(aVal);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the base projection (one without the grid rotation) for the projection
        /// </summary>
        /// <returns>The base projection (one without the grid rotation) for the projection</returns>
        public virtual Projection GetBaseProjection()
        {
            // This returns a copy, so changes to the result do not affect this projection or its
            // export projection.
            return GetExportProjection().Clone();
        }

        public virtual Projection GetExportProjection()
        {
            return this;
        }

        /// <summary>
        /// Projects a point between projections
        /// </summary>
        /// <param name="aX">The x-coordinate of the point to project (in the source projection; the projection that this one's being called on)</param>
        /// <param name="aY">The x-coordinate of the point to project (in the source projection)</param>
        /// <param name="aDstProj">The destination projection</param>
        /// <returns>True if projected successfully; false if it could not be projected</returns>
        public bool ProjectPoint(ref double aX, ref double aY, Projection aDstProj)
        {
            // project to lat/lon
            if (!ProjectPointToLatLon(ref aX, ref aY))
            {
                return false;
            }

            // project from lat/lon
            return aDstProj.ProjectPointFromLatLon(ref aX, ref aY);
        }

        /// <summary>
        /// Projects a point between projections
        /// </summary>
        /// <param name="aPt">The point to project</param>
        /// <param name="aDstProj">The destination projection</param>
        /// <returns>True if projected successfully; false if it could not be projected</returns>
        public bool ProjectPoint(ref Point2Dd aPt, Projection aDstProj)
        {
            return ProjectPoint(ref aPt.X, ref aPt.Y, aDstProj);
        }

        /// <summary>
        /// Converts a coordinate from lat/lon to the projection's horizontal coordinates
        /// </summary>
        /// <param name="aX">The x-coordinate of the point to project (in decimal degrees)</param>
        /// <param name="aY">The y-coordinate of the point to project (in decimal degrees)</param>
        /// <returns>True if projected successfully; false if it could not be projected</returns>
        public abstract bool ProjectPointFromLatLon(ref double aX, ref double aY);

        /// <summary>
        /// Converts a coordinate from the projection's horizontal coordinates to lat/lon
        /// </summary>
        /// <param name="aX">The x-coordinate to convert (in the projection's horiz coords)</param>
        /// <param name="aY">The y-coordinate to convert (in the projection's horiz coords)</param>
        /// <returns>True if converted properly; false if not; the coordinates will be in decimal degrees</returns>
        public abstract bool ProjectPointToLatLon(ref double aX, ref double aY);

        /// <summary>
        /// Gets the projection's actual datum
        /// </summary>
        /// <returns>The actual datum for the projection</returns>
        protected Datum GetGeoDatum()
        {
            return mDatum;
        }

        /// <summary>
        /// Gets the projection's actual horizontal units
        /// </summary>
        /// <returns>The units for the projection</returns>
        protected Unit GetGeoUnit()
        {
            return Unit.ARC_DEGREES;
        }

        /// <summary>
        /// Sets projection attributes to their default values
        /// </summary>
        protected void SetDefaults()
        {
            ProjAttrList aAttrList = new ProjAttrList();
            // Defaults are driven by the valid-attribute table with the zone included. An
            // attribute that SetAttributeValue rejects is silently skipped.
            GetValidAttributes(GetProjectionSystem(), aAttrList);

            foreach (ProjAttr pAttr in aAttrList)
            {
                ProjAttrInfoType aAttrInfo = GetAttributeInfo(pAttr);
                SetAttributeValue(pAttr, aAttrInfo.mDefVal);
            }
        }

        /// <summary>
        /// Adjusts coordinate to keep them in the legal range
        /// </summary>
        /// <remarks>This allows slight boundary math errors to be ignored instead of generating errors</remarks>
        /// <param name="aLat">The latitude to adjust (in decimal degrees)</param>
        /// <param name="aLon">The longitude to adjust (in decimal degrees)</param>
        private static void AdjustLatLon(ref double aLat, ref double aLon)
        {
            // Values beyond the clamp limits are left unchanged on purpose, so
            // CheckCoordinateRange can reject them instead of hiding real errors.
            if (aLat > 90.0)
            {
                // if any individual point has values slightly above the limit, 
                // adjust it to the max limit
                if (aLat <= MAX_LAT_CLAMP_VAL)
                {
                    aLat = 90.0;
                }
            }
            else if (aLat < -90.0)
            {
                // if any individual point has values slightly below the limit, 
                // adjust it to the min limit
                if (aLat >= MIN_LAT_CLAMP_VAL)
                {
                    aLat = -90.0;
                }
            }

            if (aLon > 180.0)
            {
                // if any individual point has values slightly above the limit, 
                // adjust it to the max limit
                if (aLon <= MAX_LON_CLAMP_VAL)
                {
                    // Longitude is wrapped rather than pinned, so 180.4 becomes -179.6.
                    aLon -= 360.0;
                }
            }
            else if (aLon < -180.0)
            {
                // if any individual point has values slightly below the limit, 
                // adjust it to the min limit
                if (aLon >= MIN_LON_CLAMP_VAL)
                {
                    aLon += 360.0;
                }
            }
        }

        #region Comparisons

        // see if values are close for comparison operations
        public static bool AreValuesClose(double aVal1, double aVal2, double aRange = 0.00001, bool aIsPackedDMS = true)
        {
            // Packed values are unpacked first, so aRange is in decimal degrees. A malformed
            // packed value unpacks to -1 and is compared as -1. The test is strict: a difference
            // exactly equal to aRange is not close.
            if (aIsPackedDMS)
            {
                // convert to decimal degrees
                aVal1 = PackedDMSToDouble(aVal1);
                aVal2 = PackedDMSToDouble(aVal2);
            }

            double aDelta = aVal2 - aVal1;

            if (aDelta < 0.0)
            {
                aDelta = -aDelta;
            }

            return (aDelta < aRange);
        }

        /// <summary>
        /// Packed decimal degrees, minutes, and seconds format  
        /// </summary>
        public static double PackedDMSToDouble(double aPackedDMS)
        {
            // The packed layout is DDDMMMSS.ss, that is degrees × 1,000,000 + minutes × 1000 +
            // seconds. For example, 45030015.5 is 45°30'15.5", which gives 45 + 30/60 + 15.5/3600
            // = 45.504306.
            double aSign;
            double aDegrees;
            double aMinutes;
            double aSeconds;
            double aPackedVal;
            double aDivisor;
            double aDMS;
            int aIntVal;

			// The sign is taken from the whole value and the parts are unpacked from its
			// magnitude. For example, -45030000 gives -45.5.
			if (aPackedDMS < 0.0) 
			{
				aSign = -1.0;
			}
			else
			{
				aSign = 1.0;
			}
			
			aPackedVal = System.Math.Abs(aPackedDMS);
			aDivisor = 1000000.0;
			// Both operands are truncated to int, so this is integer division and yields whole
			// degrees.
			aIntVal = (int)aPackedVal / (int)aDivisor;

			// Degrees above 360, minutes above 60 or seconds above 60 return -1. Callers cannot
			// tell this from a real value of -1 degree.
			if (aIntVal > 360) 
			{
				return -1;
			}

			aDegrees = (double)aIntVal;
			aPackedVal -= (aDegrees * aDivisor);

			aDivisor = 1000.0;
			aIntVal = (int)aPackedVal / (int)aDivisor;

			if (aIntVal > 60) 
			{
				return -1;
			}

			aMinutes = (double)aIntVal;
			aPackedVal -= (aMinutes * aDivisor);

			if (aPackedVal > 60.0) 
			{
				return -1;
			}

			aSeconds = aPackedVal;

			aDMS = aSign * ((aDegrees * 3600.0) + (aMinutes * 60.0) + aSeconds);
			aDegrees = aDMS / 3600.0;		
			
			return aDegrees;
        }


		public static double DoubleToPackedDMS(double aDegrees)
		{
			// Every part is truncated toward zero, so for negative input all three parts carry the
			// sign. For example, 45.5 gives 45030000 and -45.5 gives -45030000. PackedDMSToDouble
			// reverses this.
			int aD = (int)aDegrees;
			aDegrees -= (double)aD;
			aDegrees *= 60.0;
			int aM = (int)aDegrees;
			double aS = (aDegrees - (double)aM) * 60.0;

			return ( aD * 1000000 + aM * 1000.0 + aS );
		}

        #endregion
    };
}

/*
 * Turns projection, datum and unit identifiers into display names, converts values between units,
 * and measures the distance between two latitude/longitude points. Projection names come from a
 * linear search of a static table by enum value, and unit names from a static table indexed by the
 * enum's integer value. Unit conversion gets its factor from UnitUtils and treats a zero factor as
 * failure. The distance routine first computes a spherical haversine result. When the datum's
 * spheroid has nonzero flattening, it replaces that result with an iterative ellipsoidal solution,
 * or splits a segment that reaches near a pole into latitude bands and recurses on each band.
 */
using System;

namespace WelvaZo.Core
{
    /// <summary>
    /// Holds a projection system with the datum and unit its coordinates use, plus a fixed-size
    /// attribute list.
    /// </summary>
    public struct ProjectionDef
    {
        public ProjSys mProjSys;
        public Datum mDatum;
        public Unit mUnit;
        /// <summary>
        /// Count of filled entries at the front of mAttrList; writing past the 16 slots made by the
        /// constructor would throw, because the array does not grow.
        /// </summary>
        public int mNumAttrs;
        public ProjAttrValue[] mAttrList;

        /// <summary>
        /// Starts with no attributes: the array has 16 slots but mNumAttrs is 0, so readers should
        /// walk only the first mNumAttrs entries.
        /// </summary>
        public ProjectionDef(ProjSys aProjSys, Datum aDatum, Unit aUnit)
        {
            mProjSys = aProjSys;
            mDatum = aDatum;
            mUnit = aUnit;
            mNumAttrs = 0;
            mAttrList = new ProjAttrValue[16];
        }
    }

    /// <summary>
    /// Static helpers with no instance state; the two name tables and the radius constants are
    /// shared by every call and are only read in the code here.
    /// </summary>
    public static class ProjectionUtils
    {
        /// <summary>
        /// Default spheroid semi-axes in metres; CalculateGreatCircleDistance seeds its spheroid
        /// lookup with them, so they apply wherever GetSpheroidInfo leaves the values unchanged.
        /// </summary>
        public const double EarthRadiusMajor = 6378137.0;
        public const double EarthRadiusMinor = 6356752.314245;

        /// <summary>
        /// Row of the projection table: the enum value it is looked up by, a short abbreviation,
        /// and the long display name. Abbreviations repeat across rows ("GEO", "EQUIDC" and
        /// "SWD_GRD" each appear twice), so only mProj identifies a row.
        /// </summary>
        private struct ProjectionNameItem
        {
            public ProjSys mProj;
            public string mAbbr;
            public string mName;
            public ProjectionNameItem(ProjSys aProj, string aAbbr, string aName)
            {
                mProj = aProj;
                mAbbr = aAbbr;
                mName = aName;
            }
        }

        // name table for projections
        private static ProjectionNameItem[] mProjNames = new ProjectionNameItem[]
        {
            new ProjectionNameItem(ProjSys.GEO, "GEO", "Geographic (Latitude/Longitude)"),
            new ProjectionNameItem(ProjSys.UTM, "UTM", "UTM"),
            new ProjectionNameItem(ProjSys.SPCS, "SPCS", "State Plane Coordinate System"),
            new ProjectionNameItem(ProjSys.ALBERS, "ALBERS", "Albers Conic"),
            new ProjectionNameItem(ProjSys.LAMCC, "LAMCC", "Lambert Conformal Conic"),
            new ProjectionNameItem(ProjSys.MERCAT, "MERCAT", "Mercator"),
            new ProjectionNameItem(ProjSys.PS, "PS", "Polar Stereographic"),
            new ProjectionNameItem(ProjSys.POLYC, "POLYC", "Polyconic"),
            new ProjectionNameItem(ProjSys.EQUIDC_A, "EQUIDC", "Equidistant Conic A"),
            new ProjectionNameItem(ProjSys.TM, "TM", "Transverse Mercator"),
            new ProjectionNameItem(ProjSys.STEREO, "STEREO", "Stereographic"),
            new ProjectionNameItem(ProjSys.LAMAZ, "LAMAZ", "Lambert Azimuthal Equal-Area"),
            new ProjectionNameItem(ProjSys.AZMEQD, "AZMEQD", "Azimuthal Equidistant"),
            new ProjectionNameItem(ProjSys.GNOMON, "GNOMON", "Gnomonic"),
            new ProjectionNameItem(ProjSys.ORTHO, "ORTHO", "Orthographic"),
            new ProjectionNameItem(ProjSys.GVNSP, "GVNSP", "Vertical Near-Side Perspective"),
            new ProjectionNameItem(ProjSys.SNSOID, "SNSOID", "Sinusoidal"),
            new ProjectionNameItem(ProjSys.EQRECT, "EQRECT", "Equirectangular"),
            new ProjectionNameItem(ProjSys.MILLER, "MILLER", "Miller Cylindrical"),
            new ProjectionNameItem(ProjSys.VGRINT, "VGRINT", "Van der Grinten"),
            new ProjectionNameItem(ProjSys.HOM_A, "HOM A", "Hotine Oblique Mercator A"),
            new ProjectionNameItem(ProjSys.ROBIN, "ROBIN", "Robinson"),
            new ProjectionNameItem(ProjSys.SOM_A, "SOM A", "Space Oblique Mercator A"),
            new ProjectionNameItem(ProjSys.ALASKA, "ALASKA", "Alaska Conformal"),
            new ProjectionNameItem(ProjSys.GOOD, "GOOD", "Interrupted Goode Homolosine"),
            new ProjectionNameItem(ProjSys.MOLL, "MOLL", "Mollweide"),
            new ProjectionNameItem(ProjSys.IMOLL, "IMOLL", "Interrupted Mollweide"),
            new ProjectionNameItem(ProjSys.HAMMER, "HAMMER", "Hammer-Aitoff"),
            new ProjectionNameItem(ProjSys.WAGIV, "WAGIV", "Wagner IV"),
            new ProjectionNameItem(ProjSys.WAGVII, "WAGVII", "Wagner VII (Hammer-Wagner)"),
            new ProjectionNameItem(ProjSys.OBLEQA, "OBLEQA", "Oblated Equal Area"),
            new ProjectionNameItem(ProjSys.EQUIDC_B, "EQUIDC", "Equidistant Conic B"),
            new ProjectionNameItem(ProjSys.HOM_B, "HOM B", "Hotine Oblique Mercator B"),
            new ProjectionNameItem(ProjSys.SOM_B, "SOM B", "Space Oblique Mercator B"),
            new ProjectionNameItem(ProjSys.NZMG, "NZMG", "New Zealand Map Grid"),
            new ProjectionNameItem(ProjSys.OB_STEREO, "OBSTER", "Oblique Stereographic"),
            new ProjectionNameItem(ProjSys.GALL, "GALL", "Gall Stereographic"),
            new ProjectionNameItem(ProjSys.ECKERT_IV, "ECK4", "Eckert IV"),
            new ProjectionNameItem(ProjSys.AITOFF_WAGNER, "AITWAG", "Aitoff-Wagner"),
            new ProjectionNameItem(ProjSys.BONNE, "BONNE", "Bonne"),
            new ProjectionNameItem(ProjSys.CASSINI_SOLDNER, "CASS", "Cassini-Soldner"),
            new ProjectionNameItem(ProjSys.MILOS, "MILOS", "Miller Oblated Stereographic"),
            new ProjectionNameItem(ProjSys.TIMES, "TIMES", "Times"),
            new ProjectionNameItem(ProjSys.BIPOLAR_CONIC_WEST, "BIPC", "Bipolar Oblique Conic West"),
            new ProjectionNameItem(ProjSys.TWO_PT_EQUIDISTANT, "2PT_EQDST", "Two Point Equidistant"),
            new ProjectionNameItem(ProjSys.FIXED_SCREEN_POS, "FIXED", "Fixed Screen Position"),
            new ProjectionNameItem(ProjSys.LAMBERT_CYL_EQ_AREA, "LAM_CEA", "Lambert Cylindrical Equal-Area"),
            new ProjectionNameItem(ProjSys.KROVAK, "KROVAK", "Krovak"),
            new ProjectionNameItem(ProjSys.LAMBERT_MARTA, "LAM_MARTA", "Lambert (Marta Software)"),
            new ProjectionNameItem(ProjSys.LAMBERT_NOAA, "LAM_NOAA", "Lambert (NOAA Port)"),
            new ProjectionNameItem(ProjSys.MARTA_SATELLITE, "MARTA_SAT", "Marta Software Satellite"),
            new ProjectionNameItem(ProjSys.WINKEL_I, "WINKEL_I", "Winkel I"),
            new ProjectionNameItem(ProjSys.POLYCONIC_INT_MAP, "INT_MAP", "Polyconic (International Map of the World)"),
            new ProjectionNameItem(ProjSys.WINKEL_TRIPEL, "WINK_TRIP", "Winkel Tripel"),
            new ProjectionNameItem(ProjSys.LABORDE, "LABORDE", "Laborde (Madagascar)"),
            new ProjectionNameItem(ProjSys.TM_SOUTH_ORIENTATED, "TM_SOUTH", "Transverse Mercator (South-Orientated)"),
            new ProjectionNameItem(ProjSys.RSO, "RSO", "Rectified Skew Orthomorphic (RSO)"),
            new ProjectionNameItem(ProjSys.DOUBLE_STEREOGRAPHIC, "STEREA", "Double Stereographic"),
            new ProjectionNameItem(ProjSys.INT_SINUSOIDAL, "ISIN", "Sinusoidal (Integerized)"),
            new ProjectionNameItem(ProjSys.HOM_AZI_NAT_ORIG, "HOM_AZI", "Hotine Oblique Mercator Azimuth Nat. Orig."),
            new ProjectionNameItem(ProjSys.MERCAT_NAVIONICS, "MCT_NAV", "Mercator (Navionics Special)"),
            new ProjectionNameItem(ProjSys.MERCAT_LOWRANCE, "MCT_LOW", "Mercator (Lowrance Special)"),
            new ProjectionNameItem(ProjSys.NATURAL_EARTH, "NAT_EARTH", "Natural Earth"),
            new ProjectionNameItem(ProjSys.GEO_ITALIA, "GEO_ITA", "Geografica (Italia) [Latitudine/Longitudine]"),
            new ProjectionNameItem(ProjSys.CASSINI_SOLDNER_ITALIA, "CASS_ITA", "Cassini-Soldner (Italia)"),
            new ProjectionNameItem(ProjSys.FIRST_ALIAS_PRJ, "WTM83/91", "WTM83/91 (Wisc Transverse Mercator)"),
            new ProjectionNameItem(ProjSys.MICHIGAN_GEOREF, "MI_GREF", "Michigan Georef"),
            new ProjectionNameItem(ProjSys.SWEDISH_GRID_RT90, "SWD_GRD", "Swedish Grid (RT90)"),
            new ProjectionNameItem(ProjSys.BRITISH_GRID, "BRIT_GRD", "British Grid"),
            new ProjectionNameItem(ProjSys.NZTM_2000, "NZTM2000", "New Zealand Transverse Mercator 2000"),
            new ProjectionNameItem(ProjSys.LAMBERT_I_NORD, "LAM_I_NORD", "Lambert I Nord (Northern France)"),
            new ProjectionNameItem(ProjSys.LAMBERT_II_CENTRE, "LAM_II_CEN", "Lambert II Centre (Central France)"),
            new ProjectionNameItem(ProjSys.LAMBERT_III_SUD, "LAM_III_SUD", "Lambert III Sud (Southern France)"),
            new ProjectionNameItem(ProjSys.LAMBERT_IV_CORSE, "LAM_IV_CORSE", "Lambert IV Corse (Corsica)"),
            new ProjectionNameItem(ProjSys.LAMBERT_II_CARTO_ETENDU, "LAM_II_WIDE", "Lambert II Carto Étendu (Wide)"),
            new ProjectionNameItem(ProjSys.LAMBERT_93, "LAMBERT_93", "Lambert-93"),
            new ProjectionNameItem(ProjSys.DUTCH_GRID, "DUTCH_GRD", "Dutch Grid (RD)"),
            new ProjectionNameItem(ProjSys.STEREO70, "STER70", "Stereo70"),
            new ProjectionNameItem(ProjSys.PLATE_CARREE, "GEO", "Plate Carree (Geographic)"),
            new ProjectionNameItem(ProjSys.GAUSS_KRUEGER, "GK6", "Gauss Krueger (6 degree zones)"),
            new ProjectionNameItem(ProjSys.GAUSS_KRUEGER_GERMANY, "GK3", "Gauss Krueger (3 degree zones)"),
            new ProjectionNameItem(ProjSys.GAUSS_KRUEGER_SLOVENIA, "GKSLV", "Gauss Krueger Slovenia"),
            new ProjectionNameItem(ProjSys.AUSTRIAN_GRID, "AUSTRIA", "Austrian Grid"),
            new ProjectionNameItem(ProjSys.GAUSS_BOAGA, "GAUSS_BOAGA", "Gauss Boaga (Italia)"),
            new ProjectionNameItem(ProjSys.GREEK_GRID, "GREEK_GRID", "Greek Grid"),
            new ProjectionNameItem(ProjSys.POLAND_1992_19, "POLAND 1992/19", "Poland 1992/19"),
            new ProjectionNameItem(ProjSys.GAUSS_KRUEGER_ARGENTINA, "GKARG", "Gauss Krueger Argentina"),
            new ProjectionNameItem(ProjSys.SWISS_GRID, "SWISS GRID", "Swiss Grid"),
            new ProjectionNameItem(ProjSys.IRISH_GRID, "IRISH_GRD", "Irish Grid"),
            new ProjectionNameItem(ProjSys.QUEBEC_MTM, "MTM_CANADA", "MTM (Eastern Canada)"),
            new ProjectionNameItem(ProjSys.ISRAEL_GRID_OLD, "ISRAEL_OLD", "Israel Grid (Old)"),
            new ProjectionNameItem(ProjSys.ISRAEL_GRID_NEW, "ISRAEL_NEW", "Israel Grid (New)"),
            new ProjectionNameItem(ProjSys.LAMBERT_I_CARTO, "LAM_I_CARTO", "Lambert I Carto (Northern France)"),
            new ProjectionNameItem(ProjSys.LAMBERT_III_CARTO, "LAM_III_CARTO", "Lambert III Carto (Southern France)"),
            new ProjectionNameItem(ProjSys.LAMBERT_IV_CARTO, "LAM_IV_CARTO", "Lambert IV Carto (Corsica)"),
            new ProjectionNameItem(ProjSys.HUNGARIAN_EOV, "HUNGARY_EOV", "Hungarian National Grid (EOV)"),
            new ProjectionNameItem(ProjSys.RSO_EAST_MALAYSIA, "RSO_EAST", "RSO East Malaysia (Borneo)"),
            new ProjectionNameItem(ProjSys.RSO_WEST_MALAYSIA, "RSO_WEST", "RSO West Malaysia (Peninsular)"),
            new ProjectionNameItem(ProjSys.CASSINI_MALAYSIA, "CASS_MLYS", "Cassini Malaysia"),
            new ProjectionNameItem(ProjSys.KOREAN_GRID, "KOREA_TM", "Korea TM"),
            new ProjectionNameItem(ProjSys.INDIA_GRID, "INDIA", "India Zoned Grid"),
            new ProjectionNameItem(ProjSys.BELGE_1972, "BD72", "Belge 1972 (Belgium Lambert 1972)"),
            new ProjectionNameItem(ProjSys.MGA, "MGA", "MGA (Map Grid of Australia)"),
            new ProjectionNameItem(ProjSys.NEW_BRUNSWICK_STEREO, "NB_STER", "New Brunswick Double Stereographic"),
            new ProjectionNameItem(ProjSys.MSTM, "MSTM", "MSTM (Mississippi Transverse Mercator"),
            new ProjectionNameItem(ProjSys.SYSTEM_1965, "SYSTEM65", "System 1965 (Uklad 1965) [Poland]"),
            new ProjectionNameItem(ProjSys.WISCONSIN_COUNTY, "WISCRS", "Wisconsin County Reference System (WISCRS)"),
            new ProjectionNameItem(ProjSys.PHILIPPINES_GRID, "PTM", "Philippines Grid"),
            new ProjectionNameItem(ProjSys.JAPANESE_GRID, "JAPAN", "Japanese Projection System"),
            new ProjectionNameItem(ProjSys.ITALIAN_CADASTRAL, "ITALY", "Cassini Soldner (Italia) [Origini - Grande Est.]"),
            new ProjectionNameItem(ProjSys.UTM_ITALY, "UTM_ITALY", "UTM (Italia)"),
            new ProjectionNameItem(ProjSys.SWEDISH_GRID_SWEREF99, "SWD_GRD", "Swedish Grid (SWEREF99)"),
            new ProjectionNameItem(ProjSys.TEN_TM, "10TM", "10TM (Alberta)"),
            new ProjectionNameItem(ProjSys.CASSINI_ITALIA_BAS, "CASS_BAS", "Cassini Soldner (Italia) [Origini - Locali - BAS]"),
            new ProjectionNameItem(ProjSys.CASSINI_ITALIA_PUG, "CASS_PUG", "Cassini Soldner (Italia) [Origini - Locali - PUG]"),
            new ProjectionNameItem(ProjSys.MINNESOTA_COUNTY, "MN_CTY", "Minnesota County"),
            new ProjectionNameItem(ProjSys.UPS_NORTH, "UPS_NORTH", "UPS North (Univ. Polar Stereographic)"),
            new ProjectionNameItem(ProjSys.UPS_SOUTH, "UPS_SOUTH", "UPS South (Univ. Polar Stereographic)"),
            new ProjectionNameItem(ProjSys.TRINIDAD_GRID, "TRINIDAD", "Trinidad Grid"),
            new ProjectionNameItem(ProjSys.THREE_TM, "3TM", "3TM (Alberta)"),
            new ProjectionNameItem(ProjSys.GAUSS_KRUEGER_CROATIA, "HDKS", "Gauss Krueger (Croatia) - HDKS"),
            new ProjectionNameItem(ProjSys.CROATIA_TM, "CROATIA", "Croatia (TM)"),
            new ProjectionNameItem(ProjSys.CASSINI_ITALIA_CAM, "CASS_CAM", "Cassini Soldner (Italia) [Origini - Locali - CAM]"),
            new ProjectionNameItem(ProjSys.CASSINI_ITALIA_VDA, "CASS_VDA", "Cassini Soldner (Italia) [Origini - Locali - VDA]"),
            new ProjectionNameItem(ProjSys.NORWEGIAN_TM, "NTM", "Norwegian Transverse Mercator (NTM)"),
            new ProjectionNameItem(ProjSys.POLAND_2000, "POL_2000", "Poland 2000"),
            new ProjectionNameItem(ProjSys.SWISS_GRID_LV95, "LV95", "Swiss Grid (LV95)"),
            new ProjectionNameItem(ProjSys.CASSINI_ITALIA_VEN, "CASS_VEN", "Cassini Soldner (Italia) [Origini - Locali - VEN]"),
            new ProjectionNameItem(ProjSys.AMG, "AMG", "AMG (Australian Map Grid)"),
            new ProjectionNameItem(ProjSys.INDIANA_COUNTY, "INGCS", "inGCS (Indiana Geospatial Coordinate System)"),
            new ProjectionNameItem(ProjSys.GEOCALC, "GEOCALC", "Geo Calc")
        };

        /// <summary>
        /// Row of the unit table. Rows have no key field: a unit's row is the one at index
        /// (int)unit, so the table order must match the Unit enum's numeric values, and inserting a
        /// row in the middle shifts every later unit's names.
        /// </summary>
        private struct UnitNameItem
        {
            public string mName;
            public string mAbbr;
            public UnitNameItem(string aName, string aAbbr)
            {
                mName = aName;
                mAbbr = aAbbr;
            }
        }

        // units names
        private static UnitNameItem[] mUnitNames = new UnitNameItem[]
        {
            new UnitNameItem("Radians", "rad"),
            new UnitNameItem("Feet", "us-ft"),
            new UnitNameItem("Meters", "m"),
            new UnitNameItem("Arc Seconds", "sec"),
            new UnitNameItem("Arc Degrees", "deg"),
            new UnitNameItem("International Feet", "ft"),
            new UnitNameItem("Nautical Miles", "nm"),
            new UnitNameItem("Yards", "us-yd"),
            new UnitNameItem("Grades (French Angular Units)", "grad"),
            new UnitNameItem("Indian Yards", "ind-yd"),
            new UnitNameItem("Clarke's Feet", "clk-ft"),
            new UnitNameItem("Inches", "in"),
            new UnitNameItem("Links", "us-lnk"),
            new UnitNameItem("Clarke's Links", "clk-lnk"),
            new UnitNameItem("Cape Feet", "cape-ft"),
            new UnitNameItem("Centimeters", "cm"),
            new UnitNameItem("Millimeters", "mm"),
            new UnitNameItem("Kilometers", "km"),
            new UnitNameItem("Chains (Benoit)", "bnt-ch"),
            new UnitNameItem("Chains (Sears)", "srs-ch"),
            new UnitNameItem("British Chains (Sears 1922 Truncated)", "srs22-ch"),
            new UnitNameItem("Clarke's Yards", "clk-yd"),
            new UnitNameItem("German Legal Meters", "gmn-m"),
            new UnitNameItem("Gold Coast Feet", "gc-ft"),
            new UnitNameItem("Sears Yards", "srs-yd"),
            new UnitNameItem("Sears Feet", "srs-ft"),
            new UnitNameItem("Miles", "mi")
        };

        /// <summary>
        /// Scans mProjNames from the start and returns the long name of the first row whose mProj
        /// equals projSys; an unknown value yields an empty string rather than null.
        /// </summary>
        public static string GetProjectionName(ProjSys projSys)
        {
            foreach (ProjectionNameItem projNameItem in mProjNames)
            {
                if (projNameItem.mProj == projSys)
                    return projNameItem.mName;
            }

            return "";
        }

        /// <summary>
        /// Falls back to the fixed text "Unknown Datum" when the lookup gives null or an empty
        /// string, so the result is never empty.
        /// </summary>
        public static string DatumToString(Datum aDatum)
        {
            string datName = DatumConvertor.GetDatumName(aDatum);
            if (!string.IsNullOrEmpty(datName))
                return datName;

            return "Unknown Datum";
        }

        /// <summary>
        /// Uses the enum's integer value directly as a table index; values below 0, or at or beyond
        /// the table length, give "Unknown Units" instead of throwing. With aAbbr true the short
        /// form comes back, e.g. index 2 gives "m" instead of "Meters".
        /// </summary>
        public static string UnitToString(Unit aUnit, bool aAbbr = false)
        {
            int unitIdx = (int)aUnit;
            if (unitIdx < 0 || unitIdx >= mUnitNames.Length)
                return "Unknown Units";

            return aAbbr ? mUnitNames[unitIdx].mAbbr : mUnitNames[unitIdx].mName;
        }

        /// <summary>
        /// Multiplies aVal in place by the factor UnitUtils reports. The factor starts at 0.0, and
        /// zero is read as "no conversion known", so aVal stays untouched and false is returned; a
        /// factor of 2.5 turns 4.0 into 10.0 and returns true.
        /// </summary>
        public static bool ConvertValue(ref double aVal, Unit aFrom, Unit aTo)
        {
            double convFactor = 0.0;
            UnitUtils.GetUnitConversionFactor(aFrom, aTo, ref convFactor);

            if (convFactor != 0.0)
            {
                aVal *= convFactor;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Widens to double, reuses the double overload, and narrows back only on success, so a
        /// failed conversion leaves aVal exactly as passed; the narrowing can lose precision.
        /// </summary>
        public static bool ConvertValue(ref float aVal, Unit aFrom, Unit aTo)
        {
            double temp = aVal;
            if (!ConvertValue(ref temp, aFrom, aTo))
                return false;

            aVal = (float)temp;
            return true;
        }

        /// <summary>
        /// Returns the raw factor without applying it; 0.0 comes back when UnitUtils supplies none,
        /// so callers must check for zero before multiplying or dividing by it.
        /// </summary>
        public static double GetUnitConversionFactor(Unit aFrom, Unit aTo)
        {
            double convFactor = 0.0;
            UnitUtils.GetUnitConversionFactor(aFrom, aTo, ref convFactor);
            return convFactor;
        }

        /// <summary>
        /// Takes both points in degrees. With aReturnDistInRadians true it returns the spherical
        /// central angle in radians and leaves aBearing alone. Otherwise the result is in the units
        /// of the spheroid axes, and aBearing is written only when the ellipsoidal iteration
        /// converges, so callers should preset it.
        /// </summary>
        public static double CalculateGreatCircleDistance(double aLat1, double aLon1, double aLat2, double aLon2, Datum aDatum, bool aReturnDistInRadians, ref double aBearing)
        {
            // Any latitude outside [-90, 90] or longitude outside [-180, 180] degrees yields 0.0,
            // which callers cannot tell apart from a zero distance; aBearing is not touched.
            if (aLat1 < -90 || aLat1 > 90 || aLat2 < -90 || aLat2 > 90 ||
                  aLon1 < -180 || aLon1 > 180 || aLon2 < -180 || aLon2 > 180)
                return 0.0;

            // The parameters hold radians from here on, so every later comparison against pole
            // limits and π is in radians.
            aLon1 = MathUtils.DegToRad(aLon1);
            aLat1 = MathUtils.DegToRad(aLat1);
            aLon2 = MathUtils.DegToRad(aLon2);
            aLat2 = MathUtils.DegToRad(aLat2);

            // Haversine form: dLat and dLon are the sines of half the latitude and longitude
            // differences. Example: (0°, 0°) to (0°, 90°) gives dLat 0, dLon −0.7071, tempVal
            // 0.7071, and distRad = 2·asin(0.7071) = π/2.
            double dLat = Math.Sin((aLat1 - aLat2) / 2);
            double dLon = Math.Sin((aLon1 - aLon2) / 2);
            double tempVal = Math.Sqrt(dLat * dLat + Math.Cos(aLat1) * Math.Cos(aLat2) * dLon * dLon);
            // Math.Min clamps rounding that can push tempVal just above 1, where Math.Asin would
            // return NaN.
            double distRad = 2 * Math.Asin(Math.Min(1, tempVal));

            if (aReturnDistInRadians)
                return distRad;

            // The default axes are passed by ref, so they serve as the spheroid when
            // GetSpheroidInfo does not overwrite them; flattening starts at 0, which leads to the
            // spherical return below unless the lookup sets it.
            double aRadius = EarthRadiusMajor, bRadius = EarthRadiusMinor, reciprocal = 0.0, flattening = 0.0;
            DatumConvertor.GetSpheroidInfo(aDatum, ref aRadius, ref bRadius, ref reciprocal, ref flattening);

            // Radius blended by the sine of the mean latitude: at a mean latitude of 0 it equals
            // the semi-major axis, and at a mean of π/2 the semi-minor axis. distMeters holds this
            // spherical estimate, and it stays the answer whenever the ellipsoidal steps below
            // bail out.
            double dist = aRadius - (aRadius - bRadius) * Math.Sin((aLat2 + aLat1) / 2);
            double distMeters = distRad * dist;

            // If the flattening = 0, then the Earth is assumed to be a sphere with radius equal to the semi-major axis.
            if (flattening == 0.0)
                return distMeters;

            // Ellipsoidal inverse solution in the Vincenty form, used only when both latitudes are
            // strictly below a limit just under π/2. Points at or extremely near a pole go to the
            // banding branch instead, because the reduced-latitude tangents below grow without
            // bound there.
            if (Math.Abs(aLat1) < 1.5707953267948966 && Math.Abs(aLat2) < 1.5707953267948966)
            {
                double ap = aRadius;
                double f = flattening;

                double temp1 = 0;
                double temp2 = 0;
                double temp3 = 0;
                double temp4 = 0;
                double temp5 = 0;
                double temp6 = 0;
                double temp7 = 0;
                double temp8 = 0;
                double temp9 = 0;
                double temp10 = 0;
                double temp12 = 0;
                double temp14 = 0;
                double temp15 = 0;
                double temp16 = 0;
                double temp17 = 0;
                double temp18 = 0;
                double temp19 = 0;
                // temp20 is the convergence tolerance, in radians, on the longitude on the
                // auxiliary sphere; temp25 counts passes, and the loop stops when it reaches 100.
                double temp20 = 1E-12;
                double temp21 = 0;
                double temp22 = 0;

                double temp23 = 0;
                double temp24 = 0;
                int temp25 = 1;

                double result = 0.0;
                double result1 = 0.0;

                // When the latitudes are exact negatives of each other and the longitudes are
                // exactly π apart, the first latitude is nudged by 1e-5 radians so the iteration
                // does not start from that antipodal configuration.
                if (aLat1 + aLat2 == 0.0 && Math.Abs(aLon1 - aLon2) == MathUtils.kPi)
                {
                    aLat1 += 1E-05;
                }
                // Reduced-latitude setup using 1−f: temp2 and temp3 are the tangents of U1 and U2,
                // temp4 and temp6 their cosines, temp5 sinU1, temp7 cosU1·cosU2, temp8 cosU1·sinU2
                // and temp9 sinU1·sinU2.
                temp1 = 1 - f;
                temp2 = temp1 * Math.Tan(aLat1);
                temp3 = temp1 * Math.Tan(aLat2);
                temp4 = 1 / Math.Sqrt(1 + temp2 * temp2);
                temp5 = temp4 * temp2;
                temp6 = 1 / Math.Sqrt(1 + temp3 * temp3);
                temp7 = temp4 * temp6;
                temp8 = temp7 * temp3;
                temp9 = temp8 * temp2;
                temp10 = aLon2 - aLon1;
                // Seeding the previous value one radian away makes the loop body run at least
                // once.
                temp19 = temp10 + 1;

                // Each pass recomputes the angular distance sigma (temp12, with sine temp16 and
                // cosine temp17), the sine of the azimuth at the equator (temp18), its squared
                // cosine (temp21), cos 2σm (temp22) and the correction C (temp24). It then refines
                // the longitude temp10 from these values.
                while (Math.Abs(temp19 - temp10) > temp20 && temp25 < 100)
                {
                    temp25 = temp25 + 1;
                    temp14 = Math.Sin(temp10);
                    temp15 = Math.Cos(temp10);
                    // temp2 and temp3 are reused here for the two azimuth terms; after the loop
                    // they hold the final pass's values and feed the bearing.
                    temp2 = temp6 * temp14;
                    temp3 = temp8 - temp5 * temp6 * temp15;
                    temp16 = Math.Sqrt(temp2 * temp2 + temp3 * temp3);
                    temp17 = temp7 * temp15 + temp9;
                    temp12 = Math.Atan2(temp16, temp17);
                    // A zero sine of sigma means both points map to the same auxiliary point, and
                    // the division would be by zero, so the spherical estimate is returned and
                    // aBearing is left unchanged.
                    if (temp16 != 0.0)
                    {
                        temp18 = temp7 * temp14 / temp16;
                    }
                    else
                    {
                        return distMeters;
                    }
                    temp21 = 1 - temp18 * temp18;
                    // When cos²α is zero, as on a path along the equator, the division is skipped
                    // and temp22 keeps 2·sinU1·sinU2.
                    temp22 = temp9 + temp9;

                    if (temp21 > 0.0)
                    {
                        temp22 = temp17 - temp22 / temp21;
                    }

                    temp23 = temp22 * temp22 * 2 - 1;
                    temp24 = ((-3 * temp21 + 4) * f + 4) * temp21 * f / 16;
                    // temp19 keeps the old longitude so the loop condition can compare successive
                    // estimates.
                    temp19 = temp10;
                    temp10 = ((temp23 * temp17 * temp24 + temp22) * temp16 * temp24 + temp12) * temp18;
                    temp10 = (1 - temp24) * temp10 * f + aLon2 - aLon1;
                }

                // Forward azimuth in radians, built from the final pass's temp2 and temp3.
                temp2 = Math.Atan2(temp2, temp3);
                temp2 %= MathUtils.kTwoPi;
                // temp10 becomes x = (s−1)/(s+1), with s = √(1 + e′²·cos²α) and e′² = 1/(1−f)² −
                // 1. temp24 then becomes the series factor (1 + x²/4)/(1 − x), and temp19 the term
                // (3x²/8 − 1)·x used for the sigma correction.
                temp10 = Math.Sqrt((1 / (temp1 * temp1) - 1) * temp21 + 1);
                temp10 = temp10 + 1;
                temp10 = (temp10 - 2) / temp10;
                temp24 = 1 - temp10;

                // A zero 1 − x would divide by zero, so that case keeps the spherical estimate.
                if (temp24 != 0.0)
                {
                    temp24 = (temp10 * temp10 / 4 + 1) / temp24;
                }
                else
                {
                    return distMeters;
                }
                temp19 = (0.375 * temp10 * temp10 - 1) * temp10;
                temp10 = temp23 * temp17;

                // ap·temp1 is the semi-minor axis a·(1−f); the bracket is sigma minus its series
                // correction, scaled by temp24.
                result = ((((temp16 * temp16 * 4 - 3) * (1 - temp23 - temp23) * temp22 * temp19 / 6 - temp10) * temp19 / 4 + temp22) * temp16 * temp19 + temp12) * temp24 * ap * temp1;

                // Results are taken only when the loop stopped before the counter reached 100;
                // otherwise the spherical estimate and the caller's bearing remain. The bearing is
                // stored negated.
                if (temp25 < 100)
                {
                    result1 = result;
                    aBearing = -temp2;
                    distMeters = result1;
                }
            }
            else if (aLat1 != aLat2)
            {
                // Reached when a latitude is at or next to a pole. If both points lie beyond the
                // same pole limit, the spherical estimate is returned; otherwise the segment is
                // split into latitude bands.
                if ((aLat1 < 1.5707953067948968 || aLat2 < 1.5707953067948968) && (aLat1 > -1.5707953067948968 || aLat2 > -1.5707953067948968))
                {
                    // Orders the endpoints so aLat1 ≤ aLat2, carrying each longitude with its
                    // latitude, so the band clipping below can assume increasing latitude.
                    if (aLat1 > aLat2)
                    {
                        double tempLat = aLat1;
                        aLat1 = aLat2;
                        aLat2 = tempLat;

                        double tempLon = aLon1;
                        aLon1 = aLon2;
                        aLon2 = tempLon;
                    }

                    // Band edges are [aLat1, −L], [−L, L] and [L, aLat2], where L lies between the
                    // two pole limits used above. A clipped middle piece therefore passes the
                    // ellipsoidal branch's test, while a polar piece fails the band test in its
                    // recursive call and gets the spherical estimate.
                    double[] vector = new double[4]
                    {
                      aLat1,
                      -1.5707953167948967,
                      1.5707953167948967,
                      aLat2
                    };

                    // Reset because the sum of the band pieces replaces the whole-segment
                    // spherical estimate.
                    distMeters = 0.0;

                    for (int index2 = 0; index2 < 3; ++index2)
                    {
                        // A band counts only if it is non-empty and overlaps [aLat1, aLat2].
                        // Example with latitudes −90° and 0°: band 0 covers −90° up to −L, band 1
                        // runs from −L to 0, and band 2 is skipped because L is above 0.
                        if (vector[index2] < vector[index2 + 1] && aLat1 <= vector[index2 + 1] && aLat2 >= vector[index2])
                        {
                            double latDiff = aLat2 - aLat1;
                            double lonDiff = aLon2 - aLon1;
                            double latWeight1 = 0.0;
                            double latWeight2 = 1.0;

                            // latWeight1 and latWeight2 are the fractions along the segment where
                            // it enters and leaves the band; the defaults 0 and 1 keep the
                            // segment's own ends when it starts or stops inside the band.
                            if (latDiff != 0.0)
                            {
                                if (aLat1 < vector[index2])
                                    latWeight1 = (vector[index2] - aLat1) / latDiff;

                                if (aLat2 > vector[index2 + 1])
                                    latWeight2 = (vector[index2 + 1] - aLat1) / latDiff;
                            }

                            // Longitude is interpolated with the same fraction as latitude, so
                            // each piece is a straight cut in latitude/longitude, not a cut along
                            // the geodesic.
                            double newLat1 = aLat1 + latDiff * latWeight1;
                            double newLon1 = aLon1 + lonDiff * latWeight1;
                            double newLat2 = aLat1 + latDiff * latWeight2;
                            double newLon2 = aLon1 + lonDiff * latWeight2;

                            // Throwaway bearing: bearings from the pieces are discarded, so
                            // aBearing is not set on this path; each recursive call also re-checks
                            // the degree ranges.
                            double to = 0.0;
                            distMeters += CalculateGreatCircleDistance(MathUtils.RadToDeg(newLat1), MathUtils.RadToDeg(newLon1), 
                                                                             MathUtils.RadToDeg(newLat2), MathUtils.RadToDeg(newLon2), aDatum, false, ref to);
                        }
                    }
                }
                else
                    return distMeters;
            }

            // Also reached when both latitudes are equal and at or beyond the first pole limit, in
            // which case the spherical estimate stands.
            return distMeters;
        }
    }
}

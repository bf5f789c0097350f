using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Android.Util;

namespace WelvaZo.Core
{
    /// <summary>
    /// Used to point to a file contained in the online data cache directory
    /// </summary>
    public static class OnlineDataCache
    {
        /// <summary>
        /// Location of cache directory
        /// </summary>
        public const string CacheDirectory = "OnlineDataCache";

        /// <summary>
        /// Location of saved data directory located within CacheDirectory
        /// </summary>
        public const string SavedDataDirectory = "SavedOnlineData";

        /// <summary>
        /// Name of file that stores server capabilities in XML format
        /// </summary>
        public const string SavedDataServerCapsFilename = "ServerCapabilities.xml";

        /// <summary>
        /// Sizes of cache
        /// </summary>
        public const UInt64 MaxSizeBytes = 4 * (1 << 20);

        /// <summary>
        /// Max number of days old a file can be before being deleted
        /// </summary>
        public const int MaxFileAgeDays = 14;

    }

    /// <summary>
    /// Simple enum to store the platform we're running on, mapping to "AppPlatform" in the .proj XML
    /// </summary>
    public enum PlatformCode
    {
        /// <summary>
        /// Stored as the AppPlatform setting, so the numbers must stay fixed once saved.
        /// </summary>
        iOS = 0,
        Ios = iOS,
        Android = 1,
        /// <summary>
        /// Negative so it cannot clash with a real platform code added later.
        /// </summary>
        Unknown = -1,
    }

    /// <summary>
    /// Point symbol identifiers, together with the bit layout used to pack rotation and custom shape information
    /// </summary>
    public enum PointSymbolType : ulong
    {
        /// <summary>
        /// Shares value 0 with None, so a zero symbol id means no symbol.
        /// </summary>
        MinPointSymbol = 0,
        None = 0,
        NoPointSymbol = None,
        Dot = 1,
        Bridge = 2,
        StreamOrigin = 3,
        SpotElevation = 4,
        Church = 5,
        Cemetery = 6,
        Tower = 7,
        Waterfall = 8,
        DotRed = 9,
        Geyser = 10,
        Marina = 11,
        Arch = 12,
        Lodging = 13,
        Cliff = 14,
        Campground = 15,
        Summit = 16,
        Hospital = 17,
        Well = 18,
        School = 19,
        Rock = 20,
        DotBlue = 21,
        Mine = 22,
        DotGreen = 23,
        DotWhite = 24,
        DotYellow = 25,
        WellDryhole = 26,
        StarRedBlue = 27,
        WellSuspended = 28,
        AmusementCenter = 29,
        WellActive = 30,
        WellActiveAtTD = 31,
        DotOrange = 32,
        /// <summary>
        /// Numbering jumps by two from here on; the odd values in the gap are not symbols and must
        /// not be assumed valid.
        /// </summary>
        UnlitNavaid = 37,
        LitNavaid = 39,
        UnknownNavaid = 41,
        FogHorn = 43,
        Beacon = 45,
        DayBeaconRed = 47,
        DayBeaconGreen = 49,
        DayBeaconWhite = 51,
        Restaurant = 53,
        Park = 55,
        Bar = 57,
        PostOffice = 59,
        AutoRental = 61,
        Bank = 65,
        Shopping = 67,
        /// <summary>
        /// One past the last basic symbol, so basic ids are valid only when below 68.
        /// </summary>
        MaxPointSymbol = 68,

        /// <summary>
        /// Extended symbols start at 100 and share value with ExtAirport.
        /// </summary>
        MinExtPointSymbol = 100,
        ExtAirport = 100,
        ExtAmusement = 101,
        ExtBowling = 102,
        ExtCarRepair = 103,
        ExtCarRental = 104,
        ExtBank = 105,
        ExtLiveTheater = 106,
        ExtFastFood = 107,
        ExtFitnessCenter = 108,
        ExtFuel = 109,
        ExtRestaurant = 110,
        ExtLighthouse = 111,
        ExtLighthouseDim = 112,
        ExtLighthouseMed = 113,
        ExtLodging = 114,
        ExtMovie = 115,
        ExtMuseum = 116,
        ExtPharmacy = 117,
        ExtPizza = 118,
        ExtPostOffice = 119,
        ExtRVPark = 120,
        ExtSchool = 121,
        ExtStadium = 122,
        ExtDepartmentStore = 123,
        ExtZoo = 124,
        ExtLibrary = 125,
        ExtPicnicArea = 126,
        ExtBusStation = 127,
        ExtBoatRamp = 128,
        ExtDam = 129,
        ExtDangerArea = 130,
        ExtDeer = 131,
        ExtDrinkingWater = 132,
        ExtFish = 133,
        ExtGolf = 134,
        ExtRestrooms = 135,
        ExtParkingArea = 136,
        ExtPhone = 137,
        ExtScenicView = 138,
        ExtShowers = 139,
        ExtSkiing = 140,
        ExtShipwreck = 141,
        ExtSwimming = 142,
        ExtInfo = 143,
        ExtWeights = 144,
        ExtExitServices = 145,
        ExtDonut = 146,
        ExtChopsticks = 147,
        ExtExitNoServices = 148,
        ExtBigRedX = 149,
        ExtBigYellowX = 150,
        ExtLittleBlueX = 151,
        ExtRedDiagCrosshair = 152,
        ExtYellowDiagCrosshair = 153,
        ExtWellOil = 154,
        ExtWellGas = 155,
        ExtWellInjection = 156,
        ExtWellOilAndGas = 157,
        ExtWellLocation = 158,
        /// <summary>
        /// Unlike MaxPointSymbol this bound is inclusive: it equals ExtWellLocation, so range
        /// checks use &lt;= here.
        /// </summary>
        MaxExtPointSymbol = 158,

        Bullseye = 200,

        /// <summary>
        /// Small geology ids run 300 to 339 in blocks of ten per colour: black, red, green, aqua,
        /// with the same shape order in each block, so 310 + 3 is the red arrow.
        /// </summary>
        FirstGeologySmall = 300,
        GeologySmallDipBeddingBlack = 300,
        GeologySmallDipOverturnedBlack = 301,
        GeologySmallCleavageBlack = 302,
        GeologySmallArrowBlack = 303,
        GeologySmallJointClosedBlack = 304,
        GeologySmallJointOpenBlack = 305,
        GeologySmallFoliationClosedBlack = 306,
        GeologySmallFoliationOpenBlack = 307,
        GeologySmallHorzBeddingBlack = 308,
        GeologySmallVertBeddingBlack = 309,
        GeologySmallDipBeddingRed = 310,
        GeologySmallDipOverturnedRed = 311,
        GeologySmallCleavageRed = 312,
        GeologySmallArrowRed = 313,
        GeologySmallJointClosedRed = 314,
        GeologySmallJointOpenRed = 315,
        GeologySmallFoliationClosedRed = 316,
        GeologySmallFoliationOpenRed = 317,
        GeologySmallHorzBeddingRed = 318,
        GeologySmallVertBeddingRed = 319,
        GeologySmallDipBeddingGreen = 320,
        GeologySmallDipOverturnedGreen = 321,
        GeologySmallCleavageGreen = 322,
        GeologySmallArrowGreen = 323,
        GeologySmallJointClosedGreen = 324,
        GeologySmallJointOpenGreen = 325,
        GeologySmallFoliationClosedGreen = 326,
        GeologySmallFoliationOpenGreen = 327,
        GeologySmallHorzBeddingGreen = 328,
        GeologySmallVertBeddingGreen = 329,
        GeologySmallDipBeddingAqua = 330,
        GeologySmallDipOverturnedAqua = 331,
        GeologySmallCleavageAqua = 332,
        GeologySmallArrowAqua = 333,
        GeologySmallJointClosedAqua = 334,
        GeologySmallJointOpenAqua = 335,
        GeologySmallFoliationClosedAqua = 336,
        GeologySmallFoliationOpenAqua = 337,
        GeologySmallHorzBeddingAqua = 338,
        GeologySmallVertBeddingAqua = 339,
        /// <summary>
        /// Exclusive bound: 340 is one past the aqua vertical bedding symbol.
        /// </summary>
        LastGeologySmall = 340,

        /// <summary>
        /// Medium geology symbols repeat the small layout shifted by 100, so medium id = small id +
        /// 100.
        /// </summary>
        FirstGeologyMedium = 400,
        GeologyMediumDipBeddingBlack = 400,
        GeologyMediumDipOverturnedBlack = 401,
        GeologyMediumCleavageBlack = 402,
        GeologyMediumArrowBlack = 403,
        GeologyMediumJointClosedBlack = 404,
        GeologyMediumJointOpenBlack = 405,
        GeologyMediumFoliationClosedBlack = 406,
        GeologyMediumFoliationOpenBlack = 407,
        GeologyMediumHorzBeddingBlack = 408,
        GeologyMediumVertBeddingBlack = 409,
        GeologyMediumDipBeddingRed = 410,
        GeologyMediumDipOverturnedRed = 411,
        GeologyMediumCleavageRed = 412,
        GeologyMediumArrowRed = 413,
        GeologyMediumJointClosedRed = 414,
        GeologyMediumJointOpenRed = 415,
        GeologyMediumFoliationClosedRed = 416,
        GeologyMediumFoliationOpenRed = 417,
        GeologyMediumHorzBeddingRed = 418,
        GeologyMediumVertBeddingRed = 419,
        GeologyMediumDipBeddingGreen = 420,
        GeologyMediumDipOverturnedGreen = 421,
        GeologyMediumCleavageGreen = 422,
        GeologyMediumArrowGreen = 423,
        GeologyMediumJointClosedGreen = 424,
        GeologyMediumJointOpenGreen = 425,
        GeologyMediumFoliationClosedGreen = 426,
        GeologyMediumFoliationOpenGreen = 427,
        GeologyMediumHorzBeddingGreen = 428,
        GeologyMediumVertBeddingGreen = 429,
        GeologyMediumDipBeddingAqua = 430,
        GeologyMediumDipOverturnedAqua = 431,
        GeologyMediumCleavageAqua = 432,
        GeologyMediumArrowAqua = 433,
        GeologyMediumJointClosedAqua = 434,
        GeologyMediumJointOpenAqua = 435,
        GeologyMediumFoliationClosedAqua = 436,
        GeologyMediumFoliationOpenAqua = 437,
        GeologyMediumHorzBeddingAqua = 438,
        GeologyMediumVertBeddingAqua = 439,
        /// <summary>
        /// Exclusive bound, one past the last medium symbol.
        /// </summary>
        LastGeologyMedium = 440,

        FirstNorthArrow = 1000,
        NorthArrowBlueCircleNorthTriangle = 1000,
        NorthArrowCompassRoseColor = 1001,
        NorthArrowStar = 1002,
        NorthArrowCircle = 1003,
        NorthArrowNStyle = 1004,
        NorthArrowCrosshairs = 1005,
        NorthArrowPyramid = 1006,
        NorthArrowMaritime = 1007,
        /// <summary>
        /// Exclusive bound; north arrows are 1000 to 1007.
        /// </summary>
        LastNorthArrow = 1008,

        FirstSpecial = 7000,
        ElevShadedPoint = 7000,

        /// <summary>
        /// Ids from here are custom; their shape can be carried in the custom-shape bits rather
        /// than in the id itself.
        /// </summary>
        FirstCustom = 8000,

        /// <summary>
        /// Equals IdMask, so an all-ones id field reads as no symbol chosen.
        /// </summary>
        NotSpecified = 0xFFFF,
        Unknown = NotSpecified,
        /// <summary>
        /// The symbol id sits in bits 0-15; AND a packed value with this mask before comparing it
        /// with any id above.
        /// </summary>
        IdMask = 0xFFFF,

        /// <summary>
        /// Bit 16 is left unused between the id field and the rotation field.
        /// </summary>
        RotationStartBit = 17,
        /// <summary>
        /// Nine bits hold 0 to 511, enough for a whole-degree angle from 0 to 359. The field spans
        /// bits 17-25.
        /// </summary>
        RotationNumBits = 9,

        /// <summary>
        /// Two bits, values 0 to 3, placed directly after the rotation field in bits 26-27; they
        /// say which north the rotation is measured from.
        /// </summary>
        RotationSenseStartBit = 26,
        RotationSenseNumBits = 2,
        /// <summary>
        /// These four are field values, not packed values: shift them left by RotationSenseStartBit
        /// before OR-ing into a symbol.
        /// </summary>
        RotationSenseTopOfMap = 0,
        RotationSenseTrueNorth = 1,
        RotationSenseMagNorth = 2,
        RotationSenseGridNorth = 3,

        /// <summary>
        /// Four bits occupy bits 28-31, the top of a 32-bit value.
        /// </summary>
        CustomShapeStartBit = 28,
        CustomShapeNumBits = 4,
        /// <summary>
        /// Unlike the rotation sense codes, the shape constants below are already shifted into
        /// place, so they are OR-ed in directly and compared after masking with this value.
        /// </summary>
        CustomShapeMaskEnum = 0xF0000000,
        /// <summary>
        /// A zero shape field means no custom shape, so the first shape starts at 1 &lt;&lt; 28.
        /// </summary>
        CustomShapeDot = 0x10000000,
        CustomShapeSquare = 0x20000000,
        CustomShapeDotEmpty = 0x30000000,
        CustomShapeVertBar = 0x40000000,
        CustomShapeCross = 0x50000000,
        CustomShapeDiagCross = 0x60000000,
        CustomShapeStar = 0x70000000,
        /// <summary>
        /// From here the top bit of a 32-bit value is set; this is why the enum is based on ulong
        /// rather than int.
        /// </summary>
        CustomShapeStarEmpty = 0x80000000,
        CustomShapeTriangle = 0x90000000,
        CustomShapeTriangleEmpty = 0xA0000000,
        CustomShapeDiamond = 0xB0000000,
        CustomShapeDiamondEmpty = 0xC0000000,
        CustomShapeSquareEmpty = 0xD0000000,
        CustomShapeHalfPie = 0xE0000000,
        CustomShapeHalfPieEmpty = 0xF0000000,
    }

    #region ProjDef Definitions
    /// <summary>
    /// ENUM DEFINING THE PREDEFINED UNIT CODES.  THIS SHOULD ONLY BE ADDED TO, ELEMENTS SHOULD NEVER BE REMOVED
    /// </summary>
    public enum Unit : short
    {
        /// <summary>
        /// These codes are stored with projection data, so values must never change; only append
        /// new units before NUM_UNITS.
        /// </summary>
        RADIANS = 0,
        US_FEET = 1,
        METERS = 2,
        ARC_SECONDS = 3,
        ARC_DEGREES = 4,
        INTERNATIONAL_FEET = 5,
        NAUTICAL_MILES = 6,
        YARDS = 7,
        GRADES = 8,
        INDIAN_YARD = 9,
        CLARKE_FEET = 10,
        INCHES = 11,
        LINKS = 12,
        CLARKE_LINKS = 13,
        CAPE_FEET = 14,
        CENTIMETERS = 15,
        MILLIMETERS = 16,
        KILOMETERS = 17,
        CHAINS_BENOIT = 18,
        CHAINS_SEARS = 19,
        BRITISH_CHAIN_SEARS_1922_TRUNC = 20,
        CLARKE_YARD = 21,
        GERMAN_LEGAL_METER = 22,
        GOLD_COAST_FEET = 23,
        SEARS_YARD = 24,
        SEARS_FEET = 25,
        MILES = 26,
        INTERNATIONAL_INCHES = 27,
        /// <summary>
        /// Count of units, not a unit: it must be raised whenever a unit is added.
        /// </summary>
        NUM_UNITS = 28,
        /// <summary>
        /// Marks an unset or unrecognised unit and is outside the 0 to NUM_UNITS-1 range.
        /// </summary>
        UNKNOWN = -1,
        // other names used for the same units
        FEET = US_FEET, FEET_INTL = INTERNATIONAL_FEET, Meter = METERS, KM = KILOMETERS, CM = CENTIMETERS,
        MM = MILLIMETERS, STATUTE_MILES = MILES, DEGREES = ARC_DEGREES, DEGREE = ARC_DEGREES,
        Degree = ARC_DEGREES, DegreeUnit = ARC_DEGREES, DMS_SECONDS = ARC_SECONDS, GRAD = GRADES,
        LINK = LINKS, CLARKES_LINK = CLARKE_LINKS, CLARKES_FOOT = CLARKE_FEET, CAPE_FOOT = CAPE_FEET,
        GERMAN_LEGAL_METRE = GERMAN_LEGAL_METER, BRITISH_CHAIN_SEARS_1922_TRUNCATED = BRITISH_CHAIN_SEARS_1922_TRUNC
    };

    /// <summary>
    /// EACH PROJECTION SYSTEM USES A CERTAIN NUMBER OF PROJECTION PARAMETERS.  SOME
    /// PARAMETER VALUES ARE REQUIRED WHILE OTHERS ARE OPTIONAL AND HAVE DEFAULT VALUES
    /// WHEN NOT ENTERED.  THE FOLLOWING CONSTANTS ARE INTEGER VALUES USED TO SPECIFY A
    /// PROJECTION PARAMETER VALUE WHEN CALLING THE PUBLIC METHOD SetProjAttributeValue.
    /// IF THERE NEED TO BE MORE, THEN NUM_PROJ_ATTR_TYPES AND POSSIBLY MAX_ATTR_PER_PROJ
    /// WILL NEED TO BE INCREASED.  IT IS IMPORTANT THAT THESE ARE ONLY ADDED AND NOT
    /// REMOVED OR NEW ONES INSERTED AS THAT WILL CHANGE THE NUMBER ASSOCIATED WITH ATTRIBUTES
    /// ABOVE IT.
    /// </summary>
    public enum ProjAttr : ushort
    {
        /// <summary>
        /// Values are used as indices into per-projection attribute storage, so they must stay
        /// dense from 0 upward.
        /// </summary>
        FIRST_STANDARD_PARALLEL = 0,
        SECOND_STANDARD_PARALLEL = 1,
        CENTRAL_LATITUDE = 2,
        CENTRAL_LONGITUDE = 3,
        FALSE_EASTING = 4,
        FALSE_NORTHING = 5,
        SPHERE_RADIUS = 6,
        ORIGIN_LATITUDE = 7,
        SEMI_MAJOR_AXIS = 8,
        SEMI_MINOR_AXIS = 9,
        CENTRAL_MERIDIAN = 10,
        STANDARD_PARALLEL = 11,
        TRUE_SCALE_LATITUDE = 12,
        AZIMUTH_ANGLE = 13,
        AZIMUTH_POINT = 14,
        LATITUDE1 = 15,
        LATITUDE2 = 16,
        LONGITUDE1 = 17,
        LONGITUDE2 = 18,
        PROJ_CENTER_SCALE_FACTOR = 19,
        LONGITUDE_POLE = 20,
        CENTRAL_MERIDIAN_SCALE_FACTOR = 21,
        PERSPECTIVE_POINT_HEIGHT = 22,
        INCLINATION_ANGLE = 23,
        ASCENTION_LONGITUDE = 24,
        SAT_REV_PERIOD = 25,
        END_OF_PATH_FLAG = 26,
        LANDSAT_SAT_NUM = 27,
        OEA_SHAPE_PARM_M = 28,
        OEA_SHAPE_PARM_N = 29,
        OEA_OVAL_ROTATION_ANGLE = 30,
        ZONE = 31,
        STATE_PLANE_SCALE_FACTOR = 32,
        HORZ_OFFSET = 33,
        HORZ_OFFSET_TYPE = 34,
        HORZ_OFFSET_VTYPE = 35,
        VERT_OFFSET = 36,
        VERT_OFFSET_TYPE = 37,
        VERT_OFFSET_VTYPE = 38,
        SIZE_VALUE = 39,
        SIZE_VALUE_TYPE = 40,
        ALWAYS_ON_TOP = 41,
        SHRINK_TO_FIT = 42,
        STATE_PLANE_EXTRA_FALSE_EASTING = 43,
        STATE_PLANE_EXTRA_FALSE_NORTHING = 44,
        STATE_PLANE_SCALE_CENTER_EASTING = 45,
        STATE_PLANE_SCALE_CENTER_NORTHING = 46,
        ROTATION_ANGLE = 47,
        /// <summary>
        /// New attributes go after this one, raising NUM_PROJ_ATTR_TYPES to match.
        /// </summary>
        AUX_SPHERE_TYPE = 48,  //!< Legacy Oblate Stereographic parameter.
        /// <summary>
        /// Count of attribute types, so valid attribute codes are 0 to 48.
        /// </summary>
        NUM_PROJ_ATTR_TYPES = 49,
        /// <summary>
        /// Not an attribute: caps how many attributes a single projection can carry, and it
        /// numerically overlaps STATE_PLANE_SCALE_FACTOR's range of codes.
        /// </summary>
        MAX_ATTR_PER_PROJ = 16,
        /// <summary>
        /// Has the same value 23 as INCLINATION_ANGLE, so the two share one slot and a projection
        /// cannot hold both.
        /// </summary>
        SKEW_GRID_ANGLE = INCLINATION_ANGLE,  //!< Could overload inclination angle for this
        // other names used for the same attributes
        PARALLEL_1 = FIRST_STANDARD_PARALLEL, STANDARD_PARALLEL_1 = FIRST_STANDARD_PARALLEL,
        PARMETERS_STANDARD_1 = FIRST_STANDARD_PARALLEL, PARALLEL_2 = SECOND_STANDARD_PARALLEL,
        PARMETERS_STANDARD_2 = SECOND_STANDARD_PARALLEL, CENTRAL_PARALLEL = CENTRAL_LATITUDE,
        ORIGIN_PARALLEL = ORIGIN_LATITUDE, CENTRAL_PARALLEL_2 = ORIGIN_LATITUDE, Y0 = TRUE_SCALE_LATITUDE,
        TRUE_SCALE_LAT = TRUE_SCALE_LATITUDE, CENTRAL_MERIDIAN_2 = CENTRAL_MERIDIAN, EQUIV_SPHERE_RADIUS = SPHERE_RADIUS,
        AZIMUTH = AZIMUTH_ANGLE, AZIMUTH_CENTRAL_LONGITUDE = AZIMUTH_POINT, MERIDIAN_1 = LONGITUDE1,
        MERIDIAN_2 = LONGITUDE2, PROJ_CEN_SCALE_FACT = PROJ_CENTER_SCALE_FACTOR, CENTER_SCALE = PROJ_CENTER_SCALE_FACTOR,
        CENTRAL_PARALLEL_SCALE = PROJ_CENTER_SCALE_FACTOR, ELLIPSOID_SCALE = PROJ_CENTER_SCALE_FACTOR,
        CENTRAL_MERIDIAN_SCALE_FACT = CENTRAL_MERIDIAN_SCALE_FACTOR, CENTRAL_SCALE = CENTRAL_MERIDIAN_SCALE_FACTOR,
        LON_POLE = LONGITUDE_POLE, STRAIGHT_VERTICAL_LONGITUDE_FROM_POLE = LONGITUDE_POLE,
        LONGITUDE_DOWN_FROM_POLE = LONGITUDE_POLE, HEIGHT = PERSPECTIVE_POINT_HEIGHT, FOV = PERSPECTIVE_POINT_HEIGHT,
        SKEW_OR_INCLINATION = INCLINATION_ANGLE, ASCENSION_LONGITUDE = ASCENTION_LONGITUDE,
        REVOLUTION_PERIOD = SAT_REV_PERIOD, ASC_NODE_OR_EOP = END_OF_PATH_FLAG, SATELLITE_NUM = LANDSAT_SAT_NUM,
        SHAPE_PARM_M = OEA_SHAPE_PARM_M, SHAPE_PARM_N = OEA_SHAPE_PARM_N, OVAL_ROTATION_ANGLE = OEA_OVAL_ROTATION_ANGLE,
        SPCS_SCALE = STATE_PLANE_SCALE_FACTOR, HORIZ_OFFSET = HORZ_OFFSET, HORIZ_OFFSET_TYPE = HORZ_OFFSET_TYPE,
        HORZ_OFFSET_VALUE_TYPE = HORZ_OFFSET_VTYPE, HORIZ_OFFSET_VALUE_TYPE = HORZ_OFFSET_VTYPE,
        VERT_OFFSET_VALUE_TYPE = VERT_OFFSET_VTYPE, EXTRA_FALSE_EASTING = STATE_PLANE_EXTRA_FALSE_EASTING,
        EXTRA_FALSE_NORTHING = STATE_PLANE_EXTRA_FALSE_NORTHING, EXTRA_SCALE_CENTER_EASTING = STATE_PLANE_SCALE_CENTER_EASTING,
        EXTRA_SCALE_CENTER_NORTHING = STATE_PLANE_SCALE_CENTER_NORTHING, ANTIMERIDIAN = ROTATION_ANGLE,
        ANGLE_FROM_RECTIFIED_TO_SKEW_GRID = SKEW_GRID_ANGLE, AUXILIARY_SPHERE = AUX_SPHERE_TYPE
    };

    /// <summary>
    /// THIS IS THE MAIN ENUMERATION USED FOR SPECIFYING THE PROJECTION TYPE
    /// ON A PER PROJECTION SCENE LAYER THROUGH THE TERRAIN LAYER DEFINITION.
    /// FOR UTM AND SPCS THE ZONE HAS TO THEN BE SPECIFIED.  IN ADDITION THE
    /// DATUM NEEDS TO BE SPECIFIED.
    /// </summary>
    public enum ProjSys : short
    {
        /// <summary>
        /// Codes are persisted; only append before NUM_PROJ_SYS.
        /// </summary>
        GEO = 0,   //!< Internal use only
        UTM = 1,   //!< Universal Transverse Mercator  (Not in Alias List)
        SPCS = 2,  //!< U.S. State Plane Coordinate System (NAD27) (Not in Alias List)
        ALBERS = 3,
        LAMCC = 4,
        MERCAT = 5,
        PS = 6,
        POLYC = 7,
        EQUIDC_A = 8,
        TM = 9,
        STEREO = 10,
        LAMAZ = 11,
        AZMEQD = 12,
        GNOMON = 13,
        ORTHO = 14,
        GVNSP = 15,
        SNSOID = 16,
        EQRECT = 17,
        MILLER = 18,
        VGRINT = 19,
        HOM_A = 20,
        ROBIN = 21,
        SOM_A = 22,
        ALASKA = 23,
        GOOD = 24,
        MOLL = 25,
        IMOLL = 26,
        HAMMER = 27,
        WAGIV = 28,
        WAGVII = 29,
        OBLEQA = 30,
        EQUIDC_B = 31,
        HOM_B = 32,
        SOM_B = 33,
        NZMG = 34,
        OB_STEREO = 35,
        GALL = 36,
        ECKERT_IV = 37,
        AITOFF_WAGNER = 38,
        BONNE = 39,
        CASSINI_SOLDNER = 40,
        MILOS = 41,
        TIMES = 42,
        BIPOLAR_CONIC_WEST = 43,
        TWO_PT_EQUIDISTANT = 44,
        FIXED_SCREEN_POS = 45,
        LAMBERT_CYL_EQ_AREA = 46,
        KROVAK = 47,
        LAMBERT_MARTA = 48,
        LAMBERT_NOAA = 49,
        MARTA_SATELLITE = 50,
        WINKEL_I = 51,
        POLYCONIC_INT_MAP = 52,
        WINKEL_TRIPEL = 53,
        LABORDE = 54,
        TM_SOUTH_ORIENTATED = 55,  //!< Transverse Mercator South Orientated.
        RSO = 56,
        DOUBLE_STEREOGRAPHIC = 57,  //!< Stereographic Double with Conformal latitude.
        INT_SINUSOIDAL = 58,
        HOM_AZI_NAT_ORIG = 59,    //!< Hotine Oblique with Azimuth above Natural Origin (used for USA Alaska zone 1)
        MERCAT_NAVIONICS = 60,    //!< Variation of Mercator where only Longitude of True Scale and False Easting can be specified (both default to 0).
        MERCAT_LOWRANCE = 61,     //!< Variation of Mercator where only Latitude of True Scale and False Northing can be specified (both default to 0).
        NATURAL_EARTH = 62,
        GEO_ITALIA = 63,  //!< Lambert Conformal Conic Proj alias but with GEO_ITALIA DATUM
        CASSINI_SOLDNER_ITALIA = 64,  //!< Cassini Soldner alias but with GEO_ITALIA DATUM which also uses the composite projection hack

        /// <summary>
        /// Count of base systems, valid base codes are 0 to 64; alias codes live in a separate
        /// range from 4096.
        /// </summary>
        NUM_PROJ_SYS = 65,
        /// <summary>
        /// Alias projections start well above the base range so new base systems can be appended
        /// without colliding.
        /// </summary>
        FIRST_ALIAS_PRJ = 4096,
        WTM83_91 = FIRST_ALIAS_PRJ,               //!< Wisconsin Transverse Mercator (WTM83/91)  used to be PROJ_CODE_TM
        MICHIGAN_GEOREF = FIRST_ALIAS_PRJ + 1,    //!< Michigan Georeferencing System (MGS83/96) used to be PROJ_CODE_OB_STEREO
        SWEDISH_GRID_RT90 = FIRST_ALIAS_PRJ + 2,  //!< Swedish Grid RT90 (RT90). Used to be TM
        BRITISH_GRID = FIRST_ALIAS_PRJ + 3,       //!< British Grid (BGS). Used to be CASSINI_SOLDNER
        NZTM_2000 = FIRST_ALIAS_PRJ + 4,       //!< New Zealand Transverse Mercator 2000. Used to be TM
        LAMBERT_I_NORD = FIRST_ALIAS_PRJ + 5,     //!< Lambert I Nord (RGF93). Used to be LAMCC
        LAMBERT_II_CENTRE = FIRST_ALIAS_PRJ + 6,  //!< Lambert II Centre (RGF93). Used to be LAMCC
        LAMBERT_III_SUD = FIRST_ALIAS_PRJ + 7,    //!< Lambert III Sud (RGF 93). Used to be LAMCC
        LAMBERT_IV_CORSE = FIRST_ALIAS_PRJ + 8,   //!< Lambert IV Corse (RGF93). Used to be LAMCC
        LAMBERT_II_CARTO_ETENDU = FIRST_ALIAS_PRJ + 9,    //!< Lambert II Carto étendu (RGF93). Used to be LAMCC
        LAMBERT_93 = FIRST_ALIAS_PRJ + 10,                 //!< Lambert 93 (RGF93). Used to be LAMCC
        DUTCH_GRID = FIRST_ALIAS_PRJ + 11,                //!< New Dutch Grid (RD/83). Used to be DOUBLE_STEREOGRAPHIC
        STEREO70 = FIRST_ALIAS_PRJ + 12,                  //!< Romanian Grid Stereo 70 (S70). Used to be DOUBLE_STEREOGRAPHIC.
        PLATE_CARREE = FIRST_ALIAS_PRJ + 13,              //!< Plate Carrée (Equidistant Cylindrical A) used to be PROJ_CODE_EQUIDC_A
        GAUSS_KRUEGER = FIRST_ALIAS_PRJ + 14,             //!< Extended Transverse Mercator with Gauss-Krüger parameters. Used to be TM_SOUTH_ORIENTATED
        GAUSS_KRUEGER_GERMANY = FIRST_ALIAS_PRJ + 15,     //!< Gauss-Krüger (Germany). Used to be TM_SOUTH_ORIENTATED
        GAUSS_KRUEGER_SLOVENIA = FIRST_ALIAS_PRJ + 16,    //!< Gauss-Krüger (Slovenia). Used to be TM_SOUTH_ORIENTATED
        AUSTRIAN_GRID = FIRST_ALIAS_PRJ + 17,           //!< Austrian Gridtype MGI (Gauß-Kruger). Used to be TM_SOUTH_ORIENTATED
        GAUSS_BOAGA = FIRST_ALIAS_PRJ + 18,               //!< Gauss-Boaga. Used to be TM_SOUTH_ORIENTATED
        GREEK_GRID = FIRST_ALIAS_PRJ + 19,                //!< GGRS87 (Greek Grid). Used to be TM_SOUTH_ORIENTATED
        POLAND_1992_19 = FIRST_ALIAS_PRJ + 20,                  //!< Polish 1992 Grid. Used to be TM_SOUTH_ORIENTATED
        GAUSS_KRUEGER_ARGENTINA = FIRST_ALIAS_PRJ + 21,   //!< Gauss-Krüger (Argentina). Used to be TM_SOUTH_ORIENTATED
        SWISS_GRID = FIRST_ALIAS_PRJ + 22,                //!< Swiss Grid. Used to be ROT_OBLIQUE_MER
        IRISH_GRID = FIRST_ALIAS_PRJ + 23,                //!< Irish Grid. Used to be  OB_STEREO
        QUEBEC_MTM = FIRST_ALIAS_PRJ + 24,                //!< Modified Transverse Mercator (Quebec Lambert). Used to be TM
        ISRAEL_GRID_OLD = FIRST_ALIAS_PRJ + 25,           //!< Israel Grid (levant1923). Used to be TM
        ISRAEL_GRID_NEW = FIRST_ALIAS_PRJ + 26,           //!< Israel Grid (new). Used to be TM
        LAMBERT_I_CARTO = FIRST_ALIAS_PRJ + 27,           //!< Lambert I Carto (NTF93). Used to be LAMCC
        LAMBERT_III_CARTO = FIRST_ALIAS_PRJ + 28,         //!< Lambert III Carto (NTF93). Used to be LAMCC
        LAMBERT_IV_CARTO = FIRST_ALIAS_PRJ + 29,          //!< Lambert IV Carto (NTF93). Used to be LAMCC
        HUNGARIAN_EOV = FIRST_ALIAS_PRJ + 30,             //!< Hungarian National Grid (EOV).  Used to be OB_STEREO
        RSO_EAST_MALAYSIA = FIRST_ALIAS_PRJ + 31,
        RSO_WEST_MALAYSIA = FIRST_ALIAS_PRJ + 32,
        CASSINI_MALAYSIA = FIRST_ALIAS_PRJ + 33,
        KOREAN_GRID = FIRST_ALIAS_PRJ + 34,               //!< Korean 1985.  Used to be TM
        INDIA_GRID = FIRST_ALIAS_PRJ + 35,                //!< Polyconic with specified origin with false easting and northing specified.  Used to be POLYC.
        BELGE_1972 = FIRST_ALIAS_PRJ + 36,                //!< Belge 1972 is technically an Oblique Stereo using the GEO_ITALIA datum (used to be double stereo).
        MGA = FIRST_ALIAS_PRJ + 37,                       //!< Map Grid of Australia is Transverse Mercator with specified zone.  Used to be TM.
        NEW_BRUNSWICK_STEREO = FIRST_ALIAS_PRJ + 38,      //!< New Brunswick Stereographic.  Used to be OB_STEREO.
        MSTM = FIRST_ALIAS_PRJ + 39,                      //!< Michigan State Transverse Mercator.  Used to be TM.
        SYSTEM_1965 = FIRST_ALIAS_PRJ + 40,               //!< New Zealand National Grid 1945.  Used to be CASSINI_SOLDNER.
        WISCONSIN_COUNTY = FIRST_ALIAS_PRJ + 41,          //!< Wisconsin County (Lambert Conic Conforming with false easting and northing specified).  Used to be LAMCC.
        PHILIPPINES_GRID = FIRST_ALIAS_PRJ + 42,          //!< Philippines Zone IV.  Used to be LAMCC.
        JAPANESE_GRID = FIRST_ALIAS_PRJ + 43,             //!< Japanese Plane Rectangular CS (I-XVIII), JGD2011.  Used to be TM.
        ITALIAN_CADASTRAL = FIRST_ALIAS_PRJ + 44,     //!< Italian Cadastral Grid.  Used to be TM with a custom datum.
        UTM_ITALY = FIRST_ALIAS_PRJ + 45,      //!< UTM with Italian custom datum.  Used to be TM.
        SWEDISH_GRID_SWEREF99 = FIRST_ALIAS_PRJ + 46,     //!< Swedish National Grid.  Used to be TM.
        TEN_TM = FIRST_ALIAS_PRJ + 47,                   //!< TEN TM - Used in TEN Network/INSPIRE
        CASSINI_ITALIA_BAS = FIRST_ALIAS_PRJ + 48,     //!< Cassini Italia BAS.  Used to be Cassini.
        CASSINI_ITALIA_PUG = FIRST_ALIAS_PRJ + 49,     //!< Cassini Italia PUG.  Used to be Cassini.
        MINNESOTA_COUNTY = FIRST_ALIAS_PRJ + 50,        //!< Minnesota Counties set with false easting and northing.  Used to be TM.
        UPS_NORTH = FIRST_ALIAS_PRJ + 51,                //!< Universal Polar Stereographic North.  Used to be PS.  Replaces forced center lons/lats with the default.
        UPS_SOUTH = FIRST_ALIAS_PRJ + 52,                //!< Universal Polar Stereographic South.  Used to be PS.  Replaces forced center lons/lats with the default.
        TRINIDAD_GRID = FIRST_ALIAS_PRJ + 53,                //!< Trinidad and Tobago Grid.  Used to be Hom_Azi_Nat_Orig.
        THREE_TM = FIRST_ALIAS_PRJ + 54,                 //!< 3-degree Gauss-Kruger ZoneI.  Used to be EXTENDED_TM.
        GAUSS_KRUEGER_CROATIA = FIRST_ALIAS_PRJ + 55,    //!< Gauss-Kruger projection for Croatia zone.  Used to be EXTENDED_TM.
        CROATIA_TM = FIRST_ALIAS_PRJ + 56,               //!< Transverse Mercator for Croatia zone.  Used to be EXTENDED_TM.
        CASSINI_ITALIA_CAM = FIRST_ALIAS_PRJ + 57,     //!< Cassini Italia CAM.  Used to be Cassini.
        CASSINI_ITALIA_VDA = FIRST_ALIAS_PRJ + 58,     //!< Cassini Italia VDA.  Used to be Cassini.
        NORWEGIAN_TM = FIRST_ALIAS_PRJ + 59,             //!< Norwegian Transverse Mercator.  Used to be EXTENDED_TM.
        POLAND_2000 = FIRST_ALIAS_PRJ + 60,                     //!< Polish 2000 Grid.  Used to be Transverse Mercator.
        SWISS_GRID_LV95 = FIRST_ALIAS_PRJ + 61,                 //!< Swiss Grid LV95.  Used to be Oblique Mercator.
        CASSINI_ITALIA_VEN = FIRST_ALIAS_PRJ + 62,     //!< Cassini Italia VEN.  Used to be Cassini.
        AMG = FIRST_ALIAS_PRJ + 63,                    //!< Australian Map Grid.  Used to be Transverse Mercator.
        INDIANA_COUNTY = FIRST_ALIAS_PRJ + 64,                    //!< Indiana County.  Used to be Transverse Mercator.
        /// <summary>
        /// One past the last alias, so aliases are 4096 to 4160; a new alias takes this value and
        /// moves the bound up.
        /// </summary>
        LAST_ALIAS_PRJ = FIRST_ALIAS_PRJ + 65,
        /// <summary>
        /// Placed after the alias range, so it is neither a base system nor an alias.
        /// </summary>
        GEOCALC = LAST_ALIAS_PRJ + 1,      //!< Coordinate Calculator
        UNKNOWN = -1,
        // other names used for the same systems
        GEOGRAPHIC = GEO, GEODETIC = GEO, UTM_OLD = UTM, STATE_PLANE = SPCS, STATE_PLANE_NAD27 = SPCS,
        ALBERS_EQUAL_AREA_CONIC = ALBERS, ALBERS_CONICAL_EQUAL_AREA = ALBERS, LAMBERT_CONFORMAL_CONIC = LAMCC,
        LCC_SP1 = LAMCC, LAMBERT_70 = LAMCC, MERCATOR = MERCAT, POLAR_STEREO = PS, POLAR_SEREOGRAPHIC = PS,
        POLYCONIC = POLYC, TRANSVERSE_MERCATOR = TM, TRANSMERCATOR = TM, STEREOGRAPHIC = STEREO,
        LAMBERT_EQUAL_AREA = LAMAZ, AZIMUTHAL = AZMEQD, GNOMONIC = GNOMON, ORTHOGRAPHIC = ORTHO,
        ORTHOGRAPHIC_MODIFIED = ORTHO, VERT_NEAR_PERSP = GVNSP, SINUSOIDAL = SNSOID, SINUSOIDAL_EQUAL_AREA = SNSOID,
        EQUIRECTANGULAR = EQRECT, MILLER_CYLINDRICAL = MILLER, VANDERGRINTEN = VGRINT, GRINTEN = VGRINT,
        ROT_MERCATOR = HOM_A, ROBINSON = ROBIN, MOLLWEIDE = MOLL, HAMMER_AITOFF = HAMMER, WAGNER7 = WAGVII,
        NEW_ZEALAND_MAP_GRID = NZMG, CASSINI = CASSINI_SOLDNER, BIPOLAR_OBLIQUE_CONFORMAL_CONIC = BIPOLAR_CONIC_WEST,
        CYLINDRICAL_EQUAL_AREA = LAMBERT_CYL_EQ_AREA, MODIFIED_POLYCONIC = POLYCONIC_INT_MAP, RSO_MALAYSIA = RSO,
        DOUBLE_STEREO = DOUBLE_STEREOGRAPHIC, BRITISH_NATIONAL_GRID = BRITISH_GRID, LAMBERT_I_NORTHERN = LAMBERT_I_NORD,
        LAMBERT_II_CENTRAL = LAMBERT_II_CENTRE, LAMBERT_II_CENTRAL_WIDE = LAMBERT_II_CARTO_ETENDU,
        LAMBERT_III_SOUTHERN = LAMBERT_III_SUD, LAMBERT_IV_CORSICA = LAMBERT_IV_CORSE, ST_70 = STEREO70,
        GAUSS_BOAGA_FOGLIO = GAUSS_BOAGA, SWEREF = SWEDISH_GRID_SWEREF99,
        EASTING_FALSE_AFRICAN = UNKNOWN   // GeoPDF code "EF": no such system here
    };

    #endregion
}

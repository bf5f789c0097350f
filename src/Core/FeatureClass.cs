/*
 * Numeric class codes for point, line and area features, each kind a ushort-backed enum nested in
 * FeatureClass. Paired MIN_ and MAX_ members mark the first and last codes of a category for
 * inclusive range tests, and several names share a value as aliases. Built-in codes stay below
 * 512, custom codes start at 512, and 65535 marks an invalid class in all three enums and the
 * shared constant.
 */
namespace WelvaZo.Core
{
    public class FeatureClass
    {
        /// <summary>
        /// Because some members share a value (PFC_NONE and PFC_MIN_POINT are both 0),
        /// Enum.ToString on such a value may return any of the aliases, so names cannot tell
        /// aliases apart.
        /// </summary>
        public enum PointFeatureClass : ushort
        {
            PFC_MIN_POINT = 0,
            PFC_NONE = PFC_MIN_POINT,
            /// <summary>
            /// Takes the implicit value 1, one past PFC_NONE, and PFC_CITY_10M aliases it; 2, 3, 6,
            /// 9 and 11 inside the city range have no name.
            /// </summary>
            PFC_MIN_CITY,
            PFC_CITY_10M = PFC_MIN_CITY,
            PFC_CITY_1M = 4,
            PFC_CITY_500K = 5,
            PFC_CITY_100K = 7,
            PFC_CITY_50K = 8,
            PFC_CITY_10K = 10,
            PFC_CITY_LT10K = 12,
            PFC_CITY_UNKNOWN = 13,
            /// <summary>
            /// A test PFC_MIN_CITY &lt;= c &amp;&amp; c &lt;= PFC_MAX_CITY accepts 1 through 13, so
            /// PFC_CITY_UNKNOWN counts as a city.
            /// </summary>
            PFC_MAX_CITY = PFC_CITY_UNKNOWN,
            PFC_TEXT = 15,
            PFC_TREE = 16,
            PFC_MIN_POLITICAL = 20,
            PFC_COUNTRY = PFC_MIN_POLITICAL,
            PFC_STATE = 22,
            PFC_COUNTY = 23,
            PFC_ISLAND = 24,
            PFC_LAND_GRANT = 25,
            PFC_MAX_POLITICAL = PFC_LAND_GRANT,
            PFC_MIN_MARINE = 30,
            PFC_ANCHORAGE = PFC_MIN_MARINE,
            PFC_BEACON = 31,
            PFC_BOTTOM_CONDITIONS = 32,
            PFC_BUOY = 33,
            PFC_DANGER = 34,
            PFC_LIGHTHOUSE = 35,
            PFC_SPOT_SOUNDING = 36,
            /// <summary>
            /// The marine range ends at 38 though its last member is 36, so unnamed 37 and 38 pass
            /// a marine range test, while codes from 101 on, such as PFC_SEAWEED and PFC_TIDE, fall
            /// outside 30..38 and fail it.
            /// </summary>
            PFC_MAX_MARINE = 38,
            PFC_MIN_LIDAR = 39,
            PFC_LIDAR_RAILROAD = PFC_MIN_LIDAR,
            PFC_LIDAR_UNCLASSIFIED = 40,
            PFC_LIDAR_BUILDING = 41,
            PFC_LIDAR_GROUND = 42,
            PFC_LIDAR_VEGETATION_LOW = 43,
            PFC_LIDAR_VEGETATION_MEDIUM = 44,
            PFC_LIDAR_VEGETATION_HIGH = 45,
            PFC_LIDAR_WATER = 46,
            PFC_LIDAR_POWER_LINES = 47,
            PFC_LIDAR_TOWERS_OR_POLES = 48,
            PFC_LIDAR_MODEL_KEY_POINT = 49,
            PFC_LIDAR_BRIDGE = 50,
            PFC_LIDAR_ROAD = 51,
            PFC_LIDAR_LOW_POINT_NOISE = 52,
            PFC_LIDAR_OVERLAP = 53,
            PFC_LIDAR_SUBMERGED = 54,
            PFC_MAX_LIDAR = PFC_LIDAR_SUBMERGED,
            PFC_RANGE_RING_CENTER = 55,
            PFC_STRIKE_AND_DIP = 56,
            PFC_PICTURE = 57,
            /// <summary>
            /// An alias of PFC_PICTURE, so code 57 alone cannot tell the two names apart.
            /// </summary>
            PFC_CAMERA = PFC_PICTURE,
            PFC_ADDRESS_LABEL = 58,
            PFC_WAYPOINT = 59,
            PFC_ARCH = 60,
            PFC_BRIDGE = 61,
            PFC_CLIFF = 62,
            PFC_WATERFALL = 63,
            PFC_GEYSER = 64,
            PFC_SUMMIT = 65,
            PFC_WRECK = 66,
            PFC_MARINA = 67,
            PFC_WELL = 68,
            PFC_TOWER = 69,
            PFC_ROCK = 70,
            PFC_BOAT_RAMP = 71,
            PFC_CAMPGROUND = 72,
            PFC_PARK = 73,
            PFC_PICNIC_AREA = 74,
            PFC_1ST_AID = 75,
            PFC_MILITARY = 76,
            PFC_LANDMARK = 77,
            PFC_RESTROOMS = 78,
            PFC_LODGING = 79,
            PFC_SHOPPING = 80,
            PFC_GOLF_COURSE = 81,
            PFC_LIBRARY = 82,
            PFC_HOSPITAL = 83,
            PFC_SWIMMING_AREA = 84,
            PFC_DAM = 85,
            PFC_MINE = 86,
            PFC_BUILDING = 87,
            PFC_BANK = 88,
            PFC_AIRPORT = 89,
            PFC_SCHOOL = 90,
            PFC_CHURCH = 91,
            PFC_POST_OFFICE = 92,
            PFC_CEMETERY = 93,
            PFC_RESTAURANT = 94,
            PFC_WEIGH_STATION = 95,
            PFC_AMUSEMENT = 96,
            PFC_STADIUM = 97,
            PFC_SPOT_ELEVATION = 98,
            PFC_STREAM_ORIGIN = 99,
            PFC_UNKNOWN = 100,
            PFC_SEAWEED = 101,
            PFC_CONTROL_POINT = 102,
            PFC_CURRENT = 103,
            PFC_DISTANCE_MARK = 104,
            PFC_FOG_SIGNAL = 105,
            PFC_PILE = 106,
            PFC_RADAR_REFLECTOR = 107,
            PFC_RETRO_REFLECTOR = 108,
            PFC_SIGNAL_STATION = 109,
            PFC_TOP_MARK = 110,
            PFC_BERTH = 111,
            PFC_SHORELINECONSTRUCTION = 112,
            PFC_CARGO = 113,
            PFC_CRANE = 114,
            PFC_FISHINGFACILITY = 115,
            PFC_WATERTURBULENCE = 116,
            PFC_FORTIFIEDSTRUCTURE = 117,
            PFC_GATE = 118,
            PFC_HULK = 119,
            PFC_INCINERATIONAREA = 120,
            PFC_S52_LANDMARK = 121,
            PFC_LOCALMAGNETICANOMALY = 122,
            PFC_MAGNETICVARIATION = 123,
            PFC_MARINEFARM = 124,
            PFC_MOORING = 125,
            PFC_OFFSHOREPLATFORM = 126,
            PFC_PILOTBOARDING = 127,
            PFC_PRODUCTION = 128,
            PFC_RADIOCALLING = 129,
            PFC_SILO = 130,
            PFC_SLOPING = 131,
            PFC_TIDALSTREAM = 132,
            PFC_TIDE = 133,
            /// <summary>
            /// The last built-in point code is 133; 134 through 511 are unnamed and count as
            /// neither built-in nor custom by these bounds.
            /// </summary>
            PFC_MAX_POINT = PFC_TIDE,
            PFC_FIRST_CUSTOM = 512,
            /// <summary>
            /// 65535 is ushort.MaxValue and equals INVALID_FEATURE_CLASS.
            /// </summary>
            PFC_INVALID = 65535
        };

        public enum LineFeatureClass : ushort
        {
            LFC_MIN_LINE = 0,
            LFC_NONE = LFC_MIN_LINE,
            /// <summary>
            /// Takes the implicit value 1, one past LFC_NONE; the road range 1..12 leaves 9 and 11
            /// unnamed.
            /// </summary>
            LFC_MIN_ROAD,
            LFC_INTERSTATE = LFC_MIN_ROAD,
            LFC_MAJOR_HWY = 2,
            LFC_STATE_HWY = 3,
            LFC_ARTERIAL = 4,
            LFC_COLLECTOR = 5,
            LFC_RESIDENTIAL = 6,
            LFC_ALLEY = 7,
            LFC_RAMP = 8,
            LFC_UNPAVED = 10,
            LFC_COUNTY_ROUTE = 12,
            LFC_MAX_ROAD = LFC_COUNTY_ROUTE,
            /// <summary>
            /// The stream codes 15 to 17 sit between the road and railroad ranges and belong to
            /// neither; 13 and 14 have no name.
            /// </summary>
            LFC_STREAM = 15,
            LFC_STREAM_INT = 16,
            LFC_STREAM_DRY = 17,
            LFC_MIN_RAILROAD = 18,
            LFC_RAILROAD_CLASS1A = LFC_MIN_RAILROAD,
            LFC_RAILROAD_CLASS1B = 19,
            LFC_RAILROAD_OTHER = 20,
            LFC_MAX_RAILROAD = LFC_RAILROAD_OTHER,
            LFC_SHORELINE = 21,
            LFC_TRAIL = 22,
            LFC_DATABASE = 23,
            LFC_GRID_LINE = 24,
            LFC_GRID_LINE_MINOR = 25,
            LFC_GRID_LINE_MAJOR = 26,
            LFC_LOCAL_FERRY = 27,
            LFC_MJR_PLTCL = 28,
            LFC_MNR_PLTCL = 29,
            LFC_INTRN_PLTCL = 30,
            LFC_CITY_BDRY = 31,
            LFC_INVISIBLE_BDRY = 32,
            LFC_POWERLINE = 33,
            LFC_PARK_BOUNDARY = 34,
            LFC_PIPELINE = 35,
            /// <summary>
            /// The contour (36-39), LFC_MIN_WATER (40-45) and LFC_MIN_BATHY_CONTOUR (46-49) ranges
            /// adjoin without gaps, so each range test separates them exactly.
            /// </summary>
            LFC_MIN_CONTOUR = 36,
            LFC_CONTOUR = LFC_MIN_CONTOUR,
            LFC_CONTOUR_MINOR = 37,
            LFC_CONTOUR_MAJOR = 38,
            LFC_CONTOUR_SUPP = 39,
            LFC_MAX_CONTOUR = LFC_CONTOUR_SUPP,
            LFC_MIN_WATER = 40,
            LFC_RIVER_UNKNOWN = LFC_MIN_WATER,
            LFC_RIVER_LT_20KM = 41,
            LFC_RIVER_50KM = 42,
            LFC_RIVER_100KM = 43,
            LFC_RIVER_250KM = 44,
            LFC_RIVER_GT_250KM = 45,
            LFC_MAX_WATER = LFC_RIVER_GT_250KM,
            LFC_MIN_BATHY_CONTOUR = 46,
            LFC_BATHY_CONTOUR = LFC_MIN_BATHY_CONTOUR,
            LFC_BATHY_MINOR = 47,
            LFC_BATHY_MAJOR = 48,
            LFC_BATHY_SUPP = 49,
            LFC_MAX_BATHY_CONTOUR = LFC_BATHY_SUPP,
            LFC_UNKNOWN = 50,
            LFC_MEASUREMENT = 51,
            LFC_RUNWAY = 52,
            LFC_TRACKLOG = 53,
            LFC_MARINE_ROUTE = 54,
            LFC_DIGITIZER_LINE = 55,
            LFC_DELETED_LINE = 56,
            LFC_SELECTED_LINE = 57,
            LFC_COURSE_LINE = 58,
            LFC_RANGE_RING_RADIAL = 59,
            LFC_CROSS_SECTION = 60,
            LFC_BASE_S52 = 61,
            LFC_MAX_LINE = LFC_BASE_S52,
            LFC_FIRST_CUSTOM = 512,
            LFC_INVALID = 65535,
            // coordinate grid lines are drawn with the grid line classes
            LFC_CULT_COORD_GRID_6_MINUTE_LINE = LFC_GRID_LINE, LFC_CULT_COORD_GRID_1_MINUTE_LINE = LFC_GRID_LINE_MINOR,
            /// <summary>
            /// These aliases come after LFC_INVALID but carry explicit values, so no other member
            /// shifts; 24 ends up with three names, 26 with three and 25 with two.
            /// </summary>
            LFC_CULT_PROJ_COORD_GRID_LINE_UTM = LFC_GRID_LINE, LFC_CULT_PROJ_COORD_GRID_LINE_MGA = LFC_GRID_LINE_MAJOR,
            LFC_CULT_MILITARY_GRID_10KM_LINE = LFC_GRID_LINE_MAJOR
        };

        /// <summary>
        /// Area codes follow the same 0 / 512 / 65535 scheme, but AFC_ISLAND is 1 while PFC_ISLAND
        /// is 24, so a raw code means nothing without knowing which enum it belongs to.
        /// </summary>
        public enum AreaFeatureClass : ushort
        {
            AFC_MIN = 0,
            AFC_NONE = AFC_MIN,
            AFC_ISLAND = 1,
            AFC_RESERVATION = 2,
            AFC_SNOW_OR_GLACIER = 3,
            AFC_SALT = 4,
            AFC_SAND = 5,
            AFC_ROCK = 6,
            AFC_REEF = 7,
            /// <summary>
            /// The city range is 10 to 12 with no gaps; 8, 9, 13 and 14 have no name.
            /// </summary>
            AFC_MIN_CITY_MA = 10,
            AFC_CITY_LARGE = AFC_MIN_CITY_MA,
            AFC_CITY_SMALL = 11,
            AFC_CITY_UNKNOWN = 12,
            AFC_MAX_CITY_MA = AFC_CITY_UNKNOWN,
            AFC_COVERAGE = 15,
            AFC_MAP_CATALOG_LAYER = 16,
            AFC_WATERSHED = 17,
            AFC_AERIAL_COVERAGE = 18,
            /// <summary>
            /// The park range is 20 to 27 with 21 and 24 unnamed, and AFC_GOLF_COURSE closes it, so
            /// a golf course passes a park range test.
            /// </summary>
            AFC_MIN_PARK = 20,
            AFC_NTNL_PARK_MJR = AFC_MIN_PARK,
            AFC_NTNL_PARK_OTHR = 22,
            AFC_STATE_PARK_MJR = 23,
            AFC_STATE_PARK_OTHR = 25,
            AFC_URBAN_PARK = 26,
            AFC_GOLF_COURSE = 27,
            AFC_MAX_PARK = AFC_GOLF_COURSE,
            AFC_WETLAND = 33,
            AFC_TUNDRA = 34,
            AFC_WOODS = 35,
            AFC_SCRUB = 36,
            AFC_ORCHARD = 37,
            AFC_CROPLAND = 38,
            AFC_SCATTERED_TREES = 39,
            /// <summary>
            /// The water range runs 40 to 76, yet only 40 is named below 60, so 41 through 59 and
            /// 74 pass a water range test without any member.
            /// </summary>
            AFC_MIN_WATER = 40,
            AFC_OCEAN = AFC_MIN_WATER,
            AFC_STILL_WATER_MJR = 60,
            AFC_STILL_WATER_250MI = 61,
            AFC_STILL_WATER_100MI = 62,
            AFC_STILL_WATER_50MI = 63,
            AFC_STILL_WATER_10MI = 64,
            AFC_STILL_WATER_5MI = 65,
            AFC_STILL_WATER_1MI = 66,
            AFC_STILL_WATER_HALF = 67,
            AFC_STILL_WATER_LT_HALF = 68,
            AFC_STILL_WATER_UNK = 69,
            AFC_FLOW_WATER_MJR = 70,
            AFC_FLOW_WATER_RGNL = 71,
            AFC_FLOW_WATER_MNR = 72,
            AFC_FLOW_WATER_INT = 73,
            AFC_STILL_WATER_INT = 75,
            AFC_STILL_WATER_DRY = 76,
            AFC_MAX_WATER = AFC_STILL_WATER_DRY,
            AFC_LAND_GRANT = 77,
            AFC_COUNTY = 78,
            AFC_STATE = 79,
            AFC_COUNTRY = 80,
            AFC_SURVEY_SECTION = 81,
            AFC_MISC_STRUCTURE = 82,
            AFC_MEASUREMENT = 83,
            AFC_ISOHEIGHT = 84,
            AFC_ISOBATH = 85,
            AFC_ANCHORAGE = 86,
            AFC_LAND = 87,
            AFC_INTERTIDAL_AREA = 88,
            AFC_MARINE_INFO_AREA = 89,
            AFC_UNKNOWN = 90,
            AFC_MARINE_TRAFFIC_ZONE = 91,
            AFC_RANGE_RING = 92,
            AFC_VIEW_SHED_COVERAGE = 93,
            AFC_TIN_FACE = 94,
            AFC_COUNTY_SUBDIVISION = 95,
            AFC_ROUGHNESS = 96,
            AFC_BUILDING_ROOF = 100,
            AFC_BUILDING_WALL = 101,
            AFC_BUILDING_GROUND = 102,
            AFC_BUILDING_FLOOR = 103,
            AFC_BASE_S52 = 104,

            /// <summary>
            /// This enum closes its built-in codes with AFC_MAX_BUILTIN instead of a MAX_ name; 97
            /// to 99 and 105 to 511 are unnamed.
            /// </summary>
            AFC_MAX_BUILTIN = AFC_BASE_S52,
            AFC_FIRST_CUSTOM = 512,
            AFC_INVALID = 65535
        };

        /// <summary>
        /// A plain ushort, so it compares directly with a raw code of any kind; casting any enum's
        /// INVALID member to ushort gives the same 65535.
        /// </summary>
        public const ushort INVALID_FEATURE_CLASS = 65535;
    }
}

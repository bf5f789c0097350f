using System;
using System.Linq;
using static WelvaZo.Core.PRJFile;


namespace WelvaZo.Core
{
    /// <summary>
    /// Has no instance fields, so the static methods can be called in any order. The lookup tables
    /// are static arrays shared by every call; the code here reads them and never writes them, so
    /// concurrent lookups see the same contents. Each table stores enum members as int, so one pair
    /// of routines, GetTableValue and GetTableString, serves projections, datums, units, elevation
    /// units and attributes, and each caller casts the integer back to its own enum.
    /// </summary>
    public class PRJFile
    {
        /// <summary>
        /// Returns false for every input and changes neither aProj nor anything else, so a caller
        /// that branches on the result always takes the path where no alias was found.
        /// </summary>
        public static bool CheckForAliasProjection(ref Projection aProj, string aDatumName = "",
            string aProjCS = "")
        {
            return false;
        }

        ////////////////////////////////////////////////////////////////////////
        // Table of projection names used in .prj file and the corresponding
        // projection system, accessed via GetTableValue in GetPrjProjSys
        //////////////////////////////////////////////////////////////////////////

        static StringVal[] mProjNameTable =
        {
            new StringVal("ALBERS",                 (int)ProjSys.ALBERS_CONICAL_EQUAL_AREA ),
            new StringVal("GREATBRITAIN_GRID",      (int)ProjSys.BRITISH_NATIONAL_GRID ),
            new StringVal("CASSINI",                (int)ProjSys.CASSINI_SOLDNER ),
            new StringVal("CASSINI_SOLDNER",        (int)ProjSys.CASSINI_SOLDNER ),
            new StringVal("CASSINI_SOLDNER",        (int)ProjSys.RSO_MALAYSIA ),
            new StringVal("EQUIDISTANT_CYLINDRICAL",(int)ProjSys.CYLINDRICAL_EQUAL_AREA),
            new StringVal("EQUIRECTANGULAR",        (int)ProjSys.CYLINDRICAL_EQUAL_AREA),
            new StringVal("EQUIDISTANT_CONIC",      (int)ProjSys.EQUIDC_A ),  
            new StringVal("EQUIDISTANT_CONIC",      (int)ProjSys.EQUIDC_B ),
            new StringVal("GAUSS BOAGA (ITALY)",    (int)ProjSys.GAUSS_BOAGA_FOGLIO ),
            new StringVal("GAUSS KRUEGER (3 DEGREE ZONES)", (int)ProjSys.GAUSS_KRUEGER ),
            new StringVal("GAUSS KRUEGER GERMANY (3 DEGREE ZONES)", (int)ProjSys.GAUSS_KRUEGER ),
            new StringVal("GEOGRAPHIC",             (int)ProjSys.GEO ),
            new StringVal("LATITUDE/LONGITUDE",     (int)ProjSys.GEO ), 
            new StringVal("LONGLAT",                (int)ProjSys.GEO ), // Alias
            new StringVal("GNOMONIC",               (int)ProjSys.GNOMONIC ),
            new StringVal("HAMMER-AITOFF",          (int)ProjSys.HAMMER_AITOFF ),
            new StringVal("HOTINE_OBLIQUE_MERCATOR_TWO_POINT_NATURAL_ORIGIN",  (int)ProjSys.HOM_B ),
            new StringVal("HOTINE_OBLIQUE_MERCATOR_AZIMUTH_CENTER",  (int)ProjSys.HOM_A ),
            new StringVal("OBLIQUE_MERCATOR",       (int)ProjSys.HOM_A ),
            new StringVal("HOTINE_OBLIQUE_MERCATOR", (int)ProjSys.HOM_A ),
            new StringVal("SWISS OBLIQUE CYLINDRICAL", (int)ProjSys.HOM_A ),
            new StringVal("HOTINE_OBLIQUE_MERCATOR_AZIMUTH_NATURAL_ORIGIN", (int)ProjSys.HOM_AZI_NAT_ORIG ),
            new StringVal("LABORDE_OBLIQUE_MERCATOR", (int)ProjSys.LABORDE ),
            new StringVal("LAMBERT_AZIMUTHAL",      (int)ProjSys.LAMBERT_EQUAL_AREA ),
            new StringVal("LAMBERT AZIMUTHAL EQUAL AREA", (int)ProjSys.LAMBERT_EQUAL_AREA ),
            new StringVal("LAMBERT",                (int)ProjSys.LCC_SP1 ),
            new StringVal("LAMBERT CONFORMAL CONIC",(int)ProjSys.LCC_SP1 ),
            new StringVal("LAMBERT I (NORTHERN FRANCE)", (int)ProjSys.LAMBERT_I_NORTHERN ),
            new StringVal("LAMBERT II (CENTRAL FRANCE)", (int)ProjSys.LAMBERT_II_CENTRAL ),
            new StringVal("LAMBERT II WIDE",        (int)ProjSys.LAMBERT_II_CENTRAL_WIDE ),
            new StringVal("LAMBERT III (SOUTHERN FRANCE)", (int)ProjSys.LAMBERT_III_SOUTHERN ),
            new StringVal("LAMBERT IV (CORSICA)",   (int)ProjSys.LAMBERT_IV_CORSICA ),
            new StringVal("MERCATOR",               (int)ProjSys.MERCATOR ),
            new StringVal("MILLER",                 (int)ProjSys.MILLER_CYLINDRICAL ),
            new StringVal("MOLLEWEIDE",             (int)ProjSys.MOLLWEIDE ),
            new StringVal("NATURAL_EARTH",          (int)ProjSys.NATURAL_EARTH ),
            new StringVal("OBLIQUE_STEREOGRAPHIC",  (int)ProjSys.DOUBLE_STEREO ),
            new StringVal("DOUBLE_STEREOGRAPHIC",   (int)ProjSys.DOUBLE_STEREO ),
            new StringVal("ORTHOGRAPHIC",           (int)ProjSys.ORTHOGRAPHIC ),
            new StringVal("POLYCONIC",              (int)ProjSys.POLYCONIC ),
            new StringVal("POLYGONIC (AMERICAN)",   (int)ProjSys.POLYCONIC ),
            new StringVal("POLAR",                  (int)ProjSys.POLAR_STEREO ),
            new StringVal("POLAR_STEREOGRAPHIC",    (int)ProjSys.POLAR_STEREO ),
            new StringVal("STEREOGRAPHIC_SOUTH_POLE", (int)ProjSys.POLAR_STEREO ),
            new StringVal("STEREOGRAPHIC_NORTH_POLE", (int)ProjSys.POLAR_STEREO ),
            new StringVal("QUEBEC MTM",             (int)ProjSys.QUEBEC_MTM ),
            new StringVal("POLAND2000",             (int)ProjSys.POLAND_2000 ),
            new StringVal("ROBINSON",               (int)ProjSys.ROBINSON ),
            new StringVal("RECTIFIED_SKEW_ORTHOMORPHIC_CENTER", (int)ProjSys.ROT_MERCATOR ),
            new StringVal("RECTIFIED_SKEW_ORTHOMORPHIC_NATURAL_ORIGIN", (int)ProjSys.ROT_MERCATOR ),
            new StringVal("RECTIFIED SKEW ORTHOMORPIC (RSO)", (int)ProjSys.ROT_MERCATOR ),
            new StringVal("SINUSOIDAL",             (int)ProjSys.SINUSOIDAL_EQUAL_AREA ),
            new StringVal("STATE_PLANE",            (int)ProjSys.STATE_PLANE_NAD27 ),
            new StringVal("STATEPLANE",             (int)ProjSys.STATE_PLANE_NAD27 ),
            new StringVal("SPCS",                   (int)ProjSys.STATE_PLANE_NAD27 ),
            new StringVal("STEREO70",               (int)ProjSys.ST_70 ),
            new StringVal("STEREOGRAPHIC",          (int)ProjSys.STEREO ),
            new StringVal("STEREO",                 (int)ProjSys.STEREO ),
            new StringVal("SWEDISH GRID",           (int)ProjSys.SWEREF ), // Alias
            new StringVal("SWISS GRID",             (int)ProjSys.SWISS_GRID ),
            new StringVal("SWISS GRID LV95",        (int)ProjSys.SWISS_GRID_LV95 ),
            new StringVal("TRANSVERSE",             (int)ProjSys.TM ),
            new StringVal("TRANSVERSE_MERCATOR",    (int)ProjSys.TM ),
            new StringVal("TRANSVERSE MERCATOR",    (int)ProjSys.TM ), // Alias
            new StringVal("GAUSS_KRUGER",           (int)ProjSys.TM ), 
            new StringVal("TRANSVERSE_MERCATOR_SOUTH_ORIENTATED", (int) ProjSys.TM_SOUTH_ORIENTATED ),
            new StringVal("UPS_NORTH",              (int)ProjSys.UPS_NORTH ),
            new StringVal("UPS_SOUTH",              (int)ProjSys.UPS_SOUTH ),
            new StringVal("UTM",                    (int)ProjSys.UTM ),
            new StringVal("UNIVERSAL_TRANSVERSE_MERCATOR", (int)ProjSys.UTM ),
            new StringVal("UNIVERSAL TRANSVERSE MERCATOR", (int)ProjSys.UTM ),
            new StringVal("(UTM) UNIVERSAL TRANSVERSE MERCATOR", (int)ProjSys.UTM ),
            new StringVal("U.T.M.",                 (int)ProjSys.UTM ),
            new StringVal("UTM",                    (int)ProjSys.UTM_OLD ), // Alias
            new StringVal("VERTICAL_NEAR_SIDE_PERSPECTIVE", (int)ProjSys.VERT_NEAR_PERSP ),
            new StringVal("VERTICAL NEAR-SIDED PERSPECTIVE", (int)ProjSys.VERT_NEAR_PERSP ),
            new StringVal("WAGNER VII",             (int)ProjSys.WAGNER7 ),
            new StringVal("WAGNER_VII",             (int)ProjSys.WAGNER7 ),
            new StringVal("HAMMER-WAGNER",          (int)ProjSys.WAGNER7 ),
            new StringVal("WINKEL_TRIPEL",          (int)ProjSys.WINKEL_TRIPEL ),
            new StringVal("GRINTEN",                (int)ProjSys.GRINTEN )
        };


        //////////////////////////////////////////////////////////////////////////
        // Table of datum names used in .prj file, and the corresponding datum 
        // constants
        // Accessed via GetTableValue in GetPrjDatum
        //////////////////////////////////////////////////////////////////////////

        static StringVal[] mDatumNameTable =
        {
            new StringVal("D_ADINDAN",              (int)Datum.ADINDAN ),
            new StringVal("AIN_EL_ABD_1970",        (int)Datum.AIN_EL_ABD_1970 ),
            new StringVal("AIN_EL_ABD_1970",        (int)Datum.AIN_EL_ABD_1970_BAHRAIN ), // Was mistakenly switched between these two values in dx file format, so accept both mappings
            new StringVal("AMERICAN_SAMOA_1962",    (int)Datum.AMERICAN_SAMOA_1962 ),
            new StringVal("D_AUSTRALIAN_1966",      (int)Datum.AGD66 ),
            new StringVal("AGD66",                  (int)Datum.AGD66 ),
            new StringVal("AUSTRALIAN GEODETIC DATUM 1966", (int)Datum.AGD66 ),
            new StringVal("AUSTRALIAN_GEODETIC_DATUM_1966",  (int)Datum.AGD66 ),
            new StringVal("D_AUSTRALIAN_1984",      (int)Datum.AGD84 ),
            new StringVal("AGD84",                  (int)Datum.AGD84 ),
            new StringVal("AUSTRALIAN GEODETIC DATUM 1984",          (int)Datum.AGD84 ),
            new StringVal("AUSTRALIAN_GEODETIC_DATUM_1984",          (int)Datum.AGD84 ),
            new StringVal("D_BATAVIA",              (int)Datum.BATAVIA ),
            new StringVal("D_BEIJING_1954",         (int)Datum.BEIJING_1954 ),
            new StringVal("BEIJING54",              (int)Datum.BEIJING_1954 ),
            new StringVal("D_BELGE_1972",           (int)Datum.BELGE_1972 ),
            new StringVal("BESSEL 1841 (ITALY) [GENOVA]",  (int)Datum.BESSEL_1841_ITALY_GENOVA ),
            new StringVal("BESSEL 1841 (ITALY) [MONTE MARIO]",  (int)Datum.BESSEL_1841_ITALY_MONTE_MARIO ),
            new StringVal("BESSEL 1841 (ITALY) [CASTANEA D. F.]",  (int)Datum.BESSEL_1841_ITALY_CASTANEA ),
            new StringVal("D_BOGOTA",               (int)Datum.BOGOTA ),
            new StringVal("BOGOTA_1975",            (int)Datum.BOGOTA ),
            new StringVal("D_CAMPO_INCHAUSPE",      (int)Datum.CAMPO_INCHAUSPE ),
            new StringVal("CH1903",                 (int)Datum.CH1903_OLD ),
            new StringVal("CH1903_OLD",             (int)Datum.CH1903_OLD ),
            new StringVal("SWISS GRID (CH1903)",    (int)Datum.CH1903_OLD ),
            new StringVal("SWITZERLAND_CH_1903",    (int)Datum.CH1903_OLD ),
            new StringVal("CH1903+",                (int)Datum.CH1903 ),
            new StringVal("CH-1903",                (int)Datum.CH1903 ),
            new StringVal("SWISS GRID (CH1903+)",   (int)Datum.CH1903 ),
            new StringVal("D_SPHERE_CLARKE_1866_AUTHALIC", (int)Datum.SPHERE_CLARKE_1866_AUTHALIC ),
            new StringVal("D_CLARKE_1866",           (int)Datum.SPHERE_CLARKE_1866_AUTHALIC ),
            new StringVal("D_CLARKE_1866_ELLIPSOID", (int)Datum.CLARKE_1866_ELLIPSOID ),
            new StringVal("D_CLARKE_1880",           (int)Datum.CLARKE_1880 ),
            new StringVal("COMBANI_1950",           (int)Datum.COMBANI_1950 ),
            new StringVal("D_CORREGO_ALEGRE",       (int)Datum.CORREGO_ALEGRE ),
            new StringVal("CORREGO ALEGRE",         (int)Datum.CORREGO_ALEGRE ),
            new StringVal("DEALUL_PISCULUI_1933",   (int)Datum.DEALUL_PISCULUI_1933 ),
            new StringVal("D_DEIR_EZ_ZOR",          (int)Datum.DEIR_EZ_ZOR ),
            new StringVal("AMERSFOORT",             (int)Datum.ED1950_NETH ),
            new StringVal("RD",                     (int)Datum.ED1950_NETH ),
            new StringVal("NETHERLANDS BESSEL",     (int)Datum.ED1950_NETH ),
            new StringVal("RIJKSDRIEHOEKSMETING",   (int)Datum.ED1950_NETH ),
            new StringVal("EGYPT1907",              (int)Datum.EGYPT_1907 ),
            new StringVal("EGYPT 1907",             (int)Datum.EGYPT_1907 ),
            new StringVal("D_EGYPT_GULF_OF_SUEZ_S-650_TL", (int)Datum.EGYPT_SOUTH_SINAI_1915 ),
            new StringVal("ESTONIA_1997",           (int)Datum.ESTONIA )  ,
            new StringVal("EUROPEAN_1950_(SPAIN_AND_PORTUGAL)", (int)Datum.EUR_D ),
            new StringVal("EUROPEAN_DATUM_1950",    (int)Datum.EUR_M ),
            new StringVal("EUROPEAN_1950",          (int)Datum.EUR_M ), // Alias
            new StringVal("EUROPEAN DATUM 1950",    (int)Datum.EUR_M ), // Alias
            new StringVal("EUR_M",                  (int)Datum.EUR_M ),
            new StringVal("EUR_K",                  (int)Datum.EUR_K ),
            new StringVal("EUR_G",                  (int)Datum.EUR_K ),
            new StringVal("ED50-UK",                (int)Datum.EUR_K ), 
            new StringVal("EUROPEAN_1950_(ENGLAND)", (int)Datum.EUR_K ),  
            new StringVal("EUR_C",                  (int)Datum.EUR_C ),
            new StringVal("EUR_A",                  (int)Datum.EUR_C ),
            new StringVal("EUROPEAN_1950_(FINLAND_NORWAY)", (int)Datum.EUR_C ), 
            new StringVal("ED-50(N62 NORWAY)",      (int)Datum.ED50_N62_NORWAY ), 
            new StringVal("ED-50(S62 NORWAY)",      (int)Datum.EUR_A ), 
            new StringVal("EUR_B",                  (int)Datum.EUR_B ),
            new StringVal("EUROPEAN_1950_(GREECE)", (int)Datum.EUR_B ), 
            new StringVal("EUR_J",                  (int)Datum.EUR_J ),
            new StringVal("EUROPEAN_1950_(SICILY)", (int)Datum.EUR_J ), 
            new StringVal("EUR_D",                  (int)Datum.EUR_D ), 
            new StringVal("D_ETRS_1989",            (int)Datum.EUR_ETRF ),
            new StringVal("EUROPEAN_TERRESTRIAL_REFERENCE_SYSTEM_1989", (int)Datum.EUR_ETRF ),
            new StringVal("ETRF_1989",              (int)Datum.EUR_ETRF ), 
            new StringVal("EUREF_89",               (int)Datum.EUR_ETRF ), 
            new StringVal("LITHUANIA_1994_ETRS89",  (int)Datum.EUR_ETRF ),
            new StringVal("MOLDREF99",              (int)Datum.EUR_ETRF ), 
            new StringVal("EUROPEAN_DATUM_1979",    (int)Datum.EUR_EUD79),
            new StringVal("D_EUROPEAN_1987",        (int)Datum.EUR_EUD87),
            new StringVal("EUROPEAN_DATUM_1987",    (int)Datum.EUR_EUD87 ), 
            new StringVal("D_FD_1958",              (int)Datum.FINLAND_1958 ),
            new StringVal("FINAL_DATUM_1958",       (int)Datum.FINLAND_1958 ),
            new StringVal("FORT_MARIGOT",           (int)Datum.FORT_MARIGOT ),
            new StringVal("GDA94",                  (int)Datum.GDA94),
            new StringVal("GDA_94",                 (int)Datum.GDA94), // Alias
            new StringVal("GDA_1994",               (int)Datum.GDA94), // Alias
            new StringVal("GEOCENTRIC_DATUM_OF_AUSTRALIA_1994", (int)Datum.GDA94), // Alias
            new StringVal("GEODETIC_DATUM_OF_MALAYSIA_2000", (int)Datum.GDM2000),
            new StringVal("NZGD49",                 (int)Datum.GEODETIC_DATUM_49 ), // Alias for New Zealand Geodetic Datum of 1949
            new StringVal("NEW_ZEALAND_GEODETIC_DATUM_1949", (int)Datum.GEODETIC_DATUM_49 ), // Alias for New Zealand Geodetic Datum of 1949
            new StringVal("D_WGS_1984_MAJOR_AUXILIARY_SPHERE", (int)Datum.GOOGLE ),  
            new StringVal("GOOGLE",                 (int)Datum.GOOGLE ),  
            new StringVal("MERCATOR / POPULAR VISUALIZATION CRS", (int)Datum.GOOGLE ),
            new StringVal("POPULAR_VISUALISATION_DATUM", (int)Datum.GOOGLE ),
            new StringVal("MIF 999",                (int)Datum.GOOGLE ),
            new StringVal("D_GRS_1980",             (int)Datum.GRS_80 ), 
            new StringVal("GRS_80",                 (int)Datum.GRS_80 ), 
            new StringVal("GRS_1980",               (int)Datum.GRS_80 ), 
            new StringVal("GUAM_1963",              (int)Datum.GUAM_1963 ),
            new StringVal("D_HARTEBEESTHOEK_1994",  (int)Datum.HARTEBEESTHOEK_1994 ),
            new StringVal("HARTEBEESTHOEK94",       (int)Datum.HARTEBEESTHOEK_1994 ),
            new StringVal("D_HUNGARIAN_1972",       (int)Datum.HUNGARIAN_DATUM_1972 ),
            new StringVal("HUNGARIAN_DATUM_1972",   (int)Datum.HUNGARIAN_DATUM_1972 ),
            new StringVal("HONG_KONG_1963",         (int)Datum.HONG_KONG_1980 ),
            new StringVal("HONG_KONG_1980",         (int)Datum.HONG_KONG_1980_GRID),
            new StringVal("D_IGN72_GRANDE_TERRE",   (int)Datum.IGN72_GRANDE_TERRE ),
            new StringVal("IGN72_GRANDE_TERRE",     (int)Datum.IGN72_GRANDE_TERRE ),
            new StringVal("INDIA_1960",             (int)Datum.INDIA_1960 ),   
            new StringVal("D_EVEREST_INDIA_NEPAL",  (int)Datum.INDIA_NEPAL ),
            new StringVal("ISLANDS_NETWORK_1993",   (int)Datum.ISLANDS_NETWORK_1993 ),
            new StringVal("JAPANESE_GEODETIC_DATUM_2000", (int)Datum.JGD2000 ),
            new StringVal("D_JORDAN",               (int)Datum.JORDAN ),
            new StringVal("KERTAU_RSO",             (int)Datum.KERTAU_RSO ),
            new StringVal("D_KRASOVSKY_1940",       (int)Datum.KRASOVSKY ),
            new StringVal("D_LA_CANOA",             (int)Datum.LA_CANOA ),
            new StringVal("LA_CANOA",               (int)Datum.LA_CANOA ), 
            new StringVal("LE_POUCE_1934",          (int)Datum.LE_POUCE_1934 ),
            new StringVal("DATUM_LISBOA_HAYFORD",   (int)Datum.LISBOA ),
            new StringVal("LISBON_DLX",             (int)Datum.LISBOA ),
            new StringVal("D_LATVIA_1992",          (int)Datum.LV_1992 ),
            new StringVal("LUXEMBOURG_1930",        (int)Datum.LUXEMBOURG_1930 ),
            new StringVal("D_LUZON_1911",           (int)Datum.LUZON_1911 ), 
            new StringVal("D_MALONGO_1987",         (int)Datum.MALONGO_1987 ),
            new StringVal("MILITAR_GEOGRAPHISCHE_INSTITUTE", (int)Datum.MGI ),
            new StringVal("MGI",                    (int)Datum.MGI ),
            new StringVal("D_MN_ANOKA",             (int)Datum.ANOKA_COUNTY_MN ),   
            new StringVal("MNCCS-ANOKA",            (int)Datum.ANOKA_COUNTY_MN),   
            new StringVal("D_MN_BECKER",            (int)Datum.BECKER_COUNTY_MN ),
            new StringVal("MNCCS-BECKER",           (int)Datum.BECKER_COUNTY_MN ),
            new StringVal("D_MN_BELTRAMI_NORTH",    (int)Datum.BELTRAMI_COUNTY_NORTH_MN ),   
            new StringVal("MNCCS-BELTRAMINORTH",    (int)Datum.BELTRAMI_COUNTY_NORTH_MN ),   
            new StringVal("D_MN_BELTRAMI_SOUTH",    (int)Datum.BELTRAMI_COUNTY_SOUTH_MN ),   
            new StringVal("MNCCS-BELTRAMISOUTH",    (int)Datum.BELTRAMI_COUNTY_SOUTH_MN ),   
            new StringVal("D_MN_BENTON",            (int)Datum.BENTON_COUNTY_MN ),   
            new StringVal("MNCCS-BENTON",           (int)Datum.BENTON_COUNTY_MN ),   
            new StringVal("D_MN_BIG_STONE",         (int)Datum.BIG_STONE_COUNTY_MN ),   
            new StringVal("MNCCS-BIGSTONE",         (int)Datum.BIG_STONE_COUNTY_MN ),   
            new StringVal("D_MN_BLUE_EARTH",        (int)Datum.BLUE_EARTH_COUNTY_MN ),   
            new StringVal("MNCCS-BLUEEARTH",        (int)Datum.BLUE_EARTH_COUNTY_MN ),   
            new StringVal("D_MN_BROWN",             (int)Datum.BROWN_COUNTY_MN ),   
            new StringVal("MNCCS-BROWN",            (int)Datum.BROWN_COUNTY_MN ),   
            new StringVal("D_MN_CARLTON",           (int)Datum.CARLTON_COUNTY_MN ),   
            new StringVal("MNCCS-CARLTON",          (int)Datum.CARLTON_COUNTY_MN ),   
            new StringVal("D_MN_CARVER",            (int)Datum.CARVER_COUNTY_MN ),   
            new StringVal("MNCCS-CARVER",           (int)Datum.CARVER_COUNTY_MN ),   
            new StringVal("D_MN_CASS_NORTH",        (int)Datum.CASS_COUNTY_NORTH_MN ),   
            new StringVal("MNCCS-CASSNORTH",        (int)Datum.CASS_COUNTY_NORTH_MN ),   
            new StringVal("D_MN_CASS_SOUTH",        (int)Datum.CASS_COUNTY_SOUTH_MN ),   
            new StringVal("MNCCS-CASSSOUTH",        (int)Datum.CASS_COUNTY_SOUTH_MN ),   
            new StringVal("D_MN_CHIPPEWA",          (int)Datum.CHIPPEWA_COUNTY_MN ),   
            new StringVal("MNCCS-CHIPPEWA",         (int)Datum.CHIPPEWA_COUNTY_MN ),   
            new StringVal("D_MN_CHISAGO",           (int)Datum.CHISAGO_COUNTY_MN ),   
            new StringVal("MNCCS-CHISAGO",          (int)Datum.CHISAGO_COUNTY_MN ),   
            new StringVal("D_MN_COOK_NORTH",        (int)Datum.COOK_COUNTY_NORTH_MN ),   
            new StringVal("MNCCS-COOKNORTH",        (int)Datum.COOK_COUNTY_NORTH_MN ),   
            new StringVal("D_MN_COOK_SOUTH",        (int)Datum.COOK_COUNTY_SOUTH_MN ),   
            new StringVal("MNCCS-COOKSOUTH",        (int)Datum.COOK_COUNTY_SOUTH_MN ),   
            new StringVal("D_MN_COTTONWOOD",        (int)Datum.COTTONWOOD_COUNTY_MN ),   
            new StringVal("MNCCS-COTTONWOOD",       (int)Datum.COTTONWOOD_COUNTY_MN ),   
            new StringVal("D_MN_CROW_WING",         (int)Datum.CROW_WING_COUNTY_MN ),   
            new StringVal("MNCCS-CROWWING",         (int)Datum.CROW_WING_COUNTY_MN ),   
            new StringVal("D_MN_DAKOTA",            (int)Datum.DAKOTA_COUNTY_MN ),   
            new StringVal("MNCCS-DAKOTA",           (int)Datum.DAKOTA_COUNTY_MN ),   
            new StringVal("D_MN_DODGE",             (int)Datum.DODGE_COUNTY_MN ),   
            new StringVal("MNCCS-DODGE",            (int)Datum.DODGE_COUNTY_MN ),   
            new StringVal("D_MN_DOUGLAS",           (int)Datum.DOUGLAS_COUNTY_MN ),   
            new StringVal("MNCCS-DOUGLAS",          (int)Datum.DOUGLAS_COUNTY_MN ),   
            new StringVal("D_MN_FARIBAULT",         (int)Datum.FARIBAULT_COUNTY_MN ),   
            new StringVal("MNCCS-FARIBAULT",        (int)Datum.FARIBAULT_COUNTY_MN ),   
            new StringVal("D_MN_FILLMORE",          (int)Datum.FILLMORE_COUNTY_MN ),   
            new StringVal("MNCCS-FILLMORE",         (int)Datum.FILLMORE_COUNTY_MN ),   
            new StringVal("D_MN_FREEBORN",          (int)Datum.FREEBORN_COUNTY_MN ),   
            new StringVal("MNCCS-FREEBORN",         (int)Datum.FREEBORN_COUNTY_MN ),   
            new StringVal("D_MN_GOODHUE",           (int)Datum.GOODHUE_COUNTY_MN ),   
            new StringVal("MNCCS-GOODHUE",          (int)Datum.GOODHUE_COUNTY_MN ),   
            new StringVal("D_MN_GRANT",             (int)Datum.GRANT_COUNTY_MN ),   
            new StringVal("MNCCS-GRANT",            (int)Datum.GRANT_COUNTY_MN ),   
            new StringVal("D_MN_HENNEPIN",          (int)Datum.HENNEPIN_COUNTY_MN ),
            new StringVal("MNCCS-HENNEPIN",         (int)Datum.HENNEPIN_COUNTY_MN ),   
            new StringVal("D_MN_HOUSTON",           (int)Datum.HOUSTON_COUNTY_MN ),   
            new StringVal("MNCCS-HOUSTON",          (int)Datum.HOUSTON_COUNTY_MN ),   
            new StringVal("D_MN_ISANTI",            (int)Datum.ISANTI_COUNTY_MN ),   
            new StringVal("MNCCS-ISANTI",           (int)Datum.ISANTI_COUNTY_MN ),   
            new StringVal("D_MN_ITASCA_NORTH",      (int)Datum.ITASCA_COUNTY_NORTH_MN ),   
            new StringVal("MNCCS-ITASCANORTH",      (int)Datum.ITASCA_COUNTY_NORTH_MN ),   
            new StringVal("D_MN_ITASCA_SOUTH",      (int)Datum.ITASCA_COUNTY_SOUTH_MN ),   
            new StringVal("MNCCS-ITASCASOUTH",      (int)Datum.ITASCA_COUNTY_SOUTH_MN ),   
            new StringVal("D_MN_JACKSON",           (int)Datum.JACKSON_COUNTY_MN ),   
            new StringVal("MNCCS-JACKSON",          (int)Datum.JACKSON_COUNTY_MN ),   
            new StringVal("D_MN_KANABEC",           (int)Datum.KANABEC_COUNTY_MN ),   
            new StringVal("MNCCS-KANABEC",          (int)Datum.KANABEC_COUNTY_MN ),   
            new StringVal("D_MN_KANDIYOHI",         (int)Datum.KANDIYOHI_COUNTY_MN ),   
            new StringVal("MNCCS-KANDIYOHI",        (int)Datum.KANDIYOHI_COUNTY_MN ),   
            new StringVal("D_MN_KITTSON",           (int)Datum.KITTSON_COUNTY_MN ),   
            new StringVal("MNCCS-KITTSON",          (int)Datum.KITTSON_COUNTY_MN ),   
            new StringVal("D_MN_KOOCHICHING",       (int)Datum.KOOCHICHING_COUNTY_MN ),   
            new StringVal("MNCCS-KOOCHICHING",      (int)Datum.KOOCHICHING_COUNTY_MN ),   
            new StringVal("D_MN_LAC_QUI_PARLE",     (int)Datum.LAC_QUI_PARLE_COUNTY_MN ),   
            new StringVal("MNCCS-LACQUIPARLE",      (int)Datum.LAC_QUI_PARLE_COUNTY_MN ),   
            new StringVal("D_MN_LAKE_OF_THE_WOODS_NORTH", (int)Datum.LAKE_OF_THE_WOODS_COUNTY_NORTH_MN ),   
            new StringVal("MNCCS-LAKEOFTHEWOODSNORTH", (int)Datum.LAKE_OF_THE_WOODS_COUNTY_NORTH_MN ),   
            new StringVal("D_MN_LAKE_OF_THE_WOODS_SOUTH", (int)Datum.LAKE_OF_THE_WOODS_COUNTY_SOUTH_MN ),   
            new StringVal("MNCCS-LAKEOFTHEWOODSSOUTH", (int)Datum.LAKE_OF_THE_WOODS_COUNTY_SOUTH_MN ),   
            new StringVal("D_MN_LE_SUEUR",          (int)Datum.LE_SUEUR_COUNTY_MN ),   
            new StringVal("MNCCS-LESUEUR",          (int)Datum.LE_SUEUR_COUNTY_MN ),   
            new StringVal("D_MN_LINCOLN",           (int)Datum.LINCOLN_COUNTY_MN ),   
            new StringVal("MNCCS-LINCOLN",          (int)Datum.LINCOLN_COUNTY_MN ),   
            new StringVal("D_MN_LYON",              (int)Datum.LYON_COUNTY_MN ),   
            new StringVal("MNCCS-LYON",             (int)Datum.LYON_COUNTY_MN ),   
            new StringVal("D_MN_MCLEOD",            (int)Datum.MCLEOD_COUNTY_MN ),   
            new StringVal("MNCCS-MCLEOD",           (int)Datum.MCLEOD_COUNTY_MN ),   
            new StringVal("D_MN_MAHNOMEN",          (int)Datum.MAHNOMEN_COUNTY_MN ),   
            new StringVal("MNCCS-MAHNOMEN",         (int)Datum.MAHNOMEN_COUNTY_MN ),   
            new StringVal("D_MN_MARSHALL",          (int)Datum.MARSHALL_COUNTY_MN ),   
            new StringVal("MNCCS-MARSHALL",         (int)Datum.MARSHALL_COUNTY_MN ),   
            new StringVal("D_MN_MARTIN",            (int)Datum.MARTIN_COUNTY_MN ),   
            new StringVal("MNCCS-MARTIN",           (int)Datum.MARTIN_COUNTY_MN ),   
            new StringVal("D_MN_MEEKER",            (int)Datum.MEEKER_COUNTY_MN ),   
            new StringVal("MNCCS-MEEKER",           (int)Datum.MEEKER_COUNTY_MN ),   
            new StringVal("D_MN_MORRISON",          (int)Datum.MORRISON_COUNTY_MN ),   
            new StringVal("MNCCS-MORRISON",         (int)Datum.MORRISON_COUNTY_MN ),   
            new StringVal("D_MN_MOWER",             (int)Datum.MOWER_COUNTY_MN ),   
            new StringVal("MNCCS-MOWER",            (int)Datum.MOWER_COUNTY_MN ),   
            new StringVal("D_MN_MURRAY",            (int)Datum.MURRAY_COUNTY_MN ),   
            new StringVal("MNCCS-MURRAY",           (int)Datum.MURRAY_COUNTY_MN ),   
            new StringVal("D_MN_NICOLLET",          (int)Datum.NICOLLET_COUNTY_MN ),   
            new StringVal("MNCCS-NICOLLET",         (int)Datum.NICOLLET_COUNTY_MN ),   
            new StringVal("D_MN_NOBLES",            (int)Datum.NOBLES_COUNTY_MN ),   
            new StringVal("MNCCS-NOBLES",           (int)Datum.NOBLES_COUNTY_MN ),   
            new StringVal("D_MN_NORMAN",            (int)Datum.NORMAN_COUNTY_MN ),   
            new StringVal("MNCCS-NORMAN",           (int)Datum.NORMAN_COUNTY_MN ),   
            new StringVal("D_MN_OLMSTED",           (int)Datum.OLMSTED_COUNTY_MN ),   
            new StringVal("MNCCS-OLMSTED",          (int)Datum.OLMSTED_COUNTY_MN ),   
            new StringVal("D_MN_OTTERTAIL",         (int)Datum.OTTERTAIL_COUNTY_MN ),   
            new StringVal("MNCCS-OTTERTAIL",        (int)Datum.OTTERTAIL_COUNTY_MN ),   
            new StringVal("D_MN_PENNINGTON",        (int)Datum.PENNINGTON_COUNTY_MN ),   
            new StringVal("MNCCS-PENNINGTON",       (int)Datum.PENNINGTON_COUNTY_MN ),   
            new StringVal("D_MN_PINE",              (int)Datum.PINE_COUNTY_MN ),   
            new StringVal("MNCCS-PINE",             (int)Datum.PINE_COUNTY_MN ),   
            new StringVal("D_MN_PIPESTONE",         (int)Datum.PIPESTONE_COUNTY_MN ),   
            new StringVal("MNCCS-PIPESTONE",        (int)Datum.PIPESTONE_COUNTY_MN ),   
            new StringVal("D_MN_POLK",              (int)Datum.POLK_COUNTY_MN ),   
            new StringVal("MNCCS-POLK",             (int)Datum.POLK_COUNTY_MN ),   
            new StringVal("D_MN_POPE",              (int)Datum.POPE_COUNTY_MN ),   
            new StringVal("MNCCS-POPE",             (int)Datum.POPE_COUNTY_MN ),   
            new StringVal("D_MN_RAMSEY",            (int)Datum.RAMSEY_COUNTY_MN ),   
            new StringVal("MNCCS-RAMSEY",           (int)Datum.RAMSEY_COUNTY_MN ),   
            new StringVal("D_MN_RED_LAKE",          (int)Datum.RED_LAKE_COUNTY_MN ),   
            new StringVal("MNCCS-REDLAKE",          (int)Datum.RED_LAKE_COUNTY_MN ),   
            new StringVal("D_MN_REDWOOD",           (int)Datum.REDWOOD_COUNTY_MN ),   
            new StringVal("MNCCS-REDWOOD",          (int)Datum.REDWOOD_COUNTY_MN ),   
            new StringVal("D_MN_RENVILLE",          (int)Datum.RENVILLE_COUNTY_MN ),   
            new StringVal("MNCCS-RENVILLE",         (int)Datum.RENVILLE_COUNTY_MN ),   
            new StringVal("D_MN_RICE",              (int)Datum.RICE_COUNTY_MN ),   
            new StringVal("MNCCS-RICE",             (int)Datum.RICE_COUNTY_MN ),   
            new StringVal("D_MN_ROCK",              (int)Datum.ROCK_COUNTY_MN ),   
            new StringVal("MNCCS-ROCK",             (int)Datum.ROCK_COUNTY_MN ),   
            new StringVal("D_MN_ROSEAU",            (int)Datum.ROSEAU_COUNTY_MN ),   
            new StringVal("MNCCS-ROSEAU",           (int)Datum.ROSEAU_COUNTY_MN ),   
            new StringVal("D_MN_ST_LOUIS_NORTH",    (int)Datum.STLOUIS_COUNTY_NORTH_MN ),   
            new StringVal("MNCCS-STLOUISNORTH",     (int)Datum.STLOUIS_COUNTY_NORTH_MN ),   
            new StringVal("D_MN_ST_LOUIS_CENTRAL",  (int)Datum.STLOUIS_COUNTY_CENTRAL_MN ),   
            new StringVal("MNCCS-STLOUISCENTRAL",   (int)Datum.STLOUIS_COUNTY_CENTRAL_MN ),   
            new StringVal("D_MN_ST_LOUIS_SOUTH",    (int)Datum.STLOUIS_COUNTY_SOUTH_MN ),   
            new StringVal("MNCCS-STLOUISSOUTH",     (int)Datum.STLOUIS_COUNTY_SOUTH_MN ),   
            new StringVal("D_MN_SCOTT",             (int)Datum.SCOTT_COUNTY_MN ),   
            new StringVal("MNCCS-SCOTT",            (int)Datum.SCOTT_COUNTY_MN ),   
            new StringVal("D_MN_SHERBURNE",         (int)Datum.SHERBURNE_COUNTY_MN ),   
            new StringVal("MNCCS-SHERBURNE",        (int)Datum.SHERBURNE_COUNTY_MN ),   
            new StringVal("D_MN_SIBLEY",            (int)Datum.SIBLEY_COUNTY_MN ),   
            new StringVal("MNCCS-SIBLEY",           (int)Datum.SIBLEY_COUNTY_MN ),   
            new StringVal("D_MN_STEARNS",           (int)Datum.STEARNS_COUNTY_MN ),   
            new StringVal("MNCCS-STEARNS",          (int)Datum.STEARNS_COUNTY_MN ),   
            new StringVal("D_MN_STEELE",            (int)Datum.STEELE_COUNTY_MN ),   
            new StringVal("MNCCS-STEELE",           (int)Datum.STEELE_COUNTY_MN ),   
            new StringVal("D_MN_STEVENS",           (int)Datum.STEVENS_COUNTY_MN ),   
            new StringVal("MNCCS-STEVENS",          (int)Datum.STEVENS_COUNTY_MN ),   
            new StringVal("D_MN_SWIFT",             (int)Datum.SWIFT_COUNTY_MN ),   
            new StringVal("MNCCS-SWIFT",            (int)Datum.SWIFT_COUNTY_MN ),   
            new StringVal("D_MN_TODD",              (int)Datum.TODD_COUNTY_MN ),   
            new StringVal("MNCCS-TODD",             (int)Datum.TODD_COUNTY_MN ),   
            new StringVal("D_MN_TRAVERSE",          (int)Datum.TRAVERSE_COUNTY_MN ),   
            new StringVal("MNCCS-TRAVERSE",         (int)Datum.TRAVERSE_COUNTY_MN ),   
            new StringVal("D_MN_WABASHA",           (int)Datum.WABASHA_COUNTY_MN ),   
            new StringVal("MNCCS-WABASHA",          (int)Datum.WABASHA_COUNTY_MN ),   
            new StringVal("D_MN_WADENA",            (int)Datum.WADENA_COUNTY_MN ),   
            new StringVal("MNCCS-WADENA",           (int)Datum.WADENA_COUNTY_MN ),   
            new StringVal("D_MN_WASECA",            (int)Datum.WASECA_COUNTY_MN ),   
            new StringVal("MNCCS-WASECA",           (int)Datum.WASECA_COUNTY_MN ),   
            new StringVal("D_MN_WATONWAN",          (int)Datum.WATONWAN_COUNTY_MN ),   
            new StringVal("MNCCS-WATONWAN",         (int)Datum.WATONWAN_COUNTY_MN ),   
            new StringVal("D_MN_WINONA",            (int)Datum.WINONA_COUNTY_MN ),   
            new StringVal("MNCCS-WINONA",           (int)Datum.WINONA_COUNTY_MN ),   
            new StringVal("D_MN_WRIGHT",            (int)Datum.WRIGHT_COUNTY_MN ),   
            new StringVal("MNCCS-WRIGHT",           (int)Datum.WRIGHT_COUNTY_MN ),   
            new StringVal("D_MN_YELLOW_MEDICINE",   (int)Datum.YELLOW_MEDICINE_COUNTY_MN ),   
            new StringVal("MNCCS-YELLOWMEDICINE",   (int)Datum.YELLOW_MEDICINE_COUNTY_MN ),   
            new StringVal("NAD27_ALASKA",           (int)Datum.NAD27_ALASKA ),
            new StringVal("NAD27 ALASKA",           (int)Datum.NAD27_ALASKA ),
            new StringVal("NAD_27_ALASKA",          (int)Datum.NAD27_ALASKA ),
            new StringVal("NAD27_ALEUTIANS_EAST",   (int)Datum.NAD27_ALEUTIAN ),
            new StringVal("NAD27_ALEUTIANS_WEST",   (int)Datum.NAD27_ALEUTIAN_WEST ),
            new StringVal("NAD_27_BAHAMAS",         (int)Datum.NAD27_BAHAMAS ),
            new StringVal("NAD27 BAHAMAS",          (int)Datum.NAD27_BAHAMAS ),
            new StringVal("NAD27_CANADA",           (int)Datum.NAD27_CANADA ),
            new StringVal("NAD27_CANADA",           (int)Datum.NAD27_CANADA ),
            new StringVal("NAD27 CANADA",           (int)Datum.NAD27_CANADA ),
            new StringVal("NAD 1927 - CANADA",      (int)Datum.NAD27_CANADA ),  // was not added for alias defines 
            new StringVal("NAD_27_CANADA",          (int)Datum.NAD27_CANADA ), 
            new StringVal("NAD_27_CANAL_ZONE",      (int)Datum.NAD27_CANAL ),
            new StringVal("NAD_27_CARIBBEAN",       (int)Datum.NAD27_CARIBBEAN ),
            new StringVal("NAD_27_CENTRAL_AMERICA", (int)Datum.NAD27_CENTRAL ),
            new StringVal("NAD_27_CENTRAL",         (int)Datum.NAD27_CENTRAL ),
            new StringVal("NAD_27_CUBA",            (int)Datum.NAD27_CUBA ),
            new StringVal("NAD_27_GREENLAND",       (int)Datum.NAD27_GREENLAND ),
            new StringVal("NAD27_MEXICO",           (int)Datum.NAD27_MEXICO ),
            new StringVal("NAD27 MEXICO",           (int)Datum.NAD27_MEXICO ),
            new StringVal("NAD_27_MEXICO",          (int)Datum.NAD27_MEXICO ),
            new StringVal("NAD_27_MICHIGAN",        (int)Datum.NAD27_MICHIGAN ),
            new StringVal("NAD_27_SAN_SALVADOR",    (int)Datum.NAD27_SAN_SALVADOR ),
            new StringVal("D_NORTH_AMERICAN_1927",  (int)Datum.NAD27_CONUS ),
            new StringVal("NAD27", (int)Datum.NAD27_CONUS ),
            new StringVal("NORTH AMERICAN DATUM 1927", (int)Datum.NAD27_CONUS ),
            new StringVal("NORTH_AMERICAN_DATUM_1927", (int)Datum.NAD27_CONUS ),
            new StringVal("NORTH AMERICAN DATUM OF 1927",(int)Datum.NAD27_CONUS ),
            new StringVal("NORTH AMERICAN 1927",    (int)Datum.NAD27_CONUS ),  // was not added for alias defines
            new StringVal("NAD 1927",               (int)Datum.NAD27_CONUS ),
            new StringVal("NORTEAMERICANO DE 1927", (int)Datum.NAD27_CONUS ),
            new StringVal("CLARKE1866",             (int)Datum.NAD27_CONUS ),
            new StringVal("D_NORTH_AMERICAN_1927",  (int)Datum.NAD27 ),
            new StringVal("NAD27 CONUS",            (int)Datum.NAD27 ),
            new StringVal("D_NORTH_AMERICAN_1983",  (int)Datum.NAD83_CONUS ),
            new StringVal("NAD83", (int)Datum.NAD83_CONUS ),
            new StringVal("NORTH AMERICAN DATUM 1983", (int)Datum.NAD83_CONUS ),
            new StringVal("NORTH_AMERICAN_DATUM_1983", (int)Datum.NAD83_CONUS ),
            new StringVal("NORTH AMERICAN DATUM OF 1983", (int)Datum.NAD83_CONUS ),
            new StringVal("NORTH AMERICAN 1983",    (int)Datum.NAD83_CONUS ),  // was not added for alias defines
            new StringVal("NAD 1983",               (int)Datum.NAD83_CONUS ),
            new StringVal("HPGN",                   (int)Datum.NAD83_CONUS ),
            new StringVal("D_NAD_1983_HARN_ADJ_WI_WB",(int)Datum.NAD83HARN_WIWB ),
            new StringVal("D_NORTH_AMERICAN_1983_CSRS", (int)Datum.NAD83_CSRS98_CAN ),
            new StringVal("D_NORTH_AMERICAN_1983_CSRS98", (int)Datum.NAD83_CSRS98_CAN ),  
            new StringVal("NAD83_CANADIAN_SPATIAL_REFERENCE_SYSTEM", (int)Datum.NAD83_CSRS98_CAN ),   
            new StringVal("D_NORTH_AMERICAN_1983_CSRS98", (int)Datum.NAD83_CONUS ),    
            new StringVal("D_NAD_1983_CORS96",      (int)Datum.NAD83_CORS96 ),
            new StringVal("NAD83_NATIONAL_SPATIAL_REFERENCE_SYSTEM_2007",  (int)Datum.NAD83_NSRS2007 ),
            new StringVal("NAD83_NSRS2007",         (int)Datum.NAD83_NSRS2007 ), 
            new StringVal("NAD83(NSRS2007)",        (int)Datum.NAD83_NSRS2007 ),
            new StringVal("NAD83 (NSRS2007)",       (int)Datum.NAD83_NSRS2007 ), 
            new StringVal("NAD83_NATIONAL_SPATIAL_REFERENCE_SYSTEM_2011",  (int)Datum.NAD83_2011 ),
            new StringVal("NAD83_NSRS2011",         (int)Datum.NAD83_2011 ), 
            new StringVal("NAD83(NSRS2011)",        (int)Datum.NAD83_2011 ), 
            new StringVal("NAD83 (NSRS2011)",       (int)Datum.NAD83_2011 ), 
            new StringVal("NAD83(2011)",            (int)Datum.NAD83_2011 ), 
            new StringVal("NAD83_2011",             (int)Datum.NAD83_2011 ), 
            new StringVal("NAD83(PA11)",            (int)Datum.NAD83PA11 ), 
            new StringVal("NAD83(MA11)",            (int)Datum.NAD83MA11 ), 
            new StringVal("D_NAHRWAN_1934",         (int)Datum.NAHRWAN ), 
            new StringVal("NAPARIMA_1955",          (int)Datum.NAPARIMA_1955 ), 
            new StringVal("NAPARIMA_1972",          (int)Datum.NAPARIMA_1972 ),  
            new StringVal("NAPARIMA_BWI",           (int)Datum.NAPARIMA_1972 ),   
            new StringVal("D_ISRAEL",               (int)Datum.NIV64 ), 
            new StringVal("D_NORD_SAHARA_1959",     (int)Datum.NORTH_SAHARA ), 
            new StringVal("NORTH SAHARA 1959",      (int)Datum.NORTH_SAHARA ), 
            new StringVal("IGN NORTH-SAHARA 1959",  (int)Datum.NORTH_SAHARA ), 
            new StringVal("NEW_ZEALAND_1949",       (int)Datum.GEODETIC_DATUM_49 ),
            new StringVal("NEW_ZEALAND_GD49",       (int)Datum.GEODETIC_DATUM_49 ),
            new StringVal("NZGD_2000",              (int)Datum.NZGD2000 ),
            new StringVal("NEW_ZEALAND_GEODETIC_DATUM_2000", (int)Datum.NZGD2000 ),
            new StringVal("NTF-PM",                 (int)Datum.NTF ), 
            new StringVal("NOUVELLE_TRIANGULATION_FRANCAISE_PARIS", (int)Datum.NTF_PARIS ),
            new StringVal("NTF FRANCE",             (int)Datum.NTF_PARIS ), 
            new StringVal("NTF_PARIS_MERIDIAN",     (int)Datum.NTF_PARIS ), 
            new StringVal("OCO",                    (int)Datum.OCO ),  
            new StringVal("OLD_HAWAIIAN_MEAN",      (int)Datum.OLD_HAWAIIAN ),  
            new StringVal("OLD_HAWAIIAN",           (int)Datum.OLD_HAWAIIAN ),  
            new StringVal("D_OLD_HAWAIIAN",         (int)Datum.OLD_HAWAIIAN ),  
            new StringVal("D_PALESTINE_1923",       (int)Datum.PALESTINE_1923 ),  
            new StringVal("OSGB_1936",              (int)Datum.OGB ),   // reseat as we no longer support old datum for the British National Grid defines
            new StringVal("ORDNANCE SURVEY 1936 (OSGB36)", (int)Datum.OGB ), // reseat as we no longer support old datum for the British National Grid defines  
            new StringVal("ORD. SURVEY G. BRITAIN 1936",  (int)Datum.OGB ), // reseat as we no longer support old datum for the British National Grid defines  
            new StringVal("ORD SRVY GRT BRITN",     (int)Datum.OGB ), // reseat as we no longer support old datum for the British National Grid defines  
            new StringVal("OGB",                    (int)Datum.OGB ), 
            new StringVal("OGB_A",                  (int)Datum.OGB ),  // reseat as we no longer support old datum for the British National Grid defines
            new StringVal("OGB_B",                  (int)Datum.OGB ),  // reseat as we no longer support old datum for the British National Grid defines
            new StringVal("OGB_C",                  (int)Datum.OGB ),  // reseat as we no longer support old datum for the British National Grid defines
            new StringVal("OGB_D",                  (int)Datum.OGB ),  // reseat as we no longer support old datum for the British National Grid defines
            new StringVal("OGB_M",                  (int)Datum.OGB ),  // reseat as we no longer support old datum for the British National Grid defines
            new StringVal("D_OSGB",                 (int)Datum.OGB ),  // reseat as we no longer support old datum for the British National Grid defines
            new StringVal("OGB-7",                  (int)Datum.OGB_7 ), 
            new StringVal("OSGB_1936_GRID_SHIFT",   (int)Datum.OGB_GRID_SHIFT ),
            new StringVal("DATUM_73",               (int)Datum.PORTUGUESE_1973 ),
            new StringVal("D_POSGAR94",             (int)Datum.POSGAR_94 ),  
            new StringVal("D_DEUTSCHES_HAUPTDREIECKSNETZ", (int)Datum.POTSDAM ),
            new StringVal("DEUTSCHES_HAUPTDREIECKSNETZ", (int)Datum.POTSDAM ),
            new StringVal("POTSDAM",                (int)Datum.POTSDAM ),
            new StringVal("D_DEUTSCHE_HAUPTDREIECKSNETZ", (int)Datum.POTSDAM ),
            new StringVal("DEUTSCHE_HAUPTDREIECKSNETZ", (int)Datum.POTSDAM ),
            new StringVal("D_DEUTSCHES_HAUPTDREIECKSNETZ", (int)Datum.POTSDAM_FERRO ),
            new StringVal("DEUTSCHES_HAUPTDREIECKSNETZ", (int)Datum.POTSDAM_FERRO ),
            new StringVal("POTSDAM",                (int)Datum.POTSDAM_FERRO ),
            new StringVal("D_DEUTSCHE_HAUPTDREIECKSNETZ", (int)Datum.POTSDAM_FERRO ),
            new StringVal("DEUTSCHE_HAUPTDREIECKSNETZ", (int)Datum.POTSDAM_FERRO ),
            new StringVal("POTSDAM_FERRO",          (int)Datum.POTSDAM_FERRO ),
            new StringVal("POTSDAM_1983",           (int)Datum.POTSDAM_WGS1984),
            new StringVal("D_PROVISIONAL_S_AMERICAN_1956", (int)Datum.PROVISIONAL_1956 ),
            new StringVal("PSAD56",                 (int)Datum.PROVISIONAL_1956 ), 
            new StringVal("PROVISIONAL_SOUTH_AMERICAN_1956",(int)Datum.PROVISIONAL_1956 ), 
            new StringVal("PROVISIONAL_SOUTH_AMERICAN", (int)Datum.PROVISIONAL_1956 ),
            new StringVal("PHILIPPINE_REFERENCE_SYSTEM_1992", (int)Datum.PRS92 ),  
            new StringVal("PULKOVO",                (int)Datum.PULKOVO_1942 ),  
            new StringVal("PULKOVO_1942",           (int)Datum.PULKOVO_1942 ),  
            new StringVal("PULKOVO 1942",           (int)Datum.PULKOVO_1942 ), // Missing alias defines
            new StringVal("S-42",                   (int)Datum.PULKOVO_1942 ),  
            new StringVal("PULK42",                 (int)Datum.PULKOVO_1942 ), 
            new StringVal("QATAR_1974",             (int)Datum.QATAR_1974 ),  
            new StringVal("QATAR_NATIONAL_DATUM_1995", (int)Datum.QND ),  
            new StringVal("RESEAU_GEODESIQUE_FRANCAIS_1993", (int)Datum.RGF93 ),
            new StringVal("D_RGF-93",               (int)Datum.RGF93 ),
            new StringVal("D_RGF_1993",             (int)Datum.RGF93 ),
            new StringVal("RGF93",                  (int)Datum.RGF93 ),
            new StringVal("RESEAU_GEODESIQUE_FRANCAIS_GUYANE_1995", (int)Datum.RGFG95 ),
            new StringVal("RESEAU_GEODESIQUE_DE_NOUVELLE_CALEDONIE_91_93", (int)Datum.RGNC91_93 ),
            new StringVal("RESEAU_GEODESIQUE_DE_LA_REUNION_1992", (int)Datum.RRAF1992 ),
            new StringVal("ST_PIERRE_ET_MIQUELON_2006", (int)Datum.RGSPM06 ),
            new StringVal("MONTE_MARIO",            (int)Datum.ROME_1940 ),
            new StringVal("ROME 1940",              (int)Datum.ROME_1940 ),
            new StringVal("MONTE_MARIO",            (int)Datum.ROME_1940_ROME ),
            new StringVal("ROME 1940",              (int)Datum.ROME_1940_ROME ),
            new StringVal("MONTE_MARIO_ROME",       (int)Datum.ROME_1940_ROME ),
            new StringVal("ROME 1940 (ROME)",       (int)Datum.ROME_1940_ROME ),
            new StringVal("STOCKHOLM_1938",         (int)Datum.RT38 ),  
            new StringVal("RT38",                   (int)Datum.RT38 ),  
            new StringVal("STOCKHOLM_1938_STOCKHOLM",  (int)Datum.RT38_2_5_GON_W ),  
            new StringVal("RT38_STOCKHOLM",         (int)Datum.RT38_2_5_GON_W ),  
            new StringVal("RT90",                   (int)Datum.RT90 ),  
            new StringVal("RT_90",                  (int)Datum.RT90 ),  
            new StringVal("RT_1990",                (int)Datum.RT90 ),  
            new StringVal("RIKETS_KOORDINATSYSTEM_1990",(int)Datum.RT90 ),  
            new StringVal("D_S_JTSK",               (int)Datum.S_JTSK ),  
            new StringVal("SISTEMA_DE_REFERENCIA_GEOCENTRICO_PARA_AMERICA_DEL_SUR_2000",  (int)Datum.SIRGAS95 ),
            new StringVal("SISTEMA_DE_REFERENCIA_GEOCENTRICO_PARA_AMERICA_DEL_SUR_1995", (int)Datum.SIRGAS95 ),
            new StringVal("MARCO_GEOCENTRICO_NACIONAL_DE_REFERENCIA", (int)Datum.SIRGAS95 ),
            new StringVal("SIRGAS_2000",            (int)Datum.SIRGAS95 ), 
            new StringVal("NOT_SPECIFIED_BASED_ON_INTERNATIONAL_1924_AUTHALIC_SPHERE", (int)Datum.SPHERE_INTERNATIONAL_1924_AUTHALIC ),
            new StringVal("SOUTH_AMERICAN_1969",    (int)Datum.SA_1969 ),  
            new StringVal("SOUTH AMERICAN 1969",    (int)Datum.SA_1969 ),  
            new StringVal("D_SOUTH_AMERICAN_1969",  (int)Datum.SA_1969 ),  
            new StringVal("D_SWEREF99",             (int)Datum.SWEDEN_REFERENCE ),
            new StringVal("TANANARIVE_1925",        (int)Datum.TANANARIVE_1925 ),  
            new StringVal("TANANARIVE_1925",        (int)Datum.TANANARIVE_RGM04 ),
            new StringVal("TANANARIVE_1925_PARIS",  (int)Datum.TANANARIVE_RGM04 ),
            new StringVal("TETE",                   (int)Datum.TETE ),   
            new StringVal("TIMBALAI_1948",          (int)Datum.TIMBALAI_1948 ),  
            new StringVal("TRINIDAD_1903",          (int)Datum.TRINIDAD_TOBAGO_1903 ),  
            new StringVal("TAIWAN DATUM 1967",      (int)Datum.TWD67_97TWN ),   
            new StringVal("VIETNAM_2000",           (int)Datum.VIETNAM_2000 ),   
            new StringVal("WGS72",                  (int)Datum.WGS72 ),
            new StringVal("WGS_72",                 (int)Datum.WGS72 ),
            new StringVal("WGS 72",                 (int)Datum.WGS72 ),
            new StringVal("WGS1972",                (int)Datum.WGS72 ),
            new StringVal("WGS_1972",               (int)Datum.WGS72 ),
            new StringVal("WGS-72",                 (int)Datum.WGS72 ),
            new StringVal("W72",                    (int)Datum.WGS72 ),
            new StringVal("WGS84",                  (int)Datum.WGS84 ),
            new StringVal("WGS_84",                 (int)Datum.WGS84 ),
            new StringVal("WGS 84",                 (int)Datum.WGS84 ),
            new StringVal("WGS1984",                (int)Datum.WGS84 ),
            new StringVal("WGS_1984",               (int)Datum.WGS84 ),
            new StringVal("WGS-84",                 (int)Datum.WGS84 ),
            new StringVal("W84",                    (int)Datum.WGS84 ),
            new StringVal("WORLD_GEODETIC_SYSTEM_1984", (int)Datum.WGS84 ),
            new StringVal("SPHERE_ARC_INFO",        (int)Datum.WGS84 ),
            new StringVal("GRS_1980",               (int)Datum.WGS84 ),
            new StringVal("D_ITRF_1997",            (int)Datum.WGS84 ),
            new StringVal("D_ITRF_2005",            (int)Datum.WGS84 ),
            new StringVal("D_GDBD_2009",            (int)Datum.WGS84 ),
            new StringVal("D_WI_BURNETT",           (int)Datum.WISCONSIN_BURNETT ),
            new StringVal("D_WI_CHIPPEWA",          (int)Datum.WISCONSIN_CHIPPEWA ),
            new StringVal("D_WI_DOUGLAS",           (int)Datum.WISCONSIN_DOUGLAS ),
            new StringVal("D_WI_MARATHON",          (int)Datum.WISCONSIN_MARATHON ),
            new StringVal("D_WI_SHEBOYGAN",         (int)Datum.WISCONSIN_SHEBOYGAN ),
            new StringVal("D_WI_TAYLOR",            (int)Datum.WISCONSIN_TAYLOR ),
            new StringVal("D_NAD_1983_HARN_ADJ_WI_TA",(int)Datum.WISCONSIN_TAYLOR ),
            new StringVal("XIAN 1980",              (int)Datum.XIAN_1980 ),
            new StringVal("INTERPLANETARY_MARS_2000", (int)Datum.MARS2000),
            new StringVal("INTERPLANETARY,_MARS_2001", (int)Datum.MARS2000),          // Proposed GWKT string, not actual GWKT.
            new StringVal("MARS2001", (int)Datum.MARS2000),          // Short name for the above proposed OpenGIS string
            new StringVal("D_MARS",                (int)Datum.MARS_2015)
     
        };

        // alternate datum table based on the DMA transformation file

        static StringVal[] mDatumNameTableDMA =
        {   
            new StringVal("ADI",    (int)Datum.ADINDAN  ),        
            new StringVal("AIN-A",  (int)Datum.AIN_EL_ABD_1970_BAHRAIN ),        
            new StringVal("AIN-B",  (int)Datum.AIN_EL_ABD_1970 ),        
            new StringVal("ARF",    (int)Datum.ARC_1950   ),        
            new StringVal("ARF-M",  (int)Datum.ARC_1950   ),        
            new StringVal("ARS",    (int)Datum.ARC_1960   ),        
            new StringVal("ATF",    (int)Datum.ATF        ),        
            new StringVal("SHB",    (int)Datum.ASTRO_DOS_71_4 ),        
            new StringVal("ASQ",    (int)Datum.ASTRO_CHATHAM_ISLAND_1971 ),        
            new StringVal("AUA",    (int)Datum.AGD66 ),   
            new StringVal("AUG",    (int)Datum.AGD84 ),         
            new StringVal("BOO",    (int)Datum.BOGOTA ),         
            new StringVal("BUR",    (int)Datum.BURKINA_FASSO ),         
            new StringVal("CAZ",    (int)Datum.CARTHAGE           ),                                   
            new StringVal("CAI",    (int)Datum.CAMPO_INCHAUSPE    ),         
            new StringVal("CAP",    (int)Datum.CAPE_DATUM_1880    ),   
            new StringVal("CGE",    (int)Datum.CGE        ),         
            new StringVal("COA",    (int)Datum.CORREGO_ALEGRE     ),        
            new StringVal("EAS",    (int)Datum.EASTER_ISLAND_1967 ),             
            new StringVal("EUR",    (int)Datum.EUR_M  ),     
            new StringVal("EUR-M",  (int)Datum.EUR_M  ),  
            new StringVal("EUR-7",  (int)Datum.EUR_M  ),    
            new StringVal("EUR-K",  (int)Datum.EUR_K  ),  
            new StringVal("EUR-B",  (int)Datum.EUR_B  ),   
            new StringVal("EUR-C",  (int)Datum.EUR_C  ),   
            new StringVal("EUR-D",  (int)Datum.EUR_D  ),   
            new StringVal("EUR-I",  (int)Datum.EUR_I  ),    
            new StringVal("EUR-J",  (int)Datum.EUR_J  ),   
            new StringVal("EUS",    (int)Datum.EUR_EUD79     ),         
            new StringVal("GDS",    (int)Datum.GDA94  ),   
            new StringVal("GEO",    (int)Datum.GEODETIC_DATUM_49 ),   
            new StringVal("GUA",    (int)Datum.GUAM_1963 ),   
            new StringVal("DOB",    (int)Datum.DOS_1968 ),   
            new StringVal("HEN",    (int)Datum.HENRIETA_ISLAND   ),   
            new StringVal("HER",    (int)Datum.HERAT_NORTH  ),   
            new StringVal("HJO",    (int)Datum.HJORSEY_1955 ),   
            new StringVal("HKD",    (int)Datum.HONG_KONG_1980),   
            new StringVal("HTN",    (int)Datum.HU_TZU_SHAN ),   
            new StringVal("INF-A",  (int)Datum.INDIA_1962 ),   
            new StringVal("ING-A",  (int)Datum.INDIA_1960 ),   
            new StringVal("ING-B",  (int)Datum.INDIA_1960 ),   
            new StringVal("INH-A",  (int)Datum.INDIA_1916 ),   
            new StringVal("INH-A1", (int)Datum.INDIA_1916 ),   
            new StringVal("IND",    (int)Datum.INDIA_1975 ),    
            new StringVal("IND-B",  (int)Datum.INDIA_1975_THAILAND),   
            new StringVal("IND-I",  (int)Datum.INDIA_NEPAL),    
            new StringVal("IDN",    (int)Datum.IDN95        ),  
            new StringVal("IRL",    (int)Datum.IRELAND_1965 ),    
            new StringVal("IST",    (int)Datum.IST          ),  
            new StringVal("KEA",    (int)Datum.KERTAU_RSO   ),  
            new StringVal("KGS",    (int)Datum.KGS          ),  
            new StringVal("LEH",    (int)Datum.LEIGON       ), 
            new StringVal("LUZ",    (int)Datum.LUZON_1911   ),  
            new StringVal("MER",    (int)Datum.MERCHICH     ), 
            new StringVal("MIN-A",  (int)Datum.MINNA        ),  
            new StringVal("MIN-B",  (int)Datum.MINNA_NIGERIA ),  
            new StringVal("MPO",    (int)Datum.MP021        ), 
            new StringVal("NAH",    (int)Datum.NAHRWAN ),       
            new StringVal("NAP",    (int)Datum.NAPARIMA_1972 ),    
            new StringVal("NAS-D",  (int)Datum.NAD27_ALASKA),         
            new StringVal("NAS-N",  (int)Datum.NAD27_CANADA ),         
            new StringVal("NAS-F",  (int)Datum.NAD27_CANADA ),         
            new StringVal("NAS-H",  (int)Datum.NAD27_CANADA ),         
            new StringVal("NAS-E",  (int)Datum.NAD27_CANADA ),         
            new StringVal("NAS-I",  (int)Datum.NAD27_CANADA ),         
            new StringVal("NAS-J",  (int)Datum.NAD27_CANADA ),         
            new StringVal("NAS-V",  (int)Datum.NAD27_ALEUTIAN ),         
            new StringVal("NAS-W",  (int)Datum.NAD27_ALEUTIAN_WEST ),   
            new StringVal("NAS-Q",  (int)Datum.NAD27_BAHAMAS ),         
            new StringVal("NAS-N",  (int)Datum.NAD27_CENTRAL ),         
            new StringVal("NAS-O",  (int)Datum.NAD27_CANAL ),         
            new StringVal("NAS-P",  (int)Datum.NAD27_CARIBBEAN ),         
            new StringVal("NAS-C",  (int)Datum.NAD27 ),          
            new StringVal("NAS-A",  (int)Datum.NAD27 ),     
            new StringVal("NAS-M",  (int)Datum.NAD27 ),        
            new StringVal("NAS-B",  (int)Datum.NAD27 ),            
            new StringVal("NAS-T",  (int)Datum.NAD27_CUBA ),       
            new StringVal("NAS",    (int)Datum.NAD27_CONUS ),        
            new StringVal("NAS-U",  (int)Datum.NAD27_GREENLAND ),  
            new StringVal("NAS-L",  (int)Datum.NAD27_MEXICO ),  
            new StringVal("NAS-R",  (int)Datum.NAD27_SAN_SALVADOR),  
            new StringVal("NAR",    (int)Datum.NAD83_CONUS ),  
            new StringVal("NAR-C",  (int)Datum.NAD83_CONUS ),  
            new StringVal("NSD",    (int)Datum.NORTH_SAHARA),  
            new StringVal("NSD",    (int)Datum.NOT_SPECIFIED_BASED_ON_CLARKE_1866_SPHERE),           
            new StringVal("OEG",    (int)Datum.EGYPT_1907),      
            new StringVal("OHA-M",  (int)Datum.OLD_HAWAIIAN),     
            new StringVal("OHA",    (int)Datum.OLD_HAWAIIAN),     
            new StringVal("FAH",    (int)Datum.OMAN),     
            new StringVal("OGB",    (int)Datum.OGB ),     
            new StringVal("OGB-7",  (int)Datum.OGB_7 ),     
            new StringVal("OGB-M",  (int)Datum.OGB ),     
            new StringVal("PLN",    (int)Datum.PICO_DE_LAS_NIEVES),     
            new StringVal("PTN",    (int)Datum.PITCAIRN_1967    ),     
            new StringVal("PRP-M",  (int)Datum.PROVISIONAL_1956  ),    
            new StringVal("PRP",    (int)Datum.PROVISIONAL_1956  ),    
            new StringVal("HIT",    (int)Datum.QATAR_NATIONAL  ),    
            new StringVal("PUR",    (int)Datum.PUERTO_RICO_1927  ),       
            new StringVal("PUK",    (int)Datum.PULKOVO_1942  ),       
            new StringVal("QAT",    (int)Datum.QND  ),    
            new StringVal("QUO",    (int)Datum.QUO        ),   
            new StringVal("REU",    (int)Datum.REUNION ),     
            new StringVal("MOD",    (int)Datum.ROME_1940 ),       
            new StringVal("SPK-E",  (int)Datum.S_K_1942_E ),      
            new StringVal("SPK-C",  (int)Datum.S_K_1942_C ),      
            new StringVal("SPK-F",  (int)Datum.S_K_1942_F ),      
            new StringVal("SPK-A",  (int)Datum.S_K_1942_A ),      
            new StringVal("SPK-D",  (int)Datum.S_K_1942_D ),      
            new StringVal("SPK-B",  (int)Datum.S_K_1942_B ),      
            new StringVal("SPK-G",  (int)Datum.S_K_1942_G ),      
            new StringVal("SAO",    (int)Datum.S_NST ),       
            new StringVal("SCK",    (int)Datum.SANTA_BRAZ ),       
            new StringVal("SIR",    (int)Datum.SIRGAS95 ),      
            new StringVal("CCD",    (int)Datum.S_JTSK ),      
            new StringVal("SAN-M",  (int)Datum.SA_1969 ),      
            new StringVal("SAN",    (int)Datum.SA_1969 ),      
            new StringVal("SAN-C",  (int)Datum.SA_1969_87 ),      
            new StringVal("TAN",    (int)Datum.TANANARIVE_1925),      
            new StringVal("TIL",    (int)Datum.TIMBALAI_1948 ),      
            new StringVal("TOY-M",  (int)Datum.TOKYO ),        
            new StringVal("TOY",    (int)Datum.TOKYO ),        
            new StringVal("WGC",    (int)Datum.WGS72),    
            new StringVal("W72",    (int)Datum.WGS72),    
            new StringVal("NAR",    (int)Datum.WGS84),    
            new StringVal("WGE",    (int)Datum.WGS84),    
            new StringVal("WGD",    (int)Datum.WGS84),    
            new StringVal("W84",    (int)Datum.WGS84),     
            new StringVal("WE",     (int)Datum.WGS84),      
            new StringVal("YAC",    (int)Datum.YACARE_URUGUAY ),       
            new StringVal("ZAN",    (int)Datum.ZANDERIJ )     
        };



        //////////////////////////////////////////////////////////////////////////
        // Table of units names used in .prj file, and the corresponding unit 
        // constants
        // Accessed via GetTableValue in GetPrjUnit
        //////////////////////////////////////////////////////////////////////////

        static StringVal[] mUnitNameTable =
        {
            new StringVal("DD",      (int)Unit.ARC_DEGREES  ),
            new StringVal("DECIMAL DEGREES",   (int)Unit.ARC_DEGREES  ),
            new StringVal("DECIMAL DEGREE",    (int)Unit.ARC_DEGREES  ),
            new StringVal("DEGREES",   (int)Unit.ARC_DEGREES  ),
            new StringVal("DEGREE",    (int)Unit.ARC_DEGREES  ),
            new StringVal("DEG",       (int)Unit.ARC_DEGREES  ),
            new StringVal("DS",        (int)Unit.ARC_SECONDS  ),
            new StringVal("SECONDS",   (int)Unit.ARC_SECONDS  ),
            new StringVal("FEET",      (int)Unit.FEET  ),
            new StringVal("FOOT_US",   (int)Unit.FEET  ),
            new StringVal("FOOT",      (int)Unit.FEET  ),
            new StringVal("FT",        (int)Unit.FEET  ),
            new StringVal("U.S. FOOT", (int)Unit.FEET  ),
            new StringVal("US_SURVEY_FEET", (int)Unit.FEET  ),
            new StringVal("US SURVEY FEET", (int)Unit.FEET  ),
            new StringVal("US_SURVEY_FOOT", (int)Unit.FEET  ),
            new StringVal("US SURVEY FOOT", (int)Unit.FEET  ),
            new StringVal("SURVEY FT", (int)Unit.FEET  ),
            new StringVal("USSURVEYFOOT",  (int)Unit.FEET  ),
            new StringVal("INTERNATIONAL FEET", (int)Unit.FEET_INTL  ),
            new StringVal("INTERNATIONAL_FEET", (int)Unit.FEET_INTL  ),
            new StringVal("FOOT (INTERNATIONAL)", (int)Unit.FEET_INTL  ),
            new StringVal("3.2808400000", (int)Unit.FEET_INTL  ),
            new StringVal("3.280839895013123", (int)Unit.FEET_INTL  ),
            new StringVal("FOOT_INTNL",(int)Unit.FEET_INTL ),
            new StringVal("RADIAN",    (int)Unit.RADIANS ),
            new StringVal("RADIANS",   (int)Unit.RADIANS ),
            new StringVal("GRAD",      (int)Unit.GRAD ),
            new StringVal("GRADIANS",  (int)Unit.GRAD ),
            new StringVal("METERS",    (int)Unit.METERS  ),
            new StringVal("METER",     (int)Unit.METERS  ),
            new StringVal("M",         (int)Unit.METERS  ),
            new StringVal("MT",        (int)Unit.METERS  ),
            new StringVal("MILES",     (int)Unit.STATUTE_MILES ),
            new StringVal("MILE",      (int)Unit.STATUTE_MILES ),
            new StringVal("NAUTICAL MILE",  (int)Unit.NAUTICAL_MILES ),
            new StringVal("NM",        (int)Unit.NAUTICAL_MILES ),
            new StringVal("NAUTICAL MILES",  (int)Unit.NAUTICAL_MILES ),
            new StringVal("NAUTICAL_MILES",  (int)Unit.NAUTICAL_MILES ),
            new StringVal("YARDS",     (int)Unit.YARDS ), 
            new StringVal("YARD",      (int)Unit.YARDS ), 
            new StringVal("YDS",       (int)Unit.YARDS ), 
            new StringVal("YD",        (int)Unit.YARDS ),
            new StringVal("BRITISH YARD (SEARS 1922)",  (int)Unit.YARDS ),
            new StringVal("INDIAN_YARD",(int)Unit.INDIAN_YARD ),
            new StringVal("CLARKE'S FOOT",  (int)Unit.CLARKES_FOOT ), 
            new StringVal("INCHES",    (int)Unit.INCHES ),
            new StringVal("INCH",      (int)Unit.INCHES ),
            new StringVal("LINK",      (int)Unit.LINK ),
            new StringVal("CLARKE'S LINK",     (int)Unit.CLARKES_LINK    ), 
            new StringVal("LINK_CLARKE",(int)Unit.CLARKES_LINK ), 
            new StringVal("CAPE FOOT", (int)Unit.CAPE_FOOT  ), // Not DXF source or target format code
            new StringVal("CENTIMETERS",    (int)Unit.CM  ),
            new StringVal("CENTIMETER", (int)Unit.CM ),
            new StringVal("MILLIMETERS",    (int)Unit.MM  ),
            new StringVal("MILLIMETER", (int)Unit.MM ),
            new StringVal("KILOMETERS",     (int)Unit.KM  ),
            new StringVal("KILOMETER",  (int)Unit.KM  ),
            new StringVal("KM",         (int)Unit.KM  ),
            new StringVal("KILOMETRES", (int)Unit.KM  ),
            new StringVal("CHAINS (BENOIT)", (int)Unit.CHAINS_BENOIT ),
            new StringVal("CHAINS (SEARS)", (int)Unit.CHAINS_SEARS ),
            new StringVal("CHAINS",     (int)Unit.CHAINS_SEARS ),
            new StringVal("BRITISH CHAIN (SEARS 1922 TRUNCATED)", (int)Unit.BRITISH_CHAIN_SEARS_1922_TRUNCATED ), // US Gov list as CHAINS_SEARS
            new StringVal("GERMAN LEGAL METRE", (int)Unit.GERMAN_LEGAL_METRE),
            new StringVal("GERMAN LEGAL METER", (int)Unit.GERMAN_LEGAL_METRE),
            new StringVal("GOLD COAST FEET", (int)Unit.FEET ),
            new StringVal("CLARKE YARD", (int)Unit.YARDS ), // not supported in BDX
            new StringVal("SEARS YARD", (int)Unit.YARDS),  // not supported in BDX
            new StringVal("SEARS FEET", (int)Unit.FEET)    // not supported in BDX
        };

        /// <summary>
        /// Maps elevation unit names to ElevUnits values. In this class only
        /// SaveProjectionToPRJStringList reads it, to write the Zunits line. Because the reverse
        /// lookup takes the first entry holding a value, Feet is written as FEET and Meters as
        /// METER, never as FOOT_US or UNIT_METERS. The parsers here have no branch for a Zunits
        /// name, so a Zunits line that is read back has no effect on the parsed projection, datum
        /// or unit.
        /// </summary>
        static StringVal[] mElevUnitsNameTable =
        {
            new StringVal("CENTIMETER", (int)ElevUnits.Centimeters ),
            new StringVal("DECIMETER",  (int)ElevUnits.Decimeters ),
            new StringVal("MILLIMETER", (int)ElevUnits.Millimeters ),
            new StringVal("FEET",       (int)ElevUnits.Feet ),
            new StringVal("FOOT_US",    (int)ElevUnits.Feet ),
            new StringVal("UNIT_FEET",    (int)ElevUnits.Feet ),
            new StringVal("U.S. FOOT",  (int)ElevUnits.Feet),
            new StringVal("METER",      (int)ElevUnits.Meters ),
            new StringVal("UNIT_METERS",      (int)ElevUnits.Meters )
        };


        ////////////////////////////////////////////////////////////////////////
        // Table of projection attribute names used in .prj file, and the 
        // corresponding attribute constants
        // Accessed via GetTableValue in GetPrjProjAttr
        ////////////////////////////////////////////////////////////////////////

        static StringVal[] mAttrNameTable =
        {
            // Longitude of the projection's center
            new StringVal("LONGITUDE OF CENTER OF PROJECTION", (int)ProjAttr.CENTRAL_MERIDIAN  ),
            new StringVal("LONGITUDE_OF_PROJECTION_CENTER", (int)ProjAttr.CENTRAL_MERIDIAN  ),
            new StringVal("LONGITUDE OF THE PROJECTION'S CENTER", (int)ProjAttr.CENTRAL_MERIDIAN  ),
            new StringVal("LONGITUDE OF CENTER",  (int)ProjAttr.CENTRAL_MERIDIAN  ),
            new StringVal("LONGITUDE OF ORIGIN",  (int)ProjAttr.CENTRAL_MERIDIAN  ),
            // Latitude of the projection's center
            new StringVal("LATITUDE OF CENTER OF PROJECTION", (int)ProjAttr.CENTRAL_PARALLEL ),
            new StringVal("LATITUDE_OF_PROJECTION_CENTER", (int)ProjAttr.CENTRAL_PARALLEL ),
            new StringVal("LATITUDE  OF THE PROJECTION'S CENTER", (int)ProjAttr.CENTRAL_PARALLEL ),                // space after LATITUDE intentional, forgives
            new StringVal("LATITUDE OF THE PROJECTION'S CENTER", (int)ProjAttr.CENTRAL_PARALLEL ),
            new StringVal("LATITUDE OF CENTER", (int)ProjAttr.CENTRAL_PARALLEL ),
            new StringVal("CENTRAL PARALLEL",  (int)ProjAttr.CENTRAL_PARALLEL ),
            new StringVal("CENTRAL_PARALLEL",  (int)ProjAttr.CENTRAL_PARALLEL ),
            // Longitude of central meridian  
            new StringVal("CENTRAL MERIDIAN", (int)ProjAttr.CENTRAL_MERIDIAN_2 ),                      
            new StringVal("LONGITUDE OF CENTRAL MERIDIAN", (int)ProjAttr.CENTRAL_MERIDIAN_2 ),                      
            new StringVal("LONGITUDE OF THE CENTRAL MERIDIAN", (int)ProjAttr.CENTRAL_MERIDIAN_2 ),    
            // Scale factor, typically at CM of UTM or Transverse, or on central parallel for Lambert


            new StringVal("SCALE FACTOR AT CENTRAL MERIDIAN", (int)ProjAttr.CENTRAL_SCALE ),
            new StringVal("CMSF",  (int)ProjAttr.CENTRAL_SCALE ),
            new StringVal("CENTRAL MERIDIAN SCALE FACTOR",  (int)ProjAttr.CENTRAL_SCALE ),

            new StringVal("FALSE EASTING (METERS)",(int)ProjAttr.FALSE_EASTING ),
            new StringVal("FALSE EASTING",      (int)ProjAttr.FALSE_EASTING ),
            new StringVal("FALSE_EASTING",      (int)ProjAttr.FALSE_EASTING),      
            new StringVal("FALSE NORTHING (METERS)",(int)ProjAttr.FALSE_NORTHING ),
            new StringVal("FALSE NORTHING",     (int)ProjAttr.FALSE_NORTHING),
            new StringVal("FALSE_NORTHING",     (int)ProjAttr.FALSE_NORTHING),
            new StringVal("1ST STANDARD PARALLEL", (int)ProjAttr.FIRST_STANDARD_PARALLEL ),
            new StringVal("STANDARD PARALLEL 1", (int)ProjAttr.FIRST_STANDARD_PARALLEL ),

            new StringVal("LATITUDE OF THE ORIGIN", (int)ProjAttr.ORIGIN_PARALLEL ),
            new StringVal("LATITUDE OF PROJECTION'S ORIGIN", (int)ProjAttr.ORIGIN_PARALLEL ),
            new StringVal("LATITUDE OF ORIGIN", (int)ProjAttr.ORIGIN_PARALLEL ),
            new StringVal("ORIGIN PARALLEL", (int)ProjAttr.ORIGIN_PARALLEL ),
            new StringVal("ORIGIN_PARALLEL", (int)ProjAttr.ORIGIN_PARALLEL ),

            new StringVal("2ND STANDARD PARALLEL", (int)ProjAttr.SECOND_STANDARD_PARALLEL ),
            new StringVal("STANDARD PARALLEL 2", (int)ProjAttr.SECOND_STANDARD_PARALLEL ),

            new StringVal("RADIUS OF THE SPHERE OF REFERENCE", (int)ProjAttr.EQUIV_SPHERE_RADIUS ),
            new StringVal("RADIUS OF THE REFERENCE SPHERE", (int)ProjAttr.EQUIV_SPHERE_RADIUS ),

            // Added following for .mpj support
            new StringVal("LATITUDE OF THE STANDARD PARALLEL", (int)ProjAttr.STANDARD_PARALLEL_1 ),
            new StringVal("LATITUDE OF STANDARD PARALLEL", (int)ProjAttr.STANDARD_PARALLEL_1 ),


            new StringVal("ZONE", (int)ProjAttr.ZONE ),
            new StringVal("STATE_PLANE_ZONE", (int)ProjAttr.ZONE ),
            new StringVal("SPCS_ZONE_IDENTIFIER", (int)ProjAttr.ZONE ), // Don't need on read
            new StringVal("UTM_ZONE_NUMBER", (int)ProjAttr.ZONE ), // Don't need on read
            new StringVal("FIPSZONE", (int)ProjAttr.ZONE ), // Don't need on read
            new StringVal("LATITUDE OF TRUE SCALE", (int)ProjAttr.TRUE_SCALE_LAT ),     // this is from dmaformats.pdf eppsg code 1025
          

            new StringVal("AZIMUTH AT THE PROJECTION'S CENTER", (int)ProjAttr.AZIMUTH ),
            new StringVal("SCALE FACTOR AT THE PROJECTION'S CENTER", (int)ProjAttr.CENTER_SCALE ),
            new StringVal("SCALE FACTOR", (int)ProjAttr.CENTER_SCALE ), 
            new StringVal("AZIMUTH_POINT", (int)ProjAttr.AZIMUTH_POINT ),
            new StringVal("AZIMUTH POINT", (int)ProjAttr.AZIMUTH_POINT ),

            new StringVal("HEIGHT", (int)ProjAttr.FOV),     
            new StringVal("AZIMUTH", (int)ProjAttr.AZIMUTH),

            new StringVal("LONGITUDE_POLE", (int)ProjAttr.STRAIGHT_VERTICAL_LONGITUDE_FROM_POLE), 
            new StringVal("STRAIGHT_VERTICAL_LONGITUDE_FROM_POLE", (int)ProjAttr.STRAIGHT_VERTICAL_LONGITUDE_FROM_POLE ), 

            new StringVal("STATE PLANE SCALE FACTOR", (int)ProjAttr.STATE_PLANE_SCALE_FACTOR ),

            new StringVal("STATE PLANE EXTRA FALSE EASTING", (int)ProjAttr.STATE_PLANE_EXTRA_FALSE_EASTING),       
            new StringVal("STATE PLANE EXTRA FALSE NORTHING", (int)ProjAttr.STATE_PLANE_EXTRA_FALSE_NORTHING),  
            new StringVal("STATE PLANE SCALE CENTER EASTING", (int)ProjAttr.STATE_PLANE_SCALE_CENTER_EASTING),        
            new StringVal("STATE PLANE SCALE CENTER NORTHING", (int)ProjAttr.STATE_PLANE_SCALE_CENTER_NORTHING),  

            new StringVal("SKEW GRID ANGLE",    (int)ProjAttr.ANGLE_FROM_RECTIFIED_TO_SKEW_GRID ),
            new StringVal("LATITUDE1",      (int)ProjAttr.LATITUDE1 ), 
            new StringVal("LATITUDE2",      (int)ProjAttr.LATITUDE2 ), 
            new StringVal("LONGITUDE1",     (int)ProjAttr.LONGITUDE1 ), 
            new StringVal("LONGITUDE2",     (int)ProjAttr.LONGITUDE2 ),
            new StringVal("XY_PLANE_ROTATION", (int)ProjAttr.ANTIMERIDIAN),
            new StringVal("AUXILIARY_SPHERE_TYPE", (int)ProjAttr.AUXILIARY_SPHERE),
            new StringVal("HORZ OFFSET",    (int)ProjAttr.HORZ_OFFSET ),
            new StringVal("HORZ OFFSET (INCHES)", (int)ProjAttr.HORZ_OFFSET ),
            new StringVal("HORZ OFFSET TYPE (0 - LEFT, 1 - RIGHT, 2 - CENTER)", (int)ProjAttr.HORZ_OFFSET_TYPE ),
            new StringVal("HORZ OFFSET VALUE TYPE (0 - INCHES, 1 - % WIDTH, 2 - DEG LON)", (int)ProjAttr.HORZ_OFFSET_VALUE_TYPE ),
            new StringVal("VERT OFFSET",    (int)ProjAttr.VERT_OFFSET ),
            new StringVal("VERT OFFSET (INCHES)", (int)ProjAttr.VERT_OFFSET ),
            new StringVal("VERT OFFSET TYPE (0 - TOP, 1 - BOTTOM, 2 - CENTER)", (int)ProjAttr.VERT_OFFSET_TYPE ),
            new StringVal("VERT OFFSET VALUE TYPE (0 - INCHES, 1 - % WIDTH, 2 - DEG LAT)", (int)ProjAttr.VERT_OFFSET_VALUE_TYPE ),
            new StringVal("SIZE VALUE",     (int)ProjAttr.SIZE_VALUE ),
            new StringVal("SIZE VALUE TYPE (0 - % WIDTH, 1 - % HEIGHT, 2 - PIXEL)", (int)ProjAttr.SIZE_VALUE_TYPE ),
            new StringVal("ALWAYS ON TOP",  (int)ProjAttr.ALWAYS_ON_TOP ),
            new StringVal("SHRINK TO FIT",  (int)ProjAttr.SHRINK_TO_FIT )

        };

        /// <summary>
        /// Reads only the header lines of a .prj text and leaves the Parameters block alone;
        /// GetProjectionFromPRJString parses that afterwards. Pairs are handled in the order they
        /// appear, so when a name repeats the later line wins. The result is true only when
        /// projection, datum and unit all resolved. The outputs, and any ZONE entries appended to
        /// aProjAttrValues, stay set even when it returns false, so a caller that ignores the
        /// result still sees partial values. The list is appended to and never cleared.
        /// </summary>
        public static bool GetProjParamsFromPRJString(string aProjStr, ref ProjSys aProjSys, ref Datum aDatum,
            ref Unit aUnit, Projection.ProjAttrValList aProjAttrValues)
        {
            // GetPRJStringAttrValues drops lines without a space, so the bare Parameters line
            // never reaches the loop. Names arrive upper-cased, which is why the comparisons below
            // use upper-case literals.
            AttrValueList attrValues = GetPRJStringAttrValues(GetPRJStringLines(aProjStr));
            // Resetting the three ref outputs first keeps a caller's earlier values out of the
            // result when the text has no matching line.
            aProjSys = ProjSys.UNKNOWN;
            aDatum = Datum.UNKNOWN;
            aUnit = Unit.UNKNOWN;
            foreach (AttrValue attrValue in attrValues)
            {
                // The name is upper-case by construction. The value is the remainder of the line
                // as TrimAndCaseString left it.
                string name = attrValue.Name;
                string value = attrValue.Value;
                if (name == "PROJECTION")
                {
                    // GetProjTypeFromName upper-cases the value and allows substring matches, so a
                    // decorated value can still resolve. For example, 'UTM (NORTH)' matches no key
                    // exactly, and in the substring pass the first key it contains is UTM.
                    aProjSys = GetProjTypeFromName(value);
                }
                else if (name == "DATUM")
                {
                    // A DATUM value that matches no key sets the datum back to UNKNOWN, even if an
                    // earlier SPHEROID line had filled it, because GetDatumFromName returns
                    // UNKNOWN on a miss.
                    aDatum = GetDatumFromName(value);
                }
                else if (name == "SPHEROID" && Datum.UNKNOWN == aDatum)
                {
                    // A SPHEROID line is consulted only while no datum is known. It therefore
                    // fills in the datum when there is no DATUM line or when it follows a failed
                    // one, and it is ignored after a successful DATUM line. The value goes
                    // straight to GetTableValue without ToUpper, unlike the DATUM branch, so the
                    // match is case-sensitive on whatever case the value arrives in. datumVal is
                    // read only after a successful lookup, so its starting 0 never becomes a
                    // datum.
                    int datumVal = 0;
                    if (GetTableValue(value, ref datumVal, mDatumNameTable, true))
                        aDatum = (Datum)datumVal;
                }
                else if (name == "UNITS")
                {
                    // Units bypass GetUnitFromName. Only mUnitNameTable is searched,
                    // case-sensitively, and the ProjectionUtils name comparison used there is not
                    // tried. A miss leaves aUnit as it was rather than resetting it, so an earlier
                    // successful UNITS line survives a later unknown one.
                    int unitVal = 0;
                    if (GetTableValue(value, ref unitVal, mUnitNameTable, true))
                        aUnit = (Unit)unitVal;
                }
                else if (name == "ZONE")
                {
                    // The zone is stored as a ZONE attribute so that it travels with the parameter
                    // values into Projection.CreateProjection. Each ZONE line appends a further
                    // entry instead of replacing the previous one.
                    int zone = StringUtils.GetInt32(value);
                    aProjAttrValues.Add(new Projection.ProjAttrValueType(ProjAttr.ZONE, zone));
                }
            }

            // Example: text with Projection GEOGRAPHIC and Datum WGS84 but no Units line returns
            // false, yet aProjSys is GEO and aDatum is WGS84 afterwards.
            if (aProjSys == ProjSys.UNKNOWN || aDatum == Datum.UNKNOWN || aUnit == Unit.UNKNOWN)
                return false;
            return true;
        }

        /// <summary>
        /// Runs the same header scan as the other overload, with two differences. The zone goes to
        /// aZone instead of into the list. The Parameters block is also parsed here, so aProjAttrs
        /// receives the parameter values and aProjSys may be refined before the final check.
        /// Callers that need the zone as a separate number use this overload;
        /// GetProjectionFromPRJString uses the other one.
        /// </summary>
        public static bool GetProjParamsFromPRJString(string aProjStr, ref ProjSys aProjSys, ref Datum aDatum,
            ref Unit aUnit, ref int aZone, Projection.ProjAttrValList aProjAttrs)
        {
            // The lines are kept so that GetPRJParameters can scan them again after the header
            // pass, without splitting the text a second time.
            StringList lines = GetPRJStringLines(aProjStr);
            AttrValueList attrValues = GetPRJStringAttrValues(lines);
            aProjSys = ProjSys.UNKNOWN;
            aDatum = Datum.UNKNOWN;
            aUnit = Unit.UNKNOWN;
            // -1 means there was no ZONE line. Each ZONE line overwrites it, so the last one wins.
            aZone = -1;
            foreach (AttrValue attrValue in attrValues)
            {
                string name = attrValue.Name;
                string value = attrValue.Value;
                if (name == "PROJECTION")
                {
                    aProjSys = GetProjTypeFromName(value);
                }
                else if (name == "DATUM")
                {
                    aDatum = GetDatumFromName(value);
                }
                else if (name == "SPHEROID" && Datum.UNKNOWN == aDatum)
                {
                    int datumVal = 0;
                    if (GetTableValue(value, ref datumVal, mDatumNameTable, true))
                        aDatum = (Datum)datumVal;
                }
                else if (name == "UNITS")
                {
                    int unitVal = 0;
                    if (GetTableValue(value, ref unitVal, mUnitNameTable, true))
                        aUnit = (Unit)unitVal;
                }
                else if (name == "ZONE")
                {
                    // Unlike the other overload, no ZONE attribute is added to aProjAttrs. The
                    // zone reaches the caller only through aZone.
                    aZone = StringUtils.GetInt32(value);
                }
            }

            // GetPRJParameters takes the system by ref; it is passed through a local and copied
            // back. Refinement depends on the header's projection already being set. For example,
            // EQUIDC_A becomes EQUIDC_B only after a PROJECTION line has produced EQUIDC_A.
            ProjSys paramProjSys = aProjSys;
            // Parameters are parsed into aProjAttrs. Any projection system refinement made there
            // is returned in aProjSys.
            GetPRJParameters(lines, aProjAttrs, ref paramProjSys);
            aProjSys = paramProjSys;

            // The result reflects only whether the three header values resolved. The parameter
            // list has been filled either way, so a false return can still come with attribute
            // values.
            if (aProjSys == ProjSys.UNKNOWN || aDatum == Datum.UNKNOWN || aUnit == Unit.UNKNOWN)
                return false;
            return true;
        }

        /// <summary>
        /// Builds a Projection from .prj text. When no line contains a space, the text is treated
        /// as another layout and handed to GetProjectionFromNewFormatPRJ. Otherwise a projection is
        /// created only if the header resolves and the parsed attributes suit the system. A header
        /// that does not resolve, or a system that expects attributes but got none, falls back to
        /// the same new-layout path, which returns null.
        /// </summary>
        public static Projection GetProjectionFromPRJString(string aProjStr)
        {
            StringList lines = GetPRJStringLines(aProjStr);
            // Whether the pair list is empty decides the layout. A text whose lines all lack a
            // space yields no pairs, and the header parser is skipped entirely.
            if (GetPRJStringAttrValues(lines).IsEmpty())
                return GetProjectionFromNewFormatPRJ(lines);

            Datum datum = Datum.UNKNOWN;
            ProjSys projSys = ProjSys.UNKNOWN;
            Unit unit = Unit.UNKNOWN;
            Projection.ProjAttrValList attrValues = new Projection.ProjAttrValList();
            // This overload resets the outputs and adds any ZONE entry to attrValues, so the list
            // already holds zone entries before the parameter values are appended to it.
            if (GetProjParamsFromPRJString(aProjStr, ref projSys, ref datum, ref unit, attrValues))
            {
                // The same lines are scanned again for the Parameters block, and projSys may
                // change. For example, HOM_A becomes HOM_B when a projection type line holds 2.
                GetPRJParameters(lines, attrValues, ref projSys);
                Projection.ProjAttrList validAttrs = new Projection.ProjAttrList();
                // validAttrs receives the attributes that GetValidAttributes reports for the
                // system. The test below only checks whether that list is empty.
                Projection.GetValidAttributes(projSys, validAttrs, true);
                // Creation is attempted when the system has no valid attributes, when at least one
                // value was collected (a ZONE entry counts), or when the system is GEO or MERCAT.
                // A system that expects attributes but received none skips this block and falls
                // through to the new-layout path.
                if (validAttrs.IsEmpty() || attrValues.Count != 0 || projSys == ProjSys.GEO || projSys == ProjSys.MERCAT)
                {
                    Projection proj = null;
                    // Once this block is entered the result is returned even when it is null
                    // because IsSupportedProjection rejected the system, datum and unit
                    // combination. The fallback below is not tried in that case.
                    if (Projection.IsSupportedProjection(projSys, datum, unit))
                        proj = Projection.CreateProjection(projSys, datum, unit, attrValues);
                    return proj;
                }
            }
            // Reached when the header did not fully resolve, or when attributes were expected but
            // none were collected.
            return GetProjectionFromNewFormatPRJ(lines);
        }

        public static Projection GetProjectionFromNewFormatPRJ(StringList aStrings)
        {
            // Returns null for every input, so each fallback to it from GetProjectionFromPRJString
            // yields null.
            return null;
        }

        /// <summary>
        /// Resolves a spatial-reference identifier by trying forms in a fixed order: an EPSG or
        /// SR-ORG code, a bare number, CRS:84, CRS:83, CRS:27, IGNF and FGUUID names, and other
        /// colon-separated names. A +PROJ= list is read only when none of those produced a
        /// projection. Whatever results must pass Projection.IsSupportedProjection before it is
        /// returned, otherwise null is returned.
        /// </summary>
        public static Projection GetProjectionFromSRS(string aSRS, bool aCheckOnlineEpsg = true, bool aCheckAlias = true)
        {
            Projection proj = null;
            // Upper-casing first makes every later prefix and key comparison case-insensitive in
            // effect, so 'epsg:4326' and 'EPSG:4326' are handled alike.
            aSRS = aSRS.ToUpper();
            // Collapsing '::' turns URN forms with an empty version field, such as
            // URN:OGC:DEF:CRS:EPSG::4326, into URN:OGC:DEF:CRS:EPSG:4326, so the text after EPSG:
            // begins with the code.
            aSRS = aSRS.Replace("::", ":");
            // Accepts the misspelled prefix EPGSG: as EPSG:.
            aSRS = aSRS.Replace("EPGSG:", "EPSG:");

            EpsgCodeMapper.StandardType standardType = EpsgCodeMapper.StandardType.Epsg;
            string originalSRS = aSRS;
            // SR-ORG codes reuse the EPSG branch by rewriting their prefix. Comparing with
            // originalSRS detects that the rewrite happened, and SrOrg is recorded in
            // standardType.
            aSRS = aSRS.Replace("SR-ORG:", "EPSG:");
            if (originalSRS != aSRS)
                standardType = EpsgCodeMapper.StandardType.SrOrg;

            // IndexOf finds EPSG: anywhere, so URN and plain forms both take this branch. Because
            // it is tested before every other form, a string that also contains CRS84 is read as
            // EPSG.
            int epsgPos = aSRS.IndexOf("EPSG:");
            if (-1 != epsgPos)
            {
                // epsgPos + 5 skips the five characters of 'EPSG:'. The last colon-separated field
                // is taken as the code, so 'EPSG:4326' and a versioned 'EPSG:6.6:4326' both give
                // 4326.
                StringList parts = StringUtils.ParseDelimitedString(aSRS.Substring(epsgPos + 5), ':', false, true, false, true);
                if (!parts.IsEmpty())
                {
                    uint code = 0;
                    // uint.TryParse sets code to 0 when the field is not a whole non-negative
                    // number, for example 'EPSG:ABC'. That 0 is then passed to GetProjFromEpsgCode
                    // like any other code.
                    uint.TryParse(parts.Last(), out code);
                    proj = EpsgCodeMapper.GetProjFromEpsgCode(code);
                }
            }
            else if (StringUtils.IsValidNumber(aSRS))
            {
                // A string that StringUtils.IsValidNumber accepts, such as '4326', is parsed as a
                // code in the same way. A failed parse leaves 0.
                uint code = 0;
                uint.TryParse(aSRS, out code);
                for (standardType = EpsgCodeMapper.StandardType.Epsg; proj == null && (int)standardType < 2; standardType++)
                {
                    proj = EpsgCodeMapper.GetProjFromEpsgCode(code);
                }
            }
            else if (-1 != aSRS.IndexOf("CRS:84") || -1 != aSRS.IndexOf("CRS84"))
            {
                // CRS:84 and CRS84 are searched anywhere in the string, so
                // 'URN:OGC:DEF:CRS:OGC:1.3:CRS84' also gives WGS84 geographic coordinates in
                // degrees.
                proj = new GeographicProjection(Datum.WGS84, Unit.ARC_DEGREES);
            }
            else if (string.Compare(aSRS, "CRS:83", true) == 0)
            {
                // CRS:83 must be the whole string, unlike CRS:84. It gives a NAD83_CONUS
                // geographic projection in degrees.
                proj = new GeographicProjection(Datum.NAD83_CONUS, Unit.ARC_DEGREES);
            }
            else if (string.Compare(aSRS, "CRS:27", true) == 0)
            {
                // CRS:27 is likewise matched only as the whole string, and gives NAD27_CONUS in
                // degrees.
                proj = new GeographicProjection(Datum.NAD27_CONUS, Unit.ARC_DEGREES);
            }
            else if (aSRS.IndexOf("IGNF:") == 0)
            {
                // IGNF names are matched on their last colon-separated field. IGNF:WGS84G gives
                // WGS84 geographic degrees.
                string ignfName = StringUtils.ParseDelimitedString(aSRS, ':', false, true, false, true).Last();
                if (ignfName == "WGS84G")
                {
                    proj = new GeographicProjection(Datum.WGS84, Unit.ARC_DEGREES);
                }
                else if (ignfName == "LAMB93")
                {
                    proj = null;
                }
                else if (StringUtils.IsWildcardMatch("UTM*W84", ignfName, false))
                {
                    string zoneStr = ignfName.Substring(3);
                    zoneStr = zoneStr.Substring(0, zoneStr.Length - 3);
                    int zone = 0;
                    int.TryParse(zoneStr, out zone);
                    if (zone != 0 && Math.Abs(zone) <= 60)
                        proj = null;
                }
            }
            else if (aSRS.IndexOf("FGUUID:") == 0)
            {
                // FGUUID:...:JGD2000.BL is resolved through the EPSG mapper with code 4612.
                if (StringUtils.ParseDelimitedString(aSRS, ':', false, true, false, true).Last() == "JGD2000.BL")
                    proj = EpsgCodeMapper.GetProjFromEpsgCode(4612u);
            }
            else if (-1 != aSRS.IndexOf(':'))
            {
                string lastPart = StringUtils.ParseDelimitedString(aSRS, ':', true, true, false, true).Last().ToUpper();
                StringList nameParts = StringUtils.ParseDelimitedString(lastPart, '_', false, true, false, true);
                if (2 == nameParts.Count && nameParts[1].IndexOf("UTM") == 0)
                {
                    Datum datum = GetDatumFromName(nameParts[0]);
                    string zoneStr = nameParts[1].Substring(3);
                    int zone = 0;
                    int.TryParse(zoneStr, out zone);
                    if (zone != 0 && Math.Abs(zone) <= 60 && Datum.UNKNOWN != datum)
                    {
                        if (-1 != zoneStr.IndexOf('S'))
                            zone = -zone;
                        proj = null;
                    }
                }
            }

            // The PROJ.4-style list is read only when nothing above produced a projection. A
            // string holding both an EPSG code and +PROJ= is therefore decided by the code unless
            // that lookup returned null.
            if (proj == null && -1 != aSRS.IndexOf("+PROJ="))
            {
                // A space is prefixed and the string is split on spaces and plus signs, which
                // separates each KEY=VALUE token. Tokens without '=', such as NO_DEFS, are skipped
                // in the loop. Example: '+PROJ=LONGLAT +DATUM=WGS84 +NO_DEFS' yields the pairs
                // PROJ=LONGLAT and DATUM=WGS84.
                StringList tokens = StringUtils.ParseDelimitedString(" " + aSRS, new char[] { ' ', '+' }, false, true, false, true);
                AttrValueList projAttrs = new AttrValueList();
                for (int i = 0; i < tokens.Count; i++)
                {
                    // Only the first '=' splits a token, so a value may itself contain '='.
                    int equalsPos = tokens[i].IndexOf('=');
                    if (-1 != equalsPos)
                        projAttrs.Add(tokens[i].Substring(0, equalsPos), tokens[i].Substring(equalsPos + 1), false);
                }

                string projName = projAttrs.GetAttributeValue("PROJ");
                string datumName = projAttrs.GetAttributeValue("DATUM");
                // ELLPS is used as the datum name only when DATUM is missing or empty, and it is
                // looked up in the same datum table.
                if (string.IsNullOrEmpty(datumName))
                    datumName = projAttrs.GetAttributeValue("ELLPS");
                string unitName = projAttrs.GetAttributeValue("UNITS");

                // Null and empty are both treated as absent, so a missing key leaves its value
                // UNKNOWN without calling a lookup.
                Datum datum = Datum.UNKNOWN;
                if (!string.IsNullOrEmpty(datumName))
                    datum = GetDatumFromName(datumName);
                Unit unit = Unit.UNKNOWN;
                if (!string.IsNullOrEmpty(unitName))
                    unit = GetUnitFromName(unitName);
                ProjSys projSys = ProjSys.UNKNOWN;
                if (!string.IsNullOrEmpty(projName))
                    projSys = GetProjTypeFromName(projName);

                // Only a geographic system with a known datum produces a projection here. The
                // projection table maps LONGLAT to GEO. Example: +PROJ=LONGLAT +DATUM=WGS84 gives
                // GeographicProjection(WGS84, ARC_DEGREES).
                if (Datum.UNKNOWN != datum && ProjSys.UNKNOWN != projSys && projSys == ProjSys.GEO)
                {
                    // A missing UNITS entry falls back to degrees. So does one that names no known
                    // unit, since both leave the unit UNKNOWN.
                    if (Unit.UNKNOWN == unit)
                        unit = Unit.ARC_DEGREES;
                    proj = new GeographicProjection(datum, unit);
                }
            }

            // Every branch passes through this support check, including the geographic projections
            // built directly above. A result the check rejects becomes null.
            if (!Projection.IsSupportedProjection(proj))
                proj = null;
            return proj;
        }

        /// <summary>
        /// Looks the name up in mProjNameTable with substring matching allowed. A null name throws
        /// from ToUpper, and an unmatched one returns UNKNOWN. Where a key repeats with different
        /// systems, such as EQUIDISTANT_CONIC or CASSINI_SOLDNER, the first entry always wins.
        /// EQUIDISTANT_CONIC therefore resolves to EQUIDC_A, and GetPRJParameters may later promote
        /// it to EQUIDC_B.
        /// </summary>
        public static ProjSys GetProjTypeFromName(string aProjName)
        {
            // The table keys are upper-case and the match is ordinal, so upper-casing here is what
            // makes 'utm' and 'UTM' equal.
            string upperName = aProjName.ToUpper();
            int value = 0;
            if (GetTableValue(upperName, ref value, mProjNameTable, true))
                return (ProjSys)value;
            return ProjSys.UNKNOWN;
        }

        /// <summary>
        /// Uses the same pattern over mDatumNameTable. D_NORTH_AMERICAN_1927 is listed first for
        /// NAD27_CONUS and later for NAD27, so reading that key always gives NAD27_CONUS, while
        /// GetDatumName writes both values with that same key.
        /// </summary>
        public static Datum GetDatumFromName(string aDatumName)
        {
            // A null name throws here. An empty name matches no key in either pass and gives
            // UNKNOWN.
            string upperName = aDatumName.ToUpper();
            int value = 0;
            if (GetTableValue(upperName, ref value, mDatumNameTable, true))
                return (Datum)value;
            return Datum.UNKNOWN;
        }

        /// <summary>
        /// Tries mUnitNameTable first, with substring matching. Example: 'US FOOT' has no exact
        /// key, and in the second pass the first key it contains is FOOT, giving FEET. On a miss it
        /// compares the original name, ignoring case, with ProjectionUtils.UnitToString for each of
        /// the first 28 integer values of Unit, and returns UNKNOWN when none is equal.
        /// </summary>
        public static Unit GetUnitFromName(string aUnitName)
        {
            string upperName = aUnitName.ToUpper();
            int value = 0;
            if (GetTableValue(upperName, ref value, mUnitNameTable, true))
                return (Unit)value;

            // The casts run from 0 upward, so when two of these values share a display name the
            // lower value is returned.
            for (int i = 0; i < 28; i++)
            {
                Unit unit = (Unit)i;
                // string.Compare with ignoreCase true makes the raw aUnitName usable here without
                // the upper-cased copy.
                if (string.Compare(aUnitName, ProjectionUtils.UnitToString(unit, false), true) == 0)
                    return unit;
            }
            return Unit.UNKNOWN;
        }

        /// <summary>
        /// Finds the attribute for a parameter name. It builds two spellings, the upper-cased name
        /// and a copy with underscores turned into spaces. Both are first compared with each
        /// attribute's own mName from Projection.GetAttributeInfo, and then looked up in
        /// mAttrNameTable. NUM_PROJ_ATTR_TYPES is returned as the not-found marker, and
        /// GetPRJParameters compares against it before falling back to its selector names.
        /// </summary>
        public static ProjAttr GetProjAttrFromName(string aAttrName)
        {
            string upperName = aAttrName.ToUpper();
            string spacedName = upperName;
            // The spaced copy lets FALSE_EASTING and FALSE EASTING reach the same entries.
            spacedName = spacedName.Replace("_", " ");
            string[] names = new string[] { upperName, spacedName };

            for (int i = 0; i < names.Length; i++)
            {
                // Both spellings are compared exactly with every attribute's mName before any
                // table lookup, so a direct name always outranks a table alias.
                for (int attrIdx = 0; attrIdx < (int)ProjAttr.NUM_PROJ_ATTR_TYPES; attrIdx++)
                {
                    if (names[i].Equals(Projection.GetAttributeInfo((ProjAttr)attrIdx).mName))
                        return (ProjAttr)attrIdx;
                }
            }

            // The table is searched with both the exact and the substring pass for the underscore
            // spelling before the spaced spelling is tried. A substring hit on the first spelling
            // therefore beats an exact hit on the second. Example: if no mName matches,
            // 'latitude_of_center' misses both passes as LATITUDE_OF_CENTER and then matches
            // LATITUDE OF CENTER exactly, giving CENTRAL_PARALLEL.
            for (int i = 0; i < names.Length; i++)
            {
                int value = 0;
                // Short keys act as catch-alls in the substring pass. If no mName matches, 'scale
                // factor at origin' first contains the key SCALE FACTOR and gives CENTER_SCALE.
                if (GetTableValue(names[i], ref value, mAttrNameTable, true))
                    return (ProjAttr)value;
            }
            // The attribute count doubles as the not-found result because no real attribute index
            // reaches it.
            return ProjAttr.NUM_PROJ_ATTR_TYPES;
        }

        public static void GetPRJParameters(StringList aStrings, Projection.ProjAttrValList aAttrValList, ref ProjSys aProjSys)
        {
            bool foundParams = false;
            int lineIdx;
            for (lineIdx = 0; lineIdx < aStrings.Count; lineIdx++)
            {
                // Upper-casing only for this test lets 'Parameters' and 'PARAMETERS' both open the
                // block. The stored lines keep their case.
                string line = aStrings[lineIdx].ToUpper();
                // The word must start the line, so a line that mentions parameters further along
                // does not open the block.
                if (line.IndexOf("PARAMETERS") == 0)
                {
                    foundParams = true;
                    break;
                }
            }

            if (foundParams)
            {
                string commentMarker = "/*";
                for (; lineIdx < aStrings.Count; lineIdx++)
                {
                    string line = aStrings[lineIdx];
                    // Lines without the marker, such as blank-like or free-text lines inside the
                    // block, are ignored.
                    int markerPos = line.IndexOf(commentMarker);
                    if (-1 == markerPos)
                        continue;

                    string attrName = line.Substring(markerPos + commentMarker.Length);
                    StringUtils.TrimAndCaseString(ref attrName, true, true);
                    string valueStr = line.Substring(0, markerPos);
                    StringUtils.TrimAndCaseString(ref valueStr, true, true);
                    if (string.IsNullOrEmpty(valueStr))
                        continue;

                    // The value is split on spaces. One field is a decimal number; two or three
                    // fields are degrees, minutes and seconds.
                    StringList parts = StringUtils.ParseDelimitedString(valueStr, ' ', false, true, false, true);
                    if (parts.IsEmpty())
                        continue;

                    // value may be given as degrees, minutes and seconds
                    double value = StringUtils.GetDouble(parts[0]);
                    bool isNegative = false;
                    // The sign is taken from the first field only and reapplied after minutes and
                    // seconds are added. Given GetDouble reads '-76' as -76, '-76 30 0' becomes 76
                    // + 30/60 = 76.5 and then -76.5.
                    if (value < 0.0)
                    {
                        value = -value;
                        isNegative = true;
                    }
                    else if (0.0 == value && parts[0].IndexOf('-') == 0)
                    {
                        // A first field of '-0' parses as zero, which is not below zero, so the
                        // leading '-' is checked directly. '-0 30 0', which the writer emits for
                        // angles between 0 and -1, then gives -0.5 instead of 0.5.
                        isNegative = true;
                    }
                    // Minutes and seconds are added to the magnitude without their own sign.
                    if (parts.Count > 1)
                        value += StringUtils.GetDouble(parts[1]) / 60.0;
                    if (parts.Count > 2)
                        value += StringUtils.GetDouble(parts[2]) / 3600.0;
                    if (isNegative)
                        value = -value;

                    // Names are matched through GetProjAttrFromName first. The selector names
                    // below are checked only when it finds no attribute for the line.
                    ProjAttr attr = GetProjAttrFromName(attrName);
                    if (ProjAttr.NUM_PROJ_ATTR_TYPES != attr)
                    {
                        // The entry is created with the not-found marker and 0.0, then given the
                        // real attribute and value. Each matching line appends a new entry, so a
                        // repeated name produces repeated entries.
                        Projection.ProjAttrValueType attrValue = new Projection.ProjAttrValueType(ProjAttr.NUM_PROJ_ATTR_TYPES, 0.0);
                        attrValue.mProjAttr = attr;
                        attrValue.mValue = value;
                        aAttrValList.Add(attrValue);
                    }
                    else if (attrName.IndexOf("NUMBER OF STANDARD PARALLELS") == 0)
                    {
                        // A 'number of standard parallels' value of 2 switches EQUIDC_A to
                        // EQUIDC_B. Any other value, or any other current system, leaves the
                        // system unchanged.
                        if (ProjSys.EQUIDC_A == aProjSys && 2.0 == value)
                            aProjSys = ProjSys.EQUIDC_B;
                    }
                    else if (attrName.IndexOf("PROJECTION TYPE") == 0)
                    {
                        // A projection type line switches between HOM_A (1) and HOM_B (2).
                        // Example: a header of OBLIQUE_MERCATOR gives HOM_A, and a projection type
                        // line holding 2 then makes it HOM_B.
                        if (ProjSys.HOM_A == aProjSys && 2.0 == value)
                            aProjSys = ProjSys.HOM_B;
                        else if (ProjSys.HOM_B == aProjSys && 1.0 == value)
                            aProjSys = ProjSys.HOM_A;
                    }
                    else
                    {
                        // Any other unrecognised name is passed to exc.Assert with false, and its
                        // value is not added to the list.
                        exc.Assert(false, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\PRJFile.cs", "GetPRJParameters", 1634);
                    }
                }
            }

            // A second route to EQUIDC_B. Two or more first or second standard parallel entries
            // switch the system, counted across everything in the list, including entries added
            // before this call.
            if (ProjSys.EQUIDC_A == aProjSys)
            {
                uint numParallels = 0;
                foreach (Projection.ProjAttrValueType attrValue in aAttrValList)
                {
                    if (ProjAttr.FIRST_STANDARD_PARALLEL == attrValue.mProjAttr || ProjAttr.SECOND_STANDARD_PARALLEL == attrValue.mProjAttr)
                        numParallels++;
                }
                // Example: one FIRST_STANDARD_PARALLEL and one SECOND_STANDARD_PARALLEL give a
                // count of 2, and the system becomes EQUIDC_B.
                if (numParallels >= 2)
                    aProjSys = ProjSys.EQUIDC_B;
            }

            // For HOM_B, the false easting and northing are compared with one specific pair of
            // values. Only that pair switches the system to HOM_AZI_NAT_ORIG.
            if (ProjSys.HOM_B == aProjSys)
            {
                // Missing entries stay 0.0, which never satisfies the test. When a name appears
                // more than once, the last entry in the list is the one compared.
                double falseEasting = 0.0;
                double falseNorthing = 0.0;
                foreach (Projection.ProjAttrValueType attrValue in aAttrValList)
                {
                    if (ProjAttr.FALSE_EASTING == attrValue.mProjAttr)
                        falseEasting = attrValue.mValue;
                    if (ProjAttr.FALSE_NORTHING == attrValue.mProjAttr)
                        falseNorthing = attrValue.mValue;
                }
                // The tolerance is 0.5 on each value. Example: easting 2546731.3 and northing
                // -4354009.9 differ by 0.196 and 0.084, both under 0.5, so the switch happens.
                if (Math.Abs(falseNorthing + 4354009.816) < 0.5 && Math.Abs(falseEasting - 2546731.496) < 0.5)
                    aProjSys = ProjSys.HOM_AZI_NAT_ORIG;
            }
        }

        public static int GetDefaultZoneForLoadedData(ProjSys aProjSys, Datum aDatum = Datum.UNKNOWN)
        {
            // Returns 0 whatever system and datum are passed.
            return 0;
        }

        public static StringList SaveProjectionToPRJStringList(Projection aProj, ref string aErrorStr, ElevUnits aElevUnits = ElevUnits.Unknown)
        {
            string line;
            StringList lines = new StringList();
            // aErrorStr is set to empty before any work, so the caller never sees a value left
            // over from an earlier call.
            aErrorStr = "";
            try
            {
                if (aProj.IsMeshBasedProjection())
                {
                    // The mesh projection's own text is returned as split lines, with no header or
                    // parameters added.
                    lines = StringUtils.ParseDelimitedString(((MeshBasedProjection)aProj).GetPrjStr(), '\n', false, true, false, true);
                    return lines;
                }

                string projName = "";
                // The name comes from GetTableString, which returns the first key for the system:
                // TM is written as TRANSVERSE, UTM as UTM and GEO as GEOGRAPHIC. A system with no
                // key falls back to ProjectionUtils.GetProjectionName.
                if (!GetTableString((int)aProj.GetProjectionSystem(), ref projName, mProjNameTable))
                    projName = ProjectionUtils.GetProjectionName(aProj.GetProjectionSystem());
                // {0,-15} left-aligns the label in 15 characters, so 'Projection' is followed by
                // five spaces and then the name. GetPRJStringAttrValues later splits at the first
                // space and recovers PROJECTION as the name.
                line = string.Format("{0,-15}{1}", "Projection", projName);
                lines.Add(line);

                // The datum name comes from the main table or, if it has no key there, from
                // DatumConvertor through GetDatumName. NAD83 is then replaced by the literal
                // NAD83, which the reader resolves through its NAD83 key to NAD83_CONUS.
                string datumName = GetDatumName(aProj.GetDatum(), false);
                if (Datum.NAD83 == aProj.GetDatum())
                    datumName = "NAD83";
                line = string.Format("{0,-15}{1}", "Datum", datumName);
                lines.Add(line);

                // NO is written when mElevUnitsNameTable has no entry for aElevUnits, because
                // GetTableString leaves the string unchanged on a miss. Its boolean result is
                // therefore not needed here.
                string elevUnitsName = "NO";
                GetTableString((int)aElevUnits, ref elevUnitsName, mElevUnitsNameTable);
                line = string.Format("{0,-15}{1}", "Zunits", elevUnitsName);
                lines.Add(line);

                string unitName = "";
                // Units have no fallback, unlike projection and datum. A unit without a key
                // throws, and the catch below then returns only the Projection, Datum and Zunits
                // lines. First keys decide the text, so ARC_DEGREES is written as DD and FEET as
                // FEET.
                if (!GetTableString((int)aProj.GetUnit(), ref unitName, mUnitNameTable))
                    throw new InvalidOperationException("Unsupported horizontal units.");
                line = string.Format("{0,-15}{1}", "Units", unitName);
                lines.Add(line);

                // Only ZonedProjection instances get a Zone line. Both header readers pick it up
                // as the zone number.
                ZonedProjection zonedProj = aProj as ZonedProjection;
                if (zonedProj != null)
                {
                    int zone = zonedProj.GetZone();
                    line = string.Format("{0,-15}{1}", "Zone", zone);
                    lines.Add(line);
                }

                // Xshift and Yshift are always written as 0.000000. The readers in this class have
                // no branch for either name.
                line = string.Format("{0,-15}{1:0.000000}", "Xshift", 0.0);
                lines.Add(line);
                line = string.Format("{0,-15}{1:0.000000}", "Yshift", 0.0);
                lines.Add(line);

                lines.Add("Parameters");
                // The selector lines come before the attribute lines and carry the values
                // GetPRJParameters acts on: 1 or 2 for the Hotine systems, and 2 standard
                // parallels for EQUIDC_B. Unlike the header lines, these and the attribute lines
                // end with their own newline character.
                if (ProjSys.HOM_A == aProj.GetProjectionSystem())
                    lines.Add("1 /* projection type <1 | 2>\n");
                else if (ProjSys.HOM_B == aProj.GetProjectionSystem())
                    lines.Add("2 /* projection type <1 | 2>\n");
                if (ProjSys.EQUIDC_B == aProj.GetProjectionSystem())
                    lines.Add("2 /* number of standard parallels\n");

                Projection.ProjAttrList validAttrs = new Projection.ProjAttrList();
                // Attributes are written in the order GetValidAttributes lists them. Any that lack
                // a table name or a value on the projection are left out.
                Projection.GetValidAttributes(aProj.GetProjectionSystem(), validAttrs, false);
                foreach (ProjAttr attr in validAttrs)
                {
                    Projection.ProjAttrInfoType attrInfo = Projection.GetAttributeInfo(attr);
                    string attrName = "";
                    // The first table key for an attribute is used, in lower case. FALSE_EASTING
                    // becomes 'false easting (meters)', CENTRAL_SCALE becomes 'scale factor at
                    // central meridian', and CENTRAL_MERIDIAN becomes 'longitude of center of
                    // projection'.
                    if (!GetTableString((int)attr, ref attrName, mAttrNameTable))
                        continue;
                    attrName = attrName.ToLower();

                    double value = 0.0;
                    // An attribute the projection reports no value for is skipped, not written as
                    // zero.
                    if (!aProj.GetAttributeValue(attr, ref value))
                        continue;

                    // skip default state plane values
                    if (ProjAttr.STATE_PLANE_SCALE_FACTOR == attr && 1.0 == value)
                        continue;
                    // These comparisons are exact, so any non-zero offset, however small, is still
                    // written.
                    if ((ProjAttr.STATE_PLANE_EXTRA_FALSE_EASTING == attr || ProjAttr.STATE_PLANE_EXTRA_FALSE_NORTHING == attr ||
                         ProjAttr.STATE_PLANE_SCALE_CENTER_EASTING == attr || ProjAttr.STATE_PLANE_SCALE_CENTER_NORTHING == attr) && 0.0 == value)
                        continue;

                    string valueStr;
                    // Angles in degrees are written as degrees, minutes and seconds. Example:
                    // -76.5 gives degrees -76, a remainder of -0.5 that is made positive, 30
                    // minutes and 0 seconds, written '-76 30 0.00000'. GetPRJParameters reads that
                    // back as -76.5.
                    if (Unit.ARC_DEGREES == attrInfo.mUnit)
                    {
                        // write as degrees, minutes and seconds
                        int degrees = (int)value;
                        // The integer cast truncates toward zero, so the remainder keeps the
                        // value's sign, and isNegative records that sign before it is dropped.
                        value -= degrees;
                        bool isNegative = value < 0.0;
                        if (value < 0.0)
                            value = -value;
                        // Minutes are truncated, and what remains of the fraction becomes seconds.
                        int minutes = (int)(value * 60.0);
                        value -= minutes / 60.0;
                        double seconds = value * 3600.0;
                        // Seconds are formatted before the carry check so that the test sees the
                        // rounded text. Example: 10.999999999 gives 59 minutes and 59.9999964
                        // seconds, which formats as 60.00000. The carry turns this into 0.0
                        // seconds and 60 minutes, and then into 11 degrees and 0 minutes.
                        string secondsStr = string.Format("{0:0.00000}", seconds);
                        if (secondsStr == "60.00000")
                        {
                            secondsStr = "0.0";
                            minutes++;
                            if (60 == minutes)
                            {
                                // The degree carry steps away from zero, so -10 becomes -11.
                                degrees += degrees < 0 ? -1 : 1;
                                minutes = 0;
                            }
                        }
                        valueStr = string.Format("{0} {1} {2}", degrees, minutes, secondsStr);
                        // With zero degrees the sign would be lost in '0 30 ...', so a '-' is
                        // prefixed, giving '-0 30 0.00000' for -0.5. The reader's check for a
                        // leading '-' restores the sign.
                        if (degrees == 0 && isNegative)
                            valueStr = "-" + valueStr;
                    }
                    else if (Unit.METERS == attrInfo.mUnit)
                    {
                        // Attributes measured in metres get four decimals; attributes in any other
                        // unit get nine.
                        valueStr = string.Format("{0:0.0000}", value);
                    }
                    else
                    {
                        valueStr = string.Format("{0:0.000000000}", value);
                    }

                    line = string.Format("{0} /* {1}\n", valueStr, attrName);
                    lines.Add(line);
                }
            }
            catch (Exception ex)
            {
                // The exception is handed to exc.ReportException and not rethrown, so the caller
                // receives the lines completed before the failure.
                exc.ReportException(ex, "", "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\PRJFile.cs", "SaveProjectionToPRJStringList", 1897);
            }
            return lines;
        }

        /// <summary>
        /// Looks up an integer by key. The first pass needs aStr to equal a key; the second, run
        /// when aPartialOK is true, accepts any key that occurs inside aStr. In each pass the first
        /// entry in table order wins. Comparisons are ordinal and case-sensitive, so callers
        /// upper-case first, and aVal changes only on success. Example: D_WGS_1984 has no exact key
        /// in the datum table, and the first key it contains is WGS_1984, giving WGS84.
        /// </summary>
        public static bool GetTableValue(string aStr, ref int aVal, StringVal[] aTable, bool aPartialOK = true)
        {
            // first pass looks for an exact match, second for a partial one
            int numPasses = aPartialOK ? 2 : 1;
            for (int pass = 0; pass < numPasses; pass++)
            {
                foreach (StringVal entry in aTable)
                {
                    // The substring pass tests aStr.Contains(key), not the reverse, so a long key
                    // never matches a short input. Short keys such as RD, M or ZONE match any
                    // longer input that contains them, unless an earlier key matched first. A null
                    // aStr fails the exact pass and throws in the substring pass. An empty aStr
                    // matches nothing and returns false.
                    if ((pass == 0 && aStr == entry.Item1) || (pass == 1 && aStr.Contains(entry.Item1)))
                    {
                        aVal = entry.Item2;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reverse lookup: returns the key of the first entry whose value equals aVal, and leaves
        /// aStr untouched on a miss, which lets callers preset a default such as NO. The first
        /// alias for a value is always the one written. RSO_MALAYSIA is written as the key
        /// CASSINI_SOLDNER, which GetProjTypeFromName reads back as ProjSys.CASSINI_SOLDNER.
        /// </summary>
        public static bool GetTableString(int aVal, ref string aStr, StringVal[] aTable)
        {
            foreach (StringVal entry in aTable)
            {
                if (aVal == entry.Item2)
                {
                    aStr = entry.Item1;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the DMA short-code table or the main table. With the main table, a miss falls back
        /// to DatumConvertor.GetDatumString, upper-cased, with parentheses removed and spaces
        /// turned into underscores, so 'Abc (Def) 1950' becomes ABC_DEF_1950. With the DMA table, a
        /// miss returns the empty string.
        /// </summary>
        public static string GetDatumName(Datum aDatum, bool aUseDMAName = false)
        {
            string name = "";
            if (!GetTableString((int)aDatum, ref name, aUseDMAName ? mDatumNameTableDMA : mDatumNameTable) && !aUseDMAName)
            {
                name = DatumConvertor.GetDatumString(aDatum);
                name = name.ToUpper();
                name = name.Replace("(", "");
                name = name.Replace(")", "");
                name = name.Replace(" ", "_");
            }
            return name;
        }

        /// <summary>
        /// Splits the text on '\n', passes each piece through TrimAndCaseString, and keeps only
        /// non-empty results. The text after the last newline is treated the same way, so a final
        /// line without a newline is kept. A null aProjStr throws at the first IndexOf.
        /// </summary>
        private static StringList GetPRJStringLines(string aProjStr)
        {
            StringList lines = new StringList();
            string remaining = aProjStr;
            int newlinePos;
            // Each pass cuts the consumed line off the remaining text, so the loop ends when no
            // newline is left.
            while (-1 != (newlinePos = remaining.IndexOf("\n")))
            {
                string line = remaining.Substring(0, newlinePos);
                StringUtils.TrimAndCaseString(ref line, true, false);
                if (!string.IsNullOrEmpty(line))
                    lines.Add(line);
                remaining = remaining.Substring(newlinePos + 1);
            }

            StringUtils.TrimAndCaseString(ref remaining, true, false);
            if (!string.IsNullOrEmpty(remaining))
                lines.Add(remaining);
            return lines;
        }

        private static AttrValueList GetPRJStringAttrValues(StringList aLines)
        {
            AttrValueList attrValues = new AttrValueList();
            for (int i = 0; i < aLines.Count; i++)
            {
                int spacePos = aLines[i].IndexOf(" ");
                if (-1 == spacePos)
                    continue;

                AttrValue attrValue = new AttrValue();
                attrValue.Name = aLines[i].Substring(0, spacePos);
                attrValue.Name = attrValue.Name.ToUpper();
                string value = aLines[i].Substring(spacePos + 1);
                StringUtils.TrimAndCaseString(ref value, false, true);
                attrValue.Value = value;
                attrValues.Add(attrValue);
            }
            return attrValues;
        }

        /// <summary>
        /// Pairs a table key (Item1) with the integer value of an enum member (Item2). Because it
        /// derives from Tuple, each entry is fixed once the tables are built.
        /// </summary>
        public class StringVal : Tuple<string, int>
        {
            public StringVal(string aFirst, int aSecond) : base(aFirst, aSecond)
            {
            }
        }
    }

}

/*
 * Answers which projection systems are natively supported and, for each one, which datums and
 * units it offers, using fixed static tables. mProjInfoList is the root table: each row ties a
 * ProjSys to a DatumGroup and a UnitGroup. GetDatumList and GetUnitList first find the row through
 * GetProjectionInfoIdx, then switch on the row's group to fill a new list from the matching array.
 * The General datum group is the exception and is served by DatumConvertor instead of an array
 * here. The methods only read the static arrays, so every call for the same ProjSys yields the
 * same contents.
 */
using System.Collections.Generic;
using WelvaZo.Core;

namespace WelvaZo.Core
{
  public static class ProjectionViewData
  {
    /// <summary>
    /// Walks mProjInfoList in table order, so the result lists GEO, LAMCC, MERCAT, SPCS, TM and UTM
    /// in that order. The table length is passed to the ProjSysList constructor.
    /// </summary>
    public static ProjSysList GetProjSysList()
    {
      ProjSysList lProjSysList = new ProjSysList( mProjInfoList.Length );

      foreach( ProjectionInfo lProjInfo in mProjInfoList )
      {
        lProjSysList.Add( lProjInfo.mProjSys );
      }

      return lProjSysList;
    }

    /// <summary>
    /// Linear scan that stops at the first row whose ProjSys matches. It gives the same answer as
    /// checking GetProjectionInfoIdx for -1, and is false for any ProjSys absent from
    /// mProjInfoList.
    /// </summary>
    public static bool IsNativelySupportedProjSys( ProjSys aProjSys )
    {
      foreach( ProjectionInfo lProjInfo in mProjInfoList )
      {
        if( lProjInfo.mProjSys == aProjSys )
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Returns a new DatumList on every call. A ProjSys missing from mProjInfoList yields an empty
    /// list, never null. Example: SPCS maps to DatumGroup.StatePlane, so the result holds the
    /// mStatePlaneDatums entries in array order. UTM maps to DatumGroup.General, so the result
    /// comes from DatumConvertor.
    /// </summary>
    public static DatumList GetDatumList( ProjSys aProjSys )
    {
      DatumList lDatumList = new DatumList();
      int lProjInfoIdx = GetProjectionInfoIdx( aProjSys );

      // -1 is the not-found value of GetProjectionInfoIdx, so the freshly created empty list goes
      // back to the caller.
      if( lProjInfoIdx == -1 )
      {
        return lDatumList;
      }

      // Each case adds one array's entries in the array's own order. Because of that, reordering a
      // Datum array changes the order callers see.
      switch( mProjInfoList[ lProjInfoIdx ].mDatumGroup )
      {
        case DatumGroup.AustralianMapGrid:
          lDatumList.AddRange( mAustralianMapGridDatums );
          break;
        case DatumGroup.AustrianGrid:
          lDatumList.AddRange( mAustrianGridDatums );
          break;
        case DatumGroup.BelgiumGrid:
          lDatumList.AddRange( mBelgiumGridDatums );
          break;
        case DatumGroup.BesselCDF:
          lDatumList.AddRange( mBesselCDFDatums );
          break;
        case DatumGroup.BesselGenova:
          lDatumList.AddRange( mBesselGenovaDatums );
          break;
        case DatumGroup.BesselItaly:
          lDatumList.AddRange( mBesselItalyDatums );
          break;
        case DatumGroup.Croatia:
          lDatumList.AddRange( mCroatiaDatums );
          break;
        case DatumGroup.DutchGrid:
          lDatumList.AddRange( mDutchGridDatums );
          break;
        case DatumGroup.GaussKruegerArgentina:
          lDatumList.AddRange( mGaussKruegerArgentinaDatums );
          break;
        case DatumGroup.GaussKruegerSlovenia:
          lDatumList.AddRange( mGaussKruegerSloveniaDatums );
          break;
        case DatumGroup.GreekGrid:
          lDatumList.AddRange( mGreekGridDatums );
          break;
        case DatumGroup.HungaryGrid:
          lDatumList.AddRange( mHungaryGridDatums );
          break;
        case DatumGroup.IndianaCounty:
          lDatumList.AddRange( mIndianaCountyDatums );
          break;
        case DatumGroup.IrishGrid:
          lDatumList.AddRange( mIrishGridDatums );
          break;
        case DatumGroup.ItalyGeo:
          lDatumList.AddRange( mItalyGeoDatums );
          break;
        case DatumGroup.IsraelGridNew:
          lDatumList.AddRange( mIsraelGridNewdDatums );
          break;
        case DatumGroup.IsraelGridOld:
          lDatumList.AddRange( mIsraelGridOldDatums );
          break;
        case DatumGroup.Laborde:
          lDatumList.AddRange( mLabordeDatums );
          break;
        case DatumGroup.Lambert:
          lDatumList.AddRange( mLambertDatums );
          break;
        case DatumGroup.Lambert93:
          lDatumList.AddRange( mLambert93Datums );
          break;
        case DatumGroup.LowranceOnly:
          lDatumList.AddRange( mLowranceOnlyDatums );
          break;
        case DatumGroup.MapGridOfAustralia:
          lDatumList.AddRange( mMapGridOfAustraliaDatums );
          break;
        case DatumGroup.MinnesotaCounty:
          lDatumList.AddRange( mMinnesotaCountyDatums );
          break;
        case DatumGroup.NewZealandMapGrid:
          lDatumList.AddRange( mNewZealandMapGridDatums );
          break;
        case DatumGroup.NewZealandTransMerc:
          lDatumList.AddRange( mNewZealandTransMercDatums );
          break;
        case DatumGroup.Poland:
          lDatumList.AddRange( mPolandDatums );
          break;

        case DatumGroup.StatePlane:
          lDatumList.AddRange( mStatePlaneDatums );
          break;

        case DatumGroup.SwedishGridRT90:
          lDatumList.AddRange( mSwedishGridRT90Datums );
          break;
        case DatumGroup.SwedishGridSWEREF99:
          lDatumList.AddRange( mSwedishGridSWEREF99Datums );
          break;
        case DatumGroup.SwissGrid:
          lDatumList.AddRange( mSwissGridDatums );
          break;
        case DatumGroup.SwissGridLV95:
          lDatumList.AddRange( mSwissGridLV95Datums );
          break;
        case DatumGroup.TrinidadGrid:
          lDatumList.AddRange( mTrinidadGridDatums );
          break;
        case DatumGroup.UTMItaly:
          lDatumList.AddRange( mUTMItalyDatums );
          break;
        case DatumGroup.WGS84Only:
          lDatumList.AddRange( mWGS84OnlyDatums );
          break;
        case DatumGroup.WisconsinCounty:
          lDatumList.AddRange( mWisconsinCountyDatums );
          break;

        case DatumGroup.General:
          // This case replaces the list object instead of adding to it. The empty list created at
          // the top of the method is discarded.
          lDatumList = DatumConvertor.GetDatumList( true );
          break;

        // Reached only by a DatumGroup value that has no case above. If the assert call returns,
        // the method returns the list still empty.
        default:
          exc.Assert( false );
          break;
      }

      return lDatumList;
    }


    /// <summary>
    /// Same lookup-then-switch pattern as GetDatumList, but over UnitGroup. An unknown ProjSys
    /// returns an empty UnitList. Example: GEO maps to Angular and yields four units, degrees,
    /// seconds, radians and grades. SPCS maps to StatePlane and yields meters, US feet and
    /// international feet.
    /// </summary>
    public static UnitList GetUnitList( ProjSys aProjSys )
    {
      UnitList lUnitList = new UnitList();
      int lProjInfoIdx = GetProjectionInfoIdx( aProjSys );

      if( lProjInfoIdx == -1 )
      {
        return lUnitList;
      }

      switch( mProjInfoList[ lProjInfoIdx ].mUnitGroup )
      {
        case UnitGroup.Angular:
          lUnitList.AddRange( mAngularUnits );
          break;
        case UnitGroup.Linear:
          lUnitList.AddRange( mLinearUnits );
          break;
        case UnitGroup.Metric:
          lUnitList.AddRange( mMetricUnits );
          break;
        case UnitGroup.StatePlane:
          lUnitList.AddRange( mStatePlaneUnits );
          break;
        // Reached only by a UnitGroup value without a case. If the assert call returns, the list
        // comes back empty.
        default:
          exc.Assert( false );
          break;
      }

      return lUnitList;
    }

    /// <summary>
    /// Five units, the US and international feet and inches and the miles, take their names from
    /// Localization by fixed keys. Every other unit is named by ProjectionUtils.UnitToString with a
    /// false flag. Each branch assigns sName, so the initial empty string is never returned as
    /// such.
    /// </summary>
    public static string GetUnitDisplayName( Unit aUnit )
    {
      string sName = "";

      if( Unit.US_FEET == aUnit )
      {
        sName = Localization.GetString( "core_feet_us" );
      }
      else if( Unit.INTERNATIONAL_FEET == aUnit )
      {
        sName = Localization.GetString( "core_feet_international" );
      }
      else if( Unit.MILES == aUnit )
      {
        sName = Localization.GetString( "core_miles_us" );
      }
      else if( Unit.INCHES == aUnit )
      {
        sName = Localization.GetString( "core_inches_us" );
      }
      else if( Unit.INTERNATIONAL_INCHES == aUnit )
      {
        sName = Localization.GetString( "core_inches_international" );
      }
      else
      {
        // The fallback covers every unit in the arrays below except the five handled above, for
        // example METERS or CLARKE_LINKS.
        sName = ProjectionUtils.UnitToString( aUnit, false );
      }

      return sName;
    }

    /// <summary>
    /// Returns the index of the first matching row, or -1 when none matches. If a ProjSys appeared
    /// twice in mProjInfoList, only its first row would ever be used by GetDatumList and
    /// GetUnitList.
    /// </summary>
    private static int GetProjectionInfoIdx( ProjSys aProjSys )
    {
      for( int i = 0; i < mProjInfoList.Length; i++ )
      {
        if( mProjInfoList[ i ].mProjSys == aProjSys )
        {
          return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// Every value except General has its own Datum array and a case in GetDatumList. A new value
    /// needs both, or GetDatumList falls into its default branch.
    /// </summary>
    private enum DatumGroup
    {
      AustralianMapGrid,
      AustrianGrid,
      BelgiumGrid,
      BesselCDF,
      BesselGenova,
      BesselItaly,
      Croatia,
      DutchGrid,
      GaussKruegerArgentina,
      GaussKruegerSlovenia,
      GreekGrid,
      HungaryGrid,
      IndianaCounty,
      IrishGrid,
      ItalyGeo,
      IsraelGridNew,
      IsraelGridOld,
      Laborde,
      Lambert,
      Lambert93,
      LowranceOnly,
      MapGridOfAustralia,
      MinnesotaCounty,
      NewZealandMapGrid,
      NewZealandTransMerc,
      Poland,
      StatePlane,
      SwedishGridRT90,
      SwedishGridSWEREF99,
      SwissGrid,
      SwissGridLV95,
      TrinidadGrid,
      UTMItaly,
      WGS84Only,
      WisconsinCounty,
      General
    }

    /// <summary>
    /// Each value selects one Unit array in GetUnitList. Adding a value without a matching case
    /// sends lookups to the default branch.
    /// </summary>
    private enum UnitGroup
    {
      Angular,
      Linear,
      Metric,
      StatePlane
    }

    /// <summary>
    /// One row of mProjInfoList. The two group fields are resolved into concrete lists only when
    /// GetDatumList or GetUnitList is called.
    /// </summary>
    private struct ProjectionInfo
    {
      public ProjSys mProjSys;
      public DatumGroup mDatumGroup;
      public UnitGroup mUnitGroup;

      public ProjectionInfo( ProjSys aProjSys, DatumGroup aDatumGroup, UnitGroup aUnitGroup )
      {
        mProjSys = aProjSys;
        mDatumGroup = aDatumGroup;
        mUnitGroup = aUnitGroup;
      }
    }

    /// <summary>
    /// Holds the same seven datums, in the same order, as mMapGridOfAustraliaDatums, so both groups
    /// produce identical lists.
    /// </summary>
    private static Datum[] mAustralianMapGridDatums =
    {
      Datum.AUSTRALIAN_GEODETIC_1966,
      Datum.AUSTRALIAN_GEODETIC_1984,
      Datum.GEODETIC_DATUM_1949,
      Datum.GDA94,
      Datum.NZGD_2000,
      Datum.WGS_72,
      Datum.WGS_84
    };

    private static Datum[] mAustrianGridDatums =
    {
      Datum.MGI_AUSTRIA,
      Datum.WGS_84
    };

    private static Datum[] mBelgiumGridDatums =
    {
      Datum.BD72,
      Datum.WGS_84
    };

    private static Datum[] mBesselCDFDatums =
    {
      Datum.BESSEL_1841_CASTANEA_DELLE_FURIE
    };

    private static Datum[] mBesselGenovaDatums =
    {
      Datum.BESSEL_1841_GENOVA
    };

    /// <summary>
    /// Contains the two single-datum Bessel groups' entries, BESSEL_1841_GENOVA and
    /// BESSEL_1841_CASTANEA_DELLE_FURIE, plus MONTE_MARIO.
    /// </summary>
    private static Datum[] mBesselItalyDatums =
    {
      Datum.BESSEL_1841_GENOVA,
      Datum.BESSEL_1841_MONTE_MARIO,
      Datum.BESSEL_1841_CASTANEA_DELLE_FURIE
    };

    private static Datum[] mCroatiaDatums =
    {
      Datum.EUROPEAN_DATUM_1950,
      Datum.EUROPEAN_DATUM_1979,
      Datum.ETRS89,
      Datum.CROATIA_HDKS,
      Datum.HTRS96,
      Datum.MGI_CROATIA_SERBIA,
      Datum.MGI_SLOVENIA,
      Datum.WGS_84
    };

    private static Datum[] mDutchGridDatums =
    {
      Datum.DUTCH,
      Datum.WGS_84
    };

    private static Datum[] mGaussKruegerArgentinaDatums =
    {
      Datum.CAMPO_INCHAUSPE,
      Datum.SOUTH_AMERICA_1969,
      Datum.WGS_84
    };

    private static Datum[] mGaussKruegerSloveniaDatums =
    {
      Datum.D_48_SLOVENIA
    };

    private static Datum[] mGreekGridDatums =
    {
      Datum.GGRS87
    };

    private static Datum[] mHungaryGridDatums =
    {
      Datum.HD72
    };

    private static Datum[] mIndianaCountyDatums =
    {
      Datum.NAD83,
      Datum.NAD83_INDIANA,
      Datum.NAD83_NSRS2007,
      Datum.NAD83_NSRS2011,
      Datum.NAD27_CONUS
    };

    private static Datum[] mIrishGridDatums =
    {
      Datum.IRELAND_1965,
      Datum.IRELAND_1975
    };

    /// <summary>
    /// Starts with the three mBesselItalyDatums entries in the same order, then adds ED50_ITALY,
    /// two ROME_1940 variants and WGS_84.
    /// </summary>
    private static Datum[] mItalyGeoDatums =
    {
      Datum.BESSEL_1841_GENOVA,
      Datum.BESSEL_1841_MONTE_MARIO,
      Datum.BESSEL_1841_CASTANEA_DELLE_FURIE,
      Datum.ED50_ITALY,
      Datum.ROME_1940,
      Datum.ROME_1940_ROME,
      Datum.WGS_84
    };

    /// <summary>
    /// The field name's spelling must match its use in the IsraelGridNew case of GetDatumList.
    /// </summary>
    private static Datum[] mIsraelGridNewdDatums =
    {
      Datum.NEW_ISRAELI
    };

    private static Datum[] mIsraelGridOldDatums =
    {
      Datum.OLD_ISRAELI
    };

    private static Datum[] mLabordeDatums =
    {
      Datum.TANANARIVE_1925,
      Datum.TANANARIVE_1925_PARIS
    };

    private static Datum[] mLambertDatums =
    {
      Datum.EUROPEAN_DATUM_1950,
      Datum.NTF_FRANCE_GREENWICH,
      Datum.NTF_FRANCE_PARIS,
      Datum.WGS_84
    };

    private static Datum[] mLambert93Datums =
    {
      Datum.RGF_93
    };

    private static Datum[] mLowranceOnlyDatums =
    {
      Datum.LOWRANCE
    };

    private static Datum[] mMapGridOfAustraliaDatums =
    {
      Datum.AUSTRALIAN_GEODETIC_1966,
      Datum.AUSTRALIAN_GEODETIC_1984,
      Datum.GEODETIC_DATUM_1949,
      Datum.GDA94,
      Datum.NZGD_2000,
      Datum.WGS_72,
      Datum.WGS_84
    };

    /// <summary>
    /// Ordered as the four NAD83 variants first, then the county datums, and NAD27_CONUS last.
    /// Callers receive this order unchanged.
    /// </summary>
    private static Datum[] mMinnesotaCountyDatums =
    {
      Datum.NAD83,
      Datum.NAD83_MINNESOTA,
      Datum.NAD83_NSRS2007,
      Datum.NAD83_NSRS2011,
      Datum.MN_ANOKA,
      Datum.MN_BECKER,
      Datum.MN_BELTRAMI_NORTH,
      Datum.MN_BELTRAMI_SOUTH,
      Datum.MN_BENTON,
      Datum.MN_BIG_STONE,
      Datum.MN_BLUE_EARTH,
      Datum.MN_BROWN,
      Datum.MN_CARLTON,
      Datum.MN_CARVER,
      Datum.MN_CASS_NORTH,
      Datum.MN_CASS_SOUTH,
      Datum.MN_CHIPPEWA,
      Datum.MN_CHISAGO,
      Datum.MN_COOK_NORTH,
      Datum.MN_COOK_SOUTH,
      Datum.MN_COTTONWOOD,
      Datum.MN_CROW_WING,
      Datum.MN_DAKOTA,
      Datum.MN_DODGE,
      Datum.MN_DOUGLAS,
      Datum.MN_FARIBAULT,
      Datum.MN_FILLMORE,
      Datum.MN_FREEBORN,
      Datum.MN_GOODHUE,
      Datum.MN_GRANT,
      Datum.MN_HENNEPIN,
      Datum.MN_HOUSTON,
      Datum.MN_ISANTI,
      Datum.MN_ITASCA_NORTH,
      Datum.MN_ITASCA_SOUTH,
      Datum.MN_JACKSON,
      Datum.MN_KANABEC,
      Datum.MN_KANDIYOHI,
      Datum.MN_KITTSON,
      Datum.MN_KOOCHICHING,
      Datum.MN_LAC_QUI_PARLE,
      Datum.MN_LAKE_OF_THE_WOODS_NORTH,
      Datum.MN_LAKE_OF_THE_WOODS_SOUTH,
      Datum.MN_LE_SUEUR,
      Datum.MN_LINCOLN,
      Datum.MN_LYON,
      Datum.MN_MCLEOD,
      Datum.MN_MAHNOMEN,
      Datum.MN_MARSHALL,
      Datum.MN_MARTIN,
      Datum.MN_MEEKER,
      Datum.MN_MORRISON,
      Datum.MN_MOWER,
      Datum.MN_MURRAY,
      Datum.MN_NICOLLET,
      Datum.MN_NOBLES,
      Datum.MN_NORMAN,
      Datum.MN_OLMSTED,
      Datum.MN_OTTERTAIL,
      Datum.MN_PENNINGTON,
      Datum.MN_PINE,
      Datum.MN_PIPESTONE,
      Datum.MN_POLK,
      Datum.MN_POPE,
      Datum.MN_RAMSEY,
      Datum.MN_RED_LAKE,
      Datum.MN_REDWOOD,
      Datum.MN_RENVILLE,
      Datum.MN_RICE,
      Datum.MN_ROCK,
      Datum.MN_ROSEAU,
      Datum.MN_ST_LOUIS,
      Datum.MN_ST_LOUIS_NORTH,
      Datum.MN_ST_LOUIS_CENTRAL,
      Datum.MN_ST_LOUIS_SOUTH,
      Datum.MN_SCOTT,
      Datum.MN_SHERBURNE,
      Datum.MN_SIBLEY,
      Datum.MN_STEARNS,
      Datum.MN_STEELE,
      Datum.MN_STEVENS,
      Datum.MN_SWIFT,
      Datum.MN_TODD,
      Datum.MN_TRAVERSE,
      Datum.MN_WABASHA,
      Datum.MN_WADENA,
      Datum.MN_WASECA,
      Datum.MN_WATONWAN,
      Datum.MN_WINONA,
      Datum.MN_WRIGHT,
      Datum.MN_YELLOW_MEDICINE,
      Datum.NAD27_CONUS
    };

    private static Datum[] mNewZealandMapGridDatums =
    {
      Datum.GEODETIC_DATUM_1949,
      Datum.NZGD_2000
    };

    private static Datum[] mNewZealandTransMercDatums =
    {
      Datum.NZGD_2000
    };

    private static Datum[] mPolandDatums =
    {
      Datum.ETRS89,
      Datum.WGS_84
    };

    /// <summary>
    /// The datum set for DatumGroup.StatePlane, which the SPCS row uses. Like the county groups, it
    /// includes NAD83, NAD83_NSRS2007 and NAD83_NSRS2011.
    /// </summary>
    private static Datum[] mStatePlaneDatums =
    {
      Datum.AMERICAN_SAMOA_1962,
			Datum.NAD27,
      Datum.NAD27_CONUS,
      Datum.NAD27_ALASKA,
      Datum.NAD27_ALEUTIANS_EAST,
      Datum.NAD27_ALEUTIANS_WEST,
      Datum.NAD27_MICHIGAN,
      Datum.NAD83,
      Datum.NAD83_NSRS2007,
      Datum.NAD83_NSRS2011,
      Datum.NAD83_PA11,
      Datum.NAD83_MA11,
      Datum.NAD83_ALABAMA,
      Datum.NAD83_ARIZONA,
      Datum.NAD83_ARKANSAS,
      Datum.NAD83_CALIFORNIA_NORTH,
      Datum.NAD83_CALIFORNIA_SOUTH,
      Datum.NAD83_COLORADO,
      Datum.NAD83_FLORIDA,
      Datum.NAD83_GEORGIA,
      Datum.NAD83_HAWAII,
      Datum.NAD83_ILLINOIS,
      Datum.NAD83_INDIANA,
      Datum.NAD83_IOWA,
      Datum.NAD83_KANSAS,
      Datum.NAD83_KENTUCKY,
      Datum.NAD83_LOUISIANA,
      Datum.NAD83_MAINE,
      Datum.NAD83_MARYLAND,
      Datum.NAD83_MICHIGAN,
      Datum.NAD83_MINNESOTA,
      Datum.NAD83_MISSISSIPPI,
      Datum.NAD83_MISSOURI,
      Datum.NAD83_MONTANA_EAST,
      Datum.NAD83_MONTANA_WEST,
      Datum.NAD83_NEBRASKA,
      Datum.NAD83_NEVADA,
      Datum.NAD83_NEW_ENGLAND,
      Datum.NAD83_NEW_JERSEY,
      Datum.NAD83_NEW_MEXICO,
      Datum.NAD83_NEW_YORK,
      Datum.NAD83_NORTH_CAROLINA,
      Datum.NAD83_NORTH_DAKOTA,
      Datum.NAD83_OHIO,
      Datum.NAD83_OKLAHOMA,
      Datum.NAD83_PENNSYLVANIA,
      Datum.NAD83_PUERTO_RICO,
      Datum.NAD83_SOUTH_CAROLINA,
      Datum.NAD83_SOUTH_DAKOTA,
      Datum.NAD83_TENNESSEE,
      Datum.NAD83_TEXAS_EAST,
      Datum.NAD83_TEXAS_WEST,
      Datum.NAD83_UTAH,
      Datum.NAD83_VIRGINIA,
      Datum.NAD83_WASHINGTON,
      Datum.NAD83_WEST_VIRGINIA,
      Datum.NAD83_WISCONSIN,
      Datum.NAD83_WYOMING,
      Datum.OLD_HAWAIIAN_MEAN
    };

    private static Datum[] mSwedishGridRT90Datums =
    {
      Datum.RT90
    };

    private static Datum[] mSwedishGridSWEREF99Datums =
    {
      Datum.SWEREF99
    };

    private static Datum[] mSwissGridDatums =
    {
      Datum.CH1903
    };

    private static Datum[] mSwissGridLV95Datums =
    {
      Datum.CH1903_PLUS
    };

    private static Datum[] mTrinidadGridDatums =
    {
      Datum.TRINIDAD_1903
    };

    private static Datum[] mUTMItalyDatums =
    {
      Datum.ED50_ITALY,
      Datum.WGS_84
    };

    private static Datum[] mWGS84OnlyDatums =
    {
      Datum.WGS_84
    };

    /// <summary>
    /// Same layout as the Minnesota list: NAD83 variants, then county datums, then NAD27_CONUS at
    /// the end.
    /// </summary>
    private static Datum[] mWisconsinCountyDatums =
    {
      Datum.NAD83,
      Datum.NAD83_WISCONSIN,
      Datum.NAD83_NSRS2007,
      Datum.NAD83_NSRS2011,
      Datum.WI_BURNETT,
      Datum.WI_CHIPPEWA,
      Datum.WI_DOUGLAS,
      Datum.WI_MARATHON,
      Datum.WI_SHEBOYGAN,
      Datum.WI_TAYLOR,
      Datum.NAD27_CONUS
    };
 
    /// <summary>
    /// Used only through UnitGroup.Angular, which the GEO row selects. None of these four units has
    /// a localized branch in GetUnitDisplayName.
    /// </summary>
    private static Unit[] mAngularUnits =
    {
      Unit.ARC_DEGREES,
      Unit.ARC_SECONDS,
      Unit.RADIANS,
      Unit.GRADES 
    };

    /// <summary>
    /// Used through UnitGroup.Linear by the LAMCC, MERCAT, TM and UTM rows. It includes all five
    /// units that GetUnitDisplayName names through Localization.
    /// </summary>
    private static Unit[] mLinearUnits =
    {
      Unit.METERS,
      Unit.US_FEET,
      Unit.INTERNATIONAL_FEET,
      Unit.NAUTICAL_MILES,
      Unit.MILES,
      Unit.CENTIMETERS,
      Unit.MILLIMETERS,
      Unit.KILOMETERS,
      Unit.YARDS,
      Unit.INDIAN_YARD,
      Unit.CLARKE_YARD,
      Unit.SEARS_YARD,
      Unit.CLARKE_FEET,
      Unit.CAPE_FEET,
      Unit.GOLD_COAST_FEET,
      Unit.SEARS_FEET,
      Unit.INCHES,
      Unit.INTERNATIONAL_INCHES,
      Unit.LINKS,
      Unit.CLARKE_LINKS,
      Unit.CHAINS_BENOIT,
      Unit.CHAINS_SEARS,
      Unit.BRITISH_CHAIN_SEARS_1922_TRUNC,
		  Unit.GERMAN_LEGAL_METER
    };

    /// <summary>
    /// Its four units also appear in mLinearUnits, in the same relative order.
    /// </summary>
    private static Unit[] mMetricUnits =
    {
      Unit.METERS,
      Unit.CENTIMETERS,
      Unit.MILLIMETERS,
      Unit.KILOMETERS
    };

    /// <summary>
    /// Its three units also appear in mLinearUnits. US_FEET and INTERNATIONAL_FEET get localized
    /// display names.
    /// </summary>
    private static Unit[] mStatePlaneUnits =
    {
      Unit.METERS,
      Unit.US_FEET,
      Unit.INTERNATIONAL_FEET
    };

    /// <summary>
    /// The root table for every lookup above, with six rows. Its order sets the order of
    /// GetProjSysList, and first-match lookup reads it top to bottom. GEO pairs General datums with
    /// angular units, and SPCS uses the StatePlane groups for both datums and units. The other four
    /// rows use General datums with linear units.
    /// </summary>
    private static ProjectionInfo[] mProjInfoList =
    {
      new ProjectionInfo( ProjSys.GEO, DatumGroup.General, UnitGroup.Angular ),
      new ProjectionInfo( ProjSys.LAMCC, DatumGroup.General, UnitGroup.Linear ),
      new ProjectionInfo( ProjSys.MERCAT, DatumGroup.General, UnitGroup.Linear ),
      new ProjectionInfo( ProjSys.SPCS, DatumGroup.StatePlane, UnitGroup.StatePlane ),
      new ProjectionInfo( ProjSys.TM, DatumGroup.General, UnitGroup.Linear ),
      new ProjectionInfo( ProjSys.UTM, DatumGroup.General, UnitGroup.Linear )
    };
  }
}

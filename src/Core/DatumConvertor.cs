/*
 * Looks up datums and ellipsoids in static tables and moves a latitude/longitude pair from one
 * datum to another. Names, abbreviations, ellipsoids, prime meridians and parent links come from a
 * linear scan of the datum table. Ellipsoid axes are read from a table indexed by the Ellipsoid
 * value, then stored in a dictionary together with the derived flattening, eccentricities and
 * shifts from GRS 1980. ConvertDatum first turns the four parent datums that own bounds tables
 * (NAD27, Pulkovo 1942, NAD83 CSRS and SAD69) into a regional child by testing the point against
 * ordered rectangles. It then takes both datums' parameters from a small most-recently-used cache
 * kept under a lock, and shifts the longitude to and from Greenwich by each datum's prime
 * meridian. The bounds of a child datum come from its parent's rectangle table, with the whole
 * world as the fallback.
 */
using System;
using System.Collections.Generic;

namespace WelvaZo.Core
{
	/// <summary>
	/// All state is static. The tables are built once when the type is initialised and are read by
	/// every method, while mDatumInfoCache and mEllipsoidMap grow as datums and ellipsoids are
	/// first asked for. Static field initialisers run in text order, so mDatumInfoCache receives
	/// mMaxDatumInfoCacheSize as 20 because that field is declared just above it.
	/// </summary>
	public static class DatumConvertor
	{
		// Section 0) Support classes and data members

		#region Support Classes and Members
		private static int mMaxDatumInfoCacheSize = 20;
		/// <summary>
		/// Holds at most 20 entries, with the newest at index 0. The 20 here is handed to the
		/// ListEx constructor; the size limit itself is kept by the count check in
		/// GetDatumCachedInfo, which drops the last entry before inserting once the count reaches
		/// 20.
		/// </summary>
		private static DatumInfoCache mDatumInfoCache = new DatumInfoCache(mMaxDatumInfoCacheSize);
		/// <summary>
		/// Every read, reorder, insert and removal of mDatumInfoCache in GetDatumCachedInfo happens
		/// inside a lock on this object. A hit can move an entry and a miss can evict one, so the
		/// search loop and the list edits must not interleave between threads.
		/// </summary>
		private static object mDatumCacheLock = new object();


		// Datum Parameters
		public class DatumParameters
		{
			/// <summary>
			/// Key matched by GetDatumParameters. The first row with this value wins, and a datum
			/// with no row makes the name and abbreviation getters return an empty string.
			/// </summary>
			public Datum				mDatum;					// Datum for which parameters are provided
			/// <summary>
			/// NONE marks a top-level datum. A child row points at its parent here, and
			/// GetParentDatum follows this one link without walking further up. GetDatumBounds uses
			/// the parent's bounds table, and GetDatumList leaves children out unless asked to
			/// include them; a row whose parent is itself also counts as top-level there.
			/// </summary>
			public Datum				mParentDatum;			// Used for child datums
			/// <summary>
			/// Key passed to GetEllipsoidParameters. GetDatumEllipsoid returns it, and
			/// GetParentDatum compares it with the parent's value when aRequireSameEllipsoid is
			/// set.
			/// </summary>
			public Ellipsoid			mEllipsoid;				// From Ellipsoid enum
			public double				mDeltaX;				// dX from WGS84 in meters
			public double				mDeltaY;				// dY from WGS84 in meters
			public double				mDeltaZ;				// dZ from WGS84 in meters
			/// <summary>
			/// ConvertDatum adds the source value to the input longitude to reach Greenwich and
			/// subtracts the target value on the way out; zero skips the shift. Negative values
			/// occur, as in the rows named FERRO with -17.66666667.
			/// </summary>
			public double				mPrimeMeridian;			// from Greenwich in decimal deg
			public string				mPrimeMeridianName;		// name of prime meridian used
			/// <summary>
			/// Returned by GetDatumName, and by GetDatumString when the abbreviation is shared with
			/// another row.
			/// </summary>
			public string				mName;					// name of the datum
			/// <summary>
			/// Not unique across rows. Most NAD27 regional children reuse NAD27, and the three
			/// Italian Bessel rows share BESSEL with the Greenwich one, which is why GetDatumString
			/// searches for other rows with the same value.
			/// </summary>
			public string				mAbbr;					// abbreviation of the datum

			/// <summary>
			/// Empty row with NONE datums, NO_ELLIPSOID and zero shifts. The strings start empty
			/// rather than null, so an unfilled row behaves like a row with no abbreviation in the
			/// String.IsNullOrEmpty and == tests of GetDatumString.
			/// </summary>
			public DatumParameters()
			{
				mDatum = Datum.NONE;
				mParentDatum = Datum.NONE;
				mEllipsoid = Ellipsoid.NO_ELLIPSOID;
				mDeltaX = 0;
				mDeltaY = 0;
				mDeltaZ = 0;
				mPrimeMeridian = 0;
				mPrimeMeridianName = "";
				mName = "";
				mAbbr = "";
			}

			/// <summary>
			/// Table constructor. The last three arguments default to the Greenwich meridian (0.0,
			/// empty name) and to no parent, and the table rows pass all ten positionally in the
			/// order listed in the comment above mDatumParams.
			/// </summary>
			public DatumParameters(Datum aDatum, Ellipsoid aEllipsoid,
			                       double aDeltaX, double aDeltaY, double aDeltaZ,
			                       string aStrName, string aStrAbbr, double aPrimeMeridian = 0.0, string aPrimeMeridianName = "", Datum aParentDatum = Datum.NONE)
			{
				mDatum = aDatum;
				// Stored as given. Nothing checks here that the parent has a row of its own;
				// GetParentDatum looks it up only when it is asked for.
				mParentDatum = aParentDatum;
				mEllipsoid = aEllipsoid;
				mDeltaX = aDeltaX;
				mDeltaY = aDeltaY;
				mDeltaZ = aDeltaZ;
				mPrimeMeridian = aPrimeMeridian;
				mPrimeMeridianName = aPrimeMeridianName;
				mName = aStrName;
				mAbbr = aStrAbbr;
			}
		}


		// Ellipsoid Parameters
		public class EllipsoidParameters
		{
			public double				mMajorAxis;		// semi-major axis of ellipsoid (meters)
			public double				mMinorAxis;		// semi-minor axis of ellipsoid (meters)
			/// <summary>
			/// Set by GetEllipsoidParameters to the GRS 1980 major axis minus this major axis, so a
			/// larger ellipsoid gives a negative value: Clarke 1866 gives 6378137 - 6378206.4 =
			/// -69.4 m.
			/// </summary>
			public double				mDeltaA;		// radius shift (meters)
			/// <summary>
			/// GRS 1980 flattening minus this flattening. It is 0 for GRS 1980 itself and about
			/// 1.6e-11 for WGS84, whose minor axis differs from the GRS 1980 one by about 0.0001 m.
			/// </summary>
			public double				mDeltaF;		// flattening shift (unitless)
			/// <summary>
			/// Computed as 1 - b/a from the two axes, so every sphere row, with equal axes, gets
			/// exactly 0.
			/// </summary>
			public double				mFlattening;	// flattening
			/// <summary>
			/// Computed as 2f - f², which equals (a² - b²)/a². It is about 0.00669438 for GRS 1980
			/// and 0 for spheres.
			/// </summary>
			public double				mEccSquared;	// eccentricity squared
			/// <summary>
			/// Computed as (a² - b²)/b², so it is measured against the minor axis rather than the
			/// major one. It is about 0.0067395 for GRS 1980 and 0 for spheres.
			/// </summary>
			public double				mEcc2Squared;	// second eccentricity squared

			/// <summary>
			/// Fields start at zero. GetEllipsoidParameters fills every one of them before the
			/// object is stored in mEllipsoidMap and handed out.
			/// </summary>
			public EllipsoidParameters()
			{ }
		}


		// Datum Bounds
		private class DatumBounds
		{
			/// <summary>
			/// Regional child that GetDatumFromBounds returns when the point lies inside mBounds;
			/// GetDatumBounds matches rows against it.
			/// </summary>
			public Datum mDatum;
			/// <summary>
			/// Built in (west, south, east, north) order, so x is longitude and y is latitude.
			/// GetDatumFromBounds passes (aLon, aLat) to IsPointInRect in that order.
			/// </summary>
			public Rectangle2Dd mBounds;

			/// <summary>
			/// Regions that cross the 180° meridian are entered as two rows for the same datum,
			/// each with west less than east. NAD27_ALASKA, for example, has one row from -180 to
			/// -127 and one from 165 to 180.
			/// </summary>
			public DatumBounds(Datum aDatum, double aWest, double aSouth, double aEast, double aNorth)
			{
				mDatum = aDatum;
				mBounds = new Rectangle2Dd(aWest, aSouth, aEast, aNorth);
			}
		}


		// Ellipsoid Map
		private class EllipsoidMap : Dictionary<Ellipsoid, EllipsoidParameters>
		{ }


		// Ellipsoid Info
		private struct EllipsoidInfo
		{
			/// <summary>
			/// Semi-major axis in meters, read by GetEllipsoidAxes. The sphere rows repeat the same
			/// value in mMinor.
			/// </summary>
			public double mMajor;
			public double mMinor;
			public string mName;

			/// <summary>
			/// Rows are positional: the Ellipsoid enum value is the array index. A row inserted or
			/// removed moves every later ellipsoid onto the wrong axes, and the trailing comments
			/// in mEllipsoidInfo name the value each position serves.
			/// </summary>
			public EllipsoidInfo(double aMajor, double aMinor, string aName)
			{
				mMajor = aMajor;
				mMinor = aMinor;
				mName = aName;
			}
		}

		// Datum Cache
		private struct DatumCacheInfo
		{
			/// <summary>
			/// Set to the requested datum even when no parameter row exists. It equals UNKNOWN only
			/// when UNKNOWN itself was requested, and ConvertDatum rejects that case.
			/// </summary>
			public Datum mDatum;
			/// <summary>
			/// Null when mDatumParams has no row for mDatum. Such entries are still cached and
			/// still take one of the 20 slots.
			/// </summary>
			public DatumParameters mDatumParams;
			/// <summary>
			/// On a cache miss, GetDatumCachedInfo fills this from the row's ellipsoid by calling
			/// GetEllipsoidParameters, so it holds the instance kept in mEllipsoidMap. It stays
			/// null when there is no parameter row.
			/// </summary>
			public EllipsoidParameters mEllipsoidParams;

			/// <summary>
			/// Leaves mEllipsoidParams null. The caller fills it afterwards, once it knows the
			/// parameters exist.
			/// </summary>
			public DatumCacheInfo(Datum aDatum, DatumParameters aDatumParams)
			{
				mDatum = aDatum;
				mDatumParams = aDatumParams;
				mEllipsoidParams = null;
			}
		}

		/// <summary>
		/// List of cache entries with the most recently used near the front. GetDatumCachedInfo is
		/// the only code shown that reads or changes it.
		/// </summary>
		private class DatumInfoCache : ListEx<DatumCacheInfo>
		{
			/// <summary>
			/// Parameterless constructor. The static field uses the capacity overload instead.
			/// </summary>
			public DatumInfoCache()
			{ }

			/// <summary>
			/// Passes the capacity straight to ListEx.
			/// </summary>
			public DatumInfoCache(int aCapacity) : base(aCapacity)
			{ }
		}

		#endregion // End Support Classes and Data Members


		// Section 1) Datum Member Methods / Operations

		#region Public Datum Methods
		// Returns the list name of the datum
		public static string GetDatumName(Datum aDatum)
		{
			// A datum with no row in mDatumParams yields an empty string rather than null.
			DatumParameters lParams = GetDatumParameters(aDatum);
			if (lParams != null)
				return lParams.mName;
			else
				return "";
		}

		// Returns the abbreviation, or the name if another datum shares the abbreviation
		public static string GetDatumString(Datum aDatum)
		{
			// Each getter scans the whole table once. An unknown datum makes both strings empty,
			// and the method then returns the empty abbreviation.
			string sName = GetDatumName(aDatum);
			string sAbbr = GetDatumAbbr(aDatum);
			// An empty abbreviation skips the duplicate scan and is returned as it is.
			if (!String.IsNullOrEmpty(sAbbr))
			{
				// Determine if there are duplicates
				foreach (DatumParameters lParams in mDatumParams)
				{
					// Any other row with the same abbreviation makes it ambiguous.
					// AIN_EL_ABD_BAHRAIN and AIN_EL_ABD_SAUDI both use "AIN EL ABD", so each gets
					// its full name, while WGS_84's "WGS84" appears in no other row and is
					// returned. The comparison is an exact, case-sensitive string match.
					if (lParams.mDatum != aDatum && lParams.mAbbr == sAbbr)
					{
						// Not unique, return name
						return sName;
					}
				}
			}

			// Reached when the abbreviation is unique or empty.
			return sAbbr;
		}

		/// <summary>
		/// Returns the empty string for any datum; the argument is not read.
		/// </summary>
		public static string GetDatumSuffix(Datum aDatum)
		{
			return "";
		}

		/// <summary>
		/// Same lookup as GetDatumName, but for mAbbr. It returns an empty string for a datum with
		/// no row.
		/// </summary>
		public static string GetDatumAbbr(Datum aDatum)
		{
			DatumParameters lParams = GetDatumParameters(aDatum);
			if (lParams != null)
				return lParams.mAbbr;
			else
				return "";
		}

		/// <summary>
		/// Linear scan of mDatumParams in table order. The first row whose mDatum matches is
		/// returned, and null when none does. Most lookups in this class go through it, so each
		/// call can cost a pass over the whole table; ConvertDatum avoids repeating it by way of
		/// the cached entries from GetDatumCachedInfo.
		/// </summary>
		public static DatumParameters GetDatumParameters(Datum aDatum)
		{
			foreach (DatumParameters lParams in mDatumParams)
			{
				if (lParams.mDatum == aDatum)
					return lParams;
			}
			// Null rather than an empty row. Callers test for it and fall back to empty strings,
			// UNKNOWN_ELLIPSOID, 0.0 or the datum itself.
			return null;
		}

		/// <summary>
		/// Returns the union of the rectangles listed for this datum in its parent's bounds table,
		/// or the whole world when there are none. NAD27_CONUS resolves to parent NAD27, uses
		/// mDatumBoundsNAD27 and gets its one CONUS box. NAD27 is its own parent, so all sixteen
		/// NAD27 rows are merged. NAD27_MICHIGAN has parent NAD27 but no row in that table, and
		/// ED_ENG's parent ED_50 has no table, so both get the world.
		/// </summary>
		public static Rectangle2Dd GetDatumBounds(Datum aDatum)
		{
			// Use bounding rectangle from parent datum
			Datum parentDatum = GetParentDatum(aDatum);

			// Only the four parents handled by GetDatumBoundsTable have tables. Any other parent
			// gives null and falls through to the world rectangle.
			DatumBounds[] lBoundsList = GetDatumBoundsTable(parentDatum);
			if (lBoundsList != null)
			{
				Rectangle2Dd lBounds = new Rectangle2Dd();
				// Stays true until the first matching rectangle is taken. A value still true after
				// the loop means no row matched, and the method falls through to the world
				// rectangle.
				bool lBoundsSet = true;

				// True when aDatum has no parent, or is the parent itself. In that case every row
				// of the table counts, not only the rows that name aDatum.
				bool useAll = (aDatum == parentDatum);

				// Scans every row of the table; with useAll each row matches.
				for (int i = 0; i < lBoundsList.Length; i++)
				{
					// For a child, only the rows naming it count. NAD27_ALASKA has two rows, one
					// on each side of 180°, and both are merged.
					if (useAll || aDatum == lBoundsList[i].mDatum)
					{
						// Each table rectangle is checked with IsNormalized before it is used.
						exc.Assert(lBoundsList[i].mBounds.IsNormalized(), @"D:\Development\SELVOVAN\GMM_Trunk\Core\Projections\DatumConvertor.cs", @"GetDatumBounds", 961);
						if (lBoundsSet)
						{
							// The first match is assigned directly rather than unioned, so the
							// default Rectangle2Dd created above never takes part in the union.
							// Later matches go through UnionWith.
							lBounds = lBoundsList[i].mBounds;
							lBoundsSet = false;
						}
						else
							lBounds.UnionWith(lBoundsList[i].mBounds);
					}
				}

				// If datum found in bounds list, return its bounds
				if (!lBoundsSet)
					return lBounds;
			}

			// otherwise, return world
			return new Rectangle2Dd(-180, -90, 180, 90);
		}

		/// <summary>
		/// Returns UNKNOWN_ELLIPSOID for a datum without a row. Otherwise it returns the row's own
		/// ellipsoid, which can differ from its parent's, as with NAD27_MICHIGAN.
		/// </summary>
		public static Ellipsoid GetDatumEllipsoid(Datum aDatum)
		{
			DatumParameters lParams = GetDatumParameters(aDatum);
			if (lParams == null)
				return Ellipsoid.UNKNOWN_ELLIPSOID;
			else
				return lParams.mEllipsoid;
		}

		/// <summary>
		/// Returns 0.0 both for Greenwich rows and for datums without a row, so the two cases
		/// cannot be told apart from the result.
		/// </summary>
		public static double GetDatumMeridian(Datum aDatum)
		{
			double dMeridian = 0.0;
			DatumParameters lParams = GetDatumParameters(aDatum);
			if (lParams != null)
				dMeridian = lParams.mPrimeMeridian;
			return dMeridian;
		}

		/// <summary>
		/// Builds the selectable list in table order. A row counts as top-level when its parent is
		/// NONE or itself; otherwise it is a child and is added only when aIncludeChildDatums is
		/// true. ED_50 is listed either way, while ED_ENG, whose parent is ED_50, appears only with
		/// the flag set.
		/// </summary>
		public static DatumList GetDatumList(bool aIncludeChildDatums)
		{
			// Sized to the whole table, the largest result possible.
			DatumList lList = new DatumList(mDatumParams.Length);

			// Output keeps table order, so top-level datums and children come out as they are
			// listed in mDatumParams.
			foreach (DatumParameters lParams in mDatumParams)
			{
				bool lChildDatum = true;
				// A row that names itself as parent is treated as top-level, so it is kept when
				// children are excluded.
				if ((Datum.NONE == lParams.mParentDatum) || (lParams.mDatum == lParams.mParentDatum))
					lChildDatum = false;

				if (lChildDatum)
				{
					if (aIncludeChildDatums)
						lList.Add(lParams.mDatum);
				}
				else
					lList.Add(lParams.mDatum);
			}
			return lList;
		}

		/// <summary>
		/// Copies four values from the datum's ellipsoid parameters. When GetEllipsoidParameters
		/// returns null, the ref arguments keep whatever the caller put in them. aRadiusShift
		/// receives mDeltaA, the offset from the GRS 1980 major axis, not the mean radius that
		/// GetEllipsoidAxes computes.
		/// </summary>
		public static void GetSpheroidInfo(Datum aDatum, ref double aSemiMajorAxis,
		                                   ref double aSemiMinorAxis, ref double aRadiusShift,
		                                   ref double aFlattening)
		{
			// An unknown datum yields UNKNOWN_ELLIPSOID, which is then looked up like any other
			// Ellipsoid value.
			Ellipsoid lEllipsoid = GetDatumEllipsoid(aDatum);
			EllipsoidParameters lParams = GetEllipsoidParameters(lEllipsoid);
			if (lParams != null)
			{
				// All four outputs are written together from one parameter object, or none of them
				// is.
				aSemiMajorAxis = lParams.mMajorAxis;
				aSemiMinorAxis = lParams.mMinorAxis;
				aRadiusShift = lParams.mDeltaA;
				aFlattening = lParams.mFlattening;
			}
		}

		/// <summary>
		/// Returns the stored entry when there is one. Otherwise it derives the axes, shifts,
		/// flattening and eccentricities, stores the result in mEllipsoidMap and returns that same
		/// object, so later callers share one instance.
		/// </summary>
		public static EllipsoidParameters GetEllipsoidParameters(Ellipsoid aEllipsoid)
		{
			// A hit skips all the computation below.
			if (mEllipsoidMap.ContainsKey(aEllipsoid))
				return mEllipsoidMap[aEllipsoid];

			// Reference ellipsoid
			double lRefMajor = 0.0;
			double lRefMinor = 0.0;
			double lRefRadius = 0.0;
			// GRS 1980 is the reference every shift is measured from. This returns null only if
			// GetEllipsoidAxes rejects the GRS_1980 value, which it does for a negative index.
			if (!GetEllipsoidAxes(Ellipsoid.GRS_1980, ref lRefMajor, ref lRefMinor, ref lRefRadius))
				return null;

			// Starts from the GRS 1980 axes, so an ellipsoid value outside the table keeps them
			// and gets zero shifts instead of failing.
			double lMajor = lRefMajor;
			double lMinor = lRefMinor;
			double lRadius = lRefRadius;
			// The cast is used for the range test just below.
			int lIndex = (int)aEllipsoid;
			// GetEllipsoidAxes is consulted only for an index inside mEllipsoidInfo. A negative or
			// too-large value keeps the GRS 1980 axes from above, which gives mDeltaA = 0 and
			// mDeltaF = 0.
			if (lIndex >= 0 && lIndex < mEllipsoidInfo.Length && !GetEllipsoidAxes(aEllipsoid, ref lMajor, ref lMinor, ref lRadius))
				return null;

			// For GRS 1980 this is about 0.0033528107. For Bessel 1841 (a 6377397.155, b
			// 6356078.96284) the next line gives about 0.0033427732.
			double lRefFlattening = 1.0 - lRefMinor / lRefMajor;
			double lFlattening = 1.0 - lMinor / lMajor;

			EllipsoidParameters lParams = new EllipsoidParameters();
			lParams.mMajorAxis = lMajor;
			lParams.mMinorAxis = lMinor;
			// Reference minus this ellipsoid, positive when this one is smaller: Bessel 1841 gives
			// 6378137 - 6377397.155 = 739.845 m.
			lParams.mDeltaA = lRefMajor - lMajor;
			// About 0.0033528107 - 0.0033427732 = 1.0038e-5 for Bessel 1841. For any sphere it
			// equals the full GRS 1980 flattening, since a sphere's own flattening is 0.
			lParams.mDeltaF = lRefFlattening - lFlattening;
			lParams.mFlattening = lFlattening;
			// Equivalent to (a² - b²)/a², and therefore 0 for a sphere.
			lParams.mEccSquared = 2.0 * lFlattening - lFlattening * lFlattening;
			// Uses the minor axis as the divisor; when a equals b, as for a sphere, the result is
			// 0.
			lParams.mEcc2Squared = (lMajor * lMajor - lMinor * lMinor) / (lMinor * lMinor);

			// Stored under the requested key, including out-of-range keys that took the GRS 1980
			// axes, so those are also computed only once.
			mEllipsoidMap[aEllipsoid] = lParams;
			return lParams;
		}

		/// <summary>
		/// Follows one parent link. It returns aDatum unchanged when the datum has no row or its
		/// parent is NONE. With aRequireSameEllipsoid set, the parent is returned only when both
		/// rows use the same ellipsoid: NAD27_CONUS (Clarke 1866, parent NAD27 on Clarke 1866)
		/// moves to NAD27, while NAD27_MICHIGAN (CLARKE_1866_Mich) and MN_ANOKA (county ellipsoid,
		/// parent NAD83 on GRS 1980) stay as they are.
		/// </summary>
		public static Datum GetParentDatum(Datum aDatum, bool aRequireSameEllipsoid = false)
		{
			DatumParameters lParams = GetDatumParameters(aDatum);
			// A NONE parent is never returned. Such rows, and datums without a row, leave aDatum
			// as passed.
			if (lParams != null && Datum.NONE != lParams.mParentDatum)
			{
				DatumParameters lParentParams = GetDatumParameters(lParams.mParentDatum);
				if (!aRequireSameEllipsoid || lParams.mEllipsoid == lParentParams.mEllipsoid)
					aDatum = lParams.mParentDatum;
			}
			return aDatum;
		}

		/// <summary>
		/// Converts aLat and aLon, given in degrees, in place between two datums and reports
		/// success. The steps run in this order: early exits for equal datums and near-pole
		/// latitudes, resolution of the four parents that have bounds tables into a child based on
		/// the point, fetch of both datums' cached parameters, shift of the longitude to Greenwich,
		/// a radian round trip checked against six datums, and a shift from Greenwich to the target
		/// meridian. The two flags skip the inbound and the outbound meridian shift respectively.
		/// </summary>
		public static bool ConvertDatum(ref double aLat, ref double aLon, Datum fromDatum, Datum toDatum,
		                                bool aInputAlreadyInGreenwich = false, bool aKeepInGreenwichMeridian = false)
		{
			// Equal datums return true before any lookup. The coordinates stay exactly as passed,
			// even when they are relative to a meridian other than Greenwich.
			if (fromDatum == toDatum)
				return true;

			// Nothing to do at the poles
			if (aLat >= 89.9 || aLat <= -89.9)
				return true;

			// Pick the regional datum for datums with bounds tables
			if (Datum.NAD27 == fromDatum)
				fromDatum = GetNAD27Datum(aLat, aLon);
			else if (Datum.PULKOVO_1942 == fromDatum)
				fromDatum = GetPulkovo1942Datum(aLat, aLon);
			else if (Datum.NAD83_CSRS == fromDatum)
				fromDatum = GetNAD83CSRSDatum(aLat, aLon);
			else if (Datum.SOUTH_AMERICA_1969 == fromDatum)
				fromDatum = GetSAD69Datum(aLat, aLon);

			// Resolves the target from the same input point, which has not been shifted yet, so
			// both sides are tested with the caller's coordinates. NAD27 at lat 60, lon -150
			// misses the CONUS, Hawaii and both Aleutian boxes and lands in NAD27_ALASKA. At lat
			// 45, lon -75, CONUS is tested first and wins over NAD27_CANADA.
			if (Datum.NAD27 == toDatum)
				toDatum = GetNAD27Datum(aLat, aLon);
			else if (Datum.PULKOVO_1942 == toDatum)
				toDatum = GetPulkovo1942Datum(aLat, aLon);
			else if (Datum.NAD83_CSRS == toDatum)
				toDatum = GetNAD83CSRSDatum(aLat, aLon);
			else if (Datum.SOUTH_AMERICA_1969 == toDatum)
				toDatum = GetSAD69Datum(aLat, aLon);

			// The second equality test is needed after resolution: NAD27 to NAD27_CONUS for a
			// point inside the CONUS box becomes NAD27_CONUS to NAD27_CONUS and returns true
			// untouched.
			if (fromDatum == toDatum)
				return true;

			// Each call takes the cache lock on its own and returns a struct by value, so a move
			// or eviction made by the second call does not change the first result held here.
			DatumCacheInfo lFromInfo = GetDatumCachedInfo(fromDatum);
			DatumCacheInfo lToInfo = GetDatumCachedInfo(toDatum);
			// A datum reported as UNKNOWN, or one with no parameters, makes the whole conversion
			// fail with false, and the coordinates are left untouched.
			if (Datum.UNKNOWN == lFromInfo.mDatum || Datum.UNKNOWN == lToInfo.mDatum ||
			    null == lFromInfo.mDatumParams || null == lToInfo.mDatumParams)
				return false;

			DatumParameters lFromParams = lFromInfo.mDatumParams;
			DatumParameters lToParams = lToInfo.mDatumParams;

			// Shift to Greenwich meridian
			if (!aInputAlreadyInGreenwich && 0.0 != lFromParams.mPrimeMeridian)
				aLon = aLon + lFromParams.mPrimeMeridian;

			// The longitude converted here already includes the source meridian. A Paris-meridian
			// input of 1.0 from NTF_PARIS becomes 1.0 + 2.337229167 = 3.337229167 degrees before
			// this step, unless aInputAlreadyInGreenwich is set.
			aLat = MathUtils.DegToRad(aLat);
			aLon = MathUtils.DegToRad(aLon);

			// exc.Assert is called with false whenever the source datum is not one of these six:
			// WGS_84, GOOGLE_MAPS, CLARKE_1866_AUTHALIC, LOWRANCE, MODIS_SPHEROID and STM1987.
			if (Datum.WGS_84 != fromDatum && Datum.GOOGLE_MAPS != fromDatum && Datum.CLARKE_1866_AUTHALIC != fromDatum &&
			    Datum.LOWRANCE != fromDatum && Datum.MODIS_SPHEROID != fromDatum && Datum.STM1987 != fromDatum)
			{
				exc.Assert(false, @"D:\Development\SELVOVAN\GMM_Trunk\Core\Projections\DatumConvertor.cs", @"ConvertDatum", 1232);
			}

			// Applies the same six-datum test to the target datum.
			if (Datum.WGS_84 != toDatum && Datum.GOOGLE_MAPS != toDatum && Datum.CLARKE_1866_AUTHALIC != toDatum &&
			    Datum.LOWRANCE != toDatum && Datum.MODIS_SPHEROID != toDatum && Datum.STM1987 != toDatum)
			{
				exc.Assert(false, @"D:\Development\SELVOVAN\GMM_Trunk\Core\Projections\DatumConvertor.cs", @"ConvertDatum", 1243);
			}

			// Converts back to degrees before the outbound meridian shift, which works in degrees
			// like the inbound one.
			aLat = MathUtils.RadToDeg(aLat);
			// For a target of RT38_STHLM, a Greenwich longitude of 18.0 becomes 18.0 -
			// 18.05827777777778, about -0.0583. The result is not wrapped back into -180..180.
			aLon = MathUtils.RadToDeg(aLon);

			// Shift from Greenwich to the target prime meridian
			if (0.0 != lToParams.mPrimeMeridian && !aKeepInGreenwichMeridian)
				aLon = aLon - lToParams.mPrimeMeridian;

			// Reached after the outbound shift. The only false result comes from the
			// missing-parameter test after the cache lookups.
			return true;
		}

		/// <summary>
		/// Returns the NAD27 child whose box contains the point, tested in table order, or NAD27
		/// itself when no box does, as at lat 40, lon 0.
		/// </summary>
		public static Datum GetNAD27Datum(double aLat, double aLon)
		{
			return GetDatumFromBounds(aLat, aLon, mDatumBoundsNAD27, Datum.NAD27);
		}

		/// <summary>
		/// Overlapping boxes are settled by order. At lat 56.0, lon 24.0, Latvia is listed before
		/// Lithuania and is returned. S_42_RUSSIA, listed last, takes only points that no earlier
		/// box claimed.
		/// </summary>
		public static Datum GetPulkovo1942Datum(double aLat, double aLon)
		{
			return GetDatumFromBounds(aLat, aLon, mDatumBoundsPulkovo, Datum.PULKOVO_1942);
		}

		/// <summary>
		/// NAD83_CSRS_7PARAM's box spans -180..180 and -90..90, so a point outside the five
		/// provincial boxes normally resolves to it rather than to the NAD83_CSRS default. Where
		/// Alberta and British Columbia overlap (lon -120.08 to -114.33), Alberta is listed first
		/// and wins; lat 52, lon -117 is an example.
		/// </summary>
		public static Datum GetNAD83CSRSDatum(double aLat, double aLon)
		{
			return GetDatumFromBounds(aLat, aLon, mDatumBoundsNAD83CSRS, Datum.NAD83_CSRS);
		}

		/// <summary>
		/// Both SAD69_BRAZIL rows return the same child. A point in neither box, such as lat -30,
		/// lon -60, gives SOUTH_AMERICA_1969.
		/// </summary>
		public static Datum GetSAD69Datum(double aLat, double aLon)
		{
			return GetDatumFromBounds(aLat, aLon, mDatumBoundsSAD69, Datum.SOUTH_AMERICA_1969);
		}
		#endregion // End public datum methods

		#region Private Datum Methods
		/// <summary>
		/// Returns the cached entry for aDatum, or builds one and inserts it at the front on a
		/// miss. A hit at index 3 or later is moved to index 0, while hits at 0, 1 or 2 stay where
		/// they are, which spares the list shuffle for the most frequently used entries. Misses are
		/// cached even when aDatum has no parameter row, so a repeated failing lookup skips the
		/// table scan.
		/// </summary>
		private static DatumCacheInfo GetDatumCachedInfo(Datum aDatum)
		{
			// Placeholder only. Every path inside the lock overwrites it before returning.
			DatumCacheInfo lInfo = new DatumCacheInfo(Datum.UNKNOWN, null);
			lock (mDatumCacheLock)
			{
				// Linear search over at most 20 entries.
				for (int i = 0; i < mDatumInfoCache.Count; i++)
				{
					if (mDatumInfoCache[i].mDatum == aDatum)
					{
						lInfo = mDatumInfoCache[i];
						// Move recently used entries to the front
						if (i > 2)
						{
							// A hit at index 5 is removed and reinserted at 0, shifting entries 0
							// to 4 down to 1 to 5. Entries after index 5 keep their places.
							mDatumInfoCache.RemoveAt(i);
							mDatumInfoCache.Insert(0, lInfo);
						}
						// Returning from inside the lock block releases the lock on the way out.
						return lInfo;
					}
				}

				// On a miss, the parameters come from the table scan, and the ellipsoid parameters
				// are looked up only when a row exists.
				lInfo = new DatumCacheInfo(aDatum, GetDatumParameters(aDatum));
				if (lInfo.mDatumParams != null)
					lInfo.mEllipsoidParams = GetEllipsoidParameters(lInfo.mDatumParams.mEllipsoid);

				// Removes the entry at the end before inserting, keeping the count at 20 or less;
				// the 21st distinct datum pushes out whatever sits at index 19.
				if (mDatumInfoCache.Count == mMaxDatumInfoCacheSize)
					mDatumInfoCache.RemoveAt(mDatumInfoCache.Count - 1);
				mDatumInfoCache.Insert(0, lInfo);
			}
			// The new entry, returned after the lock has been released.
			return lInfo;
		}

		/// <summary>
		/// Maps each of the four parents that have a bounds table to that table. Any other datum,
		/// children included, gets null. GetDatumBounds calls it with the parent already resolved.
		/// </summary>
		private static DatumBounds[] GetDatumBoundsTable(Datum aParentDatum)
		{
			switch (aParentDatum)
			{
				case Datum.NAD27:
					return mDatumBoundsNAD27;
				case Datum.NAD83_CSRS:
					return mDatumBoundsNAD83CSRS;
				case Datum.PULKOVO_1942:
					return mDatumBoundsPulkovo;
				case Datum.SOUTH_AMERICA_1969:
					return mDatumBoundsSAD69;
				default:
					return null;
			}
		}

		/// <summary>
		/// Returns the datum of the first rectangle that contains (aLon, aLat), so table order
		/// decides overlaps, and aDefaultDatum when none does. An empty table returns the default
		/// at once.
		/// </summary>
		private static Datum GetDatumFromBounds(double aLat, double aLon, DatumBounds[] aBoundsList, Datum aDefaultDatum)
		{
			for (int i = 0; i < aBoundsList.Length; i++)
			{
				// Each rectangle is checked with IsNormalized before the containment test.
				exc.Assert(aBoundsList[i].mBounds.IsNormalized(), @"D:\Development\SELVOVAN\GMM_Trunk\Core\Projections\DatumConvertor.cs", @"GetDatumFromBounds", 1365);
				// x is longitude and y is latitude, matching the (west, south, east, north) order
				// the rectangles were built with.
				if (aBoundsList[i].mBounds.IsPointInRect(aLon, aLat))
					return aBoundsList[i].mDatum;
			}
			return aDefaultDatum;
		}

		/// <summary>
		/// Reads the major and minor axes by using the enum value as an array index, and returns
		/// their mean in aRadius. Negative values fail with false. Values past the end are replaced
		/// by index 0, the Clarke 1866 row, after a console message, and then succeed.
		/// </summary>
		private static bool GetEllipsoidAxes(Ellipsoid aEllipsoid, ref double aMajor, ref double aMinor, ref double aRadius)
		{
			int lIndex = (int)aEllipsoid;
			// A negative value fails here, and the ref arguments keep the caller's values.
			if (lIndex < 0)
				return false;

			if (lIndex >= mEllipsoidInfo.Length)
			{
				Console.WriteLine("Invalid spheroid selection. Reset to 0.");
				// Falls back to the first row instead of failing, so an out-of-range value gets
				// the Clarke 1866 axes. GetEllipsoidParameters passes other ellipsoid values only
				// after its own range check.
				lIndex = 0;
			}

			aMajor = mEllipsoidInfo[lIndex].mMajor;
			aMinor = mEllipsoidInfo[lIndex].mMinor;
			// Mean of the two axes: for GRS 1980, (6378137 + 6356752.314140356) / 2 =
			// 6367444.657070178.
			aRadius = (aMajor + aMinor) / 2.0;
			return true;
		}
		#endregion // End private datum methods

		// Section 2) The individual datum pieces
		#region DatumParameters, DatumBounds, etc..
		private static DatumBounds[] mDatumBoundsNAD27 =
		{
                new DatumBounds(Datum.NAD27_CONUS, -131, 20, -63, 50),
                new DatumBounds(Datum.OLD_HAWAIIAN_MEAN, -162, 18, -153, 24),
                new DatumBounds(Datum.NAD27_ALEUTIANS_EAST, -180, 50, -166, 55),
                new DatumBounds(Datum.NAD27_ALEUTIANS_WEST, 172, 51, 180, 54),
                new DatumBounds(Datum.NAD27_ALASKA, -180, 45, -127, 78),
                new DatumBounds(Datum.NAD27_ALASKA, 165, 45, 180, 78),
                new DatumBounds(Datum.PUERTO_RICO, -68, 17.5, -64, 19),
                new DatumBounds(Datum.NAD27_CANADA, -141, 41.5, -52, 84),
                new DatumBounds(Datum.NAD27_MEXICO, -117.5, 14, -86.5, 33),
                new DatumBounds(Datum.NAD27_CUBA, -85.16, 19.8, -74, 23.3),
                new DatumBounds(Datum.NAD27_BAHAMAS, -79, 22, -73.5, 27),
                new DatumBounds(Datum.NAD27_CARIBBEAN, -85.16, 17, -62, 23.3),
                new DatumBounds(Datum.NAD27_GREENLAND, -73.5, 59.5, -12, 84),
                new DatumBounds(Datum.NAD27_CENTRAL, -92.3, 8, -82.5, 18.5),
                new DatumBounds(Datum.NAD27_CANAL_ZONE, -83.1, 7.2, -77, 9.7),
                new DatumBounds(Datum.AMERICAN_SAMOA_1962, -180, -20, -169, 0)
		};

		/// <summary>
		/// Five provincial boxes followed by a box spanning the whole world. The world box has to
		/// stay last, or, being tested first, it would take every point before any province.
		/// </summary>
		private static DatumBounds[] mDatumBoundsNAD83CSRS =
		{
                new DatumBounds(Datum.NAD83_CSRS_ALBERTA,  -120.083333, 48.9167, -109.9167, 60.083333),
                new DatumBounds(Datum.NAD83_CSRS_BC,   -138.083333, 48.5833, -114.3333, 60.416667),
                new DatumBounds(Datum.NAD83_CSRS_NB,   -69.5, 44.0, -63.0, 48.5),
                new DatumBounds(Datum.NAD83_CSRS_QUEBEC,   -80.0, 44.9167, -56.0, 63.0),
                new DatumBounds(Datum.NAD83_CSRS_SASK,   -111.0, 48.0, -101.0, 61.0),
                new DatumBounds(Datum.NAD83_CSRS_7PARAM,   -180.0, -90.0, 180.0, 90.0),
		};

		/// <summary>
		/// Several country boxes overlap, so their order decides the result. S_42_RUSSIA is last
		/// and broad, covering 27 to 80 east and 41 to 75 north.
		/// </summary>
		private static DatumBounds[] mDatumBoundsPulkovo =
		{
                new DatumBounds(Datum.S_42_ALBANIA, 19.2, 39.6, 21.1, 42.7),
                new DatumBounds(Datum.S_42_AZ_GEORGIA, 40.0, 38.3, 50.5, 43.7),
                new DatumBounds(Datum.S_42_CZECH, 12.0, 48.5, 18.9, 51.1),
                new DatumBounds(Datum.S_42_ESTONIA, 21.7, 57.4, 28.3, 59.8),
                new DatumBounds(Datum.S_42_GERMANY, 5.6, 47.2, 15.1, 55.1),
                new DatumBounds(Datum.S_42_HUNGARY, 16.0, 45.7, 23.0, 48.6),
                new DatumBounds(Datum.S_42_KAZAKHSTAN, 46.4, 40.5, 87.35, 55.5),
                new DatumBounds(Datum.S_42_LATVIA, 20.9, 55.6, 28.3, 58.1),
                new DatumBounds(Datum.S_42_LITHUANIA, 19.6, 53.85, 26.84, 56.5),
                new DatumBounds(Datum.S_42_POLAND, 14.1, 49.0, 24.2, 54.9),
                new DatumBounds(Datum.S_42_ROMANIA, 20.2, 43.6, 29.8, 48.3),
                new DatumBounds(Datum.S_42_RUSSIA, 27.0, 41.0, 80.0, 75.0),
		};

		/// <summary>
		/// Two boxes for the same child. GetDatumBounds merges them with UnionWith when asked for
		/// SAD69_BRAZIL's bounds.
		/// </summary>
		private static DatumBounds[] mDatumBoundsSAD69 =
		{
                new DatumBounds(Datum.SAD69_BRAZIL, -60, -15, -32, 0),
                new DatumBounds(Datum.SAD69_BRAZIL, -55, -25, -32, -15)
		};

		// datum, ellipsoid, dX, dY, dZ, name, abbreviation, prime meridian, prime meridian name, parent datum
		private static DatumParameters[] mDatumParams =
		{
                new DatumParameters(Datum.ACCRA_GHANA,              Ellipsoid.INTL_WAR_OFFICE,    -199, 32, 322, "ACCRA (GHANA)", 			"ACCRA", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ADINDAN,                  Ellipsoid.CLARKE_1880_RGS,    -162, -12, 206, "ADINDAN", 					"ADNDN", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.AIN_EL_ABD_BAHRAIN,       Ellipsoid.INTL_1924,          -150, -250, -1, "AIN EL ABD (BAHRAIN)", 		"AIN EL ABD", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.AIN_EL_ABD_SAUDI,         Ellipsoid.INTL_1924,          -143, -236, 7, "AIN EL ABD (SAUDI ARABIA)", 	"AIN EL ABD", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ARATU_BRAZIL,             Ellipsoid.INTL_1924,          -158, 315, -148, "ARATU (BRAZIL)", 			"ARATU", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ARC1950,                  Ellipsoid.CLARKE_1880,        -143, -90, -294, "ARC1950", 					"ARC1950", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ARC1960,                  Ellipsoid.CLARKE_1880_RGS,    -160, -8, -300, "ARC1960", 					"ARC1960", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ASTRO_B4_SOROL_ATOLL,      Ellipsoid.INTL_1924,           114, -116, -333, "ASTRO B4 (SOROL ATOLL)", 	"ASTROB4", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ASTRO_BEACON_E,            Ellipsoid.INTL_1924,           145, 75, -272, "ASTRO BEACON", 				"ASTROBCN", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ASTRO_DOS_71_4,            Ellipsoid.INTL_1924,          -320, 550, -494, "ASTRO DOS 71/4", 			"ASTRODOS", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ASTRONOMIC_STN_1952,       Ellipsoid.INTL_1924,           124, -234, -25, "ASTRONOMIC STATION 1952", 	"ASTROSTN", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ATS77_NS,                  Ellipsoid.ATS77,                 0.0, 0.0, 0.0, "ATS77 (NOVA SCOTIA)", 		"ATS77_NS", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.AGD66,                     Ellipsoid.AUSTRALIAN_NATIONAL, -133, -48, 148, "AUSTRALIAN GEODETIC 1966", 	"AGD66", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.AGD84,                     Ellipsoid.AUSTRALIAN_NATIONAL, -134, -48, 149, "AUSTRALIAN GEODETIC 1984", 	"AGD84", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.BATAVIA_INDONESIA,         Ellipsoid.BESSEL_1841,         -377, 681, -50, "BATAVIA (INDONESIA)", 		"BATAVIA", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.BD72_BELGIUM_1972,         Ellipsoid.INTL_1924,          -125.8, 79.9, -100.5, "BD72 (BELGIUM 1972)", 	"BD72", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.BEIJING_1954,              Ellipsoid.KRASOVSKY,            22, -118, -30.5, "BEIJING 1954", 				"BEIJING", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.BESSEL_1841,               Ellipsoid.BESSEL_1841,                  0, 0, 0, "BESSEL 1841 [GREENWICH]", 			"BESSEL", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.BESSEL_1841_GENOVA_IT,     Ellipsoid.BESSEL_1841, 	               0, 0, 0, "BESSEL 1841 (ITALIA) [Genova]", "BESSEL",
                                    8.9210305, "GENOVA",             Datum.NONE),
                new DatumParameters(Datum.BESSEL_1841_MONTE_MARIO_IT,Ellipsoid.BESSEL_1841,                  0, 0, 0, "BESSEL 1841 (ITALIA) [Monte Mario]", "BESSEL",
                                    12.4518985, "MONTE MARIO",  Datum.NONE),
                new DatumParameters(Datum.BESSEL_1841_CAST_F_IT,     Ellipsoid.BESSEL_1841,                  0, 0, 0, "BESSEL 1841 (ITALIA) [Castanea d. F.]", "BESSEL",
                                    15.520274222222223,
                                    "CASTANEA DELLE FURIE",   Datum.NONE),
                new DatumParameters(Datum.BOGOTA_OBSERVATORY,        Ellipsoid.INTL_1924,      	307, 304, -318, "BOGOTA OBSERVATORY", 	"BOGOTA", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.BUKIT_RIMPAH,              Ellipsoid.BESSEL_1841,        -384, 664, -48, "BUKIT RIMPAH", 			"BUKRIM", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.CAMACUPA,                  Ellipsoid.CLARKE_1880_RGS,   -50.9, -347.6, -231, "CAMACUPA", 				"CAMACUPA", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.CAMP_AREA_ASTRO,           Ellipsoid.INTL_1924,        -104, -129, 239, "CAMP AREA ASTRO", 			"ASTRO", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.CAMPO_INCHAUSPE_ARGENTINA, Ellipsoid.INTL_1924,       -148, 136, 90, "CAMPO INCHAUSPE (ARGENTINA)", "CAMPO", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.CAPE,                      Ellipsoid.CLARKE_1880,        -136, -108, -292, "CAPE", 					"CAPE", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.CARTHAGE,                  Ellipsoid.CLARKE_1880_IGN,           -263, 6, 431, "CARTHAGE", 					"CARTHAGE", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.SWISS_GRID,                Ellipsoid.BESSEL_1841,         674.4, 15.1, 405.3, "SWISS GRID (CH1903)", 		"CH1903", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.SWISS_GRID_PLUS,           Ellipsoid.BESSEL_1841, 674.374, 15.056, 405.346, "SWISS GRID (CH1903+)", 		"CH1903+", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.CHAD,                      Ellipsoid.WGS_72,     -2.643, 15.357, 0.941, "CHAD (WG1998)", 		"CHAD", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.CLARKE_1866_AUTHALIC,      Ellipsoid.SPHERE_6370997,        0.0, 0.0, 0.0, "CLARKE 1866 AUTHALIC SPHERE", "CL_1866", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.CLARKE_1866_spheroid,      Ellipsoid.CLARKE_1866,           0.0, 0.0, 0.0, "CLARKE 1866 ELLIPSOID", 		"CL_1866", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.CLARKE_1880,               Ellipsoid.CLARKE_1880,       0.0, 0.0, 0.0, "CLARKE 1880 ELLIPSOID", 		"CL_1880", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.COMBANI_1950,              Ellipsoid.INTL_1924,          -382, -59, -262, "COMBANI 1950 (MAYOTTE)", 	"MCBN50", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.CORREGO_ALEGRE,            Ellipsoid.INTL_1924,          -206, 172, -6, "CORREGO ALEGRE (BRAZIL)", 	"CORREGO", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.CR05,                      Ellipsoid.WGS84,                 0.0, 0.0, 0.0, "CR05 (COSTA RICA 2005)", 		"CR05", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.HDKS,                      Ellipsoid.BESSEL_1841,           0.0, 0.0, 0.0, "CROATIA HDKS GRID", 			"HDKS", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.CSJ67,                     Ellipsoid.INTL_1924,          -186, 230, 110, "CSJ 67 (GUYANE FRANCAISE)", 	"CSJ67", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.D_48,                      Ellipsoid.BESSEL_1841,         668, -205, 472, "D-48 SLOVENIA", 				"D-48", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.DP1933,                    Ellipsoid.INTL_1924,         103.25, -100.4, -307.19, "DEALUL PISCULUI 1933 (ROMANIA)", 	"DP1933", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.DEIR_EZ_ZOR,               Ellipsoid.CLARKE_1880_IGN,          -187.5, 14.1, 237.6, "DEIR EZ ZOR (SYRIA)", 	"DEIR", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.DP1970,                    Ellipsoid.KRASOVSKY,             28, -121, -77, "DEALUL PISCULUI 1970", 		"DP1970", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.DUTCH,                     Ellipsoid.BESSEL_1841, 593, 26, 478, "DUTCH (RD)", 							"DUTCH", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.EASTER_ISLAND_1967,        Ellipsoid.INTL_1924,          211, 147, 111, "EASTER ISLAND 1967", 			"EASTER", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.EGYPT_1907,                Ellipsoid.HELMERT_1906,      -130, 110, -13, "EGYPT 1907", 					"EGYPT", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.EGYPT_GULF_OF_SUEZ,        Ellipsoid.HELMERT_1906,   -146.21, 112.63, 4.05, "EGYPT GULF OF SUEZ S-650 TL", "EGYPT_SUEZ", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.EST97,                     Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "ESTIONIA 1997", 				"EST97", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ED_50,                     Ellipsoid.INTL_1924,            -87, -98, -121, "ED50", 						"ED50", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ED_79,                     Ellipsoid.INTL_1924,            -86, -98, -119, "ED79", 						"ED79", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ED_87,                     Ellipsoid.INTL_1924,            -83, -97, -117, "ED87", 						"ED87", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ETRF2000_RDN,              Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "ETRF2000 - RDN", 			"ETRF2000", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ETRS_89,                   Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "ETRS89", 					"ETRS89", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.FD_1958_IRAQ,              Ellipsoid.CLARKE_1880_RGS,   -241.54, -163.64, 396.06, "FD 1958 (IRAQ)",	"FD58", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.FIN_HAYFORD,               Ellipsoid.INTL_1924,            -78, -231, -97, "FINLAND/HAYFORD", 			"FINLAND", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.FORT_MARIGOT,              Ellipsoid.INTL_1924,            137, 248, -430, "FORT MARIGOT (ST MAARTEN)", "STMART", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.GDA_94,                    Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "GDA 94 (AUSTRALIAN GEODETIC 1994)", "GDA94", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.GDM,                       Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "GDM2000 (MALAYSIA)", 			"GDM2000", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.NZGD_49,                   Ellipsoid.INTL_1924,             84, -22, 209, "NZGD49", 						"NZGD49", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.GOOGLE_MAPS,               Ellipsoid.SPHERE_6378137,           0.0, 0.0, 0.0, "GOOGLE MAPS (SPHERE RADIUS 6378137)", "GOOGLE", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.GGRS87,                    Ellipsoid.GRS_1980,           -199.87, 74.79, 246.62, "GGRS87 (GREECE)", 	"GGRS87", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.GRS80,                     Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "GRS80 ELLIPSOID", 			"GRS80", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.GUADELOUPE_1948,           Ellipsoid.INTL_1924,          -462.45, -55.27, -289.2, "GUADELOUPE 1948", 	"GUAD48", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.GUAM_1963,                 Ellipsoid.CLARKE_1866,        -100, -248, 259, "GUAM 1963", 				"GUAM63", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.HARTEBEESTHOEK_1994,       Ellipsoid.GRS_1980,             0.0, 0.0, 0.0, "HARTEBEESTHOEK 1994 (S. AFRICA)", "HART94", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.HD_72,                     Ellipsoid.GRS_1967_IND_74,             57, -70, -9, "HUNGARIAN DATUM 1972", 			"HD72", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.HERAT_NORTH,               Ellipsoid.INTL_1924,          	-333, -222, 114, "HERAT NORTH (AFGHANISTAN)", "HERAT_N", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.HERMANNSKOGEL,             Ellipsoid.BESSEL_1841,       653, -212, 449, "HERMANNSKOGEL", "HKOGEL", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.HJORSEY_1955,              Ellipsoid.INTL_1924,             -73, 46, -86, "HJORSEY 1955", 				"HJO55", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.HONG_KONG_1963,            Ellipsoid.CLARKE_1858,            -156, -271, -189, "HONG KONG 1963", 			"HK63", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.HONG_KONG_1980,            Ellipsoid.INTL_1924,            -156, -271, -189, "HONG KONG 1980", 			"HK80", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.HTRS96,                    Ellipsoid.GRS_1980,             0.0, 0.0, 0.0, "HTRS96 (CROATIA)", 			"HTRS96", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.HTS,                       Ellipsoid.INTL_1924,          	-634, -549, -201, "HU TZU SHAN", 				"HTS", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.IGN_72,                    Ellipsoid.INTL_1924,           -11.64, -348.6, 291.98, "IGN72 GRANDE TERRE (NEW CALEDONIA)", "G_TERRE", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.IND_54,                    Ellipsoid.EVEREST_1830_1937_ADJ,    217, 823, 299, "INDIAN 1954", 				"IND54", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.IND_60,                    Ellipsoid.EVEREST_1830_1937_ADJ,    198, 881, 317, "INDIAN 1960", 				"IND60", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.IND_75,                    Ellipsoid.EVEREST_1830,    210, 814, 289, "INDIAN 1975", 				"IND75", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.IND_BANG,                  Ellipsoid.EVEREST_1830,    289, 734, 257, "INDIAN (BANGLADESH)", 			"IND-BANG", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.IND_MEAN,                  Ellipsoid.EVEREST_1830,    173, 750, 264, "INDIAN (MEAN VALUE)", 		"IND-MEAN", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.IND_NPL,                   Ellipsoid.EVEREST_1830_1975_ADJ,    295, 736, 257, "INDIAN (NEPAL)", 				"IND-NPL", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.IND_THAI,                  Ellipsoid.EVEREST_1830,    214, 836, 303, "INDIAN (THAILAND)", 			"IND-THAI", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.IND_1974,                  Ellipsoid.GRS_1967_IND_74,          -24, -15, 5, "INDONESIA 1974", 				"IND74", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.IRELAND,                   Ellipsoid.MOD_AIRY,    506, -122, 611, "IRELAND 1965", 				"IRELAND", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.IRELAND_75,                Ellipsoid.MOD_AIRY,    506, -122, 611, "IRELAND 1965 (1975 ADJUSTMENT)", 		"IRELAND75", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.IRENET95,                  Ellipsoid.GRS_1980,             0.0, 0.0, 0.0, "IRENET95", 					"IRENET95", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ISN93,                     Ellipsoid.GRS_1980,             0.0, 0.0, 0.0, "ISN93 (ICELAND)", 		"ISN93", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ISTS073_1969,              Ellipsoid.INTL_1924,           208, -435, -229, "ISTS 073 ASTRO", 			"ISTS073", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.JAD_2001,                  Ellipsoid.WGS84,             0.0, 0.0, 0.0, "JAD2001 (JAMAICA 2001)", "JAD2001", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.JAD_1969,                  Ellipsoid.CLARKE_1866,       65.334, 212.46, 387.63, "JAD69 (JAMAICA 1969)", "JAD69", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.JGD_2000,                  Ellipsoid.GRS_1980,             0.0, 0.0, 0.0, "JGD2000 (JAPAN)", 			"JGD2000", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.JGD_2011,                  Ellipsoid.GRS_1980,             0.0, 0.0, 0.0, "JGD2011 (JAPAN)",			"JGD2011", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.JORDAN,                    Ellipsoid.INTL_1924,            -86, -98, -119, "JORDAN", 					"JORDAN", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.KERTAU_1948,               Ellipsoid.MOD_EVEREST,          -11, 851, 5, "KERTAU 1948", 					"KERTAU", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.KGD,                       Ellipsoid.GRS_1980,             0.0, 0.0, 0.0, "KOREAN GEODETIC DATUM (KGD)", "KGD", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.KKJ,                       Ellipsoid.INTL_1924,            -75, -230, -89, "KKJ (FINNISH GRID)",		"KKJ", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.KOREA_85,                  Ellipsoid.BESSEL_1841,          0.0, 0.0, 0.0, "KOREAN 1985", 				"KOREA85", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.KOREA_95,                  Ellipsoid.WGS84,             0.0, 0.0, 0.0, "KOREAN 1995", 				"KOREA95", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.KRASOVSKY,                 Ellipsoid.KRASOVSKY,            0.0, 0.0, 0.0, "KRASOVSKY 1940", 			"KRASOVSKY", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.LAC_CANOA,                 Ellipsoid.INTL_1924,          -273.5, 110.6, -357.9, "LA CANOA (VENEZUELA)", "LA CANOA", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.LEIGON,                    Ellipsoid.CLARKE_1880_RGS,    -130, 29, 364, "LEIGON (GHANA)", 				"LEIGON", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.LE_POUCE,                  Ellipsoid.CLARKE_1880_RGS,    -770.1, 158.4, -498.2, "LE POUCE 1934 (MAURITIUS)", "LE_POUCE", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.LISBON,                    Ellipsoid.INTL_1924,          -304.05, -60.6, 103.6, "LISBON/LISBOA 1937 (DLx)", "LISBON", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.LKS92,                     Ellipsoid.GRS_1980,             0.0, 0.0, 0.0, "LKS92 (LATVIA)", 			"LKS92", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.LOWRANCE,                 	 Ellipsoid.SPHERE_6356752,          0.0, 0.0, 0.0, "LOWRANCE", 	"LWRNC", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.LUREF,                     Ellipsoid.INTL_1924,          -266, 77, 20, "LUREF (LUXEMBOURG)", 			"LUREF", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.LUZON,                     Ellipsoid.CLARKE_1866,        -133, -77, -51, "LUZON (PHILIPPINES)", 		"LUZON", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.M_PORALOKO,                Ellipsoid.CLARKE_1880_RGS,    -80.7, -132.5, 41.1, "M'PORALOKO (GABON)", 	"M'PORALOKO", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.MALONGO_1987,              Ellipsoid.INTL_1924,          -254.1, -5.36, -100.29, "MALONGO 1987", 		"MALONGO", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.MART38,                    Ellipsoid.INTL_1924,          186, 482, 151, "MARTINIQUE 1938", 			"MART38", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.MERCHICH,                  Ellipsoid.CLARKE_1880_IGN,             31, 146, 47, "MERCHICH (MOROCCO)", 			"MERCHICH", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.MGI_AUSTRIA,               Ellipsoid.BESSEL_1841,          584, 93, 473, "MGI AUSTRIA", 				"AUSTRIA", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.MGI_CROATIA,               Ellipsoid.BESSEL_1841,          584, 93, 473, "MGI CROATIA/SERBIA", 	"MGI_CROTIA", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.MGI_SLOVENIA,              Ellipsoid.BESSEL_1841,          584, 93, 473, "MGI SLOVENIA", 		"MGI_SLOV", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.MINNA_CAMEROON,            Ellipsoid.CLARKE_1880_RGS,    -81, -84, 115, "MINNA (CAMEROON)", 			"MINNA", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.MINNA_NIGERIA,             Ellipsoid.CLARKE_1880_RGS,    -92, -93, 122, "MINNA (NIGERIA)", 			"MINNA", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.MODIS_SPHEROID,            Ellipsoid.SPHERE_6371007_181,          0.0, 0.0, 0.0, "MODIS SPHEROID (6371007.181 M)", "MODIS", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.NAD27,                     Ellipsoid.CLARKE_1866,           -8, 160, 176, "NAD27", 						"NAD27", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.NAD83,                             Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "NAD83", 			"NAD83", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.NAD83_CSRS,                        Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "NAD83 CSRS", 		"NAD83_CSRS", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.NAD83_96,                          Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "NAD83 (ITRF96)", "NAD83_96", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.NAHRWAN,                           Ellipsoid.CLARKE_1880_RGS,           -249, -156, 381, "NAHRWAN (UAE)", "NAHRWAN", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.NAPARIMA,                          Ellipsoid.INTL_1924,            -2, 374, 172, "NAPARIMA 1955 (TRINIDAD & TOBAGO)", "NAPARIMA", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.NAPARIMA_1972,                     Ellipsoid.INTL_1924,            -2, 374, 172, "NAPARIMA 1972 (TRINIDAD & TOBAGO)", "NAPARIMA", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.NID,                               Ellipsoid.GRS_1980,          -23.5, -18.19, -17.53, "NEW ISRAELI DATUM (NID)", "NID", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.NGO_1948,                          Ellipsoid.BESSEL_MODIFIED,       278.3, 93, 474.5, "NGO 1948 (GREENWICH MERIDIAN)", "NGO1948", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.NGO_1948_OSLO,                     Ellipsoid.BESSEL_MODIFIED,       278.3, 93, 474.5, "NGO 1948 (OSLO MERIDIAN)", "NGO1948", 10.722916667, "OSLO", Datum.NONE),
                new DatumParameters(Datum.NORTH_SAHARA_1959,                 Ellipsoid.CLARKE_1880_RGS,  	 -186, -93, 310, "NORTH SAHARA 1959", "N_SAHARA", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.NORTH_SAHARA_1959_HASSI_MESSAOUD,  Ellipsoid.CLARKE_1880_RGS,  	 -186, -93, 310, "NORTH SAHARA 1959 (HASSI MESSAOUD)", "N_SAHARA", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.NTF,                               Ellipsoid.CLARKE_1880_IGN,           -168, -60, 320, "NTF FRANCE (GREENWICH MERIDIAN)", "NTF", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.NTF_PARIS,                         Ellipsoid.CLARKE_1880_IGN,           -168, -60, 320, "NTF FRANCE (PARIS MERIDIAN)", "NTF_PARIS", 2.337229167, "PARIS", Datum.NONE),
                new DatumParameters(Datum.NZGD_2000,                         Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "NZGD2000", 	"NZGD2000", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.OBSERVATORIO,                      Ellipsoid.INTL_1924,           -425, -169, 81, "OBSERVATORIO 1966", "OBSV1966", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.OCOTEPEQUE,                        Ellipsoid.CLARKE_1866,          213.12, 9.36, -74.95, "OCOTEPEQUE (COSTA RICA)", "OCOTEPEQUE", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.OLD_ISRAELI,                       Ellipsoid.CLARKE_1880_BENOIT,  	 -230, -71, 273, "OLD ISRAELI DATUM (OID)", "OID", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.OMAN,                              Ellipsoid.CLARKE_1880_RGS,   -346, -1, 224, "OMAN", "OMAN", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.OSGB36,                            Ellipsoid.AIRY,              371, -112, 434, "OSGB36 (BEST TRANSFORM)", "OSGB36", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PICO_DE_LAS_NIEVES,                Ellipsoid.INTL_1924,          -307, -92, 127, "PICO DE LAS NIEVES", "PICONIEV", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PNG94,                             Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "PNG94 (PAPUA NEW GUINEA)", "PNG94", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.POINTE_NOIRE,                      Ellipsoid.CLARKE_1880_IGN,   -148, 51, -291, "POINTE NOIRE 1948 (CONGO)", "PTNOIRE", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.POR_1973,                          Ellipsoid.INTL_1924,       -223.237, 110.2, 36.65, "PORTUGESE 1973 (DATUM 73)", "D73", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.POSGAR_94,                         Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "POSGAR94 (ARGENTINA)", "POSGAR94", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.POTSDAM,                           Ellipsoid.BESSEL_1841,       	   587, 16, 393, "POTSDAM/DHDN (GERMANY)", "POTSDAM", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.POTSDAM_17_67_E,          	     Ellipsoid.BESSEL_1841,       	   587, 16, 393, "POTSDAM/DHDN (GERMANY - FERRO)", "DHDN-FERRO", -17.66666667, "FERRO", Datum.NONE),
                new DatumParameters(Datum.POTSDAM_1983,                      Ellipsoid.BESSEL_1841,       	   587, 16, 393, "POTSDAM 1983 (GERMANY - FERRO)", "DHDN-FERRO", -17.66666667, "FERRO", Datum.NONE),
                new DatumParameters(Datum.PSAD56,                            Ellipsoid.INTL_1924,          -288, 175, -376, "PSAD56 (PROV. S. AMERICAN 1956)", "PSAD56", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PSCHILE,                           Ellipsoid.INTL_1924,            16, 196, 93, "PROVISIONAL SOUTH CHILEAN", "PSCHILE", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PRS92,                             Ellipsoid.CLARKE_1866,      -127.62, -67.24, -47.04, "PRS92 (PHILIPPINES)", "PRS92", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PSD93,                             Ellipsoid.CLARKE_1880_RGS, -180, -225, 174, "PSD93 (OMAN)", "PSD93", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PULKOVO_1942,                      Ellipsoid.KRASOVSKY,            28, -130, -95, "S-42 (PULKOVO 1942)", "S-42", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.QATAR_1974,                        Ellipsoid.INTL_1924,          -128, -283, 22, "QATAR 1974", "QATAR74", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.QND95,                             Ellipsoid.INTL_1924,       -127.78, -283.38, 21.24, "QND95 (QATAR)", "QND95", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.QORNOQ,                            Ellipsoid.INTL_1924,             164, 138, -189, "QORNOQ", "QORNOQ", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.RDN2008,                           Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "RDN2008 (RETE DINAMICA NAZIONALE 2008)", "RDN2008", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.REUNION,                           Ellipsoid.INTL_1924,            94, -948, -1262, "REUNION ISLAND", "REUNION", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.REYKJAVIK_1900,                    Ellipsoid.DANISH,          -28, 199, 5, "REYKJAVIK 1900", "REYKJAVIK", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.RGF_1993,                          Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "RGF-93", "RGF-93", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.RGFG95,                            Ellipsoid.GRS_1980,              2, 2, -2, "RGFG95 (GUYANE)", "RGFG95", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.RGM04,                             Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "RGM04 (MAYOTTE)", "RGM04", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.RGNC91_93,                         Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "RGNC91-93 (NEW CALEDONIA)", "RGNC91-93", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.RGR92,                             Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "RGR92 (REUNION)", "RGR92", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.RGSPM06,                           Ellipsoid.GRS_1980,              0.0, 0.0, 0.0, "RGSPM06 (ST PIERRE ET MIQUELON)", "RGSPM06", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ROME_1940,                         Ellipsoid.INTL_1924,           -225, -65, 9, "ROME 1940 [MONTE MARIO] (GREENWICH)", "ROME", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ROME_1940_ROME,                    Ellipsoid.INTL_1924,           -225, -65, 9, "ROME 1940 [MONTE MARIO] (ROME)", "ROME", 12.45233333333333, "ROME", Datum.NONE),
                new DatumParameters(Datum.RT38,                              Ellipsoid.BESSEL_1841,       -499, 37, -563, "RT38 (GREENWICH)", "RT38", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.RT38_STHLM,                        Ellipsoid.BESSEL_1841,       -499, 37, -563, "RT38 (STOCKHOLM)", "RT38", 18.05827777777778, "STOCKHOLM", Datum.NONE),
                new DatumParameters(Datum.RT_90,                             Ellipsoid.BESSEL_1841,       -499, 37, -563, "RT90", "RT90", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.S_JTSK,                            Ellipsoid.BESSEL_1841,          589, 76, 480, "S-JTSK (CZECH REPUBLIC)", "S-JTSK", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.SAO_BRAZ,                          Ellipsoid.INTL_1924,           -203, 141, 53, "SAO BRAZ", "SAOBRAZ", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.SCHWARZECK,                        Ellipsoid.BESSEL_NAMIBIA,  616, 97, -251, "SCHWARZECK (NAMIBIA)", "SCHWRZCK", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.SIRGAS,                            Ellipsoid.GRS_1980,             	 0.0, 0.0, 0.0, "SIRGAS 2000", "SIRGAS", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.SOL68,                             Ellipsoid.INTL_1924,           252, -209, -751, "SOLOMON 1968 (GUX 1 ASTRO)", "SOL68", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.SOUTH_AMERICA_1969,                Ellipsoid.SOUTH_AMERICA_1969,  -57, 1, -41, "SOUTH AMERICAN 1969", "SAD69", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.SEBASE,                            Ellipsoid.INTL_1924,          -499, -249, 314, "SOUTHEAST BASE", "SEBASE", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.SWBASE,                            Ellipsoid.INTL_1924,          -104, 167, -38, "SOUTHWEST BASE", "SWBASE", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.INT24_SPHERE,                      Ellipsoid.INTL_1924_AS,                    0.0, 0.0, 0.0, "INTERNATIONAL 1924 AUTHALIC SPHERE", "INT24_SPHERE", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.SPHERE_6378137,                    Ellipsoid.SPHERE_6378137,        0.0, 0.0, 0.0, "SPHERE (RADIUS 6378137M)", "SPHERE", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.STM1987,                           Ellipsoid.SPHERE_6371204,          0.0, 0.0, 0.0, "STM1987 (DNAG)", "STM1987", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.SWEREF99,                          Ellipsoid.GRS_1980,             0.0, 0.0, 0.0, "SWEREF99 (SWEDEN)", "SWEREF99", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.TANANARIVE_1925,                   Ellipsoid.INTL_1924,         -179, -229, -109, "TANANARIVE 1925 (GREENWICH)", "TAN25_G", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.TANANARIVE_1925_PARIS,             Ellipsoid.INTL_1924,         -179, -229, -109, "TANANARIVE 1925 (PARIS)", "TAN25_P", 2.337229167, "PARIS", Datum.NONE),
                new DatumParameters(Datum.TETE,                              Ellipsoid.CLARKE_1866,          0.0, 0.0, 0.0, "TETE (MOZAMBIQUE)", "TETE", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.TIMBALAI_1948,                     Ellipsoid.EVEREST_1830_1967,     -679, 669, -48, "TIMBALAI 1948", "TIMBALAI", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.TOKYO,                             Ellipsoid.BESSEL_1841,         -128, 481, 664, "TOKYO", "TOKYO", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.TRINIDAD_1903,                     Ellipsoid.CLARKE_1858,          -61.702, 284.488, 472.052, "TRINIDAD 1903", "TRINIDAD", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.TWD67,                             Ellipsoid.GRS_1967_MOD,         -685, -470, -237, "TWD67 (TAIWAN)", "TWD67", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.TWD97,                             Ellipsoid.GRS_1980,             0.0, 0.0, 0.0, "TWD97 (TAIWAN)", "TWD97", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.VN_2000,                           Ellipsoid.WGS84,             0.0, 0.0, 0.0, "VN-2000 (VIETNAM)", "VN-2000", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.WGS_1972,                          Ellipsoid.WGS_72,      0.0, 0.0, -4.5, "WGS72", "WGS72", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.WGS_84,                            Ellipsoid.WGS84,                0.0, 0.0, 0.0, "WGS84", "WGS84", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.XIAN_1980,                         Ellipsoid.XIAN_80,             0.0, 0.0, 0.0, "XIAN 1980 (CHINA)", "XIAN80", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.YACARE,                            Ellipsoid.INTL_1924,          -155, 171, 37, "YACARE (URAGUAY)", "YACARE", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.ZANDERIJ,                          Ellipsoid.INTL_1924,          -265, 120, -358, "ZANDERIJ (SURINAME)", "ZANDERIJ", 0.0, "", Datum.NONE),
                // Child datums
                new DatumParameters(Datum.ED_ENG, Ellipsoid.INTL_1924, -86, -96, -120, "ED50 (ENGLAND)", "ED50-ENG", 0.0, "", Datum.ED_50),
                new DatumParameters(Datum.ED_FIN, Ellipsoid.INTL_1924, -87, -95, -120, "ED50 (FINLAND/NORWAY)", "ED50-FIN", 0.0, "", Datum.ED_50),
                new DatumParameters(Datum.ED_GRC, Ellipsoid.INTL_1924, -84, -95, -130, "ED50 (GREECE)", "ED50-GRC", 0.0, "", Datum.ED_50),
                new DatumParameters(Datum.ED_ITA, Ellipsoid.INTL_1924, -87, -98, -121, "ED50 (ITALIA)", "ED50-ITA", 0.0, "", Datum.ED_50),
                new DatumParameters(Datum.ED_MLT, Ellipsoid.INTL_1924, -83.7, -81.9, -131.6, "ED50 (MALTA)", "ED50-MLT", 0.0, "", Datum.ED_50),
                new DatumParameters(Datum.ED_NSEA, Ellipsoid.INTL_1924, -87, -98, -121, "ED50 (NORTH SEA)", "ED50-NSEA", 0.0, "", Datum.ED_50),
                new DatumParameters(Datum.ED_N62, Ellipsoid.INTL_1924, -87, -98, -121, "ED50 (NORWAY OFFSHORE - N62)", "ED50-N62", 0.0, "", Datum.ED_50),
                new DatumParameters(Datum.ED_S62, Ellipsoid.INTL_1924, -87, -98, -121, "ED50 (NORWAY OFFSHORE - S62)", "ED50-S62", 0.0, "", Datum.ED_50),
                new DatumParameters(Datum.ED_SLY, Ellipsoid.INTL_1924, -97, -88, -135, "ED50 (SICILIA)", "ED50-SLY", 0.0, "", Datum.ED_50),
                new DatumParameters(Datum.ED_SPN, Ellipsoid.INTL_1924, -84, -107, -120, "ED50 (SPAIN/PORTUGAL)", "ED50-SPN", 0.0, "", Datum.ED_50),
                new DatumParameters(Datum.ED_TUR, Ellipsoid.INTL_1924, -84.1, -101.8, -129.7, "ED50 (TURKEY)", "ED50-TUR", 0.0, "", Datum.ED_50),
                new DatumParameters(Datum.KERTAU_1948_MALAYSIA, Ellipsoid.MOD_EVEREST, -11, 851, 5, "KERTAU 1948 (MALAYSIA)", "KERTAU", 0.0, "", Datum.KERTAU_1948),
                new DatumParameters(Datum.AMERICAN_SAMOA_1962, Ellipsoid.CLARKE_1866, -115, 118, 426, "AMERICAN SAMOA 1962", "ASD62", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.NAD27_ALASKA, Ellipsoid.CLARKE_1866, -5, 135, 172, "NAD27 (ALASKA)", "NAD27", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.NAD27_ALEUTIANS_EAST, Ellipsoid.CLARKE_1866, -2, 152, 149, "NAD27 (ALEUTIAN ISLANDS EAST)", "NAD27", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.NAD27_ALEUTIANS_WEST, Ellipsoid.CLARKE_1866, 2, 204, 105, "NAD27 (ALEUTIAN ISLANDS WEST)", "NAD27", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.NAD27_BAHAMAS, Ellipsoid.CLARKE_1866, -4, 154, 178, "NAD27 (BAHAMAS)", "NAD27", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.NAD27_CANADA, Ellipsoid.CLARKE_1866, -10, 158, 187, "NAD27 (CANADA)", "NAD27", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.NAD27_CANAL_ZONE, Ellipsoid.CLARKE_1866, 0, 125, 201, "NAD27 (CANAL ZONE)", "NAD27", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.NAD27_CARIBBEAN, Ellipsoid.CLARKE_1866, -7, 152, 178, "NAD27 (CARIBBEAN)", "NAD27", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.NAD27_CENTRAL, Ellipsoid.CLARKE_1866, 0, 125, 194, "NAD27 (CENTRAL AMERICA)", "NAD27", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.NAD27_CONUS, Ellipsoid.CLARKE_1866, -8, 160, 176, "NAD27 (CONUS)", "NAD27", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.NAD27_CUBA, Ellipsoid.CLARKE_1866, -9, 152, 178, "NAD27 (CUBA)", "NAD27", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.NAD27_GREENLAND, Ellipsoid.CLARKE_1866, 11, 114, 195, "NAD27 (GREENLAND)", "NAD27", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.NAD27_MEXICO, Ellipsoid.CLARKE_1866, -12, 130, 190, "NAD27 (MEXICO)", "NAD27", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.NAD27_MICHIGAN, Ellipsoid.CLARKE_1866_Mich, 61, -285, -181, "NAD27 (MICHIGAN)", "NAD27_MI", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.NAD27_SAN_SALVADOR, Ellipsoid.CLARKE_1866, 1, 140, 165, "NAD27 (SAN SALVADOR)", "NAD27", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.NAD27_YUMA, Ellipsoid.CLARKE_1866, -5.661, 145.933, 182.731, "NAD27 (YUMA PROVING GROUNDS)", "NAD27", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.OLD_HAWAIIAN_MEAN, Ellipsoid.CLARKE_1866, 61, -285, -181, "OLD HAWAIIAN MEAN", "OHM", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.PUERTO_RICO, Ellipsoid.CLARKE_1866, 11, 72, -101, "PUERTO RICO", "P_RICO", 0.0, "", Datum.NAD27),
                new DatumParameters(Datum.MN_ANOKA, Ellipsoid.MN_COUNTY_ANOKA, 0.0, 0.0, 0.0, "MN COUNTY (ANOKA)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_BECKER, Ellipsoid.MN_COUNTY_BECKER, 0.0, 0.0, 0.0, "MN COUNTY (BECKER)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_BELTRAMI_NORTH, Ellipsoid.MN_COUNTY_BELTRAMI_NORTH, 0.0, 0.0, 0.0, "MN COUNTY (BELTRAMI NORTH)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_BELTRAMI_SOUTH, Ellipsoid.MN_COUNTY_BELTRAMI_SOUTH, 0.0, 0.0, 0.0, "MN COUNTY (BELTRAMI SOUTH)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_BENTON, Ellipsoid.MN_COUNTY_BENTON, 0.0, 0.0, 0.0, "MN COUNTY (BENTON)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_BIG_STONE, Ellipsoid.MN_COUNTY_BIG_STONE, 0.0, 0.0, 0.0, "MN COUNTY (BIG STONE)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_BLUE_EARTH, Ellipsoid.MN_COUNTY_BLUE_EARTH, 0.0, 0.0, 0.0, "MN COUNTY (BLUE EARTH)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_BROWN, Ellipsoid.MN_COUNTY_BROWN, 0.0, 0.0, 0.0, "MN COUNTY (BROWN)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_CARLTON, Ellipsoid.MN_COUNTY_CARLTON, 0.0, 0.0, 0.0, "MN COUNTY (CARLTON)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_CARVER, Ellipsoid.MN_COUNTY_CARVER, 0.0, 0.0, 0.0, "MN COUNTY (CARVER)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_CASS_NORTH, Ellipsoid.MN_COUNTY_CASS_NORTH, 0.0, 0.0, 0.0, "MN COUNTY (CASS NORTH)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_CASS_SOUTH, Ellipsoid.MN_COUNTY_CASS_SOUTH, 0.0, 0.0, 0.0, "MN COUNTY (CASS SOUTH)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_CHIPPEWA, Ellipsoid.MN_COUNTY_CHIPPEWA, 0.0, 0.0, 0.0, "MN COUNTY (CHIPPEWA)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_CHISAGO, Ellipsoid.MN_COUNTY_CHISAGO, 0.0, 0.0, 0.0, "MN COUNTY (CHISAGO)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_COOK_NORTH, Ellipsoid.MN_COUNTY_COOK_NORTH, 0.0, 0.0, 0.0, "MN COUNTY (COOK NORTH)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_COOK_SOUTH, Ellipsoid.MN_COUNTY_COOK_SOUTH, 0.0, 0.0, 0.0, "MN COUNTY (COOK SOUTH)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_COTTONWOOD, Ellipsoid.MN_COUNTY_COTTONWOOD, 0.0, 0.0, 0.0, "MN COUNTY (COTTONWOOD)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_CROW_WING, Ellipsoid.MN_COUNTY_CROW_WING, 0.0, 0.0, 0.0, "MN COUNTY (CROW WING)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_DAKOTA, Ellipsoid.MN_COUNTY_DAKOTA, 0.0, 0.0, 0.0, "MN COUNTY (DAKOTA)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_DODGE, Ellipsoid.MN_COUNTY_DODGE, 0.0, 0.0, 0.0, "MN COUNTY (DODGE)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_DOUGLAS, Ellipsoid.MN_COUNTY_DOUGLAS, 0.0, 0.0, 0.0, "MN COUNTY (DOUGLAS)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_FARIBAULT, Ellipsoid.MN_COUNTY_FARIBAULT, 0.0, 0.0, 0.0, "MN COUNTY (FARIBAULT)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_FILLMORE, Ellipsoid.MN_COUNTY_FILLMORE, 0.0, 0.0, 0.0, "MN COUNTY (FILLMORE)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_FREEBORN, Ellipsoid.MN_COUNTY_FREEBORN, 0.0, 0.0, 0.0, "MN COUNTY (FREEBORN)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_GOODHUE, Ellipsoid.MN_COUNTY_GOODHUE, 0.0, 0.0, 0.0, "MN COUNTY (GOODHUE)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_GRANT, Ellipsoid.MN_COUNTY_GRANT, 0.0, 0.0, 0.0, "MN COUNTY (GRANT)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_HENNEPIN, Ellipsoid.MN_COUNTY_HENNEPIN, 0.0, 0.0, 0.0, "MN COUNTY (HENNEPIN)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_HOUSTON, Ellipsoid.MN_COUNTY_HOUSTON, 0.0, 0.0, 0.0, "MN COUNTY (HOUSTON)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_ISANTI, Ellipsoid.MN_COUNTY_ISANTI, 0.0, 0.0, 0.0, "MN COUNTY (ISANTI)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_ITASCA_NORTH, Ellipsoid.MN_COUNTY_ITASCA_NORTH, 0.0, 0.0, 0.0, "MN COUNTY (ITASCA NORTH)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_ITASCA_SOUTH, Ellipsoid.MN_COUNTY_ITASCA_SOUTH, 0.0, 0.0, 0.0, "MN COUNTY (ITASCA SOUTH)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_JACKSON, Ellipsoid.MN_COUNTY_JACKSON, 0.0, 0.0, 0.0, "MN COUNTY (JACKSON)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_KANABEC, Ellipsoid.MN_COUNTY_KANABEC, 0.0, 0.0, 0.0, "MN COUNTY (KANABEC)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_KANDIYOHI, Ellipsoid.MN_COUNTY_KANDIYOHI, 0.0, 0.0, 0.0, "MN COUNTY (KANDIYOHI)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_KITTSON, Ellipsoid.MN_COUNTY_KITTSON, 0.0, 0.0, 0.0, "MN COUNTY (KITTSON)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_KOOCHICHING, Ellipsoid.MN_COUNTY_KOOCHICHING, 0.0, 0.0, 0.0, "MN COUNTY (KOOCHICHING)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_LAC_QUI_PARLE, Ellipsoid.MN_COUNTY_LAC_QUI_PARLE, 0.0, 0.0, 0.0, "MN COUNTY (LAC QUI PARLE)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_LAKE_OF_THE_WOODS_NORTH, Ellipsoid.MN_COUNTY_LAKE_OF_THE_WOODS_NORTH, 0.0, 0.0, 0.0, "MN COUNTY (LAKE OF THE WOODS NORTH)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_LAKE_OF_THE_WOODS_SOUTH, Ellipsoid.MN_COUNTY_LAKE_OF_THE_WOODS_SOUTH, 0.0, 0.0, 0.0, "MN COUNTY (LAKE OF THE WOODS SOUTH)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_LE_SUEUR, Ellipsoid.MN_COUNTY_LE_SUEUR, 0.0, 0.0, 0.0, "MN COUNTY (LE SUEUR)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_LINCOLN, Ellipsoid.MN_COUNTY_LINCOLN, 0.0, 0.0, 0.0, "MN COUNTY (LINCOLN)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_LYON, Ellipsoid.MN_COUNTY_LYON, 0.0, 0.0, 0.0, "MN COUNTY (LYON)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_MCLEOD, Ellipsoid.MN_COUNTY_MCLEOD, 0.0, 0.0, 0.0, "MN COUNTY (MCLEOD)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_MAHNOMEN, Ellipsoid.MN_COUNTY_MAHNOMEN, 0.0, 0.0, 0.0, "MN COUNTY (MAHNOMEN)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_MARSHALL, Ellipsoid.MN_COUNTY_MARSHALL, 0.0, 0.0, 0.0, "MN COUNTY (MARSHALL)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_MARTIN, Ellipsoid.MN_COUNTY_MARTIN, 0.0, 0.0, 0.0, "MN COUNTY (MARTIN)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_MEEKER, Ellipsoid.MN_COUNTY_MEEKER, 0.0, 0.0, 0.0, "MN COUNTY (MEEKER)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_MORRISON, Ellipsoid.MN_COUNTY_MORRISON, 0.0, 0.0, 0.0, "MN COUNTY (MORRISON)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_MOWER, Ellipsoid.MN_COUNTY_MOWER, 0.0, 0.0, 0.0, "MN COUNTY (MOWER)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_MURRAY, Ellipsoid.MN_COUNTY_MURRAY, 0.0, 0.0, 0.0, "MN COUNTY (MURRAY)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_NICOLLET, Ellipsoid.MN_COUNTY_NICOLLET, 0.0, 0.0, 0.0, "MN COUNTY (NICOLLET)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_NOBLES, Ellipsoid.MN_COUNTY_NOBLES, 0.0, 0.0, 0.0, "MN COUNTY (NOBLES)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_NORMAN, Ellipsoid.MN_COUNTY_NORMAN, 0.0, 0.0, 0.0, "MN COUNTY (NORMAN)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_OLMSTED, Ellipsoid.MN_COUNTY_OLMSTED, 0.0, 0.0, 0.0, "MN COUNTY (OLMSTED)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_OTTERTAIL, Ellipsoid.MN_COUNTY_OTTERTAIL, 0.0, 0.0, 0.0, "MN COUNTY (OTTERTAIL)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_PENNINGTON, Ellipsoid.MN_COUNTY_PENNINGTON, 0.0, 0.0, 0.0, "MN COUNTY (PENNINGTON)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_PINE, Ellipsoid.MN_COUNTY_PINE, 0.0, 0.0, 0.0, "MN COUNTY (PINE)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_PIPESTONE, Ellipsoid.MN_COUNTY_PIPESTONE, 0.0, 0.0, 0.0, "MN COUNTY (PIPESTONE)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_POLK, Ellipsoid.MN_COUNTY_POLK, 0.0, 0.0, 0.0, "MN COUNTY (POLK)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_POPE, Ellipsoid.MN_COUNTY_POPE, 0.0, 0.0, 0.0, "MN COUNTY (POPE)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_RAMSEY, Ellipsoid.MN_COUNTY_RAMSEY, 0.0, 0.0, 0.0, "MN COUNTY (RAMSEY)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_RED_LAKE, Ellipsoid.MN_COUNTY_RED_LAKE, 0.0, 0.0, 0.0, "MN COUNTY (RED LAKE)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_REDWOOD, Ellipsoid.MN_COUNTY_REDWOOD, 0.0, 0.0, 0.0, "MN COUNTY (REDWOOD)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_RENVILLE, Ellipsoid.MN_COUNTY_RENVILLE, 0.0, 0.0, 0.0, "MN COUNTY (RENVILLE)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_RICE, Ellipsoid.MN_COUNTY_RICE, 0.0, 0.0, 0.0, "MN COUNTY (RICE)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_ROCK, Ellipsoid.MN_COUNTY_ROCK, 0.0, 0.0, 0.0, "MN COUNTY (ROCK)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_ROSEAU, Ellipsoid.MN_COUNTY_ROSEAU, 0.0, 0.0, 0.0, "MN COUNTY (ROSEAU)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_ST_LOUIS_TM, Ellipsoid.MN_COUNTY_ST_LOUIS_TM, 0.0, 0.0, 0.0, "MN COUNTY (ST LOUIS TM)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_ST_LOUIS_NORTH, Ellipsoid.MN_COUNTY_ST_LOUIS_NORTH, 0.0, 0.0, 0.0, "MN COUNTY (ST LOUIS NORTH)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_ST_LOUIS_CENTRAL, Ellipsoid.MN_COUNTY_ST_LOUIS_CENTRAL, 0.0, 0.0, 0.0, "MN COUNTY (ST LOUIS CENTRAL)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_ST_LOUIS_SOUTH, Ellipsoid.MN_COUNTY_ST_LOUIS_SOUTH, 0.0, 0.0, 0.0, "MN COUNTY (ST LOUIS SOUTH)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_SCOTT, Ellipsoid.MN_COUNTY_SCOTT, 0.0, 0.0, 0.0, "MN COUNTY (SCOTT)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_SHERBURNE, Ellipsoid.MN_COUNTY_SHERBURNE, 0.0, 0.0, 0.0, "MN COUNTY (SHERBURNE)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_SIBLEY, Ellipsoid.MN_COUNTY_SIBLEY, 0.0, 0.0, 0.0, "MN COUNTY (SIBLEY)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_STEARNS, Ellipsoid.MN_COUNTY_STEARNS, 0.0, 0.0, 0.0, "MN COUNTY (STEARNS)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_STEELE, Ellipsoid.MN_COUNTY_STEELE, 0.0, 0.0, 0.0, "MN COUNTY (STEELE)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_STEVENS, Ellipsoid.MN_COUNTY_STEVENS, 0.0, 0.0, 0.0, "MN COUNTY (STEVENS)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_SWIFT, Ellipsoid.MN_COUNTY_SWIFT, 0.0, 0.0, 0.0, "MN COUNTY (SWIFT)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_TODD, Ellipsoid.MN_COUNTY_TODD, 0.0, 0.0, 0.0, "MN COUNTY (TODD)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_TRAVERSE, Ellipsoid.MN_COUNTY_TRAVERSE, 0.0, 0.0, 0.0, "MN COUNTY (TRAVERSE)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_WABASHA, Ellipsoid.MN_COUNTY_WABASHA, 0.0, 0.0, 0.0, "MN COUNTY (WABASHA)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_WADENA, Ellipsoid.MN_COUNTY_WADENA, 0.0, 0.0, 0.0, "MN COUNTY (WADENA)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_WASECA, Ellipsoid.MN_COUNTY_WASECA, 0.0, 0.0, 0.0, "MN COUNTY (WASECA)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_WATONWAN, Ellipsoid.MN_COUNTY_WATONWAN, 0.0, 0.0, 0.0, "MN COUNTY (WATONWAN)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_WINONA, Ellipsoid.MN_COUNTY_WINONA, 0.0, 0.0, 0.0, "MN COUNTY (WINONA)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_WRIGHT, Ellipsoid.MN_COUNTY_WRIGHT, 0.0, 0.0, 0.0, "MN COUNTY (WRIGHT)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.MN_YELLOW_MEDICINE, Ellipsoid.MN_COUNTY_YELLOW_MEDICINE, 0.0, 0.0, 0.0, "MN COUNTY (YELLOW MEDICINE)", "MN_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_ALABAMA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (ALABAMA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_ARIZONA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (ARIZONA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_ARKANSAS, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (ARKANSAS HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_CALIFORNIA_NORTH, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (CALIFORNIA NORTH HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_CALIFORNIA_SOUTH, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (CALIFORNIA SOUTH HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_COLORADO, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (COLORADO HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_FLORIDA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (FLORIDA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_GEORGIA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (GEORGIA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_HAWAII, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (HAWAII HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_ILLINOIS, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (ILLINOIS HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_INDIANA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (INDIANA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_IOWA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (IOWA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_KANSAS, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (KANSAS HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_KENTUCKY, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (KENTUCKY HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_LOUISIANA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (LOUISIANA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_MAINE, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (MAINE HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_MARYLAND, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (MARYLAND-DELAWARE HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_MICHIGAN, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (MICHIGAN HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_MINNESOTA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (MINNESOTA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_MISSISSIPPI, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (MISSISSIPPI HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_MISSOURI, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (MISSOURI HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_MONTANA_EAST, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (MONTANA EAST HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_MONTANA_WEST_IDAHO, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (MONTANA WEST-IDAHO HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_NEBRASKA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (NEBRASKA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_NEVADA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (NEVADA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_NEW_ENGLAND, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (NEW ENGLAND HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_NEW_JERSEY, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (NEW JERSEY HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_NEW_MEXICO, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (NEW MEXICO HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_NEW_YORK, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (NEW YORK HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_NORTH_CAROLINA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (NORTH CAROLINA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_NORTH_DAKOTA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (NORTH DAKOTA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_OHIO, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (OHIO HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_OKLAHOMA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (OKLAHOMA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_PENNSYLVANIA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (PENNSYLVANIA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_PUERTO_RICO_VIRGIN, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (PUERTO RICO/VIRGIN ISLANDS HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_SOUTH_CAROLINA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (SOUTH CAROLINA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_SOUTH_DAKOTA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (SOUTH DAKOTA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_TENNESSEE, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (TENNESSEE HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_TEXAS_EAST, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (TEXAS EAST HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_TEXAS_WEST, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (TEXAS WEST HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_UTAH, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (UTAH HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_VIRGINIA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (VIRGINIA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_WASHINGTON_OREGON, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (WASHINGTON-OREGON HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_WEST_VIRGINIA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (WEST VIRGINIA HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_WISCONSIN, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (WISCONSIN HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_WYOMING, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (WYOMING HPGN)", "NAD83", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_NSRS2007, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (NSRS2007)", "NAD83_NSRS", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_NSRS2011, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (NSRS2011)", "NAD83_NSRS", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_PA11, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (PA11)", "NAD83_PA11", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_MA11, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 (MA11)", "NAD83_MA11", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.WI_BURNETT, Ellipsoid.WI_COUNTY_BURNETT, 0.0, 0.0, 0.0, "WI COUNTY (BURNETT)", "WI_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.WI_CHIPPEWA, Ellipsoid.WI_COUNTY_CHIPPEWA, 0.0, 0.0, 0.0, "WI COUNTY (CHIPPEWA)", "WI_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.WI_DOUGLAS, Ellipsoid.WI_COUNTY_DOUGLAS, 0.0, 0.0, 0.0, "WI COUNTY (DOUGLAS)", "WI_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.WI_MARATHON, Ellipsoid.WI_COUNTY_MARATHON, 0.0, 0.0, 0.0, "WI COUNTY (MARATHON)", "WI_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.WI_SHEBOYGAN, Ellipsoid.WI_COUNTY_SHEBOYGAN, 0.0, 0.0, 0.0, "WI COUNTY (SHEBOYGAN)", "WI_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.WI_TAYLOR, Ellipsoid.WI_COUNTY_TAYLOR, 0.0, 0.0, 0.0, "WI COUNTY (TAYLOR)", "WI_CTY", 0.0, "", Datum.NAD83),
                new DatumParameters(Datum.NAD83_CSRS_ALBERTA, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 CSRS (ALBERTA)", "NAD83_CSRS", 0.0, "", Datum.NAD83_CSRS),
                new DatumParameters(Datum.NAD83_CSRS_BC, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 CSRS (BRITISH COLUMBIA)", "NAD83_CSRS", 0.0, "", Datum.NAD83_CSRS),
                new DatumParameters(Datum.NAD83_CSRS_NB, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 CSRS (NEW BRUNSWICK)", "NAD83_CSRS", 0.0, "", Datum.NAD83_CSRS),
                new DatumParameters(Datum.NAD83_CSRS_QUEBEC, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 CSRS (QUEBEC)", "NAD83_CSRS", 0.0, "", Datum.NAD83_CSRS),
                new DatumParameters(Datum.NAD83_CSRS_SASK, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 CSRS (SASKATCHEWAN)", "NAD83_CSRS", 0.0, "", Datum.NAD83_CSRS),
                new DatumParameters(Datum.NAD83_CSRS_7PARAM, Ellipsoid.GRS_1980, 0.0, 0.0, 0.0, "NAD83 CSRS (7-PARAM TRANSFORM)", "NAD83_CSRS", 0.0, "", Datum.NAD83_CSRS),
                new DatumParameters(Datum.OSGB36_GRID, Ellipsoid.AIRY, 371, -112, 434, "OSGB36 (NTv2 GRID)", "OSGB36", 0.0, "", Datum.OSGB36),
                new DatumParameters(Datum.OSGB36_7PARAM, Ellipsoid.AIRY, 71, -112, 434, "OSGB36 (7-PARAM TRANSFORM)", "OSGB36", 0.0, "", Datum.OSGB36),
                new DatumParameters(Datum.S_42_ALBANIA, Ellipsoid.KRASOVSKY, 24, -130, -92, "S-42 ALBANIA", "S-42", 0.0, "", Datum.PULKOVO_1942),
                new DatumParameters(Datum.S_42_AZ_GEORGIA, Ellipsoid.KRASOVSKY, 24, -130, -92, "S-42 AZERBAIJAN/GEORGIA", "S-42", 0.0, "", Datum.PULKOVO_1942),
                new DatumParameters(Datum.S_42_CZECH, Ellipsoid.KRASOVSKY, 26, -121, -78, "S-42 CZECHOSLOVAKIA", "S-42", 0.0, "", Datum.PULKOVO_1942),
                new DatumParameters(Datum.S_42_ESTONIA, Ellipsoid.KRASOVSKY, 24, -130, -92, "S-42 ESTONIA", "S-42", 0.0, "", Datum.PULKOVO_1942),
                new DatumParameters(Datum.S_42_GERMANY, Ellipsoid.KRASOVSKY, 24, -130, -92, "S-42 GERMANY", "S-42", 0.0, "", Datum.PULKOVO_1942),
                new DatumParameters(Datum.S_42_HUNGARY, Ellipsoid.KRASOVSKY, 28, -121, -77, "S-42 HUNGARY", "S-42", 0.0, "", Datum.PULKOVO_1942),
                new DatumParameters(Datum.S_42_KAZAKHSTAN, Ellipsoid.KRASOVSKY, 15, -130, -84, "S-42 KAZAKHSTAN", "S-42", 0.0, "", Datum.PULKOVO_1942),
                new DatumParameters(Datum.S_42_LATVIA, Ellipsoid.KRASOVSKY, 24, -124, -82, "S-42 LATVIA", "S-42", 0.0, "", Datum.PULKOVO_1942),
                new DatumParameters(Datum.S_42_LITHUANIA, Ellipsoid.KRASOVSKY, 24, -130, -92, "S-42 LITHUANIA", "S-42", 0.0, "", Datum.PULKOVO_1942),
                new DatumParameters(Datum.S_42_POLAND, Ellipsoid.KRASOVSKY, 23, -124, -82, "S-42 POLAND", "S-42", 0.0, "", Datum.PULKOVO_1942),
                new DatumParameters(Datum.S_42_ROMANIA, Ellipsoid.KRASOVSKY, 28, -121, -77, "S-42 ROMANIA", "S-42", 0.0, "", Datum.PULKOVO_1942),
                new DatumParameters(Datum.S_42_RUSSIA, Ellipsoid.KRASOVSKY, 28, -130, -95, "S-42 RUSSIA", "S-42", 0.0, "", Datum.PULKOVO_1942),
                new DatumParameters(Datum.SAD69_BRAZIL, Ellipsoid.SOUTH_AMERICA_1969, -66.87, 4.37, -38.52, "SOUTH AMERICAN 1969 (BRAZIL)", "SAD69_BR", 0.0, "", Datum.SOUTH_AMERICA_1969),
                new DatumParameters(Datum.PLANET_MERCURY, Ellipsoid.PLANET_MERCURY, 0.0, 0.0, 0.0, "Interplanetary, Mercury", "MERCURY", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_VENUS, Ellipsoid.PLANET_VENUS, 0.0, 0.0, 0.0, "Interplanetary, Venus", "VENUS", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_VENUS_1985, Ellipsoid.PLANET_VENUS_1985, 0.0, 0.0, 0.0, "Interplanetary, Venus 1985", "VENUS85", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_MOON, Ellipsoid.PLANET_MOON, 0.0, 0.0, 0.0, "Interplanetary, Moon", "MOON", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_MARS_2000, Ellipsoid.PLANET_MARS_2000, 0.0, 0.0, 0.0, "Interplanetary, Mars 2000", "MARS2000", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_MARS_2000_SPHERE, Ellipsoid.MARS_2000_SPHERE, 0.0, 0.0, 0.0, "Interplanetary, Mars 2000 (Sphere)", "MARS2000", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_MARS_2000_POLAR_SPHERE, Ellipsoid.MARS_2000_POLAR_SPHERE, 0.0, 0.0, 0.0, "Interplanetary, Mars 2000 (Polar Sphere)", "MARS2000", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_MARS_1990, Ellipsoid.PLANET_MARS_1990, 0.0, 0.0, 0.0, "Interplanetary, Mars 1990", "MARS1990", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_MARS_MOLA_SPHERE, Ellipsoid.MARS_MOLA_SPHERE, 0.0, 0.0, 0.0, "Interplanetary, Mars MOLA Sphere", "MARS_MOLA", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_JUPITER, Ellipsoid.PLANET_JUPITER, 0.0, 0.0, 0.0, "Interplanetary, Jupiter", "JUPITER", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_IO, Ellipsoid.PLANET_IO, 0.0, 0.0, 0.0, "Interplanetary, Io", "IO", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_EUROPA, Ellipsoid.PLANET_EUROPA, 0.0, 0.0, 0.0, "Interplanetary, Europa", "EUROPA", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_GANYMEDE, Ellipsoid.PLANET_GANYMEDE, 0.0, 0.0, 0.0, "Interplanetary, Ganymede", "GANYMEDE", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_CALLISTO, Ellipsoid.PLANET_CALLISTO, 0.0, 0.0, 0.0, "Interplanetary, Callisto", "CALLISTO", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_SATURN, Ellipsoid.PLANET_SATURN, 0.0, 0.0, 0.0, "Interplanetary, Saturn", "SATURN", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_TITAN, Ellipsoid.PLANET_TITAN, 0.0, 0.0, 0.0, "Interplanetary, Titan", "TITAN", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_URANUS, Ellipsoid.PLANET_URANUS, 0.0, 0.0, 0.0, "Interplanetary, Uranus", "URANUS", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_NEPTUNE, Ellipsoid.PLANET_NEPTUNE, 0.0, 0.0, 0.0, "Interplanetary, Neptune", "NEPTUNE", 0.0, "", Datum.NONE),
                new DatumParameters(Datum.PLANET_PLUTO, Ellipsoid.PLANET_PLUTO, 0.0, 0.0, 0.0, "Interplanetary, Pluto", "PLUTO", 0.0, "", Datum.NONE)
		};
		#endregion // End Datum Parameters, Datumbounds, etc..

		// Ellipsoid axes, indexed by the Ellipsoid value: major axis, minor axis, name.
		private static EllipsoidInfo[] mEllipsoidInfo =
		{
			new EllipsoidInfo(6378206.4, 6356583.8, "Clarke 1866"),                             // CLARKE_1866
			new EllipsoidInfo(6378249.145, 6356514.9664, "Clarke 1880"),                        // CLARKE_1880
			new EllipsoidInfo(6377397.155, 6356078.96284, "Bessel 1841"),                       // BESSEL_1841
			new EllipsoidInfo(6378157.5, 6356772.2, "International 1967"),                      // INTL_1967
			new EllipsoidInfo(6378388.0, 6356911.94613, "International 1909 (Hayford/Intl 1924)"), // INTL_1924
			new EllipsoidInfo(6378135.0, 6356750.519915, "WGS72"),                              // WGS_72
			new EllipsoidInfo(6377276.3452, 6356075.4133, "Everest 1830"),                      // EVEREST_1830
			new EllipsoidInfo(6378145.0, 6356759.769356, "WGS66"),                              // WGS_66
			new EllipsoidInfo(6378137.0, 6356752.314140356, "GRS 1980"),                        // GRS_1980
			new EllipsoidInfo(6377563.396, 6356256.91, "Airy"),                                 // AIRY
			new EllipsoidInfo(6377304.063, 6356103.039, "Modified Everest 1948"),               // MOD_EVEREST
			new EllipsoidInfo(6377340.189, 6356034.448, "Modified Airy"),                       // MOD_AIRY
			new EllipsoidInfo(6378137.0, 6356752.314245, "WGS84"),                              // WGS84
			new EllipsoidInfo(6378155.0, 6356773.3205, "Southeast Asia"),                       // SEASIA
			new EllipsoidInfo(6378160.0, 6356774.719, "Australian National"),                   // AUSTRALIAN_NATIONAL
			new EllipsoidInfo(6378245.0, 6356863.0188, "Krassovsky"),                           // KRASOVSKY
			new EllipsoidInfo(6378270.0, 6356794.343479, "Hough"),                              // HOUGH
			new EllipsoidInfo(6378166.0, 6356784.283666, "Mercury 1960"),                       // MERCURY_60
			new EllipsoidInfo(6378150.0, 6356768.337303, "Modified Mercury 1968"),              // MODIFIED_MERCURY_68
			new EllipsoidInfo(6370997.0, 6370997.0, "Sphere Radius 6370997 m"),                 // SPHERE_6370997
			new EllipsoidInfo(6378200.0, 6356818.169628, "Helmert 1906"),                       // HELMERT_1906
			new EllipsoidInfo(6378160.0, 6356774.719, "South America 1969"),                    // SOUTH_AMERICA_1969
			new EllipsoidInfo(6378160.0, 6356774.516090714, "GRS 1967 (Indonesia 1974)"),       // GRS_1967_IND_74
			new EllipsoidInfo(6378388.0, 6378388.0, "Sphere Radius 6378388 m"),                 // SPHERE_6378388
			new EllipsoidInfo(6378300.0, 6356751.689189189, "War Office (McCaw 1924)"),         // INTL_WAR_OFFICE
			new EllipsoidInfo(6378300.789, 6356566.435, "Clarke 1880 (Benoit)"),                // CLARKE_1880_BENOIT
			new EllipsoidInfo(6371204.0, 6371204.0, "Sphere Radius 6371204 m"),                 // SPHERE_6371204
			new EllipsoidInfo(6378249.145, 6356514.86955, "Clarke 1880 (RGS)"),                 // CLARKE_1880_RGS
			new EllipsoidInfo(6371000.0, 6371000.0, "Sphere Radius 6371000 m"),                 // SPHERE_6371000
			new EllipsoidInfo(6378300.789, 6356566.412, "Clarke 1880 (Palestine)"),             // CLARKE_1880_PALESTINE
			new EllipsoidInfo(6356752.3142, 6356752.3142, "Sphere Radius 6356752 m"),           // SPHERE_6356752
			new EllipsoidInfo(6377298.556, 6356097.5503, "Everest 1830 (1967 Definition)"),     // EVEREST_1830_1967
			new EllipsoidInfo(6378135.0, 6356750.305, "ATS77"),                                 // ATS77
			new EllipsoidInfo(6377301.243, 6356100.228368, "Everest 1956"),                     // EVEREST_1956
			new EllipsoidInfo(6377492.018, 6356173.508713, "Bessel (Modified)"),                // BESSEL_MODIFIED
			new EllipsoidInfo(6378137.0, 6378137.0, "Sphere Radius 6378137 m"),                 // SPHERE_6378137
			new EllipsoidInfo(6378249.2, 6356515.0, "Clarke 1880 (IGN)"),                       // CLARKE_1880_IGN
			new EllipsoidInfo(6377019.27, 6355762.5391, "Danish 1876"),                         // DANISH
			new EllipsoidInfo(6378293.6452, 6356617.9877, "Clarke 1858"),                       // CLARKE_1858
			new EllipsoidInfo(6371007.181, 6371007.181, "Sphere Radius 6371007.181 m"),         // SPHERE_6371007_181
			new EllipsoidInfo(6378140.0, 6356755.288, "Xian 1980"),                             // XIAN_80
			new EllipsoidInfo(6378450.047, 6356826.62, "Clarke 1866 (Michigan)"),               // CLARKE_1866_Mich
			new EllipsoidInfo(6377276.345, 6356075.413, "Everest 1830 (1937 Adjustment)"),      // EVEREST_1830_1937_ADJ
			new EllipsoidInfo(6378160.0, 6356774.719, "GRS 1967 Modified"),                     // GRS_1967_MOD
			new EllipsoidInfo(6377299.151, 6356098.14512, "Everest 1830 (1975 Adjustment)"),    // EVEREST_1830_1975_ADJ
			new EllipsoidInfo(6377483.8653, 6356165.3832458, "Bessel Namibia (GLM)"),           // BESSEL_NAMIBIA
			new EllipsoidInfo(6371228.0, 6371228.0, "International 1924 Authalic Sphere"),      // INTL_1924_AS
			new EllipsoidInfo(6378418.941, 6357033.31, "MN County - Anoka"),                    // MN_COUNTY_ANOKA
			new EllipsoidInfo(6378586.581, 6357200.388, "MN County - Becker"),                  // MN_COUNTY_BECKER
			new EllipsoidInfo(6378505.809, 6357119.886, "MN County - Beltrami North"),          // MN_COUNTY_BELTRAMI_NORTH
			new EllipsoidInfo(6378544.823, 6357158.77, "MN County - Beltrami South"),           // MN_COUNTY_BELTRAMI_SOUTH
			new EllipsoidInfo(6378490.569, 6357104.698, "MN County - Benton"),                  // MN_COUNTY_BENTON
			new EllipsoidInfo(6378470.757, 6357084.952, "MN County - Big Stone"),               // MN_COUNTY_BIG_STONE
			new EllipsoidInfo(6378403.701, 6357018.121, "MN County - Blue Earth"),              // MN_COUNTY_BLUE_EARTH
			new EllipsoidInfo(6378434.181, 6357048.499, "MN County - Brown"),                   // MN_COUNTY_BROWN
			new EllipsoidInfo(6378454.907, 6357069.155, "MN County - Carlton"),                 // MN_COUNTY_CARLTON
			new EllipsoidInfo(6378400.653, 6357015.083, "MN County - Carver"),                  // MN_COUNTY_CARVER
			new EllipsoidInfo(6378567.378, 6357181.249, "MN County - Cass North"),              // MN_COUNTY_CASS_NORTH
			new EllipsoidInfo(6378546.957, 6357160.896, "MN County - Cass South"),              // MN_COUNTY_CASS_SOUTH
			new EllipsoidInfo(6378476.853, 6357091.028, "MN County - Chippewa"),                // MN_COUNTY_CHIPPEWA
			new EllipsoidInfo(6378411.321, 6357025.715, "MN County - Chisago"),                 // MN_COUNTY_CHISAGO
			new EllipsoidInfo(6378647.541, 6357261.143, "MN County - Cook North"),              // MN_COUNTY_COOK_NORTH
			new EllipsoidInfo(6378647.541, 6357261.143, "MN County - Cook South"),              // MN_COUNTY_COOK_SOUTH
			new EllipsoidInfo(6378514.953, 6357129.0, "MN County - Cottonwood"),                // MN_COUNTY_COTTONWOOD
			new EllipsoidInfo(6378546.957, 6357160.896, "MN County - Crow Wing"),               // MN_COUNTY_CROW_WING
			new EllipsoidInfo(6378421.989, 6357036.347, "MN County - Dakota"),                  // MN_COUNTY_DAKOTA
			new EllipsoidInfo(6378481.425, 6357095.584, "MN County - Dodge"),                   // MN_COUNTY_DODGE
			new EllipsoidInfo(6378518.001, 6357132.038, "MN County - Douglas"),                 // MN_COUNTY_DOUGLAS
			new EllipsoidInfo(6378521.049, 6357135.075, "MN County - Faribault"),               // MN_COUNTY_FARIBAULT
			new EllipsoidInfo(6378464.661, 6357078.876, "MN County - Fillmore"),                // MN_COUNTY_FILLMORE
			new EllipsoidInfo(6378521.049, 6357135.075, "MN County - Freeborn"),                // MN_COUNTY_FREEBORN
			new EllipsoidInfo(6378434.181, 6357048.499, "MN County - Goodhue"),                 // MN_COUNTY_GOODHUE
			new EllipsoidInfo(6378518.001, 6357132.038, "MN County - Grant"),                   // MN_COUNTY_GRANT
			new EllipsoidInfo(6378418.941, 6357033.31, "MN County - Hennepin"),                 // MN_COUNTY_HENNEPIN
			new EllipsoidInfo(6378436.619, 6357050.928, "MN County - Houston"),                 // MN_COUNTY_HOUSTON
			new EllipsoidInfo(6378411.321, 6357025.715, "MN County - Isanti"),                  // MN_COUNTY_ISANTI
			new EllipsoidInfo(6378574.389, 6357188.237, "MN County - Itasca North"),            // MN_COUNTY_ITASCA_NORTH
			new EllipsoidInfo(6378574.389, 6357188.237, "MN County - Itasca South"),            // MN_COUNTY_ITASCA_SOUTH
			new EllipsoidInfo(6378521.049, 6357135.075, "MN County - Jackson"),                 // MN_COUNTY_JACKSON
			new EllipsoidInfo(6378472.281, 6357086.471, "MN County - Kanabec"),                 // MN_COUNTY_KANABEC
			new EllipsoidInfo(6378498.189, 6357112.292, "MN County - Kandiyohi"),               // MN_COUNTY_KANDIYOHI
			new EllipsoidInfo(6378449.421, 6357063.688, "MN County - Kittson"),                 // MN_COUNTY_KITTSON
			new EllipsoidInfo(6378525.621, 6357139.632, "MN County - Koochiching"),             // MN_COUNTY_KOOCHICHING
			new EllipsoidInfo(6378476.853, 6357091.028, "MN County - Lac Qui Parle"),           // MN_COUNTY_LAC_QUI_PARLE
			new EllipsoidInfo(6378466.185, 6357080.395, "MN County - Lake of the Woods North"), // MN_COUNTY_LAKE_OF_THE_WOODS_NORTH
			new EllipsoidInfo(6378496.665, 6357110.773, "MN County - Lake of the Woods South"), // MN_COUNTY_LAKE_OF_THE_WOODS_SOUTH
			new EllipsoidInfo(6378434.181, 6357048.499, "MN County - Le Sueur"),                // MN_COUNTY_LE_SUEUR
			new EllipsoidInfo(6378643.579, 6357257.195, "MN County - Lincoln"),                 // MN_COUNTY_LINCOLN
			new EllipsoidInfo(6378559.758, 6357173.655, "MN County - Lyon"),                    // MN_COUNTY_LYON
			new EllipsoidInfo(6378414.369, 6357028.753, "MN County - McLeod"),                  // MN_COUNTY_MCLEOD
			new EllipsoidInfo(6378586.581, 6357200.388, "MN County - Mahnomen"),                // MN_COUNTY_MAHNOMEN
			new EllipsoidInfo(6378441.801, 6357056.093, "MN County - Marshall"),                // MN_COUNTY_MARSHALL
			new EllipsoidInfo(6378521.049, 6357135.075, "MN County - Martin"),                  // MN_COUNTY_MARTIN
			new EllipsoidInfo(6378498.189, 6357112.292, "MN County - Meeker"),                  // MN_COUNTY_MEEKER
			new EllipsoidInfo(6378502.761, 6357116.849, "MN County - Morrison"),                // MN_COUNTY_MORRISON
			new EllipsoidInfo(6378521.049, 6357135.075, "MN County - Mower"),                   // MN_COUNTY_MOWER
			new EllipsoidInfo(6378617.061, 6357230.765, "MN County - Murray"),                  // MN_COUNTY_MURRAY
			new EllipsoidInfo(6378403.701, 6357018.121, "MN County - Nicollet"),                // MN_COUNTY_NICOLLET
			new EllipsoidInfo(6378624.681, 6357238.36, "MN County - Nobles"),                   // MN_COUNTY_NOBLES
			new EllipsoidInfo(6378468.623, 6357082.825, "MN County - Norman"),                  // MN_COUNTY_NORMAN
			new EllipsoidInfo(6378481.425, 6357095.584, "MN County - Olmsted"),                 // MN_COUNTY_OLMSTED
			new EllipsoidInfo(6378525.621, 6357139.632, "MN County - Ottertail"),               // MN_COUNTY_OTTERTAIL
			new EllipsoidInfo(6378445.763, 6357060.042, "MN County - Pennington"),              // MN_COUNTY_PENNINGTON
			new EllipsoidInfo(6378472.281, 6357086.471, "MN County - Pine"),                    // MN_COUNTY_PINE
			new EllipsoidInfo(6378670.401, 6357283.927, "MN County - Pipestone"),               // MN_COUNTY_PIPESTONE
			new EllipsoidInfo(6378445.763, 6357060.042, "MN County - Polk"),                    // MN_COUNTY_POLK
			new EllipsoidInfo(6378502.761, 6357116.849, "MN County - Pope"),                    // MN_COUNTY_POPE
			new EllipsoidInfo(6378418.941, 6357033.31, "MN County - Ramsey"),                   // MN_COUNTY_RAMSEY
			new EllipsoidInfo(6378445.763, 6357060.042, "MN County - Red Lake"),                // MN_COUNTY_RED_LAKE
			new EllipsoidInfo(6378438.753, 6357053.055, "MN County - Redwood"),                 // MN_COUNTY_REDWOOD
			new EllipsoidInfo(6378414.369, 6357028.753, "MN County - Renville"),                // MN_COUNTY_RENVILLE
			new EllipsoidInfo(6378434.181, 6357048.499, "MN County - Rice"),                    // MN_COUNTY_RICE
			new EllipsoidInfo(6378624.681, 6357238.36, "MN County - Rock"),                     // MN_COUNTY_ROCK
			new EllipsoidInfo(6378449.421, 6357063.688, "MN County - Roseau"),                  // MN_COUNTY_ROSEAU
			new EllipsoidInfo(6378523.0, 6357138.314, "MN County - St Louis"),                  // MN_COUNTY_ST_LOUIS_TM
			new EllipsoidInfo(6378543.909, 6357157.859, "MN County - St Louis North"),          // MN_COUNTY_ST_LOUIS_NORTH
			new EllipsoidInfo(6378605.783, 6357219.525, "MN County - St Louis Central"),        // MN_COUNTY_ST_LOUIS_CENTRAL
			new EllipsoidInfo(6378540.861, 6357154.821, "MN County - St Louis South"),          // MN_COUNTY_ST_LOUIS_SOUTH
			new EllipsoidInfo(6378421.989, 6357036.347, "MN County - Scott"),                   // MN_COUNTY_SCOTT
			new EllipsoidInfo(6378443.325, 6357057.612, "MN County - Sherburne"),               // MN_COUNTY_SHERBURNE
			new EllipsoidInfo(6378414.369, 6357028.753, "MN County - Sibley"),                  // MN_COUNTY_SIBLEY
			new EllipsoidInfo(6378502.761, 6357116.849, "MN County - Stearns"),                 // MN_COUNTY_STEARNS
			new EllipsoidInfo(6378481.425, 6357095.584, "MN County - Steele"),                  // MN_COUNTY_STEELE
			new EllipsoidInfo(6378502.761, 6357116.849, "MN County - Stevens"),                 // MN_COUNTY_STEVENS
			new EllipsoidInfo(6378470.757, 6357084.952, "MN County - Swift"),                   // MN_COUNTY_SWIFT
			new EllipsoidInfo(6378548.481, 6357162.415, "MN County - Todd"),                    // MN_COUNTY_TODD
			new EllipsoidInfo(6378463.746, 6357077.964, "MN County - Traverse"),                // MN_COUNTY_TRAVERSE
			new EllipsoidInfo(6378426.561, 6357040.904, "MN County - Wabasha"),                 // MN_COUNTY_WABASHA
			new EllipsoidInfo(6378546.957, 6357160.896, "MN County - Wadena"),                  // MN_COUNTY_WADENA
			new EllipsoidInfo(6378481.425, 6357095.584, "MN County - Waseca"),                  // MN_COUNTY_WASECA
			new EllipsoidInfo(6378514.953, 6357129.0, "MN County - Watonwan"),                  // MN_COUNTY_WATONWAN
			new EllipsoidInfo(6378453.688, 6357067.94, "MN County - Winona"),                   // MN_COUNTY_WINONA
			new EllipsoidInfo(6378443.325, 6357057.612, "MN County - Wright"),                  // MN_COUNTY_WRIGHT
			new EllipsoidInfo(6378530.193, 6357144.189, "MN County - Yellow Medicine"),         // MN_COUNTY_YELLOW_MEDICINE
			new EllipsoidInfo(6378285.48, 6356900.794, "WI County - Sheboygan"),                // WI_COUNTY_SHEBOYGAN
			new EllipsoidInfo(6378414.96, 6357030.274, "WI County - Burnett"),                  // WI_COUNTY_BURNETT
			new EllipsoidInfo(6378414.93, 6357030.244, "WI County - Douglas"),                  // WI_COUNTY_DOUGLAS
			new EllipsoidInfo(6378412.542, 6357027.856, "WI County - Chippewa"),                // WI_COUNTY_CHIPPEWA
			new EllipsoidInfo(6378532.921, 6357148.235, "WI County - Taylor"),                  // WI_COUNTY_TAYLOR
			new EllipsoidInfo(6378500.6, 6357115.914, "WI County - Marathon"),                  // WI_COUNTY_MARATHON
			new EllipsoidInfo(2439000.0, 2439000.0, "Interplanetary, Mercury"),                 // PLANET_MERCURY
			new EllipsoidInfo(6051800.0, 6051800.0, "Interplanetary, Venus"),                   // PLANET_VENUS
			new EllipsoidInfo(6051000.0, 6051000.0, "Interplanetary, Venus 1985"),              // PLANET_VENUS_1985
			new EllipsoidInfo(1737400.0, 1737400.0, "Interplanetary, Moon"),                    // PLANET_MOON
			new EllipsoidInfo(3396190.0, 3376200.0, "Interplanetary, Mars 2000"),               // PLANET_MARS_2000
			new EllipsoidInfo(3393400.0, 3375730.0, "Interplanetary, Mars 1990"),               // PLANET_MARS_1990
			new EllipsoidInfo(71398000.0, 66770000.0, "Interplanetary, Jupiter"),               // PLANET_JUPITER
			new EllipsoidInfo(1826100.0, 1826100.0, "Interplanetary, Io"),                      // PLANET_IO
			new EllipsoidInfo(1561300.0, 1561300.0, "Interplanetary, Europa"),                  // PLANET_EUROPA
			new EllipsoidInfo(2634500.0, 2634500.0, "Interplanetary, Ganymede"),                // PLANET_GANYMEDE
			new EllipsoidInfo(2408800.0, 2408800.0, "Interplanetary, Callisto"),                // PLANET_CALLISTO
			new EllipsoidInfo(60268000.0, 54364000.0, "Interplanetary, Saturn"),                // PLANET_SATURN
			new EllipsoidInfo(2575000.0, 2575000.0, "Interplanetary, Titan"),                   // PLANET_TITAN
			new EllipsoidInfo(26200000.0, 25571000.0, "Interplanetary, Uranus"),                // PLANET_URANUS
			new EllipsoidInfo(24712000.0, 24225000.0, "Interplanetary, Neptune"),               // PLANET_NEPTUNE
			new EllipsoidInfo(1175000.0, 1175000.0, "Interplanetary, Pluto"),                   // PLANET_PLUTO
			new EllipsoidInfo(3396190.0, 3396190.0, "Interplanetary, Mars 2000 Sphere"),        // MARS_2000_SPHERE
			new EllipsoidInfo(3376200.0, 3376200.0, "Interplanetary, Mars 2000 Polar Sphere"),  // MARS_2000_POLAR_SPHERE
			new EllipsoidInfo(3396000.0, 3396000.0, "Interplanetary, Mars MOLA Sphere"),        // MARS_MOLA_SPHERE
		};

		// Cache of computed ellipsoid parameters
		private static EllipsoidMap mEllipsoidMap = new EllipsoidMap();

		private static double mConversionElev = 0;

	} // End class
} // End WelvaZo.Core

/*
 * Wraps a Lambert conformal conic projection built on the DotSpatial reprojection library.
 * Parameters live in the inherited mProjParams array in packed DMS form: standard parallels at
 * indices 2 and 3, scale factor at 8. Every setter marks the inherited mDirty flag. When the flag
 * is set, the projection methods rebuild mProjInfo from a proj4 string through SetupProj under the
 * critical section. They then reproject one point between WGS 84 geographic coordinates and the
 * projected plane, converting between meters and the projection's unit, while the attribute
 * accessors translate between decimal degrees and the packed form.
 */
using System;
using System.Globalization;

namespace WelvaZo.Core
{
public class LambertConformalConicProjection
    : ConicProjection
{
    /// <summary>
    /// Cached DotSpatial projection built by SetupProj from the current parameters. It is null
    /// until the first projection call and is rebuilt whenever mDirty is set.
    /// </summary>
    protected DotSpatial.Projections.ProjectionInfo mProjInfo;


    public LambertConformalConicProjection()
    {
        mDirty = true;
        mProjInfo = null;


        SetDefaults();
    }

    /// <summary>
    /// Angular arguments are stored as given and later read through PackedDMSToDouble, so they must
    /// already be in packed DMS form. The base receives the axes, meridian, origin and false
    /// offsets, and this class stores the scale factor and the two parallels.
    /// </summary>
    public LambertConformalConicProjection(double aFirstStandardParallel,
                      double aSecondStandardParallel,
                      double aSemiMajorAxis,
                      double aSemiMinorAxis,
                      double aCentralMeridian,
                      double aOriginLatitude,
                      double aScaleFactor,
                      double aFalseEasting,
                      double aFalseNorthing,
                      Datum aDatum,
                      Unit aUnit)
        : base(aSemiMajorAxis, aSemiMinorAxis, aCentralMeridian, aOriginLatitude, aFalseEasting, aFalseNorthing, aDatum, aUnit)
    {
        SetCentralMeridianScaleFactor(aScaleFactor);
        SetFirstStandardParallel(aFirstStandardParallel);
        SetSecondStandardParallel(aSecondStandardParallel);
    }

    /// <summary>
    /// Resetting mDirty and mProjInfo makes the copy build its own DotSpatial projection on first
    /// use instead of holding the source's.
    /// </summary>
    public LambertConformalConicProjection(LambertConformalConicProjection aProj)
        : base(aProj)
    {
        mDirty = true;
        mProjInfo = null;

        SetCentralMeridianScaleFactor(aProj.GetCentralMeridianScaleFactor());
        SetFirstStandardParallel(aProj.GetFirstStandardParallel());
        SetSecondStandardParallel(aProj.GetSecondStandardParallel());
    }

    public double GetCentralMeridianScaleFactor()
    {
        return mProjParams[8];
    }

    public double GetFirstStandardParallel()
    {
        return mProjParams[2];
    }

    public double GetSecondStandardParallel()
    {
        return mProjParams[3];
    }


    /// <summary>
    /// Each setter stores the raw value and sets mDirty so the next projection call rebuilds
    /// mProjInfo. The parallels and scale factor are taken as stored, with no packed DMS conversion
    /// here.
    /// </summary>
    public virtual void SetCentralMeridianScaleFactor(double aScaleFactor)
    {
        mProjParams[8] = aScaleFactor;
        mDirty = true;
    }

    public virtual void SetFirstStandardParallel(double aFirstStandardParallel)
    {
        mProjParams[2] = aFirstStandardParallel;
        mDirty = true;
    }

    public virtual void SetSecondStandardParallel(double aSecondStandardParallel)
    {
        mProjParams[3] = aSecondStandardParallel;
        mDirty = true;
    }

    /// <summary>
    /// Two LAMCC projections match when their scale factors agree within 1e-07, their standard
    /// parallels agree (in either order when they differ) and the base comparison passes. An SPCS
    /// projection is left to decide through its own Equals, and any other system never matches.
    /// </summary>
    public override bool Equals(Projection aProj)
    {
        if (GetProjectionSystem() == aProj.GetProjectionSystem())
        {
            LambertConformalConicProjection lProj = aProj as LambertConformalConicProjection;
            if (null == lProj)
            {
                return false;
            }

            if (!AreValuesClose(GetCentralMeridianScaleFactor(), lProj.GetCentralMeridianScaleFactor(), 1e-07, false))
                return false;


            // With equal parallels the test is exact: the other projection must also have equal
            // parallels, and its first parallel must equal ours exactly.
            if (GetFirstStandardParallel() == GetSecondStandardParallel())
            {
                // if the standard parallels are the same, the projection is a SELVOVAN-style SPCS and
                // the values will have three decimals (in D.MMSS ddd format)
                if (/* Check Second Standard Parallel */  lProj.GetFirstStandardParallel() != lProj.GetSecondStandardParallel() ||
                    /* and match the first parellel     */ lProj.GetFirstStandardParallel() != this.GetFirstStandardParallel())
                    return false;

                return base.Equals(lProj);
            }
            else
            {
                // in some cases, the order of the two standard parallels might be reverse
                // so, just to be safe, we check both possibilities
                if (AreValuesClose(GetFirstStandardParallel(), lProj.GetFirstStandardParallel(), 1e-05, true) == true &&
                     AreValuesClose(GetSecondStandardParallel(), lProj.GetSecondStandardParallel(), 1e-05, true) == true)
                    return base.Equals(lProj);

                // This second pass accepts swapped parallels, for example ours of 33 and 45
                // against the other's 45 and 33, with each pair within 1e-05.
                if (AreValuesClose(GetFirstStandardParallel(), lProj.GetSecondStandardParallel(), 1e-05, true) == true &&
                     AreValuesClose(GetSecondStandardParallel(), lProj.GetFirstStandardParallel(), 1e-05, true) == true)
                    return base.Equals(lProj);
            }
            return false;
        }
        else if (ProjSys.SPCS == aProj.GetProjectionSystem())
        {
            // let the SPCS equals() do its magic
            return aProj.Equals(this);
        }
        else
        {
            return false;
        }
    }

    public override Projection Clone()
    {
        return new LambertConformalConicProjection(this);
    }

    public override ProjSys GetProjectionSystem()
    {
        return ProjSys.LAMCC;
    }

    /// <summary>
    /// Angles are converted from packed DMS to decimal degrees and formatted with the invariant
    /// culture, so the WKT always uses a period as the decimal separator.
    /// </summary>
    public override string GetWktString()
    {
        exc.Assert(Datum.WGS_84 == this.GetDatum());
        exc.Assert(Unit.METERS == this.GetUnit());

        return String.Format(CultureInfo.InvariantCulture, "PROJCS[\"Lambert_Conformal_Conic\",GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS84\",SPHEROID[\"WGS84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"Degree\",0.017453292519943295]],PROJECTION[\"Lambert_Conformal_Conic\"],PARAMETER[\"scale_factor\",{0}],PARAMETER[\"standard_parallel_1\",{1}],PARAMETER[\"standard_parallel_2\",{2}],PARAMETER[\"central_meridian\",{3}],PARAMETER[\"latitude_of_origin\",{4}],PARAMETER[\"false_easting\",{5}],PARAMETER[\"false_northing\",{6}],UNIT[\"Meter\",1]]",
                                GetCentralMeridianScaleFactor(),
                                PackedDMSToDouble(GetFirstStandardParallel()),
                                PackedDMSToDouble(GetSecondStandardParallel()),
                                PackedDMSToDouble(GetCentralMeridian()),
                                PackedDMSToDouble(GetOriginLatitude()),
                                GetFalseEasting(),
                                GetFalseNorthing());
    }

    /// <summary>
    /// Expects WGS 84 longitude in aX and latitude in aY. On success they are replaced by projected
    /// easting and northing in this projection's unit.
    /// </summary>
    public override bool ProjectPointFromLatLon(ref double aX, ref double aY)
    {
        // make sure the projection info has been set up
        lock (GetCriticalSection())
        {
            // The dirty check and rebuild sit inside the lock so two callers cannot run SetupProj
            // at once. A null mProjInfo after rebuilding makes the call fail.
            if (mDirty)
            {
                SetupProj();
                if (null == mProjInfo)
                    return false;
            }
        }

        // do the projection
        ProjectPoint(ref aX, ref aY, DotSpatial.Projections.KnownCoordinateSystems.Geographic.World.WGS1984, mProjInfo);

        // make sure we have a valid number
        if (double.IsInfinity(aX) || double.IsInfinity(aY) ||
            double.IsNaN(aX) || double.IsNaN(aY))
            return false;

        // and convert the result to the correct coordinate system
        ProjectionUtils.ConvertValue(ref aX, Unit.METERS, GetUnit());
        ProjectionUtils.ConvertValue(ref aY, Unit.METERS, GetUnit());

        return true;
    }

    /// <summary>
    /// Inverse path: aX and aY are taken in this projection's unit, converted to meters and
    /// reprojected to WGS 84. The result is then checked, wrapped, and finally converted from
    /// degrees to the geographic unit from GetGeoUnit.
    /// </summary>
    public override bool ProjectPointToLatLon(ref double aX, ref double aY)
    {
        // make sure the projection info has been set up
        lock (GetCriticalSection())
        {
            if (mDirty)
            {
                SetupProj();
                if (null == mProjInfo)
                    return false;
            }
        }

        
        // convert our unit to meters if necessary
        ProjectionUtils.ConvertValue(ref aX, GetUnit(), Unit.METERS);
        ProjectionUtils.ConvertValue(ref aY, GetUnit(), Unit.METERS);
                
        // do the projection
        mProjInfo.Over = true;
        // Over is raised only around this call and cleared right after, so the forward path still
        // sees it off.
        ProjectPoint(ref aX, ref aY, mProjInfo, DotSpatial.Projections.KnownCoordinateSystems.Geographic.World.WGS1984);
        mProjInfo.Over = false;

        // make sure we have a valid number and that the longitude is in range
        if (double.IsInfinity(aX) || double.IsInfinity(aY) ||
            double.IsNaN(aX) || double.IsNaN(aY))
            return false;
		
        // make sure we have a valid longitude
        double lMaxLon = Projection.PackedDMSToDouble(GetCentralMeridian());
        // The accepted longitude window is 180 degrees either side of the central meridian.
        // Results up to 0.1 degrees beyond an edge are snapped onto it, and anything farther
        // fails.
        double lMinLon = lMaxLon - 180.0;
        lMaxLon += 180.0;

        if (aX < lMinLon)
        {
            if (aX > lMinLon - 0.1)
                aX = lMinLon;
            else
                return false;
        }
        else if (aX > lMaxLon)
        {
            if (aX < lMaxLon + 0.1)
                aX = lMaxLon;
            else
                return false;
        }

        // Folds the window back into -180..180. With a central meridian of -100 degrees the window
        // is -280..80, so a result of -190 becomes 170 and a snapped -280 becomes 80.
        if (aX > 180.0)
            aX -= 360.0;
        else if (aX < -180.0)
            aX += 360.0;


        // now convert our geographic coordinates to preferred unit type
        ProjectionUtils.ConvertValue(ref aX, Unit.ARC_DEGREES, this.GetGeoUnit());
        ProjectionUtils.ConvertValue(ref aY, Unit.ARC_DEGREES, this.GetGeoUnit());

        return true;
    }

    /// <summary>
    /// Beyond the base check, latitude must stay between limits derived from the parallels. With
    /// parallels of 33 and 45 degrees, limit1 = (90-45)/20 = 2.25 gives a maximum of 90-5.0625 =
    /// 84.9375, and limit2 = (33+90)/20 = 6.15 gives a minimum of -90+37.8225 = -52.1775.
    /// </summary>
    public override bool CheckCoordinateRange(double aLatitude, // value to be checked
                                       double aLongitude)
    {
        // first do the base class check to make sure the values are valid
        if (!base.CheckCoordinateRange(aLatitude, aLongitude))
            return false;

        // then do our projection specific check to see if we are inside the distortion bounds
        double lLatitudeLimit1 = (90.0 - Projection.PackedDMSToDouble(GetSecondStandardParallel())) / 20.0;
        double lLatitudeLimit2 = (Projection.PackedDMSToDouble(GetFirstStandardParallel()) + 90.0) / 20.0;

        double lMaxLatitude = 90.0 - (lLatitudeLimit1 * lLatitudeLimit1);
        double lMinLatitude = -90.0 + (lLatitudeLimit2 * lLatitudeLimit2);

        if (aLatitude > lMaxLatitude ||
            aLatitude < lMinLatitude)
            return false;
        else
            return true;

    }

    /// <summary>
    /// Parallels are returned in decimal degrees and the scale factor as stored. Other attributes
    /// go to the base class.
    /// </summary>
    public override bool GetAttributeValue(ProjAttr aAttr, // which attribute
                                    ref double aVal)  // returned value
    {
        switch (aAttr)
        {
            case ProjAttr.FIRST_STANDARD_PARALLEL:
                aVal = PackedDMSToDouble(GetFirstStandardParallel());
                return true;
            case ProjAttr.SECOND_STANDARD_PARALLEL:
                aVal = PackedDMSToDouble(GetSecondStandardParallel());
                return true;
            case ProjAttr.CENTRAL_MERIDIAN_SCALE_FACTOR:
                aVal = GetCentralMeridianScaleFactor();
                return true;
            default:
                return base.GetAttributeValue(aAttr, ref aVal);
        }
    }


    /// <summary>
    /// Incoming parallels are decimal degrees and are packed before storing, so attribute callers
    /// work in decimal degrees while storage stays packed.
    /// </summary>
    public override bool SetAttributeValue(ProjAttr aAttr, // which attribute
                                    double aVal)    // new value for attribute
    {
        switch (aAttr)
        {
            case ProjAttr.FIRST_STANDARD_PARALLEL:
                SetFirstStandardParallel(DoubleToPackedDMS(aVal));
                return true;
            case ProjAttr.SECOND_STANDARD_PARALLEL:
                SetSecondStandardParallel(DoubleToPackedDMS(aVal));
                return true;
            case ProjAttr.CENTRAL_MERIDIAN_SCALE_FACTOR:
                SetCentralMeridianScaleFactor(aVal);
                return true;
            default:
                return base.SetAttributeValue(aAttr, aVal);
        }
    }



    /// <summary>
    /// Builds a proj4 lcc definition from the parallels, central meridian and origin latitude in
    /// decimal degrees plus the false easting and northing. Each value is written with ten decimals
    /// in the invariant culture, and mDirty is cleared at the end; callers hold the critical
    /// section.
    /// </summary>
    protected virtual void SetupProj()
    {
        String szParams;

        szParams = "+proj=lcc";
        szParams += String.Format(CultureInfo.InvariantCulture, " +lat_1={0:0.0000000000}", PackedDMSToDouble(GetFirstStandardParallel()));
        szParams += String.Format(CultureInfo.InvariantCulture, " +lat_2={0:0.0000000000}", PackedDMSToDouble(GetSecondStandardParallel()));
        szParams += String.Format(CultureInfo.InvariantCulture, " +lon_0={0:0.0000000000}", PackedDMSToDouble(GetCentralMeridian()));
        szParams += String.Format(CultureInfo.InvariantCulture, " +lat_0={0:0.0000000000}", PackedDMSToDouble(GetOriginLatitude()));
        szParams += String.Format(CultureInfo.InvariantCulture, " +x_0={0:0.0000000000}", GetFalseEasting());
        szParams += String.Format(CultureInfo.InvariantCulture, " +y_0={0:0.0000000000}", GetFalseNorthing());

        szParams += " +no_defs";


        mProjInfo = DotSpatial.Projections.ProjectionInfo.FromProj4String(szParams);

        mDirty = false;

    }

    /// <summary>
    /// Reprojects one point in place: x holds the single x/y pair, z holds a zero height, and
    /// ReprojectPoints is asked for one point starting at index 0.
    /// </summary>
    private static void ProjectPoint(ref double aX, ref double aY,
                                     DotSpatial.Projections.ProjectionInfo aSrc, DotSpatial.Projections.ProjectionInfo aDst)
    {
        double[] x = new double[2];
        double[] z = new double[1];

        x[0] = aX;
        x[1] = aY;
        z[0] = 0.0;

        DotSpatial.Projections.Reproject.ReprojectPoints(x, z,
                                    aSrc, aDst,
                                    0, 1);

        aX = x[0];
        aY = x[1];
    }
}
}

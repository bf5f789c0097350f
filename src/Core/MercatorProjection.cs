/*
 * Implements a Mercator projection through the DotSpatial reprojection library, keeping its own
 * fifteen-slot parameter array and dirty flag. Setters and SetDatum mark the state dirty. The
 * first projection call after a change rebuilds mProjInfo under the critical section from a proj4
 * string that also carries the datum's spheroid axes. Points then go between WGS 84 geographic
 * coordinates and the projected plane with unit conversion to and from meters, and both the range
 * check and box clamping limit latitude to plus or minus 86 degrees.
 */
using System;
using System.Globalization;

namespace WelvaZo.Core
{
public class MercatorProjection
    : Projection
{

    /// <summary>
    /// Set by every parameter setter and by a datum change, and cleared only by SetupProj.
    /// </summary>
    protected bool mDirty;
    protected DotSpatial.Projections.ProjectionInfo mProjInfo;

    /// <summary>
    /// Indexed slots: 2 scale factor, 4 central meridian, 5 origin latitude, 6 false easting, 7
    /// false northing. Angles are held in packed DMS form.
    /// </summary>
    protected double[] mProjParams;

    public MercatorProjection()
        : base(Datum.WGS_84, Unit.METERS)
    {
        mDirty = true;
        mProjInfo = null;
        mProjParams = new double[15];


        SetDefaults();
    }

    /// <summary>
    /// The scale factor is fixed at 1.0 here, which makes SetupProj emit +lat_ts from the origin
    /// latitude rather than +k. Angular arguments must already be in packed DMS form.
    /// </summary>
    public MercatorProjection(double aCentralMeridian,
                       double aOriginLatitude,
                       double aFalseEasting,
                       double aFalseNorthing,
                       Datum aDatum,
                       Unit aUnit)
        : base(aDatum, aUnit)
    {
        mDirty = true;
        mProjInfo = null;
        mProjParams = new double[15];

        SetCentralMeridian(aCentralMeridian);
        SetCentralMeridianScaleFactor(1.0);
        SetOriginLatitude(aOriginLatitude);
        SetFalseEasting(aFalseEasting);
        SetFalseNorthing(aFalseNorthing);
    }

    /// <summary>
    /// Each copy gets a new parameter array and no cached projection, so changing the copy never
    /// touches the source's state.
    /// </summary>
    public MercatorProjection(MercatorProjection aProj)
        : base(aProj)
    {
        mDirty = true;
        mProjInfo = null;
        mProjParams = new double[15];

        
        SetCentralMeridian(aProj.GetCentralMeridian());
        SetCentralMeridianScaleFactor(aProj.GetCentralMeridianScaleFactor());
        SetOriginLatitude(aProj.GetOriginLatitude());
        SetFalseEasting(aProj.GetFalseEasting());
        SetFalseNorthing(aProj.GetFalseNorthing());
    }

    public double GetCentralMeridian()
    {
        return mProjParams[4];
    }

    public double GetCentralMeridianScaleFactor()
    {
        return mProjParams[2];
    }

    public double GetOriginLatitude()
    {
        return mProjParams[5];
    }

    public double GetFalseEasting()
    {
        return mProjParams[6];
    }

    public double GetFalseNorthing()
    {
        return mProjParams[7];
    }


    /// <summary>
    /// Stores the value unconverted and marks the projection dirty; each setter below does the
    /// same.
    /// </summary>
    public virtual void SetCentralMeridian(double aCentralMeridian)
    {
        mProjParams[4] = aCentralMeridian;
        mDirty = true;
    }

    public virtual void SetCentralMeridianScaleFactor(double aScaleFactor)
    {
        mProjParams[2] = aScaleFactor;
        mDirty = true;
    }

    public virtual void SetOriginLatitude(double aOriginLatitude)
    {
        mProjParams[5] = aOriginLatitude;
        mDirty = true;
    }

    public virtual void SetFalseEasting(double aFalseEasting)
    {
        mProjParams[6] = aFalseEasting;
        mDirty = true;
    }

    public virtual void SetFalseNorthing(double aFalseNorthing)
    {
        mProjParams[7] = aFalseNorthing;
        mDirty = true;
    }


    /// <summary>
    /// The central meridian and origin latitude are compared within 1e-05 with the last argument
    /// true. The scale factor is compared within 1e-07, and the false easting and northing within
    /// 0.1, all with it false. Any mismatch, or a projection that is not a MercatorProjection,
    /// returns false.
    /// </summary>
    public override bool Equals(Projection aProj)
    {
        // can we convert it to a mercator projection
        MercatorProjection lMerc = aProj as MercatorProjection;
        if (null == lMerc)
            return false;

        // do they have the same central meridian 
        if (!AreValuesClose(GetCentralMeridian(), lMerc.GetCentralMeridian(), 1e-05, true))
            return false;

        // do they have the same central meridian scale factor
        if (!AreValuesClose(GetCentralMeridianScaleFactor(), lMerc.GetCentralMeridianScaleFactor(), 1e-07, false))
            return false;

        // do they have the same false easting
        if (!AreValuesClose(GetFalseEasting(), lMerc.GetFalseEasting(), 0.1, false))
            return false;


        // do they have the same false northing
        if (!AreValuesClose(GetFalseNorthing(), lMerc.GetFalseNorthing(), 0.1, false))
            return false;


        // do they have the same origin latitude
        if (!AreValuesClose(GetOriginLatitude(), lMerc.GetOriginLatitude(), 1e-05, true))
            return false;

        // yes, do a base class comparison (check the datum and unit type)
        return base.Equals(lMerc);
    }

    public override Projection Clone()
    {
        return new MercatorProjection(this);
    }

    public override ProjSys GetProjectionSystem()
    {
        return ProjSys.MERCAT;
    }

    /// <summary>
    /// Asserts WGS 84 and meters because the WKT text hard-codes both. Angles go out in decimal
    /// degrees formatted with the invariant culture.
    /// </summary>
    public override string GetWktString()
    {
        exc.Assert(Datum.WGS_84 == this.GetDatum());
        exc.Assert(Unit.METERS == this.GetUnit());

        return String.Format(CultureInfo.InvariantCulture, "PROJCS[\"WGS_84_World_Mercator\",GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS84\",SPHEROID[\"WGS84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"Degree\",0.017453292519943295]],PROJECTION[\"Mercator\"],PARAMETER[\"central_meridian\",{0}],PARAMETER[\"latitude_of_origin\",{1}],PARAMETER[\"false_easting\",{2}],PARAMETER[\"false_northing\",{3}],PARAMETER[\"standard_parallel_1\",0],UNIT[\"Meter\",1]]",
                                PackedDMSToDouble(GetCentralMeridian()),
                                PackedDMSToDouble(GetOriginLatitude()),
                                GetFalseEasting(),
                                GetFalseNorthing());
    }

    /// <summary>
    /// True for this class. A subclass that reports a system other than MERCAT gets false unless it
    /// overrides this.
    /// </summary>
    public override bool IsDistortedProjection()
    {
        return (ProjSys.MERCAT == GetProjectionSystem());
    }

    /// <summary>
    /// Forward path: WGS 84 longitude and latitude go in, and projected coordinates in this
    /// projection's unit come out. Infinite or NaN results fail before any conversion.
    /// </summary>
    public override bool ProjectPointFromLatLon(ref double aX, ref double aY)
    {
        // make sure the projection info has been set up
        lock (GetCriticalSection())
        {
            // Checking and rebuilding inside the lock stops two callers from running SetupProj
            // together. If the rebuild leaves mProjInfo null, the call fails.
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
        lock (GetCriticalSection())
        {
            // The Over flag belongs to the instance's shared mProjInfo, so it is raised and
            // cleared inside the lock around the single inverse reprojection.
            mProjInfo.Over = true;
            ProjectPoint(ref aX, ref aY, mProjInfo, DotSpatial.Projections.KnownCoordinateSystems.Geographic.World.WGS1984);
            mProjInfo.Over = false;
        }

        // make sure we have a valid number and that the longitude is in range
        if (double.IsInfinity(aX) || double.IsInfinity(aY) ||
            double.IsNaN(aX) || double.IsNaN(aY))
            return false;
		
		// make sure we have a valid longitude
        double lMaxLon = Projection.PackedDMSToDouble(GetCentralMeridian());
        // Longitude must lie within 180 degrees of the central meridian. Up to 0.1 degrees past an
        // edge is snapped onto that edge, and farther fails. With a meridian converting to 0,
        // -180.05 becomes -180 and -180.2 fails.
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

        // Shifts results outside -180..180 by one turn. For example, a central meridian of 120
        // gives a window of -60..300, and 250 becomes -110.
        if (aX > 180.0)
            aX -= 360.0;
        else if (aX < -180.0)
            aX += 360.0;


        // now convert our geographic coordinates to preferred unit type
        ProjectionUtils.ConvertValue(ref aX, Unit.ARC_DEGREES, this.GetGeoUnit());
        ProjectionUtils.ConvertValue(ref aY, Unit.ARC_DEGREES, this.GetGeoUnit());

        return true;
    }


    public override bool AreProjectionsThreadSafe()
    {
        return true;
    }

    /// <summary>
    /// Accepts latitudes from -86 to 86 inclusive after the base check; longitude is left to the
    /// base class.
    /// </summary>
    public override bool CheckCoordinateRange(double aLatitude, // value to be checked
                                              double aLongitude)
    {
        // first do the base class check to make sure the values are valid
        if (!base.CheckCoordinateRange(aLatitude, aLongitude))
            return false;

        // now do our projection specific check
        if (aLatitude >= -86.0 &&
            aLatitude <= 86.0)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Only the south and north edges are clamped into -86..86, matching CheckCoordinateRange. West
    /// and east come back unchanged.
    /// </summary>
    public override void ClampLatLonBox(ref double aWest, // Returned clamped west edge
                                 ref double aSouth, // Returned clamped south edge
                                 ref double aEast,  // Returned clamped east edge
                                 ref double aNorth) // Returned clamped north edge
    {
        if (aSouth < -86.0)
            aSouth = -86.0;
        if (aSouth > 86.0)
            aSouth = 86.0;
        if (aNorth < -86.0)
            aNorth = -86.0;
        if (aNorth > 86.0)
            aNorth = 86.0;
    }

    /// <summary>
    /// A datum change alters the spheroid axes that SetupProj writes into the proj4 string, so it
    /// marks the projection dirty. Setting the same datum leaves the cache alone.
    /// </summary>
    public override void SetDatum(Datum aDatum)
    {
        if (aDatum != GetDatum())
        {
            base.SetDatum(aDatum);
            mDirty = true;
        }
    }


    /// <summary>
    /// Angles are returned in decimal degrees after unpacking. The scale factor and false offsets
    /// are returned as stored.
    /// </summary>
    public override bool GetAttributeValue(ProjAttr aAttr,
                                    ref double aVal)
    {
        switch (aAttr)
        {
            case ProjAttr.CENTRAL_MERIDIAN:
                aVal = PackedDMSToDouble(GetCentralMeridian());
                return true;
            case ProjAttr.CENTRAL_MERIDIAN_SCALE_FACTOR:
                aVal = GetCentralMeridianScaleFactor();
                return true;
            case ProjAttr.FALSE_EASTING:
                aVal = GetFalseEasting();
                return true;
            case ProjAttr.FALSE_NORTHING:
                aVal = GetFalseNorthing();
                return true;
            case ProjAttr.ORIGIN_LATITUDE:
                aVal = PackedDMSToDouble(GetOriginLatitude());
                return true;
            default:
                return base.GetAttributeValue(aAttr, ref aVal);
        }
    }

    /// <summary>
    /// Angles arrive in decimal degrees and are packed before storage. Going through the setters
    /// keeps their dirty marking.
    /// </summary>
    public override bool SetAttributeValue(ProjAttr aAttr,
                                           double aVal)
    {
        switch (aAttr)
        {
            case ProjAttr.CENTRAL_MERIDIAN:
                SetCentralMeridian(DoubleToPackedDMS(aVal));
                return true;
            case ProjAttr.CENTRAL_MERIDIAN_SCALE_FACTOR:
                SetCentralMeridianScaleFactor(aVal);
                return true;
            case ProjAttr.FALSE_EASTING:
                SetFalseEasting(aVal);
                return true;
            case ProjAttr.FALSE_NORTHING:
                SetFalseNorthing(aVal);
                return true;
            case ProjAttr.ORIGIN_LATITUDE:
                SetOriginLatitude(DoubleToPackedDMS(aVal));
                return true;
            default:
                return base.SetAttributeValue(aAttr, aVal);
        }
    }


    /// <summary>
    /// Looks up the datum's semi-major and semi-minor axes, written with three decimals, then
    /// chooses between +k and +lat_ts. A scale factor other than exactly 1.0 is written as +k,
    /// while 1.0 writes the origin latitude as the latitude of true scale. The central meridian and
    /// false offsets follow with ten decimals in the invariant culture, and mDirty is cleared last.
    /// </summary>
    protected virtual void SetupProj()
    {
        String szParams;
        double lSemiMajor = 0.0;
        double lSemiMinor = 0.0;
        double lInvFlattening = 0.0;
        double lSphere = 0.0;

        DatumConvertor.GetSpheroidInfo(GetDatum(),
                                       ref lSemiMajor,
                                       ref lSemiMinor,
                                       ref lInvFlattening,
                                       ref lSphere);

        szParams = "+proj=merc";
        szParams += String.Format(CultureInfo.InvariantCulture, " +a={0:0.000}", lSemiMajor);
        szParams += String.Format(CultureInfo.InvariantCulture, " +b={0:0.000}", lSemiMinor);

        if (1.0 != this.GetCentralMeridianScaleFactor())
            szParams += String.Format(CultureInfo.InvariantCulture, " +k={0:0.0000000000}", GetCentralMeridianScaleFactor());
        else
            szParams += String.Format(CultureInfo.InvariantCulture, " +lat_ts={0:0.0000000000}", PackedDMSToDouble(GetOriginLatitude()));

        szParams += String.Format(CultureInfo.InvariantCulture, " +lon_0={0:0.0000000000}", PackedDMSToDouble(GetCentralMeridian()));
        szParams += String.Format(CultureInfo.InvariantCulture, " +x_0={0:0.0000000000}", GetFalseEasting());
        szParams += String.Format(CultureInfo.InvariantCulture, " +y_0={0:0.0000000000}", GetFalseNorthing());

        szParams += " +no_defs";


        mProjInfo = DotSpatial.Projections.ProjectionInfo.FromProj4String(szParams);

        mDirty = false;

    }

    /// <summary>
    /// Reprojects a single point in place through one-element arrays, with a height of zero.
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

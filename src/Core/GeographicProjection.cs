/*
 * Treats WGS 84 latitude/longitude in degrees as its own coordinate space. Projecting to or from
 * lat/lon leaves the point unchanged when the datum is WGS 84 and the unit is arc degrees, and
 * fails otherwise. The only state beyond the base Projection is a central longitude, which the
 * copy constructor and Clone copy, Equals compares, and the attribute getter and setter expose.
 */
using System;

namespace WelvaZo.Core
{
public class GeographicProjection
    : Projection
{
    private double mCentralLongitude;

    public GeographicProjection()
        : base(Datum.WGS_84, Unit.ARC_DEGREES)
    {
        mCentralLongitude = 0;

        SetDefaults();
    }

    public GeographicProjection(Datum aDatum, Unit aUnit = Unit.ARC_DEGREES)
        : base(aDatum, aUnit)
    {
        mCentralLongitude = 0;
    }

    public GeographicProjection(GeographicProjection aProj)
    : base(aProj)
    {
        mCentralLongitude = aProj.mCentralLongitude;
    }

    /// <summary>
    /// Returns false for any projection that is not a GeographicProjection. It then requires the
    /// central longitudes to agree within 1e-08 before leaving datum and unit to the base
    /// comparison.
    /// </summary>
    public override bool Equals(Projection aProj)
    {
        GeographicProjection lGeo = aProj as GeographicProjection;
        if (null == lGeo)
            return false;

        if (!AreValuesClose(mCentralLongitude, lGeo.mCentralLongitude, 1e-08, false))
            return false;


        return base.Equals(lGeo);
    }

    public override Projection Clone()
    {
        return new GeographicProjection(this);
    }

    public override ProjSys GetProjectionSystem()
    {
        return ProjSys.GEO;
    }

    /// <summary>
    /// Returns a fixed WKT for WGS 84 in degrees. The asserts flag any other datum or unit, because
    /// the text would not describe it.
    /// </summary>
    public override string GetWktString()
    {
        exc.Assert(Datum.WGS_84 == this.GetDatum());
        exc.Assert(Unit.ARC_DEGREES == this.GetUnit());

        return "GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS84\",SPHEROID[\"WGS84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"Degree\",0.017453292519943295]]";
    }

    /// <summary>
    /// No arithmetic is done and aX and aY come back as given. Success only reports that the datum
    /// and unit are the ones the lat/lon space uses.
    /// </summary>
    public override bool ProjectPointFromLatLon(ref double aX, ref double aY)
    {
        if (Datum.WGS_84 != this.GetDatum() || Unit.ARC_DEGREES != this.GetUnit())
        {
            exc.Assert(false);
            return false;
        }

        return true;
    }

    public override bool ProjectPointToLatLon(ref double aX, ref double aY)
    {
        if (Datum.WGS_84 != this.GetDatum() || Unit.ARC_DEGREES != this.GetUnit())
        {
            exc.Assert(false);
            return false;
        }

        return true;
    }

    public override bool AreProjectionsThreadSafe()
    {
        return true;
    }

    public override bool GetAttributeValue(ProjAttr aAttr, // which attribute
                                    ref double aVal)  // returned value
    {
        if (ProjAttr.CENTRAL_LONGITUDE == aAttr)
        {
            aVal = mCentralLongitude;
            return true;
        }
        else
        {
            return base.GetAttributeValue(aAttr, ref aVal);
        }
    }

    public override bool SetAttributeValue(ProjAttr aAttr, // which attribute
                                           double aVal)    // new value for attribute
    {
        if (ProjAttr.CENTRAL_LONGITUDE == aAttr)
        {
            mCentralLongitude = aVal;
            return true;
        }
        else
        {
            return base.SetAttributeValue(aAttr, aVal);
        }
    }

}
}

/*
 * Configures a transverse Mercator projection on top of MercatorProjection's parameters and adds
 * the central meridian scale factor. The parameters reach DotSpatial in two text forms:
 * GetWktString emits an ESRI-style WKT string, and SetupProj builds a proj4 string that is parsed
 * into mProjInfo. CheckCoordinateRange narrows the base range check to a window around the central
 * meridian and the origin latitude. Angles are held in packed DMS and converted to decimal degrees
 * for both strings.
 */
using System;
using System.Globalization;
using DotSpatial.Projections;

namespace WelvaZo.Core;

public class TransverseMercatorProjection : MercatorProjection
{
	public TransverseMercatorProjection()
	{
		SetDefaults();
	}

	public TransverseMercatorProjection(double aScaleFactor, double aMajor, double aMinor,
										double aCentMer, double aOriginLat, double aFE, double aFN,
										Datum aDatum, Unit aUnit)
		: base(aCentMer, aOriginLat, aFE, aFN, aDatum, aUnit)
	{
		SetCentralMeridianScaleFactor(aScaleFactor);
	}

	public TransverseMercatorProjection(TransverseMercatorProjection aProj)
		: base(aProj)
	{
	}

	public override bool Equals(Projection aProj)
	{
		TransverseMercatorProjection lProj = aProj as TransverseMercatorProjection;
		if (lProj == null) return false;
		return base.Equals(lProj);
	}

	public override Projection Clone()
	{
		return new TransverseMercatorProjection(this);
	}

	public override ProjSys GetProjectionSystem()
	{
		return ProjSys.TM;
	}

	public override string GetWktString()
	{
		// The format string has the WGS84 datum and the meter unit written in; the asserts check
		// that the projection uses them, since only the five projection parameters are filled in.
		exc.Assert(GetDatum() == Datum.WGS_84);
		exc.Assert(GetUnit() == Unit.METERS);
		return String.Format(CultureInfo.InvariantCulture, "PROJCS[\"Transverse_Mercator\",GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS84\",SPHEROID[\"WGS84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"Degree\",0.017453292519943295]],PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"scale_factor\",{0}],PARAMETER[\"central_meridian\",{1}],PARAMETER[\"latitude_of_origin\",{2}],PARAMETER[\"false_easting\",{3}],PARAMETER[\"false_northing\",{4}],UNIT[\"Meter\",1]]",
						GetCentralMeridianScaleFactor(),
						Projection.PackedDMSToDouble(GetCentralMeridian()),
						Projection.PackedDMSToDouble(GetOriginLatitude()),
						GetFalseEasting(),
						GetFalseNorthing());
	}

	public override bool CheckCoordinateRange(double aLatitude, double aLongitude)
	{
		if (!base.CheckCoordinateRange(aLatitude, aLongitude)) return false;

		// Avoid a division by 0 error by limiting the latitude range to the 
		// range +/- 85 from the origin
		double lMin = PackedDMSToDouble(GetCentralMeridian()) - 90.0;
		double lMax = lMin + 180.0;
		double lLatMin = Projection.PackedDMSToDouble(GetOriginLatitude()) - 85.0;
		double lLatMax = Projection.PackedDMSToDouble(GetOriginLatitude()) + 85.0;
		if (lLatMin < -90.0)
		{
			lLatMin = -90.0;
		}
		else if (lLatMax > 90.0)
		{
			lLatMax = 90.0;
		}

		if (lMin < -180.0)
		{
			double lTemp = -180.0 - lMin;
			lMin += lTemp;
			lMax += lTemp;
			aLongitude += lTemp;
			if (aLongitude > 180.0) aLongitude -= 360.0;
		}
		else if (lMax > 180.0)
		{
			double lTemp = lMax - 180.0;
			lMin -= lTemp;
			lMax -= lTemp;
			aLongitude -= lTemp;
			if (aLongitude < -180) aLongitude += 360.0;
		}

		return aLongitude >= lMin && aLongitude <= lMax && aLatitude >= lLatMin && aLatitude <= lLatMax;
	}

	protected override void SetupProj()
	{
		// Invariant culture and ten fixed decimals give the same proj4 text under any locale;
		// datum and units are always written as WGS84 and meters, whatever GetDatum and GetUnit
		// return.
		String lStr = "+proj=tmerc";
		lStr += String.Format(CultureInfo.InvariantCulture, " +lat_0={0:0.0000000000}", Projection.PackedDMSToDouble(GetOriginLatitude()));
		lStr += String.Format(CultureInfo.InvariantCulture, " +lon_0={0:0.0000000000}", Projection.PackedDMSToDouble(GetCentralMeridian()));
		lStr += String.Format(CultureInfo.InvariantCulture, " +k={0:0.0000000000}", GetCentralMeridianScaleFactor());

		lStr += String.Format(CultureInfo.InvariantCulture, " +x_0={0:0.0000000000}", GetFalseEasting());
		lStr += String.Format(CultureInfo.InvariantCulture, " +y_0={0:0.0000000000}", GetFalseNorthing());

		lStr += " +ellps=WGS84 +datum=WGS84 +units=m";
		lStr += " +no_defs";

		mProjInfo = ProjectionInfo.FromProj4String(lStr);
		// Marks mProjInfo as current for the parameters just written.
		mDirty = false;
	}
}

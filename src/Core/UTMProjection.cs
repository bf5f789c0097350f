/*
 * Implements UTM on a signed zone number, where a negative zone means the southern hemisphere.
 * SetupProj turns the zone into a proj4 string and caches the parsed DotSpatial ProjectionInfo.
 * Every constructor and SetZone set mDirty, so the WKT and point-projection methods rebuild that
 * cache under the critical section before they use it. Points move between WGS84 geographic
 * degrees and UTM meters, with conversion to the configured linear and geographic units at the
 * edges. Static helpers pick a zone and band letter for a position and list every zone with a
 * readable name.
 */
using System;
using System.Text;
using DotSpatial.Projections;

namespace WelvaZo.Core;

public class UTMProjection : ZonedProjection
{
	private bool mDirty;
	private ProjectionInfo mProjInfo;

	public UTMProjection() : base(0, Datum.NAD83, Unit.METERS)
	{
		mDirty = true;
		mProjInfo = null;
		SetDefaults();
	}

	public UTMProjection(int aZone, Datum aDatum, Unit aUnit) : base(aZone, aDatum, aUnit)
	{
		mDirty = true;
		mProjInfo = null;
	}

	public UTMProjection(UTMProjection aProj) : base(aProj)
	{
		mDirty = true;
		mProjInfo = null;
	}

	public override void SetZone(int aZone)
	{
		// Zones beyond ±60 become 0, and mDirty makes the next WKT or projection call rebuild the
		// cached ProjectionInfo.
		if (aZone < -60 || aZone > 60) aZone = 0;
		base.SetZone(aZone);
		mDirty = true;
	}

	public override Projection GetBaseProjection()
	{
		// Base TM projection has same zone
		int lZone = GetZone();

		// Represent the zone number as a longitude.  Zone 1 is -177, each zone is 6 degrees.
		double lLon = 6 * Math.Abs(lZone) - 183.0;

		return new TransverseMercatorProjection(
			0.9996,
			0.0, 0.0,
			Projection.DoubleToPackedDMS(lLon), 0.0,
			500000.0,
			lZone < 0 ? 10000000.0 : 0.0,
			GetDatum(),
			GetUnit());
	}

	public override bool Equals(Projection aProj)
	{
		UTMProjection lProj = aProj as UTMProjection;
		if (lProj == null) return false;
		return base.Equals(lProj);
	}

	public override Projection Clone()
	{
		return new UTMProjection(this);
	}

	public override ProjSys GetProjectionSystem()
	{
		return ProjSys.UTM;
	}

	public override string GetWktString()
	{
		string lRetVal = "";
		lock (GetCriticalSection())
		{
			if (mDirty)
			{
				SetupProj();
			}
			if (mProjInfo != null)
			{
				lRetVal = mProjInfo.ToEsriString();
			}
		}
		return lRetVal;
	}

	public override bool ProjectPointFromLatLon(ref double aX, ref double aY)
	{
		lock (GetCriticalSection())
		{
			if (mDirty)
			{
				SetupProj();
				if (mProjInfo == null) return false;
			}
		}

		// The geographic side is WGS84 degrees, with aX as longitude and aY as latitude; infinite
		// or NaN meter results are reported as failure before unit conversion.
		UTMProjection.ProjectPoint(ref aX, ref aY,
							KnownCoordinateSystems.Geographic.World.WGS1984,
							mProjInfo);

		if (Double.IsInfinity(aX) || Double.IsInfinity(aY) ||
		  Double.IsNaN(aX) || Double.IsNaN(aY)) return false;

		ProjectionUtils.ConvertValue(ref aX, Unit.METERS, GetUnit());
		ProjectionUtils.ConvertValue(ref aY, Unit.METERS, GetUnit());
		return true;
	}

	public override bool ProjectPointToLatLon(ref double aX, ref double aY)
	{
		lock (GetCriticalSection())
		{
			if (mDirty)
			{
				SetupProj();
				if (mProjInfo == null) return false;
			}
		}

		// Reproject needs meters units to convert to degrees
		ProjectionUtils.ConvertValue(ref aX, GetUnit(), Unit.METERS);
		ProjectionUtils.ConvertValue(ref aY, GetUnit(), Unit.METERS);

		UTMProjection.ProjectPoint(ref aX, ref aY, 
							mProjInfo, 
							KnownCoordinateSystems.Geographic.World.WGS1984);

		if (Double.IsInfinity(aX) || Double.IsInfinity(aY) ||
		  Double.IsNaN(aX) || Double.IsNaN(aY)) return false;
		  
		ProjectionUtils.ConvertValue(ref aX, Unit.DEGREES, GetGeoUnit());
		ProjectionUtils.ConvertValue(ref aY, Unit.DEGREES, GetGeoUnit());
		return true;
	}

	public override bool CheckCoordinateRange(double aLatitude, double aLongitude)
	{
		if (!base.CheckCoordinateRange(aLatitude, aLongitude)) return false;

		// For the UTM zones check the whole possible range, not just the poles
		// The range for the zone is calculated based on its central meridian 
		// and a range of +/- 90 degrees
		int lZone = GetZone();
		if (lZone < 0) lZone = -lZone;
		// The central meridian of zone n is (n - 31) * 6 + 3, so zone 31 gives 3 and a window of
		// -87..93. For zone 1, the window -267..-87 is shifted by 87 to -180..0, and longitude 170
		// becomes 257, then -103, which is inside.
		double lMin = (lZone - 31) * 6.0 + 3.0 - 90.0;
		double lMax = lMin + 180.0;		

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
		if (aLongitude < lMin || aLongitude > lMax) return false;

		if (aLatitude < -80.0 || aLatitude > 84.0) return false;
		return true;
	}

	public override bool GetAttributeValue(ProjAttr aAttr, ref double aVal)
	{
		if (aAttr == ProjAttr.ZONE)
		{
			aVal = GetZone();
			return true;
		}
		else return base.GetAttributeValue(aAttr, ref aVal);
	}

	public override bool SetAttributeValue(ProjAttr aAttr, double aVal)
	{
		if (aAttr == ProjAttr.ZONE)
		{
			SetZone((int)aVal);
			return true;
		}
		else return base.SetAttributeValue(aAttr, aVal);
	}

	public static void GetZoneInfoList(ZonedProjection.ZoneInfoList aInfoList)
	{
		aInfoList.Clear();
		// Fills 120 entries, -60..-1 and then 1..60, skipping zone 0; clearing first keeps
		// repeated calls from piling up entries.
		for (int i = -60; i <= 60; ++i)
		{
			if (i == 0) continue;
			aInfoList.Add(new ZonedProjection.ZoneInfo(i, GetZoneName(i)));
		}
	}

	public static int GetZoneNumber(double aLat, double aLon)
	{
		// The zone is 31 + lon/6 truncated. Longitude 0 or 3 gives 31 and -180 gives 1, while 180
		// gives 61, which is outside 1..60 and returns 0.
		int lVal = (int)(31 + aLon / 6.0);
		if (lVal < 1 || lVal > 60) return 0;

		char lZoneLetter = UTMProjection.GetZoneLetter(aLat);
		// Handle Norway bounding zone issues
		if (lZoneLetter == 'V' && lVal == 31)
		{
			if (aLon >= 3.0)
			{
				// Longitude 3 or higher means in zone 32
				lVal = 32;
			}
		}
		else if (lZoneLetter == 'X')
		{
			// Bounding zones for Svalbard (X zones 31, 33, 35, & 37)
			switch (lVal)
			{
				case 32:
					if (aLon < 9) lVal = 31;
					else lVal = 33;
					break;
				case 34:
					if (aLon < 21) lVal = 33;
					else lVal = 35;
					break;
				case 36:
					if (aLon < 33) lVal = 35;
					else lVal = 37;
					break;
			}
		}
		
		// Southern latitudes get a negative zone, matching the sign convention SetupProj turns
		// into +south.
		if (aLat < 0) lVal = -lVal;
		return lVal;
	}

	public static char GetZoneLetter(double aLat)
	{
		if (aLat > 84.0 || aLat < -80.0) return ' ';

		char letter;
		if (aLat >= 80.0)
		{
			letter = 'X';
		}
		else
		{
			letter = (char)('A' + (ushort)(aLat / 8.0 + 12.0));
			if (letter > 'H')
			{
				++letter;
				if (letter > 'N') ++letter;
			}
		}

		if (letter > 'X' || letter < 'C') letter = ' ';

		return letter;
	}

	protected virtual void SetupProj()
	{
		string lStr = "+proj=utm";
		// Proj4 takes an unsigned zone plus +south, so the sign is split back out here.
		lStr += String.Format(" +zone={0}", Math.Abs(GetZone()));
		if (GetZone() < 0) lStr += " +south";

		lStr += " +ellps=WGS84 +datum=WGS84 +units=m";
		lStr += " +no_defs";

		mProjInfo = ProjectionInfo.FromProj4String(lStr);
		mDirty = false;
	}

	static private void ProjectPoint(ref double aX, ref double aY, ProjectionInfo aSrc,
								ProjectionInfo aDst)
	{
		// Reproject.ReprojectPoints works on arrays in place. The single point is copied into a
		// two-element xy array with zero height, converted as one point from index 0, and read
		// back.
		double[] lPoints = new double[2];
		double[] z = new double[1];
		lPoints[0] = aX;
		lPoints[1] = aY;
		z[0] = 0;

		Reproject.ReprojectPoints(lPoints, z, aSrc, aDst, 0, 1);
		aX = lPoints[0];
		aY = lPoints[1];
	}

	static private string GetZoneName(int aZone)
	{
		string lZoneName;
		if (aZone < 0)
		{
			lZoneName = Localization.GetString("core_south");
		}
		else
		{
			lZoneName = Localization.GetString("core_north");
		}
		// Zone n starts at -180 + (n - 1) * 6 and spans 6 degrees east. Zone 1 prints 180W - 174W,
		// zone 30 prints 6W - 0W, and zone 31 switches to the E form, 0E - 6E.
		int lStartDeg = -180 + (Math.Abs(aZone) - 1) * 6;
		int lEndDeg = lStartDeg + 6;
		string lStr;
		if (lStartDeg < 0)
		{
			lStr = String.Format("{0,3:##0} {1,3:##0}{2}W - {3,3:##0}{4}W - {5}",
					aZone, -lStartDeg, StringUtils.DegreeSymbol, -lEndDeg,
					StringUtils.DegreeSymbol, lZoneName);
		}
		else
		{
			lStr = String.Format("{0,3:##0} {1,3:##0}{2}E - {3,3:##0}{4}E - {5}",
					aZone, lStartDeg, StringUtils.DegreeSymbol, lEndDeg,
					StringUtils.DegreeSymbol, lZoneName);
		}
		return lStr;
	}
}

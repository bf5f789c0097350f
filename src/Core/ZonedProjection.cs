/*
 * Adds a zone number to Projection and dispatches zone queries by projection system. Zone lists
 * come from UTMProjection or, for state plane, from the NAD83 or NAD27 list chosen by the datum's
 * parent datum. GetZoneNumber handles only UTM, asserting and returning 0 for any other system.
 */
using DotSpatial.Projections;

namespace WelvaZo.Core;

public abstract class ZonedProjection : Projection
{
	public class ZoneInfo
	{
		public int mZone;
		public string mName;

		public ZoneInfo(int aZone, string aName)
		{
			mZone = aZone; mName = aName;
		}
	}

	public class ZoneInfoList : ListEx<ZoneInfo>
	{
		public ZoneInfoList() { }
		public ZoneInfoList(int aCapacity) : base(aCapacity) { }
		public int GetZoneIndex(int aZone)
		{
			for (int i = 0; i < Count; ++i)
			{
				// Returns the first matching position, or -1 when the zone is not listed.
				if (this[i].mZone == aZone) return i;
			}
			return -1;
		}
	}

	int mZone;

	public ZonedProjection(int aZone, Datum aDatum, Unit aUnit)
		: base(aDatum, aUnit)
	{
		mZone = aZone;
	}

	public ZonedProjection(ZonedProjection aProj)
		: base(aProj)
	{
		mZone = aProj.mZone;
	}

	public int GetZone()
	{
		return mZone;
	}

	public override bool Equals(Projection aProj)
	{
		ZonedProjection lProj = aProj as ZonedProjection;
		if (lProj == null) return false;
		// Zones are compared before the base parameters, so projections that differ only by zone
		// are unequal.
		if (mZone != lProj.mZone) return false;
		return base.Equals(lProj);
	}

	public virtual void SetZone(int aZone)
	{
		mZone = aZone;
	}

	public static void GetZoneInfoList(ProjSys aProjSys, Datum aDatum, ZoneInfoList aInfoList)
	{
		if (aProjSys == ProjSys.UTM)
		{
			UTMProjection.GetZoneInfoList(aInfoList);
		}
		else if (aProjSys == ProjSys.SPCS)
		{
			if (DatumConvertor.GetParentDatum(aDatum) == Datum.NAD83)
			{
				StatePlaneProjection.GetNAD83ZoneInfoList(aInfoList);
			}
			else
			{
				StatePlaneProjection.GetNAD27ZoneInfoList(aInfoList);
			}
		}
		else
		{
			exc.Assert(false);
			return;
		}
	}

	public static int GetZoneNumber(ProjSys aProjSys, Datum aDatum, double aLat, double aLon)
	{
		DatumConvertor.DatumParameters lParams = DatumConvertor.GetDatumParameters(aDatum);
		// Shifts the longitude by the datum's prime meridian before the zone lookup; a datum with
		// no parameters leaves the longitude unshifted.
		if (lParams != null) aLon += lParams.mPrimeMeridian;
		int lZone = 0;
		if (aProjSys == ProjSys.UTM)
		{
			lZone = UTMProjection.GetZoneNumber(aLat, aLon);
		}
		else
		{
			exc.Assert(false);
			return 0;
		}
		return lZone;
	}
}

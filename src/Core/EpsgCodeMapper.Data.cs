using System;
using System.Linq;

namespace WelvaZo.Core
{
	public static partial class EpsgCodeMapper
	{
		#region Data

		/// <summary>
		/// Fills the code tables. Projection rows are "code,projection,datum,unit[,ATTRIBUTE=value...]" in the
		/// PRJFile table names that AddStringToProjMap parses; the UTM zone runs are generated row by row.
		/// </summary>
		static EpsgCodeMapper()
		{
			string[] lFixedDefs =
			{
				"4326,GEOGRAPHIC,WGS84,DEGREES",
				"4269,GEOGRAPHIC,NAD83,DEGREES",
				"4267,GEOGRAPHIC,NAD27 CONUS,DEGREES",
				"3857,MERCATOR,GOOGLE,METERS",
				"3395,MERCATOR,WGS84,METERS",
			};
			// WGS84 UTM north 32601-32660 and south 32701-32760 (south zones negative), NAD83 UTM 26901-26923
			mEpsgProjDefs = lFixedDefs
				.Concat(Enumerable.Range(1, 60).Select(z => String.Format("{0},UTM,WGS84,METERS,ZONE={1}", 32600 + z, z)))
				.Concat(Enumerable.Range(1, 60).Select(z => String.Format("{0},UTM,WGS84,METERS,ZONE={1}", 32700 + z, -z)))
				.Concat(Enumerable.Range(1, 23).Select(z => String.Format("{0},UTM,NAD83,METERS,ZONE={1}", 26900 + z, z)))
				.ToArray();

			// geographic CS code, datum code, datum
			mGeoCSDatumMap = new GeoCSDatumMapItem[]
			{
				new GeoCSDatumMapItem(4326, 6326, Datum.WGS_84),
				new GeoCSDatumMapItem(4269, 6269, Datum.NAD83),
				new GeoCSDatumMapItem(4267, 6267, Datum.NAD27),
			};

			mEpsgLinearUnits = new EpsgLinearUnit[]
			{
				new EpsgLinearUnit(9001, Unit.METERS, ElevUnits.Meters),
				new EpsgLinearUnit(9002, Unit.FEET_INTL, ElevUnits.Feet),
				new EpsgLinearUnit(9003, Unit.FEET, ElevUnits.Feet),
			};

			// EPSG geographic 2D systems are latitude first; everything else is east/north
			mEpsgAxisOrder = new EpsgCodeAxisFlipped[]
			{
				new EpsgCodeAxisFlipped(4000, 4999, true),
			};
		}

		#endregion //Data
	}
}

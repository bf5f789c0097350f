/*
 * Checks the projection code against fixed coordinates: UTM and web Mercator forward and back, two
 * state plane zones, EPSG code lookups, PRJ and WKT round trips, and a datum shift with a
 * non-Greenwich prime meridian. The culture test reruns three of these under de-DE, so number
 * formatting and parsing are shown not to depend on the current culture.
 */
using System;
using System.Globalization;
using WelvaZo.Core;
using Xunit;

namespace WelvaZo.Tests
{
	public class ProjectionTests
	{
		[Fact]
		public void UtmAndWebMercatorReprojectAPointAndBack()
		{
			UTMProjection lUtm = new UTMProjection(10, Datum.WGS_84, Unit.METERS);
			double lX = -122.4194;
			double lY = 37.7749;
			// The point is passed as x = longitude and y = latitude by ref, and the projected
			// values overwrite it.
			Assert.True(lUtm.ProjectPointFromLatLon(ref lX, ref lY));
			Assert.Equal(551130.77, lX, 2);
			Assert.Equal(4180998.88, lY, 2);
			Assert.True(lUtm.ProjectPointToLatLon(ref lX, ref lY));
			// Projecting back must give the starting point again to 7 decimals.
			Assert.Equal(-122.4194, lX, 7);
			Assert.Equal(37.7749, lY, 7);

			MercatorProjection lWeb = new MercatorProjection();
			lWeb.SetDatum(Datum.GOOGLE_MAPS);
			lX = -122.4194;
			lY = 37.7749;
			Assert.True(lWeb.ProjectPointFromLatLon(ref lX, ref lY));
			Assert.Equal(-13627665.27, lX, 2);
			Assert.Equal(4547675.35, lY, 2);
			Assert.True(lWeb.ProjectPointToLatLon(ref lX, ref lY));
			// Only the latitude is checked after the Mercator return trip.
			Assert.Equal(37.7749, lY, 7);
		}

		[Fact]
		public void StatePlaneZonesProjectKnownPoints()
		{
			StatePlaneProjection lAlabama = new StatePlaneProjection(101, Datum.NAD83, Unit.METERS);
			// The zone code is given to the constructor and then set again with SetZone.
			lAlabama.SetZone(101);
			double lX = -85.5;
			double lY = 32.5;
			Assert.True(lAlabama.ProjectPointFromLatLon(ref lX, ref lY));
			Assert.Equal(231324.409, lX, 3);
			Assert.Equal(221796.388, lY, 3);

			StatePlaneProjection lOregon = new StatePlaneProjection(3601, Datum.NAD83, Unit.METERS);
			lOregon.SetZone(3601);
			lX = -122.5;
			lY = 45.5;
			Assert.True(lOregon.ProjectPointFromLatLon(ref lX, ref lY));
			Assert.Equal(2343713.7059, lX, 3);
			Assert.Equal(205658.8801, lY, 3);
		}

		// A phone set to a language that writes decimal commas projects the same points and writes the same WKT.
		[Fact]
		public void ProjectionsGiveTheSameResultsUnderADecimalCommaCulture()
		{
			CultureInfo lSaved = CultureInfo.CurrentCulture;
			try
			{
				// de-DE writes 0.5 as "0,5", so any culture-dependent formatting or parsing would
				// change the results.
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				UtmAndWebMercatorReprojectAPointAndBack();
				StatePlaneZonesProjectKnownPoints();
				PrjTextAndWktRoundTripAProjection();
			}
			finally
			{
				// The caller's culture is restored even if an assertion fails.
				CultureInfo.CurrentCulture = lSaved;
			}
		}

		[Fact]
		public void EpsgCodesRoundTripThroughProjections()
		{
			// Two UTM codes (zone 10 north and zone 33 south), WGS 84 geographic and web Mercator
			// each map to a projection that reports the same code back.
			foreach (uint lCode in new uint[] { 32610, 32733, 4326, 3857 })
			{
				Projection lProj = EpsgCodeMapper.GetProjFromEpsgCode(lCode);
				Assert.NotNull(lProj);
				Assert.Equal(lCode, lProj.GetEPSGCode());
			}
			UTMProjection lUtm = Assert.IsType<UTMProjection>(EpsgCodeMapper.GetProjFromEpsgCode(32610));
			Assert.Equal(10, lUtm.GetZone());
		}

		[Fact]
		public void PrjTextAndWktRoundTripAProjection()
		{
			UTMProjection lUtm = new UTMProjection(33, Datum.WGS_84, Unit.METERS);
			string lError = "";
			// The error text is passed by ref and stays empty on success.
			StringList lPrj = PRJFile.SaveProjectionToPRJStringList(lUtm, ref lError);
			Assert.Equal("", lError);
			Projection lRead = PRJFile.GetProjectionFromPRJString(string.Join("\n", lPrj));
			Assert.NotNull(lRead);
			Assert.True(lUtm.Equals(lRead));

			// A GeoPackage layer's WKT (read when it has no EPSG code) must keep the UTM scale factor
			Projection lFromWkt = Projection.GetProjectionFromWKT(lUtm.GetWktString());
			Assert.Equal(ProjSys.TM, lFromWkt.GetProjectionSystem());
			double lX = 15.5;
			double lY = 45.2;
			double lX2 = lX;
			double lY2 = lY;
			Assert.True(lUtm.ProjectPointFromLatLon(ref lX, ref lY));
			Assert.True(lFromWkt.ProjectPointFromLatLon(ref lX2, ref lY2));
			Assert.Equal(lX, lX2, 3);
			Assert.Equal(lY, lY2, 3);
			// Writing that projection to WKT again and reading it back gives an equal projection.
			Assert.True(lFromWkt.Equals(Projection.GetProjectionFromWKT(lFromWkt.GetWktString())));

			// Truncated WKT gives null rather than a projection.
			Assert.Null(Projection.GetProjectionFromWKT("PROJCS[\"bad\""));
		}

		[Fact]
		public void DatumConversionShiftsThePrimeMeridianBothWays()
		{
			double lLat = 41.9;
			double lLon = 0.0;
			// Monte Mario longitudes are counted from a meridian about 12.45 degrees east of
			// Greenwich, so 0 becomes that value. The latitude stays at 41.9 to 9 decimals.
			Assert.True(DatumConvertor.ConvertDatum(ref lLat, ref lLon, Datum.BESSEL_1841_MONTE_MARIO_IT, Datum.WGS_84));
			Assert.Equal(12.4518985, lLon, 7);
			Assert.Equal(41.9, lLat, 9);
			Assert.True(DatumConvertor.ConvertDatum(ref lLat, ref lLon, Datum.WGS_84, Datum.BESSEL_1841_MONTE_MARIO_IT));
			Assert.Equal(0.0, lLon, 7);
		}
	}
}

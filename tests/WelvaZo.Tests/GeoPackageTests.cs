using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using WelvaZo.Core;
using WelvaZo.Droid;
using Xunit;
using static WelvaZo.Tests.TestMaps;

namespace WelvaZo.Tests
{
	public class GeoPackageTests
	{
		// Made outside the app with plain SQL: wells (points), roads (lines) and fields (areas) in EPSG:4326, each with attributes.
		private static string MakeFeatures(string aDir)
		{
			string lFile = Path.Combine(aDir, "survey.gpkg");
			using (SqliteConnection lDb = new SqliteConnection("Data Source=" + lFile))
			{
				lDb.Open();
				Sql(lDb, "PRAGMA application_id=1196444487;" + GeoPackageTables);
				string[] lTypes = { "POINT", "LINESTRING", "POLYGON" };
				string[] lTables = { "wells", "roads", "fields" };
				for (int i = 0; i < 3; i++)
				{
					Sql(lDb, "CREATE TABLE " + lTables[i] + " (fid INTEGER PRIMARY KEY, geom BLOB, name TEXT, size REAL)");
					Sql(lDb, "INSERT INTO gpkg_contents VALUES (@p0, 'features', @p0, '', NULL, 10, 50, 10.01, 50.01, 4326)", lTables[i]);
					Sql(lDb, "INSERT INTO gpkg_geometry_columns VALUES (@p0, 'geom', @p1, 4326, 0, 0)", lTables[i], lTypes[i]);
				}
				Sql(lDb, "INSERT INTO wells (geom, name, size) VALUES (@p0, 'north well', 12.5)", Geometry(1, 10.002, 50.008));
				Sql(lDb, "INSERT INTO roads (geom, name, size) VALUES (@p0, 'farm road', 4)", Geometry(2, 10.0, 50.0, 10.005, 50.004, 10.01, 50.005));
				Sql(lDb, "INSERT INTO fields (geom, name, size) VALUES (@p0, 'barley', 3.75)", Geometry(3, 10.001, 50.001, 10.009, 50.001, 10.009, 50.006, 10.001, 50.001));
			}
			return lFile;
		}

		// The features, sorted, as text: kind, attributes and coordinates to 1e-7 degree.
		private static string Describe()
		{
			return string.Join("\n", Map.Instance.GetFeatures(true, true, true, false, false).Select(aFeature =>
			{
				string lXY = aFeature is FeaturePoint lPoint ? Xy(lPoint.GetPositionGlobal()) : string.Join(" ", ((FeaturePolyPoint)aFeature).GetPointsGlobal().Select(Xy));
				return aFeature.GetType().Name + " " + aFeature.GetAttributeValue("name") + " " + aFeature.GetAttributeValue("size") + " " + lXY;
			}).OrderBy(aText => aText));
		}

		private static string Xy(Point2Dd aP)
		{
			return System.FormattableString.Invariant($"{aP.X:0.0000000},{aP.Y:0.0000000}");
		}

		[Fact]
		public void PlainSqlGeoPackageOpensAndItsPointsLinesAndAreasComeBackFromTheAppsGeoPackageExport()
		{
			using (AppSession lApp = new AppSession())
			{
				Open(lApp, MakeFeatures(lApp.DataDir));
				string lBefore = Describe();
				Assert.Contains("FeaturePoint north well 12.5 10.0020000,50.0080000", lBefore);
				Assert.Contains("FeatureLine farm road 4 10.0000000,50.0000000 10.0050000,50.0040000 10.0100000,50.0050000", lBefore);
				Assert.Contains("FeatureArea barley 3.75 10.0010000,50.0010000 10.0090000,50.0010000 10.0090000,50.0060000", lBefore);

				// Save As, GeoPackage, the options view's choices as they are (areas, lines, points, split by layer), a name.
				lApp.Run("tap MainMenu", "item MainMenuListView 3", "item popup_options_list 1", "item DialogList 1", "tap DialogOK");
				string lOptions = lApp.Run("dump");
				Assert.Contains("row 9: \"Split by layer\" checked", lOptions);
				lApp.Run("tap geopackage_export_options_OK", "text TextEditValue copy", "tap OK");
				WaitFor(lApp, "Load the saved file?");
				string lCopy = Path.Combine(FileSysUtils.GetMapDirectory(), "copy.gpkg");
				Assert.True(File.Exists(lCopy));

				lApp.Run("tap button1");
				WaitFor(lApp, "copy.gpkg");
				Assert.Equal(lCopy, Map.Instance.GetCurrentFilename());
				Assert.Equal(lBefore, Describe());
				Assert.IsType<GeographicProjection>(Overlays().OfType<GeoPackageVectorOverlay>().First().GetNativeProjection());
			}
		}

		// Made outside the app with plain SQL: the tile table "scan" (EPSG:4326, lon 10..10.01, lat 50..50.01), one
		// 64 x 64 PNG tile in four coloured quarters: red north-west, green north-east, blue south-west, yellow south-east;
		// and the point tables "wells" and "posts" with a point each, in corners of the scan.
		private static readonly uint[] Quarters = { 0xFFE02020, 0xFF20C040, 0xFF2040E0, 0xFFE0E020 };

		private static string MakeScan(string aDir)
		{
			string lFile = Path.Combine(aDir, "scan.gpkg");
			using (SqliteConnection lDb = new SqliteConnection("Data Source=" + lFile))
			{
				lDb.Open();
				Sql(lDb, GeoPackageTables + ";" +
					"CREATE TABLE scan (id INTEGER PRIMARY KEY, zoom_level INTEGER, tile_column INTEGER, tile_row INTEGER, tile_data BLOB);" +
					"INSERT INTO gpkg_contents VALUES ('scan', 'tiles', 'scan', '', NULL, 10, 50, 10.01, 50.01, 4326);" +
					"INSERT INTO gpkg_tile_matrix_set VALUES ('scan', 4326, 10, 50, 10.01, 50.01);" +
					"INSERT INTO gpkg_tile_matrix VALUES ('scan', 0, 1, 1, 64, 64, 0.00015625, 0.00015625);");
				foreach (string lTable in new[] { "wells", "posts" })
				{
					Sql(lDb, "CREATE TABLE " + lTable + " (fid INTEGER PRIMARY KEY, geom BLOB, name TEXT)");
					Sql(lDb, "INSERT INTO gpkg_contents VALUES (@p0, 'features', @p0, '', NULL, 10, 50, 10.01, 50.01, 4326)", lTable);
					Sql(lDb, "INSERT INTO gpkg_geometry_columns VALUES (@p0, 'geom', 'POINT', 4326, 0, 0)", lTable);
					Sql(lDb, "INSERT INTO " + lTable + " (geom, name) VALUES (@p0, @p1)", Geometry(1, lTable == "wells" ? 10.001 : 10.009, 50.009), lTable);
				}
				Android.Graphics.Bitmap lTile = Android.Graphics.Bitmap.CreateBitmap(64, 64, Android.Graphics.Bitmap.Config.Argb8888);
				int[] lPixels = new int[64 * 64];
				for (int i = 0; i < lPixels.Length; i++)
				{
					lPixels[i] = unchecked((int)Quarters[(i / 64 >= 32 ? 2 : 0) + (i % 64 >= 32 ? 1 : 0)]);
				}
				lTile.SetPixels(lPixels, 0, 64, 0, 0, 64, 64);
				MemoryStream lPng = new MemoryStream();
				lTile.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, lPng);
				Sql(lDb, "INSERT INTO scan (zoom_level, tile_column, tile_row, tile_data) VALUES (0, 0, 0, @p0)", lPng.ToArray());
			}
			return lFile;
		}

		// Lon/lat spots 0.0003 degree (about two pixels of the scan) either side of the middle of the scan, one in each
		// quarter, and one just east of the scan.
		private static readonly double[] Spots = { 10.0047, 50.0053, 10.0053, 50.0053, 10.0047, 50.0047, 10.0053, 50.0047, 10.0103, 50.005 };

		// The colours (ARGB hex) at the spots: as the raster layer holds them (rows and columns), and as the map draws them.
		private static string[] ColoursAt(AppSession aApp, RasterOverlay aRaster)
		{
			Settle(aApp);
			string[] lColours = new string[Spots.Length];
			Rectangle2Dd lBounds = aRaster.GetNativeBoundingRect();
			for (int i = 0; i < Spots.Length; i += 2)
			{
				double lX = Spots[i], lY = Spots[i + 1];
				CoordinateTransforms.ProjectPoint(ref lX, ref lY, new GeographicProjection(Datum.WGS84), aRaster.GetNativeProjection());
				Color lColor = aRaster.GetRowColColor((int)((lBounds.Top - lY) / lBounds.Height() * aRaster.GetImageHeight()), (int)((lX - lBounds.Left) / lBounds.Width() * aRaster.GetImageWidth()));
				lColours[i] = $"{lColor.A:X2}{lColor.R:X2}{lColor.G:X2}{lColor.B:X2}";
				Point2Dd lOnMap = new Point2Dd(Spots[i], Spots[i + 1]);
				CoordinateTransforms.ProjectPoint(ref lOnMap, new GeographicProjection(Datum.WGS84), CoordinateTransforms.GlobalProjection);
				lOnMap = OnScreen(lOnMap);
				lColours[i + 1] = ShotPixel(aApp, (int)lOnMap.X, (int)lOnMap.Y);
			}
			return lColours;
		}

		[Fact]
		public void ARasterExportedAsTilesOpensAgainWithTheSamePixelsAtTheChosenLevelsAndSize()
		{
			using (AppSession lApp = new AppSession())
			{
				Open(lApp, MakeScan(lApp.DataDir));
				string[] lBefore = ColoursAt(lApp, Overlays().OfType<GeoPackageRasterOverlay>().Single());
				for (int i = 0; i < 4; i++)
				{
					Assert.Equal(Quarters[i].ToString("X8"), lBefore[2 * i]);
					Assert.Equal(Quarters[i].ToString("X8"), lBefore[2 * i + 1]);
				}

				// Save As, GeoPackage; tiles of 512 x 512 (the levels follow the size), PNG, table "sheet", levels 13 and 14.
				lApp.Run("tap MainMenu", "item MainMenuListView 3", "item popup_options_list 1", "item DialogList 1", "tap DialogOK",
					"item geopackage_export_options_listview 7", "item DialogList 1", "tap DialogOK",
					"item geopackage_export_options_listview 6", "item DialogList 1", "tap DialogOK",
					"item geopackage_export_options_listview 3", "text TextEditValue sheet", "tap OK",
					"item geopackage_export_options_listview 4", "item DialogList 11", "tap DialogOK",
					"item geopackage_export_options_listview 5", "text edit_value 2", "tap button_ok");
				Assert.Contains("row 4: \"Max zoom level\" \"Level 14 (4.8)\"", lApp.Run("dump"));

				// the vectors of both layers in one table needs a table name for each kind of feature exported
				lApp.Run("item geopackage_export_options_listview 16", "tap geopackage_export_options_OK");
				Assert.Contains("Specify a table name for the Area features.", lApp.Run("dump"));
				lApp.Run("tap button1", "item geopackage_export_options_listview 10", "item geopackage_export_options_listview 11",
					"item geopackage_export_options_listview 15", "text TextEditValue marks", "tap OK");
				lApp.Run("tap geopackage_export_options_OK", "text TextEditValue tiles", "tap OK");
				WaitFor(lApp, "Load the saved file?");
				lApp.Run("tap button1");
				WaitFor(lApp, "tiles.gpkg");

				// the reopened raster shows the same colours at the same places, in the layer and on the map
				Assert.Equal(lBefore, ColoursAt(lApp, Overlays().OfType<GeoPackageRasterOverlay>().Single()));

				using (SqliteConnection lDb = new SqliteConnection("Data Source=" + Map.Instance.GetCurrentFilename()))
				{
					lDb.Open();
					SqliteCommand lCmd = new SqliteCommand("SELECT group_concat(zoom_level || ':' || tile_width || 'x' || tile_height || ':' || matrix_width, ' ') FROM " +
						"(SELECT * FROM gpkg_tile_matrix WHERE table_name = 'sheet' ORDER BY zoom_level)", lDb);
					Assert.Equal("13:512x512:8192 14:512x512:16384", lCmd.ExecuteScalar());
					lCmd.CommandText = "SELECT group_concat(DISTINCT zoom_level) || ' ' || min(hex(substr(tile_data, 1, 4))) || ' ' || max(hex(substr(tile_data, 1, 4))) FROM sheet";
					Assert.Equal("13,14 89504E47 89504E47", lCmd.ExecuteScalar());
					lCmd.CommandText = "SELECT group_concat(table_name || ' ' || data_type, ', ') || ' ' || (SELECT count(*) FROM marks) FROM (SELECT * FROM gpkg_contents ORDER BY table_name)";
					Assert.Equal("marks features, sheet tiles 2", lCmd.ExecuteScalar());
				}
			}
		}

		[Fact]
		public void AFileThatIsNotAGeoPackageIsRefusedWithTheAppsMessage()
		{
			using (AppSession lApp = new AppSession())
			{
				string lFile = Path.Combine(lApp.DataDir, "notes.gpkg");
				File.WriteAllText(lFile, "these are field notes, not a database");
				Map.Instance.UnloadAll();
				lApp.Run("open " + lFile);
				Assert.Contains("Failed to load the map file.", WaitFor(lApp, "Failed to load"));
				Assert.False(Map.Instance.IsDataLoaded());
			}
		}
	}
}

using System;
using System.IO;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Bitmap = Android.Graphics.Bitmap;
using Microsoft.Data.Sqlite;
using WelvaZo.Core;
using WelvaZo.Droid;
using Xunit;

namespace WelvaZo.Tests
{
	public class MapTests
	{
		// A GeoPackage (EPSG:4326, lon 10..10.1, lat 50..50.1) with a point table "places" and a
		// one-tile raster table "photo", written by the test.
		private static string MakeMap(AppSession aApp)
		{
			string lFile = System.IO.Path.Combine(aApp.DataDir, "test.gpkg");
			using (SqliteConnection lDb = new SqliteConnection("Data Source=" + lFile + ";Pooling=False"))
			{
				lDb.Open();
				Sql(lDb, "CREATE TABLE gpkg_spatial_ref_sys (srs_name TEXT, srs_id INTEGER PRIMARY KEY, organization TEXT, organization_coordsys_id INTEGER, definition TEXT, description TEXT);" +
					"CREATE TABLE gpkg_contents (table_name TEXT PRIMARY KEY, data_type TEXT, identifier TEXT, description TEXT, last_change DATETIME, min_x DOUBLE, min_y DOUBLE, max_x DOUBLE, max_y DOUBLE, srs_id INTEGER);" +
					"CREATE TABLE gpkg_geometry_columns (table_name TEXT, column_name TEXT, geometry_type_name TEXT, srs_id INTEGER, z TINYINT, m TINYINT);" +
					"CREATE TABLE gpkg_tile_matrix_set (table_name TEXT PRIMARY KEY, srs_id INTEGER, min_x DOUBLE, min_y DOUBLE, max_x DOUBLE, max_y DOUBLE);" +
					"CREATE TABLE gpkg_tile_matrix (table_name TEXT, zoom_level INTEGER, matrix_width INTEGER, matrix_height INTEGER, tile_width INTEGER, tile_height INTEGER, pixel_x_size DOUBLE, pixel_y_size DOUBLE);" +
					"INSERT INTO gpkg_spatial_ref_sys VALUES ('WGS 84', 4326, 'EPSG', 4326, 'GEOGCS[\"WGS 84\"]', NULL);" +
					"CREATE TABLE places (fid INTEGER PRIMARY KEY, geom BLOB, name TEXT);" +
					"INSERT INTO gpkg_contents VALUES ('places', 'features', 'places', '', NULL, 10, 50, 10.1, 50.1, 4326);" +
					"INSERT INTO gpkg_geometry_columns VALUES ('places', 'geom', 'POINT', 4326, 0, 0);" +
					"CREATE TABLE photo (id INTEGER PRIMARY KEY, zoom_level INTEGER, tile_column INTEGER, tile_row INTEGER, tile_data BLOB);" +
					"INSERT INTO gpkg_contents VALUES ('photo', 'tiles', 'photo', '', NULL, 10, 50, 10.1, 50.1, 4326);" +
					"INSERT INTO gpkg_tile_matrix_set VALUES ('photo', 4326, 10, 50, 10.1, 50.1);" +
					"INSERT INTO gpkg_tile_matrix VALUES ('photo', 0, 1, 1, 64, 64, 0.0015625, 0.0015625);");
				for (int i = 1; i <= 3; ++i)
				{
					// GeoPackage header (little endian, no envelope) + WKB point
					MemoryStream lGeom = new MemoryStream();
					BinaryWriter lWriter = new BinaryWriter(lGeom);
					lWriter.Write(new byte[] { (byte)'G', (byte)'P', 0, 1 });
					lWriter.Write(4326);
					lWriter.Write((byte)1);
					lWriter.Write(1);
					lWriter.Write(10.0 + 0.025 * i);
					lWriter.Write(50.0 + 0.025 * i);
					Sql(lDb, "INSERT INTO places (geom, name) VALUES (@p0, @p1)", lGeom.ToArray(), "P" + i);
				}
				Bitmap lTile = Bitmap.CreateBitmap(64, 64, Bitmap.Config.Argb8888);
				int[] lPixels = new int[64 * 64];
				Array.Fill(lPixels, unchecked((int)0xFF2060C0));
				lTile.SetPixels(lPixels, 0, 64, 0, 0, 64, 64);
				MemoryStream lPng = new MemoryStream();
				lTile.Compress(Bitmap.CompressFormat.Png, 100, lPng);
				Sql(lDb, "INSERT INTO photo (zoom_level, tile_column, tile_row, tile_data) VALUES (0, 0, 0, @p0)", lPng.ToArray());
			}
			return lFile;
		}

		private static string Px(Bitmap aBitmap, int aX, int aY)
		{
			int[] lPx = new int[1];
			aBitmap.GetPixels(lPx, 0, 1, aX, aY, 1, 1);
			return lPx[0].ToString("X8");
		}

		private static void Sql(SqliteConnection aDb, string aSql, params object[] aValues)
		{
			using (SqliteCommand lCmd = aDb.CreateCommand())
			{
				lCmd.CommandText = aSql;
				for (int i = 0; i < aValues.Length; ++i)
				{
					lCmd.Parameters.AddWithValue("@p" + i, aValues[i]);
				}
				lCmd.ExecuteNonQuery();
			}
		}

		// The app with the test map opened and drawn.
		private static AppSession OpenMap()
		{
			AppSession lApp = new AppSession();
			lApp.Run("open " + MakeMap(lApp));
			Settle(lApp);
			return lApp;
		}

		// Lets the render timer take the pending request and the UI thread draw it.
		private static void Settle(AppSession aApp)
		{
			const System.Reflection.BindingFlags lPrivate = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			MainView lView = MainActivity.Instance.MainView;
			object lRequest = typeof(MainView).GetField("mRenderRequest", lPrivate).GetValue(lView);
			System.Reflection.FieldInfo lRedraw = lRequest.GetType().GetField("mRedraw");
			for (int i = 0; i < 100; ++i)
			{
				aApp.Run("wait 100");
				if (!lView.IsTaskInProgress() && !(bool)lRedraw.GetValue(lRequest))
				{
					break;
				}
			}
			aApp.Run("wait 50");
		}

		// The colour (ARGB hex) of the screen pixel in a shot of the map.
		private static string ShotPixel(AppSession aApp, int aX, int aY)
		{
			string lFile = System.IO.Path.Combine(aApp.DataDir, "shot.png");
			aApp.Run("shot " + lFile);
			return Px(BitmapFactory.DecodeFile(lFile), aX, aY);
		}

		// The screen position of a lon/lat on the drawn map.
		private static Point2Dd OnScreen(double aLon, double aLat)
		{
			Point2Dd lPt = new Point2Dd(aLon, aLat);
			Map.CoordinateMapper.MapToViewport(ref lPt);
			return lPt;
		}

		// Opens the Control Center on the options of layer aLayer.
		private static void OpenLayerOptions(AppSession aApp, int aLayer)
		{
			aApp.Run("tap overlay_control_button");
			ListView lList = (ListView)aApp.Host.FindView("importChoiceListView");
			lList.Adapter.GetView(aLayer, null, lList).FindViewById(Resource.Id.overlayControlItemLayerOptionsButton).PerformClick();
		}

		private const string Tile = "FF2060C0";
		private const string Background = "FFF8F8F8";

		[Fact]
		public void MapIsDrawnAndFollowsDragAndPinch()
		{
			using (AppSession lApp = OpenMap())
			{
				Assert.Equal(Tile, ShotPixel(lApp, 360, 640));
				Assert.Equal(Background, ShotPixel(lApp, 10, 10));
				// north is up: the south-west point lies low and left
				Point2Dd lPoint = OnScreen(10.025, 50.025);
				Assert.True(lPoint.X < 360 && lPoint.Y > 640);

				Rectangle2Dd lBefore = Map.CoordinateMapper.GetWorldBounds();
				lApp.Run("drag 500 640 300 640");
				Settle(lApp);
				Rectangle2Dd lDragged = Map.CoordinateMapper.GetWorldBounds();
				Assert.Equal(lBefore.Width() * 200 / 720, lDragged.Center().X - lBefore.Center().X, 3);
				Assert.Equal(lBefore.Center().Y, lDragged.Center().Y, 4);

				lApp.Run("pinch 360 640 2");
				Settle(lApp);
				Assert.Equal(lBefore.Width() / 2, Map.CoordinateMapper.GetWorldBounds().Width(), 3);
			}
		}

		[Fact]
		public void ControlCenterZoomsToALayerAndHome()
		{
			using (AppSession lApp = OpenMap())
			{
				Rectangle2Dd lFull = Map.CoordinateMapper.GetWorldBounds();
				OpenLayerOptions(lApp, 0);
				lApp.Run("item importChoiceListView 0");
				Settle(lApp);
				// the points span 0.05 x 0.05 around (10.05, 50.05); a square is fitted by its height
				Rectangle2Dd lLayer = Map.CoordinateMapper.GetWorldBounds();
				Assert.Equal(0.05, lLayer.Height(), 4);
				Assert.Equal(10.05, lLayer.Center().X, 4);
				Assert.Equal(50.05, lLayer.Center().Y, 4);

				lApp.Run("tap overlayControlBack", "tap importChoiceHome");
				Settle(lApp);
				Rectangle2Dd lHome = Map.CoordinateMapper.GetWorldBounds();
				// all layers (0.1 x 0.1) with 5% on each side, fitted by height
				Assert.Equal(0.11, lHome.Height(), 6);
				Assert.Equal(lFull.Center().X, lHome.Center().X, 6);
				Assert.Equal(lFull.Center().Y, lHome.Center().Y, 6);
			}
		}

		[Fact]
		public void LayersAreHiddenReorderedAndRemoved()
		{
			using (AppSession lApp = OpenMap())
			{
				Point2Dd lPoint = OnScreen(10.05, 50.05);
				// the raster (drawn last) hides under nothing; hiding it shows the background
				lApp.Run("tap overlay_control_button", "item importChoiceListView 1");
				Settle(lApp);
				Assert.True(Map.Instance.IsOverlayHidden(1));
				Assert.Equal(Background, ShotPixel(lApp, 360, 700));
				lApp.Run("item importChoiceListView 1");
				Settle(lApp);
				Assert.Equal(Tile, ShotPixel(lApp, 360, 700));

				// the raster is drawn over the points until it is moved to the bottom of the draw order
				Assert.Equal(Tile, ShotPixel(lApp, (int)lPoint.X, (int)lPoint.Y));
				lApp.Run("tap importChoiceCloseButton");
				OpenLayerOptions(lApp, 1);
				lApp.Run("item importChoiceListView 1");
				Settle(lApp);
				Assert.Equal("photo", Map.Instance.GetOverlayDescription(0));
				Assert.Equal("FF000000", ShotPixel(lApp, (int)lPoint.X, (int)lPoint.Y));

				// remove the raster (now row 0), then the points: the map is closed
				lApp.Run("tap importChoiceCloseButton");
				OpenLayerOptions(lApp, 0);
				lApp.Run("item importChoiceListView 6");
				Assert.Equal(1, Map.Instance.GetOverlayCount());
				Assert.Equal("places", Map.Instance.GetOverlayDescription(0));
				lApp.Run("tap importChoiceCloseButton");
				OpenLayerOptions(lApp, 0);
				string lOut = lApp.Run("item importChoiceListView 6");
				Settle(lApp);
				Assert.Contains("window closed: OverlayControlView", lOut);
				Assert.False(Map.Instance.IsDataLoaded());
				Assert.Contains("#LoadDefaultDataButton", lApp.Run("dump"));
			}
		}

		[Fact]
		public void RasterTranslucencyAndResampling()
		{
			using (AppSession lApp = OpenMap())
			{
				OpenLayerOptions(lApp, 1);
				lApp.Run("item importChoiceListView 9", "text edit_value 50", "tap button_ok");
				Settle(lApp);
				Assert.Equal(256u, Map.Instance.GetOverlayTranslucency(1));
				Assert.NotEqual(Tile, ShotPixel(lApp, 360, 640));

				lApp.Run("item importChoiceListView 10", "item DialogList 1", "tap DialogOK");
				Assert.Equal(RasterOverlay.SamplingMethod.BilinearInterpolation, Map.Instance.GetOverlayResamplingMethod(1));
			}
		}

		[Fact]
		public void LayerMetadataDescriptionAndFeatureSelection()
		{
			using (AppSession lApp = OpenMap())
			{
				OpenLayerOptions(lApp, 0);
				Assert.True(Map.Instance.IsOverlayFeatureSelectable(0));
				lApp.Run("item importChoiceListView 7");
				Assert.False(Map.Instance.IsOverlayFeatureSelectable(0));

				string lMetadata = lApp.Run("item importChoiceListView 8", "dump");
				Assert.Contains("\"Metadata\"", lMetadata);
				Assert.Contains("test.gpkg", lMetadata);

				lApp.Run("tap overlayControlBack", "item importChoiceListView 9", "text TextEditValue Sites", "tap OK");
				Assert.Equal("Sites", Map.Instance.GetOverlayDescription(0));
				lApp.Run("tap overlayControlBack");
				Assert.Contains("\"Sites\"", lApp.Run("dump"));
			}
		}
	}
}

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
	public class MapViewTests
	{
		// A GeoPackage (EPSG:4326, lon 10..10.1, lat 50..50.1) with a one-tile raster table "photo".
		private static string MakeMap(AppSession aApp)
		{
			string lFile = System.IO.Path.Combine(aApp.DataDir, "test.gpkg");
			using (SqliteConnection lDb = new SqliteConnection("Data Source=" + lFile + ";Pooling=False"))
			{
				lDb.Open();
				Sql(lDb, "CREATE TABLE gpkg_spatial_ref_sys (srs_name TEXT, srs_id INTEGER PRIMARY KEY, organization TEXT, organization_coordsys_id INTEGER, definition TEXT, description TEXT);" +
					"CREATE TABLE gpkg_contents (table_name TEXT PRIMARY KEY, data_type TEXT, identifier TEXT, description TEXT, last_change DATETIME, min_x DOUBLE, min_y DOUBLE, max_x DOUBLE, max_y DOUBLE, srs_id INTEGER);" +
					"CREATE TABLE gpkg_tile_matrix_set (table_name TEXT PRIMARY KEY, srs_id INTEGER, min_x DOUBLE, min_y DOUBLE, max_x DOUBLE, max_y DOUBLE);" +
					"CREATE TABLE gpkg_tile_matrix (table_name TEXT, zoom_level INTEGER, matrix_width INTEGER, matrix_height INTEGER, tile_width INTEGER, tile_height INTEGER, pixel_x_size DOUBLE, pixel_y_size DOUBLE);" +
					"INSERT INTO gpkg_spatial_ref_sys VALUES ('WGS 84', 4326, 'EPSG', 4326, 'GEOGCS[\"WGS 84\"]', NULL);" +
					"CREATE TABLE photo (id INTEGER PRIMARY KEY, zoom_level INTEGER, tile_column INTEGER, tile_row INTEGER, tile_data BLOB);" +
					"INSERT INTO gpkg_contents VALUES ('photo', 'tiles', 'photo', '', NULL, 10, 50, 10.1, 50.1, 4326);" +
					"INSERT INTO gpkg_tile_matrix_set VALUES ('photo', 4326, 10, 50, 10.1, 50.1);" +
					"INSERT INTO gpkg_tile_matrix VALUES ('photo', 0, 1, 1, 64, 64, 0.0015625, 0.0015625);");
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

		private static T Field<T>(object aObject, string aName)
		{
			return (T)aObject.GetType().GetField(aName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(aObject);
		}

		// The bar's buttons (they have no resource ids).
		private static void Click(ShortcutBarOverlay aBar, string aButton)
		{
			Field<ImageButton>(aBar, aButton).PerformClick();
		}

		[Fact]
		public void ShortcutBarZoomsAndPans()
		{
			using (AppSession lApp = new AppSession())
			{
				ShortcutBarOverlay lBar = Field<ShortcutBarOverlay>(MainActivity.Instance.MainView, "mShortcutBarOverlay");
				// turned on at the start screen: shown only once a map is loaded
				lApp.Run("tap ConfigurationButton", "item list 15", "tap back_button");
				Assert.True(Map.Configuration.ShowShortcutBar);
				Assert.False(lBar.IsShowing());
				lApp.Run("open " + MakeMap(lApp));
				Settle(lApp);
				Assert.True(lBar.IsShowing());
				Assert.Equal(10, lBar.ChildCount); // GPS, zoom and pan groups

				Rectangle2Dd lBefore = Map.CoordinateMapper.GetWorldBounds();
				Click(lBar, "mZoomIn");
				Click(lBar, "mZoomIn");
				Settle(lApp);
				Assert.Equal(lBefore.Width() / 1.5625, Map.CoordinateMapper.GetWorldBounds().Width(), 6);
				Click(lBar, "mZoomOut");
				Click(lBar, "mZoomOut");
				Settle(lApp);
				Assert.Equal(lBefore.Width(), Map.CoordinateMapper.GetWorldBounds().Width(), 6);
				Assert.Equal(lBefore.Center().X, Map.CoordinateMapper.GetWorldBounds().Center().X, 6);

				// a tenth of the view each press; left and right, up and down undo each other
				Click(lBar, "mPanLeft");
				Settle(lApp);
				Assert.Equal(lBefore.Width() / 10, Map.CoordinateMapper.GetWorldBounds().Center().X - lBefore.Center().X, 6);
				Click(lBar, "mPanRight");
				Click(lBar, "mPanUp");
				Settle(lApp);
				Rectangle2Dd lUp = Map.CoordinateMapper.GetWorldBounds();
				Assert.Equal(lBefore.Center().X, lUp.Center().X, 6);
				Assert.Equal(-lBefore.Height() / 10, lUp.Center().Y - lBefore.Center().Y, 6);
				Click(lBar, "mPanDown");
				Settle(lApp);
				Assert.Equal(lBefore.Center().Y, Map.CoordinateMapper.GetWorldBounds().Center().Y, 6);

				// turned off again: hidden
				lApp.Run("tap MainMenu", "item MainMenuListView 8", "item list 15", "tap back_button");
				Assert.False(lBar.IsShowing());
			}
		}

		private static string ShotPixel(AppSession aApp, int aX, int aY)
		{
			string lFile = System.IO.Path.Combine(aApp.DataDir, "shot.png");
			aApp.Run("shot " + lFile);
			int[] lPx = new int[1];
			BitmapFactory.DecodeFile(lFile).GetPixels(lPx, 0, 1, aX, aY, 1, 1);
			return lPx[0].ToString("X8");
		}

		private static Point2Di OnScreen(Point2Dd aPoint)
		{
			Map.CoordinateMapper.MapToViewport(ref aPoint);
			return new Point2Di((int)Math.Round(aPoint.X), (int)Math.Round(aPoint.Y));
		}

		[Fact]
		public void AreasPointsAndTranslucentRastersAreDrawn()
		{
			using (AppSession lApp = OpenMap())
			{
				// half translucent: half the tile and half the background
				lApp.Run("tap overlay_control_button");
				ListView lList = (ListView)lApp.Host.FindView("importChoiceListView");
				lList.Adapter.GetView(0, null, lList).FindViewById(Resource.Id.overlayControlItemLayerOptionsButton).PerformClick();
				lApp.Run("item importChoiceListView 9", "text edit_value 50", "tap button_ok", "tap importChoiceCloseButton");
				Settle(lApp);
				Assert.Equal("FF8BABDB", ShotPixel(lApp, 360, 640));
			}
			using (AppSession lApp = new AppSession())
			{
				lApp.Run("tap LoadDefaultDataButton");
				Settle(lApp);
				// Lake Bled (an area of the unknown type) has its outline drawn
				FeatureArea lLake = null;
				foreach (Feature lFeature in Map.Instance.GetFeatures(true, true, true, false, false))
				{
					lLake = lFeature.GetLabel() == "Lake Bled" ? (FeatureArea)lFeature : lLake;
				}
				PolyPoint lRing = lLake.GetPointsGlobal();
				for (int i = 1; i < lRing.Count; ++i)
				{
					Point2Di lA = OnScreen(lRing[i - 1]);
					Point2Di lB = OnScreen(lRing[i]);
					Point2Di lMid = new Point2Di((lA.X + lB.X) / 2, (lA.Y + lB.Y) / 2);
					if (lMid.X > 0 && lMid.X < 720 && lMid.Y > 0 && lMid.Y < 1280)
					{
						Assert.NotEqual("FFF8F8F8", ShotPixel(lApp, lMid.X, lMid.Y));
						break;
					}
				}

				// a digitized point is drawn where it was placed
				lApp.Run("tap feature_create_button", "item select_dialog_listview 0", "item list 0", "touch 200 1000", "wait 400", "tap fe_button_ok");
				Settle(lApp);
				Assert.Equal("FF000000", ShotPixel(lApp, 200, 1000 - MainActivity.Instance.GetTopToolbarHeight()));
			}
		}

		[Fact]
		public void LocationDisplayModesShowCrosshairAndGps()
		{
			using (AppSession lApp = OpenMap())
			{
				string lOut = lApp.Run("tap location_mode_button", "dump");
				Assert.Contains("row 0: \"Off\" checked", lOut);
				Assert.DoesNotContain("InfoViewOverlay", lOut);

				// crosshair: the info panel gives the map position under it
				lOut = lApp.Run("item PopupList 2", "dump");
				Assert.Contains("CrosshairViewOverlay", lOut);
				Assert.Contains("InfoViewOverlay \"Cross:50.05000 N, 10.05000 E\"", lOut);
				Assert.DoesNotContain("GpsLocationViewOverlay", lOut);

				// GPS: the fix with its accuracy and elevation, no crosshair
				lOut = lApp.Run("tap location_mode_button", "item PopupList 1", "gps 50.06 10.04 412 3", "wait 200", "dump");
				Assert.Contains("InfoViewOverlay \"GPS: 50.06000 N, 10.04000 E (±3.0 m)\\nElev: 412.0 m\"", lOut);
				Assert.Contains("GpsLocationViewOverlay", lOut);
				Assert.DoesNotContain("CrosshairViewOverlay", lOut);

				// off again hides them all
				lOut = lApp.Run("tap location_mode_button", "item PopupList 0", "dump");
				Assert.DoesNotContain("InfoViewOverlay", lOut);
				Assert.DoesNotContain("GpsLocationViewOverlay", lOut);
			}
		}
	}
}

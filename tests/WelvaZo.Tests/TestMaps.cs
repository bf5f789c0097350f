using System;
using System.IO;
using Android.Graphics;
using Bitmap = Android.Graphics.Bitmap;
using Mono.Data.Sqlite;
using WelvaZo.Core;
using WelvaZo.Droid;
using Xunit;

namespace WelvaZo.Tests
{
	// Helpers the test files share: test maps and GeoPackage geometries written by the test, opening, saving and
	// reopening maps, waiting for the screen and the map to draw, reading shots, the Control Center, private fields,
	// GPS fixes.
	internal static class TestMaps
	{
		// A GeoPackage (EPSG:4326, lon 10..10.1, lat 50..50.1) with a one-tile raster table "photo" and, with aPoints,
		// a point table "places" of three points, written with plain SQL.
		internal static string MakeMap(AppSession aApp, bool aPoints)
		{
			string lFile = System.IO.Path.Combine(aApp.DataDir, "test.gpkg");
			using (SqliteConnection lDb = new SqliteConnection("Data Source=" + lFile))
			{
				lDb.Open();
				Sql(lDb, GeoPackageTables + ";" +
					(aPoints ? "CREATE TABLE places (fid INTEGER PRIMARY KEY, geom BLOB, name TEXT);" +
					"INSERT INTO gpkg_contents VALUES ('places', 'features', 'places', '', NULL, 10, 50, 10.1, 50.1, 4326);" +
					"INSERT INTO gpkg_geometry_columns VALUES ('places', 'geom', 'POINT', 4326, 0, 0);" : "") +
					"CREATE TABLE photo (id INTEGER PRIMARY KEY, zoom_level INTEGER, tile_column INTEGER, tile_row INTEGER, tile_data BLOB);" +
					"INSERT INTO gpkg_contents VALUES ('photo', 'tiles', 'photo', '', NULL, 10, 50, 10.1, 50.1, 4326);" +
					"INSERT INTO gpkg_tile_matrix_set VALUES ('photo', 4326, 10, 50, 10.1, 50.1);" +
					"INSERT INTO gpkg_tile_matrix VALUES ('photo', 0, 1, 1, 64, 64, 0.0015625, 0.0015625);");
				for (int i = 1; aPoints && i <= 3; ++i)
				{
					Sql(lDb, "INSERT INTO places (geom, name) VALUES (@p0, @p1)", Geometry(1, 10.0 + 0.025 * i, 50.0 + 0.025 * i), "P" + i);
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

		// A GeoPackage aName with a point layer "pts" of two points at aLon, aLat +/- 0.01 (EPSG:4326),
		// written through the app's own GeoPackage code.
		internal static string MakePoints(AppSession aApp, string aName, double aLon, double aLat)
		{
			string lFile = System.IO.Path.Combine(aApp.DataDir, aName);
			Assert.True(GeoPackageDatabase.CreateDatabase(lFile));
			GeoPackageDatabase lDB = new GeoPackageDatabase();
			Assert.True(lDB.Open(lFile));
			Assert.True(lDB.CreateFeatureTable("pts", WkbGeometry.GeometryType.Point, new GeoPackageDatabase.AttributeTypeList()));
			Assert.True(lDB.AddUserDataTable("pts", GeoPackageDatabase.TableGeometryType.Vector, 4326, new Rectangle2Dd(aLon - 0.01, aLat - 0.01, aLon + 0.01, aLat + 0.01)));
			Assert.True(lDB.RegisterGeometry("pts", "geometry", "POINT", 4326));
			foreach (double lD in new double[] { -0.01, 0.01 })
			{
				Assert.True(lDB.AddFeatureData("pts", new AttrValueList(), Geometry(1, aLon + lD, aLat + lD)));
			}
			lDB.Close();
			return lFile;
		}

		// GeoPackage binary: header without envelope, then little-endian WKB (1 point, 3 polygon of one ring).
		internal static byte[] Geometry(int aType, params double[] aXY)
		{
			MemoryStream lStream = new MemoryStream();
			BinaryWriter lW = new BinaryWriter(lStream);
			lW.Write(new byte[] { (byte)'G', (byte)'P', 0, 1 });
			lW.Write(4326);
			lW.Write((byte)1);
			lW.Write(aType);
			if (aType == 3)
			{
				lW.Write(1);
				lW.Write(aXY.Length / 2);
			}
			else if (aType == 2)
			{
				lW.Write(aXY.Length / 2);
			}
			foreach (double lV in aXY)
			{
				lW.Write(lV);
			}
			return lStream.ToArray();
		}

		// The tables of a GeoPackage that the app reads, with WGS 84 (EPSG:4326) as its spatial reference system.
		internal const string GeoPackageTables = "CREATE TABLE gpkg_spatial_ref_sys (srs_name TEXT, srs_id INTEGER PRIMARY KEY, organization TEXT, organization_coordsys_id INTEGER, definition TEXT, description TEXT);" +
			"CREATE TABLE gpkg_contents (table_name TEXT PRIMARY KEY, data_type TEXT, identifier TEXT, description TEXT, last_change DATETIME, min_x DOUBLE, min_y DOUBLE, max_x DOUBLE, max_y DOUBLE, srs_id INTEGER);" +
			"CREATE TABLE gpkg_geometry_columns (table_name TEXT, column_name TEXT, geometry_type_name TEXT, srs_id INTEGER, z TINYINT, m TINYINT);" +
			"CREATE TABLE gpkg_tile_matrix_set (table_name TEXT PRIMARY KEY, srs_id INTEGER, min_x DOUBLE, min_y DOUBLE, max_x DOUBLE, max_y DOUBLE);" +
			"CREATE TABLE gpkg_tile_matrix (table_name TEXT, zoom_level INTEGER, matrix_width INTEGER, matrix_height INTEGER, tile_width INTEGER, tile_height INTEGER, pixel_x_size DOUBLE, pixel_y_size DOUBLE);" +
			"INSERT INTO gpkg_spatial_ref_sys VALUES ('WGS 84', 4326, 'EPSG', 4326, 'GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]', '')";

		internal static void Sql(SqliteConnection aDb, string aSql, params object[] aValues)
		{
			using (SqliteCommand lCmd = new SqliteCommand(aSql, aDb))
			{
				for (int i = 0; i < aValues.Length; i++)
				{
					lCmd.Parameters.AddWithValue("@p" + i, aValues[i]);
				}
				lCmd.ExecuteNonQuery();
			}
		}

		// The app with the test map (MakeMap) opened and drawn.
		internal static AppSession OpenMap(bool aPoints)
		{
			AppSession lApp = new AppSession();
			lApp.Run("open " + MakeMap(lApp, aPoints));
			Settle(lApp);
			return lApp;
		}

		// A map in the map folder (or in aDir): the bundled sample (three points, a line, an area) under another name.
		internal static string PutMap(string aName, string aDir = null)
		{
			string lDir = aDir ?? FileSysUtils.GetMapDirectory();
			Directory.CreateDirectory(lDir);
			string lPath = System.IO.Path.Combine(lDir, aName);
			File.Copy(FileSysUtils.GetStartupFilename(), lPath);
			return lPath;
		}

		// Runs the UI until the screen shows aText (loads, saves and tools finish on a worker thread); returns the screen.
		internal static string WaitFor(AppSession aApp, string aText)
		{
			string lOut = "";
			for (int i = 0; i < 100 && !lOut.Contains(aText); i++)
			{
				lOut = aApp.Run("wait 100", "dump");
			}
			return lOut;
		}

		// Opens aFile as another app hands it over, and waits for the map to load.
		internal static void Open(AppSession aApp, string aFile)
		{
			// the map outlives the activity, as in the app's process: start from an empty map
			Map.Instance.UnloadAll();
			aApp.Run("open " + aFile);
			WaitFor(aApp, "#toolbox_button");
		}

		// The map's layers, in draw order.
		internal static OverlayList Overlays()
		{
			return Field<OverlayList>(Map.Instance, "mOverlays");
		}

		// Lets the render timer take the pending request and the UI thread draw it.
		internal static void Settle(AppSession aApp)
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
		internal static string ShotPixel(AppSession aApp, int aX, int aY)
		{
			string lFile = System.IO.Path.Combine(aApp.DataDir, "shot.png");
			aApp.Run("shot " + lFile);
			return Pixel(BitmapFactory.DecodeFile(lFile), aX, aY).ToString("X8");
		}

		internal static int Pixel(Bitmap aBitmap, int aX, int aY)
		{
			int[] lPixel = new int[1];
			aBitmap.GetPixels(lPixel, 0, 1, aX, aY, 1, 1);
			return lPixel[0];
		}

		// A touch on aView where it shows, at the fractions aX and aY of its width and height.
		internal static string TouchView(AppSession aApp, Android.Views.View aView, double aX, double aY)
		{
			int[] lAt = new int[2];
			aView.GetLocationOnScreen(lAt);
			return aApp.Run("touch " + (int)(lAt[0] + aX * aView.Width) + " " + (int)(lAt[1] + aY * aView.Height));
		}

		// Where the map point aPoint (global coordinates) is drawn on the screen.
		internal static Point2Dd OnScreen(Point2Dd aPoint)
		{
			Map.CoordinateMapper.MapToViewport(ref aPoint);
			return aPoint;
		}

		// Opens the Control Center on the options of layer aLayer.
		internal static void OpenLayerOptions(AppSession aApp, int aLayer)
		{
			aApp.Run("tap overlay_control_button");
			Android.Widget.ListView lList = (Android.Widget.ListView)aApp.Host.FindView("importChoiceListView");
			lList.Adapter.GetView(aLayer, null, lList).FindViewById(Resource.Id.overlayControlItemLayerOptionsButton).PerformClick();
		}

		// The private instance field aName of aObject, declared by its class or a base class.
		internal static T Field<T>(object aObject, string aName)
		{
			for (Type lType = aObject.GetType(); lType != null; lType = lType.BaseType)
			{
				System.Reflection.FieldInfo lField = lType.GetField(aName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				if (lField != null)
				{
					return (T)lField.GetValue(aObject);
				}
			}
			throw new MissingFieldException(aObject.GetType().Name, aName);
		}

		internal static Feature FindFeature(string aLabel)
		{
			foreach (Feature lFeature in Map.Instance.GetFeatures(true, true, true, false, false))
			{
				if (lFeature.GetLabel() == aLabel)
				{
					return lFeature;
				}
			}
			return null;
		}

		// Saves the map as a package through Save map as (images and audio embedded, the default), and opens the saved file again.
		internal static void SaveAndReopen(AppSession aApp, string aName)
		{
			aApp.Run("tap MainMenu", "item MainMenuListView 3", "item popup_options_list 1", "item DialogList 0", "tap DialogOK",
				"tap geopackage_export_options_OK", "text TextEditValue " + aName, "tap OK");
			Assert.Contains("The map was saved.", WaitFor(aApp, "The map was saved."));
			aApp.Run("tap button1", "wait 500");
			Assert.Equal(aName + ".gmmp", ((Android.Widget.TextView)MainActivity.Instance.FindViewById(Resource.Id.main_title)).Text);
		}

		// The map's current GPS fix; there must be one.
		internal static GpsLocation GpsFix()
		{
			GpsLocation lFix = null;
			Assert.True(Map.Instance.GetCurrentGpsLocation(ref lFix));
			return lFix;
		}

		// The NMEA sentence with its "$" and "*hh" checksum.
		internal static string Nmea(string aBody)
		{
			int lSum = 0;
			foreach (char lC in aBody)
			{
				lSum ^= lC;
			}
			return "$" + aBody + "*" + lSum.ToString("X2");
		}
	}
}

/*
 * Tests that drive the app through AppSession.Run command strings (map touches, taps on views,
 * list items, text entry, waits and dumps of the open windows), then check the dumped text, save
 * and reopen the map with SaveAndReopen, and look the features up by name with FindFeature.
 * StartDigitizer is also used by the feature editor tests; it opens the shared two-point
 * GeoPackage only when its file is not yet in the session's data directory, so later calls in one
 * session only restart the digitizer. Two tests need no UI: one writes and reads a TelriRiaOverlay
 * package file directly, and one checks symbol names for every symbol.
 */
using System;
using System.IO;
using Mono.Data.Sqlite;
using WelvaZo.Core;
using Xunit;
using static WelvaZo.Tests.TestMaps;

namespace WelvaZo.Tests
{
	public class FeatureTests
	{
		// Loads a GeoPackage of two points (at 10,50 and 10.02,50.02) and starts the digitizer for the given tool
		// (0 point, 1 line, 2 area) in manual tap mode.
		internal static void StartDigitizer(AppSession aApp, int aTool)
		{
			string lFile = Path.Combine(aApp.DataDir, "base.gpkg");
			// With the file already present, as in the line-then-area test's second call, the map
			// is left as it is and only the tool is chosen again.
			if (!File.Exists(lFile))
			{
				MakeGeoPackage(lFile);
				aApp.Run("open " + lFile, "wait 500");
			}
			// Row aTool of the creation dialog picks the geometry; item 0 of the next list is the
			// manual tap mode.
			aApp.Run("tap feature_create_button", "item select_dialog_listview " + aTool, "item list 0");
		}

		[Fact]
		public void DigitizedNamedPointSurvivesSaveAndReopenAndOpensItsEditor()
		{
			using (AppSession lApp = new AppSession())
			{
				StartDigitizer(lApp, 0);
				// One tap at the centre adds the point and opens its editor; row 2 is the name,
				// set through the text dialog before the editor's OK closes it.
				string lOut = lApp.Run("touch 360 640", "wait 400", "item list_popup_feature_edit 2", "text TextEditValue Well A", "tap OK", "tap fe_button_ok");
				Assert.Contains("window opened: FeatureEditView", lOut);
				Assert.Contains("window closed: FeatureEditView", lOut);
				SaveAndReopen(lApp, "wells");

				FeaturePoint lPoint = (FeaturePoint)FindFeature("Well A");
				Assert.Equal("User created features", lPoint.GetParent().GetDescription());
				Point2Dd lScreen = OnScreen(lPoint.GetPositionGlobal());
				// the map view starts below the toolbar
				Assert.Equal(360, lScreen.X, 0);
				// X needs no offset because the map view spans the full width; both values are
				// compared after rounding to whole pixels.
				Assert.Equal(640 - WelvaZo.Droid.MainActivity.Instance.GetTopToolbarHeight(), lScreen.Y, 0);

				// the first tap selects the point, the second opens its editor
				lOut = lApp.Run("touch 360 640", "wait 400", "touch 360 640", "wait 400", "dump");
				Assert.Contains("\"Edit feature\"", lOut);
				Assert.Contains("row 2: \"Well A\" \"Name\"", lOut);

				// deleting it asks first, then marks it deleted
				lOut = lApp.Run("tap fe_button_delete", "dump", "tap button1");
				Assert.Contains("Delete this feature?", lOut);
				// The point object still exists and only carries the deleted flag, while the name
				// lookup below no longer finds it.
				Assert.True(lPoint.IsDeleted());
				Assert.Null(FindFeature("Well A"));
			}
		}

		[Fact]
		public void LineKeepsItsVerticesAfterUndoAndAreaCompletesOnDoubleTap()
		{
			using (AppSession lApp = new AppSession())
			{
				StartDigitizer(lApp, 1);
				// Undo removes the third tap's vertex before the line is completed, which is why
				// two vertices are expected below and again after reopening.
				string lOut = lApp.Run("touch 100 300", "wait 400", "touch 300 300", "wait 400", "touch 500 900", "wait 400", "tap feature_undo_button", "tap feature_complete_button",
					"item list_popup_feature_edit 2", "text TextEditValue Fence", "tap OK", "tap fe_button_ok");
				Assert.Contains("window opened: FeatureEditView", lOut);
				Assert.Equal(2, ((FeatureLine)FindFeature("Fence")).GetPointsNative().Count);

				StartDigitizer(lApp, 2);
				// The fourth corner is tapped twice without a wait, and that double tap finishes
				// the area and opens its editor with no complete button.
				lOut = lApp.Run("touch 100 300", "wait 400", "touch 600 300", "wait 400", "touch 600 900", "wait 400", "touch 100 900", "touch 100 900", "wait 400", "dump");
				Assert.Contains("window opened: FeatureEditView", lOut);
				lApp.Run("item list_popup_feature_edit 2", "text TextEditValue Field", "tap OK", "tap fe_button_ok");
				SaveAndReopen(lApp, "shapes");
				Assert.Equal(2, ((FeatureLine)FindFeature("Fence")).GetPointsNative().Count);
				// The area is only required to have at least three vertices, not an exact count.
				Assert.True(((FeatureArea)FindFeature("Field")).GetPointsNative().Count >= 3);
			}
		}

		// A name of letters that take two bytes in the package keeps its place among the other names.
		[Fact]
		public void AccentedNameSurvivesSaveAndReopen()
		{
			using (AppSession lApp = new AppSession())
			{
				StartDigitizer(lApp, 0);
				// A second point named "Well B" is added after the first editor closes, so the
				// package holds the accented name among other names.
				lApp.Run("touch 360 640", "wait 400", "item list_popup_feature_edit 2", "text TextEditValue Café Žuža", "tap OK", "tap fe_button_ok",
					"touch 200 400", "wait 400", "item list_popup_feature_edit 2", "text TextEditValue Well B", "tap OK", "tap fe_button_ok");
				SaveAndReopen(lApp, "cafes");
				Assert.NotNull(FindFeature("Café Žuža"));
				Assert.NotNull(FindFeature("Well B"));
			}
		}

		// A line's time and camera view at each vertex, which a package can hold, are read back with it.
		[Fact]
		public void LineTimesAndViewsSurviveExportAndLoad()
		{
			using (AppSession lApp = new AppSession())
			{
				string lFile = Path.Combine(lApp.DataDir, "track.tmp");
				VectorOverlayList lOverlays = new VectorOverlayList();
				lOverlays.Add(new UserFeaturesOverlay("Track", CoordinateTransforms.GlobalProjection));
				PolyPoint lPoints = new PolyPoint();
				lPoints.Add(new Point2Dd(10.0, 50.0));
				lPoints.Add(new Point2Dd(10.01, 50.01));
				TimeList lTimes = new TimeList();
				lTimes.Add(100);
				lTimes.Add(200);
				LookAtList lViews = new LookAtList();
				lViews.Add(new LookAt { mCamHeading = 90, mCamPitch = 45, mTime = 100 });
				lViews.Add(new LookAt { mCamHeading = 180, mCamPitch = 30, mTime = 200 });
				// The two time and view lists have one entry per vertex, matching the two points.
				lOverlays[0].AddFeature(new FeatureLine(lOverlays[0], lPoints, FeatureClass.LineFeatureClass.LFC_TRAIL, -1, -1, null, null, null, lTimes, lViews));
				Assert.True(TelriRiaOverlay.Export(lOverlays, lFile, new Rectangle2Dd(-180, -90, 180, 90), 0, 0, "Track"));

				TelriRiaOverlay lRead = new TelriRiaOverlay(lFile);
				Assert.True(lRead.Load());
				VertexList lVertices = lRead.GetLines()[0].GetVertexList();
				Assert.True(lVertices.HasTimeList());
				// Vertex 1 must come back with time 200 and the view given for it, heading 180 at
				// time 200.
				Assert.Equal(200u, lVertices.GetTime(1));
				Assert.True(lVertices.HasLookAtList());
				Assert.Equal(180f, lVertices.GetLookAt(1).mCamHeading);
				Assert.Equal(200u, lVertices.GetLookAt(1).mTime);
			}
		}

		// A package keeps a point's symbol by its name: each built-in symbol's name reads back as that symbol.
		[Fact]
		public void EveryBuiltInSymbolNameReadsBackAsItsSymbol()
		{
			foreach (PointSymbolType lSymbol in Enum.GetValues(typeof(PointSymbolType)))
			{
				// The Min and Max markers themselves are excluded; only the values strictly
				// between them are symbols.
				if (lSymbol > PointSymbolType.MinPointSymbol && lSymbol < PointSymbolType.MaxPointSymbol)
				{
					PointSymbolType lRead = PointSymbolType.NotSpecified;
					string lBase = "";
					// The symbol's own name is the assertion message, so a failure names the
					// symbol it fails on.
					Assert.True(IconFactory.GetSymbolByName(IconFactory.GetSymbolName(lSymbol, false), ref lRead, ref lBase), lSymbol.ToString());
					Assert.Equal(lSymbol, lRead);
				}
			}
		}

		// A GeoPackage with one point layer "wells" of two points in WGS 84.
		private static void MakeGeoPackage(string aFile)
		{
			using (SqliteConnection lDb = new SqliteConnection("Data Source=" + aFile))
			{
				lDb.Open();
				// The content bounds 10,50 to 10.02,50.02 are exactly the box of the two points
				// inserted below.
				Sql(lDb, GeoPackageTables + ";" +
					"CREATE TABLE wells (fid INTEGER PRIMARY KEY, geom BLOB, name TEXT);" +
					"INSERT INTO gpkg_contents VALUES ('wells', 'features', 'wells', '', NULL, 10, 50, 10.02, 50.02, 4326);" +
					"INSERT INTO gpkg_geometry_columns VALUES ('wells', 'geom', 'POINT', 4326, 0, 0);");
				for (int i = 0; i < 2; i++)
				{
					// i = 0 gives the point at 10, 50 named "well0", and i = 1 the point at 10.02,
					// 50.02 named "well1".
					Sql(lDb, "INSERT INTO wells (geom, name) VALUES (@p0, @p1)", Geometry(1, 10.0 + 0.02 * i, 50.0 + 0.02 * i), "well" + i);
				}
			}
		}
	}
}

/*
 * Tests the toolbox tools on a small WGS 84 site map: measuring, the Pro Module gates, cut and
 * fill volume, viewshed, address search through a loopback proxy, and sharing the map and
 * diagnostics. MakeSite writes the map as a GeoPackage with plain SQL. AddGrid writes a packed
 * elevation grid over the same 64 x 64 cell square and adds it to the map, so the area "pad"
 * covers the grid exactly. Tests drive the UI with AppSession commands and call MainView
 * controller methods directly where the menu would stop at the licence check. TapAt turns a global
 * point into a screen touch, and Number reads a labelled value from dumped text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using WelvaZo.Core;
using WelvaZo.Droid;
using Xunit;
using static WelvaZo.Tests.TestMaps;

namespace WelvaZo.Tests
{
	public class ToolTests
	{
		// The test grid: 64 x 64 cells of 0.0001 degree from 10 E, 50 N (lower left corner).
		private const double GridLeft = 10.0, GridBottom = 50.0, GridCell = 0.0001;
		private const int GridSize = 64;

		// A GeoPackage in WGS 84 with the area "pad" over the whole grid and the point "mast" in its west half.
		internal static string MakeSite(string aDir)
		{
			string lFile = Path.Combine(aDir, "site.gpkg");
			// The right and top edges: 10 + 64 * 0.0001 = 10.0064 E and 50.0064 N. MakeSite and
			// AddGrid both derive their extent from the grid constants, so the map and the grid
			// stay aligned.
			double lR = GridLeft + GridSize * GridCell, lT = GridBottom + GridSize * GridCell;
			using (SqliteConnection lDb = new SqliteConnection("Data Source=" + lFile))
			{
				lDb.Open();
				Sql(lDb, GeoPackageTables);
				// Both tables get the same full-grid extent in gpkg_contents; only the registered
				// geometry type differs, POLYGON for pad and POINT for mast.
				foreach (string lTable in new[] { "pad", "mast" })
				{
					Sql(lDb, "CREATE TABLE " + lTable + " (fid INTEGER PRIMARY KEY, geom BLOB, name TEXT)");
					Sql(lDb, "INSERT INTO gpkg_contents VALUES (@p0, 'features', @p0, '', NULL, @p1, @p2, @p3, @p4, 4326)", lTable, GridLeft, GridBottom, lR, lT);
					Sql(lDb, "INSERT INTO gpkg_geometry_columns VALUES (@p0, 'geom', @p1, 4326, 0, 0)", lTable, lTable == "pad" ? "POLYGON" : "POINT");
				}
				// The ring is closed by repeating its first corner, so Geometry writes a ring
				// count of 1 and a point count of 10 / 2 = 5.
				Sql(lDb, "INSERT INTO pad (geom, name) VALUES (@p0, 'pad')", Geometry(3, GridLeft, GridBottom, lR, GridBottom, lR, lT, GridLeft, lT, GridLeft, GridBottom));
				// Column 16, row 32 from the bottom: 10.0016 E, 50.0032 N, in pad's west half. The
				// viewshed test taps this point.
				Sql(lDb, "INSERT INTO mast (geom, name) VALUES (@p0, 'mast')", Geometry(1, GridLeft + 16 * GridCell, GridBottom + 32 * GridCell));
			}
			return lFile;
		}

		// Writes the app's packed elevation grid (.gmg) over the test grid: one resolution layer of 2 x 2 tiles
		// of 32 x 32 whole metres (tile type 6, 32-bit), in WGS 84 as the app writes it in a .prj; then loads it and adds it to the map.
		private static TelriRiaGridOverlay AddGrid(string aDir, Func<int, int, int> aElev)
		{
			string lFile = Path.Combine(aDir, "terrain.gmg");
			string lPrjName = "";
			// The projection text comes from the app's own PRJ writer, so its length can vary, and
			// every offset after the header is computed from lProj.Length.
			byte[] lProj = System.Text.Encoding.ASCII.GetBytes(string.Join("\n", PRJFile.SaveProjectionToPRJStringList(new GeographicProjection(Datum.WGS84), ref lPrjName, ElevUnits.Meters)));
			// A tile is one type byte followed by 32 * 32 four-byte elevations, 4097 bytes; four
			// tiles in a 2 x 2 layout cover the 64 x 64 cells.
			const int lHeader = 91, lTiles = 4, lTileBytes = 1 + 32 * 32 * 4;
			// Blocks follow each other: header, projection, a 13-byte layer record, one two-byte
			// size per tile, then tile data. With a 400-byte projection, for example, the layer
			// record starts at 491, the sizes at 504 and the data at 512.
			int lLayerAt = lHeader + lProj.Length, lSizesAt = lLayerAt + 13, lDataAt = lSizesAt + 2 * lTiles;
			using (BinaryWriter lW = new BinaryWriter(File.Create(lFile)))
			{
				lW.Write(lHeader);
				lW.Write(195934928u);
				// the corner is the centre of the first cell
				lW.Write(GridLeft + GridCell / 2);
				// The corner's y is the centre of the top row, 50.0064 - 0.00005 = 50.00635, so
				// rows count down from the north edge.
				lW.Write(GridBottom + GridSize * GridCell - GridCell / 2);
				lW.Write(GridCell);
				lW.Write(GridCell);
				lW.Write(GridSize);
				lW.Write(GridSize);
				lW.Write((byte)5);
				lW.Write((byte)5);
				lW.Write((sbyte)ElevUnits.Meters);
				lW.Write(0);
				lW.Write(1000);
				// The offsets and lengths written here must match the blocks written below; any
				// change to a block's size must change them too.
				lW.Write((uint)lHeader);
				lW.Write((uint)lProj.Length);
				lW.Write((uint)lLayerAt);
				lW.Write(13u);
				lW.Write(13u);
				lW.Write((uint)lSizesAt);
				lW.Write(2u);
				lW.Write((uint)lDataAt);
				lW.Write(lProj);
				// The 13-byte layer record: a byte, a uint, then 2 x 2 tiles, matching lTiles.
				lW.Write((byte)0);
				lW.Write(0u);
				lW.Write(2u);
				lW.Write(2u);
				for (int i = 0; i < lTiles; i++)
				{
					// All tiles have the same size, stored as their byte count without the type
					// byte, 4096.
					lW.Write((ushort)(lTileBytes - 1));
				}
				for (int lTile = 0; lTile < lTiles; lTile++)
				{
					lW.Write((byte)6);
					for (int lRow = 0; lRow < 32; lRow++)
					{
						for (int lCol = 0; lCol < 32; lCol++)
						{
							// Tiles are written row by row over the 2 x 2 layout. Tile 3, for
							// example, covers rows 32..63 and columns 32..63, and its first value
							// is aElev(32, 32).
							lW.Write(aElev(lTile / 2 * 32 + lRow, lTile % 2 * 32 + lCol));
						}
					}
				}
			}
			TelriRiaGridOverlay lGrid = new TelriRiaGridOverlay(lFile);
			// A failed load puts every ErrorLog.txt under aDir into the failure message.
			Assert.True(lGrid.Load(), string.Join("\n", Directory.GetFiles(aDir, "ErrorLog.txt", SearchOption.AllDirectories).Select(File.ReadAllText)));
			// The tools only find terrain once it is on the map; before this call the tests get
			// the no-terrain messages.
			Map.Instance.AddOverlay(lGrid);
			return lGrid;
		}

		// Taps the map where the global point aX, aY is drawn.
		private static string TapAt(AppSession aApp, double aX, double aY)
		{
			// OnScreen gives coordinates inside the map view, not on the whole screen.
			Point2Dd lP = OnScreen(new Point2Dd(aX, aY));
			// the map view starts below the status bar and the toolbar
			lP.Y += MainActivity.Instance.GetStatusBarHeight() + MainActivity.Instance.GetTopToolbarHeight();
			// Invariant formatting keeps a decimal comma out of the command, the "0" format rounds
			// to whole pixels, and the wait lets the tap be handled.
			return aApp.Run(FormattableString.Invariant($"touch {lP.X:0} {lP.Y:0}"), "wait 400");
		}

		private static double Number(string aText, string aLabel)
		{
			// Takes the first number after the label and an optional colon, so "Segment length:
			// 12.3 m" gives 12.3. A missing label leaves the group empty and double.Parse throws.
			return double.Parse(Regex.Match(aText, aLabel + @":? (-?[0-9.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
		}

		[Fact]
		public void MeasureAddsVerticesAtTheCrosshairAndShowsSegmentAndTotalLength()
		{
			using (AppSession lApp = new AppSession())
			{
				Open(lApp, MakeSite(lApp.DataDir));
				// Toolbox item 1 starts measuring.
				lApp.Run("tap toolbox_button", "item ToolboxMenu_List 1");
				// Each touch at the centre adds a vertex under the crosshair; the drag between the
				// touches pans the map 200 pixels, so the second vertex falls somewhere else.
				lApp.Run("touch 360 640", "wait 400", "drag 360 640 160 640", "wait 400", "touch 360 640", "wait 400");
				string lOne = lApp.Run("dump");
				double lFirst = Number(lOne, "Segment length");
				lApp.Run("drag 360 640 360 440", "wait 400", "touch 360 640", "wait 400");
				string lTwo = lApp.Run("dump");
				// Three touches give three vertices; the drags only pan the map.
				Assert.Equal(3, MainActivity.Instance.MainView.MeasureController_GetNumberVertices());
				Assert.True(lFirst > 10, lOne);
				// The second leg is as long on screen, the total is both legs, and the info panel shows them in metres.
				Assert.InRange(Number(lTwo, "Segment length"), 0.0, 3 * lFirst);
				// The total must be within 0.2 of the sum of the legs; for example, legs of 40 m
				// and 38 m must give a total between 77.8 and 78.2.
				Assert.Equal(lFirst + Number(lTwo, "Segment length"), Number(lTwo, "Total length"), 0.2);
				// The dump shows the line break as the two characters \n, so the segment value
				// ends in " m" just before the Total length line.
				Assert.Contains(" m\\nTotal length", lTwo);
			}
		}

		[Fact]
		public void TerrainAndAddressToolsShowTheProModuleMessageWithoutALicence()
		{
			using (AppSession lApp = new AppSession())
			{
				Open(lApp, MakeSite(lApp.DataDir));
				// Items 2, 3 and 5 are volume, viewshed and address search; button1 closes each
				// message before the next menu is opened.
				Assert.Contains("Calculating a volume requires the Pro Module.", lApp.Run("tap toolbox_button", "item ToolboxMenu_List 2", "dump"));
				Assert.Contains("Calculating a viewshed requires the Pro Module.", lApp.Run("tap button1", "tap toolbox_button", "item ToolboxMenu_List 3", "dump"));
				Assert.Contains("Address search requires the Pro Module.", lApp.Run("tap button1", "tap toolbox_button", "item ToolboxMenu_List 5", "dump"));
			}
		}

		// Behind the Pro gate: what the menu calls once the licence check has passed.
		[Fact]
		public void VolumeOfAPyramidOverAFlatBaseIsAThirdOfItsPrismAndTheReportIsSaved()
		{
			using (AppSession lApp = new AppSession())
			{
				Open(lApp, MakeSite(lApp.DataDir));
				MainView lView = MainActivity.Instance.MainView;

				// The harmless mistakes: no elevation layer, then no area selected.
				lView.FeatureEditController_CalculateVolume();
				Assert.Contains("No terrain data is loaded for the volume calculation.", lApp.Run("dump"));
				lApp.Run("tap button1");
				// A pyramid: the height drops by 1000/32 m per cell of the larger row or column
				// distance from the centre 31.5. Centre cells (0.5, truncated to 0) are 1000 m; a
				// corner cell (31.5, truncated to 31) is 1000 - 31000 / 32 = 32 m.
				AddGrid(lApp.DataDir, (aRow, aCol) => 1000 - 1000 * (int)Math.Max(Math.Abs(aRow - 31.5), Math.Abs(aCol - 31.5)) / 32);
				lView.FeatureEditController_CalculateVolume();
				Assert.Contains("Select the volume calculation area", lApp.Run("dump"));
				lApp.Run("tap button1");

				// Cell 48, 16 lies in pad's east half, away from the mast, so the tap selects the
				// area.
				TapAt(lApp, GridLeft + 48 * GridCell, GridBottom + 16 * GridCell);
				Assert.IsType<FeatureArea>(lView.FeatureEditController_GetSelectedFeature());
				lView.FeatureEditController_CalculateVolume();
				// A base of 0 m lies under every grid cell, so the result is all cut and no fill.
				lApp.Run("text edit_value 0", "tap button_ok");
				string lResult = WaitFor(lApp, "Cut volume");
				double lArea = Number(lResult, "Enclosed area"), lCut = Number(lResult, "Cut volume");
				// 64 cells of about 7.15 m east-west and 11.13 m north-south at 50 N: about
				// 326,000 square metres, with 3% slack.
				Assert.InRange(lArea, 0.97 * 64 * 7.15 * 64 * 11.13, 1.03 * 64 * 7.15 * 64 * 11.13);
				// A pyramid 1000 m high holds a third of its prism, area * 1000 / 3; the 5% slack
				// covers the stepped cells.
				Assert.InRange(lCut, 0.95 * lArea * 1000 / 3, 1.05 * lArea * 1000 / 3);
				Assert.Equal(0, Number(lResult, "Fill volume"));
				Assert.Equal(lCut, Number(lResult, "Net volume"));

				lApp.Run("tap button1");
				// Single requires exactly one report, and it must be in the map directory.
				string lReport = Directory.GetFiles(lApp.DataDir, "GmmVolumeCalc_*.txt", SearchOption.AllDirectories).Single();
				Assert.Equal(FileSysUtils.GetMapDirectory(), Path.GetDirectoryName(lReport));
				// The report gives the cut in whole cubic metres, truncated.
				Assert.Contains("Cut Volume: " + (int)lCut + " cubic meters", File.ReadAllText(lReport));
				Assert.Contains("Fill Volume: 0 cubic meters", File.ReadAllText(lReport));
			}
		}

		[Fact]
		public void VolumeOfAFlatPlaneAgainstABaseAboveAndBelowIt()
		{
			using (AppSession lApp = new AppSession())
			{
				Open(lApp, MakeSite(lApp.DataDir));
				// On flat ground at 20 m, a base of 15 m gives 5 m of cut over the whole area, and
				// a base of 30 m gives 10 m of fill.
				AddGrid(lApp.DataDir, (aRow, aCol) => 20);
				// Pad is the only area on the site.
				FeatureArea lArea = Map.Instance.GetAreas(false, false)[0];
				TerrainUtils.CutAndFillResult lBelow = TerrainUtils.CalculateCutAndFillVolume(Map.Instance.GetVerticalLayers(), lArea, 15);
				TerrainUtils.CutAndFillResult lAbove = TerrainUtils.CalculateCutAndFillVolume(Map.Instance.GetVerticalLayers(), lArea, 30);
				Assert.True(lBelow.mIsValid && lAbove.mIsValid);
				Assert.False(lBelow.mHasUndefinedElev);
				Assert.Equal(5 * lBelow.mEnclosedArea, lBelow.mCutVolume, 1.0);
				Assert.Equal(0, lBelow.mFillVolume);
				Assert.Equal(10 * lAbove.mEnclosedArea, lAbove.mFillVolume, 1.0);
				// The net volume is cut minus fill, so a result that is all fill has a negative
				// net.
				Assert.Equal(-lAbove.mFillVolume, lAbove.mNetVolume, 1.0);
				Assert.Equal(lAbove.mEnclosedArea, lAbove.mFillArea, 1.0);
			}
		}

		[Fact]
		public void ViewshedFromAPointBesideARidgeSeesTheNearSideAndNotTheFarSide()
		{
			using (AppSession lApp = new AppSession())
			{
				Open(lApp, MakeSite(lApp.DataDir));
				MainView lView = MainActivity.Instance.MainView;
				lView.FeatureEditController_CalculateViewshed();
				Assert.Contains("No terrain data is loaded for the viewshed.", lApp.Run("dump"));
				lApp.Run("tap button1");
				// A ridge 300 m high along the grid's middle column, flat ground elsewhere.
				AddGrid(lApp.DataDir, (aRow, aCol) => aCol >= 31 && aCol <= 33 ? 300 : 0);
				lView.FeatureEditController_CalculateViewshed();
				Assert.Contains("Select viewshed point", lApp.Run("dump"));
				lApp.Run("tap button1");

				// The mast's position, 16 cells west of the ridge at columns 31 to 33.
				double lX = GridLeft + 16 * GridCell, lY = GridBottom + 32 * GridCell;
				TapAt(lApp, lX, lY);
				Assert.IsType<FeaturePoint>(lView.FeatureEditController_GetSelectedFeature());
				lView.FeatureEditController_CalculateViewshed();
				// A 250 m radius, about 35 cells east-west, reaches past the ridge; the viewer
				// stands 2 m above the ground and the target is at ground level.
				lApp.Run("text viewshed_options_radius 250", "text viewshed_options_txheight 2", "text viewshed_options_rxheight 0", "tap viewshed_options_ok");
				ViewshedOverlay lShed = null;
				// The overlay only appears once the worker has finished, so this polls for up to
				// 10 seconds.
				for (int i = 0; i < 100 && lShed == null; i++)
				{
					lApp.Run("wait 100");
					lShed = Overlays().OfType<ViewshedOverlay>().FirstOrDefault();
				}
				Assert.NotNull(lShed);
				Rectangle2Dd lB = lShed.GetGlobalBoundingRect();
				Func<double, double, bool> lSeen = (aX, aY) =>
				{
					Color lColor;
					// A global point is mapped into the overlay image with rows counted down from
					// the box's top and columns across from its left; a transparent pixel means
					// the point is not seen.
					Assert.True(lShed.GetRowColColor((int)((lB.Top - aY) / lB.Height() * lShed.GetImageHeight()), (int)((aX - lB.Left) / lB.Width() * lShed.GetImageWidth()), out lColor));
					return lColor.A != 0;
				};
				// Columns 6 and 26 are on the mast's side of the ridge.
				Assert.True(lSeen(lX - 10 * GridCell, lY));
				Assert.True(lSeen(lX + 10 * GridCell, lY + 5 * GridCell));
				// Columns 40 and 44 lie behind the 300 m ridge.
				Assert.False(lSeen(lX + 24 * GridCell, lY));
				Assert.False(lSeen(lX + 28 * GridCell, lY - 5 * GridCell));
			}
		}

		// Behind the Pro gate: the search view the menu opens once the licence check has passed. The geocoder's
		// host is fixed in the code; a proxy on 127.0.0.1 stands in the way and answers for it.
		[Fact]
		public void AddressSearchEndsInItsMessageWhenRefusedAndMakesAPointFromTheGeocodersAnswer()
		{
			using (AppSession lApp = new AppSession())
			using (LoopbackProxy lProxy = new LoopbackProxy())
			{
				Open(lApp, MakeSite(lApp.DataDir));
				// Turns the tool on directly, past the licence check.
				MainActivity.Instance.EnableSearchAddressTool();
				// Before mBody is set, the proxy's answer gives no location, so the search ends in
				// its not-found message; the request carries the address percent-encoded.
				string lOut = lApp.Run("text address 1 Main St", "tap search", "dump");
				Assert.Contains("Address not found: 1 Main St", lOut);
				Assert.Contains("GET http://dev.virtualearth.net/REST/v1/Locations?q=1%20Main%20St", lProxy.mRequests);

				// The answer's point, 50.0032 N 10.0048 E, lies inside the site.
				lProxy.mBody = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Response xmlns=\"http://schemas.microsoft.com/search/local/ws/rest/v1\">" +
					"<Copyright>Test</Copyright><ResourceSets><ResourceSet><Resources><Location><Name>1 Main St, Springfield</Name>" +
					"<Point><Latitude>50.0032</Latitude><Longitude>10.0048</Longitude></Point><Address><AddressLine>1 Main St</AddressLine>" +
					"<Locality>Springfield</Locality><AdminDistrict>IL</AdminDistrict><PostalCode>62701</PostalCode><CountryRegion>United States</CountryRegion></Address>" +
					"<Confidence>High</Confidence></Location></Resources></ResourceSet></ResourceSets></Response>";
				lApp.Run("tap button1", "tap search");
				Assert.Contains("ADDRESS: 1 Main St\n  CITY: Springfield, IL\n  ZIP: 62701\n  COUNTRY: United States\n  PRECISION: High", ((Android.Widget.TextView)lApp.Host.FindView("result")).Text);
				Assert.Contains("window opened: FeatureEditView", lApp.Run("tap create_point"));
				lApp.Run("tap fe_button_ok");
				// The new point takes the address line as its label and the postal code as its ZIP
				// attribute.
				FeaturePoint lPoint = Map.Instance.GetPoints(false, false).Single(aPoint => aPoint.GetLabel() == "1 Main St");
				Assert.Equal("62701", lPoint.GetAttributeValue("ZIP"));
				Assert.Equal(10.0048, lPoint.GetPositionGlobal().X, 6);
				Assert.Equal(50.0032, lPoint.GetPositionGlobal().Y, 6);
			}
		}

		[Fact]
		public void TheSavedMapAndTheDiagnosticsZipLeaveTheAppAsIntentsAndTheErrorLogShows()
		{
			using (AppSession lApp = new AppSession())
			{
				string lMap = MakeSite(lApp.DataDir);
				Open(lApp, lMap);
				string lUri = "file://" + Path.GetFullPath(lMap);
				// Item 1 sends the map file itself as a stream; item 2 uses the app's own MIME
				// type.
				Assert.Contains("typ=*/* android.intent.extra.STREAM=" + lUri, lApp.Run("tap MainMenu", "item MainMenuListView 5", "item list 1"));
				Assert.Contains("typ=application/WelvaZo", lApp.Run("tap MainMenu", "item MainMenuListView 5", "item list 2"));
				// Upload: the document picker answers with the place chosen, and the app writes the map there.
				Assert.Contains("CREATE_DOCUMENT", lApp.Run("tap MainMenu", "item MainMenuListView 5", "item list 0"));
				string lCloud = Path.Combine(lApp.DataDir, "cloud.gpkg");
				// This answers the waiting document picker with lCloud, and the app must write the
				// map there unchanged, byte for byte.
				lApp.Run("result " + lCloud);
				Assert.Equal(File.ReadAllBytes(lMap), File.ReadAllBytes(lCloud));

				string lMail = lApp.Run("tap MainMenu", "item MainMenuListView 9", "item PopupList 4", "item options_list 0");
				// The zip's path is read from the intent's stream URI.
				string lZip = Regex.Match(lMail, @"STREAM=file://(\S+\.zip)").Groups[1].Value;
				Assert.Contains("typ=application/zip", lMail);
				Assert.StartsWith(lApp.DataDir, lZip);
				using (System.IO.Compression.ZipArchive lArchive = System.IO.Compression.ZipFile.OpenRead(lZip))
				{
					// The archive must hold exactly these two entries, compared in sorted order.
					Assert.Equal(new[] { "Configuration.txt", "ErrorLog.txt" }, lArchive.Entries.Select(aEntry => aEntry.Name).OrderBy(aName => aName));
				}

				string lLog = lApp.Run("tap MainMenu", "item MainMenuListView 9", "item PopupList 4", "item options_list 3", "dump");
				Assert.Contains("TextView #titleText \"Error log\"", lLog);
				// With no licence file, the log reports the Pro Module's status as NoLicenseFile.
				Assert.Contains("Pro Module - Type: Undefined, Status: NoLicenseFile", lLog);
			}
		}
	}
}

/*
 * Tests of the online data sources, run through AppSession's scripted commands ("tap", "item",
 * "text", "dump", "wait", "shot") against LoopbackServer instances that serve XYZ tiles, WMS
 * capabilities or WMTS capabilities. A test writes a custom source list or builds an
 * OnlineDataSource by hand, drives the source views, and then checks dumps, screenshot pixels,
 * files the app writes and the requests the server saw. Reflection reaches private members: the
 * source type menu's callback, the save menu's export step and the address a layer's downloader
 * would fetch. Map.Instance is shared by every test, so NewApp unloads it first and Dispose
 * unloads it again after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Android.Graphics;
using Bitmap = Android.Graphics.Bitmap;
using Color = Android.Graphics.Color;
using WelvaZo.Core;
using WelvaZo.Droid;
using Xunit;
using static WelvaZo.Tests.TestMaps;

namespace WelvaZo.Tests
{
	/// <summary>
	/// xUnit creates a new instance for each test and disposes it afterwards, so Dispose runs once
	/// after every test, even a failed one.
	/// </summary>
	public class OnlineTests : IDisposable
	{
		/// <summary>
		/// Sources written under this name are listed checked under "FREE SOURCES", as the first
		/// test asserts. The saved-imagery test also uses it as the saved source's name, and so as
		/// its folder name.
		/// </summary>
		private const string FreeOsmName = "OpenStreetMap.org Global Street Maps";

		private static byte[] Png(Color aColor)
		{
			// Fills a 256 x 256 bitmap pixel by pixel with one colour. PNG is lossless, so the
			// quality of 100 has no effect and the decoded tile gives back exactly aColor.
			Bitmap lBitmap = Bitmap.CreateBitmap(256, 256, Bitmap.Config.Argb8888);
			for (int y = 0; y < 256; y++)
			{
				for (int x = 0; x < 256; x++)
				{
					lBitmap.SetPixel(x, y, aColor);
				}
			}
			using (MemoryStream lStream = new MemoryStream())
			{
				lBitmap.Compress(Bitmap.CompressFormat.Png, 100, lStream);
				return lStream.ToArray();
			}
		}

		// An XYZ server (/z/x/y.png): red tiles north of the equator, blue ones south of it.
		private static LoopbackServer TileServer()
		{
			// Both tiles are encoded once, outside the handler, so every request gets one of these
			// two arrays.
			byte[] lNorth = Png(Color.Red);
			byte[] lSouth = Png(Color.Blue);
			return new LoopbackServer((aRequest, aResponse) =>
			{
				// A path like "/3/0/0.png" splits on '/' and '.' into "", "3", "0", "0", "png", so
				// index 1 is the level z and index 3 is the row y. This assumes the server's base
				// address adds no path segments.
				string[] lParts = aRequest.Url.AbsolutePath.Split('/', '.');
				aResponse.ContentType = "image/png";
				// Rows below half of 2^z are north. At z = 3, half is 4, so rows 0 to 3 are red
				// and rows 4 to 7 are blue. At z = 0 the half is 0, so the only tile is blue. Any
				// grid with 2^z rows at level z is split at the equator by this rule, the 2 x 1
				// lat/lon grid included.
				return int.Parse(lParts[3]) < (1 << int.Parse(lParts[1])) / 2 ? lNorth : lSouth;
			});
		}

		private static void WriteSources(string aFile, string aName, string aBaseUrl, string aMore = "")
		{
			// Writes a list with a single OSM-type source in group TEST. aName and aBaseUrl are
			// inserted without escaping, so they must be valid XML text. aMore goes in as is after
			// BaseURL, for extra tags such as the projection and the level-0 grid.
			File.WriteAllText(aFile, "<?xml version=\"1.0\"?>\n<source_list>\n<source type=\"OSM\">\n<name>" + aName +
				"</name>\n<group_list><group>TEST</group></group_list>\n<BaseURL>" + aBaseUrl + "</BaseURL>\n" + aMore + "</source>\n</source_list>\n");
		}

		/// <summary>
		/// WMS 1.1.1 capabilities: a root layer "Root" with one named child "roads", both in
		/// EPSG:4326 over lon -10..10 and lat 40..60. The GetMap address differs from the server's
		/// own address. The tile URL asserts check that prefix, which shows the layer takes its
		/// GetMap base from the capabilities.
		/// </summary>
		private const string WmsCaps = "<?xml version=\"1.0\"?>\n<WMT_MS_Capabilities version=\"1.1.1\"><Service><Name>WMS</Name><Title>Test</Title></Service>" +
			"<Capability><Request><GetMap><Format>image/png</Format><DCPType><HTTP><Get><OnlineResource xmlns:xlink=\"http://www.w3.org/1999/xlink\" xlink:href=\"https://127.0.0.1:9/wms?\"/></Get></HTTP></DCPType></GetMap></Request>" +
			"<Layer><Title>Root</Title><SRS>EPSG:4326</SRS><LatLonBoundingBox minx=\"-10\" miny=\"40\" maxx=\"10\" maxy=\"60\"/>" +
			"<Layer><Name>roads</Name><Title>Roads</Title><SRS>EPSG:4326</SRS><LatLonBoundingBox minx=\"-10\" miny=\"40\" maxx=\"10\" maxy=\"60\"/>" +
			"<BoundingBox SRS=\"EPSG:4326\" minx=\"-10\" miny=\"40\" maxx=\"10\" maxy=\"60\"/></Layer></Layer></Capability></WMT_MS_Capabilities>";

		// A WMS server; with aUser set it answers 401 to any request without that basic login.
		private static LoopbackServer WmsServer(string aUser = null)
		{
			byte[] lCaps = System.Text.Encoding.UTF8.GetBytes(WmsCaps);
			return new LoopbackServer((aRequest, aResponse) =>
			{
				// A missing header counts as empty, so it never matches the expected login.
				string lAuth = aRequest.Headers["Authorization"] ?? "";
				// Only the exact "Basic " header for aUser with the fixed password "pw" passes. A
				// null aUser lets every request through.
				if (aUser != null && lAuth != "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(aUser + ":pw")))
				{
					// A wrong or missing login gets 401 with a Basic challenge and an empty body.
					// This is what makes the app open its LoginDialog.
					aResponse.StatusCode = 401;
					aResponse.AddHeader("WWW-Authenticate", "Basic realm=\"test\"");
					return new byte[0];
				}
				// Any request that gets this far, whatever its path or query, receives the same
				// capabilities XML.
				aResponse.ContentType = "application/vnd.ogc.wms_xml";
				return lCaps;
			});
		}

		// The app on a fresh folder; the map is a singleton that outlives a session, so its layers are unloaded.
		private static AppSession NewApp()
		{
			AppSession lApp = new AppSession();
			// The session is created first and the map emptied after it, so the new test starts
			// with no layers from an earlier one.
			Map.Instance.UnloadAll();
			return lApp;
		}

		// no online layer is left to the next test
		public void Dispose()
		{
			Map.Instance.UnloadAll();
		}

		// Opens the source list from the main menu.
		private static OnlineDataView OpenSources(AppSession aApp)
		{
			// Main menu item 2 opens the source list. The newest OnlineDataView among the host's
			// windows is returned, so the test drives the one just opened.
			aApp.Run("tap MainMenu", "item MainMenuListView 2");
			return Android.Runtime.Host.Windows.OfType<OnlineDataView>().Last();
		}

		// What OnlineDataView.OnAdd does once the Pro Module check has passed: the source type menu.
		private static void ShowTypeMenu(OnlineDataView aView)
		{
			// Builds the app's internal source type menu, as the view's Add button would once the
			// Pro Module check has passed. This lets the tests create custom sources without a
			// licence.
			Type lMenuType = typeof(OnlineDataView).Assembly.GetType("WelvaZo.Droid.OnlineDataSourceTypeMenuView");
			MethodInfo lMethod = typeof(OnlineDataView).GetMethod("OnlineDataSourceTypeSelectComplete", BindingFlags.Instance | BindingFlags.NonPublic);
			// The menu's PickComplete delegate is bound to aView's private
			// OnlineDataSourceTypeSelectComplete, so the chosen type is handled by that view as it
			// would be after a normal pick.
			Android.Widget.PopupWindow lMenu = (Android.Widget.PopupWindow)Activator.CreateInstance(lMenuType, Delegate.CreateDelegate(lMenuType.GetNestedType("PickComplete"), aView, lMethod));
			lMenu.ShowAtLocation(lMenu.ContentView, Android.Views.GravityFlags.NoGravity, 0, 0);
		}

		[Fact]
		public void FreeCatalogueSourceIsLoadedFromTheTileServer()
		{
			using (LoopbackServer lServer = TileServer())
			using (AppSession lApp = NewApp())
			{
				// The custom list points the free source at the local tile server, so no outside
				// service is contacted.
				WriteSources(FileSysUtils.GetCustomOnlineDataSourceFilename(), FreeOsmName, lServer.Url + "%z/%x/%y.png");
				OpenSources(lApp);
				// The first tap on row 0 opens the "FREE SOURCES" group and the second checks its
				// only source. The 3000 ms wait gives the tiles time to download after OK.
				string lOut = lApp.Run("dump", "item layout_online_data_source_list 0", "item layout_online_data_source_list 0", "dump", "tap button_ok", "wait 3000");
				Assert.Contains("row 0: \"FREE SOURCES\"", lOut);
				Assert.Contains("\"" + FreeOsmName + "\" checked", lOut);
				Assert.Contains("window closed: OnlineDataView", lOut);

				OnlineRasterOverlayList lLayers = Map.Instance.GetOnlineOverlays(true);
				Assert.Single(lLayers);
				// The first map view asks for level 3, so the first tile requested is
				// "/3/0/0.png".
				Assert.Contains("/3/0/0.png", lServer.Requests);
				Assert.NotEmpty(Directory.GetFiles(FileSysUtils.GetOnlineDataCacheDirectory(), "*.png", SearchOption.AllDirectories));

				// the world fills the width, northern tiles (red) above southern ones (blue)
				string lShot = System.IO.Path.Combine(lApp.DataDir, "map.png");
				lApp.Run("shot " + lShot);
				Bitmap lMap = BitmapFactory.DecodeFile(lShot);
				// The screen is 720 px wide. x = 360 is its middle and y = 500 and 800 lie on
				// either side of the equator. A red pixel at x = 10 shows the tiles reach the left
				// edge.
				Assert.Equal(Color.Red.ToArgb(), Pixel(lMap, 360, 500));
				Assert.Equal(Color.Blue.ToArgb(), Pixel(lMap, 360, 800));
				Assert.Equal(Color.Red.ToArgb(), Pixel(lMap, 10, 500));
			}
		}

		// A source in latitude and longitude, two tiles wide at level 0, is tiled over its bounds (the world).
		[Fact]
		public void LatLonSourceIsTiledOverItsBounds()
		{
			using (LoopbackServer lServer = TileServer())
			using (AppSession lApp = NewApp())
			{
				// The EPSG:4326 grid is two tiles wide and one tall at level 0, so its row count
				// is 2^z at each level, like the XYZ grid. The server's north/south split
				// therefore still falls on the equator.
				WriteSources(FileSysUtils.GetCustomOnlineDataSourceFilename(), FreeOsmName, lServer.Url + "%z/%x/%y.png",
					"<NativeProj>EPSG:4326</NativeProj>\n<Level0TileCols>2</Level0TileCols>\n<Level0TileRows>1</Level0TileRows>\n");
				OpenSources(lApp);
				lApp.Run("item layout_online_data_source_list 0", "item layout_online_data_source_list 0", "tap button_ok", "wait 3000");
				Assert.Single(Map.Instance.GetOnlineOverlays(true));

				// northern tiles (red) above southern ones (blue)
				string lShot = System.IO.Path.Combine(lApp.DataDir, "map.png");
				lApp.Run("shot " + lShot);
				Bitmap lMap = BitmapFactory.DecodeFile(lShot);
				// The two sample points lie above and below the equator line in the screenshot.
				Assert.Equal(Color.Red.ToArgb(), Pixel(lMap, 360, 560));
				Assert.Equal(Color.Blue.ToArgb(), Pixel(lMap, 360, 720));
			}
		}

		[Fact]
		public void UnreachableBuiltInListLeavesNothingToSelect()
		{
			using (AppSession lApp = NewApp())
			{
				// No custom list is written, and the built-in list cannot be fetched, so the view
				// has no groups.
				OpenSources(lApp);
				string lOut = lApp.Run("dump", "tap button_ok", "dump");
				// After "\r" is removed, the expected text ends right after the id. That means the
				// current-group label has no text.
				Assert.Contains("TextView #layout_online_data_currentGroupText\n", lOut.Replace("\r", ""));
				Assert.Contains("\"Select data source\"", lOut);
				Assert.Empty(Map.Instance.GetOnlineOverlays(true));
			}
		}

		[Fact]
		public void CustomTileSourceNeedsProAndIsSavedBehindTheCheck()
		{
			using (AppSession lApp = NewApp())
			{
				OnlineDataView lView = OpenSources(lApp);
				// The Add button shows the Pro Module message instead of the type menu. button1
				// dismisses it.
				Assert.Contains(Localization.GetString("pm_required_add_cust_source"), lApp.Run("tap layout_online_data_add", "dump"));
				lApp.Run("tap button1");

				ShowTypeMenu(lView);
				// Type 1 in the list is the tile (OSM) source, which opens
				// OsmOnlineDataSourceView.
				string lOut = lApp.Run("item list_source_types 1", "tap button_ntrip_sel_ok", "dump");
				Assert.Contains("window opened: OsmOnlineDataSourceView", lOut);
				// An ftp address is refused when OK is pressed, and the view stays open.
				lOut = lApp.Run("item vListView 0", "text TextEditValue ftp://nowhere", "tap OK", "tap vOK", "dump");
				Assert.Contains("\"Check the URL format.\"", lOut);
				// An http template with %z, %x and %y is accepted. The app then asks for a name,
				// and the view closes once one is given.
				lOut = lApp.Run("tap button1", "item vListView 0", "text TextEditValue http://127.0.0.1:9/t/%z/%x/%y.png", "tap OK", "tap vOK",
					"text TextEditValue My tiles", "tap OK", "dump");
				Assert.Contains("window closed: OsmOnlineDataSourceView", lOut);
				// without a licence every source is filed under the one free group
				Assert.Contains("row 0: \"My tiles\"", lApp.Run("item layout_online_data_source_list 0", "dump"));

				// The new source is written to the custom source file with its name and template,
				// and stays there until it is deleted.
				string lXml = File.ReadAllText(FileSysUtils.GetCustomOnlineDataSourceFilename());
				Assert.Contains("My tiles", lXml);
				Assert.Contains("http://127.0.0.1:9/t/%z/%x/%y.png", lXml);

				// deleting it takes it out of the list and the file
				lOut = lApp.Run("item layout_online_data_source_list 0", "tap layout_online_data_delete", "dump");
				Assert.DoesNotContain("My tiles", lOut);
				Assert.DoesNotContain("My tiles", File.ReadAllText(FileSysUtils.GetCustomOnlineDataSourceFilename()));
			}
		}

		[Fact]
		public void CustomWmsSourceListsTheServerLayersAndBuildsTileUrls()
		{
			using (LoopbackServer lServer = WmsServer())
			using (AppSession lApp = NewApp())
			{
				ShowTypeMenu(OpenSources(lApp));
				string lOut = lApp.Run("item list_source_types 2", "tap button_ntrip_sel_ok", "tap wms_source_connect_button", "dump");
				Assert.Contains("window opened: WmsOnlineDataSourceView", lOut);
				Assert.Contains("\"Get layers\"", lOut);
				// The address carries its own query (map=x). The later asserts show it is kept in
				// the GetCapabilities request and stored only once.
				lOut = lApp.Run("tap button1", "item wms_source_content 0", "text TextEditValue " + lServer.Url + "wms?map=x", "tap OK",
					"tap wms_source_connect_button", "tap wms_source_connect_button", "dump");
				// The layer list shows the nested WMS layer as "Root | Roads".
				Assert.Contains("\"Root | Roads\"", lOut);
				Assert.Contains(lServer.Requests, r => r.Contains("REQUEST=GetCapabilities", StringComparison.OrdinalIgnoreCase) && r.Contains("map=x"));
				lOut = lApp.Run("item wms_source_content 7", "tap nav_bar_ok_button", "text TextEditValue My WMS", "tap OK", "dump");
				Assert.Contains("window closed: WmsOnlineDataSourceView", lOut);
				string lXml = File.ReadAllText(FileSysUtils.GetCustomOnlineDataSourceFilename());
				Assert.Contains("My WMS", lXml);
				Assert.Contains("roads", lXml);
				// connecting twice keeps the address's query once
				Assert.DoesNotContain("map=x&map=x", lXml);

				// the layer made from the saved entry asks the GetMap address for its tiles
				OnlineDataSource lSource = new OnlineDataSource();
				// A source like the saved entry, built by hand. mServiceName "WMS&map=x" carries
				// the extra query. It ends up as "SERVICE=WMS&map=x" in the GetMap address.
				lSource.mType = OnlineDataSource.Type.WMS;
				lSource.mName = "My WMS";
				lSource.mGetCapsURL = lServer.Url + "wms";
				lSource.mServiceName = "WMS&map=x";
				lSource.mLayerNameStyleList.Add(new OnlineDataSource.LayerNameStyle { mName = "roads", mStyle = "" });
				Assert.True(MainActivity.Instance.MainView.AddOnlineDataLayer(lSource, FullBounds(lSource)));
				OnlineRasterOverlay lLayer = Map.Instance.GetOnlineOverlays(true)[0];
				string lUrl = TileUrl(lLayer, 0);
				// The base here is the GetMap address from the capabilities (https on port 9), not
				// the server's own address.
				Assert.StartsWith("https://127.0.0.1:9/wms?VERSION=1.1.1&SERVICE=WMS&map=x&REQUEST=GetMap", lUrl);
				Assert.Contains("&LAYERS=roads&", lUrl);
			}
		}

		[Fact]
		public void ProtectedWmsLayerAsksForALoginAndReloadsWithIt()
		{
			using (LoopbackServer lServer = WmsServer("ann"))
			using (AppSession lApp = NewApp())
			{
				// Added without a login while the server demands one, so the layer reports that a
				// login is needed.
				OnlineDataSource lSource = new OnlineDataSource();
				lSource.mType = OnlineDataSource.Type.WMS;
				lSource.mName = "Closed WMS";
				lSource.mGetCapsURL = lServer.Url + "wms";
				lSource.mServiceName = "WMS";
				lSource.mLayerNameStyleList.Add(new OnlineDataSource.LayerNameStyle { mName = "roads", mStyle = "" });
				Assert.True(MainActivity.Instance.MainView.AddOnlineDataLayer(lSource, FullBounds(lSource)));
				OnlineRasterOverlay lLayer = Map.Instance.GetOnlineOverlays(true)[0];
				Assert.True(lLayer.IsLoginNeeded());

				// After about 500 ms the LoginDialog is shown, naming the source.
				string lOut = lApp.Run("wait 500", "dump");
				Assert.Contains("window opened: LoginDialog", lOut);
				Assert.Contains("Closed WMS", lOut);
				// With the right login the dialog closes and the layer is loaded again. It then
				// needs no login, is not hidden and builds its GetMap URLs.
				lOut = lApp.Run("text LoginDialogUserNameEditText ann", "text LoginDialogPasswordEditText pw", "tap LoginDialogButtonPositive", "wait 500");
				Assert.Contains("window closed: LoginDialog", lOut);
				Assert.False(lLayer.IsLoginNeeded());
				Assert.False(lLayer.IsHidden());
				Assert.Contains("LAYERS=roads", TileUrl(lLayer, 0));
			}
		}

		[Fact]
		public void SavedImageryIsReusedWithoutTheServerAndCanBeDeleted()
		{
			string lSavedDir;
			string lOut;
			// The session outlives the tile server, so the second half runs with no server at all.
			using (AppSession lApp = NewApp())
			{
				using (LoopbackServer lServer = TileServer())
				{
					WriteSources(FileSysUtils.GetCustomOnlineDataSourceFilename(), FreeOsmName, lServer.Url + "%z/%x/%y.png");
					OpenSources(lApp);
					lApp.Run("item layout_online_data_source_list 0", "item layout_online_data_source_list 0", "tap button_ok", "wait 2000");
					// The source from the server is loaded first, because saving imagery needs an
					// online layer to save.
					Assert.Single(Map.Instance.GetOnlineOverlays(false));

					// the save menu's Pro Module check
					lApp.Run("tap MainMenu", "item MainMenuListView 3");
					object lSaveMenu = Android.Runtime.Host.Windows.Last();
					Assert.Equal("SaveMenuPopup", lSaveMenu.GetType().Name);
					lOut = lApp.Run("dump");
					// The "online" entry's position is found among the dumped rows, so the test
					// does not depend on the menu's order. Only lines containing "row " are
					// counted, so the index matches the list position.
					int lRow = lOut.Split('\n').Where(l => l.Contains("row ")).ToList().FindIndex(l => l.Contains("online", StringComparison.OrdinalIgnoreCase));
					// Choosing it shows the Pro Module message. button1 dismisses it.
					Assert.Contains("\"Saving online imagery requires", lApp.Run("item popup_options_list " + lRow, "dump"));
					lApp.Run("tap button1");

					// what the check guards: layer, zoom levels, name, then the tiles are stored
					object lInfo = lSaveMenu.GetType().GetField("mPendingExportInfo", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lSaveMenu);
					lInfo.GetType().GetMethod("Initialize").Invoke(lInfo, new object[] { ExportUtils.ExportInfo.ExportType.SaveOnlineImagery });
					lSaveMenu.GetType().GetMethod("SaveOnlineImageryGetLayer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(lSaveMenu, null);
					// Levels are chosen with "2" and the name is FreeOsmName, so the tiles go to a
					// folder of that name. The wait lets the download run.
					lOut = lApp.Run("text edit_value 2", "tap button_ok", "text TextEditValue " + FreeOsmName, "tap OK", "wait 3000");
					Assert.Contains("window closed: TextInputDialog", lOut);
					// Polls at most 50 times, 200 ms apart (about 10 s), for the saved sources
					// file to appear.
					for (int i = 0; i < 50 && !File.Exists(FileSysUtils.GetSavedOnlineDataSourceFilename()); i++)
					{
						lApp.Run("wait 200");
					}
				}
				lSavedDir = System.IO.Path.Combine(FileSysUtils.GetSavedOnlineDataDirectory(), FreeOsmName);
				// At least two PNG tiles were stored under the saved source's folder.
				Assert.True(Directory.GetFiles(lSavedDir, "*.png", SearchOption.AllDirectories).Length >= 2);
				Assert.Contains(FreeOsmName, File.ReadAllText(FileSysUtils.GetSavedOnlineDataSourceFilename()));

				// with the server gone, the saved source is drawn from the saved tiles
				File.Delete(FileSysUtils.GetCustomOnlineDataSourceFilename());
				OpenSources(lApp);
				lOut = lApp.Run("item layout_online_data_source_list 0", "item layout_online_data_source_list 0", "tap button_ok", "tap DialogOK", "wait 2000");
				Assert.Contains("window closed: OnlineDataView", lOut);
				OnlineRasterOverlayList lLayers = Map.Instance.GetOnlineOverlays(true);
				// Index 0 is the layer loaded from the server earlier and index 1 is the saved
				// source's layer.
				Assert.Equal(2, lLayers.Count);
				Assert.Equal(OnlineDataSource.SubType.Saved, lLayers[1].GetSource().mSubType);
				// The layer's private tile overlays are keyed by path. A key under the saved
				// folder shows that the tiles are read from disk.
				System.Collections.IDictionary lTiles = (System.Collections.IDictionary)typeof(OnlineRasterOverlay).GetField("mTileOverlays", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lLayers[1]);
				Assert.Contains(lTiles.Keys.Cast<string>(), k => k.StartsWith(lSavedDir));

				// a saved source in use is kept; once its layers are unloaded it goes with its tiles
				OpenSources(lApp);
				lOut = lApp.Run("item layout_online_data_source_list 0", "item layout_online_data_source_list 0", "tap layout_online_data_delete", "dump");
				// Deleting a saved source while a layer uses it is refused with the app's message.
				Assert.Contains("\"" + Localization.GetString("cannot_delete_saved_source_in_use") + "\"", lOut);
				lApp.Run("tap button1");
				// Unloads index 0 until no online layer is left. After that the delete goes
				// through, and removes the list entry, the folder and the source's line in the
				// saved file.
				while (Map.Instance.GetOnlineOverlays(true).Count > 0)
				{
					Map.Instance.UnloadOverlay(0);
				}
				lOut = lApp.Run("tap layout_online_data_delete", "dump");
				Assert.DoesNotContain(FreeOsmName, lOut);
				Assert.False(Directory.Exists(lSavedDir));
				Assert.DoesNotContain(FreeOsmName, File.ReadAllText(FileSysUtils.GetSavedOnlineDataSourceFilename()));
			}
		}

		private const string WmtsCaps = "<?xml version=\"1.0\"?>\n<Capabilities xmlns=\"http://www.opengis.net/wmts/1.0\" xmlns:ows=\"http://www.opengis.net/ows/1.1\" xmlns:xlink=\"http://www.w3.org/1999/xlink\" version=\"1.0.0\">" +
			"<ows:ServiceIdentification><ows:Title>Test</ows:Title><ows:ServiceType>OGC WMTS</ows:ServiceType></ows:ServiceIdentification>" +
			"<ows:OperationsMetadata><ows:Operation name=\"GetTile\"><ows:DCP><ows:HTTP><ows:Get xlink:href=\"https://127.0.0.1:9/wmts?\"/></ows:HTTP></ows:DCP></ows:Operation></ows:OperationsMetadata>" +
			"<Contents><Layer><ows:Title>Rivers</ows:Title><ows:Identifier>rivers</ows:Identifier>" +
			"<ows:WGS84BoundingBox><ows:LowerCorner>-180 -85</ows:LowerCorner><ows:UpperCorner>180 85</ows:UpperCorner></ows:WGS84BoundingBox>" +
			"<Style isDefault=\"true\"><ows:Identifier>default</ows:Identifier></Style><Format>image/png</Format>" +
			"<TileMatrixSetLink><TileMatrixSet>g</TileMatrixSet></TileMatrixSetLink></Layer>" +
			"<TileMatrixSet><ows:Identifier>g</ows:Identifier><ows:SupportedCRS>urn:ogc:def:crs:EPSG::3857</ows:SupportedCRS>" +
			"<TileMatrix><ows:Identifier>0</ows:Identifier><ScaleDenominator>559082264.0287178</ScaleDenominator><TopLeftCorner>-20037508.3427892 20037508.3427892</TopLeftCorner>" +
			"<TileWidth>256</TileWidth><TileHeight>256</TileHeight><MatrixWidth>1</MatrixWidth><MatrixHeight>1</MatrixHeight></TileMatrix>" +
			"<TileMatrix><ows:Identifier>1</ows:Identifier><ScaleDenominator>279541132.0143589</ScaleDenominator><TopLeftCorner>-20037508.3427892 20037508.3427892</TopLeftCorner>" +
			"<TileWidth>256</TileWidth><TileHeight>256</TileHeight><MatrixWidth>2</MatrixWidth><MatrixHeight>2</MatrixHeight></TileMatrix>" +
			"</TileMatrixSet></Contents></Capabilities>";

		[Fact]
		public void CustomWmtsSourceRetriesWithWmtsPathAndBuildsTileUrls()
		{
			byte[] lCaps = System.Text.Encoding.UTF8.GetBytes(WmtsCaps);
			using (LoopbackServer lServer = new LoopbackServer((aRequest, aResponse) =>
			{
				// only the /WMTS path answers
				if (!aRequest.Url.AbsolutePath.StartsWith("/svc/WMTS"))
				{
					// Anything outside /svc/WMTS gets 404. Connecting to ".../svc" therefore only
					// works if the app tries again with "/WMTS" appended.
					aResponse.StatusCode = 404;
					return new byte[0];
				}
				aResponse.ContentType = "application/xml";
				// A path ending in "/http" gets capabilities whose GetTile address uses http. Only
				// that href starts with "https:", so the namespaces are untouched.
				return aRequest.Url.AbsolutePath.EndsWith("/http") ? System.Text.Encoding.UTF8.GetBytes(WmtsCaps.Replace("https:", "http:")) : lCaps;
			}))
			using (AppSession lApp = NewApp())
			{
				ShowTypeMenu(OpenSources(lApp));
				string lOut = lApp.Run("item list_source_types 3", "tap button_ntrip_sel_ok", "item wms_source_content 0", "text TextEditValue " + lServer.Url + "svc",
					"tap OK", "tap wms_source_connect_button", "dump");
				// The address shown after connecting is the retried one, ending in svc/WMTS, and
				// that is the address saved to the file.
				Assert.Contains("\"" + lServer.Url + "svc/WMTS\"", lOut);
				Assert.Contains("\"Rivers\"", lOut);
				lOut = lApp.Run("item wms_source_content 5", "tap nav_bar_ok_button", "text TextEditValue My WMTS", "tap OK");
				Assert.Contains("window closed: WmsOnlineDataSourceView", lOut);
				Assert.Contains(lServer.Url + "svc/WMTS", File.ReadAllText(FileSysUtils.GetCustomOnlineDataSourceFilename()));

				OnlineDataSource lSource = new OnlineDataSource();
				lSource.mType = OnlineDataSource.Type.WMTS;
				lSource.mName = "My WMTS";
				lSource.mGetCapsURL = lServer.Url + "svc/WMTS";
				lSource.mServiceName = "WMTS";
				lSource.mLayerNameStyleList.Add(new OnlineDataSource.LayerNameStyle { mName = "rivers", mStyle = "" });
				Assert.True(MainActivity.Instance.MainView.AddOnlineDataLayer(lSource, FullBounds(lSource)));
				// Level 1 is asked for, so the URL must name TILEMATRIX=1, the second matrix in
				// "g".
				string lUrl = TileUrl(Map.Instance.GetOnlineOverlays(true)[0], 1);
				Assert.StartsWith("https://127.0.0.1:9/wmts?", lUrl);
				Assert.Contains("REQUEST=GetTile", lUrl);
				Assert.Contains("LAYER=rivers", lUrl);
				Assert.Contains("TILEMATRIX=1&", lUrl);
				// capabilities that give a plain http address get their tiles over http
				lSource.mGetCapsURL = lServer.Url + "svc/WMTS/http";
				// A second layer from the "/http" capabilities is added. It is the overlay at
				// index 1, and its tiles use the http address.
				Assert.True(MainActivity.Instance.MainView.AddOnlineDataLayer(lSource, FullBounds(lSource)));
				Assert.StartsWith("http://127.0.0.1:9/wmts?", TileUrl(Map.Instance.GetOnlineOverlays(true)[1], 1));
			}
		}

		[Fact]
		public void WmsServerNeedingALoginIsAskedWithTheUsersLogin()
		{
			using (LoopbackServer lServer = WmsServer("ann"))
			using (AppSession lApp = NewApp())
			{
				ShowTypeMenu(OpenSources(lApp));
				string lOut = lApp.Run("item list_source_types 2", "tap button_ntrip_sel_ok", "item wms_source_content 0", "text TextEditValue " + lServer.Url + "wms",
					"tap OK", "tap wms_source_connect_button");
				Assert.Contains("window opened: LoginDialog", lOut);
				// A wrong password shows the check-your-login message and no layers. button1
				// dismisses it before the next attempt.
				lOut = lApp.Run("text LoginDialogUserNameEditText ann", "text LoginDialogPasswordEditText bad", "tap LoginDialogButtonPositive", "dump");
				Assert.Contains("\"" + Localization.GetString("check_user_name_and_password") + "\"", lOut);
				// Connecting again opens the LoginDialog again. The right login then lists the
				// layers.
				lOut = lApp.Run("tap button1", "tap wms_source_connect_button", "text LoginDialogUserNameEditText ann", "text LoginDialogPasswordEditText pw",
					"tap LoginDialogButtonPositive", "dump");
				Assert.Contains("\"Root | Roads\"", lOut);
			}
		}

		private static OnlineDataSource.LoadBoundsOptions FullBounds(OnlineDataSource aSource)
		{
			// Options to load the layer over the source's own bounds, which AddOnlineDataLayer
			// takes with the source.
			OnlineDataSource.LoadBoundsOptions lOptions = new OnlineDataSource.LoadBoundsOptions();
			lOptions.Set(aSource, OnlineDataSource.LoadBoundsType.Source, 25);
			return lOptions;
		}

		// The address the layer's downloader asks for the first tile at aLevel.
		private static string TileUrl(OnlineRasterOverlay aLayer, uint aLevel)
		{
			// Calls the layer's private GetTileDownloadUrl for tile (aLevel, 0, 0). It then
			// resolves that path against the downloader's private base address, so the asserts see
			// the whole address that would be requested.
			MethodInfo lMethod = aLayer.GetType().GetMethod("GetTileDownloadUrl", BindingFlags.Instance | BindingFlags.NonPublic);
			string lPath = (string)lMethod.Invoke(aLayer, new object[] { new OnlineRasterOverlay.TileID(aLevel, 0, 0), false });
			object lDownloader = typeof(OnlineRasterOverlay).GetField("mTileDownloader", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(aLayer);
			string lBase = (string)typeof(TileDownloader).GetField("mBaseURL", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lDownloader);
			return new Uri(new Uri(lBase), lPath).OriginalString;
		}
	}
}

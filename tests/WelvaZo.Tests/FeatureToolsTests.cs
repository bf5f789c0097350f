using System;
using System.IO;
using SkiaSharp;
using WelvaZo.Core;
using WelvaZo.Droid;
using Xunit;
using static WelvaZo.Tests.TestMaps;

namespace WelvaZo.Tests
{
	public class FeatureToolsTests
	{
		// Opens a GeoPackage of one point layer "sites" near Lake Bled: two wells (14.08 E 46.35 N, 14.10 E 46.37 N)
		// and a spring (14.09 E 46.36 N), with the attribute KIND.
		private static void OpenMap(AppSession aApp)
		{
			string lFile = Path.Combine(aApp.DataDir, "sites.gpkg");
			Assert.True(GeoPackageDatabase.CreateDatabase(lFile));
			GeoPackageDatabase lDB = new GeoPackageDatabase();
			Assert.True(lDB.Open(lFile));
			GeoPackageDatabase.AttributeTypeList lTypes = new GeoPackageDatabase.AttributeTypeList();
			lTypes.Add(new GeoPackageDatabase.AttributeType { mName = "KIND" });
			Assert.True(lDB.CreateFeatureTable("sites", WkbGeometry.GeometryType.Point, lTypes));
			Assert.True(lDB.AddUserDataTable("sites", GeoPackageDatabase.TableGeometryType.Vector, 4326, new Rectangle2Dd(14.08, 46.35, 14.10, 46.37)));
			Assert.True(lDB.RegisterGeometry("sites", "geometry", "POINT", 4326));
			foreach (string lSite in new string[] { "14.08 46.35 well", "14.10 46.37 well", "14.09 46.36 spring" })
			{
				string[] lParts = lSite.Split(' ');
				AttrValueList lAttrs = new AttrValueList();
				lAttrs.Add("KIND", lParts[2]);
				Assert.True(lDB.AddFeatureData("sites", lAttrs, Geometry(1, double.Parse(lParts[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(lParts[1], System.Globalization.CultureInfo.InvariantCulture))));
			}
			lDB.Close();
			aApp.Run("open " + lFile, "wait 500");
			Assert.True(MainActivity.Instance.MainView.IsDataLoaded());
		}

		// A JPEG photo with an EXIF block giving the time it was taken and its GPS position (north-east).
		internal static void MakeGeotaggedJpeg(string aFile, double aLat, double aLon, string aDateTime)
		{
			byte[] lJpeg;
			using (SKBitmap lBitmap = new SKBitmap(64, 48))
			{
				lBitmap.Erase(SKColors.SkyBlue);
				lJpeg = lBitmap.Encode(SKEncodedImageFormat.Jpeg, 80).ToArray();
			}
			MemoryStream lTiff = new MemoryStream();
			BinaryWriter lW = new BinaryWriter(lTiff);
			// header, IFD0 at 8: DateTime (string at 38) and the GPS IFD pointer (58)
			lW.Write(new byte[] { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0 });
			lW.Write((short)2);
			Entry(lW, 0x0132, 2, 20, 38);
			Entry(lW, 0x8825, 4, 1, 58);
			lW.Write(0);
			lW.Write(System.Text.Encoding.ASCII.GetBytes(aDateTime + "\0"));
			// GPS IFD at 58: refs inline, the rationals at 112 and 136
			lW.Write((short)4);
			Entry(lW, 1, 2, 2, 'N');
			Entry(lW, 2, 5, 3, 112);
			Entry(lW, 3, 2, 2, 'E');
			Entry(lW, 4, 5, 3, 136);
			lW.Write(0);
			foreach (double lDeg in new double[] { aLat, aLon })
			{
				int lD = (int)lDeg, lM = (int)((lDeg - lD) * 60);
				int lS = (int)Math.Round(((lDeg - lD) * 60 - lM) * 60 * 100);
				lW.Write(lD); lW.Write(1); lW.Write(lM); lW.Write(1); lW.Write(lS); lW.Write(100);
			}
			byte[] lExif = lTiff.ToArray();
			using (FileStream lOut = File.Create(aFile))
			{
				lOut.Write(lJpeg, 0, 2);
				int lLen = 2 + 6 + lExif.Length;
				lOut.Write(new byte[] { 0xFF, 0xE1, (byte)(lLen >> 8), (byte)lLen });
				lOut.Write(System.Text.Encoding.ASCII.GetBytes("Exif\0\0"));
				lOut.Write(lExif);
				lOut.Write(lJpeg, 2, lJpeg.Length - 2);
			}
		}

		private static void Entry(BinaryWriter aW, ushort aTag, ushort aType, int aCount, int aValue)
		{
			aW.Write(aTag);
			aW.Write(aType);
			aW.Write(aCount);
			aW.Write(aValue);
		}

		// The picture points of the map: PFC_CAMERA points with their IMAGE_LINK.
		private static FeatureList PicturePoints()
		{
			FeatureList lPoints = new FeatureList();
			foreach (Feature lFeature in Map.Instance.GetFeatures(true, false, false, false, false))
			{
				if (lFeature.GetAttributeValue("IMAGE_LINK") != "")
				{
					lPoints.Add(lFeature);
				}
			}
			return lPoints;
		}

		[Fact]
		public void GeotaggedPhotosInTheViewBecomePicturePointsThatSurviveSaveAndReopen()
		{
			using (AppSession lApp = new AppSession())
			{
				OpenMap(lApp);
				// the third photo lies east of the view
				string lDcim = Path.Combine(lApp.DataDir, "external", "DCIM", "Camera");
				Directory.CreateDirectory(lDcim);
				MakeGeotaggedJpeg(Path.Combine(lDcim, "c.jpg"), 46.3650, 14.2000, "2024:05:01 12:00:00");
				string lOut = lApp.Run("tap feature_create_button", "item select_dialog_listview 0", "item list 4", "wait 500", "dump", "tap button1");
				Assert.Contains("No geotagged photos were found in the bounds.", lOut);
				Assert.Contains("window closed: PhotoPickerView", lOut);
				MakeGeotaggedJpeg(Path.Combine(lDcim, "a.jpg"), 46.3650, 14.0900, "2024:05:01 10:00:00");
				MakeGeotaggedJpeg(Path.Combine(lDcim, "b.jpg"), 46.3600, 14.0950, "2024:05:01 11:00:00");
				lOut = lApp.Run("tap feature_create_button", "item select_dialog_listview 0", "item list 4", "wait 500", "dump");
				Assert.Contains("row 0: \"46.36000 N, 14.09500 E\" \"05/01/2024, 11:00:00\"", lOut);
				Assert.Contains("row 1: \"46.36500 N, 14.09000 E\"", lOut);
				Assert.DoesNotContain("row 2:", lOut);
				lOut = lApp.Run("tap PPSelectAllButton", "dump", "tap PPOKButton", "wait 800");
				Assert.Contains("\"2 selected\"", lOut);

				FeatureList lPoints = PicturePoints();
				Assert.Equal(2, lPoints.Count);
				Assert.Equal("Picture points", lPoints[0].GetParent().GetDescription());
				SaveAndReopen(lApp, "photos");
				lPoints = PicturePoints();
				Assert.Equal(2, lPoints.Count);
				foreach (Feature lPoint in lPoints)
				{
					Point2Dd lScreen = OnScreen(((FeaturePoint)lPoint).GetPositionGlobal());
					Assert.True(Map.CoordinateMapper.GetViewportBounds().IsPointInRect(lScreen));
					Assert.NotEqual(PixelBeside(lApp, lPoint, 40, 0), PixelBeside(lApp, lPoint, 0, 0));
				}
			}
		}

		// The points of the layer "sites" with the given KIND.
		private static FeatureList Sites(string aKind)
		{
			FeatureList lSites = new FeatureList();
			foreach (Feature lFeature in Map.Instance.GetFeatures(true, false, false, false, false))
			{
				if (lFeature.GetAttributeValue("KIND") == aKind)
				{
					lSites.Add(lFeature);
				}
			}
			return lSites;
		}

		// The colour the map shows aDx, aDy pixels from where aFeature is drawn.
		private static SKColor PixelBeside(AppSession aApp, Feature aFeature, int aDx, int aDy)
		{
			string lFile = Path.Combine(aApp.DataDir, "shot.png");
			aApp.Run("wait 300", "shot " + lFile);
			Point2Dd lScreen = OnScreen(((FeaturePoint)aFeature).GetPositionGlobal());
			using (SKBitmap lShot = SKBitmap.Decode(lFile))
			{
				return lShot.GetPixel((int)Math.Round(lScreen.X) + aDx, (int)Math.Round(lScreen.Y) + aDy);
			}
		}

		[Fact]
		public void SearchByAttributeValueHighlightsTheResultsWhichCanBeUnselectedOrDeleted()
		{
			using (AppSession lApp = new AppSession())
			{
				OpenMap(lApp);
				Feature lWell = Sites("well")[0];
				// a point is drawn as a dot; selected, as a square whose corners lie 8 pixels off
				SKColor lBackground = PixelBeside(lApp, lWell, 8, 8);
				string lOut = lApp.Run("tap toolbox_button", "item ToolboxMenu_List 4", "tap feature_search_button", "dump");
				Assert.Contains("row 2: \"KIND\"", lOut);
				lOut = lApp.Run("item FeatureSearchAttribute 2", "dump", "item FeatureSearchValue 1", "tap FeatureSearchOK");
				Assert.Contains("row 0: \"spring\"", lOut);
				Assert.Contains("row 1: \"well\"", lOut);
				Assert.True(lWell.IsSelected());
				Assert.NotEqual(lBackground, PixelBeside(lApp, lWell, 8, 8));

				// with results, the search button offers to unselect or delete them
				lOut = lApp.Run("tap feature_search_button", "dump", "item select_dialog_listview 1");
				Assert.Contains("\"2 selected\"", lOut);
				Assert.False(lWell.IsSelected());
				Assert.Equal(lBackground, PixelBeside(lApp, lWell, 8, 8));
				lOut = lApp.Run("tap feature_search_button", "dump");
				Assert.Contains("window opened: FeatureSearchView", lOut);
				lApp.Run("item FeatureSearchAttribute 2", "item FeatureSearchValue 1", "tap FeatureSearchOK", "tap feature_search_button", "item select_dialog_listview 2");
				Assert.True(lWell.IsDeleted());
				Assert.Equal(0, MainActivity.Instance.MainView.SearchController_GetNumSelectedFeatures());
				Assert.Equal(lBackground, PixelBeside(lApp, lWell, 0, 0));

				SaveAndReopen(lApp, "searched");
				Assert.Empty(Sites("well"));
				Assert.Single(Sites("spring"));
			}
		}

		[Fact]
		public void SearchListsNamesAndDescriptionsOfTheFeatureTypesSwitchedOn()
		{
			using (AppSession lApp = new AppSession())
			{
				lApp.Run("tap LoadDefaultDataButton", "wait 500");
				string lOut = lApp.Run("tap toolbox_button", "item ToolboxMenu_List 4", "tap feature_search_button", "item FeatureSearchAttribute 0", "dump");
				Assert.Contains("row 0: \"Bled Castle\"", lOut);
				Assert.Contains("row 4: \"Lakeside Trail\"", lOut);
				// without points and lines only the area is left; the type toggle empties the values
				lOut = lApp.Run("tap FeatureSearchPoints", "tap FeatureSearchLines", "dump");
				Assert.DoesNotContain("Bled Castle", lOut);
				lOut = lApp.Run("item FeatureSearchAttribute 0", "dump");
				Assert.Contains("row 0: \"Lake Bled\"", lOut);
				Assert.DoesNotContain("Lakeside Trail", lOut);
				// the descriptions are the feature types
				lOut = lApp.Run("tap FeatureSearchPoints", "tap FeatureSearchLines", "item FeatureSearchAttribute 1", "dump", "item FeatureSearchValue 1", "tap FeatureSearchOK");
				Assert.Contains("row 1: \"Church\"", lOut);
				Assert.Equal(1, MainActivity.Instance.MainView.SearchController_GetNumSelectedFeatures());
				Assert.True(FindFeature("Church of the Assumption").IsSelected());
			}
		}

		// INDEX_IN_LAYER: "renumber" only touches features that have it, "assign" numbers every feature of the
		// layer, points, lines and areas each from 1; deleted features are skipped.
		[Fact]
		public void IndexAttributesAreAssignedAndRenumberedFromTheControlCenter()
		{
			using (AppSession lApp = new AppSession())
			{
				OpenMap(lApp);
				string lOut = LayerOption(lApp, 11);
				Assert.Contains("Attribute INDEX_IN_LAYER updated.", lOut);
				Assert.Equal("", Sites("spring")[0].GetAttributeValue("INDEX_IN_LAYER"));
				lOut = LayerOption(lApp, 10);
				Assert.Contains("Attribute INDEX_IN_LAYER added.", lOut);
				Assert.Equal("1", Sites("well")[0].GetAttributeValue("INDEX_IN_LAYER"));
				Assert.Equal("2", Sites("well")[1].GetAttributeValue("INDEX_IN_LAYER"));
				Assert.Equal("3", Sites("spring")[0].GetAttributeValue("INDEX_IN_LAYER"));
				// the first well deleted: renumbering closes the gap
				Sites("well")[0].SetDeleted(true, true);
				LayerOption(lApp, 11);
				Assert.Equal("1", Sites("well")[0].GetAttributeValue("INDEX_IN_LAYER"));
				Assert.Equal("2", Sites("spring")[0].GetAttributeValue("INDEX_IN_LAYER"));

				SaveAndReopen(lApp, "indexed");
				Assert.Equal("1", Sites("well")[0].GetAttributeValue("INDEX_IN_LAYER"));
				Assert.Equal("2", Sites("spring")[0].GetAttributeValue("INDEX_IN_LAYER"));
			}
		}

		// Opens the Control Center's options of the first layer, taps option row aRow and closes the message.
		private static string LayerOption(AppSession aApp, int aRow)
		{
			OpenLayerOptions(aApp, 0);
			string lOut = aApp.Run("item importChoiceListView " + aRow, "dump");
			aApp.Run("tap button1", "tap importChoiceCloseButton");
			return lOut;
		}

		[Fact]
		public void LongPressTakesAPhotoThatBecomesAPicturePointAtTheGpsFix()
		{
			using (AppSession lApp = new AppSession())
			{
				OpenMap(lApp);
				string lPhoto = Path.Combine(lApp.DataDir, "camera.jpg");
				MakeGeotaggedJpeg(lPhoto, 1, 1, "2024:05:01 10:00:00");
				// without a GPS fix the photo is taken but no point is made
				string lOut = lApp.Run("longpress 300 300", "result " + lPhoto, "wait 300");
				Assert.Contains("intent: Intent { act=android.media.action.IMAGE_CAPTURE", lOut);
				Assert.Empty(PicturePoints());

				lOut = lApp.Run("gps 46.365 14.085 512 4", "longpress 300 300", "result " + lPhoto, "wait 300");
				Assert.Contains("(waiting for result or cancel)", lOut);
				Feature lPoint = Assert.Single(PicturePoints());
				Assert.Equal("512", lPoint.GetAttributeValue("ELEVATION"));
				Assert.Equal("4.00 m", lPoint.GetAttributeValue("GPS_HORZ_ACC"));
				Assert.Equal(File.ReadAllBytes(lPhoto), File.ReadAllBytes(lPoint.GetAttributeValue("IMAGE_LINK")));
				// the photo is also kept in the gallery
				Assert.Equal(2, Directory.GetFiles(Path.Combine(lApp.DataDir, "external", "DCIM", "Camera")).Length);
				Assert.NotEqual(PixelBeside(lApp, lPoint, 40, 0), PixelBeside(lApp, lPoint, 0, 0));

				SaveAndReopen(lApp, "quick");
				lPoint = Assert.Single(PicturePoints());
				Point2Dd lLonLat = ((FeaturePoint)lPoint).GetPositionGlobal();
				Assert.True(CoordinateTransforms.GlobalProjection.ProjectPointToLatLon(ref lLonLat.X, ref lLonLat.Y));
				Assert.Equal(14.085, lLonLat.X, 5);
				Assert.Equal(46.365, lLonLat.Y, 5);
			}
		}

		// Strike and dip from the gravity vector g = (-2, -4, 8) with the phone's top pointing 30 degrees east of
		// north: dip = atan(|(gx, gy)| / gz) = atan(4.47 / 8) = 29.2; the surface falls towards (-gx, -gy), 26.6 degrees
		// right of the phone's top, so the dip azimuth is 30 + 26.6 = 56.6 and the strike 90 degrees left of it, 326.6
		// (all cut to whole degrees).
		[Fact]
		public void StrikeAndDipPointTakesItsAnglesFromTheGravitySensorAtTheGpsFix()
		{
			using (AppSession lApp = new AppSession())
			{
				OpenMap(lApp);
				string lOut = lApp.Run("tap feature_create_button", "item select_dialog_listview 0", "item list 5", "touch 360 600", "wait 400", "dump", "tap button1");
				Assert.Contains("The point was not added: the GPS accuracy is below the threshold.", lOut);
				lOut = lApp.Run("gps 46.365 14.085 512 4", "touch 360 600", "wait 400", "dump", "tap button1");
				Assert.Contains("Strike and dip not added: the device orientation is not available.", lOut);

				lOut = lApp.Run("sensor orientation 30 0 0", "sensor gravity -2 -4 8", "touch 360 600", "wait 400", "dump", "tap fe_button_ok");
				Assert.Contains("row 2: \"29\" \"Name\"", lOut);
				Assert.Contains("row 6: \"29\" \"DIP\"", lOut);
				Assert.Contains("row 7: \"56\" \"DIP_AZI\"", lOut);
				Assert.Contains("\"326\" \"STRIKE_AZI\"", lOut);
				Assert.NotEqual(PixelBeside(lApp, FindFeature("29"), 40, 0), PixelBeside(lApp, FindFeature("29"), 0, 0));

				SaveAndReopen(lApp, "geology");
				Feature lPoint = FindFeature("29");
				Assert.Equal("56", lPoint.GetAttributeValue("DIP_AZI"));
				Assert.Equal("326", lPoint.GetAttributeValue("STRIKE_AZI"));
			}
		}
	}
}

/*
 * Checks which files the map list offers, that a file of another format opened directly ends in
 * the app's load failure, that the crosshair readout follows the coordinate format setting, and
 * how StringUtils.ParseCoordinateString accepts and refuses text.
 */
using System.IO;
using WelvaZo.Core;
using Xunit;
using static WelvaZo.Tests.TestMaps;

namespace WelvaZo.Tests
{
	public class FormatRulesTests
	{
		[Fact]
		public void MapListShowsOnlyTheFormatsTheAppOpens()
		{
			using (AppSession lApp = new AppSession())
			{
				string lMaps = Path.Combine(lApp.DataDir, "internal", "files");
				// The extension match ignores case, so Hike.GMMP and Scan.Pdf are listed. The
				// .jp2, .jpg and trailing .bak names and the name without an extension are not.
				foreach (string lName in new string[] { "Hike.GMMP", "Parks.gpkg", "Scan.Pdf", "Ortho.jp2", "Old.gmmp.bak", "Photo.jpg", "notes" })
				{
					File.WriteAllText(Path.Combine(lMaps, lName), "x");
				}
				string lList = lApp.Run("tap OpenMapButton", "dump");
				Assert.Contains("row 1: \"Hike.GMMP\"", lList);
				Assert.Contains("row 2: \"Parks.gpkg\"", lList);
				Assert.Contains("row 3: \"Scan.Pdf\"", lList);
				// Having no row 4 means exactly these three files appear.
				Assert.DoesNotContain("row 4:", lList);
			}
		}

		[Fact]
		public void OpeningAFileOfAnotherFormatEndsInTheAppsMessage()
		{
			using (AppSession lApp = new AppSession())
			{
				string lFile = Path.Combine(lApp.DataDir, "scan.tif");
				File.WriteAllText(lFile, "II*");
				string lOut = lApp.Run("open " + lFile, "wait 500", "dump");
				Assert.Contains("\"Failed to load the map file.\"", lOut);
				// The failed open leaves no overlay behind.
				Assert.Equal(0, Map.Instance.GetOverlayCount());
			}
		}

		[Fact]
		public void CrosshairPositionShowsInTheChosenCoordinateFormat()
		{
			using (AppSession lApp = new AppSession())
			{
				lApp.Run("open " + MakePoints(lApp, "santiago.gpkg", -70.65, -33.9), "wait 500", "tap location_mode_button", "item PopupList 2", "wait 300");
				Assert.Contains("\"Cross:33.90000 S, 70.65000 W\"", lApp.Run("dump"));

				// Settings: coordinate format d° mm' ss.ss"
				lApp.Run("tap MainMenu", "item MainMenuListView 8", "item list 9", "item DialogList 2", "tap DialogOK", "tap back_button", "wait 300");
				// 33.9° is 33° 54' because 0.9 × 60 = 54, and 70.65° is 70° 39' because 0.65 × 60
				// = 39; S and W carry the signs.
				Assert.Contains("\"Cross:33\u00B0 54' 00.00\" S, 70\u00B0 39' 00.00\" W\"", lApp.Run("dump"));
			}
		}

		[Fact]
		public void CoordinateTextIsReadInEveryFormAndBadTextIsRefused()
		{
			// The Bing geocoder's answers (AddressFinder) and GeoPDF attributes are read with this
			// rule; both sources are out of reach here (no network, QuickPDF locked).
			double lVal = 0;
			Assert.True(StringUtils.ParseCoordinateString("45.5", ref lVal, true, true, false));
			Assert.Equal(45.5, lVal);
			Assert.True(StringUtils.ParseCoordinateString("45\u00B030'15.5\"S", ref lVal, true, true, false));
			// 45 + 30/60 + 15.5/3600 ≈ 45.504306, and S makes it −45.504306.
			Assert.Equal(-(45 + 30 / 60.0 + 15.5 / 3600.0), lVal, 12);
			Assert.True(StringUtils.ParseCoordinateString("W 122 15", ref lVal, true, false, true));
			Assert.Equal(-122.25, lVal, 12);
			Assert.True(StringUtils.ParseCoordinateString("-179.5", ref lVal, false, false, false));
			Assert.Equal(-179.5, lVal);

			lVal = 7;
			foreach (string lBad in new string[] { "N -45", "45 60", "45.5 30", "91", "45 30 10 5", "", "abc" })
			{
				Assert.False(StringUtils.ParseCoordinateString(lBad, ref lVal, true, true, false), lBad);
			}
			// With the first flag true, 91 fails. With it false, −179.5 passes and 181 fails.
			Assert.False(StringUtils.ParseCoordinateString("45 30", ref lVal, false, true, false));
			Assert.False(StringUtils.ParseCoordinateString("45.5", ref lVal, true, true, true));
			Assert.False(StringUtils.ParseCoordinateString("181", ref lVal, true, false, false));
			// Each refusal leaves the ref value untouched, so the 7 set before survives all of
			// them.
			Assert.Equal(7, lVal);
		}
	}
}

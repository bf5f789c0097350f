using System;
using System.IO;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Bitmap = Android.Graphics.Bitmap;
using WelvaZo.Core;
using WelvaZo.Droid;
using Xunit;
using static WelvaZo.Tests.TestMaps;

namespace WelvaZo.Tests
{
	public class MapViewTests
	{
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
				lApp.Run("open " + MakeMap(lApp, false));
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

		[Fact]
		public void AnAreaOfAnUnknownTypeHasItsOutlineDrawn()
		{
			using (AppSession lApp = new AppSession())
			{
				lApp.Run("tap LoadDefaultDataButton");
				Settle(lApp);
				// Lake Bled: the midpoint of its first edge on the screen is drawn over the background
				PolyPoint lRing = ((FeatureArea)FindFeature("Lake Bled")).GetPointsGlobal();
				bool lChecked = false;
				for (int i = 1; i < lRing.Count && !lChecked; ++i)
				{
					Point2Dd lA = OnScreen(lRing[i - 1]);
					Point2Dd lB = OnScreen(lRing[i]);
					int lX = ((int)Math.Round(lA.X) + (int)Math.Round(lB.X)) / 2, lY = ((int)Math.Round(lA.Y) + (int)Math.Round(lB.Y)) / 2;
					if (lX > 0 && lX < 720 && lY > 0 && lY < 1280)
					{
						Assert.NotEqual("FFF8F8F8", ShotPixel(lApp, lX, lY));
						lChecked = true;
					}
				}
				Assert.True(lChecked, "no edge of the lake lies on the screen");
			}
		}

		[Fact]
		public void LocationDisplayModesShowCrosshairAndGps()
		{
			using (AppSession lApp = OpenMap(false))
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

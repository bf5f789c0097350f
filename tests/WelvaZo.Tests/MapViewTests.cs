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

		private static Point2Di OnScreen(Point2Dd aPoint)
		{
			Map.CoordinateMapper.MapToViewport(ref aPoint);
			return new Point2Di((int)Math.Round(aPoint.X), (int)Math.Round(aPoint.Y));
		}

		[Fact]
		public void AreasPointsAndTranslucentRastersAreDrawn()
		{
			using (AppSession lApp = OpenMap(false))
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

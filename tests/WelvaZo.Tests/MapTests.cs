/*
 * Map drawing and the layer-control view are checked on a map from OpenMap(true), using pixel
 * colours from ShotPixel and world bounds from the coordinate mapper, both read after Settle
 * follows an action. The layer tests open each layer's options by its row in the list and check
 * both the Map's state and the drawn result.
 */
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
	public class MapTests
	{
		/// <summary>
		/// Pixel colours come back as ARGB hex strings. Tile is what the raster draws and
		/// Background is the empty view.
		/// </summary>
		private const string Tile = "FF2060C0";
		private const string Background = "FFF8F8F8";

		[Fact]
		public void MapIsDrawnAndFollowsDragAndPinch()
		{
			using (AppSession lApp = OpenMap(true))
			{
				Assert.Equal(Tile, ShotPixel(lApp, 360, 640));
				Assert.Equal(Background, ShotPixel(lApp, 10, 10));
				// north is up: the south-west point lies low and left
				Point2Dd lPoint = OnScreen(new Point2Dd(10.025, 50.025));
				Assert.True(lPoint.X < 360 && lPoint.Y > 640);

				// a scroll that comes while a drawing task runs is ignored: the drag starts on a settled map
				Settle(lApp);
				Rectangle2Dd lBefore = Map.CoordinateMapper.GetWorldBounds();
				lApp.Run("drag 500 640 300 640");
				Settle(lApp);
				Rectangle2Dd lDragged = Map.CoordinateMapper.GetWorldBounds();
				// Dragging 200 px left on the 720 px-wide view moves the centre east by 200/720 of
				// the width, while Y stays the same.
				Assert.Equal(lBefore.Width() * 200 / 720, lDragged.Center().X - lBefore.Center().X, 3);
				Assert.Equal(lBefore.Center().Y, lDragged.Center().Y, 4);

				lApp.Run("pinch 360 640 2");
				Settle(lApp);
				// A pinch by 2 about the centre halves the visible width.
				Assert.Equal(lBefore.Width() / 2, Map.CoordinateMapper.GetWorldBounds().Width(), 3);
			}
		}

		[Fact]
		public void ControlCenterZoomsToALayerAndHome()
		{
			using (AppSession lApp = OpenMap(true))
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
			using (AppSession lApp = OpenMap(true))
			{
				Point2Dd lPoint = OnScreen(new Point2Dd(10.05, 50.05));
				// the raster (drawn last) hides under nothing; hiding it shows the background
				lApp.Run("tap overlay_control_button", "item importChoiceListView 1");
				Settle(lApp);
				// Row 1 of the list toggles the raster's visibility; the second tap below shows it
				// again.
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
				// After the move the raster is overlay 0 ("photo") and is drawn first, so the
				// black point symbol shows on top of it.
				Assert.Equal("FF000000", ShotPixel(lApp, (int)lPoint.X, (int)lPoint.Y));

				// remove the raster (now row 0), then the points: the map is closed
				lApp.Run("tap importChoiceCloseButton");
				OpenLayerOptions(lApp, 0);
				lApp.Run("item importChoiceListView 6");
				// Option row 6 removes the layer; with the raster gone, only "places" is left.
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
			using (AppSession lApp = OpenMap(true))
			{
				OpenLayerOptions(lApp, 1);
				lApp.Run("item importChoiceListView 9", "text edit_value 50", "tap button_ok");
				Settle(lApp);
				// The overlay stores the entered 50 as 256, and the centre pixel no longer matches
				// the raster's colour.
				Assert.Equal(256u, Map.Instance.GetOverlayTranslucency(1));
				Assert.NotEqual(Tile, ShotPixel(lApp, 360, 640));

				lApp.Run("item importChoiceListView 10", "item DialogList 1", "tap DialogOK");
				Assert.Equal(RasterOverlay.SamplingMethod.BilinearInterpolation, Map.Instance.GetOverlayResamplingMethod(1));
			}
		}

		[Fact]
		public void LayerMetadataDescriptionAndFeatureSelection()
		{
			using (AppSession lApp = OpenMap(true))
			{
				OpenLayerOptions(lApp, 0);
				Assert.True(Map.Instance.IsOverlayFeatureSelectable(0));
				lApp.Run("item importChoiceListView 7");
				// Option row 7 turns feature selection off for layer 0.
				Assert.False(Map.Instance.IsOverlayFeatureSelectable(0));

				string lMetadata = lApp.Run("item importChoiceListView 8", "dump");
				Assert.Contains("\"Metadata\"", lMetadata);
				Assert.Contains("test.gpkg", lMetadata);

				// Back on the main list, row 9 edits the description of layer 0.
				lApp.Run("tap overlayControlBack", "item importChoiceListView 9", "text TextEditValue Sites", "tap OK");
				Assert.Equal("Sites", Map.Instance.GetOverlayDescription(0));
				lApp.Run("tap overlayControlBack");
				Assert.Contains("\"Sites\"", lApp.Run("dump"));
			}
		}
	}
}

using System;
using Android.Widget;
using WelvaZo.Core;
using WelvaZo.Droid;
using Xunit;
using static WelvaZo.Tests.TestMaps;
using Bitmap = Android.Graphics.Bitmap;

namespace WelvaZo.Tests
{
	public class CompassScaleTests
	{
		// What the image view shows (the stand-in keeps the bitmap it was given).
		private static Bitmap Shown(ImageView aView)
		{
			return Field<Bitmap>(aView, "mBitmap");
		}

		// The scale bar's length in metres: its longest dark row (the bar, ticks included) times metres per pixel.
		private static double BarMeters(ScaleViewOverlay aScale, double aMetersPerPixel)
		{
			Bitmap lBitmap = Shown(aScale);
			int[] lPixels = new int[lBitmap.Width * lBitmap.Height];
			lBitmap.GetPixels(lPixels, 0, lBitmap.Width, 0, 0, lBitmap.Width, lBitmap.Height);
			int lLongest = 0;
			for (int y = 0; y < lBitmap.Height; ++y)
			{
				int lRun = 0;
				for (int x = 0; x < lBitmap.Width; ++x)
				{
					lRun = ((uint)lPixels[y * lBitmap.Width + x] >> 24) > 128 ? lRun + 1 : 0;
					lLongest = Math.Max(lLongest, lRun);
				}
			}
			return (lLongest - 1) * aMetersPerPixel;
		}

		[Fact]
		public void CompassTurnsWithTheSensorAndScaleBarFollowsTheZoom()
		{
			using (AppSession lApp = new AppSession())
			{
				// Compass on and placed bottom right in the settings, then the Getting Started map.
				lApp.Run("tap ConfigurationButton", "item list 13", "item list 14", "tap btnBottomRight", "tap btnOk",
					"tap back_button", "tap LoadDefaultDataButton", "wait 1500");
				MainView lView = MainActivity.Instance.MainView;
				CompassViewOverlay lCompass = Field<CompassViewOverlay>(lView, "mCompassViewOverlay");
				ScaleViewOverlay lScale = Field<ScaleViewOverlay>(lView, "mScaleViewOverlay");
				Assert.Equal(Configuration.ViewLocation.BottomRight, Map.Configuration.CompassViewLocation);

				// The needle (16 px square) turned by 45° fills a box about 1.41 times as wide; under 5° more it is
				// not redrawn; at 90° it is square again.
				Assert.Contains("CompassViewOverlay", lApp.Run("sensor orientation 45 0 0", "wait 100", "dump"));
				Bitmap lTurned = Shown(lCompass);
				Assert.InRange(lTurned.Width, 22, 23);
				Assert.True(lCompass.GetX() > 600 && lCompass.GetY() > 1000);
				lApp.Run("sensor orientation 48 0 0", "wait 100");
				Assert.Same(lTurned, Shown(lCompass));
				lApp.Run("sensor orientation 90 0 0", "wait 100");
				Assert.Equal(16, Shown(lCompass).Width);

				// The scale bar keeps the view's metres per pixel and draws a 1-2-5 length; zooming in by 2 halves both.
				double lBefore = MeasureUtils.GetViewMetersPerPixel();
				Assert.Equal(lBefore, Field<double>(lScale, "mCurrentPixelWidthMeters"));
				double lBarBefore = BarMeters(lScale, lBefore);
				lApp.Run("pinch 360 640 2", "wait 1500");
				double lAfter = MeasureUtils.GetViewMetersPerPixel();
				Assert.Equal(lBefore / 2, lAfter, 6);
				Assert.Equal(lAfter, Field<double>(lScale, "mCurrentPixelWidthMeters"));
				double lBarAfter = BarMeters(lScale, lAfter);
				Assert.Equal(200, lBarBefore, 0.5 + lBefore);
				Assert.Equal(100, lBarAfter, 0.5 + lAfter);
			}
		}
	}
}

using System;
using System.Diagnostics;
using System.IO;
using Bitmap = Android.Graphics.Bitmap;
using BitmapFactory = Android.Graphics.BitmapFactory;
using WelvaZo.Core;
using WelvaZo.Droid;
using Xunit;

namespace WelvaZo.Tests
{
	public class RasterTests
	{
		// A 32 x 32 JPEG 2000 image (red, green / blue, white quarters) made with opj_compress, on
		// UTM 33N with 10 m pixels: x 500000..500320, y 5000000..5000320. It is placed by a world
		// file, or with aGeoBox by a GeoJP2 box inside the file, as packaged JP2 layers are.
		private static string MakeJp2(string aDir, string aName, bool aGeoBox)
		{
			string lPpm = Path.Combine(aDir, aName + ".ppm");
			using (FileStream lFile = File.Create(lPpm))
			{
				byte[] lHeader = System.Text.Encoding.ASCII.GetBytes("P6\n32 32\n255\n");
				lFile.Write(lHeader, 0, lHeader.Length);
				for (int lRow = 0; lRow < 32; lRow++)
				{
					for (int lCol = 0; lCol < 32; lCol++)
					{
						Android.Graphics.Color lColor = Quarter(lRow < 16, lCol < 16);
						lFile.Write(new byte[] { lColor.R, lColor.G, lColor.B }, 0, 3);
					}
				}
			}
			string lJp2 = Path.Combine(aDir, aName + ".jp2");
			ProcessStartInfo lStart = new ProcessStartInfo("opj_compress", "-i " + lPpm + " -o " + lJp2 + " -n 3");
			lStart.RedirectStandardOutput = true;
			using (Process lProc = Process.Start(lStart))
			{
				lProc.StandardOutput.ReadToEnd();
				lProc.WaitForExit();
				Assert.Equal(0, lProc.ExitCode);
			}
			if (!aGeoBox)
			{
				File.WriteAllText(Path.Combine(aDir, aName + ".j2w"), "10\n0\n0\n-10\n500005\n5000315\n");
				return lJp2;
			}

			// GeoJP2: a uuid box, before the codestream box, holding a little-endian TIFF whose IFD has
			// ModelPixelScale (33550) and ModelTiePoint (33922) as doubles
			MemoryStream lBox = new MemoryStream();
			BinaryWriter lW = new BinaryWriter(lBox);
			lW.Write(new byte[4]);
			lW.Write(System.Text.Encoding.ASCII.GetBytes("uuid"));
			lW.Write(new byte[] { 0xb1, 0x4b, 0xf8, 0xbd, 0x08, 0x3d, 0x4b, 0x43, 0xa5, 0xae, 0x8c, 0xd7, 0xd5, 0xa6, 0xce, 0x03 });
			lW.Write(new byte[] { (byte)'I', (byte)'I', 42, 0 });
			lW.Write(8);
			lW.Write((ushort)2);
			foreach (int[] lTag in new int[][] { new int[] { 33550, 3, 38 }, new int[] { 33922, 6, 62 } })
			{
				lW.Write((ushort)lTag[0]);
				lW.Write((ushort)12);
				lW.Write(lTag[1]);
				lW.Write(lTag[2]);
			}
			lW.Write(0);
			foreach (double lVal in new double[] { 10, 10, 0, 0, 0, 0, 500000, 5000320, 0 })
			{
				lW.Write(lVal);
			}
			byte[] lBoxBytes = lBox.ToArray();
			lBoxBytes[2] = (byte)(lBoxBytes.Length >> 8);
			lBoxBytes[3] = (byte)lBoxBytes.Length;

			byte[] lData = File.ReadAllBytes(lJp2);
			int lPos = 0;
			while (System.Text.Encoding.ASCII.GetString(lData, lPos + 4, 4) != "jp2c")
			{
				lPos += lData[lPos] << 24 | lData[lPos + 1] << 16 | lData[lPos + 2] << 8 | lData[lPos + 3];
			}
			using (FileStream lFile = File.Create(lJp2))
			{
				lFile.Write(lData, 0, lPos);
				lFile.Write(lBoxBytes, 0, lBoxBytes.Length);
				lFile.Write(lData, lPos, lData.Length - lPos);
			}
			return lJp2;
		}

		private static Android.Graphics.Color Quarter(bool aTop, bool aLeft)
		{
			return aTop ? (aLeft ? Android.Graphics.Color.Red : new Android.Graphics.Color(0, 255, 0)) : (aLeft ? Android.Graphics.Color.Blue : Android.Graphics.Color.White);
		}

		private static JP2Overlay LoadJp2(string aFile)
		{
			// A packaged layer gets its projection from the package's PRJ text before Load
			JP2Overlay lLayer = new JP2Overlay(aFile);
			lLayer.SetNativeProjection(new UTMProjection(33, Datum.WGS_84, Unit.METERS));
			Assert.True(lLayer.Load());
			return lLayer;
		}

		private static void AssertBounds(GeographicOverlay aLayer)
		{
			Rectangle2Dd lBounds = aLayer.GetNativeBoundingRect();
			Assert.Equal(500000.0, lBounds.Left, 6);
			Assert.Equal(500320.0, lBounds.Right, 6);
			Assert.Equal(5000000.0, Math.Min(lBounds.Top, lBounds.Bottom), 6);
			Assert.Equal(5000320.0, Math.Max(lBounds.Top, lBounds.Bottom), 6);
		}

		[Fact]
		public void Jp2LayerLoadsInPlaceAndSurvivesAPackageSave()
		{
			using (AppSession lApp = new AppSession())
			{
				AssertBounds(LoadJp2(MakeJp2(lApp.DataDir, "byworldfile", false)));

				JP2Overlay lLayer = LoadJp2(MakeJp2(lApp.DataDir, "bygeobox", true));
				AssertBounds(lLayer);
				Map.Instance.AddOverlay(lLayer);
				TelriRiaPackageExportOptions lOptions = new TelriRiaPackageExportOptions();
				string lPackage = Path.Combine(lApp.DataDir, "raster.gmmp");
				MainActivity.Instance.Export(lPackage, lOptions, MainActivity.Instance.MainView.GetOverlaysForExport(lOptions, new StringList()));
				Assert.Contains("\"The map was saved.\"", lApp.Run("wait 1000", "dump"));

				// "Load saved file": the package is opened again, in place of the map
				string lShot = Path.Combine(lApp.DataDir, "map.png");
				lApp.Run("tap button1", "wait 1000", "shot " + lShot);
				OverlayList lOverlays = Map.Instance.GetOverlaysForExport(lOptions, new StringList());
				Assert.Single(lOverlays);
				Assert.IsType<JP2Overlay>(lOverlays[0]);
				AssertBounds(lOverlays[0]);

				// The map is fitted to the image: its quarters lie around the view's centre
				Bitmap lMap = BitmapFactory.DecodeFile(lShot);
				int[] lPixel = new int[1];
				foreach (int lDY in new int[] { -100, 100 })
				{
					foreach (int lDX in new int[] { -100, 100 })
					{
						lMap.GetPixels(lPixel, 0, 1, lMap.Width / 2 + lDX, lMap.Height / 2 + lDY, 1, 1);
						Assert.Equal(Quarter(lDY < 0, lDX < 0).ToArgb(), lPixel[0]);
					}
				}
			}
		}

		// A layer in latitude and longitude gives its pixel size in meters, as a package stores it.
		[Fact]
		public void GeographicLayerGivesItsPixelSizeInMeters()
		{
			using (AppSession lApp = TestMaps.OpenMap(false))
			{
				RasterOverlay.SpatialRes lSize = ((RasterOverlay)TestMaps.Overlays()[0]).GetPixelSizeMeters();
				Assert.Equal(0.0015625 * CoordinateTransforms.DegreesToMeters, lSize.ResY, 3);
				Assert.Equal(lSize.ResY * Math.Cos(50.05 * Math.PI / 180), lSize.ResX, 1);
			}
		}

		// Slope direction shading puts its water where the ground lies below the water level, whatever the aspect.
		[Fact]
		public void SlopeDirectionShadingTestsWaterByElevation()
		{
			ShaderInfo lInfo = new ShaderInfo();
			lInfo.mNormal = new Vector(0, 1, 1);
			lInfo.mElevMeter = 50;
			new SlopeDirectionShader().Shade(lInfo);
			Color lDry = lInfo.mPixelColor;
			lInfo.mIsWaterEnabled = true;
			lInfo.mWaterLevelMeter = 100;
			new SlopeDirectionShader().Shade(lInfo);
			Assert.NotEqual(lDry, lInfo.mPixelColor);
			Assert.Equal(50, lInfo.mElevMeter);
		}

		// A pixel set in a bottom-up BMP reads back at the same row.
		[Fact]
		public void BottomUpBmpPixelReadsBackWhereItWasSet()
		{
			using (AppSession lApp = new AppSession())
			{
				WelvaZo.Core.Bitmap lImage = new WelvaZo.Core.Bitmap();
				Assert.True(lImage.Create(2, 2, 32));
				string lFile = Path.Combine(lApp.DataDir, "up.bmp");
				Assert.True(lImage.SaveAsBMP(lFile));
				Assert.True(lImage.Load(lFile));
				Assert.True(lImage.IsBottomUp());
				Color lRed = new Color((byte)255, (byte)0, (byte)0);
				lImage.SetPixel(0, 1, lRed);
				Assert.True(lImage.GetPixel(0, 1, out Color lRead));
				Assert.Equal(lRed, lRead);
			}
		}
	}
}

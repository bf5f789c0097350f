/*
 * Shows a georeferenced image file held entirely in memory. Load runs the base load, reads the
 * full bitmap through Map.Instance.LoadImage, reads position data into the tie points and pixel
 * scale, and calls CompleteLoad, reporting and unloading on failure. Width and height read 0 while
 * no bitmap is held, so IsEmpty is true until a load succeeds. Export hands the work to
 * ExportUtils with the JPG format and the caller's quality.
 */
using System;
using System.Data.Common;

namespace WelvaZo.Core
{
	class JPGOverlay : RasterOverlay
	{
		public JPGOverlay(String aFilename) : base(aFilename)
		{
			mBitmap = null;
			mModelTiePoints = new Double[6];
			// The tie points start at zero and the pixel scale at 1 by 1; LoadHeader passes both
			// arrays to LoadPositionData.
			mPixelScale = new Double[2] { 1, 1 };
		}

		public override bool IsEmpty()
		{
			if (GetImageWidth() > 0 && GetImageHeight() > 0)
				return false;
			return true;
		}

		public override int GetImageWidth()
		{
			if (mBitmap == null)
				return 0;

			return mBitmap.Width();
		}

		public override int GetImageHeight()
		{
			if (mBitmap == null)
				return 0;

			return mBitmap.Height();
		}

		public override bool Load()
		{
			bool ret = false;
			try
			{
				// Each failed step throws, so a single catch reports it and a single cleanup path
				// unloads.
				if (!base.Load())
					throw new Exception("Error loading base class.");

				if (!Map.Instance.LoadImage(GetFilename(), ref mBitmap)) // loads the full-resolution data
					throw new Exception("Error loading PNG.");

				if (!LoadHeader())
					throw new Exception("Error loading PNG header.");

				ret = CompleteLoad();
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}

			if (!ret)
				Unload();

			return ret;
		}

		public override void Unload()
		{
			mBitmap = null;
			base.Unload();
		}

		public override Color GetRowColColor(int aRow, int aCol)
		{
			return mBitmap.GetPixel(aRow, aCol, true);
		}

		public override bool GetRowColColor(int aRow, int aCol, out Color aColor)
		{
			return mBitmap.GetPixel(aRow, aCol, out aColor);
		}

		public override void CalculateBoundingRect()
		{
			if (GetNativeBoundingRect().IsEmpty())
				CalculateBoundingRectFromTiePoints(mModelTiePoints, mPixelScale);
		}

		public static bool Export(String aFilename, RasterOverlayList aOverlays, Rectangle2Dd aExportBounds, int aExportPixWidth, int aExportPixHeight, int aQuality)
		{
			return ExportUtils.ExportRasterLayers(aFilename, FormatUtils.Format.JPG, aQuality, aOverlays, aExportBounds, aExportPixWidth, aExportPixHeight);
		}

		/// <summary>
		///  Determines whether the specified file actually has the correct signature for the format.
		/// </summary>
		public static bool IsValidType(String aFilename)
		{
			MemoryMappedFile tmpMem = null;
			try
			{
				tmpMem = new MemoryMappedFile();
				if (tmpMem.OpenReadOnlyFile(aFilename))
				{
					// Only the first two bytes are compared with the fixed signature. A failed
					// open, a short read or any exception gives false, and the mapping is closed
					// in every case.
					const uint headerLen = 2; // JPG type has a signature
					var headerDataShort = new byte[headerLen];
					if (tmpMem.Read(0, ref headerDataShort, headerLen) == headerLen)
					{
						var signature = new byte[] { 0xff, 0xd8 };
						for (int i = 0; i < headerLen; i++)
						{
							if (headerDataShort[i] != signature[i])
								return false;
						}
						return true;
					}
				}
			}
			catch
			{
			}
			finally
			{
				if (tmpMem != null) tmpMem.Close();
			}
			return false;
		}

		/// <summary>
		/// Virtual so that a derived class can read the position data another way.
		/// </summary>
		protected virtual bool LoadHeader()
		{
			return LoadPositionData(mModelTiePoints, mPixelScale);
		}

		private Bitmap mBitmap;

		private Double[] mModelTiePoints;
		private Double[] mPixelScale;
	} 
}

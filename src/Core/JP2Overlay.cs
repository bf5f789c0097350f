/*
 * Displays a georeferenced multi-resolution raster image through a display buffer. Load reads the
 * image size and magnification range through JP2Utils, takes a projection from the file if none is
 * set, fills the tie points and pixel scale, and ends with CompleteLoad, unloading on failure.
 * Draw asks GetRequiredDisplayBufferBounds for the image window and power-of-two magnification the
 * view needs, and refills the buffer only when it lacks them. OptimizedDraw then maps each invalid
 * screen pixel to an image row and column, samples it and blits packed rows. Export renders a set
 * of overlays into a bitmap, one row at a time.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;

namespace WelvaZo.Core
{
	public class JP2Overlay : RasterOverlay
	{
		public JP2Overlay(string aFilename) : base(aFilename)
		{
			exc.Assert(!String.IsNullOrEmpty(aFilename));
			// Initialize sets width and height to -1, so IsEmpty reports true until Load has read
			// the real size.
			Initialize();
		}

		public bool ParseImageSize(ref int aWidth, ref int aHeight)
		{
			bool ret = false;

			double verticalRes = 0, horizontalRes = 0;
			// Reads the size straight from the file without loading the layer; the two resolution
			// values it also fills are dropped.
			if (JP2Utils.GetFileInfo(GetFilename(), ref aWidth, ref aHeight, ref verticalRes, ref horizontalRes))
			{
				ret = true;
			}

			return ret;
		}

		public void OptimizedDraw(ref RenderState aRenderState)
		{
			var timer = new System.Diagnostics.Stopwatch();
			timer.Start();


			// Must run first so the cached row and column scales match the current bounding rect
			// and image size.
			SetupOptimizedDraw();

			var visibleBounds = new Rectangle2Dd();
			var invalidImageBounds = new Rectangle2Di();
			// Gives the area to repaint both in global coordinates and in screen pixels; an empty
			// global area means there is nothing to draw.
			CalculateInvalidRect(ref visibleBounds, ref invalidImageBounds, false);
			if (visibleBounds.IsEmpty())
				return;

			var numCols = invalidImageBounds.Width();
			var numRows = invalidImageBounds.Height();

			// Global units covered by one screen pixel; for example a visible height of 0.5 over
			// 500 rows gives 0.001 per row.
			var pixHeightVal = visibleBounds.Height() / numRows;
			var pixWidthVal = visibleBounds.Width() / numCols;

			// Sampling starts half a pixel in from the top-left so each sample hits a pixel
			// centre; rows go down the screen, so the row coordinate decreases.
			var rowCoordinate = visibleBounds.Top - pixHeightVal / 2;
			var colCoordinate = visibleBounds.Left + pixWidthVal / 2;

			int pixLeft = invalidImageBounds.Left;
			int pixTop = invalidImageBounds.Top;

			// One row buffer is reused for every row, because BitBltRow takes a whole row at once.
			var ditherData = new Int32[numCols];

			var timer2 = new System.Diagnostics.Stopwatch();
			timer2.Start();

			var tempColor = new Color(0, 0, 0);

			int colorInt = 0;


			for (int rowSubscript = 0; rowSubscript < numRows; rowSubscript++)
			{
				var cCoordinate = colCoordinate;

				for (int colSubscript = 0; colSubscript < numCols; colSubscript++)
				{
					// Pixels that cannot be projected or sampled take mTransparentColor.
					if (!OptimizedDrawGetPixelColor(ref aRenderState, rowCoordinate, cCoordinate, ref tempColor))
						tempColor = mTransparentColor;

					// Packs the colour as 0xAARRGGBB; for example A=255, R=16, G=32, B=48 gives
					// 0xFF102030.
					colorInt = tempColor.A;
					colorInt = colorInt << 8;
					colorInt |= tempColor.R;
					colorInt = colorInt << 8;
					colorInt |= tempColor.G;
					colorInt = colorInt << 8;
					colorInt |= tempColor.B;
					ditherData[colSubscript] = colorInt;

					cCoordinate += pixWidthVal;
				}

				// Each row is written at the invalid rect's screen offset, one call per row.
				aRenderState.mGC.BitBltRow(pixTop + rowSubscript, pixLeft, numCols, ditherData);

				rowCoordinate -= pixHeightVal;
			}

			timer2.Stop();

			var h = new System.Diagnostics.Stopwatch();
			h.Start();

			timer.Stop();
		}

		public override int GetImageWidth()
		{
			return mImageWidth;
		}

		public override int GetImageHeight()
		{
			return mImageHeight;
		}

		public override bool Load()
		{
			bool ret = false;

			// check the result as we continue, because GetFileInfo may load
			// the file, and we don't want to "complete" the load if there's a failure
			if (!base.Load())
				return false;

			// Unload sets the buffer to null, so a reload after Unload has to create it again
			// here.
			if (mDisplayBuffer == null)
				mDisplayBuffer = new MrSidDisplayBuffer(this);

			if (JP2Utils.GetFileInfo(GetFilename(), ref mImageWidth, ref mImageHeight, ref mMinMagnification, ref mMaxMagnification))
			{
				// Level count is log2 of the inverse minimum magnification, truncated; a minimum
				// of 1/16 gives 4, and 0.1 gives log2(10) = 3.32, so 3.
				mNumLevels = (Byte)System.Math.Log(1.0 / mMinMagnification, 2);

				// first we need to get the datum from the info
				if (GetNativeProjection() == null)
				{
					// Only reached when no projection was set beforehand; a questionable result
					// counts as none, and then the load sets the projection-failure flag and
					// returns false straight away.
					var proj = GeoTIFFProjectionMapper.GetProjection(GetFilename());
					if (proj != null)
					{
						if (proj.IsQuestionable()) // avoid "questionable" datums
							proj = null;
					}
					if (proj != null)
						SetNativeProjection(proj);
					else
					{
						SetFailLoadProjection(true);
						return false;
					}
				}

				double minX = 0.0, minY = 0.0, maxX = 0.0, maxY = 0.0, width = 0.0, height = 0.0;
				// Supplies the origin and pixel size; values are only taken when maxX and maxY
				// both come back as 0.
				if (JP2Utils.GetGeoCoord(GetFilename(), ref minX, ref minY, ref width, ref height, ref maxX, ref maxY))
				{
					if ((0.0 != maxX) || (0.0 != maxY))
					{
						exc.Assert(false);
					}
					else
					{
						// Pairs image position (0.5, 0.5), the centre of the first pixel, with
						// model coordinates (minX, minY); slots 2 and 5 stay 0.
						mModelTiePoints[0] = 0.5;	// model pixel location
						mModelTiePoints[1] = 0.5;

						mModelTiePoints[3] = minX;	//model coords
						mModelTiePoints[4] = minY;

						mPixelScale[0] = width;
						// The height is negated because image rows run down while model Y runs up;
						// a zero height is replaced by the width, giving square pixels.
						mPixelScale[1] = -height;

						exc.Assert(0.0 != mPixelScale[0]);
						if (0.0 == mPixelScale[1])
							mPixelScale[1] = mPixelScale[0];
					}
				}
				else
				{
					exc.Assert(false);
				}

				// complete the load (must check this)
				ret = CompleteLoad();
			}

			// Any failure after base.Load also releases the display buffer and the base state.
			if (false == ret)
				Unload();

			return ret;
		}

		public override void Unload()
		{
			mDisplayBuffer = null;
			base.Unload();
		}

		public override bool IsEmpty()
		{
			if (mImageWidth > 0 && mImageHeight > 0)
				return false;
			return true;
		}

		public override void Draw(RenderState aRenderState)
		{
			var reqBounds = new Rectangle2Di();
			Double reqMagnification = 0;
			// The exact window is checked first; when the buffer already holds it at that
			// magnification, no file access happens.
			if (!GetRequiredDisplayBufferBounds(ref reqBounds, ref reqMagnification, false))
				return;

			if (!mDisplayBuffer.HasData(reqBounds, reqMagnification))
			{
				var expReqBounds = new Rectangle2Di();
				Double expReqMagnification = 0;
				// On a miss the expanded nine-region neighbourhood is loaded, so that small pans
				// can be served from the buffer without another load.
				if (!GetRequiredDisplayBufferBounds(ref expReqBounds, ref expReqMagnification, true))
					return;

				mDisplayBuffer.Load(GetFilename(), expReqBounds, expReqMagnification, aRenderState);
			}

			OptimizedDraw(ref aRenderState);
		}

		public override Color GetRowColColor(int aRow, int aCol)
		{
			// Row and column go straight to the display buffer; the Boolean overload below always
			// reports success.
			return mDisplayBuffer.GetPixelColor(aRow, aCol);
		}

		public override bool GetRowColColor(int aRow, int aCol, out Color aColor)
		{
			aColor = mDisplayBuffer.GetPixelColor(aRow, aCol);
			return true;
		}

		public override void CalculateBoundingRect()
		{
			// Tie points and pixel scale are only used when no bounding rect has been set yet.
			if (GetNativeBoundingRect().IsEmpty())
				CalculateBoundingRectFromTiePoints(mModelTiePoints, mPixelScale);
		}

		// relatively simple functions that don't involve i/o generally can be static member functions
		public static bool Export(RasterOverlayList aOverlays, string aFilename, Rectangle2Dd aExportBounds, int aPixelWidth, int aPixelHeight)
		{
			bool ret = false;

			// be nice and show something
			var reporter = Map.Instance.CreateProgressReporter();
			reporter.SetTitle(String.Format(Localization.GetString("core_fmt_exporting"), FileSysUtils.GetFileName(aFilename, true)));
			// Progress is counted in output rows. A cancel request throws, the catch reports it,
			// and the output file is deleted whenever the result is false.
			reporter.SetRange(0, aPixelHeight);

			try
			{
				var image = new Bitmap();
				if (true == image.Create(aPixelWidth, aPixelHeight, 32))
				{
					// Output pixel size in global units; for example 1.0 across 1000 pixels gives
					// 0.001, with the first sample at Left + 0.0005.
					var stepX = aExportBounds.Width() / aPixelWidth;
					var stepY = aExportBounds.Height() / aPixelHeight;

					var tmpColor = new Color();
					var blankColor = new Color(0, 0, 0, 0); // transparent black

					var curY = aExportBounds.Top - stepY / 2;
					for (int row = 0; row < aPixelHeight; row++)
					{
						// the cancel button was pressed, exit now.
						if (reporter.IsCancelRequested())
							throw new Exception("Cancel");

						reporter.SetProgress(row);

						// Narrows the overlays to those touching this row, with one pixel of
						// margin on either side.
						var overlaysInRow = ExportUtils.PrepareOverlayListForRow(aOverlays, curY, stepY, aExportBounds.Left - stepX, aExportBounds.Right + stepX, aPixelWidth);

						var curX = aExportBounds.Left + stepX / 2;
						for (int col = 0; col < aPixelWidth; col++)
						{
							// Columns where no overlay gives a colour are written as transparent
							// black.
							if (false == ExportUtils.GetColor(overlaysInRow, curX, curY, ref tmpColor))
								tmpColor = blankColor;

							image.SetPixel(row, col, tmpColor);
							curX += stepX;
						}

						curY -= stepY;
					}

					exc.Assert(false);
				}
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			reporter.Close();

			if (false == ret)
				FileSysUtils.DeleteFile(aFilename);
			return ret;
		}

		private void SetupOptimizedDraw()
		{
			// Caches the top-left corner of the native bounds and the image pixels per native
			// unit; 2000 pixels over a width of 0.5 gives a column scale of 4000.
			var bounds = GetNativeBoundingRect();

			mOptimizedDrawGlobalBoundsLeft = bounds.Left;
			mOptimizedDrawGlobalBoundsTop = bounds.Top;

			var imageWidth = GetImageWidth();
			var imageHeight = GetImageHeight();

			mOptimizedDrawColScale = imageWidth / bounds.Width();
			mOptimizedDrawRowScale = imageHeight / bounds.Height();
		}

		private bool OptimizedDrawGetPixelColor(ref RenderState aRenderState, Double aRow, Double aCol, ref Color aColor)
		{
			// Converts the global point to native in place, with the column as X and the row as Y.
			if (!ProjectGlobalToNative(ref aCol, ref aRow))
				return false;
			int imageRow = 0, imageColumn = 0;
			// Offsets from the top-left corner times the scales, truncated toward zero; with top
			// 45.0, Y 44.9 and a row scale of 4000, the row is 400.
			imageRow = (int)((mOptimizedDrawGlobalBoundsTop - aRow) * mOptimizedDrawRowScale);
			imageColumn = (int)((aCol - mOptimizedDrawGlobalBoundsLeft) * mOptimizedDrawColScale);

			bool status = false;
			// An unknown sampling method asserts and leaves status false, so the pixel is treated
			// as missing.
			switch (mResamplingMethod)
			{
				case SamplingMethod.NearestNeighbor:
					status = GetRowColColor(imageRow, imageColumn, out aColor);
					break;
				case SamplingMethod.BilinearInterpolation:
					status = GetBilinearColor(imageRow, imageColumn, ref aColor);
					break;
				case SamplingMethod.BicubicInterpolation:
					status = GetBicubicColor(imageRow, imageColumn, ref aColor);
					break;
				default:
					exc.Assert(false);
					break;
			}
			if (!status)
				return false;

			// Translucent layers replace the alpha of every pixel that is not fully transparent
			// with mAlpha; fully transparent pixels stay that way.
			if (IsTranslucent())
			{
				if (aColor.A > 0)
					aColor.A = mAlpha;
			}

			return true;
		}

		/// <summary>
		/// This function fills in an Rectangle2Di aImageBounds with the 
		///  required image upper left and lower right, clips to the MrSID image size
		///  and displays the corresponding multi-resolution level based on MapMagn.
		/// </summary>
		/// <param name="aImageBounds">This returns the upper left and lower right corners.</param>
		/// <param name="aMagnification">Optimal magnification for the current map display.</param>
		/// <param name="aExpanded">If true, gets the bounding rectangle for the nine region neighborhood surrounding global bounds.</param>
		private bool GetRequiredDisplayBufferBounds(ref Rectangle2Di aImageBounds, ref Double aMagnification, bool aExpanded)
		{
			var globalBounds = new Rectangle2Dd();
			var invalidRect = new Rectangle2Di();
			CalculateInvalidRect(ref globalBounds, ref invalidRect, aExpanded);
			if (globalBounds.IsEmpty())
				return false;

			// clip bounds to available data in native projection and calculate magnification based on native resolution

			var nativeBounds = CoordinateTransforms.ProjectRectangle(globalBounds, CoordinateTransforms.GlobalProjection,
				GetNativeProjection(), 0, 0, true);
			var nativeWidth = nativeBounds.Width();
			var nativeHeight = nativeBounds.Height();

			var invWidth = invalidRect.Width();
			var invHeight = invalidRect.Height();

			var nativeXRatio = nativeWidth / invWidth;
			var nativeYRatio = nativeHeight / invHeight;

			var spatialRes = GetSpatialResolution(true);

			var resX = spatialRes.ResX;
			var resY = spatialRes.ResY;

			// the ONLY moderately robust way I can seem to arrive at a sane overlay drawing magnification
			// measured in image pixels per native projection unit
			var tX = nativeXRatio / resX;
			// Dividing by native units per image pixel gives image pixels per screen pixel along
			// each axis; the smaller of the two wins.
			var tY = nativeYRatio / resY;

			// magnification per pixel
			Double leastMagnifiedRatio = System.Math.Min(tX, tY);

			var mag = 0;
			// Finds the smallest level with the ratio at or below 2^(mag+1); a ratio of 5 stops at
			// mag 2, since 5 > 2 and 5 > 4 but not 5 > 8. The result is capped at mNumLevels.
			while (leastMagnifiedRatio > (1L << (mag + 1)))
				++mag;

			mag = System.Math.Min(mag, mNumLevels);

			var pow2Mag = leastMagnifiedRatio;
			// Min followed by Max against the same bound forces pow2Mag to exactly 2^mag, so a
			// ratio of 5 becomes 4 and the magnification 0.25.
			pow2Mag = System.Math.Min(pow2Mag, 1L << mag);
			pow2Mag = System.Math.Max(pow2Mag, 1L << mag);

			aMagnification = 1.0 / pow2Mag;

			// clip to image resolution
			aMagnification = System.Math.Min(aMagnification, mMaxMagnification);
			aMagnification = System.Math.Max(aMagnification, mMinMagnification);

			// now determine which part of the current scaled native image is required

			var p1 = new Point2Dd(globalBounds.Left, globalBounds.Top);
			var p2 = new Point2Dd(globalBounds.Right, globalBounds.Top);
			var p3 = new Point2Dd(globalBounds.Left, globalBounds.Bottom);
			var p4 = new Point2Dd(globalBounds.Right, globalBounds.Bottom);

			// All four corners are projected because a projection can skew the box; the min and
			// max of the four form the enclosing native rectangle.
			if (!ProjectGlobalToNative(ref p1))
			{
				exc.Assert(false);
				return false;
			}

			if (!ProjectGlobalToNative(ref p2))
			{
				exc.Assert(false);
				return false;
			}

			if (!ProjectGlobalToNative(ref p3))
			{
				exc.Assert(false);
				return false;
			}

			if (!ProjectGlobalToNative(ref p4))
			{
				exc.Assert(false);
				return false;
			}

			Double minX = p1.X;
			Double maxX = p1.X;

			Double minY = p1.Y;
			Double maxY = p1.Y;

			minX = System.Math.Min(minX, p2.X);
			minX = System.Math.Min(minX, p3.X);
			minX = System.Math.Min(minX, p4.X);

			maxX = System.Math.Max(maxX, p2.X);
			maxX = System.Math.Max(maxX, p3.X);
			maxX = System.Math.Max(maxX, p4.X);

			minY = System.Math.Min(minY, p2.Y);
			minY = System.Math.Min(minY, p3.Y);
			minY = System.Math.Min(minY, p4.Y);

			maxY = System.Math.Max(maxY, p2.Y);
			maxY = System.Math.Max(maxY, p3.Y);
			maxY = System.Math.Max(maxY, p4.Y);

			// finally, return original image coordinates
			var nativeBoundingBox = GetNativeBoundingRect();
			var modelWidth = GetImageWidth();
			var modelHeight = GetImageHeight();

			var modelPixWidth = nativeBoundingBox.Width() / modelWidth;
			var modelPixHeight = nativeBoundingBox.Height() / modelHeight;

			// Native extents become full-resolution pixel indices. Y is flipped, so the larger
			// native Y gives the smaller row, which is why Top below comes from maxY.
			maxX = (int)((maxX - nativeBoundingBox.Left) / modelPixWidth);
			minX = (int)((minX - nativeBoundingBox.Left) / modelPixWidth);
			minY = (int)((nativeBoundingBox.Top - minY) / modelPixHeight);
			maxY = (int)((nativeBoundingBox.Top - maxY) / modelPixHeight);

			// constrain these points to the image data
			if (minX < 0)
				minX = 0;
			if (minX > modelWidth)
				minX = modelWidth;
			if (maxX < 0)
				maxX = 0;
			if (maxX > modelWidth)
				maxX = modelWidth;

			if (minY < 0)
				minY = 0;
			if (minY > modelHeight)
				minY = modelHeight;
			if (maxY < 0)
				maxY = 0;
			if (maxY > modelHeight)
				maxY = modelHeight;

			// given mOverlayMagnification phsyically grab the correct pixels and generate temporary corrected 
			// upper left and bottom right
			aImageBounds.Top = (int)System.Math.Floor(maxY * aMagnification);
			aImageBounds.Bottom = (int)System.Math.Ceiling(minY * aMagnification);
			aImageBounds.Left = (int)System.Math.Floor(minX * aMagnification);
			aImageBounds.Right = (int)System.Math.Ceiling(maxX * aMagnification);

			return true;
		}

		private void Initialize()
		{
			// The -1 sizes mark the layer as not loaded; the magnifications stay at 1.0 until Load
			// reads the file info.
			mImageWidth = -1;
			mImageHeight = -1;
			mMinMagnification = 1.0;
			mMaxMagnification = 1.0;
			mNumLevels = 0;

			mModelTiePoints = new Double[6];
			mPixelScale = new Double[2];

			mOptimizedDrawGlobalBoundsLeft = 0;
			mOptimizedDrawGlobalBoundsTop = 0;
			mOptimizedDrawColScale = 0;
			mOptimizedDrawRowScale = 0;

			// The display buffer is created here and again by Load after an Unload; Unload sets it to null.
			mDisplayBuffer = new MrSidDisplayBuffer(this);
		}

		private int mImageWidth;
		private int mImageHeight;

		/// <summary>
		/// Magnification range read from the file; the minimum is the most reduced level, and both
		/// bound the value GetRequiredDisplayBufferBounds returns.
		/// </summary>
		private Double mMinMagnification;
		private Double mMaxMagnification;

		/// <summary>
		/// Highest power-of-two reduction level, which caps the level chosen for drawing.
		/// </summary>
		private Byte mNumLevels;

		private Double[] mModelTiePoints;
		private Double[] mPixelScale;

		/// <summary>
		/// Written by SetupOptimizedDraw at the start of each OptimizedDraw pass and read by
		/// OptimizedDrawGetPixelColor.
		/// </summary>
		private Double mOptimizedDrawGlobalBoundsLeft;
		private Double mOptimizedDrawGlobalBoundsTop;
		private Double mOptimizedDrawColScale;
		private Double mOptimizedDrawRowScale;

		private MrSidDisplayBuffer mDisplayBuffer;
	}
}

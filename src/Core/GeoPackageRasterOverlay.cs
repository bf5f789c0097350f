/*
 * Shows one GeoPackage tile table as a raster overlay. Load reads the layer, its spatial reference
 * and the finest tile matrix, then crops the tile grid to the content bounds. GetRowColColor maps
 * a pixel to a tile, which GetTileBitmap fetches from the still-open database, decodes through a
 * temporary file and caches. The static Export runs a separate path: it renders the given overlays
 * into Web Mercator tiles level by level and stores them with the database's tile methods.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WelvaZo.Core
{
	/// <summary>
	/// Overlay backed by one tile table of a GeoPackage file. It shows the finest zoom level as one
	/// image whose tiles are decoded on demand; Export writes raster layers as Web Mercator tiles.
	/// </summary>
	public class GeoPackageRasterOverlay : RasterOverlay
	{
		/// <summary>
		/// The cache is not evicted per entry; when it holds this many tiles it is emptied
		/// completely.
		/// </summary>
		private const int MaxCachedTiles = 64;

		public GeoPackageRasterOverlay(string aFilename) : base(aFilename)
		{
			mDatabase = new GeoPackageDatabase();
			mTableName = "";
			mTiles = new Dictionary<long, Bitmap>();
		}

		/// <summary>
		/// Must be called before Load, which reads mTableName.
		/// </summary>
		public void SetTableName(string aName)
		{
			mTableName = aName;
			SetDescription(aName);
		}

		/// <summary>
		/// The width is the cropped column count times the tile width, and it stays 0 until Load
		/// succeeds.
		/// </summary>
		public override int GetImageWidth() { return mMatrixWidth * mTileWidth; }

		public override int GetImageHeight() { return mMatrixHeight * mTileHeight; }

		public override bool IsEmpty() { return GetImageWidth() <= 0 || GetImageHeight() <= 0; }

		/// <summary>
		/// Keeps the database open while loaded, since tiles are read as they are drawn.
		/// </summary>
		public override bool Load()
		{
			bool lLoaded = false;
			try
			{
				// GetTileMatrixSet writes the zoom level, matrix size and tile size fields
				// directly.
				if (!base.Load() || !mDatabase.Open(GetFilename()))
					throw new Exception("Failed to open GeoPackage.");

				GeoPackageDatabase.LayerInfo lLayerInfo = new GeoPackageDatabase.LayerInfo();
				GeoPackageDatabase.SpatialRefInfo lSrsInfo = new GeoPackageDatabase.SpatialRefInfo();
				Rectangle2Dd lBounds = new Rectangle2Dd();
				if (!mDatabase.GetLayerInfo(mTableName, lLayerInfo) || !mDatabase.GetSpatialRefInfo(lLayerInfo.mSrsID, lSrsInfo) ||
					!mDatabase.GetTileMatrixSet(mTableName, ref lBounds, ref mZoomLevel, ref mMatrixWidth, ref mMatrixHeight, ref mTileWidth, ref mTileHeight))
					throw new Exception("Failed to read tile table info.");

				Projection lProj = GeoPackageDatabase.GetProjection(lSrsInfo);
				if (lProj == null)
				{
					// The projection failure is flagged before throwing, so it is set when Unload
					// runs.
					SetFailLoadProjection(true);
					throw new Exception("Unsupported projection.");
				}
				SetNativeProjection(lProj);
				lBounds.Normalize();
				// the layer covers only the tiles over the content bounds, not the whole tile grid
				Rectangle2Dd lData = lLayerInfo.mBounds;
				lData.Normalize();
				// Cropping happens only when the content bounds overlap the grid; otherwise the
				// whole grid is shown. For example, a 4 by 4 grid over x 0..400 and y 0..400 (span
				// 100) with content x 150..250 and y 120..330 gives columns 1 and 2 and rows 0 to
				// 2, so the bounds become x 100..300 and y 100..400.
				if (lData.IntersectRect(lData, lBounds) && !lData.IsEmpty())
				{
					double lSpanX = lBounds.Width() / mMatrixWidth, lSpanY = lBounds.Height() / mMatrixHeight;
					// Ceiling on the end and floor on the start keep every tile that touches the
					// content. Row 0 is the top, so rows are measured down from lBounds.Top.
					int lEndCol = Math.Min(mMatrixWidth, (int)Math.Ceiling((lData.Right - lBounds.Left) / lSpanX));
					int lEndRow = Math.Min(mMatrixHeight, (int)Math.Ceiling((lBounds.Top - lData.Bottom) / lSpanY));
					mFirstCol = (int)Math.Floor((lData.Left - lBounds.Left) / lSpanX);
					mFirstRow = (int)Math.Floor((lBounds.Top - lData.Top) / lSpanY);
					mMatrixWidth = lEndCol - mFirstCol;
					mMatrixHeight = lEndRow - mFirstRow;
					lBounds = new Rectangle2Dd(lBounds.Left + mFirstCol * lSpanX, lBounds.Top - lEndRow * lSpanY, lBounds.Left + lEndCol * lSpanX, lBounds.Top - mFirstRow * lSpanY);
				}
				SetNativeBoundingRect(lBounds);
				lLoaded = !IsEmpty() && CompleteLoad();
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}

			// Any failure, including a thrown exception, closes the database and clears the cache.
			if (!lLoaded)
				Unload();
			return lLoaded;
		}

		public override void Unload()
		{
			// Closing the database ends tile reads, so pixels can be looked up only between Load
			// and Unload.
			mDatabase.Close();
			mTiles.Clear();
			base.Unload();
		}

		public override Color GetRowColColor(int aRow, int aCol)
		{
			Color lColor;
			GetRowColColor(aRow, aCol, out lColor);
			return lColor;
		}

		// a pixel of a missing tile has no colour
		public override bool GetRowColColor(int aRow, int aCol, out Color aColor)
		{
			// Out-of-range pixels and pixels of missing tiles return false with Transparent.
			aColor = Color.Transparent;
			if (aRow < 0 || aCol < 0 || aRow >= GetImageHeight() || aCol >= GetImageWidth())
				return false;

			// Integer division picks the tile, and the remainder is the position inside it.
			Bitmap lTile = GetTileBitmap(aRow / mTileHeight, aCol / mTileWidth);
			if (lTile == null)
				return false;
			// tiles may be stored at another size than the matrix says
			int lRow = (aRow % mTileHeight) * lTile.Height() / mTileHeight;
			int lCol = (aCol % mTileWidth) * lTile.Width() / mTileWidth;
			return lTile.GetPixel(lRow, lCol, out aColor);
		}

		/// <summary>
		/// Writes the rasters as Web Mercator tiles of the chosen size and format at the levels
		/// mMaxZoomLevel - mNumZoomLevels + 1 .. mMaxZoomLevel, covering aExportBounds (global
		/// coordinates). The file must already exist (GeoPackageDatabase.CreateDatabase).
		/// </summary>
		public static bool Export(string aFilename, GeoPackageExportOptions aOptions, RasterOverlayList aOverlays, Rectangle2Dd aExportBounds)
		{
			GeoPackageDatabase lDB = new GeoPackageDatabase();
			if (!lDB.Open(aFilename))
				return false;

			bool lOk = false;
			// A single temporary file serves for encoding every tile and is deleted after all
			// levels.
			string lTempFile = FileSysUtils.CreateTempFile(aOptions.Raster.mTileImageFormat == FormatUtils.Format.PNG ? "png" : "jpg");
			try
			{
				Projection lGlobalProj = CoordinateTransforms.GlobalProjection;
				Projection lWebProj = EpsgCodeMapper.GetProjFromEpsgCode(EpsgCodeMapper.WebMercator);
				Rectangle2Dd lFull = WebFormatExporter.GetGoogleMapsFullBounds(WebFormatExporter.WebTileProj.WebMercator);
				lFull.Normalize();
				// The export area is projected from global coordinates to Web Mercator. The tile
				// matrix set keeps the full Web Mercator extent, while gpkg_contents gets only the
				// export area.
				Rectangle2Dd lBounds = CoordinateTransforms.ProjectRectangle(aExportBounds, lGlobalProj, lWebProj, 8, 8, true);
				lBounds.Normalize();
				if (!lBounds.IntersectRect(lBounds, lFull))
					throw new Exception("Export bounds outside the tile grid.");

				int lSrsID = -1;
				string lTable = aOptions.Raster.mTableName;
				int lTileSize = aOptions.Raster.mTileImageSize;
				if (!lDB.AddSpatialRef(lWebProj, ref lSrsID) || !lDB.AddUserDataTable(lTable, GeoPackageDatabase.TableGeometryType.Raster, lSrsID, lBounds) ||
					!lDB.CreateTileTable(lTable, lSrsID, lFull))
					throw new Exception("Failed to create tile table.");

				// For example, mMaxZoomLevel 5 and mNumZoomLevels 3 give levels 3 to 5. The Max
				// keeps the lowest level at 0 or above.
				int lMinLevel = Math.Max(0, aOptions.Raster.mMaxZoomLevel - aOptions.Raster.mNumZoomLevels + 1);
				for (int lLevel = lMinLevel; lLevel <= aOptions.Raster.mMaxZoomLevel; ++lLevel)
				{
					// At level 3 there are 8 tiles per side, each spanning an eighth of the full
					// width. The pixel size is that span divided by the tile size.
					int lCount = 1 << lLevel;
					double lSpan = lFull.Width() / lCount;
					double lRes = lSpan / lTileSize;
					if (!lDB.AddTileMatrix(lTable, lLevel, lCount, lCount, lTileSize, lTileSize, lRes, lRes))
						throw new Exception("Failed to add tile matrix.");

					// The tile ranges are clamped to the grid, with row 0 at the top edge.
					int lFirstCol = Math.Max(0, (int)Math.Floor((lBounds.Left - lFull.Left) / lSpan));
					int lLastCol = Math.Min(lCount - 1, (int)Math.Floor((lBounds.Right - lFull.Left) / lSpan));
					int lFirstRow = Math.Max(0, (int)Math.Floor((lFull.Top - lBounds.Top) / lSpan));
					int lLastRow = Math.Min(lCount - 1, (int)Math.Floor((lFull.Top - lBounds.Bottom) / lSpan));
					for (int lRow = lFirstRow; lRow <= lLastRow; ++lRow)
					{
						for (int lCol = lFirstCol; lCol <= lLastCol; ++lCol)
						{
							byte[] lData = RenderTile(aOverlays, aOptions, lFull.Left + lCol * lSpan, lFull.Top - lRow * lSpan, lRes, lWebProj, lGlobalProj, lTempFile);
							// Tiles with no raster data come back null and are not stored.
							if (lData != null && !lDB.AddTile(lTable, lLevel, lCol, lRow, lData))
								throw new Exception("Failed to add tile.");
						}
					}
				}
				lOk = true;
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}

			FileSysUtils.DeleteFile(lTempFile);
			lDB.Close();
			return lOk;
		}

		// ------------------------------------------------ private

		// the encoded tile whose top left corner is (aLeft, aTop), or null when no raster covers it
		private static byte[] RenderTile(RasterOverlayList aOverlays, GeoPackageExportOptions aOptions, double aLeft, double aTop, double aRes,
			Projection aTileProj, Projection aGlobalProj, string aTempFile)
		{
			int lSize = aOptions.Raster.mTileImageSize;
			bool lPng = aOptions.Raster.mTileImageFormat == FormatUtils.Format.PNG;
			// PNG keeps transparency, while JPG has no alpha, so it gets the configured background
			// colour.
			Color lBgColor = lPng ? Color.Transparent : Map.Configuration.BackgroundColor;
			Bitmap lBitmap = new Bitmap();
			if (!lBitmap.Create(lSize, lSize, 32))
				return null;

			bool lHasData = false;
			for (int y = 0; y < lSize; ++y)
			{
				for (int x = 0; x < lSize; ++x)
				{
					// sample at the pixel centre
					double lX = aLeft + (x + 0.5) * aRes;
					// Sampling at pixel centres: pixel 0 is read at aLeft + 0.5 * aRes.
					double lY = aTop - (y + 0.5) * aRes;
					Color lColor = lBgColor;
					if (CoordinateTransforms.ProjectPoint(ref lX, ref lY, aTileProj, aGlobalProj) && ExportUtils.GetColor(aOverlays, lX, lY, ref lColor))
						lHasData = true;
					// A transparent sample is replaced with the background colour, so under JPG it
					// never shows as black.
					if (lColor.EqualsRGBA(Color.Transparent))
						lColor = lBgColor;
					lBitmap.SetPixel(y, x, lColor);
				}
			}
			// The tile is skipped when no pixel had data, when creating the bitmap fails, or when
			// saving fails.
			if (!lHasData)
				return null;

			bool lSaved = lPng ? lBitmap.SaveAsPNG(aTempFile) : lBitmap.SaveAsJPG(aTempFile, aOptions.Raster.mJpgQuality);
			return lSaved ? File.ReadAllBytes(aTempFile) : null;
		}

		// decodes a tile through the platform image loader and keeps a bounded cache
		private Bitmap GetTileBitmap(int aTileRow, int aTileCol)
		{
			// The row goes in the high 32 bits and the column in the low 32; the uint cast
			// prevents sign extension. For example, row 2, column 3 gives 0x0000000200000003.
			long lKey = ((long)aTileRow << 32) | (uint)aTileCol;
			Bitmap lTile;
			// The lock covers only the dictionary. Reading and decoding run outside it, so two
			// callers can decode the same tile, and the later store wins.
			lock (mTiles)
			{
				if (mTiles.TryGetValue(lKey, out lTile))
					return lTile;
			}

			// Cached indices are relative to the cropped area; mFirstCol and mFirstRow convert
			// them to the stored tile positions.
			byte[] lData = mDatabase.GetTile(mTableName, mZoomLevel, mFirstCol + aTileCol, mFirstRow + aTileRow);
			if (lData != null)
			{
				string lTempFile = FileSysUtils.CreateTempFile("img");
				try
				{
					File.WriteAllBytes(lTempFile, lData);
					if (!Map.Instance.LoadImage(lTempFile, ref lTile))
						lTile = null;
				}
				catch (Exception e)
				{
					exc.ReportException(e);
					lTile = null;
				}
				FileSysUtils.DeleteFile(lTempFile);
			}

			lock (mTiles)
			{
				if (mTiles.Count >= MaxCachedTiles)
					mTiles.Clear();
				// A null result is cached too, so a missing tile is not queried again until the
				// cache is cleared.
				mTiles[lKey] = lTile;
			}
			return lTile;
		}

		private GeoPackageDatabase mDatabase;
		private string mTableName;
		private int mZoomLevel;
		/// <summary>
		/// The offsets of the cropped area within the stored grid; both are 0 when no cropping was
		/// done.
		/// </summary>
		private int mFirstCol;
		private int mFirstRow;
		/// <summary>
		/// These are the cropped tile counts, not necessarily the matrix size stored in the file.
		/// </summary>
		private int mMatrixWidth;
		private int mMatrixHeight;
		private int mTileWidth;
		private int mTileHeight;
		/// <summary>
		/// The decoded tile cache, keyed as in GetTileBitmap and guarded by locking on itself.
		/// </summary>
		private Dictionary<long, Bitmap> mTiles;
	}
}

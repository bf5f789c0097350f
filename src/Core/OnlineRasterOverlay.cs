/*
 * Draws an online raster layer from tiles. Draw projects the visible area into the native
 * projection, picks the zoom level whose meters per pixel fits the view and lists the tiles there.
 * It downloads missing ones synchronously through mTileDownloader into a folder, then draws each
 * tile file as a child image overlay placed via its TileID in GetChildPositionData. Loaded tile
 * overlays are cached by file path in mTileOverlays under a lock, and Unload cancels downloads
 * before clearing that cache. SaveData runs the same listing and download on a background task;
 * subclasses fill mZoomLevelList and supply tile filenames and URLs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace WelvaZo.Core
{
	/// <summary>
	/// Base of the online layers. The view is drawn from tiles of the zoom level that fits it;
	/// missing tiles are fetched through the TileDownloader into the online data cache (or read
	/// from a saved-data folder) and shown as child image overlays.
	/// </summary>
	public abstract class OnlineRasterOverlay : RasterOverlay
	{
		public enum Format { Undefined, PNG, JPG, GMG, BMP, GIF, GeoTIFF, BILTerrain, Gml, Html, Text }

		public struct FormatName
		{
			public Format mFormat;
			public string mName;

			public FormatName(Format aFormat, string aName)
			{
				mFormat = aFormat;
				mName = aName;
			}
		}

		public class ZoomLevel
		{
			public string mID = "";
			public double mMetersPerPixel;
			public double mPixelSize;          // native units per pixel
			public int mNumTileRows;
			public int mNumTileCols;
			public int mStartRow;
			public int mStartCol;
			public int mTileWidth;             // 0 means mBaseTileSize
			public int mTileHeight;
			/// <summary>
			/// Every user copies this box and normalizes the copy before reading Left or Top, so
			/// either corner order works.
			/// </summary>
			public Rectangle2Dd mBox;

			public ZoomLevel()
			{
			}

			public ZoomLevel(ZoomLevel aOther)
			{
				mID = aOther.mID;
				mMetersPerPixel = aOther.mMetersPerPixel;
				mPixelSize = aOther.mPixelSize;
				mNumTileRows = aOther.mNumTileRows;
				mNumTileCols = aOther.mNumTileCols;
				mStartRow = aOther.mStartRow;
				mStartCol = aOther.mStartCol;
				mTileWidth = aOther.mTileWidth;
				mTileHeight = aOther.mTileHeight;
				mBox = aOther.mBox;
			}
		}

		public class TileID
		{
			public uint mZoomScale;
			public int mTileRow;
			public int mTileCol;

			public TileID(uint aZoomScale, int aTileRow, int aTileCol)
			{
				mZoomScale = aZoomScale;
				mTileRow = aTileRow;
				mTileCol = aTileCol;
			}

			/// <summary>
			/// Ids match only when zoom, row and column all agree; a null argument gives false.
			/// </summary>
			public bool Equals(TileID aOther)
			{
				return aOther != null && mZoomScale == aOther.mZoomScale && mTileRow == aOther.mTileRow && mTileCol == aOther.mTileCol;
			}
		}

		public delegate void SaveDataComplete(bool aSuccess, OnlineDataSource aSource);

		/// <summary>
		/// Default cap on tiles in one listing; above it GetTilesInBounds drops to a coarser level.
		/// </summary>
		private const int MaxDrawTiles = 256;
		/// <summary>
		/// When the cache reaches this size, every cached overlay is unloaded and the cache emptied
		/// before the new one is added.
		/// </summary>
		private const int MaxCachedTileOverlays = 128;

		public OnlineRasterOverlay(OnlineDataSource aSource) : base(aSource.mName)
		{
			mSource = aSource;
			mZoomLevelList = new ListEx<ZoomLevel>();
			mBaseTileSize = 256;
			mFormatName = new FormatName(Format.Undefined, "");
			mTempPath = "";
			mDownloadFileDirectoryName = "Online";
			mSourceLatLonBounds = new Rectangle2Dd();
			mFixedDownloadBounds = new Rectangle2Dd();
			mSavedDataPath = "";
			mMaxOverzoomLevels = 0;
			mTileDownloader = new TileDownloader(this);
			mUserName = "";
			mPassword = "";
			mLastDownloadError = "";
			mTileOverlays = new Dictionary<string, RasterOverlay>();
			SetDescription(aSource.mName);
		}

		// ------------------------------------------------ public

		public OnlineDataSource GetSource() { return mSource; }

		public override bool IsOnlineRasterOverlay() { return true; }

		public override bool IsVertical() { return mIsVertical; }

		// pixel size of the whole layer at the finest zoom level
		public override int GetImageWidth()
		{
			if (mZoomLevelList.IsEmpty()) return 0;
			uint lW = 0, lH = 0;
			GetTileSizeAtZoomLevel((uint)mZoomLevelList.Count - 1, ref lW, ref lH);
			// The product is taken in long and clamped, so for example 10,000,000 columns of 256
			// pixels report int.MaxValue instead of wrapping negative.
			return (int)Math.Min(int.MaxValue, (long)mZoomLevelList.Last().mNumTileCols * lW);
		}

		public override int GetImageHeight()
		{
			if (mZoomLevelList.IsEmpty()) return 0;
			uint lW = 0, lH = 0;
			GetTileSizeAtZoomLevel((uint)mZoomLevelList.Count - 1, ref lW, ref lH);
			return (int)Math.Min(int.MaxValue, (long)mZoomLevelList.Last().mNumTileRows * lH);
		}

		public string GetLastDownloadError() { return mLastDownloadError; }

		public void SetLastDownloadError(string aError) { mLastDownloadError = aError; }

		public virtual void SetLoginNeeded(bool aNeeded) { mLoginNeeded = aNeeded; }

		public virtual bool IsLoginNeeded() { return mLoginNeeded; }

		/// <summary>
		/// Loads again with new credentials.
		/// </summary>
		public virtual void Reload(string aUserName, string aPassword)
		{
			// Credentials are stored before Unload and Load so the new load and later downloads
			// use them; bounds are rebuilt only when loading succeeds.
			mUserName = aUserName;
			mPassword = aPassword;
			SetLoginNeeded(false);
			Unload();
			if (Load())
				SetBounds();
		}

		/// <summary>
		/// Sets up the base load: zoom list cleared, saved-data folder found, downloader pointed
		/// at the source's server (WMS/WMTS repoint it in CreateHTTPConnection).
		/// </summary>
		public override bool Load()
		{
			mZoomLevelList.Clear();
			mLastDownloadError = "";
			// For a saved source, a missing folder makes mIsSavedData false and mSavedDataPath
			// empty.
			if (mSource.mSubType == OnlineDataSource.SubType.Saved)
			{
				string lDir = FileSysUtils.GetSavedOnlineDataDirectory() + FileSysUtils.GetDirectorySeparator() + mSource.mSavedDataName;
				mIsSavedData = FileSysUtils.DirectoryExists(lDir);
				mSavedDataPath = mIsSavedData ? lDir : "";
			}
			WebUtils.ServiceType lService = WebUtils.ServiceType.UNKNOWN;
			string lServer = "", lPath = "";
			ushort lPort = 0;
			if (WebUtils.ParseURL(mSource.mBaseURL, ref lService, ref lServer, ref lPath, ref lPort))
				mTileDownloader.SetBaseURL(String.Format("{0}://{1}:{2}/", lService == WebUtils.ServiceType.HTTPS ? "https" : "http", lServer, lPort));
			return base.Load();
		}

		public override void Unload()
		{
			mTileDownloader.CancelPendingDownloads();
			lock (mTileOverlays)
			{
				foreach (RasterOverlay lTile in mTileOverlays.Values)
					lTile.Unload();
				mTileOverlays.Clear();
			}
			base.Unload();
		}

		// the first zoom level's box
		public override void CalculateBoundingRect()
		{
			// Only fills an empty rectangle, so SetBounds clears it first after the zoom levels
			// change.
			if (GetNativeBoundingRect().IsEmpty() && !mZoomLevelList.IsEmpty())
			{
				Rectangle2Dd lBox = mZoomLevelList[0].mBox;
				lBox.Normalize();
				SetNativeBoundingRect(lBox);
			}
		}

		public override void Draw(RenderState aRenderState)
		{
			// Nothing is drawn while credentials are needed, before zoom levels exist, or without
			// a native projection to place tiles in.
			if (IsLoginNeeded() || mZoomLevelList.IsEmpty() || GetNativeProjection() == null)
				return;
			Rectangle2Dd lGlobal = new Rectangle2Dd();
			Rectangle2Di lPixels = new Rectangle2Di();
			CalculateInvalidRect(ref lGlobal, ref lPixels);
			if (lGlobal.IsEmpty())
				return;

			Rectangle2Dd lNative = CoordinateTransforms.ProjectRectangle(lGlobal, CoordinateTransforms.GlobalProjection, GetNativeProjection(), 4, 4, true);
			ListEx<TileID> lTiles = GetTilesInBounds(lNative, GetViewZoomLevel());
			string lPath = mIsSavedData ? mSavedDataPath : mTempPath;
			// Saved data and fixed download areas never fetch here; otherwise DownloadTiles blocks
			// until the listed tiles finish, so drawing waits on the network.
			if (!mIsSavedData && IsAutomaticDownload())
				DownloadTiles(lTiles, lPath);

			// A tile whose file is missing or fails to load yields null and is skipped, leaving a
			// gap.
			foreach (TileID lTile in lTiles)
			{
				RasterOverlay lOverlay = GetTileOverlay(lTile, lPath);
				if (lOverlay != null)
					lOverlay.Draw(aRenderState);
			}
		}

		/// <summary>
		/// Number of tiles SaveData fetches for the current view.
		/// </summary>
		public int GetNumSavedDataTiles(uint aNumZoomLevels)
		{
			int lCount = 0;
			Rectangle2Dd lNative = GetViewNativeBounds();
			uint lStart = GetViewZoomLevel();
			// int.MaxValue as the cap stops the fallback to coarser levels, so each level is
			// counted in full; levels past the end of mZoomLevelList are skipped.
			for (uint i = lStart; i < lStart + aNumZoomLevels && i < mZoomLevelList.Count; ++i)
				lCount += GetTilesInBounds(lNative, i, int.MaxValue).Count;
			return lCount;
		}

		/// <summary>
		/// In the background, stores the tiles of the current view at the current and the next
		/// finer zoom levels (and a WMS/WMTS capabilities file) under the saved-data folder
		/// aName, then reports a saved source for it.
		/// </summary>
		public void SaveData(string aName, uint aNumZoomLevels, SaveDataComplete aComplete)
		{
			// View bounds and zoom level are read on the calling thread before the task starts, so
			// later panning does not change what is saved.
			Rectangle2Dd lNative = GetViewNativeBounds();
			uint lStart = GetViewZoomLevel();
			Task.Run(() =>
			{
				bool lOk = false;
				OnlineDataSource lSaved = null;
				try
				{
					string lDir = FileSysUtils.GetSavedOnlineDataDirectory() + FileSysUtils.GetDirectorySeparator() + FileSysUtils.MakeValidFilename(aName, "-");
					if (!FileSysUtils.CreateDirectory(lDir))
						throw new Exception("Failed to create " + lDir);

					// lOk starts true and is and-ed with each level's and the capabilities file's
					// result, so one failure marks the whole save failed while the rest still
					// runs.
					lOk = true;
					// The level range is clipped to the list: with 20 levels, start 18 and 5
					// requested, levels 18 and 19 are saved and mSavedNumZoomLevels is 2.
					uint lEnd = Math.Min(lStart + aNumZoomLevels, (uint)mZoomLevelList.Count);
					for (uint i = lStart; i < lEnd; ++i)
						lOk &= DownloadTiles(GetTilesInBounds(lNative, i, int.MaxValue), lDir);

					if (mSource.mType == OnlineDataSource.Type.WMS || mSource.mType == OnlineDataSource.Type.WMTS)
					{
						ServerCapabilities lCaps = mSource.mType == OnlineDataSource.Type.WMTS ? (ServerCapabilities)new WmtsCapabilities() : new WmsCapabilities();
						lOk &= lCaps.SaveToFile(lDir + FileSysUtils.GetDirectorySeparator() + OnlineDataCache.SavedDataServerCapsFilename,
							mSource.mGetCapsURL, mSource.mServiceName, GetUserName(), GetPassword());
					}

					lSaved = new OnlineDataSource(mSource);
					lSaved.mSubType = OnlineDataSource.SubType.Saved;
					lSaved.mName = aName;
					lSaved.mSavedDataName = FileSysUtils.GetFileName(lDir);
					lSaved.mSavedMinZoomLevel = (int)lStart;
					lSaved.mSavedNumZoomLevels = (int)(lEnd - lStart);
				}
				catch (Exception e)
				{
					// On an exception the callback still runs, with false and possibly a null
					// source.
					exc.ReportException(e);
					lOk = false;
				}
				// The callback runs on the background task's thread.
				if (aComplete != null)
					aComplete(lOk, lSaved);
			});
		}

		// ------------------------------------------------ for subclasses

		protected abstract string GetTileFilename(uint aZoomLevel, int aRow, int aCol, string aPath = "");

		protected abstract string GetTileDownloadUrl(TileID aTileID, bool aOnlyTileSuffix = false);

		protected virtual void CreateHTTPConnection() { }

		protected virtual string GetUserName() { return mUserName; }

		protected virtual string GetPassword() { return mPassword; }

		/// <summary>
		/// Row and column of the tile holding aNativePt, counted from the top left of the zoom
		/// level's box.
		/// </summary>
		protected virtual bool GetTileAtLocation(Point2Dd aNativePt, uint aZoomLevel, ref int aRow, ref int aCol, bool aAllowOutOfBounds)
		{
			if (aZoomLevel >= mZoomLevelList.Count) return false;
			ZoomLevel lLevel = mZoomLevelList[(int)aZoomLevel];
			uint lW = 0, lH = 0;
			GetTileSizeAtZoomLevel(aZoomLevel, ref lW, ref lH);
			Rectangle2Dd lBox = lLevel.mBox;
			lBox.Normalize();
			// Columns count right from Left and rows down from Top, each tile spanning mPixelSize
			// times its pixel size; with Left 0, mPixelSize 10 and 256-pixel tiles, X = 6000 gives
			// column floor(6000/2560) = 2.
			aCol = (int)Math.Floor((aNativePt.X - lBox.Left) / (lLevel.mPixelSize * lW));
			aRow = (int)Math.Floor((lBox.Top - aNativePt.Y) / (lLevel.mPixelSize * lH));
			bool lInside = aRow >= 0 && aCol >= 0 && aRow < lLevel.mNumTileRows && aCol < lLevel.mNumTileCols;
			// With aAllowOutOfBounds, indices that may be negative or past the grid still return
			// true, for callers that clamp them.
			return lInside || aAllowOutOfBounds;
		}

		/// <summary>
		/// Native bounds of a tile, clipped to the zoom level's box; the pixel size shrinks with
		/// the clip.
		/// </summary>
		protected virtual Rectangle2Dd GetTileBounds(uint aZoomLevel, int aTileRow, int aTileCol, ref uint aPixWidth, ref uint aPixHeight)
		{
			Rectangle2Dd lRect = new Rectangle2Dd();
			if (aZoomLevel >= mZoomLevelList.Count) return lRect;
			ZoomLevel lLevel = mZoomLevelList[(int)aZoomLevel];
			GetTileSizeAtZoomLevel(aZoomLevel, ref aPixWidth, ref aPixHeight);
			Rectangle2Dd lBox = lLevel.mBox;
			lBox.Normalize();
			lRect.Left = lBox.Left + aTileCol * aPixWidth * lLevel.mPixelSize;
			lRect.Top = lBox.Top - aTileRow * aPixHeight * lLevel.mPixelSize;
			// The last row and column are cut at the box edge: a 3000-unit-wide box with
			// mPixelSize 10 and 256-pixel tiles gives column 1 from 2560 to 3000, so aPixWidth
			// becomes 44.
			lRect.Right = Math.Min(lBox.Right, lRect.Left + aPixWidth * lLevel.mPixelSize);
			lRect.Bottom = Math.Max(lBox.Bottom, lRect.Top - aPixHeight * lLevel.mPixelSize);
			if (!lRect.IsEmpty())
			{
				aPixWidth = (uint)Math.Max(1, Math.Round(lRect.Width() / lLevel.mPixelSize));
				aPixHeight = (uint)Math.Max(1, Math.Round(lRect.Height() / lLevel.mPixelSize));
			}
			return lRect;
		}

		protected void GetTileSizeAtZoomLevel(uint aZoomLevel, ref uint aWidth, ref uint aHeight)
		{
			// Levels without their own tile size, and level numbers past the list, use
			// mBaseTileSize.
			aWidth = aHeight = mBaseTileSize;
			if (aZoomLevel < mZoomLevelList.Count)
			{
				ZoomLevel lLevel = mZoomLevelList[(int)aZoomLevel];
				if (lLevel.mTileWidth > 0) aWidth = (uint)lLevel.mTileWidth;
				if (lLevel.mTileHeight > 0) aHeight = (uint)lLevel.mTileHeight;
			}
		}

		// positions a tile child from its TileID
		public override bool GetChildPositionData(RasterOverlay aChild, double[] aModelTiePoints, double[] aPixelScale)
		{
			// Only children created by GetTileOverlay carry a TileID; any other child is refused.
			TileID lTile = aChild.GetParentOverlayData() as TileID;
			if (lTile == null) return false;
			uint lW = 0, lH = 0;
			Rectangle2Dd lRect = GetTileBounds(lTile.mZoomScale, lTile.mTileRow, lTile.mTileCol, ref lW, ref lH);
			lRect.Normalize();
			if (lRect.IsEmpty()) return false;
			// Once the image is loaded, its own pixel size wins, so the tile's native extent is
			// spread over the pixels the file really has.
			if (aChild.GetImageWidth() > 0) lW = (uint)aChild.GetImageWidth();
			if (aChild.GetImageHeight() > 0) lH = (uint)aChild.GetImageHeight();
			// The tie point maps pixel (0,0) to the tile's top-left corner, and the scale is
			// native units per pixel, for example 440 units over 44 pixels gives 10.
			aModelTiePoints[0] = aModelTiePoints[1] = 0;
			aModelTiePoints[3] = lRect.Left;
			aModelTiePoints[4] = lRect.Top;
			aPixelScale[0] = lRect.Width() / lW;
			aPixelScale[1] = lRect.Height() / lH;
			return true;
		}

		// tiles are fetched as the view needs them unless a fixed download area is set
		protected bool IsAutomaticDownload()
		{
			return mFixedDownloadBounds.IsEmpty();
		}

		/// <summary>
		/// Fetches the fixed download area at the coarsest usable level and returns its first tile
		/// overlay.
		/// </summary>
		protected RasterOverlay GetSingleLayerOverlay()
		{
			// Uses mMinZoomLevel with the default tile cap, blocks until the downloads end, and
			// returns null when the area holds no tiles.
			ListEx<TileID> lTiles = GetTilesInBounds(mFixedDownloadBounds, mMinZoomLevel);
			DownloadTiles(lTiles, mTempPath);
			return lTiles.IsEmpty() ? null : GetTileOverlay(lTiles[0], mTempPath);
		}

		// user URL parameters take their default value
		protected void ReplaceUserParamsInString(ref string aStr)
		{
			foreach (OnlineDataSource.UserParam lParam in mSource.mUserParamList)
			{
				// Empty search strings are skipped because String.Replace throws on an empty old
				// value; a null default removes the placeholder.
				if (!String.IsNullOrEmpty(lParam.mReplaceStr))
					aStr = aStr.Replace(lParam.mReplaceStr, lParam.mDefault ?? "");
			}
		}

		// bounds again from the (re)built zoom levels, then reprojected
		protected void SetBounds()
		{
			// CalculateBoundingRect only fills an empty rectangle, so it is cleared first.
			SetNativeBoundingRect(new Rectangle2Dd());
			CalculateBoundingRect();
			HandleProjectionChanged();
		}

		// ------------------------------------------------ private

		// the coarsest level at least as fine as the view, from mMinZoomLevel on
		private uint GetViewZoomLevel()
		{
			Rectangle2Dd lView = Map.CoordinateMapper.GetViewportBounds();
			double lMpp = MeasureUtils.GetMetersPerPixel(Map.CoordinateMapper.GetWorldBounds(), Math.Abs(lView.Width()), Math.Abs(lView.Height()), CoordinateTransforms.GlobalProjection);
			// The search starts at mMinZoomLevel clamped to the last index (0 for an empty list)
			// and steps finer while the level is coarser than the view; with levels at 100, 50, 25
			// and 12.5 m/px and a view at 30, it stops at index 2.
			uint lLevel = Math.Min(mMinZoomLevel, (uint)Math.Max(0, mZoomLevelList.Count - 1));
			while (lLevel + 1 < mZoomLevelList.Count && mZoomLevelList[(int)lLevel].mMetersPerPixel > lMpp)
				++lLevel;
			return lLevel;
		}

		private Rectangle2Dd GetViewNativeBounds()
		{
			return CoordinateTransforms.ProjectRectangle(Map.CoordinateMapper.GetWorldBounds(), CoordinateTransforms.GlobalProjection, GetNativeProjection(), 4, 4, true);
		}

		// tiles of a level that meet aNativeBounds; a coarser level is used while there are too many
		private ListEx<TileID> GetTilesInBounds(Rectangle2Dd aNativeBounds, uint aZoomLevel, int aMaxTiles = MaxDrawTiles)
		{
			ListEx<TileID> lTiles = new ListEx<TileID>();
			aNativeBounds.Normalize();
			if (aNativeBounds.IsEmpty() || aZoomLevel >= mZoomLevelList.Count)
				return lTiles;
			int lRow1 = 0, lCol1 = 0, lRow2 = 0, lCol2 = 0;
			GetTileAtLocation(aNativeBounds.UpperLeft, aZoomLevel, ref lRow1, ref lCol1, true);
			GetTileAtLocation(aNativeBounds.LowerRight, aZoomLevel, ref lRow2, ref lCol2, true);
			ZoomLevel lLevel = mZoomLevelList[(int)aZoomLevel];
			// Corner tiles are ordered and clamped into the grid, so bounds spilling past the box
			// list only existing tiles.
			lRow1 = Math.Max(0, Math.Min(lRow1, lRow2)); lRow2 = Math.Min(lLevel.mNumTileRows - 1, Math.Max(lRow1, lRow2));
			lCol1 = Math.Max(0, Math.Min(lCol1, lCol2)); lCol2 = Math.Min(lLevel.mNumTileCols - 1, Math.Max(lCol1, lCol2));
			// The count is taken in long, and too many tiles retries one level coarser: for
			// example 20 by 20 = 400 exceeds 256. Level 0 is returned whatever its size.
			if ((long)(lRow2 - lRow1 + 1) * (lCol2 - lCol1 + 1) > aMaxTiles && aZoomLevel > 0)
				return GetTilesInBounds(aNativeBounds, aZoomLevel - 1, aMaxTiles);
			for (int lRow = lRow1; lRow <= lRow2; ++lRow)
				for (int lCol = lCol1; lCol <= lCol2; ++lCol)
					lTiles.Add(new TileID(aZoomLevel, lRow, lCol));
			return lTiles;
		}

		/// <summary>
		/// Downloads the tiles not yet under aPath (or older than the refresh time) and waits for
		/// them. A 401 answer puts the layer into the login-needed state.
		/// </summary>
		private bool DownloadTiles(ListEx<TileID> aTiles, string aPath)
		{
			TileDownloader.TileDownloadInfoList lList = new TileDownloader.TileDownloadInfoList();
			foreach (TileID lTile in aTiles)
			{
				string lFile = GetTileFilename(lTile.mZoomScale, lTile.mTileRow, lTile.mTileCol, aPath);
				// With a refresh time set, a file older than that many minutes is deleted so it is
				// fetched again.
				if (mRefreshTimeMinutes > 0 && FileSysUtils.FileExists(lFile) && File.GetLastWriteTimeUtc(lFile).AddMinutes(mRefreshTimeMinutes) < DateTime.UtcNow)
					FileSysUtils.DeleteFile(lFile);
				if (!String.IsNullOrEmpty(lFile) && !FileSysUtils.FileExists(lFile))
					lList.Add(new TileDownloader.TileDownloadInfo(lTile, GetTileDownloadUrl(lTile), lFile));
			}
			if (lList.IsEmpty())
				return true;

			bool lOk = true;
			// The lock serializes whole batches, so draw-time and SaveData downloads do not
			// interleave their queuing and waits.
			lock (mTileDownloader)
			{
				// Queuing is retried every 20 ms while the downloader refuses; after 101 failed
				// tries, about 2 seconds, the batch returns false.
				for (int i = 0; !mTileDownloader.QueueTileList(lList, GetUserName(), GetPassword()); ++i)
				{
					if (i >= 100) return false;
					Thread.Sleep(20);
				}
				foreach (TileDownloader.TileDownloadInfo lInfo in lList)
				{
					mTileDownloader.WaitTileDownload(lInfo.mTileID);
					lOk &= lInfo.mState == TileDownloader.DownloadState.Completed;
					// A download error ending in the Unauthorized status name puts the layer into
					// the login-needed state, which stops Draw until Reload clears it.
					if (lInfo.mDownloadError.EndsWith(System.Net.HttpStatusCode.Unauthorized.ToString()))
						SetLoginNeeded(true);
				}
			}
			return lOk;
		}

		// the loaded image overlay of a tile file, or null when it is missing or unreadable
		private RasterOverlay GetTileOverlay(TileID aTile, string aPath)
		{
			string lFile = GetTileFilename(aTile.mZoomScale, aTile.mTileRow, aTile.mTileCol, aPath);
			RasterOverlay lOverlay;
			lock (mTileOverlays)
			{
				// The key is the full tile file path, so the same tile under the saved and temp
				// folders is cached separately.
				if (mTileOverlays.TryGetValue(lFile, out lOverlay))
					return lOverlay;
			}
			// GMG, GeoTIFF and BILTerrain tiles are never turned into image overlays here; any
			// other non-JPG format loads as PNG.
			if (!FileSysUtils.FileExists(lFile) || mFormatName.mFormat == Format.GMG || mFormatName.mFormat == Format.GeoTIFF || mFormatName.mFormat == Format.BILTerrain)
				return null;

			lOverlay = mFormatName.mFormat == Format.JPG ? (RasterOverlay)new JPGOverlay(lFile) : new PNGOverlay(lFile);
			lOverlay.SetParentOverlay(this);
			// This TileID is what GetChildPositionData reads to place the overlay.
			lOverlay.SetParentOverlayData(aTile);
			lOverlay.SetNativeProjection(GetNativeProjection());
			// A failed load is not cached, so the next draw tries the file again.
			if (!lOverlay.Load())
				return null;
			lock (mTileOverlays)
			{
				if (mTileOverlays.Count >= MaxCachedTileOverlays)
				{
					foreach (RasterOverlay lOld in mTileOverlays.Values)
						lOld.Unload();
					mTileOverlays.Clear();
				}
				mTileOverlays[lFile] = lOverlay;
			}
			return lOverlay;
		}

		protected OnlineDataSource mSource;
		protected ListEx<ZoomLevel> mZoomLevelList;
		protected uint mBaseTileSize;
		protected FormatName mFormatName;
		protected string mTempPath;
		protected string mDownloadFileDirectoryName;
		protected TileDownloader mTileDownloader;
		protected Rectangle2Dd mSourceLatLonBounds;
		protected Rectangle2Dd mFixedDownloadBounds;
		protected uint mMinZoomLevel;
		protected double mMaxZoomMetersPerPixel;
		/// <summary>
		/// Minutes before a downloaded tile is fetched again; 0 turns expiry off.
		/// </summary>
		protected uint mRefreshTimeMinutes;
		protected int mMaxOverzoomLevels;
		protected bool mIsTiled;
		protected bool mIsTiledGdem;
		protected bool mIsVertical;
		protected bool mIsIntermap;
		protected bool mIsFullScreenDraw;
		protected bool mIsSavedData;
		protected string mSavedDataPath;

		private bool mLoginNeeded;
		private string mUserName;
		private string mPassword;
		private string mLastDownloadError;
		/// <summary>
		/// Loaded tile overlays keyed by file path; every access locks this dictionary.
		/// </summary>
		private Dictionary<string, RasterOverlay> mTileOverlays;
	}
}

/*
 * Reads a tiled, compressed elevation grid from a memory-mapped file and serves single samples to
 * the shader-based renderer. Static routines in the same class also average base tiles into
 * overview layers and encode tiles. Load parses the header and layer table, sizes a tile cache
 * against a process-wide byte total, builds a sparse tile offset index and sets the native
 * projection, then closes the file. GetElevation maps a row and column to a tile, finds or decodes
 * that tile into a most-recently-used cache under a lock, and returns the sample. The byte layouts
 * written by PackTileData are exactly those LoadTile decodes, so the two must change together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Graphics;

namespace WelvaZo.Core
{
  //============================================================================
  public class TelriRiaGridOverlay : RasterOverlay
  {
    // constants
    const ulong MIN_TILE_CACHE_SIZE = 2 * 1024 * 1024;
    /// <summary>
    /// Upper bound on the static mTotalCacheSize sum, 128 times the 2 MiB minimum or 256 MiB. Once
    /// the sum reaches it, later loads shrink their caches to half the default, or to a quarter
    /// once the sum reaches twice this bound.
    /// </summary>
    const ulong MAX_TOTAL_TILE_CACHE_SIZE = MIN_TILE_CACHE_SIZE * 128;
    /// <summary>
    /// Per-overlay cache cap of 4 MiB; a default cache bigger than this is cut to as many whole
    /// tiles as fit, but never fewer than two.
    /// </summary>
    const ulong MAX_TILE_CACHE_SIZE = 4 * 1024 * 1024;
    /// <summary>
    /// Most entries kept in mTileInfoList; LoadTileIndex halves the tile count, doubling the stride
    /// between indexed tiles, until the count is at or below this.
    /// </summary>
    const ulong MAX_TILE_IDX_SIZE = 256 * 1024;
    /// <summary>
    /// Integer no-data marker used by the encoders and by the 32-bit decoders; it never takes part
    /// in minimums, maximums or averages.
    /// </summary>
    const Int32 mcNoDataValue = Int32.MaxValue;
    /// <summary>
    /// Float value written into decoded tiles and into aElev for missing samples; GetElevation
    /// reports false exactly when its result equals this value.
    /// </summary>
    const float mcNoDataValueFloat = -2.1474836e+09f;
    // private members
    private MemoryMappedFile mReadFile = null;
    /// <summary>
    /// Last header parsed by LoadHeader; LoadTileIndex and GetTileInfo read the tile size table
    /// offset and record size from it, so it must stay set while tiles are being loaded.
    /// </summary>
    private PackedHeader mHeader = null;
    private int mImageHeight = 0;
    private int mImageWidth = 0;
    /// <summary>
    /// Sum of tiles over all resolution layers; valid tile indices run from 0 to one less than
    /// this, and it bounds both the cache size and the tile offset index.
    /// </summary>
    private uint mTileCount = 0;
    private ElevUnits mElevUnits = ElevUnits.Unknown;
    /// <summary>
    /// Sparse tile locator holding the file offset and byte size of every 2^mTileInfoListShift-th
    /// tile, starting at tile 0.
    /// </summary>
    private List<TileInfo> mTileInfoList = null;
    /// <summary>
    /// Log2 of the stride between tiles stored in mTileInfoList; 0 means every tile is stored.
    /// </summary>
    private uint mTileInfoListShift = 0;
    /// <summary>
    /// Tiles are 2^mTilePowerX samples wide and 2^mTilePowerY tall, stored row-major, so a sample's
    /// index in a tile is (row &lt;&lt; mTilePowerX) + column.
    /// </summary>
    private byte mTilePowerX = 0;
    private byte mTilePowerY = 0;
    /// <summary>
    /// Samples per tile, 2^(mTilePowerX + mTilePowerY); every cache buffer has exactly this length.
    /// </summary>
    private uint mTileSamples = 0;
    /// <summary>
    /// Indexed by ModelTiePointIdx as a pixel position I,J and its model X,Y; LoadHeader ties pixel
    /// (0.5, 0.5) to the header's minimum X and maximum Y.
    /// </summary>
    private double[] mModelTiePoints = new double[6];
    private double[] mPixelScale = new double[2];
    private ResLayerList mResLayerList = null;
    /// <summary>
    /// Layer GetElevation uses to map rows and columns to tiles; LoadHeader sets it to the first
    /// record of the layer table and no code here changes it afterwards.
    /// </summary>
    private ResLayer mCurResLayer = null;
    /// <summary>
    /// Ordered most recently used first: entry 0 is the tile read last, and a miss reuses the last
    /// entry.
    /// </summary>
    private List<TileCacheEntry> mTileCache = null;
    /// <summary>
    /// Guards mTileCache, mReadFile and the cache entries in GetElevation, which may run on several
    /// threads at once.
    /// </summary>
    private Object mLock = new Object();
    /// <summary>
    /// Number of entries in mTileCache, between 1 and mTileCount after a successful Load.
    /// </summary>
    private uint mTileCacheSize = 0;
    /// <summary>
    /// Static, so it sums the cache bytes of every overlay loaded in the process; each Load reads
    /// the sum to pick its own cache size and then adds its share.
    /// </summary>
    private static uint mTotalCacheSize = 0;
    /// <summary>
    /// Item1 is the tile's byte offset in the file and Item2 its compressed size in bytes.
    /// </summary>
    private class TileInfo : System.Tuple<ulong, int>
    {
      public TileInfo(ulong aFirst, int aSecond) : base(aFirst, aSecond)
      { }
    }
    /// <summary>
    /// One decoded tile in the cache. mTileIdx starts at uint.MaxValue, which never equals a real
    /// index because real indices are below mTileCount, so a fresh entry never gives a false hit.
    /// mStartRow and mStartCol are the tile's first row and column in the current layer's sample
    /// grid, and mFailed marks a tile whose decode failed so that reads from it return no data.
    /// </summary>
    private class TileCacheEntry
    {
      public float[] mData;
      public int mStartCol;
      public int mStartRow;
      public uint mTileIdx;
      public bool mFailed;
      public TileCacheEntry()
      {
        mData = null;
        mStartCol = -1;
        mStartRow = -1;
        mTileIdx = uint.MaxValue;
        mFailed = false;
      }
    }
    /// <summary>
    /// Represents the header structure of packed grid overlay data.
    /// This class contains metadata about the grid including dimensions,
    /// coordinate bounds, tiling information, and offsets to various
    /// data structures within the overlay file.
    /// </summary>
    private class PackedHeader
    {
      public Int32 mHeaderSize;
      public UInt32 mMagicNumber;
      public Double mMinX;
      public Double mMaxY;
      public Double mPixelSizeX;
      public Double mPixelSizeY;
      public Int32 mImageWidth;
      public Int32 mImageHeight;
      public Byte mTilePowerX;
      public Byte mTilePowerY;
      public SByte mElevUnits;
      public Int32 mMinZ;
      public Int32 mMaxZ;
      public UInt32 mProjOffset;
      public UInt32 mProjSize;
      public UInt32 mLayerTableOffset;
      public UInt32 mLayerTableSize;
      public UInt32 mLayerTableRecSize;
      public UInt32 mTileSizeTableOffset;
      public UInt32 mTileSizeTableRecSize;
      public UInt32 mTileTableOffset;
      /// <summary>
      /// Reads the fields one after another in declaration order; each Read call returns the bytes
      /// it consumed, which advances aOffset, so this order is the on-disk layout. aSize is the
      /// length taken from the file's first four bytes and must equal the 91 bytes SizeOf adds up.
      /// </summary>
      public void Read(MemoryMappedFile aFile, Int64 aOffset, Int32 aSize)
      {
        exc.Assert(aSize == SizeOf(), "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "Read", 95);
        aOffset += aFile.Read(aOffset, ref mHeaderSize);
        aOffset += aFile.Read(aOffset, ref mMagicNumber);
        aOffset += aFile.Read(aOffset, ref mMinX);
        aOffset += aFile.Read(aOffset, ref mMaxY);
        aOffset += aFile.Read(aOffset, ref mPixelSizeX);
        aOffset += aFile.Read(aOffset, ref mPixelSizeY);
        aOffset += aFile.Read(aOffset, ref mImageWidth);
        aOffset += aFile.Read(aOffset, ref mImageHeight);
        aOffset += aFile.Read(aOffset, ref mTilePowerX);
        aOffset += aFile.Read(aOffset, ref mTilePowerY);
        aOffset += aFile.Read(aOffset, ref mElevUnits);
        aOffset += aFile.Read(aOffset, ref mMinZ);
        aOffset += aFile.Read(aOffset, ref mMaxZ);
        aOffset += aFile.Read(aOffset, ref mProjOffset);
        aOffset += aFile.Read(aOffset, ref mProjSize);
        aOffset += aFile.Read(aOffset, ref mLayerTableOffset);
        aOffset += aFile.Read(aOffset, ref mLayerTableSize);
        aOffset += aFile.Read(aOffset, ref mLayerTableRecSize);
        aOffset += aFile.Read(aOffset, ref mTileSizeTableOffset);
        aOffset += aFile.Read(aOffset, ref mTileSizeTableRecSize);
        aOffset += aFile.Read(aOffset, ref mTileTableOffset);
      }
      /// <summary>
      /// Writes the same fields in the same order Read expects; changing one side alone breaks the
      /// layout.
      /// </summary>
      public void Write(BufferedFile aFile)
      {
        aFile.Write(mHeaderSize);
        aFile.Write(mMagicNumber);
        aFile.Write(mMinX);
        aFile.Write(mMaxY);
        aFile.Write(mPixelSizeX);
        aFile.Write(mPixelSizeY);
        aFile.Write(mImageWidth);
        aFile.Write(mImageHeight);
        aFile.Write(mTilePowerX);
        aFile.Write(mTilePowerY);
        aFile.Write(mElevUnits);
        aFile.Write(mMinZ);
        aFile.Write(mMaxZ);
        aFile.Write(mProjOffset);
        aFile.Write(mProjSize);
        aFile.Write(mLayerTableOffset);
        aFile.Write(mLayerTableSize);
        aFile.Write(mLayerTableRecSize);
        aFile.Write(mTileSizeTableOffset);
        aFile.Write(mTileSizeTableRecSize);
        aFile.Write(mTileTableOffset);
      }
      /// <summary>
      /// 59 bytes up to mMaxZ plus eight 4-byte offsets and sizes, 91 in all, with no padding
      /// between fields.
      /// </summary>
      public static UInt32 SizeOf()
      {
        return 4 + 4 + 8 + 8 + 8 + 8 + 4 + 4 + 1 + 1 + 1 + 4 + 4 +
            4 + 4 + 4 + 4 + 4 + 4 + 4 + 4;
      }
    }
    /// <summary>
    /// Represents a record of the resolution layer table
    /// </summary>
    private struct PackedLayer
    {
      /// <summary>
      /// Log2 of the layer's downsampling; a layer with shift 2 has one sample per 4 by 4 block of
      /// full-resolution samples.
      /// </summary>
      public Byte mShift;
      /// <summary>
      /// Index of this layer's first tile in the single tile numbering shared by all layers.
      /// </summary>
      public UInt32 mFirstTileIdx;
      public UInt32 mTilesPerRow;
      public UInt32 mTilesPerCol;

      /// <summary>
      /// Reads one 13-byte layer record at aOffset in the same field order Write uses; the caller
      /// steps aOffset by the header's record size.
      /// </summary>
      public void Read(MemoryMappedFile aFile, Int64 aOffset, UInt32 aSize)
      {
        exc.Assert(aSize == SizeOf(), "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "Read", 192);
        aOffset += aFile.Read(aOffset, ref mShift);
        aOffset += aFile.Read(aOffset, ref mFirstTileIdx);
        aOffset += aFile.Read(aOffset, ref mTilesPerRow);
        aOffset += aFile.Read(aOffset, ref mTilesPerCol);
      }
      public void Write(BufferedFile aFile)
      {
        aFile.Write(mShift);
        aFile.Write(mFirstTileIdx);
        aFile.Write(mTilesPerRow);
        aFile.Write(mTilesPerCol);
      }
      public static UInt32 SizeOf()
      {
        return 1 + 4 + 4 + 4;
      }
    };
    //------------------------------------------------------------------
    public class TileBufGrid : SmartGrid<int>
    {
      public TileBufGrid() : base()
      { }
    }
    //---------------------------------------------------------------
    private class ResLayer
    {
      public byte mShift;
      public uint mFirstTileIdx;
      public uint mTilesPerRow;
      public uint mTilesPerCol;
      /// <summary>
      /// One row of integer samples per tile of this layer; only the overview routine reads it,
      /// through GetTileData, and loading leaves it null.
      /// </summary>
      public TileBufGrid mTileDataBuf;

      public ResLayer()
      {
        mShift = 0;
        mFirstTileIdx = 0;
        mTilesPerRow = 0;
        mTilesPerCol = 0;
        mTileDataBuf = null;
      }
      /// <summary>
      /// Returns the row of mTileDataBuf for tile aTileIdx, the buffer UpdateOverviewTile writes
      /// averaged samples into.
      /// </summary>
      public IList<int> GetTileData(int aTileIdx)
      {
        return mTileDataBuf.GetRow(aTileIdx);
      }
    }
    //----------------------------------------------------------------
    private class ResLayerList : ListEx<ResLayer>
    {
      public ResLayerList() : base()
      { }
      public ResLayerList(int aCapacity) : base(aCapacity)
      { }
    }
    //----------------------------------------------------------------
    /// <summary>
    /// Defines the different strategies for compressing and storing tile data.
    /// </summary>
    private enum TileType : byte
    {
      /// <summary>
      /// Entire tile contains the same value throughout (constant value optimization).
      /// </summary>
      eTileConstant = 0,
      /// <summary>
      /// Tile contains only no-data values (empty tile optimization).
      /// </summary>
      eTileEmpty = 1,
      /// <summary>
      /// Tile data represented with single bits (for binary data or very small value ranges).
      /// </summary>
      eTile1Bit = 2,
      /// <summary>
      /// Tile data represented with 4 bits per pixel (small value ranges).
      /// </summary>
      eTile4Bit = 3,
      /// <summary>
      /// Tile data represented with 8 bits per pixel (moderate value ranges).
      /// </summary>
      eTile8Bit = 4,
      /// <summary>
      /// Tile data represented with 16 bits per pixel (wide value ranges).
      /// </summary>
      eTile16Bit = 5,
      /// <summary>
      /// Tile data represented with 32 bits per pixel (full range integer data).
      /// </summary>
      eTile32Bit = 6,
      /// <summary>
      /// Tile data represented with 32-bit floating point values.
      /// </summary>
      eTile32BitFloat = 7,
      /// <summary>
      /// Run-length encoding for 8-bit data combined with no-data value runs.
      /// </summary>
      eTile8BitNoDataRuns = 8,
      /// <summary>
      /// Run-length encoding for 16-bit data combined with no-data value runs.
      /// </summary>
      eTile16BitNoDataRuns = 9,
      /// <summary>
      /// Run-length encoding where values are min index byte and counts of no-data or min value.
      /// </summary>
      eTileMinAndNoDataRuns = 10,
      /// <summary>
      /// 8-bit run-length encoding (consecutive identical values compressed).
      /// </summary>
      eTile8BitRLE = 11,
      /// <summary>
      /// 16-bit run-length encoding (consecutive identical values compressed).
      /// </summary>
      eTile16BitRLE = 12,
      /// <summary>
      /// 32-bit run-length encoding (consecutive identical values compressed).
      /// </summary>
      eTile32BitRLE = 13,
      /// <summary>
      /// Delta compression: stores differences between adjacent pixels instead of absolute values.
      /// </summary>
      eTileDeltaPacked = 14,
      /// <summary>
      /// Total number of tile types (used for array sizing and validation).
      /// </summary>
      eNumTileTypes = 15
    }
    //-------------------------------------------------------------------------
    public TelriRiaGridOverlay(string aFilename) : base(aFilename)
    {
      // Only the file name is given here; header, layer, index and cache state are all filled in
      // later by Load.
      exc.Assert(!String.IsNullOrEmpty(aFilename), "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", ".ctor", 280);

      mElevUnits = ElevUnits.Unknown;
    }
    //-------------------------------------------------------------------------
    public override int GetImageWidth()
    {
      return mImageWidth;
    }
    //-------------------------------------------------------------------------
    public override int GetImageHeight()
    {
      return mImageHeight;
    }
    //-------------------------------------------------------------------------
    public override bool IsVertical()
    {
      return true;
    }
    //-------------------------------------------------------------------------
    public override float GetMinElevation()
    {
      // Holds the header's minimum elevation from LoadHeader until Unload resets it to zero.
      return mMinSampleValue;
    }
    //-------------------------------------------------------------------------
    public override float GetMaxElevation()
    {
      return mMaxSampleValue;
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Loads the grid overlay file and initializes all data structures for rendering.
    /// This method reads the file header, tile indices, resolution layers, and projection
    /// information. It also determines the tile cache size based on the cache already in use.
    /// </summary>
    /// <returns>True if the file was successfully loaded and initialized; otherwise, false.</returns>
    public override bool Load()
    {
      // The contract for Load() is to complete the SELVOVAN with all needed
      // functions and values INCLUDING a native projection.
      // There are some cases where the selvovan won't load... the most common
      // is a SELVOVAN where the native projection is not supported. In this case
      // we must make sure we release everything assoc with this SELVOVAN.

      bool wasLoaded = false;

      // The Load should ALWAYS be done on a thread different from the
      // drawing thread so we don't want to block the drawing.
      mReadFile = new MemoryMappedFile();
      // mReadFile is created just above so OpenReadFile has an object to open; if opening fails
      // the whole try block is skipped and the Unload below releases everything.
      if (OpenReadFile())
      {
        try
        {
          // Any failure in this block is thrown, reported in the catch, and leaves wasLoaded
          // false.
          if (!base.Load())
          {
            throw new Exception("Unable to load base class.");
          }

          if (!LoadHeader())
          {
            throw new Exception("Unable to load header information.");
          }

          // Depends on mModelTiePoints, mPixelScale and the image size, which LoadHeader has just
          // set.
          CalculateBoundingRect();

          mTileCount = 0;
          uint aIdx, aSize;
          ulong aTotalTiles = 0;

          // Sums tiles over all layers in 64 bits and rejects a total above uint.MaxValue, since
          // tile indices are 32-bit; layers of 4 by 3 and 2 by 2 tiles give 16 tiles, numbered 0
          // to 15.
          for (int i = 0; i < mResLayerList.Count; i++)
          {
            aTotalTiles += (ulong)mResLayerList[i].mTilesPerCol * mResLayerList[i].mTilesPerRow;
            if (aTotalTiles > uint.MaxValue)
            {
              throw new Exception("Invalid tile count.");
            }
          }
          // With no tiles there is nothing to cache or index, so the load fails.
          if (aTotalTiles == 0)
          {
            throw new Exception("Invalid tile count.");
          }
          mTileCount = (uint)aTotalTiles;

          exc.Assert(mResLayerList.Count > 0, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "Load", 356);

          // The default cache holds two rows of tiles of the first layer.
          mTileCacheSize = mResLayerList[0].mTilesPerRow * 2;
          exc.Assert(mTileCacheSize != 0, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "Load", 358);

          // Bytes per decoded tile; with both tile powers at 8, 65536 samples times 4 bytes is
          // 262144 bytes.
          aSize = mTileSamples * sizeof(Single);
          ulong aCacheBytes = (ulong)aSize * mTileCacheSize;
          // Pressure from other overlays takes priority over the per-overlay bounds. Without it,
          // 262144-byte tiles with two tiles per row give a default of 4 tiles or 1 MiB, below the
          // 2 MiB minimum, so the cache becomes 2 MiB / 262144 = 8 tiles; with 20 tiles per row,
          // 40 tiles is 10 MiB, so it is cut to 4 MiB / 262144 = 16 tiles.
          if (mTotalCacheSize >= MAX_TOTAL_TILE_CACHE_SIZE)
          {
            if (mTotalCacheSize >= 2 * MAX_TOTAL_TILE_CACHE_SIZE)
            {
              mTileCacheSize /= 4;
            }
            else
            {
              mTileCacheSize /= 2;
            }
          }
          else if (aCacheBytes < MIN_TILE_CACHE_SIZE)
          {
            mTileCacheSize = (uint)(MIN_TILE_CACHE_SIZE / aSize);
            mTileCacheSize = Math.Max(mTileCacheSize, 2);
          }
          else if (aCacheBytes > MAX_TILE_CACHE_SIZE)
          {
            mTileCacheSize = (uint)(MAX_TILE_CACHE_SIZE / aSize);
            mTileCacheSize = Math.Max(mTileCacheSize, 2);
          }
          // Never more entries than tiles exist, and at least one, which GetElevation relies on
          // when it reuses the last entry on a miss.
          mTileCacheSize = Math.Min(mTileCacheSize, mTileCount);
          mTileCacheSize = Math.Max(mTileCacheSize, 1);

          mTileCache = new List<TileCacheEntry>((int)mTileCacheSize);
          // Adds this overlay's cache bytes to the process-wide sum that later loads will see.
          mTotalCacheSize += (uint)(mTileCacheSize * aSize);
          // Every entry gets its own full-size buffer up front; LoadTile decodes into these in
          // place.
          for (aIdx = 0; aIdx < mTileCacheSize; aIdx++)
          {
            TileCacheEntry pTileCacheEntry = new TileCacheEntry();
            pTileCacheEntry.mData = new float[mTileSamples];
            exc.Assert(pTileCacheEntry.mData != null, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "Load", 396);
            mTileCache.Add(pTileCacheEntry);
          }

          // Needs mTileCount from above, and reads the tile size table while the file is still
          // open.
          LoadTileIndex();

          // The projection string stored in the file is used only when no native projection is set
          // yet.
          if (mHeader.mProjSize > 0 && GetNativeProjection() == null)
          {
            // The extra slot keeps its default null character, and every null character is
            // stripped before the string is parsed.
            char[] aProjStr = new char[mHeader.mProjSize + 1];

            mReadFile.Read(mHeader.mProjOffset, ref aProjStr, mHeader.mProjSize);

            Projection pNatProj = PRJFile.GetProjectionFromPRJString(new String(aProjStr).Replace("\0", ""));

            if (pNatProj != null)
            {
              SetNativeProjection(pNatProj);
            }
            else
            {
              // This SELVOVAN has an unknown projection so this SELVOVAN cannot be loaded.
              SetFailLoadProjection(true);
              throw new Exception("Failed to create projection.");
            }
          }

          if (GetNativeProjection() == null)
          {
            exc.Assert(false, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "Load", 433);
            throw new Exception("Failed to set native projection.");
          }

          // Passes the header's elevation units on to the base class before CompleteLoad runs.
          SetVerticalUnits(mElevUnits);

          // Only CompleteLoad's result decides success; every earlier step either succeeds or
          // throws.
          wasLoaded = CompleteLoad();
        }
        catch (Exception e)
        {
          exc.ReportException(e, "", "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "Load", 445);
        }

        // The file is closed on every path out of the try, successful or not; LoadTile reopens it
        // for each tile it decodes.
        CloseReadFile();
      }

      // If we weren't successfully loaded, Unload everything.
      if (!wasLoaded)
      {
        // Clears all partial state, including a half-built cache and index, so an overlay that
        // failed to load holds nothing.
        Unload();
      }

      return wasLoaded;
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Unloads the grid overlay file and releases all cached data.
    /// This method closes file handles and clears memory buffers to free resources.
    /// </summary>
    public override void Unload()
    {
      // Resets every field Load and LoadHeader set, so the same object can be loaded again from
      // scratch.
      CloseReadFile();

      mReadFile = null;
      mHeader = null;
      mImageHeight = 0;
      mImageWidth = 0;
      mTileCount = 0;
      mElevUnits = ElevUnits.Unknown;
      mTileInfoList = null;
      mTileInfoListShift = 0;
      mTilePowerX = 0;
      mTilePowerY = 0;
      mTileSamples = 0;
      mResLayerList = null;
      mCurResLayer = null;
      mTileCache = null;
      mTileCacheSize = 0;
      mMinSampleValue = 0;
      mMaxSampleValue = 0;

      base.Unload();
    }
    //------------------------------------------------------------------
    /// <summary>
    /// Parses only the grid dimensions (width and height) from the grid overlay file.
    /// This method is used when only dimension information is needed without full loading.
    /// </summary>
    /// <param name="aWidth">Output parameter that receives the grid width in pixels.</param>
    /// <param name="aHeight">Output parameter that receives the grid height in pixels.</param>
    /// <returns>True if dimensions were successfully parsed; otherwise, false.</returns>
    public bool ParseGridSize(ref int aWidth, ref int aHeight)
    {
      bool aResult = false;

      // Only the header is read; no tile index, cache or projection is set up.
      mReadFile = new MemoryMappedFile();
      if (OpenReadFile())
      {
        try
        {
          if (LoadHeader())
          {
            // On any failure aWidth and aHeight keep the caller's values and the result is false.
            aWidth = mImageWidth;
            aHeight = mImageHeight;
            aResult = true;
          }
        }
        catch (Exception e)
        {
          exc.ReportException(e, "", "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "ParseGridSize", 511);
        }
        // Runs whether or not the header parsed, closing the file and clearing header state so the
        // object is left unloaded; it is skipped only when the file never opened.
        Unload();
      }
      return aResult;
    }
    //------------------------------------------------------------------
    /// <summary>
    /// Retrieves the elevation value at the specified grid cell (row, column).
    /// This method handles resolution layer selection, tile caching, and decompression.
    /// </summary>
    /// <param name="aRow">Row index in the grid.</param>
    /// <param name="aCol">Column index in the grid.</param>
    /// <param name="aElev">Output parameter that receives the elevation value.</param>
    /// <returns>True if elevation was successfully retrieved; false if out of bounds or tile load failed.</returns>
    public override bool GetElevation(int aRow, int aCol, ref float aElev)
    {
      // This function can be called from multiple threads at once so we need
      // to use a lock because we are modifying shared member variables.
      lock (mLock)
      {
        // Preset so every early return hands back the no-data value.
        aElev = mcNoDataValueFloat;

        // Bounds are checked against the full-resolution size before the layer shift is applied.
        if (aRow < 0 || aRow >= mImageHeight || aCol < 0 || aCol >= mImageWidth)
        {
          return false;
        }

        // Converts to the current layer's sample grid; with shift 1, row 600 becomes row 300.
        aRow >>= mCurResLayer.mShift;
        aCol >>= mCurResLayer.mShift;

        // Tiles are numbered row-major within a layer, after the tiles of earlier layers. With
        // both tile powers at 8, four tiles per row and shift 0, row 600 and column 300 fall in
        // tile row 2 and tile column 1, giving tile 2 * 4 + 1 = 9 plus mFirstTileIdx.
        uint aTileIdx = (uint)(aRow >> mTilePowerY) * mCurResLayer.mTilesPerRow + (uint)(aCol >> mTilePowerX);
        aTileIdx += mCurResLayer.mFirstTileIdx;

        int aIdx = 0;
        // search tile cache for desired tile
        for (aIdx = 0; aIdx < mTileCacheSize; aIdx++)
        {
          if (aTileIdx == mTileCache[aIdx].mTileIdx)
          {
            break;
          }
        }

        if (aIdx == (int)mTileCacheSize)
        {
          // this is the least recently used tile so hopefully we ae done with it
          aIdx = (int)mTileCacheSize - 1;

          // An index at or past mTileCount would fail in GetTileInfo, so it returns no data
          // without touching the cache.
          if (aTileIdx < mTileCount)
          {
            // The reused entry is overwritten even if decoding fails; mFailed then makes every
            // read from it return no data, and the tile is not retried while it stays cached.
            mTileCache[aIdx].mFailed = !LoadTile(aTileIdx, ref mTileCache[aIdx].mData);
          }
          else
          {
            return false;
          }

          // Records the tile's identity and origin; for row 600 and column 300 with tile powers of
          // 8, the origin is row 512, column 256.
          mTileCache[aIdx].mTileIdx = aTileIdx;
          mTileCache[aIdx].mStartCol = (aCol >> mTilePowerX) << mTilePowerX;
          mTileCache[aIdx].mStartRow = (aRow >> mTilePowerY) << mTilePowerY;
        }
        // Moves the found or refilled entry to the front by shifting the entries before it back
        // one place, so the least recently used entry always ends up last; an entry already at 0
        // needs no move.
        if (aIdx < (int)mTileCacheSize && aIdx > 0)
        {
          TileCacheEntry pEntry = mTileCache[aIdx];
          // make this tile the most recently used
          for (int i = aIdx - 1; i >= 0; i--)
          {
            mTileCache[i + 1] = mTileCache[i];
          }
          mTileCache[0] = pEntry;
        }

        if (!mTileCache[0].mFailed)
        {
          // Offsets within the tile; with origin 512, 256, row 600 and column 300 give sample row
          // 88, column 44 and index (88 << 8) + 44 = 22572.
          int aSampleRow = aRow - mTileCache[0].mStartRow;
          int aSampleCol = aCol - mTileCache[0].mStartCol;
          exc.Assert(aSampleRow >= 0, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "GetElevation", 593);
          exc.Assert(aSampleCol >= 0, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "GetElevation", 594);
          exc.Assert(aSampleRow < 1 << mTilePowerY, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "GetElevation", 595);
          exc.Assert(aSampleCol < 1 << mTilePowerX, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "GetElevation", 596);

          aElev = mTileCache[0].mData[((ulong)aSampleRow << mTilePowerX) + (ulong)aSampleCol];
        }
        else
        {
          aElev = mcNoDataValueFloat;
        }
        // A stored sample equal to mcNoDataValueFloat is indistinguishable from missing data, so
        // false means no usable value, not only a failed read.
        return aElev != mcNoDataValueFloat;
      }
    }
    //------------------------------------------------------------------
    /// <summary>
    /// Determines whether the grid overlay contains any data.
    /// </summary>
    /// <returns>True if the overlay is empty; otherwise, false.</returns>
    public override bool IsEmpty()
    {
      // Grids are never empty
      return (mTileCacheSize >= 0) ? false : true;
    }
    //------------------------------------------------------------------
    /// <summary>
    /// Calculates the bounding rectangle in native projection coordinates.
    /// The bounding rect encompasses all elevation samples in the grid.
    /// </summary>
    public override void CalculateBoundingRect()
    {
      //calculate the bounding rect.  Remember that the bounding rect
      //needs to include all tie pts in the calculation and does not handle
      //rotated rasters.

      double aMinX = mModelTiePoints[(int)ModelTiePointIdx.I];
      double aMinY = mModelTiePoints[(int)ModelTiePointIdx.J];

      // The tie point puts the first sample's centre, pixel (0.5, 0.5), at the header X, so
      // stepping back half a pixel gives the outer left edge. With X 100, pixel width 2 and 10
      // columns, the left edge is 100 - 0.5 * 2 = 99 and the right edge is 99 + 10 * 2 = 119.
      double aMaxX = mModelTiePoints[(int)ModelTiePointIdx.X] - aMinX * mPixelScale[(int)PixelScaleIdx.X];
      // Y grows upward while rows grow downward, so the top edge lies half a pixel above the tie
      // Y, and the bottom edge is that top minus height times pixel height.
      double aMaxY = mModelTiePoints[(int)ModelTiePointIdx.Y] + aMinY * mPixelScale[(int)PixelScaleIdx.Y];

      aMinX = aMaxX;
      aMinY = aMaxY;

      aMaxX += mImageWidth * mPixelScale[(int)PixelScaleIdx.X];
      aMaxY -= mImageHeight * mPixelScale[(int)PixelScaleIdx.Y];

      // After the reuse above, aMaxY holds the bottom edge and aMinY the top edge, so the
      // arguments are left, bottom, right and top.
      Rectangle2Dd aNativeBoundingRect = new Rectangle2Dd(aMinX, aMaxY, aMaxX, aMinY);
      SetNativeBoundingRect(aNativeBoundingRect);
    }
    //------------------------------------------------------------------
    /// <summary>
    /// Converts grid cell coordinates to ARGB color using the current shader.
    /// This method retrieves elevation or slope data as needed by the shader type.
    /// </summary>
    /// <param name="aRow">Row index in the grid.</param>
    /// <param name="aCol">Column index in the grid.</param>
    /// <returns>The converted ARGB color value.</returns>
    public override Color GetRowColColor(int aRow, int aCol)
    {
      ShaderInfo pShaderInfo = null;
      // GetDrawShader returns the active shader and fills pShaderInfo, which carries the inputs
      // for Shade and receives its colour.
      Shader pCurDrawShader = GetDrawShader(out pShaderInfo);
      // NOTE: We do NOT call ChangeDomain on the shader! This is because the resulting
      // call to SetDomain would reset the shader's CurRDomain to (0,0), which breaks
      // the caching logic that tracks when the domain has changed.

      if (pCurDrawShader.IsElevationRequired() || pShaderInfo.mIsWaterEnabled)
      {
        // Elevation is fetched only when the shader uses it or water is on; a missing sample makes
        // the pixel transparent.
        float aPixElev = 0;

        // Get the pixel color from the image buffer.
        if (!GetElevation(aRow, aCol, ref aPixElev))
        {
          // The call to GetElevation returns false when aElevation == mcNoDataValue,
          // so it's not necessarily "file position out of range".
          return Color.Transparent;
        }
        // Converted to metres before shading, so the shader gets the same units whatever the
        // file's vertical units.
        pShaderInfo.mElevMeter = ConvertElevationToMeters(aPixElev);
      }

      if (pCurDrawShader.IsSlopeInfoRequired() || pShaderInfo.mIsLightingEnabled)
      {
        // Slope and normal are fetched only when the shader or lighting needs them, after the
        // elevation step, so a pixel with no elevation never reaches this lookup.
        float aPixSlope = 0;
        Vector aNormal = null;

        // Get the pixel color from the image buffer.
        if (!GetSlopeInfo(aRow, aCol, ref aPixSlope, out aNormal))
        {
          return Color.Transparent;
        }
        pShaderInfo.mSlopeRad = aPixSlope;
        pShaderInfo.mNormal = aNormal;
      }

      // Shade writes mPixelColor into pShaderInfo, and that colour is returned.
      pCurDrawShader.Shade(pShaderInfo);
      return pShaderInfo.mPixelColor;
    }
    //------------------------------------------------------------------
    /// <summary>
    /// Converts grid cell coordinates to ARGB color using the current shader.
    /// This method retrieves elevation or slope data as needed by the shader type.
    /// </summary>
    /// <param name="aRow">Row index in the grid.</param>
    /// <param name="aCol">Column index in the grid.</param>
    /// <param name="aColor">Output parameter that receives the converted ARGB color.</param>
    /// <returns>True if color was successfully converted; otherwise, false.</returns>
    public override bool GetRowColColor(int aRow, int aCol, out Color aColor)
    {
      ShaderInfo pShaderInfo = null;
      Shader pCurDrawShader = GetDrawShader(out pShaderInfo);
      // NOTE: We do NOT call ChangeDomain on the shader! This is because the resulting
      // call to SetDomain would reset the shader's CurRDomain to (0,0), which breaks
      // the caching logic that tracks when the domain has changed.

      if (pCurDrawShader.IsElevationRequired() || pShaderInfo.mIsWaterEnabled)
      {
        float aPixElev = 0;
        // Get the pixel color from the image buffer.
        if (!GetElevation(aRow, aCol, ref aPixElev))
        {
          // Every path of this overload returns true; a missing sample is reported only through a
          // transparent aColor.
          aColor = Color.Transparent;
          return true;
        }
        pShaderInfo.mElevMeter = ConvertElevationToMeters(aPixElev);
      }

      if (pCurDrawShader.IsSlopeInfoRequired() || pShaderInfo.mIsLightingEnabled)
      {
        float aPixSlope = 0;
        Vector aNormal = null;
        // Get the pixel color from the image buffer.
        if (!GetSlopeInfo(aRow, aCol, ref aPixSlope, out aNormal))
        {
          aColor = Color.Transparent;
          return true;
        }
        pShaderInfo.mSlopeRad = aPixSlope;
        pShaderInfo.mNormal = aNormal;
      }

      pCurDrawShader.Shade(pShaderInfo);
      aColor = pShaderInfo.mPixelColor;
      return true;
    }
    //------------------------------------------------------------------
    /// <summary>
    /// Updates overview tiles in higher resolution layers by averaging data from base layer tiles.
    /// This method creates multiple resolution levels for efficient rendering at different zoom levels.
    /// </summary>
    /// <param name="aHdr">Packed header containing tile power information.</param>
    /// <param name="aLayer">Resolution layer to update with averaged data.</param>
    /// <param name="aDataBuf">Source data buffer from the base layer.</param>
    /// <param name="aTileRow">Tile row index in the base layer.</param>
    /// <param name="aTileCol">Tile column index in the base layer.</param>
    private static void UpdateOverviewTile(PackedHeader aHdr, ResLayer aLayer, int[] aDataBuf,
                                           uint aTileRow, uint aTileCol)
    {
      #region Function Body
      //get tile row and col index of this tile in the output image, which is a lower resolution image
      uint aTileRowAtLayer = aTileRow >> aLayer.mShift;
      // Each overview tile covers 2^mShift by 2^mShift base tiles; with shift 1, base tile row 3,
      // column 5 lands in overview tile row 1, column 2.
      uint aTileColAtLayer = aTileCol >> aLayer.mShift;
      IList<int> aOutData = aLayer.GetTileData((int)(aTileRowAtLayer * aLayer.mTilesPerRow + aTileColAtLayer));
      uint aTilePerCol = 1;
      uint aTilePerRow = 1;

      // Number of destination samples this base tile fills along each axis, 2^(tile power -
      // shift); with tile power 8 and shift 1 that is 128, a quarter of the 256 by 256 overview
      // tile by area. If the shift is at least the tile power, only one sample is filled.
      if (aHdr.mTilePowerX >= aLayer.mShift)
        aTilePerRow = (uint)(1 << (aHdr.mTilePowerX - aLayer.mShift));
      if (aHdr.mTilePowerY >= aLayer.mShift)
        aTilePerCol = (uint)(1 << (aHdr.mTilePowerY - aLayer.mShift));

      // Where this base tile's block starts inside the overview tile: the low tile-power bits of
      // tile row times samples per column. For row 3 and 128 samples, 384 keeps its low 8 bits,
      // 128, so the block starts at row 128.
      uint aDstStartRowIdxBits = BitUtils.GetBits((uint)aTileRow * aTilePerCol, 0, aHdr.mTilePowerY);
      uint aDstStartColIdxBits = BitUtils.GetBits((uint)aTileCol * aTilePerRow, 0, aHdr.mTilePowerX);

      for (uint aDstRowCount = 0; aDstRowCount < aTilePerCol; aDstRowCount++)
      {
        for (uint aDstColCount = 0; aDstColCount < aTilePerRow; aDstColCount++)
        {
          // create an average value of pixel from current tile input image from lower level
          long aDstPixSum = 0;
          uint aDstSumNum = 0;
          uint offset = aDstRowCount << aLayer.mShift;
          uint aSrcRow = offset;
          // Each destination sample averages a 2^shift square of source samples starting at
          // (dstRow << shift, dstCol << shift), clipped to the tile size when the shift exceeds
          // the tile power.
          uint aSrcRowEndAt = aSrcRow + (uint)(1 << Math.Min(aLayer.mShift, aHdr.mTilePowerY));

          uint aSrcColStart = aDstColCount << aLayer.mShift;
          uint aSrcColEndAt = aSrcColStart + (uint)(1 << Math.Min(aLayer.mShift, aHdr.mTilePowerX));

          for (; aSrcRow < aSrcRowEndAt; aSrcRow++)
          {
            for (uint aSrcCol = aSrcColStart; aSrcCol < aSrcColEndAt; aSrcCol++)
            {
              int aPixIdx = (int)((aSrcRow << aHdr.mTilePowerX) + (int)aSrcCol);
              int aDstPixSample = aDataBuf[aPixIdx];
              // No-data source samples are left out of both sum and count; 10, 11, 12 and one
              // no-data give 33 / 3 = 11.
              if (mcNoDataValue != aDstPixSample)
              {
                aDstPixSum += aDstPixSample;
                aDstSumNum++;
              }
            }
          }
          // If every source sample is no-data, the destination sample keeps whatever value it
          // already had.
          if (aDstSumNum > 0)
          {
            // calculate the pixel index into the output tile
            int aDstPixIdx = (int)((aDstStartRowIdxBits + aDstRowCount) << aHdr.mTilePowerX) + (int)(aDstStartColIdxBits + aDstColCount);
            // Integer division truncates toward zero; the sum is 64-bit so many large samples
            // cannot overflow it.
            int newValue = (int)(aDstPixSum / aDstSumNum);
            aOutData[aDstPixIdx] = newValue;
          }
        }
      }
      #endregion
    }
    //---------------------------------------------------------------
    private static uint WriteTileData(IList<int> aTileData, PackedHeader aHdr,
                                BufferedFile aGridFile, int aUnitMultiplier,
                                bool aAllowLossy)
    {
      #region Function Body
      uint aCompressedSize = 0;
      int aMinSampleVal = mcNoDataValue;
      int aMaxSampleVal = mcNoDataValue;
      uint aTileSamples = (uint)(1 << (aHdr.mTilePowerX + aHdr.mTilePowerY));

      bool bTileIsAllInvalid = true;
      bool aIsMissingSample = false;

      // Finds the minimum and maximum valid sample and whether any sample is missing; if all are
      // missing both stay mcNoDataValue, which PackTileData treats as an empty tile.
      for (int i = 0; i < aTileSamples; i++)
      {
        if (mcNoDataValue != aTileData[i])
        {
          if (bTileIsAllInvalid)
          {
            bTileIsAllInvalid = false;

            aMinSampleVal = aMaxSampleVal = aTileData[i];
          }
          else
          {
            aMinSampleVal = Math.Min(aMinSampleVal, aTileData[i]);
            aMaxSampleVal = Math.Max(aMaxSampleVal, aTileData[i]);
          }
        }
        else
        {
          aIsMissingSample = true;
        }
      }

      int aLossyDownShift = 0;
      // The number of dropped low bits grows with the tile's value range. With a multiplier below
      // 10, a range above 1000 drops 2 bits and above 100 drops 1; with a multiplier of 10 or
      // more, ranges above 10, 100, 1000 and 10000 drop 1 to 4 bits.
      if (aAllowLossy)
      {
        if (aUnitMultiplier >= 10)
        {
          // small units so we need more precision while still allowing a resonable vertical range
          if (aMaxSampleVal - aMinSampleVal > 10000)
          {
            aLossyDownShift = 4;
          }
          else if (aMaxSampleVal - aMinSampleVal > 1000)
          {
            aLossyDownShift = 3;
          }
          else if (aMaxSampleVal - aMinSampleVal > 100)
          {
            aLossyDownShift = 2;
          }
          else if (aMaxSampleVal - aMinSampleVal > 10)
          {
            aLossyDownShift = 1;
          }
        }
        else
        {
          if (aMaxSampleVal - aMinSampleVal > 1000)
          {
            aLossyDownShift = 2;
          }
          else if (aMaxSampleVal - aMinSampleVal > 100)
          {
            aLossyDownShift = 1;
          }
        }
        // Samples in the caller's list are overwritten, rounded away from zero: positive values
        // add 2^shift - 1 before the arithmetic right shift. With shift 2, 5 becomes (5 + 3) >> 2
        // = 2 and decodes as 8; -5 becomes (-5 - 3) >> 2 = -2 and decodes as -8.
        UInt32 aDiff = (UInt32)((1 << aLossyDownShift) - 1);
        if (aLossyDownShift > 0)
        {
          for (int i = 0; i < aTileSamples; i++)
          {
            if (mcNoDataValue != aTileData[i])
            {
              if (aTileData[i] < 0)
              {
                aTileData[i] = (aTileData[i] - (int)aDiff) >> aLossyDownShift;
              }
              else
              {
                aTileData[i] = (aTileData[i] + (int)aDiff) >> aLossyDownShift;
              }
            }
          }
          // Minimum and maximum get the same rounding as the samples, so offsets computed from
          // them match the shifted data.
          if (aMinSampleVal < 0)
          {
            aMinSampleVal = (aMinSampleVal - (int)aDiff) >> aLossyDownShift;
          }
          else
          {
            aMinSampleVal = (aMinSampleVal + (int)aDiff) >> aLossyDownShift;
          }
          if (aMaxSampleVal < 0)
          {
            aMaxSampleVal = (aMaxSampleVal - (int)aDiff) >> aLossyDownShift;
          }
          else
          {
            aMaxSampleVal = (aMaxSampleVal + (int)aDiff) >> aLossyDownShift;
          }
        }
      }

      // Largest output any type can produce: 32-bit RLE with every run of length 1 takes 5 bytes
      // per sample, plus the type byte.
      UInt32 aWorstCaseSize = aTileSamples * 5 + 1;
      byte[] aBuffer = new byte[aWorstCaseSize];
      exc.Assert(aBuffer != null, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "WriteTileData", 907);

      TileType aSelectedType = TileType.eNumTileTypes;
      UInt32 aBestSize = UInt32.MaxValue;

      // Tries every type and keeps the smallest nonzero size, where 0 means the type cannot
      // represent this tile; raw 32-bit always succeeds, so some type is always chosen. The lossy
      // shift goes in bits 5 to 7 of the type byte, and LoadTile multiplies it back out.
      for (byte aTypeVal = 0; aTypeVal < (int)TileType.eNumTileTypes; aTypeVal++)
      {
        aCompressedSize = PackTileData(aTileData, aBuffer, (TileType)(aTypeVal | (aLossyDownShift << 5)), aHdr,
                                       aMinSampleVal, aMaxSampleVal, aIsMissingSample);
        exc.Assert(aCompressedSize <= aWorstCaseSize, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "WriteTileData", 926);
        if (aCompressedSize != 0 && aCompressedSize < aBestSize)
        {
          aBestSize = aCompressedSize;
          aSelectedType = (TileType)aTypeVal;
        }
      }
      // The buffer holds the last attempt, delta packing, so any other winner must be packed
      // again; a delta winner is already in place.
      if (aSelectedType != TileType.eTileDeltaPacked)
      {
        aBestSize = PackTileData(aTileData, aBuffer, (TileType)((byte)aSelectedType | (aLossyDownShift << 5)), aHdr,
                                 aMinSampleVal, aMaxSampleVal, aIsMissingSample);
      }

      // Only the bytes of the chosen encoding are written, and that size is returned.
      byte[] aWriteBuf = new byte[aBestSize];
      Array.Copy(aBuffer, 0, aWriteBuf, 0, (int)aBestSize);
      aGridFile.Write(aWriteBuf);

      return aBestSize;
      #endregion
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Packs tile data using a specific compression strategy.
    /// This method converts tile data into a compact format based on the specified tile type.
    /// </summary>
    /// <param name="aInputData">Input tile data in integer format.</param>
    /// <param name="aOutputBuf">Output buffer where packed data is written.</param>
    /// <param name="aTileType">Compression strategy to apply (constant, RLE, delta-packed, etc.).</param>
    /// <param name="aHdr">Packed header containing compression configuration.</param>
    /// <param name="aMinVal">Minimum value in the tile for range-based compression.</param>
    /// <param name="aMaxVal">Maximum value in the tile for range-based compression.</param>
    /// <param name="aHasNoDataVals">True if tile contains no-data values; affects compression strategy selection.</param>
    /// <returns>Size in bytes of the packed data; 0 if compression is not applicable for this tile type.</returns>
    private static uint PackTileData(IList<int> aInputData, byte[] aOutputBuf,
                                     TileType aTileType, PackedHeader aHdr,
                                     int aMinVal, int aMaxVal, bool aHasNoDataVals)
    {
      byte[] pOut = aOutputBuf;
      uint curOutIdx = 0;

      // Every encoding starts with the type byte followed by the tile minimum in 4 bytes;
      // encodings that do not use the minimum rewind curOutIdx by 4 to drop it.
      pOut[curOutIdx++] = (byte)aTileType;
      curOutIdx += BitUtils.CopyToBuffer(pOut, curOutIdx, aMinVal);

      // For an all-missing tile both bounds are mcNoDataValue and the range is 0.
      uint aDataRange = (uint)(aMaxVal - aMinVal);
      uint aNumSamples = (uint)(1 << aHdr.mTilePowerX + aHdr.mTilePowerY);
      int aSampleVal = 0;

      int aCurRunVal = 0;
      byte aCurRunLen = 0;

      // Masks off the lossy shift bits to pick the layout.
      switch (aTileType & (TileType)0x1F)
      {
        case TileType.eTileConstant:
          {
            // Constant: only when every sample is valid and equal, giving 5 bytes, the type byte
            // and the value.
            if (aDataRange != 0 || mcNoDataValue == aMinVal || aHasNoDataVals)
              return 0;

            break;
          }
        case TileType.eTileEmpty:
          {
            // Empty: a minimum still at mcNoDataValue means no valid sample was found; only the
            // 1-byte type is kept, and LoadTile fills the tile with no data through its default
            // branch.
            if (mcNoDataValue == aMinVal && aDataRange == 0)
            {
              curOutIdx -= 4;
            }
            else
            {
              return 0;
            }
            break;
          }

        case TileType.eTile1Bit:
          {
            // One bit per sample, least significant first, set when the sample differs from the
            // minimum; needs a range of 0 or 1 and no missing samples. A 256-sample tile takes 32
            // bytes after the 5-byte prefix.
            if (aDataRange < 2 && !aHasNoDataVals)
            {
              pOut[curOutIdx] = 0;
              byte aBitLoc = 0;
              for (aSampleVal = 0; aSampleVal < aNumSamples; aSampleVal++)
              {
                if (aInputData[aSampleVal] != aMinVal)
                {
                  pOut[curOutIdx] |= (byte)(1 << aBitLoc);
                }
                aBitLoc++;
                if (8 == aBitLoc)
                {
                  curOutIdx++;
                  pOut[curOutIdx] = 0;
                  aBitLoc = 0;
                }
              }
            }
            else
            {
              return 0;
            }

            break;
          }
        case TileType.eTile4Bit:
          {
            if (aDataRange < 16 && !aHasNoDataVals)
            {
              pOut[curOutIdx] = 0;
              for (aSampleVal = 0; aSampleVal < aNumSamples; aSampleVal++)
              {
                // Even samples go in the high nibble and odd ones in the low nibble, matching
                // LoadTile, which reads bits 4 to 7 first; the byte advances after each odd sample
                // or after the last one.
                pOut[curOutIdx] |= (byte)((aInputData[aSampleVal] - aMinVal) << (4 - (aSampleVal & 1) * 4));
                if (1 == (aSampleVal & 1) || aSampleVal + 1 == aNumSamples)
                {
                  curOutIdx++;
                  pOut[curOutIdx] = 0;
                }
              }
            }
            else
            {
              return 0;
            }

            break;
          }

        case TileType.eTile8Bit:
          {
            // One byte per offset from the minimum, with 255 reserved for no data, so the range
            // may be at most 254.
            if (aDataRange < 255)
            {
              for (aSampleVal = 0; aSampleVal < aNumSamples; aSampleVal++)
              {
                if (mcNoDataValue == aInputData[aSampleVal])
                {
                  pOut[curOutIdx] = 255;
                }
                else
                {
                  pOut[curOutIdx] = (byte)(aInputData[aSampleVal] - aMinVal);
                }
                curOutIdx++;
              }
            }
            else
            {
              return 0;
            }

            break;
          }
        case TileType.eTile16Bit:
          {
            // As the 8-bit layout but with 2-byte offsets and 65535 as the no-data marker, so the
            // range may be at most 65534.
            if (aDataRange < 65535)
            {
              UInt16 aWriteVal = 0;
              for (aSampleVal = 0; aSampleVal < aNumSamples; aSampleVal++)
              {
                if (mcNoDataValue == aInputData[aSampleVal])
                {
                  aWriteVal = 65535;
                }
                else
                {
                  aWriteVal = (UInt16)(aInputData[aSampleVal] - aMinVal);
                }
                curOutIdx += BitUtils.CopyToBuffer(pOut, curOutIdx, aWriteVal);
              }
            }
            else
            {
              return 0;
            }

            break;
          }
        case TileType.eTile32Bit:
          {

            // Raw 4-byte samples with no minimum and no-data kept as mcNoDataValue; this type
            // always succeeds.
            curOutIdx -= 4;
            for (aSampleVal = 0; aSampleVal < aNumSamples; aSampleVal++)
            {
              curOutIdx += BitUtils.CopyToBuffer(pOut, curOutIdx, aInputData[aSampleVal]);
            }
            break;
          }
        case TileType.eTile32BitFloat:
          {
            // The encoder never produces this type; only LoadTile handles it.
            return 0;
          }
        case TileType.eTile8BitNoDataRuns:
          {
            //NOTE E: '((aDataRange < 256)' 256 is not inlcuded in the 8-bits
            if (aDataRange < 256 & aHasNoDataVals)
            {
              // Each run starts with a control byte: 1 to 127 means that many 1-byte offsets
              // follow, and 128 to 255 means a no-data run of 256 minus the byte. Used only when
              // some sample is missing, and since no byte value is reserved, offsets up to 255 are
              // allowed.
              uint aRunLoc;
              for (aSampleVal = 0; aSampleVal < aNumSamples; /*nop*/)
              {
                aRunLoc = curOutIdx; pOut[aRunLoc] = 1; curOutIdx++;

                aCurRunVal = aInputData[aSampleVal]; aSampleVal++;
                if (aCurRunVal == mcNoDataValue)
                {
                  // A no-data run starts at 255, meaning one sample, and counts down, stopping at
                  // 128, meaning 128 samples.
                  pOut[aRunLoc] = 255;
                  for (; aSampleVal < aNumSamples && aInputData[aSampleVal] == aCurRunVal
                    && pOut[aRunLoc] > 128; aSampleVal++)
                    pOut[aRunLoc]--;
                }
                else
                {
                  pOut[curOutIdx] = (byte)(aCurRunVal - aMinVal); curOutIdx++;
                  // A value run ends at a no-data sample, at the end of the tile, or after 127
                  // values.
                  for (; aSampleVal < aNumSamples && aInputData[aSampleVal] != mcNoDataValue
                    && pOut[aRunLoc] < 127; aSampleVal++, curOutIdx++)
                  {
                    pOut[curOutIdx] = (byte)(aInputData[aSampleVal] - aMinVal);
                    pOut[aRunLoc]++;
                  }
                }
              }
            }
            else
            {
              return 0;
            }

            break;
          }
        case TileType.eTile16BitNoDataRuns:
          {
            //NOTE E: '(aDataRange <= 65535) ' 65535  is included in the 16-bits
            if (aDataRange <= 65535 & aHasNoDataVals)
            {
              // Same control bytes as the 8-bit no-data runs, with 2-byte offsets following each
              // value run's control byte.
              uint aRunLoc;
              UInt16 aWriteVal = 0;
              for (aSampleVal = 0; aSampleVal < aNumSamples; /*nop*/)
              {
                aRunLoc = curOutIdx; pOut[aRunLoc] = 1; curOutIdx++;

                aCurRunVal = aInputData[aSampleVal]; aSampleVal++;
                if (aCurRunVal == mcNoDataValue)
                {
                  pOut[aRunLoc] = 255;
                  for (; aSampleVal < aNumSamples && aInputData[aSampleVal] == aCurRunVal
                    && pOut[aRunLoc] > 128; aSampleVal++)
                    pOut[aRunLoc]--;
                }
                else
                {
                  aWriteVal = (UInt16)(aCurRunVal - aMinVal);
                  curOutIdx += BitUtils.CopyToBuffer(pOut, curOutIdx, aWriteVal);
                  for (; aSampleVal < aNumSamples && aInputData[aSampleVal] != mcNoDataValue
                    && pOut[aRunLoc] < 127; aSampleVal++)
                  {
                    aWriteVal = (UInt16)(aInputData[aSampleVal] - aMinVal);
                    curOutIdx += BitUtils.CopyToBuffer(pOut, curOutIdx, aWriteVal);
                    pOut[aRunLoc]++;
                  }
                }
              }
            }
            else
            {
              return 0;
            }

            break;
          }
        case TileType.eTileMinAndNoDataRuns:
          {
            // For tiles whose valid samples all equal the minimum and some are missing, only
            // control bytes are written: 1 to 127 for a run of the minimum, and 256 minus the
            // length, 129 to 255, for a run of no data.
            if (aDataRange == 0 & aHasNoDataVals)
            {
              for (aSampleVal = 0; aSampleVal < aNumSamples; /*nop*/)
              {
                aCurRunVal = aInputData[aSampleVal];
                aCurRunLen = 1;
                aSampleVal++;
                for (; aSampleVal < aNumSamples && aInputData[aSampleVal] == aCurRunVal
                  && aCurRunLen < 127; aCurRunLen++, aSampleVal++) { }

                if (mcNoDataValue == aCurRunVal)
                {
                  //No data value is 128 to 255 and is run count * - 1
                  pOut[curOutIdx++] = (byte)(256 - aCurRunLen);
                }
                else
                {
                  // This is constant data run which is between 1 to 127 and is the run count
                  pOut[curOutIdx++] = aCurRunLen;
                }
              }
            }
            else
            {
              return 0;
            }

            break;
          }
        case TileType.eTile8BitRLE:
          {
            // Pairs of a run length from 1 to 255 and a 1-byte offset, with offset 255 meaning no
            // data; a 256-sample tile of one value takes 4 bytes after the prefix, as runs of 255
            // and 1.
            if (aDataRange < 255)
            {
              for (aSampleVal = 0; aSampleVal < aNumSamples; /*nop*/)
              {
                aCurRunVal = aInputData[aSampleVal];
                aCurRunLen = 1;
                aSampleVal++;
                for (; aSampleVal < aNumSamples && aInputData[aSampleVal] == aCurRunVal
                  && aCurRunLen < 255; aCurRunLen++, aSampleVal++) { }

                pOut[curOutIdx++] = aCurRunLen;

                if (aCurRunVal == mcNoDataValue)
                {
                  pOut[curOutIdx] = 255; curOutIdx++;
                }
                else
                {
                  pOut[curOutIdx] = (byte)(aCurRunVal - aMinVal); curOutIdx++;
                }
              }
            }
            else
            {
              return 0;
            }

            break;
          }
        case TileType.eTile16BitRLE:
          {
            // Run length byte followed by a 2-byte offset, with 65535 meaning no data.
            if (aDataRange < 65535)
            {
              UInt16 aWriteVal = 0;
              for (aSampleVal = 0; aSampleVal < aNumSamples; /*nop*/)
              {
                aCurRunVal = aInputData[aSampleVal];
                aCurRunLen = 1;
                aSampleVal++;
                for (; aSampleVal < aNumSamples && aInputData[aSampleVal] == aCurRunVal
                  && aCurRunLen < 255; aCurRunLen++, aSampleVal++) { }

                pOut[curOutIdx++] = aCurRunLen;
                if (mcNoDataValue == aCurRunVal)
                {
                  aWriteVal = 65535;
                }
                else
                {
                  aWriteVal = (UInt16)(aCurRunVal - aMinVal);
                }
                curOutIdx += BitUtils.CopyToBuffer(pOut, curOutIdx, aWriteVal);
              }
            }
            else
            {
              return 0;
            }

            break;
          }
        case TileType.eTile32BitRLE:
          {
            // Run length byte followed by the raw 4-byte value; with no minimum it handles any
            // range.
            curOutIdx -= 4;
            for (aSampleVal = 0; aSampleVal < aNumSamples; /*nop*/)
            {
              aCurRunVal = aInputData[aSampleVal];
              aCurRunLen = 1;
              aSampleVal++;
              for (; aSampleVal < aNumSamples && aInputData[aSampleVal] == aCurRunVal
                && aCurRunLen < 255; aCurRunLen++, aSampleVal++) { }

              pOut[curOutIdx++] = aCurRunLen;
              curOutIdx += BitUtils.CopyToBuffer(pOut, curOutIdx, aCurRunVal);
            }
            break;
          }
        case TileType.eTileDeltaPacked:
          {
            // Delta packing needs every sample. The 4-byte minimum is dropped and
            // PackTileDeltaData writes the first sample in its place, which LoadTile then reads as
            // the start value.
            if (aHasNoDataVals)
            {
              return 0;
            }

            curOutIdx -= 4;
            if (!PackTileDeltaData(aInputData, pOut, ref curOutIdx, aHdr, aMinVal))
            {
              return 0;
            }

            break;
          }
        default:
          // Reached only for a type value outside the enum; the output then holds just the prefix.
          exc.Assert(false, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "PackTileData", 1362);
          break;
      }

      // Bytes used, counting the type byte.
      return curOutIdx;
    }
    //------------------------------------------------------------------
    private static bool PackTileDeltaData(IList<int> aInputData, byte[] aOutputBuf, ref uint aOutputBufIdx,
            PackedHeader aHdr, int aMinVal)
    {
      #region Function Body
      // Residuals for every sample except the first, in serpentine scan order.
      List<int> aResiduals = new List<int>(1 << (aHdr.mTilePowerX + aHdr.mTilePowerY));

      uint aResidValSum = 0;
      uint aTileRowStart = 0;
      // Holds the tile width, 2^mTilePowerX, used to step one row up.
      uint aTileColStart = 1u << aHdr.mTilePowerX;

      for (uint aRowIdx = 0; aRowIdx < 1 << aHdr.mTilePowerY; aRowIdx++)
      {
        for (uint aColIdx = 0; aColIdx < 1 << aHdr.mTilePowerX; aColIdx++)
        {
          // skip the first pixel
          if ((aRowIdx == 0) && (aColIdx == 0))
          {
            continue;
          }
          int aCurOffset = (int)(aRowIdx << aHdr.mTilePowerX);
          int aRowAvgValue = 0;
          // even rows are scanned left to right, odd rows right to left
          if ((aRowIdx & 1) == 0)
          {
            aCurOffset += (int)aColIdx;
            // the first sample of a row is predicted from the row above
            if (aColIdx == 0)
            {
              // One row up in the same column; the row above ended in this column, so that sample
              // was the last one coded.
              aRowAvgValue = (int)(aCurOffset - aTileColStart);
            }
            else
            {
              aRowAvgValue = aCurOffset - 1;
            }
          }
          else
          {
            // Odd rows run right to left, so column counter 0 is the last column and each later
            // sample is predicted from its right neighbour.
            aCurOffset += (int)(aTileColStart - aColIdx - 1);
            // the first sample of a row is predicted from the row above
            if (aColIdx == 0)
            {
              aRowAvgValue = (int)(aCurOffset - aTileColStart);
            }
            else
            {
              aRowAvgValue = aCurOffset + 1;
            }
          }
          // Any missing sample aborts delta packing, and PackTileData then returns size 0.
          if (mcNoDataValue == aInputData[aCurOffset])
          {
            return false;
          }

          int aDelta = aInputData[aCurOffset] - aInputData[aRowAvgValue];
          aResiduals.Add(aDelta);
          // Keeps the largest absolute residual, not a sum.
          aResidValSum = (uint)Math.Max(aResidValSum, Math.Abs(aDelta));
        }
      }

      uint aNumResiduals = (uint)aResiduals.Count;
      uint aMaxBits = 0;
      // Smallest width for which 2^width exceeds the largest magnitude plus 1; a largest residual
      // of 20 gives 5 bits because 32 > 21. Widths below 4, meaning a largest residual under 7, or
      // above 21 refuse delta packing.
      for (aMaxBits = 0; 1 << (int)aMaxBits <= (aResidValSum + 1) && aMaxBits < 22; aMaxBits++) { }

      if (aMaxBits < 4 || aMaxBits > 21)
        return false;

      byte aBestBits = 0;
      uint aBestSize = UInt32.MaxValue;
      // Estimates the bit cost of each width: one sign bit and one field per residual, plus, below
      // the maximum width, an extra field for each full escape value 2^width - 1 in a magnitude.
      // At the maximum width no magnitude reaches the escape, so there is no extra cost.
      for (byte aNumBits = 4; aNumBits <= aMaxBits; aNumBits++)
      {
        uint aCurSize = (uint)((aNumBits + 1) * aNumResiduals);
        if (aNumBits < aMaxBits)
        {
          uint aLongWordResidVal = (uint)((1 << aNumBits) - 1);
          for (int i = 0; i < aNumResiduals; i++)
          {
            uint cpAResMagnitude = (uint)Math.Abs(aResiduals[i]);
            if (cpAResMagnitude >= aLongWordResidVal)
            {
              uint Z = cpAResMagnitude / aLongWordResidVal;
              aCurSize += Z * aNumBits;
            }
          }
        }
        if (aCurSize < aBestSize)
        {
          aBestSize = aCurSize;
          aBestBits = aNumBits;
        }
      }

      // write start value of the upper left corner point
      aOutputBufIdx += BitUtils.CopyToBuffer(aOutputBuf, aOutputBufIdx, aInputData[0]);

      byte aOutBitPos = 4;
      exc.Assert(aBestBits >= 4, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "PackTileDeltaData", 1491);
      // The chosen width minus 4 goes in the first four bits; starting aOutBitPos at 4 makes the
      // residual bits follow them.
      aOutputBuf[aOutputBufIdx] = (byte)(aBestBits - 4);

      int aAVresidual = 0;
      uint aLongWordResidualVal = (uint)((1 << aBestBits) - 1);
      for (int aPackIdx = 0; aPackIdx < aNumResiduals; aPackIdx++)
      {
        // Each residual is a sign bit, then its magnitude in chunks: while the rest is at least
        // the escape value, the escape value is written and subtracted. With width 4 and escape
        // 15, magnitude 20 is written as 15 then 5, and 15 as 15 then 0, so the last chunk is
        // always below 15.
        aAVresidual = aResiduals[aPackIdx];
        CompressionUtils.WriteBitsToBuffer(aOutputBuf, ref aOutputBufIdx, ref aOutBitPos,
                            aAVresidual < 0 ? (uint)1 : (uint)0, 1);
        uint zigSized = (uint)Math.Abs(aAVresidual);

        while (zigSized >= aLongWordResidualVal)
        {
          CompressionUtils.WriteBitsToBuffer(aOutputBuf, ref aOutputBufIdx, ref aOutBitPos,
                              aLongWordResidualVal, aBestBits);
          zigSized -= aLongWordResidualVal;
        }
        CompressionUtils.WriteBitsToBuffer(aOutputBuf, ref aOutputBufIdx, ref aOutBitPos,
                            zigSized, aBestBits);
      }

      // finish a partially written byte
      if (aOutBitPos != 0)
      {
        // Counts a partly filled last byte in the returned index.
        aOutputBufIdx++;
        aOutBitPos = 0;
      }

      return true;
      #endregion
    }
    //------------------------------------------------------------------
    /// <summary>
    /// Loads and parses the header from the grid overlay file.
    /// This method reads header metadata including dimensions, layer information,
    /// and tile indexing details.
    /// </summary>
    /// <returns>True if the header was successfully loaded; otherwise, false.</returns>
    private bool LoadHeader()
    {
      Int64 aOffset = 0;

      mHeader = new PackedHeader();

      // The first four bytes give the header length, which PackedHeader.Read checks and which then
      // moves aOffset past the header.
      int aTempTestInt = 0;
      mReadFile.Read(aOffset, ref aTempTestInt);

      mHeader.Read(mReadFile, aOffset, aTempTestInt);
      aOffset += aTempTestInt;

      // A file whose magic number differs is rejected before any other field is used.
      if (195934928u != mHeader.mMagicNumber)
        return false;

      // Ties pixel centre (0.5, 0.5) to the header's minimum X and maximum Y;
      // CalculateBoundingRect works the outer edges out from this.
      mModelTiePoints[(int)ModelTiePointIdx.I] = 0.5;
      mModelTiePoints[(int)ModelTiePointIdx.J] = 0.5;
      mModelTiePoints[(int)ModelTiePointIdx.X] = mHeader.mMinX;
      mModelTiePoints[(int)ModelTiePointIdx.Y] = mHeader.mMaxY;
      mPixelScale[(int)PixelScaleIdx.X] = mHeader.mPixelSizeX;
      mPixelScale[(int)PixelScaleIdx.Y] = mHeader.mPixelSizeY;

      // The header's signed byte is cast straight to ElevUnits.
      mElevUnits = (ElevUnits)mHeader.mElevUnits;
      exc.Assert(mHeader.mPixelSizeX > 0, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "LoadHeader", 1565);
      exc.Assert(mHeader.mPixelSizeY > 0, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "LoadHeader", 1566);
      mImageWidth = mHeader.mImageWidth;
      mImageHeight = mHeader.mImageHeight;
      exc.Assert(mImageWidth > 0, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "LoadHeader", 1569);
      exc.Assert(mImageHeight > 0, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "LoadHeader", 1570);
      mTilePowerX = mHeader.mTilePowerX;
      mTilePowerY = mHeader.mTilePowerY;
      // the byte size of a tile's float samples has to fit in 32 bits
      if (mTilePowerX + mTilePowerY > 29)
      {
        return false;
      }
      // With powers summing to 29, a tile has 2^29 samples and 2^31 bytes of floats.
      mTileSamples = (uint)(1 << (mTilePowerX + mTilePowerY));

      // The overlay-wide elevation range comes from the header; tiles are not scanned for it.
      mMinSampleValue = mHeader.mMinZ;
      mMaxSampleValue = mHeader.mMaxZ;

      // A record smaller than PackedLayer, or an empty table, fails the header. The record count
      // is the table size divided by the record size, and records are read at that stride from the
      // table offset, computed in 64 bits.
      if (mHeader.mLayerTableRecSize >= PackedLayer.SizeOf() && mHeader.mLayerTableSize > 0)
      {
        uint aNumRecords = mHeader.mLayerTableSize / mHeader.mLayerTableRecSize;

        if (aNumRecords == 0)
        {
          return false;
        }

        mResLayerList = new ResLayerList((int)aNumRecords);

        for (uint aIdx = 0; aIdx < aNumRecords; aIdx++)
        {
          PackedLayer aTempLayer = new PackedLayer();
          aOffset = mHeader.mLayerTableOffset + (long)aIdx * mHeader.mLayerTableRecSize;
          aTempLayer.Read(mReadFile, aOffset, mHeader.mLayerTableRecSize);

          ResLayer aResLayer = new ResLayer();
          aResLayer.mShift = aTempLayer.mShift;
          aResLayer.mFirstTileIdx = aTempLayer.mFirstTileIdx;
          aResLayer.mTilesPerCol = aTempLayer.mTilesPerCol;
          aResLayer.mTilesPerRow = aTempLayer.mTilesPerRow;

          mResLayerList.Add(aResLayer);
        }
        // The first record becomes the layer GetElevation uses.
        mCurResLayer = mResLayerList[0];
      }
      else
      {
        return false;
      }

      return true;
    }
    //-------------------------------------------------------------------------
    private void LoadTileIndex()
    {
      //create a tile index to speed loading of tiles.  Only every n-th tile
      //offset is kept so that the index fits in MAX_TILE_IDX_SIZE entries;
      //the offsets of the tiles in between are computed from the tile size
      //table when needed.  Without this, locating a tile would be really slow
      //on large BMGs.

      uint aNewPos = mTileCount;
      // Halves the count until it fits: 600000 tiles become 300000, then 150000, giving shift 2,
      // so tiles 0, 4, 8 and so on are stored.
      while (aNewPos > MAX_TILE_IDX_SIZE)
      {
        mTileInfoListShift++;
        aNewPos >>= 1;
      }

      exc.Assert(mTileInfoList == null, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "LoadTileIndex", 1634);

      // Capacity only; entries are appended in the loop below.
      mTileInfoList = new List<TileInfo>((int)aNewPos + 1);
      exc.Assert(mTileInfoList != null, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "LoadTileIndex", 1636);

      UInt64 aTileSizeTableOffset = mHeader.mTileSizeTableOffset;
      UInt16 aTileSize = 0;
      UInt64 aTileOffset = mHeader.mTileTableOffset;

      for (uint aTileIdx = 0; aTileIdx < mTileCount; aTileIdx++)
      {
        // Each size table record holds a tile's size minus one as 16 bits; tiles lie back to back
        // in index order, so offsets accumulate from the tile table start.
        mReadFile.Read((long)aTileSizeTableOffset, ref aTileSize);
        aTileSize++;

        // Stores a tile only when its low mTileInfoListShift bits are zero, so list position i
        // holds tile i << mTileInfoListShift.
        if (mTileInfoListShift == 0 || BitUtils.GetBits(aTileIdx, 0, (int)mTileInfoListShift) == 0)
        {
          TileInfo Item = new TileInfo(aTileOffset, aTileSize);
          mTileInfoList.Add(Item);
        }

        aTileOffset += aTileSize;
        aTileSizeTableOffset += mHeader.mTileSizeTableRecSize;
      }
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Loads and decompresses a tile from the grid overlay file.
    /// This method reads compressed tile data based on its type and converts it
    /// into an uncompressed floating-point buffer.
    /// </summary>
    /// <param name="aTileIdx">Index of the tile to load.</param>
    /// <param name="aDataBuf">Output buffer that receives the uncompressed elevation data.</param>
    /// <returns>True if the tile was successfully loaded; false if file access failed.</returns>
    private bool LoadTile(uint aTileIdx, ref float[] aDataBuf)
    {
      // The file is opened here because this function may be called
      // on a different thread than Load.

      if (!OpenReadFile())
      {
        // GetElevation then marks the cache entry as failed.
        return false;
      }

      bool aResult = false;

      // Looked up while the file is open, since GetTileInfo may read the size table.
      TileInfo aTileInfo = GetTileInfo(aTileIdx);
      byte[] aTileData = new byte[aTileInfo.Item2];
      int aCurByte = 0;

      try
      {
        mReadFile.Read((long)aTileInfo.Item1, ref aTileData, (uint)aTileInfo.Item2);

        // The low 5 bits of the first byte select the layout, and bits 5 to 7 hold the lossy
        // shift.
        byte aCmpType = aTileData[aCurByte++];
        int aCurVal = 0;
        // Every layout except these four has a little-endian 4-byte minimum after the type byte;
        // for delta tiles that slot holds the first sample.
        if ((aCmpType & 0x1f) != (byte)TileType.eTileEmpty && (aCmpType & 0x1f) != (byte)TileType.eTile32Bit &&
          (aCmpType & 0x1f) != (byte)TileType.eTile32BitFloat
             && (aCmpType & 0x1f) != (byte)TileType.eTile32BitRLE)
        {
          aCurVal = aTileData[aCurByte++];
          aCurVal |= aTileData[aCurByte++] << 8;
          aCurVal |= aTileData[aCurByte++] << 16;
          aCurVal |= (int)(aTileData[aCurByte++] << 24);
        }

        UInt32 aSampleIdx = 0;
        float aMinVal = aCurVal;
        switch (aCmpType & 0x1f)
        {
          case (byte)TileType.eTileConstant:
            {
              for (aSampleIdx = 0; aSampleIdx < mTileSamples; aSampleIdx++)
              {
                aDataBuf[aSampleIdx] = aMinVal;
              }
              break;
            }
          case (byte)TileType.eTile1Bit:
            {
              // Starting the shift at 8 forces a byte read before the first sample; bits are taken
              // least significant first, matching the 1-bit encoder.
              byte aCurShift = 8;
              byte aCurBit = 0;
              for (aSampleIdx = 0; aSampleIdx < mTileSamples; aSampleIdx++)
              {
                if (8 == aCurShift)
                {
                  aCurBit = aTileData[aCurByte++];
                  aCurShift = 0;
                }
                aDataBuf[aSampleIdx] = aMinVal + BitUtils.GetBits(
                  aCurBit, aCurShift, 1);
                aCurShift++;
              }
              break;
            }

          case (byte)TileType.eTile4Bit:
            {
              byte aCurShift = 8;
              byte aCurVal1 = 0;
              for (aSampleIdx = 0; aSampleIdx < mTileSamples; aSampleIdx++)
              {
                if (8 == aCurShift)
                {
                  aCurVal1 = aTileData[aCurByte++];
                  aCurShift = 0;
                }
                // Shift 0 reads bits 4 to 7 and shift 4 reads bits 0 to 3, so the high nibble
                // comes first.
                aDataBuf[aSampleIdx] = aMinVal +
                  BitUtils.GetBits(aCurVal1, 4 - aCurShift, 4);
                aCurShift += 4;
              }
              break;
            }
          case (byte)TileType.eTile8Bit:
            {
              for (aSampleIdx = 0; aSampleIdx < mTileSamples; aSampleIdx++)
              {
                // 255 is the no-data byte; every other byte is an offset from the minimum.
                if (255 == aTileData[aCurByte])
                {
                  aDataBuf[aSampleIdx] = mcNoDataValueFloat;
                }
                else
                {
                  aDataBuf[aSampleIdx] = aMinVal + aTileData[aCurByte];
                }
                aCurByte++;
              }
              break;
            }
          case (byte)TileType.eTile16Bit:
            {
              UInt16 aCurTempVal = 0;
              for (aSampleIdx = 0; aSampleIdx < mTileSamples; aSampleIdx++)
              {
                aCurTempVal = aTileData[aCurByte++];
                aCurTempVal |= (UInt16)(aTileData[aCurByte++] << 8);
                if (65535 == aCurTempVal)
                {
                  aDataBuf[aSampleIdx] = mcNoDataValueFloat;
                }
                else
                {
                  aDataBuf[aSampleIdx] = aMinVal + aCurTempVal;
                }
              }
              break;
            }
          case (byte)TileType.eTile32Bit:
            {
              for (aSampleIdx = 0; aSampleIdx < mTileSamples; aSampleIdx++)
              {
                aCurVal = aTileData[aCurByte++];
                aCurVal |= aTileData[aCurByte++] << 8;
                aCurVal |= aTileData[aCurByte++] << 16;
                aCurVal |= (int)(aTileData[aCurByte++] << 24);

                if (mcNoDataValue == aCurVal)
                {
                  aDataBuf[aSampleIdx] = mcNoDataValueFloat;
                }
                else
                {
                  aDataBuf[aSampleIdx] = aCurVal;
                }
              }
              break;
            }
          case (byte)TileType.eTile32BitFloat:
            {
              for (aSampleIdx = 0; aSampleIdx < mTileSamples; aSampleIdx++)
              {
                // Raw floats, taken as they are with no no-data mapping.
                aDataBuf[aSampleIdx] = BitConverter.ToSingle(aTileData, aCurByte);
                aCurByte += 4;
              }
              break;
            }
          case (byte)TileType.eTile8BitNoDataRuns:
            {
              byte aRunVal = 0;
              byte aRunLen = 0;
              for (aSampleIdx = 0; aSampleIdx < mTileSamples; aSampleIdx++)
              {
                // A control byte above 127 starts a no-data run of 256 minus that byte, so 255 is
                // one sample and 128 is 128; otherwise it counts value samples, each with its own
                // byte.
                if (aRunLen == 0)
                {
                  aRunVal = aTileData[aCurByte++];
                  if (aRunVal > 127)
                  {
                    aRunLen = (byte)(256 - aRunVal);
                  }
                  else
                  {
                    aRunLen = aRunVal;
                  }
                  exc.Assert(aRunLen > 0, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "LoadTile", 1873);
                }
                if (aRunVal < 128)
                {
                  aDataBuf[aSampleIdx] = aMinVal + aTileData[aCurByte];
                  aCurByte++;
                }
                else
                {
                  aDataBuf[aSampleIdx] = mcNoDataValueFloat;
                }
                aRunLen--;
              }
              break;
            }
          case (byte)TileType.eTile16BitNoDataRuns:
            {
              UInt16 aCurDelta = 0;
              byte aRunVal = 0;
              byte aRunLen = 0;
              for (aSampleIdx = 0; aSampleIdx < mTileSamples; aSampleIdx++)
              {
                if (aRunLen == 0)
                {
                  aRunVal = aTileData[aCurByte++];
                  if (aRunVal > 127)
                  {
                    aRunLen = (byte)(256 - aRunVal);
                  }
                  else
                  {
                    aRunLen = aRunVal;
                  }
                  exc.Assert(aRunLen > 0, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "LoadTile", 1917);
                }
                if (aRunVal < 128)
                {
                  aCurDelta = aTileData[aCurByte++];
                  aCurDelta |= (UInt16)(aTileData[aCurByte++] << 8);
                  aDataBuf[aSampleIdx] = aMinVal + aCurDelta;
                }
                else
                {
                  aDataBuf[aSampleIdx] = mcNoDataValueFloat;
                }
                aRunLen--;
              }
              break;
            }
          case (byte)TileType.eTileMinAndNoDataRuns:
            {
              byte aRunVal = 0;
              byte aRunLen = 0;
              for (aSampleIdx = 0; aSampleIdx < mTileSamples; aSampleIdx++)
              {
                if (aRunLen == 0)
                {
                  aRunVal = aTileData[aCurByte++];
                  if (aRunVal > 127)
                  {
                    aRunLen = (byte)(256 - aRunVal);
                  }
                  else
                  {
                    aRunLen = aRunVal;
                  }
                  exc.Assert(aRunLen > 0, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "LoadTile", 1964);
                }
                if (aRunVal < 128)
                {
                  // Values are the tile minimum read after the type byte; no per-sample data
                  // follows the control bytes.
                  aDataBuf[aSampleIdx] = aCurVal;
                }
                else
                {
                  aDataBuf[aSampleIdx] = mcNoDataValueFloat;
                }
                aRunLen--;
              }
              break;
            }
          case (byte)TileType.eTile8BitRLE:
            {
              byte aRunLen = 0;
              byte aRunVal = 0;
              for (aSampleIdx = 0; aSampleIdx < mTileSamples; aSampleIdx++)
              {
                if (aRunLen == 0)
                {
                  // Each run is a length byte and its value; the value is read once and repeated
                  // for the whole run.
                  aRunLen = aTileData[aCurByte++];
                  exc.Assert(aRunLen > 0, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "LoadTile", 1997);
                  aRunVal = aTileData[aCurByte++];
                }
                if (255 == aRunVal)
                {
                  aDataBuf[aSampleIdx] = mcNoDataValueFloat;
                }
                else
                {
                  aDataBuf[aSampleIdx] = aMinVal + aRunVal;
                }
                aRunLen--;
              }
              break;
            }
          case (byte)TileType.eTile16BitRLE:
            {
              byte aRunLen = 0;
              UInt16 aRunVal = 0;
              for (aSampleIdx = 0; aSampleIdx < mTileSamples; aSampleIdx++)
              {
                if (aRunLen == 0)
                {
                  aRunLen = aTileData[aCurByte++];
                  exc.Assert(aRunLen > 0, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "LoadTile", 2032);

                  aRunVal = aTileData[aCurByte++];
                  aRunVal |= (UInt16)(aTileData[aCurByte++] << 8);
                }
                if (65535 == aRunVal)
                {
                  //UInt16 Max. 0xFFFF
                  aDataBuf[aSampleIdx] = mcNoDataValueFloat;
                }
                else
                {
                  aDataBuf[aSampleIdx] = aMinVal + aRunVal;
                }
                aRunLen--;
              }
              break;
            }
          case (byte)TileType.eTile32BitRLE:
            {
              byte aRunLen = 0;
              Int32 aRunVal = 0;
              for (aSampleIdx = 0; aSampleIdx < mTileSamples; aSampleIdx++)
              {
                if (aRunLen == 0)
                {
                  aRunLen = aTileData[aCurByte++];
                  exc.Assert(aRunLen > 0, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "LoadTile", 2068);
                  aRunVal = aTileData[aCurByte++];
                  aRunVal |= aTileData[aCurByte++] << 8;
                  aRunVal |= aTileData[aCurByte++] << 16;
                  aRunVal |= aTileData[aCurByte++] << 24;
                }
                if (mcNoDataValue == aRunVal)
                {
                  aDataBuf[aSampleIdx] = mcNoDataValueFloat;
                }
                else
                {
                  aDataBuf[aSampleIdx] = aRunVal;
                }
                aRunLen--;
              }
              break;
            }
          case (byte)TileType.eTileDeltaPacked:
            {
              // aCurByte is already past the type byte and the start value, and aCurVal holds the
              // first sample.
              LoadDeltaPackedTile(aTileData, aCurByte, ref aDataBuf, aCurVal);
              break;
            }
          default:
            {
              // Empty tiles and unknown types both decode to all no data.
              for (aSampleIdx = 0; aSampleIdx < mTileSamples; aSampleIdx++)
              {
                aDataBuf[aSampleIdx] = mcNoDataValueFloat;
              }
              break;
            }
        }

        //NOTE: Lossy compression
        int aLossyUpShift = (int)BitUtils.GetBits(aCmpType, 5, 3);
        // Scales decoded values back by 2^shift, so a tile written with shift 2 and stored value 2
        // yields 8; no-data samples keep their marker.
        if (aLossyUpShift != 0)
        {
          for (aSampleIdx = 0; aSampleIdx < mTileSamples; aSampleIdx++)
          {
            if (mcNoDataValueFloat != aDataBuf[aSampleIdx])
            {
              //NOTE: Scale back up with a multiplier.
              aDataBuf[aSampleIdx] = aDataBuf[aSampleIdx] * (1 << aLossyUpShift);
            }
          }
        }
        aResult = true;
      }
      catch (Exception e)
      {
        exc.ReportException(e, "", "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "LoadTile", 2129);
      }

      // Closed on both success and failure, so each decoded tile opens and closes the file once.
      CloseReadFile();
      return aResult;
    }
    //------------------------------------------------------------------
    /// <summary>
    /// Retrieves tile metadata (file offset and size) from the tile index.
    /// </summary>
    /// <param name="aTileIdx">Index of the tile to retrieve metadata for.</param>
    /// <returns>Tuple containing file offset and size in bytes of the compressed tile.</returns>
    private TileInfo GetTileInfo(uint aTileIdx)
    {
      exc.Assert(aTileIdx < mTileCount, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "GetTileInfo", 2141);
      exc.Assert(mTileInfoList != null, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\TelriRiaGridOverlay.cs", "GetTileInfo", 2142);

      // Rounds the index down to the nearest stored tile; if that is the requested tile, its
      // stored entry is returned directly.
      uint aListIdx = aTileIdx >> (int)mTileInfoListShift << (int)mTileInfoListShift;
      if (aListIdx == aTileIdx)
      {
        // get the tile Idx of this block.
        return mTileInfoList[(int)(aTileIdx >> (int)mTileInfoListShift)];
      }

      // Otherwise it walks forward from the stored tile, adding each size to the offset and
      // reading the next size from the table. With shift 2 and tile 6: start at tile 4, add size 4
      // and read size 5, then add size 5 and read size 6, yielding tile 6's offset and size after
      // at most 2^shift - 1 reads.
      UInt64 aSizeOffset = mHeader.mTileSizeTableOffset + (aListIdx + 1) * mHeader.mTileSizeTableRecSize;
      UInt16 aTileSize = (UInt16)mTileInfoList[(int)(aTileIdx >> (int)mTileInfoListShift)].Item2;
      UInt64 aDataOffset = (UInt64)mTileInfoList[(int)(aTileIdx >> (int)mTileInfoListShift)].Item1;

      for (aListIdx++; aListIdx <= aTileIdx; aListIdx++)
      {
        aDataOffset += aTileSize;

        mReadFile.Read((long)aSizeOffset, ref aTileSize);
        aTileSize++;
        aSizeOffset += mHeader.mTileSizeTableRecSize;
      }

      return new TileInfo(aDataOffset, aTileSize);
    }
    //----------------------------------------------------------------
    /// <summary>
    /// Loads and decompresses a tile using integer deltas between adjacent pixels.
    /// This method implements a predictive decompression strategy where each pixel's
    /// value is predicted from previously decoded pixels and corrected by stored deltas.
    /// </summary>
    /// <param name="aTileData">Compressed tile data containing delta information.</param>
    /// <param name="aTileDataIdx">Starting index in aTileData where delta values begin.</param>
    /// <param name="aDataBuf">Output buffer that receives the decompressed elevation values.</param>
    /// <param name="aStartVal">Initial pixel value used as the predictor seed.</param>
    private void LoadDeltaPackedTile(byte[] aTileData, int aTileDataIdx, ref float[] aDataBuf, int aStartVal)
    {
      aDataBuf[0] = aStartVal;

      byte aCurShift = 0;

      // The first four bits hold the residual width minus 4.
      UInt32 aNumBits = (UInt32)CompressionUtils.ReadBitsFromBuffer(aTileData, ref aTileDataIdx, ref aCurShift, 4) + 4;

      UInt32 aSign = 0;
      UInt32 aResidual = 0;
      UInt32 aAddOnVal = 0;

      // The all-ones value of the width marks a chunk that continues; chunks are added until one
      // is below it, mirroring the encoder.
      UInt32 aEscapeVal = (UInt32)(1 << (int)aNumBits) - 1;

      // Running value; each residual is applied to the sample decoded just before it in scan
      // order, so the prediction is the left or right neighbour, or the sample above at the start
      // of a row.
      int aRebuiltPoint = aStartVal;
      UInt32 aOutIdx = 0;

      for (UInt32 aTileRowIdx = 0; aTileRowIdx < (1 << mTilePowerY); aTileRowIdx++)
      {
        for (UInt32 aTileColIdx = 0; aTileColIdx < (1 << mTilePowerX); aTileColIdx++)
        {
          if (aTileRowIdx == 0 && aTileColIdx == 0)
          {
            continue;
          }

          aSign = (uint)CompressionUtils.ReadBitsFromBuffer(aTileData, ref aTileDataIdx, ref aCurShift, 1);
          aResidual = (uint)CompressionUtils.ReadBitsFromBuffer(aTileData, ref aTileDataIdx, ref aCurShift, (byte)aNumBits);
          if (aResidual == aEscapeVal)
          {
            do
            {
              aAddOnVal = (uint)CompressionUtils.ReadBitsFromBuffer(aTileData, ref aTileDataIdx, ref aCurShift, (byte)aNumBits);
              aResidual += aAddOnVal;
            }
            while (aAddOnVal == aEscapeVal);
          }
          if (aSign != 0)
          {
            aRebuiltPoint -= (int)aResidual;
          }
          else
          {
            aRebuiltPoint += (int)aResidual;
          }
          // Maps the scan position back to row-major storage; odd rows are mirrored, so column
          // counter 0 of row 1 with width 256 lands at index 256 + 255 = 511.
          aOutIdx = aTileRowIdx << mTilePowerX;
          aOutIdx += (aTileRowIdx & 1) == 1 ? (uint)((1 << mTilePowerX) - (int)aTileColIdx - 1) : aTileColIdx;
          aDataBuf[(int)aOutIdx] = aRebuiltPoint;
        }
      }
    }
    //----------------------------------------------------------------
    /// <summary>
    /// Attempts to open the grid overlay file for reading.
    /// </summary>
    /// <returns>True if the file was successfully opened; false if file access failed.</returns>
    private bool OpenReadFile()
    {
      // Fails when mReadFile is null, as it is after Unload, as well as when the open itself
      // fails.
      return mReadFile != null && mReadFile.OpenReadOnlyFile(GetFilename(), 0);
    }
    //----------------------------------------------------------------
    /// <summary>
    /// Closes the grid overlay file and releases file system resources.
    /// </summary>
    private void CloseReadFile()
    {
      // Does nothing when no file object exists.
      if (mReadFile != null)
      {
        mReadFile.Close();
      }
    }
  };
}

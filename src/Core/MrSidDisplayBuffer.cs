using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace WelvaZo.Core
{
	/// <summary>
	/// Manage tiled display buffers for JPEG 2000 overlays
	/// </summary>
	public class MrSidDisplayBuffer
	{
		private class Tile
		{
			public Rectangle2Di mPixelBounds;
			public double mMagnification;
			public Bitmap mBitmap;
			public bool mIsLoaded;

			public Tile( Rectangle2Di aPixelBounds, double aMagnification )
			{
				mPixelBounds = aPixelBounds;
				mMagnification = aMagnification;
				mBitmap = new Bitmap();
				mIsLoaded = false;
			}
		};

		private class TileList : ListEx<Tile>
		{
			public TileList() {}
			public TileList( int aCapacity ) : base( aCapacity ) {}
		}

		public enum TileLoadState
		{
			Unknown = 0,
			Pending,
			Active,
			Failed,
			Completed,
			Canceled
		}

		private class TileLoadInfo
		{
			public Tile mTile;
			public string mFilename;
			public TileLoadState mState;

			public TileLoadInfo( Tile aTile, string aFilename )
			{
				mTile = aTile;
				mFilename = aFilename;
				mState = TileLoadState.Unknown;
			}
		}

		private class TileLoadInfoList : ListEx<TileLoadInfo>
		{
			public TileLoadInfoList() {}
			public TileLoadInfoList( int aCapacity ) : base( aCapacity ) {}
		}

		private JP2Overlay mParent;
		private Rectangle2Di mPixelBounds;
		private double mMagnification;
		private TileList mTileList;
		private int mMidX;
		private int mMidY;
		private bool mTilesLoaded;
		private CancellationTokenSource mCTS;

		/// <summary>
		/// Constructor
		/// </summary>
		public MrSidDisplayBuffer( JP2Overlay aParent )
		{
			mParent = aParent;
			mPixelBounds = new Rectangle2Di();
			mMagnification = 0;
			mTileList = new TileList();
			mMidX = 0;
			mMidY = 0;
			mTilesLoaded = false;
			mCTS = new CancellationTokenSource();
		}

		/// <summary>
		/// Do we have loaded data that could support this display buffer request?
		/// </summary>
		public bool HasData( Rectangle2Di aPixelBounds, double aMagnification )
		{
			if ( mTilesLoaded && ( mMagnification == aMagnification )
				&& ( mPixelBounds.Contains( aPixelBounds ) ) )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Load the display buffer tiles for this view
		/// </summary>
		public void Load( string aFilename, Rectangle2Di aPixelBounds, double aMagnification,
			RenderState aRenderState )
		{
			mPixelBounds = aPixelBounds;
			mMagnification = aMagnification;
			CreateTiles();

			// HasData reports true only after this returns true, and only for the same
			// magnification and bounds inside the stored ones.
			mTilesLoaded = LoadTiles( aFilename, aRenderState );
		}

		/// <summary>
		/// GetMagnification
		/// </summary>
		public double GetMagnification()
		{
			return mMagnification;
		}

		/// <summary>
		/// GetPixelBounds()
		/// </summary>
		public Rectangle2Di GetPixelBounds()
		{
			return mPixelBounds;
		}

		/// <summary>
		/// GetPixelColor
		/// </summary>
		public Color GetPixelColor( int aRow, int aCol )
		{
			// These pixel coordinates use the overlay's magnification
			int tilePixelCol = (int)( aCol * mMagnification );
			// Input row and column are scaled by the magnification into buffer pixel space; with
			// magnification 0.5, column 200 maps to 100.
			int tilePixelRow = (int)( aRow * mMagnification );

			// Ignore any out of view requests
			if ( ( tilePixelCol < mPixelBounds.Left ) || ( tilePixelCol > mPixelBounds.Right ) )
			{
				return new Color();
			}
			if ( ( tilePixelRow < mPixelBounds.Top ) || ( tilePixelRow > mPixelBounds.Bottom ) )
			{
				return new Color();
			}

			// Call the appropriate tile for the pixel
			Tile tile = null;
			if ( mTileList.Count == 1 )
			{
				tile = mTileList[0];
			}
			else if ( mTileList.Count == 4 )
			{
				int iCol = ( tilePixelCol < mMidX ) ? 0 : 1;
				int iRow = ( tilePixelRow < mMidY ) ? 0 : 1;
				// Tiles are stored top-left, top-right, bottom-left, bottom-right, so row-major
				// index 2 * iRow + iCol selects the quadrant; for example a pixel right of mMidX
				// and below mMidY gives 2 * 1 + 1 = 3.
				tile = mTileList[2 * iRow + iCol];
			}
			else
			{
				exc.Assert( false );
			}

			// Ignore unloaded tiles
			if ( !( tile.mIsLoaded ) )
			{
				return new Color();
			}

			// Get color for the row and column
			int newX = tilePixelCol - tile.mPixelBounds.Left;
			int newY = tilePixelRow - tile.mPixelBounds.Top;

			// Clamped to the tile's bitmap, so a pixel just past a tile edge reads the nearest
			// edge pixel.
			if ( newX < 0 )
			{
				newX = 0;
			}
			if ( newX >= tile.mBitmap.Width() )
			{
				newX = tile.mBitmap.Width() - 1;
			}
			if ( newY < 0 )
			{
				newY = 0;
			}
			if ( newY >= tile.mBitmap.Height() )
			{
				newY = tile.mBitmap.Height() - 1;
			}
			// GetPixel takes row before column.
			return tile.mBitmap.GetPixel( newY, newX, true );
		}

		/// <summary>
		/// CreateTiles - Leverages the GM mResDrawMag concept.
		/// We don't want to create more tiles than we have CPUs to load them.
		/// </summary>
		public void CreateTiles()
		{
			// Any earlier tiles and their bitmaps are dropped; callers must reload before reading
			// colours.
			mTileList.Clear();

			// Create up to four (4) tiles for this area for multi-threaded image read.
			bool isMultiCpu = false;
			if ( Environment.ProcessorCount > 1 )
			{
				isMultiCpu = true;
			}

			if ( isMultiCpu )
			{
				// Midpoints split the view into quadrants; for Left 0 and Width 101 mMidX is 50,
				// giving left columns 0 to 49 and right columns from 50.
				mMidX = mPixelBounds.Left + ( mPixelBounds.Width() / 2 );
				mMidY = mPixelBounds.Top + ( mPixelBounds.Height() / 2 );

				// Top-Left Tile
				Tile tlTile = new Tile( new Rectangle2Di( mPixelBounds.Left, mMidY - 1, mMidX - 1, mPixelBounds.Top ),
					mMagnification );
				mTileList.Add( tlTile );

				// Top-Right Tile
				Tile trTile = new Tile( new Rectangle2Di( mMidX, mMidY - 1, mPixelBounds.Right, mPixelBounds.Top ),
					mMagnification );
				mTileList.Add( trTile );

				// Bottom-Left Tile
				Tile blTile = new Tile( new Rectangle2Di( mPixelBounds.Left, mPixelBounds.Bottom, mMidX - 1, mMidY ),
					mMagnification );
				mTileList.Add( blTile );

				// Bottom-Right Tile
				Tile brTile = new Tile( new Rectangle2Di( mMidX, mPixelBounds.Bottom, mPixelBounds.Right, mMidY ),
					mMagnification );
				mTileList.Add( brTile );
			}
			else
			{
				// With one tile the midpoints sit one past the right and bottom edges, so any
				// quadrant test against them always picks the first tile.
				mMidX = mPixelBounds.Right + 1;
				mMidY = mPixelBounds.Bottom + 1;

				// Single tile covering the whole area
				Tile brTile = new Tile( new Rectangle2Di( mPixelBounds.Left, mPixelBounds.Bottom, mPixelBounds.Right,
					mPixelBounds.Top ), mMagnification );
				mTileList.Add( brTile );
			}

			return;
		}

		/// <summary>
		/// LoadTiles() - load all tiles to the display buffer list.
		/// Note: recursive call to OptimizedDraw( aRenderState ) for each loaded tile to update.
		/// </summary>
		private bool LoadTiles( string aFilename, RenderState aRenderState )
		{
			bool bLoaded = false;

			if ( mTileList.Count > 1 )
			{
				// Create a list of load info structures to control the thread loads
				TileLoadInfoList loadInfoList = new TileLoadInfoList();
				foreach ( Tile tile in mTileList )
				{
					TileLoadInfo loadInfo = new TileLoadInfo( tile, aFilename );
					loadInfoList.Add( loadInfo );
				}

				// Start the asynchronous loads and watch for failures
				foreach ( TileLoadInfo loadInfo in loadInfoList )
				{
					// Each tile loads on its own task; the calling thread polls mState below
					// instead of awaiting the tasks.
					Task.Factory.StartNew( () => LoadTile( loadInfo, mCTS.Token ) );
				}

				// Refresh the map when each tile completes.
				// Note: The overlay will already have been drawn once when this method is called. 
				//       We will call its OptimizedDraw( aRenderState ) routine again for each completed tile
				//       as it becomes available.
				//       This allows us to display the BEST QUALITY possible as tiles become available
				//	   rather than waiting for all tiles to be done first.
				// Note: LoadTile() sets a failed state on failure or if the operation is canceled - user panned or zoomed.
				//       In this case, we will simply retain the lower resolution overlay display.
				foreach ( TileLoadInfo loadInfo in loadInfoList )
				{
					bool bKeepChecking = true;
					// Polls every 10 ms until the tile reaches Failed, Completed or Canceled.
					// Tiles are waited on in list order, so a finished later tile is not drawn
					// until the earlier ones are done.
					while ( bKeepChecking )
					{
						switch ( loadInfo.mState )
						{
							case TileLoadState.Unknown:
							case TileLoadState.Pending:
							case TileLoadState.Active:
								break;

							case TileLoadState.Failed:
							case TileLoadState.Completed:
							case TileLoadState.Canceled:
							default:
								bKeepChecking = false; break;
						}
						Thread.Sleep( 10 );
					}
					// Redraw the overlay if we have a new tile to show.
					if ( TileLoadState.Completed == loadInfo.mState )
					{
						// Set flag to indicate the map was loaded.
						bLoaded = true;
						// Marked loaded only on Completed, so GetPixelColor returns an empty
						// colour for failed or canceled quadrants.
						loadInfo.mTile.mIsLoaded = true;

						// Write this tile before proceeding to the next. 
						// We will display the highest quality image possible.
						RenderState rs = new RenderState( aRenderState );
						// A copy of the render state is drawn each time so the original stays
						// untouched for the next tile's redraw.
						mParent.OptimizedDraw( ref rs );

						// Call to mGlobe.Redraw() causes a continuous refresh loop!
						Map.Instance.IncrementalRedraw( aRenderState.mGC );
					}
				}
			}
			else
			{
				// Use single processor path instead.
				bLoaded = JP2Utils.LoadDisplayBuffer( aFilename, mTileList[0].mBitmap,
					mTileList[0].mPixelBounds, mTileList[0].mMagnification );
				// Marked loaded even when LoadDisplayBuffer returns false; the return value is
				// still passed back through bLoaded.
				mTileList[0].mIsLoaded = true;
			}

			return bLoaded;
		}

		/// <summary>
		/// LoadTile() - aInfo.mState will be Completed or Failed when done.
		/// </summary>
		private void LoadTile( TileLoadInfo aInfo, CancellationToken aCT )
		{
			try
			{
				// Set our state to start, but don't set Completed or Failed
				// until after our write is completed and we have exited.
				aInfo.mState = TileLoadState.Active;

				// Load the tile.
				bool bSucceeded = JP2Utils.LoadDisplayBuffer( aInfo.mFilename, aInfo.mTile.mBitmap, 
					aInfo.mTile.mPixelBounds, aInfo.mTile.mMagnification );

				// Set completion state...
				aInfo.mState = ( bSucceeded ? TileLoadState.Completed : TileLoadState.Failed );
				return;
			}
			catch ( TaskCanceledException )
			{
				// We expect these to happen if the user pans while tiles are loading
				aInfo.mState = TileLoadState.Canceled;
			}
			catch ( Exception ex )
			{
				exc.ReportException( ex );
			}

			// Set the state so the receiver knows things are done...
			aInfo.mState = TileLoadState.Failed;
		}
	};
}

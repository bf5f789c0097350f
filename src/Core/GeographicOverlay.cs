/*
 * Holds the state shared by map layers and converts coordinates between a layer's own projection
 * and the map-wide global projection. SetNativeProjection records the layer projection, and the
 * first layer to set one also becomes the global projection. HandleProjectionChanged then decides
 * whether reprojection is needed, builds or borrows projection meshes, and derives the global
 * bounding rectangle. The Project methods rely on that setup and pass points through unchanged
 * until reprojection is marked as needed. Subclasses supply loading, drawing, emptiness and
 * CalculateBoundingRect, which GetGlobalBoundingRect runs before each read.
 */
using System;

namespace WelvaZo.Core
{
	public abstract class GeographicOverlay
	{
		//
		// Constructors/destructors

		public GeographicOverlay(string aFilename)
		{
			mFilename                 = aFilename;
			mDescription              = "";
			mGroupName                = "";
			mGMMID                    = "";
			mParentOverlay            = null;
			mParentOverlayData        = null;
			mNativeProjection         = null;
			mNativeBoundingRect       = new Rectangle2Dd();
			mGlobalBoundingRect       = new Rectangle2Dd();
			mMetadataFilename         = "";
			mExtraMetadataList        = new AttrValueList();
			mIsLoaded                 = false;
			mIsFailLoadProjection     = false;
			mIsHidden                 = false;
			mIsReadOnly               = false;
			mIsModified               = false;
			mIsReprojectNeeded        = false;
			mIsForceFullProj          = false;
			mForwardProjectionMesh    = null;
			mReverseProjectionMesh    = null;
			mProjMeshOverlay          = null;
		}

		public string GetFilename()
		{
			return mFilename;
		}

		public string GetFilenameWithoutPath()
		{
			return FileSysUtils.GetFileName(mFilename);
		}

		public string GetDescription()
		{
			return mDescription;
		}

		public void SetDescription(string aDescription)
		{
			mDescription = aDescription;
		}

		public string GetGroupName()
		{
			return mGroupName;
		}

		public void SetGroupName(string aGroupName)
		{
			mGroupName = aGroupName;
		}

		public string GetGMMID()
		{
			return mGMMID;
		}

		public void SetGMMID(string aGMMID)
		{
			mGMMID = aGMMID;
		}

		public RasterOverlay GetParentOverlay()
		{
			return mParentOverlay;
		}

		/// <summary>
		/// aParent must not be null; the parent is also told to list this overlay as a child, and
		/// IsChildLayer becomes true.
		/// </summary>
		public void SetParentOverlay(RasterOverlay aParent)
		{
			mParentOverlay = aParent;
			aParent.AddChildOverlay(this);
		}

		public object GetParentOverlayData()
		{
			return mParentOverlayData;
		}

		public void SetParentOverlayData(object aParentData)
		{
			mParentOverlayData = aParentData;
		}

		public bool IsChildLayer()
		{
			return mParentOverlay != null;
		}

		public Projection GetNativeProjection()
		{
			return mNativeProjection;
		}

		public Rectangle2Dd GetNativeBoundingRect()
		{
			return mNativeBoundingRect;
		}

		public void SetNativeBoundingRect(Rectangle2Dd aRect)
		{
			mNativeBoundingRect = aRect;
		}

		/// <summary>
		/// Runs the subclass CalculateBoundingRect on every call before returning the stored
		/// rectangle, which HandleProjectionChanged or SetGlobalBoundingRect may also have set.
		/// </summary>
		public Rectangle2Dd GetGlobalBoundingRect()
		{
			CalculateBoundingRect();
			return mGlobalBoundingRect;
		}

		public void SetGlobalBoundingRect(Rectangle2Dd aRect)
		{
			mGlobalBoundingRect = aRect;
		}

		public string GetMetadataFilename()
		{
			return mMetadataFilename;
		}

		public void SetMetadataFilename(string aMetadataFilename)
		{
			mMetadataFilename = aMetadataFilename;
		}

		public AttrValueList GetExtraMetadataList()
		{
			return mExtraMetadataList;
		}

		public void SetExtraMetadataList(AttrValueList aExtraMetadataList)
		{
			mExtraMetadataList = aExtraMetadataList;
		}

		public bool IsLoaded()
		{
			return mIsLoaded;
		}

		public void SetLoaded(bool aIsLoaded)
		{
			mIsLoaded = aIsLoaded;
		}

		public bool IsFailLoadProjection()
		{
			return mIsFailLoadProjection;
		}

		public void SetFailLoadProjection(bool aFail)
		{
			mIsFailLoadProjection = aFail;
		}

		public bool IsHidden()
		{
			return mIsHidden;
		}

		public void SetHidden(bool aIsHidden)
		{
			mIsHidden = aIsHidden;
		}

		public bool IsReadOnly()
		{
			return mIsReadOnly;
		}

		public void SetReadOnly(bool aIsReadOnly)
		{
			mIsReadOnly = aIsReadOnly;
		}

		public void SetModified(bool aModified)
		{
			mIsModified = aModified;
		}

		/// <summary>
		/// Works out the part of this overlay needing a redraw: aGlobalRect receives the overlay
		/// area inside the current world view, and aPixelRect the matching viewport pixels. With
		/// aExpanded the world view is widened first and the pixels are not clipped to the
		/// viewport.
		/// </summary>
		public void CalculateInvalidRect(ref Rectangle2Dd aGlobalRect, ref Rectangle2Di aPixelRect, bool aExpanded = false)
		{
			Rectangle2Dd lGlobalOverlayRect   = GetGlobalBoundingRect();
			Rectangle2Dd lGlobalMapRect       = Map.CoordinateMapper.GetWorldBounds();
			if ( aExpanded )
			{
				// Half the width and height is added on each side, so the view doubles in each
				// direction: a view running from 0 to 100 becomes -50 to 150.
				double lWidthChange  = lGlobalMapRect.Width() / 2.0;
				double lHeightChange = lGlobalMapRect.Height() / 2.0;
				lGlobalMapRect.Left   -= lWidthChange;
				lGlobalMapRect.Right  += lWidthChange;
				lGlobalMapRect.Bottom -= lHeightChange;
				lGlobalMapRect.Top    += lHeightChange;
			}
			Rectangle2Dd lInvalidRect = new Rectangle2Dd();
			// When the overlay lies wholly outside the view, aGlobalRect gets the unfilled
			// intersection result and aPixelRect keeps whatever the caller passed in.
			if ( !lInvalidRect.IntersectRect(lGlobalOverlayRect, lGlobalMapRect) )
			{
				aGlobalRect.SetRect(lInvalidRect);
				return;
			}

			Map.CoordinateMapper.MapToViewport(ref lInvalidRect);
			// Rounding outward keeps partly covered pixels, so edges at 10.3 and 20.2 become 10
			// and 21.
			lInvalidRect.Left   = Math.Floor(lInvalidRect.Left);
			lInvalidRect.Right  = Math.Ceiling(lInvalidRect.Right);
			lInvalidRect.Bottom = Math.Ceiling(lInvalidRect.Bottom);
			lInvalidRect.Top    = Math.Floor(lInvalidRect.Top);

			Rectangle2Dd lViewportRect = Map.CoordinateMapper.GetViewportBounds();
			aPixelRect.Left   = (int)lInvalidRect.Left;
			aPixelRect.Right  = (int)lInvalidRect.Right;
			aPixelRect.Bottom = (int)lInvalidRect.Bottom;
			aPixelRect.Top    = (int)lInvalidRect.Top;

			if ( !aExpanded )
			{ 
			  // Pixel Bottom is clamped from above and Top from below, which means viewport Y
			  // grows downward here.
			  if ( aPixelRect.Left < lViewportRect.Left )
				   aPixelRect.Left = (int)lViewportRect.Left;
			  if ( aPixelRect.Right > lViewportRect.Right )
				   aPixelRect.Right = (int)lViewportRect.Right;
			  if ( aPixelRect.Bottom > lViewportRect.Bottom )
				   aPixelRect.Bottom = (int)lViewportRect.Bottom;
			  if ( aPixelRect.Top < lViewportRect.Top )
				   aPixelRect.Top = (int)lViewportRect.Top;
			}

			// recalculate to inflate rect for less downsampling
			Map.CoordinateMapper.MapToWorld(ref lInvalidRect);
			// The rounded pixel rectangle, mapped back to world units, is grown by one
			// hundred-millionth of its size and then clipped to the overlay bounds so it never
			// reaches past the data.
			lInvalidRect.InflateRect(lInvalidRect.Width() / 100000000.0,lInvalidRect.Height() / 100000000.0);

			if ( lInvalidRect.Left < lGlobalOverlayRect.Left )
				lInvalidRect.Left = lGlobalOverlayRect.Left;
			if ( lInvalidRect.Right > lGlobalOverlayRect.Right )
				lInvalidRect.Right = lGlobalOverlayRect.Right;
			if ( lInvalidRect.Bottom < lGlobalOverlayRect.Bottom )
				lInvalidRect.Bottom = lGlobalOverlayRect.Bottom;
			if ( lInvalidRect.Top > lGlobalOverlayRect.Top )
				lInvalidRect.Top = lGlobalOverlayRect.Top;

			aGlobalRect.SetRect(lInvalidRect);
		}

		public void SetForceFullProjection(bool aForceFullProj)
		{
			mIsForceFullProj = aForceFullProj;
		}

		/// <summary>
		/// Without reprojection the point is untouched and reported as converted. Otherwise a
		/// borrowed mesh from mProjMeshOverlay takes precedence over this overlay's own mesh, and a
		/// failure on it is retried once with the extra flag set. With no usable mesh the result is
		/// false.
		/// </summary>
		public bool ProjectNativeToGlobal(ref double aX, ref double aY, bool aAllowOutOfBounds = false)
		{
			if ( !mIsReprojectNeeded )
				return true;

			bool lResult = false;
			// mReverseProjectionMesh is the mesh that HandleProjectionChanged builds from the
			// layer projection to the global one over the native bounds.
			if ( (mProjMeshOverlay != null) && (mProjMeshOverlay.mReverseProjectionMesh != null) )
			{
				lResult = mProjMeshOverlay.mReverseProjectionMesh.ProjectPoint(ref aX, ref aY, aAllowOutOfBounds);
				if ( !lResult )
				{
				   lResult = mProjMeshOverlay.mReverseProjectionMesh.ProjectPoint(ref aX, ref aY, aAllowOutOfBounds, true);
				}
			}
			else if ( mReverseProjectionMesh != null )
			{
			  lResult = mReverseProjectionMesh.ProjectPoint(ref aX, ref aY, aAllowOutOfBounds);
			}

			return lResult;
		}
		/// <summary>
		/// Mirrors the method above using the forward mesh, which maps the global projection to the
		/// layer projection over the global bounds.
		/// </summary>
		public bool ProjectGlobalToNative(ref double aX, ref double aY, bool aAllowOutOfBounds = false)
		{
			if ( !mIsReprojectNeeded )
				return true;

			bool lResult = false;
			if ( (mProjMeshOverlay != null) && (mProjMeshOverlay.mForwardProjectionMesh != null) )
			{
				lResult = mProjMeshOverlay.mForwardProjectionMesh.ProjectPoint(ref aX, ref aY, aAllowOutOfBounds);
				if ( !lResult )
				{
				   lResult = mProjMeshOverlay.mForwardProjectionMesh.ProjectPoint(ref aX, ref aY, aAllowOutOfBounds, true);
				}
			}
			else if ( mForwardProjectionMesh != null )
			{
			  lResult = mForwardProjectionMesh.ProjectPoint(ref aX, ref aY, aAllowOutOfBounds);
			}

			return lResult;
		}
		/// <summary>
		/// Projects a copy and writes it back only on success, so a failed call leaves aPoint as it
		/// was.
		/// </summary>
		public bool ProjectNativeToGlobal(ref Point2Dd aPoint, bool aAllowOutOfBounds = false)
		{
			if ( !mIsReprojectNeeded )
				return true;

			double x = aPoint.X;
			double y = aPoint.Y;
			if ( ProjectNativeToGlobal(ref x, ref y, aAllowOutOfBounds) )
			{
				aPoint.SetXY(x,y);
				return true;
			}
			return false;
		}
		public bool ProjectGlobalToNative(ref Point2Dd aPoint, bool aAllowOutOfBounds = false)
		{
			if ( !mIsReprojectNeeded )
				return true;

			double x = aPoint.X;
			double y = aPoint.Y;
			if ( ProjectGlobalToNative(ref x, ref y, aAllowOutOfBounds) )
			{
				aPoint.SetXY(x,y);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Stops at the first point that fails and returns false; points before it have already
		/// been replaced, so the list can be left partly converted.
		/// </summary>
		public bool ProjectNativeToGlobal(PolyPoint aPoints, bool aAllowOutOfBounds = false)
		{
			if ( !mIsReprojectNeeded )
				return true;

			for ( int i = 0 ; i < aPoints.Count ; i++ )
			{
				double x = aPoints[i].X;
				double y = aPoints[i].Y;
				if ( !ProjectNativeToGlobal(ref x, ref y, aAllowOutOfBounds) )
					return false;
				aPoints[i] = new Point2Dd(x,y);
			}
			return true;
		}
		public bool ProjectGlobalToNative(PolyPoint aPoints, bool aAllowOutOfBounds = false)
		{
			if ( !mIsReprojectNeeded )
				return true;

			for ( int i = 0 ; i < aPoints.Count ; i++ )
			{
				double x = aPoints[i].X;
				double y = aPoints[i].Y;
				if ( !ProjectGlobalToNative(ref x, ref y, aAllowOutOfBounds) )
					return false;
				aPoints[i].SetXY(x,y);
			}
			return true;
		}

		/// <summary>
		/// The overlay keeps its own clone, while the first overlay to call this installs the
		/// passed object itself as the global projection; the flag stops later overlays from
		/// replacing it.
		/// </summary>
		public virtual void SetNativeProjection(Projection aProj)
		{
			mNativeProjection = aProj.Clone();

			if ( !CoordinateTransforms.GlobalProjectionSetByOverlayLoad )
			{
				CoordinateTransforms.GlobalProjection                = aProj;
				CoordinateTransforms.GlobalProjectionSetByOverlayLoad = true;
			}
		}

		public virtual int PrepareRender(RenderState aRenderState)
		{
			// do nothing by default
			return 0;
		}

		/// <summary>
		/// Must run once the native projection and native bounds are known, and again whenever the
		/// global projection changes, since the Project methods and global bounds depend on what it
		/// sets.
		/// </summary>
		public virtual void HandleProjectionChanged()
		{
			mProjMeshOverlay = null;

			Projection lGlobalProj = CoordinateTransforms.GlobalProjection;
			Projection lLayerProj = mNativeProjection;
			// Without either projection there is nothing to convert, and the global bounds become
			// the native rectangle object itself.
			if ( (lGlobalProj == null) || (lLayerProj == null) )
			{
				mIsReprojectNeeded  = false;
				mGlobalBoundingRect = mNativeBoundingRect;
				return;
			}
			if ( lLayerProj.Equals(lGlobalProj) )
			{ // reprojection not needed, global bounds are native bounds
				mIsReprojectNeeded  = false;
				mGlobalBoundingRect = mNativeBoundingRect;
				FreeProjectionMeshes();
				return;
			}

			// The layer-to-global mesh is built first because CalculateGlobalBoundingRect reads
			// its projected bounds; the global-to-layer mesh then covers those global bounds.
			mIsReprojectNeeded  = true;
			CalculateProjectionMesh(true, mNativeBoundingRect, lLayerProj, lGlobalProj);
			CalculateGlobalBoundingRect();

			// points need to be converted to global coordinates from native, but if
			// our layer projection and the parent data layer are equal, the points
			// are already in global coordinates.
			if ( mParentOverlay != null )
			{
				// When the parent uses the same native projection, its meshes can serve this
				// overlay, so the parent is recorded as the mesh source.
				Projection lParentProj       = mParentOverlay.GetNativeProjection();
				bool       lNeedsReprojecting = ( lParentProj != null && lParentProj.Equals(mNativeProjection) );
				if ( lNeedsReprojecting )
				  mProjMeshOverlay = mParentOverlay;
			}
			   
			// Own meshes are dropped only when the parent has both meshes. Otherwise this overlay
			// builds its forward mesh, and while the parent stays recorded, the Project methods
			// fall back to own meshes only where the parent's matching mesh is null.
			if ( (mProjMeshOverlay != null) &&
				 (mProjMeshOverlay.mForwardProjectionMesh != null) &&
				 (mProjMeshOverlay.mReverseProjectionMesh != null) )
			{
				FreeProjectionMeshes();
				return;
			}
			CalculateProjectionMesh(false, mGlobalBoundingRect, lGlobalProj, lLayerProj);
			// If either mesh reports forced full projection, both are set to it so the two
			// directions behave alike.
			if ( (mForwardProjectionMesh != null) && (mReverseProjectionMesh != null) )
			{ // mesh-based projection used for this overlay, if mesh is full projection
				// enable forced full projection so mesh cell boundaries are wiped
				// and pixels remain contiguous
				if ( mForwardProjectionMesh.IsFullProjectionForced() ||
					  mReverseProjectionMesh.IsFullProjectionForced() )
				{
					mForwardProjectionMesh.SetForceFullProj(true);
					mReverseProjectionMesh.SetForceFullProj(true);
				}
			}
		}

		/// <summary>
		/// Appends to aMetadata without clearing it. Bounds are the native corners as text;
		/// projection entries appear only when a native projection is set, and GMMID only when it
		/// is non-empty.
		/// </summary>
		public virtual void GetMetadata(AttrValueList aMetadata)
		{
			string lFilename = FileSysUtils.GetFileName(GetFilename(), true); 
			aMetadata.Add(new AttrValue("FILENAME",            lFilename));
			aMetadata.Add(new AttrValue("DESCRIPTION",         GetDescription()));

			Rectangle2Dd lNativeBounds = GetNativeBoundingRect();
			aMetadata.Add(new AttrValue("UPPER LEFT X",        lNativeBounds.UpperLeft.X.ToString()));
			aMetadata.Add(new AttrValue("UPPER LEFT Y",        lNativeBounds.UpperLeft.Y.ToString()));
			aMetadata.Add(new AttrValue("LOWER RIGHT X",       lNativeBounds.LowerRight.X.ToString()));
			aMetadata.Add(new AttrValue("LOWER RIGHT Y",       lNativeBounds.LowerRight.Y.ToString()));

			if ( mNativeProjection != null )
			{
				aMetadata.Add(new AttrValue("PROJ_DESC",       mNativeProjection.GetShortName()));
				aMetadata.Add(new AttrValue("PROJ_DATUM",      mNativeProjection.GetDatumName()));
				aMetadata.Add(new AttrValue("PROJ_UNITS",      mNativeProjection.GetUnitName()));
			}

			if ( !String.IsNullOrEmpty(mGMMID) )
			{
				aMetadata.Add(new AttrValue("GMMID",           mGMMID));
			}
		}

		public virtual Rectangle2Dd GetExportBounds(bool aNativeCoords = false)
		{
			if ( !aNativeCoords )
			  return GetGlobalBoundingRect();

			return GetNativeBoundingRect();
		}

		public virtual bool IsRasterOverlay()
		{
			return false;
		}

		public virtual bool IsVectorOverlay()
		{
			return false;
		}

		public virtual bool IsFeatureTemplateOverlay()
		{
			return false;
		}

		public virtual bool IsOnlineRasterOverlay()
		{
			return false;
		}

		public virtual bool IsGpsLayer()
		{
			return false;
		}

		public virtual bool IsModified()
		{
			return mIsModified;
		}

		public virtual void ClearModified()
		{
			mIsModified = false;
		}

		//
		// Functions that must be provided
		//

		public abstract bool Load(); 
		public abstract void Unload();

		// When this is called, all map metadata (including the global projection) is available
		public abstract bool CompleteLoad();

		public abstract bool IsEmpty();

		public abstract void CalculateBoundingRect();
		public abstract void Draw(RenderState aRenderState);

		//
		// Private data
		//
		private string              mFilename;
		private string              mDescription;
		private string              mGroupName;
		private string              mGMMID;
		private RasterOverlay      mParentOverlay;             // overlay that this overlay depends upon, or null
		private object              mParentOverlayData;         // the parent of this overlay's loaded Map.Datum or Map.Section, or null
		private Projection          mNativeProjection;
		private Rectangle2Dd           mNativeBoundingRect;
		private Rectangle2Dd           mGlobalBoundingRect;
		private string              mMetadataFilename;
		private AttrValueList       mExtraMetadataList;

		// state
		private bool                mIsLoaded;
		private bool                mIsFailLoadProjection;
		private bool                mIsHidden;
		private bool                mIsReadOnly;
		private bool                mIsModified;
		/// <summary>
		/// Set only by HandleProjectionChanged; while false, every Project call returns true and
		/// leaves coordinates unchanged.
		/// </summary>
		private bool                mIsReprojectNeeded;
		/// <summary>
		/// Read only when a mesh is rebuilt, so a change takes effect at the next rebuild.
		/// </summary>
		private bool                mIsForceFullProj;

		// projection meshes
		private ProjectionMesh      mForwardProjectionMesh;     // To project from native coordinates -> to global coordinates
		private ProjectionMesh      mReverseProjectionMesh;     // To project from global coordinates -> to native coordinates
		private GeographicOverlay   mProjMeshOverlay;           // Another overlay whose projection mesh can be used by this overlay, since this overlay was loaded as a child layer from overlay mProjMeshOverlay

		//
		// Private functions
		//

		private void CalculateProjectionMesh(bool aIsReverseMesh, Rectangle2Dd aSrcRect, Projection aSrcProj, Projection aDstProj)
		{
			// An existing mesh is kept when it is compatible with the same source rectangle and
			// projections; otherwise a new mesh replaces it, so repeated calls with an unchanged
			// setup do not rebuild anything.
			if ( aIsReverseMesh )
			{
				if ( mReverseProjectionMesh != null )
				{
				  if ( mReverseProjectionMesh.IsCompatibleWith(aSrcRect, aSrcProj, aDstProj) )
					  return;
				}
				mReverseProjectionMesh = new ProjectionMesh();
				RecalculateProjectionMesh(mReverseProjectionMesh, aSrcRect, aSrcProj, aDstProj);
			}
			else
			{
				if ( mForwardProjectionMesh != null )
				{
					if ( mForwardProjectionMesh.IsCompatibleWith(aSrcRect, aSrcProj, aDstProj) )
						return;
				}
				mForwardProjectionMesh = new ProjectionMesh();
				RecalculateProjectionMesh(mForwardProjectionMesh, aSrcRect, aSrcProj, aDstProj);
			}
		}

		/// <summary>
		/// Forced full projection fixes the grid at 4 by 4 and marks the mesh as forced after
		/// calculation. Otherwise the grid size comes from the native projection and native bounds,
		/// even when aSrcRect is the global rectangle.
		/// </summary>
		private void RecalculateProjectionMesh(ProjectionMesh aMesh, Rectangle2Dd aSrcRect, Projection aSrcProj, Projection aDstProj)
		{
			aMesh.SetSourceMeshBounds(aSrcRect);

			short lMeshWidth  = (short)0;
			short lMeshHeight = (short)0;

		   
			if ( mIsForceFullProj )
			{
				lMeshWidth = lMeshHeight = (short)4;
			}
			else
			{
				GetProjectionMeshSize(ref lMeshWidth, ref lMeshHeight, aDstProj);
			}
			aMesh.SetMeshSize(lMeshWidth, lMeshHeight);
			aMesh.CalculateMesh(aSrcProj, aDstProj);

			if ( mIsForceFullProj )
			  aMesh.SetForceFullProj(true);
		}

		/// <summary>
		/// Requires a native projection, which HandleProjectionChanged has already checked before
		/// building any mesh.
		/// </summary>
		private void GetProjectionMeshSize(ref short aWidth, ref short aHeight, Projection aDstProj = null)
		{
			exc.Assert(mNativeProjection != null);
			ProjectionMesh.GetProjectionMeshSize(mNativeProjection, mNativeBoundingRect, ref aWidth, ref aHeight, aDstProj);
		}

		/// <summary>
		/// Sets the global rectangle from the projected bounds of mReverseProjectionMesh, then
		/// round-trips the four corners into the layer projection and back. A corner that lands
		/// more than 0.01 away by great-circle distance adds its X and Y drift to the inflation,
		/// and corners that fail either projection are skipped. For example, a corner at (10, 50)
		/// that returns as (10.3, 50.1), with its distance above the limit, contributes 0.3 and
		/// 0.1.
		/// </summary>
		private void CalculateGlobalBoundingRect()
		{
			// NOTE: Must account for the fact that, in very rare circumstances, the transform can be valid even
			//      out to a 180 degree angle from a position.  This is the case with the Riyadh_Saudi_Arabia_2009.gmm
			//      UTM raster overlay.  To get the map to draw, we need to pad the boundaries.
			exc.Assert(mIsReprojectNeeded);

			double minx = 0d, maxx = 0d, miny = 0d, maxy = 0d;
			exc.Assert(mReverseProjectionMesh != null);
			mReverseProjectionMesh.GetProjectedBoundingRect(ref minx, ref miny, ref maxx, ref maxy);
			mGlobalBoundingRect.SetPoints(minx, miny, maxx, maxy);

			// 4x4 mesh is too small to catch the projection discrepency
			// (driving distance) for some reason, can't duplicate it.
			// Noticed the anomolous projection begins "off-screen" in
			// the (maxy, minx) point below, so test that point.
			Point2Dd[] testPoints = new Point2Dd[] 
			{
				new Point2Dd(minx, maxy),
				new Point2Dd(minx, miny),
				new Point2Dd(maxx, maxy),
				new Point2Dd(maxx, miny)
			};

			const double GREAT_CIRCLE_ERR_REJECT = 0.01;
			double width_max = 0,
				height_max = 0;

			// need to find source projection in this context
			// (global proj is target)
			Projection src_proj = CoordinateTransforms.GlobalProjection;
			exc.Assert(src_proj != null);

			Projection dest_proj = mNativeProjection;
			exc.Assert(dest_proj != null);

			for ( int i = 0 ; i < testPoints.Length ; i++ )
			{
				double x = testPoints[i].X;
				double y = testPoints[i].Y;

				if ( !CoordinateTransforms.ProjectPoint(ref x, ref y, src_proj, dest_proj) )
					continue;

				// reverse: back to the global projection
				if ( !CoordinateTransforms.ProjectPoint(ref x, ref y, dest_proj, src_proj) )
					continue;

				// diffs
				double diff_width  = Math.Abs(x-testPoints[i].X);
				double diff_height = Math.Abs(y-testPoints[i].Y);

				// compare distances
				if ( CoordinateTransforms.CalculateGreatCircleDistance(testPoints[i], new Point2Dd(x,y), src_proj, true) > GREAT_CIRCLE_ERR_REJECT )
				{
					// Only the largest drift on each axis is kept across all corners that exceed
					// the limit.
					width_max = Math.Max(diff_width, width_max);
					height_max = Math.Max(diff_height, height_max);
				}
			}

			// a little crude, but it works, inflate the box by the "max" error
			mGlobalBoundingRect.InflateRect(width_max, height_max);

			// check valid projection bounds
			double l = 0, r = 0, t = 0, b = 0;
			// Clipping to the projection's valid area happens only when the rectangle overlaps it;
			// a rectangle entirely outside stays as inflated.
			if ( CoordinateTransforms.GlobalProjection.GetValidBounds(ref l, ref t, ref r, ref b) )
			{
				Rectangle2Dd rect = new Rectangle2Dd(l,t,r,b);
				if ( mGlobalBoundingRect.Intersects(rect) )
				{
					mGlobalBoundingRect.IntersectRect(mGlobalBoundingRect,rect);
				}
			}

			return;
		}

		/// <summary>
		/// Used when own meshes are not needed, either because no reprojection is required or
		/// because the parent's meshes are borrowed.
		/// </summary>
		private void FreeProjectionMeshes()
		{
			mForwardProjectionMesh = null;
			mReverseProjectionMesh = null;
		}
	} // GeographicOverlay
} // WelvaZo

using System;
using System.Collections.Generic;

namespace WelvaZo.Core {
  /// <summary>
  /// This class represents the mesh (or grid) of coordinates used for projecting a raster (or GIS) layer.
  /// </summary>
  public class ProjectionMesh {
    /// <summary>
    /// Limit for mMaxErrorM, in meters. If the estimated error is larger, interpolation is turned
    /// off and every point gets a full projection.
    /// </summary>
    private const double MAX_MESH_ERROR = 0.5;
    /// <summary>
    ///  Inner node structure since nodes can be linked into a "dense" z-ordered structure or a "sparse" 
    /// grid structure.
    /// </summary>
    protected class MeshNode {
      /// <summary>
      /// A node stays invalid at (0, 0) until SetMeshPoint or Load marks it valid. SetXY alone
      /// never changes validity.
      /// </summary>
      protected double mX, mY;
      protected bool mIsValid;

      /// <summary>
      /// Constructor for the structure initializes this node to be invalid.
      /// </summary>
      public MeshNode() {
        mX = 0.0;
        mY = 0.0;
        mIsValid = false;
      }

      /// <summary>
      /// Constructor for the structure initializes this node to be valid with the specified contents.
      /// </summary>
      public MeshNode(double aX, double aY) {
        mX = aX;
        mY = aY;
        mIsValid = true;
      }

      /// <summary>
      /// This method returns the X value for this node.
      /// </summary>
      public double GetX() {
        return mX;
      }

      /// <summary>
      /// This method returns the Y value for this node.
      /// </summary>
      public double GetY() {
        return mY;
      }

      /// <summary>
      /// This method returns whether this node is valid.
      /// </summary>
      public bool IsValid() {
        return mIsValid;
      }

      /// <summary>
      /// This method sets whether this node is valid.
      /// </summary>
      public void SetValid(bool aIsValid) {
        mIsValid = aIsValid;
      }

      /// <summary>
      /// This method sets the X and Y values for node.
      /// </summary>
      public void SetXY(double aX, double aY) {
        mX = aX;
        mY = aY;
      }
    };

    /// <summary>
    /// Structure used to track mesh information passed to a thread.
    /// </summary>
    protected struct ThreadInfo {
      /// <summary>
      /// Each instance holds its own Clone() of both projections, so workers do not share
      /// projection objects. mRowStart is inclusive and mRowStop is exclusive.
      /// </summary>
      public ProjectionMesh mProjMesh;
      public Projection mSourceProj;
      public Projection mDestProj;
      public int mRowStart;
      public int mRowStop;
      public bool mCancel;

      /// <summary>
      /// This reads aProjMesh.mFromProj and mToProj, so they must be assigned before construction.
      /// CalculateMesh assigns them first.
      /// </summary>
      public ThreadInfo(ProjectionMesh aProjMesh, int aRowStart, int aRowStop) {
        mProjMesh = aProjMesh;
        mSourceProj = aProjMesh.mFromProj.Clone();
        mDestProj = aProjMesh.mToProj.Clone();
        mRowStart = aRowStart;
        mRowStop = aRowStop;
        mCancel = false;
      }
    };

    protected bool mIsAlwaysDoFullProj;	// If true then we need to always do a full projection instead of bilinear interpolation
    protected bool mIsUnitConvertOnly; // Set to true when we should just do a unit conversion
    protected double mConvertFactor;
    /// <summary>
    /// Values are 1, -1 or 0. The value is also 0 whenever any node is invalid or directionality
    /// has not been computed.
    /// </summary>
    protected int mDirectionalityX;	// Keeps track of the direction in X and Y (increasing, decreasing, or mixed)
    protected int mDirectionalityY;

    protected Rectangle2Dd mSourceRect;	// Source rectangle covered by mesh
    protected double mHorizMeshSpacing;	// Spacing between mesh points horiz and vert
    protected double mVertMeshSpacing;

    /// <summary>
    /// The inverse is 0 when the spacing is 0. A zero-width or zero-height rectangle then maps
    /// every point to the first column or row instead of dividing by zero.
    /// </summary>
    protected double mInvHorizMeshSpacing;	// Complements for faster computation
    protected double mInvVertMeshSpacing;

    protected int mMeshWidth;	// Width and height of nodes array in mMeshPts
    protected int mMeshHeight;

    protected double mMaxErrorM;	// Maximum error estimate in meters

    /// <summary>
    /// Row-major: node (col, row) is at row * mMeshWidth + col, and row 0 is the top edge of
    /// mSourceRect.
    /// </summary>
    protected MeshNode[] mNodes;	// Projected coordinates at corresponding mesh sample spacing

    protected Projection mFromProj;	// Source projection
    protected Projection mToProj;		// Dest projection

    /// <summary>
    /// Constructor for the projection mesh that initializes everything to default state.
    /// </summary>
    public ProjectionMesh() {
      Initialize();
    }

    /// <summary>
    /// This method returns the mesh width.
    /// </summary>
    public int GetMeshWidth() {
      return mMeshWidth;
    }

    /// <summary>
    /// This method returns the mesh height.
    /// </summary>
    public int GetMeshHeight() {
      return mMeshHeight;
    }

    /// <summary>
    /// This method sets the mesh size (at least 3 in each direction) and reallocates the nodes.
    /// </summary>
    public void SetMeshSize(int aWidth, int aHeight) {
      mMeshWidth = aWidth;
      mMeshHeight = aHeight;

      if (mMeshWidth < 3) {
        mMeshWidth = 3;
      }
      if (mMeshHeight < 3) {
        mMeshHeight = 3;
      }
      // Every node is recreated invalid, so any previously calculated mesh is discarded and must
      // be recalculated or reloaded.
      int nSize = mMeshWidth * mMeshHeight;
      mNodes = new MeshNode[nSize];
      for (int i = 0; i < nSize; i++) {
        mNodes[i] = new MeshNode();
      }

      // Update spacing as appropriate
      if (mMeshWidth > 1) {
        // Example: 11 nodes across a rectangle 100 wide give spacing 10 and inverse spacing 0.1.
        mHorizMeshSpacing = mSourceRect.Width() / (mMeshWidth - 1);
        mInvHorizMeshSpacing = (0 == mHorizMeshSpacing) ? 0 : (1.0 / mHorizMeshSpacing);
      }
      if (mMeshHeight > 1) {
        mVertMeshSpacing = mSourceRect.Height() / (mMeshHeight - 1);
        mInvVertMeshSpacing = (0 == mVertMeshSpacing) ? 0 : (1.0 / mVertMeshSpacing);
      }
    }

    /// <summary>
    /// This method sets the source rectangle that maps the mesh boundaries.
    /// </summary>
    public void SetSourceMeshBounds(Rectangle2Dd aSourceRect) {
      // Spacing is only recomputed once a mesh size exists. Before that mMeshWidth is 0, and
      // SetMeshSize later computes spacing from this rectangle. Nodes are not recalculated here.
      mSourceRect = aSourceRect;

      // Update the spacing
      if (mMeshWidth > 1) {
        mHorizMeshSpacing = mSourceRect.Width() / (mMeshWidth - 1);
        mInvHorizMeshSpacing = (0 == mHorizMeshSpacing) ? 0 : (1.0 / mHorizMeshSpacing);
      }
      if (mMeshHeight > 1) {
        mVertMeshSpacing = mSourceRect.Height() / (mMeshHeight - 1);
        mInvVertMeshSpacing = (0 == mVertMeshSpacing) ? 0 : (1.0 / mVertMeshSpacing);
      }
    }

    /// <summary>
    /// This method returns the source mesh bounds.
    /// </summary>
    public Rectangle2Dd GetSourceMeshBounds() {
      return mSourceRect;
    }

    /// <summary>
    /// This method determines whether this mesh is compatible with the specified parameters to make sure
    /// we can use them.
    /// @param aSourceRect The rectangle we will be mapping
    /// @param aSourceProj The source projection
    /// @param aDestProj The destination projection
    /// </summary>
    public bool IsCompatibleWith(Rectangle2Dd aSourceRect, Projection aSourceProj, Projection aDestProj) {
      // The projections are compared with the Clone() results stored by CalculateMesh. A mesh
      // filled by Load has none, so this returns false for it.
      if (!mSourceRect.IsEqual(aSourceRect)) {
        return false;
      }

      if (mFromProj == null || !mFromProj.Equals(aSourceProj)) {
        return false;
      }

      if (mToProj == null || !mToProj.Equals(aDestProj)) {
        return false;
      }

      return true;
    }

    /// <summary>
    /// This method returns whether full non-interpolated projection is being forced.
    /// </summary>
    public bool IsFullProjectionForced() {
      return mIsAlwaysDoFullProj;
    }

    /// <summary>
    /// This method sets whether full non-interpolated projection is to be forced.
    /// </summary>
    public void SetForceFullProj(bool aForceFullProj) {
      mIsAlwaysDoFullProj = aForceFullProj;
    }

    /// <summary>
    /// This method gets the projected coordinate corresponding to the index at column and row, always from the
    /// sparse node list (obviously this does not precisely align with the corresponding source coordinate due to
    /// the mesh spacing). 
    /// @param aCol Column index
    /// @param aRow Row index
    /// @param aX on return it contains the corresponding projected X value
    /// @param aY on return it contains the corresponding projected Y value
    /// return true if the projection mesh point is valid and false if it is not
    /// </summary>
    public bool GetProjectedCoordinate(int aCol, int aRow, ref double aX, ref double aY) {
      // There is no per-dimension bounds check. A column past the width reads a node in the next
      // row, and only the array length raises IndexOutOfRangeException.
      MeshNode node = mNodes[aRow * mMeshWidth + aCol];
      aX = node.GetX();
      aY = node.GetY();
      return node.IsValid();
    }

    /// <summary>
    /// This method gets the source coordinate corresponding to the index at column and row. 
    /// @param aCol Column index
    /// @param aRow Row index
    /// @param aX on return it contains the corresponding source X value
    /// @param aY on return it contains the corresponding source Y value
    /// </summary>
    public void GetSourceCoordinate(int aCol, int aRow, ref double aX, ref double aY) {
      // Rows run downward from Top, so Y decreases as the row grows. Example: Top 100, spacing 10
      // and row 3 give Y 70.
      aX = mSourceRect.Left + aCol * mHorizMeshSpacing;
      aY = mSourceRect.Top - aRow * mVertMeshSpacing;
    }

    /// <summary>
    /// This method calculates the projection mesh between the specified source and destination projections.
    /// The source rectangle of the mesh is assumed to have already been set via the SetSourceMeshBounds
    /// method.
    /// @param aSourceProj The source projection to convert from
    /// @param aDestProj The destination projection to convert to
    /// @param aUseDenseIfInvalid If true and the mesh results in a non z-order map due to projection wrap arounds
    ///  then the method will automatically retry the mesh using a dense mesh
    /// </summary>
    public void CalculateMesh(
        Projection aSourceProj,
        Projection aDestProj,
        bool aUseDenseIfInvalid = true) {

      if (aSourceProj.IsMeshBasedProjection() || aDestProj.IsMeshBasedProjection()) {
        // Currently, only simple density meshes are supported for mesh projections
        aUseDenseIfInvalid = false;
      }

      // Reset parameters to use for the computation
      mMaxErrorM = 0.0;

      // Initialize directionality
      mDirectionalityX = 0;
      mDirectionalityY = 0;

      // Set the projections
      mFromProj = aSourceProj.Clone();
      // These must be set before the ThreadInfo below, because its constructor clones mFromProj and
      // mToProj.
      mToProj = aDestProj.Clone();

      if (aSourceProj.IsGeographic() && !aDestProj.IsGeographic()) {
        // Make sure we don't project destination geographic coordinates off the map for the mesh
        double lOrigCentLon = 0.0;

        // The longitude limits are centred on the source central meridian and converted into
        // source units. Example: central longitude 30 gives -150 to 210 degrees, and latitude is
        // -90 to 90.
        aSourceProj.GetAttributeValue(ProjAttr.CENTRAL_LONGITUDE, ref lOrigCentLon);
        double lMinLon = -180.0 + lOrigCentLon, lMaxLon = 180.0 + lOrigCentLon, lMaxLat = 90.0;
        ProjectionUtils.ConvertValue(ref lMinLon, Unit.DEGREES, aSourceProj.GetUnit());
        ProjectionUtils.ConvertValue(ref lMaxLon, Unit.DEGREES, aSourceProj.GetUnit());
        ProjectionUtils.ConvertValue(ref lMaxLat, Unit.DEGREES, aSourceProj.GetUnit());

        Rectangle2Dd lValidRect = new Rectangle2Dd(
            Math.Max(lMinLon, mSourceRect.Left),
            Math.Max(-lMaxLat, mSourceRect.Bottom),
            Math.Min(lMaxLon, mSourceRect.Right),
            Math.Min(lMaxLat, mSourceRect.Top));
        // The rectangle is only replaced when clipping changed it. On the dense retry it is
        // already clipped and stays as it is.
        if (!lValidRect.IsEqual(mSourceRect)) {
          SetSourceMeshBounds(lValidRect);
        }
      }

      // Start from invalid nodes so none keep a result from an earlier calculation
      for (int i = 0; i < mMeshWidth * mMeshHeight; i++) {
        mNodes[i].SetXY(0.0, 0.0);
        mNodes[i].SetValid(false);
      }

      // Calculate the mesh in a fast way
      CalcProjMeshThreadFunc(new ThreadInfo(this, 0, mMeshHeight));

      //// For joins that are not z-ordered, we may need to retry the mesh at a higher resolution,
      //// unless we've already failed at creating a dense mesh
      int iDensityFrame = 256;
      // ValidateNodes is evaluated first, so it always runs and marks folding nodes invalid even
      // when no retry follows. The retry resizes to 256 x 256, which fails the size test on the
      // next pass and ends the recursion.
      if (!ValidateNodes() && aUseDenseIfInvalid && mMeshWidth < iDensityFrame && mMeshHeight < iDensityFrame) {
        // Make the mesh high density
        SetMeshSize(iDensityFrame, iDensityFrame);
        CalculateMesh(aSourceProj, aDestProj, true);
        return;
      }

      //// OK, the mesh has been calculated, so let's clean up and see if we can use it...
      //// First see if this is just a unit conversion
      mIsUnitConvertOnly = false;
      // The clone takes the source unit. If it then equals the source, the two projections differ
      // only in unit, and points are simply scaled by mConvertFactor.
      Projection lDestProj = aDestProj.Clone();
      exc.Assert(lDestProj != null);
      lDestProj.SetUnit(aSourceProj.GetUnit());
      if (aSourceProj.Equals(lDestProj)) {
        mIsUnitConvertOnly = true;
        mConvertFactor = ProjectionUtils.GetUnitConversionFactor(aSourceProj.GetUnit(), aDestProj.GetUnit());
      }
      lDestProj = null;

      // Perform an error check
      mIsAlwaysDoFullProj = false;
      // mIsAlwaysDoFullProj must be false here and mIsUnitConvertOnly already set, because
      // EstimateMeshError measures error through the same path ProjectPoint will use.
      mMaxErrorM = EstimateMeshError();
      if (mMaxErrorM > MAX_MESH_ERROR) {
        mIsAlwaysDoFullProj = true;
      }

      // If we are a rotated projection don't do the mesh
      if (0 != aSourceProj.GetRotationAngle() || 0 != aDestProj.GetRotationAngle()) {
        mIsAlwaysDoFullProj = true;
      }

      if (!mIsAlwaysDoFullProj) {
        // Directionality is computed only for a mesh that will actually be interpolated.
        CalculateDirectionality();
      }
    }

    /// <summary>
    /// This method returns the bounding rect of the area covered by the source map, taking into account the 
    /// projection to the destination.
    /// </summary>
    public void GetProjectedBoundingRect(ref double aLeft, ref double aBottom, ref double aRight, ref double aTop) {
      // Geographic here means the destination unit is ARC_DEGREES. Only then are longitudes
      // tracked for wrapping.
      bool lIsGeographic = (Unit.ARC_DEGREES == mToProj.GetUnit());
      double lDestCentralLon = 0.0;
      double lSourceCentralLon = 0.0;

      mFromProj.GetAttributeValue(ProjAttr.CENTRAL_LONGITUDE, ref lSourceCentralLon);
      mToProj.GetAttributeValue(ProjAttr.CENTRAL_LONGITUDE, ref lDestCentralLon);
      double lPrimeX = 0.0, lPrimeY = 0.0;
      bool lFirstPoint = true;
      bool lFirstPos = true;
      bool lFirstNeg = true;
      // If no node can be projected at all, the bounds stay 0, 0, 0, 0.
      aLeft = aBottom = aRight = aTop = 0.0;

      // Loop over the mesh and check all of the coordinates
      double lLong = 0, lLongMinPos = 0, lLongMaxPos = 0, lLongMinNeg = 0, lLongMaxNeg = 0;
      for (int iRow = 0; iRow < mMeshHeight; iRow++) {
        for (int iCol = 0; iCol < mMeshWidth; iCol++) {
          // Get the projected coordinate
          if (!GetProjectedCoordinate(iCol, iRow, ref lPrimeX, ref lPrimeY)) {
            // If we can't get the projected coordinate perhaps because it is
            // invalid, try to grab the source coordinate and project it on the
            // fly
            double lSourceX = 0.0, lSourceY = 0.0;
            GetSourceCoordinate(iCol, iRow, ref lSourceX, ref lSourceY);
            lPrimeX = lSourceX;
            lPrimeY = lSourceY;

            // An invalid node is projected exactly from its source coordinate instead.
            if (!mFromProj.ProjectPoint(ref lPrimeX, ref lPrimeY, mToProj)) {
              // If we couldn't project from source to dest then see if we can find another
              // point we could use. If it's a valid wrap/not line we should be able to
              if (!((ProjSys.UNKNOWN == mFromProj.GetProjectionSystem()) || (ProjSys.UNKNOWN == mToProj.GetProjectionSystem()))) {
                int lRowDelt = 0, lColDelt = 0;

                // Only nodes in the first two or last two rows or columns get a step toward the
                // interior. An interior node that fails has no step and is skipped.
                if (iRow <= 1) {
                  lRowDelt = 1;
                } else if (iRow >= (mMeshHeight - 2)) {
                  lRowDelt = -1;
                }

                if (iCol <= 1) {
                  lColDelt = 1;
                } else if (iCol >= (mMeshWidth - 2)) {
                  lColDelt = -1;
                }

                int lNewRow = iRow + lRowDelt, lNewCol = iCol + lColDelt;

                bool lSuccess = false;
                if ((0 != lColDelt) || (0 != lRowDelt)) {
                  // Make sure we are in valid range of coordinates
                  if (MathUtils.IsValueInRange(lNewRow, 0, mMeshHeight - 1) &&
                      MathUtils.IsValueInRange(lNewCol, 0, mMeshWidth - 1)) {
                    double lNewSourceX = 0.0, lNewSourceY = 0.0;
                    GetSourceCoordinate(lNewCol, lNewRow, ref lNewSourceX, ref lNewSourceY);
                    double lXDelt = Math.Abs(lNewSourceX - lSourceX), lYDelt = Math.Abs(lNewSourceY - lSourceY);
                    // Offsets start at 1/10,000,000 of the neighbour distance and double on each
                    // try. Example: spacing 10 gives 0.000001 first. Y is negated because a step
                    // down a row lowers Y. After about 24 doublings the offset exceeds the full
                    // spacing, so the loop stops before 30 tries.
                    double lOffsetX = lXDelt * lColDelt / 10000000.0, lOffsetY = lYDelt * -lRowDelt / 10000000.0;

                    // Try offseting closer and closer until one works
                    for (long lNumTries = 0; !lSuccess && lNumTries < 30; lNumTries++) {
                      lPrimeX = lSourceX + lOffsetX;
                      lPrimeY = lSourceY + lOffsetY;

                      if (mFromProj.ProjectPoint(ref lPrimeX, ref lPrimeY, mToProj)) {
                        lSuccess = true;
                      } else {
                        lOffsetX *= 2.0;
                        lOffsetY *= 2.0;
                        if ((Math.Abs(lOffsetX) > lXDelt) || (Math.Abs(lOffsetY) > lYDelt)) {
                          break;		// Too far off...stop and move on
                        }
                      }
                    }
                  }
                }

                if (!lSuccess) {
                  // Skip value if we still have not succeeded
                  continue;
                }
              }
            }
          }

          // Account for an unbounded destination in this direction
          if (lFirstPoint) {
            // The bounds use the raw projected X, before the ±360 wrap below.
            aLeft = aRight = lPrimeX;
            aTop = aBottom = lPrimeY;
            lFirstPoint = false;
          } else {
            aLeft = (aLeft < lPrimeX) ? aLeft : lPrimeX;
            aRight = (aRight > lPrimeX) ? aRight : lPrimeX;
            aTop = (aTop > lPrimeY) ? aTop : lPrimeY;
            aBottom = (aBottom < lPrimeY) ? aBottom : lPrimeY;
          }

          // Account for potential wrap
          if (lIsGeographic) {
            // Only one 360 shift is applied, so values must lie within -540 to 540 to end up in
            // -180 to 180.
            if (lPrimeX < -180.0) {
              lPrimeX += 360.0;
            } else if (lPrimeX > 180.0) {
              lPrimeX -= 360.0;
            }

            // Positive and negative longitudes keep separate ranges, and 0 counts in both. These
            // ranges feed the antimeridian check at the end.
            if (lPrimeX >= 0.0) {
              if (lFirstPos) {
                lLongMinPos = lLongMaxPos = lPrimeX;
                lFirstPos = false;
              } else if (lPrimeX < lLongMinPos) {
                lLongMinPos = lPrimeX;
              } else if (lPrimeX > lLongMaxPos) {
                lLongMaxPos = lPrimeX;
              }
            }

            if (lPrimeX <= 0.0) {
              if (lFirstNeg) {
                lLongMinNeg = lLongMaxNeg = lPrimeX;
                lFirstNeg = false;
              } else if (lPrimeX < lLongMinNeg) {
                lLongMinNeg = lPrimeX;
              } else if (lPrimeX > lLongMaxNeg) {
                lLongMaxNeg = lPrimeX;
              }
            }
          }
        }
      }

      // Special case: if the flag is set (force full projection/true scale latitude),
      // then check for the truescale latitude
      if (mIsAlwaysDoFullProj && (ProjSys.PS == mFromProj.GetProjectionSystem())) {
        // A polar stereographic source can contain the pole, which the mesh nodes may miss. The
        // pole's sign follows the sign of the true scale latitude.
        double lScaleLat = 0;
        if (mFromProj.GetAttributeValue(ProjAttr.TRUE_SCALE_LATITUDE, ref lScaleLat)) {
          if (lScaleLat < 0) {
            lScaleLat = -90.0;
          } else {
            lScaleLat = 90.0;
          }
          double lPolarX = 0.0, lPolarY = lScaleLat;
          // The pole is converted to source coordinates and kept only if it lies inside
          // mSourceRect. It is then projected with full projection forced by the last argument.
          if (mFromProj.ProjectPointFromLatLon(ref lPolarX, ref lPolarY)) {
            if (mSourceRect.IsPointInRect(lPolarX, lPolarY) && ProjectPoint(ref lPolarX, ref lPolarY, false, true)) {
              aLeft = Math.Min(aLeft, lPolarX);
              aRight = Math.Max(aRight, lPolarX);
              aTop = Math.Max(aTop, lPolarY);
              aBottom = Math.Min(aBottom, lPolarY);

              // A pole touches every longitude, so a geographic destination is widened to the full
              // -180 to 180, converted into the destination unit.
              if (ProjSys.GEOGRAPHIC == mToProj.GetProjectionSystem()) {
                // Adding poles and prime meridians to map bounds
                double lLeft = -180.0, lRight = 180.0;
                ProjectionUtils.ConvertValue(ref lLeft, Unit.DEGREES, mToProj.GetUnit());
                ProjectionUtils.ConvertValue(ref lRight, Unit.DEGREES, mToProj.GetUnit());
                aLeft = Math.Min(aLeft, lLeft);
                aRight = Math.Max(aRight, lRight);
              }
            }
          }
        }
      }

      // See if we need to make some adjustments for geographic if the sign of the longitudes crosses zero
      if (mFromProj.GetUnit() == Unit.ARC_DEGREES && 
          mToProj.GetUnit() == Unit.ARC_DEGREES &&
          mFromProj.GetProjectionSystem() == mToProj.GetProjectionSystem() && 
          mFromProj.GetDatum() == mToProj.GetDatum() && 
          360.0 == mSourceRect.Width() && mSourceRect.Left == lSourceCentralLon - 180.0) {
        // Make sure we wrap on the destination central meridian
        aLeft = lDestCentralLon - 180.0;
        // This applies only to a source exactly 360 wide that starts at its central meridian minus
        // 180, tested with exact floating-point equality. Example: destination central meridian 30
        // gives -150 to 210.
        aRight = lDestCentralLon + 180.0;
      }

      // If these longitudes cross from negative to positive and we don't seem to have a full -180
      // to 180 spread (that would indicate truncation), make sure we cover the entire area, since
      // we may have missed a couple of values...
      if (mToProj.GetUnit() == Unit.ARC_DEGREES && 
          (aRight - aLeft) > 180.0 && 
          !lFirstPos && 
          !lFirstNeg && 
          lLongMaxPos > 175.0 && 
          lLongMinNeg < -175.0) {
        // Example: nodes at 178 and -178 give a span over 180 with both sides past 175, so the
        // bounds become the destination central meridian ±180.
        aLeft = lDestCentralLon - 180.0;
        aRight = lDestCentralLon + 180.0;
      }
    }

    /// <summary>
    /// This method projects a point from the source to dest projections.
    /// </summary>
    public bool ProjectPoint(ref double aX, ref double aY, bool aAllowOutOfBounds, bool aDoFullProjection = false) {
      // Unit-only conversion is checked before the rectangle test. It scales any point, inside the
      // rectangle or not, and always succeeds. Example: factor 2 turns (3, 4) into (6, 8).
      if (mIsUnitConvertOnly) {
        aX *= mConvertFactor;
        aY *= mConvertFactor;
        return true;
      }

      // Outside the rectangle there is nothing to interpolate. An exact projection is tried only
      // when aAllowOutOfBounds is set.
      if (!mSourceRect.IsPointInRect(aX, aY))
      {
        return aAllowOutOfBounds && ((mFromProj != null) && (mToProj != null) && mFromProj.ProjectPoint(ref aX, ref aY, mToProj));
      }

      // Determine which cell of the mesh we are located within
      double rcMeshFrame = (aX - mSourceRect.Left) * mInvHorizMeshSpacing;
      double rcMeshRow = (mSourceRect.Top - aY) * mInvVertMeshSpacing;
      // The cast truncates toward zero. Example: Left 0, spacing 10 and x 23 give column 2, and a
      // local fraction of 0.3 below.
      int nColLeft = (int)rcMeshFrame;
      int nColRight = nColLeft + 1;
      int nRowTop = (int)rcMeshRow;
      int nRowBottom = nRowTop + 1;
      bool bDoFullProjection = mIsAlwaysDoFullProj || aDoFullProjection;

      // We may fall slightly outside the bounds of the grid, which should just boil down to a reproject
      if (nColLeft < 0) {
        nColLeft = 0;
        nColRight = 1;
        bDoFullProjection = true;
      }

      if (nRowTop < 0) {
        nRowTop = 0;
        nRowBottom = 1;
        bDoFullProjection = true;
      }

      // This happens for a point exactly on the right edge. With 17 nodes over a width of 160, x
      // 160 gives column 16, so column 17 would be past the mesh.
      if (nColRight >= mMeshWidth) {
        nColRight = nColLeft;
        bDoFullProjection = true;
      }

      if (nRowBottom >= mMeshHeight) {
        nRowBottom = nRowTop;
        bDoFullProjection = true;
      }

      MeshNode spTL = GetMeshNode(nColLeft, nRowTop);
      MeshNode spTR = GetMeshNode(nColRight, nRowTop);
      MeshNode spBL = GetMeshNode(nColLeft, nRowBottom);
      MeshNode spBR = GetMeshNode(nColRight, nRowBottom);

      if ((null == spTL) || (null == spTR) || (null == spBL) || (null == spBR))
        exc.Assert(false);

      // Interpolation needs all four corners valid. Any invalid corner, or a forced full
      // projection, uses exact projection, which returns false when a projection is null, as after
      // Load.
      if (bDoFullProjection || !spTL.IsValid() || !spTR.IsValid() || !spBL.IsValid() || !spBR.IsValid())
      {
        // Couldn't reproject and wasn't a simple unit conversion. Just do the projection
        return ((null != mFromProj) && (null != mToProj) && mFromProj.ProjectPoint(ref aX, ref aY, mToProj));
      }

      // rcLocalX and rcLocalY are the point's fractions across and down the cell, starting from 0
      // at the top-left corner.
      double rcCell = mSourceRect.Left + nColLeft * mHorizMeshSpacing;
      double rcRow = mSourceRect.Top - nRowTop * mVertMeshSpacing;
      double rcLocalX = (aX - rcCell) * mInvHorizMeshSpacing;
      double rcLocalY = (rcRow - aY) * mInvVertMeshSpacing;

      double xTL = spTL.GetX(), yTL = spTL.GetY();
      double xTR = spTR.GetX(), yTR = spTR.GetY();
      double xBR = spBR.GetX(), yBR = spBR.GetY();
      double xBL = spBL.GetX(), yBL = spBL.GetY();

      // Do bi-linear interpolation...
      double xTop = xTL + rcLocalX * (xTR - xTL);
      // This builds four edge points: on the top and bottom edges at rcLocalX, and on the right
      // and left edges at rcLocalY. The result is where the left-to-right line crosses the
      // top-to-bottom line.
      double yTop = yTL + rcLocalX * (yTR - yTL);
      double xBottom = xTR + rcLocalY * (xBR - xTR);
      double yBottom = yTR + rcLocalY * (yBR - yTR);
      double xBottom2 = xBL + rcLocalX * (xBR - xBL);
      double yBottom2 = yBL + rcLocalX * (yBR - yBL);
      double xTop2 = xTL + rcLocalY * (xBL - xTL);
      double yTop2 = yTL + rcLocalY * (yBL - yTL);

      // Check for horizontal and vertical lines
      if (xBottom == xTop2) {
        // These branches catch a zero X difference that would otherwise make a slope below divide
        // by zero.
        aX = xBottom;
        aY = yTop2;
      } else if (xBottom2 == xTop) {
        aX = xBottom2;
        aY = yTop2 + rcLocalY * (yBottom - yTop2);
      } else {
        // Slope of each pair of non-horizontal lines is slightly different, so we need
        // to find the intersection of the interpolated lines.
        // Limit the number of decimals we need to deal with by translating the points
        double leftSlope = (yBottom - yTop2) / (xBottom - xTop2);
        double rightSlope = (yBottom2 - yTop) / (xBottom2 - xTop);

        if (leftSlope != rightSlope) {
          aX = (leftSlope * xTop2 - yTop2 - rightSlope * xTop + yTop) / (leftSlope - rightSlope);
        } else {
          aX = 0.0;
        }

        aY = leftSlope * (aX - xTop2) + yTop2;
      }

      return true;
    }

    /// <summary>
    /// This method loads this mesh from a file.
    /// @param aFilename The file to read
    /// return true on success, and false on failure to load
    /// </summary>
    public bool Load(string aFilename) {
      bool lSuccess = false;
      // Reset first so a reloaded mesh starts from defaults. The projections stay null because the
      // file does not hold them.
      Initialize();

      MemoryMappedFile lMapFile = new MemoryMappedFile();
      long lOffset = 0;
      if (lMapFile.OpenReadOnlyFile(aFilename, 0)) {

        try {
          // Read stored data
          lOffset += lMapFile.Read(lOffset, ref mSourceRect.Left);
          // The read order must match Save: Left, Right, Bottom, Top, width, height, unit flag,
          // factor, error, node coordinates, then validity words.
          lOffset += lMapFile.Read(lOffset, ref mSourceRect.Right);
          lOffset += lMapFile.Read(lOffset, ref mSourceRect.Bottom);
          lOffset += lMapFile.Read(lOffset, ref mSourceRect.Top);
          // mMeshWidth is still 0 here, so no spacing is set yet. SetMeshSize below computes
          // spacing from this rectangle, which is why the rectangle is read first.
          SetSourceMeshBounds(mSourceRect);

          // SetMeshSize makes every node invalid. Validity is restored from the bit fields after
          // the coordinates are read.
          lOffset += lMapFile.Read(lOffset, ref mMeshWidth);
          lOffset += lMapFile.Read(lOffset, ref mMeshHeight);
          SetMeshSize(mMeshWidth, mMeshHeight);		// Resize data members

          lOffset += lMapFile.Read(lOffset, ref mIsUnitConvertOnly);
          lOffset += lMapFile.Read(lOffset, ref mConvertFactor);
          lOffset += lMapFile.Read(lOffset, ref mMaxErrorM);

          double dX = 0.0, dY = 0.0;

          for (int row = 0; row < mMeshHeight; row++) {
            for (int col = 0; col < mMeshWidth; col++) {
              lOffset += lMapFile.Read(lOffset, ref dX);  // read x
              lOffset += lMapFile.Read(lOffset, ref dY);  // read y
              GetMeshNode(col, row).SetXY(dX, dY);
            }
          }

          //// Read validity bit fields
          int nDataFlag = (mMeshWidth + 15) >> 4;
          // There is one ushort per 16 columns per row, with bit j for column 16 * i + j. Example:
          // width 20 gives (20 + 15) >> 4 = 2 words per row, and the second word uses bits 0 to 3.
          for (int row = 0; row < mMeshHeight; row++) {
            for (int i = 0, col = 0; i < nDataFlag; i++) {
              ushort nFlags = 0;
              lOffset += lMapFile.Read(lOffset, ref nFlags);

              int nHex = nFlags;
              for (int j = 0; j < 16 && col < mMeshWidth; j++, col++) {
                MeshNode pNode = GetMeshNode(col, row);
                int nValue = 1 << j;
                bool bValid = ((nHex & nValue) != 0);
                pNode.SetValid(bValid);
              }
            }
          }

          // Calculate the directionality flag based on the contents of the mesh
          CalculateDirectionality();

          lSuccess = true;
        } catch
        {
        }

        lMapFile.Close();
      }

      // Any exception while reading returns false, and fields read before it keep their values.
      return lSuccess;
    }

    /// <summary>
    /// This method saves this mesh to a file.
    /// @param aFilename The path to save to
    /// returns true on success and false on failure
    /// </summary>
    public bool Save(string aFilename) {
      bool lSuccess = false;

      BufferedFile lFile = new BufferedFile();

      try {
        // Load reads this layout back in the same order. Neither projection nor the directionality
        // is written.
        if (lFile.Open(aFilename)) {
          lFile.Write(mSourceRect.Left);
          lFile.Write(mSourceRect.Right);
          lFile.Write(mSourceRect.Bottom);
          lFile.Write(mSourceRect.Top);

          lFile.Write(mMeshWidth);
          lFile.Write(mMeshHeight);
          lFile.Write(mIsUnitConvertOnly);
          lFile.Write(mConvertFactor);
          lFile.Write(mMaxErrorM);

          // Save the mesh points in row major ordering (as they have no validity bits)
          for (int nRow = 0; nRow < mMeshHeight; nRow++) {
            for (int nCol = 0; nCol < mMeshWidth; nCol++) {
              MeshNode pNode = GetMeshNode(nCol, nRow);
              double x = pNode.GetX(), y = pNode.GetY();
              lFile.Write(x);
              lFile.Write(y);
            }
          }

          // Save out the node validity flags
          for (int row = 0; row < mMeshHeight; row++) {
            // Unused high bits in the last word of each row stay 0.
            for (int col = 0; col < mMeshWidth;) {
              int nDwordValue = 0;
              for (int i = 0; i < 16 && col < mMeshWidth; i++, col++) {
                if (GetMeshNode(col, row).IsValid()) {
                  int nValue = 1 << i;
                  nDwordValue |= nValue;
                }
              }
              lFile.Write((ushort)nDwordValue);
            }
          }

          lSuccess = true;
        }
        lFile.Close();
      } catch {
      }
      return lSuccess;
    }

    /// <summary>
    /// This method gets the most appropriate projection mesh size for the input, source, and
    /// destination projections.
    /// @param aSourceProj The source projection
    /// @param aSourceRect The source rectangle to be covered by the mesh
    /// @param aWidth Is set to the mesh width to use
    /// @param aHeight Is set to the mesh height to use
    /// @param aDestProj The destination projection
    /// </summary>
    public static void GetProjectionMeshSize(
        Projection aSourceProj,
        Rectangle2Dd aSourceRect,
        ref short aWidth,
        ref short aHeight,
        Projection aDestProj) {
      // Candidate node counts, smallest first. nNumOptions limits how many of them may be chosen.
      short[] wid_opts = { 16, 32, 64, 128, 256, 512, 1024 };

      // Track the number of options we have
      int nNumOptions = wid_opts.Length;

      // Determine the best resolution for best fit in this case
      if (aSourceRect.IsEmpty()) {
        // This is below SetMeshSize's minimum of 3, which raises it when the size is applied.
        aWidth = aHeight = 2;
        return;
      } else if (ProjSys.UNKNOWN == aSourceProj.GetProjectionSystem()) {
        // We need to make up some reasonable defaults...
        aWidth = wid_opts[0];
        aHeight = wid_opts[0];

        return;
      }

      if (aDestProj != null && aDestProj.Equals(aSourceProj)) {
        // Hypotheses: if users are trying to transform two identical projection, no matter source or destination
        // projection are adjusted, they are still going to use the same projection
        aWidth = wid_opts[0];
        aHeight = wid_opts[0];
        return;
      }

      if (aDestProj != null) {
        Projection lAdjustedDest = aDestProj.Clone();
        lAdjustedDest.SetDatum(aSourceProj.GetDatum());
        lAdjustedDest.SetUnit(aSourceProj.GetUnit());

        // Hypotheses: if users are using the same material (projection and datum) but just changing the units of a given one,
        // only a single mesh will be enough
        if (lAdjustedDest.Equals(aSourceProj)) {
          // (7 + 1) / 2 = 4 options, so at most 128 nodes.
          nNumOptions = (nNumOptions + 1) / 2;
        }

        HashSet<ProjSys> lCylinderSet = new HashSet<ProjSys>();
        lCylinderSet.Add(ProjSys.GEOGRAPHIC);
        lCylinderSet.Add(ProjSys.MERCATOR);
        lCylinderSet.Add(ProjSys.TRANSMERCATOR);

        HashSet<Datum> lSameEllipsoidDatumSet = new HashSet<Datum>();
        lSameEllipsoidDatumSet.Add(Datum.WGS84);
        lSameEllipsoidDatumSet.Add(Datum.WGS72);
        lSameEllipsoidDatumSet.Add(Datum.NAD83);

        ProjSys lSourceProjectionSys = aSourceProj.GetProjectionSystem();
        Datum lSourceDatumSys = aSourceProj.GetDatum();

        ProjSys lDestProjectionSys = aDestProj.GetProjectionSystem();
        Datum lDestDatumSys = aDestProj.GetDatum();

        // Hypotheses: when users are using different cylindrical projections but sharing the same datum, we can
        // save the use of memory only using the source projection and adopting the same mesh size for destination
        if (lCylinderSet.Contains(lDestProjectionSys) && lCylinderSet.Contains(lSourceProjectionSys)) {
          if (lSameEllipsoidDatumSet.Contains(lDestDatumSys) && lSameEllipsoidDatumSet.Contains(lSourceDatumSys)) {
            // Only the first option, 16 nodes, remains before the aspect adjustment.
            nNumOptions = Math.Min(nNumOptions, 1);
          }
        }
      }
      Rectangle2Dd degreeBounds = CoordinateTransforms.GetLatLonBounds(aSourceRect, aSourceProj, 16, 16, aSourceProj, true);

      if (degreeBounds.IsEmpty()) {
        // Fallback when no latitude/longitude bounds can be derived.
        aWidth = aHeight = 128;
        return;
      }

      // Units degrees as a reference
      double lSourceWidth = degreeBounds.Width(), lSourceHeight = degreeBounds.Height();

      for (int iHeights = 0; iHeights < nNumOptions; iHeights++) {
        // This picks the smallest count giving at most 1/16 degree per step. If none qualifies,
        // the largest allowed count remains. Example: 10 degrees wide gives 256, since 10/128 is
        // about 0.078.
        aWidth = wid_opts[iHeights];
        if (lSourceWidth / wid_opts[iHeights] <= 0.0625) {
          break;
        }
      }

      for (int iWids = 0; iWids < nNumOptions; iWids++) {
        aHeight = wid_opts[iWids];
        if (lSourceHeight / wid_opts[iWids] <= 0.0625) {
          break;
        }
      }

      // OK, now make usre we can't have too narrow of a mesh for less than 1/4 longer at the most
      double lSourceMapWidth = aSourceRect.Width(), lSourceMapHeight = aSourceRect.Height();
      // If one side has at least four times the nodes of the other, the smaller side is raised to
      // follow the source map aspect ratio, capped at 1024. Example: width 16, height 256 and
      // aspect 0.5 give width 128.
      if (aHeight >= (aWidth * 4)) {
        double lAspectRatio = lSourceMapWidth / lSourceMapHeight;
        short lNewWidth = (short)(aHeight * lAspectRatio);
        aWidth = Math.Max(lNewWidth, aWidth);
        aWidth = Math.Min(aWidth, (short)1024);
      } else if (aWidth >= (aHeight * 4)) {
        double lAspectRatio = lSourceMapHeight / lSourceMapWidth;
        short lNewHeight = (short)(aWidth * lAspectRatio);
        aHeight = Math.Max(lNewHeight, aHeight);
        aHeight = Math.Min(aHeight, (short)1024);
      }
    }

    /// <summary>
    /// Helper method to initialize everything to default
    /// </summary>
    protected void Initialize() {
      mIsAlwaysDoFullProj = false;
      mIsUnitConvertOnly = false;
      mConvertFactor = 0.0;
      mDirectionalityX = 0;
      mDirectionalityY = 0;
      mSourceRect = default(Rectangle2Dd);
      mHorizMeshSpacing = 0.0;
      mVertMeshSpacing = 0.0;
      mInvHorizMeshSpacing = 0.0;
      mInvVertMeshSpacing = 0.0;
      mMeshWidth = 0;
      mMeshHeight = 0;
      mMaxErrorM = 0.0;
      mNodes = null;
      mFromProj = null;
      mToProj = null;
    }

    /// <summary>
    /// This method calculates the projection directionality of this mesh.
    /// </summary>
    protected void CalculateDirectionality() {
      // Any invalid node leaves both directions at 0.
      mDirectionalityX = 0;
      mDirectionalityY = 0;

      // Calculate the directionality in X and Y since this is commonly the
      // case and we can take some shortcuts in the projection

      // First check Y since it is most likely to be non-zero
      bool bFirstValue = true;
      // Each Y is compared with the first node of its row. The first difference found anywhere
      // fixes the direction for all rows. A later opposite difference clears both flags, giving 0.
      // If no Y ever differs, Y is reported as 1.
      bool bIsIncreasing = true;
      bool bIsDecreasing = true;

      for (int row = 0; row < mMeshHeight && (bIsIncreasing || bIsDecreasing); row++) {
        MeshNode row_firstNode = GetMeshNode(0, row);
        for (int col = 0; col < mMeshWidth; col++) {
          MeshNode node = GetMeshNode(col, row);
          exc.Assert(node != null);

          // if any of the nodes are invalid then we
          // can't use this shortcut
          if (!node.IsValid()) {
            mDirectionalityX = 0;
            mDirectionalityY = 0;
            return;
          }

          if (node.GetY() != row_firstNode.GetY()) {
            if (bFirstValue) {
              bFirstValue = false;
              if (node.GetY() > row_firstNode.GetY()) {
                bIsIncreasing = true;
                bIsDecreasing = false;
              } else {
                bIsDecreasing = true;
                bIsIncreasing = false;
              }
            } else {
              if (node.GetY() > row_firstNode.GetY()) {
                if (!bIsDecreasing) {
                  continue;
                }
                bIsDecreasing = false;
                break;
              } else {
                if (bIsIncreasing) {
                  bIsIncreasing = false;
                  break;
                }
              }
            }
          }
        }
      }

      if (bIsIncreasing) {
        mDirectionalityY = 1;
      } else if (bIsDecreasing) {
        mDirectionalityY = -1;
      } else {
        mDirectionalityY = 0;
      }

      bFirstValue = true;
      bIsIncreasing = true;
      bIsDecreasing = true;

      // The same test applied to X, down each column against that column's first node.
      for (int col = 0; col < mMeshWidth; col++) {
        MeshNode node_firstNode = GetMeshNode(col, 0);
        for (int row = 0; row < mMeshHeight; row++) {
          MeshNode node = GetMeshNode(col, row);
          exc.Assert(node != null);

          // if any of the nodes are invalid then we can't use this shortcut
          if (!node.IsValid()) {
            mDirectionalityX = 0;
            mDirectionalityY = 0;
            return;
          }

          if (node.GetX() != node_firstNode.GetX()) {
            if (bFirstValue) {
              bFirstValue = false;
              if (node.GetX() > node_firstNode.GetX()) {
                bIsIncreasing = true;
                bIsDecreasing = false;
              } else {
                bIsDecreasing = true;
                bIsIncreasing = false;
              }
            } else {
              if (node.GetX() > node_firstNode.GetX()) {
                if (!bIsDecreasing) {
                  continue;
                }
                bIsDecreasing = false;
                break;
              } else {
                if (bIsIncreasing) {
                  bIsIncreasing = false;
                  break;
                }
              }
            }
          }
        }
      }

      if (bIsIncreasing) {
        mDirectionalityX = 1;
      } else if (bIsDecreasing) {
        mDirectionalityX = -1;
      } else {
        mDirectionalityX = 0;
      }
    }

    /// <summary>
    /// This method estimates the maximum mesh error in meters by doing a quick projection on the points
    /// between mesh between mesh coordinates.
    /// </summary>
    protected double EstimateMeshError() {
      // Estimate error by checking error at points between mesh points
      double xMax = 0.0;
      double x = 0.0, y = 0.0;
      double xMesh = 0.0, yMesh = 0.0;
      double iHeight = mMeshHeight, iWidth = mMeshWidth;

      // Samples are taken at 1.5, 3.5, and so on in node units, which are the centres of every
      // other cell. Samples past the last node lie outside mSourceRect and are skipped by
      // ProjectPoint.
      for (double iRow = 1.5; iRow < iHeight; iRow += 2.0) {
        double row = mSourceRect.Top - iRow * mVertMeshSpacing;

        for (double iCol = 1.5; iCol < iWidth; iCol += 2.0) {
          x = xMesh = mSourceRect.Left + iCol * mHorizMeshSpacing;
          y = yMesh = row;

          // Project the coordinate directly
          if (mFromProj.ProjectPoint(ref x, ref y, mToProj)) {
            // A point that fails either projection is left out of the estimate. If none succeed,
            // the error is 0.
            if (ProjectPoint(ref xMesh, ref yMesh, false)) {
              // Calculate the distance in dest coordinates
              double xDelt = xMesh - x;
              double yDelt = yMesh - y;
              // Squared distances are compared, with a single square root at the end.
              double xSquared = xDelt * xDelt + yDelt * yDelt;

              if (xSquared > xMax) {
                xMax = xSquared;
              }
            }
          }
        }
      }

      // Convert the error from projection units to meters
      xMax = Math.Sqrt(xMax);

      // Angular destination units have no meter factor, so the error goes through degrees.
      // Example: 0.00001 degrees gives about 1.11 m, which is above the 0.5 m limit.
      if (0 != ProjectionUtils.GetUnitConversionFactor(mToProj.GetUnit(), Unit.METERS)) {
        ProjectionUtils.ConvertValue(ref xMax, mToProj.GetUnit(), Unit.METERS);
      } else {
        ProjectionUtils.ConvertValue(ref xMax, mToProj.GetUnit(), Unit.ARC_DEGREES);
        xMax *= CoordinateTransforms.DegreesToMeters;	// Meters per degree at the equator
      }

      return xMax;
    }

    /// <summary>
    /// This method returns the node at the specified coordinates.
    /// </summary>
    protected MeshNode GetMeshNode(int aCol, int aRow) {
      return mNodes[(aRow) * mMeshWidth + (aCol)];
    }

    /// <summary>
    /// This method sets the projection mesh point at the specified coordinates.
    /// </summary>
    protected void SetMeshPoint(int aCol, int aRow, double aProjectedX, double aProjectedY) {
      exc.Assert(aCol < mMeshWidth);
      exc.Assert(aRow < mMeshHeight);

      // Marks the node valid. Nodes never set here stay invalid at (0, 0).
      MeshNode pNode = mNodes[aRow * mMeshWidth + aCol];
      pNode.SetXY(aProjectedX, aProjectedY);
      pNode.SetValid(true);
    }

    /// <summary>
    /// This method examines the validity of the nodes and returns whether all of them are valid.
    /// </summary>
    protected bool ValidateNodes() {
      MeshNode row_segNode1 = null, row_segNode2 = null;
      MeshNode col_segNode1 = null, col_segNode2 = null;
      MeshNode node = null;
      bool bIsValid = true;

      // For each valid node, the X steps to its left and right neighbours and the Y steps to the
      // nodes above and below must not change sign. A sign change means the grid folds. Example:
      // Ys 30, 20, 25 give -5 times 10 = -50, so that node becomes invalid.
      for (int row = 0; row < mMeshHeight; row++) {
        for (int col = 0; col < mMeshWidth; col++) {
          node = GetMeshNode(col, row);

          if (!node.IsValid()) {
            continue;
          } else {
            // On an edge, the node stands in for its missing neighbour. That step becomes 0 and
            // its product 0, which passes. This needs at least two rows and columns, and
            // SetMeshSize guarantees three.
            if (row == 0) {
              row_segNode1 = node;
              col_segNode1 = GetMeshNode(col, row + 1);
            } else if ((mMeshHeight - 1) == row) {
              row_segNode1 = GetMeshNode(col, row - 1);
              col_segNode1 = node;
            } else {
              row_segNode1 = GetMeshNode(col, row - 1);
              col_segNode1 = GetMeshNode(col, row + 1);
            }

            if (col == 0) {
              row_segNode2 = node;
              col_segNode2 = GetMeshNode(col + 1, row);
            } else if ((mMeshWidth - 1) == col) {
              row_segNode2 = GetMeshNode(col - 1, row);
              col_segNode2 = node;
            } else {
              row_segNode2 = GetMeshNode(col - 1, row);
              col_segNode2 = GetMeshNode(col + 1, row);
            }

            // Make sure all the deltas don't change sign, if they do then the directions are not
            // the same, so the coordinates are not sorted in z-order...
            double xDeltL = node.GetX() - row_segNode2.GetX();
            double xDeltR = col_segNode2.GetX() - node.GetX();
            double xDel_;
            double yDeltT = node.GetY() - col_segNode1.GetY();
            double yDeltB = row_segNode1.GetY() - node.GetY();
            double yDel_;
            xDel_ = xDeltL * xDeltR;
            yDel_ = yDeltT * yDeltB;

            if (xDel_ < 0.0 || yDel_ < 0.0) {
              node.SetValid(false);
              bIsValid = false;
            } else {
              node.SetValid(true);
            }
          }
        }
      }

      return bIsValid;
    }

    /// <summary>
    /// Fills rows mRowStart through mRowStop - 1 with projected source coordinates. A node whose
    /// projection fails is left as it was. mCancel is read before each row.
    /// </summary>
    protected static void CalcProjMeshThreadFunc(ThreadInfo aThreadInfo) {
      exc.Assert(aThreadInfo.mDestProj != null);
      exc.Assert(aThreadInfo.mSourceProj != null);

      double x = 0.0, y = 0.0;

      for (int row = aThreadInfo.mRowStart; row < aThreadInfo.mRowStop; row++) {
        if (aThreadInfo.mCancel) {
          return;
        }
        for (int col = 0; col < aThreadInfo.mProjMesh.GetMeshWidth(); col++) {
          aThreadInfo.mProjMesh.GetSourceCoordinate(col, row, ref x, ref y);
          if (aThreadInfo.mSourceProj.ProjectPoint(ref x, ref y, aThreadInfo.mDestProj)) {
            aThreadInfo.mProjMesh.SetMeshPoint(col, row, x, y);
          }
        }
      }
    }
  }
}

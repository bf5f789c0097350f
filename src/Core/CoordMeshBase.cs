using System;

namespace WelvaZo.Core
{
	/// <summary>
	/// Abstract class providing general capabilities needed by all mesh based coordinate system conversions.
	/// A general bivariate interpolation scheme is used for conversion from source to destination coordinates,
	/// because there isn't an analytic solution to many of these problems.  This is typically done via
	/// conversion at each node in a mesh of coordinate values between the projection bounds in the source space.
	/// The goal is to accomplish the projection using a reasonable number of conversions (e.g. far fewer
	/// conversions than are pixels on the screen for a map), so bivariate interpolation is required.
	/// Bi-cubic interpolation could be used with a 4x4 matrix of nodes around a point, but this would require
	/// 16 transformations to be computed for each conversion.  Thus, bi-linear interpolation
	/// which requires 4 transformations is used instead, with a 2x2
	/// matrix of nodes around the specified location.
	/// </summary>
	public abstract class CoordMeshBase
	{
		/// <summary>
		/// Convert a single point from the source coordinate space to the projected coordinate space.
		/// Returns true if the conversion succeeds (point isn't off coordinate system based on conversion).
		/// Derived classes implement this to provide the actual coordinate system projection.
		/// </summary>
		protected abstract bool ConvertPoint(ref double aX, ref double aY);

		/// <summary>
		/// Construct a Coordinate Mesh object.  Must call SetMeshSize(), SetSourceMeshBounds() and CalculateMesh()
		/// before it will be ready to perform actual coordinate conversions after construction of the object.
		/// </summary>
		public CoordMeshBase()
		{
			// The object cannot convert anything until SetMeshSize, SetSourceMeshBounds and
			// CalculateMesh have run. The grid and mask start unallocated.
			mIsValid = false;
			mMeshSpacingX = 0;
			mMeshSpacingY = 0;
			mMeshHeight = 0;
			mMeshWidth = 0;
			mNodeGrid = new SmartGrid<Point2Dd>();
			mNodeValidMask = new SmartBitMask();
			mSourceBounds = new Rectangle2Dd();
		}

		/// <summary>
		/// Convert all nodes of the mesh from the source coordinate space to the destination coordinate
		/// using the overridden ConvertPoint() method.  Once CalculateMesh() has been performed the object
		/// will be ready to perform conversions.  The mesh size and source bounds must be set prior to making
		/// this call.
		/// </summary>
		public void CalculateMesh()
		{
			// make sure we haven't already been initialized and that the mesh has been
			// allocated (a mesh can't be calculated otherwise so something is wrong)
			exc.Assert(!mIsValid);
			// SetMeshSize must come first, because it is what allocates both the grid and the
			// mask.
			exc.Assert(mNodeValidMask.IsAllocated());
			exc.Assert(mNodeGrid.IsAllocated());

			// go through each node in the mesh
			double X = 0, Y = 0;
			for (int row = 0; row < mMeshHeight; row++)
			{
				for (int col = 0; col < mMeshWidth; col++)
				{
					// get the source coordinates for the mesh location
					GetSourceCoordinate(col, row, ref X, ref Y);

					// convert the point and if the conversion is successful save the result
					if (ConvertPoint(ref X, ref Y))
					{
						// Nodes whose conversion fails are never written, so their mask bits stay
						// clear. Their grid values are left as whatever the grid held.
						SetMeshPoint(col, row, X, Y);
					}
				}
			}

			// validate the nodes in the grid and discard the mask if all of them are valid
			// because then it isn't needed to perform conversions
			if (ValidateNodes())
			{
				// This needs to happen after the mesh loop and validation, since IsNodeValid
				// treats a freed mask as all nodes valid. SetNodeValid asserts on an allocated
				// mask, so no node can be marked after this point.
				mNodeValidMask.Free();
			}

			// the mesh is now ready to do conversions
			mIsValid = true;
		}

		/// <summary>
		/// Return the height of the mesh in nodes (which correspond to pixels)
		/// height in this case is the number of pixels along the y axis, the
		/// number of rows in the mesh
		/// </summary>
		public int GetMeshHeight()
		{
			return mMeshHeight;
		}

		/// <summary>
		/// Return the width of the mesh in nodes (which correspond to pixels)
		/// width in this case is the number of pixels along the x axis, the
		/// number of columns in the mesh
		/// </summary>
		public int GetMeshWidth()
		{
			return mMeshWidth;
		}

		/// <summary>
		/// Returns the bounds of the converted dataset, which is its bounding box in
		/// the destination coordinate space.  Will do a conversion of the entire mesh
		/// to determine the bounds, so can be time consuming.
		/// If the destination coordinate system is longitude and latitude, the order
		/// of the coordinates is left, bottom, right, top
		/// </summary>
		public void GetProjectedBoundingRect(ref double aLeft, ref double aBottom, ref double aRight, ref double aTop)
		{
			double X = 0, Y = 0;
			bool isFirst = true;

			// initialize the bounding box to zero in case the process somehow fails
			// and doesn't go into the following loops
			aLeft = 0;
			aRight = 0;
			aBottom = 0;
			aTop = 0;

			// go through each mesh location
			for (int row = 0; row < mMeshHeight; row++)
			{
				for (int col = 0; col < mMeshWidth; col++)
				{
					// if we have access to the already projected mesh coordinates then
					// just use it, as they should be "close enough" for this purpose
					// if it isn't available then we will have to get the source
					// coordinate and actually convert it
					if (!GetProjectedCoordinate(col, row, ref X, ref Y))
					{
						GetSourceCoordinate(col, row, ref X, ref Y);
						// A point whose conversion fails is left out of the bounds.
						if (!ConvertPoint(ref X, ref Y))
						{
							continue;
						}
					}
			
					// for the first mesh point found simply set all of the bounds
					// based on its location, as it is the only one they are based on
					if (isFirst)
					{
						aLeft = X;
						aRight = X;
						aTop = Y;
						aBottom = Y;
						isFirst = false;
					}
					else
					{
						// update the bounds based on another coordinate
						aLeft = Math.Min(X, aLeft);
						aRight = Math.Max(X, aRight);
						aBottom = Math.Min(Y, aBottom);
						aTop = Math.Max(Y, aTop);
					}
				}
			}
		}

		/// <summary>
		/// Returns the bounds of the converted dataset, which is its bounding box in
		/// the destination coordinate space.  Will do a conversion of the entire mesh
		/// to determine the bounds, so can be time consuming.
		/// If the destination coordinate system is longitude and latitude, the order
		/// of the coordinates is left, bottom, right, top
		/// </summary>
		public Rectangle2Dd GetProjectedBoundingRect()
		{
			// get the bounds and create and return a Rectangle object from them
			double l = 0, r = 0, b = 0, t = 0;
			GetProjectedBoundingRect(ref l, ref b, ref r, ref t);
			return new Rectangle2Dd(l, b, r, t);
		}

		/// <summary>
		/// Get the converted X,Y projected coordinate for the specified column & row of the mesh
		/// in aX and aY, and return true if the node is valid (won't have to do conversion).
		/// If the node isn't valid then the method will return false and a conversion from the
		/// source coordinate space is needed instead.
		/// </summary>
		public bool GetProjectedCoordinate(int aCol, int aRow, ref double aX, ref double aY)
		{
			// The stored value is read even for invalid nodes. Callers must check the result and
			// not use aX and aY when it is false.
			mNodeGrid.GetVal(aRow, aCol).GetXY(ref aX, ref aY);
			return IsNodeValid(aCol, aRow);
		}

		/// <summary>
		/// Returns the bounds in the source coordinate space that will be used for the coordinate conversion
		/// If the source coordinate system is longitude and latitude, the order
		/// of the coordinates is left, bottom, right, top
		/// </summary>
		public Rectangle2Dd GetSourceBounds()
		{
			return mSourceBounds;
		}

		/// <summary>
		/// Get the source coordinate for the specified mesh location specified by its column index aCol
		/// and row index aRow.  The resulting X and Y coordinate are returned in aX and aY
		/// </summary>
		public void GetSourceCoordinate(int aCol, int aRow, ref double aX, ref double aY)
		{
			// Column 0 lies on the Left edge and row 0 on the Top edge. Rows step downward by
			// mMeshSpacingY, so the last row lands on Bottom.
			aX = mSourceBounds.Left + (aCol * mMeshSpacingX);
			aY = mSourceBounds.Top - (aRow * mMeshSpacingY);
		}

		/// <summary>
		/// Project the point specified by the supplied X and Y coordinates from the source coordinate system
		/// to the destination coordinate system using mesh based transformation.  If the supplied coordinate
		/// for aX and aY is outside of the source bounds then we go with the result of a regular pointwise
		/// conversion since actually interpolating a meshed conversion would require a different mesh to be
		/// setup outside of the source bounds.
		/// </summary>
		/// <param name="aX">X coordinate to convert</param>
		/// <param name="aY">Y coordinate to convert</param>
		/// <param name="aAllowOutOfBounds">if true the full computation is allowed for the point, which may be outside the defined bounds</param>
		/// <param name="aDoFullConversion">if true then do a full conversion vs. using the mesh for interpolation</param>
		/// <returns>true if the point was transformed and false otherwise</returns>
		public bool ProjectPoint(ref double aX, ref double aY, bool aAllowOutOfBounds = true, bool aDoFullConversion = false)
		{
			// if the point is outside of the source defined bounds then just return the result
			// of using ConvertPoint() on it, which will do a direct conversion
			if (!mSourceBounds.IsPointInRect(aX, aY))
			{
				// Points outside the bounds never use the mesh, because there are no nodes beyond
				// the edges to interpolate between.
				if (!aAllowOutOfBounds)
				{
					return false;
				}
				return ConvertPoint(ref aX, ref aY);
			}
			
			// determine row and column indexes for the 2x2 matrix of nodes we will use
			// based on the position of this point in the mesh along the x and y axes, found by dividing
			// the offset from the top left corner by the grid spacing of the mesh in the x and y directions
			double interpCol = 0 == mMeshSpacingX ? 0 : (aX - mSourceBounds.Left) / mMeshSpacingX;
			double interpRow = 0 == mMeshSpacingY ? 0 : (mSourceBounds.Top - aY) / mMeshSpacingY;
			// The int cast truncates toward zero. Together with the checks below, this gives the
			// top-left node of the cell holding the point.
			int row1Val = (int)interpRow;
			int row2Val = row1Val + 1;
			int col1Val = (int)interpCol;
			int col2Val = col1Val + 1;

			// make sure the corners are good for the mesh interpolation and if not
			// then we have to go the long path of doing a full conversion
			if (col1Val < 0) { col1Val = 0; col2Val = 1; aDoFullConversion = true; }
			if (row1Val < 0) { row1Val = 0; row2Val = 1; aDoFullConversion = true; }
			// On the right or bottom edge the second index is clamped to the first. This keeps the
			// node lookups inside the grid, and the point then gets a full conversion rather than
			// an interpolated one.
			if (col2Val >= mMeshWidth) { col2Val = col1Val; aDoFullConversion = true; }
			if (row2Val >= mMeshHeight) { row2Val = row1Val; aDoFullConversion = true; }

			// get the 4 mesh nodes that will be used to create the 2x2 matrix of
			// locations that bilinear interpolation will be performed with -
			// determine whether or not each is valid
			bool valid_row1_col1 = false;
			Point2Dd row1_col1_val = GetMeshNode(col1Val, row1Val, ref valid_row1_col1);
			bool valid_row1_col2 = false;
			Point2Dd row1_col2_val = GetMeshNode(col2Val, row1Val, ref valid_row1_col2);
			bool valid_row2_col1 = false;
			Point2Dd row2_col1_val = GetMeshNode(col1Val, row2Val, ref valid_row2_col1);
			bool valid_row2_col2 = false;
			Point2Dd row2_col2_val = GetMeshNode(col2Val, row2Val, ref valid_row2_col2);

			// if the conversion should be forced at this position or if any of the
			// four nodes is invalid then do a full conversion
			if (aDoFullConversion || !valid_row1_col1 || !valid_row1_col2 || !valid_row2_col1 || !valid_row2_col2)
			{
				// convert the point normally - results will be returned via the reference parameters
				return ConvertPoint(ref aX, ref aY);
			}

			// compute the source coordinate of the mesh node at which
			// the point falls, defined as (col1Val, row1Val)
			double sourceX = mSourceBounds.Left + col1Val * mMeshSpacingX;
			double sourceY = mSourceBounds.Top - row1Val * mMeshSpacingY;

			// compute the relative position of the point within the mesh cell
			// to use for bilinear interpolation between the converted nodes
			double bilineX = (aX - sourceX) / mMeshSpacingX;
			// Row 0 is the top edge and Y falls as the row grows, so the vertical fraction is
			// flipped; a point on row1Val's line gives 1 and a point one spacing lower gives 0.
			// BilinearlyInterpolate is handed the corners in the order row1/col1, row1/col2,
			// row2/col2, row2/col1 to match this.
			double bilineY = 1 - (sourceY - aY) / mMeshSpacingY;

			// return the results after performing the mesh conversion
			aX = RenderUtils.BilinearlyInterpolate(bilineX, bilineY,
				row1_col1_val.X, row1_col2_val.X, row2_col2_val.X, row2_col1_val.X);
			aY = RenderUtils.BilinearlyInterpolate(bilineX, bilineY,
				row1_col1_val.Y, row1_col2_val.Y, row2_col2_val.Y, row2_col1_val.Y);

			// return the conversion was successful
			return true;
		}

		/// <summary>
		/// Returns true if CalculateMesh() has already been called and the object is valid
		/// </summary>
		public bool IsValid()
		{
			return mIsValid;
		}

		/// <summary>
		/// Configure the width and height of the conversion mesh - generally this will be in pixels
		/// and cause the mesh to match the dimensions of the source grid, although that isn't required.
		/// Pretty much all other methods won't even work prior to setting the desired size of the mesh,
		/// so this one must already be called before others are (don't call it more then once).
		/// </summary>
		public void SetMeshSize(int aWidth, int aHeight)
		{
			mMeshWidth = aWidth;
			mMeshHeight = aHeight;

			// make sure the mesh is large enough
			if (mMeshWidth < 3) { mMeshWidth = 3; }
			if (mMeshHeight < 3) { mMeshHeight = 3; }

			// allocate the grids of locations covering the source bounds to be converted from
			// one coordinate system to another
			mNodeGrid.Free();
			mNodeGrid.Allocate(mMeshHeight, mMeshWidth);

			// calculate the spacing that the mesh nodes wil use along the x and y axes
			mMeshSpacingX = mSourceBounds.Width() / (mMeshWidth - 1);
			mMeshSpacingY = mSourceBounds.Height() / (mMeshHeight - 1);

			// reset the mask that records which mesh nodes are valid
			mNodeValidMask.Allocate(mMeshHeight, mMeshWidth);
		}

		/// <summary>
		/// Configure the bounds in the source coordinate space that will be queried as part of
		/// the mesh.  This must be called before CalculateMesh().  If the mesh size has already
		/// been set, the mesh spacing is updated to cover the new bounds.
		/// If the source coordinate system is longitude and latitude, the order
		/// of the coordinates is left, bottom, right, top
		/// </summary>
		public void SetSourceMeshBounds(double aLeft, double aBottom, double aRight, double aTop)
		{
			mSourceBounds.SetPoints(aLeft, aBottom, aRight, aTop);

			// if the mesh size has already been set then set up the mesh spacing so that 
			// the mesh coordinates cover the entire set of source coordinates
			if (0 != mMeshWidth)
			{
				mMeshSpacingX = mSourceBounds.Width() / (mMeshWidth - 1);
			}
			if (0 != mMeshHeight)
			{
				mMeshSpacingY = mSourceBounds.Height() / (mMeshHeight - 1);
			}
		}

		/// <summary>
		/// Configure the bounds in the source coordinate space that will be queried as part of
		/// the mesh.  This must be called before CalculateMesh().  If the mesh size has already
		/// been set, the mesh spacing is updated to cover the new bounds.
		/// If the source coordinate system is longitude and latitude, the order
		/// of the coordinates is left, bottom, right, top
		/// </summary>
		public void SetSourceMeshBounds(Rectangle2Dd aBounds)
		{
			SetSourceMeshBounds(aBounds.Left, aBounds.Bottom, aBounds.Right, aBounds.Top);
		}

		/// <summary>
		/// Gets the converted coordinate at the specified column and row of the mesh, if it is valid.
		/// Returns point with X & Y = 0 if the mesh node wasn't valid, and you should instead use
		/// ConvertPoint() to transform the original coordinate.  This returns the result if aValid
		/// is true when it returns.
		/// </summary>
		protected Point2Dd GetMeshNode(int aCol, int aRow, ref bool aValid)
		{
			// test if the mesh node at the specified position is valid (successfully converted)
			if (IsNodeValid(aCol, aRow))
			{
				aValid = true;

				// the node is valid so we can just return its converted coordinate value
				return mNodeGrid.GetVal(aRow, aCol);
			}

			// the node at the specified mesh location isn't valid so the caller will have to
			// use ConvertPoint() to perform the conversion for them
			aValid = false;
			// The zero point is only a placeholder. Callers must check aValid before using it.
			return new Point2Dd(0, 0);
		}

		/// <summary>
		/// Returns true if the mesh node at the specified location is valid already, which
		/// means it doesn't need to be converted before being used
		/// </summary>
		protected bool IsNodeValid(int aCol, int aRow)
		{
			// Once CalculateMesh frees the mask because every node passed, an unallocated mask
			// means every node is valid. Before Allocate is called this also reports true for
			// every node.
			return !mNodeValidMask.IsAllocated() || mNodeValidMask.IsMaskBitSet(aRow, aCol);
		}

		/// <summary>
		/// Save the result of converting a point in the source coordinate space to the
		/// coordinate space defined by the current transform
		/// </summary>
		protected void SetMeshPoint(int aCol, int aRow, double aProjectedX, double aProjectedY)
		{
			// save the location of the converted node
			mNodeGrid.SetVal(aRow, aCol, new Point2Dd(aProjectedX, aProjectedY));

			// they are valid because SetMeshPoint() is called on nodes after
			// they are successfully transformed from the source coordinate space
			SetNodeValid(aCol, aRow, true);
		}

		/// <summary>
		/// Set whether or not the mesh node at the specified position is valid
		/// </summary>
		protected void SetNodeValid(int aCol, int aRow, bool aValid)
		{
			// Writing a mask bit needs the mask from SetMeshSize. After CalculateMesh frees it,
			// this assert fails.
			exc.Assert(mNodeValidMask.IsAllocated());
			mNodeValidMask.SetMaskBit(aRow, aCol, aValid);
		}

		/// <summary>
		/// Marks outlier nodes as invalid and returns true or false based on whether all are valid
		/// </summary>
		protected bool ValidateNodes()
		{
			bool above_valid = false;
			Point2Dd above_val = new Point2Dd();
			bool left_valid = false;
			Point2Dd left_val = new Point2Dd();
			bool below_valid = false;
			Point2Dd below_val = new Point2Dd();
			bool right_valid = false;
			Point2Dd right_val = new Point2Dd();
			bool current_valid = false;
			Point2Dd current_val = new Point2Dd();
			bool allvalid = true;
			for (int row = 0; row < mMeshHeight; row++)
			{
				for (int col = 0; col < mMeshWidth; col++)
				{
					// The mask is changed while the scan runs. A node marked invalid earlier in
					// the scan drops out of the neighbour test for the nodes after it, so the
					// result depends on scanning row by row from the top left.
					current_val = GetMeshNode(col, row, ref current_valid);
					if (!current_valid)
					{
						allvalid = false;
						continue;
					}

					// On an edge row or column the node stands in for its missing neighbour. That
					// makes one factor of the product zero, so edge nodes are only tested along
					// the axis that has both neighbours.
					if (0 == row)
					{
						above_val = current_val;
						above_valid = current_valid;
						below_val = GetMeshNode(col, row + 1, ref below_valid);
					}
					else if ((mMeshHeight - 1) == row)
					{
						above_val = GetMeshNode(col, row - 1, ref above_valid);
						below_val = current_val;
						below_valid = current_valid;
					}
					else
					{
						above_val = GetMeshNode(col, row - 1, ref above_valid);
						below_val = GetMeshNode(col, row + 1, ref below_valid);
					}

					if (0 == col)
					{
						left_val = current_val;
						left_valid = current_valid;
						right_val = GetMeshNode(col + 1, row, ref right_valid);
					}
					else if ((mMeshWidth - 1) == col)
					{
						left_val = GetMeshNode(col - 1, row, ref left_valid);
						right_val = current_val;
						right_valid = current_valid;
					}
					else
					{
						left_val = GetMeshNode(col - 1, row, ref left_valid);
						right_val = GetMeshNode(col + 1, row, ref right_valid);
					}

					double x1 = current_val.X;
					double y1 = current_val.Y;

					// A node is an outlier when it does not lie between its neighbours along an
					// axis. X must change the same way from left to current to right, and Y the
					// same way from above to current to below. For left 10, current 5, right 12,
					// (12-5)*(5-10) is -35 and the node is marked invalid. A product of zero,
					// which is an equal neighbour, still passes.
					if (((right_valid && left_valid) && ((right_val.X - x1) * (x1 - left_val.X) < 0.0)) ||
						((above_valid && below_valid) && ((below_val.Y - y1) * (y1 - above_val.Y) < 0.0)))
					{
						SetNodeValid(col, row, false);
						allvalid = false;
						continue;
					}
				}
			}
			return allvalid;
		}

		// have we been initialized - can't do conversions until this is set to true
		private bool mIsValid;

		// spacing between mesh NODES in the x and y direction (in source units because we are just
		// doing a generic conversion from one source space to another source space)
		private double mMeshSpacingX;
		private double mMeshSpacingY;

		// number of mesh nodes in the x and y directions - number of pixels with which
		// we will find the bounds and do conversions based on the mesh
		private int mMeshHeight;
		private int mMeshWidth;

		// converted mesh node locations, in the destination coordinate space
		private SmartGrid<Point2Dd> mNodeGrid;

		// mask that records whether or not nodes are valid (also represents whether or not
		// the particular node was successfully converted into the display space)
		private SmartBitMask mNodeValidMask;

		// bounding box for the dataset in the source coordinate system (defines the limits
		// for which the mesh will be used - the mesh spacing is defined within this region)
		private Rectangle2Dd mSourceBounds;
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelvaZo.Core
{
    /// <summary>
    /// Image rectification class that can be used to georeference images.  This class allows
    /// projecting points from pixel coordinates into projected (ground) coordinates or back.
    /// The ground to pixel or pixel to ground transforms are based on a list of ground control
    /// points (GCPs).  Rectification can currently be done using the following methods:
    /// <list type="bullet">
    /// <item><description><b>Linear</b> - Linear rectification using only scaling values, so no rotation or offset is possible.  This method
    ///     only requires 2 points and is most appropriate for cases where you have a subset of a larger image.</description></item>
    /// <item><description><b>Helmert</b> - Helmert rectification that defines a similarity transform with rotation, translation, and scaling parameters.
    ///     This method requires at least 2 points and is best for cases where an image is already approximately rectified.</description></item>
    /// <item><description><b>Affine</b> - Affine rectification that defines an affine transform with rotation, translation, scaling and shear parameters.
    ///     This method requires at least 3 points.</description></item>
    /// <item><description><b>Polynomial</b> - Polynomial rectification that uses linear regression to fit a polynomial to the GCPs.  This method will first
    ///     evaluate the sparsity of the control points to determine the most appropriate polynomial model.  If insufficient points are available for
    ///     the full 2nd order polynomial model, a 4-point polynomial model is used.  In cases where only 3 control points are available, an affine transform
    ///     is applied.  In cases where the points are collinear, a linear transform is applied.  This method requires at least 4 points.</description></item>
    /// <item><description><b>Delaunay Triangulation</b> - Delaunay triangulation, which creates a Delaunay triangulation from the control points
    ///     and applies a separate affine transform to each triangle defined by those control points.  This method will is generally most appropriate
    ///     for highly warped scanned paper maps, but requires at least 5 points to generate the triangulation.</description></item>
    /// <item><description><b>Automatic</b> - Automatic selection of appropriate rectification method based on the number and arrangement of control points.</description></item>
    /// </list>
    /// Additionally, since rectification can be slow when projected points are made frequently (e.g. for each point along a polygon
    /// or line, or for each pixel in the image), a rectification mesh can be optionally used to increase the performance of the rectification.  We use
    /// a rectification mesh by default for any rectification methods other than affine when an image bounds is set for them to limit the
    /// area of interest of the rectification.  Polynomial and Helmert are such types since for these methods there is generally no
    /// way to quickly determine where a point will project.
    /// </summary>
    /// <remarks>
    /// All projected and pixel points are specified in a bottom-left coordinate origin with X pointing right and Y pointing up by default.
    /// Pixel points are sometimes specified using a top-left coordinate origin, so depending on which pixel coordinate setting is used
    /// the Y value may be flipped.  Projected points are always in a bottom-left coordinate origin.
    /// </remarks>
    public class ImageRectifier
    {
        /// <summary>
        /// Rectification method to use for use for image rectification.
        /// </summary>
        public enum Method
        {
            /// <summary>
            /// Linear rectification using only scaling values, so no rotation or offset is possible.  This method is most
            /// appropriate for cases where you have a subset of a larger image that shares the same rotation and
            /// pixel-size as the larger image.  This method requires only 2 control points.
            /// </summary>
            Linear = 0,

            /// <summary>
            /// Affine rectification that defines an affine transform with rotation, translation, scaling and shear parameters.
            /// This method requires at least 3 control points.
            /// </summary>
            Affine,

            /// <summary>
            /// Polynomial rectification that uses linear regression to fit a polynomial to the GCPs.  This method will
            /// first evaluate the spatial distribution of the control points to determine the most appropriate polynomial model.  If
            /// insufficient points are available for the full 2nd order polynomial model, a 4-point polynomial model is used.  In
            /// cases where the evaluation results in the most appropriate model being an affine transform, the non-linear fit is abandoned
            /// and a standard affine transform is used instead.  For cases where the points are collinear, a linear transform is applied.
            /// This method requires at least 4 points.
            /// </summary>
            Polynomial = 2,

            /// <summary>
            /// Delaunay triangulation, which creates a Delaunay triangulation from the control points and applies a separate affine
            /// transform to each triangle defined by those control points.  This method will is generally most appropriate for highly
            /// warped scanned paper maps, but requires at least 5 points to generate the triangulation.
            /// </summary>
            Delaunay,

            /// <summary>
            /// Helmert rectification that defines a similarity transform with rotation, translation, and scaling parameters.  This method is
            /// best for cases where an image is already approximately rectified, with the Helmert parameters refining the rectification.
            /// This method requires at least 2 control points.
            /// </summary>
            Helmert,

            /// <summary>
            /// Automatic selection of the appropriate rectification method based on the number and arrangement of control points.
            /// </summary>
            Automatic
        }

        //! Rectification mesh point spacing in case no image bounds is set
        const int MeshPixelSize = 16;

        //! Minimum rectification mesh size in pixels
        const int MinMeshSize = 16;

        //! Maximum rectification mesh size in pixels
        const int MaxMeshSize = 256;

        //! Absolute maximum rectification mesh size in pixels (when applied to non-square case)
        const int AbsMaxMeshSize = 2048;

        /// <summary>
        /// Ground control point class for specifying ground control points used to georeference an image.
        /// </summary>
        public class GroundControlPoint
        {
            //! Name identifier for ground control point
            public string mName;

            //! Pixel coordinates of ground control point
            public Point2Dd mPixelCoords;

            //! Projected coordinates of ground control point
            public Point2Dd mProjectedCoords;
                        
            //! Disabled flag for ground control points that are kept in the list for information and export purposes only
            public bool mDisabled;

            /// <summary>
            /// Constructor of ground control point
            /// </summary>
            public GroundControlPoint()
            {
                mDisabled = false;
                mName = "";
                mPixelCoords = new Point2Dd();
                mProjectedCoords = new Point2Dd();
            }

            public GroundControlPoint(GroundControlPoint aOther)
            {
                mDisabled = aOther.mDisabled;
                mName = aOther.mName;
                mPixelCoords = new Point2Dd(aOther.mPixelCoords);
                mProjectedCoords = new Point2Dd(aOther.mProjectedCoords);
            }

        }
        
        /// <summary>
        /// List of ground control points
        /// </summary>
        public class GroundControlPointList : ListEx<GroundControlPoint>
        {
            /// <summary>
            /// Class constructor
            /// </summary>
            public GroundControlPointList() : base()
            {
            }

            /// <summary>
            /// Class constructor that initializes ground control point list with specified capacity.
            /// </summary>
            /// <param name="aCapacity">initial capacity to set for ground control point list</param>
            public GroundControlPointList(int aCapacity) : base(aCapacity) 
            {
            }

            /// <summary>
            /// Class copy constructor.
            /// </summary>
            /// <param name="aOther">ground control point list to copy.</param>
            public GroundControlPointList(GroundControlPointList aOther)
            {
                foreach (var item in aOther)
                {
                    Add(new GroundControlPoint(item));
                }
            }

            /// <summary>
            /// Get bounding rectangle encompassing all of the pixel coordinates of each ground control point in the list.
            /// </summary>
            /// <returns>bounding rectangle encompassing all pixel coordinates</returns>
            public Rectangle2Dd GetPixelBounds()
            {
                return GetPixelPointList().CalculateBoundingRect();
            }

            /// <summary>
            /// Get list of pixel coordinates of each ground control point in the list.
            /// </summary>
            /// <returns>list of pixel coordinates</returns>
            public PolyPoint GetPixelPointList()
            {
                PolyPoint retVal = new PolyPoint(Count);

                foreach (var gcp in this)
                {
                    retVal.Add(gcp.mPixelCoords);
                }

                return retVal;
            }

            /// <summary>
            /// Get bounding rectangle encompassing all of the projected coordinates of each ground control point in the list.
            /// </summary>
            /// <returns>bounding rectangle encompassing all projected coordinates</returns>
            public Rectangle2Dd GetProjectedBounds()
            {
                return GetProjectedPointList().CalculateBoundingRect();
            }

            /// <summary>
            /// Get list of projected coordinates of each ground control point in the list.
            /// </summary>
            /// <returns>list of projected coordinates</returns>
            public PolyPoint GetProjectedPointList()
            {
                PolyPoint retVal = new PolyPoint(Count);

                foreach (var gcp in this)
                {
                    retVal.Add(gcp.mProjectedCoords);
                }

                return retVal;
            }



        }

        /// <summary>
        /// Image rectifier setup settings used for initializing the image rectifier.
        /// </summary>
        public class Setup
        {
            /// <summary>
            /// Rectification method to use for rectifying the image.
            /// </summary>
            public Method mMethod;

            /// <summary>
            /// When using automatic rectification method selection, this defines whether switching to an alternative
            /// rectification method is allowed in case the automatically selected method would produce unacceptably
            /// large errors.
            /// </summary>
            public bool mAllowMethodSwitch;

            /// <summary>
            /// Flag for whether to force generation of a quick projection rectification mesh to be used instead of the
            /// full rectification method.  For complex projections this can provide faster performance with minimal loss
            /// of accuracy for typical images.  If an image bounds is set for the rectifier and the reprojection method does
            /// not make it difficult to reproject points in the rectifier the mesh will generally be generated.
            /// </summary>
            public bool mForceMesh;

            /// <summary>
            /// Flag for whether the image has a y-axis that points down (typical for raster images) along with a top-left origin.
            /// </summary>
            public bool mIsYDown;

            /// <summary>
            /// Flag for whether polynomial control point coordinates should be normalized.  This should help achieve better alignment
            /// of control points.  It is enabled by default.
            /// </summary>
            public bool mNormalizeCoords;

            /// <summary>
            /// Flag for whether polynomial 4-point mode will always be used even when at least 6 points are provided.  Normally
            /// when at least 6 points are present the complete 6-point mode is used for polynomial rectification.  This is disabled
            /// by default.
            /// </summary>
            public bool mUse4PointPolyOnly;

            /// <summary>
            /// Maximum custom rectification mesh width.  If zero (default), the width will be set automatically based on the total area
            /// of the rectification.  This can be used instead of mMaxMeshHeight to ensure a mesh with a consistent spacing regardless of
            /// the height.
            /// </summary>
            public int mMaxMeshWidth;

            /// <summary>
            /// Maximum custom rectification mesh height.  If zero (default), the height will be set automatically based on the total area
            /// of the rectification.  This can be used instead of mMaxMeshWidth to ensure a mesh with a consistent spacing regardless of
            /// the width.
            /// </summary>
            public int mMaxMeshHeight;


            /// <summary>
            /// Default constructor for image rectifier setup.
            /// </summary>
            /// <param name="aMethod">method to be used by image rectifier (default is Automatic)</param>
            public Setup(Method aMethod = Method.Automatic)
            {
                mMethod = aMethod;
                mAllowMethodSwitch = true;
                mForceMesh = false;
                mIsYDown = true;
                mNormalizeCoords = true;
                mUse4PointPolyOnly = false;
                mMaxMeshWidth = 0;
                mMaxMeshHeight = 0;
            }

            /// <summary>
            /// Copy constructor for image rectifier setup.
            /// </summary>
            /// <param name="aOther">image rectifier setup to copy</param>
            public Setup(Setup aOther)
            {
                mMethod = aOther.mMethod;
                mAllowMethodSwitch = aOther.mAllowMethodSwitch;
                mForceMesh = aOther.mForceMesh;
                mIsYDown = aOther.mIsYDown;
                mNormalizeCoords = aOther.mNormalizeCoords;
                mUse4PointPolyOnly = aOther.mUse4PointPolyOnly;
                mMaxMeshWidth = aOther.mMaxMeshWidth;
                mMaxMeshHeight = aOther.mMaxMeshHeight;
            }
        }

        private class Triangle
        {
            public Rectangle2Dd mBounds;
            public Rectangle2Dd mPixelBounds;
            public PolyPoint mPixelPoints;
            public PolyPoint mPoints;
            public GroundControlPoint[] mGCPList;
            public ImageRectifier mAffineRectifier;

            public Triangle()
            {
                mAffineRectifier = null;
                mBounds = new Rectangle2Dd();
                mPixelBounds = new Rectangle2Dd();
                mPixelPoints = new PolyPoint();
                mPoints = new PolyPoint();
                mGCPList = new GroundControlPoint[3];
            }
        }

        private class TriangleList : ListEx<Triangle> 
        {
            public TriangleList() : base() 
            {
            }

            public TriangleList(int aCapacity) : base(aCapacity) 
            {
            }
        }

        private class Normalizer
        {
            public double mOffsetX;
            public double mOffsetY;
            public double mScaleX;
            public double mScaleY;

            public Normalizer()
            {
                mOffsetX = 0.0;
                mOffsetY = 0.0;
                mScaleX = 1.0;
                mScaleY = 1.0;
            }

            /// <summary>
            /// Both axes share one scale of 1/max(width, height), which keeps the aspect ratio.
            /// Example: bounds left 500, bottom 300, 200 x 100 give scale 0.005, so (700, 400) maps
            /// to (1, 0.5). Empty bounds (one point or all points on a line) keep scale 1 and only
            /// shift by the offset.
            /// </summary>
            public void Calculate(Rectangle2Dd aBounds) 
            {
                mOffsetX = aBounds.Left;
                mOffsetY = aBounds.Bottom;

                if (!aBounds.IsEmpty())
                {
                    mScaleX = (1.0 / Math.Max(aBounds.Width(), aBounds.Height()));
                    mScaleY = mScaleX;
                }
                else 
                {
                    mScaleX = 1.0;
                    mScaleY = 1.0;
                }
            }

            public void Normalize(ref double aX, ref double aY) 
            {
               aX = (aX - mOffsetX) * mScaleX;
               aY = (aY - mOffsetY) * mScaleY;
            }

            public void Denormalize(ref double aX, ref double aY)
            {
               // Denormalize divides by the scale, so it exactly undoes Normalize for the same
               // instance. Forward and inverse transforms use the projected and pixel normalizers
               // in opposite roles.
               aX = (aX / mScaleX) + mOffsetX;
               aY = (aY / mScaleY) + mOffsetY;
            }
        }

        //! ground control point list
        private GroundControlPointList mAllGCPList;
        private GroundControlPointList mGCPList;

        //! image bounds defining area of interest to rectify (starts out as null rect)
        private Rectangle2Dd mImageBounds;
        private bool mIsImageBoundsPixel;

        //! rectification method in use
        private Method mMethod;

        //! rectifier setup data
        private Setup mSetup;

        //! linear pixel size
        private double mPixelSizeX;
        private double mPixelSizeY;

        //! top-left point for linear
        private Point2Dd mTopLeft;

        //! helmert parameters
        private double[] mHelmertParams;

        //! affine rectification parameters specifying transformation from projected to pixel coordinates
        private double mA;
        private double mB;
        private double mC;
        private double mD;
        private double mE;
        private double mF;

        //! inverse affine rectification parameters
        private double mA_R;
        private double mB_R;
        private double mC_R;
        private double mD_R;
        private double mE_R;
        private double mF_R;

        private Normalizer mAffineNormalizerProj;
        private Normalizer mAffineNormalizerPix;


        //! polynomial rectification parameters specifying transformation from projected to pixel coordinates
        private double mA0;
        private double mA1;
        private double mA2;
        private double mA3;
        private double mA4;
        private double mA5;
        private double mB0;
        private double mB1;
        private double mB2;
        private double mB3;
        private double mB4;
        private double mB5;

        //! inverse polynomial rectification parameters
        private double mA0_I;
        private double mA1_I;
        private double mA2_I;
        private double mA3_I;
        private double mA4_I;
        private double mA5_I;
        private double mB0_I;
        private double mB1_I;
        private double mB2_I;
        private double mB3_I;
        private double mB4_I;
        private double mB5_I;

        private Normalizer mPolyNormalizerProj;
        private Normalizer mPolyNormalizerPix;
        private bool mForceAffine;

        private ImageRectifier mPolyRectifier;
        private ImageRectifier mAffineRectifier;

        //! Delaunay triangulation list
        private TriangleList mTriangleList;

        //! ground to pixel rectification mesh for optimizing display performance
        private RectificationMesh mGroundToPixelMesh;

        //! pixel to ground rectification mesh for optimizing display performance
        private RectificationMesh mPixelToGroundMesh;

        /// <summary>
        /// Image rectifier class constructor.
        /// </summary>
        /// <param name="aGCPList">ground control point list</param>
        /// <param name="aSetup">image rectifier setup containing options to be used by image rectifier</param>
        public ImageRectifier(GroundControlPointList aGCPList, Setup aSetup = null) 
        {
            if (aSetup == null)
            {
                aSetup = new Setup();
            }

            mAllGCPList = new GroundControlPointList(aGCPList);
            mGCPList = new GroundControlPointList(aGCPList);
            mImageBounds = new Rectangle2Dd();
            mIsImageBoundsPixel = true;
            mMethod = aSetup.mMethod;
            mSetup = new Setup(aSetup);
            mPixelSizeX = 0.0;
            mPixelSizeY = 0.0;
            mTopLeft = new Point2Dd();
            mHelmertParams = new double[4];
            mA = mB = mC = mD = mE = mF = 0.0;
            mA_R = mB_R = mC_R = mD_R = mE_R = mF_R = 0.0;
            mAffineNormalizerProj = new Normalizer();
            mAffineNormalizerPix = new Normalizer();
            mAffineRectifier = null;

            mA0 = mA1 = mA2 = mA3 = mA4 = mA5 = 0.0;
            mB0 = mB1 = mB2 = mB3 = mB4 = mB5 = 0.0;
            mA0_I = mA1_I = mA2_I = mA3_I = mA4_I = mA5_I = 0.0;
            mB0_I = mB1_I = mB2_I = mB3_I = mB4_I = mB5_I = 0.0;
            mPolyNormalizerProj = null;
            mPolyNormalizerPix = null;
            mForceAffine = false;
            mPolyRectifier = null;

            mTriangleList = new TriangleList();

            mGroundToPixelMesh = null;
            mPixelToGroundMesh = null;

            // remove invalid ground control points (duplicate points)

            for (int i = 0; i < mGCPList.Count; )
            {
                GroundControlPoint gcpA = mGCPList[i];

                if (gcpA.mDisabled)
                {
                    mGCPList.RemoveAt(i);
                    continue;
                }

                for (int j = i + 1; j < mGCPList.Count; )
                {
                    GroundControlPoint gcpB = mGCPList[j];

                    // A later point is dropped when either its pixel or its projected position
                    // equals that of an earlier kept point. The first occurrence always wins, and
                    // disabled points are removed before any comparison. mAllGCPList keeps
                    // everything for GetControlPoints(true).
                    if (gcpA.mPixelCoords.Equals(gcpB.mPixelCoords) || 
                        gcpA.mProjectedCoords.Equals(gcpB.mProjectedCoords))
                    {
                        mGCPList.RemoveAt(j);
                        continue;
                    }

                    j++;
                }

                i++;
            }

            if (mSetup.mMethod == Method.Automatic)
            {
                // This loop relies on the enum order Linear, Affine, Polynomial, Delaunay, whose
                // minimum point counts are 2, 3, 4 and 5. It keeps the last method whose minimum
                // is met and stops at the first that is not. For example, 4 enabled points give
                // Polynomial and 7 give Delaunay. With fewer than 2 points the method stays
                // Automatic, and Calculate then returns early with an error.
                for (int methodIndex = (int)Method.Linear; methodIndex <= (int)Method.Delaunay; methodIndex++)
                {
                    Method method = (Method)methodIndex;

                    if (method == Method.Helmert) 
                    {
                        // always skip Helmert - it's a very specialized method that's not straightforward to tell when it should be used
                        continue;
                    }

                    uint numPts = 0, maxPts = 0;
                    string methodName = "";

                    GetMethodInfo(method, ref numPts, ref maxPts, ref methodName);

                    if (mGCPList.Count >= numPts)
                    {
                        mMethod = method;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            string errorStr = "";
            Calculate(ref errorStr);
        }

        /// <summary>
        /// ImageRectifier class copy constructor.  Since this class is immutable the ground control
        /// points must be specified during construction.
        /// </summary>
        /// <param name="aOther">Image rectifier class to copy.</param>
        public ImageRectifier(ImageRectifier aOther)
        {
            // The control point lists, setup and top-left are shared with the source object, not
            // copied. Calculate then runs on the shared data.
            mAllGCPList = aOther.mAllGCPList;
            mGCPList = aOther.mGCPList;
            mImageBounds = aOther.mImageBounds;
            mIsImageBoundsPixel = aOther.mIsImageBoundsPixel;
            mMethod = aOther.mMethod;
            mPixelSizeX = aOther.mPixelSizeX;
            mPixelSizeY = aOther.mPixelSizeY;
            mSetup = aOther.mSetup;
            mTopLeft = aOther.mTopLeft;
            mHelmertParams = new double[4];
            mTriangleList = new TriangleList();

            mAffineRectifier = null;
            mGroundToPixelMesh = null;
            mPixelToGroundMesh = null;
            mPolyRectifier = null;

            string errorStr = "";
            Calculate(ref errorStr);
        }

        /// <summary>
        /// Get rectification method that is being used.
        /// </summary>
        /// <returns>rectification method being used</returns>
        public Method GetMethod()
        {
            return mMethod;
        }

        /// <summary>
        /// Get flag for whether the y-axis points down for both projected and pixel coordinates.
        /// </summary>
        /// <returns>flag for whether y-axis points down</returns>
        public bool IsYDown()
        {
            return mSetup.mIsYDown;
        }

        /// <summary>
        /// Set image bounds defining area of interest to rectify.
        /// </summary>
        /// <param name="aBounds">image bounds</param>
        /// <param name="aBoundsPixel">flag for whether the bounds extents are specified in pixels (defaults to projected coordinates)</param>
        public void SetImageBounds(Rectangle2Dd aBounds, bool aBoundsPixel = false) 
        {
            if (aBounds.IsEqual(mImageBounds)) 
            {
                return;
            }

            mImageBounds = aBounds;
            mIsImageBoundsPixel = aBoundsPixel;

            string errorStr = "";
            Calculate(ref errorStr);
        }

        /// <summary>
        /// Get model tie points matching that returned by TelriRia for typical TIFFs.
        /// </summary>
        /// <param name="aTiePoints">X and Y pixel value for tie point in array elements 0 and 1, while X and Y projected coordinate for tie point in array elements 3 and 4</param>
        /// <param name="aPixelScale">X and Y pixel sizes (in projected units) in array elements 0 and 1</param>
        /// <returns>flag for whether tie points could be calculated</returns>
        public bool GetModelTiePoints(double[] aTiePoints, double[] aPixelScale) 
        {
            // A result exists only when the pixel-size shortcut is active. Array slots 2 and 5 are
            // never written, and the pixel tie point is always the origin.
            if (mPixelSizeX > 0.0 && mPixelSizeY > 0.0) 
            {
                aTiePoints[0] = 0.0;
                aTiePoints[1] = 0.0;
                aTiePoints[3] = mTopLeft.X;
                aTiePoints[4] = mTopLeft.Y;
                aPixelScale[0] = mPixelSizeX;
                aPixelScale[1] = mPixelSizeY;
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Get list of control points used by the rectifier.
        /// </summary>
        /// <param name="aIncludeDisabled">flag for whether disabled control points should be included in the list</param>
        /// <returns>list of control points</returns>
        public GroundControlPointList GetControlPoints(bool aIncludeDisabled = true) 
        {
            return aIncludeDisabled ? mAllGCPList : mGCPList;
        }

        /// <summary>
        /// Calculate the rectification errors for the control points and get the average and maximum errors.
        /// </summary>
        /// <param name="aAvgError">result for average control point error of image rectification</param>
        /// <param name="aMaxError">result for maximum control point error of image rectification</param>
        public void GetErrorStats(ref double aAvgError, ref double aMaxError)
        {
            aAvgError = 0.0;
            aMaxError = 0.0;

            for (int i = 0; i < mGCPList.Count; ++i) 
            {
                double xError = 0.0, yError = 0.0;
                // Only enabled, de-duplicated points contribute. The average is the mean Euclidean
                // distance. With no points, both results stay 0.
                var error = GetControlPointError(mGCPList[i], ref xError, ref yError);
                aAvgError += error;
                aMaxError = Math.Max(error, aMaxError);
            }

            if (!mGCPList.IsEmpty())
            {
                aAvgError /= mGCPList.Count;
            }
        }

        /// <summary>
        /// Calculate the rectification errors for the specified point and get the X, Y, and Euclidean errors.
        /// </summary>
        /// <param name="aControlPoint">control point index</param>
        /// <param name="aXError">result for x error of image rectification</param>
        /// <param name="aYError">result for y error of image rectification</param>
        /// <returns>Euclidean distance between projected and original control point</returns>
        public double GetControlPointError(int aControlPoint, ref double aXError, ref double aYError)
        {
            // The index refers to the full list, including disabled and duplicate points, so those
            // can be evaluated even though they were not fitted.
            exc.Assert((aControlPoint < mAllGCPList.Count));
            return GetControlPointError(mAllGCPList[aControlPoint], ref aXError, ref aYError);
        }

        /// <summary>
        /// Calculate the rectification errors for the specified point object and get the X, Y, and Euclidean errors.
        /// </summary>
        /// <param name="aControlPoint">ground control point</param>
        /// <param name="aXError">result for x error of image rectification</param>
        /// <param name="aYError">result for y error of image rectification</param>
        /// <returns>Euclidean distance between projected and original control point</returns>
        public double GetControlPointError(GroundControlPoint aControlPoint, ref double aXError, ref double aYError)
        {
            double pixTestX = aControlPoint.mProjectedCoords.X;
            double pixTestY = aControlPoint.mProjectedCoords.Y;

            // The error is measured in pixel space, projected through ground to pixel with the
            // quick path allowed. When a mesh exists, reported errors include mesh interpolation.
            // Callers needing exact residuals must account for this.
            ProjectGroundToPixel(ref pixTestX, ref pixTestY, false);

            double pixX = aControlPoint.mPixelCoords.X;
            double pixY = aControlPoint.mPixelCoords.Y;
            double diffX = pixX - pixTestX;
            double diffY = pixY - pixTestY;

            double dist = Math.Sqrt(diffX * diffX + diffY * diffY);
            aXError = Math.Abs(diffX);
            aYError = Math.Abs(diffY);

            return dist;
        }

        /// <summary>
        /// Project point from projected to pixel coordinates.
        /// </summary>
        /// <param name="aX">projected x on input and pixel x on output</param>
        /// <param name="aY">projected y on input and pixel y on output</param>
        /// <param name="aFullProjection">flag for requesting a full projection instead of using a quick projection (e.g. rectification mesh)</param>
        public void ProjectGroundToPixel(ref double aX, ref double aY, bool aFullProjection = false) 
        {
            // A mesh is used only when it exists and the caller did not ask for a full projection.
            // A false result from the mesh (presumably the point is outside its grid) falls
            // through to the direct method.
            if (mGroundToPixelMesh != null && !aFullProjection) 
            {
                double x = aX, y = aY;
                if (mGroundToPixelMesh.ProjectPoint(ref x, ref y, false, false)) 
                {
                    aX = x;
                    aY = y;
                    return;
                }
            }

            switch (mMethod)
            {
                case Method.Linear:
                    exc.Assert((mPixelSizeX != 0.0));
                    exc.Assert((mPixelSizeY != 0.0));
                    // Linear ground to pixel is the exact inverse of the pixel to ground formula.
                    // Y is subtracted from top-left because pixel rows grow downward. Example with
                    // topLeft (1000, 2000) and sizes (1, 2): projected (1100, 1900) maps to pixel
                    // (100, 50).
                    aX = (aX - mTopLeft.X) / mPixelSizeX;
                    aY = (mTopLeft.Y - aY) / mPixelSizeY;
                    break;

                case Method.Helmert:
                    {
                        // use simultaneous equations approach (variant of Cramer's rule) to solve Helmert similarity transformation
                        // transform, generating pixel x and pixel y terms from projected x and projected y.
                        double a = mHelmertParams[0];
                        double b = mHelmertParams[1];
                        double c = mHelmertParams[2];
                        double d = mHelmertParams[3];
                        double tx = aX;
                        double ty = aY;

                        // This inverts the Helmert model for pixel X: px = (a(X-c) + b(Y-d)) / (a²
                        // + b²). Pixel Y is then recovered from the Y equation using that px.
                        if (a != 0.0 || b != 0.0)
                        {
                            aX = a * tx + b * ty - b * d - a * c;
                            aX = aX / (a * a + b * b);
                        }
                        else
                        {
                            aX = 0.0;
                        }

                        if (a != 0.0)
                        {
                            aY = (ty - b * aX - d) / a;
                        }
                        else
                        {
                            aY = 0.0;
                        }

                        // The sign flip returns to y-down pixel space, matching the negation
                        // applied in ProjectPixelToGround and in the equation layout.
                        if (mSetup.mIsYDown)
                        {
                            aY = -aY;
                        }
                    }
                    break;

                case Method.Affine:
                    if (mPixelSizeX != 0.0 && mPixelSizeY != 0.0)
                    {
                        aX = (aX - mTopLeft.X) / mPixelSizeX;
                        aY = (mTopLeft.Y - aY) / mPixelSizeY;
                    }
                    else
                    {
                        // normalize from 0.0-1.0
                        double newX = aX, newY = aY;
                        mAffineNormalizerProj.Normalize(ref newX, ref newY);

                        // calculate affine equation
                        aX = mA * newX + mB * newY + mC;
                        aY = mD * newX + mE * newY + mF;

                        // denormalize to get back to pixel units
                        mAffineNormalizerPix.Denormalize(ref aX, ref aY);
                    }
                    break;

                case Method.Polynomial:
                    if (mPixelSizeX != 0.0 && mPixelSizeY != 0.0) 
                    {
                        aX = (aX - mTopLeft.X) / mPixelSizeX;
                        aY = (mTopLeft.Y - aY) / mPixelSizeY;
                    }
                    else if (mForceAffine)
                    {
                        mAffineRectifier.ProjectGroundToPixel(ref aX, ref aY, aFullProjection);
                    }
                    else
                    {
                        // normalize from 0.0-1.0
                        mPolyNormalizerProj.Normalize(ref aX, ref aY);

                        // calculate polynomial equation
                        if (IsUsingPoly2N ())
                        {
                            double x = aX, y = aY;

                            aX = mA0_I + mA1_I * x + mA2_I * y + mA3_I * x * x +
                                         mA4_I * x * y + mA5_I * y * y;

                            aY = mB0_I + mB1_I * x + mB2_I * y + mB3_I * x * x +
                                         mB4_I * x * y + mB5_I * y * y;
                        }
                        else
                        {
                            // second order equations with 4 variables
                            double x = aX, y = aY;

                            aX = mA0_I + mA1_I * x + mA2_I * y + mA3_I * x * y;
                            aY = mB0_I + mB1_I * x + mB2_I * y + mB3_I * x * y;
                        }

                        // denormalize to get back to pixel units
                        mPolyNormalizerPix.Denormalize(ref aX, ref aY);
                    }
                    break;

                case Method.Delaunay:
                    {
                        Triangle tri = GetTriangleAtPos(new Point2Dd(aX, aY), false);
                        if (tri != null && tri.mAffineRectifier != null)
                        {
                            double tempX = aX, tempY = aY;
                            // The per-triangle affine is called with a full projection, since
                            // those nested rectifiers have no meshes to consult.
                            tri.mAffineRectifier.ProjectGroundToPixel(ref aX, ref aY, true);

                            if (!tri.mPixelBounds.IsPointInRect(aX, aY) && mPolyRectifier != null)
                            {
                                // if a point lies outside the triangle but on the border of another triangle that creates a problem, so
                                // also check in global polynomial rectifier
                                Rectangle2Dd inflatedBounds = new Rectangle2Dd(tri.mPixelBounds);
                                // The margin is 1/10000 of the triangle's bounds width, clamped to
                                // 0.00001..0.1. Example: width 500 gives 0.05, while width 5 gives
                                // 0.0005. The projected result must fall within the inflated
                                // bounds, or the polynomial result is used from the original
                                // input.
                                double boundXMargin = inflatedBounds.Width() / 10000;
                                double boundYMargin = inflatedBounds.Width() / 10000;
                                boundXMargin = Math.Min(boundXMargin, 0.1);
                                boundXMargin = Math.Max(boundXMargin, 0.00001);
                                boundYMargin = Math.Min(boundYMargin, 0.1);
                                boundYMargin = Math.Max(boundYMargin, 0.00001);
                                inflatedBounds.InflateRect(boundXMargin, boundYMargin);

                                if (!inflatedBounds.IsPointInRect(aX, aY))
                                {
                                    aX = tempX;
                                    aY = tempY;
                                    mPolyRectifier.ProjectGroundToPixel(ref aX, ref aY, aFullProjection);
                                }
                            }
                        }
                        else 
                        {
                            // make sure poly rectifier is non-null or our exception guard failed
                            exc.Assert(mPolyRectifier != null);

                            // if we have no triangle for this point, fall back on using the polynomial rectifier for it (guards against crash when 
                            // super-warped paper map image is used)
                            mPolyRectifier.ProjectGroundToPixel(ref aX, ref aY, aFullProjection);
                        }
                    }
                    break;

                default:
                    // invalid rectification method
                    exc.Assert(false);
                    break;
            }
        }

        /// <summary>
        /// Project point from pixel to projected coordinates.
        /// </summary>
        /// <param name="aX">pixel x on input and projected x on output</param>
        /// <param name="aY">pixel y on input and projected y on output</param>
        /// <param name="aFullProjection">flag for requesting a full projection instead of using a quick projection (e.g. rectification mesh)</param>
        public void ProjectPixelToGround(ref double aX, ref double aY, bool aFullProjection = false)
        {
            if (mPixelToGroundMesh != null && !aFullProjection)
            {
                double x = aX, y = aY;
                if (mPixelToGroundMesh.ProjectPoint(ref x, ref y, false, false))
                {
                    aX = x;
                    aY = y;
                    return;
                }
            }

            switch (mMethod)
            {
                case Method.Linear:
                    aX = mTopLeft.X + aX * mPixelSizeX;
                    aY = mTopLeft.Y - aY * mPixelSizeY;

                    break;

                case Method.Helmert:
                    double pixX = aX;
                    double pixY = mSetup.mIsYDown ? -aY : aY;

                    aX = mHelmertParams[0] * pixX - mHelmertParams[1] * pixY + mHelmertParams[2];
                    aY = mHelmertParams[1] * pixX + mHelmertParams[0] * pixY + mHelmertParams[3];
                    break;

                case Method.Affine:
                    if (mPixelSizeX != 0.0 && mPixelSizeY != 0.0)
                    {
                        aX = mTopLeft.X + aX * mPixelSizeX;
                        aY = mTopLeft.Y - aY * mPixelSizeY;
                    }
                    else
                    {
                        // normalize from 0.0-1.0
                        double newX = aX, newY = aY;
                        mAffineNormalizerPix.Normalize(ref newX, ref newY);

                        aX = mA_R * newX + mB_R * newY + mC_R;
                        aY = mD_R * newX + mE_R * newY + mF_R;

                        // denormalize to get back to projected units
                        mAffineNormalizerProj.Denormalize(ref aX, ref aY);
                    }
                    break;

                case Method.Polynomial:
                    if (mPixelSizeX != 0.0 && mPixelSizeY != 0.0)
                    {
                        // use simple linear equation if pixel size is set
                        aX = mTopLeft.X + aX * mPixelSizeX;
                        aY = mTopLeft.Y - aY * mPixelSizeY;
                    }
                    else if (mForceAffine) 
                    {
                        mAffineRectifier.ProjectPixelToGround(ref aX, ref aY, aFullProjection);
                    }
                    else
                    {
                        if (IsUsingPoly2N()) 
                        {
                            // six term second order equations

                            // normalize from 0.0-1.0
                            double newX = aX, newY = aY;
                            mPolyNormalizerPix.Normalize(ref newX, ref newY);

                            aX = mA0 + mA1 * newX + mA2 * newY + mA3 * newX * newX +
                                       mA4 * newX * newY + mA5 * newY * newY;

                            aY = mB0 + mB1 * newX + mB2 * newY + mB3 * newX * newX +
                                       mB4 * newX * newY + mB5 * newY * newY;

                            // denormalize to get projected units
                            mPolyNormalizerProj.Denormalize(ref aX, ref aY);
                        }
                        else 
                        {
                            // normalize from 0.0-1.0
                            double newX = aX, newY = aY;
                            mPolyNormalizerPix.Normalize(ref newX, ref newY);

                            // second order equations with 4 variables
                            exc.Assert((mA4 == 0.0 && mA5 == 0.0 && mB4 == 0.0 && mB5 == 0.0));
                            aX = mA0 + mA1 * newX + mA2 * newY + mA3 * newX * newY;
                            aY = mB0 + mB1 * newX + mB2 * newY + mB3 * newX * newY;

                            // denormalize to get projected units
                            mPolyNormalizerProj.Denormalize(ref aX, ref aY);
                        }
                    }
                    break;

                case Method.Delaunay: 
                {
                    // The triangle is looked up in pixel space for this direction. The result is
                    // then checked against the triangle's projected bounds.
                    Triangle tri = GetTriangleAtPos(new Point2Dd(aX, aY), true);
                    if (tri != null && tri.mAffineRectifier != null)
                    {
                        double tempX = aX, tempY = aY;
                        tri.mAffineRectifier.ProjectPixelToGround(ref aX, ref aY, true);

                        if (!tri.mBounds.IsPointInRect(aX, aY) && mPolyRectifier != null)
                        {
                            // if a point lies outside the triangle but on the border of another triangle that creates a problem, so
                            // also check in global polynomial rectifier
                            Rectangle2Dd inflatedBounds = new Rectangle2Dd(tri.mBounds);
                            double boundXMargin = inflatedBounds.Width() / 10000;
                            double boundYMargin = inflatedBounds.Width() / 10000;
                            boundXMargin = Math.Min(boundXMargin, 0.1);
                            boundXMargin = Math.Max(boundXMargin, 0.00001);
                            boundYMargin = Math.Min(boundYMargin, 0.1);
                            boundYMargin = Math.Max(boundYMargin, 0.00001);
                            inflatedBounds.InflateRect(boundXMargin, boundYMargin);

                            if (!inflatedBounds.IsPointInRect(aX, aY))
                            {
                                aX = tempX;
                                aY = tempY;
                                mPolyRectifier.ProjectPixelToGround(ref aX, ref aY, aFullProjection);
                            }
                        }
                    }
                    else 
                    {
                        // make sure poly rectifier is non-null or our exception guard failed
                        exc.Assert(mPolyRectifier != null);

                        // if we have no triangle for this point, fall back on using the polynomial rectifier for it (guards against crash when 
                        // super-warped paper map image is used)
                        mPolyRectifier.ProjectPixelToGround(ref aX, ref aY, aFullProjection);
                    }
                } 
                    break;

                default:
                    // invalid rectification method
                    exc.Assert(false);
                    break;
            }
        }

        /// <summary>
        /// Calculate a bounding rectangle in projected space based on the four corners of the image rectified by this image rectifier.
        /// </summary>
        /// <param name="aImageWidth">image width in pixels</param>
        /// <param name="aImageHeight">image height in pixels</param>
        /// <returns>bounding rectangle</returns>
        public Rectangle2Dd CalcBoundingBox(int aImageWidth, int aImageHeight)
        {
            Point2Dd[] cornerPts =
            {
                new Point2Dd(0.0, 0.0),
                new Point2Dd(aImageWidth, 0.0),
                new Point2Dd(aImageWidth, aImageHeight),
                new Point2Dd(0.0, aImageHeight)
            };

            double bottom = 0.0;
            double left = 0.0;
            double right = 0.0;
            double top = 0.0;

            for (int i = 0; i < cornerPts.Length; i++)
            {
                double x = cornerPts[i].X;
                double y = cornerPts[i].Y;
                ProjectPixelToGround(ref x, ref y);

                // The first corner seeds all four extremes. Top takes the minimum Y and bottom the
                // maximum, which is the reverse of the bottom-left convention used elsewhere.
                if (i == 0)
                {
                    left = right = x;
                    top = bottom = y;
                }
                else
                {
                    left = Math.Min(left, x);
                    right = Math.Max(right, x);
                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y);
                }
            }

            return new Rectangle2Dd(left, top, right, bottom);
        }

        /// <summary>
        /// Method for getting minimum number of ground control points required for the specified rectification method.
        /// </summary>
        /// <param name="aMethod">rectification method</param>
        /// <param name="aMinNumPts">minimum number of points for specified rectification method (result)</param>
        /// <param name="aMaxNumPts">maximum number of points for specified rectification method (result)</param>
        /// <param name="aMethodName">name of rectification method (result)</param>
        public static void GetMethodInfo(Method aMethod, ref uint aMinNumPts, ref uint aMaxNumPts, ref string aMethodName) 
        {
            // Only Linear has a finite maximum (2). All other methods report uint.MaxValue.
            aMaxNumPts = uint.MaxValue;

            switch (aMethod)
            {
                case Method.Linear:
                    aMinNumPts = aMaxNumPts = 2;
                    aMethodName = "Linear";
                    break;

                case Method.Helmert:
                    aMinNumPts = 2;
                    aMethodName = "Helmert";
                    break;

                case Method.Affine:
                    aMinNumPts = 3;
                    aMethodName = "Affine";
                    break;

                case Method.Polynomial:
                    aMinNumPts = 4;
                    aMethodName = "Polynomial";
                    break;

                case Method.Delaunay:
                    aMinNumPts = 5;
                    aMethodName = "Triangulation";
                    break;

                case Method.Automatic:
                    aMinNumPts = 2;
                    aMethodName = "Automatic";
                    break;

                default:
                    exc.Assert(false);
                    break;
            }
        }

        private bool Calculate(ref string aErrorStr)
        {
            // The meshes are cleared before anything else. The mesh builders below project through
            // this object, so with a stale mesh in place they would sample the old mesh instead of
            // the freshly calculated direct method. Error statistics taken during the calculation
            // must also use the direct method.
            mGroundToPixelMesh = null;
            mPixelToGroundMesh = null;

            uint numPts = 0, maxPts = 0;
            string methodName = "";

            GetMethodInfo(mMethod, ref numPts, ref maxPts, ref methodName);

            if (mGCPList.Count < numPts)
            {
                aErrorStr = String.Format(Localization.GetString("core_method_requires_num_points"), methodName, numPts, mGCPList.Count);
                return false;
            }

            // check if all points are collinear - if so, switch methods to linear (can't do a 2D rectification with linear points)
            bool arePointsLinear = true;
            // Only consecutive triples of projected positions are tested, so the result depends on
            // list order. With exactly 2 points the loop never runs and arePointsLinear stays
            // true. The numPts > 2 guard keeps Linear and Helmert, which need only 2 points, from
            // being treated as a switch.
            for (int i = 2; i < mGCPList.Count; i++)
            {
                if (!ArePointsCollinear(mGCPList[i - 2].mProjectedCoords, mGCPList[i - 1].mProjectedCoords, mGCPList[i].mProjectedCoords))
                {
                    arePointsLinear = false;
                    break;
                }
            }

            // switch to linear method
            if (arePointsLinear && numPts > 2)
            {
                mMethod = Method.Linear;
            }

            bool isSuccess = true;

            // decide specific rectification method to use
            switch (mMethod)
            {
                case Method.Linear:
                    {
                        // The pixel sizes come only from the first and last points in the list.
                        // Example: first point pixel (0,0) at projected (1000,2000), last point
                        // pixel (100,50) at projected (1100,1900). That gives sizeX = 100/100 = 1
                        // and sizeY = -(-100)/50 = 2. Y is negated because pixel Y grows downward
                        // while projected Y grows upward.
                        double projectedWidth = mGCPList.Last().mProjectedCoords.X - mGCPList.First().mProjectedCoords.X;
                        double projectedHeight = mGCPList.Last().mProjectedCoords.Y - mGCPList.First().mProjectedCoords.Y;
                        double pixelWidth = mGCPList.Last().mPixelCoords.X - mGCPList.First().mPixelCoords.X;
                        double pixelHeight = mGCPList.Last().mPixelCoords.Y - mGCPList.First().mPixelCoords.Y;

                        if (pixelWidth != 0.0) 
                        {
                            mPixelSizeX = projectedWidth / pixelWidth;
                        }

                        if (pixelHeight != 0.0)
                        {
                            mPixelSizeY = -projectedHeight / pixelHeight;
                        }

                        // When one axis has no pixel extent (both points share a pixel row or
                        // column), the other axis's size is borrowed, which assumes square pixels.
                        if (0.0 == mPixelSizeX)
                        {
                            mPixelSizeX = mPixelSizeY;
                        }

                        if (0.0 == mPixelSizeY)
                        {
                            mPixelSizeY = mPixelSizeX;
                        }

                        // calculate topleft coord of top left pixel. Use last point - it"s generally at bottom right of image and their errors
                        // should cancel out somewhat)
                        mTopLeft.X = mGCPList.Last().mProjectedCoords.X - mGCPList.Last().mPixelCoords.X * mPixelSizeX;
                        mTopLeft.Y = mGCPList.Last().mProjectedCoords.Y + mGCPList.Last().mPixelCoords.Y * mPixelSizeY;

                        if (mPixelSizeX == 0.0 || mPixelSizeY == 0.0)  
                        {
                            aErrorStr = Localization.GetString("core_linear_rectify_pixel_size_zero");
                            isSuccess = false;
                        }

                        // test whether pixel sizes are close - otherwise image is likely to be warped and we should switch to another 
                        // rectification method
                        double ratio = mPixelSizeX / mPixelSizeY;
                        if (mSetup.mMethod == Method.Automatic)
                        {
                            if (!isSuccess || !MathUtils.IsValueInRange(Math.Abs(ratio), 0.9, 1.1))
                            {
                                // try Helmert rectification as fallback
                                if (CalculateHelmertParameters())
                                {
                                    mMethod = Method.Helmert;
                                    // The error text from a zero pixel size is cleared only when
                                    // Helmert succeeds. isSuccess stays as it was, so a zero-size
                                    // failure still reports false and no mesh is built.
                                    aErrorStr = "";
                                }
                            }
                        }
                        break;
                    }

                case Method.Helmert:
                    if (!CalculateHelmertParameters())
                    {
                        mMethod = Method.Linear;
                        // Helmert falls back to Linear by recalculating from the top. Linear never
                        // recurses, so this cannot loop.
                        return Calculate(ref aErrorStr); // recursive
                    }
                    break;

                case Method.Affine:
                    // first check for linear and rectangular case. In that case, make mMethod Method.Linear
                    if (CheckForLinearPolynomialPoints())
                    {
                        // do nothing here - since the points are all linear, the mTopLeft and other class variables have already been set up to 
                        // straightforward linear rectification
                    }
                    else
                    {
                        // now must calculate linear regression fit of the data to get affine projection parameters
                        // from projected coordinates to pixel coordinates
                        mPixelSizeX = mPixelSizeY = 0.0;
                        mAffineNormalizerProj = CalculateNormalizationParameters(true);
                        mAffineNormalizerPix = CalculateNormalizationParameters(false);

                        // first do forward solution first, and then reverse with X/Y projected and pixel coords reversed - this gives 
                        // matching parameters for both directions
                        for (int i = 0; i < 2; i++)
                        {
                            bool useNorm = (i == 1);

                            // j = 0 fits projected to pixel (mA..mF), used by
                            // ProjectGroundToPixel. j = 1 swaps inputs and outputs to fit pixel to
                            // projected (mA_R..mF_R). The two directions are separate
                            // least-squares fits, so they are only approximately inverse to each
                            // other.
                            for (int j = 0; j < 2; j++)
                            {
                                // calculate the unknown affine parameters using matrix least squares
                                var forwardSolution = MatrixUtils.Create(mGCPList.Count, 1);
                                var reverseSolution = MatrixUtils.Create(mGCPList.Count, 1);
                                // Each row is [x, y, 1]. The third column carries the constant
                                // term, so result[2] and revResult[2] are the offsets C and F.
                                var surfaceEquations = MatrixUtils.Create(mGCPList.Count, 3);

                                for (int ptIndex = 0; ptIndex < mGCPList.Count; ptIndex++)
                                {
                                    // Get point from first data matrix
                                    double projX = mGCPList[ptIndex].mProjectedCoords.X;
                                    double projY = mGCPList[ptIndex].mProjectedCoords.Y;

                                    // normalize from 0.0-1.0
                                    if (useNorm)
                                    {
                                        mAffineNormalizerProj.Normalize(ref projX, ref projY);
                                    }

                                    // Get corresponding point from second data matrix
                                    double pixX = mGCPList[ptIndex].mPixelCoords.X;
                                    double pixY = mGCPList[ptIndex].mPixelCoords.Y;

                                    // normalize from 0.0-1.0
                                    if (useNorm)
                                    {
                                        mAffineNormalizerPix.Normalize(ref pixX, ref pixY);
                                    }

                                    // build up forward surface solution - create result matrix
                                    if (j == 0)
                                    {
                                        // build up matrix of each point residual - fill each row
                                        // for the second data matrix, fill it with the point results using the current row matrix
                                        forwardSolution[ptIndex][0] = pixX;
                                        reverseSolution[ptIndex][0] = pixY;
                                    }
                                    else
                                    {
                                        forwardSolution[ptIndex][0] = projX;
                                        reverseSolution[ptIndex][0] = projY;
                                    }

                                    // build up the input matrix - fill each row
                                    if (j == 0)
                                    {
                                        // build up equation matrix for each point residual
                                        // for the first data matrix, fill it with the equation results using the current row matrix
                                        surfaceEquations[ptIndex][0] = projX;
                                        surfaceEquations[ptIndex][1] = projY;
                                    }
                                    else
                                    {
                                        surfaceEquations[ptIndex][0] = pixX;
                                        surfaceEquations[ptIndex][1] = pixY;
                                    }
                                    surfaceEquations[ptIndex][2] = 1.0;
                                }

                                // transpose matrix of our equations
                                var eqTransposed = MatrixUtils.Transpose(surfaceEquations);

                                // matrix mult of eq^t and eq
                                // invert matrix of equations and multiply transposed eq from last step
                                var s1 = MatrixUtils.Product(MatrixUtils.Inverse(MatrixUtils.Product(eqTransposed, surfaceEquations)), eqTransposed);

                                var result = MatrixUtils.Product(s1, forwardSolution);
                                var revResult = MatrixUtils.Product(s1, reverseSolution);

                                // store the parameters 
                                if (j == 0)
                                {
                                    mA = result[0][0];
                                    mB = result[1][0];
                                    mC = result[2][0];

                                    mD = revResult[0][0];
                                    mE = revResult[1][0];
                                    mF = revResult[2][0];
                                }
                                else
                                {
                                    mA_R = result[0][0];
                                    mB_R = result[1][0];
                                    mC_R = result[2][0];

                                    mD_R = revResult[0][0];
                                    mE_R = revResult[1][0];
                                    mF_R = revResult[2][0];
                                }
                            }
                        }
                        
                    }
                    break;

                case Method.Polynomial:
                    {
                        // first check for linear and rectangular case. In that case, make mMethod LINEAR or AFFINE (we can"t use a PolyWarp
                        // Space for these cases since it requires unequal numbers of vertical/horizontal points)
                        if (CheckForLinearPolynomialPoints())
                        {
                            // do nothing here - since the points are all linear, the mTopLeft and other class variables have already been set up to 
                            // straightforward linear rectification
                            aErrorStr = Localization.GetString("core_linear_polynomial_points_detected");
                        }
                        else
                        {
                            // check for rectangle here - if so produce an affine instead since the points are probably too sparse to fill the
                            // polynomial solution area - we need to use 6 terms instead of 4 to support clockwise/counter clockwise matching
                            if (CheckForRectanglePoints())
                            {
                                mMethod = Method.Affine;
                                return Calculate(ref aErrorStr); // recursive
                            }

                            // The pixel sizes are zeroed after the linear check so the polynomial
                            // path is used in projection.
                            mPixelSizeX = mPixelSizeY = 0.0;

                            // setup affine rectifier for comparison and for use later if we detect that it has smaller errors than us
                            // use same setup to set up affine rectifier, but set force mesh to false
                            Setup setup = new Setup(mSetup);
                            setup.mMethod = Method.Affine;
                            setup.mForceMesh = false;
                            // This is a full nested rectifier over the same enabled points. Its
                            // constructor runs its own Calculate, so its method may itself become
                            // Linear on degenerate input. Mesh forcing is turned off, but it
                            // inherits mImageBounds as null, so it builds no mesh.
                            mAffineRectifier = new ImageRectifier(mGCPList, setup);

                            // calculate polynomial bounds encompassing all pixel gcps and optional image bounds
                            Rectangle2Dd polyBounds = new Rectangle2Dd();
                            for (int ptIndex = 0; ptIndex < mGCPList.Count; ptIndex++)
                            {
                                if (ptIndex == 0)
                                {
                                    polyBounds.SetPoints(mGCPList[ptIndex].mPixelCoords.X, mGCPList[ptIndex].mPixelCoords.Y,
                                        mGCPList[ptIndex].mPixelCoords.X, mGCPList[ptIndex].mPixelCoords.Y);
                                }
                                else
                                {
                                    polyBounds.SetPoints(Math.Min(polyBounds.Left, mGCPList[ptIndex].mPixelCoords.X), Math.Min(polyBounds.Bottom, mGCPList[ptIndex].mPixelCoords.Y),
                                                         Math.Max(polyBounds.Right, mGCPList[ptIndex].mPixelCoords.X), Math.Max(polyBounds.Top, mGCPList[ptIndex].mPixelCoords.Y));
                                }
                            }

                            // try to calculate polynomial for forward direction
                            var pA = new double[6];
                            var pB = new double[6];

                            // The forward solve (aInverse false) fits pixel to projected, so it
                            // fills mA0..mB5, which ProjectPixelToGround uses. If either solve
                            // fails, the affine rectifier is used for everything.
                            if (CalculatePolynomialParameters(pA, pB, false))
                            {
                                mA0 = pA[0];
                                mA1 = pA[1];
                                mA2 = pA[2];
                                mA3 = pA[3];
                                mA4 = pA[4];
                                mA5 = pA[5];
                                mB0 = pB[0];
                                mB1 = pB[1];
                                mB2 = pB[2];
                                mB3 = pB[3];
                                mB4 = pB[4];
                                mB5 = pB[5];
                            }
                            else
                            {
                                mForceAffine = true;
                                break;
                            }

                            // do inverse solution next
                            if (CalculatePolynomialParameters(pA, pB, true))
                            {
                                mA0_I = pA[0];
                                mA1_I = pA[1];
                                mA2_I = pA[2];
                                mA3_I = pA[3];
                                mA4_I = pA[4];
                                mA5_I = pA[5];
                                mB0_I = pB[0];
                                mB1_I = pB[1];
                                mB2_I = pB[2];
                                mB3_I = pB[3];
                                mB4_I = pB[4];
                                mB5_I = pB[5];
                            }
                            else
                            {
                                mForceAffine = true;
                                break;
                            }

                            // mForceAffine must be false here, or GetErrorStats below would
                            // measure the affine fallback instead of the polynomial.
                            mForceAffine = false; // set flag back here since we need it set to false for comparison to work

                            // compare errors from affine method to error from polynomial method - if affine has less error, use that instead!
                            double curError = 0.0, maxError = 0.0;
                            GetErrorStats(ref curError, ref maxError);

                            double testError = 0.0, testMaxError = 0.0;
                            mAffineRectifier.GetErrorStats(ref testError, ref testMaxError);

                            // The polynomial is abandoned only if the affine fit is better on both
                            // average and maximum error, and the polynomial's maximum error
                            // exceeds 1/500 of the larger pixel extent. Example: control points
                            // spanning 2000 x 1200 pixels give a threshold of 4 pixels.
                            double maxErrorThresh = Math.Max(polyBounds.Width(), polyBounds.Height()) / 500;

                            if (mSetup.mAllowMethodSwitch && maxError > testMaxError &&
                                curError > testError && maxError > maxErrorThresh)
                            {
                                // While mForceAffine is true, both projection directions delegate
                                // to mAffineRectifier. mMethod still reports Polynomial.
                                mForceAffine = true;
                            }
                            else
                            {
                                mForceAffine = false;
                            }
                        }
                    }
                    break;

                case Method.Delaunay:
                    // calculate the individual triangle and point surfaces
                    isSuccess = CalculateTriangulationSurfaces();
                    if (!isSuccess) 
                    {
                        aErrorStr = Localization.GetString("core_calc_triangulated_surface_failed");
                    }
                    break;

                default:
                    isSuccess = false;
                    break;
            }

            if (isSuccess)
            {
                // calculate grid here if there is an image bounds set and pixel sizes are not set - else no real benefit to using
                // a quick projection mesh vs. direct projection since it can be generated quickly (for method defaults are used)
                if ((mSetup.mForceMesh || !mImageBounds.IsEmpty()) && mMethod != Method.Affine && 
                    (mPixelSizeX == 0.0 || mPixelSizeY == 0.0))
                {
                    // set mesh width and height to default values
                    int meshWidth = 0;
                    int meshHeight = 0;

                    try
                    {
                        Rectangle2Dd sourceMeshBounds = mImageBounds;
                        bool isPixel = mIsImageBoundsPixel;
                        // IsNull is tested here while the outer condition tests IsEmpty. When only
                        // mForceMesh applies, the mesh area defaults to the pixel bounds of the
                        // control points.
                        if (mImageBounds.IsNull()) 
                        {
                            sourceMeshBounds = mGCPList.GetPixelBounds();
                            // The control point pixel bounds are flagged as not pixel here, so the
                            // mesh gets a fixed meshSize by meshSize grid rather than one sized
                            // from the extent.
                            isPixel = false;
                        }

                        // delaunay needs a larger mesh size because projection using warped triangles is much slower than for other methods
                        int meshSize = (mMethod == Method.Delaunay) ? (MeshPixelSize * 10) : MeshPixelSize;

                        if (isPixel)
                        {
                            meshWidth = (int)Math.Ceiling(sourceMeshBounds.Width() / meshSize);
                            meshHeight = (int)Math.Ceiling(sourceMeshBounds.Height() / meshSize);
                        }
                        else 
                        {
                            meshWidth = meshHeight = meshSize;
                        }

                        // make sure the mesh is not smaller than the minimum mesh size
                        meshWidth = Math.Max(meshWidth, MinMeshSize);
                        meshHeight = Math.Max(meshHeight, MinMeshSize);

                        // scale minimum size based on number of GCPs - don't want mesh to be too small and need 3 points per triangle minimum
                        int defaultResolution = (mGCPList.Count + 2) / 3;
                        meshWidth = Math.Min(meshWidth, MaxMeshSize * defaultResolution);
                        meshHeight = Math.Min(meshHeight, MaxMeshSize * defaultResolution);

                        // start with setup meshWidth/meshHeight here
                        if (mSetup.mMaxMeshWidth != 0)
                        {
                            meshWidth = Math.Min(meshWidth, Math.Max(mSetup.mMaxMeshWidth, MinMeshSize));
                        }
                        if (mSetup.mMaxMeshHeight != 0)
                        {
                            meshHeight = Math.Min(meshHeight, Math.Max(mSetup.mMaxMeshHeight, MinMeshSize));
                        }

                        // also at that mesh sizes are non-square so they don"t get too huge
                        meshWidth = Math.Min(meshWidth, AbsMaxMeshSize);
                        meshHeight = Math.Min(meshHeight, AbsMaxMeshSize);

                        // set up pixel to ground
                        RectificationMesh pixelToGround = new RectificationMesh(this, false);
                        pixelToGround.SetMeshSize(meshWidth, meshHeight);
                        pixelToGround.SetSourceMeshBounds(sourceMeshBounds);
                        pixelToGround.CalculateMesh();
                        var projectedBounds = pixelToGround.GetProjectedBoundingRect();

                        // set up ground to pixel
                        RectificationMesh groundToPixel = new RectificationMesh(this, true);
                        groundToPixel.SetMeshSize(meshWidth, meshHeight);
                        groundToPixel.SetSourceMeshBounds(projectedBounds);
                        groundToPixel.CalculateMesh();

                        mPixelToGroundMesh = pixelToGround;
                        // The meshes are stored only after both have been built. If either build
                        // throws, both fields stay null from the reset at the top, so projection
                        // falls back to the direct method rather than using a half-built mesh.
                        mGroundToPixelMesh = groundToPixel;
                    }
                    catch
                    {
                        // no big deal, just can"t set up mesh - but we need to exit out here so that we don"t have a circular 
                        // call - only call calculate once per image
                    }
                }

            }

            return isSuccess;
        }

        private bool ArePointsCollinear(Point2Dd aPt1, Point2Dd aPt2, Point2Dd aPt3)
        {
            // This is twice the signed area of the triangle. The threshold is absolute, not scaled
            // by coordinate size, so only exactly or almost exactly aligned projected coordinates
            // count as collinear. For large projected values, rounding alone can exceed 1e-15.
            return (Math.Abs(aPt1.X * (aPt2.Y - aPt3.Y) + aPt2.X * (aPt3.Y - aPt1.Y) + aPt3.X * (aPt1.Y - aPt2.Y)) < 1e-15);
        }

        // detect linear or overlapping polynomial points and set up our stuff accordingly
        private bool CheckForLinearPolynomialPoints()
        {
            mPixelSizeX = mPixelSizeY = 0.0;

            // More than 4 points are never treated as a linear axis layout.
            if (mGCPList.Count > 4) 
            {
                return false;
            }

            // check for collinear points - count number of points with linear relationship to one another, figure out if we have points in
            // one axis only
            bool includesAxes = false;
            for (int indexA = 0; indexA < mGCPList.Count; indexA++) 
            {
                int numLinearPts = 0;
                double newPixSizeX = 0.0;
                double newPixSizeY = 0.0;

                for (int indexB = 0; indexB < mGCPList.Count; indexB++) 
                {
                    // Pairs with the same pixel position are skipped, so every point is compared
                    // with every other point in both directions. A shared vertical pair is
                    // therefore counted once from each end.
                    if (!mGCPList[indexA].mPixelCoords.Equals(mGCPList[indexB].mPixelCoords))
                    {
                        // Two points sharing both pixel X and projected X define the Y pixel size.
                        // Every such pair must give exactly the same size (exact double equality),
                        // otherwise the method fails.
                        if (mGCPList[indexA].mPixelCoords.X == mGCPList[indexB].mPixelCoords.X &&
                            mGCPList[indexA].mProjectedCoords.X == mGCPList[indexB].mProjectedCoords.X) 
                        {
                            double pixDiffY = mGCPList[indexB].mPixelCoords.Y - mGCPList[indexA].mPixelCoords.Y;
                            double projDiffY = mGCPList[indexB].mProjectedCoords.Y - mGCPList[indexA].mProjectedCoords.Y;
                            // Equal pixel Y here means the pixel positions would be identical,
                            // which the guard above excludes. Reaching this branch means projected
                            // X matched while pixel X did not differ, which is treated as
                            // degenerate.
                            if (pixDiffY != 0.0) 
                            {
                                newPixSizeY = -projDiffY / pixDiffY;
                                if (newPixSizeY == mPixelSizeY || mPixelSizeY == 0.0)
                                {
                                    mPixelSizeY = newPixSizeY;
                                    numLinearPts++;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else 
                            {
                                return false;
                            }
                        }

                        // The horizontal counterpart: a shared pixel Y and projected Y define the
                        // X pixel size under the same exact-equality rule.
                        if (mGCPList[indexA].mPixelCoords.Y == mGCPList[indexB].mPixelCoords.Y &&
                            mGCPList[indexA].mProjectedCoords.Y == mGCPList[indexB].mProjectedCoords.Y)
                        {
                            double pixDiffX = mGCPList[indexB].mPixelCoords.X - mGCPList[indexA].mPixelCoords.X;
                            double projDiffX = mGCPList[indexB].mProjectedCoords.X - mGCPList[indexA].mProjectedCoords.X;
                            if (pixDiffX != 0.0)
                            {
                                newPixSizeX = projDiffX / pixDiffX;
                                if (newPixSizeX == mPixelSizeX || mPixelSizeX == 0.0)
                                {
                                    mPixelSizeX = newPixSizeX;
                                    numLinearPts++;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }

                // A point qualifies when exactly two partners line up with it, one per axis, as at
                // a rectangle corner. With 4 points every point must qualify. With 3 or fewer,
                // non-qualifying points are tolerated as long as at least one qualifies.
                if (numLinearPts != 2)
                {
                    if (mGCPList.Count > 3)
                    {
                        // fail here since in this case, the collinear points test only holds if there are exactly 3 to 4 collinear
                        // points - return failure here (can"t do any rectification since points are degenerate)
                        return false;
                    }
                }
                else
                {
                    includesAxes = true;
                }
            }

            // if no points are collinear, return false
            if (!includesAxes)
            {
                return false;
            }

            // now calc top-left coord from an adjacent point to top-left origin with mPixelSizeX and mPixelSizeY
            mTopLeft.X = mGCPList.Last().mProjectedCoords.X - mGCPList.Last().mPixelCoords.X * mPixelSizeX;
            mTopLeft.Y = mGCPList.Last().mProjectedCoords.Y + mGCPList.Last().mPixelCoords.Y * mPixelSizeY;

            return true;
        }

        // detect cases where user just picked all 4 corners of a rectangular image in the same (clockwise or counterclockwise) fashion - this
        // is too sparse for a 4 term polynomial (we need 6 terms to be able to flip if the user chose the wrong corners), so we switch to affine
        // instead
        private bool CheckForRectanglePoints()
        {
            if (mGCPList.Count != 4) 
            {
                return false;
            }

            // HashSet counts distinct exact values. Any jitter in a coordinate gives a third value
            // and disables the rectangle switch.
            var pixMinMaxX = new HashSet<double>();
            var pixMinMaxY = new HashSet<double>();
            var projMinMaxX = new HashSet<double>();
            var projMinMaxY = new HashSet<double>();

            for (int i = 0; i < mGCPList.Count; i++) 
            {
                pixMinMaxX.Add(mGCPList[i].mPixelCoords.X);
                pixMinMaxY.Add(mGCPList[i].mPixelCoords.Y);
                projMinMaxX.Add(mGCPList[i].mProjectedCoords.X);
                projMinMaxY.Add(mGCPList[i].mProjectedCoords.Y);
            }

            return (pixMinMaxX.Count == 2 && pixMinMaxY.Count == 2 && projMinMaxX.Count == 2 && projMinMaxY.Count == 2);
        }

        /// <summary>
        /// With normalization off, this returns an identity normalizer (offset 0, scale 1).
        /// </summary>
        private Normalizer CalculateNormalizationParameters(bool aUseProj)
        {
            Normalizer retVal = new Normalizer();

            // normalize projected x and y in the range to be from 0 to 1
            if (mSetup.mNormalizeCoords)
            {
                Rectangle2Dd gcpBounds = aUseProj ? mGCPList.GetProjectedBounds() : mGCPList.GetPixelBounds();

                // Only the pixel side includes the image bounds. Pixel inputs across the whole
                // area of interest then fall roughly within 0..1 rather than far outside the
                // fitted range.
                if (!aUseProj && !mImageBounds.IsEmpty()) 
                {
                    gcpBounds.UnionWith(mImageBounds);
                }

                retVal.Calculate(gcpBounds);
            }

            return retVal;
        }

        private bool CalculateHelmertParameters()
        {
            // Each point contributes two rows of four unknowns [a, b, c, d]. The model is X = a*px
            // - b*py + c and Y = b*px + a*py + d, with pixel Y negated when mIsYDown. In the
            // y-down layout the same pairing appears with the sign moved between rows, since the
            // unknown order is shared.
            var eq = MatrixUtils.Create(2 * mGCPList.Count, 4);
            var resultMatrix = MatrixUtils.Create(2 * mGCPList.Count, 1);

            for (int i = 0; i < mGCPList.Count; i++)
            {
                // for each corresponding point, expand it to two equations and two results
                if (mSetup.mIsYDown)
                {
                    // row 1-4
                    eq[2 * i][0] = mGCPList[i].mPixelCoords.X;
                    eq[2 * i][1] = mGCPList[i].mPixelCoords.Y;
                    eq[2 * i][2] = 1.0;
                    eq[2 * i][3] = 0.0;

                    // row 2-4
                    eq[2 * i + 1][0] = -mGCPList[i].mPixelCoords.Y;
                    eq[2 * i + 1][1] = mGCPList[i].mPixelCoords.X;
                    eq[2 * i + 1][2] = 0.0;
                    eq[2 * i + 1][3] = 1.0;
                }
                else
                {
                    // row 1-4
                    eq[2 * i][0] = mGCPList[i].mPixelCoords.X;
                    eq[2 * i][1] = -mGCPList[i].mPixelCoords.Y;
                    eq[2 * i][2] = 1.0;
                    eq[2 * i][3] = 0.0;

                    // row 2-4
                    eq[2 * i + 1][0] = mGCPList[i].mPixelCoords.Y;
                    eq[2 * i + 1][1] = mGCPList[i].mPixelCoords.X;
                    eq[2 * i + 1][2] = 0.0;
                    eq[2 * i + 1][3] = 1.0;
                }

                // row 1-4
                resultMatrix[2 * i][0] = mGCPList[i].mProjectedCoords.X;

                // row 2-4
                resultMatrix[2 * i + 1][0] = mGCPList[i].mProjectedCoords.Y;
            }

            // use a variant of Cramer's rule:  http://mathworld.wolfram.com/simultaneouslinearequations.html
            // this requires three steps -- transpose the matrix for our equations, multiply that matrix by our equations (matrix b),
            // multiply that matrix by our result matrix (matrix a)

            // step 1, transpose our matrix
            // reallocate eq to be 4x|params|
            var etMatrix = MatrixUtils.Create(4, mGCPList.Count * 2);
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 2 * mGCPList.Count; j++)
                {
                    // then copy rows into the columns of the new matrix 
                    etMatrix[i][j] = eq[j][i];
                }
            }

            // step 2, calculate the product of the transposed matrix with our equation matrix 
            var eq2Matrix = MatrixUtils.Create(4, 4);
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++) 
                {
                    eq2Matrix[i][j] = 0.0;
                    for (int k = 0; k < mGCPList.Count * 2; k++)
                    {
                        eq2Matrix[i][j] += etMatrix[i][k] * eq[k][j];
                    }
                }
            }

            // step 3, calculate product with result matrix
            var resMatrix2 = MatrixUtils.Create(4, 1);
            for (int i = 0; i < 4; i++)
            {
                resMatrix2[i][0] = 0.0;
                for (int j = 0; j < mGCPList.Count * 2; j++) 
                {
                    resMatrix2[i][0] += etMatrix[i][j] * resultMatrix[j][0];
                }
            }

            // now use gaussian elimination to solve the linear matrix equation -- it is square so there are 4 equations in 4 unknowns
            // this matches the 4 Helmert rectification parameters

            // forward elimination
            for (int i = 0; i < 3; i++)
            {
                for (int j = i + 1; j < 4; j++)
                {
                    // solve for k at which to subtract each row
                    double k = 0.0;
                    // A zero pivot leaves k at 0 and skips elimination of that column. There is no
                    // row swapping, so a zero on the diagonal leaves the affected parameters at 0.
                    if (eq2Matrix[i][i] != 0.0)
                    {
                        k = eq2Matrix[j][i] / eq2Matrix[i][i];
                    }

                    // subtract each element from each column in the k row
                    for (int p = 0; p < 4; p++)
                    {
                        eq2Matrix[j][p] -= k * eq2Matrix[i][p];
                    }

                    resMatrix2[j][0] -= k * resMatrix2[i][0];
                }
            }

            // back substitution
            for (int i = 0; i < mHelmertParams.Length; i++) 
            {
                mHelmertParams[i] = 0.0;
            }

            if (eq2Matrix[3][3] != 0.0)
            {
                mHelmertParams[3] = resMatrix2[3][0] / eq2Matrix[3][3];
            }

            for (int i = 2; i >= 0; i--)
            {
                double x = 0.0;
                for (int j = i + 1; j < 4; j++)
                {
                    x += eq2Matrix[i][j] * mHelmertParams[j];
                }

                if (eq2Matrix[i][i] != 0.0)
                {
                    mHelmertParams[i] = (resMatrix2[i][0] - x) / eq2Matrix[i][i];
                }
            }

            // sanity check that scale factor is significantly non-zero and we can calculate the results
            if (mHelmertParams[0] == 0.0 || mHelmertParams[1] == 0.0)
            {
                return false;
            }

            return true;
        }

        private bool CalculatePolynomialParameters(double[] aAParams, double[] aBParams, bool aInverse)
        {
            for (int i = 0; i < aAParams.Length; i++) 
            {
                aAParams[i] = 0.0;
            }

            for (int i = 0; i < aBParams.Length; i++) 
            {
                aBParams[i] = 0.0;
            }

            // Six terms (adding x² and y²) require at least 6 points and no 4-point override.
            // Otherwise the model is the 4-term bilinear a + bx + cy + dxy.
            int numParams = IsUsingPoly2N() ? 6 : 4;

            try 
            {

                mPolyNormalizerProj = CalculateNormalizationParameters(true);
                mPolyNormalizerPix = CalculateNormalizationParameters(false);

                var pixXs = new HashSet<double>();
                var pixYs = new HashSet<double>();

                for (int ptIndex = 0; ptIndex < mGCPList.Count; ptIndex++) 
                {
                    pixXs.Add(mGCPList[ptIndex].mPixelCoords.X);
                    pixYs.Add(mGCPList[ptIndex].mPixelCoords.Y);
                }

                // With 2 or fewer distinct pixel X or Y values, the x*y column is a linear
                // combination of the others and the normal matrix is singular.
                bool pixAreHorizLine = (pixXs.Count <= 2 || pixYs.Count <= 2);

                // slightly offset pixel points horizontally because otherwise matrix is always singular -- valid rectification still can be obtained in this case
                double pixOffset = Math.Min(0.001, mGCPList.GetPixelBounds().Width() / 100000);

                double[][] dataPixA = MatrixUtils.Create(mGCPList.Count, 1);
                double[][] dataPixB = MatrixUtils.Create(mGCPList.Count, 1);
                double[][] surfaceEqns = MatrixUtils.Create(mGCPList.Count, numParams);

                for (int ptIndex = 0; ptIndex < mGCPList.Count; ptIndex++)
                {
                    double pixX = 0.0, pixY = 0.0, projX = 0.0, projY = 0.0;

                    mGCPList[ptIndex].mPixelCoords.GetXY(ref pixX, ref pixY);
                    mGCPList[ptIndex].mProjectedCoords.GetXY(ref projX, ref projY);

                    if (ptIndex == 0 && pixAreHorizLine) 
                    {
                        pixX += pixOffset;
                        pixY -= pixOffset;
                    }

                    mPolyNormalizerProj.Normalize(ref projX, ref projY);
                    mPolyNormalizerPix.Normalize(ref pixX, ref pixY);

                    // The forward fit takes pixel as input and projected as output. The inverse
                    // swaps them, so the "pix" variables below hold projected values in that case.
                    if (aInverse) 
                    {
                        // swap values to perform an inverse transformation - for an inverse, the pixel values
                        // will be equal to the equation and the projected coordinates the result
                        double tempX = projX, tempY = projY;
                        projX = pixX;
                        projY = pixY;
                        pixX = tempX;
                        pixY = tempY;
                    }

                    // build up matrix of each point residual - fill each row
                    // for the second data matrix, fill it with the point results using the current row matrix
                    dataPixA[ptIndex][0] = projX;
                    dataPixB[ptIndex][0] = projY;

                    // build up equation matrix for each point residual
                    // for the first data matrix, fill it with the equation results using the current row matrix
                    surfaceEqns[ptIndex][0] = 1.0; //a
                    surfaceEqns[ptIndex][1] = pixX;      // x
                    surfaceEqns[ptIndex][2] = pixY;      // y
                    surfaceEqns[ptIndex][3] = pixX * pixY; // x*y

                    if (numParams == 6)
                    {
                        surfaceEqns[ptIndex][4] = pixX * pixX; // x*x
                        surfaceEqns[ptIndex][5] = pixY * pixY; // y*y
                    }
                }

                // transpose matrix of our equations
                var eqTransposed = MatrixUtils.Transpose(surfaceEqns);

                // matrix mult of eq^t and eq
                // invert matrix of equations and multiply transposed eq from last step
                var s1 = MatrixUtils.Product(MatrixUtils.Inverse(MatrixUtils.Product(eqTransposed, surfaceEqns)), eqTransposed);

                var aResult = MatrixUtils.Product(s1, dataPixA);
                for (int i = 0; i < numParams; i++) 
                {
                    aAParams[i] = aResult[i][0];
                }

                var bResult = MatrixUtils.Product(s1, dataPixB);
                for (int i = 0; i < numParams; i++) 
                {
                    aBParams[i] = bResult[i][0];
                }
            }
            catch 
            {
                return false;
            }

            return true;
        }

        private bool CalculateTriangulationSurfaces()
        {
            var gcpPixels = new HashSet<Point2Dd>();
            var gcpProjs = new HashSet<Point2Dd>();

            // first check for duplicate pixel coordinates (that would otherwise cause duplicate triangles)
            for (int i = 0; i < mGCPList.Count; i++)
            {
                // Only the first occurrence of a pixel position is registered. Its projected
                // position is recorded only when the pixel position was new, so the two sets stay
                // paired.
                if (gcpPixels.Add(mGCPList[i].mPixelCoords)) 
                {
                    gcpProjs.Add(mGCPList[i].mProjectedCoords);
                }
            }

            // set up polynomial rectifier for detecting if we are outside the image - Delaunay triangulation is not useful in that case because
            // it doesn't provide a consistent extrapolation
            Setup setup = new Setup(mSetup);
            // The fallback is forced to the 4-term polynomial whatever the point count, with its
            // own mesh off. With 4 points in a rectangle it still becomes Affine via the rectangle
            // check.
            setup.mMethod = Method.Polynomial;
            setup.mUse4PointPolyOnly = true;
            setup.mForceMesh = false;
            mPolyRectifier = new ImageRectifier(mGCPList, setup);

            // calculate delaunay triangulation list - this should ensure that the image is triangulated enough so 
            // that there aren"t too-large slivers with horrible behavior outside them (obtained by rectifying only
            // near the middle of a map)
            GroundControlPointList gcpList = new GroundControlPointList(mGCPList);

            if (!mImageBounds.IsEmpty())
            {
                // start out with gcp bounds
                Rectangle2Dd gcpBounds = new Rectangle2Dd();
                gcpBounds.SetPoints(mGCPList.First().mPixelCoords, mGCPList.First().mPixelCoords);

                for (int i = 1; i < mGCPList.Count; i++) 
                {
                    Point2Dd pt = mGCPList[i].mPixelCoords;
                    gcpBounds.Left = Math.Min(pt.X, gcpBounds.Left);
                    gcpBounds.Right = Math.Max(pt.X, gcpBounds.Right);
                    gcpBounds.Bottom = Math.Min(pt.Y, gcpBounds.Bottom);
                    gcpBounds.Top = Math.Max(pt.Y, gcpBounds.Top);
                }

                Rectangle2Dd testBounds = new Rectangle2Dd(mImageBounds);
                testBounds.UnionWith(gcpBounds);

                // The area of interest unioned with the control point bounds is grown by a quarter
                // of its size on each side. Example: 1000 x 800 becomes 1500 x 1200.
                double boundsInflateX = (testBounds.Width() / 4);
                double boundsInflateY = (testBounds.Height() / 4);
                testBounds.InflateRect(boundsInflateX, boundsInflateY);

                // add new points to create a mesh across those bounds
                PolyPoint polyBounds = new PolyPoint(testBounds, true);
                for (int i = 1; i < polyBounds.Count; i++)
                {
                    Point2Dd ptA = polyBounds[i - 1];
                    Point2Dd ptB = polyBounds[i];

                    double diffX = ptB.X - ptA.X;
                    double diffY = ptB.Y - ptA.Y;
                    // Two intervals per edge add each corner and each edge midpoint. The closing
                    // point of the polygon repeats the first corner and is rejected as a duplicate
                    // by the hash sets.
                    int numIntervals = 2;

                    for (int ptIndex = 0; ptIndex < numIntervals; ptIndex++)
                    {
                        double x = ptA.X + diffX * ptIndex / numIntervals;
                        double y = ptA.Y + diffY * ptIndex / numIntervals;
                        Point2Dd pixPt = new Point2Dd(x, y);

                        // make sure point isn't within source gcp list
                        int existIndex = 0;

                        for (existIndex = 0; existIndex < mGCPList.Count; existIndex++)
                        {
                            if (mGCPList[existIndex].mPixelCoords.Equals(pixPt))
                            {
                                break;
                            }
                        }

                        if (existIndex >= mGCPList.Count)
                        {
                            // now make sure it projects within bounds
                            mPolyRectifier.SetImageBounds(mImageBounds, mIsImageBoundsPixel);

                            x = pixPt.X;
                            y = pixPt.Y;
                            mPolyRectifier.ProjectPixelToGround(ref x, ref y);

                            // non-ordered hashset can be used here since we aren't interested in a consistent ordering here anyway
                            // (the duplicate points of the image bounds are automatically rejected since they're duplicates of a previous point)
                            if (gcpPixels.Add(pixPt) && gcpProjs.Add(new Point2Dd(x, y)))
                            {
                                var gcp = new GroundControlPoint();
                                gcp.mPixelCoords = pixPt;
                                gcp.mProjectedCoords.SetXY(x, y);
                                gcpList.Add(gcp);
                            }
                        }
                    }
                }
            }

            BuildTriangleList(ref mTriangleList, gcpList);

            return true;
        }

        private void BuildTriangleList(ref TriangleList aTriangleList, GroundControlPointList aGCPList)
        {
            exc.Assert(false);
        }

        // find good triangle to use for the desired coordinate
        private Triangle GetTriangleAtPos(Point2Dd aPoint, bool aIsPixel)
        {
            Triangle retVal = null;

            for (int i = 0; i < mTriangleList.Count; i++)
            {
                var tri = mTriangleList[i];
                var ptList = aIsPixel ? tri.mPixelPoints : tri.mPoints;
                var bounds = aIsPixel ? tri.mPixelBounds : tri.mBounds;

                // The rectangle test is a cheap filter before the polygon test. The first matching
                // triangle in list order wins for points on shared edges.
                if (bounds.IsPointInRect(aPoint) &&
                    ptList.IsPointInPoly(aPoint, true, 1.0E-16))
                {
                    retVal = tri;
                    break;
                }
            }
            return retVal;
        }
        
        private bool IsUsingPoly2N()
        {
            // The rule is tied to the enabled, de-duplicated count, so removing duplicates can
            // switch the model between 6 and 4 terms.
            return (mGCPList.Count >= 6 && !mSetup.mUse4PointPolyOnly);
        }
    }
}

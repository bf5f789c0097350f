/*
 * Georeferenced raster layers, either colour images or elevation grids, are mapped between global
 * coordinates, native projection coordinates and pixel rows and columns. Pixel colours are sampled
 * by nearest-neighbour, bilinear or bicubic resampling, and the visible part is painted into a
 * bitmap. Draw takes the invalid region and CreateBitmap steps through it at pixel centres,
 * sending each sample through GetPixelColor, GlobalToPixel and one resampler built on the abstract
 * image size and the overridable GetRowColColor. For elevation grids, CalculateVerticalPixelScale
 * turns the native bounds and vertical units into pixel sizes in elevation units, which
 * GetVerticalPixelScaleXY and GetSlopeInfo then read. Static state is shared by all instances: the
 * shader table, the selected shared shader and its info, and the list of loaded overlays, which
 * Load and Unload maintain and UpdateSharedShaderInfo scans to set one elevation range for the
 * shader.
 */
using System;
using System.Linq;
using static System.Math;

namespace WelvaZo.Core
{
    public abstract class RasterOverlay : GeographicOverlay
    {
        // ------------------------------------------------
        // constants
        // ------------------------------------------------
        public const int MaxTranslucencyPower = 9;
        /// <summary>
        /// Full opacity on the translucency scale, equal to 2 to the power MaxTranslucencyPower;
        /// SetTranslucency maps 0..512 onto an alpha byte of 0..255.
        /// </summary>
        public const int MaxTranslucencyValue = 512;
        private const double OneThird = 0.3333333333333333;
        private const double OneSixth = 0.16666666666666666;

        // ------------------------------------------------ constructors
        public RasterOverlay (string aFilename) : base(aFilename)
        {
            // Defaults describe an opaque, non-transparent raster with nearest-neighbour sampling
            // and elevation factors of 1. mTranslucency 512 and mAlpha 0xff agree with what
            // SetTranslucency computes for 512, which matters because SetTranslucency skips
            // recomputing alpha when the value does not change.
            mRasterTypeFlags = 0;
            mVerticalUnits = ElevUnits.Unknown;
            mConvertElevToMetersFactor = 1.0F;
            mConvertElevFromMetersFactor = 1.0F;
            mVertPixelScaleVals = new VertPixelScaleVals ();
            mMinSampleValue = 0.0F;
            mMaxSampleValue = 0.0F;
            mResamplingMethod = SamplingMethod.NearestNeighbor;
            mTranslucency = MaxTranslucencyValue;
            mAlpha = 0xff;
            mIsTransparent = false;
            mTransparentColor = Color.Transparent;
            mTransparentColorDistance = 0;
            mAutoCropPolyNative = new PolyPoint ();
            mIgnoreAlphaChannel = false;
            mImageRectifier = null;
            // Both cached factor sets start invalid, so the first pixel/native conversion computes
            // them from the bounds and image size.
            mNativeFactorsValid = false;
            mNativeToRowFactor = 0.0;
            mNativeToColFactor = 0.0;
            mNativePixFactors = new PixToNativeConvertFactors ();
            mChildOverlays = new OverlayList ();
        }

        // ------------------------------------------------
        // image and elevation grid information
        // ------------------------------------------------

        // ------------------------------------------------ GetImageWidth
        public abstract int GetImageWidth ();

        // ------------------------------------------------ GetImageHeight
        public abstract int GetImageHeight ();

        // ------------------------------------------------ SetRasterTypeFlags
        public void SetRasterTypeFlags (RasterTypeFlags aFlags)
        {
            // Only the raw value is stored here. GetRasterTypeFlags rewrites the Image and
            // ElevGrid bits from IsVertical and IsEmptyRaster on every read, so setting those two
            // bits here does not change what callers read back.
            mRasterTypeFlags = aFlags;
        }

        // ------------------------------------------------ GetRasterTypeFlags
        public RasterTypeFlags GetRasterTypeFlags ()
        {
            // Only the Image and ElevGrid bits are rewritten, and all other bits pass through.
            // Example: stored ElevGrid|Density on a non-empty raster whose IsVertical is false
            // reads back as Image|Density. On an empty raster both bits are cleared, whatever
            // IsVertical says.
            RasterTypeFlags flags = mRasterTypeFlags;

            // correct based on whether it's vertical or not
            if (IsVertical () && !IsEmptyRaster())
            {
                flags |= RasterTypeFlags.ElevGrid;
            }
            else
            {
                flags &= ~RasterTypeFlags.ElevGrid;
            }

            if (!IsVertical () && !IsEmptyRaster())
            {
                flags |= RasterTypeFlags.Image;
            }
            else
            {
                flags &= ~RasterTypeFlags.Image;
            }
            return flags;
        }

        // ------------------------------------------------ GetResamplingMethod
        public SamplingMethod GetResamplingMethod ()
        {
            return mResamplingMethod;
        }

        // ------------------------------------------------ SetResamplingMethod
        public void SetResamplingMethod (SamplingMethod aResamplingMethod)
        {
            // Takes effect on the next draw, because GetPixelColor switches on this value for
            // every pixel it samples.
            mResamplingMethod = aResamplingMethod;
        }

        // ------------------------------------------------ AddChildOverlay
        public void AddChildOverlay (GeographicOverlay aChild)
        {
            // The Contains check keeps each child once, so Unload and HandleProjectionChanged
            // reach a child only once per call.
            if (!mChildOverlays.Contains(aChild))                
            {
                mChildOverlays.Add(aChild);
            }
        }

        // ------------------------------------------------ IsTranslucent
        public bool IsTranslucent ()
        {
            // Any value below 512 counts as translucent, and 512, the constructor default, is
            // opaque.
            return (mTranslucency < MaxTranslucencyValue);
        }

        // ------------------------------------------------ GetTranslucency
        public uint GetTranslucency ()
        {
            return mTranslucency;
        }

        // ------------------------------------------------ SetTranslucency
        public void SetTranslucency (uint aTranslucency)
        {
            // Alpha is recomputed only when the value changes. mAlpha therefore keeps matching
            // mTranslucency as long as the two started consistent, as the constructor sets them.
            if (mTranslucency != aTranslucency)
            {
                // Rounded scaling from 0..512 to 0..255: adding half the divisor before dividing
                // rounds to nearest. For example, 256 gives (65280 + 256) / 512 = 128, and 512
                // gives 130816 / 512 = 255 after integer division. The byte cast relies on inputs
                // no larger than 512.
                mTranslucency = aTranslucency;
                // calculate the alpha value in byte form
                mAlpha = (byte)((mTranslucency * 0xff + MaxTranslucencyValue / 2) / MaxTranslucencyValue);
            }
        }

        // ------------------------------------------------ IsTransparent
        public bool IsTransparent ()
        {
            // check if the parent overlay is transparent
            RasterOverlay parent = GetParentOverlay();
            // A parent's setting replaces this overlay's own flag entirely, recursively up the
            // chain, so a child's mIsTransparent is read only when it has no parent.
            if (parent != null)
                return parent.IsTransparent();
            return mIsTransparent;
        }

        // ------------------------------------------------ GetTransparentColor
        public Color GetTransparentColor ()
        {
            // Unlike the transparency flag and distance, the colour is this overlay's own even for
            // a child. CreateBitmap also writes this colour into pixels whose colour lookup fails.
            return mTransparentColor;
        }

        // ------------------------------------------------ SetTransparentColor
        public void SetTransparentColor (Color aColor)
        {
            mTransparentColor = aColor;
        }

        // ------------------------------------------------ GetTransparentColorDistance
        public uint GetTransparentColorDistance ()
        {
            // check if the parent overlay is transparent
            RasterOverlay parent = GetParentOverlay();
            // Same rule as IsTransparent: the topmost ancestor's tolerance wins over every
            // descendant's own value.
            if (parent != null)
            {
                return parent.GetTransparentColorDistance();
            }
            return mTransparentColorDistance;
        }

        // ------------------------------------------------ SetIgnoreAlphaChannel
        public void SetIgnoreAlphaChannel (bool aIgnoreAlphaChannel)
        {
            if (mIgnoreAlphaChannel != aIgnoreAlphaChannel)
            {
                mIgnoreAlphaChannel = aIgnoreAlphaChannel;
            }
        }

        // ------------------------------------------------ GetVerticalUnits
        public ElevUnits GetVerticalUnits ()
        {
            return mVerticalUnits;
        }

        // ------------------------------------------------ SetVerticalUnitString
        public bool SetVerticalUnitString (string aVertUnitStr, bool aMarkDirty = true)
        {
            return true;
        }

        // ------------------------------------------------ ConvertElevationToMeters
        public float ConvertElevationToMeters (float aElev)
        {
            // Multiplies by the factor that SetVerticalUnits derived. ConvertElevationToMeters(1)
            // is used throughout as the size of one elevation unit in meters, for example 0.3048
            // when elevations are in feet.
            return aElev * mConvertElevToMetersFactor;
        }

        // ------------------------------------------------ ConvertElevationFromMeters
        public float ConvertElevationFromMeters (float aElev)
        {
            // Reciprocal of the to-meters factor, so the two conversions undo each other.
            return aElev * mConvertElevFromMetersFactor;
        }

        // ------------------------------------------------ GetCropPolygonAuto
        public PolyPoint GetCropPolygonAuto ()
        {
            return mAutoCropPolyNative;
        }

        // ------------------------------------------------ ForceRectify
        public bool ForceRectify ()
        {
            return false;
        }

        // ------------------------------------------------ GetDrawShader
        public Shader? GetDrawShader (out ShaderInfo aInfo)
        {
            // Three display settings are copied from the map configuration into the static shared
            // info on every call, so all overlays hand out the same current values. The elevation
            // range in the same info is set separately by UpdateSharedShaderInfo.
            mSharedShaderInfo.mIsLightingEnabled = Map.Configuration.EnableHillShading;
            mSharedShaderInfo.mIsWaterEnabled = Map.Configuration.DisplayShaderWaterLevel;
            mSharedShaderInfo.mWaterLevelMeter = Map.Configuration.ShaderWaterLevel;

            aInfo = mSharedShaderInfo;
            // mSharedShader stays null until SetSharedShader has run, which the nullable return
            // type reflects.
            return mSharedShader;
        }

        // ------------------------------------------------ GetVerticalPixelScaleXY
        public void GetVerticalPixelScaleXY (
            ref double aVerticalPixelScaleX, ref double aVerticalPixelScaleY, 
            int aRow, int aCol, bool aAllowMesh = true
        )
        {
            // Starts from the raster-wide scale, and these values are returned unchanged when the
            // scale does not vary.
            aVerticalPixelScaleX = mVertPixelScaleVals.mScaleX;
            aVerticalPixelScaleY = mVertPixelScaleVals.mScaleY;

            if (mVertPixelScaleVals.mScaleVaries)
            {
                // verify there's actually a mesh
                if (aAllowMesh && mVertPixelScaleVals.mScaleMesh != null && mVertPixelScaleVals.mScaleMesh.IsValid())
                {
                    // Use the mesh
                    double pixelX = aCol;
                    double pixelY = aRow;
                    // ProjectPoint overwrites pixelX and pixelY with the local X and Y scales for
                    // that pixel. Only a successful projection short-circuits the geodesic
                    // measurement below.
                    if (mVertPixelScaleVals.mScaleMesh.ProjectPoint(ref pixelX, ref pixelY, true, false))
                    {
                        aVerticalPixelScaleX = pixelX;
                        aVerticalPixelScaleY = pixelY;
                        return; // EXIT POINT
                    }
                }

                // This is the fallback when the mesh is disallowed, absent, invalid or fails to
                // project. It measures the ground distance from this pixel to one neighbour on
                // each axis and expresses it in elevation units. The assert guards the divisions
                // below.
                float convertElevationRatio = ConvertElevationToMeters(1);
                exc.Assert(convertElevationRatio > 0);

                // figure out local pixel count
                // Get the center point of the center cell
                Point2Dd centerPoint = new Point2Dd(aCol, aRow);
                // Converts in place to native coordinates, with X carrying the column and Y the
                // row.
                RowColToNativeProjection(ref centerPoint.X, ref centerPoint.Y);

                // Get another center point
                Point2Dd neighborPoint = new Point2Dd(aCol > 0 ? aCol - 1 : aCol + 1, aRow);
                // Column 0 has no left neighbour, so the right one is used instead; both give a
                // one-pixel spacing.
                RowColToNativeProjection(ref neighborPoint.X, ref neighborPoint.Y);

                double distance = CoordinateTransforms.CalculateGreatCircleDistance(
                    centerPoint, neighborPoint, 
                    GetNativeProjection(), true, true, false
                );

                // A zero distance keeps the raster-wide scale for that axis instead of storing 0.
                if (distance > 0)
                {
                    // Example: neighbours 30 m apart with elevations in feet give 30 / 0.3048 ≈
                    // 98.4, so one pixel spans about 98.4 elevation units.
                    aVerticalPixelScaleX = distance / convertElevationRatio;
                }

                // Get another center point
                neighborPoint.SetXY(aCol, aRow > 0 ? aRow - 1 : aRow + 1);
                // Same measurement along the rows, where row 0 uses row 1 as its neighbour.
                RowColToNativeProjection(ref neighborPoint.X, ref neighborPoint.Y);

                distance = CoordinateTransforms.CalculateGreatCircleDistance(
                    centerPoint, neighborPoint, 
                    GetNativeProjection(), true, true, false
                );

                if (distance > 0)
                {
                    aVerticalPixelScaleY = distance / convertElevationRatio;
                }
            }
            else
            {
                // make sure neither of the mScale values are 0
                exc.Assert(mVertPixelScaleVals.mScaleX != 0);
                // A constant scale of zero would put zero into the divisors that GetSlopeInfo
                // builds from these values.
                exc.Assert(mVertPixelScaleVals.mScaleY != 0);
            }
        }

        // ------------------------------------------------ IsVertical
        virtual public bool IsVertical ()
        {
            // Returning true is what enables the ElevGrid flag, the vertical pixel scale,
            // elevation metadata and inclusion in the shared shader range.
            return false;
        }

        // ------------------------------------------------ GetMinElevation
        virtual public float GetMinElevation ()
        {
            // The base raster reports 0; GetMetadata converts whatever is returned here to meters.
            return 0;
        }

        // ------------------------------------------------ GetMaxElevation
        virtual public float GetMaxElevation ()
        {
            return 0;
        }

        // ------------------------------------------------ SetAutoCropPolygon
        virtual public void SetAutoCropPolygon (PolyPoint aPoly)
        {
            mAutoCropPolyNative = aPoly;
        }

        // ------------------------------------------------ HasMinMaxElevation
        virtual public bool HasMinMaxElevation ()
        {
            // Both conditions are needed. UpdateSharedShaderInfo skips overlays that are not yet
            // loaded, which is why CompleteLoad calls SetLoaded before it.
            return (IsLoaded() && IsVertical());
        }

        // ------------------------------------------------ UpdateSharedShaderInfo
        static protected void UpdateSharedShaderInfo()
        {
            // Takes the union of the meter ranges of every loaded top-level overlay that reports
            // one. Example: ranges [10, 200] and [-5, 150] give [-5, 200]. The found flag seeds
            // the range from the first overlay rather than from 0, which would otherwise pull the
            // minimum down to 0 for terrain that lies entirely above it.
            float newMinElev = 0;
            float newMaxElev = 0;
            bool found = false;

            // process all the overlays
            foreach (RasterOverlay overlay in mLoadedOverlays)
            {
                // ignore child rasters
                if (overlay != null && !overlay.IsChildLayer () && overlay.HasMinMaxElevation ())
                {
                    float overlayMinElev = 0;
                    float overlayMaxElev = 0;

                    if (overlay.GetMinMaxElevForShader (ref overlayMinElev, ref overlayMaxElev))
                    {
                        if (!found)
                        {
                            newMinElev = overlayMinElev;
                            newMaxElev = overlayMaxElev;
                            found = true;
                        }
                        else
                        {
                            // expand the min or max
                            newMinElev = Min(newMinElev, overlayMinElev);
                            newMaxElev = Max(newMaxElev, overlayMaxElev);
                        }
                    }
                }
            }

            // update the shared structure?
            if (found)
            {
                // With no qualifying overlay the previous shared range is kept, not reset.
                mSharedShaderInfo.mMinElevMeter = newMinElev;
                mSharedShaderInfo.mMaxElevMeter = newMaxElev;
            }
        }

        // ------------------------------------------------ GetMinMaxElevForShader
        public virtual bool GetMinMaxElevForShader(ref float aMinElev, ref float aMaxElev)
        {
            // Sample bounds are stored in the raster's own vertical units and converted here, so
            // the shared shader range is always in meters.
            aMinElev = ConvertElevationToMeters(mMinSampleValue);
            aMaxElev = ConvertElevationToMeters(mMaxSampleValue);
            return true;
        }

        // ------------------------------------------------
        // GeographicOverlay overrides
        // ------------------------------------------------

        // ------------------------------------------------ Load
        public override bool Load ()
        {
            // Registers this overlay in the static list that UpdateSharedShaderInfo scans; Unload
            // removes it again.
            RasterOverlay.mLoadedOverlays.Add (this);
            return true;
        }

        // ------------------------------------------------ Unload
        public override void Unload ()
        {
            // unload children
            foreach (GeographicOverlay child in mChildOverlays)
            {
                // Children are unloaded before this overlay leaves the shared list.
                child.Unload ();
            }

            RasterOverlay.mLoadedOverlays.Remove (this);
        }

        // ------------------------------------------------ SetNativeProjection
        public override void SetNativeProjection (Projection aProj)
        {
            // handle projection reset in base class
            base.SetNativeProjection (aProj);

            // The vertical scale depends on the projection's units and bounds, so it is recomputed
            // after the base class installs the new projection. For non-vertical rasters the call
            // returns at once.
            CalculateVerticalPixelScale ();
        }

        // ------------------------------------------------ CalculateBoundingRect
        public override void CalculateBoundingRect ()
        {
            // Only checks the existing native rectangle and asserts when it is empty; no rectangle
            // is computed here.
            if (GetNativeBoundingRect().IsEmpty())
            {
                exc.Assert (false);
            }
        }

        // ------------------------------------------------ Draw
        public override void Draw (RenderState aRenderState)
        {
            System.Diagnostics.Stopwatch totalTime = new();
            totalTime.Start();

            Rectangle2Dd invalidRegionGlobal = new();
            Rectangle2Di invalidRegion = new();
            // Fills the repaint area both in global coordinates and in device pixels.
            CalculateInvalidRect(ref invalidRegionGlobal, ref invalidRegion, false);

            // if the rect is empty, don't draw anything
            if (invalidRegionGlobal.IsEmpty())
            {
                return;
            }

            int areaWidth = invalidRegion.Width();
            int areaHeight = invalidRegion.Height();

            // Global units per output pixel. Example: a global height of 100 over 50 device rows
            // gives rowSpacing 2, and sampling starts at Top - 1, the centre of the first output
            // row.
            double rowSpacing = invalidRegionGlobal.Height() / areaHeight;
            double colSpacing = invalidRegionGlobal.Width() / areaWidth;

            // shift by half a pixel to prevent shifting when zooming
            double startRow = invalidRegionGlobal.Top - (rowSpacing / 2);
            // Rows count down from Top and columns up from Left. This matches CreateBitmap, where
            // row decreases and col increases with each step.
            double startCol = invalidRegionGlobal.Left + (colSpacing / 2);

            System.Diagnostics.Stopwatch bmStopwatch = new();
            bmStopwatch.Start();
            Bitmap bitmap = CreateBitmap(ref aRenderState, areaWidth, areaHeight, startRow, startCol, rowSpacing, colSpacing);
            bmStopwatch.Stop();

            // draw the bitmap
            System.Diagnostics.Stopwatch bltStopwatch = new();
            bltStopwatch.Start();
            int startX = invalidRegion.Left;
            int startY = invalidRegion.Top;
            // The bitmap covers exactly the invalid region, so it is copied to that region's
            // top-left corner at the same size.
            aRenderState.mGC.BitBlt(startX, startY, areaWidth, areaHeight, bitmap);
            bltStopwatch.Stop();

            totalTime.Stop();
        }
        
        // ------------------------------------------------ CompleteLoad
        public override bool CompleteLoad ()
        {
            // Clearing the flag makes RowColToNativeProjection compute the pixel factors from the
            // bounds that exist after loading.
            mNativePixFactors.mIsValid = false;

            if (GetNativeBoundingRect().IsEmpty())
            {
                CalculateBoundingRect();
            }

            //	now update the native to global projection
            HandleProjectionChanged ();

            // The loaded flag must be set before the vertical work below. HasMinMaxElevation,
            // which UpdateSharedShaderInfo checks for every overlay, requires IsLoaded, and
            // NativeProjectionToRowCol only marks its factors valid once the overlay is loaded.
            SetLoaded (true);

            if (IsVertical ())
            {
                // ignore child rasters
                // this fix was originally added to prevent elevation problems caused by driver implementations that
                // do not properly distinguish between vertical layers and layer collections;
                // it also prevents the same layer from being counted twice during a parent layer's load process
                if (!IsChildLayer())
                {
                    UpdateSharedShaderInfo();
                }

                // Child layers still get their own vertical pixel scale, even though they are kept
                // out of the shared range.
                CalculateVerticalPixelScale();
            }

            return true;
        }

        // ------------------------------------------------ HandleProjectionChanged
        public override void HandleProjectionChanged ()
        {
            // handle the reset in the base class
            base.HandleProjectionChanged ();

            // update children
            foreach (GeographicOverlay child in mChildOverlays)
            {
                // Each child is updated after the base class has handled this overlay's own
                // projection change.
                child.HandleProjectionChanged ();
            }
        }

        // ------------------------------------------------ GetMetadata
        /// <summary>
        /// Updates the list with AttrValues, providing metadata about the overlay
        /// </summary>
        public override void GetMetadata (AttrValueList aMetadata)
        {
            // Base entries come first, followed by the pixel dimensions and, for elevation data,
            // the elevation range.
            base.GetMetadata (aMetadata);

            // then add a couple of image related stats for good measure
            aMetadata.Add (new AttrValue ("NUM ROWS", GetImageHeight ().ToString ()));
            aMetadata.Add (new AttrValue ("NUM COLS", GetImageWidth ().ToString ()));

            if (IsVertical ())
            {
                // for vertical overlays, add stats about the elevation range 
                string eleUnitsString = "meter";

                // Values are converted to meters before formatting, which is why the unit label is
                // fixed. With a factor of 1, a value of 1234.5 becomes "1234.500 meter".
                string sMinElevation = string.Format (
                    "{0:0.000} {1}", 
                    ConvertElevationToMeters (GetMinElevation ()),
                    eleUnitsString
                );

                string sMaxElevation = string.Format (
                    "{0:0.000} {1}", 
                    ConvertElevationToMeters (GetMaxElevation ()),
                    eleUnitsString
                );

                aMetadata.Add (new AttrValue ("MIN ELEVATION", sMinElevation));
                aMetadata.Add (new AttrValue ("MAX ELEVATION", sMaxElevation));

                aMetadata.Add (new AttrValue ("ELEVATION UNITS", eleUnitsString));
            }
        }

        // ------------------------------------------------ GetExportBounds
        public override Rectangle2Dd GetExportBounds (bool aNativeCoords = false)
        {
            return base.GetExportBounds (aNativeCoords);
        }

        // ------------------------------------------------ IsRasterOverlay
        public override bool IsRasterOverlay ()
        {
            return true;
        }

        // ------------------------------------------------ IsEmptyRaster
        public virtual bool IsEmptyRaster() { return(false); }

        // ------------------------------------------------ GetSpatialResolution
        virtual public SpatialRes GetSpatialResolution (bool aNativeUnits = false)
        {
            // Returns native or global units per pixel along X and Y, measured on one vertical and
            // one horizontal line through the centre of the bounds. Each axis stays 0 when its
            // line spans no pixels.
            double resX = 0.0;
            double resY = 0.0;

            Rectangle2Dd srcBounds = aNativeUnits ? GetNativeBoundingRect() : GetGlobalBoundingRect();

            // Do two sample points, horizontal and vertical,
            // centered left and right in raster
            for (uint pt = 0; pt < ((aNativeUnits)?1:2); pt++) 
            {
                // Find source row and col for sample pts
                double ptLat1 = srcBounds.Center().X;
                // The first pair runs from top to bottom at the centre X, and the second runs from
                // left to right at the centre Y. The ptLat values carry X and the ptLon values
                // carry Y.
                double ptLon1 = srcBounds.Top;
                double ptLat2 = ptLat1;
                double ptLon2 = srcBounds.Bottom;

                double ptLat3 = srcBounds.Left;
                double ptLon3 = srcBounds.Center().Y;
                double ptLat4 = srcBounds.Right;
                double ptLon4 = ptLon3;

                double hDist = 0.0;
                double vDist = 0.0;

                // handle nonlinear rasters and project coordinates
                if (!aNativeUnits)
                {
                    // Global points are moved into the native projection first, so the pixel
                    // conversion below always works on native coordinates.
                    ProjectGlobalToNative (ref ptLat1, ref ptLon1);
                    ProjectGlobalToNative (ref ptLat2, ref ptLon2);
                    ProjectGlobalToNative (ref ptLat3, ref ptLon3);
                    ProjectGlobalToNative (ref ptLat4, ref ptLon4);
                }
                NativeProjectionToRowCol (ref ptLat1, ref ptLon1);
                NativeProjectionToRowCol (ref ptLat2, ref ptLon2);
                NativeProjectionToRowCol (ref ptLat3, ref ptLon3);
                NativeProjectionToRowCol (ref ptLat4, ref ptLon4);

                // The distances are in pixels, so resolution is extent divided by pixel count.
                // Example: a native width of 3000 over a line spanning 100 columns gives resX 30.
                double dR = MathUtils.Hypot (ptLon1 - ptLon2, ptLat1 - ptLat2);
                if (0.0 != vDist)
                    dR = vDist;

                double dC = MathUtils.Hypot (ptLon3 - ptLon4, ptLat3 - ptLat4);
                if (0.0 != hDist)
                    dC = hDist;

                // Update the spatial resolution
                if (0.0 != dC)
                {
                    // The first non-zero value seeds each axis. With aNativeUnits false the loop
                    // runs twice and Min keeps the smaller result.
                    double tmp = srcBounds.Width () / dC;
                    if (resX == 0.0)
                        resX = tmp;
                    else
                        resX = Min (resX, tmp);
                }

                if (0.0 != dR)
                {
                    double tmp = srcBounds.Height () / dR;
                    if (resY == 0.0)
                        resY = tmp;
                    else
                        resY = Min (resY, tmp);
                }
            }

            return new SpatialRes (resX, resY);
        }

        // ------------------------------------------------ GetPixelSizeMeters
        virtual public SpatialRes GetPixelSizeMeters ()
        {
            // The native units per pixel are converted to meters, a degree of longitude at the
            // latitude of the raster's centre.
            SpatialRes res = GetSpatialResolution (true);
            // Native units per pixel come from the native path of GetSpatialResolution.
            // ConvertDistance then converts each axis separately from the projection's unit to
            // meters.
            Projection proj = GetNativeProjection ();
            return new SpatialRes (
                CoordinateTransforms.ConvertDistance (res.ResX, proj.GetUnit (), Unit.METERS, true, GetNativeBoundingRect (), proj),
                CoordinateTransforms.ConvertDistance (res.ResY, proj.GetUnit (), Unit.METERS, false, GetNativeBoundingRect (), proj));
        }

        // ------------------------------------------------ SetVerticalUnits
        virtual public void SetVerticalUnits (ElevUnits aElevUnits)
        {
            // Only elevation grids, or rasters whose flags read back as zero, get a real unit
            // conversion. Images keep a factor of 1, so their sample values are never scaled.
            mVerticalUnits = aElevUnits;

            if (GetRasterTypeFlags() == 0 || (GetRasterTypeFlags() & RasterTypeFlags.ElevGrid) != 0)
            {
                mConvertElevToMetersFactor = MeasureUtils.ConvertElevation (
                1.0f, aElevUnits, ElevUnits.Meters);
            }
            else
            {
                mConvertElevToMetersFactor = 1.0f;
            }

            // Example: a to-meters factor of 0.3048 gives a from-meters factor of about 3.2808.
            mConvertElevFromMetersFactor = 1.0F / mConvertElevToMetersFactor;
            // Before loading, the scale is left for CompleteLoad to compute.
            if (IsLoaded()) {
                // recalculate any vertical pixel scale values
                CalculateVerticalPixelScale ();
            }
        }

        // ------------------------------------------------ GetChildPositionData
        public virtual bool GetChildPositionData(
            RasterOverlay aChild, double[] aModelTiePoints, double[] aPixelScale
        ) {
            // The base raster supplies no position data for children, so LoadPositionData falls
            // through to its own handling.
            return (false);
        }

        // ------------------------------------------------ GetRowColColor
        public virtual Color GetRowColColor(int aRow, int aCol)
        {
            // The base implementation returns black. The three-argument overload reports failure
            // instead, which the resamplers rely on.
            return new Color(0, 0, 0);
        }

        // ------------------------------------------------ GetRowColColor
        public virtual bool GetRowColColor(int aRow, int aCol, out Color aColor)
        {
            // Returning false marks the pixel as missing. GetPixelColor then fails, and the
            // resamplers substitute the centre colour for neighbours.
            aColor = new Color(0, 0, 0);
            return false;           
        }

        // ------------------------------------------------ GetColorAtCoord
        // gets the color at a given x,y point (required for Tapout and Profile).
        // currently just a thin wrapper around GetRowColColor. (Gets the nearest value to the coordinate.)
        public virtual bool GetColorAtCoord(double aX, double aY, ref Color aColor)
        {
            // Note the argument order: GlobalToPixel takes the Y value first and the X value
            // second.
            double pixelRow = 0;
            double pixelCol = 0;
            if (!GlobalToPixel (aY, aX, ref pixelRow, ref pixelCol))
                return false;

            int row = (int)pixelRow;
            int col = (int)pixelCol;

            aColor = GetRowColColor(row, col);
            return true;
        }

        // ------------------------------------------------ GetElevationAtCoord
        public virtual bool GetElevationAtCoord (double aX, double aY, ref float aElevation) 
        {
            // Only vertical rasters can answer; images return false without any lookup.
            if (!IsVertical ())
                return false;

            double pixelRow = 0;
            double pixelCol = 0;
            if (!GlobalToPixel (aY, aX, ref pixelRow, ref pixelCol))
                return false;

            int row = (int) pixelRow;
            int col = (int) pixelCol;
            int imgHeight = GetImageHeight ();
            int imgWidth = GetImageWidth ();

            // These checks ensure the truncated row and column actually index the grid before
            // GetElevation is called.
            if (row < 0 || row >= imgHeight)
                return false;

            if (col < 0 || col >= imgWidth)
                return false;

            return GetElevation (row, col, ref aElevation);
        }

        // ------------------------------------------------ GetElevation
        virtual public bool GetElevation (int aRow, int aCol, ref float aElev) 
        {
            // The base raster has no samples, so GetSlopeInfo and GetElevationAtCoord fail for it.
            return false;
        }

        // ------------------------------------------------ GetShaderList
        static public ShaderList GetShaderList ()
        {
            // Builds a fresh list on each call and keeps the table order, in which the first entry
            // serves as the default.
            ShaderList listShader = new ShaderList ();
            foreach (var shader in RasterOverlay.mShaderTable) {
                listShader.Add (shader);
            }

            return listShader;
        }

        // ------------------------------------------------ GetShaderDisplayName
        static public string GetShaderDisplayName (string aShaderPersistName) {
            // Linear search by persist name; an unknown name yields an empty string.
            foreach (var shader in RasterOverlay.mShaderTable) {
                if (shader.GetPersistName() == aShaderPersistName)
                    return shader.GetDisplayName();
            }

            return "";
        }

        // ------------------------------------------------ SetSharedShader
        static public void SetSharedShader (string aShaderPersistName) {
            // An unknown name selects the first table entry, so after this call mSharedShader is
            // set to a table entry.
            foreach (var shader in RasterOverlay.mShaderTable) {
                if (shader.GetPersistName() == aShaderPersistName) {
                    mSharedShader = shader;
                    return;
                }
            }

            // the default one we have not found by the persist name
            mSharedShader = RasterOverlay.mShaderTable[0];
        }

        // ------------------------------------------------ GetDefaultShaderPersistName
        static public string GetDefaultShaderPersistName() {
            // The first table entry is the default, matching the fallback in SetSharedShader.
            return mShaderTable[0].GetPersistName();
        }

        // ------------------------------------------------
        // protected methods
        // ------------------------------------------------

        // ------------------------------------------------ CalculateBoundingRectFromTiePoints
        protected void CalculateBoundingRectFromTiePoints (
            double[] aModelTiePoints, double[] aPixelScale
        )
        {
            // Empty rasters have no extent, so for them only the assertion runs and the stored
            // bounding rectangle is left as it was.
            if (!IsEmptyRaster())
            {
                Rectangle2Dd boundsRect = default;
                // Without a rectifier, the extent comes from the tie point and pixel scale; with
                // one, the rectifier computes the box from the image size.
                if (mImageRectifier == null)
                {
                    // aModelTiePoints has pixel center
                    boundsRect = CalculateBoundingRectFromTiePoints(
                        aModelTiePoints, new double[] { aPixelScale[0], aPixelScale[1] }, 
                        GetImageWidth (), GetImageHeight ());
                }
                else
                {
                    // derived from image rectifier
                    boundsRect = mImageRectifier.CalcBoundingBox (GetImageWidth (), GetImageHeight ());
                }
                // Normalize is applied before storing, so both paths store the rectangle in the
                // same form.
                boundsRect.Normalize();
                SetNativeBoundingRect(boundsRect);
            }
            else
            {
                exc.Assert (false);
            }
        }

        // ------------------------------------------------ LoadPositionData
        protected bool LoadPositionData (double[] aModelTiePoints, double[] aPixelScale)
        {
            // A parent that can describe this child takes precedence, but only when a native
            // projection is already set; otherwise the arrays are handled locally.
            RasterOverlay parent = GetParentOverlay ();

            if (parent != null
                && parent.GetChildPositionData (this, aModelTiePoints, aPixelScale)
                && GetNativeProjection () != null)
            {
                return true;
            }

            // With a rectifier, the model position at indices 3 and 4 is replaced by the first
            // control point's projected coordinates. aModelTiePoints must hold at least five
            // elements, and First throws if the rectifier returns no control points.
            if (mImageRectifier != null)
            {
                //rectifier control points are automatically corrected to be pixel centers in the rectifier
                aModelTiePoints[3] = mImageRectifier.GetControlPoints(true).First().mProjectedCoords.X;
                aModelTiePoints[4] = mImageRectifier.GetControlPoints(true).First().mProjectedCoords.Y;
            }

            GetNativeProjection();

            return true;
        }

        /// <summary>
        /// Computes the slope angle in radians and a unit surface normal from the 3x3 neighbourhood
        /// of one cell. Any neighbour that GetElevation cannot supply makes it return false, with
        /// the slope left at 0 and the normal null.
        /// </summary>
        protected bool GetSlopeInfo(int aRow, int aCol, ref float aSlopeRad, out Vector aNormal) 
        {
            aSlopeRad = 0;
            aNormal = null;

            int scaleFactorIndex = 0;   //index into the scale factor tables for mipmapping.
            // Index 0 is the full-resolution level, where the factor equals
            // ConvertElevationToMeters(1).
            double verticalConvertFactor = mVertPixelScaleVals.mConvertFactors[scaleFactorIndex];
            double scaleX = 1;
            double scaleY = 1;
            GetVerticalPixelScaleXY(ref scaleX, ref scaleY, aRow, aCol);

            // Pixel size in elevation units times meters per elevation unit gives pixel size in
            // meters. Example: a 30 m pixel with elevations in feet has scaleX ≈ 98.4, and 98.4 ×
            // 0.3048 = 30.
            double colScale = scaleX * verticalConvertFactor;
            double rowScale = scaleY * verticalConvertFactor;

            // Calc the slope
            float sw = 0, w = 0, nw = 0, s = 0, n = 0, se = 0, e = 0, ne = 0;
            // All eight neighbours must exist, and the first missing one ends the method.
            if (!GetElevation(aRow - 1, aCol - 1, ref nw)) return false;
            if (!GetElevation(aRow - 1, aCol, ref w)) return false;
            if (!GetElevation(aRow - 1, aCol + 1, ref sw)) return false;
            if (!GetElevation(aRow, aCol - 1, ref n)) return false;
            if (!GetElevation(aRow, aCol + 1, ref s)) return false;
            if (!GetElevation(aRow + 1, aCol - 1, ref ne)) return false;
            if (!GetElevation(aRow + 1, aCol, ref e)) return false;
            if (!GetElevation(aRow + 1, aCol + 1, ref se)) return false;

            // Convert from elevation units to meters (we already took care of any conversion factor for pixel scale
            // above, so there is no point in doing it again
            nw = ConvertElevationToMeters(nw);
            w = ConvertElevationToMeters(w);
            sw = ConvertElevationToMeters(sw);
            n = ConvertElevationToMeters(n);
            s = ConvertElevationToMeters(s);
            ne = ConvertElevationToMeters(ne);
            e = ConvertElevationToMeters(e);
            se = ConvertElevationToMeters(se);

            // Each axis is the difference of two opposite columns or rows of three cells, weighted
            // 1, 2, 1. Dividing by 8 times the pixel size in meters gives rise per meter. Example:
            // a plane rising 1 m per column with 1 m pixels gives 4 - (-4) = 8, then 8 / 8 = 1,
            // and a slope of atan(1), which is 45 degrees.
            double rateOfChange1 = (sw + 2*s + se - nw - 2 * n - ne);
            double rateOfChange2 = (ne + 2 * e + se - nw - 2 * w - sw);

            double elevation1 = rateOfChange1 / (8 * colScale);
            double elevation2 = rateOfChange2 / (8 * rowScale);

            aSlopeRad = (float)Atan(Math.Sqrt(elevation1 * elevation1 + elevation2 * elevation2));

            // Now compute the "surface normal" for this pixel, the direction "up" from the surface.
            // This equation assumes that the cell's Z elevation is interpolated bilinearly.
            aNormal = new Vector(n - s, w - e, mVertPixelScaleVals.mConvertFactorsWExag[scaleFactorIndex]);
            // The normal was built from raw neighbour differences in X and Y and the level-0
            // exaggerated factor in Z. Normalizing gives unit length, so only the ratio of those
            // components matters.
            aNormal.Normalize();

            return true;
        }

        // ------------------------------------------------ GlobalToPixel
        protected bool GlobalToPixel (double aGlobalRow, double aGlobalCol, ref double aPixelRow, ref double aPixelCol)
        {
            // lat receives aGlobalCol, the X value, and lon receives aGlobalRow, the Y value;
            // ProjectGlobalToNative takes them in that X, Y order.
            double lat = aGlobalCol;
            double lon = aGlobalRow;

            // convert to native
            if (!ProjectGlobalToNative (ref lat, ref lon))
            {
                return false;
            }

            Rectangle2Dd bounds = GetNativeBoundingRect ();

            // Points outside the native extent are rejected before any pixel arithmetic.
            if (!bounds.IsPointInRect (lat, lon))
            {
                return false;
            }

            int imageWidth = GetImageWidth ();
            int imageHeight = GetImageHeight ();
            // Example: bounds with Left 0 and Top 100, 100 units wide and 100 high, on a 200 by
            // 200 image give 0.5 units per pixel. The point X 10, Y 90 then maps to column 20 and
            // row 20, because rows grow downward from Top.
            double pixelWidth = bounds.Width () / imageWidth;
            double pixelHeight = bounds.Height () / imageHeight;

            aPixelCol = (lat - bounds.Left) / pixelWidth;
            aPixelRow = (bounds.Top - lon) / pixelHeight;
            return true;
        }

        // ------------------------------------------------ RowColToNativeProjection
        protected void RowColToNativeProjection (ref double aX, ref double aY)
        {
            // Inverse of NativeProjectionToRowCol. Without a rectifier, the mapping is linear from
            // the bounds' top-left corner, with X growing and Y falling as columns and rows
            // increase.
            if (mImageRectifier == null)
            {
                if (!mNativePixFactors.mIsValid) {
                    CalculateNativeToPixFactors ();
                }

                Rectangle2Dd bounds = GetNativeBoundingRect ();
                
                aX = bounds.Left + (aX * mNativePixFactors.mPixToNative.X);
                aY = bounds.Top - (aY * mNativePixFactors.mPixToNative.Y);
            }
            else
            {
                mImageRectifier.ProjectPixelToGround (ref aX, ref aY, false);
            }
        }

        // ------------------------------------------------ NativeProjectionToRowCol
        private void NativeProjectionToRowCol (ref double aX, ref double aY)
        {
            // The linear mapping uses its own cached factors, separate from mNativePixFactors. A
            // zero-width or zero-height extent gives a factor of 0, which maps every point to
            // column or row 0.
            if (mImageRectifier == null)
            {
                if (!mNativeFactorsValid)
                {
                    mNativeToColFactor = (GetNativeBoundingRect ().Width () == 0) ? 0 : (GetImageWidth () / GetNativeBoundingRect ().Width ());
                    mNativeToRowFactor = (GetNativeBoundingRect ().Height () == 0) ? 0 : (GetImageHeight () / GetNativeBoundingRect ().Height ());
                    // The cache is marked valid only once the overlay is loaded, so factors
                    // computed while the bounds may still change are recomputed on the next call.
                    mNativeFactorsValid = IsLoaded ();
                }

                aY = (GetNativeBoundingRect ().Top - aY) * mNativeToRowFactor;
                aX = (aX - GetNativeBoundingRect ().Left) * mNativeToColFactor;
            }
            else
            {
                mImageRectifier.ProjectGroundToPixel (ref aX, ref aY, false);
            }
        }

        // ------------------------------------------------ CalculateNativeToPixFactors
        protected void CalculateNativeToPixFactors ()
        {
            // Computes both directions. Each one is skipped when its divisor is zero, leaving the
            // value it already had.
            if (!mNativePixFactors.mIsValid)
            {
                Rectangle2Dd bounds = GetNativeBoundingRect ();
                if (bounds.Width () != 0)
                {
                    mNativePixFactors.mNativeToPix.X = GetImageWidth () / bounds.Width ();
                }
                if (bounds.Height () != 0)
                {
                    mNativePixFactors.mNativeToPix.Y = GetImageHeight () / bounds.Height ();
                }

                if (GetImageHeight () != 0 && GetImageWidth () != 0)
                {
                    mNativePixFactors.mPixToNative.X = bounds.Width () / GetImageWidth ();
                    mNativePixFactors.mPixToNative.Y = bounds.Height () / GetImageHeight ();
                }
            }
        }

        // ------------------------------------------------ CalculateVerticalPixelScale
        protected void CalculateVerticalPixelScale ()
        {
            // Non-vertical rasters return here, since HasMinMaxElevation also requires IsVertical.
            if (!IsVertical () && !HasMinMaxElevation ())
                return;

            // The Reset defaults (scales of 1, no variation) remain when the image has no size or
            // no extent.
            mVertPixelScaleVals.Reset ();

            if (GetImageWidth () == 0 || GetImageHeight () == 0 || GetNativeBoundingRect ().IsEmpty ())
                return;

            Rectangle2Dd projBoundsNative = GetNativeBoundingRect ();
            Projection proj = GetNativeProjection ();
            exc.Assert (proj != null);

            // See what the conversion factor is between the map units and the meters
            double unitconv = ProjectionUtils.GetUnitConversionFactor (proj.GetUnit (), Unit.METERS);

            // Tell whether or not the pixel scale varies across the raster; for linear projections (e.g. UTM) with
            // meters as units, no; otherwise yes
            mVertPixelScaleVals.mScaleVaries = (unitconv == 0 || proj.IsDistortedProjection ());

            // unitconv is the number of meters per native unit; a zero factor is handled with
            // great-circle distances instead. Example: bounds 3000 m wide, elevations in meters
            // and 100 columns give mScaleX = 3000 × 1 / (1 × 100) = 30.
            if (unitconv != 0)
            {
                // We are ignoring the GetNonLinearFactor() on the projection which is supposed to take care of pixel scale
                // inconsistencies in linear projections, because those inconsistencies would cause a vertically exaggerated view
                // to appear distorted

                mVertPixelScaleVals.mScaleX = projBoundsNative.Width () * unitconv;
                mVertPixelScaleVals.mScaleX /= ConvertElevationToMeters (1) * GetImageWidth ();

                mVertPixelScaleVals.mScaleY = projBoundsNative.Height () * unitconv;
                mVertPixelScaleVals.mScaleY /= ConvertElevationToMeters (1) * GetImageHeight ();

                mVertPixelScaleVals.mScale = (mVertPixelScaleVals.mScaleX + mVertPixelScaleVals.mScaleY) / 2.0;
            }
            else
            {
                // Get the great circle distance across the opposite corners, then divide by the ConvertFactor and
                // the hypotenuse of imageWidth and imageHeight for the per-pixel conversion factor
                double distance = CoordinateTransforms.CalculateGreatCircleDistance (
                        projBoundsNative.UpperLeft, projBoundsNative.LowerRight, proj, false, false, false);
                // The diagonal in meters divided by the diagonal in pixels gives an average scale
                // in elevation units per pixel. An image whose diagonal is 0 keeps mScale at 1.
                double hypotenuse = MathUtils.Hypot (GetImageWidth (), GetImageHeight ());
                mVertPixelScaleVals.mScale = 1.0;
                if (hypotenuse > 0)
                {
                    mVertPixelScaleVals.mScale = distance / (ConvertElevationToMeters (1.0f) * hypotenuse);
                }

                distance = CoordinateTransforms.CalculateGreatCircleDistance (
                    projBoundsNative.CenterTop, projBoundsNative.CenterBottom, proj, false, false, false);
                // The centre-line distances give separate Y and X scales, each divided by the
                // pixel count along its own axis.
                mVertPixelScaleVals.mScaleY = distance / (ConvertElevationToMeters (1) * GetImageHeight ());

                distance = CoordinateTransforms.CalculateGreatCircleDistance (
                    projBoundsNative.CenterLeft, projBoundsNative.CenterRight, proj, false, false, false);
                mVertPixelScaleVals.mScaleX = distance / (ConvertElevationToMeters (1) * GetImageWidth ());
            }

            if (mVertPixelScaleVals.mScaleVaries)
            {
                // A 16 by 16 mesh over the pixel range 0..width-1 by 0..height-1 samples the local
                // scale. Its projected bounding rectangle gives the minimum and maximum X and Y
                // scales.
                mVertPixelScaleVals.mScaleMesh = new VertPixScaleMesh(this);
                exc.Assert(mVertPixelScaleVals.mScaleMesh != null);
                mVertPixelScaleVals.mScaleMesh.SetSourceMeshBounds(0, 0, GetImageWidth() - 1, GetImageHeight() - 1);
                mVertPixelScaleVals.mScaleMesh.SetMeshSize(16, 16);
                mVertPixelScaleVals.mScaleMesh.CalculateMesh();

                double minScaleX = 0;
                double maxScaleX = 0;
                double minScaleY = 0;
                double maxScaleY = 0;
                mVertPixelScaleVals.mScaleMesh.GetProjectedBoundingRect(ref minScaleX, ref minScaleY, ref maxScaleX, ref maxScaleY);

                // Test to see if the scale varies by more than 1% across the raster; if not, turn the feature off
                if (minScaleX > 0 && maxScaleX > 0 && minScaleY > 0 && maxScaleY > 0)
                {
                    exc.Assert(maxScaleX >= minScaleX);
                    exc.Assert(maxScaleY >= minScaleY);

                    double offsetX = Math.Abs(maxScaleX - minScaleX);
                    double offsetY = Math.Abs(maxScaleY - minScaleY);
                    // Variation of at most 1% of the maximum, with the raster-wide scale inside
                    // the range, switches per-pixel scaling off. Example: X scales from 29.9 to
                    // 30.1 differ by 0.2, and 0.2 × 100 = 20 ≤ 30.1. If Y passes as well and the
                    // constant scales lie within both ranges, the constant scale is used. Any
                    // non-positive bound keeps mScaleVaries true.
                    if (offsetX * 100 <= maxScaleX && MathUtils.IsValueInRange<double>(mVertPixelScaleVals.mScaleX, minScaleX, maxScaleX) &&
                        offsetY * 100 <= maxScaleY && MathUtils.IsValueInRange<double>(mVertPixelScaleVals.mScaleY, minScaleY, maxScaleY))
                    {
                        mVertPixelScaleVals.mScaleVaries = false;
                    }
                }
            }
            else
            {
                mVertPixelScaleVals.mScaleVaries = false;
            }

            // initialize the rest of the conversion factor structures
            for (int i = 0; i < mVertPixelScaleVals.mConvertFactors.Length; i++) {
                // Each level doubles the meters per elevation unit, so level 3 with feet gives
                // 0.3048 × 8 = 2.4384. The exaggerated table also multiplies by mScale.
                mVertPixelScaleVals.mConvertFactors[i] = ConvertElevationToMeters (1.0f) * (1 << i);
                mVertPixelScaleVals.mConvertFactorsWExag[i] = mVertPixelScaleVals.mScale * mVertPixelScaleVals.mConvertFactors[i];
            }
        }

        // ------------------------------------------------ GetBilinearColor
        protected bool GetBilinearColor(double aRow, double aCol, ref Color aColor) 
        {
            // Bilinear sampling at a fractional pixel position, where the integer part indexes a
            // pixel and .5 is its centre. The pixel containing the point must exist, and any
            // missing neighbour is replaced by that pixel's colour.
            int maxCols = GetImageWidth() - 1;
            int maxRows = GetImageHeight() - 1;

            int row = (int)aRow;
            int col = (int)aCol;

            // Only upper bounds are checked here; what happens at negative indices is left to
            // GetRowColColor.
            if (row > maxRows) return false;
            if (col > maxCols) return false;

            Color center;
            if (!GetRowColColor(row, col, out center)) return false;

            // take half a pixel off of the coordinates to get the upper-left corner of that pixel,
            aRow -= 0.5;
            aCol -= 0.5;

            // Example: aRow 10.7 and aCol 5.2 become 10.2 and 4.7 after the shift. That gives rows
            // 10 and 11 and columns 4 and 5, with newCol 0.7 and newRow 11 - 10.2 = 0.8. Near the
            // edges, Max and Min pin the indices into the image.
            int c1 = Max(0, (int)aCol);
            int c2 = Min(c1 + 1, maxCols);
            int r1 = Max(0, (int)aRow);
            int r2 = Min(r1 + 1, maxRows);

            Color nw;
            if (!GetRowColColor(r1, c1, out nw))
                nw = center;

            Color ne;
            if (!GetRowColColor(r1, c2, out ne))
                ne = center;

            Color se;
            if (!GetRowColColor(r2, c2, out se))
                se = center;
            Color sw;
            if (!GetRowColColor(r2, c1, out sw))
                sw = center;

            double newCol = aCol - c1;
            double newRow = r2 - aRow;

            // Clamping covers positions where pinned indices put the point outside its cell.
            newCol = MathUtils.ClampToRange<double>(newCol, 0, 1);
            newRow = MathUtils.ClampToRange<double>(newRow, 0, 1);

            // for the image, bilinear interpolate the color.
            aColor = RenderUtils.BilinearlyInterpolate(newCol, newRow, nw, ne, se, sw);
            return true;
        }

        // ------------------------------------------------ GetBicubicColor
        protected bool GetBicubicColor(double aRow, double aCol, ref Color aColor) 
        {
            // Bicubic sampling reads the 4 by 4 pixels around the shifted position, from one
            // before to two after on each axis. The pixel containing the point must exist, and any
            // other sample that is out of range or fails takes that pixel's colour.
            int maxCols = GetImageWidth() - 1;
            int maxRows = GetImageHeight() - 1;

            int row = (int)aRow;
            int col = (int)aCol;

            if (row > maxRows) return false;
            if (col > maxCols) return false;

            Color center;
            if (!GetRowColColor(row, col, out center)) return false;

            // take half a pixel off of the coordinates to get the upper-left corner of that pixel,
            aRow -= 0.5;
            aCol -= 0.5;

            // now calculate the non-integral offsets from the start of the bin.
            row = (int)aRow;
            col = (int)aCol;

            // store all the colors in a 32 pixel grid, with the 16 central interpolation points on the bin starting at (1,1) locally.  Don't take the alpha
            // channel into account in this step.
            uint[,] bins = new uint[4, 4];

            int rowOffset = row - 1;
            for (uint i = 0; i < 4; i++)
            {
                int colOffset = col - 1;
                for (uint j = 0; j < 4; j++)
                {
                    Color col1 = center;
                    bool foundCol1 = false;
                    if (MathUtils.InHalfClosedInterval0ToN(rowOffset, maxRows) &&
                        MathUtils.InHalfClosedInterval0ToN(colOffset, maxCols))
                    {
                        foundCol1 = GetRowColColor(rowOffset, colOffset, out col1);
                    }

                    if (foundCol1)
                    {
                        bins[i, j] = col1.GetColorColorRef();
                    }
                    else
                    {
                        bins[i, j] =  center.GetColorColorRef();
                    }

                    colOffset++;
                }
                rowOffset++;
            }

            // Fractional offsets within the cell, used as the cubic parameters on each axis.
            double dx = aCol - col;
            double dy = aRow - row;

            double dxdx = dx * dx;
            double dxdxdx = dxdx * dx;
            double dydy = dy * dy;
            double dydydy = dydy * dy;

            uint newColor = 0;

            // for each color, calculate the new values.
            for (int shift = 0; shift <= 16; shift += 8)
            {
                // Shifts of 0, 8 and 16 process the three lowest bytes of the packed colour one at
                // a time. The top byte is not interpolated and stays zero in newColor.
                double[] horizFits = new double[4];
                    
                // first do it on the horizontal.
                for (uint i = 0; i < 4; i++)
                {
                    // A is the second sample of the row, and B, C and D are taken from the first,
                    // third and fourth samples against it. The coefficient formulas are those of
                    // the cubic through four equally spaced values at -1, 0, 1 and 2, so a dx of 0
                    // returns A.
                    double B = ((bins[i, 0] >> shift) & 0xff) - ((bins[i, 1] >> shift) & 0xff);
                    double C = ((bins[i, 2] >> shift) & 0xff) - ((bins[i, 1] >> shift) & 0xff);
                    double D = ((bins[i, 3] >> shift) & 0xff) - ((bins[i, 1] >> shift) & 0xff);
                    double A = (bins[i, 1] >> shift) & 0xff;

                    double a = -(1.0 / 3.0) * B + C - (1.0 / 6.0) * D;
                    double b = (1.0 / 2.0) * B + (1.0 / 2.0) * C;
                    double c = -(1.0 / 6.0) * B - (1.0 / 2.0) * C + (1.0 / 6.0) * D;
                    double d = A;

                    horizFits[i] = d + a * dx + b * dxdx + c * dxdxdx;
                }

                // now do it on the vertical.
                double B1 = horizFits[0] - horizFits[1];
                // The four row results are combined the same way along the vertical with dy; here
                // the differences are signed doubles.
                double C1 = horizFits[2] - horizFits[1];
                double D1 = horizFits[3] - horizFits[1];
                double A1 = horizFits[1];

                double a1 = -(1.0 / 3.0) * B1 + C1 - (1.0 / 6.0) * D1;
                double b1 = (1.0 / 2.0) * B1 + (1.0 / 2.0) * C1;
                double c1 = -(1.0 / 6.0) * B1 - (1.0 / 2.0) * C1 + (1.0 / 6.0) * D1;
                double d1 = A1;

                double newColorVal = d1 + a1 * dy + b1 * dydy + c1 * dydydy;
                // Any overshoot of the cubic is clamped to a valid byte before packing.
                newColorVal = MathUtils.ClampToRange<double>(newColorVal, 0, 0xff);

                newColor += (uint)((int)newColorVal << shift);
            }

            // newColor holds only the three interpolated bytes.
            aColor.SetColorRef(newColor);
            return true;
        }

        // ------------------------------------------------ CalculateBoundingRectFromTiePoints
        protected static Rectangle2Dd CalculateBoundingRectFromTiePoints (
            double[] aModelTiePoints, double[] aPixelScale, int aPixWidth, int aPixHeight
        )
        {
            // aModelTiePoints is read at indices 0, 1, 3 and 4, and aPixelScale at 0 and 1. The
            // raster position in 0 and 1 is stepped back by the pixel scale from the model
            // position in 3 and 4 to find the top-left corner, with Y decreasing downward.
            exc.Assert (aModelTiePoints != null && aPixelScale != null);
            double tiePointX = aModelTiePoints[0];
            double tiePointY = aModelTiePoints[1];
            // first calculate the corner positions. aModelTiePoints has pixel center
            double xPos1 = aModelTiePoints[3] - tiePointX * aPixelScale[0];
            double yPos1 = aModelTiePoints[4] + tiePointY * aPixelScale[1];
            // Example: raster position 0, 0 at model 500000, 4000000, with scale 30 on a 100 by 50
            // image, gives X from 500000 to 503000 and Y from 3998500 to 4000000.
            double xPos2 = xPos1 + aPixWidth * aPixelScale[0];
            double yPos2 = yPos1 - aPixHeight * aPixelScale[1];

            return new Rectangle2Dd(xPos1, yPos2, xPos2, yPos1);
        }

        //  ------------------------------------------------
        // private methods
        // ------------------------------------------------

        // ------------------------------------------------ CreateBitmap
        private Bitmap CreateBitmap (
            ref RenderState aRenderState, int aWidth, int aHeight, double aStartRow, double aStartCol, double aRowSpacing, double aColSpacing
        )
        {
            // A 32-bit bitmap of the output size is filled one row at a time from a buffer of
            // aWidth packed values that is reused for every row.
            Bitmap bitmap = new();
            bitmap.Create (aWidth, aHeight, 32);

            Color color = new Color(0, 0, 0);
            int colorColorRef = 0;
            int[] tmpColorRefs = new int[aWidth];
            double row = aStartRow;

            for (int iRow = 0; iRow < aHeight; iRow++)
            {
                double col = aStartCol;
                for (int iCol = 0; iCol < aWidth; iCol++)
                {
                    // Pixels outside the raster or without a colour take mTransparentColor.
                    if (!GetPixelColor (ref aRenderState, row, col, ref color))
                        color = mTransparentColor;

                    // Packs A, R, G and B into one int from the high byte down. For example, A
                    // 255, R 16, G 32 and B 48 give 0xFF102030.
                    colorColorRef = color.A;
                    colorColorRef <<= 8;
                    colorColorRef |= color.R;
                    colorColorRef <<= 8;
                    colorColorRef |= color.G;
                    colorColorRef <<= 8;
                    colorColorRef |= color.B;

                    tmpColorRefs[iCol] = colorColorRef;

                    col += aColSpacing;
                }

                bitmap.SetPixelRow (iRow, 0, aWidth, tmpColorRefs);
                // Global Y decreases as output rows go down, so each row steps down by aRowSpacing
                // from the half-pixel-offset start.
                row -= aRowSpacing;
            }

            return bitmap;
        }

        // ------------------------------------------------ GetPixelColor
        private bool GetPixelColor (
            ref RenderState aRenderState,
            double aGlobalRow, double aGlobalCol,
            ref Color aColor
        )
        {
            double pixelRow = 0.0;
            double pixelCol = 0.0;
            // Points outside the raster fail here, before any resampling.
            if (!GlobalToPixel (aGlobalRow, aGlobalCol, ref pixelRow, ref pixelCol))
            {
                return false;
            }

            bool gotColor = false;

            // Nearest neighbour truncates to the containing pixel, while the other two methods
            // take the fractional position.
            switch (mResamplingMethod)
            {
            default:
                // An unknown method leaves gotColor false after the assertion, so the pixel is
                // treated as missing.
                exc.Assert (false);
                break;

            case SamplingMethod.NearestNeighbor:
                gotColor = GetRowColColor ((int)pixelRow, (int)pixelCol, out aColor);
                break;

            case SamplingMethod.BilinearInterpolation:
                gotColor = GetBilinearColor (pixelRow, pixelCol, ref aColor);
                break;

            case SamplingMethod.BicubicInterpolation:
                gotColor = GetBicubicColor (pixelRow, pixelCol, ref aColor);
                break;
            }

            if (!gotColor)
            {
                return false;
            }

            // if translucency is applied, modify the alpha channel
            // prevent the fully transparent pixels from becoming more opaque
            if (IsTranslucent () && aColor.A > 0)
            {
                // Translucency replaces alpha rather than scaling it. Any pixel with alpha above 0
                // gets mAlpha, for example 128 for a translucency of 256.
                aColor.A = mAlpha;
            }

            return true;
        }

        // ------------------------------------------------
        // nested types
        // ------------------------------------------------
        public class SpatialRes
        {
            // ------------------------------------------------ constructors
            public SpatialRes (double aResX, double aResY)
            {
                // Holds a pair of per-pixel resolutions along X and Y in whatever units the
                // producer used. GetSpatialResolution leaves an axis at 0 when it could not
                // measure it.
                ResX = aResX;
                ResY = aResY;
            }
            
            // ------------------------------------------------ properties
            public double ResX { get; set; }
            public double ResY { get; set; }

            // ------------------------------------------------ GetMinRes
            public double GetMinRes ()
            {
                // Returns the smaller, finer value; an unmeasured axis at 0 makes the result 0.
                return Min (ResX, ResY);
            }
        }


        //  ------------------------------------------------
        // protected enums and data structures
        // ------------------------------------------------

        public enum RasterTypeFlags : uint
        {
            /// <summary>
            /// Each flag is a separate bit, so flags combine with | and are tested with &amp;, as
            /// GetRasterTypeFlags and SetVerticalUnits do.
            /// </summary>
            Image = 0x00000001,
            ElevGrid = 0x00000002,
            Density = 0x00000004,
            Roughness = 0x00000008,
            ViewShed = 0x00000010,
            LandCover = 0x00000020,
            PowerGrid = 0x00000040,
            Count = 0x00000080,
            Intensity = 0x00000100,
            NDVI = 0x00000200,
            NDWI = 0x00000400,
            Gravity = 0x00000800,
            Temp = 0x00001000,
            Velocity = 0x00002000,
            UnspecNonElev = 0x00004000,

            // these are the combos used with |
            NoWaterMask = 0x77EC
        };

        public enum SamplingMethod
        {
            NearestNeighbor,
            BilinearInterpolation,
            BicubicInterpolation,
        }

        /// <summary>
        /// Holds the vertical pixel scale that CalculateVerticalPixelScale fills and that
        /// GetVerticalPixelScaleXY and GetSlopeInfo read: constant X and Y scales, their combined
        /// scale, an optional mesh for a varying scale, and per-level conversion tables.
        /// </summary>
        protected class VertPixelScaleVals
        {
            // ------------------------------------------------
            // constants
            // ------------------------------------------------
            const int MaxOffsetShift = 32;

            // ------------------------------------------------
            // data members
            // ------------------------------------------------

            public double[] mConvertFactors;           // do NOT include exaggeration; Assume min of 32 mip map levels
            public double[] mConvertFactorsWExag;      // meters to pixel convert factors; the first is the scale
                                                       // then all other levels. we include mScale because we adjust
                                                       // the converted value with the native Z factor

            public VertPixScaleMesh mScaleMesh = null;
            /// <summary>
            /// Raster-wide scale in elevation units per pixel; it is multiplied into every entry of
            /// mConvertFactorsWExag.
            /// </summary>
            public double mScale;
            /// <summary>
            /// When true, GetVerticalPixelScaleXY looks up or measures the scale for each pixel
            /// instead of returning mScaleX and mScaleY.
            /// </summary>
            public bool mScaleVaries;
            public double mScaleX;
            public double mScaleY;

            // ------------------------------------------------ Cons
            public VertPixelScaleVals ()
            {
                // Both tables have 32 entries, one per level, and are allocated once here; Reset
                // only rewrites their contents.
                mConvertFactors = new double[MaxOffsetShift];
                mConvertFactorsWExag = new double[MaxOffsetShift];
                mScaleMesh = null;
                Reset ();
            }

            // ------------------------------------------------ Reset
            public void Reset ()
            {
                // Reset leaves mScaleMesh in place, so an earlier mesh stays attached until
                // CalculateVerticalPixelScale replaces it. With mScaleVaries false, the mesh is
                // not consulted.
                for (int i = 0; i < MaxOffsetShift; i++)
                {
                    mConvertFactors[i] = 1.0;
                    mConvertFactorsWExag[i] = 0.0;
                }
                mScale = 1.0;
                mScaleVaries = false;
                mScaleX = 1.0;
                mScaleY = 1.0;
            }
        }

        /// <summary>
        /// Linear factors between native units and pixels in both directions, filled by
        /// CalculateNativeToPixFactors; RowColToNativeProjection reads mPixToNative.
        /// </summary>
        protected class PixToNativeConvertFactors
        {
            // ------------------------------------------------ Cons
            public PixToNativeConvertFactors ()
            {
                mIsValid = false;
                mNativeToPix = new Point2Dd ();
                mPixToNative = new Point2Dd ();
            }

            //  ------------------------------------------------
            // data members
            // ------------------------------------------------
            public bool mIsValid;             // lazy allocation; we might never use these, so wait till it the GlobalToPixel is called
	        public Point2Dd mNativeToPix;
	        public Point2Dd mPixToNative;
        };

        // rendering
        static Shader[] mShaderTable = {
            new AtlasShader(),
            new ColorRampShader(),
            new DaylightShader(),
            new GlobalShader(),
            new GradientShader(),
            new HSVShader(),
            new NDVIShader(),
            new NDWIShader(),
            new SlopeShader(),
            new SlopeDirectionShader()
        };
        /// <summary>
        /// Null until SetSharedShader picks an entry; GetDrawShader returns it as it is.
        /// </summary>
        static Shader mSharedShader = null;
        /// <summary>
        /// One info object serves all overlays: GetDrawShader refreshes its display settings, and
        /// UpdateSharedShaderInfo refreshes its elevation range.
        /// </summary>
        static ShaderInfo mSharedShaderInfo = new ShaderInfo();
        /// <summary>
        /// Holds every overlay between its Load and Unload, across all instances.
        /// </summary>
        static RasterOverlayList mLoadedOverlays = new RasterOverlayList();

        // image and elevation grid information
        private RasterOverlay.RasterTypeFlags mRasterTypeFlags;
        /// <summary>
        /// Children reached by Unload and HandleProjectionChanged; AddChildOverlay keeps each one
        /// unique.
        /// </summary>
        protected OverlayList mChildOverlays;
        protected ElevUnits mVerticalUnits;
        /// <summary>
        /// Meters per vertical unit, set by SetVerticalUnits; it stays 1 for images and until units
        /// are set.
        /// </summary>
        protected float mConvertElevToMetersFactor;
        protected float mConvertElevFromMetersFactor;
        protected RasterOverlay.VertPixelScaleVals mVertPixelScaleVals;
        protected float mMinSampleValue;            // the minimum sample value
        protected float mMaxSampleValue;            // the maximum sample value
        protected RasterOverlay.SamplingMethod mResamplingMethod;
        protected uint mTranslucency;               // raster translucency
        /// <summary>
        /// Byte alpha derived from mTranslucency by SetTranslucency and applied to visible pixels
        /// by GetPixelColor.
        /// </summary>
        protected byte mAlpha;
        protected bool mIsTransparent;
        protected Color mTransparentColor;          // a color treated as transparent when displayed
        protected uint mTransparentColorDistance;   // a tolerance for treating colors as transparent
        protected bool mIgnoreAlphaChannel;
        protected PolyPoint mAutoCropPolyNative;
        /// <summary>
        /// When set, pixel/native conversions and the bounding box go through the rectifier instead
        /// of the linear mapping from the bounds.
        /// </summary>
        protected ImageRectifier? mImageRectifier;

        //private fields and methods
        private bool mNativeFactorsValid;
        /// <summary>
        /// Pixels per native unit, used by NativeProjectionToRowCol and trusted only while
        /// mNativeFactorsValid is true.
        /// </summary>
        private double mNativeToRowFactor;
        private double mNativeToColFactor;
        private RasterOverlay.PixToNativeConvertFactors mNativePixFactors;
    }
}

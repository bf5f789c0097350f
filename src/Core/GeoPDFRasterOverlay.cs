/*
 * Renders one GeoPDF page into a bitmap and presents it as a georeferenced raster overlay. Load
 * calls RenderToBitmap, which tries the user-chosen DPI first and then falls back through a list
 * of DPIs until a render stays within the pixel limit. Load then rescales any existing control
 * points to the DPI actually used and fetches the page geo info for that DPI and bitmap size. It
 * sets the native projection before calling CompleteLoad. Pixel reads turn the transparency key
 * colour into Color.Transparent, and CalculateBoundingRect relies on mPageGeoInfo or the
 * rectifier, so it needs a prior successful Load.
 */
using System;
using System.Linq;

namespace WelvaZo.Core
{
  public class GeoPDFRasterOverlay : RasterOverlay
  {
    private GeoPDF.PageGeoInfo mPageGeoInfo;
    private int mDPI;
    private Bitmap mBitmap;

    public GeoPDFRasterOverlay(string aFilename, string aDesc) : base(aFilename)
    {
      SetDescription(aDesc);
      mPageGeoInfo = null;
      mDPI = 0;
      mBitmap = null;
    }

    public bool Load(GeoPDF aGeoPDF, GeoPDFImportOptions aOptions)
    {
      bool lResult = false;
      try
      {
        // Every failure inside this try, including a missing projection, lands in the empty catch
        // below, so callers only see false.
        if (!RenderToBitmap(aGeoPDF, aOptions)) throw new Exception("Failed to render PDF.");

        // set transparency as the top-left pixel for separate layers
        if (aOptions.mLoadSeparateLayers)
        {
          mIsTransparent = true;
          // The top-left pixel's colour becomes the key that pixel reads later map to
          // Color.Transparent.
          mTransparentColor = mBitmap.GetPixel(0, 0, true);
        }

        // apply Departure of actual dpi from calculated dpi to control points
        if (mImageRectifier != null && aOptions.mRenderDPI != 0 && aOptions.mRenderDPI != mDPI)
        {
            // Control points were placed for the requested DPI, so each coordinate is scaled by
            // actual/requested DPI. For example, X=1200 at a requested 600 with 300 achieved gives
            // 1200*300/600=600.
            ImageRectifier.GroundControlPointList lPointList = mImageRectifier.GetControlPoints(true);
            for (int i = 0; i < lPointList.Count; i++)
            {
                lPointList[i].mPixelCoords.X *= mDPI;
                lPointList[i].mPixelCoords.X /= aOptions.mRenderDPI;
                lPointList[i].mPixelCoords.Y *= mDPI;
                lPointList[i].mPixelCoords.Y /= aOptions.mRenderDPI;
            }

            try
            {
                // The rectifier is rebuilt with the original method and Y orientation. If
                // construction throws, mImageRectifier keeps its previous instance.
                ImageRectifier.Setup lSetup = new ImageRectifier.Setup(mImageRectifier.GetMethod());
                lSetup.mIsYDown = mImageRectifier.IsYDown();
                ImageRectifier lImageRectifier = new ImageRectifier(lPointList, lSetup);
                mImageRectifier = lImageRectifier;
            }
            catch { }
        }

        // get the geo geral reference
        mPageGeoInfo = aGeoPDF.GetPageGeoInfo(mDPI, GetImageWidth(), GetImageHeight());

        // use the PDF image rectifier if needed
        if (mImageRectifier == null && mPageGeoInfo.mImageRectifier != null)
        {
          // The page's own rectifier is used only when no rectifier already exists.
          mImageRectifier = new ImageRectifier(mPageGeoInfo.mImageRectifier);
        }

        // check for a valid projection
        if (mPageGeoInfo.mProjection == null)
        {
          // The flag is set before throwing, so it stays set even though the outer catch swallows
          // the exception.
          SetFailLoadProjection(true);
          throw new Exception(string.Format("Unable to create projection for PDF page {0}.", aOptions.mPageNumber));
        }
        SetNativeProjection(mPageGeoInfo.mProjection);

        lResult = CompleteLoad();
      }
      catch { }

      return lResult;
    }

    public override bool IsEmpty()
    {
      // The overlay is non-empty only when both dimensions are positive, which requires a loaded
      // bitmap.
      if (GetImageWidth() > 0 && GetImageHeight() > 0) return false;

      return true;
    }

    public override int GetImageWidth()
    {
      if (mBitmap == null) return 0;

      return mBitmap.Width();
    }

    public override int GetImageHeight()
    {
      if (mBitmap == null) return 0;

      return mBitmap.Height();
    }

    public override Color GetRowColColor(int aRow, int aCol)
    {
      Color lColor = mBitmap.GetPixel(aRow, aCol, true);
      // The key is compared by RGB only.
      if (mIsTransparent && lColor.EqualsRGB(mTransparentColor)) return Color.Transparent;

      return lColor;
    }

    public override bool GetRowColColor(int aRow, int aCol, out Color aColor)
    {
      // A failed read returns false without the transparency substitution.
      if (!mBitmap.GetPixel(aRow, aCol, out aColor)) return false;

      if (mIsTransparent && aColor.EqualsRGB(mTransparentColor)) aColor = Color.Transparent;

      return true;
    }

    public override bool Load()
    {
      exc.Assert(false);

      return false;
    }

    public override void Unload()
    {
      // Unload clears the bitmap and the geo info, so geo lookups need a new Load.
      if (mBitmap != null) mBitmap.Unload();
      mPageGeoInfo = null;
      mBitmap = null;
      base.Unload();
    }

    public override void CalculateBoundingRect()
    {
      Rectangle2Dd lNativeBoundingRect = new Rectangle2Dd();

      int lWidth = GetImageWidth();
      int lHeight = GetImageHeight();

      if (mImageRectifier == null)
      {
        double lUpperLeftX = mPageGeoInfo.mModelTiePoints[0];
        double lUpperLeftY = mPageGeoInfo.mModelTiePoints[1];

        // The tie point pairs pixel ([0],[1]) with model coordinates ([3],[4]). Take a tie pixel
        // of (0,0) at (500000,4000000), a scale of 2 and a 1000x500 image. That gives X from
        // 500000 to 502000 and Y from 3999000 to 4000000.
        double lMinX = mPageGeoInfo.mModelTiePoints[3] - lUpperLeftX * mPageGeoInfo.mPixelScale[0];
        double lMaxY = mPageGeoInfo.mModelTiePoints[4] + lUpperLeftY * mPageGeoInfo.mPixelScale[1];

        double lMaxX = lMinX + lWidth * mPageGeoInfo.mPixelScale[0];
        double lMinY = lMaxY - (lHeight * mPageGeoInfo.mPixelScale[1]);

        lNativeBoundingRect = new Rectangle2Dd(lMinX, lMinY, lMaxX, lMaxY);
      }
      else
      {
        lNativeBoundingRect = mImageRectifier.CalcBoundingBox(lWidth, lHeight);
      }

      SetNativeBoundingRect(lNativeBoundingRect);
    }

    public static bool Export(string aFilename, GeoPDFExportOptions aOptions, RasterOverlayList aOverlays, Rectangle2Dd aExportBounds)
    {
      return false;
    }

    private bool RenderToBitmap(GeoPDF aGeoPDF, GeoPDFImportOptions aOptions)
    {
      mBitmap = null;
      try
      {
        // separate loading starts at 72 dpi
        int[] lDPITryList = { 600, 400, 300, 250, 200, 175, 144, 96, 72, 50, 36, 16, 12, 8 };
        int lStartDPIIndex = aOptions.mLoadSeparateLayers ? 8 : 0;

        int lDPI = aOptions.mRenderDPI;

        bool lForcedFirstTime = false;
        if (aOptions.mUserSelectedDPI && GeoPDF.IsValidRenderDPI(lDPI) && mBitmap == null)
        {
          mDPI = lDPI;
          mBitmap = RenderPageToBitmap(aGeoPDF, aOptions, mDPI, true);
          // The user's DPI is rendered with the size limit bypassed. It is then skipped in the
          // fallback loop.
          lForcedFirstTime = true;
        }

        for (int i = lStartDPIIndex; i < lDPITryList.Length && mBitmap == null; i++)
        {
          if (lForcedFirstTime && lDPITryList[i] == lDPI) continue;
          mDPI = lDPITryList[i];
          mBitmap = RenderPageToBitmap(aGeoPDF, aOptions, mDPI, false);
        }
      }
      catch { }

      return (mBitmap != null);
    }

    private Bitmap RenderPageToBitmap(GeoPDF aGeoPDF, GeoPDFImportOptions aOptions, int aDPI, bool aForceDPI)
    {
      string lFileName = "";
      Bitmap lBitmap = null;
      try
      {
        int lWidth = aGeoPDF.PageWidth();
        int lHeight = aGeoPDF.PageHeight();
        int lRotation = aGeoPDF.PageRotation();

        // swap width and height if rotation = 90 or 270
        if (lRotation == 90 || lRotation == 270)
        {
          int lWidthCopy = lWidth;
          lWidth = lHeight;
          lHeight = lWidthCopy;
        }

        if (aDPI != 72)
        {
          // Page size is in 72-per-inch units, and adding 36 rounds to the nearest pixel. For
          // example, 595 at 300 DPI gives (178500+36)/72=2479.
          lWidth = (lWidth * aDPI + 36) / 72;
          lHeight = (lHeight * aDPI + 36) / 72;
        }

        // check if size is over 100 million pixels
        int N = 100000000;
        // Automatic attempts above 100 million pixels return null, so the caller moves to a lower
        // DPI.
        if (!aForceDPI && (lWidth*lHeight > N)) return null;

        aGeoPDF.SetRenderCropType(QuickPDF.CropType.CropBox);
        lFileName = FileSysUtils.CreateTempFile("bmp");
        if (!aGeoPDF.RenderPageToFile(aDPI, aOptions.mPageNumber, QuickPDF.RenderToFileOptions.BMP, lFileName)) throw new Exception("Failed to render page to bmp file.");
        lBitmap = new Bitmap();
        if (!lBitmap.Load(lFileName)) throw new Exception("Failed to bmp file.");
      }
      catch
      {
        lBitmap = null;
      }

      // The temporary file is deleted whether or not rendering and loading succeeded.
      FileSysUtils.DeleteFile(lFileName);

      return lBitmap;
    }
  }
}

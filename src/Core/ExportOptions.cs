
/*
 * Holds plain option structs for exporting: a base class carries the format tag and the
 * layer-inclusion flags, and each subclass adds option groups for one output type. Each subclass
 * constructor runs the base constructor first and then replaces General.mFormat with its own
 * format. A new instance therefore always starts with complete defaults.
 */
namespace WelvaZo.Core
{
  public class ExportOptions
  {
    /// <summary>
    /// A value type: copying General into a local and changing the copy leaves the options object
    /// unchanged, so set fields through General itself.
    /// </summary>
    public struct GeneralOptions
    {
      public FormatUtils.Format mFormat;
      public bool               mIncludeHiddenLayers;
      public bool               mIncludeRasterLayers;
    }

    /// <summary>
    /// A public field rather than a property, which is what lets constructors and callers assign
    /// General.mFormat in place.
    /// </summary>
    public GeneralOptions General;

    public ExportOptions()
    {
      // Base defaults: the format is Unknown until a subclass sets it, hidden layers are left out
      // and raster layers are included.
      General.mFormat = FormatUtils.Format.Unknown;
      General.mIncludeHiddenLayers = false;
      General.mIncludeRasterLayers = true;
    }
  }

  //////////////////////////////////////////////////////////////////////

  public class TelriRiaPackageExportOptions : ExportOptions
  {
    public struct GeneralGmmpOptions
    {
      public bool  mIncludeViewBounds;
    }

    public struct VectorOptions
    {
      public bool  mDoublePrecision;
      public bool  mEmbedImages;
      public bool  mEmbedAudio;
    }

    public GeneralGmmpOptions  GeneralGmmp;

    public VectorOptions       Vector;

    /// <summary>
    /// base() has already set the General defaults, so only the format changes here; the two layer
    /// flags keep the base values.
    /// </summary>
    public TelriRiaPackageExportOptions() : base()
    {
      General.mFormat = FormatUtils.Format.GMMP;

      GeneralGmmp.mIncludeViewBounds = false;

      Vector.mDoublePrecision = false;
      Vector.mEmbedImages = true;
      Vector.mEmbedAudio = true;
    }
  }

  //////////////////////////////////////////////////////////////////////

  public class GeoPackageExportOptions : ExportOptions
  {
    public struct RasterOptions
    {
      public string                  mTableName;
      public int                     mMaxZoomLevel;
      public int                     mNumZoomLevels;
      public int                     mTileImageSize;
      public FormatUtils.Format      mTileImageFormat;
      public int                     mJpgQuality;
    }

    public struct VectorOptions
    {
      public bool    mExportAreas;
      public bool    mExportLines;
      public bool    mExportPoints;

      public string  mAreaTableName;
      public string  mLineTableName;
      public string  mPointTableName;

      public bool    mSplitByLayer;
    }

    public RasterOptions  Raster;

    public VectorOptions  Vector;

    /// <summary>
    /// Besides the format, this sets defaults for every raster and vector field, so none is left at
    /// its type default.
    /// </summary>
    public GeoPackageExportOptions() : base()
    {
      General.mFormat = FormatUtils.Format.GPKG;

      Raster.mTableName = "tile_data";
      Raster.mMaxZoomLevel = 0;
      Raster.mNumZoomLevels = 5;
      Raster.mTileImageSize = 256;
      Raster.mTileImageFormat = FormatUtils.Format.JPG;
      Raster.mJpgQuality = 75;

      Vector.mExportAreas = true;
      Vector.mExportLines = true;
      Vector.mExportPoints = true;

      // Each table name starts as an empty string rather than null.
      Vector.mAreaTableName = "";
      Vector.mLineTableName = "";
      Vector.mPointTableName = "";

      Vector.mSplitByLayer = true;
    }
  }

  //////////////////////////////////////////////////////////////////////

  public class GeoPDFExportOptions : ExportOptions
  {
    /// <summary>
    /// Dynamic and Undefined share the value 0, so they compare equal and a switch cannot give them
    /// separate cases.
    /// </summary>
    public enum Orientation
    {
      Undefined,
      Dynamic = Undefined,  // chosen from the bounds at export
      Portrait,
      Landscape
    }

    public struct GeoRefOptions
    {
      public bool  mUseAdobeExt;
    }
  
    public struct LayoutOptions
    {
      public Orientation  mOrientation;
      public string       mPageSizeName;
      public int          mDPI;
      public float        mSymbolScale;
      /// <summary>
      /// Filled with a default-constructed rectangle by the constructor below.
      /// </summary>
      public Rectangle2Dd mMarginRect;
    }
    
    public struct RasterOptions
    {
      public bool  mCombineRasterLayers;
      public bool  mUseJPGCompression;
    }
    
    public LayoutOptions   Layout;
    public RasterOptions   Raster;
    public GeoRefOptions   GeoRef;

    /// <summary>
    /// Besides the format, this sets defaults for layout, raster and georeferencing; the
    /// orientation starts at Undefined, which is the same value as Dynamic.
    /// </summary>
    public GeoPDFExportOptions() : base()
    {
      General.mFormat = FormatUtils.Format.PDF;

      Layout.mOrientation = Orientation.Undefined;
      Layout.mPageSizeName = "Letter";
      Layout.mDPI = 0;
      Layout.mSymbolScale = 1.0f;
      Layout.mMarginRect = new Rectangle2Dd();

      Raster.mCombineRasterLayers = false;
      Raster.mUseJPGCompression = true;

      GeoRef.mUseAdobeExt = false;
    }
  }
}

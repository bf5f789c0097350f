using System;
using System.Collections.Generic;

namespace WelvaZo.Core
{
  /// <summary>
  /// Elements are collected in document order into layers and global matrix sets, and CompleteLoad
  /// then fixes axis order and merges each layer's tile limits.
  /// </summary>
  public class WmtsCapabilities : ServerCapabilities
  {
    #region MatrixDef class

    /// <summary>
    /// One zoom level of a tile matrix. Tile limits default to -1, meaning the whole matrix
    /// applies.
    /// </summary>
    public class MatrixDef : IComparable<MatrixDef>
    {
      #region Public fields


      public string mID;                     // identifier code
      public double mScale;                  // map scale = ground distance per map distance * 0.00028 meters
      public Point2Dd mTopLeft;              // top left corner of the matrix
      public int mTileWidth;                 // tile width in pixels
      public int mTileHeight;                // tile height in pixels
      public int mNumTilesX;                 // number of tiles along x axis
      public int mNumTilesY;                 // number of tiles along y axis
      public int mMinTileCol;                // minimum tile column and row, negative indicates that none are specified and they all apply
      public int mMaxTileCol;                // maximum tile column inclusive, negative for default
      public int mMinTileRow;                // minimum tile row, negative indicates default
      public int mMaxTileRow;                // maximum tile row inclusive, negative for default

      #endregion

      // constructors
      public MatrixDef()
      {
        mID = "";
        mScale = 0.0;
        mTopLeft = new Point2Dd();
        mTileWidth = 0;
        mTileHeight = 0;
        mNumTilesX = 0;
        mNumTilesY = 0;
        mMinTileCol = -1;
        mMaxTileCol = -1;
        mMinTileRow = -1;
        mMaxTileRow = -1;
      }
      public MatrixDef(MatrixDef aOther)
      {
        mID = aOther.mID;
        mScale = aOther.mScale;
        // The corner point is copied so that swapping axes on one copy never changes the other.
        mTopLeft = new Point2Dd(aOther.mTopLeft);
        mTileWidth = aOther.mTileWidth;
        mTileHeight = aOther.mTileHeight;
        mNumTilesX = aOther.mNumTilesX;
        mNumTilesY = aOther.mNumTilesY;
        mMinTileCol = aOther.mMinTileCol;
        mMaxTileCol = aOther.mMaxTileCol;
        mMinTileRow = aOther.mMinTileRow;
        mMaxTileRow = aOther.mMaxTileRow;
      }

      // IComparable implementation, sort on total number of pixels
      public int CompareTo(MatrixDef aOther)
      {
        // Note that multiplying directly may result in long integer overflow so convert to long integers first.
        long count0 = mTileWidth * mTileHeight;
        long count1 = aOther.mTileWidth * aOther.mTileHeight;
        // Tile counts are widened to long before multiplying so that large matrices cannot wrap an
        // int.
        long c0 = (long)mNumTilesX * (long)mNumTilesY;
        long c1 = (long)(aOther.mNumTilesX) * (long)(aOther.mNumTilesY);

        // The final product is taken in double so it cannot overflow long however large the counts
        // are. Sorting needs only the order, not exact values.
        double total0 = (double)count0 * (double)c0;
        double total1 = (double)count1 * (double)c1;

        return total0.CompareTo(total1); 
      }

      // function to check for valid tiling subset
      public bool HasTileSubset()
      {
        // True only when both minimums are non-negative and each maximum is at least its minimum.
        // The constructor default of -1 therefore means no subset.
        return (mMinTileCol >= 0 && mMinTileRow >= 0 &&
                mMaxTileCol >= mMinTileCol && mMaxTileRow >= mMinTileRow);
      }

      // function to calculate bounds for the matrix
      public Rectangle2Dd GetBounds(Unit aUnit, bool aFullBounds)
      {
        // pixel size in meters times relationship of meters to input unit
        double radius_meters = CoordinateTransforms.ConvertDistance(1.0, aUnit, Unit.METERS);
        // used 0.28 mm pixel size for TMS, assume dpi of 25.4 and have a 0.28 mm wide pixel, use here to stay consistent
        double mm_per_pixel = 0.00028;
        // The ground size of one pixel in the input unit is the scale denominator times 0.00028 m,
        // divided by meters per unit. E.g. scale 559082264 in meters gives about 156543 m per
        // pixel, so a 256-pixel tile spans about 40,075,000 m.
        double pix_size_meters = mScale * mm_per_pixel / radius_meters;
        // calculate x/y tile size in the input unit
        double pix_size_x = mTileWidth * pix_size_meters;
        double pix_size_y = mTileHeight * pix_size_meters;

        // Limits are used only when full bounds are not requested and HasTileSubset holds. Any
        // default -1 limit falls back to the whole matrix.
        if (!aFullBounds && HasTileSubset())
        {
          // Rows count downward from the top-left corner, so Y falls as the row rises. Maximums
          // are inclusive, hence the +1. E.g. top 100, tile height 10, rows 2..3 give Y from 60 to
          // 80.
          return new Rectangle2Dd(mTopLeft.X + mMinTileCol * pix_size_x, mTopLeft.Y - ((mMaxTileRow + 1) * pix_size_y),
            mTopLeft.X + (mMaxTileCol + 1) * pix_size_x, mTopLeft.Y - mMinTileRow * pix_size_y);
        }
        else
          return new Rectangle2Dd(mTopLeft.X, mTopLeft.Y - mNumTilesY * pix_size_y,
            mTopLeft.X + mNumTilesX * pix_size_x, mTopLeft.Y);
      }
    };

    #endregion MatrixDef class

    #region MatrixDefList class

    // a List descendent used to hold only MatrixDef objects
    public class MatrixDefList : ListEx<MatrixDef>
    {
      // default constructor that calls the base default constructor
      public MatrixDefList()
      {
      }

      // constructor that takes an initial capacity member
      public MatrixDefList(int aCapacity)
        : base(aCapacity)
      {
      }

      // copy constructor
      public MatrixDefList(MatrixDefList aOther)
      {
        // Each element is copied with the MatrixDef copy constructor, so the new list shares no
        // MatrixDef with the source.
        Capacity = aOther.Count;
        foreach (MatrixDef mat_def in aOther)
          Add(new MatrixDef(mat_def));
      }
    };

    #endregion MatrixDefList class

    #region MatrixSet class

    /// <summary>
    /// A named set of zoom levels in one CRS. At layer level it first holds only an ID and limits,
    /// then the full copy made by CompleteLoad.
    /// </summary>
    public class MatrixSet
    {
      #region Public fields


      public string mID;                      // identifier code
      public string mCRS;                     // coordinate reference system
      public MatrixDefList mZoomLevels;       // list of definitions for different resolutions

      #endregion

      // constructors
      public MatrixSet()
      {
        mID = "";
        mCRS = "";
        mZoomLevels = new MatrixDefList();
      }
      public MatrixSet(MatrixSet aOther)
      {
        mID = aOther.mID;
        mCRS = aOther.mCRS;
        // Zoom levels are deep-copied through the MatrixDefList copy constructor.
        mZoomLevels = new MatrixDefList(aOther.mZoomLevels);
      }
    };

    #endregion MatrixSet class

    #region MatrixSetList class

    // a List descendent used to hold only MatrixSet objects
    public class MatrixSetList : ListEx<MatrixSet>
    {
      // default constructor that calls the base default constructor
      public MatrixSetList()
      {
      }

      // constructor that takes an initial capacity member
      public MatrixSetList(int aCapacity)
        : base(aCapacity)
      {
      }
    };

    #endregion MatrixSetList class

    #region FormatTileUrl class

    // class to hold a tile format and corresponding template URL
    public class FormatTileUrl
    {
      #region Public fields


      public string mFormat;
      public string mTemplate;

      #endregion

      // constructors
      public FormatTileUrl()
      {
        mFormat = "";
        mTemplate = "";
      }
    };

    #endregion FormatTileUrl class

    #region FormatTileUrlList class

    // a List descendent used to hold only FormatTileUrls
    public class FormatTileUrlList : ListEx<FormatTileUrl>
    {
      // default constructor that calls the base default constructor
      public FormatTileUrlList()
      {
      }

      // constructor that takes an initial capacity member
      public FormatTileUrlList(int aCapacity)
        : base(aCapacity)
      {
      }
    };

    #endregion FormatTileUrlList class

    #region Dimension class

    public class Dimension
    {
      #region Public fields


      public string mName;
      public string mDefaultVal;                 //desired dimension value, assume maps to correct resources amongst "value" items
      public string mUnits;
      public string mValueRange;                 //set of possible values, fixed discrete or range, if both specified and compatible can choose tile subsets

      #endregion

      // constructors
      public Dimension()
      {
        mName = "";
        mDefaultVal = "";
        mUnits = "";
        mValueRange = "";
      }
    };

    #endregion Dimension class

    #region DimensionList class

    // a List descendent used to hold only Dimension objects
    public class DimensionList : ListEx<Dimension>
    {
      // default constructor that calls the base default constructor
      public DimensionList()
      {
      }

      // constructor that takes an initial capacity member
      public DimensionList(int aCapacity)
        : base(aCapacity)
      {
      }
    };

    #endregion DimensionList class

    #region Layer class

    public class Layer
    {
      #region Public fields

      public string mID;                           // layer ID
      public string mTitle;                        // layer title
      public string mStyle;                        // layer style
      public DimensionList mDimensions;            // dimensions for the layer, possibly allows tile subsets
      public Rectangle2Dd mLatLonBox;              // geographic bounding box, default to maximum possible
      public StringList mFormats;                  // list of image formats
      public FormatTileUrlList mTileUrlList;       // list of template url to use when requesting tiles
      public MatrixSetList mMatrixSetList;         // list of levels of detail

      #endregion

      // constructors
      public Layer()
      {
        mID = "";
        mTitle = "";
        mStyle = "";
        mDimensions = new DimensionList();
        mLatLonBox = new Rectangle2Dd();
        mFormats = new StringList();
        mTileUrlList = new FormatTileUrlList();
        mMatrixSetList = new MatrixSetList();
      }
    };

    #endregion Layer class

    #region LayerList class

    // a List descendent used to hold only Layer objects
    public class LayerList : ListEx<Layer>
    {
      // default constructor that calls the base default constructor
      public LayerList()
      {
      }

      // constructor that takes an initial capacity member
      public LayerList(int aCapacity)
        : base(aCapacity)
      {
      }
    };

    #endregion LayerList class

    #region Protected fields

    protected string mGetTileURL;                  // base URL for GetTile requests
    protected LayerList mLayerList;                // all sever layers
    protected MatrixSetList mMatrixSetList;        // all available matrix set definitions
    protected string mProviderSite;                // homepage URL
    protected string mCurOperationName;            // current operation name, e.g. GetTile

    #endregion

    // constructors
    public WmtsCapabilities()
    {
      Initialize();
    }

    // return the current GetFeatureInfo_URL
    public string GetGetFeatureInfoURL()
    {
      return mGetFeatureInfoURL;
    }

    // return the current GetTile_URL
    public string GetGetTileURL()
    {
      return mGetTileURL;
    }

    // return a reference to the current layer list
    public LayerList GetLayerList()
    {
      return mLayerList;
    }

    // find a layer with the input name, return true if found
    public bool FindLayerByName(string aName, ref Layer aLayer)
    {
      // Matching is on the layer ID, not the title, and ignores case. The first match wins, and
      // aLayer is untouched when none matches.
      for (int layer_num = 0; layer_num < mLayerList.Count; ++layer_num)
      {
        if (String.Compare(mLayerList[layer_num].mID, aName, true) == 0)
        {
          aLayer = mLayerList[layer_num];
          return true;
        }
      }

      return false;
    }

    // load object from a URL (may include parameters) and return success
    public override LoadFromUrlResult LoadFromURL(
      string aURL,
      string aServiceName = "WMTS",
      string aUserName = "",
      string aPassword = "")
    {
      mURL = aURL;
      mServiceName = aServiceName;
      // The service URL serves as the GetTile base until the document supplies a GetTile href.
      mGetTileURL = mURL;
      mUserName = aUserName;
      mPassword = aPassword;

      LoadFromUrlResult resu = LoadFromUrlResult.FailOther;

      // Any exception ends the attempts and returns the result reached so far.
      try
      {
        StringList server_caps_url = BuildServerCapsURL(aURL, aServiceName);
        // The break statements leave only the switch. The loop stops only when a URL loads, so a
        // failure result reflects the last URL tried.
        foreach (string cur_url in server_caps_url)
        {
          // if success decode xml data in stream and break
          // otherwise if authentication error return code and break
          // otherwise try another URL
          switch (ParseFromURL(cur_url, RequestTimeoutMS, mUserName, mPassword))
          {
            case XmlDecoder.ParseFromUrlResult.OK:
              {
                // complete capabilities load and set capabilities
                if (CompleteLoad())
                  resu = LoadFromUrlResult.OK;
                break;
              }

            case XmlDecoder.ParseFromUrlResult.FailDownloadUnauthorized:
              {
                resu = LoadFromUrlResult.FailUnauthorized;
                break;
              }

            default:
              {
                resu = LoadFromUrlResult.FailOther;
                break;
              }
          }

          if (LoadFromUrlResult.OK == resu)
            break;
        }
      }
      catch
      {
      }

      return resu;
    }

    // load object from a file and return success, not normally used
    public override bool LoadFromFile(string aFilename, string aURL, string aServiceName = "WMS") 
    {
      mURL = aURL;
      mServiceName = aServiceName;
      mGetTileURL = mURL;
      mUserName = "";
      mPassword = "";

      bool success = false;

      // Any exception reports failure.
      try
      {
        if (ParseFromFile(aFilename))
          success = CompleteLoad();
      }
      catch
      {
      }

      return success;

    }

    // open file for writing and write server capabilities from a URL for later loading from file, return success
    public override bool SaveToFile(
      string aFilename,
      string aURL,
      string aServiceName = "WMS",
      string aUserName = "",
      string aPassword = "")
    {
      bool success = false;
      
      try
      {
        // download and save capabilities
        StringList server_caps_url = BuildServerCapsURL(aURL, aServiceName);
        string caps_url = "";
        foreach (string cur_url in server_caps_url)
        {
          // Candidates are tried in order, and the first that parses is downloaded again into the
          // file.
          if (ParseFromURL(cur_url, RequestTimeoutMS, aUserName, aPassword) == XmlDecoder.ParseFromUrlResult.OK)
          {
            caps_url = cur_url;
            break;
          }
        }

        // write capabilities to file
        if (!String.IsNullOrEmpty(caps_url))
        {
          if (WebUtils.DownloadFile(caps_url, aFilename, 3000, aUserName, aPassword) == WebUtils.DownloadResult.OK)
            success = true;
        }
      }
      catch
      {
      }

      return success;
    }

    // build list of possible server capability URLs
    public static StringList BuildServerCapsURL(string aURL, string aServiceName = "WMTS")
    {
      // create list of URLs
      StringList url_list = new StringList();
      string service_to_strip = aServiceName;
      // Parameters appended to the service name are split off and carried into every candidate
      // URL, leaving the bare name.
      AttrValueList url_parms = WebUtils.ParseParamValue(ref service_to_strip);
      // An empty remainder falls back to WMTS.
      if (String.IsNullOrEmpty(service_to_strip))
        service_to_strip = "WMTS";

      AttrValueListList test_parms = new AttrValueListList();
      // Two candidates are built: the same request without and then with Version=1.0.0.
      for (int i = 0; i < 2; ++i)
      {
        AttrValueList cur_parms = new AttrValueList(url_parms);
        cur_parms.Add("REQUEST", "GetCapabilities", false);
        cur_parms.Add("SERVICE", "WMTS", false);
        // ServiceName is sent only for a service other than WMTS. It carries the name as passed
        // in, with any parameters still attached.
        if (String.Compare(service_to_strip, "WMTS", true) != 0)
          cur_parms.Add("ServiceName", aServiceName, true);

        // add version if second attempt
        if (1 == i)
          cur_parms.Add("Version", "1.0.0", true);

        test_parms.Add(cur_parms);
      }

      StringSet used_urls = new StringSet();  // prevent duplicates
      for (int i = 0; i < test_parms.Count; ++i)
      {
        AttrValueList cur_parms = test_parms[i];
        string cur_url = WebUtils.BuildURL(aURL, cur_parms);
        // Identical URLs are kept only once.
        if (used_urls.Add(cur_url))
          url_list.Add(cur_url);
      }

      return url_list;
    }

    public static StringList GetCompatibleProjections(Layer aLayer)
    {
      StringList list = new StringList();
      foreach (MatrixSet mat_set in aLayer.mMatrixSetList)
      {
        string type = mat_set.mCRS;
        // Only the geographic WGS84 code and the Mercator codes are accepted, compared
        // case-insensitively. The order follows the layer's sets, and repeats are kept.
        if (String.Compare(type, "EPSG:4326", true) == 0)
          list.Add(type);
        else if (String.Compare(type, "EPSG:3395", true) == 0)
          list.Add(type);
        else if (String.Compare(type, "EPSG:3857", true) == 0)
          list.Add(type);
        else if (String.Compare(type, "EPSG:3785", true) == 0)
          list.Add(type);
        else if (String.Compare(type, "EPSG:900913", true) == 0)
          list.Add(type);
      }

      return list;
    }

    public static StringList GetCompatibleFormats(Layer aLayer)
    {
      StringList list = new StringList();
      foreach (string format in aLayer.mFormats)
      {
        // PNG and JPEG, spelled jpg or jpeg, pass, and the string is kept as the server wrote it.
        if (String.Compare(format, "image/png", true) == 0)
          list.Add(format);
        else if (String.Compare(format, "image/jpg", true) == 0 ||
                 String.Compare(format, "image/jpeg", true) == 0)
          list.Add(format);
      }

      return list;
    }


    #region ServerCapabilities overrides


    // initialize the object to a default state
    protected override void Initialize()
    {
      // The version is replaced by the root version attribute or ServiceTypeVersion when either is
      // present.
      mVersion = "1.0.0";
      mGetTileURL = "";
      mLayerList = new LayerList();
      mMatrixSetList = new MatrixSetList();
      mProviderSite = "";
      mCurOperationName = "";
    }


    // handle the start of an XML element
    protected override void StartElement(XmlDecoder.Element aElement)
    {
      AttrValueList attrList = aElement.mAttrValList;
      string elem_name = XmlDecoder.RemoveTagPrefix(aElement.mName);

      // Layer elements inside the contents section
      if (String.Compare(elem_name, "Layer", true) == 0 && IsInTag("Contents", true))
      {
        // Each start tag appends a new object, and EndElement fills the Last() entry, so child
        // values always go to the most recently opened element.
        mLayerList.Add(new Layer());
      }

      // TileMatrix positions matrix sizes in a matrix set
      else if (String.Compare(elem_name, "TileMatrix", true) == 0 && IsInTag("TileMatrixSet", true))
      {
        exc.Assert(!mMatrixSetList.IsEmpty());
        // The enclosing TileMatrixSet start tag has already appended the set this level joins.
        mMatrixSetList.Last().mZoomLevels.Add(new MatrixDef());
      }
      // TileMatrixSet holds supported matrix definitions
      else if (String.Compare(elem_name, "TileMatrixSet", true) == 0 && !IsInTag("TileMatrixSetLink", true))
      {
        // A TileMatrixSet inside a TileMatrixSetLink is only a name reference. It is handled when
        // it ends, in EndElement.
        mMatrixSetList.Add(new MatrixSet());
      }
      // TileMatrixLimits indicates available tiles within a matrix
      else if ((String.Compare(elem_name, "TileMatrixLimits", true) == 0) && 
               String.Compare(GetParentElement(true), "TileMatrixSetLimits", true) == 0 && String.Compare(GetGrandParentElement(true), "TileMatrixSetLink", true) == 0 && IsInTag("Layer", true))
      {
        exc.Assert(!mLayerList.IsEmpty());
        exc.Assert(!mLayerList.Last().mMatrixSetList.IsEmpty());
        mLayerList.Last().mMatrixSetList.Last().mZoomLevels.Add(new MatrixDef());
      }
      // ResourceURL include URL for each desired tile format
      else if ((String.Compare(elem_name, "ResourceURL", true) == 0) && String.Compare(GetParentElement(true), "Layer", true) == 0)
      {
        FormatTileUrl tile_url = new FormatTileUrl();
        tile_url.mFormat = attrList.GetAttributeValue("format");
        tile_url.mTemplate = attrList.GetAttributeValue("template");

        // add URL only if image tile type
        string res_type = attrList.GetAttributeValue("resourceType");
        // A missing resourceType counts as a tile. Entries lacking either format or template are
        // dropped.
        if ((String.IsNullOrEmpty(res_type) || String.Compare(res_type, "tile", true) == 0) &&
             !String.IsNullOrEmpty(tile_url.mFormat) && !String.IsNullOrEmpty(tile_url.mTemplate))
        {
          exc.Assert(!mLayerList.IsEmpty());
          mLayerList.Last().mTileUrlList.Add(tile_url);
        }
      }
      // Dimension indicates possible subsets
      else if ((String.Compare(elem_name, "Dimension", true) == 0) && String.Compare(GetParentElement(true), "Layer", true) == 0)
      {
        exc.Assert(!mLayerList.IsEmpty());
        mLayerList.Last().mDimensions.Add(new Dimension());
      }

      // get op name
      if (String.Compare(elem_name, "Operation", true) == 0)
        mCurOperationName = attrList.GetAttributeValue("name");

      // get provider site
      if (String.Compare(elem_name, "ProviderSite", true) == 0)
        mProviderSite = attrList.GetAttributeValue("xlink:href");

      // loop through attributes
      for (int i = 0; i < attrList.Count; ++i)
      {
        // get attribute name and value
        string attr_name = XmlDecoder.RemoveTagPrefix(attrList[i].Name);
        string attr_value = attrList[i].Value;

        // process operation get ref
        if (String.Compare(elem_name, "Get", true) == 0 && IsInTag("Operation", true) && String.Compare(attr_name, "href", true) == 0)
        {
          if (String.Compare(mCurOperationName, "GetTile", true) == 0)
            mGetTileURL = attr_value;
          else if (String.Compare(mCurOperationName, "GetFeatureInfo", true) == 0)
            mGetFeatureInfoURL = attr_value;
        }
        // get wmt version
        else if (String.Compare(elem_name, "WMTS_Capabilities", true) == 0 && 
                 String.Compare(attr_name, "version", true) == 0)
        {
          mVersion = attr_value;
        }
      }
    }


    // handle the end of an XML element
    protected override void EndElement(XmlDecoder.Element aElement)
    {
      // Values are taken when an element closes, because only then is its text complete.
      string elem_data = aElement.mText;
      string parent_elem = GetParentElement(true);
      string elem_name = XmlDecoder.RemoveTagPrefix(aElement.mName);

      // Layer fields count only inside Contents, matching where StartElement creates layers.
      bool in_layer = IsInTag("Layer", true) && IsInTag("Contents", true);
      exc.Assert(!in_layer || !mLayerList.IsEmpty());

      bool in_matrix_def = IsInTag("TileMatrix", true);
      exc.Assert(!in_matrix_def || (!mMatrixSetList.IsEmpty() && !mMatrixSetList.Last().mZoomLevels.IsEmpty()));

      // process service type version
      if (String.Compare(elem_name, "ServiceTypeVersion", true) == 0 && IsInTag("ServiceIdentification", true))
      {
        mVersion = elem_data;
      }

      // process ID
      else if (String.Compare(elem_name, "Identifier", true) == 0)
      {
        if (String.Compare(parent_elem, "TileMatrixSet", true) == 0)
        {
          exc.Assert(!mMatrixSetList.IsEmpty());
          mMatrixSetList.Last().mID = elem_data;
        }
        else if (String.Compare(parent_elem, "TileMatrix", true) == 0)
        {
          exc.Assert(!mMatrixSetList.IsEmpty());
          exc.Assert(!mMatrixSetList.Last().mZoomLevels.IsEmpty());
          mMatrixSetList.Last().mZoomLevels.Last().mID = elem_data;
        }
        else if (String.Compare(parent_elem, "Layer", true) == 0)
        {
          exc.Assert(!mLayerList.IsEmpty());
          mLayerList.Last().mID = elem_data;
        }
        else if (String.Compare(parent_elem, "Style", true) == 0 && String.Compare(GetGrandParentElement(true), "Layer", true) == 0)
        {
          exc.Assert(!mLayerList.IsEmpty());
          // Only the first style identifier of a layer is kept.
          if (String.IsNullOrEmpty(mLayerList.Last().mStyle))                 // get the first style identifier
            mLayerList.Last().mStyle = elem_data;
        }
        else if (String.Compare(parent_elem, "Dimension", true) == 0 && String.Compare(GetGrandParentElement(true), "Layer", true) == 0)
        {
          exc.Assert(!mLayerList.IsEmpty());
          exc.Assert(!mLayerList.Last().mDimensions.IsEmpty());
          mLayerList.Last().mDimensions.Last().mName = elem_data;
        }

      }

      // process dimension default value
      else if ((String.Compare(elem_name, "Default", true) == 0) && (String.Compare(parent_elem, "Dimension", true) == 0) && in_layer)
      {
        exc.Assert(!mLayerList.IsEmpty());
        exc.Assert(!mLayerList.Last().mDimensions.IsEmpty());
        mLayerList.Last().mDimensions.Last().mDefaultVal = elem_data;
      }

      // process dimension value
      else if ((String.Compare(elem_name, "Value", true) == 0) && (String.Compare(parent_elem, "Dimension", true) == 0) && in_layer)
      {
        exc.Assert(!mLayerList.IsEmpty());
        exc.Assert(!mLayerList.Last().mDimensions.IsEmpty());
        // The first Value becomes the default when no Default has been read yet, though a later
        // Default still overwrites it. mValueRange keeps only the last Value.
        if (String.IsNullOrEmpty(mLayerList.Last().mDimensions.Last().mDefaultVal))
          mLayerList.Last().mDimensions.Last().mDefaultVal = elem_data;    // use first value as default
        mLayerList.Last().mDimensions.Last().mValueRange = elem_data;
      }

      // process dimension units
      else if ((String.Compare(elem_name, "UOM", true) == 0) &&
               (String.Compare(parent_elem, "Dimension", true) == 0) && in_layer)
      {
        exc.Assert(!mLayerList.IsEmpty());
        exc.Assert(!mLayerList.Last().mDimensions.IsEmpty());
        mLayerList.Last().mDimensions.Last().mUnits = elem_data;
      }

      // process title
      else if (String.Compare(elem_name, "Title", true) == 0)
      {
        if (String.Compare(parent_elem, "ServiceIdentification", true) == 0)
          mTitle = elem_data;
        else if (String.Compare(parent_elem, "Layer", true) == 0)
        {
          exc.Assert(!mLayerList.IsEmpty());
          mLayerList.Last().mTitle = elem_data;
        }
      }

      // process bounding box
      else if (in_layer && (String.Compare(elem_name, "LowerCorner", true) == 0) &&
               (String.Compare(parent_elem, "WGS84BoundingBox", true) == 0 ||
                  String.Compare(parent_elem, "WGS4326BoundingBox", true) == 0))
      {
        // The corner must split into exactly two numbers, read as longitude then latitude.
        // Otherwise that side of the box keeps its default.
        StringList parts = StringUtils.ParseDelimitedString(elem_data, ' ', false, true, false, true);
        if (2 == parts.Count)
        {
          exc.Assert(!mLayerList.IsEmpty());
          mLayerList.Last().mLatLonBox.Left = StringUtils.GetDouble(parts.First());
          mLayerList.Last().mLatLonBox.Bottom = StringUtils.GetDouble(parts[1]);
        }
      }
      else if (in_layer && (String.Compare(elem_name, "UpperCorner", true) == 0) &&
               (String.Compare(parent_elem, "WGS84BoundingBox", true) == 0 ||
                  String.Compare(parent_elem, "WGS4326BoundingBox", true) == 0))
      {
        StringList parts = StringUtils.ParseDelimitedString(elem_data, ' ', false, true, false, true);
        if (2 == parts.Count)
        {
          exc.Assert(!mLayerList.IsEmpty());
          mLayerList.Last().mLatLonBox.Right = StringUtils.GetDouble(parts.First());
          mLayerList.Last().mLatLonBox.Top = StringUtils.GetDouble(parts[1]);
        }
      }

      // process format
      else if (in_layer && (String.Compare(elem_name, "Format", true) == 0))
      {
        exc.Assert(!mLayerList.IsEmpty());
        mLayerList.Last().mFormats.Add(elem_data);
      }

      // process tile matrix set link
      else if (in_layer && (String.Compare(elem_name, "TileMatrixSet", true) == 0) &&
               String.Compare(parent_elem, "TileMatrixSetLink", true) == 0)
      {
        exc.Assert(!mLayerList.IsEmpty());
        // The link creates a layer-level set holding only the ID, and CompleteLoad later swaps in
        // the full global definition.
        mLayerList.Last().mMatrixSetList.Add(new MatrixSet());
        mLayerList.Last().mMatrixSetList.Last().mID = elem_data;
      }

      // process tile matrix limits
      else if (in_layer && (String.Compare(parent_elem, "TileMatrixLimits", true) == 0) && 
                            String.Compare(GetGrandParentElement(true), "TileMatrixSetLimits", true) == 0)
      {
        exc.Assert(!mLayerList.IsEmpty());
        exc.Assert(!mLayerList.Last().mMatrixSetList.IsEmpty());
        exc.Assert(!mLayerList.Last().mMatrixSetList.Last().mZoomLevels.IsEmpty());
        MatrixDef last_matrix = mLayerList.Last().mMatrixSetList.Last().mZoomLevels.Last();

        // Inside TileMatrixLimits, the TileMatrix element names the level these limits apply to,
        // which CompleteLoad matches by ID.
        if (String.Compare(elem_name, "TileMatrix", true) == 0)
          last_matrix.mID = elem_data;
        else if (String.Compare(elem_name, "MinTileRow", true) == 0)
          last_matrix.mMinTileRow = StringUtils.GetInt32(elem_data);
        else if (String.Compare(elem_name, "MaxTileRow", true) == 0)
          last_matrix.mMaxTileRow = StringUtils.GetInt32(elem_data);
        else if (String.Compare(elem_name, "MinTileCol", true) == 0)
          last_matrix.mMinTileCol = StringUtils.GetInt32(elem_data);
        else if (String.Compare(elem_name, "MaxTileCol", true) == 0)
          last_matrix.mMaxTileCol = StringUtils.GetInt32(elem_data);
      }

      // process matrix set projection/CRS
      else if (String.Compare(elem_name, "SupportedCRS", true) == 0)
      {
        if (String.Compare(parent_elem, "TileMatrixSet", true) == 0)
        {
          exc.Assert(!mMatrixSetList.IsEmpty());
          mMatrixSetList.Last().mCRS = elem_data;
        }
      }

      // process matrix scale denominator
      else if (in_matrix_def && String.Compare(elem_name, "ScaleDenominator", true) == 0)
      {
        mMatrixSetList.Last().mZoomLevels.Last().mScale = StringUtils.GetDouble(elem_data);
      }

      // process matrix top left corner
      else if (in_matrix_def && String.Compare(elem_name, "TopLeftCorner", true) == 0)
      {
        StringList parts = StringUtils.ParseDelimitedString(elem_data, ' ', false, true, false, true);
        if (2 == parts.Count)
        {
          // The corner is stored in document order, and CompleteLoad decides whether X and Y must
          // be swapped.
          mMatrixSetList.Last().mZoomLevels.Last().mTopLeft.SetXY(StringUtils.GetDouble(parts[0]), StringUtils.GetDouble(parts[1]));
        }
      }

      // process matrix tile width
      else if (in_matrix_def && String.Compare(elem_name, "TileWidth", true) == 0)
      {
        mMatrixSetList.Last().mZoomLevels.Last().mTileWidth = StringUtils.GetInt32(elem_data);
      }

      // process matrix tile height
      else if (in_matrix_def && String.Compare(elem_name, "TileHeight", true) == 0)
      {
        mMatrixSetList.Last().mZoomLevels.Last().mTileHeight = StringUtils.GetInt32(elem_data);
      }

      // process matrix width
      else if (in_matrix_def && String.Compare(elem_name, "MatrixWidth", true) == 0)
      {
        mMatrixSetList.Last().mZoomLevels.Last().mNumTilesX = StringUtils.GetInt32(elem_data);
      }

      // process matrix height
      else if (in_matrix_def && String.Compare(elem_name, "MatrixHeight", true) == 0)
      {
        mMatrixSetList.Last().mZoomLevels.Last().mNumTilesY = StringUtils.GetInt32(elem_data);
      }

      // process service exception
      else if (String.Compare(elem_name, "Format", true) == 0 && 
               String.Compare(parent_elem, "Exception", true) == 0 && String.IsNullOrEmpty(mServiceException))
      {
        mServiceException = elem_data;
      }

    }


    #endregion ServerCapabilities overrides


    // done after both capabilities and projections have been downloaded, true if load complete
    private bool CompleteLoad()
    {
      bool success = false;
      // A document with no layers fails even if it parsed. With layers, the load succeeds even
      // when no matrix set ID matches.
      if (!mLayerList.IsEmpty())
      {
        // check for matrix sets in wrong order
        for (int ms = 0; ms < mMatrixSetList.Count; ++ms)
        {
          if (!mMatrixSetList[ms].mZoomLevels.IsEmpty())
          {
            Projection proj = PRJFile.GetProjectionFromSRS(mMatrixSetList[ms].mCRS, false, true);
            bool flipped_axes = EpsgCodeMapper.HasFlippedAxis(mMatrixSetList[ms].mCRS);

            // When the CRS yields no projection, the corners stay exactly as read.
            if (proj != null)
            {
              // Only the first zoom level's top-left is tested, and the decision made from it is
              // applied to every level of the set.
              Point2Dd topleft = mMatrixSetList[ms].mZoomLevels.First().mTopLeft;
              double cur_top_left_x = topleft.X;
              double cur_top_left_y = topleft.Y;
              if (flipped_axes)
              {
                // This swaps local copies only, so the tests below see the point in the order the
                // CRS implies. Nothing is stored until the final decision.
                double tmp = cur_top_left_x;
                cur_top_left_x = cur_top_left_y;
                cur_top_left_y = tmp;
              }

              // Mercator check: if x is above 1,000,000 and x and y nearly cancel, e.g.
              // (20037508.34, -20037508.34) with a sum of 0, the pair reads as swapped, so the
              // decision is toggled. This runs after the EPSG-based swap and can undo or add to
              // it.
              if (ProjSys.MERCAT == proj.GetProjectionSystem() &&
                  (Math.Abs(cur_top_left_x + cur_top_left_y) < 10000.0 && cur_top_left_x > 1000000.0))
              {
                flipped_axes = !flipped_axes;
              }
              // Degree check: if x lies within ±90 while y lies outside ±90 but within ±180, x
              // holds a latitude, e.g. (90, -180) becomes (-180, 90), so the decision is toggled.
              if (Unit.ARC_DEGREES == proj.GetUnit() &&
                  (MathUtils.IsValueInRange(cur_top_left_x, -90, 90) &&
                   MathUtils.IsValueInRange(cur_top_left_y, -180, 180) &&
                   !MathUtils.IsValueInRange(cur_top_left_y, -90, 90)))
              {
                flipped_axes = !flipped_axes;
              }

              // X and Y are swapped on every level so that GetBounds can treat X as easting and Y
              // as northing.
              if (flipped_axes)
              {
                for (int z = 0; z < mMatrixSetList[ms].mZoomLevels.Count; ++z)
                {
                  double tmp = mMatrixSetList[ms].mZoomLevels[z].mTopLeft.X;
                  mMatrixSetList[ms].mZoomLevels[z].mTopLeft.X = mMatrixSetList[ms].mZoomLevels[z].mTopLeft.Y;
                  mMatrixSetList[ms].mZoomLevels[z].mTopLeft.Y = tmp;
                }
              }
            }
          }
        }


        // check layer tile matrix sets
        for (int layer_num = 0; layer_num < mLayerList.Count; ++layer_num)
        {
          for (int ms = 0; ms < mLayerList[layer_num].mMatrixSetList.Count; ++ms)
          {
            // find first matching matrix set with the same ID
            string loc_id = mLayerList[layer_num].mMatrixSetList[ms].mID;
            for (int z = 0; z < mMatrixSetList.Count; ++z)
            {
              // IDs are compared with case-sensitive ordinal equality, and only the first global
              // set with that ID is used.
              if (loc_id == mMatrixSetList[z].mID)
              {

                // Both sets are copied so that limits written for this layer never reach the
                // shared global definition or another layer linking the same set.
                MatrixSet single_defs = new MatrixSet(mMatrixSetList[z]);
                MatrixSet subset_defs = new MatrixSet(mLayerList[layer_num].mMatrixSetList[ms]);
                
                // loop through each subset def and corresponding single def
                for (int cur_subset = 0; cur_subset < subset_defs.mZoomLevels.Count; ++cur_subset)
                {
                  for (int cur_single = 0; cur_single < single_defs.mZoomLevels.Count; ++cur_single)
                  {
                    // Limits go onto the level with the same identifier. Levels with no limits
                    // entry keep -1 and fall back to the full matrix bounds.
                    if (subset_defs.mZoomLevels[cur_subset].mID == single_defs.mZoomLevels[cur_single].mID)
                    {
                      single_defs.mZoomLevels[cur_single].mMaxTileCol = subset_defs.mZoomLevels[cur_subset].mMaxTileCol;
                      single_defs.mZoomLevels[cur_single].mMinTileCol = subset_defs.mZoomLevels[cur_subset].mMinTileCol;
                      single_defs.mZoomLevels[cur_single].mMaxTileRow = subset_defs.mZoomLevels[cur_subset].mMaxTileRow;
                      single_defs.mZoomLevels[cur_single].mMinTileRow = subset_defs.mZoomLevels[cur_subset].mMinTileRow;
                    }

                  }
                }

                // sort levels from widest coverage with least number of pixels, to narrowest coverage with more pixels
                single_defs.mZoomLevels.Sort();

                // use main matrix def as starting point
                mLayerList[layer_num].mMatrixSetList[ms] = single_defs;
                break;
              }
            }
          }
        }

        // complete loading
        success = true;
      }

      return success;
    }
  }
}

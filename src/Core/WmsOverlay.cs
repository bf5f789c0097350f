using System;

using System.IO;

using Java.Net;
using System.Text;

using WelvaZo.Core;


using Java.IO;

namespace WelvaZo.Core
{
  //********************* Begin Class WmsOverlay **********************

  /// <summary>
  /// WMS image overlay for online imagery 
  /// </summary>
  public class WmsOverlay : OnlineRasterOverlay
  {
    // zoom scale reserved for the overview image
    private const uint OverviewZoomScale = uint.MaxValue - 1;

    /// <summary>
    /// WmsOverlay constructor
    /// </summary>
    public WmsOverlay(OnlineDataSource aSource, WmsCapabilities aServerCaps, string aLayerName, string aLayerStyle)
              : base(aSource)
    {
      mServerCaps = aServerCaps;
      mLayerName = aLayerName;
      mLayerStyle = aLayerStyle;

      Initialize();
    }

    public string GetLayerName() { return mLayerName; }
    public string GetLayerStyle() { return mLayerStyle; }


    /// <summary>
    ///Load the data from an OnlineDataSinkSource object by creating a server
    ///connection and downloading a small area of data at the first level of detail.
    /// </summary>
    public override bool Load()
    {
      bool success = false;
      try
      {
        if (!base.Load())
          return false;

        mTempPath = FileSysUtils.GetOnlineDataCacheDirectory() + FileSysUtils.GetDirectorySeparator() + mDownloadFileDirectoryName;

        if (!FileSysUtils.CreateDirectory(mTempPath))
          throw new Exception(Localization.GetString("core_unable_create_temp_dir_tile_image"));

        exc.Assert(!string.IsNullOrEmpty(mLayerName));

        // find the desired layer from the server capabilities
        if (!mServerCaps.FindLayerByName(mLayerName, ref mLayer))
          throw new Exception(string.Format(Localization.GetString("core_fmt_unable_to_find_db_on_server"), mLayerName));


        // if no scale range is specified try to guess the scale range from the
        // name of the map
        if (0.0 == mLayer.mScaleHint.mMin)
        {
          string upperTitle = mLayer.mTitle;
          upperTitle = upperTitle.ToUpper();
          double BASE_SCALE_RANGE = 5.0;

          if (-1 != upperTitle.IndexOf("JOG-A") && -1 != upperTitle.IndexOf("250K"))
            mLayer.mScaleHint.mMin = 2.5 * BASE_SCALE_RANGE;
          else if (-1 != upperTitle.IndexOf("TPC") && -1 != upperTitle.IndexOf("500K"))
            mLayer.mScaleHint.mMin = 5.0 * BASE_SCALE_RANGE;
          else if (-1 != upperTitle.IndexOf("ONC") && -1 != upperTitle.IndexOf("1M"))
            mLayer.mScaleHint.mMin = 10.0 * BASE_SCALE_RANGE;
          else if (-1 != upperTitle.IndexOf("JNC") && -1 != upperTitle.IndexOf("2M"))
            mLayer.mScaleHint.mMin = 20.0 * BASE_SCALE_RANGE;
          else if (-1 != upperTitle.IndexOf("GNC") && -1 != upperTitle.IndexOf("5M"))
            mLayer.mScaleHint.mMin = 50.0 * BASE_SCALE_RANGE;
        }

        if (!string.IsNullOrEmpty(mLayerStyle))
        {
          StringList styles = StringUtils.ParseDelimitedString(mLayerStyle, ',');

          int i = 0;
          for (i = 0; i < mLayer.mStyleList.Count; i++)
          {
            // Only the first entry of a comma-separated style list is checked against the layer's
            // styles, and the match ignores case.
            if (0 == string.Compare(styles.First(), mLayer.mStyleList[i].mName, true))
              break;
          }
          if (i == mLayer.mStyleList.Count)
          {
            string msg =  string.Format(Localization.GetString("core_fmt_unable_to_find_style_for_source"), mLayerStyle);
            
            throw new Exception(msg);
          }
        }

        string customFormat = GetExtraParamValue("format");

        // The known tiled services force their own format, overriding any format= value in the
        // service name.
        if (mIsLandsat)
          customFormat = "image/jpeg";
        else if (mIsTiledSrtm || mIsTiledNed || mIsTiledGdem)
          customFormat = "image/png";

        if (!FindKnownFormat(mLayer.mFormatList, customFormat))
          throw new Exception(Localization.GetString("core_unable_to_find_fmt_for_source"));


        // find our preferred GetFeatureInfo format
        for (int i = 0; i < mGetFeatureInfoFormatNameList.Length && string.IsNullOrEmpty(mFormatNameGetFeatureInfo.mName); i++)
        {
          // skip GML feature info unless it is supported
          if (!mGMLFeatureInfoSupported && OnlineRasterOverlay.Format.Gml == mGetFeatureInfoFormatNameList[i].mFormat)
            continue;

          StringList serverFormatList = mServerCaps.GetGetFeatureInfoFormatList();

          for (int j = 0; j < serverFormatList.Count; j++)
          {
            if (0 == string.Compare(mGetFeatureInfoFormatNameList[i].mName, serverFormatList[j], true))
            {
              mFormatNameGetFeatureInfo = mGetFeatureInfoFormatNameList[i];
              break;
            }
          }
        }


        exc.Assert(!mLayer.mSRSBoxList.IsEmpty());


        // decide the projection of this overlay if none is set yet
        if (GetNativeProjection() == null)
        {

          // if a particular SRS code was specified then try to use it
          string requestedSRS = GetExtraParamValue("SRS");

          if (mIsLandsat || mIsTiledSrtm || mIsTiledNed || mIsTiledGdem)
            requestedSRS = "EPSG:4326";

          Projection latLonProj = EpsgCodeMapper.GetProjFromEpsgCode(EpsgCodeMapper.LatLonWGS84);
          exc.Assert(latLonProj != null);

          // first search for the "default" box.  This is used to determine
          // the overall "flavor" of the layer, e.g. geographic vs. projected
          bool latLonLayer = true;
          int defaultBoxIndex = -1;
          for (int i = 0; i < mLayer.mSRSBoxList.Count; i++)
          {
            if (mLayer.mSRSBoxList[i].mDefaultBox)
            {
              defaultBoxIndex = i;

              Projection proj = PRJFile.GetProjectionFromSRS(mLayer.mSRSBoxList[i].mSRS);

              if (proj == null)
                break;

              latLonLayer = proj.IsGeographic();
              break;
            }
          }

          int topDefaultGoodIndex = -1;
          int topOKIndex = -1;
          double topArea = 0.0;
          double layerGeoArea = mLayer.mLatLonBox.Width() * mLayer.mLatLonBox.Height();

          int candidateBoxIndex = -1;
          int bestBoxIndex = -1;
          int boxSelectionLimit = 12;

          uint numBoxesSeen = 0;
          ProjUsageScore bestScore = ProjUsageScore.Bad;

          // handle each SRSBox
          for (int i = 0; i < mLayer.mSRSBoxList.Count; i++)
          {
            WmsCapabilities.SRSBox srsBox = mLayer.mSRSBoxList[i];

            bool boxMatchesRequestedSRS = (0 == string.Compare(requestedSRS, srsBox.mSRS, true));

            // if the requested SRS is the preferred SRSBox, or if we haven't
            // seen many boxes yet, then try this one.  This limits the number
            // of boxes that we try, so we aren't required to check every box.
            // Another nice consequence of this is that the list of SRSBoxes
            // a WMS service supports can be sorted by preference.
            Projection boxProj = PRJFile.GetProjectionFromSRS(srsBox.mSRS, boxMatchesRequestedSRS);

            if (boxProj == null)
              continue;

            bool boxIsLatLon = boxProj.IsGeographic();

            // some servers (kartoweb.itc.nl/webservices/gebco) have vertical lon=0
            // boxes but no lon=180 box.
            if (-1 != mSource.mGetCapsURL.IndexOf("gebco.net") && boxIsLatLon)
            {
              // Clamps a 360 right edge to 180 when the left edge is negative, since such a box
              // would otherwise span more than a full turn.
              if (360.0 == srsBox.mLatLonBox.Right && srsBox.mLatLonBox.Left < 0.0)
                srsBox.mLatLonBox.Right = 180.0;

              if (360.0 == srsBox.mBox.Right && srsBox.mBox.Left < 0.0)
                srsBox.mBox.Right = 180.0;
            }


            ProjUsageScore score = ProjUsageScore.OK;

            Rectangle2Dd candidateLatLonBox = srsBox.mLatLonBox;

            if (candidateLatLonBox.IsNull() && boxIsLatLon)
              candidateLatLonBox = srsBox.mBox;

            if (!candidateLatLonBox.IsNull())
            {
              score = GetProjectionUsageScore(boxProj, candidateLatLonBox);

              // we can skip this box if the projection score is the worst seen sof far
              if (score < bestScore)
                continue;
            }

            // always handle boxes that match the requested SRS, or the default box
            // or if we haven't seen many boxes yet.
            // skip this flag if we've already seen a good-fitting lat/lon box in which case
            // the remaining boxes are probably other alternate projections we don't need.
            if (!boxMatchesRequestedSRS && !srsBox.mDefaultBox &&
                numBoxesSeen > boxSelectionLimit && bestScore >= ProjUsageScore.Good &&
                ((!boxIsLatLon && -1 != topDefaultGoodIndex || (boxIsLatLon && -1 != topOKIndex)) &&
                topArea > 0.0 && topArea > layerGeoArea * .9))
            {
              continue;
            }

            // if we get here we are considering this box
            numBoxesSeen++;

            // calculate a reverse projected lat/lon box
            Rectangle2Dd latLonBox = new Rectangle2Dd();
            // Boxes that cannot be reverse-projected to lat/lon are dropped before they are
            // counted as candidates.
            if (!srsBox.GetBox(ref latLonBox, boxProj, latLonProj))
              continue;

            if (-1 == candidateBoxIndex)
              candidateBoxIndex = i;

            if (-1 == topOKIndex && boxIsLatLon)
              topOKIndex = i;
            else if (-1 == topDefaultGoodIndex && !boxIsLatLon)
              topDefaultGoodIndex = i;


            // the bounding box values in the server caps document are
            // always specified in lat/lon. WGS84 appears to be the tacit datum.

            // create a version of the bounding box in the WMS projection
            // instead of the more usual lat/lon coordinate systems
            Rectangle2Dd projLatLonBox = CoordinateTransforms.GetLatLonBoundsInDatum(
                                            srsBox.mBox, Datum.DEFAULT, 64, 64, boxProj);

            // A box whose values all fit in degree ranges is treated as degrees, so it is kept as
            // the lat/lon box and mBox is reprojected into the box's own units. The unit factor
            // check skips projections that have no meter conversion.
            if (Math.Abs(srsBox.mBox.Left) <= 180 && Math.Abs(srsBox.mBox.Right) <= 180 &&
                Math.Abs(srsBox.mBox.Top) <= 90 && Math.Abs(srsBox.mBox.Bottom) <= 90 &&
                0 != ProjectionUtils.GetUnitConversionFactor(Unit.METERS, boxProj.GetUnit()))
            {
              // Save the bounding box in degree coordinates in case the
              // lat/lon caps box is bogus
              projLatLonBox = srsBox.mBox;
              GeographicProjection degProj = new GeographicProjection();
              srsBox.mBox = CoordinateTransforms.ProjectRectangle(projLatLonBox, degProj, boxProj);

            }

            // eliminate crazy lat/lon boxes
            if (!mLayer.mLatLonBox.IsEmpty() && !projLatLonBox.IntersectRect(projLatLonBox, mLayer.mLatLonBox))
              projLatLonBox = new Rectangle2Dd();


            // determine the area covered by this map.
            double boxArea = projLatLonBox.Width() * projLatLonBox.Height();

            // An equal score still counts as better when the current best is the first lat/lon box
            // and this one is projected, so a projected box of equal score replaces it.
            bool seenBetterBox = (int)score > (int)bestScore ||
                        (score == bestScore && topOKIndex == bestBoxIndex && !boxIsLatLon);

            // pick a new "best projection" for this service if this map fits
            // better than our previous best map (either it's a new overall
            // preferred projection like the default box, or it's a better
            // covered half-related projection)
            if ((0.0 == topArea || seenBetterBox || (score == bestScore && boxArea > topArea)))
            {
              Projection basicBoxProj = boxProj.GetBaseProjection();

              exc.Assert(basicBoxProj != null);

              // avoid transverse mercator boxes that cover a wide area
              if (ProjSys.TM != basicBoxProj.GetProjectionSystem() || projLatLonBox.Width() < 9.0 ||
                  (2 == mLayer.mSRSBoxList.Count && 0 == i && mLayer.mSRSBoxList[1].mDefaultBox))
              {
                if (seenBetterBox || (!srsBox.mDefaultBox && (!boxIsLatLon || !latLonLayer)) || -1 == bestBoxIndex)
                {
                  bestBoxIndex = i;
                  topArea = boxArea;
                  bestScore = score;

                  // On a very long SRS list (more than 20), stop at the first Good default box, or
                  // at the first Good lat/lon box if there is no default, once it has a nonzero
                  // area.
                  if (!boxMatchesRequestedSRS && bestScore >= ProjUsageScore.Good &&
                      (srsBox.mDefaultBox || (-1 == defaultBoxIndex && boxIsLatLon)) &&
                      mLayer.mSRSBoxList.Count > 20 && topArea > 0.0)
                  {

                    break;
                  }
                }
              }
            }

            if (boxMatchesRequestedSRS)
            {
              bestBoxIndex = i;
              mUsedCustomProj = true;
              break;
            }
          }

          // fall back to the first usable box
          if (-1 == bestBoxIndex)
            bestBoxIndex = candidateBoxIndex;

          if (-1 != bestBoxIndex)
          {
            mLayerSRSBox = mLayer.mSRSBoxList[bestBoxIndex];

            // if we have a good candidate layer extent, then set our projection based upon it
            Projection newProj = PRJFile.GetProjectionFromSRS(mLayerSRSBox.mSRS, true, true);

            if (newProj != null)
              SetNativeProjection(newProj);
            else
            {
              SetFailLoadProjection(true);
              return false;
            }

          }

          // Fixed extents for the known tiled services override the server box. The NED box is
          // 256/3 degrees square so that each halving of the tile size stays on a fixed grid.
          if (mIsLandsat)
            mLayerSRSBox.mBox.SetPoints(-180.0, -60.0, 180.0, 90.0);
          else if (mIsTiledSrtm || mIsTiledGdem)
            mLayerSRSBox.mBox.SetPoints(-180.0, -90.0, 180.0, 90.0);
          else if (mIsTiledNed)
            mLayerSRSBox.mBox.SetPoints(-125.0, 50.0 - 256.0 / 3.0, -125.0 + 256.0 / 3.0, 50.0);
          else if (mIsUSRadar)
            mLayerSRSBox.mBox.SetPoints(-125.0, 20, -63, 50);

          // if we don't have a native projection, then we should have
          // been assigned one above. otherwise we should fail the load.
          if (GetNativeProjection() == null)
          {
            exc.Assert(false);

            mLayerSRSBox = mLayer.mSRSBoxList.First();
          }
        }
        else
          mLayerSRSBox = mLayer.mSRSBoxList.First();


        // save off the bounding rectangle of the server
        if (!mLayerSRSBox.mBox.IsEmpty())
        {
          mSourceLatLonBounds = CoordinateTransforms.ProjectRectangle(
                         mLayerSRSBox.mBox, GetNativeProjection(), CoordinateTransforms.GlobalProjection);
        }

        // hack for intermap data crossing the antimeridian
        if (Unit.ARC_DEGREES == GetNativeProjection().GetUnit() &&
            MathUtils.IsValueInRange(GetNativeBoundingRect().Right, 180 + .001, 360 + 1) &&
            MathUtils.IsValueInRange(GetNativeBoundingRect().Left, -180 + .001, 180))
        {
          double centralLong = GetNativeBoundingRect().Left + 180;
          GetNativeProjection().SetAttributeValue(ProjAttr.CENTRAL_LONGITUDE, centralLong);
        }


        // The connection and zoom levels depend on the projection and SRS box chosen above, so
        // they must come after it.
        CreateHTTPConnection();

        // generate the list of supported scales
        BuildZoomLevelList();

        // when non-automatically downloading pre-download the entire layer now
        if (!IsAutomaticDownload())
          GetSingleLayerOverlay();

        // finish loading
        success = CompleteLoad();
      }
      catch (Exception exception)
      {
        Map.Instance.ShowMessageDlg(Localization.GetString("core_title_error"), exception.Message);
      }

      return success;
    }

    /// <summary>
    /// Release resources associated with this overlay.
    /// </summary>
    public override void Unload()
    {
      base.Unload();
    }

    /// <summary>
    /// WMS overlays contain only raster tile imagery.
    /// </summary>
    public override bool IsEmpty()
    {
      return false;
    }

    /// <summary>
    /// WMS imagery copies the georeferencing info across from the parent
    /// tile to any child overlays.
    /// </summary>
    public override bool GetChildPositionData(RasterOverlay aChild, double[] aModelTiePoints, double[] aPixelScale)
    {
      if (aChild.GetParentOverlayData() == null)
        return false;

      TileID parentTileID = (TileID)(aChild.GetParentOverlayData());

      if (IsAutomaticDownload())
      {
        // The overview tile is outside the zoom level list, so only regular tiles are
        // range-checked.
        if (OverviewZoomScale != parentTileID.mZoomScale)
        {
          if (parentTileID.mZoomScale < 0 || parentTileID.mZoomScale >= mZoomLevelList.Count)
            return false;

          OnlineRasterOverlay.ZoomLevel zoomLevel = mZoomLevelList[(int)parentTileID.mZoomScale];

          if (parentTileID.mTileRow < 0 || parentTileID.mTileRow >= zoomLevel.mNumTileRows ||
              parentTileID.mTileCol < 0 || parentTileID.mTileCol >= zoomLevel.mNumTileCols)
            return false;
        }
      }

      // obtain the width and height of the tile that we are requesting
      uint tileWidth = 0;
      uint tileHeight = 0;

      Rectangle2Dd tileBoundsRect = GetTileBounds(parentTileID.mZoomScale, parentTileID.mTileRow,
                                              parentTileID.mTileCol, ref tileWidth, ref tileHeight);

      if (tileBoundsRect.IsEmpty() || tileWidth == 0 || tileHeight == 0)
        return false;
      // use the size of the actual image when it is known
      if (aChild.GetImageWidth() != 0)
        tileWidth = (uint)(aChild.GetImageWidth());
      if (aChild.GetImageHeight() != 0)
        tileHeight = (uint)(aChild.GetImageHeight());

      //calculate the resolution by dividing the tile extents by the tile
      //size
      double resX, resY;
      resX = tileBoundsRect.Width() / tileWidth;
      resY = tileBoundsRect.Height() / tileHeight;


      // tweak the bounding rectangle used to position this tile
      // to ensure that indexed image format tiles like GIF overlay         
      tileBoundsRect.InflateRect(resX / 100, resY / 100);

      aModelTiePoints[0] = aModelTiePoints[1] = 0;
      aModelTiePoints[3] = tileBoundsRect.Left;
      aModelTiePoints[4] = tileBoundsRect.Top;
      aPixelScale[0] = tileBoundsRect.Width() / tileWidth;
      aPixelScale[1] = tileBoundsRect.Height() / tileHeight;

      return true;
    }

    /// <summary>
    /// Set whether a login is needed for this WMS layer
    /// </summary>
    public override void SetLoginNeeded(bool aNeeded)
    {
      mServerCaps.SetLoginNeeded(aNeeded);
    }


    /// <summary>
    /// Check if login is needed
    /// </summary>
    public override bool IsLoginNeeded()
    {
      return mServerCaps.IsLoginNeeded();
    }

    /// <summary>
    /// Reload this layer, using a set username and password for credentials
    /// </summary>
    public override void Reload(string aUserName, string aPassword)
    {
      if (ServerCapabilities.LoadFromUrlResult.OK == mServerCaps.LoadFromURL(mSource.mGetCapsURL, mSource.mServiceName, aUserName, aPassword))
      {
        mServerCaps.SetLoginNeeded(false);

        // The bookkeeping must be reset before Load, because Load fills fields such as
        // mZoomLevelList that are built from scratch.
        Initialize();

        // load up the chosen layer from the server
        if (Load())
        {
          SetBounds();
        }
      }
    }

    /// <summary>
    /// get the username from the WMS layer
    /// </summary>
    protected override string GetUserName()
    {
      return mServerCaps.GetUserName();
    }

    /// <summary>
    /// get the password from the WMS layer
    /// </summary>
    protected override string GetPassword()
    {
      return mServerCaps.GetPassword();
    }

    /// <summary>
    /// parse the URL up into host, port, path as the WebUtils class wants it
    /// </summary>
    protected override void CreateHTTPConnection()
    {
      WebUtils.ServiceType sourceServiceType = WebUtils.ServiceType.UNKNOWN;
      string hostStr = "";
      ushort port = 0;

      WebUtils.ParseURL(mServerCaps.GetGetMapURL(), ref sourceServiceType, ref hostStr, ref mGetMapPath, ref port);
      while (!string.IsNullOrEmpty(mGetMapPath) && '/' == (mGetMapPath)[0]) mGetMapPath = mGetMapPath.Substring(1);

      string sourceURLString = string.Format("{0}://{1}:{2}/", sourceServiceType == WebUtils.ServiceType.HTTPS ? "https" : "http", hostStr, port);

      mTileDownloader.SetBaseURL(sourceURLString);
      mTileDownloader.SetTimeoutMS(30000);

      // There are no retries: a failed tile fails once, after at most 30 seconds.
      mTileDownloader.SetRetries(0);

    }
    
    /// <summary>
    /// Generate a filename for a WMS tile
    /// this handles base info about the layer, srs, style, bounding box
    /// parameters that have been passed
    /// </summary>
    protected override string GetTileFilename(uint aZoomLevel, int aRow, int aCol, string aPath = "")
    {
      // build up a filename that describes the current display area and target URL
      // to allow efficient reuse and so different tiles from different sources don't
      // collide
      string urlStr = WebUtils.ScrubURL(mServerCaps.GetGetMapURL());
      int colonPos = urlStr.IndexOf(':');

      // ignore the protocol specifier
      if (-1 != colonPos)
      {
        urlStr = urlStr.Substring(colonPos + 1);

        // ignore leading & trailing slashes
        while (!string.IsNullOrEmpty(urlStr) && (urlStr[0] == '\\' || urlStr[0] == '/'))
          urlStr = urlStr.Substring(1);

      }

      string layerName = mLayerName;

      layerName = layerName.Replace(',', '_');

      string layerStyle = mLayerStyle;

      uint tileWidth = 0;
      uint tileHeight = 0;

      GetTileSizeAtZoomLevel(aZoomLevel, ref tileWidth, ref tileHeight);

      string tileSizeStr = "";

      // Automatic-download tiles are named by width only, while fixed and overview images also
      // include the height.
      if (IsAutomaticDownload() && OverviewZoomScale != aZoomLevel)
        tileSizeStr = string.Format("{0}", tileWidth);
      else
        tileSizeStr = string.Format("{0}x{1}", tileWidth, tileHeight);

      string boundsStr = "";

      // when using fixed download we need to make sure exactly this specific bounding rectangle for overlay
      // placement on fill-in, the bounds are part of the filename
      if (!IsAutomaticDownload() || OverviewZoomScale == aZoomLevel)
      {
        // generate a rectangular string rep for the tile (limited to a few digits)
        int BOUND_DIGITS = 4;

        // overview image request is always for the native rectangle, not for the fixed download rectangle
        Rectangle2Dd downloadRect = (!IsAutomaticDownload())? GetNativeBoundingRect() : mFixedDownloadBounds;

        boundsStr = string.Format("_{0}_{1}_{2}_{3}_FIXED",
          StringUtils.FormatCoordinate(downloadRect.Left, GetNativeProjection().GetUnit(), true, false, BOUND_DIGITS),
          StringUtils.FormatCoordinate(downloadRect.Bottom, GetNativeProjection().GetUnit(), true, false, BOUND_DIGITS),
          StringUtils.FormatCoordinate(downloadRect.Right, GetNativeProjection().GetUnit(), true, false, BOUND_DIGITS),
          StringUtils.FormatCoordinate(downloadRect.Top, GetNativeProjection().GetUnit(), true, false, BOUND_DIGITS));
      }

      string tilePath = "";

      //When auto download is on, downloaded tiles get saved in a directory
      //corresponding to their zoom level
      if (!IsAutomaticDownload())
        tilePath = "FIXED";
      else if (OverviewZoomScale == aZoomLevel)
        tilePath = "DRAW";
      else
        tilePath = string.Format("{0}{1}{2}{3}{4}", aZoomLevel, FileSysUtils.GetDirectorySeparator(), aRow, FileSysUtils.GetDirectorySeparator(), aCol);

      // find the full length path


      string fullPath = "";
      {
        // Shrinks the path until it is under 1024 characters. It first trims the URL part one
        // character at a time from the front, then the bounds part from the end. If both are empty
        // it gives up and returns the long path.
        do
        {
          // shorten static portions of the path to get the file path length down in range
          if (!string.IsNullOrEmpty(fullPath))
          {
            if (!string.IsNullOrEmpty(urlStr))
              urlStr = urlStr.Substring(1);
            else if (!string.IsNullOrEmpty(boundsStr))
              boundsStr = boundsStr.Substring(0, boundsStr.Length - 1);
            else
              break;
          }

          // The SRS, max-zoom and extension suffixes are added after this, so shortening never
          // trims them.
          string ciStr = string.Format("_{0}{1}{2}{3}", tileSizeStr, mIsTiled ? "_TLD" : "", boundsStr, GetExtraTileFilenameSuffix());

          fullPath = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}",
                                    string.IsNullOrEmpty(aPath) ? mTempPath : aPath,
                                    FileSysUtils.GetDirectorySeparator(),
                                    FileSysUtils.MakeValidFilename(urlStr, "-"),
                                    FileSysUtils.GetDirectorySeparator(), FileSysUtils.MakeValidFilename(layerName, "-"),
                                    string.IsNullOrEmpty(layerStyle) ? "" : "-",
                                    FileSysUtils.MakeValidFilename(layerStyle, "-"),
                                    FileSysUtils.GetDirectorySeparator(), tilePath,
                                    FileSysUtils.MakeValidFilename(ciStr, "-")
                                    );

          // alter the filename if we are using a custom projection to
          // help differentiate, including projection names in the filename used
          // to be really useful since the ArcGIS map server didn't generate different
          // output maps for each screen in a projected image, but we now filter those
          // bogus screens.
          if (mUsedCustomProj || mIsTiled)
          {
            if (!string.IsNullOrEmpty(mLayerSRSBox.mSRS))
            {

              StringList srsParts = StringUtils.ParseDelimitedString(mLayerSRSBox.mSRS, new char[] { '/', '\\' });

              if (!srsParts.IsEmpty())
              {
                string srsCode = "_" + srsParts.Last();
                srsCode = FileSysUtils.MakeValidFilename(srsCode, "-");
                fullPath += srsCode;
              }
            }
          }

          // Always indicate if the service is restricting use beyond its best resolution
          if (0 != mMaxZoomMetersPerPixel)
          {
            String maxZoomStr = string.Format("_MZ{0:#.00}", mMaxZoomMetersPerPixel);
            fullPath = fullPath + maxZoomStr;
          }

          // add on an appropriate suffix
          switch (mFormatName.mFormat)
          {
            case OnlineRasterOverlay.Format.GeoTIFF:
              fullPath += ".tif";
              break;
            case OnlineRasterOverlay.Format.PNG:
              fullPath += ".png";
              break;
            case OnlineRasterOverlay.Format.JPG:
              fullPath += ".jpg";
              break;
            case OnlineRasterOverlay.Format.GIF:
              fullPath += ".gif";
              break;
            case OnlineRasterOverlay.Format.BMP:
              fullPath += ".bmp";
              break;
            default: // should never happen
              exc.Assert(false);
              break;
          }

        } while (fullPath.Length >= 1024);

      }

      return fullPath;
    }

    /// <summary>
    /// Generate a URL for download for WMS layers
    /// </summary>
    protected override string GetTileDownloadUrl(OnlineRasterOverlay.TileID  aTileID, bool aOnlyTileSuffix = false)
    {
      // determine the exact version of the WMS service
      string version = mServerCaps.GetVersion();

      // 1.3 and later have a slightly different URL format
      bool useWMS13 = (version.IndexOf("1.3") == 0);

      // obtain the width and height of the tile that we are requesting
      uint tileWidth = 0;
      uint tileHeight = 0;

      Rectangle2Dd tileRect = GetTileBounds(aTileID.mZoomScale, aTileID.mTileRow, aTileID.mTileCol, ref tileWidth, ref tileHeight);

      // if we failed to get our tile parameters then fail the download
      if (tileRect.IsEmpty())
        return "";

      // build up the bounds specification, taking into account the minor
      // intricacies added in the 1.3 version of the WMS spec relating to
      // flipped coordinate systems
      string bounds = "";

      Unit wmsUnit = GetNativeProjection().GetUnit();

      // The known elevation services get a fixed nine-decimal lon/lat bbox, with no unit
      // formatting.
      if (mIsTiledSrtm || mIsTiledNed || mIsTiledGdem)
      {
        bounds = string.Format("{0:#.000000000},{1:#.000000000},{2:#.000000000},{3:#.000000000}",
          tileRect.Left, tileRect.Bottom, tileRect.Right, tileRect.Top);
      }
      else if (useWMS13 && EpsgCodeMapper.HasFlippedAxis(mLayerSRSBox.mSRS))
      {
        bounds = string.Format("{0},{1},{2},{3}",
              StringUtils.FormatCoordinate(tileRect.Bottom, wmsUnit, true, false, 20),
              StringUtils.FormatCoordinate(tileRect.Left, wmsUnit, true, false, 20),
              StringUtils.FormatCoordinate(tileRect.Top, wmsUnit, true, false, 20),
              StringUtils.FormatCoordinate(tileRect.Right, wmsUnit, true, false, 20));
      }
      else
      {
        bounds = string.Format("{0},{1},{2},{3}",
                  StringUtils.FormatCoordinate(tileRect.Left, wmsUnit, true, false, 20),
                  StringUtils.FormatCoordinate(tileRect.Bottom, wmsUnit, true, false, 20),
                  StringUtils.FormatCoordinate(tileRect.Right, wmsUnit, true, false, 20),
                  StringUtils.FormatCoordinate(tileRect.Top, wmsUnit, true, false, 20));
      }

      // generate our download URL
      string url = "";

      if (!string.IsNullOrEmpty(mCustomTileUrl))
      {

        url = mGetMapPath + mCustomTileUrl;
        
        string tileSize = string.Format("{0}", mBaseTileSize);

        url = url.Replace("%LAYER%", mLayer.mName);
        url = url.Replace("%TILE_SIZE%", tileSize);
        url = url.Replace("%BOUNDS%" , bounds);
        url = url.Replace("%STYLE%" , mLayerStyle);
      }
      else if (mIsLandsat)
      {
        url = string.Format("{0}request=GetMap&layers={1}&srs=EPSG:4326&width={2}&height={3}&bbox={4}&format=image/jpeg&version=1.1.1&styles={5}",
                                mGetMapPath, mLayer.mName, mBaseTileSize, mBaseTileSize, bounds, mLayerStyle);
      }
      else if (mIsTiledSrtm || mIsTiledNed || mIsTiledGdem)
      {
        url = string.Format("{0}request=GetMap&layers={1}&srs=EPSG:4326&width={2}&height={3}&format=image/png&styles={4}&bbox={5}",
                                mGetMapPath, mLayer.mName, 300, 300, mLayerStyle, bounds);
      }
      else
      {
        string serviceName = GetServiceName();
        string layerName = mLayerName;
        string layerStyle = mLayerStyle;
        // if needed, override the layer / style based upon the subsource resolution ranges specified
        if (!mSubSourceList.IsEmpty())
        {
          double metersPerPixel = 0.0;
          double pixelSize = 0.0;

          // Zoom indexes past the list, such as the overview, get their resolution from the tile
          // height.
          if ((uint)(mZoomLevelList.Count) > aTileID.mZoomScale)
          {
            metersPerPixel = mZoomLevelList[(int)aTileID.mZoomScale].mMetersPerPixel;
          }
          else
          {
            pixelSize = tileRect.Height() / tileHeight;
            metersPerPixel = CoordinateTransforms.ConvertDistance( pixelSize, GetNativeProjection().GetUnit(), Unit.METERS);
          }

          for (int i = 0; i < mSubSourceList.Count; i++)
          {
            // ResX and ResY hold the lower and upper meters-per-pixel bounds of each subsource.
            // The first range that matches picks the service, layer and style.
            if (metersPerPixel >= mSubSourceList[i].mResRange.ResX &&
                metersPerPixel <= mSubSourceList[i].mResRange.ResY)
            {
              serviceName = mSubSourceList[i].mServiceName;
              layerName = mSubSourceList[i].mLayerNameStyle.mName;
              layerStyle = mSubSourceList[i].mLayerNameStyle.mStyle;
              break;
            }
          }

        }
        AttrValueList attributePairList = new AttrValueList();
        attributePairList.Add("VERSION", mServerCaps.GetVersion(), false);
        attributePairList.Add("SERVICE", serviceName, false);
        attributePairList.Add("REQUEST", "GetMap", false);
        attributePairList.Add("LAYERS", layerName, false);
        attributePairList.Add("FORMAT", mFormatName.mName, false);
        attributePairList.Add("STYLES", layerStyle, false);
        attributePairList.Add((useWMS13) ? "CRS" : "SRS", mLayerSRSBox.mSRS, false);
        attributePairList.Add("BBOX", bounds, false);
        attributePairList.Add("WIDTH", tileWidth.ToString(), false);
        attributePairList.Add("HEIGHT", tileHeight.ToString(), false);
        GetExtraURLParams(ref attributePairList);
        url = WebUtils.BuildURL(mGetMapPath, attributePairList);

      }

      // add in transparent tag if needed
      if (!mLayer.mOpaque && !mIsVertical && OnlineRasterOverlay.Format.PNG == mFormatName.mFormat)
        url += "&TRANSPARENT=TRUE";

      // substitute any user parameters in the URL
      ReplaceUserParamsInString(ref url);

      return url;
    }

    /// <summary>
    /// Look up the value of a parameter embedded in the service name string
    /// </summary>
    protected virtual string GetExtraParamValue(string aParamName)
    {
      var serviceNameStr = mServerCaps.GetServiceName();

      // search case-insensitively for the parameter name
      string upperSourceStr = serviceNameStr;
      upperSourceStr = upperSourceStr.ToUpper();

      aParamName = aParamName.ToUpper();

      aParamName += "=";
      // The match ignores case and may hit inside a longer name, e.g. "SRS=" also matches inside
      // "XSRS=". The value runs to the next '&' or to the end of the string.
      int paramNamePos = upperSourceStr.IndexOf(aParamName);

      string paramValueStr = "";

      if (-1 != paramNamePos)
      {
        paramValueStr = serviceNameStr.Substring(paramNamePos + aParamName.Length);
        int ampPos = paramValueStr.IndexOf('&');
        if (-1 != ampPos)
          paramValueStr = paramValueStr.Substring(0, ampPos);

      }

      return paramValueStr;
    }

    /// <summary>
    /// Generate a list of handled zoom levels
    /// </summary>
    protected virtual void BuildZoomLevelList()
    {
      //build a list of the levels of detail that this
      //WMS server presents by uniformly scaling the maximum resolution
      //by 1/2 at each level of detail
      exc.Assert(mZoomLevelList.IsEmpty());

      // default maximum number of zoom levels
      uint maxZoomLevel = 40;

      double layerWidthProjUnits = mLayerSRSBox.mBox.Width();
      double layerHeightProjUnits = mLayerSRSBox.mBox.Height();

      if (layerWidthProjUnits <= 0 || layerHeightProjUnits <= 0)
        throw new Exception(Localization.GetString("core_empty_wms_bounding_box"));

      // add a zoom level that matches the map bounds passed back by the server
      OnlineRasterOverlay.ZoomLevel zoomLevel = new OnlineRasterOverlay.ZoomLevel();
      zoomLevel.mBox = mLayerSRSBox.mBox;

      zoomLevel.mNumTileCols = 1;
      zoomLevel.mNumTileRows = 1;

      if (mIsLandsat)
      {
        zoomLevel.mNumTileCols = 2;
        zoomLevel.mNumTileRows = 1;

        // The tiled services work from a 256 unit (or 256/3 for NED) square, so halving gives
        // exact tile edges.
        layerWidthProjUnits = layerHeightProjUnits = 256;
        maxZoomLevel = 13;

      }
      else if (mIsTiledSrtm)
      {
        zoomLevel.mNumTileCols = 2;
        zoomLevel.mNumTileRows = 1;

        layerWidthProjUnits = layerHeightProjUnits = 256; 
        maxZoomLevel = 11;
      }
      else if (mIsTiledNed)
      {
        zoomLevel.mNumTileCols = 1;
        zoomLevel.mNumTileRows = 1;

        layerWidthProjUnits = layerHeightProjUnits = 256.0/3.0;
        maxZoomLevel = 11;
      }
      else if (mIsTiledGdem)
      {
        zoomLevel.mNumTileCols = 2;
        zoomLevel.mNumTileRows = 1;

        layerWidthProjUnits = layerHeightProjUnits = 256;
        maxZoomLevel = 12;
      }



      /**
       * Calculate the number of meters per pixel and corresponding
       * resolution (pixel size) for the layer as a whole, then for
       * each zoom level
       */

      // scale the longer side by the base tile size and the other side
      // by the ratio of layer height to width
      if (layerWidthProjUnits >= layerHeightProjUnits)
      {
        zoomLevel.mPixelSize = layerWidthProjUnits / mBaseTileSize;
        zoomLevel.mMetersPerPixel = MeasureUtils.GetMetersPerPixel( mLayerSRSBox.mBox,
                           (int)mBaseTileSize, ( mBaseTileSize * layerHeightProjUnits / layerWidthProjUnits ), GetNativeProjection(), mIsIntermap, false);
      }
      else
      {
        zoomLevel.mPixelSize = layerHeightProjUnits / mBaseTileSize;
        zoomLevel.mMetersPerPixel = MeasureUtils.GetMetersPerPixel( mLayerSRSBox.mBox,
          ( mBaseTileSize * layerWidthProjUnits / layerHeightProjUnits ), (int)mBaseTileSize, GetNativeProjection(), mIsIntermap, false);
      }

      mZoomLevelList.Add(zoomLevel);

      double minScale = 0.1;

      if (mLayer.mScaleHint.mMin > 0 && mLayer.mScaleHint.mMax < 1000)
        minScale = mLayer.mScaleHint.mMin;

      // Make sure our minimum scale doesn't exceed the max meters per pixel that this source is supposed to support.
      minScale = Math.Max(minScale, mMaxZoomMetersPerPixel);

      for (uint i = 1; i < maxZoomLevel; i++)
      {
        // make a copy of the lowest res zoom level
        zoomLevel = new OnlineRasterOverlay.ZoomLevel(zoomLevel);

        // tiled services halve the pixel size at each level
        if (mIsTiled)
        {
          zoomLevel.mPixelSize /= 2;
          zoomLevel.mMetersPerPixel /= 2;
        }
        else
        {
          double prevMetersPerPixel = zoomLevel.mMetersPerPixel;

          // step the resolution down more finely at higher detail
          if (zoomLevel.mMetersPerPixel > 3)
          {
            zoomLevel.mMetersPerPixel /= 2;

            // snap to 3 meters per pixel
            if (zoomLevel.mMetersPerPixel < 3.6)
              zoomLevel.mMetersPerPixel = 3.0;
          }
          else if (zoomLevel.mMetersPerPixel > 1.5)
            zoomLevel.mMetersPerPixel -= .5;
          else if (zoomLevel.mMetersPerPixel > .5)
            zoomLevel.mMetersPerPixel -= .1;
          else if (zoomLevel.mMetersPerPixel > .1)
            zoomLevel.mMetersPerPixel -= .05;
          else
            zoomLevel.mMetersPerPixel /= 2;


          // adjust the pixel size to scale proportionally to the
          // new meters per pixel
          zoomLevel.mPixelSize *= (zoomLevel.mMetersPerPixel / prevMetersPerPixel);

        }

        bool capMetersPerPixel = false;

        // watch for upper bound on resolution, capping our
        // reported meters-per-pixel values
        if (!mIsTiled && (zoomLevel.mPixelSize <= Math.Abs(mLayerSRSBox.mResX) ||
                   zoomLevel.mPixelSize <= Math.Abs(mLayerSRSBox.mResY)))
        {
          // use the finer of the X and Y resolutions
          double minRes = Math.Min(Math.Abs(mLayerSRSBox.mResX), Math.Abs(mLayerSRSBox.mResY));

          if (0 == minRes)
            minRes = Math.Max(Math.Abs(mLayerSRSBox.mResX), Math.Abs(mLayerSRSBox.mResY));

          // scale all our tile resolution up to the limit set by the maplist
          double xMag = minRes / zoomLevel.mPixelSize;

          zoomLevel.mPixelSize = minRes;
          exc.Assert(zoomLevel.mPixelSize > 0);
          zoomLevel.mMetersPerPixel *= xMag;

          capMetersPerPixel = true;
        }
        else if (!mIsTiled && (0 == mLayerSRSBox.mResX) && (0 == mLayerSRSBox.mResY) && zoomLevel.mMetersPerPixel <= minScale && 0 != zoomLevel.mMetersPerPixel)
        {
          // set upper bound to the desired source min scale value

          double desiredMetersPerPixel = minScale; // maxmap scale is stored as meters per pixel as of 2011-10-19

          double mag = desiredMetersPerPixel / zoomLevel.mMetersPerPixel;

          zoomLevel.mPixelSize *= mag;
          exc.Assert(zoomLevel.mPixelSize > 0);
          zoomLevel.mMetersPerPixel = desiredMetersPerPixel;

          capMetersPerPixel = true;
        }


        // build up the tile with zoom level subject to resolution
        // and tiles in each dimensions updated to include the newly generated zoom level
        double scaledLayerWidth = layerWidthProjUnits / zoomLevel.mPixelSize;
        double scaledLayerHeight = layerHeightProjUnits / zoomLevel.mPixelSize;

        if (mIsTiled)
        {
          scaledLayerWidth = mLayerSRSBox.mBox.Width() / zoomLevel.mPixelSize;
          scaledLayerHeight = mLayerSRSBox.mBox.Height() / zoomLevel.mPixelSize;

          zoomLevel.mNumTileCols *= 2;
          zoomLevel.mNumTileRows *= 2;
        }
        else
        {
          zoomLevel.mNumTileCols = MathUtils.Round32(Math.Ceiling((scaledLayerWidth / mBaseTileSize)));
          zoomLevel.mNumTileRows = MathUtils.Round32(Math.Ceiling((scaledLayerHeight / mBaseTileSize)));
        }

        double layerTileWidth = mBaseTileSize * zoomLevel.mPixelSize;

        // if the new image is larger than the original server rectangle, don't
        // download the extra tiles
        if (!mIsTiled)
        {
          //Prevent rounding errors from downloading an extra tile
          if (zoomLevel.mNumTileCols * layerTileWidth > mLayerSRSBox.mBox.Width() && zoomLevel.mNumTileCols > 1)
          {
            zoomLevel.mNumTileCols--;
          }
          if (zoomLevel.mNumTileRows * layerTileWidth > mLayerSRSBox.mBox.Height() && zoomLevel.mNumTileRows > 1)
          {
            zoomLevel.mNumTileRows--;
          }
        }
        mZoomLevelList.Add(zoomLevel);

        if (capMetersPerPixel)
          break;
      }

      // The minimum zoom is level 3, or the last level if fewer than 4 levels exist.
      mMinZoomLevel = (uint)(Math.Min(3, mZoomLevelList.Count - 1));
    }

    /// <summary>
    /// Always return an empty suffix, unless overridden by a derived class
    /// </summary>
    protected virtual string GetExtraTileFilenameSuffix()
    {
      return "";
    }

    /// <summary>
    /// This function allows for WMS subclasses to add URL parameters
    /// to the general WMS document download
    /// </summary>
    protected virtual void GetExtraURLParams(ref AttrValueList aAttrValList)
    { }

    /**
     * This function is an internal initializer that is primarily used to ensure
     * that bookkeeping variables are correctly initialized before the first load
     * of a layer.  This is done by the constructor and by Reload, so it generally does
     * not need to be called explicitly.
     **/
    protected void Initialize()
    {
      mSubSourceList = mSource.mSubSourceList;
      mMaxZoomMetersPerPixel = mSource.mMaxZoomMetersPerPixel;
      mCustomTileUrl = "";
      mFormatNameGetFeatureInfo = new OnlineRasterOverlay.FormatName(OnlineRasterOverlay.Format.Undefined, "");
      mGMLFeatureInfoSupported = false;
      mIsLandsat = false;
      mIsTiledNed = false;
      mIsTiledSrtm = false;
      mIsUSRadar = false;
      mLayer = new WmsCapabilities.Layer();
      mLayerSRSBox = new WmsCapabilities.SRSBox();
      mUsedCustomFormat = false;
      mUsedCustomProj = false;

      mDownloadFileDirectoryName = "OGCWMS";
      mBaseTileSize = 512;
      mRefreshTimeMinutes = mSource.GetRefreshTimeMinutes();

      // NASA JPL layers are tiled. Known layer and style pairs pick the elevation services, and
      // any other layer is served as JPEG imagery through a custom tile URL.
      if (-1 != mServerCaps.GetGetMapURL().IndexOf("wms.jpl.nasa.gov"))
      {
        mIsTiled = true;

        if (mLayerName == "global_mosaic" && (mLayerStyle == "visual" || mLayerStyle == "pseudo"))
          mIsLandsat = true;
        else if (mLayerName == "worldwind_dem" && mLayerStyle == "short_int")
          mIsTiledSrtm = true;
        else if (mLayerName == "us_ned" && mLayerStyle == "feet_short_int")
          mIsTiledNed = true;
        else if (mLayerName == "gdem" && mLayerStyle == "short_int")
          mIsTiledGdem = true;
        else
        {
          mIsLandsat = true;
          mCustomTileUrl = "request=GetMap&layers=%LAYER%&srs=EPSG:4326&format=image/jpeg&styles=%STYLE%&width=%TILE_SIZE%&height=%TILE_SIZE%&bbox=%BOUNDS%";
        }

        if (mIsLandsat && !string.IsNullOrEmpty(mCustomTileUrl))
        {
          // The tile size depends on the layer prefix: daily_ layers use 512, BMNG layers 480, and
          // all others 256.
          if (mLayerName.IndexOf("daily_") == 0)
            mBaseTileSize = 512;
          else if (mLayerName.IndexOf("BMNG") == 0)
            mBaseTileSize = 480;
          else
            mBaseTileSize = 256;
        }
        else if (mIsTiledSrtm)
        {
          mBaseTileSize = 300;
          mIsVertical = true;
        }
        else if (mIsTiledNed)
        {
          mBaseTileSize = 300;
          mIsVertical = true;
        }
        else if (mIsTiledGdem)
        {
          mBaseTileSize = 300;
          mIsVertical = true;
        }
      }
      else
      {
        // handle the special case of nexrad for MapContext.com&iastate.edu, which uses data pattern more like NASA
        if (mLayerName == "nexrad" && (-1 != mServerCaps.GetGetMapURL().IndexOf("mesonet.agron.iastate.edu") ||
                                      -1 != mServerCaps.GetGetMapURL().IndexOf("mapcontext.com")))
        {
          mIsUSRadar = true;

          // reduce demand on services since these are non-interactive tile rectangles
          mMaxOverzoomLevels = 1;
        }
        else if (mLayerName == "RAS_RIDGE_NEXRAD" && -1 != mServerCaps.GetGetMapURL().IndexOf("noaa.gov"))
        {
          mIsUSRadar = true;

          // reduce demand on services since these are non-interactive tile rectangles
          mMaxOverzoomLevels = 1;
        }
        else if (-1 != mServerCaps.GetGetMapURL().IndexOf("raster.nationalmap"))
          SetIgnoreAlphaChannel(true);
        else if (-1 != mServerCaps.GetGetMapURL().IndexOf("terrainondemand") || mServerCaps.HasKeyWord("Intermap_DEM"))
          mIsIntermap = true;
      }

      // Full-screen drawing only applies to non-tiled sources.
      mIsFullScreenDraw = mSource.mFlagNoTilesForDraw && !mIsTiled;
    }

    /**
     * Identify the marker used by the WMS layer for the known format types, and then set
     * mFormatName to an appropriate value if one is found
     **/
    protected bool FindKnownFormat(StringList aFormatList, string aCustomFormat)
    {

      // look for the non-image-prefixed version of the format first
      if (!string.IsNullOrEmpty(aCustomFormat))
      {
        // A custom format must match a known name exactly, ignoring case. Server formats may also
        // match without the "image/" prefix, and the first known format in list order wins.
        for (var i = 0; i < mGetMapFormatNameList.Length; i++)
        {
          if (0 == string.Compare(mGetMapFormatNameList[i].mName, aCustomFormat, true))
          {
            mFormatName = new OnlineRasterOverlay.FormatName(
                                  mGetMapFormatNameList[i].mFormat, aCustomFormat);
            mUsedCustomFormat = true;
            return true;
          }
        }
      }

      for (var i = 0; i < mGetMapFormatNameList.Length; i++)
      {
        for (var j = 0; j < aFormatList.Count; j++)
        {
          if (0 == string.Compare(mGetMapFormatNameList[i].mName,
                       aFormatList[j], true) ||
              0 == string.Compare(mGetMapFormatNameList[i].mName,
                          "image/" + aFormatList[j], true))
          {
            mFormatName = new OnlineRasterOverlay.FormatName(mGetMapFormatNameList[i].mFormat,
                                   aFormatList[j]);
            return true;
          }
        }
      }

      return false;
    }

    /**
     * Split mServerCaps.GetServiceName() into
     * - any existing alternate service (aAlternateService, e.g. Data from &Data=)
     * - any segments not in the key= format (e.g. ?username?password)
     * - set aKeyValue = [val] for all key=val pairs in URL
     * plus we filter out some special keywords in parameter lists
     * (SRS, format, etc.) that shouldn't pass along to EDIT/getmap
     **/
    protected string GetServiceName(string aFullServiceStr = "", AttrValueList aExtraParams = null)
    {

      if (string.IsNullOrEmpty(aFullServiceStr))
        aFullServiceStr = mServerCaps.GetServiceName();

      // reparse the argument list, treating any alternate source
      // and other non-key=value* tokens divisions
      StringList argList = StringUtils.ParseDelimitedString(aFullServiceStr, new char[] { '&', '?' }, false, true, true);

      string alternateService = "";

      if (!argList.IsEmpty())
        alternateService = argList[0];

      for (int i = 1; i < argList.Count; i++)
      {
        int equalPos = argList[i].IndexOf('=');

        if (-1 != equalPos)
        {
          string paramName = argList[i].Substring(0, equalPos);

          // filter out the format & projection information
          if (0 != string.Compare(paramName, "format", true) &&
            0 != string.Compare(paramName, "SRS", true) &&
            0 != string.Compare(paramName, "Service", true) &&
            0 != string.Compare(paramName, "Request", true))
          {
            alternateService += "&" + argList[i];
          }

          if (aExtraParams != null)
            aExtraParams.Add(paramName, argList[i].Substring(equalPos + 1), true);
        }
        else
          alternateService += "&" + argList[i];
      }

      return alternateService;
    }

    /**
     * Create a scoring metric [0..2] for how well a given projection
     * maps a service's latlonbox.
     **/
    protected enum ProjUsageScore
    {
      Bad = 0,
      OK = 1,
      Good = 2
    }

    /// <summary>
    /// Scores how well a projection fits a lat/lon box: geographic projections are always Good; Bad
    /// if the box center is out of range, fewer than 19 of 25 grid samples are valid, or the box
    /// exceeds the size limit for the projection system; OK if the datum bounds miss the box, a
    /// world-spanning system has any invalid sample, a polar stereographic box touches 30S..30N, or
    /// an edge or the center lies more than 30 degrees from the central meridian or longitude.
    /// </summary>
    protected static ProjUsageScore GetProjectionUsageScore(Projection aProj, Rectangle2Dd aLatLonBounds)
    {

      if (aProj.IsGeographic())
        return ProjUsageScore.Good;

      Point2Dd center = aLatLonBounds.Center();

      if (!aProj.CheckCoordinateRange(center.Y, center.X))
        return ProjUsageScore.Bad;

      // see what percentage of the lat/lon bounding box is covered by
      // the valid range of the projection.  a reduced percentage means
      // the bounding box is more likely to be a subset that intersects
      // the actual coordinates of interest.
      int SAMPLE_WIDTH = 5;
      int SAMPLE_HEIGHT = 5;

      // track the number of sample points that are valid
      uint validPtsCount = 0;

      // Dividing by SAMPLE_WIDTH - 1 puts the first and last samples exactly on the box edges,
      // e.g. a 20 degree wide box gives a 5 degree step.
      double xStep = aLatLonBounds.Width() / (SAMPLE_WIDTH - 1);
      double yStep = aLatLonBounds.Height() / (SAMPLE_HEIGHT - 1);

      for (int i = 0; i < SAMPLE_HEIGHT; i++)
      {
        var lat = aLatLonBounds.Top - i * yStep;

        for (int j = 0; j < SAMPLE_WIDTH; j++)
        {
          var lon = aLatLonBounds.Left + j * xStep;

          if (aProj.CheckCoordinateRange(lat, lon))
            validPtsCount++;
        }
      }

      // 5 x 5 = 25 samples, and 25 * 3 / 4 is 18 in integer math, so at least 18 valid points are
      // needed to avoid Bad.
      if (validPtsCount < (uint)(SAMPLE_WIDTH * SAMPLE_HEIGHT * 3) / 4)
        return ProjUsageScore.Bad;

      // if the projection doesn't handle the desired datum fully, look for
      // a graceful low-error output, e.g.  allow NAD27 output when the
      // projection says it expects NAD83, since the WGS84/NAD83/etc distinction
      // is generally mostly irrelevant at the level of precision where
      // GMM is operating, but help ensure that NAD83 data is never being
      // passed into a NAD27 projection
      Rectangle2Dd projDatumBounds = DatumConvertor.GetDatumBounds(aProj.GetDatum());

      // If the datum's own bounds miss the box, the score stops at OK and the size and meridian
      // tests are never run.
      if (!projDatumBounds.Intersects(aLatLonBounds))
        return ProjUsageScore.OK;

      Projection baseProj = aProj.GetBaseProjection();

      double polyFitMaxArea = 0;
      double polyFitMaxWidth = 0;
      double polyFitMaxHeight = 0;

      if (baseProj != null)
      {
        // When true, the central meridian and longitude test below is skipped.
        bool area5pct = false; // world-spanning projection systems skip the central meridian test
        switch (baseProj.GetProjectionSystem())
        {
          case ProjSys.GEO:
          case ProjSys.GEO_ITALIA:
            area5pct = true;
            break;
          case ProjSys.MERCAT:
          case ProjSys.GNOMON:
          case ProjSys.ORTHO:
          case ProjSys.EQRECT:
          case ProjSys.VGRINT:
          case ProjSys.ROBIN:
          case ProjSys.GOOD:
          case ProjSys.MOLL:
          case ProjSys.IMOLL:
          case ProjSys.HAMMER:
          case ProjSys.WAGIV:
          case ProjSys.WAGVII:
          case ProjSys.MARTA_SATELLITE:
          case ProjSys.WINKEL_I:
          case ProjSys.POLYCONIC_INT_MAP:
          case ProjSys.WINKEL_TRIPEL:
          case ProjSys.MERCAT_NAVIONICS:
          case ProjSys.MERCAT_LOWRANCE:
          case ProjSys.NATURAL_EARTH:
            area5pct = true;

            // hard to support many cases with an invalid point
            if (validPtsCount < SAMPLE_WIDTH * SAMPLE_HEIGHT)
              return ProjUsageScore.OK;

            break;
          case ProjSys.UTM:
          case ProjSys.TM:
          case ProjSys.TM_SOUTH_ORIENTATED:
            // 12 degrees is maximum long extent of UTM-6..18 zone
            polyFitMaxWidth = 12.0;
            break;
          case ProjSys.PS:
            // North and South Pole stereographic both cover equatorial
            // implicitly via the 30S,30N equator-lonwrapping lat/lon box.
            Rectangle2Dd NORTH_SOUTH_BOX = new Rectangle2Dd(-180, -30, 180, 30);

            // A polar stereographic projection is capped at OK when the box reaches into 30S..30N.
            if (NORTH_SOUTH_BOX.Intersects(aLatLonBounds))
              return ProjUsageScore.OK;

            break;
          default:
            // in all other cases, the projection needs to be restricted to
            // a region where the poly-fits are believed to matter
            polyFitMaxArea = 2000.0;

            break;
        }

        // generally require that the lat/lon bounds is a small
        // portion of the entire map area for geographic projection systems.
        if (0 != polyFitMaxArea && aLatLonBounds.Width() * aLatLonBounds.Height() > polyFitMaxArea)
          return ProjUsageScore.Bad;
        else if (0 != polyFitMaxWidth && aLatLonBounds.Width() > polyFitMaxWidth)
          return ProjUsageScore.Bad;
        else if (0 != polyFitMaxHeight && aLatLonBounds.Height() > polyFitMaxHeight)
          return ProjUsageScore.Bad;

        // for most projections, we also need to check to avoid
        // using highly-specialized projections to map maps covering the rest of
        // the western hemisphere, or something like that.

        // disqualify projections that map more than
        // 30 degrees away from the chosen central meridian
        if (!area5pct)
        {
          ProjAttr[] longKeyList = { ProjAttr.CENTRAL_MERIDIAN, ProjAttr.CENTRAL_LONGITUDE };

          // test for the following issues on central longitude or meridian key
          for (int i = 0; i < longKeyList.Length; i++)
          {
            var projLong = 0.0;

            // required that this projection support this key (not all
            // do, like Mercator for central meridian)
            if (aProj.GetAttributeValue(longKeyList[i], ref projLong))
            {
              double[] longValues = { center.X, aLatLonBounds.Left, aLatLonBounds.Right };

              for (var j = 0; j < longValues.Length; j++)
              {
                var dLong = Math.Abs(longValues[j] - projLong);

                // Wrap differences past 180 degrees so that, e.g., a center of 170 against a
                // meridian of -170 gives 20 degrees, not 340.
                if (dLong > 180.0)
                  dLong -= 360;

                // disqualify when coordinate is 30 degrees off center
                if (Math.Abs(dLong) > 30.0)
                  return ProjUsageScore.OK;
              }
            }
          }
        }
      }

      return ProjUsageScore.Good;
    }

    /// <summary>
    /// server format structure.
    /// </summary>
    protected static OnlineRasterOverlay.FormatName[] mGetFeatureInfoFormatNameList = { new OnlineRasterOverlay.FormatName(OnlineRasterOverlay.Format.Gml, "application/vnd.ogc.gml"),
                                          new OnlineRasterOverlay.FormatName(OnlineRasterOverlay.Format.Html, "text/html"),
                                          new OnlineRasterOverlay.FormatName(OnlineRasterOverlay.Format.Text, "text/plain") };

    // Media type names as defined in http://www.ietf.org/rfc/rfc2046.txt
    //
    // note that PNG and PNG24 aren't actually differentiately handled, but both
    // are listed for eventual support for the version capabilities
    protected static OnlineRasterOverlay.FormatName[] mGetMapFormatNameList = { new OnlineRasterOverlay.FormatName(OnlineRasterOverlay.Format.PNG, "image/png"),
                                      new OnlineRasterOverlay.FormatName(OnlineRasterOverlay.Format.PNG, "image/png8"), new OnlineRasterOverlay.FormatName(OnlineRasterOverlay.Format.PNG, "image/png24"),
                                      new OnlineRasterOverlay.FormatName(OnlineRasterOverlay.Format.GIF, "image/gif"), new OnlineRasterOverlay.FormatName(OnlineRasterOverlay.Format.JPG, "image/jpeg"),
                                      new OnlineRasterOverlay.FormatName(OnlineRasterOverlay.Format.JPG, "image/jpg"), new OnlineRasterOverlay.FormatName(OnlineRasterOverlay.Format.JPG, "image/jpgpng"),
                                      new OnlineRasterOverlay.FormatName(OnlineRasterOverlay.Format.BMP, "image/bmp") };


    protected string mCustomTileUrl;
    protected OnlineRasterOverlay.FormatName mFormatNameGetFeatureInfo;
    protected bool mGMLFeatureInfoSupported;
    protected bool mIsLandsat;
    protected bool mIsTiledNed;
    protected bool mIsTiledSrtm;
    protected bool mIsUSRadar;
    protected WmsCapabilities.Layer mLayer;
    protected string mLayerName;
    protected WmsCapabilities.SRSBox mLayerSRSBox;
    protected string mLayerStyle;
    protected WmsCapabilities mServerCaps;
    protected OnlineDataSource.SubSourceList mSubSourceList;
    protected bool mUsedCustomFormat;
    protected bool mUsedCustomProj;

    // parsed GetMap URI
    protected string mGetMapPath;
  }
}

/*
 * Extends the WMS overlay so it can read tiles from a WMTS server described by its capabilities.
 * The constructor hands the base class a WMS view of those capabilities and resets the WMTS
 * fields. Load then resolves the layer, the dimension defaults, the image format, the tile URL
 * template and the matrix set, and derives the native and lat-lon bounds. After that it opens the
 * HTTP connection and builds one zoom level per tile matrix before CompleteLoad.
 * GetTileDownloadUrl builds each tile request either by filling the template or as a key-value
 * GetTile query. When mIsTiled is false, each overridden step defers to the WMS code.
 */
using System;

namespace WelvaZo.Core
{
	public class WmtsOverlay : WmsOverlay
	{
		/// <summary>
		/// Tile URL template chosen in Load. When it is empty, tiles are requested with a key-value
		/// GetTile query instead.
		/// </summary>
		protected string mRESTfulUrl;

      /// <summary>
      /// Dimension name/value pairs filled from server defaults. They are substituted into the
      /// template and appended to tile file names.
      /// </summary>
      protected AttrValueList mDimValueList;

      protected AttrValueList mExtraParams;

      protected WmtsCapabilities.MatrixSet mTileMatrixSet;

      protected WmtsCapabilities.Layer mTiledLayer;

      protected WmtsCapabilities mTiledServerCaps;

      /// <summary>
      /// The base class receives the first layer name of the source. Initialize(false) resets only
      /// the WMTS fields because the base constructor has already received its capabilities.
      /// </summary>
      public WmtsOverlay(OnlineDataSource aSource, WmtsCapabilities aTiledWmsServerCaps) :
         base(aSource, new WmsCapabilities(aTiledWmsServerCaps), aSource.mLayerNameStyleList[0].mName, "")
      {
         mTiledServerCaps = aTiledWmsServerCaps;
         Initialize(false);
      }

      public override bool Load()
      {
         bool bResult = false;

         // Non-tiled overlays are loaded entirely by the WMS code.
         if (!mIsTiled)
         {
            return base.Load();
         }

         // A saved source switches to cached tiles only when its folder exists and is not empty;
         // otherwise tiles come from the server.
         if (OnlineDataSource.SubType.Saved == mSource.mSubType)
         {
            // Check to see if we have a saved URL directory first
            string saved_url_dir = FileSysUtils.GetSavedOnlineDataDirectory() +
               FileSysUtils.GetDirectorySeparator() + mSource.mSavedDataName;
            if (FileSysUtils.DirectoryExists(saved_url_dir) && !FileSysUtils.IsDirectoryEmpty(saved_url_dir))
            {
               mIsSavedData = true;
               mSavedDataPath = saved_url_dir;
            }
         }

         try
         {
            // Downloaded tiles go into a per-overlay folder under the online cache. If that folder
            // cannot be created, the load aborts through the catch below.
            mTempPath = FileSysUtils.GetOnlineDataCacheDirectory() + FileSysUtils.GetDirectorySeparator() + mDownloadFileDirectoryName;
            if (!FileSysUtils.CreateDirectory(mTempPath))
            {
               throw new Exception(Localization.GetString("core_unable_create_temp_dir_tile_image"));
            }

            exc.Assert(!string.IsNullOrEmpty(mLayerName));
            if (!mTiledServerCaps.FindLayerByName(mLayerName, ref mTiledLayer))
            {
               throw new Exception(string.Format(Localization.GetString("core_fmt_unable_to_find_db_on_server"), mLayerName));
            }

            // Show the dialog for the dimension values, if there are any
            if (!PromptForDimensionValues())
            {
               return false; // User canceled
            }
            // Picks a format the layer offers, using an extra "format" parameter if one is set.
            // The template search below matches templates against the resulting mFormatName.
            if (!FindKnownFormat(mTiledLayer.mFormats, GetExtraParamValue("format")))
            {
               throw new Exception(Localization.GetString("core_unable_to_find_fmt_for_source"));
            }

            // Find the appropriate tiled URL
            for (int i = 0; i < mTiledLayer.mTileUrlList.Count; ++i)
            {
               WmtsCapabilities.FormatTileUrl tile_url = mTiledLayer.mTileUrlList[i];
               if (mFormatName.mName == tile_url.mFormat)
               {
                  // A template that begins with the server's GetTile URL is taken at once and ends
                  // the search. Otherwise the first template with the matching format is kept.
                  if (0 == tile_url.mTemplate.IndexOf(mTiledServerCaps.GetGetTileURL()))
                  {
                     mRESTfulUrl = tile_url.mTemplate;
                     // RESTful seems to be prefered per WMTS spec
                     break; 
                  }

                  if (string.IsNullOrEmpty(mRESTfulUrl))
                  {
                     mRESTfulUrl = tile_url.mTemplate;
                  }
               }
            }

            // Find matrix set
            string matrix_set_id = GetExtraParamValue("MATRIX_SET");
            string srs = GetExtraParamValue("SRS");

            exc.Assert(!mTiledLayer.mMatrixSetList.IsEmpty());
            // Matrix set choice: an explicit MATRIX_SET id wins, then one whose CRS equals SRS,
            // then the first. An id or SRS with no match also leaves the first.
            mTileMatrixSet = mTiledLayer.mMatrixSetList.First();
            if (!string.IsNullOrEmpty(matrix_set_id))
            {
               for (int i = 0; i < mTiledLayer.mMatrixSetList.Count; ++i)
               {
                  if (matrix_set_id == mTiledLayer.mMatrixSetList[i].mID)
                  {
                     mTileMatrixSet = mTiledLayer.mMatrixSetList[i];
                     break;
                  }
               }
            }
            else if (!string.IsNullOrEmpty(srs))
            {
               for (int i = 0; i < mTiledLayer.mMatrixSetList.Count; ++i)
               {
                  if (srs == mTiledLayer.mMatrixSetList[i].mCRS)
                  {
                     mTileMatrixSet = mTiledLayer.mMatrixSetList[i];
                     break;
                  }
               }
            }

            // Determine the projection of the layer
            Projection native_prj = PRJFile.GetProjectionFromSRS(mTileMatrixSet.mCRS, true, true);
            // An unresolvable CRS flags the projection failure and returns false directly, without
            // the error dialog the catch would show.
            if (native_prj != null)
            {
               SetNativeProjection(native_prj);
            }
            else
            {
               SetFailLoadProjection(true);
               return false;
            }
            Projection native_projection = GetNativeProjection();

            // Transform the lat-lon box
            GeographicProjection lat_lon_prj = new GeographicProjection(Datum.WGS84, Unit.DEGREE);
            // Starting bounds are the layer's WGS84 box projected into the matrix set's CRS.
            mLayerSRSBox.mBox = CoordinateTransforms.ProjectRectangle(mTiledLayer.mLatLonBox,
               lat_lon_prj, native_projection, 8, 8);
            mLayerSRSBox.mSRS = mTileMatrixSet.mCRS;

            // Use the file bounds defined in the top matrix if possible
            for (int i = mTileMatrixSet.mZoomLevels.Count - 1; i >= 0; --i)
            {
               // Scanning from the last zoom level down, the first level reporting a tile subset
               // supplies the bounds. Level 0 is used when none does, so the projected box is
               // replaced whenever any level exists.
               if (i == 0 || mTileMatrixSet.mZoomLevels[i].HasTileSubset())
               {
                  mLayerSRSBox.mBox = mTileMatrixSet.mZoomLevels[i].GetBounds(native_projection.GetUnit(), false);
                  break;
               }
            }
            
            // Some WMTS may use a Layer LatLonBox of 85.05, -85.05 for a Mercator projection
            // which would actually result in a top of 90 (not 85.05)
            if (ProjSys.MERCAT == native_projection.GetProjectionSystem() &&
               mTiledLayer.mLatLonBox.Bottom == -(mTiledLayer.mLatLonBox.Top) &&
               0.0 != mTiledLayer.mLatLonBox.Bottom)
            {
               // It appears we have this case; we should probably assume the top value is correct.
               mLayerSRSBox.mBox.Right = -(mLayerSRSBox.mBox.Left); // Just in case
               // Example: with a native Top of 20037508 and Left of -20037508, Bottom becomes
               // -20037508 and Right becomes 20037508, making the box symmetric about the equator
               // and the meridian.
               mLayerSRSBox.mBox.Bottom = -(mLayerSRSBox.mBox.Top);
            }

            // Determine our Lat-Lon bounds
            if (!mLayerSRSBox.mBox.IsEmpty())
            {
               // Project our file bounds into geographic
               mSourceLatLonBounds = CoordinateTransforms.ProjectRectangle(mLayerSRSBox.mBox,
                  GetNativeProjection(), CoordinateTransforms.GlobalProjection);
            }

            // Skipped when the layer gives no lat-lon box, leaving the projected bounds unchanged.
            if (!mTiledLayer.mLatLonBox.IsEmpty())
            {
               // If we have the bounding box defined, intersect it with this source bounds in case our
               // projected frame bounds are a bit larger (because of projection estimate errors or
               // otherwise)
               mSourceLatLonBounds.IntersectRect(mSourceLatLonBounds, mTiledLayer.mLatLonBox);
            }

            // Order matters here. The connection reads mServerCaps, and BuildZoomLevelList needs
            // the matrix set and mLayerSRSBox set above and asserts an empty zoom list.
            // CompleteLoad runs last.
            CreateHTTPConnection();
            BuildZoomLevelList();

            bResult = CompleteLoad();
         }
         catch (Exception e)
         {
            // Show an error here
            Map.Instance.ShowMessageDlg(Localization.GetString("core_title_error"), e.Message);
         }

         // False on projection failure or any exception (after its message is shown); otherwise
         // CompleteLoad's result.
         return bResult;
      }

      public override void Unload()
      {
         base.Unload();
      }

      public override void Reload(string aUserName, string aPassword)
      {
         // Capabilities are fetched again with the supplied credentials. On any result other than
         // OK, nothing changes.
         if (WmtsCapabilities.LoadFromUrlResult.OK == mTiledServerCaps.LoadFromURL(mSource.mGetCapsURL, mSource.mServiceName, aUserName, aPassword))
         {
            mServerCaps.SetLoginNeeded(false);
            Initialize(true);
            if (Load())
            {
               // Bounds are reset only when the reload succeeds.
               SetBounds(); // Reload the frame to get reprojected
            }
         }
      }

      protected override string GetUserName()
      {
         return mTiledServerCaps.GetUserName();
      }

      protected override string GetPassword()
      {
         return mTiledServerCaps.GetPassword();
      }

      /// <summary>
      /// Resets WMTS state. With aInitializeBase, it also rebuilds mServerCaps from the refreshed
      /// WMTS capabilities and runs the parameterless Initialize, which is what Reload needs.
      /// </summary>
      protected void Initialize(bool aInitializeBase)
      {
         mIsTiled = true;
         mMaxZoomMetersPerPixel = mSource.mMaxZoomMetersPerPixel;
         mIsFullScreenDraw = false;

         mRESTfulUrl = "";

         mDimValueList = new AttrValueList();
         mExtraParams = new AttrValueList();
         mTileMatrixSet = new WmtsCapabilities.MatrixSet();
         mTiledLayer = new WmtsCapabilities.Layer();

         if (aInitializeBase)
         {
            mServerCaps = new WmsCapabilities(mTiledServerCaps);
            Initialize();
         }
      }

      protected override void BuildZoomLevelList()
      {
         // Calling this again without clearing mZoomLevelList trips this assert.
         exc.Assert(mZoomLevelList.IsEmpty());

         if (!mIsTiled)
         {
            base.BuildZoomLevelList();
            return;
         }

         for (int i = 0; i < mTileMatrixSet.mZoomLevels.Count; ++i)
         {
            OnlineRasterOverlay.ZoomLevel zoom_level = new OnlineRasterOverlay.ZoomLevel();
            zoom_level.mID = mTileMatrixSet.mZoomLevels[i].mID;
            zoom_level.mNumTileCols = mTileMatrixSet.mZoomLevels[i].mNumTilesX;
            zoom_level.mNumTileRows = mTileMatrixSet.mZoomLevels[i].mNumTilesY;
            zoom_level.mTileWidth = mTileMatrixSet.mZoomLevels[i].mTileWidth;
            zoom_level.mTileHeight = mTileMatrixSet.mZoomLevels[i].mTileHeight;
            zoom_level.mBox = mLayerSRSBox.mBox;
            // Levels with a nonzero scale use their own bounds; the others share the layer box.
            if (0.0 != mTileMatrixSet.mZoomLevels[i].mScale)
            {
               zoom_level.mBox = mTileMatrixSet.mZoomLevels[i].GetBounds(GetNativeProjection().GetUnit(), true);
            }

            double width = zoom_level.mBox.Width();
            double height = zoom_level.mBox.Height();
            if (width <= 0.0 || height <= 0.0)
            {
               throw new Exception(Localization.GetString("core_empty_wmts_bounding_box"));
            }
            exc.Assert(zoom_level.mNumTileCols > 0); exc.Assert(zoom_level.mNumTileRows > 0);

            // Example: a 40075016 m wide box over 4 columns gives 10018754 m per tile, and
            // 256-pixel tiles give about 39135.8 m per pixel. The smaller of the x and y sizes is
            // kept.
            double file_pixel_w = width / zoom_level.mNumTileCols;
            double file_pixel_h = height / zoom_level.mNumTileRows;
            exc.Assert(zoom_level.mTileWidth > 0); exc.Assert(zoom_level.mTileHeight > 0);
            double zoom_pixel_w = file_pixel_w / zoom_level.mTileWidth;
            double zoom_pixel_h = file_pixel_h / zoom_level.mTileHeight;
            zoom_level.mPixelSize = Math.Min(zoom_pixel_w, zoom_pixel_h);

            // With tiled datasets, there's no simple scaling for meters per pixel
            zoom_level.mMetersPerPixel = MeasureUtils.GetMetersPerPixel(zoom_level.mBox,
               zoom_level.mNumTileCols * zoom_level.mTileWidth, zoom_level.mNumTileRows * zoom_level.mTileHeight,
               GetNativeProjection(), false, false);

            mZoomLevelList.Add(zoom_level);
         }
         // List indexes follow matrix order, which GetTileDownloadUrl relies on when it indexes by
         // mZoomScale.
         mMinZoomLevel = 0;
      }

      protected override void CreateHTTPConnection()
      {
         WebUtils.ServiceType service_type = WebUtils.ServiceType.UNKNOWN;
         string server = "";
         ushort port = 0;
         WebUtils.ParseURL(mServerCaps.GetGetMapURL(), ref service_type, ref server, ref mGetMapPath, ref port);
         // Leading slashes are stripped because the base URL built below already ends in one.
         while (!string.IsNullOrEmpty(mGetMapPath) && '/' == mGetMapPath[0])
         {
            mGetMapPath = mGetMapPath.Substring(1); // We'll force a slash at the end of our URL
         }

         // Uses the scheme of the capabilities URL with the parsed port.
         string base_url = (service_type == WebUtils.ServiceType.HTTPS ? "https://" : "http://") + server + ":" + port + "/";

         mTileDownloader.SetBaseURL(base_url);
         // Tile requests time out after 30 seconds.
         mTileDownloader.SetTimeoutMS(30000);
         mTileDownloader.SetRetries(0); // Do our own retires
      }

      protected override string GetTileDownloadUrl(OnlineRasterOverlay.TileID aTileID, bool aOnlyTileSuffix = false)
      {
         if (!mIsTiled)
         {
            return base.GetTileDownloadUrl(aTileID, aOnlyTileSuffix);
         }
         // Template route: placeholders are filled by plain replacement. For example,
         // "{TileMatrix}/{TileRow}/{TileCol}.png" with level id "5", row 3 and column 7 becomes
         // "5/3/7.png".
         if (!string.IsNullOrEmpty(mRESTfulUrl))
         {
            string rest_url = mRESTfulUrl;
            string str_row = string.Format("{0}", aTileID.mTileRow);
            string str_col = string.Format("{0}", aTileID.mTileCol);
            rest_url = rest_url.Replace("{Style}", mTiledLayer.mStyle);
            rest_url = rest_url.Replace("{TileMatrixSet}", mTileMatrixSet.mID);
            rest_url = rest_url.Replace("{TileRow}", str_row);
            rest_url = rest_url.Replace("{TileCol}", str_col);
            rest_url = rest_url.Replace("{TileMatrix}", mZoomLevelList[(int)aTileID.mZoomScale].mID);

            for (int i = 0; i < mDimValueList.Count; ++i)
            {
               // Dimension placeholders are matched ignoring case; unnamed entries are skipped.
               if (!string.IsNullOrEmpty(mDimValueList[i].Name))
               {
                  string dim_name = '{' + mDimValueList[i].Name + '}';
                  StringUtils.ReplaceNoCase(ref rest_url, dim_name, mDimValueList[i].Value);
               }
            }

            WebUtils.ServiceType service_type = WebUtils.ServiceType.UNKNOWN;
            string server = "";
            string get_tile_path = "";
            ushort port = 90;
            // Only the path is returned, since the downloader already holds the base URL. A parse
            // failure or an empty path falls through to the key-value request.
            if (WebUtils.ParseURL(rest_url, ref service_type, ref server, ref get_tile_path, ref port))
            {
               if (!string.IsNullOrEmpty(get_tile_path))
               {
                  return get_tile_path;
               }
            }
         }

         // Key-value route: the standard GetTile parameters plus any extra parameters, built onto
         // the GetMap path.
         AttrValueList url_list = new AttrValueList();

         url_list.Add("SERVICE", GetServiceName(mTiledServerCaps.GetServiceName(), null), false);
         url_list.Add("REQUEST", "GetTile", false);
         url_list.Add("VERSION", mTiledServerCaps.GetVersion(), false);
         url_list.Add("FORMAT", mFormatName.mName, false);
         url_list.Add("LAYER", mLayerName, false);
         url_list.Add("TILEMATRIXSET", mTileMatrixSet.mID, false);
         // Same zoom index lookup as the template route, so mZoomScale must be within
         // mZoomLevelList.
         url_list.Add("TILEMATRIX", mZoomLevelList[(int)aTileID.mZoomScale].mID, false);
         url_list.Add("TILEROW", aTileID.mTileRow.ToString(), false);
         url_list.Add("TILECOL", aTileID.mTileCol.ToString(), false);

         GetExtraURLParams(ref url_list);

         return WebUtils.BuildURL(mGetMapPath, url_list);
      }

      // Additional suffix to place on tile file names (for saving, discovering saved tiles in folder)
      protected override string GetExtraTileFilenameSuffix()
      {
         // Each dimension value is appended with an underscore separator. For example, base "x"
         // with values "a" and "b" gives "x_a_b", so tiles for different dimension values get
         // distinct file names.
         string extra_suffix = base.GetExtraTileFilenameSuffix();
         for (int i = 0; i < mDimValueList.Count; ++i)
         {
            if (!string.IsNullOrEmpty(extra_suffix))
            {
               extra_suffix += "_";
            }
            extra_suffix += mDimValueList[i].Value;
         }
         return extra_suffix;
      }

      protected bool PromptForDimensionValues()
      {
         for (int i = 0; i < mTiledLayer.mDimensions.Count; ++i)
         {
            WmtsCapabilities.Dimension dim = mTiledLayer.mDimensions[i];

            // No dialog is shown: every named dimension gets its server default, and the method
            // always returns true.
            if (!string.IsNullOrEmpty(dim.mName))
            {
               mDimValueList.Add(dim.mName, dim.mDefaultVal, false);
            }
         }
         return true;
      }

}
}

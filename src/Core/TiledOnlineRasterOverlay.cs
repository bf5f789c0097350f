/*
 * Maps an online tiled raster source onto a pyramid of zoom levels, and turns zoom/row/column tile
 * IDs into cache filenames and download request paths. The constructor normalizes the source: it
 * keeps at least one level 0 tile each way, splits the query string off the base URL, and takes
 * the whole-layer bounds either from the source's lat/lon bounds or from the Mercator level 0
 * tile. Load then sets the native projection and builds the zoom level list. GetTileAtLocation,
 * GetTileDownloadUrl and GetSourceTileDirectory all index that list afterwards. Tile bounds come
 * from Web Mercator tile formulas or an even lat/lon grid, projected into the source projection
 * when needed. They are recomputed on every call because the cache hooks store nothing.
 */
using System;
using System.IO;
using System.Text;

namespace WelvaZo.Core
{
    public abstract class TiledOnlineRasterOverlay : OnlineRasterOverlay
    {
        /// <summary>
        /// Extent of the whole layer in native coordinates. Row and column offsets are measured
        /// from its top or bottom edge, and level 0 covers it exactly.
        /// </summary>
        protected Rectangle2Dd mEntireLayerBounds;
        protected Projection mSourceProj;
        /// <summary>
        /// Query string split off the base URL, including the leading '?'. It is appended to
        /// request paths and is also part of the cache directory name.
        /// </summary>
        protected string mExtraURLParams;
        /// <summary>
        /// True when the base URL is a placeholder template: it holds both %x and %y, or %quad, or
        /// both %lat and %lon.
        /// </summary>
        protected bool mIsCustomURL;

        /// <summary>
        /// Length of the longest tile path this source can produce. Zero means it is not yet
        /// computed; GetSourceTileDirectory fills it on first use.
        /// </summary>
        protected int mMaxTileFilenameLen;

        public TiledOnlineRasterOverlay(OnlineDataSource aSource) : base(aSource)
        {
            mDownloadFileDirectoryName = "OSMTile";
            mMaxTileFilenameLen = 0;

            // Clamping to at least one keeps the divisions by level 0 counts in BuildZoomLevelList
            // and GetTileBoundsLatLon away from zero.
            mSource.mLevel0TileCols = Math.Max(mSource.mLevel0TileCols, 1);
            mSource.mLevel0TileRows = Math.Max(mSource.mLevel0TileRows, 1);

            mRefreshTimeMinutes = mSource.GetRefreshTimeMinutes();
            mSourceProj = EpsgCodeMapper.GetProjFromEpsgCode(mSource.GetNativeEpsgCode());
            mIsVertical = (String.Compare(mSource.mFileExt, "gmg", true) == 0) || (OnlineDataSource.Type.VWorldDEM == mSource.mType);

            //must do this before zoom levels are built...
            uint w = 0, h = 0;
            // An empty source bounds rectangle leaves the inherited mSourceLatLonBounds unchanged.
            if (!mSource.mLatLonBounds.IsEmpty())
            {
                mSourceLatLonBounds = mSource.mLatLonBounds;
            }
            // A latitude/longitude grid spans the source's bounds, which GetTileBoundsLatLon
            // divides by the level 0 counts.
            if (OnlineDataSource.Type.VWorldDEM == mSource.mType || OnlineDataSource.Projection.LatLonWGS84 == mSource.mProjection)
                mEntireLayerBounds = mSource.mLatLonBounds;
            else
            {
                // The Mercator level 0 tile at row 0, col 0 spans the whole world, so this yields
                // the full extent.
                mEntireLayerBounds = GetTileBounds(0, 0, 0, ref w, ref h);

                //do intersection with this to clip it to covered area...
                Rectangle2Dd fullLayerBounds;
                fullLayerBounds = GetTileBoundsLatLon(0, 0, 0);
                // Clips the source's lat/lon coverage to what Mercator tiles can show. For
                // example, TileToLat for rows 0 and 1 at zoom 0 limits latitude to about plus or
                // minus 85.05 degrees.
                mSourceLatLonBounds.IntersectRect(mSourceLatLonBounds, fullLayerBounds);
            }

            mIsCustomURL = (-1 != mSource.mBaseURL.IndexOf("%x") && -1 != mSource.mBaseURL.IndexOf("%y"));
            if (!mIsCustomURL) mIsCustomURL = (-1 != mSource.mBaseURL.IndexOf("%quad"));
            if (!mIsCustomURL) mIsCustomURL = (-1 != mSource.mBaseURL.IndexOf("%lat") && -1 != mSource.mBaseURL.IndexOf("%lon"));

            mExtraURLParams = "";
            int questionMarkIndex = mSource.mBaseURL.IndexOf("?");
            if (-1 != questionMarkIndex)
            {
                mExtraURLParams = mSource.mBaseURL.Substring(questionMarkIndex);
                mSource.mBaseURL = mSource.mBaseURL.Substring(0, questionMarkIndex);
            }

            mBaseTileSize = mSource.mTileSize;
        }

        /// <summary>
        /// The order matters here. SetNativeProjection must run before BuildZoomLevelList, because
        /// the meters-per-pixel values use GetNativeProjection. GetSourceTileDirectory also needs
        /// the zoom list built before it can size filenames.
        /// </summary>
        public override bool Load()
        {
            bool ret = false;
            try
            {
                if (!IsBaseUrlValid(mSource.mBaseURL))
                    throw new Exception(String.Format(Localization.GetString("core_fmt_invalid_server_url"), mSource.mBaseURL));

                // A failed base load returns false without showing a dialog. Only the exceptions
                // below reach the message box.
                if (!base.Load()) return false;

                mTempPath = String.Concat(FileSysUtils.GetOnlineDataCacheDirectory(), FileSysUtils.GetDirectorySeparator(), mDownloadFileDirectoryName);
                if (!FileSysUtils.CreateDirectory(mTempPath))
                    throw new Exception(Localization.GetString("core_unable_create_temp_dir_tile_image"));

                exc.Assert(mSource.mTileSize != 0);
                exc.Assert(mSourceProj != null);

                if (!Projection.IsSupportedProjection(mSourceProj))
                {
                    SetFailLoadProjection(true);
                    return false;
                }
                SetNativeProjection(mSourceProj);

                BuildZoomLevelList();

                // Extensions are matched case-insensitively. An extension not listed here leaves
                // mFormatName.mFormat as it was.
                if (String.Compare(mSource.mFileExt, "png", true) == 0) mFormatName.mFormat = Format.PNG;
                else if (String.Compare(mSource.mFileExt, "jpg", true) == 0) mFormatName.mFormat = Format.JPG;
                else if (String.Compare(mSource.mFileExt, "gmg", true) == 0) mFormatName.mFormat = Format.GMG;
                else if (String.Compare(mSource.mFileExt, "bmp", true) == 0) mFormatName.mFormat = Format.BMP;
                else if (String.Compare(mSource.mFileExt, "tif", true) == 0) mFormatName.mFormat = Format.GeoTIFF;
                else if (String.Compare(mSource.mFileExt, "bil", true) == 0) mFormatName.mFormat = Format.BILTerrain;

                ret = CompleteLoad();
            }
            catch (Exception e)
            {
                // Any exception thrown while loading is shown to the user, and Load returns false.
                Map.Instance.ShowMessageDlg(Localization.GetString("core_title_error"), e.Message);
            }
            return ret;
        }

        public override void Unload()
        {
            base.Unload();
        }

        /// <summary>
        /// The overlay never reports itself as empty, even before tiles exist.
        /// </summary>
        public override bool IsEmpty()
        {
            return false;
        }

        /// <summary>
        /// Builds one digit per zoom level, from the finest level outward, by prepending 2*(row
        /// bit)+(col bit). Example: zoom 2, row 3, col 1 gives digit 3 and then digit 2, so the
        /// result is "23". Zoom 0 gives an empty string.
        /// </summary>
        public static string BuildQuadTreeFilename(int aZoomLevel, int aTileRow, int aTileCol)
        {
            int j = aTileRow;
            int k = aTileCol;
            string quadTreeFilename = "";
            for (int i = aZoomLevel; i > 0; i--)
            {
                int quadIndex = 2 * (j % 2) + (k % 2);
                quadTreeFilename = ((char)('0' + quadIndex)).ToString() + quadTreeFilename;
                j /= 2;
                k /= 2;
            }
            return quadTreeFilename;
        }

        /// <summary>
        /// A URL counts as valid exactly when WebUtils.ParseURL can split it. The parsed parts are
        /// discarded.
        /// </summary>
        public static bool IsBaseUrlValid(string aBaseURL)
        {
            WebUtils.ServiceType service = WebUtils.ServiceType.HTTP;
            string server = "", path = "";
            ushort port = 0;

            return (WebUtils.ParseURL(aBaseURL, ref service, ref server, ref path, ref port));
        }

        //return row and col to actual osm tile containing this point
        protected override bool GetTileAtLocation(Point2Dd aNativePt, uint aZoomLevel, ref int aRow, ref int aCol, bool aAllowOutOfBounds)
        {
            if (aZoomLevel >= mZoomLevelList.Count) return false;

            ZoomLevel zoomLevel = mZoomLevelList[(int)aZoomLevel];

            double xoff = aNativePt.X - mEntireLayerBounds.Left;
            double yoff = 0;
            // MBTiles and VWorldDEM count rows upward from the bottom edge; every other type
            // counts downward from the top edge.
            if (IsOriginAtLowerLeft())
                yoff = aNativePt.Y - mEntireLayerBounds.Bottom;
            else
                yoff = mEntireLayerBounds.Top - aNativePt.Y;

            if ((xoff >= 0) && (yoff >= 0))
            {
                // Example: offset 1000 units, pixel size 2 and 256-pixel tiles give 1000/2/256 =
                // 1.95, which truncates to index 1.
                aRow = (int)(yoff / zoomLevel.mPixelSize / mSource.mTileSize);
                aCol = (int)(xoff / zoomLevel.mPixelSize / mSource.mTileSize);

                if ((aRow < zoomLevel.mNumTileRows) && (aCol < zoomLevel.mNumTileCols))
                    return true;
                else if (mEntireLayerBounds.IsPointInRect(aNativePt))
                {
                    // A point inside the layer bounds can land one past the last tile, for example
                    // exactly on the right or bottom edge. It is clamped to the last row or
                    // column.
                    aRow = Math.Min(aRow, zoomLevel.mNumTileRows - 1);
                    aCol = Math.Min(aCol, zoomLevel.mNumTileCols - 1);
                    return true;
                }
                else if (aAllowOutOfBounds) return true;
            }
            return false;
        }

        protected override void CreateHTTPConnection() { }

        /// <summary>
        /// Layout is &lt;source directory&gt;/&lt;zoom&gt;/&lt;row&gt;/&lt;col&gt;.&lt;ext&gt;. For
        /// example, zoom 3, row 5, col 2 with a png source gives ".../3/5/2.png". An empty string
        /// means the source directory could not be built.
        /// </summary>
        protected override string GetTileFilename(uint aZoomLevel, int aRow, int aCol, string aPath = "")
        {
            string fullPath = GetSourceTileDirectory( String.IsNullOrEmpty( aPath ) ? mTempPath : aPath );
            if (String.IsNullOrEmpty(fullPath)) return "";

            string filename = String.Format("{0}{1}{2}{3}{4}{5}{6}.{7}",
                fullPath, FileSysUtils.GetDirectorySeparator(),
                aZoomLevel, FileSysUtils.GetDirectorySeparator(),
                aRow, FileSysUtils.GetDirectorySeparator(),
                aCol, mSource.mFileExt);
            exc.Assert(filename.Length < 1024);
            return filename;

        }

        /// <summary>
        /// Returns only the path and query part of the parsed URL, never the server. It is either a
        /// filled-in placeholder template or a zoom/column/row layout chosen by source type. An
        /// empty string means the tile bounds were empty or the URL did not parse.
        /// </summary>
        protected override string GetTileDownloadUrl(TileID aTileId, bool aOnlyTileSuffix = false)
        {
            //retrieve remap it back to the quad tree in case we are for example
            //retrieving something with origin at the top left from a service
            //with a lower lefty origin
            uint pixWidth = 0, pixHeight = 0;
            Rectangle2Dd tileBounds = GetTileBounds(aTileId.mZoomScale, aTileId.mTileRow, aTileId.mTileCol, ref pixWidth, ref pixHeight);
            if (tileBounds.IsEmpty()) return "";

            int tileRow = aTileId.mTileRow;
            // TMS rows are flipped against the internal row order. With 4 rows, internal row 1
            // becomes 2, and that flipped row is used in every placeholder and layout below.
            if (OnlineDataSource.Type.TMS == mSource.mType)
                tileRow = (mZoomLevelList[(int)aTileId.mZoomScale].mNumTileRows - 1) - aTileId.mTileRow;

            string baseURL = mSource.mBaseURL;
            string extraParam = mExtraURLParams;

            // User parameters are substituted before tile placeholders, so their values can
            // themselves contain placeholders.
            ReplaceUserParamsInString(ref baseURL);
            ReplaceUserParamsInString(ref extraParam);

            if (mIsCustomURL)
            {
                string colStr = String.Format("{0}", aTileId.mTileCol);
                string colStrHex = String.Format("{0:X8}", aTileId.mTileCol);
                string rowStr = String.Format("{0}", tileRow);
                string rowStrHex = String.Format("{0:X8}", tileRow);
                string zoomStr = String.Format("{0}", aTileId.mZoomScale);
                string quadStr = BuildQuadTreeFilename((int)aTileId.mZoomScale, tileRow, aTileId.mTileCol);
                string widthStr = String.Format("{0}", pixWidth);
                string heightStr = String.Format("{0}", pixHeight);

                //replace params in url and params

                baseURL = baseURL.Replace("%x_hex", colStrHex);
                extraParam = extraParam.Replace("%x_hex", colStrHex);

                // Bare %x is replaced only after %x_hex. Swapping the order would rewrite the
                // prefix of %x_hex and leave a stray "_hex". The same applies to %y below.
                baseURL = baseURL.Replace("%x", colStr);
                extraParam = extraParam.Replace("%x", colStr);

                baseURL = baseURL.Replace("%y_hex", rowStrHex);
                extraParam = extraParam.Replace("%y_hex", rowStrHex);

                baseURL = baseURL.Replace("%y", rowStr);
                extraParam = extraParam.Replace("%y", rowStr);

                baseURL = baseURL.Replace("%z", zoomStr);
                extraParam = extraParam.Replace("%z", zoomStr);

                baseURL = baseURL.Replace("%quad", quadStr);
                extraParam = extraParam.Replace("%quad", quadStr);

                baseURL = baseURL.Replace("%width", widthStr);
                extraParam = extraParam.Replace("%width", widthStr);

                baseURL = baseURL.Replace("%height", heightStr);
                extraParam = extraParam.Replace("%height", heightStr);

                // Each %rand[a-b] in the base URL is swapped for a number in [a, b] picked from
                // the column plus the row. The same tile therefore always maps to the same choice.
                // Only the base URL is searched, not the extra parameters. A bracket with no
                // closing ']' is left alone.
                int rndIndex = -1;
                while (-1 != (rndIndex = baseURL.IndexOf("%rand[", rndIndex + 1)))
                {
                    int rndEndIndex = baseURL.IndexOf("]", rndIndex);
                    if (-1 != rndEndIndex)
                    {
                        string valOptsStr = baseURL.Substring(rndIndex + 6, rndEndIndex - (rndIndex + 6));
                        bool valid = false;

                        ValListInt64 valOpts = StringUtils.ParseDelimitedStringToInt64Values(valOptsStr, '-', ref valid, Int32.MinValue, Int32.MaxValue, false);
                        int startValOpt = 1;
                        int endValOpt = 1;
                        // Two values give the range, and one value gives 1 to that value. Anything
                        // else leaves the range 1 to 1, and reversed bounds are swapped below.
                        if (2 == valOpts.Count)
                        {
                            startValOpt = (int)valOpts[0];
                            endValOpt = (int)valOpts[1];
                        }
                        else if (1 == valOpts.Count)
                            endValOpt = (int)valOpts[0];

                        if (startValOpt > endValOpt)
                        {
                            int temp = startValOpt;
                            startValOpt = endValOpt;
                            endValOpt = temp;
                        }

                        int numOpts = endValOpt - startValOpt + 1;
                        // Example: %rand[1-4] with column 5 and row 2 gives (7 % 4) + 1 = 4.
                        int selOpt = (aTileId.mTileCol + aTileId.mTileRow) % numOpts + startValOpt;
                        string optStr = String.Format("{0}", selOpt);

                        string origRndStr = baseURL.Substring(rndIndex, rndEndIndex - rndIndex + 1);

                        baseURL = baseURL.Replace(origRndStr, optStr);

                    }
                }

                // "%l" catches both %lat and %lon. The tile center is projected from the native
                // projection to WGS84 lat/lon, and the placeholders stay in place if projection
                // fails.
                if ((-1 != baseURL.IndexOf("%l")) || (-1 != extraParam.IndexOf("%l")))
                {
                    //need to project a point to desired lat/lon
                    GeographicProjection llProj = new GeographicProjection(Datum.eWGS84);
                    var center = tileBounds.Center();
                    if (CoordinateTransforms.ProjectPoint(ref center, GetNativeProjection(), llProj))
                    {
                        string latStr = String.Format("{0:.0000000}", center.Y);
                        string lonStr = String.Format("{0:.0000000}", center.X);

                        baseURL = baseURL.Replace("%lat", latStr);
                        extraParam = extraParam.Replace("%lat", latStr);
                        baseURL = baseURL.Replace("%lon", lonStr);
                        extraParam = extraParam.Replace("%lon", lonStr);
                    }
                }

                // Anything after the first '&' left in the base URL is moved in front of the extra
                // parameters. ParseURL then sees only the address part.
                int extraParamStartIndex = baseURL.IndexOf('&');
                if (-1 != extraParamStartIndex)
                {
                    extraParam = baseURL.Substring(extraParamStartIndex) + extraParam;
                    baseURL = baseURL.Substring(0, extraParamStartIndex);
                }
            }

            WebUtils.ServiceType service = WebUtils.ServiceType.HTTP;
            string server = "", path = "";
            ushort port = 80;
            if (!WebUtils.ParseURL(baseURL, ref service, ref server, ref path, ref port)) return "";

            string fullPath = "";
            bool addExtraParams = true;

            // In template mode the filled-in path is used as is. Placeholders have already set
            // zoom, row and column.
            if (mIsCustomURL)
                fullPath = path;
            else if (OnlineDataSource.Type.TMS == mSource.mType)
            {
                // TMS layout is zoom/col/row with the flipped row. aOnlyTileSuffix drops the
                // parsed path prefix.
                fullPath = String.Format("{0}{1}/{2}/{3}.{4}", aOnlyTileSuffix ? "" : path, aTileId.mZoomScale, aTileId.mTileCol, tileRow, mSource.mFileExt);
            }
            else if (OnlineDataSource.Type.GoogleMaps == mSource.mType)
            {
                // For these hosts, tile coordinates go into query parameters as x, y and z rather
                // than into the path. The extra parameters are already folded into fullParam, so
                // they are not appended again.
                if ((-1 != server.IndexOf("nearmap.com")) ||
                    (-1 != server.IndexOf("keyhole.com")) ||
                    (-1 != server.IndexOf("google.com")))
                {
                    string fullParam = String.Format("{0}&x={1}&y={2}&z={3}", extraParam, aTileId.mTileCol, tileRow, aTileId.mZoomScale);
                    addExtraParams = false;

                    int clientVersion = 747;
                    string versionCurrStr = String.Format("v={0}", clientVersion);
                    // When fullParam holds some "v=" value other than the current one, each "v=N"
                    // for N from 100 up to one below clientVersion is rewritten to the current
                    // value.
                    if ((clientVersion != 0) && (-1 != fullParam.IndexOf("v=")) && (-1 == fullParam.IndexOf(versionCurrStr)))
                    {
                        //set it to current in chrome
                        for (int i = 100; i < clientVersion; i++)
                        {
                            string verOldStr = String.Format("v={0}", i);
                            fullParam = fullParam.Replace(verOldStr, versionCurrStr);
                        }
                    }

                    // Encoded "%26" is turned back into '&'. When "hl=en" is present, the tile
                    // parameters are inserted right after it instead of appended to the path.
                    path = path.Replace("%26", "&");
                    if (-1 != path.IndexOf("hl=en"))
                    {
                        path = path.Replace("hl=en", "hl=en" + fullParam);
                        fullPath = path;
                    }
                    else
                        fullPath = String.Format("{0}{1}", aOnlyTileSuffix ? "" : path, fullParam);
                }
                else
                {
                    // This layout puts the row before the column, unlike the TMS and default
                    // layouts.
                    fullPath = String.Format("{0}{1}/{2}/{3}.{4}", aOnlyTileSuffix ? "" : path, aTileId.mZoomScale, tileRow, aTileId.mTileCol, mSource.mFileExt);
                }
            }
            else
            {
                // Default layout is zoom/col/row, with the row unflipped for non-TMS types.
                fullPath = String.Format("{0}{1}/{2}/{3}.{4}", aOnlyTileSuffix ? "" : path, aTileId.mZoomScale, aTileId.mTileCol, tileRow, mSource.mFileExt);
            }

            if (addExtraParams)
                fullPath += extraParam;
            return fullPath;

        }

        //pass nonzero values in width/height to skip computation and access tile bounds cache (needed to get unknown tiles with variable size tiles)
        protected override Rectangle2Dd GetTileBounds(uint aZoomLevel, int aTileRow, int aTileCol, ref uint aPixWidth, ref uint aPixHeight)
        {
            // For a known zoom level, the level's tile pixel size overwrites the caller's values.
            // The cache lookup below is then always attempted.
            if (aZoomLevel < mZoomLevelList.Count)
            {
                ZoomLevel zoomLevel = mZoomLevelList[(int)aZoomLevel];
                aPixWidth = (uint)zoomLevel.mTileWidth;
                aPixHeight = (uint)zoomLevel.mTileHeight;
            }

            Rectangle2Dd retRect = new Rectangle2Dd();
            TileID tileId = new TileID(aZoomLevel, aTileRow, aTileCol);
            // GetCachedTileBounds always reports a miss, so bounds are recomputed on every call.
            if ((aPixWidth > 0) && (aPixHeight > 0) && GetCachedTileBounds(tileId, ref retRect))
                return retRect;

            retRect = CalculateTileBounds(tileId, ref aPixWidth, ref aPixHeight);
            if (mZoomLevelList.Count != 0)
                AddTileBoundsToCache(tileId, retRect);

            return retRect;
        }

        /// <summary>
        /// Intentionally stores nothing.
        /// </summary>
        protected void AddTileBoundsToCache(TileID aTileId, Rectangle2Dd aBounds)
        {
            //don't cache these, since we want to compute tile bounds as we
            //read additional pages...
        }

        //returns TRUE if it finds a match...
        protected bool GetCachedTileBounds(TileID aTileId, ref Rectangle2Dd aBounds)
        {
            // Never finds a match, so GetTileBounds always falls through to CalculateTileBounds.
            return false;
        }

        //this is the concatentation of a given source's name and server https://203.0.113.2:80/random_stuff
        //parts that cannot be used in a path name are modified into a valid path name
        protected string GetSourceTileDirectory(string aBaseTempDirectory)
        {
            // The directory name is built from the server plus the path and query string, with
            // invalid filename characters replaced by "-". An empty string is returned when the
            // base URL does not parse.
            WebUtils.ServiceType service = WebUtils.ServiceType.HTTP;
            string server = "", path = "";
            ushort port = 80;
            if (!WebUtils.ParseURL(mSource.mBaseURL, ref service, ref server, ref path, ref port)) return "";

            string ret = server;
            string path2 = path + mExtraURLParams;

            ret = FileSysUtils.MakeValidFilename(ret, "-");
            path2 = FileSysUtils.MakeValidFilename(path2, "-");

            if (!String.IsNullOrEmpty(ret))
                ret += FileSysUtils.GetDirectorySeparator();

            // The longest possible tile path is measured once from the last row and column of the
            // finest zoom level, since those have the most digits. This needs the zoom level list
            // to be built first.
            if (0 == mMaxTileFilenameLen)
            {
                exc.Assert(mZoomLevelList.Count > 0);
                ZoomLevel zoomLevel = mZoomLevelList[mZoomLevelList.Count - 1];
                int lastRow = zoomLevel.mStartRow + zoomLevel.mNumTileRows - 1;
                int lastCol = zoomLevel.mStartCol + zoomLevel.mNumTileCols - 1;
                string fileName = String.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}.{10}", mTempPath, FileSysUtils.GetDirectorySeparator(),
                    ret, path2, FileSysUtils.GetDirectorySeparator(), mZoomLevelList.Count - 1, FileSysUtils.GetDirectorySeparator(),
                    lastRow, FileSysUtils.GetDirectorySeparator(), lastCol,
                    mSource.mFileExt);

                //set the maximum amount our filename can be beyond room we need to compute post failure hash
                mMaxTileFilenameLen = fileName.Length;
            }

            // Example: a longest path of 1030 gives exceedLen 7. A 50-character path part is cut
            // to 43, and its last 8 characters are replaced by the 8-digit hex hash, which keeps
            // different sources apart.
            if (mMaxTileFilenameLen >= 1024)
            {
                int hashID = path2.GetHashCode();
                string hashIDStr = String.Format("{0:X8}", hashID);

                int exceedLen = mMaxTileFilenameLen - 1024 + 1;
                if (exceedLen < path2.Length)
                {
                    path2 = path2.Substring(0, path2.Length - exceedLen);
                    if (path2.Length >= hashIDStr.Length)
                        path2 = path2.Substring(0, path2.Length - hashIDStr.Length) + hashIDStr;
                    else
                        path2 = hashIDStr.Substring(hashIDStr.Length - path2.Length);
                }
                else if (exceedLen < (ret.Length + path2.Length))
                {
                    // When the path part is too short to absorb the excess, the server part is cut
                    // too. The hash replaces the server part, trimmed to the remaining length, and
                    // the path part is dropped.
                    int cutPos = ret.Length + path2.Length - exceedLen;
                    ret = hashIDStr.Length > cutPos ? hashIDStr.Substring(0, cutPos) : hashIDStr;
                    path2 = "";//description to short for hash, just ignore it
                }
                else
                {
                    exc.Assert(false); //Really shouldn't happen - up in the highest zoom level adding in the attribs exceed our limit
                }
                
            }

            // The result is the base directory, a separator, then the server part followed
            // directly by the path part.
            string fullPath = String.Format("{0}{1}{2}{3}", aBaseTempDirectory, FileSysUtils.GetDirectorySeparator(), ret, path2);
            exc.Assert(fullPath.Length < 1024);

            return fullPath;   
        }

        /// <summary>
        /// MBTiles and VWorldDEM sources number rows from the bottom edge. Row and bounds
        /// arithmetic elsewhere branches on this.
        /// </summary>
        protected bool IsOriginAtLowerLeft()
        {
            return (OnlineDataSource.Type.VWorldDEM == mSource.mType || OnlineDataSource.Type.MBTiles == mSource.mType);
        }

        /// <summary>
        /// Level 0 covers mEntireLayerBounds with the source's level 0 tile grid. Each later level
        /// halves the pixel size and meters per pixel and doubles the tile counts each way. Must
        /// run once, on an empty list.
        /// </summary>
        protected virtual void BuildZoomLevelList()
        {
            exc.Assert(mZoomLevelList.IsEmpty());

            int numZooms = mSource.mNumZoomLevels;
            //for now lay these out in such a way that each pixel is the same size and they
            //just get cut off as we draw across the entire layer
            ZoomLevel zoomLevel = new ZoomLevel();

            zoomLevel.mNumTileCols = mSource.mLevel0TileCols;
            zoomLevel.mNumTileRows = mSource.mLevel0TileRows;
            zoomLevel.mBox = new Rectangle2Dd(mEntireLayerBounds);

            // The larger of tile width and height sets the square pixel size. Example: a 360 by
            // 180 extent with 2 columns and 1 row gives 180 by 180 and pixel size 180/256. The
            // shorter side's pixel count is scaled by the ratio when measuring meters per pixel.
            double pixWidth = mEntireLayerBounds.Width() / zoomLevel.mNumTileCols;
            double pixHeight = mEntireLayerBounds.Height() / zoomLevel.mNumTileRows;
            //create graphics with larger pixel dimension (to reduces holes in output)
            //we will create extra pixels on the shorter dimension as we need to to
            //get pixel shape close to we want they are drawing
            if (pixWidth >= pixHeight)
            {
                zoomLevel.mPixelSize = pixWidth / mSource.mTileSize;
                zoomLevel.mMetersPerPixel = MeasureUtils.GetMetersPerPixel(mEntireLayerBounds, mSource.mTileSize * zoomLevel.mNumTileCols, MathUtils.Round32(mSource.mTileSize * pixHeight / pixWidth) * zoomLevel.mNumTileRows, GetNativeProjection(), false, false);
            }
            else
            {
                zoomLevel.mPixelSize = pixHeight / mSource.mTileSize;
                zoomLevel.mMetersPerPixel = MeasureUtils.GetMetersPerPixel(mEntireLayerBounds, MathUtils.Round32(mSource.mTileSize * pixWidth / pixHeight) * zoomLevel.mNumTileCols, mSource.mTileSize * zoomLevel.mNumTileRows, GetNativeProjection(), false, false);
            }

            mZoomLevelList.Add(zoomLevel);

            mMinZoomLevel = (uint)mSource.mMinZoomLevel;
            for (uint i = 1; i < numZooms; i++)
            {
                zoomLevel = new ZoomLevel(zoomLevel);

                zoomLevel.mMetersPerPixel /= 2;
                zoomLevel.mPixelSize /= 2;
                zoomLevel.mNumTileCols *= 2;
                zoomLevel.mNumTileRows *= 2;

                // The minimum zoom is raised to the highest level with at most 64 tiles. From a
                // 1x1 level 0 that is level 3 (8x8); from 2x1 it is level 2 (8x4). Level 0 is not
                // checked here.
                if (((long)zoomLevel.mNumTileCols * zoomLevel.mNumTileRows) <= 64)
                    mMinZoomLevel = Math.Max(mMinZoomLevel, i);

                mZoomLevelList.Add(zoomLevel);
            }
        }

        /// <summary>
        /// Lat/lon sources use an even grid. Example: a 360-degree width with 2 level 0 columns at
        /// zoom 1 gives 90-degree tiles. Other sources use Web Mercator tile edges, which ignore
        /// the level 0 counts.
        /// </summary>
        protected virtual Rectangle2Dd GetTileBoundsLatLon(uint aZoomLevel, int aTileRow, int aTileCol)
        {
            Rectangle2Dd retRect = new Rectangle2Dd();
            if (OnlineDataSource.Projection.LatLonWGS84 == mSource.mProjection)
            {
                double fullWidth = mEntireLayerBounds.Width();
                double fullHeight = mEntireLayerBounds.Height();

                double tileWidth = (fullWidth / mSource.mLevel0TileCols) / Math.Pow(2, aZoomLevel);
                double tileHeight = (fullHeight / mSource.mLevel0TileRows) / Math.Pow(2, aZoomLevel);

                double left = mEntireLayerBounds.Left + aTileCol * tileWidth;
                double right = left + tileWidth;

                double top = 0, bottom = 0;
                if (IsOriginAtLowerLeft())
                {
                    bottom = mEntireLayerBounds.Bottom + aTileRow * tileHeight;
                    top = bottom + tileHeight;
                }
                else
                {
                    top = mEntireLayerBounds.Top - aTileRow * tileHeight;
                    bottom = top - tileHeight;
                }

                retRect.SetPoints(left, bottom, right, top);
            }
            else
            {
                // Edges come from the Mercator formulas for this tile and the next index, so Top
                // is the northern edge and Bottom the southern one.
                retRect.Left = TileToLong(aTileCol, aZoomLevel);
                retRect.Top = TileToLat(aTileRow, aZoomLevel);
                retRect.Right = TileToLong(aTileCol + 1, aZoomLevel);
                retRect.Bottom = TileToLat(aTileRow + 1, aZoomLevel);
            }

            return retRect;
        }

        protected virtual Rectangle2Dd CalculateTileBounds(TileID aTileId, ref uint aPixWidth, ref uint aPixHeight)
        {
            aPixWidth = mSource.mTileSize;
            aPixHeight = mSource.mTileSize;

            Rectangle2Dd retRect = GetTileBoundsLatLon(aTileId.mZoomScale, aTileId.mTileRow, aTileId.mTileCol);
            // Lat/lon tile edges are projected into the source projection, so bounds are returned
            // in native units. Lat/lon sources return the grid rectangle unchanged.
            if (OnlineDataSource.Projection.LatLonWGS84 != mSource.mProjection)
            {
                GeographicProjection latLonProj = new GeographicProjection(Datum.eWGS84);

                //project points from lat/lon into the source projection
                retRect = CoordinateTransforms.ProjectRectangle(retRect, latLonProj, mSourceProj, 4, 4, true);
            }

            return retRect;
        }

        /// <summary>
        /// Web Mercator latitude to row index, counted from the north edge. Example: latitude 0 at
        /// zoom 1 gives (1 - 0)/2 * 2 = 1.
        /// </summary>
        protected static int LatToTile(double aLat, uint aZoomLevel)
        {
            return (int)(Math.Floor((1 - Math.Log(Math.Tan(MathUtils.DegToRad(aLat)) + 1 / Math.Cos(MathUtils.DegToRad(aLat))) / Math.PI) / 2 * Math.Pow(2, aZoomLevel)));
        }

        /// <summary>
        /// Longitude to column index. Example: longitude 0 at zoom 1 gives 180/360 * 2 = 1.
        /// </summary>
        protected static int LongToTile(double aLon, uint aZoomLevel)
        {
            return (int)(Math.Floor((aLon + 180) / 360 * Math.Pow(2, aZoomLevel)));
        }

        /// <summary>
        /// Inverse of LatToTile for the northern edge of row aY, using atan(sinh(n)). Example: row
        /// 1 at zoom 1 gives n = 0, so latitude 0.
        /// </summary>
        protected static double TileToLat(int aY, uint aZoomLevel)
        {
            double n = Math.PI - 2 * Math.PI * aY / Math.Pow(2, aZoomLevel);
            return 180 / Math.PI * Math.Atan(0.5 * (Math.Exp(n) - Math.Exp(-n)));
        }

        /// <summary>
        /// Western edge longitude of column aX. Example: column 1 at zoom 1 gives 1/2 * 360 - 180 =
        /// 0.
        /// </summary>
        protected static double TileToLong(int aX, uint aZoomLevel)
        {
            return aX / Math.Pow(2, aZoomLevel) * 360 - 180;
        }
    }
}

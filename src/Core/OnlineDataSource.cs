/*
 * Holds one online map data source and its settings: provider type, URLs, tiling, projection,
 * server limits, user parameters and per-service layer details. Each nested value class has a copy
 * constructor, and the outer copy constructor calls them so that a copy shares no list or
 * sub-object with the source it came from. Text forms round-trip through a small type-name table,
 * '~' delimited limits and '|' delimited sub-sources. A source can be built with defaults, filled
 * in, merged with a server-limits source through ApplyServerLimits, and then checked with IsValid;
 * LoadBoundsOptions turns a source plus the current view or GPS position into a rectangle to load.
 */
namespace WelvaZo.Core
{
    public class OnlineDataSource
    {
        public const string GroupSeparator = "<sub>";

        /// <summary>
        /// The numeric values are explicit, so reordering the members keeps stored numbers stable.
        /// Text names come from mTypeNames, and IsSupportedType accepts only four of these values.
        /// </summary>
        public enum Type
        {
            Undefined = 0,          // Undefined source type

            // Formally supported source types
            OSM = 1,                // OpenStreetMap data, use MapQuest tile server. 
            GoogleMaps = 2,         // Google Maps API tiled publishing
            WMTS = 3,               // OpenGIS Web Map Tile Service Specification (since 1.0)
            WMS = 4,                // OpenGIS Web Map Service Implementation Specification (since 1.1 16-Oct-2000)
            WFS = 5,                // OpenGIS Web Feature Service Implementation Specification (since 1.0.0 27-Apr-2005)
            WCS = 6,                // OpenGIS Web Coverage Service Implementation Specification (since 2003)

            // Types supported for compatibility. Most of them are deprecated
            IntermapWebSite = 7,    // Intermap Web Maps Website (Deprecated)
            TMS = 8,                // OSG 'Tile Map Service' - An Interface for Accessing Tile Maps (since 2003)
            SpatialOnDemand = 9,    // Spatial On Demand (Proprietary)
            MapMart = 10,           // MapMart (Deprecated)
            IntermapGMS = 11,       // Intermap GMS client (Deprecated)
            DigitalGlobeWMS = 12,   // DigitalGlobe WMS-variant (Deprecated)
            ServerLimit = 13,       // defines user access limitations per server (e.g. max downloads per day)
            WebSite = 14,           // Web site URL
            External = 15,          // Here 'External' means that this source must be processed by external program.
            GvlfLidar = 16,          // Lidar Point Cloud Streaming (Gooogle Cloud)
            VWorldDEM = 17,          // Korean DEM source from Vworld Project based on WMS
            GeoPackage = 18,         // OGC - GeoPackage - Standard 1.2.0
            MBTiles = 19,           // OSGeo - MBTiles database format (version 1.3)
            RMaps = 20,            // Compatible with phone applications RMaps and OSMTracker (Online mode)
        }

        public enum SubType 
        { 
            Undefined = 0,
            BuiltIn = 1,
            Custom = 2,
            Saved = 3
        }

        /// <summary>
        /// GetNativeEpsgCode and GetProjectionDescription both switch over these values. Undefined
        /// has no case in either: it trips the assert and falls back to the Web Mercator code in
        /// the first, and yields an empty string in the second.
        /// </summary>
        public enum Projection { Undefined = 0, LatLonWGS84 = 1, WebMercator = 2, WorldMercator = 3 }

        // Limits from Server. Some of them can be bypassed by user actions (see RasterOverlay)
        public class Limits
        {
            /// <summary>
            /// These defaults are exactly the state that SaveToString writes as an empty string: no
            /// id, zero downloads, export and digitizing allowed, caching enabled. ApplyExtraLimits
            /// relies on that to detect limits that were never set.
            /// </summary>
            public Limits()
            {
                mSourceId = "";
                mMaxDownloadsPerDay = 0;
                mIsExportable = true;
                mIsDigitizeAllowed = true;
                mIsCachingDisabled = false;
            }

            public Limits(Limits aOther)
            {
                mSourceId = aOther.mSourceId;
                mMaxDownloadsPerDay = aOther.mMaxDownloadsPerDay;
                mIsExportable = aOther.mIsExportable;
                mIsDigitizeAllowed = aOther.mIsDigitizeAllowed;
                mIsCachingDisabled = aOther.mIsCachingDisabled;
            }

            // Replace limits from aExtraLimits when necessary
            public void ApplyExtraLimits(Limits aExtraLimits)
            {
                // Both sides are compared through their serialized form, so "unset" means all
                // defaults. When this object already carries any non-default value, nothing is
                // taken from aExtraLimits, not even fields it leaves at default. The copy goes
                // through LoadFromString, so the two objects share no state afterwards.
                if (string.IsNullOrEmpty(SaveToString()) && !string.IsNullOrEmpty(aExtraLimits.SaveToString()))
                    LoadFromString(aExtraLimits.SaveToString());
            }

            public bool LoadFromString(string aStr)
            {
                // The expected form is sourceId~maxDownloads~flags. With fewer than three parts
                // the method returns false before any field is written, so the current values stay
                // as they were.
                StringList lParts = StringUtils.ParseDelimitedString(aStr, '~', true, true, false, true);
                if (lParts.Count < 3) return false;
                
                mSourceId = lParts[0];
                mMaxDownloadsPerDay = (uint)StringUtils.GetInt32(lParts[1]);
                // Flags are a bit mask: 0x01 exportable, 0x02 digitizing allowed, 0x04 caching
                // disabled. For example "src~50~3" gives 50 downloads a day, export and digitizing
                // allowed and caching enabled, while a flags value of 4 disables export,
                // digitizing and caching together.
                uint lFlags = (uint)StringUtils.GetInt32(lParts[2]);
                mIsExportable     = (lFlags & 0x01) != 0;
                mIsDigitizeAllowed = (lFlags & 0x02) != 0;
                mIsCachingDisabled = (lFlags & 0x04) != 0;
                return true;
            }

            public string SaveToString()
            {
                string lStr = "";
                // All-default limits serialize to an empty string rather than "~0~3", which lets
                // callers test for unset limits with string.IsNullOrEmpty. Any other state is
                // written in the same three-part layout that LoadFromString reads back.
                if (!(string.IsNullOrEmpty(mSourceId) && (0 == mMaxDownloadsPerDay) && mIsExportable && mIsDigitizeAllowed && 
                      !mIsCachingDisabled))
                {
                    uint lFlags = 0;
                    if (mIsExportable)      lFlags |= 0x01;
                    if (mIsDigitizeAllowed) lFlags |= 0x02;
                    if (mIsCachingDisabled) lFlags |= 0x04;
                    lStr = string.Format("{0}~{1}~{2}", mSourceId, mMaxDownloadsPerDay, lFlags);
                }
                return lStr;
            }

            public string mSourceId;
            public uint mMaxDownloadsPerDay;
            public bool mIsExportable;
            public bool mIsDigitizeAllowed;
            public bool mIsCachingDisabled;
        }

        // styles for WMS, WCS layers
        public class LayerNameStyle
        {
            public LayerNameStyle()
            {
                mName = "";
                mStyle = "";
            }

            public LayerNameStyle(LayerNameStyle aOther)
            {
                mName = aOther.mName;
                mStyle = aOther.mStyle;
            }

            public string mName;
            public string mStyle;
        }
        public class LayerNameStyleList : ListEx<LayerNameStyle>
        {
            public LayerNameStyleList()
                : base()
            { 
            }

            public LayerNameStyleList(int aCapacity)
                : base(aCapacity)
            {
            }

            /// <summary>
            /// Each element is copied through the LayerNameStyle copy constructor, so editing an
            /// entry in the new list leaves the old list unchanged. Capacity is set first so the
            /// loop does not grow the backing store step by step.
            /// </summary>
            public LayerNameStyleList(LayerNameStyleList aOther)
            {
                Capacity = aOther.Count;
                foreach (LayerNameStyle ls in aOther)
                    Add(new LayerNameStyle(ls));
            }
        }

        public class UserParam
        {
            public UserParam()
            {
                mReplaceStr = "";
                mPrompt = "";
                mDefault = "";
                mRegKey = "";
                mAllowEmpty = false;
            }

            public UserParam(UserParam aOther)
            {
                mReplaceStr = aOther.mReplaceStr;
                mPrompt = aOther.mPrompt;
                mDefault = aOther.mDefault;
                mRegKey = aOther.mRegKey;
                mAllowEmpty = aOther.mAllowEmpty;
            }

            /// <summary>
            /// An empty or null value passes only when mAllowEmpty is set. For example, with
            /// mAllowEmpty false, "" gives false and "x" gives true.
            /// </summary>
            public bool IsValueValid(string aVal)
            {
                return !string.IsNullOrEmpty(aVal) || mAllowEmpty;
            }

            public string mReplaceStr;
            public string mPrompt;
            public string mDefault;
            public string mRegKey;
            public bool mAllowEmpty;
        }
        public class UserParamList : ListEx<UserParam>
        {
            public UserParamList() 
                : base()
            { 
            }

            public UserParamList(int aCapacity)
                : base(aCapacity)
            {
            }

            /// <summary>
            /// Deep copy: every UserParam is duplicated, so the two lists can be edited
            /// independently.
            /// </summary>
            public UserParamList(UserParamList aOther)
            {
                Capacity = aOther.Count;
                foreach (UserParam up in aOther)
                    Add(new UserParam(up));
            }
        }

        public class SubSourceForScales
        {
            public SubSourceForScales()
            {
                mServiceName = "";
                mLayerNameStyle = new LayerNameStyle();
                // Zero values in both fields of the resolution range fail the ResX < ResY check
                // that ParseFromString applies, so a default instance counts as an empty range.
                mResRange = new RasterOverlay.SpatialRes(0, 0);
            }

            public SubSourceForScales(SubSourceForScales aOther)
            {
                mServiceName = aOther.mServiceName;
                mLayerNameStyle = new LayerNameStyle(aOther.mLayerNameStyle);
                // A new SpatialRes is built from the two values, so the copy never refers to the
                // other object's range.
                mResRange = new RasterOverlay.SpatialRes(aOther.mResRange.ResX, aOther.mResRange.ResY);
            }

            public bool ParseFromString(string aStr)
            {
                // The expected form is service|layer|resX|resY. The style and any parts after the
                // fourth are ignored.
                StringList lParts = StringUtils.ParseDelimitedString(aStr, '|', false, true, false, true);
                if (lParts.Count < 4)
                    return false;

                mServiceName = lParts[0];
                mLayerNameStyle.mName = lParts[1];
                // The fields are assigned before the range test, so even when false is returned
                // this object already holds the parsed values.
                mResRange.ResX = StringUtils.GetDouble(lParts[2]);
                mResRange.ResY = StringUtils.GetDouble(lParts[3]);

                // Only a range with a strictly smaller first value is accepted. For example
                // "svc|roads|0.5|2" returns true, while "svc|roads|2|2" stores both values but
                // returns false.
                return (mResRange.ResX < mResRange.ResY);
            }

            public string BuildString()
            {
                // Resolutions are written with two decimals, so 0.125 comes back as 0.13 after a
                // BuildString and ParseFromString round trip. The style is not written.
                return string.Format("{0}|{1}|{2:0.00}|{3:0.00}", mServiceName, mLayerNameStyle.mName, mResRange.ResX, mResRange.ResY);
            }

            public string mServiceName;
            public LayerNameStyle mLayerNameStyle;
            public RasterOverlay.SpatialRes mResRange;
        }
        public class SubSourceList : ListEx<SubSourceForScales>
        {
            public SubSourceList()
                : base()
            {
            }

            public SubSourceList(int aCapacity)
                : base(aCapacity)
            {
            }

            public SubSourceList(SubSourceList aOther)
            {
                Capacity = aOther.Count;
                foreach (SubSourceForScales ss in aOther)
                    Add(new SubSourceForScales(ss));
            }
        }

        private struct TypeName
        {
            public Type mType;
            public string mName;
            public TypeName(Type aType, string aName) { mType = aType; mName = aName; }
        };
        /// <summary>
        /// The table drives both name lookups. Its order matters only where two entries would
        /// match, because both lookups return the first hit.
        /// </summary>
        private static TypeName[] mTypeNames = 
        {	
            new TypeName(Type.OSM, "OSM"),
            new TypeName(Type.GoogleMaps, "GMAP"),
            new TypeName(Type.WMTS, "WMTS"),
            new TypeName(Type.WMS, "WMS"),
            new TypeName(Type.WFS, "WFS"),
            new TypeName(Type.WCS, "WCS"),
            new TypeName(Type.IntermapWebSite, "IntermapWeb"),
            new TypeName(Type.TMS, "TMS"),
            new TypeName(Type.SpatialOnDemand, "SOD"),
            new TypeName(Type.MapMart, "MapMart"),
            new TypeName(Type.IntermapGMS, "INTERMAP_GMS"),
            new TypeName(Type.DigitalGlobeWMS, "DG_WMS"),
            new TypeName(Type.ServerLimit, "server_limits"),
            new TypeName(Type.WebSite, "web_site"),
            new TypeName(Type.External, "external"),
            new TypeName(Type.GvlfLidar, "gvlf_lidar"),
            new TypeName(Type.VWorldDEM, "vworld_dem"),
            new TypeName(Type.GeoPackage, "GeoPackage")
        };

        /// <summary>
        /// Only OSM, GoogleMaps, WMTS and WMS count as supported; every other value, Undefined
        /// included, returns false. IsValid runs this check before any per-type check.
        /// </summary>
        public static bool IsSupportedType(Type aType)
        {
            bool lRetVal = false;
            switch (aType)
            {
                case Type.OSM:
                case Type.GoogleMaps:
                case Type.WMTS:
                case Type.WMS:
                    lRetVal = true;
                    break;
            }
            return lRetVal;
        }

        public static string GetSourceTypeName(Type aType)
        {
            // Linear search over the table. A type with no entry, such as Undefined, yields an
            // empty string.
            for (int lTypeNameIdx = 0; lTypeNameIdx < mTypeNames.Length; lTypeNameIdx++)
            {
                if (aType == mTypeNames[lTypeNameIdx].mType)
                    return mTypeNames[lTypeNameIdx].mName;
            }

            return "";
        }

        public static Type GetSourceTypeByName(string aName)
        {
            for (int lTypeNameIdx = 0; lTypeNameIdx < mTypeNames.Length; lTypeNameIdx++)
            {
                // The comparison ignores case, so "wms", "WMS" and "Wms" all give Type.WMS. An
                // unknown name, or a null one, matches no entry and yields Type.Undefined.
                if (0 == string.Compare(aName, mTypeNames[lTypeNameIdx].mName, true))
                    return mTypeNames[lTypeNameIdx].mType;
            }

            return Type.Undefined;
        }

        public OnlineDataSource()
        {
            mType = Type.Undefined;
            mSubType = SubType.Undefined;
            mName = "";
            mStatus = "";
            mStatusMaxVersion = 0;
            mStatusMinVersion = 0;
            mContact = "";
            mGroupList = new StringList();
            mAliasList = new StringList();
            mDefaultSubGroup = "";
            mBuildType = "";
            mMetadataURL = "";
            mRefreshTimeMinutes = 0;
            mHideURL = false;
            mLimits = new Limits();
            mMinVersion = 0;
            mMaxVersion = 0;
            // mNoDataTileSize starts empty, and ApplyServerLimits only ever adds to it through
            // UnionWith.
            mNoDataTileSize = new System.Collections.Generic.HashSet<uint>();
            mMaxZoomMetersPerPixel = 0;
            mUserParamList = new UserParamList();
            mPurchaseURL = "";
            mWatermarkURL = "";
            mLogoURL = "";
            mDfltColorBands = new ushort[3];
            mDfltColorBandsValid = false;
            // These defaults describe a tiled world layer: Web Mercator, png tiles, the full
            // lat/lon extent, 19 zoom levels starting at 0, and 256-pixel tiles. The tile size
            // passes the multiple-of-256 check in IsValid.
            mProjection = Projection.WebMercator;
            mFlagNoTilesForDraw = false;
            mFlagUseOptimalViewProj = false;
            mFlagIgnoreLegendLayer = false;
            mFlagHideUrlFromUser = false;
            mFlagUseExplicitRefreshTime = false;
            mFlagIsTerrain = false;
            mBaseURL = "";
            mFileExt = "png";
            mLatLonBounds = new Rectangle2Dd(-180.0, -90.0, 180.0, 90.0);
            mNumZoomLevels = 19;
            mMinZoomLevel = 0;
            mTileSize = 256;
            mLevel0TileRows = 0;
            mLevel0TileCols = 0;
            mGetCapsURL = "";
            mServiceName = "";
            mLayerNameStyleList = new LayerNameStyleList();
            mWCSCoverageName = "";
            mWCSDescribeCoverageURL = "";
            mWCSGetCoverageURL = "";
            mWFSFeatureTypeId = "";
            mWFSDescribeFeatureURL = "";
            mWFSGetFeatureURL = "";
            mSubSourceList = new SubSourceList();
            mLayerName = "";
            mURL = "";
            mDgFreeGuid = "";
            mDgPremiumGuid = "";
            mDgPassClientId = false;
            mBoundsSuffixURL = "";
            mSavedDataName = "";
            mSavedMinZoomLevel = 0;
            mSavedNumZoomLevels = 0;
        }

        public OnlineDataSource(OnlineDataSource aOther)
        {
            mType = aOther.mType;
            mSubType = aOther.mSubType;
            mName = aOther.mName;
            mStatus = aOther.mStatus;
            mStatusMaxVersion = aOther.mStatusMaxVersion;
            mStatusMinVersion = aOther.mStatusMinVersion;
            mContact = aOther.mContact;
            // Lists, sets, limits, the bounds rectangle and the colour-band array are built again
            // here instead of being assigned. A copy can therefore be edited, or merged through
            // ApplyServerLimits, without changing the source it was copied from.
            mGroupList = new StringList(aOther.mGroupList);
            mAliasList = new StringList(aOther.mAliasList);
            mDefaultSubGroup = aOther.mDefaultSubGroup;
            mBuildType = aOther.mBuildType;
            mMetadataURL = aOther.mMetadataURL;
            mRefreshTimeMinutes = aOther.mRefreshTimeMinutes;
            mHideURL = aOther.mHideURL;
            mLimits = new Limits(aOther.mLimits);
            mMinVersion = aOther.mMinVersion;
            mMaxVersion = aOther.mMaxVersion;
            mNoDataTileSize = new System.Collections.Generic.HashSet<uint>(aOther.mNoDataTileSize);
            mMaxZoomMetersPerPixel = aOther.mMaxZoomMetersPerPixel;
            mUserParamList = new UserParamList(aOther.mUserParamList);
            mPurchaseURL = aOther.mPurchaseURL;
            mWatermarkURL = aOther.mWatermarkURL;
            mLogoURL = aOther.mLogoURL;
            // The target array always has three entries, and Array.Copy fills it from the other
            // array by that array's length.
            mDfltColorBands = new ushort[3];
            System.Array.Copy(aOther.mDfltColorBands, mDfltColorBands, aOther.mDfltColorBands.Length);
            mDfltColorBandsValid = aOther.mDfltColorBandsValid;
            mProjection = aOther.mProjection;
            mFlagNoTilesForDraw = aOther.mFlagNoTilesForDraw;
            mFlagUseOptimalViewProj = aOther.mFlagUseOptimalViewProj;
            mFlagIgnoreLegendLayer = aOther.mFlagIgnoreLegendLayer;
            mFlagHideUrlFromUser = aOther.mFlagHideUrlFromUser;
            mFlagUseExplicitRefreshTime = aOther.mFlagUseExplicitRefreshTime;
            mFlagIsTerrain = aOther.mFlagIsTerrain;
            mBaseURL = aOther.mBaseURL;
            mFileExt = aOther.mFileExt;
            mLatLonBounds = new Rectangle2Dd(aOther.mLatLonBounds);
            mNumZoomLevels = aOther.mNumZoomLevels;
            mMinZoomLevel = aOther.mMinZoomLevel;
            mTileSize = aOther.mTileSize;
            mLevel0TileRows = aOther.mLevel0TileRows;
            mLevel0TileCols = aOther.mLevel0TileCols;
            mGetCapsURL = aOther.mGetCapsURL;
            mServiceName = aOther.mServiceName;
            mLayerNameStyleList = new LayerNameStyleList(aOther.mLayerNameStyleList);
            mWCSCoverageName = aOther.mWCSCoverageName;
            mWCSDescribeCoverageURL = aOther.mWCSDescribeCoverageURL;
            mWCSGetCoverageURL = aOther.mWCSGetCoverageURL;
            mWFSFeatureTypeId = aOther.mWFSFeatureTypeId;
            mWFSDescribeFeatureURL = aOther.mWFSDescribeFeatureURL;
            mWFSGetFeatureURL = aOther.mWFSGetFeatureURL;
            mSubSourceList = new SubSourceList(aOther.mSubSourceList);
            mLayerName = aOther.mLayerName;
            mURL = aOther.mURL;
            mDgFreeGuid = aOther.mDgFreeGuid;
            mDgPremiumGuid = aOther.mDgPremiumGuid;
            mDgPassClientId = aOther.mDgPassClientId;
            mBoundsSuffixURL = aOther.mBoundsSuffixURL;
            mSavedDataName = aOther.mSavedDataName;
            mSavedMinZoomLevel = aOther.mSavedMinZoomLevel;
            mSavedNumZoomLevels = aOther.mSavedNumZoomLevels;
        }

        /// <summary>
        /// Merges a server-limits source into this one. A text field is filled only while it is
        /// null or empty here, so values this source set itself win. Status and its two version
        /// bounds move together, so a status is never paired with another source's bounds.
        /// </summary>
        public void ApplyServerLimits(OnlineDataSource aServerLimitsSource)
        {
            if (string.IsNullOrEmpty(mLogoURL))
                mLogoURL = aServerLimitsSource.mLogoURL;
            if (string.IsNullOrEmpty(mWatermarkURL))
                mWatermarkURL = aServerLimitsSource.mWatermarkURL;
            if (string.IsNullOrEmpty(mMetadataURL))
                mMetadataURL = aServerLimitsSource.mMetadataURL;
            if (string.IsNullOrEmpty(mPurchaseURL))
                mPurchaseURL = aServerLimitsSource.mPurchaseURL;
            if (string.IsNullOrEmpty(mStatus))
            {
                mStatus = aServerLimitsSource.mStatus;
                mStatusMinVersion = aServerLimitsSource.mStatusMinVersion;
                mStatusMaxVersion = aServerLimitsSource.mStatusMaxVersion;
            }
            if (string.IsNullOrEmpty(mContact))
                mContact = aServerLimitsSource.mContact;
            // The refresh time is taken only when the other source set it explicitly and this one
            // did not. The flag is set as well, so GetRefreshTimeMinutes then returns the copied
            // value.
            if (!mFlagUseExplicitRefreshTime && aServerLimitsSource.mFlagUseExplicitRefreshTime)
            {
                mRefreshTimeMinutes = aServerLimitsSource.mRefreshTimeMinutes;
                mFlagUseExplicitRefreshTime = true;
            }
            // The hide flag can only be switched on by the merge, never off.
            if (!mFlagHideUrlFromUser && aServerLimitsSource.mFlagHideUrlFromUser)
                mFlagHideUrlFromUser = aServerLimitsSource.mFlagHideUrlFromUser;

            // No-data tile sizes are merged rather than replaced, so sizes from both sources are
            // treated as empty tiles.
            mNoDataTileSize.UnionWith(aServerLimitsSource.mNoDataTileSize);

            // Limits are replaced only when this source's own limits are all defaults; see
            // ApplyExtraLimits.
            mLimits.ApplyExtraLimits(aServerLimitsSource.mLimits);    
        }

        public uint GetNativeEpsgCode()
        {
            switch (mProjection)
            {
                case Projection.LatLonWGS84: return EpsgCodeMapper.LatLonWGS84;
                case Projection.WebMercator: return EpsgCodeMapper.WebMercator;
                case Projection.WorldMercator: return EpsgCodeMapper.WorldMercator;
                // Undefined and any other value outside the three cases trip the assert; when
                // execution continues, the Web Mercator code is returned as a fallback.
                default: exc.Assert(false); return EpsgCodeMapper.WebMercator;
            }
        }

        /// <summary>
        /// An explicit time always wins. Otherwise the four supported tile types share a fixed
        /// default of 14 × 24 × 60 = 20160 minutes, and any other type trips the assert and returns
        /// 0.
        /// </summary>
        public uint GetRefreshTimeMinutes()
        {
            if (mFlagUseExplicitRefreshTime)
                return mRefreshTimeMinutes;

            uint lRetVal = 0;
            switch (mType)
            {
                case Type.WMS:
                case Type.WMTS:
                case Type.GoogleMaps:
                case Type.OSM:
                    lRetVal = 20160; // 2 weeks
                    break;
                default: exc.Assert(false); break;
            }
            return lRetVal;
        }

        public string GetUrl()
        {
            // The first non-empty entry in this order wins. For example, with mURL empty and
            // mBaseURL set, mBaseURL is returned even when mGetCapsURL is also filled. When all
            // five are empty, the result is an empty string.
            string[] lUrls = { mURL, mBaseURL, mWCSGetCoverageURL, mWFSGetFeatureURL, mGetCapsURL };
            foreach (string lUrl in lUrls)
            {
                if (!string.IsNullOrEmpty(lUrl))
                    return lUrl;
            }
            return "";
        }

        public Rectangle2Dd GetGlobalBounds()
        {
            // mLatLonBounds is stored in WGS84 degrees. It is reprojected into the application's
            // global projection, so the default world extent comes back in that projection's units
            // and not in degrees.
            GeographicProjection lLatLonWGS84 = new GeographicProjection(Datum.WGS84, Unit.Degree);
            return CoordinateTransforms.ProjectRectangle(mLatLonBounds, lLatLonWGS84, CoordinateTransforms.GlobalProjection);
        }

        public bool IsTerrain()
        {
            return mFlagIsTerrain;
        }

        /// <summary>
        /// The checks run in a fixed order, and the first failure returns false: supported type,
        /// not on the unsupported list, the version window, a build type other than "Disabled"
        /// (compared without case), then the type-specific fields. A name and a defined type are
        /// checked last.
        /// </summary>
        public bool IsValid()
        {
            if (!IsSupportedType(mType))
                return false;

            if (IsUnsupportedSource())
                return false;

            // The fixed value in lGmmVersion is compared with the source's window. A zero
            // mMaxVersion means no upper bound. For example, mMinVersion 2400 rejects the source,
            // while mMinVersion 0 with mMaxVersion 0 accepts it.
            uint lGmmVersion = 2300;
            if (mMinVersion > lGmmVersion)
                return false;
            if ((0 != mMaxVersion) && (lGmmVersion > mMaxVersion))
                return false;
            if (0 == string.Compare(mBuildType, "Disabled", true))
                return false;

            switch (mType)
            {
                case Type.WMTS:
                case Type.WMS:
                    {
                        if (string.IsNullOrEmpty(mGetCapsURL) || mLayerNameStyleList.IsEmpty())
                            return false;
                    }
                    break;
                case Type.WFS:
                    {
                        if (string.IsNullOrEmpty(mGetCapsURL) || string.IsNullOrEmpty(mWFSFeatureTypeId)
                            || string.IsNullOrEmpty(mWFSDescribeFeatureURL) || string.IsNullOrEmpty(mWFSGetFeatureURL))
                            return false;
                    }
                    break;
                case Type.WCS:
                    {
                        if (string.IsNullOrEmpty(mGetCapsURL) || string.IsNullOrEmpty(mWCSCoverageName) || string.IsNullOrEmpty(mWCSDescribeCoverageURL)
                            || string.IsNullOrEmpty(mWCSGetCoverageURL))
                            return false;
                    }
                    break;
                case Type.OSM:
                case Type.GoogleMaps:
                case Type.TMS:
                    {
                        // Tiled types need a base URL, a file extension, at least one zoom level
                        // and a tile size that is a positive multiple of 256. For example 512
                        // passes, while 300 fails because 300 % 256 is 44.
                        if (string.IsNullOrEmpty(mBaseURL) || string.IsNullOrEmpty(mFileExt) || (mNumZoomLevels <= 0) || (mTileSize <= 0)
                            || ((mTileSize % 256) != 0))
                            return false;
                    }
                    break;
                case Type.IntermapGMS:
                    {
                        if (string.IsNullOrEmpty(mURL) || string.IsNullOrEmpty(mLayerName))
                            return false;
                    }
                    break;
                case Type.GvlfLidar:
                    {
                        if (string.IsNullOrEmpty(mURL))
                            return false;
                    }
                    break;
                case Type.ServerLimit:
                    {
                        if (string.IsNullOrEmpty(mBaseURL))
                            return false;
                    }
                    break;
                case Type.WebSite:
                    {
                        if (string.IsNullOrEmpty(mBaseURL))
                            return false;
                    }
                    break;
                case Type.External:
                    {
                        if (string.IsNullOrEmpty(mURL))
                            return false;
                    }
                    break;
                default:
                    break;
            }

            // Types with no case above reach this point without any type-specific check.
            return (!string.IsNullOrEmpty(mName) && (mType != Type.Undefined));
        }

        /// <summary>
        /// A source is reported as unsupported when its capabilities URL contains one of several
        /// fixed host fragments, in one case only for a particular layer name and a service name
        /// without an API key. Without a valid Pro license, every source except the single name
        /// compared below is reported as unsupported.
        /// </summary>
        public bool IsUnsupportedSource()
        {
            // Show Parcel Point (from FA Services).
            if ((mGetCapsURL.IndexOf("services.faspatial.com") != -1) && !mLayerNameStyleList.IsEmpty() &&
                (0 == string.Compare(mLayerNameStyleList.First().mName, "parcelpoint", true)) && (mServiceName.IndexOf("apikey") == -1))
                return true;

            if (mGetCapsURL.IndexOf("http://ows1.geofly.eu/owsProxy") != -1)
                return true;

            // Intermap GMS that is currently supported only in DX87 version
            if (mGetCapsURL.IndexOf("api.intermap.com") != -1)
                return true;

            if (!ProModule.IsLicenseValid() && (0 != string.Compare(mName, "OpenStreetMap.org Global Street Maps", true)))
                return true;

            return false;
        }

        public bool UseOptimalViewProj()
        {
            return mFlagUseOptimalViewProj;
        }

        private static double mGoogleMapsX = 20037508.342789;
        private static double mGoogleMapsY = mGoogleMapsX;
        /// <summary>
        /// The extent is a square centred on the origin with a half-width of mGoogleMapsX, so the
        /// full width and height are both 2 × 20037508.342789 ≈ 40075016.69 map units.
        /// </summary>
        private static Rectangle2Dd mGoogleMapsBounds = new Rectangle2Dd(-mGoogleMapsX, -mGoogleMapsY, mGoogleMapsX, mGoogleMapsY);
        public static double GetGoogleMapsTileRes(int aLevel, bool aIsXDir, uint aTileSize)
        {
            // Resolution means map units per pixel: the tile's edge length divided by its pixel
            // count. At level 0 with 256-pixel tiles this gives about 40075016.69 / 256 ≈
            // 156543.03.
            return GetGoogleMapsTileSize(aLevel, aIsXDir) / aTileSize;
        }

        public static double GetGoogleMapsTileSize(int aLevel, bool aIsXDir)
        {
            double lMapXY = aIsXDir ? mGoogleMapsBounds.Width() : mGoogleMapsBounds.Height();
            // The extent is halved at each level. Level 0 covers it with one tile, level 1 gives
            // tiles of about 20037508.34 units, and level 2 about 10018754.17. The shift is on a
            // 64-bit value, so levels from 0 to 62 give positive divisors.
            return lMapXY / (1L << aLevel);
        }

        public static string GetProjectionDescription(Projection aProj)
        {
            switch (aProj)
            {
                case Projection.LatLonWGS84: return "Geographic";
                case Projection.WebMercator: return "Web Mercator";
                case Projection.WorldMercator: return "World Mercator";
                default: return "";
            }
        }

        public enum LoadBoundsType { View, Source, GPS }

        public class LoadBoundsOptions
        {
            public LoadBoundsOptions() 
            {
                mBoundsType = LoadBoundsType.View;
                mGpsPercentView = 100;
                mBounds = new Rectangle2Dd();
                mIsBoundsValid = false;
            }

            /// <summary>
            /// mIsBoundsValid is cleared first, so any early return of false leaves the options
            /// marked invalid even though mBounds keeps its previous rectangle. The GPS percentage
            /// is clamped at 100, so 150 is stored as 100.
            /// </summary>
            public bool Set(OnlineDataSource aSource, LoadBoundsType mType, uint aGpsPercentView)
            {
                mBoundsType = mType;
                mGpsPercentView = System.Math.Min(aGpsPercentView, 100);
                mIsBoundsValid = false;

                switch (mBoundsType)
                {
                    case LoadBoundsType.View: 
                    {
                        mBounds.SetRect(Map.CoordinateMapper.GetWorldBounds());
                        mIsBoundsValid = true;
                    }
                    break;

                    case LoadBoundsType.Source:
                    {
                        mBounds.SetRect(aSource.GetGlobalBounds());
                        mIsBoundsValid = true;
                    }
                    break;

                    case LoadBoundsType.GPS:
                    {
                        GpsLocation lGpsLocation = new GpsLocation();
                        // The GPS case needs a current fix and a point that projects from lat/lon.
                        // The point is built as (longitude, latitude), so X holds the longitude
                        // before projection.
                        if (!Map.Instance.GetCurrentGpsLocation(ref lGpsLocation))
                            return false;

                        Point2Dd lGpsPoint = new Point2Dd(lGpsLocation.mLongitude, lGpsLocation.mLatitude);
                        if (!CoordinateTransforms.GlobalProjection.ProjectPointFromLatLon(ref lGpsPoint.X, ref lGpsPoint.Y))
                            return false;

                        Rectangle2Dd lWorldBounds = Map.CoordinateMapper.GetWorldBounds();
                        // The box is centred on the GPS point and scaled from the current world
                        // view. For example, with a view 10000 by 8000 units wide and 50 percent,
                        // the half-sizes are 2500 and 2000, giving a 5000 by 4000 box.
                        double lPercentView = mGpsPercentView / 100.0;
                        double lWidth2 = lPercentView * lWorldBounds.Width() / 2;
                        double lHeight2 = lPercentView * lWorldBounds.Height() / 2;
                        Rectangle2Dd lGpsBounds = new Rectangle2Dd(lGpsPoint.X - lWidth2, lGpsPoint.Y - lHeight2,
                                                                   lGpsPoint.X + lWidth2, lGpsPoint.Y + lHeight2);
                        Rectangle2Dd lSourceBounds = aSource.GetGlobalBounds();
                        // The box is clipped to the source's own bounds. When the two do not
                        // overlap, false is returned and nothing is stored.
                        if (!lGpsBounds.IntersectRect(lGpsBounds, lSourceBounds))
                            return false;

                        mBounds.SetRect(lGpsBounds);
                        mIsBoundsValid = true;
                    }
                    break;

                    default: exc.Assert(false); return false; // Unsupported bounds type
                }
                return mIsBoundsValid;
            }

            public LoadBoundsType GetBoundsType()
            {
                return mBoundsType;
            }

            public uint GetGpsPercentView()
            {
                return mGpsPercentView;
            }

            public bool IsBoundsValid()
            {
                return mIsBoundsValid;
            }

            public Rectangle2Dd GetBounds()
            {
                // This returns the stored rectangle itself, not a copy made here.
                return mBounds;
            }

            LoadBoundsType mBoundsType;
            uint mGpsPercentView;
            Rectangle2Dd mBounds;
            bool mIsBoundsValid;
        };

        // MEMBERS

        public Type mType;                              // Type of online data provider
        public SubType mSubType;                            // Built-in, custom or saved 
        public string mName;                            // Datasource name (e.g. Bing India ROADS)
        public string mStatus;                          // Status of online source if any
        public int mStatusMaxVersion;                   // SourceStatus only available if using version less than this
        public int mStatusMinVersion;                   // SourceStatus only available when running version this or higher
        public string mContact;                         // Email or Url where contact problems with source
        public StringList mGroupList;                   // Semicolon-delimited group memberships
        public StringList mAliasList;                   // Semicolon-delimited alias names
        public string mDefaultSubGroup;                 // Default Sub groupm Used when mGroupList is empty
        public string mBuildType;                       // Build type that being applied to
        public string mMetadataURL;                     // Web page describing available data, info on source
        public uint mRefreshTimeMinutes;                // Caching refresh time (in minutes) 
        public bool mHideURL;                           // Don't show URL to user
        public Limits mLimits;                          // Server limits info
        public int mMinVersion;                         // Minimum GMM PRO version that can use this source
        public int mMaxVersion;                         // Maximum GMM PRO version that can use this source
        /// <summary>
        /// ApplyServerLimits only adds sizes to this set, and the copy constructor builds a new set
        /// from the other source's set.
        /// </summary>
        public System.Collections.Generic.HashSet<uint> mNoDataTileSize; // If equal to one of this values the tile used can be ignored
        public double mMaxZoomMetersPerPixel;           // Max allowable zoom for this source
        public UserParamList mUserParamList;            // List of user URL parameters (json)
        public string mPurchaseURL;                     // URL for purchasing or registering for this service
        public string mWatermarkURL;                    // Image to draw behind this online source
        public string mLogoURL;                         // Logo for this source that can be shown in UI
        public ushort[] mDfltColorBands;                // Default color bands to use
        public bool mDfltColorBandsValid;               // True if default color bands are valid
        public Projection mProjection;                  // Projection so can determine how to use lat/lon bounds
        public bool mFlagNoTilesForDraw;                // Prevent tiles from being drawn (only for exporting purpose).
        // Use optimal view projection parameters if this source has different projection
        public bool mFlagUseOptimalViewProj;
        public bool mFlagIgnoreLegendLayer;             // True to prevent checking for legend layer in WMS
        public bool mFlagHideUrlFromUser;               // True to prevent URL from being shown
        /// <summary>
        /// This flag is set together with mRefreshTimeMinutes, and ApplyServerLimits sets both at
        /// once when it copies a refresh time.
        /// </summary>
        public bool mFlagUseExplicitRefreshTime;         // True if mRefreshTimeMinutes set
        public bool mFlagIsTerrain;                     // True if this is DSM or DTM map

        // General source parameters
        public string mBaseURL;							// Base URL for the server requests
        public string mFileExt;						    // File extension, the type of the files the server provides
        // (gif, jpeg, png, and hdf are supported)
        public Rectangle2Dd mLatLonBounds;              // Lat/Lon (WGS84) bounds of the source data
        public int mNumZoomLevels;					    // Number of available zoom levels in the source
        public int mMinZoomLevel;                       // Minimum zoom level
        public uint mTileSize;						    // Width of each tile the source publishes
        // Extra datasource parameters - needed only for specific map types.=

        public int mLevel0TileRows;                     // Number of rows in the row of tiles at level 0
        public int mLevel0TileCols;                     // Number of columns in the row of tiles at level 0

        public string mGetCapsURL;						// URL where the WMS GetCapabilities request goes

        // Extra WMS datasource parameters

        public string mServiceName;					    // String to identify selected service
        public LayerNameStyleList mLayerNameStyleList;  // List of layer name and styles to check
        // Extra WCS datasource parameters
        public string mWCSCoverageName;					// WCS Coverage Name String
        public string mWCSDescribeCoverageURL;			// WCS DescribeCoverage URL
        public string mWCSGetCoverageURL;				// WCS GetCoverage URL

        // Extra WFS datasource parameters
        public string mWFSFeatureTypeId;				// WCF FeatureTypeId String
        public string mWFSDescribeFeatureURL;			// WCS DescribeFeature URL
        public string mWFSGetFeatureURL;				// WCS GetFeature URL

        // Extra IntermapGMS parameters

        public SubSourceList mSubSourceList;            // Additional server to be used as progressive quality increased
        public string mLayerName;						// Layer name for IntermapGMS sources

        // Extra Raster Overlay-only parameters (not for serialization)
        public string mURL;                             // Actual URL if cached
        public string mDgFreeGuid;                      // GUID for the product in
        public string mDgPremiumGuid;                   // parameters for block loading
        public bool mDgPassClientId;                    // True to pass client ID (which is serial number on device)
        public string mBoundsSuffixURL;                 // String to append to URL when requesting only with certain bounds

        // Saved source parameter
        public string mSavedDataName;                   // Name to read from saved data or source
        public int mSavedMinZoomLevel;                  // Zoom or resolution level from saved data
        /// <summary>
        /// Like the other saved-source fields, this starts at 0 and is copied as is by the copy
        /// constructor.
        /// </summary>
        public int mSavedNumZoomLevels;
    };
}

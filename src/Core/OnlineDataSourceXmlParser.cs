/*
 * Builds OnlineDataSource objects from XML by reacting to the start and end events of the
 * XmlDecoder base, and appends each accepted source to a list the caller supplies. Start events
 * open a new current source or record attribute-only data. End events copy element text into the
 * current source, so every child value is in place by the time the closing source tag decides
 * whether to keep it. Entries typed as server limits are held aside and, when source_list closes,
 * matched by URL prefix against every source in the list. End handling is skipped for any element
 * whose min_version or max_version attribute excludes the built-in application version.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelvaZo.Core
{
	public class OnlineDataSourceXmlParser : XmlDecoder
	{
		/// <summary>
		/// The caller keeps its reference to aSourceList, and parsed sources are added to that same
		/// object. Because the list is not cleared, anything it already held stays and also takes
		/// part in the server-limit pass.
		/// </summary>
		public OnlineDataSourceXmlParser(OnlineDataSourceList aSourceList, OnlineDataSource.SubType aSubType)
		{
			mSubType = aSubType;
			mCurUserParam = new OnlineDataSource.UserParam();
			mCurSource = new OnlineDataSource();
			mSourceList = aSourceList;
			mServerLimitList = new OnlineDataSourceList();
		}

		/// <summary>
		/// Only three element names need attention when they open. Everything else is handled in
		/// EndElement once its text has been read.
		/// </summary>
		protected override void StartElement(Element aElement)
		{
			if (String.Compare(aElement.mName, "source", true) == 0)
			{
                mCurSource = new OnlineDataSource();
				// Starting a new object here discards any partly filled source whose closing tag
				// was skipped by the version check in EndElement.
				mCurSource.mType = OnlineDataSource.GetSourceTypeByName(aElement.mAttrValList.GetAttributeValue("type"));
			}
			else if (String.Compare(aElement.mName, "LayerNameStyle", true) == 0)
			{
				OnlineDataSource.LayerNameStyle cur_lyr_sty = new OnlineDataSource.LayerNameStyle();
				cur_lyr_sty.mName = aElement.mAttrValList.GetAttributeValue("name");
				cur_lyr_sty.mStyle = aElement.mAttrValList.GetAttributeValue("style");
				mCurSource.mLayerNameStyleList.Add(cur_lyr_sty);
			}
			else if (String.Compare(aElement.mName, "group_list", true) == 0)
			{
				// The default sub-group is set when group_list opens, so it is already known when
				// the group elements inside it close.
				mCurSource.mDefaultSubGroup = aElement.mAttrValList.GetAttributeValue("default_sub_group");
			}
		}

		/// <summary>
		/// Children close before their parents, so child text has been stored in mCurSource or
		/// mCurUserParam before the parent's branch runs.
		/// </summary>
		protected override void EndElement(Element aElement)
		{
			// Both attributes are read for every closing element, not only for source. A value of
			// 0 means no limit on that side.
			int min_ver = StringUtils.GetInt32(aElement.mAttrValList.GetAttributeValue("min_version"));
			int max_ver = StringUtils.GetInt32(aElement.mAttrValList.GetAttributeValue("max_version"));
			if ((min_ver != 0 || max_ver != 0))
			{
				// The application version is fixed at 2300. An element marked min_version 2400
				// fails 2300 < 2400, and one marked max_version 2200 fails 2300 > 2200. Both
				// return early, so a closing source tag that is gated this way never adds its
				// source.
				uint app_ver = 2300;
				if ((min_ver != 0 && app_ver < min_ver) || (max_ver != 0 && app_ver > max_ver))
					return;
			}

			// This test covers the TileServerInfo element itself and any element whose direct
			// parent is TileServerInfo.
			if (String.Compare(GetParentElement(), "TileServerInfo", true) == 0 || String.Compare(aElement.mName, "TileServerInfo", true) == 0 )
				return; // don't care about info nodes

			if (String.Compare(aElement.mName, "user_param", true) == 0)
			{
				// allow_empty keeps its current value as the default when the attribute is absent.
				// A parameter lacking either a name or a prompt is dropped, but it is still reset
				// below.
				mCurUserParam.mAllowEmpty = aElement.mAttrValList.GetBooleanAttributeValue("allow_empty", mCurUserParam.mAllowEmpty);
				if (!String.IsNullOrEmpty(mCurUserParam.mReplaceStr) && !String.IsNullOrEmpty(mCurUserParam.mPrompt))
					mCurSource.mUserParamList.Add(mCurUserParam); // add if valid

				mCurUserParam = new OnlineDataSource.UserParam(); // start over for next
			}
			else if (IsInTag("user_param")) // user param tags
			{
				// These names are matched only inside user_param. That way a user_param name is
				// not taken for the source's own name.
				if (String.Compare(aElement.mName, "name", true) == 0)
					mCurUserParam.mReplaceStr = aElement.mText;
				else if (String.Compare(aElement.mName, "prompt", true) == 0)
					mCurUserParam.mPrompt = aElement.mText;
				else if (String.Compare(aElement.mName, "default", true) == 0)
					mCurUserParam.mDefault = aElement.mText;
				else if (String.Compare(aElement.mName, "regkey", true) == 0)
					mCurUserParam.mRegKey = aElement.mText;
			}
			else if (String.Compare(aElement.mName, "name", true) == 0)
			{
				// The parent check keeps a name nested deeper in the source from overwriting the
				// source name.
				if (String.Compare(GetParentElement(), "source", true) == 0)
					mCurSource.mName = aElement.mText;
			}
			else if (String.Compare(aElement.mName, "alias", true) == 0)
			{
				if (String.Compare(GetParentElement(), "source", true) == 0)
					mCurSource.mAliasList.Add(aElement.mText);
			}
			else if (String.Compare(aElement.mName, "BuildType", true) == 0)
			{
				mCurSource.mBuildType = aElement.mText;
			}
			else if (String.Compare(aElement.mName, "group", true) == 0)
			{
				// With default_sub_group "B", a group "A" is stored as "A<sub>B".
				// OnlineDataSourceTree splits on "<sub>" and files the source under node A, then
				// sub-node B.
				if (!String.IsNullOrEmpty(mCurSource.mDefaultSubGroup))
					mCurSource.mGroupList.Add(aElement.mText + "<sub>" + mCurSource.mDefaultSubGroup);
				else
					mCurSource.mGroupList.Add(aElement.mText);
			}
			else if (string.Compare(aElement.mName, "IsTerrain", true) == 0)
			{
				// Flags are only ever set here. Any text other than exactly "1" leaves the earlier
				// value unchanged.
				if (aElement.mText == "1")
					mCurSource.mFlagIsTerrain = true;
			}
			else if (string.Compare(aElement.mName, "NoTilesForDraw", true) == 0)
			{
				if (aElement.mText == "1")
					mCurSource.mFlagNoTilesForDraw = true;
			}
			else if (string.Compare(aElement.mName, "UseOptimalViewProj", true) == 0)
			{
				if (aElement.mText == "1")
					mCurSource.mFlagUseOptimalViewProj = true;
			}
			else if (string.Compare(aElement.mName, "IgnoreLegend", true) == 0)
			{
				if (aElement.mText == "1")
					mCurSource.mFlagIgnoreLegendLayer = true;
			}
			else if (string.Compare(aElement.mName, "HideUrl", true) == 0)
			{
				if (aElement.mText == "1")
					mCurSource.mFlagHideUrlFromUser = true;
			}
			else if (String.Compare(aElement.mName, "GetCapsURL", true) == 0)
				mCurSource.mGetCapsURL = aElement.mText;
			else if (String.Compare(aElement.mName, "ServiceName", true) == 0)
				mCurSource.mServiceName = aElement.mText;
			else if (String.Compare(aElement.mName, "WCSCoverageName", true) == 0)
				mCurSource.mWCSCoverageName = aElement.mText;
			else if (String.Compare(aElement.mName, "WCSDescribeCoverageURL", true) == 0)
				mCurSource.mWCSDescribeCoverageURL = aElement.mText;
			else if (String.Compare(aElement.mName, "WCSGetCoverageURL", true) == 0)
				mCurSource.mWCSGetCoverageURL = aElement.mText;
			else if (String.Compare(aElement.mName, "WFSFeatureTypeId", true) == 0)
				mCurSource.mWFSFeatureTypeId = aElement.mText;
			else if (String.Compare(aElement.mName, "WFSDescribeFeatureURL", true) == 0)
				mCurSource.mWFSDescribeFeatureURL = aElement.mText;
			else if (String.Compare(aElement.mName, "WFSGetFeatureURL", true) == 0)
				mCurSource.mWFSGetFeatureURL = aElement.mText;
			else if (String.Compare(aElement.mName, "MaxZoomMetersPerPixel", true) == 0)
				mCurSource.mMaxZoomMetersPerPixel = StringUtils.GetDouble(aElement.mText);
			else if (String.Compare(aElement.mName, "FileExt", true) == 0)
				mCurSource.mFileExt = aElement.mText;
			else if (String.Compare(aElement.mName, "LatLonBounds", true) == 0)
			{
				// Fewer than four comma-separated values leave the bounds unchanged. Values beyond
				// the fourth are ignored.
				StringList bounds_str_list = StringUtils.ParseDelimitedString(aElement.mText, ',', false, true, false, true);

				if (bounds_str_list.Count >= 4)
					mCurSource.mLatLonBounds.SetPoints(StringUtils.GetDouble(bounds_str_list[0]), StringUtils.GetDouble(bounds_str_list[1]), StringUtils.GetDouble(bounds_str_list[2]), StringUtils.GetDouble(bounds_str_list[3]));
			}
			else if (String.Compare(aElement.mName, "NumZoomLevels", true) == 0)
				mCurSource.mNumZoomLevels = StringUtils.GetInt32(aElement.mText);
			else if (String.Compare(aElement.mName, "MinZoomLevel", true) == 0)
				mCurSource.mMinZoomLevel = StringUtils.GetInt32(aElement.mText);
			else if (String.Compare(aElement.mName, "TileSize", true) == 0)
				mCurSource.mTileSize = StringUtils.GetUInt32(aElement.mText);
			else if (String.Compare(aElement.mName, "BaseURL", true) == 0)
				mCurSource.mBaseURL = aElement.mText;
			else if (String.Compare(aElement.mName, "SavedDataName", true) == 0)
				mCurSource.mSavedDataName = aElement.mText;
			else if (String.Compare(aElement.mName, "NativeProj", true) == 0)
			{
				// The comparison is exact and case-sensitive. "epsg:4326", an empty value or any
				// other code therefore selects WebMercator.
				if (aElement.mText == "EPSG:4326")
					mCurSource.mProjection = OnlineDataSource.Projection.LatLonWGS84;
				else if (aElement.mText == "EPSG:3395")
					mCurSource.mProjection = OnlineDataSource.Projection.WorldMercator;
				// web mercator if unknown
				else
					mCurSource.mProjection = OnlineDataSource.Projection.WebMercator;
			}
			else if (String.Compare(aElement.mName, "Palette", true) == 0)
			{ } // ignored
			else if (String.Compare(aElement.mName, "URL", true) == 0)
				mCurSource.mURL = aElement.mText;
			else if (String.Compare(aElement.mName, "LayerName", true) == 0)
				mCurSource.mLayerName = aElement.mText;
			else if (String.Compare(aElement.mName, "sub_source", true) == 0)
			{
				OnlineDataSource.SubSourceForScales cur_sub_src = new OnlineDataSource.SubSourceForScales();
				if (cur_sub_src.ParseFromString(aElement.mText))
					mCurSource.mSubSourceList.Add(cur_sub_src);
			}
			else if (String.Compare(aElement.mName, "Limits", true) == 0)
				mCurSource.mLimits.LoadFromString(aElement.mText);
			else if (String.Compare(aElement.mName, "MetadataURL", true) == 0)
				mCurSource.mMetadataURL = aElement.mText;
			else if (String.Compare(aElement.mName, "PurchaseURL", true) == 0)
				mCurSource.mPurchaseURL = aElement.mText;
			else if (String.Compare(aElement.mName, "WatermarkURL", true) == 0)
				mCurSource.mWatermarkURL = aElement.mText;
			else if (String.Compare(aElement.mName, "LogoURL", true) == 0)
				mCurSource.mLogoURL = aElement.mText;
			else if (String.Compare(aElement.mName, "Status", true) == 0)
			{
				// The version range of the Status element is stored with the status, so the status
				// applies only between those versions.
				mCurSource.mStatus = aElement.mText;

				// also set any min or max version requirements for the status (version where status starts or ends)
				mCurSource.mStatusMaxVersion = max_ver;
				mCurSource.mStatusMinVersion = min_ver;
			}
			else if (String.Compare(aElement.mName, "Contact", true) == 0)
				mCurSource.mContact = aElement.mText;
			else if (String.Compare(aElement.mName, "MinVersion", true) == 0)
				mCurSource.mMinVersion = StringUtils.GetInt32(aElement.mText);
			else if (String.Compare(aElement.mName, "MaxVersion", true) == 0)
			{
				// A MaxVersion of 1000 or 3000 is reset to 0. Even a 0 or missing value falls
				// below 1420 and marks the list dirty.
				mCurSource.mMaxVersion = StringUtils.GetInt32(aElement.mText);

				// if max version is less than first version of Online Data Source url scheme (or we're in the future), then flag the file has having an invalid max version
				if (mCurSource.mMaxVersion < 1420 || mCurSource.mMaxVersion > 2500)
				{
					mCurSource.mMaxVersion = 0; // set to none
					mSourceList.SetDirty();
				}
			}
			else if (String.Compare(aElement.mName, "RefreshTimeMinutes", true) == 0)
			{
				// Setting the flag records that a refresh time was given explicitly, even when the
				// parsed value is 0.
				mCurSource.mRefreshTimeMinutes = StringUtils.GetUInt32(aElement.mText);
				mCurSource.mFlagUseExplicitRefreshTime = true;
			}
            else if(String.Compare(aElement.mName, "TransColor", true) == 0)
            { } // ignored
            else if (String.Compare(aElement.mName, "PremiumGUID", true) == 0)
                mCurSource.mDgPremiumGuid = aElement.mText;
            else if (String.Compare(aElement.mName, "FreeGUID", true) == 0)
                mCurSource.mDgFreeGuid = aElement.mText;
            else if (String.Compare(aElement.mName, "PassThroughClientIDs", true) == 0)
                mCurSource.mDgPassClientId = StringUtils.GetInt32(aElement.mText) != 0;
			else if (String.Compare(aElement.mName, "NoDataTileSizes", true) == 0)
			{
				bool LValid = false;

				ValListDouble size_str_list = StringUtils.ParseDelimitedStringToDoubleValues(aElement.mText, ',', ref LValid, false);

				// Each parsed size is rounded to a whole number before it is stored as uint.
				for (int i = 0; i < size_str_list.Count; ++i)
					mCurSource.mNoDataTileSize.Add((uint)MathUtils.Round32( size_str_list[i]));
			}
			else if (String.Compare(aElement.mName, "source", true) == 0)
			{
				// A server-limit entry is kept only if it has a BaseURL, because the prefix match
				// at source_list needs one. It is never added to mSourceList.
				if (mCurSource.mType == OnlineDataSource.Type.ServerLimit)
				{
					if (!string.IsNullOrEmpty(mCurSource.mBaseURL))
						mServerLimitList.Add(mCurSource);
				}
				else
				{
					// Only sources that pass IsValid are kept. They are stamped with the sub type
					// given to the constructor.
					if (mCurSource.IsValid())
					{
                        mCurSource.mSubType = mSubType;

						mSourceList.Add(mCurSource);
					}
				}
				// A fresh object is needed here. Otherwise later elements would write into the
				// source that was just added to the list.
				mCurSource = new OnlineDataSource(); // start a new one
			}
			else if (String.Compare(aElement.mName, "source_list", true) == 0)
			{
				// apply any server limits whose base URL starts the source URL
				Dictionary<string, OnlineDataSource> src_map = new Dictionary<string, OnlineDataSource>();
				// Keys are upper-cased to allow matching regardless of case. If two limits share a
				// BaseURL, the later one replaces the earlier.
				foreach (OnlineDataSource cur_src in mServerLimitList)
				{
					src_map[cur_src.mBaseURL.ToUpper()] = cur_src;
				}

				// Limits are applied only here, once the list closes. This means sources and limit
				// entries may appear in any order inside source_list.
				foreach (OnlineDataSource cur_src in mSourceList)
				{
					string src_url = cur_src.GetUrl().ToUpper();

					foreach (var item2 in src_map)
					{
						if (src_url.IndexOf(item2.Key) == 0)
						{
							cur_src.ApplyServerLimits(item2.Value);
							break;
						}
					}
				}
			}
			else if (String.Compare(aElement.mName, "BoundsSuffix", true) == 0)
				mCurSource.mBoundsSuffixURL = aElement.mText;
			else if (string.Compare(aElement.mName, "DfltColorBands", true) == 0)
			{
				bool is_valid = false;
				ValListInt64 temp_list = StringUtils.ParseDelimitedStringToInt64Values(aElement.mText, ',', ref is_valid, 0L, 65536L, false); // make sure in range 0 to 65535

				// The bands are used only when parsing succeeds and yields exactly three values.
				// Otherwise the earlier bands and the valid flag stay as they were.
				if (is_valid && 3 == temp_list.Count)
				{
					mCurSource.mDfltColorBands[0] = (ushort)temp_list[0];
					mCurSource.mDfltColorBands[1] = (ushort)temp_list[1];
					mCurSource.mDfltColorBands[2] = (ushort)temp_list[2];
					mCurSource.mDfltColorBandsValid = true;
				}
			}
			else if (String.Compare(aElement.mName, "Level0TileRows", true) == 0)
				mCurSource.mLevel0TileRows = StringUtils.GetInt32(aElement.mText);
			else if (String.Compare(aElement.mName, "Level0TileCols", true) == 0)
				mCurSource.mLevel0TileCols = StringUtils.GetInt32(aElement.mText);
			else if (String.Compare(aElement.mName, "SampleFormat", true) == 0)
			{ } // ignored
			else if (String.Compare(aElement.mName, "SavedMinZoomLevel", true) == 0)
				mCurSource.mSavedMinZoomLevel = StringUtils.GetInt32(aElement.mText);
			else if (String.Compare(aElement.mName, "SavedNumZoomLevels", true) == 0)
				mCurSource.mSavedNumZoomLevels = StringUtils.GetInt32(aElement.mText);
		}

		/// <summary>
		/// This value is copied onto each accepted non-limit source when its closing tag is
		/// handled.
		/// </summary>
		OnlineDataSource.SubType mSubType;

		/// <summary>
		/// Filled by the children of user_param, then moved into mCurSource and replaced when
		/// user_param closes.
		/// </summary>
		OnlineDataSource.UserParam mCurUserParam;

        /// <summary>
        /// The source being assembled. It is replaced when each source element opens and again when
        /// it closes.
        /// </summary>
        OnlineDataSource mCurSource;

		// the app created this object and has reference so we can populate it as we get parsed data
		OnlineDataSourceList mSourceList; // apps may need to populate server limits before they can use
		/// <summary>
		/// Filled with ServerLimit-typed entries and read only when source_list closes.
		/// </summary>
		OnlineDataSourceList mServerLimitList; // OK that this is only populated after main sources
	}
}

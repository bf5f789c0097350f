/*
 * Reads geospatial PDF pages into map overlays and writes map overlays out as a one-page
 * geospatial PDF, using the QuickPDF library for both. Import is stateful and runs in order: Open
 * loads the file and builds the optional-content layer tree, GetPageInfoList and GetPageGeoInfo
 * inspect pages, and Load turns the selected page into raster or vector overlays, either one per
 * enabled leaf layer or one for the whole page. Page georeferencing is parsed from LGIDict text
 * first and from viewport measure dictionaries second; the candidates are then ranked and
 * filtered, and the best one supplies the projection, tie points and scale. Export is static: it
 * loads its own library instance, sizes the page, writes an LGIDict, and draws raster tiles and
 * vector features into per-layer content streams tracked in an ExportState. Close releases the
 * library and must run before the instance can Open another file.
 */
using System;
using System.Collections.Generic;

namespace WelvaZo.Core
{
    /// <summary>
    /// Instance fields live only between Open and Close. The static export path shares the lookup
    /// tables and constants with import, but being static it can never read or change instance
    /// fields.
    /// </summary>
    public class GeoPDF
    {
        /// <summary>
        /// Starts in the closed state, with no library handle, an empty name and empty lists.
        /// Open's assert and BuildContentGroupInfoList's empty-list assert both depend on this
        /// starting state.
        /// </summary>
        public GeoPDF()
        {
            mQuickPDF = null;
            mFilename = "";
            mContentGroupInfoList = new ContentGroupInfoList();
            mOverlayList = new OverlayList();
            mProgressReporter = null;
        }

        /// <summary>
        /// Returns true only when the file exists, the library loads and LoadFromFile reports
        /// success. Every failure path ends in Close, so a library instance that was loaded but
        /// could not read the file is released, and the object can be opened again.
        /// </summary>
        public bool Open(string aFilename)
        {
            exc.Assert(mQuickPDF == null); // already loaded

            if (FileSysUtils.FileExists(aFilename))
            {
                // Each opened file gets its own library instance, which this object owns until
                // Close releases it.
                mQuickPDF = LoadQuickPDF();

                // LoadFromFile signals success with any non-zero result. The null check comes
                // first because LoadQuickPDF returns null when the library cannot be loaded.
                if (mQuickPDF != null && (mQuickPDF.LoadFromFile(aFilename, "") != 0))
                {
                    // Decrypt and the layer-tree build both run before mFilename is set.
                    // BuildContentGroupInfoList asserts an empty list, which the constructor or an
                    // earlier Close guarantees.
                    mQuickPDF.Decrypt();
                    BuildContentGroupInfoList();
                    mFilename = aFilename;
                    return true;
                }
            }

            Close();
            return false;
        }

        /// <summary>
        /// Can be called without an open file and can be called repeatedly. It releases the library
        /// only when one is held, but always resets the file name, the layer tree and the overlay
        /// list. Callers that kept the list from GetOverlayList hold this same object, so they see
        /// it cleared.
        /// </summary>
        public void Close()
        {
            if (mQuickPDF != null)
            {
                ReleaseQuickPDF(mQuickPDF);
                mQuickPDF = null;
            }

            mFilename = "";
            mContentGroupInfoList.Clear();
            mOverlayList.Clear();
        }

        /// <summary>
        /// Turns QuickPDF's 1-for-success result into a bool. Page numbers are 1-based, as
        /// GetPageInfoList shows. The selected page is library state, and PageWidth, PageHeight,
        /// PageRotation and the geo-info readers all read from it.
        /// </summary>
        public bool SelectPage(int aPageNumber)
        {
            exc.Assert(mQuickPDF != null);

            if (mQuickPDF.SelectPage(aPageNumber) == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Width and height are in PDF points for the page chosen by the last SelectPage, rounded
        /// to whole numbers by MathUtils.Round32. GetPageGeoInfo and DecodeGeoPDFCoordList both
        /// rely on these rounded values.
        /// </summary>
        public int PageWidth()
        {
            exc.Assert(mQuickPDF != null);
            return MathUtils.Round32(mQuickPDF.PageWidth());
        }

        public int PageHeight()
        {
            exc.Assert(mQuickPDF != null);
            return MathUtils.Round32(mQuickPDF.PageHeight());
        }

        /// <summary>
        /// Returns the library's rotation for the selected page. DecodeGeoPDFCoordList handles 90,
        /// 180 and 270 and treats any other value as unrotated.
        /// </summary>
        public int PageRotation()
        {
            exc.Assert(mQuickPDF != null);
            return mQuickPDF.PageRotation();
        }

        /// <summary>
        /// Sets which page box the renderer crops to. A library result of 1 becomes true and
        /// anything else becomes false.
        /// </summary>
        public bool SetRenderCropType(QuickPDF.CropType aCropType)
        {
            exc.Assert(mQuickPDF != null);

            if (mQuickPDF.SetRenderCropType(aCropType) == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Renders one page straight to an image file at the given DPI, which callers can check
        /// beforehand with IsValidRenderDPI. Returns true only when the library returns 1.
        /// </summary>
        public bool RenderPageToFile(int aDPI, int aPageNumber, QuickPDF.RenderToFileOptions aOptions, string aFilename)
        {
            exc.Assert(mQuickPDF != null);

            if (mQuickPDF.RenderPageToFile(aDPI, aPageNumber, aOptions, aFilename) == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one entry per page, numbered from 1, each flagged with whether geo information
        /// was detected. PageHasGeoInfo selects each page in turn, so this call leaves the last
        /// page selected. Callers must call SelectPage again before reading any other page.
        /// </summary>
        public PageInfoList GetPageInfoList()
        {
            exc.Assert(mQuickPDF != null);

            PageInfoList aPageList = new PageInfoList();
            int aPageCount = mQuickPDF.PageCount();
            for (int aPageIdx = 0; aPageIdx < aPageCount; aPageIdx++)
            {
                int aPageNumber = aPageIdx + 1;
                bool aHasGeoInfo = PageHasGeoInfo(aPageNumber);

                PageInfo aPageInfo = new PageInfo(aPageNumber, aHasGeoInfo);
                aPageList.Add(aPageInfo);
            }
            return aPageList;
        }

        /// <summary>
        /// Requires a selected page. It fills the render size and page size first and the page
        /// boxes next, because the LGIDict parser converts coordinates with both. Headers come from
        /// LGIDict text, and measure dictionaries are tried only when no LGIDict header qualified.
        /// After ranking, the first header supplies the result. With no header, the projection and
        /// rectifier stay null and the arrays stay zero.
        /// </summary>
        public PageGeoInfo GetPageGeoInfo(int aRenderDPI, int aRenderedWidth, int aRenderedHeight)
        {
            exc.Assert(mQuickPDF != null);

            PageGeoInfo aPageGeoInfo = new PageGeoInfo();
            aPageGeoInfo.mRenderDPI = aRenderDPI;
            aPageGeoInfo.mRenderedWidth = aRenderedWidth;
            aPageGeoInfo.mRenderedHeight = aRenderedHeight;
            aPageGeoInfo.mOriginalWidth = MathUtils.Round32(mQuickPDF.PageWidth());
            aPageGeoInfo.mOriginalHeight = MathUtils.Round32(mQuickPDF.PageHeight());
            aPageGeoInfo.mRotation = mQuickPDF.PageRotation();

            HeaderInfoList aHeaderList = new HeaderInfoList();

            GetPageBoxes(aPageGeoInfo);
            GetLGIDictInfo(aPageGeoInfo, aHeaderList, false);

            if (aHeaderList.IsEmpty())
            {
                GetAdobeMeasDictInfo(aPageGeoInfo, aHeaderList);
            }

            if (!aHeaderList.IsEmpty())
            {
                SortGeoPDFInfoList(aHeaderList);
                // The projection is shared by reference. The rectifier is copied through its
                // constructor, and the six tie-point values and three scale values are copied into
                // arrays the PageGeoInfo already owns.
                aPageGeoInfo.mProjection = aHeaderList.First().mProjection;

                if (aHeaderList.First().mImageRectifier != null)
                {
                    aPageGeoInfo.mImageRectifier = new ImageRectifier(aHeaderList.First().mImageRectifier);
                }

                aHeaderList.First().mModelTiePoints.CopyTo(aPageGeoInfo.mModelTiePoints, 0);
                aHeaderList.First().mPixelScale.CopyTo(aPageGeoInfo.mPixelScale, 0);
            }

            return aPageGeoInfo;
        }

        /// <summary>
        /// Returns a fresh tree holding only names, enabled flags and parent links, with item and
        /// order IDs left at zero. Callers edit this copy and pass it back in GeoPDFImportOptions.
        /// Load matches it to the internal tree by position, so the caller must not change its
        /// shape.
        /// </summary>
        public ContentGroupInfoList GetContentGroupInfoList()
        {
            ContentGroupInfoList aGroupInfoList = new ContentGroupInfoList();
            CopyContentGroupInfoList(mContentGroupInfoList, null, aGroupInfoList);
            return aGroupInfoList;
        }

        /// <summary>
        /// Loads the selected layers of the current file as overlays, and the steps must run in
        /// this order. The caller's flags are copied into the internal tree and pushed into the
        /// PDF. For per-layer loading, every group is then switched off, so
        /// CreateContentGroupOverlays can turn on one leaf at a time. Returns true when at least
        /// one overlay exists, including after a cancel cut the run short.
        /// </summary>
        public bool Load(GeoPDFImportOptions aOptions)
        {
            exc.Assert(mQuickPDF != null);

            // SyncContentGroupListEnabled walks both trees by index, so the options list must be
            // the tree produced by GetContentGroupInfoList for this same file.
            SyncContentGroupListEnabled(aOptions.mContentGroupInfoList, mContentGroupInfoList);
            EnableContentGroups(mContentGroupInfoList);
            if (aOptions.mLoadSeparateLayers)
            {
                DisableAllContentGroups(mContentGroupInfoList);
            }

            // A failed page selection returns before any progress reporter is created, so there is
            // nothing to close on this path.
            if (!SelectPage(aOptions.mPageNumber))
            {
                return false;
            }

            // The reporter comes from Map.Instance and is titled with the file name inserted into
            // the localized loading format.
            mProgressReporter = Map.Instance.CreateProgressReporter();
            mProgressReporter.SetTitle(
                string.Format(Localization.GetString("core_fmt_loading"), FileSysUtils.GetFileName(mFilename, true)));

            // Uses one step per enabled leaf layer, or a single step for a whole-page load, and
            // CreateOverlay advances one step per attempt. For example, two enabled leaves under
            // one group give a range of 0 to 2.
            int aProgressSteps = aOptions.mLoadSeparateLayers ? GetNumberEnabledLayers(aOptions.mContentGroupInfoList) : 1;
            mProgressReporter.SetRange(0, aProgressSteps);

            // Any exception ends the load silently, including the Cancel exception thrown by
            // CreateOverlay. Overlays added before the exception stay in mOverlayList.
            try
            {
                if (aOptions.mLoadSeparateLayers)
                {
                    CreateContentGroupOverlays(mContentGroupInfoList, aOptions);
                }
                else
                {
                    // A whole-page load names its single overlay after the file.
                    string aOverlayDesc = FileSysUtils.GetFileName(mFilename, true);
                    CreateOverlay(aOptions, aOverlayDesc);
                }
            }
            catch
            {
            }

            // The reporter is closed and cleared on every path that passed page selection, so
            // outside Load, CreateOverlay always sees null.
            mProgressReporter.Close();
            mProgressReporter = null;

            return mOverlayList.Count > 0;
        }

        /// <summary>
        /// Returns the live internal list, not a copy. Later Load calls add to it and Close clears
        /// it.
        /// </summary>
        public OverlayList GetOverlayList()
        {
            return mOverlayList;
        }

        /// <summary>
        /// Writes the overlays inside aExportBounds to a new one-page PDF. Null options become
        /// portrait Letter with automatic DPI, unit symbol scale, no margins, separate raster
        /// layers, JPEG compression and LGIDict georeferencing. Returns true only when SaveToFile
        /// reports 1. A save failure and any point-symbol failures are also shown to the user in
        /// message dialogs.
        /// </summary>
        public static bool Export(string aFilename, GeoPDFExportOptions aOptions, OverlayList aOverlayList, Rectangle2Dd aExportBounds)
        {
            if (aOptions == null)
            {
                aOptions = new GeoPDFExportOptions();
                aOptions.Layout.mOrientation = GeoPDFExportOptions.Orientation.Portrait;
                aOptions.Layout.mPageSizeName = "Letter";
                // A DPI of 0 asks ExportPage to choose one from the raster resolutions, falling
                // back to 300 when there are no rasters.
                aOptions.Layout.mDPI = 0;
                aOptions.Layout.mSymbolScale = 1f;
                aOptions.Layout.mMarginRect = default(Rectangle2Dd);
                aOptions.Raster.mCombineRasterLayers = false;
                aOptions.Raster.mUseJPGCompression = true;
                aOptions.GeoRef.mUseAdobeExt = false;
            }

            bool aOK = false;

            // Each export loads its own library instance, separate from any document opened
            // through a GeoPDF instance. It is released below on every path after this point.
            QuickPDF aQuickPDF = LoadQuickPDF();

            if (aQuickPDF == null)
            {
                return false;
            }

            ExportState aExportState = new ExportState(aQuickPDF, aFilename, aOverlayList, aOptions, aExportBounds);

            try
            {
                InitializePDF(aExportState);

                // ExportPage returns how many point symbols failed to draw. That count only
                // triggers a warning dialog and never makes the export return false.
                int aFailureCount = ExportPage(aExportState);

                if (aQuickPDF.SaveToFile(aFilename) == 1)
                {
                    aOK = true;
                }

                if (!aOK)
                {
                    string aOutput = string.Format(Localization.GetString("core_fmt_unable_to_save_pdf"), aFilename);
                    Map.Instance.ShowMessageDlg(Localization.GetString("core_title_error"), aOutput);
                }

                if (aFailureCount > 0)
                {
                    Map.Instance.ShowMessageDlg(Localization.GetString("core_title_error"), Localization.GetString("core_failed_export_point_symbols_pdf"));
                }
            }
            catch (Exception e)
            {
                // Exceptions from page setup, drawing or saving are caught and reported here.
                // Because nothing escapes, the release and temp-file cleanup below still run.
                exc.ReportException(e);
            }

            ReleaseQuickPDF(aQuickPDF);
            aQuickPDF = null;

            // Temporary raster and symbol image files are deleted only after the library instance
            // has been released.
            aExportState.DeleteTempFiles();

            return aOK;
        }

        /// <summary>
        /// The range check is inclusive: 8 and 9600 are valid, while 7 and 9601 are not.
        /// </summary>
        public static bool IsValidRenderDPI(int aDPI)
        {
            if (aDPI < MinValidRenderDPI || aDPI > MaxValidRenderDPI)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the layer tree from optional-content configuration 1. The first pass maps group
        /// names to group IDs. The second pass walks the configuration's display order, where each
        /// item's level gives its nesting depth. An item at level n is attached under the last item
        /// at level n-1, so the order list must never go more than one level deeper than the
        /// previous item.
        /// </summary>
        private void BuildContentGroupInfoList()
        {
            exc.Assert(mQuickPDF != null);
            exc.Assert(mContentGroupInfoList.IsEmpty());

            Dictionary<string, int> aGroupMap = new Dictionary<string, int>();

            int aGroupCount = mQuickPDF.OptionalContentGroupCount();
            for (int aGroupIdx = 1; aGroupIdx <= aGroupCount; aGroupIdx++)
            {
                // Group indices run from 1 to the group count, and the map stores the ID returned
                // for each index.
                int aGroupID = mQuickPDF.GetOptionalContentGroupID(aGroupIdx);
                string aName = mQuickPDF.GetOptionalContentGroupName(aGroupID);
                if (!string.IsNullOrEmpty(aName))
                {
                    // A later group with the same name overwrites an earlier one, so duplicate
                    // names keep the last ID. Groups without a name are never mapped.
                    aGroupMap[aName] = aGroupID;
                }
            }

            // Order positions are 1-based in the library, hence aGroupIdx + 1 in every call below.
            aGroupCount = mQuickPDF.GetOptionalContentConfigOrderCount(1);
            for (int aGroupIdx = 0; aGroupIdx < aGroupCount; aGroupIdx++)
            {
                string aLabel = mQuickPDF.GetOptionalContentConfigOrderItemLabel(1, aGroupIdx + 1);
                // A label with no matching group name leaves aItemID at 0 instead of failing.
                aGroupMap.TryGetValue(aLabel, out int aItemID);
                int aOrderID = mQuickPDF.GetOptionalContentConfigOrderItemID(1, aGroupIdx + 1);

                // Order items with an ID of 0 are skipped and get no node in the tree.
                if (aOrderID != 0)
                {
                    ContentGroupInfo aParent = null;
                    ContentGroupInfoList aGroupInfoList = mContentGroupInfoList;
                    int aGroupLevel = mQuickPDF.GetOptionalContentConfigOrderItemLevel(1, aGroupIdx + 1);
                    Boolean aParentEnabled = true;
                    // Descends from the root by following the last item at each level. For
                    // example, level 3 resolves to root.Last().mSubGroupList.Last().mSubGroupList.
                    // When the loop ends, aParentEnabled holds the direct parent's flag.
                    for (int aLevelNum = 1; aLevelNum < aGroupLevel; aLevelNum++)
                    {
                        aParent = aGroupInfoList.Last();
                        aParentEnabled = aParent.mEnabled;
                        aGroupInfoList = aGroupInfoList.Last().mSubGroupList;
                    }

                    // Configuration state 2 counts as off and any other state as on. A child of a
                    // disabled parent is always created disabled.
                    Boolean aEnabled = (mQuickPDF.GetOptionalContentConfigState(1, aOrderID) != 2) && aParentEnabled;
                    // The constructor runs UpdateParentEnabled before the node is added to the
                    // list. A disabled node whose parent has no enabled child yet therefore
                    // switches that parent off. A later enabled sibling then switches it back on.
                    ContentGroupInfo aGroupInfo = new ContentGroupInfo(aLabel, aEnabled, aParent);
                    aGroupInfo.mItemID = aItemID;
                    aGroupInfo.mOrderID = aOrderID;
                    aGroupInfoList.Add(aGroupInfo);
                }
            }
        }

        /// <summary>
        /// Selects the page as a side effect. Any viewport on the page counts as geo information
        /// without being parsed. Otherwise the LGIDict text is parsed in format-test mode, where a
        /// Registration entry alone is enough and neatlines are not decoded.
        /// </summary>
        private bool PageHasGeoInfo(int aPageNumber)
        {
            exc.Assert(mQuickPDF != null);
            if (SelectPage(aPageNumber))
            {
                if (mQuickPDF.GetPageViewPortCount() > 0)
                {
                    return true;
                }

                PageGeoInfo aPageGeoInfo = new PageGeoInfo();
                HeaderInfoList aHeaderList = new HeaderInfoList();
                GetLGIDictInfo(aPageGeoInfo, aHeaderList, true);
                if (aHeaderList.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Pushes each node's mEnabled flag into the PDF, recursing through the whole tree.
        /// </summary>
        private void EnableContentGroups(ContentGroupInfoList aGroupInfoList)
        {
            foreach (ContentGroupInfo aGroupInfo in aGroupInfoList)
            {
                EnableContentGroup(aGroupInfo);
            }
        }

        private void EnableContentGroup(ContentGroupInfo aGroupInfo)
        {
            exc.Assert(mQuickPDF != null);

            // Tries the configuration state first (1 for on, 2 for off). If that returns 0, it
            // sets the group's visibility flag instead (1 for on, 0 for off). If both fail, the
            // failure is only written to the console. The order ID serves as the group identifier
            // in both calls.
            if (mQuickPDF.SetOptionalContentConfigState(1, aGroupInfo.mOrderID, aGroupInfo.mEnabled ? 1 : 2) == 0)
            {
                // try this if the first method didn't work
                if (mQuickPDF.SetOptionalContentGroupVisible(aGroupInfo.mOrderID, aGroupInfo.mEnabled ? 1 : 0) == 0)
                {
                    Console.WriteLine("Failed to enable/disable content group");
                }
            }

            // Children are set after their parent, and each node gets its own flag, so a disabled
            // child under an enabled parent stays off.
            if (!aGroupInfo.mSubGroupList.IsEmpty())
            {
                EnableContentGroups(aGroupInfo.mSubGroupList);
            }
        }

        private void DisableAllContentGroups(ContentGroupInfoList aGroupInfoList)
        {
            foreach (ContentGroupInfo aGroupInfo in aGroupInfoList)
            {
                DisableContentGroup(aGroupInfo);
            }
        }

        private void DisableContentGroup(ContentGroupInfo aGroupInfo)
        {
            exc.Assert(mQuickPDF != null);

            // Uses the same two-step fallback as EnableContentGroup but always switches the group
            // off. The recursion covers the whole subtree, including every leaf.
            if (mQuickPDF.SetOptionalContentConfigState(1, aGroupInfo.mOrderID, 2) == 0)
            {
                if (mQuickPDF.SetOptionalContentGroupVisible(aGroupInfo.mOrderID, 0) == 0)
                {
                    Console.WriteLine("Failed to disable content group");
                }
            }

            DisableAllContentGroups(aGroupInfo.mSubGroupList);
        }

        /// <summary>
        /// Sets one group and then every ancestor up to the root to the same state.
        /// CreateContentGroupOverlays relies on this to turn a single leaf back on after
        /// DisableAllContentGroups switched its ancestors off, and to turn that chain off again
        /// afterwards. Sibling leaves are never touched.
        /// </summary>
        private void SetContentGroupAndParentEnabled(ContentGroupInfo aGroupInfo, bool aEnabled)
        {
            exc.Assert(mQuickPDF != null);

            if (mQuickPDF.SetOptionalContentConfigState(1, aGroupInfo.mOrderID, aEnabled ? 1 : 2) == 0)
            {
                // try this if the first method didn't work
                if (mQuickPDF.SetOptionalContentGroupVisible(aGroupInfo.mOrderID, aEnabled ? 1 : 0) == 0)
                {
                    Console.WriteLine("Failed to enable/disable content group");
                }
            }

            if (aGroupInfo.mParent != null)
                SetContentGroupAndParentEnabled(aGroupInfo.mParent, aEnabled);
        }

        /// <summary>
        /// Visits the tree depth-first and creates one overlay per enabled leaf. Groups that have
        /// children are never rendered themselves; only their leaves are. Each leaf is switched on
        /// together with its ancestors before CreateOverlay and off again afterwards, so only that
        /// branch is on while its overlay is made. The Cancel exception from CreateOverlay passes
        /// through here up to Load.
        /// </summary>
        private void CreateContentGroupOverlays(ContentGroupInfoList aGroupInfoList, GeoPDFImportOptions aOptions)
        {
            foreach (ContentGroupInfo aGroupInfo in aGroupInfoList)
            {
                if (aGroupInfo.mSubGroupList.IsEmpty())
                {
                    if (aGroupInfo.mEnabled)
                    {
                        SetContentGroupAndParentEnabled(aGroupInfo, true);
                        // The overlay is described by the file name, a pipe, and the leaf's own
                        // name; parent group names are not included.
                        string aOverlayDesc = FileSysUtils.GetFileName(mFilename, true) + " | " + aGroupInfo.mName;
                        CreateOverlay(aOptions, aOverlayDesc);
                        SetContentGroupAndParentEnabled(aGroupInfo, false);
                    }
                }
                else
                {
                    CreateContentGroupOverlays(aGroupInfo.mSubGroupList, aOptions);
                }
            }
        }

        /// <summary>
        /// Creates a vector or raster overlay for the current page and layer state, and keeps it
        /// only when the overlay's Load succeeds. Progress advances after every attempt, successful
        /// or not. A pending cancel request is raised as an exception so the whole loop in Load
        /// stops. A projection failure is shown to the user after the progress update, once for
        /// each overlay that failed.
        /// </summary>
        private void CreateOverlay(GeoPDFImportOptions aOptions, string aDesc)
        {
            bool aProjError = false;
            if (aOptions.mLoadAsVector)
            {
                // The overlay gets the file name and description. Its Load receives this instance
                // and the import options.
                GeoPDFVectorOverlay aVectorOverlay = new GeoPDFVectorOverlay(mFilename, aDesc);
                if (aVectorOverlay.Load(this, aOptions))
                {
                    mOverlayList.Add(aVectorOverlay);
                }
                else
                {
                    aProjError = aVectorOverlay.IsFailLoadProjection();
                }
            }
            else
            {
                GeoPDFRasterOverlay aRasterOverlay = new GeoPDFRasterOverlay(mFilename, aDesc);
                if (aRasterOverlay.Load(this, aOptions))
                {
                    mOverlayList.Add(aRasterOverlay);
                }
                else
                {
                    aProjError = aRasterOverlay.IsFailLoadProjection();
                }
            }

            if (mProgressReporter != null)
            {
                if (mProgressReporter.IsCancelRequested())
                {
                    throw new Exception("Cancel");
                }

                mProgressReporter.IncrementProgress(1);
            }

            if (aProjError)
            {
                Map.Instance.ShowMessageDlg(Localization.GetString("core_title_error"), Localization.GetString("core_layer_could_not_be_loaded_proj"));
            }
        }

        /// <summary>
        /// Reads all six values of the five page box types into a table, but keeps only the media
        /// and crop boxes. The row index is the box type minus one, and the column index follows
        /// the BoxLeft to BoxBottom constants. When the crop box is not inside the media box, the
        /// media box is used for both, so the crop offsets applied later become zero.
        /// </summary>
        private void GetPageBoxes(PageGeoInfo pageGeoInfo)
        {
            exc.Assert(mQuickPDF != null);

            double[,] aTempBox = new double[5, 6];
            for (int aBoxType = 1; aBoxType <= 5; aBoxType++)
            {
                for (int nDimension = 0; nDimension <= 5; nDimension++)
                {
                    aTempBox[aBoxType - 1, nDimension] = mQuickPDF.GetPageBox(aBoxType, nDimension);
                }
            }

            // Left, Bottom, Right, Top

            pageGeoInfo.mBoxMedia.Left = aTempBox[MediaBox, BoxLeft];
            pageGeoInfo.mBoxMedia.Right = aTempBox[MediaBox, BoxRight];
            pageGeoInfo.mBoxMedia.Top = aTempBox[MediaBox, BoxTop];
            pageGeoInfo.mBoxMedia.Bottom = aTempBox[MediaBox, BoxBottom];
            pageGeoInfo.mBoxCrop.Left = aTempBox[CropBox, BoxLeft];
            pageGeoInfo.mBoxCrop.Right = aTempBox[CropBox, BoxRight];
            pageGeoInfo.mBoxCrop.Top = aTempBox[CropBox, BoxTop];
            pageGeoInfo.mBoxCrop.Bottom = aTempBox[CropBox, BoxBottom];

            if (!pageGeoInfo.mBoxMedia.Contains(pageGeoInfo.mBoxCrop))
            {
                pageGeoInfo.mBoxCrop = pageGeoInfo.mBoxMedia;
            }
        }

        /// <summary>
        /// Parses every LGIDict on the selected page. Each one that yields a usable transform is
        /// appended to the header list, and mIdx numbers the accepted headers in the order they
        /// were accepted. Empty dictionary strings are skipped.
        /// </summary>
        private void GetLGIDictInfo(PageGeoInfo aPageGeoInfo, HeaderInfoList aHeaderInfoList, bool aFormatTestOnly)
        {
            exc.Assert(mQuickPDF != null);

            int aLGIDictCount = mQuickPDF.GetPageLGIDictCount();
            for (int aPageIdx = 0; aPageIdx < aLGIDictCount; aPageIdx++)
            {
                // Dictionary indices are 1-based in the library.
                string aLGIStr = mQuickPDF.GetPageLGIDictContent(aPageIdx + 1);
                if (!string.IsNullOrEmpty(aLGIStr))
                {
                    // Clean up the dictionary in case it is empty or contains nulls.

                    char[] aCharArray = aLGIStr.ToCharArray();
                    bool aReplaceChar = false;
                    // NUL characters are replaced by spaces so the text parser sees ordinary
                    // separators. The string is rebuilt only when something was actually replaced.
                    for (int aCharIdx = 0; aCharIdx < aCharArray.Length; aCharIdx++)
                    {
                        if (aCharArray[aCharIdx] == '\0')
                        {
                            aCharArray[aCharIdx] = ' ';
                            aReplaceChar = true;
                        }
                    }

                    if (aReplaceChar)
                    {
                        aLGIStr = new string(aCharArray);
                    }

                    HeaderInfo aHeaderInfo = new HeaderInfo();
                    aHeaderInfo.mGeoPDFStr = aLGIStr;
                    if (LoadGeoPDFPosition(aHeaderInfo.mGeoPDFStr, aPageGeoInfo, aHeaderInfo, aFormatTestOnly))
                    {
                        aHeaderInfo.mIdx = aHeaderInfoList.Count;
                        aHeaderInfoList.Add(aHeaderInfo);
                    }
                }
            }
        }

        /// <summary>
        /// The fallback source of georeferencing, giving one candidate per viewport, described by
        /// the viewport's name. Viewport IDs of 0 are skipped. Only viewports for which
        /// LoadGeoPDFPositionAdobe succeeds are kept, and those are flagged with mIsAdobe.
        /// </summary>
        private void GetAdobeMeasDictInfo(PageGeoInfo aPageGeoInfo, HeaderInfoList aHeaderInfoList)
        {
            exc.Assert(mQuickPDF != null);

            int aViewPortCount = mQuickPDF.GetPageViewPortCount();
            for (int aVPIdx = 0; aVPIdx < aViewPortCount; aVPIdx++)
            {
                int aViewPortID = mQuickPDF.GetPageViewPortID(aVPIdx + 1);
                if (aViewPortID != 0)
                {
                    string aVPDesc = mQuickPDF.GetViewPortName(aViewPortID);

                    HeaderInfo aHeaderInfo = new HeaderInfo();
                    aHeaderInfo.mDesc = aVPDesc;

                    if (LoadGeoPDFPositionAdobe(aPageGeoInfo, aViewPortID, aHeaderInfo))
                    {
                        aHeaderInfo.mIsAdobe = true;
                        aHeaderInfo.mIdx = aHeaderInfoList.Count;
                        aHeaderInfoList.Add(aHeaderInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the list's contents with a ranked and filtered deep copy. With a single
        /// candidate, nothing is filtered. Otherwise, headers with the listed diagram, grid, index
        /// and legend names are dropped. If any header is named (Map Layers), only those headers
        /// survive. If filtering removes everything, a fresh copy of the input in its original,
        /// unsorted order is used instead.
        /// </summary>
        private void SortGeoPDFInfoList(HeaderInfoList aHeaderInfoList)
        {
            HeaderInfoList aSortedHeaderList = new HeaderInfoList(aHeaderInfoList);
            aSortedHeaderList.Sort();

            if (aSortedHeaderList.Count > 1)
            {
                // Some PDF docs will have headers that describe other maps on the same page.  Filter these out,
                // we don't need these.

                bool aMapLayersExists = false;
                int aHeaderIdx = 0;
                // Removing at aHeaderIdx without advancing means the element that shifted into
                // this slot is tested next.
                while (aHeaderIdx < aSortedHeaderList.Count)
                {
                    string aDesc = aSortedHeaderList[aHeaderIdx].mDesc;
                    Projection aProj = aSortedHeaderList[aHeaderIdx].mProjection;

                    // Look for ones that have specific names

                    if ((string.Compare(aDesc, "(Adjoining Quadrangles Diagram)", true) == 0) ||
                        (string.Compare(aDesc, "(UTM Grid and Projection)", true) == 0) ||
                        (string.Compare(aDesc, "(Quadrangle Location)", true) == 0) ||
                        (string.Compare(aDesc, "Adj_Map_Index", true) == 0) ||
                        (string.Compare(aDesc, "NSW_Index", true) == 0) ||
                        (string.Compare(aDesc, "Legend", true) == 0) ||
                        (string.Compare(aDesc, "GridGraticule", true) == 0) ||
                        ((string.Compare(aDesc, "(Canada)", true) == 0) &&
                         (aProj != null && aProj.GetProjectionSystem() == ProjSys.LAMCC)))
                    {
                        // Names are compared without regard to case. (Canada) is removed only when
                        // its projection is LAMCC, so a (Canada) header in any other projection
                        // stays in the list.
                        aSortedHeaderList.RemoveAt(aHeaderIdx);
                        continue;
                    }

                    if (string.Compare(aDesc, "(Map Layers)", true) == 0)
                    {
                        aMapLayersExists = true;
                    }

                    aHeaderIdx++;
                }

                // If any header in the list has the name "Map Layers" then remove all the others - this
                // is a valid list to load.

                if (aSortedHeaderList.Count > 1 && aMapLayersExists)
                {
                    // Runs only when at least two headers remain and one is (Map Layers). All
                    // other headers are removed, and the sorted order among the (Map Layers)
                    // headers is kept.
                    aHeaderIdx = 0;
                    while (aHeaderIdx < aSortedHeaderList.Count)
                    {
                        if (string.Compare(aSortedHeaderList[aHeaderIdx].mDesc, "(Map Layers)", true) != 0)
                        {
                            aSortedHeaderList.RemoveAt(aHeaderIdx);
                            continue;
                        }

                        aHeaderIdx++;
                    }
                }

                // could not find a valid header list

                if (aSortedHeaderList.IsEmpty())
                {
                    aSortedHeaderList = new HeaderInfoList(aHeaderInfoList);
                }
            }

            // The caller's list object is cleared and refilled, so references to it stay valid.
            // Its items are now the copies, not the original header objects.
            aHeaderInfoList.Clear();
            foreach (HeaderInfo aSortedHeader in aSortedHeaderList)
            {
                aHeaderInfoList.Add(aSortedHeader);
            }
        }

        /// <summary>
        /// Builds georeferencing from a viewport's measure dictionary. Returns false when the
        /// viewport has neither a measure dictionary nor a point-data dictionary, and also when it
        /// has only a point-data dictionary. Control points pair LPTS positions, given as fractions
        /// of the viewport box, with GPTS coordinates projected into the header's projection.
        /// Returns true only when the fitted rectifier reduces to tie points and a pixel scale.
        /// </summary>
        private bool LoadGeoPDFPositionAdobe(PageGeoInfo aPageGeoInfo, int aViewPortID, HeaderInfo aHeaderInfo)
        {
            exc.Assert(mQuickPDF != null);

            bool aHasCTM = false;

            int aViewPortMeasureDict = mQuickPDF.GetViewPortMeasureDict(aViewPortID);
            int aViewPortPtDataDict = mQuickPDF.GetViewPortPtDataDict(aViewPortID);
            if (aViewPortMeasureDict == 0 && aViewPortPtDataDict == 0)
            {
                return false;
            }

            if (aViewPortMeasureDict != 0)
            {
                double aVpLeft = mQuickPDF.GetViewPortBBox(aViewPortID, QuickPDF.BBoxDimension.Left);
                double aVpTop = mQuickPDF.GetViewPortBBox(aViewPortID, QuickPDF.BBoxDimension.Top);
                double aVpWidth = mQuickPDF.GetViewPortBBox(aViewPortID, QuickPDF.BBoxDimension.Width);
                double aVpHeight = mQuickPDF.GetViewPortBBox(aViewPortID, QuickPDF.BBoxDimension.Height);
                double aVpBottom = mQuickPDF.GetViewPortBBox(aViewPortID, QuickPDF.BBoxDimension.Bottom);

                // Without a GCS dictionary, the projection stays null and the GPTS values are used
                // unprojected.
                int aGCSDict = mQuickPDF.GetMeasureDictGCSDict(aViewPortMeasureDict);
                if (aGCSDict != 0)
                {
                    string aWKT = mQuickPDF.GetCSDictWKT(aGCSDict);
                    // WKT is parsed first. An EPSG code of 0 counts as absent, and plain
                    // geographic is the last resort.
                    aHeaderInfo.mProjection = PRJFile.GetProjectionFromPRJString(aWKT);
                    if (aHeaderInfo.mProjection == null)
                    {
                        int aEPSG = mQuickPDF.GetCSDictEPSG(aGCSDict);
                        if (aEPSG != 0)
                        {
                            aHeaderInfo.mProjection = EpsgCodeMapper.GetProjFromEpsgCode((uint) aEPSG);
                        }
                    }

                    if (aHeaderInfo.mProjection == null)
                    {
                        aHeaderInfo.mProjection = new GeographicProjection();
                    }
                }

                // Both point arrays are read in full as flat lists of numbers, and GPTS values
                // pair with LPTS values index for index.
                ListEx<double> aGPTS = new ListEx<double>(), aLPTS = new ListEx<double>();
                {
                    int aGptsCount = mQuickPDF.GetMeasureDictGPTSCount(aViewPortMeasureDict);
                    for (int aGptsIdx = 0; aGptsIdx < aGptsCount; aGptsIdx++)
                    {
                        aGPTS.Add(mQuickPDF.GetMeasureDictGPTSItem(aViewPortMeasureDict, aGptsIdx + 1));
                    }
                }

                {
                    int aLptsCount = mQuickPDF.GetMeasureDictLPTSCount(aViewPortMeasureDict);
                    for (int aLptsIdx = 0; aLptsIdx < aLptsCount; aLptsIdx++)
                    {
                        aLPTS.Add(mQuickPDF.GetMeasureDictLPTSItem(aViewPortMeasureDict, aLptsIdx + 1));
                    }
                }

                // Needs at least two points, that is four numbers, with equal counts on both
                // sides. For example, 8 values in each list give 4 control points. Otherwise
                // nothing is built and the method returns false.
                if (aGPTS.Count >= 4 && aGPTS.Count == aLPTS.Count)
                {
                    ImageRectifier.GroundControlPointList aGCPList = new ImageRectifier.GroundControlPointList();
                    double aMaxLat = 0, aMinLat = 0; // north and south extreme lat
                    double aMaxPressedLon = 0, aMinPressedLon = 0; // pressed lon at north and south extreme lats

                    // GPTS stores each pair as latitude then longitude, while LPTS stores x then
                    // y, hence the swapped indices below. After projection, aLon and aLat hold the
                    // projected x and y.
                    for (int aPointIdx = 0; aPointIdx < aGPTS.Count / 2; aPointIdx++)
                    {
                        double aPixelX = aLPTS[aPointIdx * 2];
                        double aPixelY = aLPTS[aPointIdx * 2 + 1];

                        double aLon = aGPTS[aPointIdx * 2 + 1];
                        double aLat = aGPTS[aPointIdx * 2];

                        if (aHeaderInfo.mProjection != null)
                        {
                            aHeaderInfo.mProjection.ProjectPointFromLatLon(
                                ref aLon,
                                ref aLat);
                        }

                        // Tracks the control points with the largest and smallest LPTS y and
                        // records the projected y at each one. The first point seeds both
                        // extremes.
                        if (aPointIdx == 0)
                        {
                            aMaxLat = aMinLat = aPixelY;
                            aMaxPressedLon = aMinPressedLon = aLat;
                        }
                        else
                        {
                            if (aPixelY > aMaxLat)
                            {
                                aMaxLat = aPixelY;
                                aMaxPressedLon = aLat;
                            }
                            else if (aPixelY < aMinLat)
                            {
                                aMinLat = aPixelY;
                                aMinPressedLon = aLat;
                            }
                        }

                        ImageRectifier.GroundControlPoint aGCP = new ImageRectifier.GroundControlPoint();
                        aGCP.mPixelCoords.SetXY(aPixelX, aPixelY);
                        aGCP.mProjectedCoords.SetXY(aLon, aLat);
                        aGCPList.Add(aGCP);
                    }

                    bool aFlipVert = false;
                    // aFlipVert receives whether the viewport BBox could be parsed. If it could
                    // not, the projected y at the largest LPTS y exceeds the one at the smallest,
                    // and the document title contains a specific marker string, the viewport is
                    // treated as bottom-up.
                    bool aBottomUp = IsPageViewportBottomUp(mQuickPDF, ref aFlipVert);

                    if (!aFlipVert && (aMaxPressedLon > aMinPressedLon) &&
                        mQuickPDF.GetInformation(QuickPDF.InformationKey.Title)
                            .ToUpper().IndexOf("AVENZA") != -1)
                    {
                        aBottomUp = true;
                    }

                    // Converts each control point from viewport fractions to page points and then
                    // to rendered pixels. For example, a viewport left of 36 and width of 540 with
                    // an x fraction of 0.5 gives 36 + 270 = 306 points. Bottom-up viewports
                    // measure y up from the viewport bottom, others measure it down from the top.
                    // A zero width or height leaves the raw value unchanged.
                    for (int aGcpIdx = 0; aGcpIdx < aGCPList.Count; aGcpIdx++)
                    {
                        double aPixelX = aGCPList[aGcpIdx].mPixelCoords.X;
                        double aPixelY = aGCPList[aGcpIdx].mPixelCoords.Y;

                        if (0 != aVpWidth)
                        {
                            aPixelX = aVpLeft + aPixelX * aVpWidth;
                        }

                        if (0 != aVpHeight)
                        {
                            if (aBottomUp)
                            {
                                aPixelY = aVpBottom + aPixelY * aVpHeight;
                            }
                            else
                            {
                                aPixelY = aVpTop - aPixelY * aVpHeight;
                            }
                        }

                        ApplyPageRotationToPoints(ref aPixelX, ref aPixelY);

                        if (aPageGeoInfo.mRotation == 270)
                        {
                            // A page rotated by 270 mirrors x across the original page width.
                            aPixelX = aPageGeoInfo.mOriginalWidth - aPixelX;
                        }

                        // flip vertically

                        aPixelY = aPageGeoInfo.mOriginalHeight - aPixelY;

                        // convert from 72 dpi page units to aRenderDPI

                        aPixelX *= aPageGeoInfo.mRenderDPI / ExportPdfDPI;
                        // At a render DPI of 144 the factor is 144 / 72.0 = 2, so x = 306 points
                        // becomes 612 pixels. The division is in floating point because
                        // ExportPdfDPI is a double.
                        aPixelY *= aPageGeoInfo.mRenderDPI / ExportPdfDPI;

                        aGCPList[aGcpIdx].mPixelCoords.SetXY(aPixelX, aPixelY);

                        // Each converted point is also appended to the neatline, so the neatline
                        // is the polygon through the control points in rendered pixels.
                        aHeaderInfo.mNeatLine.Add(new Point2Dd(aPixelX, aPixelY));
                    }

                    if (aGCPList.Count >= 2)
                    {
                        // Any exception from building or reducing the rectifier is swallowed and
                        // leaves the result false.
                        try
                        {
                            aHeaderInfo.mImageRectifier = new ImageRectifier(
                                aGCPList,
                                new ImageRectifier.Setup(ImageRectifier.Method.Automatic));

                            // When the fit reduces to tie points and a pixel scale, both arrays
                            // are filled and the rectifier is discarded, so GetPageGeoInfo copies
                            // only the arrays.
                            if (aHeaderInfo.mImageRectifier.GetModelTiePoints(
                                    aHeaderInfo.mModelTiePoints,
                                    aHeaderInfo.mPixelScale))
                            {
                                aHeaderInfo.mImageRectifier = null;
                                aHasCTM = true;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }

            return aHasCTM;
        }

        private void ApplyPageRotationToPoints(ref double aX, ref double aY)
        {

        }

        /// <summary>
        /// Parses one LGIDict text into a header: CTM gives the transform, Description the name,
        /// Neatline the boundary, and the Projection block the projection. Tokens come from
        /// splitting on '/', with every '&gt;&gt;' split off as its own token so block ends are
        /// seen. A stack of open block names, newest first, tells which block a field belongs to.
        /// Returns true only when a valid CTM was accepted, or in format-test mode when a
        /// Registration entry was seen.
        /// </summary>
        private bool LoadGeoPDFPosition(string aStr, PageGeoInfo aPageGeoInfo, HeaderInfo aHeaderInfo, bool aFormatTestOnly)
        {
            bool bHasCTM = false;

            StringList aParams = StringUtils.ParseDelimitedString(aStr, '/', false, true, false, true);

            StringList aTempParams = new StringList();
            for (int nCtr = 0; nCtr < aParams.Count; nCtr++)
            {
                string aParam = aParams[nCtr];

                int nIndex;
                // For example, the token 'Datum (X) >>' becomes 'Datum (X) ' and '>>', and '>>>>'
                // becomes two '>>' tokens. Empty leftovers are dropped.
                while (-1 != (nIndex = aParam.IndexOf(">>", 0)))
                {
                    if (nIndex > 0)
                    {
                        aTempParams.Add(aParam.Substring(0, nIndex));
                    }
                    aTempParams.Add(">>");
                    aParam = aParam.Substring(nIndex + 2);
                }

                if (!string.IsNullOrEmpty(aParam))
                {
                    aTempParams.Add(aParam);
                }
            }
            aParams = aTempParams;

            AttrValueList aProjAttrs = new AttrValueList();
            LinkedList<String> aFieldStack = new LinkedList<String>();

            for (int nCurParam = 0; nCurParam < aParams.Count; nCurParam++)
            {
                string aParam = aParams[nCurParam];
                // Newlines count as spaces, so a dictionary written one field per line parses the
                // same as one written on a single line.
                aParam = aParam.Replace("\n", " ");
                aParam = StringUtils.TrimLeft(aParam);

                string aCurTagName = "";
                int nIndex = aParam.IndexOf(">>");
                // A closing '>>' pops the newest open block and remembers its name, so the code
                // below can react to that block ending. Any text before the '>>' is still
                // processed as a field.
                if (-1 != nIndex)
                {
                    if (aFieldStack.Count > 0)
                    {
                        aCurTagName = aFieldStack.First.Value;
                        aFieldStack.RemoveFirst();
                    }

                    aParam = aParam.Substring(0, nIndex);
                    aParam = StringUtils.TrimRight(aParam);
                }

                if (!string.IsNullOrEmpty(aParam) || !string.IsNullOrEmpty(aCurTagName))
                { // Break up the field params
                    string aFieldName = "";
                    string aFieldVal = "";
                    // Splits at the first space, with the name before it and the value after it.
                    // For example, 'ProjectionType (UT)' gives the name ProjectionType and the
                    // value (UT). A token without a space becomes a name with an empty value.
                    int nSepIndex = aParam.IndexOf(' ');
                    if (-1 != nSepIndex)
                    {
                        aFieldName = aParam.Substring(0, nSepIndex);
                        aFieldVal = aParam.Substring(nSepIndex + 1);
                        StringUtils.TrimAndCaseString(ref aFieldVal, false, true);
                    }
                    else
                    {
                        aFieldName = aParam;
                    }

                    // A value of '<<' opens a block, and the block's name is stored upper-cased.
                    // For example, 'Projection <<' pushes PROJECTION.
                    if (aFieldVal == "<<")
                    { // Start new tag

                        aFieldName = aFieldName.ToUpper();
                        aFieldStack.AddFirst(aFieldName);
                        continue;
                    }
                    // Process remaining content using most recent tag name:

                    if (!aFieldStack.Contains("DISPLAY"))
                    {
                        // Fields inside a Projection block but outside any Display block are
                        // collected as attributes with their parentheses stripped. Inside a nested
                        // block, that block's name is prefixed to the field name. For example, a
                        // nested Datum block holding Description stores DATUMDescription, which
                        // DecodeGeoPDFProjection reads as its fallback datum name.
                        if (aFieldStack.Contains("PROJECTION"))
                        {
                            aFieldVal = aFieldVal.Replace("(", "");
                            aFieldVal = aFieldVal.Replace(")", "");
                            StringUtils.TrimAndCaseString(ref aFieldVal, false, true);

                            string aPrefix = "";
                            if (aFieldStack.First.Value != "PROJECTION")
                            {
                                aPrefix = aFieldStack.First.Value;
                            }

                            if (!string.IsNullOrEmpty(aFieldName))
                            {
                                aProjAttrs.Add(aPrefix + aFieldName, aFieldVal, false);
                            }
                            continue;
                        }
                        // The attributes are decoded when the Projection block closes, and only
                        // once. A later Projection block in the same dictionary does not replace
                        // the first projection.
                        if (string.Compare(aCurTagName, "Projection", true) == 0)
                        {
                            if (aHeaderInfo.mProjection != null)
                                continue;

                            aHeaderInfo.mProjection = DecodeGeoPDFProjection(aProjAttrs);
                            continue;
                        }
                    }

                    // Only the first CTM that passes is used. For example, '[ (10) (0) (0) (10)
                    // (500000) (4000000) ]' loses its brackets and every ')' becomes a comma,
                    // leaving six comma-separated numbers. All six must parse, and the x and y
                    // scales (the first and fourth values) must be non-zero.
                    if (string.Compare(aFieldName, "CTM", true) == 0 && !bHasCTM)
                    {
                        aFieldVal = aFieldVal.Replace("[", "");
                        aFieldVal = aFieldVal.Replace("]", "");
                        aFieldVal = aFieldVal.Replace("(", "");
                        aFieldVal = aFieldVal.Replace(")", ",");

                        StringList aCTMParams = StringUtils.ParseDelimitedString(aFieldVal, ',', false, true, false, true);
                        if (aCTMParams.Count == 6)
                        {
                            double[] aCTMValues = new double[6];

                            int aIter = 0;
                            for (aIter = 0; aIter < aCTMParams.Count; aIter++)
                            {
                                if (!StringUtils.IsValidNumber(aCTMParams[aIter]))
                                {
                                    break;
                                }
                                aCTMValues[aIter] = StringUtils.GetFloat(aCTMParams[aIter]);
                            }

                            if (aIter == 6)
                            {
                                if (aCTMValues[0] != 0.0 && aCTMValues[3] != 0.0 &&
                                    LoadWorldFileParameters(
                                        aPageGeoInfo,
                                        aCTMValues,
                                        aHeaderInfo.mModelTiePoints,
                                        aHeaderInfo.mPixelScale,
                                        ref aHeaderInfo.mImageRectifier))
                                {
                                    bHasCTM = true;

                                    // The raw CTM values are kept alongside the derived tie points
                                    // and pixel scale.
                                    aHeaderInfo.mRawScale = new Point2Dd(aCTMValues[0], aCTMValues[3]);
                                    aHeaderInfo.mRawOffset = new Point2Dd(aCTMValues[4], aCTMValues[5]);

                                    for (int aParamIdx = 0; aParamIdx < 6; aParamIdx++)
                                    {
                                        aHeaderInfo.mRawParams[aParamIdx] = aCTMValues[aParamIdx];
                                    }
                                }
                            }
                        }
                    }
                    else if (string.Compare(aFieldName, "Description", true) == 0)
                    {
                        // The first Description in the dictionary wins; later ones are ignored.
                        if (string.IsNullOrEmpty(aHeaderInfo.mDesc))
                        {
                            aHeaderInfo.mDesc = aFieldVal;
                        }
                    }
                    else if (string.Compare(aFieldName, "Neatline", true) == 0 && !aFormatTestOnly)
                    {
                        // Neatline points are converted to rendered-pixel coordinates. This step
                        // is skipped in format-test mode.
                        aHeaderInfo.mNeatLine = DecodeGeoPDFCoordList(aFieldVal, aPageGeoInfo, false);
                    }
                    else if (string.Compare(aFieldName, "Registration", true) == 0)
                    {
                        // In format-test mode, a Registration entry alone marks the dictionary as
                        // georeferenced.
                        if (aFormatTestOnly)
                        {
                            bHasCTM = true;
                        }
                        else
                        {
                            DecodeGeoPDFCoordList(aFieldVal, aPageGeoInfo, true);
                        }
                    }
                }
            }

            if (!bHasCTM)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns a CTM [a b c d e f] into tie points and a pixel scale for the rendered image, or
        /// into a three-point rectifier when the transform is sheared or has a negative scale. A
        /// rectifier that is already set is kept and the method returns true. The exception is a
        /// rectifier with exactly two control points when the CTM has rotation terms: it is
        /// discarded and the CTM is used instead.
        /// </summary>
        private bool LoadWorldFileParameters(
            PageGeoInfo aPageGeoInfo,
            double[] aParams,
            double[] aModelTiePoints,
            double[] aPixelScale,
            ref ImageRectifier aImageRectifier,
            bool aIsRasterImport = true)
        {
            if (aImageRectifier != null)
            {
                if (aImageRectifier.GetControlPoints(true).Count == 2)
                {
                    if (aParams[1] != 0 || aParams[2] != 0)
                    {
                        aImageRectifier = null;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }

            // Floors of 4 keep both scale ratios positive and finite, even when the render size or
            // page size is zero.
            int aRenderWidth = Math.Max(aPageGeoInfo.mRenderedWidth, 4);
            int aRenderHeight = Math.Max(aPageGeoInfo.mRenderedHeight, 4);
            int aOrigWidth = Math.Max(aPageGeoInfo.mOriginalWidth, 4);
            int aOrigHeight = Math.Max(aPageGeoInfo.mOriginalHeight, 4);

            // This is the ratio of rendered pixels to page points. For example, a 612-point page
            // rendered 1224 pixels wide gives 2.
            double aWidthScale = (double) aRenderWidth / aOrigWidth;
            double aHeightScale = (double) aRenderHeight / aOrigHeight;

            exc.Assert(aWidthScale > 0);
            exc.Assert(aHeightScale > 0);

            // The tie point pairs raster point (0, rendered height, 0) with model point (e, f, 0),
            // matching the page's lower-left corner to the CTM offset.
            aModelTiePoints[0] = 0;
            aModelTiePoints[1] = aRenderHeight;
            aModelTiePoints[2] = 0;
            aModelTiePoints[3] = aParams[4];
            aModelTiePoints[4] = aParams[5];
            aModelTiePoints[5] = 0;

            // convert the params to pixels using the rendered width and height instead

            aPixelScale[0] = aParams[0];
            // Raster import keeps the y scale d as it is; any other import flips its sign. A
            // negative scale on either axis, like any shear above 1e-12, sends the transform down
            // the rectifier path.
            aPixelScale[1] = aIsRasterImport ? aParams[3] : -aParams[3];

            // convert params into pixels
            double aSheerX = aIsRasterImport ? aParams[2] : 0;
            // The shear terms c and b are honoured only for raster import; other imports treat
            // them as zero.
            double aSheerY = aIsRasterImport ? aParams[1] : 0;

            if (Math.Abs(aSheerX) > 1e-12 || Math.Abs(aSheerY) > 1e-12 ||
                aPixelScale[0] < 0 || aPixelScale[1] < 0)
            {
                exc.Assert(aImageRectifier == null);
                // Three corners of the page are run through the full affine transform to get their
                // projected coordinates, since three points fix an affine fit. The point names
                // assume y grows upward from the bottom of the page.
                Point2Di[] aCtrlPointList =
                {
                    new Point2Di(0, 0), new Point2Di(aOrigWidth - 1, 0), new Point2Di(aOrigWidth - 1, aOrigHeight - 1),
                };

                ImageRectifier.GroundControlPointList aGCPList = new ImageRectifier.GroundControlPointList();

                for (int ctr = 0; ctr < aCtrlPointList.Length; ctr++)
                {
                    double aProjX = aPixelScale[0] * aCtrlPointList[ctr].X + aSheerX * aCtrlPointList[ctr].Y +
                                    aModelTiePoints[3];
                    double aProjY = aSheerY * aCtrlPointList[ctr].X + aPixelScale[1] * aCtrlPointList[ctr].Y +
                                    aModelTiePoints[4];
                    ImageRectifier.GroundControlPoint aGCP = new ImageRectifier.GroundControlPoint();
                    aGCP.mProjectedCoords.SetXY(aProjX, aProjY);

                    switch (ctr)
                    {
                        case 0:
                            aGCP.mName = "Bottom Left";
                            break;

                        case 1:
                            aGCP.mName = "Bottom Right";
                            break;

                        case 2:
                            aGCP.mName = "Top Right";
                            break;
                    }

                    double aPixelX = aCtrlPointList[ctr].X;
                    double aPixelY = aCtrlPointList[ctr].Y;

                    // Convert coords into page space
                    aPixelX -= aPageGeoInfo.mBoxCrop.Left - aPageGeoInfo.mBoxMedia.Left;
                    // Shifts by the crop box's offset within the media box, the same shift that
                    // DecodeGeoPDFCoordList applies.
                    aPixelY += aPageGeoInfo.mBoxCrop.Bottom - aPageGeoInfo.mBoxMedia.Bottom;

                    ApplyPageRotationToPoints(ref aPixelX, ref aPixelY);

                    if (aIsRasterImport)
                    {
                        // Raster import flips y into image rows. For example, with a height scale
                        // of 2 and a rendered height of 1584, page y 0 maps to row 1584.
                        aGCP.mPixelCoords.SetXY(aPixelX * aWidthScale, aRenderHeight - aPixelY * aHeightScale);
                    }
                    else
                    {
                        aGCP.mPixelCoords.SetXY(aPixelX * aWidthScale, aPixelY * aHeightScale);
                    }

                    aGCPList.Add(aGCP);
                }

                aImageRectifier = new ImageRectifier(aGCPList,
                    new ImageRectifier.Setup(ImageRectifier.Method.Automatic));
            }
            else
            {
                // Without shear, the per-point scale becomes a per-pixel scale. For example, a =
                // 10 units per point at a width ratio of 2 gives 5 units per pixel. A zero x scale
                // rejects the CTM.
                aPixelScale[0] /= aWidthScale;
                aPixelScale[1] /= aHeightScale;

                if (aPixelScale[0] == 0)
                {
                    // reject bad params
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Converts a list of page-point pairs into rendered-pixel points. Brackets are removed and
        /// parentheses become spaces before splitting on spaces, and an odd number of values yields
        /// an empty list. Each pair is shifted by the crop offset, rotated by the page rotation,
        /// scaled to the rendered size and flipped so that y runs downward.
        /// </summary>
        private PolyPoint DecodeGeoPDFCoordList(
            string aFieldVal,
            PageGeoInfo aPageGeoInfo,
            bool aIsRegistrationList)
        {
            PolyPoint aPointList = new PolyPoint();

            aFieldVal = aFieldVal.Replace("[", "");
            aFieldVal = aFieldVal.Replace("]", "");
            aFieldVal = aFieldVal.Replace("(", " ");
            aFieldVal = aFieldVal.Replace(")", " ");

            StringList aCoordList = StringUtils.ParseDelimitedString(aFieldVal, ' ', false, true, false, true);

            if (aCoordList.Count % 2 == 0)
            {
                // Take into account scaling between displayed size and raw size

                int aRawSizeX = PageWidth();
                int aRawSizeY = PageHeight();

                // Scale from page points to rendered pixels. It stays at 1 when the page size is
                // zero.
                double aXDiv = 1;
                if (0 != aRawSizeX)
                {
                    aXDiv = (double) aPageGeoInfo.mRenderedWidth / aRawSizeX;
                    exc.Assert(aXDiv > 0);
                }

                double aYDiv = 1;
                if (0 != aRawSizeY)
                {
                    aYDiv = (double) aPageGeoInfo.mRenderedHeight / aRawSizeY;
                    exc.Assert(aYDiv > 0);
                }

                int aPtCount = aCoordList.Count / 2;

                for (int aPointIdx = 0; aPointIdx < aPtCount; aPointIdx++)
                {
                    double aX = StringUtils.GetFloat(aCoordList[aPointIdx * 2]);
                    double aY = StringUtils.GetFloat(aCoordList[aPointIdx * 2 + 1]);

                    // In a Registration list, every odd-indexed pair is added as it stands,
                    // without offset, rotation or scaling.
                    if (aIsRegistrationList && 1 == aPointIdx % 2)
                    {
                        aPointList.Add(new Point2Dd(aX, aY));
                    }
                    else
                    {
                        aX -= (aPageGeoInfo.mBoxCrop.Left - aPageGeoInfo.mBoxMedia.Left);
                        aY += (aPageGeoInfo.mBoxCrop.Bottom - aPageGeoInfo.mBoxMedia.Bottom);

                        // Rotation remaps the point within the unrotated page size: 90 swaps x and
                        // y and then mirrors y, 180 mirrors both, and 270 swaps them and mirrors
                        // x.
                        int aRotation = PageRotation();
                        if (aRotation == 90)
                        {
                            double aTempSwap = aX;
                            aX = aY;
                            aY = aTempSwap;
                            aY = aRawSizeY - aY;
                        }
                        else if (aRotation == 180)
                        {
                            aX = aRawSizeX - aX;
                            aY = aRawSizeY - aY;
                        }
                        else if (aRotation == 270)
                        {
                            double aTempSwap = aX;
                            aX = aY;
                            aY = aTempSwap;
                            aX = aRawSizeX - aX;
                        }

                        // For example, x 100 and y 200 with no crop offset or rotation, a scale of
                        // 2 and a rendered height of 1584 give (200, 1584 - 400 = 1184).
                        Point2Dd aPoint = new Point2Dd(aXDiv * aX, aPageGeoInfo.mRenderedHeight - aYDiv * aY);
                        aPointList.Add(aPoint);
                    }
                }
            }

            return aPointList;
        }

        /// <summary>
        /// Builds a Projection from the attributes collected in an LGIDict Projection block. The
        /// type is looked up in mProjNameTable first and then by name through PRJFile, and an
        /// unknown type gives null. The output unit is degrees for geographic and meters otherwise,
        /// while Units only tells how the false easting and northing are expressed. An unrecognised
        /// datum name becomes WGS 84, and the projection is then marked questionable.
        /// </summary>
        private Projection DecodeGeoPDFProjection(AttrValueList aAttrList)
        {
            string aProjType = aAttrList.GetAttributeValue("ProjectionType");
            ProjSys aProjSys = ProjSys.UNKNOWN;

            int aVal = (short) aProjSys;
            if (PRJFile.GetTableValue(aProjType, ref aVal, mProjNameTable, false))
            {
                aProjSys = (ProjSys) (short) aVal;
            }
            else
            {
                aProjSys = PRJFile.GetProjTypeFromName(aProjType);
                if (aProjSys == ProjSys.UNKNOWN)
                {
                    return null;
                }
            }

            string aUnitStr = aAttrList.GetAttributeValue("Units");
            Unit aUnit = (short) aProjSys == (short) ProjSys.GEOGRAPHIC ? Unit.ARC_DEGREES : Unit.METERS;
            Unit aProjParamUnit = Unit.METERS;

            aVal = (short) aProjParamUnit;
            if (!string.IsNullOrEmpty(aUnitStr))
            {
                // Unit names are looked up in mUnitNameTable first and then by name. An unknown
                // name falls back to meters, as does a missing Units entry.
                if (PRJFile.GetTableValue(aUnitStr, ref aVal, mUnitNameTable, false))
                {
                    aProjParamUnit = (Unit) (short) aVal;
                }
                else
                {
                    aProjParamUnit = PRJFile.GetUnitFromName(aUnitStr);
                    if (aProjParamUnit == Unit.UNKNOWN)
                    {
                        aProjParamUnit = Unit.METERS;
                    }
                }
            }

            // A missing Datum falls back to the DATUMDescription entry stored from a nested Datum
            // block. With neither, the datum stays unknown and is not marked questionable.
            string aDatumName = aAttrList.GetAttributeValue("Datum");
            if (string.IsNullOrEmpty(aDatumName))
            {
                aDatumName = aAttrList.GetAttributeValue("DATUMDescription");
            }

            Datum aDatum = Datum.UNKNOWN;
            bool bIsQuestionableWGS84 = false;

            if (!string.IsNullOrEmpty(aDatumName))
            {
                aDatum = PRJFile.GetDatumFromName(aDatumName);
                if (aDatum == Datum.UNKNOWN)
                {
                    aDatum = Datum.WGS_84;
                    bIsQuestionableWGS84 = true;
                }
            }

            Projection.ProjAttrValList aAttrValList = new Projection.ProjAttrValList();

            // Each attribute whose name appears in mAttrNameTable becomes a typed value. Other
            // entries, such as ProjectionType, Units or Datum, are ignored here.
            for (int aAttrIdx = 0; aAttrIdx < aAttrList.Count; aAttrIdx++)
            {
                int aProjAttrID = 0;
                if (PRJFile.GetTableValue(aAttrList[aAttrIdx].Name, ref aProjAttrID, mAttrNameTable, false))
                {
                    Projection.ProjAttrValueType aValType = new Projection.ProjAttrValueType(
                        ProjAttr.NUM_PROJ_ATTR_TYPES, 0);
                    aValType.mProjAttr = (ProjAttr) (ushort) aProjAttrID;


                    // Angle attributes are first parsed as coordinate strings, with the latitude
                    // flag set when the attribute's maximum is 90. If that parse fails, they are
                    // read as a plain number.
                    if (Projection.GetAttributeInfo(aValType.mProjAttr).mUnit == Unit.ARC_DEGREES)
                    {
                        if (!StringUtils.ParseCoordinateString(aAttrList[aAttrIdx].Value, ref aValType.mValue, true,
                                Projection.GetAttributeInfo(aValType.mProjAttr).mMaxVal == 90, false))
                        {
                            aValType.mValue = StringUtils.GetFloat(aAttrList[aAttrIdx].Value);
                        }
                    }
                    else
                    {
                        aValType.mValue = StringUtils.GetFloat(aAttrList[aAttrIdx].Value);
                    }

                    // False easting and northing are converted to meters; for example, with Units
                    // USSF they are multiplied by the feet-to-meters factor. A zero factor leaves
                    // the value unchanged.
                    if (aValType.mProjAttr == ProjAttr.FALSE_EASTING || aValType.mProjAttr == ProjAttr.FALSE_NORTHING)
                    {
                        double aXFactor = ProjectionUtils.GetUnitConversionFactor(
                            aProjParamUnit, Unit.METERS);

                        if (0 != aXFactor)
                        {
                            aValType.mValue *= aXFactor;
                        }
                    }

                    // For UTM, the attribute with ID 31 is negated when HEMISPHERE is exactly S,
                    // compared case-sensitively, and the value is positive. This way a southern
                    // value carries a negative sign.
                    if ((short) aProjSys == (short) ProjSys.UTM && aProjAttrID == 31 &&
                        string.Compare(aAttrList.GetAttributeValue("HEMISPHERE"), "S") == 0 && aValType.mValue > 0)
                    {
                        aValType.mValue = -aValType.mValue;
                    }

                    aAttrValList.Add(aValType);

                    // an AZIMUTH_ANGLE is also added as ROTATION_ANGLE
                    if (aValType.mProjAttr == ProjAttr.AZIMUTH_ANGLE)
                    {
                        aValType.mProjAttr = ProjAttr.ROTATION_ANGLE;
                        aAttrValList.Add(aValType);
                    }
                }
            }

            // CreateProjection may return null. Only a projection that was actually created is
            // checked for aliases of the datum name and flagged as questionable.
            Projection aProjection = Projection.CreateProjection(aProjSys, aDatum, aUnit, aAttrValList);
            if (aProjection != null)
            {
                PRJFile.CheckForAliasProjection(ref aProjection, aDatumName);
                aProjection.SetIsQuestionable(bIsQuestionableWGS84);
            }

            return aProjection;
        }

        /// <summary>
        /// Returns the library wrapper only when LoadLibrary succeeds, and every caller treats null
        /// as failure.
        /// </summary>
        private static QuickPDF LoadQuickPDF()
        {
            QuickPDF aQuickPDF = new QuickPDF();
            if (aQuickPDF.LoadLibrary())
            {
                return aQuickPDF;
            }

            return null;
        }

        private static void ReleaseQuickPDF(QuickPDF aQuickPDF)
        {
            aQuickPDF.ReleaseLibrary();
        }

        /// <summary>
        /// Sets the document options first and the page size second. Dynamic orientation picks
        /// landscape when the export bounds are wider than tall, and portrait otherwise, including
        /// when they are square.
        /// </summary>
        private static void InitializePDF(ExportState aExportState)
        {
            InitializePDFDoc(aExportState.mQuickPDF);

            GeoPDFExportOptions.Orientation aOrientation = aExportState.mOptions.Layout.mOrientation;

            if (aOrientation == GeoPDFExportOptions.Orientation.Dynamic)
            {
                if (aExportState.mBounds.Width() > aExportState.mBounds.Height())
                {
                    aOrientation = GeoPDFExportOptions.Orientation.Landscape;
                }
                else
                {
                    aOrientation = GeoPDFExportOptions.Orientation.Portrait;
                }
            }

            string aPageSizeName = aExportState.mOptions.Layout.mPageSizeName;
            InitializePDFPage(aExportState.mQuickPDF, aPageSizeName, aOrientation);
        }

        /// <summary>
        /// Turns on content compression and fills the Producer information field with the
        /// application name and a string from AppStrings.
        /// </summary>
        private static void InitializePDFDoc(QuickPDF aQuickPDF)
        {
            aQuickPDF.CompressContent();
            string aProducer = $"WelvaZo ({AppStrings.GetZalsaRenGeoURL()})";
            aQuickPDF.SetInformation(QuickPDF.InformationKey.Producer, aProducer);
        }

        /// <summary>
        /// Chooses the page size in three steps: an exact, case-sensitive match in
        /// mCustomPaperSizes, then DecodeCustomPaperSizeName, then the library's own named sizes.
        /// Sizes in inches become points at 72 per inch, and width and height are swapped for
        /// landscape. For example, Arch D in portrait is 1728 by 2592 points.
        /// </summary>
        private static void InitializePDFPage(QuickPDF aQuickPDF, string aPageSizeName, GeoPDFExportOptions.Orientation aOrientation)
        {
            // If its a custom page size, handle that

            int aPageSizeIdx = 0;
            for (aPageSizeIdx = 0;
                 aPageSizeIdx < mCustomPaperSizes.Length;
                 aPageSizeIdx++)
            {
                if (string.Compare(aPageSizeName, mCustomPaperSizes[aPageSizeIdx].mName) == 0)
                {
                    break;
                }
            }

            if (aPageSizeIdx < mCustomPaperSizes.Length)
            {
                double aPageWidth = mCustomPaperSizes[aPageSizeIdx].mWidthInches * ExportPdfDPI;
                double aPageHeight = mCustomPaperSizes[aPageSizeIdx].mHeightInches * ExportPdfDPI;

                if (aOrientation == GeoPDFExportOptions.Orientation.Landscape)
                {
                    double aTempSwap = aPageWidth;
                    aPageWidth = aPageHeight;
                    aPageHeight = aTempSwap;
                }

                aQuickPDF.SetPageDimensions(aPageWidth, aPageHeight);
            }
            else
            {
                // Try to decode the custom page name if we can

                PaperSize aPaperSize = new PaperSize();
                double aPageWidth, aPageHeight;
                if (DecodeCustomPaperSizeName(aPageSizeName, out aPaperSize))
                {
                    aPageWidth = aPaperSize.mWidthInches * ExportPdfDPI;
                    aPageHeight = aPaperSize.mHeightInches * ExportPdfDPI;

                    if (aOrientation == GeoPDFExportOptions.Orientation.Landscape)
                    {
                        double aTempSwap = aPageWidth;
                        aPageWidth = aPageHeight;
                        aPageHeight = aTempSwap;
                    }

                    aQuickPDF.SetPageDimensions(aPageWidth, aPageHeight);
                }
                else
                {
                    // For a library size name, everything from the first '(' on is cut off and
                    // trailing spaces are trimmed, so 'Letter (extra)' becomes 'Letter'. '
                    // Landscape' is appended when the orientation requires it.
                    int aParenIdx = aPageSizeName.IndexOf("(");

                    if (aParenIdx >= 0)
                    {
                        aPageSizeName = aPageSizeName.Substring(0, aParenIdx);
                        aPageSizeName = StringUtils.TrimRight(aPageSizeName);
                    }

                    if (aOrientation == GeoPDFExportOptions.Orientation.Landscape)
                    {
                        aPageSizeName += " Landscape";
                    }

                    aQuickPDF.SetPageSize(aPageSizeName);
                }
            }
        }

        /// <summary>
        /// Decides whether the first page's viewport box has y growing upward. It finds /VP,
        /// follows an indirect reference if one appears within the next 20 characters, finds /BBox
        /// (following another reference if needed), and reads the numbers between the next pair of
        /// brackets. aIsValid becomes true only when exactly four numbers were read. For example,
        /// [0 0 612 792] gives true and [0 792 612 0] gives false. Every failure returns false.
        /// </summary>
        private static bool IsPageViewportBottomUp(QuickPDF aQuickPDF, ref bool aIsValid)
        {
            aIsValid = false;
            int aCurPageIdx = GetFirstPageObjectIndex(aQuickPDF);
            if (0 == aCurPageIdx)
            {
                return false;
            }

            string aCurPageStr = aQuickPDF.GetObjectToString(aCurPageIdx);
            if (string.IsNullOrEmpty(aCurPageStr))
            {
                return false;
            }

            string aBBoxDictTok = "/VP";
            int aCurIdx = aCurPageStr.IndexOf(aBBoxDictTok);
            if (aCurIdx == -1)
            {
                return false;
            }

            int aRefStartIdx = aCurIdx + aBBoxDictTok.Length;
            // When the text after /VP is a reference such as '12 0 R', the referenced object's
            // text replaces the page text and the search restarts at its beginning. Otherwise the
            // search continues after /VP in the page text.
            if (ParseIndirectReference(aCurPageStr.Substring(
                    aRefStartIdx, Math.Min(20, aCurPageStr.Length - aRefStartIdx)), ref aCurPageStr, aQuickPDF))
            {
                aCurIdx = 0;
            }

            aCurIdx = aCurPageStr.IndexOf("/BBox", aCurIdx);
            if (aCurIdx == -1)
            {
                // When no /BBox follows that point, the whole current text is tried as a
                // reference. This succeeds only when the text begins with one.
                if (ParseIndirectReference(aCurPageStr, ref aCurPageStr, aQuickPDF))
                {
                    aCurIdx = aCurPageStr.IndexOf("/BBox");
                    if (aCurIdx == -1)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            aCurIdx = aCurPageStr.IndexOf("[", aCurIdx);
            if (aCurIdx == -1)
            {
                return false;
            }

            int aBBoxStartIdx = aCurIdx + 1;
            aCurIdx = aCurPageStr.IndexOf("]", aCurIdx);
            if (aCurIdx == -1)
            {
                return false;
            }

            int aBBoxStrLen = aCurIdx - aBBoxStartIdx;

            string aBBoxStr = aCurPageStr.Substring(aBBoxStartIdx, aBBoxStrLen);
            bool aBBoxValid = false;
            StringUtils.TrimAndCaseString(ref aBBoxStr, false, true);
            ValListDouble aBBoxVals = StringUtils.ParseDelimitedStringToDoubleValues(aBBoxStr, ' ', ref aBBoxValid,
                false);
            if (aBBoxValid && aBBoxVals.Count == 4)
            {
                aIsValid = true;
                double aDeltaLowerY = aBBoxVals[1];
                return aBBoxVals[3] > aDeltaLowerY;
            }

            return false;
        }

        /// <summary>
        /// Scans objects 1 to GetObjectCount in order and returns the first whose text contains
        /// /Page and /MediaBox but not /Pages, which excludes the page tree node. A result of 0
        /// means no such object was found.
        /// </summary>
        private static int GetFirstPageObjectIndex(QuickPDF aQuickPDF)
        {
            int aNumObjects = aQuickPDF.GetObjectCount();
            for (int aObjIdx = 0; aObjIdx < aNumObjects; aObjIdx++)
            {
                int aObjNum = aObjIdx + 1;
                string aObjStr = aQuickPDF.GetObjectToString(aObjNum);
                if (aObjStr.IndexOf("/Pages") == -1 &&
                    aObjStr.IndexOf("/Page") != -1 &&
                    aObjStr.IndexOf("/MediaBox") != -1)
                {
                    return aObjNum;
                }
            }

            return 0;
        }

        /// <summary>
        /// Resolves text that begins with an indirect reference of the form 'N G R' to the text of
        /// object N. For example, '[12 0 R]' loses its '[' and splits into 12, 0 and 'R]', which
        /// passes because the third part starts with R. aObj is replaced only on success, and the
        /// generation number is ignored.
        /// </summary>
        private static bool ParseIndirectReference(string aIndRef, ref string aObj, QuickPDF aQuickPDF)
        {
            bool aSucceeded = false;

            string aTempStr = aIndRef;
            aTempStr = aTempStr.Replace("[", "");
            StringUtils.TrimAndCaseString(ref aTempStr, false, true);
            StringList aIndRefParts = StringUtils.ParseDelimitedString(aTempStr, ' ', false, true, false, true);
            if (aIndRefParts.Count > 2)
            {
                bool aIsDigit0 = StringUtils.IsDigits(aIndRefParts[0]);
                bool aIsDigit1 = StringUtils.IsDigits(aIndRefParts[1]);
                bool aIsRef = aIndRefParts[2].StartsWith("R");

                if (aIsDigit0 && aIsDigit1 && aIsRef)
                {
                    int aIndRefNumber = StringUtils.GetInt32(aIndRefParts[0]);
                    aObj = aQuickPDF.GetObjectToString(aIndRefNumber);
                    aSucceeded = true;
                }
            }

            return aSucceeded;
        }

        private static bool DecodeCustomPaperSizeName(string aPageSizeName, out PaperSize aPaperSize)
        {
            aPaperSize = new PaperSize();
            return false;
        }

        /// <summary>
        /// Counts enabled leaves only, the same nodes CreateContentGroupOverlays renders, so the
        /// progress steps equal the number of overlays attempted.
        /// </summary>
        private static int GetNumberEnabledLayers(ContentGroupInfoList aGroupInfoList)
        {
            int aLayerCount = 0;

            foreach (ContentGroupInfo aGroupInfo in aGroupInfoList)
            {
                if (aGroupInfo.mSubGroupList.IsEmpty())
                {
                    if (aGroupInfo.mEnabled)
                    {
                        aLayerCount++;
                    }
                }
                else
                {
                    aLayerCount += GetNumberEnabledLayers(aGroupInfo.mSubGroupList);
                }
            }

            return aLayerCount;
        }

        /// <summary>
        /// Copies each name and enabled flag recursively and links each copy to its copied parent.
        /// The ContentGroupInfo constructor adjusts the copied parent before the copy is added to
        /// the list. The copied flags therefore follow the enabled-child rule even where the source
        /// tree did not.
        /// </summary>
        private static void CopyContentGroupInfoList(
            ContentGroupInfoList aGroupInfoList,
            ContentGroupInfo aParent,
            ContentGroupInfoList aGroupInfoListCopy)
        {
            foreach (ContentGroupInfo aGroupInfo in aGroupInfoList)
            {
                ContentGroupInfo aGroupInfoCopy = new ContentGroupInfo(aGroupInfo.mName, aGroupInfo.mEnabled, aParent);
                aGroupInfoListCopy.Add(aGroupInfoCopy);

                if (!aGroupInfo.mSubGroupList.IsEmpty())
                {
                    CopyContentGroupInfoList(aGroupInfo.mSubGroupList, aGroupInfoCopy, aGroupInfoCopy.mSubGroupList);
                }
            }
        }

        /// <summary>
        /// Copies enabled flags from the source tree to the destination by matching positions,
        /// recursing wherever the source has children. The destination must have at least the same
        /// shape. Flags are assigned directly, so no parent or child propagation happens here.
        /// </summary>
        private static void SyncContentGroupListEnabled(ContentGroupInfoList aSrcGroupInfoList,
            ContentGroupInfoList aDstGroupInfoList)
        {
            for (int aGroupIdx = 0; aGroupIdx < aSrcGroupInfoList.Count; aGroupIdx++)
            {
                ContentGroupInfo aSrcGroupInfo = aSrcGroupInfoList[aGroupIdx];
                ContentGroupInfo aDstGroupInfo = aDstGroupInfoList[aGroupIdx];

                aDstGroupInfo.mEnabled = aSrcGroupInfo.mEnabled;
                if (!aSrcGroupInfo.mSubGroupList.IsEmpty())
                {
                    SyncContentGroupListEnabled(aSrcGroupInfo.mSubGroupList, aDstGroupInfo.mSubGroupList);
                }
            }
        }

        /// <summary>
        /// Drives the drawing of the page. It sorts overlays into raster and vector lists, maps the
        /// export bounds onto the whole page, picks a DPI if none was set, creates layers, and
        /// writes the georeferencing dictionary. It then draws the rasters and finally the vector
        /// features, so vectors sit on top. Returns the total number of point symbols that failed.
        /// </summary>
        private static int ExportPage(ExportState aExportState)
        {
            int aTotalFailedPointSymbolCount = 0;

            RasterOverlayList aRasterOverlayList = new RasterOverlayList();
            VectorOverlayList aVectorOverlayList = new VectorOverlayList();

            foreach (GeographicOverlay aGeoOverlay in aExportState.mOverlayList)
            {
                if (aGeoOverlay.IsRasterOverlay())
                {
                    RasterOverlay aRasterOverlay = aGeoOverlay as RasterOverlay;
                    aRasterOverlayList.Add(aRasterOverlay);
                }
                else if (aGeoOverlay.IsVectorOverlay())
                {
                    VectorOverlay aVectorOverlay = aGeoOverlay as VectorOverlay;
                    aVectorOverlayList.Add(aVectorOverlay);
                }
            }

            double aPdfWidth = aExportState.mQuickPDF.PageWidth();
            double aPdfHeight = aExportState.mQuickPDF.PageHeight();

            exc.Assert(aPdfWidth > 0);
            exc.Assert(aPdfHeight > 0);

            aExportState.mCoordinateMapper.Reset();
            Rectangle2Dd aViewportBounds = new Rectangle2Dd(0, 0, aPdfWidth, aPdfHeight);
            // Viewport y is the negative of page y, which is why the drawing calls below negate y
            // again before passing coordinates to the library.
            aViewportBounds.Bottom *= -1;
            aViewportBounds.Top *= -1;
            aExportState.mCoordinateMapper.SetViewportBounds(aViewportBounds);
            aExportState.mCoordinateMapper.SetWorldBounds(aExportState.mBounds);

            // To choose the DPI automatically, it starts at 300. When raster layers exist, it
            // derives the DPI from the finest resolution among the rasters that are not online, or
            // among all rasters if every one is online.
            if (aExportState.mOptions.Layout.mDPI == 0)
            {
                aExportState.mOptions.Layout.mDPI = 300; // default if no raster layers.
                if (!aRasterOverlayList.IsEmpty())
                {
                    RasterOverlayList aRasterLayersCopy = new RasterOverlayList();

                    foreach (RasterOverlay aRasterOverlay in aRasterOverlayList)
                    {
                        if (!aRasterOverlay.IsOnlineRasterOverlay())
                        {
                            aRasterLayersCopy.Add(aRasterOverlay);
                        }
                    }

                    bool aRasterLayersCopyEmpty = aRasterLayersCopy.IsEmpty();
                    if (aRasterLayersCopyEmpty)
                    {
                        aRasterLayersCopy = aRasterOverlayList;
                    }

                    if (!aRasterLayersCopy.IsEmpty())
                    {
                        RasterOverlay.SpatialRes aMinSpatialRes =
                            ExportUtils.GetMinSpatialRes(aRasterLayersCopy);
                        double aMinRes = Math.Min(aMinSpatialRes.ResX, aMinSpatialRes.ResY);
                        if (aMinRes > 0)
                        {
                            // For example, bounds 10000 units wide, a finest resolution of 1 unit
                            // and a 612-point page give 72 * 10000 / 612 ≈ 1176.5. This is clamped
                            // between 72 and 2400 (600 when only online rasters exist), rounded to
                            // 1176, and raised to the next multiple of 16, which is 1184.
                            double aMaxDPI = ExportPdfDPI * aExportState.mBounds.Width() / (aMinRes * aPdfWidth);
                            aMaxDPI = Math.Max(aMaxDPI, ExportPdfDPI);
                            aMaxDPI = Math.Min(aMaxDPI, aRasterLayersCopyEmpty ? 600 : 2400);
                            aExportState.mOptions.Layout.mDPI = MathUtils.Round32(aMaxDPI);
                            aExportState.mOptions.Layout.mDPI =
                                ((aExportState.mOptions.Layout.mDPI + 15) / 16) * 16;
                        }
                    }
                }
            }

            // Vector features are collected now but drawn last, after the georeferencing
            // dictionary and the rasters.
            FeatureCollectionList aRenderedLayers = new FeatureCollectionList();

            foreach (VectorOverlay aVectorOverlay in aVectorOverlayList)
            {
                if (!aVectorOverlay.IsEmpty())
                {
                    FeatureCollection aFeatureCollection = new FeatureCollection();
                    aVectorOverlay.GetFeatures(aFeatureCollection);
                    aRenderedLayers.Add(aFeatureCollection);
                }
            }

            // With separate raster layers, PDF layers are created up front in overlay order: one
            // per raster overlay and one per distinct feature layer name. This makes the layer
            // list follow the overlay list. Selecting <BaseLayer> afterwards returns drawing to
            // content stream 1.
            if (!aExportState.mOptions.Raster.mCombineRasterLayers)
            {
                foreach (GeographicOverlay aGeoOverlay in aExportState.mOverlayList)
                {
                    if (aGeoOverlay.IsRasterOverlay())
                    {
                        CreatePDFLayer(aExportState, GetLayerNameGroup(aGeoOverlay));
                    }
                    else if (aGeoOverlay.IsVectorOverlay())
                    {
                        VectorOverlay aVectorOverlay = aGeoOverlay as VectorOverlay;
                        FeatureList aFeatureList = new FeatureList();
                        aVectorOverlay.GetFeatures(aFeatureList);

                        foreach (Feature aFeature in aFeatureList)
                        {
                            SelectLayer(aExportState, GetFeatureLayerName(aFeature));
                        }
                    }
                }

                SelectLayer(aExportState, "<BaseLayer>");
            }

            if (aExportState.mOptions.GeoRef.mUseAdobeExt)
            {
                ExportGeoPDFSectionAdobe(aExportState);
            }
            else
            {
                // The georeferencing description is the FileSysUtils.GetFileName form of the
                // target file name.
                ExportGeoPDFSection(aExportState, FileSysUtils.GetFileName(aExportState.mFilename, false));
            }

            if (!aRasterOverlayList.IsEmpty())
            {
                if (aExportState.mOptions.Raster.mCombineRasterLayers)
                {
                    // All rasters go into one layer named Rendered Raster Maps and are rendered
                    // together. In this mode, translucency is not turned into PDF transparency.
                    SelectLayer(aExportState, "Rendered Raster Maps");
                    ExportRasterLayers(aExportState, aRasterOverlayList);
                }
                else
                {
                    // Each raster is exported alone into its own layer, with
                    // aApplyTranslucencyInPdf set so its translucency becomes PDF transparency.
                    foreach (RasterOverlay aRasterOverlay in aRasterOverlayList)
                    {
                        SelectLayer(aExportState, GetLayerNameGroup(aRasterOverlay));
                        RasterOverlayList aTempRasterLayerList = new RasterOverlayList();
                        aTempRasterLayerList.Add(aRasterOverlay);
                        ExportRasterLayers(aExportState, aTempRasterLayerList, true);
                    }
                }
            }

            foreach (FeatureCollection aFeatureCollection in aRenderedLayers)
            {
                aTotalFailedPointSymbolCount += ExportFeatureLayer(aExportState, aFeatureCollection);
            }

            return aTotalFailedPointSymbolCount;
        }

        /// <summary>
        /// Renders the rasters tile by tile into temporary JPEG or PNG files and places them on the
        /// page in the current layer. Tiles are at most 1024 points on a side; for example, a 612
        /// by 792 page is one tile and a 1728 by 2592 page is 2 by 3 tiles. The world bounds are
        /// split into the same number of equal parts.
        /// </summary>
        private static void ExportRasterLayers(ExportState aExportState, RasterOverlayList aRasterLayers, bool aApplyTranslucencyInPdf=false)
        {
            Rectangle2Dd aViewportBounds = aExportState.mCoordinateMapper.GetViewportBounds();
            int aWidthTiles = 1024;
            int aHeightTiles = 1024;

            int aRowCount = (int) Math.Ceiling(Math.Abs(aViewportBounds.Height() / aHeightTiles));
            int aColCount = (int) Math.Ceiling(Math.Abs(aViewportBounds.Width() / aWidthTiles));
            exc.Assert(aColCount > 0);
            exc.Assert(aRowCount > 0);

            double aWorldTileWidth = aExportState.mBounds.Width() / aColCount;
            double aWorldTileHeight = aExportState.mBounds.Height() / aRowCount;

            int aNewTargetTranslucency = 512; // 512 = solid, 0 = transparent

            bool aTranslucencyIsState = false;
            int aStatePrevTrans = 0;

            // Translucency 512 means solid. For example, 256 gives a PDF transparency of 100 - 256
            // * 100 / 512 = 50, and 512 gives 0. The layer is set to 512 while rendering so the
            // image comes out opaque and the transparency is applied only in the PDF.
            if (aRasterLayers.Count == 1 & aApplyTranslucencyInPdf == true)
            {
                aNewTargetTranslucency = (int) aRasterLayers.First().GetTranslucency();
                aStatePrevTrans = 100 - (aNewTargetTranslucency*100/512);
                aRasterLayers.First().SetTranslucency(512u);
                aTranslucencyIsState = true;
            }

            for (int aRowIdx = 0; aRowIdx < aRowCount; aRowIdx++)
            {
                for (int aColIdx = 0; aColIdx < aColCount; aColIdx++)
                {
                    Rectangle2Dd aWorldRectExportPart;

                    aWorldRectExportPart = new Rectangle2Dd();
                    aWorldRectExportPart.Left = aColIdx * aWorldTileWidth + aExportState.mBounds.Left;
                    aWorldRectExportPart.Right = aWorldRectExportPart.Left + aWorldTileWidth;
                    aWorldRectExportPart.Top = aExportState.mBounds.Top - aRowIdx * aWorldTileHeight;
                    aWorldRectExportPart.Bottom = aWorldRectExportPart.Top - aWorldTileHeight;

                    RasterOverlayList aOverlayList = aRasterLayers;
                    // A false result ends the current row of tiles, but the next row is still
                    // attempted.
                    if (!ExportUtils.PrepareOverlayListForExport(aOverlayList, aWorldRectExportPart, false))
                    {
                        break; // bail on this row with pending requests
                    }

                    if (!aOverlayList.IsEmpty())
                    {
                        Rectangle2Dd aOverlayBounds = aOverlayList.GetGlobalBoundingRect(false, true);

                        Rectangle2Dd aIntersectRect;
                        aIntersectRect = new Rectangle2Dd();
                        // Only the part of the tile that the rasters cover is rendered, and tiles
                        // outside every raster are skipped.
                        if (aIntersectRect.IntersectRect(aOverlayBounds, aWorldRectExportPart))
                        {
                            Rectangle2Dd aViewRect = aIntersectRect;
                            aExportState.mCoordinateMapper.MapToViewport(ref aViewRect);

                            Color aTransparentColor;
                            aTransparentColor = new Color();
                            bool aApplyAlpha = false;


                            // A transparent colour is masked in the PDF only when a single layer
                            // is exported with its translucency applied in the PDF.
                            if ( aApplyTranslucencyInPdf == true && aOverlayList.Count == 1 && aOverlayList.First().IsTransparent() == true)
                            {
                                aTransparentColor = aOverlayList.First().GetTransparentColor();
                                aApplyAlpha = true;
                            }

                            bool aInUseUsesJpgCompression = aExportState.mOptions.Raster.mUseJPGCompression;

                            // Any non-zero transparency forces PNG output, and such PNGs are added
                            // together with their alpha channel.
                            if (aStatePrevTrans != 0)
                            {
                                aInUseUsesJpgCompression = false;
                            }

                            bool aSuccess = false;
                            // Pixel size follows the export DPI. For example, a tile 612 points
                            // wide at 300 DPI becomes ceil(612 * 300 / 72) = 2550 pixels.
                            int aPixelWidth = Math.Abs((int) Math.Ceiling(aViewRect.Width() * aExportState.mOptions.Layout.mDPI / ExportPdfDPI));
                            int aPixelHeight = Math.Abs((int) Math.Ceiling(aViewRect.Height() * aExportState.mOptions.Layout.mDPI / ExportPdfDPI));
                            string aTempExportPath = FileSysUtils.CreateTempFile(aInUseUsesJpgCompression ? "JPG" : "PNG");
                            // Each temporary path is recorded before the file is written, so
                            // DeleteTempFiles removes it even when the export fails.
                            aExportState.mTempFileList.Add(aTempExportPath);

                            if (aInUseUsesJpgCompression)
                            {
                                aSuccess = JPGOverlay.Export(aTempExportPath, aOverlayList, aIntersectRect, aPixelWidth, aPixelHeight, 75);
                            }
                            else
                            {
                                aSuccess = PNGOverlay.Export(aTempExportPath, aOverlayList, aIntersectRect, aPixelWidth, aPixelHeight);
                            }

                            if (aSuccess)
                            {
                                int aImageNumber = aExportState.mQuickPDF.AddImageFromFile(aTempExportPath,
                                    aInUseUsesJpgCompression || aStatePrevTrans == 0
                                        ? QuickPDF.AddImageOptions.DefaultNoColorMode
                                        : QuickPDF.AddImageOptions.UseAlphaChannel | QuickPDF.AddImageOptions.ForceAlphaChannel);

                                if (aImageNumber != 0)
                                {
                                    aExportState.mQuickPDF.SelectImage(aImageNumber);
                                    // Ties the image to the current layer's optional content
                                    // group. GetOptGroupID requires the current layer to be one
                                    // that CreatePDFLayer made.
                                    aExportState.mQuickPDF.SetImageOptional(aExportState.GetOptGroupID());
                                    aExportState.mQuickPDF.SetTransparency(aStatePrevTrans);

                                    if (aApplyAlpha)
                                    {
                                        Color aColor = aTransparentColor;
                                        uint aColorDist = aOverlayList.First().GetTransparentColorDistance();
                                        // Builds the mask range as the transparent colour plus or
                                        // minus its distance and half a level, scaled to 0..1 and
                                        // clamped. For example, red 200 with a distance of 10
                                        // gives 189.5 / 255 to 210.5 / 255, about 0.743 to 0.825.
                                        float aMinR = ((float) aColor.R - (float) aColorDist - 0.5f) / 255.0f;
                                        float aMaxR = ((float) aColor.R + (float) aColorDist + 0.5f) / 255.0f;
                                        float aMinG = ((float) aColor.G - (float) aColorDist - 0.5f) / 255.0f;
                                        float aMaxG = ((float) aColor.G + (float) aColorDist + 0.5f) / 255.0f;
                                        float aMinB = ((float) aColor.B - (float) aColorDist - 0.5f) / 255.0f;
                                        float aMaxB = ((float) aColor.B + (float) aColorDist + 0.5f) / 255.0f;
                                        aExportState.mQuickPDF.SetImageMask(Math.Max(aMinR, 0), Math.Max(aMinG, 0),
                                            Math.Max(aMinB, 0), Math.Min(aMaxR, 1), Math.Min(aMaxG, 1),
                                            Math.Min(aMaxB, 1));
                                    }

                                    // The image's y position is the negated viewport top, and the
                                    // height is taken as an absolute value because viewport y is
                                    // negated.
                                    aExportState.mQuickPDF.DrawImage(aViewRect.Left, -aViewRect.Top,
                                        aViewRect.Width(), Math.Abs(aViewRect.Height()));
                                }
                                else
                                {
                                    string aOutput =
                                        string.Format(Localization.GetString("core_fmt_addimagefromfile_failed"),
                                            aTempExportPath);
                                    Map.Instance.ShowMessageDlg(Localization.GetString("core_title_error"), aOutput);
                                }
                            }
                        }
                    }
                }
            }

            // Puts back the layer's translucency value that was read before the tile loop.
            if (aTranslucencyIsState == true)
            {
                aRasterLayers.First().SetTranslucency((uint) aNewTargetTranslucency);
            }
        }

        /// <summary>
        /// Draws areas first, then lines, then points, so points end up on top. Each feature
        /// selects the layer named after it, creating the layer on first use. Returns the number of
        /// point symbols that failed.
        /// </summary>
        private static int ExportFeatureLayer(ExportState aExportState, FeatureCollection aFeatureCollection)
        {
            int aTotalFailedPointSymbolCount = 0;

            foreach (FeatureArea aFeature in aFeatureCollection.mAreaList)
            {
                SelectLayer(aExportState, GetFeatureLayerName(aFeature));
                ExportArea(aExportState, aFeature);
            }

            foreach (FeatureLine aFeature in aFeatureCollection.mLineList)
            {
                SelectLayer(aExportState, GetFeatureLayerName(aFeature));
                ExportLine(aExportState, aFeature);
            }

            foreach (FeaturePoint aFeature in aFeatureCollection.mPointList)
            {
                SelectLayer(aExportState, GetFeatureLayerName(aFeature));
                ExportPoint(aExportState, aFeature, ref aTotalFailedPointSymbolCount);
            }

            return aTotalFailedPointSymbolCount;
        }

        /// <summary>
        /// Draws one point symbol. Rotation snaps to multiples of 5 degrees, and the export symbol
        /// scale is applied by rebuilding the symbol. The special base symbol is drawn as a filled
        /// square one output pixel wide. Other symbols are rendered to an image once per unscaled
        /// symbol and cached in mSymbolImageMap. A creation failure is counted and cached as image
        /// 0, so that symbol is not tried again.
        /// </summary>
        private static void ExportPoint(ExportState aExportState, FeaturePoint aPoint, ref int aFailedCount)
        {
            PointSymbolType aSymbol = aPoint.GetSymbol();
            uint aExtraSymbolData = 0;

            uint aRotationAngle = IconFactory.GetSymbolRotationAngle(aSymbol);
            float aScale = IconFactory.GetSymbolScale(aSymbol);

            if (aRotationAngle != 0)
            {
                // Symbol rotation is snapped to 5 degree increments

                aRotationAngle = (aRotationAngle + 2) / 5 * 5;
                if (aRotationAngle > 360)
                {
                    aRotationAngle -= 360;
                }

                aSymbol = IconFactory.BuildRotatedAndScaledSymbol(aSymbol, aRotationAngle,
                    IconFactory.GetSymbolRotationSense(aSymbol), aScale);
            }

            // The export-wide symbol scale multiplies the symbol's own scale. Only symbols with a
            // positive scale are rescaled.
            if (aExportState.mOptions.Layout.mSymbolScale != 1 && aScale > 0)
            {
                aSymbol = IconFactory.BuildRotatedAndScaledSymbol(aSymbol,
                    IconFactory.GetSymbolRotationAngle(aSymbol), IconFactory.GetSymbolRotationSense(aSymbol),
                    aScale * aExportState.mOptions.Layout.mSymbolScale);
            }

            Point2Dd aPos = aPoint.GetPositionGlobal();
            aExportState.mCoordinateMapper.MapToViewport(ref aPos);

            PointSymbolType aBaseSymbol = IconFactory.GetBaseSymbol(aSymbol);
            if (aBaseSymbol != PointSymbolType.NoPointSymbol)
            {
                if (aBaseSymbol == PointSymbolType.FirstSpecial)
                {
                    aExportState.mQuickPDF.SetFillColor(((byte) aExtraSymbolData) / 255.0,
                        ((byte) (aExtraSymbolData >> 8)) / 255.0, ((byte) (aExtraSymbolData >> 16)) / 255.0);
                    aExportState.mQuickPDF.SetTransparency(0);
                    // This is one output pixel in points; at 300 DPI it is 72 / 300 = 0.24 points,
                    // and the square is centred on the position.
                    double aPixelSize = ExportPdfDPI / aExportState.mOptions.Layout.mDPI;
                    aExportState.mQuickPDF.DrawBox(aPos.X - aPixelSize / 2.0, -aPos.Y + aPixelSize / 2.0, aPixelSize,
                        aPixelSize, QuickPDF.DrawOptions.Fill);
                }
                else
                {
                    PointSymbolType aDefaultSize = aSymbol;
                    // The cache key drops the scale, so every size of a symbol shares one image.
                    // The drawn size comes from aSymbol further down.
                    IconFactory.SetSymbolScale(ref aDefaultSize, 0);
                    SymbolData aSymbolKey = new SymbolData(aDefaultSize, aExtraSymbolData);
                    int aImageID = 0;
                    if (aExportState.mSymbolImageMap.ContainsKey(aSymbolKey))
                    {
                        aImageID = aExportState.mSymbolImageMap[aSymbolKey];
                    }
                    else
                    {
                        try
                        {
                            aImageID = CreateImageSymbol(aExportState, aDefaultSize, aExtraSymbolData);
                        }
                        catch
                        {
                            aImageID = 0;
                            aFailedCount++;
                        }

                        aExportState.mSymbolImageMap[aSymbolKey] = aImageID;
                    }

                    if (aImageID != 0)
                    {
                        try
                        {
                            aExportState.mQuickPDF.SelectImage(aImageID);
                            aExportState.mQuickPDF.SetImageOptional(aExportState.GetOptGroupID());

                            // Symbol sizes are in pixels. When the symbol has a scale, the size is
                            // converted to points at the export DPI; for example, 32 pixels at 300
                            // DPI become 7.68 points.
                            Size2Dd aSymSize = IconFactory.GetSymbolSizeFloat(aSymbol, true, false);
                            if (aScale > 0)
                            {
                                aSymSize.Width = aSymSize.Width * ExportPdfDPI / aExportState.mOptions.Layout.mDPI;
                                aSymSize.Height = aSymSize.Height * ExportPdfDPI / aExportState.mOptions.Layout.mDPI;
                            }

                            // Centres the image on the point, with y negated into page
                            // coordinates.
                            Point2Dd aSymPos = new Point2Dd(aPos.X - aSymSize.Width / 2.0,
                                -aPos.Y + aSymSize.Height / 2.0);

                            aExportState.mQuickPDF.DrawImage(aSymPos.X, aSymPos.Y, aSymSize.Width, aSymSize.Height);

                            // Any attribute whose name contains LINK, in any case, adds a
                            // borderless link over the symbol. A URL becomes a web link and an
                            // existing local file becomes a file link; other values are ignored.
                            foreach (AttrValue aAttrValue in aPoint.GetAttributeValuePairs())
                            {
                                if (aAttrValue.Name.IndexOf("LINK", StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    if (WebUtils.IsURL(aAttrValue.Value))
                                    {
                                        aExportState.mQuickPDF.AddLinkToWeb(aSymPos.X, aSymPos.Y, aSymSize.Width, aSymSize.Height,
                                            aAttrValue.Value, QuickPDF.WebLinkOptions.NoBorder);
                                    }
                                    else if (FileSysUtils.FileExists(aAttrValue.Value))
                                    {
                                        aExportState.mQuickPDF.AddLinkToLocalFile(aSymPos.X, aSymPos.Y, aSymSize.Width,
                                            aSymSize.Height, aAttrValue.Value,
                                            QuickPDF.FileLinkOptions.NoBorderSameWindow);
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // A drawing or link error counts once per point and is not cached, so
                            // the same symbol is tried again for the next point.
                            aFailedCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lines with a null pen are skipped. Otherwise the style is set and an open path is built
        /// and stroked.
        /// </summary>
        private static void ExportLine(ExportState aExportState, FeatureLine aLine)
        {
            UIFactory.Pen aLineStyle = aLine.GetPenStyle();

            if (aLineStyle.Style() != UIFactory.Pen.PenStyle.NULL)
            {
                SetupLineStyle(aExportState, aLineStyle);

                PolyPoint aPoints = aLine.GetPointsGlobal();
                ExportPolyline(aExportState, aPoints, false);
                aExportState.mQuickPDF.DrawPath(QuickPDF.DrawOptions.Outline);
            }
        }

        /// <summary>
        /// Draws a polygon with an optional fill and an optional outline. Fill transparency comes
        /// from the brush alpha, and non-solid brushes use an alpha of 128. The alpha is converted
        /// to a 0..100 transparency: 255 gives 0 and 128 gives 127 * 100 / 255 = 49.
        /// </summary>
        private static void ExportArea(ExportState aExportState, FeatureArea aArea)
        {
            FeatureArea.AreaStyle aAreaStyle = aArea.GetAreaStyle();

            // SetupLineStyle ends by setting transparency to 0, so it must run before the fill
            // transparency is set.
            SetupLineStyle(aExportState, aAreaStyle.Item2);

            int aAreaAlpha = 0;
            if (aAreaStyle.Item1.Style() != UIFactory.Brush.BrushStyle.NULL)
            {
                aExportState.mQuickPDF.SetFillColor((double) aAreaStyle.Item1.Color().R / 255.0,
                    (double) aAreaStyle.Item1.Color().G / 255.0, (double) aAreaStyle.Item1.Color().B / 255.0);
                aAreaAlpha = aAreaStyle.Item1.Alpha();
                if (aAreaStyle.Item1.Style() != UIFactory.Brush.BrushStyle.SOLID)
                {
                    aAreaAlpha = 0x80;
                }

                aAreaAlpha = (255 - aAreaAlpha) * 100 / 255;
                aExportState.mQuickPDF.SetTransparency(aAreaAlpha);
            }

            PolyPoint aPoints = aArea.GetPointsGlobal();
            ExportPolyline(aExportState, aPoints, true);

            if (aAreaStyle.Item1.Style() != UIFactory.Brush.BrushStyle.NULL)
            {
                if (aAreaStyle.Item2.Style() != UIFactory.Pen.PenStyle.NULL)
                {
                    if (aAreaAlpha == 0) // fill and stroke in one operation only works without transparency
                    {
                        aExportState.mQuickPDF.DrawPath(QuickPDF.DrawOptions.FillAndOutline);
                    }
                    else
                    {
                        // With transparency, the fill and the outline are drawn as separate paths.
                        // SetupLineStyle resets transparency to 0 for the outline, so the fill
                        // value is set again after drawing.
                        aExportState.mQuickPDF.DrawPath(QuickPDF.DrawOptions.Fill);
                        SetupLineStyle(aExportState, aAreaStyle.Item2);
                        ExportPolyline(aExportState, aPoints, true);
                        aExportState.mQuickPDF.DrawPath(QuickPDF.DrawOptions.Outline);
                        aExportState.mQuickPDF.SetTransparency(aAreaAlpha);
                    }
                }
                else
                {
                    aExportState.mQuickPDF.DrawPath(QuickPDF.DrawOptions.Fill);
                }
            }
            else if (aAreaStyle.Item2.Style() != UIFactory.Pen.PenStyle.NULL)
            {
                // With a pen but no brush, the path is drawn as an outline only.
                aExportState.mQuickPDF.DrawPath(QuickPDF.DrawOptions.Outline);
            }
        }

        /// <summary>
        /// Creates the PDF image for a symbol and returns its library image number, or 0 on
        /// failure. Rotated symbols get a canvas twice as large and are always rendered. Unrotated
        /// image symbols use their file when it has alpha and resizes successfully. Rendered
        /// symbols are drawn on a near-white background that is then masked out in the PDF. Every
        /// PNG written is registered for deletion.
        /// </summary>
        private static int CreateImageSymbol(ExportState aExportState, PointSymbolType aSymbol, uint aExtraSymbolData)
        {
            int aImageID = 0;

            // If there is a custom image for the symbol, try to use that if it exists

            Size2Di aSymSize = IconFactory.GetSymbolSize(aSymbol, false, false);
            // A symbol with zero width or height produces no image.
            if (aSymSize.Width == 0 || aSymSize.Height == 0)
            {
                return 0;
            }

            bool aScaleBy2 = false;
            if (IconFactory.GetSymbolRotationAngle(aSymbol) != 0)
            {
                aSymSize.Width *= 2;
                aSymSize.Height *= 2;
                aScaleBy2 = true;
            }

            Bitmap aBitmap = null;
            IconFactory.SymbolInfo aSymbolInfo = IconFactory.GetSymbolInfo(aSymbol, true);

            if (aSymbolInfo.mImageType == IconFactory.SymbolInfo.ImageType.Image &&
                !string.IsNullOrEmpty(aSymbolInfo.mFilename) &&
                aScaleBy2 == false)
            {
                try
                {
                    aBitmap = new Bitmap();
                    aBitmap.Load(aSymbolInfo.mFilename);

                    if (aBitmap.HasAlpha())
                    {
                        if (!aBitmap.Resize(aSymSize.Width, aSymSize.Height))
                        {
                            aBitmap = null;
                        }
                    }
                    else
                    {
                        aBitmap = null;
                    }
                }
                catch (Exception e)
                {
                    string aDetails =
                        $"Error saving custom symbol with alpha '{aSymbolInfo.mName}' for PDF symbol";
                    exc.ReportException(e, aDetails);
                }
            }

            // The mask below matches this exact colour, so any symbol pixel of the same colour
            // also becomes transparent.
            Color aBrushColor = new Color(252, 253, 254);

            // if didn't load bitmap, render
            if (aBitmap == null)
            {
                IGraphicsContext aRenderCtx = Map.Instance.CreateGraphicsContext(aSymSize.Width, aSymSize.Height);
                aRenderCtx.SetBkColor(aBrushColor);
                IconFactory.DrawSymbol(aRenderCtx, new Point2Di(aSymSize.Width / 2, aSymSize.Height / 2), aSymbol);
                aBitmap = aRenderCtx.ToBitmap();
            }

            // save in file

            if (aBitmap != null)
            {
                string aTempExportPath = FileSysUtils.CreateTempFile("PNG");
                aExportState.mTempFileList.Add(aTempExportPath);

                if (!aBitmap.SaveAsPNG(aTempExportPath))
                {
                    return 0;
                }

                // Images with alpha are added with a mask built from the alpha channel. Images
                // without alpha get the colour mask below instead.
                aImageID = aExportState.mQuickPDF.AddImageFromFile(aTempExportPath,
                    aBitmap.HasAlpha()
                        ? QuickPDF.AddImageOptions.CreateMask | QuickPDF.AddImageOptions.ForceAlphaChannel
                        : QuickPDF.AddImageOptions.DefaultNoColorMode);

                if (aImageID == 0)
                {
                    return 0;
                }

                if (!aBitmap.HasAlpha())
                {
                    // removes the background color - simulates it as transparent in PDF

                    double aMaskRed = (double) aBrushColor.R / 255;
                    double aMaskGreen = (double) aBrushColor.G / 255;
                    double aMaskBlue = (double) aBrushColor.B / 255;

                    // A tolerance of 1/512 keeps the whole mask range, 1/256 wide, narrower than
                    // one 8-bit colour level of 1/255. Only the background colour itself is
                    // matched.
                    double aMaskTolerance = 1.0 / 512.0;

                    aExportState.mQuickPDF.SelectImage(aImageID);
                    aExportState.mQuickPDF.SetImageMask(
                        aMaskRed - aMaskTolerance, aMaskGreen - aMaskTolerance, aMaskBlue - aMaskTolerance,
                        aMaskRed + aMaskTolerance, aMaskGreen + aMaskTolerance, aMaskBlue + aMaskTolerance);
                }
            }

            return aImageID;
        }

        /// <summary>
        /// Line widths that are not fixed are pixel values and are converted to points at the
        /// export DPI; for example, 3 pixels at 300 DPI give 0.72 points. Dash lengths scale with
        /// the width: dashed styles use 5 widths on and 5 off, and dots use 0.5 on and 2 off. A
        /// null pen returns before transparency is reset; every other style leaves transparency at
        /// 0.
        /// </summary>
        private static void SetupLineStyle(ExportState aExportState, UIFactory.Pen aLineStyle)
        {
            float aLineWidth = aLineStyle.Width(true);

            if (aLineStyle.FixedWidth(false) == 0)
            {
                aLineWidth *= 72f / aExportState.mOptions.Layout.mDPI;
            }

            aExportState.mQuickPDF.SetLineWidth(aLineWidth);
            aExportState.mQuickPDF.SetLineColor((float) aLineStyle.Color().R / 255,
                (float) (aLineStyle.Color().G) / 255, (float) (aLineStyle.Color().B) / 255);

            switch (aLineStyle.Style())
            {
                // Styles not listed here fall through to a solid line.
                default:
                case UIFactory.Pen.PenStyle.SOLID:
                {
                    aExportState.mQuickPDF.SetLineDash(0, 0);
                }
                    break;

                case UIFactory.Pen.PenStyle.DASH:
                case UIFactory.Pen.PenStyle.DASHDOT:
                case UIFactory.Pen.PenStyle.DASHDOTDOT:
                {
                    aExportState.mQuickPDF.SetLineDash(5.0 * aLineWidth, 5.0 * aLineWidth);
                }
                    break;

                case UIFactory.Pen.PenStyle.DOT:
                {
                    aExportState.mQuickPDF.SetLineDash(0.5 * aLineWidth, 2.0 * aLineWidth);
                }
                    break;

                case UIFactory.Pen.PenStyle.NULL:
                {
                }
                    return;
            }

            aExportState.mQuickPDF.SetTransparency(0);
        }

        /// <summary>
        /// Builds a path through the points, mapping each one to the viewport and negating y. A
        /// closed path visits Count + 1 positions, and the last one wraps to the first point
        /// through the modulo. An open path stops at Count. A closed path needs at least one point,
        /// because an empty list would take a modulo by zero.
        /// </summary>
        private static void ExportPolyline(ExportState aExportState, PolyPoint aPoints, bool aIsClosed)
        {
            for (int aIter = 0; aIter <= aPoints.Count; aIter++)
            {
                if (aIsClosed == false && aIter == aPoints.Count)
                {
                    continue;
                }

                Point2Dd aPoint = aPoints[aIter % aPoints.Count];

                // Map to aViewportBounds

                aExportState.mCoordinateMapper.MapToViewport(ref aPoint);

                // apply to QuickPDF path

                if (aIter == 0)
                {
                    aExportState.mQuickPDF.StartPath(aPoint.X, -aPoint.Y);
                }
                else
                {
                    aExportState.mQuickPDF.AddLineToPath(aPoint.X, -aPoint.Y);
                }
            }
        }

        /// <summary>
        /// Layer names take the form 'group - description' when the overlay has a group, and are
        /// just the description otherwise.
        /// </summary>
        private static string GetLayerNameGroup(GeographicOverlay aLayer)
        {
            string aLayerName = aLayer.GetDescription();
            if (!string.IsNullOrEmpty(aLayer.GetGroupName()))
            {
                aLayerName = aLayer.GetGroupName() + " - " + aLayerName;
            }

            return aLayerName;
        }

        /// <summary>
        /// Features whose description contains Unknown or Unclassified are renamed. A feature of
        /// known type uses its classification name. An unknown-type feature gets its parent layer's
        /// name appended in brackets, which keeps such features from different overlays in separate
        /// PDF layers.
        /// </summary>
        private static string GetFeatureLayerName(Feature aFeature)
        {
            string aLayerName = aFeature.GetDescription();

            if (aLayerName.IndexOf("Unknown") != -1 ||
                aLayerName.IndexOf("Unclassified") != -1)
            {
                if (!aFeature.IsUnknownType())
                {
                    aLayerName = aFeature.GetClassificationName();
                }
                else
                {
                    aLayerName += " [" + GetLayerNameGroup(aFeature.GetParent()) + "]";
                }
            }

            return aLayerName;
        }

        /// <summary>
        /// Creates an optional content group and a content stream for it, records both mappings,
        /// and makes the new stream current and tied to the group. A name created twice maps to the
        /// newer stream.
        /// </summary>
        private static void CreatePDFLayer(ExportState aExportState, string aName)
        {
            int aOptionalContentGroup = aExportState.mQuickPDF.NewOptionalContentGroup(aName);
            exc.Assert(aOptionalContentGroup != 0);
            int aLayerID = aExportState.mQuickPDF.NewContentStream();
            exc.Assert(aLayerID != 0);

            aExportState.mLayerNameMap[aName] = aLayerID;
            aExportState.mLayerOptGroupMap[aLayerID] = aOptionalContentGroup;
            aExportState.mCurLayerID = aLayerID;
            aExportState.mQuickPDF.SelectContentStream(aLayerID);
            aExportState.mQuickPDF.SetContentStreamOptional(aOptionalContentGroup);
        }

        /// <summary>
        /// Switches drawing to the named layer, creating it on first use. Empty names share the
        /// Unnamed Layer. &lt;BaseLayer&gt; selects content stream 1, which has no optional content
        /// group. The library is called only when the layer actually changes.
        /// </summary>
        private static void SelectLayer(ExportState aExportState, string aName)
        {
            if (string.IsNullOrEmpty(aName))
            {
                aName = "Unnamed Layer";
            }


            if (aName == "<BaseLayer>") // bypass name map and select content stream 1
            {
                aExportState.mCurLayerID = 1;
                aExportState.mQuickPDF.SelectContentStream(1);
                return;
            }

            if (aExportState.mLayerNameMap.ContainsKey(aName))
            {
                int aLayerID = aExportState.mLayerNameMap[aName];
                if (aLayerID != aExportState.mCurLayerID)
                {
                    aExportState.mCurLayerID = aLayerID;
                    aExportState.mQuickPDF.SelectContentStream(aLayerID);
                }

                return;
            }

            // dynamically create optional content groups (the layers in the pdf)

            CreatePDFLayer(aExportState, aName);
        }

        private static void ExportGeoPDFSectionAdobe(ExportState aExportState)
        {
            exc.Assert(false);
        }

        /// <summary>
        /// Writes the LGIDict that maps page points to the global projection. A projection without
        /// a table name is retried as its export projection and then as its base projection. If
        /// none of them has a name, no georeferencing is written.
        /// </summary>
        private static void ExportGeoPDFSection(ExportState aExportState, string aDesc)
        {
            Rectangle2Dd aNeatLine, aImgMapCoords;
            aNeatLine = new Rectangle2Dd();
            aImgMapCoords = new Rectangle2Dd();

            bool aIsNrml = !aImgMapCoords.IsNull() && !aNeatLine.IsNull(); // Use non-stretched registration when cropping is used

            // The projection written is always the application's global projection.
            Projection aInProj = CoordinateTransforms.GlobalProjection;
            exc.Assert(aInProj != null);

            double aUnitConvertFactor = 1.0;
            StringList aWKT = GetGeoPDFProjectionLines(aInProj, ref aUnitConvertFactor);
            if (aWKT.IsEmpty())
            {
                aWKT = GetGeoPDFProjectionLines(aInProj.GetExportProjection(), ref aUnitConvertFactor);
            }

            if (aWKT.IsEmpty())
            {
                Projection aBaseProj = aInProj.GetBaseProjection();
                if (aBaseProj != null)
                {
                    aWKT = GetGeoPDFProjectionLines(aBaseProj, ref aUnitConvertFactor);
                }
            }

            if (aWKT.IsEmpty())
            {
                return;
            }

            StringList aLGIDict = new StringList();
            aLGIDict.Add("<<");

            double aPdfWidth = aExportState.mQuickPDF.PageWidth();
            double aPdfHeight = aExportState.mQuickPDF.PageHeight();

            exc.Assert(aPdfWidth > 0);
            exc.Assert(aPdfHeight > 0);

            Rectangle2Dd aNeatLineMapped = new Rectangle2Dd(0, 0, aPdfWidth, -aPdfHeight);
            // The whole page, mapped back to world coordinates, gives the area the CTM must
            // describe.
            aExportState.mCoordinateMapper.MapToWorld(ref aNeatLineMapped);

            Rectangle2Dd aImgMapCoordsMapped = new Rectangle2Dd(0, 0, aPdfWidth, -aPdfHeight);
            Rectangle2Dd aOrigNeatline = aExportState.mCoordinateMapper.GetViewportBounds();
            if (aIsNrml)
            {
                Rectangle2Dd aWldBnds = new Rectangle2Dd(0, 0, aPdfWidth, -aPdfHeight);
                aExportState.mCoordinateMapper.MapToWorld(ref aWldBnds);

                double aCropWidthScale = aNeatLine.Width() / aImgMapCoords.Width();
                double aCropHeightScale = aNeatLine.Height() / aImgMapCoords.Height();

                aNeatLineMapped.Left = aNeatLine.Left - aCropWidthScale * (aImgMapCoords.Left - aWldBnds.Left);
                aNeatLineMapped.Right = aNeatLine.Right + aCropWidthScale * (aWldBnds.Right - aImgMapCoords.Right);
                aNeatLineMapped.Bottom = aNeatLine.Bottom - aCropHeightScale * (aImgMapCoords.Bottom - aWldBnds.Bottom);
                aNeatLineMapped.Top = aNeatLine.Top + aCropHeightScale * (aWldBnds.Top - aImgMapCoords.Top);

                aOrigNeatline = aImgMapCoords;
                aExportState.mCoordinateMapper.MapToViewport(ref aOrigNeatline);
            }

            // The off-diagonal terms are always 0, so the transform is written as a plain scale
            // and offset. For example, a 612-point page covering 6120 meters gives an x scale of
            // 10 per point, and the offsets are the world left and bottom. All values are
            // multiplied by the unit factor.
            string aCTMLine =
                $"/CTM [ ({aNeatLineMapped.Width() / aPdfWidth * aUnitConvertFactor:0.000000000000}) (0.0) (0.0) ({aNeatLineMapped.Height() / aPdfHeight * aUnitConvertFactor:0.000000000000}) ({aNeatLineMapped.Left * aUnitConvertFactor:0.000000000000}) ({aNeatLineMapped.Bottom * aUnitConvertFactor:0.000000000000}) ]";
            aLGIDict.Add(aCTMLine);

            // desc

            // escape invalid characters

            aDesc = aDesc.Replace("(", " ");
            aDesc = aDesc.Replace(")", " ");
            aDesc = aDesc.Replace("/", " ");
            aDesc = aDesc.Replace("\\", " ");

            // Removing '/' matters because the importer splits dictionary text on '/', so a slash
            // in the description would start a new field.
            string aDescLine = $"/Description ({aDesc})";
            aLGIDict.Add(aDescLine);

            // projection

            aLGIDict.AddRange(aWKT);

            // registration

            string aRegistrationLine =
                $"/Registration [ [ ({aImgMapCoordsMapped.Left * aUnitConvertFactor:0.000000000000}) ({(0.0 == aImgMapCoordsMapped.Bottom ? 0.0 : -aImgMapCoordsMapped.Bottom) * aUnitConvertFactor:0.000000000000}) ({aNeatLineMapped.Left * aUnitConvertFactor:0.000000000000}) ({aNeatLineMapped.Bottom * aUnitConvertFactor:0.000000000000}) ] [ ({aImgMapCoordsMapped.Right * aUnitConvertFactor:0.000000000000}) ({-aImgMapCoordsMapped.Top * aUnitConvertFactor:0.000000000000}) ({aNeatLineMapped.Right * aUnitConvertFactor:0.000000000000}) ({aNeatLineMapped.Top * aUnitConvertFactor:0.000000000000}) ] ]";
            // Registration pairs two corners of the page rectangle with the matching corners of
            // the world area, each scaled by the unit factor.
            aLGIDict.Add(aRegistrationLine);

            string aNatLineLine =
                $"/Neatline [ ({aOrigNeatline.Left:0.000000000000}) ({-aOrigNeatline.Top:0.000000000000}) ({aOrigNeatline.Right:0.000000000000}) ({-aOrigNeatline.Top:0.000000000000}) ({aOrigNeatline.Right:0.000000000000}) ({-aOrigNeatline.Bottom:0.000000000000}) ({aOrigNeatline.Left:0.000000000000}) ({-aOrigNeatline.Bottom:0.000000000000}) ]";
            // The neatline lists the four corners of the viewport bounds, with y negated into page
            // coordinates.
            aLGIDict.Add(aNatLineLine);

            // header type

            aLGIDict.Add("/Type /LGIDict");
            aLGIDict.Add("/Version (2.1)");

            // The lines are joined with newlines, which the importer turns back into spaces while
            // parsing.
            string aLGI = aLGIDict.GetSingleString("\n");

            // A zero result from AddLGIDictToPage is only reported to the user, and the export
            // continues.
            if (aExportState.mQuickPDF.AddLGIDictToPage(aLGI) == 0)
            {
                Map.Instance.ShowMessageDlg(Localization.GetString("core_title_error"),
                    Localization.GetString("core_error_adding_geopdf_info"));
            }
        }

        /// <summary>
        /// Produces the Projection and Display blocks for an LGIDict, or an empty list when the
        /// projection system has no name in mProjNameTable. aUnitConvertFactor becomes the factor
        /// from the projection's unit to meters, or to degrees when there is no meter factor. The
        /// datum name falls back first to the parent datum's name. After that it falls back to a
        /// plain name with brackets, parentheses and slashes replaced by underscores.
        /// </summary>
        private static StringList GetGeoPDFProjectionLines(Projection aProj, ref double aUnitConvertFactor)
        {
            StringList aProjLines = new StringList();

            aUnitConvertFactor = 1;
            string aProjTypeName = "";
            if (!PRJFile.GetTableString((ushort)aProj.GetProjectionSystem(), ref aProjTypeName, mProjNameTable))
            {
                return aProjLines;
            }

            aUnitConvertFactor = ProjectionUtils.GetUnitConversionFactor(aProj.GetUnit(), Unit.METERS);
            if (aUnitConvertFactor == 0)
            {
                aUnitConvertFactor = ProjectionUtils.GetUnitConversionFactor(aProj.GetUnit(), Unit.ARC_DEGREES);
            }

            exc.Assert(aUnitConvertFactor != 0);

            string aUnitName = "";
            PRJFile.GetTableString((ushort) aProj.GetUnit(), ref aUnitName, mUnitNameTable);
            string aDatumName = PRJFile.GetDatumName(aProj.GetDatum(), true);
            if (string.IsNullOrEmpty(aDatumName))
            {
                aDatumName = PRJFile.GetDatumName(DatumConvertor.GetParentDatum(aProj.GetDatum(), false), true);
                if (string.IsNullOrEmpty(aDatumName))
                {
                    aDatumName = PRJFile.GetDatumName(aProj.GetDatum(), false);
                    aDatumName = aDatumName.Replace("(", "_");
                    aDatumName = aDatumName.Replace(")", "_");
                    aDatumName = aDatumName.Replace("[", "_");
                    aDatumName = aDatumName.Replace("]", "_");
                    aDatumName = aDatumName.Replace("/", "_");
                    aDatumName = aDatumName.Replace("\\", "_");
                }
            }

            aProjLines.Add("/Projection <<");
            aProjLines.Add("/ProjectionType (" + aProjTypeName + ")");
            aProjLines.Add("/Datum (" + aDatumName + ")");

            Projection.ProjAttrList aAttrList = new Projection.ProjAttrList();
            Projection.GetValidAttributes(aProj.GetProjectionSystem(), aAttrList, true);
            for (int attrIdx = 0; attrIdx < aAttrList.Count; attrIdx++)
            {
                double aVal1 = 0;
                // Attributes the projection holds no value for are left out.
                if (aProj.GetAttributeValue(aAttrList[attrIdx], ref aVal1))
                {
                    string aAttrName = "";
                    if (PRJFile.GetTableString((ushort) aAttrList[attrIdx], ref aAttrName, mAttrNameTable))
                    {
                        string aAttrLine = "";
                        if (aAttrList[attrIdx] == ProjAttr.ZONE)
                        {
                            // The zone is written as a whole number without its sign. For UTM, a
                            // Hemisphere line is added just before it: (S) for negative zones and
                            // (N) otherwise. For example, -33 gives Hemisphere (S) followed by
                            // zone 33.
                            aAttrLine = string.Format("/{0} ({1})", aAttrName, (int) Math.Abs(aVal1));
                            if (aProj.GetProjectionSystem() == ProjSys.UTM)
                            {
                                if (aVal1 < 0)
                                {
                                    aProjLines.Add("/Hemisphere (S)");
                                }
                                else
                                {
                                    aProjLines.Add("/Hemisphere (N)");
                                }
                            }
                        }
                        else
                        {
                            // Other attributes are written through StringUtils.FormatNumber inside
                            // parentheses.
                            aAttrLine = string.Format("/{0} ({1})", aAttrName,
                                StringUtils.FormatNumber(aVal1, true, false, -1, 0));
                        }

                        aProjLines.Add(aAttrLine);
                    }
                }
            }

            aProjLines.Add("/Type /Projection");
            aProjLines.Add(">>");
            // The Display block always declares a geodetic system on the same datum. The importer
            // skips Display fields when it collects projection attributes.
            aProjLines.Add("/Display <<");
            aProjLines.Add("/Type /Projection");
            aProjLines.Add("/ProjectionType (GEODETIC)");
            aProjLines.Add("/Datum (" + aDatumName + ")");
            aProjLines.Add(">>");

            return aProjLines;
        }

        /// <summary>
        /// Maps ProjectionType codes to projection systems and is used in both directions.
        /// DecodeGeoPDFProjection reads names into values, and GetGeoPDFProjectionLines writes
        /// values back out as names. Some systems have more than one code, and GEODETIC appears
        /// twice with different systems.
        /// </summary>
        private static PRJFile.StringVal[] mProjNameTable =
        {
            new PRJFile.StringVal("AC", (ushort) ProjSys.ALBERS_EQUAL_AREA_CONIC),
            new PRJFile.StringVal("AL", (ushort) ProjSys.AZIMUTHAL),
            new PRJFile.StringVal("BF", (ushort) ProjSys.BIPOLAR_OBLIQUE_CONFORMAL_CONIC),
            new PRJFile.StringVal("CS", (ushort) ProjSys.CASSINI),
            new PRJFile.StringVal("EF", unchecked((ushort) ProjSys.EASTING_FALSE_AFRICAN)),
            new PRJFile.StringVal("CP", (ushort) ProjSys.EQUIRECTANGULAR),
            new PRJFile.StringVal("GEODETIC", (ushort) ProjSys.GEOGRAPHIC),
            new PRJFile.StringVal("GEOGRAPHIC", (ushort) ProjSys.GEOGRAPHIC),
            new PRJFile.StringVal("GEODETIC", (ushort) ProjSys.GEODETIC),
            new PRJFile.StringVal("GN", (ushort) ProjSys.GNOMONIC),
            new PRJFile.StringVal("OC", (ushort) ProjSys.KROVAK),
            new PRJFile.StringVal("LI", (ushort) ProjSys.LAMBERT_70),
            new PRJFile.StringVal("LE", (ushort) ProjSys.LAMBERT_CONFORMAL_CONIC),
            new PRJFile.StringVal("L2", (ushort) ProjSys.LAMBERT_CONFORMAL_CONIC),
            new PRJFile.StringVal("MC", (ushort) ProjSys.MOLLWEIDE),
            new PRJFile.StringVal("MH", (ushort) ProjSys.MERCATOR),
            new PRJFile.StringVal("MP", (ushort) ProjSys.MODIFIED_POLYCONIC),
            new PRJFile.StringVal("NT", (ushort) ProjSys.NEW_ZEALAND_MAP_GRID),
            new PRJFile.StringVal("OD", (ushort) ProjSys.ORTHOGRAPHIC_MODIFIED),
            new PRJFile.StringVal("PH", (ushort) ProjSys.POLAR_SEREOGRAPHIC),
            new PRJFile.StringVal("PG", (ushort) ProjSys.POLYCONIC),
            new PRJFile.StringVal("SA", (ushort) ProjSys.SINUSOIDAL),
            new PRJFile.StringVal("SPCS", (ushort) ProjSys.STATE_PLANE),
            new PRJFile.StringVal("SD", (ushort) ProjSys.STEREOGRAPHIC),
            new PRJFile.StringVal("TC", (ushort) ProjSys.TRANSVERSE_MERCATOR),
            new PRJFile.StringVal("UT", (ushort) ProjSys.UTM),
            new PRJFile.StringVal("VA", (ushort) ProjSys.VANDERGRINTEN),
        };

        /// <summary>
        /// Maps LGIDict attribute names to projection attributes in both directions. Several
        /// attributes share a name, such as OriginLatitude, ScaleFactor and Orientation.
        /// </summary>
        private static PRJFile.StringVal[] mAttrNameTable =
        {
            new PRJFile.StringVal("OriginLongitude", (ushort) ProjAttr.CENTRAL_MERIDIAN),
            new PRJFile.StringVal("OriginLatitude", (ushort) ProjAttr.CENTRAL_PARALLEL),
            new PRJFile.StringVal("OriginLatitude", (ushort) ProjAttr.CENTRAL_PARALLEL_2),
            new PRJFile.StringVal("CentralMeridian", (ushort) ProjAttr.CENTRAL_MERIDIAN),
            new PRJFile.StringVal("ScaleFactor", (ushort) ProjAttr.CENTRAL_PARALLEL_SCALE),
            new PRJFile.StringVal("FalseEasting", (ushort) ProjAttr.FALSE_EASTING),
            new PRJFile.StringVal("FalseNorthing", (ushort) ProjAttr.FALSE_NORTHING),
            new PRJFile.StringVal("StandardParallelOne", (ushort) ProjAttr.PARMETERS_STANDARD_1),
            new PRJFile.StringVal("StandardParallelTwo", (ushort) ProjAttr.PARMETERS_STANDARD_2),
            new PRJFile.StringVal("StandardParallel", (ushort) ProjAttr.STANDARD_PARALLEL),
            new PRJFile.StringVal("Zone", (ushort) ProjAttr.ZONE),
            new PRJFile.StringVal("LatitudeTrueScale", (ushort) ProjAttr.Y0),
            new PRJFile.StringVal("ScaleFactor", (ushort) ProjAttr.ELLIPSOID_SCALE),
            new PRJFile.StringVal("LongitudeDownFromPole", (ushort) ProjAttr.LONGITUDE_DOWN_FROM_POLE),
            new PRJFile.StringVal("Latitude1", (ushort) ProjAttr.PARALLEL_1),
            new PRJFile.StringVal("Latitude2", (ushort) ProjAttr.PARALLEL_2),
            new PRJFile.StringVal("Longitude1", (ushort) ProjAttr.MERIDIAN_1),
            new PRJFile.StringVal("Longitude2", (ushort) ProjAttr.MERIDIAN_2),
            new PRJFile.StringVal("Orientation", (ushort) ProjAttr.AZIMUTH_ANGLE),
            new PRJFile.StringVal("Orientation", (ushort) ProjAttr.ROTATION_ANGLE),
        };

        /// <summary>
        /// Unit names for false easting and northing. Any other name goes to PRJFile's name lookup
        /// and then falls back to meters.
        /// </summary>
        private static PRJFile.StringVal[] mUnitNameTable =
        {
            new PRJFile.StringVal("USSF", (ushort) Unit.FEET),
            new PRJFile.StringVal("M", (ushort) Unit.METERS),
        };

        /// <summary>
        /// Named sizes in inches, checked before the library's own named sizes. Names must match
        /// exactly, including case.
        /// </summary>
        private static PaperSize[] mCustomPaperSizes =
        {
            new PaperSize("Arch A", 9.0, 12.0),
            new PaperSize("Arch B", 12.0, 18.0),
            new PaperSize("Arch C", 18.0, 24.0),
            new PaperSize("Arch D", 24.0, 36.0),
            new PaperSize("Arch E", 36.0, 48.0),
            new PaperSize("Arch E1", 30.0, 42.0),
            new PaperSize("Arch E2", 26.0, 38.0),
            new PaperSize("Arch E3", 27.0, 39.0),

            new PaperSize("ANSI A", 8.5, 11),
            new PaperSize("ANSI B", 11.0, 17),
            new PaperSize("ANSI C", 17.0, 22),
            new PaperSize("ANSI D", 22.0, 34),
            new PaperSize("ANSI E", 34.0, 44),

            new PaperSize("Poster", 24.0, 36.0),
        };

        /// <summary>
        /// Row indices into the GetPageBoxes table; row 0 holds box type 1 and row 1 holds box type
        /// 2.
        /// </summary>
        private const int MediaBox = 0;
        private const int CropBox = 1;
        /// <summary>
        /// Column indices, equal to the dimension argument passed to GetPageBox.
        /// </summary>
        private const int BoxLeft = 0;
        private const int BoxTop = 1;
        private const int BoxWidth = 2;
        private const int BoxHeight = 3;
        private const int BoxRight = 4;
        private const int BoxBottom = 5;

        /// <summary>
        /// Inclusive bounds used by IsValidRenderDPI.
        /// </summary>
        private const int MinValidRenderDPI = 8;
        private const int MaxValidRenderDPI = 9600;

        /// <summary>
        /// PDF page units of 72 points per inch, used in every conversion between page points and
        /// pixels.
        /// </summary>
        private const double ExportPdfDPI = 72d;

        /// <summary>
        /// Null whenever no document is open; most instance methods assert that it is set.
        /// </summary>
        private QuickPDF mQuickPDF;
        private string mFilename;
        /// <summary>
        /// The layer tree built by Open. Load's sync changes its flags, and Close clears it.
        /// </summary>
        private ContentGroupInfoList mContentGroupInfoList;
        /// <summary>
        /// Overlays from Load accumulate here across calls until Close clears them.
        /// </summary>
        private OverlayList mOverlayList;
        /// <summary>
        /// Set only while Load runs, and used by CreateOverlay for progress and cancellation.
        /// </summary>
        private IProgressReporter mProgressReporter;

        /// <summary>
        /// One entry of GetPageInfoList: a 1-based page number and whether geo information was
        /// detected on that page.
        /// </summary>
        public class PageInfo
        {
            public int mPageNumber;
            public bool mHasGeoInfo;

            public PageInfo(
                int aPageNumber,
                bool aHasGeoInfo)
            {
                mPageNumber = aPageNumber;
                mHasGeoInfo = aHasGeoInfo;
            }
        }

        public class PageInfoList : ListEx<PageInfo>
        {
            public PageInfoList()
            {
            }

            public PageInfoList(int aCapacity)
                : base(aCapacity)
            {
            }
        }

        /// <summary>
        /// One node of the PDF layer tree. SetEnabled and the constructor keep two rules. An
        /// enabled node has an enabled parent, and a parent is switched off when a child goes off
        /// and the parent has no enabled descendant left. mItemID and mOrderID are the group IDs
        /// read from the PDF and stay zero in copies.
        /// </summary>
        public class ContentGroupInfo
        {
            public ContentGroupInfo(
                string aName,
                bool aEnabled,
                ContentGroupInfo aParent)
            {
                mName = aName;
                mEnabled = aEnabled;

                mItemID = 0;
                mOrderID = 0;
                mParent = aParent;
                mSubGroupList = new ContentGroupInfoList();

                UpdateParentEnabled();
            }

            /// <summary>
            /// Sets this node's flag and can push it down to all descendants and up through the
            /// ancestors. Descendants are updated with aUpdateParent false, so a change made
            /// downward does not travel back up.
            /// </summary>
            public void SetEnabled(
                bool aEnabled,
                bool aUpdateChildren,
                bool aUpdateParent)
            {
                mEnabled = aEnabled;

                if (aUpdateChildren)
                {
                    UpdateChildrenEnabled();
                }

                if (aUpdateParent)
                {
                    UpdateParentEnabled();
                }
            }

            private void UpdateChildrenEnabled()
            {
                foreach (ContentGroupInfo aGroupInfo in mSubGroupList)
                {
                    aGroupInfo.SetEnabled(mEnabled, true, false);
                }
            }

            /// <summary>
            /// Enabling a node enables every disabled ancestor. Disabling a node disables its
            /// parent only when no descendant of that parent is still enabled, and the same test
            /// continues upward from there.
            /// </summary>
            private void UpdateParentEnabled()
            {
                if (mParent != null)
                {
                    if (mEnabled)
                    {
                        if (!mParent.mEnabled)
                        {
                            mParent.SetEnabled(true, false, true);
                        }
                    }
                    else
                    {
                        if (mParent.mEnabled && !mParent.HasEnabledChild())
                        {
                            mParent.SetEnabled(false, false, true);
                        }
                    }
                }
            }

            /// <summary>
            /// Searches all descendants, not only the direct children.
            /// </summary>
            private bool HasEnabledChild()
            {
                foreach (ContentGroupInfo aGroupInfo in mSubGroupList)
                {
                    if (aGroupInfo.mEnabled)
                    {
                        return true;
                    }

                    if (aGroupInfo.HasEnabledChild())
                    {
                        return true;
                    }
                }

                return false;
            }

            public string mName;
            public bool mEnabled;

            public int mItemID;
            public int mOrderID;

            public ContentGroupInfo mParent;
            public ContentGroupInfoList mSubGroupList;
        };

        public class ContentGroupInfoList : ListEx<ContentGroupInfo>
        {
            public ContentGroupInfoList()
            {
            }

            public ContentGroupInfoList(int aCapacity)
                : base(aCapacity)
            {
            }
        }

        /// <summary>
        /// Georeferencing for one page as rendered: the render DPI and pixel size, the page size in
        /// points, the rotation and the page boxes. It also holds either a rectifier or the six
        /// tie-point values and three pixel-scale values taken from the chosen header.
        /// </summary>
        public class PageGeoInfo
        {
            public PageGeoInfo()
            {
                mRenderDPI = 0;
                mRenderedWidth = 0;
                mRenderedHeight = 0;
                mOriginalWidth = 0;
                mOriginalHeight = 0;
                mRotation = 0;
                mProjection = null;
                mImageRectifier = null;
                mBoxCrop = new Rectangle2Dd();
                mBoxMedia = new Rectangle2Dd();
                mModelTiePoints = new double[6];
                mPixelScale = new double[3];
            }

            public int mRenderDPI;
            public int mRenderedWidth;
            public int mRenderedHeight;
            public int mOriginalWidth;
            public int mOriginalHeight;
            public int mRotation;
            public Projection mProjection;
            public ImageRectifier mImageRectifier;
            public Rectangle2Dd mBoxCrop;
            public Rectangle2Dd mBoxMedia;
            public double[] mModelTiePoints;
            public double[] mPixelScale;
        }

        /// <summary>
        /// One georeferencing candidate, from an LGIDict or a viewport. CompareTo orders the best
        /// candidates first: those with a projection before those without, non-geographic before
        /// geographic, those with a neatline before those without, and a larger x pixel scale
        /// first.
        /// </summary>
        private class HeaderInfo : IComparable<HeaderInfo>
        {
            public HeaderInfo()
            {
                mGeoPDFStr = "";
                mImageRectifier = null;
                mModelTiePoints = new double[6];
                mPixelScale = new double[3];
                mNeatLine = new PolyPoint();
                mProjection = null;
                mIdx = -1;
                mDesc = "";
                mRawScale = new Point2Dd();
                mRawOffset = new Point2Dd();
                mRawParams = new double[6];
                mIsAdobe = false;
            }

            /// <summary>
            /// Deep copy, so SortGeoPDFInfoList can rank and filter copies while the original list
            /// stays intact. The projection is cloned and the rectifier is copied.
            /// </summary>
            public HeaderInfo(HeaderInfo aOther)
            {
                mGeoPDFStr = aOther.mGeoPDFStr;
                mImageRectifier = aOther.mImageRectifier == null ? null : new ImageRectifier(aOther.mImageRectifier);
                mModelTiePoints = new double[6];
                aOther.mModelTiePoints.CopyTo(mModelTiePoints, 0);
                mPixelScale = new double[3];
                aOther.mPixelScale.CopyTo(mPixelScale, 0);
                mNeatLine = new PolyPoint(aOther.mNeatLine);
                mProjection = aOther.mProjection == null ? null : aOther.mProjection.Clone();
                mIdx = aOther.mIdx;
                mDesc = aOther.mDesc;
                mRawScale = new Point2Dd(aOther.mRawScale);
                mRawOffset = new Point2Dd(aOther.mRawOffset);
                mRawParams = new double[6];
                aOther.mRawParams.CopyTo(mRawParams, 0);
                mIsAdobe = aOther.mIsAdobe;
            }

            public int CompareTo(HeaderInfo aOther)
            {
                if (mProjection != null && aOther.mProjection == null)
                {
                    return -1;
                }

                if (mProjection == null && aOther.mProjection != null)
                {
                    return 1;
                }

                // Once this header has a projection, the checks above guarantee that aOther has
                // one too, so calling IsGeographic on aOther is valid.
                if (mProjection != null)
                {
                    if (mProjection.IsGeographic() && !aOther.mProjection.IsGeographic())
                    {
                        return 1;
                    }

                    if (!mProjection.IsGeographic() && aOther.mProjection.IsGeographic())
                    {
                        return -1;
                    }
                }

                if (!mNeatLine.IsEmpty() && aOther.mNeatLine.IsEmpty())
                {
                    return -1;
                }

                if (mNeatLine.IsEmpty() && !aOther.mNeatLine.IsEmpty())
                {
                    return 1;
                }

                if (mPixelScale[0] > aOther.mPixelScale[0])
                {
                    return -1;
                }

                if (mPixelScale[0] < aOther.mPixelScale[0])
                {
                    return 1;
                }

                return 0;
            }

            public string mGeoPDFStr;
            public ImageRectifier mImageRectifier;
            public double[] mModelTiePoints;
            public double[] mPixelScale;
            public PolyPoint mNeatLine;
            public Projection mProjection;
            public int mIdx;
            public string mDesc;

            public Point2Dd mRawScale;
            public Point2Dd mRawOffset;
            public double[] mRawParams;
            public bool mIsAdobe;
        };

        private class HeaderInfoList : ListEx<HeaderInfo>
        {
            public HeaderInfoList()
            {
            }

            public HeaderInfoList(int aCapacity)
                : base(aCapacity)
            {
            }

            /// <summary>
            /// Fills the list with deep copies of the other list's headers.
            /// </summary>
            public HeaderInfoList(HeaderInfoList aOther)
            {
                foreach (HeaderInfo headerInfo in aOther)
                {
                    this.Add(new HeaderInfo(headerInfo));
                }
            }
        }

        /// <summary>
        /// Cache key for symbol images: the symbol with its scale zeroed, plus the second value
        /// passed by ExportPoint. Tuple's own equality and hashing make equal keys share one
        /// dictionary entry.
        /// </summary>
        public class SymbolData : Tuple<PointSymbolType, uint>
        {
            public SymbolData()
                : base(PointSymbolType.MinPointSymbol, 0)
            {
            }

            public SymbolData(PointSymbolType aSymbol, uint aImageID)
                : base(aSymbol, aImageID)
            {
            }

            /// <summary>
            /// Typed equality that compares both items, where a null argument is never equal.
            /// </summary>
            public bool Equals(SymbolData aData)
            {
                if (aData == null)
                {
                    return false;
                }

                if (Item1.Equals(aData.Item1))
                {
                    if (Item2.Equals(aData.Item2))
                    {
                        return true;
                    }
                }

                return false;
            }
        }


        /// <summary>
        /// Maps a layer name to its content stream ID.
        /// </summary>
        private class LayerNameMap : Dictionary<string, int>
        {
            public LayerNameMap() : base()
            {
            }
        }

        /// <summary>
        /// Maps a content stream ID to its optional content group ID.
        /// </summary>
        private class LayerToOptGroupMap : Dictionary<int, int>
        {
            public LayerToOptGroupMap() : base()
            {
            }
        }

        private class SymbolImageMap : Dictionary<SymbolData, int>
        {
            public SymbolImageMap() : base()
            {
            }
        }

        /// <summary>
        /// Holds everything one export needs as it passes through the static methods. That includes
        /// the library instance, target file, overlays, options, world bounds and current layer. It
        /// also holds the layer maps, the symbol image cache, the world-to-page coordinate mapper,
        /// and the temporary files to delete.
        /// </summary>
        private class ExportState
        {
            public ExportState(
                QuickPDF aQuickPDF,
                string aFilename,
                OverlayList aOverlayList,
                GeoPDFExportOptions aOptions,
                Rectangle2Dd aBounds)
            {
                mQuickPDF = aQuickPDF;
                mFilename = aFilename;
                mOverlayList = aOverlayList;
                mOptions = aOptions;
                mBounds = aBounds;
                mCurLayerID = 0;
                mLayerNameMap = new LayerNameMap();
                mLayerOptGroupMap = new LayerToOptGroupMap();
                mSymbolImageMap = new SymbolImageMap();
                mCoordinateMapper = new CoordinateMapper();

                mTempFileList = new StringList();
            }

            /// <summary>
            /// Throws when the current layer has no group, as with content stream 1 selected
            /// through &lt;BaseLayer&gt;. Callers must select a named layer first.
            /// </summary>
            public int GetOptGroupID()
            {
                return mLayerOptGroupMap[mCurLayerID];
            }

            /// <summary>
            /// Deletes every recorded file and empties the list, so a second call does nothing.
            /// </summary>
            public void DeleteTempFiles()
            {
                foreach (string aTempFilepath in mTempFileList)
                {
                    FileSysUtils.DeleteFile(aTempFilepath);
                }

                mTempFileList.Clear();
            }

            public QuickPDF mQuickPDF;
            public string mFilename;
            public OverlayList mOverlayList;
            public GeoPDFExportOptions mOptions;
            public Rectangle2Dd mBounds;
            public int mCurLayerID;
            public LayerNameMap mLayerNameMap;
            public LayerToOptGroupMap mLayerOptGroupMap;
            public SymbolImageMap mSymbolImageMap;
            public CoordinateMapper mCoordinateMapper;
            public StringList mTempFileList;
        }

        /// <summary>
        /// A named paper size in inches, converted to points with ExportPdfDPI.
        /// </summary>
        private struct PaperSize
        {
            public PaperSize(string aName, double aWidthInches, double aHeightInches)
            {
                mName = aName;
                mWidthInches = aWidthInches;
                mHeightInches = aHeightInches;
            }

            public string mName;
            public double mWidthInches;
            public double mHeightInches;
        }
    }
}

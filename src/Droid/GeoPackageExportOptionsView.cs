/*
 * Shows a popup where the user sets GeoPackage export options, then hands the result back through
 * the completion callback inherited from ExportOptionsView. A nested list adapter owns several
 * things: the options object, the raster and vector overlays found for export, the zoom levels
 * those rasters allow, and the rows shown in the list. Row clicks arrive at the view. The view
 * either flips a check setting or opens a text, numeric or menu dialog, and that dialog's callback
 * writes the chosen value back through the adapter. Each adapter setter refreshes the list only
 * when the value really changes. OK validates the options before passing them on and closing,
 * while Cancel passes null and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using WelvaZo.Core;

namespace WelvaZo.Droid
{
    /// <summary>
    /// Popup for the GeoPackage format. The adapter holds every editable value; the view only reads
    /// and writes them through the adapter, and answers the caller when OK or Cancel is pressed.
    /// </summary>
    public class GeoPackageExportOptionsView : ExportOptionsView
    {
        //---------------------------------------------------------------------------
        public GeoPackageExportOptionsView(Completed aCompleted)
            : base(aCompleted)
        {
            // The inflater comes from the main activity's system service. The assert stops here if
            // none is returned, before any layout is inflated.
            LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(null != inflater);

            // Inflated with no parent, so the popup's ContentView is the root view of the layout
            // resource itself.
            View contentView = inflater.Inflate(Resource.Layout.geopackage_export_options_layout, null);
            ContentView = contentView;

            // Wrap-content sizing lets the popup take the measured size of its layout rather than
            // a fixed size.
            Width = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent;
            // Focusable lets the popup receive touch and key focus while it is shown, so its list
            // and buttons can be used.
            Focusable = true;
            SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            RelativeLayout layout = ContentView.FindViewById<RelativeLayout>(Resource.Id.geopackage_export_options_layout);
            layout.SetBackgroundColor(AppPalette.ViewBackground);

            View line2 = ContentView.FindViewById<View>(Resource.Id.geopackage_export_options_line2);
            line2.SetBackgroundColor(AppPalette.ToolBarBackground);

            TextView titleText = ContentView.FindViewById<TextView>(Resource.Id.geopackage_export_options_title);
            titleText.SetBackgroundColor(AppPalette.ToolBarBackground);
            titleText.SetTextColor(AppPalette.ToolBarTextColor);
            titleText.Text = Localization.GetString("geopackage_export_options");

            // These are locals despite the m prefix. Each button is only needed here to attach its
            // click handler, so no field keeps it.
            Button mOKButton = ContentView.FindViewById<Button>(Resource.Id.geopackage_export_options_OK);
            mOKButton.SetBackgroundColor(AppPalette.ButtonBackground);
            mOKButton.SetTextColor(AppPalette.ToolBarTextColor);
            mOKButton.Click += new EventHandler(OnOK);

            Button mCancelButton = ContentView.FindViewById<Button>(Resource.Id.geopackage_export_options_cancel);
            mCancelButton.SetBackgroundColor(AppPalette.ButtonBackground);
            mCancelButton.SetTextColor(AppPalette.ToolBarTextColor);
            mCancelButton.Click += new EventHandler(OnCancel);

            // The list view shows every setting row; its divider colour and height come from the
            // shared palette.
            ListView listView = ContentView.FindViewById<ListView>(Resource.Id.geopackage_export_options_listview);
            listView.Divider = new ColorDrawable(AppPalette.ViewListDivider);
            listView.DividerHeight = AppPalette.ListViewDividerHeight;

            // The adapter already holds the overlays and the row list when it is attached, because
            // its constructor calls LoadData. The list therefore has rows on its first layout.
            mSourceAdapter = new SourceAdapter();
            listView.Adapter = mSourceAdapter;
            // Item clicks go to OnSettingClicked. That method looks up the clicked row in the
            // adapter by its position.
            listView.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(OnSettingClicked);

            // Reports that this view was opened, under its class name, to the map's usage tracker.
            Map.UsageTracker.ReportPageView("GeoPackageExportOptionsView");
        }

        //--------------------------------------------------------------------------
        private void OnSettingClicked(object aSender, AdapterView.ItemClickEventArgs aArgs)
        {
            // Dispatch is by the row's RowContent rather than its position. Raster and vector rows
            // exist only when those overlay kinds are present, so positions shift from one export
            // to the next. Header rows have no case and do nothing when clicked.
            switch (mSourceAdapter[aArgs.Position].mRowContent)
            {
                case RowContent.GeneralIncludeHiddenLayers: OnGeneralIncludeHiddenLayers(); break;
                case RowContent.RasterTableName: OnRasterTableName(); break;
                case RowContent.RasterMaxZoomLevel: OnRasterMaxZoomLevel(); break;
                case RowContent.RasterNumZoomLevels: OnRasterNumZoomLevels(); break;
                case RowContent.RasterTileImageFormat: OnRasterTileImageFormat(); break;
                case RowContent.RasterTileImageSize: OnRasterTileImageSize(); break;
                case RowContent.RasterJpgQuality: OnRasterJpgQuality(); break;
                case RowContent.VectorExportAreas: OnVectorExportAreas(); break;
                case RowContent.VectorExportLines: OnVectorExportLines(); break;
                case RowContent.VectorExportPoints: OnVectorExportPoints(); break;
                case RowContent.VectorAreaTableName: OnVectorAreaTableName(); break;
                case RowContent.VectorLineTableName: OnVectorLineTableName(); break;
                case RowContent.VectorPointTableName: OnVectorPointTableName(); break;
                case RowContent.VectorSplitByLayer: OnVectorSplitByLayer(); break;
            }
            return;
        }

        //--------------------------------------------------------------------------
        private void OnGeneralIncludeHiddenLayers()
        {
            // A check row is a plain toggle. The adapter setter for this flag also reloads the
            // overlays and rebuilds all rows, because which layers can be exported depends on it.
            bool include = mSourceAdapter.GetGeneralIncludeHiddenLayers();
            mSourceAdapter.SetGeneralIncludeHiddenLayers(!include);
            return;
        }

        //--------------------------------------------------------------------------
        private void OnRasterTableName()
        {
            // Table name rows share one pattern: show a text dialog holding the current name, and
            // store the edited name only when the dialog is confirmed.
            string title = Localization.GetString("table_name");
            string value = mSourceAdapter.GetRasterTableName();
            // Nothing changes here. The new name arrives later in OnSelectRasterTableNameComplete,
            // and the popup stays open meanwhile.
            TextInputDialog dialog = new TextInputDialog(title, value, OnSelectRasterTableNameComplete);
            dialog.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
            return;
        }

        //--------------------------------------------------------------------------
        private void OnSelectRasterTableNameComplete(TextInputDialog.ReturnCode aCode, string aValue)
        {
            // Any code other than OK leaves the stored name untouched.
            if (aCode == TextInputDialog.ReturnCode.OK)
            {
                mSourceAdapter.SetRasterTableName(aValue);
            }
            return;
        }

        //--------------------------------------------------------------------------
        private void OnRasterMaxZoomLevel()
        {
            // The zoom levels are those the adapter last computed for the raster overlays and the
            // current tile size.
            WebFormatExporter.ZoomLevelInfoList zoomLevels = mSourceAdapter.GetRasterZoomLevels();

            GenericMenuView.ItemDataList items = new GenericMenuView.ItemDataList();
            int aCurrLevel = mSourceAdapter.GetRasterMaxZoomLevel();
            // The index stays 0, the first entry, when no entry's level matches the current max
            // level.
            int currIndex = 0;
            for (int i = 0; i < zoomLevels.Count; ++i)
            {
                // The menu item ID is the list index, not the zoom level. The completion callback
                // therefore maps it back through the same list to get the real level.
                items.Add(new GenericMenuView.ItemData(i, zoomLevels[i].mName, true));
                if (zoomLevels[i].mLevel == aCurrLevel)
                {
                    currIndex = i;
                }
            }

            GenericMenuView menu = new GenericMenuView(Localization.GetString("select_max_zoom_level"), items, currIndex, OnSelectRasterMaxZoomLevelComplete);
            // The menu covers the full screen width and the screen height minus the status bar.
            menu.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            menu.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();

            // NoGravity with offset 0,0 puts the menu at the top-left of the window.
            menu.ShowAtLocation(menu.ContentView, GravityFlags.NoGravity, 0, 0);
            return;
        }

        //--------------------------------------------------------------------------
        private void OnSelectRasterMaxZoomLevelComplete(GenericMenuView.ReturnCode aCode, int aItemID)
        {
            if (aCode == GenericMenuView.ReturnCode.OK)
            {
                // aItemID is the list index assigned when the menu was built. Indexing the zoom
                // level list with it yields that entry's actual level number.
                WebFormatExporter.ZoomLevelInfoList zoomLevels = mSourceAdapter.GetRasterZoomLevels();
                // Setting a new max level also caps the number of levels to what the new max
                // allows, inside the adapter.
                mSourceAdapter.SetRasterMaxZoomLevel(zoomLevels[aItemID].mLevel);
            }
            return;
        }

        //--------------------------------------------------------------------------
        private void OnRasterNumZoomLevels()
        {
            // At least one zoom level is always exported. The upper limit is the count of levels
            // from the first available level up to the chosen max.
            const int MIN_NUM = 1;
            int maxNum = mSourceAdapter.GetRasterMaxNumZoomLevels();
            // With a possible count of 1 or less there is nothing to choose, so no dialog opens.
            // For example, a first level of 5 and a max level of 5 give 1 + 5 - 5 = 1.
            if (maxNum <= 1)
            {
                return;
            }
            int currVal = mSourceAdapter.GetRasterNumZoomLevels();
            // The dialog is given the current count and the range 1 to maxNum.
            NumericInputDialog dialog = new NumericInputDialog(Localization.GetString("number_of_zoom_levels"), currVal, MIN_NUM, maxNum, OnSelectRasterNumZoomLevelsComplete);
            dialog.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
            return;
        }

        //--------------------------------------------------------------------------
        private void OnSelectRasterNumZoomLevelsComplete(NumericInputDialog.ReturnCode aCode, double aValue)
        {
            if (aCode == NumericInputDialog.ReturnCode.OK)
            {
                // The numeric dialog returns a double. The cast truncates toward zero, so 3.9 is
                // stored as 3.
                int levels = (int)aValue;
                mSourceAdapter.SetRasterNumZoomLevels(levels);
            }
            return;
        }

        //--------------------------------------------------------------------------
        private static FormatUtils.Format[] mSupportedTileImageFormats = new FormatUtils.Format[] { FormatUtils.Format.JPG, FormatUtils.Format.PNG };
        /// <summary>
        /// Offers the entries of mSupportedTileImageFormats, JPG then PNG, in that order. The menu
        /// item ID is the array index, which the completion callback uses to read the format back.
        /// </summary>
        private void OnRasterTileImageFormat()
        {
            GenericMenuView.ItemDataList items = new GenericMenuView.ItemDataList();
            FormatUtils.Format currFormat = mSourceAdapter.GetRasterTileImageFormat();
            int currIndex = 0;
            for (int i = 0; i < mSupportedTileImageFormats.Length; ++i)
            {
                // Each format is listed by its FormatUtils description rather than its enum name.
                items.Add(new GenericMenuView.ItemData(i, FormatUtils.GetDescription(mSupportedTileImageFormats[i]), true));
                // If the current format is not in the array, the menu opens on JPG, index 0.
                if (mSupportedTileImageFormats[i] == currFormat)
                {
                    currIndex = i;
                }
            }

            GenericMenuView menu = new GenericMenuView(Localization.GetString("select_image_format"), items, currIndex, OnSelectRasterTileImageFormatComplete);
            menu.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            menu.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();

            menu.ShowAtLocation(menu.ContentView, GravityFlags.NoGravity, 0, 0);
            return;
        }

        //--------------------------------------------------------------------------
        private void OnSelectRasterTileImageFormatComplete(GenericMenuView.ReturnCode aCode, int aItemID)
        {
            if (aCode == GenericMenuView.ReturnCode.OK)
            {
                // aItemID is an index into the same static array, so it maps straight back to a
                // format.
                mSourceAdapter.SetRasterTileImageFormat(mSupportedTileImageFormats[aItemID]);
            }
            return;
        }

        //--------------------------------------------------------------------------
        private static int[] mSupportedTileImageSizes = new int[] { 256, 512, 1024 };
        /// <summary>
        /// Offers the square tile sizes 256, 512 and 1024 from mSupportedTileImageSizes. As with
        /// formats, the menu item ID is the array index.
        /// </summary>
        private void OnRasterTileImageSize()
        {
            GenericMenuView.ItemDataList items = new GenericMenuView.ItemDataList();
            int currSize = mSourceAdapter.GetRasterTileImageSize();
            int currIndex = 0;
            for (int i = 0; i < mSupportedTileImageSizes.Length; ++i)
            {
                // The {0} placeholder appears twice, so 512 is shown as "512x512".
                items.Add(new GenericMenuView.ItemData(i, string.Format("{0}x{0}", mSupportedTileImageSizes[i]), true));
                if (mSupportedTileImageSizes[i] == currSize)
                {
                    // A current size not in the array leaves index 0, which is 256.
                    currIndex = i;
                }
            }

            GenericMenuView menu = new GenericMenuView(Localization.GetString("select_image_size"), items, currIndex, OnSelectRasterTileImageSizeComplete);
            menu.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            menu.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();

            menu.ShowAtLocation(menu.ContentView, GravityFlags.NoGravity, 0, 0);
            return;
        }

        //--------------------------------------------------------------------------
        private void OnSelectRasterTileImageSizeComplete(GenericMenuView.ReturnCode aCode, int aItemID)
        {
            if (aCode == GenericMenuView.ReturnCode.OK)
            {
                // Changing the size makes the adapter recompute the available zoom levels, and
                // with them the max level.
                mSourceAdapter.SetRasterTileImageSize(mSupportedTileImageSizes[aItemID]);
            }
            return;
        }

        //--------------------------------------------------------------------------
        private void OnRasterJpgQuality()
        {
            // JPG quality is edited as a whole number from 1 to 100.
            const int MIN_QUALITY = 1;
            const int MAX_QUALITY = 100;
            int value = mSourceAdapter.GetRasterJpgQuality();
            NumericInputDialog dialog = new NumericInputDialog(Localization.GetString("jpg_quality_range"), value, MIN_QUALITY, MAX_QUALITY, OnRasterJpgQualityComplete);
            dialog.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
            return;
        }

        //--------------------------------------------------------------------------
        private void OnRasterJpgQualityComplete(NumericInputDialog.ReturnCode aCode, double aValue)
        {
            if (aCode == NumericInputDialog.ReturnCode.OK)
            {
                // The value is truncated toward zero, as for the zoom level count.
                int value = (int)aValue;
                mSourceAdapter.SetRasterJpgQuality(value);
            }
            return;
        }

        //--------------------------------------------------------------------------
        private void OnVectorExportAreas()
        {
            // Toggles whether area features are exported. The list repaints the check mark through
            // the adapter's change notice.
            bool export = mSourceAdapter.GetVectorExportAreas();
            mSourceAdapter.SetVectorExportAreas(!export);
            return;
        }

        //--------------------------------------------------------------------------
        private void OnVectorExportLines()
        {
            // Toggles whether line features are exported.
            bool export = mSourceAdapter.GetVectorExportLines();
            mSourceAdapter.SetVectorExportLines(!export);
            return;
        }

        //--------------------------------------------------------------------------
        private void OnVectorExportPoints()
        {
            // Toggles whether point features are exported.
            bool export = mSourceAdapter.GetVectorExportPoints();
            mSourceAdapter.SetVectorExportPoints(!export);
            return;
        }

        //--------------------------------------------------------------------------
        private void OnVectorAreaTableName()
        {
            // Edits the area table name. IsValid requires this name when areas are exported and
            // split by layer is off.
            string title = Localization.GetString("table_name");
            string value = mSourceAdapter.GetVectorAreaTableName();
            TextInputDialog dialog = new TextInputDialog(title, value, OnSelectVectorAreaTableNameComplete);
            dialog.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
            return;
        }

        //--------------------------------------------------------------------------
        private void OnSelectVectorAreaTableNameComplete(TextInputDialog.ReturnCode aCode, string aValue)
        {
            if (aCode == TextInputDialog.ReturnCode.OK)
            {
                mSourceAdapter.SetVectorAreaTableName(aValue);
            }
            return;
        }

        //--------------------------------------------------------------------------
        private void OnVectorLineTableName()
        {
            // Edits the line table name. IsValid checks it under the same conditions as the area
            // name.
            string title = Localization.GetString("table_name");
            string value = mSourceAdapter.GetVectorLineTableName();
            TextInputDialog dialog = new TextInputDialog(title, value, OnSelectVectorLineTableNameComplete);
            dialog.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
            return;
        }

        //--------------------------------------------------------------------------
        private void OnSelectVectorLineTableNameComplete(TextInputDialog.ReturnCode aCode, string aValue)
        {
            if (aCode == TextInputDialog.ReturnCode.OK)
            {
                mSourceAdapter.SetVectorLineTableName(aValue);
            }
            return;
        }

        //--------------------------------------------------------------------------
        private void OnVectorPointTableName()
        {
            // Edits the point table name. IsValid checks it under the same conditions as the area
            // name.
            string title = Localization.GetString("table_name");
            string value = mSourceAdapter.GetVectorPointTableName();
            TextInputDialog dialog = new TextInputDialog(title, value, OnSelectVectorPointTableNameComplete);
            dialog.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
            return;
        }

        //--------------------------------------------------------------------------
        private void OnSelectVectorPointTableNameComplete(TextInputDialog.ReturnCode aCode, string aValue)
        {
            if (aCode == TextInputDialog.ReturnCode.OK)
            {
                mSourceAdapter.SetVectorPointTableName(aValue);
            }
            return;
        }

        //--------------------------------------------------------------------------
        private void OnVectorSplitByLayer()
        {
            // Toggles split by layer. When this flag is on, IsValid does not check any table
            // names.
            bool split = mSourceAdapter.GetVectorSplitByLayer();
            mSourceAdapter.SetVectorSplitByLayer(!split);
            return;
        }

        //--------------------------------------------------------------------------
        private void OnOK(object aSender, EventArgs aArgs)
        {
            // When no callback was supplied, OK does nothing at all and the popup stays open.
            // Cancel, by contrast, closes the popup either way.
            if (null != mCompleted)
            {
                GeoPackageExportOptions options = mSourceAdapter.GetOptions();
                // If validation fails, IsValid has already shown a message. The popup then stays
                // open so the user can correct the values.
                if (IsValid(options))
                {
                    // The caller receives the options before the popup is dismissed.
                    mCompleted(ExportOptionsView.ReturnCode.OK, options);
                    Dismiss();
                }
            }
            return;
        }

        //--------------------------------------------------------------------------
        private void OnCancel(object aSender, EventArgs aArgs)
        {
            if (null != mCompleted)
            {
                // Cancel passes null instead of the options, so callers must not read options on
                // this code.
                mCompleted(ExportOptionsView.ReturnCode.Cancel, null);
            }
            Dismiss();
            return;
        }

        //--------------------------------------------------------------------------
        private bool IsValid(GeoPackageExportOptions aOptions)
        {
            // The zoom level check runs only when raster overlays exist. Only then does the
            // adapter hold a non-empty zoom level list, which GetRasterMaxNumZoomLevels indexes at
            // entry 0.
            if (mSourceAdapter.HasRasterLayers())
            {
                const int MIN_NUM = 1;
                int maxNum = mSourceAdapter.GetRasterMaxNumZoomLevels();
                // For example, a first level of 3 and a max level of 8 allow 1 to 6 levels. A
                // stored count of 7 fails here and shows the range message.
                if (aOptions.Raster.mNumZoomLevels < MIN_NUM || aOptions.Raster.mNumZoomLevels > maxNum)
                {
                    // The format string gets the lower and upper bounds as its two arguments.
                    string msg = string.Format(Localization.GetString("fmt_num_zoom_levels"), MIN_NUM, maxNum);
                    MessageDialog dialog = new MessageDialog(Localization.GetString("zoom_levels"), msg, MessageDialog.Type.OK, false, 0, null);
                    dialog.Show();
                    return false;
                }
            }

            if (mSourceAdapter.HasVectorLayers())
            {
                // With split by layer on, this block is skipped and no table name is checked.
                if (!aOptions.Vector.mSplitByLayer)
                {
                    //---this is kind of convoluted. step 1
                    //---is to find which types are missing tables
                    string missingTypeTableName = "";
                    // The else-if chain reports only the first enabled type without a name, in the
                    // order area, line, point. For example, if areas and points both lack names,
                    // only the area message appears; the point message appears on the next OK.
                    if (aOptions.Vector.mExportAreas && string.IsNullOrEmpty(aOptions.Vector.mAreaTableName))
                    {
                        missingTypeTableName = Localization.GetString("area");
                    }
                    else if (aOptions.Vector.mExportLines && string.IsNullOrEmpty(aOptions.Vector.mLineTableName))
                    {
                        missingTypeTableName = Localization.GetString("line");
                    }
                    else if (aOptions.Vector.mExportPoints && string.IsNullOrEmpty(aOptions.Vector.mPointTableName))
                    {
                        missingTypeTableName = Localization.GetString("point");
                    }

                    // missingTypeTableName is set only when an enabled type lacks a table name,
                    // and that sets off the message.
                    if (!string.IsNullOrEmpty(missingTypeTableName))
                    {
                        string msg = string.Format(Localization.GetString("fmt_specify_feature_table_name"), missingTypeTableName);
                        MessageDialog dialog = new MessageDialog(Localization.GetString("table_name"), msg, MessageDialog.Type.OK, false, 0, null);
                        dialog.Show();
                        return false;
                    }
                }
            }

            // Reaching here means every check that applied has passed.
            return true;
        }

        //===========================================================================
        private enum RowContent
        {
            /// <summary>
            /// Identifies what a row edits. OnSettingClicked, FormatItemValue and GetItemState all
            /// switch on it, so a new value needs a case in each switch that applies to it.
            /// </summary>
            GeneralHeader,
            GeneralIncludeHiddenLayers,

            RasterHeader,
            RasterTableName,
            RasterMaxZoomLevel,
            RasterNumZoomLevels,
            RasterTileImageFormat,
            RasterTileImageSize,
            RasterJpgQuality,

            VectorHeader,
            VectorExportAreas,
            VectorExportLines,
            VectorExportPoints,
            VectorAreaTableName,
            VectorLineTableName,
            VectorPointTableName,
            VectorSplitByLayer
        }

        /// <summary>
        /// Each value is cast to int and reported to Android as a row view type. The values must
        /// therefore run from 0 up to, but not including, NumTypes.
        /// </summary>
        private enum ItemViewType
        {
            Header,
            TextItem,
            CheckItem,
            /// <summary>
            /// NumTypes is the count of real view types, returned by ViewTypeCount. It must stay
            /// last and is never used as a row kind.
            /// </summary>
            NumTypes
        }

        /// <summary>
        /// One list row: the localized label shown, the setting it edits, and which row layout
        /// draws it.
        /// </summary>
        private struct ItemData
        {
            public string mLabel;
            public RowContent mRowContent;
            public ItemViewType mViewType;

            public ItemData(string aLabel, RowContent aRowContent, ItemViewType aViewType)
            {
                mLabel = aLabel;
                mRowContent = aRowContent;
                mViewType = aViewType;
            }
        }

        /// <summary>
        /// A named list type for the adapter's rows. The capacity constructor only presizes the
        /// underlying list.
        /// </summary>
        private class ItemDataList : List<ItemData>
        {
            public ItemDataList() { }
            public ItemDataList(int aCapacity) : base(aCapacity) { }
        }

        //===========================================================================
        private class SourceAdapter : BaseAdapter<ItemData>
        {
            /// <summary>
            /// The options object is created before LoadData, because LoadData asks the main view
            /// for overlays based on these options.
            /// </summary>
            public SourceAdapter()
            {
                mOptions = new GeoPackageExportOptions();
                mItems = new ItemDataList();

                LoadData();
                return;
            }

            //------    
            public bool HasRasterLayers()
            {
                // True when at least one exportable overlay is a raster overlay. This also decides
                // whether the raster rows and the zoom level list exist.
                return (!mRasterOverlays.IsEmpty());
            }

            //------    
            public bool HasVectorLayers()
            {
                // True when at least one exportable overlay is a vector overlay. This also decides
                // whether the vector rows exist.
                return (!mVectorOverlays.IsEmpty());
            }

            //------    
            public bool GetGeneralIncludeHiddenLayers()
            {
                return mOptions.General.mIncludeHiddenLayers;
            }

            //------    
            public void SetGeneralIncludeHiddenLayers(bool aInclude)
            {
                // This flag changes which overlays are exported, so LoadData refetches them,
                // recomputes zoom levels and rebuilds the rows. That also resets the max zoom
                // level to the newly computed value.
                if (mOptions.General.mIncludeHiddenLayers != aInclude)
                {
                    mOptions.General.mIncludeHiddenLayers = aInclude;
                    LoadData();

                    // NotifyDataSetChanged makes the list call GetView again, so the new rows and
                    // values are drawn.
                    NotifyDataSetChanged();
                }
                return;
            }

            //------    
            public string GetRasterTableName()
            {
                return mOptions.Raster.mTableName;
            }

            //------    
            public void SetRasterTableName(string aName)
            {
                // String != compares contents, so confirming an unchanged name causes no refresh.
                if (mOptions.Raster.mTableName != aName)
                {
                    mOptions.Raster.mTableName = aName;
                    NotifyDataSetChanged();
                }
                return;
            }

            //------    
            public int GetRasterMaxZoomLevel()
            {
                return mOptions.Raster.mMaxZoomLevel;
            }

            //------    
            public void SetRasterMaxZoomLevel(int aLevel)
            {
                // Setters compare first, so picking the current value again neither caps nor
                // refreshes.
                if (mOptions.Raster.mMaxZoomLevel != aLevel)
                {
                    mOptions.Raster.mMaxZoomLevel = aLevel;
                    // Lowering the max level can leave the stored count too high. For example,
                    // with a first level of 2 and a count of 10, a new max of 6 allows only 5
                    // levels, so the count becomes 5.
                    CapRasterNumZoomLevels();

                    NotifyDataSetChanged();
                }
                return;
            }

            //------    
            public int GetRasterNumZoomLevels()
            {
                return mOptions.Raster.mNumZoomLevels;
            }

            //------    
            public void SetRasterNumZoomLevels(int aNumLevels)
            {
                if (mOptions.Raster.mNumZoomLevels != aNumLevels)
                {
                    mOptions.Raster.mNumZoomLevels = aNumLevels;
                    NotifyDataSetChanged();
                }
                return;
            }

            //------    
            public int GetRasterMaxNumZoomLevels()
            {
                // Counts the levels from the first entry in the zoom level list up to the chosen
                // max. For example, a first level of 2 and a max of 9 give 1 + 9 - 2 = 8.
                int maxLevel = mOptions.Raster.mMaxZoomLevel;
                // Entry 0 exists only after UpdateRasterZoomLevels has filled the list, which it
                // does only when raster overlays exist. Callers reach this method only in that
                // case.
                int minLevel = mZoomLevels[0].mLevel;
                return (1 + maxLevel - minLevel);
            }

            //------    
            public FormatUtils.Format GetRasterTileImageFormat()
            {
                return mOptions.Raster.mTileImageFormat;
            }

            //------    
            public void SetRasterTileImageFormat(FormatUtils.Format aFormat)
            {
                if (mOptions.Raster.mTileImageFormat != aFormat)
                {
                    mOptions.Raster.mTileImageFormat = aFormat;
                    NotifyDataSetChanged();
                }
                return;
            }

            //------    
            public int GetRasterTileImageSize()
            {
                return mOptions.Raster.mTileImageSize;
            }

            //------    
            public void SetRasterTileImageSize(int aSize)
            {
                // The tile size feeds the zoom level computation. A change therefore rebuilds the
                // level list, replaces the max level and caps the count before the list is
                // refreshed.
                if (mOptions.Raster.mTileImageSize != aSize)
                {
                    mOptions.Raster.mTileImageSize = aSize;
                    UpdateRasterZoomLevels();
                    NotifyDataSetChanged();
                }
                return;
            }

            //------    
            public int GetRasterJpgQuality()
            {
                return mOptions.Raster.mJpgQuality;
            }

            //------    
            public void SetRasterJpgQuality(int aQuality)
            {
                if (mOptions.Raster.mJpgQuality != aQuality)
                {
                    mOptions.Raster.mJpgQuality = aQuality;
                    NotifyDataSetChanged();
                }
                return;
            }

            //------    
            public bool GetVectorExportAreas()
            {
                return mOptions.Vector.mExportAreas;
            }

            //------    
            public void SetVectorExportAreas(bool aExport)
            {
                if (mOptions.Vector.mExportAreas != aExport)
                {
                    mOptions.Vector.mExportAreas = aExport;
                    NotifyDataSetChanged();
                }
                return;
            }

            //------    
            public bool GetVectorExportLines()
            {
                return mOptions.Vector.mExportLines;
            }

            //------    
            public void SetVectorExportLines(bool aExport)
            {
                if (mOptions.Vector.mExportLines != aExport)
                {
                    mOptions.Vector.mExportLines = aExport;
                    NotifyDataSetChanged();
                }
                return;
            }

            //------    
            public bool GetVectorExportPoints()
            {
                return mOptions.Vector.mExportPoints;
            }

            //------    
            public void SetVectorExportPoints(bool aExport)
            {
                if (mOptions.Vector.mExportPoints != aExport)
                {
                    mOptions.Vector.mExportPoints = aExport;
                    NotifyDataSetChanged();
                }
                return;
            }

            //------    
            public string GetVectorAreaTableName()
            {
                return mOptions.Vector.mAreaTableName;
            }

            //------    
            public void SetVectorAreaTableName(string aName)
            {
                if (mOptions.Vector.mAreaTableName != aName)
                {
                    mOptions.Vector.mAreaTableName = aName;
                    NotifyDataSetChanged();
                }
                return;
            }

            //------    
            public string GetVectorLineTableName()
            {
                return mOptions.Vector.mLineTableName;
            }

            //------    
            public void SetVectorLineTableName(string aName)
            {
                if (mOptions.Vector.mLineTableName != aName)
                {
                    mOptions.Vector.mLineTableName = aName;
                    NotifyDataSetChanged();
                }
                return;
            }

            //------    
            public string GetVectorPointTableName()
            {
                return mOptions.Vector.mPointTableName;
            }

            //------    
            public void SetVectorPointTableName(string aName)
            {
                if (mOptions.Vector.mPointTableName != aName)
                {
                    mOptions.Vector.mPointTableName = aName;
                    NotifyDataSetChanged();
                }
                return;
            }

            //------    
            public bool GetVectorSplitByLayer()
            {
                return mOptions.Vector.mSplitByLayer;
            }

            //------    
            public void SetVectorSplitByLayer(bool aSplit)
            {
                if (mOptions.Vector.mSplitByLayer != aSplit)
                {
                    mOptions.Vector.mSplitByLayer = aSplit;
                    NotifyDataSetChanged();
                }
                return;
            }

            //------    
            public GeoPackageExportOptions GetOptions()
            {
                // This is the options object the adapter edits; OnOK validates it and passes it to
                // the caller.
                return mOptions;
            }

            //------
            public WebFormatExporter.ZoomLevelInfoList GetRasterZoomLevels()
            {
                return mZoomLevels;
            }

            //------    
            public override long GetItemId(int aPosition)
            {
                // Rows have no separate identity, so the position serves as the item ID.
                return (aPosition);
            }

            //------    
            public override ItemData this[int aPosition]
            {
                get
                {
                    return mItems[aPosition];
                }
            }

            //------    
            public override int Count
            {
                get
                {
                    return mItems.Count;
                }
            }

            //------    
            public override int ViewTypeCount
            {
                get
                {
                    // Tells Android how many row layouts exist, so it recycles views only among
                    // rows of the same type.
                    return ((int)ItemViewType.NumTypes);
                }
            }

            //------    
            public override int GetItemViewType(int aPosition)
            {
                // The row's ItemViewType value is returned as an int, which Android uses to pick a
                // recycled view of that type.
                return ((int)mItems[aPosition].mViewType);
            }

            //------    
            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                ItemData item = mItems[aPosition];

                // Android passes back a recycled view of the same type as this row, when it has
                // one, so the view can be reused without inflating again.
                View rowView = aConvertView;
                if (null == rowView)
                {
                    LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                    exc.Assert(null != inflater);
                    // The layout is chosen by row type: header, text setting with a value, or
                    // checkbox setting.
                    switch ((ItemViewType)GetItemViewType(aPosition))
                    {
                        case ItemViewType.Header:
                            rowView = inflater.Inflate(Resource.Layout.generic_list_view_row_header_layout, null);
                            break;
                        case ItemViewType.TextItem:
                            rowView = inflater.Inflate(Resource.Layout.text_setting_list_view_row_layout, null);
                            break;
                        case ItemViewType.CheckItem:
                            rowView = inflater.Inflate(Resource.Layout.checkbox_setting_row_layout, null);
                            break;
                        default:
                            // An unknown view type leaves rowView null. The assert reports this
                            // before the fill step would use it.
                            exc.Assert(false);
                            break;
                    }
                }

                // This fill step runs for new and recycled rows alike. Every colour and text is
                // set each time, because a recycled view still shows the content of the row it
                // last displayed.
                switch ((ItemViewType)GetItemViewType(aPosition))
                {
                    case ItemViewType.Header:
                        {
                            TextView header = rowView.FindViewById<TextView>(Resource.Id.generic_list_view_row_header_layout_text);
                            header.SetBackgroundColor(AppPalette.ViewListHeaderBackground);
                            header.SetTextColor(AppPalette.ViewListHeaderText);
                            header.Text = item.mLabel;
                        }
                        break;
                    case ItemViewType.TextItem:
                        {
                            TextView label = rowView.FindViewById<TextView>(Resource.Id.generic_list_view_row_header_layout_text);
                            label.SetTextColor(AppPalette.ViewListEnabledText);
                            label.Text = item.mLabel;

                            TextView value = rowView.FindViewById<TextView>(Resource.Id.text_setting_row_layout_value);
                            value.SetTextColor(AppPalette.ViewListEnabledText);
                            // The value text comes from the current options, so a refresh after a
                            // setter shows the new value.
                            value.Text = FormatItemValue(aPosition);
                        }
                        break;
                    case ItemViewType.CheckItem:
                        {
                            CheckedTextView checkText = rowView.FindViewById<CheckedTextView>(Resource.Id.checkbox_setting_row_layout_text);
                            checkText.SetTextColor(AppPalette.ViewListEnabledText);
                            checkText.Text = item.mLabel;

                            // The check state is read from the options each time rather than kept
                            // in the view, so recycling cannot carry a stale check mark.
                            checkText.Checked = GetItemState(aPosition);
                        }
                        break;
                    default:
                        exc.Assert(false);
                        break;
                }

                return rowView;
            }

            //------    
            private void LoadData()
            {
                StringList overlayNames = new StringList();
                // Export candidates come from the main view and depend on mOptions, which is why a
                // change to the hidden layer flag reloads them.
                OverlayList overlays = MainActivity.Instance.MainView.GetOverlaysForExport(mOptions, overlayNames);
                mRasterOverlays = new RasterOverlayList();
                mVectorOverlays = new VectorOverlayList();
                // Overlays are split by kind. An overlay that is neither raster nor vector is left
                // out of both lists and gets no rows.
                foreach (GeographicOverlay overlay in overlays)
                {
                    if (overlay.IsRasterOverlay())
                    {
                        RasterOverlay ro = overlay as RasterOverlay;
                        mRasterOverlays.Add(ro);
                    }
                    else if (overlay.IsVectorOverlay())
                    {
                        VectorOverlay vo = overlay as VectorOverlay;
                        mVectorOverlays.Add(vo);
                    }
                }

                // The list starts empty. With no raster overlays, UpdateRasterZoomLevels returns
                // at once and the list stays empty.
                mZoomLevels = new WebFormatExporter.ZoomLevelInfoList();
                UpdateRasterZoomLevels();

                // Rows are built last, because which sections appear depends on the overlay lists
                // filled above.
                SetItemData();
                return;
            }

            //------    
            private void SetItemData()
            {
                // The rows are rebuilt from scratch. The General section always appears; the
                // Raster and Vector sections are added only when that overlay kind exists.
                mItems.Clear();

                mItems.Add(new ItemData(Localization.GetString("general"), RowContent.GeneralHeader, ItemViewType.Header));
                mItems.Add(new ItemData(Localization.GetString("include_hidden_layers"), RowContent.GeneralIncludeHiddenLayers, ItemViewType.CheckItem));

                if (!mRasterOverlays.IsEmpty())
                {
                    mItems.Add(new ItemData(Localization.GetString("raster_data"), RowContent.RasterHeader, ItemViewType.Header));
                    mItems.Add(new ItemData(Localization.GetString("table_name"), RowContent.RasterTableName, ItemViewType.TextItem));
                    mItems.Add(new ItemData(Localization.GetString("max_zoom_level"), RowContent.RasterMaxZoomLevel, ItemViewType.TextItem));
                    mItems.Add(new ItemData(Localization.GetString("number_of_zoom_levels"), RowContent.RasterNumZoomLevels, ItemViewType.TextItem));
                    mItems.Add(new ItemData(Localization.GetString("tile_image_format"), RowContent.RasterTileImageFormat, ItemViewType.TextItem));
                    mItems.Add(new ItemData(Localization.GetString("tile_image_size"), RowContent.RasterTileImageSize, ItemViewType.TextItem));
                    mItems.Add(new ItemData(Localization.GetString("jpg_quality"), RowContent.RasterJpgQuality, ItemViewType.TextItem));
                }

                if (!mVectorOverlays.IsEmpty())
                {
                    mItems.Add(new ItemData(Localization.GetString("vector_data"), RowContent.VectorHeader, ItemViewType.Header));
                    mItems.Add(new ItemData(Localization.GetString("export_areas"), RowContent.VectorExportAreas, ItemViewType.CheckItem));
                    mItems.Add(new ItemData(Localization.GetString("export_lines"), RowContent.VectorExportLines, ItemViewType.CheckItem));
                    mItems.Add(new ItemData(Localization.GetString("export_points"), RowContent.VectorExportPoints, ItemViewType.CheckItem));
                    mItems.Add(new ItemData(Localization.GetString("area_table_name"), RowContent.VectorAreaTableName, ItemViewType.TextItem));
                    mItems.Add(new ItemData(Localization.GetString("line_table_name"), RowContent.VectorLineTableName, ItemViewType.TextItem));
                    mItems.Add(new ItemData(Localization.GetString("point_table_name"), RowContent.VectorPointTableName, ItemViewType.TextItem));
                    mItems.Add(new ItemData(Localization.GetString("split_by_layer"), RowContent.VectorSplitByLayer, ItemViewType.CheckItem));
                }
                return;
            }

            //------    
            private void UpdateRasterZoomLevels()
            {
                // Without raster overlays there is no resolution to work from, so the level list
                // and max level are left as they are.
                if (mRasterOverlays.IsEmpty())
                {
                    return;
                }

                uint zoomLevel = 0;
                // Levels are always computed for the WebMercator tile projection.
                const WebFormatExporter.WebTileProj TILE_PROJ = WebFormatExporter.WebTileProj.WebMercator;

                //---find minimum of all spatial res and valid units of measurement
                RasterOverlay.SpatialRes spatialRes = ExportUtils.GetMinSpatialRes(mRasterOverlays);
                double projFactor = 0.0;
                // The global projection's unit is mapped to a distance unit, so the resolution can
                // be converted into meters. projFactor is filled by the call through ref.
                DistUnit distUnit = MeasureUtils.GetDistUnitsFromProjUnits(CoordinateTransforms.GlobalProjection.GetUnit(), ref projFactor);
                spatialRes.ResX = MeasureUtils.ConvertDistance(spatialRes.ResX, distUnit, DistUnit.Meters, true);
                spatialRes.ResY = MeasureUtils.ConvertDistance(spatialRes.ResY, distUnit, DistUnit.Meters, false);

                // The finer, smaller resolution of the two axes is used, so the chosen levels do
                // not lose detail along either axis.
                double imageRes = Math.Min(spatialRes.ResX, spatialRes.ResY);

                // Returns the levels available for this tile size and resolution, and writes a
                // suggested level into zoomLevel through ref.
                mZoomLevels = WebFormatExporter.GetAvailableZoomLevels(mOptions.Raster.mTileImageSize, imageRes, ref zoomLevel, TILE_PROJ);
                // The suggested level replaces any max level chosen earlier, so every recompute
                // resets the user's choice.
                mOptions.Raster.mMaxZoomLevel = (int)zoomLevel;
                // The count is capped against the new max, so it stays within 1 to
                // GetRasterMaxNumZoomLevels.
                CapRasterNumZoomLevels();
                return;
            }

            //------    
            private string FormatItemValue(int aPosition)
            {
                ItemData item = mItems[aPosition];

                string value = "";
                switch (item.mRowContent)
                {
                    case RowContent.RasterTableName: value = mOptions.Raster.mTableName; break;
                    // The list index is the max level's offset from the first entry's level. For
                    // example, a first level of 2 and a max of 9 pick index 7.
                    case RowContent.RasterMaxZoomLevel: value = mZoomLevels[mOptions.Raster.mMaxZoomLevel - mZoomLevels[0].mLevel].mName; break;
                    case RowContent.RasterNumZoomLevels: value = string.Format("{0}", mOptions.Raster.mNumZoomLevels); break;
                    case RowContent.RasterTileImageFormat: value = FormatUtils.GetDescription(mOptions.Raster.mTileImageFormat); break;
                    case RowContent.RasterTileImageSize: value = string.Format("{0}x{0}", mOptions.Raster.mTileImageSize); break;
                    case RowContent.RasterJpgQuality: value = string.Format("{0}", mOptions.Raster.mJpgQuality); break;
                    case RowContent.VectorAreaTableName: value = mOptions.Vector.mAreaTableName; break;
                    case RowContent.VectorLineTableName: value = mOptions.Vector.mLineTableName; break;
                    case RowContent.VectorPointTableName: value = mOptions.Vector.mPointTableName; break;
                }
                // Rows with no case, such as headers and check rows, get an empty value text.
                return value;
            }

            //------    
            private bool GetItemState(int aPosition)
            {
                ItemData item = mItems[aPosition];

                // Rows that are not check rows report false.
                bool state = false;
                switch (item.mRowContent)
                {
                    case RowContent.GeneralIncludeHiddenLayers: state = mOptions.General.mIncludeHiddenLayers; break;
                    case RowContent.VectorExportAreas: state = mOptions.Vector.mExportAreas; break;
                    case RowContent.VectorExportLines: state = mOptions.Vector.mExportLines; break;
                    case RowContent.VectorExportPoints: state = mOptions.Vector.mExportPoints; break;
                    case RowContent.VectorSplitByLayer: state = mOptions.Vector.mSplitByLayer; break;
                }
                return state;
            }

            //------    
            private void CapRasterNumZoomLevels()
            {
                // Keeps the stored count within 1 to the possible maximum. For example, with a
                // maximum of 5, a count of 8 becomes 5 and a count of 0 becomes 1.
                const int MIN_NUM = 1;
                int maxNum = GetRasterMaxNumZoomLevels();

                if (mOptions.Raster.mNumZoomLevels < MIN_NUM)
                {
                    mOptions.Raster.mNumZoomLevels = MIN_NUM;
                }
                // The upper bound is applied second, so if the maximum were below 1 this bound
                // would decide the final value.
                if (mOptions.Raster.mNumZoomLevels > maxNum)
                {
                    mOptions.Raster.mNumZoomLevels = maxNum;
                }
                return;
            }

            //------    
            private RasterOverlayList mRasterOverlays;
            /// <summary>
            /// The overlay lists are replaced on each LoadData. Their emptiness decides which
            /// sections and checks apply.
            /// </summary>
            private VectorOverlayList mVectorOverlays;
            private ItemDataList mItems;
            /// <summary>
            /// The single options object that every getter and setter reads and writes.
            /// </summary>
            private GeoPackageExportOptions mOptions;
            /// <summary>
            /// The zoom level list is ordered so that entry 0 is the first level. Both the level
            /// count and the max level's display index are measured from that entry.
            /// </summary>
            private WebFormatExporter.ZoomLevelInfoList mZoomLevels;
        }

        //------
        private SourceAdapter mSourceAdapter;
    }
}

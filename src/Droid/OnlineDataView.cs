/*
 * Shows a popup that lists online map data sources as a browsable tree of groups and sources, lets
 * the user add or delete custom entries, and loads the chosen source as a map layer. The nested
 * SourceAdapter owns the source tree, which it loads from a built-in list URL plus custom and
 * saved XML files, and turns the current group into list rows. The outer popup reacts to taps and
 * refreshes the group header after each change. Connecting runs as a chain of callbacks: a status
 * warning, a bounds-option menu, a bounds check, and then a background task that adds the layer
 * and returns to the UI thread. Two fields carry state across these asynchronous dialog steps.
 */
using System;
using System.Text;
using System.Collections.Generic;

using Android.Widget;
using Android.Content;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views.InputMethods;

using WelvaZo.Core;

namespace WelvaZo.Droid
{
    /// <summary>
    /// Popup window owned by the main activity. Its layout is inflated and every button is wired
    /// once in the constructor, so each handler below assumes those views exist.
    /// </summary>
    public class OnlineDataView : PopupWindow
    {
        public enum ReturnCode
        {
            eOK,
            eCancel
        }

        /// <summary>
        /// Builds the whole popup in one pass: inflates the layout, colors each part from
        /// AppPalette, attaches the handlers and creates the adapter. The adapter's constructor
        /// already loads the tree and fills the first rows, so UpdateGroup must come after it for
        /// the header to show the root group path.
        /// </summary>
        public OnlineDataView() : base(MainActivity.Instance)
        {
            mCustomSourceToBeAdded = null;
            mLoadBoundsOptions = null;

            LayoutInflater vLayoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(vLayoutInflater != null);
            View MenuView = vLayoutInflater.Inflate(Resource.Layout.layout_online_data, null);
            ContentView = MenuView;
  
            Width = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent;
            // Focusable so the popup itself receives input focus while it is shown.
            Focusable = true;

            SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            mBusySpinner = new BusyView();
            // The user cannot dismiss the spinner. In this class only AddOnlineDataLayerTask hides
            // it, once loading ends.
            mBusySpinner.SetCancelable(false);

            RelativeLayout vContainer = ContentView.FindViewById<RelativeLayout>(Resource.Id.layout_online_data_container);
            vContainer.SetBackgroundColor(AppPalette.ViewBackground);

            View vHorizDivider = ContentView.FindViewById<View>(Resource.Id.layout_popup_horizDivider);
            vHorizDivider.SetBackgroundColor(AppPalette.ToolBarBackground);

            TextView vMenuHeader = ContentView.FindViewById<TextView>(Resource.Id.menu_header);
            vMenuHeader.SetBackgroundColor(AppPalette.ToolBarBackground);
            vMenuHeader.SetTextColor(AppPalette.ToolBarTextColor);
            vMenuHeader.Text = Localization.GetString("select_source");

            Button vOkButton = ContentView.FindViewById<Button>(Resource.Id.button_ok);
            vOkButton.SetBackgroundColor(AppPalette.ButtonBackground);
            vOkButton.SetTextColor(AppPalette.ToolBarTextColor);
            vOkButton.Click += OnConnect;

            Button vCancelButton = ContentView.FindViewById<Button>(Resource.Id.button_cancel);
            vCancelButton.SetBackgroundColor(AppPalette.ButtonBackground);
            vCancelButton.SetTextColor(AppPalette.ToolBarTextColor);
            vCancelButton.Click += OnCancel;

            View vVertDivider = ContentView.FindViewById<View>(Resource.Id.layout_online_data_vertDivider);
            vVertDivider.SetBackgroundColor(AppPalette.ToolBarBackground);

            ImageButton vDeleteButton = ContentView.FindViewById<ImageButton>(Resource.Id.layout_online_data_delete);
            vDeleteButton.SetBackgroundColor(AppPalette.ButtonBackground);
            vDeleteButton.Click += OnDelete;
            vDeleteButton.LongClick += OnDeleteTooltip;

            ImageButton vAddButton = ContentView.FindViewById<ImageButton>(Resource.Id.layout_online_data_add);
            vAddButton.SetBackgroundColor(AppPalette.ButtonBackground);
            vAddButton.Click += OnAdd;
            vAddButton.LongClick += OnAddTooltip;

            View vHeaderContainer = ContentView.FindViewById<View>(Resource.Id.layout_online_data_headerContainer);
            vHeaderContainer.SetBackgroundColor(AppPalette.ViewHeaderBackground);

            mCurrentGroupUp = ContentView.FindViewById<ImageButton>(Resource.Id.layout_online_data_currentGroupUp);
            mCurrentGroupUp.SetBackgroundColor(AppPalette.ButtonBackground);
            mCurrentGroupUp.Click += OnGroupUp;
            mCurrentGroupUp.LongClick += OnGroupUpTooltip;

            mCurrentGroupText = ContentView.FindViewById<TextView>(Resource.Id.layout_online_data_currentGroupText);
            mCurrentGroupText.SetBackgroundColor(AppPalette.ViewHeaderBackground);
            mCurrentGroupText.SetTextColor(AppPalette.ViewHeaderText);

            ListView vListView = ContentView.FindViewById<ListView>(Resource.Id.layout_online_data_source_list);
            vListView.Divider = new ColorDrawable(AppPalette.ViewListDivider);
            vListView.DividerHeight = AppPalette.ListViewDividerHeight;

            // The adapter gets this popup so that LoadDataSources can enable or disable the up
            // button whenever it changes the shown group.
            mSourceAdapter = new SourceAdapter(this);
            vListView.Adapter = mSourceAdapter;
            vListView.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(OnItemClicked);

            UpdateGroup();

            Map.UsageTracker.ReportPageView("OnlineDataView");
        }

        /// <summary>
        /// Called by the adapter each time it lists a node, with true only when that node has a
        /// parent. The tint gives the disabled button a visibly different look.
        /// </summary>
        public void EnableUpButton(bool aEnable)
        {
            mCurrentGroupUp.Enabled = aEnable;
            mCurrentGroupUp.SetColorFilter(aEnable ? AppPalette.ButtonTintEnabled : AppPalette.ButtonTintDisabled);
        }

        /// <summary>
        /// A tap on a group row opens that group. A tap on a source row selects it, and a second
        /// tap on the same source clears the selection. The header is refreshed because the group
        /// may have changed.
        /// </summary>
        private void OnItemClicked(object aSender, AdapterView.ItemClickEventArgs aArgs)
        {
            mSourceAdapter.SetSelItem(aArgs.Position);
            UpdateGroup();
        }

        /// <summary>
        /// Moves the list one level up, to the parent of the shown group. The up button is disabled
        /// at the root, so a tap cannot reach this there.
        /// </summary>
        private void OnGroupUp(object aSender, System.EventArgs aArgs)
        {
            mSourceAdapter.SelectParentItem();
            UpdateGroup();
        }

        private void OnGroupUpTooltip(object aSender, View.LongClickEventArgs aArgs)
        {
            MainActivity.Instance.ShowTooltip(aSender, Localization.GetString("up_to_parent_group"));
        }

        /// <summary>
        /// First step of the connect chain. With no source selected it only shows a hint. Otherwise
        /// it may warn about the source's status before going on to the bounds options.
        /// </summary>
        private void OnConnect(object aSender, EventArgs aArgs)
        {
            OnlineDataSource vSource = mSourceAdapter.GetSelDataSource();
            if (vSource == null) {
                new MessageDialog("", Localization.GetString("select_data_source"), MessageDialog.Type.OK).Show();
                return;
            }

            // The status warning applies only when the status is non-empty and this version number
            // lies within the source's range, where a bound of zero means no limit on that side.
            // For example, a minimum of 2000 with a maximum of 0 still shows the warning, while a
            // maximum of 2200 hides it.
            uint vAppVersion = 2300;
            if (!String.IsNullOrEmpty(vSource.mStatus) &&
                (vSource.mStatusMinVersion == 0 || vAppVersion >= vSource.mStatusMinVersion) &&
                (vSource.mStatusMaxVersion == 0 || vAppVersion <= vSource.mStatusMaxVersion))
            {
                String vMsg = Localization.GetString("attempt_to_load_anyway");
                String vFullMsg = String.Format("{0}\n\n{1}", vSource.mStatus, vMsg);
                new MessageDialog("", vFullMsg, MessageDialog.Type.YesNo, false, 0,
                    new MessageDialog.Complete(ConnectConfirm)).Show();
            }
            else
                ConnectConfirm(MessageDialog.ReturnCode.Yes, 0);
        }

        /// <summary>
        /// Continues only on Yes, so a No from the status dialog ends the chain with nothing
        /// loaded. Without a status warning, OnConnect calls this directly with Yes.
        /// </summary>
        private void ConnectConfirm(MessageDialog.ReturnCode aCode, int aInstance)
        {
            if (aCode == MessageDialog.ReturnCode.Yes)
                GetLoadBoundsOptions();
        }

        /// <summary>
        /// Collects the bounds choices that make sense right now: the current view only once data
        /// is loaded, the full source bounds in every case, and the GPS location only when GPS is
        /// on and data is loaded. With a single choice the menu is skipped. For example, with no
        /// data loaded only ID 1 remains and the chain goes straight on.
        /// </summary>
        private void GetLoadBoundsOptions()
        {
            GenericMenuView.ItemDataList vBoundsOptions = new GenericMenuView.ItemDataList();

            if (Map.Instance.IsDataLoaded())
                vBoundsOptions.Add(new GenericMenuView.ItemData(0, Localization.GetString("current_view_bounds")));

            vBoundsOptions.Add(new GenericMenuView.ItemData(1, Localization.GetString("full_source_bounds")));

            if (MainActivity.Instance.IsGpsEnabled() && Map.Instance.IsDataLoaded())
                vBoundsOptions.Add(new GenericMenuView.ItemData(2, Localization.GetString("center_on_gps_location")));

            if (vBoundsOptions.Count > 1)
            {
                // The menu covers the screen below the status bar, the same sizing used for the
                // other full-screen views opened from this popup.
                GenericMenuView vLoadBoundsOptionsView = new(Localization.GetString("initial_layer_bounds"), vBoundsOptions, 0,
                    GetLoadBoundsOptionsComplete)
                {
                    Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels,
                    Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight()
                };
                vLoadBoundsOptionsView.ShowAtLocation(vLoadBoundsOptionsView.ContentView, GravityFlags.NoGravity, 0, 0);
            }
            else if (vBoundsOptions.Count == 1)
                GetLoadBoundsOptionsComplete(GenericMenuView.ReturnCode.OK, vBoundsOptions[0].mID);
        }

        /// <summary>
        /// Turns the chosen menu item into load options. The item ID is cast straight to
        /// LoadBoundsType, so the IDs 0, 1 and 2 used in GetLoadBoundsOptions must match that
        /// enum's values. A menu closed without OK ends the chain.
        /// </summary>
        private void GetLoadBoundsOptionsComplete(GenericMenuView.ReturnCode aCode, int aItemID)
        {
            if (aCode == GenericMenuView.ReturnCode.OK)
            {
                // The source is read again from the adapter, so the selection must still be the
                // one that was current in OnConnect.
                OnlineDataSource vSource = mSourceAdapter.GetSelDataSource();
                exc.Assert(vSource != null);
                OnlineDataSource.LoadBoundsType vLoadBoundsType = (OnlineDataSource.LoadBoundsType)aItemID;

                OnlineDataSource.LoadBoundsOptions vBoundsOptions = new OnlineDataSource.LoadBoundsOptions();
                vBoundsOptions.Set(vSource, vLoadBoundsType, 25);
                ValidateBounds(vSource, vBoundsOptions);
            }
        }

        /// <summary>
        /// Checks whether the chosen bounds overlap the relevant area and warns when they do not,
        /// or barely do. For view or source bounds the warning still lets the user go on with Yes.
        /// For GPS bounds that come back empty, only OK is offered. The options are stored in
        /// mLoadBoundsOptions before any dialog opens, because the later callback and the
        /// background task read them from there.
        /// </summary>
        private void ValidateBounds(OnlineDataSource aSource, OnlineDataSource.LoadBoundsOptions aOptions)
        {
            mLoadBoundsOptions = aOptions;
            String vMsg = "";
            bool vAllowContinue = true;

            switch (aOptions.GetBoundsType())
            {
                case OnlineDataSource.LoadBoundsType.View:
                    Rectangle2Dd vViewBounds = Map.CoordinateMapper.GetWorldBounds();
                    Rectangle2Dd vSourceBounds = aSource.GetGlobalBounds();
                    // If either rectangle is empty, no check is made and loading goes on without a
                    // warning.
                    if (!vViewBounds.IsEmpty() && !vSourceBounds.IsEmpty())
                    {
                        if (!vViewBounds.Intersects(vSourceBounds))
                            vMsg = Localization.GetString("no_online_data_in_view");
                        else
                        {
                            Rectangle2Dd vIntersect = vSourceBounds;
                            vIntersect.IntersectRect(vViewBounds, vSourceBounds);
                            // Warns only when the overlap is under a tenth of the view in both
                            // directions. For a view 10 wide and 10 high, an overlap of 0.5 by 0.8
                            // warns, while 0.5 by 2 does not.
                            if (vIntersect.Width() / vViewBounds.Width() < 0.1 && vIntersect.Height() / vViewBounds.Height() < 0.1)
                                vMsg = Localization.GetString("partial_online_data_in_view");
                        }
                    }
                    break;

                case OnlineDataSource.LoadBoundsType.Source:
                    // For full-source loading, the comparison is against the bounds of the data
                    // already on the map rather than the view. A partial overlap uses the same
                    // rule of a tenth in both directions.
                    Rectangle2Dd vLoadedBounds = Map.Instance.GetDataBounds(false, false);
                    Rectangle2Dd vSourceBounds2 = aOptions.GetBounds();
                    if (!vLoadedBounds.IsEmpty() && !vSourceBounds2.IsEmpty())
                    {
                        if (!vLoadedBounds.Intersects(vSourceBounds2))
                            vMsg = Localization.GetString("no_loaded_data_in_online_data");
                        else if (!vLoadedBounds.IsEmpty())
                        {
                            Rectangle2Dd vIntersect = vSourceBounds2; 
                            vIntersect.IntersectRect(vLoadedBounds, vSourceBounds2);
                            if (vIntersect.Width() / vLoadedBounds.Width() < 0.1 && vIntersect.Height() / vLoadedBounds.Height() < 0.1)
                                vMsg = Localization.GetString("partial_loaded_data_in_online_data");
                        }
                    }
                    break;

                case OnlineDataSource.LoadBoundsType.GPS:
                    // For GPS loading, an empty bounds result is treated as the location lying
                    // outside the source, and loading cannot go on.
                    if (aOptions.GetBounds().IsEmpty())
                    {
                        vMsg = Localization.GetString("location_not_in_online_data");
                        vAllowContinue = false;
                    }
                    break;

                default:
                    exc.Assert(false);
                    break;
            }

            // With no message, the completion runs at once as if Yes had been chosen.
            if (String.IsNullOrEmpty(vMsg))
                ValidateBoundsComplete(MessageDialog.ReturnCode.Yes, 0);
            else
            {
                new MessageDialog("", vMsg, vAllowContinue ? MessageDialog.Type.YesNoCancel : MessageDialog.Type.OK,
                    false, 0, new MessageDialog.Complete(ValidateBoundsComplete)).Show();
            }
        }

        /// <summary>
        /// Starts loading only on Yes. The spinner is shown just for WMS and WMTS sources, which
        /// first download server capabilities. The work itself runs on a thread-pool task so the UI
        /// stays responsive.
        /// </summary>
        private void ValidateBoundsComplete(MessageDialog.ReturnCode aCode, int aInstance)
        {
            if (aCode == MessageDialog.ReturnCode.Yes)
            {
                OnlineDataSource vSource = mSourceAdapter.GetSelDataSource();
                exc.Assert(vSource != null);

                if (vSource.mType == OnlineDataSource.Type.WMS || vSource.mType == OnlineDataSource.Type.WMTS)
                {
                    mBusySpinner.SetMessage(Localization.GetString("downloading_server_capabilities"));
                    mBusySpinner.Show();
                }

                // vSource is captured here, on the UI thread, so the task does not read the
                // adapter's selection.
                System.Threading.Tasks.Task.Run(() => { AddOnlineDataLayerTask(vSource); });
            }
        }

        /// <summary>
        /// Runs off the UI thread. It adds the layer through the main view with the stored options
        /// and clears them, then switches back to the UI thread, where all view and dialog calls
        /// must happen. On success the popup closes; on failure it stays open with an error naming
        /// the source, so another choice can be made.
        /// </summary>
        private void AddOnlineDataLayerTask(OnlineDataSource aSource)
        {
            bool vSuccess = MainActivity.Instance.MainView.AddOnlineDataLayer(aSource, mLoadBoundsOptions);
            mLoadBoundsOptions = null;

            MainActivity.Instance.RunOnUiThread(() =>
            {
                // Hide is called for every source type, including those for which the spinner was
                // never shown.
                mBusySpinner.Hide();

                if (vSuccess)
                    Dismiss();
                else
                {
                    string vMsg = String.Format(Localization.GetString("fmt_failed_to_load_online_layer"), aSource.mName);
                    new MessageDialog(Localization.GetString("core_title_error"), vMsg, MessageDialog.Type.OK).Show();
                }
            });
        }

        private void OnCancel(object aSender, EventArgs aArgs)
        {
            Dismiss();
        }

        /// <summary>
        /// Deletes the selected source when the adapter allows it. The header is then refreshed,
        /// because a completed delete reloads the root group.
        /// </summary>
        private void OnDelete(object aSender, System.EventArgs aArgs)
        {
            mSourceAdapter.DeleteSelSource();
            UpdateGroup();
        }

        private void OnDeleteTooltip(object aSender, View.LongClickEventArgs aArgs)
        {
            MainActivity.Instance.ShowTooltip(aSender, Localization.GetString("delete_source"));
        }

        /// <summary>
        /// Adding a source needs a valid pro license. With one, a type menu opens and
        /// OnlineDataSourceTypeSelectComplete picks the matching editor.
        /// </summary>
        private void OnAdd(object aSender, System.EventArgs aArgs)
        {
            if (!ProModule.IsLicenseValid())
            {
                new MessageDialog(Localization.GetString("pro_module"), Localization.GetString("pm_required_add_cust_source"),
                    MessageDialog.Type.OK).Show();
            }
            else
            {
                OnlineDataSourceTypeMenuView vView = new(OnlineDataSourceTypeSelectComplete)
                {
                    Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels,
                    Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight()
                };
                vView.ShowAtLocation(vView.ContentView, GravityFlags.NoGravity, 0, 0);
            }
        }

        private void OnAddTooltip(object aSender, View.LongClickEventArgs aArgs)
        {
            MainActivity.Instance.ShowTooltip(aSender, Localization.GetString("add_source"));
        }

        /// <summary>
        /// Sends OSM and Google Maps to one editor and WMS and WMTS to another. Both editors end in
        /// SaveCustomSource when closed with OK.
        /// </summary>
        private void OnlineDataSourceTypeSelectComplete(OnlineDataSourceTypeMenuView.ReturnCode aCode, OnlineDataSource.Type aType)
        {
            if (aCode == OnlineDataSourceTypeMenuView.ReturnCode.eOK)
            {
                switch (aType)
                {
                    case OnlineDataSource.Type.OSM:
                    case OnlineDataSource.Type.GoogleMaps:
                        OnAddOsmSource(aType);
                        break;

                    case OnlineDataSource.Type.WMS:
                    case OnlineDataSource.Type.WMTS:
                        OnAddWmsSource(aType);
                        break;

                    default:
                        exc.Assert(false);
                        break;
                }
            }
        }

        private void OnAddOsmSource(OnlineDataSource.Type aType)
        {
            OsmOnlineDataSourceView vView = new(aType, OnAddOsmSourceComplete)
            {
                Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels,
                Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight()
            };
            vView.ShowAtLocation(vView.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        private void OnAddOsmSourceComplete(OsmOnlineDataSourceView.ReturnCode aCode, OnlineDataSource aSource)
        {
            if (aCode == OsmOnlineDataSourceView.ReturnCode.eOK)
                SaveCustomSource(aSource);
        }

        private void OnAddWmsSource(OnlineDataSource.Type aType)
        {
            WmsOnlineDataSourceView vView = new(aType, OnAddWmsSourceComplete)
            {
                Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels,
                Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight()
            };
            vView.ShowAtLocation(vView.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        private void OnAddWmsSourceComplete(WmsOnlineDataSourceView.ReturnCode aCode, OnlineDataSource aSource)
        {
            if (aCode == WmsOnlineDataSourceView.ReturnCode.eOK)
                SaveCustomSource(aSource);
        }

        /// <summary>
        /// Keeps the edited source in mCustomSourceToBeAdded while the name dialog is open, because
        /// that dialog's callback receives only the typed name.
        /// </summary>
        private void SaveCustomSource(OnlineDataSource aSource)
        {
            mCustomSourceToBeAdded = aSource;
            TextInputDialog vName = new(Localization.GetString("enter_source_name"), "", OnInputCustomSourceNameComplete);
            vName.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
        }

        /// <summary>
        /// Applies the name and adds the source only on OK with a non-empty name. In every case the
        /// pending source is dropped afterwards, so a cancelled dialog or a blank name discards the
        /// edited source.
        /// </summary>
        private void OnInputCustomSourceNameComplete(TextInputDialog.ReturnCode aCode, string aName)
        {
            exc.Assert(mCustomSourceToBeAdded != null);

            if (aCode == TextInputDialog.ReturnCode.OK && !String.IsNullOrEmpty(aName))
            {
                mCustomSourceToBeAdded.mName = aName;
                mSourceAdapter.AddCustomSource(mCustomSourceToBeAdded);
                UpdateGroup();
            }

            mCustomSourceToBeAdded = null;
        }

        /// <summary>
        /// The header text is the path of the shown group, or empty when the group has no rows.
        /// </summary>
        private void UpdateGroup()
        {
            mCurrentGroupText.Text = mSourceAdapter.GetCurrentGroup();
        }

        /// <summary>
        /// NumTypes is not a row type. It counts the real types and gives the adapter its view-type
        /// count.
        /// </summary>
        private enum ItemType
        {
            Group,
            Source,
            NumTypes
        }

        /// <summary>
        /// One list row. mNode is the node whose contents are shown, the same node for every row of
        /// a listing. mIdx indexes that node's mSubGroups for a group row or its mDataSources for a
        /// source row.
        /// </summary>
        private struct ItemData
        {
            public string mLabel;
            public OnlineDataSourceTree.Node mNode;
            public ItemType mType;
            public int mIdx;
            public int mImageResId;

            public ItemData(string aLabel, OnlineDataSourceTree.Node aNode, ItemType aType, int aIdx, int aImageResId)
            {
                mLabel = aLabel;
                mNode = aNode;
                mType = aType;
                mIdx = aIdx;
                mImageResId = aImageResId;
            }
        }

        /// <summary>
        /// Lists one tree node at a time in mItems and tracks the selected row in mSelItemIdx,
        /// where -1 means none. Every change of group or tree goes through LoadDataSources, which
        /// also resets the selection.
        /// </summary>
        private class SourceAdapter : BaseAdapter<ItemData>
        {
            public SourceAdapter(OnlineDataView aOwner)
            {
                mOwner = aOwner;

                mSourceTree = new OnlineDataSourceTree();
                // Built-in sources come from a URL, and custom and saved ones from local XML
                // files. Each is tagged with its subtype so that DeleteSelSource can tell them
                // apart.
                mSourceTree.LoadFromUrl(AppStrings.GetBuiltInOnlineSourceListURL(), OnlineDataSource.SubType.BuiltIn);
                mSourceTree.LoadFromXmlFile(FileSysUtils.GetCustomOnlineDataSourceFilename(), OnlineDataSource.SubType.Custom);
                mSourceTree.LoadFromXmlFile(FileSysUtils.GetSavedOnlineDataSourceFilename(), OnlineDataSource.SubType.Saved);

                mItems = new List<ItemData>();
                // With no root the list stays empty and the selection index keeps its default of
                // 0. GetSelDataSource rejects that index because the list count is not above it.
                if (mSourceTree.GetRoot() != null)
                    LoadDataSources(mSourceTree.GetRoot());
            }

            public int GetSelItem() { return mSelItemIdx; }

            /// <summary>
            /// aIdx must be a valid row. For a group row, the group's contents replace the list and
            /// the selection is reset. For a source row, a repeat tap toggles the selection off:
            /// selecting row 3 twice goes from 3 to -1.
            /// </summary>
            public void SetSelItem(int aIdx)
            {
                int vPrevSelItemIdx = mSelItemIdx;
                mSelItemIdx = aIdx;
                ItemData vItemData = mItems[mSelItemIdx];
                switch (vItemData.mType)
                {
                    case ItemType.Group:
                        LoadDataSources(vItemData.mNode.mSubGroups[vItemData.mIdx]);
                        break;

                    case ItemType.Source:
                        if (vPrevSelItemIdx == mSelItemIdx)
                            mSelItemIdx = -1;
                        break;

                    default:
                        exc.Assert(false);
                        break;
                }
                NotifyDataSetChanged();
            }

            /// <summary>
            /// Every row shares one node, so the first row's node identifies the shown group and
            /// its parent is loaded. With no rows, nothing changes.
            /// </summary>
            public void SelectParentItem()
            {
                if (mItems.Count > 0)
                {
                    ItemData vFirstItem = mItems[0];
                    LoadDataSources(vFirstItem.mNode.mParent);
                    NotifyDataSetChanged();
                }
            }

            /// <summary>
            /// Returns null when nothing is selected, when the index is past the end of the list,
            /// or when a group row is selected.
            /// </summary>
            public OnlineDataSource GetSelDataSource()
            {
                if (-1 != mSelItemIdx && mItems.Count > mSelItemIdx)
                {
                    ItemData vItemData = mItems[mSelItemIdx];
                    if (ItemType.Source == vItemData.mType)
                        return vItemData.mNode.mDataSources[vItemData.mIdx];
                }

                return null;
            }

            /// <summary>
            /// Only source rows can be deleted. Built-in sources are refused with a message. Custom
            /// and saved ones are removed from the tree, their file is rewritten, and the list
            /// returns to the root.
            /// </summary>
            public void DeleteSelSource()
            {
                if (-1 != mSelItemIdx && mItems.Count > mSelItemIdx)
                {
                    ItemData vItemData = mItems[mSelItemIdx];
                    if (ItemType.Source == vItemData.mType)
                    {
                        OnlineDataSource vSource = vItemData.mNode.mDataSources[vItemData.mIdx];

                        switch (vSource.mSubType)
                        {
                            case OnlineDataSource.SubType.BuiltIn:
                                new MessageDialog("", Localization.GetString("cannot_delete_built_in_sources"), MessageDialog.Type.OK).Show();
                                break;

                            case OnlineDataSource.SubType.Custom:
                                mSourceTree.DeleteSource(vItemData.mNode, vItemData.mIdx);
                                String vCustFile = FileSysUtils.GetCustomOnlineDataSourceFilename();
                                mSourceTree.SaveToXmlFile(vCustFile, false, true, false);
                                LoadDataSources(mSourceTree.GetRoot());
                                NotifyDataSetChanged();
                                break;

                            case OnlineDataSource.SubType.Saved:
                                // A saved source that an online overlay still uses cannot be
                                // deleted. The match compares the overlay's source name with the
                                // row label, ignoring case.
                                foreach (OnlineRasterOverlay vOverlay in MainActivity.Instance.MainView.GetOnlineOverlays(true))
                                {
                                    if (String.Compare(vOverlay.GetSource().mName, vItemData.mLabel, true) == 0)
                                    {
                                        new MessageDialog("", Localization.GetString("cannot_delete_saved_source_in_use"), MessageDialog.Type.OK).Show();
                                        return;
                                    }
                                }

                                mSourceTree.DeleteSource(vItemData.mNode, vItemData.mIdx);
                                String vSavedFile = FileSysUtils.GetSavedOnlineDataSourceFilename();
                                mSourceTree.SaveToXmlFile(vSavedFile, false, false, true);

                                // The data directory named by mSavedDataName under the saved-data
                                // directory is removed along with the entry.
                                String vPath = FileSysUtils.GetSavedOnlineDataDirectory() + FileSysUtils.GetDirectorySeparator() + vSource.mSavedDataName;
                                if (!String.IsNullOrEmpty(vPath))
                                    FileSysUtils.DeleteDirectory(vPath);

                                LoadDataSources(mSourceTree.GetRoot());
                                NotifyDataSetChanged();
                                break;

                            default:
                                exc.Assert(false);
                                break;
                        }
                    }
                }
            }

            /// <summary>
            /// Uses the first row's node, which every row in the listing shares.
            /// </summary>
            public String GetCurrentGroup()
            {
                if (mItems.Count == 0)
                    return "";

                return OnlineDataSourceTree.GetCurrentGroupPath(mItems[0].mNode);
            }

            /// <summary>
            /// Adds the source to the tree, rewrites the custom file and reloads the root. It then
            /// opens the group named by the source's first group entry and selects the row whose
            /// label equals the source name, so the new source appears selected. mGroupList must
            /// hold at least one entry.
            /// </summary>
            public void AddCustomSource(OnlineDataSource aSource)
            {
                mSourceTree.AddCustomSource(aSource);
                String vCustFile = FileSysUtils.GetCustomOnlineDataSourceFilename();
                mSourceTree.SaveToXmlFile(vCustFile, false, true, false);

                LoadDataSources(mSourceTree.GetRoot());

                for (int vItem = 0; vItem < mItems.Count; vItem++)
                {
                    if (mItems[vItem].mLabel == aSource.mGroupList[0])
                    {
                        // Opening the group replaces mItems, so the inner loop searches that
                        // group's own rows.
                        SetSelItem(vItem);

                        for (int vItem2 = 0; vItem2 < mItems.Count; vItem2++)
                        {
                            if (mItems[vItem2].mLabel == aSource.mName)
                                SetSelItem(vItem2);
                        }
                    }
                }
            }

            public override long GetItemId(int aPosition) { return aPosition; }
            public override ItemData this[int aPosition] { get { return mItems[aPosition]; } }
            public override int Count { get { return mItems.Count; } }
            /// <summary>
            /// Having two view types keeps Android from reusing a group row's recycled view for a
            /// source row, or the reverse, because GetItemViewType reports each row's type.
            /// </summary>
            public override int ViewTypeCount { get { return (int)ItemType.NumTypes; } }
            public override int GetItemViewType(int aPosition) { return (int)mItems[aPosition].mType; }

            /// <summary>
            /// Reuses aConvertView when one is given, since under the view-type rules above it
            /// already has the right layout; otherwise it inflates the group or source layout. Only
            /// source rows show a selected state, through the checked mark.
            /// </summary>
            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                ItemData vItemData = mItems[aPosition];

                View vView = aConvertView;
                if (vView == null)
                {
                    LayoutInflater vInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                    exc.Assert(vInflater != null);

                    vView = vInflater.Inflate(Resource.Layout.view_data_source_item, null);

                    switch (vItemData.mType)
                    {
                        case ItemType.Group:
                            vView = vInflater.Inflate(Resource.Layout.view_data_source_group, null);
                            break;

                        case ItemType.Source:
                            vView = vInflater.Inflate(Resource.Layout.view_data_source_item, null);
                            break;

                        default:
                            exc.Assert(false);
                            break;
                    }
                }

                ImageView vItemImage = vView.FindViewById<ImageView>(Resource.Id.data_source_type);
                vItemImage.SetImageResource(vItemData.mImageResId);
                vItemImage.SetBackgroundColor(AppPalette.ViewBackground);

                bool vItemIsSelected = false;
                if (ItemType.Source == vItemData.mType && mSelItemIdx == aPosition)
                    vItemIsSelected = true;

                switch (vItemData.mType)
                {
                    case ItemType.Group:
                        TextView vGroupNameView = vView.FindViewById<TextView>(Resource.Id.data_source_group_name);
                        vGroupNameView.SetBackgroundColor(vItemIsSelected ? AppPalette.ViewListItemSelected : AppPalette.ViewListItem);
                        vGroupNameView.SetTextColor(AppPalette.ViewListEnabledText);
                        vGroupNameView.Text = vItemData.mLabel;
                        break;

                    case ItemType.Source:
                        CheckedTextView vDataSourceNameView = vView.FindViewById<CheckedTextView>(Resource.Id.data_source_name);
                        vDataSourceNameView.SetBackgroundColor(AppPalette.ViewListItem);
                        vDataSourceNameView.SetTextColor(AppPalette.ViewListEnabledText);
                        vDataSourceNameView.Text = vItemData.mLabel;
                        vDataSourceNameView.Checked = vItemIsSelected;
                        break;

                    default:
                        exc.Assert(false);
                        break;
                }

                return vView;
            }

            /// <summary>
            /// Replaces the rows with the node's subgroups first and its sources after, all
            /// pointing at the node itself. It also updates the up button and clears the selection.
            /// Callers that change a list already on screen follow this with NotifyDataSetChanged.
            /// </summary>
            private void LoadDataSources(OnlineDataSourceTree.Node aNode)
            {
                mItems.Clear();
                mOwner.EnableUpButton(aNode.mParent != null);

                int vGroupIdx = 0;
                foreach (OnlineDataSourceTree.Node vGroupNode in aNode.mSubGroups)
                {
                    mItems.Add(new ItemData(vGroupNode.mGroupName, aNode, ItemType.Group, vGroupIdx, Resource.Drawable.icon_white_folder));
                    vGroupIdx++;
                }

                int vSourceIdx = 0;
                foreach (OnlineDataSource vSource in aNode.mDataSources)
                {
                    mItems.Add(new ItemData(vSource.mName, aNode, ItemType.Source, vSourceIdx, Resource.Drawable.icon_online_data));
                    vSourceIdx++;
                }

                mSelItemIdx = -1;
            }

            private OnlineDataView mOwner;
            private OnlineDataSourceTree mSourceTree;
            private List<ItemData> mItems;
            private int mSelItemIdx;
        }

        private ImageButton mCurrentGroupUp;
        private TextView mCurrentGroupText;
        private SourceAdapter mSourceAdapter;
        private BusyView mBusySpinner;
        /// <summary>
        /// Holds the pending source between the editor and the name dialog, and is null at all
        /// other times.
        /// </summary>
        private OnlineDataSource mCustomSourceToBeAdded;
        /// <summary>
        /// Load options passed from ValidateBounds to the background task, which clears them after
        /// use.
        /// </summary>
        private OnlineDataSource.LoadBoundsOptions mLoadBoundsOptions;
    }

}

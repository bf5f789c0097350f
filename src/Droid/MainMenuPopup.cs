/*
 * Builds and shows the app's main menu as an Android popup window tied to an anchor view, listing
 * ten map and app actions. When the popup is constructed, the nested adapter reads whether a map
 * is loaded and whether it is read-only, and those two flags decide which rows are enabled; the
 * popup width is then set from the widest label measured off-screen. Tapping an enabled row goes
 * through OnOption, which switches on the row's RowContent tag to one handler and then dismisses
 * the menu. Handlers first check conditions such as an expired trial, an active GPS track
 * recording, a pending feature creation, unsaved changes or a missing pro license, and show a
 * message dialog and stop when one fails. Otherwise they open a full-screen view or a secondary
 * popup placed at the anchor's horizontal screen position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using WelvaZo.Core;

using Java.IO;

namespace WelvaZo.Droid
{
    //*******************************************************************************
    // MainMenuPopup
    //*******************************************************************************
    public class MainMenuPopup : Android.Widget.PopupWindow
    {
        //     struct: ItemData
        //********************************************
        private struct ItemData
        {
            /// <summary>
            /// Pairs a localized label with its enabled state and the RowContent tag that OnOption
            /// switches on, so the tag, not the row position, decides which action runs.
            /// </summary>
            public ItemData(String aLabel, bool aEnabled, RowContent aRowContent)
            {
                mLabel      = aLabel;
                mEnabled    = aEnabled;
                mRowContent = aRowContent;
            }

            public String mLabel;
            public bool   mEnabled;
            public RowContent mRowContent;
        }

        //     enum: RowContent
        //********************************************
        private enum RowContent
        {
            /// <summary>
            /// Tags each menu action apart from its display order, so rows can be reordered in the
            /// adapter without changing the dispatch in OnOption.
            /// </summary>
            LoadMapFile,
            AddLayersFromFile,
            AddOnlineLayer,
            SaveMap,
            ImportMap,
            ExportMap,
            UnloadMap,
            AdvancedGPS,
            AppConfiguration,
            AppInformation
        };

        //     class: OptionsAdapter
        //********************************************
        private class OptionsAdapter : BaseAdapter<ItemData>
        {
            //********************************************
            public OptionsAdapter()
            {
                // The item list is built once per adapter, so enabled states reflect the map state
                // at the moment the popup is constructed and are not refreshed while it stays
                // open.
                mItems = new List<ItemData>();

                bool bMapLoaded, bMapReadOnly;
                bMapLoaded   = MainActivity.Instance.MainView.IsDataLoaded();
                bMapReadOnly = MainActivity.Instance.MainView.IsReadOnly();
                // Open, add online layer, advanced GPS, configuration and information are always
                // enabled; add layers and unload need a loaded map; save and export need a loaded,
                // writable map; import is enabled only when no map is loaded. For example, with a
                // read-only map loaded, save, export and import are greyed out while unload stays
                // enabled.
                mItems.Add(new ItemData(Localization.GetString("open_map_file"),
                                        true, RowContent.LoadMapFile));
                mItems.Add(new ItemData(Localization.GetString("add_layers_from_file"),
                                        bMapLoaded, RowContent.AddLayersFromFile));
                mItems.Add(new ItemData(Localization.GetString("add_online_data_layer"),
                                        true, RowContent.AddOnlineLayer));
                mItems.Add(new ItemData(Localization.GetString("save_map_to_file"),
                                        bMapLoaded && !bMapReadOnly, RowContent.SaveMap));
                mItems.Add(new ItemData(Localization.GetString("import_map_file"),
                                        !bMapLoaded, RowContent.ImportMap));
                mItems.Add(new ItemData(Localization.GetString("export_map_file"),
                                        bMapLoaded && !bMapReadOnly, RowContent.ExportMap));
                mItems.Add(new ItemData(Localization.GetString("unload_map"),
                                        bMapLoaded, RowContent.UnloadMap));
                mItems.Add(new ItemData(Localization.GetString("advanced_gps"),
                                        true, RowContent.AdvancedGPS));
                mItems.Add(new ItemData(Localization.GetString("app_configuration"),
                                        true, RowContent.AppConfiguration));
                mItems.Add(new ItemData(Localization.GetString("app_information"),
                                        true, RowContent.AppInformation));
            }

            //********************************************
            // GetMinimumWidth
            //********************************************
            public int GetMinimumWidth()
            {
                int nMinimumWidth = 0;
                // An unattached TextView given the same point size that GetView applies to real
                // rows yields a Paint whose measurements match the displayed labels; if the two
                // sizes differ, the computed width no longer fits the text.
                TextView pDummyView = new TextView(MainActivity.Instance);
                pDummyView.SetTextSize(Android.Util.ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt);
                Android.Graphics.Rect pTextRect = new Android.Graphics.Rect();

                foreach(ItemData pData in mItems)
                {
                    // Get bounds of menu text and pad for ">" icon, text/icon padding, and left|right view margin
                    String sMenuText = pData.mLabel + "0000";
                    // The same Rect is overwritten on each pass with the pixel bounds of the
                    // padded label, so only the running maximum below survives.
                    pDummyView.Paint.GetTextBounds(sMenuText, 0, sMenuText.Length, pTextRect);
                    // Keeps the widest label seen so far; labels measuring 180 and 240 pixels
                    // leave 240.
                    nMinimumWidth = Math.Max(pTextRect.Width(), nMinimumWidth);
                }

                // The result is in pixels and becomes the popup Width; with no items it would be
                // 0.
                return nMinimumWidth;
            }

            //********************************************
            public override long       GetItemId(int aPosition){ return aPosition; }
            /// <summary>
            /// OnOption reads the RowContent tag through this indexer using the clicked position.
            /// </summary>
            public override ItemData   this[int aPosition]   { get { return mItems[aPosition]; } }
            public override int        Count                 { get { return mItems.Count; } }
            /// <summary>
            /// Returning false here makes the ListView treat the row as not clickable, so OnOption
            /// is not raised for disabled rows; the grey text set in GetView is only the visual
            /// side of this.
            /// </summary>
            public override bool       IsEnabled(int aPosition) { return mItems[aPosition].mEnabled; }

            //********************************************
            // GetView
            //********************************************
            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                ItemData pItem = mItems[aPosition];
                View     pView = aConvertView;

                // A new row is inflated only when the ListView offers no recycled one; a recycled
                // row still carries the previous label, colour and size, which is why all three
                // are set below on every call.
                if(pView == null)
                {
                    LayoutInflater pInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                    exc.Assert(pInflater != null, "D:\\Development\\SELVOVAN\\GMM_Trunk\\WelvaZo.Android\\MainMenuPopup.cs", "GetView", 229);
                    pView = pInflater.Inflate(Resource.Layout.MainMenuPopupRow, null);
                }

                TextView pLabel = pView.FindViewById<TextView>(Resource.Id.RowLabel);
                pLabel.Text = pItem.mLabel;
                // Enabled rows use the enabled text colour and disabled rows the disabled one,
                // matching what IsEnabled reports for the same position.
                pLabel.SetTextColor(pItem.mEnabled ?
                                        AppPalette.PopupListEnabledText :
                                        AppPalette.PopupListDisabledText);
                pLabel.SetTextSize(Android.Util.ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt);

                return pView;
            }

            private List<ItemData> mItems;
        };

        //********************************************
        //     Constructor
        //********************************************
        public MainMenuPopup(View aAnchorView) : base(MainActivity.Instance)
        {
            // The anchor is stored for the save, export, advanced GPS and information handlers,
            // which take their horizontal position from it and do nothing when it is null.
            mAnchorView = aAnchorView;

            LayoutInflater pInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(pInflater != null, "D:\\Development\\SELVOVAN\\GMM_Trunk\\WelvaZo.Android\\MainMenuPopup.cs", ".ctor", 260);
            View pView = pInflater.Inflate(Resource.Layout.MainMenuPopup, null);
            ContentView = pView;
            // Both sizes start as wrap content; the width is replaced after the adapter exists,
            // while the height stays wrap content.
            Width  = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent;
            // A focusable PopupWindow takes input focus from the activity window, so key events
            // such as back go to the popup while it is shown.
            Focusable = true;
            SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(AppPalette.PopupBackground));

            // Setup controls
            ListView pList = ContentView.FindViewById<ListView>(Resource.Id.MainMenuListView);
            // The list divider colour and height come from the shared palette so this menu looks
            // like the other popup lists.
            pList.Divider        = new Android.Graphics.Drawables.ColorDrawable(AppPalette.PopupListDivider);
            pList.DividerHeight  = AppPalette.ListViewDividerHeight;
            // Creating the adapter here is the point where the loaded and read-only flags are
            // read, so the row states are fixed when the popup is built.
            mOptionsAdapter      = new OptionsAdapter();
            pList.Adapter        = mOptionsAdapter;
            // Clicks on enabled rows are routed to OnOption, which dispatches by row tag and then
            // dismisses this popup.
            pList.ItemClick     += new EventHandler<AdapterView.ItemClickEventArgs>(OnOption);

            // Must come after the adapter is created, since the width is measured from its item
            // labels; it overrides the earlier wrap-content width.
            Width = mOptionsAdapter.GetMinimumWidth();
            // Each construction counts as one view of this menu for usage reporting.
            WelvaZo.Core.Map.UsageTracker.ReportPageView("MainMenuPopup");
        }

    //     Methods: Event Handlers
        //********************************************
        // OnOption [event]
        //********************************************
        private void OnOption(object aSender, AdapterView.ItemClickEventArgs aArgs)
        {
            // Dispatches on the tag stored in the clicked item rather than on the position, so the
            // switch does not depend on row order.
            switch(mOptionsAdapter[aArgs.Position].mRowContent)
            {
                case RowContent.LoadMapFile:
                    OnLoadMapFile();
                    break;

                case RowContent.AddLayersFromFile:
                    OnAddLayersFromFile();
                    break;

                case RowContent.AddOnlineLayer:
                    OnAddOnlineLayer();
                    break;

                case RowContent.SaveMap:
                    OnSaveMap();
                    break;

                case RowContent.ImportMap:
                    OnImportMap();
                    break;

                case RowContent.ExportMap:
                    OnExportMap();
                    break;

                case RowContent.UnloadMap:
                    OnUnloadMap();
                    break;

                case RowContent.AdvancedGPS:
                    OnAdvancedGPS();
                    break;

                case RowContent.AppConfiguration:
                    OnAppConfiguration();
                    break;

                case RowContent.AppInformation:
                    OnAppInformation();
                    break;

                default:
                    // Every current RowContent value has a case, so this branch is reached only if
                    // a new tag is added without a handler.
                    exc.Assert(false, "D:\\Development\\SELVOVAN\\GMM_Trunk\\WelvaZo.Android\\MainMenuPopup.cs", "OnOption", 341);
                    break;
            }

            // Runs after every handler, including ones that returned early after showing a dialog;
            // dialogs and popups opened by handlers are separate windows and stay on screen.
            Dismiss();
        }

        // OnLoadMapFile
        //********************************************
        private void OnLoadMapFile()
        {
            // Verify not expired trial version
            if(MainActivity.Instance.MainView.BlockOnExpiredVersion())
            {
                // When the expiry check reports true, the load is abandoned without showing the
                // map menu.
                return;
            }

            // Verify not recording GPS track
            if(MainActivity.Instance.IsGpsTrackRecordingActive())
            {
                // The dialog has an empty title and only an OK button; loading is refused for as
                // long as a GPS track is being recorded.
                MessageDialog pMessageBox = new MessageDialog("",
                                                                Localization.GetString("cannot_load_while_tracking"),
                                                                MessageDialog.Type.OK);
                pMessageBox.Show();
                return;
            }

            //show map menu popup
            ShowMapMenu(true);
        }

        // OnAddLayersFromFile
        //********************************************
        private void OnAddLayersFromFile()
        {
            // Verify pro module license
            if(ProModule.IsLicenseValid())
            {
                // Verify not expired trial version
                if(MainActivity.Instance.MainView.BlockOnExpiredVersion())
                {
                    return;
                }

                // Passing false keeps the current map loaded so the chosen file is added as layers
                // instead of replacing it; the license is checked before the trial expiry here.
                ShowMapMenu(false);
            }
            else
            {
                // Without a valid pro license the expiry check is skipped and only this
                // explanatory dialog is shown.
                MessageDialog pMessageBox = new MessageDialog(Localization.GetString("pro_module"),
                                                                Localization.GetString("pm_required_add_layers"),
                                                                MessageDialog.Type.OK);
                pMessageBox.Show();
            }
        }

        // ShowMapMenu
        //********************************************
        private void ShowMapMenu(bool aUnloadCurrentBeforeLoad)
        {
            // The flag is passed on to the map menu view, true when opening a new map replaces the
            // current one and false when layers are added.
            MapMenuView pMenu = new MapMenuView(aUnloadCurrentBeforeLoad);

            pMenu.Width   = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            // The view covers the screen below the status bar; a 1920-pixel-high display with a
            // 72-pixel status bar gives a height of 1848.
            pMenu.Height  = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels
                                    - MainActivity.Instance.GetStatusBarHeight();
            // Centered over the main view with no offset, so the full-width view starts at the
            // left edge.
            pMenu.ShowAtLocation(MainActivity.Instance.MainView, GravityFlags.Center, 0, 0);
        }

        // OnAddOnlineLayer
        //********************************************
        private void OnAddOnlineLayer()
        {
            // Verify not expired trial version
            if(MainActivity.Instance.MainView.BlockOnExpiredVersion())
            {
                return;
            }

            // Sized the same way as the map menu, full width and screen height minus the status
            // bar.
            OnlineDataView pMenu = new OnlineDataView();
            pMenu.Width   = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            pMenu.Height  = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels
                                    - MainActivity.Instance.GetStatusBarHeight();
            // No gravity with zero offsets places the view at the top-left of the screen.
            pMenu.ShowAtLocation(pMenu.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        // OnSaveMap
        //********************************************
        private void OnSaveMap()
        {
            // Verify map loaded
            if(!MainActivity.Instance.MainView.IsDataLoaded())
            {
                // Returns without a message when no map is loaded; the row is normally disabled in
                // that state anyway.
                return;
            }

            // Verify not recording GPS track
            if(MainActivity.Instance.IsGpsTrackRecordingActive())
            {
                // The tracking check comes before the digitizing check, so when both apply only
                // the tracking message is shown.
                MessageDialog pMessageBox = new MessageDialog("",
                                                            Localization.GetString("cannot_save_while_tracking"),
                                                            MessageDialog.Type.OK);
                pMessageBox.Show();
                return;
            }

            // Verify not digitizing
            if(MainActivity.Instance.MainView.FeatureEditController_IsFeatureCreatePending())
            {
                // A pending feature creation also blocks saving, with its own message.
                MessageDialog pMessageBox = new MessageDialog("",
                                                            Localization.GetString("cannot_save_while_digitizing"),
                                                            MessageDialog.Type.OK);
                pMessageBox.Show();
                return;
            }

            // Show popup to select which format to save
            if(mAnchorView != null)
            {
                SaveMenuPopup    pPopup = new SaveMenuPopup();
                // GetLocationOnScreen fills this two-element array with the anchor's x and y in
                // screen pixels; only x is used.
                int[]            aLoc   = new int[2];
                mAnchorView.GetLocationOnScreen(aLoc);
                int              nX     = aLoc[0];
                // The vertical offset is the bottom toolbar height rather than the anchor's y;
                // with an anchor at x 24 and a 120-pixel toolbar, the popup's top-left lands at
                // (24, 120) from the screen's top-left.
                int              nY     = MainActivity.Instance.GetBottomToolbarHeight();
                pPopup.ShowAtLocation(pPopup.ContentView, GravityFlags.Left | GravityFlags.Top, nX, nY);
            }
        }

        // OnImportMap
        //********************************************
        private void OnImportMap()
        {
            // Import has no checks here; it is enabled only when no map is loaded, and the work is
            // passed to the activity.
            MainActivity.Instance.ImportFileLocation();
        }

        // OnExportMap
        //********************************************
        private void OnExportMap()
        {
            // Verify map loaded
            if(!MainActivity.Instance.MainView.IsDataLoaded())
            {
                return;
            }

            // Verify not recording GPS track
            if(MainActivity.Instance.IsGpsTrackRecordingActive())
            {
                MessageDialog pMessageBox = new MessageDialog("",
                                                                Localization.GetString("cannot_export_while_tracking"),
                                                                MessageDialog.Type.OK);
                pMessageBox.Show();
                return;
            }

            // Verify not digitizing
            if(MainActivity.Instance.MainView.FeatureEditController_IsFeatureCreatePending())
            {
                MessageDialog pMessageBox = new MessageDialog("",
                                                                Localization.GetString("cannot_export_while_digitizing"),
                                                                MessageDialog.Type.OK);
                pMessageBox.Show();
                return;
            }

            // Verify map has been saved
            if(MainActivity.Instance.MainView.IsModified())
            {
                // Export is refused while the map has unsaved changes, so the user must save
                // first; this check comes last, after loaded, tracking and digitizing.
                MessageDialog pMessageBox = new MessageDialog("",
                                                              Localization.GetString("save_before_export"),
                                                              MessageDialog.Type.OK);
                pMessageBox.Show();
                return;
            }

            // Show popup to select which format to export
            if(mAnchorView != null)
            {
                // The export format popup uses the same placement as the save popup: anchor x and
                // bottom toolbar height as y.
                ExportMenuPopup  pPopup = new ExportMenuPopup();
                int[]            aLoc   = new int[2];
                mAnchorView.GetLocationOnScreen(aLoc);
                int              nX     = aLoc[0];
                int              nY     = MainActivity.Instance.GetBottomToolbarHeight();
                pPopup.ShowAtLocation(pPopup.ContentView, GravityFlags.Left | GravityFlags.Top, nX, nY);
            }
        }

        // OnUnloadMap
        //********************************************
        private void OnUnloadMap()
        {
            // Verify not recording GPS track
            if(MainActivity.Instance.IsGpsTrackRecordingActive())
            {
                // Unload is the only map action here that checks tracking without checking whether
                // a map is loaded.
                MessageDialog pMessageBox = new MessageDialog("",
                                                                Localization.GetString("cannot_unload_while_tracking"),
                                                                MessageDialog.Type.OK);
                pMessageBox.Show();
                return;
            }

            // Unload basemap
            String sFilename       = FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetCurrentFilename(), true);
            // Both names are reduced by FileSysUtils.GetFileName with the same flag so they
            // compare on equal terms.
            String sStartFilename  = FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetStartupFilename(), true);
            // Confirmation is asked only when the current file differs from the startup file and
            // has changes; an unmodified map, or the startup file itself, is unloaded without
            // asking.
            if(sFilename.CompareTo(sStartFilename) != 0 && MainActivity.Instance.MainView.IsModified())
            {
                // The Yes/No answer arrives later through OnVerifyUnloadMapComplete, after this
                // popup has already been dismissed; the callback only uses the activity, not this
                // popup's fields.
                MessageDialog pMessageBox = new MessageDialog("",
                                                                Localization.GetString("unload_and_lose_changes"),
                                                                MessageDialog.Type.YesNo,
                                                                false, 0, OnVerifyUnloadMapComplete);
                pMessageBox.Show();
            }
            else
            {
                // Calling the callback with Yes makes both paths unload through the same method.
                OnVerifyUnloadMapComplete(MessageDialog.ReturnCode.Yes, 0);
            }
        }

        // OnVerifyUnloadMapComplete
        //********************************************
        private void OnVerifyUnloadMapComplete(MessageDialog.ReturnCode aCode, int aInstance)
        {
            // No, or any code other than Yes, leaves the map loaded.
            if(aCode == MessageDialog.ReturnCode.Yes)
            {
                MainActivity.Instance.MainView.UnloadFile();
            }
        }

        // OnAdvancedGPS
        //********************************************
        private void OnAdvancedGPS()
        {
            // Advanced GPS checks only the pro license; unlike adding layers, it does not check
            // the trial expiry.
            if(!ProModule.IsLicenseValid())
            {
                MessageDialog pMessageBox = new MessageDialog(Localization.GetString("pro_module"),
                                                              Localization.GetString("pm_required_adv_gps"),
                                                              MessageDialog.Type.OK);
                pMessageBox.Show();
                return;
            }


            // Show popup to access advanced GPS functions
            if(mAnchorView != null)
            {
                // Uses the same placement as the other secondary popups: anchor x and bottom
                // toolbar height as y.
                AdvancedGpsMenuPopup pPopup = new AdvancedGpsMenuPopup();
                int[]                aLoc   = new int[2];
                mAnchorView.GetLocationOnScreen(aLoc);
                int                  nX     = aLoc[0];
                int                  nY     = MainActivity.Instance.GetBottomToolbarHeight();
                pPopup.ShowAtLocation(pPopup.ContentView, GravityFlags.Left | GravityFlags.Top, nX, nY);
            }
        }

        // OnAppConfiguration
        //********************************************
        private void OnAppConfiguration()
        {
            // Show app configuration screen
            ConfigurationView pMenu = new ConfigurationView();
            // Configuration opens with no checks, sized full width and screen height minus the
            // status bar, at the top-left.
            pMenu.Width   = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            pMenu.Height  = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels
                                    - MainActivity.Instance.GetStatusBarHeight();
            pMenu.ShowAtLocation(pMenu.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        // OnAppInformation
        //********************************************
        private void OnAppInformation()
        {
            // Show popup with app information options
            if(mAnchorView != null)
            {
                // The information popup also receives the anchor, unlike the save, export and GPS
                // popups.
                InfoMenuPopup    pPopup = new InfoMenuPopup(mAnchorView);
                int[]            aLoc   = new int[2];
                mAnchorView.GetLocationOnScreen(aLoc);
                int              nX     = aLoc[0];
                int              nY     = MainActivity.Instance.GetBottomToolbarHeight();
                pPopup.ShowAtLocation(pPopup.ContentView, GravityFlags.Left | GravityFlags.Top, nX, nY);
            }
        }

        //*** Member variables
        private View            mAnchorView;
        /// <summary>
        /// Kept so OnOption can read the tag of the clicked row from the same adapter the list
        /// displays.
        /// </summary>
        private OptionsAdapter  mOptionsAdapter;
    }
}

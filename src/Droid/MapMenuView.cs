/*
 * Shows a popup that lets the user browse folders for map files, open one, and run per-file
 * actions such as info, copy, rename, delete, share, email and upload. The constructor builds and
 * colours the toolbar and list, then sets mCurrentDirectoryPath and calls UpdateDirectory.
 * UpdateDirectory checks that the folder still exists, shows it, hands it to BrowseItemAdapter,
 * and stores it in Configuration.AndroidMapDirectory. The adapter rebuilds its rows only when the
 * path changes. Row clicks are routed by ItemType, and the per-file actions run from a
 * MapMenuPopup on each file row. MainView processing is switched off in the constructor and
 * switched back on in the Dismiss override, so every way of closing must pass through Dismiss.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Java.Nio.Channels;
using AndroidX.Activity;
using AndroidX.Core.Content;

using AndroidX.Core.App;

using WelvaZo.Core;

using File = System.IO.File;
using String = System.String;
using Bitmap = Android.Graphics.Bitmap;

namespace WelvaZo.Droid
{
    using static WelvaZo.Core.Map;
    /// <summary>
    /// Popup window sized to its content; a single instance owns one adapter and one current folder
    /// for as long as it is shown.
    /// </summary>
    public class MapMenuView : PopupWindow
    {
        /// <summary>
        /// Chooses how a file row loads: when true, the current map is unloaded first, after an
        /// optional discard confirmation; when false, the path goes straight to LoadFile.
        /// </summary>
        private bool                        mUnloadCurrentBeforeLoad;
        private RelativeLayout              mLayoutRoot;
        /// <summary>
        /// Hidden under scoped storage. Otherwise the adapter switches it on and off through
        /// EnableDirectoryUpButton, depending on whether the list shows the storage root level.
        /// </summary>
        private ImageButton                 mCurrentDirectoryUp;
        private TextView                    mCurrentDirectoryText;
        private BrowseItemAdapter           mBrowseItemAdapter;
        /// <summary>
        /// Folder the menu is showing. Every change is followed by UpdateDirectory, which may
        /// replace it with FileSysUtils.StoragePath and writes it to Configuration.
        /// </summary>
        private string                      mCurrentDirectoryPath;

        /// <summary>
        /// One list row. Directory rows carry a folder path and the folder bitmap. File rows carry
        /// a file path, a FileType and a thumbnail. Info rows carry only message text in mLabel,
        /// with an empty path and a null image.
        /// </summary>
        private struct ItemData
        {
            public ItemType     mType;
            public string       mLabel;
            public string       mPath;
            public FileType     mFileType;
            public Bitmap       mImage;

            public ItemData(ItemType aType, string aLabel, string aPath, FileType aFileType, Bitmap aImage)
            {
                mType        = aType;
                mLabel       = aLabel;
                mPath        = aPath;
                mFileType    = aFileType;
                mImage       = aImage;
            }
        }

        /// <summary>
        /// Must run before any row is shown. It sets the main-view flag that Dismiss clears, wires
        /// every control, and loads the first folder.
        /// </summary>
        public MapMenuView(bool aUnloadCurrentBeforeLoad) : base(MainActivity.Instance)
        {
            mUnloadCurrentBeforeLoad = aUnloadCurrentBeforeLoad;

            // Disable MainView processing to update UI navigation and to push touch
            // events to MapMenuView.
            MainActivity.Instance.MainView.SetMapMenuShowing(true);

            // The inflater is needed for the whole layout, so a null here is asserted rather than
            // handled.
            LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Service.LayoutInflaterService);
            exc.Assert(null != inflater);
            View layout = inflater.Inflate(Resource.Layout.mapmenu_view, null);

            // WrapContent sizes the popup to its layout. Focusable lets the popup take input focus
            // away from the activity underneath.
            ContentView        = layout;
            Width              = ViewGroup.LayoutParams.WrapContent;
            Height             = ViewGroup.LayoutParams.WrapContent;
            Focusable          = true;
            SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            // Read once, this decides which navigation is wired. Under scoped storage the up
            // button is hidden and the folder text and change-folder button open MapFolderView.
            // Without it, the up button walks parent folders.
            bool bScopedStorage = MainActivity.Instance.IsScopedStorage();

            mLayoutRoot        = ContentView.FindViewById<RelativeLayout>(Resource.Id.layout_root);
            mLayoutRoot.SetBackgroundColor(AppPalette.ViewBackground);

            ContentView.FindViewById<View>(Resource.Id.toolbar).SetBackgroundColor(AppPalette.ToolBarBackground);
            View backButton = ContentView.FindViewById<ImageButton>(Resource.Id.btn_back);
            backButton.SetBackgroundColor(AppPalette.ButtonBackground);
            backButton.Click += OnBack;
            TextView titleText = ContentView.FindViewById<TextView>(Resource.Id.title_text);
            titleText.SetBackgroundColor(AppPalette.ToolBarBackground);
            titleText.SetTextColor(AppPalette.ToolBarTextColor);
            titleText.Text = Localization.GetString("maps");
            // Tapping the title closes the menu just as the back button does.
            titleText.Click += OnBack;

            ContentView.FindViewById<View>(Resource.Id.toolbar1).SetBackgroundColor(AppPalette.ToolBarBackground);
            View downloadButton = ContentView.FindViewById<ImageButton>(Resource.Id.btn_download);
            downloadButton.SetBackgroundColor(AppPalette.ButtonBackground);
            downloadButton.Click += OnDownload;
            downloadButton.LongClick += OnDownloadTooltip;

            ContentView.FindViewById<View>(Resource.Id.layout_current_directory).SetBackgroundColor(AppPalette.ViewHeaderBackground);
            mCurrentDirectoryUp = ContentView.FindViewById<ImageButton>(Resource.Id.btn_directory_up);
            mCurrentDirectoryUp.SetBackgroundColor(AppPalette.ButtonBackground);
            // Visibility is fixed here, while enabled state and tint change later through
            // EnableDirectoryUpButton.
            mCurrentDirectoryUp.Visibility = bScopedStorage ? ViewStates.Gone : ViewStates.Visible;
            mCurrentDirectoryUp.Click += OnDirectoryUp;
            mCurrentDirectoryUp.LongClick += OnDirectoryUpTooltip;

            if (bScopedStorage)
            {
                ImageView changeDirectoryButton = ContentView.FindViewById<ImageView>(Resource.Id.btn_change_directory);
                changeDirectoryButton.Click += OnChangeDirectory;
                changeDirectoryButton.LongClick += OnChangeDirectoryTooltip;
            }

            mCurrentDirectoryText = ContentView.FindViewById<TextView>(Resource.Id.text_current_directory);
            mCurrentDirectoryText.SetBackgroundColor(AppPalette.ViewHeaderBackground);
            mCurrentDirectoryText.SetTextColor(AppPalette.ViewHeaderText);
            if (bScopedStorage)
            {
                mCurrentDirectoryText.Click     += OnChangeDirectory;
                mCurrentDirectoryText.LongClick += OnChangeDirectoryTooltip;
            }

            // Dividers are styled here because each row view is inflated fresh in GetView.
            ListView browseListView = ContentView.FindViewById<ListView>(Resource.Id.list_browse);
            browseListView.Divider        = new ColorDrawable(AppPalette.ViewListDivider);
            browseListView.DividerHeight  = AppPalette.ListViewDividerHeight;

            // The adapter must exist before UpdateDirectory, which passes the path to it.
            mBrowseItemAdapter = new MapMenuView.BrowseItemAdapter(this);
            browseListView.Adapter = mBrowseItemAdapter;
            browseListView.ItemClick += OnBrowseItemClicked;

            // Starting folder; UpdateDirectory below may swap it for StoragePath if the folder is
            // gone.
            mCurrentDirectoryPath = FileSysUtils.GetMapDirectory();
            UpdateDirectory();

            UsageTracker.ReportPageView("MapMenuView");
        }

        /// <summary>
        /// Called by the adapter on every rebuild: false at the StoragePath level, true in any real
        /// folder. The tint is changed together with Enabled so the icon also looks disabled.
        /// </summary>
        public void EnableDirectoryUpButton(bool aEnable)
        {
            mCurrentDirectoryUp.Enabled = aEnable;
            mCurrentDirectoryUp.SetColorFilter(aEnable ? AppPalette.ButtonTintEnabled : AppPalette.ButtonTintDisabled);
        }

        /// <summary>
        /// Acts on the tapped row according to its ItemType: Directory navigates, Info opens
        /// AboutView, File loads the map.
        /// </summary>
        private void OnBrowseItemClicked(object aSender, AdapterView.ItemClickEventArgs aArgs)
        {
            // The position indexes the adapter's current rows, which are replaced whenever the
            // folder changes.
            ItemData data = mBrowseItemAdapter[aArgs.Position];
            switch (data.mType)
            {
                case ItemType.Directory:
                    // Entering a folder is simply a path change followed by the usual refresh.
                    mCurrentDirectoryPath = data.mPath;
                    UpdateDirectory();
                    break;

                // The Info row opens AboutView at full screen width and at screen height minus the
                // status bar. The map menu stays open underneath.
                case ItemType.Info:
                    AboutView about = new AboutView();
                    about.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
                    about.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
                    about.ShowAtLocation(about.ContentView, GravityFlags.NoGravity, 0, 0);
                    break;

                case ItemType.File:
                    if (mUnloadCurrentBeforeLoad)
                    {
                        // Compares the file names, taken with GetFileName(..., true), of the
                        // loaded map and the Getting Started package. The discard prompt appears
                        // only when the loaded map is not Getting Started and IsModified reports
                        // changes; every other case goes straight through OnConfirmUnloadLoad with
                        // Yes.
                        string currentMapFilename = FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetCurrentFilename(), true);
                        string startupFilename    = FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetStartupFilename(), true);
                        if (0 != currentMapFilename.CompareTo(startupFilename) && MainActivity.Instance.MainView.IsModified())
                        {
                            // The row position rides along as the dialog's context and comes back
                            // in OnConfirmUnloadLoad, which looks up the path at that time.
                            MessageDialog dialog = new MessageDialog("", Localization.GetString("load_map_and_lose_changes"), MessageDialog.Type.YesNo, false, aArgs.Position, new MessageDialog.Complete(OnConfirmUnloadLoad));
                            dialog.Show();
                        }
                        else
                        {
                            OnConfirmUnloadLoad(MessageDialog.ReturnCode.Yes, aArgs.Position);
                        }
                    }
                    else
                    {
                        // Without unloading, the clicked path is passed straight to LoadFile and
                        // the menu closes.
                        MainActivity.Instance.MainView.LoadFile(data.mPath);
                        Close();
                    }
                    break;

                default:
                    // Only the three ItemType values are ever added to the list, so any other
                    // value is asserted.
                    exc.Assert(false);
                    break;
            }
        }

        /// <summary>
        /// On Yes, it unloads only when IsDataLoaded is true, then loads the row at aPosition.
        /// Close runs for any return code, so answering No also dismisses the menu without loading.
        /// </summary>
        private void OnConfirmUnloadLoad(MessageDialog.ReturnCode aCode, int aPosition)
        {
            if (MessageDialog.ReturnCode.Yes == aCode)
            {
                if (MainActivity.Instance.MainView.IsDataLoaded())
                    MainActivity.Instance.MainView.UnloadFile();
                // The path is read from the adapter when the dialog completes, so the list must
                // still hold the same rows as when the row was tapped.
                MainActivity.Instance.MainView.LoadFile(mBrowseItemAdapter[aPosition].mPath);
            }
            Close();
        }

        /// <summary>
        /// Steps up one level. Either storage root goes to the StoragePath level, which lists the
        /// roots. Any other path loses its last "/" segment, for example "/a/maps/old" becomes
        /// "/a/maps". A path with no "/" is left unchanged.
        /// </summary>
        private void OnDirectoryUp(object aSender, EventArgs aArgs)
        {
            if (FileSysUtils.InternalStoragePath == mCurrentDirectoryPath ||
                FileSysUtils.ExternalStoragePath == mCurrentDirectoryPath)
            {
                mCurrentDirectoryPath = FileSysUtils.StoragePath;
                UpdateDirectory();
            }
            else
            {
                // Only "/" is searched for, so the split matches forward-slash paths only.
                int i = mCurrentDirectoryPath.LastIndexOf("/");
                if (-1 != i)
                {
                    mCurrentDirectoryPath = mCurrentDirectoryPath.Substring(0, i);
                    UpdateDirectory();
                }
            }
        }

        private void OnDirectoryUpTooltip(object aSender, View.LongClickEventArgs aArgs)
        {
            MainActivity.Instance.ShowTooltip(aSender, Localization.GetString("up_to_parent_folder"));
        }

        /// <summary>
        /// Wired only under scoped storage. It opens MapFolderView centered, at screen width and at
        /// height minus the status bar, and the result arrives in OnMapFolderSelectComplete.
        /// </summary>
        private void OnChangeDirectory(object aSender, EventArgs aArgs)
        {
            Console.WriteLine("Show MapFolderView");
            MapFolderView folder = new MapFolderView(new MapFolderView.SelectComplete(OnMapFolderSelectComplete));
            folder.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            folder.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            folder.ShowAtLocation(folder.ContentView, GravityFlags.Center, 0, 0);
        }

        /// <summary>
        /// The callback only reports whether a change happened. The new folder is then read from
        /// Configuration.AndroidMapDirectory and refreshed through UpdateDirectory.
        /// </summary>
        private void OnMapFolderSelectComplete(bool aIsModified)
        {
            if (aIsModified)
            {
                mCurrentDirectoryPath = Configuration.AndroidMapDirectory;
                UpdateDirectory();
            }
        }

        private void OnChangeDirectoryTooltip(object aSender, View.LongClickEventArgs aArgs)
        {
            MainActivity.Instance.ShowTooltip(aSender, Localization.GetString("change_map_folder"));
        }

        /// <summary>
        /// Back goes through Close, so the map underneath is redrawn before dismissal.
        /// </summary>
        private void OnBack(object aSender, EventArgs aArgs)
        {
            Close();
        }

        /// <summary>
        /// Hands off to the activity's import flow and closes at once. The list is not refreshed
        /// here; it is rebuilt when the menu is next opened.
        /// </summary>
        public void OnDownload(object aSender, EventArgs aArgs)
        {
            MainActivity.Instance.ImportFileLocation();
            Close();
        }

        public void OnDownloadTooltip(object aSender, View.LongClickEventArgs aArgs)
        {
            MainActivity.Instance.ShowTooltip(aSender, Localization.GetString("import_file_to_map_folder"));
        }

        /// <summary>
        /// Applies mCurrentDirectoryPath: it falls back to StoragePath if the folder no longer
        /// exists, updates the header text, rebuilds the adapter, and persists the folder. The
        /// StoragePath fallback is persisted too.
        /// </summary>
        private void UpdateDirectory()
        {
            if (false == FileSysUtils.DirectoryExists(mCurrentDirectoryPath))
            {
                // In case directory was unmounted or lost permissions
                mCurrentDirectoryPath = FileSysUtils.StoragePath;
            }
            mCurrentDirectoryText.Text = FileSysUtils.GetFriendlyPath(mCurrentDirectoryPath);
            // The adapter ignores a path equal to the one it already holds, so calling this twice
            // with the same folder costs nothing.
            mBrowseItemAdapter.SetCurrentDirectoryPath(mCurrentDirectoryPath);

            // Written only when the value differs, so Configuration is not set again for the same
            // folder.
            if (Configuration.AndroidMapDirectory != mCurrentDirectoryPath)
            {
                Configuration.AndroidMapDirectory = mCurrentDirectoryPath;
            }

        }

        /// <summary>
        /// In-menu exit: it asks MainView for a redraw (false, false, true) before Dismiss restores
        /// main-view processing.
        /// </summary>
        private void Close()
        {
            // Requests a redraw of the map underneath; Dismiss re-enables main view processing.
            MainActivity.Instance.MainView.RedrawNeeded(false, false, true);
            Dismiss();
        }

        /// <summary>
        /// Overridden rather than folded into Close so that any call to Dismiss clears the flag set
        /// in the constructor, not only calls from Close.
        /// </summary>
        public override void Dismiss()
        {
            MainActivity.Instance.MainView.SetMapMenuShowing(false);
            base.Dismiss();
        }

        /// <summary>
        /// Holds the rows for one folder and rebuilds them on path change. It also hosts every
        /// per-file action started from a row's more button.
        /// </summary>
        private class BrowseItemAdapter : BaseAdapter<ItemData>
        {
            private MapMenuView             mParent;
            private List<ItemData>          mItems;
            private string                  mCurrentDirectory;
            /// <summary>
            /// Source path remembered between OnMapCopy or OnMapRename and its text-input callback.
            /// Both share this field, so a callback uses whichever path was set last.
            /// </summary>
            private string                  mPendingCopyFilename;
            /// <summary>
            /// The four bitmaps are decoded once in the constructor and shared by every row that
            /// shows them.
            /// </summary>
            private Bitmap                  mFolderClose;
            private Bitmap                  mGeoPackageThumb;
            private Bitmap                  mGeoPdfThumb;
            private Bitmap                  mDefaultThumb;

            public BrowseItemAdapter(MapMenuView aParent)
            {
                mParent          = aParent;
                mFolderClose     = BitmapFactory.DecodeResource(MainActivity.Instance.Resources, Resource.Drawable.ic_folder_close_24dp);
                mGeoPackageThumb = BitmapFactory.DecodeResource(MainActivity.Instance.Resources, Resource.Drawable.gpkg_default_thumb);
                mGeoPdfThumb     = BitmapFactory.DecodeResource(MainActivity.Instance.Resources, Resource.Drawable.geopdf_default_thumb);
                mDefaultThumb    = BitmapFactory.DecodeResource(MainActivity.Instance.Resources, Resource.Drawable.default_thumb);
                mItems           = new List<ItemData>();
                // Starts empty so the first SetCurrentDirectoryPath with a non-empty path
                // rebuilds. The copy and rename callbacks reset it to empty to force a rebuild of
                // the same folder.
                mCurrentDirectory = "";
            }

            /// <summary>
            /// Rebuilds mItems for aPath, updates the parent's up button, then notifies the
            /// ListView. Nothing happens when aPath equals the current folder.
            /// </summary>
            public void SetCurrentDirectoryPath(string aPath)
            {
                if (mCurrentDirectory != aPath)
                {
                    mItems.Clear();
                    mCurrentDirectory = aPath;

                    try
                    {
                        // At the StoragePath level only the internal and external roots are
                        // listed, each only when its path is non-empty. No Info row is added here,
                        // so both being empty gives an empty list.
                        if (FileSysUtils.StoragePath == aPath)
                        {
                            mParent.EnableDirectoryUpButton(false);
                            string path = FileSysUtils.InternalStoragePath;
                            if (!String.IsNullOrEmpty(path))
                            {
                                string folder = FileSysUtils.GetFriendlyDirectory(path);
                                mItems.Add(new MapMenuView.ItemData(ItemType.Directory, folder, path, FileType.Undefined, mFolderClose));
                            }
                            path = FileSysUtils.ExternalStoragePath;
                            if (!String.IsNullOrEmpty(path))
                            {
                                string folder = FileSysUtils.GetFriendlyDirectory(path);
                                mItems.Add(new MapMenuView.ItemData(ItemType.Directory, folder, path, FileType.Undefined, mFolderClose));
                            }
                        }
                        else
                        {
                            // Any real folder: subfolders come first, then Getting Started, then
                            // matching files, or an Info row if no file matched.
                            mParent.EnableDirectoryUpButton(true);
                            // Subfolders are listed only without scoped storage. They are sorted
                            // with the default string comparison before being added.
                            if (!MainActivity.Instance.IsScopedStorage())
                            {
                                List<string> directories = new List<string>(Directory.EnumerateDirectories(aPath));
                                directories.Sort();
                                foreach (string directory in directories)
                                {
                                    string folder = FileSysUtils.GetFriendlyDirectory(directory);
                                    mItems.Add(new MapMenuView.ItemData(ItemType.Directory, folder, directory, FileType.Undefined, mFolderClose));
                                }
                            }

                            // Add read only Getting Started package
                            string filename = FileSysUtils.GetStartupFilename();
                            // The Getting Started package is added in every real folder, wherever
                            // it is stored. It does not set bFileAdded, so a folder with only this
                            // row still gets the Info message.
                            mItems.Add(new MapMenuView.ItemData(ItemType.File, Localization.GetString("getting_started_read_only"), filename, FileType.WelvaZoPackage, GetThumbnail(filename)));

                            // Only files whose format passes SupportsImport and is GMMP, GPKG or
                            // PDF become rows. GMMP rows get a thumbnail from the package; the
                            // other two get fixed bitmaps.
                            List<string> files = new List<string>(Directory.EnumerateFiles(aPath));
                            files.Sort();
                            bool bFileAdded = false;
                            foreach (string file in files)
                            {
                                FormatUtils.Format format = FormatUtils.GetFormat(file);
                                if (FormatUtils.SupportsImport(format))
                                {
                                    switch (format)
                                    {
                                    case FormatUtils.Format.GMMP:
                                        mItems.Add(new MapMenuView.ItemData(ItemType.File, FileSysUtils.GetFileName(file, true), file, FileType.WelvaZoPackage, GetThumbnail(file)));
                                        bFileAdded = true;
                                        break;

                                    case FormatUtils.Format.GPKG:
                                        mItems.Add(new MapMenuView.ItemData(ItemType.File, FileSysUtils.GetFileName(file, true), file, FileType.GeoPackage, mGeoPackageThumb));
                                        bFileAdded = true;
                                        break;

                                    case FormatUtils.Format.PDF:
                                        mItems.Add(new MapMenuView.ItemData(ItemType.File, FileSysUtils.GetFileName(file, true), file, FileType.GeoPDF, mGeoPdfThumb));
                                        bFileAdded = true;
                                        break;
                                    }
                                }
                            }

                            // Info row telling the user how to add maps. The text depends on
                            // scoped storage, and its empty path and null image are never used for
                            // Info rows.
                            if (!bFileAdded)
                            {
                                string strMsg = MainActivity.Instance.IsScopedStorage()
                                              ? Localization.GetString("no_map_files_instructions_scoped")
                                              : Localization.GetString("no_map_files_instructions");
                                mItems.Add(new MapMenuView.ItemData(ItemType.Info, strMsg, "", FileType.Undefined, null));
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        WelvaZo.Core.exc.ReportException(exc);
                    }

                    NotifyDataSetChanged();
                }
            }

            /// <summary>
            /// Row ids are positions, since rows have no other stable key.
            /// </summary>
            public override long GetItemId(int aPosition)
            {
                return aPosition;
            }

            public override ItemData this[int aPosition]
            {
                get { return mItems[aPosition]; }
            }

            public override int Count
            {
                get { return mItems.Count; }
            }

            /// <summary>
            /// Inflates a fresh view for each call, with a null parent, and picks the layout by
            /// ItemType. aConvertView is not used.
            /// </summary>
            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                ItemData data = mItems[aPosition];

                LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Service.LayoutInflaterService);
                exc.Assert(null != inflater);

                View view = null;

                switch(data.mType)
                {
                case ItemType.Directory:
                    // Directory rows use the item_message_dlg layout for its icon and label pair.
                    view = inflater.Inflate(Resource.Layout.item_message_dlg, null);
                    ImageView icon = view.FindViewById<ImageView>(Resource.Id.image_icon);
                    icon.SetBackgroundColor(AppPalette.ViewBackground);
                    icon.SetImageBitmap(data.mImage);
                    TextView  path = view.FindViewById<TextView>(Resource.Id.text_label);
                    path.SetTextColor(AppPalette.ViewListEnabledText);
                    path.Text = data.mLabel;
                    break;

                case ItemType.Info:
                    view = inflater.Inflate(Resource.Layout.item_info, null);
                    TextView info = view.FindViewById<TextView>(Resource.Id.text_info);
                    info.SetTextColor(AppPalette.ViewListEnabledText);
                    info.Text = data.mLabel;
                    break;

                case ItemType.File:
                    // File rows show the thumbnail, the label and a more button whose click
                    // handler captures this row's position.
                    view = inflater.Inflate(Resource.Layout.item_map, null);
                    ImageView thumbnail = view.FindViewById<ImageView>(Resource.Id.image_thumbnail);
                    thumbnail.SetImageBitmap(data.mImage);
                    TextView filename = view.FindViewById<TextView>(Resource.Id.filename);
                    filename.SetTextColor(AppPalette.ViewListEnabledText);
                    filename.Text = data.mLabel;
                    ImageButton moremenu = view.FindViewById<ImageButton>(Resource.Id.btn_more);
                    moremenu.SetBackgroundColor(AppPalette.ButtonBackground);
                    moremenu.Click += delegate(object aSender, EventArgs aArgs)
                                     { OnMoreMenu(aSender, aPosition); };
                    // The button is made non-focusable so the ListView row itself still delivers
                    // ItemClick when tapped.
                    moremenu.Focusable = false;
                    break;

                default:
                    exc.Assert(false);
                    break;
                }

                return view;
            }

            /// <summary>
            /// Works out whether copy and delete are allowed for the row, then opens MapMenuPopup
            /// with its top-left corner at the button's screen position.
            /// </summary>
            private void OnMoreMenu(object aSender, int aPosition)
            {
                View button = aSender as View;
                MapMenuPopup more = new MapMenuPopup(aPosition, CanCopyFile(aPosition), CanDeleteFile(aPosition),
                    new MapMenuPopup.SelectComplete(OnMoreMenuSelectComplete));

                // GetLocationOnScreen fills index 0 with x and index 1 with y, in screen pixels.
                int[] viewPos = new int[2];
                button.GetLocationOnScreen(viewPos);

                int anchorX = viewPos[0];
                int anchorY = viewPos[1];
                more.ShowAtLocation(more.ContentView, GravityFlags.Top | GravityFlags.Left, anchorX, anchorY);
            }

            /// <summary>
            /// Maps each MapMenuPopup selection to its handler. The position comes back unchanged
            /// from the popup.
            /// </summary>
            private void OnMoreMenuSelectComplete(MapMenuPopup.Selection aSelection, int aPosition)
            {
                switch(aSelection)
                {
                case MapMenuPopup.Selection.Info:
                    OnMapInfo(aPosition);
                    break;

                case MapMenuPopup.Selection.Delete:
                    OnMapDelete(aPosition);
                    break;

                case MapMenuPopup.Selection.Upload:
                    OnUpload(aPosition);
                    break;

                case MapMenuPopup.Selection.Share:
                    OnShare(aPosition);
                    break;

                case MapMenuPopup.Selection.Email:
                    OnMapEmail(aPosition);
                    break;

                case MapMenuPopup.Selection.Copy:
                    OnMapCopy(aPosition);
                    break;

                case MapMenuPopup.Selection.Rename:
                    OnMapRename(aPosition);
                    break;

                default:
                    exc.Assert(false);
                    break;
                }
            }

            /// <summary>
            /// Info depends on FileType: packages open PackageInfoView for the path, GeoPackage and
            /// GeoPDF files show a fixed message, and Undefined shows nothing.
            /// </summary>
            private void OnMapInfo(int aPosition)
            {
                ItemData data = mItems[aPosition];
                if (data.mFileType == FileType.WelvaZoPackage)
                {
                    PackageInfoView info = new PackageInfoView(data.mPath);
                    info.ShowAtLocation(info.ContentView, GravityFlags.Center, 0, 0);
                }
                else if (data.mFileType == FileType.GeoPackage)
                {
                    MessageDialog info = new MessageDialog("", Localization.GetString("geopackage_database_file"), MessageDialog.Type.OK, false);
                    info.Show();
                }
                else if (data.mFileType == FileType.GeoPDF)
                {
                    MessageDialog info = new MessageDialog("", Localization.GetString("pdf_document"), MessageDialog.Type.OK, false);
                    info.Show();
                }
            }

            /// <summary>
            /// Upload is refused for Getting Started and for the loaded map while it has unsaved
            /// changes; anything else goes to UploadFileToFileLocation. Files are matched by file
            /// name only, so a file with the same name in another folder is treated the same way.
            /// </summary>
            private void OnUpload(int aPosition)
            {
                String filename = FileSysUtils.GetFileName(mItems[aPosition].mPath, true);
                if (0 == filename.CompareTo(FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetStartupFilename(), true)))
                {
                    MessageDialog info = new MessageDialog("", Localization.GetString("cannot_upload_getting_started"), MessageDialog.Type.OK, false);
                    info.Show();
                }
                else if (0 == filename.CompareTo(FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetCurrentFilename(), true)) &&
                         MainActivity.Instance.MainView.IsModified())
                {
                    MessageDialog info = new MessageDialog("", Localization.GetString("save_changes_before_uploading"), MessageDialog.Type.OK, false);
                    info.Show();
                }
                else
                {
                    // Set MIME type to "*/*" for now - the user will decide how to receive the file
                    MainActivity.Instance.UploadFileToFileLocation(mItems[aPosition].mPath, "*/*");

                    // Report the event.
                    UsageTracker.ReportCloudUpload();
                }
            }

            /// <summary>
            /// Uses the same two guards as upload, then hands the path to ShareFileToApp and
            /// reports the share.
            /// </summary>
            private void OnShare(int aPosition)
            {
                String filename = FileSysUtils.GetFileName(mItems[aPosition].mPath, true);
                if (0 == filename.CompareTo(FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetStartupFilename(), true)))
                {
                    MessageDialog info = new MessageDialog("", Localization.GetString("cannot_share_getting_started"), MessageDialog.Type.OK, false);
                    info.Show();
                }
                else if (0 == filename.CompareTo(FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetCurrentFilename(), true)) &&
                         MainActivity.Instance.MainView.IsModified())
                {
                    MessageDialog info = new MessageDialog("", Localization.GetString("save_changes_before_sharing"), MessageDialog.Type.OK, false);
                    info.Show();
                }
                else
                {
                    MainActivity.Instance.ShareFileToApp(mItems[aPosition].mPath);

                    // Report the event.
                    UsageTracker.ReportFileShare();
                }
            }

            /// <summary>
            /// Uses the same guards as upload and share, then passes the path, an empty second
            /// argument, a localized subject and body, and the MIME type "application/WelvaZo" to
            /// EmailFile.
            /// </summary>
            private void OnMapEmail(int aPosition)
            {
                String path = mItems[aPosition].mPath;
                String filename = FileSysUtils.GetFileName(path, true);
                if (0 == filename.CompareTo(FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetStartupFilename(), true)))
                {
                    MessageDialog info = new MessageDialog("", Localization.GetString("cannot_email_getting_started"), MessageDialog.Type.OK, false);
                    info.Show();
                }
                else if (0 == filename.CompareTo(FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetCurrentFilename(), true)) &&
                         MainActivity.Instance.MainView.IsModified())
                {
                    MessageDialog info = new MessageDialog("", Localization.GetString("save_changes_before_emailing"), MessageDialog.Type.OK, false);
                    info.Show();
                }
                else
                {
                    MainActivity.Instance.EmailFile(path, "", Localization.GetString("export_from_gmm"), Localization.GetString("map_file_attached"), "application/WelvaZo");
                    UsageTracker.ReportEmailPackageSend();
                }
            }

            /// <summary>
            /// Uses the same guards as upload. It then stores the source path and prompts for a
            /// name prefilled with GetFileName(filename, false); the copy itself happens in
            /// OnGetCopyNameComplete.
            /// </summary>
            private void OnMapCopy(int aPosition)
            {
                String path = mItems[aPosition].mPath;
                String filename = FileSysUtils.GetFileName(path, true);
                if (0 == filename.CompareTo(FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetStartupFilename(), true)))
                {
                    MessageDialog info = new MessageDialog("", Localization.GetString("cannot_save_getting_started"), MessageDialog.Type.OK, false);
                    info.Show();
                }
                else if (0 == filename.CompareTo(FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetCurrentFilename(), true)) &&
                         MainActivity.Instance.MainView.IsModified())
                {
                    MessageDialog info = new MessageDialog("", Localization.GetString("save_changes_before_copying"), MessageDialog.Type.OK, false);
                    info.Show();
                }
                else
                {
                    mPendingCopyFilename = path;

                    TextInputDialog dialog = new TextInputDialog(Localization.GetString("enter_file_name"), FileSysUtils.GetFileName(filename, false), new TextInputDialog.TextInputComplete(OnGetCopyNameComplete));
                    dialog.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
                }
            }

            /// <summary>
            /// On OK it builds the target path from GetMapDirectory, the separator, the typed text
            /// and the source's extension. The copy therefore lands in that folder, which may
            /// differ from mCurrentDirectory. Cancel does nothing.
            /// </summary>
            private void OnGetCopyNameComplete(TextInputDialog.ReturnCode aCode, string aText)
            {
                if (TextInputDialog.ReturnCode.OK == aCode)
                {
                    String path = FileSysUtils.GetMapDirectory() + FileSysUtils.GetDirectorySeparator() + aText + FileSysUtils.GetFileExtension(mPendingCopyFilename);

                    // An existing target is reported and nothing is copied; the user must start
                    // the copy again.
                    if (FileSysUtils.FileExists(path))
                    {
                        MessageDialog info = new MessageDialog(Localization.GetString("hdr_cannot_copy_file"), String.Format(Localization.GetString("fmt_file_exists"), FileSysUtils.GetFileName(path, true)), MessageDialog.Type.OK, false);
                        info.Show();
                    }
                    else
                    {
                        FileSysUtils.CopyFile(mPendingCopyFilename, path);
                        // Clearing mCurrentDirectory first defeats SetCurrentDirectoryPath's
                        // unchanged-path check, so the same folder is re-read.
                        string dir = mCurrentDirectory;
                        mCurrentDirectory = "";
                        SetCurrentDirectoryPath(dir);  // Reload list contents and refresh display
                    }
                }
            }

            /// <summary>
            /// Stricter than copy: the loaded map is refused even without unsaved changes, as is
            /// Getting Started. Otherwise it stores the path and prompts for a new name.
            /// </summary>
            private void OnMapRename(int aPosition)
            {
                String path = mItems[aPosition].mPath;
                String filename = FileSysUtils.GetFileName(path, true);
                if (0 == filename.CompareTo(FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetStartupFilename(), true)))
                {
                    MessageDialog info = new MessageDialog("", Localization.GetString("cannot_rename_getting_started"), MessageDialog.Type.OK, false);
                    info.Show();
                }
                else if (0 == filename.CompareTo(FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetCurrentFilename(), true)))
                {
                    MessageDialog info = new MessageDialog("", Localization.GetString("cannot_rename_loaded_map"), MessageDialog.Type.OK, false);
                    info.Show();
                }
                else
                {
                    mPendingCopyFilename = path;

                    TextInputDialog dialog = new TextInputDialog(Localization.GetString("enter_new_file_name"), FileSysUtils.GetFileName(filename, false), new TextInputDialog.TextInputComplete(OnGetNewNameComplete));
                    dialog.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
                }
            }

            /// <summary>
            /// Builds the target path the same way as the copy callback: map directory, separator,
            /// typed text and the original extension. It refuses an existing name, otherwise calls
            /// MoveFile and reloads the folder.
            /// </summary>
            private void OnGetNewNameComplete(TextInputDialog.ReturnCode aCode, string aText)
            {
                if (TextInputDialog.ReturnCode.OK == aCode)
                {
                    String path = FileSysUtils.GetMapDirectory() + FileSysUtils.GetDirectorySeparator() + aText + FileSysUtils.GetFileExtension(mPendingCopyFilename);
                    if (FileSysUtils.FileExists(path))
                    {
                        MessageDialog info = new MessageDialog(Localization.GetString("hdr_cannot_rename_file"), String.Format(Localization.GetString("fmt_file_exists"), FileSysUtils.GetFileName(path, true)), MessageDialog.Type.OK, false);
                        info.Show();
                    }
                    else
                    {
                        FileSysUtils.MoveFile(mPendingCopyFilename, path);
                        string dir = mCurrentDirectory;
                        mCurrentDirectory = "";
                        SetCurrentDirectoryPath(dir);  // Reload list contents and refresh display
                    }
                }
            }

            /// <summary>
            /// Refuses Getting Started and the loaded map, then asks for confirmation with the file
            /// name filled into fmt_delete_file. The position travels with the dialog.
            /// </summary>
            private void OnMapDelete(int aPosition)
            {
                String filename = FileSysUtils.GetFileName(mItems[aPosition].mPath, true);
                if (0 == filename.CompareTo(FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetStartupFilename(), true)))
                {
                    MessageDialog info = new MessageDialog("", Localization.GetString("cannot_delete_getting_started"), MessageDialog.Type.OK, false);
                    info.Show();
                }
                else if (0 == filename.CompareTo(FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetCurrentFilename(), true)))
                {
                    MessageDialog info = new MessageDialog("", Localization.GetString("cannot_delete_loaded_map"), MessageDialog.Type.OK, false);
                    info.Show();
                }
                else
                {
                    string body = String.Format(Localization.GetString("fmt_delete_file"), filename);
                    MessageDialog dialog = new MessageDialog("", body, MessageDialog.Type.YesNo, false, aPosition, new MessageDialog.Complete(OnConfirmDelete));
                    dialog.Show();
                }
            }

            /// <summary>
            /// Removes only the deleted row instead of rebuilding, and only when DeleteFile returns
            /// true. Later rows shift down by one, and NotifyDataSetChanged redraws them so their
            /// more-button closures capture the new positions. No Info row is added if the last
            /// file goes.
            /// </summary>
            private void OnConfirmDelete(MessageDialog.ReturnCode aCode, int aPosition)
            {
                if (MessageDialog.ReturnCode.Yes == aCode)
                {
                    if (FileSysUtils.DeleteFile(mItems[aPosition].mPath))
                    {
                        mItems.RemoveAt(aPosition);
                        NotifyDataSetChanged();
                    }
                }
            }

            /// <summary>
            /// Mirrors the guards in OnMapCopy. MapMenuPopup receives the result, so its copy entry
            /// matches what OnMapCopy would accept.
            /// </summary>
            private bool CanCopyFile(int aPosition)
            {
                // Only files can be copied
                if (ItemType.File != mItems[aPosition].mType)
                    return false;

                // Exclude Getting Started from copy
                String filename = FileSysUtils.GetFileName(mItems[aPosition].mPath, true);
                if (0 == filename.CompareTo(FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetStartupFilename(), true)))
                    return false;

                // Exclude modified loaded map from copy
                if (0 == filename.CompareTo(FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetCurrentFilename(), true)) &&
                    MainActivity.Instance.MainView.IsModified() == true)
                    return false;

                return true;
            }

            /// <summary>
            /// Mirrors the guards in OnMapDelete for MapMenuPopup, including refusing the loaded
            /// map whether or not it is modified.
            /// </summary>
            private bool CanDeleteFile(int aPosition)
            {
                // Only files can be deleted
                if (ItemType.File != mItems[aPosition].mType)
                    return false;

                // Exclude Getting Started from deletion
                String filename = FileSysUtils.GetFileName(mItems[aPosition].mPath, true);
                if (0 == filename.CompareTo(FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetStartupFilename(), true)))
                    return false;

                // Exclude loaded map from deletion
                if (0 == filename.CompareTo(FileSysUtils.GetFileName(MainActivity.Instance.MainView.GetCurrentFilename(), true)))
                    return false;

                return true;
            }

            /// <summary>
            /// Gets PNG bytes from TelriRiaPackage.GetThumbnailData, writes them to a temp ".png"
            /// file, decodes that file, and deletes it after decoding. It falls back to
            /// mDefaultThumb when there is no data, the file cannot be opened, or decoding returns
            /// null.
            /// </summary>
            private Bitmap GetThumbnail(string aFilename)
            {
                byte[] thumbPNG = new byte[0];
                if (TelriRiaPackage.GetThumbnailData(aFilename, ref thumbPNG))
                {
                    string filename = FileSysUtils.CreateTempFile("png");
                    BufferedFile file = new BufferedFile();
                    if (file.Open(filename))
                    {
                        file.Write(thumbPNG);
                        file.Close();
                        Bitmap img = BitmapFactory.DecodeFile(filename);
                        FileSysUtils.DeleteFile(filename);
                        if (null != img)
                            return img;
                    }
                }
                return mDefaultThumb;
            }
        }

        /// <summary>
        /// Decides both the row layout in GetView and the action taken in OnBrowseItemClicked.
        /// </summary>
        private enum ItemType
        {
            Directory,
            Info,
            File
        }

        /// <summary>
        /// Chooses the OnMapInfo branch; directories and Info rows always use Undefined.
        /// </summary>
        private enum FileType
        {
            Undefined,
            WelvaZoPackage,
            GeoPackage,
            GeoPDF
        }
    }
}

using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
    using static WelvaZo.Core.Map;
    /// <summary>
    /// Popup for selecting the directory where maps are stored
    /// </summary>
    public class MapFolderView : PopupWindow
    {
        #region ParentDirectory enum

        /// <summary>
        /// types of directories where maps can be stored
        /// </summary>
        enum ParentDirectory
        {
            InternalAppSpecific,
            ExternalAppSpecific,
            NumParentDirectories
        };

        #endregion
        #region SelectComplete delegate

        /// <summary>
        /// called when the user selects a new map folder location
        /// </summary>
        /// <param name="aIsModified">true if the location was modified</param>
        public delegate void SelectComplete(bool aIsModified);

        #endregion
        #region Member data

        /// <summary>
        /// called when the user has selected a new directory, may be null
        /// </summary>
        private readonly SelectComplete mSelectComplete;

        /// <summary>
        /// check boxes indicating which parent directory to use
        /// </summary>
        private readonly CheckedTextView[] mParentDirCheckList;

        /// <summary>
        /// text views indicating the path associated with each parent directory
        /// </summary>
        private readonly TextView[] mParentDirPathList;

        /// <summary>
        /// currently selected root directory for maps
        /// </summary>
        private ParentDirectory mParentDir;

        #endregion

        public MapFolderView(SelectComplete aSelectComplete) : base(MainActivity.Instance)
        {
            mSelectComplete = aSelectComplete;
            // Both arrays are indexed by the ParentDirectory value cast to int, so
            // NumParentDirectories must stay last in the enum and every option before it must be
            // filled below; OnSelectParentDirectory dereferences every slot.
            mParentDirCheckList = new CheckedTextView[(int)ParentDirectory.NumParentDirectories];
            mParentDirPathList = new TextView[(int)ParentDirectory.NumParentDirectories];

            // initializing selection state
            int    index         = -1;
            // These start empty and are overwritten for each option in turn; isEnabled from the
            // internal option is never applied to its check box, so that option stays enabled even
            // when its path is empty.
            string parentDirPath = "";
            bool   isEnabled     = false;

            // inflate the layout to be used as the PopupWindow's content view
            LayoutInflater inflater = MainActivity.Instance.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
	        // An empty layout would leave nothing to show, so a missing inflater is treated as a
	        // programming error rather than handled.
	        exc.Assert(inflater != null);
            View contentView = inflater.Inflate(Resource.Layout.MapFolderView, null);

            // use our content view as the window content view
            ContentView = contentView;

            // we want the window to wrap around the content (adjusting for placement)
            Width  = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent;

            // make sure the window is focusable, so that when anything outside it is
            // touched, it disappears automatically
            Focusable = true;

            // must have a non-null background to detect outside touches
            Drawable background = new ColorDrawable(AppPalette.PopupBackground);
            // Without a background drawable a PopupWindow does not receive outside touches, so
            // Focusable alone would not dismiss it.
            SetBackgroundDrawable(background);

            // set the colors of various controls
            LinearLayout layout = contentView.FindViewById<LinearLayout>(Resource.Id.MapFolderView_Layout);
            layout.SetBackgroundColor(AppPalette.ViewBackground);
            layout = contentView.FindViewById<LinearLayout>(Resource.Id.MapFolderView_ButtonLayout);
            layout.SetBackgroundColor(AppPalette.ToolBarBackground);

            TextView header = contentView.FindViewById<TextView>(Resource.Id.MapFolderView_Header);
            header.SetBackgroundColor(AppPalette.ToolBarBackground);
            header.SetTextColor(AppPalette.PopupHeaderText);
            header.Text = Localization.GetString("map_folder");
            
            Button button = contentView.FindViewById<Button>(Resource.Id.MapFolderView_OK);
            button.SetBackgroundColor(AppPalette.ButtonBackground);
            button.SetTextColor(AppPalette.ToolBarTextColor);
            button.Click += OnOK;

            button = contentView.FindViewById<Button>(Resource.Id.MapFolderView_Cancel);
            button.SetBackgroundColor(AppPalette.ButtonBackground);
            button.SetTextColor(AppPalette.ToolBarTextColor);
            button.Click += OnCancel;

            // option for app-specific directory on root (always available)
            index = (int)ParentDirectory.InternalAppSpecific;
            // The path shown here is the same one GetPath returns on OK, so the user sees exactly
            // the folder that will be saved.
            parentDirPath = MainActivity.Instance.GetInternalAppSpecificDir();
            isEnabled = !string.IsNullOrEmpty (parentDirPath);

            mParentDirCheckList[index] = contentView.FindViewById<CheckedTextView>(Resource.Id.MapFolderView_InternalAppSpecific);
            mParentDirCheckList[index].Click += (aSender, aArgs) => { OnSelectParentDirectory (ParentDirectory.InternalAppSpecific); };

            mParentDirPathList[index] = contentView.FindViewById<TextView> (Resource.Id.MapFolderView_InternalPath);
            mParentDirPathList[index].Text = parentDirPath;

            // option for app-specific directory on appropriate external storage (may be unavailable, but shouldn't be)
            index = (int)ParentDirectory.ExternalAppSpecific;
            parentDirPath = MainActivity.Instance.GetExternalAppSpecificDir();
            isEnabled = !string.IsNullOrEmpty(parentDirPath);

            mParentDirCheckList[index] = contentView.FindViewById<CheckedTextView>(Resource.Id.MapFolderView_ExternalAppSpecific);
            // Only the external option is disabled when its path is unavailable, so the user
            // cannot pick a folder that GetPath would return as empty.
            mParentDirCheckList[index].Enabled = isEnabled;
            mParentDirCheckList[index].Click += (aSender, aArgs) => { OnSelectParentDirectory (ParentDirectory.ExternalAppSpecific); };

            mParentDirPathList[index] = contentView.FindViewById<TextView>(Resource.Id.MapFolderView_ExternalPath);
            // When the external path is empty the row shows a localized notice instead of a blank
            // line.
            mParentDirPathList[index].Text = isEnabled ? parentDirPath : Localization.GetString("not_available");

            // Must run after both arrays are filled, because it calls OnSelectParentDirectory,
            // which touches every check box.
            InitializeControls();

            UsageTracker.ReportPageView("MapFolderView");
        }
        
        /// <summary>
        /// if the map folder has been modified, updates the configuration data and calls
        /// the client's callback function
        /// </summary>
        /// <param name="aSender">sending object descriptor</param>
        /// <param name="aArgs">optional arguments</param>
        private void OnOK(object aSender, EventArgs aArgs)
        {
            // An empty path means the chosen storage is unavailable; OK then does nothing and the
            // popup stays open, with no callback.
            string mapDir = GetPath();

            // nothing to do without a valid directory

            if (string.IsNullOrEmpty(mapDir))
                return;

            // store the new map directory, if it changed

            bool isModified = false;
            // Comparison is an exact string match, so the same folder spelled with a different
            // trailing slash or case counts as a change.
            if (mapDir != Configuration.AndroidMapDirectory)
            {
                Configuration.AndroidMapDirectory = mapDir;

                isModified = true;
            }

            // The callback runs before Dismiss, so the client sees the new configuration value
            // while the popup is still showing.
            if (mSelectComplete != null)
                mSelectComplete(isModified);

            Dismiss();
        }

        /// <summary>
        /// Cancel customizing the map folder
        /// </summary>
        /// <param name="aSender">sending object descriptor</param>
        /// <param name="aArgs">optional arguments</param>
        private void OnCancel(object aSender, EventArgs aArgs)
        {
            // Cancel always reports no change, even if the user toggled the check boxes, because
            // the configuration is only written in OnOK.
            if (mSelectComplete != null)
                mSelectComplete(false);

            Dismiss();
        }

        /// <summary>
        /// Select one of the parent directories
        /// </summary>
        /// <param name="aParentDir">new parent directory choice</param>
        private void OnSelectParentDirectory(ParentDirectory aParentDir)
        {
            int mapDirIndex = (int)aParentDir;
            // Acts as a radio group: exactly one box ends up checked, and choosing the
            // already-selected option leaves the state unchanged.
            for (int i = 0; i < mParentDirCheckList.Length; i++)
                mParentDirCheckList[i].Checked = (i == mapDirIndex);

            mParentDir = aParentDir;
        }

        /// <summary>
        /// update UI components based on current state
        /// </summary>
        private void InitializeControls()
        {
            // initializing selection state
            ParentDirectory parentDir = ParentDirectory.InternalAppSpecific;
            // Defaults to internal storage, so a configured folder that no longer exists or
            // matches neither standard directory is shown as internal.
            string          path      = "";
            bool            isCustom  = false;

            // get the currently configured folder and see if it is one of our
            // standard application-specific directories
            string mapDir = Configuration.AndroidMapDirectory;

            // A missing configured folder skips matching entirely and keeps the internal default.
            if (FileSysUtils.DirectoryExists(mapDir))
            {
                // get the application-specific directories that could contain maps
                string intAppSpecificDir = MainActivity.Instance.GetInternalAppSpecificDir();
                string extAppSpecificDir = MainActivity.Instance.GetExternalAppSpecificDir();

                if (mapDir == intAppSpecificDir)
                {
                    parentDir = ParentDirectory.InternalAppSpecific;
                    path      = "";
                    isCustom  = false;
                }
                else
                if ((mapDir == extAppSpecificDir))
                {
                    parentDir = ParentDirectory.ExternalAppSpecific;
                    path      = "";
                    // Only the external choice sets isCustom, which triggers the external-root
                    // check below.
                    isCustom  = true;
                }
            }

            // make sure the return path is valid
            if (isCustom && string.IsNullOrEmpty(MainActivity.Instance.GetExternalRootDir()))
            {
                parentDir = ParentDirectory.InternalAppSpecific;
                path      = "";
                isCustom  = false;
            }

            // path is always empty in the code above, so this trimming never changes anything as
            // written.
            if (!string.IsNullOrEmpty(path))
            {
                // trim off any leading slash
                if (path.StartsWith('/'))
                    path = path.Remove (0, 1);
                // and any trailing slash
                if (path.EndsWith('/'))
                    path = path.Remove(path.Length - 1, 1);
            }

            // select the new parent directory
            OnSelectParentDirectory(parentDir);
        }

        /// <summary>
        /// current requested map directory
        /// </summary>
        /// <returns>path if valid, empty for error</returns>
        private string GetPath()
        {
            string mapDir = "";

            // Reads the live directory each time, so the returned path reflects storage state at
            // the moment OK is pressed.
            switch (mParentDir)
            {
                case ParentDirectory.InternalAppSpecific:
                    mapDir = MainActivity.Instance.GetInternalAppSpecificDir();
                    break;

                case ParentDirectory.ExternalAppSpecific:
                    mapDir = MainActivity.Instance.GetExternalAppSpecificDir();
                    break;

                default:
                    exc.Assert(false);
                    return "";
            }

            return mapDir;
        }
    }
}

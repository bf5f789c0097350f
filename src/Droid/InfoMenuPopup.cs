using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
    using static WelvaZo.Core.Map;
    /// <summary>
    /// Popup listing the information options; each choice opens its own full-screen view or menu,
    /// and the popup then dismisses itself.
    /// </summary>
    public class InfoMenuPopup : PopupWindow
    {
        /// <summary>
        /// May be null, in which case the Diagnostics option does nothing.
        /// </summary>
        private View               mAnchorView;
        private OptionsAdapter     mOptionsAdapter;

        /// <summary>
        /// Public and static so the quick start document can be opened from outside this menu as
        /// well as from its row.
        /// </summary>
        public static void ShowQuickStart ()
        {
            string quickstartAssetPath = FileSysUtils.GetDocumentAssetDirectory() + "/QuickStart.htm";
            string quickstartUriPath   = "file:///" + quickstartAssetPath;
            string quickstartTitle     = Localization.GetString("quick_start");
            WebDocumentView qsDialog = new WebDocumentView(quickstartUriPath, quickstartTitle);
            qsDialog.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            // Height excludes the status bar so the document view fits below it rather than being
            // partly covered.
            qsDialog.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            qsDialog.ShowAtLocation(qsDialog.ContentView, GravityFlags.Center, 0, 0);
        }

        /// <summary>
        /// The anchor view is used only to place the diagnostics menu horizontally; this popup's
        /// own placement is left to the caller.
        /// </summary>
        public InfoMenuPopup (View aAnchorView) : base(MainActivity.Instance)
        {
            mAnchorView = aAnchorView;

            // inflate the view and set it as the popup's contents
            LayoutInflater inflater    = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert (inflater != null);
            View           contentView = inflater.Inflate(Resource.Layout.x_popup_list_container, null);
            ContentView = contentView;
            // set the width and height of the popup
            this.Width  = ViewGroup.LayoutParams.WrapContent;
            this.Height = ViewGroup.LayoutParams.WrapContent;
            // we want the window to be non-modal: doing so allows clicking outside it
            this.Focusable = true;

            // This hack exists in Android 2+ because of the way the popup framework implemented itself as a child window of the parent view.
            // So one of the first things that happens in the system code, is FindViewRootImpl.makeInOutMotionEvent(), that calls reset()
            // on the motion event. This resets the location of the event, making the popup event handling fail. If you set a background
            // drawable, though, it will no longer call reset(), and will slightly modify the coordinates.
            // Ok, let's make a simple background drawable.
            SetBackgroundDrawable (new ColorDrawable(AppPalette.PopupBackground));

            // finish setting up the view
            ListView lv = ContentView.FindViewById<ListView>(Resource.Id.PopupList);
            lv.Divider = new ColorDrawable (AppPalette.PopupListDivider);
            lv.DividerHeight = AppPalette.ListViewDividerHeight;
            mOptionsAdapter  = new OptionsAdapter ();
            lv.Adapter = mOptionsAdapter;
            lv.ItemClick += OnInfoOption;

            // set our size accordingly
            this.Width = mOptionsAdapter.GetMinimumWidth ();

            // log
            UsageTracker.ReportPageView ("InfoMenuPopup");
        }

        /// <summary>
        /// One menu row: the text shown and the action it selects. Clicks are dispatched on the
        /// action, so row order can change without touching the switch.
        /// </summary>
        struct ItemData
        {
            public ItemData (String aLabel, RowContent aRowContent)
            {
                mLabel      = aLabel;
                mRowContent = aRowContent;
            }

            public   String         mLabel;
            public   RowContent     mRowContent;
        };

        // just so we don't have to litter the code with magic number constants
        private enum RowContent
        {
            About,
            QuickStart,
            HelpOnline,
            HelpForum,
            Diagnostics,
            LicenseAgreement
        };

        // define our adapter
        private class OptionsAdapter : BaseAdapter<ItemData>
        {
            /// <summary>
            /// Row order here is the display order; adding a row needs a RowContent value and a
            /// matching case in OnInfoOption, or the default assert fires.
            /// </summary>
            public OptionsAdapter ()
            {
                // populate our items here 
                mItems = new List<ItemData> ();

                // we have one ItemData instance for each row we want to show

                // row one
                mItems.Add (new ItemData (Localization.GetString("about_gmm"),             RowContent.About));

                // row two
                mItems.Add (new ItemData (Localization.GetString("quick_start"),           RowContent.QuickStart));

                // row three
                mItems.Add (new ItemData (Localization.GetString("online_help"),           RowContent.HelpOnline));

                // row four
                mItems.Add (new ItemData (Localization.GetString("gm_forum"),              RowContent.HelpForum));

                // row five
                mItems.Add (new ItemData (Localization.GetString("diagnostics"),           RowContent.Diagnostics));

                // row six
                mItems.Add (new ItemData (Localization.GetString("view_license_agreement"), RowContent.LicenseAgreement));
            }

            // Before we display the popup, we need to allow it to size itself to be just large enough to
            // hold the buttons it contains, without wrapping.  We do this by iterating over our options
            // array, asking a dummy text view to measure the width of each string, and saving the largest width.
            public int GetMinimumWidth ()
            {
                // With no items this stays 0 and the popup would get zero width.
                int     minWidth = 0;

                // create a dummy TextView and set its typeface to the size we'll use in the menu
                TextView textView = new TextView(MainActivity.Instance);
                // Must match the text size used in GetView, otherwise the measured width would not
                // fit the rendered labels.
                textView.SetTextSize(ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt);

                Rect    rect = new Rect ();
                foreach (ItemData item in mItems)
                {
                    // Four extra digits act as padding so a label is not wrapped by the row's own
                    // margins; for a six-character label, ten characters are measured.
                    String label = item.mLabel + "0000";
                    textView.Paint.GetTextBounds (label, 0, label.Length, rect);
                    // Only the widest label matters, because every row shares the popup's single
                    // width.
                    minWidth = Math.Max (rect.Width (), minWidth);
                }

                return minWidth;
            }

            /// <summary>
            /// The row position doubles as its id, since rows never move after construction.
            /// </summary>
            public override long GetItemId (int aPosition) { return aPosition; }

            public override ItemData this[int aPosition] { get { return mItems[aPosition]; } }

            public override int         Count { get { return mItems.Count; } }

            public override View GetView (int       aPosition, 
                                          View      aConvertView, 
                                          ViewGroup aParent)
            {
                ItemData item = mItems[aPosition];

                // get our view
                View    view = aConvertView;

                // if we didn't get one instantiate it from our generic "row only" layout
                if (view == null) 
                { 
                    LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                    exc.Assert (inflater != null);
                    // Inflated with a null parent, so root layout parameters from the row layout
                    // are not applied; a recycled view skips this step and only has its contents
                    // reset below.
                    view = inflater.Inflate(Resource.Layout.x_popup_label_and_text_row, null); 
                }

                TextView textView = view.FindViewById<TextView>(Resource.Id.PopupRowLabel);
                textView.Text = item.mLabel;
                // Colour and size are reset on every call because a recycled view may carry
                // earlier settings.
                textView.SetTextColor(AppPalette.PopupListEnabledText);
                textView.SetTextSize(ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt);

                return view;
            }

            private   List<ItemData>    mItems;
        };

#region Callbacks from the Options buttons

        private void OnInfoOption (object aSender, AdapterView.ItemClickEventArgs    aArgs)
        {
            // The row is looked up through the adapter by position, so this relies on the
            // adapter's list order matching what is on screen.
            switch (mOptionsAdapter[aArgs.Position].mRowContent)
            {
                case RowContent.About:            OnAbout ();
                                                  break;

                case RowContent.QuickStart:       OnQuickStart ();
                                                  break;

                case RowContent.HelpOnline:       OnHelpOnline ();
                                                  break;

                case RowContent.HelpForum:        OnHelpForum ();
                                                  break;

                case RowContent.Diagnostics:      OnDiagnostics ();
                                                  break;

                case RowContent.LicenseAgreement: OnLicenseAgreement ();
                                                  break;

                default:                          exc.Assert (false);
                                                  break;
            }

            // dismiss after executing an option
            Dismiss ();
        }

        private void OnAbout ()
        {
            AboutView aboutView = new AboutView();
            aboutView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            aboutView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            // Positioned at the origin with no gravity, unlike the other views, which are
            // centered.
            aboutView.ShowAtLocation(aboutView.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        private void OnQuickStart ()
        {
            ShowQuickStart ();
        }

        private void OnHelpOnline ()
        {
            // The address depends on the platform code, so the Android version of the online help
            // opens.
            string        onlineHelpUriPath = AppStrings.GetOnlineHelpURL(PlatformCode.Android);
            string        onlineHelpPopupTitle = Localization.GetString("online_help");
            WebDocumentView   qsDialog = new WebDocumentView(onlineHelpUriPath, onlineHelpPopupTitle);
            qsDialog.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            qsDialog.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            qsDialog.ShowAtLocation(qsDialog.ContentView, GravityFlags.Center, 0, 0);
        }

        private void OnHelpForum ()
        {
            string        gmForumUriPath = AppStrings.GetTelriRiaForumURL();
            string        gmForumPopupTitle = Localization.GetString("gm_forum");
            WebDocumentView   qsDialog = new WebDocumentView(gmForumUriPath, gmForumPopupTitle);
            qsDialog.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            qsDialog.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            qsDialog.ShowAtLocation(qsDialog.ContentView, GravityFlags.Center, 0, 0);       
        }

        private void OnDiagnostics ()
        {
            if (mAnchorView != null)
            {
                DiagnosticsMenuPopup diagnosticsMenu = new DiagnosticsMenuPopup();

                // The location to pop the popup window up is dependent on the location of the "Diagnostic"
                // settings button; the info button could be anywhere.  The next few lines of code determine
                // the location the popup should be anchored to based on where the "Diagnotic" button is on the screen.

                // Get the anchor view's position, required for the popup window position
                int[]  location = new int[2];
                // Only the horizontal screen position of the anchor is used; the vertical position
                // below comes from the bottom toolbar height.
                mAnchorView.GetLocationOnScreen(location);
                int    xPixelsFromLeft = location[0];
                // The y offset is measured from the top with Top|Left gravity, so the menu sits
                // one bottom-toolbar height below the screen top whatever the anchor's vertical
                // position.
                int    yPixelsFromTop  = MainActivity.Instance.GetBottomToolbarHeight ();

                // Show the popup window under the anchor view
                diagnosticsMenu.ShowAtLocation (diagnosticsMenu.ContentView, GravityFlags.Top | GravityFlags.Left, xPixelsFromLeft, yPixelsFromTop);
            }
        }

        private void OnLicenseAgreement ()
        {
            string   licenseAssetPath  = FileSysUtils.GetDocumentAssetDirectory() + "/License.txt";
            // Argument order differs from WebDocumentView: title first, then the path.
            DocumentView licenseDocument = new DocumentView(Localization.GetString("terms_of_use_and_service"), licenseAssetPath);
            licenseDocument.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            licenseDocument.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            licenseDocument.ShowAtLocation(licenseDocument.ContentView, GravityFlags.Center, 0, 0);
        }

#endregion Callbacks from the Options buttons

    }
}

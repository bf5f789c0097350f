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
    /// Popup for choosing how the current position is shown; the current mode is ticked and a
    /// choice is applied to the main view at once.
    /// </summary>
    public class LocationDisplayModeMenuPopup : PopupWindow
    {
        private OptionsAdapter    mOptionsAdapter;

        /// <summary>
        /// Layout and list setup match the information menu; only the row type and the actions
        /// differ.
        /// </summary>
        public LocationDisplayModeMenuPopup () : base(MainActivity.Instance)
        {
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
            lv.ItemClick += OnOptionClicked;

            // set our size accordingly
            this.Width = mOptionsAdapter.GetMinimumWidth ();

            // log
            UsageTracker.ReportPageView ("LocationDisplayModeMenuPopup");
        }

        /// <summary>
        /// One row: its label, whether it is the active mode, and the mode it selects.
        /// </summary>
        struct ItemData
        {
            public ItemData (String aLabel, Boolean aActive, RowContent aRowContent)
            {
                mLabel      = aLabel;
                mActive     = aActive;
                mRowContent = aRowContent;
            }

            public   String         mLabel;
            public   Boolean        mActive;
            public   RowContent     mRowContent;
        };

        // just so we don't have to litter the code with magic number constants
        private enum RowContent
        {
            Off,
            GPS,
            Crosshair,
            GpsAndCrosshair,
            GpsCentered
        };

        // define our adapter
        private class OptionsAdapter : BaseAdapter<ItemData>
        {
            /// <summary>
            /// The tick state is read once here, so if the mode changes while the popup is open the
            /// ticks stay as they were until a new popup is created.
            /// </summary>
            public OptionsAdapter ()
            {
                // populate our items here 
                mItems = new List<ItemData> ();

                // we have one ItemData instance for each row we want to show
                MainView.LocationDisplayMode activeMode = MainActivity.Instance.MainView.GetLocationDisplayMode();

                // data row
                mItems.Add (new ItemData (Localization.GetString("off"),                activeMode == MainView.LocationDisplayMode.Off,            RowContent.Off));

                // data row
                mItems.Add (new ItemData ("GPS",                                        activeMode == MainView.LocationDisplayMode.GPS,            RowContent.GPS));

                // data row
                mItems.Add (new ItemData (Localization.GetString("crosshair"),          activeMode == MainView.LocationDisplayMode.Crosshair,      RowContent.Crosshair));

                // data row
                mItems.Add (new ItemData (Localization.GetString("gps_and_crosshair"),  activeMode == MainView.LocationDisplayMode.GpsAndCrosshair, RowContent.GpsAndCrosshair));

                // data row
                mItems.Add (new ItemData (Localization.GetString("gps_centered"),       activeMode == MainView.LocationDisplayMode.GpsCentered,    RowContent.GpsCentered));
            }

            // Before we display the popup, we need to allow it to size itself to be just large enough to
            // hold the buttons it contains, without wrapping.  We do this by iterating over our options
            // array, asking a dummy text view to measure the width of each string, and saving the largest width.
            public int GetMinimumWidth ()
            {
                // Stays 0 if there are no items.
                int     minWidth = 0;

                // create a dummy TextView and set its typeface to the size we'll use in the menu
                TextView textView = new TextView(MainActivity.Instance);
                textView.SetTextSize(ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt);

                Rect    rect = new Rect ();
                foreach (ItemData item in mItems)
                {
                    // Eight digits of padding here instead of four, leaving room for the check
                    // mark drawn in the same row.
                    String label = item.mLabel + "00000000"; // add a bit of padding to allow extra room for the check symbols to the right of the text
                    textView.Paint.GetTextBounds (label, 0, label.Length, rect);
                    minWidth = Math.Max (rect.Width (), minWidth);
                }

                return minWidth;
            }

            public override long GetItemId (int aPosition) { return aPosition; }

            public override ItemData this[int aPosition] { get { return mItems[aPosition]; } }

            public override int         Count { get { return mItems.Count; } }

            public override View GetView (int       aPosition, 
                                          View      aConvertView, 
                                          ViewGroup aParent)
            {
                // get our item data
                ItemData item = mItems[aPosition];

                // get our view
                View    view = aConvertView;

                // if we didn't get one instantiate it from our checked layout
                if (view == null) 
                { 
                    LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                    exc.Assert (inflater != null);
                    view = inflater.Inflate(Resource.Layout.x_popup_label_and_check_row, null); 
                }

                // set its contents, style it and present
                CheckedTextView checkedTextView = view.FindViewById<CheckedTextView>(Resource.Id.PopupRowCheckBoxLabel);
                checkedTextView.Text = item.mLabel;
                checkedTextView.SetTextColor(AppPalette.PopupListEnabledText);
                checkedTextView.SetTextSize(ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt);
                // Set on every call because a recycled row may still hold another row's check
                // state.
                checkedTextView.Checked = item.mActive;
                return view;
            }

            private   List<ItemData>    mItems;
        };

#region Callbacks from the Options buttons

        /// <summary>
        /// Each handler dismisses by itself, so a row that hits the default assert leaves the popup
        /// open.
        /// </summary>
        private void OnOptionClicked (object aSender, AdapterView.ItemClickEventArgs    aArgs)
        {
            switch (mOptionsAdapter[aArgs.Position].mRowContent)
            {
                case RowContent.Off:                  OnOff ();
                                                      break;

                case RowContent.GPS:                  OnGPS ();
                                                      break;

                case RowContent.Crosshair:            OnCrosshair ();
                                                      break;

                case RowContent.GpsAndCrosshair:      OnGpsAndCrosshair ();
                                                      break;

                case RowContent.GpsCentered:          OnGpsCentered ();
                                                      break;

                default:                              exc.Assert (false);
                                                      break;
            }
        }

        private void OnOff ()
        {
            MainActivity.Instance.MainView.SetLocationDisplayMode (MainView.LocationDisplayMode.Off);
            Dismiss ();
        }

        private void OnGPS ()
        {
            MainActivity.Instance.MainView.SetLocationDisplayMode (MainView.LocationDisplayMode.GPS);
            Dismiss ();
        }

        private void OnCrosshair ()
        {
            MainActivity.Instance.MainView.SetLocationDisplayMode (MainView.LocationDisplayMode.Crosshair);
            Dismiss ();
        }

        private void OnGpsAndCrosshair ()
        {
            MainActivity.Instance.MainView.SetLocationDisplayMode (MainView.LocationDisplayMode.GpsAndCrosshair);
            Dismiss ();
        }

        private void OnGpsCentered ()
        {
            MainActivity.Instance.MainView.SetLocationDisplayMode (MainView.LocationDisplayMode.GpsCentered);
            Dismiss ();
        }

#endregion Callbacks from the Options buttons

    }
}

using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
    using static WelvaZo.Core.Map;
    /// <summary>
    /// popup for display and interaction with map operations
    /// </summary>
    public class MapMenuPopup : PopupWindow
    {
        #region RowContent enum

        /// <summary>
        /// content for each item row
        /// </summary>
        enum RowContent
        {
            Info,
            Upload,
            Share,
            Email,
            Copy,
            Rename,
            Delete
        };

        #endregion
        #region Selection enum

        /// <summary>
        /// user selection type
        /// </summary>
        public enum Selection
        {
            Info,
            Upload,
            Share,
            Email,
            Copy,
            Rename,
            Delete
        };

        #endregion
        #region SelectComplete delegate

        /// <summary>
        /// called when the user selects an option
        /// </summary>
        /// <param name="aSelection">selection</param>
        /// <param name="aPosition">position of selected map in list</param>
        public delegate void SelectComplete(Selection aSelection, int aPosition);

        #endregion
        #region Member data

        /// <summary>
        /// called when the user has selected an option, may be null
        /// </summary>
        private SelectComplete mOnSelectComplete;

        /// <summary>
        /// context dependent on particular map list
        /// </summary>
        private int mPosition;

        /// <summary>
        /// adapter that displays menu items as a ListView
        /// </summary>
        private OptionsAdapter mOptionsAdapter;

        #endregion

        /// <summary>
        /// Constructor that populates the popup window
        /// </summary>
        /// <param name="aPosition">position of the selected map in the list</param>
        /// <param name="aCanCopy">true if selected map supports copy</param>
        /// <param name="aCanDelete">true if selected map supports delete</param>
        /// <param name="aOnSelectComplete">callback when an item is selected</param>
        public MapMenuPopup(int aPosition, bool aCanCopy, bool aCanDelete, SelectComplete aOnSelectComplete)
            : base (MainActivity.Instance)
        {
            mPosition         = aPosition;
            mOnSelectComplete = aOnSelectComplete;

            // inflate the layout to be used as the PopupWindow's content view
            LayoutInflater inflater = MainActivity.Instance.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
	        exc.Assert(inflater != null);
            // Passing a null root means layout parameters in the popup's root element are ignored;
            // the window sizes itself below.
            View contentView = inflater.Inflate(Resource.Layout.MapMenuPopup, null);

            // use our content view as the window content view
            ContentView = contentView;

            // we want the window to wrap around the content (adjusting for placement)
            Width = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent;
 
            // make sure the window is focusable, so that when anything outside it is
            // touched, it disappears automatically
            Focusable = true;
 
            // must have a non-null background to detect outside touches
            Drawable background = new ColorDrawable(AppPalette.PopupBackground);
            // A non-null background is required for the focusable popup to be dismissed by touches
            // outside it.
            SetBackgroundDrawable(background);
			
		    // populate the ListView and set its adapter to supply the displayed data
			ListView listView = contentView.FindViewById<ListView>(Resource.Id.ContextPopup_ListView);
            listView.Divider = new ColorDrawable(AppPalette.PopupListDivider);
			listView.DividerHeight = AppPalette.ListViewDividerHeight;
            // The adapter must exist before GetMinimumWidth is called below, since the width is
            // measured from its labels.
            mOptionsAdapter = new OptionsAdapter(aCanCopy, aCanDelete);
            listView.Adapter = mOptionsAdapter;

            // handle item selection events
            listView.ItemClick += OnInfoOption;

            // set the fixed width of the popup to easily fit the specified widest possible string
            Width  = mOptionsAdapter.GetMinimumWidth();

            UsageTracker.ReportPageView("MapMenuPopup");
        }

        /// <summary>
        /// something was selected in the list, so send the message to
        /// whomever needed to know
        /// </summary>
        /// <param name="aSender">sending object descriptor</param>
        /// <param name="aArgs">optional arguments</param>
        private void OnInfoOption(object aSender, AdapterView.ItemClickEventArgs aArgs)
        {
            // get the content in the selected row
            RowContent rowContent = mOptionsAdapter[aArgs.Position].mRowContent;

            // pass the selection to the parent
            switch (rowContent)
            {
                case RowContent.Info:
                    OnInfo();
                    break;
                case RowContent.Upload:
                    OnUpload();
                    break;
                case RowContent.Share:
                    OnShare();
                    break;
                case RowContent.Email:
                    OnEmail();
                    break;
                case RowContent.Copy:
                    OnCopy();
                    break;
                case RowContent.Rename:
                    OnRename();
                    break;
                case RowContent.Delete:
                    OnDelete();
                    break;
                default:
                    exc.Assert(false);
                    break;
            }

            // always go away after we've sent the message
            Dismiss();
        }

        /// <summary>
        /// display info for the map
        /// </summary>
        private void OnInfo()
        {
            // Every handler passes the position the popup was created with, so the client decides
            // which map is acted on.
            if (mOnSelectComplete != null)
                mOnSelectComplete(Selection.Info, mPosition);
        }

        /// <summary>
        /// upload the map
        /// </summary>
        private void OnUpload()
        {
            if (mOnSelectComplete != null)
                mOnSelectComplete(Selection.Upload, mPosition);
        }

        /// <summary>
        /// share the map
        /// </summary>
        private void OnShare()
        {
            if (mOnSelectComplete != null)
                mOnSelectComplete(Selection.Share, mPosition);
        }

        /// <summary>
        /// send the map in an email
        /// </summary>
        private void OnEmail()
        {
            if (mOnSelectComplete != null)
                mOnSelectComplete(Selection.Email, mPosition);
        }

        /// <summary>
        /// copy the map
        /// </summary>
        private void OnCopy()
        {
            if (mOnSelectComplete != null)
                mOnSelectComplete(Selection.Copy, mPosition);
        }

        /// <summary>
        /// rename the map
        /// </summary>
        private void OnRename()
        {
            if (mOnSelectComplete != null)
                mOnSelectComplete(Selection.Rename, mPosition);
        }

        /// <summary>
        /// delete the map
        /// </summary>
        private void OnDelete()
        {
            if (mOnSelectComplete != null)
                mOnSelectComplete(Selection.Delete, mPosition);
        }

        #region OptionsAdapter class

        /// <summary>
        /// contains configuration data for an item in the list
        /// </summary>
        private struct ItemData
        {
            /// <summary>
            /// mEnabled controls whether ListView allows the row to be clicked; permission flags
            /// only affect the text colour in GetView.
            /// </summary>
            public string mLabel;
            public bool mEnabled;
            public RowContent mRowContent;

            public ItemData(string aLabel, bool aEnabled, RowContent aRowContent)
            {
                mLabel = aLabel;
                mEnabled = aEnabled;
                mRowContent = aRowContent;
            }
        }

        /// <summary>
        /// Adapter that holds the option items to be displayed by the MapMenuPopup class
        /// </summary>
        private class OptionsAdapter : BaseAdapter<ItemData>
        {
            #region Member data

            /// <summary>
            /// cached user permissions
            /// </summary>
            private bool mCanCopy;
            /// <summary>
            /// Copy permission greys out upload, share, email and copy; delete permission greys out
            /// rename and delete. Both only change colour, so those rows still deliver their
            /// selection when tapped.
            /// </summary>
            private bool mCanDelete;

            /// <summary>
            /// the data that backs the list
            /// </summary>
            private List<ItemData> mItems;

            #endregion

            /// <summary>
            /// Constructor that builds the list of option items
            /// </summary>
            public OptionsAdapter(bool aCanCopy, bool aCanDelete)
            {
                mCanCopy   = aCanCopy;
                mCanDelete = aCanDelete;

                // Email is the only row whose enabled state comes from a variable, and it is
                // always true here, so every row is clickable.
                bool isEmailEnabled = true;

                mItems = new List<ItemData>();

                // Order here sets the on-screen order; the click handler reads mRowContent, not
                // the position, so reordering is safe.
                mItems.Add (new ItemData(Localization.GetString("info"), true, RowContent.Info));
                mItems.Add (new ItemData(Localization.GetString("upload_file"), true, RowContent.Upload));
                mItems.Add (new ItemData(Localization.GetString("share_file"), true, RowContent.Share));
                mItems.Add (new ItemData(Localization.GetString("email"), isEmailEnabled, RowContent.Email));
                mItems.Add (new ItemData(Localization.GetString("copy"), true, RowContent.Copy));
                mItems.Add (new ItemData(Localization.GetString("rename"), true, RowContent.Rename));
                mItems.Add (new ItemData(Localization.GetString("delete"), true, RowContent.Delete));
            }

            /// <summary>
            /// finds the minimum width allowing the longest row to fit 
            /// </summary>
            /// <returns>minimum width</returns>
            public int GetMinimumWidth()
            {
                int minWidth = 0;

                // measure the widest string using the same size font as UI
                TextView textView = new TextView (MainActivity.Instance);
                // Must match the text size set in GetView, otherwise the measured width would not
                // fit the rendered labels.
                textView.SetTextSize(ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt);
				Android.Graphics.Rect rect = new Android.Graphics.Rect ();

                foreach (ItemData item in mItems)
                {
                    // add a few characters for padding
                    string label = item.mLabel + "0000";

                    // now find the width of the string
                    textView.Paint.GetTextBounds(label, 0, label.Length, rect);
                    // GetTextBounds returns the tight ink bounds of the glyphs, so the padding
                    // characters also cover side bearings.
                    minWidth = System.Math.Max(rect.Width(), minWidth);
                }

                return minWidth;
            }

            /// <summary>
            /// get the 'row' id (just use the position)
            /// </summary>
            /// <param name="aPosition">list position</param>
            /// <returns>identifier</returns>
            public override long GetItemId(int aPosition)
            {
                // Rows are fixed and never reordered, so the position is a stable id.
                return aPosition;
            }

            /// <summary>
            /// get the list content
            /// <param name="aPosition">index</param>
            /// </summary>
            /// <returns>list entry</returns>
            public override ItemData this [int aPosition]
            {
                get{return mItems[aPosition];}
            }

            /// <summary>
            /// Return the item count to get the ListView to render all of the items
            /// </summary>
            /// <returns>item count the list should render</returns>
            public override int Count
            {
                get{return mItems.Count;}
            }

            /// <summary>
            /// return whether a particular list item should be enabled or disabled visually
            /// </summary>
            /// <param name="aPosition">index into list</param>
            /// <returns>true to display the item as enabled</returns>
            public override bool IsEnabled(int aPosition)
            {
                // Returning false here makes ListView ignore taps on the row, unlike the greyed
                // colours set in GetView.
                return mItems[aPosition].mEnabled;
            }

            /// <summary>
            /// This will be called by the ListView just before it needs to display an item
            /// in the given position.  We should return a View, configured for the appropriate
            /// index, reusing the prior instance if one is supplied.
            /// </summary>
            /// <param name="aPosition">list position</param>
            /// <param name="aConvertView">prior instance to reuse, if possible</param>
            /// <param name="aParent">the ViewGroup that this view eventually will be used in</param>
            /// <returns>the view to display at the given position</returns>
            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                ItemData item = mItems[aPosition];

                View rowView = aConvertView;
                // Reused row views must be fully reset below, because the text and colour of a
                // previous row would otherwise remain.
                if (rowView == null)
                {
                    // Create a resource resolution object that is 'relative' to the current context
                    LayoutInflater inflater = MainActivity.Instance.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
	                exc.Assert(inflater != null);

                    // Use that object to inflate up an empty row from XML
                    rowView = inflater.Inflate(Resource.Layout.MapMenuRow, null);
                }

                // update the row to display the given data
                TextView labelView = rowView.FindViewById<TextView>(Resource.Id.ContextPopup_Label);
                labelView.Text = item.mLabel;
                // The size is reset on every call so recycled rows match the width measured in
                // GetMinimumWidth.
                labelView.SetTextSize(ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt);

                // take permissions into account
                switch (item.mRowContent)
                {
                    case RowContent.Upload:
                    case RowContent.Share:
                    case RowContent.Email:
                    case RowContent.Copy:
                        labelView.SetTextColor(item.mEnabled && mCanCopy ? AppPalette.PopupListEnabledText : AppPalette.PopupListDisabledText);
                        break;
                    case RowContent.Rename:
                    case RowContent.Delete:
                        labelView.SetTextColor(item.mEnabled && mCanDelete ? AppPalette.PopupListEnabledText : AppPalette.PopupListDisabledText);
                        break;
                    default:
                        // Info is the only row falling through here, so it is never greyed by
                        // permissions.
                        labelView.SetTextColor(item.mEnabled ? AppPalette.PopupListEnabledText : AppPalette.PopupListDisabledText);
                        break;
                }

                return rowView;
            }
        }

        #endregion
    }
}

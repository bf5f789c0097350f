/*
 * Shows a popup with a title, a checkable list and OK and Cancel buttons, so the user can toggle
 * any number of items. The constructor inflates the layout, colours it, and wires the buttons and
 * the list to handlers. The nested adapter wraps the caller's item list and draws each entry as a
 * checked text row. Tapping a row flips that item's selected flag directly on the caller's
 * objects, and the adapter then redraws the rows. OK hands the same list to the completion
 * callback, Cancel passes null, and both then dismiss the popup.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

using AlertDialog = Android.App.AlertDialog;

using WelvaZo.Core;

namespace WelvaZo.Droid
{
// Generic pretty multi-select menu. 
    class GenericMultiSelectMenuView : PopupWindow
    {
        /// <summary>
        /// One selectable entry. mID is carried through untouched for the caller, mDesc is the row
        /// text, and mIsSelected sets the row's check mark and is toggled by taps.
        /// </summary>
        public class ItemData
        {
            public int mID;
            public string mDesc;
            public bool mIsSelected;

            public ItemData(int aID, string aDesc, bool aIsSelected)
            {
                mID = aID;
                mDesc = aDesc;
                mIsSelected = aIsSelected;
            }
        };

        public class ItemDataList : List<ItemData>
        {
            public ItemDataList() { }
            public ItemDataList(int aCapacity) : base(aCapacity) { }
        }

        public enum ReturnCode
        {
            OK,
            Cancel
        };
        /// <summary>
        /// Called at most once per button press, when OK or Cancel is pressed and before the popup
        /// is dismissed; on Cancel the list argument is null.
        /// </summary>
        public delegate void PickComplete(ReturnCode aCode, ItemDataList aItems);

        PickComplete mPickComplete;
        Adapter mAdapter;

        /// <summary>
        /// The popup is not shown here, so the caller must display it after construction. aItems is
        /// kept by reference, not copied.
        /// </summary>
        public GenericMultiSelectMenuView(string aTitle, ItemDataList aItems, PickComplete aPickComplete)
            : base(MainActivity.Instance)
        {
            mPickComplete = aPickComplete;

            LayoutInflater li = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(li != null);
            View v = li.Inflate(Resource.Layout.generic_pick_popup_multi_select, null);
            ContentView = v;

            Width = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent;
            Focusable = true;
            SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            var contentLayout = ContentView.FindViewById<RelativeLayout>(Resource.Id.generic_pick_popup_root_multi_select);
            contentLayout.SetBackgroundColor(AppPalette.ViewBackground);

            var headerLayout = ContentView.FindViewById<View>(Resource.Id.generic_pick_popup_top_multi_select);
            headerLayout.SetBackgroundColor(AppPalette.ToolBarBackground);

            TextView titleView = ContentView.FindViewById<TextView>(Resource.Id.generic_pick_popup_top_title_multi_select);
            titleView.SetBackgroundColor(AppPalette.ToolBarBackground);
            titleView.SetTextColor(AppPalette.ToolBarTextColor);
            titleView.Text = aTitle;

            Button OKButton = ContentView.FindViewById<Button>(Resource.Id.generic_pick_popup_ok_multi_select);
            OKButton.SetBackgroundColor(AppPalette.ButtonBackground);
            OKButton.SetTextColor(AppPalette.ToolBarTextColor);
            OKButton.Click += OnOK;

            Button cancelButton = ContentView.FindViewById<Button>(Resource.Id.generic_pick_popup_cancel_multi_select);
            cancelButton.SetBackgroundColor(AppPalette.ButtonBackground);
            cancelButton.SetTextColor(AppPalette.ToolBarTextColor);
            cancelButton.Click += OnCancel;

            ListView listView = ContentView.FindViewById<ListView>(Resource.Id.listView_items_multi_select);
            listView.Divider = new ColorDrawable(AppPalette.ViewListDivider);
            listView.DividerHeight = AppPalette.ListViewDividerHeight;
            mAdapter = new Adapter(aItems);
            listView.Adapter = mAdapter;
            listView.ItemClick += OnItemClicked;

            WelvaZo.Core.Map.UsageTracker.ReportPageView("GenericMultiSelectMenuView");
        }

        /// <summary>
        /// Inverts the tapped item's flag. The position indexes mItems directly, since the adapter
        /// shows the list in order with no header rows.
        /// </summary>
        void OnItemClicked(object aSender, AdapterView.ItemClickEventArgs aArgs)
        {
            var itemChecked = mAdapter.GetItemSelected(aArgs.Position);
            mAdapter.SetItemSelected(aArgs.Position, !itemChecked);
        }

        void OnOK(object aSender, EventArgs aArgs)
        {
            // The callback is optional; without one, both buttons simply close the popup.
            if (mPickComplete != null)
            {
                mPickComplete(ReturnCode.OK, mAdapter.GetItems());
            }
            Dismiss();
        }

        void OnCancel(object aSender, EventArgs aArgs)
        {
            if (mPickComplete != null)
            {
                mPickComplete(ReturnCode.Cancel, null);
            }
            Dismiss();
        }

        class Adapter : BaseAdapter<ItemData>
        {
            /// <summary>
            /// This is the same instance the caller passed in. GetItems returns it as is, with only
            /// the mIsSelected flags changed by taps.
            /// </summary>
            ItemDataList mItems;


            public Adapter(ItemDataList aItems)
            {
                mItems = aItems;
            }

            public bool GetItemSelected(int aIdx)
            {
                return mItems[aIdx].mIsSelected; 
            }

            public void SetItemSelected(int aIdx, bool aIsSelected)
            {
                // Skipping unchanged values avoids a needless redraw of the whole list.
                if (mItems[aIdx].mIsSelected != aIsSelected)
                {
                    mItems[aIdx].mIsSelected = aIsSelected;
                    NotifyDataSetChanged();
                }
            }

            public ItemDataList GetItems()
            {
                return mItems;
            }

            #region implemented abstract members of BaseAdapter
            /// <summary>
            /// Ids are just row positions, since items are shown in list order and never reordered
            /// here.
            /// </summary>
            public override long GetItemId(int aPosition) { return aPosition; }

            public override ItemData this[int aPosition]
            {
                get { return mItems[aPosition]; }
            }

            public override int Count
            {
                get { return mItems.Count; }
            }

            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                ItemData itemData = this[aPosition];

                // A recycled row arrives as aConvertView. Every shown property is set below in
                // both cases, so a reused row never keeps the previous item's text or check state.
                View v = aConvertView;
                if (v == null)
                {
                    LayoutInflater li = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                    exc.Assert(li != null);
                    v = li.Inflate(Resource.Layout.generic_pick_popup_list_item_multi_select, null);
                }

                CheckedTextView descView = v.FindViewById<CheckedTextView>(Resource.Id.listItem_descView_multi_select);
                descView.SetBackgroundColor(AppPalette.ViewBackground);
                descView.SetTextColor(AppPalette.ViewListEnabledText);
                descView.Text = itemData.mDesc;
                descView.Checked = itemData.mIsSelected;

                return v;
            }

            #endregion
        }
    }
}

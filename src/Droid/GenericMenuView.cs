/*
 * Shows a popup with a title and a single-choice list of items, followed by OK and Cancel buttons.
 * The caller provides the items, the index checked first, and a callback. Tapping an enabled row
 * moves the check mark. OK reports the checked item's ID through the callback, and Cancel reports
 * -1. Both buttons close the popup afterwards.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
    internal class GenericMenuView : PopupWindow
    {
        /// <summary>
        /// eOK is another name for OK and has the same value.
        /// </summary>
        public enum ReturnCode
        {
            OK,             // OK button pressed
            eOK = OK,
            Cancel          // Cancel button pressed
        }

        /// <summary>
        /// One menu row: mID is sent to the callback, mDesc is the shown text, and mEnabled
        /// controls whether the row can be picked.
        /// </summary>
        public struct ItemData
        {
            public int mID;
            public string mDesc;
            public bool mEnabled;

            public ItemData(int aID, string aDesc, bool aEnabled = true)
            {
                mID = aID;
                mDesc = aDesc;
                mEnabled = aEnabled;
            }
        }

        public class ItemDataList : List<ItemData>
        {
            public ItemDataList() : base() { }
            public ItemDataList(int aCapacity) : base(aCapacity) { }
        }

        /// <summary>
        /// Called with the button pressed and the picked item's ID. On Cancel, the ID is -1.
        /// </summary>
        public delegate void PickComplete(ReturnCode aCode, int aItemID);

        private PickComplete mPickComplete;

        /// <summary>
        /// Keeps the checked index. -1 means no row is checked.
        /// </summary>
        class Adapter : BaseAdapter<ItemData>
        {
            private ItemDataList mItems;
            private int mSelItemIdx;

            public Adapter(ItemDataList aItems, int aDefIdx)
                : base()
            {
                mItems = aItems;
                // Only the upper bound is checked. A default of -1 passes and starts the menu with
                // nothing checked.
                exc.Assert(aDefIdx < aItems.Count);
                mSelItemIdx = aDefIdx;
            }

            public int GetSelItem()
            {
                return mSelItemIdx;
            }

            /// <summary>
            /// Redraws only when the index changes. Tapping the checked row again leaves it
            /// checked, so this list cannot be cleared once a row is picked.
            /// </summary>
            public void SetSelItem(int aIdx)
            {
                if (mSelItemIdx != aIdx)
                {
                    mSelItemIdx = aIdx;
                    NotifyDataSetChanged();
                }
            }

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
            /// Rows that return false here are shown as disabled, and the list view raises no item
            /// click for them, so they can never become the checked row.
            /// </summary>
            public override bool IsEnabled(int aPosition)
            {
                ItemData lItem = mItems[aPosition];
                return lItem.mEnabled;
            }

            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                ItemData lEntry = mItems[aPosition];

                View lView = aConvertView;

                if (lView == null)
                {
                    LayoutInflater lInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                    exc.Assert(lInflater != null);
                    lView = lInflater.Inflate(Resource.Layout.view_list_item_view, null);
                }

                CheckedTextView lCheckText = lView.FindViewById<CheckedTextView>(Resource.Id.CheckOption);

                lCheckText.SetBackgroundColor(AppPalette.ViewBackground);

                lCheckText.SetTextColor(lEntry.mEnabled ? AppPalette.ViewListEnabledText : AppPalette.ViewListDisabledText);

                lCheckText.Text = lEntry.mDesc;
                // Exactly one row shows a check, the one at mSelItemIdx. If that index is -1, no
                // row does.
                lCheckText.Checked = (aPosition == mSelItemIdx);

                return lView;
            }
        }

        /// <summary>
        /// aDefIdx must be below the item count, or -1 for no starting choice. aPickComplete may be
        /// null, and then both buttons only close the popup.
        /// </summary>
        public GenericMenuView(string aTitle, ItemDataList aItems, int aDefIdx, PickComplete aPickComplete)
            : base(MainActivity.Instance)
        {
            mPickComplete = aPickComplete;

            LayoutInflater lInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(lInflater != null);

            View lView = lInflater.Inflate(Resource.Layout.view_generic_menu, null);

            ContentView = lView;
            Width = ActionBar.LayoutParams.WrapContent;
            Height = ActionBar.LayoutParams.WrapContent;
            Focusable = true;

            SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            lView.FindViewById<RelativeLayout>(Resource.Id.GenericMenuViewBody).SetBackgroundColor(AppPalette.ViewBackground);

            View lButtonLine = ContentView.FindViewById<View>(Resource.Id.ButtonLine);
            lButtonLine.SetBackgroundColor(AppPalette.ToolBarBackground);

            TextView lTitle = ContentView.FindViewById<TextView>(Resource.Id.DialogTitle);
            lTitle.SetBackgroundColor(AppPalette.ToolBarBackground);
            lTitle.SetTextColor(AppPalette.ToolBarTextColor);
            lTitle.Text = aTitle;

            Button lOKButton = ContentView.FindViewById<Button>(Resource.Id.DialogOK);
            lOKButton.SetBackgroundColor(AppPalette.ButtonBackground);
            lOKButton.SetTextColor(AppPalette.ToolBarTextColor);
            lOKButton.Click += OnOK;

            Button lCancelButton = ContentView.FindViewById<Button>(Resource.Id.DialogCancel);
            lCancelButton.SetBackgroundColor(AppPalette.ButtonBackground);
            lCancelButton.SetTextColor(AppPalette.ToolBarTextColor);
            lCancelButton.Click += OnCancel;

            ListView lListView = ContentView.FindViewById<ListView>(Resource.Id.DialogList);
            lListView.Divider = new ColorDrawable(AppPalette.ViewListDivider);
            lListView.DividerHeight = AppPalette.ListViewDividerHeight;

            mAdapter = new Adapter(aItems, aDefIdx);
            lListView.Adapter = mAdapter;

            lListView.ItemClick += OnItemClicked;

            Map.UsageTracker.ReportPageView("GenericMenuView");
        }

        /// <summary>
        /// The click position is also the index into the item list, because GetItemId returns the
        /// position.
        /// </summary>
        void OnItemClicked(object aSender, AdapterView.ItemClickEventArgs aArgs)
        {
            mAdapter.SetSelItem(aArgs.Position);
        }

        /// <summary>
        /// The callback runs only when a row is checked. With the default of -1 and no tap, OK
        /// closes the popup without calling it. The ID comes from the item, not from its position.
        /// </summary>
        void OnOK(object aSender, EventArgs aArgs)
        {
            if (mPickComplete != null)
            {
                int lIdx = mAdapter.GetSelItem();
                if (-1 != lIdx)
                {
                    int lID = mAdapter[lIdx].mID;
                    mPickComplete(ReturnCode.OK, lID);
                }
            }

            Dismiss();
        }

        /// <summary>
        /// Cancel always reports -1, whatever row is checked.
        /// </summary>
        void OnCancel(object aSender, EventArgs aArgs)
        {
            if (mPickComplete != null)
                mPickComplete(ReturnCode.Cancel, -1);

            Dismiss();
        }

        /// <summary>
        /// Assigned in the constructor and read by the click and OK handlers.
        /// </summary>
        Adapter mAdapter;
    }
}

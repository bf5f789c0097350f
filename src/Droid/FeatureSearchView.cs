/*
 * Shows a popup for finding map features by attribute and then selecting the matches on the main
 * view. The left list offers the attribute names found on the features of the enabled geometry
 * kinds. Before them come two bracketed entries that stand for the feature label and the feature
 * description. Choosing a name fills the right list with the distinct values of that name, and
 * each value keeps the features that carry it. The point, line and area buttons change which
 * features are read and rebuild both lists. OK hands the features of every checked value to the
 * main view's search controller.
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
using Android.Views;
using Android.Widget;
using Java.Lang;
using WelvaZo.Core;
using Color = Android.Graphics.Color;

namespace WelvaZo.Droid
{
    /// <summary>
    /// Both adapters are built in the constructor, and all later changes go through the event
    /// handlers below.
    /// </summary>
    public class FeatureSearchView : PopupWindow
    {
        /// <summary>
        /// The value adapter holds this name adapter and reads its selection and geometry flags on
        /// every reload, so the two must stay paired.
        /// </summary>
        private AttrNameAdapter mAttrNameAdapter;
        private AttrValueAdapter mAttrValueAdapter;

        /// <summary>
        /// These buttons switch the point, line and area filters; their text colour, set by
        /// UpdateButtons, shows whether each one is on.
        /// </summary>
        private Button mPoints;
        private Button mLines;
        private Button mAreas;

        public FeatureSearchView()
            : base(MainActivity.Instance)
        {
            LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(inflater != null);

            View view = inflater.Inflate(Resource.Layout.view_feature_search_view, null);

            ContentView = view;
            Width = ActionBar.LayoutParams.WrapContent;
            Height = ActionBar.LayoutParams.WrapContent;
            // Focusable lets the popup take input focus, so its lists and buttons receive touches
            // while it is shown.
            Focusable = true;

            SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            view.FindViewById<LinearLayout>(Resource.Id.FeatureSearchViewBody).SetBackgroundColor(AppPalette.ViewBackground);

            TextView lHead = view.FindViewById<TextView>(Resource.Id.FeatureSearchHead);
            lHead.SetBackgroundColor(AppPalette.ToolBarBackground);
            lHead.SetTextColor(AppPalette.PopupHeaderText);
            lHead.Text = Localization.GetString("search_vector_features");

            view.FindViewById<LinearLayout>(Resource.Id.FeatureSearchButtons).SetBackgroundColor(AppPalette.ToolBarBackground);

            View lOKButton = view.FindViewById<Button>(Resource.Id.FeatureSearchOK);
            lOKButton.SetBackgroundColor(AppPalette.ButtonBackground);
            lOKButton.Click += OnOK;
            View lCancelButton = view.FindViewById<Button>(Resource.Id.FeatureSearchCancel);
            lCancelButton.SetBackgroundColor(AppPalette.ButtonBackground);
            lCancelButton.Click += OnCancel;

            view.FindViewById<TextView>(Resource.Id.FeatureSearchAttributeLabel).SetBackgroundColor(AppPalette.ToolBarBackground);

            ListView lNameList = view.FindViewById<ListView>(Resource.Id.FeatureSearchAttribute);
            lNameList.Divider = new ColorDrawable(AppPalette.ViewListDivider);
            lNameList.DividerHeight = AppPalette.ListViewDividerHeight;

            mAttrNameAdapter = new AttrNameAdapter();
            lNameList.Adapter = mAttrNameAdapter;
            lNameList.ItemClick += OnAttrNameListItem;

            view.FindViewById<TextView>(Resource.Id.FeatureSearchValueLabel).SetBackgroundColor(AppPalette.ToolBarBackground);

            ListView lValueList = view.FindViewById<ListView>(Resource.Id.FeatureSearchValue);
            lValueList.Divider = new ColorDrawable(AppPalette.ViewListDivider);
            lValueList.DividerHeight = AppPalette.ListViewDividerHeight;

            // The name adapter must exist before this line, because the value adapter's
            // constructor stores it.
            mAttrValueAdapter = new AttrValueAdapter(mAttrNameAdapter);
            lValueList.Adapter = mAttrValueAdapter;
            lValueList.ItemClick += OnAttrValueListItem;

            view.FindViewById<LinearLayout>(Resource.Id.FeatureSearchFeatureTypes).SetBackgroundColor(AppPalette.ToolBarBackground);

            mPoints = view.FindViewById<Button>(Resource.Id.FeatureSearchPoints);
            mPoints.SetBackgroundColor(AppPalette.ButtonBackground);
            mPoints.Click += OnPoints;
            mPoints.LongClick += OnPointsTooltip;

            mLines = view.FindViewById<Button>(Resource.Id.FeatureSearchLines);
            mLines.SetBackgroundColor(AppPalette.ButtonBackground);
            mLines.Click += OnLines;
            mLines.LongClick += OnLinesTooltip;

            mAreas = view.FindViewById<Button>(Resource.Id.FeatureSearchAreas);
            mAreas.SetBackgroundColor(AppPalette.ButtonBackground);
            mAreas.Click += OnAreas;
            mAreas.LongClick += OnAreasTooltip;

            // All three filters start on, so every button is first drawn in the enabled colour.
            UpdateButtons();

            Map.UsageTracker.ReportPageView("FeatureSearchView");
        }

#region Event handlers

        /// <summary>
        /// Tapping a name row toggles its selection. The values are reloaded afterwards so they
        /// follow the new state. Tapping the selected row again clears the selection, and
        /// LoadValues then empties the value list.
        /// </summary>
        void OnAttrNameListItem(object aSender, AdapterView.ItemClickEventArgs aArgs)
        {
            mAttrNameAdapter.SelectItem(aArgs.Position);
            mAttrValueAdapter.LoadValues();
        }

        /// <summary>
        /// Value rows toggle one by one, so several values can be checked at once.
        /// </summary>
        void OnAttrValueListItem(object aSender, AdapterView.ItemClickEventArgs aArgs)
        {
            mAttrValueAdapter.SelectItem(aArgs.Position);
        }

        /// <summary>
        /// Flipping the filter rebuilds the name list, and that also clears its selection.
        /// LoadValues then finds nothing selected and empties the values, so any checked values are
        /// dropped. UpdateButtons runs last and repaints with the new flag.
        /// </summary>
        void OnPoints(object aSender, EventArgs aArgs)
        {
            bool lSelected = mAttrNameAdapter.IsSearchPointsEnabled();
            mAttrNameAdapter.SetSearchPointsEnabled(!lSelected);
            mAttrValueAdapter.LoadValues();
            UpdateButtons();
        }

        void OnLines(object aSender, EventArgs aArgs)
        {
            bool lSelected = mAttrNameAdapter.IsSearchLinesEnabled();
            mAttrNameAdapter.SetSearchLinesEnabled(!lSelected);
            mAttrValueAdapter.LoadValues();
            UpdateButtons();
        }

        void OnAreas(object aSender, EventArgs aArgs)
        {
            bool lSelected = mAttrNameAdapter.IsSearchAreasEnabled();
            mAttrNameAdapter.SetSearchAreasEnabled(!lSelected);
            mAttrValueAdapter.LoadValues();
            UpdateButtons();
        }

        /// <summary>
        /// Features are handed over before the popup closes. With no value checked, an empty list
        /// is passed.
        /// </summary>
        void OnOK(object aSender, EventArgs aArgs)
        {
            mAttrValueAdapter.SelectFeatures();

            Dismiss();
        }

        /// <summary>
        /// Closes the popup without touching the map selection.
        /// </summary>
        void OnCancel(object aSender, EventArgs aArgs)
        {
            Dismiss();
        }

        /// <summary>
        /// A long press shows a localized hint beside the pressed button.
        /// </summary>
        void OnPointsTooltip(object aSender, View.LongClickEventArgs aArgs)
        {
            MainActivity.Instance.ShowTooltip(aSender, Localization.GetString("search_points"));
        }

        void OnLinesTooltip(object aSender, View.LongClickEventArgs aArgs)
        {
            MainActivity.Instance.ShowTooltip(aSender, Localization.GetString("search_lines"));
        }

        void OnAreasTooltip(object aSender, View.LongClickEventArgs aArgs)
        {
            MainActivity.Instance.ShowTooltip(aSender, Localization.GetString("search_areas"));
        }

#endregion

        /// <summary>
        /// Repaints each filter button from the flags stored in the name adapter, which remains the
        /// only place that holds them.
        /// </summary>
        private void UpdateButtons()
        {
            Color lEnabled = AppPalette.ToolBarTextColor;
            Color lDisabled = AppPalette.ToolBarTextColorDisabled;

            bool lPointsOn = mAttrNameAdapter.IsSearchPointsEnabled();
            mPoints.SetTextColor(lPointsOn ? lEnabled : lDisabled);

            bool lLinesOn = mAttrNameAdapter.IsSearchLinesEnabled();
            mLines.SetTextColor(lLinesOn ? lEnabled : lDisabled);

            bool lAreasOn = mAttrNameAdapter.IsSearchAreasEnabled();
            mAreas.SetTextColor(lAreasOn ? lEnabled : lDisabled);
        }

        /// <summary>
        /// Lists the attribute names and allows at most one selected row. The index mSelItem refers
        /// to positions in mItems, so every rebuild resets it.
        /// </summary>
        class AttrNameAdapter : BaseAdapter<string>
        {
            /// <summary>
            /// Geometry filters passed to GetFeatures when names and values are loaded; all start
            /// true.
            /// </summary>
            bool mSearchPoints;
            bool mSearchLines;
            bool mSearchAreas;

            /// <summary>
            /// Tells LoadValues what a selected row stands for: the label, the description, or a
            /// named attribute.
            /// </summary>
            public enum NameType
            {
                FeatureName,
                FeatureDescription,
                AttributeName
            }

            public class NameItemData
            {
                public string mName;
                public NameType mNameType;

                public NameItemData(string aName, NameType aType)
                {
                    mName = aName;
                    mNameType = aType;
                }
            }

            class NameItemDataList : ListEx<NameItemData>
            {
                public NameItemDataList() { }
                public NameItemDataList(int aCapacity) : base(aCapacity) { }
            }

            NameItemDataList mItems;
            /// <summary>
            /// -1 means no row is selected. Any other value is an index into mItems.
            /// </summary>
            int              mSelItem;

            public AttrNameAdapter()
            {
                mSearchPoints = true;
                mSearchLines = true;
                mSearchAreas = true;

                mItems = new NameItemDataList();
                mSelItem = -1;

                // The list is filled right away, so the popup opens with names for all three
                // geometry kinds.
                LoadDataItems();
            }

            public bool IsSearchPointsEnabled()
            {
                return mSearchPoints;
            }

            /// <summary>
            /// Each setter rebuilds the names and notifies the list view. Because LoadDataItems
            /// resets mSelItem, callers must reload the value adapter afterwards.
            /// </summary>
            public void SetSearchPointsEnabled(bool aEnabled)
            {
                mSearchPoints = aEnabled;
                LoadDataItems();
                NotifyDataSetChanged();
            }

            public bool IsSearchLinesEnabled()
            {
                return mSearchLines;
            }

            public void SetSearchLinesEnabled(bool aEnabled)
            {
                mSearchLines = aEnabled;
                LoadDataItems();
                NotifyDataSetChanged();
            }

            public bool IsSearchAreasEnabled()
            {
                return mSearchAreas;
            }

            public void SetSearchAreasEnabled(bool aEnabled)
            {
                mSearchAreas = aEnabled;
                LoadDataItems();
                NotifyDataSetChanged();
            }

            /// <summary>
            /// Toggle selection. For example, with row 2 selected, SelectItem(2) sets -1, while
            /// SelectItem(4) moves the selection to row 4.
            /// </summary>
            public void SelectItem(int aPosition)
            {
                if (mSelItem == aPosition)
                    mSelItem = -1;
                else
                    mSelItem = aPosition;

                NotifyDataSetChanged();
            }

            /// <summary>
            /// Returns null when nothing is selected. LoadValues takes that to mean the value list
            /// should be emptied.
            /// </summary>
            public NameItemData GetSelectedItem()
            {
                if (mSelItem != -1)
                    return mItems[mSelItem];

                return null;
            }

            public override long GetItemId(int aPosition)
            {
                return aPosition;
            }

            public override string this[int aPosition]
            {
                get { return mItems[aPosition].mName; }
            }

            public override int Count
            {
                get { return mItems.Count; }
            }

            /// <summary>
            /// Recycled row views are reused when offered, and only new rows are inflated. The
            /// colours are set on every call, because a recycled view may still show another row's
            /// highlight.
            /// </summary>
            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                NameItemData lEntry = mItems[aPosition];

                View lView = aConvertView;

                if (lView == null)
                {
                    LayoutInflater lInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                    exc.Assert(lInflater != null);
                    lView = lInflater.Inflate(Resource.Layout.view_listview_item, null);
                }

                TextView lText = lView.FindViewById<TextView>(Resource.Id.ListViewItemText);
                lText.Text = lEntry.mName;
                lText.SetTextColor(AppPalette.ViewListEnabledText);

                if (mSelItem == aPosition)
                    lText.SetBackgroundColor(AppPalette.ViewListItemSelected);
                else
                    lText.SetBackgroundColor(AppPalette.ViewListItem);

                return lView;
            }

            /// <summary>
            /// Rebuilds the name rows from the current features: first the two bracketed entries,
            /// then every distinct attribute name in sorted order.
            /// </summary>
            private void LoadDataItems()
            {
                mItems.Clear();
                mSelItem = -1;

                // The three flags are this adapter's current filters. The value loaders pass the
                // same arguments, so names and values come from the same features.
                FeatureList lFeatures = MainActivity.Instance.MainView.GetFeatures(mSearchPoints, mSearchLines, mSearchAreas, true, false);

                // The SortedSet keeps each name once and returns them in the order of the default
                // string comparer. Names that differ only in case, such as "Type" and "type", stay
                // separate rows.
                SortedSet<string> lAttrNames = new SortedSet<string>();

                foreach (Feature lFeature in lFeatures)
                {
                    AttrValueList lAttrValueList = new AttrValueList(lFeature.GetAttributeValuePairs());

                    foreach (AttrValue lAttrval in lAttrValueList)
                    {
                        if (!lAttrNames.Contains(lAttrval.Name))
                            lAttrNames.Add(lAttrval.Name);
                    }
                }

                // The two bracketed entries are added only when at least one attribute name was
                // found. With no attribute names, the list stays empty even if the features have
                // labels.
                if (lAttrNames.Count > 0)
                {
                    mItems.Add(new NameItemData("<" + Localization.GetString("feature_name") + ">", NameType.FeatureName));
                    mItems.Add(new NameItemData("<" + Localization.GetString("feature_description") + ">", NameType.FeatureDescription));

                    foreach (string lAttrName in lAttrNames)
                        mItems.Add(new NameItemData(lAttrName, NameType.AttributeName));
                }
            }
        }

        /// <summary>
        /// Lists the distinct values for the selected name and lets the user check any number of
        /// them. Each row keeps the features that have that value.
        /// </summary>
        class AttrValueAdapter : BaseAdapter<string>
        {
            AttrNameAdapter mAttrNameAdapter;

            /// <summary>
            /// One distinct value, its checked state, and every feature that has it.
            /// </summary>
            class ValueItemData : IComparable<ValueItemData>
            {
                public string    mValue;
                public bool      mSelected;
                public FeatureList mFeatures;

                public ValueItemData(string aValue)
                {
                    mValue    = aValue;
                    mSelected = false;
                    mFeatures = new FeatureList();
                }

                /// <summary>
                /// Orders values by string.Compare on mValue; it is used when the loaders sort
                /// mItems.
                /// </summary>
                public int CompareTo(ValueItemData aOther)
                {
                    return string.Compare(mValue, aOther.mValue);
                }
            }

            class ValueItemDataList : ListEx<ValueItemData>
            {
                public ValueItemDataList() {}
                public ValueItemDataList(int aCapacity) : base(aCapacity) {}
            }

            ValueItemDataList mItems;

            public AttrValueAdapter(AttrNameAdapter aAttrNameAdapter)
            {
                mAttrNameAdapter = aAttrNameAdapter;
                mItems           = new ValueItemDataList();
            }

            /// <summary>
            /// Picks a loader from the kind of the selected name row. Without a selection, the list
            /// is only cleared. Every path rebuilds rows as new, unchecked objects, so checks made
            /// earlier do not survive a reload.
            /// </summary>
            public void LoadValues()
            {
                AttrNameAdapter.NameItemData lSelItem = mAttrNameAdapter.GetSelectedItem();

                if (lSelItem != null)
                {
                    switch (lSelItem.mNameType)
                    {
                        case AttrNameAdapter.NameType.FeatureName:
                            LoadFeatureNames();
                            break;

                        case AttrNameAdapter.NameType.FeatureDescription:
                            LoadFeatureDescriptions();
                            break;

                        case AttrNameAdapter.NameType.AttributeName:
                            LoadAttributeValues(lSelItem.mName);
                            break;

                        // NameType has just three members, so reaching this branch breaks an
                        // invariant.
                        default:
                exc.Assert(false);
                            break;
                    }
                }
                else
                    mItems.Clear();

                // Notifies in every case, so the list view also redraws after a clear.
                NotifyDataSetChanged();
            }

            public override long GetItemId(int aPosition)
            {
                return aPosition;
            }

            public override string this[int aPosition]
            {
                get { return mItems[aPosition].mValue; }
            }

            public override int Count
            {
                get { return mItems.Count; }
            }

            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                ValueItemData lItem = mItems[aPosition];

                View lView = aConvertView;

                if (lView == null)
                {
                    LayoutInflater lInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                    exc.Assert(lInflater != null);
                    lView = lInflater.Inflate(Resource.Layout.view_listview_item, null);
                }

                TextView lText = lView.FindViewById<TextView>(Resource.Id.ListViewItemText);
                lText.Text = lItem.mValue;
                lText.SetTextColor(AppPalette.ViewListEnabledText);
                
                lText.SetBackgroundColor(lItem.mSelected ? AppPalette.ViewListItemSelected : AppPalette.ViewListItem);

                return lView;
            }

            /// <summary>
            /// Flips only the checked state of the tapped row and leaves the other rows unchanged.
            /// </summary>
            public void SelectItem(int aPosition)
            {
                bool lSelected = mItems[aPosition].mSelected;
                mItems[aPosition].mSelected = !lSelected;

                NotifyDataSetChanged();
            }

            /// <summary>
            /// Gathers the features of every checked row in row order. A feature that sits in two
            /// checked rows is added twice.
            /// </summary>
            public void SelectFeatures()
            {
                FeatureList lFeatures = new FeatureList();

                foreach (ValueItemData lInfo in mItems)
                {
                    foreach (Feature lFeature in lInfo.mFeatures)
                    {
                        if (lInfo.mSelected)
                            lFeatures.Add(lFeature);
                    }
                }

                MainActivity.Instance.MainView.SearchController_SelectFeatures(lFeatures);
            }

            /// <summary>
            /// Groups the features by label. The dictionary finds the row for a label already seen,
            /// and new rows are appended to mItems in first-seen order. For example, labels "B",
            /// "A", "B" give row B with two features and row A with one; after Sort the order is A,
            /// B.
            /// </summary>
            private void LoadFeatureNames()
            {
                mItems.Clear();

                // Reads the filters from the name adapter so the values match the features the
                // names were taken from.
                FeatureList lFeatures = MainActivity.Instance.MainView.GetFeatures(mAttrNameAdapter.IsSearchPointsEnabled(), mAttrNameAdapter.IsSearchLinesEnabled(), mAttrNameAdapter.IsSearchAreasEnabled(), true, false);

                Dictionary<string, ValueItemData> lValueInfo = new Dictionary<string, ValueItemData>();

                foreach (Feature lFeature in lFeatures)
                {
                    string lValue = lFeature.GetLabel();

                    ValueItemData lInfo = null;
                    if (lValueInfo.ContainsKey(lValue))
                    {
                        lInfo = lValueInfo[lValue];
                    }
                    else
                    {
                        lInfo = new ValueItemData(lValue);
                        lValueInfo.Add(lValue, lInfo);
                        mItems.Add(lInfo);
                    }

                    lInfo.mFeatures.Add(lFeature);
                }

                // Sorting happens after grouping, so the dictionary can refer to rows without
                // tracking their positions.
                mItems.Sort();
            }

            /// <summary>
            /// Works like LoadFeatureNames but groups by the description instead of the label.
            /// </summary>
            private void LoadFeatureDescriptions()
            {
                mItems.Clear();

                FeatureList lFeatures = MainActivity.Instance.MainView.GetFeatures(mAttrNameAdapter.IsSearchPointsEnabled(), mAttrNameAdapter.IsSearchLinesEnabled(), mAttrNameAdapter.IsSearchAreasEnabled(), true, false);

                Dictionary<string, ValueItemData> lValueInfo = new Dictionary<string, ValueItemData>();

                foreach (Feature lFeature in lFeatures)
                {
                    string lValue = lFeature.GetDescription();

                    ValueItemData lInfo = null;
                    if (lValueInfo.ContainsKey(lValue))
                    {
                        lInfo = lValueInfo[lValue];
                    }
                    else
                    {
                        lInfo = new ValueItemData(lValue);
                        lValueInfo.Add(lValue, lInfo);
                        mItems.Add(lInfo);
                    }

                    lInfo.mFeatures.Add(lFeature);
                }

                mItems.Sort();
            }

            /// <summary>
            /// Gathers every value of aAttrName across the features, one row per distinct value.
            /// </summary>
            private void LoadAttributeValues(string aAttrName)
            {
                mItems.Clear();

                FeatureList lFeatures = MainActivity.Instance.MainView.GetFeatures(mAttrNameAdapter.IsSearchPointsEnabled(), mAttrNameAdapter.IsSearchLinesEnabled(), mAttrNameAdapter.IsSearchAreasEnabled(), true, false);

                Dictionary<string, ValueItemData> lValueInfo = new Dictionary<string, ValueItemData>();

                foreach (Feature lFeature in lFeatures)
                {
                    AttrValueList lAttrValueList = new AttrValueList(lFeature.GetAttributeValuePairs());

                    foreach (AttrValue lAttrval in lAttrValueList)
                    {
                        // The name match ignores case, but the value keys are case-sensitive.
                        // Choosing "Type" therefore also collects values stored under "type", and
                        // the values "Road" and "road" become separate rows.
                        if (string.Compare(aAttrName, lAttrval.Name, true) == 0)
                        {
                            ValueItemData lInfo = null;
                            if (lValueInfo.ContainsKey(lAttrval.Value))
                            {
                                lInfo = lValueInfo[lAttrval.Value];
                            }
                            else
                            {
                                lInfo = new ValueItemData(lAttrval.Value);
                                lValueInfo.Add(lAttrval.Value, lInfo);
                                mItems.Add(lInfo);
                            }

                            lInfo.mFeatures.Add(lFeature);
                        }
                    }
                }

                mItems.Sort();
            }
        }
    }
}

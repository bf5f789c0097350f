/*
 * Shows a popup of TelriRia package export options as a list of check rows under two header rows,
 * and reports the user's choice through the completion callback. The constructor inflates the
 * shared GeoPackage options layout, colors it, wires OK, Cancel and row clicks, and installs an
 * OptionsAdapter that owns the options object being edited. A list position is cast straight to a
 * RowContent value and also indexes smLabels, so the enum and the label array must keep the same
 * order and length. Tapping a row flips the matching option and redraws the list; OK hands the
 * adapter's options to the callback, Cancel hands null, and both dismiss the popup.
 */
using System;

using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

using WelvaZo.Core;

namespace WelvaZo.Droid
{
    /// <summary>
    /// Options for saving a TelriRia package (.gmmp): every option is a check row. Uses the same
    /// layout as the GeoPackage export options.
    /// </summary>
    public class TelriRiaPackageExportOptionsView : ExportOptionsView
    {
        public TelriRiaPackageExportOptionsView(Completed aCompleted)
            : base(aCompleted)
        {
            LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(null != inflater);

            // The layout is inflated without a parent, so the popup's own Width and Height are set
            // to wrap content just below.
            ContentView = inflater.Inflate(Resource.Layout.geopackage_export_options_layout, null);
            Width = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent;
            Focusable = true;
            SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            ContentView.FindViewById<RelativeLayout>(Resource.Id.geopackage_export_options_layout).SetBackgroundColor(AppPalette.ViewBackground);
            ContentView.FindViewById<View>(Resource.Id.geopackage_export_options_line2).SetBackgroundColor(AppPalette.ToolBarBackground);

            TextView titleText = ContentView.FindViewById<TextView>(Resource.Id.geopackage_export_options_title);
            titleText.SetBackgroundColor(AppPalette.ToolBarBackground);
            titleText.SetTextColor(AppPalette.ToolBarTextColor);
            titleText.Text = Localization.GetString("gmmp_export_options");

            Button okButton = ContentView.FindViewById<Button>(Resource.Id.geopackage_export_options_OK);
            okButton.SetBackgroundColor(AppPalette.ButtonBackground);
            okButton.SetTextColor(AppPalette.ToolBarTextColor);
            okButton.Click += OnOK;

            Button cancelButton = ContentView.FindViewById<Button>(Resource.Id.geopackage_export_options_cancel);
            cancelButton.SetBackgroundColor(AppPalette.ButtonBackground);
            cancelButton.SetTextColor(AppPalette.ToolBarTextColor);
            cancelButton.Click += OnCancel;

            ListView listView = ContentView.FindViewById<ListView>(Resource.Id.geopackage_export_options_listview);
            listView.Divider = new ColorDrawable(AppPalette.ViewListDivider);
            listView.DividerHeight = AppPalette.ListViewDividerHeight;

            // Each view builds a new adapter, and with it a new TelriRiaPackageExportOptions, so
            // every popup starts from that type's defaults rather than from earlier choices.
            mOptionsAdapter = new OptionsAdapter();
            listView.Adapter = mOptionsAdapter;
            listView.ItemClick += OnSettingClicked;

            Map.UsageTracker.ReportPageView("TelriRiaPackageExportOptionsView");
        }

        private void OnSettingClicked(object aSender, AdapterView.ItemClickEventArgs aArgs)
        {
            // Header rows are not enabled (IsEnabled), so they raise no ItemClick.
            RowContent row = mOptionsAdapter[aArgs.Position];
            // For example, a tap at position 5 casts to DoublePrecision and flips
            // mOptions.Vector.mDoublePrecision; NotifyDataSetChanged makes GetView redraw the
            // row's check mark from the new state.
            mOptionsAdapter.SetState(row, !mOptionsAdapter.GetState(row));
            mOptionsAdapter.NotifyDataSetChanged();
        }

        private void OnOK(object aSender, EventArgs aArgs)
        {
            // The callback receives the adapter's own options object, which is the same instance
            // the rows have been editing.
            mCompleted?.Invoke(ExportOptionsView.ReturnCode.OK, mOptionsAdapter.mOptions);
            Dismiss();
        }

        private void OnCancel(object aSender, EventArgs aArgs)
        {
            // Cancel passes null instead of options, so a callback must check the return code
            // before reading them.
            mCompleted?.Invoke(ExportOptionsView.ReturnCode.Cancel, null);
            Dismiss();
        }

        /// <summary>
        /// The value of each member is its list position (0 to 7), with the two headers at 0 and 4;
        /// inserting a row means updating smLabels and IsHeader to match.
        /// </summary>
        private enum RowContent
        {
            GeneralHeader,
            IncludeHiddenLayers,
            IncludeRasterLayers,
            IncludeViewBounds,
            VectorHeader,
            DoublePrecision,
            EmbedImages,
            EmbedAudio
        }

        /// <summary>
        /// Localization keys, one per RowContent value in the same order; its length of 8 is also
        /// the adapter's Count.
        /// </summary>
        private static readonly string[] smLabels =
        {
            "general", "include_hidden_layers", "include_raster_layers", "include_view_bounds",
            "vector_data", "double_precision", "embed_images", "embed_audio"
        };

        private OptionsAdapter mOptionsAdapter;

        private class OptionsAdapter : BaseAdapter<RowContent>
        {
            /// <summary>
            /// Public so that OnOK can pass it on once editing ends.
            /// </summary>
            public TelriRiaPackageExportOptions mOptions = new TelriRiaPackageExportOptions();

            /// <summary>
            /// The default branch answers for EmbedAudio and would also answer for a header row,
            /// but headers are never enabled or drawn as check rows, so it is not reached for them.
            /// </summary>
            public bool GetState(RowContent aRow)
            {
                switch (aRow)
                {
                    case RowContent.IncludeHiddenLayers: return mOptions.General.mIncludeHiddenLayers;
                    case RowContent.IncludeRasterLayers: return mOptions.General.mIncludeRasterLayers;
                    case RowContent.IncludeViewBounds: return mOptions.GeneralGmmp.mIncludeViewBounds;
                    case RowContent.DoublePrecision: return mOptions.Vector.mDoublePrecision;
                    case RowContent.EmbedImages: return mOptions.Vector.mEmbedImages;
                    default: return mOptions.Vector.mEmbedAudio;
                }
            }

            /// <summary>
            /// Mirrors GetState: each check row writes exactly one field, and the default branch
            /// stands for EmbedAudio.
            /// </summary>
            public void SetState(RowContent aRow, bool aState)
            {
                switch (aRow)
                {
                    case RowContent.IncludeHiddenLayers: mOptions.General.mIncludeHiddenLayers = aState; break;
                    case RowContent.IncludeRasterLayers: mOptions.General.mIncludeRasterLayers = aState; break;
                    case RowContent.IncludeViewBounds: mOptions.GeneralGmmp.mIncludeViewBounds = aState; break;
                    case RowContent.DoublePrecision: mOptions.Vector.mDoublePrecision = aState; break;
                    case RowContent.EmbedImages: mOptions.Vector.mEmbedImages = aState; break;
                    default: mOptions.Vector.mEmbedAudio = aState; break;
                }
            }

            public override RowContent this[int aPosition]
            {
                // No range check: a position outside 0 to 7 gives an undefined RowContent value,
                // which the switches then treat as EmbedAudio.
                get { return (RowContent)aPosition; }
            }

            public override int Count
            {
                get { return smLabels.Length; }
            }

            public override long GetItemId(int aPosition)
            {
                return aPosition;
            }

            public override int ViewTypeCount
            {
                // Two view types keep recycling apart, so a recycled aConvertView always comes
                // from the same layout as the row it is reused for.
                get { return 2; }
            }

            public override int GetItemViewType(int aPosition)
            {
                // Header rows get type 0 and check rows type 1; both must stay below
                // ViewTypeCount.
                return IsHeader(aPosition) ? 0 : 1;
            }

            public override bool IsEnabled(int aPosition)
            {
                return !IsHeader(aPosition);
            }

            /// <summary>
            /// Colors, text and check state are set on every call because a recycled view may still
            /// show another row's values.
            /// </summary>
            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                string label = Localization.GetString(smLabels[aPosition]);
                if (IsHeader(aPosition))
                {
                    View headerView = aConvertView ?? inflater.Inflate(Resource.Layout.generic_list_view_row_header_layout, null);
                    TextView header = headerView.FindViewById<TextView>(Resource.Id.generic_list_view_row_header_layout_text);
                    header.SetBackgroundColor(AppPalette.ViewListHeaderBackground);
                    header.SetTextColor(AppPalette.ViewListHeaderText);
                    header.Text = label;
                    return headerView;
                }

                View rowView = aConvertView ?? inflater.Inflate(Resource.Layout.checkbox_setting_row_layout, null);
                CheckedTextView checkText = rowView.FindViewById<CheckedTextView>(Resource.Id.checkbox_setting_row_layout_text);
                checkText.SetTextColor(AppPalette.ViewListEnabledText);
                checkText.Text = label;
                checkText.Checked = GetState((RowContent)aPosition);
                return rowView;
            }

            private static bool IsHeader(int aPosition)
            {
                // True only for positions 0 and 4, the two section headers.
                return (RowContent)aPosition == RowContent.GeneralHeader || (RowContent)aPosition == RowContent.VectorHeader;
            }
        }
    }
}

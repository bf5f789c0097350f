/*
 * Shows a small popup list offering camera or gallery as the source of an image and reports the
 * choice through the OnComplete delegate before dismissing itself. The constructor inflates the
 * menu layout, attaches an OptionsAdapter holding two fixed rows, and sets the popup width from
 * the adapter's text measurements. The camera row is disabled and grayed out whenever MainActivity
 * reports no camera. The click handler maps the row's private RowContent to the public Result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
    public class ImageSourceMenuPopup : PopupWindow
    {
        /// <summary>
        /// The delegate may be null; OnCamera and OnGallery check before calling it.
        /// </summary>
        public delegate void OnComplete(Result aResult);

        public enum Result
        {
            Camera,
            Gallery
        }

        public ImageSourceMenuPopup(OnComplete aOnComplete)
            : base(MainActivity.Instance)
        {
            mOnComplete = aOnComplete;

            LayoutInflater tInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(tInflater != null);

            View tContentView = tInflater.Inflate(Resource.Layout.view_adv_pulldown_menu, null);
            ContentView = tContentView;

            // WrapContent is a placeholder for the width, which is replaced below by the measured
            // width; the height stays wrap content.
            Width = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent;

            // Lets the popup take focus so its list can receive input.
            Focusable = true;
            SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            ListView tListView = ContentView.FindViewById<ListView>(Resource.Id.lvPopupMenu);
            tListView.Divider = new ColorDrawable(AppPalette.PopupListDivider);
            tListView.DividerHeight = AppPalette.ListViewDividerHeight;
            mOptionsAdapter = new OptionsAdapter();
            tListView.Adapter = mOptionsAdapter;
            // ListView raises ItemClick only for rows whose IsEnabled is true, so a disabled
            // camera row never reaches the handler.
            tListView.ItemClick += OnImageSourceClicked;

            // Measured after the adapter exists because the width comes from its item texts.
            Width = mOptionsAdapter.GetMinimumWidth();

            Core.Map.UsageTracker.ReportPageView("ImageSourceMenuPopup");
        }

        /// <summary>
        /// Holds one row's label, description, icon resource and the RowContent the click handler
        /// switches on.
        /// </summary>
        private struct ItemData
        {
            public ItemData(string aSourceName, string aSourceDescription, int aIconResId, RowContent aRowContent)
            {
                mSourceName = aSourceName;
                mSourceDescription = aSourceDescription;
                mIconResId = aIconResId;
                mRowContent = aRowContent;
            }

            public string mSourceName;
            public string mSourceDescription;
            public int mIconResId;
            public RowContent mRowContent;
        }

        /// <summary>
        /// Kept separate from Result; OnImageSourceClicked translates one to the other.
        /// </summary>
        private enum RowContent
        {
            Camera,
            Gallery
        }

        private class OptionsAdapter : BaseAdapter<ItemData>
        {
            public OptionsAdapter()
            {
                mItems = new List<ItemData>();

                // The order of Add decides row positions: Camera at 0 and Gallery at 1.
                mItems.Add(new ItemData(Localization.GetString("camera"), Localization.GetString("attach_camera_image"), Resource.Drawable.cameraIcon, RowContent.Camera));
                mItems.Add(new ItemData(Localization.GetString("gallery"), Localization.GetString("attach_gallery_image"), Resource.Drawable.photo_libraryIcon, RowContent.Gallery));
            }

            /// <summary>
            /// Measures every label at the label text size and every description at the detail text
            /// size, each padded with the width of "0000". It returns the widest result plus a 64
            /// dp icon allowance converted to pixels. For example, a widest text of 300 px at
            /// density 2.0 gives 300 + 128 = 428 px.
            /// </summary>
            public int GetMinimumWidth()
            {
                int tMaxLabelWidth = 0;

                Android.Widget.TextView tTextView = new Android.Widget.TextView(MainActivity.Instance);

                tTextView.SetTextSize(Android.Util.ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt);

                Rect tTextBounds = new Rect();

                foreach (var curItem in mItems)
                {
                    var tTestString = curItem.mSourceName + "0000";
                    // GetTextBounds reports the pixel bounds of the string as drawn with the
                    // view's current text size.
                    tTextView.Paint.GetTextBounds(tTestString, 0, tTestString.Length, tTextBounds);
                    tMaxLabelWidth = System.Math.Max(tTextBounds.Width(), tMaxLabelWidth);
                }

                tTextView.SetTextSize(Android.Util.ComplexUnitType.Pt, AppPalette.MenuPopupDetailTextSizePt);

                foreach (var curItem in mItems)
                {
                    var tTestString = curItem.mSourceDescription + "0000";
                    tTextView.Paint.GetTextBounds(tTestString, 0, tTestString.Length, tTextBounds);
                    tMaxLabelWidth = System.Math.Max(tTextBounds.Width(), tMaxLabelWidth);
                }

                var tMetrics = MainActivity.Instance.Resources.DisplayMetrics;
                float tDensity = tMetrics.Density;

                int nIconWidth = (int)(64.0f * tDensity);

                return tMaxLabelWidth + nIconWidth;
            }


            public override long GetItemId(int aPosition)
            {
                // Rows are fixed, so the position serves as the ID.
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

            public override bool IsEnabled(int aPosition)
            {
                // Camera availability is checked on every call, so drawing and clicking both use
                // the current state.
                if ((mItems[aPosition].mRowContent == RowContent.Camera) &&
                    (MainActivity.Instance.IsCameraAvailable() == false))
                    return false;

                return true;
            }

            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                var tItemData = mItems[aPosition];

                // The ListView may supply a recycled row; every property below is set on each
                // call, so a reused row keeps no icon, text or color from its previous item.
                var tRowView = aConvertView;

                if (tRowView == null)
                {
                    LayoutInflater tInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                    exc.Assert(tInflater != null);

                    tRowView = tInflater.Inflate(Resource.Layout.view_adv_pulldown_menu_row, null);
                }

                var tIconImageView = tRowView.FindViewById<ImageView>(Resource.Id.ivMenuOptionIcon);
                tIconImageView.SetImageResource(tItemData.mIconResId);

                var tSourceLabel = tRowView.FindViewById<TextView>(Resource.Id.tvMenuSourceLabel);
                tSourceLabel.Text = tItemData.mSourceName;
                tSourceLabel.SetTextSize(Android.Util.ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt);

                var tDetailLabel = tRowView.FindViewById<TextView>(Resource.Id.tvMenuSourceDescription);
                tDetailLabel.Text = tItemData.mSourceDescription;
                tDetailLabel.SetTextSize(Android.Util.ComplexUnitType.Pt, AppPalette.MenuPopupDetailTextSizePt);

                // Uses the same test ListView uses for clicks, so the gray look matches rows that
                // cannot be clicked.
                if (IsEnabled(aPosition))
                {
                    tIconImageView.SetColorFilter(null);
                    tSourceLabel.SetTextColor(AppPalette.PopupListEnabledText);
                    tDetailLabel.SetTextColor(AppPalette.PopupListEnabledText);
                }
                else
                {
                    // gray out
                    tIconImageView.SetColorFilter(AppPalette.ButtonTintDisabled);
                    tSourceLabel.SetTextColor(AppPalette.PopupListDisabledText);
                    tDetailLabel.SetTextColor(AppPalette.PopupListDisabledText);
                }

                return tRowView;
            }

            List<ItemData> mItems;
        }

        private void OnImageSourceClicked(object aSender, AdapterView.ItemClickEventArgs aArgs)
        {
            // The adapter indexer returns the ItemData at the clicked position.
            switch (mOptionsAdapter[aArgs.Position].mRowContent)
            {
                case RowContent.Camera: OnCamera(); break;
                case RowContent.Gallery: OnGallery(); break;
                default: exc.Assert(false); break;
            }

            // The popup closes after the callback has run, whichever row was chosen.
            Dismiss();
        }

        private void OnCamera()
        {
            if (mOnComplete != null)
                mOnComplete(Result.Camera);
        }

        private void OnGallery()
        {
            if (mOnComplete != null)
                mOnComplete(Result.Gallery);
        }

        private OptionsAdapter mOptionsAdapter;

        private OnComplete mOnComplete;
    }
}

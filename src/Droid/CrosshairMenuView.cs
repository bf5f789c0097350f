/*
 * Shows a pop-up that lets the user pick one crosshair from the static
 * CrosshairViewOverlay.mCrosshairTypes table and reports the choice through a PickComplete
 * callback. The constructor inflates and colours the layout, wires the OK, Cancel and list-click
 * handlers, and preselects the row whose filename matches the one passed in. The nested adapter
 * holds the only selection state, a row index. List clicks change that index. OK turns the index
 * back into a filename for the callback, and Cancel reports an empty name. Both buttons then
 * dismiss the window.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
    public class CrosshairMenuView : PopupWindow
    {
        public enum ReturnCode
        {
            eOK,
            eCancel,
            /// <summary>
            /// OK is an alias with the same underlying value as eOK, so a caller comparing against
            /// either name gets the same result.
            /// </summary>
            OK = eOK
        }

        /// <summary>
        /// aFilename is the chosen crosshair's mFilename on eOK and String.Empty on eCancel.
        /// </summary>
        public delegate void PickComplete(ReturnCode aCode, string aFilename);

        /// <summary>
        /// May be null; both button handlers check it before calling and still dismiss the window
        /// either way.
        /// </summary>
        PickComplete mPickComplete;
        CrosshairAdapter mCrosshairListAdapter;

        /// <summary>
        /// aFilename is only used to pick the initially checked row; it is not stored.
        /// </summary>
        public CrosshairMenuView(string aFilename, PickComplete aPickComplete) : base(MainActivity.Instance)
        {
            mPickComplete = aPickComplete;

            LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(layoutInflater != null);
            View view = layoutInflater.Inflate(Resource.Layout.ShowMenuContent, null);


            ContentView = view;
            Width = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent;
            // Making the window focusable lets the list and buttons take touches and key input
            // while the pop-up is showing.
            Focusable = true;
            SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(AppPalette.PopupBackground));

            // Set background colors
            RelativeLayout rl = ContentView.FindViewById<RelativeLayout>(Resource.Id.linearLayoutConment);
            rl.SetBackgroundColor(AppPalette.ViewBackground);

            View viewHeader = ContentView.FindViewById<View>(Resource.Id.view_header);
            viewHeader.SetBackgroundColor(AppPalette.ToolBarBackground);


            TextView textViewHeader = ContentView.FindViewById<TextView>(Resource.Id.textview_header);
            textViewHeader.SetBackgroundColor(AppPalette.ToolBarBackground);
            textViewHeader.SetTextColor(AppPalette.ToolBarTextColor);
            textViewHeader.Text = Localization.GetString("select_crosshair");

            Button buttonOK = ContentView.FindViewById<Button>(Resource.Id.btn_ok);
            buttonOK.SetBackgroundColor(AppPalette.ButtonBackground);
            buttonOK.SetTextColor(AppPalette.ToolBarTextColor);
            buttonOK.Click += OnOK;

            Button buttonCancel = ContentView.FindViewById<Button>(Resource.Id.btn_cancel);
            buttonCancel.SetBackgroundColor(AppPalette.ButtonBackground);
            buttonCancel.SetTextColor(AppPalette.ToolBarTextColor);
            buttonCancel.Click += OnCancel;

            ListView settingListView = ContentView.FindViewById<ListView>(Resource.Id.listview_menu);
            settingListView.Divider = new Android.Graphics.Drawables.ColorDrawable(AppPalette.ViewListDivider);
            settingListView.DividerHeight = AppPalette.ListViewDividerHeight;

            mCrosshairListAdapter = new CrosshairAdapter();
            settingListView.Adapter = mCrosshairListAdapter;
            settingListView.ItemClick += OnSettingClicked;

            // Set the default selection
            for (int i = 0; i < CrosshairViewOverlay.mCrosshairTypes.Length; i++)
            {
                // The first matching entry wins. If nothing matches, including when aFilename is
                // null or unknown, the adapter keeps its constructor default of 0, so the first
                // crosshair type starts checked.
                if (aFilename == CrosshairViewOverlay.mCrosshairTypes[i].mFilename)
                {
                    mCrosshairListAdapter.SetSelCrosshair(i);
                    break;
                }
            }


            Map.UsageTracker.ReportPageView("CrosshairMenuView");
        }

        /// <summary>
        /// Serves rows straight from the static mCrosshairTypes array, so Count, the indexer and
        /// GetView all follow that array's length and order; the only state kept here is the
        /// checked row index.
        /// </summary>
        private class CrosshairAdapter : BaseAdapter<string>
        {
            /// <summary>
            /// Row index of the checked crosshair. It is always a position that was passed in from
            /// a list click or a matched array index, which keeps OnOK's array lookup in range.
            /// </summary>
            private int mSelCrosshair;

            public CrosshairAdapter()
            {
                mSelCrosshair = 0;
            }

            public int GetSelCrosshair()
            {
                return mSelCrosshair;
            }

            public void SetSelCrosshair(int aSel)
            {
                mSelCrosshair = aSel;
            }

            public override long GetItemId(int aPosition)
            {
                // Row ids are just positions, so ids change if the array order changes.
                return aPosition;
            }

            public override string this[int aPosition]
            {
                get
                {
                    return CrosshairViewOverlay.mCrosshairTypes[aPosition].mFilename;
                }
            }

            public override int Count
            {
                get
                {
                    return CrosshairViewOverlay.mCrosshairTypes.Length;
                }
            }

            /// <summary>
            /// Every field of the row is set on each call, including Checked. A recycled
            /// aConvertView therefore never shows the image, name or check mark of the row it last
            /// displayed.
            /// </summary>
            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                View view = aConvertView;

                if (view == null)
                {
                    LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                    exc.Assert(layoutInflater != null);
                    view = layoutInflater.Inflate(Resource.Layout.ShowMenuCrosshairItem, null);
                }

                ImageView imageViewCrosshair = view.FindViewById<ImageView>(Resource.Id.imageview_crosshair);
                imageViewCrosshair.SetImageResource(CrosshairViewOverlay.mCrosshairTypes[aPosition].mResID);
                imageViewCrosshair.SetBackgroundColor(AppPalette.ViewBackground);

                CheckedTextView textViewCrosshairName = view.FindViewById<CheckedTextView>(Resource.Id.textview_crosshair_name);
                textViewCrosshairName.SetBackgroundColor(AppPalette.ViewBackground);
                textViewCrosshairName.SetTextColor(AppPalette.ViewListEnabledText);
                textViewCrosshairName.Text = CrosshairViewOverlay.mCrosshairTypes[aPosition].mDisplayName;
                // Only the row equal to mSelCrosshair shows checked, so the list acts as a
                // single-choice list.
                textViewCrosshairName.Checked = aPosition == mSelCrosshair;

                return view;
            }
        }

        void OnSettingClicked(object aSender, ListView.ItemClickEventArgs aArgs)
        {
            mCrosshairListAdapter.SetSelCrosshair(aArgs.Position);
            // Changing the index alone does not redraw anything. This call makes the list rebind
            // its rows, so the old row loses its check mark and the clicked row gains it.
            mCrosshairListAdapter.NotifyDataSetChanged();
        }

        void OnOK(object aSender, System.EventArgs aArgs)
        {
            if (mPickComplete != null)
            {
                int sel = mCrosshairListAdapter.GetSelCrosshair();
                // Converts the selected index back into a filename. For example, if the third row
                // was clicked, sel is 2 and the callback receives mCrosshairTypes[2].mFilename.
                mPickComplete(ReturnCode.eOK, CrosshairViewOverlay.mCrosshairTypes[sel].mFilename);
            }
            Dismiss();
        }

        void OnCancel(object aSender, System.EventArgs aArgs)
        {
            if (mPickComplete != null)
            {
                // Cancel reports an empty filename rather than null, so a callback can use the
                // string without a null check.
                mPickComplete(ReturnCode.eCancel, System.String.Empty);
            }

            Dismiss();
        }
    }
}

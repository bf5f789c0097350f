/*
 * Shows a focusable popup that lists every entry of GpsLocationViewOverlay.mSymbolTypes, one row
 * each with an icon, a display name and a check mark. The constructor checks the row whose
 * location filename matches the given one. Tapping a row only moves the check through the
 * adapter's selected index, and the caller learns nothing until OK or Cancel is pressed. OK hands
 * the checked row's location filename to the PickComplete callback, Cancel hands it an empty
 * string, and both then dismiss the popup.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
    /// <summary>
    /// Popup that lists the GPS location symbols and returns the chosen symbol's location filename
    /// through the PickComplete callback. Laid out as the crosshair menu.
    /// </summary>
    public class GpsLocationSymbolMenuView : PopupWindow
    {
        /// <summary>
        /// Tells the PickComplete callback whether the user confirmed with OK or left with Cancel.
        /// </summary>
        public enum ReturnCode
        {
            OK,
            Cancel
        }

        /// <summary>
        /// Receives the outcome once, just before the popup dismisses itself; with Cancel the
        /// filename is always an empty string.
        /// </summary>
        public delegate void PickComplete(ReturnCode aCode, string aLocationFilename);

        /// <summary>
        /// May be null; OnOK and OnCancel then only dismiss the popup.
        /// </summary>
        PickComplete mPickComplete;
        SymbolAdapter mSymbolListAdapter;

        /// <summary>
        /// aLocationFilename sets the initial check mark; if it matches no symbol, the default one
        /// is checked, as GpsLocationViewOverlay then draws it.
        /// </summary>
        public GpsLocationSymbolMenuView(string aLocationFilename, PickComplete aPickComplete) : base(MainActivity.Instance)
        {
            mPickComplete = aPickComplete;

            // The inflater is taken from the main activity, so MainActivity.Instance must already
            // be set when this popup is built.
            LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(layoutInflater != null);
            ContentView = layoutInflater.Inflate(Resource.Layout.ShowMenuContent, null);
            Width = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent;
            // Focusable lets the popup take touches and key input itself, so its list and buttons
            // respond while it is showing.
            Focusable = true;
            SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(AppPalette.PopupBackground));

            ContentView.FindViewById<RelativeLayout>(Resource.Id.linearLayoutConment).SetBackgroundColor(AppPalette.ViewBackground);
            ContentView.FindViewById<View>(Resource.Id.view_header).SetBackgroundColor(AppPalette.ToolBarBackground);

            TextView textViewHeader = ContentView.FindViewById<TextView>(Resource.Id.textview_header);
            textViewHeader.SetBackgroundColor(AppPalette.ToolBarBackground);
            textViewHeader.SetTextColor(AppPalette.ToolBarTextColor);
            textViewHeader.Text = Localization.GetString("gps_location_symbol");

            Button buttonOK = ContentView.FindViewById<Button>(Resource.Id.btn_ok);
            buttonOK.SetBackgroundColor(AppPalette.ButtonBackground);
            buttonOK.SetTextColor(AppPalette.ToolBarTextColor);
            buttonOK.Click += OnOK;

            Button buttonCancel = ContentView.FindViewById<Button>(Resource.Id.btn_cancel);
            buttonCancel.SetBackgroundColor(AppPalette.ButtonBackground);
            buttonCancel.SetTextColor(AppPalette.ToolBarTextColor);
            buttonCancel.Click += OnCancel;

            ListView symbolListView = ContentView.FindViewById<ListView>(Resource.Id.listview_menu);
            symbolListView.Divider = new Android.Graphics.Drawables.ColorDrawable(AppPalette.ViewListDivider);
            symbolListView.DividerHeight = AppPalette.ListViewDividerHeight;

            mSymbolListAdapter = new SymbolAdapter();
            symbolListView.Adapter = mSymbolListAdapter;
            symbolListView.ItemClick += OnSymbolClicked;

            // The validated filename is compared with each symbol in order, and the first equal
            // entry becomes the checked row.
            string locationFilename = GpsLocationViewOverlay.ValidateLocationFilename(aLocationFilename);
            for (int i = 0; i < GpsLocationViewOverlay.mSymbolTypes.Length; i++)
            {
                if (locationFilename == GpsLocationViewOverlay.mSymbolTypes[i].mLocationFilename)
                {
                    mSymbolListAdapter.SetSelSymbol(i);
                    break;
                }
            }

            Map.UsageTracker.ReportPageView("GpsLocationSymbolMenuView");
        }

        /// <summary>
        /// Rows map one to one onto GpsLocationViewOverlay.mSymbolTypes.
        /// </summary>
        private class SymbolAdapter : BaseAdapter<string>
        {
            /// <summary>
            /// Index into mSymbolTypes of the checked row; it starts at 0, so row 0 is checked
            /// until SetSelSymbol is called.
            /// </summary>
            private int mSelSymbol;

            public int GetSelSymbol()
            {
                return mSelSymbol;
            }

            public void SetSelSymbol(int aSel)
            {
                mSelSymbol = aSel;
            }

            public override long GetItemId(int aPosition)
            {
                return aPosition;
            }

            public override string this[int aPosition]
            {
                // The indexer returns the row's location filename, which is what OnOK passes to
                // the callback.
                get { return GpsLocationViewOverlay.mSymbolTypes[aPosition].mLocationFilename; }
            }

            public override int Count
            {
                get { return GpsLocationViewOverlay.mSymbolTypes.Length; }
            }

            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                View view = aConvertView;
                // A recycled row view is reused as it is and only a missing one is inflated; every
                // field is set again below, so no stale icon, name or check survives the reuse.
                if (view == null)
                {
                    LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                    view = layoutInflater.Inflate(Resource.Layout.ShowMenuCrosshairItem, null);
                }

                ImageView imageViewSymbol = view.FindViewById<ImageView>(Resource.Id.imageview_crosshair);
                imageViewSymbol.SetImageResource(GpsLocationViewOverlay.mSymbolTypes[aPosition].mLocationResID);
                imageViewSymbol.SetBackgroundColor(AppPalette.ViewBackground);

                CheckedTextView textViewSymbolName = view.FindViewById<CheckedTextView>(Resource.Id.textview_crosshair_name);
                textViewSymbolName.SetBackgroundColor(AppPalette.ViewBackground);
                textViewSymbolName.SetTextColor(AppPalette.ViewListEnabledText);
                textViewSymbolName.Text = GpsLocationViewOverlay.mSymbolTypes[aPosition].mDisplayName;
                // Exactly one row shows the check: the one whose position equals mSelSymbol.
                textViewSymbolName.Checked = aPosition == mSelSymbol;

                return view;
            }
        }

        void OnSymbolClicked(object aSender, ListView.ItemClickEventArgs aArgs)
        {
            mSymbolListAdapter.SetSelSymbol(aArgs.Position);
            // Without this the list would not rebind its rows, and the old check mark would stay
            // visible.
            mSymbolListAdapter.NotifyDataSetChanged();
        }

        void OnOK(object aSender, System.EventArgs aArgs)
        {
            if (mPickComplete != null)
            {
                // Reads the checked index at press time; for example, after tapping row 2 the
                // callback gets mSymbolTypes[2].mLocationFilename.
                mPickComplete(ReturnCode.OK, mSymbolListAdapter[mSymbolListAdapter.GetSelSymbol()]);
            }
            Dismiss();
        }

        void OnCancel(object aSender, System.EventArgs aArgs)
        {
            if (mPickComplete != null)
            {
                mPickComplete(ReturnCode.Cancel, System.String.Empty);
            }
            Dismiss();
        }
    }
}

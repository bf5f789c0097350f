/*
 * Shows a popup for picking and managing GPS-over-IP devices, built around DeviceAdapter, which
 * holds the device list read from Configuration and the index of the selected row. Tapping a row
 * selects it, and EnableButtons turns Edit and Delete on only while a row is selected. Add and
 * Edit open a full-screen AdvancedGpsIpDeviceView on the adapter's own list object, with -1 for a
 * new device or the selected index, and its EditComplete callback refreshes the list and sets
 * mModified. Delete asks for confirmation with a yes/no MessageDialog before removing the selected
 * row. OK writes the list back through Configuration.SetIpGpsDeviceList only when mModified is
 * set, and Cancel dismisses without writing.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Interop;
using Android.Graphics.Drawables;
using WelvaZo.Core;
using Configuration = WelvaZo.Core.Configuration;

namespace WelvaZo.Droid
{
    using static WelvaZo.Core.Map;
    /// <summary>
    /// The AdvancedGpsIpDeviceListView shows a full screen dialog with a device list for selecting an advanced GPS IP device
    /// as well as buttons for adding, editing and deleting devices.
    /// </summary>
	public class AdvancedGpsIpDeviceListView : PopupWindow
    {
        // Device Adapter
        private class DeviceAdapter : BaseAdapter<IpGpsDeviceConfig> 
        {
            /// <summary>
            /// This same list object is handed to the editor views and written back on OK, so every
            /// change happens in this one instance.
            /// </summary>
            IpGpsDeviceConfigList mDeviceList;
            /// <summary>
            /// Index of the highlighted row, or -1 when no row is selected; EnableButtons and
            /// GetView both test against it.
            /// </summary>
            int mSelRow;

            public DeviceAdapter()
            {
                mDeviceList = Configuration.GetIpGpsDeviceList();
                mSelRow = -1;
            }

            public int GetSelRow()
            {
                return mSelRow;
            }
           
            /// <summary>
            /// NotifyDataSetChanged makes the list call GetView again so the highlight moves;
            /// tapping a row that is already selected, say row 2 while mSelRow is 2, skips the
            /// redraw.
            /// </summary>
            public void SetSelRow(int aSel)
            {
                if (mSelRow != aSel)
                {
                    mSelRow = aSel;
                    NotifyDataSetChanged();
                }
            }

            public IpGpsDeviceConfigList GetDeviceList()
            {
                return mDeviceList;
            }

            /// <summary>
            /// Needs a valid mSelRow, which holds because the Delete button is enabled only while a
            /// row is selected. The selection is cleared afterwards because later rows shift down:
            /// removing row 1 of 3 moves the old row 2 to index 1.
            /// </summary>
            public void DeleteSelectedDevice()
            {
                mDeviceList.RemoveAt(mSelRow);
                mSelRow = -1;
                NotifyDataSetChanged();
            }

            /// <summary>
            /// The position serves as the id, so ids are not stable and move up when an earlier row
            /// is deleted.
            /// </summary>
            public override long GetItemId(int aPosition)
            {
                return aPosition;
            }

            public override IpGpsDeviceConfig this[int aPosition] { get { return mDeviceList[aPosition]; } }

            public override int Count { get { return mDeviceList.Count; } }

            /// <summary>
            /// A recycled convertView still has the colours and text of the row it last showed, so
            /// both are set on every call, not only when a new view is inflated.
            /// </summary>
            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                IpGpsDeviceConfig device = mDeviceList[aPosition];

                View view = aConvertView;

                if (view == null)
                {
                    LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                    exc.Assert(layoutInflater != null);

                    view = layoutInflater.Inflate(Resource.Layout.advanced_gps_ip_device_list_item, null);
                }

                TextView nameView = view.FindViewById<TextView>(Resource.Id.agidli_name);
                nameView.SetTextColor(AppPalette.ViewListEnabledText);
                nameView.SetBackgroundColor(mSelRow == aPosition ? AppPalette.ViewListItemSelected : AppPalette.ViewListItem);
                nameView.Text = device.mName;

                return view;
            }
        }

        /// <summary>
        /// Set only by a modified edit or a confirmed delete; OK writes the list back to
        /// Configuration only when this is true.
        /// </summary>
        private bool mModified;
        private DeviceAdapter mDeviceAdapter;
        private ImageButton mEdit;
        private ImageButton mDelete;

        public AdvancedGpsIpDeviceListView() : base(MainActivity.Instance)
        {
            mModified = false;

            LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(layoutInflater != null);
            View layout = layoutInflater.Inflate(Resource.Layout.advanced_gps_ip_device_list_layout, null);
            ContentView = layout;
            Width = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent; 

            // Lets the popup take input focus, so taps and keys reach the list and buttons.
            Focusable = true;
            SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            ContentView.FindViewById<RelativeLayout>(Resource.Id.agidl_root).SetBackgroundColor(AppPalette.ViewBackground);
            ContentView.FindViewById<View>(Resource.Id.agidl_topToolbar).SetBackgroundColor(AppPalette.ToolBarBackground);
            ContentView.FindViewById<View>(Resource.Id.agidl_bottomToolbar).SetBackgroundColor(AppPalette.ToolBarBackground);

            TextView headerView = ContentView.FindViewById<TextView>(Resource.Id.agidl_header);
            headerView.SetBackgroundColor(AppPalette.ToolBarBackground);
            headerView.SetTextColor(AppPalette.PopupHeaderText);
            headerView.Text = Localization.GetString("gps_over_ip_devices");

            ListView deviceList = ContentView.FindViewById<ListView>(Resource.Id.agidl_deviceList);
            deviceList.Divider = new ColorDrawable(AppPalette.ViewListDivider);
            deviceList.DividerHeight = AppPalette.ListViewDividerHeight;

            mDeviceAdapter = new DeviceAdapter();
            deviceList.Adapter = mDeviceAdapter;
            deviceList.ItemClick += OnDeviceClicked;

            Button okView = ContentView.FindViewById<Button>(Resource.Id.agidl_ok);
            okView.SetBackgroundColor(AppPalette.ButtonBackground);
            okView.Click += OnOK;

            Button cancelView = ContentView.FindViewById<Button>(Resource.Id.agidl_cancel);
            cancelView.SetBackgroundColor(AppPalette.ButtonBackground);
            cancelView.Click += OnCancel;

            ImageButton addView = ContentView.FindViewById<ImageButton>(Resource.Id.agidl_add);
            addView.SetBackgroundColor(AppPalette.ButtonBackground);
            addView.Click += OnAdd;
            addView.LongClick += OnAddTooltip;

            mEdit = ContentView.FindViewById<ImageButton>(Resource.Id.agidl_edit);
            mEdit.SetBackgroundColor(AppPalette.ButtonBackground);
            mEdit.Click += OnEdit;
            mEdit.LongClick += OnEditTooltip;

            mDelete = ContentView.FindViewById<ImageButton>(Resource.Id.agidl_delete);
            mDelete.SetBackgroundColor(AppPalette.ButtonBackground);
            mDelete.Click += OnDelete;
            mDelete.LongClick += OnDeleteTooltip;

            // No row is selected yet, so this call starts Edit and Delete out disabled.
            EnableButtons();

            UsageTracker.ReportPageView("AdvancedGpsIpDeviceListView");
        }

        /// <summary>
        /// The list passes the tapped position; it becomes the selection and the buttons are
        /// updated to match.
        /// </summary>
        private void OnDeviceClicked(object aSender, AdapterView.ItemClickEventArgs aArgs)
        {
            mDeviceAdapter.SetSelRow(aArgs.Position);
            EnableButtons();
        }

        private void OnOK(object aSender, EventArgs aArgs)
        {
            if (mModified)
            {
                // Save changes
                IpGpsDeviceConfigList configList = mDeviceAdapter.GetDeviceList();
                Configuration.SetIpGpsDeviceList(configList);
            }

            Dismiss();
        }

        private void OnCancel(object aSender, EventArgs aArgs)
        {
            Dismiss();
        }

        /// <summary>
        /// -1 tells the editor there is no existing row, so it works on a new entry. The editor is
        /// as wide as the screen and as tall as the screen minus the status bar, and it is placed
        /// at 0,0.
        /// </summary>
        private void OnAdd(object aSender, EventArgs aArgs)
        {
            AdvancedGpsIpDeviceView adv = new AdvancedGpsIpDeviceView(mDeviceAdapter.GetDeviceList(), -1, new AdvancedGpsIpDeviceView.EditComplete(EditDeviceComplete));
            adv.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            adv.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight(); ;
            adv.ShowAtLocation(adv.ContentView, GravityFlags.NoGravity, 0, 0);
        }
        
        /// <summary>
        /// Passes the selected index, which is at least 0 because Edit is enabled only while a row
        /// is selected.
        /// </summary>
        private void OnEdit(object aSender, EventArgs aArgs)
        {
            AdvancedGpsIpDeviceView adv = new AdvancedGpsIpDeviceView(mDeviceAdapter.GetDeviceList(), mDeviceAdapter.GetSelRow(), new AdvancedGpsIpDeviceView.EditComplete(EditDeviceComplete));
            adv.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            adv.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight(); ;
            adv.ShowAtLocation(adv.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        /// <summary>
        /// The editor worked on the adapter's own list, so NotifyDataSetChanged is enough to show
        /// its result; the selected row is left as it was.
        /// </summary>
        public void EditDeviceComplete(bool aIsModified)
        {
            if (aIsModified)
            {
                // Refresh list
                mDeviceAdapter.NotifyDataSetChanged();
                mModified = true;
            }
        }

        /// <summary>
        /// The dialog has an empty title, and the delete waits for OnDeleteDeviceConfirm.
        /// </summary>
        private void OnDelete(object aSender, EventArgs aArgs)
        {
            MessageDialog messageDialog = new MessageDialog("", Localization.GetString("delete_selected_device"), MessageDialog.Type.YesNo, false, 0, OnDeleteDeviceConfirm);
            messageDialog.Show();
        }

        /// <summary>
        /// Only a Yes answer deletes; the delete clears the selection, so EnableButtons turns Edit
        /// and Delete off again.
        /// </summary>
        private void OnDeleteDeviceConfirm(MessageDialog.ReturnCode aCode, int aInstance)
        {
            if (aCode == MessageDialog.ReturnCode.Yes)
            {
                mDeviceAdapter.DeleteSelectedDevice();
                mModified = true;
                EnableButtons();
            }
        }

        /// <summary>
        /// Long-pressing a toolbar button shows a localized tooltip anchored to that button instead
        /// of running its action.
        /// </summary>
        private void OnAddTooltip(object aSender, View.LongClickEventArgs aArgs)
        {
            MainActivity.Instance.ShowTooltip(aSender, Localization.GetString("add_device"));
        }

        private void OnEditTooltip(object aSender, View.LongClickEventArgs aArgs)
        {
            MainActivity.Instance.ShowTooltip(aSender, Localization.GetString("edit_device"));
        }

        private void OnDeleteTooltip(object aSender, View.LongClickEventArgs aArgs)
        {
            MainActivity.Instance.ShowTooltip(aSender, Localization.GetString("delete_device"));
        }

        /// <summary>
        /// Disabled buttons are both greyed with a tint and made unclickable; SetColorFilter(null)
        /// takes the tint off again once a row is selected.
        /// </summary>
        private void EnableButtons()
        {
            if (mDeviceAdapter.GetSelRow() == -1)
            {
                mEdit.SetColorFilter(AppPalette.ButtonTintDisabled);
                mEdit.Enabled = false;
                mDelete.SetColorFilter(AppPalette.ButtonTintDisabled);
                mDelete.Enabled = false;
                return;
            }

            mEdit.SetColorFilter(null);
            mEdit.Enabled = true;
            mDelete.SetColorFilter(null);
            mDelete.Enabled = true;
        }

    }
}

/*
 * Edits one IP GPS device entry of an IpGpsDeviceConfigList in a popup, working on a separate
 * IpGpsDeviceConfig object so that Cancel writes nothing to the list. The constructor builds that
 * working object from the entry at the given index, or starts a fresh one when the index is -1,
 * then fills the name field and two port summaries from it. The NMEA and RTCM buttons open
 * AdvancedGpsIpPortView on the working object's port objects, which that view writes in place; its
 * callback here only refreshes the summary text. OK checks the name and requires an enabled NMEA
 * port, then adds or replaces the list entry, re-sorts by name and reports through EditComplete
 * before dismissing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Graphics.Drawables;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
    using static WelvaZo.Core.Map;
    public class AdvancedGpsIpDeviceView : PopupWindow
    {
        /// <summary>
        /// Called when the popup closes through OK or Cancel; true means the list gained or
        /// replaced an entry, false means Cancel or an edit that left the entry equal to the stored
        /// one.
        /// </summary>
        public delegate void EditComplete(bool aIsModified);
        readonly EditComplete mEditComplete;

        /// <summary>
        /// The caller's list, written only in OnOK; because OnOK re-sorts it after a change, an
        /// index the caller held before may point at a different entry afterwards.
        /// </summary>
        readonly IpGpsDeviceConfigList mDeviceList;
        /// <summary>
        /// Position of the entry being edited, or -1 when a new device is being created.
        /// </summary>
        readonly int mDeviceIdx;
        /// <summary>
        /// Holds every edit until OnOK; the port views write into its mNmeaPort and mRtcmPort
        /// objects directly, and it reaches the list only through Add or index assignment in OnOK.
        /// </summary>
        readonly IpGpsDeviceConfig mWorkingDevice;
        readonly bool mIsNewDevice;

        readonly EditText mName;
        /// <summary>
        /// Read-only summary lines for the two ports, rebuilt by GetPortSettingsSummary after a
        /// port view reports a change.
        /// </summary>
        readonly TextView mNemaPortSettings;
        readonly TextView mRtcmPortSettings;

        public AdvancedGpsIpDeviceView(IpGpsDeviceConfigList aDeviceList, int aDeviceIdx, EditComplete aEditComplete) : base(MainActivity.Instance)
        {
            mDeviceList = aDeviceList;
            mDeviceIdx = aDeviceIdx;
            mEditComplete = aEditComplete;

            // make a copy of the device to edit
            if (aDeviceIdx != -1)
            {
                // Edits go to this new object rather than to the list entry, which is replaced
                // only when OnOK finds a difference.
                mWorkingDevice = new IpGpsDeviceConfig(aDeviceList[aDeviceIdx]);
            }
            else
            {
                mWorkingDevice = new IpGpsDeviceConfig();
            }

            mIsNewDevice = (mDeviceIdx == -1);

            LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(layoutInflater != null);
            View contentView = layoutInflater.Inflate(Resource.Layout.view_advanced_gps_ip_device_edit, null);

            ContentView = contentView;
            Width = WindowManagerLayoutParams.WrapContent;
            Height = WindowManagerLayoutParams.WrapContent;
            // A focusable popup is needed for the name EditText to take keyboard input.
            Focusable = true;
            // Color is in ARGB format  
            SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            LinearLayout mainLayout = (LinearLayout)contentView.FindViewById(Resource.Id.layout_advanced_gps_ip_device_edit);
            mainLayout.SetBackgroundColor(AppPalette.ViewBackground);

            TextView toolBarTitle = (TextView)contentView.FindViewById(Resource.Id.text_title);
            toolBarTitle.SetBackgroundColor(AppPalette.ToolBarBackground);
            toolBarTitle.SetTextColor(AppPalette.ToolBarTextColor);
            toolBarTitle.Text = mIsNewDevice ? Localization.GetString("new_gps_ip_device") : Localization.GetString("edit_gps_ip_device");

            LinearLayout toolBar = (LinearLayout)contentView.FindViewById(Resource.Id.toolbar);
            toolBar.SetBackgroundColor(AppPalette.ToolBarBackground);

            Button buttonOk = (Button)contentView.FindViewById(Resource.Id.btn_ok);
            buttonOk.SetBackgroundColor(AppPalette.ButtonBackground);
            buttonOk.SetTextColor(AppPalette.ToolBarTextColor);
            buttonOk.Click += OnOK;

            Button buttonCancel = (Button)contentView.FindViewById(Resource.Id.btn_cancel);
            buttonCancel.SetBackgroundColor(AppPalette.ButtonBackground);
            buttonCancel.SetTextColor(AppPalette.ToolBarTextColor);
            buttonCancel.Click += OnCancel;

            TextView nameLabel = (TextView)contentView.FindViewById(Resource.Id.text_name_label);
            nameLabel.SetBackgroundColor(AppPalette.ViewBackground);
            nameLabel.SetTextColor(AppPalette.ToolBarTextColor);
            mName = (EditText)contentView.FindViewById(Resource.Id.text_name);
            mName.SetTextColor(AppPalette.ViewListEnabledText);
            mName.Text = mWorkingDevice.mName;

            TextView nemaPortButton = (TextView)contentView.FindViewById(Resource.Id.text_nmea_port_label);
            nemaPortButton.SetBackgroundColor(AppPalette.ViewBackground);
            nemaPortButton.SetTextColor(AppPalette.ToolBarTextColor);
            mNemaPortSettings = (TextView)contentView.FindViewById(Resource.Id.text_nmea_port_settings);
            mNemaPortSettings.SetBackgroundColor(AppPalette.ViewBackground);
            mNemaPortSettings.SetTextColor(AppPalette.ToolBarTextColor);
            // Shows the localized "undefined" text while the port is not enabled; a fresh config
            // starts that way unless its constructor enables the port.
            mNemaPortSettings.Text = GetPortSettingsSummary(mWorkingDevice.mNmeaPort);

            Button buttonConfigureNmeaPort = (Button)contentView.FindViewById(Resource.Id.btn_nmea_port);
            buttonConfigureNmeaPort.SetBackgroundColor(AppPalette.ToolBarBackground);
            buttonConfigureNmeaPort.SetTextColor(AppPalette.ToolBarTextColor);
            buttonConfigureNmeaPort.Click += OnNmeaPortConfigure;


            TextView rtcmPortButton = (TextView)contentView.FindViewById(Resource.Id.text_rtcm_port_label);
            rtcmPortButton.SetBackgroundColor(AppPalette.ViewBackground);
            rtcmPortButton.SetTextColor(AppPalette.ToolBarTextColor);
            mRtcmPortSettings = (TextView)contentView.FindViewById(Resource.Id.text_rtcm_port_settings);
            mRtcmPortSettings.SetBackgroundColor(AppPalette.ViewBackground);
            mRtcmPortSettings.SetTextColor(AppPalette.ToolBarTextColor);
            mRtcmPortSettings.Text = GetPortSettingsSummary(mWorkingDevice.mRtcmPort);

            Button buttonConfigureRtcmPort = (Button)contentView.FindViewById(Resource.Id.btn_rtcm_port);
            buttonConfigureRtcmPort.SetBackgroundColor(AppPalette.ToolBarBackground);
            buttonConfigureRtcmPort.SetTextColor(AppPalette.ToolBarTextColor);
            buttonConfigureRtcmPort.Click += OnRtcmPortConfigure;


            UsageTracker.ReportPageView("AdvancedGpsIpDeviceView");
        }


        /// <summary>
        /// Hides the keyboard first, then opens the port editor sized to the full screen width and
        /// the screen height minus the status bar, passing the working object's NMEA port so that
        /// whatever the port view saves lands in mWorkingDevice, not in the list.
        /// </summary>
        void OnNmeaPortConfigure(object aSender, EventArgs aArgs)
        {
            ShowKeyboard(false);

            AdvancedGpsIpPortView portView = new AdvancedGpsIpPortView(
                mWorkingDevice.mNmeaPort,
                AdvancedGpsIpPortView.PortType.NMEA,
                new AdvancedGpsIpPortView.EditComplete(EditNmeaPortComplete)
            );
            portView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            portView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            portView.ShowAtLocation(portView.ContentView, GravityFlags.NoGravity, 0, 0);
        }


        /// <summary>
        /// The port view has already written its values into mWorkingDevice.mNmeaPort, so all that
        /// is left is refreshing the summary, and only when it reports a change.
        /// </summary>
        public void EditNmeaPortComplete(bool aIsModified)
        {
            if (aIsModified)
            {
                mNemaPortSettings.Text = GetPortSettingsSummary(mWorkingDevice.mNmeaPort);
            }
        }


        /// <summary>
        /// Same flow as OnNmeaPortConfigure for the RTCM port; unlike NMEA, OnOK does not require
        /// this port to be enabled.
        /// </summary>
        void OnRtcmPortConfigure(object aSender, EventArgs aArgs)
        {
            ShowKeyboard(false);

            AdvancedGpsIpPortView portView = new AdvancedGpsIpPortView(
                mWorkingDevice.mRtcmPort,
                AdvancedGpsIpPortView.PortType.RTCM,
                new AdvancedGpsIpPortView.EditComplete(EditRtcmPortComplete)
            );
            portView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            portView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            portView.ShowAtLocation(portView.ContentView, GravityFlags.NoGravity, 0, 0);
        }


        /// <summary>
        /// Refreshes the RTCM summary from the port object the port view already updated.
        /// </summary>
        public void EditRtcmPortComplete(bool aIsModified)
        {
            if (aIsModified)
            {
                mRtcmPortSettings.Text = GetPortSettingsSummary(mWorkingDevice.mRtcmPort);
            }
        }


        /// <summary>
        /// Validation runs in a fixed order, name first and NMEA port second, and each failure
        /// shows a message and returns without dismissing, so the user can correct the form and
        /// press OK again.
        /// </summary>
        void OnOK(object aSender, EventArgs aArgs)
        {
            ShowKeyboard(false);

            if (!IsNameValid())
            {
                MessageDialog dlgMsg = new MessageDialog("", Localization.GetString("device_must_have_unique_name"), MessageDialog.Type.OK, false, 0, null);
                dlgMsg.Show();
                return;
            }
            mWorkingDevice.mName = mName.Text;

            // A device is accepted only with an enabled NMEA port; AdvancedGpsIpPortView sets
            // mEnabled to true whenever its settings are saved.
            if (!mWorkingDevice.mNmeaPort.mEnabled)
            {
                MessageDialog dlgMsg = new MessageDialog("", Localization.GetString("nmea_port_must_be_configured"), MessageDialog.Type.OK, false, 0, null);
                dlgMsg.Show();
                return;
            }

            bool isModified = false;
            // A new device always counts as a change; an existing entry is replaced only when
            // IsEqual reports a difference, so saving an untouched edit reports false and leaves
            // the list order alone.
            if (mIsNewDevice)
            {
                mDeviceList.Add(mWorkingDevice);
                isModified = true;
            }
            else if (!mDeviceList[mDeviceIdx].IsEqual(mWorkingDevice))
            {
                mDeviceList[mDeviceIdx] = mWorkingDevice;
                isModified = true;
            }

            if (isModified)
            {
                // Re-sorting only after a change keeps the list order stable otherwise.
                mDeviceList.SortByName();
            }

            // The callback is optional; it fires before Dismiss, with the list already updated and
            // sorted.
            if (mEditComplete != null)
            {
                mEditComplete(isModified);
            }

            Dismiss();
        }


        /// <summary>
        /// Nothing is written to mDeviceList; changes made through the port views stay in the
        /// working object, which is discarded with the popup.
        /// </summary>
        void OnCancel(object aSender, EventArgs aArgs)
        {
            ShowKeyboard(false);

            if (mEditComplete != null)
            {
                mEditComplete(false);
            }

            Dismiss();
        }


        /// <summary>
        /// An empty name is always rejected. For a new device the name must not already be in the
        /// list. For an edit, the name held by the working object is accepted as-is, because
        /// HasDeviceName would find the entry itself; any other name must be unused. Example:
        /// editing "Base" and leaving "Base" returns true even though the list contains "Base",
        /// while renaming it to an existing "Rover" returns false.
        /// </summary>
        bool IsNameValid()
        {
            if (!String.IsNullOrEmpty(mName.Text))
            {
                if (mIsNewDevice)
                {
                    if (!mDeviceList.HasDeviceName(mName.Text))
                    {
                        return true;
                    }
                }
                else
                {
                    if (mWorkingDevice.mName == mName.Text)
                    {
                        return true;
                    }
                    else if (!mDeviceList.HasDeviceName(mName.Text))
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// A disabled port yields the localized "undefined" text. An enabled one fills a format
        /// string with protocol, host and port as arguments 0, 1 and 2, using a separate format for
        /// multicast UDP and showing the "not_required" text instead of the host for plain UDP,
        /// since the port view stores an empty host there.
        /// </summary>
        string GetPortSettingsSummary(IpGpsDeviceConfig.IpGpsPort aPort)
        {
            if (aPort.mEnabled)
            {
                string fmtPortSettings = (aPort.mProtocol == IpGpsDeviceConfig.Protocol.MulticastUDP) ? Localization.GetString("fmt_ip_gps_port_settings_multicast") : Localization.GetString("fmt_ip_gps_port_settings");
                string protocol = IpGpsDeviceConfigList.ProtocolToUiString(aPort.mProtocol);
                string host = (aPort.mProtocol == IpGpsDeviceConfig.Protocol.UDP) ? Localization.GetString("not_required") : aPort.mHost;
                string port = aPort.mPort.ToString();
                return String.Format(fmtPortSettings, protocol, host, port);
            }
            return Localization.GetString("undefined");
        }

        /// <summary>
        /// Only called with false in this class, hiding the soft keyboard through the name field's
        /// window token before another popup opens or this one closes; the true branch forces it
        /// open on the name field.
        /// </summary>
        void ShowKeyboard(bool aShow)
        {
            if (aShow)
            {
                InputMethodManager mgr = (InputMethodManager)MainActivity.Instance.GetSystemService(Context.InputMethodService);
                mgr.ShowSoftInput(mName, Android.Views.InputMethods.ShowFlags.Forced);
                mgr.ToggleSoftInput(Android.Views.InputMethods.ShowFlags.Forced, Android.Views.InputMethods.HideSoftInputFlags.NotAlways);
            }
            else
            {
                InputMethodManager mgr = (InputMethodManager)MainActivity.Instance.GetSystemService(Context.InputMethodService);
                mgr.HideSoftInputFromWindow(mName.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
            }
        }
    }
}

/*
 * Edits the protocol, host and port of one IpGpsDeviceConfig.IpGpsPort in a popup, writing
 * accepted values straight into the port object it was given. The constructor copies the stored
 * protocol into mProtocol, fills the port field (with a default for the port type when the stored
 * port is 0) and calls UpdateControls, which fills the host field for that protocol. Choosing a
 * protocol from the menu changes only mProtocol and the controls. OK runs ValidateSettings, which
 * either shows an error dialog and leaves the popup open or calls OnValidateComplete with instance
 * 1; that method copies the fields into the port, marks it enabled and reports through
 * EditComplete whether any field changed.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Graphics.Drawables;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
    using static WelvaZo.Core.Map;
    public class AdvancedGpsIpPortView : PopupWindow
    {
        /// <summary>
        /// Picks the title and the default port, and for RTCM also hides the protocol button.
        /// </summary>
        public enum PortType
        {
            NMEA,
            RTCM
        }

        /// <summary>
        /// Called once when the popup closes; true means at least one of enabled, protocol, host or
        /// port differed from the stored value and was overwritten.
        /// </summary>
        public delegate void EditComplete(bool aIsModified);
        readonly EditComplete mEditComplete;

        /// <summary>
        /// The caller's port object, not a copy; it is written only in OnValidateComplete, so
        /// Cancel leaves it unchanged.
        /// </summary>
        readonly IpGpsDeviceConfig.IpGpsPort mIpGpsPort;
        readonly TextView mCtrlProtocol;
        readonly TextView mCtrlHostLabel;
        readonly EditText mCtrlHost;
        readonly EditText mCtrlPort;
        /// <summary>
        /// Localized "not_required" text shown in the disabled host field for UDP; UpdateControls
        /// and OnValidateComplete rely on recognising it so it is never kept as a real host.
        /// </summary>
        readonly string mEmptyHost;
        /// <summary>
        /// Protocol currently selected in the form, separate from mIpGpsPort.mProtocol until the
        /// settings are saved.
        /// </summary>
        IpGpsDeviceConfig.Protocol mProtocol;


        public AdvancedGpsIpPortView(IpGpsDeviceConfig.IpGpsPort aIpGpsPort, PortType aPortType, EditComplete aEditComplete) : base(MainActivity.Instance)
        {
            mIpGpsPort = aIpGpsPort;
            mEditComplete = aEditComplete;
            mEmptyHost = Localization.GetString("not_required");

            // Working on a local protocol lets the menu change it without touching the port before
            // OK.
            mProtocol = aIpGpsPort.mProtocol;

            LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(layoutInflater != null);
            View contentView = layoutInflater.Inflate(Resource.Layout.view_advanced_gps_ip_port_edit, null);

            ContentView = contentView;
            Width = WindowManagerLayoutParams.WrapContent;
            Height = WindowManagerLayoutParams.WrapContent;
            Focusable = true;
            // Color is in ARGB format  
            SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            LinearLayout mainLayout = (LinearLayout)contentView.FindViewById(Resource.Id.layout_advanced_gps_ip_port_edit);
            mainLayout.SetBackgroundColor(AppPalette.ViewBackground);

            TextView toolBarTitle = (TextView)contentView.FindViewById(Resource.Id.text_title);
            toolBarTitle.SetBackgroundColor(AppPalette.ToolBarBackground);
            toolBarTitle.SetTextColor(AppPalette.ToolBarTextColor);
            switch (aPortType)
            {
                case PortType.NMEA: toolBarTitle.Text = Localization.GetString("nmea_port_configuration"); break;
                case PortType.RTCM: toolBarTitle.Text = Localization.GetString("rtcm_port_configuration"); break;
                default: exc.Assert(false); break;
            }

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

            mCtrlProtocol = (TextView)contentView.FindViewById(Resource.Id.text_protocol_label);
            mCtrlProtocol.SetBackgroundColor(AppPalette.ViewBackground);
            mCtrlProtocol.SetTextColor(AppPalette.ToolBarTextColor);
            Button buttonProtocol = (Button)contentView.FindViewById(Resource.Id.btn_protocol);
            buttonProtocol.SetBackgroundColor(AppPalette.ToolBarBackground);
            buttonProtocol.SetTextColor(AppPalette.ToolBarTextColor);
            buttonProtocol.Click += OnProtocol;
            // RTCM ports cannot change protocol here, so they keep whatever protocol the port
            // already had.
            if (aPortType == PortType.RTCM)
            {
                buttonProtocol.Visibility = Android.Views.ViewStates.Gone;
            }


            mCtrlHostLabel = (TextView)contentView.FindViewById(Resource.Id.text_host_label);
            mCtrlHostLabel.SetBackgroundColor(AppPalette.ViewBackground);
            mCtrlHostLabel.SetTextColor(AppPalette.ToolBarTextColor);
            mCtrlHost = (EditText)contentView.FindViewById(Resource.Id.text_host);
            mCtrlHost.SetTextColor(AppPalette.ViewListEnabledText);

            TextView portLabel = (TextView)contentView.FindViewById(Resource.Id.text_port_label);
            portLabel.SetBackgroundColor(AppPalette.ViewBackground);
            portLabel.SetTextColor(AppPalette.ToolBarTextColor);
            mCtrlPort = (EditText)contentView.FindViewById(Resource.Id.text_port);
            mCtrlPort.SetTextColor(AppPalette.ViewListEnabledText);

            // if no port was set then use defaults
            if (mIpGpsPort.mPort == 0)
            {
                // A stored port of 0 means none was ever set; the field shows the default (10110
                // for NMEA, 2110 for RTCM), and saving it turns the default into the port's value.
                mCtrlPort.Text = GetDefaultPort(aPortType);
            }
            else
            {
                mCtrlPort.Text = mIpGpsPort.mPort.ToString();
            }

            // Must run after the host and port controls are found, because it sets the labels and
            // fills the host field from mIpGpsPort.mHost.
            UpdateControls();


            UsageTracker.ReportPageView("AdvancedGpsIpPortView");
        }


        /// <summary>
        /// Lists all three protocols with their enum values as item IDs and preselects the current
        /// mProtocol; the full-screen menu reports back to OnSelectProtocolComplete.
        /// </summary>
        void OnProtocol(object aSender, EventArgs aArgs)
        {
            ShowKeyboard(false);

            GenericMenuView.ItemDataList menuItems = new GenericMenuView.ItemDataList();
            menuItems.Add(new GenericMenuView.ItemData((int)IpGpsDeviceConfig.Protocol.TCP, IpGpsDeviceConfigList.ProtocolToUiString(IpGpsDeviceConfig.Protocol.TCP), true));
            menuItems.Add(new GenericMenuView.ItemData((int)IpGpsDeviceConfig.Protocol.UDP, IpGpsDeviceConfigList.ProtocolToUiString(IpGpsDeviceConfig.Protocol.UDP), true));
            menuItems.Add(new GenericMenuView.ItemData((int)IpGpsDeviceConfig.Protocol.MulticastUDP, IpGpsDeviceConfigList.ProtocolToUiString(IpGpsDeviceConfig.Protocol.MulticastUDP), true));

            GenericMenuView menuView = new GenericMenuView(Localization.GetString("select_protocol"), menuItems, (int)mProtocol, OnSelectProtocolComplete);
            menuView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            menuView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            menuView.ShowAtLocation(menuView.ContentView, GravityFlags.NoGravity, 0, 0);
        }


        /// <summary>
        /// Only an OK result with a different protocol changes anything; the item ID is cast back
        /// to the protocol enum it was built from.
        /// </summary>
        void OnSelectProtocolComplete(GenericMenuView.ReturnCode aCode, int aItemID)
        {
            if (aCode == GenericMenuView.ReturnCode.OK)
            {
                IpGpsDeviceConfig.Protocol newProtocol = (IpGpsDeviceConfig.Protocol)aItemID;
                if (newProtocol != mProtocol)
                {
                    mProtocol = (IpGpsDeviceConfig.Protocol)aItemID;

                    UpdateControls();
                }
            }
        }


        /// <summary>
        /// For UDP the host field is disabled and shows the placeholder text. For other protocols
        /// it is enabled, and the stored host is restored only if the field is empty or still shows
        /// the placeholder; a host typed under TCP therefore stays when switching to multicast UDP.
        /// </summary>
        void UpdateControls()
        {
            mCtrlProtocol.Text = GetProtocolLabel();
            mCtrlHostLabel.Text = GetHostLabel();

            if (mProtocol == IpGpsDeviceConfig.Protocol.UDP)
            {
                mCtrlHost.Enabled = false;
                mCtrlHost.Text = mEmptyHost;
            }
            else
            {
                mCtrlHost.Enabled = true;
                if (String.IsNullOrEmpty(mCtrlHost.Text) || (mCtrlHost.Text == mEmptyHost))
                {
                    mCtrlHost.Text = mIpGpsPort.mHost;
                }
            }
        }


        /// <summary>
        /// Closing happens in OnValidateComplete, and only when every check passes.
        /// </summary>
        void OnOK(object aSender, EventArgs aArgs)
        {
            ShowKeyboard(false);

            ValidateSettings();

        }


        /// <summary>
        /// Reports no change and closes without writing to the port.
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
        /// Checks run host first and then port, and each failure shows one message and returns.
        /// Error dialogs are created with instance 0, while only the final direct call passes 1,
        /// and OnValidateComplete applies settings only for instance 1, so dismissing an error
        /// leaves the popup open for correction.
        /// </summary>
        void ValidateSettings()
        {
            // handle host/ip error checking
            string hostIpText = mCtrlHost.Text;

            switch (mProtocol)
            {
                // TCP accepts either an IP address or a hostname.
                case IpGpsDeviceConfig.Protocol.TCP:
                    if (String.IsNullOrEmpty(hostIpText))
                    {
                        MessageDialog dlgMsg1 = new MessageDialog("", Localization.GetString("host_required"), MessageDialog.Type.OK, false, 0, OnValidateComplete);
                        dlgMsg1.Show();
                        return;
                    }
                    else if (!StringUtils.IsValidIP(hostIpText) && !StringUtils.IsValidHostname(hostIpText))
                    {
                        MessageDialog dlgMsg1 = new MessageDialog("", Localization.GetString("invalid_host"), MessageDialog.Type.OK, false, 0, OnValidateComplete);
                        dlgMsg1.Show();
                        return;
                    }
                    break;
                // Multicast UDP accepts only an IP address, never a hostname.
                case IpGpsDeviceConfig.Protocol.MulticastUDP:
                    if (String.IsNullOrEmpty(hostIpText))
                    {
                        MessageDialog dlgMsg1 = new MessageDialog("", Localization.GetString("multicast_ip_required"), MessageDialog.Type.OK, false, 0, OnValidateComplete);
                        dlgMsg1.Show();
                        return;
                    }
                    else if (!StringUtils.IsValidIP(hostIpText))
                    {
                        MessageDialog dlgMsg1 = new MessageDialog("", Localization.GetString("invalid_ip"), MessageDialog.Type.OK, false, 0, OnValidateComplete);
                        dlgMsg1.Show();
                        return;
                    }
                    break;
                // The UDP host field holds only the placeholder text, so checking it would always
                // fail.
                case IpGpsDeviceConfig.Protocol.UDP:
                    // no need to do any further validation
                    break;
                default:
                    exc.Assert(false);
                    break;
            }

            // handle port error checking
            string portText = mCtrlPort.Text;
            // The port must parse as an unsigned 16-bit value; for example "70000" is rejected as
            // invalid and an empty field as missing.
            if (String.IsNullOrEmpty(portText))
            {
                MessageDialog dlgMsg = new MessageDialog("", Localization.GetString("port_number_required"), MessageDialog.Type.OK, false, 0, OnValidateComplete);
                dlgMsg.Show();
                return;
            }
            else if (!StringUtils.IsValidUInt16(portText))
            {
                MessageDialog dlgMsg = new MessageDialog("", Localization.GetString("invalid_port_number"), MessageDialog.Type.OK, false, 0, OnValidateComplete);
                dlgMsg.Show();
                return;
            }

            // Instance 1 marks this as the success path, which is what lets OnValidateComplete
            // save and close.
            OnValidateComplete(MessageDialog.ReturnCode.OK, 1);
        }


        /// <summary>
        /// Writes each field into mIpGpsPort only when it differs, setting isModified on any
        /// difference. The host is saved empty for UDP so the placeholder never becomes the stored
        /// host, and mEnabled is always set to true, which is what makes the device view accept an
        /// NMEA port. Example: a port stored as 0 and saved with the default "10110" gets mPort
        /// 10110 and reports true.
        /// </summary>
        void OnValidateComplete(MessageDialog.ReturnCode aCode, int aInstance)
        {
            if ((aCode == MessageDialog.ReturnCode.OK) && (aInstance == 1))
            {
                // apply changes
                string host = (mProtocol != IpGpsDeviceConfig.Protocol.UDP) ? mCtrlHost.Text : "";
                ushort port = StringUtils.GetUInt16(mCtrlPort.Text);

                bool enabled = true;
                bool isModified = false;

                if (mIpGpsPort.mEnabled != enabled)
                {
                    mIpGpsPort.mEnabled = enabled;
                    isModified = true;
                }
                if (mIpGpsPort.mProtocol != mProtocol)
                {
                    mIpGpsPort.mProtocol = mProtocol;
                    isModified = true;
                }
                if (mIpGpsPort.mHost != host)
                {
                    mIpGpsPort.mHost = host;
                    isModified = true;
                }
                if (mIpGpsPort.mPort != port)
                {
                    mIpGpsPort.mPort = port;
                    isModified = true;
                }


                if (mEditComplete != null)
                {
                    mEditComplete(isModified);
                }
                Dismiss();
            }

        }


        /// <summary>
        /// Uses the form's mProtocol, so the label follows menu changes before anything is saved.
        /// </summary>
        string GetProtocolLabel()
        {
            return string.Format(Localization.GetString("fmt_protocol"), IpGpsDeviceConfigList.ProtocolToUiString(mProtocol));
        }


        /// <summary>
        /// TCP and UDP share the host header; multicast UDP asks for the multicast IP instead.
        /// </summary>
        string GetHostLabel()
        {
            switch (mProtocol)
            {
                case IpGpsDeviceConfig.Protocol.TCP:
                    return Localization.GetString("hdr_host");
                case IpGpsDeviceConfig.Protocol.UDP:
                    return Localization.GetString("hdr_host");
                case IpGpsDeviceConfig.Protocol.MulticastUDP:
                    return Localization.GetString("hdr_multicast_ip");
                default:
                    exc.Assert(false);
                    return "";
            }
        }


        /// <summary>
        /// Defaults are returned as text because they go straight into the port field;
        /// ValidateSettings parses them like typed input.
        /// </summary>
        string GetDefaultPort(PortType aPortType)
        {
            switch (aPortType)
            {
                case PortType.NMEA: return "10110";
                case PortType.RTCM: return "2110";
                default: exc.Assert(false); return "0";
            }
        }


        /// <summary>
        /// Only called with false in this class, hiding the keyboard through the host field's
        /// window token before the menu opens or the popup closes.
        /// </summary>
        void ShowKeyboard(bool aShow)
        {
            if (aShow)
            {
                InputMethodManager mgr = (InputMethodManager)MainActivity.Instance.GetSystemService(Context.InputMethodService);
                mgr.ShowSoftInput(mCtrlHost, Android.Views.InputMethods.ShowFlags.Forced);
                mgr.ToggleSoftInput(Android.Views.InputMethods.ShowFlags.Forced, Android.Views.InputMethods.HideSoftInputFlags.NotAlways);
            }
            else
            {
                InputMethodManager mgr = (InputMethodManager)MainActivity.Instance.GetSystemService(Context.InputMethodService);
                mgr.HideSoftInputFromWindow(mCtrlHost.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
            }
        }
    }
}

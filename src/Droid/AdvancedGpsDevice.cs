/*
 * Lists the positioning sources a user can pick from and defines the common base that concrete GPS
 * device classes derive from. GetAvailableDevices gathers entries from three places in turn: an
 * enabled on-device location provider, the IP devices held in the map configuration, and paired
 * Bluetooth devices. It then sorts them by name. Each Bluetooth entry carries a localized summary
 * of the device's advertised service classes, built by GetAvailableServices. Subclasses supply
 * connecting, disconnecting, state queries and writing through the abstract members, while the
 * base only holds the type and name fixed at construction.
 */
using System;
using System.Threading.Tasks;

using Android.Bluetooth;
using Android.Locations;

using WelvaZo.Core;
using static WelvaZo.Core.Map;

namespace WelvaZo.Droid
{
    /// <summary>
    /// Shared base for one GPS source; the type and name are set once in the public constructor and
    /// read back through GetDeviceType and GetDeviceName.
    /// </summary>
    public abstract class AdvancedGpsDevice
    {
        public delegate void ConnectComplete(bool aSuccess);

        public enum ConnectionState { Connected, Reconnecting, Disconnected }

        public enum DeviceType { Internal, ExternalBT, ExternalIP }

        public class DeviceTypeInfo
        {
            public DeviceType mType;
            public string mDescription;

            public DeviceTypeInfo(DeviceType aType, string aDescription)
            {////////////////////////////////////////////////////////////
                mType = aType;
                mDescription = aDescription;
            }
        } // class DeviceTypeInfo

        /// <summary>
        /// One selectable entry in the device list; mServices holds the formatted service summary
        /// for Bluetooth entries and is empty for internal and IP entries.
        /// </summary>
        public class DeviceInfo : IComparable<DeviceInfo>
        {////////////////////////////////////////////////
            public DeviceType mType;
            public string mName;
            public string mServices;

            public DeviceInfo(DeviceType aType, string aName, string aServices)
            {//////////////////////////////////////////////////////////////////
                mType = aType;
                mName = aName;
                mServices = aServices;
            }

            /// <summary>
            /// Orders entries by name with string.Compare, which is culture-sensitive and
            /// case-sensitive; when the other entry or its name is null, a non-null name here
            /// compares greater, so such entries sort first.
            /// </summary>
            public int CompareTo(DeviceInfo aOther)
            {///////////////////////////////////////
                return string.Compare(this.mName, aOther?.mName);
            }
        } // class DeviceInfo

        public class DeviceInfoList : ListEx<DeviceInfo>
        {///////////////////////////////////////////
            public DeviceInfoList() { }

            public DeviceInfoList(int aCapacity) : base(aCapacity) { }
        } // class DeviceInfoList

        protected readonly DeviceType mType;
        protected readonly string mName;

        public abstract Task<bool> ConnectAsync();

        /// <summary>
        /// We want to have this execute in the background so the main thread doesn't
        /// stall.
        /// </summary>
        public abstract void Disconnect();

        public abstract bool IsConnected();

        public abstract ConnectionState GetConnectionState();

        public abstract void Write(byte[] aData, int aDataLen);

        public AdvancedGpsDevice(DeviceType aType, string aName)
        {////////////////////////////////////////////////////////
            mType = aType;
            mName = aName;
        } // AdvancedGpsDevice

        private AdvancedGpsDevice()
        {//////////////////////////
        } // AdvancedGpsDevice

        public DeviceType GetDeviceType()
        {/////////////////////////////
            return mType;
        } // GetDeviceType

        public string GetDeviceName()
        {////////////////////////////
            return mName;
        } // GetDeviceName

        /// <summary>
        /// Entries are added in a fixed order (internal, then IP, then Bluetooth), but the final
        /// Sort reorders everything by name, so callers see an alphabetical list such as "Alpha",
        /// "Internal GPS", "Zeta" whatever the source.
        /// </summary>
        public static DeviceInfoList GetAvailableDevices()
        {//////////////////////////////////////////////
            DeviceInfoList list = new DeviceInfoList();

            if ( HasInternalGPS() )
                list.Add(new DeviceInfo(DeviceType.Internal, "Internal GPS", ""));

            ListEx<IpGpsDeviceConfig> ipGpsList = Map.Configuration.GetIpGpsDeviceList();

            foreach ( IpGpsDeviceConfig ipGpsDeviceConfig in ipGpsList )
                list.Add(new DeviceInfo(DeviceType.ExternalIP, ipGpsDeviceConfig.mName, ""));

            // DefaultAdapter is null when the hardware has no Bluetooth, and then no Bluetooth
            // entries are added.
            BluetoothAdapter btAdapter = BluetoothAdapter.DefaultAdapter;

            if ( btAdapter != null )
            {//////////////////////
                // BondedDevices yields only devices already paired in system settings, so unpaired
                // devices in range do not appear.
                foreach ( BluetoothDevice pairedDevice in btAdapter.BondedDevices )
                {//////////////////////////////////////////////////////////////
                    string services = GetAvailableServices(pairedDevice);

                    list.Add(new DeviceInfo(DeviceType.ExternalBT, pairedDevice.Name, services));
                } // for each paired device
            } // if we have access to bluetooth hardware

            list.Sort();

            return list;
        } // GetAvailableDevices

        /// <summary>
        /// Tests eight Bluetooth service class bits in a fixed order and joins the localized name
        /// of each one present with ", ". The separator is added only once the string already holds
        /// a name, so no leading comma appears. For example, a device reporting positioning and
        /// audio yields the positioning name, a comma and space, then the audio name; that text is
        /// passed as the single argument to the localized "fmt_class" format.
        /// </summary>
        public static string GetAvailableServices(BluetoothDevice aDevice)
        {/////////////////////////////////////////////////////////////
            string services = "";

            if (aDevice.BluetoothClass.HasService(ServiceClass.Positioning))
                services = Localization.GetString("positioning");

            if (aDevice.BluetoothClass.HasService(ServiceClass.Audio))
            {
                if (!string.IsNullOrEmpty(services))
                    services += ", ";

                services += Localization.GetString("audio");
            } // if the device has the audio service

            if (aDevice.BluetoothClass.HasService(ServiceClass.Capture))
            {
                if (!string.IsNullOrEmpty(services))
                    services += ", ";

                services += Localization.GetString("capture");
            } // if the device has the capture service

            if (aDevice.BluetoothClass.HasService(ServiceClass.Information))
            {
                if (!string.IsNullOrEmpty(services))
                    services += ", ";

                services += Localization.GetString("information");
            } // if the device has the information service

            if (aDevice.BluetoothClass.HasService(ServiceClass.Networking))
            {
                if (!string.IsNullOrEmpty(services))
                    services += ", ";

                services += Localization.GetString("networking");
            } // if the device has the networking service

            if (aDevice.BluetoothClass.HasService(ServiceClass.ObjectTransfer))
            {
                if (!string.IsNullOrEmpty(services))
                    services += ", ";

                services += Localization.GetString("object_transfer");
            } // if the device has the object transfer service

            if (aDevice.BluetoothClass.HasService(ServiceClass.Render))
            {
                if (!string.IsNullOrEmpty(services))
                    services += ", ";

                services += Localization.GetString("render");
            } // if the device has the render service

            if (aDevice.BluetoothClass.HasService(ServiceClass.Telephony))
            {
                if (!string.IsNullOrEmpty(services))
                    services += ", ";

                services += Localization.GetString("telephony");
            } // if the device has the telephony service


            // A device with none of the tested bits still gets a readable label rather than an
            // empty argument to the format.
            if (string.IsNullOrEmpty(services))
                services = Localization.GetString("unknown");

            return string.Format(Localization.GetString("fmt_class"), services);
        } // GetAvailableServices

        /// <summary>
        /// Maps each of the three connection states to its localized label.
        /// </summary>
        public static string GetConnectionStateString(ConnectionState aState)
        {/////////////////////////////////////////////////////////////////
            switch (aState)
            {
                case ConnectionState.Connected: return Localization.GetString("connected");
                case ConnectionState.Reconnecting: return Localization.GetString("reconnecting");
                case ConnectionState.Disconnected: return Localization.GetString("disconnected");
            } // switch

            // Reached only for a value outside the enum, such as an integer cast to
            // ConnectionState; it asserts and then returns a placeholder.
            exc.Assert(false);
            return "???";
        } // GetConnectionStateString

        private static bool HasInternalGPS()
        {///////////////////////////////////
            // For determining if an internal GPS exists, we explicitly ignore the presence
            // of a Passive Provider since only an actual provider can return GPS location
            // data.
            //
            foreach (string providerName in LocationManager.FromContext(MainActivity.Instance).GetProviders(true))
            {/////////////////////////////////////////////////////////////////////////////
                // GetProviders(true) lists only enabled providers, so a location provider switched
                // off in system settings is not counted. A matching network provider is accepted
                // as an internal source just like the GPS provider.
                if (providerName.CompareTo(LocationManager.GpsProvider) == 0)
                    return true;

                if (providerName.CompareTo(LocationManager.NetworkProvider) == 0)
                    return true;
            } // for each available internal location provider

            return false;
        } // HasInternalGPS

    } // AdvancedGpsDevice
} // namespace WelvaZo.Droid

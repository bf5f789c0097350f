/*
 * Wraps a Core.IpGpsDevice, built from the IP device configuration stored under this device's
 * name, in the AdvancedGpsDevice interface. Received NMEA text reaches MainActivity through the
 * OnReceiveNMEA callback. The general connect and state methods act on the NMEA channel, while
 * separate methods expose the RTCM channel. Core connection states are translated one to one into
 * the platform enum.
 */
using System.Threading.Tasks;

namespace WelvaZo.Droid
{
    // Represents an NMEA or RTCM device connected via TCP/IP
    class ExternalIpGpsDevice : AdvancedGpsDevice
    {
        public ExternalIpGpsDevice(string aName)
            : base(DeviceType.ExternalIP, aName)
        {
            // The configuration is looked up by the name passed to the base constructor, and
            // OnReceiveNMEA is handed to the core device as its data callback.
            var tConfig = Core.Map.Configuration.GetIpGpsDeviceList().GetDevice(aName);
            mInternalDevice = new Core.IpGpsDevice(tConfig, OnReceiveNMEA);
        }

        // indicates whether the RTCM port is connected
        public bool IsRtcmPortConnected()
        {
            // Compares the raw core state, so Reconnecting counts as not connected.
            return (mInternalDevice.GetRtcmConnectionState() == Core.IpGpsDevice.ConnectionState.Connected);
        }

        public AdvancedGpsDevice.ConnectionState GetRtcmConnectionState()
        {
            var tState = mInternalDevice.GetRtcmConnectionState();
            return ConvertInternalConnectionState(tState);
        }

        public bool ConnectRtcm()
        {
            // Returns false both when no inner device exists and when the core device refuses the
            // RTCM connection.
            if (mInternalDevice == null)
                return false;

            if (mInternalDevice.ConnectRtcm() == false)
                return false;

            return true;
        }

        /// <summary>
        /// Contains no await, so it runs synchronously and returns an already completed task; only
        /// the NMEA channel is opened.
        /// </summary>
        public override async Task<bool> ConnectAsync()
        {
            if (mInternalDevice == null)
                return false;

            if (mInternalDevice.ConnectNmea() == false)
                return false;

            return true;
        }

        public override void Disconnect()
        {
            // Disconnection is left entirely to the core device.
            mInternalDevice.Disconnect();
        }

        public override bool IsConnected()
        {
            return (mInternalDevice.GetNmeaConnectionState() == Core.IpGpsDevice.ConnectionState.Connected);
        }

        public override AdvancedGpsDevice.ConnectionState GetConnectionState()
        {
            var tState = mInternalDevice.GetNmeaConnectionState();
            return ConvertInternalConnectionState(tState);
        }

        public override void Write(byte[] aData, int aDataLen)
        {
            mInternalDevice.Write(aData, aDataLen);
        }

        private void OnReceiveNMEA(string aData)
        {
            MainActivity.Instance.ProcessAdvancedGpsMessage(aData);
        }

        private AdvancedGpsDevice.ConnectionState ConvertInternalConnectionState(Core.IpGpsDevice.ConnectionState aInternalState)
        {
            switch (aInternalState)
            {
                case Core.IpGpsDevice.ConnectionState.Connected: return ConnectionState.Connected;
                case Core.IpGpsDevice.ConnectionState.Reconnecting: return ConnectionState.Reconnecting;
                case Core.IpGpsDevice.ConnectionState.Disconnected: return ConnectionState.Disconnected;
            }

            // Any state outside the three known values trips the assertion and is reported as
            // Disconnected.
            Core.exc.Assert(false);
            return ConnectionState.Disconnected;
        }

        readonly Core.IpGpsDevice mInternalDevice;
    }
}

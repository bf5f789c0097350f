/*
 * Exposes the device's built-in GNSS receiver as an AdvancedGpsDevice by registering an NMEA
 * listener with LocationManager, which passes each sentence to MainActivity. This works only on
 * API level 24 and later, where OnNmeaMessageListener exists; on older versions ConnectAsync
 * always returns false. Connection state is kept locally and reported directly to MainActivity on
 * change. CanConnect probes availability with a throwaway listener, and Write does nothing because
 * no data is sent to the receiver.
 */
using System;
using System.Threading.Tasks;
using Android.Locations;
using WelvaZo.Core;
using Java.Lang;
using Core = WelvaZo.Core;

namespace WelvaZo.Droid
{
    internal class InternalGpsDevice : AdvancedGpsDevice
    {
        private class NmeaMessageListener : Java.Lang.Object, IOnNmeaMessageListener
        {
            /// <summary>
            /// The timestamp is ignored; only the sentence text is forwarded.
            /// </summary>
            public void OnNmeaMessage(string aMessage, long aTimestamp)
            {
                MainActivity.Instance.ProcessAdvancedGpsMessage(aMessage);
            }
        }

        /// <summary>
        /// Discards every message; used only by CanConnect to test registration.
        /// </summary>
        private class DummyNmeaMessageListener : Java.Lang.Object, IOnNmeaMessageListener
        {
            public void OnNmeaMessage(string aMessage, long aTimestamp)
            {
            }
        }

        public InternalGpsDevice(string aName)
            : base(DeviceType.Internal, aName)
        { 
            mNmeaMessageListener = null;
            mConnectionState = AdvancedGpsDevice.ConnectionState.Disconnected;
        }

        // Methods  
        public async override Task<bool> ConnectAsync()
        {
            // API level 24 is the first with OnNmeaMessageListener; below it the method falls
            // through to false.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
            {
                LocationManager tLocationMgr = LocationManager.FromContext(MainActivity.Instance);
                mNmeaMessageListener = new NmeaMessageListener();
                if (tLocationMgr.AddNmeaListener(mNmeaMessageListener, null) == true)
                {
                    UpdateConnectionState(ConnectionState.Connected);
                    return true;
                }
                else
                {
                    System.Console.WriteLine("Failed to add NmeaMessageListener");

                    // cleanup
                    mNmeaMessageListener.Dispose();
                    mNmeaMessageListener = null;
                }
            }

            return false;
        }

        public override void Disconnect()
        {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
            {
                LocationManager tLocationMgr = LocationManager.FromContext(MainActivity.Instance);
                // The null check lets Disconnect run without a prior successful connect and still
                // report Disconnected.
                if (mNmeaMessageListener != null)
                {
                    tLocationMgr.RemoveNmeaListener(mNmeaMessageListener);

                    mNmeaMessageListener.Dispose();
                    mNmeaMessageListener = null;
                }
            }

            UpdateConnectionState(ConnectionState.Disconnected);
        }

        public override bool IsConnected()
        {
            return (mConnectionState == ConnectionState.Connected);
        }

        public override AdvancedGpsDevice.ConnectionState GetConnectionState()
        {
            return mConnectionState;
        }

        public override void Write(byte[] aData, int aDataLen)
        {
            // nothing to do
        }

        private void UpdateConnectionState(ConnectionState aState)
        {
            if (aState != mConnectionState)
            {
                mConnectionState = aState;
                // Called on the caller's thread, without marshalling to the UI thread.
                MainActivity.Instance.OnAdvancedGpsConnectionStateChanged(mConnectionState);
            }
        }


        /// <summary>
        /// Registers a dummy listener and removes it at once; returns false below API level 24 or
        /// when the registration is refused, without changing this device's state.
        /// </summary>
        public static bool CanConnect()
        {
            bool tConnectable = false;
            if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
            {
                LocationManager tLocationMgr = LocationManager.FromContext(MainActivity.Instance);
                DummyNmeaMessageListener tListener = new DummyNmeaMessageListener();
                if (tLocationMgr.AddNmeaListener(tListener, null) == true)
                {
                    tConnectable = true;
                    tLocationMgr.RemoveNmeaListener(tListener);
                }

                tListener.Dispose();
                tListener = null;
            }

            return tConnectable;
        }

        /// <summary>
        /// Non-null only while registered; Disconnect removes and disposes it.
        /// </summary>
        private NmeaMessageListener mNmeaMessageListener;

        private AdvancedGpsDevice.ConnectionState mConnectionState;
    }
}

/*
 * Connects to a paired Bluetooth GPS receiver, found by name, over an RFCOMM serial socket. A
 * background listen thread reads from the socket and forwards each chunk as ASCII text to
 * MainActivity. ConnectAsync and Disconnect first stop any reconnect thread and close the current
 * socket, and mIsConnectionDesired records whether the link is still wanted. When a read fails and
 * the link is still wanted, the user is asked on the UI thread whether to reconnect. A yes starts
 * a thread that retries every ten seconds until it succeeds or the cancel event is set.
 */
using Android.Bluetooth;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
    internal class ExternalBtGpsDevice : AdvancedGpsDevice
    {
        public ExternalBtGpsDevice(string aName)
            : base(DeviceType.ExternalBT, aName)
        {
            mInternalDevice = null;
            mInternalSocket = null;
            mIsConnectionDesired = false;
            mListenThread = null;
            mConnectThread = null;
            // Starts unsignaled; setting it cuts short the reconnect loop's ten-second wait and
            // ends that loop.
            mCancelConnectThreadEvent = new System.Threading.ManualResetEvent(false);
            mConnectionState = ConnectionState.Disconnected;
        }

        // Methods
        public async override Task<bool> ConnectAsync()
        {
            // Set before the old socket is torn down.
            mIsConnectionDesired = true;
            // The reconnect thread is stopped first so it cannot open a socket while this call
            // opens its own.
            StopConnectionThread();
            DisconnectDevice();
            return await ConnectDeviceAsync();
        }

        public override void Disconnect()
        {
            // Cleared before the socket is closed, so the read failure that the close causes in
            // the listen thread does not bring up the reconnect prompt.
            mIsConnectionDesired = false;
            StopConnectionThread();

            DisconnectDevice();

            // Notifies MainActivity only if the state was not already Disconnected.
            UpdateConnectionState(ConnectionState.Disconnected);
        }

        public override bool IsConnected()
        {
            // The device reference stays set only when every connect step succeeded, because a
            // failure in ConnectDeviceAsync nulls it through DisconnectDevice.
            return (mInternalDevice != null);                        
        }

        public override AdvancedGpsDevice.ConnectionState GetConnectionState()
        {
            return mConnectionState;
        }

        public override void Write(byte[] aData, int aDataLen)
        {
            try
            {
                // Blocks the caller until the write finishes; any exception, including one from a
                // null socket when not connected, is discarded and the call returns normally.
                Task writeTask = mInternalSocket.OutputStream.WriteAsync(aData, 0, aDataLen);
                Task[] tasks = new Task[] { writeTask };

                Task.WaitAll(tasks);
            }
            catch
            { }
        }

        private BluetoothDevice GetBluetoothDevice()
        {
            // Only bonded (paired) devices are searched; the first whose Name equals mName is
            // used, and null comes back when none match.
            var bondedDevices = BluetoothAdapter.DefaultAdapter.BondedDevices;

            foreach (var curDevice in bondedDevices)
            {
                if (mName == curDevice.Name)
                    return curDevice;
            }

            return null;
        }

        private void ListenThreadProc()
        {
            byte[] buffer = new byte[1024];

            while (true)
            {
                try
                {
                    // Blocks until data arrives and returns up to 1024 bytes, so chunks follow
                    // stream reads rather than message boundaries.
                    int availableBytes = mInternalSocket.InputStream.Read(buffer, 0, 1024);

                    string tAvailableString = Encoding.ASCII.GetString(buffer, 0, availableBytes);

                    MainActivity.Instance.ProcessAdvancedGpsMessage(tAvailableString);
                }
                catch 
                {
                    // Any read exception ends the thread, including the one raised when
                    // DisconnectDevice closes the socket.
                    OnDisconnected();
                    break;
                }
            }
        }


        private void OnDisconnected()
        {
            // Runs on the listen thread, so the dialog is built and shown through RunOnUiThread.
            if (mIsConnectionDesired)
                MainActivity.Instance.RunOnUiThread(() =>
                {
                    string tMessage = string.Format(Localization.GetString("fmt_connection_lost_reconnect"), mName);
                    MessageDialog tDialog = new MessageDialog(Localization.GetString("core_title_error"), tMessage, MessageDialog.Type.YesNo, false, 0, ConfirmReconnect);
                    tDialog.Show();
                });
        }

        private void ConfirmReconnect(MessageDialog.ReturnCode aCode, int aInstance)
        {
            // A yes shows Reconnecting and starts the retry thread; any other answer does a full
            // Disconnect, which also clears the wish to stay connected.
            if (aCode == MessageDialog.ReturnCode.Yes)
            {
                UpdateConnectionState(ConnectionState.Reconnecting);

                StartConnectionThread();
            }
            else
                Disconnect();
        }

        private void StartConnectionThread()
        {
            // Ensures at most one reconnect thread exists.
            StopConnectionThread();

            mConnectThread = new System.Threading.Thread(ConnectThreadProc);
            // Must come after StopConnectionThread, which leaves the event signaled; without the
            // reset the new loop would exit after its first attempt.
            mCancelConnectThreadEvent.Reset();
            mConnectThread.Start();
        }

        private void StopConnectionThread()
        {
            if (mConnectThread != null)
            {
                // Wakes the thread from its wait; Join then waits for any attempt in progress to
                // finish.
                mCancelConnectThreadEvent.Set();

                mConnectThread.Join();
                mConnectThread = null;
            }
        }

        private void ConnectThreadProc()
        {
            do
            {
                // Each pass drops any partial connection before trying again.
                DisconnectDevice();

                System.Console.WriteLine("Attempting to reconnect...");
                // Blocks this background thread on the asynchronous connect.
                if (ConnectDeviceAsync().GetAwaiter().GetResult())
                {
                    MainActivity.Instance.RunOnUiThread(() =>
                    {
                        string tMessage = string.Format(Localization.GetString("fmt_connection_reestablished"), mName);
                        MessageDialog tDialog = new MessageDialog(Localization.GetString("core_title_success"), tMessage, MessageDialog.Type.OK, false, 0, null);
                        tDialog.Show();
                    });
                    break;
                }
                else
                    System.Console.WriteLine("Reconnect failed");

            }
            while (mCancelConnectThreadEvent.WaitOne(10000) == false);
        }

        private async Task<bool> ConnectDeviceAsync()
        {
            try
            {
                // The device is looked up again on every attempt.
                mInternalDevice = GetBluetoothDevice();
                if (mInternalDevice == null)
                    throw new Exception("Failed to get bluetooth device");

                string SppServiceUuid = "00001101-0000-1000-8000-00805F9B34FB";
                // Uses the standard Serial Port Profile service UUID.
                mInternalSocket = mInternalDevice.CreateRfcommSocketToServiceRecord(Java.Util.UUID.FromString(SppServiceUuid));
                if (mInternalSocket == null)
                    throw new Exception("Failed to get socket");

                await mInternalSocket.ConnectAsync();
                if (!mInternalSocket.IsConnected)
                    throw new Exception("Failed to connect socket");

                // The listener is started only after the socket reports connected, so its Read has
                // an open stream.
                mListenThread = new System.Threading.Thread(ListenThreadProc);
                mListenThread.Start();

                UpdateConnectionState(ConnectionState.Connected);
            }
            catch (Exception ex)
            {
                // mConnectThread is null when called from ConnectAsync, which stops the thread
                // first, so failures are logged only for reconnect attempts.
                if (mConnectThread != null)
                    exc.LogMessage(Configuration.LogLevel.Error, string.Format("Connect failed: {0}", ex.Message));

                DisconnectDevice();
            }

            // True only if the try block completed, since the catch nulls the device.
            return IsConnected();
        }

        private void DisconnectDevice()
        {
            if (mInternalSocket != null)
            {
                // The socket is closed before the Join below, which makes the listen thread's
                // blocking Read throw so the thread can exit; joining first would wait on a
                // blocked read.
                mInternalSocket.Close();
                mInternalSocket.Dispose();
                mInternalSocket = null;
            }

            if (mInternalDevice != null)
            {
                mInternalDevice.Dispose();
                mInternalDevice = null;
            }

            if (mListenThread != null)
            {
                // wait for thread to exit
                mListenThread.Join();
                mListenThread = null;
            }
        }

        private void UpdateConnectionState(ConnectionState aState)
        {
            if (mConnectionState != aState)
            {
                mConnectionState = aState;

                // Callers include background threads, so the notification is marshalled to the UI
                // thread.
                MainActivity.Instance.RunOnUiThread(() =>
                {
                    MainActivity.Instance.OnAdvancedGpsConnectionStateChanged(mConnectionState);
                });
            }
        }

        // Members
        private BluetoothDevice mInternalDevice;
        private BluetoothSocket mInternalSocket;
        /// <summary>
        /// True from ConnectAsync until Disconnect or a declined reconnect; OnDisconnected checks
        /// it before prompting.
        /// </summary>
        private bool mIsConnectionDesired;
        private System.Threading.Thread mListenThread;

        private System.Threading.Thread mConnectThread;
        private System.Threading.ManualResetEvent mCancelConnectThreadEvent;
        private ConnectionState mConnectionState;
    }
}

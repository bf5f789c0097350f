/*
 * Talks to an NTRIP caster over a single TCP socket, in one of two modes. DownloadSourceTable
 * connects, sends a blocking request with no mount point, collects the reply text and hands it to
 * NtripSourceTable.Load, then disconnects. Start connects with the RTK configuration, requests the
 * configured mount point and enters an asynchronous loop in which OnDataReceived handles each
 * chunk and calls WaitForData to post the next read. When the stream needs NMEA, a background
 * thread also sends GGA positions once the caster has acknowledged the stream. mIsConnected guards
 * both modes, and Stop ends the thread before Disconnect closes the socket and clears the session
 * state.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WelvaZo.Core
{
    public class NtripClient
    {
        /// <summary>
        /// Called from the receive callback with the shared receive buffer and the count of valid
        /// bytes; the next read, posted after the call returns, overwrites the same array, so the
        /// data must be used or copied during the call.
        /// </summary>
        public delegate void OnRtcmData(byte[] aBuf, int aLen);

        private AdvancedGpsData mAdvancedGpsData;

        private Configuration.RtkConfig mConfig;
        private NtripSourceTable.DataStream mSource;
        private OnRtcmData mOnRtcmData;

        private Socket mSocket;
        /// <summary>
        /// Each read delivers at most 128 bytes, so a caster reply or a correction message can
        /// arrive split across several callbacks.
        /// </summary>
        private readonly byte[] mRtcmDataBuffer = new byte[128];

        /// <summary>
        /// Counts bytes equal to 0xD3 across every chunk of the current session; Disconnect resets
        /// it to zero.
        /// </summary>
        private int mNumRxRtcm;

        private bool mIsConnected;
        /// <summary>
        /// Set by the receive callback when the caster's ICY 200 OK reply arrives; the position
        /// thread sends nothing until it is true.
        /// </summary>
        private bool mIsStreamStartAck;

        private Thread mPositionUpdateThread;
        /// <summary>
        /// Reset before the position thread starts and set by Stop; the thread waits on it between
        /// updates, so setting it both wakes the thread and ends it.
        /// </summary>
        private ManualResetEvent mCancelPositionUpdateThreadEvent;

        public NtripClient(AdvancedGpsData aAdvancedGpsData)
        {
            mAdvancedGpsData = aAdvancedGpsData;

            mConfig = null;
            mSource = null;
            mOnRtcmData = null;

            mSocket = null;

            mIsConnected = false;
            mIsStreamStartAck = false;

            mPositionUpdateThread = null;
            mCancelPositionUpdateThreadEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Returns false without touching aSourceTable if the client is already running, the
        /// connection fails, or a send or receive throws (a receive timeout included). Load only
        /// adds entries, so a caller reloading a table should Clear it first.
        /// </summary>
        public bool DownloadSourceTable(string aHost, ushort aPort, NtripSourceTable aSourceTable)
        {
            if (IsRunning())
            {
                exc.Assert(false);
                return false;
            }

            if (!Connect(aHost, aPort))
            {
                exc.LogMessage(Configuration.LogLevel.Debug,
                    "Failed to connect to NTRIP caster");
                return false;
            }

            bool success = false;
            string sourceTableRsp = "";

            try
            {
                byte[] txData = CreateSourceTableRequest();
                mSocket.Send(txData);

                Thread.Sleep(1000);

                // The table is read until its end marker; a caster that stops sending without
                // closing fails the download after the same 6 s that Connect waits.
                mSocket.ReceiveTimeout = 6000;
                byte[] rxData = new byte[4096];
                int numRecv;
                // Contains is checked on the whole accumulated text before each read, so the loop
                // stops as soon as the end marker has arrived, even when it was split across two
                // reads, and does not block on another Receive.
                while (!sourceTableRsp.Contains("ENDSOURCETABLE")
                    && (numRecv = mSocket.Receive(rxData)) > 0)
                {
                    sourceTableRsp += Encoding.ASCII.GetString(rxData, 0, numRecv);
                }

                // Also reached when the caster closes the connection before sending the end
                // marker; whatever text arrived is then loaded.
                success = true;
            }
            catch (Exception e)
            {
                exc.ReportException(e);
            }

            Disconnect();

            if (success)
            {
                aSourceTable.Load(sourceTableRsp);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when already running, and false when RTK is disabled, the saved stream line
        /// does not parse, or the connection fails.
        /// </summary>
        public bool Start(OnRtcmData aOnRtcmData)
        {
            if (IsRunning())
            {
                exc.Assert(false);
                return true;
            }

            mOnRtcmData = aOnRtcmData;

            mConfig = Map.Configuration.GetRtkConfig();
            if (!mConfig.mEnabled)
            {
                exc.Assert(false);
                return false;
            }

            // mSourceInfo holds one STR line, rebuilt here with DataStream.LoadFromString.
            // Disconnect sets mSource to null, so a line that fails to parse leaves it null and
            // Start stops below.
            if (!string.IsNullOrEmpty(mConfig.mSourceInfo))
            {
                NtripSourceTable.DataStream source = new NtripSourceTable.DataStream();
                if (source.LoadFromString(mConfig.mSourceInfo))
                {
                    mSource = source;
                }
            }
            if (mSource == null)
            {
                exc.LogMessage(Configuration.LogLevel.Debug,
                    "Could not create DataStream object");
                return false;
            }

            if (!Connect(mConfig.mHost, mConfig.mPort))
            {
                exc.LogMessage(Configuration.LogLevel.Debug,
                    "Failed to connect to NTRIP caster");
                return false;
            }

            // The position thread runs only for streams whose source-table NMEA field was "1".
            if (mSource.mNMEA)
            {
                mPositionUpdateThread = new Thread(PositionUpdateThreadProc);

                mCancelPositionUpdateThreadEvent.Reset();
                mPositionUpdateThread.Start();
            }

            // The request carries no GGA sentence; positions are sent later by the thread, after
            // the caster acknowledges the stream.
            byte[] txData = CreateDataRequest("");
            mSocket.Send(txData);

            mSocket.Blocking = false;
            WaitForData();


            return true;
        }

        /// <summary>
        /// Safe to call when not running, because with no thread and no connection both steps do
        /// nothing. The thread is joined before Disconnect, so it has stopped sending by the time
        /// the socket is closed.
        /// </summary>
        public void Stop()
        {
            if (mPositionUpdateThread != null)
            {
                mCancelPositionUpdateThreadEvent.Set();

                mPositionUpdateThread.Join();
                mPositionUpdateThread = null;
            }

            Disconnect();
        }

        public bool IsRunning()
        {
            return mIsConnected;
        }

        public int GetNumRxRtcm()
        {
            return mNumRxRtcm;
        }

        /// <summary>
        /// Does nothing and returns true if already connected. Otherwise it waits up to 6 s for the
        /// connection; if the connection is not made in that time, or resolving or connecting
        /// throws, the socket is disposed and the method returns false.
        /// </summary>
        private bool Connect(string aHost, ushort aPort)
        {
            try
            {
                if (!mIsConnected)
                {
                    mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
                        ProtocolType.Tcp);

                    mSocket.Blocking = true;
                    mSocket.BeginConnect(aHost, aPort, null, null)
                        .AsyncWaitHandle.WaitOne(6000, true);

                    if (!mSocket.Connected)
                    {
                        mSocket.Dispose();
                        mSocket = null;
                        return false;
                    }

                    mIsConnected = true;
                }
            }
            catch (Exception e)
            {
                exc.ReportException(e);

                if (mSocket != null)
                {
                    mSocket.Dispose();
                    mSocket = null;
                }
            }

            return mIsConnected;
        }

        private void Disconnect()
        {
            if (!mIsConnected)
            {
                return;
            }

            try
            {
                if (mSocket.Connected)
                {
                    mSocket.Shutdown(SocketShutdown.Both);
                }
            }
            finally
            {
                // Runs even if Shutdown throws, so the socket is always closed and all session
                // state is cleared, including the configuration and callback from Start; IsRunning
                // then reports stopped.
                mSocket.Close();
                mSocket = null;
                mNumRxRtcm = 0;

                mIsConnected = false;
                mIsStreamStartAck = false;

                mConfig = null;
                mSource = null;
                mOnRtcmData = null;
            }
        }

        private void WaitForData()
        {
            try
            {
                AsyncCallback a = OnDataReceived;
                // Only one read is outstanding at a time, because the next read is posted only at
                // the end of OnDataReceived and callbacks therefore never overlap. The socket is
                // passed as state so the callback ends the read on the socket that started it.
                mSocket.BeginReceive(mRtcmDataBuffer, 0, mRtcmDataBuffer.Length, 0, a, mSocket);
            }
            catch (Exception e)
            {
                exc.ReportException(e);
                Stop();
            }
        }

        private void OnDataReceived(IAsyncResult aResult)
        {
            bool isFatalError = false;

            bool isRx = false;
            bool isTx = false;

            try
            {
                Socket clientSocket = (Socket)aResult.AsyncState;
                // Once Disconnect has closed the socket, a pending callback returns here without
                // posting another read, and the loop ends.
                if (!clientSocket.Connected)
                {
                    return;
                }
                int numRecv = clientSocket.EndReceive(aResult);

                isRx = true;

                if (numRecv == 0)
                {
                    // treat a disconnect with no error as an error
                    Map.Instance.ShowMessageDlg(
                        Localization.GetString("core_title_error"),
                        Localization.GetString("core_ntrip_stopped"));

                    Stop();
                    return;
                }

                if (numRecv > 0)
                {
                    Console.WriteLine("Received {0} bytes of RTCM data", numRecv);

                    // Checked only on chunks longer than 10 bytes. A chunk that begins with this
                    // reply is neither counted nor forwarded; the loop simply waits for the next
                    // read.
                    if (numRecv > 10)
                    {
                        string strVal = Encoding.Default.GetString(mRtcmDataBuffer, 0, 10);
                        if (strVal.StartsWith("ICY 200 OK"))
                        {
                            mIsStreamStartAck = true;
                            WaitForData();
                            return;
                        }
                    }

                    if (numRecv > 25)
                    {
                        string strVal = Encoding.Default.GetString(mRtcmDataBuffer, 0, 25);
                        if (strVal.StartsWith("HTTP/1.1 401 Unauthorized"))
                        {
                            // username/password error
                            Map.Instance.ShowMessageDlg(
                                Localization.GetString("core_title_error"),
                                Localization.GetString("core_ntrip_auth_fail"));
                            Stop();
                            return;
                        }
                    }

                    for (int i = 0; i < numRecv; i++)
                    {
                        if (mRtcmDataBuffer[i] == 0xD3) // 0xD3 is start byte of RTCM3 correction message
                        {
                            mNumRxRtcm++;
                        }
                    }


                    if (mOnRtcmData != null)
                    {
                        mOnRtcmData(mRtcmDataBuffer, numRecv);
                        isTx = true;
                    }
                }

                WaitForData();
            }
            catch (SocketException sockEx)
            {
                // error code 10004 is from my call to Stop() when shutting down
                if (sockEx.ErrorCode != 10004)
                {
                    isFatalError = true;
                    exc.ReportException(sockEx, string.Format("RX: {0}, TX: {1}", isRx, isTx));
                }
            }
            catch (Exception e)
            {
                isFatalError = true;
                exc.ReportException(e, string.Format("RX: {0}, TX: {1}", isRx, isTx));
            }

            // A socket error other than the shutdown code, or any other exception, ends the
            // session with the same message as a closed connection.
            if (isFatalError)
            {
                Map.Instance.ShowMessageDlg(
                    Localization.GetString("core_title_error"),
                    Localization.GetString("core_ntrip_stopped"));

                Stop();
            }
        }

        private byte[] CreateSourceTableRequest()
        {
            return CreateRequest("", "", "", "");
        }

        /// <summary>
        /// Credentials are sent only when the stream's authentication is Basic; for None, Digest or
        /// anything else the request has no Authorization header.
        /// </summary>
        private byte[] CreateDataRequest(string aGGA)
        {
            string userName = "";
            string password = "";

            if (mSource.mAuthentication == NtripSourceTable.Authentication.Basic)
            {
                userName = mConfig.mUserName;
                password = mConfig.mPassword;
            }

            return CreateRequest(mSource.mMountPoint, userName, password, aGGA);
        }

        /// <summary>
        /// Builds an HTTP/1.1 GET request with CRLF line endings; the blank line ends the headers,
        /// and an optional GGA sentence follows it. For mount point "ABC", user "u" and password
        /// "p", the request starts with "GET /ABC HTTP/1.1" and carries "Authorization: Basic
        /// dTpw", which is the Base64 of "u:p"; an empty mount point gives "GET / HTTP/1.1".
        /// </summary>
        private byte[] CreateRequest(string aRequest, string aUserName, string aPassword,
            string aGGA)
        {
            string request = "GET /" + aRequest + " HTTP/1.1\r\n";
            request += "User-Agent: NTRIP GMM mapvendor.example\r\n";

            if (!string.IsNullOrEmpty(aUserName))
            {
                string authInfo = ToBase64(aUserName + ":" + aPassword);
                request += "Authorization: Basic " + authInfo + "\r\n";
            }

            request += "Accept: */*\r\n";
            request += "Connection: close\r\n";

            request += "\r\n";

            if (!string.IsNullOrEmpty(aGGA))
            {
                request += aGGA;
                request += "\r\n";
            }

            return Encoding.ASCII.GetBytes(request);
        }

        private void PositionUpdateThreadProc()
        {
            const int kPositionUpdateTimeUntilFixMs = 1000;
            int positionUpdateTimeMs = 1000 * (int)mConfig.mLocUpdateIntervalSec;

            bool isWaitingForFix = true;
            int nextWaitIntervalMs;

            // WaitOne returns true when Stop sets the event, which ends the loop; otherwise it
            // times out after nextWaitIntervalMs and the loop runs again.
            do
            {
                if (mIsStreamStartAck)
                {
                    string gga = mAdvancedGpsData.GetLastGGA();

                    if (!string.IsNullOrEmpty(gga))
                    {
                        isWaitingForFix = false;
                        Console.WriteLine("Sending NTRIP Caster location update");
                        SendPositionUpdate(gga);
                    }
                }

                // Polls once a second until the first non-empty GGA has been sent, then uses the
                // configured interval for the rest of the session (5 s gives 5000 ms) and never
                // switches back.
                nextWaitIntervalMs = isWaitingForFix
                    ? kPositionUpdateTimeUntilFixMs
                    : positionUpdateTimeMs;
            }
            while (!mCancelPositionUpdateThreadEvent.WaitOne(nextWaitIntervalMs));
        }

        /// <summary>
        /// Appends CRLF to the sentence. A failed send is only reported, so the thread keeps
        /// running and tries again at the next interval.
        /// </summary>
        private void SendPositionUpdate(string aGGA)
        {
            try
            {
                byte[] txData = Encoding.ASCII.GetBytes(aGGA + "\r\n");
                mSocket.Send(txData);
            }
            catch (Exception e)
            {
                exc.ReportException(e);
            }
        }

        private string ToBase64(string aStr)
        {
            // Encoding.ASCII turns any non-ASCII character of the user name or password into '?'
            // before the text is encoded.
            byte[] encBuff = Encoding.ASCII.GetBytes(aStr);
            return Convert.ToBase64String(encBuff, 0, encBuff.Length);
        }
    }
}

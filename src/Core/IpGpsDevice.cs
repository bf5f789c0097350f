/*
 * Talks to a networked GPS receiver over two independent channels: an NMEA port that is read and
 * passed to a callback as ASCII text, and an RTCM port that sends queued bytes. To connect a
 * channel, the code opens its socket, starts a worker thread and marks the channel Connected. When
 * a worker loop ends without a local disconnect, it tears its channel down. For TCP it then starts
 * a connect thread that retries every ten seconds until it succeeds or is cancelled. Write feeds a
 * queue that it shares with the RTCM worker under a lock, and Disconnect sets a flag so the
 * workers exit without scheduling a reconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Threading;

namespace WelvaZo.Core
{
  public class IpGpsDevice
  {
    /// <summary>
    /// The cancel events start unsignalled, so a connect thread waits the full retry interval
    /// unless a stop request sets the event.
    /// </summary>
    public IpGpsDevice(IpGpsDeviceConfig aConfig, ReceiveNMEA aOnReceiveNMEA)
    {
      mConfiguration = aConfig;
      mOnReceiveNMEA = aOnReceiveNMEA;
      mNmeaSocket = null;
      mNmeaThread = null;
      mNmeaState = ConnectionState.Disconnected;
      mNmeaConnectThread = null;
      mCancelNmeaConnectThreadEvent = new ManualResetEvent(false);
      mRtcmSocket = null;
      mRtcmThread = null;
      mRtcmState = ConnectionState.Disconnected;
      mRtcmConnectThread = null;
      mCancelRtcmConnectThreadEvent = new ManualResetEvent(false);
      mWriteBuffer = new LinkedList<byte[]>();
      mWriteBufferLock = new object();
      mIsLocalDisconnect = false;
    }

    //------------------------------------------------------------------------
    public bool ConnectNmea()
    {
      if (mConfiguration == null)
        return false;

      if (!mConfiguration.mNmeaPort.mEnabled)
        return false;

      if (!ConnectNmeaPort())
        return false;
      return mNmeaState == ConnectionState.Connected;
    }


    //------------------------------------------------------------------------
    public bool ConnectRtcm()
    {
      if (mConfiguration == null)
        return false;

      if (!mConfiguration.mRtcmPort.mEnabled)
        return false;

      if (!ConnectRtcmPort())
        return false;
      return mRtcmState == ConnectionState.Connected;
    }

    //------------------------------------------------------------------------
    public void Disconnect()
    {
      mIsLocalDisconnect = true;
      DisconnectNmeaPort();
      DisconnectRtcmPort();
      mIsLocalDisconnect = false;
    }

    //------------------------------------------------------------------------
    public enum ConnectionState
    {
      Connected,
      Reconnecting,
      Disconnected
    }

    //------------------------------------------------------------------------
    public ConnectionState GetNmeaConnectionState()
    {
      return mNmeaState;
    }

    //------------------------------------------------------------------------
    public ConnectionState GetRtcmConnectionState()
    {
      return mRtcmState;
    }

    /// <summary>
    /// Data is queued only while RTCM is Connected; otherwise it is discarded without notice. The
    /// first aDataLen bytes are copied, so the caller may reuse aData at once. The queue accepts a
    /// write while it holds 20 or fewer entries, so it can reach 21 entries. A write arriving at 21
    /// entries is dropped.
    /// </summary>
    public void Write(byte[] aData, int aDataLen)
    {
      if (mRtcmState == ConnectionState.Connected)
      {
        lock (mWriteBufferLock)
        {
          if (mWriteBuffer.Count > 20)
          {
            System.Console.WriteLine("Dropping write due to queue size");
            return;
          }
          byte[] aCopy = new byte[aDataLen];
          System.Array.Copy(aData, aCopy, aDataLen);
          mWriteBuffer.AddLast(aCopy);
          System.Console.WriteLine("Writes queued: {0}", mWriteBuffer.Count);
        }
      }
    }

    // private methods -------------------------------------------------------
    private bool ConnectNmeaPort()
    {
      StopNmeaConnectThread();
      if (!ConnectNmeaDevice())
        return false;
      return true;
    }

    private bool ConnectRtcmPort()
    {
      StopRtcmConnectThread();
      if (!ConnectRtcmDevice())
        return false;
      return true;
    }

    /// <summary>
    /// The socket is closed before the Join. Closing ends the reader's blocking Receive, and the
    /// loop then stops once mNmeaSocket is null, so the Join can return.
    /// </summary>
    private void DisconnectNmeaPort()
    { 
      StopNmeaConnectThread();
      CloseNmeaSocket();
      if (mNmeaThread != null)
      {
        mNmeaThread.Join();
        mNmeaThread = null;
      }
      mNmeaState = ConnectionState.Disconnected;
    }

    private void DisconnectRtcmPort()
    {
      StopRtcmConnectThread();
      CloseRtcmSocket();
      if (mRtcmThread != null)
      {
        mRtcmThread.Join();
        mRtcmThread = null;
      }
      mRtcmState = ConnectionState.Disconnected;
    }

    /// <summary>
    /// For TCP, this waits up to 6 seconds for the connection and then judges success by Connected,
    /// disposing the socket on failure. For UDP, it binds the configured port on every local
    /// interface. For multicast, it also joins the group address parsed from mHost. Exceptions are
    /// reported and leave the result false.
    /// </summary>
    private bool OpenNmeaSocket()
    { 
      bool result = false;
      try
      { 
        switch (mConfiguration.mNmeaPort.mProtocol)
        {
          case IpGpsDeviceConfig.Protocol.TCP:
            mNmeaSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            mNmeaSocket.BeginConnect(mConfiguration.mNmeaPort.mHost, (int) mConfiguration.mNmeaPort.mPort, null, null).AsyncWaitHandle.WaitOne(6000, true);
            if (mNmeaSocket.Connected)
            {
              result = true;
            }
            else
            {
              mNmeaSocket.Dispose();
              mNmeaSocket = null;
              return false;
            }
            break;

          case IpGpsDeviceConfig.Protocol.UDP:
            mNmeaSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            mNmeaSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
            IPEndPoint aLocalPoint1 = new IPEndPoint(IPAddress.Any, mConfiguration.mNmeaPort.mPort);
            mNmeaSocket.Bind(aLocalPoint1);
            result = true;
            break;

          case IpGpsDeviceConfig.Protocol.MulticastUDP:
            mNmeaSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            mNmeaSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
            IPEndPoint aLocalPoint = new IPEndPoint(IPAddress.Any, mConfiguration.mNmeaPort.mPort);
            mNmeaSocket.Bind(aLocalPoint);
            IPAddress aMulticastAddr = IPAddress.Parse(mConfiguration.mNmeaPort.mHost);
            mNmeaSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(aMulticastAddr, IPAddress.Any));
            result = true;
            break;

          default:
            exc.Assert(false);
            break;
        }


      }
      catch (Exception aException)
      {
        exc.ReportException(aException, "");
      }
      return result;
    }

    /// <summary>
    /// Only TCP is accepted for RTCM. Setting NoDelay turns off Nagle's algorithm, so small queued
    /// writes go out without being held back for coalescing.
    /// </summary>
    private bool OpenRtcmSocket()
    { 
      bool result = false;
      if (mConfiguration.mRtcmPort.mProtocol != IpGpsDeviceConfig.Protocol.TCP)
      {
        exc.Assert(false);
        return false;
      }
      try
      {
        mRtcmSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        mRtcmSocket.NoDelay = true;
        mRtcmSocket.BeginConnect(mConfiguration.mRtcmPort.mHost, (int)mConfiguration.mRtcmPort.mPort, null, null).AsyncWaitHandle.WaitOne(6000, true);
        if (mRtcmSocket.Connected)
        {
          result = true;
        }
        else
        {
          mRtcmSocket.Dispose();
          mRtcmSocket = null;
          return false;
        }
      }
      catch (Exception aException)
      {
        exc.ReportException(aException, "");
      }
      return result;
    }

    private void CloseNmeaSocket()
    {
      if (mNmeaSocket != null)
      {
        mNmeaSocket.Close();
        mNmeaSocket.Dispose();
        mNmeaSocket = null;
      }
    }

    private void CloseRtcmSocket()
    { 
      if (mRtcmSocket != null)
      {
        mRtcmSocket.Close();
        mRtcmSocket.Dispose();
        mRtcmSocket = null;
      }
    }

    //------------------------------------------------------------------------
    public delegate void ReceiveNMEA(string aData);

    /// <summary>
    /// Reads until one of these happens: the socket is gone, a TCP connection is found broken, a
    /// TCP peer closes (0 bytes received), or a SocketException is raised. Each chunk is decoded as
    /// ASCII and handed over as is, so it may carry partial or several sentences. Other exceptions
    /// are swallowed and the loop continues.
    /// </summary>
    private void NmeaThreadProc()
    {
      byte[] aBuf = new byte[1024];
      int aBytesReceived = 0;
      while (true)
      {
        try
        {
          if (mNmeaSocket == null)
            break;
          if (mConfiguration.mNmeaPort.mProtocol == IpGpsDeviceConfig.Protocol.TCP)
          { //check if connection was closed
            if (!mNmeaSocket.Connected)
              break; //this will force us to drop out of the loop and attempt to reconnect
            else
            {
              ArrayList aConnected = new ArrayList();
              aConnected.Add(mNmeaSocket);
              // With the socket only in the error list and a zero timeout, Select polls without
              // blocking. The socket stays in the list only if an error is pending on it.
              Socket.Select(null, null, aConnected, 0); // check the status
              if (aConnected.Count > 0) //if more than zero, then not connected
                break;  //we will try to reconnect
            }
          }
          aBytesReceived = mNmeaSocket.Receive(aBuf);
          if (aBytesReceived == 0 && mConfiguration.mNmeaPort.mProtocol == IpGpsDeviceConfig.Protocol.TCP)
            break; //peer closed the connection, so attempt to reconnect
          if (aBytesReceived > 0)
          {
            string aReceivedString = Encoding.ASCII.GetString(aBuf, 0, aBytesReceived);
            mOnReceiveNMEA(aReceivedString);
          }
        }
        catch (SocketException)
        {
          break;
        }
        catch
        {
        }
      }

      // After a remote failure, the thread clears its own reference before calling
      // DisconnectNmeaPort. That way the method does not Join the current thread, which would
      // never return.
      if (!mIsLocalDisconnect)
      {
        mNmeaThread = null;
        DisconnectNmeaPort();
        StartNmeaConnectThread();
      }
    }

    /// <summary>
    /// Only TCP is retried. Any previous connect thread is stopped, and the cancel event is reset
    /// so the new thread's wait is not ended at once.
    /// </summary>
    private void StartNmeaConnectThread()
    {
      if (mConfiguration.mNmeaPort.mProtocol == IpGpsDeviceConfig.Protocol.TCP)
      { //only TCP supports reconnect
        StopNmeaConnectThread();
        mNmeaConnectThread = new Thread(ConnectNmeaThreadProc);
        mCancelNmeaConnectThreadEvent.Reset();
        mNmeaConnectThread.Start();
      }
    }

    /// <summary>
    /// Setting the event ends the thread's 10-second wait early. The Join then blocks until the
    /// running connect attempt finishes.
    /// </summary>
    private void StopNmeaConnectThread()
    {
      // The thread clears mNmeaConnectThread itself when it ends, so it is joined through a copy.
      Thread lThread = mNmeaConnectThread;
      if (lThread != null)
      {
        mCancelNmeaConnectThreadEvent.Set();
        lThread.Join();
        mNmeaConnectThread = null;
      }
    }

    /// <summary>
    /// Tries once immediately, then again after each 10-second wait; if the first try fails,
    /// retries follow at 10 s and 20 s, and so on. A set cancel event ends the loop without another
    /// try and leaves the state at Reconnecting.
    /// </summary>
    private void ConnectNmeaThreadProc()
    {
      mNmeaState = ConnectionState.Reconnecting;
      do
      {
        System.Console.WriteLine("Attempting to reconnect NMEA port...");
        if (ConnectNmeaDevice())
        {
          System.Console.WriteLine("Reconnect NMEA port succeeded");
          break;
        }
        else
        {
          System.Console.WriteLine("Reconnect NMEA port failed");
        }

      } while (!mCancelNmeaConnectThreadEvent.WaitOne(10000));
      
      mNmeaConnectThread = null;
      mCancelNmeaConnectThreadEvent.Reset();
    }

    /// <summary>
    /// The state becomes Connected only after the reader thread has started.
    /// </summary>
    private bool ConnectNmeaDevice()
    {
      if (!OpenNmeaSocket())
        return false;
      mNmeaThread = new Thread(NmeaThreadProc);
      mNmeaThread.Start();
      mNmeaState = ConnectionState.Connected;
      return true;
    }

    /// <summary>
    /// Each pass checks connection health, sends at most one queued buffer, then sleeps 100 ms. A
    /// partial send puts the rest back at the front of the queue. For example, if a 500-byte buffer
    /// sends 300 bytes, a 200-byte buffer is queued first and sent on the next pass.
    /// </summary>
    private void RtcmThreadProc()
    {
      int aSent = 0;
      while (true)
      {
        try
        {
          if (mRtcmSocket == null)
            break;

          if (!mRtcmSocket.Connected)
            break; //this will force us to drop out of the loop and attempt to reconnect
          else
          {
            ArrayList aConnected = new ArrayList();
            aConnected.Add(mRtcmSocket);
            Socket.Select(null, null, aConnected, 0); // check the status
            if (aConnected.Count > 0) //if more than zero, then not connected
              break;  //we will try to reconnect
          }

          // The lock is held across Send, so a Write call waits while a send is in progress.
          lock (mWriteBufferLock) 
          {
            if (mWriteBuffer.Count > 0)
            {
              LinkedListNode<byte[]> aNextBuffer = mWriteBuffer.First;
              mWriteBuffer.RemoveFirst();
              System.Console.WriteLine("Writes queued: {0}", mWriteBuffer.Count);
              //get the array of bytes to send
              byte[] aFirstData = aNextBuffer.Value;
              aSent = mRtcmSocket.Send(aFirstData);
              System.Console.WriteLine("Bytes written: {0} of {1}", aSent, aFirstData.Length);
              if (aSent < aFirstData.Length)
              {
                //if all of that buffer wasn't sent, then create a new buffer with the bytes that weren't
                //sent and add it to the front of the queue for another attempt later
                int aRemaining = aFirstData.Length - aSent;
                byte[] aNewBuffer = new byte[aRemaining];
                System.Array.Copy(aFirstData, aSent, aNewBuffer, 0, aRemaining);
                mWriteBuffer.AddFirst(aNewBuffer);
              }
            }
          }
        }
        catch (SocketException)
        {
          break;
        }
        catch
        {
        }

        System.Threading.Thread.Sleep(100);
      }

      // Same teardown path as the NMEA reader: clearing mRtcmThread first keeps DisconnectRtcmPort
      // from joining this thread.
      if (!mIsLocalDisconnect)
      {
        mRtcmThread = null;
        DisconnectRtcmPort();
        StartRtcmConnectThread();
      }
    }

    private void StartRtcmConnectThread()
    {
      if (mConfiguration.mRtcmPort.mProtocol == IpGpsDeviceConfig.Protocol.TCP)
      { //only TCP supports reconnect
        StopRtcmConnectThread();
        mRtcmConnectThread = new Thread(ConnectRtcmThreadProc);
        mCancelRtcmConnectThreadEvent.Reset();
        mRtcmConnectThread.Start();
      }
    }

    private void StopRtcmConnectThread()
    {
      // The thread clears mRtcmConnectThread itself when it ends, so it is joined through a copy.
      Thread lThread = mRtcmConnectThread;
      if (lThread != null)
      {
        mCancelRtcmConnectThreadEvent.Set();
        lThread.Join();
        mRtcmConnectThread = null;
      }
    }

    /// <summary>
    /// Same retry scheme as ConnectNmeaThreadProc: one immediate try, then one every 10 seconds
    /// until success or cancellation.
    /// </summary>
    private void ConnectRtcmThreadProc()
    {
      mRtcmState = ConnectionState.Reconnecting;
      do
      {
        System.Console.WriteLine("Attempting to reconnect RTCM port...");
        if (ConnectRtcmDevice())
        {
          System.Console.WriteLine("Reconnect RTCM port succeeded");
          break;
        }
        else
        {
          System.Console.WriteLine("Reconnect RTCM port failed");
        }

      } while (!mCancelRtcmConnectThreadEvent.WaitOne(10000));

      mRtcmConnectThread = null;
      mCancelRtcmConnectThreadEvent.Reset();
    }

    private bool ConnectRtcmDevice()
    {
      if (!OpenRtcmSocket())
        return false;
      mRtcmThread = new Thread(RtcmThreadProc);
      mRtcmThread.Start();
      mRtcmState = ConnectionState.Connected;
      return true;
    }

    //------------------------------------------------------------------------
    private readonly IpGpsDeviceConfig mConfiguration;
    private readonly ReceiveNMEA mOnReceiveNMEA;
    private Socket mNmeaSocket;
    private Thread mNmeaThread;
    private ConnectionState mNmeaState;
    private Thread mNmeaConnectThread;
    private ManualResetEvent mCancelNmeaConnectThreadEvent;
    private Socket mRtcmSocket;
    private Thread mRtcmThread;
    private ConnectionState mRtcmState;
    private Thread mRtcmConnectThread;
    private ManualResetEvent mCancelRtcmConnectThreadEvent;
    /// <summary>
    /// FIFO of pending RTCM byte arrays. Write appends to it and RtcmThreadProc drains it, both
    /// only while holding mWriteBufferLock.
    /// </summary>
    private readonly LinkedList<byte[]> mWriteBuffer;
    private readonly object mWriteBufferLock;
    private bool mIsLocalDisconnect;
  }
}

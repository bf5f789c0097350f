/*
 * This describes how the server for mobile data management works.
 * This server runs on the mobile device.
 */

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WelvaZo.Core;
using System.Collections;
using System.Net.NetworkInformation;

/**********************************************************************
 * <summary>
 * Discovery server to allow TelriRia to discover a mobile device running
 * WelvaZo.
 * </summary>
 **********************************************************************/
namespace WelvaZo.Core
{
	/// <summary>
	/// Holds three sockets with one thread each: multicast discovery, the TCP listener, and the
	/// single active link. Only one link is served at a time.
	/// </summary>
	public class DataManagementServer
	{
		const string DiscoveryIP = "239.255.255.250"; // This multicast IP is defined by UPnP.
		const ushort DiscoveryPort = 1900; // This port is defined by UPnP.
		Thread mDiscoveryThread; // This thread listens for discovery requests.
		Socket mDiscoverySocket;
		volatile bool mDiscoveryStopping; // Set while EnableDiscovery(false) closes the discovery socket.
		Thread mListenerThread; // This thread listens for incoming connection requests.
		Socket mListenerSocket;
		Thread mLinkThread; // This thread handles the connection with TelriRia.
		Socket mLinkSocket;

		public DataManagementServer()
		{
			mDiscoveryThread = null;
			mDiscoverySocket = null;
			mListenerThread = null;
			mListenerSocket = null;
			mLinkThread = null;
			mLinkSocket = null;
		}

		/**********************************************************************
		 * <summary>
		 * Opens or closes the sockets used for discovery of this device by TelriRia.
		 * </summary>
		 * <param name="aEnable">When true enables discovery by opening sockets and creating
		 * the worker threads to monitor them. When false disables discovery by closing sockets
		 * and terminating the worker threads.</param>
		 **********************************************************************/
		public void EnableDiscovery(bool aEnable)
		{
			// The listener socket is opened first because BuildDiscoveryResponse, run at the start
			// of the discovery thread, reads its bound address and port; without it the response
			// would advertise a wrong endpoint.
			if (aEnable)
			{
			// Open the socket to listen for incoming link connections from TelriRia.
				if (!OpenListenerSocket())
					return;

				mListenerThread = new Thread(ListenerThreadProc);
				mListenerThread.Start();

			// Open the socket to listen for the discovery messages (search query UPnP messages) from TelriRia.
				if (!OpenDiscoverySocket())
					return;

				mDiscoveryStopping = false;
				mDiscoveryThread = new Thread(DiscoveryThreadProc);
				mDiscoveryThread.Start();
			}
			else
			{
				// Closing a socket makes the blocking ReceiveFrom or Accept in its thread throw,
				// which ends that thread's loop, so each Join below can return.
				mDiscoveryStopping = true;
				CloseDiscoverySocket();
				if (mDiscoveryThread != null)
				{
					mDiscoveryThread.Join();
					mDiscoveryThread = null;
				}
				mDiscoverySocket = null;

				CloseListenerSocket();
				if (mListenerThread != null)
				{
					mListenerThread.Join();
					mListenerThread = null;
				}
				mListenerSocket = null;
			}
		}

		private bool OpenDiscoverySocket()
		{
			try
			{
				mDiscoverySocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				// ReuseAddress lets this socket share port 1900 with other processes on the device
				// that also listen for UPnP discovery.
				mDiscoverySocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
				IPEndPoint HostEndpoint = new IPEndPoint(IPAddress.Any, DiscoveryPort);
				mDiscoverySocket.Bind(HostEndpoint);
				IPAddress IP = IPAddress.Parse(DiscoveryIP);
				// Joining the multicast group on any interface is needed to receive search
				// requests sent to the UPnP group address rather than to this device.
				mDiscoverySocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IP, IPAddress.Any));
			}
			catch (Exception e)
			{
				exc.ReportException(e);
				return false;
			}
			return true; // Success.
		}

		private void CloseDiscoverySocket()
		{
			if (mDiscoverySocket != null)
			{
				try
				{
					IPAddress IP = IPAddress.Parse(DiscoveryIP);
					mDiscoverySocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, new MulticastOption(IP, IPAddress.Any));
					if (mDiscoverySocket.Connected)
						mDiscoverySocket.Shutdown(SocketShutdown.Both);
				}
				catch (Exception exc)
				{
					WelvaZo.Core.exc.ReportException(exc);
				}
				finally
				{
					mDiscoverySocket.Close();
				}
			}
		}

		private bool OpenListenerSocket() // Connections from TelriRia to link.
		{
			try
			{
				IPAddress WifiIP = GetLocalIP();
				if (WifiIP == null)
				{
					exc.LogMessage(Configuration.LogLevel.Error, "Could not determine wi-fi interface IP of device.");
					Map.Instance.ShowMessageDlg(Localization.GetString("core_title_error"), Localization.GetString("core_failed_to_get_wifi_ip"));
					return false;
				}
				// Port 0 lets the system choose a free port; the chosen port is read back from
				// LocalEndPoint and sent in the discovery response.
				IPEndPoint ListenerEndpoint = new IPEndPoint(WifiIP, 0);
				mListenerSocket = new Socket(WifiIP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				mListenerSocket.Bind(ListenerEndpoint);
				mListenerSocket.Listen(10); // Limited to 10 queued links.
				return true;
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			return false;
		}

		private void CloseListenerSocket()
		{
			if (mListenerSocket != null)
			{
				try
				{
					if (mListenerSocket.Connected)
						mListenerSocket.Shutdown(SocketShutdown.Both);
				}
				finally
				{
					mListenerSocket.Close();
				}
			}
		}

		/**********************************************************************
		 * <summary>
		 * This runs as a thread to listen for and answer discovery messages from TelriRia.
		 * </summary>
		 **********************************************************************/
		private void DiscoveryThreadProc()
		{
			// A datagram longer than 1024 bytes is cut short, or on some platforms makes ReceiveFrom
			// raise an exception, which is reported and then ignored.
			byte[] RecvBuf = new byte[1024];
			// The response is built once, so it keeps the listener endpoint and device name as
			// they were when discovery started.
			byte[] DiscoveryResponse = BuildDiscoveryResponse();
			while (true)
			{
				try
				{
					EndPoint ERemote = new IPEndPoint(IPAddress.Any, 0);
					// ERemote receives the sender's address, so the reply goes straight back to
					// the searching host rather than to the multicast group.
					int MsgLen = mDiscoverySocket.ReceiveFrom(RecvBuf, ref ERemote);
					if (ParseDiscoveryMsg(RecvBuf, MsgLen))
					{
						MsgLen = mDiscoverySocket.SendTo(DiscoveryResponse, ERemote);
					}
				}
				catch (Exception e)
				{
					exc.ReportException(e);
					// Only the socket being closed by EnableDiscovery(false) stops the thread;
					// other failures are skipped and listening continues.
					if (mDiscoveryStopping)
						break;
				}
			}
		}

		/**********************************************************************
		 * <summary>
		 * Parses a received string to see if it is a discovery message (UPnP->SSDP search request
		 * from TelriRia).
		 * </summary>
		 **********************************************************************/
		private bool ParseDiscoveryMsg(byte[] aBuf, int aMsgLen)
		{
			string MsgStr = Encoding.ASCII.GetString(aBuf, 0, aMsgLen);
			// A request matches if it contains this exact search-target text anywhere; the match
			// is case sensitive.
			if (MsgStr.IndexOf("ST: urn:welvazo") != -1)
				return true;
			return false;
		}

		/**********************************************************************
		 * <summary>
		 * Prepares a UPnP-SSDP response message to a TelriRia search request.
		 * </summary>
		 **********************************************************************/
		private byte[] BuildDiscoveryResponse()
		{
			string IPAddr = "0.0.0.0";
			string Port = "0";
			IPEndPoint LSAEndpoint = mListenerSocket.LocalEndPoint as IPEndPoint;
			if (LSAEndpoint != null)
			{
				IPAddr = LSAEndpoint.Address.ToString();
				Port = LSAEndpoint.Port.ToString();
			}
			else
			{
				exc.Assert(false);
			}
			string MsgLine_1 = string.Format("HTTP/1.1 200 OK");
			string MsgLine_2 = string.Format("CACHE-CONTROL: max-age=3600");
			string MsgLine_3 = string.Format("ST: urn:welvazo");
			string deviceID = Map.GetDeviceName();
			deviceID = StringUtils.ReplaceiOSApostrophe(deviceID);
			// For example, a device ID of abc and a name of Tablet give "USN:
			// uuid:abc::urn:Tablet".
			string MsgLine_4 = string.Format("USN: uuid:{0}::urn:{1}", Map.GetDeviceID(), StringUtils.ConvertToUTF8(deviceID));
			string MsgLine_5 = string.Format("EXT:");
			string MsgLine_6 = string.Format("SERVER: {0} UPnP/1.0 GMM/{1}", Map.GetAppOS(), Map.GetAppVersion(true));
			string MsgLine_7 = string.Format("LOCATION: http://{0}:{1}/info.xml", IPAddr, Port);
			// Every line, the last included, ends with CRLF.
			string MsgStr = string.Format("{0}\r\n{1}\r\n{2}\r\n{3}\r\n{4}\r\n{5}\r\n{6}\r\n", MsgLine_1, MsgLine_2, MsgLine_3, MsgLine_4, MsgLine_5, MsgLine_6, MsgLine_7);

			return Encoding.ASCII.GetBytes(MsgStr);
		}

		/**********************************************************************
		 * <summary>
		 * This runs as a worker thread to listen for links (TCP) from TelriRia.
		 * </summary>
		 **********************************************************************/
		private void ListenerThreadProc()
		{
			while (true)
			{
				try
				{
					Socket WorkSocket = mListenerSocket.Accept();
					// Only one link is served; any further connection is accepted and then closed
					// at once while mLinkSocket is set.
					if (mLinkSocket == null)
					{
						mLinkSocket = WorkSocket;
						// The link socket is non-blocking because LinkThreadProc waits with Select
						// and calls Execute only when data is ready.
						mLinkSocket.Blocking = false;
						mLinkSocket.NoDelay = true;

						mLinkThread = new Thread(LinkThreadProc);
						mLinkThread.Start();
					}
					else
					{
						try
						{
							WorkSocket.Shutdown(SocketShutdown.Both);
						}
						finally
						{
							WorkSocket.Close();
						}
					}
				}
				catch (Exception e)
				{
					exc.ReportException(e);
					break;
				}
			}
		}

		/**********************************************************************
		 * <summary>
		 * This runs as a worker thread to handle an incoming event from the link with TelriRia.
		 * </summary>
		 **********************************************************************/
		private void LinkThreadProc()
		{
			LinkTransaction LTrans = new LinkTransaction(mLinkSocket);
			while (true)
			{
				try
				{
					ArrayList SocketList = new ArrayList();
					SocketList.Add(mLinkSocket);
					// A timeout of -1 waits with no limit. Select removes sockets that are not
					// ready, so a count above zero means the link has activity.
					Socket.Select(SocketList, null, null, -1); // Blocking operation.
					if (SocketList.Count > 0)
					{	// Activity on our link socket...
						LTrans.Execute();
					}
				}
				catch (Exception e)
				{
					// An error ends the link: the socket is closed and the fields are cleared, so
					// the listener thread will accept the next connection.
					exc.LogMessage(Configuration.LogLevel.Debug, e.Message);
					mLinkSocket.Close();
					mLinkSocket = null;
					mLinkThread = null;
					break;
				}
			}
		}

		private IPAddress GetLocalIP()
		{
			try
			{
				foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
				{
					bool AndroidWLanIfc = false;
					// On Android, interfaces are also matched by a "wlan" or "eth" name prefix,
					// because the reported interface type may not show Wi-Fi or Ethernet.
					if (Map.IsBuildAndroid())
					{
						string Name = ni.Name;
						if (Name.StartsWith("wlan") || Name.StartsWith("eth"))
							AndroidWLanIfc = true;
					}
					if ((ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) ||
						(ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet) || AndroidWLanIfc)
					{
						foreach (UnicastIPAddressInformation addr in ni.GetIPProperties().UnicastAddresses)
						{
							// The first IPv4 address on the first matching interface is returned;
							// IPv6 addresses are skipped.
							if (addr.Address.AddressFamily == AddressFamily.InterNetwork)
								return addr.Address;
						}
					}
				}
			}
			catch (Exception exc)
			{
				WelvaZo.Core.exc.ReportException(exc);
			}
			// Null means no suitable interface was found, and OpenListenerSocket then reports an
			// error.
			return null;
		}
	}
}

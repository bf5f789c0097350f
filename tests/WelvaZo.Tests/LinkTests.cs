/*
 * Tests of the desktop link run single requests through LinkTransaction over a loopback socket
 * pair and check the answers byte by byte; they also check DataManagementServer's discovery reply,
 * reached through reflection. Transact writes a request in the wire layout, serves it
 * synchronously on the same thread, then half-closes the server side so the client can read the
 * whole answer up to the end of the stream. Big encodes the big-endian integers of that layout,
 * and Head reads back an answer's tag and code.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using WelvaZo.Core;
using Xunit;

namespace WelvaZo.Tests
{
	public class LinkTests
	{
		// One request from a desktop client over a 127.0.0.1 socket pair, served by LinkTransaction; returns the answer.
		private static byte[] Transact(ushort aCode, string aName = null, byte[] aFile = null)
		{
			MemoryStream lReq = new MemoryStream();
			// The layout is an 8-byte tag, a 2-byte big-endian code and 8 zero bytes. A name
			// follows with its 2-byte length in front, and file data with its 8-byte length in
			// front.
			lReq.Write(Encoding.ASCII.GetBytes("GMMDMREQ"));
			lReq.Write(Big(aCode, 2));
			lReq.Write(Big(0, 8));
			if (aName != null)
			{
				lReq.Write(Big((ulong)aName.Length, 2));
				lReq.Write(Encoding.ASCII.GetBytes(aName));
			}
			if (aFile != null)
			{
				lReq.Write(Big((ulong)aFile.Length, 8));
				lReq.Write(aFile);
			}
			TcpListener lListener = new TcpListener(IPAddress.Loopback, 0);
			lListener.Start();
			using (TcpClient lClient = new TcpClient())
			{
				lClient.Connect(IPAddress.Loopback, ((IPEndPoint)lListener.LocalEndpoint).Port);
				using (Socket lServer = lListener.AcceptSocket())
				{
					// Stopping the listener once the pair is connected leaves the accepted socket
					// open.
					lListener.Stop();
					lClient.GetStream().Write(lReq.ToArray());
					// The whole request already sits in the socket buffer, so Execute can run on
					// this thread without waiting for the client.
					new LinkTransaction(lServer).Execute();
					// Shutting down the send side marks the end of the stream, which lets CopyTo
					// on the client return.
					lServer.Shutdown(SocketShutdown.Send);
					MemoryStream lAnswer = new MemoryStream();
					lClient.GetStream().CopyTo(lAnswer);
					return lAnswer.ToArray();
				}
			}
		}

		private static byte[] Big(ulong aValue, int aLen)
		{
			byte[] lBytes = new byte[aLen];
			// Fills from the last byte back, 8 bits at a time: Big(0x0102, 2) gives {1, 2}, and
			// bits beyond aLen bytes are dropped.
			for (int i = aLen - 1; i >= 0; i--, aValue >>= 8)
			{
				lBytes[i] = (byte)aValue;
			}
			return lBytes;
		}

		private static string Head(byte[] aAnswer)
		{
			// Bytes 0-7 hold the tag and 8-9 the code, so an acknowledgement of code 3 reads
			// "GMMDMACK 3".
			return Encoding.ASCII.GetString(aAnswer, 0, 8) + " " + (aAnswer[8] << 8 | aAnswer[9]);
		}

		[Fact]
		public void TheDesktopListsFetchesAddsAndRemovesMapFiles()
		{
			using (AppSession lApp = new AppSession())
			{
				string lDir = FileSysUtils.GetMapDirectory();
				Directory.CreateDirectory(Path.Combine(lDir, "sub"));
				File.WriteAllBytes(Path.Combine(lDir, "a.gmmp"), new byte[3000]);

				byte[] lList = Transact(1);
				Assert.Equal("GMMDMACK 1", Head(lList));
				// Answers start with the same 18-byte header as requests; the XML file list
				// follows it.
				string lXml = Encoding.UTF8.GetString(lList, 18, lList.Length - 18);
				Assert.Contains("a.gmmp", lXml);
				Assert.Contains("<size>3000</size>", lXml);

				byte[] lGet = Transact(3, "a.gmmp");
				Assert.Equal("GMMDMACK 3", Head(lGet));
				// 18 header bytes, an 8-byte length and the 3000 file bytes.
				Assert.Equal(18 + 8 + 3000, lGet.Length);
				Assert.Equal("GMMDMNAK 3", Head(Transact(3, "missing.gmmp")));
				// A name that reaches outside the map folder is refused just like a missing file.
				Assert.Equal("GMMDMNAK 3", Head(Transact(3, "../internal/files/WelvaZo.cfg")));

				byte[] lData = Encoding.ASCII.GetBytes("pushed from the desktop");
				Assert.Equal("GMMDMACK 4", Head(Transact(4, "b.gmmp", lData)));
				Assert.Equal(lData, File.ReadAllBytes(Path.Combine(lDir, "b.gmmp")));
				Assert.Equal("GMMDMNAK 4", Head(Transact(4, "../b.gmmp", lData)));

				Assert.Equal("GMMDMACK 5", Head(Transact(5, "b.gmmp")));
				Assert.False(File.Exists(Path.Combine(lDir, "b.gmmp")));

				byte[] lLog = Transact(6);
				Assert.Equal("GMMDMACK 6", Head(lLog));
				// Bytes 18-19 hold a name length. After the name and an 8-byte length comes the
				// log, which must start with the zip signature PK.
				Assert.Equal("PK", Encoding.ASCII.GetString(lLog, 20 + (lLog[18] << 8 | lLog[19]) + 8, 2));

				// Under scoped storage the map folder stays one of the app's own folders.
				Assert.Equal("GMMDMACK 2", Head(Transact(2, "sub")));
				Assert.Equal(lDir, FileSysUtils.GetMapDirectory());
				// A folder that doesn't exist is refused.
				Assert.Equal("GMMDMNAK 2", Head(Transact(2, "nowhere")));
			}
		}

		[Fact]
		public void TheDiscoveryAnswerNamesTheListener()
		{
			using (AppSession lApp = new AppSession())
			{
				DataManagementServer lServer = new DataManagementServer();
				using (Socket lListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
				{
					lListener.Bind(new IPEndPoint(IPAddress.Loopback, 0));
					// The response reads the listener's port, so a bound socket is put into the
					// private field; it never needs to listen.
					typeof(DataManagementServer).GetField("mListenerSocket", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(lServer, lListener);
					MethodInfo lParse = typeof(DataManagementServer).GetMethod("ParseDiscoveryMsg", BindingFlags.NonPublic | BindingFlags.Instance);
					byte[] lSearch = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nMAN: \"ssdp:discover\"\r\nST: urn:welvazo\r\n\r\n");
					byte[] lOther = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nST: ssdp:all\r\n\r\n");
					// Only a search aimed at urn:welvazo is answered with true; a generic ssdp:all
					// search gets false.
					Assert.True((bool)lParse.Invoke(lServer, new object[] { lSearch, lSearch.Length }));
					Assert.False((bool)lParse.Invoke(lServer, new object[] { lOther, lOther.Length }));

					string lAnswer = Encoding.ASCII.GetString((byte[])typeof(DataManagementServer).GetMethod("BuildDiscoveryResponse", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lServer, null));
					Assert.StartsWith("HTTP/1.1 200 OK\r\n", lAnswer);
					Assert.Contains("ST: urn:welvazo\r\n", lAnswer);
					Assert.Contains("USN: uuid:" + Map.GetDeviceID() + "::urn:", lAnswer);
					Assert.Contains("LOCATION: http://127.0.0.1:" + ((IPEndPoint)lListener.LocalEndPoint).Port + "/info.xml\r\n", lAnswer);
				}
			}
		}
	}
}

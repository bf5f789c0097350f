/*
 * End-to-end tests of GPS handling drive an AppSession with scripted UI commands and check both
 * the app's state and the text of its dumped screen. Network receivers and an NTRIP caster are
 * played by Serve, which hands each accepted loopback connection to a callback on its own thread;
 * SendFix streams the canned sFix sentences and Received collects what the app sends back. Every
 * test starts with OpenMap, because Map and its configuration outlive each session and must be
 * reset before a test runs. For the same reason, tests that change a Map.Configuration value save
 * it first and put it back afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WelvaZo.Droid;
using WelvaZo.Core;
using Xunit;
using static WelvaZo.Tests.TestMaps;

namespace WelvaZo.Tests
{
	public class GpsTests
	{
		// A receiver at 47.4 N 8.5 E, RTK fixed, 8 satellites in use, two GPS satellites in view.
		public static readonly string sFix = Nmea("GPGGA,120000.00,4724.0000,N,00830.0000,E,4,08,0.9,400.0,M,48.0,M,1.0,0001") + "\r\n"
			+ Nmea("GPGSA,A,3,05,07,,,,,,,,,,,1.5,0.9,1.2") + "\r\n"
			+ Nmea("GPGSV,1,1,02,05,60,090,45,07,30,180,38") + "\r\n"
			+ Nmea("GPRMC,120000.00,A,4724.0000,N,00830.0000,E,0.5,45.0,010125,,,D") + "\r\n";

		[Fact]
		public void IpReceiverOverTcpFeedsLocationAndSatellites()
		{
			// Fifty sends, 50 ms apart, give about 2.5 s of data, so fixes are still arriving
			// after the dialog steps below have connected the receiver.
			int lPort = Serve(1, aClient => SendFix(aClient, 50));
			using (AppSession lApp = OpenMap())
			{
				MainActivity.Instance.ConfigureIpGpsDevices();
				// The scripted taps add Rx1 with an NMEA port at the local TCP server, then
				// confirm the port dialog, the device dialog and the list.
				lApp.Run("tap agidl_add", "text text_name Rx1", "tap btn_nmea_port", "text text_host 127.0.0.1", "text text_port " + lPort,
					"tap btn_ok", "tap btn_ok", "tap agidl_ok");
				MainActivity.Instance.ConnectAdvancedGpsDevice();
				string lOut = lApp.Run("dump");
				Assert.Contains("Rx1", lOut);
				// Receivers are listed by name: a receiver paired by another test may come first.
				lOut = lApp.Run("item select_dialog_listview " + Row(lOut, "Rx1"), "wait 1000", "tap location_mode_button", "item PopupList 1", "wait 300", "dump");
				// By now the receiver's sentences have been parsed: the GGA latitude 47.4 and the
				// two satellites listed in the GSV sentence.
				Assert.True(MainActivity.Instance.IsAdvancedGpsDeviceConnected());
				SatelliteData.LocationInfo lInfo = MainActivity.Instance.MainView.GetAdvancedGpsLocationInfo();
				Assert.Equal(47.4, lInfo.mLatitude, 6);
				Assert.Equal(2, lInfo.mNumSatsInView);
				Assert.Contains("Using Rx1\\nGPS: 47.40000 N, 8.50000 E", lOut);
				// A GPS-tap point made from the receiver's fix carries the receiver's data.
				Assert.Contains("\"RTK fixed\" \"ADVGPS_FIXTYPE\"", lApp.Run("tap feature_create_button", "item select_dialog_listview 0", "item list 1", "touch 360 640", "wait 400", "dump"));
				lApp.Run("tap fe_button_ok");
				// Disconnect and wait briefly before the session is disposed, so the connection is
				// shut down while the activity still exists.
				MainActivity.Instance.DisconnectAdvancedGpsDevice();
				lApp.Run("wait 100");
			}
		}

		[Fact]
		public void IpReceiverThatClosesItsConnectionIsConnectedAgain()
		{
			int lConnections = 0;
			// Each connection gets one fix before Serve closes the socket, so the count reaches 2
			// only if the app opens a new connection after the first one drops. Interlocked is
			// needed because each connection is handled on its own thread.
			int lPort = Serve(2, aClient => { Interlocked.Increment(ref lConnections); SendFix(aClient, 1); });
			using (AppSession lApp = OpenMap())
			{
				MainActivity.Instance.ConfigureIpGpsDevices();
				lApp.Run("tap agidl_add", "text text_name Rx2", "tap btn_nmea_port", "text text_host 127.0.0.1", "text text_port " + lPort,
					"tap btn_ok", "tap btn_ok", "tap agidl_ok");
				MainActivity.Instance.ConnectAdvancedGpsDevice();
				lApp.Run("item select_dialog_listview " + Row(lApp.Run("dump"), "Rx2"), "wait 3000");
				// Serve accepts only two connections, so the count can't go past 2 however often
				// the app retries within the 3 s wait.
				Assert.Equal(2, lConnections);
				MainActivity.Instance.DisconnectAdvancedGpsDevice();
				lApp.Run("wait 100");
			}
		}

		// The row of the list in aDump whose first text is aName.
		private static int Row(string aDump, string aName)
		{
			// Example: for a dump line row 2: "Rx1", lAt is at the colon, lStart lands just after
			// "row ", and the parsed number is 2.
			int lAt = aDump.IndexOf(": \"" + aName + "\"");
			// IndexOf gives -1 for a missing name, so this assert fails with the name instead of a
			// later parse error.
			Assert.True(lAt > 0, aName + " not listed");
			int lStart = aDump.LastIndexOf("row ", lAt) + 4;
			return int.Parse(aDump.Substring(lStart, lAt - lStart));
		}

		// A server on 127.0.0.1 that accepts aCount connections and hands each to aServe.
		private static int Serve(int aCount, Action<Socket> aServe)
		{
			// Port 0 lets the system pick a free port; LocalEndpoint, read after Start, gives the
			// real one that the caller hands to the app.
			TcpListener lServer = new TcpListener(IPAddress.Loopback, 0);
			lServer.Start();
			new Thread(() =>
			{
				try
				{
					// Once aCount connections are accepted the listener stops, so later connection
					// attempts are not accepted.
					for (int i = 0; i < aCount; i++)
					{
						Socket lClient = lServer.AcceptSocket();
						// A background thread per client keeps a slow handler from holding up the
						// next accept. Handler exceptions are swallowed and the socket is always
						// closed, which the app sees as the receiver ending the connection.
						new Thread(() => { try { aServe(lClient); } catch (Exception) { } finally { lClient.Close(); } }) { IsBackground = true }.Start();
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					lServer.Stop();
				}
			}) { IsBackground = true }.Start();
			return ((IPEndPoint)lServer.LocalEndpoint).Port;
		}

		private static void SendFix(Socket aClient, int aTimes)
		{
			// The whole four-sentence block goes out on each pass, paced by a 50 ms pause.
			byte[] lData = Encoding.ASCII.GetBytes(sFix);
			for (int i = 0; i < aTimes; i++)
			{
				aClient.Send(lData);
				Thread.Sleep(50);
			}
		}

		private static string Received(Socket aClient, int aMs)
		{
			StringBuilder lText = new StringBuilder();
			byte[] lBuf = new byte[4096];
			// The loop ends when the peer closes (Receive returns 0) or when nothing arrives for
			// aMs and the timeout's SocketException is caught, which is the normal finish. Latin1
			// maps each byte to one char, so binary data can be compared byte for byte.
			aClient.ReceiveTimeout = aMs;
			try
			{
				int lLen;
				while ((lLen = aClient.Receive(lBuf)) > 0)
				{
					lText.Append(Encoding.Latin1.GetString(lBuf, 0, lLen));
				}
			}
			catch (SocketException)
			{
			}
			return lText.ToString();
		}

		private static AppSession OpenMap()
		{
			AppSession lApp = new AppSession();
			// MakePoints gets 8.5, 47.4, the same place as the fixes used in these tests.
			lApp.Run("open " + MakePoints(lApp, "gps.gpkg", 8.5, 47.4), "wait 300");
			// The Map and its settings outlive the activity, as in a phone's process: start from the digitizer, no receivers.
			Map.Configuration.SetIpGpsDeviceList(new IpGpsDeviceConfigList());
			Map.Instance.SetAdvancedGpsDataValid(false);
			Map.Instance.SetCurrentGpsLocationInvalid();
			// A closed activity's last posted receiver-state update may have switched the shared GPS device off.
			Map.Instance.SetGpsDeviceEnabled(true);
			// Every test starts with the feature-edit controller active and the buttons refreshed
			// to match the reset state.
			MainActivity.Instance.MainView.FeatureEditController_SetActive();
			MainActivity.Instance.UpdateButtons();
			return lApp;
		}

		[Fact]
		public void GpsTapRecordsPointAndLineVerticesAtTheFix()
		{
			using (AppSession lApp = OpenMap())
			{
				GPSOverlay lGps = Map.Instance.GetGpsOverlay();
				// The counts are taken first because the overlay belongs to the shared Map and may
				// already hold features from other tests; the new features are found at these
				// indexes.
				int lPoints = lGps.GetNumPoints(), lLines = lGps.GetNumLines();
				// Each gps command sets latitude, longitude, elevation and a horizontal accuracy
				// in metres, which the dump shows as 3.00 m.
				lApp.Run("tap feature_create_button", "item select_dialog_listview 0", "item list 1", "gps 47.4 8.5 400 3", "touch 360 640", "wait 400");
				Assert.Contains("\"3.00 m\" \"GPS_HORZ_ACC\"", lApp.Run("dump"));
				lApp.Run("tap fe_button_ok");
				// The two touches are far apart on screen, yet the line's end lies at the second
				// fix, 47.402, so the vertices come from GPS and not from the touch points.
				lApp.Run("tap feature_create_button", "item select_dialog_listview 1", "item list 1",
					"gps 47.401 8.501 401 3", "touch 100 100", "wait 400", "gps 47.402 8.502 402 3", "touch 600 900", "wait 400",
					"tap feature_complete_button", "tap fe_button_ok");
				Assert.Equal(lPoints + 1, lGps.GetNumPoints());
				Assert.Equal(lLines + 1, lGps.GetNumLines());
				Point2Dd lPoint = lGps.GetPoints()[lPoints].GetPositionGlobal();
				// Global positions are in the map projection; converting them back to latitude and
				// longitude lets them be compared with the fix to 6 decimals.
				Assert.True(CoordinateTransforms.GlobalProjection.ProjectPointToLatLon(ref lPoint.X, ref lPoint.Y));
				Assert.Equal(8.5, lPoint.X, 6);
				Assert.Equal(47.4, lPoint.Y, 6);
				PolyPoint lLine = lGps.GetLines()[lLines].GetPointsGlobal();
				Assert.Equal(2, lLine.Count);
				Point2Dd lEnd = lLine[1];
				Assert.True(CoordinateTransforms.GlobalProjection.ProjectPointToLatLon(ref lEnd.X, ref lEnd.Y));
				Assert.Equal(47.402, lEnd.Y, 6);
			}
		}

		[Fact]
		public void GpsFixIsShownAndTheMapFollowsItOnlyWhenCentred()
		{
			using (AppSession lApp = OpenMap())
			{
				// GPS shown, not centred: a fix near the edge is shown there and the map stays.
				Assert.Contains("InfoViewOverlay \"GPS: 47.40000 N, 8.50980 E (±4.0 m)\\nElev: 400.0 m\"",
					lApp.Run("tap location_mode_button", "item PopupList 1", "gps 47.4 8.5098 400 4", "wait 200", "dump"));
				// x 360 is the screen centre. A fix 0.0098 degrees east of the map's centre lands
				// past 660 only if the map has not panned towards it.
				Assert.True(FixX(8.5098) > 660);
				// The map moves on its next render (a 100 ms timer): let the switch's own pan land before the next fix.
				lApp.Run("tap location_mode_button", "item PopupList 4", "wait 200", "gps 47.4 8.5 400 4", "wait 200");
				// In centred mode the fix is drawn at the screen centre, compared to the nearest
				// pixel.
				Assert.Equal(360, FixX(8.5), 0);
				lApp.Run("gps 47.4 8.5098 400 4", "wait 200");
				// A second fix 0.0098 degrees east also ends up at 360, so the map followed it.
				Assert.Equal(360, FixX(8.5098), 0);
			}
		}

		// Where longitude aLon (at 47.4 N) is drawn on the screen.
		private static double FixX(double aLon)
		{
			Point2Dd lFix = new Point2Dd(aLon, 47.4);
			// The point is projected the same way map data is, and OnScreen then turns it into
			// pixels.
			CoordinateTransforms.GlobalProjection.ProjectPointFromLatLon(ref lFix.X, ref lFix.Y);
			return OnScreen(lFix).X;
		}

		[Fact]
		public void AutoRecordingByDistanceAndTimeBlocksOpenAndUnload()
		{
			using (AppSession lApp = OpenMap())
			{
				// Starts an automatically recorded line. The fixes lie 0, 0.00005, 0.0002 and
				// 0.0004 degrees north of 47.4.
				lApp.Run("tap feature_create_button", "item select_dialog_listview 1", "item list 2",
					"gps 47.4 8.5 400 3", "gps 47.40005 8.5 400 3", "gps 47.4002 8.5 400 3", "gps 47.4004 8.5 400 3");
				Assert.True(MainActivity.Instance.IsGpsTrackRecordingActive());
				// While recording, main-menu row 0 answers with this alert instead of loading, and
				// row 6 answers with a similar one.
				Assert.Contains("Cannot load a map while recording a GPS track.", lApp.Run("tap MainMenu", "item MainMenuListView 0", "dump"));
				Assert.Contains("window closed: AlertDialog", lApp.Run("tap button1"));
				Assert.Contains("while recording", lApp.Run("tap MainMenu", "item MainMenuListView 6", "dump"));
				lApp.Run("tap button1", "tap feature_complete_button", "tap fe_button_ok");
				Assert.False(MainActivity.Instance.IsGpsTrackRecordingActive());
				// 10 m apart: the fix 5.6 m on is skipped.
				LineList lLinesNow = Map.Instance.GetGpsOverlay().GetLines();
				// One degree of latitude is about 111 km, so the fix at 0.0002 (about 22 m) and
				// the one at 0.0004 (about 44 m) are kept along with the first, giving 3 vertices.
				Assert.Equal(3, lLinesNow[lLinesNow.Count - 1].GetPointsGlobal().Count);

				uint lSaved = Map.Configuration.GpsAutoTimeSec;
				// Configuration outlives the session, so the time setting is saved here and
				// restored after the run.
				Map.Configuration.GpsAutoTimeSec = 1;
				// At 1 s spacing, the first fix is kept, the next two within the same second are
				// dropped, and each fix after an 1100 ms wait is kept: 3 vertices for the area.
				lApp.Run("tap feature_create_button", "item select_dialog_listview 2", "item list 3",
					"gps 47.4 8.5 400 3", "gps 47.4001 8.5 400 3", "gps 47.4002 8.5001 400 3", "wait 1100", "gps 47.4003 8.5 400 3", "wait 1100", "gps 47.4 8.5003 400 3",
					"tap feature_complete_button", "tap fe_button_ok");
				Map.Configuration.GpsAutoTimeSec = lSaved;
				AreaList lAreas = Map.Instance.GetGpsOverlay().GetAreas();
				Assert.Equal(3, lAreas[lAreas.Count - 1].GetPointsGlobal().Count);
			}
		}

		[Fact]
		public void GpsAverageIsGatedAndWeightsFixesByAccuracy()
		{
			using (AppSession lApp = OpenMap())
			{
				// Toolbox row 6 is refused without a licence, and the controller stays inactive.
				Assert.Contains("GPS averaging requires the Pro Module.", lApp.Run("tap toolbox_button", "item ToolboxMenu_List 6", "dump"));
				lApp.Run("tap button1");
				Assert.False(MainActivity.Instance.MainView.GpsAverageController_IsActive());

				// Behind the gate: what the menu calls with a licence.
				MainView lView = MainActivity.Instance.MainView;
				lView.GpsAverageController_SetActive();
				uint lSaved = Map.Configuration.GpsAveMinHorzAccMeter;
				// Fixes less accurate than 5 m are counted but left out of the average.
				Map.Configuration.GpsAveMinHorzAccMeter = 5;
				lApp.Run("tap feature_complete_button");
				// 1 m and 2 m fixes weigh 4:1; the 8 m fix is dropped.
				lApp.Run("tap location_mode_button", "item PopupList 1", "gps 47.4 8.5 400 1", "gps 47.4005 8.5 400 2", "gps 47.5 8.6 400 8", "wait 100");
				GpsAverageController.Statistics lStats = lView.GpsAverageController_GetStatistics();
				Map.Configuration.GpsAveMinHorzAccMeter = lSaved;
				Assert.Equal(3, lStats.mNumPoints);
				Assert.Equal(2, lStats.mNumPointsUsed);
				// Weights are 1/accuracy squared, 1 and 1/4, so the latitude is (4 × 47.4 +
				// 47.4005) / 5 = 47.4001.
				Assert.Equal(47.4001, lStats.mAveLocation.mLatitude, 6);
				// The combined accuracy is 1 / sqrt(1 + 1/4) = sqrt(0.8), about 0.894 m, which the
				// point below shows as 0.89 m.
				Assert.Equal(Math.Sqrt(1 / 1.25), lStats.mAveLocation.mHorzAccuracy, 4);
				Assert.Contains("Ave GPS: 47.40010 N", lApp.Run("dump"));
				string lOut = lApp.Run("tap feature_complete_button", "dump");
				// Completing creates a point that carries the averaging results: all 3 fixes seen
				// and the combined accuracy.
				Assert.Contains("\"3\" \"AVEGPS_NUM_POINTS\"", lOut);
				Assert.Contains("\"0.89 m\" \"AVEGPS_HORZ_ACC\"", lOut);
				lApp.Run("tap fe_button_ok", "tap location_mode_button", "item PopupList 0");
			}
		}

		[Fact]
		public void AdvancedGpsIsGatedAndTheIpDeviceDialogsCheckTheirInput()
		{
			using (AppSession lApp = OpenMap())
			{
				Assert.Contains("Advanced GPS requires the Pro Module.", lApp.Run("tap MainMenu", "item MainMenuListView 7", "dump"));
				lApp.Run("tap button1");

				MainActivity.Instance.ConfigureIpGpsDevices();
				lApp.Run("tap agidl_add");
				// An empty name is rejected first, then a missing NMEA port. Each alert is closed
				// with button1 before the next try.
				Assert.Contains("Each device must have a unique name.", lApp.Run("tap btn_ok", "dump"));
				Assert.Contains("The NMEA port must be configured.", lApp.Run("tap button1", "text text_name Rx1", "tap btn_ok", "dump"));
				lApp.Run("tap button1", "tap btn_nmea_port", "text text_host");
				// The dumps from each rejected OK are gathered into lOut and checked together
				// below.
				string lOut = lApp.Run("tap btn_ok", "dump");
				lOut += lApp.Run("tap button1", "text text_host bad host!", "tap btn_ok", "dump");
				// Protocol row 2 keeps the host field, and the text 127.0.0.x is rejected for it.
				// Protocol row 1, stored as UDP according to the last assert, disables the host
				// field, leaving only the port: 70000 is above the largest port number, 65535.
				lOut += lApp.Run("tap button1", "tap btn_protocol", "item DialogList 2", "tap DialogOK", "text text_host 127.0.0.x", "tap btn_ok", "dump");
				lOut += lApp.Run("tap button1", "tap btn_protocol", "item DialogList 1", "tap DialogOK", "text text_port 70000", "tap btn_ok", "dump");
				Assert.Contains("\"A host is required.\"", lOut);
				Assert.Contains("\"Invalid host.\"", lOut);
				Assert.Contains("\"Invalid IP address.\"", lOut);
				Assert.Contains("EditText #text_host \"Not required\" disabled", lOut);
				Assert.Contains("\"Invalid port number.\"", lOut);
				// 10110 is accepted, and the three OKs close the port, device and list dialogs,
				// saving the list to the configuration.
				lApp.Run("tap button1", "text text_port 10110", "tap btn_ok", "tap btn_ok", "tap agidl_ok");
				Assert.Equal("Rx1", Map.Configuration.GetIpGpsDeviceList()[0].mName);
				Assert.Equal(IpGpsDeviceConfig.Protocol.UDP, Map.Configuration.GetIpGpsDeviceList()[0].mNmeaPort.mProtocol);
			}
		}

		[Fact]
		public void InternalReceiverNmeaFillsTheViewsAndTheLogIsSavedToTheMapFolder()
		{
			using (AppSession lApp = OpenMap())
			{
				Assert.True(MainActivity.Instance.IsAdvancedGpsInternalDeviceCompatible());
				MainActivity.Instance.ConnectAdvancedGpsDevice();
				lApp.Run("item select_dialog_listview " + Row(lApp.Run("dump"), "Internal GPS"), "wait 200");
				Assert.True(MainActivity.Instance.IsAdvancedGpsInternalDeviceConnected());
				MainActivity.Instance.ShowAdvancedGpsInfoView(AdvancedGpsInfoView.Tab.NMEA);
				// Recording starts before any sentence is fed, so all of them go into the log
				// saved at the end.
				lApp.Run("tap button_record");
				foreach (string lLine in sFix.Split("\r\n", StringSplitOptions.RemoveEmptyEntries))
				{
					lApp.Run("nmea " + lLine);
				}
				// A GGA sentence with too few fields is fed after the good ones; the assertions
				// below still expect the good sentences' data.
				lApp.Run("nmea $GPGGA,1,2,3*00", "wait 300");
				string lOut = lApp.Run("dump");
				Assert.Contains("$GPGSV,1,1,02,05,60,090,45,07,30,180,38", lOut);
				// The Location tab shows this, refreshed every 5 s.
				Assert.Equal("RTK fixed", MainActivity.Instance.MainView.GetAdvancedGpsLocationInfo().GetFixType());
				lOut = lApp.Run("tap agil_done", "dump");
				lApp.Run("item select_dialog_listview " + Row(lOut, "Save to map folder"), "wait 100");
				// Exactly one log zip must exist in the map folder, holding one entry named after
				// the zip with a .txt extension.
				string[] lLogs = Directory.GetFiles(FileSysUtils.GetMapDirectory(), "GmmNmeaLog_*.zip");
				using (ZipArchive lZip = ZipFile.OpenRead(Assert.Single(lLogs)))
				{
					ZipArchiveEntry lLog = Assert.Single(lZip.Entries);
					Assert.Equal(Path.GetFileNameWithoutExtension(lLogs[0]) + ".txt", lLog.Name);
					Assert.Contains("$GPGSV,1,1,02,05,60,090,45,07,30,180,38", new StreamReader(lLog.Open()).ReadToEnd());
				}
				MainActivity.Instance.DisconnectAdvancedGpsDevice();
				lApp.Run("wait 100");
				Assert.False(MainActivity.Instance.IsAdvancedGpsDeviceConnected());
			}
		}

		[Fact]
		public void BluetoothReceiverStreamsItsNmeaFile()
		{
			using (AppSession lApp = OpenMap())
			{
				string lFile = Path.Combine(lApp.DataDir, "bt.nmea");
				File.WriteAllText(lFile, Nmea("GPGGA,120000.00,4724.6000,N,00830.0000,E,1,06,1.1,410.0,M,48.0,M,,") + "\r\n");
				// The data folder's hash in the name keeps this session's device apart from
				// devices paired by other sessions. The device is backed by lFile.
				Android.Bluetooth.BluetoothAdapter.HostAddPairedDevice("BtRx " + lApp.DataDir.GetHashCode(), lFile, 10);
				MainActivity.Instance.ConnectAdvancedGpsDevice();
				lApp.Run("item select_dialog_listview " + Row(lApp.Run("dump"), "BtRx " + lApp.DataDir.GetHashCode()), "wait 800");
				Assert.True(MainActivity.Instance.IsAdvancedGpsDeviceConnected());
				// 4724.6000 is 47 + 24.6/60 = 47.41 degrees. The same value must reach both the
				// advanced-GPS info and the app's current fix.
				Assert.Equal(47.41, MainActivity.Instance.MainView.GetAdvancedGpsLocationInfo().mLatitude, 6);
				Assert.Equal(47.41, GpsFix().mLatitude, 6);
				MainActivity.Instance.DisconnectAdvancedGpsDevice();
				lApp.Run("wait 100");
			}
		}

		[Fact]
		public void NtripMountPointIsPickedAndItsCorrectionsReachTheReceiver()
		{
			// One usable STR record (MP1) and one with too few fields; the picker must still list
			// MP1.
			const string lTable = "SOURCETABLE 200 OK\r\nSTR;MP1;Zurich;RTCM 3.2;1004(1);2;GPS;NET;CHE;47.40;8.50;1;1;sNTRIP;none;N;N;9600;misc\r\n"
				+ "STR;bad\r\nENDSOURCETABLE\r\n";
			string lRequests = "";
			// 1: the source table; 2: the stream, which asks for the receiver's GGA.
			int lCaster = Serve(2, aClient =>
			{
				string lRequest = Received(aClient, 300);
				// lTable also serves as the lock, because the two caster connections run on
				// separate threads and both append to lRequests.
				lock (lTable) { lRequests += lRequest; }
				// A request for the root gets the source table; any other path is treated as a
				// request for the mount point's stream.
				if (lRequest.StartsWith("GET / "))
				{
					aClient.Send(Encoding.ASCII.GetBytes(lTable));
					Thread.Sleep(300);
					return;
				}
				// After the stream header, one 9-byte frame is sent. Everything the app then
				// writes within 2.5 s is kept, and that is where the GGA sentences are expected.
				aClient.Send(Encoding.ASCII.GetBytes("ICY 200 OK\r\n\r\n"));
				Thread.Sleep(100);
				aClient.Send(new byte[] { 0xD3, 0, 3, 1, 2, 3, 9, 9, 9 });
				string lMore = Received(aClient, 2500);
				lock (lTable) { lRequests += lMore; }
			});
			string lRtcm = "";
			// The receiver streams for about 3 s (60 × 50 ms), long enough for the app to start
			// NTRIP and send positions.
			int lNmea = Serve(1, aClient => SendFix(aClient, 60));
			// Whatever the app forwards to the receiver's RTCM port is captured for the last
			// assert.
			int lRtcmPort = Serve(1, aClient => { lRtcm = Received(aClient, 3000); });
			Configuration.RtkConfig lSaved = Map.Configuration.GetRtkConfig();
			using (AppSession lApp = OpenMap())
			{
				MainActivity.Instance.ConfigureRTK();
				lApp.Run("tap advanced_gps_rtk_configuration_enabled", "text advanced_gps_rtk_configuration_host 127.0.0.1",
					"text advanced_gps_rtk_configuration_port " + lCaster);
				// Opening the mount-point picker fetches the source table, which is the caster's
				// first connection.
				Assert.Contains("MP1", lApp.Run("tap advanced_gps_rtk_configuration_sel_mount_point", "wait 100", "dump"));
				lApp.Run("item list_ntrip_sources 0", "tap button_ntrip_sel_ok", "tap root_layout_button_bar_ok");
				Configuration.RtkConfig lRtk = Map.Configuration.GetRtkConfig();
				Assert.True(lRtk.mEnabled);
				Assert.Contains("MP1", lRtk.mSourceInfo);

				MainActivity.Instance.ConfigureIpGpsDevices();
				lApp.Run("tap agidl_add", "text text_name RtkRx", "tap btn_nmea_port", "text text_host 127.0.0.1", "text text_port " + lNmea, "tap btn_ok",
					"tap btn_rtcm_port", "text text_host 127.0.0.1", "text text_port " + lRtcmPort, "tap btn_ok", "tap btn_ok", "tap agidl_ok");
				MainActivity.Instance.ConnectAdvancedGpsDevice();
				// Picking RtkRx connects both of its ports; the 2.5 s wait lets the NTRIP stream
				// connect and deliver its frame.
				lApp.Run("item select_dialog_listview " + Row(lApp.Run("dump"), "RtkRx"), "wait 2500");
				Assert.True(MainActivity.Instance.MainView.IsNtripClientRunning());
				Assert.Equal(1, MainActivity.Instance.MainView.GetNtripNumRxRtcm());
				MainActivity.Instance.DisconnectAdvancedGpsDevice();
				lApp.Run("wait 100");
			}
			Map.Configuration.SetRtkConfig(lSaved);
			// Gives the caster handler time to append what it read before lRequests is checked.
			Thread.Sleep(300);
			Assert.Contains("GET /MP1 HTTP/1.1", lRequests);
			// the stream is asked for once; later positions go into it as GGA sentences alone
			Assert.Equal(lRequests.IndexOf("GET /MP1 "), lRequests.LastIndexOf("GET /MP1 "));
			Assert.Contains("$GPGGA,120000.00,4724.0000,N", lRequests);
			// Latin1 kept each byte as one char, so these four chars are the first four bytes of
			// the caster's frame, which reached the receiver unchanged.
			Assert.StartsWith("\u00d3\0\u0003\u0001", lRtcm);
		}
	}
}

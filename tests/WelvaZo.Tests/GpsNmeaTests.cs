/*
 * Feeds NMEA text through MainActivity.ProcessAdvancedGpsMessage, then reads the location and
 * satellite info back from the main view, and the map's position through GpsFix. Feed cuts text at
 * fixed sizes, so the parser must join partial sentences across calls. State builds up within a
 * session, so each later feed changes only what its sentences carry. The source table part needs
 * no session: it loads text into NtripSourceTable and round-trips one stream as text.
 */
using System;
using WelvaZo.Core;
using WelvaZo.Droid;
using Xunit;
using static WelvaZo.Tests.TestMaps;

namespace WelvaZo.Tests
{
	// The parsing rules the advanced GPS jobs rest on: NMEA sentences as a receiver device hands them to the
	// app, and the NTRIP caster's source table.
	public class GpsNmeaTests
	{
		// Hands aText to the app as a device does, in chunks of aChunk characters that split sentences anywhere.
		private static void Feed(string aText, int aChunk = 1000)
		{
			for (int i = 0; i < aText.Length; i += aChunk)
			{
				// With 20 characters and aChunk 7, the pieces start at 0, 7 and 14. The last is
				// only 6 long because Math.Min caps it at what remains.
				MainActivity.Instance.ProcessAdvancedGpsMessage(aText.Substring(i, Math.Min(aChunk, aText.Length - i)));
			}
		}

		[Fact]
		public void SentencesFillLocationSatellitesAndTheFixWithThePoleHeightTakenOff()
		{
			using (AppSession lApp = new AppSession())
			{
				Map.Configuration.GpsPoleHeightMeter = 1.5f;
				string lGga = Nmea("GPGGA,101530.25,1230.0000,S,04515.0000,W,5,12,0.8,101.5,M,-20.5,M,2.5,0042");
				// Chunks of 7 cut most sentences mid-field. The empty line after GGA adds no
				// sentence, so six are counted.
				Feed(lGga + "\r\n\r\n"
					+ Nmea("GNGSA,A,3,05,07,09,,,,,,,,,,1.6,0.9,1.3") + "\r\n"
					+ Nmea("GPGST,101530.25,1.1,0.6,0.4,30.0,0.3,0.4,1.2") + "\r\n"
					// Satellite 9 has no SNR; the second GLONASS group is cut short.
					+ Nmea("GPGSV,1,1,03,05,60,090,45,07,30,180,38,09,10,270,") + "\r\n"
					+ Nmea("GLGSV,1,1,02,65,45,100,40,66,20") + "\r\n"
					+ Nmea("GPRMC,101530.25,A,1230.0000,S,04515.0000,W,10.0,84.6,150324,3.5,W,R") + "\r\n", 7);
				SatelliteData.LocationInfo lInfo = MainActivity.Instance.MainView.GetAdvancedGpsLocationInfo();
				// 1230.0000 S is 12° 30', giving −12.5, and 04515.0000 W is 45° 15', giving
				// −45.25.
				Assert.Equal(-12.5, lInfo.mLatitude, 9);
				Assert.Equal(-45.25, lInfo.mLongitude, 9);
				Assert.Equal("RTK float", lInfo.GetFixType());
				// GGA's 101.5 m altitude less the 1.5 m pole height gives 100.
				Assert.Equal(100.0f, lInfo.mAltitude, 4);
				Assert.Equal(-20.5f, lInfo.mGeoid, 4);
				Assert.Equal(2.5f, lInfo.mDiffAge, 4);
				// The DOP values come from GSA, which arrives later, so HDOP reads 0.9 rather than
				// GGA's 0.8.
				Assert.Equal("0.9 (Excellent)", lInfo.GetHDOP());
				Assert.Equal(1.6f, lInfo.mPDOP, 4);
				Assert.Equal(1.3f, lInfo.mVDOP, 4);
				// HRMS comes from GST's latitude and longitude errors: √(0.3² + 0.4²) = 0.5. The
				// 3D value adds its altitude error: √(0.5² + 1.2²) = 1.3.
				Assert.Equal(0.5f, lInfo.mHRMS, 4);
				Assert.Equal(1.3f, lInfo.mAccuracy3D, 4);
				// Four satellites are in view. Three are GPS, including satellite 9 with no SNR,
				// and one is GLONASS, because the cut-off group for 66 is dropped.
				Assert.Equal(4, lInfo.mNumSatsInView);
				Assert.Equal(3, lInfo.mNumSatsFixed);
				// RMC's 10.0 knots × 1.852 gives 18.52 km/h, and its course of 84.6 shows rounded
				// as 85°.
				Assert.Equal(18.52f, lInfo.mSpeed, 3);
				Assert.Equal("85" + StringUtils.DegreeSymbol, lInfo.GetCourseOverGround());
				Assert.Equal(6, lInfo.mNumRxNmea);
				SatelliteData.SatelliteInfo lSats = MainActivity.Instance.MainView.GetAdvancedGpsSatelliteInfo();
				Assert.Equal(3, lSats.GetSatelliteSystem(SatelliteData.SatelliteSystemID.GPS).mSatelliteMap.Count);
				Assert.Equal(45, lSats.GetSatelliteSystem(SatelliteData.SatelliteSystemID.GLONASS).mSatelliteMap[65].mElevation);

				// The map's fix: GST's accuracy, the ground's elevation, GGA's time of day.
				GpsLocation lFix = GpsFix();
				Assert.Equal(-12.5, lFix.mLatitude, 9);
				Assert.Equal(-45.25, lFix.mLongitude, 9);
				Assert.Equal(0.5f, lFix.mHorzAccuracy, 4);
				Assert.Equal(100.0f, lFix.mElevation, 4);
				Assert.Equal(1.2f, lFix.mVertAccuracy, 4);
				// GGA's 101530.25 becomes the time of day 10:15:30.250.
				Assert.Equal(new TimeSpan(0, 10, 15, 30, 250), lFix.mTimestamp.TimeOfDay);

				// VTG gives km/h and the true course.
				Feed(Nmea("GPVTG,200.0,T,197.0,M,19.4,N,36.0,K,A") + "\r\n");
				lInfo = MainActivity.Instance.MainView.GetAdvancedGpsLocationInfo();
				Assert.Equal("36.00 km/h", lInfo.GetSpeed());
				// VTG's km/h field and true course are used, not its 19.4 knots or the magnetic
				// 197.
				Assert.Equal(200.0f, lInfo.mCourseOverGround, 4);
			}
		}

		[Fact]
		public void BadChecksumsAndMalformedSentencesChangeNothing()
		{
			using (AppSession lApp = new AppSession())
			{
				Feed(Nmea("GPGGA,120000.00,4724.0000,N,00830.0000,E,1,08,0.9,400.0,M,48.0,M,,") + "\r\n");
				string lOther = Nmea("GPGGA,120001.00,1000.0000,N,00830.0000,E,1,08,0.9,400.0,M,48.0,M,,");
				string lBody = lOther.Substring(0, lOther.Length - 3);
				// Flips the lowest bit of the two-hex-digit checksum, so the sentence differs from
				// a valid one only in its sum.
				string lBadSum = lBody + "*" + (Convert.ToByte(lOther.Substring(lOther.Length - 2), 16) ^ 1).ToString("X2");
				// Each line is broken one way: wrong sum, no sum, one-digit sum, non-hex sum,
				// trailing character, no "$", cut at 30 characters, too few fields, unknown
				// talker, and unknown type.
				Feed(lBadSum + "\r\n"
					+ lBody + "\r\n"
					+ lBody + "*4\r\n"
					+ lBody + "*ZZ\r\n"
					+ lOther + "X\r\n"
					+ lOther.Substring(1) + "\r\n"
					+ lOther.Substring(0, 30) + "\r\n"
					+ Nmea("GPGGA,120001.00,1000.0000,N,00830.0000,E,1") + "\r\n"
					+ Nmea("XXGGA,120001.00,1000.0000,N,00830.0000,E,1,08,0.9,400.0,M,48.0,M,,") + "\r\n"
					+ Nmea("GPXYZ,1,2,3") + "\r\n");
				SatelliteData.LocationInfo lInfo = MainActivity.Instance.MainView.GetAdvancedGpsLocationInfo();
				// The first feed's 4724.0000 N, which is 47.4, must survive every bad line. The
				// received count is 1 + 9 = 10.
				Assert.Equal(47.4, lInfo.mLatitude, 9);
				Assert.Equal(47.4, GpsFix().mLatitude, 9);
				// All but the one without "$" were received.
				Assert.Equal(10, lInfo.mNumRxNmea);

				// A receiver without a fix sends empty fields: shown as unknown, the map keeps its last fix.
				Feed(Nmea("GPGGA,,,,,,0,00,,,M,,M,,") + "\r\n" + Nmea("GPGST,,,,,,,,") + "\r\n" + Nmea("GPRMC,,V,,,,,,,,,,N") + "\r\n");
				lInfo = MainActivity.Instance.MainView.GetAdvancedGpsLocationInfo();
				Assert.Equal("", lInfo.GetLatitude());
				Assert.Equal("", lInfo.GetAltitude());
				Assert.Equal("Invalid", lInfo.GetFixType());
				Assert.Equal("", lInfo.GetHRMS());
				Assert.Equal("", lInfo.GetSpeed());
				Assert.Equal("", lInfo.GetCourseOverGround());
				// Empty fields never replace the map's last position.
				Assert.Equal(47.4, GpsFix().mLatitude, 9);
			}
		}

		[Fact]
		public void SourceTableKeepsWellFormedStreamsCastersAndNetworks()
		{
			NtripSourceTable lTable = new NtripSourceTable();
			// Only complete STR, CAS and NET records are kept, so MP2, "CAS;bad" and the NETX line
			// are dropped. The STR after ENDSOURCETABLE is still read, which leaves MP1 and MP0.
			lTable.Load("SOURCETABLE 200 OK\r\nServer: Test\r\n\r\n"
				+ "STR;MP1;Zurich;RTCM 3.2;1004(1);2;GPS+GLO;NET;CHE;47.40;8.50;1;1;sNTRIP;none;B;Y;9600;misc\r\n"
				+ "STR;MP2;Short;RTCM 3.2\r\n"
				+ "CAS;caster.test;2101;Ident;Operator;0;CHE;47.00;8.00;http://caster.test\r\n"
				+ "CAS;bad\r\n"
				+ "NET;Net1;Operator;D;N;http://n;http://s;http://r;none\r\n"
				+ "NETX;Net2;Operator;D;N;http://n;http://s;http://r;none\r\n"
				+ "ENDSOURCETABLE\r\n"
				+ "STR;MP0;Bern;RTCM 2.3;1(1);1;GPS;Net;CHE;46.90;7.40;0;0;gen;none;N;N;4800;last");
			Assert.Equal(2, lTable.mDataStreamList.Count);
			Assert.Single(lTable.mCasterList);
			Assert.Single(lTable.mNetworkList);
			NtripSourceTable.DataStream lStream = lTable.mDataStreamList[0];
			Assert.Equal("MP1", lStream.mMountPoint);
			// MP1's carrier 2, NMEA 1, solution 1, authentication B, fee Y and bit rate 9600 map
			// to these values, and MP0's solution 0 maps to a single base.
			Assert.Equal(NtripSourceTable.Carrier.Dual, lStream.mCarrier);
			Assert.True(lStream.mNMEA);
			Assert.Equal(NtripSourceTable.Solution.Network, lStream.mSolution);
			Assert.Equal(NtripSourceTable.Authentication.Basic, lStream.mAuthentication);
			Assert.True(lStream.mFee);
			Assert.Equal(9600, lStream.mBitRate);
			Assert.Equal("last", lTable.mDataStreamList[1].mMiscellaneous);
			Assert.Equal(NtripSourceTable.Solution.SingleBase, lTable.mDataStreamList[1].mSolution);
			Assert.Equal(2101, lTable.mCasterList[0].mPort);
			Assert.Equal(NtripSourceTable.Authentication.Digest, lTable.mNetworkList[0].mAuthentication);

			// The RTK settings keep the picked stream as text; the NTRIP client reads it back.
			NtripSourceTable.DataStream lBack = new NtripSourceTable.DataStream();
			// The text form must round-trip exactly and restore numeric fields such as the 47.40
			// latitude.
			Assert.True(lBack.LoadFromString(lStream.SaveToString()));
			Assert.Equal(lStream.SaveToString(), lBack.SaveToString());
			Assert.Equal(47.4, lBack.mLatitude, 9);

			// A caster's refusal is no table.
			lTable.Clear();
			lTable.Load("HTTP/1.1 401 Unauthorized\r\n\r\nSTR;MP1;Zurich;RTCM 3.2;1004(1);2;GPS;NET;CHE;47.40;8.50;1;1;sNTRIP;none;B;Y;9600;misc\r\n");
			Assert.Empty(lTable.mDataStreamList);
		}
	}
}

/*
 * Parses the text of an NTRIP caster's source table into three lists: STR data streams, CAS
 * casters and NET networks. Load checks the reply header, splits the rest into lines at '\n' and
 * passes each line with a matching prefix to a new record's LoadFromString, keeping the record
 * only if parsing succeeds. Other lines, such as HTTP headers and the end marker, are skipped.
 * Each record class reads and writes one semicolon-separated line in a fixed field order and
 * builds display text from its fields. NtripClient fills a table with Load and rebuilds a single
 * stream from a saved line.
 */
using System;
using System.Globalization;

namespace WelvaZo.Core
{
    
    public class NtripSourceTable
    {
        /// <summary>
        /// Shared contract for all record types: LoadFromString fills the object from one
        /// source-table line and returns false instead of throwing; SaveToString writes a line in
        /// the same field order; and the three description methods produce text for display.
        /// </summary>
        public abstract class Source
        {
            public abstract bool LoadFromString(string aLine);
            public abstract string SaveToString();

            public abstract string GetShortDescription();
            public abstract string GetDescriptionDetails();
            public abstract string GetFullDescription();
        }

        /// <summary>
        /// One STR line, describing a mount point that a client can request.
        /// </summary>
        public class DataStream : Source
        {
            /// <summary>
            /// The name sent after "GET /" when NtripClient requests the stream.
            /// </summary>
            public string mMountPoint;
            public string mIdentifier;
            public string mFormat;
            public string mFormatDetails;
            public Carrier mCarrier;
            public string mNavSystem;
            public string mNetwork;
            public string mCountry;
            public double mLatitude;
            public double mLongitude;
            /// <summary>
            /// True when the caster expects the client to send its position as GGA sentences;
            /// NtripClient starts its position thread based on this flag.
            /// </summary>
            public bool mNMEA;
            public Solution mSolution;
            public string mGenerator;
            public string mCompression;
            /// <summary>
            /// Decides whether NtripClient sends the configured user name and password.
            /// </summary>
            public Authentication mAuthentication;
            public bool mFee;
            public int mBitRate;
            public string mMiscellaneous;

            /// <summary>
            /// Enum fields start as Undefined, which no parsed line ever produces, because an
            /// unrecognized code becomes Other instead.
            /// </summary>
            public DataStream()
            {
                mMountPoint = "";
                mIdentifier = "";
                mFormat = "";
                mFormatDetails = "";
                mCarrier = Carrier.Undefined;
                mNavSystem = "";
                mNetwork = "";
                mCountry = "";
                mLatitude = 0;
                mLongitude = 0;
                mNMEA = false;
                mSolution = Solution.Undefined;
                mGenerator = "";
                mCompression = "";
                mAuthentication = Authentication.Undefined;
                mFee = false;
                mBitRate = 0;
                mMiscellaneous = "";
            }

            /// <summary>
            /// Reads the fields in a fixed order: mount point, identifier, format, format details,
            /// carrier, navigation system, network, country, latitude, longitude, NMEA, solution,
            /// generator, compression, authentication, fee, bit rate and miscellaneous. Trimming
            /// removes the trailing '\r' that Load leaves on each line.
            /// </summary>
            public override bool LoadFromString(string aLine)
            {
                try
                {
                    string[] lineParts = aLine.Trim().Split(';');

                    // A line with fewer than 19 fields is rejected, and any extra fields are
                    // ignored. Both checks run before any field is written, so a rejected line
                    // leaves the object as it was.
                    if (lineParts.Length < 19)
                    {
                        throw new Exception("Missing expected data fields");
                    }

                    if (lineParts[0] != "STR")
                    {
                        exc.Assert(false);
                        throw new Exception("Incorrect type");
                    }

                    mMountPoint = lineParts[1];
                    mIdentifier = lineParts[2];
                    mFormat = lineParts[3];
                    mFormatDetails = lineParts[4];

                    // Codes 0, 1 and 2 map to None, Single and Dual; any other text, including an
                    // empty field, gives Other.
                    if (lineParts[5] == "0")
                    {
                        mCarrier = Carrier.None;
                    }
                    else if (lineParts[5] == "1")
                    {
                        mCarrier = Carrier.Single;
                    }
                    else if (lineParts[5] == "2")
                    {
                        mCarrier = Carrier.Dual;
                    }
                    else
                    {
                        mCarrier = Carrier.Other;
                    }

                    mNavSystem = lineParts[6];
                    mNetwork = lineParts[7];
                    mCountry = lineParts[8];
                    // Parsed with the invariant culture, so "48.12" reads the same under any
                    // locale; if TryParse fails, the field is set to 0.
                    double.TryParse(lineParts[9], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out mLatitude);
                    double.TryParse(lineParts[10], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out mLongitude);

                    // Only "1" sets the flag; any other value leaves it unchanged.
                    if (lineParts[11] == "1")
                    {
                        mNMEA = true;
                    }

                    // "0" means a single base, "1" a network, and anything else gives Other.
                    if (lineParts[12] == "0")
                    {
                        mSolution = Solution.SingleBase;
                    }
                    else if (lineParts[12] == "1")
                    {
                        mSolution = Solution.Network;
                    }
                    else
                    {
                        mSolution = Solution.Other;
                    }

                    mGenerator = lineParts[13];
                    mCompression = lineParts[14];

                    // The N, B and D codes are case-sensitive, so "b" or an empty field gives
                    // Other.
                    if (lineParts[15] == "N")
                    {
                        mAuthentication = Authentication.None;
                    }
                    else if (lineParts[15] == "B")
                    {
                        mAuthentication = Authentication.Basic;
                    }
                    else if (lineParts[15] == "D")
                    {
                        mAuthentication = Authentication.Digest;
                    }
                    else
                    {
                        mAuthentication = Authentication.Other;
                    }

                    if (lineParts[16] == "Y")
                    {
                        mFee = true;
                    }

                    // A bit rate that is not an integer leaves the field at 0.
                    int.TryParse(lineParts[17], out mBitRate);
                    mMiscellaneous = lineParts[18];
                    return true;
                }
                catch
                {
                    // A null line throws on Trim and ends up here, so the method returns false.
                    Console.WriteLine("Error parsing NTRIP Source Table Data Stream source");
                }
                return false;
            }

            /// <summary>
            /// Writes the fields back in the order LoadFromString reads them: 19 fields with no
            /// trailing semicolon. Carrier, solution and authentication values without a code
            /// (Other or Undefined) are written as empty fields, which read back as Other.
            /// </summary>
            public override string SaveToString()
            {
                string output = "";

                output += "STR;";
                output += mMountPoint + ";";
                output += mIdentifier + ";";
                output += mFormat + ";";
                output += mFormatDetails + ";";
                switch (mCarrier)
                {
                    case Carrier.None:
                        output += "0;";
                        break;
                    case Carrier.Single:
                        output += "1;";
                        break;
                    case Carrier.Dual:
                        output += "2;";
                        break;
                    default:
                        output += ";";
                        break;
                }
                output += mNavSystem + ";";
                output += mNetwork + ";";
                output += mCountry + ";";
                // The "0.##" format keeps at most two decimals and uses a dot, so 48.12345 is
                // saved as "48.12" and 11 as "11"; a save and reload loses the dropped digits.
                output += string.Format(CultureInfo.InvariantCulture, "{0:0.##};", mLatitude);
                output += string.Format(CultureInfo.InvariantCulture, "{0:0.##};", mLongitude);
                if (mNMEA)
                {
                    output += "1;";
                }
                else
                {
                    output += "0;";
                }

                switch (mSolution)
                {
                    case Solution.SingleBase:
                        output += "0;";
                        break;
                    case Solution.Network:
                        output += "1;";
                        break;
                    default:
                        output += ";";
                        break;
                }

                output += mGenerator + ";";
                output += mCompression + ";";

                switch (mAuthentication)
                {
                    case Authentication.None:
                        output += "N;";
                        break;
                    case Authentication.Basic:
                        output += "B;";
                        break;
                    case Authentication.Digest:
                        output += "D;";
                        break;
                    default:
                        output += ";";
                        break;
                }

                if (mFee)
                {
                    output += "Y;";
                }
                else
                {
                    output += "N;";
                }

                output += string.Format("{0};", mBitRate);
                output += mMiscellaneous;

                return output;
            }

            /// <summary>
            /// Short label for lists, for example "ABC (Data Stream)" for mount point ABC.
            /// </summary>
            public override string GetShortDescription()
            {
                return string.Format("{0} (Data Stream)", mMountPoint);
            }

            public override string GetDescriptionDetails()
            {
                return string.Format("Identifier: {0}, Format: {1}, Fee: {2}", mIdentifier, mFormat,
                    mFee ? "Yes" : "No");
            }

            /// <summary>
            /// Multi-line display text, one "label: value" per line, with no trailing newline.
            /// Latitude and longitude use the current culture, show at most two decimals and keep
            /// their sign under the fixed N and E labels, so -33.87 appears as "-33.87", then the
            /// degree symbol, then "N".
            /// </summary>
            public override string GetFullDescription()
            {
                string desc = "";

                desc += "Mount Point: " + mMountPoint + "\n";
                desc += "Identifier: " + mIdentifier + "\n";
                desc += "Format: " + mFormat + "\n";
                desc += "Format Details: " + mFormatDetails + "\n";

                switch (mCarrier)
                {
                    case Carrier.None:
                        desc += "Carrier: None\n";
                        break;
                    case Carrier.Single:
                        // Single and Dual carriers are shown as L1 and L1 & L2.
                        desc += "Carrier: L1\n";
                        break;
                    case Carrier.Dual:
                        desc += "Carrier: L1 & L2\n";
                        break;
                    default:
                        desc += "Carrier: ???\n";
                        break;
                }

                desc += "Navigation Sytstem(s): " + mNavSystem + "\n";
                desc += "Network: " + mNetwork + "\n";
                desc += "Country: " + mCountry + "\n";
                desc += string.Format("Latitude: {0:0.##}{1} N\n", mLatitude,
                    StringUtils.DegreeSymbol);
                desc += string.Format("Longitude: {0:0.##}{1} E\n", mLongitude,
                    StringUtils.DegreeSymbol);
                desc += "NMEA Position Required: " + (mNMEA ? "Yes\n" : "No\n");

                switch (mSolution)
                {
                    case Solution.SingleBase:
                        desc += "Solution: Single Base\n";
                        break;
                    case Solution.Network:
                        desc += "Solution: Network\n";
                        break;
                    default:
                        desc += "Solution: ???\n";
                        break;
                }

                desc += "Generator: " + mGenerator + "\n";
                desc += "Compression: " + mCompression + "\n";

                switch (mAuthentication)
                {
                    case Authentication.None:
                        desc += "Authentication: None\n";
                        break;
                    case Authentication.Basic:
                        desc += "Authentication: Basic\n";
                        break;
                    case Authentication.Digest:
                        desc += "Authentication: Digest\n";
                        break;
                    default:
                        desc += "Authentication: ???\n";
                        break;
                }

                desc += "Fee: " + (mFee ? "Yes\n" : "No\n");
                desc += string.Format("Bitrate: {0} bps\n", mBitRate);
                desc += "Miscellaneous: " + mMiscellaneous;

                return desc;
            }
        }

        /// <summary>
        /// List type that holds the parsed streams; the capacity constructor only passes the
        /// capacity on to ListEx.
        /// </summary>
        public class DataStreamList : ListEx<DataStream>
        {
            public DataStreamList()
            {
            }

            public DataStreamList(int aCapacity)
                : base(aCapacity)
            {
            }
        }

        /// <summary>
        /// One CAS line, describing a caster by its host, port and identity.
        /// </summary>
        public class Caster : Source
        {
            public string mHost;
            public int mPort;
            public string mIdentifier;
            public string mOperator;
            public bool mNMEA;
            public string mCountry;
            public double mLatitude;
            public double mLongitude;
            public string mMiscellaneous;

            public Caster()
            {
                mHost = "";
                mPort = 0;
                mIdentifier = "";
                mOperator = "";
                mNMEA = false;
                mCountry = "";
                mLatitude = 0;
                mLongitude = 0;
                mMiscellaneous = "";
            }

            /// <summary>
            /// Expects CAS followed by host, port, identifier, operator, NMEA flag, country,
            /// latitude, longitude and miscellaneous, with at least 10 fields, checked before any
            /// field is written. A non-numeric port leaves the field at 0, and coordinates are
            /// parsed as in DataStream.
            /// </summary>
            public override bool LoadFromString(string aLine)
            {
                try
                {
                    string[] lineParts = aLine.Trim().Split(';');

                    if (lineParts.Length < 10)
                    {
                        throw new Exception("Missing expected data fields");
                    }

                    if (lineParts[0] != "CAS")
                    {
                        exc.Assert(false);
                        throw new Exception("Incorrect type");
                    }

                    mHost = lineParts[1];
                    int.TryParse(lineParts[2], out mPort);
                    mIdentifier = lineParts[3];
                    mOperator = lineParts[4];
                    if (lineParts[5] == "1")
                    {
                        mNMEA = true;
                    }
                    mCountry = lineParts[6];
                    double.TryParse(lineParts[7], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out mLatitude);
                    double.TryParse(lineParts[8], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out mLongitude);
                    mMiscellaneous = lineParts[9];

                    return true;
                }
                catch
                {
                    Console.WriteLine("Error parsing NTRIP Source Table Caster source");
                }
                return false;
            }

            /// <summary>
            /// Writes the ten fields back in read order; the port is written as a plain integer and
            /// the coordinates with at most two decimals.
            /// </summary>
            public override string SaveToString()
            {
                string output = "";

                output += "CAS;";
                output += mHost + ";";
                output += string.Format("{0};", mPort);
                output += mIdentifier + ";";
                output += mOperator + ";";
                if (mNMEA)
                {
                    output += "1;";
                }
                else
                {
                    output += "0;";
                }

                output += mCountry + ";";
                output += string.Format(CultureInfo.InvariantCulture, "{0:0.##};", mLatitude);
                output += string.Format(CultureInfo.InvariantCulture, "{0:0.##};", mLongitude);
                output += mMiscellaneous;

                return output;
            }

            public override string GetShortDescription()
            {
                return string.Format("{0} (Caster)", mIdentifier);
            }

            public override string GetDescriptionDetails()
            {
                return "NTRIP Caster Description Details";
            }

            public override string GetFullDescription()
            {
                return "NTRIP Caster Full Description";
            }
        }

        public class CasterList : ListEx<Caster>
        {
            public CasterList()
            {
            }

            public CasterList(int aCapacity)
                : base(aCapacity)
            {
            }
        }

        /// <summary>
        /// One NET line, describing a network of streams by its operator, access terms and three
        /// web fields.
        /// </summary>
        public class Network : Source
        {
            public string mIdentifier;
            public string mOperator;
            public Authentication mAuthentication;
            public bool mFee;
            public string mWebNetwork;
            public string mWebStream;
            public string mWebRegistration;
            public string mMiscellaneous;

            public Network()
            {
                mIdentifier = "";
                mOperator = "";
                mAuthentication = Authentication.Undefined;
                mFee = false;
                mWebNetwork = "";
                mWebStream = "";
                mWebRegistration = "";
                mMiscellaneous = "";
            }

            /// <summary>
            /// Expects NET followed by identifier, operator, authentication code, fee flag, three
            /// web fields and miscellaneous, with at least 9 fields. The authentication and fee
            /// codes are read the same way as in DataStream.
            /// </summary>
            public override bool LoadFromString(string aLine)
            {
                try
                {
                    string[] lineParts = aLine.Trim().Split(';');

                    if (lineParts.Length < 9)
                    {
                        throw new Exception("Missing expected data fields");
                    }

                    if (lineParts[0] != "NET")
                    {
                        exc.Assert(false);
                        throw new Exception("Incorrect type");
                    }

                    mIdentifier = lineParts[1];
                    mOperator = lineParts[2];

                    if (lineParts[3] == "N")
                    {
                        mAuthentication = Authentication.None;
                    }
                    else if (lineParts[3] == "B")
                    {
                        mAuthentication = Authentication.Basic;
                    }
                    else if (lineParts[3] == "D")
                    {
                        mAuthentication = Authentication.Digest;
                    }
                    else
                    {
                        mAuthentication = Authentication.Other;
                    }

                    if (lineParts[4] == "Y")
                    {
                        mFee = true;
                    }

                    mWebNetwork = lineParts[5];
                    mWebStream = lineParts[6];
                    mWebRegistration = lineParts[7];
                    mMiscellaneous = lineParts[8];

                    return true;
                }
                catch
                {
                    Console.WriteLine("Error parsing NTRIP Source Table Network source");
                }
                return false;
            }

            /// <summary>
            /// Writes the nine fields back in read order; an authentication value without a code
            /// becomes an empty field, which reloads as Other.
            /// </summary>
            public override string SaveToString()
            {
                string output = "";

                output += "NET;";
                output += mIdentifier + ";";
                output += mOperator + ";";

                switch (mAuthentication)
                {
                    case Authentication.None:
                        output += "N;";
                        break;
                    case Authentication.Basic:
                        output += "B;";
                        break;
                    case Authentication.Digest:
                        output += "D;";
                        break;
                    default:
                        output += ";";
                        break;
                }

                if (mFee)
                {
                    output += "Y;";
                }
                else
                {
                    output += "N;";
                }

                output += mWebNetwork + ";";
                output += mWebStream + ";";
                output += mWebRegistration + ";";
                output += mMiscellaneous;

                return output;
            }

            public override string GetShortDescription()
            {
                return string.Format("{0} (Network)", mIdentifier);
            }

            public override string GetDescriptionDetails()
            {
                return "NTRIP Network Description Details";
            }

            public override string GetFullDescription()
            {
                return "NTRIP Network Full Description";
            }
        }

        public class NetworkList : ListEx<Network>
        {
            public NetworkList()
            {
            }

            public NetworkList(int aCapacity)
                : base(aCapacity)
            {
            }
        }


        /// <summary>
        /// None, Single and Dual equal the carrier codes used in STR lines; Undefined marks a
        /// record that has never been loaded.
        /// </summary>
        public enum Carrier
        {
            Undefined = -1,
            None = 0,
            Single = 1,
            Dual = 2,
            Other = 3
        }

        /// <summary>
        /// SingleBase and Network equal the solution codes 0 and 1; Other covers every other text.
        /// </summary>
        public enum Solution
        {
            Undefined = -1,
            SingleBase = 0,
            Network = 1,
            Other = 2
        }

        /// <summary>
        /// Only None, Basic and Digest have letter codes; Basic is the only value NtripClient acts
        /// on.
        /// </summary>
        public enum Authentication
        {
            Undefined = -1,
            None = 0,
            Basic = 1,
            Digest = 2,
            Other = 3
        }

       /// <summary>
       /// Filled by Load and emptied only by Clear.
       /// </summary>
       public  DataStreamList mDataStreamList;
        public CasterList mCasterList;
        public NetworkList mNetworkList;

        

        public NtripSourceTable()
        {
            mDataStreamList = new DataStreamList();
            mCasterList = new CasterList();
            mNetworkList = new NetworkList();
        }

        /// <summary>
        /// Must be called before Load to replace an existing table, because Load only adds entries.
        /// </summary>
        public void Clear()
        {
            mDataStreamList.Clear();
            mCasterList.Clear();
            mNetworkList.Clear();
        }

        /// <summary>
        /// Does nothing unless the text starts with "SOURCETABLE 200 OK"; otherwise every line
        /// after the first is examined. Lines keep their trailing '\r', which the records' Trim
        /// removes.
        /// </summary>
        public void Load(string aData)
        {
            if (!aData.StartsWith("SOURCETABLE 200 OK"))
            {
                return;
            }

            int endLineIdx;
            // The loop starts at the first '\n', so the header line is skipped. Each pass moves
            // past that '\n' and takes the text up to, but not including, the next one, or to the
            // end of the text when none is left. Example: in "SOURCETABLE 200
            // OK\r\nSTR;...\r\nENDSOURCETABLE" the first '\n' is at index 19, so the first line
            // starts at index 20. The last pass takes "ENDSOURCETABLE", which matches no prefix.
            // If the text ends with '\n', the final pass yields an empty line.
            for (int lineStart = aData.IndexOf('\n'); lineStart != -1; lineStart = endLineIdx)
            {
                lineStart++;
                endLineIdx = aData.IndexOf('\n', lineStart);

                int proxyLen = (endLineIdx != -1)
                        ? (endLineIdx - 1) - lineStart + 1
                        : aData.Length - 1 - lineStart + 1;

                string lineData = aData.Substring(lineStart, proxyLen);

                // Prefix tests are case-sensitive, and a line that fails to parse is dropped
                // without stopping the load.
                if (lineData.StartsWith("STR"))
                {
                    DataStream stream = new DataStream();
                    if (stream.LoadFromString(lineData))
                    {
                        mDataStreamList.Add(stream);
                    }
                }
                else if (lineData.StartsWith("CAS"))
                {
                    Caster caster = new Caster();
                    if (caster.LoadFromString(lineData))
                    {
                        mCasterList.Add(caster);
                    }
                }
                else if (lineData.StartsWith("NET"))
                {
                    Network network = new Network();
                    if (network.LoadFromString(lineData))
                    {
                        mNetworkList.Add(network);
                    }
                }
            }

            Console.WriteLine("Loaded: {0} streams,: {1} casters, {2} networks", mDataStreamList.Count,
                mCasterList.Count, mNetworkList.Count);
        }
    }

    
}

/*
 * Turns NMEA text sentences from a GNSS receiver into a current position and quality snapshot plus
 * a per-constellation satellite table, with one lock around all of it. Update checks each
 * sentence's framing and XOR checksum with a character state machine and splits it into fields. It
 * then picks a handler by talker and sentence ID, and each handler fills a small record that is
 * merged into the shared LocationInfo or SatelliteInfo. GGA and GST merges can push a position to
 * the map, and RMC and VTG merges push a course, all while the lock is still held. Readers get
 * deep copies through GetLocationInfo and GetSatelliteInfo, and Reset empties both.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace WelvaZo.Core
{
    /// <summary>
    /// Holds the latest parsed receiver state. Every public instance entry point takes mLock, so
    /// Update on one thread and the getters on others see whole merges rather than half-written
    /// values.
    /// </summary>
    public class SatelliteData
    {
        #region Data Members
        /// <summary>
        /// Guards mLocationInfo, mSatelliteInfo and mLastGGA. The update callbacks enter it again
        /// through GetLocationInfo on the same thread, and C# lock allows that because Monitor is
        /// reentrant.
        /// </summary>
        private object mLock;
        /// <summary>
        /// Live location state; outside this class it is only handed out as copies.
        /// </summary>
        private LocationInfo mLocationInfo;
        private SatelliteInfo mSatelliteInfo;
        /// <summary>
        /// Raw text of the most recent GGA that carried a latitude or longitude; null until one
        /// arrives.
        /// </summary>
        private string mLastGGA;
        #endregion
        
        #region Constructor/Destructor/Singleton
        public SatelliteData()
        {
            mLock = new object();
            mLocationInfo = new LocationInfo();
            mSatelliteInfo = new SatelliteInfo();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Counts every call in mNumRxNmea, including sentences that ParseSentence later rejects,
        /// and parses only text that passes framing and checksum. The whole parse, the state merges
        /// and the map callbacks run inside the lock.
        /// </summary>
        public void Update(string aSentence)
        {
            lock (mLock)
            {
                mLocationInfo.mNumRxNmea++;

                // Filled by ParseSentence: index 0 is the message ID without '$', and the
                // remaining entries are the comma-separated fields in order.
                StringList fields = new StringList();
                if (ParseSentence(aSentence, fields))
                {
                    ParseSentenceData(aSentence, fields);
                }
            }
        }
        
        /// <summary>
        /// Returns a field-by-field copy, so the caller can read or change it without holding the
        /// lock.
        /// </summary>
        public LocationInfo GetLocationInfo()
        {
            LocationInfo locationInfo = null;
            lock (mLock)
            {
                locationInfo = new LocationInfo(mLocationInfo);
            }
            return locationInfo;
        }
        
        /// <summary>
        /// The copy goes down through every system and every satellite, so later GSV merges do not
        /// change what the caller holds.
        /// </summary>
        public SatelliteInfo GetSatelliteInfo()
        {
            SatelliteInfo satelliteInfo = null;
            lock (mLock)
            {
                satelliteInfo = new SatelliteInfo(mSatelliteInfo);
            }
            return satelliteInfo;
        }
        
        public string GetLastGGA()
        {
            string lastGGA = "";
            lock (mLock)
            {
                lastGGA = mLastGGA;
            }
            return lastGGA;
        }
        
        /// <summary>
        /// Clears position, quality, the received-sentence counter and every satellite; mLastGGA
        /// keeps its last sentence.
        /// </summary>
        public void Reset()
        {
            lock (mLock)
            {
                mLocationInfo.Reset();
                mSatelliteInfo.Reset();
            }
        }
        #endregion

        #region Sentences
        /// <summary>
        /// States of the character machine in ParseSentence. Error absorbs all remaining
        /// characters, and MessageEnd, reached right after the second checksum digit, is the only
        /// state that accepts.
        /// </summary>
        enum ParseState
        {
            GetMessageStart,
            GetMessageID,
            GetDataFieldStart,
            GetDataFieldEnd,
            GetChecksumDigit1,
            GetChecksumDigit2,
            MessageEnd,
            Error
        }

        /// <summary>
        /// Two-letter talker prefixes recognised at the start of the message ID, plus P for any ID
        /// whose first letter is P.
        /// </summary>
        enum TalkerID
        {
            Unknown,
            GA,
            GB,
            GL,
            GN,
            GP,
            P,
            QZ
        }

        /// <summary>
        /// Sentence types that have a handler; any other type is dropped after it passes the
        /// checksum.
        /// </summary>
        enum SentenceID
        {
            Unknown,
            GGA,
            GSA,
            GST,
            GSV,
            RMC,
            VTG,
            ZDA
        }

        /// <summary>
        /// Constellations that satellites are grouped under. GN and P talkers map to Unknown, so
        /// their GSV data is not stored.
        /// </summary>
        public enum SatelliteSystemID {
            Unknown,
            BeiDou,
            Galileo,
            GLONASS,
            GPS,
            QZSS
        };
        #endregion

        #region Public Classes and Structs
        /// <summary>
        /// Merged view of the latest values from GGA, GSA, GST, RMC, VTG and GSV. NaN,
        /// DateTime.MinValue and the empty string mark a value not yet received, and each Get
        /// method either formats the value for display or returns strUnknown.
        /// </summary>
        public class LocationInfo
        {
            #region Data Members
            public string mFixType;
            public DateTime mFixTimeUTC;
            public double mLatitude;
            public double mLongitude;
            public float mAltitude;
            public float mHDOP;
            public float mVDOP;
            public float mPDOP;
            public float mDiffAge;
            public float mHRMS;
            public float mVRMS;
            public float mAccuracy3D;
            public float mCourseOverGround;
            public float mSpeed;
            public float mGeoid;
            /// <summary>
            /// Count of sentences passed to Update. The two satellite counts below are recomputed
            /// after each GSV merge.
            /// </summary>
            public int mNumRxNmea;
            public int mNumSatsInView;
            public int mNumSatsFixed;            
            /// <summary>
            /// Returned by the getters in place of a missing value.
            /// </summary>
            private string strUnknown = "";
            #endregion
            
            #region Constructor/Destructor
            public LocationInfo()
            {
                Reset();   
            }
            
            /// <summary>
            /// Copies every public field; strUnknown is set by its own initializer in the new
            /// object.
            /// </summary>
            public LocationInfo(LocationInfo aOther)
            {
                mFixType = aOther.mFixType;
                mFixTimeUTC = aOther.mFixTimeUTC;
                mLatitude = aOther.mLatitude;
                mLongitude = aOther.mLongitude;
                mAltitude = aOther.mAltitude;
                mHDOP = aOther.mHDOP;
                mVDOP = aOther.mVDOP;
                mPDOP = aOther.mPDOP;
                mDiffAge = aOther.mDiffAge;
                mHRMS = aOther.mHRMS;
                mVRMS = aOther.mVRMS;
                mAccuracy3D = aOther.mAccuracy3D;
                mCourseOverGround = aOther.mCourseOverGround;
                mSpeed = aOther.mSpeed;
                mGeoid = aOther.mGeoid;
                mNumRxNmea = aOther.mNumRxNmea;
                mNumSatsInView = aOther.mNumSatsInView;
                mNumSatsFixed = aOther.mNumSatsFixed;
            }
            #endregion

            #region Public Methods
            /// <summary>
            /// Sets every value to its "not received" sentinel. The display getters and
            /// LocationUpdateCallback both test for these sentinels, so a new field needs its
            /// sentinel handled in both places.
            /// </summary>
            public void Reset()
            {
                mFixType = "";
                mFixTimeUTC = DateTime.MinValue;
                mLatitude = double.NaN;
                mLongitude = double.NaN;
                mAltitude = float.NaN;
                mHDOP = float.NaN;
                mVDOP = float.NaN;
                mPDOP = float.NaN;
                mDiffAge = float.NaN;
                mHRMS = float.NaN;
                mVRMS = float.NaN;
                mAccuracy3D = float.NaN;
                mCourseOverGround = float.NaN;
                mSpeed = float.NaN;
                mGeoid = float.NaN;
                mNumRxNmea = 0;
                mNumSatsInView = 0;
                mNumSatsFixed = 0;                
            }
            
            

            public string GetFixType()
            {
                if (!string.IsNullOrEmpty(mFixType))
                    return mFixType;
                else
                    return strUnknown;
            }

            /// <summary>
            /// The parse helpers build times with no DateTimeKind, and ToLocalTime treats such a
            /// value as UTC. The format uses a 12-hour clock with the culture's AM/PM designator,
            /// so 14:05:09 UTC in a UTC+1 zone prints as 03:05:09 PM on the local date.
            /// </summary>
            public string GetFixTimeUTC()
            {
                if (mFixTimeUTC != System.DateTime.MinValue)
                {
                    return mFixTimeUTC.ToLocalTime().ToString("yyyy'-'MM'-'dd hh:mm:ss tt");
                }
                return strUnknown;
            }

            public string GetLatitude()
            {
                if (!double.IsNaN(mLatitude))
                    return StringUtils.FormatLatitude(mLatitude, false);
                else
                    return strUnknown;
            }

            public string GetLongitude()
            {
                if (!double.IsNaN(mLongitude))
                    return StringUtils.FormatLongitude(mLongitude, false);
                else
                    return strUnknown;
            }
            
            public string GetAltitude()
            {
                // The unit sits inside the custom format string, so 518.4 prints as "518.400 m".
                if (!float.IsNaN(mAltitude))
                    return string.Format("{0:0.000 m}", mAltitude);
                else
                    return strUnknown;
            }
            
            /// <summary>
            /// Shows the value to one decimal followed by a rating word in parentheses, so 1.2
            /// prints as 1.2 with the core_excellent text.
            /// </summary>
            public string GetHDOP()
            {
                if (!float.IsNaN(mHDOP))
                    return string.Format("{0:0.0} ({1})", mHDOP, GetConfidenceLevel(mHDOP));
                else
                    return strUnknown;
            }
            
            public string GetVDOP()
            {
                if (!float.IsNaN(mVDOP))
                    return string.Format("{0:0.0} ({1})", mVDOP, GetConfidenceLevel(mVDOP));
                else
                    return strUnknown;
            }
            
            public string GetPDOP()
            {
                if (!float.IsNaN(mPDOP))
                    return string.Format("{0:0.0} ({1})", mPDOP, GetConfidenceLevel(mPDOP));
                else
                    return strUnknown;
            }
            
            public string GetDiffAge()
            {
                if (!float.IsNaN(mDiffAge))
                    return string.Format("{0:0.0} s", mDiffAge);
                else
                    return strUnknown;
            }
            
            public string GetHRMS()
            {
                if (!float.IsNaN(mHRMS))
                    return string.Format("{0:0.000} m", mHRMS);
                else
                    return strUnknown;
            }
            
            public string GetVRMS()
            {
                if (!float.IsNaN(mVRMS))
                    return string.Format("{0:0.000} m", mVRMS);
                else
                    return strUnknown;
            }
            
            public string GetAccuracy3D()
            {
                if (!float.IsNaN(mAccuracy3D))
                    return string.Format("{0:0.000} m", mAccuracy3D);
                else
                    return strUnknown;
            }
            
            /// <summary>
            /// The "0." format rounds to whole degrees, so 123.6 prints as 124 followed by the
            /// degree symbol.
            /// </summary>
            public string GetCourseOverGround()
            {
                if (!float.IsNaN(mCourseOverGround))
                    return string.Format("{0:0.}{1}", mCourseOverGround, StringUtils.DegreeSymbol);
                else
                    return strUnknown;
            }
            
            /// <summary>
            /// mSpeed is already in km/h: RMC knots are converted when merged and VTG supplies km/h
            /// directly.
            /// </summary>
            public string GetSpeed()
            {
                if (!float.IsNaN(mSpeed))
                    return string.Format("{0:0.00} km/h", mSpeed);
                else
                    return strUnknown;
            }
            
            public string GetGeoid()
            {
                if (!float.IsNaN(mGeoid))
                    return string.Format("{0:0.000} m", mGeoid);
                else
                    return strUnknown;
            }
            
            public string GetNumRxNmea()
            {
                return mNumRxNmea.ToString();
            }
            
            public string GetNumSatellitesInView()
            {
                return mNumSatsInView.ToString();
            }
            
            public string GetNumSatellitesFixed()
            {
                return mNumSatsFixed.ToString();
            }
            #endregion

            #region Private Functions
            /// <summary>
            /// Buckets a DOP value with inclusive upper bounds: up to 2 is excellent, up to 5 good,
            /// up to 10 moderate, up to 20 fair, and anything higher poor. So 2.0 rates excellent
            /// and 2.1 rates good. Callers test for NaN first; a NaN would fail every comparison
            /// and land on poor.
            /// </summary>
            private string GetConfidenceLevel(double aDOP)
            {
                if (aDOP <= 2.0)
                    return Localization.GetString("core_excellent");
                if (aDOP <= 5.0)
                    return Localization.GetString("core_good");
                if (aDOP <= 10.0)
                    return Localization.GetString("core_moderate");
                if (aDOP <= 20.0)
                    return Localization.GetString("core_fair");
                else
                    return Localization.GetString("core_poor");
            }
            #endregion
        };
        
        /// <summary>
        /// One satellite as reported in a GSV group. Elevation, azimuth and SNR stay NaN when their
        /// field is blank, and a NaN SNR makes the satellite count as in view but not fixed.
        /// </summary>
        public class Satellite : IComparable<Satellite>
        {
            #region Data Members
            public int mID;
            public float mElevation;
            public float mAzimuth;
            public float mSNR;
            #endregion
            
            #region Constructor/Destructor
            public Satellite()
            {
                mID = 0;
                mElevation = float.NaN;
                mAzimuth = float.NaN;
                mSNR = float.NaN;
            }
            
            public Satellite(Satellite aOther)
            {
                mID = aOther.mID;
                mElevation = aOther.mElevation;
                mAzimuth = aOther.mAzimuth;
                mSNR = aOther.mSNR;
            }
            #endregion
            
            #region Public Methods
            /// <summary>
            /// Orders by satellite ID alone.
            /// </summary>
            public int CompareTo(Satellite aOther)
            {
                return this.mID.CompareTo(aOther.mID);
            }
            #endregion
        };

        /// <summary>
        /// Satellites of one system keyed by ID, so the same ID in a later GSV replaces the earlier
        /// entry instead of adding a second one.
        /// </summary>
        public class SatelliteMap : Dictionary<int, Satellite>
        {
            #region Constructor/Destructor
            public SatelliteMap()
            {
            }
            
            /// <summary>
            /// Deep copy: each Satellite is cloned, so the two maps share no objects.
            /// </summary>
            public SatelliteMap(SatelliteMap aOther)
            {
                foreach (int key in aOther.Keys)
                {
                    this[key] = new Satellite(aOther[key]);
                }
            }
            #endregion
        };
        
        public class SatelliteList : ListEx<Satellite>
        {
            #region Constructor/Destructor
            public SatelliteList() : base()
            {
            }

            public SatelliteList(int aCapacity) : base(aCapacity)
            {
            }
            
            /// <summary>
            /// Copies each satellite in the dictionary's enumeration order, which is not ID order.
            /// </summary>
            public SatelliteList(SatelliteMap aMap)
            {
                foreach (int key in aMap.Keys)
                {
                    this.Add(new Satellite(aMap[key]));
                }
            }
            #endregion
        };
        
        /// <summary>
        /// Pairs a constellation with its own satellite map.
        /// </summary>
        public class SatelliteSystem
        {
            #region Data Members
            public SatelliteSystemID mID;
            public SatelliteMap mSatelliteMap;
            #endregion
            
            #region Constructor/Destructor
            public SatelliteSystem(SatelliteSystemID aSystemID)
            {
                mID = aSystemID;
                mSatelliteMap = new SatelliteMap();
            }
            
            public SatelliteSystem(SatelliteSystem aOther)
            {
                mID = aOther.mID;
                mSatelliteMap = new SatelliteMap(aOther.mSatelliteMap);
            }
            #endregion
        };
        
        /// <summary>
        /// One SatelliteSystem per constellation. The copy constructor clones each system together
        /// with its map.
        /// </summary>
        public class SatelliteSystemMap : Dictionary<SatelliteSystemID, SatelliteSystem>
        {
            #region Constructor/Destructor
            public SatelliteSystemMap()
            {
            }

            public SatelliteSystemMap(SatelliteSystemMap aOther)
            {
                foreach (SatelliteSystemID key in aOther.Keys) 
                {
                    this[key] = new SatelliteSystem(aOther[key]);
                }
            }
            #endregion
        };
        
        /// <summary>
        /// Root of the satellite table. GSV handling only adds or overwrites entries, and only
        /// Reset empties it, so a satellite that stops being reported keeps its last values.
        /// </summary>
        public class SatelliteInfo
        {
            #region Data Members
            SatelliteSystemMap mSatelliteSystemMap;
            #endregion
            
            #region Constructor/Destructor
            public SatelliteInfo()
            {
                mSatelliteSystemMap = new SatelliteSystemMap();
            }

            public SatelliteInfo(SatelliteInfo aOther)
            {
                mSatelliteSystemMap = new SatelliteSystemMap(aOther.mSatelliteSystemMap);
            }
            #endregion
            
            #region Public Methods
            public void Reset()
            {
                mSatelliteSystemMap.Clear();
            }
            
            /// <summary>
            /// Creates an empty system the first time an ID is requested, so this getter changes
            /// the map. GetNumSatellites calls it for five systems, which adds all five entries
            /// even before any of them has been reported.
            /// </summary>
            public SatelliteSystem GetSatelliteSystem(SatelliteSystemID aSystemID)
            {
                if (!mSatelliteSystemMap.ContainsKey(aSystemID))
                {
                    mSatelliteSystemMap[aSystemID] = new SatelliteSystem(aSystemID);
                }
                return mSatelliteSystemMap[aSystemID];
            }
            #endregion
        };
        #endregion

        #region Private Classes and Structs
        /// <summary>
        /// Parsed GGA fields. The constructor's values stand for a field that was blank or could
        /// not be parsed.
        /// </summary>
        private class SentenceDataGGA
        {
            #region Data Members
            public DateTime mTimeUTC;
            public double mLatitudeDeg;
            public double mLongitudeDeg;
            public int mFixType;
            public int mNumSatellites;
            public float mHDOP;
            public float mAntennaAltMeter;
            public float mGeoidSeparationMeter;
            public float mDiffDataAgeSec;
            public int mDiffRefSectionID;
            #endregion

            #region Constructor/Destructor
            public SentenceDataGGA()
            {
                mTimeUTC = DateTime.MinValue;
                mLatitudeDeg = double.NaN;
                mLongitudeDeg = double.NaN;
                mFixType = 0;
                mNumSatellites = 0;
                mHDOP = float.NaN;
                mAntennaAltMeter = float.NaN;
                mGeoidSeparationMeter = float.NaN;
                mDiffDataAgeSec = float.NaN;
                mDiffRefSectionID = -1;
            }
            #endregion
        };

        /// <summary>
        /// Parsed GSA fields. mSatelliteUsed holds the twelve satellite slots, with 0 for an empty
        /// slot.
        /// </summary>
        private class SentenceDataGSA
        {
            #region Data Members
            public string mMode1;
            public string mMode2;
            public int[] mSatelliteUsed;
            public float mPDOP;
            public float mHDOP;
            public float mVDOP;
            #endregion

            #region Constructor/Destructor
            public SentenceDataGSA()
            {
                mMode1 = "";
                mMode2 = "";
                mSatelliteUsed = new int[12];
                mPDOP = float.NaN;
                mHDOP = float.NaN;
                mVDOP = float.NaN;
            }
            #endregion
        };
        
        /// <summary>
        /// Parsed GST statistics: errors in meters and ellipse orientation in degrees, NaN when
        /// absent.
        /// </summary>
        private class SentenceDataGST
        {
            #region Data Members
            public DateTime mTimeUTC;
            public float mPseudorangeResidualsRMS;
            public float mErrorEllipseSemiMinorMeter;
            public float mErrorEllipseSemiMajorMeter;
            public float mErrorEllipseOrientationDegrees;
            public float mLatitudeErrorMeter;
            public float mLongitudeErrorMeter;
            public float mHeightErrorMeter;
            #endregion

            #region Constructor/Destructor
            public SentenceDataGST()
            {
                mTimeUTC = DateTime.MinValue;
                mPseudorangeResidualsRMS = float.NaN;
                mErrorEllipseSemiMinorMeter = float.NaN;
                mErrorEllipseSemiMajorMeter = float.NaN;
                mErrorEllipseOrientationDegrees = float.NaN;
                mLatitudeErrorMeter = float.NaN;
                mLongitudeErrorMeter = float.NaN;
                mHeightErrorMeter = float.NaN;
            }
            #endregion
        };
        
        /// <summary>
        /// One GSV message: its paging counters and the satellites it lists, with ID-0 groups
        /// already left out.
        /// </summary>
        private class SentenceDataGSV
        {
            #region Data Members
            public int mNumMessages;
            public int mMessageNumber;
            public int mNumSatellitesInView;
            public SatelliteList mSatelliteList;
            #endregion

            #region Constructor/Destructor
            public SentenceDataGSV()
            {
                mNumMessages = 0;
                mMessageNumber = 0;
                mNumSatellitesInView = 0;
                mSatelliteList = new SatelliteList();
            }
            #endregion
        };

        /// <summary>
        /// Parsed RMC fields. Magnetic variation is signed, with west stored as negative.
        /// </summary>
        private class SentenceDataRMC
        {
            #region Data Members
            public DateTime mDateTimeUTC;
            public string mStatus;
            public double mLatitudeDeg;
            public double mLongitudeDeg;
            public float mSpeedKnots;
            public float mCourseDeg;
            public float mMagneticVariationDeg;
            public string mMode;
            #endregion

            #region Constructor/Destructor
            public SentenceDataRMC()
            {
                mDateTimeUTC = DateTime.MinValue;
                mStatus = "";
                mLatitudeDeg = double.NaN;;
                mLongitudeDeg = double.NaN;;
                mSpeedKnots = float.NaN;;
                mCourseDeg = float.NaN;;
                mMagneticVariationDeg = float.NaN;
                mMode = "";
            }
            #endregion
        };

        /// <summary>
        /// Parsed VTG fields, NaN or empty when absent.
        /// </summary>
        private class SentenceDataVTG
        {
            #region Data Members
            public float mCourseTrueDeg;
            public float mCourseMagneticDeg;
            public float mSpeedKnots;
            public float mSpeedKMPH;
            public string mMode;
            #endregion

            #region Constructor/Destructor
            public SentenceDataVTG()
            {
                mCourseTrueDeg = float.NaN;
                mCourseMagneticDeg = float.NaN;
                mSpeedKnots = float.NaN;
                mSpeedKMPH = float.NaN;
                mMode = "";
            }
            #endregion
        };
        
        /// <summary>
        /// Parsed ZDA fields; -1 marks a missing zone offset.
        /// </summary>
        private class SentenceDataZDA
        {
            #region Data Members
            public DateTime mDateTimeUTC;
            public int mLocalZoneHour;
            public int mLocalZoneMinutes;
            #endregion

            #region Constructor/Destructor
            public SentenceDataZDA()
            {
                mDateTimeUTC = DateTime.MinValue;
                mLocalZoneHour = -1;
                mLocalZoneMinutes = -1;
            }
            #endregion
        };
        #endregion

        #region Private Functions
        /// <summary>
        /// Checks and splits one sentence in a single pass. The checksum XORs every character
        /// strictly between '$' and '*' and must equal the two hex digits after '*'. The text must
        /// start with '$' and end right after those digits, so any following character, CR or LF
        /// included, moves the machine to Error and the sentence is rejected. Exceptions from the
        /// hex conversion, or from a character above 255, are caught and also give false.
        /// </summary>
        private bool ParseSentence(string aSentence, StringList aFields)
        {
            try
            {
                ParseState state = ParseState.GetMessageStart;
                StringBuilder fieldBuilder = new StringBuilder();
                byte checksum = (byte)0;
                byte checksumField = (byte)0;
                
                // For $GPVTG,1,T,,M,0.5,N,0.9,K,A*hh the fields come out as GPVTG, 1, T, empty, M,
                // 0.5, N, 0.9, K, A: ten entries, one for the ID and one per comma.
                foreach (char c in aSentence.ToCharArray())
                {
                    switch (state)
                    {
                        case ParseState.Error:
                        {
                            continue;
                        }
                        
                        case ParseState.GetMessageStart:
                        {
                            if (c == '$')
                            {
                                state = ParseState.GetMessageID;
                                continue;
                            }
                            else
                            {
                                state = ParseState.Error;
                                continue;
                            }
                        }
                        
                        case ParseState.GetMessageID:
                        {
                            // The comma ends the ID and is part of the checksum. A sentence with
                            // no comma never leaves this state, so it fails the MessageEnd test
                            // after the loop.
                            if (c == ',')
                            {
                                checksum ^= Convert.ToByte(c);
                                aFields.Add(fieldBuilder.ToString());
                                fieldBuilder.Clear();
                                state = ParseState.GetDataFieldStart;
                                continue;
                            }
                            else
                            {
                                checksum ^= Convert.ToByte(c);
                                fieldBuilder.Append(c);
                                continue;
                            }
                        }
                        
                        case ParseState.GetDataFieldStart:
                        {
                            // A comma right after another comma is an empty field. It is stored as
                            // an empty string so that later fields keep their index positions.
                            if (c == ',')
                            {
                                checksum ^= Convert.ToByte(c);
                                aFields.Add("");
                                fieldBuilder.Clear();
                                state = ParseState.GetDataFieldStart;
                                continue;
                            }
                            else if (c == '*')
                            {
                                // A '*' right after a comma means the last field is empty. The '*'
                                // itself is not XORed.
                                aFields.Add("");
                                fieldBuilder.Clear();
                                state = ParseState.GetChecksumDigit1;
                                continue;
                            }
                            else
                            {
                                checksum ^= Convert.ToByte(c);
                                fieldBuilder.Append(c);
                                state = ParseState.GetDataFieldEnd;
                                continue;
                            }
                        }
                        
                        case ParseState.GetDataFieldEnd:
                        {
                            if (c == ',')
                            {
                                checksum ^= Convert.ToByte(c);
                                aFields.Add(fieldBuilder.ToString());
                                fieldBuilder.Clear();
                                state = ParseState.GetDataFieldStart;
                                continue;
                            }
                            else if (c == '*')
                            {
                                // The '*' closes the last field and is left out of the checksum.
                                aFields.Add(fieldBuilder.ToString());
                                fieldBuilder.Clear();
                                state = ParseState.GetChecksumDigit1;
                                continue;
                            }
                            else
                            {
                                checksum ^= Convert.ToByte(c);
                                fieldBuilder.Append(c);
                                continue;
                            }
                        }
                        
                        case ParseState.GetChecksumDigit1:
                        {
                            // Checksum digits are collected without being XORed.
                            fieldBuilder.Append(c);
                            state = ParseState.GetChecksumDigit2;
                            continue;
                        }
                        
                        case ParseState.GetChecksumDigit2:
                        {
                            fieldBuilder.Append(c);
                            // Read as hex, so "4A" gives 74. A non-hex digit throws, and the catch
                            // returns false.
                            checksumField = Convert.ToByte(fieldBuilder.ToString(), 16);
                            fieldBuilder.Clear();
                            state = ParseState.MessageEnd;
                            continue;
                        }
                        
                        case ParseState.MessageEnd:
                        {
                            // Any character after the checksum invalidates the sentence.
                            state = ParseState.Error;
                            continue;
                        }
                        
                        default:
                        {
                            continue;
                        }
                    }
                }
                
                // Text that stops before the second checksum digit, for example one with no '*',
                // is rejected here.
                if (state != ParseState.MessageEnd)
                {
                    return false;
                }
                
                if (checksum != checksumField)
                {
                    return false;
                }

                return true;
            }
            catch {}

            return false;
        }

        /// <summary>
        /// Dispatches on the message ID in aFields[0]; both the talker prefix and the sentence type
        /// must be recognised. Only the GSV handler uses the talker, to choose the constellation.
        /// GGA also gets the raw text so it can be kept for GetLastGGA.
        /// </summary>
        private void ParseSentenceData(string aSentence, StringList aFields)
        {
            TalkerID talkerID = GetTalkerID(aFields[0]);
            if (talkerID == TalkerID.Unknown)
            {
                return;
            }
            
            SentenceID sentenceID = GetSentenceID(aFields[0]);
            if (sentenceID == SentenceID.Unknown)
            {
                return;   
            }
            
            switch (sentenceID)
            {
                case SentenceID.GGA:
                    ParseSentenceDataGGA(aSentence, aFields);
                    break;
                case SentenceID.GSA:
                    ParseSentenceDataGSA(aFields);
                    break;
                case SentenceID.GST:
                    ParseSentenceDataGST(aFields);
                    break;
                case SentenceID.GSV:
                    ParseSentenceDataGSV(talkerID, aFields);
                    break;
                case SentenceID.RMC:
                    ParseSentenceDataRMC(aFields);
                    break;
                case SentenceID.VTG:
                    ParseSentenceDataVTG(aFields);
                    break;
                case SentenceID.ZDA:
                    ParseSentenceDataZDA(aFields);
                    break;
            }
        }
        
        /// <summary>
        /// Field layout: 1 time, 2/3 latitude and hemisphere, 4/5 longitude and hemisphere, 6 fix
        /// quality, 7 satellites used, 8 HDOP, 9 altitude, 11 geoid separation, 13 differential
        /// age, 14 reference station. Fields 10 and 12 hold unit letters and are not read. A
        /// sentence with fewer than 15 fields is dropped without touching any state.
        /// </summary>
        private void ParseSentenceDataGGA(string aSentence, StringList aFields)
        {
            if (aFields.Count < 15)
            {
                return;
            }

            SentenceDataGGA data = new SentenceDataGGA();
            data.mTimeUTC = ParseTime(aFields[1]);
            data.mLatitudeDeg = ParseLatitude(aFields[2], aFields[3]);
            data.mLongitudeDeg = ParseLongitude(aFields[4], aFields[5]);
            // A blank or non-numeric quality becomes 0, which then maps to the core_fix_type_0
            // text.
            if (!int.TryParse(aFields[6], out data.mFixType))
            {
                data.mFixType = 0;
            }
            if (!int.TryParse(aFields[7], out data.mNumSatellites))
            {
                data.mNumSatellites = 0;
            }
            if (!float.TryParse(aFields[8], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mHDOP))
            {
                data.mHDOP = float.NaN;
            }
            if (!float.TryParse(aFields[9], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mAntennaAltMeter))
            {
                data.mAntennaAltMeter = float.NaN;
            }
            if (!float.TryParse(aFields[11], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mGeoidSeparationMeter))
            {
                data.mGeoidSeparationMeter = float.NaN;
            }
            if (!float.TryParse(aFields[13], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mDiffDataAgeSec))
            {
                data.mDiffDataAgeSec = float.NaN;
            }
            if (!int.TryParse(aFields[14], out data.mDiffRefSectionID))
            {
                data.mDiffRefSectionID = -1;
            }
            
            //NOTE: Datum is always WGS-84 for GPS
            
            UpdateLocationInfo(data);
            // The sentence is kept when either coordinate parsed. It is assigned after
            // UpdateLocationInfo, so code reached through the location callback still gets the
            // previous GGA from GetLastGGA.
            if (!double.IsNaN(data.mLatitudeDeg) || !double.IsNaN(data.mLongitudeDeg))
            {
                mLastGGA = aSentence;
            } 
        }
        
        /// <summary>
        /// Field layout: 1 and 2 the modes, 3 to 14 the twelve satellite slots, 15 PDOP, 16 HDOP,
        /// 17 VDOP. Fields after 17 are ignored, and a sentence with fewer than 18 fields is
        /// dropped.
        /// </summary>
        private void ParseSentenceDataGSA(StringList aFields)
        {
            if (aFields.Count < 18)
            {
                return;
            }

            SentenceDataGSA data = new SentenceDataGSA();
            data.mMode1 = aFields[1];
            data.mMode2 = aFields[2];
            for (int i = 0; i < 12; i++)
            {
                if (!int.TryParse(aFields[3 + i], out data.mSatelliteUsed[i]))
                {
                    data.mSatelliteUsed[i] = 0;
                }
            }
            if (!float.TryParse(aFields[15], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mPDOP))
            {
                data.mPDOP = float.NaN;
            }
            if (!float.TryParse(aFields[16], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mHDOP))
            {
                data.mHDOP = float.NaN;
            }
            if (!float.TryParse(aFields[17], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mVDOP))
            {
                data.mVDOP = float.NaN;
            }
            
            //NOTE: PDOP = HDOP (horizontal) and VDOP (vertical) are related by Pythagorean Theorem
            
            UpdateLocationInfo(data);
        }
        
        /// <summary>
        /// Field layout: 1 time, 2 range RMS, 3 semi-major axis, 4 semi-minor axis, 5 ellipse
        /// orientation, 6 latitude error, 7 longitude error, 8 height error. At least 9 fields are
        /// required.
        /// </summary>
        private void ParseSentenceDataGST(StringList aFields)
        {
            if (aFields.Count < 9)
            {
                return;
            }

            SentenceDataGST data = new SentenceDataGST();
            data.mTimeUTC = ParseTime(aFields[1]);
            if (!float.TryParse(aFields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mPseudorangeResidualsRMS))
            {
                data.mPseudorangeResidualsRMS = float.NaN;
            }
            if (!float.TryParse(aFields[3], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mErrorEllipseSemiMajorMeter))
            {
                data.mErrorEllipseSemiMajorMeter = float.NaN;
            }
            if (!float.TryParse(aFields[4], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mErrorEllipseSemiMinorMeter))
            {
                data.mErrorEllipseSemiMinorMeter = float.NaN;
            }
            if (!float.TryParse(aFields[5], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mErrorEllipseOrientationDegrees))
            {
                data.mErrorEllipseOrientationDegrees = float.NaN;
            }
            if (!float.TryParse(aFields[6], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mLatitudeErrorMeter))
            {
                data.mLatitudeErrorMeter = float.NaN;
            }
            if (!float.TryParse(aFields[7], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mLongitudeErrorMeter))
            {
                data.mLongitudeErrorMeter = float.NaN;
            }
            if (!float.TryParse(aFields[8], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mHeightErrorMeter))
            {
                data.mHeightErrorMeter = float.NaN;
            }
            UpdateLocationInfo(data);
        }
        
        /// <summary>
        /// Field layout: 1 message count, 2 message number, 3 satellites in view, then one group of
        /// four fields per satellite: ID, elevation, azimuth, SNR. Requiring at least 8 fields
        /// means at least one group. Each message is merged on its own; the parts of a
        /// multi-message set are not gathered first.
        /// </summary>
        private void ParseSentenceDataGSV(TalkerID aTalkerID, StringList aFields)
        {
            if (aFields.Count < 8)
            {
                return;
            }
            
            // Only talkers with a known constellation are stored. GN and P give Unknown, and the
            // message is dropped.
            SatelliteSystemID systemID = GetSatelliteSystemID(aTalkerID);
            if (systemID == SatelliteSystemID.Unknown)
            {
                return;
            }
            
            SentenceDataGSV data = new SentenceDataGSV();
            if (!int.TryParse(aFields[1], out data.mNumMessages))
            {
                data.mNumMessages = 0;
            }
            if (!int.TryParse(aFields[2], out data.mMessageNumber))
            {
                data.mMessageNumber = 0;
            }
            if (!int.TryParse(aFields[3], out data.mNumSatellitesInView))
            {
                data.mNumSatellitesInView = 0;
            }
            
            int index = 4;
            // Takes whole groups only. With 20 fields the groups start at 4, 8, 12 and 16. With 21
            // fields the extra trailing field is ignored, because 20 + 4 exceeds 21.
            while (index + 4 <= aFields.Count)
            {
                Satellite satellite = new Satellite();
                if (!int.TryParse(aFields[index++], out satellite.mID))
                {
                    satellite.mID = 0;
                }
                if (!float.TryParse(aFields[index++], out satellite.mElevation))
                {
                    satellite.mElevation = float.NaN;
                }
                if (!float.TryParse(aFields[index++], out satellite.mAzimuth))
                {
                    satellite.mAzimuth = float.NaN;
                }
                if (!float.TryParse(aFields[index++], out satellite.mSNR))
                {
                    satellite.mSNR = float.NaN;
                }
                // A blank or unparsable ID leaves 0, and that group is skipped.
                if (satellite.mID != 0)
                {
                    data.mSatelliteList.Add(satellite); 
                }
            }

            UpdateSatelliteInfo(data, systemID);
        }
        
        /// <summary>
        /// Field layout: 1 time, 2 status, 3 to 6 position, 7 speed in knots, 8 course, 9 date, 10
        /// magnetic variation, 11 its direction, 12 mode when present. At least 12 fields are
        /// required.
        /// </summary>
        private void ParseSentenceDataRMC(StringList aFields)
        {
            if (aFields.Count < 12)
            {
                return;
            }

            SentenceDataRMC data = new SentenceDataRMC();
            // The date comes first as ddmmyy and the time second as hhmmss with an optional
            // fraction.
            data.mDateTimeUTC = ParseDateTime(aFields[9], aFields[1]);
            data.mStatus = aFields[2];
            data.mLatitudeDeg = ParseLatitude(aFields[3], aFields[4]);
            data.mLongitudeDeg = ParseLongitude(aFields[5], aFields[6]);
            if (!float.TryParse(aFields[7], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mSpeedKnots))
            {
                data.mSpeedKnots = float.NaN;
            }
            if (!float.TryParse(aFields[8], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mCourseDeg))
            {
                data.mCourseDeg = float.NaN;
            }
            if (!float.TryParse(aFields[10], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mMagneticVariationDeg))
            {
                data.mMagneticVariationDeg = float.NaN;
            }
            // West variation is stored as negative, so 3.1 with W becomes -3.1; a NaN stays NaN.
            if (aFields[11].ToUpper() == "W")
            {
                data.mMagneticVariationDeg = -data.mMagneticVariationDeg;    
            }

            //NOTE: Datum is always WGS-84 for GPS

            if (aFields.Count > 12)
            {
                // The mode field is optional; a sentence with exactly 12 fields keeps the empty
                // default.
                data.mMode = aFields[12];
            }
            
            UpdateLocationInfo(data);
        }

        /// <summary>
        /// Field layout: 1 true course, 3 magnetic course, 5 speed in knots, 7 speed in km/h, with
        /// unit letters in fields 2, 4, 6 and 8. Field 9 is the mode when present.
        /// </summary>
        private void ParseSentenceDataVTG(StringList aFields)
        {
            if (aFields.Count < 9)
            {
                return;
            }

            SentenceDataVTG data = new SentenceDataVTG();
            if (!float.TryParse(aFields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mCourseTrueDeg))
            {
                data.mCourseTrueDeg = float.NaN;
            }
            if (!float.TryParse(aFields[3], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mCourseMagneticDeg))
            {
                data.mCourseMagneticDeg = float.NaN;
            }
            if (!float.TryParse(aFields[5], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mSpeedKnots))
            {
                data.mSpeedKnots = float.NaN;
            }
            if (!float.TryParse(aFields[7], NumberStyles.Float, CultureInfo.InvariantCulture, out data.mSpeedKMPH))
            {
                data.mSpeedKMPH = float.NaN;
            }
            if (aFields.Count > 9)
            {
                data.mMode = aFields[9];
            }
            else
            {
                data.mMode = "";
            }
            
            UpdateLocationInfo(data);
        }

        /// <summary>
        /// Field layout: 1 time, 2 day, 3 month, 4 year, 5 zone hours, 6 zone minutes. The year is
        /// passed on as written, with no 2000 added as for the two-digit RMC year.
        /// </summary>
        private void ParseSentenceDataZDA(StringList aFields)
        {
            if (aFields.Count < 7)
            {
                return;
            }

            SentenceDataZDA data = new SentenceDataZDA();
            data.mDateTimeUTC = ParseDateTime(aFields[2], aFields[3], aFields[4], aFields[1]);

            if (!int.TryParse(aFields[5], out data.mLocalZoneHour))
            {
                data.mLocalZoneHour = -1;
            }
            
            if (!int.TryParse(aFields[6], out data.mLocalZoneMinutes))
            {
                data.mLocalZoneMinutes = -1;
            }
        }

        /// <summary>
        /// Merges a GGA record: time, position, altitude, differential age, geoid separation and
        /// the fix-quality text. Each merged value replaces the old one even when blank, so a GGA
        /// without a position sets latitude and longitude back to NaN.
        /// </summary>
        private void UpdateLocationInfo(SentenceDataGGA aData)
        {
            mLocationInfo.mFixTimeUTC = aData.mTimeUTC;
            mLocationInfo.mLatitude = aData.mLatitudeDeg;
            mLocationInfo.mLongitude = aData.mLongitudeDeg;
            // Altitude is reduced by the configured pole height, so 520.4 m with a 2.0 m pole
            // stores 518.4 m. A NaN altitude stays NaN.
            mLocationInfo.mAltitude = aData.mAntennaAltMeter - Map.Configuration.GpsPoleHeightMeter;
            mLocationInfo.mDiffAge = aData.mDiffDataAgeSec;
            mLocationInfo.mGeoid = aData.mGeoidSeparationMeter;
            // Qualities 0 to 8 get localized text. Any other number is shown as its digits, so 9
            // becomes "9".
            switch (aData.mFixType)
            {
                case 0:
                    mLocationInfo.mFixType = Localization.GetString("core_fix_type_0");
                    break;
                case 1:
                    mLocationInfo.mFixType = Localization.GetString("core_fix_type_1");
                    break;
                case 2:
                    mLocationInfo.mFixType = Localization.GetString("core_fix_type_2");
                    break;
                case 3:
                    mLocationInfo.mFixType = Localization.GetString("core_fix_type_3");
                    break;
                case 4:
                    mLocationInfo.mFixType = Localization.GetString("core_fix_type_4");
                    break;
                case 5:
                    mLocationInfo.mFixType = Localization.GetString("core_fix_type_5");
                    break;
                case 6:
                    mLocationInfo.mFixType = Localization.GetString("core_fix_type_6");
                    break;
                case 7:
                    mLocationInfo.mFixType = Localization.GetString("core_fix_type_7");
                    break;
                case 8:
                    mLocationInfo.mFixType = Localization.GetString("core_fix_type_8");
                    break;
                default:
                    mLocationInfo.mFixType = string.Format("{0}", aData.mFixType);
                    break;
            }
            
            // Pushes the updated position to the map while the lock is still held.
            LocationUpdateCallback();
        }

        /// <summary>
        /// DOPs from GSA are stored without a callback, so callers see them only on their next
        /// GetLocationInfo.
        /// </summary>
        private void UpdateLocationInfo(SentenceDataGSA aData)
        {
            mLocationInfo.mHDOP = aData.mHDOP;
            mLocationInfo.mVDOP = aData.mVDOP;
            mLocationInfo.mPDOP = aData.mPDOP;
        }
        
        /// <summary>
        /// Combines the latitude and longitude errors into a horizontal RMS, then adds the height
        /// error for a 3D figure. For errors 0.3 and 0.4 with height 1.2, HRMS is 0.5 and
        /// Accuracy3D is sqrt(0.25 + 1.44) = 1.3. A NaN input makes the derived values NaN.
        /// </summary>
        private void UpdateLocationInfo(SentenceDataGST aData)
        {
            mLocationInfo.mHRMS = (float)(Math.Sqrt(aData.mLatitudeErrorMeter * aData.mLatitudeErrorMeter + 
                                                    aData.mLongitudeErrorMeter * aData.mLongitudeErrorMeter));
            mLocationInfo.mVRMS = aData.mHeightErrorMeter;
            mLocationInfo.mAccuracy3D = (float)(Math.Sqrt(mLocationInfo.mHRMS * mLocationInfo.mHRMS + 
                                                          mLocationInfo.mVRMS * mLocationInfo.mVRMS));
            // Resends the position from the last GGA so the new accuracy reaches the map. Nothing
            // is sent while either coordinate is unknown.
            LocationUpdateCallback();
        }

        /// <summary>
        /// Only course and speed are taken from RMC; its time and position are not merged. Knots
        /// become km/h, so 10 knots gives 18.52 km/h.
        /// </summary>
        private void UpdateLocationInfo(SentenceDataRMC aData)
        {
            mLocationInfo.mCourseOverGround = aData.mCourseDeg;
            mLocationInfo.mSpeed = 1.852f * aData.mSpeedKnots;
            HeadingUpdateCallback();
        }
        
        /// <summary>
        /// VTG supplies the true course and km/h directly and overwrites whatever RMC stored last.
        /// </summary>
        private void UpdateLocationInfo(SentenceDataVTG aData)
        {
            mLocationInfo.mCourseOverGround = aData.mCourseTrueDeg;
            mLocationInfo.mSpeed = aData.mSpeedKMPH;
            HeadingUpdateCallback();
        }
        
        /// <summary>
        /// Works on a copy, so the zero substitutes below do not touch the stored state. Both
        /// coordinates must be known, and a missing altitude or RMS value is sent as 0.
        /// </summary>
        private void LocationUpdateCallback()
        {
            LocationInfo locationInfo = GetLocationInfo();
            if (double.IsNaN(locationInfo.mLatitude) || double.IsNaN(locationInfo.mLongitude))
            {
                return;
            }
            
            if (float.IsNaN(locationInfo.mAltitude))
            {
                locationInfo.mAltitude = 0;    
            }
            
            if (float.IsNaN(locationInfo.mHRMS))
            {
                locationInfo.mHRMS = 0;
            }

            if (float.IsNaN(locationInfo.mVRMS))
            {
                locationInfo.mVRMS = 0;
            }
            
            // GpsLocation takes longitude before latitude.
            GpsLocation loc = new GpsLocation(locationInfo.mLongitude, locationInfo.mLatitude, locationInfo.mHRMS,
                                              locationInfo.mAltitude, locationInfo.mVRMS, locationInfo.mFixTimeUTC);
            Map.Instance.OnAdvancedGpsLocationUpdate(loc);
        }

        /// <summary>
        /// Sends the course only when it is known; with a NaN course no call is made.
        /// </summary>
        private void HeadingUpdateCallback()
        {
            LocationInfo locationInfo = GetLocationInfo();
            if (!float.IsNaN(locationInfo.mCourseOverGround))
            {
                Map.Instance.OnAdvancedGpsHeadingUpdate(locationInfo.mCourseOverGround);
            }
        }
        
        /// <summary>
        /// Overwrites satellites by ID within the talker's constellation, then recounts the totals
        /// into mLocationInfo. Satellites that are not in this message keep their previous values.
        /// </summary>
        private void UpdateSatelliteInfo(SentenceDataGSV aData, SatelliteSystemID aSystemID)
        {
            SatelliteSystem satelliteSystem = mSatelliteInfo.GetSatelliteSystem(aSystemID);
            foreach (Satellite satellite in aData.mSatelliteList)
            {
                satelliteSystem.mSatelliteMap[satellite.mID] = satellite;
            }
            
            GetNumSatellites(ref mLocationInfo.mNumSatsInView, ref mLocationInfo.mNumSatsFixed);
        }
        
        /// <summary>
        /// Sums over all five constellations: every stored satellite counts as in view, and those
        /// with an SNR also count as fixed. With three GPS entries, two of them with SNR, and one
        /// GLONASS entry without, the result is 4 in view and 2 fixed.
        /// </summary>
        private void GetNumSatellites(ref int aNumInView, ref int aNumFixed)
        {
            SatelliteSystemID[] systemList = {SatelliteSystemID.GPS, 
                                              SatelliteSystemID.GLONASS,
                                              SatelliteSystemID.BeiDou, 
                                              SatelliteSystemID.Galileo, 
                                              SatelliteSystemID.QZSS}; 
            
            aNumInView = 0;
            aNumFixed = 0;
            
            foreach (SatelliteSystemID systemID in systemList)
            {
                SatelliteSystem satelliteSystem = mSatelliteInfo.GetSatelliteSystem(systemID);
                foreach (int key in satelliteSystem.mSatelliteMap.Keys)
                {
                    Satellite satellite = satelliteSystem.mSatelliteMap[key];
                    aNumInView++;
                    if (!float.IsNaN(satellite.mSNR))
                    {
                        aNumFixed++;   
                    }
                }
            }
        }

        /// <summary>
        /// Reads the first two characters of the ID. Any ID starting with P gives P whatever its
        /// second letter, and IDs shorter than two characters are Unknown.
        /// </summary>
        private TalkerID GetTalkerID(string aMessageID)
        {
            if (aMessageID.Length > 1)
            {
                string talkerID = aMessageID.Substring(0, 2);
                if (talkerID == "GA")
                {
                    return TalkerID.GA;   
                }
                else if (talkerID == "GB")
                {
                    return TalkerID.GB;
                }
                else if (talkerID == "GL")
                {
                    return TalkerID.GL;
                }
                else if (talkerID == "GN")
                {
                    return TalkerID.GN;
                }
                else if (talkerID == "GP")
                {
                    return TalkerID.GP;
                }
                else if (aMessageID[0] == 'P')
                {
                    return TalkerID.P;
                }
                else if (talkerID == "QZ")
                {
                    return TalkerID.QZ;
                }
            }
            return TalkerID.Unknown;
        }

        /// <summary>
        /// The rest of the ID after the talker prefix must equal the type exactly, so GPGSV gives
        /// GSV. The prefix is one character for P and two otherwise, and IDs of four characters or
        /// fewer are Unknown.
        /// </summary>
        private SentenceID GetSentenceID(string aMessageID)
        {
            if (aMessageID.Length > 4)
            {
                int index = aMessageID[0] == 'P' ? 1 : 2;
                string sentenceID = aMessageID.Substring(index);
                if (sentenceID == "GGA")
                {
                    return SentenceID.GGA;   
                }
                else if (sentenceID == "GSA")
                {
                    return SentenceID.GSA;
                }
                else if (sentenceID == "GST")
                {
                    return SentenceID.GST;
                }
                else if (sentenceID == "GSV")
                {
                    return SentenceID.GSV;
                }
                else if (sentenceID == "RMC")
                {
                    return SentenceID.RMC;
                }
                else if (sentenceID == "VTG")
                {
                    return SentenceID.VTG;
                }
                else if (sentenceID == "ZDA")
                {
                    return SentenceID.ZDA;
                }
            }
            return SentenceID.Unknown;
        }
        
        /// <summary>
        /// GN and Unknown fall into the default branch after exc.Assert(false) and come back as
        /// Unknown.
        /// </summary>
        private SatelliteSystemID GetSatelliteSystemID(TalkerID aTalkerID)
        {
            SatelliteSystemID systemID = SatelliteSystemID.Unknown;
            switch (aTalkerID)
            {
                case TalkerID.GA: systemID = SatelliteSystemID.Galileo; break;
                case TalkerID.GB: systemID = SatelliteSystemID.BeiDou; break;
                case TalkerID.GL: systemID = SatelliteSystemID.GLONASS; break;
                case TalkerID.GP: systemID = SatelliteSystemID.GPS; break;
                case TalkerID.P: systemID = SatelliteSystemID.Unknown; break;
                case TalkerID.QZ: systemID = SatelliteSystemID.QZSS; break;
                default: exc.Assert(false); break;
            }
            return systemID;
        }

        /// <summary>
        /// Reads hhmmss with an optional fraction, so 123519.25 gives 12:35:19.250. Without a
        /// fraction, Substring(6) is empty and the milliseconds are 0. The text needs at least six
        /// characters, and parts that fail to parse count as 0.
        /// </summary>
        private DateTime ParseTime(string aTime)
        {
            if (string.IsNullOrEmpty(aTime))
            {
                return DateTime.MinValue;
            }
            string hourStr = aTime.Substring(0, 2);
            int hour = 0;
            int.TryParse(hourStr, out hour);
            string minuteStr = aTime.Substring(2, 2);
            int minute = 0;
            int.TryParse(minuteStr, out minute);
            string secondStr = aTime.Substring(4, 2);
            int second = 0;
            int.TryParse(secondStr, out second);
            string milliSecondStr = aTime.Substring(6);
            float milliSecondFloat = 0;
            float.TryParse(milliSecondStr, NumberStyles.Float, CultureInfo.InvariantCulture, out milliSecondFloat);
            // The fraction becomes truncated milliseconds, so 0.25 gives 250.
            int milliSecond = (int)(1000.0f * milliSecondFloat);
            // GGA and GST carry no date, so today's UTC date from the device is combined with
            // the UTC time of day.
            DateTime todayUTC = DateTime.UtcNow;
            return new DateTime(todayUTC.Year, todayUTC.Month, todayUTC.Day, 
                                hour, minute, second, milliSecond);
        }
        
        /// <summary>
        /// RMC form: the date is ddmmyy with the century set by adding 2000, and the time is hhmmss
        /// with an optional fraction. A blank date or time gives MinValue, which the getters show
        /// as unknown.
        /// </summary>
        private DateTime ParseDateTime(string aDate, string aTime)
        {
            if (string.IsNullOrEmpty(aDate) || string.IsNullOrEmpty(aTime))
            {
                return DateTime.MinValue;
            }
            string dayStr = aDate.Substring(0, 2);
            int day = 0;
            int.TryParse(dayStr, out day);
            string monthStr = aDate.Substring(2, 2);
            int month = 0;
            int.TryParse(monthStr, out month);
            string yearStr = aDate.Substring(4, 2);
            int year = 0;
            int.TryParse(yearStr, out year);
            year += 2000;
            string hourStr = aTime.Substring(0, 2);
            int hour = 0;
            int.TryParse(hourStr, out hour);
            string minuteStr = aTime.Substring(2, 2);
            int minute = 0;
            int.TryParse(minuteStr, out minute);
            string secondStr = aTime.Substring(4, 2);
            int second = 0;
            int.TryParse(secondStr, out second);
            string milliSecondStr = aTime.Substring(6);
            float milliSecondFloat = 0;
            float.TryParse(milliSecondStr, NumberStyles.Float, CultureInfo.InvariantCulture, out milliSecondFloat);
            int milliSecond = (int)(1000.0f * milliSecondFloat);
            return new DateTime(year, month, day, hour, minute, second, milliSecond);
        }
        
        /// <summary>
        /// ZDA form: day, month and year come as separate fields and are used as written. A blank
        /// part gives MinValue.
        /// </summary>
        private DateTime ParseDateTime(string aDay, string aMonth, string aYear, string aTime)
        {
            if (string.IsNullOrEmpty(aDay) || string.IsNullOrEmpty(aMonth) ||
                string.IsNullOrEmpty(aYear) || string.IsNullOrEmpty(aTime))
            {
                return DateTime.MinValue;
            }
            int day = 0;
            int.TryParse(aDay, out day);
            int month = 0;
            int.TryParse(aMonth, out month);
            int year = 0;
            int.TryParse(aYear, out year);
            string hourStr = aTime.Substring(0, 2);
            int hour = 0;
            int.TryParse(hourStr, out hour);
            string minuteStr = aTime.Substring(2, 2);
            int minute = 0;
            int.TryParse(minuteStr, out minute);
            string secondStr = aTime.Substring(4, 2);
            int second = 0;
            int.TryParse(secondStr, out second);
            string milliSecondStr = aTime.Substring(6);
            float milliSecondFloat = 0;
            float.TryParse(milliSecondStr, NumberStyles.Float, CultureInfo.InvariantCulture, out milliSecondFloat);
            int milliSecond = (int)(1000.0f * milliSecondFloat);
            return new DateTime(year, month, day, hour, minute, second, milliSecond);
        }

        /// <summary>
        /// Converts ddmm.mmmm to signed degrees, so 4807.038 with N gives 48 + 7.038 / 60 =
        /// 48.1173. S makes the result negative and any other direction leaves it positive. Blank
        /// input gives NaN.
        /// </summary>
        public static double ParseLatitude(string aLat, string aDirection)
        {
            if (string.IsNullOrEmpty(aLat) || string.IsNullOrEmpty(aDirection))
            {
                return double.NaN;
            }
            string degreeStr = aLat.Substring(0, 2);
            int degree = 0;
            int.TryParse(degreeStr, out degree);
            string minuteStr = aLat.Substring(2);
            double minute = 0;
            double.TryParse(minuteStr, NumberStyles.Float, CultureInfo.InvariantCulture, out minute);
            double latitude = degree + minute / 60;
            if (aDirection.ToUpper() == "S")
            {
                latitude = -latitude;
            }
            return latitude;
        }
        
        /// <summary>
        /// Works like ParseLatitude but with three degree digits, so 01131.000 with E gives 11 + 31
        /// / 60 = 11.5167. W negates the result.
        /// </summary>
        public static double ParseLongitude(string aLon, string aDirection)
        {
            if (string.IsNullOrEmpty(aLon) || string.IsNullOrEmpty(aDirection))
            {
                return double.NaN;
            }
            string degreeStr = aLon.Substring(0, 3);
            int degree = 0;
            int.TryParse(degreeStr, out degree);
            string minuteStr = aLon.Substring(3);
            double minute = 0;
            double.TryParse(minuteStr, NumberStyles.Float, CultureInfo.InvariantCulture, out minute);
            double longitude = degree + minute / 60;
            if (aDirection.ToUpper() == "W")
            {
                longitude = -longitude;
            }
            return longitude;
        }
        #endregion
    };
}

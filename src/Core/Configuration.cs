/*
 * Keeps the app's user settings in memory and stores them as a text file of comma-separated
 * "key,value" lines at the path from FileSysUtils.GetConfigurationFilename. The constructor fills
 * every field from the def constants. Load then reads the file line by line, and ProcessLine hands
 * each line by its key to a typed SetItem overload. After Load sets mIsInitialized, any setter
 * that changes a value calls Save, which rewrites the whole file through typed WriteItem
 * overloads; before that, Save writes nothing. The RTK password goes through Encrypt and Decrypt,
 * so the file holds only its tagged, encrypted form.
 */
using System;
using System.Globalization;

namespace WelvaZo.Core
{
	/// <summary>
	/// An instance is used in two phases: it is built with defaults, and then Load is called.
	/// Setters called between the two change memory only, because Save checks mIsInitialized before
	/// it opens the file.
	/// </summary>
	public class Configuration
	{
		/// <summary>
		/// WriteItem stores Orientation as its underlying number, so Portrait becomes "2", and
		/// SetItem reads it back with a plain cast. These numbers are part of the file format, and
		/// renumbering a member would change the meaning of values already saved.
		/// </summary>
		public enum Orientation
		{
			Unspecified = 0,
			Landscape = 1,
			Portrait = 2
		}

		/// <summary>
		/// LogLevel is stored as its number in the same way as Orientation. SetItem does no range
		/// check, so a file value such as "7" is cast through as a LogLevel that matches none of
		/// the named members.
		/// </summary>
		public enum LogLevel
		{
			Failure = 0,
			Error = 1,
			Warning = 2,
			Information = 3,
			Debug = 4
		}

		/// <summary>
		/// Three settings share this enum: CoordinateInfoViewLocation, ScaleViewLocation and
		/// CompassViewLocation. Each is stored as its number, for example BottomLeft as "3".
		/// </summary>
		public enum ViewLocation
		{
			TopLeft = 0,
			TopCenter = 1,
			TopRight = 2,
			BottomLeft = 3,
			BottomCenter = 4,
			BottomRight = 5,
		}

		/// <summary>
		/// DegreeFormat is stored as its number, 0 to 3, by the DegreeFormat WriteItem overload.
		/// The matching SetItem overload reads it back with a cast.
		/// </summary>
		public enum DegreeFormat
		{
			DegreeHemishpere = 0,
			DMSHemisphere = 1,
			HighPrecisionDegreeHemishpere = 2,
			HighPrecisionDMSHemisphereHigh = 3
		}

		/// <summary>
		/// LinearUnits is stored as 0 or 1, and MapViewLinearUnits starts at Meters (0).
		/// </summary>
		public enum LinearUnits
		{
			Meters = 0,
			Feet = 1
		}

		/// <summary>
		/// AudioFormat is stored as its number, and AttachedAudioFormat defaults to LoFiMP4 (0).
		/// </summary>
		public enum AudioFormat
		{
			LoFiMP4 = 0,
			HiFiMP4 = 1,
			LoFiWAV = 2,
			HiFiWAV = 3,
		}

		public enum ShortcutItem
		{
			AdvGPS = 0,
			Zoom = 1,
			Pan = 2,
		}

		/// <summary>
		/// RtkConfig is a plain holder that GetRtkConfig hands out and SetRtkConfig takes in. Its
		/// mPassword is the decrypted text, while Configuration itself keeps only the output of
		/// Encrypt.
		/// </summary>
		public class RtkConfig
		{
			public bool mEnabled;
			public string mHost;
			public ushort mPort;
			public string mUserName;
			public string mPassword;
			public string mSourceInfo;
			public uint mLocUpdateIntervalSec;

			/// <summary>
			/// IsEqual compares all seven fields; string != compares contents, not references.
			/// SetRtkConfig uses the result to skip encrypting and saving when nothing has changed.
			/// aOther must not be null, because its fields are read without a check.
			/// </summary>
			public bool IsEqual(RtkConfig aOther)
			{
				if (mEnabled != aOther.mEnabled)
					return false;
				if (mHost != aOther.mHost)
					return false;
				if (mPort != aOther.mPort)
					return false;
				if (mUserName != aOther.mUserName)
					return false;
				if (mPassword != aOther.mPassword)
					return false;
				if (mSourceInfo != aOther.mSourceInfo)
					return false;
				if (mLocUpdateIntervalSec != aOther.mLocUpdateIntervalSec)
					return false;
				return true;
			}
		}

		/// <summary>
		/// Each key constant is the literal first field of one file line. ProcessLine matches keys
		/// case-sensitively, so renaming a key makes the value already saved under the old name be
		/// ignored, and that setting falls back to its default.
		/// </summary>
		private const string keyRunNumber = "RunNumber";
		private const string keyAndroidMapDirectory = "AndroidMapDirectory";
		private const string keyLastProModuleAd = "LastProModuleAd";
		private const string keyLastAdvGpsDeviceName = "LastAdvGpsDeviceName";
		private const string keyWarnProModuleNearExpiration = "WarnProModuleNearExpiration";
		private const string keyWarnProModuleExpired = "WarnProModuleExpired";
		private const string keyWarnProModuleRevoked = "WarnProModuleRevoked";
		private const string keyAskAllFileAccessPermission = "AskAllFileAccessPermission";
		private const string keyAskRecordAudioPermission = "AskRecordAudioPermission";
		private const string keyBackgroundColor = "BackgroundColor";
		private const string keyMapOrientation = "MapOrientation";
		private const string keyShowFilename = "ShowFilename";
		private const string keyShowCoordinates = "ShowCoordinates";
		private const string keyShowCoordinatesInProjUnits = "ShowCoordinatesInProjUnits";
		private const string keyCoordinateInfoViewLocation = "CoordinateInfoViewLocation";
		private const string keyLatLonFormat = "LatLonFormat";
		private const string keyMapViewLinearUnits = "MapViewLinearUnits";
		private const string keyShowScale = "ShowScale";
		private const string keyScaleViewLocation = "ScaleViewLocation";
		private const string keyShowCompass = "ShowCompass";
		private const string keyCompassViewLocation = "CompassViewLocation";
		private const string keyShowShortcutBar = "ShowShortcutBar";
		private const string keyShowAdvGpsShortcut = "ShowAdvGpsShortcut";
		private const string keyShowZoomShortcut = "ShowZoomShortcut";
		private const string keyShowPanShortcut = "ShowPanShortcut";
		private const string keyGpsLocationSymbolFilename = "GpsLocationSymbolFilename";
		private const string keyCrosshairFilename = "CrosshairFilename";
		private const string keyShowFeatureLabels = "ShowFeatureLabels";
		private const string keyShaderName = "ShaderName";
		private const string keyEnableHillShading = "EnableHillShading";
		private const string keyDisplayShaderWaterLevel = "DisplayShaderWaterLevel";
		private const string keyShaderWaterLevel = "ShaderWaterLevel";
		private const string keyEnableGpsAsNeeded = "EnableGpsAsNeeded";
		private const string keyBestGpsAccuracy = "BestGpsAccuracy";
		private const string keyShowGpsAccuracy = "ShowGpsAccuracy";
		private const string keyGpsHorzAccThresholdMeter = "GpsHorzAccThresholdMeter";
		private const string keyGpsDiffAgeThresholdSec = "GpsDiffAgeThresholdSec";
		private const string keyAlwaysShowGpsInfo = "AlwaysShowGpsInfo";
		private const string keyShowDistBearing = "ShowDistBearing";
		private const string keyGpsAutoDistanceMeter = "GpsAutoDistanceMeter";
		private const string keyGpsAutoTimeSec = "GpsAutoTimeSec";
		private const string keyGpsAutoSimultaneousTap = "GpsAutoSimultaneousTap";
		private const string keyDefaultGpsPointType = "DefaultGpsPointType";
		private const string keyDefaultGpsLineType = "DefaultGpsLineType";
		private const string keyDefaultGpsAreaType = "DefaultGpsAreaType";
		private const string keyGpsAutoSoundFilename = "GpsAutoSoundFilename";
		private const string keyGpsAveMinHorzAccMeter = "GpsAveMinHorzAccMeter";
		private const string keyGpsAveShowDataPoints = "GpsAveShowDataPoints";
		private const string keyGpsPoleHeightMeter = "GpsPoleHeightMeter";
		private const string keyRtkEnabled = "RtkEnabled";
		private const string keyRtkSourceHost = "RtkSourceHost";
		private const string keyRtkSourcePort = "RtkSourcePort";
		private const string keyRtkSourceUserName = "RtkSourceUserName";
		/// <summary>
		/// The key text written is "RtkSourcePassword", although the value on that line is
		/// Encrypt's tagged output and not the password as typed.
		/// </summary>
		private const string keyRtkSourcePasswordEncrypted = "RtkSourcePassword";
		private const string keyRtkSourceInfo = "RtkSourceInfo";
		private const string keyRtkLocUpdateIntervalSec = "RtkLocUpdateIntervalSec";
		/// <summary>
		/// The value on this line is the single string that IpGpsDeviceConfigList.SaveToXmlString
		/// produced.
		/// </summary>
		private const string keyIpGpsDeviceListXML = "IpGpsDeviceListXML";
		private const string keyAddIndexAttribute = "AddIndexAttribute";
		private const string keyAddTimestampAttribute = "AddTimestampAttribute";
		private const string keyAddGpsAttributes = "AddGpsAttributes";
		private const string keyAddCoordBoundsAttributes = "AddCoordBoundsAttributes";
		private const string keySaveAttachedCameraImages = "SaveAttachedCameraImages";
		private const string keyNotationEditorAutoCap = "NotationEditorAutoCap";
		private const string keyNotationEditorAutoCorrect = "NotationEditorAutoCorrect";
		private const string keyAttachedAudioFormat = "AttachedAudioFormat";
		private const string keyKeepAwake = "KeepAwake";
		private const string keyErrorLogLevel = "ErrorLogLevel";
		private const string keyEnableDeviceDiscovery = "EnableDeviceDiscovery";
		private const string keyEnableAutoSave = "EnableAutoSave";
		private const string keyTrackUsage = "TrackUsage";

		/// <summary>
		/// These defaults are applied in the constructor: the first nine directly, the rest through
		/// SetDefaults. They also show the value a setting keeps when its line is missing from the
		/// file or is skipped.
		/// </summary>
		private const uint defRunNumber = 0;
		private const string defAndroidMapDirectory = "";
		private const string defLastProModuleAd = "";
		private const string defLastAdvGpsDeviceName = "";
		/// <summary>
		/// The three Pro module warnings and both permission prompts start enabled. SetDefaults
		/// does not reset them, so once changed they change only through their own setters or a
		/// loaded file.
		/// </summary>
		private const bool defWarnProModuleNearExpiration = true;
		private const bool defWarnProModuleExpired = true;
		private const bool defWarnProModuleRevoked = true;
		private const bool defAskAllFileAccessPermission = true;
		private const bool defAskRecordAudioPermission = true;
		/// <summary>
		/// Color cannot be a C# const, so this default is a readonly instance field, created once
		/// per Configuration, with the components 248, 248, 248.
		/// </summary>
		private readonly Color defBackgroundColor = new Color(248, 248, 248);
		private const Orientation defMapOrientation = Orientation.Unspecified;
		private const bool defShowFilename = true;
		private const bool defShowCoordinates = true;
		private const bool defShowCoordinatesInProjUnits = false;
		private const ViewLocation defCoordinateInfoViewLocation = ViewLocation.BottomCenter;
		private const DegreeFormat defLatLonFormat = DegreeFormat.DegreeHemishpere;
		private const LinearUnits defMapViewLinearUnits = LinearUnits.Meters;
		private const bool defShowScale = true;
		private const ViewLocation defScaleViewLocation = ViewLocation.BottomLeft;
		private const bool defShowCompass = false;
		private const ViewLocation defCompassViewLocation = ViewLocation.TopRight;
		private const bool defShowShortcutBar = false;
		private const bool defShowAdvGpsShortcut = true;
		private const bool defShowZoomShortcut = true;
		private const bool defShowPanShortcut = true;
		private const string defGpsLocationSymbolFilename = "";
		private const string defCrosshairFilename = "";
		private const bool defShowFeatureLabels = true;
		private const string defShaderName = "Atlas";
		private const bool defEnableHillShading = true;
		private const bool defDisplayShaderWaterLevel = false;
		/// <summary>
		/// The water level starts at 0 and DisplayShaderWaterLevel starts off, so the level has no
		/// visible effect until a user turns the display on.
		/// </summary>
		private const float defShaderWaterLevel = 0f;
		private const bool defEnableGpsAsNeeded = false;
		private const bool defBestGpsAccuracy = true;
		private const bool defShowGpsAccuracy = true;
		private const float defGpsHorzAccThresholdMeter = 20f;
		private const uint defGpsDiffAgeThresholdSec = 60U;
		private const bool defAlwaysShowGpsInfo = false;
		private const bool defShowDistBearing = false;
		private const uint defGpsAutoDistanceMeter = 10U;
		private const uint defGpsAutoTimeSec = 60U;
		private const bool defGpsAutoSimultaneousTap = false;
		/// <summary>
		/// These three defaults use FeatureClass's enums. Like the local enums, they are written to
		/// the file as numbers and cast back on load.
		/// </summary>
		private const FeatureClass.PointFeatureClass defDefaultGpsPointType = FeatureClass.PointFeatureClass.PFC_WAYPOINT;
		private const FeatureClass.LineFeatureClass defDefaultGpsLineType = FeatureClass.LineFeatureClass.LFC_TRACKLOG;
		private const FeatureClass.AreaFeatureClass defDefaultGpsAreaType = FeatureClass.AreaFeatureClass.AFC_UNKNOWN;
		private const string defGpsAutoSoundFilename = "";
		private const uint defGpsAveMinHorzAccMeter = 50U;
		private const bool defGpsAveShowDataPoints = true;
		private const float defGpsPoleHeightMeter = 0f;
		private const bool defRtkEnabled = false;
		private const string defRtkSourceHost = "";
		private const ushort defRtkSourcePort = 0;
		private const string defRtkSourceUserName = "";
		private const string defRtkSourcePasswordEncrypted = "";
		private const string defRtkSourceInfo = "";
		/// <summary>
		/// RTK settings start disabled, with an empty host, port 0 and a location update interval
		/// of 30 seconds.
		/// </summary>
		private const uint defRtkLocUpdateIntervalSec = 30;
		private const string defIpGpsDeviceListXML = "";
		private const bool defAddIndexAttribute = false;
		private const bool defAddTimestampAttribute = false;
		private const bool defAddGpsAttributes = true;
		private const bool defAddCoordBoundsAttributes = false;
		private const bool defSaveAttachedCameraImages = false;
		private const bool defNotationEditorAutoCap = true;
		private const bool defNotationEditorAutoCorrect = true;
		private const AudioFormat defAttachedAudioFormat = AudioFormat.LoFiMP4;
		private const bool defKeepAwake = false;
		private const LogLevel defErrorLogLevel = LogLevel.Error;
		private const bool defEnableDeviceDiscovery = false;
		private const bool defEnableAutoSave = true;
		private const bool defTrackUsage = true;

		/// <summary>
		/// mIsInitialized stays false until Load returns, whether or not the file was read. Save
		/// checks it, so the defaults applied in the constructor never write the file.
		/// </summary>
		private bool mIsInitialized;
		/// <summary>
		/// The nine fields from here to mAskRecordAudioPermission are set only by the constructor,
		/// Load and their own setters. SetDefaults leaves them alone, so a reset keeps the run
		/// count, directories, timestamps and prompt flags.
		/// </summary>
		private uint mRunNumber;
		private string mAndroidMapDirectory;
		private string mLastProModuleAd;
		private string mLastAdvGpsDeviceName;
		private bool mWarnProModuleNearExpiration;
		private bool mWarnProModuleExpired;
		private bool mWarnProModuleRevoked;
		private bool mAskAllFileAccessPermission;
		private bool mAskRecordAudioPermission;
		private Color mBackgroundColor;
		private Orientation mMapOrientation;
		private bool mShowFilename;
		private bool mShowCoordinates;
		private bool mShowCoordinatesInProjUnits;
		private ViewLocation mCoordinateInfoViewLocation;
		private DegreeFormat mLatLonFormat;
		private LinearUnits mMapViewLinearUnits;
		private bool mShowScale;
		private ViewLocation mScaleViewLocation;
		private bool mShowCompass;
		private ViewLocation mCompassViewLocation;
		private bool mShowShortcutBar;
		private bool mShowAdvGpsShortcut;
		private bool mShowZoomShortcut;
		private bool mShowPanShortcut;
		private string mGpsLocationSymbolFilename;
		private string mCrosshairFilename;
		private bool mShowFeatureLabels;
		private string mShaderName;
		private bool mEnableHillShading;
		private bool mDisplayShaderWaterLevel;
		private float mShaderWaterLevel;
		private bool mEnableGpsAsNeeded;
		private bool mBestGpsAccuracy;
		private bool mShowGpsAccuracy;
		private float mGpsHorzAccThresholdMeter;
		private uint mGpsDiffAgeThresholdSec;
		private bool mAlwaysShowGpsInfo;
		private bool mShowDistBearing;
		private uint mGpsAutoDistanceMeter;
		private uint mGpsAutoTimeSec;
		private bool mGpsAutoSimultaneousTap;
		private FeatureClass.PointFeatureClass mDefaultGpsPointType;
		private FeatureClass.LineFeatureClass mDefaultGpsLineType;
		private FeatureClass.AreaFeatureClass mDefaultGpsAreaType;
		private string mGpsAutoSoundFilename;
		private uint mGpsAveMinHorzAccMeter;
		private bool mGpsAveShowDataPoints;
		private float mGpsPoleHeightMeter;
		private bool mRtkEnabled;
		private string mRtkSourceHost;
		private ushort mRtkSourcePort;
		private string mRtkSourceUserName;
		/// <summary>
		/// mRtkSourcePasswordEncrypted holds either "" or a "tag_payload" string from Encrypt. It
		/// is never the plain password.
		/// </summary>
		private string mRtkSourcePasswordEncrypted;
		private string mRtkSourceInfo;
		private uint mRtkLocUpdateIntervalSec;
		/// <summary>
		/// mIpGpsDeviceListXML is the serialized device list. GetIpGpsDeviceList parses a new list
		/// from it on each call, and SetIpGpsDeviceList replaces it.
		/// </summary>
		private string mIpGpsDeviceListXML;
		private bool mAddIndexAttribute;
		private bool mAddTimestampAttribute;
		private bool mAddGpsAttributes;
		private bool mAddCoordBoundsAttributes;
		private bool mSaveAttachedCameraImages;
		private bool mNotationEditorAutoCap;
		private bool mNotationEditorAutoCorrect;
		private AudioFormat mAttachedAudioFormat;
		private bool mKeepAwake;
		private LogLevel mErrorLogLevel;
		private bool mEnableDeviceDiscovery;
		private bool mEnableAutoSave;
		private bool mTrackUsage;

		/// <summary>
		/// The constructor sets the nine fields that SetDefaults skips and then calls SetDefaults
		/// for the rest. mIsInitialized is false at that point, so each setter that SetDefaults
		/// calls updates memory without opening the file.
		/// </summary>
		public Configuration()
		{
			mIsInitialized = false;
			mRunNumber = defRunNumber;
			mAndroidMapDirectory = defAndroidMapDirectory;
			mLastProModuleAd = defLastProModuleAd;
			mLastAdvGpsDeviceName = defLastAdvGpsDeviceName;
			mWarnProModuleNearExpiration = defWarnProModuleNearExpiration;
			mWarnProModuleExpired = defWarnProModuleExpired;
			mWarnProModuleRevoked = defWarnProModuleRevoked;
			mAskAllFileAccessPermission = defAskAllFileAccessPermission;
			mAskRecordAudioPermission = defAskRecordAudioPermission;

			SetDefaults();
		}

		/// <summary>
		/// IsInitialized returns true once Load has run, even when the file was missing or reading
		/// stopped on an exception.
		/// </summary>
		public bool IsInitialized()
		{
			return mIsInitialized;
		}

		/// <summary>
		/// Load reads the configuration file over the current values. It does not reset first, so a
		/// key missing from the file keeps its default. When a key appears on more than one line,
		/// the last line wins, because every line is processed in order.
		/// </summary>
		public void Load()
		{
			TextFile file = new TextFile();

			try
			{
				// If OpenRead returns false, for example when there is no file yet, the loop is
				// skipped and the defaults stand.
				if (file.OpenRead(FileSysUtils.GetConfigurationFilename()))
				{
					// ReadLine replaces fields through ref with a new parse on each pass, and
					// ProcessLine consumes it before the next read.
					StringList fields = new StringList();

					while (ReadLine(file, ref fields))
					{
						ProcessLine(fields);
						fields.Clear();
					}
				}
			}
			catch (Exception e)
			{
				// An exception from any SetItem conversion, such as text that is not a number,
				// ends the loop. Lines read before it keep their parsed values, later lines are
				// never read, and their settings keep their defaults.
				exc.ReportException(e);
			}

			// Close runs on both the normal path and the exception path, because it sits after the
			// try/catch and not inside it.
			file.Close();
			// The flag is set even after a failed read. From here on, every setter that changes a
			// value rewrites the file with the current in-memory state.
			mIsInitialized = true;
		}

		/// <summary>
		/// SetDefaults resets every setting except the nine fields set only in the constructor.
		/// After Load, each property that actually changes calls its own Save, so resetting five
		/// changed settings rewrites the file five times. Settings already at their default cost no
		/// write.
		/// </summary>
		public void SetDefaults()
		{
			BackgroundColor = defBackgroundColor;
			MapOrientation = defMapOrientation;
			ShowFilename = defShowFilename;
			ShowCoordinates = defShowCoordinates;
			ShowCoordinatesInProjUnits = defShowCoordinatesInProjUnits;
			CoordinateInfoViewLocation = defCoordinateInfoViewLocation;
			LatLonFormat = defLatLonFormat;
			MapViewLinearUnits = defMapViewLinearUnits;
			ShowScale = defShowScale;
			ScaleViewLocation = defScaleViewLocation;
			ShowCompass = defShowCompass;
			CompassViewLocation = defCompassViewLocation;
			ShowShortcutBar = defShowShortcutBar;
			ShowAdvGpsShortcut = defShowAdvGpsShortcut;
			ShowZoomShortcut = defShowZoomShortcut;
			ShowPanShortcut = defShowPanShortcut;
			GpsLocationSymbolFilename = defGpsLocationSymbolFilename;
			CrosshairFilename = defCrosshairFilename;
			ShowFeatureLabels = defShowFeatureLabels;
			ShaderName = defShaderName;
			EnableHillShading = defEnableHillShading;
			DisplayShaderWaterLevel = defDisplayShaderWaterLevel;
			ShaderWaterLevel = defShaderWaterLevel;
			EnableGpsAsNeeded = defEnableGpsAsNeeded;
			BestGpsAccuracy = defBestGpsAccuracy;
			ShowGpsAccuracy = defShowGpsAccuracy;
			GpsHorzAccThresholdMeter = defGpsHorzAccThresholdMeter;
			GpsDiffAgeThresholdSec = defGpsDiffAgeThresholdSec;
			AlwaysShowGpsInfo = defAlwaysShowGpsInfo;
			ShowDistBearing = defShowDistBearing;
			GpsAutoDistanceMeter = defGpsAutoDistanceMeter;
			GpsAutoTimeSec = defGpsAutoTimeSec;
			GpsAutoSimultaneousTap = defGpsAutoSimultaneousTap;
			DefaultGpsPointType = defDefaultGpsPointType;
			DefaultGpsLineType = defDefaultGpsLineType;
			DefaultGpsAreaType = defDefaultGpsAreaType;
			GpsAutoSoundFilename = defGpsAutoSoundFilename;
			GpsAveMinHorzAccMeter = defGpsAveMinHorzAccMeter;
			GpsAveShowDataPoints = defGpsAveShowDataPoints;
			GpsPoleHeightMeter = defGpsPoleHeightMeter;
			RtkEnabled = defRtkEnabled;
			RtkSourceHost = defRtkSourceHost;
			RtkSourcePort = defRtkSourcePort;
			RtkSourceUserName = defRtkSourceUserName;
			RtkSourcePasswordEncrypted = defRtkSourcePasswordEncrypted;
			RtkSourceInfo = defRtkSourceInfo;
			RtkLocUpdateIntervalSec = defRtkLocUpdateIntervalSec;
			// The device list XML is assigned to the field directly and not through a setter.
			// Resetting it alone therefore triggers no Save; the cleared value reaches the file
			// with the next Save that another change causes.
			mIpGpsDeviceListXML = defIpGpsDeviceListXML;
			AddIndexAttribute = defAddIndexAttribute;
			AddTimestampAttribute = defAddTimestampAttribute;
			AddGpsAttributes = defAddGpsAttributes;
			AddCoordBoundsAttributes = defAddCoordBoundsAttributes;
			SaveAttachedCameraImages = defSaveAttachedCameraImages;
			NotationEditorAutoCap = defNotationEditorAutoCap;
			NotationEditorAutoCorrect = defNotationEditorAutoCorrect;
			AttachedAudioFormat = defAttachedAudioFormat;
			KeepAwake = defKeepAwake;
			ErrorLogLevel = defErrorLogLevel;
			EnableDeviceDiscovery = defEnableDeviceDiscovery;
			EnableAutoSave = defEnableAutoSave;
			TrackUsage = defTrackUsage;
		}

		/// <summary>
		/// The setter refuses UInt32.MaxValue: assigning 4294967295 keeps the old value and writes
		/// nothing. An incrementing caller therefore stops at 4294967294 instead of wrapping to 0.
		/// </summary>
		public uint RunNumber
		{
			get => mRunNumber;
			set
			{
				if (mRunNumber != value && value < UInt32.MaxValue)
				{
					mRunNumber = value;
					Save();
				}
			}
		}

		/// <summary>
		/// Like every setter below, this one assigns and saves only when the new value differs from
		/// the stored one. Assigning the current value costs no file write, and each real change
		/// rewrites the whole file.
		/// </summary>
		public string AndroidMapDirectory
		{
			get => mAndroidMapDirectory;
			set
			{
				if (mAndroidMapDirectory != value)
				{
					mAndroidMapDirectory = value;
					Save();
				}
			}
		}

		/// <summary>
		/// The timestamp is kept as text in mLastProModuleAd and parsed on every read. Empty or
		/// unparseable text parses to DateTime.MinValue, which the getter replaces with the current
		/// time and stores. A fresh install therefore reports "now" on its first read, and that
		/// time persists once Save is allowed.
		/// </summary>
		public DateTime LastProModuleAd
		{
			get
			{
				DateTime last = StringToDateTime(mLastProModuleAd);
				if (last == DateTime.MinValue)
				{
					// first time running, set to now
					last = DateTime.Now;
					// The value is stored through DateTimeToString, the same text form that
					// StringToDateTime parses back.
					mLastProModuleAd = DateTimeToString(last);
					Save();
				}
				return last;
			}

			// The setter compares value with the stored timestamp after the text round trip, not
			// with an earlier DateTime object. It saves whenever the two differ after parsing.
			set
			{
				if (StringToDateTime(mLastProModuleAd) != value)
				{
					mLastProModuleAd = DateTimeToString(value);
					Save();
				}
			}
		}

		public string LastAdvGpsDeviceName
		{
			get => mLastAdvGpsDeviceName;
			set
			{
				if (mLastAdvGpsDeviceName != value)
				{
					mLastAdvGpsDeviceName = value;
					Save();
				}
			}
		}

		public bool WarnProModuleNearExpiration
		{
			get => mWarnProModuleNearExpiration;
			set
			{
				if (mWarnProModuleNearExpiration != value)
				{
					mWarnProModuleNearExpiration = value;
					Save();
				}
			}
		}

		public bool WarnProModuleExpired
		{
			get => mWarnProModuleExpired;
			set
			{
				if (mWarnProModuleExpired != value)
				{
					mWarnProModuleExpired = value;
					Save();
				}
			}
		}

		public bool WarnProModuleRevoked
		{
			get => mWarnProModuleRevoked;
			set
			{
				if (mWarnProModuleRevoked != value)
				{
					mWarnProModuleRevoked = value;
					Save();
				}
			}
		}

		public bool AskAllFileAccessPermission
		{
			get => mAskAllFileAccessPermission;
			set
			{
				if (mAskAllFileAccessPermission != value)
				{
					mAskAllFileAccessPermission = value;
					Save();
				}
			}
		}

		public bool AskRecordAudioPermission
		{
			get => mAskRecordAudioPermission;
			set
			{
				if (mAskRecordAudioPermission != value)
				{
					mAskRecordAudioPermission = value;
					Save();
				}
			}
		}

		/// <summary>
		/// The change test uses Color.EqualsRGBA instead of ==. The new Color is stored and saved
		/// only when that test reports a difference.
		/// </summary>
		public Color BackgroundColor
		{
			get => mBackgroundColor;
			set
			{
				if (!mBackgroundColor.EqualsRGBA(value))
				{
					mBackgroundColor = value;
					Save();
				}
			}
		}

		public Orientation MapOrientation
		{
			get => mMapOrientation;
			set
			{
				if (mMapOrientation != value)
				{
					mMapOrientation = value;
					Save();
				}
			}
		}

		public bool ShowFilename
		{
			get => mShowFilename;
			set
			{
				if (mShowFilename != value)
				{
					mShowFilename = value;
					Save();
				}
			}
		}

		public bool ShowCoordinates
		{
			get => mShowCoordinates;
			set
			{
				if (mShowCoordinates != value)
				{
					mShowCoordinates = value;
					Save();
				}
			}
		}

		public bool ShowCoordinatesInProjUnits
		{
			get => mShowCoordinatesInProjUnits;
			set
			{
				if (mShowCoordinatesInProjUnits != value)
				{
					mShowCoordinatesInProjUnits = value;
					Save();
				}
			}
		}

		public ViewLocation CoordinateInfoViewLocation
		{
			get => mCoordinateInfoViewLocation;
			set
			{
				if (mCoordinateInfoViewLocation != value)
				{
					mCoordinateInfoViewLocation = value;
					Save();
				}
			}
		}

		public DegreeFormat LatLonFormat
		{
			get => mLatLonFormat;
			set
			{
				if (mLatLonFormat != value)
				{
					mLatLonFormat = value;
					Save();
				}
			}
		}

		public LinearUnits MapViewLinearUnits
		{
			get => mMapViewLinearUnits;
			set
			{
				if (mMapViewLinearUnits != value)
				{
					mMapViewLinearUnits = value;
					Save();
				}
			}
		}

		public bool ShowScale
		{
			get => mShowScale;
			set
			{
				if (mShowScale != value)
				{
					mShowScale = value;
					Save();
				}
			}
		}

		public ViewLocation ScaleViewLocation
		{
			get => mScaleViewLocation;
			set
			{
				if (mScaleViewLocation != value)
				{
					mScaleViewLocation = value;
					Save();
				}
			}
		}

		public bool ShowCompass
		{
			get => mShowCompass;
			set
			{
				if (mShowCompass != value)
				{
					mShowCompass = value;
					Save();
				}
			}
		}

		public ViewLocation CompassViewLocation
		{
			get => mCompassViewLocation;
			set
			{
				if (mCompassViewLocation != value)
				{
					mCompassViewLocation = value;
					Save();
				}
			}
		}

		public bool ShowShortcutBar
		{
			get => mShowShortcutBar;
			set
			{
				if (mShowShortcutBar != value)
				{
					mShowShortcutBar = value;
					Save();
				}
			}
		}

		public bool ShowAdvGpsShortcut
		{
			get => mShowAdvGpsShortcut;
			set
			{
				if (mShowAdvGpsShortcut != value)
				{
					mShowAdvGpsShortcut = value;
					Save();
				}
			}
		}

		public bool ShowZoomShortcut
		{
			get => mShowZoomShortcut;
			set
			{
				if (mShowZoomShortcut != value)
				{
					mShowZoomShortcut = value;
					Save();
				}
			}
		}

		public bool ShowPanShortcut
		{
			get => mShowPanShortcut;
			set
			{
				if (mShowPanShortcut != value)
				{
					mShowPanShortcut = value;
					Save();
				}
			}
		}

		public string GpsLocationSymbolFilename
		{
			get => mGpsLocationSymbolFilename;
			set
			{
				if (mGpsLocationSymbolFilename != value)
				{
					mGpsLocationSymbolFilename = value;
					Save();
				}
			}
		}

		public string CrosshairFilename
		{
			get => mCrosshairFilename;
			set
			{
				if (mCrosshairFilename != value)
				{
					mCrosshairFilename = value;
					Save();
				}
			}
		}

		public bool ShowFeatureLabels
		{
			get => mShowFeatureLabels;
			set
			{
				if (mShowFeatureLabels != value)
				{
					mShowFeatureLabels = value;
					Save();
				}
			}
		}

		public string ShaderName
		{
			get => mShaderName;
			set
			{
				if (mShaderName != value)
				{
					mShaderName = value;
					Save();
				}
			}
		}

		public bool EnableHillShading
		{
			get => mEnableHillShading;
			set
			{
				if (mEnableHillShading != value)
				{
					mEnableHillShading = value;
					Save();
				}
			}
		}

		public bool DisplayShaderWaterLevel
		{
			get => mDisplayShaderWaterLevel;
			set
			{
				if (mDisplayShaderWaterLevel != value)
				{
					mDisplayShaderWaterLevel = value;
					Save();
				}
			}
		}

		/// <summary>
		/// The float comparison is exact, so any difference in the stored value, however small,
		/// causes a Save.
		/// </summary>
		public float ShaderWaterLevel
		{
			get => mShaderWaterLevel;
			set
			{
				if (mShaderWaterLevel != value)
				{
					mShaderWaterLevel = value;
					Save();
				}
			}
		}

		public bool EnableGpsAsNeeded
		{
			get => mEnableGpsAsNeeded;
			set
			{
				if (mEnableGpsAsNeeded != value)
				{
					mEnableGpsAsNeeded = value;
					Save();
				}
			}
		}

		public bool BestGpsAccuracy
		{
			get => mBestGpsAccuracy;
			set
			{
				if (mBestGpsAccuracy != value)
				{
					mBestGpsAccuracy = value;
					Save();
				}
			}
		}

		public bool ShowGpsAccuracy
		{
			get => mShowGpsAccuracy;
			set
			{
				if (mShowGpsAccuracy != value)
				{
					mShowGpsAccuracy = value;
					Save();
				}
			}
		}

		/// <summary>
		/// This threshold is a float in meters, default 20. WriteItem stores it with the invariant
		/// culture, so 20.5 is written as "20.5" on every device.
		/// </summary>
		public float GpsHorzAccThresholdMeter
		{
			get => mGpsHorzAccThresholdMeter;
			set
			{
				if (mGpsHorzAccThresholdMeter != value)
				{
					mGpsHorzAccThresholdMeter = value;
					Save();
				}
			}
		}

		/// <summary>
		/// This is a whole number of seconds, default 60. It is stored as a plain uint line such as
		/// "GpsDiffAgeThresholdSec,60".
		/// </summary>
		public uint GpsDiffAgeThresholdSec
		{
			get => mGpsDiffAgeThresholdSec;
			set
			{
				if (mGpsDiffAgeThresholdSec != value)
				{
					mGpsDiffAgeThresholdSec = value;
					Save();
				}
			}
		}

		public bool AlwaysShowGpsInfo
		{
			get => mAlwaysShowGpsInfo;
			set
			{
				if (AlwaysShowGpsInfo != value)
				{
					mAlwaysShowGpsInfo = value;
					Save();
				}
			}
		}

		public bool ShowDistBearing
		{
			get => mShowDistBearing;
			set
			{
				if (ShowDistBearing != value)
				{
					mShowDistBearing = value;
					Save();
				}
			}
		}

		public uint GpsAutoDistanceMeter
		{
			get => mGpsAutoDistanceMeter;
			set
			{
				if (mGpsAutoDistanceMeter != value)
				{
					mGpsAutoDistanceMeter = value;
					Save();
				}
			}
		}

		public uint GpsAutoTimeSec
		{
			get => mGpsAutoTimeSec;
			set
			{
				if (mGpsAutoTimeSec != value)
				{
					mGpsAutoTimeSec = value;
					Save();
				}
			}
		}

		public bool GpsAutoSimultaneousTap
		{
			get => mGpsAutoSimultaneousTap;
			set
			{
				if (mGpsAutoSimultaneousTap != value)
				{
					mGpsAutoSimultaneousTap = value;
					Save();
				}
			}
		}

		/// <summary>
		/// The three default GPS feature types are FeatureClass enums, stored as numbers. A number
		/// the enum does not define is cast through on load.
		/// </summary>
		public FeatureClass.PointFeatureClass DefaultGpsPointType
		{
			get => mDefaultGpsPointType;
			set
			{
				if (mDefaultGpsPointType != value)
				{
					mDefaultGpsPointType = value;
					Save();
				}
			}
		}

		public FeatureClass.LineFeatureClass DefaultGpsLineType
		{
			get => mDefaultGpsLineType;
			set
			{
				if (mDefaultGpsLineType != value)
				{
					mDefaultGpsLineType = value;
					Save();
				}
			}
		}

		public FeatureClass.AreaFeatureClass DefaultGpsAreaType
		{
			get => mDefaultGpsAreaType;
			set
			{
				if (mDefaultGpsAreaType != value)
				{
					mDefaultGpsAreaType = value;
					Save();
				}
			}
		}


		public string GpsAutoSoundFilename
		{
			get => mGpsAutoSoundFilename;
			set
			{
				if (mGpsAutoSoundFilename != value)
				{
					mGpsAutoSoundFilename = value;
					Save();
				}
			}
		}

		public uint GpsAveMinHorzAccMeter
		{
			get => mGpsAveMinHorzAccMeter;
			set
			{
				if (mGpsAveMinHorzAccMeter != value)
				{
					mGpsAveMinHorzAccMeter = value;
					Save();
				}
			}
		}

		public bool GpsAveShowDataPoints
		{
			get => mGpsAveShowDataPoints;
			set
			{
				if (mGpsAveShowDataPoints != value)
				{
					mGpsAveShowDataPoints = value;
					Save();
				}
			}
		}

		public float GpsPoleHeightMeter
		{
			get => mGpsPoleHeightMeter;
			set
			{
				if (mGpsPoleHeightMeter != value)
				{
					mGpsPoleHeightMeter = value;
					Save();
				}
			}
		}

		/// <summary>
		/// With no access modifier these RTK properties are private; SetDefaults is the only code
		/// that uses them. Other code reads and changes RTK settings as one group through
		/// GetRtkConfig and SetRtkConfig.
		/// </summary>
		bool RtkEnabled
		{
			get => mRtkEnabled;
			set
			{
				if (mRtkEnabled != value)
				{
					mRtkEnabled = value;
					Save();
				}
			}
		}

		string RtkSourceHost
		{
			get => mRtkSourceHost;
			set
			{
				if (mRtkSourceHost != value)
				{
					mRtkSourceHost = value;
					Save();
				}
			}
		}

		ushort RtkSourcePort
		{
			get => mRtkSourcePort;
			set
			{
				if (mRtkSourcePort != value)
				{
					mRtkSourcePort = value;
					Save();
				}
			}
		}

		string RtkSourceUserName
		{
			get => mRtkSourceUserName;
			set
			{
				if (mRtkSourceUserName != value)
				{
					mRtkSourceUserName = value;
					Save();
				}
			}
		}

		/// <summary>
		/// This setter takes text that is already encrypted. SetDefaults puts "" here, which
		/// Decrypt turns back into an empty password.
		/// </summary>
		string RtkSourcePasswordEncrypted
		{
			get => mRtkSourcePasswordEncrypted;
			set
			{
				if (mRtkSourcePasswordEncrypted != value)
				{
					mRtkSourcePasswordEncrypted = value;
					Save();
				}
			}
		}

		string RtkSourceInfo
		{
			get => mRtkSourceInfo;
			set
			{
				if (mRtkSourceInfo != value)
				{
					mRtkSourceInfo = value;
					Save();
				}
			}
		}

		uint RtkLocUpdateIntervalSec
		{
			get => mRtkLocUpdateIntervalSec;
			set
			{
				if (mRtkLocUpdateIntervalSec != value)
				{
					mRtkLocUpdateIntervalSec = value;
					Save();
				}
			}
		}

		/// <summary>
		/// GetRtkConfig builds a new RtkConfig from the fields on each call, with the password
		/// decrypted. Changing the returned object has no effect here until it is passed to
		/// SetRtkConfig.
		/// </summary>
		public RtkConfig GetRtkConfig()
		{
			RtkConfig config = new RtkConfig();

			config.mEnabled = mRtkEnabled;
			config.mHost = mRtkSourceHost;
			config.mPort = mRtkSourcePort;
			config.mUserName = mRtkSourceUserName;
			// Decrypt returns "" for empty text, for text without an underscore and for an unknown
			// tag. An unreadable stored password therefore comes back as empty, not as an error.
			config.mPassword = Decrypt(mRtkSourcePasswordEncrypted);
			config.mSourceInfo = mRtkSourceInfo;
			config.mLocUpdateIntervalSec = mRtkLocUpdateIntervalSec;

			return config;
		}

		/// <summary>
		/// SetRtkConfig writes all seven fields directly, not through the private setters. The
		/// result is a single Save, not up to seven.
		/// </summary>
		public void SetRtkConfig(RtkConfig aConfig)
		{
			RtkConfig myCurrConfig = GetRtkConfig();

			// The comparison uses GetRtkConfig's decrypted password, so equality depends on the
			// password text and not on its encrypted form. aConfig must not be null.
			if (!aConfig.IsEqual(myCurrConfig))
			{
				mRtkEnabled = aConfig.mEnabled;
				mRtkSourceHost = aConfig.mHost;
				mRtkSourcePort = aConfig.mPort;
				mRtkSourceUserName = aConfig.mUserName;
				// The password is encrypted again whenever any RTK field changes, including when
				// the password itself is unchanged.
				mRtkSourcePasswordEncrypted = Encrypt(aConfig.mPassword);
				mRtkSourceInfo = aConfig.mSourceInfo;
				mRtkLocUpdateIntervalSec = aConfig.mLocUpdateIntervalSec;
				Save();
			}
		}

		/// <summary>
		/// GetIpGpsDeviceList returns a new list on each call. Empty XML gives an empty list
		/// without parsing. If LoadFromXmlString fails, exc.Assert(false) is called and the list
		/// object is still returned.
		/// </summary>
		public IpGpsDeviceConfigList GetIpGpsDeviceList()
		{
			IpGpsDeviceConfigList deviceList = new IpGpsDeviceConfigList();

			if (!string.IsNullOrEmpty(mIpGpsDeviceListXML) && !deviceList.LoadFromXmlString(mIpGpsDeviceListXML))
				exc.Assert(false);

			return deviceList;
		}

		/// <summary>
		/// SetIpGpsDeviceList compares serialized XML strings. A list that serializes to the stored
		/// text causes no Save, even when it is a different object.
		/// </summary>
		public void SetIpGpsDeviceList(IpGpsDeviceConfigList aDeviceList)
		{
			string newList = aDeviceList.SaveToXmlString();

			if (mIpGpsDeviceListXML != newList)
			{
				mIpGpsDeviceListXML = newList;
				Save();
			}
		}

		public bool AddIndexAttribute
		{
			get => mAddIndexAttribute;
			set
			{
				if (mAddIndexAttribute != value)
				{
					mAddIndexAttribute = value;
					Save();
				}
			}
		}

		public bool AddTimestampAttribute
		{
			get => mAddTimestampAttribute;
			set
			{
				if (mAddTimestampAttribute != value)
				{
					mAddTimestampAttribute = value;
					Save();
				}
			}
		}

		public bool AddGpsAttributes
		{
			get => mAddGpsAttributes;
			set
			{
				if (mAddGpsAttributes != value)
				{
					mAddGpsAttributes = value;
					Save();
				}
			}
		}

		public bool AddCoordBoundsAttributes
		{
			get => mAddCoordBoundsAttributes;
			set
			{
				if (mAddCoordBoundsAttributes != value)
				{
					mAddCoordBoundsAttributes = value;
					Save();
				}
			}
		}

		public bool SaveAttachedCameraImages
		{
			get => mSaveAttachedCameraImages;
			set
			{
				if (mSaveAttachedCameraImages != value)
				{
					mSaveAttachedCameraImages = value;
					Save();
				}
			}
		}

		public bool NotationEditorAutoCap
		{
			get => mNotationEditorAutoCap;
			set
			{
				if (mNotationEditorAutoCap != value)
				{
					mNotationEditorAutoCap = value;
					Save();
				}
			}
		}

		public bool NotationEditorAutoCorrect
		{
			get => mNotationEditorAutoCorrect;
			set
			{
				if (mNotationEditorAutoCorrect != value)
				{
					mNotationEditorAutoCorrect = value;
					Save();
				}
			}
		}

		public AudioFormat AttachedAudioFormat
		{
			get => mAttachedAudioFormat;
			set
			{
				if (mAttachedAudioFormat != value)
				{
					mAttachedAudioFormat = value;
					Save();
				}
			}
		}

		public bool KeepAwake
		{
			get => mKeepAwake;
			set
			{
				if (mKeepAwake != value)
				{
					mKeepAwake = value;
					Save();
				}
			}
		}

		public LogLevel ErrorLogLevel
		{
			get => mErrorLogLevel;
			set
			{
				if (mErrorLogLevel != value)
				{
					mErrorLogLevel = value;
					Save();
				}
			}
		}

		public bool EnableDeviceDiscovery
		{
			get => mEnableDeviceDiscovery;
			set
			{
				if (mEnableDeviceDiscovery != value)
				{
					mEnableDeviceDiscovery = value;
					Save();
				}
			}
		}

		public bool EnableAutoSave
		{
			get => mEnableAutoSave;
			set
			{
				if (mEnableAutoSave != value)
				{
					mEnableAutoSave = value;
					Save();
				}
			}
		}

		public bool TrackUsage
		{
			get => mTrackUsage;
			set
			{
				if (mTrackUsage != value)
				{
					mTrackUsage = value;
					Save();
				}
			}
		}

		/// <summary>
		/// Save rewrites the whole file with every setting in a fixed order, one line per key. Load
		/// matches lines by key, so the order does not matter when reading. Adding a setting needs
		/// a key, a default, a field, a WriteItem line here and a ProcessLine branch; without the
		/// last two, the value is lost on restart.
		/// </summary>
		private void Save()
		{
			if (mIsInitialized)
			{
				TextFile file = new TextFile();

				try
				{
					// The file is opened through TextFile.OpenWrite with false as its second
					// argument. When the open fails, nothing is written and the file is only
					// closed.
					if (file.OpenWrite(FileSysUtils.GetConfigurationFilename(), false))
					{
						// The WriteItem overload is chosen by the static type of each field, and
						// that type fixes the text format the matching SetItem overload expects.
						// For example, mRtkSourcePort is a ushort in both directions.
						WriteItem(file, keyRunNumber, mRunNumber);
						WriteItem(file, keyAndroidMapDirectory, mAndroidMapDirectory);
						WriteItem(file, keyLastProModuleAd, mLastProModuleAd);
						WriteItem(file, keyLastAdvGpsDeviceName, mLastAdvGpsDeviceName);
						WriteItem(file, keyWarnProModuleNearExpiration, mWarnProModuleNearExpiration);
						WriteItem(file, keyWarnProModuleExpired, mWarnProModuleExpired);
						WriteItem(file, keyWarnProModuleRevoked, mWarnProModuleRevoked);
						WriteItem(file, keyAskAllFileAccessPermission, mAskAllFileAccessPermission);
						WriteItem(file, keyAskRecordAudioPermission, mAskRecordAudioPermission);
						WriteItem(file, keyBackgroundColor, mBackgroundColor);
						WriteItem(file, keyMapOrientation, mMapOrientation);
						WriteItem(file, keyShowFilename, mShowFilename);
						WriteItem(file, keyShowCoordinates, mShowCoordinates);
						WriteItem(file, keyShowCoordinatesInProjUnits, mShowCoordinatesInProjUnits);
						WriteItem(file, keyCoordinateInfoViewLocation, mCoordinateInfoViewLocation);
						WriteItem(file, keyLatLonFormat, mLatLonFormat);
						WriteItem(file, keyMapViewLinearUnits, mMapViewLinearUnits);
						WriteItem(file, keyShowScale, mShowScale);
						WriteItem(file, keyScaleViewLocation, mScaleViewLocation);
						WriteItem(file, keyShowCompass, mShowCompass);
						WriteItem(file, keyCompassViewLocation, mCompassViewLocation);
						WriteItem(file, keyShowShortcutBar, mShowShortcutBar);
						WriteItem(file, keyShowAdvGpsShortcut, mShowAdvGpsShortcut);
						WriteItem(file, keyShowZoomShortcut, mShowZoomShortcut);
						WriteItem(file, keyShowPanShortcut, mShowPanShortcut);
						WriteItem(file, keyGpsLocationSymbolFilename, mGpsLocationSymbolFilename);
						WriteItem(file, keyCrosshairFilename, mCrosshairFilename);
						WriteItem(file, keyShowFeatureLabels, mShowFeatureLabels);
						WriteItem(file, keyShaderName, mShaderName);
						WriteItem(file, keyEnableHillShading, mEnableHillShading);
						WriteItem(file, keyDisplayShaderWaterLevel, mDisplayShaderWaterLevel);
						WriteItem(file, keyShaderWaterLevel, mShaderWaterLevel);
						WriteItem(file, keyEnableGpsAsNeeded, mEnableGpsAsNeeded);
						WriteItem(file, keyBestGpsAccuracy, mBestGpsAccuracy);
						WriteItem(file, keyShowGpsAccuracy, mShowGpsAccuracy);
						WriteItem(file, keyGpsHorzAccThresholdMeter, mGpsHorzAccThresholdMeter);
						WriteItem(file, keyGpsDiffAgeThresholdSec, mGpsDiffAgeThresholdSec);
						WriteItem(file, keyAlwaysShowGpsInfo, mAlwaysShowGpsInfo);
						WriteItem(file, keyShowDistBearing, mShowDistBearing);
						WriteItem(file, keyGpsAutoDistanceMeter, mGpsAutoDistanceMeter);
						WriteItem(file, keyGpsAutoTimeSec, mGpsAutoTimeSec);
						WriteItem(file, keyGpsAutoSimultaneousTap, mGpsAutoSimultaneousTap);
						WriteItem(file, keyDefaultGpsPointType, mDefaultGpsPointType);
						WriteItem(file, keyDefaultGpsLineType, mDefaultGpsLineType);
						WriteItem(file, keyDefaultGpsAreaType, mDefaultGpsAreaType);
						WriteItem(file, keyGpsAutoSoundFilename, mGpsAutoSoundFilename);
						WriteItem(file, keyGpsAveMinHorzAccMeter, mGpsAveMinHorzAccMeter);
						WriteItem(file, keyGpsAveShowDataPoints, mGpsAveShowDataPoints);
						WriteItem(file, keyGpsPoleHeightMeter, mGpsPoleHeightMeter);
						WriteItem(file, keyRtkEnabled, mRtkEnabled);
						WriteItem(file, keyRtkSourceHost, mRtkSourceHost);
						WriteItem(file, keyRtkSourcePort, mRtkSourcePort);
						WriteItem(file, keyRtkSourceUserName, mRtkSourceUserName);
						WriteItem(file, keyRtkSourcePasswordEncrypted, mRtkSourcePasswordEncrypted);
						WriteItem(file, keyRtkSourceInfo, mRtkSourceInfo);
						WriteItem(file, keyRtkLocUpdateIntervalSec, mRtkLocUpdateIntervalSec);
						WriteItem(file, keyIpGpsDeviceListXML, mIpGpsDeviceListXML);
						WriteItem(file, keyAddIndexAttribute, mAddIndexAttribute);
						WriteItem(file, keyAddTimestampAttribute, mAddTimestampAttribute);
						WriteItem(file, keyAddGpsAttributes, mAddGpsAttributes);
						WriteItem(file, keyAddCoordBoundsAttributes, mAddCoordBoundsAttributes);
						WriteItem(file, keySaveAttachedCameraImages, mSaveAttachedCameraImages);
						WriteItem(file, keyNotationEditorAutoCap, mNotationEditorAutoCap);
						WriteItem(file, keyNotationEditorAutoCorrect, mNotationEditorAutoCorrect);
						WriteItem(file, keyAttachedAudioFormat, mAttachedAudioFormat);
						WriteItem(file, keyKeepAwake, mKeepAwake);
						WriteItem(file, keyErrorLogLevel, mErrorLogLevel);
						WriteItem(file, keyEnableDeviceDiscovery, mEnableDeviceDiscovery);
						WriteItem(file, keyEnableAutoSave, mEnableAutoSave);
						WriteItem(file, keyTrackUsage, mTrackUsage);
					}
				}
				catch (Exception e)
				{
					// Exceptions while writing are reported and not thrown, so a setter whose Save
					// fails still keeps its new value in memory.
					exc.ReportException(e);
				}

				file.Close();
			}
		}

		/// <summary>
		/// ReadLine returns false once TextFile.ReadLine gives null. Otherwise it splits the line
		/// on commas with ParseDelimitedString and replaces aFields with the result.
		/// </summary>
		private bool ReadLine(TextFile aFile, ref StringList aFields)
		{
			string line = aFile.ReadLine();

			if (line != null)
			{
				aFields = StringUtils.ParseDelimitedString(line, ',', false, false, false, true);
				return true;
			}

			return false;
		}

		/// <summary>
		/// A line needs a key and at least one value, or it is skipped. Keys matching no constant
		/// fall through every branch and are ignored. The chosen SetItem then checks the exact
		/// field count for its type.
		/// </summary>
		private void ProcessLine(StringList aFields)
		{
			if (aFields.Count < 2)
				return;

			string key = aFields[0];

			// String.Compare with two strings returns 0 only on a match. It is case-sensitive, so
			// "runnumber" matches none of the keys.
			if (String.Compare(key, keyRunNumber) == 0)
				SetItem(aFields, ref mRunNumber);
			else if (String.Compare(key, keyAndroidMapDirectory) == 0)
				SetItem(aFields, ref mAndroidMapDirectory);
			else if (String.Compare(key, keyLastProModuleAd) == 0)
				SetItem(aFields, ref mLastProModuleAd);
			else if (String.Compare(key, keyLastAdvGpsDeviceName) == 0)
				SetItem(aFields, ref mLastAdvGpsDeviceName);
			else if (String.Compare(key, keyWarnProModuleNearExpiration) == 0)
				SetItem(aFields, ref mWarnProModuleNearExpiration);
			else if (String.Compare(key, keyWarnProModuleExpired) == 0)
				SetItem(aFields, ref mWarnProModuleExpired);
			else if (String.Compare(key, keyWarnProModuleRevoked) == 0)
				SetItem(aFields, ref mWarnProModuleRevoked);
			else if (String.Compare(key, keyAskAllFileAccessPermission) == 0)
				SetItem(aFields, ref mAskAllFileAccessPermission);
			else if (String.Compare(key, keyAskRecordAudioPermission) == 0)
				SetItem(aFields, ref mAskRecordAudioPermission);
			else if (String.Compare(key, keyBackgroundColor) == 0)
				SetItem(aFields, ref mBackgroundColor);
			else if (String.Compare(key, keyMapOrientation) == 0)
				SetItem(aFields, ref mMapOrientation);
			else if (String.Compare(key, keyShowFilename) == 0)
				SetItem(aFields, ref mShowFilename);
			else if (String.Compare(key, keyShowCoordinates) == 0)
				SetItem(aFields, ref mShowCoordinates);
			else if (String.Compare(key, keyShowCoordinatesInProjUnits) == 0)
				SetItem(aFields, ref mShowCoordinatesInProjUnits);
			else if (String.Compare(key, keyCoordinateInfoViewLocation) == 0)
				SetItem(aFields, ref mCoordinateInfoViewLocation);
			else if (String.Compare(key, keyLatLonFormat) == 0)
				SetItem(aFields, ref mLatLonFormat);
			else if (String.Compare(key, keyMapViewLinearUnits) == 0)
				SetItem(aFields, ref mMapViewLinearUnits);
			else if (String.Compare(key, keyShowScale) == 0)
				SetItem(aFields, ref mShowScale);
			else if (String.Compare(key, keyScaleViewLocation) == 0)
				SetItem(aFields, ref mScaleViewLocation);
			else if (String.Compare(key, keyShowCompass) == 0)
				SetItem(aFields, ref mShowCompass);
			else if (String.Compare(key, keyCompassViewLocation) == 0)
				SetItem(aFields, ref mCompassViewLocation);
			else if (String.Compare(key, keyShowShortcutBar) == 0)
				SetItem(aFields, ref mShowShortcutBar);
			else if (String.Compare(key, keyShowAdvGpsShortcut) == 0)
				SetItem(aFields, ref mShowAdvGpsShortcut);
			else if (String.Compare(key, keyShowZoomShortcut) == 0)
				SetItem(aFields, ref mShowZoomShortcut);
			else if (String.Compare(key, keyShowPanShortcut) == 0)
				SetItem(aFields, ref mShowPanShortcut);
			else if (String.Compare(key, keyGpsLocationSymbolFilename) == 0)
				SetItem(aFields, ref mGpsLocationSymbolFilename);
			else if (String.Compare(key, keyCrosshairFilename) == 0)
				SetItem(aFields, ref mCrosshairFilename);
			else if (String.Compare(key, keyShowFeatureLabels) == 0)
				SetItem(aFields, ref mShowFeatureLabels);
			else if (String.Compare(key, keyShaderName) == 0)
				SetItem(aFields, ref mShaderName);
			else if (String.Compare(key, keyEnableHillShading) == 0)
				SetItem(aFields, ref mEnableHillShading);
			else if (String.Compare(key, keyDisplayShaderWaterLevel) == 0)
				SetItem(aFields, ref mDisplayShaderWaterLevel);
			else if (String.Compare(key, keyShaderWaterLevel) == 0)
				SetItem(aFields, ref mShaderWaterLevel);
			else if (String.Compare(key, keyEnableGpsAsNeeded) == 0)
				SetItem(aFields, ref mEnableGpsAsNeeded);
			else if (String.Compare(key, keyBestGpsAccuracy) == 0)
				SetItem(aFields, ref mBestGpsAccuracy);
			else if (String.Compare(key, keyShowGpsAccuracy) == 0)
				SetItem(aFields, ref mShowGpsAccuracy);
			else if (String.Compare(key, keyGpsHorzAccThresholdMeter) == 0)
				SetItem(aFields, ref mGpsHorzAccThresholdMeter);
			else if (String.Compare(key, keyGpsDiffAgeThresholdSec) == 0)
				SetItem(aFields, ref mGpsDiffAgeThresholdSec);
			else if (String.Compare(key, keyAlwaysShowGpsInfo) == 0)
				SetItem(aFields, ref mAlwaysShowGpsInfo);
			else if (String.Compare(key, keyShowDistBearing) == 0)
				SetItem(aFields, ref mShowDistBearing);
			else if (String.Compare(key, keyGpsAutoDistanceMeter) == 0)
				SetItem(aFields, ref mGpsAutoDistanceMeter);
			else if (String.Compare(key, keyGpsAutoTimeSec) == 0)
				SetItem(aFields, ref mGpsAutoTimeSec);
			else if (String.Compare(key, keyGpsAutoSimultaneousTap) == 0)
				SetItem(aFields, ref mGpsAutoSimultaneousTap);
			else if (String.Compare(key, keyDefaultGpsPointType) == 0)
				SetItem(aFields, ref mDefaultGpsPointType);
			else if (String.Compare(key, keyDefaultGpsLineType) == 0)
				SetItem(aFields, ref mDefaultGpsLineType);
			else if (String.Compare(key, keyDefaultGpsAreaType) == 0)
				SetItem(aFields, ref mDefaultGpsAreaType);
			else if (String.Compare(key, keyGpsAutoSoundFilename) == 0)
				SetItem(aFields, ref mGpsAutoSoundFilename);
			else if (String.Compare(key, keyGpsAveMinHorzAccMeter) == 0)
				SetItem(aFields, ref mGpsAveMinHorzAccMeter);
			else if (String.Compare(key, keyGpsAveShowDataPoints) == 0)
				SetItem(aFields, ref mGpsAveShowDataPoints);
			else if (String.Compare(key, keyGpsPoleHeightMeter) == 0)
				SetItem(aFields, ref mGpsPoleHeightMeter);
			else if (String.Compare(key, keyRtkEnabled) == 0)
				SetItem(aFields, ref mRtkEnabled);
			else if (String.Compare(key, keyRtkSourceHost) == 0)
				SetItem(aFields, ref mRtkSourceHost);
			else if (String.Compare(key, keyRtkSourcePort) == 0)
				SetItem(aFields, ref mRtkSourcePort);
			else if (String.Compare(key, keyRtkSourceUserName) == 0)
				SetItem(aFields, ref mRtkSourceUserName);
			else if (String.Compare(key, keyRtkSourcePasswordEncrypted) == 0)
				SetItem(aFields, ref mRtkSourcePasswordEncrypted);
			else if (String.Compare(key, keyRtkSourceInfo) == 0)
				SetItem(aFields, ref mRtkSourceInfo);
			else if (String.Compare(key, keyRtkLocUpdateIntervalSec) == 0)
				SetItem(aFields, ref mRtkLocUpdateIntervalSec);
			else if (String.Compare(key, keyIpGpsDeviceListXML) == 0)
				SetItem(aFields, ref mIpGpsDeviceListXML);
			else if (String.Compare(key, keyAddIndexAttribute) == 0)
				SetItem(aFields, ref mAddIndexAttribute);
			else if (String.Compare(key, keyAddTimestampAttribute) == 0)
				SetItem(aFields, ref mAddTimestampAttribute);
			else if (String.Compare(key, keyAddGpsAttributes) == 0)
				SetItem(aFields, ref mAddGpsAttributes);
			else if (String.Compare(key, keyAddCoordBoundsAttributes) == 0)
				SetItem(aFields, ref mAddCoordBoundsAttributes);
			else if (String.Compare(key, keySaveAttachedCameraImages) == 0)
				SetItem(aFields, ref mSaveAttachedCameraImages);
			else if (String.Compare(key, keyNotationEditorAutoCap) == 0)
				SetItem(aFields, ref mNotationEditorAutoCap);
			else if (String.Compare(key, keyNotationEditorAutoCorrect) == 0)
				SetItem(aFields, ref mNotationEditorAutoCorrect);
			else if (String.Compare(key, keyAttachedAudioFormat) == 0)
				SetItem(aFields, ref mAttachedAudioFormat);
			else if (String.Compare(key, keyKeepAwake) == 0)
				SetItem(aFields, ref mKeepAwake);
			else if (String.Compare(key, keyErrorLogLevel) == 0)
				SetItem(aFields, ref mErrorLogLevel);
			else if (String.Compare(key, keyEnableDeviceDiscovery) == 0)
				SetItem(aFields, ref mEnableDeviceDiscovery);
			else if (String.Compare(key, keyEnableAutoSave) == 0)
				SetItem(aFields, ref mEnableAutoSave);
			else if (String.Compare(key, keyTrackUsage) == 0)
				SetItem(aFields, ref mTrackUsage);
		}

		/// <summary>
		/// The bool overload needs exactly two fields. Convert.ToBoolean accepts "True" or "False"
		/// in any letter case, as bool.ToString writes them. Any other text throws FormatException,
		/// which ends Load's loop.
		/// </summary>
		private void SetItem(StringList aFields, ref bool aValue)
		{
			if (aFields.Count == 2)
			{
				aValue = Convert.ToBoolean(aFields[1]);
			}
		}

		/// <summary>
		/// The ushort overload needs exactly two fields. Convert.ToUInt16 throws OverflowException
		/// for values above 65535 or below 0, so a port of "70000" ends the load.
		/// </summary>
		private void SetItem(StringList aFields, ref ushort aValue)
		{
			if (aFields.Count == 2)
			{
				aValue = Convert.ToUInt16(aFields[1]);
			}
		}

		/// <summary>
		/// The uint overload needs exactly two fields. Negative or oversized numbers throw, and any
		/// other field count leaves the value unchanged.
		/// </summary>
		private void SetItem(StringList aFields, ref uint aValue)
		{
			if (aFields.Count == 2)
			{
				aValue = Convert.ToUInt32(aFields[1]);
			}
		}

		/// <summary>
		/// The float overload parses with the invariant culture, matching WriteItem. "20.5"
		/// therefore reads as twenty and a half even on a device whose locale uses a comma as the
		/// decimal separator.
		/// </summary>
		private void SetItem(StringList aFields, ref float aValue)
		{
			if (aFields.Count == 2)
			{
				aValue = Convert.ToSingle(aFields[1], CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// The string overload takes the second field as ParseDelimitedString returned it. If the
		/// line split into any count other than two fields, the stored string is left unchanged.
		/// </summary>
		private void SetItem(StringList aFields, ref string aValue)
		{
			if (aFields.Count == 2)
			{
				aValue = aFields[1];
			}
		}

		/// <summary>
		/// The Color overload needs exactly five fields: the key, then R, G, B and A in WriteItem's
		/// order. "BackgroundColor,10,20,30,255" sets R=10, G=20, B=30 and A=255. Each
		/// Convert.ToByte throws above 255, and channels assigned before the failing one keep their
		/// new values.
		/// </summary>
		private void SetItem(StringList aFields, ref Color aValue)
		{
			if (aFields.Count == 5)
			{
				aValue.R = Convert.ToByte(aFields[1]);
				aValue.G = Convert.ToByte(aFields[2]);
				aValue.B = Convert.ToByte(aFields[3]);
				aValue.A = Convert.ToByte(aFields[4]);
			}
		}

		/// <summary>
		/// The enum overloads read a uint and cast it without a range check. "9" gives
		/// (Orientation)9, a value that matches no named member; a negative number throws instead.
		/// </summary>
		private void SetItem(StringList aFields, ref Orientation aValue)
		{
			if (aFields.Count == 2)
			{
				uint value = Convert.ToUInt32(aFields[1]);
				aValue = (Orientation)value;
			}
		}

		/// <summary>
		/// ViewLocation is read with the same number-and-cast scheme; values 0 to 5 match named
		/// members.
		/// </summary>
		private void SetItem(StringList aFields, ref ViewLocation aValue)
		{
			if (aFields.Count == 2)
			{
				uint value = Convert.ToUInt32(aFields[1]);
				aValue = (ViewLocation)value;
			}
		}

		/// <summary>
		/// DegreeFormat is read with the same scheme; only 0 to 3 match named members.
		/// </summary>
		private void SetItem(StringList aFields, ref DegreeFormat aValue)
		{
			if (aFields.Count == 2)
			{
				uint value = Convert.ToUInt32(aFields[1]);
				aValue = (DegreeFormat)value;
			}
		}

		/// <summary>
		/// LinearUnits is read with the same scheme; only 0 and 1 match named members.
		/// </summary>
		private void SetItem(StringList aFields, ref LinearUnits aValue)
		{
			if (aFields.Count == 2)
			{
				uint value = Convert.ToUInt32(aFields[1]);
				aValue = (LinearUnits)value;
			}
		}

		/// <summary>
		/// The three FeatureClass overloads apply the same scheme to FeatureClass's enums.
		/// </summary>
		private void SetItem(StringList aFields, ref FeatureClass.PointFeatureClass aValue)
		{
			if (aFields.Count == 2)
			{
				uint value = Convert.ToUInt32(aFields[1]);
				aValue = (FeatureClass.PointFeatureClass)value;
			}
		}

		private void SetItem(StringList aFields, ref FeatureClass.LineFeatureClass aValue)
		{
			if (aFields.Count == 2)
			{
				uint value = Convert.ToUInt32(aFields[1]);
				aValue = (FeatureClass.LineFeatureClass)value;
			}
		}

		private void SetItem(StringList aFields, ref FeatureClass.AreaFeatureClass aValue)
		{
			if (aFields.Count == 2)
			{
				uint value = Convert.ToUInt32(aFields[1]);
				aValue = (FeatureClass.AreaFeatureClass)value;
			}
		}

		/// <summary>
		/// LogLevel is read with the same scheme; only 0 to 4 match named members.
		/// </summary>
		private void SetItem(StringList aFields, ref LogLevel aValue)
		{
			if (aFields.Count == 2)
			{
				uint value = Convert.ToUInt32(aFields[1]);
				aValue = (LogLevel)value;
			}
		}

		/// <summary>
		/// AudioFormat is read with the same scheme; only 0 to 3 match named members.
		/// </summary>
		private void SetItem(StringList aFields, ref AudioFormat aValue)
		{
			if (aFields.Count == 2)
			{
				uint value = Convert.ToUInt32(aFields[1]);
				aValue = (AudioFormat)value;
			}
		}

		/// <summary>
		/// bool.ToString gives "True" or "False", so this overload writes lines such as
		/// "ShowScale,True", which Convert.ToBoolean reads back.
		/// </summary>
		private void WriteItem(TextFile aFile, string aKey, bool aValue)
		{
			string str = aValue.ToString();
			string line = aKey + "," + str;
			aFile.WriteLine(line);
		}

		/// <summary>
		/// A ushort is written as its plain digits; the default port gives "RtkSourcePort,0".
		/// </summary>
		private void WriteItem(TextFile aFile, string aKey, ushort aValue)
		{
			string str = aValue.ToString();
			string line = aKey + "," + str;
			aFile.WriteLine(line);
		}

		/// <summary>
		/// A uint is written as its plain digits; the default gives "GpsAutoTimeSec,60".
		/// </summary>
		private void WriteItem(TextFile aFile, string aKey, uint aValue)
		{
			string str = aValue.ToString();
			string line = aKey + "," + str;
			aFile.WriteLine(line);
		}

		/// <summary>
		/// The "G" format with the invariant culture writes 20f as "20" and 0.5f as "0.5", never
		/// "0,5". This is the form that the float SetItem parses.
		/// </summary>
		private void WriteItem(TextFile aFile, string aKey, float aValue)
		{
			string str = aValue.ToString("G", CultureInfo.InvariantCulture);
			string line = aKey + "," + str;
			aFile.WriteLine(line);
		}

		/// <summary>
		/// Of all the WriteItem overloads, only this one quotes its value, so the default shader
		/// gives the line ShaderName,"Atlas". A null aValue joins as empty text and gives a pair of
		/// quotes with nothing between them.
		/// </summary>
		private void WriteItem(TextFile aFile, string aKey, string aValue)
		{
			string str = "\"" + aValue + "\"";
			string line = aKey + "," + str;
			aFile.WriteLine(line);
		}

		/// <summary>
		/// The four channel bytes follow the key as separate fields, giving the five fields that
		/// the Color SetItem checks for.
		/// </summary>
		private void WriteItem(TextFile aFile, string aKey, Color aValue)
		{
			string str = aValue.R.ToString() + "," + aValue.G.ToString() + "," + aValue.B.ToString() + "," + aValue.A.ToString();
			string line = aKey + "," + str;
			aFile.WriteLine(line);
		}

		/// <summary>
		/// Each enum overload casts to uint and writes the digits, so MapOrientation set to
		/// Portrait writes "MapOrientation,2".
		/// </summary>
		private void WriteItem(TextFile aFile, string aKey, Orientation aValue)
		{
			uint value = (uint)aValue;
			string str = value.ToString();
			string line = aKey + "," + str;
			aFile.WriteLine(line);
		}

		private void WriteItem(TextFile aFile, string aKey, ViewLocation aValue)
		{
			uint value = (uint)aValue;
			string str = value.ToString();
			string line = aKey + "," + str;
			aFile.WriteLine(line);
		}

		private void WriteItem(TextFile aFile, string aKey, DegreeFormat aValue)
		{
			uint value = (uint)aValue;
			string str = value.ToString();
			string line = aKey + "," + str;
			aFile.WriteLine(line);
		}

		private void WriteItem(TextFile aFile, string aKey, LinearUnits aValue)
		{
			uint value = (uint)aValue;
			string str = value.ToString();
			string line = aKey + "," + str;
			aFile.WriteLine(line);
		}

		private void WriteItem(TextFile aFile, string aKey, FeatureClass.PointFeatureClass aValue)
		{
			uint value = (uint)aValue;
			string str = value.ToString();
			string line = aKey + "," + str;
			aFile.WriteLine(line);
		}

		private void WriteItem(TextFile aFile, string aKey, FeatureClass.LineFeatureClass aValue)
		{
			uint value = (uint)aValue;
			string str = value.ToString();
			string line = aKey + "," + str;
			aFile.WriteLine(line);
		}

		private void WriteItem(TextFile aFile, string aKey, FeatureClass.AreaFeatureClass aValue)
		{
			uint value = (uint)aValue;
			string str = value.ToString();
			string line = aKey + "," + str;
			aFile.WriteLine(line);
		}

		private void WriteItem(TextFile aFile, string aKey, LogLevel aValue)
		{
			uint value = (uint)aValue;
			string str = value.ToString();
			string line = aKey + "," + str;
			aFile.WriteLine(line);
		}

		private void WriteItem(TextFile aFile, string aKey, AudioFormat aValue)
		{
			uint value = (uint)aValue;
			string str = value.ToString();
			string line = aKey + "," + str;
			aFile.WriteLine(line);
		}

		/// <summary>
		/// StringToDateTime returns DateTime.MinValue for null, empty or unparseable text; TryParse
		/// sets its out value to MinValue when it fails. Parsing uses the current culture.
		/// </summary>
		private static DateTime StringToDateTime(string aDateTime)
		{
			DateTime parsed = DateTime.MinValue;

			if (!string.IsNullOrEmpty(aDateTime))
				DateTime.TryParse(aDateTime, out parsed);

			return parsed;
		}

		/// <summary>
		/// DateTimeToString uses the current culture's default format, the same culture that
		/// StringToDateTime's TryParse reads with.
		/// </summary>
		private static string DateTimeToString(DateTime aDateTime)
		{
			return aDateTime.ToString();
		}

		/// <summary>
		/// Encrypt maps null or empty text to "", which Decrypt maps back to "". Any other text is
		/// stored as a tag, an underscore and a payload; the tag written here is "1", and the
		/// payload is EncryptionUtils.EncryptString's result.
		/// </summary>
		private string Encrypt(string aStr)
		{
			if (string.IsNullOrEmpty(aStr))
				return "";

			const string curType = "1";
			string out1 = "";

			if (curType == "0")
				out1 = aStr;
			else if (curType == "1")
				out1 = EncryptionUtils.EncryptString(aStr);
			else
				exc.Assert(false);

			return $"{curType}_{out1}";
		}

		/// <summary>
		/// Decrypt splits at the first underscore, so the payload may itself contain underscores.
		/// Tag "0" returns the payload as it is, so "0_abc" gives "abc". Tag "1" passes the payload
		/// to EncryptionUtils.DecryptString. Any other tag, or text with no underscore, gives "".
		/// </summary>
		private string Decrypt(string aStr)
		{
			if (string.IsNullOrEmpty(aStr))
				return "";

			int faIndex = aStr.IndexOf('_');

			if (faIndex == -1)
				return "";

			string curType = aStr.Substring(0, faIndex);
			string toParse = aStr.Substring(faIndex + 1);
			string out1 = "";

			if (curType == "0")
				out1 = toParse;
			else if (curType == "1")
				out1 = EncryptionUtils.DecryptString(toParse);

			return out1;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Timers;

namespace WelvaZo.Core
{
    public class Map
    {
        public const uint CurrentTelriRiaBuild = 2300;                            // Build version used to write out GMP files
        /// <summary>
        /// Localized names given to the three special overlays that GetUserFeaturesOverlay,
        /// GetPicturePointsOverlay and GetGpsOverlay create. The Is*Overlay helpers match overlays
        /// by type and by exact equality with these strings, so the name is part of how those
        /// overlays are recognised.
        /// </summary>
        private readonly string UserFeaturesOverlayName = Localization.GetString("core_user_created_features");
        private readonly string PicturePointsOverlayName = Localization.GetString("core_picture_points");
        private readonly string GpsOverlayName = Localization.GetString("core_gps_field_data");
        /// <summary>
        /// AutoSaveThreadProc counts toward this in 1000 ms sleeps, so a backup is first attempted
        /// after 300 one-second sleeps (5 × 60 × 1000 = 300,000 ms).
        /// </summary>
        private const int AutoSaveIntervalMS = 5 * 60 * 1000;                                   // 5min backup file save

        /// <summary>
        /// Builds the singleton on the first call only. Later calls keep the existing instance and
        /// ignore their aPlatformCB argument. Every wrapper that forwards to mPlatformCB relies on
        /// the callback given here.
        /// </summary>
        public static void CreateInstance(IPlatformCallback aPlatformCB)
        {
            if (mInstance == null)
            {
                mInstance = new Map(aPlatformCB);
            }
        }

        /// <summary>
        /// Returns null until CreateInstance has been called.
        /// </summary>
        public static Map Instance
        {
            get { return mInstance; }
        }

        // Global static methods, which make calls to native platform code
        public static string GetDeviceID() { return DeviceInfo.GetDeviceID(); }
        public static string GetDeviceModel() { return DeviceInfo.GetDeviceModel(); }
        public static string GetDeviceName() { return DeviceInfo.GetDeviceName(); }
        public static string GetDeviceOSVersion() { return DeviceInfo.GetDeviceOSVersion(); }

        // Android-only methods
        public bool IsHighResAndroidDevice() { return mPlatformCB.IsHighResAndroidDevice(); }
        public string GetAndroidInternalStoragePath() { return mPlatformCB.GetAndroidInternalStoragePath(); }
        public string GetAndroidExternalStoragePath() { return mPlatformCB.GetAndroidExternalStoragePath(); }

        // General Platform-specific Callback methods
        public bool IsDarkMode() { return mPlatformCB.IsDarkMode(); }
        public IGraphicsContext CreateGraphicsContext(int aWidth, int aHeight) { return mPlatformCB.CreateGraphicsContext(aWidth, aHeight); }
        public IProgressReporter CreateProgressReporter() { return mPlatformCB.CreateProgressReporter(); }
        public bool LoadImage(string aFilename, ref Bitmap aImage) { return mPlatformCB.LoadImage(aFilename, ref aImage); }
        public void IncrementalRedraw(IGraphicsContext aGC) { mPlatformCB.IncrementalRedraw(aGC); }
        public void ShowMessageDlg(string aTitle, string aMsg) { mPlatformCB.ShowMessageDlg(aTitle, aMsg); }
        public void ShowFeatureEditDlg(Feature aFeature, VectorOverlay aNewFeatureOverlay) { mPlatformCB.ShowFeatureEditDlg(aFeature, aNewFeatureOverlay); }
        public void OnActiveControllerChanged() { mPlatformCB.OnActiveControllerChanged(); }
        private void OnProModuleStatusChanged() { mPlatformCB.OnProModuleStatusChanged(); }

        // Advanced GPS Receiver Callback methods
        public void OnAdvancedGpsNmeaSentence(string aSentence) { mPlatformCB.OnAdvancedGpsNmeaSentence(aSentence); }
        public void OnAdvancedGpsLocationUpdate(GpsLocation aLoc) { mPlatformCB.OnAdvancedGpsLocationUpdate(aLoc); }
        public void OnAdvancedGpsHeadingUpdate(float aHeadingTrueNorthDeg) { mPlatformCB.OnAdvancedGpsHeadingUpdate(aHeadingTrueNorthDeg); }

        /// <summary>
        /// One static Configuration shared by every caller, including static helpers such as
        /// UpdateProModuleOptions. The constructor calls its Load before anything else reads it.
        /// </summary>
        public static Configuration Configuration { get { return smConfiguration; } }

        // Methods to be called when Pro Module status changes
        public static void UpdateProModuleOptions()
        {
            // Check if user dropped Pro Module status
            if (!ProModule.IsLicenseValid())
            {
                // Clear option flags that are special to the Pro Module
                Configuration.ShowCoordinatesInProjUnits = false;
                Configuration.ShowDistBearing = false;
                Configuration.GpsAutoSimultaneousTap = false;

                // With the pole height reset to zero, AddGpsAttributes writes 0.00 m for
                // ADVGPS_POLE_HEIGHT while no valid license exists.
                Configuration.GpsPoleHeightMeter = 0.0f;

                // Restores the shader name to RasterOverlay's default and turns off the
                // water-level display. The constructor passes this same ShaderName to
                // RasterOverlay.SetSharedShader.
                Configuration.ShaderName = RasterOverlay.GetDefaultShaderPersistName();
                Configuration.DisplayShaderWaterLevel = false;
            }
        }

        public static CoordinateMapper CoordinateMapper { get { return smCoordinateMapper; } }

        public static UsageTracker UsageTracker { get { return smUsageTracker; } }

        // App utility methods
        public static bool IsBuildIOS() { return false; }
        /// <summary>
        /// The build flags are fixed constants: this build reports Android, not iOS, and not debug.
        /// GetAppPlatform, GetAppOS, GetAppVersion and the license warning therefore take their
        /// Android, non-debug branches.
        /// </summary>
        public static bool IsBuildAndroid() { return true; }
        public static bool IsBuildDebug() { return false; }
        
        /// <summary>
        /// Maps the build flags to a PlatformCode, checking iOS first. With the constants above it
        /// returns PlatformCode.Android; Unknown is left only for a build where neither flag is
        /// set.
        /// </summary>
        public static PlatformCode GetAppPlatform()
        {
            PlatformCode platform = PlatformCode.Unknown;

            if (IsBuildIOS())
            {
                platform = PlatformCode.iOS;
            }
            else if (IsBuildAndroid())
            {
                platform = PlatformCode.Android;
            }
            else
            {
                // Reached only when neither build flag is set, which the fixed constants rule out.
                // A release build skips Debug.Assert and returns Unknown.
                Debug.Assert(false);
            }

            return platform;
        }

        /// <summary>
        /// Uses the same branching as GetAppPlatform but returns a display string. With the current
        /// constants the result is "Android", and an empty string remains for the unmatched case.
        /// </summary>
        public static string GetAppOS()
        {
            string os = "";

            if (IsBuildIOS())
            {
                os = "iOS";
            }
            else if (IsBuildAndroid())
            {
                os = "Android";
            }
            else
            {
                Debug.Assert(false);
            }

            return os;
        }

        /// <summary>
        /// Pulls the version number out of the assembly's display name instead of reading a version
        /// property. It then optionally appends markers for a debug build and a valid Pro Module
        /// license.
        /// </summary>
        public static string GetAppVersion(bool aIncludeDetails = true)
        {
            string asmStr = Assembly.GetExecutingAssembly().ToString();
            string versionTag = "Version=";

            int tagPos = asmStr.IndexOf(versionTag);

            int numStartPos = tagPos + versionTag.Length;
            int numLen = asmStr.IndexOf(',', tagPos) - numStartPos;

            string versionStr = asmStr.Substring(numStartPos, numLen);

            if (aIncludeDetails)
            {
                if (IsBuildDebug())
                {
                    versionStr += "d";
                }
                if (ProModule.IsLicenseValid())
                {
                    versionStr += " [Pro]";
                }
            }

            return versionStr;
        }

        public static string GetAppCopyright()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            string copyright = "";

            object[] copyrightAttr = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true);

            if (copyrightAttr.Length > 0)
            {
                copyright = ((AssemblyCopyrightAttribute)copyrightAttr[0]).Copyright;
            }

            string company = "";

            object[] companyAttr = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);

            if (companyAttr.Length > 0)
            {
                company = ((AssemblyCompanyAttribute)companyAttr[0]).Company;
            }

            return String.Format("{0} {1}", copyright, company);
        }

        /// <summary>
        /// Returns an empty string unless the Pro Module is registered and GetLicenseInfo succeeds
        /// in filling the license info.
        /// </summary>
        public static string GetProModuleRegCode()
        {
            string regCode = "";

            if (ProModule.IsRegistered())
            {
                ProModule.LicenseInfo licenseInfo = new ProModule.LicenseInfo();

                if (ProModule.GetLicenseInfo(ref licenseInfo))
                {
                    regCode = licenseInfo.mRegistrationCode;
                }
            }

            return regCode;
        }

        /// <summary>
        /// Private, so instances come only from CreateInstance. Order matters here: configuration
        /// is loaded first because members built below read its values, such as device discovery
        /// and the shader name.
        /// </summary>
        private Map(IPlatformCallback aPlatformCB)
        {
            mPlatformCB = aPlatformCB;

            // Load configuration early, so other objects can use values
            smConfiguration.Load();

            // These starting values match what UnloadAll resets, so a fresh map and an unloaded
            // map look the same to IsDataLoaded, IsModified and the default feature classes.
            mCurrentFilename = "";
            mOverlays = new OverlayList();
            mOverlaysLock = new object();
            mFeatureTemplateMap = new FeatureTemplateMap();
            mModified = false;
            mLayerBoundsOverrideGlobal = new Rectangle2Dd();
            mGpsAutoCreatePoints = new PointList();
            mGpsAveCreatedPoints = new PointList();

            mDefaultNewPointFeatureClass = FeatureClass.PointFeatureClass.PFC_UNKNOWN;
            mDefaultNewLineFeatureClass = FeatureClass.LineFeatureClass.LFC_UNKNOWN;
            mDefaultNewAreaFeatureClass = FeatureClass.AreaFeatureClass.AFC_UNKNOWN;

            mGpsDevice = new GpsDevice();
            mAdvancedGpsData = new AdvancedGpsData();
            // The NTRIP client receives the same AdvancedGpsData instance the map keeps, so
            // mAdvancedGpsData must be constructed before it.
            mNtripClient = new NtripClient(mAdvancedGpsData);
            mDataManagementServer = new DataManagementServer();
            // Discovery starts in the state stored in configuration; EnableDataManagementDiscovery
            // changes it later.
            mDataManagementServer.EnableDiscovery(smConfiguration.EnableDeviceDiscovery);
            mGravitySensor = new GravitySensor();

            mZoomController = new ZoomController();
            mPanController = new PanController();
            mFeatureEditController = new FeatureEditController();
            mMeasureController = new MeasureController();
            mSearchController = new SearchController();
            mGpsAverageController = new GpsAverageController();
            // No controller is active yet. SetActiveController activates one only once
            // IsDataLoaded is true, which happens after a file load or after an online layer is
            // added.
            mActiveController = null;

            // A null cached image makes the first Render do a full render even when aFullRender is
            // false.
            mBackgroundImage = null;

            // CoordinateTransforms and CoordinateMapper are static, so these defaults affect every
            // user of them, not only this instance.
            CoordinateTransforms.SetDefaultGlobalProjection();

            // Set coordinate mapper defaults
            CoordinateMapper.SetMaintainAspectRatio(true);

            // Initialize the renderers
            RasterOverlay.SetSharedShader(smConfiguration.ShaderName);

            // Initialize automated license check
            mLicenseCheckTimer = null;

            // Initialize auto save
            mAutoSaveThread = null;
            mIsAutoSaveEnabled = false;
            mAutoSaveLock = new object();
        }

        /// <summary>
        /// On finalization the map stops the backup thread and unloads everything through
        /// UnloadAll. That also deletes temp files and the online data cache.
        /// </summary>
        ~Map()
        {
            UnloadAll();
        }

        /// <summary>
        /// Starts license checking once: an immediate asynchronous validation, followed by a timer
        /// that repeats it. A second call finds the timer already set and does nothing.
        /// </summary>
        public void EnableLicenseCheck()
        {
            if (mLicenseCheckTimer == null)
            {
                ProModule.ValidateLicenseAsync(OnValidateLicenseComplete);

                mLicenseCheckTimer = new System.Timers.Timer();
                mLicenseCheckTimer.Elapsed += OnLicenseCheckTimer;
                // 60 × 60 × 1000 = 3,600,000 ms, so the license is rechecked every hour. With no
                // synchronizing object set, System.Timers.Timer raises Elapsed on a thread-pool
                // thread, not the caller's thread.
                mLicenseCheckTimer.Interval = 60 * 60 * 1000;
                mLicenseCheckTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Starting needs three things: auto save enabled in configuration, at least one overlay
        /// loaded, and no thread already running; otherwise the call does nothing. Stopping joins
        /// the thread and then deletes the last backup file, even when no thread was running.
        /// </summary>
        public void EnableAutoSave(bool aIsEnabled)
        {
            if (aIsEnabled)
            {
                // Start backup thread
                if (Configuration.EnableAutoSave && IsDataLoaded() && mAutoSaveThread == null)
                {
                    // The flag is set before Start so the thread's while loop sees true on its
                    // first check.
                    mIsAutoSaveEnabled = true;
                    mAutoSaveThread = new Thread(new ThreadStart(AutoSaveThreadProc));
                    mAutoSaveThread.Start();
                }
            }
            else
            {
                // Stop backup thread
                if (mAutoSaveThread != null)
                {
                    // Clearing the flag ends AutoSaveThreadProc's loop within about one 1000 ms
                    // sleep. Join blocks until then, and if a backup export is under way it waits
                    // for that as well.
                    mIsAutoSaveEnabled = false;
                    mAutoSaveThread.Join();
                    mAutoSaveThread = null;
                }

                // Get rid of old file
                FileSysUtils.DeleteFile(mLastBackupFilename);
            }
        }

        /// <summary>
        /// Does nothing when auto save is off in configuration, so UnlockAutoSave may then run
        /// without a matching Enter.
        /// </summary>
        public void LockAutoSave()
        {
            if (Configuration.EnableAutoSave)
            {
                try
                {
                    // Monitor is reentrant, so the same thread may enter more than once, and each
                    // Enter needs its own Exit. While held, it makes the backup thread's TryEnter
                    // fail, which postpones the backup.
                    Monitor.Enter(mAutoSaveLock);
                }
                catch
                {
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Always attempts Exit, whether or not LockAutoSave actually entered the monitor.
        /// </summary>
        public void UnlockAutoSave()
        {
            try
            {
                // Exit on a monitor the thread doesn't hold throws SynchronizationLockException.
                // The exception is swallowed here, which covers the case where LockAutoSave
                // skipped Enter because auto save was disabled.
                Monitor.Exit(mAutoSaveLock);
            }
            catch
            {
                // Ignore
            }
        }

        // Methods for loading and saving data packages
        public bool IsModified()
        {
            // The map-level flag covers list changes (adds, removes, moves), while overlay-level
            // flags cover edits inside an overlay. A single true from either makes the map
            // modified.
            if (mModified)
            {
                return true;
            }

            foreach (GeographicOverlay overlay in mOverlays)
            {
                if (overlay.IsModified())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears both levels. Export calls this after a successful manual save but not after an
        /// auto-save backup.
        /// </summary>
        public void ClearModified()
        {
            mModified = false;

            foreach (GeographicOverlay overlay in mOverlays)
            {
                overlay.ClearModified();
            }
        }

        /// <summary>
        /// Picks a loader from the format FormatUtils reports for the name and appends the loaded
        /// overlays under mOverlaysLock. On success it resets pan and zoom, refreshes world bounds
        /// and starts auto save. aInitialViewBounds is written only when a GMMP package is loaded
        /// into an empty map, and aOptions is used only for PDF.
        /// </summary>
        public bool LoadFile(string aFilename, ImportOptions aOptions, ref Rectangle2Dd aInitialViewBounds)
        {
            // Update Pro Module Options once an overlay is going to be loaded
            UpdateProModuleOptions();

            // Captured before loading because the success handling below treats the first file
            // differently from an added one. The first file sets mCurrentFilename and activates
            // feature editing; an added file marks the map modified.
            bool dataWasLoaded = IsDataLoaded();        // Track if a local layer was already loaded

            // A format outside the three cases reaches the default branch, leaving success false.
            FormatUtils.Format fileformat = FormatUtils.GetFormat(aFilename);
            bool success = false;

            try
            {
                // Held for the whole parse so the backup thread cannot export a half-loaded
                // workspace. The finally block releases it even if a loader throws.
                LockAutoSave();

                switch (fileformat)
                {
                    case FormatUtils.Format.GMMP:
                        {
                            TelriRiaPackage gmp = new TelriRiaPackage();

                            success = gmp.Load(aFilename);

                            if (success)
                            {
                                OverlayList overlays = gmp.GetOverlayList();

                                // Overlays from the startup file are made read-only. That also
                                // keeps them out of GetOverlaysForExport and GetVerticalLayers.
                                if (aFilename.CompareTo(FileSysUtils.GetStartupFilename()) == 0)
                                {
                                    foreach (GeographicOverlay overlay in overlays)
                                    {
                                        overlay.SetReadOnly(true);
                                    }
                                }

                                // Only the list update is locked; Render takes the same lock, so a
                                // full render never iterates the list while the append is in
                                // progress.
                                lock (mOverlaysLock)
                                {
                                    mOverlays.AddRange(overlays);
                                }
                                // The package's templates join those already in the map, and a
                                // name already there keeps its template, as in FeatureTemplateOverlay.
                                FeatureTemplateMap packageTemplates = gmp.GetFeatureTemplateMap();
                                foreach (string templateName in packageTemplates.GetFeatureTemplateNames())
                                    mFeatureTemplateMap.AddTemplate(packageTemplates.GetTemplate(templateName));
                                // If data was loaded, host may already be doing incremental
                                // redraw while parsing in another thread. Don't update the
                                // bounds in this case

                                Rectangle2Dd bounds = gmp.GetLayerBoundsOverrideGeo();
                                // The package stores its override bounds in geographic WGS84, and
                                // they are projected into the current global projection. While the
                                // result is non-empty, UpdateBoundingRect uses it instead of
                                // computing bounds from overlays. This field is replaced on every
                                // package load, unlike aInitialViewBounds.
                                GeographicProjection geoPro = new GeographicProjection(Datum.WGS84);
                                mLayerBoundsOverrideGlobal = CoordinateTransforms.ProjectRectangle(bounds, geoPro, CoordinateTransforms.GlobalProjection);

                                if (!dataWasLoaded)
                                {
                                    aInitialViewBounds = gmp.GetViewBounds();
                                }
                            }
                            break;
                        }

                    case FormatUtils.Format.GPKG:
                        {
                            GeoPackage gpkg = new GeoPackage();

                            success = gpkg.Load(aFilename);

                            if (success)
                            {
                                lock (mOverlaysLock)
                                {
                                    mOverlays.AddRange(gpkg.GetOverlayList());
                                }
                            }
                            break;
                        }

                    case FormatUtils.Format.PDF:
                        {
                            GeoPDF gpdf = new GeoPDF();

                            // Open must succeed before Load is tried. Close runs after any
                            // successful Open, whatever Load returns.
                            if (gpdf.Open(aFilename))
                            {
                                // The options are cast with as, so anything other than
                                // GeoPDFImportOptions reaches gpdf.Load as null.
                                GeoPDFImportOptions geoPDFOptions = aOptions as GeoPDFImportOptions;

                                success = gpdf.Load(geoPDFOptions);

                                if (success)
                                {
                                    lock (mOverlaysLock)
                                    {
                                        mOverlays.AddRange(gpdf.GetOverlayList());
                                    }
                                }

                                gpdf.Close();
                            }
                            break;
                        }

                    default:
                        Debug.Assert(false);
                        break;
                }
            }
            finally
            {
                UnlockAutoSave();
            }

            // On failure none of this runs, and no branch above adds overlays unless its load
            // succeeded.
            if (success)
            {
                if (dataWasLoaded)
                {
                    // Adding a file to existing data counts as an unsaved change. A first load
                    // leaves mModified false, so the fresh map reads as unmodified unless an
                    // overlay says otherwise.
                    mModified = true;
                }
                else
                {
                    // First file was loaded
                    mCurrentFilename = aFilename;

                    // Set feature edit mode by default when data loaded
                    SetActiveController(mFeatureEditController, true);
                }

                // Pan and zoom go back to their defaults after every successful load, so the view
                // is recomputed from the new world bounds.
                mPanController.Default();
                mZoomController.Default();

                UpdateBoundingRect();       // Update world bounds to match overlays
                // The reported counts cover the whole workspace after the load, not only the file
                // just read.
                smUsageTracker.ReportLoadPackage(mOverlays.GetNumVectorLayers(false), mOverlays.GetNumRasterLayers(false), mOverlays.GetNumGridLayers(), mOverlays.GetNumTemplateLayers());
            }

            // Auto save starts only after a successful load, and EnableAutoSave(true) does nothing
            // if the thread is already running.
            if (success)
            {
                EnableAutoSave(true);
            }

            return success;
        }

        /// <summary>
        /// Tears the workspace down to the state the constructor builds. Auto save is stopped
        /// first, so the backup thread cannot export while overlays are being unloaded and the list
        /// cleared.
        /// </summary>
        public void UnloadAll()
        {
            EnableAutoSave(false);

            foreach (GeographicOverlay overlay in mOverlays)
            {
                overlay.Unload();
            }

            // Overlays are unloaded one by one before the list is emptied; templates and the
            // current filename are reset with it.
            mOverlays.Clear();
            mFeatureTemplateMap.Clear();
            mCurrentFilename = "";

            // Temporary files and the online data cache are deleted along with the workspace.
            FileSysUtils.DeleteTempFiles();
            FileSysUtils.DeleteOnlineDataCache();

            mPanController.Default();
            mZoomController.Default();
            // Passing false deactivates whatever controller is active and leaves none active. The
            // first argument is only compared inside SetActiveController, never activated here.
            SetActiveController(mActiveController, false);

            // CoordinateMapper is static, so this reset affects every view that reads it.
            CoordinateMapper.Reset();

            mLayerBoundsOverrideGlobal = new Rectangle2Dd();

            // The projection returns to its default, and the flag recording that an overlay load
            // set it is cleared.
            CoordinateTransforms.SetDefaultGlobalProjection();
            CoordinateTransforms.GlobalProjectionSetByOverlayLoad = false;

            mDefaultNewPointFeatureClass = FeatureClass.PointFeatureClass.PFC_UNKNOWN;
            mDefaultNewLineFeatureClass = FeatureClass.LineFeatureClass.LFC_UNKNOWN;
            mDefaultNewAreaFeatureClass = FeatureClass.AreaFeatureClass.AFC_UNKNOWN;

            mModified = false;
        }

        /// <summary>
        /// Any overlay counts: online, empty and special overlays included. GetUserFeaturesOverlay
        /// and the other getters make this true when they create their overlay.
        /// </summary>
        public bool IsDataLoaded()
        {
            return mOverlays.Count > 0;
        }

        public Rectangle2Dd GetDataBounds(bool aIncludeHidden, bool aIncludeOnline)                                 // Bounds of overlays in global projection
        {
            return mOverlays.GetGlobalBoundingRect(aIncludeHidden, aIncludeOnline);
        }

        /// <summary>
        /// True if at least one overlay is an online raster, hidden or not.
        /// </summary>
        public bool IsOnlineDataLoaded()
        {
            foreach (GeographicOverlay overlay in mOverlays)
            {
                if (overlay.IsOnlineRasterOverlay())
                {
                    return true;
                }
            }

            return false;
        }

        public string GetCurrentFilename()
        {
            return mCurrentFilename;
        }

        /// <summary>
        /// Exports aOverlays, usually the result of GetOverlaysForExport, in the format implied by
        /// aFilename. Returns false without writing when the list is empty or the format is not one
        /// of the three handled.
        /// </summary>
        public bool Export(string aFilename, ExportOptions aOptions, OverlayList aOverlays, bool aIsAutoSave = false)
        {
            bool success = false;

            if (!aOverlays.IsEmpty())
            {
                // Bounds are first taken from offline layers only. If that is empty, for example
                // when only online layers are exported, the second call includes online layers.
                Rectangle2Dd bounds = aOverlays.GetGlobalBoundingRect(aOptions.General.mIncludeHiddenLayers);

                if (bounds.IsEmpty())
                {
                    bounds = aOverlays.GetGlobalBoundingRect(aOptions.General.mIncludeHiddenLayers, true);
                }

                FormatUtils.Format fileformat = FormatUtils.GetFormat(aFilename);

                switch (fileformat)
                {
                    case FormatUtils.Format.GMMP:
                        {
                            // Each branch casts the options with as, so options of the wrong type
                            // reach the exporter as null.
                            TelriRiaPackageExportOptions gmmpOptions = aOptions as TelriRiaPackageExportOptions;

                            success = TelriRiaPackage.Export(aFilename, gmmpOptions, GetCurrentFilename(), aOverlays, bounds, mFeatureTemplateMap);
                        }
                        break;

                    case FormatUtils.Format.GPKG:
                        {
                            GeoPackageExportOptions gpkgOptions = aOptions as GeoPackageExportOptions;

                            success = GeoPackage.Export(aFilename, gpkgOptions, aOverlays, bounds);
                        }
                        break;

                    case FormatUtils.Format.PDF:
                        {
                            GeoPDFExportOptions geoPDFOptions = aOptions as GeoPDFExportOptions;

                            success = GeoPDF.Export(aFilename, geoPDFOptions, aOverlays, bounds);
                        }
                        break;

                    default:
                        Debug.Assert(false);
                        break;
                }

                if (success)
                {
                    // Do not update modified status if autosave file
                    if (!aIsAutoSave)
                    {
                        // A manual save clears the modified flags and reports usage. Backups from
                        // the auto-save thread keep the flags set, so the next interval still
                        // finds changes to back up.
                        ClearModified();
                        smUsageTracker.ReportSavePackage(mOverlays.GetNumVectorLayers(false), mOverlays.GetNumRasterLayers(false), mOverlays.GetNumGridLayers(), mOverlays.GetNumTemplateLayers());
                    }
                }
            }

            return success;
        }

        // Methods to manage list of map overlays
        public int GetOverlayCount()
        {
            return mOverlays.Count;
        }

        /// <summary>
        /// Returns the existing user features overlay, matched by type and localized name. If none
        /// exists, it creates one in the global projection and appends it directly to mOverlays, so
        /// unlike AddOverlay it leaves mModified unchanged. If the overlay was renamed through
        /// SetOverlayDescription it no longer matches, and a new one is created.
        /// </summary>
        public UserFeaturesOverlay GetUserFeaturesOverlay()
        {
            foreach (GeographicOverlay overlay in mOverlays)
            {
                if (IsUserFeaturesOverlay(overlay))
                {
                    return overlay as UserFeaturesOverlay;
                }
            }

            // No user layer exists yet. Create it.
            UserFeaturesOverlay userFeaturesOverlay = new UserFeaturesOverlay(UserFeaturesOverlayName, CoordinateTransforms.GlobalProjection);
            mOverlays.Add(userFeaturesOverlay);

            return userFeaturesOverlay;
        }

        /// <summary>
        /// Same find-or-create pattern as GetUserFeaturesOverlay, for the picture points overlay.
        /// </summary>
        public PicturePointsOverlay GetPicturePointsOverlay()
        {
            foreach (GeographicOverlay overlay in mOverlays)
            {
                if (IsPicturePointsOverlay(overlay))
                {
                    return overlay as PicturePointsOverlay;
                }
            }

            // No picture points layer exists yet. Create it.
            PicturePointsOverlay picturePointsOverlay = new PicturePointsOverlay(PicturePointsOverlayName, CoordinateTransforms.GlobalProjection);
            mOverlays.Add(picturePointsOverlay);

            return picturePointsOverlay;
        }

        /// <summary>
        /// Same find-or-create pattern, for the GPS field data overlay. GetDefaultNewFeatureOverlay
        /// falls back to it for GPS features.
        /// </summary>
        public GPSOverlay GetGpsOverlay()
        {
            foreach (GeographicOverlay overlay in mOverlays)
            {
                if (IsGpsOverlay(overlay))
                {
                    return overlay as GPSOverlay;
                }
            }

            // No gps layer exists yet. Create it.
            GPSOverlay gpsOverlay = new GPSOverlay(GpsOverlayName, CoordinateTransforms.GlobalProjection);
            mOverlays.Add(gpsOverlay);

            return gpsOverlay;
        }

        /// <summary>
        /// Removes each of the three special overlays when it is present and empty. At most one of
        /// each kind is removed per call: the first match in list order.
        /// </summary>
        public void DeleteUnusedSpecialOverlays()
        {
            // Delete unused "Custom User Features"
            for (int idx = 0; idx < mOverlays.Count; idx++)
            {
                if (IsUserFeaturesOverlay(mOverlays[idx]) && mOverlays[idx].IsEmpty())
                {
                    mOverlays.RemoveAt(idx);
                    // The break ends the scan at the first match. RemoveAt shifts later entries
                    // down one place, so continuing at idx + 1 would skip an element.
                    break;
                }
            }

            // Delete unused "Picture Points"
            for (int idx = 0; idx < mOverlays.Count; idx++)
            {
                if (IsPicturePointsOverlay(mOverlays[idx]) && mOverlays[idx].IsEmpty())
                {
                    mOverlays.RemoveAt(idx);
                    break;
                }
            }

            // Delete unused "GPS Field Data"
            for (int idx = 0; idx < mOverlays.Count; idx++)
            {
                if (IsGpsOverlay(mOverlays[idx]) && mOverlays[idx].IsEmpty())
                {
                    mOverlays.RemoveAt(idx);
                    break;
                }
            }
        }

        /// <summary>
        /// Marks aOverlay as the target for new features and clears the mark on every other vector
        /// overlay, comparing by reference. Passing null, or an overlay not in the list, leaves no
        /// overlay marked.
        /// </summary>
        public void SetDefaultNewFeatureOverlay(VectorOverlay aOverlay)
        {
            foreach (GeographicOverlay overlay in mOverlays)
            {
                if (overlay.IsVectorOverlay())
                {
                    VectorOverlay vectOverlay = overlay as VectorOverlay;
                    bool isNewOverlay = vectOverlay == aOverlay;

                    vectOverlay.SetDefaultNewFeatureOverlay(isNewOverlay);
                }
            }
        }

        public void SetDefaultNewPointFeatureClass(FeatureClass.PointFeatureClass aClass)
        {
            mDefaultNewPointFeatureClass = aClass;
        }

        public void SetDefaultNewLineFeatureClass(FeatureClass.LineFeatureClass aClass)
        {
            mDefaultNewLineFeatureClass = aClass;
        }

        public void SetDefaultNewAreaFeatureClass(FeatureClass.AreaFeatureClass aClass)
        {
            mDefaultNewAreaFeatureClass = aClass;
        }

        /// <summary>
        /// Filters the workspace for export. Read-only and empty overlays are dropped silently, as
        /// are hidden and raster overlays unless the options include them. Format incompatibilities
        /// add a localized message to aIncompatibleOverlays. Output order follows mOverlays.
        /// </summary>
        public OverlayList GetOverlaysForExport(ExportOptions aOptions, StringList aIncompatibleOverlays)
        {
            OverlayList exportOverlays = new OverlayList();

            foreach (GeographicOverlay overlay in mOverlays)
            {
                if (overlay.IsReadOnly())
                {
                    continue;
                }

                if (overlay.IsEmpty())
                {
                    continue;
                }

                if (!aOptions.General.mIncludeHiddenLayers && overlay.IsHidden())
                {
                    continue;
                }

                if (!aOptions.General.mIncludeRasterLayers && overlay.IsRasterOverlay())
                {
                    continue;
                }

                // Make sure export format supports types of overlays in map
                bool gmmpOutput = (aOptions.General.mFormat == FormatUtils.Format.GMMP);

                // Online layers and template layers can go only into GMMP packages. For GPKG or
                // PDF, each one adds a message naming the layer and is skipped.
                if (overlay.IsOnlineRasterOverlay() && !gmmpOutput)
                {
                    string msg = string.Format(Localization.GetString("core_fmt_save_online_layers_to_gmmp_only"), overlay.GetDescription());
                    aIncompatibleOverlays.Add(msg);
                    continue;
                }

                if (overlay.IsFeatureTemplateOverlay() && !gmmpOutput)
                {
                    string msg = string.Format(Localization.GetString("core_fmt_save_tpl_layer_sto_gmmp_only"), overlay.GetDescription());
                    aIncompatibleOverlays.Add(msg);
                    continue;
                }

                // For GMMP, a raster layer is kept only if it is a JP2Overlay, a
                // TelriRiaGridOverlay or an online layer; any other raster gets a message. Rasters
                // bound for other formats pass this check.
                if (overlay.IsRasterOverlay() && gmmpOutput)
                {
                    if (!(overlay is JP2Overlay) &&     // Only JP2Overlay can be saved natively as-is out of raster overlays
                        !(overlay is TelriRiaGridOverlay) &&
                        !overlay.IsOnlineRasterOverlay())
                    {
                        string msg = string.Format(Localization.GetString("core_fmt_cannot_save_non-gmmp_raster_layer"), overlay.GetDescription());
                        aIncompatibleOverlays.Add(msg);
                        continue;
                    }
                }

                exportOverlays.Add(overlay);
            }

            return exportOverlays;
        }

        /// <summary>
        /// Collects writable, non-empty raster overlays that report IsVertical, in list order.
        /// Hidden overlays are included, unlike in GetElevationAtGlobalCoord.
        /// </summary>
        public RasterOverlayList GetVerticalLayers()
        {
            RasterOverlayList vertLayers = new RasterOverlayList();

            foreach (GeographicOverlay overlay in mOverlays)
            {
                if (!overlay.IsReadOnly() && !overlay.IsEmpty() && overlay.IsRasterOverlay())
                {
                    RasterOverlay rasterOverlay = overlay as RasterOverlay;

                    if (rasterOverlay.IsVertical())
                    {
                        vertLayers.Add(rasterOverlay);
                    }
                }
            }

            return vertLayers;
        }

        // Name of layer
        public string GetOverlayDescription(int aOverlayIndex)
        {
            string desc = "";

            // Out-of-range indices return an empty string. A null or empty description falls back
            // to the overlay's filename.
            if (IsOverlayIdxValid(aOverlayIndex))
            {
                desc = mOverlays[aOverlayIndex].GetDescription();

                if (string.IsNullOrEmpty(desc))
                {
                    // No description. Use filename.
                    desc = mOverlays[aOverlayIndex].GetFilename();
                }
            }

            return desc;
        }

        /// <summary>
        /// Renaming marks that overlay modified. Renaming a special overlay also means the
        /// name-based Is*Overlay checks stop recognising it.
        /// </summary>
        public void SetOverlayDescription(int aOverlayIndex, string aDesc)
        {
            if (IsOverlayIdxValid(aOverlayIndex))
            {
                mOverlays[aOverlayIndex].SetDescription(aDesc);
                mOverlays[aOverlayIndex].SetModified(true);
            }
        }

        public bool HasOverlayDescription(string aDesc)
        {
            foreach (GeographicOverlay overlay in mOverlays)
            {
                string layerDesc = overlay.GetDescription();

                // String.Compare with ignoreCase set to true, so "Roads" and "ROADS" count as the
                // same name.
                if (String.Compare(aDesc, layerDesc, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Invalid indices and non-raster overlays read as 0, and the setter below ignores them.
        /// </summary>
        public uint GetOverlayTranslucency(int aOverlayIndex)
        {
            uint translucency = 0;

            if (IsOverlayIdxValid(aOverlayIndex) && mOverlays[aOverlayIndex].IsRasterOverlay())
            {
                translucency = (mOverlays[aOverlayIndex] as RasterOverlay).GetTranslucency();
            }

            return translucency;
        }

        public void SetOverlayTranslucency(int aOverlayIndex, uint aTranslucency)
        {
            if (IsOverlayIdxValid(aOverlayIndex) && mOverlays[aOverlayIndex].IsRasterOverlay())
            {
                (mOverlays[aOverlayIndex] as RasterOverlay).SetTranslucency(aTranslucency);
            }
        }

        public RasterOverlay.SamplingMethod GetOverlayResamplingMethod(int aOverlayIndex)
        {
            // NearestNeighbor is what invalid indices and non-raster overlays report; it says
            // nothing about any overlay's actual setting.
            RasterOverlay.SamplingMethod resMethod = RasterOverlay.SamplingMethod.NearestNeighbor;

            if (IsOverlayIdxValid(aOverlayIndex) && mOverlays[aOverlayIndex].IsRasterOverlay())
            {
                resMethod = (mOverlays[aOverlayIndex] as RasterOverlay).GetResamplingMethod();
            }

            return resMethod;
        }

        public void SetOverlayResamplingMethod(int aOverlayIndex, RasterOverlay.SamplingMethod aResamplingMethod)
        {
            if (IsOverlayIdxValid(aOverlayIndex) && mOverlays[aOverlayIndex].IsRasterOverlay())
            {
                (mOverlays[aOverlayIndex] as RasterOverlay).SetResamplingMethod(aResamplingMethod);
            }
        }

        public void GetOverlayMetadata(int aOverlayIndex, AttrValueList aMetadata)
        {
            if (IsOverlayIdxValid(aOverlayIndex))
            {
                mOverlays[aOverlayIndex].GetMetadata(aMetadata);
            }
        }

        public bool IsOverlayHidden(int aOverlayIndex)
        {
            bool isHidden = false;

            if (IsOverlayIdxValid(aOverlayIndex))
            {
                isHidden = mOverlays[aOverlayIndex].IsHidden();
            }

            return isHidden;
        }

        public bool IsOverlayModified(int aOverlayIndex)
        {
            bool isModified = false;

            if (IsOverlayIdxValid(aOverlayIndex))
            {
                isModified = mOverlays[aOverlayIndex].IsModified();
            }

            return isModified;
        }

        /// <summary>
        /// The selection is cleared whenever the selected feature belongs to this overlay, whether
        /// the overlay is being hidden or shown.
        /// </summary>
        public void SetOverlayHidden(int aOverlayIndex, bool aIsHidden)
        {
            if (IsOverlayIdxValid(aOverlayIndex))
            {
                // Clear any active feature selection for overlays that are hidden
                Feature selectedFeature = mFeatureEditController.GetSelectedFeature();

                if (selectedFeature != null && (selectedFeature.GetParent() == mOverlays[aOverlayIndex]))
                {
                    mFeatureEditController.ClearSelectedFeature();
                }

                mOverlays[aOverlayIndex].SetHidden(aIsHidden);
            }
        }

        public bool IsOverlayFeatureSelectable(int aOverlayIndex)
        {
            bool isSelectable = false;

            if (IsOverlayIdxValid(aOverlayIndex) && mOverlays[aOverlayIndex].IsVectorOverlay())
            {
                isSelectable = (mOverlays[aOverlayIndex] as VectorOverlay).IsSelectable();
            }

            return isSelectable;
        }

        /// <summary>
        /// Returns true only when a selected feature in this overlay was cleared. The selection is
        /// cleared whatever the value of aSelectable.
        /// </summary>
        public bool SetOverlayFeatureSelectable(int aOverlayIndex, bool aSelectable)
        {
            bool hadSelection = false;

            if (IsOverlayIdxValid(aOverlayIndex) && mOverlays[aOverlayIndex].IsVectorOverlay())
            {
                VectorOverlay vectorOverlay = (mOverlays[aOverlayIndex] as VectorOverlay);
                vectorOverlay.SetSelectable(aSelectable);

                // Clear any active feature selection for overlays that aren't selectable
                Feature selectedFeature = mFeatureEditController.GetSelectedFeature();

                if (selectedFeature != null && (selectedFeature.GetParent() == vectorOverlay))
                {
                    mFeatureEditController.ClearSelectedFeature();
                    hadSelection = true;
                }
            }

            return hadSelection;
        }

        /// <summary>
        /// Appends at the end of the list under mOverlaysLock and marks the map modified.
        /// Index-based methods then see the new overlay at GetOverlayCount() - 1.
        /// </summary>
        public void AddOverlay(GeographicOverlay aOverlay)
        {
            lock (mOverlaysLock)
            {
                mOverlays.Add(aOverlay);
                mModified = true;
            }
        }

        /// <summary>
        /// Builds one or more online raster overlays for aSource. Unless the bounds type is View,
        /// it zooms to the requested bounds, then appends the overlays. Returns false, adding
        /// nothing, if no layer was built or the requested bounds are invalid.
        /// </summary>
        public bool AddOnlineDataLayer(OnlineDataSource aSource, OnlineDataSource.LoadBoundsOptions aOptions)
        {
            // Create online imagery layer
            OnlineRasterOverlayList loadedLayers = new OnlineRasterOverlayList();

            switch (aSource.mType)
            {
                case OnlineDataSource.Type.OSM:
                    CreateOsmOverlay(aSource, loadedLayers);
                    break;

                case OnlineDataSource.Type.GoogleMaps:
                    CreateGMapOverlay(aSource, loadedLayers);
                    break;

                case OnlineDataSource.Type.WMS:
                    // Credentials are empty here. A server that answers unauthorized still yields
                    // an overlay flagged as needing login, which GetOnlineOverlayForLogin can find
                    // later.
                    CreateWmsOverlay(aSource, loadedLayers, "", "");
                    break;

                case OnlineDataSource.Type.WMTS:
                    CreateWmtsOverlay(aSource, loadedLayers, "", "");
                    break;

                default:
                    Debug.Assert(false);
                    break;
            }

            // No layer built, whether from a failed load or an unhandled source type, means
            // nothing is added and false is returned.
            if (loadedLayers.IsEmpty())
            {
                return false;
            }

            // Add overlay to workspace
            if (aOptions.GetBoundsType() != OnlineDataSource.LoadBoundsType.View)    // Bounds defined, don't use horizontal view
            {
                // When explicit bounds are required, invalid bounds abort before any layer is
                // added.
                if (!aOptions.IsBoundsValid())
                {
                    return false;
                }

                // The zoom happens before the layers are appended, so it works from the world
                // bounds currently in the mapper.
                ZoomToBounds(aOptions.GetBounds());
            }

            // Each AddOverlay call takes mOverlaysLock itself. The auto-save lock around the whole
            // loop keeps a backup from catching only some of the new layers.
            try
            {
                LockAutoSave();

                foreach (OnlineRasterOverlay layer in loadedLayers)
                {
                    AddOverlay(layer);
                }
            }
            finally
            {
                UnlockAutoSave();
            }

            // An already active controller is left alone. Otherwise feature editing starts, which
            // SetActiveController now allows because IsDataLoaded is true.
            if (mActiveController == null)
            {
                // Set feature edit mode by default when data loaded
                SetActiveController(mFeatureEditController, true);
            }

            return true;
        }

        /// <summary>
        /// Out-of-range indices are ignored. After the removal, later overlays shift down one
        /// index, so callers holding indices must refresh them.
        /// </summary>
        public void UnloadOverlay(int aOverlayIndex)
        {
            lock (mOverlaysLock)
            {
                if (IsOverlayIdxValid(aOverlayIndex))
                {
                    // Clear any active feature selection for overlays that are being deleted
                    Feature selectedFeature = mFeatureEditController.GetSelectedFeature();

                    if (selectedFeature != null && (selectedFeature.GetParent() == mOverlays[aOverlayIndex]))
                    {
                        mFeatureEditController.ClearSelectedFeature();
                    }

                    // Unload is called on the overlay before it leaves the list. The selection
                    // check above has already made the edit controller drop any feature it held
                    // from this overlay.
                    mOverlays[aOverlayIndex].Unload();
                    mOverlays.RemoveAt(aOverlayIndex);
                    mModified = true;
                }
            }
        }

        public bool IsVectorOverlay(int aOverlayIndex)
        {
            bool isVect = false;

            if (IsOverlayIdxValid(aOverlayIndex) && mOverlays[aOverlayIndex].IsVectorOverlay())
            {
                isVect = true;
            }

            return isVect;
        }

        public bool IsRasterOverlay(int aOverlayIndex)
        {
            bool isRaster = false;

            if (IsOverlayIdxValid(aOverlayIndex) && mOverlays[aOverlayIndex].IsRasterOverlay())
            {
                isRaster = true;
            }

            return isRaster;
        }

        /// <summary>
        /// Decided by runtime type alone: true only when the overlay is a TelriRiaGridOverlay.
        /// </summary>
        public bool IsGridOverlay(int aOverlayIndex)
        {
            bool isGrid = false;

            if (IsOverlayIdxValid(aOverlayIndex))
            {
                TelriRiaGridOverlay gridOverlay = mOverlays[aOverlayIndex] as TelriRiaGridOverlay;

                if (gridOverlay != null)
                {
                    isGrid = true;
                }
            }

            return isGrid;
        }

        public bool IsOnlineOverlay(int aOverlayIndex)
        {
            bool isOnline = false;

            if (IsOverlayIdxValid(aOverlayIndex) && mOverlays[aOverlayIndex].IsOnlineRasterOverlay())
            {
                isOnline = true;
            }

            return isOnline;
        }

        public OnlineRasterOverlayList GetOnlineOverlays(bool aIncludeHidden)
        {
            OnlineRasterOverlayList onlineOverlays = new OnlineRasterOverlayList();

            foreach (GeographicOverlay overlay in mOverlays)
            {
                if (overlay.IsOnlineRasterOverlay())
                {
                    if (aIncludeHidden || !overlay.IsHidden())
                    {
                        OnlineRasterOverlay onlineOverlay = overlay as OnlineRasterOverlay;
                        onlineOverlays.Add(onlineOverlay);
                    }
                }
            }

            return onlineOverlays;
        }

        /// <summary>
        /// Returns the first online overlay, in list order, that reports IsLoginNeeded. Hidden
        /// overlays count only when aIncludeHidden is set.
        /// </summary>
        public OnlineRasterOverlay GetOnlineOverlayForLogin(bool aIncludeHidden)   // Returns null if not found
        {
            foreach (GeographicOverlay overlay in mOverlays)
            {
                if (overlay.IsOnlineRasterOverlay())
                {
                    if (aIncludeHidden || !overlay.IsHidden())
                    {
                        OnlineRasterOverlay onlineOverlay = overlay as OnlineRasterOverlay;

                        if (onlineOverlay.IsLoginNeeded())
                        {
                            return onlineOverlay;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Moves rather than swaps: the overlay at aCurrentOverlayIndex ends up at
        /// aNewOverlayIndex, and the overlays between shift by one. A copy is inserted first and
        /// the original removed afterwards, with the indices adjusted for the shift the insert
        /// causes.
        /// </summary>
        public void SwapOverlays(int aCurrentOverlayIndex, int aNewOverlayIndex)
        {
            lock (mOverlaysLock)
            {
                if (IsOverlayIdxValid(aCurrentOverlayIndex) && IsOverlayIdxValid(aNewOverlayIndex))
                {
                    int insertIdx = aCurrentOverlayIndex;
                    int removeIdx = aNewOverlayIndex;
                    GeographicOverlay overlay = mOverlays[aCurrentOverlayIndex];

                    if (removeIdx < insertIdx)
                    {
                        insertIdx++;
                    }
                    else
                    {
                        removeIdx++;
                    }

                    // Trace with [a,b,c,d]. Moving 1→3 gives removeIdx 4 and insertIdx 1: insert b
                    // at 4 → [a,b,c,d,b], then remove at 1 → [a,c,d,b]. Moving 3→1 gives insertIdx
                    // 4: insert d at 1 → [a,d,b,c,d], then remove at 4 → [a,d,b,c].
                    mOverlays.Insert(removeIdx, overlay);
                    mOverlays.RemoveAt(insertIdx);
                    mModified = true;
                }
            }
        }

        // Methods for accessing data
        public bool GetElevationAtGlobalCoord(double aX, double aY, ref float aElev)
        {
            // Walks the overlays in list order. The first visible vertical raster whose bounds
            // contain the point decides the answer, whether its lookup succeeds or fails.
            bool found = false;

            foreach (GeographicOverlay overlay in mOverlays)
            {
                if (overlay.IsRasterOverlay() && !overlay.IsHidden())       // Only use visible raster layers
                {
                    RasterOverlay rasterOverlay = overlay as RasterOverlay;

                    if (rasterOverlay.IsVertical())
                    {
                        // The bounds test comes before the elevation lookup, so rasters that don't
                        // cover the point are passed over and the search goes on.
                        if (overlay.GetGlobalBoundingRect().IsPointInRect(aX, aY))
                        {
                            if (!rasterOverlay.GetElevationAtCoord(aX, aY, ref aElev))
                            {
                                break;                      // Stop at first failed attempt
                            }
                            else
                            {
                                // Elevation is returned in meters, whatever unit the raster
                                // stores.
                                aElev = rasterOverlay.ConvertElevationToMeters(aElev);

                                found = true;
                                break;                      // Method only needs to run until overlay is found that returns data at position
                            }
                        }
                    }
                }
            }

            return found;
        }

        // Mesh projection methods
        public ProjSysList GetAvailableMeshBasedProjectionSystems()
        {
            HashSet<ProjSys> projSysHashSet = new HashSet<ProjSys>();               // Used to check for duplicates faster than scanning list
            ProjSysList projSysList = new ProjSysList();

            foreach (GeographicOverlay overlay in mOverlays)
            {
                Projection proj = overlay.GetNativeProjection();

                if (proj.IsMeshBasedProjection())
                {
                    ProjSys projSys = proj.GetProjectionSystem();

                    // Keeps the first occurrence of each projection system, in overlay order.
                    // Duplicates are detected through ProjSys equality and hashing.
                    if (!projSysHashSet.Contains(projSys))
                    {
                        projSysHashSet.Add(projSys);
                        projSysList.Add(projSys);
                    }
                }
            }

            return projSysList;
        }

        public MeshBasedProjection GetAvailableMeshBasedProjection(ProjSys aProjSys)
        {
            // Create an instance of the projection's class using the system's id by finding first overlay with that projection system
            foreach (GeographicOverlay overlay in mOverlays)
            {
                Projection proj = overlay.GetNativeProjection();

                if (proj.IsMeshBasedProjection() && proj.GetProjectionSystem() == aProjSys)
                {
                    // Returns Clone of the first matching overlay's projection, cast with as.
                    // Returns null when no overlay has a mesh-based projection for aProjSys.
                    return proj.Clone() as MeshBasedProjection;
                }
            }

            return null;
        }

        // Methods for accessing features
        public int GetFeatureCount(int aOverlayIndex)
        {
            // Invalid indices and non-vector overlays count as 0 features; the deleted-feature
            // count below behaves the same way.
            int count = 0;

            if (IsOverlayIdxValid(aOverlayIndex) && mOverlays[aOverlayIndex].IsVectorOverlay())
            {
                count = (mOverlays[aOverlayIndex] as VectorOverlay).GetFeatureCount();
            }

            return count;
        }

        public int GetDeletedFeatureCount(int aOverlayIndex)
        {
            int count = 0;

            if (IsOverlayIdxValid(aOverlayIndex) && mOverlays[aOverlayIndex].IsVectorOverlay())
            {
                count = (mOverlays[aOverlayIndex] as VectorOverlay).GetDeletedFeatureCount();
            }

            return count;
        }

        /// <summary>
        /// Hidden vector overlays never contribute, and with aSelectableOnly set, non-selectable
        /// overlays are skipped too. Points are gathered overlay by overlay in list order. GetLines
        /// and GetAreas follow the same rules.
        /// </summary>
        public PointList GetPoints(bool aSelectableOnly, bool aIncludeDeleted)              // Global
        {
            PointList points = new PointList();

            foreach (GeographicOverlay overlay in mOverlays)
            {
                if (overlay.IsVectorOverlay())
                {
                    VectorOverlay vectorOverlay = overlay as VectorOverlay;
                    bool usePoints = false;

                    // Visibility is tested first, so a hidden overlay is skipped even when
                    // aSelectableOnly is false.
                    if (!vectorOverlay.IsHidden())
                    {
                        if (aSelectableOnly)
                        {
                            usePoints = vectorOverlay.IsSelectable();
                        }
                        else
                        {
                            usePoints = true;
                        }
                    }

                    if (usePoints)
                    {
                        PointList overlayPoints = vectorOverlay.GetPoints(aIncludeDeleted);
                        points.AddRange(overlayPoints);
                    }
                }
            }

            return points;
        }

        public LineList GetLines(bool aSelectableOnly, bool aIncludeDeleted)                // Global
        {
            LineList lines = new LineList();

            foreach (GeographicOverlay overlay in mOverlays)
            {
                if (overlay.IsVectorOverlay())
                {
                    VectorOverlay vectorOverlay = overlay as VectorOverlay;
                    bool useLines = false;

                    if (!vectorOverlay.IsHidden())
                    {
                        if (aSelectableOnly)
                        {
                            useLines = vectorOverlay.IsSelectable();
                        }
                        else
                        {
                            useLines = true;
                        }
                    }

                    if (useLines)
                    {
                        LineList overlayLines = vectorOverlay.GetLines(aIncludeDeleted);
                        lines.AddRange(overlayLines);
                    }
                }
            }

            return lines;
        }

        public AreaList GetAreas(bool aSelectableOnly, bool aIncludeDeleted)                // Global
        {
            AreaList areas = new AreaList();

            foreach (GeographicOverlay overlay in mOverlays)
            {
                if (overlay.IsVectorOverlay())
                {
                    VectorOverlay vectorOverlay = overlay as VectorOverlay;
                    bool useAreas = false;

                    if (!vectorOverlay.IsHidden())
                    {
                        if (aSelectableOnly)
                        {
                            useAreas = vectorOverlay.IsSelectable();
                        }
                        else
                        {
                            useAreas = true;
                        }
                    }

                    if (useAreas)
                    {
                        AreaList overlayAreas = vectorOverlay.GetAreas(aIncludeDeleted);
                        areas.AddRange(overlayAreas);
                    }
                }
            }

            return areas;
        }

        /// <summary>
        /// Concatenates in the fixed order points, lines, areas, each passing through the same
        /// hidden and selectable filtering.
        /// </summary>
        public FeatureList GetFeatures(bool aPoints, bool aLines, bool aAreas, bool aSelectableOnly, bool aIncludeDeleted)       // Global
        {
            FeatureList features = new FeatureList();

            if (aPoints)
            {
                features.AddRange(GetPoints(aSelectableOnly, aIncludeDeleted));
            }

            if (aLines)
            {
                features.AddRange(GetLines(aSelectableOnly, aIncludeDeleted));
            }

            if (aAreas)
            {
                features.AddRange(GetAreas(aSelectableOnly, aIncludeDeleted));
            }

            return features;
        }

        /// <summary>
        /// Clears the selection flags in every vector overlay, hidden or not.
        /// </summary>
        public void UnselectAllFeatures()
        {
            foreach (GeographicOverlay overlay in mOverlays)
            {
                if (overlay.IsVectorOverlay())
                {
                    (overlay as VectorOverlay).UnselectAllFeatures();
                }
            }
        }

        /// <summary>
        /// Ignored for invalid indices and non-vector overlays.
        /// </summary>
        public void AssignFeatureIndexInLayerAttributes(int aOverlayIndex, bool aAllFeatures)
        {
            if (IsOverlayIdxValid(aOverlayIndex) && mOverlays[aOverlayIndex].IsVectorOverlay())
            {
                (mOverlays[aOverlayIndex] as VectorOverlay).AssignFeatureIndexInLayerAttributes(aAllFeatures);
            }
        }

        /// <summary>
        /// Scans points, then lines, then areas, keeping the closest feature within 20 units of
        /// aScreenPos. Only a strictly smaller distance replaces the current best, so on a tie the
        /// earlier candidate wins. A point at distance 5 beats a line also at 5, but a line at 4
        /// beats a point at 5.
        /// </summary>
        public Feature GetNearestFeature(Point2Di aScreenPos, bool aSelectableOnly)     // First feature touched, null if none
        {
            // Touch tolerance passed to IsFeatureNearSelection along with the screen position.
            uint maxTouchDist = 20;

            // All three kinds are always searched; these flags only gate the blocks below.
            bool considerPoints = true;
            bool considerLines = true;
            bool considerAreas = true;

            uint nearestDist = 0;
            Feature nearestFeature = null;

            if (considerPoints)
            {
                PointList points = GetPoints(aSelectableOnly, false);

                foreach (FeaturePoint point in points)
                {
                    uint distToPoint = 0;
                    if (!point.IsDeleted() && point.IsFeatureNearSelection(aScreenPos, maxTouchDist, ref distToPoint))
                    {
                        // The first candidate found is taken unconditionally, since nearestFeature
                        // is still null.
                        if (nearestFeature == null || (distToPoint < nearestDist))
                        {
                            nearestDist = distToPoint;
                            nearestFeature = point;
                        }
                    }
                }
            }

            if (considerLines)
            {
                LineList lines = GetLines(aSelectableOnly, false);

                foreach (FeatureLine line in lines)
                {
                    uint distToPoint = 0;
                    if (!line.IsDeleted() && line.IsFeatureNearSelection(aScreenPos, maxTouchDist, ref distToPoint))
                    {
                        if (nearestFeature == null || (distToPoint < nearestDist))
                        {
                            nearestDist = distToPoint;
                            nearestFeature = line;
                        }
                    }
                }
            }

            if (considerAreas)
            {
                AreaList areas = GetAreas(aSelectableOnly, false);

                foreach (FeatureArea area in areas)
                {
                    uint distToPoint = 0;
                    if (!area.IsDeleted() && area.IsFeatureNearSelection(aScreenPos, maxTouchDist, ref distToPoint))
                    {
                        if (nearestFeature == null || (distToPoint < nearestDist))
                        {
                            nearestDist = distToPoint;
                            nearestFeature = area;
                        }
                    }
                }
            }

            return nearestFeature;
        }

        public FeatureTemplateMap GetFeatureTemplateMap()
        {
            return mFeatureTemplateMap;
        }

        public VectorOverlayList GetOverlaysCompatibleWithFeatureType(Feature.FeatureType aFeatureType)        // Returns vector overlays compatible with a given feature type
        {
            VectorOverlayList overlaysOfType = new VectorOverlayList();

            foreach (GeographicOverlay overlay in mOverlays)
            {
                if (overlay.IsVectorOverlay())      // Always include standard vector overlays
                {
                    VectorOverlay vectorOverlay = overlay as VectorOverlay;

                    // Template overlays are vector overlays too, so they need this extra
                    // compatibility check. Non-template vector overlays, GPS and special overlays
                    // included, go straight into the list below.
                    if (overlay.IsFeatureTemplateOverlay())
                    {
                        FeatureTemplateOverlay templateOverlay = overlay as FeatureTemplateOverlay;

                        if (templateOverlay.IsFeatureTypeCompatible(aFeatureType))
                        {
                            overlaysOfType.Add(vectorOverlay);
                        }
                    }
                    else
                    {
                        overlaysOfType.Add(vectorOverlay);
                    }
                }

            }

            return overlaysOfType;
        }

        // Zoom and pan methods
        public void SetDefaultView()
        {
            // Without data the view is left unchanged.
            if (IsDataLoaded())
            {
                Rectangle2Dd layerBounds = mOverlays.GetGlobalBoundingRect(false, false);

                // Visible offline layers are tried first. If they have no extent, visible online
                // layers are included.
                if (layerBounds.IsEmpty())
                {
                    layerBounds = mOverlays.GetGlobalBoundingRect(false, true);
                }

                if (!layerBounds.IsEmpty())
                {
                    // Add 5% marign around map data
                    double borderPerc = 0.05;
                    // For a 1000 × 400 extent, the rectangle is inflated by 50 and 20 before
                    // zooming.
                    layerBounds.InflateRect(borderPerc * layerBounds.Width(), borderPerc * layerBounds.Height());

                    ZoomToBounds(layerBounds);
                }
            }
        }

        public void ZoomToOverlayBounds(int aOverlayIndex)
        {
            if (IsOverlayIdxValid(aOverlayIndex))
            {
                Rectangle2Dd overlayBounds = mOverlays[aOverlayIndex].GetGlobalBoundingRect();

                // Empty overlay bounds leave the view as it is. Otherwise the view fits this
                // overlay alone, hidden or not.
                if (overlayBounds.IsEmpty())
                {
                    return;
                }

                ZoomToBounds(overlayBounds);
            }
        }

        /// <summary>
        /// Fits all visible layers, online included, while placing aCenter at the middle of the
        /// screen. It does this by first growing the bounds on the side away from aCenter.
        /// </summary>
        public void ZoomToOverlaysBoundsCentered(Point2Dd aCenter)
        {
            if (IsDataLoaded())
            {
                Rectangle2Dd layerBounds = mOverlays.GetGlobalBoundingRect(false, true);
                if (layerBounds.IsEmpty())
                {
                    return;
                }

                // Expand bounds to make it centered on user location
                double leftDiff = aCenter.X - layerBounds.Center().X;
                double bottomDiff = aCenter.Y - layerBounds.Center().Y;

                // Trace: an X extent of 0–100 has center 50. With aCenter.X = 80, leftDiff = 30,
                // Right becomes 160 and the new center is 80. With aCenter.X = 20, leftDiff = −30,
                // Left becomes −60 and the center is 20. Y works the same way on Bottom and Top.
                if (leftDiff < 0)
                {
                    layerBounds.Left += 2 * leftDiff;
                }
                else
                {
                    layerBounds.Right += 2 * leftDiff;
                }

                if (bottomDiff < 0)
                {
                    layerBounds.Bottom += 2 * bottomDiff;
                }
                else
                {
                    layerBounds.Top += 2 * bottomDiff;
                }

                // Convert to screen coords and calc needed zoom scale / pan delta
                Rectangle2Dd viewBoundsHoriz = CoordinateMapper.GetWorldBounds();

                double horizWidthRatio = viewBoundsHoriz.Width() / layerBounds.Width();
                double vertWidthRatio = viewBoundsHoriz.Height() / layerBounds.Height();
                // The smaller of the two ratios makes both width and height fit; for example,
                // ratios 4 and 2.5 give 2.5. ZoomToBounds instead uses only the longer side of its
                // target.
                double zoomChange = Math.Min(horizWidthRatio, vertWidthRatio);

                mZoomController.Scale *= zoomChange;

                CoordinateMapper.MapToViewport(ref layerBounds);
                CoordinateMapper.MapToViewport(ref viewBoundsHoriz);

                // Same pan formula as ZoomToBounds, scaled by zoomChange.
                mPanController.PanX = zoomChange * (viewBoundsHoriz.Center().X - layerBounds.Center().X + mPanController.PanX);
                mPanController.PanY = zoomChange * (viewBoundsHoriz.Center().Y - layerBounds.Center().Y + mPanController.PanY);
            }
        }

        /// <summary>
        /// Scales the zoom so the longer side of aBoundsGlobal fills the same side of the current
        /// world bounds. It then sets pan so the target's center moves to the view center. An empty
        /// target or empty world bounds leave the view unchanged.
        /// </summary>
        public void ZoomToBounds(Rectangle2Dd aBoundsGlobal)
        {
            if (aBoundsGlobal.IsEmpty())
            {
                return;
            }

            // Calculate the zoom ratio
            Rectangle2Dd viewBoundsHoriz = CoordinateMapper.GetWorldBounds();

            if (viewBoundsHoriz.IsEmpty())
            {
                return;
            }

            double fitRatio = 1.0;

            // Trace: with world bounds 2000 × 1500 and a 500 × 200 target, widths are compared,
            // fitRatio = 2000 / 500 = 4, and the zoom scale is multiplied by 4.
            if (aBoundsGlobal.Width() > aBoundsGlobal.Height())
            {
                fitRatio = viewBoundsHoriz.Width() / aBoundsGlobal.Width();
            }
            else
            {
                fitRatio = viewBoundsHoriz.Height() / aBoundsGlobal.Height();
            }

            // Within this class the mapper takes Scale only in Render when aRefreshView is set.
            // The mappings below therefore use the view as last rendered, not the new zoom.
            mZoomController.Scale *= fitRatio;

            // Convert layer bounds to screen pixels
            CoordinateMapper.MapToViewport(ref aBoundsGlobal);
            CoordinateMapper.MapToViewport(ref viewBoundsHoriz);

            // Pan is tricky. It effects zoom to match the current zoom value.
            // We therefore need to take in to account the zoom when calculating pan to have the desired effect
            mPanController.PanX = fitRatio * (viewBoundsHoriz.Center().X - aBoundsGlobal.Center().X + mPanController.PanX);
            // For PanX above: with viewport center 400, target center 300, old PanX 0 and fitRatio
            // 2, PanX = 2 × (400 − 300 + 0) = 200.
            mPanController.PanY = fitRatio * (viewBoundsHoriz.Center().Y - aBoundsGlobal.Center().Y + mPanController.PanY);
        }

        /// <summary>
        /// True when a GPS fix exists and its screen position falls outside the viewport shrunk by
        /// 10% of its size. Without a fix the answer is false.
        /// </summary>
        public bool IsCenterOnGpsLocationNeeded()
        {

            // Check if GPS location is still "close to being seen" on screen
            Rectangle2Dd viewBoundsScreen = CoordinateMapper.GetViewportBounds();
            // Taking the absolute height makes the shrink amount negative, an inward shrink,
            // whatever sign Height() reports. For an 800 × 600 viewport the amounts passed are −80
            // and −60.
            viewBoundsScreen.InflateRect(-0.1 * viewBoundsScreen.Width(), -0.1 * Math.Abs(viewBoundsScreen.Height()));   // Shrink viewport a little

            Point2Dd currPosGlobal = new Point2Dd();

            if (GetCurrentGpsLocationGlobal(ref currPosGlobal))
            {
                Point2Dd currPosScreen = new Point2Dd(currPosGlobal.X, currPosGlobal.Y);
                CoordinateMapper.MapToViewport(ref currPosScreen);

                if (!viewBoundsScreen.IsPointInRect(currPosScreen))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Pans by the screen-pixel offset between the viewport center and the current GPS
        /// position, going through Begin, Change and End like a user pan. Without a fix nothing
        /// changes.
        /// </summary>
        public void CenterOnGpsLocation()
        {
            // Convert layer bounds to screen pixels
            Rectangle2Dd viewBoundsHoriz = CoordinateMapper.GetViewportBounds();
            Point2Dd currPosGlobal = new Point2Dd();

            if (GetCurrentGpsLocationGlobal(ref currPosGlobal))
            {
                Point2Dd currPosScreen = new Point2Dd(currPosGlobal.X, currPosGlobal.Y);
                CoordinateMapper.MapToViewport(ref currPosScreen);

                double deltaX = viewBoundsHoriz.Center().X - currPosScreen.X;
                double deltaY = viewBoundsHoriz.Center().Y - currPosScreen.Y;

                // Pan to center GPS location on screen
                BeginPan();
                ChangePan(deltaX, deltaY);
                EndPan();
            }
        }

        /// <summary>
        /// Changes the global projection only when it differs, then lets each overlay recompute for
        /// it and refreshes world bounds. The auto-save lock keeps a backup from running in the
        /// middle of the change.
        /// </summary>
        public void SetProjection(Projection aProj)
        {
            try
            {
                LockAutoSave();

                if (!CoordinateTransforms.GlobalProjection.Equals(aProj))
                {
                    CoordinateTransforms.GlobalProjection = aProj;       // Set new global projection

                    foreach (GeographicOverlay overlay in mOverlays)      // Reevaluate the bounding rectangles of all overlays
                    {
                        overlay.HandleProjectionChanged();
                    }

                    UpdateBoundingRect();
                }
            }
            finally
            {
                UnlockAutoSave();
            }
        }

        // Map Rendering methods
        public void Render(IGraphicsContext aGC, bool aFullRender, bool aRefreshView)
        {
            // Without a cached image there is nothing to copy, so a full render is forced.
            if (mBackgroundImage == null)
            {
                aFullRender = true;
            }

            // Rebuilds the mapper from scratch: world bounds from the data, viewport from the
            // context size, then zoom and pan from the controllers. The zoom and pan controllers
            // hold the lasting view state; the mapper is derived from them here.
            if (aRefreshView)
            {
                CoordinateMapper.Reset();
                UpdateBoundingRect();              // Maintain current view on screen

                Rectangle2Dd viewBoundsHoriz = CoordinateMapper.GetWorldBounds();

                // Empty world bounds end Render without drawing anything or calling PostDraw.
                if (viewBoundsHoriz.IsEmpty())
                {
                    return;
                }

                Rectangle2Dd viewBoundsScreen = new Rectangle2Dd(0.0, aGC.Height(), aGC.Width(), 0.0);

                CoordinateMapper.SetViewportBounds(viewBoundsScreen);

                // Apply zoom
                CoordinateMapper.ZoomBy(mZoomController.Scale);

                // Read again after ZoomBy, because the zoom changed the world bounds that the pan
                // is measured against.
                viewBoundsHoriz = CoordinateMapper.GetWorldBounds();

                // Apply pan
                Point2Dd center = viewBoundsHoriz.Center();
                // Pan is stored in screen pixels and converted to world units here. With world
                // width 2000, screen width 1000 and PanX 100, the center moves by 200 world units.
                center.X -= viewBoundsHoriz.Width() * mPanController.PanX / viewBoundsScreen.Width();
                center.Y -= viewBoundsHoriz.Height() * mPanController.PanY / viewBoundsScreen.Height();
                CoordinateMapper.Pan(center);
            }

            // A full render draws every overlay and caches the result. Otherwise the cached bitmap
            // is copied back, which shows only what the last full render drew.
            if (aFullRender)
            {
                Stopwatch timer = new Stopwatch();
                timer.Start();

                // Render all displayable vector and raster feature layers
                aGC.SetBkColor(Configuration.BackgroundColor);

                if (IsDataLoaded())
                {
                    RenderWorkspace renderer = new RenderWorkspace();

                    // Rendering holds mOverlaysLock, so the methods that add, remove or move
                    // overlays under that lock wait until drawing ends.
                    lock (mOverlaysLock)
                    {
                        renderer.RenderOverlays(mOverlays, aGC);
                    }
                }

                // The cache is taken before PostDraw, so controller drawing is not stored in it
                // and is redrawn on top on every call.
                mBackgroundImage = aGC.ToBitmap();
                timer.Stop();
            }
            else
            {
                Stopwatch timer = new Stopwatch();
                timer.Start();

                aGC.BitBlt(0, 0, aGC.Width(), aGC.Height(), mBackgroundImage, 0, 0);
                timer.Stop();
            }

            // Perform any post-draw operations that need to be directly rendered to buffer previous draw call
            if (mActiveController != null)
            {
                mActiveController.PostDraw(aGC);
            }
        }

        /// <summary>
        /// Creates a point at aPoint, given in the global projection, in the overlay
        /// GetDefaultNewFeatureOverlay picks for non-GPS points. The feature is not added here; it
        /// goes to the platform edit dialog with its target overlay. Returns false when no overlay
        /// is found or reprojection fails.
        /// </summary>
        public bool AddUserPointFeature(Point2Dd aPoint)
        {
            // Passing false applies the non-GPS rules of GetDefaultNewFeatureOverlay, so a GPS
            // layer marked as default is passed over.
            VectorOverlay overlay = GetDefaultNewFeatureOverlay(Feature.FeatureType.ePoint, false);

            if (overlay == null)
            {
                return false;
            }

            // Project coordinates from current view projection to projection of overlay
            Projection viewProj = CoordinateTransforms.GlobalProjection;
            Projection overlayProj = overlay.GetNativeProjection();

            // Reprojection is skipped when the overlay already uses the global projection;
            // otherwise aPoint is converted into the overlay's native projection.
            if (!viewProj.Equals(overlayProj))
            {
                if (!CoordinateTransforms.ProjectPoint(ref aPoint, viewProj, overlayProj))
                {
                    return false;
                }
            }

            // The feature class is the one set with SetDefaultNewPointFeatureClass. It is
            // PFC_UNKNOWN until then, and again after UnloadAll.
            FeaturePoint feature = new FeaturePoint(overlay, aPoint, GetDefaultNewPointFeatureClass(), -1, -1);

            AddBaseAttributes(feature);
            ShowFeatureEditDlg(feature, overlay);       // Always added to host overlay if user adds feauture

            return true;
        }

        /// <summary>
        /// Same flow as AddUserPointFeature, for a line of at least 2 points, using the default
        /// line class.
        /// </summary>
        public bool AddUserLineFeature(PolyPoint aPoints)
        {
            if (aPoints.Count < 2)
            {
                return false;               // Too few points for line feautre
            }

            VectorOverlay overlay = GetDefaultNewFeatureOverlay(Feature.FeatureType.eLine, false);

            if (overlay == null)
            {
                return false;
            }

            // Project coordinates from current view projection to projection of overlay
            Projection viewProj = CoordinateTransforms.GlobalProjection;
            Projection overlayProj = overlay.GetNativeProjection();

            if (!viewProj.Equals(overlayProj))
            {
                if (!CoordinateTransforms.ProjectPointList(aPoints, viewProj, overlayProj))
                {
                    return false;
                }
            }

            FeatureLine feature = new FeatureLine(overlay, aPoints, GetDefaultNewLineFeatureClass(), -1, -1);

            AddBaseAttributes(feature);
            ShowFeatureEditDlg(feature, overlay);       // Always added to host overlay if user adds feauture

            return true;
        }

        /// <summary>
        /// Same flow for an area, which needs at least 3 points and uses the default area class.
        /// </summary>
        public bool AddUserAreaFeature(PolyPoint aPoints)
        {
            if (aPoints.Count < 3)
            {
                return false;               // Too few points for area feautre
            }

            VectorOverlay overlay = GetDefaultNewFeatureOverlay(Feature.FeatureType.eArea, false);

            if (overlay == null)
            {
                return false;
            }

            // Project coordinates from current view projection to projection of overlay
            Projection viewProj = CoordinateTransforms.GlobalProjection;
            Projection overlayProj = overlay.GetNativeProjection();

            if (!viewProj.Equals(overlayProj))
            {
                if (!CoordinateTransforms.ProjectPointList(aPoints, viewProj, overlayProj))
                {
                    return false;
                }
            }

            FeatureArea feature = new FeatureArea(overlay, aPoints, GetDefaultNewAreaFeatureClass(), -1, -1);

            AddBaseAttributes(feature);
            ShowFeatureEditDlg(feature, overlay);       // Always added to host overlay if user adds feauture

            return true;
        }

        /// <summary>
        /// GPS point flow: the overlay is chosen with the GPS flag, the class comes from
        /// configuration, and GPS attributes are added. With bShowDlg false, the point is added
        /// immediately under the auto-save lock instead of going through the dialog.
        /// </summary>
        public bool AddGpsPointFeature(Point2Dd aPoint, float aElev, bool bShowDlg)
        {
            VectorOverlay overlay = GetDefaultNewFeatureOverlay(Feature.FeatureType.ePoint, true);

            if (overlay == null)
            {
                return false;
            }

            // Project coordinates from current view projection to projection of overlay
            Projection viewProj = CoordinateTransforms.GlobalProjection;
            Projection overlayProj = overlay.GetNativeProjection();

            if (!viewProj.Equals(overlayProj))
            {
                if (!CoordinateTransforms.ProjectPoint(ref aPoint, viewProj, overlayProj))
                {
                    return false;
                }
            }

            FeaturePoint feature = new FeaturePoint(overlay, aPoint, Configuration.DefaultGpsPointType, -1, -1);
            feature.SetElevation(aElev);


            AddBaseAttributes(feature);
            AddGpsAttributes(feature);

            if (bShowDlg)
            {
                ShowFeatureEditDlg(feature, overlay);       // Always added to host overlay if user adds feauture
            }
            else
            {
                // The direct add marks the overlay modified, so IsModified and the next backup
                // pick it up.
                try
                {
                    LockAutoSave();
                    overlay.AddPoint(feature);
                    overlay.SetModified(true);
                }
                finally
                {
                    UnlockAutoSave();
                }
            }

            // Recorded in the auto-create list on both paths, including the dialog path where the
            // feature is not yet in any overlay.
            mGpsAutoCreatePoints.Add(feature);

            return true;
        }

        /// <summary>
        /// Builds a point from averaged GPS statistics. The location goes from lon/lat to global
        /// coordinates, then into the target overlay's projection, and the averaging results are
        /// stored as attributes before the dialog opens.
        /// </summary>
        public bool AddGpsAveragePointFeature(GpsAverageController.Statistics aStats)
        {
            Point2Dd avgPointGlobal = new Point2Dd(aStats.mAveLocation.mLongitude, aStats.mAveLocation.mLatitude);

            // Longitude goes into X and latitude into Y before ProjectPointFromLatLon converts
            // them in place.
            if (!CoordinateTransforms.GlobalProjection.ProjectPointFromLatLon(ref avgPointGlobal.X, ref avgPointGlobal.Y))
            {
                return false;
            }

            VectorOverlay overlay = GetDefaultNewFeatureOverlay(Feature.FeatureType.ePoint, true);

            if (overlay == null)
            {
                return false;
            }

            // Project coordinates from current view projection to projection of overlay
            Projection viewProj = CoordinateTransforms.GlobalProjection;
            Projection overlayProj = overlay.GetNativeProjection();

            if (!viewProj.Equals(overlayProj))
            {
                if (!CoordinateTransforms.ProjectPoint(ref avgPointGlobal, viewProj, overlayProj))
                {
                    return false;
                }
            }

            FeaturePoint feature = new FeaturePoint(overlay, avgPointGlobal, Configuration.DefaultGpsPointType, -1, -1);
            feature.SetElevation(aStats.mAveLocation.mElevation);
            
            AddBaseAttributes(feature);

            // Set values that are populated from average gps calcs
            feature.SetAttribute("AVEGPS_HORZ_ACC", $"{Math.Round(aStats.mAveLocation.mHorzAccuracy, 2)} m");
            // Accuracies are rounded to 2 decimals with a unit suffix; for example, 1.23456
            // becomes "1.23 m".
            feature.SetAttribute("AVEGPS_VERT_ACC", $"{Math.Round(aStats.mAveLocation.mVertAccuracy, 2)} m");
            feature.SetAttribute("AVEGPS_NUM_POINTS", $"{aStats.mNumPoints}");
            // Elapsed seconds keep one decimal, so 12.345 s becomes "12.3 s". The timestamp uses
            // the current culture's general "G" date and time format.
            feature.SetAttribute("AVEGPS_ELASPSED_TIME", $"{Math.Round(aStats.mElapsedTime.TotalSeconds, 1)} s");            
            feature.SetAttribute("AVEGPS_TIMESTAMP", aStats.mAveLocation.mTimestamp.ToString("G"));

            ShowFeatureEditDlg(feature, overlay);       // Always added to host overlay if user adds feature

            return true;
        }

        /// <summary>
        /// Same GPS flow for a line of at least 2 points; aElevs is passed to the feature together
        /// with the points.
        /// </summary>
        public bool AddGpsLineFeature(PolyPoint aPoints, ElevList aElevs)
        {
            if (aPoints.Count < 2)
            {
                return false;               // Too few points for line feautre
            }

            VectorOverlay overlay = GetDefaultNewFeatureOverlay(Feature.FeatureType.eLine, true);

            if (overlay == null)
            {
                return false;
            }

            // Project coordinates from current view projection to projection of overlay
            Projection viewProj = CoordinateTransforms.GlobalProjection;
            Projection overlayProj = overlay.GetNativeProjection();

            if (!viewProj.Equals(overlayProj))
            {
                if (!CoordinateTransforms.ProjectPointList(aPoints, viewProj, overlayProj))
                {
                    return false;
                }
            }
            
            FeatureLine feature = new FeatureLine(overlay, aPoints, Configuration.DefaultGpsLineType, -1, -1, null, null, aElevs);

            AddBaseAttributes(feature);
            ShowFeatureEditDlg(feature, overlay);

            return true;
        }

        /// <summary>
        /// Area counterpart of AddGpsLineFeature, needing at least 3 points.
        /// </summary>
        public bool AddGpsAreaFeature(PolyPoint aPoints, ElevList aElevs)
        {
            if (aPoints.Count < 3)
            {
                return false;               // Too few points for area feautre
            }

            VectorOverlay overlay = GetDefaultNewFeatureOverlay(Feature.FeatureType.eArea, true);

            if (overlay == null)
            {
                return false;
            }

            // Project coordinates from current view projection to projection of overlay
            Projection viewProj = CoordinateTransforms.GlobalProjection;
            Projection overlayProj = overlay.GetNativeProjection();

            if (!viewProj.Equals(overlayProj))
            {
                if (!CoordinateTransforms.ProjectPointList(aPoints, viewProj, overlayProj))
                {
                    return false;
                }
            }

            FeatureArea feature = new FeatureArea(overlay, aPoints, Configuration.DefaultGpsAreaType, -1, -1, null, null, aElevs);

            AddBaseAttributes(feature);
            ShowFeatureEditDlg(feature, overlay);

            return true;
        }

        /// <summary>
        /// Creates a GPS point that records a strike and dip reading. Its symbol is rotated to the
        /// dip azimuth, and its label is the dip angle.
        /// </summary>
        public bool AddStrikeAndDipPointFeature(Point2Dd aPoint, float aElev, double aDipAzimuthRad, double aDipRad)
        {
            // Radians become whole degrees by truncation: 0.7854 rad → 45.0° → 45, and 1.0 rad →
            // 57.29° → 57.
            uint dipAziDeg = (uint)MathUtils.RadToDeg(aDipAzimuthRad);
            uint dipDeg = (uint)MathUtils.RadToDeg(aDipRad);
            // Strike is dip azimuth minus 90°, computed as + 270 mod 360 to stay unsigned: 45 →
            // 315, 120 → 30.
            uint strikeAziDeg = (dipAziDeg + 270) % 360;

            VectorOverlay overlay = GetDefaultNewFeatureOverlay(Feature.FeatureType.ePoint, true);

            if (overlay == null)
            {
                return false;
            }

            // Project coordinates from current view projection to projection of overlay
            Projection viewProj = CoordinateTransforms.GlobalProjection;
            Projection overlayProj = overlay.GetNativeProjection();

            if (!viewProj.Equals(overlayProj))
            {
                if (!CoordinateTransforms.ProjectPoint(ref aPoint, viewProj, overlayProj))
                {
                    return false;
                }
            }

            PointSymbolType strikeDipSymType = IconFactory.BuildRotatedAndScaledSymbol(PointSymbolType.FirstGeologySmall, dipAziDeg, 0, 0.0f);

            FeaturePoint feature = new FeaturePoint(overlay, aPoint, Configuration.DefaultGpsPointType, -1, -1, null,
                                                    strikeDipSymType);

            feature.SetElevation(aElev);
            // The label shows only the dip angle. All three numbers are also written as
            // attributes, after the base and GPS attributes.
            feature.SetLabel($"{dipDeg}");

            AddBaseAttributes(feature);
            AddGpsAttributes(feature);

            feature.SetAttribute("DIP", $"{dipDeg}");
            feature.SetAttribute("DIP_AZI", $"{dipAziDeg}");
            feature.SetAttribute("STRIKE_AZI", $"{strikeAziDeg}");

            ShowFeatureEditDlg(feature, overlay);       // Always added to host overlay if user adds feauture

            return true;
        }

        /// <summary>
        /// Unlike the other point methods, aPointLatLon is projected straight from lat/lon into the
        /// overlay's native projection, with no step through the global projection.
        /// </summary>
        public bool AddAddressPointFeature(Point2Dd aPointLatLon, string aAddr, AttrValueList aAttrValList)
        {
            VectorOverlay overlay = GetDefaultNewFeatureOverlay(Feature.FeatureType.ePoint, false);

            if (overlay == null)
            {
                return false;
            }

            // Project coordinates from current view projection to projection of overlay
            Projection ovProj = overlay.GetNativeProjection();
            Point2Dd projPt = new Point2Dd(aPointLatLon);

            if (!ovProj.ProjectPointFromLatLon(ref projPt.X, ref projPt.Y))
            {
                return false;
            }

            FeaturePoint feature = new FeaturePoint(overlay, projPt, GetDefaultNewPointFeatureClass(), -1, -1);
            feature.SetLabel(aAddr);

            // Caller-supplied attributes are set before the base attributes are added.
            foreach (AttrValue av in aAttrValList)
            {
                feature.SetAttribute(av.Name, av.Value);
            }

            AddBaseAttributes(feature);
            ShowFeatureEditDlg(feature, overlay);       // Always added to host overlay if user adds feauture

            return true;
        }

        /// <summary>
        /// Adds one camera point for each picture that exists on disk, has a location and projects;
        /// a picture failing any step is skipped silently. Returns true if at least one point was
        /// added. Points go straight into the overlay without the edit dialog.
        /// </summary>
        public bool AddPicturePoints(PicturePointInfoList aPictures)
        {
            bool isAdded = false;

            PicturePointsOverlay overlay = GetPicturePointsOverlay();

            if (overlay == null)
            {
                return false;
            }

            foreach (PicturePointInfo picInfo in aPictures)
            {
                // Each picture is checked in order: the file exists, its location is readable,
                // lon/lat projects into the global projection, and reprojection into the overlay
                // succeeds.
                if (FileSysUtils.FileExists(picInfo.GetImageFilename()))
                {
                    double lat = 0.0;
                    double lon = 0.0;

                    if (picInfo.GetLocation(ref lat, ref lon))
                    {
                        Point2Dd position = new Point2Dd(lon, lat);

                        if (CoordinateTransforms.GlobalProjection.ProjectPointFromLatLon(ref position.X, ref position.Y))
                        {
                            // Project coordinates from current view projection to projection of overlay
                            Projection viewProj = CoordinateTransforms.GlobalProjection;
                            Projection overlayProj = overlay.GetNativeProjection();

                            // Short-circuit evaluation skips ProjectPoint when the two projections
                            // are equal.
                            if (viewProj.Equals(overlayProj) || CoordinateTransforms.ProjectPoint(ref position, viewProj, overlayProj))
                            {
                                FeaturePoint newFeature = new FeaturePoint(overlay, position, FeatureClass.PointFeatureClass.PFC_CAMERA, -1, -1);
                                newFeature.SetAttribute("IMAGE_LINK", picInfo.GetImageFilename());

                                AddBaseAttributes(newFeature);

                                try
                                {
                                    // Each picture takes and releases the auto-save lock
                                    // separately.
                                    LockAutoSave();
                                    overlay.AddPoint(newFeature);
                                    overlay.SetModified(true);
                                }
                                finally
                                {
                                    UnlockAutoSave();
                                }

                                isAdded = true;
                            }
                        }
                    }
                }
            }

            return isAdded;
        }

        /// <summary>
        /// Like AddPicturePoints, but positioned at the current GPS fix, with its elevation and GPS
        /// attributes. Returns false when there is no fix or projection fails.
        /// </summary>
        public bool AddQuickPicturePoint(string aImageFilename)
        {
            PicturePointsOverlay overlay = GetPicturePointsOverlay();

            if (overlay == null)
            {
                return false;
            }

            GpsLocation loc = new GpsLocation();

            // Without a current fix, no point is created.
            if (!GetCurrentGpsLocation(ref loc))
            {
                return false;
            }

            Point2Dd location = new Point2Dd(loc.mLongitude, loc.mLatitude);

            if (!CoordinateTransforms.GlobalProjection.ProjectPointFromLatLon(ref location.X, ref location.Y))
            {
                return false;
            }

            // Project coordinates from current view projection to projection of overlay
            Projection viewProj = CoordinateTransforms.GlobalProjection;
            Projection overlayProj = overlay.GetNativeProjection();

            if (!viewProj.Equals(overlayProj))
            {
                if (!CoordinateTransforms.ProjectPoint(ref location, viewProj, overlayProj))
                {
                    return false;
                }
            }

            FeaturePoint newFeature = new FeaturePoint(overlay, location, FeatureClass.PointFeatureClass.PFC_CAMERA, -1, -1);
            newFeature.SetElevation(loc.mElevation);

            AddBaseAttributes(newFeature);
            AddGpsAttributes(newFeature);
            newFeature.SetAttribute("IMAGE_LINK", aImageFilename);

            try
            {
                LockAutoSave();
                overlay.AddPoint(newFeature);
                overlay.SetModified(true);
            }
            finally
            {
                UnlockAutoSave();
            }

            return true;
        }

        /// <summary>
        /// Initialize and Finalize both just empty the list that AddGpsPointFeature appends to.
        /// </summary>
        public void InitializeGpsAutoFeaturePoint()
        {
            mGpsAutoCreatePoints.Clear();
        }

        public void FinalizeGpsAutoFeaturePoint()
        {
            mGpsAutoCreatePoints.Clear();
        }

        /// <summary>
        /// Returns mGpsAutoCreatePoints itself rather than a new list.
        /// </summary>
        public PointList GetGpsAutoFeaturePoints()
        {
            return mGpsAutoCreatePoints;
        }

        /// <summary>
        /// The same pair for averaged points: both empty the list that AddGpsAveCreatedPoint fills.
        /// </summary>
        public void InitializeGpsAveCreatedPoints()
        {
            mGpsAveCreatedPoints.Clear();
        }

        public void FinalizeGpsAveCreatedPoints()
        {
            mGpsAveCreatedPoints.Clear();
        }

        public void AddGpsAveCreatedPoint(FeaturePoint aPoint)
        {
            mGpsAveCreatedPoints.Add(aPoint);
        }

        public int GetNumGpsAveCreatedPoints()
        {
            return mGpsAveCreatedPoints.Count;
        }

        /// <summary>
        /// Turns the collected averaged points, in the order they were added, into a GPS line. It
        /// needs at least 2 points and, like the other line paths, ends in the edit dialog. The
        /// collected list is left as it is.
        /// </summary>
        public bool CreateLineFromGpsAvePoints()
        {
            if (mGpsAveCreatedPoints.Count < 2)
            {
                return false;
            }

            // Add points to line startng at first leg
            VectorOverlay overlay = GetDefaultNewFeatureOverlay(Feature.FeatureType.eLine, true);

            if (overlay == null)
            {
                return false;
            }

            PolyPoint points = new PolyPoint(mGpsAveCreatedPoints.Count);
            ElevList elevs = new ElevList(mGpsAveCreatedPoints.Count);

            foreach (FeaturePoint point in mGpsAveCreatedPoints)
            {
                // Positions are read in the global projection and reprojected together below.
                points.Add(point.GetPositionGlobal());
                elevs.Add(point.GetElevation());
            }

            // Project coordinates from current view projection to projection of overlay
            Projection viewProj = CoordinateTransforms.GlobalProjection;
            Projection overlayProj = overlay.GetNativeProjection();

            if (!viewProj.Equals(overlayProj))
            {
                if (!CoordinateTransforms.ProjectPointList(points, viewProj, overlayProj))
                {
                    return false;
                }
            }

            FeatureLine line = new FeatureLine(overlay, points, Configuration.DefaultGpsLineType, -1, -1, null, null, elevs);

            AddBaseAttributes(line);
            ShowFeatureEditDlg(line, overlay);
            return true;
        }

        /// <summary>
        /// Area version of CreateLineFromGpsAvePoints, needing at least 3 collected points.
        /// </summary>
        public bool CreateAreaFromGpsAvePoints()
        {
            if (mGpsAveCreatedPoints.Count < 3)
            {
                return false;
            }

            // Add points to line startng at first leg
            VectorOverlay overlay = GetDefaultNewFeatureOverlay(Feature.FeatureType.eArea, true);

            if (overlay == null)
            {
                return false;
            }

            PolyPoint points = new PolyPoint(mGpsAveCreatedPoints.Count);
            ElevList elevs = new ElevList(mGpsAveCreatedPoints.Count);

            foreach (FeaturePoint point in mGpsAveCreatedPoints)
            {
                points.Add(point.GetPositionGlobal());
                elevs.Add(point.GetElevation());
            }

            // Project coordinates from current view projection to projection of overlay
            Projection viewProj = CoordinateTransforms.GlobalProjection;
            Projection overlayProj = overlay.GetNativeProjection();

            if (!viewProj.Equals(overlayProj))
            {
                if (!CoordinateTransforms.ProjectPointList(points, viewProj, overlayProj))
                {
                    return false;
                }
            }

            FeatureArea area = new FeatureArea(overlay, points, Configuration.DefaultGpsAreaType, -1, -1, null, null, elevs);

            AddBaseAttributes(area);
            ShowFeatureEditDlg(area, overlay);
            return true;
        }

        // Methods that delegate to the currently active controller
        public void OnSingleTap(Point2Di aScreenPos)
        {
            // Taps are ignored when no controller is active.
            if (mActiveController != null)
            {
                mActiveController.OnSingleTap(aScreenPos);
            }
        }

        public void OnDoubleTap(Point2Di aScreenPos)
        {
            if (mActiveController != null)
            {
                mActiveController.OnDoubleTap(aScreenPos);
            }
        }

        // ZoomController Wrappers
        public void SetDefaultZoomScale()
        {
            mZoomController.Default();
        }

        public void BeginZoom()
        {
            mZoomController.Begin();
        }

        public void ChangeZoom(double aScale)
        {
            mZoomController.Change(aScale);
        }

        public void EndZoom()
        {
            mZoomController.End();
        }

        public double GetZoomScale()
        {
            return mZoomController.Scale;
        }

        // PanController Wrappers
        public void SetDefaultPan()
        {
            // Unlike the other pan wrappers, resetting pan also recomputes the mapper's world
            // bounds.
            mPanController.Default();

            UpdateBoundingRect();
        }

        public void BeginPan()
        {
            mPanController.Begin();
        }

        public void ChangePan(double aDeltaX, double aDeltaY)
        {
            mPanController.Change(aDeltaX, aDeltaY);
        }

        public void EndPan()
        {
            mPanController.End();
        }

        public double GetPanX()
        {
            return mPanController.PanX;
        }

        public double GetPanY()
        {
            return mPanController.PanY;
        }

        public void SetPanX(double aPan)
        {
            mPanController.PanX = aPan;
        }

        public void SetPanY(double aPan)
        {
            mPanController.PanY = aPan;
        }

        // FeatureEditController methods
        public bool FeatureEditController_IsActive()
        {
            // Controller checks compare against mActiveController, which is null when no
            // controller is active.
            return mActiveController == mFeatureEditController;
        }

        /// <summary>
        /// Activation goes through SetActiveController, so without loaded data no controller
        /// becomes active.
        /// </summary>
        public void FeatureEditController_SetActive()
        {
            SetActiveController(mFeatureEditController, true);
        }

        public bool FeatureEditController_IsSelectEnabled()
        {
            return mFeatureEditController.IsSelectEnabled();
        }

        public void FeatureEditController_SetSelectEnabled()
        {
            mFeatureEditController.SetSelectEnabled();
        }

        public bool FeatureEditController_IsCreatePointEnabled()
        {
            return mFeatureEditController.IsCreatePointEnabled();
        }

        public void FeatureEditController_SetCreatePointEnabled()
        {
            mFeatureEditController.SetCreatePointEnabled();
        }

        public bool FeatureEditController_IsCreateLineEnabled()
        {
            return mFeatureEditController.IsCreateLineEnabled();
        }

        public void FeatureEditController_SetCreateLineEnabled()
        {
            mFeatureEditController.SetCreateLineEnabled();
        }

        public bool FeatureEditController_IsCreateAreaEnabled()
        {
            return mFeatureEditController.IsCreateAreaEnabled();
        }

        public void FeatureEditController_SetCreateAreaEnabled()
        {
            mFeatureEditController.SetCreateAreaEnabled();
        }

        public void FeatureEditController_DisableActiveTool()
        {
            mFeatureEditController.DisableActiveTool();
        }

        public bool FeatureEditController_IsManualTapCreateModeEnabled()
        {
            return mFeatureEditController.IsManualTapCreateModeEnabled();
        }

        public void FeatureEditController_SetManualTapCreateModeEnabled()
        {
            mFeatureEditController.SetManualTapCreateModeEnabled();
        }

        public bool FeatureEditController_IsGpsTapCreateModeEnabled()
        {
            return mFeatureEditController.IsGpsTapCreateModeEnabled();
        }

        public void FeatureEditController_SetGpsTapCreateModeEnabled()
        {
            mFeatureEditController.SetGpsTapCreateModeEnabled();
        }

        public bool FeatureEditController_IsGpsAutoDistanceCreateModeEnabled()
        {
            return mFeatureEditController.IsGpsAutoDistanceCreateModeEnabled();
        }

        /// <summary>
        /// aIsSimultaneousPointCreate is passed straight to the edit controller; this class doesn't
        /// read it.
        /// </summary>
        public void FeatureEditController_SetGpsAutoDistanceCreateModeEnabled(bool aIsSimultaneousPointCreate)
        {
            mFeatureEditController.SetGpsAutoDistanceCreateModeEnabled(aIsSimultaneousPointCreate);
        }

        public bool FeatureEditController_IsGpsAutoTimeCreateModeEnabled()
        {
            return mFeatureEditController.IsGpsAutoTimeCreateModeEnabled();
        }

        public void FeatureEditController_SetGpsAutoTimeCreateModeEnabled(bool aIsSimultaneousPointCreate)
        {
            mFeatureEditController.SetGpsAutoTimeCreateModeEnabled(aIsSimultaneousPointCreate);
        }

        public bool FeatureEditController_IsStrikeAndDipCreateModeEnabled()
        {
            return mFeatureEditController.IsStrikeAndDipCreateModeEnabled();
        }

        public void FeatureEditController_SetStrikeAndDipCreateModeEnabled()
        {
            mFeatureEditController.SetStrikeAndDipCreateModeEnabled();
        }

        public bool FeatureEditController_IsFeatureSelected()
        {
            return mFeatureEditController.IsFeatureSelected();
        }

        /// <summary>
        /// True only when a feature is selected and that feature is a point.
        /// </summary>
        public bool FeatureEditController_IsPointFeatureSelected()
        {
            Feature selectedFeature = mFeatureEditController.GetSelectedFeature();

            if (selectedFeature != null && (selectedFeature.GetFeatureType() == Feature.FeatureType.ePoint))
            {
                return true;
            }

            return false;
        }

        public Feature FeatureEditController_GetSelectedFeature()
        {
            return mFeatureEditController.GetSelectedFeature();
        }

        public void FeatureEditController_ClearSelectedFeature()
        {
            mFeatureEditController.ClearSelectedFeature();
        }

        public bool FeatureEditController_IsFeatureCreatePending()
        {
            return mFeatureEditController.IsFeatureCreatePending();
        }

        public int FeatureEditController_GetNumberPendingFeatureVertices()
        {
            return mFeatureEditController.GetNumberPendingFeatureVertices();
        }

        public void FeatureEditController_BeginGpsAutoCreate()
        {
            mFeatureEditController.BeginGpsAutoCreate();
        }

        public bool FeatureEditController_AddGpsAutoLocation(GpsLocation aLocationGPS)
        {
            return mFeatureEditController.AddGpsAutoLocation(aLocationGPS);
        }

        public void FeatureEditController_CompleteGpsAutoCreate()
        {
            mFeatureEditController.CompleteGpsAutoCreate();
        }

        public void FeatureEditController_CompleteFeature()
        {
            mFeatureEditController.CompleteFeature();
        }

        public void FeatureEditController_UndoVertex()
        {
            mFeatureEditController.UndoVertex();
        }

        /// <summary>
        /// Gives the distance and the true-north bearing in degrees from the current GPS fix to the
        /// selected point. It needs the GPS device enabled, a selected point and a fix; without a
        /// selected point it returns false and leaves the outputs untouched.
        /// </summary>
        public bool GetDistanceAndBearingToSelectedPoint(ref double aDistance, ref double aBearing)
        {
            bool success = false;

            // GPS must be enabled before any selection or fix check is made.
            if (IsGpsDeviceEnabled())
            {
                Feature selectedFeature = mFeatureEditController.GetSelectedFeature();

                if (selectedFeature != null && (selectedFeature.GetFeatureType() == Feature.FeatureType.ePoint))
                {
                    GpsLocation deviceLoc = new GpsLocation();

                    if (!GetCurrentGpsLocation(ref deviceLoc))                              // No device feature found
                    {
                        return false;
                    }

                    Point2Dd deviceLocGlobal = new Point2Dd(deviceLoc.mLongitude, deviceLoc.mLatitude);

                    if (!CoordinateTransforms.GlobalProjection.ProjectPointFromLatLon(ref deviceLocGlobal.X, ref deviceLocGlobal.Y))
                    {
                        return false;
                    }

                    FeaturePoint point = selectedFeature as FeaturePoint;
                    Point2Dd pointLoc = new Point2Dd(point.GetPositionGlobal());

                    // CalcDistance returns -1.0 to signal failure, which is passed on as false.
                    aDistance = MeasureUtils.CalcDistance(deviceLocGlobal, pointLoc, false);

                    if (aDistance == -1.0)
                    {
                        return false;
                    }

                    aBearing = CoordinateTransforms.CalculateBearing(deviceLocGlobal, pointLoc, null, CoordinateTransforms.BearingSense.TrueNorth);
                    // Radians to degrees: π/2 becomes 90.0.
                    aBearing = (180.0 / Math.PI) * aBearing;               // Convert radians to degrees

                    success = true;
                }
            }

            return success;
        }

        // MeasureController Methods
        public bool MeasureController_IsActive()
        {
            return mActiveController == mMeasureController;
        }

        public void MeasureController_SetActive()
        {
            SetActiveController(mMeasureController, true);
        }

        public double MeasureController_GetSegmentLength()
        {
            return mMeasureController.GetSegmentLength();
        }

        public double MeasureController_GetTotalLength()
        {
            return mMeasureController.GetTotalLength();
        }

        public int MeasureController_GetNumberVertices()
        {
            return mMeasureController.GetNumberVertices();
        }

        public void MeasureController_CompleteMeasurement()
        {
            mMeasureController.CompleteMeasurement();
        }

        public void MeasureController_UndoVertex()
        {
            mMeasureController.UndoVertex();
        }

        // SearchController Methods
        public bool SearchController_IsActive()
        {
            return mActiveController == mSearchController;
        }

        public void SearchController_SetActive()
        {
            SetActiveController(mSearchController, true);
        }

        public void SearchController_SelectFeatures(FeatureList aFeatures)
        {
            mSearchController.SelectFeatures(aFeatures);
        }

        public void SearchController_UnselectFeatures()
        {
            mSearchController.UnselectFeatures();
        }

        public int SearchController_GetNumSelectedFeatures()
        {
            return mSearchController.GetNumSelectedFeatures();
        }

        public void SearchController_DeleteSelectedFeatures()
        {
            mSearchController.DeleteSelectedFeatures();
        }

        // GpsAverageController Methods
        public bool GpsAverageController_IsActive()
        {
            return mActiveController == mGpsAverageController;
        }

        public void GpsAverageController_SetActive()
        {
            SetActiveController(mGpsAverageController, true);
        }

        public bool GpsAverageController_IsCollecting()
        {
            return mGpsAverageController.IsCollecting();
        }

        public void GpsAverageController_EnableCollecting(bool aEnable)
        {
            mGpsAverageController.EnableCollecting(aEnable);
        }

        public void GpsAverageController_Reset()
        {
            mGpsAverageController.Reset();
        }

        public bool GpsAverageController_AddLocation(GpsLocation aLocation)
        {
            return mGpsAverageController.AddLocation(aLocation);
        }

        public GpsAverageController.Statistics GpsAverageController_GetStatistics()
        {
            return mGpsAverageController.GetStatistics();
        }

        public bool GpsAverageController_CreatePoint()
        {
            return mGpsAverageController.CreatePoint();
        }

        // GpsDevice Methods
        public bool IsGpsDeviceEnabled()
        {
            return mGpsDevice.IsEnabled();
        }

        public void SetGpsDeviceEnabled(bool aEnabled)
        {
            mGpsDevice.SetEnabled(aEnabled);
        }

        public void UpdateGpsLocation(GpsLocation aLocation)
        {
            mGpsDevice.UpdateLocation(aLocation);
        }

        public bool GetCurrentGpsLocation(ref GpsLocation aLocation)
        {
            return mGpsDevice.GetLocation(ref aLocation);
        }

        public void SetCurrentGpsLocationInvalid()
        {
            mGpsDevice.SetLocationInvalid();
        }

        /// <summary>
        /// Reads the device fix and projects its lon/lat into the global projection. Returns false
        /// with no fix or a failed projection.
        /// </summary>
        public bool GetCurrentGpsLocationGlobal(ref Point2Dd aLocation)
        {
            bool success = false;

            GpsLocation devLocation = new GpsLocation();

            if (mGpsDevice.GetLocation(ref devLocation))
            {
                aLocation.X = devLocation.mLongitude;
                aLocation.Y = devLocation.mLatitude;

                // Longitude goes in as X and latitude as Y, and the global projection converts
                // them in place.
                success = CoordinateTransforms.GlobalProjection.ProjectPointFromLatLon(ref aLocation.X, ref aLocation.Y);
            }

            return success;
        }

        public void UpdateGpsHeading(double aHeading)
        {
            mGpsDevice.UpdateHeading(aHeading);
        }

        public bool GetCurrentGpsHeading(ref double aHeading)
        {
            return mGpsDevice.GetHeading(ref aHeading);
        }

        /// <summary>
        /// Unlike IsCenterOnGpsLocationNeeded, the full viewport is used without shrinking.
        /// </summary>
        public bool IsGpsLocationInViewBounds()
        {
            Point2Dd currPosGlobal = new Point2Dd();

            if (GetCurrentGpsLocationGlobal(ref currPosGlobal))
            {
                // Returns false without data, even when a fix exists.
                if (IsDataLoaded())
                {
                    Point2Dd currPosScreen = new Point2Dd(currPosGlobal.X, currPosGlobal.Y);
                    CoordinateMapper.MapToViewport(ref currPosScreen);

                    Rectangle2Dd viewBoundsScreen = CoordinateMapper.GetViewportBounds();
                    return viewBoundsScreen.IsPointInRect(currPosScreen);
                }
            }

            return false;
        }

        // AdvancedGpsData Methods
        public void SetAdvancedGpsDataValid(bool aIsValid)
        {
            mAdvancedGpsData.SetValid(aIsValid);
        }

        public bool IsAdvancedGpsDataValid()
        {
            return mAdvancedGpsData.IsValid();
        }

        public void ProcessAdvancedGpsMessage(string aMessage)
        {
            mAdvancedGpsData.ProcessMessage(aMessage);
        }

        public void EnableNmeaLogger(bool aIsEnabled)
        {
            mAdvancedGpsData.EnableNmeaLogger(aIsEnabled);
        }

        public bool IsNmeaLoggerEnabled()
        {
            return mAdvancedGpsData.IsNmeaLoggerEnabled();
        }

        public void ClearNmeaLog()
        {
            mAdvancedGpsData.ClearNmeaLog();
        }

        public bool IsNmeaLogEmpty()
        {
            return mAdvancedGpsData.IsNmeaLogEmpty();
        }

        public bool SaveNmeaLog(string aFilename)
        {
            return mAdvancedGpsData.SaveNmeaLog(aFilename);
        }

        public SatelliteData.LocationInfo GetAdvancedGpsLocationInfo()
        {
            return mAdvancedGpsData.GetLocationInfo();
        }

        public SatelliteData.SatelliteInfo GetAdvancedGpsSatelliteInfo()
        {
            return mAdvancedGpsData.GetSatelliteInfo();
        }

        // NtripClient Methods
        public bool DownloadNtripSourceTable(string aHost, ushort aPort, NtripSourceTable aSourceTable)
        {
            return mNtripClient.DownloadSourceTable(aHost, aPort, aSourceTable);
        }

        public bool StartNtripClient(NtripClient.OnRtcmData aOnRtcmData)
        {
            return mNtripClient.Start(aOnRtcmData);
        }

        public void StopNtripClient()
        {
            mNtripClient.Stop();
        }

        public bool IsNtripClientRunning()
        {
            return mNtripClient.IsRunning();
        }

        public int GetNtripNumRxRtcm()
        {
            return mNtripClient.GetNumRxRtcm();
        }

        // DataManagementServer Methods
        public void EnableDataManagementDiscovery(bool aEnable)
        {
            mDataManagementServer.EnableDiscovery(aEnable);
        }

        // GravitySensor Methods
        public bool IsGravitySensorEnabled()
        {
            return mGravitySensor.IsEnabled();
        }

        public void SetGravitySensorEnabled(bool aIsEnabled)
        {
            mGravitySensor.SetEnabled(aIsEnabled);
        }

        public void UpdateGravitySensorData(double aDipAzimuthRad, double aDipRad)
        {
            mGravitySensor.UpdateDip(aDipAzimuthRad, aDipRad);
        }

        public bool GetCurrentGravitySensorData(ref double aDipAzimuthRad, ref double aDipRad)
        {
            return mGravitySensor.GetDip(ref aDipAzimuthRad, ref aDipRad);
        }

        public void SetUpdateGravitySensorDataInvalid()
        {
            mGravitySensor.SetDipInvalid();
        }

        // Private helper methods
        private bool IsOverlayIdxValid(int aIdx)
        {
            // Valid indices run from 0 to Count − 1. With three overlays, 0, 1 and 2 pass, while
            // −1 and 3 fail.
            if (aIdx > -1 &&
                aIdx < mOverlays.Count)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs both the runtime type and an exact, case-sensitive match with the localized name.
        /// The picture points and GPS checks below follow the same rule.
        /// </summary>
        private bool IsUserFeaturesOverlay(GeographicOverlay aOverlay)
        {
            UserFeaturesOverlay overlay = aOverlay as UserFeaturesOverlay;

            // Because the description must match, a renamed special overlay stops matching here.
            if (overlay != null && (overlay.GetDescription() == UserFeaturesOverlayName))
            {
                return true;
            }

            return false;
        }

        private bool IsPicturePointsOverlay(GeographicOverlay aOverlay)
        {
            PicturePointsOverlay overlay = aOverlay as PicturePointsOverlay;

            if (overlay != null && (overlay.GetDescription() == PicturePointsOverlayName))
            {
                return true;
            }

            return false;
        }

        private bool IsGpsOverlay(GeographicOverlay aOverlay)
        {
            GPSOverlay overlay = aOverlay as GPSOverlay;

            if (overlay != null && (overlay.GetDescription() == GpsOverlayName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Chooses where a new feature goes, in three stages. First the overlay marked as default,
        /// if it accepts the feature; else the first compatible template overlay; else the GPS or
        /// user features overlay, created if absent. Stages two and three also mark their result as
        /// the new default, so later calls for the same kind of feature stop at stage one.
        /// </summary>
        private VectorOverlay GetDefaultNewFeatureOverlay(Feature.FeatureType aFeatureType, bool aIsGpsFeature)
        {
            // Prefer user designated overlay if compatible
            foreach (GeographicOverlay overlay in mOverlays)
            {
                if (overlay.IsVectorOverlay())              // Always include standard vector overlays
                {
                    VectorOverlay vectorOverlay = overlay as VectorOverlay;

                    // Only the first marked overlay is considered, and SetDefaultNewFeatureOverlay
                    // leaves at most one marked.
                    if (vectorOverlay.IsDefaultNewFeatureOverlay())
                    {
                        if (vectorOverlay.IsFeatureTemplateOverlay())
                        {
                            FeatureTemplateOverlay templateOverlay = vectorOverlay as FeatureTemplateOverlay;

                            if (!templateOverlay.IsFeatureTypeCompatible(aFeatureType))
                            {
                                break;                          // Template incompatible with type, look for other templates
                            }

                            return templateOverlay;
                        }
                        else if (vectorOverlay.IsGpsLayer())
                        {
                            // A non-GPS feature aimed at a GPS default layer drops to the
                            // fallbacks. For such a feature those end at the user features overlay
                            // unless a compatible template exists.
                            if (!aIsGpsFeature)
                            {
                                break;                  // Non-GPS Features should never be added to a GPS layer
                            }

                            return vectorOverlay;       // GPS points, lines, and areas can be added to mixed template layers
                        }

                        // Any other vector overlay marked as default accepts every feature kind,
                        // GPS or not.
                        return vectorOverlay;
                    }
                }
            }

            // Default overlay not specified. Add to first template layer that can also accept feature type
            foreach (GeographicOverlay overlay in mOverlays)
            {
                // Template overlays are checked in list order, and the first compatible one wins.
                if (overlay.IsFeatureTemplateOverlay())
                {
                    FeatureTemplateOverlay templateOverlay = overlay as FeatureTemplateOverlay;

                    if (templateOverlay.IsFeatureTypeCompatible(aFeatureType))
                    {
                        // Marking it default clears the mark everywhere else, including on the
                        // overlay rejected in stage one.
                        SetDefaultNewFeatureOverlay(templateOverlay);
                        return templateOverlay;
                    }
                }
            }

            // Create a custom user feature layer if needed
            if (aIsGpsFeature)
            {
                // The fallback for GPS features is the GPS field data overlay, and for other
                // features the user features overlay. Each getter creates its overlay on demand,
                // so with these getters one of them is returned.
                GPSOverlay gpsOverlay = GetGpsOverlay();

                if (gpsOverlay != null)
                {
                    SetDefaultNewFeatureOverlay(gpsOverlay);
                    return gpsOverlay;
                }
            }
            else
            {
                UserFeaturesOverlay userOverlay = GetUserFeaturesOverlay();

                if (userOverlay != null)
                {
                    SetDefaultNewFeatureOverlay(userOverlay);
                    return userOverlay;
                }
            }

            return null;
        }

        private FeatureClass.PointFeatureClass GetDefaultNewPointFeatureClass()
        {
            return mDefaultNewPointFeatureClass;
        }

        private FeatureClass.LineFeatureClass GetDefaultNewLineFeatureClass()
        {
            return mDefaultNewLineFeatureClass;
        }

        private FeatureClass.AreaFeatureClass GetDefaultNewAreaFeatureClass()
        {
            return mDefaultNewAreaFeatureClass;
        }

        // If layers are loaded, use them to calc bounds
        // If layers ARE loaded, but have no extents, assume the start up scenario (always causes incoherent extents)
        private void UpdateBoundingRect()
        {
            // Without data, the mapper's world bounds are left untouched.
            if (IsDataLoaded())
            {
                // Make sure layer overide tag overrides default calc (if present)
                if (mLayerBoundsOverrideGlobal.IsEmpty())
                {
                    // Fallback chain: visible offline layers first, then hidden offline layers as
                    // well, then online layers as well.
                    Rectangle2Dd internalBounds = mOverlays.GetGlobalBoundingRect(false, false);

                    if (internalBounds.IsEmpty())
                    {
                        internalBounds = mOverlays.GetGlobalBoundingRect(true, false);
                    }

                    if (internalBounds.IsEmpty())
                    {
                        internalBounds = mOverlays.GetGlobalBoundingRect(true, true);
                    }

                    if (internalBounds.IsEmpty())
                    {
                        // No overlays (offline and online) with bounds found
                        double distHoriz = CoordinateTransforms.ConvertDistance(10000.0, Unit.Meter, CoordinateTransforms.GlobalProjection.GetUnit(), true);
                        // 10,000 m is converted into the global projection's unit, once with true
                        // and once with false. In a metre-based projection both results are 10000.
                        double distVert = CoordinateTransforms.ConvertDistance(10000.0, Unit.Meter, CoordinateTransforms.GlobalProjection.GetUnit(), false);

                        // Each side of the empty rectangle is pushed out, so a rectangle collapsed
                        // to a point becomes 20,000 m across in each direction.
                        internalBounds.Left -= distHoriz;
                        internalBounds.Right += distHoriz;
                        internalBounds.Top += distVert;
                        internalBounds.Bottom -= distVert;
                    }

                    // The computed rectangle becomes the mapper's world bounds directly, without
                    // the 5% margin that SetDefaultView adds.
                    CoordinateMapper.SetWorldBounds(internalBounds);
                }
                else
                {
                    // A package's bounds override wins over computed bounds while it is non-empty;
                    // UnloadAll clears it.
                    CoordinateMapper.SetWorldBounds(mLayerBoundsOverrideGlobal);
                }
            }
        }

        /// <summary>
        /// Switches the active controller. With bActivate false, the current one is deactivated and
        /// none stays active. With a different controller, the old one is deactivated first. If
        /// aController is already active it is not deactivated, yet Activate is called on it again.
        /// The platform is notified in every case.
        /// </summary>
        private void SetActiveController(Controller aController, bool bActivate)
        {
            // End current control before starting a new one
            if (mActiveController != null)
            {
                if ((mActiveController != aController) || !bActivate)
                {
                    mActiveController.Deactivate();
                    mActiveController = null;
                }
            }

            // Activation requires loaded data. Without data, aController is not activated and
            // mActiveController stays null.
            if (bActivate)
            {
                // Start next controller only if there is something to work with
                if (IsDataLoaded())
                {
                    mActiveController = aController;
                    mActiveController.Activate();
                }
            }

            OnActiveControllerChanged();
        }

        // Method to create online data layers
        private void CreateOsmOverlay(OnlineDataSource aSource, OnlineRasterOverlayList aLoadedLayers)
        {
            // Each online creator adds its overlay to aLoadedLayers only when Load succeeds.
            OsmOverlay osmOverlay = new OsmOverlay(aSource);

            if (osmOverlay.Load())
            {
                aLoadedLayers.Add(osmOverlay);
            }
        }

        private void CreateGMapOverlay(OnlineDataSource aSource, OnlineRasterOverlayList aLoadedLayers)
        {
            GMapOverlay gMapOverlay = new GMapOverlay(aSource);

            if (gMapOverlay.Load())
            {
                aLoadedLayers.Add(gMapOverlay);
            }
        }

        /// <summary>
        /// Loads WMS capabilities from a saved file or from the server and may merge several
        /// layer/style pairs into one request. It then adds one overlay for each remaining pair. An
        /// unauthorized answer still produces overlays, flagged for login instead of loaded.
        /// </summary>
        private void CreateWmsOverlay(OnlineDataSource aSource, OnlineRasterOverlayList aLoadedLayers,
                                      string aUserName, string aPassword)
        {
            // Load the server's capabilities
            WmsCapabilities caps = new WmsCapabilities();
            bool needsLogin = false;

            if (aSource.mSubType == OnlineDataSource.SubType.Saved)
            {
                // Saved sources read capabilities from ServerCapabilities.xml inside the folder
                // named mSavedDataName in the saved online data directory. If that file can't be
                // read, the method returns with no overlays.
                string filename = FileSysUtils.GetSavedOnlineDataDirectory() + FileSysUtils.GetDirectorySeparator() + aSource.mSavedDataName + FileSysUtils.GetDirectorySeparator() + "ServerCapabilities.xml";
                if (!caps.LoadFromFile(filename, aSource.mGetCapsURL, aSource.mServiceName))
                {
                    return;
                }
            }
            else
            {
                // Online sources fetch capabilities with the given credentials; AddOnlineDataLayer
                // passes empty strings.
                ServerCapabilities.LoadFromUrlResult result = caps.LoadFromURL(aSource.mGetCapsURL, aSource.mServiceName, aUserName, aPassword);

                if (result != ServerCapabilities.LoadFromUrlResult.Success)
                {
                    // Only an unauthorized result continues, flagged for login; every other
                    // failure returns with no overlays.
                    if (result == ServerCapabilities.LoadFromUrlResult.FailUnauthorized)
                    {
                        // Server needs user name/password to authenticate
                        needsLogin = true;
                    }
                    else
                    {
                        return;
                    }
                }
            }

            // Merge layer style pairs to one pair if:
            // a) parent layer has no children
            // b) more than one layer was entered in the server
            // c) all layers share the same name style
            var layerNameStyles = aSource.mLayerNameStyleList;

            // Merging applies only to two or more pairs. Every later name must exist in the
            // capabilities and share the first pair's style; a missing name or a different style
            // cancels the merge. If the first name itself is not found, those checks are skipped
            // and the merge goes ahead.
            if (layerNameStyles.Count > 1)
            {
                bool mergeLayers = true;

                WmsCapabilities.Layer parentLayer = new WmsCapabilities.Layer();

                if (caps.FindLayerByName(layerNameStyles[0].mName, ref parentLayer))
                {
                    for (int idx = 1; idx < layerNameStyles.Count; idx++)
                    {
                        WmsCapabilities.Layer subLayer = new WmsCapabilities.Layer();

                        if (!caps.FindLayerByName(layerNameStyles[idx].mName, ref subLayer))
                        {
                            mergeLayers = false;
                            break;
                        }

                        // Styles are compared exactly; two empty styles count as matching.
                        if (layerNameStyles[idx].mStyle != layerNameStyles[0].mStyle)
                        {
                            mergeLayers = false;
                            break;
                        }
                    }
                }

                if (mergeLayers)
                {
                    // Merge layers into first
                    for (int idx = 1; idx < layerNameStyles.Count; idx++)
                    {
                        // Trace: names "roads", "rivers" and "towns", each with style "s", become
                        // one pair with name "roads,rivers,towns" and style "s,s,s".
                        layerNameStyles[0].mName += ("," + layerNameStyles[idx].mName);

                        // Styles are joined only when the first pair has a style, so an empty
                        // first style leaves the merged style empty.
                        if (!String.IsNullOrEmpty(layerNameStyles[0].mStyle))
                        {
                            layerNameStyles[0].mStyle += ("," + layerNameStyles[idx].mStyle);
                        }
                    }

                    // Remove additional items from list
                    layerNameStyles.RemoveRange(1, layerNameStyles.Count - 1);
                }
            }

            // Iterate over all layer name/style pairs and create one overlay for each
            for (int idx = 0; idx < layerNameStyles.Count; idx++)
            {
                WmsOverlay wmsOverlay = new WmsOverlay(aSource, caps, layerNameStyles[idx].mName, layerNameStyles[idx].mStyle);

                // The overlay is named after aSource.mName. When the source lists several pairs
                // and the layer title is found, " - " and the title are appended, for example
                // "Base - Roads".
                if (!String.IsNullOrEmpty(aSource.mName))
                {
                    string layerName = aSource.mName;

                    // The title is looked up in aSource.mLayerNameStyleList at the same index as
                    // the pair being built.
                    if (aSource.mLayerNameStyleList.Count > 1)
                    {
                        WmsCapabilities.Layer tempLayer = new WmsCapabilities.Layer();

                        if (caps.FindLayerByName(aSource.mLayerNameStyleList[idx].mName, ref tempLayer) &&
                            !String.IsNullOrEmpty(tempLayer.mTitle))
                        {
                            layerName = layerName + " - " + tempLayer.mTitle;
                        }
                    }

                    wmsOverlay.SetDescription(layerName);
                }

                // Login-flagged overlays are added without calling Load.
                if (needsLogin)
                {
                    wmsOverlay.SetLoginNeeded(true);
                    aLoadedLayers.Add(wmsOverlay);
                }
                else if (wmsOverlay.Load())
                {
                    aLoadedLayers.Add(wmsOverlay);
                }
            }
        }

        /// <summary>
        /// WMTS counterpart with the same capability loading and login handling. It builds a single
        /// overlay from the source and capabilities, with no per-layer split or merge.
        /// </summary>
        private void CreateWmtsOverlay(OnlineDataSource aSource, OnlineRasterOverlayList aLoadedLayers,
                                       string aUserName, string aPassword)
        {
            // Load the server's capabilities
            WmtsCapabilities caps = new WmtsCapabilities();
            bool needsLogin = false;

            if (aSource.mSubType == OnlineDataSource.SubType.Saved)
            {
                string filename = FileSysUtils.GetSavedOnlineDataDirectory() + FileSysUtils.GetDirectorySeparator() + aSource.mSavedDataName + FileSysUtils.GetDirectorySeparator() + "ServerCapabilities.xml";
                if (!caps.LoadFromFile(filename, aSource.mGetCapsURL, aSource.mServiceName))
                {
                    return;
                }
            }
            else
            {
                ServerCapabilities.LoadFromUrlResult result = caps.LoadFromURL(aSource.mGetCapsURL, aSource.mServiceName, aUserName, aPassword);

                if (result != ServerCapabilities.LoadFromUrlResult.Success)
                {
                    if (result == ServerCapabilities.LoadFromUrlResult.FailUnauthorized)
                    {
                        // Server needs user name/password to authenticate
                        needsLogin = true;
                    }
                    else
                    {
                        return;
                    }
                }
            }

            // WMTS should only have one layer loaded
            Debug.Assert(!aSource.mLayerNameStyleList.IsEmpty());

            // Create new overlay now
            WmtsOverlay wmtsOverlay = new WmtsOverlay(aSource, caps);

            if (needsLogin)
            {
                wmtsOverlay.SetLoginNeeded(true);
                aLoadedLayers.Add(wmtsOverlay);
            }
            else if (wmtsOverlay.Load())
            {
                aLoadedLayers.Add(wmtsOverlay);
            }
        }

        /// <summary>
        /// Adds the attributes that configuration asks for to a new feature: an auto index, a local
        /// timestamp, and coordinate attributes in the overlay's native unit. The feature must
        /// already have its parent overlay, which every caller passes to the constructor.
        /// </summary>
        private void AddBaseAttributes(Feature aFeature)
        {
            // Each attribute group has its own configuration flag, checked on every call.
            if (Configuration.AddIndexAttribute)
            {
                aFeature.AddAutoIndexAttribute();
            }

            if (Configuration.AddTimestampAttribute)
            {
                // DateTime.Now is local time, and "G" is the current culture's general date and
                // long time format.
                aFeature.SetAttribute("TIMESTAMP", System.DateTime.Now.ToString("G"));
            }

            if (Configuration.AddCoordBoundsAttributes)
            {
                switch (aFeature.GetFeatureType())
                {
                    case Feature.FeatureType.ePoint:
                        {
                            FeaturePoint point = aFeature as FeaturePoint;

                            // Get point position in native overlay projection before doing conversions
                            Point2Dd ptNative = point.GetPositionNative();
                            // Coordinates are native to the overlay rather than global, so the
                            // values are in the layer's own unit.
                            Unit ovLinearUnit = point.GetParent().GetNativeProjection().GetUnit();

                            // Add X and Y values formatted for overlay linear unit type
                            aFeature.SetAttribute("X", StringUtils.FormatCoordinate(ptNative.X, ovLinearUnit, true, false));
                            aFeature.SetAttribute("Y", StringUtils.FormatCoordinate(ptNative.Y, ovLinearUnit, true, false));
                        }
                        break;

                    case Feature.FeatureType.eLine:
                        {
                            FeatureLine line = aFeature as FeatureLine;

                            PolyPoint polyPts = line.GetPointsNative();
                            Rectangle2Dd bounds = line.GetBoundsNative();

                            Unit ovLinearUnit = line.GetParent().GetNativeProjection().GetUnit();

                            // Lines record start and end points, vertex count and bounds; areas
                            // below record bounds only.
                            aFeature.SetAttribute("START_X", StringUtils.FormatCoordinate(polyPts.First().X, ovLinearUnit, true, false));                   // Start/end points
                            aFeature.SetAttribute("START_Y", StringUtils.FormatCoordinate(polyPts.First().Y, ovLinearUnit, true, false));
                            aFeature.SetAttribute("END_X", StringUtils.FormatCoordinate(polyPts.Last().X, ovLinearUnit, true, false));
                            aFeature.SetAttribute("END_Y", StringUtils.FormatCoordinate(polyPts.Last().Y, ovLinearUnit, true, false));

                            aFeature.SetAttribute("VTX_COUNT", $"{polyPts.Count}");
                            aFeature.SetAttribute("BOUNDS", StringUtils.FormatBounds(bounds, ovLinearUnit));
                        }
                        break;

                    case Feature.FeatureType.eArea:
                        {
                            FeatureArea area = aFeature as FeatureArea;
                            // Areas get only their native bounds, formatted in the overlay's unit.
                            Rectangle2Dd bounds = area.GetBoundsNative();
                            Unit ovLinearUnit = area.GetParent().GetNativeProjection().GetUnit();

                            aFeature.SetAttribute("BOUNDS", StringUtils.FormatBounds(bounds, ovLinearUnit));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Runs only when configuration enables GPS attributes. Valid external receiver data takes
        /// priority; otherwise only the device fix's horizontal and vertical accuracy are recorded,
        /// and nothing at all if there is no fix.
        /// </summary>
        private void AddGpsAttributes(FeaturePoint aPoint)
        {
            // Add GPS Attributes
            if (Configuration.AddGpsAttributes)
            {
                // External receiver data wins whenever it is flagged valid, even if the device
                // also has a fix.
                if (mAdvancedGpsData.IsValid())             // Ext GPS priority, then phone GPS
                {
                    SatelliteData.LocationInfo locInfo = mAdvancedGpsData.GetLocationInfo();

                    aPoint.SetAttribute("ADVGPS_FIXTYPE", locInfo.GetFixType());
                    aPoint.SetAttribute("ADVGPS_FIXTIME", locInfo.GetFixTimeUTC());
                    aPoint.SetAttribute("ADVGPS_LAT", locInfo.GetLatitude());
                    aPoint.SetAttribute("ADVGPS_LONG", locInfo.GetLongitude());
                    aPoint.SetAttribute("ADVGPS_ALT", locInfo.GetAltitude());
                    aPoint.SetAttribute("ADVGPS_HDOP", locInfo.GetHDOP());
                    aPoint.SetAttribute("ADVGPS_VDOP", locInfo.GetVDOP());
                    aPoint.SetAttribute("ADVGPS_PDOP", locInfo.GetPDOP());
                    aPoint.SetAttribute("ADVGPS_DIFFAGE", locInfo.GetDiffAge());
                    aPoint.SetAttribute("ADVGPS_HRMS", locInfo.GetHRMS());
                    aPoint.SetAttribute("ADVGPS_VRMS", locInfo.GetVRMS());                        
                    aPoint.SetAttribute("ADVGPS_3DACC", locInfo.GetAccuracy3D());
                    aPoint.SetAttribute("ADVGPS_COURSE", locInfo.GetCourseOverGround());
                    aPoint.SetAttribute("ADVGPS_SPEED", locInfo.GetSpeed());
                    aPoint.SetAttribute("ADVGPS_GEOID", locInfo.GetGeoid());
                    // Pole height is formatted to two decimals, so 1.5 becomes "1.50 m".
                    // UpdateProModuleOptions sets it to 0 when no valid license exists.
                    aPoint.SetAttribute("ADVGPS_POLE_HEIGHT", $"{Configuration.GpsPoleHeightMeter:0.00} m");
                }
                else
                {
                    GpsLocation devLoc = new GpsLocation();

                    // Device accuracy values are written with two decimals, so 3.456 becomes "3.46
                    // m".
                    if (GetCurrentGpsLocation(ref devLoc))
                    {
                        aPoint.SetAttribute("GPS_HORZ_ACC", $"{devLoc.mHorzAccuracy:0.00} m");
                        aPoint.SetAttribute("GPS_VERT_ACC", $"{devLoc.mVertAccuracy:0.00} m");
                    }
                }
            }
        }

        // Methods for license checking
        private void OnLicenseCheckTimer(Object aSource, ElapsedEventArgs aArgs)
        {
            // Each hourly tick starts another asynchronous validation with the same completion
            // handler.
            ProModule.ValidateLicenseAsync(OnValidateLicenseComplete);
        }

        /// <summary>
        /// Runs when validation finishes and works from the stored license info, not from
        /// aIsSuccess or aErrorMsg. Each warning is shown once and then suppressed by its
        /// configuration flag until the status moves away, which rearms it. The platform is
        /// notified whenever the license info could be read.
        /// </summary>
        private void OnValidateLicenseComplete(bool aIsSuccess, string aErrorMsg)
        {
            ProModule.LicenseInfo licenseInfo = new ProModule.LicenseInfo();

            if (ProModule.GetLicenseInfo(ref licenseInfo))
            {
                switch (licenseInfo.mStatus)
                {
                    case ProModule.LicenseStatus.Active:
                        // Warn user if subscription about to expire
                        DateTime currTimeUTC = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc);
                        
                        // A license ending within 10 days of now triggers the near-expiry warning:
                        // 7 days left warns, while 12 days left rearms the flag.
                        if (licenseInfo.mExpirationUTC < currTimeUTC.AddDays(10.0))
                        {
                            if (Configuration.WarnProModuleNearExpiration)
                            {
                                // IsBuildIOS is fixed to false here, so the message with the sales
                                // contact is the one shown.
                                if (IsBuildIOS() && licenseInfo.mType == ProModule.LicenseType.Individual)
                                {
                                    // iOS auto-renewable subscription
                                    ShowMessageDlg(Localization.GetString("core_pro_module"), Localization.GetString("core_subscription_will_renew_soon"));
                                }
                                else
                                {
                                    // Other subscription types
                                    ShowMessageDlg(Localization.GetString("core_pro_module"), 
                                        string.Format(Localization.GetString("core_fmr_subscripton_will_expire_soon"), AppStrings.GetSalesEmail()));
                                }

                                Configuration.WarnProModuleNearExpiration = false;
                            }
                        }
                        else
                        {
                            // Once expiry is more than 10 days away again, the near-expiry warning
                            // is rearmed.
                            Configuration.WarnProModuleNearExpiration = true;
                        }
                        break;

                    case ProModule.LicenseStatus.Expired:
                        // The Expired and Revoked warnings each show once; their flags are reset
                        // below once the status changes.
                        if (Configuration.WarnProModuleExpired)
                        {
                            ShowMessageDlg(Localization.GetString("core_pro_module"), Localization.GetString("core_subscription_has_expired"));
                            Configuration.WarnProModuleExpired = false;
                        }
                        break;

                    case ProModule.LicenseStatus.Revoked:
                        if (Configuration.WarnProModuleRevoked)
                        {
                            ShowMessageDlg(Localization.GetString("core_pro_module"), Localization.GetString("core_subscription_has_been_revoked"));
                            Configuration.WarnProModuleRevoked = false;
                        }
                        break;

                    case ProModule.LicenseStatus.Undefined:
                    // Fall thru intended
                    case ProModule.LicenseStatus.NoLicenseFile:
                    // Fall thru intended
                    case ProModule.LicenseStatus.InvalidLicenseFile:
                    // Fall thru intended
                    case ProModule.LicenseStatus.InvalidReceipt:
                        // Show details in about screen
                        break;
                }

                // Any status other than Expired rearms the expired warning, so a later expiry
                // warns again. The revoked flag below works the same way.
                if (licenseInfo.mStatus != ProModule.LicenseStatus.Expired)
                {
                    Configuration.WarnProModuleExpired = true;
                }

                if (licenseInfo.mStatus != ProModule.LicenseStatus.Revoked)
                {
                    Configuration.WarnProModuleRevoked = true;
                }

                // Notify host platform that pro module status has changed
                OnProModuleStatusChanged();
            }
        }

        /// <summary>
        /// Runs until mIsAutoSaveEnabled becomes false, sleeping 1000 ms at a time so that
        /// EnableAutoSave(false) is not held up for a full interval.
        /// </summary>
        private void AutoSaveThreadProc()
        {
            Console.WriteLine("AutoSaveThreadProc - Enter");

            int sleepTime = 0;

            while (mIsAutoSaveEnabled)
            {
                // Short sleeps instead of one long sleep let the thread notice the stop flag
                // within a second.
                Thread.Sleep(1000);
                sleepTime += 1000;

                // Once 300,000 ms have accumulated, a backup is attempted. If the lock is busy,
                // sleepTime is not reset, so the attempt repeats every second until the lock is
                // free.
                if (sleepTime >= AutoSaveIntervalMS)
                {
                    // TryEnter does not wait, so work holding LockAutoSave postpones the backup
                    // instead of blocking this thread.
                    if (Monitor.TryEnter(mAutoSaveLock))
                    {
                        try
                        {
                            UpdateBackupFile();
                            // The counter restarts after each attempt that got the lock, even when
                            // UpdateBackupFile returned early with nothing to save.
                            sleepTime = 0;
                        }
                        finally
                        {
                            Monitor.Exit(mAutoSaveLock);
                        }
                    }
                }
            }

            Console.WriteLine("AutoSaveThreadProc - Exit");
        }

        /// <summary>
        /// Writes a timestamped GMMP backup of the exportable overlays when data is loaded and
        /// modified. It deletes the previous backup only after the new one has been written.
        /// Nothing is written when no overlay passes the export filter.
        /// </summary>
        private void UpdateBackupFile()
        {
            // Returns without writing when there is no data or nothing is modified, so an
            // unchanged session produces no backups.
            if (!IsDataLoaded() || !IsModified())
            {
                return;
            }

            // The name is "Backup_" followed by year, month, day, hour and minute separated by
            // underscores, placed in the map directory.
            string filename = string.Format("{0}{1}Backup_{2}.gmmp", FileSysUtils.GetMapDirectory(), FileSysUtils.GetDirectorySeparator(), DateTime.Now.ToString("yyyy_MM_dd_HH_mm"));
            // Default export options decide which layers pass GetOverlaysForExport.
            // Incompatibility messages are collected but not shown.
            TelriRiaPackageExportOptions exportOptions = new TelriRiaPackageExportOptions();
            StringList incompatibles = new StringList();
            OverlayList overlays = GetOverlaysForExport(exportOptions, incompatibles);

            if (overlays.IsEmpty())
            {
                return;
            }

            // aIsAutoSave set to true keeps the modified flags, so a backup does not count as the
            // user's save.
            bool success = Export(filename, exportOptions, overlays, true);

            if (success)
            {
                Console.WriteLine("Created backup: {0}", FileSysUtils.GetFileName(filename, true));            

                // Get rid of backup file from last time
                FileSysUtils.DeleteFile(mLastBackupFilename);
                // Remembered so that the next backup, or EnableAutoSave(false), deletes it.
                mLastBackupFilename = filename;
            }
        }

        // Data members
        private readonly IPlatformCallback mPlatformCB;

        /// <summary>
        /// Path of the first file loaded into an empty map. Files added later don't replace it, and
        /// Export passes it to the package writer.
        /// </summary>
        private string mCurrentFilename;
        /// <summary>
        /// Overlay list in draw and listing order; every index taken by the per-overlay methods
        /// refers to this order.
        /// </summary>
        private OverlayList mOverlays;
        /// <summary>
        /// Taken around appends, removals, moves and full renders.
        /// </summary>
        private object mOverlaysLock;
        private FeatureTemplateMap mFeatureTemplateMap;
        /// <summary>
        /// Map-level modified flag for list changes; edits within an overlay are tracked by the
        /// overlay itself.
        /// </summary>
        private bool mModified;
        /// <summary>
        /// Package-supplied view bounds in the global projection. When empty, UpdateBoundingRect
        /// computes bounds from the overlays.
        /// </summary>
        private Rectangle2Dd mLayerBoundsOverrideGlobal;
        /// <summary>
        /// Points made by AddGpsPointFeature since the list was last cleared.
        /// </summary>
        private PointList mGpsAutoCreatePoints;
        /// <summary>
        /// Points collected for CreateLineFromGpsAvePoints and CreateAreaFromGpsAvePoints, in the
        /// order added.
        /// </summary>
        private PointList mGpsAveCreatedPoints;

        /// <summary>
        /// Feature classes for user-drawn features; GPS features take theirs from configuration
        /// instead.
        /// </summary>
        private FeatureClass.PointFeatureClass mDefaultNewPointFeatureClass;
        private FeatureClass.LineFeatureClass mDefaultNewLineFeatureClass;
        private FeatureClass.AreaFeatureClass mDefaultNewAreaFeatureClass;

        private GpsDevice mGpsDevice;
        private AdvancedGpsData mAdvancedGpsData;
        private NtripClient mNtripClient;
        private DataManagementServer mDataManagementServer;
        private GravitySensor mGravitySensor;

        private ZoomController mZoomController;
        private PanController mPanController;
        private FeatureEditController mFeatureEditController;
        private MeasureController mMeasureController;
        private SearchController mSearchController;
        private GpsAverageController mGpsAverageController;
        /// <summary>
        /// Null, or one of the four controllers passed to SetActiveController; after construction,
        /// only SetActiveController changes it.
        /// </summary>
        private Controller mActiveController;

        /// <summary>
        /// Last full render, reused by Render when a full render isn't needed.
        /// </summary>
        private Bitmap mBackgroundImage;
        private System.Timers.Timer mLicenseCheckTimer;
        private System.Threading.Thread mAutoSaveThread;
        /// <summary>
        /// Read by the backup thread each second; clearing it stops the thread.
        /// </summary>
        private bool mIsAutoSaveEnabled;
        /// <summary>
        /// Monitor shared by LockAutoSave, UnlockAutoSave and the backup thread's TryEnter.
        /// </summary>
        private object mAutoSaveLock;
        /// <summary>
        /// Unset until the first successful backup.
        /// </summary>
        private string mLastBackupFilename;

        /// <summary>
        /// Set once, by CreateInstance.
        /// </summary>
        private static Map mInstance;   // Singleton support
        /// <summary>
        /// Created when the type initializes. The configuration gets its stored values only when
        /// the constructor calls Load.
        /// </summary>
        private static Configuration smConfiguration = new Configuration();
        private static CoordinateMapper smCoordinateMapper = new CoordinateMapper();
        private static UsageTracker smUsageTracker = new UsageTracker();
    }
}

/*
 * Drives the app's single main screen: it builds the map view with its overlays and the toolbar,
 * keeps the toolbar buttons in step with the map's controllers, and forwards user actions to
 * MainView. Location fixes come either from the phone's location service or from a connected
 * advanced GPS device, and both paths meet in OnGpsLocation, which filters them by accuracy and
 * feeds GPS averaging, track recording and the map display. Whether the location service runs is
 * recomputed in UpdateLocationManagerEnable whenever a mode, a recording or a device state
 * changes, and EnableLocationUpdates keeps the registration in step with mLocationUpdatesEnabled.
 * Camera, import and upload round trips store their file or view in a field before starting
 * another activity, and they finish in OnActivityResult.
 */
using System;

using Android.App;
using Android.Content;
using Android.Hardware;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Widget;

using WelvaZo.Core;

using Uri = Android.Net.Uri;
using Configuration = WelvaZo.Core.Configuration;

namespace WelvaZo.Droid
{
    /// <summary>
    /// The start: the Activity Android launches. It builds the main layout with the map view and its
    /// overlays, runs the toolbar, feeds the map from the location service, the sensors and the
    /// advanced GPS devices, and sends the intents that leave the app.
    /// </summary>
    public class MainActivity : Activity, ILocationListener, ISensorEventListener
    {
        /// <summary>
        /// Request codes for StartActivityForResult and RequestPermissions. OnActivityResult casts
        /// the returned code back to this enum, so the values must stay distinct; CameraAttach is 1
        /// and the rest follow, up to RecordAudio as 5.
        /// </summary>
        private enum Request { CameraAttach = 1, CameraQuickPicture, ImportFile, UploadFile, RecordAudio }

        /// <summary>
        /// Set in OnCreate before the layout is inflated, so views and popups built during and
        /// after inflation can reach the activity through it.
        /// </summary>
        public static MainActivity Instance { get; private set; }

        public MainView MainView { get; private set; }

        #region Activity Lifecycle

        protected override void OnCreate(Bundle aSavedInstanceState)
        {
            base.OnCreate(aSavedInstanceState);
            // Must come before SetContentView, because code that runs while the layout is inflated
            // may use Instance.
            Instance = this;

            // The tracker is set up before the Map exists; it is enabled only after inflation,
            // once Map.Configuration can be read.
            Map.UsageTracker.Initialize(new GoogleAnalyticsAndroid());

            // Inflating the layout creates MainView, whose Initialize creates the Map.
            SetContentView(Resource.Layout.main);
            MainView = FindViewById<MainView>(Resource.Id.mainView);
            Map.UsageTracker.Enable(Map.Configuration.TrackUsage);

            FileSysUtils.ExtractAssetFiles();

            InfoViewOverlay lInfoView = new InfoViewOverlay(Map.Configuration.CoordinateInfoViewLocation, 40);
            CrosshairViewOverlay lCrosshair = new CrosshairViewOverlay();
            GpsLocationViewOverlay lGpsLocation = new GpsLocationViewOverlay();
            CompassViewOverlay lCompass = new CompassViewOverlay(Map.Configuration.CompassViewLocation);
            ShortcutBarOverlay lShortcutBar = new ShortcutBarOverlay();
            ScaleViewOverlay lScale = new ScaleViewOverlay(Map.Configuration.ScaleViewLocation);
            ProgressBar lSpinner = new ProgressBar(this);
            lSpinner.Visibility = ViewStates.Invisible;

            ViewGroup lMapArea = FindViewById<ViewGroup>(Resource.Id.viewContainer);
            // A container draws its children in the order they were added, so the spinner, added
            // last, lies above the other overlays.
            foreach (View lOverlay in new View[] { lInfoView, lCrosshair, lGpsLocation, lCompass, lShortcutBar, lScale, lSpinner })
            {
                lMapArea.AddView(lOverlay);
            }
            // MainView gets the same instances that were added to the container, so the layout and
            // the map share one object per overlay.
            MainView.AddSubviews(lInfoView, lCrosshair, lGpsLocation, lCompass, lShortcutBar, lScale, lSpinner);

            mToolbar = FindViewById(Resource.Id.toolbar);
            mTitle = FindViewById<TextView>(Resource.Id.main_title);
            // The main menu opens at the left edge just under the toolbar, while the other menus
            // go through ShowBelowToolbar and open at the right.
            FindViewById(Resource.Id.MainMenu).Click += (aSender, aArgs) => new MainMenuPopup((View)aSender).ShowAtLocation(MainView, GravityFlags.Left | GravityFlags.Top, 0, GetBottomToolbarHeight());
            FindViewById(Resource.Id.overlay_control_button).Click += OnOverlayControl;
            FindViewById(Resource.Id.feature_create_button).Click += OnFeatureCreate;
            FindViewById(Resource.Id.feature_complete_button).Click += OnFeatureComplete;
            FindViewById(Resource.Id.feature_undo_button).Click += OnFeatureUndo;
            FindViewById(Resource.Id.location_mode_button).Click += (aSender, aArgs) => ShowBelowToolbar(new LocationDisplayModeMenuPopup());
            FindViewById(Resource.Id.feature_search_button).Click += OnFeatureSearch;
            FindViewById(Resource.Id.toolbox_button).Click += (aSender, aArgs) => ShowBelowToolbar(new ToolboxMenuPopup());
            FindViewById(Resource.Id.advanced_gps_button).Click += (aSender, aArgs) => ShowBelowToolbar(new AdvancedGpsMenuPopup());

            // Both managers must exist before OnResume, which registers the sensors and may start
            // location updates.
            mLocationManager = LocationManager.FromContext(this);
            mSensorManager = (SensorManager)GetSystemService(SensorService);

            MainView.EnableLicenseCheck();
            SetKeepAwake(Map.Configuration.KeepAwake);
            // Sets the toolbar's visibility for the initial state, before any file is opened.
            UpdateButtons();

            // Handles a file handed over at launch; hand-overs to an activity that is already
            // running arrive through OnNewIntent.
            OpenViewIntent(Intent);
        }

        protected override void OnNewIntent(Intent aIntent)
        {
            base.OnNewIntent(aIntent);
            OpenViewIntent(aIntent);
        }

        // Another app handed a file over (a VIEW intent): open it.
        private void OpenViewIntent(Intent aIntent)
        {
            if (aIntent != null && aIntent.Action == Intent.ActionView && aIntent.Data != null)
            {
                Map.UsageTracker.ReportEmailPackageReceive();
                string lPath = aIntent.Data.Path;
                // As "Open map file" (not "Add layers", a Pro job): the map is replaced, asking first when it has changes.
                if (MainView.BlockOnExpiredVersion())
                    return;
                else if (IsGpsTrackRecordingActive())
                    new MessageDialog("", Localization.GetString("cannot_load_while_tracking"), MessageDialog.Type.OK).Show();
                // As the manifest's filter: only the formats Map.LoadFile imports are passed on.
                else if (!FormatUtils.SupportsImport(FormatUtils.GetFormat(lPath)))
                    new MessageDialog(Localization.GetString("core_title_error"), Localization.GetString("failed_to_load_map_file"), MessageDialog.Type.OK, false).Show();
                else if (MainView.IsModified() && !MainView.IsReadOnly())
                    new MessageDialog("", Localization.GetString("load_map_and_lose_changes"), MessageDialog.Type.YesNo, false, 0,
                        (aCode, aInstance) => { if (aCode == MessageDialog.ReturnCode.Yes) OpenFile(lPath); }).Show();
                else
                    OpenFile(lPath);
            }
        }

        private void OpenFile(string aPath)
        {
            // Any loaded map is unloaded first, so the new file replaces it.
            if (MainView.IsDataLoaded())
                MainView.UnloadFile();
            MainView.LoadFile(aPath);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Location updates are recomputed rather than simply restarted, because OnPause turned
            // them off unconditionally and they may not be needed now.
            UpdateLocationManagerEnable();
            // Orientation feeds the heading and gravity feeds the dip calculation in
            // OnSensorChanged; both are delivered at UI rate and removed again in OnPause.
            mSensorManager.RegisterListener(this, mSensorManager.GetDefaultSensor(SensorType.Orientation), SensorDelay.Ui);
            mSensorManager.RegisterListener(this, mSensorManager.GetDefaultSensor(SensorType.Gravity), SensorDelay.Ui);
            MainView.RedrawNeeded(true, false, true);
        }

        protected override void OnPause()
        {
            mSensorManager.UnregisterListener(this);
            // This also clears mLocationUpdatesEnabled, which is why OnResume can turn the updates
            // back on.
            EnableLocationUpdates(false);
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            // The device is disconnected while MainView still exists, because disconnecting stops
            // the NTRIP client and updates MainView.
            DisconnectAdvancedGpsDevice();
            MainView.Dispose();
            FileSysUtils.DeleteTempFiles();
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            // Back first leaves the active tool, then closes the app.
            if (MainView.FeatureEditController_IsActive() && MainView.FeatureEditController_IsFeatureCreatePending())
            {
                // With vertices pending, each Back press removes the last one rather than leaving
                // the tool.
                OnFeatureUndo(null, null);
            }
            else if (MainView.FeatureEditController_IsActive())
            {
                MainView.FeatureEditController_DisableActiveTool();
                UpdateButtons();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        #endregion
        #region Layout

        public View GetLayoutRoot()
        {
            return FindViewById(Resource.Id.RelativeLayout1);
        }

        // The window has no system status bar above it.
        public int GetStatusBarHeight()
        {
            return 0;
        }

        public int GetTopToolbarHeight()
        {
            // Height is the toolbar's own size; GetBottomToolbarHeight returns its lower edge in
            // the parent, which popups use as their y offset.
            return mToolbar.Height;
        }

        // There is one toolbar; menus open just below it.
        public int GetBottomToolbarHeight()
        {
            return mToolbar.Bottom;
        }

        public void UpdateTitle(string aTitle)
        {
            mTitle.Text = aTitle;
        }

        public void ShowTooltip(object aSender, string aTip)
        {
            Toast.MakeText(this, aTip, ToastLength.Short).Show();
        }

        public void SetKeepAwake(bool aKeepAwake)
        {
            if (aKeepAwake)
                Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            else
                Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
        }

        public void SetMapOrientation(Configuration.Orientation aOrientation)
        {
            // Any setting other than Landscape or Portrait maps to Unspecified, which leaves the
            // screen orientation to the system.
            RequestedOrientation = aOrientation == Configuration.Orientation.Landscape ? Android.Content.PM.ScreenOrientation.Landscape :
                aOrientation == Configuration.Orientation.Portrait ? Android.Content.PM.ScreenOrientation.Portrait : Android.Content.PM.ScreenOrientation.Unspecified;
        }

        public bool IsDarkMode()
        {
            return false;
        }

        /// <summary>
        /// Shows the buttons that apply now: the digitizer's complete and undo only while a feature
        /// or measurement has vertices, and the Pro Module tools only with a valid licence.
        /// </summary>
        public void UpdateButtons()
        {
            // While no map is loaded or the start view covers it, every button below is hidden
            // except the advanced GPS button.
            bool lDataLoaded = MainView.IsDataLoaded() && !MainView.IsStartViewShowing();
            bool lPending = (MainView.FeatureEditController_IsActive() && MainView.FeatureEditController_IsFeatureCreatePending())
                            || (MainView.MeasureController_IsActive() && MainView.MeasureController_GetNumberVertices() > 0);
            SetButtonVisible(Resource.Id.overlay_control_button, lDataLoaded);
            SetButtonVisible(Resource.Id.feature_create_button, lDataLoaded && MainView.FeatureEditController_IsActive());
            bool lAveraging = lDataLoaded && MainView.GpsAverageController_IsActive();
            // && binds tighter than ||, so averaging alone shows the button. For example, with a
            // line of two vertices both complete and undo show; during track recording complete
            // shows but undo is hidden.
            SetButtonVisible(Resource.Id.feature_complete_button, lDataLoaded && (lPending || IsGpsTrackRecordingActive()) || lAveraging);
            SetButtonVisible(Resource.Id.feature_undo_button, lDataLoaded && lPending && !IsGpsTrackRecordingActive() || lAveraging);
            SetButtonVisible(Resource.Id.location_mode_button, lDataLoaded);
            SetButtonVisible(Resource.Id.feature_search_button, lDataLoaded && MainView.SearchController_IsActive());
            SetButtonVisible(Resource.Id.toolbox_button, lDataLoaded);
            // The advanced GPS button depends only on the licence, not on loaded data.
            SetButtonVisible(Resource.Id.advanced_gps_button, ProModule.IsLicenseValid());
        }

        private void SetButtonVisible(int aId, bool aVisible)
        {
            // Gone rather than Invisible, so hidden buttons take no toolbar space.
            FindViewById(aId).Visibility = aVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        private void ShowBelowToolbar(PopupWindow aPopup)
        {
            // Right-aligned at the toolbar's lower edge, so the popup hangs just under it.
            aPopup.ShowAtLocation(MainView, GravityFlags.Right | GravityFlags.Top, 0, GetBottomToolbarHeight());
        }

        private void ShowFullScreen(PopupWindow aPopup)
        {
            // Full screen is the display size minus the status bar height, which here is 0, so the
            // popup covers the whole display.
            aPopup.Width = Resources.DisplayMetrics.WidthPixels;
            aPopup.Height = Resources.DisplayMetrics.HeightPixels - GetStatusBarHeight();
            // Placed at 0,0 with no gravity; its own content view is passed as the parent view.
            aPopup.ShowAtLocation(aPopup.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        private void OnOverlayControl(object aSender, EventArgs aArgs)
        {
            // The overlay control view is given a callback that redraws the map.
            new OverlayControlView(() => MainView.RedrawNeeded(true, false, true)).ShowAutoCentered(GetLayoutRoot());
        }

        // With search results selected, they can be unselected or deleted before a new search.
        private void OnFeatureSearch(object aSender, EventArgs aArgs)
        {
            int lCount = MainView.SearchController_GetNumSelectedFeatures();
            if (lCount == 0)
            {
                ShowFullScreen(new FeatureSearchView());
                return;
            }
            string[] lItems = { Localization.GetString("search_features"), Localization.GetString("unselect_features"), Localization.GetString("delete") };
            AlertDialog.Builder lBuilder = new AlertDialog.Builder(this);
            lBuilder.SetTitle(string.Format(Localization.GetString("fmt_selected"), lCount));
            lBuilder.SetItems(lItems, (aDlg, aClick) =>
            {
                // The choice index follows the order of lItems: 0 searches, 1 unselects, and any
                // other index deletes.
                if (aClick.Which == 0)
                    ShowFullScreen(new FeatureSearchView());
                else if (aClick.Which == 1)
                    MainView.SearchController_UnselectFeatures();
                else
                    MainView.SearchController_DeleteSelectedFeatures();
            });
            lBuilder.Create().Show();
        }

        public void EnableSearchAddressTool()
        {
            ShowFullScreen(new AddressSearchView());
        }

        public void Export(string aFilename, ExportOptions aOptions, OverlayList aOverlays)
        {
            MainView.Export(aFilename, aOptions, aOverlays);
        }

        #endregion
        #region Feature Creation

        /// <summary>
        /// Picks the kind of feature to create, then how its vertices are placed.
        /// </summary>
        private void OnFeatureCreate(object aSender, EventArgs aArgs)
        {
            string[] lTypes = { Localization.GetString("point"), Localization.GetString("line"), Localization.GetString("area") };
            AlertDialog.Builder lBuilder = new AlertDialog.Builder(this);
            lBuilder.SetTitle(Localization.GetString("digitizer"));
            lBuilder.SetItems(lTypes, (aDlg, aClick) =>
            {
                // Choice 0 makes a point, 1 a line, and any other an area; after the kind is set,
                // the mode menu asks how vertices are placed.
                switch (aClick.Which)
                {
                    case 0: MainView.FeatureEditController_SetCreatePointEnabled(); break;
                    case 1: MainView.FeatureEditController_SetCreateLineEnabled(); break;
                    default: MainView.FeatureEditController_SetCreateAreaEnabled(); break;
                }
                ShowBelowToolbar(new FeatureCreateModeMenuPopup());
            });
            lBuilder.Create().Show();
        }

        public void EnableManualTapCreateMode()
        {
            MainView.FeatureEditController_SetManualTapCreateModeEnabled();
        }

        public void EnableGpsTapCreateMode()
        {
            MainView.FeatureEditController_SetGpsTapCreateModeEnabled();
            // GPS tap mode needs fixes, so the location service is re-evaluated right after the
            // mode is set.
            UpdateLocationManagerEnable();
        }

        public void EnableGpsAutoDistanceCreateMode()
        {
            MainView.FeatureEditController_SetGpsAutoDistanceCreateModeEnabled(Map.Configuration.GpsAutoSimultaneousTap);
            // Auto distance and auto time both record a track; GpsAutoSimultaneousTap is passed to
            // the controller as configured.
            BeginGpsTrackRecording();
        }

        public void EnableGpsAutoTimeCreateMode()
        {
            MainView.FeatureEditController_SetGpsAutoTimeCreateModeEnabled(Map.Configuration.GpsAutoSimultaneousTap);
            BeginGpsTrackRecording();
        }

        public void EnableStrikeAndDipCreateMode()
        {
            MainView.FeatureEditController_SetStrikeAndDipCreateModeEnabled();
            // Strike and dip needs the gravity sensor; OnSensorChanged ignores gravity events
            // until it is enabled.
            MainView.SetGravitySensorEnabled(true);
        }

        /// <summary>
        /// Picture points: geotagged photos from the gallery become points on the map.
        /// </summary>
        public void EnablePicturesCreateMode()
        {
            // The active tool is disabled first, and the picker is bounded by the map's world
            // bounds in latitude and longitude.
            MainView.FeatureEditController_DisableActiveTool();
            PhotoPickerView lPicker = new PhotoPickerView(CoordinateTransforms.GetLatLonBounds(Map.CoordinateMapper.GetWorldBounds()), true, true, (aCode, aPhotos) =>
            {
                if (aCode == PhotoPickerView.ReturnCode.OK && aPhotos != null)
                {
                    MainView.AddPicturePoints(aPhotos);
                    Map.UsageTracker.ReportBulkPicturePoint();
                }
                // Runs for OK and cancel alike, because disabling the tool changed which buttons
                // apply.
                UpdateButtons();
            });
            ShowFullScreen(lPicker);
        }

        public bool IsGpsTrackRecordingActive()
        {
            return mGpsTrackRecording;
        }

        private void BeginGpsTrackRecording()
        {
            MainView.FeatureEditController_BeginGpsAutoCreate();
            // Clearing the last track location makes the next accepted fix the track's first
            // vertex.
            mLastTrackLocation = null;
            // The flag is set before UpdateLocationManagerEnable, so it counts as a reason to run
            // the location service.
            mGpsTrackRecording = true;
            UpdateLocationManagerEnable();
            UpdateButtons();
        }

        private void OnFeatureComplete(object aSender, EventArgs aArgs)
        {
            if (mGpsTrackRecording)
            {
                // Cleared before UpdateLocationManagerEnable, so the service may stop if nothing
                // else needs it.
                mGpsTrackRecording = false;
                MainView.FeatureEditController_CompleteGpsAutoCreate();
                UpdateLocationManagerEnable();
            }
            else if (MainView.MeasureController_IsActive())
            {
                MainView.MeasureController_CompleteMeasurement();
            }
            else if (MainView.GpsAverageController_IsActive())
            {
                // GPS averaging: the first press starts collecting, the next one makes the point.
                if (!MainView.GpsAverageController_IsCollecting())
                {
                    MainView.GpsAverageController_EnableCollecting(true);
                }
                else
                {
                    MainView.GpsAverageController_EnableCollecting(false);
                    MainView.GpsAverageController_CreatePoint();
                    MainView.GpsAverageController_Reset();
                }
            }
            else
            {
                MainView.FeatureEditController_CompleteFeature();
            }
            // Every branch changes what the map shows, so the map is redrawn and the buttons
            // updated once, after the branch.
            MainView.RedrawNeeded(true, false, true);
            UpdateButtons();
        }

        private void OnFeatureUndo(object aSender, EventArgs aArgs)
        {
            if (MainView.MeasureController_IsActive())
            {
                MainView.MeasureController_UndoVertex();
            }
            else if (MainView.GpsAverageController_IsActive())
            {
                // Undo during averaging resets the averaging controller, the same call that
                // follows point creation.
                MainView.GpsAverageController_Reset();
            }
            else
            {
                MainView.FeatureEditController_UndoVertex();
            }
            UpdateButtons();
        }

        public void ShowFeatureEditDlg(Feature aFeature, VectorOverlay aNewFeatureOverlay)
        {
            ShowFullScreen(new FeatureEditView(aFeature, null, aNewFeatureOverlay));
        }

        #endregion
        #region Internal GPS and Sensors

        public bool IsGpsEnabled()
        {
            return mLocationManager.IsProviderEnabled(LocationManager.GpsProvider);
        }

        public bool IsGpsElevationSupported()
        {
            // Set from the latest fix: the altitude flag for a phone fix, and always true for a
            // fix from an advanced device.
            return mGpsHasElevation;
        }

        public bool IsHeadingSensorsPresent()
        {
            // Only the orientation sensor is checked here; the gravity sensor is not.
            return mSensorManager.GetDefaultSensor(SensorType.Orientation) != null;
        }

        /// <summary>
        /// The location service runs while something shows or uses the GPS location, or always when
        /// GPS "as needed" is off.
        /// </summary>
        public void UpdateLocationManagerEnable()
        {
            // For example, with GPS as needed on, display mode Off, no GPS tap mode, no recording
            // and no averaging, lNeeded is false and the updates stop.
            bool lNeeded = !Map.Configuration.EnableGpsAsNeeded
                           || MainView.GetLocationDisplayMode() != MainView.LocationDisplayMode.Off
                           || MainView.FeatureEditController_IsGpsTapCreateModeEnabled()
                           || mGpsTrackRecording
                           || MainView.GpsAverageController_IsActive();
            // A connected advanced device replaces the phone's service, so the service stays off
            // while one is connected, even when it is needed.
            EnableLocationUpdates(lNeeded && !IsAdvancedGpsDeviceConnected());
        }

        // The configured accuracy changes how often fixes come.
        public void UpdateGpsAccuracy()
        {
            // Only a running registration is redone. Switching it off first defeats the early
            // return in EnableLocationUpdates, so the new minimum time is requested.
            if (mLocationUpdatesEnabled)
            {
                EnableLocationUpdates(false);
                UpdateLocationManagerEnable();
            }
        }

        private void EnableLocationUpdates(bool aEnable)
        {
            // Repeated calls with the same value do nothing, so the manager is never registered
            // twice.
            if (aEnable == mLocationUpdatesEnabled)
            {
                return;
            }
            mLocationUpdatesEnabled = aEnable;
            if (aEnable)
            {
                // The minimum time is 0 ms with best accuracy, else 1000 ms; the minimum distance
                // is 0 metres, so no distance filter applies.
                mLocationManager.RequestLocationUpdates(LocationManager.GpsProvider, Map.Configuration.BestGpsAccuracy ? 0 : 1000, 0, this);
            }
            else
            {
                mLocationManager.RemoveUpdates(this);
            }
            // With an advanced device connected, its connection state sets the map's GPS device
            // flag instead.
            if (!IsAdvancedGpsDeviceConnected())
            {
                MainView.SetGpsDeviceEnabled(aEnable);
            }
        }

        public void OnLocationChanged(Location aLocation)
        {
            mGpsHasElevation = aLocation.HasAltitude;
            // A fix without accuracy gets 0, which always passes the threshold in OnGpsLocation.
            // The fifth value is passed as 0, and the timestamp is converted from Unix
            // milliseconds to UTC.
            GpsLocation lLocation = new GpsLocation(aLocation.Longitude, aLocation.Latitude,
                                                    aLocation.HasAccuracy ? aLocation.Accuracy : 0.0f,
                                                    (float)aLocation.Altitude, 0.0f,
                                                    DateTimeOffset.FromUnixTimeMilliseconds(aLocation.Time).UtcDateTime);
            OnGpsLocation(lLocation);
        }

        /// <summary>
        /// A fix from the phone or an advanced GPS device: the GPS average takes it (with its own
        /// minimum accuracy); within the horizontal accuracy threshold, the map and a track being
        /// recorded (every GpsAutoDistanceMeter metres or GpsAutoTimeSec seconds) take it too.
        /// </summary>
        private void OnGpsLocation(GpsLocation aLocation)
        {
            // A collecting average takes the fix before the accuracy test, so fixes rejected below
            // still count toward it.
            if (MainView.GpsAverageController_IsActive() && MainView.GpsAverageController_IsCollecting())
            {
                MainView.GpsAverageController_AddLocation(aLocation);
            }
            // A less accurate fix is no current fix (GPS tap and strike and dip refuse to add a point) and no track vertex.
            if (aLocation.mHorzAccuracy > Map.Configuration.GpsHorzAccThresholdMeter)
            {
                MainView.SetCurrentGpsLocationInvalid();
                return;
            }
            MainView.UpdateGpsLocation(aLocation);
            // A fix becomes a track vertex only when it is the first since recording began, or far
            // enough or late enough after the last vertex.
            if (mGpsTrackRecording && IsNextTrackLocation(aLocation))
            {
                mLastTrackLocation = aLocation;
                MainView.FeatureEditController_AddGpsAutoLocation(aLocation);
            }
            MainView.UpdateLocationDisplay();
            // MainView decides whether centring is needed, so in GPS-centred mode the map moves
            // only when it says so.
            if (MainView.GetLocationDisplayMode() == MainView.LocationDisplayMode.GpsCentered && MainView.IsCenterOnGpsLocationNeeded())
            {
                MainView.CenterOnGpsLocation();
            }
        }

        /// <summary>
        /// Time mode compares timestamps: with GpsAutoTimeSec 5 and the last vertex at 12 s, a fix
        /// at 16 s gives 4 s and is skipped, while one at 17 s is taken. Otherwise the great-circle
        /// distance is compared with GpsAutoDistanceMeter.
        /// </summary>
        private bool IsNextTrackLocation(GpsLocation aLocation)
        {
            if (mLastTrackLocation == null)
            {
                return true;
            }
            if (MainView.FeatureEditController_IsGpsAutoTimeCreateModeEnabled())
            {
                return (aLocation.mTimestamp - mLastTrackLocation.mTimestamp).TotalSeconds >= Map.Configuration.GpsAutoTimeSec;
            }
            return CoordinateTransforms.CalculateGreatCircleDistance(mLastTrackLocation.mLatitude, mLastTrackLocation.mLongitude,
                                                                     aLocation.mLatitude, aLocation.mLongitude) >= Map.Configuration.GpsAutoDistanceMeter;
        }

        public void OnAccuracyChanged(Sensor aSensor, SensorStatus aAccuracy)
        {
        }

        /// <summary>
        /// Orientation gives the heading (degrees from north); gravity, with that heading, the dip and
        /// dip direction of the surface the phone lies on.
        /// </summary>
        public void OnSensorChanged(SensorEvent aEvent)
        {
            if (aEvent.Sensor.Type == SensorType.Orientation)
            {
                // Kept for the gravity branch, which needs the latest heading even while an
                // advanced device supplies the map's heading.
                mHeadingDeg = aEvent.Values[0];
                // A connected advanced device reports its own heading through
                // OnAdvancedGpsHeadingUpdate, so the sensor heading does not reach the map then.
                if (!IsAdvancedGpsDeviceConnected())
                {
                    MainView.UpdateGpsHeading(mHeadingDeg);
                    MainView.UpdateLocationDisplay(); // turns the compass
                }
            }
            else if (aEvent.Sensor.Type == SensorType.Gravity && MainView.IsGravitySensorEnabled())
            {
                double lX = aEvent.Values[0], lY = aEvent.Values[1], lZ = aEvent.Values[2];
                // Dip is the angle between gravity and the phone's z axis: lying flat, (0, 0,
                // 9.81) gives 0; standing upright, (0, 9.81, 0) gives pi/2.
                double lDip = Math.Atan2(Math.Sqrt(lX * lX + lY * lY), Math.Abs(lZ));
                // The direction of tilt in the phone's plane is turned by the heading in radians;
                // for example, a heading of 90 degrees with (0, -9.81, 0) gives pi/2 + 0.
                double lDipAzimuth = mHeadingDeg * Math.PI / 180.0 + Math.Atan2(-lX, -lY);
                // Adding 2 pi before the remainder keeps the azimuth in [0, 2 pi), because the sum
                // is never below -pi; pi/2 stays pi/2.
                MainView.UpdateGravitySensorData((lDipAzimuth + 2.0 * Math.PI) % (2.0 * Math.PI), lDip);
            }
        }

        #endregion
        #region Advanced GPS

        /// <summary>
        /// Lets the user pick one of the available receivers (internal, Bluetooth, GPS over IP) and
        /// connects to it; with RTK on, the NTRIP corrections go to it.
        /// </summary>
        public void ConnectAdvancedGpsDevice()
        {
            AdvancedGpsDevice.DeviceInfoList lDevices = AdvancedGpsDevice.GetAvailableDevices();
            string[] lNames = new string[lDevices.Count];
            for (int i = 0; i < lDevices.Count; i++)
            {
                lNames[i] = lDevices[i].mName;
            }
            AlertDialog.Builder lBuilder = new AlertDialog.Builder(this);
            lBuilder.SetTitle(Localization.GetString("connect_to_device"));
            // The index chosen in the dialog selects the same index in lDevices.
            lBuilder.SetItems(lNames, (aDlg, aClick) => ConnectAdvancedGpsDevice(lDevices[aClick.Which]));
            lBuilder.Create().Show();
        }

        private async void ConnectAdvancedGpsDevice(AdvancedGpsDevice.DeviceInfo aInfo)
        {
            // Any current device is dropped first, so only one device is held at a time.
            DisconnectAdvancedGpsDevice();
            switch (aInfo.mType)
            {
                case AdvancedGpsDevice.DeviceType.Internal: mAdvancedGpsDevice = new InternalGpsDevice(aInfo.mName); break;
                case AdvancedGpsDevice.DeviceType.ExternalBT: mAdvancedGpsDevice = new ExternalBtGpsDevice(aInfo.mName); break;
                // Any type other than internal or Bluetooth is treated as a device over IP.
                default: mAdvancedGpsDevice = new ExternalIpGpsDevice(aInfo.mName); break;
            }
            // The name is stored before connecting, so it is kept even if the connection fails.
            Map.Configuration.LastAdvGpsDeviceName = aInfo.mName;

            AdvancedGpsDevice lDevice = mAdvancedGpsDevice;
            // While this waits, another connect or a disconnect may replace mAdvancedGpsDevice.
            bool lConnected = await lDevice.ConnectAsync();
            RunOnUiThread(() =>
            {
                // A result for a device that is no longer current is dropped, so a late answer
                // cannot undo a newer choice.
                if (lDevice != mAdvancedGpsDevice)
                {
                    return;
                }
                if (!lConnected)
                {
                    // A failed device is forgotten, and a message shows the disconnected state.
                    mAdvancedGpsDevice = null;
                    new MessageDialog(Localization.GetString("connect_to_device"), string.Format(Localization.GetString("fmt_connection"), AdvancedGpsDevice.GetConnectionStateString(AdvancedGpsDevice.ConnectionState.Disconnected)), MessageDialog.Type.OK).Show();
                    return;
                }
                (lDevice as ExternalIpGpsDevice)?.ConnectRtcm();
                if (Map.Configuration.GetRtkConfig().mEnabled)
                {
                    // With RTK enabled, each buffer the NTRIP client receives is written to the
                    // device.
                    MainView.StartNtripClient((aBuf, aLen) => lDevice.Write(aBuf, aLen));
                }
                OnAdvancedGpsConnectionStateChanged(lDevice.GetConnectionState());
            });
        }

        public void DisconnectAdvancedGpsDevice()
        {
            if (mAdvancedGpsDevice == null)
            {
                return;
            }
            // The NTRIP client writes into the device, so it is stopped before the device goes.
            if (MainView.IsNtripClientRunning())
            {
                MainView.StopNtripClient();
            }
            AdvancedGpsDevice lDevice = mAdvancedGpsDevice;
            // The field is cleared before Disconnect, so the state callback and
            // IsAdvancedGpsDeviceConnected already see no device and the phone's location service
            // can be turned back on.
            mAdvancedGpsDevice = null;
            lDevice.Disconnect();
            MainView.SetAdvancedGpsDataValid(false);
            OnAdvancedGpsConnectionStateChanged(AdvancedGpsDevice.ConnectionState.Disconnected);
        }

        public void OnAdvancedGpsConnectionStateChanged(AdvancedGpsDevice.ConnectionState aState)
        {
            RunOnUiThread(() =>
            {
                // A closing activity (its OnDestroy disconnects the device) must not ask for locations again.
                if (IsFinishing)
                    return;
                UpdateLocationManagerEnable();
                // The map's GPS device flag stays on while either the phone's updates run or the
                // device is not fully disconnected.
                MainView.SetGpsDeviceEnabled(mLocationUpdatesEnabled || aState != AdvancedGpsDevice.ConnectionState.Disconnected);
                MainView.UpdateShortcutBar();
                MainView.UpdateLocationDisplay();
                UpdateButtons();
            });
        }

        public AdvancedGpsDevice.ConnectionState GetAdvancedGpsDeviceConnectionState()
        {
            return mAdvancedGpsDevice != null ? mAdvancedGpsDevice.GetConnectionState() : AdvancedGpsDevice.ConnectionState.Disconnected;
        }

        public string GetAdvancedGpsDeviceName()
        {
            return mAdvancedGpsDevice != null ? mAdvancedGpsDevice.GetDeviceName() : "";
        }

        public bool IsAdvancedGpsDeviceConnected()
        {
            return mAdvancedGpsDevice != null && mAdvancedGpsDevice.IsConnected();
        }

        public bool IsAdvancedGpsInternalDeviceCompatible()
        {
            return InternalGpsDevice.CanConnect();
        }

        public bool IsAdvancedGpsInternalDeviceConnected()
        {
            return mAdvancedGpsDevice is InternalGpsDevice && mAdvancedGpsDevice.IsConnected();
        }

        // Called on the device's thread with each NMEA sentence; the map parses it and calls back.
        public void ProcessAdvancedGpsMessage(string aMessage)
        {
            MainView.ProcessAdvancedGpsMessage(aMessage);
        }

        public void OnAdvancedGpsNmeaSentence(string aSentence)
        {
            // Sentences are passed on only while the info view is open; otherwise
            // mAdvancedGpsInfoView is null.
            mAdvancedGpsInfoView?.AddNmeaMessage(aSentence);
        }

        public void OnAdvancedGpsLocationUpdate(GpsLocation aLocation)
        {
            mGpsHasElevation = true;
            MainView.SetAdvancedGpsDataValid(true);
            OnGpsLocation(aLocation);
        }

        public void OnAdvancedGpsHeadingUpdate(float aHeadingTrueNorthDeg)
        {
            MainView.UpdateGpsHeading(aHeadingTrueNorthDeg);
        }

        public void ShowAdvancedGpsInfoView(AdvancedGpsInfoView.Tab aTab)
        {
            // Kept so that NMEA sentences reach the view until OnAdvancedGpsInfoViewClose clears
            // it.
            mAdvancedGpsInfoView = new AdvancedGpsInfoView(aTab);
            ShowFullScreen(mAdvancedGpsInfoView);
        }

        public void OnAdvancedGpsInfoViewClose()
        {
            mAdvancedGpsInfoView = null;
        }

        public void ConfigureIpGpsDevices()
        {
            ShowFullScreen(new AdvancedGpsIpDeviceListView());
        }

        public void ConfigureRTK()
        {
            ShowFullScreen(new AdvancedGpsRtkConfigurationView());
        }

        public bool DownloadNtripSourceTable(string aHost, ushort aPort, NtripSourceTable aSourceTable)
        {
            return MainView.DownloadNtripSourceTable(aHost, aPort, aSourceTable);
        }

        public void EnableNmeaLogger(bool aEnable)
        {
            MainView.EnableNmeaLogger(aEnable);
        }

        public bool IsNmeaLoggerEnabled()
        {
            return MainView.IsNmeaLoggerEnabled();
        }

        public void ClearNmeaLog()
        {
            MainView.ClearNmeaLog();
        }

        public void SaveNmeaLogToMapFolder()
        {
            // Saving goes to the map folder and reports a failure; email and upload use the temp
            // folder and stay silent when saving fails.
            string lFilename = FileSysUtils.GetNmeaLogFileName(FileSysUtils.GetMapDirectory());
            if (!SaveNmeaLogZip(lFilename))
            {
                new MessageDialog(Localization.GetString("core_title_error"), Localization.GetString("save_nmea_log"), MessageDialog.Type.OK).Show();
            }
        }

        public void EmailNmeaLog()
        {
            string lFilename = FileSysUtils.GetNmeaLogFileName(FileSysUtils.GetTempDirectory());
            if (SaveNmeaLogZip(lFilename))
            {
                EmailFile(lFilename, "", Localization.GetString("nmea_stream"), "", "application/zip");
            }
        }

        public void UploadNmeaLog()
        {
            string lFilename = FileSysUtils.GetNmeaLogFileName(FileSysUtils.GetTempDirectory());
            if (SaveNmeaLogZip(lFilename))
            {
                UploadFileToFileLocation(lFilename, "application/zip");
            }
        }

        // The log goes into the zip archive aZipFilename as a .txt file of the same name.
        private bool SaveNmeaLogZip(string aZipFilename)
        {
            string lLogFilename = FileSysUtils.GetTempExportDirectory() + FileSysUtils.GetDirectorySeparator() + FileSysUtils.GetFileName(aZipFilename, false) + ".txt";
            // The zip is written only when saving the log succeeded, and the text file is deleted
            // either way, so only the archive remains.
            bool lSuccess = MainView.SaveNmeaLog(lLogFilename) && CompressionUtils.ZipFiles(new StringList { lLogFilename }, aZipFilename);
            FileSysUtils.DeleteFile(lLogFilename);
            return lSuccess;
        }

        #endregion
        #region Intents to Other Apps

        public void EmailFile(string aFilename, string aAddress, string aSubject, string aBody, string aMimeType)
        {
            Intent lIntent = new Intent(Intent.ActionSend);
            lIntent.SetType(aMimeType);
            // The address goes in as a one-entry array, which is empty when called from
            // EmailNmeaLog.
            lIntent.PutExtra(Intent.ExtraEmail, new string[] { aAddress });
            lIntent.PutExtra(Intent.ExtraSubject, aSubject);
            lIntent.PutExtra(Intent.ExtraText, aBody);
            lIntent.PutExtra(Intent.ExtraStream, Uri.FromFile(new Java.IO.File(aFilename)));
            StartActivity(Intent.CreateChooser(lIntent, Localization.GetString("send_email")));
        }

        public void ShareFileToApp(string aFilename)
        {
            Intent lIntent = new Intent(Intent.ActionSend);
            // Any MIME type is allowed, so the chooser offers every app that takes a shared
            // stream.
            lIntent.SetType("*/*");
            lIntent.PutExtra(Intent.ExtraStream, Uri.FromFile(new Java.IO.File(aFilename)));
            StartActivity(Intent.CreateChooser(lIntent, Localization.GetString("share_file")));
        }

        // Saves a copy through the system's document picker (e.g. to a cloud drive).
        public void UploadFileToFileLocation(string aFilename, string aMimeType)
        {
            Intent lIntent = new Intent(Intent.ActionCreateDocument);
            lIntent.SetType(aMimeType);
            lIntent.PutExtra(Intent.ExtraTitle, FileSysUtils.GetFileName(aFilename, true));
            lIntent.PutExtra(Intent.ExtraStream, Uri.FromFile(new Java.IO.File(aFilename)));
            // the document picker answers with the place chosen; the app writes the file there
            mUploadFilename = aFilename;
            StartActivityForResult(lIntent, (int)Request.UploadFile);
        }

        public void ShowSettingsApp()
        {
            Intent lIntent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
            lIntent.PutExtra("package", PackageName);
            StartActivity(lIntent);
        }

        public bool IsCameraAvailable()
        {
            return true;
        }

        public void AttachCameraImage(FeatureEditView aFeatureEditView, bool aSaveToGallery)
        {
            mPendingFeatureEditView = aFeatureEditView;
            // A gallery copy is made when the caller asks for one or when the configuration says
            // attached photos are always saved.
            mSaveCameraImageToGallery = aSaveToGallery || Map.Configuration.SaveAttachedCameraImages;
            StartCamera(Request.CameraAttach);
        }

        public void StartQuickPicturePoint()
        {
            // Quick picture photos are always copied to the gallery.
            mSaveCameraImageToGallery = true;
            StartCamera(Request.CameraQuickPicture);
        }

        private void StartCamera(Request aRequest)
        {
            // A fresh temp file is made for each shot. OnActivityResult reads the photo from this
            // name, so a second StartCamera before the result arrives replaces it.
            mCameraImageFilename = FileSysUtils.CreateTempFile("jpg");
            Intent lIntent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
            lIntent.PutExtra(Android.Provider.MediaStore.ExtraOutput, Uri.FromFile(new Java.IO.File(mCameraImageFilename)));
            StartActivityForResult(lIntent, (int)aRequest);
        }

        public void AttachGalleryImage(FeatureEditView aFeatureEditView)
        {
            ShowFullScreen(new PhotoPickerView(Map.CoordinateMapper.GetViewportBounds(), false, false, (aCode, aPhotos) =>
            {
                // Only the first picked photo is attached.
                if (aCode == PhotoPickerView.ReturnCode.OK && aPhotos != null && aPhotos.Count > 0)
                {
                    // Attachments live in the temp folder (as camera photos and picture points do).
                    string lTemp = FileSysUtils.CreateTempFile("jpg");
                    FileSysUtils.CopyFile(aPhotos[0].GetImageFilename(), lTemp);
                    aFeatureEditView.AddAttachedImage(lTemp);
                    Map.UsageTracker.ReportFeatureAttachImage(UsageTracker.ImageSource.Library);
                }
            }));
        }

        // A file from another app (file manager, cloud drive) is copied into the map folder.
        public void ImportFileLocation()
        {
            Intent lIntent = new Intent(Intent.ActionGetContent);
            lIntent.SetType("*/*");
            // The result arrives in OnActivityResult under ImportFile.
            StartActivityForResult(Intent.CreateChooser(lIntent, Localization.GetString("import_file_to_map_folder")), (int)Request.ImportFile);
        }

        protected override void OnActivityResult(int aRequestCode, Result aResultCode, Intent aData)
        {
            base.OnActivityResult(aRequestCode, aResultCode, aData);
            // A cancelled or failed result does nothing and leaves every pending field as it was.
            if (aResultCode != Result.Ok)
            {
                return;
            }
            switch ((Request)aRequestCode)
            {
                case Request.ImportFile:
                    string lSource = aData.Data.Path;
                    string lMapDir = FileSysUtils.GetMapDirectory();
                    // The copy is named by MakeFilenameUnique for the map folder, so files already
                    // there with the same name are not the target.
                    FileSysUtils.CopyFile(lSource, System.IO.Path.Combine(lMapDir, FileSysUtils.MakeFilenameUnique(lMapDir, FileSysUtils.GetFileName(lSource, true))));
                    Map.UsageTracker.ReportCloudDownload();
                    break;

                case Request.UploadFile:
                    // Writes the file remembered by UploadFileToFileLocation to the place the
                    // picker returned.
                    FileSysUtils.CopyFile(mUploadFilename, aData.Data.Path);
                    break;

                case Request.CameraAttach:
                case Request.CameraQuickPicture:
                    // The camera wrote the photo to the file it was given.
                    if (aData != null && aData.Data != null)
                    {
                        FileSysUtils.CopyFile(aData.Data.Path, mCameraImageFilename);
                    }
                    if (mSaveCameraImageToGallery)
                    {
                        // The gallery copy goes to DCIM/Camera under the shared storage root; the
                        // folder is created if absent, and the copy is named uniquely there.
                        string lCameraDir = System.IO.Path.Combine(GetInternalStoragePath(), "DCIM", "Camera");
                        FileSysUtils.CreateDirectory(lCameraDir);
                        FileSysUtils.CopyFile(mCameraImageFilename, System.IO.Path.Combine(lCameraDir, FileSysUtils.MakeFilenameUnique(lCameraDir, FileSysUtils.GetFileName(mCameraImageFilename, true))));
                    }
                    // The same temp file serves both requests; only its use differs.
                    if ((Request)aRequestCode == Request.CameraAttach)
                    {
                        // The edit view stored by AttachCameraImage receives the photo; if none
                        // was stored, nothing is attached.
                        mPendingFeatureEditView?.AddAttachedImage(mCameraImageFilename);
                        Map.UsageTracker.ReportFeatureAttachImage(UsageTracker.ImageSource.Camera);
                    }
                    else
                    {
                        MainView.AddQuickPicturePoint(mCameraImageFilename);
                        Map.UsageTracker.ReportQuickPicturePoint();
                    }
                    break;
            }
        }

        #endregion
        #region Storage and Permissions

        // The phone's shared storage (what Android shows as internal storage).
        public string GetInternalStoragePath()
        {
            return GetExternalRootDir();
        }

        // No removable card is inserted.
        public string GetExternalStoragePath()
        {
            return "";
        }

        public string GetExternalRootDir()
        {
            // Both storage roots sit under the runtime data directory, in the subfolders external
            // and internal.
            return System.IO.Path.Combine(Android.Runtime.Host.DataDir, "external");
        }

        public string GetInternalAppSpecificDir()
        {
            string lDir = System.IO.Path.Combine(Android.Runtime.Host.DataDir, "internal", "files");
            // Created on each call, so callers always get an existing folder.
            System.IO.Directory.CreateDirectory(lDir);
            return lDir;
        }

        public string GetExternalAppSpecificDir()
        {
            // The first entry of GetExternalFilesDirs is the primary storage's app folder.
            return GetExternalFilesDirs(null)[0].AbsolutePath;
        }

        public bool IsScopedStorage()
        {
            return Build.VERSION.SdkInt >= BuildVersionCodes.Q;
        }

        public bool IsRuntimePermissions()
        {
            return Build.VERSION.SdkInt >= BuildVersionCodes.M;
        }

        public bool IsLocationPermissionGranted()
        {
            return CheckSelfPermission("android.permission.ACCESS_FINE_LOCATION") == Android.Content.PM.Permission.Granted;
        }

        public bool IsExternalStorageReadWritePermissionGranted()
        {
            // Both read and write must be granted; if either is missing the result is false.
            return CheckSelfPermission("android.permission.READ_EXTERNAL_STORAGE") == Android.Content.PM.Permission.Granted
                   && CheckSelfPermission("android.permission.WRITE_EXTERNAL_STORAGE") == Android.Content.PM.Permission.Granted;
        }

        public bool IsRecordAudioPermissionGranted()
        {
            return CheckSelfPermission("android.permission.RECORD_AUDIO") == Android.Content.PM.Permission.Granted;
        }

        // Android asks the user; the audio view checks the answer when record is tapped again.
        public void RequestRecordAudioPermission()
        {
            RequestPermissions(new string[] { "android.permission.RECORD_AUDIO" }, (int)Request.RecordAudio);
        }

        #endregion

        private View mToolbar;
        private TextView mTitle;
        private LocationManager mLocationManager;
        private SensorManager mSensorManager;
        /// <summary>
        /// Mirrors whether this activity is registered with the location manager; only
        /// EnableLocationUpdates changes it.
        /// </summary>
        private bool mLocationUpdatesEnabled;
        private bool mGpsHasElevation;
        /// <summary>
        /// The last orientation heading in degrees, 0 until the first event.
        /// </summary>
        private double mHeadingDeg;
        private bool mGpsTrackRecording;
        /// <summary>
        /// The last fix taken as a track vertex; null means the next accepted fix is taken.
        /// </summary>
        private GpsLocation mLastTrackLocation;
        /// <summary>
        /// The current advanced device, possibly still connecting; null when there is none.
        /// </summary>
        private AdvancedGpsDevice mAdvancedGpsDevice;
        private AdvancedGpsInfoView mAdvancedGpsInfoView;
        /// <summary>
        /// Target of the next CameraAttach result.
        /// </summary>
        private FeatureEditView mPendingFeatureEditView;
        /// <summary>
        /// Temp file the camera writes to, set anew by each StartCamera.
        /// </summary>
        private string mCameraImageFilename;
        private bool mSaveCameraImageToGallery;
        /// <summary>
        /// The file that OnActivityResult copies out after the document picker answers.
        /// </summary>
        private string mUploadFilename;
    }
}

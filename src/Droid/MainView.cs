/*
 * Shows the map on an Android View and passes most map operations to the shared Map.Instance
 * object, adding the screen-side follow-up such as redraw requests, toolbar button refreshes and
 * overlay updates. Drawing is split from redraw requests. Callers set flags with RedrawNeeded. A
 * 100 ms System.Timers timer checks those flags under a lock, and RenderMap draws into an
 * off-screen GraphicsContextAndroid, keeps the result as mMapImage and invalidates the view so
 * OnDraw can blit it. During a pan or pinch only the cached bitmap is translated and scaled on the
 * canvas; the core map gets the final offsets when the gesture ends. File load, export and
 * picture-point creation run on worker threads, set flags that pause timer renders, and send their
 * results back through RunOnUiThread.
 */
using System;
using System.Threading.Tasks;
using System.Timers;

using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

using WelvaZo.Core;
using static WelvaZo.Core.CoordinateTransforms;
using Color = WelvaZo.Core.Color;
using Timer = System.Timers.Timer;
using Bitmap = Android.Graphics.Bitmap;

namespace WelvaZo.Droid
{
    /// <summary>
    /// Acts as the map drawing surface and as the single object other UI code calls for map,
    /// editing, measuring, GPS and file operations. Its private flags are read from the UI thread,
    /// the render timer thread and worker tasks. Only the RenderRequest fields and mMapImage are
    /// guarded by locks.
    /// </summary>
    public class MainView : View
    {
        /// <summary>
        /// Both constructors go through Initialize, so the Map instance, gesture detectors and
        /// render timer exist whether the view is built in code or inflated from layout XML with
        /// attributes.
        /// </summary>
        public MainView(Context aContext) : base(aContext)
        {
            Initialize(aContext);
        }

        public MainView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs)
        {
            Initialize(aContext);
        }

        /// <summary>
        /// Only stores references; nothing is shown or positioned here. These fields stay null
        /// until this runs. UpdateLocationDisplay, OnDraw and a full-render RedrawNeeded (through
        /// the spinner) all use them, so this call has to come after construction and before the
        /// first redraw or location update.
        /// </summary>
        public void AddSubviews(InfoViewOverlay aCoordinateInfoViewOverlay,
                                CrosshairViewOverlay aCrosshairViewOverlay,
                                GpsLocationViewOverlay aGpsLocationViewOverlay,
                                CompassViewOverlay aCompassViewOverlay,
                                ShortcutBarOverlay aShortcutBarOverlay,
                                ScaleViewOverlay aScaleViewOverlay,
                                ProgressBar aRenderActivitySpinner)
        {
            mCoordinateInfoViewOverlay = aCoordinateInfoViewOverlay;
            mCrosshairViewOverlay = aCrosshairViewOverlay;
            mGpsLocationViewOverlay = aGpsLocationViewOverlay;
            mCompassViewOverlay = aCompassViewOverlay;
            mShortcutBarOverlay = aShortcutBarOverlay;
            mScaleViewOverlay = aScaleViewOverlay;
            mRenderActivitySpinner = aRenderActivitySpinner;
        }

        public void EnableLicenseCheck()
        {
            Map.Instance.EnableLicenseCheck();
        }

        #region Location Display

        public LocationDisplayMode GetLocationDisplayMode()
        {
            return mLocationDisplayMode;
        }

        /// <summary>
        /// The in-view test runs before the mode comparison, so it describes where the current fix
        /// sits in the current viewport. A request for the mode that is already set does nothing at
        /// all, so asking again for GpsCentered does not recenter. Switching to GpsCentered with no
        /// valid global fix changes only the mode; the location manager, overlay and button updates
        /// below still run.
        /// </summary>
        public void SetLocationDisplayMode(MainView.LocationDisplayMode aMode)
        {
            bool zoomToLocationNeeded = false;
            if ((aMode == MainView.LocationDisplayMode.GpsCentered) &&
                !Map.Instance.IsGpsLocationInViewBounds())
            {
                zoomToLocationNeeded = true;
            }

            if (aMode != mLocationDisplayMode)
            {
                mLocationDisplayMode = aMode;
                if (mLocationDisplayMode == MainView.LocationDisplayMode.GpsCentered)
                {
                    // The core fills this with the fix in global map coordinates. The centering
                    // below is skipped when it returns false.
                    Point2Dd lgmGpsLoc = new Point2Dd();
                    if (Map.Instance.GetCurrentGpsLocationGlobal(ref lgmGpsLoc))
                    {
                        if (zoomToLocationNeeded)
                        {
                            // The fix is off screen, so instead of panning the core zooms to the
                            // overlays' bounds with the fix at the center, and a full render is
                            // queued for the new extent.
                            Map.Instance.ZoomToOverlaysBoundsCentered(lgmGpsLoc);
                            RedrawNeeded(true, false, true);
                        }
                        else
                        {
                            // pan center to GPS location
                            Point2Dd gmCurMapPos = new Point2Dd(lgmGpsLoc.X, lgmGpsLoc.Y);
                            // MapToViewport converts the global position to viewport pixels in
                            // place. Math.Abs keeps the half-height positive however the rectangle
                            // stores its Y range. Example: a fix at (800,300) in a 1000x600
                            // viewport gives a center of (500,300) and a pan request of (300,0).
                            Map.CoordinateMapper.MapToViewport(ref gmCurMapPos);
                            Rectangle2Dd gmViewRect = Map.CoordinateMapper.GetViewportBounds();
                            double centerX = gmViewRect.Width() / 2.0;
                            double centerY = Math.Abs(gmViewRect.Height()) / 2.0;

                            double panToX = gmCurMapPos.X - centerX;
                            double panToY = gmCurMapPos.Y - centerY;

                            // Reuses the gesture pan path as a single step. BeginPan resets pan
                            // state and ends any zoom. ChangePan subtracts the delta, so mPanPos
                            // becomes (-300,0) in the example, which moves the content 300 px left
                            // and puts the fix at the center. EndPan commits the move to the core
                            // and queues a full render.
                            BeginPan();
                            ChangePan(panToX, panToY);
                            EndPan();
                        }
                    }
                }

                // These run after the new mode is stored because location manager enablement,
                // overlay visibility and the toolbar buttons are all derived from
                // mLocationDisplayMode.
                MainActivity.Instance.UpdateLocationManagerEnable();
                UpdateLocationDisplay();
                MainActivity.Instance.UpdateButtons();
            }
        }

        public void ShowLocationDisplayHeading(bool aShow)
        {
            mGpsLocationViewOverlay.ShowHeading(aShow);
        }

        /// <summary>
        /// Acts only on a real change. After the move, UpdateLocationDisplay recomputes the scale
        /// offset from the new overlay positions, and a redraw without full render refreshes the
        /// view.
        /// </summary>
        public void SetCoordinateInfoViewLocation(Configuration.ViewLocation aLocation)
        {
            if (aLocation != mCoordinateInfoViewOverlay.GetLocation())
            {
                // if they switched locations reset the scale view vertical offset
                mScaleViewOverlay.SetVertOffset(0);
                mCoordinateInfoViewOverlay.SetLocation(aLocation);
                UpdateLocationDisplay();
                RedrawNeeded(false, false, true);
            }
        }

        /// <summary>
        /// Same pattern as the info view: unchanged locations are ignored, and a move triggers
        /// offset recalculation and a redraw without full render.
        /// </summary>
        public void SetScaleViewLocation(Configuration.ViewLocation aLocation)
        {
            if (aLocation != mScaleViewOverlay.GetLocation())
            {
                // if they switched locations reset the scale view vertical offset
                mScaleViewOverlay.SetVertOffset(0);
                mScaleViewOverlay.SetLocation(aLocation);
                UpdateLocationDisplay();
                RedrawNeeded(false, false, true);
            }
        }

        /// <summary>
        /// Compass moves also clear the scale overlay's offset, because UpdateLocationDisplay
        /// recomputes overlap between the scale and info views after any overlay is repositioned.
        /// </summary>
        public void SetCompassViewLocation(Configuration.ViewLocation aLocation)
        {
            if (aLocation != mCompassViewOverlay.GetLocation())
            {
                // if they switched locations reset the scale view vertical offset
                mScaleViewOverlay.SetVertOffset(0);
                mCompassViewOverlay.SetLocation(aLocation);
                UpdateLocationDisplay();
                RedrawNeeded(false, false, true);
            }
        }

        #endregion
        #region Pan/Zoom Support

        /// <summary>
        /// Zooms around the viewport center, for callers that have no pinch focus. Normalize makes
        /// width and height positive first; for example, a 1080x1920 viewport gives a center of
        /// (540,960).
        /// </summary>
        public void BeginZoom()
        {
            Rectangle2Dd rect = Map.CoordinateMapper.GetViewportBounds();
            rect.Normalize();

            double centerX = rect.Width() / 2.0;
            double centerY = rect.Height() / 2.0;
            Point2Dd center = new Point2Dd(centerX, centerY);
            BeginZoom(center);
        }

        /// <summary>
        /// Starting a zoom commits any pan first, so only one canvas transform is active at a time.
        /// InitializePanZoomState then resets offset and scale to identity. After that the focus
        /// and the core's scale at the start are captured, and EndZoom compares against that
        /// starting scale.
        /// </summary>
        public void BeginZoom(Point2Dd aZoomCenter)
        {
            if (mPanInProgress)
                EndPan();

            InitializePanZoomState();

            mZoomCenter = new Point2Dd(aZoomCenter);
            mBeginZoomScale = Map.Instance.GetZoomScale();
            mZoomInProgress = true;
            Map.Instance.BeginZoom();
        }

        /// <summary>
        /// aScale is a step factor; values below 1 zoom out. The limits are tested against the
        /// core's current scale before the step, so a step is dropped only once the core is already
        /// past a limit. mZoomScale builds up the gesture's total: steps of 1.1 and 1.1 give 1.21,
        /// and the core receives that total, not the step.
        /// </summary>
        public void ChangeZoom(double aScale)
        {
            double curZoomScale = Map.Instance.GetZoomScale();
            double minZoomScale = 0.001;
            double maxZoomScale = 1000000.0;

            if (aScale < 1.0)
            {
                if (curZoomScale < minZoomScale)
                    return;
            }
            else if (curZoomScale > maxZoomScale)
                return;

            mZoomScale *= aScale;
            // The pan below keeps the zoom center fixed when DrawMap translates and then scales
            // the bitmap. With center (500,800) and a total scale of 1.21 the pan is (-105,-168),
            // and 500*1.21-105 = 500, so the focus point stays where it was.
            Map.Instance.ChangeZoom(mZoomScale);

            // re-calc x and y pan
            mPanPos = new Point2Dd((1.0 - mZoomScale) * mZoomCenter.X,
                                    (1.0 - mZoomScale) * mZoomCenter.Y);
            // Only a refresh is requested: RenderMap draws nothing while mZoomInProgress is set,
            // so the next OnDraw shows the old bitmap with the new transform.
            RedrawNeeded(false, false, true);
        }

        /// <summary>
        /// mZoomInProgress is cleared before the core is told, so the next timer tick renders a
        /// real bitmap. The ratio uses the core's final scale, not mZoomScale, so a clamped zoom
        /// shifts the view by the clamped amount.
        /// </summary>
        public void EndZoom()
        {
            mZoomInProgress = false;
            Map.Instance.EndZoom();

            // let native layer confirm that zoom forced min or max
            double ratio = 1.0 - Map.Instance.GetZoomScale() / mBeginZoomScale;

            Rectangle2Dd rect = Map.CoordinateMapper.GetViewportBounds();
            rect.Normalize();

            // The shift keeps the pinch focus in place after the zoom. With a start scale of 1.0
            // and a final scale of 2.0 the ratio is -1, and a focus at x=700 in a 1000-wide
            // viewport gives deltaX = -200. A focus at the center, or an unchanged scale (ratio
            // 0), gives no shift.
            double deltaX = ratio * (mZoomCenter.X - rect.Width() / 2.0);
            double deltaY = ratio * (mZoomCenter.Y - rect.Height() / 2.0);

            // pan to the offset
            double panX = mZoomScale*Map.Instance.GetPanX() + deltaX;
            double panY = mZoomScale*Map.Instance.GetPanY() + deltaY;

            // The pan is written straight to the core, and a full render then replaces the scaled
            // preview bitmap.
            Map.Instance.SetPanX(panX);
            Map.Instance.SetPanY(panY);

            RedrawNeeded(true, false, true);
        }

        /// <summary>
        /// Tap Y arrives in screen coordinates. Subtracting the status bar and toolbar heights puts
        /// it in this view's coordinates; for example, heights of 24 and 56 turn y=500 into y=420.
        /// </summary>
        public void OnSingleTap(Point2Di aScreenPos)
        {
            int topPadding = MainActivity.Instance.GetStatusBarHeight();
            int topToolbar = MainActivity.Instance.GetTopToolbarHeight();
            int topTotal = topPadding + topToolbar;
            aScreenPos.Y -= topTotal;

            bool initHadSelectedFeature = FeatureEditController_IsFeatureSelected();
            bool needsRedraw;

            // While measuring, the tap position is ignored and the viewport center, where the
            // crosshair overlay sits, is passed to the core instead.
            if (MeasureController_IsActive())
            {
                // screen pos is always center screen for measuring
                Rectangle2Dd bounds = Map.CoordinateMapper.GetViewportBounds();
                Point2Dd pos = new Point2Dd(bounds.Width()/2.0,
                                            Math.Abs(bounds.Height())/2.0);
                Map.Instance.OnSingleTap(new Point2Di(pos));
            }
            else
            {
                Map.Instance.OnSingleTap(aScreenPos);
            }

            // A full render is queued when a feature was selected before the tap or is selected
            // after it, so both selecting and deselecting repaint the highlight. Other taps only
            // refresh the view.
            needsRedraw = (FeatureEditController_IsFeatureSelected() || initHadSelectedFeature);

            RedrawNeeded(needsRedraw, false, true);

            // Buttons are refreshed only in edit or measure mode, where a tap can change vertex
            // counts or the selection. The info panel is rebuilt only when measuring, so the
            // segment and total lengths update.
            if (FeatureEditController_IsActive() || MeasureController_IsActive())
            {
                MainActivity.Instance.UpdateButtons();
            }

            if (MeasureController_IsActive())
            {
                UpdateLocationDisplay();
            }
        }

        /// <summary>
        /// Uses the same status bar and toolbar offset as OnSingleTap. No redraw is queued here;
        /// the core handles the double tap, and only the edit toolbar buttons are refreshed.
        /// </summary>
        public void OnDoubleTap(Point2Di aScreenPos)
        {
            int topPadding = MainActivity.Instance.GetStatusBarHeight();
            int topToolbar = MainActivity.Instance.GetTopToolbarHeight();
            int topTotal = topPadding + topToolbar;
            aScreenPos.Y -= topTotal;

            Map.Instance.OnDoubleTap(aScreenPos);

            if (FeatureEditController_IsActive())
            {
                MainActivity.Instance.UpdateButtons();
            }
        }

        /// <summary>
        /// Any running zoom is committed with EndZoom first. EndZoom reads mZoomScale and
        /// mZoomCenter, so calling InitializePanZoomState before it would lose the zoom.
        /// </summary>
        public void BeginPan()
        {
            if (mZoomInProgress)
                EndZoom();

            InitializePanZoomState();

            mPanInProgress = true;
            Map.Instance.BeginPan();
        }

        /// <summary>
        /// Deltas are subtracted and added up in mPanPos, which DrawMap uses as the canvas
        /// translation; the core receives the running total. Example: deltas (10,0) then (5,2)
        /// leave mPanPos at (-15,-2). UpdateLocationDisplay runs on each step so the GPS marker and
        /// crosshair coordinates follow the moving bitmap.
        /// </summary>
        public void ChangePan(double aDeltaX, double aDeltaY)
        {
            mPanPos = new Point2Dd(mPanPos.X - aDeltaX, mPanPos.Y - aDeltaY);
            Map.Instance.ChangePan(mPanPos.X, mPanPos.Y);
            UpdateLocationDisplay();
            RedrawNeeded(false, false, true);
        }

        /// <summary>
        /// The core is told the pan ended and a full render is queued. DrawMap resets mPanPos to
        /// zero on its next draw because mPanInProgress is now false.
        /// </summary>
        public void EndPan()
        {
            mPanInProgress = false;
            Map.Instance.EndPan();

            RedrawNeeded(true, false, true);
        }

        /// <summary>
        /// Does nothing until map data is loaded; otherwise it starts the activity's quick picture
        /// point flow.
        /// </summary>
        public void OnLongPress()
        {
            if (!IsDataLoaded())
                return;

            // Create quick picture point
            MainActivity.Instance.StartQuickPicturePoint();
        }

        #endregion
        #region Feature Edit Controller

        public bool FeatureEditController_IsActive()
        {
            return Map.Instance.FeatureEditController_IsActive();
        }

        /// <summary>
        /// Entering edit mode clears any search selection first. When that happens clearSearch
        /// forces a full render so the search highlight disappears; otherwise only a refresh is
        /// queued. Location manager, info panel and buttons are updated because they depend on the
        /// active controller.
        /// </summary>
        public void FeatureEditController_SetActive()
        {
            bool clearSearch = false;
            if (SearchController_IsActive())
            {
                SearchController_UnselectFeatures();
                clearSearch = true;
            }

            Map.Instance.FeatureEditController_SetActive();

            MainActivity.Instance.UpdateLocationManagerEnable();
            UpdateLocationDisplay();
            MainActivity.Instance.UpdateButtons();

            RedrawNeeded(clearSearch, false, true);
        }

        public bool FeatureEditController_IsSelectEnabled()
        {
            return Map.Instance.FeatureEditController_IsSelectEnabled();
        }

        /// <summary>
        /// Each tool switch first clears the selection, which queues a full render only when
        /// something was selected. A feature selected under one tool is therefore not carried into
        /// another.
        /// </summary>
        public void FeatureEditController_SetSelectEnabled()
        {
            FeatureEditController_ClearSelectedFeature();
            Map.Instance.FeatureEditController_SetSelectEnabled();

        }

        public bool FeatureEditController_IsCreatePointEnabled()
        {
            return Map.Instance.FeatureEditController_IsCreatePointEnabled();
        }

        /// <summary>
        /// Same ordering as the select tool: the selection is cleared before the core switches
        /// tools.
        /// </summary>
        public void FeatureEditController_SetCreatePointEnabled()
        {
            FeatureEditController_ClearSelectedFeature();
            Map.Instance.FeatureEditController_SetCreatePointEnabled();

        }

        public bool FeatureEditController_IsCreateLineEnabled()
        {
            return Map.Instance.FeatureEditController_IsCreateLineEnabled();
        }

        public void FeatureEditController_SetCreateLineEnabled()
        {
            FeatureEditController_ClearSelectedFeature();
            Map.Instance.FeatureEditController_SetCreateLineEnabled();

        }

        public bool FeatureEditController_IsCreateAreaEnabled()
        {
            return Map.Instance.FeatureEditController_IsCreateAreaEnabled();
        }

        public void FeatureEditController_SetCreateAreaEnabled()
        {
            FeatureEditController_ClearSelectedFeature();
            Map.Instance.FeatureEditController_SetCreateAreaEnabled();
        }

        /// <summary>
        /// Turning the active tool off also clears the selection, with the same conditional full
        /// render.
        /// </summary>
        public void FeatureEditController_DisableActiveTool()
        {
            FeatureEditController_ClearSelectedFeature();
            Map.Instance.FeatureEditController_DisableActiveTool();
        }

        public bool FeatureEditController_IsManualTapCreateModeEnabled()
        {
            return Map.Instance.FeatureEditController_IsManualTapCreateModeEnabled();
        }

        /// <summary>
        /// The create-mode setters below pass straight to the core and queue no redraw or button
        /// update; callers refresh what they need.
        /// </summary>
        public void FeatureEditController_SetManualTapCreateModeEnabled()
        {
            Map.Instance.FeatureEditController_SetManualTapCreateModeEnabled();
        }

        public bool FeatureEditController_IsGpsTapCreateModeEnabled()
        {
            return Map.Instance.FeatureEditController_IsGpsTapCreateModeEnabled();
        }

        public void FeatureEditController_SetGpsTapCreateModeEnabled()
        {
            Map.Instance.FeatureEditController_SetGpsTapCreateModeEnabled();
        }

        public bool FeatureEditController_IsGpsAutoDistanceCreateModeEnabled()
        {
            return Map.Instance.FeatureEditController_IsGpsAutoDistanceCreateModeEnabled();
        }

        public void FeatureEditController_SetGpsAutoDistanceCreateModeEnabled(bool aIsSimultaneousPointCreate)
        {
            Map.Instance.FeatureEditController_SetGpsAutoDistanceCreateModeEnabled(aIsSimultaneousPointCreate);
        }

        public bool FeatureEditController_IsGpsAutoTimeCreateModeEnabled()
        {
            return Map.Instance.FeatureEditController_IsGpsAutoTimeCreateModeEnabled();
        }

        public void FeatureEditController_SetGpsAutoTimeCreateModeEnabled(bool aIsSimultaneousPointCreate)
        {
            Map.Instance.FeatureEditController_SetGpsAutoTimeCreateModeEnabled(aIsSimultaneousPointCreate);
        }

        public bool FeatureEditController_IsStrikeAndDipCreateModeEnabled()
        {
            return Map.Instance.FeatureEditController_IsStrikeAndDipCreateModeEnabled();
        }

        public void FeatureEditController_SetStrikeAndDipCreateModeEnabled()
        {
            Map.Instance.FeatureEditController_SetStrikeAndDipCreateModeEnabled();
        }

        public bool FeatureEditController_IsFeatureSelected()
        {
            return Map.Instance.FeatureEditController_IsFeatureSelected();
        }

        public bool FeatureEditController_IsPointFeatureSelected()
        {
            return Map.Instance.FeatureEditController_IsPointFeatureSelected();
        }

        /// <summary>
        /// Returns null without asking the core for a feature when nothing is selected. Callers use
        /// type tests such as "is FeatureArea", which are false for null.
        /// </summary>
        public Feature FeatureEditController_GetSelectedFeature()
        {
            if (Map.Instance.FeatureEditController_IsFeatureSelected())
            {
                return Map.Instance.FeatureEditController_GetSelectedFeature();
            }

            return null;
        }

        /// <summary>
        /// Does nothing when nothing is selected. Otherwise it clears the selection and queues a
        /// full render so the highlight is removed.
        /// </summary>
        public void FeatureEditController_ClearSelectedFeature()
        {
            if(Map.Instance.FeatureEditController_IsFeatureSelected())
            {
                Map.Instance.FeatureEditController_ClearSelectedFeature();
                RedrawNeeded(true, false, true);
            }
        }

        public bool FeatureEditController_IsFeatureCreatePending()
        {
            return Map.Instance.FeatureEditController_IsFeatureCreatePending();
        }

        public int FeatureEditController_GetNumberPendingFeatureVertices()
        {
            return Map.Instance.FeatureEditController_GetNumberPendingFeatureVertices();
        }

        /// <summary>
        /// Re-arms the out-of-mesh warning, so each auto-create session can show it once.
        /// </summary>
        public void FeatureEditController_BeginGpsAutoCreate()
        {
            Map.Instance.FeatureEditController_BeginGpsAutoCreate();
            mShowGpsAutoCreateBoundsError = true;
        }

        /// <summary>
        /// Handles each GPS fix during auto-create. When the core accepts the fix, a sound plays
        /// and buttons update through RunOnUiThread, so the caller need not be on the UI thread.
        /// The view then either recenters on the fix with a full render, or queues a render with
        /// aRefreshView false.
        /// </summary>
        public void FeatureEditController_AddGpsAutoLocation(GpsLocation aLocationGPS)
        {
            if (Map.Instance.FeatureEditController_AddGpsAutoLocation(aLocationGPS))
            {
                AudioUtils.PlaySound(Map.Configuration.GpsAutoSoundFilename);
                MainActivity.Instance.RunOnUiThread(() =>
                {
                    MainActivity.Instance.UpdateButtons();
                });

                if (IsCenterOnGpsLocationNeeded())
                {
                    CenterOnGpsLocation();
                }
                else
                {
                    RedrawNeeded(false, false, false);
                }
            }
            else
            {
                // A rejected fix shows a message only when all three conditions hold: the
                // projection is mesh based, the fix lies outside its coordinate range, and the
                // warning has not been shown in this session. Every other rejection returns
                // quietly.
                if (!(GlobalProjection.IsMeshBasedProjection() &&
                    !GlobalProjection.CheckCoordinateRange(aLocationGPS.mLatitude, aLocationGPS.mLongitude) &&
                    mShowGpsAutoCreateBoundsError))
                    return;

                // The flag is cleared before the dialog is posted, so fixes that arrive while it
                // is queued do not add more dialogs.
                mShowGpsAutoCreateBoundsError = false;
                MainActivity.Instance.RunOnUiThread(() =>
                {
                    MessageDialog dlg = new MessageDialog(Localization.GetString("location_not_recorded"),
                                                          Localization.GetString("location_must_be_in_mesh_bounds"),
                                                          MessageDialog.Type.OK,
                                                          false);

                    dlg.Show();
                });
            }
        }

        public void FeatureEditController_CompleteGpsAutoCreate()
        {
            Map.Instance.FeatureEditController_CompleteGpsAutoCreate();
        }

        public void FeatureEditController_CompleteFeature()
        {
            Map.Instance.FeatureEditController_CompleteFeature();
        }

        public void FeatureEditController_UndoVertex()
        {
            Map.Instance.FeatureEditController_UndoVertex();
            RedrawNeeded(false, false, true);
        }

        /// <summary>
        /// Volume needs vertical (terrain) layers and a selected area. Each missing condition shows
        /// a dialog and stops. The base height prompt starts at 0 and accepts -10000 to 10000, and
        /// VolumeBaseHeightComplete continues the flow.
        /// </summary>
        public void FeatureEditController_CalculateVolume()
        {
            if (Map.Instance.GetVerticalLayers().Count ==  0)
            {
                MessageDialog dlg = new MessageDialog("", Localization.GetString("no_terrain_data_volume"), MessageDialog.Type.OK, false);
                dlg.Show();
                return;
            }

            bool featureSelected = false;
            if (FeatureEditController_GetSelectedFeature() is FeatureArea)
            {
                featureSelected = true;
            }

            if (!featureSelected)
            {
                MessageDialog dlg = new MessageDialog("", Localization.GetString("select_volume_calc_area"), MessageDialog.Type.OK, false);
                dlg.Show();
            }
            else
            {
                double minValue = -10000;
                double maxValue = 10000;
                double value = 0;
                NumericInputDialog dlg = new NumericInputDialog(Localization.GetString("enter_volume_calc_base_height"), value, minValue, maxValue, VolumeBaseHeightComplete);
                dlg.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
            }
        }

        /// <summary>
        /// The selected feature is read again when the dialog closes and cast to FeatureArea, the
        /// type checked before the dialog opened. The calculation runs asynchronously and reports
        /// to OnCutAndFillComplete. A cancelled dialog does nothing.
        /// </summary>
        private void VolumeBaseHeightComplete(NumericInputDialog.ReturnCode aCode, double aValue)
        {
            if (aCode == NumericInputDialog.ReturnCode.OK)
            {
                RasterOverlayList verticalLayers = Map.Instance.GetVerticalLayers();
                FeatureArea area = (FeatureArea)FeatureEditController_GetSelectedFeature();
                float baseHeight = (float)aValue;
                TerrainUtils.CalculateCutAndFillVolumeAsync(verticalLayers, area, baseHeight, OnCutAndFillComplete);
            }
        }

        /// <summary>
        /// A cancelled calculation leaves mCutAndFillResult unchanged and shows nothing. Otherwise
        /// the result is kept in the field, because the save callback runs only after a second
        /// dialog and reads it from there. The display is posted to the UI thread.
        /// </summary>
        private void OnCutAndFillComplete(TerrainUtils.CutAndFillResult aResult)
        {
            if (aResult.mIsCanceled)
            {
                return;
            }

            mCutAndFillResult = aResult;
            MainActivity.Instance.RunOnUiThread(() =>
            {
                ShowCutAndFillResult();
            });
        }

        /// <summary>
        /// The guard covers a call with no stored result. Volumes and area are shown as int, so
        /// fractions are dropped. The same Yes/No dialog is used for a valid or a failed result,
        /// and SaveVolumeCalcResultComplete handles the answer.
        /// </summary>
        private void ShowCutAndFillResult()
        {
            if (mCutAndFillResult == null)
            {
                exc.Assert(false);
                return;
            }

            string msg = "";
            if (mCutAndFillResult.mIsValid)
            {
                msg = string.Format(Localization.GetString("fmt_volume_calc_result"),
                                    (int)mCutAndFillResult.mCutVolume,
                                    (int)mCutAndFillResult.mFillVolume,
                                    (int)mCutAndFillResult.mNetVolume,
                                    (int)mCutAndFillResult.mEnclosedArea);

                if (mCutAndFillResult.mHasUndefinedElev)
                {
                    msg += Localization.GetString("terrain_had_undefined_elev");
                }

                msg += "\n\n" + Localization.GetString("save_to_map_folder");
            }
            else
            {
                msg = Localization.GetString("volume_calc_failed");
            }

            MessageDialog dlg = new MessageDialog(Localization.GetString("volume_calc_result"),
                    msg, MessageDialog.Type.YesNo, false, 0, SaveVolumeCalcResultComplete);
            dlg.Show();
        }

        /// <summary>
        /// On Yes, writes a plain-text report to the map directory under the name from
        /// GetVolumeCalcFileName. The labels state meters, and each value is truncated to int. If
        /// the file does not open, nothing is written and no message appears. The stored result is
        /// cleared on either answer, so a later dialog cannot reuse it.
        /// </summary>
        private void SaveVolumeCalcResultComplete(MessageDialog.ReturnCode aCode, int aInstance)
        {
            if (aCode == MessageDialog.ReturnCode.Yes)
            {
                Core.TextFile file = new Core.TextFile();
                string name = FileSysUtils.GetVolumeCalcFileName(FileSysUtils.GetMapDirectory());

                if (file.OpenWrite(name, false))
                {
                    // you'd think there would be an easier way...
                    string temp = "";
                    temp = string.Format("Cut Volume: {0} cubic meters", (int)mCutAndFillResult.mCutVolume);
                    file.WriteLine(temp);
                    temp = string.Format("Cut Area: {0} square meters", (int)mCutAndFillResult.mCutArea);
                    file.WriteLine(temp);
                    temp = string.Format("Fill Volume: {0} cubic meters", (int)mCutAndFillResult.mFillVolume);
                    file.WriteLine(temp);
                    temp = string.Format("Fill Area: {0} square meters", (int)mCutAndFillResult.mFillArea);
                    file.WriteLine(temp);
                    temp = string.Format("Net Volume: {0} cubic meters", (int)mCutAndFillResult.mNetVolume);
                    file.WriteLine(temp);
                    temp = string.Format("Total Volume: {0} cubic meters", (int)mCutAndFillResult.mTotalVolume);
                    file.WriteLine(temp);
                    temp = string.Format("Enclosed Area: {0} square meters", (int)mCutAndFillResult.mEnclosedArea);
                    file.WriteLine(temp);
                    if (mCutAndFillResult.mHasUndefinedElev)
                    {
                        temp = Localization.GetString("terrain_had_undefined_elev");
                        file.WriteLine(temp);
                    }
                    file.Close();
                }
            }

            mCutAndFillResult = null;
        }

        /// <summary>
        /// Follows the volume flow: terrain layers and a selected point are required. A full-screen
        /// options view, sized to the display minus the status bar, then collects the viewshed
        /// parameters.
        /// </summary>
        public void FeatureEditController_CalculateViewshed()
        {
            if (Map.Instance.GetVerticalLayers().Count == 0)
            {
                MessageDialog dlg = new MessageDialog("", Localization.GetString("no_terrain_data_viewshed"), MessageDialog.Type.OK, false);
                dlg.Show();
                return;
            }

            bool featureSelected = false;
            if (FeatureEditController_GetSelectedFeature() is FeaturePoint)
            {
                featureSelected = true;
            }

            if (!featureSelected)
            {
                MessageDialog dlg = new MessageDialog("", Localization.GetString("select_viewshed_point"), MessageDialog.Type.OK, false);
                dlg.Show();
            }
            else
            {
                ViewshedOptionsView dlg = new ViewshedOptionsView(ViewshedConfigureComplete);
                dlg.Width = Resources.DisplayMetrics.WidthPixels;
                dlg.Height = Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
                dlg.ShowAtLocation(dlg.ContentView, GravityFlags.Center, 0, 0);
            }
        }

        /// <summary>
        /// After the options close, the center is taken from the selected point's global position
        /// and written into aParams before the asynchronous calculation starts. Cancelling starts
        /// nothing.
        /// </summary>
        private void ViewshedConfigureComplete(ViewshedOverlay.Parameters aParams, bool aIsCanceled)
        {
            if (!aIsCanceled)
            {
                RasterOverlayList verticalLayers = Map.Instance.GetVerticalLayers();
                FeaturePoint point = (FeaturePoint)FeatureEditController_GetSelectedFeature();
                aParams.mCenterPoint = point.GetPositionGlobal();
                TerrainUtils.CalculateViewshedAsync(verticalLayers, aParams, OnViewshedComplete);
            }
        }

        /// <summary>
        /// Success queues a full render so the new viewshed appears. RedrawNeeded only takes a lock
        /// and posts UI work, so it can be called from the completion thread. Failure shows a
        /// dialog on the UI thread; cancellation shows nothing.
        /// </summary>
        private void OnViewshedComplete(bool aIsSuccess, bool aIsCanceled)
        {
            if (aIsSuccess)
            {
                RedrawNeeded(true, false, true);
            }
            else if (!aIsCanceled)
            {
                MainActivity.Instance.RunOnUiThread(() =>
                {
                    MessageDialog dlg = new MessageDialog("", Localization.GetString("failed_to_create_viewshed"), MessageDialog.Type.OK, false);
                    dlg.Show();
                });
            }
        }

        #endregion
        #region Measure Controller

        public bool MeasureController_IsActive()
        {
            return Map.Instance.MeasureController_IsActive();
        }

        /// <summary>
        /// Same sequence as entering edit mode: a search selection is cleared and forces a full
        /// render, then location manager, info panel and buttons follow the new controller.
        /// </summary>
        public void MeasureController_SetActive()
        {
            bool clearSearch = false;
            if (SearchController_IsActive())
            {
                SearchController_UnselectFeatures();
                clearSearch = true;
            }

            Map.Instance.MeasureController_SetActive();

            MainActivity.Instance.UpdateLocationManagerEnable();
            UpdateLocationDisplay();
            MainActivity.Instance.UpdateButtons();

            RedrawNeeded(clearSearch, false, true);
        }

        public double MeasureController_GetSegmentLength()
        {
            return Map.Instance.MeasureController_GetSegmentLength();
        }

        public double MeasureController_GetTotalLength()
        {
            return Map.Instance.MeasureController_GetTotalLength();
        }

        public int MeasureController_GetNumberVertices()
        {
            return Map.Instance.MeasureController_GetNumberVertices();
        }

        public void MeasureController_CompleteMeasurement()
        {
            Map.Instance.MeasureController_CompleteMeasurement();
        }

        /// <summary>
        /// The info panel is rebuilt after undo because it shows segment and total lengths.
        /// </summary>
        public void MeasureController_UndoVertex()
        {
            Map.Instance.MeasureController_UndoVertex();
            UpdateLocationDisplay();
            RedrawNeeded(false, false, true);
        }

        #endregion
        #region Search Controller

        public bool SearchController_IsActive()
        {
            return Map.Instance.SearchController_IsActive();
        }

        /// <summary>
        /// Unlike edit and measure activation, this leaves existing selections in place, so only a
        /// refresh is queued.
        /// </summary>
        public void SearchController_SetActive()
        {
            Map.Instance.SearchController_SetActive();
            MainActivity.Instance.UpdateLocationManagerEnable();
            UpdateLocationDisplay();
            MainActivity.Instance.UpdateButtons();
            RedrawNeeded(false, false, true);
        }

        /// <summary>
        /// A full render follows selection changes so highlighted features are redrawn.
        /// </summary>
        public void SearchController_SelectFeatures(FeatureList aFeatures)
        {
            Map.Instance.SearchController_SelectFeatures(aFeatures);
            MainActivity.Instance.UpdateButtons();
            RedrawNeeded(true, false, true);
        }

        public void SearchController_UnselectFeatures()
        {
            Map.Instance.SearchController_UnselectFeatures();
            MainActivity.Instance.UpdateButtons();
            RedrawNeeded(true, false, true);
        }

        public int SearchController_GetNumSelectedFeatures()
        {
            return Map.Instance.SearchController_GetNumSelectedFeatures();
        }

        /// <summary>
        /// Deleting the selection changes map content, so a full render and a button update follow.
        /// </summary>
        public void SearchController_DeleteSelectedFeatures()
        {
            Map.Instance.SearchController_DeleteSelectedFeatures();
            MainActivity.Instance.UpdateButtons();
            RedrawNeeded(true, false, true);
        }


        #endregion
        #region GPS Average Controller

        public bool GpsAverageController_IsActive()
        {
            return Map.Instance.GpsAverageController_IsActive();
        }

        /// <summary>
        /// GPS averaging shows its statistics in the info panel, so activating it refreshes the
        /// location display and buttons along with the location manager.
        /// </summary>
        public void GpsAverageController_SetActive()
        {
            Map.Instance.GpsAverageController_SetActive();
            MainActivity.Instance.UpdateLocationManagerEnable();
            UpdateLocationDisplay();
            MainActivity.Instance.UpdateButtons();
            RedrawNeeded(false, false, true);
        }

        public bool GpsAverageController_IsCollecting()
        {
            return Map.Instance.GpsAverageController_IsCollecting();
        }

        public void GpsAverageController_EnableCollecting(bool aEnable)
        {
            Map.Instance.GpsAverageController_EnableCollecting(aEnable);
            UpdateLocationDisplay();
            MainActivity.Instance.UpdateButtons();
            RedrawNeeded(false, false, true);
        }

        public void GpsAverageController_Reset()
        {
            Map.Instance.GpsAverageController_Reset();
            UpdateLocationDisplay();
            MainActivity.Instance.UpdateButtons();
            RedrawNeeded(false, false, true);
        }

        /// <summary>
        /// The info panel and buttons are refreshed on every fix, but a render is queued only when
        /// the core reports that the averaged data changed.
        /// </summary>
        public void GpsAverageController_AddLocation(GpsLocation aLocation)
        {
            bool wasUpdated = Map.Instance.GpsAverageController_AddLocation(aLocation);
            UpdateLocationDisplay();
            MainActivity.Instance.UpdateButtons();
            if (wasUpdated)
                RedrawNeeded(false, false, true);
        }

        public GpsAverageController.Statistics GpsAverageController_GetStatistics()
        {
            return Map.Instance.GpsAverageController_GetStatistics();
        }

        public bool GpsAverageController_CreatePoint()
        {
            return Map.Instance.GpsAverageController_CreatePoint();
        }

        #endregion
        #region Map Loading and Unloading

        public bool IsDataLoaded()
        {
            return Map.Instance.IsDataLoaded();
        }

        public bool IsOnlineDataLoaded()
        {
            return Map.Instance.IsOnlineDataLoaded();
        }

        public bool IsReadOnly()
        {
            return mReadOnly;
        }

        /// <summary>
        /// When this is true OnRenderTimer skips its tick, so loading, exporting, picture-point
        /// creation and a running render each hold off new renders.
        /// </summary>
        public bool IsTaskInProgress()
        {
            return mLoadTaskInProgress || mExportTaskInProgress || mCreatePicturePointsTaskInProgress || mRenderInProgress;
        }

        public bool IsLoadTaskInProgress()
        {
            return mLoadTaskInProgress;
        }

        public string GetCurrentFilename()
        {
            return Map.Instance.GetCurrentFilename();
        }

        public string GetStartupFilename()
        {
            return FileSysUtils.GetStartupFilename();
        }

        public bool IsModified()
        {
            return Map.Instance.IsModified();
        }

        /// <summary>
        /// Loading happens in two steps. Import options are collected first, perhaps through a
        /// dialog, and then StartFileLoad runs. mPendingImportInfo keeps the filename while the
        /// dialog is open; its options are reset to null here.
        /// </summary>
        public void LoadFile(string aFilename)
        {
            mPendingImportInfo.Initialize(aFilename);
            GetImportOptions();
        }

        /// <summary>
        /// After the core unloads, location display is set to Off. This also updates the location
        /// manager and buttons. The scale and shortcut bars hide because IsDataLoaded is now false.
        /// The full render lets OnDraw switch to the start view.
        /// </summary>
        public void UnloadFile()
        {
            Map.Instance.UnloadAll();
            UpdateTitle();

            SetLocationDisplayMode(MainView.LocationDisplayMode.Off);
            UpdateLocationDisplay();
            UpdateScaleViewOverlay();
            UpdateShortcutBar();
            RedrawNeeded(true, false, true); // full render required
        }

        /// <summary>
        /// Exports on a worker thread. Writing over the loaded read-only file is refused without a
        /// message, by comparing the full path.
        /// </summary>
        public void Export(string aFilename, ExportOptions aOptions, OverlayList aOverlays)
        {
            if (mReadOnly)
            {
                string curFilename = GetCurrentFilename();
                if (string.Compare(aFilename, curFilename, true) == 0)
                {
                    return; // can't replace currently loaded read-only file
                }
            }

            // The flag is set before Task.Run so the render timer stops at once, even before the
            // worker starts. ExportTask clears it when done.
            mExportTaskInProgress = true;
            Task.Run(() =>
            {
                ExportTask(aFilename, aOptions, aOverlays);
            });
        }

        /// <summary>
        /// The layer saves on its own. OnSaveDataComplete receives the result and records the saved
        /// source on the UI thread.
        /// </summary>
        public void SaveOnlineImagery(OnlineRasterOverlay aLayer, uint aNumZoomLevels, string aName)
        {
            aLayer.SaveData(aName, aNumZoomLevels, OnSaveDataComplete);
        }

        #endregion
        #region Miscellaneous Map Functions

        /// <summary>
        /// Parses the version reported by LicenseUtils and the app's own version. If either is
        /// empty or fails to parse, the method returns false and blocks nothing. If the parsed free
        /// flag of the first version is false, a dialog is shown and the method returns true.
        /// Otherwise it blocks only when that version's time value is later than the app's.
        /// </summary>
        public bool BlockOnExpiredVersion()
        {
            string curProVer = LicenseUtils.GetCurrentVersion();
            if (string.IsNullOrEmpty(curProVer))
                return false;

            uint curProYear = 0, curProMonth = 0, curProDay = 0, curProPatch = 0;
            bool curIsFree = false;
            ulong curTime = 0;
            bool parsed = LicenseUtils.ParseVersion(curProVer, ref curProYear, ref curProMonth, ref curProDay, 
                ref curProPatch, ref curIsFree, ref curTime);
            if (!parsed)
                return false;

            string appVer = Map.GetAppVersion(false);
            if (string.IsNullOrEmpty(appVer))
                return false;

            uint appYear = 0, appMonth = 0, appDay = 0, appPatch = 0;
            bool appIsFree = false;
            ulong appTime = 0;
            parsed = LicenseUtils.ParseVersion(appVer, ref appYear, ref appMonth, ref appDay, 
                ref appPatch, ref appIsFree, ref appTime);
            if (!parsed)
                return false;

            if (curIsFree == false)
            {
                MessageDialog vfrOldDlg = new MessageDialog(Localization.GetString("new_version_available"),
                                                            Localization.GetString("free_version_no_longer_suported"),
                                                            MessageDialog.Type.None,
                                                            false);
                vfrOldDlg.Show();
                return true;
            }

            bool isExpired = false;
            if (curTime > appTime)
            {
                isExpired = true;
            }

            if (isExpired)
            {
                // Dialog to tell user to upgrade version
                MessageDialog vfrNewDlg = new MessageDialog(Localization.GetString("new_version_available"),
                                                            Localization.GetString("please_upgrade"),
                                                            MessageDialog.Type.None,
                                                            false);
                vfrNewDlg.Show();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The overlay accessors below pass indices to the core unchanged. The setters among them
        /// queue no redraw, so callers request one when the change should be visible.
        /// </summary>
        public int GetOverlayCount()
        {
            return Map.Instance.GetOverlayCount();
        }

        public UserFeaturesOverlay GetUserFeaturesOverlay()
        {
            return Map.Instance.GetUserFeaturesOverlay();
        }

        public PicturePointsOverlay GetPicturePointsOverlay()
        {
            return Map.Instance.GetPicturePointsOverlay();
        }

        public GPSOverlay GetGpsOverlay()
        {
            return Map.Instance.GetGpsOverlay();
        }

        public void DeleteUnusedSpecialOverlays()
        {
            Map.Instance.DeleteUnusedSpecialOverlays();
        }

        public void SetDefaultNewFeatureOverlay(VectorOverlay aOverlay)
        {
            Map.Instance.SetDefaultNewFeatureOverlay(aOverlay);
        }

        public void SetDefaultNewPointFeatureClass(FeatureClass.PointFeatureClass aClass)
        {
            Map.Instance.SetDefaultNewPointFeatureClass(aClass);
        }

        public void SetDefaultNewLineFeatureClass(FeatureClass.LineFeatureClass aClass)
        {
            Map.Instance.SetDefaultNewLineFeatureClass(aClass);
        }

        public void SetDefaultNewAreaFeatureClass(FeatureClass.AreaFeatureClass aClass)
        {
            Map.Instance.SetDefaultNewAreaFeatureClass(aClass);
        }

        public string GetOverlayDescription(int aOverlayIndex)
        {
            return Map.Instance.GetOverlayDescription(aOverlayIndex);
        }

        public void SetOverlayDescription(int aOverlayIndex, string aDesc)
        {
            Map.Instance.SetOverlayDescription(aOverlayIndex, aDesc);
        }

        public uint GetOverlayTranslucency(int aOverlayIndex)
        {
            return Map.Instance.GetOverlayTranslucency(aOverlayIndex);
        }

        public void SetOverlayTranslucency(int aOverlayIndex, uint aTranslucency)
        {
            Map.Instance.SetOverlayTranslucency(aOverlayIndex, aTranslucency);
        }

        public RasterOverlay.SamplingMethod GetOverlayResamplingMethod(int aOverlayIndex)
        {
            return Map.Instance.GetOverlayResamplingMethod(aOverlayIndex);
        }

        public void SetOverlayResamplingMethod(int aOverlayIndex, RasterOverlay.SamplingMethod aResampleMethod)
        {
            Map.Instance.SetOverlayResamplingMethod(aOverlayIndex, aResampleMethod);
        }

        public void GetOverlayMetadata(int aOverlayIndex, AttrValueList aMetadata)
        {
            Map.Instance.GetOverlayMetadata(aOverlayIndex, aMetadata);
        }

        public bool IsOverlayHidden(int aOverlayIndex)
        {
            return Map.Instance.IsOverlayHidden(aOverlayIndex);
        }

        public bool IsOverlayModified(int aOverlayIndex)
        {
            return Map.Instance.IsOverlayModified(aOverlayIndex);
        }

        public OverlayList GetOverlaysForExport(ExportOptions aOptions, StringList aIncompatibleOverlays)
        {
            return Map.Instance.GetOverlaysForExport(aOptions, aIncompatibleOverlays);
        }

        public OnlineRasterOverlayList GetOnlineOverlays(bool aIncludeHidden)
        {
            return Map.Instance.GetOnlineOverlays(aIncludeHidden);
        }

        public void SetOverlayHidden(int aOverlayIndex, bool aIsHidden)
        {
            Map.Instance.SetOverlayHidden(aOverlayIndex, aIsHidden);
        }

        public bool IsOverlayFeatureSelectable(int aOverlayIndex)
        {
            return Map.Instance.IsOverlayFeatureSelectable(aOverlayIndex);
        }

        public bool SetOverlayFeatureSelectable(int aOverlayIndex, bool aSelectable)
        {
            return Map.Instance.SetOverlayFeatureSelectable(aOverlayIndex, aSelectable);
        }

        /// <summary>
        /// Adds the overlay in the core only; no redraw is requested here.
        /// </summary>
        public void AddOverlay(GeographicOverlay aOverlay)
        {
            Map.Instance.AddOverlay(aOverlay);
        }

        #endregion
        #region Online Data

        /// <summary>
        /// A full render is queued only when the core added the layer; a rejected source changes
        /// nothing here.
        /// </summary>
        public bool AddOnlineDataLayer(OnlineDataSource aSource, OnlineDataSource.LoadBoundsOptions aOptions)
        {
            bool added = Map.Instance.AddOnlineDataLayer(aSource, aOptions);
            if (added)
            {
                RedrawNeeded(true, false, true);
                return true;
            }

            return false;
        }

        #endregion
        #region Overlay Management

        /// <summary>
        /// Unloading by index queues no redraw, and indices of later overlays may shift in the
        /// core, so callers refresh and re-read indices afterwards.
        /// </summary>
        public void UnloadOverlay(int aOverlayIndex)
        {
            Map.Instance.UnloadOverlay(aOverlayIndex);
        }

        public bool IsVectorOverlay(int aOverlayIndex)
        {
            return Map.Instance.IsVectorOverlay(aOverlayIndex);
        }

        public bool IsRasterOverlay(int aOverlayIndex)
        {
            return Map.Instance.IsRasterOverlay(aOverlayIndex);
        }

        public bool IsGridOverlay(int aOverlayIndex)
        {
            return Map.Instance.IsGridOverlay(aOverlayIndex);
        }

        public bool IsOnlineOverlay(int aOverlayIndex)
        {
            return Map.Instance.IsOnlineOverlay(aOverlayIndex);
        }

        public int GetFeatureCount(int aOverlayIndex)
        {
            return Map.Instance.GetFeatureCount(aOverlayIndex);
        }

        public int GetDeletedFeatureCount(int aOverlayIndex)
        {
            return Map.Instance.GetDeletedFeatureCount(aOverlayIndex);
        }

        public void SwapOverlays(int aCurrentOverlayIndex, int aNewOverlayIndex)
        {
            Map.Instance.SwapOverlays(aCurrentOverlayIndex, aNewOverlayIndex);
        }

        #endregion
        #region Map Projection

        public ProjSysList GetAvailableMeshBasedProjectionSystems()
        {
            return Map.Instance.GetAvailableMeshBasedProjectionSystems();
        }

        public MeshBasedProjection GetAvailableMeshBasedProjection(ProjSys aProjSys)
        {
            return Map.Instance.GetAvailableMeshBasedProjection(aProjSys);
        }

        #endregion
        #region Features

        public FeatureTemplateMap GetFeatureTemplateMap()
        {
            return Map.Instance.GetFeatureTemplateMap();
        }

        public VectorOverlayList GetOverlaysCompatibleWithFeatureType(Feature.FeatureType aFeatureType)
        {
            return Map.Instance.GetOverlaysCompatibleWithFeatureType(aFeatureType);
        }

        public PointList GetPoints(bool aSelectableOnly, bool aIncludeDeleted)
        {
            return Map.Instance.GetPoints(aSelectableOnly, aIncludeDeleted);
        }

        public LineList GetLines(bool aSelectableOnly, bool aIncludeDeleted)
        {
            return Map.Instance.GetLines(aSelectableOnly, aIncludeDeleted);
        }

        public AreaList GetAreas(bool aSelectableOnly, bool aIncludeDeleted)
        {
            return Map.Instance.GetAreas(aSelectableOnly, aIncludeDeleted);
        }

        public FeatureList GetFeatures(bool aPoints, bool aLines, bool aAreas,
                                       bool aSelectableOnly, bool aIncludeDeleted)
        {
            return Map.Instance.GetFeatures(aPoints, aLines, aAreas, aSelectableOnly, aIncludeDeleted);
        }

        #endregion
        #region Map Display

        public void AssignFeatureIndexInLayerAttributes(int aOverlayIndex, bool aAllFeatures)
        {
            Map.Instance.AssignFeatureIndexInLayerAttributes(aOverlayIndex, aAllFeatures);
        }

        /// <summary>
        /// Resetting the view or projection changes the whole extent, so each of these ends with a
        /// full render.
        /// </summary>
        public void SetDefaultView()
        {
            Map.Instance.SetDefaultView();
            RedrawNeeded(true, false, true);
        }

        public void ZoomToOverlayBounds(int aOverlayIndex)
        {
            Map.Instance.ZoomToOverlayBounds(aOverlayIndex);
            RedrawNeeded(true, false, true);
        }

        public void SetProjection(Projection aProj)
        {
            Map.Instance.SetProjection(aProj);
            RedrawNeeded(true, false, true);
        }

        /// <summary>
        /// The flag is set before the task starts, so the render timer pauses right away.
        /// CreatePicturePointsTask sets it again and clears it at the end.
        /// </summary>
        public void AddPicturePoints(PicturePointInfoList aPictures)
        {
            mCreatePicturePointsTaskInProgress = true;
            Task.Run(() =>
            {
                CreatePicturePointsTask(aPictures);
            });
        }

        /// <summary>
        /// A full render is queued only when the core accepted the image; false is passed back so
        /// the caller can report it.
        /// </summary>
        public bool AddQuickPicturePoint(string aImageFilename)
        {
            if (!Map.Instance.AddQuickPicturePoint(aImageFilename))
                return false;

            RedrawNeeded(true, false, true);

            return true;
        }

        public bool AddAddressPointFeature(Point2Dd aPointLatLon, string aAddr, AttrValueList aAttrValList)
        {
            if (!Map.Instance.AddAddressPointFeature(aPointLatLon, aAddr, aAttrValList))
                return false;

            RedrawNeeded(true, false, true);
            return true;
        }

        #endregion
        #region Advanced Gps Device Support

        /// <summary>
        /// The advanced GPS, NTRIP and NMEA methods below pass straight to the core and do not
        /// touch display state.
        /// </summary>
        public void SetAdvancedGpsDataValid(bool aIsValid)
        {
            Map.Instance.SetAdvancedGpsDataValid(aIsValid);
        }

        public bool IsAdvancedGpsDataValid()
        {
            return Map.Instance.IsAdvancedGpsDataValid();
        }

        public void ProcessAdvancedGpsMessage(string aMessage)
        {
            Map.Instance.ProcessAdvancedGpsMessage(aMessage);
        }

        public bool DownloadNtripSourceTable(string aHost, ushort aPort, NtripSourceTable aSourceTable)
        {
            return Map.Instance.DownloadNtripSourceTable(aHost, aPort, aSourceTable);
        }

        public bool StartNtripClient(NtripClient.OnRtcmData aOnRtcmData)
        {
            return Map.Instance.StartNtripClient(aOnRtcmData);
        }

        public void StopNtripClient()
        {
            Map.Instance.StopNtripClient();
        }

        public bool IsNtripClientRunning()
        {
            return Map.Instance.IsNtripClientRunning();
        }

        public int GetNtripNumRxRtcm()
        {
            return Map.Instance.GetNtripNumRxRtcm();
        }

        public void EnableNmeaLogger(bool aIsEnabled)
        {
            Map.Instance.EnableNmeaLogger(aIsEnabled);
        }

        public bool IsNmeaLoggerEnabled()
        {
            return Map.Instance.IsNmeaLoggerEnabled();
        }

        public void ClearNmeaLog()
        {
            Map.Instance.ClearNmeaLog();
        }

        public bool IsNmeaLogEmpty()
        {
            return Map.Instance.IsNmeaLogEmpty();
        }

        public bool SaveNmeaLog(string aFilename)
        {
            return Map.Instance.SaveNmeaLog(aFilename);
        }

        public SatelliteData.LocationInfo GetAdvancedGpsLocationInfo()
        {
            return Map.Instance.GetAdvancedGpsLocationInfo();
        }

        public SatelliteData.SatelliteInfo GetAdvancedGpsSatelliteInfo()
        {
            return Map.Instance.GetAdvancedGpsSatelliteInfo();
        }

        #endregion

        /// <summary>
        /// Can be called from any thread. Flags are merged under mLockObj and the render timer acts
        /// on them later, so several calls between ticks end in one render.
        /// </summary>
        public void RedrawNeeded(bool aFullRender, bool aDeviceRotated = false, bool aRefreshView = true)
        {
            lock (mRenderRequest.mLockObj)
            {
                mRenderRequest.mRedraw = true;

                // Full render and rotation requests stay set until RenderMap resets them, so a
                // later light request does not downgrade an earlier full one.
                if (aFullRender)
                {
                    mRenderRequest.mFullRender = aFullRender;
                }

                if (aDeviceRotated)
                {
                    mRenderRequest.mDeviceRotated = aDeviceRotated;
                }

                // mRefreshView follows the latest call until a rotation is pending; after that it
                // keeps its earlier value. Example: after Reset (true), a call with aRefreshView
                // false sets it to false, and a later rotation call with true leaves it false.
                if (!mRenderRequest.mDeviceRotated)
                {
                    mRenderRequest.mRefreshView = aRefreshView;
                }

                // The spinner is shown on the UI thread for full renders only. OnDraw hides it
                // once a render has completed.
                if (aFullRender)
                {
                    MainActivity.Instance.RunOnUiThread(() =>
                    {
                        mRenderActivitySpinner.Visibility = ViewStates.Visible;
                    });

                }
            }
        }

        /// <summary>
        /// Replaces the displayed bitmap with one made from aGC outside the timer's render cycle.
        /// The swap uses the lock DrawMap reads with, the old bitmap is disposed, and an invalidate
        /// is posted. A null context is ignored.
        /// </summary>
        public void IncrementalRedraw(GraphicsContextAndroid aGC)
        {
            if (aGC != null)
            {
                lock (mMapImageLock)
                {
                    mMapImage?.Dispose();
                    mMapImage = aGC.ToAndroidGraphicsBitmap();
                }

                RequestDraw();
            }
        }

        public bool IsStartViewShowing() 
        {
            return mStartViewOverlay != null;
        }

        /// <summary>
        /// The overlay is created once; later calls only refresh its graphics. It is placed below
        /// the status bar and toolbar. In portrait it takes this view's size. In landscape its
        /// width is this view's height plus the toolbar and top heights, and its height is this
        /// view's width minus them. Map orientation is forced to portrait while it shows. The page
        /// view is reported on every call, including the repeated calls from OnDraw.
        /// </summary>
        public void ShowStartView() 
        {
            if (mStartViewOverlay == null)
            {
                mStartViewOverlay = new StartViewOverlay();

                int topPadding = MainActivity.Instance.GetStatusBarHeight();
                int topToolbar = MainActivity.Instance.GetTopToolbarHeight();
                int topTotal = topPadding + topToolbar;

                if (MainActivity.Instance.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait)
                {
                    mStartViewOverlay.Width = Width;
                    mStartViewOverlay.Height = Height;
                }
                else
                {
                    mStartViewOverlay.Width = Height + topToolbar + topTotal;
                    mStartViewOverlay.Height = Width - topToolbar - topTotal;
                }


                mStartViewOverlay.ShowAtLocation(this, GravityFlags.Top, 0, topTotal);
                MainActivity.Instance.SetMapOrientation(Configuration.Orientation.Portrait);
                MainActivity.Instance.UpdateButtons();
            }
            else
            {
                mStartViewOverlay.RefreshGraphics();
            }

            Map.UsageTracker.ReportPageView("StartViewOverlay");
        }

        /// <summary>
        /// Does nothing when the start view is not showing. Otherwise it restores the configured
        /// map orientation that ShowStartView overrode.
        /// </summary>
        public void HideStartView()
        {
            if (mStartViewOverlay != null)
            {
                mStartViewOverlay.Dismiss();
                mStartViewOverlay = null;
                MainActivity.Instance.SetMapOrientation(Map.Configuration.MapOrientation);
                MainActivity.Instance.UpdateButtons();
            }
        }

        public void RedrawStartView()
        {
            if (IsStartViewShowing())
            {
                mStartViewOverlay.RefreshGraphics();
            }
        }

        /// <summary>
        /// Shown only without a valid pro license, at most once per run of this view, and no sooner
        /// than four days after the stored time; an ad shown at 12:00 on day 0 can appear again
        /// after 12:00 on day 4. The session flag and timestamp change only when the ad is actually
        /// shown, so earlier calls keep checking.
        /// </summary>
        public void ShowPurchaseProModuleAd()
        {
            if (mShowPurchaseProPopupAd && !ProModule.IsLicenseValid())
            {
                DateTime lastPrompt = Map.Configuration.LastProModuleAd;

                DateTime item = lastPrompt.AddDays(4.0);
                if (DateTime.Now > item)
                {
                    Map.Configuration.LastProModuleAd = DateTime.Now;
                    mShowPurchaseProPopupAd = false;
                    ProModulePopupAd dlg = new ProModulePopupAd(OnShowPurchaseProModuleView);
                    dlg.Show();
                }
            }
        }

        public void ShowFilename()
        {
            UpdateTitle();
        }

        /// <summary>
        /// Rebuilds all overlay content from the current state: visibility first, then GPS marker,
        /// crosshair, info text, compass and scale offset. It reads live pan state, so ChangePan
        /// calls it on every step.
        /// </summary>
        public void UpdateLocationDisplay()
        {
            bool savedGpsDeviceEnabled = MainActivity.Instance.GetAdvancedGpsDeviceConnectionState() != AdvancedGpsDevice.ConnectionState.Disconnected;

            GpsLocation gpsLoc = new GpsLocation();
            bool validGpsLoc = Map.Instance.GetCurrentGpsLocation(ref gpsLoc);
            double gpsHeading = 0.0;
            bool validGpsHeading = Map.Instance.GetCurrentGpsHeading(ref gpsHeading);

            // Update visibilities
            ShowLocationDisplayViews(validGpsLoc);

            if (mGpsLocationViewOverlay.IsShowing())
            {
                if (validGpsLoc)
                {
                    // During a pan the core has not moved, but the bitmap has. The fix is shifted
                    // by the world distance between the viewport center and the point mPanPos away
                    // from it. Example: with mPanPos (-300,0) the point is 300 px right of center;
                    // if that is 0.01 world units east, the marker moves 0.01 west, following the
                    // bitmap.
                    if (mPanInProgress)
                    {

                        Rectangle2Dd viewRect = Map.CoordinateMapper.GetViewportBounds();
                        double centerX = viewRect.Width() / 2.0;
                        double centerY = Math.Abs(viewRect.Height()) / 2.0;

                        Point2Dd centerPseudo = new Point2Dd(centerX, centerY);
                        Map.CoordinateMapper.MapToWorld(ref centerPseudo);

                        double corPseudoX = centerX - mPanPos.X;
                        double corPseudoY = centerY - mPanPos.Y;

                        Point2Dd panCoord = new Point2Dd(corPseudoX, corPseudoY);
                        Map.CoordinateMapper.MapToWorld(ref panCoord);

                        double deltaX = panCoord.X - centerPseudo.X;
                        double deltaY = panCoord.Y - centerPseudo.Y;

                        GpsLocation panedGpsLoc = new GpsLocation(gpsLoc.mLongitude - deltaX,
                                                                  gpsLoc.mLatitude - deltaY,
                                                                  gpsLoc.mHorzAccuracy,
                                                                  gpsLoc.mElevation,
                                                                  gpsLoc.mVertAccuracy,
                                                                  gpsLoc.mTimestamp);
                        mGpsLocationViewOverlay.UpdateLocation(panedGpsLoc);
                    }
                    else
                    {
                        mGpsLocationViewOverlay.UpdateLocation(gpsLoc);
                    }
                }

                // Heading is applied whenever valid, even if the location fix is not.
                if (validGpsHeading)
                {
                    mGpsLocationViewOverlay.UpdateHeading(gpsHeading);
                }
            }

            if (mCrosshairViewOverlay.IsShowing())
            {
                mCrosshairViewOverlay.Update();
            }

            // Text is built section by section: device, GPS, crosshair, distance and bearing,
            // measure, average. Each later section adds a blank separator line only when something
            // comes before it. Line width is limited to the smaller of the overlay's two maximums.
            if (mCoordinateInfoViewOverlay.IsShowing())
            {
                int maxLineLength = Math.Min(mCoordinateInfoViewOverlay.GetMaxLineLength(),
                                             mCoordinateInfoViewOverlay.GetMaxViewableLineLength());
                AttributedStringList infoStrings = new AttributedStringList();

                if (savedGpsDeviceEnabled)
                {
                    string connectedStr = string.Format(Localization.GetString("fmt_using_adv_gps"),
                                                         MainActivity.Instance.GetAdvancedGpsDeviceName());
                    infoStrings.Add(connectedStr);
                }

                // The GPS section appears when configuration always shows it, or when any of the
                // three GPS display modes is active.
                bool showGpsInfo = Map.Configuration.AlwaysShowGpsInfo;
                LocationDisplayMode mode = GetLocationDisplayMode();
                if (mode == MainView.LocationDisplayMode.GPS || mode == LocationDisplayMode.GpsAndCrosshair || mode == LocationDisplayMode.GpsCentered)
                {
                    showGpsInfo = true;
                }

                if (showGpsInfo)
                {
                    if (validGpsLoc)
                    {
                        AttributedStringList gpsLocStr = StringUtils.FormatLocForCoordInfoDisp("GPS: ",
                                                                     gpsLoc.mLatitude, gpsLoc.mLongitude,
                                                                     gpsLoc.mHorzAccuracy, true, maxLineLength);
                        infoStrings.AddRange(gpsLocStr);

                        // Elevation is listed when the phone reports GPS elevation support or an
                        // external device is connected.
                        if (MainActivity.Instance.IsGpsElevationSupported() || savedGpsDeviceEnabled)
                        {
                            infoStrings.Add(string.Format("{0} {1}", Localization.GetString("hdr_elev"),
                                                          StringUtils.FormatElevForCoordInfoDisp(gpsLoc.mElevation, gpsLoc.mVertAccuracy, true)));
                        }
                    }
                    else
                    {
                        infoStrings.Add("GPS: ???");
                    }

                    // RTK lines appear only with a connected device and RTK enabled. A
                    // differential age above the configured threshold is colored red across its
                    // whole length.
                    if (savedGpsDeviceEnabled && Map.Configuration.GetRtkConfig().mEnabled)
                    {
                        var advancedGpsLocInfo = MainActivity.Instance.MainView.GetAdvancedGpsLocationInfo();
                        infoStrings.Add(string.Format(Localization.GetString("fmt_network_rtk"), (Map.Instance.IsNtripClientRunning() ? Localization.GetString("running") : Localization.GetString("stopped"))));
                        infoStrings.Add(string.Format(Localization.GetString("fmt_fix_type"), advancedGpsLocInfo.GetFixType()));

                        string diffAgeFmt = string.Format(Localization.GetString("fmt_diff_age"), advancedGpsLocInfo.GetDiffAge());
                        if (advancedGpsLocInfo.mDiffAge > Map.Configuration.GpsDiffAgeThresholdSec)
                        {
                            infoStrings.Add(diffAgeFmt, 0, diffAgeFmt.Length, Color.Red);
                        }
                        else
                        {
                            infoStrings.Add(diffAgeFmt);
                        }
                    }
                }

                // Crosshair coordinates appear while measuring or in either crosshair mode.
                bool showCrossInfo = MeasureController_IsActive();
                if (GetLocationDisplayMode() == LocationDisplayMode.Crosshair || GetLocationDisplayMode() == LocationDisplayMode.GpsAndCrosshair)
                {
                    showCrossInfo = true;
                }

                if (showCrossInfo)
                {
                    double centerX = 0;
                    double centerY = 0;
                    Rectangle2Dd viewRect = Map.CoordinateMapper.GetViewportBounds();
                    double viewCenterX = viewRect.Width() / 2.0;
                    double viewCenterY = Math.Abs(viewRect.Height()) / 2.0;
                    // During a pan this reads the world point under the screen center of the moved
                    // bitmap, which is the center minus mPanPos, so the readout changes before the
                    // pan reaches the core.
                    if (mPanInProgress)
                    {
                        double mapCenterX = viewCenterX - mPanPos.X;
                        double mapCenterY = viewCenterY - mPanPos.Y;
                        Point2Dd mapCenter = new Point2Dd(mapCenterX, mapCenterY);
                        Map.CoordinateMapper.MapToWorld(ref mapCenter);
                        centerX = mapCenter.X;
                        centerY = mapCenter.Y;
                    }
                    else
                    {
                        Point2Dd mapCenter = new Point2Dd(viewCenterX, viewCenterY);
                        Map.CoordinateMapper.MapToWorld(ref mapCenter);
                        centerX = mapCenter.X;
                        centerY = mapCenter.Y;
                    }

                    double finalX = centerX;
                    double finalY = centerY;
                    // finalX and finalY are projected copies, while centerX and centerY stay
                    // global for the elevation lookup. The formatter takes latitude (Y) before
                    // longitude (X). A failed projection prints a placeholder instead.
                    bool centerProjValid = GlobalProjection.ProjectPointToLatLon(ref finalX, ref finalY);
                    if (infoStrings.Count > 0)
                    {
                        infoStrings.Add("");
                    }

                    if (centerProjValid)
                    {
                        AttributedStringList centerLocStr = StringUtils.FormatLocForCoordInfoDisp(Localization.GetString("hdr_cross"),
                                                                     finalY, finalX,
                                                                     0.0f, false, maxLineLength);
                        infoStrings.AddRange(centerLocStr);
                        float centerElev = 0;
                        bool centerElevValid = Map.Instance.GetElevationAtGlobalCoord(centerX, centerY, ref centerElev);
                        if (centerElevValid)
                        {
                            infoStrings.Add(string.Format("{0} {1}", Localization.GetString("hdr_layer_elev"),
                                                          StringUtils.FormatElevForCoordInfoDisp(centerElev,
                                                                                                 0.0f, false)));
                        }
                    }
                    else // Can't Project center point
                    {
                        infoStrings.Add(Localization.GetString("hdr_cross") + " ???");
                    }
                }

                // Distance and bearing need the config option, an active edit controller and a
                // valid pro license. The -1 default is never shown, because the line is added only
                // when the core returns true.
                if (Map.Configuration.ShowDistBearing && FeatureEditController_IsActive() && ProModule.IsLicenseValid())
                {
                    double distToFeat = -1.0;
                    double bearToFeat = 0.0;
                    if (Map.Instance.GetDistanceAndBearingToSelectedPoint(ref distToFeat, ref bearToFeat))
                    {
                        if (infoStrings.Count > 0)
                        {
                            infoStrings.Add("");
                        }
                        infoStrings.Add(string.Format("{0} {1}, {2} {3:0.0}{4}", Localization.GetString("hdr_distance"), 
                                    MeasureUtils.GetCompactDistanceInDisplayUnit(distToFeat), 
                                    Localization.GetString("hdr_bearing"), bearToFeat, StringUtils.DegreeSymbol));
                    }
                }

                if (MeasureController_IsActive())
                {
                    if (infoStrings.Count > 0)
                    {
                        infoStrings.Add("");
                    }
                    
                    infoStrings.Add(string.Format("{0} {1}", Localization.GetString("hdr_segment_length"), 
                                                  MeasureUtils.GetCompactDistanceInDisplayUnit(MeasureController_GetSegmentLength())));
                    infoStrings.Add(string.Format("{0} {1}", Localization.GetString("hdr_total_length"), 
                                                  MeasureUtils.GetCompactDistanceInDisplayUnit(MeasureController_GetTotalLength())));
                }

                // Averaging shows either full statistics or a one-line state: collecting, or no
                // data yet.
                if(GpsAverageController_IsActive())
                {
                    if (infoStrings.Count > 0)
                    {
                        infoStrings.Add("");
                    }

                    GpsAverageController.Statistics stats = GpsAverageController_GetStatistics();
                    if (stats.mIsValid)
                    {
                        AttributedStringList aveLocStr = StringUtils.FormatLocForCoordInfoDisp("Ave GPS: ",
                                                                                               stats.mAveLocation.mLatitude, stats.mAveLocation.mLongitude,
                                                                                               stats.mAveLocation.mHorzAccuracy, true, maxLineLength);
                        infoStrings.AddRange(aveLocStr);

                        if (MainActivity.Instance.IsGpsElevationSupported() || savedGpsDeviceEnabled)
                        {
                            infoStrings.Add(string.Format("{0} {1}", Localization.GetString("hdr_elev"),
                                                                     StringUtils.FormatElevForCoordInfoDisp(stats.mAveLocation.mElevation, stats.mAveLocation.mVertAccuracy, true)));
                        }

                        infoStrings.Add(string.Format("{0} {1}, {2}", Localization.GetString("hdr_last"),
                                                                      StringUtils.FormatLatitude(stats.mLastLocation.mLatitude, true), StringUtils.FormatLongitude(stats.mLastLocation.mLongitude, true)));
                        infoStrings.Add(string.Format(Localization.GetString("fmt_elapsed_s"), stats.mElapsedTime.TotalSeconds));
                        infoStrings.Add(string.Format(Localization.GetString("fmt_using_points"), stats.mNumPointsUsed, stats.mNumPoints));
                    }
                    else
                    {
                        if (GpsAverageController_IsCollecting())
                        {
                            infoStrings.Add(Localization.GetString("ave_gps_collecting_data"));
                        }
                        else
                        {
                            infoStrings.Add(Localization.GetString("ave_gps_no_data"));
                        }
                    }
                }

                // An empty list leaves the previous text on the overlay rather than blanking it.
                if (!infoStrings.IsEmpty())
                {
                    mCoordinateInfoViewOverlay.SetText(infoStrings);
                }
            }

            if (mCompassViewOverlay.IsShowing())
            {
                if (validGpsHeading)
                {
                    mCompassViewOverlay.Update(gpsHeading);
                }
            }

            // Both rectangles are built from each view's translation plus its layout bounds. When
            // they overlap, the scale is offset by the info view's height plus 10; a 120 px info
            // box gives 130. When they do not overlap the previous offset stays. A hidden info
            // view resets the offset to 0.
            if (mScaleViewOverlay.IsShowing())
            {
                // update vertical offset depending on overlap
                if (mCoordinateInfoViewOverlay.IsShowing())
                {
                    Rectangle2Di scaleLoc = new Rectangle2Di((int)mScaleViewOverlay.GetX() + mScaleViewOverlay.Left,
                                                             (int)mScaleViewOverlay.GetY() + mScaleViewOverlay.Top,
                                                             (int)mScaleViewOverlay.GetX() + mScaleViewOverlay.Right,
                                                             (int)mScaleViewOverlay.GetY() + mScaleViewOverlay.Bottom);

                    Rectangle2Di infoLoc = new Rectangle2Di((int)mCoordinateInfoViewOverlay.GetX() + mCoordinateInfoViewOverlay.Left,
                                                            (int)mCoordinateInfoViewOverlay.GetY() + mCoordinateInfoViewOverlay.Top,
                                                            (int)mCoordinateInfoViewOverlay.GetX() + mCoordinateInfoViewOverlay.Right,
                                                            (int)mCoordinateInfoViewOverlay.GetY() + mCoordinateInfoViewOverlay.Bottom);

                    if (scaleLoc.Intersects(infoLoc))
                    {
                        int vertOffset = infoLoc.Height() + 10;
                        mScaleViewOverlay.SetVertOffset(vertOffset);
                    }
                }
                else
                {
                    mScaleViewOverlay.SetVertOffset(0);
                }
            }
        }

        /// <summary>
        /// Both bars show only when enabled in configuration and data is loaded. OnDraw calls these
        /// after each map draw, so the scale matches the current meters per pixel.
        /// </summary>
        public void UpdateShortcutBar()
        {
            if (Map.Configuration.ShowShortcutBar && Map.Instance.IsDataLoaded())
            {
                mShortcutBarOverlay.Show();
                mShortcutBarOverlay.Update();
            }
            else
            {
                mShortcutBarOverlay.Hide();
            }
        }

        public void UpdateScaleViewOverlay()
        {
            if (Map.Configuration.ShowScale && Map.Instance.IsDataLoaded())
            {
                mScaleViewOverlay.Show();
                mScaleViewOverlay.Update(MeasureUtils.GetViewMetersPerPixel());
            }
            else
            {
                mScaleViewOverlay.Hide();
            }
        }

        public bool IsCenterOnGpsLocationNeeded()
        {
            return Map.Instance.IsCenterOnGpsLocationNeeded();
        }

        /// <summary>
        /// The core recenters and a full render redraws the map at the new position.
        /// </summary>
        public void CenterOnGpsLocation()
        {
            Map.Instance.CenterOnGpsLocation();
            RedrawNeeded(true, false, true);
        }

        /// <summary>
        /// OnDraw draws nothing while the menu flag is set. Closing the menu queues a refresh so
        /// the map is drawn again.
        /// </summary>
        public void SetMapMenuShowing(bool aIsShowing)
        {
            mMapMenuShowing = aIsShowing;

            if (!mMapMenuShowing)
            {
                RedrawNeeded(false, false, true);
            }
        }

        /// <summary>
        /// While configuration is open the screen is kept awake regardless of the setting; closing
        /// it restores the configured KeepAwake value and queues a refresh.
        /// </summary>
        public void SetConfigShowing(bool aIsShowing)
        {
            mConfigShowing = aIsShowing;

            if (mConfigShowing) // we can't rely on onPause/onResume for this..it can be disabled in app config
            {
                MainActivity.Instance.SetKeepAwake(true);
            }
            else // revert to Map.Config.KeepAwake
            {
                MainActivity.Instance.SetKeepAwake(Map.Configuration.KeepAwake);
            }

            if (!mConfigShowing)
            {
                RedrawNeeded(false, false, true);
            }
        }

        public bool IsInitialDrawComplete()
        {
            return mIsInitialDrawComplete;
        }

        public bool IsGpsDeviceEnabled()
        {
            return Map.Instance.IsGpsDeviceEnabled();
        }

        /// <summary>
        /// Turning the device on or off changes the info panel's connected-device line, so the
        /// location display is rebuilt.
        /// </summary>
        public void SetGpsDeviceEnabled(bool aEnabled)
        {
            Map.Instance.SetGpsDeviceEnabled(aEnabled);
            UpdateLocationDisplay();
        }

        public void UpdateGpsLocation(GpsLocation aLocation)
        {
            Map.Instance.UpdateGpsLocation(aLocation);
        }

        public bool GetCurrentGpsLocation(ref GpsLocation aLocation)
        {
            return Map.Instance.GetCurrentGpsLocation(ref aLocation);
        }

        /// <summary>
        /// Marking the fix invalid rebuilds the display, hiding the GPS marker and showing
        /// placeholder GPS text.
        /// </summary>
        public void SetCurrentGpsLocationInvalid()
        {
            Map.Instance.SetCurrentGpsLocationInvalid();
            UpdateLocationDisplay();
        }

        public void UpdateGpsHeading(double aHeading)
        {
            Map.Instance.UpdateGpsHeading(aHeading);
        }

        public bool GetCurrentGpsHeading(ref double aHeading)
        {
            return Map.Instance.GetCurrentGpsHeading(ref aHeading);
        }

        public void EnableDataManagementDiscovery(bool aEnable)
        {
            Map.Instance.EnableDataManagementDiscovery(aEnable);
        }

        public bool IsGravitySensorEnabled()
        {
            return Map.Instance.IsGravitySensorEnabled();
        }

        public void SetGravitySensorEnabled(bool aIsEnabled)
        {
            Map.Instance.SetGravitySensorEnabled(aIsEnabled);
        }

        public void UpdateGravitySensorData(double aDipAzimuthRad, double aDipRad)
        {
            Map.Instance.UpdateGravitySensorData(aDipAzimuthRad, aDipRad);
        }

        public bool GetCurrentGravitySensorData(ref double aDipAzimuthRad, ref double aDipRad)
        {
            return Map.Instance.GetCurrentGravitySensorData(ref aDipAzimuthRad, ref aDipRad);
        }

        public void SetUpdateGravitySensorDataInvalid()
        {
            Map.Instance.SetUpdateGravitySensorDataInvalid();
        }

        /// <summary>
        /// Draws nothing while the map menu, configuration or import options are open. Without data
        /// and without a load in progress it shows the start view. Otherwise it hides the start
        /// view and draws the cached bitmap unless drawing is suspended for a load.
        /// </summary>
        protected override void OnDraw(Canvas aCanvas)
        {
            if (mMapMenuShowing || mConfigShowing || mImportOptionsShowing)
            {
                return;
            }

            if (!Map.Instance.IsDataLoaded() && !IsLoadTaskInProgress())
            {
                ShowStartView();
            }
            else
            {
                HideStartView();

                if (!mNoRedraw && Map.Instance.IsDataLoaded())
                {
                    DrawMap(aCanvas);
                    UpdateScaleViewOverlay();
                    UpdateShortcutBar();
                }

                // The spinner is hidden only after RenderMap produced a bitmap. Frames drawn while
                // gestures skip rendering keep it visible.
                if(mRenderMapComplete)
                    mRenderActivitySpinner.Visibility = ViewStates.Invisible;
            }

            // Set on the first draw that gets past the overlay-dialog check, whether it showed the
            // start view or the map.
            mIsInitialDrawComplete = true;
        }

        /// <summary>
        /// Every event goes to the scale detector, but the gesture detector is skipped during a
        /// pinch so a two-finger zoom is not also handled as scroll or tap. Returning true keeps
        /// the rest of the gesture coming to this view.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent aMotionEvent)
        {
            // We have to pass event into both gesture detector and scale detector
            mScaleDetector.OnTouchEvent(aMotionEvent);

            if (!mZoomInProgress)
            {
                mGestureDetector.OnTouchEvent(aMotionEvent);
            }

            // Finger lift or cancel ends an active pan here, whatever the detectors did.
            MotionEventActions actionMask = aMotionEvent.Action & MotionEventActions.Mask;

            if (actionMask == MotionEventActions.Up || actionMask == MotionEventActions.Cancel)
            {
                if (mPanInProgress)
                    EndPan();
            }

            return true;
        }

        #region Private Methods

        /// <summary>
        /// Runs on a worker thread. Each existing image is copied to a temp .jpg and normalized
        /// there, so the source file is never changed. Only images with a location are kept.
        /// Progress advances once per input, including skipped ones. Cancelling stops the loop, but
        /// images collected so far are still added before the full render and flag reset.
        /// </summary>
        private void CreatePicturePointsTask(PicturePointInfoList aPictures)
        {
            mCreatePicturePointsTaskInProgress = true;

            IProgressReporter progress = Map.Instance.CreateProgressReporter();

            progress.SetTitle(Localization.GetString("creating_picture_points"));
            progress.SetRange(0, aPictures.Count);

            PicturePointInfoList adjustedPictures = new PicturePointInfoList();
            foreach (PicturePointInfo pp in aPictures)
            {
                if (FileSysUtils.FileExists(pp.GetImageFilename()))
                {
                    string tempFileFullPath = FileSysUtils.CreateTempFile("jpg");
                    FileSysUtils.CopyFile(pp.GetImageFilename(), tempFileFullPath);
                    ImageUtils.NormalizeImage(tempFileFullPath);

                    PicturePointInfo picInfoToAddToMap = new PicturePointInfo(tempFileFullPath);

                    double latitude = 0.0;
                    double longitude = 0.0;
                    bool validGpsLoc = pp.GetLocation(ref latitude, ref longitude);

                    if (validGpsLoc) // reject if no location
                    {
                        picInfoToAddToMap.SetLocation(latitude, longitude);
                        adjustedPictures.Add(picInfoToAddToMap);
                    }
                }

                if (progress.IsCancelRequested())
                {
                    break;
                }

                progress.IncrementProgress(1);
            }

            Map.Instance.AddPicturePoints(adjustedPictures);

            progress.Close();

            RedrawNeeded(true, false, true);

            mCreatePicturePointsTaskInProgress = false;
        }

        /// <summary>
        /// The core map is created first, with Android callbacks, before anything reads
        /// Map.Instance. Gesture listeners, pan/zoom state and the render timer follow. The
        /// remaining flags start with no work running, redraws allowed, and the one-time prompts
        /// armed.
        /// </summary>
        private void Initialize(Context aContext)
        {
            Map.CreateInstance(new PlatformCallbackAndroid());

            mGestureDetector = new GestureDetector(aContext, new MainViewGestureListener());
            mScaleDetector = new ScaleGestureDetector(aContext, new MainViewScaleListener());

            InitializePanZoomState();

            mMapImage = null;
            mMapImageLock = new object();

            mLocationDisplayMode = MainView.LocationDisplayMode.Off;

            mRenderTimer = new Timer();
            mRenderTimer.Elapsed += OnRenderTimer;
            // Every 100 ms the timer checks for a pending render, up to ten checks a second.
            // Elapsed runs on a pool thread, not the UI thread.
            mRenderTimer.Interval = 100;
            mRenderTimer.Enabled = true;

            mRenderRequest = new RenderRequest();

            mPendingImportInfo = new ImportInfo();

            mCutAndFillResult = null;

            mReadOnly = false;
            mNoRedraw = false;
            mLoadTaskInProgress = false;
            mExportTaskInProgress = false;
            mCreatePicturePointsTaskInProgress = false;
            mRenderInProgress = false;
            mRenderMapComplete = true;
            mShowingLoginDlg = false;
            mShowGpsAutoCreateBoundsError = true;
            mMapMenuShowing = false;
            mConfigShowing = false;
            mImportOptionsShowing = false;
            mIsInitialDrawComplete = false;
            mShowPurchaseProPopupAd = true;

        }

        // The render timer would otherwise outlive the activity and keep rendering the map.
        protected override void Dispose(bool aDisposing)
        {
            mRenderTimer.Dispose();
            base.Dispose(aDisposing);
        }

        /// <summary>
        /// Resets the canvas transform to identity: no offset, scale 1, and a start scale of 1 for
        /// EndZoom's ratio.
        /// </summary>
        private void InitializePanZoomState()
        {
            mPanInProgress = false;
            mPanPos = new Point2Dd();
            mZoomInProgress = false;
            mZoomCenter = new Point2Dd();
            mBeginZoomScale = 1.0;
            mZoomScale = 1.0;
        }

        /// <summary>
        /// Invalidate has to run on the UI thread, and callers include the timer thread and
        /// workers, so it is always posted.
        /// </summary>
        private void RequestDraw()
        {
            MainActivity.Instance.RunOnUiThread(() =>
            {
                Invalidate();
            });
        }

        /// <summary>
        /// Runs on the timer thread. Rendering waits while any task runs, or while an online layer
        /// needs a login; mShowingLoginDlg keeps the dialog from being opened again on every tick.
        /// A pending request is claimed under the lock and rendered synchronously on this thread.
        /// </summary>
        private void OnRenderTimer(object aSource, ElapsedEventArgs aArgs)
        {
            if (IsTaskInProgress())
                return;

            OnlineRasterOverlay onlineRaster = Map.Instance.GetOnlineOverlayForLogin(false);
            if (onlineRaster != null)
            {
                if (!mShowingLoginDlg)
                {
                    mShowingLoginDlg = true;
                    ShowLoginDialog();
                }
                return;
            }

            bool startRenderingThread = false;
            lock (mRenderRequest.mLockObj)
            {
                // mQueued stops an overlapping tick from claiming the same request. Reset clears
                // it when RenderMap takes the snapshot.
                if (mRenderRequest.mRedraw && !mRenderRequest.mQueued)
                {
                    startRenderingThread = true;
                    mRenderRequest.mQueued = true;
                }
            }

            if (startRenderingThread)
            {
                RenderMap();
                return;
            }
        }

        /// <summary>
        /// The layer is looked up again on the UI thread to fill the prompt text.
        /// </summary>
        private void ShowLoginDialog()
        {
            MainActivity.Instance.RunOnUiThread(() =>
            {
                OnlineRasterOverlay onlineRaster = Map.Instance.GetOnlineOverlayForLogin(false);
                LoginDialog dlg = new LoginDialog(string.Format(Localization.GetString("fmt_enter_login_for_layer"), onlineRaster.GetDescription()), OnInputLoginComplete);
                dlg.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
            });
        }

        /// <summary>
        /// OK reloads the layer with the entered credentials. Cancel hides the layer, so
        /// GetOnlineOverlayForLogin stops returning it and timer rendering can continue. Either way
        /// the dialog flag is cleared and a full render is queued.
        /// </summary>
        private void OnInputLoginComplete(LoginDialog.ReturnCode aCode, string aUserName, string aPassword)
        {
            OnlineRasterOverlay onlineRaster = Map.Instance.GetOnlineOverlayForLogin(false);

            if (aCode == LoginDialog.ReturnCode.OK)
            {
                onlineRaster.Reload(aUserName, aPassword);
            }
            else // user canceled
            {
                // Disable online layer so we can get on with life
                onlineRaster.SetHidden(true);
            }

            mShowingLoginDlg = false;
            RedrawNeeded(true, false, true);
        }

        /// <summary>
        /// mRenderInProgress stops new timer renders until this returns. mRenderMapComplete stays
        /// false unless a bitmap is produced, which keeps the spinner visible.
        /// </summary>
        private void RenderMap()
        {
            mRenderInProgress = true;
            mRenderMapComplete = false;

            bool redraw = false;
            bool fullRender = false;
            bool deviceRotated = false;
            bool refreshView = false;

            // Flags are copied and reset under the lock, so requests arriving during the render
            // stay set for a later tick.
            lock (mRenderRequest.mLockObj)
            {
                redraw = mRenderRequest.mRedraw;
                fullRender = mRenderRequest.mFullRender;
                deviceRotated = mRenderRequest.mDeviceRotated;
                refreshView = mRenderRequest.mRefreshView;

                mRenderRequest.Reset();
            }

            // Do Rendering here if no-redraw not set
            if (!mNoRedraw)
            {
                if (Map.Instance.IsDataLoaded())
                {
                    // slight delay after rotation so we get confirmed width/height;
                    // on some devices the post orientation redraw had stale values
                    if (deviceRotated)
                        System.Threading.Thread.Sleep(100);

                    // double check that full render is set if everything was dumped out of queue -- a few things wouldn't show up right
                    if (!redraw)
                        fullRender = true;

                    // During a gesture nothing is rendered; the request is still used up, and
                    // DrawMap transforms the old bitmap. EndPan and EndZoom queue the full render
                    // that follows.
                    if (!mPanInProgress && !mZoomInProgress)
                    {
                        // The context matches this view's current size. The bitmap is taken from
                        // it inside the using block, before disposal, and replaces the old one
                        // under mMapImageLock.
                        using (GraphicsContextAndroid gc = new GraphicsContextAndroid(Width, Height))
                        {
                            // Render the entire buffer
                            Map.Instance.Render(gc, fullRender, refreshView);
                            lock (mMapImageLock)
                            {
                                mMapImage?.Dispose();
                                mMapImage = gc.ToAndroidGraphicsBitmap();
                            }
                            mRenderMapComplete = true;
                        }
                    }
                }

                // The invalidate is posted even without loaded data, so OnDraw can switch to the
                // start view.
                RequestDraw();
            }

            mRenderInProgress = false;
        }

        /// <summary>
        /// During a gesture the canvas is translated, then scaled, which together with ChangeZoom's
        /// pan keeps the pinch focus fixed. Otherwise pan, scale and center return to identity, so
        /// a committed gesture leaves no leftover transform. Save and Restore keep the changes
        /// local to this draw.
        /// </summary>
        private void DrawMap(Canvas aCanvas)
        {
            // Handle pan/zoom here
            aCanvas.Save();
            if (mPanInProgress || mZoomInProgress)
            {
                aCanvas.Translate((float)mPanPos.X, (float)mPanPos.Y);
                aCanvas.Scale((float)mZoomScale, (float)mZoomScale);
            }
            else
            {
                mPanPos = new Point2Dd();
                mZoomScale = 1.0;
                mZoomCenter = new Point2Dd();
            }

            lock (mMapImageLock)
            {
                if (mMapImage != null)
                {
                    Matrix matrix = new Matrix();
                    aCanvas.DrawBitmap(mMapImage, matrix, null);
                }
            }

            aCanvas.Restore();
        }

        /// <summary>
        /// Only PDF files get an options dialog. Any other format continues at once with null
        /// options. While the dialog is open, OnDraw skips drawing.
        /// </summary>
        void GetImportOptions()
        {
            ImportOptionsView dlg = null;
            if (FormatUtils.GetFormat(mPendingImportInfo.mFilename) == FormatUtils.Format.PDF)
            {
                dlg = new GeoPDFImportOptionsView(mPendingImportInfo.mFilename, OnGetImportOptionsComplete);
            }

            if (dlg != null)
            {
                dlg.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
                dlg.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
                mImportOptionsShowing = true;
                dlg.ShowAtLocation(dlg.ContentView, GravityFlags.NoGravity, 0, 0);
            }
            else
            {
                OnGetImportOptionsComplete(ImportOptionsView.ReturnCode.OK, null);
            }
        }

        /// <summary>
        /// Cancel leaves the pending filename unused and loads nothing. OK stores the options and
        /// starts the load.
        /// </summary>
        void OnGetImportOptionsComplete(ImportOptionsView.ReturnCode aCode, ImportOptions aOptions)
        {
            mImportOptionsShowing = false;
            if (aCode == ImportOptionsView.ReturnCode.OK)
            {
                mPendingImportInfo.mImportOptions = aOptions;
                StartFileLoad();
            }
        }

        /// <summary>
        /// The embedded license of each file is checked before loading; a failed check shows a
        /// dialog and no task starts. Location display is switched Off in both cases.
        /// </summary>
        private void StartFileLoad()
        {
            if (LicenseUtils.IsEmbeddedLicenseValid(mPendingImportInfo.mFilename))
            {
                mRenderActivitySpinner.Visibility = ViewStates.Invisible;
                mLoadTaskInProgress = true;
                Task.Run(() =>
                {
                    LoadFileTask(mPendingImportInfo.mFilename, mPendingImportInfo.mImportOptions);
                });
            }
            else
            {
                MessageDialog dlg = new MessageDialog(Localization.GetString("cannot_load_package"),
                                                      Localization.GetString("invalid_gm_license"),
                                                      MessageDialog.Type.OK,
                                                      false);
                dlg.Show();
            }

            SetLocationDisplayMode(MainView.LocationDisplayMode.Off);
            UpdateLocationDisplay();
        }

        /// <summary>
        /// Runs on a worker thread. mNoRedraw suspends drawing until the UI block below clears it.
        /// The startup file is the only one opened read-only. Initial zoom: the file's own bounds
        /// when given, otherwise 2.0 for the startup file or 0.9 for others, stored as both current
        /// and start scale.
        /// </summary>
        private void LoadFileTask(string aFilename, ImportOptions aOptions)
        {
            mLoadTaskInProgress = true;
            mNoRedraw = true;
            InitializePanZoomState();

            bool isGettingStarted = (aFilename.CompareTo(GetStartupFilename()) == 0);
            mReadOnly = isGettingStarted;

            Rectangle2Dd initialViewBounds = new Rectangle2Dd();
            bool isSuccess = Map.Instance.LoadFile(aFilename, aOptions, ref initialViewBounds);

            // View setup and dialogs run on the UI thread; the full render follows whether or not
            // the load succeeded.
            MainActivity.Instance.RunOnUiThread(() =>
            {
                if (isSuccess)
                {
                    if (!initialViewBounds.IsEmpty())
                    {
                        Map.Instance.ZoomToBounds(initialViewBounds);
                    }
                    else if (isGettingStarted)
                    {
                        mZoomScale = 2.0;
                        mBeginZoomScale = mZoomScale;
                        Map.Instance.ChangeZoom(mZoomScale);
                    }
                    else
                    {
                        mZoomScale = 0.9;
                        mBeginZoomScale = mZoomScale;
                        Map.Instance.ChangeZoom(mZoomScale);
                    }
                }   

                HideStartView();
                UpdateTitle();

                mNoRedraw = false;
                RedrawNeeded(true, false, true); // trigger full map redraw

                if (!isSuccess)
                {
                    MessageDialog dlg = new MessageDialog(Localization.GetString("core_title_error"),
                                                          Localization.GetString("failed_to_load_map_file"),
                                                          MessageDialog.Type.OK,
                                                          false);
                    dlg.Show();
                }
            });

            // Cleared as soon as the UI block is posted. Timer renders may resume then, while
            // mNoRedraw keeps them from drawing until that block runs.
            mLoadTaskInProgress = false;
        }

        /// <summary>
        /// Runs on a worker thread. A non-writable target never reaches the core export; instead a
        /// message explains whether the file is read-only or the folder is not writable.
        /// </summary>
        private void ExportTask(string aFilename, ExportOptions aOptions, OverlayList aOverlays)
        {
            mExportTaskInProgress = true;
            if (FileSysUtils.IsFileWriteable(aFilename))
            {
                bool isSuccess = Map.Instance.Export(aFilename, aOptions, aOverlays, false);
                if (isSuccess)
                {
                    MainActivity.Instance.RunOnUiThread(() =>
                    {
                        // Stored for OnLoadSavedAsConfirm. The offer to open the saved file
                        // appears only when it differs, case-insensitively, from the loaded one.
                        mLastSavedFilename = aFilename;

                        if (string.Compare(Map.Instance.GetCurrentFilename(), aFilename, true) != 0)
                        {
                            MessageDialog dlg = new MessageDialog(Localization.GetString("save_as_success"),
                                                                  Localization.GetString("load_saved_file"),
                                                                  MessageDialog.Type.YesNo,
                                                                  false,
                                                                  0,
                                                                  OnLoadSavedAsConfirm);
                            dlg.Show();
                        }

                    });
                }
                else
                {
                    MainActivity.Instance.RunOnUiThread(() =>
                    {
                        MessageDialog dlg = new MessageDialog(Localization.GetString("core_title_error"),
                                                              Localization.GetString("failed_to_export_map"),
                                                              MessageDialog.Type.OK,
                                                              false);
                        dlg.Show();
                    });
                }
            }
            else
            {
                MainActivity.Instance.RunOnUiThread(() =>
                {
                    string filePath = FileSysUtils.GetFilePath(aFilename);
                    string packageName = MainActivity.Instance.PackageName;
                    // The app-specific folder test looks for the package name anywhere in the
                    // path. Outside such folders the message adds a hint naming the package.
                    bool isAppFolder = (filePath.IndexOf(packageName) != -1);

                    string msg = "";
                    if (FileSysUtils.FileExists(aFilename))
                    {
                        msg = Localization.GetString("file_read_only");
                    }
                    else
                    {
                        msg = Localization.GetString("folder_not_writeable");
                    }

                    // info on app specific folders
                    if (!isAppFolder)
                    {
                        msg += String.Format(Localization.GetString("fmt_suggest_app_specific_folder"), packageName);
                    }

                    MessageDialog dlg = new MessageDialog(
                        Localization.GetString("core_title_warning"), msg, 
                        MessageDialog.Type.OK, false);
                    dlg.Show();
                });
            }
            mExportTaskInProgress = false;
        }

        /// <summary>
        /// On Yes, the current map is unloaded and the exported file goes through the normal load
        /// path, including options and license check.
        /// </summary>
        private void OnLoadSavedAsConfirm(MessageDialog.ReturnCode aCode, int aInstance)
        {
            if (aCode == MessageDialog.ReturnCode.Yes)
            {
                // close, and load new file
                UnloadFile();
                LoadFile(mLastSavedFilename);
            }
        }

        /// <summary>
        /// The saved source is added to the stored list in the XML file, which is loaded, appended
        /// and written back. An error appears only when saving succeeded but the list could not be
        /// written; a failed SaveData shows nothing here.
        /// </summary>
        private void OnSaveDataComplete(bool aSuccess, OnlineDataSource aSource)
        {
            MainActivity.Instance.RunOnUiThread(() =>
            {
                bool ok = false;
                if (aSuccess && aSource != null)
                {
                    string fileName = FileSysUtils.GetSavedOnlineDataSourceFilename();
                    OnlineDataSourceList savedSources = new OnlineDataSourceList();
                    savedSources.LoadFromXmlFile(fileName, OnlineDataSource.SubType.Saved);
                    savedSources.AddSavedSource(aSource);
                    ok = savedSources.SaveToXmlFile(fileName, false, false, true);
                }

                if (aSuccess && !ok)
                {
                    MessageDialog dlg = new MessageDialog(Localization.GetString("core_title_error"),
                                                          Localization.GetString("failed_to_save_online_imagery"),
                                                          MessageDialog.Type.OK,
                                                          false);
                    dlg.Show();
                }
            });
        }

        /// <summary>
        /// The title shows the file name without path when configured; otherwise, or with no file
        /// loaded, it is cleared.
        /// </summary>
        private void UpdateTitle()
        {
            string filename = Map.Instance.GetCurrentFilename();
            if (Map.Configuration.ShowFilename && !string.IsNullOrEmpty(filename))
            {
                MainActivity.Instance.UpdateTitle(FileSysUtils.GetFileName(filename, true));
            }
            else
            {
                MainActivity.Instance.UpdateTitle(string.Empty);
            }
        }

        /// <summary>
        /// The mode sets the base visibility; the GPS marker also needs a valid fix. Overrides
        /// follow: always-show GPS info and the compass apply only while the start view is hidden,
        /// measuring forces crosshair and info, and averaging forces info.
        /// </summary>
        private void ShowLocationDisplayViews(bool aGpsLocValid)
        {
            bool showGpsLocDisp = false;
            bool showCrosshairLocDisp = false;
            bool showCoordinateInfo = false;
            bool showCompass = false;

            switch (mLocationDisplayMode)
            {
                case MainView.LocationDisplayMode.Off:
                    showGpsLocDisp = false;
                    showCrosshairLocDisp = false;
                    showCoordinateInfo = false;
                    break;
                case MainView.LocationDisplayMode.GPS:
                    showGpsLocDisp = aGpsLocValid;
                    showCrosshairLocDisp = false;
                    showCoordinateInfo = Map.Configuration.ShowCoordinates;
                    break;
                case MainView.LocationDisplayMode.Crosshair:
                    showGpsLocDisp = false;
                    showCrosshairLocDisp = true;
                    showCoordinateInfo = Map.Configuration.ShowCoordinates;
                    break;
                case MainView.LocationDisplayMode.GpsAndCrosshair:
                    showGpsLocDisp = aGpsLocValid;
                    showCrosshairLocDisp = true;
                    showCoordinateInfo = Map.Configuration.ShowCoordinates;
                    break;
                case MainView.LocationDisplayMode.GpsCentered:
                    showGpsLocDisp = aGpsLocValid;
                    showCrosshairLocDisp = false;
                    showCoordinateInfo = Map.Configuration.ShowCoordinates;
                    break;
                default:
                    exc.Assert(false);
                    break;
            }

            if (Map.Configuration.AlwaysShowGpsInfo && !IsStartViewShowing())
            {
                showCoordinateInfo = true;
            }

            if (MeasureController_IsActive())
            {
                showCrosshairLocDisp = true;
                showCoordinateInfo = true;
            }

            if (GpsAverageController_IsActive())
            {
                showCoordinateInfo = true;
            }

            if (Map.Configuration.ShowCompass && !IsStartViewShowing())
            {
                showCompass = true;
            }

            if (showGpsLocDisp)
            {
                mGpsLocationViewOverlay.Show();
            }
            else
            {
                mGpsLocationViewOverlay.Hide();
            }

            if (showCrosshairLocDisp)
            {
                mCrosshairViewOverlay.Show();
            }
            else
            {
                mCrosshairViewOverlay.Hide();
            }

            if (showCoordinateInfo)
            {
                mCoordinateInfoViewOverlay.Show();
            }
            else
            {
                mCoordinateInfoViewOverlay.Hide();
            }

            if (showCompass)
            {
                mCompassViewOverlay.Show();
            }
            else
            {
                mCompassViewOverlay.Hide();
            }
        }

        /// <summary>
        /// Only the purchase choice opens the purchase view, which fills the display below the
        /// status bar.
        /// </summary>
        private void OnShowPurchaseProModuleView(ProModulePopupAd.ReturnCode aCode)
        {
            if (aCode == ProModulePopupAd.ReturnCode.Purchase)
            {
                ProModulePurchaseView dlg = new ProModulePurchaseView(OnShowPurchaseProModulePageComplete);
                int topPadding = MainActivity.Instance.GetStatusBarHeight();
                dlg.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
                dlg.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - topPadding;
                dlg.ShowAtLocation(dlg.ContentView, GravityFlags.NoGravity, 0, topPadding);
            }
        }

        /// <summary>
        /// A newly valid license redraws the start view so its pro-only content updates.
        /// </summary>
        private void OnShowPurchaseProModulePageComplete()
        {
            if (ProModule.IsLicenseValid())
            {
                RedrawStartView();
            }
        }
        #endregion

        #region Member Variables

        /// <summary>
        /// Modes for the GPS marker and screen-center crosshair; GpsCentered also pans to the fix
        /// when selected.
        /// </summary>
        public enum LocationDisplayMode
        {
            Off,
            GPS,
            Crosshair,
            GpsAndCrosshair,
            GpsCentered
        }

        // overlays
        InfoViewOverlay mCoordinateInfoViewOverlay;
        CrosshairViewOverlay mCrosshairViewOverlay;
        GpsLocationViewOverlay mGpsLocationViewOverlay;
        CompassViewOverlay mCompassViewOverlay;
        ShortcutBarOverlay mShortcutBarOverlay;
        ScaleViewOverlay mScaleViewOverlay;
        /// <summary>
        /// Non-null exactly while the start view is shown; IsStartViewShowing tests this.
        /// </summary>
        StartViewOverlay mStartViewOverlay;

        /// <summary>
        /// Shown on full render requests and hidden by OnDraw after a completed render.
        /// </summary>
        ProgressBar mRenderActivitySpinner;

        // gesture detectors handle pan and zoom
        GestureDetector mGestureDetector;
        ScaleGestureDetector mScaleDetector;
        // pan and zoom state properties
        bool mPanInProgress;
        /// <summary>
        /// Canvas translation in pixels for the current gesture; it is also the pan total sent to
        /// the core.
        /// </summary>
        Point2Dd mPanPos;
        bool mZoomInProgress;
        /// <summary>
        /// Pinch focus in viewport pixels, used for the live pan in ChangeZoom and the final shift
        /// in EndZoom.
        /// </summary>
        Point2Dd mZoomCenter;
        /// <summary>
        /// The core's zoom scale when the gesture began; EndZoom's ratio compares against it.
        /// </summary>
        double mBeginZoomScale;
        /// <summary>
        /// Total scale of the current gesture, where 1.0 means unchanged. It is sent to the core
        /// and used as the canvas scale.
        /// </summary>
        double mZoomScale;
        // rendering
        Bitmap mMapImage;
        /// <summary>
        /// Guards mMapImage between the render thread, which replaces it, and OnDraw, which blits
        /// it.
        /// </summary>
        object mMapImageLock;
        LocationDisplayMode mLocationDisplayMode;
        // render request timer
        Timer mRenderTimer;
        /// <summary>
        /// Holds pending redraw flags. RedrawNeeded writes them and the render timer claims them,
        /// always under its mLockObj.
        /// </summary>
        RenderRequest mRenderRequest;  // multithreading support
        ImportInfo mPendingImportInfo;
        string mLastSavedFilename;
        TerrainUtils.CutAndFillResult mCutAndFillResult;
        /// <summary>
        /// True only while the startup file is loaded; Export will not overwrite that file.
        /// </summary>
        bool mReadOnly;
        /// <summary>
        /// Set during a file load so neither RenderMap nor OnDraw draws the map.
        /// </summary>
        bool mNoRedraw;
        bool mLoadTaskInProgress;
        bool mExportTaskInProgress;
        bool mCreatePicturePointsTaskInProgress;
        bool mRenderInProgress;
        /// <summary>
        /// True once a render produced a bitmap; OnDraw hides the spinner only then.
        /// </summary>
        bool mRenderMapComplete;
        bool mShowingLoginDlg;
        /// <summary>
        /// Allows one out-of-mesh warning per GPS auto-create session.
        /// </summary>
        bool mShowGpsAutoCreateBoundsError;
        bool mMapMenuShowing;
        bool mConfigShowing;
        bool mImportOptionsShowing;
        bool mIsInitialDrawComplete;
        /// <summary>
        /// Limits the pro module ad to one showing per run of this view.
        /// </summary>
        bool mShowPurchaseProPopupAd;

        #endregion

        #region Nested Classes

        /// <summary>
        /// Pending redraw state shared between callers and the render timer. Full and rotation
        /// flags stay set, and mQueued marks that a tick has claimed the request.
        /// </summary>
        class RenderRequest
        {
            public RenderRequest()
            {
                mLockObj = new object();
                Reset();
            }

            /// <summary>
            /// Returns to the idle state. mRefreshView goes back to true, so a request that does
            /// not pass false refreshes the view.
            /// </summary>
            public void Reset()
            {
                mRedraw = false;
                mQueued = false;  // indicates request is queued
                mFullRender = false;
                mDeviceRotated = false;
                mRefreshView = true;
            }

            public object mLockObj;
            public bool mRedraw;
            public bool mQueued;
            public bool mFullRender;
            public bool mDeviceRotated;
            public bool mRefreshView;
        };

        /// <summary>
        /// Keeps the filename and the options chosen for it while the options dialog is open,
        /// between LoadFile and StartFileLoad.
        /// </summary>
        class ImportInfo
        {
            public ImportInfo()
            {
                Initialize(string.Empty);
            }

            public void Initialize(string aFilename)
            {
                mFilename = aFilename;
                mImportOptions = null;
            }

            public string mFilename;
            public ImportOptions mImportOptions;
        }

        #endregion
    }
}

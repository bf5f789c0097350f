/*
 * Turns map taps and GPS fixes into new point, line and area features, or selects an existing
 * feature so it can be edited. Two settings decide what a tap does: the active tool (none, select,
 * point, line, area) and the create mode (manual tap, GPS tap, GPS auto by distance or time,
 * strike and dip). Collected vertices build up in mPoints, and GPS elevations build up beside them
 * in mElevs; the completion methods pass both lists to Map.Instance and then set them to null.
 * Changing the tool, activating or deactivating all go through InitializeToolState, which drops
 * pending vertices, dip values and the selection. An automatic GPS run goes BeginGpsAutoCreate,
 * then AddGpsAutoLocation once per fix, then CompleteGpsAutoCreate.
 */
namespace WelvaZo.Core;

public class FeatureEditController : Controller
{
    public FeatureEditController()
    {
        mCreateMode = CreateMode.ManualTap;
        // InitializeToolState leaves the tool at None, so taps and drawing do nothing until a
        // Set...Enabled call or Activate picks a tool.
        InitializeToolState();
    }

    #region Select Tool
    public bool IsSelectEnabled()
    {
        return (mActiveTool == Tool.Select);
    }

    public void SetSelectEnabled()
    {
        // Resetting first drops any half-built feature and the current selection whenever the user
        // switches tools. The create mode is not part of that reset, so it carries over to the new
        // tool.
        InitializeToolState();

        mActiveTool = Tool.Select;
    }
    #endregion // #region Select Tool

    #region Point Create Tool
    public bool IsCreatePointEnabled()
    {
        return (mActiveTool == Tool.CreatePoint);
    }

    public void SetCreatePointEnabled()
    {
        // Same reset as the other tool setters, so no vertices from a previous line or area are
        // left behind.
        InitializeToolState();

        mActiveTool = Tool.CreatePoint;
    }
    #endregion // #region Point Create Tool

    #region Line Create Tool
    public bool IsCreateLineEnabled()
    {
        return (mActiveTool == Tool.CreateLine);
    }

    public void SetCreateLineEnabled()
    {
        // Starts the line with an empty vertex list.
        InitializeToolState();

        mActiveTool = Tool.CreateLine;
    }
    #endregion // #region Line Create Tool

    #region Area Create Tool
    public bool IsCreateAreaEnabled()
    {
        return (mActiveTool == Tool.CreateArea);
    }

    public void SetCreateAreaEnabled()
    {
        // Starts the area with an empty vertex list.
        InitializeToolState();

        mActiveTool = Tool.CreateArea;
    }
    #endregion // #region Area Create Tool

    #region Disable Active Tool
    public void DisableActiveTool()
    {
        // With Tool.None, OnSingleTap and PostDraw do nothing and OnDoubleTap falls to its default
        // case.
        InitializeToolState();

        mActiveTool = Tool.None;
    }
    #endregion // #region Disable Active Tool

    #region Manual Tap Create Mode
    public bool IsManualTapCreateModeEnabled()
    {
        return (mCreateMode == CreateMode.ManualTap);
    }

    /// <summary>
    /// Mode setters do not touch mPoints or mElevs. Vertices collected so far stay pending and are
    /// completed under whichever mode is current at completion time.
    /// </summary>
    public void SetManualTapCreateModeEnabled()
    {
        mCreateMode = CreateMode.ManualTap;
    }
    #endregion // #region Manual Tap Create Mode

    #region GPS Tap Create Mode
    public bool IsGpsTapCreateModeEnabled()
    {
        return (mCreateMode == CreateMode.GpsTap);
    }

    public void SetGpsTapCreateModeEnabled()
    {
        // mIsSimultaneousPointCreate keeps its previous value here; only the two auto setters and
        // InitializeToolState change it.
        mCreateMode = CreateMode.GpsTap;
    }
    #endregion // #region GPS Tap Create Mode

    #region GPS Auto Distance Create Mode
    public bool IsGpsAutoDistanceCreateModeEnabled()
    {
        return (mCreateMode == CreateMode.GpsAutoDistance);
    }

    /// <summary>
    /// When aIsSimultaneousPointCreate is true, a single tap during the automatic run creates a
    /// separate GPS point at once through CreateImmediateGpsPoint. It does not add a vertex to the
    /// run.
    /// </summary>
    public void SetGpsAutoDistanceCreateModeEnabled(bool aIsSimultaneousPointCreate)
    {
        mCreateMode = CreateMode.GpsAutoDistance;
        mIsSimultaneousPointCreate = aIsSimultaneousPointCreate;
    }
    #endregion // #region GPS Auto Distance Create Mode

    #region GPS Auto Time Create Mode
    public bool IsGpsAutoTimeCreateModeEnabled()
    {
        return (mCreateMode == CreateMode.GpsAutoTime);
    }

    public void SetGpsAutoTimeCreateModeEnabled(bool aIsSimultaneousPointCreate)
    {
        // Same flag rule as the distance mode; only the trigger for each fix differs, and that is
        // handled by the caller of AddGpsAutoLocation.
        mCreateMode = CreateMode.GpsAutoTime;
        mIsSimultaneousPointCreate = aIsSimultaneousPointCreate;
    }
    #endregion // #region GPS Auto Time Create Mode

    #region Strike and Dip Create Mode
    public bool IsStrikeAndDipCreateModeEnabled()
    {
        return (mCreateMode == CreateMode.StrikeAndDip);
    }

    public void SetStrikeAndDipCreateModeEnabled()
    {
        // Only the point tool adds vertices in this mode. For line and area tools, OnSingleTap
        // adds nothing here and creates an immediate GPS point only if mIsSimultaneousPointCreate
        // is still set.
        mCreateMode = CreateMode.StrikeAndDip;
    }
    #endregion // #region Strike and Dip Create Mode

    #region Selected Feature
    public bool IsFeatureSelected()
    {
        return (mSelectedFeature != null);
    }

    public Feature GetSelectedFeature()
    {
        return mSelectedFeature;
    }

    public void ClearSelectedFeature()
    {
        // Clears the feature's own selected flag before dropping the reference, so it no longer
        // renders as selected. Does nothing when no feature is selected.
        if (mSelectedFeature != null)
        {
            mSelectedFeature.SetSelected(false);
            mSelectedFeature = null;
        }
    }
    #endregion // #region Selected Feature

    #region Feature Vertices
    public bool IsFeatureCreatePending()
    {
        // A null list and an empty list both count as nothing pending.
        return ((mPoints != null) && (mPoints.Count > 0));
    }

    public int GetNumberPendingFeatureVertices()
    {
        if (mPoints != null)
        {
            return mPoints.Count;
        }
        else
        {
            return 0;
        }
    }
    #endregion // #region Feature Vertices

    #region Create GPS Auto Points/Lines/Areas
    public void BeginGpsAutoCreate()
    {
        // Valid only with an auto mode and one of the three create tools; any other combination
        // trips the assertion.
        if (((mCreateMode == CreateMode.GpsAutoDistance) || (mCreateMode == CreateMode.GpsAutoTime)) && ((mActiveTool == Tool.CreatePoint) || (mActiveTool == Tool.CreateLine) || (mActiveTool == Tool.CreateArea)))
        {
            // Starts the run with no vertices, discarding anything pending from before.
            mPoints = null;
            mElevs = null;
        }
        else
        {
            exc.Assert(false);
        }
    }

    public bool AddGpsAutoLocation(GpsLocation aLocationGPS)
    {
        bool added = false;
        // Fixes that arrive in the wrong mode or tool are ignored and reported as not added.
        if (((mCreateMode == CreateMode.GpsAutoDistance) || (mCreateMode == CreateMode.GpsAutoTime)) && ((mActiveTool == Tool.CreatePoint) || (mActiveTool == Tool.CreateLine) || (mActiveTool == Tool.CreateArea)))
        {
            // Returns false when the projection fails. In auto modes AddPointGPS shows no dialog
            // for that, so a lost fix is only reported to the caller.
            added = AddPointGPS(aLocationGPS);
        }
        return added;
    }

    public void CompleteGpsAutoCreate()
    {
        // With Select or None nothing is created and the pending lists are left as they are.
        switch (mActiveTool)
        {
        case Tool.None:
        case Tool.Select:
            {
                break;
            }
        case Tool.CreatePoint:
            {
                // The point tool turns every collected fix into its own point feature.
                CompleteGpsAutoPointFeatures();
                break;
            }
        case Tool.CreateLine:
            {
                // Lines and areas reuse the tap-mode completion, so the same minimum vertex counts
                // apply.
                CompleteGpsAutoLineFeature();
                break;
            }
        case Tool.CreateArea:
            {
                CompleteGpsAutoAreaFeature();
                break;
            }
        }
    }
    #endregion // #region Create GPS Auto Points/Lines/Areas

    #region Finish/Undo Feature
    public void CompleteFeature()
    {
        switch (mActiveTool)
        {
        case Tool.None:
        case Tool.Select:
        // Point features are created on the tap itself in OnSingleTap, so there is nothing left to
        // finish here.
        case Tool.CreatePoint:
            {
                // N/A
                break;
            }
        case Tool.CreateLine:
            {
                CompleteLineFeature();
                break;
            }
        case Tool.CreateArea:
            {
                CompleteAreaFeature();
                break;
            }
        }
    }

    public void UndoVertex()
    {
        // Applies only while drawing lines or areas. Removing the last entry from both lists keeps
        // vertex i paired with elevation i.
        if ((mActiveTool == Tool.CreateLine) || (mActiveTool == Tool.CreateArea))
        {
            if ((mPoints != null) && (mPoints.Count > 0))
            {
                mPoints.RemoveAt(mPoints.Count - 1);
            }

            // In manual tap mode mElevs stays null, so only mPoints shrinks.
            if ((mElevs != null) && (mElevs.Count > 0))
            {
                mElevs.RemoveAt(mElevs.Count - 1);
            }
        }
    }
    #endregion // #region Finish/Undo Feature

    public override void Activate()
    {
        // Activation always starts in Select tool with ManualTap mode, whatever was set before.
        InitializeToolState();

        mActiveTool = Tool.Select;
        mCreateMode = CreateMode.ManualTap;

        base.Activate();
    }

    public override void Deactivate()
    {
        // Discards pending vertices and the selection and sets the tool to None; the create mode
        // is kept.
        InitializeToolState();

        base.Deactivate();
    }

    public override void OnSingleTap(Point2Di aScreenPos)
    {
        switch (mActiveTool)
        {
        case Tool.None:
            {
                // N/A
                break;
            }
        case Tool.Select:
            {
                // Worked case: the first tap on feature A selects it (old null, new A, no dialog).
                // A second tap on A clears and reselects A, old equals new, so the edit dialog
                // opens. Two taps on empty map leave both values null; EditFeature is still called
                // but does nothing.
                Feature oldSelectedFeature = mSelectedFeature;
                SelectFeature(aScreenPos);
                if (oldSelectedFeature == mSelectedFeature)
                {
                    EditFeature();
                }
                break;
            }
        case Tool.CreatePoint:
            {
                // In tap modes each tap is a complete point: one vertex is added and completed at
                // once. If the GPS or projection step fails, CompletePointFeature finds no vertex
                // and just clears the lists.
                if ((mCreateMode == CreateMode.ManualTap) || (mCreateMode == CreateMode.GpsTap) || (mCreateMode == CreateMode.StrikeAndDip))
                {
                    AddVertex(aScreenPos);
                    CompletePointFeature();
                }
                else if (mIsSimultaneousPointCreate)
                {
                    // In auto modes a tap never adds to the automatic run's vertex list.
                    CreateImmediateGpsPoint();
                }

                break;
            }
        case Tool.CreateLine:
        case Tool.CreateArea:
            {
                // Each tap adds one vertex. The shape is finished by a double tap or by
                // CompleteFeature.
                if ((mCreateMode == CreateMode.ManualTap) || (mCreateMode == CreateMode.GpsTap))
                {
                    AddVertex(aScreenPos);
                }
                else if (mIsSimultaneousPointCreate)
                {
                    CreateImmediateGpsPoint();
                }

                break;
            }
        }
    }

    public override void OnDoubleTap(Point2Di aScreenPos)
    {
        switch (mActiveTool)
        {
        case Tool.CreateLine:
            {
                // Double tap finishes only shapes built from taps; automatic runs finish through
                // CompleteGpsAutoCreate.
                if ((mCreateMode == CreateMode.ManualTap) || (mCreateMode == CreateMode.GpsTap))
                {
                    CompleteLineFeature();
                }
                break;
            }
        case Tool.CreateArea:
            {
                if ((mCreateMode == CreateMode.ManualTap) || (mCreateMode == CreateMode.GpsTap))
                {
                    CompleteAreaFeature();
                }
                break;
            }
        default:
            {
                // N/A - not a draw tool
                break;
            }
        }
    }

    public override void PostDraw(IGraphicsContext aGC)
    {
        // Each tool draws its own overlay: the selection for Select, and the pending vertices for
        // the create tools.
        switch (mActiveTool)
        {
        case Tool.None:
            {
                // N/A
                break;
            }
        case Tool.Select:
            {
                DrawSelectedFeature(aGC);
                break;
            }
        case Tool.CreatePoint:
            {
                DrawPendingPoints(aGC);
                break;
            }
        case Tool.CreateLine:
            {
                DrawPendingLine(aGC);
                break;
            }
        case Tool.CreateArea:
            {
                DrawPendingArea(aGC);
                break;
            }
        }
    }


    /// <summary>
    /// Resets everything except the create mode. Clearing the selection goes through
    /// ClearSelectedFeature so the old feature's selected flag is also cleared.
    /// </summary>
    private void InitializeToolState()
    {
        mActiveTool = Tool.None;
        mIsSimultaneousPointCreate = false;
        mPoints = null;
        mElevs = null;
        mDipAzimuthRad = 0.0;
        mDipRad = 0.0;

        ClearSelectedFeature();
    }

    private void SelectFeature(Point2Di aScreenPos)
    {
        // Clearing first means a tap on empty space, or on a feature whose parent is hidden,
        // leaves nothing selected.
        ClearSelectedFeature();

        Feature selFeature = Map.Instance.GetNearestFeature(aScreenPos, aSelectableOnly: true);
        if ((selFeature != null) && !selFeature.GetParent().IsHidden())
        {
            mSelectedFeature = selFeature;
            mSelectedFeature.SetSelected(true);
        }
    }

    private void EditFeature()
    {
        if (mSelectedFeature != null)
        {
            Map.Instance.ShowFeatureEditDlg(mSelectedFeature, aNewFeatureOverlay: null);
        }
    }

    private void AddVertex(Point2Di aScreenPos)
    {
        // Auto modes add nothing on a tap; their vertices arrive only through AddGpsAutoLocation.
        switch (mCreateMode)
        {
        case CreateMode.ManualTap:
            {
                AddVertexAtScreenPos(aScreenPos);
                break;
            }
        case CreateMode.GpsTap:
            {
                AddVertexAtGpsPos();
                break;
            }
        case CreateMode.StrikeAndDip:
            {
                AddVertexAtGpsPosWithStrikeAndDip();
                break;
            }
        case CreateMode.GpsAutoDistance:
        case CreateMode.GpsAutoTime:
        default:
            {
                break;
            }
        }
    }

    private void AddVertexAtScreenPos(Point2Di aScreenPos)
    {
        // Builds the screen position as a double point, then converts it in place to world
        // coordinates. No elevation is recorded, so a manual run keeps mElevs null.
        Point2Dd pt = new Point2Dd(aScreenPos.X, aScreenPos.Y);
        Map.CoordinateMapper.MapToWorld(ref pt);
        AddPoint2D(pt);
    }

    private void AddVertexAtGpsPos()
    {
        GpsLocation gpsLoc = new GpsLocation();
        // If there is no usable fix, the warning names a point or a vertex to match the tool, and
        // nothing is added.
        if (!Map.Instance.GetCurrentGpsLocation(ref gpsLoc))
        {
            if (mActiveTool == Tool.CreatePoint)
            {
                Map.Instance.ShowMessageDlg(Localization.GetString("core_title_warning"), Localization.GetString("core_point_not_added_gps_accuracy"));
            }
            else
            {
                Map.Instance.ShowMessageDlg(Localization.GetString("core_title_warning"), Localization.GetString("core_vertex_not_added_gps_accuracy"));
            }

            return;
        }

        AddPointGPS(gpsLoc);
    }

    private void AddVertexAtGpsPosWithStrikeAndDip()
    {
        GpsLocation gpsLoc = new GpsLocation();
        // The GPS fix is checked before orientation, so a missing fix is reported first.
        if (!Map.Instance.GetCurrentGpsLocation(ref gpsLoc))
        {
            Map.Instance.ShowMessageDlg(Localization.GetString("core_title_warning"), Localization.GetString("core_point_not_added_gps_accuracy"));

            return;
        }

        // The orientation is read straight into mDipAzimuthRad and mDipRad. CompletePointFeature
        // later passes these two fields with the point.
        if (!Map.Instance.GetCurrentGravitySensorData(ref mDipAzimuthRad, ref mDipRad))
        {
            Map.Instance.ShowMessageDlg(Localization.GetString("core_title_warning"), Localization.GetString("core_strike_and_dip_not_added_orientation"));

            return;
        }

        AddPointGPS(gpsLoc);
    }

    private void AddPoint2D(Point2Dd aPoint)
    {
        // The list is created lazily on the first vertex; it stays null until then.
        if (mPoints == null)
        {
            mPoints = new PolyPoint();
        }

        mPoints.Add(aPoint);
    }

    /// <summary>
    /// Each list is created when missing and both must stay the same length, so vertex i has elevation i.
    /// </summary>
    private void AddPoint3D(Point2Dd aPoint, float aElev)
    {
        if (mPoints == null)
        {
            mPoints = new PolyPoint();
        }

        if (mElevs == null)
        {
            mElevs = new ElevList();
        }

        // This holds only if every earlier vertex in the current list was also added through this
        // method.
        exc.Assert(mPoints.Count == mElevs.Count);
        mPoints.Add(aPoint);
        mElevs.Add(aElev);
    }

    private bool AddPointGPS(GpsLocation aLocationGPS)
    {
        // X holds longitude and Y holds latitude. They are projected in place into the global
        // projection before being stored.
        Point2Dd pt = new Point2Dd(aLocationGPS.mLongitude, aLocationGPS.mLatitude);
        if (!CoordinateTransforms.GlobalProjection.ProjectPointFromLatLon(ref pt.X, ref pt.Y))
        {
            // Only GpsTap warns the user; in auto modes the failure is reported just through the
            // false return.
            if (mCreateMode == CreateMode.GpsTap)
            {
                if (mActiveTool == Tool.CreatePoint)
                {
                    Map.Instance.ShowMessageDlg(Localization.GetString("core_title_warning"), Localization.GetString("core_point_not_added_gps_project"));
                }
                else
                {
                    Map.Instance.ShowMessageDlg(Localization.GetString("core_title_warning"), Localization.GetString("core_vertex_not_added_gps_project"));
                }
            }

            return false;
        }

        AddPoint3D(pt, aLocationGPS.mElevation);
        return true;
    }

    private PointList2Di GetScreenPoints()
    {
        // Always returns a list, empty when nothing is pending. The stored world points are copied
        // before mapping, so mPoints is not changed.
        PointList2Di screenPts = new PointList2Di();
        if (mPoints != null)
        {
            for (int i = 0; i < mPoints.Count; ++i) {
                Point2Dd pt = new Point2Dd(mPoints[i].X, mPoints[i].Y);
                Map.CoordinateMapper.MapToViewport(ref pt);
                // The casts truncate toward zero. For example, a viewport X of 12.9 becomes 12 and
                // -0.5 becomes 0.
                Point2Di scnPt = new Point2Di((int)pt.X, (int)pt.Y);
                screenPts.Add(scnPt);
            }
        }

        return screenPts;
    }

    private void DrawSelectedFeature(IGraphicsContext aGC)
    {
        if (mSelectedFeature != null)
        {
            mSelectedFeature.Render(aGC, null);

            // The distance line needs four conditions together: the ShowDistBearing setting, an
            // enabled GPS device, a valid license and a point feature.
            if (Map.Configuration.ShowDistBearing && Map.Instance.IsGpsDeviceEnabled() && ProModule.IsLicenseValid() && (mSelectedFeature.GetFeatureType() == Feature.FeatureType.ePoint))
            {
                // The feature-type check above is what ensures this cast gives a point feature.
                FeaturePoint pointFeature = mSelectedFeature as FeaturePoint;
                GpsLocation locGps = new GpsLocation();
                if (Map.Instance.GetCurrentGpsLocation(ref locGps))
                {
                    Point2Dd curLocGlobal = new Point2Dd(locGps.mLongitude, locGps.mLatitude);
                    if (CoordinateTransforms.GlobalProjection.ProjectPointFromLatLon(ref curLocGlobal.X, ref curLocGlobal.Y))
                    {
                        // Draw a line between the current location and the feature
                        PointList2Di pts = new PointList2Di();

                        Point2Dd pt1 = new Point2Dd(curLocGlobal.X, curLocGlobal.Y);
                        Map.CoordinateMapper.MapToViewport(ref pt1);
                        Point2Di scnPt1 = new Point2Di((int)pt1.X, (int)pt1.Y);
                        pts.Add(scnPt1);

                        Point2Dd pt2 = pointFeature.GetPositionGlobal();
                        Map.CoordinateMapper.MapToViewport(ref pt2);
                        Point2Di scnPt2 = new Point2Di((int)pt2.X, (int)pt2.Y);
                        pts.Add(scnPt2);

                        // A three-pixel yellow line is drawn first and a one-pixel black line over
                        // the same path, so the black line appears with a yellow outline.
                        UIFactory.Pen lineOutlinePen = new UIFactory.Pen(UIFactory.Pen.PenStyle.Solid, 3, Color.Yellow);
                        aGC.SelectPen(lineOutlinePen);
                        aGC.PolyLine(pts, closed: false);

                        UIFactory.Pen linePen = new UIFactory.Pen(UIFactory.Pen.PenStyle.Solid, 1, Color.Black);
                        aGC.SelectPen(linePen);
                        aGC.PolyLine(pts, closed: false);
                    }
                }
            }
        }
    }

    private void DrawPendingPoints(IGraphicsContext aGC)
    {
        // In tap modes the list is cleared on the same tap, so these dots mostly show the fixes
        // gathered during an automatic point run.
        PointList2Di screenPts = GetScreenPoints();
        foreach (Point2Di scrPt in screenPts)
        {
            IconFactory.DrawSymbol(aGC, scrPt, PointSymbolType.DotRed);
        }
    }

    private void DrawPendingLine(IGraphicsContext aGC)
    {
        PointList2Di screenPts = GetScreenPoints();
        // A single vertex is drawn as a dot, because a polyline needs two points.
        if (screenPts.Count == 1)
        {
            IconFactory.DrawSymbol(aGC, screenPts[0], PointSymbolType.DotYellow);
        }
        else if (screenPts.Count > 1)
        {
            UIFactory.Pen outlinePen = new UIFactory.Pen(UIFactory.Pen.PenStyle.Solid, 3, Color.Yellow);
            aGC.SelectPen(outlinePen);
            aGC.PolyLine(screenPts, closed: false);

            UIFactory.Pen linePen = new UIFactory.Pen(UIFactory.Pen.PenStyle.Solid, 1, Color.Black);
            aGC.SelectPen(linePen);
            aGC.PolyLine(screenPts, closed: false);
        }
    }

    private void DrawPendingArea(IGraphicsContext aGC)
    {
        PointList2Di screenPts = GetScreenPoints();
        if (screenPts.Count == 1)
        {
            IconFactory.DrawSymbol(aGC, screenPts[0], PointSymbolType.DotYellow);
        }
        else if (screenPts.Count > 1)
        {
            UIFactory.Pen outlinePen = new UIFactory.Pen(UIFactory.Pen.PenStyle.Solid, 3, Color.Yellow);
            aGC.SelectPen(outlinePen);
            aGC.PolyLine(screenPts, closed: false);

            UIFactory.Pen linePen = new UIFactory.Pen(UIFactory.Pen.PenStyle.Solid, 1, Color.Black);
            aGC.SelectPen(linePen);
            aGC.PolyLine(screenPts, closed: false);

            // Example: vertices A, B, C are drawn as the open polyline A-B-C. Then the closing
            // segment C-A is drawn with the black pen still selected, and the shape is filled with
            // a hatched red brush.
            if (screenPts.Count > 2)
            {
                PointList2Di closingPts = new PointList2Di();
                closingPts.Add(screenPts[screenPts.Count - 1]);
                closingPts.Add(screenPts[0]);

                aGC.PolyLine(closingPts, closed: false);

                UIFactory.Brush fillBrush = new UIFactory.Brush(UIFactory.Brush.BrushStyle.Hatched, Color.Red);
                aGC.SelectBrush(fillBrush);
                aGC.Polygon(screenPts);
            }
        }
    }

    private void CompletePointFeature()
    {
        // Exactly one vertex is required. A failed GPS or orientation read leaves the list null,
        // and then nothing is created.
        if ((mPoints != null) && (mPoints.Count == 1))
        {
            switch (mCreateMode)
            {
                case CreateMode.ManualTap:
                    {
                        Map.Instance.AddUserPointFeature(mPoints[0]);
                        break;
                    }
                case CreateMode.GpsTap:
                    {
                        // GpsTap opens the feature dialog for the new point; the auto modes below
                        // create the point without it.
                        Map.Instance.AddGpsPointFeature(mPoints[0], mElevs[0], bShowDlg: true);
                        break;
                    }
                case CreateMode.GpsAutoDistance:
                case CreateMode.GpsAutoTime:
                    {
                        Map.Instance.AddGpsPointFeature(mPoints[0], mElevs[0], bShowDlg: false);
                        break;
                    }
                case CreateMode.StrikeAndDip:
                    {
                        // Passes the dip values captured by AddVertexAtGpsPosWithStrikeAndDip.
                        Map.Instance.AddStrikeAndDipPointFeature(mPoints[0], mElevs[0], mDipAzimuthRad, mDipRad);
                        break;
                    }
                default:
                    {
                        exc.Assert(false);
                        break;
                    }
            }
        }

        // The lists are cleared whether or not a feature was created, so the next tap starts
        // fresh.
        mPoints = null;
        mElevs = null;
    }

    private void CompleteLineFeature()
    {
        // A line needs at least two vertices. With fewer, the vertices are discarded and no
        // feature is created.
        if ((mPoints != null) && (mPoints.Count > 1))
        {
            switch (mCreateMode)
            {
                case CreateMode.ManualTap:
                    {
                        // Manual lines pass only the vertices; the GPS modes below also pass the
                        // matching elevations.
                        Map.Instance.AddUserLineFeature(mPoints);
                        break;
                    }
                case CreateMode.GpsTap:
                case CreateMode.GpsAutoDistance:
                case CreateMode.GpsAutoTime:
                    {
                        Map.Instance.AddGpsLineFeature(mPoints, mElevs);
                        break;
                    }
                default:
                    {
                        exc.Assert(false);
                        break;
                    }
            }
        }

        mPoints = null;
        mElevs = null;
    }

    private void CompleteAreaFeature()
    {
        // An area needs at least three vertices. With fewer, it is discarded just as a short line
        // is.
        if ((mPoints != null) && (mPoints.Count > 2))
        {
            switch (mCreateMode)
            {
                case CreateMode.ManualTap:
                    {
                        Map.Instance.AddUserAreaFeature(mPoints);
                        break;
                    }
                case CreateMode.GpsTap:
                case CreateMode.GpsAutoDistance:
                case CreateMode.GpsAutoTime:
                    {
                        Map.Instance.AddGpsAreaFeature(mPoints, mElevs);
                        break;
                    }
                default:
                    {
                        exc.Assert(false);
                        break;
                    }
            }
        }

        mPoints = null;
        mElevs = null;
    }

    private void CompleteGpsAutoPointFeatures()
    {
        if ((mPoints != null) && (mPoints.Count > 0))
        {
            switch (mCreateMode)
            {
                case CreateMode.GpsAutoDistance:
                case CreateMode.GpsAutoTime:
                    {
                        // Fix i becomes a point built from mPoints[i] and mElevs[i]. This relies
                        // on both lists having been filled together through AddPoint3D.
                        for (int i = 0; i < mPoints.Count; ++i)
                        {
                            // Nota Bene: Always set bShowDlg = false because the
                            //  user cannot possibly enter the data before the next
                            //  point is added.
                            Map.Instance.AddGpsPointFeature(mPoints[i], mElevs[i], bShowDlg: false);
                        }
                        break;
                    }
                default:
                    {
                        exc.Assert(false);
                        break;
                    }
            }
        }

        mPoints = null;
        mElevs = null;
    }

    private void CompleteGpsAutoLineFeature()
    {
        // Shares the tap-mode line rules, including the two-vertex minimum and the final clear.
        CompleteLineFeature();
    }

    private void CompleteGpsAutoAreaFeature()
    {
        // Shares the tap-mode area rules, including the three-vertex minimum and the final clear.
        CompleteAreaFeature();
    }

    private void CreateImmediateGpsPoint()
    {
        GpsLocation gpsLoc = new GpsLocation();
        // This point never enters mPoints or mElevs, so an automatic run in progress is not
        // affected.
        if (!Map.Instance.GetCurrentGpsLocation(ref gpsLoc))
        {
            Map.Instance.ShowMessageDlg(Localization.GetString("core_title_warning"), Localization.GetString("core_point_not_added_gps_accuracy"));
            return;
        }

        Point2Dd pt = new Point2Dd(gpsLoc.mLongitude, gpsLoc.mLatitude);
        if (!CoordinateTransforms.GlobalProjection.ProjectPointFromLatLon(ref pt.X, ref pt.Y))
        {
            Map.Instance.ShowMessageDlg(Localization.GetString("core_title_warning"), Localization.GetString("core_point_not_added_gos_project"));
            return;
        }
        // Projection failure returns early, so only a successfully projected fix becomes a
        // feature, created with its dialog shown.
        Map.Instance.AddGpsPointFeature(pt, gpsLoc.mElevation, bShowDlg: true);
    }
    // Tool Types
    private enum Tool
    {
        /// <summary>
        /// None makes taps, double taps and drawing do nothing.
        /// </summary>
        None,
        Select,
        CreatePoint,
        CreateLine,
        CreateArea
    }

    // Point Creation Mode
    private enum CreateMode
    {
        /// <summary>
        /// ManualTap places vertices from the screen position with no elevation. The other four
        /// modes take position and elevation from the current GPS fix.
        /// </summary>
        ManualTap,
        GpsTap,
        GpsAutoDistance,
        GpsAutoTime,
        StrikeAndDip
    }

    /// <summary>
    /// Only the Set...Enabled methods, DisableActiveTool, Activate and InitializeToolState change
    /// this field.
    /// </summary>
    private Tool mActiveTool;
    private CreateMode mCreateMode;
    /// <summary>
    /// When set during an auto mode, taps create separate GPS points. It is cleared by every tool
    /// reset.
    /// </summary>
    private bool mIsSimultaneousPointCreate;

    /// <summary>
    /// Non-null only while a feature is marked selected through SetSelected(true).
    /// </summary>
    private Feature mSelectedFeature;

    /// <summary>
    /// Either null or holding at least one vertex after an add. It is reset to null by each
    /// completion and each tool reset.
    /// </summary>
    private PolyPoint mPoints;
    /// <summary>
    /// Stays null for manual-tap vertices. Otherwise it holds one elevation per vertex in mPoints.
    /// </summary>
    private ElevList mElevs;

    /// <summary>
    /// Orientation from the last strike-and-dip reading, in radians. Both values are reset to 0.0
    /// by InitializeToolState.
    /// </summary>
    private double mDipAzimuthRad;
    private double mDipRad;

}

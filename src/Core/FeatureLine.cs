using System;
using System.Collections.Generic;
using static WelvaZo.Core.Map;

namespace WelvaZo.Core
{
	using Pen = UIFactory.Pen;
	using Font = UIFactory.Font;

	public class FeatureLine : FeaturePolyPoint
	{
		// Constructor
		public FeatureLine(VectorOverlay aParent) : base(aParent)
		{
			mClassification = FeatureClass.LineFeatureClass.LFC_UNKNOWN;
			mNameIdx = -1;
			mDescIdx = -1;
			mStyle = null;
			mUseEditedClassification = false;
			mEditedClassification = FeatureClass.LineFeatureClass.LFC_UNKNOWN;
		} // ~Constructor()
		public FeatureLine(VectorOverlay aParent, PolyPoint aPoints, FeatureClass.LineFeatureClass aType,
			int aNameIdx, int aDescIdx, AttrValueIdxList aAttrValIdxList = null, Pen aStyle = null,
			ElevList aElevList = null, TimeList aTimeList = null, LookAtList aLookAtList = null)
			: base(aParent, aPoints, aAttrValIdxList)
		{
			mClassification = aType;
			mNameIdx = aNameIdx;
			mDescIdx = aDescIdx;
			mStyle = aStyle;
			mUseEditedClassification = false;
			mEditedClassification = FeatureClass.LineFeatureClass.LFC_UNKNOWN;

			// Per-vertex lists are applied only when there is exactly one value per point; a list
			// of any other length is ignored.
			if (aElevList != null && aElevList.Count == aPoints.Count)
				SetVertexElevations(aElevList, ElevUnits.Unknown);

			if (aTimeList != null && aTimeList.Count == aPoints.Count)
				SetVertexTimes(aTimeList);

			if (aLookAtList != null && aLookAtList.Count == aPoints.Count)
				SetVertexLookAtList(aLookAtList);

			// Bounds are computed after the points are set, because hit tests and layer bounds
			// read them.
			CalculateBounds();
		} // ~Constructor()

		// Feature type
		public override Feature.FeatureType GetFeatureType()
		{
			return Feature.FeatureType.eLine;
		} // GetFeatureType()

		// Classification methods
		public FeatureClass.LineFeatureClass GetClassification()
		{
			if (mUseEditedClassification)
				return mEditedClassification;

			return mClassification;
		} // GetClassification()
		/// <summary>
		/// The edited value overrides mClassification from then on. Clearing mStyle makes the line
		/// draw with the new type's default pen.
		/// </summary>
		public void SetClassification(FeatureClass.LineFeatureClass aClassification)
		{
			mUseEditedClassification = true;
			mEditedClassification = aClassification;
			mStyle = null; // On change of type, set back to default to keep WYSIWYG
		} // SetClassification()

		// Style methods
		public bool IsStyleModified()
		{
			return false;
		} // IsStyleModified()
		public Pen GetPenStyle()
		{
			// With no per-feature pen, the type's registered pen is used; this relies on the
			// classification having a registry entry.
			if (mStyle == null)
				return mLineTypeInfoList[(ushort)GetClassification()].mStyle;

			return mStyle;
		}
		public void SetPenStyle(Pen aStyle)
		{
			mStyle = aStyle;
		} // SetPenStyle()

		// Icon methods
		public IconType GetIcon()
		{
			return IconType.None;
		} // GetIcon()

		// Static methods
		public static bool GetTypeByName(string aTypeName, ref FeatureClass.LineFeatureClass aLineType)
		{
			// Matching is case-insensitive, and the first registered description that matches
			// wins. The enum value is the list index.
			for (int i = 0; i < mLineTypeInfoList.Count; i++)
			{
				if (mLineTypeInfoList[i] != null)
				{
					string typeName = mLineTypeInfoList[i].mDesc;
					if (String.Compare(aTypeName, typeName, StringComparison.OrdinalIgnoreCase) == 0)
					{
						aLineType = (FeatureClass.LineFeatureClass)((ushort)i);
						return true;
					}
				}
			}

			// No match
			aLineType = FeatureClass.LineFeatureClass.LFC_UNKNOWN;
			return false;
		} // GetTypeByName()
		public static LineTypeInfo GetLineTypeInfo(FeatureClass.LineFeatureClass aType)
		{
			// Out-of-range or unregistered types fall back to mDefaultLineTypeInfo, whose
			// description is empty.
			if ((ushort)aType < mLineTypeInfoList.Count && mLineTypeInfoList[(ushort)aType] != null)
				return mLineTypeInfoList[(ushort)aType];

			return mDefaultLineTypeInfo;
		} // GetLineTypeInfo()
		public static byte GetDrawPriority(FeatureClass.LineFeatureClass aType)
		{
			// Unlike GetLineTypeInfo, this indexes directly and does not check range or null, so
			// aType must be a registered type.
			return mLineTypeInfoList[(ushort)aType].mPriority;
		} // GetDrawPriority()
		public static FeatureClass.LineFeatureClass AddLineType(LineTypeInfo aTypeInfo, Font aFont)
		{
			exc.Assert(!String.IsNullOrEmpty(aTypeInfo.mDesc));

			// Create new type index
			FeatureClass.LineFeatureClass newTypeIdx = FeatureClass.LineFeatureClass.LFC_FIRST_CUSTOM;
			// Custom types start at LFC_FIRST_CUSTOM, or at the current list end if built-in
			// entries already reach past it. For example, with 120 entries and LFC_FIRST_CUSTOM
			// below 120, the new type gets index 120.
			if (mLineTypeInfoList.Count > (ushort)newTypeIdx)
				newTypeIdx = (FeatureClass.LineFeatureClass)((ushort)mLineTypeInfoList.Count); // Start at index after built-in

			// Add new type
			AddTypeToList((ushort)newTypeIdx, ref mLineTypeInfoList, aTypeInfo);

			return newTypeIdx;
		} // AddLineType()
		public static Pen GetDefaultPenStyle(FeatureClass.LineFeatureClass aType)
		{
			// Indexes directly with no range or null check; aType must be registered.
			return mLineTypeInfoList[(ushort)aType].mStyle;
		}

		// Methods inherited from Feature
		public override byte GetDrawPriority()
		{
			return GetDrawPriority(GetClassification());
		} // GetDrawPriority()
		public override bool GetVertices(ref VertexList aVertexList, uint aFlags)
		{
			aVertexList = mVertexList;
			return true;
		} // GetVertices()
		public override bool IntersectsRect(Rectangle2Dd aRect, bool aDoClipTest = false)
		{
			// NOTE: When we started neccessarily "clipping" features on load we cannot trust this.
			// This chokes on features that span from one length of the projection on the earth to the
			// next because the vertices may lie outside the view port but the line still may pass
			// through the view port in between the vertices and be missed.  Disabling this test cleans up
			// the train tracks that appear outside the current viewports.
			return true;
		} // IntersectsRect()
		public override bool IsClosed()
		{
			return false;
		} // IsClosed()
		public override bool IsFeatureNearSelection(Point2Di aSelectPt, uint aMaxDist, ref uint aDistSquared)
		{
			// Line matches only if within a fixed distance of selection point in screen coordinates,
			// because that corresponds more accurately with user expectations
			Rectangle2Dd boundsInPixels = GetBoundsGlobal();
			// Copies the bounds so the viewport mapping does not change the feature's own
			// rectangle. They are inflated by the tolerance in pixels and then normalized, because
			// mapping can flip the axes.
			Rectangle2Dd testBounds = new Rectangle2Dd(boundsInPixels);
			Map.CoordinateMapper.MapToViewport(ref testBounds);
			testBounds.InflateRect(aMaxDist, aMaxDist);
			testBounds.Normalize();
			// A cheap rejection by box before the distance to each segment is measured.
			if (testBounds.IsPointInRect(aSelectPt.X, aSelectPt.Y) == false)
				return false;

			// Test vertices
			aDistSquared = GetDistFromLine(aSelectPt);
			// Compares squared distances to avoid a square root. For example, with aMaxDist 10,
			// any squared distance of 100 or less is a hit.
			return (aDistSquared <= (aMaxDist * aMaxDist));
		} // IsFeatureNearSelection()
		public override string GetClassificationName()
		{
			return GetLineTypeInfo(GetClassification()).mDesc;
		} // GetClassificationName()
		public override bool IsUnknownType()
		{
			FeatureClass.LineFeatureClass myType = GetClassification();
			// Both a zero value and LFC_UNKNOWN count as unknown.
			if ((ushort)myType == 0 || myType == FeatureClass.LineFeatureClass.LFC_UNKNOWN)
				return true;
			else
				return false;
		} // IsUnknownType()
		public override string GetOriginalLabel()
		{
			// Return user or original name from parent if there is one, otherwise use default
			if (mNameIdx < 0)
				return base.GetOriginalLabel();

			string sOrigName = GetParent().GetStringTableValue((uint)mNameIdx);
			if (String.IsNullOrEmpty(sOrigName))
				return base.GetOriginalLabel();

			return sOrigName;
		} // GetOriginalLabel()
		public override string GetOriginalDescription()
		{
			// A negative index or an empty string table entry falls back to the base description.
			if (mDescIdx < 0)
				return base.GetOriginalDescription();

			string sOrigName = GetParent().GetStringTableValue((uint)mDescIdx);
			if (String.IsNullOrEmpty(sOrigName))
				return base.GetOriginalDescription();

			return sOrigName;
		} // GetOriginalDescription()
		public override string GetDefaultDescription()
		{
			// Indexes directly; an unregistered classification throws or yields null here instead
			// of falling back.
			return mLineTypeInfoList[(ushort)GetClassification()].mDesc;
		} // GetDefaultDescription()
		public override void Render(IGraphicsContext aGC, LabelPlacer aLabelPlacer)
		{
			if (IsDeleted())
				return;

			// Create point array for viewport for this frame
			PolyPoint pointsNative = GetPointsNative();
			PointList2Di viewportPoints = new PointList2Di(pointsNative.Count);

			// Transform to viewport coordinates
			ProjectNativeToViewport(pointsNative, viewportPoints);

			// Clip line if needed
			if (viewportPoints.IsEmpty())
				return; // Nothing to draw

			// Render normally or if selected and styled
			if (IsSelected())
			{
				RenderSelected(aGC, viewportPoints);
			}
			else
			{
				RenderNormal(aGC, viewportPoints);

				// Label the feature is needed
				if (IsLabelRenderNeeded() && aLabelPlacer != null)
				{
					aLabelPlacer.LabelLine(aGC, this, viewportPoints);
				}
			}
		} // Render()
		public override void RenderHighlighted(IGraphicsContext aGC)
		{
			// Create point array for viewport for this frame
			PolyPoint pointsNative = GetPointsNative();
			PointList2Di viewportPoints = new PointList2Di(pointsNative.Count);

			// Transform to viewport coordinates
			ProjectNativeToViewport(pointsNative, viewportPoints);

			// Clip line if needed
			if (viewportPoints.IsEmpty())
				return; // Nothing to draw

			// Draw highlighted line 
			Pen highlightOutlinePen = new Pen(Pen.PenStyle.eSolidLine, 9, Color.Black);
			aGC.SelectPen(highlightOutlinePen);
			aGC.PolyLine(viewportPoints, false);

			Pen highlightPen = new Pen(Pen.PenStyle.eSolidLine, 5, Color.Yellow);
			aGC.SelectPen(highlightPen);
			aGC.PolyLine(viewportPoints, false);

			Pen linePen = new Pen(Pen.PenStyle.eDashLine, 1, Color.Black);
			aGC.SelectPen(linePen);
			aGC.PolyLine(viewportPoints, false);
		} // RenderHighlighted()
		public override void ReassignParent(VectorOverlay aNewParent)
		{
			if (GetParent() != aNewParent)
			{
				Projection parentProjection = GetParent().GetNativeProjection();
				Projection newParentProjection = aNewParent.GetNativeProjection();

				// Points are reprojected only when the two layers' native projections differ. If
				// that fails, an error is shown and the feature stays in its old parent.
				if (!parentProjection.Equals(newParentProjection))
				{
					// Coordinate systems do not match, so project the points from native
					// coordinates for one overlay to native coords for the other.
					PolyPoint pointsGlobal = GetPointsGlobal();
					if (!CoordinateTransforms.ProjectPointList(pointsGlobal,
						CoordinateTransforms.GlobalProjection, newParentProjection))
					{
						Map.Instance.ShowMessageDlg(Localization.GetString("core_title_error"),
							Localization.GetString("core_unable_to_preproject_feature"));
						return;
					}
					else
					{
						SetPoints(pointsGlobal);
					}
				}

				// Removal from the old parent must happen before base.ReassignParent changes what
				// GetParent returns.
				GetParent().RemoveLine(this); // Remove ourselves from old parent

				// Since the next assignment of parent will send onLabelChanged messages, let's save the label and description accordingly.
				string tempLabel = GetLabel(), tempDesc = GetDescription();

				// Assign new parent
				base.ReassignParent(aNewParent);

				SetLabel(tempLabel);
				SetDescription(tempDesc);

				// Added last, so the new parent receives a feature that already has its final
				// points and label.
				aNewParent.AddLine(this); // Add ourselves to new parent for reassignment
			}
		} // ReassignParent()

		// Static methods for built-in types
		public static Pen GetPenStyle(FeatureClass.LineFeatureClass aType)
		{
			// An unregistered type gets a new default Pen rather than a shared one.
			if ((ushort)aType < mLineTypeInfoList.Count && mLineTypeInfoList[(ushort)aType] != null)
				return mLineTypeInfoList[(ushort)aType].mStyle;

			return new Pen();
		} // GetPenStyle()
		public static Font GetLabelFont(FeatureClass.LineFeatureClass aType)
		{
			return new Font();
		} // GetLabelFont()
		public static string GetDefaultDescription(FeatureClass.LineFeatureClass aType)
		{
			// Indexes directly with no range or null check; aType must be registered.
			return mLineTypeInfoList[(ushort)aType].mDesc;
		} // GetDefaultDescription()
		public static void GetFeatureTypes(List<FeatureClass.LineFeatureClass> aTypes)
		{
			// Only registered slots are reported. Null gaps left by padding are skipped.
			for (int i = 0; i < mLineTypeInfoList.Count; i++)
			{
				if (mLineTypeInfoList[i] != null)
				{
					aTypes.Add((FeatureClass.LineFeatureClass)((ushort)i));
				}
			}
		} // GetFeatureTypes()
		// Private (static) Helpers
		static void AddTypeToList(ushort aType, ref LineTypeInfoList aTypeInfoList, LineTypeInfo aTypeInfo)
		{
			// Add nulls if neccessary
			for (int i = aTypeInfoList.Count; i <= aType; i++) // Note "<=" Added code matching point feature allowing same type
				aTypeInfoList.Add(null);

			// A slot may be filled only once. Registering two entries with the same type value
			// trips this assert.
			exc.Assert(aTypeInfoList[aType] == null);
			aTypeInfoList[aType] = aTypeInfo;
			exc.Assert(aTypeInfoList[aType] != null);
		} // AddTypeToList()
		protected void RenderNormal(IGraphicsContext aGC, PointList2Di aViewportPoints)
		{
			// Render line and vertices normally
			aGC.SelectPen(this.GetPenStyle());
			aGC.PolyLine(aViewportPoints, false);
		} // RenderNormal()
		protected void RenderSelected(IGraphicsContext aGC, PointList2Di aViewportPoints)
		{
			// Every selected line uses the shared LFC_SELECTED_LINE pen, whatever its own style.
			Pen highlightStyle = GetPenStyle(FeatureClass.LineFeatureClass.LFC_SELECTED_LINE);
			aGC.SelectPen(highlightStyle);
			aGC.PolyLine(aViewportPoints, false);

			// Vertex markers have a radius of 3 pixels.
			RenderVertices(aGC, aViewportPoints, 3/*radius in pixels*/, false);
		} // RenderSelected()
		public class LineTypeInfoList : ListEx<LineTypeInfo> // Extend to add any required methods.
		{
			public LineTypeInfoList() : base() { }
			public LineTypeInfoList(int aCapacity) : base(aCapacity) { }
		} // ~class LineTypeInfoList
		public class LineTypeInfo
		{
			public LineTypeInfo(byte aPriority, Pen aStyle, string aDesc)
			{
				mPriority = aPriority;
				mStyle = aStyle;
				mDesc = aDesc;
			} // ~Constructor()
			public string mDesc;
			public byte mPriority;
			public Pen mStyle;
		} // LineTypeInfo
		static LineTypeInfoEntry[] mLineTypeInfoTable = {
			// Vector,TIGER
			// Roads
			// Minor interstate
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_MIN_ROAD,
			new LineTypeInfo(170, new Pen(Pen.PenStyle.eSolidLine, 3, Color.MediumBlue), "Interstate" )),
			// Major highway (US highway)
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_MAJOR_HWY,
			new LineTypeInfo(145, new Pen(Pen.PenStyle.eSolidLine, 2, Color.LightRed), "Major/US Highway" )),
			// State highway
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_STATE_HWY,
			new LineTypeInfo(130, new Pen(Pen.PenStyle.eSolidLine, 2, Color.Purple), "State Highway" )),
			// Arterial roads
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_ARTERIAL,
			new LineTypeInfo(90, new Pen(Pen.PenStyle.eSolidLine, 2, Color.DarkGreen), "Arterial Road" )),
			// Collector roads
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_COLLECTOR,
			new LineTypeInfo(70, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Orange), "Collector Road" ) ),
			// Local roads
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_RESIDENTIAL,
			new LineTypeInfo(30, new Pen(Pen.PenStyle.eSolidLine, 1, Color.DarkGray), "Residential Road" ) ),
			// Alley or Driveway
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_ALLEY,
			new LineTypeInfo(20, new Pen(Pen.PenStyle.eSolidLine, 1, Color.DarkGray), "Alley or Driveway" ) ),
			// Ramp
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_RAMP,
			new LineTypeInfo(80, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Cyan), "Ramp" ) ),
			// Unpaved road
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_UNPAVED,
			new LineTypeInfo(30, new Pen(Pen.PenStyle.eSolidLine, 1, Color.DarkGray), "Unpaved Road" ) ),
			// County Route
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_COUNTY_ROUTE,
			new LineTypeInfo(100, new Pen(Pen.PenStyle.eSolidLine, 2, Color.Purple), "County Route" ) ),

			// Hydrography
			// Stream, Major river
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_STREAM,
			new LineTypeInfo(100, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Water), "Stream" ) ),
			// Intermittent Stream or River
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_STREAM_INT,
			new LineTypeInfo(90, new Pen(Pen.PenStyle.eDashLine, 1, Color.Water), "Intermittent Stream or River" ) ),
			// Dry Stream or River
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_STREAM_DRY,
			new LineTypeInfo(90, new Pen(Pen.PenStyle.eDotLine, 1, Color.Water), "Dry Stream or River" ) ),
			// Cross Section lines
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_CROSS_SECTION,
			new LineTypeInfo(90, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Green), "Cross Section" ) ),

			// Railroads
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_MIN_RAILROAD,
			new LineTypeInfo(200, new Pen(Pen.PenStyle.eRRHatchLine, 1, Color.Black), "Railroad, Class 1A" ) ),
			// Railroad, Class 1B
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_RAILROAD_CLASS1B,
			new LineTypeInfo(185, new Pen(Pen.PenStyle.eRRHatchLine, 1, Color.Black), "Railroad, Class 1B" ) ),
			// Other Railroad class
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_RAILROAD_OTHER,
			new LineTypeInfo(150, new Pen(Pen.PenStyle.eRRHatchLine, 1, Color.Black), "Railroad" ) ),

			// Elevation
			// Contour lines
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_MIN_CONTOUR,
			new LineTypeInfo(30, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Brown), "Contour Line, Minor" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_CONTOUR_MINOR,
			new LineTypeInfo(50, new Pen(Pen.PenStyle.eSolidLine, 2, Color.Brown), "Contour Line, Intermediate" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_CONTOUR_MAJOR,
			new LineTypeInfo(120, new Pen(Pen.PenStyle.eSolidLine, 3, Color.Brown), "Contour Line, Major" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_CONTOUR_SUPP,
			new LineTypeInfo(30, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Brown), "Contour Line, Supplementary" ) ),

			// Undersea Contours
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_MIN_BATHY_CONTOUR,
			new LineTypeInfo(30, new Pen(Pen.PenStyle.eSolidLine, 1, Color.MediumBlue), "Bathymetric Contour, Minor" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_BATHY_MINOR,
			new LineTypeInfo(50, new Pen(Pen.PenStyle.eSolidLine, 2, Color.MediumBlue), "Bathymetric Contour, Intermediate" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_BATHY_MAJOR,
			new LineTypeInfo(120, new Pen(Pen.PenStyle.eSolidLine, 3, Color.MediumBlue), "Bathymetric Contour, Major" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_BATHY_SUPP,
			new LineTypeInfo(30, new Pen(Pen.PenStyle.eSolidLine, 1, Color.MediumBlue), "Bathymetric Contour, Supplementary" ) ),

			// Coastline
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_MIN_WATER,
			new LineTypeInfo(200, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Water), "River, Unknown Length" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_RIVER_LT_20KM,
			new LineTypeInfo(60, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Water), "River, < 20 km" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_RIVER_50KM,
			new LineTypeInfo(75, new Pen(Pen.PenStyle.eSolidLine, 2, Color.Water), "River, 20 - 50 km" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_RIVER_100KM,
			new LineTypeInfo(100, new Pen(Pen.PenStyle.eSolidLine, 2, Color.Water), "River, 50 - 100 km" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_RIVER_250KM,
			new LineTypeInfo(150, new Pen(Pen.PenStyle.eSolidLine, 3, Color.Water), "River, 100 - 250 km" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_RIVER_GT_250KM,
			new LineTypeInfo(200, new Pen(Pen.PenStyle.eSolidLine, 3, Color.Water), "River, > 250 km" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_SHORELINE,
			new LineTypeInfo(180, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Black), "Shoreline" ) ),

			// Other
			// Trails
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_TRAIL,
			new LineTypeInfo(30, new Pen(Pen.PenStyle.eSolidLine, 1, Color.DarkGray), "Trail" ) ),

			// World Vector
			// Database extent
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_DATABASE,
			new LineTypeInfo(10, new Pen(Pen.PenStyle.eSolidLine, 2, Color.White), "Processing/Closure Line" ) ),
			// Grid lines
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_GRID_LINE,
			new LineTypeInfo(90, new Pen(Pen.PenStyle.eSolidLine, 1, Color.DarkGray), "Grid Line" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_GRID_LINE_MINOR,
			new LineTypeInfo(140, new Pen(Pen.PenStyle.eSolidLine, 1, Color.DarkGray), "Grid Line - Minor" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_GRID_LINE_MAJOR,
			new LineTypeInfo(255, new Pen(Pen.PenStyle.eSolidLine, 2, Color.DarkGray), "Grid Line - Major" ) ),
			// Ferry Route
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_LOCAL_FERRY,
			new LineTypeInfo(120, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Orange), "Ferry Route" ) ),
			// Polyitical Boundaries
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_MJR_PLTCL,
			new LineTypeInfo(240, new Pen(Pen.PenStyle.eSolidLine, 5, Color.DarkGray), "Major Political Boundary (State)" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_MNR_PLTCL,
			new LineTypeInfo(180, new Pen(Pen.PenStyle.eSolidLine, 4, Color.Black), "Minor Political Boundary (County)" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_INTRN_PLTCL,
			new LineTypeInfo(255, new Pen(Pen.PenStyle.eSolidLine, 6, Color.Black), "International Political Boundary" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_CITY_BDRY,
			new LineTypeInfo(175, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Black), "City Boundary" ) ),
			// Invisible border
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_INVISIBLE_BDRY,
			new LineTypeInfo(65, new Pen(Pen.PenStyle.eDotLine, 1, Color.LightGray), "Invisible Boundary" ) ),
			// Power lines
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_POWERLINE,
			new LineTypeInfo(65, new Pen(Pen.PenStyle.eDashDotLine, 1, Color.DarkGray), "Powerline" ) ),
			// Park boundary
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_PARK_BOUNDARY,
			new LineTypeInfo(65, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Green), "Park Boundary" ) ),
			// Pipeline
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_PIPELINE,
			new LineTypeInfo(65, new Pen(Pen.PenStyle.eDashLine, 1, Color.DarkGray), "Pipeline" ) ),

			// Unknown Line Type
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_UNKNOWN,
			new LineTypeInfo(200, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Black), "Unknown Line Type" ) ),
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_MIN_LINE,
			new LineTypeInfo(200, new Pen(Pen.PenStyle.eSolidLine, 1, Color.DarkGray), "Unclassified Line Feature" ) ),

			// Measure
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_MEASUREMENT,
			new LineTypeInfo(255, new Pen(Pen.PenStyle.eSolidArrowLine, 5, Color.Yellow), "Measurement" ) ),
			// Runway
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_RUNWAY,
			new LineTypeInfo(150, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Black), "Airport Runway" ) ),
			// Tracklog
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_TRACKLOG,
			new LineTypeInfo(255, new Pen(Pen.PenStyle.eDashLine, 1, Color.Black), "Tracklog" ) ),

			// S-57
			// Marine Route
		 	new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_MARINE_ROUTE,
			new LineTypeInfo(200, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Black), "Marine Route" ) ),

			// Misc
			// Digitizer line
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_DIGITIZER_LINE,
			new LineTypeInfo(255, new Pen(Pen.PenStyle.eSolidArrowLine, 5, Color.Yellow), "Digitizer Tool Line" ) ),
			// Deleted line
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_DELETED_LINE,
			new LineTypeInfo(255, new Pen(Pen.PenStyle.eDashLine, 1, Color.LightGray), "Deleted Line" ) ),
			// Selected line
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_SELECTED_LINE,
			new LineTypeInfo(255, new Pen(Pen.PenStyle.eDashLine, 1, Color.Red), "Selected Line" ) ),
			// Course Line
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_COURSE_LINE,
			new LineTypeInfo(255, new Pen(Pen.PenStyle.eSolidArrowLine, 3, Color.Red), "Course Line" ) ),
			// Range ring radial line
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_RANGE_RING_RADIAL,
			new LineTypeInfo(255, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Black), "Range Ring Radial Line" ) ),
			// Unknown S57 line type
			new LineTypeInfoEntry(FeatureClass.LineFeatureClass.LFC_BASE_S52,
			new LineTypeInfo(255, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Black), "Unknown S-52 Line Type" ) )
		}; // mLineTypeInfoTable
        private class LineTypeInfoEntry : Tuple<FeatureClass.LineFeatureClass, LineTypeInfo>
		{
			public LineTypeInfoEntry(FeatureClass.LineFeatureClass aClass, LineTypeInfo aInfo)
				: base(aClass, aInfo)
            {
            } // LineTypeInfoEntry()
        } // LineTypeInfoEntry()
		/// <summary>
		/// This field must be declared after mLineTypeInfoTable: static initializers run in textual
		/// order, so the helper's constructor can read the table and fill mLineTypeInfoList before
		/// any other static use.
		/// </summary>
		static LineTypeInfoListHelper mTypeInfoListHelper = new LineTypeInfoListHelper(); // Note: Required to use of array table above prior to initialization of type info list
		private class LineTypeInfoListHelper
		{
			// Helper class required due to the position of constructor invokation in code
			public LineTypeInfoListHelper()
			{
				mLineTypeInfoList = new LineTypeInfoList();
				foreach (LineTypeInfoEntry infoEntry in mLineTypeInfoTable)
				{
					// Each built-in entry lands at the index equal to its enum value, so lookups
					// elsewhere can index mLineTypeInfoList directly by casting the classification
					// to ushort.
					AddTypeToList((ushort)infoEntry.Item1, ref mLineTypeInfoList, infoEntry.Item2);
				}
			} // LineTypeInfoListHelper()
		} // ~class LineTypeInfoListHelper
		/// <summary>
		/// The fallback entry for unregistered types: priority 255, a 1 px solid black pen, and an
		/// empty description.
		/// </summary>
		static LineTypeInfo mDefaultLineTypeInfo = new LineTypeInfo(255, new Pen(Pen.PenStyle.eSolidLine, 1, Color.Black), "");
		static LineTypeInfoList mLineTypeInfoList;
		// Data
		FeatureClass.LineFeatureClass mClassification;
		Pen mStyle;
		int mNameIdx;
		int mDescIdx;
		bool mUseEditedClassification;
		FeatureClass.LineFeatureClass mEditedClassification;
	} // class FeatureLine
} // namespace WelvaZo.Core

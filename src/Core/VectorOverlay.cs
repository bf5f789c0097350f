/*
 * Holds a vector layer's features in three separate lists (points, lines, areas), plus a string
 * table in which entries are deduplicated without regard to case and which attribute index pairs
 * resolve against. Each Add/Remove method marks the bounds dirty, and CalculateBoundingRect
 * rebuilds them only while that flag is set. CompleteLoad forces the flag, so loading ends with a
 * fresh extent, recomputed feature bounds and the loaded state. Drawing, modified tracking,
 * numbering and selection each walk the three lists in turn. Deleted features stay in the lists
 * and are counted everywhere except where a method filters them out itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelvaZo.Core
{
    public abstract class VectorOverlay : GeographicOverlay
    {
        /// <summary>
        /// Sentinel meaning no code page was set; IsCodePageSupported treats it as supported and
        /// GetMetadata leaves out the CODE_PAGE entry for it.
        /// </summary>
        public const int                CP_UNKNOWN		= -1;
        private AltitudeMode            mAltitudeMode;
        private bool                    mSelectable;
        /// <summary>
        /// Dirty flag set by every Add/Remove method and by CompleteLoad and cleared by
        /// CalculateBoundingRect, which does no work while it is false.
        /// </summary>
        private bool                    mUpdateBounds;
        private bool                    mIsDefaultNewFeatureOverlay;
        private int                     mCodePage;
        /// <summary>
        /// Shared string pool addressed by index; the code here only ever appends to it, so an
        /// index returned by AddStringToStringTable stays valid.
        /// </summary>
        private List<string>            mStringTable = new List<string>();
        private PointList               mPoints = new PointList();
        private LineList                mLines = new LineList();
        private AreaList                mAreas = new AreaList();

        public VectorOverlay(string aFilename) : base(aFilename)
        {
	        mAltitudeMode				=AltitudeMode.Unspecified;
	        mSelectable					= true;
	        mUpdateBounds				= false;
            mIsDefaultNewFeatureOverlay	= false;
            mCodePage = CP_UNKNOWN;
        }

        /// <summary>
        /// Plain list lookup: an index at or past Count makes the List indexer throw
        /// ArgumentOutOfRangeException rather than return null.
        /// </summary>
        public string GetStringTableValue(UInt32 aIdx)
        {
            return mStringTable[(int)aIdx];
        }

        /// <summary>
        /// Linear search using an ordinal, case-insensitive comparison. If "NAME" is already at
        /// index 0, adding "Name" returns 0 and the first spelling is kept. Only strings not yet
        /// present are appended, and they get index Count - 1.
        /// </summary>
        public UInt32 AddStringToStringTable(string aStr)
        {
            for (int i = 0; i < this.mStringTable.Count; i++)
            {
                if (String.Equals(this.mStringTable[i], aStr, StringComparison.OrdinalIgnoreCase))
                {
                    return (UInt32)i;
                }
            }

            mStringTable.Add(aStr);
            return (UInt32)(mStringTable.Count - 1);
        }

        /// <summary>
        /// Routes the feature to the list for its runtime type; a null or any other Feature subtype
        /// matches none of the casts and is dropped without error.
        /// </summary>
        public void AddFeature(Feature aFeature)
        {
            FeaturePoint featurePoint = aFeature as FeaturePoint;
            if (featurePoint != null)
            {
                this.AddPoint(featurePoint);
                return;
            }

            FeatureLine featureLine = aFeature as FeatureLine;
            if (featureLine != null)
            {
                this.AddLine(featureLine);
                return;
            }

            FeatureArea featureArea = aFeature as FeatureArea;
            if (featureArea != null)
            {
                this.AddArea(featureArea);
            }
        }

        /// <summary>
        /// Each add and remove sets mUpdateBounds, so the next CalculateBoundingRect recomputes the
        /// extent instead of returning early.
        /// </summary>
        public void AddPoint(FeaturePoint aPoint)
        {
            mPoints.Add(aPoint);
            mUpdateBounds = true;
        }

        public void RemovePoint(FeaturePoint aPoint)
        {
            mPoints.Remove(aPoint);
            mUpdateBounds = true;
        }

        public void AddLine(FeatureLine aLine)
        {
            mLines.Add(aLine);
            mUpdateBounds = true;
        }

        public void RemoveLine(FeatureLine aLine)
        {
            mLines.Remove(aLine);
            mUpdateBounds = true;
        }

        public void AddArea(FeatureArea aArea)
        {
            mAreas.Add(aArea);
            mUpdateBounds = true;
        }

        public void RemoveArea(FeatureArea aArea)
        {
            mAreas.Remove(aArea);
            mUpdateBounds = true;
        }

        /// <summary>
        /// Deleted features are counted too, so HasFeatures and IsEmpty treat an overlay that holds
        /// only deleted features as non-empty.
        /// </summary>
        public int GetFeatureCount()
        {
	        return 0 + this.mPoints.Count + this.mLines.Count + this.mAreas.Count;
        }

        public int GetNumPoints()
        {
	        return this.mPoints.Count;
        }

        public int GetNumLines()
        {
            return this.mLines.Count;
        }

        public int GetNumAreas()
        {
            return this.mAreas.Count;
        }

        public bool HasFeatures()
        {
            return (GetFeatureCount() > 0);
        }

        /// <summary>
        /// Walks all three lists; GetFeatureCount minus this result gives the number of live
        /// features.
        /// </summary>
        public int GetDeletedFeatureCount()
        {
	        int deletedFeatures = 0;

            foreach (FeaturePoint featurePoint in mPoints)
            {
                if (featurePoint.IsDeleted())
                {
		            deletedFeatures++;
                }
            }

            foreach (FeatureLine featureLine in mLines)
            {
                if (featureLine.IsDeleted())
                {
                    deletedFeatures++;
                }
            }

            foreach (FeatureArea featureArea in mAreas)
            {
                if (featureArea.IsDeleted())
                {
                    deletedFeatures++;
                }
            }

	        return deletedFeatures;
        }

        /// <summary>
        /// With the default of true this returns the internal list itself, so changes made through
        /// it bypass AddPoint/RemovePoint and do not mark the bounds dirty. With false it builds a
        /// new list holding the same non-deleted feature objects.
        /// </summary>
        public PointList GetPoints(bool aIncludeDeleted = true)
        {
            if (aIncludeDeleted)
	        {
		        return this.mPoints;
	        }

	        PointList nonDeletedFeatures = new PointList();

            foreach (FeaturePoint featurePoint in mPoints)
            {
                if (!featurePoint.IsDeleted())
                {
                    nonDeletedFeatures.Add(featurePoint);
                }
            }

	        return nonDeletedFeatures;
        }

        /// <summary>
        /// Same contract as GetPoints: the internal list when deleted features are included,
        /// otherwise a new filtered list.
        /// </summary>
        public LineList GetLines(bool aIncludeDeleted = true)
        {
	        if (aIncludeDeleted)
	        {
		        return this.mLines;
	        }

            LineList nonDeletedFeatures = new LineList();

            foreach (FeatureLine featureLine in mLines)
            {
                if (!featureLine.IsDeleted())
                {
                    nonDeletedFeatures.Add(featureLine);
                }
            }

            return nonDeletedFeatures;
        }

        /// <summary>
        /// Same contract as GetPoints: the internal list when deleted features are included,
        /// otherwise a new filtered list.
        /// </summary>
        public AreaList GetAreas(bool aIncludeDeleted = true)
        {
            if (aIncludeDeleted)
            {
                return this.mAreas;
            }

            AreaList nonDeletedFeatures = new AreaList();

            foreach (FeatureArea featureArea in mAreas)
            {
                if (!featureArea.IsDeleted())
                {
                    nonDeletedFeatures.Add(featureArea);
                }
            }

            return nonDeletedFeatures;
        }

        /// <summary>
        /// Appends without clearing the caller's list, in the order points, lines, areas, and
        /// includes deleted features.
        /// </summary>
        public void GetFeatures(FeatureList aFeatures)
        {
            aFeatures.AddRange(mPoints);
            aFeatures.AddRange(mLines);
            aFeatures.AddRange(mAreas);
        }

        public void GetFeatures(FeatureCollection aFeatures)
        {
            aFeatures.Append(mPoints, mLines, mAreas);
        }

        /// <summary>
        /// Each pair holds two string-table indices, Item1 for the name and Item2 for the value.
        /// For example, the pair (0, 3) yields an AttrValue built from table[0] and table[3].
        /// Output order follows the input list.
        /// </summary>
        public AttrValueList GetAttributeValueList(AttrValueIdxList aAttrValueIdxList)
        {
            AttrValueList attrValueList = new AttrValueList(aAttrValueIdxList.Count);

	        foreach (AttrValueIdx pIndex in aAttrValueIdxList)
	        {
		        exc.Assert(pIndex.Item1 < this.mStringTable.Count, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\VectorOverlay.cs", "GetAttributeValueList", 295);
                exc.Assert(pIndex.Item2 < this.mStringTable.Count, "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\VectorOverlay.cs", "GetAttributeValueList", 296);

                AttrValue av = new AttrValue(mStringTable[(int)pIndex.Item1], mStringTable[(int)pIndex.Item2]);
		        attrValueList.Add(av);
	        }
            return attrValueList;
        }

        /// <summary>
        /// Numbers non-deleted features 1, 2, 3 in list order, restarting at 1 for each kind, so a
        /// point and a line can share a number. Deleted features are skipped and use up no number.
        /// With aAllFeatures false, only features that already carry a non-empty INDEX_IN_LAYER are
        /// renumbered and the rest are left untouched. Example with every feature included: points
        /// A, B (deleted) and C give A=1 and C=2, and the first live line gets 1 again.
        /// </summary>
        public void AssignFeatureIndexInLayerAttributes(bool aAllFeatures)
        {
	        UInt32 indexInLayer = 1;
            foreach (FeaturePoint featurePoint in mPoints)
            {
                if (!featurePoint.IsDeleted())
                {
                    if (aAllFeatures || !String.IsNullOrEmpty(featurePoint.GetAttributeValue("INDEX_IN_LAYER")))
                    {
                        featurePoint.SetAttribute("INDEX_IN_LAYER", indexInLayer.ToString());
                        indexInLayer++;
                    }
                }
            }

            // Reset so line numbering does not depend on how many points were numbered.
            indexInLayer = 1;
            foreach (FeatureLine featureLine in mLines)
            {
                if (!featureLine.IsDeleted())
                {
                    if (aAllFeatures || !String.IsNullOrEmpty(featureLine.GetAttributeValue("INDEX_IN_LAYER")))
                    {
                        featureLine.SetAttribute("INDEX_IN_LAYER", indexInLayer.ToString());
                        indexInLayer++;
                    }
                }
            }

            indexInLayer = 1;
            foreach (FeatureArea featureArea in mAreas)
            {
                if (!featureArea.IsDeleted())
                {
                    if (aAllFeatures || !String.IsNullOrEmpty(featureArea.GetAttributeValue("INDEX_IN_LAYER")))
                    {
                        featureArea.SetAttribute("INDEX_IN_LAYER", indexInLayer.ToString());
                        indexInLayer++;
                    }
                }
            }
        }

        public void AddGmmidAttributes()
        {
            mPoints.AddGmmidAttributes();
            mLines.AddGmmidAttributes();
            mAreas.AddGmmidAttributes();
        }

        /// <summary>
        /// Clears selection on every feature, deleted ones included, and does not consult
        /// mSelectable.
        /// </summary>
        public void UnselectAllFeatures()
        {
            foreach (FeaturePoint featurePoint in mPoints)
            {
                featurePoint.SetSelected(false);
            }
            foreach (FeatureLine featureLine in mLines)
            {
                featureLine.SetSelected(false);
            }
            foreach (FeatureArea featureArea in mAreas)
            {
                featureArea.SetSelected(false);
            }
        }

        public bool IsDefaultNewFeatureOverlay()
        {
	        return this.mIsDefaultNewFeatureOverlay;
        }


        public void SetDefaultNewFeatureOverlay(bool aIsDefault)
        {
	        this.mIsDefaultNewFeatureOverlay = aIsDefault;
        }

        public void SetCodePage(int aCodePage)
        {
	        this.mCodePage = aCodePage;
        }

        public int GetCodePage()
        {
	        return this.mCodePage;
        }

        /// <summary>
        /// CP_UNKNOWN counts as supported. For any other value, Encoding.GetEncoding throws on an
        /// unknown or unavailable code page, and the empty catch turns that into a false result
        /// instead of propagating it.
        /// </summary>
        public bool IsCodePageSupported()
        {
            bool codePageSupported = false;
            try
            {
                if (this.mCodePage == VectorOverlay.CP_UNKNOWN)
                {
                    codePageSupported = true;
                }
                else if (System.Text.Encoding.GetEncoding(this.mCodePage) != null)
                {
                    codePageSupported = true;
                }
            }
            catch
            {
            }

            return codePageSupported;
        }

        /// <summary>
        /// Renders areas first, then lines, then points, so later kinds paint over earlier ones.
        /// Deleted features are not skipped here; every entry in the lists is passed to Render with
        /// the render state's graphics context and label placer.
        /// </summary>
        public override void Draw(RenderState aRenderState)
        {
            System.Diagnostics.Stopwatch Drawtimer = new System.Diagnostics.Stopwatch();
            Drawtimer.Start();
            foreach (FeatureArea featureArea in mAreas)
            {
                featureArea.Render(aRenderState.mGC, aRenderState.mLabelPlacer);
            }
            foreach (FeatureLine featureLine in mLines)
            {
                featureLine.Render(aRenderState.mGC, aRenderState.mLabelPlacer);
            }
            foreach (FeaturePoint featurePoint in mPoints)
            {
                featurePoint.Render(aRenderState.mGC, aRenderState.mLabelPlacer);
            }
            Drawtimer.Stop();
        }

        /// <summary>
        /// The dirty flag is set first because CalculateBoundingRect returns early without it.
        /// Running the bounds, then projection handling, then SetLoaded means the overlay is only
        /// marked loaded once its extent and feature bounds are current. Always returns true.
        /// </summary>
        public override bool CompleteLoad()
        {
            mUpdateBounds = true;
            CalculateBoundingRect();
            HandleProjectionChanged();
            SetLoaded(true);
            return true;
        }

        public override bool IsEmpty()
        {
	        if (GetFeatureCount() > 0)
	        {
                return false;
	        }
	        return true;
        }

        /// <summary>
        /// After the base handling, recomputes each feature's own bounds in all three lists,
        /// deleted features included.
        /// </summary>
        public override void HandleProjectionChanged()
        {
            // Feature Points don't actually change when the projection
            // changes, only their bounding rectangle, which is
            // updated in the Overlay's HandleProjectionChanged()

            base.HandleProjectionChanged();
            foreach (FeaturePoint featurePoint in mPoints)
            {
                featurePoint.CalculateBounds();
            }

            foreach (FeatureLine featureLine in mLines)
            {
                featureLine.CalculateBounds();
            }

            foreach (FeatureArea featureArea in mAreas)
            {
                featureArea.CalculateBounds();
            }
        }

        /// <summary>
        /// Appends after the base entries. The counts include deleted features, and CODE_PAGE is
        /// added only when a code page has been set.
        /// </summary>
        public override void GetMetadata(AttrValueList aMetadata)
        {
            base.GetMetadata(aMetadata);

            AttrValue attrVal = new AttrValue("POINT COUNT", this.mPoints.Count.ToString());
            aMetadata.Add(attrVal);

            attrVal = new AttrValue("LINE COUNT", this.mLines.Count.ToString());
            aMetadata.Add(attrVal);

            attrVal = new AttrValue("AREA COUNT", this.mAreas.Count.ToString());
            aMetadata.Add(attrVal);

            if (mCodePage != CP_UNKNOWN)
            {
                attrVal = new AttrValue("CODE_PAGE", mCodePage.ToString());
                aMetadata.Add(attrVal);
            }
        }

        /// <summary>
        /// Skips all work unless the dirty flag is set. The first non-empty kind, in the order
        /// points, lines, areas, seeds the rectangle and later kinds are unioned in. With no
        /// features at all, the default Rectangle2Dd is stored.
        /// </summary>
        public override void CalculateBoundingRect()
        {
            if (!this.mUpdateBounds)
	        {
		        return;
	        }

            Rectangle2Dd boundingRect = new Rectangle2Dd();

	        // True until some kind's rectangle has been taken as the starting extent, so the first
	        // real extent replaces the default rectangle rather than being merged into it.
	        bool initRect = true;

	        if (mPoints.Count > 0)
	        {
		        Rectangle2Dd pointBoundingRect = mPoints.CalculateNativeBoundingRect();
		        if (initRect)
		        {
			        boundingRect = pointBoundingRect;
			        initRect = false;
		        }
		        else
                {
                    boundingRect.UnionWith(pointBoundingRect);
		        }
	        }
	        if (mLines.Count > 0)
	        {
		        Rectangle2Dd lineBoundingRect = mLines.CalculateNativeBoundingRect();

                boundingRect.UnionWith(lineBoundingRect);

		        if (initRect)
		        {
			        boundingRect = lineBoundingRect;
			        initRect = false;
		        }
		        else
                {
                    boundingRect.UnionWith(lineBoundingRect);
		        }
	        }
	        if (mAreas.Count > 0)
	        {
		        Rectangle2Dd areaBoundingRect = mAreas.CalculateNativeBoundingRect();

		        boundingRect.UnionWith(areaBoundingRect);

		        if (initRect)
		        {
			        boundingRect = areaBoundingRect;
			        initRect = false;
		        }
		        else
                {
                    boundingRect.UnionWith(areaBoundingRect);
		        }
	        }

	        SetNativeBoundingRect(boundingRect);
	        // Cleared before the trailing HandleProjectionChanged, so a repeat call returns at
	        // once until the next add or remove.
	        mUpdateBounds = false;

	        // This needed to handle features which were not loaded in
	        // base projection, but which don't need to be adjusted, for
	        // things like new features loaded from raster coordinates,
	        // which won't trigger a HandleProjectionChanged() event.
	        this.HandleProjectionChanged();
        }

        public override Rectangle2Dd GetExportBounds(bool aNativeCoords = false)
        {
            return base.GetExportBounds(aNativeCoords);
        }

        public override bool IsVectorOverlay()
        {
            return true;
        }


        /// <summary>
        /// Checks the overlay's own state before any feature and returns true on the first modified
        /// feature found.
        /// </summary>
        public override bool IsModified()
        {
            if (base.IsModified())
            {
                return true;
            }

            foreach (FeaturePoint featurePoint in mPoints)
            {
                if (featurePoint.IsModified(true))
                {
                    return true;
                }
            }
            foreach (FeatureLine featureLine in mLines)
            {
                if (featureLine.IsModified(true))
                {
                    return true;
                }
            }
            foreach (FeatureArea featureArea in mAreas)
            {
                if (featureArea.IsModified(true))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the overlay's own flag and then every feature's flag in all three lists, deleted
        /// features included.
        /// </summary>
        public override void ClearModified()
        {
            base.ClearModified();
            foreach (FeaturePoint featurePoint in mPoints)
            {
                featurePoint.SetModified(false);
            }
            foreach (FeatureLine featureLine in mLines)
            {
                featureLine.SetModified(false);
            }
            foreach (FeatureArea featureArea in mAreas)
            {
                featureArea.SetModified(false);
            }
        }

        public AltitudeMode GetAltitudeMode()
        {
	        return mAltitudeMode;
        }

        public void SetAltitudeMode(AltitudeMode aAltitudeMode)
        {
	        this.mAltitudeMode = aAltitudeMode;
        }

        public bool IsSelectable()
        {
            return this.mSelectable;
        }

        public void SetSelectable(bool aSelectable)
        {
            this.mSelectable = aSelectable;
        }
    }
}

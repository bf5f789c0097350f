using System;
using System.Threading.Tasks;

namespace WelvaZo.Core
{
    /// <summary>
    /// Terrain tools over the loaded elevation layers: cut and fill volume of an area and the
    /// viewshed of a point. Both run on a worker thread and report through a progress reporter.
    /// </summary>
    public static class TerrainUtils
    {
        /// <summary>
        /// Volumes in cubic metres and areas in square metres. Cut is terrain above the base
        /// height, fill is space below it.
        /// </summary>
        public class CutAndFillResult
        {
            public double mCutVolume;
            public double mFillVolume;
            public double mNetVolume;
            public double mTotalVolume;
            public double mCutArea;
            public double mFillArea;
            public double mEnclosedArea;
            public bool mHasUndefinedElev;
            public bool mIsCanceled;
            public bool mIsValid;
        }

        // Sample grid limits: at least this many samples across the wider side, at most this many in all.
        private const double MinSamplesAcross = 256.0;
        private const double MaxSamples = 4000000.0;

        public static void CalculateCutAndFillVolumeAsync(RasterOverlayList aVerticalLayers, FeatureArea aArea, float aBaseHeight, Action<CutAndFillResult> aComplete)
        {
            Task.Run(() => aComplete(CalculateCutAndFillVolume(aVerticalLayers, aArea, aBaseHeight)));
        }

        /// <summary>
        /// Samples the terrain at the centres of a grid over the area's bounds, no coarser than the
        /// finest elevation layer. Each sample inside the area counts for its cell's ground area.
        /// </summary>
        public static CutAndFillResult CalculateCutAndFillVolume(RasterOverlayList aVerticalLayers, FeatureArea aArea, float aBaseHeight)
        {
            CutAndFillResult lResult = new CutAndFillResult();
            Rectangle2Dd lBounds = aArea.GetBoundsGlobal();
            lBounds.Normalize();
            if (lBounds.IsEmpty())
            {
                return lResult;
            }
            double lLeft = lBounds.Left;
            double lBottom = lBounds.Bottom;
            double lWidth = lBounds.Width();
            double lHeight = lBounds.Height();

            double lStep = Math.Max(lWidth, lHeight) / MinSamplesAcross;
            foreach (RasterOverlay lLayer in aVerticalLayers)
            {
                double lRes = lLayer.GetSpatialResolution().GetMinRes();
                if (lRes > 0.0)
                {
                    lStep = Math.Min(lStep, lRes);
                }
            }
            lStep = Math.Max(lStep, Math.Sqrt(lWidth * lHeight / MaxSamples));
            int lCols = Math.Max(1, (int)Math.Ceiling(lWidth / lStep));
            int lRows = Math.Max(1, (int)Math.Ceiling(lHeight / lStep));
            double lStepX = lWidth / lCols;
            double lStepY = lHeight / lRows;

            IProgressReporter lProgress = Map.Instance.CreateProgressReporter();
            lProgress.SetTitle(Localization.GetString("volume_cut_fill"));
            lProgress.SetRange(0, lRows);
            bool lHasElev = false;
            try
            {
                for (int lRow = 0; lRow < lRows; lRow++)
                {
                    if (lProgress.IsCancelRequested())
                    {
                        lResult.mIsCanceled = true;
                        return lResult;
                    }
                    lProgress.SetProgress(lRow);

                    // Ground size of one cell on this row, so geographic projections are measured right.
                    double lY = lBottom + (lRow + 0.5) * lStepY;
                    Point2Dd lCenter = new Point2Dd(lLeft + lWidth / 2, lY);
                    double lCellW = MeasureUtils.CalcDistance(new Point2Dd(lCenter.X - lStepX / 2, lY), new Point2Dd(lCenter.X + lStepX / 2, lY));
                    double lCellH = MeasureUtils.CalcDistance(new Point2Dd(lCenter.X, lY - lStepY / 2), new Point2Dd(lCenter.X, lY + lStepY / 2));
                    if (lCellW < 0.0 || lCellH < 0.0)
                    {
                        return lResult;
                    }
                    double lCellArea = lCellW * lCellH;

                    for (int lCol = 0; lCol < lCols; lCol++)
                    {
                        double lX = lLeft + (lCol + 0.5) * lStepX;
                        if (!aArea.IsPointInPoly(lX, lY))
                        {
                            continue;
                        }

                        lResult.mEnclosedArea += lCellArea;
                        float lElev = 0;
                        if (!ExportUtils.GetElevation(aVerticalLayers, lX, lY, ref lElev))
                        {
                            lResult.mHasUndefinedElev = true;
                            continue;
                        }

                        lHasElev = true;
                        double lDiff = lElev - aBaseHeight;
                        if (lDiff > 0.0)
                        {
                            lResult.mCutVolume += lDiff * lCellArea;
                            lResult.mCutArea += lCellArea;
                        }
                        else if (lDiff < 0.0)
                        {
                            lResult.mFillVolume -= lDiff * lCellArea;
                            lResult.mFillArea += lCellArea;
                        }
                    }
                }
            }
            finally
            {
                lProgress.Close();
            }

            lResult.mNetVolume = lResult.mCutVolume - lResult.mFillVolume;
            lResult.mTotalVolume = lResult.mCutVolume + lResult.mFillVolume;
            lResult.mIsValid = lHasElev;
            return lResult;
        }

        /// <summary>
        /// Builds the viewshed layer (ViewshedOverlay does the line of sight and the progress) and
        /// adds it to the map.
        /// </summary>
        public static void CalculateViewshedAsync(RasterOverlayList aVerticalLayers, ViewshedOverlay.Parameters aParams, Action<bool, bool> aComplete)
        {
            Task.Run(() =>
            {
                bool lIsCanceled = false;
                ViewshedOverlay lLayer = ViewshedOverlay.CreateViewshedLayer(aVerticalLayers, aParams, ref lIsCanceled);
                if (lLayer != null)
                {
                    Map.Instance.AddOverlay(lLayer);
                }
                aComplete(lLayer != null, lIsCanceled);
            });
        }
    }
}

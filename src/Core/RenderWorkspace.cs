/*
 * Draws each non-hidden overlay in list order onto one graphics context. All overlays share one
 * render state, bounded by the world and the whole context, and one label placer that persists
 * across them. A vector overlay has its labels rendered right after it is drawn. Each visible
 * overlay is pushed to the screen before the next one begins.
 */
using System;

namespace WelvaZo.Core
{
    public class RenderWorkspace
    {
        /// <summary>
        /// Render the specified overlay list
        /// </summary>
        /// <param name="aOverlayList"></param>
        /// <param name="aGC"></param>
        public void RenderOverlays(OverlayList aOverlayList, IGraphicsContext aGC)
        {
            if (aOverlayList != null)
            {
                RenderState state = new();

                state.mGC = aGC;

                state.mGlobalBounds = Map.CoordinateMapper.GetWorldBounds();

                state.mPixelBounds = new Rectangle2Di(0, 0, aGC.Width(), aGC.Height());

                state.mLabelPlacer = new();

                try
                {
                    // The list is created once, outside the loop, so the same list goes to the
                    // label placer after every vector overlay.
                    LabelPlacer.AvoidanceRectList aAvoidanceRectList = new();

                    foreach (GeographicOverlay overlay in aOverlayList)
                    {
                        if (!overlay.IsHidden())
                        {
                            overlay.PrepareRender(state);

                            overlay.Draw(state);

                            if (overlay.IsVectorOverlay())
                            {
                                state.mLabelPlacer.GetPlacedLabelRects(aAvoidanceRectList);

                                state.mLabelPlacer.SetAvoidanceRectList(aAvoidanceRectList);

                                state.mLabelPlacer.RenderLabels(aGC);
                            }

                            //sends the overlay to the screen
                            Map.Instance.IncrementalRedraw(state.mGC);
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception from any overlay ends the loop, so later overlays are not
                    // drawn; the exception is reported and not rethrown.
                    exc.ReportException(e);
                }
            }
        }
    }
}

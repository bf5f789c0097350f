namespace WelvaZo.Core
{
    public class RenderState
    {
        /// <summary>
        /// The default state has no graphics context and no label placer, so callers must set both
        /// before drawing.
        /// </summary>
        public RenderState()
        {
            mGC = null;
            mGlobalBounds = new Rectangle2Dd();
            mPixelBounds = new Rectangle2Di();
        }

        public RenderState(RenderState aState)
        {
            // The graphics context and label placer are shared with the source, while both
            // rectangles are copied so that a copy can change its bounds on its own.
            mGC = aState.mGC;
            mLabelPlacer = aState.mLabelPlacer;
            mGlobalBounds = new Rectangle2Dd(aState.mGlobalBounds);
            mPixelBounds = new Rectangle2Di(aState.mPixelBounds);
        }

        //IGraphicsContext
        public IGraphicsContext mGC;

        //double precision rectangle bounding the area to render
        public Rectangle2Dd mGlobalBounds;

        //pixel rectangle indicating where the global bounds should be rendered on the display
        public Rectangle2Di mPixelBounds;

        //LabelPlacer: global label placing manager
        public LabelPlacer mLabelPlacer;
    }
}

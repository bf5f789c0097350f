namespace WelvaZo.Core
{
    /// <summary>
    /// A controller for managing user zooming of the map.  For simplicity this just
    /// zooms the loaded map.  In most applications you'll want to zoom data layers,
    /// base maps, and possibly search results, which is supported by the Map's CoordinateMapper
    /// class.
    /// </summary>
    public class ZoomController : Controller
    {
        public ZoomController()
        {
            Default();
        }

        /// <summary>
        /// Called to set defaults for zoom extent
        /// </summary>
        public void Default()
        {
            // A scale of 1 means no zoom; the baseline is reset as well so a later Change without
            // Begin still starts from 1.
            mBeginScale = 1;
            Scale = 1;
        }

        /// <summary>
        /// Called at start of interactive zoom event, is called once at start
        /// </summary>
        public void Begin()
        {
            // Stores the scale at the start of the gesture, so Change multiplies from there and
            // does not compound on each call.
            mBeginScale = Scale;
        }

        /// <summary>
        /// Called to change zoom extent during user moves mouse zooming
        /// </summary>
        ///
        /// <param name="aScale">Scale factor currently</param>
        public void Change(double aScale)
        {
            // A pinch factor is relative to the start of the gesture; for example baseline 2 times
            // 1.5 gives 3.
            Scale = mBeginScale * aScale;
        }

        /// <summary>
        /// Called at end of zoom event to reset zoom calculations
        /// </summary>
        public void End()
        {
        }

        /// <summary>
        /// Current zoom factor, above 1.0 is zooming in, below 1.0 is zooming out
        /// </summary>
        public double Scale { get; set; }

        // beginning scale of zooming
        private double mBeginScale;
    }
}

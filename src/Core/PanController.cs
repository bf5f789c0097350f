namespace WelvaZo.Core
{
    /// <summary>
    /// A controller for managing user panning of the map.  For simplicity this just
    /// pans the loaded map.  In most applications you'll want to pan data layers,
    /// base maps, and possibly search results, which is supported by the Map's CoordinateMapper
    /// class.
    /// </summary>
    public class PanController : Controller
    {
        public PanController()
        {
            Default();
        }

        /// <summary>
        /// Called to set defaults for pan extent
        /// </summary>
        public void Default()
        {
            PanX = 0;
            PanY = 0;
            IsPanning = false;
        }

        /// <summary>
        /// Called at start of interactive pan event, is called once at start
        /// </summary>
        public void Begin()
        {
            // Ending any pan still in progress first means a missing End call cannot leave a stale
            // baseline.
            End();
            // The offset at the start of the gesture is saved so that Change can add the gesture's
            // total delta to it.
            BeginPanX = PanX;
            BeginPanY = PanY;
            IsPanning = true;
        }

        /// <summary>
        /// Called to change pan extent during user moves mouse and dragging
        /// while panning
        /// </summary>
        /// <param name="aDeltaX">Amount of panning in X direction (in pixels)</param>
        /// <param name="aDeltaY">Amount of panning in Y direction (in pixels)</param>
        public void Change(double aDeltaX, double aDeltaY)
        {
            // Change calls made outside Begin/End are ignored.
            if (IsPanning)
            {
                // The deltas are measured from where the gesture began, not from the previous
                // Change; for example begin 10 plus delta 5 gives 15 every time.
                PanX = BeginPanX + aDeltaX;
                PanY = BeginPanY + aDeltaY;
            }
        }

        /// <summary>
        /// Called at end of pan event to reset panning calculations
        /// </summary>
        public void End()
        {
            IsPanning = false;
        }

        /// <summary>
        /// Pan distance in X direction
        /// </summary>
        public double PanX { get; set; }

        /// <summary>
        /// Pan distance in Y direction
        /// </summary>
        public double PanY { get; set; }

        /// <summary>
        /// Pan X coordinate at beginning of pan event, used to compute
        /// actual distance panned during a pan event
        /// </summary>
        private double BeginPanX { get; set; }

        /// <summary>
        /// Pan Y coordinate at beginning of pan event, used to compute
        /// actual distance panned during a pan event
        /// </summary>
        private double BeginPanY { get; set; }

        /// <summary>
        /// Flag to indicate whether we are actively panning
        /// </summary>
        private bool IsPanning { get; set; }
    }
}

namespace WelvaZo.Core
{
    /// <summary>
    /// Overlay that displays tiled data downloaded from an online data source on the map.
    /// </summary>
    public class GMapOverlay : TiledOnlineRasterOverlay
    {
        /// <summary>
        /// Adds no behavior. All tiling and download logic comes from TiledOnlineRasterOverlay.
        /// </summary>
        public GMapOverlay(OnlineDataSource aSource) : 
            base(aSource)
        {

        }
    }
}

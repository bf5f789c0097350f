namespace WelvaZo.Core
{
    /// <summary>
    /// Adds nothing to the tiled base; all URL building, tile layout and caching come from
    /// TiledOnlineRasterOverlay.
    /// </summary>
    public class OsmOverlay : TiledOnlineRasterOverlay
    {
        public OsmOverlay(OnlineDataSource aSource) : base(aSource)
        {
        }
    }
} // end of namespace WelvaZo.Core

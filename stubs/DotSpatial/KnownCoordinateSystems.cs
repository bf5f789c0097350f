// Stand-in for DotSpatial.Projections.KnownCoordinateSystems (DotSpatial is served by no registry); the work is handed on to ProjNET.
// Only the one system the app uses: Geographic.World.WGS1984.
namespace DotSpatial.Projections
{
    public static class KnownCoordinateSystems
    {
        public static class Geographic
        {
            public static class World
            {
                public static readonly ProjectionInfo WGS1984 = ProjectionInfo.FromProj4String("+proj=longlat +ellps=WGS84 +datum=WGS84 +no_defs");
            }
        }
    }
}

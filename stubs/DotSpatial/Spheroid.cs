// Stand-in for DotSpatial.Projections.Spheroid (DotSpatial is served by no registry); the work is handed on to ProjNET.
namespace DotSpatial.Projections
{
    public class Spheroid
    {
    }
}

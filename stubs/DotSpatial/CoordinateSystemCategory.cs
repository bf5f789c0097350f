// Stand-in for DotSpatial.Projections.CoordinateSystemCategory (DotSpatial is served by no registry); the work is handed on to ProjNET.
namespace DotSpatial.Projections
{
    public class CoordinateSystemCategory
    {
    }
}

// Stand-in for DotSpatial.Projections.CoordinateSystemCategory (DotSpatial is served by no registry); the work is handed on to ProjNET.
// The fragment uses it only as a parameter, property or return type; no member of it is called.
namespace DotSpatial.Projections
{
    public class CoordinateSystemCategory
    {
    }
}

// Stand-in for DotSpatial.Projections.Reproject (DotSpatial is served by no registry); the work is handed on to ProjNET.
// Points go through latitude/longitude on the systems' own ellipsoids: no datum shift is applied (the app shifts datums itself).
using System;

namespace DotSpatial.Projections
{
    public static class Reproject
    {
        /// <summary>Reprojects points xy[2*i], xy[2*i+1] for i in startIndex..startIndex+numPoints-1 in place; z is left as it is.
        /// A point that cannot be projected comes back as NaN.</summary>
        public static void ReprojectPoints(double[] xy, double[] z, ProjectionInfo source, ProjectionInfo dest, int startIndex, int numPoints)
        {
            for (int i = startIndex; i < startIndex + numPoints; i++)
            {
                double[] lPt = { xy[2 * i], xy[2 * i + 1] };
                try
                {
                    if (!source.IsLatLon)
                    {
                        lPt = source.Inverse.Transform(lPt);
                        if (!source.Over) lPt[0] = Math.IEEERemainder(lPt[0], 360.0);
                    }
                    if (!dest.IsLatLon) lPt = dest.Forward.Transform(lPt);
                }
                catch (Exception)
                {
                    lPt = new[] { double.NaN, double.NaN };
                }
                xy[2 * i] = lPt[0];
                xy[2 * i + 1] = lPt[1];
            }
        }
    }
}

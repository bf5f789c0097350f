using System;

namespace DotSpatial.Projections.Transforms
{
    /// <summary>
    /// Flags that tell which derivatives of a transform are computed analytically.
    /// </summary>
    [Flags]
    public enum AnalyticModes
    {
        /// <summary>
        /// Derivatives dx/dlam and dy/dlam are analytical.
        /// </summary>
        IsAnalXlYl = 1,

        /// <summary>
        /// Derivatives dx/dphi and dy/dphi are analytical.
        /// </summary>
        IsAnalXpYp = 2,

        /// <summary>
        /// The scale factors h and k are analytical.
        /// </summary>
        IsAnalHk = 4,

        /// <summary>
        /// The convergence is analytical.
        /// </summary>
        IsAnalConv = 8
    }
}

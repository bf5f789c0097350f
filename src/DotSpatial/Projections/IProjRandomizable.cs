using System;

namespace DotSpatial.Projections
{
    /// <summary>
    /// Describes a method signature that added random variation to a projection.
    /// </summary>
    public interface IProjRandomizable
    {
        #region Methods

        /// <summary>
        /// Adds a random variation to a projection.
        /// </summary>
        /// <param name="generator">The random number generator.</param>
        void Randomize(Random generator);

        #endregion
    }
}

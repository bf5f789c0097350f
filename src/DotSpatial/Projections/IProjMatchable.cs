using System.Collections.Generic;

namespace DotSpatial.Projections
{
    /// <summary>
    /// Describes an object that can be matched against another one.
    /// </summary>
    public interface IProjMatchable
    {
        #region Methods

        /// <summary>
        /// Compares this object with another one and lists the properties that do not match.
        /// </summary>
        /// <param name="other">The Other coordinate system to match.</param>
        /// <param name="mismatchedProperties">A list of property name strings.</param>
        /// <returns>True, if the objects match.</returns>
        bool Matches(IProjMatchable other, out List<string> mismatchedProperties);

        #endregion
    }
}

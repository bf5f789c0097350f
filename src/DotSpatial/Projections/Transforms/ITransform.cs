using System;

namespace DotSpatial.Projections.Transforms
{
    /// <summary>
    /// This interface provides the format for the forward and inverse methods, as well as
    /// the static members that provide quick identification about this projection.
    /// </summary>
    public interface ITransform : ICloneable
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name of the transform.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets the proj4 name of the transform.
        /// </summary>
        string Proj4Name { get; }

        /// <summary>
        /// Gets an array of aliases to look for to identify the appropriate proj.4 name.
        /// </summary>
        string[] Proj4Aliases { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the coordinates transformation with the values from another projection info.
        /// </summary>
        /// <param name="proj">The proj parameters.</param>
        void Init(ProjectionInfo proj);

        /// <summary>
        /// Forward project coordinates.
        /// </summary>
        /// <param name="xy">An array of xy coordinates.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="numPoints">The number of points in the arrays to Project, starting from the start index.</param>
        void Forward(double[] xy, int startIndex, int numPoints);

        /// <summary>
        /// Inverse project coordinates.
        /// </summary>
        /// <param name="xy">An array of xy coordinates.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="numPoints">The number of points in the arrays to Project, starting from the start index.</param>
        void Inverse(double[] xy, int startIndex, int numPoints);

        /// <summary>
        /// An alternate processing mode of this projection, if supported.
        /// </summary>
        /// <param name="lp">A two-element array of long, lat.</param>
        /// <param name="p">The parent projection info.</param>
        /// <param name="fac">The factors.</param>
        void Special(double[] lp, ProjectionInfo p, Factors fac);

        #endregion
    }
}

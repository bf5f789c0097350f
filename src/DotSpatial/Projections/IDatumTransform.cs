namespace DotSpatial.Projections
{
    /// <summary>
    /// This interface allows the source semi-major and semi-minor axis, as well as the
    /// destination semi-major and semi-minor axis to be used.
    /// </summary>
    public interface IDatumTransform
    {
        #region Methods

        /// <summary>
        /// Transforms the coordinates from the source projection to the destination projection.
        /// </summary>
        /// <param name="source">The source projection info.</param>
        /// <param name="dest">The destination projection info.</param>
        /// <param name="xy">An array of xy coordinates.</param>
        /// <param name="z">An array of z coordinates.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="numPoints">The number of points in the arrays to Project, starting from the start index.</param>
        void Transform(ProjectionInfo source, ProjectionInfo dest, double[] xy, double[] z, int startIndex, int numPoints);

        #endregion
    }
}

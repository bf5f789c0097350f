namespace DotSpatial.Projections
{
    /// <summary>
    /// This interface describes one stage of a datum transformation pipeline.
    /// </summary>
    public interface IDatumTransformStage
    {
        #region Properties

        /// <summary>
        /// Gets the name of the source datum.
        /// </summary>
        string FromDatum { get; }

        /// <summary>
        /// Gets the name of the destination datum.
        /// </summary>
        string ToDatum { get; }

        /// <summary>
        /// Gets the transformation method.
        /// </summary>
        TransformMethod Method { get; }

        /// <summary>
        /// Gets the value of the shift in X axis.
        /// </summary>
        double DeltaX { get; }

        /// <summary>
        /// Gets the value of the shift in Y axis.
        /// </summary>
        double DeltaY { get; }

        /// <summary>
        /// Gets the value of the shift in Z axis.
        /// </summary>
        double DeltaZ { get; }

        /// <summary>
        /// Gets the value of the rotation around the X axis.
        /// </summary>
        double RotateX { get; }

        /// <summary>
        /// Gets the value of the rotation around the Y axis.
        /// </summary>
        double RotateY { get; }

        /// <summary>
        /// Gets the value of the rotation around the Z axis.
        /// </summary>
        double RotateZ { get; }

        /// <summary>
        /// Gets value of the scale correction.
        /// </summary>
        double DeltaScale { get; }

        /// <summary>
        /// Gets the name of the grid shift file.
        /// </summary>
        string GridShiftTable { get; }

        /// <summary>
        /// Gets a value indicating whether the transformation should be reversed.
        /// </summary>
        bool ApplyTableInverse { get; }

        /// <summary>
        /// Gets the ellipse parameters for the source.
        /// </summary>
        Spheroid FromSpheroid { get; }

        /// <summary>
        /// Gets the ellipse parameters for the destination.
        /// </summary>
        Spheroid ToSpheroid { get; }

        #endregion
    }
}

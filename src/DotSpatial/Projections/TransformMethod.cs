namespace DotSpatial.Projections
{
    /// <summary>
    /// Datum transform method.
    /// </summary>
    public enum TransformMethod
    {
        /// <summary>
        /// Use a Grid Shift method to transform.
        /// </summary>
        GridShift,

        /// <summary>
        /// Use a three parameter (translation) transform.
        /// </summary>
        Param3,

        /// <summary>
        /// Use a fully featured 7 parameter transform.
        /// </summary>
        Param7
    }
}

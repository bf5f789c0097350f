namespace DotSpatial.Projections
{
    /// <summary>
    /// An enumeration of the types of Auxiliary spheres
    /// </summary>
    public enum AuxiliarySphereType
    {
        /// <summary>
        /// The semimajor axis is the radius.
        /// </summary>
        SemimajorAxis,

        /// <summary>
        /// The semiminor axis is the radius.
        /// </summary>
        SemiminorAxis,

        /// <summary>
        /// The authalic radius is the radius.
        /// </summary>
        Authalic,

        /// <summary>
        /// Authalic radius where converted latitudes are passed between functions
        /// </summary>
        AuthalicWithConvertedLatitudes,

        /// <summary>
        /// The type of sphere has not been specified
        /// </summary>
        NotSpecified
    }
}

namespace DotSpatial.Projections
{
    /// <summary>
    /// Proj4Datum.
    /// </summary>
    public enum Proj4Datum
    {
        /// <summary>
        /// The WGS84 datum.
        /// </summary>
        WGS84,

        /// <summary>
        /// The GGRS87 datum.
        /// </summary>
        GGRS87,

        /// <summary>
        /// The NAD83 datum.
        /// </summary>
        NAD83,

        /// <summary>
        /// The NAD27 datum.
        /// </summary>
        NAD27,

        /// <summary>
        /// The Potsdam datum.
        /// </summary>
        Potsdam,

        /// <summary>
        /// The Carthage datum.
        /// </summary>
        Carthage,

        /// <summary>
        /// The Hermannskogel datum.
        /// </summary>
        Hermannskogel,

        /// <summary>
        /// The Ire65 datum.
        /// </summary>
        Ire65,

        /// <summary>
        /// The Nzgd49 datum.
        /// </summary>
        Nzgd49,

        /// <summary>
        /// The OSGB36 datum.
        /// </summary>
        OSGB36
    }
}

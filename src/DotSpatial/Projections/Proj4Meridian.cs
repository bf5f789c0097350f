namespace DotSpatial.Projections
{
    /// <summary>
    /// Proj4Meridian.
    /// </summary>
    public enum Proj4Meridian
    {
        /// <summary>
        /// The proj4 Greenwich prime meridian.
        /// </summary>
        Greenwich,

        /// <summary>
        /// The proj4 Lisbon prime meridian.
        /// </summary>
        Lisbon,

        /// <summary>
        /// The proj4 Paris prime meridian.
        /// </summary>
        Paris,

        /// <summary>
        /// The proj4 Bogota prime meridian.
        /// </summary>
        Bogota,

        /// <summary>
        /// The proj4 Madrid prime meridian.
        /// </summary>
        Madrid,

        /// <summary>
        /// The proj4 Rome prime meridian.
        /// </summary>
        Rome,

        /// <summary>
        /// The proj4 Bern prime meridian.
        /// </summary>
        Bern,

        /// <summary>
        /// The proj4 Jakarta prime meridian.
        /// </summary>
        Jakarta,

        /// <summary>
        /// The proj4 Ferro prime meridian.
        /// </summary>
        Ferro,

        /// <summary>
        /// The proj4 Brussels prime meridian.
        /// </summary>
        Brussels,

        /// <summary>
        /// The proj4 Stockholm prime meridian.
        /// </summary>
        Stockholm,

        /// <summary>
        /// The proj4 Athens prime meridian.
        /// </summary>
        Athens,

        /// <summary>
        /// The proj4 Oslo prime meridian.
        /// </summary>
        Oslo
    }
}

namespace DotSpatial.Projections
{
    /// <summary>
    /// Datum Type (WKT or other specification).
    /// </summary>
    public enum DatumType
    {
        /// <summary>
        /// TOWGS84 is absent for the datum. In this case ignore the datum in transformations, and just
        /// use the prime meridian.
        /// </summary>
        Unknown,

        /// <summary>
        /// TOWGS84 has only 3 parameters. In this case apply the 3 translational parameters, but do not
        /// apply any rotation or change to scale.
        /// </summary>
        Param3,

        /// <summary>
        /// TOWGS84 has 7 parameters. In this case apply the full 7 parameter datum shift.
        /// </summary>
        Param7,

        /// <summary>
        /// This datum has an associated gridshift file. Use it instead of TOWGS 84 transformations.
        /// </summary>
        GridShift,

        /// <summary>
        /// This datum has a 0 shift to WGS84.
        /// </summary>
        WGS84
    }
}

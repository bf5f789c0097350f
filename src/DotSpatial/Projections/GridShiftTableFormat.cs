namespace DotSpatial.Projections
{
    /// <summary>
    /// Formats of grid shift tables.
    /// </summary>
    public enum GridShiftTableFormat
    {
        /// <summary>
        /// DAT Grid Shift format.
        /// </summary>
        DAT,

        /// <summary>
        /// GSB Grid Shift format.
        /// </summary>
        GSB,

        /// <summary>
        /// LLA Grid Shift format.
        /// </summary>
        LLA,

        /// <summary>
        /// LOS Grid Shift format.
        /// </summary>
        LOS
    }
}

namespace DotSpatial.Projections
{
    /// <summary>
    /// Defines Esri-specific string conversion for a coordinate system.
    /// </summary>
    public interface IEsriString
    {
        #region Methods

        /// <summary>
        /// Writes this object as an Esri string.
        /// </summary>
        /// <returns>An Esri string.</returns>
        string ToEsriString();

        /// <summary>
        /// The reverse of ToEsriString, which reads this object from an Esri string.
        /// </summary>
        /// <param name="esriString">The Esri string to parse.</param>
        void ParseEsriString(string esriString);

        #endregion
    }
}

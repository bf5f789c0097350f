namespace DotSpatial.Projections
{
    /// <summary>
    /// Interface for CoordinateSystemCategories. Which hold the categories as strings.
    /// When the returned strings are passed into the GetCategory() method the corresponding CoordinateSystemCategory is returned.
    /// The CategoryNames and Categories are databound to the display in the Projected Coordinate System Selection Tool.
    /// </summary>
    public interface ICoordinateSystemCategoryHolder
    {
        #region Properties

        /// <summary>
        /// Gets an array of Category names as strings.
        /// </summary>
        string[] Names { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the CoordinateSystemCategory for the appropriate name.
        /// </summary>
        /// <param name="name">Name of the category.</param>
        /// <returns>Found Category.</returns>
        CoordinateSystemCategory GetCategory(string name);

        #endregion
    }
}

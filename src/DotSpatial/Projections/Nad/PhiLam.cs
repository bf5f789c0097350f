namespace DotSpatial.Projections.Nad
{
    /// <summary>
    /// A Phi and Lambda pair.
    /// </summary>
    public struct PhiLam
    {
        #region Fields

        /// <summary>
        /// The lambda value;
        /// </summary>
        public double Lambda;

        /// <summary>
        /// The Phi value.
        /// </summary>
        public double Phi;

        #endregion
    }
}

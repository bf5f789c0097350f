namespace WelvaZo.Core
{
	/// <summary>
	/// List of double type coordinate values
	/// </summary>
	public class CoordinateList : ListEx<double>
	{
		#region Public methods

		/// <summary>
		/// Plain list of double values with no added behaviour.
		/// </summary>
		public CoordinateList() : base() { }
		public CoordinateList(int aCapacity) : base(aCapacity) { }

		#endregion
	}
}

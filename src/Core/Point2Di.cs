namespace WelvaZo.Core
{
	/// <summary>
	/// List of 2D integer coordinates
	/// </summary>
	public class PointList2Di : ListEx<Point2Di>
	{
		#region Public methods

		public PointList2Di() : base() { }
		public PointList2Di(int aCapacity) : base(aCapacity) { }

		#endregion
	}

	/// <summary>
	/// List of lists of 2D integer coordinates
	/// </summary>
	public class PointListList2Di : ListEx<PointList2Di>
	{
		#region Public members

		/// <summary>
		/// Plain list of integer point lists.
		/// </summary>
		public PointListList2Di() : base() { }
		public PointListList2Di(int aCapacity) : base(aCapacity) { }

		#endregion
	}
}

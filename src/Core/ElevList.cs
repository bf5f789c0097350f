namespace WelvaZo.Core
{
	/// <summary>
	/// List of single-precision floating point elevation values
	/// </summary>
	public class ElevList : ListEx<float>
	{
		#region Public methods

		/// <summary>
		/// Plain list of float values with no added behaviour.
		/// </summary>
		public ElevList() : base() { }
		public ElevList(int aCapacity) : base(aCapacity) { }

		#endregion
	}
}

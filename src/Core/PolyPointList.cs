namespace WelvaZo.Core
{
	/// <summary>
	/// List of point lists (e.g. the parts of a clipped line).
	/// </summary>
	public class PolyPointList : ListEx<PolyPoint>
	{
		public PolyPointList() : base()
		{
		}

		public PolyPointList(int aCapacity) : base(aCapacity)
		{
		}
	}
}

namespace WelvaZo.Core
{
	/// <summary>
	/// List of vertex times (seconds), one per vertex.
	/// </summary>
	public class TimeList : ListEx<uint>
	{
		public TimeList() : base()
		{
		}

		public TimeList(int aCapacity) : base(aCapacity)
		{
		}
	}
}

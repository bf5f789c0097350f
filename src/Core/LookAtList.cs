namespace WelvaZo.Core
{
	/// <summary>
	/// List of vertex camera views, one per vertex.
	/// </summary>
	public class LookAtList : ListEx<LookAt>
	{
		public LookAtList() : base()
		{
		}

		public LookAtList(int aCapacity) : base(aCapacity)
		{
		}
	}
}

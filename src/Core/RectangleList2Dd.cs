namespace WelvaZo.Core
{
	/// <summary>
	/// List of rectangles.
	/// </summary>
	public class RectangleList2Dd : ListEx<Rectangle2Dd>
	{
		public RectangleList2Dd() : base()
		{
		}

		public RectangleList2Dd(int aCapacity) : base(aCapacity)
		{
		}
	}
}

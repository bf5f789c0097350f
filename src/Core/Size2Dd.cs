namespace WelvaZo.Core
{
	/// <summary>
	/// 2D size with double precision.
	/// </summary>
	public struct Size2Dd
	{
		public double Width;
		public double Height;

		public Size2Dd(double aWidth, double aHeight)
		{
			Width = aWidth;
			Height = aHeight;
		}

		public Size2Dd(Size2Dd aSize)
			: this(aSize.Width, aSize.Height)
		{
		}
	}
}

namespace WelvaZo.Core
{
	/// <summary>
	/// 2D size with integer precision.
	/// </summary>
	public struct Size2Di
	{
		public int Width;
		public int Height;

		public Size2Di(int aWidth, int aHeight)
		{
			Width = aWidth;
			Height = aHeight;
		}
	}
}

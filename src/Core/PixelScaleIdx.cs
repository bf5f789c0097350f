namespace WelvaZo.Core
{
	/// <summary>
	/// Indices into a pixel scale array.
	/// </summary>
	public enum PixelScaleIdx
	{
		X = 0,
		Y
	}
}

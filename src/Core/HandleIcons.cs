namespace WelvaZo.Core
{
	/// <summary>
	/// Vertex handle styles; the value is the handle radius in pixels.
	/// </summary>
	public enum HandleIcons : byte
	{
		Solid = 3
	}
}

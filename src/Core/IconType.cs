namespace WelvaZo.Core
{
	/// <summary>
	/// Icon attached to a line feature (stored as a byte in packages).
	/// </summary>
	public enum IconType : byte
	{
		None = 0
	}
}

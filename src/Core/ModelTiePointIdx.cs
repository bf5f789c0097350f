namespace WelvaZo.Core
{
	/// <summary>
	/// Indices into a GeoTIFF-style model tie point (raster I, J to model X, Y).
	/// </summary>
	public enum ModelTiePointIdx
	{
		I = 0,
		J,
		K,
		X,
		Y,
		Z
	}
}

namespace WelvaZo.Core
{
	/// <summary>
	/// Mesh over a raster's pixel grid (X = column, Y = row) whose nodes hold the vertical pixel
	/// scale (X and Y) that the overlay computes for that pixel without a mesh.
	/// </summary>
	public class VertPixScaleMesh : CoordMeshBase
	{
		private RasterOverlay mOverlay;

		public VertPixScaleMesh(RasterOverlay aOverlay)
		{
			mOverlay = aOverlay;
		}

		protected override bool ConvertPoint(ref double aX, ref double aY)
		{
			double lScaleX = 0, lScaleY = 0;
			mOverlay.GetVerticalPixelScaleXY(ref lScaleX, ref lScaleY, MathUtils.Round32(aY), MathUtils.Round32(aX), false);
			aX = lScaleX;
			aY = lScaleY;
			return !double.IsNaN(lScaleX) && !double.IsNaN(lScaleY) && !double.IsInfinity(lScaleX) && !double.IsInfinity(lScaleY);
		}
	}
}

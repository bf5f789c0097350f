namespace WelvaZo.Core
{
	/// <summary>
	/// Mesh that speeds up an ImageRectifier's pixel/ground conversion; each node is converted
	/// with the rectifier's full (non-mesh) projection.
	/// </summary>
	public class RectificationMesh : CoordMeshBase
	{
		private ImageRectifier mRectifier;
		private bool mGroundToPixel;

		/// <param name="aGroundToPixel">true to convert ground to pixel, false for pixel to ground</param>
		public RectificationMesh(ImageRectifier aRectifier, bool aGroundToPixel)
		{
			mRectifier = aRectifier;
			mGroundToPixel = aGroundToPixel;
		}

		protected override bool ConvertPoint(ref double aX, ref double aY)
		{
			if (mGroundToPixel)
				mRectifier.ProjectGroundToPixel(ref aX, ref aY, true);
			else
				mRectifier.ProjectPixelToGround(ref aX, ref aY, true);
			return !double.IsNaN(aX) && !double.IsNaN(aY) && !double.IsInfinity(aX) && !double.IsInfinity(aY);
		}
	}
}

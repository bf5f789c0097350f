// Stand-in for Android.Graphics.Matrix: a 3x3 transform held as an SKMatrix.
using SkiaSharp;

namespace Android.Graphics
{
	public class Matrix : Java.Lang.Object
	{
		internal SKMatrix mMatrix = SKMatrix.Identity;

		public bool PreRotate(float aDegrees)
		{
			mMatrix = SKMatrix.Concat(mMatrix, SKMatrix.CreateRotationDegrees(aDegrees));
			return true;
		}

		public bool PostRotate(float aDegrees)
		{
			mMatrix = SKMatrix.Concat(SKMatrix.CreateRotationDegrees(aDegrees), mMatrix);
			return true;
		}
	}
}

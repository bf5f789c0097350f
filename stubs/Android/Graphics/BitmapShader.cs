// Stand-in for Android.Graphics.BitmapShader: fills with a bitmap, tiled in x and y as asked.
namespace Android.Graphics
{
	public class BitmapShader : Shader
	{
		public BitmapShader(Bitmap aBitmap, TileMode aTileX, TileMode aTileY)
		{
			mShader = SkiaSharp.SKShader.CreateBitmap(aBitmap.mSkBitmap, ToSk(aTileX), ToSk(aTileY));
		}
	}
}

// Stand-in for Android.Graphics.Shader: the base of paint sources that fill with something other than a colour.
namespace Android.Graphics
{
	public class Shader : Java.Lang.Object
	{
		public enum TileMode { Clamp, Repeat, Mirror }

		internal SkiaSharp.SKShader mShader;

		internal static SkiaSharp.SKShaderTileMode ToSk(TileMode aMode)
		{
			return aMode == TileMode.Repeat ? SkiaSharp.SKShaderTileMode.Repeat : aMode == TileMode.Mirror ? SkiaSharp.SKShaderTileMode.Mirror : SkiaSharp.SKShaderTileMode.Clamp;
		}
	}
}

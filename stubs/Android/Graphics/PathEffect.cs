// Stand-in for Android.Graphics.PathEffect: the base of effects applied to a stroke's outline.
namespace Android.Graphics
{
	public class PathEffect : Java.Lang.Object
	{
		internal SkiaSharp.SKPathEffect mEffect;
	}
}

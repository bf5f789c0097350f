// Stand-in for Android.Graphics.DashPathEffect: dashes a stroke by on/off intervals.
namespace Android.Graphics
{
	public class DashPathEffect : PathEffect
	{
		public DashPathEffect(float[] aIntervals, float aPhase)
		{
			mEffect = SkiaSharp.SKPathEffect.CreateDash(aIntervals, aPhase);
		}
	}
}

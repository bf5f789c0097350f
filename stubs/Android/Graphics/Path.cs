// Stand-in for Android.Graphics.Path: an outline of lines held as an SKPath.
using SkiaSharp;

namespace Android.Graphics
{
	/// <summary>
	/// Forwards each outline call straight to the wrapped SKPath.
	/// </summary>
	public class Path : Java.Lang.Object
	{
		public enum FillType { Winding, EvenOdd }

		internal SKPath mPath = new SKPath();

		public void MoveTo(float aX, float aY) { mPath.MoveTo(aX, aY); }
		public void LineTo(float aX, float aY) { mPath.LineTo(aX, aY); }
		public void Close() { mPath.Close(); }

		public void SetFillType(FillType aType)
		{
			mPath.FillType = aType == FillType.EvenOdd ? SKPathFillType.EvenOdd : SKPathFillType.Winding;
		}

		protected override void Dispose(bool aDisposing)
		{
			mPath.Dispose();
			base.Dispose(aDisposing);
		}
	}
}

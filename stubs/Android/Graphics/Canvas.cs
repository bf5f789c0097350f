// Stand-in for Android.Graphics.Canvas: draws into a Bitmap through an SKCanvas.
using SkiaSharp;

namespace Android.Graphics
{
	public class Canvas : Java.Lang.Object
	{
		private SKCanvas mCanvas;

		public Canvas(Bitmap aBitmap)
		{
			// Android's Canvas constructor throws for an immutable bitmap; this stub accepts any
			// bitmap.
			mCanvas = new SKCanvas(aBitmap.mSkBitmap);
		}

		public void DrawArc(RectF aOval, float aStartAngle, float aSweepAngle, bool aUseCenter, Paint aPaint)
		{
			mCanvas.DrawArc(aOval.ToSk(), aStartAngle, aSweepAngle, aUseCenter, aPaint.mPaint);
		}

		public void DrawBitmap(Bitmap aBitmap, Matrix aMatrix, Paint aPaint)
		{
			mCanvas.Save();
			mCanvas.Concat(aMatrix.mMatrix);
			mCanvas.DrawBitmap(aBitmap.mSkBitmap, 0, 0, aPaint?.mPaint);
			mCanvas.Restore();
		}

		public void DrawCircle(float aX, float aY, float aRadius, Paint aPaint) { mCanvas.DrawCircle(aX, aY, aRadius, aPaint.mPaint); }

		// Android draws the colour over what is there (SRC_OVER).
		public void DrawColor(Color aColor) { mCanvas.DrawColor(aColor.ToSk(), SKBlendMode.SrcOver); }

		public void DrawLine(float aX1, float aY1, float aX2, float aY2, Paint aPaint) { mCanvas.DrawLine(aX1, aY1, aX2, aY2, aPaint.mPaint); }
		public void DrawPath(Path aPath, Paint aPaint) { mCanvas.DrawPath(aPath.mPath, aPaint.mPaint); }
		public void DrawRect(float aLeft, float aTop, float aRight, float aBottom, Paint aPaint) { mCanvas.DrawRect(new SKRect(aLeft, aTop, aRight, aBottom), aPaint.mPaint); }

		public void DrawText(string aText, float aX, float aY, Paint aPaint)
		{
			mCanvas.DrawText(aText, aX, aY, (SKTextAlign)aPaint.TextAlign, aPaint.mFont, aPaint.mPaint);
		}

		public int Save() { return mCanvas.Save(); }
		public void Restore() { mCanvas.Restore(); }
		public void Rotate(float aDegrees, float aX, float aY) { mCanvas.RotateDegrees(aDegrees, aX, aY); }
		public void Scale(float aX, float aY) { mCanvas.Scale(aX, aY); }
		public void Translate(float aX, float aY) { mCanvas.Translate(aX, aY); }

		protected override void Dispose(bool aDisposing)
		{
			mCanvas.Dispose();
			base.Dispose(aDisposing);
		}
	}
}

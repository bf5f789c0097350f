#if __ANDROID__
using System;
using System.Linq;
using Android.Graphics;

using WelvaZo.Core;
using Shader = Android.Graphics.Shader;

namespace WelvaZo.Droid
{
	public class GraphicsContextAndroid : Core.IGraphicsContext
	{
		private Android.Graphics.Bitmap mBitmap;
		private Android.Graphics.Canvas mCanvas;
		private bool mIsDisposed;
		private float mDensity;
		private bool mIsHighRes;
    	private Core.Color mBkColor;
    	private int mX;
    	private int mY;
		private Core.IGraphicsContext.Pen mPen;
    	private Android.Graphics.Paint mPaintPen;
    	private Core.IGraphicsContext.Brush mBrush;
    	private Android.Graphics.Paint mPaintBrush;
		private Android.Graphics.Paint mPaintPattern;
		private Android.Graphics.Paint.Align mOldPenTextAlign;
		private Android.Graphics.Paint.Style mOldPenStyle;
		private float mOldPenTextSize;

		public GraphicsContextAndroid(int aWidth, int aHeight) :
			base(aWidth,aHeight)
		{
			mBitmap = Android.Graphics.Bitmap.CreateBitmap(aWidth,aHeight, 
				Android.Graphics.Bitmap.Config.Argb8888);
			mCanvas = new Android.Graphics.Canvas(mBitmap);
			mIsDisposed = false;
			mDensity = MainActivity.Instance.Resources.DisplayMetrics.Density;
    		mIsHighRes = Core.Map.Instance.IsHighResAndroidDevice();
    		mBkColor = new Core.Color(255,255,255);
    		mX = 0;
    		mY = 0;
			mPen = new Pen(Pen.PenStyle.PS_NULL,0,new Core.Color());
			mPaintPen = new Paint();
			mPaintPen.SetARGB(255,0,0,0);
			mPaintPen.SetStyle(Paint.Style.Stroke);
			mPaintPen.StrokeWidth = 1 * mDensity;
			mPaintPen.AntiAlias = true;
    		mBrush = new Brush(Brush.BrushStyle.BS_NULL,new Core.Color());
			mPaintBrush = new Paint();
			mPaintBrush.SetARGB(255,0,0,0);
			mPaintBrush.SetStyle(Paint.Style.Fill);
			mPaintBrush.AntiAlias = true;

			mPaintPattern = new Paint();
			mPaintPattern.SetARGB(255,0,0,0);
			mPaintPattern.SetStyle(Paint.Style.Stroke);
			mPaintPattern.StrokeWidth = 1 * mDensity;
			mPaintPattern.AntiAlias = true;
			
			SavePenTextProperties();
    	}
    	
    	public Android.Graphics.Bitmap ToAndroidGraphicsBitmap()
    	{
			return mBitmap.Copy(mBitmap.GetConfig(),false);
    	}

		public override void Dispose()
		{
			if (!mIsDisposed)
			{
				mCanvas.Dispose();
				mBitmap.Dispose();
			}

			mIsDisposed = true;
			System.GC.SuppressFinalize(this);
		}
		
		public override Core.Bitmap ToBitmap()
		{
			int[] bufferRow=new int[mWidth];
		
			Core.Bitmap bmp=new Core.Bitmap();
			bmp.Create(mWidth,mHeight,32);	// always create as RGBA so we never have to deal with the pallete
		
			for (int row=0; row < mHeight; row++)
			{
				mBitmap.GetPixels(bufferRow,0,mWidth,0,row,mWidth,1);
				bmp.SetPixelRow(row,0,mWidth,bufferRow);
			}
		
			return bmp;
		}
		
		public override Core.Color SetBkColor(Core.Color aColor) {
		    Core.Color oldBackColor = mBkColor;
			mBkColor = aColor;
			Android.Graphics.Color bkColor = new Android.Graphics.Color();
			bkColor.R = aColor.R;
			bkColor.G = aColor.G;
			bkColor.B = aColor.B;
			bkColor.A = aColor.A;
			mCanvas.DrawColor(bkColor);
			return oldBackColor;
		}

		public override IGraphicsContext.BkMode SetBkMode(IGraphicsContext.BkMode aMode)
		{
			return IGraphicsContext.BkMode.OPAQUE;
		}

		public override void SelectPen(IGraphicsContext.Pen aPen)
		{
			mPen = aPen;
			mPaintPen.SetARGB((int)(aPen.Color.A),(int)(aPen.Color.R),(int)(aPen.Color.G),(int)(aPen.Color.B));
            int width = aPen.Width;
            if (width == 0)
            {
                width = 1;
            }
			mPaintPen.StrokeWidth = width * mDensity;
			mPaintPen.SetStyle(Paint.Style.Stroke);

            float[] intervals = null;
			switch (aPen.Style)
			{
			    case IGraphicsContext.Pen.PenStyle.PS_DASH:
                    intervals = new float[2];
					intervals[0] = 10 * mDensity;
					intervals[1] = 2 * mDensity;
                    break;
			    case IGraphicsContext.Pen.PenStyle.PS_DOT:
                    intervals = new float[2];
					intervals[0] = 2 * mDensity;
					intervals[1] = 2 * mDensity;
                    break;
			    case IGraphicsContext.Pen.PenStyle.PS_DASHDOT:
                    intervals = new float[4];
					intervals[0] = 10 * mDensity;
					intervals[1] = 2 * mDensity;
					intervals[2] = 2 * mDensity;
					intervals[3] = 2 * mDensity;
                    break;
			    case IGraphicsContext.Pen.PenStyle.PS_DASHDOTDOT:
                    intervals = new float[6];
					intervals[0] = 10 * mDensity;
					intervals[1] = 2 * mDensity;
					intervals[2] = 2 * mDensity;
					intervals[3] = 2 * mDensity;
					intervals[4] = 2 * mDensity;
					intervals[5] = 2 * mDensity;
                    break;
			    case IGraphicsContext.Pen.PenStyle.PS_SOLID:
                    break;
			    case IGraphicsContext.Pen.PenStyle.PS_NULL:
                    break;
			}
			if (intervals != null)
			{
				float phase = 0;
			    PathEffect dashed = new DashPathEffect(intervals, phase);
                mPaintPen.SetPathEffect(dashed);
			}
            else
            {
                mPaintPen.SetPathEffect(null);
            }

            mPaintPen.StrokeCap = (aPen.UseFlatEndCaps ? Paint.Cap.Butt : Paint.Cap.Round);
		}

		public override void SelectPen(UIFactory.Pen aPen)
		{
			Core.IGraphicsContext.Pen gcPen = aPen.GetGCPen();
            SelectPen(gcPen);
        }

		public override void SelectBrush(Core.IGraphicsContext.Brush aBrush) {
			mBrush = aBrush;
			mPaintBrush.SetARGB((int)(aBrush.Color.A),(int)(aBrush.Color.R),(int)(aBrush.Color.G),(int)(aBrush.Color.B));
			mPaintBrush.SetStyle(Paint.Style.Fill);
			BitmapShader shader = null;
            mPaintPattern.Color = mPaintBrush.Color;
			switch (aBrush.Style)
			{
			    case IGraphicsContext.Brush.BrushStyle.BS_BDIAGONAL:
                    shader = new BitmapShader(CreateBackwardDiagonalHatchPattern(),Shader.TileMode.Repeat,Shader.TileMode.Repeat);
                    break;
			    case IGraphicsContext.Brush.BrushStyle.BS_CROSS:
                    shader = new BitmapShader(CreateCrossHatchPattern(),Shader.TileMode.Repeat,Shader.TileMode.Repeat);
                    break;
			    case IGraphicsContext.Brush.BrushStyle.BS_DIAGCROSS:
                    shader = new BitmapShader(CreateDiagonalCrossHatchPattern(),Shader.TileMode.Repeat,Shader.TileMode.Repeat);
                    break;
			    case IGraphicsContext.Brush.BrushStyle.BS_FDIAGONAL:
                    shader = new BitmapShader(CreateForwardDiagonalHatchPattern(),Shader.TileMode.Repeat,Shader.TileMode.Repeat);
                    break;
			    case IGraphicsContext.Brush.BrushStyle.BS_HORIZONTAL:
                    shader = new BitmapShader(CreateHorizontalHatchPattern(),Shader.TileMode.Repeat,Shader.TileMode.Repeat);
                    break;
			    case IGraphicsContext.Brush.BrushStyle.BS_VERTICAL:
                    shader = new BitmapShader(CreateVerticalHatchPattern(),Shader.TileMode.Repeat,Shader.TileMode.Repeat);
                    break;
			    case IGraphicsContext.Brush.BrushStyle.BS_SOLID:
                    break;
			    case IGraphicsContext.Brush.BrushStyle.BS_NULL:
                    break;
			}
            mPaintBrush.SetShader(shader);
		}

	    public override void SelectBrush(UIFactory.Brush aBrush)
	    {
	        Core.IGraphicsContext.Brush gcBrush = aBrush.GetGCBrush();
            SelectBrush(gcBrush);
	    } 

		public override void MoveTo(int aX, int aY) {
			mX = aX;
			mY = aY;
		}

		public override void LineTo(int aX, int aY) {
			mCanvas.DrawLine(mX,mY,aX,aY,mPaintPen);
			MoveTo(aX,aY);
		}

		public override void Polygon(PointList2Di aPoints) {
			if (aPoints.Count < 3)
			{
				return;
			}
			Android.Graphics.Path path = new Android.Graphics.Path();
			path.MoveTo(aPoints[0].X,aPoints[0].Y);
			for (int i = 0; i < aPoints.Count; i++)
			{
				path.LineTo(aPoints[i].X,aPoints[i].Y);
			}
			path.LineTo(aPoints[0].X,aPoints[0].Y);
            Paint paint = (mBrush.Style == IGraphicsContext.Brush.BrushStyle.BS_NULL ? mPaintPen : mPaintBrush);
			float strokeWidth = paint.StrokeWidth;
		    paint.StrokeWidth = mDensity;       // we always want to redraw polygon outlines with a normal 1 pixel wide pen
            Paint.Style oldStyle = paint.GetStyle();
            paint.SetStyle(mBrush.Style == IGraphicsContext.Brush.BrushStyle.BS_NULL ? Paint.Style.Stroke : Paint.Style.FillAndStroke);
			mCanvas.DrawPath(path,paint);
            paint.StrokeWidth = strokeWidth;
            paint.SetStyle(oldStyle);
		}

		public override void PolyPolygon(PointListList2Di aPointLists) {
			Android.Graphics.Path path = new Android.Graphics.Path();
			for (int j = 0; j < aPointLists.Count; j++)
			{
    			PointList2Di aPoints = aPointLists[j];
				if (aPoints.Count < 3)
				{
					continue;
				}
				path.MoveTo(aPoints[0].X,aPoints[0].Y);
				for (int i = 1; i < aPoints.Count; i++)
				{
					path.LineTo(aPoints[i].X,aPoints[i].Y);
				}
				path.LineTo(aPoints[0].X,aPoints[0].Y);
			}
            Paint paint = (mBrush.Style == IGraphicsContext.Brush.BrushStyle.BS_NULL ? mPaintPen : mPaintBrush);
			float strokeWidth = paint.StrokeWidth;
            Paint.Style oldStyle = paint.GetStyle();
			if (mBrush.Style != IGraphicsContext.Brush.BrushStyle.BS_NULL)
			{
				path.SetFillType(Android.Graphics.Path.FillType.EvenOdd);
			    paint.SetStyle(Paint.Style.Fill);
			    mCanvas.DrawPath(path,paint);
			}
		    paint.SetStyle(Paint.Style.Stroke);
		    paint.StrokeWidth = mDensity;       // we always want to redraw polygon outlines with a normal 1 pixel wide pen
			mCanvas.DrawPath(path,paint);
            paint.StrokeWidth = strokeWidth;
            paint.SetStyle(oldStyle);
		}

		public override void PolyLine(PointList2Di aPoints, bool aClosed)
		{
		    if (aPoints.Count < 2)
		    {
		        return;
		    }

            Android.Graphics.Path path = new Android.Graphics.Path();
		    path.MoveTo(aPoints[0].X,aPoints[0].Y);
		    for (int i = 1; i < aPoints.Count; i++)
		    {
		        path.LineTo(aPoints[i].X,aPoints[i].Y);
		    }
		    if (aClosed)
		    {
                if (!(aPoints.First().Equals(aPoints.Last())))
                {
    			    path.LineTo(aPoints[0].X,aPoints[0].Y);
                }
		        path.Close();
		    }
			mCanvas.DrawPath(path,mPaintPen);
		}

		public override void PolyPolyLine(PointListList2Di aPointLists, bool aClosed)
		{
		    for (int i = 0; i < aPointLists.Count; i++)
		    {
		        PolyLine(aPointLists[i],aClosed);
		    }
		}

		public override void Circle(Point2Di aPoint, int aRadius)
		{
            Paint paint = (mBrush.Style == IGraphicsContext.Brush.BrushStyle.BS_NULL ? mPaintPen : mPaintBrush);
			mCanvas.DrawCircle(aPoint.X,aPoint.Y,aRadius,paint);
		}

		public override void Rectangle(Rectangle2Di aRectangle) {
            Paint paint = (mBrush.Style == IGraphicsContext.Brush.BrushStyle.BS_NULL ? mPaintPen : mPaintBrush);
			mCanvas.DrawRect(aRectangle.Left,aRectangle.Top,aRectangle.Right,aRectangle.Bottom,paint);
		}

		public override void Pie(Rectangle2Di aRect, Point2Di aStart, Point2Di aEnd) {
            // Android's arc drawing routine is flawed in that it expects
            //  start & end angles to be angles from the center of the
            //  ellipse, not from the position on the ellipse itself.

            Point2Di center = aRect.Center();
            int x = aStart.X - center.X;
            int y = aStart.Y - center.Y;
            float startAngle = 0;
            if (x != 0)
            {
                startAngle = (float)MathUtils.RadToDeg(System.Math.Atan2((double)y,(double)x));
            }
            else if (y >= 0)
            {
                startAngle = 90;
            }
            else
            {
                startAngle = 270;
            }
			x = aEnd.X - center.X;
			y = aEnd.Y - center.Y;
			float sweepAngle = 0;
			if (x != 0)
			{
			    sweepAngle = (float)MathUtils.RadToDeg(System.Math.Atan2((double)y,(double)x));
			}
			else if (y >= 0)
			{
			    sweepAngle = 90;
			}
			else
			{
			    sweepAngle = 270;
			}
			// The sweep runs clockwise on the screen from the start to the end angle.
			sweepAngle -= startAngle;
			if (sweepAngle < 0)
			    sweepAngle += 360;
            Paint paint = (mBrush.Style == IGraphicsContext.Brush.BrushStyle.BS_NULL ? mPaintPen : mPaintBrush);
			mCanvas.DrawArc(new RectF(aRect.Left,aRect.Bottom,aRect.Right,aRect.Top),startAngle,sweepAngle,true,paint);
		}

		public override Core.Color GetPixel(int aX, int aY) {
		    Core.exc.Assert(false);
		    return new Core.Color();
		}

		public override void SetPixel(int aX, int aY, Core.Color aColor) {
			if ((aX < 0) || (aX >= mWidth))
			{
				return;
			}
			if ((aY < 0) || (aY >= mHeight))
			{
				return;
			}
			Android.Graphics.Color color = new Android.Graphics.Color();
			color.R = aColor.R;
			color.G = aColor.G;
			color.B = aColor.B;
			color.A = aColor.A;
			mBitmap.SetPixel(aX,aY,color);
		}

		public override bool BitBlt(int aX, int aY, int aWidth, int aHeight, Core.Bitmap aBitmap, int aSrcX, int aSrcY) 
		{
			if (aX < 0)
			{
				if (aX + aWidth < 0)
				{
					return true;
				}
				aSrcX -= aX;
				aWidth += aX;
				aX = 0;
		    }
			if (aX + aWidth >= mWidth)
			{
				if (aX >= mWidth)
				{
					return true;
				}
				aWidth -= aX + aWidth - mWidth;
			}
			int[] bufferRow=new int[aWidth];		// this is the source pixel buffer
			int[] destBufferRow=new int[aWidth];
			for (int i = 0; i < aHeight; i++)
			{
				int sourceRow = aSrcY + i;
				int destRow = aY + i;
				if ((destRow < 0) || (destRow >= mHeight))
				{
					continue;
				}
				aBitmap.GetPixelRow(sourceRow,aSrcX,aWidth,bufferRow);
				mBitmap.GetPixels(destBufferRow,0,mWidth,aX,destRow,aWidth,1);
				for (int j = 0; j < aWidth; j++)
				{
					int destPixel = aX + j;
					if ((destPixel < 0) || (destPixel >= mWidth))
					{
						continue;
					}
					int sourcePixel = bufferRow[j];
					byte b = (byte)(sourcePixel);
					sourcePixel >>= 8;
					byte g = (byte)(sourcePixel);
					sourcePixel >>= 8;
					byte r = (byte)(sourcePixel);
					sourcePixel >>= 8;
					byte a = (byte)(sourcePixel);
					if (a > 0)
					{
    					int destValue = destBufferRow[j];
						byte b2 = (byte)(destValue);
						destValue >>= 8;
						byte g2 = (byte)(destValue);
						destValue >>= 8;
						byte r2 = (byte)(destValue);
						destValue >>= 8;
						byte a2 = (byte)(destValue);
						float p = a / 255.0f;
						r2 = (byte)(p * r + (1 - p) * r2);
						g2 = (byte)(p * g + (1 - p) * g2);
						b2 = (byte)(p * b + (1 - p) * b2);
						a2 = (byte)(a + (1 - p) * a2);
						destValue = a2;
						destValue <<= 8;
						destValue |= r2;
						destValue <<= 8;
						destValue |= g2;
						destValue <<= 8;
						destValue |= b2;
						destBufferRow[j] = destValue;
					}
				}
				mBitmap.SetPixels(destBufferRow,0,mWidth,aX,destRow,aWidth,1);
			}
		    return true;
		}

		public override bool BitBltRow(int aRow, int aStartCol, int aWidth, int[] aBuf)
		{
			int destCol = aStartCol;
			int destRow = aRow;
			int height = 1;
			int srcCol = 0;
			int srcRow = 0;
			if (destCol < 0)
			{
				if (destCol + aWidth < 0)
				{
					return true;
				}
				srcCol -= destCol;
				aWidth += destCol;
				destCol = 0;
		    }
			if (destCol + aWidth >= mWidth)
			{
				if (destCol >= mWidth)
				{
					return true;
				}
				aWidth -= destCol + aWidth - mWidth;
			}
			int[] srcBufferRow = aBuf;		// this is the source pixel buffer
			int[] destBufferRow = new int[aWidth];
			for (int i = 0; i < height; i++)
			{
				int rowToModify = destRow + i;
				if ((rowToModify < 0) || (rowToModify >= mHeight))
				{
					continue;
				}
				mBitmap.GetPixels(destBufferRow,0,mWidth,destCol,rowToModify,aWidth,1);
				for (int j = 0; j < aWidth; j++)
				{
					int destPixel = destCol + j;
					if ((destPixel < 0) || (destPixel >= mWidth))
					{
						continue;
					}
					int sourcePixel = srcBufferRow[srcCol + j];
					byte b = (byte)(sourcePixel);
					sourcePixel >>= 8;
					byte g = (byte)(sourcePixel);
					sourcePixel >>= 8;
					byte r = (byte)(sourcePixel);
					sourcePixel >>= 8;
					byte a = (byte)(sourcePixel);
					if (a > 0)
					{
    					int destValue = destBufferRow[j];
						byte b2 = (byte)(destValue);
						destValue >>= 8;
						byte g2 = (byte)(destValue);
						destValue >>= 8;
						byte r2 = (byte)(destValue);
						destValue >>= 8;
						byte a2 = (byte)(destValue);
						float p = a / 255.0f;
						r2 = (byte)(p * r + (1 - p) * r2);
						g2 = (byte)(p * g + (1 - p) * g2);
						b2 = (byte)(p * b + (1 - p) * b2);
						a2 = (byte)(a + (1 - p) * a2);
						destValue = a2;
						destValue <<= 8;
						destValue |= r2;
						destValue <<= 8;
						destValue |= g2;
						destValue <<= 8;
						destValue |= b2;
						destBufferRow[j] = destValue;
					}
				}
				mBitmap.SetPixels(destBufferRow,0,mWidth,destCol,rowToModify,aWidth,1);
			}        
		    return true;
		}
		
		public override void TextOut(int aX, int aY, string aText, float aAngleDeg = 0) {
			SavePenTextProperties();
    		SetPenTextProperties();
    		mCanvas.Rotate(-aAngleDeg,aX,aY);
			mCanvas.DrawText(aText,aX,aY,mPaintPen);
    		mCanvas.Rotate(aAngleDeg,aX,aY);
			RestorePenTextProperties();
		}
		
		public override Core.Size2Di GetTextExtent(string aText) {
		    if (aText == " ")
		    {
		        aText = "X";     // Android won't give reasonable bounds for a single pixel
		    }
			SavePenTextProperties();
    		SetPenTextProperties();
			Android.Graphics.Rect bounds = new Android.Graphics.Rect();
			mPaintPen.GetTextBounds(aText,0,aText.Length,bounds);
			RestorePenTextProperties();
			return new Size2Di(bounds.Width(),bounds.Height());
		}

	    private Android.Graphics.Bitmap CreateBackwardDiagonalHatchPattern()
	    {
	        int tileSize = (int)(8 * mDensity);
	        Android.Graphics.Bitmap bitmap = Android.Graphics.Bitmap.CreateBitmap(tileSize,tileSize,Android.Graphics.Bitmap.Config.Argb8888);
		    Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(bitmap);
		    canvas.DrawColor(Android.Graphics.Color.Argb(0,0,0,0));
		    canvas.DrawLine(8*mDensity,0*mDensity,0*mDensity,8*mDensity,mPaintPattern);
		    return bitmap;
	    }

	    private Android.Graphics.Bitmap CreateCrossHatchPattern()
	    {
	        int tileSize = (int)(8 * mDensity);
	        Android.Graphics.Bitmap bitmap = Android.Graphics.Bitmap.CreateBitmap(tileSize,tileSize,Android.Graphics.Bitmap.Config.Argb8888);
		    Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(bitmap);
		    canvas.DrawColor(Android.Graphics.Color.Argb(0,0,0,0));
		    canvas.DrawLine(4*mDensity,0*mDensity,4*mDensity,8*mDensity,mPaintPattern);
		    canvas.DrawLine(0*mDensity,4*mDensity,8*mDensity,4*mDensity,mPaintPattern);
		    return bitmap;
	    }

	    private Android.Graphics.Bitmap CreateDiagonalCrossHatchPattern()
	    {
	        int tileSize = (int)(8 * mDensity);
	        Android.Graphics.Bitmap bitmap = Android.Graphics.Bitmap.CreateBitmap(tileSize,tileSize,Android.Graphics.Bitmap.Config.Argb8888);
		    Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(bitmap);
		    canvas.DrawColor(Android.Graphics.Color.Argb(0,0,0,0));
		    canvas.DrawLine(0*mDensity,0*mDensity,8*mDensity,8*mDensity,mPaintPattern);
		    canvas.DrawLine(8*mDensity,0*mDensity,0*mDensity,8*mDensity,mPaintPattern);
		    return bitmap;
	    }

	    private Android.Graphics.Bitmap CreateForwardDiagonalHatchPattern()
	    {
	        int tileSize = (int)(8 * mDensity);
	        Android.Graphics.Bitmap bitmap = Android.Graphics.Bitmap.CreateBitmap(tileSize,tileSize,Android.Graphics.Bitmap.Config.Argb8888);
		    Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(bitmap);
		    canvas.DrawColor(Android.Graphics.Color.Argb(0,0,0,0));
		    canvas.DrawLine(0*mDensity,0*mDensity,8*mDensity,8*mDensity,mPaintPattern);
		    return bitmap;
	    }

	    private Android.Graphics.Bitmap CreateHorizontalHatchPattern()
	    {
	        int tileSize = (int)(8 * mDensity);
	        Android.Graphics.Bitmap bitmap = Android.Graphics.Bitmap.CreateBitmap(tileSize,tileSize,Android.Graphics.Bitmap.Config.Argb8888);
		    Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(bitmap);
		    canvas.DrawColor(Android.Graphics.Color.Argb(0,0,0,0));
		    canvas.DrawLine(0*mDensity,4*mDensity,8*mDensity,4*mDensity,mPaintPattern);
		    return bitmap;
	    }

	    private Android.Graphics.Bitmap CreateVerticalHatchPattern()
	    {
	        int tileSize = (int)(8 * mDensity);
	        Android.Graphics.Bitmap bitmap = Android.Graphics.Bitmap.CreateBitmap(tileSize,tileSize,Android.Graphics.Bitmap.Config.Argb8888);
		    Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(bitmap);
		    canvas.DrawColor(Android.Graphics.Color.Argb(0,0,0,0));
		    canvas.DrawLine(4*mDensity,0*mDensity,4*mDensity,8*mDensity,mPaintPattern);
		    return bitmap;
	    }

        private void SavePenTextProperties()
        {
            mOldPenTextAlign = mPaintPen.TextAlign;
            mOldPenStyle = mPaintPen.GetStyle();
            mOldPenTextSize = mPaintPen.TextSize;
        }

        private void RestorePenTextProperties()
        {
            mPaintPen.TextAlign = mOldPenTextAlign;
            mPaintPen.SetStyle(mOldPenStyle);
            mPaintPen.TextSize = mOldPenTextSize;
        }
        private void SetPenTextProperties()
        {
        	mPaintPen.TextAlign = Paint.Align.Left;
        	mPaintPen.SetStyle(Paint.Style.Fill);
        	mPaintPen.TextSize = mIsHighRes ? 30 : 15;
        }
	}
}
#endif

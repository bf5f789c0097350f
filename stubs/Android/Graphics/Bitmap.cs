// Stand-in for Android.Graphics.Bitmap: a premultiplied 32-bit SkiaSharp bitmap. Pixels go in and out as
// Android's unpremultiplied ARGB ints.
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace Android.Graphics
{
	public class Bitmap : Java.Lang.Object
	{
		public enum Config { Argb8888 }
		public enum CompressFormat { Jpeg, Png }

		internal SKBitmap mSkBitmap;

		internal Bitmap(SKBitmap aSkBitmap)
		{
			mSkBitmap = aSkBitmap;
		}

		internal static SKImageInfo Info(int aWidth, int aHeight)
		{
			return new SKImageInfo(aWidth, aHeight, SKColorType.Bgra8888, SKAlphaType.Premul);
		}

		public int Width { get { return mSkBitmap.Width; } }
		public int Height { get { return mSkBitmap.Height; } }

		public static Bitmap CreateBitmap(int aWidth, int aHeight, Config aConfig)
		{
			SKBitmap lBitmap = new SKBitmap(Info(aWidth, aHeight));
			lBitmap.Erase(SKColors.Transparent);
			return new Bitmap(lBitmap);
		}

		/// <summary>
		/// The part (aX, aY, aWidth, aHeight) of aSource transformed by aMatrix, in a bitmap just large enough for it.
		/// </summary>
		public static Bitmap CreateBitmap(Bitmap aSource, int aX, int aY, int aWidth, int aHeight, Matrix aMatrix, bool aFilter)
		{
			SKMatrix lMatrix = aMatrix == null ? SKMatrix.Identity : aMatrix.mMatrix;
			SKRect lBounds = lMatrix.MapRect(new SKRect(0, 0, aWidth, aHeight));
			Bitmap lResult = CreateBitmap((int)System.Math.Round(lBounds.Width), (int)System.Math.Round(lBounds.Height), Config.Argb8888);
			using (SKCanvas lCanvas = new SKCanvas(lResult.mSkBitmap))
			using (SKImage lImage = SKImage.FromBitmap(aSource.mSkBitmap))
			{
				lCanvas.Translate(-lBounds.Left, -lBounds.Top);
				lCanvas.Concat(lMatrix);
				lCanvas.DrawImage(lImage, new SKRect(aX, aY, aX + aWidth, aY + aHeight), new SKRect(0, 0, aWidth, aHeight), Sampling(aFilter), null);
			}
			return lResult;
		}

		public static Bitmap CreateScaledBitmap(Bitmap aSource, int aWidth, int aHeight, bool aFilter)
		{
			if (aWidth <= 0 || aHeight <= 0)
			{
				throw new System.ArgumentException("width and height must be > 0");
			}
			return new Bitmap(aSource.mSkBitmap.Resize(Info(aWidth, aHeight), Sampling(aFilter)));
		}

		internal static SKSamplingOptions Sampling(bool aFilter)
		{
			return aFilter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Nearest);
		}

		public Bitmap Copy(Config aConfig, bool aIsMutable)
		{
			// aConfig and aIsMutable are ignored, so every copy is a mutable Argb8888 bitmap.
			// Android converts to the requested config and can return an immutable copy.
			return new Bitmap(mSkBitmap.Copy());
		}

		public Config GetConfig()
		{
			return Config.Argb8888;
		}

		public void GetPixels(int[] aPixels, int aOffset, int aStride, int aX, int aY, int aWidth, int aHeight)
		{
			// Android's getPixels also throws when the absolute stride is less than aWidth; this
			// stub makes no such check.
			CheckArea(aX, aY, aWidth, aHeight);
			for (int lRow = 0; lRow < aHeight; lRow++)
			{
				int lStart = aOffset + lRow * aStride;
				Marshal.Copy(mSkBitmap.GetPixels() + (aY + lRow) * mSkBitmap.RowBytes + aX * 4, aPixels, lStart, aWidth);
				for (int i = lStart; i < lStart + aWidth; i++)
				{
					aPixels[i] = Unpremultiply(aPixels[i]);
				}
			}
		}

		public void SetPixels(int[] aPixels, int aOffset, int aStride, int aX, int aY, int aWidth, int aHeight)
		{
			// Android refuses to write into an immutable bitmap; this stub writes into any bitmap,
			// and, as in GetPixels, it does not check the stride.
			CheckArea(aX, aY, aWidth, aHeight);
			int[] lRowBuf = new int[aWidth];
			for (int lRow = 0; lRow < aHeight; lRow++)
			{
				for (int i = 0; i < aWidth; i++)
				{
					lRowBuf[i] = Premultiply(aPixels[aOffset + lRow * aStride + i]);
				}
				Marshal.Copy(lRowBuf, 0, mSkBitmap.GetPixels() + (aY + lRow) * mSkBitmap.RowBytes + aX * 4, aWidth);
			}
			mSkBitmap.NotifyPixelsChanged();
		}

		public void SetPixel(int aX, int aY, Color aColor)
		{
			SetPixels(new int[] { aColor.ToArgb() }, 0, 1, aX, aY, 1, 1);
		}

		private void CheckArea(int aX, int aY, int aWidth, int aHeight)
		{
			if (aX < 0 || aY < 0 || aWidth < 0 || aHeight < 0 || aX + aWidth > Width || aY + aHeight > Height)
			{
				throw new System.ArgumentException("area outside the bitmap");
			}
		}

		private static int Unpremultiply(int aPixel)
		{
			int lA = (aPixel >> 24) & 255;
			if (lA == 255 || lA == 0)
			{
				return aPixel;
			}
			int lR = ((aPixel >> 16) & 255) * 255 / lA, lG = ((aPixel >> 8) & 255) * 255 / lA, lB = (aPixel & 255) * 255 / lA;
			return (lA << 24) | (System.Math.Min(lR, 255) << 16) | (System.Math.Min(lG, 255) << 8) | System.Math.Min(lB, 255);
		}

		private static int Premultiply(int aPixel)
		{
			int lA = (aPixel >> 24) & 255;
			if (lA == 255)
			{
				return aPixel;
			}
			int lR = (((aPixel >> 16) & 255) * lA + 127) / 255, lG = (((aPixel >> 8) & 255) * lA + 127) / 255, lB = ((aPixel & 255) * lA + 127) / 255;
			return (lA << 24) | (lR << 16) | (lG << 8) | lB;
		}

		public bool Compress(CompressFormat aFormat, int aQuality, Stream aStream)
		{
			return mSkBitmap.Encode(aStream, aFormat == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, aQuality);
		}

		public void Recycle()
		{
			mSkBitmap.Dispose();
		}

		// As on Android, disposing the managed peer leaves the pixels to the views that still show them:
		// only Recycle frees them.
	}
}

// Stand-in for Android.Graphics.BitmapFactory: decodes image files and drawable resources through SkiaSharp.
// Like Android it does not apply the EXIF orientation, and it returns null when the data cannot be decoded.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public class BitmapFactory : Java.Lang.Object
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}

		public static Bitmap DecodeFile(string aPathName)
		{
			return DecodeFile(aPathName, null);
		}

		public static Bitmap DecodeFile(string aPathName, Options aOptions)
		{
			try
			{
				using (FileStream lStream = File.OpenRead(aPathName))
				{
					return Decode(lStream, aOptions);
				}
			}
			catch (IOException)
			{
				return null;
			}
			catch (System.UnauthorizedAccessException)
			{
				return null;
			}
		}

		public static Bitmap DecodeResource(Android.Content.Res.Resources aResources, int aId)
		{
			return DecodeResource(aResources, aId, null);
		}

		public static Bitmap DecodeResource(Android.Content.Res.Resources aResources, int aId, Options aOptions)
		{
			using (Stream lStream = aResources.OpenRawResource(aId))
			{
				return Decode(lStream, aOptions);
			}
		}

		private static Bitmap Decode(Stream aStream, Options aOptions)
		{
			using (SKCodec lCodec = SKCodec.Create(aStream))
			{
				if (lCodec == null)
				{
					return null;
				}
				int lWidth = lCodec.Info.Width, lHeight = lCodec.Info.Height;
				// As on Android, bounds only are the image's own size; a decoded bitmap's size is after sampling.
				if (aOptions != null && aOptions.InJustDecodeBounds)
				{
					aOptions.OutWidth = lWidth;
					aOptions.OutHeight = lHeight;
					return null;
				}
				int lSample = aOptions == null ? 1 : System.Math.Max(1, aOptions.InSampleSize);
				if (aOptions != null)
				{
					aOptions.OutWidth = lWidth / lSample;
					aOptions.OutHeight = lHeight / lSample;
				}
				SKBitmap lBitmap = SKBitmap.Decode(lCodec, Bitmap.Info(lWidth, lHeight));
				if (lBitmap == null)
				{
					return null;
				}
				if (lSample > 1)
				{
					SKBitmap lScaled = lBitmap.Resize(Bitmap.Info(System.Math.Max(1, lWidth / lSample), System.Math.Max(1, lHeight / lSample)), Bitmap.Sampling(true));
					lBitmap.Dispose();
					lBitmap = lScaled;
				}
				return new Bitmap(lBitmap);
			}
		}
	}
}

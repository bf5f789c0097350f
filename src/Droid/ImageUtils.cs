/*
 * Loads Android bitmaps from app resources or files at full size, scaled by a factor, or shrunk to
 * fit a maximum box, and can copy decoded pixels into the core bitmap type. The two fit-to-box
 * loaders and NormalizeImage share GetRotation and RotateImage. GetRotation reads a JPEG's EXIF
 * orientation, and when it calls for 90, 180 or 270 degrees, RotateImage replaces the bitmap with
 * a rotated copy. NormalizeImage writes that upright copy back over the file. Exceptions go to
 * exc.ReportException and yield null, false or no change.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using System;
using System.IO;

using WelvaZo.Core;
using Bitmap = Android.Graphics.Bitmap;

namespace WelvaZo.Droid
    {
	public static class ImageUtils
		{
		public static int GetImageWidth(int aResID)
			{
			// With InJustDecodeBounds set, the decode allocates no pixels and only fills OutWidth
			// and OutHeight, so the size is read cheaply.
			BitmapFactory.Options options = new BitmapFactory.Options();
			options.InJustDecodeBounds = true;
			BitmapFactory.DecodeResource(MainActivity.Instance.Resources, aResID, options);
			return options.OutWidth;
			}


		public static int GetImageHeight(int aResID)
			{
			BitmapFactory.Options options = new BitmapFactory.Options();
			options.InJustDecodeBounds = true;
			BitmapFactory.DecodeResource(MainActivity.Instance.Resources, aResID, options);
			return options.OutHeight;
			}


		public static Bitmap LoadScaledImage(int aResID, float aScale, bool aFilter)
			{
			try
				{
				Bitmap bitmap = BitmapFactory.DecodeResource(MainActivity.Instance.Resources, aResID);
				// Sizes are truncated toward zero: a scale of 0.5 on a 300x201 resource gives
				// 150x100.
				return Bitmap.CreateScaledBitmap(bitmap, (int)(aScale * bitmap.Width), (int)(aScale * bitmap.Height), aFilter);
				}
			catch (Exception e)
				{
				exc.ReportException(e);
				}

			return null;
			}


		public static bool LoadImage(string aFilename, ref WelvaZo.Core.Bitmap aImage)
			{
			bool ret = false;

			try
				{
				Bitmap image = BitmapFactory.DecodeFile(aFilename);
				if (image != null)
					{
					int w = image.Width;
					int h = image.Height;
					// aImage is replaced before Create is tried, so the caller's reference changes
					// even when Create fails and false is returned; an undecodable file leaves it
					// untouched.
					aImage = new WelvaZo.Core.Bitmap();

					if (aImage.Create(w, h, 32))
						{
			            // One row buffer is reused, and each pass copies row y as packed ARGB ints
			            // into the 32-bit core bitmap.
			            int[] rgbArray = new int[w];
						
						for (int y = 0; y < h; y++)
							{
							image.GetPixels(rgbArray, 0, w, 0, y, w, 1);
							aImage.SetPixelRow(y, 0, w, rgbArray);
							}

						ret = true;
						}
					}
				}
			catch (Exception e)
				{
				exc.ReportException(e);
				}

			return ret;
			}


		public static Bitmap LoadAndResizeBitmap(string aFilename, int aMaxWidth, int aMaxHeight, bool aNormalize = false)
			{
			try
				{
				if (FileSysUtils.FileExists(aFilename))
					{
					Bitmap origBitmap = BitmapFactory.DecodeFile(aFilename);
					float imageWidth = origBitmap.Width;
					float imageHeight = origBitmap.Height;

					// We allow scale up to 100% of original size...
					float scaleW = Math.Min((((float)aMaxWidth) / imageWidth), 1.0f);
		            float scaleH = Math.Min((((float)aMaxHeight) / imageHeight), 1.0f);
					// The smaller ratio wins so both sides fit, and the cap of 1 stops
					// enlargement: a 2000x1000 file in a 500x500 box gives 0.25 and 0.5, so
					// 500x250, while a 100x100 file stays 100x100.
					float scaleFactor = Math.Min(scaleW, scaleH);

					float newWidth = imageWidth * scaleFactor;
					float newHeight = imageHeight * scaleFactor;

			        Bitmap newBitmap = Bitmap.CreateScaledBitmap(origBitmap, (int)newWidth, (int)newHeight, false);
					// CreateScaledBitmap can return the source itself when the size is unchanged,
					// so the original is recycled only when a new bitmap was made.
					if (newBitmap != origBitmap)
						origBitmap.Recycle();

					if (aNormalize)
						{
						// Rotation comes after scaling, so the box limits the unrotated sides; a
						// 90 or 270 degree turn then swaps width and height.
						float rotation = GetRotation(aFilename);
						if (rotation > 0)
							{
							RotateImage(ref newBitmap, rotation);
							}
						}

					return newBitmap;
					}
				}
			catch (Exception e)
				{
				exc.ReportException(e);
				}

			return null;
			}


		public static Bitmap LoadAndResizeBitmapFast(string aFilename, int aMaxWidth, int aMaxHeight, bool aNormalize = false)
			{
			try
				{
				if (FileSysUtils.FileExists(aFilename))
					{
					BitmapFactory.Options options = new BitmapFactory.Options();
					options.InJustDecodeBounds = true;
					BitmapFactory.DecodeFile(aFilename, options);

					int imageWidth = options.OutWidth;
					int imageHeight = options.OutHeight;

					// Calculate scale factor so image will be no larger than max width and height...
					int scaleFactor = 1;
					while (true)
						{
						// Halving repeats until both sides fit: a 4000x3000 file in a 1000x1000
						// box rejects factors 1 and 2 and stops at 4 with 1000x750. The decoder
						// subsamples, so the full-size bitmap is never allocated.
						int finalWidth = imageWidth / scaleFactor;
						int finalHeight = imageHeight / scaleFactor;
						if (finalWidth <= aMaxWidth && finalHeight <= aMaxHeight)
							break;
						scaleFactor *= 2;
						}

					// Load the image...
					options.InJustDecodeBounds = false;
					options.InSampleSize = scaleFactor;
			        Bitmap newBitmap = BitmapFactory.DecodeFile(aFilename, options);
					if (aNormalize)
						{
						float rotation = GetRotation(aFilename);
						if (rotation > 0)
							{
							RotateImage(ref newBitmap, rotation);
							}
						}

					return newBitmap;
					}
				}
			catch (Exception e)
				{
				exc.ReportException(e);
				}

			return null;
			}


		public static void NormalizeImage(string aFilename)
			{
			try
				{
				if (IsJpg(aFilename) && FileSysUtils.FileExists(aFilename))
					{
					//-------------------------------------------------
					// Some devices will save image files as jpeg with
					// EXIF info with the image rotation for display
					// on a desktop machine.  This is handled on
					// Windows devices with a WIC codec.  We must
					// handle this ourselves by rotating our jpeg
					// images to ensure that all images are saved with
					// no rotation, and we can safely ignore the 
					// EXIF orientation tag.
					//--------------------------------------------------
					float rotation = GetRotation(aFilename);
					if (rotation > 0)
						{
						// A successful RotateImage recycles this bitmap and swaps in the rotated
						// one, so comparing against unrotated tells success from failure.
						Bitmap bitmap = BitmapFactory.DecodeFile(aFilename);
						Bitmap unrotated = bitmap;
						RotateImage(ref bitmap, rotation);

						// FileMode.Create truncates the file, overwriting the original with the
						// upright image and dropping its old orientation. A failed rotation
						// leaves the file as it was.
						if (bitmap != unrotated)
							{
							using (FileStream stream = new FileStream(aFilename, FileMode.Create))
								{
								bitmap.Compress(Bitmap.CompressFormat.Jpeg, 95, stream);
								}
							}

						// Frees whichever bitmap is current: the rotated copy after a write, or
						// the original decode when rotation failed.
						bitmap.Recycle();
						bitmap = null;
						}
					}
				}
			catch (Exception e)
				{
				exc.ReportException(e);
				}
			}


		private static bool IsJpg(string aFilename)
			{
			string ext = FileSysUtils.GetFileExtension(aFilename);
			if (String.Compare(ext, ".jpg", true) == 0 || String.Compare(ext, ".jpeg", true) == 0)
				return true;
			return false;
			}


		private static float GetRotation(string aFilename)
			{
			float rotation = 0;
			if (IsJpg(aFilename) && FileSysUtils.FileExists(aFilename))
				{
				ExifInterface eI = new ExifInterface(aFilename);
				// Undefined is the fallback for a missing tag; Normal and the mirrored
				// orientations fall through and give 0.
				int orientation = eI.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Undefined);
				
				switch ((Orientation)orientation)
					{
					case Orientation.Rotate90:
						rotation = 90;
						break;

					case Orientation.Rotate180:
						rotation = 180;
						break;

					case Orientation.Rotate270:
						rotation = 270;
						break;
					}
				}

			return rotation;
			}


		private static void RotateImage(ref Bitmap aImage, float aRotation)
			{
			try
				{
				Matrix matrix = new Matrix();
				// Positive degrees turn clockwise on screen, and CreateBitmap sizes the new bitmap
				// to the rotated bounds, swapping width and height at 90 or 270.
				matrix.PreRotate(aRotation);

				Bitmap newBitmap = Bitmap.CreateBitmap(aImage, 0, 0, aImage.Width, aImage.Height, matrix, false);
				aImage.Recycle();
				aImage = newBitmap;
				}
			catch (Exception e)
				{
				exc.ReportException(e);
				}
			}
		}
	}

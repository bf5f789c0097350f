/*
 * Holds an uncompressed 24- or 32-bit image as four planar byte arrays, one per channel, with the
 * two BMP headers that describe its size, bit count and row order. Create or Load must succeed
 * before anything else, because nearly every method reads mInfoHeader. Load maps the file, checks
 * the headers and copies each padded row into the planes, and SaveAsBMP writes the planes back row
 * by row. The planes are indexed row * Width + col in stored order, so a positive biHeight means
 * array row 0 is the bottom of the image. GetPixel, SetPixel and the row methods flip the row
 * index to hide this, while Blur, RotatedBlt and GetInterpolatedColor work on stored rows
 * directly. JPEG and PNG output go through Android's bitmap encoder, and Resize, MakeHalfSize and
 * Blur replace or rewrite the planes and keep the headers in step.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Java.IO;
using Java.Util;

namespace WelvaZo.Core
{
    public class Bitmap
    {
		//============================================================================
		//=== Constants ==============================================================
		//============================================================================
		
		private const int ORIENTATION_SHIFT_FACTOR = 10;
		

		//============================================================================
		//=== Types ==================================================================
		//============================================================================
		
        // From MS Industry Standard Bitmap File Format Specification
        private enum CompressionType : uint
        {
            /// <summary>
            /// Create, SaveAsBMP and Resize write only BI_RGB, meaning uncompressed pixel rows.
            /// </summary>
            BI_RGB		   = 0,
            BI_RLE8        = 1,
            BI_RLE4        = 2,
            BI_BITFIELDS   = 3,
            BI_JPEG        = 4,
            BI_PNG         = 5
        };

        // From MS Industry Standard Bitmap File Format Specification
        private class BitmapFileHeader
        {
            /// <summary>
            /// Fields are in on-disk order, and Read and Write handle them in this same order: 2 +
            /// 4 + 2 + 2 + 4 = 14 bytes, which is what SizeOf returns.
            /// </summary>
            public ushort  bfType;
            /// <summary>
            /// Total file size in bytes; Create sets it to 14 + 40 + padded row size * height.
            /// </summary>
            public uint    bfSize;
            public ushort  bfReserved1;
            public ushort  bfReserved2;
            /// <summary>
            /// Byte offset from the start of this header to the first pixel row. Load seeks here
            /// before reading pixels, so any gap after the headers is skipped.
            /// </summary>
            public uint    bfOffBits;
			
			/// <summary>
			/// Each field is read at the current offset, and the offset is then advanced by the
			/// value aFile.Read returns, so the fields are read back to back. aOffset is a local
			/// copy, so the caller advances its own offset by SizeOf.
			/// </summary>
			public void Read(MemoryMappedFile aFile, long aOffset)
			{
				aOffset += aFile.Read(aOffset, ref bfType);
				aOffset += aFile.Read(aOffset, ref bfSize);
				aOffset += aFile.Read(aOffset, ref bfReserved1);
				aOffset += aFile.Read(aOffset, ref bfReserved2);
				aOffset += aFile.Read(aOffset, ref bfOffBits);
			}
			
			/// <summary>
			/// Writes at the file's current position, so callers must write this before the info
			/// header and the pixel rows.
			/// </summary>
			public void Write(BufferedFile aFile)
			{
				aFile.Write(bfType);
				aFile.Write(bfSize);
				aFile.Write(bfReserved1);
				aFile.Write(bfReserved2);
				aFile.Write(bfOffBits);
			}
			
			public static uint SizeOf()
			{
				return 14;
			}
        };

        // From MS Industry Standard Bitmap File Format Specification
        private class BitmapInfoHeader
        {
            /// <summary>
            /// Every header built in this class sets this to 40 from SizeOf.
            /// </summary>
            public uint     biSize;
            public int      biWidth;
            /// <summary>
            /// The sign carries row order: negative means top-down storage and positive means
            /// bottom-up. Height() returns the magnitude and IsBottomUp tests the sign.
            /// </summary>
            public int      biHeight;
            public ushort   biPlanes;
            /// <summary>
            /// Only 24 and 32 are handled; the pixel methods assert on any other value.
            /// </summary>
            public ushort   biBitCount;
            public uint     biCompression;
            /// <summary>
            /// Padded row size times height. Load fills it in when the file stores 0.
            /// </summary>
            public uint     biSizeImage;
            public int      biXPelsPerMeter;
            public int      biYPelsPerMeter;
            public uint     biClrUsed;
            public uint     biClrImportant;

			public BitmapInfoHeader()
			{
		        this.biSize = 0;
		        this.biWidth = 0;
		        this.biHeight = 0;
		        this.biPlanes = 0;
		        this.biBitCount = 0;
		        this.biCompression = 0;
		        this.biSizeImage = 0;
		        this.biXPelsPerMeter = 0;
		        this.biYPelsPerMeter = 0;
		        this.biClrUsed = 0;
		        this.biClrImportant = 0;
			}
			
			/// <summary>
			/// Field-by-field copy, used by SaveAsBMP so the output header can be changed without
			/// touching mInfoHeader.
			/// </summary>
			public BitmapInfoHeader(BitmapInfoHeader aHdr)
			{
				this.biSize = aHdr.biSize;
				this.biWidth = aHdr.biWidth;
				this.biHeight = aHdr.biHeight;
				this.biPlanes = aHdr.biPlanes;
				this.biBitCount = aHdr.biBitCount;
				this.biCompression = aHdr.biCompression;
				this.biSizeImage = aHdr.biSizeImage;
				this.biXPelsPerMeter = aHdr.biXPelsPerMeter;
				this.biYPelsPerMeter = aHdr.biYPelsPerMeter;
				this.biClrUsed = aHdr.biClrUsed;
				this.biClrImportant = aHdr.biClrImportant;
			}
			
			/// <summary>
			/// Uses the same offset-advancing pattern as BitmapFileHeader.Read; Load starts it
			/// right after the 14-byte file header.
			/// </summary>
			public void Read(MemoryMappedFile aFile, long aOffset)
			{
				aOffset += aFile.Read(aOffset, ref biSize);
				aOffset += aFile.Read(aOffset, ref biWidth);
				aOffset += aFile.Read(aOffset, ref biHeight);
				aOffset += aFile.Read(aOffset, ref biPlanes);
				aOffset += aFile.Read(aOffset, ref biBitCount);
				aOffset += aFile.Read(aOffset, ref biCompression);
				aOffset += aFile.Read(aOffset, ref biSizeImage);
				aOffset += aFile.Read(aOffset, ref biXPelsPerMeter);
				aOffset += aFile.Read(aOffset, ref biYPelsPerMeter);
				aOffset += aFile.Read(aOffset, ref biClrUsed);
				aOffset += aFile.Read(aOffset, ref biClrImportant);
			}
			
			public void Write(BufferedFile aFile)
			{
				aFile.Write(biSize);
				aFile.Write(biWidth);
				aFile.Write(biHeight);
				aFile.Write(biPlanes);
				aFile.Write(biBitCount);
				aFile.Write(biCompression);
				aFile.Write(biSizeImage);
				aFile.Write(biXPelsPerMeter);
				aFile.Write(biYPelsPerMeter);
				aFile.Write(biClrUsed);
				aFile.Write(biClrImportant);
			}
			
			/// <summary>
			/// 4+4+4+2+2+4+4+4+4+4+4 = 40 bytes for the eleven fields.
			/// </summary>
			public static uint SizeOf()
			{
				return 40;
			}
        };

		
		
		//===================================================
		// BufferQueue - this class does not copy data, so
		// it should only be used to keep track of buffers
		// that should otherwise stay in scope
		//===================================================
		private class BufferQueue
		{
            /// <summary>
            /// The oldest buffer is at index 0. PushBuffer appends and PullBuffer removes from the
            /// front, which gives first-in, first-out order.
            /// </summary>
            List<byte[]> mBufList;
			/// <summary>
			/// Upper bound on held buffers. In Blur each pull comes before its push, so the count
			/// stays within this bound and nothing is dropped.
			/// </summary>
			int mMaxSize;
			
			//=== Constructors ===
			public BufferQueue(int aMaxSize)
			{
				mMaxSize = aMaxSize;
				mBufList = new List<byte[]>();
			}
			
			//=== Methods ===
			
			public void PushBuffer(byte[] aBuf)
			{
				mBufList.Add(aBuf);
				
				// The oldest buffer is dropped silently once mMaxSize is exceeded.
				if (mBufList.Count > mMaxSize)
				{
					mBufList.RemoveAt(0);
				}
			}
			
			/// <summary>
			/// Returns the oldest buffer, or null when the queue is empty.
			/// </summary>
			public byte[] PullBuffer()
			{
				if (mBufList.Count > 0)
				{
					byte[] lRetBuf = mBufList[0];
					mBufList.RemoveAt(0);
					return lRetBuf;
				}
				return null;
			}
			
			public int GetCount()
			{
				return mBufList.Count;
			}
		}

		
		
		//============================================================================
		//=== Constructors ===========================================================
		//============================================================================
		
		public Bitmap()
		{
			// Leaves the object empty. Width, Height and the pixel methods dereference
			// mInfoHeader, so they cannot be used until Create or Load succeeds.
			mFileHeader = null;
			mInfoHeader = null;
			mPixelsR = null;
			mPixelsG = null;
			mPixelsB = null;
			mPixelsA = null;
		}
		
		//=== Copy ===
		public Bitmap(Bitmap aBM)
		{
            // Create builds a top-down header with a negative biHeight. The next line copies the
            // source's signed height so that the copied planes keep the source's row order.
            Create(aBM.Width(), aBM.Height(), aBM.GetBitCount());
            mInfoHeader.biHeight = aBM.mInfoHeader.biHeight;
			
			if (GetBitCount() == 24)
			{
				// Planes are copied in stored order with no row flipping. This gives the same
				// picture only because the header sign was copied above.
				aBM.mPixelsR.CopyTo(mPixelsR, 0);
				aBM.mPixelsG.CopyTo(mPixelsG, 0);
				aBM.mPixelsB.CopyTo(mPixelsB, 0);
			}
			else if (GetBitCount() == 32)
			{
				aBM.mPixelsR.CopyTo(mPixelsR, 0);
				aBM.mPixelsG.CopyTo(mPixelsG, 0);
				aBM.mPixelsB.CopyTo(mPixelsB, 0);
				aBM.mPixelsA.CopyTo(mPixelsA, 0);
			}
			else
			{
                exc.Assert(false);
			}
		}
		
		
		//============================================================================
		//=== Methods ================================================================
		//============================================================================
		public bool Create(int aWidth, int aHeight, ushort aBitCount)
		{
			// Builds fresh headers and zeroed planes for a new top-down image. Negative sizes are
			// taken as their magnitude, so Create(-3, 2, 24) gives a 3 by 2 image. A size overflow
			// or an unsupported bit count returns false before any state changes; a failed
			// allocation unloads the object.
			bool lResult = false;
            aWidth = Math.Abs(aWidth);
            aHeight = Math.Abs(aHeight);
			switch (aBitCount)
			{
				case 24:
				case 32:
                    {
                        // Example: width 5 at 24 bits gives 15 bytes, padded to 16.
                        uint lScanlineSize = CalculateScanlineSize(aWidth, aBitCount);
                        // The product is taken in ulong so it cannot wrap before the comparison;
                        // bfSize and biSizeImage are uints and must be able to hold it.
                        if ((ulong)lScanlineSize * (ulong)aHeight > uint.MaxValue)
                        {
                            return false;
                        }

                        try
                        {
                            mFileHeader = new BitmapFileHeader();
                            mFileHeader.bfType = 0x4D42;
                            mFileHeader.bfSize = BitmapFileHeader.SizeOf() + BitmapInfoHeader.SizeOf() + (uint)(lScanlineSize * aHeight);
                            mFileHeader.bfReserved1 = 0;
                            mFileHeader.bfReserved2 = 0;
                            mFileHeader.bfOffBits = BitmapFileHeader.SizeOf() + BitmapInfoHeader.SizeOf();

                            mInfoHeader = new BitmapInfoHeader();
                            mInfoHeader.biSize = BitmapInfoHeader.SizeOf();
                            mInfoHeader.biWidth = aWidth;
                            // The negative height marks the planes as top-down, so IsBottomUp is
                            // false and normalised row 0 is array row 0.
                            mInfoHeader.biHeight = -aHeight;
                            mInfoHeader.biPlanes = 1;
                            mInfoHeader.biBitCount = aBitCount;
                            mInfoHeader.biCompression = (uint)CompressionType.BI_RGB;
                            mInfoHeader.biSizeImage = (uint)(lScanlineSize * Math.Abs(aHeight));
                            mInfoHeader.biXPelsPerMeter = 0;
                            mInfoHeader.biYPelsPerMeter = 0;
                            mInfoHeader.biClrUsed = 0;
                            mInfoHeader.biClrImportant = 0;

                            // The headers are assigned before the planes. If allocation fails, the
                            // Unload below clears them again so no half-built image remains.
                            lResult = AllocateBuffers(aWidth, aHeight, aBitCount);
                        }
                        catch (Exception ex)
                        {
                            exc.ReportException(ex);
                        }

                        if (!lResult)
                        {
                            Unload();
                        }
                        break;
                    }

                default:
                    // Bit counts other than 24 and 32 are rejected here, before the headers or
                    // planes are touched.
                    exc.Assert(false);
                    return false;
			}
			
			return lResult;
		}
		
		
		//=== Load from File ===
		public bool Load(string aFilename)
		{
			// With offset 0 and size 0, the file is opened from its start and the size check in
			// the overload is skipped.
			return Load(aFilename, 0, 0);
		}
        /// <summary>
        /// Reads a BMP found at aDataOffset inside aFilename. Any earlier image is unloaded first,
        /// so every failure leaves the object empty. A non-zero aDataSize is compared with the
        /// header's bfSize.
        /// </summary>
        public bool Load(string aFilename, ulong aDataOffset, ulong aDataSize)
		{
			bool lResult = false;
			Unload();
			
			MemoryMappedFile lFile = new MemoryMappedFile();
			
			// All reads below use offsets counted from 0; aDataOffset is passed only to the open
			// call.
			if (lFile.OpenReadOnlyFile(aFilename, (long)aDataOffset))
			{			
				try
				{
					long lOffset = 0;
					
					mFileHeader = new BitmapFileHeader();
					mFileHeader.Read(lFile, lOffset);
					lOffset += (long)BitmapFileHeader.SizeOf();
					
					mInfoHeader = new BitmapInfoHeader();
					mInfoHeader.Read(lFile, lOffset);
					lOffset += (long)BitmapInfoHeader.SizeOf();
					
					int lWidth = mInfoHeader.biWidth;
					int lHeight = Math.Abs(mInfoHeader.biHeight);
					
					// A non-zero aDataSize larger than the declared file size is rejected. An
					// aDataSize of 0 turns the check off.
					if (aDataSize > 0 && aDataSize > mFileHeader.bfSize)
					{
						throw new Exception("Invalid file size.");
					}
					
					// Computed from the header just read, so this is the padded on-disk row
					// length. Example: 100 pixels gives 400 bytes at 32 bits and 300 bytes at 24
					// bits, which is already a multiple of 4.
					uint lScanlineSize = GetScanlineSize();
					
					// Rejects a negative width, data larger than a uint, and pixel counts above
					// int. A negative height is allowed because it means top-down. Each plane is a
					// single array of width * height bytes.
					if (lWidth < 0 ||
						(ulong)lScanlineSize * (ulong)lHeight > uint.MaxValue ||
						(long)lWidth * (long)lHeight > int.MaxValue)
					{
						throw new Exception("Invalid image dimensions.");
					}
					
					// A non-zero biSizeImage must cover every padded row; a smaller value cannot
					// hold the image.
					if (mInfoHeader.biSizeImage != 0 && lScanlineSize * (uint)lHeight > mInfoHeader.biSizeImage)
					{
						throw new Exception("Invalid data size.");
					}
					
					// Files may store 0 here for uncompressed data, so the value is filled in from
					// the computed size.
					if (mInfoHeader.biSizeImage == 0)
					{
						mInfoHeader.biSizeImage = (uint)(lScanlineSize * lHeight);
					}
					
					// Read Data
					if (AllocateBuffers(lWidth, lHeight, mInfoHeader.biBitCount))
					{
						// Pixel rows start at bfOffBits, measured from the start of the file
						// header, not straight after the 54 header bytes.
						lOffset = mFileHeader.bfOffBits;
						// Rows are copied in file order without flipping. For a bottom-up file,
						// array row 0 is the bottom image row, and GetPixel and the row methods
						// undo this.
						int lRowCount = lHeight;
						int lColCount = mInfoHeader.biWidth;
						
						byte[] lBuf = null;
						uint lBytesRead = 0;
						
						
						// Alpha
						if (mInfoHeader.biBitCount == 32)
						{
							int lPixel = 0;
							
							for (int i = 0; i < lRowCount; ++i)
							{
								// Each pixel is stored in the file as B, G, R, A and is split
								// across the four planes. At 4 bytes per pixel the rows carry no
								// padding.
								lFile.Read(lOffset, ref lBuf, lScanlineSize);
								lOffset += (long)lScanlineSize;
								lBytesRead = 0;
								
								for (int j = 0; j < lColCount; ++j)
								{
									mPixelsB[lPixel] = lBuf[lBytesRead++];
									mPixelsG[lPixel] = lBuf[lBytesRead++];
									mPixelsR[lPixel] = lBuf[lBytesRead++];
									mPixelsA[lPixel] = lBuf[lBytesRead++];
									lPixel++;
								}
							}

							lResult = true;
						}
						else
						if (mInfoHeader.biBitCount == 24)
						{
							int lPixel = 0;
							
							for (int i = 0; i < lRowCount; ++i)
							{
								// A 24-bit row can carry up to 3 padding bytes. The whole padded
								// row is read, only width * 3 bytes are used, and lOffset advances
								// by the padded size. Example: width 5 reads 16 bytes and uses 15.
								lFile.Read(lOffset, ref lBuf, lScanlineSize);
								lOffset += (long)lScanlineSize;
								lBytesRead = 0;
								
								for (int j = 0; j < lColCount; ++j)
								{
									mPixelsB[lPixel] = lBuf[lBytesRead++];
									mPixelsG[lPixel] = lBuf[lBytesRead++];
									mPixelsR[lPixel] = lBuf[lBytesRead++];
									lPixel++;
								}
							}

							lResult = true;
						}
						else
						{
							// Any other bit count leaves lResult false, so the image is unloaded
							// below.
							exc.Assert(false);
						}
					}
				}
				catch (Exception ex)
				{
					// The validation exceptions thrown above land here. lResult stays false, so
					// the partial state is cleared.
					exc.ReportException(ex);
				}

				if (!lResult)
				{
					Unload();
				}
			}

			return lResult;
		}
		

		//=== Unload ===
		public void Unload()
		{
            // Drops every reference, leaving the object in the same empty state as after the
            // default constructor.
            mFileHeader = null;
            mInfoHeader = null;
			mPixelsR = null;
			mPixelsG = null;
			mPixelsB = null;
			mPixelsA = null;
		}


		/// <summary>
		/// Writes an uncompressed BMP with freshly computed headers, so bfOffBits is always 54 and
		/// any gap from a loaded file is not kept. aFlip picks the row order of the output, and
		/// both orders describe the same image. Returns false if the file cannot be opened or a
		/// write throws.
		/// </summary>
		public bool SaveAsBMP(string aFilename, bool aFlip = false)
		{
			bool lResult = false;
			BufferedFile lOutputFile = new BufferedFile();
			
			if (lOutputFile.Open(aFilename))
			{
				try
				{
					uint lScanLineSize = GetScanlineSize();

					BitmapFileHeader lFileHeader = new BitmapFileHeader();
					// Only the type is carried over. The reserved fields keep C#'s default of 0
					// because this header is new.
					lFileHeader.bfType = mFileHeader.bfType;
					lFileHeader.bfOffBits = BitmapFileHeader.SizeOf() + BitmapInfoHeader.SizeOf();
					// 54 header bytes plus the padded rows. Example: 5 by 2 at 24 bits gives 54 +
					// 16 * 2 = 86.
					lFileHeader.bfSize = lFileHeader.bfOffBits + lScanLineSize * (uint)Height();
					lFileHeader.Write(lOutputFile);
					
					// The copy keeps width, bit count, planes and resolution from the loaded
					// header. Size, height sign, image size and compression are overwritten below.
					BitmapInfoHeader lInfoHeader = new BitmapInfoHeader(mInfoHeader);
					lInfoHeader.biSize = BitmapInfoHeader.SizeOf();
					// A positive height marks the file as bottom-up. With aFlip the top row is
					// written first, so the height is negated to mark the file as top-down.
					lInfoHeader.biHeight = aFlip ? -Height() : Height();
					lInfoHeader.biSizeImage = lScanLineSize * (uint)Height();
					lInfoHeader.biCompression = (uint)CompressionType.BI_RGB;
					lInfoHeader.Write(lOutputFile);
					
					// Output Data
					byte[] lScanline = new byte[lScanLineSize];
					// The scanline buffer is allocated once, and only its first width *
					// bytes-per-pixel entries are ever written, so the trailing padding bytes stay
					// 0 on every row.
					exc.Assert(Height() >= 0);
					{
						int lRow = Height();
						while (--lRow >= 0)
						{
							// lRow counts down from Height - 1 to 0. With aFlip set, the
							// normalised top row is written first, otherwise the bottom row is.
							// The header's height sign is written to match that order.
							int lCurRow = aFlip ? (Height() - lRow - 1) : (lRow - 0);
							uint lLineCtr = 0;
							exc.Assert(Width() >= 0);
                            for (int lCol = 0; lCol < Width(); lCol++)
							{
								// This is a normalised read, so lCurRow counts from the top of the
								// image whatever the stored order.
								Color lColor = GetPixel(lCurRow, lCol, true);
								
								lScanline[lLineCtr++] = lColor.B;
								lScanline[lLineCtr++] = lColor.G;
								lScanline[lLineCtr++] = lColor.R;

								// 24-bit images write three bytes per pixel and 32-bit images
								// write four, matching the bit count kept in the header.
								if (mInfoHeader.biBitCount == 32)
								{
									lScanline[lLineCtr++] = lColor.A;
								}
							}
							
							lOutputFile.Write(lScanline);
						}
					}
					lResult = true;
				}
				catch (Exception ex)
				{
					exc.ReportException(ex);
				}
				
				// Closed whether or not the writes succeeded.
				lOutputFile.Close();
			}
			
			return lResult;
		}
		
		//=== Save as JPG ===
		//	Quality = [0-100]
		public bool SaveAsJPG(string aFilename, int aQuality)
		{
			// Encodes through Android. The image is first written as a temporary top-down BMP,
			// decoded back with BitmapFactory, compressed to JPEG in memory, then copied to
			// aFilename. aQuality is passed straight to Compress.
			bool lResult = false;
			string lTempFileToDelete = FileSysUtils.CreateTempFile("bmp");
			// If the temporary BMP cannot be written, the call ends with false.
			if (!SaveAsBMP(lTempFileToDelete, /*aFlip = */true))
			{
				return false;
			}

			try
			{
			    // DecodeFile returns null when the file cannot be decoded; lResult then stays
			    // false.
			    var image = BitmapFactory.DecodeFile(lTempFileToDelete);

			    if (image != null)
			    {
			        using (var stream = new System.IO.MemoryStream())
			        {
			            if (image.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, aQuality, stream))
			            {
			                // FileMode.Create replaces any existing file at aFilename.
			                using (var writer = new System.IO.BinaryWriter(new System.IO.FileStream(aFilename, System.IO.FileMode.Create, System.IO.FileAccess.Write)))
			                {
			                    // Compress leaves the stream position at the end, so it is rewound
			                    // first. Without this, the first Read would return 0 and an empty
			                    // file would be written.
			                    stream.Seek(0, System.IO.SeekOrigin.Begin);
			                    byte[] read_bytes = new byte[1024];
			                    // Copies in 1024-byte chunks until Read returns 0. lResult is set
			                    // only after the full copy.
			                    var read = stream.Read(read_bytes, 0, 1024);
			                    while (read > 0)
			                    {
			                        writer.Write(read_bytes, 0, read);
			                        read = stream.Read(read_bytes, 0, 1024);
			                    }
			                    lResult = true;
			                }
			            }
			        }
			    }
			}
			catch (Exception ex)
			{
				exc.ReportException(ex);
			}
			
			// The temporary file is removed after both success and caught failures.
			FileSysUtils.DeleteFile(lTempFileToDelete);
			return lResult;
		}
		
		
		//=== Save as PNG ===
		public bool SaveAsPNG(string aFilename)
		{
			// Builds an Android ARGB bitmap of the same size by copying every pixel through the
			// normalised GetPixel, so output row 0 is the image's top row for either stored order.
			// It then encodes the bitmap as PNG and copies the bytes to aFilename in the same way
			// SaveAsJPG does.
			bool lResult = false;
			
			try
			{
			    int imageWidth = Width();
			    int imageHeight = Height();
			    var image = Android.Graphics.Bitmap.CreateBitmap(imageWidth, imageHeight, Android.Graphics.Bitmap.Config.Argb8888);


			    if (image != null)
			    {
			        for (int row = 0; row < imageHeight; row++)
			        {
			            for (int col = 0; col < imageWidth; col++)
			            {
			                var v = GetPixel(row, col, true);
			                // GetPixel gives 24-bit images an alpha of 255, so they come out fully
			                // opaque.
			                Android.Graphics.Color c = new Android.Graphics.Color(v.R, v.G, v.B, v.A);
			                // Android's SetPixel takes the column before the row, the reverse of
			                // this class's GetPixel.
			                image.SetPixel(col, row, c);
			            }
			        }

			        using (var stream = new System.IO.MemoryStream())
			        {
			            if (image.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, stream))
			            {
			                using (var writer = new System.IO.BinaryWriter(new System.IO.FileStream(aFilename, System.IO.FileMode.Create, System.IO.FileAccess.Write)))
			                {
			                    stream.Seek(0, System.IO.SeekOrigin.Begin);
			                    byte[] read_bytes = new byte[1024];
			                    var read = stream.Read(read_bytes, 0, 1024);
			                    while (read > 0)
			                    {
			                        writer.Write(read_bytes, 0, read);
			                        read = stream.Read(read_bytes, 0, 1024);
			                    }
			                    lResult = true;
			                }
			            }
			        }
			    }
			}
			catch (Exception ex)
			{
				exc.ReportException(ex);
			}
			
			return lResult;
		}
		
		
		//=== Width ===
		public int Width()
		{
			// Read straight from the header. Load rejects negative widths and Create, Resize and
			// MakeHalfSize store non-negative ones.
			return mInfoHeader.biWidth;
		}
		
		
		//=== Height ===
		public int Height()
		{
			// Magnitude only; the meaning of the sign is exposed separately by IsBottomUp.
			return Math.Abs(mInfoHeader.biHeight);
		}
		
		
		//=== HasAlpha ===
		public bool HasAlpha()
		{
			return (mInfoHeader.biBitCount == 32);
		}


        //=== GetBitCount() ===
        public ushort GetBitCount()
        {
            return mInfoHeader.biBitCount;
        }


        //=== IsBottomUp ===
		public bool IsBottomUp()
		{
			// A positive biHeight means array row 0 is the bottom image row. Images made by Create
			// are top-down and return false.
			return mInfoHeader.biHeight > 0;
		}
		
		
		//=== GetScanlineSize ===
		public uint GetScanlineSize()
		{
			// Padded bytes per row for the current width and bit count.
			return CalculateScanlineSize(mInfoHeader.biWidth, mInfoHeader.biBitCount);
		}
		
		
		//=== GetPixel ===
		public Color GetPixel(int aRow, int aCol, bool aNormalize = true)
		{
			// With aNormalize set, aRow counts from the top of the image and is mirrored for
			// bottom-up storage; for example, height 10 and aRow 0 reads array row 9. With
			// aNormalize false, the row is used as stored. No bounds check is made, so callers
			// must pass 0 <= aRow < Height and 0 <= aCol < Width.
			Color lColor;
			
			if (IsBottomUp() & aNormalize)
			{
				aRow = Height() - aRow - 1;
			}
			
			int lPos = Width() * aRow + aCol;
			
			if (mInfoHeader.biBitCount == 32)
			{
				lColor.B = mPixelsB[lPos];
				lColor.G = mPixelsG[lPos];
				lColor.R = mPixelsR[lPos];
				lColor.A = mPixelsA[lPos];
			}
			else if (mInfoHeader.biBitCount == 24)
			{
				lColor.B = mPixelsB[lPos];
				lColor.G = mPixelsG[lPos];
				lColor.R = mPixelsR[lPos];
				// 24-bit pixels have no alpha plane and report fully opaque.
				lColor.A = 255;
			}
			else
			{
				exc.Assert(false);
				lColor.B = 0;
				lColor.G = 0;
				lColor.R = 0;
				lColor.A = 255;
			}
			
			return lColor;
		}
		
		//=== TryGetPixel ===
		public bool GetPixel(int aRow, int aCol, out Color aColor)
		{
			// Only the upper bounds are checked, so indices must still be non-negative. On failure
			// aColor is set to Color(0, 0, 0).
			if (aRow < Height() && aCol < Width())
			{
				aColor = GetPixel(aRow, aCol, true);
				return true;
			}
			else
			{
				aColor = new Color(0, 0, 0);
				return false;
			}
		}
		
		
		//=== SetPixel ===
		public void SetPixel(int aRow, int aCol, Color aColor)
		{
            // Writes are ignored when the row or column is at or past the image size. Rows are
            // normalised here, as in GetPixel, GetPixelRow and SetPixelRow.
            if (aRow < Height() && aCol < Width())
            {
                if (IsBottomUp())
                {
                    aRow = Height() - aRow - 1;
                }

                // The same row-major index the planes use everywhere: row times width plus column.
                int lPos = Width() * aRow + aCol;

                if (mInfoHeader.biBitCount == 32)
                {
                    mPixelsB[lPos] = aColor.B;
                    mPixelsG[lPos] = aColor.G;
                    mPixelsR[lPos] = aColor.R;
                    mPixelsA[lPos] = aColor.A;
                }
                else if (mInfoHeader.biBitCount == 24)
                {
                    // For 24-bit images aColor.A is discarded.
                    mPixelsB[lPos] = aColor.B;
                    mPixelsG[lPos] = aColor.G;
                    mPixelsR[lPos] = aColor.R;
                }
                else
                {
                    exc.Assert(false);
                }
            }
		}
		
		
		//=== GetPixelRow ===
		public bool GetPixelRow(int aRow, int aStartCol, int aWidth, int[] aBuf)
		{
			// Check input data
			if (aRow >= Height())
			{
				// Copies aWidth pixels of normalised row aRow, starting at aStartCol, into aBuf as
				// packed ints. Returns false without writing when the row is past the bottom or
				// the span runs past the right edge. aBuf must hold at least aWidth entries.
				return false;
			}	
			
			if (aStartCol + aWidth > Width())
			{
				return false;
			}

			// Mirrors the row for bottom-up storage, so callers always address rows from the top.
			if (IsBottomUp())
			{
				aRow = Height() - aRow - 1;
			}
			
			
			int lPos = Width() * aRow + aStartCol;
			
			if (mInfoHeader.biBitCount == 32)
			{
				for (int i = 0; i < aWidth; ++i)
				{
					int lPixel = 0;
					// Packs each pixel as 0xAARRGGBB. Example: A=255, R=1, G=2, B=3 gives
					// 0xFF010203, which is negative as an int.
					lPixel |= mPixelsA[lPos];
					lPixel <<= 8;
					lPixel |= mPixelsR[lPos];
					lPixel <<= 8;
					lPixel |= mPixelsG[lPos];
					lPixel <<= 8;
					lPixel |= mPixelsB[lPos];
					aBuf[i] = lPixel;
					lPos++;
				}
			}
			else if (mInfoHeader.biBitCount == 24)
			{
				for (int i = 0; i < aWidth; ++i)
				{
					int lPixel = 0;
					// 24-bit rows get 255 in the alpha byte.
					lPixel |= 255;
					lPixel <<= 8;
					lPixel |= mPixelsR[lPos];
					lPixel <<= 8;
					lPixel |= mPixelsG[lPos];
					lPixel <<= 8;
					lPixel |= mPixelsB[lPos];
					aBuf[i] = lPixel;
					lPos++;
				}	
			}
			else
			{
				exc.Assert(false);
				// Other bit counts fill the row with 255 in the top byte and zero colour bytes.
				int lAlpha = 255;
				lAlpha <<= 24;
				for (int i = 0; i < aWidth; ++i)
				{
					aBuf[i] = lAlpha;
				}
			}
			
			return true;
		}


		//=== SetPixelRow ===
        public bool SetPixelRow(int aRow, int aStartCol, int aWidth, int[] aBuf)
        {
            // Check input data
            if (aRow >= Height())
            {
                // The inverse of GetPixelRow, with the same bounds checks and row mirroring. Each
                // packed 0xAARRGGBB int is split back into the planes.
                return false;
            }

            if (aStartCol + aWidth > Width())
            {
                return false;
            }

            if (IsBottomUp())
            {
                aRow = Height() - aRow - 1;
            }


            int lPos = Width() * aRow + aStartCol;

            if (mInfoHeader.biBitCount == 32)
            {
                for (int i = 0; i < aWidth; ++i)
                {
                    // Cast to uint so the right shifts bring in zeros even when a high alpha makes
                    // the int negative. Each (byte) cast keeps only the low byte.
                    uint lPixel = (uint)aBuf[i];
                    mPixelsB[lPos] = (byte)(lPixel);
                    lPixel >>= 8;
                    mPixelsG[lPos] = (byte)(lPixel);
                    lPixel >>= 8;
                    mPixelsR[lPos] = (byte)(lPixel);
                    lPixel >>= 8;
                    mPixelsA[lPos] = (byte)(lPixel);
                    lPos++;
                }
            }
            else if (mInfoHeader.biBitCount == 24)
            {
                for (int i = 0; i < aWidth; ++i)
                {
                    // The alpha byte of each packed value is ignored for 24-bit images.
                    uint lPixel = (uint)aBuf[i];
                    mPixelsB[lPos] = (byte)(lPixel);
                    lPixel >>= 8;
                    mPixelsG[lPos] = (byte)(lPixel);
                    lPixel >>= 8;
                    mPixelsR[lPos] = (byte)(lPixel);
                    lPos++;
                }
            }
            else
            {
                exc.Assert(false);
            }

            return true;
        }
		
		
		//=== GetScanlineColors ===
		public List<Color> GetScanlineColors(int aRow)
		{
			// The scanline starts on the bottom
			if (IsBottomUp())
			{
				// Returns one Color per pixel of normalised row aRow, left to right. There is no
				// bounds check, so aRow must be within 0 to Height - 1.
				aRow = Height() - aRow - 1;
			}
			
			uint lScanlineSize = GetScanlineSize();
			int lScanlinePos = Width() * aRow;
			
			// The capacity is the padded byte count, which is at least Width, but only Width
			// colours are added.
			List<Color> lColorList = new List<Color>((int)lScanlineSize);
			
			if (mInfoHeader.biBitCount == 32)
			{
				for (int i = 0; i < Width(); ++i)
				{
					Color lColor;
					lColor.B = mPixelsB[lScanlinePos];
					lColor.G = mPixelsG[lScanlinePos];
					lColor.R = mPixelsR[lScanlinePos];
					lColor.A = mPixelsA[lScanlinePos];
					lScanlinePos++;
					lColorList.Add(lColor);
				}
			}
			else if (mInfoHeader.biBitCount == 24)
			{
				for (int i = 0; i < Width(); ++i)
				{
					Color lColor;
					lColor.A = 255;
					lColor.B = mPixelsB[lScanlinePos];
					lColor.G = mPixelsG[lScanlinePos];
					lColor.R = mPixelsR[lScanlinePos];
					lScanlinePos++;
					lColorList.Add(lColor);
				}
			}
			else
			{
				// Other bit counts return an empty list.
				exc.Assert(false);
			}
			
			return lColorList;
		}


        //=== GetBuffers ===
        public void GetBuffers(out byte[] aR, out byte[] aG, out byte[] aB, out byte[] aA)
        {
            // Hands out the live plane arrays in stored row order, so writes through them change
            // this image. aA is null for 24-bit images. Resize and MakeHalfSize replace the
            // arrays, after which references obtained here no longer belong to the image.
            aR = mPixelsR;
            aG = mPixelsG;
            aB = mPixelsB;
            aA = mPixelsA;
        }
		
		
		//=== Invert ===
		public void Invert()
		{
			// Swaps normalised row i with row Height - 1 - i across the top half, which turns the
			// image upside down. For height 5, rows 0 and 4 swap and rows 1 and 3 swap, and row 2
			// stays. Both rows are read into separate buffers before either is written, so neither
			// is lost.
			int lWidth = Width();
			int lHeight = Height();
			int[] lRowBuf = new int[lWidth];
			int[] lRowBuf2 = new int[lWidth];
			for (int i = 0; i < (lHeight / 2); ++i)
			{
				GetPixelRow(i, 0, lWidth, lRowBuf);
				GetPixelRow(lHeight - i - 1, 0, lWidth, lRowBuf2);
				SetPixelRow(i, 0, lWidth, lRowBuf2);
				SetPixelRow(lHeight - i - 1, 0, lWidth, lRowBuf);
			}
		}
		
		
		//=== BitBlt ===
		public void BitBlt(int aX, int aY, int aWidth, int aHeight, Bitmap aBitmap, int aSrcX, int aSrcY)
		{
			// Copies every row of aBitmap into this image, with source row i going to row i + aY
			// from column aX. Going through the packed row methods handles both images' stored
			// orders. Rows that would run past this image's bottom or right edge are refused by
			// SetPixelRow and skipped.
			int[] lRowBuf = new int[aBitmap.Width()];
			
			for (int i = 0; i < aBitmap.Height(); ++i)
			{
				aBitmap.GetPixelRow(i, 0, aBitmap.Width(), lRowBuf);
				SetPixelRow(i + aY, aX, aBitmap.Width(), lRowBuf);
			}
		}


		//=== TransparentStretchBlt ===
		public void TransparentStretchBlt(IGraphicsContext aDC, int aDstX, int aDstY, int aDstWidth, int aDstHeight, Color aTransparentColor)
		{
			// Paints this bitmap into aDC over the rectangle at (aDstX, aDstY) sized aDstWidth by
			// aDstHeight. Each destination pixel is passed through a mapper whose world is that
			// rectangle and whose viewport is the whole bitmap. The result is truncated to a
			// source column and a normalised row.
			int lMaxX = aDstX + aDstWidth;
			int lMaxY = aDstY + aDstHeight;
			CoordinateMapper lMapper = new CoordinateMapper();
			lMapper.SetWorldBounds(new Rectangle2Dd(aDstX, aDstY, lMaxX, lMaxY));
			lMapper.SetViewportBounds(new Rectangle2Dd(0, 0, Width(), Height()));
			Point2Dd lPt = new Point2Dd();
			Color lColor = new Color();
			
			for (int a = aDstX; a < lMaxX; ++a)
			{
				for (int b = aDstY; b < lMaxY; ++b)
				{
					lPt.X = a;
					lPt.Y = b;
					
					lMapper.MapToViewport(ref lPt);
					
					int x = (int)(lPt.X);
					int y = (int)(lPt.Y);
					
					// Destination pixels that map outside the bitmap are left untouched. So are
					// pixels for which EqualsRGB with aTransparentColor is true.
					if (x >= 0 &&
						x < Width() &&
						y >= 0 &&
						y < Height())
					{
						lColor = GetPixel(y, x, true);
						
						if (!lColor.EqualsRGB(aTransparentColor))
						{
							aDC.SetPixel(a, b, lColor);
						}
					}				
				}
			}
		}
		
		/// <summary>
		/// Fills all of this bitmap by sampling aFromBitmap rotated by aOrientation degrees about
		/// aRotateAbout, taking the nearest pixel with fixed-point maths. Destinations that fall
		/// outside the source get aBgColor. Both images must be 32-bit, and rows are stored rows,
		/// not normalised ones.
		/// </summary>
		public void RotatedBlt(Bitmap aFromBitmap, double aOrientation, Point2Di aRotateAbout, Color aBgColor, bool aFlipFromY)
		{
			int lToWidth = Width();
			int lToHeight = Height();
			int lFromWidth = aFromBitmap.Width();
			int lFromHeight = aFromBitmap.Height();
			
			exc.Assert(lToWidth  > 0);
			exc.Assert(lToHeight > 0);
			exc.Assert(32 == aFromBitmap.mInfoHeader.biBitCount);
			exc.Assert(32 == this.mInfoHeader.biBitCount);
			
			// Calc Cos(-x) & Sin(-x)
			double lCosOrientation = Math.Cos(MathUtils.DegToRad(-aOrientation));
			// The sine and cosine of the negated angle map each destination pixel back to its
			// source position.
			double lSinOrientation = Math.Sin(MathUtils.DegToRad(-aOrientation));
			
			// Scaled to fixed point: cos 0 = 1 becomes 1024, and at 90 degrees cos is 0 and
			// sin(-90) = -1 becomes -1024.
			int lCosOrientationShifted = MathUtils.Round32(lCosOrientation * ((int)Math.Pow(2, ORIENTATION_SHIFT_FACTOR)));
			int lSinOrientationShifted = MathUtils.Round32(lSinOrientation * ((int)Math.Pow(2, ORIENTATION_SHIFT_FACTOR)));

            int lFromPixelX = 0;
            int lFromPixelY = 0;

            int lFromPosX = 0;
            int lFromPosY = 0;
			
			// Half the size difference centres the destination within the source. Example: a
			// 200-wide source and a 100-wide destination give 50, so with no rotation destination
			// column 0 reads source column 50.
			int lXPosOffset = (lFromWidth - lToWidth) / 2;
			int lYPosOffset = (lFromHeight - lToHeight) / 2;
			
			for (int to_row = 0; to_row < lToHeight; ++to_row)
			{
				int lBasePos = (to_row * lToWidth);
				for (int to_col = 0; to_col < lToWidth; ++to_col)
				{
					// Coordinates relative to the pivot, with Y negated so it grows upward as in
					// the usual rotation formulas.
					lFromPosY = (aRotateAbout.Y - to_row);
					lFromPosX = (to_col - aRotateAbout.X);
					
					// Fixed-point rotation: the right shift by 10 divides by 1024 and rounds
					// toward negative infinity. Example at 0 degrees: lFromPosX * 1024 >> 10 is
					// lFromPosX again, so the pixel maps to itself.
					lFromPixelX = (((lFromPosX * lCosOrientationShifted) - (lFromPosY * lSinOrientationShifted)) >> ORIENTATION_SHIFT_FACTOR);
					lFromPixelY = (((lFromPosY * lCosOrientationShifted) + (lFromPosX * lSinOrientationShifted)) >> ORIENTATION_SHIFT_FACTOR);
					
					// Undoes the Y negation and moves from pivot-relative back to absolute
					// coordinates.
					lFromPixelY = -(lFromPixelY - aRotateAbout.Y);
					lFromPixelX = lFromPixelX + aRotateAbout.X;
					
					lFromPixelY += lYPosOffset;
					lFromPixelX += lXPosOffset;
					
					if ((lFromPixelY >= 0) &&
						(lFromPixelY < lFromHeight) &&
						(lFromPixelX >= 0) &&
						(lFromPixelX < lFromWidth))
					{
						// Applied only after the bounds test, so it mirrors a source row already
						// known to be valid.
						if (aFlipFromY)
						{
							lFromPixelY = aFromBitmap.Height() - lFromPixelY - 1;
						}
						
						int lFromPos = lFromPixelY * aFromBitmap.Width() + lFromPixelX;
						
						mPixelsB[lBasePos] = aFromBitmap.mPixelsB[lFromPos];
						mPixelsG[lBasePos] = aFromBitmap.mPixelsG[lFromPos];
						mPixelsR[lBasePos] = aFromBitmap.mPixelsR[lFromPos];
						mPixelsA[lBasePos] = aFromBitmap.mPixelsA[lFromPos];
						// lBasePos advances in both branches, so it always equals to_row * width +
						// to_col.
						lBasePos++;
					}
					else
					{
						mPixelsB[lBasePos] = aBgColor.B;
						mPixelsG[lBasePos] = aBgColor.G;
						mPixelsR[lBasePos] = aBgColor.R;
						mPixelsA[lBasePos] = aBgColor.A;
						lBasePos++;
					}
				}
			}
		}

        // Uses bilinear interpolation
		public bool Resize(int aNewWidth, int aNewHeight)
		{
			// Resamples into new planes with bilinear interpolation, then rebuilds both headers
			// with the same bit count and row order. Returns true with no work when the size is
			// unchanged and false for a non-positive size. An exception while building the new
			// planes is reported, returns false and leaves the old image in place.
			try
			{
                if (aNewWidth == Width() && aNewHeight == Height())
                {
                    return true;
                }

                if (aNewWidth <= 0 || aNewHeight <= 0)
                {
                    return false;
                }
                int aSize = aNewWidth * aNewHeight;

                byte[] lPixelsR = null;
                byte[] lPixelsG = null;
                byte[] lPixelsB = null;
                byte[] lPixelsA = null;

                if (mInfoHeader.biBitCount == 32)
                {
                    lPixelsR = new byte[aSize];
                    lPixelsG = new byte[aSize];
                    lPixelsB = new byte[aSize];
                    lPixelsA = new byte[aSize];
                }
                else if (mInfoHeader.biBitCount == 24)
                {
                    lPixelsR = new byte[aSize];
                    lPixelsG = new byte[aSize];
                    lPixelsB = new byte[aSize];
                    lPixelsA = null;
                }
                else
                {
                    exc.Assert(false);
                    return false;
                }

                // Perform bilinear interpolation for each pixel in the new bitmap
                double lWidthRatio = (double)(Width()) / aNewWidth;
                // Each output pixel samples the source at its centre scaled by these ratios.
                // Example: width 4 to 2 gives ratio 2, so output columns 0 and 1 sample source
                // positions 1.0 and 3.0.
                double lHeightRatio = (double)(Height()) / aNewHeight;
                int lPixel = 0;

                for (int to_row = 0; to_row < aNewHeight; ++to_row)
                {
                    double lPixelPosRow = (to_row + 0.5) * lHeightRatio;

                    for (int to_col = 0; to_col < aNewWidth; ++to_col)
                    {
                        double lPixelPosCol = (to_col + 0.5) * lWidthRatio;

                        // Perform bilinear interpolation at new position
                        Color lColor = GetInterpolatedColor(lPixelPosRow, lPixelPosCol);

                        // Store in new bitmap
                        lPixelsR[lPixel] = lColor.R;
                        lPixelsG[lPixel] = lColor.G;
                        lPixelsB[lPixel] = lColor.B;
                        // The alpha plane exists only for 32-bit images.
                        if (mInfoHeader.biBitCount == 32)
                        {
                            lPixelsA[lPixel] = lColor.A;
                        }
                        ++lPixel;
                    }
                }

                // The new planes are swapped in only after every pixel is computed, because
                // GetInterpolatedColor reads the old planes and old header throughout the loop.
                mPixelsR = lPixelsR;
                mPixelsG = lPixelsG;
                mPixelsB = lPixelsB;
                mPixelsA = lPixelsA;

                // Update size
                {
                    ushort lBitCount = mInfoHeader.biBitCount;
                    uint lScanlineSize = CalculateScanlineSize(aNewWidth, lBitCount);
                    // Read before mInfoHeader is replaced. The new header keeps the same sign, so
                    // the resampled planes, built in stored order, keep their meaning.
                    bool lBottomUp = IsBottomUp();

                    mFileHeader = new BitmapFileHeader();
                    mFileHeader.bfType = 0x4D42;
                    mFileHeader.bfSize = BitmapFileHeader.SizeOf() + BitmapInfoHeader.SizeOf() + (uint)(lScanlineSize * aNewHeight);
                    mFileHeader.bfReserved1 = 0;
                    mFileHeader.bfReserved2 = 0;
                    mFileHeader.bfOffBits = BitmapFileHeader.SizeOf() + BitmapInfoHeader.SizeOf();

                    mInfoHeader = new BitmapInfoHeader();
                    mInfoHeader.biSize = BitmapInfoHeader.SizeOf();
                    mInfoHeader.biWidth = aNewWidth;
                    mInfoHeader.biHeight = lBottomUp ? aNewHeight : -aNewHeight;
                    mInfoHeader.biPlanes = 1;
                    mInfoHeader.biBitCount = lBitCount;
                    mInfoHeader.biCompression = (uint)CompressionType.BI_RGB;
                    mInfoHeader.biSizeImage = (uint)(lScanlineSize * Math.Abs(aNewHeight));
                    mInfoHeader.biXPelsPerMeter = 0;
                    mInfoHeader.biYPelsPerMeter = 0;
                    mInfoHeader.biClrUsed = 0;
                    mInfoHeader.biClrImportant = 0;
                }

                return true;
            }
			catch (Exception ex)
			{
				exc.ReportException(ex);
			}

			return false;
		}


        // Creates a bitmap half the size of the image
        // This is the preferred size reduction method for generating thumbnails.
        public bool MakeHalfSize()
        {
            // Images under 1024 in either dimension are blurred first, smoothing them before every
            // other pixel is dropped. Blur handles only 32-bit images.
            if (Width() < 1024 || Height() < 1024)
            {
                Blur();
            }

            // Each plane is decimated while the header still holds the full size, because
            // CopyBufferToHalfSize reads Width and the half-size helpers from it. Each plane is
            // replaced as soon as its copy succeeds.
            if (mInfoHeader.biBitCount >= 24)
            {
                byte[] lPixelsR = null;
                if (!CopyBufferToHalfSize(mPixelsR, out lPixelsR))
                {
                    return false;
                }
                mPixelsR = lPixelsR;

                byte[] lPixelsG = null;
                if (!CopyBufferToHalfSize(mPixelsG, out lPixelsG))
                {
                    return false;
                }
                mPixelsG = lPixelsG;

                byte[] lPixelsB = null;
                if (!CopyBufferToHalfSize(mPixelsB, out lPixelsB))
                {
                    return false;
                }
                mPixelsB = lPixelsB;
            }
            else
            {
                exc.Assert(false);
            }


            if (mInfoHeader.biBitCount == 32)
            {
                byte[] lPixelsA = null;
                if (!CopyBufferToHalfSize(mPixelsA, out lPixelsA))
                {
                    return false;
                }
                mPixelsA = lPixelsA;
            }

            // The header is updated only after all planes are done; changing it earlier would give
            // the remaining copies the wrong sizes.
            int lNewWidth = GetHalfWidth();
            int lNewHeight = GetHalfHeight();

            uint lScanlineSize = CalculateScanlineSize(lNewWidth, mInfoHeader.biBitCount);
            // Keeps the existing bfOffBits, whereas Create and Resize rebuild the file header.
            mFileHeader.bfSize = mFileHeader.bfOffBits + (uint)(lScanlineSize * lNewHeight);

            mInfoHeader.biWidth = lNewWidth;
            // Keeping the sign keeps the original row order.
            mInfoHeader.biHeight = mInfoHeader.biHeight < 0 ? -lNewHeight : lNewHeight;
            mInfoHeader.biSizeImage = (uint)(lScanlineSize * lNewHeight);
            return true;
        }


        //=== Blur ===
        public void Blur()
        {
            // Applies a 5x5 weighted blur in place to all four planes of a 32-bit image. Any other
            // bit count asserts and returns without change.
            if (GetBitCount() != 32)
            {
                exc.Assert(false);
                return;
            }

            // Blur using a 5x5 Gaussian Kernel
            byte[] lRank = new byte[]{
                1,  4,  6,  4, 1,
                4, 16, 24, 16, 4,
                6, 24, 36, 24, 6,
                4, 16, 24, 16, 4,
                1,  4,  6,  4, 1
            };

            // The kernel weights are 1, 4, 6, 4, 1 multiplied by themselves and add up to 16 * 16
            // = 256. At the edges, the clamped indices repeat edge pixels with the same weights,
            // so the total is 256 there too.
            int lWidth = Width();
            int lHeight = Height();


            // Apply blur using a 5x5 Gaussian Kernel
            int lColMin = 2;
            // Neighbour indices below column 0 or past the last column are clamped. Example: width
            // 10 gives lColMax 7, so column 8 reads columns 6, 7, 8, 9, 9 and column 1 reads 0, 0,
            // 1, 2, 3.
            int lColMax = lWidth - 3;

            int lRowMin = 2;
            int lRowMax = lHeight - 3;

            // Note: We need a delay buffer here since if the source bitmap
            // is the same as the destination bitmap.
            const int DELAY_SIZE = 3;
            // Blurred rows are held back three rows before being written into the planes.
            // Computing row i reads rows down to i - 2, so row i - 3 is no longer needed when it
            // is overwritten at step i. Writing each row at once would let later rows read already
            // blurred values.
            BufferQueue lStackR = new BufferQueue(DELAY_SIZE);
            BufferQueue lStackG = new BufferQueue(DELAY_SIZE);
            BufferQueue lStackB = new BufferQueue(DELAY_SIZE);
            BufferQueue lStackA = new BufferQueue(DELAY_SIZE);

            // Runs three iterations past the last row; those only pull and write the rows still
            // queued.
            for (int i = 0; i < lHeight + DELAY_SIZE; i++)
            {
                byte[] lBufR = new byte[lWidth];
                byte[] lBufG = new byte[lWidth];
                byte[] lBufB = new byte[lWidth];
                byte[] lBufA = new byte[lWidth];

                // The last rows can only be pulled.
                if (i < lHeight)
                {
                    // Source rows are clamped like the columns. Height 10 gives lRowMax 7, so row
                    // 8 reads rows 6, 7, 8, 9, 9 and row 1 reads 0, 0, 1, 2, 3.
                    int[] lRowIdx = new int[]{
                        (i < lRowMin) ? 0 : (i - 2),
                        (i < lRowMin) ? 0 : (i - 1),
                        (i - 0),
                        (i > lRowMax) ? (lHeight - 1) : (i + 1),
                        (i > lRowMax) ? (lHeight - 1) : (i + 2)
                    };

                    for (int j = 0; j < lWidth; ++j)
                    {
                        int[] lColIdx = new int[]{
                            (j < lColMin) ? 0 : (j - 2),
                            (j < lColMin) ? 0 : (j - 1),
                            (j - 0),
                            (j > lColMax) ? (lWidth - 1) : (j + 1),
                            (j > lColMax) ? (lWidth - 1) : (j + 2)
                        };

                        int lValR = 0;
                        int lValG = 0;
                        int lValB = 0;
                        int lValA = 0;

                        int lRankIdx = 0;

                        for (int k = 0; k < 5; ++k)
                        {
                            for (int l = 0; l < 5; ++l)
                            {
                                // Reads the planes in stored order. Because the kernel is
                                // symmetric, the image's row order does not change the result.
                                int idx = lRowIdx[k] * lWidth + lColIdx[l];
                                byte pixR = mPixelsR[idx];
                                byte pixG = mPixelsG[idx];
                                byte pixB = mPixelsB[idx];
                                byte pixA = mPixelsA[idx];

                                lValR += lRank[lRankIdx] * pixR;
                                lValG += lRank[lRankIdx] * pixG;
                                lValB += lRank[lRankIdx] * pixB;
                                lValA += lRank[lRankIdx] * pixA;

                                lRankIdx++;
                            }
                        }

                        //NOTE: Divide by 256 rather than the actual sum of
                        //all ranks: I don't think it looks so bad on the edges.
                        lValR = lValR >> 8;
                        // A sum is at most 255 * 256, so after the shift each value fits in a
                        // byte.
                        lValG = lValG >> 8;
                        lValB = lValB >> 8;
                        lValA = lValA >> 8;

                        lBufR[j] = (byte)lValR;
                        lBufG[j] = (byte)lValG;
                        lBufB[j] = (byte)lValB;
                        lBufA[j] = (byte)lValA;
                    }
                }

                // The first rows can't be flushed
                if (i > 2)
                {
                    // From step 3 on, the oldest queued buffer is blurred stored row i - 3, and it
                    // is written back now. Example: height 4 writes row 0 at i = 3 and rows 1 to 3
                    // at i = 4 to 6.
                    exc.Assert(lStackR.GetCount() > 0);
                    byte[] lTmpR = lStackR.PullBuffer();
                    byte[] lTmpG = lStackG.PullBuffer();
                    byte[] lTmpB = lStackB.PullBuffer();
                    byte[] lTmpA = lStackA.PullBuffer();
                    int pixIdx = (i - DELAY_SIZE) * lWidth;
                    for (int j = 0; j < lWidth; ++j)
                    {
                        mPixelsR[pixIdx] = lTmpR[j];
                        mPixelsG[pixIdx] = lTmpG[j];
                        mPixelsB[pixIdx] = lTmpB[j];
                        mPixelsA[pixIdx] = lTmpA[j];
                        ++pixIdx;
                    }
                }

                // The push comes after the pull, so the queue never holds more than three rows and
                // BufferQueue never drops one.
                if (i < lHeight)
                {
                    lStackR.PushBuffer(lBufR);
                    lStackG.PushBuffer(lBufG);
                    lStackB.PushBuffer(lBufB);
                    lStackA.PushBuffer(lBufA);
                }
            }

            // Pushes and pulls each happen Height times, so every row has been written back.
            exc.Assert(lStackR.GetCount() == 0);
        }

		
		//============================================================================
		//=== Private Methods ========================================================
		//============================================================================
		
		//=== AllocateBuffers ===
        private bool AllocateBuffers(int aWidth, int aHeight, int aBitCount)
        {
            // Replaces all four plane references with new zeroed arrays of width * height bytes;
            // alpha is set to null for 24 bits. A failed allocation is reported and gives false,
            // which Create and Load turn into an Unload.
            bool lResult = false;

            try
            {
                int lSize = aWidth * aHeight;

                if (aBitCount == 32)
                {
                    mPixelsR = new byte[lSize];
                    mPixelsG = new byte[lSize];
                    mPixelsB = new byte[lSize];
                    mPixelsA = new byte[lSize];
                    lResult = true;
                }
                else if (aBitCount == 24)
                {
                    mPixelsR = new byte[lSize];
                    mPixelsG = new byte[lSize];
                    mPixelsB = new byte[lSize];
                    mPixelsA = null;
                    lResult = true;
                }
                else
                {
                    exc.Assert(false);
                }
            }
            catch (Exception ex)
            {
                exc.ReportException(ex);
            }

            return lResult;
        }
		
		//=== GetInterpolatedColor ===
		private Color GetInterpolatedColor(double aRow, double aCol)
		{
			// Samples the current planes at a fractional position in pixel-centre units, where 0.5
			// is the centre of row or column 0. Rows are used as stored, which matches the
			// stored-order planes that Resize builds.
			int lMaxRow = Height() - 1;
			int lMaxCol = Width() - 1;
			int lRow = (int)aRow;
			int lCol = (int)aCol;

			// A position whose whole part falls outside the image returns a default Color.
			if (lRow > lMaxRow || lRow < 0)
			{
				return new Color();
			}
			
			if (lCol > lMaxCol || lCol < 0)
			{
				return new Color();
			}
			
			// Moves from centre units to index units, so the integer part picks the upper-left
			// neighbour. Example: aRow 1.25 becomes 0.75, so lUp is 0, lDown is 1 and v is 0.25.
			aRow -= 0.5;
			aCol -= 0.5;
			int lLeft = Math.Max(0, (int)aCol);
			// At the last column lRight equals lLeft, so the edge pixel is blended with itself;
			// lDown is clamped the same way.
			int lRight = Math.Min(lLeft + 1, lMaxCol);
			int lUp; // The bitmap is bottom up
			int lDown;
			lUp = Math.Max(0, (int)aRow);
			lDown = Math.Min(lUp + 1, lMaxRow);
			
			double u, v;
			u = aCol - lLeft;
			v = lDown - aRow;
			
			// Within half a pixel of the first row or column, the position goes negative after the
			// shift. (int) truncates it to 0 and the clamp keeps the weights in 0 to 1. Example:
			// aCol 0.25 becomes -0.25, giving lLeft 0 and u -0.25, which is clamped to 0.
			u = MathUtils.ClampToRange<double>(u, 0.0, 1.0);
			v = MathUtils.ClampToRange<double>(v, 0.0, 1.0);
			
			Color c11, c21, c22, c12;
			c11 = GetPixel(lUp, lLeft, /* aNormalize = */false);
			c21 = GetPixel(lUp, lRight, /* aNormalize = */false);
			c22 = GetPixel(lDown, lRight, /* aNormalize = */false);
			c12 = GetPixel(lDown, lLeft, /* aNormalize = */false);
			
			// The four corners are passed as upper-left, upper-right, lower-right and lower-left,
			// together with u and v.
			return RenderUtils.BilinearlyInterpolate(u, v, c11, c21, c22, c12);
		}


        // Returns true if the copy was successful
        private bool CopyBufferToHalfSize(byte[] aFullBuf, out byte[] aHalfBuf)
        {
            // Keeps the top-left pixel of each 2 by 2 block in stored order. Example: a 4 by 4
            // plane keeps source indices 0, 2, 8 and 10. The half sizes round up, so a width of 5
            // gives 3 columns.
            int lHalfWidth = GetHalfWidth();
            int lHalfHeight = GetHalfHeight();
            int lFullWidth = 2 * lHalfWidth;
            int lFullHeight = 2 * lHalfHeight;
            int lMaxSize = lHalfWidth * lHalfHeight;

            try
            {
                aHalfBuf = new byte[lMaxSize];

                int lSrcIdx = 0;
                int lDstIdx = 0;

                for (int row = 0; row < lFullHeight; row += 2)
                {
                    // Each row restarts at row * full width, so the step of 2 along a row never
                    // carries into the next row.
                    lSrcIdx = row * Width();
                    for (int col = 0; col < lFullWidth; col += 2)
                    {
                        aHalfBuf[lDstIdx] = aFullBuf[lSrcIdx];
                        lSrcIdx += 2;
                        ++lDstIdx;
                    }
                }
            }
            catch
            {
                // Any exception during allocation or copying gives a null buffer and false, and
                // MakeHalfSize then returns before changing the header.
                aHalfBuf = null;
                return false;
            }

            return true;
        }


        /// <summary>
        /// Half the current width, rounded up: 5 gives 3 and 4 gives 2. It reads the header, so it
        /// must run before MakeHalfSize changes the width.
        /// </summary>
        private int GetHalfWidth()
        {
            int lNewWidth = Width();
            if ((lNewWidth & 1) == 1)
            {
                ++lNewWidth;
            }
            return (lNewWidth / 2);
        }


        /// <summary>
        /// The same rounding as GetHalfWidth, applied to the height's magnitude.
        /// </summary>
        private int GetHalfHeight()
        {
            int lNewHeight = Height();
            if ((lNewHeight & 1) == 1)
            {
                ++lNewHeight;
            }
            return (lNewHeight / 2);
        }


        /// <summary>
        /// Bytes per padded row: width times whole bytes per pixel, rounded up to a multiple of 4.
        /// Example: width 5 at 24 bits gives 15, and (15 + 3) / 4 * 4 = 16. At 32 bits rows are
        /// never padded.
        /// </summary>
        private static uint CalculateScanlineSize(int aWidth, int aBitCount)
        {
            return (uint)(((Math.Abs(aWidth) * (aBitCount >> 3) + 3) / 4) * 4);
        }
		
		//============================================================================
		//=== Data Members ===========================================================
		//============================================================================
        BitmapFileHeader mFileHeader;
        /// <summary>
        /// The source of width, height, row order and bit count for nearly every method. It is null
        /// until Create or Load succeeds, and again after Unload.
        /// </summary>
        BitmapInfoHeader mInfoHeader;
		/// <summary>
		/// Pixel planes, one byte per pixel each, indexed row * Width + col in stored row order.
		/// mPixelsA is null for 24-bit images.
		/// </summary>
		byte[] mPixelsR;
		byte[] mPixelsG;
		byte[] mPixelsB;
		byte[] mPixelsA;
    }
}

/*
 * Splits one horizontal strip bitmap into equal-width frames, stores each frame as a 32-bit bitmap
 * in which pixels matching a mask colour get alpha zero, and draws stored frames by index. Create
 * must run first to set the frame size and count. Add then accepts one strip, checks it against
 * those settings and fills the frame list. Draw reads that list.
 */
using System;
using WelvaZo.Core;

namespace WelvaZo.Core
{
    public class ImageList
    {

        private System.Collections.Generic.List<Bitmap> mBitmaps;
        private int mImageWidth;
        private int mImageHeight;
        private int mNumImages;
        private Color mMask;

        public ImageList() 
        {
            mBitmaps = new System.Collections.Generic.List<Bitmap>();
            mImageWidth = 0;
            mImageHeight = 0;
            mNumImages = 0;
        }

        /// <summary>
        /// Only records the sizes and allocates nothing; it always returns true, so bad values
        /// surface later in Add.
        /// </summary>
        public bool Create(int aImageWidth, int aImageHeight, int aNumImages)
        {
            mImageWidth = aImageWidth;
            mImageHeight = aImageHeight;
            mNumImages = aNumImages;

            return true;
        }

        public int Add(Bitmap aImages, Color aMask)
        {
            try
            {
                // Only one strip may be loaded; a second Add throws here and returns -1.
                if (mBitmaps.Count > 0)
                {
                    throw new System.ArgumentException();
                }

                // Extra columns are allowed and ignored: with width 16 and 4 images, any strip of
                // 64 or more columns passes.
                if (aImages.Width() < mImageWidth * mNumImages)
                {
                    throw new System.ArgumentException();
                }

                if (aImages.Height() != mImageHeight)
                {
                    throw new System.ArgumentException();
                }
                   
                mMask = aMask;

                for (int lIdx = 0;lIdx < mNumImages;lIdx++)
                {
                    if (!this.AddImage(aImages, lIdx))
                    {
                        // Dropping frames already added keeps the list empty, so a later Add is
                        // not refused by the count check above.
                        mBitmaps.Clear();
                        throw new System.ArgumentException();
                    }
                }
            }
            catch (Exception aExc)
            {
                exc.ReportException(aExc, "", "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Graphics\\ImageList.cs", "Add", 74);
                return -1;
            }

            return 0;
        }

        public bool Draw(IGraphicsContext aGC, int aIndex, Point2Di aPoint)
        {
            if (aIndex < 0 || aIndex >= mBitmaps.Count)
            {
                return false;
            }

            // Copies a full frame from the stored bitmap's origin to aPoint.
            return aGC.BitBlt(aPoint.X, aPoint.Y, mImageWidth, mImageHeight, mBitmaps[aIndex], 0, 0);
        }

        private bool AddImage(Bitmap aImages, int aIndex)
        {
            if (aIndex < 0 || aIndex >= mNumImages)
            {
                return false;
            }

            Bitmap lTransBitmap = new Bitmap();

            if (!lTransBitmap.Create(mImageWidth, mImageHeight, 32))
            {
                return false;
            }

            // The magic of xforming the image
            for (int lX = 0;lX < mImageWidth;lX++)
            {
                // Frame aIndex starts at column mImageWidth * aIndex; width 16, index 2, lX 3
                // reads column 35.
                int lSrcCol = mImageWidth * aIndex + lX;
                for (int lY = 0;lY < mImageHeight;lY++)
                {
                    Color lColor = aImages.GetPixel(lY, lSrcCol, true);
                    // Only RGB is compared, so the source pixel's alpha does not affect the match.
                    if (lColor.R == mMask.R && lColor.G == mMask.G && lColor.B == mMask.B)
                    {
                        lColor.A = 0;
                    }
                    lTransBitmap.SetPixel(lY, lX, lColor); // we want a transparent color here per above
                }
            }

            mBitmaps.Add(lTransBitmap);
            return true;
        }
    }
}

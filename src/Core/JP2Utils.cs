using System;
using System.Runtime.InteropServices;

namespace WelvaZo.Core
{
    /// <summary>
    /// JPEG 2000 file access for JP2Overlay and MrSidDisplayBuffer, through MrSidRasterLib. Each
    /// call opens the file and closes it again, so calls may run on several threads at once.
    /// </summary>
    public static class JP2Utils
    {
        /// <summary>
        /// Full size in pixels and the range of magnifications the file can be decoded at.
        /// </summary>
        public static bool GetFileInfo(string aFilename, ref int aWidth, ref int aHeight, ref double aMinMagnification, ref double aMaxMagnification)
        {
            IntPtr lImage;
            if (MrSidRasterLib.OpenJP2ImageFile(out lImage, aFilename) != MrSidRasterLib.StatusSuccess)
            {
                return false;
            }
            aWidth = (int)MrSidRasterLib.GetWidth(lImage);
            aHeight = (int)MrSidRasterLib.GetHeight(lImage);
            aMinMagnification = MrSidRasterLib.GetMinMagnification(lImage);
            aMaxMagnification = MrSidRasterLib.GetMaxMagnification(lImage);
            MrSidRasterLib.CloseImage(lImage);
            return aWidth > 0 && aHeight > 0;
        }

        /// <summary>
        /// Centre of the upper left pixel, pixel size (y negative for north-up) and rotation.
        /// </summary>
        public static bool GetGeoCoord(string aFilename, ref double aXOrigin, ref double aYOrigin, ref double aXRes, ref double aYRes, ref double aXRot, ref double aYRot)
        {
            IntPtr lImage;
            if (MrSidRasterLib.OpenJP2ImageFile(out lImage, aFilename) != MrSidRasterLib.StatusSuccess)
            {
                return false;
            }
            aXOrigin = MrSidRasterLib.GetGeoXOrigin(lImage);
            aYOrigin = MrSidRasterLib.GetGeoYOrigin(lImage);
            aXRes = MrSidRasterLib.GetGeoXResolution(lImage);
            aYRes = MrSidRasterLib.GetGeoYResolution(lImage);
            aXRot = MrSidRasterLib.GetGeoXRotation(lImage);
            aYRot = MrSidRasterLib.GetGeoYRotation(lImage);
            MrSidRasterLib.CloseImage(lImage);
            return true;
        }

        /// <summary>
        /// Decodes the pixels of aBounds (edges included, in pixels of the image scaled by
        /// aMagnification) into a new 32 bit aBitmap. Gray images fill all three colours; an
        /// alpha band sets alpha. Samples wider than 8 bits keep their top 8 bits.
        /// </summary>
        public static bool LoadDisplayBuffer(string aFilename, Bitmap aBitmap, Rectangle2Di aBounds, double aMagnification)
        {
            int lLeft = Math.Min(aBounds.Left, aBounds.Right);
            int lTop = Math.Min(aBounds.Top, aBounds.Bottom);
            int lWidth = Math.Abs(aBounds.Right - aBounds.Left) + 1;
            int lHeight = Math.Abs(aBounds.Bottom - aBounds.Top) + 1;

            IntPtr lImage;
            if (MrSidRasterLib.OpenJP2ImageFile(out lImage, aFilename) != MrSidRasterLib.StatusSuccess)
            {
                return false;
            }

            int lBands = MrSidRasterLib.GetNumBands(lImage);
            MrSidRasterLib.DataType lType = MrSidRasterLib.GetDataType(lImage);
            int lSize = lType <= MrSidRasterLib.DataType.LTI_DATATYPE_SINT8 ? 1 : lType <= MrSidRasterLib.DataType.LTI_DATATYPE_SINT16 ? 2 :
                        lType == MrSidRasterLib.DataType.LTI_DATATYPE_FLOAT64 ? 8 : 4;
            IntPtr[] lBuffers = new IntPtr[lBands];
            bool lResult = false;
            try
            {
                for (int i = 0; i < lBands; i++)
                {
                    lBuffers[i] = Marshal.AllocHGlobal(lWidth * lHeight * lSize);
                }

                if (lType != MrSidRasterLib.DataType.LTI_DATATYPE_INVALID && lBands > 0 &&
                    MrSidRasterLib.Decode(lImage, lLeft, lTop, lWidth, lHeight, aMagnification, lBuffers) == MrSidRasterLib.StatusSuccess &&
                    aBitmap.Create(lWidth, lHeight, 32))
                {
                    // Band order: gray, gray + alpha, RGB, RGB + alpha; further bands are not shown.
                    bool lIsGray = lBands < 3;
                    int lAlphaBand = lBands == 2 ? 1 : lBands == 4 ? 3 : -1;
                    byte[] lSample = new byte[4];
                    for (int lRow = 0; lRow < lHeight; lRow++)
                    {
                        for (int lCol = 0; lCol < lWidth; lCol++)
                        {
                            int lPos = (lRow * lWidth + lCol) * lSize;
                            for (int b = 0; b < Math.Min(lBands, 4); b++)
                            {
                                lSample[b] = lSize == 1 ? Marshal.ReadByte(lBuffers[b], lPos) :
                                             lSize == 2 ? (byte)(Marshal.ReadInt16(lBuffers[b], lPos) >> 8) :
                                                          (byte)(Marshal.ReadInt32(lBuffers[b], lPos) >> 24);
                            }
                            aBitmap.SetPixel(lRow, lCol, lIsGray ?
                                new Color(lSample[0], lSample[0], lSample[0], lAlphaBand < 0 ? 255 : lSample[lAlphaBand]) :
                                new Color(lSample[0], lSample[1], lSample[2], lAlphaBand < 0 ? 255 : lSample[lAlphaBand]));
                        }
                    }
                    lResult = true;
                }
            }
            finally
            {
                foreach (IntPtr lBuffer in lBuffers)
                {
                    Marshal.FreeHGlobal(lBuffer);
                }
                MrSidRasterLib.CloseImage(lImage);
            }
            return lResult;
        }
    }
}

/*
 * Holds a single point's X, Y and optional Z and M values and writes or reads them as well-known
 * binary after the inherited header. SetZ and SetM turn on the 3D and measured flags, which pick
 * both the geometry type and how many doubles Save writes and Load reads; no count precedes the
 * coordinates.
 */
using System;
using System.IO;

namespace WelvaZo.Core
{
    public class WkbPoint : WkbGeometry
    {
        /// <summary>
        /// All four coordinates start at zero.
        /// </summary>
        public WkbPoint()
        {
            mX = 0.0;
            mY = 0.0;
            mZ = 0.0;
            mM = 0.0;
        }

        public double GetX()
        {
            return mX;
        }
        
        public void SetX(double aX)
        {
            mX = aX;
        }

        public double GetY()
        {
            return mY;
        }
        
        public void SetY(double aY)
        {
            mY = aY;
        }

        public double GetZ()
        {
            return mZ;
        }
        
        /// <summary>
        /// Setting Z also turns on the 3D flag, so Save then writes three or four doubles instead
        /// of two.
        /// </summary>
        public void SetZ(double aZ)
        {
            mZ = aZ;

            Set3D();
        }

        public double GetM()
        {
            return mM;
        }
        
        /// <summary>
        /// Setting M turns on the measured flag; with Z also set, the point becomes PointZM.
        /// </summary>
        public void SetM(double aM)
        {
            mM = aM;

            SetMeasured();
        }

        public override WkbGeometry.GeometryType GetGeometryType()
        {
            if (Is3D() && IsMeasured())
                return WkbGeometry.GeometryType.PointZM;

            if (IsMeasured())
                return WkbGeometry.GeometryType.PointM;

            if (Is3D())
                return WkbGeometry.GeometryType.Point25D;

            return WkbGeometry.GeometryType.Point;
        }

        /// <summary>
        /// Base code 1 plus 1000 for Z and 2000 for M, so a point with both gives 3001.
        /// </summary>
        public override uint GetIsoGeometryTypeVal()
        {
            uint lVal = 1;

            if (Is3D())
                lVal += 1000;

            if (IsMeasured())
                lVal += 2000;

            return lVal;
        }

        public override bool Save(BinaryWriter aWriter, byte aByteOrder)
        {
            try
            {
                bool lLittleEndian = (aByteOrder == 1);
                // Values are reversed only when this machine is little-endian and byte order 1 was
                // not requested.
                bool lSwapBytes = (BitConverter.IsLittleEndian == true && lLittleEndian == false);
                
                if (WriteHeader(aWriter, aByteOrder) == false)
                    return false;

                // The branches write X, Y, then Z and M in that order, dropping each value whose
                // flag is off; this is the layout Load reads back.
                if (Is3D() && IsMeasured())
                {
                    double lX = mX;
                    double lY = mY;
                    double lZ = mZ;
                    double lM = mM;

                    if (lSwapBytes == true)
                    {
                        lX = BitUtils.SwapBytes(lX);
                        lY = BitUtils.SwapBytes(lY);
                        lZ = BitUtils.SwapBytes(lZ);
                        lM = BitUtils.SwapBytes(lM);
                    }

                    aWriter.Write(lX);
                    aWriter.Write(lY);
                    aWriter.Write(lZ);
                    aWriter.Write(lM);
                }
                else if (IsMeasured())
                {
                    double lX = mX;
                    double lY = mY;
                    double lM = mM;

                    if (lSwapBytes == true)
                    {
                        lX = BitUtils.SwapBytes(lX);
                        lY = BitUtils.SwapBytes(lY);
                        lM = BitUtils.SwapBytes(lM);
                    }

                    aWriter.Write(lX);
                    aWriter.Write(lY);
                    aWriter.Write(lM);
                }
                else if (Is3D())
                {
                    double lX = mX;
                    double lY = mY;
                    double lZ = mZ;

                    if (lSwapBytes == true)
                    {
                        lX = BitUtils.SwapBytes(lX);
                        lY = BitUtils.SwapBytes(lY);
                        lZ = BitUtils.SwapBytes(lZ);
                    }

                    aWriter.Write(lX);
                    aWriter.Write(lY);
                    aWriter.Write(lZ);
                }
                else
                {
                    double lX = mX;
                    double lY = mY;

                    if (lSwapBytes == true)
                    {
                        lX = BitUtils.SwapBytes(lX);
                        lY = BitUtils.SwapBytes(lY);
                    }

                    aWriter.Write(lX);
                    aWriter.Write(lY);
                }

                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Returns a freshly built Envelope without using the point's coordinates.
        /// </summary>
        public override WkbGeometry.Envelope GetEnvelope()
        {
            return new WkbGeometry.Envelope();
        }

        protected override bool Load(BinaryReader aReader)
        {
            try
            {
                bool lSwapBytes = false;

                // After the header, X and Y are always read; Z and then M follow only when the
                // flags as they stand after ReadHeader say so.
                if (ReadHeader(aReader, ref lSwapBytes) == false)
                    return false;

                mX = aReader.ReadDouble();
                mY = aReader.ReadDouble();

                if (lSwapBytes == true)
                {
                    mX = BitUtils.SwapBytes(mX);
                    mY = BitUtils.SwapBytes(mY);
                }

                if (Is3D())
                {
                    mZ = aReader.ReadDouble();

                    if (lSwapBytes == true)
                        mZ = BitUtils.SwapBytes(mZ);
                }

                if (IsMeasured())
                {
                    mM = aReader.ReadDouble();

                    if (lSwapBytes == true)
                        mM = BitUtils.SwapBytes(mM);
                }

                // Sets the lowest bit of the inherited mFlags only when both X and Y are real
                // numbers, so a point stored with a NaN X or Y loads without that bit.
                if (double.IsNaN(mX) == false && double.IsNaN(mY) == false)
                    mFlags |= 1u;

                return true;
            }
            catch
            {
            }

            // Any exception during the read, such as a stream that ends early, gives false, with
            // whatever fields were already assigned left in place.
            return false;
        }

        private double mX;
        private double mY;
        private double mZ;
        private double mM;
    }
}

/*
 * Holds a line string as a list of XY points with optional Z and M value lists, and moves it to
 * and from well-known binary. Save writes the inherited header, a 32-bit vertex count, then each
 * vertex's doubles in X, Y, Z, M order, leaving out Z or M when its flag is off. Load reads the
 * same layout back after ReadHeader. The 3D and measured flags, which SetVerticesZ and
 * SetVerticesM turn on, pick one of four vertex layouts and the geometry type reported. The Z and
 * M lists are indexed in step with the XY list, so each needs at least as many entries whenever
 * its flag is on.
 */
using System;
using System.IO;

namespace WelvaZo.Core
{
    public class WkbLineString : WkbGeometry
    {
        /// <summary>
        /// Starts with no vertex lists at all; the XY list must be set or loaded before Save or
        /// GetEnvelope, both of which read its Count.
        /// </summary>
        public WkbLineString()
        {
            mVerticesXY = null;
            mVerticesZ = null;
            mVerticesM = null;
        }

        public PolyPoint GetVerticesXY()
        {
            return mVerticesXY;
        }

        /// <summary>
        /// Replaces the XY list only; the flags stay as they are and the Z and M lists are not
        /// adjusted to the new vertex count.
        /// </summary>
        public void SetVerticesXY(PolyPoint aVerticesXY)
        {
            mVerticesXY = aVerticesXY;
        }

        public CoordinateList GetVerticesZ()
        {
            return mVerticesZ;
        }

        /// <summary>
        /// Turns on the 3D flag whatever list is passed, so from then on Save, GetEnvelope and the
        /// geometry type all expect mVerticesZ to hold one value per XY vertex.
        /// </summary>
        public void SetVerticesZ(CoordinateList aVerticesZ)
        {
            mVerticesZ = aVerticesZ;

            Set3D();
        }

        public CoordinateList GetVerticesM()
        {
            return mVerticesM;
        }

        /// <summary>
        /// Turns on the measured flag the same way; Save then reads mVerticesM[i] for every XY
        /// index i, while GetEnvelope never looks at M.
        /// </summary>
        public void SetVerticesM(CoordinateList aVerticesM)
        {
            mVerticesM = aVerticesM;

            SetMeasured();
        }

        /// <summary>
        /// The combined case is tested first so that a line with both Z and M maps to LineStringZM
        /// instead of stopping at a single-flag branch; Z alone reports the 2.5D type.
        /// </summary>
        public override WkbGeometry.GeometryType GetGeometryType()
        {
            if (Is3D() && IsMeasured())
                return WkbGeometry.GeometryType.LineStringZM;

            if (IsMeasured())
                return WkbGeometry.GeometryType.LineStringM;

            if (Is3D())
                return WkbGeometry.GeometryType.LineString25D;

            return WkbGeometry.GeometryType.LineString;
        }

        /// <summary>
        /// Builds the ISO numeric type by adding 1000 for Z and 2000 for M to the base code 2:
        /// plain gives 2, Z gives 1002, M gives 2002, and Z with M gives 3002.
        /// </summary>
        public override uint GetIsoGeometryTypeVal()
        {
            uint lVal = 2;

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
                // Byte order 1 means little-endian output; values are reversed only when this
                // machine is little-endian and a different order was asked for.
                bool lLittleEndian = (aByteOrder == 1);
                bool lSwapBytes = (BitConverter.IsLittleEndian == true && lLittleEndian == false);
                
                // The header goes out first; if it fails, nothing else is written and false is
                // returned.
                if (WriteHeader(aWriter, aByteOrder) == false)
                    return false;

                // The count comes from the XY list alone; lCount keeps the host value for the
                // loops while lTempCount holds the possibly swapped copy that is written.
                int lCount = mVerticesXY.Count;
                int lTempCount = lCount;

                if (lSwapBytes == true)
                    lTempCount = BitUtils.SwapBytes(lTempCount);

                aWriter.Write(lTempCount);

                // Branch order mirrors GetGeometryType, and the four branches write 4, 3, 3 or 2
                // doubles per vertex, matching the sizes Load expects.
                if (Is3D() && IsMeasured())
                {
                    for (int i = 0; i < lCount; ++i)
                    {
                        double lX = mVerticesXY[i].X;
                        double lY = mVerticesXY[i].Y;
                        // Indexing Z and M by the XY index throws if either list is null or
                        // shorter; the catch below turns that into false, though the header, count
                        // and earlier vertices are already written.
                        double lZ = mVerticesZ[i];
                        double lM = mVerticesM[i];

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
                }
                else if (IsMeasured())
                {
                    for (int i = 0; i < lCount; ++i)
                    {
                        double lX = mVerticesXY[i].X;
                        double lY = mVerticesXY[i].Y;
                        double lM = mVerticesM[i];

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
                }
                else if (Is3D())
                {
                    for (int i = 0; i < lCount; ++i)
                    {
                        double lX = mVerticesXY[i].X;
                        double lY = mVerticesXY[i].Y;
                        double lZ = mVerticesZ[i];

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
                }
                else
                {
                    for (int i = 0; i < lCount; ++i)
                    {
                        double lX = mVerticesXY[i].X;
                        double lY = mVerticesXY[i].Y;

                        if (lSwapBytes == true)
                        {
                            lX = BitUtils.SwapBytes(lX);
                            lY = BitUtils.SwapBytes(lY);
                        }

                        aWriter.Write(lX);
                        aWriter.Write(lY);
                    }
                }

                return true;
            }
            catch
            {
            }

            // Reached only after an exception above, for example a write to a closed stream or an
            // index past the end of a Z or M list.
            return false;
        }

        /// <summary>
        /// Seeds min and max from vertex 0 and widens them with each later vertex; for points
        /// (1,5), (4,2), (3,9) this gives X 1 to 4 and Y 2 to 9. An empty XY list leaves the fields
        /// as the Envelope constructor sets them.
        /// </summary>
        public override WkbGeometry.Envelope GetEnvelope()
        {
            WkbGeometry.Envelope lEnv = new WkbGeometry.Envelope();

            for (int i = 0; i < mVerticesXY.Count; ++i)
            {
                if (i == 0)
                {
                    lEnv.mMinX = mVerticesXY[i].X;
                    lEnv.mMaxX = mVerticesXY[i].X;
                    lEnv.mMinY = mVerticesXY[i].Y;
                    lEnv.mMaxY = mVerticesXY[i].Y;
                }
                else
                {
                    lEnv.mMinX = Math.Min(lEnv.mMinX, mVerticesXY[i].X);
                    lEnv.mMaxX = Math.Max(lEnv.mMaxX, mVerticesXY[i].X);
                    lEnv.mMinY = Math.Min(lEnv.mMinY, mVerticesXY[i].Y);
                    lEnv.mMaxY = Math.Max(lEnv.mMaxY, mVerticesXY[i].Y);
                }
            }

            // Z bounds are scanned over mVerticesZ's own length and only when the 3D flag is on; M
            // values never enter the envelope.
            if (Is3D())
            {
                for (int i = 0; i < mVerticesZ.Count; ++i)
                {
                    if (i == 0)
                    {
                        lEnv.mMinZ = mVerticesZ[i];
                        lEnv.mMaxZ = mVerticesZ[i];
                    }
                    else
                    {
                        lEnv.mMinZ = Math.Min(lEnv.mMinZ, mVerticesZ[i]);
                        lEnv.mMaxZ = Math.Max(lEnv.mMaxZ, mVerticesZ[i]);
                    }
                }
            }

            return lEnv;
        }

        /// <summary>
        /// The header is read first and reports through lSwapBytes whether stored values are in the
        /// opposite byte order to this machine; the flags as they stand after that call choose the
        /// vertex layout.
        /// </summary>
        protected override bool Load(BinaryReader aReader)
        {
            try
            {
                bool lSwapBytes = false;

                if (ReadHeader(aReader, ref lSwapBytes) == false)
                    return false;

                int lCount = aReader.ReadInt32();

                if (lSwapBytes == true)
                    lCount = BitUtils.SwapBytes(lCount);

                // Each vertex takes 16 bytes for X and Y plus 8 for Z and 8 for M when present, so
                // 16, 24 or 32 bytes.
                int lBytesPerVertex = 16 + (Is3D() ? 8 : 0) + (IsMeasured() ? 8 : 0);

                // The count is checked before any list is sized with it, so a negative count, or
                // on a seekable stream one larger than the remaining data, fails here instead of
                // driving a huge allocation.
                if (IsVertexCountInRange(aReader, lCount, lBytesPerVertex) == false)
                    return false;

                // A fresh XY list replaces the old one; in branches that don't create a Z or M
                // list, that field keeps whatever it held before the call.
                mVerticesXY = new PolyPoint(lCount);

                if (Is3D() && IsMeasured())
                {
                    mVerticesZ = new CoordinateList(lCount);
                    mVerticesM = new CoordinateList(lCount);

                    for (int i = 0; i < lCount; ++i)
                    {
                        double lX = aReader.ReadDouble();
                        double lY = aReader.ReadDouble();
                        double lZ = aReader.ReadDouble();
                        double lM = aReader.ReadDouble();

                        if (lSwapBytes == true)
                        {
                            lX = BitUtils.SwapBytes(lX);
                            lY = BitUtils.SwapBytes(lY);
                            lZ = BitUtils.SwapBytes(lZ);
                            lM = BitUtils.SwapBytes(lM);
                        }

                        mVerticesXY.Add(new Point2Dd(lX, lY));
                        mVerticesZ.Add(lZ);
                        mVerticesM.Add(lM);
                    }
                }
                else if(IsMeasured())
                {
                    mVerticesM = new CoordinateList(lCount);

                    for (int i = 0; i < lCount; ++i)
                    {
                        double lX = aReader.ReadDouble();
                        double lY = aReader.ReadDouble();
                        double lM = aReader.ReadDouble();
                        
                        if (lSwapBytes == true)
                        {
                            lX = BitUtils.SwapBytes(lX);
                            lY = BitUtils.SwapBytes(lY);
                            lM = BitUtils.SwapBytes(lM);
                        }

                        mVerticesXY.Add(new Point2Dd(lX, lY));
                        mVerticesM.Add(lM);
                    }
                }
                else if (Is3D())
                {
                    mVerticesZ = new CoordinateList(lCount);

                    for (int i = 0; i < lCount; ++i)
                    {
                        double lX = aReader.ReadDouble();
                        double lY = aReader.ReadDouble();
                        double lZ = aReader.ReadDouble();

                        if (lSwapBytes == true)
                        {
                            lX = BitUtils.SwapBytes(lX);
                            lY = BitUtils.SwapBytes(lY);
                            lZ = BitUtils.SwapBytes(lZ);
                        }

                        mVerticesXY.Add(new Point2Dd(lX, lY));
                        mVerticesZ.Add(lZ);
                    }
                }
                else
                {
                    for (int i = 0; i < lCount; ++i)
                    {
                        double lX = aReader.ReadDouble();
                        double lY = aReader.ReadDouble();

                        if (lSwapBytes == true)
                        {
                            lX = BitUtils.SwapBytes(lX);
                            lY = BitUtils.SwapBytes(lY);
                        }

                        mVerticesXY.Add(new Point2Dd(lX, lY));
                    }
                }

                return true;
            }
            catch
            {
            }

            // Any exception while reading, such as running out of stream, ends here with false;
            // vertices already added stay in the new XY list.
            return false;
        }

        /// <summary>
        /// Rejects negative counts outright; on a seekable stream the count must fit in the bytes
        /// left using whole-vertex division, so 100 bytes left at 24 bytes per vertex allows at
        /// most 4. On a stream that can't seek, any non-negative count passes and a short read
        /// fails later in Load.
        /// </summary>
        private static bool IsVertexCountInRange(BinaryReader aReader, int aCount, int aBytesPerVertex)
        {
            if (aCount < 0)
                return false;

            Stream lStream = aReader.BaseStream;

            if (lStream.CanSeek)
                return aCount <= (lStream.Length - lStream.Position) / aBytesPerVertex;

            return true;
        }

        /// <summary>
        /// XY points, with the Z and M lists parallel to them by index whenever the matching flag
        /// is on.
        /// </summary>
        private PolyPoint mVerticesXY;
        private CoordinateList mVerticesZ;
        private CoordinateList mVerticesM;
    }
}

/*
 * Holds a polygon as an ordered list of rings, the first treated as the outer boundary and the
 * rest as inner rings, and moves it to and from well-known binary. Save writes the inherited
 * header and a 32-bit ring count, then hands each ring to Ring.Save. Load reads the header and
 * count and builds one Ring per entry through Ring.Load. The polygon's own 3D and measured flags
 * go into every ring call, so all rings share one vertex layout, and the byte-swap choice made
 * once at the top is passed down the same way.
 */
using System;
using System.IO;

namespace WelvaZo.Core
{
    public class WkbPolygon : WkbGeometry
    {
        /// <summary>
        /// Starts with an empty ring list, so the accessors below hit their assert branch until at
        /// least one ring is added or loaded.
        /// </summary>
        public WkbPolygon()
        {
            mRings = new RingList();
        }

        /// <summary>
        /// Ring 0 is the outer ring; on an empty polygon the assert is triggered and null is
        /// returned.
        /// </summary>
        public Ring GetOuterRing()
        {
            if (mRings.IsEmpty())
            {
                exc.Assert(false);
                return null;
            }

            return mRings[0];
        }

        /// <summary>
        /// Rings are appended in call order, so the first ring added becomes the outer ring and
        /// each later one an inner ring.
        /// </summary>
        public void AddRing(Ring aRing)
        {
            mRings.Add(aRing);
        }

        /// <summary>
        /// Every ring after the first counts as inner, so three rings give 2; an empty list asserts
        /// and gives 0 rather than -1.
        /// </summary>
        public int GetNumInnerRings()
        {
            if (mRings.IsEmpty())
            {
                exc.Assert(false);
                return 0;
            }

            return mRings.Count - 1;
        }

        /// <summary>
        /// Inner indices start at 0 and are shifted past the outer ring, so aIdx 0 returns
        /// mRings[1]; aIdx must lie between 0 and GetNumInnerRings() - 1.
        /// </summary>
        public Ring GetInnerRing(int aIdx)
        {
            if (mRings.Count < 2)
            {
                exc.Assert(false);
                return null;
            }

            return mRings[aIdx + 1];
        }

        public override WkbGeometry.GeometryType GetGeometryType()
        {
            if (Is3D() && IsMeasured())
                return WkbGeometry.GeometryType.PolygonZM;

            if (IsMeasured())
                return WkbGeometry.GeometryType.PolygonM;

            if (Is3D())
                return WkbGeometry.GeometryType.Polygon25D;

            return WkbGeometry.GeometryType.Polygon;
        }

        /// <summary>
        /// Base code 3 plus 1000 for Z and 2000 for M, so a measured polygon without Z gives 2003.
        /// </summary>
        public override uint GetIsoGeometryTypeVal()
        {
            uint lVal = 3;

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
                // Swapping is decided here once and passed to every ring; only a little-endian
                // machine asked for an order other than 1 reverses values.
                bool lSwapBytes = (BitConverter.IsLittleEndian == true && lLittleEndian == false);
                
                if (WriteHeader(aWriter, aByteOrder) == false)
                    return false;

                // The ring count written is the full list length including the outer ring; an
                // empty polygon writes 0 and no ring data.
                int lTempCount = mRings.Count;

                if (lSwapBytes == true)
                    lTempCount = BitUtils.SwapBytes(lTempCount);

                aWriter.Write(lTempCount);

                foreach (Ring lRing in mRings)
                {
                    // Rings go out in list order, which keeps the outer ring first on reload; the
                    // first ring that fails stops the save with false, and earlier rings are
                    // already written.
                    if (lRing.Save(aWriter, lSwapBytes, Is3D(), IsMeasured()) == false)
                        return false;
                }

                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// One envelope spans all rings: lFirstXY and lFirstZ are cleared by the first vertex seen
        /// anywhere, so empty rings are skipped without resetting the bounds. An outer ring from
        /// (0,0) to (10,10) with an inner ring inside it gives X 0 to 10 and Y 0 to 10.
        /// </summary>
        public override WkbGeometry.Envelope GetEnvelope()
        {
            WkbGeometry.Envelope lEnv = new WkbGeometry.Envelope();
            bool lFirstXY = true;
            bool lFirstZ = true;

            foreach (Ring lRing in mRings)
            {
                PolyPoint lVerticesXY = lRing.GetVerticesXY();

                for (int i = 0; i < lVerticesXY.Count; ++i)
                {
                    if (lFirstXY)
                    {
                        lFirstXY = false;
                        lEnv.mMinX = lVerticesXY[i].X;
                        lEnv.mMaxX = lVerticesXY[i].X;
                        lEnv.mMinY = lVerticesXY[i].Y;
                        lEnv.mMaxY = lVerticesXY[i].Y;
                    }
                    else
                    {
                        lEnv.mMinX = Math.Min(lEnv.mMinX, lVerticesXY[i].X);
                        lEnv.mMaxX = Math.Max(lEnv.mMaxX, lVerticesXY[i].X);
                        lEnv.mMinY = Math.Min(lEnv.mMinY, lVerticesXY[i].Y);
                        lEnv.mMaxY = Math.Max(lEnv.mMaxY, lVerticesXY[i].Y);
                    }
                }

                // Z bounds come from each ring's Z list only when the polygon is 3D, so every ring
                // needs a non-null Z list then; M is ignored.
                if (Is3D())
                {
                    CoordinateList lVerticesZ = lRing.GetVerticesZ();

                    for (int i = 0; i < lVerticesZ.Count; ++i)
                    {
                        if (lFirstZ)
                        {
                            lFirstZ = false;
                            lEnv.mMinZ = lVerticesZ[i];
                            lEnv.mMaxZ = lVerticesZ[i];
                        }
                        else
                        {
                            lEnv.mMinZ = Math.Min(lEnv.mMinZ, lVerticesZ[i]);
                            lEnv.mMaxZ = Math.Max(lEnv.mMaxZ, lVerticesZ[i]);
                        }
                    }
                }
            }

            return lEnv;
        }

        /// <summary>
        /// Reads the header to learn whether values need byte swapping, then the ring count, then
        /// each ring in turn, using the polygon's flags for the layout.
        /// </summary>
        protected override bool Load(BinaryReader aReader)
        {
            try
            {
                bool lSwapBytes = false;

                if (ReadHeader(aReader, ref lSwapBytes) == false)
                    return false;

                {    
                    // A negative ring count makes the loop below run zero times, so the polygon
                    // loads with no new rings; each ring's vertex count is checked inside
                    // Ring.Load.
                    int lCount = aReader.ReadInt32();
                    
                    if (lSwapBytes == true)
                        lCount = BitUtils.SwapBytes(lCount);
                    
                    for (int j = 0; j < lCount; ++j)
                    {
                        Ring lRing = new Ring();
                        
                        if (lRing.Load(aReader, lSwapBytes, Is3D(), IsMeasured()) == false)    
                            return false;
                        
                        // Loaded rings are appended without clearing mRings, so loading into a
                        // polygon that already has rings keeps the old ones in front.
                        mRings.Add(lRing);
                    }
                }
                
                return true;
            }
            catch
            {
            }

            // Any exception, such as the stream ending inside a ring, gives false; rings completed
            // before that stay in mRings.
            return false;
        }

        /// <summary>
        /// One ring's XY points plus optional Z and M lists indexed in step with them; it holds no
        /// flags, so the caller supplies the 3D and measured choice to Load and Save.
        /// </summary>
        public class Ring
        {
            public Ring()
            {
                mVerticesXY = null;
                mVerticesZ = null;
                mVerticesM = null;
            }

            public PolyPoint GetVerticesXY()
            {
                return mVerticesXY;
            }

            public void SetVerticesXY(PolyPoint aVerticesXY)
            {
                mVerticesXY = aVerticesXY;
            }

            public CoordinateList GetVerticesZ()
            {
                return mVerticesZ;
            }

            /// <summary>
            /// Only replaces the list; no flag is set, so Z is written only if the owning polygon
            /// is 3D.
            /// </summary>
            public void SetVerticesZ(CoordinateList aVerticesZ)
            {
                mVerticesZ = aVerticesZ;
            }

            public CoordinateList GetVerticesM()
            {
                return mVerticesM;
            }

            public void SetVerticesM(CoordinateList aVerticesM)
            {
                mVerticesM = aVerticesM;
            }

            /// <summary>
            /// Reads a 32-bit vertex count, swapped if needed, then 2, 3 or 4 doubles per vertex in
            /// X, Y, Z, M order according to aIs3D and aIsMeasured.
            /// </summary>
            public bool Load(BinaryReader aReader, bool aSwapBytes, bool aIs3D, bool aIsMeasured)
            {
                try
                {
                    int lCount = aReader.ReadInt32();

                    if (aSwapBytes == true)
                        lCount = BitUtils.SwapBytes(lCount);

                    // 16 bytes for XY plus 8 each for Z and M, so 32 bytes per vertex when both
                    // are present.
                    int lBytesPerVertex = 16 + (aIs3D ? 8 : 0) + (aIsMeasured ? 8 : 0);

                    // Checked before the lists are sized, so a negative count is rejected, and so
                    // is a count too large for the remaining stream when the stream can seek.
                    if (IsVertexCountInRange(aReader, lCount, lBytesPerVertex) == false)
                        return false;

                    // The XY list is always rebuilt; Z or M lists are rebuilt only in the branches
                    // that use them.
                    mVerticesXY = new PolyPoint(lCount);

                    if (aIs3D && aIsMeasured)
                    {
                        mVerticesZ = new CoordinateList(lCount);
                        mVerticesM = new CoordinateList(lCount);

                        for (int i = 0; i < lCount; ++i)
                        {
                            double lX = aReader.ReadDouble();
                            double lY = aReader.ReadDouble();
                            double lZ = aReader.ReadDouble();
                            double lM = aReader.ReadDouble();

                            if (aSwapBytes == true)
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
                    else if (aIsMeasured)
                    {
                        mVerticesM = new CoordinateList(lCount);

                        for (int i = 0; i < lCount; ++i)
                        {
                            double lX = aReader.ReadDouble();
                            double lY = aReader.ReadDouble();
                            double lM = aReader.ReadDouble();

                            if (aSwapBytes == true)
                            {
                                lX = BitUtils.SwapBytes(lX);
                                lY = BitUtils.SwapBytes(lY);
                                lM = BitUtils.SwapBytes(lM);
                            }

                            mVerticesXY.Add(new Point2Dd(lX, lY));
                            mVerticesM.Add(lM);
                        }
                    }
                    else if (aIs3D)
                    {
                        mVerticesZ = new CoordinateList(lCount);

                        for (int i = 0; i < lCount; ++i)
                        {
                            double lX = aReader.ReadDouble();
                            double lY = aReader.ReadDouble();
                            double lZ = aReader.ReadDouble();

                            if (aSwapBytes == true)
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

                            if (aSwapBytes == true)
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

                return false;
            }

            /// <summary>
            /// Writes the vertex count taken from the XY list, then each vertex in the order Load
            /// reads. The Z and M lists must have an entry for every XY index whose layout includes
            /// them, or the index failure is caught and false is returned after partial output.
            /// </summary>
            public bool Save(BinaryWriter aWriter, bool aSwapBytes, bool aIs3D, bool aIsMeasured)
            {
                try
                {
                    int lCount = mVerticesXY.Count;
                    int lTempCount = lCount;

                    if (aSwapBytes == true)
                        lTempCount = BitUtils.SwapBytes(lTempCount);
                    
                    aWriter.Write(lTempCount);

                    if (aIs3D && aIsMeasured)
                    {
                        for (int i = 0; i < lCount; ++i)
                        {
                            double lX = mVerticesXY[i].X;
                            double lY = mVerticesXY[i].Y;
                            double lZ = mVerticesZ[i];
                            double lM = mVerticesM[i];

                            if (aSwapBytes == true)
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
                    else if (aIsMeasured)
                    {
                        for (int i = 0; i < lCount; ++i)
                        {
                            double lX = mVerticesXY[i].X;
                            double lY = mVerticesXY[i].Y;
                            double lM = mVerticesM[i];

                            if (aSwapBytes == true)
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
                    else if (aIs3D)
                    {
                        for (int i = 0; i < lCount; ++i)
                        {
                            double lX = mVerticesXY[i].X;
                            double lY = mVerticesXY[i].Y;
                            double lZ = mVerticesZ[i];

                            if (aSwapBytes == true)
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

                            if (aSwapBytes == true)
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

                return false;
            }

            /// <summary>
            /// Negative counts fail, and on a seekable stream at most (remaining bytes / bytes per
            /// vertex) vertices are allowed using integer division; for example, 50 bytes at 16 per
            /// vertex allows 3.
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

            private PolyPoint mVerticesXY;
            private CoordinateList mVerticesZ;
            private CoordinateList mVerticesM;
        }

        /// <summary>
        /// A named list type for the rings whose constructors pass straight to ListEx.
        /// </summary>
        private class RingList : ListEx<Ring>
        {
            public RingList()
                : base()
            {
            }

            public RingList(int aCapacity)
                : base(aCapacity)
            {
            }
        }

        /// <summary>
        /// Index 0 is the outer ring and every later index an inner ring; the constructor assigns
        /// it, and nothing in this class sets it to null.
        /// </summary>
        private RingList mRings;
    }
}

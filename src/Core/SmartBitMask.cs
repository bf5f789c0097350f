/*
 * Stores a rows-by-columns grid of flags in one BitArray, one bit per cell, laid out row after
 * row. Allocate must run before any bit is read or set. Calling it again replaces the grid with a
 * new one that is all false, and Free drops the grid and zeroes its size.
 */
using System.Collections;

namespace WelvaZo.Core
{
    /// <summary>
    /// Bit mask class that handles 2D grids of bits optimized for storage.
    /// </summary>
    public class SmartBitMask
    {
        private BitArray mBitBuffer;
        private int mNumRows;
        private int mNumCols;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SmartBitMask()
        {
            mBitBuffer = null;
            mNumRows = 0;
            mNumCols = 0;
        }

        /// <summary>
        /// Check if the grid is allocated.
        /// </summary>
        /// <returns>true if allocated.</returns>
        public bool IsAllocated()
        {
            if (mBitBuffer != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Allocate the grid.
        /// </summary>
        /// <param name="aNumRows">Num rows.</param>
        /// <param name="aNumCols">Num columns.</param>
        public void Allocate(int aNumRows, int aNumCols)
        {
            mNumRows = aNumRows;
            mNumCols = aNumCols;
            int lNumBits = aNumRows * aNumCols;
            // A new BitArray starts with every bit false.
            mBitBuffer = new BitArray(lNumBits);
        }

        /// <summary>
        /// Free the grid.
        /// </summary>
        public void Free()
        {
            mBitBuffer = null;
            mNumRows = 0;
            mNumCols = 0;
        }

        /// <summary>
        /// Check if a location in the grid is set.
        /// </summary>
        /// <param name="aRow">Row index.</param>
        /// <param name="aCol">Column index.</param>
        /// <returns>true on success.</returns>
        public bool IsMaskBitSet(int aRow, int aCol)
        {
            // Row-major index: with 5 columns, row 2 column 3 is bit 2 * 5 + 3 = 13.
            int lBitIdx = aRow * mNumCols + aCol;
            return mBitBuffer[lBitIdx];
        }

        /// <summary>
        /// Enable or disable a location in the grid.
        /// </summary>
        /// <param name="aRow">Row index.</param>
        /// <param name="aCol">Column index.</param>
        /// <param name="aEnable">Enable or disable it.</param>
        public void SetMaskBit(int aRow, int aCol, bool aEnable)
        {
            // Uses the same row-major index as IsMaskBitSet.
            int lBitIdx = aRow * mNumCols + aCol;
            mBitBuffer[lBitIdx] = aEnable;
        }
    }
}

/*
 * Keeps a rows-by-columns grid of values in one flat array, row after row, and exposes each row as
 * a view onto that array. Allocate checks the cell count and an estimated byte size against
 * Int32.MaxValue before creating the array. Init fills every cell, and GetVal and SetVal go
 * through GetRow, so they read and write the shared storage directly. Allocate must run before any
 * access other than IsAllocated, GetNumRows and GetNumCols.
 */
using System;
using System.Collections.Generic;

namespace WelvaZo.Core
{
    /// <summary>
    /// Data class that manages a 2D grid of data.
    /// </summary>
    public class SmartGrid<T>
    {
        private int mNumRows;
        private int mNumCols;
        T[] mData;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SmartGrid()
        {
            mNumRows = 0;
            mNumCols = 0;
            mData = null;
        }

        /// <summary>
        /// Check if the grid is allocated.
        /// </summary>
        /// <returns>true if allocated.</returns>
        public bool IsAllocated()
        {
            return (mData != null);
        }

        /// <summary>
        /// Allocate the grid. Does not initialize the values.
        /// </summary>
        /// <param name="aNumRows">Num rows.</param>
        /// <param name="aNumCols">Num columns</param>
        public void Allocate(int aNumRows, int aNumCols)
        {
            // Multiplying in long keeps the product from wrapping before the check; 50000 by 50000
            // is 2.5 billion and is rejected.
            long lTotalElements = (long)aNumRows * aNumCols;
            if (lTotalElements > Int32.MaxValue)
            {
                throw new Exception("SmartGrid size limit exceeded.");
            }

            // The byte-size check uses GetElementSize, so element types it does not list count as
            // 0 bytes and always pass.
            if (lTotalElements * GetElementSize() > Int32.MaxValue)
            {
                throw new Exception("SmartGrid memory limit exceeded.");
            }

            mNumRows = aNumRows;
            mNumCols = aNumCols;

            // New elements hold default(T) until Init is called.
            mData = new T[mNumRows * mNumCols];
        }

        /// <summary>
        /// Free the grid.
        /// </summary>
        public void Free()
        {
            mNumRows = 0;
            mNumCols = 0;
            mData = null;
        }

        /// <summary>
        /// Initialize all entries in the grid to a value.
        /// </summary>
        /// <param name="aInitVal">The value to initialize to.</param>
        public void Init(T aInitVal)
        {
            int lNumElements = mData.Length;
            for (int i = 0; i < lNumElements; ++i)
            {
                mData[i] = aInitVal;
            }
        }

        /// <summary>
        /// Get the size of one grid element.
        /// </summary>
        /// <returns>Size of element in bytes.</returns>
        public int GetElementSize()
        {
            // Byte sizes of the listed primitive types; any other type gives 0.
            if (typeof(T) == typeof(byte))
                return 1;
            else if (typeof(T) == typeof(short))
                return 2;
            else if (typeof(T) == typeof(ushort))
                return 2;
            else if (typeof(T) == typeof(int))
                return 4;
            else if (typeof(T) == typeof(uint))
                return 4;
            else if (typeof(T) == typeof(long))
                return 8;
            else if (typeof(T) == typeof(ulong))
                return 8;
            else if (typeof(T) == typeof(float))
                return 4;
            else if (typeof(T) == typeof(double))
                return 8;
            return 0;
        }

        /// <summary>
        /// Get the number of rows in the grid.
        /// </summary>
        /// <returns>Num rows.</returns>
        public int GetNumRows()
        {
            return mNumRows;
        }

        /// <summary>
        /// Get the number of columns in the grid.
        /// </summary>
        /// <returns>Num columns.</returns>
        public int GetNumCols()
        {
            return mNumCols;
        }

        /// <summary>
        /// Get a complete row from the grid.
        /// </summary>
        /// <param name="aRow">Row index.</param>
        /// <returns>IList of the values.</returns>
        public IList<T> GetRow(int aRow)
        {
            int lRowStart = aRow * mNumCols;
            // ArraySegment is a view, not a copy, so writes through it change mData. Column
            // indexes outside 0 to mNumCols - 1 throw.
            return new ArraySegment<T>(mData, lRowStart, mNumCols);
        }

        /// <summary>
        /// Gets the value at a certain grid location.
        /// </summary>
        /// <param name="aRow">Row location.</param>
        /// <param name="aCol">Column location.</param>
        /// <returns>The value there.</returns>
        public T GetVal(int aRow, int aCol)
        {
            return GetRow(aRow)[aCol];
        }

        /// <summary>
        /// Sets the value at a certain grid location.
        /// </summary>
        /// <param name="aRow">Row location.</param>
        /// <param name="aCol">Column location.</param>
        /// <param name="aVal">The value to set there.</param>
        public void SetVal(int aRow, int aCol, T aVal)
        {
            GetRow(aRow)[aCol] = aVal;
        }
    }
}

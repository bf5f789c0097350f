/*
 * Provides bit-field helpers for 32-bit masks, plus routines that write numbers into byte buffers
 * and reverse the byte order of numbers. The mask builders SetBits and ClrBits underlie GetBits
 * and PutBits, and CompressionUtils uses GetBits to pull bit chunks out of single bytes. Each
 * CopyToBuffer writes from aOffset and returns the number of bytes written, so callers can advance
 * their own offset.
 */
using System;
using System.Text;

namespace WelvaZo.Core
{
    public static class BitUtils
    {
        /// <summary>
        /// Get the value of a bit-range in a 32bit uint
        /// </summary>
        public static uint GetBits(uint p, int b, int len)
        {
            // Shifts the field down to bit 0 and keeps len bits. For example, p = 0xABCD with b =
            // 4 and len = 8 gives 0xBC.
            return (p >> b) & SetBits(0, len);
        }

        /// <summary>
        /// Set a bit-range in a 32bit 'p' uint with the value in 'v'
        /// </summary>
        public static uint PutBits(uint v, uint p, int b, int len)
        {
            // Clears the field in p, then ORs in v shifted into place, masking off any bits of v
            // beyond len. For example, v = 3, p = 0xF0, b = 2, len = 2 gives 0xFC.
            return (p & ClrBits(b, len)) | ((v << b) & SetBits(b, len));
        }

        /// <summary>
        /// Returns a uint with bit 'b' set
        /// </summary>
        public static uint SetBit(int b)
        {
            return (uint)1 << b;
        }

        /// <summary>
        /// Returns a uint with bit-range 'b'->'b+len-1' set
        /// </summary>
        public static uint SetBits(int b, int len)
        {
            // Builds len one-bits and shifts them up by b. For example, b = 4 and len = 3 gives
            // 0x70.
            return (uint)(((1 << len) - 1) << b);
        }

        /// <summary>
        /// Returns a uint with bit 'b' cleared
        /// </summary>
        public static uint ClrBit(int b)
        {
            return ~SetBit(b);
        }

        /// <summary>
        /// Returns a uint with bit-range 'b'->'b+len-1' cleared
        /// </summary>
        public static uint ClrBits(int b, int len)
        {
            return ~SetBits(b, len);
        }

        /// <summary>
        /// Check if bit 'b' is set in uint
        /// </summary>
        public static bool IsBitSet(uint v, int b)
        {
            return ((v & ((uint)1 << b)) != 0);
        }

        public static bool IsBitSet(uint v, uint b)
        {
            return IsBitSet(v, (int)b);
        }


        /// <summary>
        /// The short is passed on as its unsigned bit pattern, so -1 writes 0xFF 0xFF.
        /// </summary>
        public static uint CopyToBuffer(byte[] aBuf, uint aOffset, short aVal)
        {
            return CopyToBuffer(aBuf, aOffset, (ushort)aVal);
        }

        public static uint CopyToBuffer(byte[] aBuf, uint aOffset, ushort aVal)
        {
            // Writes the low byte first, at aBuf[aOffset] then aBuf[aOffset + 1]. The caller's
            // offset is passed by value and stays unchanged; only the count 2 comes back.
            aBuf[aOffset] = (byte)aVal;
            ++aOffset;

            aVal >>= 8;
            aBuf[aOffset] = (byte)aVal;

            return 2;
        }

        public static uint CopyToBuffer(byte[] aBuf, uint aOffset, int aVal)
        {
            return CopyToBuffer(aBuf, aOffset, (uint)aVal);
        }

        public static uint CopyToBuffer(byte[] aBuf, uint aOffset, uint aVal)
        {
            // Writes the low byte first, so 0x11223344 is stored as 44 33 22 11 starting at
            // aOffset.
            aBuf[aOffset] = (byte)aVal;
            ++aOffset;

            aVal >>= 8;
            aBuf[aOffset] = (byte)aVal;
            ++aOffset;

            aVal >>= 8;
            aBuf[aOffset] = (byte)aVal;
            ++aOffset;

            aVal >>= 8;
            aBuf[aOffset] = (byte)aVal;

            return 4;
        }

        public static uint CopyToBuffer(byte[] aBuf, uint aOffset, float aVal)
        {
            // BitConverter gives the bytes in the machine's own order, and they are copied
            // unchanged.
            byte[] lValBytes = BitConverter.GetBytes(aVal);

            aBuf[aOffset++] = lValBytes[0];
            aBuf[aOffset++] = lValBytes[1];
            aBuf[aOffset++] = lValBytes[2];
            aBuf[aOffset]   = lValBytes[3];
            return 4;
        }

        public static uint CopyToBuffer(byte[] aBuf, uint aOffset, double aVal)
        {
            byte[] lValBytes = BitConverter.GetBytes(aVal);

            aBuf[aOffset++] = lValBytes[0];
            aBuf[aOffset++] = lValBytes[1];
            aBuf[aOffset++] = lValBytes[2];
            aBuf[aOffset++] = lValBytes[3];
            aBuf[aOffset++] = lValBytes[4];
            aBuf[aOffset++] = lValBytes[5];
            aBuf[aOffset++] = lValBytes[6];
            aBuf[aOffset]   = lValBytes[7];
            return 8;
        }

        public static ushort SwapBytes(ushort aVal)
        {
            // Swaps the two bytes, so 0x1234 becomes 0x3412.
            return (ushort)(((aVal & 0x00FF) << 8) | ((aVal & 0xFF00) >> 0x8));
        }

        public static short SwapBytes(short aVal)
        {
            ushort lNewVal = SwapBytes((ushort)aVal);
            return (short)lNewVal;
        }

        public static uint SwapBytes(uint aVal)
        {
            // Reverses all four bytes, so 0x11223344 becomes 0x44332211.
            return ((aVal & 0x000000FFU) << 24) | ((aVal & 0x0000FF00U) <<  8) | ((aVal & 0x00FF0000U) >> 8) | ((aVal & 0xFF000000U) >> 24);
        }

        public static int SwapBytes(int aVal)
        {
            uint lNewVal = SwapBytes((uint)aVal);
            return (int)lNewVal;
        }

        public static ulong SwapBytes(ulong aVal)
        {
            // Moves each of the eight bytes to its mirror position, so the lowest byte becomes the
            // highest.
            return ((aVal & 0x00000000000000FF) << 56)    | 
                   ((aVal & 0x000000000000FF00) << 40)    |
                   ((aVal & 0x0000000000FF0000) << 24)    |
                   ((aVal & 0x00000000FF000000) << 8)     | 
                   ((aVal & 0x000000FF00000000) >> 8)     |
                   ((aVal & 0x0000FF0000000000) >> 24)    |
                   ((aVal & 0x00FF000000000000) >> 40)    | 
                   ((aVal & 0xFF00000000000000UL) >> 56);
        }

        public static long SwapBytes(long aVal)
        {
            ulong lNewVal = SwapBytes((ulong)aVal);
            return (long)lNewVal;
        }

        public static float SwapBytes(float aVal)
        {
            byte[] lBytes = BitConverter.GetBytes(aVal);
            Array.Reverse(lBytes);
            return BitConverter.ToSingle(lBytes, 0);
        }

        public static double SwapBytes(double aVal)
        {
            byte[] lBytes = BitConverter.GetBytes(aVal);
            Array.Reverse(lBytes);
            return BitConverter.ToDouble(lBytes, 0);
        }
    }
}

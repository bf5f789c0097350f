/*
 * Reads typed values from a read-only file at positions measured from a base offset fixed when the
 * file is opened. OpenReadOnlyFile closes any previous file, then wraps a FileStream in a
 * BinaryReader. Every Read overload seeks to the base offset plus its own offset before reading,
 * so calls can come in any order and never depend on where the last read stopped. Each Read
 * returns the number of bytes it consumed, so callers can advance their own offset. Reads expect
 * an open file, and Close resets all state.
 */
using System;
using System.Text;
using System.IO;

namespace WelvaZo.Core
{
    public class MemoryMappedFile
    {
        /// <summary>
        /// ISO-8859-1 maps each byte 0 to 255 to the char with the same code, so in the character
        /// reads one byte always gives one char.
        /// </summary>
        public MemoryMappedFile() { mTextEncoding = System.Text.Encoding.GetEncoding("ISO-8859-1"); }
        /// <summary>
        /// The finalizer releases the reader and stream if the caller never called Close.
        /// </summary>
        ~MemoryMappedFile() { Close(); }

        public bool IsOpen()
        {
            return mIsOpen;
        }

        public bool OpenReadOnlyFile(string aFilename, long aOffset = 0)
        {
            // Closing first means a failed open leaves the object closed rather than still holding
            // the earlier file.
            Close();

            // A missing file gives false without an exception, but other errors thrown by
            // FileStream still reach the caller.
            if (File.Exists(aFilename))
            {
                mStream = new FileStream(aFilename, FileMode.Open, FileAccess.Read);
                mReader = new BinaryReader(mStream);

				mFilename = aFilename;
				// This base is added to every Read offset, so base 512 and Read offset 4 seek to
				// byte 516.
				mFileOffset = aOffset;

				mIsOpen = true;
            }
            return mIsOpen;
        }

        public void Close()
        {
            if (mReader != null)
            {
                mReader.Close();
            }
            mReader = null;

            if (mStream != null)
            {
                mStream.Close();
            }
            mStream = null;

            mFilename = null;
            mFileOffset = 0;
            mIsOpen = false;
        }

        /// <summary>
        /// Returns the size of the whole file on disk, without subtracting the base offset, or 0
        /// when nothing is open.
        /// </summary>
        public long GetLength()
        {
            long ret = 0;

            if (mIsOpen)
            {
                ret = new FileInfo(mFilename).Length;
            }

            return ret;
        }

        public uint Read(long aOffset, ref bool aVal)
        {
            mStream.Seek(mFileOffset + aOffset, SeekOrigin.Begin);
            aVal = mReader.ReadBoolean();
            return sizeof(bool);
        }

        public uint Read(long aOffset, ref byte aVal)
        {
            mStream.Seek(mFileOffset + aOffset, SeekOrigin.Begin);
            aVal = mReader.ReadByte();
            return sizeof(byte);
        }

        public uint Read(long aOffset, ref sbyte aVal)
        {
            mStream.Seek(mFileOffset + aOffset, SeekOrigin.Begin);
            aVal = mReader.ReadSByte();
            return sizeof(sbyte);
        }

        /// <summary>
        /// Near the end of the file ReadBytes can return fewer bytes than asked for, and the
        /// returned count is the real array length.
        /// </summary>
        public uint Read(long aOffset, ref byte[] aVal, uint aBytesToRead)
        {
            mStream.Seek(mFileOffset + aOffset, SeekOrigin.Begin);
            aVal = mReader.ReadBytes((int)aBytesToRead);
            exc.Assert(aBytesToRead == aVal.Length);

            // we should have read the correct number of bytes
            return (uint)aVal.Length;
        }

        public uint Read(long aOffset, ref char aVal)
        {
            mStream.Seek(mFileOffset + aOffset, SeekOrigin.Begin);
            byte lByte = mReader.ReadByte();

            // The single byte is decoded as Latin-1, so byte 0xE9 becomes the char U+00E9.
            string lString = mTextEncoding.GetString(new Byte[]{lByte});

            aVal = lString[0];
            // Returns 1, the number of bytes consumed in the file, not the two-byte size of a
            // char.
            return sizeof(byte);
        }

        public uint Read(long aOffset, ref char[] aVal, uint aBytesToRead)
        {
            mStream.Seek(mFileOffset + aOffset, SeekOrigin.Begin);
            byte [] lBytes = mReader.ReadBytes((int)aBytesToRead);
            exc.Assert(aBytesToRead == lBytes.Length);

            string lString = mTextEncoding.GetString(lBytes);

            // Under Latin-1 the char count equals the byte count, so this return is also the
            // number of bytes consumed.
            aVal = lString.ToCharArray();
            return (uint)aVal.Length;
        }

        /// <summary>
        /// BinaryReader decodes multi-byte values as little-endian, so the bytes 0x34 0x12 give
        /// 0x1234.
        /// </summary>
        public uint Read(long aOffset, ref short aVal)
        {
            mStream.Seek(mFileOffset + aOffset, SeekOrigin.Begin);
            aVal = mReader.ReadInt16();
            return sizeof(short);
        }

        public uint Read(long aOffset, ref int aVal)
        {
            mStream.Seek(mFileOffset + aOffset, SeekOrigin.Begin);
            aVal = mReader.ReadInt32();
            return sizeof(int);
        }

        public uint Read(long aOffset, ref long aVal)
        {
            mStream.Seek(mFileOffset + aOffset, SeekOrigin.Begin);
            aVal = mReader.ReadInt64();
            return sizeof(long);
        }

        public uint Read(long aOffset, ref ushort aVal)
        {
            mStream.Seek(mFileOffset + aOffset, SeekOrigin.Begin);
            aVal = mReader.ReadUInt16();
            return sizeof(ushort);
        }

        public uint Read(long aOffset, ref uint aVal)
        {
            mStream.Seek(mFileOffset + aOffset, SeekOrigin.Begin);
            aVal = mReader.ReadUInt32();
            return sizeof(uint);
        }

        public uint Read(long aOffset, ref ulong aVal)
        {
            mStream.Seek(mFileOffset + aOffset, SeekOrigin.Begin);
            aVal = mReader.ReadUInt64();
            return sizeof(ulong);
        }

        public uint Read(long aOffset, ref float aVal)
        {
            mStream.Seek(mFileOffset + aOffset, SeekOrigin.Begin);
            aVal = mReader.ReadSingle();
            return sizeof(float);
        }

        public uint Read(long aOffset, ref double aVal)
        {
            mStream.Seek(mFileOffset + aOffset, SeekOrigin.Begin);
            aVal = mReader.ReadDouble();
            return sizeof(double);
        }

		// private data
		private FileStream   mStream;
		private BinaryReader mReader;

		private Encoding mTextEncoding;

		private string mFilename;
		/// <summary>
		/// Reset to 0 by Close.
		/// </summary>
		private long mFileOffset;
        private bool mIsOpen;
    }
}

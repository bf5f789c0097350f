using System;
using System.IO;
using System.Text;

namespace WelvaZo.Core
{
public class BufferedFile
{
private FileStream mStream;
private BinaryWriter mWriter;
private Encoding mTextEncoding;
private bool mIsOpen;
private byte[] mBuf;
private long mCurBufPos;
private long mCurFilePos;
/// <summary>
/// FlushBufferToFile casts the fill count to int, so this size must stay within int range.
/// </summary>
private long mBufferSize = 16384;

public BufferedFile ()
	// Constructor.
	{
	mIsOpen = false;

	mBuf = new byte[mBufferSize];
	mCurBufPos = 0;
	mCurFilePos = 0;

	mTextEncoding = Encoding.GetEncoding("ISO-8859-1");
	}

~BufferedFile ()
	// Destructor.
	{
	// The stream and writer may already have been finalized, so a failed flush is ignored here.
	try
	  {
	  Close ();
	  }
	catch (System.Exception)
	  {
	  }
	}

public bool IsOpen ()
	// Returns true if the file is open.
	{
	return mIsOpen;
	}

public bool Open (string aFilename)
	// Opens the file.  If the file cannot be opened, a false value is returned.
	{
	Close ();

	try
	  {
	  // FileMode.Create truncates an existing file of this name.
	  mStream = new FileStream(aFilename, FileMode.Create, FileAccess.Write);

	  if (mStream != null)        // need to check this for SD card
	    {
	    mWriter = new BinaryWriter(mStream);
	    mIsOpen = true;
	    }
	  }
	catch (System.Exception aEx)
	  {
	  exc.ReportException (aEx);
	  }

	return mIsOpen;
	}

public void Close ()
	// Closes the file.  Any data written to the file will be flushed to disk.
	{
	if (!mIsOpen)
		{
		return;
		}

	// Buffered bytes must be written before the writer closes or they are lost.
	FlushBufferToFile ();

	if (mWriter != null)
		{
		mWriter.Close();
		}

	mWriter = null;

	if (mStream != null)
		{
		mStream.Close();
		}

	mStream = null;
	mIsOpen = false;
	}

public long GetPos ()
	// Returns the current position in the file at which the next byte of data will be written.
	{
	return (mCurFilePos);
	}

public void SeekToBegin ()
	// Seeks to the beginning of the file.
	{
	Seek (0);
	}

public void Seek (long aOffset)
	// Seeks to the specified location in the file, relative to the beginning of the file.
	{
	if (mCurFilePos == aOffset)
		{
		return;
		}

	// Pending bytes must reach the stream at the old position before it moves. Seeking to the
	// current position returns early and keeps the buffer.
	FlushBufferToFile ();

	mStream.Seek (aOffset, System.IO.SeekOrigin.Begin);
	mCurFilePos = aOffset;
	}

// functions to write various data types to the file

public void Write (bool aVal)
	// Writes a bool value to the file.
	{
	byte[] Buf = BitConverter.GetBytes (aVal);
	WriteBytesToBuffer (Buf);
	}

public void Write (byte aVal)
	// Writes a byte value to the file.
	{
	byte[] Buf = new byte[]{aVal};
	WriteBytesToBuffer (Buf);
	}

public void Write (sbyte aVal)
	// Writes an sbyte value to the file.
	{
	byte[] Buf = new byte[]{(byte)aVal};
	WriteBytesToBuffer (Buf);
	}

public void Write (byte[] aVal)
	// Writes an array of byte value to the file.
	{
	WriteBytesToBuffer (aVal);
	}

public void Write (byte[] aBuf, int aBufOffset, int aCount)
	// Writes an array of bytes from aBuf of size aCount to the file.
	{
	// do the write immediately as the caller has provided the block memory that we can pass
	// directly to the mWriter.Write function

	FlushBufferToFile ();
	// The buffer was flushed first, so these bytes land after all earlier writes.
	mWriter.Write(aBuf, aBufOffset, aCount);
	mCurFilePos += aCount;
	}

public void Write (Int16 aVal)
	// Writes a short value to the file.
	{
	// BitConverter gives bytes in the machine's byte order, so multi-byte values follow it.
	byte[] Buf = BitConverter.GetBytes (aVal);
	WriteBytesToBuffer (Buf);
	}

public void Write (Int32 aVal)
	// Writes a int value to the file.
	{
	byte[] Buf = BitConverter.GetBytes (aVal);
	WriteBytesToBuffer (Buf);
	}

public void Write (Int64 aVal)
	// Writes a long value to the file.
	{
	byte[] Buf = BitConverter.GetBytes (aVal);
	WriteBytesToBuffer (Buf);
	}

public void Write (UInt16 aVal)
	// Writes a ushort value to the file.
	{
	byte[] Buf = BitConverter.GetBytes (aVal);
	WriteBytesToBuffer (Buf);
	}

public void Write (UInt32 aVal)
	// Writes a uint value to the file.
	{
	byte[] Buf = BitConverter.GetBytes (aVal);
	WriteBytesToBuffer (Buf);
	}

public void Write (UInt64 aVal)
	// Writes a ulong value to the file.
	{
	byte[] Buf = BitConverter.GetBytes (aVal);
	WriteBytesToBuffer (Buf);
	}

public void Write (float aVal)
	// Writes a float value to the file.
	{
	byte[] Buf = BitConverter.GetBytes (aVal);
	WriteBytesToBuffer (Buf);
	}

public void Write (double aVal)
	// Writes a double value to the file.
	{
	byte[] Buf = BitConverter.GetBytes (aVal);
	WriteBytesToBuffer (Buf);
	}

public void Write (string aString, bool aAddNull=true)
	// Writes a string to the file, optionally without a NULL terminator.  Text will be written in the ISO-8859-1 code page.
	{
	// Characters outside ISO-8859-1 have no single-byte form and are replaced by the encoder.
	byte[] Buf = mTextEncoding.GetBytes (aString);

	Write (Buf);

	if (aAddNull)
		{
		byte bVal = 0;

		Write (bVal);
		}
	}

public void WriteStringInCodePage (string aString, int aCodePage)
	// Writes a string to the file, which must be re-encoding from the current Encoding codepage, as returned by Encoding.Default, to the specified aCodePage.
	// aCodePage = -1 will leave the encoding as it is.  This function will always write a NULL (byte value of 0) to the end of the aString.
	{
	try
	  {
	  // convert from the default codepage to the code page
	  Encoding curCodePage = Encoding.Default;
	  byte[] Buf = curCodePage.GetBytes(aString);
	  byte[] CPBuf;

	  // With -1 the Encoding.Default bytes are written unchanged.
	  if (aCodePage == -1)
		{
		Write (Buf);
		}
	  else
		{
		Encoding CP = Encoding.GetEncoding(aCodePage);
		CPBuf = Encoding.Convert(curCodePage, CP, Buf);
		Write (CPBuf);
		}

	  byte bVal = 0;
	  Write (bVal);
	  }

	catch (System.Exception aEx)
	  {
	  exc.ReportException (aEx);
	  }
	}

public bool AppendFile (string aFilename, UInt32 aDataSize)
	// Writes the entire file specified by aFilename to this file.  aDataSize must be the length of the file being written.  Return true on success,
	// false on failure.
	{
	bool rval = false;
	MemoryMappedFile MMFIn = new MemoryMappedFile();

	try
	  {
	  long ReadPos = 0;
	  UInt32 BytesLeft, DataSize;
	  UInt32 NumRead;

	  if (!MMFIn.OpenReadOnlyFile (aFilename, 0))
		{
		return false;										// return failure
		}

	  // we read in the file in small chunks to prevent allocating and copying a lot of memory at once
	  // blocks we allocate of this size are allocated from normal memory instead of treated as a
	  // large block which adds some overhead
	  byte[] FileBuf = new byte[1];
	  UInt32 ReadSize = 4096;

	  // A zero aDataSize copies nothing and still returns true once the input opens.
	  DataSize = aDataSize;
	  BytesLeft = DataSize;

	  while (BytesLeft > 0)
		{
		// read a chunk of data from the memory mapped file

		if (BytesLeft < ReadSize)
			{
			// The last chunk is shortened to what remains; 10000 bytes are copied as 4096, 4096
			// and 1808.
			ReadSize = BytesLeft;
			}

		NumRead = MMFIn.Read (ReadPos, ref FileBuf, ReadSize);
		ReadPos += NumRead;

		// write the chunk of data to the output file

		Write (FileBuf);

		// A short read ends the loop instead of retrying.
		if (NumRead < ReadSize)
			{
			exc.Assert (false);	                    // can't read as much data as we expected
			BytesLeft = 0;
			}
		else
			{
			BytesLeft -= NumRead;
			}
		}

	  rval = true;
	  }

	catch (System.Exception aEx)
	  {
	  exc.ReportException (aEx);
	  }

	MMFIn.Close();

	return rval;
	}

// private functions

private void WriteBytesToBuffer (byte[] aBuf)	// byte buffer containing data to be written
	// Writes data to the file, buffering it internally to improve performance.
	{
	// Bytes are copied in pieces that fit the free space in mBuf, flushing whenever it is full.
	// With 16000 bytes buffered and a 1000-byte write, 384 bytes fill the buffer, it is flushed,
	// and the remaining 616 start a new buffer.
	long SrcPos = 0;	                           // offset within aBuf of the next byte to write to the file
	long TransferSize;
	long CurNumBytes = aBuf.Length;	               // the number of bytes that remain to be written

	while (CurNumBytes > 0)
		{
		if (mCurBufPos == mBufferSize)
			{
			FlushBufferToFile();
			}

		TransferSize = CurNumBytes;
		if (mCurBufPos + TransferSize > mBufferSize)
			{
			TransferSize = mBufferSize - mCurBufPos;
			}

		Array.Copy(aBuf, SrcPos, mBuf, mCurBufPos, TransferSize);
		mCurBufPos += TransferSize;
		// The file position advances as soon as bytes are buffered, so GetPos already counts data
		// not yet flushed.
		mCurFilePos += TransferSize;
		SrcPos += TransferSize;
		CurNumBytes -= TransferSize;
			
		}
	}

private void FlushBufferToFile ()
	// Writes all the data in the current file buffer to the file.
	{
	// mCurFilePos is left alone here because these bytes were counted when they were copied in.
	if (mCurBufPos > 0)
		{
		mWriter.Write (mBuf, 0, (int)mCurBufPos);
		mCurBufPos = 0;
		}
	}
}

}

/*
 * Packs and unpacks values of any bit width into byte buffers, least significant bit first, and
 * wraps gzip and zip file handling. The bit reader and writer keep a byte index and a bit index
 * within that byte, both passed by ref. A caller threads the same pair of indexes through a series
 * of calls to walk along a bit stream. The file helpers catch every exception, report it through
 * exc.ReportException and return false. CreateDiagnosticsZip uses ZipFiles to bundle the error log
 * with a copy of the configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace WelvaZo.Core
{
    /// <summary>
    /// Utilities used to handle file compression
    /// </summary>
    public static class CompressionUtils
    {
        /// <summary>
        /// Read a uint sized chunk of bits from a packet buffer.
        /// </summary>
        /// <param name="aInputBuf">Input bit buffer.</param>
        /// <param name="aInputBufIdx">Input byte buffer index.</param>
        /// <param name="aBitIdx">Input bit index within current byte.</param>
        /// <param name="aNumBits">Input number of bits to process from buffer.</param>
        /// <returns>The data from the buffer.</returns>
        public static ulong ReadBitsFromBuffer(byte[] aInputBuf, ref int aInputBufIdx, ref byte aBitIdx, byte aNumBits)
        {
            byte lCurBits = 0;
            ulong lReturnVal = 0;

            ulong lNumGoodBits = 0;

            do
            {
                // Takes at most the bits left in the current byte. With aBitIdx = 6 and aNumBits =
                // 4, it reads 2 bits here, moves to the next byte, then reads the other 2.
                lCurBits = (byte)Math.Min(aNumBits, 8 - aBitIdx);
                ulong lNewBits = BitUtils.GetBits(aInputBuf[aInputBufIdx], aBitIdx, lCurBits);

                // Each later chunk is more significant, so it is shifted above the bits already
                // collected.
                lNewBits = GM_ShiftLeft(lNewBits, lNumGoodBits);
                lReturnVal += lNewBits;

                aNumBits -= lCurBits;
                aBitIdx += lCurBits;
                lNumGoodBits += lCurBits;

                // Reaching the end of a byte moves to bit 0 of the next one, so on return the
                // indexes always point at the next unread bit.
                if (8 == aBitIdx)
                {
                    aBitIdx = 0;
                    ++aInputBufIdx;
                }
            } while (aNumBits > 0);

            return lReturnVal;
        }

        /// <summary>
        /// Write bits to a byte buffer.
        /// </summary>
        /// <param name="aOutputBuf">The output buffer.</param>
        /// <param name="aOutputBufIdx">The output byte index.</param>
        /// <param name="aBitIdx">The output bit index within the current byte.</param>
        /// <param name="aValue">The value to write.</param>
        /// <param name="aNumBits">How many bits to write from the value.</param>
        public static void WriteBitsToBuffer(byte[] aOutputBuf, ref uint aOutputBufIdx, ref byte aBitIdx, ulong aValue, byte aNumBits)
        {
            byte lNewBitIdx = (byte)(aBitIdx + aNumBits);

            // Loads eight bytes starting at aOutputBufIdx as one value, so at least eight bytes
            // must exist from that index even when only a few bits are written.
            ulong lTempVal = System.BitConverter.ToUInt64(aOutputBuf, (int)aOutputBufIdx);

            // Sets ones in the low aNumBits positions. aValue must already fit in that many bits,
            // because it is ORed in without being masked.
            ulong lMask = GM_ShiftLeft(1UL, aNumBits) - 1;

            // Rotates the target field down to bit 0, clears it, ORs in the value, then rotates
            // back so the neighbouring bits are kept. All eight bytes are then written back.
            byte[] lBufVals = System.BitConverter.GetBytes(RotateLeft(((RotateRight(lTempVal, aBitIdx) & ~lMask) | aValue), aBitIdx));

            for (int i = 0; i < 8; ++i)
            {
                aOutputBuf[aOutputBufIdx + i] = lBufVals[i];
            }

            // Advances by the bits written. aBitIdx = 5 plus 12 bits gives 17, so the byte index
            // moves on by 2 and the bit index becomes 1.
            aOutputBufIdx += (uint)(lNewBitIdx / 8);
            aBitIdx = (byte)(lNewBitIdx & 0x07);
        }

        private static ulong GM_ShiftLeft(ulong aVal, ulong aShift)
        {
            // Shift counts of 32 and above are done in two steps, first 31 and then the rest.
            if (aShift < 32)
            {
                return aVal << (int)aShift;
            }
            else
            {
                aVal <<= 31;
                return aVal << (int)(aShift - 31);
            }
        }

		public static ulong RotateLeft(ulong aValue, int aShift)
		{
			// With aShift = 0, the right-shift count of 64 is masked to 0 by C#, so the value
			// comes back unchanged.
			return (aValue << aShift) | (aValue >> (64 - aShift));
		}

		public static ulong RotateRight(ulong aValue, int aShift)
		{
			return (aValue >> aShift) | (aValue << (64 - aShift));
		}

        /// <summary>
        /// Check if an input file is a valid GZip archive.
        /// </summary>
        /// <param name="aFileName">Filename to examine.</param>
        /// <returns>If file is a valid zip file.</returns>
        public static bool IsZipFile(string aFileName)
        {
            bool lRetVal = false;

            try
            {
                using (FileStream lFileIn = new FileStream(aFileName, FileMode.Open, FileAccess.Read))
                {
                    byte[] lZipHeader = new byte[2];
                    // Gzip data starts with the fixed two-byte magic 0x1F 0x8B. A file shorter
                    // than two bytes gives false.
                    if (2 == lFileIn.Read(lZipHeader, 0, 2))
                    {
                        lRetVal  = (31  == lZipHeader[0] && 
                                    139 == lZipHeader[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                // Missing or unreadable files are reported and give false.
                exc.ReportException(ex);
            }

            return lRetVal;
        }

        /// <summary>
        /// Unzips a file into another file.
        /// </summary>
        /// <param name="aInputFileName">Filename of file to unzip.</param>
        /// <param name="aOutputFileName">Filename of file to output unzip result.</param>
        /// <returns>If successful.</returns>
        public static bool UnZipFile(string aInputFileName, string aOutputFileName)
        {
            try
            {
                using (FileStream aFileToUnZip = new FileStream(aInputFileName, FileMode.Open, FileAccess.Read))
                {
                    using (FileStream aUnzipFileItem = File.Create(aOutputFileName))
                    {
                        using (GZipStream aUnZip = new GZipStream(aFileToUnZip, CompressionMode.Decompress))
                        {
                            aUnZip.CopyTo(aUnzipFileItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                exc.ReportException(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Create Zip File from the List of files.
        /// </summary>
        /// <param name="aInputFileNames">List of full paths to input files.</param>
        /// <param name="aOutputFileName">Name of file to output zip file.</param>
        /// <returns>If successful.</returns>
        public static bool ZipFiles(StringList aInputFileNames, string aOutputFileName)
        {
            try
            {
                // Removes any old file first, because ZipArchiveMode.Create fails on an existing
                // file.
                if(FileSysUtils.FileExists(aOutputFileName))
                {
                    FileSysUtils.DeleteFile(aOutputFileName);
                }

                using (ZipArchive aZipArchive = ZipFile.Open(aOutputFileName, ZipArchiveMode.Create))
                {
                    foreach(string lInputFile in aInputFileNames)
                    {
                        // Entries are named by file name only, so two inputs with the same name in
                        // different folders produce two entries with the same name.
                        aZipArchive.CreateEntryFromFile(lInputFile, FileSysUtils.GetFileName(lInputFile), CompressionLevel.Optimal);
                    }
                }
            }
            catch (Exception ex)
            {
                exc.ReportException(ex);
                return false;
            }

            return true;
        }

        public static bool CreateDiagnosticsZip(string aFilename)
        {
            // Both temporary files are deleted before they are rebuilt and again after zipping, so
            // no copies stay behind in the export directory.
            string lErrorLogFileName = FileSysUtils.GetTempExportDirectory() + FileSysUtils.GetDirectorySeparator() + "ErrorLog.txt";            
            FileSysUtils.DeleteFile(lErrorLogFileName);
            // The log is added only when Save reports that it wrote one; the configuration copy is
            // always added.
            bool lErrorLogExists = ErrorLogger.Save(lErrorLogFileName);

            string lConfigFileName = FileSysUtils.GetTempExportDirectory() + FileSysUtils.GetDirectorySeparator() + "Configuration.txt";
            FileSysUtils.DeleteFile(lConfigFileName);
            FileSysUtils.CopyFile(FileSysUtils.GetConfigurationFilename(), lConfigFileName);
            
            StringList lFilenames = new StringList();
            if (lErrorLogExists)
            {
                lFilenames.Add(lErrorLogFileName);
            }
            lFilenames.Add(lConfigFileName);

            bool lSuccess = ZipFiles(lFilenames, aFilename);

            FileSysUtils.DeleteFile(lErrorLogFileName);
            FileSysUtils.DeleteFile(lConfigFileName);

            return lSuccess;
        }
    }
}

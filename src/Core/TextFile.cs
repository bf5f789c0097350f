/*
 * Wraps either a StreamReader or a StreamWriter for line-based text input and output, with only
 * one open at a time because both open methods close whatever is open first. ReadLine and
 * WriteLine do nothing, or return null, when the matching side isn't open, while WriteString needs
 * an open writer.
 */
using System;
using System.IO;

namespace WelvaZo.Core
{
    public class TextFile
    {
        public TextFile() { mReader = null; mWriter = null; mIsOpen = false; }
        // The writer's stream may already have been finalized, so a failed flush is ignored here.
        ~TextFile() { try { Close(); } catch (Exception) { } }


        public bool IsOpen()
        {
            return mIsOpen;
        }

        public bool OpenRead(string aFilename)
        {
            Close();

            // A missing file gives false rather than an exception.
            if (File.Exists(aFilename))
            {
                mReader = new StreamReader(aFilename);
                mIsOpen = (mReader != null);
            }

            return mIsOpen;
        }

        public bool OpenWrite(string aFilename, bool aAppend)
        {
            Close();

            // With aAppend true, text is added to an existing file; with false, its contents are
            // replaced, and the file is created if absent.
            mWriter = new StreamWriter(aFilename, aAppend);

            mIsOpen = (mWriter != null);
            return mIsOpen;
        }

        public void Close()
        {
            if (mReader != null)
            {
                mReader.Close();

                mReader = null;
            }

            if (mWriter != null)
            {
                mWriter.Close();

                mWriter = null;
            }

            mIsOpen = false;
        }

        public string ReadLine()
        {
            if (mReader != null)
            {
                // Returns null at the end of the file, the same value as when no reader is open.
                return mReader.ReadLine();
            }
            return null;
        }

        public void WriteLine(string aLine)
        {
            if (mWriter != null)
            {
				//Hack: Android has issues with the file line breaks
				//so add a carriage return and it'll work proper.
				if (Map.IsBuildAndroid()== true)
				{
					// On Android each line then ends with "\r" followed by the writer's own
					// newline.
					aLine = aLine + "\r";
				}

                mWriter.WriteLine(aLine);
            }
        }

        public void WriteString(string aStr)
        {
            // Each "\n" becomes "\r\n", so "a\nb" is written as "a\r\nb".
            aStr = aStr.Replace("\n", "\r\n");

            mWriter.Write(aStr);
        }

      
        private StreamReader mReader;
        private StreamWriter mWriter;
        private bool         mIsOpen;
    }
}

// Stand-in for Android.Media.MediaRecorder: a microphone that hears silence. Prepare creates the output file
// and Stop writes a minimal valid MP4 into it (a movie header holding the recorded duration, no samples).
using System.Diagnostics;
using System.IO;

namespace Android.Media
{
	public class MediaRecorder : Java.Lang.Object
	{
		private string mOutputFile;
		private bool mPrepared;
		private readonly Stopwatch mClock = new Stopwatch();

		/// <summary>
		/// These settings are ignored, so Stop always writes the same silent MP4 whatever source,
		/// format or encoder was chosen.
		/// </summary>
		public void SetAudioSource(AudioSource aSource) { }
		public void SetOutputFormat(OutputFormat aFormat) { }
		public void SetAudioEncoder(AudioEncoder aEncoder) { }
		public void SetAudioChannels(int aChannels) { }
		public void SetAudioSamplingRate(int aRate) { }
		public void SetAudioEncodingBitRate(int aBitRate) { }
		public void SetOutputFile(string aPath) { mOutputFile = aPath; }

		public void Prepare()
		{
			if (mOutputFile == null)
			{
				throw new System.InvalidOperationException("no output file set");
			}
			File.WriteAllBytes(mOutputFile, new byte[0]);
			mPrepared = true;
		}

		public void Start()
		{
			if (!mPrepared)
			{
				throw new System.InvalidOperationException("not prepared");
			}
			mClock.Restart();
		}

		public void Stop()
		{
			if (!mClock.IsRunning)
			{
				throw new System.InvalidOperationException("not recording");
			}
			// Here a recording of any length, even zero ms, still yields a file. Android's stop
			// throws when no valid data was received, as when Stop follows Start at once.
			mClock.Stop();
			using (BinaryWriter lOut = new BinaryWriter(File.Create(mOutputFile)))
			{
				// ftyp box
				WriteBox(lOut, "ftyp", 16);
				lOut.Write(System.Text.Encoding.ASCII.GetBytes("mp42"));
				WriteBE(lOut, 0);
				lOut.Write(System.Text.Encoding.ASCII.GetBytes("isommp42"));
				// moov box holding an mvhd box (version 0, timescale 1000 = milliseconds)
				WriteBox(lOut, "moov", 108);
				WriteBox(lOut, "mvhd", 100);
				foreach (uint lValue in new uint[] { 0, 0, 0, 1000, (uint)mClock.ElapsedMilliseconds, 0x10000, 0x01000000, 0, 0,
					0x10000, 0, 0, 0, 0x10000, 0, 0, 0, 0x40000000, 0, 0, 0, 0, 0, 0, 1 })
				{
					WriteBE(lOut, lValue);
				}
			}
			mPrepared = false;
		}

		public void Release()
		{
			mClock.Stop();
			mPrepared = false;
		}

		private static void WriteBox(BinaryWriter aOut, string aType, uint aContentSize)
		{
			WriteBE(aOut, aContentSize + 8);
			aOut.Write(System.Text.Encoding.ASCII.GetBytes(aType));
		}

		private static void WriteBE(BinaryWriter aOut, uint aValue)
		{
			aOut.Write(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(aValue));
		}
	}
}

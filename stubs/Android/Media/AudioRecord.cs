// Stand-in for Android.Media.AudioRecord: a microphone that hears silence. Read blocks for as long as the
// asked-for bytes take to record at the set rate, then gives silent PCM samples.
using System.Threading;

namespace Android.Media
{
	public class AudioRecord : Java.Lang.Object
	{
		private readonly int mBytesPerSecond;
		private readonly byte mSilence;
		private readonly ManualResetEvent mStopped = new ManualResetEvent(true);

		public AudioRecord(AudioSource aSource, int aSampleRateInHz, ChannelIn aChannelConfig, Encoding aAudioFormat, int aBufferSizeInBytes)
		{
			mBytesPerSecond = aSampleRateInHz * (aChannelConfig == ChannelIn.Stereo ? 2 : 1) * (aAudioFormat == Encoding.Pcm16bit ? 2 : 1);
			// 8-bit PCM is unsigned: silence is 128.
			mSilence = (byte)(aAudioFormat == Encoding.Pcm8bit ? 128 : 0);
		}

		public void StartRecording()
		{
			mStopped.Reset();
		}

		/// <summary>
		/// Returns the bytes read; 0 once stopped or before recording starts.
		/// </summary>
		public int Read(byte[] aAudioData, int aOffsetInBytes, int aSizeInBytes)
		{
			if (mStopped.WaitOne((int)(1000L * aSizeInBytes / mBytesPerSecond)))
			{
				return 0;
			}
			System.Array.Fill(aAudioData, mSilence, aOffsetInBytes, aSizeInBytes);
			return aSizeInBytes;
		}

		public void Stop()
		{
			mStopped.Set();
		}

		public void Release()
		{
			mStopped.Set();
		}
	}
}

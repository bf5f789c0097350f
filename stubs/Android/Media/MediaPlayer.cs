// Stand-in for Android.Media.MediaPlayer: a player without a speaker. It reads the duration of a WAV or MP4
// file, plays silently for that long (CurrentPosition advances) and then raises Completion on the UI looper.
using System;
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO;

namespace Android.Media
{
	public class MediaPlayer : Java.Lang.Object
	{
		private string mPath;
		private int mDurationMs = -1;
		private int mStartPosMs;
		private readonly Stopwatch mClock = new Stopwatch();

		public event EventHandler Completion;

		public static MediaPlayer Create(Android.Content.Context aContext, Android.Net.Uri aUri)
		{
			MediaPlayer lPlayer = new MediaPlayer();
			try
			{
				lPlayer.SetDataSource(aUri.Path);
				lPlayer.Prepare();
				return lPlayer;
			}
			catch (IOException)
			{
				return null;
			}
		}

		public void SetDataSource(string aPath)
		{
			if (!File.Exists(aPath))
			{
				throw new FileNotFoundException("no such file", aPath);
			}
			mPath = aPath;
		}

		/// <summary>
		/// Reads the duration; throws IOException when the file is neither WAV nor MP4.
		/// </summary>
		public void Prepare()
		{
			byte[] lData = File.ReadAllBytes(mPath);
			long lMs = -1;
			if (lData.Length >= 12 && Tag(lData, 0) == "RIFF" && Tag(lData, 8) == "WAVE")
			{
				int lByteRate = 0;
				int lPos = 12;
				while (lPos + 8 <= lData.Length)
				{
					uint lSize = BinaryPrimitives.ReadUInt32LittleEndian(lData.AsSpan(lPos + 4));
					if (Tag(lData, lPos) == "fmt " && lPos + 20 <= lData.Length)
					{
						lByteRate = BinaryPrimitives.ReadInt32LittleEndian(lData.AsSpan(lPos + 16));
					}
					else if (Tag(lData, lPos) == "data" && lByteRate > 0)
					{
						lMs = 1000L * lSize / lByteRate;
						break;
					}
					// The next chunk follows the 8-byte header, the body and, after an odd-sized body, one pad byte.
					long lNext = lPos + 8L + lSize + (lSize & 1);
					if (lNext > lData.Length)
					{
						break;
					}
					lPos = (int)lNext;
				}
			}
			else
			{
				int lMoov = FindBox(lData, 0, lData.Length, "moov");
				int lMvhd = lMoov < 0 ? -1 : FindBox(lData, lMoov + 8, lMoov + (int)BinaryPrimitives.ReadUInt32BigEndian(lData.AsSpan(lMoov)), "mvhd");
				// Only a version-0 movie header is read here. A version-1 header, which has 64-bit
				// times, makes Prepare fail, although Android plays such files.
				if (lMvhd >= 0 && lMvhd + 28 <= lData.Length && lData[lMvhd + 8] == 0)
				{
					uint lScale = BinaryPrimitives.ReadUInt32BigEndian(lData.AsSpan(lMvhd + 20));
					lMs = lScale == 0 ? -1 : 1000L * BinaryPrimitives.ReadUInt32BigEndian(lData.AsSpan(lMvhd + 24)) / lScale;
				}
			}
			if (lMs < 0)
			{
				throw new IOException("Prepare failed: unsupported audio file " + mPath);
			}
			mDurationMs = (int)lMs;
		}

		private static string Tag(byte[] aData, int aPos)
		{
			return aPos + 4 <= aData.Length ? System.Text.Encoding.ASCII.GetString(aData, aPos, 4) : "";
		}

		private static int FindBox(byte[] aData, int aStart, int aEnd, string aType)
		{
			for (int lPos = aStart; lPos + 8 <= Math.Min(aEnd, aData.Length); )
			{
				uint lSize = BinaryPrimitives.ReadUInt32BigEndian(aData.AsSpan(lPos));
				if (Tag(aData, lPos + 4) == aType)
				{
					return lPos;
				}
				if (lSize < 8 || lSize > aEnd - lPos)
				{
					break;
				}
				lPos += (int)lSize;
			}
			return -1;
		}

		public int CurrentPosition
		{
			get { return (int)Math.Min(mDurationMs, mStartPosMs + mClock.ElapsedMilliseconds); }
		}

		public void Start()
		{
			if (mDurationMs < 0)
			{
				throw new InvalidOperationException("not prepared");
			}
			if (mStartPosMs >= mDurationMs)
			{
				mStartPosMs = 0;
			}
			mClock.Restart();
			Android.OS.Looper.MainLooper.Remove(this);
			Android.OS.Looper.MainLooper.Post(OnEnd, mDurationMs - mStartPosMs, this);
		}

		public void Pause()
		{
			Android.OS.Looper.MainLooper.Remove(this);
			mStartPosMs = CurrentPosition;
			mClock.Reset();
		}

		public void Stop()
		{
			Android.OS.Looper.MainLooper.Remove(this);
			mStartPosMs = 0;
			mClock.Reset();
		}

		public void Release()
		{
			Stop();
			mDurationMs = -1;
		}

		private void OnEnd()
		{
			mStartPosMs = mDurationMs;
			mClock.Reset();
			Completion?.Invoke(this, EventArgs.Empty);
		}
	}
}

// Stand-in for Android.Bluetooth.BluetoothSocket: an RFCOMM link to a host-added device. Its InputStream gives
// the device's NMEA file one line at a time, then waits; after Close a read fails, as on a dropped link.
// What the app writes (RTCM corrections) is taken and dropped.
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Android.Bluetooth
{
	public sealed class BluetoothSocket : Java.Lang.Object
	{
		private readonly string mNmeaFile;
		private readonly int mLineIntervalMs;
		private readonly ManualResetEvent mClosed = new ManualResetEvent(false);
		private StreamReader mReader;
		private byte[] mPending = new byte[0];
		private int mPendingPos;

		internal BluetoothSocket(string aNmeaFile, int aLineIntervalMs)
		{
			mNmeaFile = aNmeaFile;
			mLineIntervalMs = aLineIntervalMs;
			InputStream = new LinkStream(this);
			OutputStream = new LinkStream(this);
		}

		public Stream InputStream { get; }
		public Stream OutputStream { get; }
		public bool IsConnected { get { return mReader != null && !mClosed.WaitOne(0); } }

		public Task ConnectAsync()
		{
			return Task.Run(() =>
			{
				if (mClosed.WaitOne(0) || !System.IO.File.Exists(mNmeaFile))
				{
					throw new IOException("read failed, socket might closed or timeout");
				}
				mReader = new StreamReader(mNmeaFile);
			});
		}

		public void Close()
		{
			mClosed.Set();
		}

		private int Read(byte[] aBuffer, int aOffset, int aCount)
		{
			if (mReader == null)
			{
				throw new IOException("socket not connected");
			}
			while (mPendingPos >= mPending.Length)
			{
				string lLine = mReader.ReadLine();
				// Each line is held back mLineIntervalMs before it is given out, and at the end of
				// the file the read blocks until Close; a real socket hands out bytes as the
				// device sends them.
				if (mClosed.WaitOne(lLine == null ? Timeout.Infinite : mLineIntervalMs))
				{
					throw new IOException("bt socket closed, read return: -1");
				}
				mPending = System.Text.Encoding.ASCII.GetBytes(lLine + "\r\n");
				mPendingPos = 0;
			}
			int lCount = System.Math.Min(aCount, mPending.Length - mPendingPos);
			System.Array.Copy(mPending, mPendingPos, aBuffer, aOffset, lCount);
			mPendingPos += lCount;
			return lCount;
		}

		protected override void Dispose(bool aDisposing)
		{
			mClosed.Set();
			mReader?.Dispose();
			base.Dispose(aDisposing);
		}

		// One direction of the link: reads come from the device's file, writes are dropped.
		private sealed class LinkStream : Stream
		{
			private readonly BluetoothSocket mSocket;

			public LinkStream(BluetoothSocket aSocket) { mSocket = aSocket; }

			public override bool CanRead { get { return true; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return true; } }
			public override long Length { get { throw new System.NotSupportedException(); } }
			public override long Position { get { throw new System.NotSupportedException(); } set { throw new System.NotSupportedException(); } }
			public override void Flush() { }
			public override int Read(byte[] aBuffer, int aOffset, int aCount) { return mSocket.Read(aBuffer, aOffset, aCount); }
			public override long Seek(long aOffset, SeekOrigin aOrigin) { throw new System.NotSupportedException(); }
			public override void SetLength(long aLength) { throw new System.NotSupportedException(); }

			public override void Write(byte[] aBuffer, int aOffset, int aCount)
			{
				if (!mSocket.IsConnected)
				{
					throw new IOException("Broken pipe");
				}
			}
		}
	}
}

/*
 * Records microphone audio into an uncompressed PCM WAV file through Android's AudioRecord,
 * writing the bytes itself on a background thread. Initialize writes a RIFF header with zero
 * placeholder sizes and records where those size fields sit. Start begins capture and launches the
 * reader thread, which appends each buffer to the file and adds its length to mDataSize. Stop
 * halts capture, tells the thread to quit and joins it, then seeks back to write the real sizes
 * and closes the file. The file stays open from Initialize until Stop, so the header is complete
 * only after Stop runs.
 */
using System;
using System.Threading;
using WelvaZo.Core;
using Android.Media;

namespace WelvaZo.Droid
{
    public class AudioRecorderWAV : AudioRecorder
    {
        /// <summary>
        /// Number of bytes requested per Read, also passed to AudioRecord as its internal buffer
        /// size.
        /// </summary>
        private const int BufferSize = 10240;
        private AudioRecord mRecorder;
        private Thread mRecordThread;
        private bool mQuitRecordThread;
        private BufferedFile mFile;
        /// <summary>
        /// File positions of the two header size fields, saved so FinalizeWavFile can overwrite the
        /// zero placeholders once the data length is known.
        /// </summary>
        private long mChunkSizeOffset;
        private long mDataSizeOffset;
        private int mDataSize;

        public AudioRecorderWAV()
        {
            mRecorder = null;
            mRecordThread = null;
            mQuitRecordThread = false;
            mFile = null;
            mChunkSizeOffset = 0;
            mDataSizeOffset = 0;
            mDataSize = 0;
        }

        /// <summary>
        /// The quality picks the sample rate and sample width, mono in both cases: LoFi is 11025 Hz
        /// at 8 bits and HiFi is 44100 Hz at 16 bits. The WAV header is written before the
        /// AudioRecord is created, so the file is already open even when creating the recorder then
        /// fails.
        /// </summary>
        public override bool Initialize(string aFilename, Quality aQuality, RecordProgress aOnProgress = null)
        {
            exc.Assert(mRecorder == null);
            if (!base.Initialize(aFilename, aQuality, aOnProgress)) return false;

            int sampleRateInHz = 11025;
            ChannelIn channelConfiguration = ChannelIn.Mono;
            Android.Media.Encoding audioFormat = Android.Media.Encoding.Pcm16bit;
            switch(aQuality)
            {
                case Quality.LoFi:
                    sampleRateInHz = 11025;
                    channelConfiguration = ChannelIn.Mono;
                    audioFormat = Android.Media.Encoding.Pcm8bit;
                    break;
                case Quality.HiFi:
                    sampleRateInHz = 44100;
                    channelConfiguration = ChannelIn.Mono;
                    audioFormat = Android.Media.Encoding.Pcm16bit;
                    break;
                default:
                    exc.Assert(false);
                    break;
            }

            if(!InitializeWavFile(aFilename, sampleRateInHz, channelConfiguration, audioFormat))
            {
                exc.LogMessage(Core.Configuration.LogLevel.Debug, "Failed to initialize WAV file");
                return false;
            }
            try
            {
                mRecorder = new AudioRecord(AudioSource.Mic, sampleRateInHz, channelConfiguration, audioFormat, BufferSize);
                return true;
            }
            catch (Exception e)
            {
                exc.ReportException(e);
            }
            return false;
        }

        public override void Release()
        {
            base.Release();
            if(mRecorder != null)
            {
                mRecorder.Release();
                mRecorder = null;
            }
        }

        public override bool Start()
        {
            if (mRecorder != null)
            {
                try
                {
                    mQuitRecordThread = false;
                    // The reader thread starts after StartRecording, so its first Read runs
                    // once capture has begun.
                    mRecorder.StartRecording();
                    mRecordThread = new Thread(new ThreadStart(RecordThreadProc));
                    mRecordThread.Start();
                }
                catch(Exception e)
                {
                    exc.ReportException(e);
                    return false;
                }
            }
            if(!base.Start()) return false;
            return true;
        }

        /// <summary>
        /// The reader thread is joined before FinalizeWavFile. This means mDataSize counts every
        /// byte written, and no write lands after the header is patched and the file is closed.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            if(mRecorder != null)
            {
                try
                {
                    mRecorder.Stop();
                    if(mRecordThread != null)
                    {
                        mQuitRecordThread = true;
                        mRecordThread.Join();
                        mRecordThread = null;
                    }
                    FinalizeWavFile();
                }
                catch(Exception e)
                {
                    exc.ReportException(e);
                }
            }
        }

        /// <summary>
        /// Converts the channel and encoding settings into header values and returns false for any
        /// other setting. For HiFi, ByteRate = 44100 × 16 × 1 / 8 = 88200 bytes per second and
        /// BlockAlign = 1 × 16 / 8 = 2 bytes per sample frame. For LoFi these come out as 11025 and
        /// 1.
        /// </summary>
        private bool InitializeWavFile(string aFilename, int aSampleRate, ChannelIn aChannels, Android.Media.Encoding aEncoding)
        {
            uint SamplingRate = (uint)aSampleRate;
            ushort ChannelCount = 1;
            switch (aChannels)
            {
                case ChannelIn.Stereo:
                    ChannelCount = 2;
                    break;
                case ChannelIn.Mono:
                    ChannelCount = 1;
                    break;
                default:
                    exc.Assert(false);
                    return false;
            }
            ushort BitsPerSample = 16;
            switch (aEncoding)
            {
                case Android.Media.Encoding.Pcm16bit:
                    BitsPerSample = 16;
                    break;
                case Android.Media.Encoding.Pcm8bit:
                    BitsPerSample = 8;
                    break;
                default:
                    exc.Assert(false);
                    return false;
            }
            mDataSize = 0;
            mFile = new BufferedFile();
            if(!mFile.Open(aFilename))
            {
                exc.LogMessage(Core.Configuration.LogLevel.Debug, "Could not open WAV file");
                return false;
            }
            //RIFF chunk
            byte[] RIFF = { (byte)'R', (byte)'I', (byte)'F', (byte)'F' };
            mFile.Write(RIFF);
            mChunkSizeOffset = mFile.GetPos();
            uint ChunkSize = 0;
            mFile.Write(ChunkSize);
            byte[] WAVE = { (byte)'W', (byte)'A', (byte)'V', (byte)'E' };
            mFile.Write(WAVE);
            // format chunk
            byte[] fmt = { (byte)'f', (byte)'m', (byte)'t', (byte)' ' };
            mFile.Write(fmt);
            uint Subchunk1Size = 16; //PCM chunk size
            mFile.Write(Subchunk1Size);
            ushort AudioFormat = 1; //PCM
            mFile.Write(AudioFormat);
            mFile.Write(ChannelCount);
            mFile.Write(SamplingRate);
            uint ByteRate = (SamplingRate * BitsPerSample * ChannelCount) / 8;
            mFile.Write(ByteRate);
            ushort BlockAlign = (ushort)((ChannelCount * BitsPerSample) / 8);
            mFile.Write(BlockAlign);
            mFile.Write(BitsPerSample);
            byte[] data = { (byte)'d', (byte)'a', (byte)'t', (byte)'a' };
            mFile.Write(data);
            mDataSizeOffset = mFile.GetPos();
            mFile.Write(mDataSize);
            return true;
        }

        /// <summary>
        /// 36 counts the header bytes written after the RIFF size field up to the samples. These
        /// are 4 for WAVE, 8 for the fmt id and its size, 16 for the PCM format body, and 8 for the
        /// data id and its size. A recording of 1000 sample bytes therefore gets a RIFF size of
        /// 1036 and a data size of 1000.
        /// </summary>
        private void FinalizeWavFile()
        {
            mFile.Seek(mChunkSizeOffset);
            uint ChunkSize = 36 + (uint)mDataSize;
            mFile.Write(ChunkSize);
            mFile.Seek(mDataSizeOffset);
            mFile.Write(mDataSize);
            mFile.Close();
            mFile = null;
        }

        /// <summary>
        /// Loops until Stop sets mQuitRecordThread, and each blocking Read returns up to BufferSize
        /// bytes, which are written straight to the file. Any exception is reported and ends the
        /// loop, so audio captured after that point is not saved.
        /// </summary>
        private void RecordThreadProc()
        {
            byte[] sData = new byte[BufferSize];
            while (mQuitRecordThread == false)
            {
                try
                {
                    int BytesRead = mRecorder.Read(sData, 0, BufferSize);
                    mFile.Write(sData, 0, BytesRead);
                    mDataSize += BytesRead;
                }
                catch(Exception e)
                {
                    exc.ReportException(e);
                    break;
                }
            }
        }
    }

}

/*
 * Records microphone audio to an MP4 file with AAC encoding through Android's MediaRecorder, on
 * top of AudioRecorder's progress timer. Initialize configures and prepares the recorder. Start
 * begins capture and only then starts the base timer. Stop disables the timer before stopping the
 * recorder, and Release disposes the timer and then frees the recorder.
 */
using System;
using WelvaZo.Core;
using Android.Media;

namespace WelvaZo.Droid
{
    public class AudioRecorderMP4 : AudioRecorder
    {
        private MediaRecorder mRecorder;

        public AudioRecorderMP4()
        {
            mRecorder = null;
        }

        /// <summary>
        /// The setter calls follow the order MediaRecorder requires: audio source, then output
        /// format, then encoder and its settings, then Prepare. Both qualities record one channel;
        /// LoFi uses 11025 Hz at 32000 bit/s and HiFi uses 44100 Hz at 96000 bit/s. On an exception
        /// it reports the error and returns false, with mRecorder still set.
        /// </summary>
        public override bool Initialize(string aFilename, Quality aQuality, RecordProgress aOnProgress = null)
        {
            exc.Assert(mRecorder == null);
            if (!base.Initialize(aFilename, aQuality, aOnProgress)) return false;

            mRecorder = new MediaRecorder();
            try
            {
                mRecorder.SetAudioSource(AudioSource.Mic);
                mRecorder.SetOutputFormat(OutputFormat.Mpeg4);
                mRecorder.SetAudioEncoder(AudioEncoder.Aac);
                mRecorder.SetAudioChannels(1);
                mRecorder.SetOutputFile(aFilename);
                switch(aQuality)
                {
                    case Quality.LoFi:
                        mRecorder.SetAudioSamplingRate(11025);
                        mRecorder.SetAudioEncodingBitRate(32000);
                        break;
                    case Quality.HiFi:
                        mRecorder.SetAudioSamplingRate(44100);
                        mRecorder.SetAudioEncodingBitRate(96000);
                        break;
                    default:
                        exc.Assert(false);
                        break;
                }
                mRecorder.Prepare();
                return true;
            }
            catch(Exception e)
            {
                exc.ReportException(e);
            }
            return false;
        }

        public override void Release()
        {
            base.Release();
            if (mRecorder != null)
            {
                mRecorder.Release();
                mRecorder = null;
            }
        }

        /// <summary>
        /// Capture starts before the base timer, so ticks never begin if the recorder's Start
        /// throws. When no recorder exists, only the timer runs.
        /// </summary>
        public override bool Start()
        {
            if(mRecorder != null)
            {
                try
                {
                    mRecorder.Start();
                }
                catch (Exception e)
                {
                    exc.ReportException(e);
                    return false;
                }
            }
            if(!base.Start()) return false;
            return true;
        }

        public override void Stop()
        {
            base.Stop();
            if (mRecorder != null)
            {
                try
                {
                    mRecorder.Stop();
                }
                catch (Exception e)
                {
                    exc.ReportException(e);
                }
            }
        }
    }
}

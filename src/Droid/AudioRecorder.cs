/*
 * Abstract base for audio recorders that owns the optional elapsed-time reporting shared by its
 * subclasses. Subclasses override Initialize, Start, Stop and Release to drive their own capture
 * device, and call the base version. The base stores the callback, enables or disables a 100 ms
 * System.Timers.Timer, and disposes that timer.
 */
using System;
using System.Timers;
using Android.Content;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
    public abstract class AudioRecorder
    {
        public delegate void RecordProgress(int aPosMS);

        private const int UpdateIntervalMS = 100;

        private Timer mUpdateTimer;
        private int mElapsedTimeMS;
        private RecordProgress mOnUpdateProgress;

        public enum Quality
        {
            LoFi,
            HiFi
        }

        public AudioRecorder()
        {
            mUpdateTimer = null;
            mElapsedTimeMS = 0;
            mOnUpdateProgress = null;
        }

        public virtual bool Initialize(String aFilename, Quality aQuality, RecordProgress aOnProgress = null)
        {
            mOnUpdateProgress = aOnProgress;
            return true;
        }

        public virtual void Release()
        {
            if(mUpdateTimer != null)
            {
                mUpdateTimer.Dispose();
                mUpdateTimer = null;
            }
        }

        public virtual bool Start()
        {
            if(mOnUpdateProgress != null)
            {
                mUpdateTimer = new Timer();
                mUpdateTimer.Interval = 100;
                mUpdateTimer.Elapsed += OnUpdateTimer;
                mUpdateTimer.Enabled = true;
            }
            return true;
        }


        public virtual void Stop()
        {
            if (mUpdateTimer != null)
            {
                mUpdateTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Elapsed time is counted rather than measured: each tick adds 100 ms, so after five ticks
        /// the callback receives 500. A tick that arrives late still adds only 100.
        /// </summary>
        private void OnUpdateTimer(object aSource, ElapsedEventArgs aArgs)
        {
            if (mOnUpdateProgress != null)
            {
                mElapsedTimeMS += UpdateIntervalMS;
                mOnUpdateProgress(mElapsedTimeMS);
            }
        }
    }
}

/*
 * Plays one audio file through an Android MediaPlayer, with optional callbacks for position
 * updates and for the end of playback. Initialize must run first to create and prepare the player.
 * Start, Pause and Stop do nothing while no player exists. Release frees both the player and the
 * progress timer, which clears mPlayer so Initialize passes its assert again. Position updates
 * come from a System.Timers.Timer firing every 100 ms, which reports the player's current position
 * in milliseconds. Exceptions from the media calls go to exc.ReportException instead of
 * propagating.
 */
using System;
using System.Timers;
using WelvaZo.Core;
using Android.Media;

namespace WelvaZo.Droid
{
    public class AudioPlayer
    {
        private MediaPlayer mPlayer;
        private Timer mUpdateTimer;
        private PlaybackProgress mOnUpdateProgress;
        private PlaybackComplete mOnComplete;

        public delegate void PlaybackProgress(int aPosMS);
        public delegate void PlaybackComplete();

        public AudioPlayer()
        {
            mPlayer = null;
            mOnComplete = null;
            mOnUpdateProgress = null;
        }

        /// <summary>
        /// Stores both callbacks, then creates the player, sets the file and calls the synchronous
        /// Prepare, so Start can begin playing at once. Returns false if any step throws; the
        /// created MediaPlayer stays in mPlayer, so Release must run before another Initialize.
        /// </summary>
        public bool Initialize(string aFilename, PlaybackProgress aOnProgress = null, PlaybackComplete aOnComplete = null)
        {
            mOnUpdateProgress = aOnProgress;
            mOnComplete = aOnComplete;
            exc.Assert(mPlayer == null);
            mPlayer = new MediaPlayer();
            try
            {
                mPlayer.SetDataSource(aFilename);
                mPlayer.Prepare();
                mPlayer.Completion += OnPlayComplete;
                return true;
            }
            catch (Exception e)
            {
                exc.ReportException(e);
            }
            return false;
        }

        public void Release()
        {
            if(mUpdateTimer != null)
            {
                mUpdateTimer.Dispose();
                mUpdateTimer = null;
            }
            if (mPlayer != null)
            {
                mPlayer.Release();
                mPlayer = null;
            }
        }

        /// <summary>
        /// Returns true without playing when no player exists; only an exception from
        /// MediaPlayer.Start returns false. A timer is created and enabled only when a progress
        /// callback was supplied.
        /// </summary>
        public bool Start()
        {
            if (mPlayer != null)
            {
                try
                {
                    mPlayer.Start();
                }
                catch (Exception e)
                {
                    exc.ReportException(e);
                    return false;
                }
                if(mOnUpdateProgress != null)
                {
                    mUpdateTimer = new Timer();
                    mUpdateTimer.Interval = 100;
                    mUpdateTimer.Elapsed += OnUpdateTimer;
                }
                if (mUpdateTimer != null)
                {
                    mUpdateTimer.Enabled = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Disables the progress timer as well, so no position updates arrive while playback is
        /// paused.
        /// </summary>
        public void Pause()
        {
            if(mPlayer != null)
            {
                try
                {
                    mPlayer.Pause();
                }
                catch(Exception e)
                {
                    exc.ReportException(e);
                }
                if (mUpdateTimer != null)
                {
                    mUpdateTimer.Enabled = false;
                }
            }
        }

        public void Stop()
        {
            if(mPlayer != null)
            {
                if (mUpdateTimer != null)
                {
                    mUpdateTimer.Enabled = false;
                }
                try
                {
                    mPlayer.Stop();
                }
                catch (Exception e)
                {
                    exc.ReportException(e);
                }
            }
        }

        private void OnPlayComplete(object aSender, EventArgs aArgs)
        {
            if(mOnComplete != null)
            {
                mOnComplete();
            }
        }
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, so the
        /// progress callback must marshal any view updates itself.
        /// </summary>
        private void OnUpdateTimer(object aSource, ElapsedEventArgs aArgs)
        {
            if(mOnUpdateProgress != null)
            {
                mOnUpdateProgress(mPlayer.CurrentPosition);
            }
        }
    }
}

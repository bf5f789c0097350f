/*
 * Shows a progress popup for long-running work that reports through IProgressReporter. The worker
 * thread only updates fields through SetRange, SetProgress and IncrementProgress; a timer fires
 * every 50 ms and, on the UI thread, turns them into a 0 to 100 percentage for the bar. The popup
 * is placed at creation but stays invisible until 250 ms have passed, so short tasks finish
 * without it ever appearing. The Cancel button only raises a flag that the worker polls through
 * IsCancelRequested, and Close is the way to remove the window.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using WelvaZo.Core;
using Color = Android.Graphics.Color;

namespace WelvaZo.Droid {

    // -----------------

    public class ProgressReporterView : PopupWindow, IProgressReporter
    {
        const int        HiddenDurationMS = 1000 / 4;      // Must be at least 250 ms to hide.
        /// <summary>
        /// Timer period giving 20 refreshes per second.
        /// </summary>
        const int        UpdateIntervalMS = 1000 / 20;
        
        private TextView     mTitleTextView;
        private ProgressBar  mProgressBar;
        private long         mRangeMin;
        private long         mRangeMax;
        private long         mProgress;
        private bool         mCancelRequested;
        private System.Timers.Timer    mUpdateTimer;
        /// <summary>
        /// TickCount at construction; OnUpdate compares against it to decide when to reveal the
        /// popup.
        /// </summary>
        private int          mStartTimeMS;
        /// <summary>
        /// Tracks visibility so OnUpdate skips bar updates while hidden.
        /// </summary>
        private bool         mIsShowing;

        //--------------------
        
        public ProgressReporterView() : base()
        {
            mRangeMin        = 0;
            // Default range of 0 to 100 until SetRange is called.
            mRangeMax        = 100;
            mProgress        = 0;
            mCancelRequested = false;

            LayoutInflater  LayoutInflater = (LayoutInflater) MainActivity.Instance.GetSystemService ( Context.LayoutInflaterService );
            exc.Assert ( LayoutInflater != null );

            View View = LayoutInflater.Inflate ( Resource.Layout.ProgressReporterView, null );
            this.ContentView = View;

            this.Width  = ViewGroup.LayoutParams.WrapContent;
            this.Height = ViewGroup.LayoutParams.WrapContent;
            this.Focusable = true;
            this.SetBackgroundDrawable ( new ColorDrawable ( Color.Transparent ) );

            mTitleTextView = ContentView.FindViewById<TextView> ( Resource.Id.PRTitle );
            mTitleTextView.Gravity = GravityFlags.CenterHorizontal;
            mTitleTextView.Text    = "";
            mTitleTextView.SetBackgroundColor ( AppPalette.PopupHeaderBackground );
            mTitleTextView.SetTextColor      ( AppPalette.PopupHeaderText );

            mProgressBar   = ContentView.FindViewById<ProgressBar> ( Resource.Id.PRProgressBar );
            mProgressBar.ScaleY = 4.0f;      
            // The bar always works in percent; OnUpdate scales the progress into 0 to 100.
            mProgressBar.Max      = 100;
            mProgressBar.Progress = 0;

            View CancelButton = ContentView.FindViewById<Button> ( Resource.Id.PRCancelButton );
            CancelButton.SetBackgroundColor ( AppPalette.ButtonBackground );
            CancelButton.Click += new EventHandler ( OnCancel );

            // Put the window in the layout (hidden) so we can get it's width and height
            ShowAtLocation ( MainActivity.Instance.GetLayoutRoot(), GravityFlags.Center, 0, 0 );   
            Hide();

            // Create the update timer.
            mStartTimeMS = System.Environment.TickCount;
            mUpdateTimer = new System.Timers.Timer ();
            mUpdateTimer.Elapsed  += new System.Timers.ElapsedEventHandler ( OnUpdate );
            mUpdateTimer.Interval  = UpdateIntervalMS;
            mUpdateTimer.Enabled   = true;
        }


        //--------------------

        public void SetTitle ( string aTitle )
        {
            MainActivity.Instance.RunOnUiThread ( () => 
            {
                mTitleTextView.Text = aTitle;
            });
        }

        //--------------------

        public void SetRange ( long aMin, long aMax )
        {
            mRangeMin = aMin;
            mRangeMax = aMax;
            // Resetting to aMin makes the bar start at 0 percent for the new range.
            SetProgress ( aMin );
        }

        //--------------------

        public void SetProgress ( long aProgress )
        {
            mProgress = aProgress;
        }

        //--------------------

        public void IncrementProgress ( long aIncrement )
        {
            mProgress += aIncrement;
        }

        //--------------------
        
        public bool IsCancelRequested()
        {
            return mCancelRequested;
        }
            
        //--------------------

        public void Close ()
        {
            // Stops further timer ticks, then removes the window on the UI thread through the base
            // Dismiss.
            mUpdateTimer.Stop();
            MainActivity.Instance.RunOnUiThread ( () => 
            {
                base.Dismiss();
            });
        }

        /// <summary>
        /// Overriding makes any call to Dismiss on this object do nothing, so only Close removes
        /// the window.
        /// </summary>
        public override void Dismiss ()
        {
            // Do nothing since "Close" is the real dismiss that code outside of this class can use.
        }

        //--------------------

        private void OnCancel ( object aSender, System.EventArgs aArgs )
        {
            // Only a flag; the work keeps running until its own loop checks IsCancelRequested.
            mCancelRequested = true;
        }

        //--------------------

        private void OnUpdate ( Object aSource, System.Timers.ElapsedEventArgs aArgs )
        {
            MainActivity.Instance.RunOnUiThread ( () => 
            {
                  // If we have been open for a while, then show the progress view.
                  if ( !mIsShowing && System.Environment.TickCount - mStartTimeMS >= HiddenDurationMS )
                    Show();

                // Dont update if we are not showing.
                if ( mIsShowing )
                { 
                    // Fraction of the range covered: a range of 0 to 40 with progress 10 gives 100
                    // * 10 / 40 = 25. Results are clamped to 0 to 100.
                    int     Value = (int) ( 100.0f * ( mProgress - mRangeMin ) / ( mRangeMax - mRangeMin ));
                    if ( Value < 0 )
                        Value = 0;
                    if ( Value > 100 )
                        Value = 100;

                    mProgressBar.Progress = Value;
                }
            });
        }

        //--------------------

        private void Show ()
        {
            mIsShowing = true;
            ContentView.Visibility = ViewStates.Visible;
        }

        //--------------------

        private void Hide ()
        {
            mIsShowing = false;
            ContentView.Visibility = ViewStates.Invisible;
        }
    }
}

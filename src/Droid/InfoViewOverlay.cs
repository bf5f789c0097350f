/*
 * Shows a rounded, padded text label that floats over the main layout and starts out hidden.
 * Callers supply lines through SetText and a corner through SetLocation. Those two methods and
 * Show all call Update, which does nothing while the view is hidden. When the view is visible,
 * Update rebuilds the text from the lines using mMaxLineLen, measures the view and positions it
 * relative to the parent layout and toolbar. Hide only changes visibility, so any text or location
 * set while hidden is applied on the next Show.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;
using static WelvaZo.Core.Configuration;

namespace WelvaZo.Droid
{
    public class InfoViewOverlay : TextView
    {
        public InfoViewOverlay (ViewLocation aLocation, int aMaxLineLen) : base (MainActivity.Instance)
        {
            this.mLocation = aLocation;
            mMaxLineLen = aMaxLineLen;

            // default to not showing the dialog
            this.Visibility = ViewStates.Invisible;

            // A null list makes Update show empty text until SetText supplies lines.
            mLines = null;

            // Set the background color to what we need
            GradientDrawable viewBackground = new GradientDrawable ();
            viewBackground.SetCornerRadius (16);
            viewBackground.SetColor (AppPalette.ViewOverlayBackground);
            this.Background = viewBackground;

            Gravity = GravityFlags.CenterHorizontal;

            // Field initializers run before the constructor body, so mTextMargin is already 10
            // here.
            SetPadding (mTextMargin, mTextMargin, mTextMargin, mTextMargin);
        }

        public ViewLocation GetLocation ()
        {
            return mLocation;
        }

        public void SetLocation (ViewLocation aLocation)
        {
            // Passing the current location skips Update, so nothing is re-measured.
            if (aLocation != mLocation)
            {
                mLocation = aLocation;
                Update ();
            }
        }
    
        public void SetText (AttributedStringList aLines)
        {
            // Passing null clears the text the next time Update runs while visible.
            mLines = aLines;
            Update ();
        }

        public bool IsShowing ()
        {
            return Visibility == ViewStates.Visible;
        }

        public void Show ()
        {
            if (!IsShowing ())
            {
                // Visibility must become Visible before Update, because Update returns early while
                // the view is hidden.
                this.Visibility = ViewStates.Visible;
                Update ();
            }
        }

        public void Hide ()
        {
            this.Visibility = ViewStates.Invisible;
        }

        public int GetMaxLineLength ()
        {
            return mMaxLineLen;
        }

        public int GetMaxViewableLineLength ()
        {
            // create a dummy TextView and set its typeface to the size we'll use in the menu
            TextView textView    = new TextView(MainActivity.Instance);
            // Averages the width of a 100-character digit string. For example, a measured width of
            // 1000 px gives 10 px per character, so a 1080 px main view returns 108.
            textView.Text        = "0123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789";
            textView.Measure (0, 0);
            float    charWidthPixels = textView.MeasuredWidth / (float)textView.Text.Length;

            // now return how many of those characters will fit across the screen
            return (int)(MainActivity.Instance.MainView.Width / charWidthPixels);
        }

        private void Update ()
        {
            // only do this if we're showing
            if (IsShowing ())
            {
                // first update the text
                if (mLines == null)
                {
                    Text = "";
                }
                else
                {
                    var spannableString = AttributedString.ToSpannableString(mLines.GetSingleString (true, mMaxLineLen, true)); // don't insert space between the title and text since we'll
                                                                                                                                // break on the "="
                    SetText(spannableString, BufferType.Spannable);
                }

                // now get the metrics we need
                View     parent            = MainActivity.Instance.FindViewById<RelativeLayout>(Resource.Id.RelativeLayout1);
                int      parentWidth       = parent.Width;
                int      parentHeight      = parent.Height;
                int      toolbarHeight     = MainActivity.Instance.FindViewById<View>(Resource.Id.MainMenu).Height;
                // Measure(0, 0) uses unspecified measure specs, so MeasuredWidth and
                // MeasuredHeight give the new text's natural size before any layout pass.
                Measure (0, 0);
                int      localWidth          = MeasuredWidth;
                int      localHeight         = MeasuredHeight;

                // finally set the location based on the input preferences
                switch (mLocation)
                {
                    // Top positions sit one mLabelMargin below the toolbar.
                    case ViewLocation.TopLeft:      SetX (mLabelMargin);
                                                    SetY (toolbarHeight + mLabelMargin);
                                                    break;

                    // Centers horizontally. For example, a 1080 px parent and a 400 px view give X
                    // = 340.
                    case ViewLocation.TopCenter:    SetX ((parentWidth - localWidth) / 2);
                                                    SetY (toolbarHeight + mLabelMargin);
                                                    break;

                    case ViewLocation.TopRight:     SetX (parentWidth - localWidth - mLabelMargin);
                                                    SetY (toolbarHeight + mLabelMargin);
                                                    break;

                    case ViewLocation.BottomLeft:   SetX (mLabelMargin);
                                                    // Bottom positions also subtract the toolbar height.
                                                    // For example, a 1920 px parent, a 200 px view, a
                                                    // 150 px toolbar and a 10 px margin give Y = 1560.
                                                    SetY (parentHeight - localHeight - toolbarHeight - mLabelMargin);
                                                    break;

                    case ViewLocation.BottomCenter: SetX ((parentWidth - localWidth) / 2);
                                                    SetY (parentHeight - localHeight - toolbarHeight - mLabelMargin);
                                                    break;

                    case ViewLocation.BottomRight:  SetX (parentWidth - localWidth - mLabelMargin);
                                                    SetY (parentHeight - localHeight - toolbarHeight - mLabelMargin);
                                                    break;

                    // An unlisted location fails the assert and leaves the view where it was.
                    default:                        exc.Assert (false);
                                                    break;
                }
            }
        }

        private readonly int                    mTextMargin = 10; // this determines how close the text comes to the edge of the drawn background
        private readonly int                    mLabelMargin = 10; // this determines how close the background comes to the edge of the screen
        /// <summary>
        /// Read only by Update to choose the corner.
        /// </summary>
        private          ViewLocation           mLocation;
        private          AttributedStringList   mLines;
        /// <summary>
        /// Fixed at construction; it is passed to GetSingleString and returned by GetMaxLineLength.
        /// </summary>
        private          int                    mMaxLineLen;
    }
}

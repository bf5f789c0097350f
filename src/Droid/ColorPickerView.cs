/*
 * Shows a popup for picking a color in HSL space. A nested hue/saturation square sets hue and
 * saturation, a seek bar sets lightness, and a swatch with H/S/L/R/G/B labels shows the result.
 * One HSLColor field holds the current color. A square pick replaces it, and a slider move changes
 * its lightness in place; both then refresh the display through UpdateColorControls. The square
 * can only take a color after its first layout: its OnLayout draws the image, then calls back into
 * the popup, which places the cursor from the current color. OK reports the color through the
 * PickComplete delegate, Cancel reports a default color, and both dismiss the popup.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

using WelvaZo.Core;
using Bitmap = Android.Graphics.Bitmap;

namespace WelvaZo.Droid
{
    class ColorPickerView : PopupWindow
    {
        /// <summary>
        /// Receives the outcome when the popup closes; the color only carries a value for eOK,
        /// since cancel passes a default Core.Color.
        /// </summary>
        public delegate void PickComplete(ReturnCode aCode, Core.Color aColor);
        /// <summary>
        /// OK has the same value as eOK, so either name compares equal.
        /// </summary>
        public enum ReturnCode { eOK, eCancel, OK = eOK }

        /// <summary>
        /// The hue/saturation cursor is not placed here, because the nested view has no size until
        /// its first layout, which then calls OnHueSaturationLayout.
        /// </summary>
        public ColorPickerView(Core.Color aColor, PickComplete aPickComplete) : 
                base(MainActivity.Instance)
        {
            mColorHSL = new HSLColor(aColor);
            mPickComplete = aPickComplete;

            LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(inflater != null);

            View contentView = inflater.Inflate(Resource.Layout.colorpicker, null);
            ContentView = contentView;
            Width = WindowManagerLayoutParams.WrapContent;
            Height = WindowManagerLayoutParams.WrapContent;
            //    Focusable must be true or scrolling sliders is not allowed
            Focusable = true;

            //    Set all the appropriate colors and strings
            SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            contentView.FindViewById<LinearLayout>(Resource.Id.color_picker_border).SetBackgroundColor(AppPalette.ViewBackground);

            contentView.FindViewById<View>(Resource.Id.color_picker_select_frame).SetBackgroundColor(AppPalette.ToolBarBackground);

            TextView titleTextView = contentView.FindViewById<TextView>(Resource.Id.color_picker_title);
            titleTextView.SetBackgroundColor(AppPalette.ToolBarBackground);
            titleTextView.SetTextColor(AppPalette.ToolBarTextColor);
            titleTextView.Text = Localization.GetString("select_color");

            Button okButton = contentView.FindViewById<Button>(Resource.Id.color_picker_ok);
            okButton.SetBackgroundColor(AppPalette.ButtonBackground);
            okButton.SetTextColor(AppPalette.ToolBarTextColor);
            okButton.Click += OnOK;

            Button cancelButton = contentView.FindViewById<Button>(Resource.Id.color_picker_cancel);
            cancelButton.SetBackgroundColor(AppPalette.ButtonBackground);
            cancelButton.SetTextColor(AppPalette.ToolBarTextColor);
            cancelButton.Click += OnCancel;

            FrameLayout hueSaturationBorder = contentView.FindViewById<FrameLayout>(Resource.Id.colorpick_huesaturation_border);
            hueSaturationBorder.SetBackgroundColor (Android.Graphics.Color.Black);

            mImageHueSaturation = contentView.FindViewById<HueSaturationSelectView>(Resource.Id.color_picker_huesaturation);
            // Must come before the nested view's first layout, since OnLayout asserts mParentView
            // is set and calls back into it; this also adds the cursor overlay to the square's
            // border frame.
            mImageHueSaturation.SetParentView(this);

            FrameLayout lightnessBorder = contentView.FindViewById<FrameLayout>(Resource.Id.colorpick_lightness_border);
            lightnessBorder.SetBackgroundColor (Android.Graphics.Color.Black);

            mImageLightnessColor = contentView.FindViewById<ImageView>(Resource.Id.color_picker_lightness_strip);
            mImageLightnessColor.SetScaleType (ImageView.ScaleType.FitXy);

            // No strip bitmap exists yet; SetLightnessColorImage checks for null before recycling
            // the old one.
            mLightnessColorBitmap = null;

            mSliderLightness = contentView.FindViewById<SeekBar>(Resource.Id.color_picker_slider_lightness);
            // Progress 0..255 stands for lightness 0..1, e.g. lightness 0.5 gives 127.5, truncated
            // to 127.
            mSliderLightness.Max = 255;
            mSliderLightness.Progress = (int)(255.0 * mColorHSL.Lightness);
            // Subscribed after Progress is set, so the initial assignment is not handled as a user
            // change.
            mSliderLightness.ProgressChanged += OnLightnessChange;

            FrameLayout colorBorder = contentView.FindViewById<FrameLayout>(Resource.Id.color_picker_color_border);
            colorBorder.SetBackgroundColor(Android.Graphics.Color.Black);

            mImageColor = contentView.FindViewById<ImageView>(Resource.Id.color_picker_show_color);
            mTextH = contentView.FindViewById<TextView>(Resource.Id.color_picker_h);
            mTextH.SetTextColor(AppPalette.ViewText);
            mTextS = contentView.FindViewById<TextView>(Resource.Id.color_picker_s);
            mTextS.SetTextColor(AppPalette.ViewText);
            mTextL = contentView.FindViewById<TextView>(Resource.Id.color_picker_l);
            mTextL.SetTextColor(AppPalette.ViewText);
            mTextR = contentView.FindViewById<TextView>(Resource.Id.color_picker_r);
            mTextR.SetTextColor(AppPalette.ViewText);
            mTextG = contentView.FindViewById<TextView>(Resource.Id.color_picker_g);
            mTextG.SetTextColor(AppPalette.ViewText);
            mTextB = contentView.FindViewById<TextView>(Resource.Id.color_picker_b);
            mTextB.SetTextColor(AppPalette.ViewText);

            // True so the lightness strip is built for the starting hue and saturation.
            UpdateColorControls(true);

            Map.UsageTracker.ReportPageView("ColorPickerView");
        }

        /// <summary>
        /// Called by the nested view once its size is known; SetColor moves the cursor without
        /// notifying back, so this does not loop into OnHueSaturationSelect.
        /// </summary>
        void  OnHueSaturationLayout()
        {
            mImageHueSaturation.SetColor(mColorHSL);
        }

        /// <summary>
        /// The square always reports lightness 0.5, so it is replaced by the slider value, keeping
        /// the slider as the source of lightness; hue or saturation changed, so the strip is
        /// rebuilt.
        /// </summary>
        void OnHueSaturationSelect(HSLColor aColor)
        {
            mColorHSL = aColor;
            mColorHSL.Lightness = mSliderLightness.Progress / 255.0;

            UpdateColorControls(true);
        }

        /// <summary>
        /// Only lightness changed, and the strip depends only on hue and saturation, so it is not
        /// rebuilt.
        /// </summary>
        void OnLightnessChange(object aSender, SeekBar.ProgressChangedEventArgs aArgs)
        {
            mColorHSL.Lightness = mSliderLightness.Progress / 255.0;

            UpdateColorControls(false);
        }

        /// <summary>
        /// Refreshes the swatch and all six labels from mColorHSL; pass true only when hue or
        /// saturation changed, because that rebuilds the strip bitmap.
        /// </summary>
        void UpdateColorControls(bool aUpdateLightnessColor)
        {
            Core.Color fullColor = mColorHSL.Color;
            mImageColor.SetBackgroundColor(new Android.Graphics.Color(fullColor.R, fullColor.G, fullColor.B));

            // Hue 0..360 is scaled to 0..255 for display, e.g. hue 180 gives 127.5, shown as 127.
            byte hDisplay = (byte)(255.0 * mColorHSL.Hue / 360.0);
            mTextH.Text = string.Format("H: {0,3}", hDisplay);

            // Saturation and lightness are fractions 0..1 scaled to 0..255 for display, e.g. 0.5
            // shows as 127.
            byte sDisplay = (byte)(255.0 * mColorHSL.Saturation);
            mTextS.Text = string.Format("S: {0,3}", sDisplay);

            byte lDisplay = (byte)(255.0 * mColorHSL.Lightness);
            mTextL.Text = string.Format("L: {0,3}", lDisplay);

            mTextR.Text = string.Format("R: {0,3}", fullColor.R);
            mTextG.Text = string.Format("G: {0,3}", fullColor.G);
            mTextB.Text = string.Format("B: {0,3}", fullColor.B);

            if (aUpdateLightnessColor)
            {
                SetLightnessColorImage();
            }
        }

        /// <summary>
        /// Builds an 8×128 vertical gradient of the current hue and saturation, lightest at the
        /// top; the FitXy scale type set in the constructor stretches it to the strip's size.
        /// </summary>
        void SetLightnessColorImage()
        {
            int width = 8;
            int height = 128;
            //    Color is full lightness color for this hue and saturation
            HSLColor color = new HSLColor(mColorHSL.Hue, mColorHSL.Saturation, 0.5);
            GraphicsContextAndroid context = new GraphicsContextAndroid(width, height);

            for (int row = 0; row < height; row++)
            {
                // Row 0 gives lightness 1.0, row 127 gives 0.0, and row 64 gives 1 - 64/127, about
                // 0.496.
                color.Lightness = 1.0 - (double) row / (double) (height - 1);

                for (int column = 0; column < width; column++)
                {
                    context.SetPixel(column, row, color.Color);
                }
            }

            Bitmap androidBitmap = context.ToAndroidGraphicsBitmap();
            context.Dispose();

            // The new bitmap is installed before the old one is recycled, so the image view never
            // shows a recycled bitmap.
            mImageLightnessColor.SetImageBitmap(androidBitmap);
    
            if (mLightnessColorBitmap != null)
            {
                mLightnessColorBitmap.Recycle();
                mLightnessColorBitmap.Dispose();
                mLightnessColorBitmap = null;
            }

            // Kept so the next rebuild can recycle it.
            mLightnessColorBitmap = androidBitmap;
        }

        /// <summary>
        /// Reports the current color, including the slider's lightness.
        /// </summary>
        void OnOK (object aSender, EventArgs aArgs)
        {
            if (mPickComplete != null)
            {
                mPickComplete(ReturnCode.eOK, mColorHSL.Color);
            }

            Dismiss();
        }

        /// <summary>
        /// Callers must check the code, because the color passed on cancel is only a default value.
        /// </summary>
        void OnCancel (object aSender, EventArgs aArgs)
        {
            if (mPickComplete != null)
            {
                mPickComplete(ReturnCode.eCancel, new Core.Color());
            }

            Dismiss();
        }

        /// <summary>
        /// Shows hue along x (0 to 360, left to right) and saturation along y (1 at top, 0 at
        /// bottom) at lightness 0.5. Taps and drags move a cursor held in view pixels, and the
        /// picked color is sent to the parent.
        /// </summary>
        class HueSaturationSelectView : ImageView
        {
            public  HueSaturationSelectView(Context aContext)
                    : base (aContext)
            {
                //    Contructor gets called in the regular Add/RemoveView()
                //    routines, but doesn't seem to work for AttachedToWindow()
                //    routines which somehow stop getting called. So DIY.
                Init(aContext);
            }

            /// <summary>
            /// This is the constructor the layout inflater uses when it builds the view from XML.
            /// </summary>
            public HueSaturationSelectView(Context aContext, IAttributeSet aAttrs) 
                    : base (aContext, aAttrs)
            {
                Init(aContext);
            }

            public HueSaturationSelectView(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) 
                    : base (aContext, aAttrs, aDefStyleAttr)
            {
                Init(aContext);
            }

            /// <summary>
            /// The overlay goes into the border frame, alongside this view, so it can draw over the
            /// image; the overlay can only have one parent, so call this once per view.
            /// </summary>
            public void SetParentView(ColorPickerView aParentView)
            {
                mParentView = aParentView;

                mParentView.ContentView.FindViewById<FrameLayout>(Resource.Id.colorpick_huesaturation_border).AddView(mCursorOverlay);
            }

            /// <summary>
            /// Inverse of the mapping in OnCursorPosChange, e.g. hue 90 and saturation 1 in a
            /// 128-pixel view give x = 0.25 × 127 = 31.75 and y = 0.
            /// </summary>
            public void SetColor(HSLColor aColor)
            {
                if (!mIsLayoutValid)
                {
                    exc.Assert(false);
                    return;
                }

                double hueFract = aColor.Hue / 360.0;
                double saturationFract = 1.0 - aColor.Saturation;

                mCursorPos.X = hueFract * (Width - 1);
                mCursorPos.Y = saturationFract * (Height - 1);

                // False because the parent already holds this color, so echoing it back is not
                // needed.
                OnCursorPosChange(false);
            }

            /// <summary>
            /// Gesture scroll distances are the previous position minus the current one, so
            /// subtracting them makes the cursor follow the finger.
            /// </summary>
            public void OnScroll(float aDeltaX, float aDeltaY)
            {
                mCursorPos.X -= aDeltaX;
                mCursorPos.Y -= aDeltaY;

                OnCursorPosChange(true);
            }

            /// <summary>
            /// Tap coordinates come from MotionEvent.GetX/GetY and are relative to this view, so
            /// they match the cursor's frame.
            /// </summary>
            public void OnSingleTap(Point2Dd aScreenPos)
            {
                mCursorPos.X = aScreenPos.X;
                mCursorPos.Y = aScreenPos.Y;

                OnCursorPosChange(true);
            }

            /// <summary>
            /// All touch handling goes through the gesture detector and its listener below.
            /// </summary>
            public override bool OnTouchEvent(MotionEvent aMotionEvent)
            {
                return mGestureDetector.OnTouchEvent(aMotionEvent);
            }

            /// <summary>
            /// Runs on every layout pass. It redraws the square, resets the cursor, and asks the
            /// parent to place the cursor from its current color.
            /// </summary>
            protected override void OnLayout(bool aChanged, int aLeft, int aTop, int aRight, int aBottom)
            {
                base.OnLayout(aChanged, aLeft, aTop, aRight, aBottom);

                // The bitmap resolution is fixed, separate from Width and Height, which are used
                // for cursor math.
                mImageWidth = 128;
                mImageHeight = 128;
                mIsLayoutValid = true;

                DrawHueSaturationImage();

                //    Start at H = 0, S = 1
                mCursorPos.X = 0;
                mCursorPos.Y = Height - 1;

                exc.Assert(mParentView != null);
                mParentView.OnHueSaturationLayout();
            }

            /// <summary>
            /// Shared by all three constructors.
            /// </summary>
            void Init(Context aContext)
            {
                mParentView = null;
                mIsLayoutValid = false;

                mImageWidth = 0;
                mImageHeight = 0;
               
                mGestureDetector = new GestureDetector(aContext, new PixelSelectImageViewGestureListener(this));

                mCursorPos = new Point2Dd();
                mCursorOverlay = new CursorOverlay(aContext);
            }

            /// <summary>
            /// Column 0 gives hue 0 and column 127 gives hue 360; row 0 gives saturation 1 and row
            /// 127 gives saturation 0.
            /// </summary>
            void DrawHueSaturationImage()
            {
                if (!mIsLayoutValid)
                {
                    exc.Assert(false);
                    return;
                }

                GraphicsContextAndroid context = new GraphicsContextAndroid(mImageWidth, mImageHeight);

                for (int row = 0; row < mImageHeight; row++)
                {
                    for (int column = 0; column < mImageWidth; column++)
                    {
                        double hueFract = (double) column / (double) (mImageWidth - 1);
                        double saturationFract = (double) row / (double) (mImageHeight - 1);

                        double color_H = 360.0 * hueFract;
                        double color_S = 1.0 - saturationFract;
                        double color_L = 0.5;

                        HSLColor color = new HSLColor(color_H, color_S, color_L);
                        context.SetPixel(column, row, color.Color);
                    }
                }

                Bitmap androidBitmap = context.ToAndroidGraphicsBitmap();
                context.Dispose();

                SetImageBitmap(androidBitmap);
            }

            /// <summary>
            /// Clamps the cursor to [0, Width-1] × [0, Height-1], e.g. X = -5 becomes 0, then
            /// converts the position to a color at lightness 0.5, which the parent replaces with
            /// the slider value.
            /// </summary>
            void OnCursorPosChange(bool aNotifyParent)
            {
                if (!mIsLayoutValid)
                {
                    exc.Assert(false);
                    return;
                }

                if (mCursorPos.X < 0.0)
                {
                    mCursorPos.X = 0.0;
                }
                else if (mCursorPos.X >= Width)
                {
                    mCursorPos.X = Width - 1;
                }

                if (mCursorPos.Y < 0.0)
                {
                    mCursorPos.Y = 0.0;
                }
                else if (mCursorPos.Y >= Height)
                {
                    mCursorPos.Y = Height - 1;
                }

                mCursorOverlay.SetPosition(mCursorPos);

                double hueFract = mCursorPos.X / (Width - 1);
                double saturationFract = mCursorPos.Y / (Height - 1);

                double color_H = 360.0 * hueFract;
                double color_S = 1.0 - saturationFract;
                double color_L = 0.5;

                HSLColor color = new HSLColor(color_H, color_S, color_L);

                // Only user gestures notify the parent; SetColor passes false.
                if (aNotifyParent)
                {
                    mParentView.OnHueSaturationSelect(color);
                }
            }

            //    Pseudo-view that shows a circle around where the user
            //    is selecting a color
            class CursorOverlay : RelativeLayout
            {
                /// <summary>
                /// Holds a single ImageView showing the cursor drawable.
                /// </summary>
                public CursorOverlay(Context aContext)
                    : base(aContext)
                {
                    ImageView cursorImageView = new ImageView(aContext);
                    Bitmap cursorImage = BitmapFactory.DecodeResource(MainActivity.Instance.Resources,
                                                                      Resource.Drawable.color_picker_hs_cursor);
                    cursorImageView.SetImageBitmap(cursorImage);
                    AddView(cursorImageView);
                }

                //    Position with center at the specified position
                public void SetPosition(Point2Dd aPos)
                {
                    // A zero measure spec means unspecified, so this gives the cursor's natural
                    // size for centering.
                    Measure(0, 0);
                    int width = this.MeasuredWidth;
                    int height = this.MeasuredHeight;

                    // Integer halving, e.g. a 21-pixel cursor at x 50 is placed at 50 - 10 = 40.
                    float x = (float)aPos.X - width / 2; 
                    float y = (float)aPos.Y - height / 2; 

                    SetX(x);
                    SetY(y);
                }
            }

            //    OnTouch event implementation
            class PixelSelectImageViewGestureListener : GestureDetector.SimpleOnGestureListener
            {
                HueSaturationSelectView mView;

                public PixelSelectImageViewGestureListener(HueSaturationSelectView aView)
                {
                    mView = aView;
                }

                /// <summary>
                /// Returning true claims the gesture, so the detector goes on to deliver scroll and
                /// tap callbacks.
                /// </summary>
                public override bool OnDown(MotionEvent aMotionEvent)
                {
                    return true;
                }

                public override bool OnScroll(MotionEvent aMotionEvent1, MotionEvent aMotionEvent2, float aDistanceX, float aDistanceY)
                {
                    mView.OnScroll(aDistanceX, aDistanceY);
                    return true;
                }

                /// <summary>
                /// A confirmed single tap is only delivered after the double-tap timeout passes, so
                /// a tap moves the cursor with a short delay.
                /// </summary>
                public override bool OnSingleTapConfirmed(MotionEvent aMotionEvent)
                {
                    mView.OnSingleTap(new Point2Dd(aMotionEvent.GetX(), aMotionEvent.GetY()));
                    return true;
                }
            };

            ColorPickerView mParentView;
            /// <summary>
            /// False until the first OnLayout; SetColor, DrawHueSaturationImage and
            /// OnCursorPosChange assert and return while it is false.
            /// </summary>
            bool mIsLayoutValid;
            int mImageWidth;
            int mImageHeight;
            GestureDetector mGestureDetector;
            /// <summary>
            /// In view pixels, not bitmap pixels.
            /// </summary>
            Point2Dd mCursorPos;
            CursorOverlay mCursorOverlay;
        }

        PickComplete mPickComplete;

        /// <summary>
        /// The color being edited; a square pick replaces this reference, while lightness changes
        /// modify it in place.
        /// </summary>
        HSLColor mColorHSL;
        HueSaturationSelectView mImageHueSaturation;

        ImageView mImageLightnessColor;
        /// <summary>
        /// The bitmap now shown in the strip, kept so it can be recycled when replaced.
        /// </summary>
        Bitmap mLightnessColorBitmap;

        SeekBar mSliderLightness;

        //    Color patch and component displays
        ImageView mImageColor;
        TextView mTextH;
        TextView mTextS;
        TextView mTextL;
        TextView mTextR;
        TextView mTextG;
        TextView mTextB;
     }
}

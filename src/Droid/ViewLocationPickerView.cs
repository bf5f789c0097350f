/*
 * Shows a popup in which the user picks one of six screen positions: top or bottom row, left,
 * center or right. mLocation holds the current choice. It starts from the value passed in and
 * changes on each of the six button clicks, and after every change UpdateButtons repaints the
 * buttons so only the chosen one is blue. OK or Cancel hands a return code and mLocation to the
 * PickComplete callback, then dismisses the popup.
 */
using System;
using System.Drawing;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using WelvaZo.Core;
using static WelvaZo.Core.Configuration;


namespace WelvaZo.Droid
    {
	public class ViewLocationPickerView : PopupWindow
        {
		#region Return codes...

		public enum ReturnCode
            {
            eOK = 0,
            eCancel = 1,
            /// <summary>
            /// OK is an alias with the same value as eOK.
            /// </summary>
            OK = eOK,
            }

		#endregion

        #region Return notifications...

        /// <summary>
        /// Both OK and Cancel pass mLocation, so after Cancel the caller still gets the last chosen
        /// button and only the code tells the two apart.
        /// </summary>
        public delegate void PickComplete(ReturnCode aCode, ViewLocation aLocation);
        private PickComplete mPickComplete;

        #endregion

        #region Fields...

        private Button mTopLeft;
        private Button mTopCenter;
        private Button mTopRight;
        private Button mBottomLeft;
        private Button mBottomCenter;
        private Button mBottomRight;
		/// <summary>
		/// Not checked on entry; a value outside the six handled cases trips the assert in
		/// UpdateButtons.
		/// </summary>
		private ViewLocation mLocation;

		#endregion


		public ViewLocationPickerView(ViewLocation aLocation, string aTitle, PickComplete aPickComplete) : base(MainActivity.Instance)
            {
            mPickComplete = aPickComplete;
			mLocation = aLocation;

            LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(inflater != null);

            View parent = inflater.Inflate(Resource.Layout.view_location_picker_layout, null);

            ContentView = parent;
            Width = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent;
            Focusable = true;
			SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(AppPalette.PopupBackground));

			RelativeLayout layout = ContentView.FindViewById<RelativeLayout>(Resource.Id.layout);
			layout.SetBackgroundColor(AppPalette.ViewBackground);

            View toolBar = ContentView.FindViewById<View>(Resource.Id.viewTopBar);
            toolBar.SetBackgroundColor(AppPalette.ToolBarBackground);

			TextView title = ContentView.FindViewById<TextView>(Resource.Id.viewTitle);
			title.SetBackgroundColor(AppPalette.ToolBarBackground);
			title.SetTextColor(AppPalette.ToolBarTextColor);
            title.Text = aTitle;

			Button okCancel = ContentView.FindViewById<Button>(Resource.Id.btnOk);
			okCancel.SetBackgroundColor(AppPalette.ButtonBackground);
			okCancel.SetTextColor(AppPalette.ToolBarTextColor);
            okCancel.Click += OnOK;

            Button abort = ContentView.FindViewById<Button>(Resource.Id.btnCancel);
			abort.SetBackgroundColor(AppPalette.ButtonBackground);
			abort.SetTextColor(AppPalette.ToolBarTextColor);
            abort.Click += OnCancel;
            
            // All six buttons must be found before UpdateButtons runs at the end of the
            // constructor, since it paints each of them.
            mTopLeft = ContentView.FindViewById<Button>(Resource.Id.btnTopLeft);
            mTopLeft.Click += OnTopLeft;
            mTopCenter = ContentView.FindViewById<Button>(Resource.Id.btnTopCenter);
            mTopCenter.Click += OnTopCenter;
            mTopRight = ContentView.FindViewById<Button>(Resource.Id.btnTopRight);
            mTopRight.Click += OnTopRight;

            mBottomLeft = ContentView.FindViewById<Button>(Resource.Id.btnBottomLeft);
            mBottomLeft.Click += OnBottomLeft;
            mBottomCenter = ContentView.FindViewById<Button>(Resource.Id.btnBottomCenter);
            mBottomCenter.Click += OnBottomCenter;
            mBottomRight = ContentView.FindViewById<Button>(Resource.Id.btnBottomRight);
            mBottomRight.Click += OnBottomRight;


			// Frame sizes come from the main view: one fifth of its width less 8, and one sixth of
			// its height. A 1000x1200 view gives 192x200 frames, and with the middle frame's two
			// 192 margins a row spans 5 x 192 = 960.
			int edgeWidth = (MainActivity.Instance.MainView.Width / 5) - 8;
			int edgeHeight = MainActivity.Instance.MainView.Height / 6;

			int middleMargin = edgeWidth;
			// params1 and params3 are identical, and params2 differs only by its margins. Each
			// object is shared by the matching frame in both rows.
			LinearLayout.LayoutParams params1 = new LinearLayout.LayoutParams(edgeWidth, edgeHeight);
			LinearLayout.LayoutParams params2 = new LinearLayout.LayoutParams(edgeWidth, edgeHeight);
			params2.RightMargin = middleMargin;
			params2.LeftMargin = middleMargin;
			LinearLayout.LayoutParams params3 = new LinearLayout.LayoutParams(edgeWidth, edgeHeight);

			// Frame ids map to rows and columns as listed here, not in numeric order.
			View row1left = ContentView.FindViewById<FrameLayout>(Resource.Id.viewFrame1);
			row1left.SetBackgroundColor(Android.Graphics.Color.Black);
			row1left.LayoutParameters = params1;

			View row1middle = ContentView.FindViewById<FrameLayout>(Resource.Id.viewFrame3);
			row1middle.SetBackgroundColor(Android.Graphics.Color.Black);
			row1middle.LayoutParameters = params2;

			View row1right = ContentView.FindViewById<FrameLayout>(Resource.Id.viewFrame2);
			row1right.SetBackgroundColor(Android.Graphics.Color.Black);
			row1right.LayoutParameters = params3;

			View row2left = ContentView.FindViewById<FrameLayout>(Resource.Id.viewFrame8);
			row2left.SetBackgroundColor(Android.Graphics.Color.Black);
			row2left.LayoutParameters = params1;

			View row2middle = ContentView.FindViewById<FrameLayout>(Resource.Id.viewFrame7);
			row2middle.SetBackgroundColor(Android.Graphics.Color.Black);
			row2middle.LayoutParameters = params2;

			View row2right = ContentView.FindViewById<FrameLayout>(Resource.Id.viewFrame9);
			row2right.SetBackgroundColor(Android.Graphics.Color.Black);
			row2right.LayoutParameters = params3;

			// Highlights the starting location before the caller can show the popup.
			UpdateButtons();
            Map.UsageTracker.ReportPageView("ViewLocationPickerView");
            }


        /// <summary>
        /// The callback runs before Dismiss; with no callback the popup just closes.
        /// </summary>
        private void OnOK(object aSender, EventArgs aArgs)
            {
            if (mPickComplete != null)
                mPickComplete(ReturnCode.eOK, mLocation);
            Dismiss();
            }

        
        private void OnCancel(object aSender, EventArgs aArgs)
            {
            if (mPickComplete != null)
                mPickComplete(ReturnCode.eCancel, mLocation);
            Dismiss();
            }

            
        /// <summary>
        /// Each location handler only records the choice and repaints; nothing is reported until OK
        /// or Cancel.
        /// </summary>
        private void OnTopLeft(object aSender, EventArgs aArgs)
            {
            mLocation = ViewLocation.TopLeft;
            UpdateButtons();
            }


        private void OnTopCenter(object aSender, EventArgs aArgs)
            {
            mLocation = ViewLocation.TopCenter;
            UpdateButtons();
            }


        private void OnTopRight(object aSender, EventArgs aArgs)
            {
            mLocation = ViewLocation.TopRight;
            UpdateButtons();
            }


        private void OnBottomLeft(object aSender, EventArgs aArgs)
            {
            mLocation = ViewLocation.BottomLeft;
            UpdateButtons();
            }


        private void OnBottomCenter(object aSender, EventArgs aArgs)
            {
            mLocation = ViewLocation.BottomCenter;
            UpdateButtons();
            }


        private void OnBottomRight(object aSender, EventArgs aArgs)
            {
            mLocation = ViewLocation.BottomRight;
            UpdateButtons();
            }


        private void UpdateButtons()
            {
			// Every button is reset to light grey first, so exactly one turns blue when mLocation
			// matches a case. Any other value leaves all six grey and fails the assert.
			Android.Graphics.Color selected = Android.Graphics.Color.Blue;
			Android.Graphics.Color nonSelected = Android.Graphics.Color.Rgb(228, 228, 228);

			mTopLeft.SetBackgroundColor(nonSelected);
			mTopCenter.SetBackgroundColor(nonSelected);
			mTopRight.SetBackgroundColor(nonSelected);
			mBottomLeft.SetBackgroundColor(nonSelected);
			mBottomCenter.SetBackgroundColor(nonSelected);
			mBottomRight.SetBackgroundColor(nonSelected);

            switch (mLocation)
                {
                case ViewLocation.TopLeft:
                    mTopLeft.SetBackgroundColor(selected);
                    break;

                case ViewLocation.TopCenter:
                    mTopCenter.SetBackgroundColor(selected);
                    break;

                case ViewLocation.TopRight:
                    mTopRight.SetBackgroundColor(selected);
                    break;

                case ViewLocation.BottomLeft:
                    mBottomLeft.SetBackgroundColor(selected);
                    break;

                case ViewLocation.BottomCenter:
                    mBottomCenter.SetBackgroundColor(selected);
                    break;

                case ViewLocation.BottomRight:
                    mBottomRight.SetBackgroundColor(selected);
                    break;

                default:
                    exc.Assert(false);
                    break;
                }
            }
        }
    }

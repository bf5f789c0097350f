/*
 * Builds a popup form for viewshed settings: radius, start angle, sweep angle, transmitter height,
 * receiver height and a show-hidden toggle, each pre-filled with a default. Pressing OK hides the
 * keyboard and runs ValidateSettings, which checks the fields in a fixed order and stops at the
 * first bad one with a message dialog. When every check passes, it calls OnValidateComplete
 * directly, which parses the text into a ViewshedOverlay.Parameters, hands it to the caller's
 * callback and closes the popup. Cancel calls the same callback with null parameters and the
 * canceled flag set.
 */
using System;
using Android.Graphics.Drawables;
using Android.Views.InputMethods;
using Android.Widget;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
	//---------------------------------------------------------
	public class ViewshedOptionsView : PopupWindow
	{
		/// <summary>
		/// Callback given to the constructor; receives the parsed parameters and false on OK, or
		/// null and true on Cancel.
		/// </summary>
		public delegate void ConfigureComplete(ViewshedOverlay.Parameters aParams, bool aIsCanceled);

		/// <summary>
		/// Radius bounds in metres, inclusive, used both for the range check and for the numbers
		/// shown in its error message.
		/// </summary>
		private const double MinRadiusM            = 1.0;
		private const double MaxRadiusM            = 10000.0;
		private const double DefRadiusM            = 25.0;
		/// <summary>
		/// Angle bounds in degrees; the user types degrees, and conversion happens only when the
		/// parameters are built.
		/// </summary>
		private const double MinStartAngleDeg      = 0.0;
		private const double MaxStartAngleDeg      = 360.0;
		private const double DefStartAngleDeg      = 0.0;
		private const double MinSweepAngleDeg      = 0.0;
		private const double MaxSweepAngleDeg      = 360.0;
		private const double DefSweepAngleDeg      = 360.0;
		/// <summary>
		/// Height defaults are only pre-filled text; ValidateSettings has no range check for either
		/// height.
		/// </summary>
		private const double DefTransmitterHeightM = 100.0;
		private const double DefReceiverHeightM    = 2.0;

		/// <summary>
		/// May be null, in which case OK and Cancel still close the popup but report nothing.
		/// </summary>
		private ConfigureComplete mOnComplete = null;

		/// <summary>
		/// Input controls are looked up once in the constructor and read again at validation and at
		/// OK time.
		/// </summary>
		private EditText        mRadius           = null;
		private EditText        mStartAngle       = null;
		private EditText        mSweepAngle       = null;
		private EditText        mTransmitterHeight = null;
		private EditText        mReceiverHeight    = null;
		private CheckedTextView mShowHidden        = null;

		//---------------------------------------------------------
		public ViewshedOptionsView(ConfigureComplete aOnComplete) : base(MainActivity.Instance)
		{
			// Stored before any control is wired, so the OK and Cancel handlers always see it.
			mOnComplete = aOnComplete;
			var inflater = (Android.Views.LayoutInflater)MainActivity.Instance.GetSystemService(Android.Content.Context.LayoutInflaterService);
            exc.Assert(inflater != null);
			var view = inflater.Inflate(Resource.Layout.ViewshedOptionsViewLayout, null);
			ContentView = view;
			Width  = Android.Views.ViewGroup.LayoutParams.WrapContent;
			Height = Android.Views.ViewGroup.LayoutParams.WrapContent;
			// A PopupWindow must be focusable for its EditText fields to take focus and receive
			// typed text.
			Focusable = true;
            this.SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            ContentView.FindViewById<LinearLayout>(Resource.Id.viewshed_options_main).SetBackgroundColor(AppPalette.ViewBackground);

			var title = ContentView.FindViewById<TextView>(Resource.Id.viewshed_options_viewshed_options);
			title.SetBackgroundColor(AppPalette.ToolBarBackground);
			title.SetTextColor(AppPalette.ToolBarTextColor);

			ContentView.FindViewById<LinearLayout>(Resource.Id.viewshed_options_okcancel).SetBackgroundColor(AppPalette.ToolBarBackground);
			var ok = ContentView.FindViewById<Button>(Resource.Id.viewshed_options_ok);
			ok.SetBackgroundColor(AppPalette.ButtonBackground);
			ok.SetTextColor(AppPalette.ToolBarTextColor);
			ok.Click += OnOK;

			var cancel = ContentView.FindViewById<Button>(Resource.Id.viewshed_options_cancel);
			cancel.SetBackgroundColor(AppPalette.ButtonBackground);
			cancel.SetTextColor(AppPalette.ToolBarTextColor);
			cancel.Click += OnCancel;

			var radLabel = ContentView.FindViewById<TextView>(Resource.Id.viewshed_options_radius_label);
			radLabel.SetBackgroundColor(AppPalette.ViewBackground);
			radLabel.SetTextColor(AppPalette.ToolBarTextColor);
			mRadius = ContentView.FindViewById<EditText>(Resource.Id.viewshed_options_radius);
            mRadius.SetTextColor(AppPalette.ViewListEnabledText);
			// Defaults are written with one decimal place, so the radius field starts as 25.0 and
			// the sweep field as 360.0.
			mRadius.Text = string.Format("{0:0.0}", DefRadiusM);

            var startAngleLabel = ContentView.FindViewById<TextView>(Resource.Id.viewshed_options_start_angle_label);
			startAngleLabel.SetBackgroundColor(AppPalette.ViewBackground);
			startAngleLabel.SetTextColor(AppPalette.ToolBarTextColor);
			mStartAngle = ContentView.FindViewById<EditText>(Resource.Id.viewshed_options_start_angle);
			mStartAngle.SetTextColor(AppPalette.ViewListEnabledText);
			mStartAngle.Text = string.Format("{0:0.0}", DefStartAngleDeg);

            var sweepAngleLabel = ContentView.FindViewById<TextView>(Resource.Id.viewshed_options_sweep_angle_label);
			sweepAngleLabel.SetBackgroundColor(AppPalette.ViewBackground);
			sweepAngleLabel.SetTextColor(AppPalette.ToolBarTextColor);
			mSweepAngle = ContentView.FindViewById<EditText>(Resource.Id.viewshed_options_sweep_angle);
			mSweepAngle.SetTextColor(AppPalette.ViewListEnabledText);
			mSweepAngle.Text = string.Format("{0:0.0}", DefSweepAngleDeg);

            var txHtLabel = ContentView.FindViewById<TextView>(Resource.Id.viewshed_options_txheight_label);
			txHtLabel.SetBackgroundColor(AppPalette.ViewBackground);
			txHtLabel.SetTextColor(AppPalette.ToolBarTextColor);
			mTransmitterHeight = ContentView.FindViewById<EditText>(Resource.Id.viewshed_options_txheight);
			mTransmitterHeight.SetTextColor(AppPalette.ViewListEnabledText);
			mTransmitterHeight.Text = string.Format("{0:0.0}", DefTransmitterHeightM);

            var rxHtLabel = ContentView.FindViewById<TextView>(Resource.Id.viewshed_options_rxheight_label);
			rxHtLabel.SetBackgroundColor(AppPalette.ViewBackground);
			rxHtLabel.SetTextColor(AppPalette.ToolBarTextColor);
			mReceiverHeight = ContentView.FindViewById<EditText>(Resource.Id.viewshed_options_rxheight);
			mReceiverHeight.SetTextColor(AppPalette.ViewListEnabledText);
			mReceiverHeight.Text = string.Format("{0:0.0}", DefReceiverHeightM);

            // Defaults to unchecked; OnShowHidden toggles it on each click.
            mShowHidden = ContentView.FindViewById<CheckedTextView>(Resource.Id.viewshed_options_show_hidden);
            mShowHidden.SetTextColor(AppPalette.ViewListEnabledText);
            mShowHidden.Checked = false;
            mShowHidden.Click += OnShowHidden;

            Core.Map.UsageTracker.ReportPageView($"{nameof(ViewshedOptionsView)}");
        }

        //---------------------------------------------------------
		private void OnShowHidden(object aSender, EventArgs aArgs)
		{
            // CheckedTextView does not toggle itself when clicked, so the state is flipped here by
            // hand.
            mShowHidden.Checked = !mShowHidden.Checked;
		}

		//---------------------------------------------------------
		private void OnOK(object aSender, EventArgs aArgs)
		{
			// The keyboard is hidden before validation so it does not cover an error dialog or
			// stay open after the popup closes.
			ShowKeyboard(false);
			ValidateSettings(OnValidateComplete);
		}

		//---------------------------------------------------------
		private void OnValidateComplete(MessageDialog.ReturnCode aCode, int aInstance)
		{
			// Only the direct call at the end of ValidateSettings passes instance 1; the error
			// dialogs are built with 0 in that position, so dismissing one leaves the popup open
			// for correction.
			if (aCode == MessageDialog.ReturnCode.OK && aInstance == 1)
			{
				ViewshedOverlay.Parameters parms = new ViewshedOverlay.Parameters();
				// The text is parsed again here rather than reused from validation; radius stays
				// in metres as a double.
				parms.mRadius             = StringUtils.GetDouble(mRadius.Text);
				// Both angles are entered in degrees and go through MathUtils.DegToRad before
				// being stored.
				parms.mStartAngle         = MathUtils.DegToRad(StringUtils.GetDouble(mStartAngle.Text));
				parms.mSweepAngle         = MathUtils.DegToRad(StringUtils.GetDouble(mSweepAngle.Text));
				// Heights are parsed as float, unlike radius and the angles, which are parsed as
				// double.
				parms.mTransmitterHeight  = StringUtils.GetFloat(mTransmitterHeight.Text);
				parms.mReceiverHeight     = StringUtils.GetFloat(mReceiverHeight.Text);
				parms.mShowHiddenPoints   = mShowHidden.Checked;

				if (mOnComplete != null)
				{
                    mOnComplete(parms, false);
				}
				// The popup is dismissed only after the callback has run.
				Dismiss();
			}
		}

        //---------------------------------------------------------
        private void OnCancel(object aSender, EventArgs aArgs)
        {
            ShowKeyboard(false);
            if (mOnComplete != null)
            {
                // Null parameters with the canceled flag set tell the caller that nothing was
                // chosen.
                mOnComplete(null, true);
            }
            Dismiss();
        }

        //---------------------------------------------------------
		private void ValidateSettings(MessageDialog.Complete aComplete)
		{
			// Each field is checked in turn: empty first, so a blank field gets a "specify"
			// message rather than a format one, then numeric form, then range where one applies.
			var txt1 = mRadius.Text;
			if (string.IsNullOrEmpty(txt1))
			{
				MessageDialog dialog1 = new MessageDialog("", Localization.GetString("specify_radius"), MessageDialog.Type.OK, false, 0, aComplete);
				dialog1.Show();
				return;
			}

			if (!StringUtils.IsValidNumber(txt1))
			{
				MessageDialog dialog1 = new MessageDialog("", string.Format(Localization.GetString("fmt_viewshed_validate_radius"), MinRadiusM, MaxRadiusM), MessageDialog.Type.OK, false, 0, aComplete);
				dialog1.Show();
				return;
			}

			var rad = StringUtils.GetDouble(txt1);
			// Both bounds are inclusive: 1 and 10000 pass, while 0.5 or 10001 fail.
			if (rad < MinRadiusM || rad > MaxRadiusM)
			{
				MessageDialog dialog2 = new MessageDialog("", string.Format(Localization.GetString("fmt_viewshed_validate_radius"), MinRadiusM, MaxRadiusM), MessageDialog.Type.OK, false, 0, aComplete);
				dialog2.Show();
				return;
			}

			var txt2 = mStartAngle.Text;
			if (string.IsNullOrEmpty(txt2))
			{
                MessageDialog dialog1 = new MessageDialog("", Localization.GetString("specify_start_angle"), MessageDialog.Type.OK, false, 0, aComplete);
				dialog1.Show();
				return;
			}
			if (!StringUtils.IsValidNumber(txt2))
			{
				MessageDialog dialog1 = new MessageDialog("", string.Format(Localization.GetString("fmt_viewshed_validate_start_angle"), MinStartAngleDeg, MaxStartAngleDeg), MessageDialog.Type.OK, false, 0, aComplete);
				dialog1.Show();
				return;
			}

			var start = StringUtils.GetDouble(txt2);
			// A start of exactly 360 is accepted, as is 0.
			if (start < MinStartAngleDeg || start > MaxStartAngleDeg)
			{
				MessageDialog dialog1 = new MessageDialog("", string.Format(Localization.GetString("fmt_viewshed_validate_start_angle"), MinStartAngleDeg, MaxStartAngleDeg), MessageDialog.Type.OK, false, 0, aComplete);
				dialog1.Show();
				return;
			}

			var txt3 = mSweepAngle.Text;
			if (string.IsNullOrEmpty(txt3))
			{
                MessageDialog dialog1 = new MessageDialog("", Localization.GetString("specify_sweep_angle"), MessageDialog.Type.OK, false, 0, aComplete);
				dialog1.Show();
				return;
			}

			if (!StringUtils.IsValidNumber(txt3))
			{
				MessageDialog dialog1 = new MessageDialog("", string.Format(Localization.GetString("fmt_viewshed_validate_sweep_angle"), MinSweepAngleDeg, MaxSweepAngleDeg), MessageDialog.Type.OK, false, 0, aComplete);
				dialog1.Show();
				return;
			}

			var sweep = StringUtils.GetDouble(txt3);
            // The lower bound here is 0.001, not MinSweepAngleDeg, so a sweep of 0 fails even
            // though the message quotes 0 as the minimum; 0.001 through 360 pass.
            if (sweep < 0.001 || sweep > MaxSweepAngleDeg)
			{
				MessageDialog dialog1 = new MessageDialog("", string.Format(Localization.GetString("fmt_viewshed_validate_sweep_angle"), MinSweepAngleDeg, MaxSweepAngleDeg), MessageDialog.Type.OK, false, 0, aComplete);
				dialog1.Show();
				return;
			}

			var txt4 = mTransmitterHeight.Text;
			if (string.IsNullOrEmpty(txt4))
			{
                MessageDialog dialog1 = new MessageDialog("", Localization.GetString("specify_transmitter_height"), MessageDialog.Type.OK, false, 0, aComplete);
				dialog1.Show();
				return;
			}
			// Heights are only required to be non-empty and numeric, so negative or very large
			// values pass.
			if (!StringUtils.IsValidNumber(txt4))
			{
                MessageDialog dialog1 = new MessageDialog("", Localization.GetString("transmitter_height_number"), MessageDialog.Type.OK, false, 0, aComplete);
				dialog1.Show();
				return;
			}

			var txt5 = mReceiverHeight.Text;
			if (string.IsNullOrEmpty(txt5))
			{
                MessageDialog dialog1 = new MessageDialog("", Localization.GetString("specify_receiver_height"), MessageDialog.Type.OK, false, 0, aComplete);
				dialog1.Show();
				return;
			}
			if (!StringUtils.IsValidNumber(txt5))
			{
                MessageDialog dialog1 = new MessageDialog("", Localization.GetString("receiver_height_number"), MessageDialog.Type.OK, false, 0, aComplete);
				dialog1.Show();
				return;
			}

			// Reached only when every field passed; the instance value 1 is what
			// OnValidateComplete checks for.
			aComplete(MessageDialog.ReturnCode.OK, 1);
		}

		//---------------------------------------------------------
		// aShow == true displays keyboard
		//---------------------------------------------------------
		private void ShowKeyboard(bool aShow)
		{
			if (aShow)
			{
				// Asks for the keyboard on the radius field, then toggles soft input.
				var inputManager = (InputMethodManager)MainActivity.Instance.GetSystemService(Android.Content.Context.InputMethodService);
				inputManager.ShowSoftInput(mRadius, ShowFlags.Forced);
				inputManager.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
			}
			else
			{
				var inputManager = (InputMethodManager)MainActivity.Instance.GetSystemService(Android.Content.Context.InputMethodService);
				// The radius field's window token stands for the popup's window, since all the
				// fields share it.
				inputManager.HideSoftInputFromWindow(mRadius.WindowToken, HideSoftInputFlags.None);
			}
		}
    }
}

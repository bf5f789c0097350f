/*
 * A draggable popup for entering one number. It shows a title, an edit box prefilled with the
 * default value, and OK and Cancel buttons, and it opens the soft keyboard as it is built. OK
 * parses the text and accepts it only inside the inclusive range from mMinValue to mMaxValue; it
 * then reports the value through the callback and closes, and otherwise the popup stays open.
 * Cancel reports 0.0. Dismiss is overridden so the keyboard is hidden on every close path.
 */
using System;
using System.Globalization;
using Android.OS;
using Android.Content;
using Android.App;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Webkit;
using Android.Views.InputMethods;
using Android.Graphics;
using WelvaZo.Core;
using Color = Android.Graphics.Color;

namespace WelvaZo.Droid
{
	public class NumericInputDialog : DraggablePopupWindow
	{
		public enum ReturnCode
		{
			OK,
			Cancel,
			/// <summary>
			/// eOK is an alias with the same value as OK.
			/// </summary>
			eOK = OK,
		}

		public delegate void NumericInputComplete( ReturnCode aCode, double aValue );

		private NumericInputComplete mCompleteDelegate;
		private double mMinValue;
		private double mMaxValue;

		private EditText mEditValue;


		public NumericInputDialog( string aTitle, double aDefaultValue, double aMinValue, double aMaxValue, NumericInputComplete aCompleteDelegate )
		{
			mMinValue = aMinValue;
			mMaxValue = aMaxValue;

			mCompleteDelegate = aCompleteDelegate;

			LayoutInflater inflater = (LayoutInflater) MainActivity.Instance.GetSystemService( Context.LayoutInflaterService );
			Core.exc.Assert( inflater != null );
			View view = inflater.Inflate( Resource.Layout.numeric_input_popup_view, null );

			this.ContentView = view;
			this.Width = ViewGroup.LayoutParams.WrapContent;
			this.Height = ViewGroup.LayoutParams.WrapContent;
			this.Focusable = true;

			SetBackgroundDrawable( new ColorDrawable( Color.Transparent ) );

			TextView header = ContentView.FindViewById<TextView>( Resource.Id.text_title );
			header.Gravity = Android.Views.GravityFlags.CenterHorizontal;
			header.Text = aTitle;
			header.SetBackgroundColor( AppPalette.PopupHeaderBackground );
			header.SetTextColor( AppPalette.PopupHeaderText );

			mEditValue = ContentView.FindViewById<EditText>( Resource.Id.edit_value );
			// A signed decimal number keyboard lets users type negative and fractional values.
			mEditValue.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal | InputTypes.NumberFlagSigned;
			mEditValue.SetTextColor( AppPalette.PopupText );
			// ToString formats with the current culture, which is why OnOK tries the current
			// culture first.
			mEditValue.Text = aDefaultValue.ToString();

			ContentView.FindViewById<View>( Resource.Id.view_r1 ).SetBackgroundColor( AppPalette.ToolBarBackground );

			View btn = ContentView.FindViewById<Button>( Resource.Id.button_ok );
			btn.SetBackgroundColor( AppPalette.ButtonBackground );
			btn.Click += OnOK;

			btn = ContentView.FindViewById<Button>( Resource.Id.button_cancel );
			btn.SetBackgroundColor( AppPalette.ButtonBackground );
			btn.Click += OnCancel;

			ShowKeyboard( true );
		}


		/// <summary>
		/// Any point in the popup can start a drag.
		/// </summary>
		public override bool DragHitTest( float aX, float aY )
		{
			return true;
		}


		public override void Dismiss()
		{
			ShowKeyboard( false );
			base.Dismiss();
		}


		private void OnOK( object aSender, EventArgs aArgs )
		{
			bool closeDialog = false;

			double val;
			// Parsing tries the current culture first and then the invariant culture. Under a
			// comma-decimal locale, "2,5" parses as 2.5 on the first try, and "2.5" fails there
			// (Float allows no group separators) but parses as 2.5 on the second. Text that fails
			// both is ignored: no message is shown and the popup stays open.
			if (double.TryParse( mEditValue.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out val ) ||
				double.TryParse( mEditValue.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out val ))
			{
				// Both bounds are inclusive. With min 0 and max 10, the value 10 closes the popup,
				// while 10.01 shows the range message and keeps it open.
				if (val >= mMinValue && val <= mMaxValue)
					closeDialog = true;
				else
				{
					string msg = string.Format( Localization.GetString( "fmt_enter_value_range" ), mMinValue, mMaxValue );
					MessageDialog dialog = new MessageDialog( "", msg, MessageDialog.Type.OK );
					dialog.Show();
				}
			}

			if( closeDialog )
			{
				// The keyboard is hidden before the callback runs. Dismiss hides it again, which
				// does no harm.
				ShowKeyboard( false );

				if (mCompleteDelegate != null)
					mCompleteDelegate( ReturnCode.OK, val );

				Dismiss();
			}
		}


		private void OnCancel( object aSender, EventArgs aArgs )
		{
			ShowKeyboard( false );

			// Cancel always reports 0.0, whatever the edit box holds.
			if (mCompleteDelegate != null)
				mCompleteDelegate( ReturnCode.Cancel, 0.0 );

			Dismiss();
		}


		private void ShowKeyboard( bool aShow )
		{
			InputMethodManager iim = (InputMethodManager)MainActivity.Instance.GetSystemService( Context.InputMethodService );
			if (aShow)
			{
				iim.ShowSoftInput( mEditValue, ShowFlags.Forced );
				iim.ToggleSoftInput( ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly );
			}
			else
			{
				iim.HideSoftInputFromWindow( mEditValue.WindowToken, HideSoftInputFlags.None );
			}
		}
	}
}

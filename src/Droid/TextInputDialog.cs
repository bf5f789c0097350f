/*
 * Shows a draggable popup with a title and one text field prefilled with a default value, and
 * reports the result through a callback. OK passes the field's text and Cancel passes an empty
 * string. Both hide the soft keyboard, invoke the callback, then dismiss the popup. The keyboard
 * is forced up during construction, and the Dismiss override hides it on every closing path,
 * including a Dismiss called from outside.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
	public class TextInputDialog : DraggablePopupWindow
	{
		public enum ReturnCode
		{
			OK,
			/// <summary>
			/// eOK has the same underlying value as OK, so either name compares equal to the other.
			/// </summary>
			eOK = OK,
			Cancel
		}

		public delegate void TextInputComplete(ReturnCode aCode, String aText);
		/// <summary>
		/// May be null; OnOK and OnCancel then skip the callback and only close the popup.
		/// </summary>
		private TextInputComplete mCompleteDelegate;

		private EditText mEditValue;

		// public constructor
		public TextInputDialog(string aTitle, string aDefaultText, TextInputComplete aCompleteDelegate)
		{
			mCompleteDelegate = aCompleteDelegate;

			LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
			exc.Assert(inflater != null);

			View contentView = inflater.Inflate(Resource.Layout.text_input_dialog_layout, null);

			ContentView = contentView;
			Width = ViewGroup.LayoutParams.WrapContent;
			Height = ViewGroup.LayoutParams.WrapContent;
			// A PopupWindow is not focusable by default, and focus is needed for the edit field to
			// receive typed text.
			Focusable = true;
			SetBackgroundDrawable(new ColorDrawable(global::Android.Graphics.Color.Transparent));

			// set up the title bar
			TextView title = ContentView.FindViewById<TextView>(Resource.Id.popup_title);
			title.Gravity = GravityFlags.CenterHorizontal;
			title.Text = aTitle;
			title.SetBackgroundColor(AppPalette.PopupHeaderBackground);
			title.SetTextColor(AppPalette.PopupHeaderText);

			mEditValue = ContentView.FindViewById<EditText>(Resource.Id.TextEditValue);
			mEditValue.InputType = InputTypes.ClassText;
			// Added to the text class so the keyboard offers no word suggestions for this field.
			mEditValue.InputType |= InputTypes.TextFlagNoSuggestions;
			mEditValue.SetTextColor(AppPalette.PopupText);
			mEditValue.Text = aDefaultText;

			View div = ContentView.FindViewById<View>(Resource.Id.ButtonDiv);
			div.SetBackgroundColor(AppPalette.ToolBarBackground);

			View ok = ContentView.FindViewById<Button>(Resource.Id.OK);
			ok.SetBackgroundColor(AppPalette.ButtonBackground);
			ok.Click += OnOK;

			View cancel = ContentView.FindViewById<Button>(Resource.Id.Cancel);
			cancel.SetBackgroundColor(AppPalette.ButtonBackground);
			cancel.Click += OnCancel;

			// The keyboard is requested here, before the caller has shown the popup.
			ShowKeyboard(true);
		}

		public override bool DragHitTest(float aX, float aY)
		{
			// Because every point counts as a drag target, the whole dialog can be dragged, not
			// just its title bar.
			return true; // treat the entire window as a drag target
		}

		public override void Dismiss()
		{
			// hide the keyboard
			ShowKeyboard(false);

			base.Dismiss();
		}

		private void OnOK(object aSender, EventArgs aArgs)
		{
			ShowKeyboard(false);
			// The callback runs before Dismiss, so the caller receives the text while the dialog
			// is still open. Dismiss then asks to hide the keyboard a second time.
			if (mCompleteDelegate != null)
				mCompleteDelegate(ReturnCode.OK, mEditValue.Text);

			Dismiss();
		}

		private void OnCancel(object aSender, EventArgs aArgs)
		{
			ShowKeyboard(false);
			if (mCompleteDelegate != null)
				mCompleteDelegate(ReturnCode.Cancel, "");

			Dismiss();
		}

		private void ShowKeyboard(bool aShow)
		{
			if (aShow)
			{
				InputMethodManager imm = (InputMethodManager)MainActivity.Instance.GetSystemService(Context.InputMethodService);
				// Combines ShowSoftInput with a forced toggle to bring up the keyboard.
				imm.ShowSoftInput(mEditValue, ShowFlags.Forced);
				imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
			}
			else
			{
				InputMethodManager imm = (InputMethodManager)MainActivity.Instance.GetSystemService(Context.InputMethodService);
				// Uses the edit field's window token, so the keyboard is hidden for the window
				// that holds the field.
				imm.HideSoftInputFromWindow(mEditValue.WindowToken, HideSoftInputFlags.None);
			}
		}
	}
}

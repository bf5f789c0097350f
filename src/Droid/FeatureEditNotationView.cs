/*
 * Shows a popup for editing a feature's notation text in a multi-line field, loading the text from
 * the owning FeatureEditView and handing it back on OK, or asking the owner to delete it. The
 * constructor reads the notation, runs it through a format conversion, builds the views and brings
 * up the keyboard. Each of the three button handlers reports completion to the owner, hides the
 * keyboard and dismisses the popup. A global layout listener keeps mIsKeyboardShowing in step with
 * the screen, so that ShowKeyboard, which toggles the keyboard rather than setting it, toggles
 * only when the wanted state differs.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.Text;
using Android.Graphics;
using Android.Views.InputMethods;
using Android.Graphics.Drawables;

using WelvaZo.Core;

namespace WelvaZo.Droid
{
	public class FeatureEditNotationView : PopupWindow
	{
		private FeatureEditView mFeatureEditView;
		private View mView;
		private EditText mNotation;
		/// <summary>
		/// Whether the soft keyboard appears to be visible; OnGlobalLayout writes it and
		/// ShowKeyboard reads it to decide whether a toggle is needed.
		/// </summary>
		private bool mIsKeyboardShowing;
		
		public FeatureEditNotationView(FeatureEditView aFeatureEditView) : base(MainActivity.Instance) 
		{
			mFeatureEditView = aFeatureEditView;

			// The text is passed by ref, so the conversion may rewrite it before it fills the text
			// field; OnOK applies the opposite conversion.
			string curnotation = mFeatureEditView.GetNotation();
			Feature.NotationDesktopToMobileFormat(ref curnotation);

			// A null or empty notation counts as new: the header says new, the delete button is
			// hidden and an add is reported to the usage tracker.
			bool isnew = string.IsNullOrEmpty(curnotation);

			LayoutInflater inf = MainActivity.Instance.GetSystemService(Android.Content.Context.LayoutInflaterService) as LayoutInflater;
			exc.Assert(inf != null);
            mView = inf.Inflate(Resource.Layout.FeatureEditNotationView, null);
			
			ContentView = mView;

            Width = ViewGroup.LayoutParams.WrapContent;
			Height = ViewGroup.LayoutParams.WrapContent;

			Focusable = true;
			SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

			RelativeLayout mainLayout = ContentView.FindViewById<RelativeLayout>(Resource.Id.mainLayout);
			mainLayout.SetBackgroundColor(AppPalette.ViewBackground);

			ContentView.FindViewById<View>(Resource.Id.headerDivider).SetBackgroundColor(AppPalette.ToolBarBackground);

			TextView header = ContentView.FindViewById<TextView>(Resource.Id.headerText);
			header.SetBackgroundColor(AppPalette.ToolBarBackground);
			header.SetTextColor(AppPalette.PopupHeaderText);
			header.Text = isnew ? Localization.GetString("new_notation") : Localization.GetString("edit_notation");

			mNotation = ContentView.FindViewById<EditText>(Resource.Id.notaion);
			mNotation.SetBackgroundColor(AppPalette.ViewBackground);
			mNotation.SetTextColor(AppPalette.ViewText);
			mNotation.Text = curnotation;
			// InputType is assigned once and then extended with OR, so the multi-line flag and the
			// optional capitalization and autocorrect flags from the configuration all combine
			// with the text class.
			mNotation.InputType = InputTypes.ClassText;
			mNotation.InputType |= InputTypes.TextFlagMultiLine;

			if (Map.Configuration.NotationEditorAutoCap)
			{
				mNotation.InputType |= InputTypes.TextFlagCapSentences;
			}

			if (Map.Configuration.NotationEditorAutoCorrect)
			{
				mNotation.InputType |= InputTypes.TextFlagAutoCorrect;
			}

			mNotation.RequestFocus();

			View buttonok = ContentView.FindViewById<Button>(Resource.Id.buttonOK);
			buttonok.SetBackgroundColor(AppPalette.ButtonBackground);
			buttonok.Click += OnOK;

			View buttoncancel = ContentView.FindViewById<Button>(Resource.Id.buttonCancel);
			buttoncancel.SetBackgroundColor(AppPalette.ButtonBackground);
			buttoncancel.Click += OnCancel;

			View deletenotation = ContentView.FindViewById<Button>(Resource.Id.deleteNotation);
			deletenotation.SetBackgroundColor(AppPalette.ButtonBackground);
            // Invisible rather than Gone, so the button keeps its space in the layout.
            deletenotation.Visibility = isnew ? ViewStates.Invisible : ViewStates.Visible;	
            deletenotation.Click += OnDelete;

			ContentView.ViewTreeObserver.GlobalLayout += OnGlobalLayout;

			Map.UsageTracker.ReportPageView("FeatureEditNotationView");

			if (isnew)
			{
				Map.UsageTracker.ReportFeatureAddNotation();
			}

			// Starts as false so the call below toggles the keyboard on; if the flag were true
			// here the toggle would be skipped.
			mIsKeyboardShowing = false;
			ShowKeyboard(true);
		}
		
		private void OnOK(object aSender, EventArgs aArgs)
		{
			string notation = mNotation.Text;
			Feature.NotationMobileToDesktopFormat(ref notation);
		
			mFeatureEditView.SetNotation(notation);
			mFeatureEditView.EditNotationComplete(true);

			ShowKeyboard(false);
			Dismiss();
		}

		private void OnCancel(object aSender, EventArgs aArgs)
		{
			mFeatureEditView.EditNotationComplete(false);

			ShowKeyboard(false);
			Dismiss();
		}

		private void OnDelete(object aSender, EventArgs aArgs)
		{
			mFeatureEditView.DeleteNotation();
			// Like OK, and unlike Cancel, a delete reports true to the owner.
			mFeatureEditView.EditNotationComplete(true);

			ShowKeyboard(false);
			Dismiss();
		}

		// determine if keyboard is visible
		private void OnGlobalLayout(object sender, EventArgs args)
		{
			Android.Graphics.Rect rect = new Android.Graphics.Rect();
			
			mView.GetWindowVisibleDisplayFrame(rect);

			int screenheight = mView.RootView.Height;

			// keypad is estimated to take up at least 15% of the screen height
			if ((screenheight - rect.Bottom) > (0.15 * screenheight)) 
			{
				mIsKeyboardShowing = true;
			}
			else
			{ 
				mIsKeyboardShowing = false;
			}
		}

		private void ShowKeyboard(bool aShow)
		{
			if (aShow != mIsKeyboardShowing)
			{
				InputMethodManager imm = MainActivity.Instance.GetSystemService(Android.Content.Context.InputMethodService) as InputMethodManager;
				
				// ToggleSoftInput flips the keyboard rather than setting it, which is why the
				// state check guards it; without the check, a hide request while the keyboard is
				// already hidden would show it.
				imm.ToggleSoftInput(ShowFlags.Forced, 0);
			}
		}
	}
}

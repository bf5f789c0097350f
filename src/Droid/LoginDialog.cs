using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using WelvaZo.Core;
using Color = Android.Graphics.Color;

namespace WelvaZo.Droid
{
    using static WelvaZo.Core.Map;
    /// <summary>
    /// Movable modal sign-in box; it reports either the entered name and password, or a cancel with
    /// empty strings, through the completion delegate.
    /// </summary>
    public class LoginDialog : DraggablePopupWindow
    {
        public enum ReturnCode { eOK, eCancel, OK = eOK };

        /// <summary>
        /// Called at most once per button press; on cancel both strings are empty.
        /// </summary>
        public delegate void    LoginComplete (ReturnCode aCode, String aUserName, String aPassword);

        public LoginDialog (String            aTitle,
                            LoginComplete     aCompleteDelegate)
        {
            // save the delegate
            mCompleteDelegate = aCompleteDelegate;

            // inflate the view and set it as the popup's contents
            LayoutInflater inflater    = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert (inflater != null);
            View           contentView = inflater.Inflate(Resource.Layout.x_login_dialog_container, null);
            ContentView = contentView;
            // set the width and height of the popup
            this.Width  = ViewGroup.LayoutParams.WrapContent;
            this.Height = ViewGroup.LayoutParams.WrapContent;
            // we want the window to be modal: doing so prevents clicking outside it
            this.Focusable = true;
            // we need a transparent background to avoid getting a black border around our rounded corners
            SetBackgroundDrawable (new ColorDrawable (Color.Transparent));

            // define the header
            TextView headerView = ContentView.FindViewById<TextView>(Resource.Id.LoginDialogHeaderLabel);
            headerView.Gravity = GravityFlags.CenterHorizontal;
            headerView.Text    = aTitle;
            headerView.SetBackgroundColor(AppPalette.PopupHeaderBackground);
            headerView.SetTextColor(AppPalette.PopupHeaderText);

            // define user name label and edit box rows
            TextView userNameLabelTextView = ContentView.FindViewById<TextView>(Resource.Id.LoginDialogUserNameLabel);
            userNameLabelTextView.Text = Localization.GetString("hdr_user_name");
            userNameLabelTextView.SetBackgroundColor(AppPalette.ViewBackground);
            userNameLabelTextView.SetTextColor(AppPalette.ViewText);
            mEditUserName                = ContentView.FindViewById<EditText>(Resource.Id.LoginDialogUserNameEditText);
            mEditUserName.InputType      = InputTypes.ClassText;
            // Suggestions are turned off so the keyboard does not offer or store suggestions for
            // the user name.
            mEditUserName.InputType     |= InputTypes.TextFlagNoSuggestions;
            mEditUserName.SetTextColor(AppPalette.PopupText);
            mEditUserName.Text = "";

            // define password label and edit box rows
            TextView passwordLabelTextView = ContentView.FindViewById<TextView>(Resource.Id.LoginDialogPasswordLabel);
            passwordLabelTextView.Text = Localization.GetString("hdr_password");
            passwordLabelTextView.SetBackgroundColor(AppPalette.ViewBackground);
            passwordLabelTextView.SetTextColor(AppPalette.ViewText);
            mEditPassword                = ContentView.FindViewById<EditText>(Resource.Id.LoginDialogPasswordEditText);
            mEditPassword.SetTextColor(AppPalette.PopupText);
            mEditPassword.Text = "";

            // define the show password checkbox row
            mShowPassword = ContentView.FindViewById<CheckedTextView>(Resource.Id.LoginDialogShowPasswordCheckedTextView);
            mShowPassword.SetTextColor(AppPalette.ViewListEnabledText);
            // The box starts unchecked, so the password field opens masked once
            // UpdatePasswordEditInputType runs.
            mShowPassword.Checked    = false;
            mShowPassword.Click     += OnShowPassword;

            // define the toolbar
            View     toolbar              = ContentView.FindViewById<View>(Resource.Id.MainMenu);
            toolbar.SetBackgroundColor(AppPalette.ToolBarBackground);

            // define the buttons
            View     buttonPositive       = ContentView.FindViewById<Button>(Resource.Id.LoginDialogButtonPositive);
            buttonPositive.SetBackgroundColor(AppPalette.ButtonBackground);
            buttonPositive.Click    += OnOK;
            View     buttonNeutral        = ContentView.FindViewById<Button>(Resource.Id.LoginDialogButtonNeutral); // No "new" built-in buttons in Android 3.0+, so this must be done manually
            buttonNeutral.SetBackgroundColor(AppPalette.ButtonBackground);
            buttonNeutral.Click     += OnCancel;

            // set initial properties of the password edittext
            UpdatePasswordEditInputType ();

            // display the keyboard so it's not a pain for the user to get it going
            ShowKeyboard (true);

            // log the page
            UsageTracker.ReportPageView ("LoginDialog");
        }

        /// <summary>
        /// Returning true for every point makes the whole dialog a drag handle.
        /// </summary>
        public override bool DragHitTest (float aX, float aY)
        {
            // by returning true we allow the dialog box to be moved anywhere
            return true;
        }

        /// <summary>
        /// Overridden so every way of closing, not only the buttons, also hides the keyboard.
        /// </summary>
        public override void Dismiss ()
        {
            // hide the keyboard first
            ShowKeyboard (false);

            // call the base class method
            base.Dismiss ();
        }

        private void OnShowPassword (Object aSender, EventArgs    aArgs)
        {
            // toggle this checkbox
            mShowPassword.Checked = !mShowPassword.Checked;

            // update the edit text input type based on this new value
            UpdatePasswordEditInputType ();
        }

        private void OnOK (Object aSender, EventArgs aArgs)
        {
            // first hide the keyboard
            ShowKeyboard (false);

            // The delegate may be null; the dialog still closes.
            if (mCompleteDelegate != null)
            {
                // The delegate runs before Dismiss, so the dialog is still open while it executes.
                mCompleteDelegate (ReturnCode.eOK, 
                                   mEditUserName.Text,
                                   mEditPassword.Text);
            }

            // now dismiss the dialog
            Dismiss ();
        }

        private void OnCancel (Object aSender, EventArgs aArgs)
        {
            // hide the keyboard first
            ShowKeyboard (false);

            if (mCompleteDelegate != null)
            {
                mCompleteDelegate (ReturnCode.eCancel, "", "");
            }

            // now dismiss the dialog
            Dismiss ();
        }

        private void ShowKeyboard (Boolean    aShow)
        {
            if (aShow)
            {
                InputMethodManager inputMethodManager = (InputMethodManager)MainActivity.Instance.GetSystemService(Context.InputMethodService);
                // Forced show plus a toggle is used to bring up the keyboard even though the
                // dialog window may not have focus yet.
                inputMethodManager.ShowSoftInput (mEditUserName, ShowFlags.Forced);
                inputMethodManager.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
            }
            else
            {
                InputMethodManager inputMethodManager = (InputMethodManager)MainActivity.Instance.GetSystemService(Context.InputMethodService);
                // The user name field's window token is used for both fields, since they share the
                // popup window.
                inputMethodManager.HideSoftInputFromWindow (mEditUserName.WindowToken, 0);
            }
        }

        /// <summary>
        /// The input type is rebuilt from scratch each time, because a plain OR could set the
        /// password flag but never clear it.
        /// </summary>
        private void UpdatePasswordEditInputType ()
        {
            mEditPassword.InputType   = InputTypes.ClassText;
            mEditPassword.InputType  |= InputTypes.TextFlagNoSuggestions;
            if (!mShowPassword.Checked)
            {
                mEditPassword.InputType |= InputTypes.TextVariationPassword;
            }
        }

        private   LoginComplete          mCompleteDelegate;
        private   EditText               mEditUserName;
        private   EditText               mEditPassword;
        private   CheckedTextView        mShowPassword;
    }
}

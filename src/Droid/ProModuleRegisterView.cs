/*
 * Runs the pro module registration flow in a popup: the user logs in to an account, then enters a
 * registration code that is submitted to create a license. A successful login stores the user name
 * and ID and sets mIsUserInfoValid. UpdateControls uses that flag to disable login and account
 * creation and to enable the code field, while the confirm button follows whether the code text
 * passes format validation. Confirm shows a busy spinner and starts an asynchronous license
 * creation, whose callback returns to the UI thread to report the outcome. Close hides the
 * keyboard, refreshes the start view when registered, notifies the caller and dismisses the
 * window.
 */
using System;

using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using WelvaZo.Core;
using static WelvaZo.Core.Configuration;

namespace WelvaZo.Droid
{
	using static WelvaZo.Core.Map;
	public class ProModuleRegisterView : PopupWindow
	{
		/// <summary>
		/// Invoked from Close, and also directly after a successful registration.
		/// </summary>
		public delegate void RegisterComplete();

		// single constructor
		public ProModuleRegisterView(RegisterComplete aRegisterComplete)
			: base(MainActivity.Instance)
		{
			// save data members
			mRegisterComplete = aRegisterComplete;

			// init private data members 
			mIsUserInfoValid = false;
			mUserName = "";
			mSelvovanUserID = "";
			mBusySpinner = new BusyView();
			// The user cannot dismiss the spinner; only OnRegisterComplete hides it.
			mBusySpinner.SetCancelable(false);

			// create content view 
			LayoutInflater aLayoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(MainActivity.LayoutInflaterService);
			exc.Assert(aLayoutInflater != null);
			var aContentView = aLayoutInflater.Inflate(Resource.Layout.ProModuleRegisterView, null);

			// setup window
			ContentView = aContentView;
			Width = ViewGroup.LayoutParams.WrapContent;
			Height = ViewGroup.LayoutParams.WrapContent;
			Focusable = true;

			// use color for larger dialog background 
			SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

			// all
			((RelativeLayout)ContentView.FindViewById(Resource.Id.reg_all)).SetBackgroundColor(AppPalette.ViewBackground);

			// header 
			ContentView.FindViewById(Resource.Id.reg_header).SetBackgroundColor(AppPalette.ToolBarBackground);
			TextView aTitleView = (TextView)ContentView.FindViewById(Resource.Id.reg_title);
			aTitleView.SetBackgroundColor(AppPalette.ToolBarBackground);
			aTitleView.SetTextColor(AppPalette.ToolBarTextColor);
			aTitleView.Text = Core.Localization.GetString("register_pm");

			// done buttons
			Button aDoneButton = (Button)ContentView.FindViewById(Resource.Id.reg_done_button);
			aDoneButton.SetBackgroundColor(AppPalette.ButtonBackground);
			aDoneButton.SetTextColor(AppPalette.ToolBarTextColor);
			// The Done button acts as cancel: it goes through Close, which still notifies the
			// caller.
			aDoneButton.Click += this.OnCancel;

			// login section
			((TextView)ContentView.FindViewById(Resource.Id.reg_selvovan_id_prompt)).SetTextColor(AppPalette.ViewListEnabledText);
			mLoginButton = (Button)ContentView.FindViewById(Resource.Id.reg_login);
			mLoginButton.SetBackgroundColor(AppPalette.ToolBarBackground);
			mLoginButton.Click += this.OnLogin;

			// account button
			mCreateAccountButton = (Button)ContentView.FindViewById(Resource.Id.reg_create_account);
			mCreateAccountButton.SetBackgroundColor(AppPalette.ToolBarBackground);
			mCreateAccountButton.Click += this.OnCreateAccount;

			// registration section
			((TextView)ContentView.FindViewById(Resource.Id.reg_code_prompt)).SetTextColor(AppPalette.ViewListEnabledText);
			mRegistrationCodeEdit = (EditText)ContentView.FindViewById(Resource.Id.reg_code);
			mRegistrationCodeEdit.SetTextColor(AppPalette.ViewText);
			mRegistrationCodeEdit.InputType = InputTypes.ClassText;
			// The field starts out holding the expected code format as a hint, and
			// OnRegistrationCodeFocus clears it while the text still equals that format.
			mRegistrationCodeEdit.Text = ProModule.GetRegistrationCodeFormat();
			// Touch fires on every touch of the field, not only on focus changes, but the handler
			// acts only while the hint text is present.
			mRegistrationCodeEdit.Touch += OnRegistrationCodeFocus;
			// Each edit re-evaluates control state, so the confirm button tracks code validity as
			// the user types. Setting the hint above, before this subscription, does not trigger
			// it.
			mRegistrationCodeEdit.TextChanged += OnRegistrationCodeChanged;

			// confirm button 
			mConfirmButton = (Button)ContentView.FindViewById(Resource.Id.reg_confirm);
			mConfirmButton.SetBackgroundColor(AppPalette.ToolBarBackground);
			mConfirmButton.Click += OnConfirm;


			// update controls
			UpdateControls();

			// usage tracker 
			UsageTracker.ReportPageView("ProModuleRegisterView");
		}
		// Cancel button handler
		private void OnCancel(object aSender, EventArgs aArgs)
		{
			// close window
			Close();
		}

		// Login button handler 
		private void OnLogin(object aSender, EventArgs aArgs)
		{
			exc.LogMessage(LogLevel.Debug, "Enter");

			// get login info
			LoginDialog aLoginView = new LoginDialog(Localization.GetString("selvovan_login"), OnLoginComplete);
			aLoginView.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
		}

		// Handle login request
		void OnLoginComplete(LoginDialog.ReturnCode aCode, string aUserName, string aPassword)
		{
			exc.LogMessage(LogLevel.Debug, "Enter");

			// handle canceling
			if (aCode != LoginDialog.ReturnCode.OK)
			{
				exc.LogMessage(LogLevel.Debug, "Cancel");
				exc.LogMessage(LogLevel.Debug, "Exit");
				return;
			}

			// validate login info
			if (string.IsNullOrEmpty(aUserName) || string.IsNullOrEmpty(aPassword))
			{
				exc.LogMessage(LogLevel.Debug, "Null user name or password");
				exc.LogMessage(LogLevel.Debug, "Exit");
				return;
			}

			// attempt login 
			exc.LogMessage(LogLevel.Debug, "Getting user info");
			LicenseUtils.UserInfo aUserInfo = new LicenseUtils.UserInfo();
			// The call fills aUserInfo through ref; on failure, its error text is shown to the
			// user.
			if (Core.LicenseUtils.GetUserInfo(aUserName, aPassword, ref aUserInfo))
			{
				exc.LogMessage(LogLevel.Debug, string.Format("GetUserInfo Success - UserName: {0} UserID: {1}", aUserName, aUserInfo.uid));

				// show success message 
				var aSuccessView = new MessageDialog(Localization.GetString("login_succeeded"),
					Localization.GetString("enter_pm_reg_code"),
					MessageDialog.Type.OK);
				aSuccessView.Show();

				// save user info 
				mIsUserInfoValid = true;
				mUserName = aUserName;
				mSelvovanUserID = aUserInfo.uid;
				// With user info now valid, login and account creation become disabled and the
				// code field enabled.
				UpdateControls();
			}
			else
			{
				exc.LogMessage(LogLevel.Debug, "GetUserInfo Failed");

				// show error message 
				var aFailView = new MessageDialog(Localization.GetString("login_failed"),
					aUserInfo.error,
					MessageDialog.Type.OK);
				aFailView.Show();
			}

			exc.LogMessage(LogLevel.Debug, "Exit");
		}

		// Account button handler 
		private void OnCreateAccount(object aSender, EventArgs aArgs)
		{
			exc.LogMessage(LogLevel.Debug, "Enter");

			string aCreateAccountURL = AppStrings.GetCreateSelvovanAccoutURL();
			string aWindowTitle = Localization.GetString("create_account");

			// webview window 
			var aWebViewWindow = new WebDocumentView(aCreateAccountURL, aWindowTitle);
			aWebViewWindow.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
			// Full width, with the height reduced by the status bar, but shown centered rather
			// than offset below the bar.
			aWebViewWindow.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();

			// show url detail dialog
			aWebViewWindow.ShowAtLocation(aWebViewWindow.ContentView, GravityFlags.Center, 0, 0);

			exc.LogMessage(LogLevel.Debug, "Exit");
		}

		// Handle registration code focus 
		private void OnRegistrationCodeFocus(object aSend, EventArgs aArgs)
		{
			exc.LogMessage(LogLevel.Debug, "Enter");

			// clear text if default
			if (mRegistrationCodeEdit.Text == ProModule.GetRegistrationCodeFormat())
			{
				exc.LogMessage(LogLevel.Debug, "Clear mask");
				// Clearing raises TextChanged, so UpdateControls re-checks the now empty code and
				// sets the confirm button accordingly.
				mRegistrationCodeEdit.Text = "";
				ShowKeyboard(true);
				mRegistrationCodeEdit.RequestFocus();
			}

			exc.LogMessage(LogLevel.Debug, "Exit");
			return;
		}

		// Handle registration code change 
		private void OnRegistrationCodeChanged(object aSender, EventArgs aArgs)
		{
			exc.LogMessage(LogLevel.Debug, "Enter");

			// update enabled status of controls
			UpdateControls();

			exc.LogMessage(LogLevel.Debug, "Exit");
		}

		// Handle confirm button 
		private void OnConfirm(object aSender, EventArgs aArgs)
		{
			exc.LogMessage(LogLevel.Debug, "Enter");

			// hide keyboard
			ShowKeyboard(false);

			// show busy
			mBusySpinner.SetMessage(Localization.GetString("registering"));
			mBusySpinner.Show();

			// create license
			ProModule.LicenseInfo aLicenseInfo = new ProModule.LicenseInfo();
			// The request is built locally: type and status are fixed here, the user fields come
			// from the earlier login, and the code is upper-cased before submission.
			aLicenseInfo.mType = ProModule.LicenseType.Enterprise;
			aLicenseInfo.mStatus = ProModule.LicenseStatus.Active;
			aLicenseInfo.mUserName = mUserName;
			aLicenseInfo.mUserID = mSelvovanUserID;
			aLicenseInfo.mExpirationUTC = DateTime.SpecifyKind(DateTime.Now.AddYears(1), DateTimeKind.Utc);  // regardless it's different from server generated license.
			aLicenseInfo.mRegistrationCode = mRegistrationCodeEdit.Text.ToUpper();
			// Returns without waiting; OnRegisterComplete receives the result later.
			ProModule.CreateLicenseAsync(aLicenseInfo, OnRegisterComplete);

			exc.LogMessage(LogLevel.Debug, "Exit");
		}

		// Handle register complete 
		private void OnRegisterComplete(bool aIsSuccess, string aErrorMsg)
		{
			exc.LogMessage(LogLevel.Debug, "Enter");

			// back to main thread
			MainActivity.Instance.RunOnUiThread(() =>
			{
				// hide busy
				mBusySpinner.Hide();

				// register success
				if (aIsSuccess)
				{
					exc.LogMessage(LogLevel.Debug, "Register success");

					// update controls
					UpdateControls();

					// show success dialog
					var aSuccessDialog = new MessageDialog(
						Localization.GetString("hdr_pm_reg_succeeded"),
						Localization.GetString("you_may_start_using_pm_features"),
						MessageDialog.Type.OK, false, 0, OnRegisterSuccess);
					aSuccessDialog.Show();

					// refresh view 
					if (mRegisterComplete != null)
					{
						// Notifies the caller at once; Close invokes the same callback again when
						// the success dialog is dismissed, so the callback must tolerate repeated
						// calls.
						mRegisterComplete();
					}

					return;
				}

				// register fail
				exc.LogMessage(LogLevel.Debug, "Register fail");

				// show fail dialog
				var aFailDialog = new MessageDialog(
					Localization.GetString("hdr_pm_reg_failed"),
					aErrorMsg,
					MessageDialog.Type.OK);
				// On failure the window stays open and its controls are not refreshed, so the user
				// can correct the code and confirm again.
				aFailDialog.Show();
			});

			exc.LogMessage(LogLevel.Debug, "Exit");
		}

		// Handle register success 
		private void OnRegisterSuccess(MessageDialog.ReturnCode aCode, int aInstance)
		{
			// close 
			Close();
		}

		// Update controls 
		private void UpdateControls()
		{
			exc.LogMessage(LogLevel.Debug, "Enter");

			// if registered, all disabled
			if (ProModule.IsRegistered())
			{
				exc.LogMessage(LogLevel.Debug, "Registered");
				EnableButton(mLoginButton, false);
				EnableButton(mCreateAccountButton, false);
				mRegistrationCodeEdit.Enabled = false;
				EnableButton(mConfirmButton, false);
			}
			// not register state, manage state 
			else
			{
				exc.LogMessage(LogLevel.Debug, "Not registered");
				EnableButton(mLoginButton, !mIsUserInfoValid);
				EnableButton(mCreateAccountButton, !mIsUserInfoValid);
				mRegistrationCodeEdit.Enabled = mIsUserInfoValid;
				mRegistrationCodeEdit.SetTextColor(mRegistrationCodeEdit.Enabled ? AppPalette.ViewListEnabledText : AppPalette.ViewListDisabledText);

				// confirm
				bool aValidRegCode = ProModule.ValidateRegistrationCodeFormat(mRegistrationCodeEdit.Text);
				EnableButton(mConfirmButton, aValidRegCode);
			}

			exc.LogMessage(LogLevel.Debug, "Exit");
		}

		// Enable/disable button
		private void EnableButton(Button aButton, bool aEnabled)
		{
			// Color and Enabled are set together so that a disabled button also looks disabled.
			aButton.SetTextColor(aEnabled ? AppPalette.ToolBarTextColor : AppPalette.ToolBarTextColorDisabled);
			aButton.Enabled = aEnabled;
		}

		// Show / hide keyboard 
		void ShowKeyboard(bool aShow)
		{
			exc.LogMessage(LogLevel.Debug, "Enter");

			// show keyboard 
			if (aShow)
			{
				exc.LogMessage(LogLevel.Debug, "Show");
				InputMethodManager aMgr = (InputMethodManager)MainActivity.Instance.GetSystemService(Context.InputMethodService);
				aMgr.ShowSoftInput(mRegistrationCodeEdit, ShowFlags.Forced);
				aMgr.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
			}
			// hide keyboard
			else
			{
				exc.LogMessage(LogLevel.Debug, "Hide");
				InputMethodManager aMgr = (InputMethodManager)MainActivity.Instance.GetSystemService(Context.InputMethodService);
				aMgr.HideSoftInputFromWindow(mRegistrationCodeEdit.WindowToken, HideSoftInputFlags.None);
			}
			exc.LogMessage(LogLevel.Debug, "Exit");
		}


		// Close 
		private void Close()
		{
			exc.LogMessage(LogLevel.Debug, "Enter");

			// hide keyboard
			ShowKeyboard(false);

			// refresh start view if registered. 
			if (ProModule.IsRegistered() && MainActivity.Instance.MainView.IsStartViewShowing())
			{
				MainActivity.Instance.MainView.RedrawStartView();
			}

			// refresh view 
			if (mRegisterComplete != null)
			{
				mRegisterComplete();
			}

			// close registration window 
			Dismiss();

			exc.LogMessage(LogLevel.Debug, "Exit");
		}



		// private data members 
		RegisterComplete mRegisterComplete;
		/// <summary>
		/// Set only by a successful login and never cleared while this window exists.
		/// </summary>
		bool mIsUserInfoValid;
		string mUserName;
		string mSelvovanUserID;
		BusyView mBusySpinner;
		Button mLoginButton;
		Button mCreateAccountButton;
		EditText mRegistrationCodeEdit;
		Button mConfirmButton;
	}
}

/*
 * Shows the current pro module license in a popup, read-only, and lets the user remove that
 * license. The constructor inflates the layout, then colors and wires the controls. It reads the
 * license once into mLicenseInfo and fills the fields through UpdateControls. Unregistering runs
 * as a chain: button click, yes/no confirmation, then asynchronous removal behind a busy spinner
 * the user cannot cancel. A completion handler then rereads the license, refreshes the controls
 * and reports the result. Both the Done button and a successful unregister finish through Close,
 * which may redraw the start view, then calls the caller's callback, then dismisses the popup.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using WelvaZo.Core;
using System;

namespace WelvaZo.Droid
{
    using static WelvaZo.Core.Map;
    public class ProModuleAccountDetailsView : PopupWindow
    {
        /// <summary>
        /// Callback that Close calls just before dismissing, whether or not anything changed.
        /// </summary>
        public delegate void RegistrationComplete();

        /// <summary>
        /// May be null; Close checks for null before calling it.
        /// </summary>
        RegistrationComplete mRegistrationComplete;

        /// <summary>
        /// Snapshot filled by ProModule.GetLicenseInfo, refreshed only in the constructor and after
        /// an unregister attempt; UpdateControls reads all displayed values from it.
        /// </summary>
        ProModule.LicenseInfo mLicenseInfo;

        BusyView mBusySpinner;
        EditText mRegistrationCodeEdit;
        EditText mRegisteredToEdit;

        Button mUnregisterButton;
        TextView mStatusLabel;
        TextView mExpirationLabel;

        public ProModuleAccountDetailsView(RegistrationComplete aRegistrationComplete)
            : base(MainActivity.Instance)
        {
            mRegistrationComplete = aRegistrationComplete;

            mBusySpinner = new BusyView();
            // Not cancelable, so the spinner stays up for the whole removal; only
            // OnUnregisterComplete hides it.
            mBusySpinner.SetCancelable(false);

            LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(inflater != null);
            View contentView = inflater.Inflate(Resource.Layout.proModuleAccountDetailsLayout, null);
            ContentView = contentView;

            Width = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent;
            Focusable = true;
            SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            RelativeLayout rootView = (RelativeLayout)this.ContentView.FindViewById(Resource.Id.pm_details_view_root);
            rootView.SetBackgroundColor(AppPalette.ViewBackground);

            View header = (View)this.ContentView.FindViewById(Resource.Id.toolbar);
            header.SetBackgroundColor(AppPalette.ToolBarBackground);

            TextView titleView = (TextView)this.ContentView.FindViewById(Resource.Id.title);
            titleView.SetBackgroundColor(AppPalette.ToolBarBackground);
            titleView.SetTextColor(AppPalette.ToolBarTextColor);
            titleView.Text = Localization.GetString("pm_registration");

            Button doneButton = (Button)this.ContentView.FindViewById(Resource.Id.done_button);
            doneButton.SetBackgroundColor(AppPalette.ButtonBackground);
            doneButton.SetTextColor(AppPalette.ToolBarTextColor);
            doneButton.Click += OnDone;

            TextView codeLabel = (TextView)this.ContentView.FindViewById(Resource.Id.pm_prompt_code_label);
            codeLabel.SetTextColor(AppPalette.ViewListEnabledText);

            mRegistrationCodeEdit = (EditText)this.ContentView.FindViewById(Resource.Id.pm_prompt_code_edit);
            mRegistrationCodeEdit.SetTextColor(AppPalette.ViewListDisabledText);
            // The code and name fields are display-only, filled from mLicenseInfo by
            // UpdateControls.
            mRegistrationCodeEdit.Enabled = false;

            TextView registerdToLabel = (TextView)this.ContentView.FindViewById(Resource.Id.pm_prompt_code_label2);
            registerdToLabel.SetTextColor(AppPalette.ViewListEnabledText);

            mRegisteredToEdit = (EditText)this.ContentView.FindViewById(Resource.Id.pm_prompt_code_edit2);
            mRegisteredToEdit.SetTextColor(AppPalette.ViewListDisabledText);
            mRegisteredToEdit.Enabled = false;

            mStatusLabel = (TextView)this.ContentView.FindViewById(Resource.Id.pm_status_label);
            mStatusLabel.SetTextColor(AppPalette.ViewText);
            mStatusLabel.Text = "";

            mExpirationLabel = (TextView)this.ContentView.FindViewById(Resource.Id.cpm_expiration_label);
            mExpirationLabel.SetTextColor(AppPalette.ViewText);
            mExpirationLabel.Text = "";

            mUnregisterButton = (Button)this.ContentView.FindViewById(Resource.Id.pm_unreg_button);
            mUnregisterButton.SetBackgroundColor(AppPalette.ToolBarBackground);
            mUnregisterButton.Click += OnUnregister;

            mLicenseInfo = new ProModule.LicenseInfo();
            // Passed by ref so GetLicenseInfo fills this field; this must run before
            // UpdateControls, which reads it.
            ProModule.GetLicenseInfo(ref mLicenseInfo);

            UpdateControls();

            UsageTracker.ReportPageView("ProModuleAccountDetailsView");
        }

        void OnDone(object aSender, EventArgs aArgs)
        {
            Close();
        }

        void OnUnregister(object aSender, EventArgs aArgs)
        {
            // Hides any soft keyboard attached to the registration code field's window before the
            // confirmation dialog appears.
            ShowKeyboard(false);
            MessageDialog confirmDialog = new MessageDialog(Localization.GetString("unregister_pm"),
                Localization.GetString("unregister_pm_confirm"), MessageDialog.Type.YesNo,
                false, 0, OnConfirmUnregister);
            confirmDialog.Show();
        }

        void OnConfirmUnregister(MessageDialog.ReturnCode aCode, int aInstance)
        {
            // Any answer other than Yes leaves the license and the popup unchanged.
            if (aCode == MessageDialog.ReturnCode.Yes)
            {
                mBusySpinner.SetMessage(Localization.GetString("unregistering"));
                mBusySpinner.Show();
                // The completion handler posts its work to the UI thread because it touches views.
                ProModule.RemoveLicenseAsync(OnUnregisterComplete);
            }
        }

        void OnUnregisterComplete(bool aIsSuccess, string aErrorMsg)
        {
            // All view and dialog work happens inside this block on the UI thread, whichever
            // thread delivered the result.
            MainActivity.Instance.RunOnUiThread(() =>
            {
                mBusySpinner.Hide();

                // Rereads the license before refreshing, so the fields show the real state after
                // both success and failure.
                ProModule.GetLicenseInfo(ref mLicenseInfo);
                UpdateControls();

                if (aIsSuccess)
                {
                    // On success, records the current local time in Configuration.LastProModuleAd.
                    Configuration.LastProModuleAd = DateTime.Now;
                }

                if (aIsSuccess)
                {
                    // Pressing OK on this dialog closes the popup through OnUnregisterSuccess.
                    MessageDialog dialog = new MessageDialog(Localization.GetString("hdr_pm_unreg_succeeded"),
                        Localization.GetString("pm_has_been_disabled"), MessageDialog.Type.OK,
                        false, 0, OnUnregisterSuccess);
                    dialog.Show();
                }
                else
                {
                    // The failure dialog shows aErrorMsg inside the localized format string. Its
                    // callback is null, so the popup stays open and the user can retry.
                    string errorString = string.Format(Localization.GetString("fmt_failed_to_unreg_pm"),
                        aErrorMsg);
                    MessageDialog errorDialog = new MessageDialog(Localization.GetString("hdr_pm_unreg_failed"),
                        errorString, MessageDialog.Type.OK, false, 0, null);
                    errorDialog.Show();
                }
            });
        }

        void OnUnregisterSuccess(MessageDialog.ReturnCode aCode, int aInstance)
        {
            Close();
        }

        void UpdateControls()
        {
            // The field values and the unregister button follow ProModule.IsRegistered. The status
            // label below follows mLicenseInfo.mStatus, and the two are worked out separately.
            if (ProModule.IsRegistered())
            {
                mRegistrationCodeEdit.Text = mLicenseInfo.mRegistrationCode;
                mRegisteredToEdit.Text = mLicenseInfo.mUserName;
                // The expiration is stored in UTC and shown as a short date in the device's local
                // time zone.
                mExpirationLabel.Text = string.Format(Localization.GetString("fmt_expiration"),
                    mLicenseInfo.mExpirationUTC.ToLocalTime().ToShortDateString());
                mUnregisterButton.Enabled = true;
            }
            else
            {
                mRegistrationCodeEdit.Text = Localization.GetString("not_registered");
                mRegisteredToEdit.Text = Localization.GetString("not_registered");
                mExpirationLabel.Text = Localization.GetString("expiration_na");
                mUnregisterButton.Enabled = false;
            }

            // Stays "???" for any status other than the four handled cases.
            string statusString = "???";
            switch (mLicenseInfo.mStatus)
            {
                case ProModule.LicenseStatus.NoLicenseFile:
                    statusString = Localization.GetString("na");
                    break;
                case ProModule.LicenseStatus.Active:
                    statusString = Localization.GetString("active");
                    break;
                case ProModule.LicenseStatus.Expired:
                    statusString = Localization.GetString("expired");
                    break;
                case ProModule.LicenseStatus.Revoked:
                    statusString = Localization.GetString("revoked");
                    break;
                default:
                    break;
            }

            mStatusLabel.Text = string.Format(Localization.GetString("fmt_status"), statusString);
        }

        void ShowKeyboard(bool aShow)
        {
            if (aShow)
            {
                InputMethodManager imm = (InputMethodManager)MainActivity.Instance.GetSystemService(Context.InputMethodService);
                imm.ShowSoftInput(mRegistrationCodeEdit, ShowFlags.Forced);
                imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
            }
            else
            {
                InputMethodManager imm = (InputMethodManager)MainActivity.Instance.GetSystemService(Context.InputMethodService);
                // Passing 0 as flags hides the keyboard tied to the registration code field's
                // window, whichever way it was opened.
                imm.HideSoftInputFromWindow(mRegistrationCodeEdit.WindowToken, 0);
            }
        }

        void Close()
        {
            // Redraws the start view only if no license remains and the start view is showing, so
            // it reflects the unregistered state.
            if (!ProModule.IsRegistered() && MainActivity.Instance.MainView.IsStartViewShowing())
            {
                MainActivity.Instance.MainView.RedrawStartView();
            }

            if (mRegistrationComplete != null)
            {
                // The callback runs before Dismiss, while the popup is still showing.
                mRegistrationComplete();
            }
            Dismiss();
        }
    }
}

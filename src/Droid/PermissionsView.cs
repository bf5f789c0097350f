/*
 * Shows a popup with one coloured status button each for storage, location and audio-recording
 * permissions. The constructor inflates the layout, styles it, wires the OK and Update buttons,
 * and then calls SetButtonStatus once. Because the status colours are read only at construction,
 * they show the permission state from when the popup was created. OK closes the popup. Update
 * opens the system settings app and then closes the popup.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
	using static WelvaZo.Core.Map;
	public class PermissionsView : PopupWindow
	{
		readonly Button mBtnStorage;
		readonly Button mBtnLocation;
		readonly Button mBtnRecordAudio;

		/// <summary>
		/// The base constructor receives the main activity as the popup's context, so
		/// MainActivity.Instance must already be set before this view is created.
		/// </summary>
		public PermissionsView() : base(MainActivity.Instance)
		{
			// Inflate the contents of the view
			LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
			Core.exc.Assert(inflater != null);
			var view = inflater.Inflate(Resource.Layout.PermissionsView, null);
			ContentView = view;

			Width = WindowManagerLayoutParams.WrapContent;
			Height = WindowManagerLayoutParams.WrapContent;
			Focusable = true;
			SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(AppPalette.PopupBackground)); // Dismiss menu on outside touch

			// Set object styles
			var layout = ContentView.FindViewById<LinearLayout>(Resource.Id.layoutRoot);
			layout.SetBackgroundColor(AppPalette.ViewBackground);
			var layoutButtons = ContentView.FindViewById<LinearLayout>(Resource.Id.layoutButtons);
			layoutButtons.SetBackgroundColor(AppPalette.ToolBarBackground);

			var header = ContentView.FindViewById<TextView>(Resource.Id.header);
			header.SetBackgroundColor(AppPalette.ToolBarBackground);
			header.SetTextColor(AppPalette.PopupHeaderText);
			header.Text = Localization.GetString("permissions");

			var buttonOk = ContentView.FindViewById<Button>(Resource.Id.btnOk);
			buttonOk.SetBackgroundColor(AppPalette.ButtonBackground);
			buttonOk.SetTextColor(AppPalette.ToolBarTextColor);
			buttonOk.Click += OnOK;

			mBtnStorage = ContentView.FindViewById<Button>(Resource.Id.btnStorage);
			// The permission buttons are disabled, so they work only as coloured indicators and
			// never react to taps.
			mBtnStorage.Enabled = false;
			var labelStorage = ContentView.FindViewById<TextView>(Resource.Id.labelStorage);
			labelStorage.Text = Localization.GetString("permits_ext_storage");
			labelStorage.SetTextColor(Android.Graphics.Color.Black);

			mBtnLocation = ContentView.FindViewById<Button>(Resource.Id.btnLocation);
			mBtnLocation.Enabled = false;
			var labelLocation = ContentView.FindViewById<TextView>(Resource.Id.labelLocation);
			labelLocation.Text = Localization.GetString("permits_location");
			labelLocation.SetTextColor(Android.Graphics.Color.Black);

			mBtnRecordAudio = ContentView.FindViewById<Button>(Resource.Id.btnRecordAudio);
			mBtnRecordAudio.Enabled = false;
			var labelRecordAudio = ContentView.FindViewById<TextView>(Resource.Id.labelRecordAudio);
			labelRecordAudio.Text = Localization.GetString("permits_record_audio");
			labelRecordAudio.SetTextColor(Android.Graphics.Color.Black);

			var buttonUpdate = ContentView.FindViewById<Button>(Resource.Id.btnUpdate);
			buttonUpdate.Click += OnUpdate;

			// This must run after the three permission buttons are looked up, because
			// SetButtonStatus uses those fields directly.
			SetButtonStatus();

			UsageTracker.ReportPageView("PermissionsView");
		}

		void OnOK(object aSender, System.EventArgs aArgs)
		{
			Dismiss();
		}

		void OnUpdate(object aSender, System.EventArgs aArgs)
		{
			// The settings app opens first, and then this popup closes. Any permission change made
			// there is not reflected here; a new PermissionsView would have to be created to show
			// it.
			MainActivity.Instance.ShowSettingsApp();
			Dismiss();
		}

		/// <summary>
		/// Each button gets a green background when the main activity reports its permission as
		/// granted and a red one otherwise. For example, granted location but no storage access
		/// gives a green location button and a red storage button.
		/// </summary>
		void SetButtonStatus()
		{
			var green = Android.Graphics.Color.Green;
			var red = Android.Graphics.Color.Red;
			var black = Android.Graphics.Color.Black;

			mBtnStorage.SetBackgroundColor(MainActivity.Instance.IsExternalStorageReadWritePermissionGranted() ? green : red);
			mBtnStorage.SetTextColor(black);
			mBtnLocation.SetBackgroundColor(MainActivity.Instance.IsLocationPermissionGranted() ? green : red);
			mBtnLocation.SetTextColor(black);
			mBtnRecordAudio.SetBackgroundColor(MainActivity.Instance.IsRecordAudioPermissionGranted() ? green : red);
			mBtnRecordAudio.SetTextColor(black);
		}
	}
}

/*
 * Edits the network RTK settings in a popup and writes them to the map configuration only when OK
 * passes validation. The constructor reads the stored RtkConfig and rebuilds the selected source
 * from its serialized string. It then fills the widgets and refreshes the ones derived from the
 * source. Picking a mount point validates host and port, downloads a caster source table and opens
 * a chooser whose result replaces mSource and mSelMountPoint. Both saving and downloading go
 * through ValidateSettings, which either shows a dialog or calls the given completion directly
 * with OK and 1. The completion handlers act only on that pair or on Yes.
 */
using WelvaZo.Core;
using global::Android.Graphics.Drawables;
using global::Android.Text;
using global::Android.Widget;
using global::Android.Views;

namespace WelvaZo.Droid
{
using static WelvaZo.Core.Map;
#region AdvancedGpsRtkConfigurationView

public class AdvancedGpsRtkConfigurationView : PopupWindow
{
	#region Constructors

	public AdvancedGpsRtkConfigurationView() : base( MainActivity.Instance )
	{
		// Snapshot of the stored settings; widgets are edited on their own and nothing is written
		// back until OnSaveConfigurationValidateComplete.
		Core.Configuration.RtkConfig	cfg = Core.Map.Configuration.GetRtkConfig();

		mSource = null;
		// An empty or unparsable source string leaves mSource null, which the rest of the class
		// treats as no mount point selected.
		if( cfg.mSourceInfo != null && cfg.mSourceInfo.Length > 0 )
		{
			NtripSourceTable.DataStream	src = new NtripSourceTable.DataStream();
			if( src.LoadFromString( cfg.mSourceInfo ) )
			{
				mSource = src;
			}
		}
		// Kept in step with mSource: empty when there is no source, otherwise its mount point.
		mSelMountPoint = "";
		if( mSource != null )
		{
			mSelMountPoint = mSource.mMountPoint;
		}

		// Held in a field because the interval button only displays text; the numeric dialog edits
		// this value.
		mLocUpdateIntervalSec = cfg.mLocUpdateIntervalSec;

		LayoutInflater	layoutInflater = MainActivity.Instance.GetSystemService( global::Android.Content.Context.LayoutInflaterService) as LayoutInflater;
		exc.Assert( layoutInflater != null );
		View view = layoutInflater.Inflate( Resource.Layout.advanced_gps_rtk_configuration_view, null );
		
		ContentView = view;
		Width = WindowManagerLayoutParams.WrapContent;
		Height = WindowManagerLayoutParams.WrapContent;
		Focusable = true;

		SetBackgroundDrawable( new ColorDrawable( AppPalette.PopupBackground ) );

		ContentView.FindViewById<LinearLayout>( Resource.Id.root_layout ).SetBackgroundColor( AppPalette.ViewBackground );

		TextView	title = ContentView.FindViewById<TextView>( Resource.Id.title );
		title.SetBackgroundColor( AppPalette.ToolBarBackground );
		title.SetTextColor( AppPalette.ToolBarTextColor );

		ContentView.FindViewById<LinearLayout>( Resource.Id.root_layout_button_bar ).SetBackgroundColor( AppPalette.ToolBarBackground );

		Button	btnOK = ContentView.FindViewById<Button>( Resource.Id.root_layout_button_bar_ok );
		btnOK.SetBackgroundColor( AppPalette.ButtonBackground );
		btnOK.SetTextColor( AppPalette.ToolBarTextColor );
		btnOK.Click += OnOK;

		Button	btnCancel = ContentView.FindViewById<Button>( Resource.Id.root_layout_button_bar_cancel );
		btnCancel.SetBackgroundColor( AppPalette.ButtonBackground );
		btnCancel.SetTextColor( AppPalette.ToolBarTextColor );
		btnCancel.Click += OnCancel;

		mEnabled = ContentView.FindViewById<CheckedTextView>( Resource.Id.advanced_gps_rtk_configuration_enabled );
		mEnabled.SetTextColor( AppPalette.ViewListEnabledText );
		mEnabled.Checked = cfg.mEnabled;
		mEnabled.Click += OnEnabled;

		TextView	host = ContentView.FindViewById<TextView>( Resource.Id.advanced_gps_rtk_configuration_host_label );
		host.SetTextColor( AppPalette.ToolBarTextColor );

		mHost = ContentView.FindViewById<EditText>( Resource.Id.advanced_gps_rtk_configuration_host );
		mHost.SetTextColor( AppPalette.ViewListEnabledText );
		mHost.Text = cfg.mHost;

		TextView	port = ContentView.FindViewById<TextView>( Resource.Id.advanced_gps_rtk_configuration_port_label );
		port.SetTextColor( AppPalette.ToolBarTextColor );

		mPort = ContentView.FindViewById<EditText>( Resource.Id.advanced_gps_rtk_configuration_port );
		mPort.SetTextColor( AppPalette.ViewListEnabledText );
		// A stored port of 0 is shown as an empty field, and saving an empty field stores 0 again,
		// so the round trip is stable.
		mPort.Text = cfg.mPort != 0 ? cfg.mPort.ToString() : "";

		TextView	userName = ContentView.FindViewById<TextView>( Resource.Id.advanced_gps_rtk_configuration_username_label );
		userName.SetTextColor( AppPalette.ToolBarTextColor );

		mUserName = ContentView.FindViewById<EditText>( Resource.Id.advanced_gps_rtk_configuration_username );
		mUserName.SetTextColor( AppPalette.ViewListEnabledText );
		mUserName.Text = cfg.mUserName;

		TextView	password = ContentView.FindViewById<TextView>( Resource.Id.advanced_gps_rtk_configuration_password_label );
		password.SetTextColor( AppPalette.ToolBarTextColor );

		mPassword = ContentView.FindViewById<EditText>( Resource.Id.advanced_gps_rtk_configuration_password );
		mPassword.SetTextColor( AppPalette.ViewListEnabledText );
		mPassword.Text = cfg.mPassword;

		mShowPassword = ContentView.FindViewById<CheckedTextView>( Resource.Id.advanced_gps_rtk_configuration_show_password );
		mShowPassword.SetTextColor( AppPalette.ViewListEnabledText );
		// The password starts hidden each time the view opens.
		mShowPassword.Checked = false;
		mShowPassword.Click += OnShowPassword;

		TextView	mountPoint = ContentView.FindViewById<TextView>( Resource.Id.advanced_gps_rtk_configuration_mount_point_label );
		mountPoint.SetTextColor( AppPalette.ToolBarTextColor );

		mMountPoint = ContentView.FindViewById<TextView>( Resource.Id.advanced_gps_rtk_configuration_mount_point );
		mMountPoint.SetTextColor( AppPalette.ViewListEnabledText );
		
		mMountPointDetails = ContentView.FindViewById<Button>( Resource.Id.advanced_gps_rtk_configuration_mount_point_details );
		mMountPointDetails.SetBackgroundColor( AppPalette.ToolBarBackground );
		mMountPointDetails.SetTextColor( AppPalette.ToolBarTextColor );
		mMountPointDetails.Click += OnMountPointDetails;

		Button	selMountPoint = ContentView.FindViewById<Button>( Resource.Id.advanced_gps_rtk_configuration_sel_mount_point );
		selMountPoint.SetBackgroundColor( AppPalette.ToolBarBackground );
		selMountPoint.SetTextColor( AppPalette.ToolBarTextColor );
		selMountPoint.Click += OnSelectMountPoint;

		mLocUpdateInterval = ContentView.FindViewById<Button>( Resource.Id.advanced_gps_rtk_configuration_update_interval );
		mLocUpdateInterval.SetBackgroundColor( AppPalette.ToolBarBackground );
		mLocUpdateInterval.SetTextColor( AppPalette.ToolBarTextColor );
		mLocUpdateInterval.Click += OnLocUpdateInterval;

		// These refreshes read the widgets and fields assigned above, so they must run after them.
		UpdatePasswordEditInputType();
		UpdateMountPoint();
		UpdateMountPointDetails();
		UpdateLocUpdateInterval();

		UsageTracker.ReportPageView( "AdvancedGpsNetworkRtkConfigurationView" );
	}

	#endregion // Constructors

	#region View Event Handlers

	private void OnEnabled( object aSender, System.EventArgs aArgs )
	{
		// CheckedTextView does not toggle itself on click, so the handler flips the state.
		mEnabled.Checked = !mEnabled.Checked;
	}

	private void OnShowPassword( object aSender, System.EventArgs aArgs )
	{
		mShowPassword.Checked = !mShowPassword.Checked;
		UpdatePasswordEditInputType();
	}

	private void OnMountPointDetails(object aSender, System.EventArgs aArgs)
	{
		if( mSource != null )
		{
			MessageDialog	dlg = new MessageDialog( Localization.GetString( "source_details" ), 
													 mSource.GetFullDescription(),
													 MessageDialog.Type.OK );
			dlg.Show();
		}
	}

	private void OnSelectMountPoint( object aSender, System.EventArgs aArgs )
	{
		// Download mode only requires host and port; the download itself happens in the completion
		// handler.
		ValidateSettings( true /* isDownloadingSourcetable */,
						  new MessageDialog.Complete( OnSelectMountPointValidateComplete ) );
	}

	private void OnLocUpdateInterval( object aSender, System.EventArgs aArgs )
	{
		// The same bounds are passed to the dialog and into the description text.
		const uint	minSec = 5;
		const uint	maxSec = 300;

		NumericInputDialog	dlg = new NumericInputDialog(
									string.Format( Localization.GetString( "fmt_location_update_interval_desc" ),
												   minSec, maxSec ),
									mLocUpdateIntervalSec,
									minSec, maxSec,
									OnLocUpdateIntervalComplete );
		dlg.ShowAutoCentered( MainActivity.Instance.GetLayoutRoot() );
	}

	private void OnLocUpdateIntervalComplete( NumericInputDialog.ReturnCode aCode, double aValue )
	{
		if( aCode == NumericInputDialog.ReturnCode.OK )
		{
			// The dialog returns a double that is truncated, e.g. 30.0 becomes 30; the button text
			// is then refreshed.
			mLocUpdateIntervalSec = (uint)aValue;
			UpdateLocUpdateInterval();
		}
	}

	private void OnSelectMountPointValidateComplete( MessageDialog.ReturnCode aCode, int aInstance )
	{
		// Proceeds only on the OK and 1 pair passed by a passing ValidateSettings, or on Yes from
		// a warning. The error dialogs are built with instance 0.
		if( ( aCode == MessageDialog.ReturnCode.OK && aInstance == 1 ) || aCode == MessageDialog.ReturnCode.Yes )
		{
			string		host = mHost.Text;
			// ValidateSettings in download mode has already required a non-empty port that passed
			// IsValidUInt16.
			ushort		port = StringUtils.GetUInt16( mPort.Text );

			NtripSourceTable	sourceTable = new NtripSourceTable();
			// The download fills sourceTable. On a false return an error is shown and the current
			// selection stays untouched.
			if( !MainActivity.Instance.DownloadNtripSourceTable( host, port, sourceTable ) )
			{
				MessageDialog 	emptySourceTableDlg = 
									new MessageDialog( Localization.GetString( "core_title_error" ), 
													   Localization.GetString( "source_table_download_failed" ), 
													   MessageDialog.Type.OK );
				emptySourceTableDlg.Show();
				return;
			}

			if( sourceTable.mDataStreamList.IsEmpty() )
			{
				MessageDialog 	emptySourceTableDlg = 
									new MessageDialog( Localization.GetString( "core_title_info" ), 
													   Localization.GetString( "no_ntrip_data_streams_available" ), 
													   MessageDialog.Type.OK );
				emptySourceTableDlg.Show();
			}
			else
			{
				NtripSourceTableView	sourceTableView = 
											new NtripSourceTableView( 
												sourceTable,
												mSelMountPoint,
												OnSelectMountPointComplete );

				// The chooser spans the display width and its height minus the status bar, placed
				// at the top-left.
				sourceTableView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
				sourceTableView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
				sourceTableView.ShowAtLocation( sourceTableView.ContentView, GravityFlags.NoGravity, 0, 0 );
			}
		}
	}

	private void OnSelectMountPointComplete( NtripSourceTableView.ReturnCode aCode, NtripSourceTable.DataStream aSource )
	{
		// A cancel or a null choice keeps the previous source. On success all three derived
		// widgets refresh, since the details button and the interval button depend on the source.
		if( aCode == NtripSourceTableView.ReturnCode.OK && aSource != null )
		{
			mSource = aSource;
			mSelMountPoint = mSource.mMountPoint;
			UpdateMountPoint();
			UpdateMountPointDetails();
			UpdateLocUpdateInterval();
		}
	}

	private void OnOK( object aSender, System.EventArgs aArgs )
	{
		ValidateSettings( false /* isDownloadingSourcetable */,
						  new MessageDialog.Complete( OnSaveConfigurationValidateComplete ) );
	}

	private void OnSaveConfigurationValidateComplete( MessageDialog.ReturnCode aCode, int aInstance )
	{
		// Same acceptance rule as the mount point handler: a clean validation or a Yes to a
		// warning.
		if( ( aCode == MessageDialog.ReturnCode.OK && aInstance == 1 ) || aCode == MessageDialog.ReturnCode.Yes )
		{
			// Validation succeeded.

			string	sourceInfo = "";
			// No source is saved as an empty string, which the constructor reads back as no
			// source.
			if( mSource != null )
			{
				sourceInfo = mSource.SaveToString();
			}

			ushort	port = 0;
			// Validation allows an empty port, which is stored as 0; TryParse also leaves 0 if
			// parsing fails.
			if( !string.IsNullOrEmpty( mPort.Text ) )
			{
				ushort.TryParse( mPort.Text, out port );
			}

			// A new RtkConfig built entirely from the widgets and fields replaces the stored one.
			Core.Configuration.RtkConfig	cfg = new Core.Configuration.RtkConfig();
			cfg.mEnabled = mEnabled.Checked;
			cfg.mHost = mHost.Text;
			cfg.mPort = port;
			cfg.mUserName = mUserName.Text;
			cfg.mPassword = mPassword.Text;
			cfg.mSourceInfo = sourceInfo;
			cfg.mLocUpdateIntervalSec = mLocUpdateIntervalSec;

			Core.Map.Configuration.SetRtkConfig( cfg );

			Dismiss();
		}
	}

	/// <summary>
	/// Closes without writing anything, so all edits made in the widgets are discarded.
	/// </summary>
	private void OnCancel( object aSender, System.EventArgs aArgs )
	{
		Dismiss();
	}

	#endregion // View Event Handlers

	#region Private Member Methods

	private void UpdatePasswordEditInputType()
	{
		// Based on example at http://stackoverflow.com/questions/7861426/android-native-edittext-inputtype-password-style
		// displayed when click eye icon. It seems like there is no way to find out actually what the current input type is set to on platforms below 4.4 http://stackoverflow.com/questions/17236340/setting-a-textviews-input-type-and-then-reading-it-back-gives-different-answer

		mPassword.InputType = InputTypes.ClassText;

		// Building the type from ClassText on every call makes the result depend only on
		// mShowPassword.Checked. Hidden gives ClassText, NoSuggestions and TextVariationPassword;
		// shown drops the password variation.
		mPassword.InputType |= InputTypes.TextFlagNoSuggestions;

		if( !mShowPassword.Checked )
		{
			mPassword.InputType |= InputTypes.TextVariationPassword;
		}
	}

	private void UpdateMountPoint()
	{
		// An empty selection shows the localized "none" text.
		mMountPoint.Text = string.IsNullOrEmpty( mSelMountPoint ) ? Localization.GetString( "none" ) :
																	mSelMountPoint;
	}

	private void UpdateMountPointDetails()
	{
		// Without a selected mount point the details button is greyed and disabled;
		// OnMountPointDetails also ignores clicks while mSource is null.
		if( string.IsNullOrEmpty( mSelMountPoint ) )
		{
			mMountPointDetails.SetTextColor( AppPalette.ToolBarTextColorDisabled );
			mMountPointDetails.Enabled = false;
		}
		else
		{
			mMountPointDetails.SetTextColor( AppPalette.ToolBarTextColor );
			mMountPointDetails.Enabled = true;
		}
	}

	/// <summary>
	/// With no source the button reads N/A and is disabled. With a source it shows the interval,
	/// e.g. 10 as "10 s", but is enabled only when the source is marked NMEA.
	/// </summary>
	private void UpdateLocUpdateInterval()
	{
		bool	isNmeaSource = false;
		string 	intervalSec = "N/A";

		if( mSource != null )
		{
			isNmeaSource = mSource.mNMEA;
			intervalSec = string.Format( "{0} s", mLocUpdateIntervalSec );
		}

		mLocUpdateInterval.Text = string.Format( Localization.GetString( "fmt_location_update_interval" ), 
												 intervalSec );

		if( isNmeaSource )
		{
			mLocUpdateInterval.SetTextColor( AppPalette.ToolBarTextColor );
			mLocUpdateInterval.Enabled = true;
		}
		else
		{
			mLocUpdateInterval.SetTextColor( AppPalette.ToolBarTextColorDisabled );
			mLocUpdateInterval.Enabled = false;
		}
	}

	/// <summary>
	/// Checks run in order and stop at the first dialog, which is handed aComplete. Host and port
	/// are format-checked only when filled. When saving with RTK enabled, a source, host and port
	/// are required; then Basic authentication with no user name, or any Digest source, raises a
	/// Yes/No warning. When downloading, host and port are required.
	/// </summary>
	private void ValidateSettings( bool aIsDownloadingSourcetable, MessageDialog.Complete aComplete )
	{
		// make sure host name is valid
		string	host = mHost.Text;
		if( !string.IsNullOrEmpty( host ) )
		{
			// A host passes if it is either a valid IP address or a valid host name.
			if( !StringUtils.IsValidIP( host ) &&
				!StringUtils.IsValidHostname( host ) )
			{
				MessageDialog	invalidPortDlg = new MessageDialog( "", Localization.GetString( "invalid_host" ), MessageDialog.Type.OK, false, 0, aComplete );
				invalidPortDlg.Show();
				return;
			}
		}

		// check that port if valid
		string		port = mPort.Text;
		if( !string.IsNullOrEmpty( port ) )
		{      
			if( !StringUtils.IsValidUInt16( port ) )
			{
				MessageDialog	invalidPortDlg = new MessageDialog( "", Localization.GetString( "invalid_port_number" ), MessageDialog.Type.OK, false, 0, aComplete );
				invalidPortDlg.Show();
				return;
			}
		}
    
		// With RTK disabled, saving needs nothing beyond the format checks above.
		if( !aIsDownloadingSourcetable )
		{
			if( mEnabled.Checked )
			{
				if( mSource == null )
				{
					MessageDialog	invalidPortDlg = new MessageDialog( "", Localization.GetString( "select_ntrip_mount_point" ), MessageDialog.Type.OK, false, 0, aComplete );
					invalidPortDlg.Show();
					return;
				}
				else if( string.IsNullOrEmpty( host ) || string.IsNullOrEmpty( port ) )
				{
					MessageDialog	invalidSettingsdlg = new MessageDialog( "", Localization.GetString( "enter_ntrip_host_port" ), MessageDialog.Type.OK, false, 0, aComplete );
					invalidSettingsdlg.Show();
					return;
				}

				if( mSource != null )
				{
					// warn about using basic authentication
					if( mSource.mAuthentication == NtripSourceTable.Authentication.Basic )
					{
						// Basic authentication warns only when no user name is entered; with a
						// user name it passes.
						if( string.IsNullOrEmpty( mUserName.Text ) )
						{
							MessageDialog	authDlg = new MessageDialog( Localization.GetString( "core_title_warning" ), 
																		 Localization.GetString( "ntrip_basic_authentication" ),
																		 MessageDialog.Type.YesNo, false, 0, aComplete );
							authDlg.Show();
							return;
						}
					}
					else if( mSource.mAuthentication == NtripSourceTable.Authentication.Digest )
					{
						// A Digest source always warns; answering Yes lets the caller continue.
						MessageDialog	authDlg = new MessageDialog( Localization.GetString( "core_title_warning" ), 
																	 Localization.GetString( "ntrip_digest_authentication" ),
																	 MessageDialog.Type.YesNo, false, 0, aComplete );
						authDlg.Show();
						return;
					}
				}
			}
		}
		else
		{
			// this being called to list source streams of NTRIP caster
			if( string.IsNullOrEmpty( host ) || string.IsNullOrEmpty( port ) )
			{
				MessageDialog	invalidSettingsdlg = new MessageDialog( "", Localization.GetString( "enter_ntrip_host_port" ), MessageDialog.Type.OK, false, 0, aComplete );
				invalidSettingsdlg.Show();
				return;
			}
		}

		// Reached only when nothing objected; this pair is what both completion handlers accept.
		aComplete( MessageDialog.ReturnCode.OK, 1 );
	}

	#endregion // Private Member Methods

	#region Private Member Data

	/// <summary>
	/// The selected caster stream, or null; it is serialized into mSourceInfo on save.
	/// </summary>
	private WelvaZo.Core.NtripSourceTable.DataStream			mSource;
	private CheckedTextView												mEnabled;
	private EditText													mHost;
	private EditText													mPort;
	private EditText													mUserName;
	private EditText													mPassword;
	private CheckedTextView												mShowPassword;
	private TextView													mMountPoint;
	private Button														mMountPointDetails;
	private Button														mLocUpdateInterval;

	private string														mSelMountPoint;
	/// <summary>
	/// Seconds; shown on mLocUpdateInterval and saved as mLocUpdateIntervalSec.
	/// </summary>
	private uint														mLocUpdateIntervalSec;

	#endregion // Private Member Data
}

#endregion // AdvancedGpsRtkConfigurationView
}

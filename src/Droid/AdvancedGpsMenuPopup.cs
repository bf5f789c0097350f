/*
 * Shows a popup list of advanced GPS actions and runs the one the user picks. The constructor
 * inflates the layout and installs an OptionsAdapter, whose rows and enabled flags are computed
 * once from the device connection state and the license check. It then sizes the popup to the
 * widest label. A click maps the row's RowContent to one handler, each of which calls into
 * MainActivity, and the popup then dismisses itself. The rows are built only at construction, so a
 * new popup is needed to reflect a changed connection state.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
	using static WelvaZo.Core.Map;
	public class AdvancedGpsMenuPopup : PopupWindow
	{
		#region Constructors

		public AdvancedGpsMenuPopup() : base( MainActivity.Instance )
		{
			LayoutInflater layoutInflater = MainActivity.Instance.GetSystemService( global::Android.Content.Context.LayoutInflaterService) as LayoutInflater;
			exc.Assert( layoutInflater != null );

			// Inflated with a null root because the popup owns the view directly through
			// ContentView.
			View view = layoutInflater.Inflate( Resource.Layout.advanced_gps_menu_popup, null );

			ContentView = view;
			// Wrap content is only provisional; the width is replaced below by the measured label
			// width once the adapter exists.
			Width = WindowManagerLayoutParams.WrapContent;
			Height = WindowManagerLayoutParams.WrapContent;
			// Focusable makes the popup take input focus so its list can be operated.
			Focusable = true;

			SetBackgroundDrawable( new ColorDrawable( AppPalette.PopupBackground ) );

			ListView listView = ContentView.FindViewById<ListView>( Resource.Id.list_view );
			listView.Divider = new ColorDrawable( AppPalette.PopupListDivider );
			listView.DividerHeight = AppPalette.ListViewDividerHeight;

			// Kept in a field because OnItemClick reads each clicked row's RowContent back from it
			// by position.
			mOptionsAdapter = new OptionsAdapter();
			listView.Adapter = mOptionsAdapter;
			listView.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>( OnItemClick );

			// Example: if the widest label plus four zeros measures 300 px, the popup is 300 px
			// wide, overriding wrap content.
			Width = mOptionsAdapter.GetMinimumWidth();

			UsageTracker.ReportPageView( "AdvancedGpsMenuPopup" );
		}

		#endregion // Constructors

		#region View Event Handlers

		private void OnItemClick( object aSender, AdapterView.ItemClickEventArgs aArgs )
		{
			// Positions are indices into the adapter's fixed list, so the position maps straight
			// to that row's RowContent.
			switch( mOptionsAdapter[ aArgs.Position ].mRowContent )
			{
				case RowContent.Connection :				OnConnection(); break;
				case RowContent.LocationInfo :				OnLocationInfo(); break;
				case RowContent.SatelliteInfo :				OnSatelliteInfo(); break;
				case RowContent.NmeaStream :				OnNmeaStream(); break;
				case RowContent.IpDeviceConfiguration :		OnIpDeviceConfiguration(); break;
				case RowContent.RtkConfiguration :			OnRtkConfiguration(); break;
				case RowContent.TestCompatibility :			OnTestCompatibility(); break;

				default:
					// Every RowContent value has a case, so reaching this means the adapter holds
					// an unexpected value.
					exc.Assert( false );
					break;
			}
			// Dismissed after every choice, including the connect toggle and the compatibility
			// dialog.
			Dismiss();
		}

		private void OnConnection()
		{
			// One row both connects and disconnects; its label was chosen at construction from
			// this same check.
			if( MainActivity.Instance.IsAdvancedGpsDeviceConnected() )
			{
				MainActivity.Instance.DisconnectAdvancedGpsDevice();
			}
			else
			{
				MainActivity.Instance.ConnectAdvancedGpsDevice();
			}
		}

		private void OnLocationInfo()
		{
			MainActivity.Instance.ShowAdvancedGpsInfoView( AdvancedGpsInfoView.Tab.Location );
		}

		private void OnSatelliteInfo()
		{
			MainActivity.Instance.ShowAdvancedGpsInfoView( AdvancedGpsInfoView.Tab.Satellites );
		}

		private void OnNmeaStream()
		{
			MainActivity.Instance.ShowAdvancedGpsInfoView( AdvancedGpsInfoView.Tab.NMEA );
		}

		private void OnIpDeviceConfiguration()
		{
			MainActivity.Instance.ConfigureIpGpsDevices();
		}

		private void OnRtkConfiguration()
		{
			MainActivity.Instance.ConfigureRTK();
		}

		private void OnTestCompatibility()
		{
			// The check runs on each click and only selects which message the dialog shows.
			bool	compatible = MainActivity.Instance.IsAdvancedGpsInternalDeviceCompatible();

			MessageDialog	dlg = new MessageDialog( 
				Localization.GetString( "pro_module" ),
				compatible ? Localization.GetString( "adv_internal_gps_supported" ) :
							  Localization.GetString( "adv_internal_gps_not_supported" ) );
			dlg.Show();
		}

		#endregion // View Event Handlers

		#region Private Types

		/// <summary>
		/// One value per menu row, in the order the adapter adds them; OnItemClick handles every
		/// value.
		/// </summary>
		private enum RowContent
		{
			Connection,
			LocationInfo,
			SatelliteInfo,
			NmeaStream,
			IpDeviceConfiguration,
			RtkConfiguration,
			TestCompatibility
		}

		#endregion // Private Types

		#region Private Member Data

		/// <summary>
		/// Row model holding the label, whether the row is enabled, and the action it triggers.
		/// Being a struct, the indexer hands out copies.
		/// </summary>
		private struct ItemData
		{
			public ItemData( string aLabel, bool aEnabled, RowContent aRowContent )
			{
				mLabel = aLabel;
				mEnabled = aEnabled;
				mRowContent = aRowContent;
			}

			public string mLabel;
			public bool mEnabled;
			public RowContent mRowContent;
		}

		private class OptionsAdapter : BaseAdapter<ItemData>
		{
			#region Constructors

			/// <summary>
			/// Rows are fixed here from two checks. Connection needs only the license; location,
			/// satellite and NMEA rows also need a connected device; IP and RTK configuration need
			/// the device disconnected; compatibility testing is always enabled. Example: licensed
			/// and connected gives the first four rows enabled, the next two disabled and the last
			/// enabled.
			/// </summary>
			public OptionsAdapter()
			{
				bool	advancedGpsDeviceConnected = MainActivity.Instance.IsAdvancedGpsDeviceConnected();
				bool	proModuleActive = ProModule.IsLicenseValid();

				mItems = new List<ItemData>();
				mItems.Add( new ItemData( advancedGpsDeviceConnected ? Localization.GetString( "disconnect_from_device" ) :
																	   Localization.GetString( "connect_to_device" ),
										  proModuleActive,
										  RowContent.Connection ) );
				mItems.Add( new ItemData( Localization.GetString( "location_info" ),
										  proModuleActive && advancedGpsDeviceConnected,
										  RowContent.LocationInfo ) );
				mItems.Add( new ItemData( Localization.GetString( "satellite_info" ),
										  proModuleActive && advancedGpsDeviceConnected,
										  RowContent.SatelliteInfo ) );
				mItems.Add( new ItemData( Localization.GetString( "nmea_stream" ),
										  proModuleActive && advancedGpsDeviceConnected,
										  RowContent.NmeaStream ) );
				mItems.Add( new ItemData( Localization.GetString( "ip_configuration" ),
										  proModuleActive && !advancedGpsDeviceConnected,
										  RowContent.IpDeviceConfiguration ) );
				mItems.Add( new ItemData( Localization.GetString( "rtk_configuration" ),
										  proModuleActive && !advancedGpsDeviceConnected,
										  RowContent.RtkConfiguration ) );
				mItems.Add( new ItemData( Localization.GetString( "test_compatibility" ),
										  true,
										  RowContent.TestCompatibility ) );
			}

			#endregion // Constructors

			#region Public Member Methods

			/// <summary>
			/// Measures each label in a throwaway TextView styled with the row text size and
			/// returns the widest bound in pixels, or 0 if there were no rows.
			/// </summary>
			public int GetMinimumWidth()
			{
				int	width = 0;

				// Use a TextView equivalent to the actual listview entries to determine required w/h.

				TextView	tv = new TextView( MainActivity.Instance );
				tv.SetTextSize( ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt );

				// Add 4 chars to width to compensate for far more narrow char 0.
				const int widthPadding = 4;

				Rect	r = new Rect();
				foreach( ItemData itemData in mItems )
				{
					// Example: a label "Satellites" is measured as "Satellites0000".
					string	text = itemData.mLabel + new string( '0', widthPadding );
					tv.Paint.GetTextBounds( text, 0, text.Length, r );
					width = Math.Max( r.Width(), width );
				}

				return width;
			}

			/// <summary>
			/// The list never changes after construction, so the position serves as a stable id.
			/// </summary>
			public override long GetItemId( int aPosition )
			{
				return aPosition;
			}

			public override ItemData this[ int aPosition ] 
			{ 
				get{ return mItems[ aPosition ]; }
			}

			public override int Count
			{
				get{ return mItems.Count; }
			}

			/// <summary>
			/// The same flag also picks the text color in GetView, so clickability and appearance
			/// stay in step.
			/// </summary>
			public override bool IsEnabled( int aPosition )
			{
				return mItems[ aPosition ].mEnabled;
			}

			public override View GetView( int aPosition, View aConvertView, ViewGroup aParent )
			{
				ItemData		itemData = mItems[ aPosition ];
				View			view = aConvertView;

				// A recycled view is reused as is; only a missing one is inflated.
				if( view == null )
				{ 
					LayoutInflater layoutInflater = MainActivity.Instance.GetSystemService( global::Android.Content.Context.LayoutInflaterService) as LayoutInflater;
					exc.Assert( layoutInflater != null );

					view = layoutInflater.Inflate( Resource.Layout.advanced_gps_menu_list_item, null );
				}

				TextView	textView = view.FindViewById<TextView>( Resource.Id.list_item_content );
				// Text, color and size are set on every call because a recycled view may still
				// carry another row's values.
				textView.Text = itemData.mLabel;
				textView.SetTextColor( itemData.mEnabled ? AppPalette.PopupListEnabledText : AppPalette.PopupListDisabledText );
				textView.SetTextSize( ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt );

				return view;
			}
			#endregion // Public Member Methods

			#region Private Member Data

			List<ItemData>					mItems;

			#endregion // Private Member Data
		}

		private OptionsAdapter				mOptionsAdapter;
		#endregion // Private Member Data
	}
}

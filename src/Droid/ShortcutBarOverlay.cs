/*
 * Builds a vertical strip of image buttons over the map for an external GPS device, for zooming
 * and for panning. The constructor creates every button and loads every icon once. Update then
 * clears the strip and re-adds only the groups switched on in the map configuration, swapping GPS
 * icons and enabled states to match the device connection state. Show calls Update, and the
 * connect handler calls it again after connecting or disconnecting so the icons follow. Zoom and
 * pan handlers each wrap one change of the main map view in its Begin and End calls.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using WelvaZo.Core;
using Bitmap = Android.Graphics.Bitmap;

namespace WelvaZo.Droid
{
	using static WelvaZo.Core.Map;
	public class ShortcutBarOverlay : LinearLayout
	{
		/// <summary>
		/// A connect toggle plus three buttons that open tabs of the GPS info view; the three are
		/// disabled unless the device is connected or reconnecting.
		/// </summary>
		private ImageButton mAdvGpsConnect;
		private ImageButton mAdvGpsLocation;
		private ImageButton mAdvGpsSatellites;
		private ImageButton mAdvGpsNMEA;

		private ImageButton mZoomIn;
		private ImageButton mZoomOut;

		private ImageButton mPanLeft;
		private ImageButton mPanRight;
		private ImageButton mPanUp;
		private ImageButton mPanDown;

		/// <summary>
		/// Icon pairs are kept so Update can swap images without reloading resources.
		/// </summary>
		private Bitmap mAdvGpsConnectedImage;
		private Bitmap mAdvGpsDisconnectedImage;
		private Bitmap mAdvGpsReconnectingImage;

		private Bitmap mAdvGpsLocationEnabledImage;
		private Bitmap mAdvGpsLocationDisabledImage;

		private Bitmap mAdvGpsSatellitesEnabledImage;
		private Bitmap mAdvGpsSatellitesDisabledImage;

		private Bitmap mAdvGpsNmeaEnabledImage;
		private Bitmap mAdvGpsNmeaDisabledImage;

		public ShortcutBarOverlay() : base(MainActivity.Instance)
		{
			// Starts hidden; Update only rebuilds while visible.
			Visibility = ViewStates.Invisible;

			Orientation = Android.Widget.Orientation.Vertical;

			SetBackgroundColor(AppPalette.ViewOverlayBackground);

			// Every icon, including the zoom and pan ones, is loaded with this same 0.6 scale.
			float lImageScale = 0.6f;

			// Adv GPS.

			mAdvGpsConnectedImage = ImageUtils.LoadScaledImage( Resource.Drawable.advgps_connected, lImageScale, true );
			mAdvGpsDisconnectedImage = ImageUtils.LoadScaledImage( Resource.Drawable.advgps_disconnected, lImageScale, true );
			mAdvGpsReconnectingImage = ImageUtils.LoadScaledImage(Resource.Drawable.advgps_reconnecting, lImageScale, true);

			mAdvGpsLocationEnabledImage = ImageUtils.LoadScaledImage( Resource.Drawable.advgps_location, lImageScale, true );
			mAdvGpsLocationDisabledImage = ImageUtils.LoadScaledImage( Resource.Drawable.advgps_location_disabled, lImageScale, true );

			mAdvGpsSatellitesEnabledImage = ImageUtils.LoadScaledImage( Resource.Drawable.advgps_satellites, lImageScale, true );
			mAdvGpsSatellitesDisabledImage = ImageUtils.LoadScaledImage( Resource.Drawable.advgps_satellites_disabled, lImageScale, true );

			mAdvGpsNmeaEnabledImage = ImageUtils.LoadScaledImage( Resource.Drawable.advgps_nmea, lImageScale, true );
			mAdvGpsNmeaDisabledImage = ImageUtils.LoadScaledImage( Resource.Drawable.advgps_nmea_disabled, lImageScale, true );

			// The connect button is never disabled, so it can both connect and disconnect.
			mAdvGpsConnect = new ImageButton( MainActivity.Instance );
			mAdvGpsConnect.SetBackgroundColor(Android.Graphics.Color.Transparent);
			mAdvGpsConnect.SetImageBitmap( mAdvGpsDisconnectedImage );
			mAdvGpsConnect.Click += OnAdvGpsConnect;

			// Starts with the disabled icon and Enabled false, matching what Update sets when the
			// device is not connected.
			mAdvGpsLocation = new ImageButton( MainActivity.Instance );
			mAdvGpsLocation.SetBackgroundColor(Android.Graphics.Color.Transparent);
			mAdvGpsLocation.SetImageBitmap( mAdvGpsLocationDisabledImage );
			mAdvGpsLocation.Enabled = false;
			mAdvGpsLocation.Click += OnAdvGpsLocation;

			mAdvGpsSatellites = new ImageButton( MainActivity.Instance );
			mAdvGpsSatellites.SetBackgroundColor(Android.Graphics.Color.Transparent);
			mAdvGpsSatellites.SetImageBitmap( mAdvGpsSatellitesDisabledImage );
			mAdvGpsSatellites.Enabled = false;
			mAdvGpsSatellites.Click += OnAdvGpsSatellites;

			mAdvGpsNMEA = new ImageButton( MainActivity.Instance );
			mAdvGpsNMEA.SetBackgroundColor(Android.Graphics.Color.Transparent);
			mAdvGpsNMEA.SetImageBitmap( mAdvGpsNmeaDisabledImage );
			mAdvGpsNMEA.Enabled = false;
			mAdvGpsNMEA.Click += OnAdvGpsNMEA;

			// Zoom.

			mZoomIn = new ImageButton( MainActivity.Instance );
			mZoomIn.SetBackgroundColor(Android.Graphics.Color.Transparent);
			mZoomIn.SetImageBitmap( ImageUtils.LoadScaledImage( Resource.Drawable.zoom_in, lImageScale, true ) );
			mZoomIn.Click += OnZoomIn;

			mZoomOut = new ImageButton( MainActivity.Instance );
			mZoomOut.SetBackgroundColor(Android.Graphics.Color.Transparent);
			mZoomOut.SetImageBitmap( ImageUtils.LoadScaledImage( Resource.Drawable.zoom_out, lImageScale, true ) );
			mZoomOut.Click += OnZoomOut;

			// Pan.

			mPanLeft = new ImageButton( MainActivity.Instance );
			mPanLeft.SetBackgroundColor(Android.Graphics.Color.Transparent);
			mPanLeft.SetImageBitmap( ImageUtils.LoadScaledImage( Resource.Drawable.pan_left, lImageScale, true ) );
			mPanLeft.Click += OnPanLeft;

			mPanRight = new ImageButton( MainActivity.Instance );
			mPanRight.SetBackgroundColor(Android.Graphics.Color.Transparent);
			mPanRight.SetImageBitmap( ImageUtils.LoadScaledImage( Resource.Drawable.pan_right, lImageScale, true ) );
			mPanRight.Click += OnPanRight;

			mPanUp = new ImageButton( MainActivity.Instance );
			mPanUp.SetBackgroundColor(Android.Graphics.Color.Transparent);
			mPanUp.SetImageBitmap( ImageUtils.LoadScaledImage( Resource.Drawable.pan_up, lImageScale, true ) );
			mPanUp.Click += OnPanUp;

			mPanDown = new ImageButton( MainActivity.Instance );
			mPanDown.SetBackgroundColor(Android.Graphics.Color.Transparent);
			mPanDown.SetImageBitmap( ImageUtils.LoadScaledImage( Resource.Drawable.pan_down, lImageScale, true ) );
			mPanDown.Click += OnPanDown;
		}

		public bool IsShowing()
		{
			return Visibility == ViewStates.Visible;
		}

		public void Show()
		{
			if (!IsShowing())
			{
				Visibility = ViewStates.Visible;

				// Rebuilds on becoming visible, since Update calls made while hidden do nothing.
				Update();
			}
		}

		public void Hide()
		{
			Visibility = ViewStates.Invisible;
		}

		public void Update()
		{
			if (IsShowing())
			{
				// Android rejects adding a view that already has a parent, so every child is
				// removed before the chosen buttons are re-added.
				RemoveAllViews();

				if (Core.Map.Configuration.ShowAdvGpsShortcut)
				{
					// Reconnecting enables the same three info buttons as Connected and differs
					// only in the connect icon; any other state shows the disabled icons and
					// disables those buttons.
					switch (MainActivity.Instance.GetAdvancedGpsDeviceConnectionState())
					{
						case AdvancedGpsDevice.ConnectionState.Connected:
							mAdvGpsConnect.SetImageBitmap( mAdvGpsConnectedImage );
							mAdvGpsLocation.SetImageBitmap( mAdvGpsLocationEnabledImage );
							mAdvGpsLocation.Enabled = true;
							mAdvGpsSatellites.SetImageBitmap( mAdvGpsSatellitesEnabledImage );
							mAdvGpsSatellites.Enabled = true;
							mAdvGpsNMEA.SetImageBitmap( mAdvGpsNmeaEnabledImage );
							mAdvGpsNMEA.Enabled = true;
							break;
						case AdvancedGpsDevice.ConnectionState.Reconnecting:
							mAdvGpsConnect.SetImageBitmap( mAdvGpsReconnectingImage );
							mAdvGpsLocation.SetImageBitmap( mAdvGpsLocationEnabledImage );
							mAdvGpsLocation.Enabled = true;
							mAdvGpsSatellites.SetImageBitmap( mAdvGpsSatellitesEnabledImage );
							mAdvGpsSatellites.Enabled = true;
							mAdvGpsNMEA.SetImageBitmap( mAdvGpsNmeaEnabledImage );
							mAdvGpsNMEA.Enabled = true;
							break;
						default:
							mAdvGpsConnect.SetImageBitmap( mAdvGpsDisconnectedImage );
							mAdvGpsLocation.SetImageBitmap( mAdvGpsLocationDisabledImage );
							mAdvGpsLocation.Enabled = false;
							mAdvGpsSatellites.SetImageBitmap( mAdvGpsSatellitesDisabledImage );
							mAdvGpsSatellites.Enabled = false;
							mAdvGpsNMEA.SetImageBitmap( mAdvGpsNmeaDisabledImage );
							mAdvGpsNMEA.Enabled = false;
							break;
					}

					// Children stack top to bottom in the order added: GPS, then zoom, then pan.
					AddView(mAdvGpsConnect);
					AddView(mAdvGpsLocation);
					AddView(mAdvGpsSatellites);
					AddView(mAdvGpsNMEA);
				}

				if (Core.Map.Configuration.ShowZoomShortcut)
				{
					AddView(mZoomIn);
					AddView(mZoomOut);
				}

				if (Core.Map.Configuration.ShowPanShortcut)
				{
					AddView(mPanLeft);
					AddView(mPanRight);
					AddView(mPanUp);
					AddView(mPanDown);
				}
			}
		}

		/// <summary>
		/// Toggles the device connection: a connected device is disconnected, otherwise a license
		/// check gates connecting.
		/// </summary>
		private void OnAdvGpsConnect(object aSender, EventArgs aArgs)
		{
			if (MainActivity.Instance.IsAdvancedGpsDeviceConnected())
			{
				MainActivity.Instance.DisconnectAdvancedGpsDevice();
			}
			else
			{
				// Without a valid license only a message is shown, and the method returns before
				// Update, so the icons stay as they were.
				if (!ProModule.IsLicenseValid())
				{
					MessageDialog lDialog = new MessageDialog(Localization.GetString("pro_module"), Localization.GetString("pm_required_adv_gps"), MessageDialog.Type.OK);
                    lDialog.Show();
					return;
				}

				MainActivity.Instance.ConnectAdvancedGpsDevice();
			}

			// Refreshes icons and enabled states to the new connection state.
			Update();
		}

		private void OnAdvGpsLocation(object aSender, EventArgs aArgs)
		{
			// Each info button opens the GPS info view on its own tab.
			MainActivity.Instance.ShowAdvancedGpsInfoView(AdvancedGpsInfoView.Tab.Location);
		}

		private void OnAdvGpsSatellites(object aSender, EventArgs aArgs)
		{
			MainActivity.Instance.ShowAdvancedGpsInfoView(AdvancedGpsInfoView.Tab.Satellites);
		}

		private void OnAdvGpsNMEA(object aSender, EventArgs aArgs)
		{
			MainActivity.Instance.ShowAdvancedGpsInfoView(AdvancedGpsInfoView.Tab.NMEA);
		}

		private void OnZoomIn(object aSender, EventArgs aArgs)
		{
			MainActivity.Instance.MainView.BeginZoom();
			// Factors 1.25 and 0.8 are reciprocals, so one zoom in followed by one zoom out
			// restores the scale.
			MainActivity.Instance.MainView.ChangeZoom(1.25);
			MainActivity.Instance.MainView.EndZoom();
		}

		private void OnZoomOut(object aSender, EventArgs aArgs)
		{
			MainActivity.Instance.MainView.BeginZoom();
			MainActivity.Instance.MainView.ChangeZoom(0.8);
			MainActivity.Instance.MainView.EndZoom();
		}

		private void OnPanLeft(object aSender, EventArgs aArgs)
		{
			// The step is a tenth of the normalized viewport width, e.g. 50 for a width of 500,
			// passed as a positive x change; OnPanRight uses the same size with the sign flipped.
			Rectangle2Dd lViewport = CoordinateMapper.GetViewportBounds();
			lViewport.Normalize();

			double lDx = lViewport.Width() / 10;
			double lDy = 0;

			// Begin and End bracket the single ChangePan call, as the zoom handlers do for
			// ChangeZoom.
			MainActivity.Instance.MainView.BeginPan();
			MainActivity.Instance.MainView.ChangePan(lDx, lDy);
			MainActivity.Instance.MainView.EndPan();
		}

		private void OnPanRight(object aSender, EventArgs aArgs)
		{
			Rectangle2Dd lViewport = CoordinateMapper.GetViewportBounds();
			lViewport.Normalize();

			double lDx = -lViewport.Width() / 10;
			double lDy = 0;

			MainActivity.Instance.MainView.BeginPan();
			MainActivity.Instance.MainView.ChangePan(lDx, lDy);
			MainActivity.Instance.MainView.EndPan();
		}

		private void OnPanUp(object aSender, EventArgs aArgs)
		{
			Rectangle2Dd lViewport = CoordinateMapper.GetViewportBounds();
			lViewport.Normalize();

			double lDx = 0;
			// Vertical steps use a tenth of the viewport height; up is a positive y change and
			// OnPanDown negates it.
			double lDy = lViewport.Height() / 10;

			MainActivity.Instance.MainView.BeginPan();
			MainActivity.Instance.MainView.ChangePan(lDx, lDy);
			MainActivity.Instance.MainView.EndPan();
		}

		private void OnPanDown(object aSender, EventArgs aArgs)
		{
			Rectangle2Dd lViewport = CoordinateMapper.GetViewportBounds();
			lViewport.Normalize();

			double lDx = 0;
			double lDy = -lViewport.Height() / 10;

			MainActivity.Instance.MainView.BeginPan();
			MainActivity.Instance.MainView.ChangePan(lDx, lDy);
			MainActivity.Instance.MainView.EndPan();
		}
	}
}

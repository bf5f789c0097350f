/*
 * Displays a scrolling list of position, fix quality, accuracy, course and connection status from
 * the advanced GPS device, refreshed every five seconds. The constructor inflates a layout and
 * binds a LocationInfoAdapter to its ListView, then EnableViewUpdates runs one update immediately
 * and starts a timer. Each timer tick is moved to the UI thread, where UpdateViews gathers the
 * latest data from MainActivity and its MainView and hands it to the adapter. The adapter then
 * rebuilds its whole row list. Callers display the layout returned by GetLayout rather than this
 * View, and call WillClose to stop the timer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using WelvaZo.Core;


namespace WelvaZo.Droid
{
	//===========================================================================

	public class AdvancedGpsInfoLocationView: View
	{
	//---------------------------------------------------------------------------

		private enum RowContent
		{
			/// <summary>
			/// Tags each row with the value it shows. Update adds rows in this order, but GetView
			/// draws only from mLabel and mViewType.
			/// </summary>
			LocationHeader,
			Latitude,
			Longitude,
			HeightMSL,
			GeoidSeparation,
			TimeLocal,
			FixHeader,
			FixType,
			DiffAge,
			ConfidenceHeader,
			HDOP,
			VDOP,
			PDOP,
			AccuracyHeader,
			HRMS,
			VRMS,
			Accuracy3D,
			CourseHeader,
			CourseOverGround,
			Speed,
			StatusHeader,
			Connected,
			RxNEMA,
			RecordingNMEA,
			NumSatsInView,
			NumSatsFixed,
			NtripRunning,
			RxRTCM
		};

	//---------------------------------------------------------------------------

		private enum ItemViewType : int
		{
			/// <summary>
			/// These values are passed to Android as view-type indices, so they must run from 0 up
			/// to NumTypes - 1. NumTypes must stay last because ViewTypeCount returns it as the
			/// number of types.
			/// </summary>
			Header = 0,
			Info,
			NumTypes
		};

	//---------------------------------------------------------------------------

		private struct ItemData
		{
			/// <summary>
			/// The complete display text of the row: the localized caption with the value already
			/// formatted in.
			/// </summary>
			public string mLabel;
			public RowContent mRowContent;
			public ItemViewType mViewType;

			public ItemData(string aLabel, RowContent aRowContent, ItemViewType aViewType)
			{
				mLabel = aLabel;
				mRowContent = aRowContent;
				mViewType = aViewType;
			}
		};

	//---------------------------------------------------------------------------

		private class ItemDataList : List<ItemData>
		{
			public ItemDataList() { }
			public ItemDataList(int aCapacity) : base(aCapacity) { }
		};

	//---------------------------------------------------------------------------

		private View mLayout;
		private ListView mLocationInfoListView;
		private LocationInfoAdapter mLocationInfoAdapter;

		/// <summary>
		/// Set once by EnableViewUpdates and never reset in this class. WillClose only disables the
		/// timer.
		/// </summary>
		private bool mViewUpdatesEnabled;
		/// <summary>
		/// Stops UpdateViews from running while it is already running; it is set and cleared on the
		/// UI thread around one update.
		/// </summary>
		private bool mViewUpdateInProgress;
		private Timer mViewUpdateTimer;
		
	//---------------------------------------------------------------------------

		public AdvancedGpsInfoLocationView(ViewGroup aParentView) : base(MainActivity.Instance)
		{
			LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
			exc.Assert(inflater != null);

		// inflate the view and assign it to the window
			mLayout = inflater.Inflate(Resource.Layout.advanced_gps_info_location_view, aParentView, false);

		// configure views
			LinearLayout layoutBack = mLayout.FindViewById<LinearLayout>(Resource.Id.layoutBack);
			layoutBack.SetBackgroundColor(AppPalette.ViewBackground);

			mLocationInfoListView = mLayout.FindViewById<ListView>(Resource.Id.locationInfoList);
			mLocationInfoListView.Divider = new ColorDrawable(AppPalette.ViewListDivider);
			mLocationInfoListView.DividerHeight = AppPalette.ListViewDividerHeight;

			mLocationInfoAdapter = new LocationInfoAdapter();
			mLocationInfoListView.Adapter = mLocationInfoAdapter;

			mViewUpdatesEnabled = false;
			mViewUpdateInProgress = false;
			// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
			// OnViewUpdateTimer goes through RunOnUiThread.
			mViewUpdateTimer = new Timer();
			mViewUpdateTimer.Elapsed += this.OnViewUpdateTimer;
			// 5000 ms, so the list refreshes every five seconds after the first, immediate update.
			mViewUpdateTimer.Interval = 5000;

		// start view updates
			EnableViewUpdates();
		}
		
	//---------------------------------------------------------------------------

		public View GetLayout()
		{
			return mLayout;
		}

	//---------------------------------------------------------------------------

		public void WillClose()
		{
		// disable updater
			mViewUpdateTimer.Enabled = false;
		}

	//---------------------------------------------------------------------------

		private void EnableViewUpdates()
		{
			// The first call fills the list at once and then starts the timer. Later calls do
			// nothing because the flag stays true.
			if (!mViewUpdatesEnabled)
			{
				mViewUpdatesEnabled = true;

			// start off update right now
				UpdateViews();

			// enable recurring updates
				mViewUpdateTimer.Enabled = true;
			}
		}

	//---------------------------------------------------------------------------

		private void UpdateViews()
		{
			// Both conditions must hold. Updates must have been enabled, and no other update may
			// be running.
			if (mViewUpdatesEnabled && !mViewUpdateInProgress)
			{
				mViewUpdateInProgress = true;
		
			// get latest location
				SatelliteData.LocationInfo locInfo = MainActivity.Instance.MainView.GetAdvancedGpsLocationInfo();

				// The connection state and NTRIP figures are collected from MainActivity and
				// MainView apart from the location info and passed to the adapter together.
				AdvancedGpsDevice.ConnectionState connectionState = MainActivity.Instance.GetAdvancedGpsDeviceConnectionState();

				bool isNtripRunning = MainActivity.Instance.MainView.IsNtripClientRunning();
				int numRxRtcm = MainActivity.Instance.MainView.GetNtripNumRxRtcm();

				mLocationInfoAdapter.Update(locInfo, connectionState, isNtripRunning, numRxRtcm);
				mViewUpdateInProgress = false;
			}
		}

	//---------------------------------------------------------------------------

		private void OnViewUpdateTimer(Object aSource, ElapsedEventArgs aArgs)
		{
			// The adapter and ListView must only be touched on the UI thread, so the tick is
			// posted there instead of updating directly from the timer thread.
			MainActivity.Instance.RunOnUiThread(() => 
				{
					UpdateViews();
				});
		}

	//---------------------------------------------------------------------------

		private class LocationInfoAdapter : BaseAdapter<ItemData>
		{
		//---------------------------------------------------------------------------

			ItemDataList mItems;
		
		//---------------------------------------------------------------------------

			public LocationInfoAdapter() : base()
			{
				mItems = new ItemDataList();
			}

		//---------------------------------------------------------------------------

			public override long GetItemId(int aPosition)
			{
				// The position itself is the id. Rows are rebuilt on every update, so an id only
				// identifies a slot in the list.
				return aPosition;
			}

		//---------------------------------------------------------------------------

			public override ItemData this[int aPosition]
			{
				get { return mItems[aPosition]; }
			}

		//---------------------------------------------------------------------------

			public override int Count
			{
				get { return mItems.Count; }
			}

		//---------------------------------------------------------------------------

			public override int ViewTypeCount
			{
				// Returns 2, which lets the ListView keep separate recycling pools for header and
				// info rows.
				get { return (int)ItemViewType.NumTypes; }
			}

		//---------------------------------------------------------------------------

			public override int GetItemViewType(int aPosition)
			{
				return (int)(mItems[aPosition].mViewType);
			}

		//---------------------------------------------------------------------------

			public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
			{
				var item = mItems[aPosition];

				// Android passes only a recycled view of the same type returned by
				// GetItemViewType, so a header row never gets an info layout.
				View view = aConvertView;

			// create a new view, if needed
				if (view == null)
				{
					LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
					exc.Assert(inflater != null);

					// Picks the small header or small info row layout; any other type trips the
					// assertion and leaves view null.
					switch ((ItemViewType)GetItemViewType(aPosition))
					{
						case ItemViewType.Header:
						{
							view = inflater.Inflate(Resource.Layout.info_list_row_header_small, null);
							break;
						}

						case ItemViewType.Info:
						{
							view = inflater.Inflate(Resource.Layout.info_list_row_info_small, null);
							break;
						}

						default:
						{
							exc.Assert(false);
							break;
						}
					}
				}

			// update view content, configure

				switch ((ItemViewType)GetItemViewType(aPosition))
				{
					case ItemViewType.Header:
					{
						// Colours are applied on every bind, not only at creation, so a recycled
						// view always gets the header styling.
						TextView headerText = view.FindViewById<TextView>(Resource.Id.labelText);
						headerText.SetBackgroundColor(AppPalette.ViewListHeaderBackground);
						headerText.SetTextColor(AppPalette.ViewListHeaderText);
						headerText.Text = item.mLabel;
						
						break;
					}

					case ItemViewType.Info:
					{
						// Info rows have a single TextView, because mLabel already contains both
						// the caption and the value.
						TextView labelText = view.FindViewById<TextView>(Resource.Id.labelText);
						labelText.SetTextColor(AppPalette.ViewListEnabledText);
						labelText.SetBackgroundColor(AppPalette.ViewListItem);
						labelText.Text = item.mLabel;
						
						break;
					}

					default:
					{
						exc.Assert(false);
						break;
					}
				}

				return view;
			}

		//---------------------------------------------------------------------------

			public void Update(SatelliteData.LocationInfo aLocInfo, AdvancedGpsDevice.ConnectionState aConnectionState, bool aIsNtripClientRunning, int aNumRxRtcm)
			{
				// The whole list is cleared and rebuilt on every update: 28 rows in six sections,
				// each header followed by its info rows, matching the RowContent order.
				mItems.Clear();

				mItems.Add(new ItemData(Localization.GetString("hdr_location"), RowContent.LocationHeader, ItemViewType.Header));
				mItems.Add(new ItemData(string.Format(Localization.GetString("fmt_latitude"), aLocInfo.GetLatitude()), RowContent.Latitude, ItemViewType.Info));
				mItems.Add(new ItemData(string.Format(Localization.GetString("fmt_longitude"), aLocInfo.GetLongitude()), RowContent.Longitude, ItemViewType.Info));
				// The format string is chosen by IsAdvancedGpsInternalDeviceConnected: ellipsoidal
				// height when it is true, MSL height otherwise. The row is tagged HeightMSL in
				// both cases.
				mItems.Add(new ItemData(string.Format(MainActivity.Instance.IsAdvancedGpsInternalDeviceConnected() ? Localization.GetString("fmt_height_ellipsoidal") : Localization.GetString("fmt_height_msl"), aLocInfo.GetAltitude()), RowContent.HeightMSL, ItemViewType.Info));
				mItems.Add(new ItemData(string.Format(Localization.GetString("fmt_geoid_separation"), aLocInfo.GetGeoid()), RowContent.GeoidSeparation, ItemViewType.Info));
				mItems.Add(new ItemData(string.Format(Localization.GetString("fmt_time_local"), aLocInfo.GetFixTimeUTC()), RowContent.TimeLocal, ItemViewType.Info));

				mItems.Add(new ItemData(Localization.GetString("hdr_fix"), RowContent.FixHeader, ItemViewType.Header));
				mItems.Add(new ItemData(string.Format(Localization.GetString("fmt_fix_type"), aLocInfo.GetFixType()), RowContent.FixType, ItemViewType.Info));
				mItems.Add(new ItemData(string.Format(Localization.GetString("fmt_diff_age"), aLocInfo.GetDiffAge()), RowContent.DiffAge, ItemViewType.Info));

				mItems.Add(new ItemData(Localization.GetString("hdr_confidence"), RowContent.ConfidenceHeader, ItemViewType.Header));
				// The DOP and RMS captions are fixed text and are not looked up through
				// Localization.
				mItems.Add(new ItemData(string.Format("HDOP: {0}", aLocInfo.GetHDOP()), RowContent.HDOP, ItemViewType.Info));
				mItems.Add(new ItemData(string.Format("VDOP: {0}", aLocInfo.GetVDOP()), RowContent.VDOP, ItemViewType.Info));
				mItems.Add(new ItemData(string.Format("PDOP: {0}", aLocInfo.GetPDOP()), RowContent.PDOP, ItemViewType.Info));

				mItems.Add(new ItemData(Localization.GetString("hdr_accuracy"), RowContent.AccuracyHeader, ItemViewType.Header));
				mItems.Add(new ItemData(string.Format("HRMS: {0}", aLocInfo.GetHRMS()), RowContent.HRMS, ItemViewType.Info));
				mItems.Add(new ItemData(string.Format("VRMS: {0}", aLocInfo.GetVRMS()), RowContent.VRMS, ItemViewType.Info));
				mItems.Add(new ItemData(string.Format(Localization.GetString("fmt_3d_accuracy"), aLocInfo.GetAccuracy3D()), RowContent.Accuracy3D, ItemViewType.Info));
			
				mItems.Add(new ItemData(Localization.GetString("hdr_course"), RowContent.CourseHeader, ItemViewType.Header));
				mItems.Add(new ItemData(string.Format(Localization.GetString("fmt_course_over_ground"), aLocInfo.GetCourseOverGround()), RowContent.CourseOverGround, ItemViewType.Info));
				mItems.Add(new ItemData(string.Format(Localization.GetString("fmt_speed"), aLocInfo.GetSpeed()), RowContent.Speed, ItemViewType.Info));

				mItems.Add(new ItemData(Localization.GetString("hdr_status"), RowContent.StatusHeader, ItemViewType.Header));
				mItems.Add(new ItemData(string.Format(Localization.GetString("fmt_connection"), AdvancedGpsDevice.GetConnectionStateString(aConnectionState)), RowContent.Connected, ItemViewType.Info));
				mItems.Add(new ItemData(string.Format(Localization.GetString("fmt_rx_nmea"), aLocInfo.GetNumRxNmea()), RowContent.RxNEMA, ItemViewType.Info));
				// Reads the NMEA logger state from MainActivity at update time rather than from
				// the values passed into Update.
				mItems.Add(new ItemData(string.Format(Localization.GetString("fmt_recording_nmea"), MainActivity.Instance.IsNmeaLoggerEnabled() ? Localization.GetString("yes") : Localization.GetString("no")), RowContent.RecordingNMEA, ItemViewType.Info));
				mItems.Add(new ItemData(string.Format(Localization.GetString("fmt_num_satellites_in_view"), aLocInfo.GetNumSatellitesInView()), RowContent.NumSatsInView, ItemViewType.Info));
				mItems.Add(new ItemData(string.Format(Localization.GetString("fmt_num_satellites_fixed"), aLocInfo.GetNumSatellitesFixed()), RowContent.NumSatsFixed, ItemViewType.Info));
				mItems.Add(new ItemData(string.Format(Localization.GetString("fmt_network_rtk"), aIsNtripClientRunning ? Localization.GetString("running") : Localization.GetString("stopped")), RowContent.NtripRunning, ItemViewType.Info));
				mItems.Add(new ItemData(string.Format(Localization.GetString("fmt_rx_rtcm"), aNumRxRtcm), RowContent.RxRTCM, ItemViewType.Info));

				// Makes the ListView call GetView again for the visible rows, so the new labels
				// appear.
				NotifyDataSetChanged();
			}

		//---------------------------------------------------------------------------
		};
	}
}

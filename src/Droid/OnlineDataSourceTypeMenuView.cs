/*
 * A popup that lists four online map source types with localized labels, one row checked, and OSM
 * preselected. OK passes the checked type to PickComplete, and Cancel passes Type.Undefined. The
 * selection lives in TypeAdapter. A row click stores the position and then calls
 * NotifyDataSetChanged so the rows redraw their check marks, and OnOK reads the index back and
 * maps it to a type through the adapter's indexer. Both buttons dismiss the popup whether or not a
 * callback is set.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Content;
using Android.App;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace WelvaZo.Droid
{
	internal class OnlineDataSourceTypeMenuView : PopupWindow
	{
		public enum ReturnCode
		{
			eOK,
			eCancel,
			/// <summary>
			/// OK is an alias with the same value as eOK.
			/// </summary>
			OK = eOK
		}

		public delegate void PickComplete( ReturnCode aCode, Core.OnlineDataSource.Type aType );

		private PickComplete mPickComplete;

		private TypeAdapter mTypeAdapter;


		public OnlineDataSourceTypeMenuView( PickComplete aPickComplete )
			: base( MainActivity.Instance )
		{
			mPickComplete = aPickComplete;

			LayoutInflater inflater = (LayoutInflater) MainActivity.Instance.GetSystemService( Context.LayoutInflaterService );
			Core.exc.Assert( inflater != null );
			View view = inflater.Inflate( Resource.Layout.online_data_source_type_list_view, null );

			ContentView = view;
			this.Width = ViewGroup.LayoutParams.WrapContent;
			this.Height = ViewGroup.LayoutParams.WrapContent;
			this.Focusable = true;

			SetBackgroundDrawable( new ColorDrawable( AppPalette.PopupBackground ) );

			RelativeLayout relLayout = ContentView.FindViewById<RelativeLayout>( Resource.Id.layout_source_table_view );
			relLayout.SetBackgroundColor( AppPalette.ViewBackground );

			ContentView.FindViewById<View>( Resource.Id.view_ntrip_sel_header ).SetBackgroundColor( AppPalette.ToolBarBackground );

			TextView textView = ContentView.FindViewById<TextView>( Resource.Id.text_ntrip_sel_pick_source );
			textView.SetBackgroundColor( AppPalette.ToolBarBackground );
			textView.SetTextColor( AppPalette.ToolBarTextColor );
			textView.Text = Core.Localization.GetString( "select_source_type" );

			Button button = ContentView.FindViewById<Button>( Resource.Id.button_ntrip_sel_ok );
			button.SetBackgroundColor( AppPalette.ButtonBackground );
			button.SetTextColor( AppPalette.ToolBarTextColor );
			button.Click += OnOK;

			button = ContentView.FindViewById<Button>( Resource.Id.button_ntrip_sel_cancel );
			button.SetBackgroundColor( AppPalette.ButtonBackground );
			button.SetTextColor( AppPalette.ToolBarTextColor );
			button.Click += OnCancel;

			ListView listView = ContentView.FindViewById<ListView>( Resource.Id.list_source_types );
			listView.Divider = new ColorDrawable( AppPalette.ViewListDivider );
			listView.DividerHeight = AppPalette.ListViewDividerHeight;

			// OSM is the second listed row (index 1), so that row starts checked.
			mTypeAdapter = new TypeAdapter( Core.OnlineDataSource.Type.OSM );
			listView.Adapter = mTypeAdapter;
			listView.ItemClick += OnSettingClicked;

			Core.Map.UsageTracker.ReportPageView( "OnlineDataSourceTypeMenuView" );
		}


		private void OnSettingClicked( object aSender, AdapterView.ItemClickEventArgs aArgs )
		{
			mTypeAdapter.SetSelItem( aArgs.Position );
			// SetSelItem does not notify the list itself, so the redraw is triggered here.
			mTypeAdapter.NotifyDataSetChanged();
		}


		private void OnOK( object aSender, EventArgs aArgs )
		{
			if (mPickComplete != null)
			{
				int typeIdx = mTypeAdapter.GetSelItem();
				// The index is always a valid row here. It starts at the OSM row and only ever
				// changes to a clicked position.
				Core.OnlineDataSource.Type curType = mTypeAdapter[typeIdx].mType;
				mPickComplete( ReturnCode.eOK, curType );
			}
			Dismiss();
		}


		private void OnCancel( object aSender, EventArgs aArgs )
		{
				if (mPickComplete != null)
					mPickComplete( ReturnCode.eCancel, Core.OnlineDataSource.Type.Undefined );
			Dismiss();
		}


		/// <summary>
		/// Pairs a row's localized label with the source type it stands for.
		/// </summary>
		private struct ItemData
		{
			public string mLabel;
			public Core.OnlineDataSource.Type mType;


			public ItemData( string aLabel, Core.OnlineDataSource.Type aType )
			{
				mLabel = aLabel;
				mType = aType;
			}
		}


		private class ItemDataList : List<ItemData>
		{
			public ItemDataList()
			{
			}


			public ItemDataList( int aCapacity )
				: base( aCapacity )
			{
			}
		}


		private class TypeAdapter : BaseAdapter<ItemData>
		{
			private ItemDataList mItems;

			private int mSelItemIdx;


			public TypeAdapter( Core.OnlineDataSource.Type aDefType )
			{
				SetItemData( aDefType );
			}


			public int GetSelItem()
			{
				return mSelItemIdx;
			}


			public void SetSelItem( int aIdx )
			{
				mSelItemIdx = aIdx;
			}


			public override long GetItemId( int aPosition )
			{
				return aPosition;
			}


			public override ItemData this[int aPosition]
			{
				get
				{
					return mItems[aPosition];
				}
			}


			public override int Count
			{
				get
				{
					return mItems.Count;
				}
			}


			/// <summary>
			/// aConvertView is reused when it is supplied, so the label, colors and check state
			/// below are set again on every call to overwrite whatever the reused row showed
			/// before.
			/// </summary>
			public override View GetView( int aPosition, View aConvertView, ViewGroup aParent )
			{
				ItemData itemData = mItems[aPosition];

				View view = aConvertView;
				if (view == null)
				{
					LayoutInflater inflater = (LayoutInflater) MainActivity.Instance.GetSystemService( Context.LayoutInflaterService );
					Core.exc.Assert( inflater != null );
					view = inflater.Inflate( Resource.Layout.online_data_source_type_list_view_item, null );
				}

				CheckedTextView item = view.FindViewById<CheckedTextView>( Resource.Id.text_online_source_type );
				item.SetBackgroundColor( AppPalette.ViewBackground );
				item.SetTextColor( AppPalette.ViewListEnabledText );
				item.Text = itemData.mLabel;

				item.Checked = (aPosition == mSelItemIdx);

				return view;
			}


			/// <summary>
			/// The row order here fixes the indices that OnOK maps back to types: 0 is Google Maps,
			/// 1 is OSM, 2 is WMS and 3 is WMTS.
			/// </summary>
			private void SetItemData( Core.OnlineDataSource.Type aDefType )
			{
				mItems = new ItemDataList();
				mItems.Add( new ItemData( Core.Localization.GetString( "google_maps_source" ), Core.OnlineDataSource.Type.GoogleMaps ) );
				mItems.Add( new ItemData( Core.Localization.GetString( "osm_source" ), Core.OnlineDataSource.Type.OSM ) );
				mItems.Add( new ItemData( Core.Localization.GetString( "wms_source" ), Core.OnlineDataSource.Type.WMS ) );
				mItems.Add( new ItemData( Core.Localization.GetString( "wmts_source" ), Core.OnlineDataSource.Type.WMTS ) );

				// The index stays -1, leaving no row checked, when aDefType is none of the four
				// listed types.
				mSelItemIdx = -1;
				for (int i = 0; i < mItems.Count; i++)
				{
					if (mItems[i].mType == aDefType)
					{
						mSelItemIdx = i;
						break;
					}
				}
			}
		}
	}
}

/*
 * Shows an NTRIP source table as a popup list of data streams sorted by mount point, lets the user
 * mark one row, and on OK passes the marked stream to the PickComplete callback. The nested
 * Adapter owns the selected index. Row clicks change it through SetSelItem, GetView draws the
 * check mark from it, and OnOK reads it back. Cancel reports a null stream. Both buttons dismiss
 * the popup, whether or not a callback exists.
 */
using System;
using Android.OS;
using Android.Content;
using Android.App;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace WelvaZo.Droid
{
	public class NtripSourceTableView : PopupWindow
	{
		public enum ReturnCode
		{
			OK,
			Cancel
		}

		public delegate void PickComplete( ReturnCode aCode, Core.NtripSourceTable.DataStream aSource );

		private PickComplete mPickComplete;

		private Adapter mAdapter;


		/// <summary>
		/// aDefMountPoint preselects the row whose mount point equals it. If no row matches, the
		/// first row is preselected.
		/// </summary>
		public NtripSourceTableView( Core.NtripSourceTable aSourceTable, string aDefMountPoint, PickComplete aPickComplete )
			: base( MainActivity.Instance )
		{
			mPickComplete = aPickComplete;

			LayoutInflater inflater = (LayoutInflater) MainActivity.Instance.GetSystemService( Context.LayoutInflaterService );
			Core.exc.Assert( inflater != null );
			View view = inflater.Inflate( Resource.Layout.ntrip_source_table_view, null );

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
			textView.Text = Core.Localization.GetString( "select_mount_point" );

			Button button = ContentView.FindViewById<Button>( Resource.Id.button_ntrip_sel_ok );
			button.SetBackgroundColor( AppPalette.ButtonBackground );
			button.SetTextColor( AppPalette.ToolBarTextColor );
			button.Click += OnOK;

			button = ContentView.FindViewById<Button>( Resource.Id.button_ntrip_sel_cancel );
			button.SetBackgroundColor( AppPalette.ButtonBackground );
			button.SetTextColor( AppPalette.ToolBarTextColor );
			button.Click += OnCancel;

			ListView listView = ContentView.FindViewById<ListView>( Resource.Id.list_ntrip_sources );
			listView.Divider = new ColorDrawable( AppPalette.ViewListDivider );
			listView.DividerHeight = AppPalette.ListViewDividerHeight;

			mAdapter = new Adapter( aSourceTable, aDefMountPoint );
			listView.Adapter = mAdapter;
			listView.ItemClick += OnItemClicked;

			Core.Map.UsageTracker.ReportPageView( "NtripSourceTableView" );
		}


		private void OnItemClicked( object aSender, AdapterView.ItemClickEventArgs aArgs )
		{
			// The adapter redraws only when the clicked position differs from the stored one.
			mAdapter.SetSelItem( aArgs.Position );
		}


		private void OnOK( object aSender, EventArgs aArgs )
		{
			if (mPickComplete != null)
			{
				int selItemIdx = mAdapter.GetSelItem();
				// This guards against an empty list. There Count is 0 and the index is 0, so the
				// check fails, no callback runs, and the popup just closes below.
				if (selItemIdx != -1 && selItemIdx < mAdapter.Count)
				{
					Core.NtripSourceTable.DataStream selItem = mAdapter[selItemIdx];
					mPickComplete( ReturnCode.OK, selItem );
				}
			}
			Dismiss();
		}


		private void OnCancel( object aSender, EventArgs aArgs )
		{
			if (mPickComplete != null)
				mPickComplete( ReturnCode.Cancel, null );
			Dismiss();
		}


		private class Adapter : BaseAdapter<Core.NtripSourceTable.DataStream>
		{
			/// <summary>
			/// These rows come from the source table, sorted by mount point, so row positions
			/// follow that order.
			/// </summary>
			private Core.NtripSourceTable.DataStreamList mItems;

			/// <summary>
			/// This is the position of the checked row. It starts at the default mount point's row,
			/// or 0, and afterwards takes each clicked position.
			/// </summary>
			private int mSelItemIdx;


			public Adapter( Core.NtripSourceTable aSourceTable, string aDefMountPoint )
			{
				mItems = aSourceTable.mDataStreamList;
				// string.CompareTo compares using the current culture, so the order follows the
				// device locale.
				mItems.Sort( ( Core.NtripSourceTable.DataStream x, Core.NtripSourceTable.DataStream y ) =>
					{
						return x.mMountPoint.CompareTo( y.mMountPoint );
					}
				);
				// The first row is the fallback. The loop stops at the first match, so if mount
				// points repeat, the earliest one in sorted order is chosen.
				mSelItemIdx = 0;
				for (int i = 0; i < mItems.Count; i++)
				{
					if (mItems[i].mMountPoint == aDefMountPoint)
					{
						mSelItemIdx = i;
						break;
					}
				}
			}


			public int GetSelItem()
			{
				return mSelItemIdx;
			}


			public void SetSelItem( int aIdx )
			{
				if (mSelItemIdx != aIdx)
				{
					mSelItemIdx = aIdx;
					NotifyDataSetChanged();
				}
			}


			/// <summary>
			/// A row's position also serves as its id.
			/// </summary>
			public override long GetItemId( int aPosition )
			{
				return aPosition;
			}


			public override Core.NtripSourceTable.DataStream this[int aPosition]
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
			/// A fresh row is inflated on every call and aConvertView is ignored, so each row gets
			/// its own info-button handler bound to its own position.
			/// </summary>
			public override View GetView( int aPosition, View aConvertView, ViewGroup aParent )
			{
				LayoutInflater inflater = (LayoutInflater) MainActivity.Instance.GetSystemService( Context.LayoutInflaterService );
				Core.exc.Assert( inflater != null );
				View view = inflater.Inflate( Resource.Layout.ntrip_source_table_view_item, null );

				CheckedTextView shortView = view.FindViewById<CheckedTextView>( Resource.Id.text_ntrip_item_short_desc );
				shortView.SetBackgroundColor( AppPalette.ViewBackground );
				shortView.SetTextColor( AppPalette.ViewListEnabledText );
				shortView.Text = mItems[aPosition].GetShortDescription();

				TextView longView = view.FindViewById<TextView>( Resource.Id.text_ntrip_item_long_desc );
				longView.SetBackgroundColor( AppPalette.ViewBackground );
				longView.SetTextColor( AppPalette.ViewListEnabledText );
				longView.Text = mItems[aPosition].GetDescriptionDetails();

				View btn = view.FindViewById<ImageButton>( Resource.Id.image_ntrip_view_info );
				btn.SetBackgroundColor( AppPalette.ButtonBackground );
				btn.Click += ( aSender, aArgs ) =>
				{
					OnFullDescription( aPosition );
				};
				// Keeping the image button unfocusable lets taps on the rest of the row still
				// raise the list's ItemClick.
				btn.Focusable = false;

				// The check mark is derived from the stored index on every draw, which is why
				// SetSelItem calls NotifyDataSetChanged.
				shortView.Checked = (aPosition == mSelItemIdx);

				return view;
			}


			/// <summary>
			/// Opens an OK-only MessageDialog with no callback that shows the stream's full
			/// description.
			/// </summary>
			private void OnFullDescription( int aPosition )
			{
				MessageDialog dlog = new MessageDialog( Core.Localization.GetString( "source_details" ), mItems[aPosition].GetFullDescription(), MessageDialog.Type.OK );
				dlog.Show();
			}
		}
	}
}

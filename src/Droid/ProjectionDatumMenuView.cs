/*
 * Shows a popup list of the datums available for one projection system and reports the user's
 * choice through a caller-supplied callback. The constructor inflates and colors the layout, wires
 * the OK and Cancel buttons, and attaches a DatumAdapter. That adapter builds the sorted row
 * labels and records the row index of the current datum. Tapping a row only moves the adapter's
 * selected index and redraws the list; nothing is reported until OK or Cancel. Each of those calls
 * the callback at most once and then dismisses the window.
 */
using Android.Widget;
using Android.Graphics.Drawables;
using WelvaZo.Core;
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Content;
using Android.Views;

namespace WelvaZo.Droid
{
	///////////////////////////////////////////////////////////////////////////
	// This class describes a popup menu for selecting a datum.
	///////////////////////////////////////////////////////////////////////////
	class ProjectionDatumMenuView : PopupWindow
	{
		///////////////////////////////////////////////////////////////////////////
		// pop-up can only return ok vs cancel
		///////////////////////////////////////////////////////////////////////////
		public enum ReturnCode
		{
			/// <summary>
			/// eOK is 0 and eCancel is 1; OK is an alias with the same value 0, so a caller may
			/// test against either name.
			/// </summary>
			eOK = 0,
			eCancel = 1,
			OK = eOK
		};

		// declare the callback delegate
		public delegate void PickComplete( ReturnCode aCode, Datum aDatum );

		/// <summary>
		/// Set once by the constructor and may be null, in which case OK and Cancel only close the
		/// popup without reporting anything.
		/// </summary>
		private PickComplete		mPickComplete;

		///////////////////////////////////////////////////////////////////////////
		// constructor builds the menu view from the datums of the projection
		///////////////////////////////////////////////////////////////////////////
		public ProjectionDatumMenuView( Datum aDatum,
										ProjSys aProjSys,
										PickComplete aPickComplete ) :
			base( MainActivity.Instance )
		{
			mPickComplete = aPickComplete;

			// inflate the custom popup layout
			LayoutInflater inflater = ( LayoutInflater ) MainActivity.Instance.GetSystemService( Android.Content.Context.LayoutInflaterService );
			exc.Assert( inflater != null );
			View popupView = inflater.Inflate( Resource.Layout.PopupGMProjDatum, null );
			ContentView = popupView;

			// Both dimensions wrap the inflated content, so the popup is sized by its layout
			// rather than stretched to the screen.
			Width = WindowManagerLayoutParams.WrapContent;
			Height = WindowManagerLayoutParams.WrapContent;
			Focusable = true;

			SetBackgroundDrawable( new ColorDrawable( AppPalette.PopupBackground ) );

			// color the control
			RelativeLayout rootPopup = popupView.FindViewById<RelativeLayout>( Resource.Id.rootPopup );
			rootPopup.SetBackgroundColor( AppPalette.ViewBackground );

			// set the title background
			View titleLayout = popupView.FindViewById<View>( Resource.Id.layout_title );
			titleLayout.SetBackgroundColor( AppPalette.ToolBarBackground );

			// set the title text
			TextView titleText = popupView.FindViewById<TextView>( Resource.Id.txt_title );
			titleText.SetBackgroundColor( AppPalette.ToolBarBackground );
			titleText.SetTextColor( AppPalette.ToolBarTextColor );
			titleText.Text = Localization.GetString( "projection_datum" );

			// setup the ok button
			Button okButton = popupView.FindViewById<Button>( Resource.Id.okButton );
			okButton.SetBackgroundColor( AppPalette.ButtonBackground );
			okButton.SetTextColor( AppPalette.ToolBarTextColor );
			okButton.Click += OnOK;

			// setup the cancel button
			Button cancelButton = popupView.FindViewById<Button>( Resource.Id.cancelButton );
			cancelButton.SetBackgroundColor( AppPalette.ButtonBackground );
			cancelButton.SetTextColor( AppPalette.ToolBarTextColor );
			cancelButton.Click += OnCancel;

			ListView settingsList = popupView.FindViewById<ListView>( Resource.Id.datumList );
			settingsList.Divider = new ColorDrawable( AppPalette.ViewListDivider );
			settingsList.DividerHeight = AppPalette.ListViewDividerHeight;
	
			// The adapter owns both the sorted rows and the selected index, and OnOK reads them
			// back through this field, so it has to be assigned before the list or buttons can
			// raise events.
			mDatumAdapter = new DatumAdapter( aDatum, aProjSys );
			settingsList.Adapter = mDatumAdapter;
			settingsList.ItemClick += OnSettingClicked;
			Map.UsageTracker.ReportPageView( "ProjectionDatumMenuView" );
		}

        /// <summary>
        /// Pairs a display label with its datum; ordering compares labels only, with
        /// string.Compare, which uses the current culture, so Sort puts rows in the user's locale
        /// order.
        /// </summary>
        struct ItemData : IComparable<ItemData> 
        {
			public readonly string 	mLabel;
			public readonly Datum 	mDatum;

			public ItemData( string aLabel,
							 Datum aDatum )
			{
				mLabel = aLabel;
				mDatum = aDatum;
			}

			public int CompareTo(ItemData value) 
			{
				return string.Compare( mLabel, value.mLabel );
			}
        }

        class ItemDataList : List<ItemData> 
        {
            public ItemDataList() : base()
            {
            }

            public ItemDataList( Int32 aCapacity ) : base( aCapacity ) 
            {
            }
        }

		private DatumAdapter      mDatumAdapter;

		// adapter for the datum list
		private class DatumAdapter : BaseAdapter<ItemData>
		{
			private ItemDataList	  mItems;
			/// <summary>
			/// Position in the sorted mItems of the ticked row, or -1 when no row is ticked; it is
			/// a position, not a datum, so it only means something while mItems keeps its current
			/// order.
			/// </summary>
			private int         	  mSelItemIdx;

			public DatumAdapter( Datum aDatum,
								 ProjSys aProjSys ) :
				base()
			{
				SetItemData( aDatum, aProjSys );
			}
			
			public int
			GetSelItem()
			{
				return mSelItemIdx;
			}

 			public void
 			SetSelItem( int aIdx )
 			{
				mSelItemIdx = aIdx;	
			}

			/// <summary>
			/// Row ids are simply positions, matching the position-based selection index.
			/// </summary>
			public override long GetItemId(int aPosition)
			{
				return aPosition;
			}

			public override ItemData this[int aPosition]
			{
				get { return mItems[aPosition]; }
			}

			public override int Count
			{
				get { return mItems.Count; }
			}

			public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
			{
				ItemData item = mItems[aPosition];

				// ListView passes a recycled row in aConvertView when it has one; only when it
				// passes null is a fresh row inflated.
				View view = aConvertView;
				if (view == null) // otherwise create a new one
				{
					LayoutInflater inflater = (LayoutInflater) MainActivity.Instance.GetSystemService( Android.Content.Context.LayoutInflaterService );
					exc.Assert( inflater != null );
					view = inflater.Inflate( Resource.Layout.ItemSelectDatum, null );
				}

				CheckedTextView item_name = view.FindViewById<CheckedTextView>( Resource.Id.item_name );
				item_name.SetBackgroundColor( AppPalette.ViewBackground );
				item_name.SetTextColor( AppPalette.ViewListEnabledText );

				item_name.Text = item.mLabel;
				// Set on every call, not just for new rows, because a recycled row still carries
				// the check state of the item it showed before.
				item_name.Checked = ( aPosition == mSelItemIdx );

				return view;
			}

			private void
			SetItemData( Datum aDatum,
						 ProjSys aProjSys )
			{
				// build the list of datums for the projection system

				DatumList datumList = ProjectionViewData.GetDatumList( aProjSys );
				// Capacity equals the source count because exactly one row is added per datum.
				mItems = new ItemDataList( datumList.Count );
				foreach ( Datum curDatum in datumList )
				{
					string datumName = ProjectionUtils.DatumToString( curDatum );
					string datumSuffix = DatumConvertor.GetDatumSuffix( curDatum );
					// The suffix is appended with no separator; a null or empty suffix leaves the
					// name as it is.
					if ( !string.IsNullOrEmpty( datumSuffix ) )
					{
						datumName += datumSuffix;
					}

					mItems.Add( new ItemData( datumName, curDatum ) );
				}

				// Sorting has to come before the search below so the index matches the displayed
				// order: labels [B, A] sort to [A, B], and a current datum labelled B then gets
				// index 1. List.Sort is not stable, so rows with equal labels have no fixed order.
				mItems.Sort();

				// find the selected item index
				mSelItemIdx = -1;
				// The search stops at the first match; if aDatum is not in the list the index
				// stays -1 and no row starts ticked.
				for ( int ii = 0; ii < mItems.Count; ii++ )
				{
					if ( mItems[ii].mDatum == aDatum )
					{
						mSelItemIdx = ii;
						break;
					}
				}
			}
		}

		private void OnSettingClicked( object aSender,
									AdapterView.ItemClickEventArgs aArgs )
		{
			// The clicked position is also the index into the sorted rows; NotifyDataSetChanged
			// makes the list call GetView again, which moves the tick to the new row.
			mDatumAdapter.SetSelItem( aArgs.Position );
			mDatumAdapter.NotifyDataSetChanged();
		}

		// the user has accepted the selection
		private void OnOK( object aSender,
						EventArgs aArgs )
		{
			if ( mPickComplete != null )
			{
				int selItem = mDatumAdapter.GetSelItem();
				// If nothing was ticked and no row was clicked, the index is -1 and there is no
				// choice to return.
				if ( selItem < 0 )
				{
					// Callers must check the return code, because on eCancel the datum argument is
					// always Datum.ADINDAN whatever was shown.
					mPickComplete( ReturnCode.eCancel, Datum.ADINDAN );
				}
				else
				{
					Datum selDatum = mDatumAdapter[selItem].mDatum;

					mPickComplete( ReturnCode.eOK, selDatum );
				}
			}

			// Runs even when no callback was supplied, so OK always closes the popup.
			Dismiss();
		}

		// the user has cancelled the operation
		private void OnCancel( object aSender,
							EventArgs aArgs )
		{
			if ( mPickComplete != null )
			{
				mPickComplete( ReturnCode.eCancel, Datum.ADINDAN );
			}

			Dismiss();
		}
	}
}

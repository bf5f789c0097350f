/*
 * Shows a popup list of the units allowed for one projection system and reports the picked unit to
 * a caller-supplied callback. The constructor inflates and colors the layout, hooks up OK and
 * Cancel, and installs a UnitsAdapter. That adapter builds sorted unit labels and finds the row of
 * the current unit. Row taps only update the adapter's selected index. OK or Cancel calls the
 * callback at most once and dismisses the popup.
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
	// This class describes a popup menu for selecting projection units.
	///////////////////////////////////////////////////////////////////////////
	class ProjectionUnitsMenuView : PopupWindow
	{
		///////////////////////////////////////////////////////////////////////////
		// pop-up can only return ok vs cancel
		///////////////////////////////////////////////////////////////////////////
		public enum ReturnCode
		{
			eOK = 0,
			eCancel = 1,
			/// <summary>
			/// eOK is 0 and eCancel is 1; OK is an alias for the value 0.
			/// </summary>
			OK = eOK
		};

		// declare the callback delegate
		public delegate void PickComplete( ReturnCode aCode, Unit aUnit );

		/// <summary>
		/// May be null; the buttons then just close the popup.
		/// </summary>
		private PickComplete		mPickComplete;

		///////////////////////////////////////////////////////////////////////////
		// constructor builds the menu view from the units of the projection
		///////////////////////////////////////////////////////////////////////////
		public ProjectionUnitsMenuView( Unit aUnit,
										ProjSys aProjSys,
										PickComplete aPickComplete ) :
			base( MainActivity.Instance )
		{
			mPickComplete = aPickComplete;

			// inflate the custom popup layout
			LayoutInflater inflater = ( LayoutInflater ) MainActivity.Instance.GetSystemService( Android.Content.Context.LayoutInflaterService );
			exc.Assert( inflater != null );
			View popupView = inflater.Inflate( Resource.Layout.PopupGMProjUnits, null );
			ContentView = popupView;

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
			titleText.Text = Localization.GetString( "projection_units" );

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

			ListView settingsList = popupView.FindViewById<ListView>( Resource.Id.unitsList );
			settingsList.Divider = new ColorDrawable( AppPalette.ViewListDivider );
			settingsList.DividerHeight = AppPalette.ListViewDividerHeight;

			// OnOK reads both the rows and the selected index back from this adapter, so it is
			// created before any event handler can run.
			mUnitsAdapter = new UnitsAdapter( aUnit, aProjSys );
			settingsList.Adapter = mUnitsAdapter;
			settingsList.ItemClick += OnSettingClicked;
			Map.UsageTracker.ReportPageView( "ProjectionUnitsMenuView" );
		}

        /// <summary>
        /// Couples a unit with its display label; CompareTo uses culture-sensitive string.Compare
        /// on labels only, which sets the row order after Sort.
        /// </summary>
        struct ItemData : IComparable<ItemData> 
        {
			public readonly string 	mLabel;
			public readonly Unit	mUnit;

			public ItemData( string aLabel,
							 Unit aUnit )
			{
				mLabel = aLabel;
				mUnit = aUnit;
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

		private UnitsAdapter      mUnitsAdapter;

		// adapter for the units list
		private class UnitsAdapter : BaseAdapter<ItemData>
		{
			private ItemDataList	  mItems;
			/// <summary>
			/// Position of the ticked row in sorted mItems, or -1 if none; it stays meaningful only
			/// while mItems keeps its order.
			/// </summary>
			private int         	  mSelItemIdx;

			public UnitsAdapter( Unit aUnit,
									ProjSys aProjSys ) :
				base()
			{
				SetItemData( aUnit, aProjSys );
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
			/// <summary>
			/// The returned view is either the recycled aConvertView or, when that is null, a newly
			/// inflated row.
			/// </summary>
			public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
			{
				ItemData item = mItems[aPosition];

				View view = aConvertView;
				if (view == null) // otherwise create a new one
				{
					LayoutInflater inflater = (LayoutInflater) MainActivity.Instance.GetSystemService( Android.Content.Context.LayoutInflaterService );
					exc.Assert( inflater != null );
					view = inflater.Inflate( Resource.Layout.ItemSelectUnits, null );
				}

				CheckedTextView item_name = view.FindViewById<CheckedTextView>( Resource.Id.item_name );
				item_name.SetBackgroundColor( AppPalette.ViewBackground );
				item_name.SetTextColor( AppPalette.ViewListEnabledText );

				item_name.Text = item.mLabel;
				// Assigned on every call because recycled rows keep the tick of whatever item they
				// last showed.
				item_name.Checked = ( aPosition == mSelItemIdx );

				return view;
			}

			private void
			SetItemData( Unit aUnit,
						 ProjSys aProjSys )
			{
				// build the list of units for the projection system

				UnitList unitList = ProjectionViewData.GetUnitList( aProjSys );
				// One row per unit, so the capacity is exact.
				mItems = new ItemDataList( unitList.Count );
				foreach ( Unit curUnit in unitList )
				{
					// Labels come from GetUnitDisplayName, so both the sort order and what the
					// user sees depend on that text.
					string unitName = ProjectionViewData.GetUnitDisplayName( curUnit );
					mItems.Add( new ItemData( unitName, curUnit ) );
				}

				// The sort precedes the search so the stored index matches display order: labels
				// [m, ft] become [ft, m], and a current unit labelled m gets index 1.
				mItems.Sort();
				
				// find the selected item index
				mSelItemIdx = -1;
				// The loop stops at the first unit equal to aUnit; if aUnit is not offered for
				// this projection, the index remains -1 and no row is ticked.
				for ( int ii = 0; ii < mItems.Count; ii++ )
				{
					if ( mItems[ii].mUnit == aUnit )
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
			// The tapped position is the index into the sorted rows; NotifyDataSetChanged triggers
			// GetView again so the tick moves.
			mUnitsAdapter.SetSelItem( aArgs.Position );
			mUnitsAdapter.NotifyDataSetChanged();
		}

		// the user has accepted the selection
		private void OnOK( object aSender,
						EventArgs aArgs )
		{
			if ( mPickComplete != null )
			{
				int selItem = mUnitsAdapter.GetSelItem();
				// With no tick and no click the index is -1, so nothing was chosen.
				if ( selItem >= 0 )
				{
					// Reached only with a non-negative index, which came either from the initial
					// search or from a tapped row's position.
					Unit selUnit = mUnitsAdapter[selItem].mUnit;

					mPickComplete( ReturnCode.eOK, selUnit );
				}
				else
				{
					// On eCancel the unit argument is always Unit.RADIANS, so callers must check
					// the code first.
					mPickComplete( ReturnCode.eCancel, Unit.RADIANS );
				}
			}

			Dismiss();
		}

		// the user has cancelled the operation
		private void OnCancel( object aSender,
							EventArgs aArgs )
		{
			if ( mPickComplete != null )
			{
				mPickComplete( ReturnCode.eCancel, Unit.RADIANS );
			}

			// Closes the popup even when no callback was given.
			Dismiss();
		}
	}
}

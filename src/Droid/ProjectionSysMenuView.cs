/*
 * Shows a popup list of projection systems and reports the chosen one through a caller-supplied
 * callback. The constructor inflates and colors the layout, wires the OK and Cancel buttons, and
 * attaches a ProjSysAdapter. That adapter merges the standard systems with the mesh-based ones the
 * main view reports, sorts them by label and records the row of the current system. Row taps only
 * move the adapter's selected index. OK or Cancel then invokes the callback at most once and
 * dismisses the window.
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
	// This class describes a popup menu for selecting a projection system.
	///////////////////////////////////////////////////////////////////////////
	class ProjectionSysMenuView : PopupWindow
	{
		///////////////////////////////////////////////////////////////////////////
		// pop-up can only return ok vs cancel
		///////////////////////////////////////////////////////////////////////////
		public enum ReturnCode
		{
			eOK = 0,
			eCancel = 1,
			/// <summary>
			/// eOK is 0 and eCancel is 1; OK is an alias that also has the value 0.
			/// </summary>
			OK = eOK
		};

		// declare the callback delegate
		public delegate void PickComplete( ReturnCode aCode, ProjSys aProjSys );

		/// <summary>
		/// May be null; then OK and Cancel simply dismiss without reporting a result.
		/// </summary>
		private PickComplete		mPickComplete;

		///////////////////////////////////////////////////////////////////////////
		// constructor builds the menu view from the available projection systems
		///////////////////////////////////////////////////////////////////////////
		public ProjectionSysMenuView( ProjSys aProjSys,
									  PickComplete aPickComplete ) :
			base( MainActivity.Instance )
		{
			mPickComplete = aPickComplete;

			// inflate the custom popup layout
			LayoutInflater inflater = ( LayoutInflater ) MainActivity.Instance.GetSystemService( Android.Content.Context.LayoutInflaterService );
			exc.Assert( inflater != null );
			View popupView = inflater.Inflate( Resource.Layout.PopupGMProjSys, null );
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
			titleText.Text = Localization.GetString( "projection_system" );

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

			ListView settingsList = popupView.FindViewById<ListView>( Resource.Id.projSysList );
			settingsList.Divider = new ColorDrawable( AppPalette.ViewListDivider );
			settingsList.DividerHeight = AppPalette.ListViewDividerHeight;

			// The adapter holds the rows and the selected index that OnOK later reads, so it must
			// exist before any list or button event arrives.
			mProjSysAdapter = new ProjSysAdapter( aProjSys );
			settingsList.Adapter = mProjSysAdapter;
			settingsList.ItemClick += OnSettingClicked;
			Map.UsageTracker.ReportPageView( "ProjectionSysMenuView" );
		}

        /// <summary>
        /// Label and system for one row; CompareTo orders by label alone using culture-sensitive
        /// string.Compare, which decides the row order after Sort.
        /// </summary>
        struct ItemData : IComparable<ItemData> 
        {
			public readonly string 	mLabel;
			public readonly ProjSys mProjSys;

			public ItemData( string aLabel,
							 ProjSys aProjSys )
			{
				mLabel = aLabel;
				mProjSys = aProjSys;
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

		private ProjSysAdapter    mProjSysAdapter;

		// adapter for the projection system list
		private class ProjSysAdapter : BaseAdapter<ItemData>
		{
			private ItemDataList	  mItems;
			/// <summary>
			/// Index of the ticked row in the sorted mItems, or -1 when nothing is ticked; it is
			/// only valid for the current order of mItems.
			/// </summary>
			private int         	  mSelItemIdx;

			public ProjSysAdapter( ProjSys aProjSys ) :
				base()
			{
				SetItemData( aProjSys );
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
			/// The row id is the position, consistent with storing the selection as a position.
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

				View view = aConvertView;
				// A recycled row from ListView is reused as is; a new one is inflated only when
				// aConvertView is null.
				if (view == null) // otherwise create a new one
				{
					LayoutInflater inflater = (LayoutInflater) MainActivity.Instance.GetSystemService( Android.Content.Context.LayoutInflaterService );
					exc.Assert( inflater != null );
					view = inflater.Inflate( Resource.Layout.ItemSelectProjSys, null );
				}

				CheckedTextView item_name = view.FindViewById<CheckedTextView>( Resource.Id.item_name );
				item_name.SetBackgroundColor( AppPalette.ViewBackground );
				item_name.SetTextColor( AppPalette.ViewListEnabledText );

				item_name.Text = item.mLabel;
				// Recomputed for every row shown, because a recycled view would otherwise keep the
				// tick of its previous item.
				item_name.Checked = ( aPosition == mSelItemIdx );

				return view;
			}

			private void
			SetItemData( ProjSys aProjSys )
			{
				// build the list of supported projection systems

				ProjSysList projSysList = ProjectionViewData.GetProjSysList();
				// Capacity covers only the standard systems; the mesh-based entries added
				// afterwards grow the list past it.
				mItems = new ItemDataList( projSysList.Count );
				foreach ( ProjSys curProjSys in projSysList )
				{
					string projName = ProjectionUtils.GetProjectionName( curProjSys );
					mItems.Add( new ItemData( projName, curProjSys ) );
				}

				// build a list of supported mesh projections from included data
				ProjSysList meshSystems = MainActivity.Instance.MainView.GetAvailableMeshBasedProjectionSystems();
				foreach( ProjSys meshSys in meshSystems )
				{
					// The localized "fmt_mesh_based" pattern wraps the plain projection name, so
					// mesh rows sort by that formatted text, not by the bare name.
					string projName = string.Format( Localization.GetString("fmt_mesh_based"), ProjectionUtils.GetProjectionName( meshSys ) );
					mItems.Add( new ItemData( projName, meshSys ) );
				}

				// One sort merges both groups, so mesh rows end up interleaved with standard ones
				// rather than kept at the end. It must run before the search so the index refers
				// to displayed rows.
				mItems.Sort();
				
				// find the selected item index
				mSelItemIdx = -1;
				// The first match wins: if the same ProjSys was added both as a standard and as a
				// mesh row, the one that sorts earlier gets the tick. If there is no match the
				// index stays -1.
				for ( int ii = 0; ii < mItems.Count; ii++ )
				{
					if ( mItems[ii].mProjSys == aProjSys )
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
			// The tapped position indexes the sorted rows directly; NotifyDataSetChanged redraws
			// visible rows so the tick follows the tap.
			mProjSysAdapter.SetSelItem( aArgs.Position );
			mProjSysAdapter.NotifyDataSetChanged();
		}

		// the user has accepted the selection
		private void OnOK( object aSender,
						EventArgs aArgs )
		{
			if ( mPickComplete != null )
			{
				int selItem = mProjSysAdapter.GetSelItem();
				// With no tick and no click the index is -1 and nothing was picked.
				if ( selItem < 0 )
				{
					// On eCancel the system argument is always ProjSys.GEO, so callers must look
					// at the return code before using it.
					mPickComplete( ReturnCode.eCancel, ProjSys.GEO );
				}
				else
				{
					ProjSys selMapProjSys = mProjSysAdapter[selItem].mProjSys;

					mPickComplete( ReturnCode.eOK, selMapProjSys );
				}
			}

			// Dismiss happens whether or not a callback exists.
			Dismiss();
		}

		// the user has cancelled the operation
		private void OnCancel( object aSender,
							EventArgs aArgs )
		{
			if ( mPickComplete != null )
			{
				mPickComplete( ReturnCode.eCancel, ProjSys.GEO );
			}

			Dismiss();
		}
	}
}

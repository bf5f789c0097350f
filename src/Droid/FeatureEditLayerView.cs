/*
 * Lets the user choose which layer the feature being edited goes into, then hands the choice back
 * through SetLayer and EditLayerComplete. LayerAdapter lists a fixed row for the
 * user-created-features overlay and a row for creating a new layer. After those come the other
 * overlays compatible with the feature's type, with the current layer pre-checked when it is among
 * them. OK branches on the checked row's kind. The new-layer path runs through a name prompt and a
 * possible duplicate-name warning, and the name is kept in mPendingNewLayerName between those
 * dialogs. Each completed path ends in EditLayerComplete, which notifies the owning view and
 * dismisses.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using WelvaZo.Core;

namespace WelvaZo.Droid {
	using static WelvaZo.Core.Map;

	public class FeatureEditLayerView : PopupWindow {
       private FeatureEditView mFeatureEditView;
       private LayerAdapter mLayerListAdapter;
       /// <summary>
       /// Holds the typed name until ValidateNewLayerNameComplete, because the warning dialog's
       /// callback receives only a return code and an instance number.
       /// </summary>
       private string mPendingNewLayerName;

       public FeatureEditLayerView( FeatureEditView aFeatureEditView ) : base( MainActivity.Instance ) {
            mFeatureEditView = aFeatureEditView;

            LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService( Context.LayoutInflaterService );
            exc.Assert( layoutInflater != null );
            View view = layoutInflater.Inflate( Resource.Layout.feature_edit_layer,null );
            ContentView = view;

            Width = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent;
            Focusable = true;
		    SetBackgroundDrawable( new ColorDrawable( AppPalette.PopupBackground ) );

            ContentView.FindViewById<RelativeLayout>( Resource.Id.popup_layout ).SetBackgroundColor( AppPalette.ViewBackground );

            ContentView.FindViewById<View>( Resource.Id.hdr_divider ).SetBackgroundColor( AppPalette.ToolBarBackground );
            TextView title = ContentView.FindViewById<TextView>( Resource.Id.hdr_text );
            title.SetBackgroundColor( AppPalette.ToolBarBackground );
            title.SetTextColor( AppPalette.PopupHeaderText );
            title.Text = Localization.GetString( "select_feature_layer" );

            ListView layers = ContentView.FindViewById<ListView>( Resource.Id.layer_list );
            layers.Divider = new ColorDrawable( AppPalette.ViewListDivider );
            layers.DividerHeight = AppPalette.ListViewDividerHeight;
            mLayerListAdapter = new LayerAdapter( mFeatureEditView );
            layers.Adapter = mLayerListAdapter;
            layers.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>( OnLayerClicked );

            View okButton = ContentView.FindViewById<Button>( Resource.Id.ok_btn );
            okButton.SetBackgroundColor( AppPalette.ButtonBackground );
            okButton.Click += new EventHandler( OnOK );

            View cancelButton = ContentView.FindViewById<Button>( Resource.Id.cancel_btn );
            cancelButton.SetBackgroundColor( AppPalette.ButtonBackground );
            cancelButton.Click += new EventHandler( OnCancel );

            UsageTracker.ReportPageView( "FeatureEditLayerView" );
       }

       private void OnLayerClicked( object aSender,AdapterView.ItemClickEventArgs aArgs ) {
            mLayerListAdapter.SetSelRow( aArgs.Position );
            mLayerListAdapter.NotifyDataSetChanged();
       }

       /// <summary>
       /// Acts on whichever row is checked, which is the pre-selected row until the user taps
       /// another. Only an existing layer can pass true to EditLayerComplete, and only for a
       /// templated feature; the other cases pass false.
       /// </summary>
       private void OnOK( object aSender,EventArgs aArgs ) {
            ItemData item = mLayerListAdapter.GetSelItem();
            switch ( item.mRowContent ) {
                 case RowContent.ExistingLayer:
                      mFeatureEditView.SetLayer( item.mOverlay );
                      bool setTemplateProperties = mFeatureEditView.IsTemplatedFeature();
                      EditLayerComplete( setTemplateProperties );
                      break;

                 case RowContent.UserCreatedFeatures:
                      SetUserCreatedFeaturesLayer();
                      break;

                 case RowContent.NewLayer:
                      GetNewLayerName();
                      break;
                default:
                      exc.Assert( false );
                      break;
            }
       }

       /// <summary>
       /// Leaves the layer unchanged, since SetLayer is never called, and reports false.
       /// </summary>
       private void OnCancel( object aSender,EventArgs aArgs ) {
            EditLayerComplete( false );
       }

       private void SetUserCreatedFeaturesLayer() {
            UserFeaturesOverlay overlay = MainActivity.Instance.MainView.GetUserFeaturesOverlay();
            mFeatureEditView.SetLayer( overlay );
            EditLayerComplete( false );
       }

       private void GetNewLayerName() {
            TextInputDialog dlg = new TextInputDialog( Localization.GetString( "layer_name" ),"",GetNewLayerNameComplete );
            dlg.ShowAutoCentered( MainActivity.Instance.GetLayoutRoot() );
       }

       /// <summary>
       /// Cancelling the prompt does nothing, and an empty name only shows a notice. In both cases
       /// no layer is created and the layer popup stays open.
       /// </summary>
       private void GetNewLayerNameComplete( TextInputDialog.ReturnCode aCode, string aName ) {
            if ( aCode == TextInputDialog.ReturnCode.OK ) {
                 if ( !String.IsNullOrEmpty( aName ) ) {
                      mPendingNewLayerName = aName;
                      ValidateNewLayerName();
                 } else {
                    MessageDialog dlg = new MessageDialog( "",Localization.GetString( "layer_name_required" ),MessageDialog.Type.OK,false,0,null );
                    dlg.Show();
                 }
            }
       }

       /// <summary>
       /// A duplicate name asks Yes/No rather than refusing. A unique name skips the dialog by
       /// calling the completion handler directly with Yes, so both routes share one creation path.
       /// </summary>
       private void ValidateNewLayerName() {
            if ( IsDuplicateLayerName( mPendingNewLayerName ) ) {
                string Message = String.Format( Localization.GetString( "fmt_layer_name_exists" ),mPendingNewLayerName );
                MessageDialog dlg = new MessageDialog( Localization.GetString( "core_title_warning" ),Message,MessageDialog.Type.YesNo,false,0,ValidateNewLayerNameComplete );
                dlg.Show();
            } else {
                 ValidateNewLayerNameComplete( MessageDialog.ReturnCode.Yes,0 );
            }
       }

       private void ValidateNewLayerNameComplete( MessageDialog.ReturnCode aCode,int aInstance ) {
             if ( aCode == MessageDialog.ReturnCode.Yes ) {
                  // On Yes the overlay is created, added to the main view and assigned to the
                  // feature before completion. After a confirmed warning this adds a second layer
                  // with the same description.
                  UserFeaturesOverlay overlay = new UserFeaturesOverlay( mPendingNewLayerName,CoordinateTransforms.GlobalProjection );
                  MainActivity.Instance.MainView.AddOverlay( overlay );
                  mFeatureEditView.SetLayer( overlay );
                  EditLayerComplete( false );
             }
       }

       /// <summary>
       /// Single exit for both successful and cancelled choices; the owning view is notified before
       /// the popup is dismissed.
       /// </summary>
       private void EditLayerComplete( bool aSetTemplateProperties ) 
       {
            mFeatureEditView.EditLayerComplete( aSetTemplateProperties );
            Dismiss();
        }

       /// <summary>
       /// Compares against every overlay's description, not only the compatible ones, ignoring
       /// case. For example, "Roads" and "roads" count as duplicates.
       /// </summary>
       private bool IsDuplicateLayerName( string aName ) {
            int  overlayCount = MainActivity.Instance.MainView.GetOverlayCount();
            for ( int i=0;i<overlayCount;i++ ) 
            {
                 string name = MainActivity.Instance.MainView.GetOverlayDescription( i );
                 if ( String.Compare( aName,name,true ) == 0 ) 
	                 return true;
            }
            return false;
       }

       /// <summary>
       /// Kind of each row; OnOK switches on it to decide what the row does.
       /// </summary>
       private enum RowContent {
            ExistingLayer,
            UserCreatedFeatures,
            NewLayer
        };

        private class ItemData {
		    public string				mDescription;
            /// <summary>
            /// Null for the new-layer row, whose overlay does not exist yet.
            /// </summary>
            public VectorOverlay		mOverlay;
            public RowContent			mRowContent;

            public ItemData( string aDescription,VectorOverlay aOverlay,RowContent aRowContent ) {
		        mDescription = aDescription;
                mOverlay = aOverlay;
                mRowContent = aRowContent;
            }
	    }

        private class LayerAdapter : BaseAdapter<ItemData> {
		private FeatureEditView mFeatureEditView;
		private List<ItemData> mItems;
        private int mSelRow;

		/// <summary>
		/// Row 0 is the user-created-features overlay and row 1 the new-layer entry, so listed
		/// layers start at index 2. The loop skips the user overlay so it is not listed twice.
		/// mSelRow keeps its default 0 unless the current layer is listed. For example, with
		/// compatible overlays A and B and current layer B, the rows are user, new, A, B and
		/// mSelRow becomes 3. A feature on the user overlay, or on a layer not in the list, starts
		/// with row 0 checked.
		/// </summary>
		public LayerAdapter( FeatureEditView aFeatureEditView ) {
                mFeatureEditView = aFeatureEditView;
                VectorOverlay overlay = mFeatureEditView.GetLayer();
                Feature.FeatureType featureType = mFeatureEditView.GetFeatureType();
		        VectorOverlayList vectorOverlays = MainActivity.Instance.MainView.GetOverlaysCompatibleWithFeatureType( featureType );
                // Capacity covers the two fixed rows plus every compatible overlay.
                mItems = new List<ItemData>( vectorOverlays.Count + 2 );
                mItems.Add( new ItemData( Localization.GetString( "user_created_features" ),
                                               MainActivity.Instance.MainView.GetUserFeaturesOverlay(),RowContent.UserCreatedFeatures ) );
                mItems.Add( new ItemData( Localization.GetString( "create_new_feature_layer" ),null,RowContent.NewLayer ) );
		        for ( int i=0;i<vectorOverlays.Count;i++ ) {
                      VectorOverlay vectorOverlay = vectorOverlays[i];
                      if ( vectorOverlay != MainActivity.Instance.MainView.GetUserFeaturesOverlay() ) {
		                   mItems.Add( new ItemData( vectorOverlay.GetDescription(),vectorOverlay,RowContent.ExistingLayer ) );

                           if ( overlay == vectorOverlay )
			                   mSelRow = mItems.Count - 1;
                      }
		        }
            }

            public void SetSelRow( int aSel ) {
                mSelRow = aSel;
            }

            public ItemData GetSelItem() {
                   return mItems[mSelRow];
            }
			
	        public override long GetItemId( int aPosition ) {
		        return aPosition;
	        }

	        public override int Count {
		        get { return mItems.Count; }
	        }

	        /// <summary>
	        /// Recycles aConvertView when given one. Text and Checked are set on every call, so
	        /// reused rows show the current selection.
	        /// </summary>
	        public override View GetView( int aPosition,View aConvertView,ViewGroup aParent ) {
                View view = aConvertView;
                if ( view == null ) {
                     LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService( Context.LayoutInflaterService );
                     exc.Assert( layoutInflater != null );
                     view = layoutInflater.Inflate( Resource.Layout.feature_edit_layer_item,null );
                }

	            CheckedTextView tv = view.FindViewById<CheckedTextView>( Resource.Id.text1 );
                tv.SetBackgroundColor( AppPalette.ViewBackground );
                tv.SetTextColor( AppPalette.ViewListEnabledText );
                tv.Text = mItems[aPosition].mDescription;
	            tv.Checked = ( aPosition == mSelRow );

	            return view;
            }

		    public override ItemData this[ int aPosition ] {
			    get { return mItems[aPosition]; }
	        }
	    }
    }
}

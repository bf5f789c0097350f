/*
 * Lets the user pick how new map features are created, from manual tap through GPS and picture
 * modes to cancel. ModeAdapter builds the rows once at construction, adding picture and
 * strike-and-dip rows only when point creation is enabled. A row click enables the matching mode
 * on MainActivity and marks a mode as selected before dismissing. The Dismiss override turns the
 * active feature tool off when the popup is dismissed without that mark.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;

namespace WelvaZo.Droid
{
  public class FeatureCreateModeMenuPopup : PopupWindow
  {
    public FeatureCreateModeMenuPopup() : base( MainActivity.Instance )
    {
      //Inflate the layout for the view
      LayoutInflater layoutInflater = ( LayoutInflater )MainActivity.Instance.GetSystemService( Context.LayoutInflaterService );
      Core.exc.Assert( layoutInflater != null );
      
        View inflatedView = layoutInflater.Inflate( Resource.Layout.popup_list, null );      

      ContentView = inflatedView;
      Focusable = true;
      SetBackgroundDrawable( new ColorDrawable( AppPalette.PopupBackground ) );

      ListView modeList = ContentView.FindViewById<ListView>( Resource.Id.list );
      modeList.Divider = new ColorDrawable( AppPalette.PopupListDivider );
      modeList.DividerHeight = AppPalette.ListViewDividerHeight;
      mModeListAdapter = new ModeAdapter();
      modeList.Adapter = mModeListAdapter;
      modeList.ItemClick += OnModeClicked;

      // Dismiss reads this flag to decide whether to disable the active tool.
      mModeSelected = false;

      if( !MainActivity.Instance.IsGpsEnabled() )
      {
        // Without GPS, manual tap mode is enabled as soon as the popup is built, before the user
        // chooses anything.
        MainActivity.Instance.EnableManualTapCreateMode();
      }

      int w = 320;
      // Height in dp from the row count: 7 rows give 5*48 + 116 + 6*4 = 380, and 5 rows give 3*48
      // + 116 + 4*4 = 276.
      int h = ( mModeListAdapter.Count - 2 ) * 48 + 116 + ( mModeListAdapter.Count - 1 )*4;
      // Screen height converted to dp, e.g. 1920 pixels at density 3.0 is 640 dp; the popup height
      // is capped there.
      int maxHeight = (int)( MainActivity.Instance.Resources.DisplayMetrics.HeightPixels / MainActivity.Instance.Resources.DisplayMetrics.Density);
      h = Math.Min( h, maxHeight );

      this.Width = (int)( w * MainActivity.Instance.Resources.DisplayMetrics.Density ); //dp to pixels
      // Back to pixels: 380 dp at density 3.0 gives 1140 pixels, and the 320 dp width gives 960.
      this.Height = (int)( h * MainActivity.Instance.Resources.DisplayMetrics.Density ); //dp to pixels

      Core.Map.UsageTracker.ReportPageView( "FeatureCreateModeMenuPopup" );
    }

    public override void Dismiss()
    {
      // A close before a mode is marked selected disables the active tool and refreshes the
      // buttons.
      if( !mModeSelected )
      {
        DisableFeatureCreate();
      }

      base.Dismiss();
    }

    private void OnModeClicked( object aSender, AdapterView.ItemClickEventArgs aArgs )
    {
      // The mode is enabled before the flag is set. For the Cancel row, EnableFeatureCreate calls
      // OnCancel, whose Dismiss still sees false and disables creation. The flag then becomes
      // true, so the second Dismiss below only closes the base popup.
      EnableFeatureCreate( mModeListAdapter[aArgs.Position].mMode );
      mModeSelected = true;
      Dismiss();
    }

    void OnCancel()
    {
      // Clearing the flag makes the Dismiss that follows disable feature creation.
      mModeSelected = false;
      Dismiss();
    }

    void EnableFeatureCreate( CreateMode aMode )
    {
      switch( aMode )
      {
        case CreateMode.ManualTap:    MainActivity.Instance.EnableManualTapCreateMode();       break;

        case CreateMode.GpsTap:       MainActivity.Instance.EnableGpsTapCreateMode();          break;

        case CreateMode.GpsAutoDistance: MainActivity.Instance.EnableGpsAutoDistanceCreateMode(); break;

        case CreateMode.GpsAutoTime:  MainActivity.Instance.EnableGpsAutoTimeCreateMode();     break;

        case CreateMode.Pictures:     MainActivity.Instance.EnablePicturesCreateMode();        break;

        case CreateMode.StrikeAndDip: MainActivity.Instance.EnableStrikeAndDipCreateMode();     break;

        case CreateMode.Cancel:       OnCancel();  break;

        // All seven CreateMode values have cases above; the default ignores anything else.
        default: break;
      }
    }

    private void DisableFeatureCreate()
    {
      MainActivity.Instance.MainView.FeatureEditController_DisableActiveTool();
      MainActivity.Instance.UpdateButtons();
    }

    struct ItemData
    {
      public ItemData( string aModeName, string aModeDescription, string aExtraDetail, int aIconResId, CreateMode aMode )
      {
        mModeName = aModeName;
        mModeDescription = aModeDescription;
        mExtraDetail = aExtraDetail;
        mIconResId = aIconResId;
        mMode = aMode;
      }

      public string mModeName;
      public string mModeDescription;
      /// <summary>
      /// Empty except for the two GPS auto rows, where GetView shows it in a detail line.
      /// </summary>
      public string mExtraDetail;
      public int mIconResId;
      public CreateMode mMode;
    }

    class ModeAdapter : BaseAdapter<ItemData>
    {
      public ModeAdapter()
      {
        LoadItems();
      }

      public override long GetItemId( int aPosition )
      {
        return aPosition;
      }

       public override ItemData this[ int aPosition ]
      {
        get { return mItems[aPosition]; }
      }

      public override int Count
      {
        get { return mItems.Count; }
      }

      public override View GetView( int aPosition, View aConvertView, ViewGroup aParent )
      {
        ItemData data = mItems[aPosition];

        // The two GPS auto modes use a layout with an extra detail line; every other mode uses the
        // icon layout.
        bool isAutoMode = ( data.mMode == CreateMode.GpsAutoDistance || data.mMode == CreateMode.GpsAutoTime );

        if( aConvertView != null ) //Don't reuse convert view as different view types may be needed
        {
          // As a result, every call inflates a new view.
          aConvertView.Dispose();
          aConvertView = null;
        }

        LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService( Context.LayoutInflaterService );
        Core.exc.Assert( layoutInflater != null );

        View view;

        if( !isAutoMode )
        {
          view = layoutInflater.Inflate( Resource.Layout.list_item_image, null );
        }
        else
        {
          view = layoutInflater.Inflate( Resource.Layout.list_item_with_detail, null );
        }

        ImageView image = view.FindViewById<ImageView>( Resource.Id.icon );
        image.SetImageResource( data.mIconResId );

        TextView title = view.FindViewById<TextView>( Resource.Id.title );
        title.SetTextColor( AppPalette.ViewListEnabledText );
        title.Text = data.mModeName;

        TextView description = view.FindViewById<TextView>( Resource.Id.description );
        description.SetTextColor( AppPalette.ViewListEnabledText );
        description.Text = data.mModeDescription;

        //Setup gps auto details if needed
        if( isAutoMode )
        {
          TextView detail = view.FindViewById<TextView>( Resource.Id.detail );
          detail.SetTextColor( AppPalette.ViewListEnabledText );
          detail.Text = data.mExtraDetail;
        }

        return view;
      }

       private void LoadItems()
      {
        // Rows are built once, so the auto distance, auto time and simultaneous tap settings are
        // formatted in now and not refreshed while the popup is open.
        mItems = new List<ItemData>();
        mItems.Add( new ItemData( Core.Localization.GetString( "manual_tap" ), Core.Localization.GetString( "manual_tap_desc" ), "", Resource.Drawable.icon_manual_tap, CreateMode.ManualTap ) );
        mItems.Add( new ItemData( Core.Localization.GetString( "gps_tap" ), Core.Localization.GetString( "gps_tap_desc" ), "", Resource.Drawable.icon_gps_tap, CreateMode.GpsTap ) );
        mItems.Add( new ItemData( Core.Localization.GetString( "gps_auto_distance" ), string.Format( Core.Localization.GetString( "fmt_gps_auto_distance_desc" ), Core.Map.Configuration.GpsAutoDistanceMeter ),
                                  string.Format( Core.Localization.GetString( "fmt_simultaneous_gps_tap" ), Core.Map.Configuration.GpsAutoSimultaneousTap ? Core.Localization.GetString( "enabled" ) : Core.Localization.GetString( "disabled" ) ),
                                  Resource.Drawable.icon_gps_auto_dist, CreateMode.GpsAutoDistance ) );
        mItems.Add( new ItemData( Core.Localization.GetString( "gps_auto_time" ), string.Format( Core.Localization.GetString( "fmt_gps_auto_time_desc" ), Core.Map.Configuration.GpsAutoTimeSec ),
                                  string.Format( Core.Localization.GetString( "fmt_simultaneous_gps_tap" ), Core.Map.Configuration.GpsAutoSimultaneousTap ? Core.Localization.GetString( "enabled" ) : Core.Localization.GetString( "disabled" ) ),
                                  Resource.Drawable.icon_gps_auto_time, CreateMode.GpsAutoTime ) );
        // Pictures and strike-and-dip appear only when point creation is enabled, which changes
        // Count from 5 to 7 and therefore the popup height.
        if( MainActivity.Instance.MainView.FeatureEditController_IsCreatePointEnabled() )
        {
          mItems.Add( new ItemData( Core.Localization.GetString( "pictures" ), Core.Localization.GetString( "pictures_desc" ), "", Resource.Drawable.icon_camera, CreateMode.Pictures ) );
          mItems.Add( new ItemData( Core.Localization.GetString( "strike_and_dip" ), Core.Localization.GetString( "strike_and_dip_desc" ), "", Resource.Drawable.icon_strikedip, CreateMode.StrikeAndDip ) );
        }
        // Cancel is always the last row.
        mItems.Add( new ItemData( Core.Localization.GetString( "cancel" ), Core.Localization.GetString( "cancel_feature_creation" ), "", Resource.Drawable.icon_cancel, CreateMode.Cancel ) );
      }

      private List<ItemData> mItems;
    }

    /// <summary>
    /// The first six values map to MainActivity enable calls; Cancel routes to OnCancel.
    /// </summary>
    enum CreateMode
    {
      ManualTap,
      GpsTap,
      GpsAutoDistance,
      GpsAutoTime,
      Pictures,
      StrikeAndDip,
      Cancel,
    }

    ModeAdapter mModeListAdapter;
    /// <summary>
    /// Set by OnModeClicked and cleared by OnCancel; the constructor starts it as false.
    /// </summary>
    bool mModeSelected;
  }
}

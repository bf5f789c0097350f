/*
 * Offers a small menu of export actions (upload, share and email), each applied to the file the
 * main view currently has open. The constructor fills a list from OptionsAdapter, sizes the popup
 * to the widest measured label, and wires item clicks to OnInfoOption. OnInfoOption maps the
 * clicked row's RowContent to an action and then dismisses. Email is refused with a message for
 * the startup file and for a file with unsaved changes.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;

namespace WelvaZo.Droid
{
  public class ExportMenuPopup : PopupWindow
  {
    public ExportMenuPopup() : base( MainActivity.Instance )
    {
      //Inflate the layout for the view
      LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService( Context.LayoutInflaterService );
      Core.exc.Assert( layoutInflater != null );

      View inflatedView = layoutInflater.Inflate( Resource.Layout.popup_list, null );

      ContentView = inflatedView;

      this.Width = ViewGroup.LayoutParams.WrapContent;
      this.Height = ViewGroup.LayoutParams.WrapContent;

      this.Focusable = true;

      SetBackgroundDrawable( new ColorDrawable( AppPalette.PopupBackground ) );

      ListView list = ContentView.FindViewById<ListView>( Resource.Id.list );
      list.Divider = new ColorDrawable( AppPalette.PopupListDivider );
      list.DividerHeight = AppPalette.ListViewDividerHeight;
      mOptionsAdapter = new OptionsAdapter();
      list.Adapter = mOptionsAdapter;
      list.ItemClick += OnInfoOption;

      // Replaces the WrapContent width set above with the widest label measurement from the
      // adapter.
      Width = mOptionsAdapter.GetMinimumWidth();

      Core.Map.UsageTracker.ReportPageView( "ExportMenuPopup" );
    }

    void OnInfoOption( object aSender, AdapterView.ItemClickEventArgs aArgs )
    {
      // Dispatch uses the row's RowContent, not its position, so reordering the adapter's rows
      // needs no change here.
      switch( mOptionsAdapter[aArgs.Position].mRowContent )
      {
        case RowContent.Upload:
          OnUpload();
          break;

        case RowContent.Share: OnShare();
          break;

        case RowContent.Email:
          OnEmail();
          break;

        default:
          // Each row the adapter builds carries one of the three handled values, so this fires
          // only if a new value gets no case.
          Core.exc.Assert( false );
          break;
      }

      // Dismisses after every click, including when email is refused with a message.
      Dismiss();
    }

    void OnUpload()
    {
      String filename = MainActivity.Instance.MainView.GetCurrentFilename();
      MainActivity.Instance.UploadFileToFileLocation( filename, "*/*" );

      Core.Map.UsageTracker.ReportCloudUpload();
    }

    void OnShare()
    {
      String filename = MainActivity.Instance.MainView.GetCurrentFilename();
      MainActivity.Instance.ShareFileToApp( filename );

      Core.Map.UsageTracker.ReportFileShare();
    }

    void OnEmail()
    {
      string filename = MainActivity.Instance.MainView.GetCurrentFilename();
      string name = Core.FileSysUtils.GetFileName( filename, true );
      // If the current file's name matches the startup file's name, a message is shown instead of
      // emailing.
      if( name.CompareTo( Core.FileSysUtils.GetFileName( MainActivity.Instance.MainView.GetStartupFilename(), true ) ) == 0 )
      {
        MessageDialog msg = new MessageDialog( "", Core.Localization.GetString( "cannot_email_getting_started" ), MessageDialog.Type.OK );
        msg.Show();
      }
      else if( name.CompareTo( Core.FileSysUtils.GetFileName( MainActivity.Instance.MainView.GetCurrentFilename(), true ) ) == 0 && MainActivity.Instance.MainView.IsModified() )
      {
        // Reached when the name matches the current file's own name and the main view reports
        // unsaved changes; the user is told to save first.
        MessageDialog msg = new MessageDialog( "", Core.Localization.GetString( "save_pending_before_email" ), MessageDialog.Type.OK );
        msg.Show();
      }
      else
      {
        MainActivity.Instance.EmailFile( filename, "", Core.Localization.GetString( "export_from_gmm" ),
                                               Core.Localization.GetString( "map_file_attached" ), "application/WelvaZo" );

        // Usage is reported only on this branch, after the email request is handed to
        // MainActivity.
        Core.Map.UsageTracker.ReportEmailPackageSend();
      }
    }

    enum RowContent
    {
      Upload,
      Share,
      Email,
    }

    class OptionsAdapter : BaseAdapter<ItemData>
    {
      private List<ItemData> mItems;

      public OptionsAdapter()
      {
        // Local flag passed to the email row; as written, all three rows are enabled.
        bool emailEnabled = true;

        mItems = new List<ItemData>();
        mItems.Add( new ItemData( Core.Localization.GetString( "upload_file" ), true, RowContent.Upload ) );
        mItems.Add( new ItemData( Core.Localization.GetString( "share_file" ), true, RowContent.Share ) );
        mItems.Add( new ItemData( Core.Localization.GetString( "email" ), emailEnabled, RowContent.Email ) );
      }

      public int GetMinimumWidth()
      {
        // Measured in pixels with a throwaway TextView set to the same point size GetView uses, so
        // the measurement matches the drawn labels.
        int minWidth = 0;

        TextView text = new TextView( MainActivity.Instance );
        text.SetTextSize( ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt );

        Rect rect = new Rect();
        foreach( ItemData item in mItems )
        {
          string label = item.mLabel + "0000"; //To account for leftIcon and inset margin
          text.Paint.GetTextBounds( label, 0, label.Length, rect );
          // Keeps the widest: labels measuring 150, 210 and 120 pixels give a width of 210.
          minWidth = Math.Max( rect.Width(), minWidth );
        }

        return minWidth;
      }

      public override long GetItemId( int aPosition )
      {
        // Ids are just positions; the list is fixed after construction, so they stay stable.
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

      public override bool IsEnabled( int aPosition )
      {
        // ListView does not deliver clicks for rows reported as disabled, so OnInfoOption only
        // sees enabled rows.
        return mItems[aPosition].mEnabled;
      }

      public override View GetView( int aPosition, View aConvertView, ViewGroup aParent )
      {
        ItemData data = mItems[aPosition];
        View view = aConvertView;

        if( view == null ) //Otherwise, can use cached view
        {
          LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService( Context.LayoutInflaterService );
          Core.exc.Assert( layoutInflater != null );

          view = layoutInflater.Inflate( Resource.Layout.list_item, null );
        }

        // All rows share one layout, so a recycled view only needs its label, colour and size
        // reset.
        TextView labelText = view.FindViewById<TextView>( Resource.Id.label );
        labelText.Text = data.mLabel;
        labelText.SetTextColor( data.mEnabled ? AppPalette.PopupListEnabledText : AppPalette.PopupListDisabledText );
        labelText.SetTextSize( ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt );

        return view;
      }
    }

    struct ItemData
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

    OptionsAdapter mOptionsAdapter;
  }
}

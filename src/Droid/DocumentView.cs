/*
 * Shows a text file in a focusable popup with a palette-coloured title, body and close button. The
 * constructor builds the views and then loads the file into the body, optionally double spaced.
 * Closing dismisses the popup and then runs the optional completion callback.
 */
using System;
using System.IO;
using System.Text;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;

namespace WelvaZo.Droid
{
  public class DocumentView : PopupWindow
  {
    public DocumentView( string aTitle, string aFilename, bool aIsDoubleSpaced = false, ViewComplete aCompleteDelegate = null ) : base( MainActivity.Instance )
    {
      mIsDoubleSpaced = aIsDoubleSpaced;
      mCompleteDelegate = aCompleteDelegate;
      //Inflate the layout for the view
      LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService( Context.LayoutInflaterService );
      Core.exc.Assert( layoutInflater != null );
      View inflatedView = layoutInflater.Inflate( Resource.Layout.popup_document, null );

      ContentView = inflatedView;

      this.Width = ViewGroup.LayoutParams.WrapContent;
      this.Height = ViewGroup.LayoutParams.WrapContent;

      //Allow the popup to give focus to it's widgets
      this.Focusable = true;

      //Setup the content/properties
      this.SetBackgroundDrawable( new ColorDrawable( AppPalette.PopupBackground ) );
      TextView titleText = ContentView.FindViewById<TextView>( Resource.Id.titleText );
      titleText.SetBackgroundColor( AppPalette.PopupHeaderBackground );
      titleText.SetTextColor( AppPalette.PopupHeaderText );
      titleText.Text = aTitle;
      mDocumentText = ContentView.FindViewById<TextView>( Resource.Id.documentText );
      mDocumentText.SetBackgroundColor( AppPalette.PopupBackground );
      mDocumentText.SetTextColor( AppPalette.PopupText );
      // Set button region to toolbar background colour
      View buttonBar = ContentView.FindViewById<View>( Resource.Id.ButtonRegion );
      buttonBar.SetBackgroundColor( AppPalette.ToolBarBackground );
      // Set consistent button style with palette colours
      Button okayButton = ContentView.FindViewById<Button>( Resource.Id.okayButton );
      okayButton.SetBackgroundColor( AppPalette.ButtonBackground );
      okayButton.Text = Core.Localization.GetString( "close" );
      okayButton.Click += OnClose;

      // Runs only after mIsDoubleSpaced and mDocumentText are assigned, because LoadDocument reads
      // both.
      LoadDocument( aFilename );

      Core.Map.UsageTracker.ReportPageView( "DocumentView" );
    }

    private void OnClose( object aSender, EventArgs aArgs )
    {
      // Dismisses first, so the popup is already closed when the callback runs.
      Dismiss();

      if( mCompleteDelegate != null )
      {
        mCompleteDelegate();
      }
    }

    void LoadDocument( string aFilename )
    {
      try
      {
        using( StreamReader reader = new StreamReader( File.Open( aFilename, FileMode.Open, FileAccess.Read ) ) )
        {
          if( !mIsDoubleSpaced )
          {
            mDocumentText.Text = reader.ReadToEnd();
          }
          else
          {
            // Each source line is followed by an empty line, so a file with lines a and b becomes
            // a, blank, b, blank.
            StringBuilder sb = new StringBuilder();
            while( !reader.EndOfStream )
            {
              string txt = reader.ReadLine();
              sb.AppendLine( txt );
              sb.AppendLine();
            }
            mDocumentText.Text = sb.ToString();
          }
        }
      }
      catch( Exception ex )
      {
        // Any open or read failure is reported and swallowed; the body keeps whatever text the
        // layout gave it, and the popup is still constructed.
        Core.exc.ReportException( ex );
      }
    }

    /// <summary>
    /// Callback with no arguments, invoked by OnClose after dismissal.
    /// </summary>
    public delegate void ViewComplete();

    /// <summary>
    /// Set only in the constructor; it chooses between ReadToEnd and line-by-line doubling.
    /// </summary>
    bool mIsDoubleSpaced;
    ViewComplete mCompleteDelegate;
    TextView mDocumentText;
  }
}

/*
 * Shows a crosshair image centred over the main map container. The image starts as the first entry
 * of the static crosshair table, decoded and halved in size. Update swaps it whenever the map
 * configuration names a different, non-empty filename. Show makes the view visible and then calls
 * Update, which also recentres it on the container. Hide only makes it invisible, and Update does
 * nothing while the view is hidden. The static lookup helpers map a configured filename to its
 * resource or display name, falling back to the first entry.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;

using System.Timers;

namespace WelvaZo.Droid
{
  public class CrosshairViewOverlay : ImageView
  {
    /// <summary>
    /// Filename of the image currently shown, compared against the configuration so the bitmap is
    /// only decoded again when the setting changes.
    /// </summary>
    private string mCrosshairImageFilename;

    public CrosshairViewOverlay()
      : base( MainActivity.Instance )
    {
      // Starts hidden, so IsShowing is false and Update does nothing until Show is called.
      this.Visibility = ViewStates.Invisible;
      mCrosshairImageFilename = mCrosshairTypes[0].mFilename;
      Bitmap bmp = BitmapFactory.DecodeResource( MainActivity.Instance.Resources, mCrosshairTypes[0].mResID );
      // Scales to half the decoded size with no filtering, so a 96x96 bitmap becomes 48x48; Update
      // scales replacement images the same way.
      Bitmap scaledBmp = Bitmap.CreateScaledBitmap( bmp, bmp.Width / 2, bmp.Height / 2, false );
      this.SetImageBitmap( scaledBmp );
    }

    public bool IsShowing()
    {
      return ( this.Visibility == ViewStates.Visible );
    }

    public void Show()
    {
      if( !IsShowing() )
      {
        this.Visibility = ViewStates.Visible;
        // Update runs only on the hidden-to-visible transition; calling Show again while already
        // visible does not recentre.
        Update();
      }
    }

    public void Hide()
    {
      this.Visibility = ViewStates.Invisible;
    }

    public void Update()
    {
      if( IsShowing() )
      {
        //Check if the crosshair is the same as already set
        if( !String.IsNullOrEmpty( Core.Map.Configuration.CrosshairFilename ) )
        {
          if( mCrosshairImageFilename != Core.Map.Configuration.CrosshairFilename )
          {
            mCrosshairImageFilename = Core.Map.Configuration.CrosshairFilename;
            // An unknown filename falls back to the first table entry's image while the unknown
            // name is kept, so later Updates with the same name do not decode again.
            int crosshairResID = GetCrosshairResID( mCrosshairImageFilename );
            Bitmap bmp = BitmapFactory.DecodeResource( MainActivity.Instance.Resources, crosshairResID );
            Bitmap scaledBmp = Bitmap.CreateScaledBitmap( bmp, bmp.Width / 2, bmp.Height / 2, false );
            this.SetImageBitmap( scaledBmp );
          }
        }
        //Reposition the Crosshairs
        View parentView = MainActivity.Instance.FindViewById<RelativeLayout>( Resource.Id.viewContainer );
        int parentWidth = parentView.Width;
        int parentHeight = parentView.Height;


        // Zero for both specs means unspecified, so the view reports its natural size from the
        // scaled bitmap.
        this.Measure( 0, 0 );
        int viewWidth = this.MeasuredWidth;
        int viewHeight = this.MeasuredHeight;

        // Integer division happens before conversion: a container 1080 wide and a view 101 wide
        // give 979 / 2 = 489.
        float newX = ( parentWidth - viewWidth ) / 2;
        float newY = ( parentHeight - viewHeight ) / 2;

        SetX( newX );
        SetY( newY );
      }
    }

    public struct CrosshairType
    {
      public string mFilename;
      public string mDisplayName;
      public int mResID;

      public CrosshairType( string aFilename, string aDisplayName, int aResID )
      {
        mFilename = aFilename;
        mDisplayName = aDisplayName;
        mResID = aResID;
      }
    }

    /// <summary>
    /// Entry 0 is the default used by the constructor and by both lookups. Display names are
    /// localized once, when the static fields initialize.
    /// </summary>
    public static CrosshairType[] mCrosshairTypes =
    {
      new CrosshairType("CrosshairGray.png", Core.Localization.GetString("gray_default"), Resource.Drawable.CrosshairGray),
      new CrosshairType("CrosshairOrange.png", Core.Localization.GetString("orange"), Resource.Drawable.CrosshairOrange),
      new CrosshairType("CrosshairRed.png", Core.Localization.GetString("red"), Resource.Drawable.CrosshairRed),
      new CrosshairType("CrosshairYellow.png", Core.Localization.GetString("yellow"), Resource.Drawable.CrosshairYellow),
      new CrosshairType("CrosshairBlue.png", Core.Localization.GetString("blue"), Resource.Drawable.CrosshairBlue),
      new CrosshairType("CrosshairGreen.png", Core.Localization.GetString("green"), Resource.Drawable.CrosshairGreen),
      new CrosshairType("CrosshairBlack.png", Core.Localization.GetString("black"), Resource.Drawable.CrosshairBlack)
    };

    public static string GetCrosshairDisplayName( string aFilename )
    {
      if (!String.IsNullOrEmpty(aFilename))
      {
        //Compare with each item in the array until we find one with a matching filename
        for (int i = 0; i < mCrosshairTypes.Length; ++i)
        {
          // CompareTo uses the current culture; a result of 0 counts as a match.
          if (aFilename.CompareTo(mCrosshairTypes[i].mFilename) == 0)
          {
            return mCrosshairTypes[i].mDisplayName;
          }
        }
      }
      //Just return the default
      return mCrosshairTypes[0].mDisplayName;
    }

    public static int GetCrosshairResID( string aFilename )
    {
      if( !String.IsNullOrEmpty( aFilename ) )
      {
        //Compare with each item in the array until we find one with a matching filename
        for( int i = 0; i < mCrosshairTypes.Length; ++i )
        {
          if( aFilename.CompareTo( mCrosshairTypes[i].mFilename ) == 0 )
          {
            return mCrosshairTypes[i].mResID;
          }
        }
      }
      //Just return the default
      return mCrosshairTypes[0].mResID;
    }
  }
}

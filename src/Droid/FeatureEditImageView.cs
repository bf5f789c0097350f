/*
 * Shows the image file named by one attribute of the feature being edited, read from the temporary
 * directory and scaled to the screen's pixel size. Close reports ViewAttachedImageComplete(false).
 * Delete removes that attribute row and reports true. Both dismiss the popup.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

using WelvaZo.Core;

namespace WelvaZo.Droid {
	using static WelvaZo.Core.Map;

	public class FeatureEditImageView : PopupWindow {
       private readonly FeatureEditView mFeatureEditView;
       /// <summary>
       /// Kept so Delete removes the same attribute row whose image is shown.
       /// </summary>
       private readonly int mAttrIdx;

       public FeatureEditImageView( FeatureEditView aFeatureEditView,int aAttrIdx ) : base( MainActivity.Instance ) {
            mFeatureEditView = aFeatureEditView;
            mAttrIdx = aAttrIdx;

            LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService( Context.LayoutInflaterService );
            exc.Assert( layoutInflater != null );
            View view = layoutInflater.Inflate( Resource.Layout.feature_edit_image,null );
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
            title.Text = Localization.GetString( "attached_image" );

            ImageView imgView = ContentView.FindViewById<ImageView>( Resource.Id.image );
            AttrValue av = mFeatureEditView.GetAttrVal( aAttrIdx );
            // The stored value passes through GetFileNameEx and is joined to the temporary
            // directory, so the file read always lies in that directory.
            string attachedImagePath = FileSysUtils.GetTempDirectory() + FileSysUtils.GetDirectorySeparator() + FileSysUtils.GetFileNameEx( av.Value,true );
            if ( FileSysUtils.FileExists( attachedImagePath ) ) {
                 int width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
                 int height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels;
                 var bitmap = ImageUtils.LoadAndResizeBitmap( attachedImagePath,width,height,true );
			     imgView.SetImageBitmap( bitmap );
			} else {
			     MessageDialog dlg = new MessageDialog( "",Localization.GetString( "image_file_does_not_exist" ),MessageDialog.Type.OK,false,0,null );
                 dlg.Show();
			}

            View okButton = ContentView.FindViewById<Button>( Resource.Id.close_btn );
            okButton.SetBackgroundColor( AppPalette.ButtonBackground );
            okButton.Click += new EventHandler( OnOK );

            View deleteButton = ContentView.FindViewById<Button>( Resource.Id.delete_btn );
            deleteButton.SetBackgroundColor( AppPalette.ButtonBackground );
            deleteButton.Click += new EventHandler( OnDelete );

            UsageTracker.ReportPageView( "FeatureEditImageView" );
       }

       private void OnOK( object aSender,EventArgs aArgs ) {
             mFeatureEditView.ViewAttachedImageComplete( false );
             Dismiss();
       }

       /// <summary>
       /// Deletes at once, with no confirmation dialog, and reports true where Close reports false.
       /// </summary>
       private void OnDelete( object aSender,EventArgs aArgs ) {
            mFeatureEditView.DeleteAttrVal( mAttrIdx );
            mFeatureEditView.ViewAttachedImageComplete( true );
            Dismiss();
	   }
    }
}

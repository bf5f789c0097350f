/*
 * Shows an Android alert dialog with an optional title and message and the buttons chosen by Type,
 * then reports the pressed button through the Complete callback along with the caller's instance
 * number. Show builds and displays the dialog, and each button handler forwards its fixed
 * ReturnCode, so nothing is reported when no callback was given.
 */
using System;
using System.Text;
using Android.Views;
using Android.Widget;
using Android.OS;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
	internal class MessageDialog
	{
		public enum Type
		{
			None,
			OK,
			YesNo,
			YesNoCancel
		}

		public enum ReturnCode
		{
			OK,
			Yes,
			No,
			Cancel
		}

		/// <summary>
		/// aInstance is the number passed to the constructor, returned unchanged.
		/// </summary>
		public delegate void Complete( ReturnCode aCode, int aInstance );

		private Complete mComplete;
		private string mTitle;
		private string mMessage;
		private Type mType;
		private bool mHasCancel;
		private int mInstance;


		public MessageDialog( string aTile, string aMessage, Type aType = Type.OK, bool aHasCancel = false, int aInstance = 0, Complete aComplete = null )
		{
			mTitle = aTile;
			mMessage = aMessage;
			mType = aType;
			mHasCancel = aHasCancel;
			mInstance = aInstance;
			mComplete = aComplete;
		}


		public void Show()
		{
			Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(MainActivity.Instance);
			// The back key and outside taps can't close the dialog, so a result only comes from a
			// button press.
			builder.SetCancelable( false );
			if (!string.IsNullOrWhiteSpace( mTitle ))
				builder.SetTitle( mTitle );
			if (!string.IsNullOrWhiteSpace( mMessage ))
				builder.SetMessage( mMessage );
			// Type.None adds no positive or negative button, which leaves only the optional cancel
			// button.
			switch (mType)
			{
				case Type.OK:
					builder.SetPositiveButton( Localization.GetString( "ok" ), OnOK );
					break;
				case Type.YesNo:
				case Type.YesNoCancel:
					builder.SetPositiveButton( Localization.GetString( "yes" ), OnYes );
					builder.SetNegativeButton( Localization.GetString( "no" ), OnNo );
					break;
			}
			// Cancel appears when requested or when the type is YesNoCancel, so OK together with
			// aHasCancel gives an OK button and a Cancel button.
			if( mHasCancel || mType == Type.YesNoCancel )
				builder.SetNeutralButton( Localization.GetString( "cancel" ), OnCancel );
			Android.App.AlertDialog dlog = builder.Create();
			dlog.Show();
		}


		private void OnOK( object aSender, EventArgs aArgs )
		{
			if (mComplete != null)
				mComplete( ReturnCode.OK, mInstance );
		}


		private void OnYes( object aSender, EventArgs aArgs )
		{
			if (mComplete != null)
				mComplete( ReturnCode.Yes, mInstance );
		}


		private void OnNo( object aSender, EventArgs aArgs )
		{
			if (mComplete != null)
				mComplete( ReturnCode.No, mInstance );
		}


		private void OnCancel( object aSender, EventArgs aArgs )
		{
			if (mComplete != null)
				mComplete( ReturnCode.Cancel, mInstance );
		}
	}

}

/*
 * Pops up a list of the GPS sounds AudioUtils provides so the user can pick one, with the current
 * choice shown as a checked row. Tapping a row plays that sound and moves the check. OK hands the
 * checked sound's filename to the PickComplete callback, Cancel hands it an empty string, and
 * either button then closes the popup. The adapter holds the only selection state, an index into
 * the AudioUtils sound list, which the constructor seeds from the filename it is given.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using WelvaZo.Core;
using static WelvaZo.Core.Map;

namespace WelvaZo.Droid
{
    public class GpsSoundMenuView : PopupWindow
	{
        // Callback to the creator of this popup when OK or Cancel is pressed.
        //
        public delegate void PickComplete( ReturnCode aCode, string aFilename);
        /// <summary>
        /// OK is an alias with the same value as eOK, so either name compares equal.
        /// </summary>
        public enum ReturnCode { eOK, eCancel, OK = eOK };

        private PickComplete mPickComplete;

        private SoundAdapter mSoundListAdapter;

        /// <summary>
        /// Supplies rows straight from AudioUtils: Count and the indexer query it on each call, and
        /// the position doubles as the item ID.
        /// </summary>
        private class SoundAdapter : BaseAdapter<string>
        {
            /// <summary>
            /// Index of the checked sound; it stays 0, the first sound, when the constructor finds
            /// no match for the given filename.
            /// </summary>
            private int mSelSound;
            public SoundAdapter()
            {///////////////////
                mSelSound = 0;
            }

            public int GetSelSound()
            {//////////////////////
                return mSelSound;
            }

            public void SetSelSound( int aSel )
            {///////////////////////////////////
                mSelSound = aSel;
            }

            public override long GetItemId( int aPosition )
			{/////////////////////////////////////////////
				return aPosition;
			}

            public override string this[int aPosition]
            { get{ return AudioUtils.GetGpsSoundFileName( aPosition); } }

            public override int Count
            { get{ return AudioUtils.GetNumGpsSoundFiles(); } }

            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
			{////////////////////////////////////////////////////////////////
				View row = aConvertView;

				// Recycled rows arrive through aConvertView; a new row is inflated only when none
				// is offered.
				if ( row == null )
				{
                    var inflater = MainActivity.Instance.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                    exc.Assert(inflater != null);
                    row = inflater.Inflate(Resource.Layout.gps_sound_menu_option_half_row, null);
				} // if we don't have a row to re-use

				CheckedTextView checkedView = row.FindViewById<CheckedTextView>(Resource.Id.soundCheckedView);

				checkedView.SetBackgroundColor(AppPalette.ViewBackground);
				checkedView.SetTextColor(AppPalette.ViewListEnabledText);

				checkedView.Text = AudioUtils.GetGpsSoundDisplayName(aPosition);
				// Each row's check state is recomputed from mSelSound, so a recycled row does not
				// carry over the check of the position it last showed.
				checkedView.Checked = (aPosition == mSelSound);

				return row;
			} // GetView
        } // class SoundAdapter

        public GpsSoundMenuView(string aFilename, PickComplete aPickComplete)
            : base(MainActivity.Instance)
        {//////////////////////////////////////////////////////////////////
            mPickComplete = aPickComplete;

            var inflater = MainActivity.Instance.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            exc.Assert(inflater != null);

            View view = inflater.Inflate(Resource.Layout.gps_sound_menu, null);
            this.ContentView = view;
            this.Width = ViewGroup.LayoutParams.WrapContent;
            this.Height = ViewGroup.LayoutParams.WrapContent;
            // Making the popup focusable lets its list and buttons take focus and input.
            this.Focusable = true;
            this.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(AppPalette.PopupBackground));

            view.FindViewById<RelativeLayout>(Resource.Id.soundOptDockView).SetBackgroundColor(AppPalette.ViewBackground);

            view.FindViewById<View>(Resource.Id.dateToolbarView).SetBackgroundColor(AppPalette.ToolBarBackground);

            TextView titleView = view.FindViewById<TextView>(Resource.Id.soundTitle);
            titleView.SetBackgroundColor(AppPalette.ToolBarBackground);
            titleView.SetTextColor(AppPalette.ToolBarTextColor);
            titleView.Text = Localization.GetString("select_sound");

            Button okButton = view.FindViewById<Button>(Resource.Id.soundOK);
            okButton.SetBackgroundColor(AppPalette.ButtonBackground);
            okButton.SetTextColor(AppPalette.ToolBarTextColor);
            okButton.Click += OnOK;

            Button cancelButton = view.FindViewById<Button>(Resource.Id.soundCancel);
            cancelButton.SetBackgroundColor(AppPalette.ButtonBackground);
            cancelButton.SetTextColor(AppPalette.ToolBarTextColor);
            cancelButton.Click += OnCancel;

            ListView listView = view.FindViewById<ListView>(Resource.Id.soundList);

            listView.Divider = new Android.Graphics.Drawables.ColorDrawable(AppPalette.ViewListDivider);
            listView.DividerHeight = AppPalette.ListViewDividerHeight;

            mSoundListAdapter = new SoundAdapter();
            listView.Adapter = mSoundListAdapter;
            listView.ItemClick += OnSettingClicked;

            // Matches the incoming filename with an exact, case-sensitive comparison and stops at
            // the first hit; a null or unknown name leaves the first sound selected.
            for( int i=0; i<AudioUtils.GetNumGpsSoundFiles(); i++ )
            {//////////////////////////////////////////////////////
                if (aFilename == AudioUtils.GetGpsSoundFileName(i))
                {////////////////////////////////////////////////
                    mSoundListAdapter.SetSelSound(i);
                    break;
                }
            } // for each sound file we can play

			Map.UsageTracker.ReportPageView( "GpsSoundMenuView" );
        } // constructor

        /// <summary>
        /// Plays the tapped sound as a preview, then moves the check; NotifyDataSetChanged makes
        /// the list redraw, so the previously checked row loses its check.
        /// </summary>
        private void OnSettingClicked(object aSender, AdapterView.ItemClickEventArgs aArgs)
        {///////////////////////////////////////////////////////////////////////////////////
            AudioUtils.PlaySound(AudioUtils.GetGpsSoundFileName(aArgs.Position));

            mSoundListAdapter.SetSelSound(aArgs.Position);
            mSoundListAdapter.NotifyDataSetChanged();
        } // OnSettingClicked
		
		/// <summary>
		/// The callback receives the filename at the checked index, which is the first sound if the
		/// user never tapped a row and the initial filename matched none.
		/// </summary>
		private void OnOK(object aSender, EventArgs aArgs)
        {/////////////////////////////////////////////
            if (mPickComplete != null)
            {/////////////////////////
                int selSound = mSoundListAdapter.GetSelSound();
                mPickComplete(ReturnCode.eOK, AudioUtils.GetGpsSoundFileName(selSound));
            } // if the parent wants to be notified

            Dismiss();
        } // OnOK
		
		/// <summary>
		/// Cancel passes an empty filename alongside eCancel, and the popup closes after the
		/// callback returns.
		/// </summary>
		private void OnCancel(object aSender, EventArgs aArgs)
        {/////////////////////////////////////////////////
            if (mPickComplete != null)
                mPickComplete(ReturnCode.eCancel, string.Empty);
			
            Dismiss();
        } // OnCancel
    } // class GpsSoundMenuView
} // namespace WelvaZo.Droid

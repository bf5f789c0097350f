/*
 * Shows incoming NMEA messages in a scrolling list with record, pause and clear buttons, and
 * offers a dialog for saving the NMEA log. The constructor inflates the layout, styles and wires
 * the buttons, and attaches a list adapter, while AddMessage feeds text to that adapter unless
 * paused. The recording flag is mirrored into MainActivity's logger through EnableNmeaLogger, and
 * pausing while recording turns the logger off as well. Turning recording off opens the static
 * SaveNmeaLog dialog, whose options depend on whether the log holds data and whether recording is
 * still on.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Text;
using Android.Text.Format;
using Android.Graphics.Drawables;
using Android.App;
using exc = WelvaZo.Core.exc;
using Localization = WelvaZo.Core.Localization;
using StringList = WelvaZo.Core.StringList;

namespace WelvaZo.Droid
{
    public class AdvancedGpsInfoNmeaView : View
    {
        private View mLayout;
        private ListView mMessageListView;
        private MessageListAdapter mMessageListAdapter;
        private Button mRecordButton;
        private Button mPauseButton;
        private Button mClearButton;
        private bool mIsRecording;
        private bool mIsPaused;

        public AdvancedGpsInfoNmeaView(ViewGroup aParentView) : base(MainActivity.Instance)
        {
            // Starting from the logger's current state lets the record button show "stop
            // recording" when the view is created while logging is already on.
            mIsRecording = MainActivity.Instance.IsNmeaLoggerEnabled();
            mIsPaused = false;

            // Inflate the layout
            LayoutInflater lInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(lInflater != null);
            // Passing the parent with attachToRoot false gives the layout parameters from the
            // parent without adding it; the caller adds the view it gets from GetLayout.
            mLayout = lInflater.Inflate(Resource.Layout.AdvancedGpsInfoNmeaView, 
                                        aParentView, false);

            mLayout.FindViewById<RelativeLayout>(Resource.Id.RelativeLayout_Container).SetBackgroundColor(AppPalette.ViewBackground);
            mLayout.FindViewById<RelativeLayout>(Resource.Id.RelativeLayout_ToolBar).SetBackgroundColor(AppPalette.ToolBarBackground);

            mRecordButton = mLayout.FindViewById<Button>(Resource.Id.button_record);
            mRecordButton.SetBackgroundColor(AppPalette.ButtonBackground);
            mRecordButton.SetTextColor(AppPalette.ToolBarTextColor);
            mRecordButton.Click += OnRecord;

            mPauseButton = mLayout.FindViewById<Button>(Resource.Id.button_pause);
            mPauseButton.SetBackgroundColor(AppPalette.ButtonBackground);
            mPauseButton.SetTextColor(AppPalette.ToolBarTextColor);
            mPauseButton.Click += OnPause;

            mClearButton = mLayout.FindViewById<Button>(Resource.Id.button_clear);
            mClearButton.SetBackgroundColor(AppPalette.ButtonBackground);
            mClearButton.SetTextColor(AppPalette.ToolBarTextColor);
            mClearButton.Click += OnClear;

            mMessageListView = mLayout.FindViewById<ListView>(Resource.Id.listview_messages);
            mMessageListView.Divider = new ColorDrawable(AppPalette.ViewListDivider);
            mMessageListView.DividerHeight = AppPalette.ListViewDividerHeight;

            mMessageListAdapter = new MessageListAdapter();
            mMessageListView.Adapter = mMessageListAdapter;

            UpdateControls();
        }

        // Used to get the layout of this view so it can be added to the main view group
        public View GetLayout()
        {
            return mLayout;
        }

        public void AddMessage(string aMessage)
        {
            // While paused, incoming messages are dropped rather than buffered, so nothing from
            // the pause appears after resuming.
            if (!mIsPaused)
            {
                mMessageListAdapter.AddMessage(aMessage);
                // Scrolling to Count - 1 keeps the newest message in view, including after the
                // adapter has trimmed old entries.
                mMessageListView.SmoothScrollToPosition(mMessageListAdapter.Count - 1);
            }
        }

        public bool IsRecording()
        {
            return mIsRecording;
        }

        public void WillClose()
        {
        }

        public delegate void SaveNmeaLogComplete();
        public static void SaveNmeaLog(bool aIsRecording, SaveNmeaLogComplete aOnComplete)
        {
            // With an empty log and no active recording there is nothing to save or continue, so
            // the completion callback runs at once and no dialog is shown.
            if (MainActivity.Instance.MainView.IsNmeaLogEmpty() && !aIsRecording)
            {
                if (aOnComplete != null)
                    aOnComplete();
                return;
            }

            AlertDialog.Builder lBuilder = new AlertDialog.Builder(MainActivity.Instance);
            // The dialog cannot be dismissed without a choice, so the click handler, and with it
            // aOnComplete, runs once the dialog has been shown.
            lBuilder.SetCancelable(false);
            lBuilder.SetTitle(Localization.GetString("save_nmea_log"));

            SaveOptionInfoList lOptions = new SaveOptionInfoList();

            // Save choices are offered only when the log has data; for example an empty log while
            // recording leaves Continue Recording as the only item.
            if (!MainActivity.Instance.MainView.IsNmeaLogEmpty())
            {
                lOptions.Add(new SaveOptionInfo(SaveOption.Email, Localization.GetString("email")));
                lOptions.Add(new SaveOptionInfo(SaveOption.Upload, Localization.GetString("upload_file")));
                lOptions.Add(new SaveOptionInfo(SaveOption.SaveToMapFolder, Localization.GetString("save_to_map_folder")));
                lOptions.Add(new SaveOptionInfo(SaveOption.NoSave, Localization.GetString("do_not_save")));
            }

            if (aIsRecording)
            {
                lOptions.Add(new SaveOptionInfo(SaveOption.ContinueRecording, Localization.GetString("continue_recording")));
            }

            // GetDescriptions keeps list order, so the clicked index aArgs.Which maps straight
            // back to the matching entry in lOptions.
            lBuilder.SetItems(lOptions.GetDescriptions(), (EventHandler<DialogClickEventArgs>)
                delegate (object aSender, DialogClickEventArgs aArgs)
                {
                    SaveOption lSelectedOption = lOptions[aArgs.Which].mOption;

                    // Any choice other than Continue Recording stops the logger before the save,
                    // upload, email or clear action runs on the log.
                    if (aIsRecording && lSelectedOption != SaveOption.ContinueRecording)
                    {
                        MainActivity.Instance.EnableNmeaLogger(false);
                    }

                    switch (lSelectedOption)
                    {
                        case SaveOption.Email: // email the log
                            MainActivity.Instance.EmailNmeaLog();
                            break;
                        case SaveOption.Upload: // upload the log
                            MainActivity.Instance.UploadNmeaLog();
                            break;
                        case SaveOption.SaveToMapFolder: // save to map folder
                            MainActivity.Instance.SaveNmeaLogToMapFolder();
                            break;
                        case SaveOption.NoSave: // don't save, just clear the log
                            MainActivity.Instance.ClearNmeaLog();
                            break;
                        case SaveOption.ContinueRecording:
                            break;
                    }

                    if (aOnComplete != null)
                        aOnComplete();
                }
            );

            lBuilder.Create().Show();
        }

        /// <summary>
        /// Toggles recording, updates the logger and the buttons, and, when recording has just been
        /// switched off, opens the save dialog with aIsRecording false so Continue Recording is not
        /// offered.
        /// </summary>
        private void OnRecord(object aSender, EventArgs aArgs)
        {
            mIsRecording = !mIsRecording;
            MainActivity.Instance.EnableNmeaLogger(mIsRecording);

            UpdateControls();

            if (!mIsRecording)
            {
                SaveNmeaLog(mIsRecording, null);
            }
        }

        private void OnPause(object aSender, EventArgs aArgs)
        {
            // Pausing always freezes the message list; while recording it also disables the
            // logger, and resuming enables it again.
            mIsPaused = !mIsPaused;

            if (mIsRecording)
            {
                MainActivity.Instance.EnableNmeaLogger(!mIsPaused);
            }

            UpdateControls();
        }

        private void OnClear(object aSender, EventArgs aArgs)
        {
            // Clears both the messages shown in the list and the stored NMEA log, so nothing
            // cleared here can be saved later.
            mMessageListAdapter.ClearMessages();
            MainActivity.Instance.ClearNmeaLog();
        }

        private void UpdateControls()
        {
            // Button labels and the red record background follow the two flags, so this must run
            // after either flag changes.
            mPauseButton.Text = mIsPaused ? Localization.GetString("resume") : Localization.GetString("pause");
            mRecordButton.Text = mIsRecording ? Localization.GetString("stop_recording") : Localization.GetString("record");
            mRecordButton.SetBackgroundColor(mIsRecording ? Color.Red : AppPalette.ButtonBackground);
        }

        private enum SaveOption
        {
            Email,
            Upload,
            SaveToMapFolder,
            NoSave,
            ContinueRecording
        };

        /// <summary>
        /// Pairs a save action with its localized label so the dialog text and the action picked
        /// stay together.
        /// </summary>
        private struct SaveOptionInfo
        {
            public SaveOption mOption;
            public string mDesc;

            public SaveOptionInfo(SaveOption aOption, string aDesc)
            {
                mOption = aOption;
                mDesc = aDesc;
            }
        }

        private class SaveOptionInfoList : List<SaveOptionInfo>
        {
            public SaveOptionInfoList() { }

            public string[] GetDescriptions()
            {
                string[] lDescriptions = new string[Count];
                for (int i = 0; i < Count; i++)
                    lDescriptions[i] = this[i].mDesc;
                return lDescriptions;
            }
        }

        /// <summary>
        /// Holds the displayed messages for the list view and caps how many are kept so the list
        /// stays responsive.
        /// </summary>
        private class MessageListAdapter : BaseAdapter<string>
        {
            // The max number of NMEA messages to store
            const int MaxNumItems = 500;
            // When the max number of NMEA messages is reached, this is the number to discard
            // This will help keep the NMEA message list view from becoming very sluggish and unresponsive
            const int NumDiscardItems = 400;

            private StringList mMessages;

            public MessageListAdapter()
            {
                mMessages = new StringList(MaxNumItems);
            }

            public void AddMessage(string aMessage)
            {
                // NMEA sentences end in carriage return and line feed, and removing them keeps
                // each message on a single list row.
                aMessage = aMessage.Replace("\r", "");
                aMessage = aMessage.Replace("\n", "");

                mMessages.Add(aMessage);

                // Example: adding the 500th message makes Count equal 500, then the 400 oldest are
                // removed, leaving the 100 newest, and the list grows back toward 500 before the
                // next trim.
                if (mMessages.Count == MaxNumItems)
                {
                    // We will now clear the oldest messages. This should help keep the list views
                    // responsive even after many messages have been added.
                    mMessages.RemoveRange(0, NumDiscardItems);
                }

                // Notifying after every add or clear makes the list view query Count and GetView
                // again for the new contents.
                NotifyDataSetChanged();
            }

            public void ClearMessages()
            {
                mMessages.Clear();
                NotifyDataSetChanged();
            }

            #region implemented abstract members of BaseAdapter

            /// <summary>
            /// The id is simply the position, so after a trim the same message gets a different id.
            /// </summary>
            public override long GetItemId(int aPosition)
            {
                return aPosition;
            }

            public override string this[int aPosition]
            {
                get { return mMessages[aPosition]; }
            }

            public override int Count { get { return mMessages.Count; } }

            /// <summary>
            /// Reuses the recycled row view when one is given and inflates a new row only when it
            /// is null, then sets colors and text on every call because a recycled row can carry
            /// values from another position.
            /// </summary>
            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                string lMessage = mMessages[aPosition];

                View lView = aConvertView;
                if (lView == null)
                {
                    LayoutInflater lInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                    exc.Assert(lInflater != null);
                    lView = lInflater.Inflate(Resource.Layout.LstViewItemNmea, null);
                }

                TextView lTextView = lView.FindViewById<TextView>(Resource.Id.textview_message);

                lTextView.SetTextColor(AppPalette.ViewListEnabledText);

                lTextView.SetBackgroundColor(AppPalette.ViewListItem);

                lTextView.Text = lMessage;

                return lView;
            }

            #endregion
        }
    }
}

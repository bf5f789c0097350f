/*
 * Shows a popup for recording, playing back and attaching an audio clip to one attribute of the
 * feature being edited in a FeatureEditView. Transport button handlers read mTransportState to
 * decide what to do. UpdateTransportState then sets which buttons are enabled and refreshes the
 * status text. Recording writes to a new temp file whose path is kept in mFilename, and playback
 * reads that same file. The player and recorder progress callbacks feed mElapsedTimeMS, which the
 * status line shows. OK, Cancel and Delete each stop and free the audio objects before reporting
 * the result to the FeatureEditView and closing.
 */
using System;

using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;

using WelvaZo.Core;

using Dialog = Android.App.Dialog;

namespace WelvaZo.Droid
{

public class FeatureEditAttachedAudioView : PopupWindow 
{   
   /// <summary>
   /// Builds the popup for a new attachment when aAttrIdx is -1, or for the attribute at that index
   /// otherwise, and wires every button to its handler.
   /// </summary>
   public FeatureEditAttachedAudioView(FeatureEditView aFeatureEditView,int aAttrIdx) : base(MainActivity.Instance)
   { 
      mFeatureEditView=aFeatureEditView;
      mAttrIdx=aAttrIdx;
      mTransportState=TransportState.Stop;
      mElapsedTimeMS=0;
      mFilename="";
      mPlayer=null;
      mRecorder=null;
      bool newAttachedAudio=true;
      // An existing attachment counts only if its file is found in the temp directory. If the
      // attribute exists but its file is missing, the popup behaves as for a new attachment.
      if(aAttrIdx!=-1)
      {
         AttrValue attrVal=mFeatureEditView.GetAttrVal(mAttrIdx);
         // The attribute value is reduced to a bare file name and rejoined to the temp directory.
         // OnOK stores only the file name, so the temp directory is the one place a stored
         // attachment is looked for.
         string attrFilename=(FileSysUtils.GetTempDirectory()+FileSysUtils.GetDirectorySeparator()+FileSysUtils.GetFileNameEx(attrVal.Value,true));
         if(FileSysUtils.FileExists(attrFilename))
         {
            newAttachedAudio=false;
            mFilename=attrFilename;
         }
      }
      LayoutInflater inflater=(LayoutInflater)MainActivity.Instance.GetSystemService(Android.Content.Context.LayoutInflaterService);
      exc.Assert(inflater!=null);
      View view=inflater.Inflate(Resource.Layout.FeatureEditAttachedAudio,null);        
      ContentView=view;
      Width=ViewGroup.LayoutParams.WrapContent;
      Height=ViewGroup.LayoutParams.WrapContent;
      Focusable=true;
      SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(AppPalette.PopupBackground));
      ContentView.FindViewById<RelativeLayout>(Resource.Id.richmedia_perspective).SetBackgroundColor(AppPalette.ViewBackground);
      ContentView.FindViewById<View>(Resource.Id.spacer).SetBackgroundColor(AppPalette.ToolBarBackground);
      TextView headingText=ContentView.FindViewById<TextView>(Resource.Id.heading_text);
      headingText.SetBackgroundColor(AppPalette.ToolBarBackground);
      headingText.SetTextColor(AppPalette.PopupHeaderText);
      headingText.Text=(newAttachedAudio ? Localization.GetString("new_attached_audio") : Localization.GetString("attached_audio"));
      mPlay=ContentView.FindViewById<ImageButton>(Resource.Id.transport_play);
      mPlay.SetBackgroundColor(AppPalette.ButtonBackground);
      mPlay.Click+=OnPlay;
      mPlay.LongClick+=OnPlayTooltip;
      mRecord=ContentView.FindViewById<ImageButton>(Resource.Id.transport_record);
      mRecord.SetBackgroundColor(AppPalette.ButtonBackground);
      mRecord.Click+=OnRecord;
      mRecord.LongClick+=OnRecordTooltip;
      mPause=ContentView.FindViewById<ImageButton>(Resource.Id.transport_pause);
      mPause.SetBackgroundColor(AppPalette.ButtonBackground);
      mPause.Click+=OnPause;
      mPause.LongClick+=OnPauseTooltip;
      mStop=ContentView.FindViewById<ImageButton>(Resource.Id.transport_stop);
      mStop.SetBackgroundColor(AppPalette.ButtonBackground);
      mStop.Click+=OnStop;
      mStop.LongClick+=OnStopTooltip;
      mStatus=ContentView.FindViewById<TextView>(Resource.Id.status_text);
      mStatus.SetTextColor(AppPalette.PopupHeaderText);
      mFormat=ContentView.FindViewById<TextView>(Resource.Id.format_text);
      mFormat.SetTextColor(AppPalette.PopupHeaderText);
      Button formatButton=ContentView.FindViewById<Button>(Resource.Id.audio_format_button);
      formatButton.SetBackgroundColor(AppPalette.ToolBarBackground);
      formatButton.SetTextColor(AppPalette.ToolBarTextColor);
      formatButton.Click+=OnSelectFormat;
      View okButton=ContentView.FindViewById<Button>(Resource.Id.ok);
      okButton.SetBackgroundColor(AppPalette.ButtonBackground);
      okButton.Click+=OnOK;
      View cancelButton=ContentView.FindViewById<Button>(Resource.Id.cancel);
      cancelButton.SetBackgroundColor(AppPalette.ButtonBackground);
      cancelButton.Click+=OnCancel;
      View deleteButton=ContentView.FindViewById<Button>(Resource.Id.delete);
      deleteButton.SetBackgroundColor(AppPalette.ButtonBackground);
      // Delete is shown only when an existing file was found. It acts on mAttrIdx, which is -1 for
      // a brand-new attachment.
      deleteButton.Visibility=(newAttachedAudio ? ViewStates.Invisible : ViewStates.Visible);
      deleteButton.Click+=OnDelete;
      // Starts in Stop so Play and Record are enabled and Pause and Stop are not, and shows a
      // "stopped, 0 seconds" status.
      UpdateTransportState(TransportState.Stop);
      UpdateFormat();
      WelvaZo.Core.Map.UsageTracker.ReportPageView("FeatureEditAttachedAudioView");
      // The add-audio usage event also fires when an attribute index was given but its file was
      // missing, because that case is treated as new.
      if(newAttachedAudio)
      {
         Core.Map.UsageTracker.ReportFeatureAddAudioNotation(); 
      }
   }

   /// <summary>
   /// Maps each of the four audio formats to its localized label. Any other value fails the
   /// assertion and returns an empty string.
   /// </summary>
   public static string GetAttachedAudioFormatDesc(Core.Configuration.AudioFormat aFormat)
   {
      switch(aFormat)
      {
      case Core.Configuration.AudioFormat.LoFiMP4:
         return Localization.GetString("voice_quality_mp4");
      case Core.Configuration.AudioFormat.HiFiMP4:
         return Localization.GetString("cd_quality_mp4");
      case Core.Configuration.AudioFormat.LoFiWAV:
         return Localization.GetString("voice_quality_wav");     
      case Core.Configuration.AudioFormat.HiFiWAV:
         return Localization.GetString("cd_quality_wav"); 
      }   
      exc.Assert(false);
      return "";
   }

   /// <summary>
   /// The Play button doubles as a toggle. In Play state it shows the pause image, yet pressing it
   /// stops playback rather than pausing it. In Pause state it resumes.
   /// </summary>
   void OnPlay(object aSender,System.EventArgs aArgs)
   {  
      switch(mTransportState)
      {
      case TransportState.Stop:
         PlayStart();
         break;
      case TransportState.Play:
         PlayStop();
         break;
      case TransportState.Pause:
         PlayResume();
         break;
      case TransportState.Record:
         exc.Assert(false);
         break;
      default:
         exc.Assert(false);
         break;
      }
   }

   void OnPlayTooltip(object aSender,View.LongClickEventArgs aArgs)
   {
      MainActivity.Instance.ShowTooltip(aSender,Localization.GetString("play"));
   }
   
   /// <summary>
   /// Record toggles between starting and stopping a recording. Play and Pause states disable this
   /// button in UpdateTransportState, so those branches only assert.
   /// </summary>
   void OnRecord(object aSender,System.EventArgs aArgs)
   {  
      switch(mTransportState)
      {
      case TransportState.Stop:
         RecordStart();
         break;
      case TransportState.Play:
         exc.Assert(false);
         break;
      case TransportState.Pause:
         exc.Assert(false);
         break;
      case TransportState.Record:
         RecordStop();
         break;
      default:
         exc.Assert(false);
         break;
      }
   }
   
   void OnRecordTooltip(object aSender,View.LongClickEventArgs aArgs)
   {
      MainActivity.Instance.ShowTooltip(aSender,Localization.GetString("record"));
   }
   
   /// <summary>
   /// Pause toggles: from Play it pauses, and from Pause it resumes through the same PlayResume
   /// path that the Play button uses.
   /// </summary>
   void OnPause(object aSender,System.EventArgs aArgs)
   {  
      switch(mTransportState)
      {
      case TransportState.Stop:
         exc.Assert(false);
         break;
      case TransportState.Play:
         PlayPause();
         break;
      case TransportState.Pause:
         PlayResume();
         break;
      case TransportState.Record:
         exc.Assert(false);
         break;
      default:
         exc.Assert(false);
         break;
      }
   }
   
   void OnPauseTooltip(object aSender,View.LongClickEventArgs aArgs)
   {
      MainActivity.Instance.ShowTooltip(aSender,Localization.GetString("pause"));
   }
   
   /// <summary>
   /// Stop ends playback from either Play or Pause, or ends a recording. It is disabled in Stop
   /// state, so that branch only asserts.
   /// </summary>
   void OnStop(object aSender,System.EventArgs aArgs)
   {  
      switch(mTransportState)
      {
      case TransportState.Stop:
         exc.Assert(false);
         break;
      case TransportState.Play:
         PlayStop();
         break;
      case TransportState.Pause:
         PlayStop();
         break;
      case TransportState.Record:
         RecordStop();
         break;
      default:
         exc.Assert(false);
         break;
      }
   }

   void OnStopTooltip(object aSender,View.LongClickEventArgs aArgs)
   {
      MainActivity.Instance.ShowTooltip(aSender,Localization.GetString("stop"));
   }

   /// <summary>
   /// Format changes are ignored unless the transport is stopped, so the format cannot change while
   /// a recording or playback is running.
   /// </summary>
   void OnSelectFormat(object aSender,System.EventArgs aArgs)
   {
      if(mTransportState!=TransportState.Stop)
         return;
      GenericMenuView.ItemDataList items=new GenericMenuView.ItemDataList();
      // Menu item IDs are the format enum values cast to int. OnAttachedAudioFormatComplete casts
      // them back, so the enum and the IDs must stay in step.
      items.Add(new GenericMenuView.ItemData((int)Core.Configuration.AudioFormat.LoFiMP4,GetAttachedAudioFormatDesc(Core.Configuration.AudioFormat.LoFiMP4),true));
      items.Add(new GenericMenuView.ItemData((int)Core.Configuration.AudioFormat.HiFiMP4,GetAttachedAudioFormatDesc(Core.Configuration.AudioFormat.HiFiMP4),true));
      items.Add(new GenericMenuView.ItemData((int)Core.Configuration.AudioFormat.LoFiWAV,GetAttachedAudioFormatDesc(Core.Configuration.AudioFormat.LoFiWAV),true));
      items.Add(new GenericMenuView.ItemData((int)Core.Configuration.AudioFormat.HiFiWAV,GetAttachedAudioFormatDesc(Core.Configuration.AudioFormat.HiFiWAV),true));
      GenericMenuView menuView=new GenericMenuView(Localization.GetString("select_attached_audio_format"),items,(int)Core.Map.Configuration.AttachedAudioFormat,OnAttachedAudioFormatComplete);
      // The menu covers the full display width and the display height minus the status bar,
      // anchored at the top-left corner.
      menuView.Width=MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
      menuView.Height=MainActivity.Instance.Resources.DisplayMetrics.HeightPixels-MainActivity.Instance.GetStatusBarHeight();
      menuView.ShowAtLocation(menuView.ContentView,GravityFlags.NoGravity,0,0);
   }
   
   /// <summary>
   /// The chosen format is written to the shared configuration, not to this popup. RecordStart
   /// reads it from there, so the choice affects the next recording and stays in effect after the
   /// popup closes.
   /// </summary>
   void OnAttachedAudioFormatComplete(GenericMenuView.ReturnCode aCode,int aItemID)
   {   
      if(aCode==GenericMenuView.ReturnCode.OK)
      {
         Core.Configuration.AudioFormat attachedAudioFormat=(Core.Configuration.AudioFormat)aItemID;
         if(attachedAudioFormat!=Core.Map.Configuration.AttachedAudioFormat)
         {
            Core.Map.Configuration.AttachedAudioFormat=attachedAudioFormat;
            UpdateFormat();
         }
      }
   }

   /// <summary>
   /// Plays whatever mFilename names. Before any recording, that is the existing attachment found
   /// by the constructor. If there is no file, it shows an info message and stays in Stop.
   /// </summary>
   void PlayStart()
   {
      mElapsedTimeMS=0;     
      if(String.IsNullOrEmpty(mFilename) || !FileSysUtils.FileExists(mFilename))
      {
         MessageDialog messageDialog=new MessageDialog(Localization.GetString("core_title_info"),Localization.GetString("no_attached_audio"),MessageDialog.Type.OK,false);
         messageDialog.Show();  
         return;
      }            
      // Frees any earlier player first. OnPlayComplete and PlayStop only change the state and
      // leave the old player allocated.
      ReleasePlayer();
      mPlayer=new AudioPlayer();
      if(!mPlayer.Initialize(mFilename,OnPlayProgress,OnPlayComplete))
      {
         // On any failure the new player is freed at once, so mPlayer is null again and the state
         // stays Stop.
         ReleasePlayer();
         MessageDialog messageDialog=new MessageDialog(Localization.GetString("core_title_error"),Localization.GetString("failed_to_initialize_player"),MessageDialog.Type.OK,false);
         messageDialog.Show();  
         return;         
      }
      if(!mPlayer.Start())
      {
         ReleasePlayer();
         MessageDialog messageDialog=new MessageDialog(Localization.GetString("core_title_error"),Localization.GetString("failed_to_start_player"),MessageDialog.Type.OK,false);
         messageDialog.Show();  
         return;  
      }    
      UpdateTransportState(TransportState.Play);
   }

   /// <summary>
   /// Pause and resume do nothing without a player, so the button state only changes when there is
   /// playback to act on.
   /// </summary>
   void PlayPause()
   {
      if(mPlayer!=null)
      {
         mPlayer.Pause();
         UpdateTransportState(TransportState.Pause);
      }
   }
   
   void PlayResume()
   {
      if(mPlayer!=null)
      {
         mPlayer.Start();
         UpdateTransportState(TransportState.Play);
      }
   }

   /// <summary>
   /// Resets the elapsed time to 0 even when no player exists. The status therefore reads 0 seconds
   /// after any stop.
   /// </summary>
   void PlayStop()
   {
      if(mPlayer!=null)
         mPlayer.Stop();
      mElapsedTimeMS=0;
      UpdateTransportState(TransportState.Stop);
   }

   void OnPlayProgress(int aPosMS)
   {
      mElapsedTimeMS=aPosMS;
      UpdateStatus();
   }

   /// <summary>
   /// Natural end of playback returns the buttons to Stop. The player itself is kept until the next
   /// PlayStart or Release.
   /// </summary>
   void OnPlayComplete()
   {
      UpdateTransportState(TransportState.Stop);
   }

   /// <summary>
   /// Without the record-audio permission, this only asks the user for it and returns. The user has
   /// to press Record again once the permission is granted.
   /// </summary>
   void RecordStart()
   {
      if(!MainActivity.Instance.IsRecordAudioPermissionGranted())
      {
         RequestRecordAudioPermission();
         return;
      }  
      mElapsedTimeMS=0;
      // The previous file is deleted before a new temp file is made. That file is either an
      // earlier take or the existing attachment found by the constructor, so re-recording replaces
      // it rather than keeping both.
      FileSysUtils.DeleteFile(mFilename);
      mFilename="";
      ReleaseRecorder();
      bool initialized=false;  
      // The configured format picks both the container (mp4 or wav temp file plus the matching
      // recorder) and the quality passed to Initialize. For example, HiFiWAV gives a .wav temp
      // file, AudioRecorderWAV and Quality.HiFi.
      switch(Core.Map.Configuration.AttachedAudioFormat)
      {
      case Core.Configuration.AudioFormat.LoFiMP4:
         mFilename=FileSysUtils.CreateTempFile("mp4");
         mRecorder=new AudioRecorderMP4();
         initialized=mRecorder.Initialize(mFilename,AudioRecorder.Quality.LoFi,OnRecordProgress);
         break;
      case Core.Configuration.AudioFormat.HiFiMP4:
         mFilename=FileSysUtils.CreateTempFile("mp4");
         mRecorder=new AudioRecorderMP4();
         initialized=mRecorder.Initialize(mFilename,AudioRecorder.Quality.HiFi,OnRecordProgress);
         break;
      case Core.Configuration.AudioFormat.LoFiWAV:
         mFilename=FileSysUtils.CreateTempFile("wav");
         mRecorder=new AudioRecorderWAV();
         initialized=mRecorder.Initialize(mFilename,AudioRecorder.Quality.LoFi,OnRecordProgress);
         break;
      case Core.Configuration.AudioFormat.HiFiWAV:
         mFilename=FileSysUtils.CreateTempFile("wav");
         mRecorder=new AudioRecorderWAV();
         initialized=mRecorder.Initialize(mFilename,AudioRecorder.Quality.HiFi,OnRecordProgress);
         break;
      default:
         exc.Assert(false);   
         return;
      } 
      // If Initialize or Start fails, the recorder is freed but mFilename still names the new temp
      // file. IsValidAudioFile then decides whether OK accepts it.
      if(!initialized)
      {
         ReleaseRecorder();
         MessageDialog messageDialog=new MessageDialog(Localization.GetString("core_title_error"),Localization.GetString("failed_to_initialize_recorder"),MessageDialog.Type.OK,false);
         messageDialog.Show();  
         return;         
      }
      if(!mRecorder.Start())
      {
         ReleaseRecorder();
         MessageDialog messageDialog=new MessageDialog(Localization.GetString("core_title_error"),Localization.GetString("failed_to_start_recorder"),MessageDialog.Type.OK,false);
         messageDialog.Show();  
         return;  
      }  
      UpdateTransportState(TransportState.Record);
   }
   
   /// <summary>
   /// Stopping a recording keeps mRecorder allocated. It is freed by the next RecordStart or by
   /// Release.
   /// </summary>
   void RecordStop()
   {
      if(mRecorder!=null)
         mRecorder.Stop();
      mElapsedTimeMS=0;
      UpdateTransportState(TransportState.Stop);
   }      
   
   void OnRecordProgress(int aPosMS)
   {
      mElapsedTimeMS=aPosMS;
      UpdateStatus();
   }

   /// <summary>
   /// Sets which transport buttons are enabled and which image each shows for the new state. Play
   /// and Pause share one layout in which the Play button shows the pause image. Record swaps its
   /// image to a stop image while recording.
   /// </summary>
   void UpdateTransportState(TransportState aState)
   {
      mTransportState=aState;
      switch(mTransportState)
      {
      case TransportState.Stop:
         mPlay.Enabled=true;
         mPlay.SetImageResource(Resource.Drawable.play);
         mRecord.Enabled=true;
         mRecord.SetImageResource(Resource.Drawable.record);    
         mPause.Enabled=false;
         mStop.Enabled=false;   
         break;
      case TransportState.Play:
         mPlay.Enabled=true;
         mPlay.SetImageResource(Resource.Drawable.transport_pause);
         mRecord.Enabled=false;
         mRecord.SetImageResource(Resource.Drawable.record);
         mPause.Enabled=true;
         mStop.Enabled=true; 
         break;
      case TransportState.Pause:
         mPlay.Enabled=true;
         mPlay.SetImageResource(Resource.Drawable.transport_pause);
         mRecord.Enabled=false;
         mRecord.SetImageResource(Resource.Drawable.record);
         mPause.Enabled=true;
         mStop.Enabled=true;
         break;
      case TransportState.Record:
         mPlay.Enabled=false;
         mPlay.SetImageResource(Resource.Drawable.play);
         mRecord.Enabled=true;
         mRecord.SetImageResource(Resource.Drawable.record_stop);
         mPause.Enabled=false;
         mStop.Enabled=true;
         break;
      default:
         exc.Assert(false);
         break;
      }
      // Refreshes the status text after each state change, so every state switch also resets the
      // label to the current elapsed time.
      UpdateStatus(); 
   }
   
   void UpdateStatus()
   {
      // Runs on the UI thread because the same method is used by the player and recorder progress
      // callbacks as well as by button handlers.
      MainActivity.Instance.RunOnUiThread(()=>
      {
         string state="";
         switch(mTransportState)
         {
         case TransportState.Stop:
            state=Localization.GetString("stopped");
            break;
         case TransportState.Play:
            state=Localization.GetString("playing");
            break;
         case TransportState.Pause:
            state=Localization.GetString("paused");
            break;
         case TransportState.Record:
            state=Localization.GetString("recording");
            break;
         default:
            exc.Assert(false);
            break;
         }
         // Milliseconds become fractional seconds for the format string. For example,
         // mElapsedTimeMS 2500 gives 2.5, passed with the localized state word.
         float seconds=(float)mElapsedTimeMS/1000f;
         mStatus.Text=String.Format(Localization.GetString("fmt_transport_status"),state,seconds);     
      });      
   }
   
   void UpdateFormat()
   {
      mFormat.Text=String.Format(Localization.GetString("fmt_record_format"),GetAttachedAudioFormatDesc(Core.Map.Configuration.AttachedAudioFormat));
   }
   
   /// <summary>
   /// Release runs first so an active recording is stopped before the file's existence and size are
   /// checked.
   /// </summary>
   void OnOK(object aSender,System.EventArgs aArgs)
   {
      Release();       
      if(IsValidAudioFile())
      {
         // A new attachment is added to the feature, while an existing one has its attribute value
         // overwritten with the new file name at the same index.
         if(mAttrIdx==-1)
         {
            mFeatureEditView.AddAttachedAudio(FileSysUtils.GetFileName(mFilename,true));
         }
         else
         {
            AttrValue attrVal=mFeatureEditView.GetAttrVal(mAttrIdx);
            attrVal.Value=FileSysUtils.GetFileName(mFilename,true);
            mFeatureEditView.SetAttrVal(attrVal,mAttrIdx); 
         }
         mFeatureEditView.EditAttributeComplete(true);
      }
      else
      {
         // An empty or missing file reports the edit as not completed, and nothing is added or
         // changed.
         mFeatureEditView.EditAttributeComplete(false);
      } 
      Dismiss();
   }

   void OnCancel(object aSender,System.EventArgs aArgs)
   {
      Release();
      mFeatureEditView.EditAttributeComplete(false);
      Dismiss(); 
   }

   /// <summary>
   /// Deletion only happens after a Yes in the confirmation dialog. Choosing No leaves the popup
   /// open and unchanged.
   /// </summary>
   void OnDelete(object aSender,System.EventArgs aArgs)
   {
      MessageDialog messageDialog=new MessageDialog("",Localization.GetString("delete_selected_attribute"),MessageDialog.Type.YesNo,false,0,OnDeleteAttributeConfirm);
      messageDialog.Show(); 
   }

   void OnDeleteAttributeConfirm(MessageDialog.ReturnCode aCode,int aInstance)
   {
      if(aCode==MessageDialog.ReturnCode.Yes)
      {
         Release();
         // Removes the attribute at mAttrIdx and reports the edit as completed, so the feature
         // view treats deletion as a change.
         mFeatureEditView.DeleteAttrVal(mAttrIdx);
         mFeatureEditView.EditAttributeComplete(true);
         Dismiss();
      }
   }

   /// <summary>
   /// The message ends with a different question depending on whether runtime permissions apply. It
   /// asks to enable the permission, or offers to open the system settings app.
   /// </summary>
   void RequestRecordAudioPermission()
   {
      string title=Localization.GetString("record_audio_permission");
      string msg=Localization.GetString("record_audio_permission_required");
      if(MainActivity.Instance.IsRuntimePermissions())
      {
         msg+=" "+Localization.GetString("enable_question");
      }
      else
      {
         msg+=" "+Localization.GetString("launch_settings_app_for_permission_question");
      } 
      MessageDialog messageDialog=new MessageDialog(title,msg,MessageDialog.Type.YesNo,false,0,OnRequestRecordAudioPermissionComplete);
      messageDialog.Show();        
   }

   /// <summary>
   /// Yes either triggers the runtime permission request or opens the settings app, matching the
   /// question that was asked. No does nothing.
   /// </summary>
   void OnRequestRecordAudioPermissionComplete(MessageDialog.ReturnCode aCode,int aInstance)
   {
      if(aCode==MessageDialog.ReturnCode.Yes)
      {
         if(MainActivity.Instance.IsRuntimePermissions())
         {
           MainActivity.Instance.RequestRecordAudioPermission();  
         }
         else
         {
            MainActivity.Instance.ShowSettingsApp();   
         }                
      }     
   }

   /// <summary>
   /// A file counts as usable only if it exists and holds at least one byte. A recording that was
   /// started but wrote nothing is therefore rejected by OK.
   /// </summary>
   bool IsValidAudioFile()
   {
      if(FileSysUtils.FileExists(mFilename) && FileSysUtils.GetFileSize(mFilename)>0)
         return true; 
      return false;
   }

   /// <summary>
   /// On the OK, Cancel and Delete paths Release has already run. The second call finds state Stop
   /// and both audio fields null, so it does nothing more.
   /// </summary>
   public override void Dismiss()
   {
      Release();
      base.Dismiss();
   }

   /// <summary>
   /// Stops any active transport, then frees both the player and the recorder. Every close path
   /// (OK, Cancel, Delete) must call this before Dismiss; Dismiss calls it too, so closing by
   /// back or an outside tap also releases.
   /// </summary>
   void Release()
   {
      // Only active states need stopping, and Stop falls through the switch. Stopping first puts
      // the state back to Stop before the objects are freed.
      switch(mTransportState)
      {
      case TransportState.Play:
      case TransportState.Pause:
         PlayStop();
         break;
      case TransportState.Record:
         RecordStop();
         break;
      }
      ReleasePlayer(); 
      ReleaseRecorder();       
   }
   
   /// <summary>
   /// Release is followed by nulling the field, which makes repeated calls harmless and lets
   /// PlayStart test for an existing player.
   /// </summary>
   void ReleasePlayer()
   {
      if(mPlayer!=null)
      {
         mPlayer.Release();
         mPlayer=null;
      }  
   }
   
   void ReleaseRecorder()
   {
      if(mRecorder!=null)
      {
         mRecorder.Release();
         mRecorder=null;
      }   
   }
   
   /// <summary>
   /// Pause is reachable only from Play, and Record only from Stop, given which buttons
   /// UpdateTransportState enables.
   /// </summary>
   enum TransportState
   {
      Stop=0,
      Play=1,
      Pause=2,
      Record=3
   }
   
   readonly FeatureEditView mFeatureEditView;
   readonly ImageButton mPlay;
   readonly ImageButton mRecord;
   readonly ImageButton mPause;
   readonly ImageButton mStop;
   readonly TextView mStatus;
   readonly TextView mFormat;
   /// <summary>
   /// -1 means the popup adds a new attachment. Any other value is the index of the attribute being
   /// edited or deleted.
   /// </summary>
   readonly int mAttrIdx;
   TransportState mTransportState;
   /// <summary>
   /// Position of the current playback or recording in milliseconds. It is set by the progress
   /// callbacks and reset to 0 on every start and stop.
   /// </summary>
   int mElapsedTimeMS;
   /// <summary>
   /// Full path of the audio file shared by playback, recording and OK. It is empty until an
   /// existing file is found or a recording starts.
   /// </summary>
   string mFilename;
   /// <summary>
   /// Player and recorder are owned by this popup and are null whenever not allocated.
   /// ReleasePlayer and ReleaseRecorder free them and null them.
   /// </summary>
   AudioPlayer mPlayer;
   AudioRecorder mRecorder;
}

}

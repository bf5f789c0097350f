/*
 * Keeps a fixed table of GPS alert sound files with their localized display names, and plays a
 * chosen file from the app's audio asset directory. Every public lookup calls LoadFileList first,
 * so the table is built on first use and reused after that. Index 0 is always the "None" entry,
 * whose file name is empty. PlaySound builds a full path, makes the file readable, and hands it to
 * an Android MediaPlayer that releases itself when playback ends.
 */
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Telephony;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using Android.Locations;
using Android.Hardware;
using Android.Net.Wifi;
using System;
using System.Text;
using Java.Lang;
using System.IO;

namespace WelvaZo.Core
{
    public static class AudioUtils
    {
        struct GpsSoundFile
        {
            public string mFileName;
            public string mDisplayName;
            public GpsSoundFile(string aFileName, string aDisplayName)
            {
                mFileName = aFileName;
                mDisplayName = aDisplayName;
            }
        }

        private class GpsSoundFileList : ListEx<GpsSoundFile>
        {
            public GpsSoundFileList() : base() { }
            public GpsSoundFileList(int aCapacity) : base(aCapacity) { }

            /// <summary>
            /// Returns the display name of the first entry whose file name compares equal. A null
            /// or empty name, or no match, gives an empty string. Because the None entry's file
            /// name is empty, it can never be matched here.
            /// </summary>
            public string GetDisplayName(string aFileName)
            {
                if (!string.IsNullOrEmpty(aFileName))
                {
                    foreach (GpsSoundFile lFile in this)
                    {
                        if (aFileName.CompareTo(lFile.mFileName) == 0)
                            return lFile.mDisplayName;
                    }
                }
                return "";
            }
        }
        
        /// <summary>
        /// Null until the first call to LoadFileList.
        /// </summary>
        private static GpsSoundFileList mGpsSoundFiles;

        public static int GetNumGpsSoundFiles()
        {
            LoadFileList();
            return mGpsSoundFiles.Count;
        }

        public static string GetGpsSoundFileName(int aIdx)
        {
            LoadFileList();
            // aIdx runs from 0 to GetNumGpsSoundFiles() - 1, and index 0 is the None entry.
            return mGpsSoundFiles[aIdx].mFileName;
        }

        public static string GetGpsSoundDisplayName(int aIdx)
        {
            LoadFileList();
            return mGpsSoundFiles[aIdx].mDisplayName;
        }

        public static string GetGpsSoundFileDisplayName(string aFilename)
        {
            LoadFileList();
            string lDisplayName = mGpsSoundFiles.GetDisplayName(aFilename);
            if (!string.IsNullOrEmpty(lDisplayName))
            {
                return lDisplayName;
            }
            // Unknown or empty file names fall back to entry 0, the None entry.
            return mGpsSoundFiles[0].mDisplayName;
        }

        public static void PlaySound(string aFilename)
        {
            // An empty name, as stored for the None entry, plays nothing.
            if (!string.IsNullOrEmpty(aFilename))
            {
                string lTotalFilename = WelvaZo.Core.FileSysUtils.GetAudioAssetDirectory() + WelvaZo.Core.FileSysUtils.GetDirectorySeparator() + aFilename;
                Java.IO.File lFile = new Java.IO.File(lTotalFilename);
                // The file is made readable before the player opens it by URI.
                WelvaZo.Core.FileSysUtils.SetFileOwnerReadable(lTotalFilename);
                Android.Net.Uri lFileUri = Android.Net.Uri.FromFile(lFile);

                MediaPlayer lMediaPlayer = MediaPlayer.Create(WelvaZo.Droid.MainActivity.Instance, lFileUri);
                // Releases the player once playback completes. Each call creates its own player
                // and none is stopped, so several sounds can overlap.
                lMediaPlayer.Completion += delegate
                {
                    lMediaPlayer.Release();
                    lMediaPlayer = null;
                };

                lMediaPlayer.Start();
            }
        }

        /// <summary>
        /// loads the list of available files and populates the mGpsSoundFiles array.
        /// </summary>
        private static void LoadFileList()
        {
            // The table is built once and later calls return at once. Display names are looked up
            // at that first build, so they keep the language active at that moment.
            if (mGpsSoundFiles == null)
            {                
                mGpsSoundFiles = new GpsSoundFileList();
                
                mGpsSoundFiles.Add(new GpsSoundFile("", "None"));
                mGpsSoundFiles.Add(new GpsSoundFile("Beep1.wav", Localization.GetString("core_beep") + " 1"));
                mGpsSoundFiles.Add(new GpsSoundFile("Beep2.wav", Localization.GetString("core_beep") + " 2"));
                mGpsSoundFiles.Add(new GpsSoundFile("Beep3.wav", Localization.GetString("core_beep") + " 3"));
                mGpsSoundFiles.Add(new GpsSoundFile("Beep4.wav", Localization.GetString("core_beep") + " 4"));
                mGpsSoundFiles.Add(new GpsSoundFile("Beep5.wav", Localization.GetString("core_beep") + " 5"));
                mGpsSoundFiles.Add(new GpsSoundFile("Beep6.wav", Localization.GetString("core_beep") + " 6"));
                mGpsSoundFiles.Add(new GpsSoundFile("Beep7.wav", Localization.GetString("core_beep") + " 7"));
                mGpsSoundFiles.Add(new GpsSoundFile("Beep8.wav", Localization.GetString("core_beep") + " 8"));
            }
        }
    }
}

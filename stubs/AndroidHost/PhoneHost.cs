// The phone's part for WelvaZo on plain .NET: the application context and its storage under a data
// folder, a display of the given size, the UI looper, MainActivity's lifecycle, and the user, the
// sensors and the other apps, driven one command a line. Tests drive the same class.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using WelvaZo.Droid;

namespace WelvaZo.AndroidHost
{
    public class PhoneHost
    {
        public PhoneHost(string aDataDir, int aWidth, int aHeight, TextWriter aOut)
        {
            mOut = aOut;
            Host.DataDir = aDataDir;
            // Android's app data folder (Environment.SpecialFolder.ApplicationData) is the app's internal files folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(aDataDir, "internal", "files"));
            Directory.CreateDirectory(System.IO.Path.Combine(aDataDir, "internal", "files"));
            mSavedTemp = Environment.GetEnvironmentVariable("TMPDIR"); // put back on Quit
            // Path.GetTempPath() is the app's own cache folder on Android, not a folder shared with other apps.
            Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(System.IO.Path.Combine(aDataDir, "internal", "cache")).FullName + "/");
            Android.Content.Res.Resources.System.DisplayMetrics.WidthPixels = aWidth;
            Android.Content.Res.Resources.System.DisplayMetrics.HeightPixels = aHeight;
            Looper.PrepareMainLooper();
            // On Android a failed Debug.Assert is only logged; .NET's default listener (or a test host's) would end the process or throw.
            System.Diagnostics.Trace.Listeners.Clear();
            System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener(true));
            Host.ActivityStarted += OnActivityStarted;
        }

        public MainActivity Activity { get; private set; }

        // Starts the app, as the launcher does (with a VIEW intent when aOpenFile is given).
        public void Launch(string aOpenFile = null)
        {
            Activity = new MainActivity();
            Activity.Intent = aOpenFile != null ? ViewIntent(aOpenFile) : new Intent("android.intent.action.MAIN");
            Host.Launch(Activity);
            Settle();
            mOut.WriteLine("launched MainActivity");
        }

        // Reads one command a line until quit or the end of the input. While the user types, the UI thread
        // goes on running posted work and timers, as a phone's does.
        public void Run(TextReader aIn)
        {
            BlockingCollection<string> lLines = new BlockingCollection<string>();
            Thread lReader = new Thread(() =>
            {
                string lRead;
                while ((lRead = aIn.ReadLine()) != null)
                {
                    lLines.Add(lRead);
                }
                lLines.CompleteAdding();
            });
            lReader.IsBackground = true;
            lReader.Start();
            string lLine;
            while (!lLines.IsCompleted)
            {
                if (!lLines.TryTake(out lLine))
                {
                    Settle();
                    continue;
                }
                lLine = lLine.Trim();
                if (lLine.Length == 0 || lLine.StartsWith("#"))
                {
                    continue;
                }
                try
                {
                    if (!Execute(lLine))
                    {
                        return;
                    }
                }
                catch (Exception lExc)
                {
                    mOut.WriteLine("error: " + lExc.Message);
                }
            }
            Quit();
        }

        // Runs one command; false after quit.
        public bool Execute(string aLine)
        {
            string[] lArgs = aLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            List<object> lWindowsBefore = Host.Windows.ToList();
            switch (lArgs[0])
            {
                case "tap": Tap(lArgs[1]); break;
                case "text": Text(lArgs[1], aLine.Substring(aLine.IndexOf(lArgs[1], 5) + lArgs[1].Length).Trim()); break;
                case "item": Item(lArgs[1], Int(lArgs[2])); break;
                case "touch": Touch(Float(lArgs[1]), Float(lArgs[2]), 0); break;
                case "longpress": Touch(Float(lArgs[1]), Float(lArgs[2]), 800); break;
                case "drag": Drag(Float(lArgs[1]), Float(lArgs[2]), Float(lArgs[3]), Float(lArgs[4])); break;
                case "pinch": Pinch(Float(lArgs[1]), Float(lArgs[2]), Float(lArgs[3])); break;
                case "back": Host.Back(); break;
                case "open": Activity.HostDeliverNewIntent(ViewIntent(aLine.Substring(4).Trim())); break;
                case "result": Result(aLine.Substring(6).Trim()); break;
                case "cancel": Host.DeliverResult(Activity, mRequestCode, Android.App.Result.Canceled, null); break;
                case "gps": LocationManager.HostReportLocation(Double(lArgs[1]), Double(lArgs[2]), lArgs.Length > 3 ? Double(lArgs[3]) : double.NaN, lArgs.Length > 4 ? Float(lArgs[4]) : float.NaN); break;
                case "nmea": LocationManager.HostReportNmea(aLine.Substring(5).Trim()); break;
                case "permission": Activity.HostSetPermission(lArgs[1], lArgs[2] == "allow"); break;
                case "sensor": SensorManager.HostReportSensor(Enum.Parse<SensorType>(lArgs[1], true), lArgs.Skip(2).Select(Float).ToArray()); break;
                case "wait": Looper.MainLooper.RunFor(Int(lArgs[1])); break;
                case "dump": Dump(); break;
                case "shot": Shot(lArgs[1]); break;
                case "quit": Quit(); return false;
                default: mOut.WriteLine("unknown command: " + lArgs[0]); return true;
            }
            Settle();
            List<object> lWindowsAfter = Host.Windows.ToList();
            foreach (object lWindow in lWindowsAfter.Except(lWindowsBefore))
            {
                mOut.WriteLine("window opened: " + WindowName(lWindow));
            }
            foreach (object lWindow in lWindowsBefore.Except(lWindowsAfter))
            {
                mOut.WriteLine("window closed: " + WindowName(lWindow));
            }
            mOut.WriteLine("ok " + lArgs[0]);
            return true;
        }

        public void Quit()
        {
            Environment.SetEnvironmentVariable("TMPDIR", mSavedTemp);
            Host.ActivityStarted -= OnActivityStarted;
            if (Activity != null)
            {
                Host.Close(Activity);
                Activity = null;
                mOut.WriteLine("closed MainActivity");
            }
        }

        // The visible view with the resource id name aIdName, in the top window that has one.
        public View FindView(string aIdName)
        {
            int lId = Activity.Resources.GetIdentifier(aIdName, "id", Activity.PackageName);
            IReadOnlyList<object> lWindows = Host.Windows;
            for (int i = lWindows.Count - 1; i >= 0; i--)
            {
                View lView = FindShown(Host.GetWindowView(lWindows[i]), lId);
                if (lView != null)
                {
                    return lView;
                }
            }
            throw new InvalidOperationException("no visible view " + aIdName);
        }

        private void Tap(string aIdName)
        {
            View lView = FindView(aIdName);
            if (!lView.Enabled)
            {
                mOut.WriteLine(aIdName + " is not enabled");
            }
            // On Android a finger's tap on a disabled view does nothing; here the click is still
            // performed after the note.
            lView.PerformClick();
        }

        /// <summary>
        /// The text arrives in one assignment, so text watchers see one change, where typing on a
        /// phone changes it key by key.
        /// </summary>
        private void Text(string aIdName, string aValue)
        {
            ((TextView)FindView(aIdName)).Text = aValue;
        }

        private void Item(string aIdName, int aRow)
        {
            AdapterView lList = (AdapterView)FindView(aIdName);
            if (!lList.PerformItemClick(lList.Adapter.GetView(aRow, null, lList), aRow, lList.Adapter.GetItemId(aRow)))
            {
                mOut.WriteLine("row " + aRow + " is not enabled");
            }
        }

        // A finger down at (aX, aY), held aHoldMs, then lifted.
        private void Touch(float aX, float aY, int aHoldMs)
        {
            long lDown = SystemClock.UptimeMillis();
            Host.DispatchTouchEvent(MotionEvent.Obtain(lDown, lDown, MotionEventActions.Down, aX, aY, 0));
            Looper.MainLooper.RunFor(aHoldMs);
            Host.DispatchTouchEvent(MotionEvent.Obtain(lDown, SystemClock.UptimeMillis(), MotionEventActions.Up, aX, aY, 0));
        }

        private void Drag(float aX1, float aY1, float aX2, float aY2)
        {
            long lDown = SystemClock.UptimeMillis();
            Host.DispatchTouchEvent(MotionEvent.Obtain(lDown, lDown, MotionEventActions.Down, aX1, aY1, 0));
            for (int i = 1; i <= 10; i++)
            {
                Looper.MainLooper.RunFor(10);
                Host.DispatchTouchEvent(MotionEvent.Obtain(lDown, SystemClock.UptimeMillis(), MotionEventActions.Move, aX1 + (aX2 - aX1) * i / 10, aY1 + (aY2 - aY1) * i / 10, 0));
            }
            Host.DispatchTouchEvent(MotionEvent.Obtain(lDown, SystemClock.UptimeMillis(), MotionEventActions.Up, aX2, aY2, 0));
        }

        // Two fingers 200 px apart around (aX, aY) move to aScale times that distance.
        private void Pinch(float aX, float aY, float aScale)
        {
            long lDown = SystemClock.UptimeMillis();
            Host.DispatchTouchEvent(MotionEvent.Obtain(lDown, lDown, MotionEventActions.Down, aX - 100, aY, 0));
            Host.DispatchTouchEvent(MotionEvent.Obtain(lDown, lDown, MotionEventActions.PointerDown | (MotionEventActions)(1 << 8), new[] { aX - 100, aX + 100 }, new[] { aY, aY }));
            float lHalf = 100;
            for (int i = 1; i <= 10; i++)
            {
                Looper.MainLooper.RunFor(10);
                lHalf = 100 * (1 + (aScale - 1) * i / 10);
                Host.DispatchTouchEvent(MotionEvent.Obtain(lDown, SystemClock.UptimeMillis(), MotionEventActions.Move, new[] { aX - lHalf, aX + lHalf }, new[] { aY, aY }));
            }
            Host.DispatchTouchEvent(MotionEvent.Obtain(lDown, SystemClock.UptimeMillis(), MotionEventActions.PointerUp | (MotionEventActions)(1 << 8), new[] { aX - lHalf, aX + lHalf }, new[] { aY, aY }));
            Host.DispatchTouchEvent(MotionEvent.Obtain(lDown, SystemClock.UptimeMillis(), MotionEventActions.Up, aX - lHalf, aY, 0));
        }

        // The camera, file picker or document picker answers the last request with aFile.
        private void Result(string aFile)
        {
            Intent lData = new Intent((string)null);
            lData.SetData(Android.Net.Uri.FromFile(new Java.IO.File(System.IO.Path.GetFullPath(aFile))));
            Host.DeliverResult(Activity, mRequestCode, Android.App.Result.Ok, lData);
        }

        private static Intent ViewIntent(string aFile)
        {
            Intent lIntent = new Intent(Intent.ActionView);
            lIntent.SetData(Android.Net.Uri.FromFile(new Java.IO.File(System.IO.Path.GetFullPath(aFile))));
            return lIntent;
        }

        // An intent that leaves the app, as the other app receives it.
        private void OnActivityStarted(Intent aIntent, int aRequestCode)
        {
            if (aRequestCode >= 0)
            {
                mRequestCode = aRequestCode;
            }
            mOut.WriteLine("intent: " + aIntent + (aRequestCode >= 0 ? " (waiting for result or cancel)" : ""));
        }

        public void Dump()
        {
            foreach (object lWindow in Host.Windows)
            {
                mOut.WriteLine("window " + WindowName(lWindow));
                DumpView(Host.GetWindowView(lWindow), "  ");
            }
        }

        private void DumpView(View aView, string aIndent)
        {
            if (aView == null || aView.Visibility != ViewStates.Visible)
            {
                return;
            }
            string lLine = aIndent + aView.GetType().Name;
            if (aView.Id > 0)
            {
                lLine += " #" + aView.Resources.GetResourceEntryName(aView.Id);
            }
            if (aView is TextView lText && !string.IsNullOrEmpty(lText.Text))
            {
                lLine += " \"" + lText.Text.Replace("\n", "\\n") + "\"";
            }
            if (aView is Android.Webkit.WebView lWeb && lWeb.Url != null)
            {
                lLine += " url " + lWeb.Url;
            }
            if (!aView.Enabled)
            {
                lLine += " disabled";
            }
            if (aView is CheckedTextView lCheck && lCheck.Checked)
            {
                lLine += " checked";
            }
            mOut.WriteLine(lLine);
            if (aView is AdapterView lList && lList.Adapter != null)
            {
                for (int i = 0; i < lList.Adapter.Count; i++)
                {
                    mOut.WriteLine(aIndent + "  row " + i + ":" + RowText(lList.Adapter.GetView(i, null, lList)) + (lList.Adapter.IsEnabled(i) ? "" : " disabled"));
                }
            }
            else if (aView is ViewGroup lGroup)
            {
                for (int i = 0; i < lGroup.ChildCount; i++)
                {
                    DumpView(lGroup.GetChildAt(i), aIndent + "  ");
                }
            }
        }

        private static string RowText(View aView)
        {
            string lText = "";
            if (aView == null || aView.Visibility != ViewStates.Visible)
            {
                return lText;
            }
            if (aView is TextView lTextView && !string.IsNullOrEmpty(lTextView.Text))
            {
                lText += " \"" + lTextView.Text.Replace("\n", "\\n") + "\"" + (aView is CheckedTextView lCheck && lCheck.Checked ? " checked" : "");
            }
            if (aView is ViewGroup lGroup)
            {
                for (int i = 0; i < lGroup.ChildCount; i++)
                {
                    lText += RowText(lGroup.GetChildAt(i));
                }
            }
            return lText;
        }

        // Draws every window (the map view and the views that draw themselves) into a PNG.
        public void Shot(string aFile)
        {
            DisplayMetricsSize(out int lWidth, out int lHeight);
            Bitmap lBitmap = Bitmap.CreateBitmap(lWidth, lHeight, Bitmap.Config.Argb8888);
            Canvas lCanvas = new Canvas(lBitmap);
            lCanvas.DrawColor(Color.White);
            foreach (object lWindow in Host.Windows)
            {
                View lRoot = Host.GetWindowView(lWindow);
                if (lRoot == null)
                {
                    continue; // dismissed while an earlier window drew (the map hides the start view)
                }
                int[] lLocation = new int[2];
                lRoot.GetLocationOnScreen(lLocation);
                lCanvas.Save();
                lCanvas.Translate(lLocation[0], lLocation[1]);
                lRoot.Draw(lCanvas);
                lCanvas.Restore();
            }
            using (FileStream lStream = File.Create(aFile))
            {
                lBitmap.Compress(Bitmap.CompressFormat.Png, 100, lStream);
            }
            mOut.WriteLine("wrote " + aFile);
        }

        private static void DisplayMetricsSize(out int aWidth, out int aHeight)
        {
            aWidth = Android.Content.Res.Resources.System.DisplayMetrics.WidthPixels;
            aHeight = Android.Content.Res.Resources.System.DisplayMetrics.HeightPixels;
        }

        // Looks for aId among the visible views only.
        private static View FindShown(View aView, int aId)
        {
            if (aView == null || aView.Visibility != ViewStates.Visible)
            {
                return null;
            }
            if (aView.Id == aId)
            {
                return aView;
            }
            ViewGroup lGroup = aView as ViewGroup;
            for (int i = 0; lGroup != null && i < lGroup.ChildCount; i++)
            {
                View lFound = FindShown(lGroup.GetChildAt(i), aId);
                if (lFound != null)
                {
                    return lFound;
                }
            }
            return null;
        }

        private static string WindowName(object aWindow)
        {
            return aWindow.GetType().Name;
        }

        // Runs the work that is due, and lets the render timer's posted redraws arrive.
        private void Settle()
        {
            try
            {
                Looper.MainLooper.RunFor(50);
            }
            catch (Exception lExc)
            {
                mOut.WriteLine("error on the UI thread: " + lExc);
            }
        }

        private static int Int(string aText) { return int.Parse(aText, CultureInfo.InvariantCulture); }
        private static float Float(string aText) { return float.Parse(aText, CultureInfo.InvariantCulture); }
        private static double Double(string aText) { return double.Parse(aText, CultureInfo.InvariantCulture); }

        private readonly TextWriter mOut;
        private int mRequestCode = -1;
        private readonly string mSavedTemp;
    }
}

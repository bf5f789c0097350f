// Part of the Android stand-in with no Android counterpart: what the host program (the phone) reads and
// drives. The windows on screen (Activity, Dialog/AlertDialog, PopupWindow, Toast; last = top), the intents
// the app starts (ActivityStarted), the app's data folder, launching/closing an activity, activity results, the Back key
// and touches on the screen. The UI thread is Looper.MainLooper (RunPending/RunFor).
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Runtime
{
	internal interface IHostWindow
	{
		View WindowView { get; }
		// The Back key: true when the window handled it.
		bool OnBack();
		bool DispatchTouch(MotionEvent aEvent);
	}

	public static class Host
	{
		static readonly List<object> sWindows = new List<object>();

		// Folder under which the app's internal and external storage live (the host's --data).
		public static string DataDir { get; set; } = Path.Combine(Path.GetTempPath(), "welvazo-android");

		public static string PackageName
		{
			get { return ResourceTable.ResourceType?.Namespace?.ToLowerInvariant() ?? "app"; }
		}

		// Raised (on the caller's thread) for each intent the app starts; the int is the request code, -1 when
		// no result is wanted.
		public static event Action<Intent, int> ActivityStarted;

		// Windows on screen, bottom first.
		public static IReadOnlyList<object> Windows
		{
			get { lock (sWindows) return sWindows.ToArray(); }
		}

		// The root view of a window from Windows.
		public static View GetWindowView(object aWindow)
		{
			return (aWindow as IHostWindow)?.WindowView;
		}

		internal static void AddWindow(object aWindow)
		{
			lock (sWindows)
			{
				sWindows.Remove(aWindow);
				sWindows.Add(aWindow);
			}
		}

		internal static void RemoveWindow(object aWindow)
		{
			lock (sWindows) sWindows.Remove(aWindow);
		}

		internal static void OnStartActivity(Intent aIntent, int aRequestCode)
		{
			ActivityStarted?.Invoke(aIntent, aRequestCode);
		}

		// Starts aActivity as Android does: OnCreate, OnResume (the stand-in has no OnStart), in a window the size of the display.
		public static void Launch(Activity aActivity, Bundle aSavedInstanceState = null)
		{
			aActivity.PerformLaunch(aSavedInstanceState);
		}

		// Closes aActivity: OnPause, OnDestroy (the stand-in has no OnStop).
		public static void Close(Activity aActivity)
		{
			aActivity.PerformClose();
			// the windows go with the activity, as the window manager removes a destroyed activity's windows
			lock (sWindows) sWindows.Clear();
		}

		// The activity that aActivity started with StartActivityForResult answers.
		public static void DeliverResult(Activity aActivity, int aRequestCode, Result aResultCode, Intent aData)
		{
			aActivity.PerformActivityResult(aRequestCode, aResultCode, aData);
		}

		// The Back key goes to the top window.
		public static void Back()
		{
			IReadOnlyList<object> lWindows = Windows;
			for (int i = lWindows.Count - 1; i >= 0; i--)
			{
				if (lWindows[i] is IHostWindow lWindow && lWindow.OnBack())
					return;
			}
		}

		// A touch at screen coordinates goes to the top window under its Down, then that window keeps the gesture.
		// Toasts are not touchable (as on Android): touches pass through them.
		public static bool DispatchTouchEvent(MotionEvent aEvent)
		{
			if ((aEvent.Action & MotionEventActions.Mask) == MotionEventActions.Down)
			{
				sTouchWindow = null;
				IReadOnlyList<object> lWindows = Windows;
				for (int i = lWindows.Count - 1; i >= 0 && sTouchWindow == null; i--)
				{
					if (lWindows[i] is Toast)
						continue;
					View lRoot = GetWindowView(lWindows[i]);
					if (lRoot != null && aEvent.RawX >= lRoot.mWindowX && aEvent.RawY >= lRoot.mWindowY && aEvent.RawX < lRoot.mWindowX + lRoot.Width && aEvent.RawY < lRoot.mWindowY + lRoot.Height)
						sTouchWindow = (IHostWindow)lWindows[i];
				}
			}
			if (sTouchWindow == null)
				return false;
			View lView = sTouchWindow.WindowView;
			aEvent.OffsetLocation(-lView.mWindowX, -lView.mWindowY);
			bool lHandled = sTouchWindow.DispatchTouch(aEvent);
			aEvent.OffsetLocation(lView.mWindowX, lView.mWindowY);
			return lHandled;
		}

		static IHostWindow sTouchWindow;
	}
}

// Stand-in for Android.App.Activity: a screen. Its content is a view tree in a window the size of the display;
// the host runs its lifecycle (Host.Launch/Close) and answers StartActivityForResult (Host.DeliverResult).
// RequestPermissions is answered on the UI thread as the phone's user has set the permissions (Context.HostSetPermission).
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public partial class Activity : ContextWrapper, IHostWindow
	{
		readonly FrameLayout mContent;

		public Activity()
		{
			Looper.MainLooper.EnsureThread();
			mContent = new FrameLayout(this);
		}

		public LayoutInflater LayoutInflater { get { return (LayoutInflater)GetSystemService(LayoutInflaterService); } }
		public bool IsFinishing { get; private set; }

		public void SetContentView(int aLayoutResId)
		{
			mContent.RemoveAllViews();
			LayoutInflater.Inflate(aLayoutResId, mContent);
		}

		public View FindViewById(int aId)
		{
			return mContent.FindViewById(aId);
		}

		public T FindViewById<T>(int aId) where T : View
		{
			return mContent.FindViewById<T>(aId);
		}

		// Runs at once on the UI thread, otherwise queued to it.
		public void RunOnUiThread(Action aAction)
		{
			if (Looper.MainLooper.IsCurrentThread)
				aAction();
			else
				Looper.MainLooper.Post(aAction, 0);
		}

		public virtual void StartActivityForResult(Intent aIntent, int aRequestCode)
		{
			Host.OnStartActivity(aIntent, aRequestCode);
		}

		// The user answers each request as the permission stands in the phone's settings.
		public void RequestPermissions(string[] aPermissions, int aRequestCode)
		{
			Looper.MainLooper.Post(() => OnRequestPermissionsResult(aRequestCode, aPermissions, Array.ConvertAll(aPermissions, CheckSelfPermission)), 0);
		}

		public virtual void OnRequestPermissionsResult(int aRequestCode, string[] aPermissions, Permission[] aGrantResults) { }

		public virtual void Finish()
		{
			if (!IsFinishing)
			{
				IsFinishing = true;
				Looper.MainLooper.Post(PerformClose, 0);
			}
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		protected virtual void OnCreate(Bundle aSavedInstanceState) { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnActivityResult(int aRequestCode, Result aResultCode, Intent aData) { }

		internal void PerformLaunch(Bundle aSavedInstanceState)
		{
			DisplayMetrics lMetrics = Resources.DisplayMetrics;
			Host.AddWindow(this);
			OnCreate(aSavedInstanceState);
			OnResume();
			mContent.Attach(0, 0, lMetrics.WidthPixels, lMetrics.HeightPixels);
		}

		internal void PerformClose()
		{
			if (mContent.WindowToken == null)
				return;
			IsFinishing = true;
			OnPause();
			OnDestroy();
			Host.RemoveWindow(this);
			mContent.Detach();
		}

		internal void PerformActivityResult(int aRequestCode, Result aResultCode, Intent aData)
		{
			OnActivityResult(aRequestCode, aResultCode, aData);
		}

		View IHostWindow.WindowView { get { return mContent; } }

		bool IHostWindow.OnBack()
		{
			OnBackPressed();
			return true;
		}

		bool IHostWindow.DispatchTouch(MotionEvent aEvent)
		{
			return mContent.DispatchTouchEvent(aEvent);
		}
	}
}

// Part of the Android stand-in, kept apart from the Activity file: the Intent that started an activity
// and OnNewIntent, through which the host hands a running activity a new VIEW intent.
using Android.Content;

namespace Android.App
{
	public partial class Activity
	{
		public Intent Intent { get; set; }

		protected virtual void OnNewIntent(Intent aIntent) { }

		// Host hook: another app starts this (running) activity again with aIntent.
		public void HostDeliverNewIntent(Intent aIntent)
		{
			Intent = aIntent;
			OnNewIntent(aIntent);
		}
	}
}

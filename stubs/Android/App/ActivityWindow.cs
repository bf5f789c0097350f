// Stand-in for Android.App.Activity (continued): its window and the orientation it asks for.
using Android.Content.PM;
using Android.Views;

namespace Android.App
{
	public partial class Activity
	{
		public Window Window { get; } = new Window();
		public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
	}
}

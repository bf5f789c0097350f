// Stand-in for Android.App.Application: the app's process-wide context.
using Android.Content;

namespace Android.App
{
	public class Application : ContextWrapper
	{
		static readonly Application sContext = new Application();

		public static Context Context { get { return sContext; } }
	}
}

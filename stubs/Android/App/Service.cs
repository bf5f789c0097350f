// Stand-in for Android.App.Service: the app only reads Context constants through it.
using Android.Content;

namespace Android.App
{
	public abstract class Service : ContextWrapper
	{
	}
}

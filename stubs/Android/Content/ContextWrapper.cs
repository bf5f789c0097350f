// Stand-in for Android.Content.ContextWrapper: the base of Activity, Application and Service.
namespace Android.Content
{
	public class ContextWrapper : Context
	{
	}
}

// Stand-in for the AndroidX.Activity, AndroidX.Core.App and AndroidX.Core.Content namespaces: the app only imports them.
namespace AndroidX.Activity
{
	internal static class ActivityNamespace
	{
	}
}

namespace AndroidX.Core.App
{
	internal static class CoreAppNamespace
	{
	}
}

namespace AndroidX.Core.Content
{
	internal static class CoreContentNamespace
	{
	}
}

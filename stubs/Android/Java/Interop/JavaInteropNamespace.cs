// Stand-in for the Java.Interop namespace: the app only imports it, so it needs nothing but to exist.
namespace Java.Interop
{
	internal static class JavaInteropNamespace
	{
	}
}

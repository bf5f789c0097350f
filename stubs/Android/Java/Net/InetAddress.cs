// Stand-in for Java.Net.InetAddress. The app only imports the namespace Java.Net (no type of it is used), so this type only
// makes the namespace exist.
namespace Java.Net
{
	public sealed class InetAddress
	{
		private InetAddress() { }
	}
}

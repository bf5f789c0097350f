// Stand-in for Java.Nio.Channels.FileChannel. The app only imports the namespace Java.Nio.Channels (no type of it is used), so this type only
// makes the namespace exist.
namespace Java.Nio.Channels
{
	public sealed class FileChannel
	{
		private FileChannel() { }
	}
}

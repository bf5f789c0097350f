// Stand-in for Android.Net.Uri: the file:// address of a file (Uri.FromFile is the only way to make one).
namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		private Uri(string aPath)
		{
			Path = aPath;
		}

		// The file path of the address.
		public string Path { get; }

		public static Uri FromFile(Java.IO.File aFile)
		{
			return new Uri(aFile.AbsolutePath);
		}

		public override string ToString()
		{
			return "file://" + Path;
		}
	}
}

// Stand-in for Android.Net.Uri: a file:// address of a file, or an opaque scheme:part address.
namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		private readonly string mString;

		private Uri(string aString, string aPath)
		{
			mString = aString;
			Path = aPath;
		}

		// The file path of a file:// address; null for an opaque one.
		public string Path { get; }

		public static Uri FromFile(Java.IO.File aFile)
		{
			return new Uri("file://" + aFile.AbsolutePath, aFile.AbsolutePath);
		}

		public override string ToString()
		{
			return mString;
		}
	}
}

// Stand-in for Java.IO.File: a path on the file system, with Java's permission call.
using System.IO;

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		private readonly string mPath;

		public File(string aPath)
		{
			mPath = aPath;
		}

		public static string Separator { get { return "/"; } }

		public string AbsolutePath { get { return System.IO.Path.GetFullPath(mPath); } }

		public bool Exists()
		{
			return System.IO.File.Exists(mPath) || Directory.Exists(mPath);
		}

		/// <summary>
		/// Gives or takes read permission, for the owner only or for everybody; false when it cannot.
		/// </summary>
		public bool SetReadable(bool aReadable, bool aOwnerOnly)
		{
			if (!Exists() || System.OperatingSystem.IsWindows())
			{
				return false;
			}
			UnixFileMode lBits = aOwnerOnly ? UnixFileMode.UserRead : UnixFileMode.UserRead | UnixFileMode.GroupRead | UnixFileMode.OtherRead;
			try
			{
				UnixFileMode lMode = System.IO.File.GetUnixFileMode(mPath);
				System.IO.File.SetUnixFileMode(mPath, aReadable ? lMode | lBits : lMode & ~lBits);
				return true;
			}
			catch (System.Exception lException) when (lException is IOException || lException is System.UnauthorizedAccessException)
			{
				return false;
			}
		}

		public override string ToString()
		{
			return mPath;
		}
	}
}

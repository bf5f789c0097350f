// Stand-in for Android.Content.Res.AssetManager: reads the app's Assets folder next to the app.
using System.IO;

namespace Android.Content.Res
{
	public sealed class AssetManager : Java.Lang.Object
	{
		internal AssetManager()
		{
		}

		public Stream Open(string aFileName)
		{
			return File.OpenRead(Path.Combine(ResourceTable.BaseDir, "Assets", aFileName));
		}
	}
}

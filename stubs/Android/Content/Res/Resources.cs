// Stand-in for Android.Content.Res.Resources: the app's resources (ids, strings, drawables, layouts) read from
// the Resources folder next to the app, and the display metrics of the window the host opened.
using System;
using System.IO;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		public class NotFoundException : Exception
		{
			public NotFoundException(string aMessage) : base(aMessage) { }
		}

		public class Theme : Java.Lang.Object
		{
		}

		static readonly Resources sSystem = new Resources();
		readonly DisplayMetrics mDisplayMetrics = new DisplayMetrics();
		readonly Configuration mConfiguration;

		Resources()
		{
			mConfiguration = new Configuration(mDisplayMetrics);
		}

		// The one Resources of the app; the host sets its DisplayMetrics to the window size.
		public static Resources System { get { return sSystem; } }

		public Configuration Configuration { get { return mConfiguration; } }
		public DisplayMetrics DisplayMetrics { get { return mDisplayMetrics; } }

		public int GetIdentifier(string aName, string aDefType, string aDefPackage)
		{
			return ResourceTable.GetId(aDefType, aName);
		}

		public string GetResourceEntryName(int aResId)
		{
			return ResourceTable.GetName(aResId) ?? throw new NotFoundException("Unable to find resource ID #0x" + aResId.ToString("x"));
		}

		public string GetText(int aId)
		{
			return ResourceTable.GetString(aId) ?? throw new NotFoundException("String resource ID #0x" + aId.ToString("x"));
		}

		public Stream OpenRawResource(int aId)
		{
			return File.OpenRead(ResourceTable.GetFile(aId));
		}

		// The app's drawables are all images: a plain Drawable.
		public Drawable GetDrawable(int aId, Theme aTheme)
		{
			ResourceTable.GetFile(aId);
			return new Drawable();
		}
	}
}

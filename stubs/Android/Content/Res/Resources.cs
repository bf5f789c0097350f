// Stand-in for Android.Content.Res.Resources: the app's resources (ids, strings, drawables, layouts) read from
// the Resources folder next to the app, and the display metrics of the window the host opened.
using System;
using System.IO;
using System.Xml.Linq;
using Android.Graphics;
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
			string lFile = ResourceTable.FindFile(aId) ?? throw new NotFoundException("Resource ID #0x" + aId.ToString("x"));
			return File.OpenRead(lFile);
		}

		// A <shape> drawable gives a GradientDrawable with its solid colour and corner radius; other
		// drawables (images) a plain Drawable.
		public Drawable GetDrawable(int aId, Theme aTheme)
		{
			string lFile = ResourceTable.FindFile(aId) ?? throw new NotFoundException("Resource ID #0x" + aId.ToString("x"));
			if (!lFile.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
				return new Drawable();
			GradientDrawable lShape = new GradientDrawable();
			XElement lRoot = XDocument.Load(lFile).Root;
			string lColor = (string)lRoot.Element("solid")?.Attribute(ResourceTable.Android + "color");
			if (lColor != null && lColor.StartsWith("#"))
				lShape.SetColor(Android.Views.View.ParseColor(lColor));
			string lRadius = (string)lRoot.Element("corners")?.Attribute(ResourceTable.Android + "radius");
			if (lRadius != null)
				lShape.SetCornerRadius(mDisplayMetrics.ToPixels(lRadius));
			return lShape;
		}
	}
}

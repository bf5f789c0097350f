using System;

namespace WelvaZo.Core
{
	/// <summary>
	/// The file formats the app opens and saves, recognised by file extension.
	/// </summary>
	public static class FormatUtils
	{
		public enum Format
		{
			Unknown = 0,
			GMMP,   // WelvaZo package
			GPKG,   // OGC GeoPackage
			PDF,    // GeoPDF
			JPG,
			PNG
		}

		public class FormatList : ListEx<Format>
		{
		}

		private struct FormatInfo
		{
			public Format mFormat;
			public string mExtensions;  // first one is used when saving
			public string mDescription;
			public bool mImport;
			public bool mExport;

			public FormatInfo(Format aFormat, string aExtensions, string aDescription, bool aImport, bool aExport)
			{
				mFormat = aFormat;
				mExtensions = aExtensions;
				mDescription = aDescription;
				mImport = aImport;
				mExport = aExport;
			}
		}

		private static readonly FormatInfo[] mFormats = new FormatInfo[]
		{
			new FormatInfo(Format.GMMP, ".gmmp", "WelvaZo Package (GMMP)", true, true),
			new FormatInfo(Format.GPKG, ".gpkg", "GeoPackage (GPKG)", true, true),
			new FormatInfo(Format.PDF, ".pdf", "GeoPDF (PDF)", true, false),
			new FormatInfo(Format.JPG, ".jpg .jpeg", "JPEG Image (JPG)", false, false),
			new FormatInfo(Format.PNG, ".png", "PNG Image (PNG)", false, false)
		};

		/// <summary>
		/// The format of aFilename by its extension, ignoring case; Unknown when none matches.
		/// For example "Map.GPKG" gives GPKG and "Map.gmmp.bak" gives Unknown.
		/// </summary>
		public static Format GetFormat(string aFilename)
		{
			string lExt = string.IsNullOrEmpty(aFilename) ? "" : FileSysUtils.GetFileExtension(aFilename).ToLowerInvariant();
			if (lExt.Length < 2)
				return Format.Unknown;
			foreach (FormatInfo lInfo in mFormats)
			{
				if (Array.IndexOf(lInfo.mExtensions.Split(' '), lExt) >= 0)
					return lInfo.mFormat;
			}
			return Format.Unknown;
		}

		public static string GetDescription(Format aFormat)
		{
			int lIdx = Find(aFormat);
			return lIdx < 0 ? "Unknown" : mFormats[lIdx].mDescription;
		}

		/// <summary>
		/// The extension used when saving, with its dot (".gmmp"); empty for Unknown.
		/// </summary>
		public static string GetExtension(Format aFormat)
		{
			int lIdx = Find(aFormat);
			return lIdx < 0 ? "" : mFormats[lIdx].mExtensions.Split(' ')[0];
		}

		public static bool SupportsImport(Format aFormat)
		{
			int lIdx = Find(aFormat);
			return lIdx >= 0 && mFormats[lIdx].mImport;
		}

		public static bool SupportsExport(Format aFormat)
		{
			int lIdx = Find(aFormat);
			return lIdx >= 0 && mFormats[lIdx].mExport;
		}

		/// <summary>
		/// The formats a map can be saved as, in menu order.
		/// </summary>
		public static FormatList GetExportFormats()
		{
			FormatList lList = new FormatList();
			foreach (FormatInfo lInfo in mFormats)
			{
				if (lInfo.mExport)
					lList.Add(lInfo.mFormat);
			}
			return lList;
		}

		/// <summary>
		/// Removes the extension when it is one of the known formats' extensions, so
		/// "Trail.gpkg" gives "Trail" but "Trail.v2" is returned unchanged.
		/// </summary>
		public static string StripKnownExtension(string aFilename)
		{
			if (GetFormat(aFilename) == Format.Unknown)
				return aFilename;
			return aFilename.Substring(0, aFilename.Length - FileSysUtils.GetFileExtension(aFilename).Length);
		}

		private static int Find(Format aFormat)
		{
			return Array.FindIndex(mFormats, lInfo => lInfo.mFormat == aFormat);
		}
	}
}

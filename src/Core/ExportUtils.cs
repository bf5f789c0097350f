/*
 * Computes a default export resolution, renders raster overlays into a JPG or PNG image, looks up
 * colors and elevations at map coordinates, and escapes text for XML. ExportRasterLayers visits
 * every pixel of the export bounds, asks GetColor for the overlay color there and saves the
 * bitmap. Point lookups scan the overlay list from its end, so later entries cover earlier ones.
 * ExportInfo bundles the settings of one export job.
 */
using System;
namespace WelvaZo.Core
{
	using PINT = Int32;
	using LPINT = Int32;
	using UINT = UInt32;
	using LPUINT = UInt32;
	using PLONG = Int32;
	using LPLONG = Int32;
	using PULONG = UInt32;
	using PUINT = UInt32;
	using INT_PTR = System.Int64;
	using UINT_PTR = System.UInt64;
	using LONG_PTR = System.Int64;
	using ULONG_PTR = System.UInt64;

	public static class ExportUtils
	{
		/// <summary>
		/// Takes the first non-empty overlay's resolution whole. Later overlays lower ResX or ResY
		/// only where their value is positive, so a zero on one axis never drags that axis down.
		/// Example: (2, 2) then (0.5, 0) gives (0.5, 2).
		/// </summary>
		public static RasterOverlay.SpatialRes GetMinSpatialRes(RasterOverlayList aOverlays)
		{
			RasterOverlay.SpatialRes tEmptyRes = new RasterOverlay.SpatialRes(0, 0);
			RasterOverlay.SpatialRes tMinRes = tEmptyRes;
			foreach (RasterOverlay tRaster in aOverlays)
			{
				if (tRaster == null || tRaster.IsEmptyRaster())
					continue;

				RasterOverlay.SpatialRes tRes = tRaster.GetSpatialResolution(false);
				if (tMinRes.ResX == 0 && tMinRes.ResY == 0)
				{
					tMinRes = tRes;
				}
				else
				{
					if (tRes.ResX > 0.0) tMinRes.ResX = Math.Min(tMinRes.ResX, tRes.ResX);
					if (tRes.ResY > 0.0) tMinRes.ResY = Math.Min(tMinRes.ResY, tRes.ResY);
				}
			}

			// With no usable resolution, a default is chosen by the unit of the global projection;
			// with no global projection the values stay at zero.
			if (tMinRes.GetMinRes() <= 0.0)
			{
				Projection tProj = CoordinateTransforms.GlobalProjection;
				if (tProj != null)
				{
					if (tProj.GetUnit() == Unit.ARC_SECONDS) tMinRes.ResX = tMinRes.ResY = 1.0;
					else if (tProj.GetUnit() == Unit.METERS) tMinRes.ResX = tMinRes.ResY = 30.0;
					else if (tProj.GetUnit() == Unit.US_FEET) tMinRes.ResX = tMinRes.ResY = 100.0;
					else if (tProj.GetUnit() == Unit.ARC_DEGREES) tMinRes.ResX = tMinRes.ResY = 1.0 / 3600;
					else tMinRes.ResX = tMinRes.ResY = 1.0;
				}
			}

			// Snaps values within 0.0001 of a whole hundredth to that hundredth: 0.30000004
			// becomes 0.30, while 0.333333 (33.3333 hundredths, off by 0.33) is kept. Values that
			// round to zero hundredths are not snapped.
			Int64 tResX = MathUtils.Round64(tMinRes.ResX * 100.0);
			Int64 tResY = MathUtils.Round64(tMinRes.ResY * 100.0);

			double tTolerance = 0.0001;
			if (Math.Abs((tMinRes.ResX * 100.0) - tResX) < tTolerance && tResX != 0)
				tMinRes.ResX = ((double)tResX) / 100.0;
			if (Math.Abs((tMinRes.ResY * 100.0) - tResY) < tTolerance && tResY != 0)
				tMinRes.ResY = ((double)tResY) / 100.0;

			return tMinRes;
		}

		/// <summary>
		/// Any failure, including an unsupported format, is reported through exc.ReportException
		/// and returned as false, and the output file is then deleted.
		/// </summary>
		public static bool ExportRasterLayers(string aFilename, FormatUtils.Format aFormat, int aJpgQuality, RasterOverlayList aOverlays, Rectangle2Dd aExportBounds, int aExportPixWidth, int aExportPixHeight)
		{
			bool tExportOk = false;

			try
			{
				Bitmap tBitmap = new Bitmap();
				if (!tBitmap.Create(aExportPixWidth, aExportPixHeight, 32))
					throw new Exception("Failed to create bitmap.");

				// Map units per pixel: bounds 1000 wide over 500 pixels gives 2. Each pixel
				// samples its top-left corner, stepping right from Left and down from Top.
				double tResX = aExportBounds.Width() / aExportPixWidth;
				double tResY = aExportBounds.Height() / aExportPixHeight;

				// JPG has no alpha channel, so only PNG keeps a transparent background.
				Color tBgColor = (aFormat == FormatUtils.Format.PNG) ? Color.Transparent : Map.Configuration.BackgroundColor;
				Color tPixelColor = tBgColor;

				for (int y = 0; y < aExportPixHeight; ++y)
				{
					double tCoordY = aExportBounds.Top - (y * tResY);
					for (int x = 0; x < aExportPixWidth; ++x)
					{
						double tCoordX = aExportBounds.Left + (x * tResX);

						// Reset for each pixel because GetColor can leave the ref value untouched
						// when nothing covers the point; a transparent result also falls back to
						// the background.
						tPixelColor = tBgColor;
						GetColor(aOverlays, tCoordX, tCoordY, ref tPixelColor);
						if (tPixelColor.EqualsRGBA(Color.Transparent))
							tPixelColor = tBgColor;

						tBitmap.SetPixel(y, x, tPixelColor);
					}
				}

				if (!FileSysUtils.CreateDirectory(FileSysUtils.GetFilePath(aFilename)))
					throw new Exception("Failed to create directory.");

				switch (aFormat)
				{
					case FormatUtils.Format.JPG: tExportOk = tBitmap.SaveAsJPG(aFilename, aJpgQuality); break;
					case FormatUtils.Format.PNG: tExportOk = tBitmap.SaveAsPNG(aFilename); break;
					default: throw new Exception("Invalid format.");
				}
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}

			if (!tExportOk) FileSysUtils.DeleteFile(aFilename);

			return tExportOk;
		}

		/// <summary>
		/// Keeps the overlays whose global bounds meet a band of plus or minus |spacing| around row
		/// Y, spanning from start X to end X.
		/// </summary>
		public static RasterOverlayList PrepareOverlayListForRow(RasterOverlayList aOverlays, double aY, double aSpacingY,
		double aStartX, double aEndX, int aPixelWidth)
		{
			RasterOverlayList tRowOverlays = new RasterOverlayList();

			// tUpperY becomes the rectangle's top and tLowerY its bottom; with row Y 100 and
			// spacing -5 the band runs from 95 to 105.
			double tUpperY = aY - Math.Abs(aSpacingY);
			double tLowerY = aY + Math.Abs(aSpacingY);
			Rectangle2Dd tExportBounds = new Rectangle2Dd(/*left*/aStartX, /*top*/tUpperY, /*right*/aEndX, /*bottom*/tLowerY);

			foreach (RasterOverlay tOverlay in aOverlays)
			{
				Rectangle2Dd tGlobalBounds = tOverlay.GetGlobalBoundingRect();

				if (tExportBounds.Intersects(tGlobalBounds))
					tRowOverlays.Add(tOverlay);
			}

			return tRowOverlays;
		}

		public static bool PrepareOverlayListForExport(RasterOverlayList aOverlays, Rectangle2Dd aExportBounds, bool aShowExportWarnings)
		{
			return true;
		}

		public static bool GetColor(RasterOverlayList aOverlays, double aX, double aY, ref Color aColor)
		{
			if (GetSingleColor(aOverlays, aX, aY, ref aColor)) return true;
			return false;
		}

		public static bool GetSingleColor(RasterOverlayList aOverlays, double aX, double aY, ref Color aColor)
		{
			// The first overlay, scanning from the end, whose bounds contain the point decides the
			// result, even when it has no color there; overlays below it are not tried.
			for (int i = aOverlays.Count - 1; i >= 0; --i)
			{
				RasterOverlay tRaster = aOverlays[i];
				if (tRaster.GetGlobalBoundingRect().IsPointInRect(aX, aY))
				{
					return tRaster.GetColorAtCoord(aX, aY, ref aColor);
				}
			}

			return false;
		}

		public static bool GetElevation(RasterOverlayList aOverlays, double aX, double aY, ref float aElevation)
		{
			if (GetSingleElevation(aOverlays, aX, aY, ref aElevation)) return true;
			return false;
		}

		public static bool GetSingleElevation(RasterOverlayList aOverlays, double aX, double aY, ref float aElevation)
		{
			// Unlike GetSingleColor, an overlay that covers the point but yields no elevation is
			// skipped, and the scan moves on to the overlays below it.
			for (int i = aOverlays.Count - 1; i >= 0; --i)
			{
				RasterOverlay tRaster = aOverlays[i];
				if (tRaster.GetGlobalBoundingRect().IsPointInRect(aX, aY) && tRaster.GetElevationAtCoord(aX, aY, ref aElevation))
				{
					aElevation = tRaster.ConvertElevationToMeters(aElevation);
					return true;
				}
			}

			return false;
		}

		//
		// Converts the given string to standard UTF-8 format if indicated (e.g. windows1252
		// to UTF-8, not unicode like .NET strings)
		// Also examines the string for characters that aren't allowed or displayable within
		// an XML string.  If problem characters are found, the returned string is wrapped inside
		// a CData block as CData strings can contain any character.
		//
		public static string FixupXmlString(string aString, bool aConvertToUTF8 = false, bool aNoCData = false)
		{
			if (aConvertToUTF8)
				aString = StringUtils.ConvertToUTF8(aString);

			// Only allow words to pass through as normal strings to avoid whitespace/control character
			// character problems as well as the problem of what characters are and aren't allowed for XML attribute values
			bool tUseNormalString = true;
			// The scan stops at the first character outside letters, digits, whitespace and the
			// listed punctuation. An empty string passes through unchanged.
			char[] chars = aString.ToCharArray();
			for (int i = 0; i < aString.Length; i++)
			{
				char tChar = chars[i];
				if (!char.IsLetterOrDigit(tChar) &&
					!char.IsWhiteSpace(tChar) &&
					tChar != ',' &&
					tChar != '.' &&
					tChar != ';' &&
					tChar != ':' &&
					tChar != '?' &&
					tChar != '_' &&
					tChar != '/' &&
					tChar != '\\' &&
					tChar != '\r' &&
					tChar != '\n' &&
					tChar != '-' &&
					tChar != '(' &&
					tChar != ')')
				{
					tUseNormalString = false;
					break;
				}
			}

			// Text already starting with the CDATA marker is not wrapped again. Example: "A&B"
			// becomes "<![CDATA[A&B]]>", or "A&amp;B" with aNoCData.
			if (!tUseNormalString && (aString.IndexOf(@"<![CDATA[") != 0))
			{
				// Escapes in place instead of wrapping. Ampersands go first so the ones added by
				// &lt; and &gt; are not escaped twice, and double quotes become single quotes.
				if (aNoCData)
				{
					// Replacing these characters will change the string but it's about the best that can be done within the context of the XML
					aString = aString.Replace("&", @"&amp;");
					aString = aString.Replace("<", @"&lt;");
					aString = aString.Replace(">", @"&gt;");
					aString = aString.Replace("\"", @"'");
					return aString;
				}
				else
					return @"<![CDATA[" + aString + @"]]>";
			}

			return aString;
		}

		/// <summary>
		/// Settings of one export job; Initialize returns every field to its empty value and is
		/// what the constructor runs.
		/// </summary>
		public class ExportInfo
		{
			public enum ExportType
			{
				Undefined,
				Save,
				SaveAs,
				SaveOnlineImagery
			}

			public ExportUtils.ExportInfo.ExportType mExportType = ExportType.Undefined;
			public String mFilename;
			public FormatUtils.Format mFormat;
			public ExportOptions mOptions;
			public OverlayList mOverlays;
			public String mSavedSourceName;
			// Members for an online export job
			public OnlineRasterOverlay mOnlineLayer;
			public UInt32 mNumOnlineZoomLevels;

			public ExportInfo()
			{
				Initialize(ExportType.Undefined);
			}

			public void Initialize(ExportType aExportType)
			{
				mExportType = aExportType;
				mFilename = "";
				mFormat = FormatUtils.Format.Unknown;
				mOptions = null;
				mOverlays = null;
				mSavedSourceName = "";
				mOnlineLayer = null;
				mNumOnlineZoomLevels = 0;
			}
		}
	}
}

using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace WelvaZo.Core
{
	/// <summary>
	/// String parsing and formatting helpers. Numbers are read and written with the invariant
	/// culture (a dot as decimal point).
	/// </summary>
	public static class StringUtils
	{
		public const string DegreeSymbol = "\u00B0";

		private static readonly CultureInfo mInv = CultureInfo.InvariantCulture;
		private static readonly Regex mNumberPrefix = new Regex(@"^\s*[+-]?(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?");
		private static readonly Regex mNumberFull = new Regex(@"^\s*[+-]?(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?\s*$");
		private static readonly Regex mIntPrefix = new Regex(@"^\s*[+-]?\d+");

		#region Number parsing

		/// <summary>
		/// Reads the number at the start of aStr, like C's atof: "12.5m" gives 12.5, text that does
		/// not start with a number gives 0.
		/// </summary>
		public static double GetDouble(string aStr)
		{
			Match lMatch = mNumberPrefix.Match(aStr ?? "");
			double lVal = 0.0;
			if (lMatch.Success)
				double.TryParse(lMatch.Value.Trim(), NumberStyles.Float, mInv, out lVal);
			return lVal;
		}

		public static float GetFloat(string aStr)
		{
			return (float)GetDouble(aStr);
		}

		/// <summary>
		/// Reads the integer at the start of aStr, like C's atoi: "42abc" gives 42, "abc" gives 0.
		/// Values beyond the Int32 range are clamped to it.
		/// </summary>
		public static int GetInt32(string aStr)
		{
			return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, GetInt64(aStr)));
		}

		/// <summary>
		/// Like GetInt32, but a negative value wraps as a C cast does ("-1" gives 4294967295).
		/// </summary>
		public static uint GetUInt32(string aStr)
		{
			return unchecked((uint)GetInt64(aStr));
		}

		public static ushort GetUInt16(string aStr)
		{
			return unchecked((ushort)GetInt64(aStr));
		}

		private static long GetInt64(string aStr)
		{
			Match lMatch = mIntPrefix.Match(aStr ?? "");
			if (!lMatch.Success)
				return 0;
			decimal lVal;
			if (!decimal.TryParse(lMatch.Value.Trim(), NumberStyles.AllowLeadingSign, mInv, out lVal))
				return lMatch.Value.Contains("-") ? long.MinValue : long.MaxValue;
			return (long)Math.Max(long.MinValue, Math.Min(long.MaxValue, lVal));
		}

		/// <summary>
		/// True when the whole string (spaces around it allowed) is a decimal number, optionally
		/// with an exponent: "-1.5", ".5", "2e3". Empty text is not a number.
		/// </summary>
		public static bool IsValidNumber(string aStr)
		{
			return aStr != null && mNumberFull.IsMatch(aStr);
		}

		public static bool IsValidInt32(string aStr)
		{
			int lVal;
			return aStr != null && int.TryParse(aStr.Trim(), NumberStyles.AllowLeadingSign, mInv, out lVal);
		}

		public static bool IsValidUInt16(string aStr)
		{
			ushort lVal;
			return aStr != null && ushort.TryParse(aStr.Trim(), NumberStyles.None, mInv, out lVal);
		}

		public static bool IsDigits(string aStr)
		{
			return !string.IsNullOrEmpty(aStr) && Regex.IsMatch(aStr, "^[0-9]+$");
		}

		public static bool IsAlphaNumeric(string aStr)
		{
			return !string.IsNullOrEmpty(aStr) && Regex.IsMatch(aStr, "^[A-Za-z0-9]+$");
		}

		/// <summary>
		/// A dotted IPv4 address, four parts of 0 to 255: "192.168.0.1".
		/// </summary>
		public static bool IsValidIP(string aStr)
		{
			string[] lParts = (aStr ?? "").Split('.');
			if (lParts.Length != 4)
				return false;
			foreach (string lPart in lParts)
			{
				if (!IsDigits(lPart) || lPart.Length > 3 || int.Parse(lPart, mInv) > 255)
					return false;
			}
			return true;
		}

		/// <summary>
		/// A host name by RFC 1123: dot-separated labels of 1 to 63 letters, digits and hyphens,
		/// not starting or ending with a hyphen, 253 characters at most.
		/// </summary>
		public static bool IsValidHostname(string aStr)
		{
			return !string.IsNullOrEmpty(aStr) && aStr.Length <= 253 &&
				Regex.IsMatch(aStr, @"^[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?)*$");
		}

		/// <summary>
		/// "true", "yes", "on", "y", "t" and non-zero numbers are true; "false", "no", "off", "n",
		/// "f" and 0 are false (case ignored); anything else gives aDefault.
		/// </summary>
		public static bool EvaluateBooleanValue(string aStr, bool aDefault)
		{
			string lStr = (aStr ?? "").Trim().ToLowerInvariant();
			if (IsValidNumber(lStr))
				return GetDouble(lStr) != 0.0;
			if (Array.IndexOf(new string[] { "true", "yes", "on", "y", "t" }, lStr) >= 0)
				return true;
			if (Array.IndexOf(new string[] { "false", "no", "off", "n", "f" }, lStr) >= 0)
				return false;
			return aDefault;
		}

		/// <summary>
		/// Reads a colour written as "RGB(r,g,b)", "r,g,b", "#RRGGBB" or a Windows COLORREF
		/// number (0x00BBGGRR). Unreadable text gives black.
		/// </summary>
		public static Color ParseColorString(string aStr)
		{
			string lStr = (aStr ?? "").Trim();
			Match lMatch = Regex.Match(lStr, @"^(RGB\s*\()?\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*\)?$", RegexOptions.IgnoreCase);
			if (lMatch.Success)
				return new Color(Math.Min(255, GetInt32(lMatch.Groups[2].Value)), Math.Min(255, GetInt32(lMatch.Groups[3].Value)), Math.Min(255, GetInt32(lMatch.Groups[4].Value)));
			uint lRgb;
			if (lStr.StartsWith("#") && uint.TryParse(lStr.Substring(1), NumberStyles.HexNumber, mInv, out lRgb))
				return new Color((int)(lRgb >> 16) & 0xFF, (int)(lRgb >> 8) & 0xFF, (int)lRgb & 0xFF);
			lRgb = GetUInt32(lStr);
			return new Color((int)lRgb & 0xFF, (int)(lRgb >> 8) & 0xFF, (int)(lRgb >> 16) & 0xFF);
		}

		#endregion

		#region Splitting

		public static StringList ParseDelimitedString(string aStr, char aDelim, bool aKeepEmpty = false, bool aTrim = true, bool aIgnoreQuotes = false, bool aRemoveQuotes = true)
		{
			return ParseDelimitedString(aStr, new char[] { aDelim }, aKeepEmpty, aTrim, aIgnoreQuotes, aRemoveQuotes);
		}

		/// <summary>
		/// Splits aStr at any of aDelims. A delimiter inside double quotes does not split unless
		/// aIgnoreQuotes is set. aTrim trims spaces and tabs off each piece, aRemoveQuotes strips a
		/// pair of quotes that encloses a whole piece, and empty pieces are dropped unless
		/// aKeepEmpty is set. For example "a, ,\"b,c\"" split at ',' gives a and b,c.
		/// </summary>
		public static StringList ParseDelimitedString(string aStr, char[] aDelims, bool aKeepEmpty = false, bool aTrim = true, bool aIgnoreQuotes = false, bool aRemoveQuotes = true)
		{
			StringList lList = new StringList();
			if (string.IsNullOrEmpty(aStr))
				return lList;

			StringBuilder lCur = new StringBuilder();
			bool lInQuotes = false;
			for (int i = 0; i <= aStr.Length; i++)
			{
				if (i < aStr.Length && (lInQuotes || Array.IndexOf(aDelims, aStr[i]) < 0))
				{
					if (aStr[i] == '"' && !aIgnoreQuotes)
						lInQuotes = !lInQuotes;
					lCur.Append(aStr[i]);
					continue;
				}

				string lPiece = lCur.ToString();
				lCur.Clear();
				if (aTrim)
					lPiece = lPiece.Trim(' ', '\t', '\r', '\n');
				if (aRemoveQuotes && lPiece.Length >= 2 && lPiece[0] == '"' && lPiece[lPiece.Length - 1] == '"')
					lPiece = lPiece.Substring(1, lPiece.Length - 2);
				if (aKeepEmpty || lPiece.Length > 0)
					lList.Add(lPiece);
			}
			return lList;
		}

		/// <summary>
		/// Splits aStr at aDelim and reads each piece as a number. aValid is true only when there
		/// is at least one piece and every piece is a valid number.
		/// </summary>
		public static ValListDouble ParseDelimitedStringToDoubleValues(string aStr, char aDelim, ref bool aValid, bool aKeepEmpty)
		{
			ValListDouble lVals = new ValListDouble();
			StringList lParts = ParseDelimitedString(aStr, aDelim, aKeepEmpty);
			aValid = !lParts.IsEmpty();
			foreach (string lPart in lParts)
			{
				aValid = aValid && IsValidNumber(lPart);
				lVals.Add(GetDouble(lPart));
			}
			return lVals;
		}

		/// <summary>
		/// Like ParseDelimitedStringToDoubleValues for whole numbers; a value outside aMin to aMax
		/// (both included) also makes aValid false.
		/// </summary>
		public static ValListInt64 ParseDelimitedStringToInt64Values(string aStr, char aDelim, ref bool aValid, long aMin, long aMax, bool aKeepEmpty)
		{
			ValListInt64 lVals = new ValListInt64();
			StringList lParts = ParseDelimitedString(aStr, aDelim, aKeepEmpty);
			aValid = !lParts.IsEmpty();
			foreach (string lPart in lParts)
			{
				long lVal = GetInt64(lPart);
				aValid = aValid && Regex.IsMatch(lPart, @"^[+-]?\d+$") && lVal >= aMin && lVal <= aMax;
				lVals.Add(lVal);
			}
			return lVals;
		}

		#endregion

		#region Editing

		/// <summary>
		/// Trims white space off the end (aTrimTrailing) and/or the start (aTrimLeading) of aStr.
		/// </summary>
		public static void TrimAndCaseString(ref string aStr, bool aTrimTrailing, bool aTrimLeading)
		{
			if (aStr == null)
				return;
			if (aTrimTrailing)
				aStr = aStr.TrimEnd();
			if (aTrimLeading)
				aStr = aStr.TrimStart();
		}

		public static string TrimString(string aStr)
		{
			return aStr?.Trim();
		}

		public static string TrimLeft(string aStr)
		{
			return aStr?.TrimStart();
		}

		public static string TrimRight(string aStr)
		{
			return aStr?.TrimEnd();
		}

		/// <summary>
		/// Removes a double quote at the start and one at the end, where present.
		/// </summary>
		public static void RemoveQuotes(ref string aStr)
		{
			if (!string.IsNullOrEmpty(aStr) && aStr[0] == '"')
				aStr = aStr.Substring(1);
			if (!string.IsNullOrEmpty(aStr) && aStr[aStr.Length - 1] == '"')
				aStr = aStr.Substring(0, aStr.Length - 1);
		}

		/// <summary>
		/// Removes zeroes at the end of the decimal part, keeping at least aMinDecimals decimals,
		/// and the decimal point when no decimals remain: "1.2500" gives "1.25", "3.000" gives "3".
		/// Text without a decimal point is left alone.
		/// </summary>
		public static void RemoveTrailingZeroes(ref string aStr, int aMinDecimals)
		{
			if (string.IsNullOrEmpty(aStr))
				return;
			int lDot = aStr.IndexOf('.');
			if (lDot < 0 || aStr.IndexOfAny(new char[] { 'e', 'E' }) >= 0)
				return;
			int lEnd = aStr.Length;
			while (lEnd > lDot + 1 + aMinDecimals && aStr[lEnd - 1] == '0')
				lEnd--;
			if (lEnd == lDot + 1)
				lEnd = lDot;
			aStr = aStr.Substring(0, lEnd);
		}

		/// <summary>
		/// Replaces every occurrence of aFind in aStr with aReplace, ignoring case.
		/// </summary>
		public static void ReplaceNoCase(ref string aStr, string aFind, string aReplace)
		{
			if (string.IsNullOrEmpty(aStr) || string.IsNullOrEmpty(aFind))
				return;
			aStr = Regex.Replace(aStr, Regex.Escape(aFind), (aReplace ?? "").Replace("$", "$$"), RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Turns the typographic apostrophes that iOS keyboards type into plain ones.
		/// </summary>
		public static string ReplaceiOSApostrophe(string aStr)
		{
			return aStr?.Replace('\u2019', '\'').Replace('\u2018', '\'');
		}

		public static void AppendSlash(ref string aStr, char aSlash)
		{
			if (aStr == null || aStr.Length == 0 || aStr[aStr.Length - 1] != aSlash)
				aStr = (aStr ?? "") + aSlash;
		}

		/// <summary>
		/// Matches aStr against a pattern with '*' (any run of characters) and '?' (one character).
		/// </summary>
		public static bool IsWildcardMatch(string aPattern, string aStr, bool aCaseSensitive)
		{
			string lRegex = "^" + Regex.Escape(aPattern ?? "").Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
			return Regex.IsMatch(aStr ?? "", lRegex, (aCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase) | RegexOptions.Singleline);
		}

		/// <summary>
		/// Returns the UTF-8 bytes of aStr, one character per byte (the form the file formats and
		/// URL encoding work on).
		/// </summary>
		public static string ConvertToUTF8(string aStr)
		{
			return aStr == null ? null : Encoding.Latin1.GetString(Encoding.UTF8.GetBytes(aStr));
		}

		/// <summary>
		/// Reverses ConvertToUTF8. Text that is not such a byte string is returned unchanged.
		/// </summary>
		public static string ConvertFromUTF8(string aStr)
		{
			if (string.IsNullOrEmpty(aStr))
				return aStr;
			foreach (char lChar in aStr)
			{
				if (lChar > 0xFF)
					return aStr;
			}
			try
			{
				return new UTF8Encoding(false, true).GetString(Encoding.Latin1.GetBytes(aStr));
			}
			catch (ArgumentException)
			{
				return aStr;
			}
		}

		#endregion

		#region Coordinates

		/// <summary>
		/// Formats aVal as a plain number with at most aDecimals decimals and no trailing zeroes
		/// (1.5 gives "1.5"); aDecimals &lt; 0 uses -aDecimals but keeps the trailing zeroes.
		/// </summary>
		private static string FormatFixed(double aVal, int aDecimals)
		{
			int lDecimals = Math.Min(Math.Abs(aDecimals), 15);
			if (double.IsNaN(aVal) || double.IsInfinity(aVal) || Math.Abs(aVal) > 1e15)
				return aVal.ToString(mInv);
			// the shortest text that reads back as aVal, held exactly in a decimal (no exponent)
			decimal lVal = decimal.Parse(aVal.ToString("R", mInv), NumberStyles.Float, mInv);
			string lStr = Math.Round(lVal, lDecimals, MidpointRounding.AwayFromZero).ToString(aDecimals >= 0 ? "0." + new string('#', lDecimals) : "F" + lDecimals, mInv);
			return lStr == "-0" ? "0" : lStr;
		}

		/// <summary>
		/// Formats a coordinate value. With aDecimal (or for non-angular units) it is a plain
		/// number with at most aDigits decimals, by default 9 for angular units and 3 otherwise;
		/// else arc degrees are written as degrees, minutes and seconds. aAddUnits appends the unit
		/// abbreviation.
		/// </summary>
		public static string FormatCoordinate(double aVal, Unit aUnit, bool aDecimal, bool aAddUnits, int aDigits = -1)
		{
			bool lAngular = aUnit == Unit.ARC_DEGREES || aUnit == Unit.ARC_SECONDS || aUnit == Unit.RADIANS || aUnit == Unit.GRADES;
			if (aDigits < 0)
				aDigits = lAngular ? 9 : 3;
			string lStr = (!aDecimal && aUnit == Unit.ARC_DEGREES) ? FormatDMS(aVal, 2, "") : FormatFixed(aVal, aDigits);
			if (aAddUnits && !(!aDecimal && aUnit == Unit.ARC_DEGREES))
				lStr += " " + ProjectionUtils.UnitToString(aUnit, true);
			return lStr;
		}

		/// <summary>
		/// "left, bottom, right, top" with each value formatted by FormatCoordinate.
		/// </summary>
		public static string FormatBounds(Rectangle2Dd aBounds, Unit aUnit)
		{
			return string.Format("{0}, {1}, {2}, {3}", FormatCoordinate(aBounds.Left, aUnit, true, false),
				FormatCoordinate(aBounds.Bottom, aUnit, true, false), FormatCoordinate(aBounds.Right, aUnit, true, false),
				FormatCoordinate(aBounds.Top, aUnit, true, false));
		}

		/// <summary>
		/// A latitude or longitude value for editing: a plain number with up to 8 decimals.
		/// </summary>
		public static string FormatLatLon(double aVal)
		{
			return FormatFixed(aVal, 8);
		}

		/// <summary>
		/// An elevation value for editing: a plain number with up to 2 decimals.
		/// </summary>
		public static string FormatElevation(float aElev)
		{
			return FormatFixed(aElev, 2);
		}

		/// <summary>
		/// Formats a number with at most aMaxDecimals decimals (-1: as many as needed, up to 15
		/// significant digits) and at least aMinDecimals; aTrimZeroes drops other trailing zeroes
		/// and aThousands groups the integer digits with commas.
		/// </summary>
		public static string FormatNumber(double aVal, bool aTrimZeroes, bool aThousands, int aMaxDecimals, int aMinDecimals)
		{
			string lStr = aMaxDecimals < 0 ? aVal.ToString("0.###############", mInv) : FormatFixed(aVal, -aMaxDecimals);
			if (aTrimZeroes)
				RemoveTrailingZeroes(ref lStr, aMinDecimals);
			int lDot = lStr.IndexOf('.');
			if (aMinDecimals > 0 && (lDot < 0 ? 0 : lStr.Length - lDot - 1) < aMinDecimals)
				lStr = (lDot < 0 ? lStr + "." : lStr) + new string('0', aMinDecimals - (lDot < 0 ? 0 : lStr.Length - lDot - 1));
			if (aThousands)
			{
				int lIntEnd = lStr.IndexOf('.') < 0 ? lStr.Length : lStr.IndexOf('.');
				int lIntStart = lStr.StartsWith("-") ? 1 : 0;
				for (int i = lIntEnd - 3; i > lIntStart; i -= 3)
					lStr = lStr.Insert(i, ",");
			}
			return lStr;
		}

		/// <summary>
		/// Degrees, minutes and seconds of |aDeg| with aSecDecimals decimals on the seconds and the
		/// hemisphere letter after it: 45.5 gives 45° 30' 00.00" N when aHemi is "NS". Rounding
		/// carries, so 59.999" becomes the next minute. With no hemisphere a minus sign is used.
		/// </summary>
		private static string FormatDMS(double aDeg, int aSecDecimals, string aHemi)
		{
			double lScale = Math.Pow(10, aSecDecimals);
			double lTotal = Math.Round(Math.Abs(aDeg) * 3600.0 * lScale, MidpointRounding.AwayFromZero) / lScale;
			int lD = (int)(lTotal / 3600.0);
			int lM = (int)((lTotal - lD * 3600.0) / 60.0);
			double lS = lTotal - lD * 3600.0 - lM * 60.0;
			string lStr = string.Format(mInv, "{0}{1} {2:00}' {3}\"", lD, DegreeSymbol, lM,
				lS.ToString((aSecDecimals > 0 ? "00." + new string('0', aSecDecimals) : "00"), mInv));
			if (string.IsNullOrEmpty(aHemi))
				return (aDeg < 0 && lTotal > 0 ? "-" : "") + lStr;
			return lStr + " " + (aDeg < 0 ? aHemi[1] : aHemi[0]);
		}

		/// <summary>
		/// Formats an angle in the configured lat/lon format with the hemisphere from aHemi ("NS"
		/// or "EW"). aHighPrecision uses the high-precision variant of that format.
		/// </summary>
		private static string FormatDegrees(double aDeg, bool aHighPrecision, string aHemi)
		{
			Configuration.DegreeFormat lFormat = Map.Configuration.LatLonFormat;
			bool lDMS = lFormat == Configuration.DegreeFormat.DMSHemisphere || lFormat == Configuration.DegreeFormat.HighPrecisionDMSHemisphereHigh;
			bool lHigh = aHighPrecision || lFormat == Configuration.DegreeFormat.HighPrecisionDegreeHemishpere ||
				lFormat == Configuration.DegreeFormat.HighPrecisionDMSHemisphereHigh;
			if (lDMS)
				return FormatDMS(aDeg, lHigh ? 4 : 2, aHemi);
			return FormatFixed(Math.Abs(aDeg), lHigh ? -8 : -5) + " " + (aDeg < 0 ? aHemi[1] : aHemi[0]);
		}

		public static string FormatLatitude(double aLat, bool aHighPrecision)
		{
			return FormatDegrees(aLat, aHighPrecision, "NS");
		}

		public static string FormatLongitude(double aLon, bool aHighPrecision)
		{
			return FormatDegrees(aLon, aHighPrecision, "EW");
		}

		/// <summary>
		/// Degrees, minutes and seconds of a position: 40° 26' 46.00" N, 79° 58' 56.00" W.
		/// </summary>
		public static string LatLonToHMS(double aLat, double aLon)
		{
			return FormatDMS(aLat, 2, "NS") + ", " + FormatDMS(aLon, 2, "EW");
		}

		/// <summary>
		/// The location lines of the map's info display: aLabel, the latitude and longitude in the
		/// configured format and, with aShowAccuracy and a positive aAccuracyM, "(±accuracy)" in the
		/// display distance unit. A line longer than aMaxLineLen (when above 0) is broken before the
		/// longitude and before the accuracy, the continuation lines indented by the label width.
		/// </summary>
		public static AttributedStringList FormatLocForCoordInfoDisp(string aLabel, double aLat, double aLon, float aAccuracyM, bool aShowAccuracy, int aMaxLineLen)
		{
			string lIndent = new string(' ', (aLabel ?? "").Length);
			string[] lParts = new string[]
			{
				aLabel + FormatLatitude(aLat, false) + ",",
				FormatLongitude(aLon, false),
				(aShowAccuracy && aAccuracyM > 0) ? "(\u00B1" + MeasureUtils.GetCompactDistanceInDisplayUnit(aAccuracyM) + ")" : null
			};

			AttributedStringList lLines = new AttributedStringList();
			string lLine = lParts[0];
			for (int i = 1; i < lParts.Length; i++)
			{
				if (lParts[i] == null)
					continue;
				if (aMaxLineLen > 0 && lLine.Length + 1 + lParts[i].Length > aMaxLineLen)
				{
					lLines.Add(lLine);
					lLine = lIndent + lParts[i];
				}
				else
				{
					lLine += " " + lParts[i];
				}
			}
			lLines.Add(lLine);
			return lLines;
		}

		/// <summary>
		/// An elevation given in meters, in the display distance unit with one decimal ("123.4 m",
		/// "404.9 ft"), followed by "(±accuracy)" when aShowAccuracy and aAccuracyM is positive.
		/// </summary>
		public static string FormatElevForCoordInfoDisp(float aElevM, float aAccuracyM, bool aShowAccuracy)
		{
			string lUnit = MeasureUtils.GetDisplayUnitAbbr();
			string lStr = string.Format(mInv, "{0:0.0} {1}", MeasureUtils.GetDistanceInDisplayUnit(aElevM), lUnit);
			if (aShowAccuracy && aAccuracyM > 0)
				lStr += string.Format(mInv, " (\u00B1{0:0.0} {1})", MeasureUtils.GetDistanceInDisplayUnit(aAccuracyM), lUnit);
			return lStr;
		}

		/// <summary>
		/// Reads a latitude (aIsLatitude) or longitude in decimal degrees or as degrees, minutes and
		/// seconds, with a sign or a hemisphere letter before or after it: "45.5", "-45 30",
		/// "45°30'15.5\"N", "W 122 15". Minutes and seconds need aAllowDMS; aRequireHemisphere
		/// rejects text without a letter. Values beyond 90 (latitude) or 180 (longitude) fail, and
		/// on failure aVal is unchanged.
		/// </summary>
		public static bool ParseCoordinateString(string aStr, ref double aVal, bool aAllowDMS, bool aIsLatitude, bool aRequireHemisphere)
		{
			string lStr = (aStr ?? "").Trim().ToUpperInvariant();
			string lHemis = aIsLatitude ? "NS" : "EW";
			double lSign = 1.0;
			bool lHasHemi = false;
			if (lStr.Length > 0 && lHemis.IndexOf(lStr[0]) >= 0)
			{
				lHasHemi = true;
				lSign = lStr[0] == lHemis[1] ? -1.0 : 1.0;
				lStr = lStr.Substring(1);
			}
			else if (lStr.Length > 0 && lHemis.IndexOf(lStr[lStr.Length - 1]) >= 0)
			{
				lHasHemi = true;
				lSign = lStr[lStr.Length - 1] == lHemis[1] ? -1.0 : 1.0;
				lStr = lStr.Substring(0, lStr.Length - 1);
			}
			if (aRequireHemisphere && !lHasHemi)
				return false;

			StringList lParts = ParseDelimitedString(lStr, new char[] { ' ', '\t', ':', '\u00B0', '\'', '"', '\u2032', '\u2033' }, false, true, true, false);
			if (lParts.IsEmpty() || lParts.Count > (aAllowDMS ? 3 : 1))
				return false;
			if (lParts[0].StartsWith("-"))
			{
				if (lHasHemi)
					return false;
				lSign = -1.0;
				lParts[0] = lParts[0].Substring(1);
			}

			double lVal = 0.0;
			for (int i = 0; i < lParts.Count; i++)
			{
				double lPart = GetDouble(lParts[i]);
				if (!mNumberFull.IsMatch(lParts[i]) || lParts[i].StartsWith("-") || lParts[i].StartsWith("+") && i > 0 ||
					(i > 0 && lPart >= 60.0) || (i < lParts.Count - 1 && lParts[i].Contains(".")))
					return false;
				lVal += lPart / Math.Pow(60.0, i);
			}
			if (lVal > (aIsLatitude ? 90.0 : 180.0))
				return false;
			aVal = lSign * lVal;
			return true;
		}

		#endregion
	}
}

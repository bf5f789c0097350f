using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace WelvaZo.Core
{
	/// <summary>
	/// Point symbols: their packed PointSymbolType values, names (as stored in packages), sizes
	/// and drawing. A packed value holds the symbol id in bits 0-15, the rotation in whole
	/// degrees in bits 17-25, the rotation sense in bits 26-27, a custom shape in bits 28-31, the
	/// custom shape's colour (0xRRGGBB) in bits 32-55 and the scale in tenths in bits 56-63
	/// (0 = not set, drawn at scale 1).
	/// </summary>
	public static class IconFactory
	{
		public class SymbolInfo
		{
			public enum ImageType
			{
				Drawn,  // a built-in symbol drawn as vector shapes
				Image   // a custom symbol drawn from the image file mFilename
			}

			public string mName;
			public string mFilename;
			public ImageType mImageType;

			public SymbolInfo(string aName, string aFilename, ImageType aImageType)
			{
				mName = aName;
				mFilename = aFilename;
				mImageType = aImageType;
			}
		}

		private const int kRotationShift = (int)PointSymbolType.RotationStartBit;
		private const int kSenseShift = (int)PointSymbolType.RotationSenseStartBit;
		private const int kColorShift = 32;
		private const int kScaleShift = 56;
		private const ulong kRotationMask = ((1UL << (int)PointSymbolType.RotationNumBits) - 1) << kRotationShift;
		private const ulong kSenseMask = ((1UL << (int)PointSymbolType.RotationSenseNumBits) - 1) << kSenseShift;
		private const ulong kScaleMask = 0xFFUL << kScaleShift;

		// built-in names by id, and ids by upper-cased name
		private static readonly Dictionary<ulong, string> mBuiltInNames = new Dictionary<ulong, string>();
		private static readonly Dictionary<string, ulong> mBuiltInIds = new Dictionary<string, ulong>();
		// custom image symbols; the one at index i has id FirstCustom + i
		private static readonly List<SymbolInfo> mCustomSymbols = new List<SymbolInfo>();
		private static readonly Dictionary<string, Size2Di> mImageSizes = new Dictionary<string, Size2Di>();

		static IconFactory()
		{
			foreach (string lName in Enum.GetNames(typeof(PointSymbolType)))
			{
				ulong lVal = (ulong)Enum.Parse(typeof(PointSymbolType), lName);
				// range markers and bit-field constants are not symbols of their own
				if (Regex.IsMatch(lName, "^((Min|Max)(Ext)?PointSymbol$|First[A-Z]|Last[A-Z]|IdMask|Rotation|CustomShape)") || lVal > (ulong)PointSymbolType.IdMask)
					continue;
				mBuiltInNames[lVal] = lName;
				mBuiltInIds[lName.ToUpperInvariant()] = lVal;
			}
		}

		#region Packed value

		/// <summary>
		/// A custom shape (one of the CustomShape* values) drawn in aColor.
		/// </summary>
		public static PointSymbolType BuildCustomShapeSymbol(PointSymbolType aShape, Color aColor)
		{
			ulong lRgb = ((ulong)aColor.R << 16) | ((ulong)aColor.G << 8) | aColor.B;
			return (PointSymbolType)(((ulong)aShape & (ulong)PointSymbolType.CustomShapeMaskEnum) | (lRgb << kColorShift));
		}

		/// <summary>
		/// aSymbol with its rotation (degrees clockwise, taken modulo 360), rotation sense and
		/// scale (0 = not set) replaced.
		/// </summary>
		public static PointSymbolType BuildRotatedAndScaledSymbol(PointSymbolType aSymbol, uint aAngleDeg, int aSense, float aScale)
		{
			ulong lVal = (ulong)GetBaseSymbol(aSymbol) | ((ulong)(aAngleDeg % 360) << kRotationShift) | ((ulong)(aSense & 3) << kSenseShift);
			PointSymbolType lSymbol = (PointSymbolType)lVal;
			SetSymbolScale(ref lSymbol, aScale);
			return lSymbol;
		}

		/// <summary>
		/// The symbol without rotation, rotation sense and scale.
		/// </summary>
		public static PointSymbolType GetBaseSymbol(PointSymbolType aSymbol)
		{
			return (PointSymbolType)((ulong)aSymbol & ~(kRotationMask | kSenseMask | kScaleMask));
		}

		public static uint GetSymbolRotationAngle(PointSymbolType aSymbol)
		{
			return (uint)(((ulong)aSymbol & kRotationMask) >> kRotationShift);
		}

		/// <summary>
		/// One of RotationSenseTopOfMap (0), TrueNorth (1), MagNorth (2) or GridNorth (3).
		/// </summary>
		public static int GetSymbolRotationSense(PointSymbolType aSymbol)
		{
			return (int)(((ulong)aSymbol & kSenseMask) >> kSenseShift);
		}

		/// <summary>
		/// The scale set on the symbol, in steps of 0.1; 0 when none is set.
		/// </summary>
		public static float GetSymbolScale(PointSymbolType aSymbol)
		{
			return (((ulong)aSymbol & kScaleMask) >> kScaleShift) / 10.0f;
		}

		/// <summary>
		/// Sets the scale, rounded to 0.1 and limited to 25.5; 0 clears it.
		/// </summary>
		public static void SetSymbolScale(ref PointSymbolType aSymbol, float aScale)
		{
			ulong lTenths = (ulong)MathUtils.ClampToRange(MathUtils.Round32(aScale * 10.0), 0, 255);
			aSymbol = (PointSymbolType)(((ulong)aSymbol & ~kScaleMask) | (lTenths << kScaleShift));
		}

		private static ulong GetId(PointSymbolType aSymbol)
		{
			return (ulong)aSymbol & (ulong)PointSymbolType.IdMask;
		}

		private static ulong GetShape(PointSymbolType aSymbol)
		{
			return (ulong)aSymbol & (ulong)PointSymbolType.CustomShapeMaskEnum;
		}

		private static Color GetShapeColor(PointSymbolType aSymbol)
		{
			ulong lRgb = (ulong)aSymbol >> kColorShift;
			return new Color((int)(lRgb >> 16) & 0xFF, (int)(lRgb >> 8) & 0xFF, (int)lRgb & 0xFF);
		}

		#endregion

		#region Names and custom symbols

		/// <summary>
		/// Registers the image file aFilename as a custom symbol called aName. An existing symbol of
		/// that name keeps its file unless aReplace is set. aTempSymbol marks an image extracted
		/// for one loaded package. Fails when the file does not exist.
		/// </summary>
		public static bool AddCustomSymbol(string aFilename, string aName, bool aReplace, bool aTempSymbol)
		{
			if (string.IsNullOrEmpty(aName) || !FileSysUtils.FileExists(aFilename))
				return false;
			lock (mCustomSymbols)
			{
				SymbolInfo lExisting = mCustomSymbols.Find(lInfo => string.Equals(lInfo.mName, aName, StringComparison.OrdinalIgnoreCase));
				if (lExisting == null)
				{
					if ((ulong)PointSymbolType.FirstCustom + (ulong)mCustomSymbols.Count >= (ulong)PointSymbolType.NotSpecified)
						return false;
					mCustomSymbols.Add(new SymbolInfo(aName, aFilename, SymbolInfo.ImageType.Image));
				}
				else if (aReplace || !FileSysUtils.FileExists(lExisting.mFilename))
				{
					lExisting.mFilename = aFilename;
					mImageSizes.Remove(aFilename);
				}
			}
			return true;
		}

		private static SymbolInfo GetCustomSymbol(PointSymbolType aSymbol)
		{
			ulong lId = GetId(aSymbol);
			if (GetShape(aSymbol) != 0 || lId < (ulong)PointSymbolType.FirstCustom || lId == (ulong)PointSymbolType.NotSpecified)
				return null;
			lock (mCustomSymbols)
			{
				int lIdx = (int)(lId - (ulong)PointSymbolType.FirstCustom);
				return lIdx < mCustomSymbols.Count ? mCustomSymbols[lIdx] : null;
			}
		}

		/// <summary>
		/// The name of the base symbol: the PointSymbolType name of a built-in symbol
		/// ("DotRed"), the shape name and colour of a custom shape ("CustomShapeStar#FF8000"), or
		/// the registered name of a custom image symbol. With aWithModifiers the rotation, rotation
		/// sense and scale follow as "@angle", "/sense" and "*scale", each only when set, so
		/// GetSymbolByName restores the whole value: "GeologySmallArrowRed@45/1*1.5".
		/// </summary>
		public static string GetSymbolName(PointSymbolType aSymbol, bool aWithModifiers)
		{
			string lName;
			SymbolInfo lCustom = GetCustomSymbol(aSymbol);
			if (GetShape(aSymbol) != 0)
			{
				Color lColor = GetShapeColor(aSymbol);
				lName = string.Format("{0}#{1:X2}{2:X2}{3:X2}", Enum.GetName(typeof(PointSymbolType), GetShape(aSymbol)), lColor.R, lColor.G, lColor.B);
			}
			else if (lCustom != null)
				lName = lCustom.mName;
			else if (!mBuiltInNames.TryGetValue(GetId(aSymbol), out lName))
				lName = GetId(aSymbol).ToString(CultureInfo.InvariantCulture);

			if (aWithModifiers)
			{
				if (GetSymbolRotationAngle(aSymbol) != 0)
					lName += "@" + GetSymbolRotationAngle(aSymbol);
				if (GetSymbolRotationSense(aSymbol) != 0)
					lName += "/" + GetSymbolRotationSense(aSymbol);
				if (GetSymbolScale(aSymbol) > 0)
					lName += "*" + GetSymbolScale(aSymbol).ToString("0.0", CultureInfo.InvariantCulture);
			}
			return lName;
		}

		/// <summary>
		/// Reverses GetSymbolName (names compared without case). On success aSymbol is set and
		/// aBaseName receives the name without modifiers; an unknown name returns false and leaves
		/// aSymbol unchanged.
		/// </summary>
		public static bool GetSymbolByName(string aName, ref PointSymbolType aSymbol, ref string aBaseName)
		{
			Match lMatch = Regex.Match(aName ?? "", @"^(.+?)(@(\d{1,3}))?(/([0-3]))?(\*(\d+(\.\d+)?))?$");
			if (!lMatch.Success)
				return false;
			string lBase = lMatch.Groups[1].Value.Trim();
			ulong lVal;

			Match lShape = Regex.Match(lBase, @"^(CustomShape\w+)#([0-9A-Fa-f]{6})$");
			PointSymbolType lShapeVal;
			if (lShape.Success && Enum.TryParse(lShape.Groups[1].Value, true, out lShapeVal) &&
				((ulong)lShapeVal & ~(ulong)PointSymbolType.CustomShapeMaskEnum) == 0 && lShapeVal != 0)
			{
				lVal = (ulong)lShapeVal | (ulong.Parse(lShape.Groups[2].Value, NumberStyles.HexNumber) << kColorShift);
			}
			else if (!mBuiltInIds.TryGetValue(lBase.ToUpperInvariant(), out lVal))
			{
				lock (mCustomSymbols)
				{
					int lIdx = mCustomSymbols.FindIndex(lInfo => string.Equals(lInfo.mName, lBase, StringComparison.OrdinalIgnoreCase));
					if (lIdx < 0)
						return false;
					lVal = (ulong)PointSymbolType.FirstCustom + (ulong)lIdx;
				}
			}

			PointSymbolType lSymbol = (PointSymbolType)lVal;
			uint lAngle = lMatch.Groups[3].Success ? uint.Parse(lMatch.Groups[3].Value) : 0;
			int lSense = lMatch.Groups[5].Success ? int.Parse(lMatch.Groups[5].Value) : 0;
			float lScale = lMatch.Groups[7].Success ? float.Parse(lMatch.Groups[7].Value, CultureInfo.InvariantCulture) : 0.0f;
			aSymbol = BuildRotatedAndScaledSymbol(lSymbol, lAngle, lSense, lScale);
			aBaseName = lBase;
			return true;
		}

		/// <summary>
		/// The name, image file and kind of the symbol. aBaseOnly ignores the modifiers in the name.
		/// </summary>
		public static SymbolInfo GetSymbolInfo(PointSymbolType aSymbol, bool aBaseOnly)
		{
			SymbolInfo lCustom = GetCustomSymbol(aSymbol);
			if (lCustom != null)
				return new SymbolInfo(GetSymbolName(aSymbol, !aBaseOnly), lCustom.mFilename, SymbolInfo.ImageType.Image);
			return new SymbolInfo(GetSymbolName(aSymbol, !aBaseOnly), "", SymbolInfo.ImageType.Drawn);
		}

		#endregion

		#region Size and drawing

		/// <summary>
		/// The size of the symbol in pixels. aApplyScale applies its scale, aApplyRotation gives the
		/// box around the rotated symbol.
		/// </summary>
		public static Size2Dd GetSymbolSizeFloat(PointSymbolType aSymbol, bool aApplyScale, bool aApplyRotation)
		{
			Size2Di lBase = GetBaseSize(aSymbol);
			double lW = lBase.Width, lH = lBase.Height;
			float lScale = GetSymbolScale(aSymbol);
			if (aApplyScale && lScale > 0)
			{
				lW *= lScale;
				lH *= lScale;
			}
			uint lAngle = GetSymbolRotationAngle(aSymbol);
			if (aApplyRotation && lAngle != 0)
			{
				double lSin = Math.Abs(Math.Sin(MathUtils.DegToRad(lAngle))), lCos = Math.Abs(Math.Cos(MathUtils.DegToRad(lAngle)));
				double lRotW = lW * lCos + lH * lSin;
				lH = lW * lSin + lH * lCos;
				lW = lRotW;
			}
			return new Size2Dd(lW, lH);
		}

		public static Size2Di GetSymbolSize(PointSymbolType aSymbol, bool aApplyScale, bool aApplyRotation)
		{
			Size2Dd lSize = GetSymbolSizeFloat(aSymbol, aApplyScale, aApplyRotation);
			return new Size2Di((int)Math.Ceiling(lSize.Width - 1e-9), (int)Math.Ceiling(lSize.Height - 1e-9));
		}

		private static Size2Di GetBaseSize(PointSymbolType aSymbol)
		{
			ulong lId = GetId(aSymbol);
			SymbolInfo lCustom = GetCustomSymbol(aSymbol);
			if (GetShape(aSymbol) != 0)
				return new Size2Di(10, 10);
			if (lCustom != null)
			{
				lock (mImageSizes)
				{
					Size2Di lSize;
					if (!mImageSizes.TryGetValue(lCustom.mFilename, out lSize))
					{
						Bitmap lBitmap = new Bitmap();
						lSize = lBitmap.Load(lCustom.mFilename) ? new Size2Di(lBitmap.Width(), lBitmap.Height()) : new Size2Di(0, 0);
						mImageSizes[lCustom.mFilename] = lSize;
					}
					return lSize;
				}
			}
			if (lId == (ulong)PointSymbolType.None || lId == (ulong)PointSymbolType.NotSpecified || lId >= (ulong)PointSymbolType.FirstCustom)
				return new Size2Di(0, 0);
			if (lId == (ulong)PointSymbolType.ElevShadedPoint)
				return new Size2Di(3, 3);
			if (lId == (ulong)PointSymbolType.Bullseye)
				return new Size2Di(20, 20);
			if (lId >= (ulong)PointSymbolType.FirstGeologySmall && lId < (ulong)PointSymbolType.LastGeologySmall)
				return new Size2Di(16, 16);
			if (lId >= (ulong)PointSymbolType.FirstGeologyMedium && lId < (ulong)PointSymbolType.LastGeologyMedium)
				return new Size2Di(24, 24);
			if (lId >= (ulong)PointSymbolType.FirstNorthArrow && lId < (ulong)PointSymbolType.LastNorthArrow)
				return new Size2Di(32, 32);
			return mBuiltInNames.ContainsKey(lId) && mBuiltInNames[lId].StartsWith("Dot") ? new Size2Di(10, 10) : new Size2Di(14, 14);
		}

		// outlines in a unit box (-1..1, Y down)
		private static readonly double[] kSquare = { -1, -1, 1, -1, 1, 1, -1, 1 };
		private static readonly double[] kTriangle = { 0, -1, 1, 0.8, -1, 0.8 };
		private static readonly double[] kDiamond = { 0, -1, 1, 0, 0, 1, -1, 0 };
		private static readonly double[] kVertBar = { -0.3, -1, 0.3, -1, 0.3, 1, -0.3, 1 };
		private static readonly double[] kArrow = { 0, -1, 0.6, 1, 0, 0.5, -0.6, 1 };
		private static readonly double[] kStar = MakeStar();
		private static readonly double[] kHalfPie = MakeHalfPie();

		private static double[] MakeStar()
		{
			double[] lPts = new double[20];
			for (int i = 0; i < 10; i++)
			{
				double lRadius = (i % 2 == 0) ? 1.0 : 0.4;
				lPts[2 * i] = lRadius * Math.Sin(i * Math.PI / 5);
				lPts[2 * i + 1] = -lRadius * Math.Cos(i * Math.PI / 5);
			}
			return lPts;
		}

		private static double[] MakeHalfPie()
		{
			double[] lPts = new double[26];
			for (int i = 0; i <= 12; i++)
			{
				lPts[2 * i] = Math.Cos(Math.PI * i / 12);
				lPts[2 * i + 1] = 0.5 - Math.Sin(Math.PI * i / 12);
			}
			return lPts;
		}

		/// <summary>
		/// Draws the symbol centred on aPt, scaled and rotated (clockwise) as packed in aSymbol.
		/// Built-in symbols are drawn as simple shapes: coloured dots, a bullseye, geology strike
		/// and dip marks, north arrows and a round marker for the other map symbols.
		/// </summary>
		public static void DrawSymbol(IGraphicsContext aGC, Point2Di aPt, PointSymbolType aSymbol)
		{
			Size2Dd lSize = GetSymbolSizeFloat(aSymbol, true, false);
			if (lSize.Width <= 0 || lSize.Height <= 0)
				return;
			double lHalf = Math.Max(lSize.Width, lSize.Height) / 2.0;
			double lAngle = MathUtils.DegToRad(GetSymbolRotationAngle(aSymbol));
			ulong lId = GetId(aSymbol);
			ulong lShape = GetShape(aSymbol);
			SymbolInfo lCustom = GetCustomSymbol(aSymbol);

			if (lCustom != null)
			{
				Bitmap lBitmap = new Bitmap();
				if (lBitmap.Load(lCustom.mFilename))
				{
					int lW = MathUtils.Round32(lSize.Width), lH = MathUtils.Round32(lSize.Height);
					if ((lW == lBitmap.Width() && lH == lBitmap.Height()) || lBitmap.Resize(lW, lH))
						aGC.BitBlt(aPt.X - lW / 2, aPt.Y - lH / 2, lW, lH, lBitmap, 0, 0);
				}
				return;
			}

			if (lShape != 0)
			{
				Color lColor = GetShapeColor(aSymbol);
				bool lEmpty = lShape == (ulong)PointSymbolType.CustomShapeDotEmpty || lShape == (ulong)PointSymbolType.CustomShapeStarEmpty ||
					lShape == (ulong)PointSymbolType.CustomShapeTriangleEmpty || lShape == (ulong)PointSymbolType.CustomShapeDiamondEmpty ||
					lShape == (ulong)PointSymbolType.CustomShapeSquareEmpty || lShape == (ulong)PointSymbolType.CustomShapeHalfPieEmpty;
				switch ((PointSymbolType)lShape)
				{
					case PointSymbolType.CustomShapeDot:
					case PointSymbolType.CustomShapeDotEmpty:
						DrawCircle(aGC, aPt, lHalf, lColor, lEmpty);
						break;
					case PointSymbolType.CustomShapeCross:
						DrawLines(aGC, aPt, lHalf, lAngle, lColor, new double[] { -1, 0, 1, 0, 0, -1, 0, 1 });
						break;
					case PointSymbolType.CustomShapeDiagCross:
						DrawLines(aGC, aPt, lHalf, lAngle, lColor, new double[] { -1, -1, 1, 1, -1, 1, 1, -1 });
						break;
					default:
						double[] lOutline = kSquare;
						if (lShape == (ulong)PointSymbolType.CustomShapeVertBar) lOutline = kVertBar;
						else if (lShape == (ulong)PointSymbolType.CustomShapeStar || lShape == (ulong)PointSymbolType.CustomShapeStarEmpty) lOutline = kStar;
						else if (lShape == (ulong)PointSymbolType.CustomShapeTriangle || lShape == (ulong)PointSymbolType.CustomShapeTriangleEmpty) lOutline = kTriangle;
						else if (lShape == (ulong)PointSymbolType.CustomShapeDiamond || lShape == (ulong)PointSymbolType.CustomShapeDiamondEmpty) lOutline = kDiamond;
						else if (lShape == (ulong)PointSymbolType.CustomShapeHalfPie || lShape == (ulong)PointSymbolType.CustomShapeHalfPieEmpty) lOutline = kHalfPie;
						DrawPolygon(aGC, aPt, lHalf, lAngle, lOutline, lEmpty ? (Color?)null : lColor, lColor);
						break;
				}
				return;
			}

			if (lId == (ulong)PointSymbolType.Bullseye)
			{
				DrawCircle(aGC, aPt, lHalf, Color.Red, true);
				DrawCircle(aGC, aPt, lHalf * 0.6, Color.Red, true);
				DrawCircle(aGC, aPt, lHalf * 0.2, Color.Red, false);
			}
			else if (lId == (ulong)PointSymbolType.ElevShadedPoint)
			{
				DrawPolygon(aGC, aPt, lHalf, 0, kSquare, Color.Black, Color.Black);
			}
			else if ((lId >= (ulong)PointSymbolType.FirstGeologySmall && lId < (ulong)PointSymbolType.LastGeologySmall) ||
				(lId >= (ulong)PointSymbolType.FirstGeologyMedium && lId < (ulong)PointSymbolType.LastGeologyMedium))
			{
				// strike line with a dip tick on the side the dip points to; 10 ids per colour
				Color[] lColors = { Color.Black, Color.Red, Color.DarkGreen, Color.Cyan };
				Color lColor = lColors[(lId % 100) / 10 % 4];
				DrawLines(aGC, aPt, lHalf, lAngle, lColor, new double[] { -1, 0, 1, 0, 0, 0, 0, -0.5 });
			}
			else if (lId >= (ulong)PointSymbolType.FirstNorthArrow && lId < (ulong)PointSymbolType.LastNorthArrow)
			{
				DrawPolygon(aGC, aPt, lHalf, lAngle, kArrow, Color.Black, Color.Black);
			}
			else
			{
				string lName;
				mBuiltInNames.TryGetValue(lId, out lName);
				Color lColor = Color.Black;
				if (lName != null && lName.StartsWith("Dot"))
				{
					Color[] lColors = { Color.Red, Color.Blue, Color.Green, Color.White, Color.Yellow, Color.Orange };
					int lIdx = Array.IndexOf(new string[] { "DotRed", "DotBlue", "DotGreen", "DotWhite", "DotYellow", "DotOrange" }, lName);
					DrawCircle(aGC, aPt, lHalf, lIdx < 0 ? Color.Black : lColors[lIdx], false);
					DrawCircle(aGC, aPt, lHalf, Color.Black, true);
				}
				else
				{
					// other map symbols: a white marker ringed in black around a blue centre
					DrawCircle(aGC, aPt, lHalf, Color.White, false);
					DrawCircle(aGC, aPt, lHalf, Color.Black, true);
					DrawCircle(aGC, aPt, lHalf * 0.4, Color.Blue, false);
				}
			}
		}

		private static PointList2Di MakePoints(Point2Di aPt, double aHalf, double aAngle, double[] aUnitPts)
		{
			double lSin = Math.Sin(aAngle), lCos = Math.Cos(aAngle);
			PointList2Di lPts = new PointList2Di(aUnitPts.Length / 2);
			for (int i = 0; i + 1 < aUnitPts.Length; i += 2)
			{
				double lX = aUnitPts[i] * aHalf, lY = aUnitPts[i + 1] * aHalf;
				// clockwise on screen (Y down)
				lPts.Add(new Point2Di(aPt.X + MathUtils.Round32(lX * lCos - lY * lSin), aPt.Y + MathUtils.Round32(lX * lSin + lY * lCos)));
			}
			return lPts;
		}

		private static void DrawPolygon(IGraphicsContext aGC, Point2Di aPt, double aHalf, double aAngle, double[] aUnitPts, Color? aFill, Color aOutline)
		{
			PointList2Di lPts = MakePoints(aPt, aHalf, aAngle, aUnitPts);
			if (aFill.HasValue)
			{
				aGC.SelectBrush(new IGraphicsContext.Brush(IGraphicsContext.Brush.BrushStyle.BS_SOLID, aFill.Value));
				aGC.Polygon(lPts);
			}
			aGC.SelectPen(new IGraphicsContext.Pen(IGraphicsContext.Pen.PenStyle.PS_SOLID, 1, aOutline));
			aGC.SelectBrush(new IGraphicsContext.Brush(IGraphicsContext.Brush.BrushStyle.BS_NULL, aOutline));
			aGC.PolyLine(lPts, true);
		}

		private static void DrawLines(IGraphicsContext aGC, Point2Di aPt, double aHalf, double aAngle, Color aColor, double[] aUnitSegments)
		{
			PointList2Di lPts = MakePoints(aPt, aHalf, aAngle, aUnitSegments);
			aGC.SelectPen(new IGraphicsContext.Pen(IGraphicsContext.Pen.PenStyle.PS_SOLID, 2, aColor));
			for (int i = 0; i + 1 < lPts.Count; i += 2)
			{
				aGC.MoveTo(lPts[i].X, lPts[i].Y);
				aGC.LineTo(lPts[i + 1].X, lPts[i + 1].Y);
			}
		}

		private static void DrawCircle(IGraphicsContext aGC, Point2Di aPt, double aRadius, Color aColor, bool aOutlineOnly)
		{
			aGC.SelectPen(new IGraphicsContext.Pen(IGraphicsContext.Pen.PenStyle.PS_SOLID, 1, aColor));
			aGC.SelectBrush(new IGraphicsContext.Brush(aOutlineOnly ? IGraphicsContext.Brush.BrushStyle.BS_NULL : IGraphicsContext.Brush.BrushStyle.BS_SOLID, aColor));
			aGC.Circle(aPt, Math.Max(1, MathUtils.Round32(aRadius)));
		}

		#endregion
	}
}

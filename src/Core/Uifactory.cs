/*
 * Defines three mutable drawing-style value types, Pen, Brush and Font, nested in UIFactory. Each
 * one keeps most of its attributes packed into uint bit fields and reads or writes them through
 * BitUtils.GetBits and PutBits, with a start bit and a bit count. Every constructor that builds
 * from parts first zeroes the words and then calls the setters, because each setter merges its
 * field into the bits already there. Pen and Brush turn themselves into IGraphicsContext pens and
 * brushes for drawing. Font saves and loads itself as a '~'-delimited string. All three compare by
 * field value through Equals.
 */
using System;
using static WelvaZo.Core.UIFactory;

namespace WelvaZo.Core
{
    public class UIFactory
    {
        public UIFactory()
        {

        }

        /// <summary>
        /// A line style made of a style number, a width, an RGB colour, label flags, a background
        /// colour and width, and a fixed width in meters. Most of it lives in bit fields split
        /// across mPackedPenInfo, mExtraFlags, mBgPenInfo and mExtraTieLength, so two pens can be
        /// compared or stored as a few plain integers.
        /// </summary>
        public class Pen
        {
            /// <summary>
            /// Style numbers come in groups bracketed by FIRST_ and LAST_ markers, and each marker
            /// shares its value with a real style. Style() and Style(PenStyle) carry 11 bits, so
            /// any value up to 2047 round-trips, NUM_STYLES included. Because several names share
            /// one value, Enum.ToString may return any of those names.
            /// </summary>
            public enum PenStyle : ushort
            {
                SOLID = 0,
                DASH = 1,
                DOT = 2,
                DASHDOT = 3,
                DASHDOTDOT = 4,
                NULL = 5,
                RAILROAD = 6,
                STRIPED = 7,
                FIRST_DIRECTED = 8,
                LEFT_FACING_LINE = 8,
                RIGHT_FACING_LINE = 9,
                COMB_LONG_TEETH_LEFT = 10,
                COMB_LONG_TEETH_RIGHT = 11,
                COMB_WIDE_SPACED_LEFT = 12,
                COMB_WIDE_SPACED_RIGHT = 13,
                COMB_ALTERNATING_LEFT = 14,
                COMB_ALTERNATING_RIGHT = 15,
                COMB_COUPLED_LEFT = 16,
                COMB_COUPLED_RIGHT = 17,
                COMB_TRIPLET_LEFT = 18,
                COMB_TRIPLET_RIGHT = 19,
                RAKE_NARROW_SPACED_LEFT = 20,
                RAKE_NARROW_SPACED_RIGHT = 21,
                RAKE_LARGE_SPACED_LEFT = 22,
                RAKE_LARGE_SPACED_RIGHT = 23,
                MINUS_SIGNS_LEFT = 24,
                MINUS_SIGNS_RIGHT = 25,
                PLUS_SIGNS_LEFT = 26,
                PLUS_SIGNS_RIGHT = 27,
                DOTS_LEFT = 28,
                DOTS_RIGHT = 29,
                T_SHAPED_LEFT = 30,
                T_SHAPED_RIGHT = 31,
                RECTS_LEFT = 32,
                RECTS_RIGHT = 33,
                SQUARES_LEFT = 34,
                SQUARES_RIGHT = 35,
                HALF_CIRCLE_NARROW_LEFT = 36,
                HALF_CIRCLE_NARROW_RIGHT = 37,
                HALF_CIRCLE_WIDE_LEFT = 38,
                HALF_CIRCLE_WIDE_RIGHT = 39,
                DIAMONDS_LEFT = 40,
                DIAMONDS_RIGHT = 41,
                T_SHAPED_LEFT_NO_LINE = 42,
                T_SHAPED_RIGHT_NO_LINE = 43,
                LAST_DIRECTED = 43,
                FIRST_DIRECTED_TRACK = 64,
                V_TRACK_FORWARD = 64,
                V_TRACK_REVERSE = 65,
                C_TRACK_FORWARD = 66,
                C_TRACK_REVERSE = 67,
                ARROW_TRACK_REVERSE = 68,
                ARROW_TRACK_FORWARD = 69,
                V_TRACK_SOLID_FORWARD = 70,
                V_TRACK_SOLID_REVERSE = 71,
                LAST_DIRECTED_TRACK = 71,
                FIRST_BOTH_SIDES_NO_LINE = 112,
                MINUS_SIGNS_BOTH_NO_LINE = 112,
                LAST_BOTH_SIDES_NO_LINE = 112,
                FIRST_SOLID_SYMBOL = 128,
                SOLID_WITH_X = 128,
                SOLID_DIAMONDS = 129,
                SOLID_EMPTY_DIAMONDS = 130,
                SOLID_CIRCLES = 131,
                SOLID_EMPTY_CIRCLES = 132,
                LAST_SOLID_SYMBOL = 132,
                FIRST_END_SYMBOL = 256,
                ARROW_TO_START = 256,
                ARROW_TO_END = 257,
                EMPTY_CIRCLE_AT_START = 258,
                EMPTY_CIRCLE_AT_END = 259,
                STRIPED_BLACK_EDGES = 260,
                ARROW_TO_BOTH_ENDS = 261,
                ARROW_TO_START_DASHED = 262,
                ARROW_TO_END_DASHED = 263,
                ARROW_TO_BOTH_ENDS_DASHED = 264,
                LAST_END_SYMBOL = 264,
                FIRST_CUSTOM_DASH_STYLE = 320,
                DASH_VERY_SHORT_WIDE_SPACED = 320,
                DASH_SHORT_WIDE_SPACED = 321,
                DASH_LONG_WIDE_SPACED = 322,
                DASH_ULTRA_SHORT_CLOSE_SPACED = 323,
                DASH_LONG_CLOSE_SPACED = 324,
                LAST_CUSTOM_DASH_STYLE = 324,
                FIRST_ELEVATION_STYLE = 384,
                ELEV_SHADED_SOLID = 384,
                ELEV_SHADED_DASH = 385,
                ELEV_SHADED_DOT = 386,
                ELEV_SHADED_DASHDOT = 387,
                ELEV_SHADED_DASHDOTDOT = 388,
                LAST_ELEVATION_STYLE = 388,
                FIRST_OFFSET_LINE_STYLE = 448,
                OFFSET_LINE_LEFT = 448,
                OFFSET_LINE_RIGHT = 449,
                OFFSET_LINE_LEFT_COMB = 450,
                OFFSET_LINE_RIGHT_COMB = 451,
                OFFSET_LINE_LEFT_COMB_LONG_TEETH = 452,
                OFFSET_LINE_RIGHT_COMB_LONG_TEETH = 453,
                OFFSET_LINE_LEFT_COMB_WIDE_SPACED = 454,
                OFFSET_LINE_RIGHT_COMB_WIDE_SPACED = 455,
                LAST_OFFSET_LINE_STYLE = 455,
                FIRST_ADDITIONAL_STYLE = 1024,
                RAILROAD_WIDE = 1024,
                RAILROAD_DOUBLE = 1025,
                /// <summary>
                /// One past RAILROAD_DOUBLE, the highest style listed above.
                /// </summary>
                NUM_STYLES = 1026,
                /// <summary>
                /// Equals RAILROAD (6). GetGCPen maps only the values below it (SOLID through NULL)
                /// to their own graphics-context styles; every value from here up becomes PS_SOLID
                /// there.
                /// </summary>
                FIRST_STYLIZED = 6,
                // other names used for the same styles
                PS_SOLID = SOLID, Solid = SOLID, SolidLine = SOLID, SolidPen = SOLID, eSolidLine = SOLID,
                PS_DOT = DOT, PS_ALTERNATE = DOT, eDotLine = DOT, eDashLine = DASH, eDashDotLine = DASHDOT,
                PS_INVISIBLE = SOLID, eRRHatchLine = RAILROAD, eSolidArrowLine = ARROW_TO_END, // the area types give it widths and colours: a drawn outline
                // GDI pen modifiers, no effect here
                PS_GEOMETRIC = 0, PS_ENDCAP_FLAT = 0, PS_ENDCAP_SQUARE = 0
            }

            /// <summary>
            /// Bits 0-3 hold the low part of the width (0-15), bits 4-6 the low three style bits,
            /// bit 7 the inverted RenderLabel flag, bits 8-15 blue, bits 16-23 green and bits 24-31
            /// red.
            /// </summary>
            uint mPackedPenInfo;
            /// <summary>
            /// Bits 0-15 hold the width above 15, bits 16-19 style bits 3-6, bit 20
            /// RenderLabelOnLine, bit 21 UseDefaultRenderLabel, bits 22-25 style bits 7-10 and bit
            /// 27 UseFlatEndCaps.
            /// </summary>
            uint mExtraFlags;
            /// <summary>
            /// Only bits 16-23 are read or written here, and they hold the high byte of BgWidth.
            /// </summary>
            uint mExtraTieLength;
            float mFixedWidthMeters;
            /// <summary>
            /// Holds the last nonzero value passed to FixedWidth, so it survives when the active
            /// fixed width is set back to 0.
            /// </summary>
            float mFixedWidthMetersBackup;
            /// <summary>
            /// Bits 0-7 hold the background blue, 8-15 green, 16-23 red, and 24-31 the low byte of
            /// BgWidth.
            /// </summary>
            uint mBgPenInfo;

            /// <summary>
            /// Builds a solid black pen of width 1 that renders labels and uses the default label
            /// setting, with no fixed width. The fields are zeroed first because every setter below
            /// merges its bits into the current word value.
            /// </summary>
            public Pen()
            {
                mPackedPenInfo = 0;
                mExtraFlags = 0;
                mExtraTieLength = 0;
                mFixedWidthMeters = 0;
                mFixedWidthMetersBackup = 0;
                mBgPenInfo = 0;

                Style(UIFactory.Pen.PenStyle.SOLID);
                Width(1);
                Color(Core.Color.Black);
                RenderLabel(true);
                RenderLabelOnLine(false);
                FixedWidth(0);
                UseDefaultRenderLabel(true);
                UseFlatEndCaps(false);
            }

            /// <summary>
            /// Copies all six raw fields, so the copy passes Equals against the source and later
            /// changes to either pen do not affect the other.
            /// </summary>
            public Pen(Pen aOther)
            {
                mPackedPenInfo = aOther.mPackedPenInfo;
                mExtraFlags = aOther.mExtraFlags;
                mExtraTieLength = aOther.mExtraTieLength;
                mFixedWidthMeters = aOther.mFixedWidthMeters;
                mFixedWidthMetersBackup = aOther.mFixedWidthMetersBackup;
                mBgPenInfo = aOther.mBgPenInfo;
            }

            /// <summary>
            /// Applies the same defaults as the parameterless constructor, but with the given
            /// style, width and colour. A width above 15 is split into the overflow field, as
            /// Width(int) describes.
            /// </summary>
            public Pen(UIFactory.Pen.PenStyle aStyle, int aWidth, Color aColor)
            {
                mPackedPenInfo = 0;
                mExtraFlags = 0;
                mExtraTieLength = 0;
                mFixedWidthMeters = 0;
                mFixedWidthMetersBackup = 0;
                mBgPenInfo = 0;

                Style(aStyle);
                Width(aWidth);
                Color(aColor);
                RenderLabel(true);
                RenderLabelOnLine(false);
                FixedWidth(0);
                UseDefaultRenderLabel(true);
                UseFlatEndCaps(false);
            }

            /// <summary>
            /// Takes only width and colour from the graphics-context pen; the style is always set
            /// to SOLID, whatever style aPen has.
            /// </summary>
            public Pen(IGraphicsContext.Pen aPen)
            {
                mPackedPenInfo = 0;
                mExtraFlags = 0;
                mExtraTieLength = 0;
                mFixedWidthMeters = 0;
                mFixedWidthMetersBackup = 0;
                mBgPenInfo = 0;

                Style(UIFactory.Pen.PenStyle.SOLID);
                Width(aPen.Width);
                Color(aPen.Color); 
                RenderLabel(true);
                RenderLabelOnLine(false);
                FixedWidth(0);
                UseDefaultRenderLabel(true);
                UseFlatEndCaps(false);
            }

            /// <summary>
            /// Restores a pen from words that PackedValue() and ExtraFlags() returned. No setter
            /// runs, so the label flags, style and width come exactly from those bits. Background
            /// colour, background width and fixed widths start at zero.
            /// </summary>
            public Pen(uint aPackedInfo, uint aExtraFlags)
            {
                mPackedPenInfo = aPackedInfo;
                mExtraFlags = aExtraFlags;
                mExtraTieLength = 0;
                mFixedWidthMeters = 0.0f;
                mFixedWidthMetersBackup = 0.0f;
                mBgPenInfo = 0;
            }

            /// <summary>
            /// Rebuilds the 11-bit style from three fields. For example, with 1 in the packed bits
            /// 4-6, 0 in extra bits 16-19 and 8 in extra bits 22-25, the result is 1 | (0 &lt;&lt;
            /// 3) | (8 &lt;&lt; 7) = 1025, RAILROAD_DOUBLE.
            /// </summary>
            public UIFactory.Pen.PenStyle Style()
            {
                UInt32 lowBits = BitUtils.GetBits(mPackedPenInfo, 4, 3);
                UInt32 fourthBit = BitUtils.GetBits(mExtraFlags, 16, 4);
                UInt32 fifthBit = BitUtils.GetBits(mExtraFlags, 22, 4);

                return (UIFactory.Pen.PenStyle)(UInt16)(lowBits | (fourthBit << 3) | (fifthBit << 7));
            }
            /// <summary>
            /// Splits the style across the two words. For SOLID_DIAMONDS (129), the low three bits
            /// give 1 into packed bits 4-6, bits 3-6 give 0 into extra bits 16-19, and bits 7-10
            /// give 1 into extra bits 22-25; Style() then rebuilds 1 + (1 &lt;&lt; 7) = 129.
            /// </summary>
            public void Style(UIFactory.Pen.PenStyle aStyle)
            {
                // Both values are read before any write, so the order of the three PutBits calls
                // below does not matter.
                UInt32 fourthBit = BitUtils.GetBits((UInt16)aStyle, 3, 4);
                UInt32 fifthBit = BitUtils.GetBits((UInt16)aStyle, 7, 4);

                mPackedPenInfo = BitUtils.PutBits((UInt16)aStyle, mPackedPenInfo, 4, 3);
                mExtraFlags = BitUtils.PutBits(fourthBit, mExtraFlags, 16, 4);
                mExtraFlags = BitUtils.PutBits(fifthBit, mExtraFlags, 22, 4);
            }

            /// <summary>
            /// Adds the 4-bit packed width to the 16-bit overflow in mExtraFlags. With aAllowZero
            /// false, a stored width of 0 is reported as 1, for callers that need a drawable width.
            /// </summary>
            public int Width(bool aAllowZero = true)
            {
                UInt32 width = BitUtils.GetBits(mPackedPenInfo, 0, 4) + BitUtils.GetBits(mExtraFlags, 0, 16);
                if (width == 0 && !aAllowZero)
                    width = 1;
                return (int)width;
            }
            /// <summary>
            /// Widths up to 15 fit in the packed nibble. A larger width keeps 15 there and puts the
            /// rest in mExtraFlags bits 0-15. For example, 20 stores 15 plus an overflow of 5, and
            /// Width() returns 20. The overflow is capped at 65535, so the largest width that
            /// round-trips is 65550.
            /// </summary>
            public void Width(int aWidth)
            {
                if (aWidth > 15)
                {
                    int num = Math.Min(aWidth - 15, 65535);
                    mExtraFlags = BitUtils.PutBits((UInt32)num, mExtraFlags, 0, 16);
                    aWidth = 15;
                }
                else
                {
                    // Clears any overflow left by an earlier wide setting; without this a later
                    // small width would still read back with the old overflow added.
                    mExtraFlags = BitUtils.PutBits(0, mExtraFlags, 0, 16);
                }

                mPackedPenInfo = BitUtils.PutBits((UInt32)aWidth, mPackedPenInfo, 0, 4);
            }

            /// <summary>
            /// Reads red, green and blue from the top three bytes of mPackedPenInfo and builds the
            /// colour with the three-argument Color constructor.
            /// </summary>
            public Color Color()
            {
                byte red = (byte)BitUtils.GetBits(mPackedPenInfo, 24, 8);
                byte green = (byte)BitUtils.GetBits(mPackedPenInfo, 16, 8);
                byte blue = (byte)BitUtils.GetBits(mPackedPenInfo, 8, 8);
                return new Color(red, green, blue);
            }
            /// <summary>
            /// Stores only R, G and B; the alpha of aColor is not kept.
            /// </summary>
            public void Color(Color aColor)
            {
                mPackedPenInfo = BitUtils.PutBits(aColor.R, mPackedPenInfo, 24, 8);
                mPackedPenInfo = BitUtils.PutBits(aColor.G, mPackedPenInfo, 16, 8);
                mPackedPenInfo = BitUtils.PutBits(aColor.B, mPackedPenInfo, 8, 8);
            }

            /// <summary>
            /// The bit is stored inverted, so an all-zero packed word, such as a pen built from raw
            /// value 0, reports true.
            /// </summary>
            public bool RenderLabel()
            {
                return BitUtils.GetBits(mPackedPenInfo, 7, 1) == 0;
            }
            public void RenderLabel(bool aRenderLabel)
            {
                mPackedPenInfo = BitUtils.PutBits((UInt32)(aRenderLabel ? 0 : 1), mPackedPenInfo, 7, 1);
            }
            /// <summary>
            /// Kept in mExtraFlags bit 20, set means true; independent of RenderLabel in packed bit
            /// 7.
            /// </summary>
            public bool RenderLabelOnLine()
            {
                return BitUtils.GetBits(mExtraFlags, 20, 1) != 0;
            }
            public void RenderLabelOnLine(bool aRenderLabelOnLine)
            {
                mExtraFlags = BitUtils.PutBits((UInt32)(aRenderLabelOnLine ? 1 : 0), mExtraFlags, 20, 1);
            }

            /// <summary>
            /// By default returns the active fixed width. With aBackup true it returns the last
            /// nonzero value set, which may differ when the active one is 0.
            /// </summary>
            public float FixedWidth(bool aBackup = false)
            {
                if (!aBackup)
                    return mFixedWidthMeters;
                return mFixedWidthMetersBackup;
            }
            /// <summary>
            /// Setting 0 turns the active value off but keeps the backup. For example,
            /// FixedWidth(2.5f) then FixedWidth(0) leaves FixedWidth() at 0 and FixedWidth(true) at
            /// 2.5.
            /// </summary>
            public void FixedWidth(float aFixedWidthMeters)
            {
                mFixedWidthMeters = aFixedWidthMeters;
                if (0 != aFixedWidthMeters)
                    mFixedWidthMetersBackup = mFixedWidthMeters;
            }

            /// <summary>
            /// Kept in mExtraFlags bit 21; set means true.
            /// </summary>
            public bool UseDefaultRenderLabel()
            {
                return BitUtils.GetBits(mExtraFlags, 21, 1) != 0;
            }
            public void UseDefaultRenderLabel(bool aUseDefaultRenderLabel)
            {
                mExtraFlags = BitUtils.PutBits((UInt32)(aUseDefaultRenderLabel ? 1 : 0), mExtraFlags, 21, 1);
            }

            /// <summary>
            /// Kept in mExtraFlags bit 27. GetGCPen copies it to the graphics-context pen.
            /// </summary>
            public bool UseFlatEndCaps()
            {
                return BitUtils.GetBits(mExtraFlags, 27, 1) != 0;
            }
            public void UseFlatEndCaps(bool aUseFlatEndCaps)
            {
                mExtraFlags = BitUtils.PutBits((UInt32)(aUseFlatEndCaps ? 1 : 0), mExtraFlags, 27, 1);
            }

            /// <summary>
            /// Returns the background RGB with the fourth constructor argument set to 0. No
            /// constructor sets the background, so it reads as zeros until BgColor(Color) is called
            /// or a copy brings it along.
            /// </summary>
            public Color BgColor()
            {
                byte red = (byte)BitUtils.GetBits(mBgPenInfo, 16, 8);
                byte green = (byte)BitUtils.GetBits(mBgPenInfo, 8, 8);
                byte blue = (byte)BitUtils.GetBits(mBgPenInfo, 0, 8);
                return new Color(red, green, blue, 0);
            }
            /// <summary>
            /// Writes only bits 0-23 of mBgPenInfo, so the low byte of BgWidth in bits 24-31 is
            /// left alone.
            /// </summary>
            public void BgColor(Color aColor)
            {
                mBgPenInfo = BitUtils.PutBits(aColor.R, mBgPenInfo, 16, 8);
                mBgPenInfo = BitUtils.PutBits(aColor.G, mBgPenInfo, 8, 8);
                mBgPenInfo = BitUtils.PutBits(aColor.B, mBgPenInfo, 0, 8);
            }

            /// <summary>
            /// Joins the low byte from mBgPenInfo bits 24-31 with the high byte from
            /// mExtraTieLength bits 16-23. For example, 44 and 1 give 44 + (1 &lt;&lt; 8) = 300.
            /// </summary>
            public int BgWidth()
            {
                UInt32 hiWidth = BitUtils.GetBits(mExtraTieLength, 16, 8);
                return (int)(BitUtils.GetBits(mBgPenInfo, 24, 8) + (hiWidth << 8));
            }

            /// <summary>
            /// Caps the width at 65535 so it fits in the two bytes, then writes width &gt;&gt; 8
            /// and width &amp; 255. For example, 300 is stored as 1 and 44.
            /// </summary>
            public void BgWidth(int aWidth)
            {
                aWidth = Math.Min(aWidth, 65535);
                mExtraTieLength = BitUtils.PutBits((uint)(aWidth >> 8), mExtraTieLength, 16, 8);
                mBgPenInfo = BitUtils.PutBits((uint)(aWidth & 255), mBgPenInfo, 24, 8);
            }

            /// <summary>
            /// Converts to a graphics-context pen with the same width (0 allowed), colour and
            /// flat-end-cap flag. Only the six basic styles keep their own style; every other
            /// style, including the railroad, comb and symbol styles, is drawn as PS_SOLID. Label
            /// flags, fixed width and background are not carried over.
            /// </summary>
            public IGraphicsContext.Pen GetGCPen()
            {
                UIFactory.Pen.PenStyle ourStyle = Style();
                int ourWidth = Width();
                Color ourColor = Color();
                bool flatEndCaps = UseFlatEndCaps();

                IGraphicsContext.Pen.PenStyle gcPenStyle = IGraphicsContext.Pen.PenStyle.PS_SOLID;
                switch (ourStyle)
                {
                    case UIFactory.Pen.PenStyle.SOLID:
                        gcPenStyle = IGraphicsContext.Pen.PenStyle.PS_SOLID;
                        break;
                    case UIFactory.Pen.PenStyle.DASH:
                        gcPenStyle = IGraphicsContext.Pen.PenStyle.PS_DASH;
                        break;
                    case UIFactory.Pen.PenStyle.DOT:
                        gcPenStyle = IGraphicsContext.Pen.PenStyle.PS_DOT;
                        break;
                    case UIFactory.Pen.PenStyle.DASHDOT:
                        gcPenStyle = IGraphicsContext.Pen.PenStyle.PS_DASHDOT;
                        break;
                    case UIFactory.Pen.PenStyle.DASHDOTDOT:
                        gcPenStyle = IGraphicsContext.Pen.PenStyle.PS_DASHDOTDOT;
                        break;
                    case UIFactory.Pen.PenStyle.NULL:
                        gcPenStyle = IGraphicsContext.Pen.PenStyle.PS_NULL;
                        break;
                    default:
                        gcPenStyle = IGraphicsContext.Pen.PenStyle.PS_SOLID;
                        break;
                }

                return new IGraphicsContext.Pen(gcPenStyle, ourWidth, ourColor) { UseFlatEndCaps = flatEndCaps };
            }

            public UInt32 PackedValue()
            {
                return mPackedPenInfo;
            }
            public UInt32 ExtraFlags()
            {
                return mExtraFlags;
            }

            /// <summary>
            /// Compares mExtraFlags, the fixed width, the background word and the background width
            /// exactly. The backup fixed width is not compared.
            /// </summary>
            public bool Equals(Pen aPen)
            {
                if (aPen == null)
                    return false;

                if (mExtraFlags != aPen.mExtraFlags ||
                    mFixedWidthMeters != aPen.mFixedWidthMeters ||
                    mBgPenInfo != aPen.mBgPenInfo ||
                    BgWidth() != aPen.BgWidth())
                {
                    return false;
                }

                // When both widths are 0 or 1, bit 0 of the packed word is masked off. That is the
                // only bit that differs between widths 0 and 1, so the two count as the same pen.
                // For example, a black SOLID pen of width 0 equals one of width 1, while widths 1
                // and 2 never match.
                if (Width() <= 1 && aPen.Width() <= 1)
                    return (mPackedPenInfo & 0xFFFFFFFE) == (aPen.mPackedPenInfo & 0xFFFFFFFE);
                else
                    return mPackedPenInfo == aPen.mPackedPenInfo;
            }

            /// <summary>
            /// Matches the six basic style names without regard to case; the middle parts of the
            /// multi-part names must be " - " exactly. Any other name, null included, returns
            /// SOLID.
            /// </summary>
            public static UIFactory.Pen.PenStyle GetStyleByName(string aName)
            {
                if (String.Compare(aName, "Solid", true) == 0)
                    return UIFactory.Pen.PenStyle.SOLID;
                else if (String.Compare(aName, "Dash", true) == 0)
                    return UIFactory.Pen.PenStyle.DASH;
                else if (String.Compare(aName, "Dot", true) == 0)
                    return UIFactory.Pen.PenStyle.DOT;
                else if (String.Compare(aName, "Dash - Dot", true) == 0)
                    return UIFactory.Pen.PenStyle.DASHDOT;
                else if (String.Compare(aName, "Dash - Dot - Dot", true) == 0)
                    return UIFactory.Pen.PenStyle.DASHDOTDOT;
                else if (String.Compare(aName, "Null", true) == 0)
                    return UIFactory.Pen.PenStyle.NULL;

                return UIFactory.Pen.PenStyle.SOLID;
            }
        }

        /// <summary>
        /// A fill made of a style number, an RGB colour, an alpha and label flags, packed into
        /// mPackedBrushInfo and mExtraFlags, in the same style as Pen.
        /// </summary>
        public class Brush
        {
            /// <summary>
            /// HATCH and PATTERN ranges are bracketed by MIN_ and MAX_ markers that share values
            /// with real styles. Style() carries 16 bits, so FIRST_CUSTOM and higher custom numbers
            /// fit.
            /// </summary>
            public enum BrushStyle : ushort
            {
                NULL = 0,
                SOLID = 1,
                MIN_HATCH = 2,
                BACK_DIAG_CROSSHATCH = 2,
                CROSSHATCH = 3,
                DIAG_CROSSHATCH = 4,
                FWD_DIAG_CROSSHATCH = 5,
                HORZ_HATCH = 6,
                VERT_HATCH = 7,
                MAX_HATCH = 7,
                MIN_PATTERN = 8,
                SAND_PATTERN = 8,
                INT_WATER_PATTERN = 9,
                SALT_PATTERN = 10,
                CORAL_PATTERN = 11,
                BLACK_CROSS_PATTERN = 12,
                BLACK_DOT_PATTERN = 13,
                MAX_PATTERN = 13,
                NUM_STYLES = 14,
                FIRST_CUSTOM = 256,
                // other names used for the same styles
                BS_SOLID = SOLID, Solid = SOLID, BS_HOLLOW = NULL, BS_HATCHED = CROSSHATCH, Hatched = CROSSHATCH,
                BS_DIAGONAL = FWD_DIAG_CROSSHATCH, BS_FDIAGONAL_45DEG = FWD_DIAG_CROSSHATCH,
                BS_DIAGCROSS = DIAG_CROSSHATCH, BS_DIAGCROSS_45DEG = DIAG_CROSSHATCH, BS_VERTICAL = VERT_HATCH
           }

            public struct CustomStyleInfo
            {
                public string mName;
                public string mFilename;
            }

            /// <summary>
            /// Bits 0-3 hold the low style nibble, bit 6 UseDefaultRenderLabel, bit 7 the inverted
            /// RenderLabel flag, bits 8-15 blue, bits 16-23 green and bits 24-31 red.
            /// </summary>
            uint mPackedBrushInfo;
            /// <summary>
            /// Bits 0-7 hold 255 minus the alpha; bits 8-19 hold the style above its low nibble.
            /// </summary>
            uint mExtraFlags;

            /// <summary>
            /// Builds an opaque solid black brush that renders labels and uses the default label
            /// setting. The fields are zeroed first so the setters merge into known bits.
            /// </summary>
            public Brush()
            {
                mPackedBrushInfo = 0;
                mExtraFlags = 0;

                Style(UIFactory.Brush.BrushStyle.SOLID);
                Color(Core.Color.Black);
                Alpha(255);
                RenderLabel(true);
                UseDefaultRenderLabel(true);
            }

            /// <summary>
            /// Copies both raw words, so the copy passes Equals against the source.
            /// </summary>
            public Brush(Brush aOther)
            {
                mPackedBrushInfo = aOther.mPackedBrushInfo;
                mExtraFlags = aOther.mExtraFlags;
           }

            public Brush(UIFactory.Brush.BrushStyle aStyle, Color aColor)
            {
                mPackedBrushInfo = 0;
                mExtraFlags = 0;

                Style(aStyle);
                Color(aColor);
                Alpha(255);
                RenderLabel(true);
                UseDefaultRenderLabel(true);
            }

            /// <summary>
            /// Takes only the colour from the graphics-context brush. The style is always SOLID and
            /// the alpha is always 255; the stored colour drops the source alpha.
            /// </summary>
            public Brush(IGraphicsContext.Brush aBrush)
            {
                mPackedBrushInfo = 0;
                mExtraFlags = 0;

                Style(UIFactory.Brush.BrushStyle.SOLID);
                Color(aBrush.Color);
                Alpha(255);
                RenderLabel(true);
                UseDefaultRenderLabel(true);
            }

            /// <summary>
            /// Restores a brush from saved PackedValue() and ExtraFlags() words without running any
            /// setter. Because alpha is stored inverted, an extra-flags word of 0 reads as alpha
            /// 255.
            /// </summary>
            public Brush(uint aPackedInfo, uint aExtraFlags)
            {
                mPackedBrushInfo = aPackedInfo;
                mExtraFlags = aExtraFlags;
            }

            /// <summary>
            /// Joins the low nibble with the 12 higher bits. For example, FIRST_CUSTOM (256) is
            /// stored as 0 in the nibble and 16 in extra bits 8-19, and reads back as 0 + (16
            /// &lt;&lt; 4) = 256.
            /// </summary>
            public UIFactory.Brush.BrushStyle Style()
            {
                return (UIFactory.Brush.BrushStyle)(ushort)(BitUtils.GetBits(mPackedBrushInfo, 0, 4) + (BitUtils.GetBits(mExtraFlags, 8, 12) << 4));
            }
            public void Style(UIFactory.Brush.BrushStyle aStyle)
            {
                mPackedBrushInfo = BitUtils.PutBits((ushort)aStyle & 0xfu, mPackedBrushInfo, 0, 4);
                mExtraFlags = BitUtils.PutBits((uint)((ushort)aStyle >> 4), mExtraFlags, 8, 12);
            }

            /// <summary>
            /// The six pattern styles (8-13) return a fixed colour and ignore both the stored RGB
            /// and the alpha; MIN_PATTERN is the same value as SAND_PATTERN. Every other style
            /// returns the stored RGB with the alpha from Alpha().
            /// </summary>
            public Color Color()
            {
                switch (Style())
                {
                    case UIFactory.Brush.BrushStyle.MIN_PATTERN:
                        return Core.Color.Yellow;
                    case UIFactory.Brush.BrushStyle.INT_WATER_PATTERN:
                        return Core.Color.MediumBlue;
                    case UIFactory.Brush.BrushStyle.SALT_PATTERN:
                        return Core.Color.LightGray;
                    case UIFactory.Brush.BrushStyle.CORAL_PATTERN:
                        return Core.Color.Red;
                    case UIFactory.Brush.BrushStyle.BLACK_CROSS_PATTERN:
                    case UIFactory.Brush.BrushStyle.BLACK_DOT_PATTERN:
                        return Core.Color.White;
                    default:
                        byte red = (byte)BitUtils.GetBits(mPackedBrushInfo, 24, 8);
                        byte green = (byte)BitUtils.GetBits(mPackedBrushInfo, 16, 8);
                        byte blue = (byte)BitUtils.GetBits(mPackedBrushInfo, 8, 8);
                        byte alpha = Alpha(); 

                        return new Color(red, green, blue, alpha);
                }
            }
            /// <summary>
            /// Stores only R, G and B. Alpha is set apart through Alpha(byte), so a colour set here
            /// reads back with the brush's current alpha, not aColor.A.
            /// </summary>
            public void Color(Color aColor)
            {
                mPackedBrushInfo = BitUtils.PutBits(aColor.R, mPackedBrushInfo, 24, 8);
                mPackedBrushInfo = BitUtils.PutBits(aColor.G, mPackedBrushInfo, 16, 8);
                mPackedBrushInfo = BitUtils.PutBits(aColor.B, mPackedBrushInfo, 8, 8);
            }

            /// <summary>
            /// Stored as 255 minus alpha. For example, alpha 200 is kept as 55, so zeroed bits mean
            /// fully opaque.
            /// </summary>
            public byte Alpha()
            {
                return (byte)(255-BitUtils.GetBits(mExtraFlags, 0, 8));
            }
            public void Alpha(byte aAlpha)
            {
                mExtraFlags = BitUtils.PutBits((uint)(255 - aAlpha), mExtraFlags, 0, 8);
            }

            /// <summary>
            /// Packed bit 7, stored inverted as on Pen, so a zero bit means labels are rendered.
            /// </summary>
            public bool RenderLabel()
            {
                return BitUtils.GetBits(mPackedBrushInfo, 7, 1) == 0;
            }
            public void RenderLabel(bool aRenderLabel)
            {
                mPackedBrushInfo = BitUtils.PutBits((UInt32)(aRenderLabel ? 0 : 1), mPackedBrushInfo, 7, 1);
            }

            /// <summary>
            /// Packed bit 6; set means true.
            /// </summary>
            public bool UseDefaultRenderLabel()
            {
                return BitUtils.GetBits(mPackedBrushInfo, 6, 1) != 0;
            }
            public void UseDefaultRenderLabel(bool aUseDefaultRenderLabel)
            {
                mPackedBrushInfo = BitUtils.PutBits((UInt32)(aUseDefaultRenderLabel ? 1 : 0), mPackedBrushInfo, 6, 1);
            }

            /// <summary>
            /// Converts to a graphics-context brush. NULL, SOLID and the six hatch styles map to
            /// their matches, with MIN_HATCH (BACK_DIAG_CROSSHATCH) going to BS_BDIAGONAL. Pattern
            /// and custom styles become BS_SOLID filled with the colour Color() returns, so for
            /// example SALT_PATTERN draws as solid light grey.
            /// </summary>
            public IGraphicsContext.Brush GetGCBrush()
            {
                BrushStyle ourStyle = Style();
                Color ourColor = Color();

                IGraphicsContext.Brush.BrushStyle gcBrushStyle = IGraphicsContext.Brush.BrushStyle.BS_SOLID; 
                switch (ourStyle)
                {
                    case UIFactory.Brush.BrushStyle.NULL: 
                        gcBrushStyle = IGraphicsContext.Brush.BrushStyle.BS_NULL;
                        break;
                    case UIFactory.Brush.BrushStyle.SOLID:
                        gcBrushStyle = IGraphicsContext.Brush.BrushStyle.BS_SOLID;
                        break;
                    case UIFactory.Brush.BrushStyle.MIN_HATCH:
                        gcBrushStyle = IGraphicsContext.Brush.BrushStyle.BS_BDIAGONAL;
                        break;
                    case UIFactory.Brush.BrushStyle.CROSSHATCH:
                        gcBrushStyle = IGraphicsContext.Brush.BrushStyle.BS_CROSS;
                        break;
                    case UIFactory.Brush.BrushStyle.DIAG_CROSSHATCH:
                        gcBrushStyle = IGraphicsContext.Brush.BrushStyle.BS_DIAGCROSS;
                        break;
                    case UIFactory.Brush.BrushStyle.FWD_DIAG_CROSSHATCH:
                        gcBrushStyle = IGraphicsContext.Brush.BrushStyle.BS_FDIAGONAL;
                        break;
                    case UIFactory.Brush.BrushStyle.HORZ_HATCH:
                        gcBrushStyle = IGraphicsContext.Brush.BrushStyle.BS_HORIZONTAL;
                        break;
                    case UIFactory.Brush.BrushStyle.VERT_HATCH:
                        gcBrushStyle = IGraphicsContext.Brush.BrushStyle.BS_VERTICAL;
                        break;
                    default:
                        gcBrushStyle = IGraphicsContext.Brush.BrushStyle.BS_SOLID;
                        break;
                }

                return new IGraphicsContext.Brush(gcBrushStyle, ourColor);
            }

            public static UIFactory.Brush.CustomStyleInfo GetCustomStyleInfo(UIFactory.Brush.BrushStyle aStyle)
            {
                return new UIFactory.Brush.CustomStyleInfo();
            }

            public UInt32 PackedValue()
            {
                return mPackedBrushInfo;
            }
            public UInt32 ExtraFlags()
            {
                return mExtraFlags;
            }
            public int BgWidth()
            {
                return 1;
            }

            /// <summary>
            /// Equal only when both packed words match bit for bit, so style, colour, alpha and
            /// both label flags must all agree; there is no width tolerance as on Pen.
            /// </summary>
            public bool Equals(UIFactory.Brush aBrush)
            {
                if (aBrush == null)
                    return false;

                if ((mPackedBrushInfo == aBrush.mPackedBrushInfo) &&
                    mExtraFlags == aBrush.mExtraFlags)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Matches the display names without regard to case; "Backwards Diagonal Cross-Hatch"
            /// maps to MIN_HATCH, which has the same value as BACK_DIAG_CROSSHATCH. Patterns have
            /// no name here. Unknown names and null return SOLID.
            /// </summary>
            public static UIFactory.Brush.BrushStyle GetStyleByName(string aName)
            {
                if (String.Compare(aName, "No Fill", true) == 0)
                    return UIFactory.Brush.BrushStyle.NULL;
                else if (String.Compare(aName, "Solid Fill", true) == 0)
                    return UIFactory.Brush.BrushStyle.SOLID;
                else if (String.Compare(aName, "Backwards Diagonal Cross-Hatch", true) == 0)
                    return UIFactory.Brush.BrushStyle.MIN_HATCH;
                else if (String.Compare(aName, "Cross-Hatch", true) == 0)
                    return UIFactory.Brush.BrushStyle.CROSSHATCH;
                else if (String.Compare(aName, "Diagonal Cross-Hatch", true) == 0)
                    return UIFactory.Brush.BrushStyle.DIAG_CROSSHATCH;
                else if (String.Compare(aName, "Forward Diagonal Cross-Hatch", true) == 0)
                    return UIFactory.Brush.BrushStyle.FWD_DIAG_CROSSHATCH;
                else if (String.Compare(aName, "Horizontal Hatch", true) == 0)
                    return UIFactory.Brush.BrushStyle.HORZ_HATCH;
                else if (String.Compare(aName, "Vertical Hatch", true) == 0)
                    return UIFactory.Brush.BrushStyle.VERT_HATCH;

                return UIFactory.Brush.BrushStyle.SOLID;
            }
        }

        /// <summary>
        /// Text style for labels: face name, colours, angle, fixed height and label distance as
        /// plain fields, and all other options packed into mFlags and mFlags2. It round-trips
        /// through InitFromString and PackedValue.
        /// </summary>
        public class Font
        {
            public enum CharacterSetType : byte { ANSI = 0, Default = 1, OEM = 255 };

            /// <summary>
            /// Stored in 10 bits of mFlags. The later names repeat earlier values, so each value
            /// has two names.
            /// </summary>
            public enum FontWeightType : ushort
            {
                DontCare = 0,
                Thin = 100,
                ExtraLight = 200,
                Light = 300,
                Normal = 400,
                Medium = 500,
                SemiBold = 600,
                Bold = 700,
                ExtrBold = 800,
                Heavy = 900,
                UltraLight = 200,
                Regular = 400,
                DemiBold = 600,
                UltraBold = 800,
                Black = 900
            };

            public enum BackgroundMode : byte { Auto = 0, Opaque = 1, Transparent = 2, OpaqueCustom = 3 }
            /// <summary>
            /// Stored in 7 bits of mFlags2, so values up to 127 fit, Edge (100) included. Members
            /// after Auto count up from 1, so NumPlacements is 13.
            /// </summary>
            public enum LabelPlacementType : byte
            {
                Auto = 0, Center, TopRight, Right, BottomRight, Bottom, BottomLeft, Left, TopLeft, Top, RightBaseline,
                CenterBaseline, LeftBaseline, NumPlacements, Edge = 100
            }

            /// <summary>
            /// Marks LabelDistanceMM as unset; the default constructor and InitFromString both use
            /// it when no distance is given.
            /// </summary>
            public const int LabelDistNotSet = -1;

            private string mFaceName;
            private Color mColor;
            private Color mBackgroundColor;
            /// <summary>
            /// Kept in the range 0 to 3600 by SetAngle. 3600 is kept apart from 0 to mark a forced
            /// rotation, and AngleDisplay shows it as 0.
            /// </summary>
            private uint mAngle;
            private float mFixedHeightMeters;
            private int mLabelDistanceMM;
            /// <summary>
            /// Bits 0-7 PointSize, 8-17 Weight, 18 Italicize, 19 Strikeout, 20 Underline, 21-28
            /// Charset, 29 the low Background bit, 30 ShowLabelAlways and 31 TruncateOK.
            /// </summary>
            private uint mFlags;
            /// <summary>
            /// Bit 0 is the high Background bit, bits 1-7 LabelPlacement and bit 8 DrawBorder.
            /// </summary>
            private uint mFlags2;

            /// <summary>
            /// Builds a black 12-point Thin font with a white background and automatic placement,
            /// all flags off and the label distance unset. Charset is stored as OEM, but Charset
            /// reads as Default while the face name is empty.
            /// </summary>
            public Font()
            {
                mFaceName = "";
                mColor = Core.Color.Black;
                mBackgroundColor = Core.Color.White;
                mAngle = 0;
                mFixedHeightMeters = 0.0f;
                mLabelDistanceMM = LabelDistNotSet;
                mFlags = 0;
                mFlags2 = 0;

                Charset = CharacterSetType.OEM;
                Background = BackgroundMode.Auto;
                DrawBorder = false;
                Italicize = false;
                Underline = false;
                Strikeout = false;
                PointSize = 12;
                Weight = FontWeightType.Thin;
                ShowLabelAlways = false;
                TruncateOK = false;
                LabelPlacement = LabelPlacementType.Auto;
            }

            /// <summary>
            /// Copies all eight fields, so the copy passes Equals against the source.
            /// </summary>
            public Font(Font aFont)
            {
                mFaceName = aFont.mFaceName;
                mColor = aFont.mColor;
                mBackgroundColor = aFont.mBackgroundColor;
                mAngle = aFont.mAngle;
                mFixedHeightMeters = aFont.mFixedHeightMeters;
                mLabelDistanceMM = aFont.mLabelDistanceMM;
                mFlags = aFont.mFlags;
                mFlags2 = aFont.mFlags2;
            }

            /// <summary>
            /// Returns the stored angle as is, 3600 included.
            /// </summary>
            public int AngleRaw
            {
                get
                {
                    return (int)mAngle;
                }
            }

            /// <summary>
            /// Same as AngleRaw except that the 3600 marker reads as 0.
            /// </summary>
            public int AngleDisplay
            {
                get 
                {
                    if (mAngle != 3600)
                        return (int)mAngle;

                    return 0;
                }
            }

            /// <summary>
            /// Normalises the angle into 0 to 3600. Negative input has whole turns added until it
            /// is positive: -100 becomes 3500, -7300 becomes 3500, and -3600 or -7200 become 3600.
            /// Exactly 3600, or 0 with aForceRotated, stores 3600. Any other value is taken modulo
            /// 3600, so 3700 becomes 100 and 7200 becomes 0.
            /// </summary>
            public void SetAngle(int aAngle, bool aForceRotated = false)
            {
                if (aAngle < 0)
                {
                    int numRotationsToAdd = (int)(aAngle / -3600.0);
                    aAngle = aAngle + (numRotationsToAdd + 1) * 3600;
                    mAngle = (uint)aAngle;
                }
                else if (aAngle == 3600 || (0 == aAngle && aForceRotated))
                {
                    mAngle = 3600;
                }
                else
                {
                    mAngle = (uint)aAngle % 3600;
                }
            }

            /// <summary>
            /// The 2-bit mode is split across the two flag words: the low bit in mFlags bit 29 and
            /// the high bit in mFlags2 bit 0. For example, OpaqueCustom (3) sets both, and
            /// Transparent (2) sets only the mFlags2 bit.
            /// </summary>
            public UIFactory.Font.BackgroundMode Background
            { 
                get
                {
                    return (UIFactory.Font.BackgroundMode)((byte)(BitUtils.GetBits(mFlags, 29, 1) + (2 * BitUtils.GetBits(mFlags2, 0, 1))));
                }
                set
                {
                    uint bits = (uint)value;
                    mFlags = BitUtils.PutBits(bits & 1, mFlags, 29, 1); // low bit
                    mFlags2 = BitUtils.PutBits(bits / 2, mFlags2, 0, 1); // high bit
                }
            }
            public Color BackgroundColor
            {
                get 
                {
                    return mBackgroundColor;
                }
                set
                {
                    mBackgroundColor = value;
                }
            }
            /// <summary>
            /// Reads the 8-bit field from mFlags bits 21-28.
            /// </summary>
            public UIFactory.Font.CharacterSetType Charset
            {
                get 
                {
                    UIFactory.Font.CharacterSetType retVal = (UIFactory.Font.CharacterSetType)((byte)BitUtils.GetBits(mFlags, 21, 8));

                    // Make sure that FaceName match Char Set and override if it doesn't
                    if (string.IsNullOrEmpty(mFaceName))
                    {
                        // With no face name, ANSI, Default and OEM all read as Default; any other
                        // stored value is returned unchanged. The stored bits themselves are not
                        // changed.
                        if (((byte)retVal <= (byte)UIFactory.Font.CharacterSetType.Default) || (retVal == UIFactory.Font.CharacterSetType.OEM))
                        {
                            retVal = UIFactory.Font.CharacterSetType.Default;
                        }
                    }

                    return retVal;
                }
                set
                {
                    uint bits = (uint)value;
                    mFlags = BitUtils.PutBits(bits, mFlags, 21, 8); 
                }
            }
            /// <summary>
            /// The setter clears alpha to 0. Equals compares colours by RGB only, so alpha does not
            /// affect equality.
            /// </summary>
            public Color Color
            {
                get
                {
                    return mColor;
                }
                set
                {
                    mColor = value;
                    mColor.A = 0;
                }
            }
            public bool DrawBorder
            {
                get
                { 
                    return BitUtils.GetBits(mFlags2, 8, 1) != 0;
                }
                set
                {
                    mFlags2 = BitUtils.PutBits((UInt32)(value ? 1 : 0), mFlags2, 8, 1); 
                }
            }
            public string FaceName
            {
                get 
                {
                    return mFaceName;
                }
                set
                {
                    mFaceName = value;
                }
            }
            public float FixedHeightMeters
            { 
                get
                {
                    return mFixedHeightMeters;
                }
                set
                {
                    mFixedHeightMeters = value;
                }
            }
            public bool Italicize
            {
                get
                {
                    return BitUtils.GetBits(mFlags, 18, 1) != 0;
                }
                set
                {
                    mFlags = BitUtils.PutBits((UInt32)(value ? 1 : 0), mFlags, 18, 1);
                }
            }
            public int LabelDistanceMM
            { 
                get 
                {
                    return mLabelDistanceMM;
                }
                set
                {
                    mLabelDistanceMM = value;
                }
            }
            /// <summary>
            /// Reads mFlags2 bits 1-7; the setter writes the value's low 7 bits there.
            /// </summary>
            public UIFactory.Font.LabelPlacementType LabelPlacement
            {
                get 
                {
                    return (UIFactory.Font.LabelPlacementType)((byte)(BitUtils.GetBits(mFlags2, 1, 7)));
                }
                set
                {
                    uint bits = (uint)value;
                    mFlags2 = BitUtils.PutBits(bits, mFlags2, 1, 7);
                }
            }
            /// <summary>
            /// The whole low byte of mFlags, so sizes run from 0 to 255.
            /// </summary>
            public byte PointSize
            {
                get
                {
                    return (byte)BitUtils.GetBits(mFlags, 0, 8);
                }
                set
                {
                    mFlags = BitUtils.PutBits(value, mFlags, 0, 8);
                }
            }
            public bool ShowLabelAlways
            {
                get
                {
                    return BitUtils.GetBits(mFlags, 30, 1) != 0;
                }
                set
                {
                    mFlags = BitUtils.PutBits((UInt32)(value ? 1 : 0), mFlags, 30, 1);
                }
            }
            public bool Strikeout
            {
                get
                {
                    return BitUtils.GetBits(mFlags, 19, 1) != 0;
                }
                set
                {
                    mFlags = BitUtils.PutBits((UInt32)(value ? 1 : 0), mFlags, 19, 1);
                }
            }
            public bool TruncateOK
            {
                get
                {
                    return BitUtils.GetBits(mFlags, 31, 1) != 0;
                }
                set
                {
                    mFlags = BitUtils.PutBits((UInt32)(value ? 1 : 0), mFlags, 31, 1);
                }
            }
            public bool Underline
            {
                get
                {
                    return BitUtils.GetBits(mFlags, 20, 1) != 0;
                }
                set
                {
                    mFlags = BitUtils.PutBits((UInt32)(value ? 1 : 0), mFlags, 20, 1);
                }
            }
            /// <summary>
            /// The setter clamps any value above 900 to Heavy so it fits the scale; values below
            /// 900 are stored as given, even if they are not in the enum.
            /// </summary>
            public UIFactory.Font.FontWeightType Weight
            {
                get
                {
                    return (UIFactory.Font.FontWeightType)(ushort)BitUtils.GetBits(mFlags, 8, 10);
                }
                set
                {
                    if ((ushort)value > 900)
                        value = UIFactory.Font.FontWeightType.Heavy;

                    uint bits = (ushort)value;
                    mFlags = BitUtils.PutBits(bits, mFlags, 8, 10);
                }
            }

            /// <summary>
            /// Opaque and OpaqueCustom are always opaque and Transparent never is. Auto defers to
            /// aDefaultOpaque, chosen by the caller.
            /// </summary>
            public bool IsOpaque(bool aDefaultOpaque)
            {
                return Background == BackgroundMode.Opaque || Background == BackgroundMode.OpaqueCustom ||
                    (Background == BackgroundMode.Auto && aDefaultOpaque);
            }
            public bool IsOpaqueCustom()
            {
                return Background == BackgroundMode.OpaqueCustom;
            }

            /// <summary>
            /// Parses the format PackedValue writes:
            /// face~colour~flags~height~angle~flags2~background~distance. Face, colour and flags
            /// are required. It returns false if any is missing or if colour or flags are not a
            /// valid number. Fields parsed before the failing part keep their new values. The later
            /// parts are optional and get defaults when absent.
            /// </summary>
            public bool InitFromString(string aPackedStr)
            {
                StringList fontParts = StringUtils.ParseDelimitedString(aPackedStr, '~', false, true, false, true);

                // 0th option is to be the facename
                if (fontParts.Count > 0)
                {
                    mFaceName = fontParts[0];
                    mFaceName = StringUtils.ConvertFromUTF8(mFaceName);
                    mFaceName = StringUtils.TrimString(mFaceName);
                }
                else
                {
                    return false;
                }

                // 1st option is always to be the font color as COLORREF
                if ((fontParts.Count > 1) && StringUtils.IsValidNumber(fontParts[1]))
                {
                    uint aTmp = StringUtils.GetUInt32(fontParts[1]);
                    mColor.SetColorRef(aTmp);
                }
                else
                {
                    return false;
                }

                // 2nd option as flags to go with the font
                if ((fontParts.Count > 2) && StringUtils.IsValidNumber(fontParts[2]))
                {
                    // Replaces all of mFlags at once, so point size, weight, style bits, charset
                    // and the low Background bit all come from this one number.
                    mFlags = StringUtils.GetUInt32(fontParts[2]);
                }
                else
                {
                    return false;
                }

                // 3rd option the height to use for the font in meters not points (option not yet always saved)
                if (fontParts.Count > 3)
                {
                    // The absolute value is taken, so a negative height in the string is stored as
                    // positive.
                    mFixedHeightMeters = Math.Abs(StringUtils.GetFloat(fontParts[3]));
                }
                else
                {
                    mFixedHeightMeters = 0.0f; // point size to use
                }

                // 4th option is the angle for the text
                if (fontParts.Count > 4)
                {
                    // Goes through SetAngle so the stored value is normalised. A saved 3600 stays
                    // 3600, keeping the forced-rotation marker on reload.
                    SetAngle(StringUtils.GetInt32(fontParts[4]), false);
                }
                else
                {
                    SetAngle(0, false);
                }

                // option 5 is second flags value (label placement mainly)
                if (fontParts.Count > 5)
                {
                    // Replaces all of mFlags2: the high Background bit, label placement and
                    // DrawBorder.
                    mFlags2 = StringUtils.GetUInt32(fontParts[5]);
                }
                else
                {
                    mFlags2 = 0;
                }

                // option 6 is the background color
                if (fontParts.Count > 6)
                {
                    uint aTmp = StringUtils.GetUInt32(fontParts[6]);
                    mBackgroundColor.SetColorRef(aTmp);
                }
                else
                {
                    mBackgroundColor = Core.Color.White;
                }

                // option 7 is the label distance (not always set)
                if (fontParts.Count > 7)
                {
                    mLabelDistanceMM = StringUtils.GetInt32(fontParts[7]);
                }
                else
                {
                    mLabelDistanceMM = LabelDistNotSet;
                }

                return true; // found it all
            }

            /// <summary>
            /// Writes the eight parts in the order InitFromString reads them, with the height to
            /// three decimals and the angle and both flag words raw. For example, a face "X",
            /// colour 0, flags 12, height 1.5 and all else at default gives
            /// "X~0~12~1.500~0~0~...~-1", where the background part is the white colour value.
            /// </summary>
            public string PackedValue()
            {
                return String.Format("{0}~{1}~{2}~{3:0.000}~{4}~{5}~{6}~{7}", StringUtils.ConvertToUTF8(mFaceName), mColor.GetColorColorRef(),
                    mFlags, mFixedHeightMeters, mAngle, mFlags2, mBackgroundColor.GetColorColorRef(), mLabelDistanceMM);
            }

            /// <summary>
            /// Compares every stored field. The face name uses the ordinal, case-sensitive string
            /// ==, the colours compare RGB only, and the height is an exact float compare.
            /// </summary>
            public bool Equals(UIFactory.Font aFont)
            {
                if (aFont == null)
                    return false;

                if (mFaceName != aFont.mFaceName)
                    return false;
                if (!mColor.EqualsRGB(aFont.mColor))
                    return false;
                if (!mBackgroundColor.EqualsRGB(aFont.mBackgroundColor))
                    return false;
                if (mAngle != aFont.mAngle)
                    return false;
                if (mFlags != aFont.mFlags)
                    return false;
                if (mFlags2 != aFont.mFlags2)
                    return false;
                if (mFixedHeightMeters != aFont.mFixedHeightMeters)
                    return false;
                if (mLabelDistanceMM != aFont.mLabelDistanceMM)
                    return false;

                return true;
            }
        }
    }
}

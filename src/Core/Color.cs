/*
 * Holds an RGBA colour as four byte fields and supplies named colours for general drawing and for
 * land cover. It also compares channels, blends two colours linearly and converts to and from the
 * packed COLORREF layout. Read and Write handle a four-byte binary form, with the read order
 * matching the write order.
 */
namespace WelvaZo.Core
{
	/// <summary>
	/// RGBA colour struct with byte channels; alpha 255 is opaque.
	/// </summary>
	public struct Color
	{
		/// <summary>
		/// The channels are public fields so Read can pass them by ref. Being a struct, a Color is
		/// copied on assignment, so changing a copy leaves the original unchanged.
		/// </summary>
		public byte R;
		public byte G;
		public byte B;
		public byte A;

		#region Named colours

		/// <summary>
		/// Transparent is the only named colour with alpha 0; every other entry takes the
		/// constructor's default alpha of 255.
		/// </summary>
		public static readonly Color Transparent = new Color(0, 0, 0, 0);
		public static readonly Color Black = new Color(0, 0, 0);
		public static readonly Color White = new Color(255, 255, 255);
		public static readonly Color Gray = new Color(128, 128, 128);
		public static readonly Color DarkGray = new Color(96, 96, 96);
		public static readonly Color LightGray = new Color(192, 192, 192);
		public static readonly Color Red = new Color(255, 0, 0);
		public static readonly Color LightRed = new Color(255, 128, 128);
		public static readonly Color Green = new Color(0, 255, 0);
		public static readonly Color MediumGreen = new Color(0, 192, 0);
		public static readonly Color DarkGreen = new Color(0, 128, 0);
		public static readonly Color Blue = new Color(0, 0, 255);
		public static readonly Color MediumBlue = new Color(0, 0, 192);
		public static readonly Color BlueGreen = new Color(0, 128, 128);
		public static readonly Color Cyan = new Color(0, 255, 255);
		public static readonly Color Yellow = new Color(255, 255, 0);
		public static readonly Color Orange = new Color(255, 128, 0);
		public static readonly Color Magenta = new Color(255, 0, 255);
		public static readonly Color Purple = new Color(128, 0, 128);
		public static readonly Color Brown = new Color(128, 64, 0);

		// land cover colours
		public static readonly Color Water = new Color(128, 192, 255);
		public static readonly Color Watershed = new Color(160, 208, 255);
		public static readonly Color Marine_Intertidal = new Color(176, 224, 230);
		public static readonly Color MarineLand = new Color(200, 230, 220);
		public static readonly Color Wetland = new Color(120, 170, 150);
		public static readonly Color Park = new Color(180, 230, 160);
		public static readonly Color WoodedArea = new Color(100, 170, 90);
		public static readonly Color Cropland = new Color(240, 230, 140);
		public static readonly Color Tundra = new Color(210, 220, 200);
		public static readonly Color Rock = new Color(170, 160, 150);
		public static readonly Color Urban = new Color(230, 210, 200);

		#endregion

		#region Constructor

		/// <summary>
		/// The casts do not clamp: in an unchecked context only the low eight bits are kept, so 256
		/// becomes 0 and -1 becomes 255.
		/// </summary>
		public Color(int aR, int aG, int aB, int aA = 255)
		{
			R = (byte)aR;
			G = (byte)aG;
			B = (byte)aB;
			A = (byte)aA;
		}

		public Color(Color aColor)
			: this(aColor.R, aColor.G, aColor.B, aColor.A)
		{
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Alpha is ignored here, so Transparent and Black compare equal under EqualsRGB but not
		/// under EqualsRGBA.
		/// </summary>
		public bool EqualsRGB(Color aColor)
		{
			return R == aColor.R && G == aColor.G && B == aColor.B;
		}

		public bool EqualsRGBA(Color aColor)
		{
			return EqualsRGB(aColor) && A == aColor.A;
		}

		// set to aFrom + (aTo - aFrom) * aFraction, channel by channel
		public void BlendColors(Color aFrom, Color aTo, float aFraction)
		{
			// Adding 0.5 before the byte cast rounds to nearest instead of truncating. For
			// example, Black to White at 0.5 gives 0 + 255 * 0.5 + 0.5 = 128 per channel.
			R = (byte)(aFrom.R + (aTo.R - aFrom.R) * aFraction + 0.5f);
			G = (byte)(aFrom.G + (aTo.G - aFrom.G) * aFraction + 0.5f);
			B = (byte)(aFrom.B + (aTo.B - aFrom.B) * aFraction + 0.5f);
			A = (byte)(aFrom.A + (aTo.A - aFrom.A) * aFraction + 0.5f);
		}

		// Windows COLORREF packing: 0x00BBGGRR
		public uint GetColorColorRef()
		{
			// Alpha is not stored, so the top byte is always zero; Orange (255, 128, 0) packs to
			// 0x000080FF.
			return (uint)(R | (G << 8) | (B << 16));
		}

		// takes R, G and B from a COLORREF; alpha is kept
		public void SetColorRef(uint aColorRef)
		{
			// Each mask keeps one byte after shifting; the top byte of aColorRef is ignored.
			R = (byte)(aColorRef & 0xFF);
			G = (byte)((aColorRef >> 8) & 0xFF);
			B = (byte)((aColorRef >> 16) & 0xFF);
		}

		// stored as 4 bytes R, G, B, A; returns the bytes read
		public uint Read(MemoryMappedFile aFile, long aOffset)
		{
			// Each read starts at aOffset plus the running total, so the four channels are
			// consecutive. The order R, G, B, A must match Write.
			uint lRead = aFile.Read(aOffset, ref R);
			lRead += aFile.Read(aOffset + lRead, ref G);
			lRead += aFile.Read(aOffset + lRead, ref B);
			lRead += aFile.Read(aOffset + lRead, ref A);
			return lRead;
		}

		/// <summary>
		/// The same R, G, B, A order that Read expects.
		/// </summary>
		public void Write(BufferedFile aFile)
		{
			aFile.Write(R);
			aFile.Write(G);
			aFile.Write(B);
			aFile.Write(A);
		}

		#endregion
	}
}

// Stand-in for Android.Graphics.Color: an ARGB colour value (0xAARRGGBB), as Xamarin.Android's struct.
namespace Android.Graphics
{
	public struct Color
	{
		private int mArgb;

		public Color(int aArgb) { mArgb = aArgb; }
		public Color(int aR, int aG, int aB) : this(aR, aG, aB, 255) { }
		public Color(int aR, int aG, int aB, int aA) { mArgb = ((aA & 255) << 24) | ((aR & 255) << 16) | ((aG & 255) << 8) | (aB & 255); }

		public byte A { get { return (byte)(mArgb >> 24); } set { mArgb = (mArgb & 0x00FFFFFF) | (value << 24); } }
		public byte R { get { return (byte)(mArgb >> 16); } set { mArgb = (int)(mArgb & 0xFF00FFFF) | (value << 16); } }
		public byte G { get { return (byte)(mArgb >> 8); } set { mArgb = (int)(mArgb & 0xFFFF00FF) | (value << 8); } }
		public byte B { get { return (byte)mArgb; } set { mArgb = (int)(mArgb & 0xFFFFFF00) | value; } }

		public static Color Black { get { return new Color(0, 0, 0); } }
		public static Color Blue { get { return new Color(0, 0, 255); } }
		public static Color Green { get { return new Color(0, 255, 0); } }
		public static Color Red { get { return new Color(255, 0, 0); } }
		public static Color White { get { return new Color(255, 255, 255); } }
		public static Color Transparent { get { return new Color(0); } }

		public static Color Argb(int aA, int aR, int aG, int aB) { return new Color(aR, aG, aB, aA); }
		public static Color Rgb(int aR, int aG, int aB) { return new Color(aR, aG, aB); }

		public int ToArgb() { return mArgb; }

		internal SkiaSharp.SKColor ToSk() { return new SkiaSharp.SKColor((uint)mArgb); }
	}
}

// Stand-in for Android.Graphics.Paint: colour, stroke, text and shader settings, held as an SKPaint and an SKFont.
using SkiaSharp;

namespace Android.Graphics
{
	/// <summary>
	/// Keeps Android paint settings in an SKPaint and an SKFont that each property or setter writes
	/// straight through to; TextAlign is only stored here, and the style is also kept in its own
	/// field.
	/// </summary>
	public class Paint : Java.Lang.Object
	{
		public enum Align { Left, Center, Right }
		public enum Cap { Butt, Round, Square }
		public enum Style { Fill, Stroke, FillAndStroke }

		private static readonly SKTypeface sTypeface = SKTypeface.FromFamilyName("sans-serif") ?? SKTypeface.Default;

		internal SKPaint mPaint = new SKPaint { Color = SKColors.Black };
		internal SKFont mFont = new SKFont(sTypeface, 12);
		private Style mStyle = Style.Fill;

		public bool AntiAlias { get { return mPaint.IsAntialias; } set { mPaint.IsAntialias = value; } }
		public Color Color { get { return new Color((int)(uint)mPaint.Color); } set { mPaint.Color = value.ToSk(); } }
		public Cap StrokeCap { get { return (Cap)mPaint.StrokeCap; } set { mPaint.StrokeCap = (SKStrokeCap)value; } }
		public float StrokeWidth { get { return mPaint.StrokeWidth; } set { mPaint.StrokeWidth = value; } }
		public Align TextAlign { get; set; }
		public float TextSize { get { return mFont.Size; } set { mFont.Size = value; } }

		public Style GetStyle() { return mStyle; }

		public void SetStyle(Style aStyle)
		{
			mStyle = aStyle;
			mPaint.Style = aStyle == Style.Fill ? SKPaintStyle.Fill : aStyle == Style.Stroke ? SKPaintStyle.Stroke : SKPaintStyle.StrokeAndFill;
		}

		public void SetARGB(int aA, int aR, int aG, int aB)
		{
			Color = Color.Argb(aA, aR, aG, aB);
		}

		/// <summary>
		/// The smallest rectangle holding the drawn characters aStart..aEnd, relative to the text origin.
		/// </summary>
		public void GetTextBounds(string aText, int aStart, int aEnd, Rect aBounds)
		{
			mFont.MeasureText(aText.Substring(aStart, aEnd - aStart), out SKRect lBounds, mPaint);
			aBounds.Left = (int)System.Math.Floor(lBounds.Left);
			aBounds.Top = (int)System.Math.Floor(lBounds.Top);
			aBounds.Right = (int)System.Math.Ceiling(lBounds.Right);
			aBounds.Bottom = (int)System.Math.Ceiling(lBounds.Bottom);
		}

		public PathEffect SetPathEffect(PathEffect aEffect)
		{
			mPaint.PathEffect = aEffect?.mEffect;
			return aEffect;
		}

		public Shader SetShader(Shader aShader)
		{
			mPaint.Shader = aShader?.mShader;
			return aShader;
		}

		protected override void Dispose(bool aDisposing)
		{
			mPaint.Dispose();
			mFont.Dispose();
			base.Dispose(aDisposing);
		}
	}
}

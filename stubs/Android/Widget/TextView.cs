// Stand-in for Android.Widget.TextView: a view with text (TextChanged fires on every change), size, gravity,
// input type and line settings (the text colour is not kept); a wrap_content TextView is as big as its text.
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public class TextView : View
	{
		public enum BufferType
		{
			Normal,
			Spannable,
			Editable
		}

		string mText = "";
		readonly Paint mPaint = new Paint();

		public TextView(Context aContext) : this(aContext, null) { }
		public TextView(Context aContext, IAttributeSet aAttrs) : this(aContext, aAttrs, 0) { }

		public TextView(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr)
		{
			SetTextSize(ComplexUnitType.Sp, 14);
		}

		public event EventHandler<TextChangedEventArgs> TextChanged;

		public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Left;
		public ImeAction ImeOptions { get; set; }
		public InputTypes InputType { get; set; }
		public Paint Paint { get { return mPaint; } }
		public int MaxLines { get; private set; } = int.MaxValue;

		public string Text
		{
			get { return mText; }
			set
			{
				string lOld = mText;
				mText = value ?? "";
				if (lOld != mText)
					TextChanged?.Invoke(this, new TextChangedEventArgs(mText, 0, lOld.Length, mText.Length));
			}
		}

		// Sets the text size in scaled pixels (sp), as Android's setter does; reads it in pixels.
		public float TextSize
		{
			get { return mPaint.TextSize; }
			set { SetTextSize(ComplexUnitType.Sp, value); }
		}

		public void SetTextSize(ComplexUnitType aUnit, float aSize)
		{
			mPaint.TextSize = TypedValue.ApplyDimension(aUnit, aSize, Resources.DisplayMetrics);
		}

		public void SetTextColor(Color aColor)
		{
		}

		public void SetText(Java.Lang.ICharSequence aText, BufferType aType)
		{
			Text = aText?.ToString();
		}

		public void SetLines(int aLines) { MaxLines = aLines; }
		public void SetMaxLines(int aMaxLines) { MaxLines = aMaxLines; }
		public void SetSingleLine(bool aSingleLine) { MaxLines = aSingleLine ? 1 : int.MaxValue; }

		internal override int ContentWidth(int aAvailable)
		{
			int lWidth = 0;
			foreach (string lLine in mText.Split('\n'))
			{
				Rect lBounds = new Rect();
				mPaint.GetTextBounds(lLine, 0, lLine.Length, lBounds);
				lWidth = Math.Max(lWidth, lBounds.Width());
			}
			return Math.Min(aAvailable, lWidth);
		}

		internal override int ContentHeight(int aAvailable)
		{
			return Math.Min(aAvailable, (int)Math.Ceiling(Math.Min(MaxLines, mText.Split('\n').Length) * mPaint.TextSize * 1.2f));
		}
	}
}

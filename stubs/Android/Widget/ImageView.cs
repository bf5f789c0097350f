// Stand-in for Android.Widget.ImageView: a view showing a bitmap or drawable resource (android:src, SetImageResource),
// drawn fitted into the view: centred, or stretched with FitXy. A wrap_content ImageView is as big as its image,
// and 0 without one.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class ImageView : View
	{
		public enum ScaleType
		{
			FitXy = 1,
			FitCenter = 3
		}

		Bitmap mBitmap;
		int mBitmapWidth, mBitmapHeight;		// kept, so that an image recycled after it was replaced is not read
		ScaleType mScaleType = ScaleType.FitCenter;

		public ImageView(Context aContext) : base(aContext) { }
		public ImageView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		public ImageView(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr) { }

		internal override void ApplyAttribute(string aName, string aValue)
		{
			base.ApplyAttribute(aName, aValue);
			if (aName == "src")
				SetImageResource(ResourceTable.ParseReference(aValue));
		}

		// As on Android, an image of another size lays the window out again.
		public void SetImageBitmap(Bitmap aBitmap)
		{
			int lWidth = aBitmap != null ? aBitmap.Width : 0, lHeight = aBitmap != null ? aBitmap.Height : 0;
			mBitmap = aBitmap;
			if (lWidth != mBitmapWidth || lHeight != mBitmapHeight)
			{
				mBitmapWidth = lWidth;
				mBitmapHeight = lHeight;
				RequestLayout();
			}
		}

		public void SetImageResource(int aResId)
		{
			SetImageBitmap(BitmapFactory.DecodeResource(Resources, aResId));
		}

		public void SetScaleType(ScaleType aScaleType)
		{
			mScaleType = aScaleType;
		}

		public void SetColorFilter(Color aColor)
		{
		}

		public void SetColorFilter(ColorFilter aFilter)
		{
		}

		internal override int ContentWidth(int aAvailable) { return mBitmapWidth; }
		internal override int ContentHeight(int aAvailable) { return mBitmapHeight; }

		protected override void OnDraw(Canvas aCanvas)
		{
			if (mBitmapWidth == 0 || mBitmapHeight == 0)
				return;
			float lScaleX = (float)Width / mBitmapWidth, lScaleY = (float)Height / mBitmapHeight;
			if (mScaleType == ScaleType.FitCenter)
				lScaleX = lScaleY = System.Math.Min(lScaleX, lScaleY);
			aCanvas.Save();
			aCanvas.Translate((Width - mBitmapWidth * lScaleX) / 2, (Height - mBitmapHeight * lScaleY) / 2);
			aCanvas.Scale(lScaleX, lScaleY);
			aCanvas.DrawBitmap(mBitmap, new Matrix(), null);
			aCanvas.Restore();
		}
	}
}

// Stand-in for Android.Widget.ImageView: a view showing a bitmap or drawable resource; a wrap_content
// ImageView is as big as its bitmap. It keeps only that bitmap (it draws nothing itself).
using Android.Content;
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

		public ImageView(Context aContext) : base(aContext) { }
		public ImageView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		public ImageView(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr) { }

		public void SetImageBitmap(Bitmap aBitmap)
		{
			mBitmap = aBitmap;
		}

		public void SetImageResource(int aResId)
		{
			mBitmap = null;
		}

		public void SetScaleType(ScaleType aScaleType)
		{
		}

		public void SetColorFilter(Color aColor)
		{
		}

		public void SetColorFilter(ColorFilter aFilter)
		{
		}

		internal override int ContentWidth(int aAvailable) { return mBitmap != null ? mBitmap.Width : aAvailable; }
		internal override int ContentHeight(int aAvailable) { return mBitmap != null ? mBitmap.Height : aAvailable; }
	}
}

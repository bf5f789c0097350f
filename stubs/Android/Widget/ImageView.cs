// Stand-in for Android.Widget.ImageView: a view showing a bitmap or drawable resource; a wrap_content
// ImageView is as big as its bitmap. It keeps what it shows (it draws nothing itself).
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
		int mResource;
		ScaleType mScaleType = ScaleType.FitCenter;
		Color? mColorFilter;

		public ImageView(Context aContext) : base(aContext) { }
		public ImageView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		public ImageView(Context aContext, IAttributeSet aAttrs, int aDefStyleAttr) : base(aContext, aAttrs, aDefStyleAttr) { }

		public void SetImageBitmap(Bitmap aBitmap)
		{
			mBitmap = aBitmap;
			mResource = 0;
		}

		public void SetImageResource(int aResId)
		{
			mResource = aResId;
			mBitmap = null;
		}

		public void SetScaleType(ScaleType aScaleType)
		{
			mScaleType = aScaleType;
		}

		public void SetColorFilter(Color aColor)
		{
			mColorFilter = aColor;
		}

		public void SetColorFilter(ColorFilter aFilter)
		{
			mColorFilter = null;
		}

		internal override int ContentWidth(int aAvailable) { return mBitmap != null ? mBitmap.Width : aAvailable; }
		internal override int ContentHeight(int aAvailable) { return mBitmap != null ? mBitmap.Height : aAvailable; }

		internal override void ApplyAttribute(string aName, string aValue)
		{
			base.ApplyAttribute(aName, aValue);
			if (aName == "src")
				SetImageResource(Content.Res.ResourceTable.ParseReference(aValue));
		}
	}
}

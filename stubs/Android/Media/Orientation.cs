// Stand-in for Android.Media.Orientation: the EXIF orientation values ExifInterface reports (Android's values).
namespace Android.Media
{
	public enum Orientation
	{
		Undefined = 0, Rotate180 = 3, Rotate90 = 6, Rotate270 = 8
	}
}

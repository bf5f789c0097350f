// Stand-in for Android.Provider.MediaStore: the camera request the app sends (answered by the host with a file).
namespace Android.Provider
{
	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		public const string ExtraOutput = "output";
	}
}

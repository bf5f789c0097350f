// Stand-in for Android.Media.OutputFormat: the container MediaRecorder writes (Android's values).
namespace Android.Media
{
	public enum OutputFormat
	{
		Mpeg4 = 2
	}
}

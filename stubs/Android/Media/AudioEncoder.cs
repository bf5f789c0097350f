// Stand-in for Android.Media.AudioEncoder: the audio codec MediaRecorder encodes with (Android's values).
namespace Android.Media
{
	public enum AudioEncoder
	{
		Aac = 3
	}
}

// Stand-in for Android.Media.AudioSource: where sound is recorded from (Android's values).
namespace Android.Media
{
	public enum AudioSource
	{
		Mic = 1
	}
}

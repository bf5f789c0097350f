// Stand-in for Android.Media.Encoding: the PCM sample format of an AudioRecord (Android's values).
namespace Android.Media
{
	public enum Encoding
	{
		Pcm16bit = 2, Pcm8bit = 3
	}
}

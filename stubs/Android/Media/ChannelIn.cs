// Stand-in for Android.Media.ChannelIn: the input channel layout of an AudioRecord (Android's values).
namespace Android.Media
{
	public enum ChannelIn
	{
		Stereo = 12, Mono = 16
	}
}

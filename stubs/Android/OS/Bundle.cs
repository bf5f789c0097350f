// Stand-in for Android.OS.Bundle: the app fills one only for the analytics stand-in, which records nothing,
// so no value is kept.
namespace Android.OS
{
	public sealed class Bundle : Java.Lang.Object
	{
		public void PutString(string aKey, string aValue)
		{
		}
	}
}

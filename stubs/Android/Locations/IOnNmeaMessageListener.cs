// Stand-in for Android.Locations.IOnNmeaMessageListener: receives the GNSS chip's NMEA sentences.
namespace Android.Locations
{
	public interface IOnNmeaMessageListener
	{
		void OnNmeaMessage(string aMessage, long aTimestamp);
	}
}

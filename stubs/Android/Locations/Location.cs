// Stand-in for Android.Locations.Location: one fix from a location provider.
namespace Android.Locations
{
	public class Location : Java.Lang.Object
	{
		private double mAltitude;
		private float mAccuracy;

		// Only the location service makes fixes.
		internal Location()
		{
		}

		public double Latitude { get; set; }
		public double Longitude { get; set; }
		// Milliseconds since 1970 (UTC).
		public long Time { get; set; }
		public bool HasAltitude { get; private set; }
		public bool HasAccuracy { get; private set; }
		public double Altitude { get { return mAltitude; } set { mAltitude = value; HasAltitude = true; } }
		public float Accuracy { get { return mAccuracy; } set { mAccuracy = value; HasAccuracy = true; } }
	}
}

// Stand-in for Android.Locations.ILocationListener: receives location fixes.
namespace Android.Locations
{
	public interface ILocationListener
	{
		void OnLocationChanged(Location aLocation);
	}
}

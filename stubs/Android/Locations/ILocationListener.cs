// Stand-in for Android.Locations.ILocationListener: receives location fixes and provider changes.
namespace Android.Locations
{
	public interface ILocationListener
	{
		void OnLocationChanged(Location aLocation);
		void OnProviderDisabled(string aProvider) { }
		void OnProviderEnabled(string aProvider) { }
	}
}

namespace WelvaZo.Core
{
	/// <summary>
	/// Indices of the projection parameters array of ConicProjection (the GCTP layout: the standard
	/// parallels sit at 2 and 3 and the scale factor at 8, as LambertConformalConicProjection sets them).
	/// </summary>
	public enum ProjParm
	{
		SEMI_MAJOR_AXIS = 0,
		SEMI_MINOR_AXIS = 1,
		CENTRAL_MERIDIAN = 4,
		ORIGIN_LATITUDE = 5,
		FALSE_EASTING = 6,
		FALSE_NORTHING = 7,
		MAX_PROJ_PARAMS = 15
	}
}
